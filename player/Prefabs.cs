// The prefabs registered for Resources.Load (MissionsManager.Prefabs' AssetName): for the start, plain shells with
// body, collider, controllable and camera pivots; one function per kind. Flight and driving parts come later.
using UnityEngine;

public static partial class Scene
{
    static void BuildPrefabs()
    {
        EquipAircraft(AircraftShell<AircraftPhysics>(Prefab("Prefabs/Aircraft/Turboprop"), new Vector3(40f, 11f, 30f), 50000f, 600f), AircraftKind.Turboprop, 4, "Turboprop");
        EquipAircraft(AircraftShell<VTOLPhysics>(Prefab("Prefabs/Aircraft/VTOL"), new Vector3(10f, 4f, 15f), 9000f, 1100f), AircraftKind.VTOL, 2, "VTOL");
        EquipAircraft(AircraftShell<TiltWingPhysics>(Prefab("Prefabs/Aircraft/TiltWing"), new Vector3(16f, 6f, 18f), 15000f, 500f), AircraftKind.TiltWing, 2, "TiltWing");
        EquipAircraft(AircraftShell<AircraftPhysics>(Prefab("Prefabs/Aircraft/Gunship"), new Vector3(40f, 11f, 30f), 60000f, 550f), AircraftKind.Turboprop, 4, "Gunship");
        VehicleShell(Prefab("Prefabs/Vehicles/Truck4x4"), new Vector3(2f, 2f, 4.5f), 2500f, 130f);
        VehicleShell(Prefab("Prefabs/Vehicles/Flatbed"), new Vector3(2.5f, 3f, 7f), 8000f, 100f);
        VehicleShell(Prefab("Prefabs/Vehicles/APC"), new Vector3(2.8f, 2.6f, 6.5f), 14000f, 90f);
        VehicleShell(Prefab("Prefabs/Vehicles/Truck8x8"), new Vector3(2.9f, 3.4f, 10f), 20000f, 90f);
        PersonShell(Prefab("Prefabs/Person"));
        CargoShell(Prefab("Prefabs/Cargo/Package"), new Vector3(1f, 1f, 0.75f), 300f);
    }

    // An aircraft: body, its physics of type T, the pilot's input, camera pivots (the first one for the menu's view).
    static GameObject AircraftShell<T>(GameObject go, Vector3 size, float mass, float maxSpeedKmph) where T : AircraftPhysics
    {
        go.layer = Useful.AircraftLayer;
        go.Add<Rigidbody>(r => r.mass = mass);
        T physics = go.Add<T>(p => { p.SizeAircraft = size; p.MaxSpeedKmph = maxSpeedKmph; });
        go.Add<AircraftUserInput>();
        go.Add<BoxCollider>(c => c.size = size);
        CamPivots(go, physics,
            Pivot(go, "CamForward", CamPivot.Flavour.Forward_Floating, CamPivot.Category.Floating, new Vector3(-0.45f, 0.15f, 0.75f) * size.x, new Vector3(10f, 149f, 0f), 50f),
            Pivot(go, "CamRearward", CamPivot.Flavour.Rearward_Floating, CamPivot.Category.Floating, new Vector3(0f, 0.2f, -1f) * size.x, new Vector3(10f, 0f, 0f), 60f));
        return go;
    }

    static GameObject VehicleShell(GameObject go, Vector3 size, float mass, float maxSpeed)
    {
        go.layer = Useful.VehiclesLayer;
        go.Add<Rigidbody>(r => r.mass = mass);
        VehiclePhysics physics = go.Add<VehiclePhysics>(p => { p.SizeVehicle = size; p.MaxSpeed = maxSpeed; });
        go.Add<VehicleUserInput>();
        go.Add<BoxCollider>(c => c.size = size);
        CamPivots(go, physics, Pivot(go, "CamRearward", CamPivot.Flavour.Rearward_Floating, CamPivot.Category.Floating, new Vector3(0f, 2f, -3f) * size.y, new Vector3(15f, 0f, 0f), 60f));
        return go;
    }

    static GameObject PersonShell(GameObject go)
    {
        go.layer = Useful.PersonsLayer;
        go.Add<Rigidbody>(r => r.mass = 80f);
        PersonPhysics physics = go.Add<PersonPhysics>();
        go.Add<PersonUserInput>();
        go.Add<CapsuleCollider>(c => { c.radius = PersonPhysics.HumanRadius; c.height = PersonPhysics.HumanDimens.y; });
        CamPivots(go, physics, Pivot(go, "CamPerson", CamPivot.Flavour.Person_Attached, CamPivot.Category.Attached, new Vector3(0f, 1.7f, -3f), new Vector3(10f, 0f, 0f), 60f));
        return go;
    }

    static GameObject CargoShell(GameObject go, Vector3 size, float mass)
    {
        go.Add<Rigidbody>(r => r.mass = mass);
        go.Add<CargoItem>(c => { c.HalfLength = size.z * 0.5f; c.HalfWidth = size.x * 0.5f; });
        go.Add<BoxCollider>(c => c.size = size);
        return go;
    }

    static void CamPivots(GameObject go, PhysSystem physics, params CamPivot[] pivots)
    {
        go.Add<CamViews>(v => { v.PhysSystem = physics; v.Pivots = pivots; });
    }

    static CamPivot Pivot(GameObject parent, string name, CamPivot.Flavour flavour, CamPivot.Category categ, Vector3 pos, Vector3 eulers, float fov)
    {
        return Obj(name, parent, pos, eulers).Add<CamPivot>(p => { p.Flavo = flavour; p.Categ = categ; p.Params = new[] { fov }; });
    }
}
