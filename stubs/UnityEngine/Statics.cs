// Stand-in for Unity's Time, Input, Screen, Application, Debug, Resources, PlayerPrefs and LayerMask.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        // In FixedUpdate: the fixed step and its time. Both scaled by timeScale (0: paused, no fixed step).
        public static float deltaTime { get; internal set; } = 1f / 60f;
        public static float time { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float unscaledDeltaTime { get; internal set; } = 1f / 60f;
    }

    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<string> buttonsDown = new HashSet<string>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static Vector3 acceleration;     // the device's tilt, set by the host

        public static float GetAxis(string axisName)
        {
            float value;
            axes.TryGetValue(axisName, out value);
            return value;
        }

        public static bool GetButtonDown(string buttonName) { return buttonsDown.Contains(buttonName); }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

        // Stand-in-only, for the host: an axis keeps its value; a button or key is down during the next frame.
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
        public static void PressButton(string buttonName) { buttonsDown.Add(buttonName); }
        public static void PressKey(KeyCode key) { keysDown.Add(key); }

        internal static void EndFrame()
        {
            buttonsDown.Clear();
            keysDown.Clear();
        }

        internal static void Reset()
        {
            axes.Clear();
            acceleration = Vector3.zero;
            EndFrame();
        }
    }

    public static class Screen
    {
        // Set by the host.
        public static int width = 1280, height = 720;
    }

    public static class Application
    {
        public static bool isPlaying { get { return true; } }
    }

    // To the console's error stream (standard output stays the host's).
    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            Object obj;
            assets.TryGetValue(path, out obj);
            return obj;
        }

        public static T Load<T>(string path) where T : Object { return Load(path) as T; }

        // Stand-in-only, for the host: obj is loaded at path. A GameObject becomes a prefab: out of the scene
        // (inactive in hierarchy, so no messages), only for Instantiate. Register it before adding its components.
        public static void Register(string path, Object obj)
        {
            assets[path] = obj;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                go.asset = true;
                go.SyncTree();
            }
        }

        internal static void Reset() { assets.Clear(); }
    }

    public static class PlayerPrefs
    {
        // Each value is kept as its kind (i, f, s) followed by its text.
        static Dictionary<string, string> prefs = new Dictionary<string, string>();
        static string file;

        public static int GetInt(string key, int defaultValue = 0)
        {
            string v = Get(key, 'i');
            return v != null ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            string v = Get(key, 'f');
            return v != null ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "") { return Get(key, 's') ?? defaultValue; }
        public static void SetInt(string key, int value) { Set(key, "i" + value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, "f" + value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Set(key, "s" + value); }
        public static bool HasKey(string key) { return prefs.ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            prefs.Remove(key);
            Save();
        }

        public static void Save()
        {
            if (file != null)
                File.WriteAllText(file, JsonSerializer.Serialize(prefs));
        }

        // Stand-in-only, for the host: the prefs are read from this file if it exists, and written to it on each change.
        public static void UseFile(string path)
        {
            file = path;
            if (File.Exists(path))
                prefs = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path));
        }

        internal static void Reset()
        {
            prefs = new Dictionary<string, string>();
            file = null;
        }

        static string Get(string key, char kind)
        {
            string v;
            return prefs.TryGetValue(key, out v) && v[0] == kind ? v.Substring(1) : null;
        }

        static void Set(string key, string value)
        {
            prefs[key] = value;
            Save();
        }
    }

    public struct LayerMask
    {
        int mask;

        public int value
        {
            get { return mask; }
            set { mask = value; }
        }

        public static implicit operator int(LayerMask m) { return m.mask; }
        public static implicit operator LayerMask(int i) { return new LayerMask { mask = i }; }
    }
}
