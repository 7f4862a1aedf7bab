// The scene a Unity scene file would hold, built in code: each object with its components and their fields,
// then activated root by root, as Unity loads a scene (fields first, then Awake, OnEnable, Start).
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class Scene
{
    public static readonly List<GameObject> Roots = new List<GameObject>();
    public static string PrefsFile;     // PlayerPrefs kept in this file, when set

    // touch: on a touch screen (the panel's controls drive); panel: the game panel's class (PanelMainGame when null)
    public static void Build(bool touch = false, Type panel = null)
    {
        EngineLoop.Reset();
        Useful.UseTouchControls = touch;
        gamePanelType = panel ?? typeof(PanelMainGame);
        if (PrefsFile != null)
            PlayerPrefs.UseFile(PrefsFile);
        Roots.Clear();
        BuildParts();
        foreach (GameObject root in Roots.ToArray())
            root.SetActive(true);
    }

    // A scene object under parent (a root when null; roots stay inactive until the scene is built), at its local pose.
    public static GameObject Obj(string name, GameObject parent = null, Vector3 pos = default(Vector3), Vector3 eulers = default(Vector3))
    {
        GameObject go = new GameObject(name);
        if (parent == null)
        {
            go.SetActive(false);
            Roots.Add(go);
        }
        else
            go.transform.parent = parent.transform;
        go.transform.localPosition = pos;
        go.transform.localEulerAngles = eulers;
        return go;
    }

    // A prefab registered for Resources.Load(path): outside the scene, instantiated by the game.
    public static GameObject Prefab(string path)
    {
        GameObject go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
        Resources.Register(path, go);
        return go;
    }

    // Adds a component and sets its fields.
    public static T Add<T>(this GameObject go, Action<T> set = null) where T : Component
    {
        T c = go.AddComponent<T>();
        if (set != null)
            set(c);
        return c;
    }

    // The object at the path a/b/c, from a root of the scene, else from an active root the game made (e.g. a mission's).
    public static GameObject Find(string path)
    {
        string[] names = path.Split(new[] { '/' }, 2);
        GameObject root = Roots.Find(r => r != null && r.name == names[0]) ?? GameObject.Find(names[0]);
        if (root == null || names.Length == 1)
            return root;
        Transform t = root.transform.Find(names[1]);
        return t != null ? t.gameObject : null;
    }

    static void BuildParts()
    {
        Camera mainCamera = BuildCameraAndManagers();
        BuildWorld(mainCamera);
        BuildIsland();
        BuildRoads();
        MissionsManager missionsMng = BuildMissions(new Vector3(-300f, 13.4f, 420f));     // the menu aircraft behind North's stands
        BuildMenus(missionsMng);
        BuildCameras(mainCamera);
        BuildMissionRoutes(missionsMng);
        BuildPrefabs();
        BuildDamageAndWater();
        PersonLayers();
        CargoLayers();
        VTOLDemoObj();
    }
}
