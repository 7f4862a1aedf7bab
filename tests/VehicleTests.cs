using System.IO;
using UnityEngine;
using Xunit;

// Driving: a vehicle driven with the keys and the on-screen controls, left alone, parked on a moving proxy; its
// suspension; the AI truck on its route; the platform trailer coupled, towed and left; then the rules they rest on.
public class VehicleTests
{
    static readonly Vector3 Open = new Vector3(-400f, 12f, 800f);     // open ground on the north island

    // An equipped vehicle of that kind in the scene, on the ground heading north, that the panel gave control of.
    static VehiclePhysics Drive(VehicleKind kind, Vector3 pos, bool control = true)
    {
        GameObject prefab = (GameObject)Resources.Load("Prefabs/Vehicles/" + kind);
        if (prefab.GetComponentsInChildren<WheelCollider>(true).Length == 0)    // until the mission's prefabs are equipped
            Scene.EquipVehicle(prefab, kind);
        GameObject vehicle = Object.Instantiate(prefab);
        vehicle.transform.position = pos;
        EngineLoop.Frames(30);
        if (control)
            vehicle.GetComponent<VehicleUserInput>().State = ControlStatus.Active;
        return vehicle.GetComponent<VehiclePhysics>();
    }

    static void Do(params string[] lines)
    {
        StringWriter output = new StringWriter();
        foreach (string line in lines)
            Host.Do(line, output);
        Assert.Equal("", output.ToString());
    }

    static float Kmph(VehiclePhysics v) { return v.FwdAndBackSpeed * Useful.ConvMSToKmH; }

    [Fact]
    public void DriveWithTheKeys()
    {
        Scene.Build();
        VehiclePhysics truck = Drive(VehicleKind.Truck4x4, Open);
        VehiclePhysics.WheelParams front = truck.Wheels[0];
        Do("axis Throttle 1", "frames 120");
        Assert.True(Kmph(truck) > 40f && truck.transform.position.z > Open.z + 10f);
        Assert.Equal(VehiclePhysics.EngineState.ON, truck.CrtEngineState);
        Assert.NotEqual(0f, front.RotAngle);                            // the wheels spin

        Do("axis Roll 1", "frames 60");                                 // steer right
        Assert.True(truck.CrtSteerAngle > 30f && truck.transform.eulerAngles.y > 15f);
        Assert.True(Vector3.Angle(truck.transform.right, front.Model.right) > 30f);    // the front wheels steer
        Assert.Equal(2, truck.AutoBrakes);                              // too fast for that steer: braking

        Do("axis Roll 0", "axis Throttle 0", "frames 30");              // released: the auto-brakes brake
        Assert.True(truck.BrakesInput >= 0.5f);
        Do("axis Brakes 1", "frames 180", "axis Brakes 0");
        Assert.True(Mathf.Abs(Kmph(truck)) < 0.5f);

        truck.gameObject.SendMessage("ReceiveReverseInput");
        Do("axis Throttle 1", "frames 60", "axis Throttle 0");
        Assert.True(truck.Reverse && Kmph(truck) < -10f);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void DriveWithTheOnScreenSteeringAndThrottle()
    {
        Scene.Build();
        VehiclePhysics truck = Drive(VehicleKind.Flatbed, Open);
        Useful.UseTouchControls = true;
        try
        {
            truck.gameObject.SendMessage("ReceiveThrottleInput", new Vector2(0f, 1f));
            truck.gameObject.SendMessage("ReceiveSteerInput", new Vector2(-0.5f, 0f));
            EngineLoop.Frames(120);
            Assert.True(Kmph(truck) > 20f);
            Assert.Equal(-0.5f * truck.MaxSteerAngle, truck.CrtSteerAngle, 2);
            Assert.True(truck.transform.eulerAngles.y > 180f && truck.transform.eulerAngles.y < 350f);     // turned left
        }
        finally
        {
            Useful.UseTouchControls = false;
        }
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void LeftAloneAVehicleStops()
    {
        Scene.Build();
        VehiclePhysics truck = Drive(VehicleKind.APC, Open);
        Do("axis Throttle 1", "frames 90", "axis Throttle 0");
        truck.GetComponent<VehicleUserInput>().State = ControlStatus.NoUserInput;
        EngineLoop.Frames(30);
        Assert.Equal(PhysSystem.MobilityState.Immobile, truck.Mobility);
        Assert.Equal(VehiclePhysics.EngineState.OFF, truck.CrtEngineState);
        Assert.True(truck.Velo < 0.3f);
        Assert.True(truck.CanBeLeftHere);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void FreeLookLetsTheCameraGoFromTheRabbit()
    {
        Scene.Build();
        VehiclePhysics truck = Drive(VehicleKind.Truck4x4, Open);
        Useful.UseFollowCams.ResetCamViews(truck.GetComponent<CamViews>());
        Transform cam = Useful.UseFollowCams.transform, rabbit = truck.GetComponent<VehicleUserInput>().CamRabbit;
        EngineLoop.Frames(120);
        Assert.True(Vector3.Angle(cam.forward, rabbit.position - cam.position) < 1f);      // looks at the rabbit ahead

        truck.gameObject.SendMessage("ReceiveFreeLookInput", true);
        EngineLoop.Frames(2);
        Assert.True(truck.GetComponent<VehicleUserInput>().FreeLook);
        Assert.Equal(Useful.UseFollowCams.CrtCamPivot.Rotation.eulerAngles, cam.eulerAngles);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void ParkedOnAMovingProxyItRidesAlong()
    {
        Scene.Build();
        GameObject carrier = Scene.Obj("Carrier", null, Open + new Vector3(0f, 3f, 0f));      // a bay's floor, above the ground
        carrier.layer = Useful.ProxyCollidersLayer;
        Rigidbody body = carrier.Add<Rigidbody>(r => r.isKinematic = true);
        carrier.Add<BoxCollider>(c => { c.size = new Vector3(6f, 0.2f, 14f); c.center = new Vector3(0f, -0.1f, 0f); });
        carrier.Add<ProxyColliders>(p => p.LinkedRigid = body);
        carrier.SetActive(true);
        VehiclePhysics truck = Drive(VehicleKind.Truck4x4, carrier.transform.position, false);
        Assert.Equal(PhysSystem.MobilityState.Immobilized, truck.Mobility);
        Vector3 onCarrier = carrier.transform.InverseTransformPoint(truck.transform.position);

        for (int i = 0; i < 60; i++)
        {
            carrier.transform.position += new Vector3(0.5f, 0.1f, 0f);
            carrier.transform.Rotate(Vector3.up, 1f);
            EngineLoop.Frame();
        }
        Assert.True((carrier.transform.TransformPoint(onCarrier) - truck.transform.position).magnitude < 0.01f);
        Assert.Equal(60f, truck.transform.eulerAngles.y, 1);
        Assert.True(truck.CanBeLeftHere);

        truck.GetComponent<VehicleUserInput>().State = ControlStatus.Active;
        Assert.Equal(PhysSystem.MobilityState.Mobile, truck.Mobility);
        Assert.False(truck.OwnRigid.isKinematic);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void EasySuspensionSetsTheSpringsFromTheMass()
    {
        Scene.Build();
        VehiclePhysics truck = Drive(VehicleKind.Truck8x8, Open, false);
        EasySuspension suspension = truck.GetComponent<EasySuspension>();
        foreach (VehiclePhysics.WheelParams wp in truck.Wheels)
        {
            WheelCollider wc = wp.WCollider;
            float mass = truck.OwnRigid.mass / truck.Wheels.Length;
            Assert.Equal(mass, wc.sprungMass, 1);
            Assert.Equal(mass * suspension.naturalFrequency * suspension.naturalFrequency, wc.suspensionSpring.spring, 0);
            Assert.Equal(2f * suspension.dampingRatio * Mathf.Sqrt(wc.suspensionSpring.spring * mass), wc.suspensionSpring.damper, 0);
            Assert.Equal(mass * 9.81f / (0.5f * wc.suspensionSpring.spring), wc.suspensionDistance, 3);
            Assert.True(wc.isGrounded);
        }
        Assert.Equal(Open.y, truck.transform.position.y, 1);           // resting on its wheels
        Assert.Empty(EngineLoop.Errors);
    }
}
