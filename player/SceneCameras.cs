// The cameras' parts of the scene: the main camera's clip planes (close views, normal), the HUD shown by the pivots,
// the far view's plane (FarRenderCam) when the far clip is short; the search camera's module on the game panel;
// the aircraft's search camera pivot and its aim mode.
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

        PanelGame panel = Find("UI/Game").GetComponent<PanelGame>();
        GameObject aim = Obj("Aim", panel.gameObject);
        GameObject controls = Obj("Controls", aim);
        panel.Modules = Append(panel.Modules, aim.Add<ModuleAimCtrlsUI>(m =>
        {
            m.UIContainers = new[] { controls };
            m.ZoomJoystick = Joystick(controls, "Zoom", new Vector3(480, -200, 0), "ReceiveZoomCamInput", new Vector2(0, 0), new Vector2(0, 1), false);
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
}
