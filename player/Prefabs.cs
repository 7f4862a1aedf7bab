// The prefabs registered for Resources.Load (MissionsManager.Prefabs' AssetName), with what the missions' parameters
// reach: aircraft (doors with their clips, cargo bay, liveries), vehicles, the platform trailer, the person, the package.
// One function per kind. Flight parts: EquipAircraft (PrefabAircraft.cs); driving parts (wheels, suspension, lights,
// the inertia): EquipVehicle and EquipTrailer (PrefabVehicle.cs).
using UnityEngine;

public static partial class Scene
{
    // a door: its label and its animation clip
    struct Door
    {
        public string Label, Clip;
        public Door(string label, string clip) { Label = label; Clip = clip; }
    }

    /// <summary>
    /// Doors shared by several aircraft. Their position in each door array is what IdxDoor and the
    /// person items count by.
    /// </summary>
    static readonly Door Pilot = new Door("PILOT DOOR", "PilotDoor"), Side = new Door("SIDE DOOR", "SideDoor"), Ramp = new Door("CARGO RAMP", "CargoRamp");

    static void BuildPrefabs()
    {
        GameObject turboprop = TurbopropShell(Prefab("Prefabs/Aircraft/Turboprop"));
        SearchCamera(turboprop);
        CargoDoors(turboprop);
        CargoProxy(turboprop);
        // A bay length of 0 means no cargo bay and an occlusion level of 0 on children.
        GameObject vtol = AircraftShell(Prefab("Prefabs/Aircraft/VTOL"), AircraftKind.VTOL, 2, "VTOL", 0f, new[] { new Door("CANOPY", "Canopy") }, new Material { name = "VTOL" });
        // The 6 m bay reaches 3 m forward and 3 m back of its pivot.
        GameObject tiltWing = AircraftShell(Prefab("Prefabs/Aircraft/TiltWing"), AircraftKind.TiltWing, 2, "TiltWing", 6f, new[] { Pilot, Ramp }, new Material { name = "TiltWing" });
        CargoProxy(tiltWing);
        GameObject gunship = AircraftShell(Prefab("Prefabs/Aircraft/Gunship"), AircraftKind.Turboprop, 4, "Gunship", 0f, new[] { Pilot, Side }, new Material { name = "Gunship" });
        SearchCamera(gunship);
        GunshipFireControl(gunship);
        GameObject truck4x4 = VehicleShell(Prefab("Prefabs/Vehicles/Truck4x4"), new Vector3(2f, 2f, 4.5f), 2500f, 130f);
        EquipVehicle(truck4x4, VehicleKind.Truck4x4);
        VehicleParachute(truck4x4);
        GameObject flatbed = VehicleShell(Prefab("Prefabs/Vehicles/Flatbed"), new Vector3(2.5f, 3f, 7f), 8000f, 100f);
        EquipVehicle(flatbed, VehicleKind.Flatbed);
        // The flatbed's bay has no Interior and is 5 m long and 2.4 m wide.
        CargoBayOf(flatbed, flatbed.GetComponent<VehiclePhysics>(), null, FlatbedFloorLocal, 5f, 2.4f);
        GameObject apc = VehicleShell(Prefab("Prefabs/Vehicles/APC"), new Vector3(2.8f, 2.6f, 6.5f), 14000f, 90f);
        EquipVehicle(apc, VehicleKind.APC);
        VehicleParachute(apc);
        GameObject truck8x8 = VehicleShell(Prefab("Prefabs/Vehicles/Truck8x8"), new Vector3(2.9f, 3.4f, 10f), 20000f, 90f);
        EquipVehicle(truck8x8, VehicleKind.Truck8x8);
        EquipTrailer(TrailerShell(Prefab("Prefabs/Vehicles/PlatformTrailer"), new Vector3(2.9f, 1.6f, 12f), 6000f));
        GameObject person = PersonShell(Prefab("Prefabs/Person"));
        person.GetComponent<PersonUserInput>().Parachute = ParachuteOf(person, 3f);
        CargoShell(Prefab("Prefabs/Cargo/Package"), new Vector3(1f, 1f, 0.75f));

        // Damage comes after every aircraft is built.
        foreach (GameObject aircraft in new[] { turboprop, vtol, tiltWing, gunship })
            EquipAircraftDamage(aircraft);
        // IdxDoor indexes the door arrays. On the turboprop, 1 is the side door and 2 the ramp; on
        // the tilt-wing, 1 is the ramp. Reordering the doors requires changing these too.
        EquipAircraftFloaters(turboprop, new AircraftFloatable.FloodDoor { IdxDoor = 1, SinkRate = SinkRateSideDoor },
                              new AircraftFloatable.FloodDoor { IdxDoor = 2, SinkRate = SinkRateRamp });
        EquipAircraftFloaters(tiltWing, new AircraftFloatable.FloodDoor { IdxDoor = 1, SinkRate = SinkRateRamp });
        // The APC floats through EquipAmphibious instead.
        foreach (GameObject vehicle in new[] { truck4x4, flatbed, truck8x8 })
            EquipVehicleFloaters(vehicle, 0.1f, 1f);
        EquipAmphibious(apc);
    }

    // liveries: grey (default), desert
    static GameObject TurbopropShell(GameObject go)
    {
        // Grey comes first, which makes it the default livery.
        return AircraftShell(go, AircraftKind.Turboprop, 4, "Turboprop", 12f, new[] { Pilot, Side, Ramp, Flat, Hook, CockpitDoor },
                             new Material { name = "Grey" }, new Material { name = "Desert", color = new Color(0.8f, 0.7f, 0.5f, 1f) });
    }

    // An aircraft equipped to fly (EquipAircraft; prepName: its VehiclePrepPrms), with the autopilot, camera pivots (the
    // first one for the menu's view, near the tail, the HUD's, two in the cockpit, the airdrop's behind), its doors (an
    // Interior opening its inner objects), a cargo bay when bayLength > 0 (its floor at PivotCargoLocal, its items in the
    // dark), its materials (the first one the default livery).
    static GameObject AircraftShell(GameObject go, AircraftKind kind, int numEngines, string prepName, float bayLength,
                                    Door[] doors, params Material[] liveries)
    {
        // This runs first: the AircraftPhysics, its size and the CamViews read below are not added
        // here.
        EquipAircraft(go, kind, numEngines, prepName);
        AircraftPhysics physics = go.GetComponent<AircraftPhysics>();
        Vector3 size = physics.SizeAircraft;
        go.Add<AircraftAIInput>();
        // Occlusion level 1 on children only when the aircraft carries a bay.
        MatIllum(go, bayLength > 0f ? 1 : 0, liveries);

        Animation anim = go.GetComponent<Animation>();
        Interior.DoorOperation[] doorOps = new Interior.DoorOperation[doors.Length];
        for (int i = 0; i < doors.Length; i++)
        {
            // An empty 2 s clip is registered under the name that AnimClipName refers to.
            anim.AddClip(new AnimationClip { name = doors[i].Clip, length = 2f }, doors[i].Clip);
            doorOps[i] = new Interior.DoorOperation { TextLabel = doors[i].Label, AnimClipName = doors[i].Clip, Door = Obj(doors[i].Clip, go).transform,
                                                      IdxTwinOperation = -1, IdxReparenting = -1, SpeedLimit = 250f, AddedDrag = 0.02f };
        }
        // The inner objects start inactive; the Interior shows them.
        GameObject inside = Obj("Inside", go);
        inside.SetActive(false);
        Interior interior = go.Add<Interior>(n =>
        {
            n.InnerObjects = new[] { inside };
            n.InteriorLights = new[] { Obj("Light", inside).Add<Light>() };
            n.DoorsOperations = doorOps;
        });
        // The bay is built after the Interior so it can hold it.
        if (bayLength > 0f)
            CargoBayOf(go, physics, interior, CargoFloorLocal, bayLength, 3f);

        CamViews views = go.GetComponent<CamViews>();
        // The floating pivots scale with the width: a width of 30 puts the rearward one 6 m up and
        // 30 m behind.
        views.Pivots = new[] {
            Pivot(go, "CamForward", CamPivot.Flavour.Forward_Floating, CamPivot.Category.Floating, new Vector3(-0.45f, 0.15f, 0.75f) * size.x, new Vector3(10f, 149f, 0f), 50f),
            Pivot(go, "CamRearward", CamPivot.Flavour.Rearward_Floating, CamPivot.Category.Floating, new Vector3(0f, 0.2f, -1f) * size.x, new Vector3(10f, 0f, 0f), 60f),
            Pivot(go, "CamTailNear", CamPivot.Flavour.Tail_Near, CamPivot.Category.Near, new Vector3(0f, size.y, -0.5f * size.z), new Vector3(10f, 0f, 0f), 60f),
            Pivot(go, "CamHUD", CamPivot.Flavour.Front_HUD, CamPivot.Category.Attached, new Vector3(0f, 0.3f * size.y, 0.5f * size.z), Vector3.zero, 60f),
            Pivot(go, "CamCockpit", CamPivot.Flavour.Cockpit_Captain, CamPivot.Category.Interior, new Vector3(-0.6f, 2.1f, 6.8f), Vector3.zero, 60f),
            Pivot(go, "CamCockpitCenter", CamPivot.Flavour.Cockpit_Center, CamPivot.Category.Interior, new Vector3(0f, 2.2f, 6.3f), new Vector3(10f, 0f, 0f), 70f),
            Pivot(go, "CamDropBehind", CamPivot.Flavour.Cargo_Drop_Behind, CamPivot.Category.CargoAirdrop, new Vector3(0f, 0.3f * size.y, -size.z), new Vector3(5f, 0f, 0f), 60f) };
        views.Interior = interior;
        // This comes last because it reads the box collider, the Interior's doors and the engines
        // set up above.
        AircraftPersonItems(go, kind);
        return go;
    }

    // the search camera (AimController) with its aim point
    static void SearchCamera(GameObject go)
    {
        go.Add<AimController>(a => a.AimPoint = Obj("AimPoint", go).Add<AimPoint>());
        SearchCameraPivots(go);
    }

    // the cargo floors from the pivots (the aircraft's: the bottom of its body): VehiclePrepPrms.PivotCargoLocal
    static readonly Vector3 CargoFloorLocal = new Vector3(0f, 0.55f, 0f), FlatbedFloorLocal = new Vector3(0f, 1.2f, -1f);

    // a cargo bay whose floor (its pivot) is at floorLocal, centred on it, opening at the back
    static CargoBay CargoBayOf(GameObject go, PhysSystem physics, Interior interior, Vector3 floorLocal, float length, float width)
    {
        Transform pivot = Obj("CargoPivot", go, floorLocal).transform;
        return go.Add<CargoBay>(b =>
        {
            b.Pivot = pivot;
            // The bay is centred on the pivot: a length of 12 reaches 6 m each way.
            b.DistFront = b.DistBack = length * 0.5f;
            b.Width = width;
            b.LengthRamp = 3f;
            b.LengthFlat = 2f;
            b.Entry = CargoBay.Entrance.Back;
            b.PhysSystem = physics;
            b.Interior = interior;
        });
    }

    // the body's renderer, its material occluded at a level, given to what it transports too
    static MatIllumOcc MatIllum(GameObject go, int levelOnChildren, params Material[] liveries)
    {
        // liveries needs at least one material; the first goes on the hull.
        MeshRenderer hull = Obj("Hull", go).Add<MeshRenderer>(r => r.sharedMaterial = liveries[0]);
        return go.Add<MatIllumOcc>(m => { m.Renderers = new Renderer[] { hull }; m.Liveries = liveries; m.LevelOcclusionOnChildren = levelOnChildren; });
    }

    // A vehicle, its pivot on the ground: body, physics, the driver's input, cargo item (carried in a bay).
    static GameObject VehicleShell(GameObject go, Vector3 size, float mass, float maxSpeed)
    {
        go.layer = Useful.VehiclesLayer;
        go.Add<Rigidbody>(r => r.mass = mass);
        Transform centerOfMass = Obj("CenterOfMass", go, new Vector3(0f, size.y * 0.4f, 0f)).transform;
        VehiclePhysics physics = go.Add<VehiclePhysics>(p =>
        {
            p.SizeVehicle = size;
            p.MaxSpeed = maxSpeed;
            p.CenterOfMass = centerOfMass;
        });
        go.Add<VehicleUserInput>();
        // Half sizes: a 2 × 4.5 body gives a half width of 1 and a half length of 2.25.
        go.Add<CargoItemVehicle>(c => { c.Vehicle = physics; c.HalfLength = size.z * 0.5f; c.HalfWidth = size.x * 0.5f; });
        // The box is raised by half its height so the pivot stays on the ground.
        go.Add<BoxCollider>(c => { c.size = size; c.center = new Vector3(0f, size.y * 0.5f, 0f); });
        MatIllum(go, 0, new Material { name = go.name });
        // The rear camera offset scales with the height: a height of 2 gives (0, 4, -6).
        CamPivots(go, physics, Pivot(go, "CamRearward", CamPivot.Flavour.Rearward_Floating, CamPivot.Category.Floating, new Vector3(0f, 2f, -3f) * size.y, new Vector3(15f, 0f, 0f), 60f));
        return go;
    }

    // The platform trailer, its pivot on the ground under its middle: body, physics, the coupling pivot in front, legs, bulbs.
    static GameObject TrailerShell(GameObject go, Vector3 size, float mass)
    {
        go.layer = Useful.VehiclesLayer;
        go.Add<Rigidbody>(r => r.mass = mass);
        BoxCollider box = go.Add<BoxCollider>(c => { c.size = size; c.center = new Vector3(0f, size.y * 0.5f, 0f); });
        go.Add<TrailerPhysics>(t =>
        {
            t.SizeTrailer = size;
            // The coupling sits on top, 1.5 m beyond the front: a 12 m by 1.6 m trailer puts it at
            // z 7.5, y 1.6.
            t.PivotCoupling = Obj("PivotCoupling", go, new Vector3(0f, size.y, size.z * 0.5f + 1.5f)).transform;
            t.SupportColliders = new Collider[] { box };
            t.CenterOfMass = Obj("CenterOfMass", go, new Vector3(0f, size.y * 0.5f, 0f)).transform;
            t.Legs = Obj("Legs", go, new Vector3(0f, 0f, size.z * 0.4f)).transform;
            t.BulbsParticles = Obj("Bulbs", go).Add<ParticleSystem>();
        });
        return go;
    }

    // The person, its pivot at its feet.
    static GameObject PersonShell(GameObject go)
    {
        go.layer = Useful.PersonsLayer;
        go.Add<Rigidbody>(r => r.mass = 80f);
        PersonPhysics physics = go.Add<PersonPhysics>();
        go.Add<PersonUserInput>();
        // The centre at height / 2 − radius puts the capsule's bottom HumanRadius below the feet
        // pivot.
        go.Add<CapsuleCollider>(c => { c.radius = PersonPhysics.HumanRadius; c.height = PersonPhysics.HumanDimens.y; c.center = new Vector3(0f, PersonPhysics.HumanDimens.y * 0.5f - PersonPhysics.HumanRadius, 0f); });
        EquipPerson(go);
        CamPivots(go, physics, Pivot(go, "CamPerson", CamPivot.Flavour.Person_Attached, CamPivot.Category.Attached, new Vector3(0f, EyeHeight - PersonPhysics.HumanRadius, -1f), Vector3.zero, 60f));
        return go;
    }

    // A package: carried in a cargo bay as its child, a body of its own only when it leaves (CargoItem).
    static GameObject CargoShell(GameObject go, Vector3 size)
    {
        go.layer = CargoLayer;
        go.Add<CargoItemParachute>(c => { c.HalfLength = size.z * 0.5f; c.HalfWidth = size.x * 0.5f; c.CanBeAirdropped = true; c.Parachute = ParachuteOf(go, 3f); });
        go.Add<BoxCollider>(c => { c.size = size; c.center = new Vector3(0f, size.y * 0.5f, 0f); });
        MatIllum(go, 0, new Material { name = "Package" });
        CargoPersonItem(go, size);
        return go;
    }

    static void CamPivots(GameObject go, PhysSystem physics, params CamPivot[] pivots)
    {
        go.Add<CamViews>(v => { v.PhysSystem = physics; v.Pivots = pivots; });
    }

    static CamPivot Pivot(GameObject parent, string name, CamPivot.Flavour flavour, CamPivot.Category categ, Vector3 pos, Vector3 eulers, float fov)
    {
        // The field of view is the pivot's only parameter.
        return Obj(name, parent, pos, eulers).Add<CamPivot>(p => { p.Flavo = flavour; p.Categ = categ; p.Params = new[] { fov }; });
    }
}
