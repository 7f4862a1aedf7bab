// The cargo parts of the prefabs: the doors' operations (speed limits, drag, sound, twins, removable), the proxy
// colliders of an aircraft's bay (its floor, on which vehicles and persons stand, and the bay's pivot), the parachutes
// of the packages and of the vehicles dropped with one, the packages' layer.
using UnityEngine;

public static partial class Scene
{
    const int CargoLayer = 16;

    static readonly Door Flat = new Door("CARGO FLAT", "CargoFlat"), Hook = new Door("CARGO HOOK", "CargoHook"), CockpitDoor = new Door("COCKPIT DOOR", "CockpitDoor");

    // the doors by their clips: speed limit (km/h), the twin's clip (opening one closes the other first), removable
    // (2: ejected while closed); each plays the door sound
    static void CargoDoors(GameObject go)
    {
        Interior interior = go.GetComponent<Interior>();
        interior.DoorSoundAudioClip = AudioClip.Create("Door", 88200, 1, 44100, false);
        Interior.DoorOperation[] ops = interior.DoorsOperations;
        foreach (Interior.DoorOperation op in ops)
        {
            op.SoundPitch = 1f;
            op.SpeedLimit = op.AnimClipName == Pilot.Clip ? 150f : op.AnimClipName == Side.Clip ? 200f : op.AnimClipName == Flat.Clip ? 450f : op.AnimClipName == CockpitDoor.Clip ? 0f : 300f;
            op.Removable = op.AnimClipName == Side.Clip ? 2 : 0;
            string twin = op.AnimClipName == Ramp.Clip ? Hook.Clip : op.AnimClipName == Hook.Clip ? Ramp.Clip : null;
            op.IdxTwinOperation = System.Array.FindIndex(ops, o => o.AnimClipName == twin);
        }
    }

    // The bay's proxy colliders (a kinematic child body on the ProxyColliders layer): the floor under the bay's pivot,
    // which becomes the proxy's extra pivot, a wall copying the side door (gone when it is ejected).
    static void CargoProxy(GameObject go)
    {
        CargoBay bay = go.GetComponent<CargoBay>();
        Interior interior = go.GetComponent<Interior>();
        GameObject proxy = Obj("Proxy", go);
        proxy.Add<Rigidbody>(r => { r.isKinematic = true; r.useGravity = false; });
        Transform pivot = bay.Pivot;
        pivot.parent = proxy.transform;
        Vector3 floor = pivot.localPosition + new Vector3(0f, -0.05f, (bay.DistFront - bay.DistBack) * 0.5f);
        GameObject floorBox = Obj("Floor", proxy, floor);
        floorBox.Add<BoxCollider>(c => { c.isTrigger = true; c.size = new Vector3(bay.Width, 0.1f, bay.DistTotal); });
        GameObject sideWall = Obj("SideWall", proxy, floor + new Vector3(-bay.Width * 0.5f, 1f, 0f));
        sideWall.Add<BoxCollider>(c => { c.isTrigger = true; c.size = new Vector3(0.1f, 2f, bay.DistTotal); });
        foreach (Transform part in proxy.GetComponentsInChildren<Transform>(true))
            part.gameObject.layer = Useful.ProxyCollidersLayer;
        Interior.DoorOperation side = System.Array.Find(interior.DoorsOperations, o => o.AnimClipName == Side.Clip);
        go.GetComponent<PhysSystem>().ProxyColl = proxy.Add<ProxyColliders>(p =>
        {
            p.LinkedRigid = go.GetComponent<Rigidbody>();
            p.LinkedCargoBay = bay;
            p.ExtraPivots = new[] { pivot };
            p.Links = side == null ? new ProxyColliders.ProxyLink[0] : new[] { new ProxyColliders.ProxyLink { Real = side.Door, Proxy = sideWall } };
        });
        bay.Pivot = null;
    }

    // the packages, kinematic while carried across from a bay to another (CargoItem.StartTransfer), don't push the
    // aircraft and vehicles that carry them; nor do the vehicles an aircraft carries, driven or dropped out of its bay,
    // touch its solid damage boxes (world boxes, wider than the hollow fuselage they stand for)
    static void CargoLayers()
    {
        Physics.IgnoreLayerCollision(CargoLayer, Useful.AircraftLayer);
        Physics.IgnoreLayerCollision(CargoLayer, Useful.VehiclesLayer);
        Physics.IgnoreLayerCollision(Useful.VehiclesLayer, Useful.AircraftLayer);
    }

    // a parachute, its canopy above the body, hidden until deployed
    static Parachute ParachuteOf(GameObject go, float height)
    {
        GameObject canopy = Obj("Canopy", go, new Vector3(0f, height, 0f));
        canopy.Add<MeshRenderer>(r => r.sharedMaterial = new Material { name = "Canopy" });
        return go.Add<Parachute>(p => p.Canopy = canopy);
    }

    static void VehicleParachute(GameObject go)
    {
        go.GetComponent<CargoItemVehicle>().Parachute = ParachuteOf(go, 6f);
    }
}
