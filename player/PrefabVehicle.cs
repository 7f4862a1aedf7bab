// What a vehicle prefab needs to drive: wheels (colliders and models), suspension, lights, the camera rabbit, the
// driver's buttons (reverse, auto-brakes), the person's exit locations, and for a tractor its trailer coupling; the platform trailer with its coupling pivot, legs,
// support collider, wheels and bulbs. Each vehicle's origin is on the ground, under its middle.
using UnityEngine;

public enum VehicleKind
{
    Truck4x4,
    Flatbed,
    APC,
    Truck8x8    // tows the platform trailer
}

public static partial class Scene
{
    public const float CouplingHeight = 1.1f;

    // Equips the vehicle (a shell with Rigidbody, VehiclePhysics (SizeVehicle), maybe a BoxCollider (made the body above
    // the wheels), VehicleUserInput, a center of mass, an inertia tensor, a camera rabbit: those kept): the wheels of its
    // kind on axles from the front one to the back one, the front one or two steering, all driven.
    public static void EquipVehicle(GameObject vehicle, VehicleKind kind)
    {
        float radius = kind == VehicleKind.Truck4x4 ? 0.4f : kind == VehicleKind.Flatbed ? 0.5f : 0.6f;
        int steeredAxles = kind == VehicleKind.APC || kind == VehicleKind.Truck8x8 ? 2 : 1;
        float[] axlesZ = kind == VehicleKind.Truck4x4 ? new[] { 1.45f, -1.45f } : kind == VehicleKind.Flatbed ? new[] { 2.4f, -2.2f }
                       : kind == VehicleKind.APC ? new[] { 2.3f, 0.8f, -0.8f, -2.3f } : new[] { 3.8f, 2.4f, -2f, -3.4f };
        VehiclePhysics physics = vehicle.GetComponent<VehiclePhysics>();
        Vector3 size = physics.SizeVehicle;
        float fixedAxleZ = 0f;
        for (int i = steeredAxles; i < axlesZ.Length; i++)
            fixedAxleZ += axlesZ[i] / (axlesZ.Length - steeredAxles);

        physics.Wheels = new VehiclePhysics.WheelParams[axlesZ.Length * 2];
        for (int i = 0; i < physics.Wheels.Length; i++)     // the left side's wheels, then the right side's
        {
            int axle = i % axlesZ.Length;
            physics.Wheels[i] = VehicleWheel(vehicle, i < axlesZ.Length, size.x * 0.5f - 0.3f, axle, axlesZ[axle], radius);
            physics.Wheels[i].Steerable = axle < steeredAxles;
            physics.Wheels[i].Motor = true;
        }
        physics.FixedAxleLocalZ = fixedAxleZ;
        physics.GroundClearance = radius + 0.1f;
        if (physics.CenterOfMass == null)
            physics.CenterOfMass = Obj("CenterOfMass", vehicle, new Vector3(0f, radius + 0.3f, 0f)).transform;
        if (physics.InertiaTensor == Vector3.zero)
            physics.InertiaTensor = BoxInertia(size);
        VehicleBody(vehicle, size, physics.GroundClearance, physics.SizeOffsetZ);
        Part<EasySuspension>(vehicle);

        ObjectLights lights = Part<ObjectLights>(vehicle);
        lights.LightSource = Obj("Headlights", vehicle, new Vector3(0f, size.y * 0.5f, size.z * 0.5f)).Add<Light>();
        lights.BulbsParticles = Obj("Bulbs", vehicle).Add<ParticleSystem>();
        float x = size.x * 0.5f - 0.2f, y = physics.GroundClearance + 0.3f;
        lights.Bulbs = new[] { Bulb(Color.white, -x, y, size.z * 0.5f), Bulb(Color.white, x, y, size.z * 0.5f),
                               Bulb(Color.red, -x, y, -size.z * 0.5f), Bulb(Color.red, x, y, -size.z * 0.5f) };

        VehicleUserInput input = vehicle.GetComponent<VehicleUserInput>();
        if (input != null)
        {
            if (input.CamRabbit == null)
                input.CamRabbit = Obj("CamRabbit", vehicle, new Vector3(0f, size.y * 0.75f, size.z)).transform;
            input.AuxiliaryCommands = new[] { DriverCommand(vehicle, "Reversers", "ReceiveReverseInput"), DriverCommand(vehicle, "AutoBrakes", "ReceiveAutoBrakesInput") };
        }

        Part<PersonVehicleInteract>(vehicle).ExitLocations = new[] {
            ExitLocation(vehicle, "ExitLeft", -1f, size), ExitLocation(vehicle, "ExitRight", 1f, size) };
        VehiclePersonItem(vehicle, size);

        if (kind == VehicleKind.Truck8x8)
            Obj("Coupling", vehicle, new Vector3(0f, CouplingHeight, -size.z * 0.5f - 0.6f))
                .Add<TrailerCoupling>(c => { c.Vehicle = physics; c.ToleranceSquared = 0.25f; });
    }

    // Equips the platform trailer (any object, or a shell with some parts: its mass and SizeTrailer are kept, its coupling
    // pivot, legs and center of mass placed): the platform, the coupling pivot on a drawbar in front (at the trucks'
    // coupling height), legs folding up with the support collider under them (just above the ground), two axles under the
    // middle, two bulbs at the back.
    public static void EquipTrailer(GameObject trailer)
    {
        if (trailer.GetComponent<Rigidbody>() == null)
            trailer.Add<Rigidbody>(r => r.mass = 3000f);
        TrailerPhysics physics = Part<TrailerPhysics>(trailer);
        if (physics.SizeTrailer == Vector3.zero)
            physics.SizeTrailer = new Vector3(2.6f, 1.4f, 9f);
        Vector3 size = physics.SizeTrailer;
        float platform = size.y - 0.3f;     // its bottom
        physics.InertiaTensor = BoxInertia(size);
        physics.CenterOfMass = Place(physics.CenterOfMass, trailer, "CenterOfMass", new Vector3(0f, 1f, 0.3f));
        physics.PivotCoupling = Place(physics.PivotCoupling, trailer, "PivotCoupling", new Vector3(0f, CouplingHeight, size.z * 0.5f + 1.5f));
        VehicleBody(trailer, size, platform, 0f);

        physics.Legs = Place(physics.Legs, trailer, "Legs", new Vector3(0f, platform, size.z * 0.4f));
        GameObject support = Obj("Support", trailer, new Vector3(0f, (platform + 0.3f) * 0.5f, size.z * 0.4f));
        support.layer = Useful.VehiclesLayer;
        physics.SupportColliders = new Collider[] { support.Add<BoxCollider>(c => c.size = new Vector3(2f, platform - 0.3f, 0.4f)) };

        physics.Wheels = new VehiclePhysics.WheelParams[4];
        for (int i = 0; i < 4; i++)
            physics.Wheels[i] = VehicleWheel(trailer, i < 2, size.x * 0.5f - 0.4f, i % 2, i % 2 == 0 ? 1f : -1f, 0.5f);
        Part<EasySuspension>(trailer);

        if (physics.BulbsParticles == null)
            physics.BulbsParticles = Obj("Bulbs", trailer).Add<ParticleSystem>();
        physics.Bulbs = new[] { Bulb(Color.red, 0.2f - size.x * 0.5f, size.y - 0.2f, -size.z * 0.5f), Bulb(Color.red, size.x * 0.5f - 0.2f, size.y - 0.2f, -size.z * 0.5f) };
    }

    // a button (as the vehicle module's buttons, which it links them to) sending the function to the vehicle
    static Controllable.AuxCommand DriverCommand(GameObject vehicle, string button, string function)
    {
        return new Controllable.AuxCommand { AxisName = button, OnDownOnly = true, CommandReceiver = new Useful.EventReceivers { Target = vehicle, FunctionName = function } };
    }

    static Transform Place(Transform t, GameObject parent, string name, Vector3 localPos)
    {
        if (t == null)
            t = Obj(name, parent).transform;
        t.localPosition = localPos;
        return t;
    }

    static ObjectLights.BulbLight Bulb(Color color, float x, float y, float z)
    {
        return new ObjectLights.BulbLight { Color = color, Location = new Vector3(x, y, z), Size = 0.3f };
    }

    static T Part<T>(GameObject go) where T : Component
    {
        T c = go.GetComponent<T>();
        return c != null ? c : go.AddComponent<T>();
    }

    static Vector3 BoxInertia(Vector3 size)     // per unit of mass
    {
        return new Vector3(size.y * size.y + size.z * size.z, size.x * size.x + size.z * size.z, size.x * size.x + size.y * size.y) / 12f;
    }

    // the body's box: above the ground clearance, on the vehicles' layer
    static void VehicleBody(GameObject go, Vector3 size, float clearance, float offsetZ)
    {
        go.layer = Useful.VehiclesLayer;
        BoxCollider body = Part<BoxCollider>(go);
        body.size = new Vector3(size.x, size.y - clearance, size.z);
        body.center = new Vector3(0f, clearance + body.size.y * 0.5f, offsetZ);
    }

    // a wheel collider and its model beside it; at rest (half its suspension compressed) on the ground
    static VehiclePhysics.WheelParams VehicleWheel(GameObject go, bool left, float halfTrack, int axle, float z, float radius)
    {
        string name = (left ? "L" : "R") + axle;
        Vector3 pos = new Vector3(left ? -halfTrack : halfTrack, radius + 0.1f, z);
        return new VehiclePhysics.WheelParams {
            Model = Obj("ModelWheel" + name, go, pos).transform, WCollider = Obj("Wheel" + name, go, pos).Add<WheelCollider>(w => w.radius = radius) };
    }

    // outside the vehicle's side (-1 left, 1 right), facing out, 1 m deep
    static Transform ExitLocation(GameObject vehicle, string name, float side, Vector3 size)
    {
        return Obj(name, vehicle, new Vector3(side * (size.x * 0.5f + 0.6f), 0f, size.z * 0.25f), new Vector3(0f, side * 90f, 0f)).transform;
    }
}
