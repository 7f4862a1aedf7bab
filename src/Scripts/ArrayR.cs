using System;
using System.Collections.Generic;

// Growable array with a public count; removals keep the order, enumeration reads the live content.
public class ArrayR<T>
{
    public enum Occurence
    {
        FirstOnly
    }

    T[] data;
    int initialCapacity;

    public ArrayR(int count, int capacity = 4)
    {
        initialCapacity = Math.Max(1, capacity);
        data = new T[Math.Max(count, initialCapacity)];
        Count = count;
    }

    public int Count { get; private set; }

    public T this[int index]
    {
        get { return data[index]; }
    }

    public T LastElement
    {
        get { return (Count > 0) ? data[Count - 1] : default(T); }
    }

    // false when the storage had to grow
    public bool Add(T item)
    {
        bool fits = Count < data.Length;
        if (!fits) Array.Resize(ref data, Math.Max(1, data.Length * 2));
        data[Count++] = item;
        return fits;
    }

    public void Insert(T item, int index)
    {
        Add(item);
        Array.Copy(data, index, data, index + 1, Count - 1 - index);
        data[index] = item;
    }

    public void RemAt(int index)
    {
        Count--;
        Array.Copy(data, index + 1, data, index, Count - index);
        data[Count] = default(T);
    }

    public void RemLast(int n)
    {
        Count -= n;
        Array.Clear(data, Count, n);
    }

    public void RemByValue(T item, Occurence occurence)
    {
        int index = FindByValue(item);
        if (index >= 0) RemAt(index);
    }

    public int FindByValue(T item)
    {
        return Array.IndexOf(data, item, 0, Count);
    }

    public int FindByPredicate(Predicate<T> match)
    {
        return Array.FindIndex(data, 0, Count, match);
    }

    // clearSlots: drop the references held; releaseData: give the storage back (a new one is made)
    public void Clear(bool clearSlots, bool releaseData)
    {
        if (releaseData)
            data = new T[initialCapacity];
        else if (clearSlots)
            Array.Clear(data, 0, Count);
        Count = 0;
    }

    public void ClearCount()
    {
        Count = 0;
    }

    // trimmed: a copy of exactly Count items, else the storage itself
    public T[] GetData(bool trimmed)
    {
        if (!trimmed) return data;
        T[] result = new T[Count];
        Array.Copy(data, result, Count);
        return result;
    }

    // copy: keep a copy of the array, else use it as the storage
    public void SetData(T[] newData, bool copy)
    {
        data = copy ? (T[])newData.Clone() : newData;
        Count = newData.Length;
    }

    public IEnumerator<T> GetEnumerator()
    {
        for (int i = 0; i < Count; i++)
            yield return data[i];
    }
}
