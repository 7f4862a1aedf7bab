/*
 * Drives vehicle prefabs through the engine loop and checks the physics, control and coupling
 * state they reach. Each test rebuilds the scene with Scene.Build, spawns a vehicle through Drive,
 * then feeds input as text commands through Do and Host.Do or as SendMessage calls, advancing time
 * in EngineLoop frames before asserting. Most tests end by requiring EngineLoop.Errors to be
 * empty, so any error logged during the run fails them. Both coupling tests get their trailer from
 * Trailer; BackUp only closes the gap if the reversers were toggled first, so that its throttle
 * moves the truck backward.
 */
using System.IO;
using UnityEngine;
using Xunit;

// Driving: a vehicle driven with the keys and the on-screen controls, left alone, parked on a moving proxy; its
// suspension; the AI truck on its route; the platform trailer coupled, towed and left; then the rules they rest on.
public class VehicleTests
{
    /// <summary>
    /// Tests measure from this point: the keys test needs z past Open.z + 10, the suspension test
    /// expects y back at Open.y, and Trailer places the trailer 20 m south of it.
    /// </summary>
    static readonly Vector3 Open = new Vector3(-400f, 12f, 800f);     // open ground on the north island

    // An equipped vehicle of that kind in the scene, on the ground heading north, that the panel gave control of.
    static VehiclePhysics Drive(VehicleKind kind, Vector3 pos, bool control = true)
    {
        // The enum's name forms the resource path, so VehicleKind.Truck4x4 loads
        // "Prefabs/Vehicles/Truck4x4".
        GameObject prefab = (GameObject)Resources.Load("Prefabs/Vehicles/" + kind);
        // The true argument counts inactive children too, so a prefab that already has wheel
        // colliders anywhere is not equipped again.
        if (prefab.GetComponentsInChildren<WheelCollider>(true).Length == 0)    // until the mission's prefabs are equipped
            Scene.EquipVehicle(prefab, kind);
        GameObject vehicle = Object.Instantiate(prefab);
        vehicle.transform.position = pos;
        // Thirty frames let the vehicle settle onto the ground before control is given or anything
        // is asserted.
        EngineLoop.Frames(30);
        if (control)
            vehicle.GetComponent<VehicleUserInput>().State = ControlStatus.Active;
        return vehicle.GetComponent<VehiclePhysics>();
    }

    /// <summary>
    /// All lines write into one writer, and the empty-output check runs only after every line has
    /// executed, so any text from any command fails the call.
    /// </summary>
    static void Do(params string[] lines)
    {
        StringWriter output = new StringWriter();
        foreach (string line in lines)
            Host.Do(line, output);
        Assert.Equal("", output.ToString());
    }

    /// <summary>
    /// FwdAndBackSpeed is signed, so this is negative when backing; the reverse assertions depend
    /// on that.
    /// </summary>
    static float Kmph(VehiclePhysics v) { return v.FwdAndBackSpeed * Useful.ConvMSToKmH; }

    [Fact]
    public void DriveWithTheKeys()
    {
        Scene.Build();
        VehiclePhysics truck = Drive(VehicleKind.Truck4x4, Open);
        VehiclePhysics.WheelParams front = truck.Wheels[0];
        Do("axis Throttle 1", "frames 30");
        // Thirty frames at full axis must leave the throttle input only part way up, between 0.3
        // and 0.5.
        Assert.InRange(truck.ThrottleInput, 0.3f, 0.5f);                // the throttle ramps at its rate a second
        Do("frames 150");
        Assert.True(Kmph(truck) > 40f && truck.transform.position.z > Open.z + 10f);
        Assert.Equal(VehiclePhysics.EngineState.ON, truck.CrtEngineState);
        // front was taken before the truck moved; a nonzero angle shows its wheel has turned since
        // then.
        Assert.NotEqual(0f, front.RotAngle);                            // the wheels spin

        Do("axis Roll 1", "frames 60");                                 // steer right
        Assert.True(truck.CrtSteerAngle > 30f && truck.transform.eulerAngles.y > 15f);
        Assert.True(Vector3.Angle(truck.transform.right, front.Model.right) > 30f);    // the front wheels steer
        // AutoBrakes values as AutoBrakeDecisions exercises them: 0 off, 1 not braking, 2 braking.
        Assert.Equal(2, truck.AutoBrakes);                              // too fast for that steer: braking

        // With both axes released, the auto-brakes apply at least half brakes, matching the 0.5
        // that AutoBrakeDecisions checks.
        Do("axis Roll 0", "axis Throttle 0", "frames 90");              // released (ramped down): the auto-brakes brake
        Assert.True(truck.BrakesInput >= 0.5f);
        // Braking for 180 frames brings the truck below 0.5 km/h, so the reversers are toggled at
        // a standstill.
        Do("axis Brakes 1", "frames 180", "axis Brakes 0");
        Assert.True(Mathf.Abs(Kmph(truck)) < 0.5f);

        // Toggling the reversers sets Reverse, so the same positive throttle then gives a negative
        // Kmph.
        Do("button Reversers");
        Do("axis Throttle 1", "frames 90", "axis Throttle 0");
        Assert.True(truck.Reverse && Kmph(truck) < -10f);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void DriveWithTheOnScreenSteeringAndThrottle()
    {
        Scene.Build();
        VehiclePhysics truck = Drive(VehicleKind.Flatbed, Open);
        // UseTouchControls is global; the finally block resets it, even when an assertion throws,
        // so later tests read the keys again.
        Useful.UseTouchControls = true;
        try
        {
            // The messages carry Vector2 values: throttle in y, steering in x.
            truck.gameObject.SendMessage("ReceiveThrottleInput", new Vector2(0f, 1f));
            truck.gameObject.SendMessage("ReceiveSteerInput", new Vector2(-0.5f, 0f));
            EngineLoop.Frames(120);
            Assert.True(Kmph(truck) > 20f);
            // A steer input of -0.5 gives half the maximum angle to the left, checked to two
            // decimals.
            Assert.Equal(-0.5f * truck.MaxSteerAngle, truck.CrtSteerAngle, 2);
            // The truck starts heading north (0 degrees), so a left turn wraps the yaw below 360;
            // the bounds exclude a right turn and a truck still facing north.
            Assert.True(truck.transform.eulerAngles.y > 180f && truck.transform.eulerAngles.y < 350f);     // turned left

            GameObject brakes = Scene.Obj("Brakes", Scene.Find("UI"));      // as the panel's brakes button
            brakes.Add<UIButtonMessage>(b => { b.target = truck.gameObject; b.functionName = "ReceiveBrakesInput"; b.trigger = UIButtonMessage.Trigger.OnPressAndRelease; });
            NGUIHost.Press(brakes, true);
            EngineLoop.Frames(2);
            Assert.Equal(1f, truck.BrakesInput);
            NGUIHost.Press(brakes, false);
            EngineLoop.Frames(2);
            // Only a drop below 1 is required two frames after release, not a return to zero.
            Assert.True(truck.BrakesInput < 1f);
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
        // The throttle was released first, so 30 frames without user input are enough to stop the
        // vehicle, switch the engine off and make it Immobile.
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
        // Points the follow cameras at this truck's views so the camera tracks its rabbit.
        Useful.UseFollowCams.ResetCamViews(truck.GetComponent<CamViews>());
        Transform cam = Useful.UseFollowCams.transform, rabbit = truck.GetComponent<VehicleUserInput>().CamRabbit;
        EngineLoop.Frames(120);
        Assert.True(Vector3.Angle(cam.forward, rabbit.position - cam.position) < 1f);      // looks at the rabbit ahead

        // In free look, the camera takes the current pivot's rotation exactly instead of aiming at
        // the rabbit.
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
        // The floor sits 3 m above Open and is made kinematic on the proxy layer, with
        // ProxyColliders linked to its rigidbody; it is activated only after all components are
        // added.
        GameObject carrier = Scene.Obj("Carrier", null, Open + new Vector3(0f, 3f, 0f));      // a bay's floor, above the ground
        carrier.layer = Useful.ProxyCollidersLayer;
        Rigidbody body = carrier.Add<Rigidbody>(r => r.isKinematic = true);
        carrier.Add<BoxCollider>(c => { c.size = new Vector3(6f, 0.2f, 14f); c.center = new Vector3(0f, -0.1f, 0f); });
        carrier.Add<ProxyColliders>(p => p.LinkedRigid = body);
        carrier.SetActive(true);
        // Spawned without control, the truck is Immobilized while it rests on the proxy.
        VehiclePhysics truck = Drive(VehicleKind.Truck4x4, carrier.transform.position, false);
        Assert.Equal(PhysSystem.MobilityState.Immobilized, truck.Mobility);
        // The truck's position in the carrier's local space; riding along means it stays at this
        // local point.
        Vector3 onCarrier = carrier.transform.InverseTransformPoint(truck.transform.position);

        // Each frame the carrier moves 0.5 m east and 0.1 m up and turns 1 degree, so after 60
        // frames it has yawed 60 degrees; the truck must match that yaw and stay within 1 cm of
        // its local point.
        for (int i = 0; i < 60; i++)
        {
            carrier.transform.position += new Vector3(0.5f, 0.1f, 0f);
            carrier.transform.Rotate(Vector3.up, 1f);
            EngineLoop.Frame();
        }
        Assert.True((carrier.transform.TransformPoint(onCarrier) - truck.transform.position).magnitude < 0.01f);
        Assert.Equal(60f, truck.transform.eulerAngles.y, 1);
        Assert.True(truck.CanBeLeftHere);

        // The State setter switches mobility at once, with no frame in between, and the rigidbody
        // stops being kinematic.
        truck.GetComponent<VehicleUserInput>().State = ControlStatus.Active;
        Assert.Equal(PhysSystem.MobilityState.Mobile, truck.Mobility);
        Assert.False(truck.OwnRigid.isKinematic);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void EasySuspensionSetsTheSpringsFromTheMass()
    {
        Scene.Build();
        // Without control the truck stays still, so the springs are checked at rest.
        VehiclePhysics truck = Drive(VehicleKind.Truck8x8, Open, false);
        EasySuspension suspension = truck.GetComponent<EasySuspension>();
        foreach (VehiclePhysics.WheelParams wp in truck.Wheels)
        {
            WheelCollider wc = wp.WCollider;
            // Each wheel carries an equal share of the body's mass, e.g. 8000 kg over 8 wheels
            // gives 1000 kg.
            float mass = truck.OwnRigid.mass / truck.Wheels.Length;
            Assert.Equal(mass, wc.sprungMass, 1);
            // Spring = m·f²: with 1000 kg and a natural frequency of 5, 25000.
            Assert.Equal(mass * suspension.naturalFrequency * suspension.naturalFrequency, wc.suspensionSpring.spring, 0);
            // Damper = 2·ζ·√(k·m): with k 25000 and m 1000, 2·ζ·5000.
            Assert.Equal(2f * suspension.dampingRatio * Mathf.Sqrt(wc.suspensionSpring.spring * mass), wc.suspensionSpring.damper, 0);
            // Travel is twice the static compression m·g/k: 1000·9.81/12500 ≈ 0.785 m.
            Assert.Equal(mass * Useful.Gravity / (0.5f * wc.suspensionSpring.spring), wc.suspensionDistance, 3);
            Assert.True(wc.isGrounded);
        }
        Assert.Equal(Open.y, truck.transform.position.y, 1);           // resting on its wheels
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void TheAITruckFollowsItsRoute()
    {
        Scene.Build();      // its route's value ending with a blank line, as an edit can leave it
        Mission.MsObj mo = Scene.Find("Missions/" + Scene.AIRoutesMission).GetComponent<Mission>().MissionObjects.Find(o => o.Description == "AITruck");
        // Replaces the first parameter before the mission starts, so the mission reads the value
        // with its trailing line break.
        mo.Params[0] = new Mission.MsParam(Mission.MsTypeParam.RoutePoints, mo.Params[0].Value + "\r\n");
        // Opens the missions tab, picks the routes mission and starts it; the truck then exists
        // under MissionTemp.
        MissionTests.Do("frames 2", "click UI/Menus/Tabs/Missions", "click UI/Menus/Missions/List/" + Scene.AIRoutesMission, "click UI/Menus/Missions/Start", "frames 1");
        VehiclePhysics truck = Scene.Find("World/MissionTemp/AITruck").GetComponent<VehiclePhysics>();
        float straight = 0f, bend = 0f, reverse = 0f, waited = 0f;
        // 3000 frames; the zones below are fixed world coordinates along the route.
        for (int i = 0; i < 60 * 50; i++)
        {
            EngineLoop.Frame();
            Vector3 pos = truck.transform.position;
            float kmph = Kmph(truck);
            // The else-if puts every point south of z 485 that lies outside the straight's box
            // into the bend, including points west of x -180.
            if (pos.z < 462f && pos.x > -180f)
                straight = Mathf.Max(straight, kmph);
            else if (pos.z < 485f)
                bend = Mathf.Max(bend, kmph);
            reverse = Mathf.Min(reverse, kmph);
            // Stopped time accumulates only inside the yard band, z 525 to 535.
            if (pos.z > 525f && pos.z < 535f && Mathf.Abs(kmph) < 0.1f)
                waited += Time.deltaTime;
        }
        Assert.True(straight > 60f && bend > 15f && bend < 40f, straight + " " + bend);     // speeds up, slows for the bend
        Assert.True(reverse < -20f);                                                      // backs into the yard
        Assert.True(waited > 2.9f && waited < 3.5f, "waited " + waited);                  // waits there, then drives out
        Assert.True((truck.transform.position - new Vector3(-100f, 12f, 610f)).magnitude < 5f && Mathf.Abs(Kmph(truck)) < 0.1f);
        Assert.Empty(EngineLoop.Errors);
    }

    // Backs the truck slowly until its coupling is that close to the trailer's pivot.
    static void BackUp(VehiclePhysics truck, TrailerCoupling coupling, TrailerPhysics trailer, float dist)
    {
        // Throttle 0.3 is applied only below 3 km/h and released otherwise, so the truck creeps;
        // the loop gives up after 3000 frames if the gap never closes.
        for (int i = 0; i < 3000 && (coupling.transform.position - trailer.PivotCoupling.position).magnitude > dist; i++)
            Do("axis Throttle " + (Mathf.Abs(Kmph(truck)) < 3f ? 0.3f : 0f), "frames 1");
        // Braking 30 frames leaves the truck stopped before the caller tries to couple.
        Do("axis Throttle 0", "axis Brakes 1", "frames 30", "axis Brakes 0");
    }

    static Color32 Bulb(TrailerPhysics trailer)
    {
        // Reads at most two particles; the tests look only at the first one's alpha, 255 when lit
        // and 0 when dark.
        ParticleSystem.Particle[] bulbs = new ParticleSystem.Particle[2];
        trailer.BulbsParticles.GetParticles(bulbs);
        return bulbs[0].color;
    }

    // The platform trailer 20 m behind the truck, as a mission leaves it.
    static TrailerPhysics Trailer()
    {
        // 20 m south of Open, behind a truck that spawns there facing north.
        GameObject trailer = Scene.Obj("Trailer", null, Open - new Vector3(0f, 0f, 20f));
        Scene.EquipTrailer(trailer);
        trailer.SetActive(true);
        return trailer.GetComponent<TrailerPhysics>();
    }

    [Fact]
    public void CoupleTowAndLeaveThePlatformTrailer()
    {
        Scene.Build();
        TrailerPhysics trailer = Trailer();
        VehiclePhysics truck = Drive(VehicleKind.Truck8x8, Open);
        TrailerCoupling coupling = truck.GetComponentInChildren<TrailerCoupling>();
        WarningsDisplay warnings = Useful.UseGamePanel.WarnDisplay;

        // ExecuteCoupling returns 1 on coupling, 0 on decoupling, and -1 on refusal, which also
        // sets a warning.
        Assert.Equal(-1, coupling.ExecuteCoupling());
        Assert.Equal(WarningsDisplay.WarnType.CantCoupleNoTrailer, warnings.CrtWarning);
        Do("button Reversers");
        BackUp(truck, coupling, trailer, 1.5f);
        Assert.Equal(-1, coupling.ExecuteCoupling());
        Assert.Equal(WarningsDisplay.WarnType.CantCoupleNotClose, warnings.CrtWarning);
        BackUp(truck, coupling, trailer, 0.4f);
        Assert.Equal(1, coupling.ExecuteCoupling());
        Assert.Same(truck, trailer.TractorVehicle);
        // Toggles the reversers back so the throttle below tows forward.
        Do("button Reversers");
        float wheelAngle = trailer.Wheels[0].RotAngle, z = trailer.transform.position.z;
        Do("axis Throttle 0.6", "frames 120", "axis Roll 0.2", "frames 120", "axis Roll 0");
        Assert.True(trailer.transform.position.z > z + 10f && trailer.transform.eulerAngles.y > 5f, trailer.transform.position + " " + trailer.transform.eulerAngles + " " + truck.transform.eulerAngles);     // follows the truck
        Assert.True((coupling.transform.position - trailer.PivotCoupling.position).magnitude < 0.3f);
        Assert.NotEqual(wheelAngle, trailer.Wheels[0].RotAngle);
        // While towed the legs are raised to 90 degrees and the support colliders are disabled;
        // after decoupling both revert.
        Assert.Equal(90f, trailer.Legs.localEulerAngles.x, 1);
        Assert.False(trailer.SupportColliders[0].enabled);
        Assert.Equal(255, Bulb(trailer).a);                             // its bulbs lit with the truck's lights
        truck.gameObject.SendMessage("OnToggleLights");                 // the lights button
        EngineLoop.Frames(10);
        Assert.False(truck.GetComponent<ObjectLights>().LightSource.enabled);
        Assert.Equal(0, Bulb(trailer).a);
        truck.gameObject.SendMessage("OnToggleLights");
        EngineLoop.Frames(10);
        Assert.Equal(255, Bulb(trailer).a);

        Assert.Equal(-1, coupling.ExecuteCoupling());                    // still moving
        Assert.Equal(WarningsDisplay.WarnType.CantDecoupleHere, warnings.CrtWarning);
        // Braking 240 frames stops the rig, so decoupling is accepted.
        Do("axis Throttle 0", "axis Brakes 1", "frames 240", "axis Brakes 0");
        Assert.Equal(0, coupling.ExecuteCoupling());
        // Sixty frames let the legs come back down.
        EngineLoop.Frames(60);
        Assert.Null(coupling.Trailer);
        Assert.Equal(0f, trailer.Legs.localEulerAngles.x, 1);
        Assert.True(trailer.SupportColliders[0].enabled);
        Assert.Equal(0, Bulb(trailer).a);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void SpeedLimitForASteerAngle()
    {
        Scene.Build();
        VehiclePhysics truck = Drive(VehicleKind.Truck4x4, Open, false);
        float wheelBase = 2.9f, ac = truck.LimitCentrifugalAcceleration;
        // With no steer the limit is the vehicle's top speed.
        Assert.Equal(truck.MaxSpeedMS, truck.GetSpeedLimitForSteer(0f));
        // v = √(a·L/tan θ), the speed at which the turn radius L/tan θ reaches the acceleration
        // limit; at 0.2 rad, tan(π/2 − 0.2) ≈ 4.93, so the radius is about 14.3 m with a wheelbase
        // of 2.9.
        Assert.Equal(Mathf.Sqrt(ac * wheelBase * Mathf.Tan(Mathf.PI / 2 - 0.2f)), truck.GetSpeedLimitForSteer(0.2f), 3);
        Assert.Equal(truck.GetSpeedLimitForSteer(0.2f), truck.GetSpeedLimitForSteer(-0.2f));
        // 1.5 rad is clamped to 45 degrees, where tan is 1, leaving √(a·L).
        Assert.Equal(Mathf.Sqrt(ac * wheelBase), truck.GetSpeedLimitForSteer(1.5f), 3);     // past the max steer angle (45)
    }

    [Fact]
    public void AutoBrakeDecisions()
    {
        Scene.Build();
        VehiclePhysics truck = Drive(VehicleKind.Truck4x4, Open);
        System.Action<float, float, float> move = (speed, steer, throttle) =>
        {
            // Sets the velocity directly and calls Move with a 0.02 s step, so the decision is
            // taken within the call, without frames.
            truck.OwnRigid.velocity = truck.transform.forward * speed;
            truck.Move(0.02f, steer, throttle, 0f);
        };
        move(10f, 0f, 1f);                  // below the wanted speed: no braking
        Assert.Equal(1, truck.AutoBrakes);
        Assert.Equal(0f, truck.BrakesInput);
        // One call at full steer is not enough; the second call reaches braking.
        move(30f, 1f, 1f);                  // full steer wants AutoSpeedMin: above it, then braking
        move(30f, 1f, 1f);
        Assert.Equal(2, truck.AutoBrakes);
        Assert.Equal(1f, truck.BrakesInput);
        move(1f, 1f, 1f);                   // slowed down: accelerating again
        Assert.Equal(1, truck.AutoBrakes);
        Assert.Equal(0f, truck.BrakesInput);
        // Ten calls let the throttle ramp down before half brakes apply.
        for (int i = 0; i < 10; i++)
            move(1f, 0f, 0f);               // throttle released (ramped down): half brakes
        Assert.Equal(0.5f, truck.BrakesInput);
        Assert.Equal(2, truck.AutoBrakes);
        truck.ToggleAutoBrakes();           // off: none
        move(1f, 0f, 0f);
        Assert.Equal(0, truck.AutoBrakes);
        Assert.Equal(0f, truck.BrakesInput);
    }

    [Fact]
    public void CouplingTolerance()
    {
        Scene.Build();
        TrailerPhysics trailer = Trailer();
        TrailerCoupling coupling = Drive(VehicleKind.Truck8x8, Open, false).GetComponentInChildren<TrailerCoupling>();
        System.Func<float, int> coupleAt = dist =>
        {
            // Shifts the trailer so its pivot sits dist straight south (Vector3.back) of the
            // coupling.
            trailer.transform.position += coupling.transform.position + Vector3.back * dist - trailer.PivotCoupling.position;
            return coupling.ExecuteCoupling();
        };
        // The tolerance is stored squared; its root is the radius, bracketed here by ±0.05 m.
        Assert.Equal(-1, coupleAt(Mathf.Sqrt(coupling.ToleranceSquared) + 0.05f));
        Assert.Equal(1, coupleAt(Mathf.Sqrt(coupling.ToleranceSquared) - 0.05f));
    }
}
