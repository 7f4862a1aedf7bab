// Stand-in for Unity's Object: name, destroyed-aware ==, Destroy/Instantiate, and the registry of live components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        // Every component attached to a GameObject, in creation order (destroyed ones are dropped each frame).
        internal static readonly List<Component> live = new List<Component>();
        static readonly List<Object> pending = new List<Object>();
        static readonly Dictionary<Type, FieldInfo[]> serialFields = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly stubs = typeof(Object).Assembly;

        // dying: being destroyed (OnDisable, OnDestroy); destroyed: gone, == null.
        [NonSerialized] internal bool dying, destroyed;
        string objectName = "";
        public HideFlags hideFlags;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public static bool operator ==(Object a, Object b)
        {
            if ((object)a == null)
                return (object)b == null || b.destroyed;
            if ((object)b == null)
                return a.destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }

        // At the end of the frame.
        public static void Destroy(Object obj)
        {
            if (obj != null && !obj.dying && !pending.Contains(obj))
                pending.Add(obj);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (obj != null && !obj.dying)
                obj.Kill();
        }

        internal virtual void Kill()
        {
            dying = destroyed = true;
        }

        internal static void DestroyPending()
        {
            while (pending.Count > 0)
            {
                Object obj = pending[0];
                pending.RemoveAt(0);
                if (!obj.dying)
                    obj.Kill();
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            // Walks components in creation order and returns the first match, so the same scene
            // always gives the same result; Unity does not promise which of several matches it
            // returns.
            foreach (Component c in live)
                if (c is T && !c.destroyed && c.gameObject.activeInHierarchy)
                    return c as T;
            return null;
        }

        // Stand-in-only, for the physics part: all live components of type T in the scene, active or not.
        internal static List<T> FindAll<T>() where T : Component
        {
            List<T> found = new List<T>();
            foreach (Component c in live)
                if (c is T && !c.destroyed && !c.gameObject.InAsset)
                    found.Add((T)c);
            return found;
        }

        public static Object Instantiate(Object original)
        {
            return Clone(original, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, true, position, rotation);
        }

        // Copies the hierarchy of a GameObject (or of a component's GameObject) with its components' serialized
        // fields, references into the hierarchy pointing to the copies; then Awake/OnEnable for the active copies.
        static Object Clone(Object original, bool posed, Vector3 position, Quaternion rotation)
        {
            // Only a GameObject or a Component can be cloned here: any other Object, such as a
            // Material, fails the cast to Component and throws InvalidCastException, whereas
            // Unity's Instantiate copies any Object.
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = source.CopyTree(null, map);
            copy.name = source.name + "(Clone)";
            copy.transform.localPosition = posed ? position : source.transform.position;
            copy.transform.localRotation = posed ? rotation : source.transform.rotation;
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component && !(pair.Key is Transform))
                    CopyFields(pair.Key, pair.Value, map);
            copy.SyncTree();
            return map[original];
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerialFields(from.GetType()))
                f.SetValue(to, Map(f.GetValue(from), map));
        }

        static object Map(object value, Dictionary<Object, Object> map)
        {
            if (value == null)
                return null;
            Object obj = value as Object;
            if ((object)obj != null)
                return map.TryGetValue(obj, out Object copy) ? copy : obj;
            Type t = value.GetType();
            if (t.IsArray)
            {
                Array a = (Array)((Array)value).Clone();
                for (int i = 0; i < a.Length; i++)
                    a.SetValue(Map(a.GetValue(i), map), i);
                return a;
            }
            if (IsList(t))
            {
                IList list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                    list.Add(Map(item, map));
                return list;
            }
            if (!DeepCopied(t))
                return value;
            object n = t.IsValueType ? value : New(t);
            CopyFields(value, n, map);
            return n;
        }

        // Like Unity's deserializer: null serialized fields of game types get an empty array/List, "", or a new
        // instance of their [Serializable] class.
        internal static void Fill(object obj, int depth)
        {
            foreach (FieldInfo f in SerialFields(obj.GetType()))
            {
                if (f.DeclaringType.Assembly == stubs || f.GetValue(obj) != null)
                    continue;
                Type t = f.FieldType;
                object v = null;
                if (t == typeof(string))
                    v = "";
                else if (t.IsArray)
                    v = Array.CreateInstance(t.GetElementType(), 0);
                else if (IsList(t))
                    v = Activator.CreateInstance(t);
                else if (DeepCopied(t) && !t.IsAbstract && depth < 7)
                {
                    v = New(t);
                    Fill(v, depth + 1);
                }
                f.SetValue(obj, v);
            }
        }

        // The fields Instantiate copies: all of a stand-in type but [NonSerialized] ones; those Unity serializes of a game type.
        static FieldInfo[] SerialFields(Type type)
        {
            FieldInfo[] fields;
            if (serialFields.TryGetValue(type, out fields))
                return fields;
            List<FieldInfo> found = new List<FieldInfo>();
            for (Type t = type; t != typeof(Component) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && (t.Assembly == stubs
                        || (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && Serialized(f.FieldType)))
                        found.Add(f);
            return serialFields[type] = found.ToArray();
        }

        static bool Serialized(Type t)
        {
            if (t.IsArray)
                t = t.GetElementType();
            else if (IsList(t))
                t = t.GetGenericArguments()[0];
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t.Assembly == stubs || typeof(Object).IsAssignableFrom(t) || DeepCopied(t);
        }

        // A [Serializable] class or struct of the game (or a [Serializable] class of the stand-ins): copied by value.
        static bool DeepCopied(Type t)
        {
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsPrimitive && !t.IsEnum && t.Assembly != typeof(object).Assembly
                && !(t.IsValueType && t.Assembly == stubs) && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t);
        }

        static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        static object New(Type t)
        {
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
        }
    }
}
