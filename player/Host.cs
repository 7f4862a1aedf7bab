// The host actions, one a line: what a user does to the game and what he sees of it.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Host
{
    /// <summary>
    /// Reads the input to its end and runs each line as one action, all reports going to the same
    /// output.
    /// </summary>
    public static void Run(TextReader input, TextWriter output)
    {
        string line;
        while ((line = input.ReadLine()) != null)
            Do(line, output);
    }

    public static void Do(string line, TextWriter output)
    {
        // A null separator splits on any whitespace, and empty entries are dropped, so "axis
        // Mouse X 0.5" gives four words.
        string[] w = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0 || w[0].StartsWith("#"))
            return;
        // Records how many errors there were before the action, so that only the errors this
        // action adds are reported.
        int errors = EngineLoop.Errors.Count;
        switch (w[0])
        {
            case "frames": EngineLoop.Frames(int.Parse(w[1])); break;
            // The words between the action and the last word form the axis name, and the last word
            // is the value: "axis Mouse X 0.5" sets "Mouse X" to 0.5.
            case "axis": Input.SetAxis(string.Join(" ", w, 1, w.Length - 2), Num(w[w.Length - 1])); break;     // a name may have spaces
            case "button": EngineLoop.Frame(() => Input.PressButton(w[1])); break;
            case "key": EngineLoop.Frame(() => Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1]))); break;
            case "click": Tap(output, line, w[1], c => NGUIHost.Click(c)); break;
            case "drag": Tap(output, line, w[1], d => NGUIHost.Drag(d, new Vector2(Num(w[2]), Num(w[3])))); break;
            case "press": Tap(output, line, w[1], h => NGUIHost.Hold(h)); break;
            case "release": Tap(output, line, w[1], r => NGUIHost.Release(r)); break;
            case "slide": Tap(output, line, w[1], s => NGUIHost.Slide(s, Num(w[2]))); break;
            case "dump": Dump(w[1], w.Length > 2 ? w[2] : null, output); break;
            // With a path, a widget that is not found prints only "not found", because pathGiven
            // stops the fallback to the whole scene.
            case "tree": Tree(w.Length > 1 ? Widget(w[1], output) : null, w.Length > 1, output); break;
            default: output.WriteLine("unknown action: " + line); break;
        }
        // If the error list got shorter during the action, the start is clamped to its new count
        // so the index stays in range.
        for (int i = Math.Min(errors, EngineLoop.Errors.Count); i < EngineLoop.Errors.Count; i++)
            output.WriteLine("error: " + EngineLoop.Errors[i].GetBaseException().Message);
    }

    /// <summary>
    /// Invariant culture reads "0.5" the same way whatever the machine's locale is.
    /// </summary>
    static float Num(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    static GameObject Widget(string path, TextWriter output)
    {
        GameObject go = Scene.Find(path);
        if (go == null)
            output.WriteLine("not found: " + path);
        return go;
    }

    // a tap on the widget at path, inside a frame (after its physics steps, before Update), as Unity's input is handled
    static void Tap(TextWriter output, string line, string path, Func<GameObject, bool> tap)
    {
        bool ok = false;
        // The widget is looked up inside the frame; ok is true only when it is found and the tap
        // itself returns true, and a missing widget skips the tap.
        EngineLoop.Frame(() => ok = Widget(path, output) is GameObject go && tap(go));
        if (!ok)
            output.WriteLine("refused: " + line);
    }

    // the object's hierarchy (none when not found), else the scene's
    static void Tree(GameObject go, bool pathGiven, TextWriter output)
    {
        if (go != null)
            Tree(go.transform, 0, output);
        else if (!pathGiven)
            foreach (GameObject root in Scene.Roots)
                Tree(root.transform, 0, output);
    }

    static void Tree(Transform t, int depth, TextWriter output)
    {
        // Each level indents by two spaces, so a grandchild starts with four.
        output.WriteLine(new string(' ', depth * 2) + t.name + (t.gameObject.activeSelf ? "" : " (inactive)"));
        foreach (Transform child in t)
            Tree(child, depth + 1, output);
    }

    static void Dump(string path, string component, TextWriter output)
    {
        GameObject go = Scene.Find(path);
        if (go == null)
        {
            output.WriteLine("not found: " + path);
            return;
        }
        output.WriteLine("{0} active={1} pos={2} rot={3}", path, go.activeInHierarchy, go.transform.position, go.transform.eulerAngles);
        foreach (Component c in go.GetComponents<Component>())
        {
            Type type = c.GetType();
            if (type == typeof(Transform) || (component != null && type.Name != component))
                continue;
            output.WriteLine("  " + type.Name);
            if (c is Behaviour b)
                output.WriteLine("    enabled = " + b.enabled);
            foreach (MemberInfo m in type.GetMembers(BindingFlags.Public | BindingFlags.Instance).OrderBy(m => m.Name))
            {
                Type d = m.DeclaringType;
                if (d == typeof(UnityEngine.Object) || d == typeof(Component) || d == typeof(Behaviour) || d == typeof(MonoBehaviour))
                    continue;
                object value;
                try
                {
                    // Only fields and properties without index parameters are read; a getter that
                    // throws is skipped rather than stopping the dump.
                    if (m is FieldInfo f)
                        value = f.GetValue(c);
                    else if (m is PropertyInfo p && p.GetIndexParameters().Length == 0)
                        value = p.GetValue(c);
                    else
                        continue;
                }
                catch (Exception)
                {
                    continue;
                }
                output.WriteLine("    {0} = {1}", m.Name, Show(value));
            }
        }
    }

    static string Show(object value)
    {
        // Unity's overloaded comparison treats a destroyed object as null, so a destroyed
        // reference prints "null".
        if (value is UnityEngine.Object o)
            return o != null ? o.name : "null";
        // Strings are checked before IEnumerable, or a string would print as a list of its
        // characters.
        if (value is string s)
            return "\"" + s + "\"";
        // Each element is shown recursively, so an int array of 1 and 2 prints "[1, 2]".
        if (value is IEnumerable e)
            return "[" + string.Join(", ", e.Cast<object>().Select(Show)) + "]";
        return value == null ? "null" : Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
