// The cameras' parts of the scene: the main camera's clip planes (close views, normal), the HUD shown by the pivots,
// the far view's plane (FarRenderCam) when the far clip is short; the search camera's module on the game panel;
// the aircraft's search camera pivot and its aim mode; the gunship's fire control.
using UnityEngine;

public static partial class Scene
{
    static void BuildCameras(Camera mainCamera)
    {
        FollowCams cams = mainCamera.GetComponent<FollowCams>();
        cams.ClipPlanes = new[] { new Vector2(0.05f, 4000f), new Vector2(0.5f, 20000f) };
        cams.HUDItemsUI = new[] { Find("UI/Game/Aircraft/Common/HUD/HUDContainer") };
        GameObject farPlane = Obj("FarPlane", mainCamera.gameObject, new Vector3(0f, 0f, 19900f));
        farPlane.Add<MeshRenderer>(r => r.sharedMaterial = new Material { name = "FarView" });
        farPlane.Add<FarRenderCam>(f => { f.CullingMask = Useful.MaskEnviro; f.EnableWhenBelowDist = 10000f; f.FarObjectsToEnable = new GameObject[0]; });

        BuildAIRoutesMission();
        PanelGame panel = Find("UI/Game").GetComponent<PanelGame>();
        GameObject aim = Obj("Aim", panel.gameObject);
        GameObject controls = Obj("Controls", aim);
        panel.Modules = Append(panel.Modules, aim.Add<ModuleAimCtrlsUI>(m =>
        {
            m.UIContainers = new[] { controls };
            m.ZoomJoystick = Joystick(controls, "Zoom", new Vector3(480, -200, 0), "ReceiveZoomCamInput", new Vector2(0, 0), new Vector2(0, 1), false);
        }));
    }

    public const int AirRoutePathId = 9001, OrbitPathId = 9005;
    public static readonly Vector3 OrbitCenter = new Vector3(0f, 500f, -4000f);
    public const string AIRoutesMission = "AIRoutes";

    // A mission with route points: the user's turboprop on North's runway taking off along the air route (the AI flies
    // it until it is airborne), an AI gunship in flight along the same route, an AI turboprop flying an orbit (generated),
    // the AI truck on North's roads.
    static void BuildAIRoutesMission()
    {
        Path air = RoadPath(Obj("AirRoute", Find("World")), AirRoutePathId, new Vector3(1500f, 300f, 0f), Vector3.right,
                            new Vector3(4000f, 300f, 1500f), Vector3.forward, new Vector3(4000f, 300f, 4000f), Vector3.forward);
        PathsManager paths = Find("Paths").GetComponent<PathsManager>();
        paths.Paths.Add(air);
        string route = AirRoutePathId + " Forward";
        Mission.MsObj user = MissionObj(0, "UserAircraft", 0, new Mission.MsParam(Mission.MsTypeParam.UserControlled, "0"),
                                        new Mission.MsParam(Mission.MsTypeParam.RoutePoints, route));
        user.EncodeLocation(new Vector3(-1169f, 13.4f, 0f), new Vector3(0f, 90f, 0f));
        Mission.MsObj gunship = MissionObj(1, "AIGunship", 3, new Mission.MsParam(Mission.MsTypeParam.SetInFlight, "250; 0.8"),
                                           new Mission.MsParam(Mission.MsTypeParam.AIParams, "1; 2"),
                                           new Mission.MsParam(Mission.MsTypeParam.RoutePoints, route));
        gunship.EncodeLocation(new Vector3(-500f, 300f, 300f), new Vector3(0f, 90f, 0f));
        paths.GenerateOrbitPathEx(OrbitPathId, OrbitCenter + new Vector3(2500f, 0f, 0f), Vector3.forward, OrbitCenter, 1500f, 2000f, 0f, 300f);
        Mission.MsObj orbiter = MissionObj(2, "AIOrbit", 0, new Mission.MsParam(Mission.MsTypeParam.SetInFlight, "250; 0.8"),
                                           new Mission.MsParam(Mission.MsTypeParam.AIParams, "1; 2"),
                                           new Mission.MsParam(Mission.MsTypeParam.RoutePoints, OrbitPathId + " Forward"));
        orbiter.EncodeLocation(OrbitCenter + new Vector3(2500f, 0f, -500f), Vector3.zero);
        MissionsManager mm = Find("MissionsManager").GetComponent<MissionsManager>();
        mm.Missions = Append(mm.Missions, Obj(AIRoutesMission, Find("Missions")).Add<Mission>(m =>
        {
            m.MissionCode = AIRoutesMission;
            m.MissionTitle = "AI ROUTES";
            m.MissionBriefing = "Take off along the air route: the AI flies until you are airborne. AI aircraft fly their routes, a truck drives North's roads.";
            m.LockStatus = LockState.Unlocked;
            m.TimeOfDayPreset = m.WeatherPreset = 1;
            m.MissionObjects = new System.Collections.Generic.List<Mission.MsObj> { user, gunship, orbiter, AITruck(3, mm) };
        }));
    }

    // the search camera under the body, looking down ahead, turning 170 degrees each side, magnifying 10 times
    static void SearchCameraPivots(GameObject go)
    {
        CamViews views = go.GetComponent<CamViews>();
        CamPivot pivot = Pivot(go, "CamSearch", CamPivot.Flavour.Search_Camera, CamPivot.Category.Search, new Vector3(0f, -0.5f, 4f), new Vector3(30f, 0f, 0f), 40f);
        views.Pivots = Append(views.Pivots, pivot);
        go.GetComponent<AimController>().Modes = new[] { new AimController.Mode {
            Pivots = new[] { pivot }, MinTraverseAngle = -170f, MaxTraverseAngle = 170f, MinElevationAngle = -85f, MaxElevationAngle = 10f,
            DefaultElevationAngle = -30f, MaxMagnification = 10f, MinZoomRotFactor = 60f, MaxZoomRotFactor = 6f } };
    }

    // the gunship's fire control (after its search camera: GetComponent<AimController> finds that one) and its gun, a
    // turret on the left side; its view from the left side, looking out left and down, turning 80 degrees about it
    static void GunshipFireControl(GameObject go)
    {
        CamPivot pivot = Pivot(go, "CamGunship", CamPivot.Flavour.Gunship_Camera, CamPivot.Category.Gunship, new Vector3(-2f, 0f, 3f), new Vector3(60f, -90f, 0f), 40f);
        go.GetComponent<CamViews>().Pivots = Append(go.GetComponent<CamViews>().Pivots, pivot);
        go.Add<GunshipFireCtrl>(g =>
        {
            g.AimPoint = Obj("GunAimPoint", go).Add<AimPoint>(a => a.TypeAimPoint = AimPoint.TypeAim.Weapon01);
            g.Modes = new[] { new AimController.Mode {
                Pivots = new[] { pivot }, MinTraverseAngle = -170f, MaxTraverseAngle = -10f, DefaultTraverseAngle = -90f, MinElevationAngle = -85f,
                MaxElevationAngle = 10f, DefaultElevationAngle = -60f, MaxMagnification = 10f, MinZoomRotFactor = 60f, MaxZoomRotFactor = 6f } };
        });
        go.Add<Turret>(t => t.Head = Obj("Gun", go, new Vector3(-2f, 0f, 2f)).transform);
        AircraftAIInput ai = go.GetComponent<AircraftAIInput>();
        ai.Aggressivity = 1f;
        ai.FlightCentrifugalGLimit = 2f;
    }
}
