// The north island's roads in the paths' manager: a road (a straight, a bend, a straight), a yard to back into, and a
// way out; the AI truck (a prefab) driving them in the AI routes mission: along the road, backing into the yard, a wait, then out.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scene
{
    public const int RoadPathId = 7001, YardPathId = 7002, ExitPathId = 7003;

    static void BuildRoads()
    {
        GameObject roads = Obj("Roads", Find("World/Islands/North"));
        float y = 12f;      // the ground
        Path road = RoadPath(roads, RoadPathId, new Vector3(-100f, y, 460f), -Vector3.right,
                             new Vector3(-180f, y, 460f), -Vector3.right, new Vector3(-210f, y, 490f), Vector3.forward, new Vector3(-210f, y, 560f), Vector3.forward);
        Path yard = RoadPath(roads, YardPathId, new Vector3(-210f, y, 555f), Vector3.back, new Vector3(-210f, y, 530f), Vector3.back);
        Path exit = RoadPath(roads, ExitPathId, new Vector3(-210f, y, 535f), Vector3.forward,
                             new Vector3(-210f, y, 580f), Vector3.forward, new Vector3(-180f, y, 610f), Vector3.right, new Vector3(-100f, y, 610f), Vector3.right);

        GameObject paths = Obj("Paths");
        paths.Add<PathsManager>(m =>
        {
            m.PathPrefab = Obj("PathPrefab", paths).Add<Path>().gameObject;
            m.PathPointPrefab = Obj("PathPointPrefab", paths).Add<PathPoint>().gameObject;
            m.PathSegmentPrefab = Obj("PathSegmentPrefab", paths).Add<PathSegment>().gameObject;
            m.Paths = new List<Path> { road, yard, exit };
        });
    }

    // The AI truck, a 4x4 driven by its VehicleAIInput, as a mission object at the road's start; its route as the game's data
    // write it, CRLF-ended lines (Mission.PrepAIRoute parses it).
    static Mission.MsObj AITruck(int id, MissionsManager mm)
    {
        Vector3 size = new Vector3(2f, 2f, 4.5f);
        GameObject truck = Prefab("Prefabs/Vehicles/AITruck");
        truck.Add<Rigidbody>(r => r.mass = 2500f);
        truck.Add<VehiclePhysics>(p => { p.SizeVehicle = size; p.MaxSpeed = 130f; });
        EquipVehicle(truck, VehicleKind.Truck4x4);
        truck.Add<VehicleAIInput>(ai =>
        {
            ai.PathPivotForward = Obj("PathPivotForward", truck, new Vector3(0f, 0f, size.z * 0.5f)).transform;
            ai.PathPivotReverse = Obj("PathPivotReverse", truck, new Vector3(0f, 0f, -size.z * 0.5f)).transform;
            ai.SpeedDecel = new[] { new Vector2(0f, -6f), new Vector2(50f, -5f), new Vector2(130f, -4f) };
            ai.TurnRadSpeedDist = new[] { new Vector3(0f, 10f, 6f), new Vector3(10f, 20f, 0f), new Vector3(30f, 35f, 0f), new Vector3(100f, 70f, 0f) };
        });
        mm.Prefabs = Append(mm.Prefabs, PrefabData("AITruck", "Prefabs/Vehicles/", MissionsManager.PrefabType.Vehicle));
        Mission.MsObj mo = MissionObj(id, "AITruck", mm.Prefabs.Length - 1, new Mission.MsParam(Mission.MsTypeParam.RoutePoints,
            RoadPathId + " Forward\r\n" + YardPathId + " Reverse\r\n0 Wait 3\r\n" + ExitPathId + " Forward"));
        mo.EncodeLocation(new Vector3(-95f, 12f, 460f), new Vector3(0f, -90f, 0f));
        return mo;
    }

    // through each position heading its direction, in segments of 20 m at most
    static Path RoadPath(GameObject parent, int id, params Vector3[] posDirs)
    {
        Path path = Obj("Path" + id, parent).Add<Path>(p => p.PathId = id);
        PathPoint point = path.AddPoint(posDirs[0], posDirs[1], null, false);
        for (int i = 2; i < posDirs.Length; i += 2)
            point = path.AddPoint(posDirs[i], posDirs[i + 1], point, 20f);
        return path;
    }
}
