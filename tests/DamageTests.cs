using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using DT = Damageable.DamageType;

// Damage and crashes, floating aircraft and vehicles: free flight started from the menu, the aircraft flown with the
// host's actions (or put where the test starts), then what the damage did to the parts, the mission, the cockpit, the panel.
public class DamageTests
{
    /// <summary>
    /// Runs the host's actions in order, each to its end before the next; their output is dropped.
    /// </summary>
    static void Do(params string[] actions)
    {
        foreach (string action in actions)
            Host.Do(action, TextWriter.Null);
    }

    // FLY from the free-flight menu (on the runway); the panel's aircraft module gets the damage events, as it does
    // when it links the aircraft.
    static AircraftPhysics Fly()
    {
        Scene.Build();
        Do("frames 2", "click UI/Menus/Tabs/FreeFlight", "click UI/Menus/FreeFlight/Fly", "frames 2");
        AircraftPhysics aircraft = GameObject.Find("Turboprop").GetComponent<AircraftPhysics>();
        // MissionOver and Warning read what the panel made of the damage events this receiver
        // passes on.
        Useful.FindAndSetReceiver(aircraft.GetComponent<Damageable>().DamageEventReceivers, "_Reserved_PanelGame_", Scene.Find("UI/Game/Flight"), "OnViewDamageEffect");
        return aircraft;
    }

    // FLY, then the aircraft put at pos heading east, in flight at speedKmph with its gear up (or down).
    static AircraftPhysics FlyAt(Vector3 pos, float speedKmph, bool gearDown = false)
    {
        AircraftPhysics aircraft = Fly();
        aircraft.transform.position = pos;
        // The user input is given the throttle SetInFlight returns, as FlightTests' spawns also
        // do.
        aircraft.GetComponent<AircraftUserInput>().ReceiveThrottleInput(new Vector2(0, aircraft.SetInFlight(speedKmph, -1)));
        // SetInFlight leaves the gear up; the button lowers it, which the gear refuses while the
        // aircraft is grounded.
        if (gearDown)
            Do("frames 90", "button Gear", "frames 240");       // once off the ground (the runway where it started)
        return aircraft;
    }

    // A vehicle of that kind, driven by the user, east down the slipway from dist metres before the water.
    static VehiclePhysics DriveToTheWater(string kind, float dist)
    {
        Scene.Build();
        GameObject vehicle = UnityEngine.Object.Instantiate((GameObject)Resources.Load("Prefabs/Vehicles/" + kind));
        // The top's height over SlipwayStep gives the steps down to height 0, each
        // SlipwayStepLength long. For example, a top 3 m high with steps of 0.5 m over 2 m puts
        // the water 12 m east of the top, and dist 40 then puts the vehicle 28 m west of the top.
        // The height is set to 0.
        vehicle.transform.position = Scene.SlipwayTop + new Vector3(Scene.SlipwayTop.y / Scene.SlipwayStep * Scene.SlipwayStepLength - dist, -Scene.SlipwayTop.y, 0f);
        // Yaw 90: facing +x, east, down the slipway.
        vehicle.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        EngineLoop.Frames(30);
        // It has 30 frames on its own first, then the user's input drives it.
        vehicle.GetComponent<VehicleUserInput>().State = ControlStatus.Active;
        return vehicle.GetComponent<VehiclePhysics>();
    }

    // the panel shows the mission's end (its sub-panel hidden) with the cause
    static bool MissionOver()
    {
        // EndsWith: the label holds more text before the cause.
        return !Scene.Find("UI/Game/SubPanel").activeSelf && Scene.Find("UI/Game/End/Finish").GetComponent<UILabel>().text.EndsWith("CAUSE: Aircraft destroyed");
    }

    static bool Broken(AircraftPhysics aircraft, DT type)
    {
        // Below 0 is broken, 0 whole. Index 0 reads the type's own entry; an engine's index counts
        // on from Engine1, so FlightTests reads Engine2's hit at (Engine1, 1).
        return aircraft.GetMalfunction(type, 0) < 0f;
    }

    static WarningsDisplay.WarnType Warning()
    {
        return Scene.Find("UI/Game/Warnings").GetComponent<WarningsDisplay>().CrtWarning;
    }

    static Damageable.WreckDetails Wreck(AircraftPhysics aircraft, DT type)
    {
        // Gives the default when the aircraft lists no wreck type of that type.
        return Array.Find(aircraft.GetComponent<Damageable>().WreckTypes, w => w.DamageType == type);
    }

    static Transform[] Wrecks()
    {
        // WrecksParent is null until something tears off (the slow touch asserts it), so call this
        // only once a wreck exists.
        return Useful.UseDamagedPartsMng.WrecksParent.Cast<Transform>().ToArray();
    }

    [Fact]
    public void FlownIntoTheGroundItTearsApartTheMissionEndsTheCameraTracksTheWreck()
    {
        AircraftPhysics a = Fly();
        Damageable damageable = a.GetComponent<Damageable>();
        // A held throttle axis moves the throttle, and releasing it keeps the setting: 150 frames
        // take it to full. Then 1500 frames of take-off roll, Pitch -1 to climb for 300, and 300
        // level.
        Do("axis Throttle 1", "frames 150", "axis Throttle 0", "frames 1500", "axis Pitch -1", "frames 300", "axis Pitch 0", "frames 300");
        // Climbing and untouched: 100 is all the damage it can take.
        Assert.True(a.Position.y > 30f && damageable.DamageCanTake == 100f);
        // Pitch 1 noses it down into the ground.
        Do("axis Pitch 1");
        // Up to 1200 frames (20 s), stopping at the frame it is fully destroyed, so crash is its
        // position there.
        for (int i = 0; i < 1200 && !damageable.IsFullyDestroyed; i++)
            Do("frames 1");
        Vector3 crash = a.Position;
        Do("axis Pitch 0", "frames 60");

        Assert.True(damageable.IsDestroyed && a.IsBodyDestroyed && MissionOver());
        // The fuselage is the one wreck the camera is made to track.
        Transform[] wrecks = Wrecks(), fuselage = Array.FindAll(wrecks, w => w == damageable.WreckPartCamTrack);
        Assert.True(wrecks.Length > 15 && fuselage.Length == 1);
        Assert.All(wrecks, w => Assert.True(w.GetComponent<Rigidbody>() != null && w.gameObject.layer == Useful.WrecksLayer));
        // In the 60 frames (1 s) since, the fuselage has been thrown more than 10 m from the crash
        // point.
        Assert.True((fuselage[0].position - crash).magnitude > 10f);
        Transform cam = Scene.Find("MainCamera").transform;
        // The camera points at it within 1°.
        Assert.True(Vector3.Angle(cam.forward, fuselage[0].position - cam.position) < 1f);

        Do("frames 2160");          // 36 s: the small parts' time is up (15 s and up to 20 s more), not the fuselage's
        Assert.All(Array.FindAll(wrecks, w => w.name.EndsWith("Tip") || w.name == "Propeller"), w => Assert.False(w.gameObject.activeSelf));
        Assert.True(fuselage[0].gameObject.activeSelf);
        // Any error the engine loop logged fails the test.
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void FlownIntoAStructureItTearsApart()
    {
        AircraftPhysics a = FlyAt(new Vector3(0f, 27f, 120f), 300f);     // at the control tower's height, heading for it
        Do("frames 300");
        // At 300 km/h (83 m/s), 300 frames would carry it about 417 m east. Under 300 m means it
        // stopped at the tower.
        Assert.True(a.GetComponent<Damageable>().IsFullyDestroyed && a.Position.x < 300f);
        Assert.True(MissionOver() && Wrecks().Length > 15);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void AHardLandingBreaksTheGearAWingStrikeTheWingASlowTouchOnlyWarns()
    {
        AircraftPhysics a = FlyAt(new Vector3(-900f, 32f, 0f), 250f, true);
        Do("axis Throttle -1", "frames 60", "axis Throttle 0", "axis Pitch 1");                 // sinking at 9 m/s
        // At most 400 frames, stopping at the frame the nose gear breaks.
        for (int i = 0; i < 400 && !Broken(a, DT.NoseGear); i++)
            Do("frames 1");
        Do("axis Pitch 0", "frames 120");
        // Wheels[0] goes with the nose gear, while Wheels[1] stays on.
        Assert.True(Broken(a, DT.NoseGear) && !Broken(a, DT.LeftGear) && !a.Wheels[0].enabled && a.Wheels[1].enabled);
        Assert.Contains(Wrecks(), w => w.name == "NoseGear");
        Assert.Contains(a.gameObject.GetComponents<AudioSource>(), s => s.clip.name == "Scrape" && s.isPlaying && s.volume > 0.1f);    // on its nose
        Assert.False(a.IsBodyDestroyed || MissionOver());

        a = FlyAt(new Vector3(-900f, 15f, 0f), 250f);                   // 3 m above the ground, rolling right
        Do("axis Roll 1", "frames 60");
        Assert.True(Broken(a, DT.RightWingTip) && Broken(a, DT.RightWing) && !Broken(a, DT.LeftWing));
        // Four wrecks and none from the first landing, because FlyAt builds the scene anew each
        // time.
        Assert.True(a.transform.Find("Parts/RightWingStub").gameObject.activeSelf && Wrecks().Length == 4);    // wing, tip, 2 propellers
        Assert.Equal(WarningsDisplay.WarnType.SystemsDamaged, Warning());

        a = FlyAt(new Vector3(-900f, 32f, 0f), 250f, true);
        Do("axis Throttle -1", "frames 60", "axis Throttle 0", "axis Pitch 0.6", "frames 240");  // 7 m/s: the gear legs touch
        // The legs took the touch with no damage: its score stays under 10, so it only warns.
        Assert.Equal(100f, a.GetComponent<Damageable>().DamageCanTake);
        Assert.True(a.IsGrounded && Useful.UseDamagedPartsMng.WrecksParent == null);
        Assert.Equal(WarningsDisplay.WarnType.SystemsDamaged, Warning());
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void AnEngineHitShowsOnTheDMGScreenAndTheEngineStops()
    {
        AircraftPhysics a = FlyAt(new Vector3(0f, 300f, 0f), 250f);
        Cockpit cockpit = a.GetComponent<Cockpit>();
        // Slot 0 gets screen prefab 3, the one holding the ScreenDMG found below.
        cockpit.SlotsCockpitScreens[0].CreateScreen(a, 3, cockpit.ScreensPrefabsNames);
        ScreenDMG dmg = cockpit.SlotsCockpitScreens[0].Pivot.GetComponentInChildren<ScreenDMG>();
        Transform engine = a.Engines[0].Trans;
        GameObject obstacle = Scene.Obj("Obstacle", null, engine.position);
        obstacle.Add<BoxCollider>();
        // The obstacle is activated only once its collider is on.
        obstacle.SetActive(true);
        Damageable damageable = a.GetComponent<Damageable>();
        // The collision goes straight to the Damageable, engine 1's collider against the obstacle,
        // with no flight into it.
        damageable.EvaluateCollision(a.transform.Find("Colliders/Engine1").GetComponent<Collider>(), obstacle.GetComponent<Collider>());    // engine 1 hits it
        // Two frames let the panel and the screen take the event.
        Do("frames 2");

        Assert.True(Broken(a, DT.Engine1) && !Broken(a, DT.Engine2) && a.Engines[0].IsShutDown);   // the panel's engine light reads it
        Assert.Equal(Color.red, Array.Find(dmg.ViewParts, v => v.DmgType == DT.Engine1).PartWidget.color);
        Assert.Equal(Color.green, Array.Find(dmg.ViewParts, v => v.DmgType == DT.Engine2).PartWidget.color);
        // The engine smokes, and its propeller has torn off.
        Assert.True(engine.Find("Smoke").gameObject.activeSelf && engine.Find("Propeller") == null);
        Assert.Equal(WarningsDisplay.WarnType.SystemsDamaged, Warning());
        // In 600 frames (10 s) the shut-down engine runs down to a stop, while engine 2 keeps
        // turning.
        Do("frames 600");
        Assert.True(a.Engines[0].IsStopped && a.Engines[1].RPM > 0f);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void AnEjectedDoorAppliesItsDamage()
    {
        AircraftPhysics a = FlyAt(new Vector3(0f, 300f, 0f), 250f);
        // DoorsOperations[3] is Door4, as the assertions below read it.
        Interior.DoorOperation flat = a.GetComponent<Interior>().DoorsOperations[3];
        flat.Removable = 1;
        Assert.True(flat.RemoveEject());
        Do("frames 60");
        Assert.True(Broken(a, DT.Door4) && !Broken(a, DT.Door1));
        // The ejected door costs 5 of the 100.
        Assert.Equal(95f, a.GetComponent<Damageable>().DamageCanTake);
        Assert.True(flat.Door.GetComponent<Rigidbody>() != null && flat.Door.parent == Useful.UseDamagedPartsMng.WrecksParent);
        // At 250 km/h (about 69 m/s) the aircraft is some 69 m on after 60 frames, while the door,
        // now a wreck, stays behind.
        Assert.True((flat.Door.position - a.Position).magnitude > 10f);    // left behind
        Assert.False(MissionOver());
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void OnWaterItFloatsFloodedItSinksItsEnginesDrownTooFastItBreaks()
    {
        // x -20000 is out over the sea, as FlightTests' runway is away from the islands.
        AircraftPhysics a = FlyAt(new Vector3(-20000f, 25f, 0f), 240f);        // over the sea
        AircraftFloatable floatable = a.GetComponent<AircraftFloatable>();
        // Throttle back for 60 frames, then a slight nose-down to ditch.
        Do("axis Throttle -1", "frames 60", "axis Throttle 0", "axis Pitch 0.15");
        // Up to 1200 frames, until the floatable reports water.
        for (int i = 0; i < 1200 && !floatable.InWater; i++)
            Do("frames 1");
        // 600 frames to settle, then 300 more in which the height may change by 0.1 m at most.
        Do("axis Pitch 0", "frames 600");
        float height = a.Position.y;
        Do("frames 300");
        Assert.True(floatable.InWater && a.InWater && Mathf.Abs(a.Position.y - height) < 0.1f && a.Position.y > 0f);
        // A gentle ditching breaks nothing.
        Assert.False(Broken(a, DT.Engine1) || Broken(a, DT.Full));

        a.GetComponent<Interior>().DoorsOperations[1].Toggle();                 // the side door opened: flooding
        Do("frames 1500");
        // Flooded, it has sunk below -3 m and drowned engines 1 and 4, but the wing is not broken.
        Assert.True(a.Position.y < -3f && Broken(a, DT.Engine1) && Broken(a, DT.Engine4) && !Broken(a, DT.LeftWing));

        // 40 m up at 300 km/h, nosed straight down into the sea: too fast, so it breaks.
        a = FlyAt(new Vector3(-20000f, 40f, 0f), 300f);
        Do("axis Pitch 1");
        for (int i = 0; i < 600 && !a.InWater; i++)
            Do("frames 1");
        Do("frames 5");
        Assert.True(a.GetComponent<Damageable>().IsFullyDestroyed && MissionOver());
        Assert.Contains(a.GetComponentsInChildren<AudioSource>(), s => s.clip.name == "WaterImpact" && s.isPlaying);
        // A wreck on the water layer, already more than 2 m under.
        Transform hit = Array.Find(Wrecks(), w => w.gameObject.layer == Useful.WaterLayer);
        Assert.True(hit != null && hit.position.y < -2f);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void TheAmphibiousVehicleFloatsSteersWithItsRudderIsPushedByItsPropellerAndDrivesOut()
    {
        VehiclePhysics apc = DriveToTheWater("APC", 40f);
        Animation anim = apc.GetComponent<Animation>();
        Transform rudder = apc.transform.Find("Rudder"), propeller = apc.transform.Find("Propeller");
        // 900 frames (15 s) at full throttle take it down into the water.
        Do("axis Throttle 1", "frames 900");
        // The enter-water clip has played to 2 s and holds there.
        Assert.True(apc.InWater && anim[Scene.EnterWaterClipName].time == 2f);
        float height = apc.Position.y;
        Do("frames 60");
        // Steady within 5 cm over 60 frames and not below -2 m.
        Assert.True(Mathf.Abs(apc.Position.y - height) < 0.05f && apc.Position.y > -2f);                  // afloat
        // 2.5 to 3.5 m/s east.
        Assert.InRange(apc.Velocity.x, 2.5f, 3.5f);                                                  // the propeller's push
        Assert.NotEqual(Quaternion.identity, propeller.localRotation);

        Do("axis Roll 1", "frames 60");                                                              // the rudder turns it
        // With Roll 1 the rudder is 25° off centre: 335°.
        Assert.Equal(335f, rudder.localEulerAngles.y, 0);
        // Up to 600 frames, until it has turned from its first 90° to about 250°, roughly west.
        for (int i = 0; i < 600 && Mathf.DeltaAngle(apc.Heading, 250f) > 0f; i++)       // it turns on a while: west
            Do("frames 1");
        Do("axis Roll 0");
        // Up to 2000 frames in steps of 10, until it is out of the water.
        for (int i = 0; i < 200 && apc.InWater; i++)                                                 // back up the slipway
            Do("frames 10");
        Assert.False(apc.InWater);
        // Out of the water, the enter-water clip plays backwards.
        Assert.True(anim.IsPlaying(Scene.EnterWaterClipName) && anim[Scene.EnterWaterClipName].speed < 0f);
        Do("frames 300");
        // 300 frames later the clip is back at its start, and the engine is still on.
        Assert.Equal(0f, anim[Scene.EnterWaterClipName].time);
        Assert.Equal(VehiclePhysics.EngineState.ON, apc.CrtEngineState);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void ATruckDrivenTooDeepStopsItsEngine()
    {
        VehiclePhysics truck = DriveToTheWater("Truck4x4", 30f);
        Do("axis Throttle 1", "frames 240");                    // ramped up
        Assert.True(truck.InWater && truck.CrtEngineState == VehiclePhysics.EngineState.ON);
        // 300 frames more take it below -1 m, and the engine turns DEFECTIVE.
        Do("frames 300");
        Assert.True(truck.Position.y < -1f && truck.CrtEngineState == VehiclePhysics.EngineState.DEFECTIVE);
        Assert.Empty(EngineLoop.Errors);
    }

    // ---- the rules they rest on

    // A wreck type's score for a hit: 0 (applied, or not its collider), 1 (it lists no collider), 2 (its collider), and 10
    // more when the hit breaks it: faster than its min speed across its safe vector, or faster than its unsafe speed.
    [Fact]
    public void ImpactScoreAndGrazingAgainstTheSafeVector()
    {
        Collider own = new GameObject("Own").AddComponent<BoxCollider>(), other = new GameObject("Other").AddComponent<BoxCollider>();
        var wing = new Damageable.WreckDetails { ImpactColliders = new[] { own }, ImpactMinSpeed = 4, ImpactSafeVector = Vector3.forward, ImpactUnsafeSpeed = 40 };
        Func<Vector3, Collider, int> score = (velo, coll) => wing.Check(velo.magnitude, velo, coll);
        // With min speed 4 across forward and 40 unsafe: (0,-10,30) hits another collider, so 0.
        // (0,-3,30) is 3 across, under 4, so 2. (0,-5,30) is 5 across, so 12. (0,0,45) is along
        // the vector but 45 is over 40, so 12. (0,-3.5,0) is 3.5 across and slow, so 2.
        Assert.Equal(new[] { 0, 2, 12, 12, 2 }, new[] { score(new Vector3(0, -10, 30), other), score(new Vector3(0, -3, 30), own),
            score(new Vector3(0, -5, 30), own), score(new Vector3(0, 0, 45), own), score(new Vector3(0, -3.5f, 0), own) });   // grazing, across, too fast, slow
        // With no colliders listed, any collider gets 1, and 12 over the min speed 10 adds 10.
        var any = new Damageable.WreckDetails { ImpactColliders = new Collider[0], ImpactMinSpeed = 10 };
        Assert.Equal(new[] { 1, 11 }, new[] { any.Check(5, Vector3.forward * 5, other), any.Check(12, Vector3.forward * 12, other) });
        // Damage -1 counts as applied: 0 even at 12.
        any.Damage = -1;
        Assert.Equal(0, any.Check(12, Vector3.forward * 12, other));
    }

    // On the aircraft, the wreck type scoring highest for the collider hit breaks (or, under 10, only warns); the impact
    // is the sum of both bodies' velocities. A category breaks its wreck types; a wing takes its tip, the back its tail.
    [Fact]
    public void WreckChoiceByImpactScoreAndDamageCategories()
    {
        AircraftPhysics a = Fly();                                     // at rest, heading east
        Damageable damageable = a.GetComponent<Damageable>();
        Func<string, Collider> own = name => a.transform.Find("Colliders/" + name).GetComponent<Collider>();
        GameObject rock = Scene.Obj("Rock");
        Rigidbody rockBody = rock.Add<Rigidbody>(r => r.useGravity = false);
        rock.Add<BoxCollider>();
        rock.SetActive(true);
        rockBody.velocity = new Vector3(-20f, 0f, 0f);                 // along the wing's safe vector: grazing
        // The impact is the aircraft at rest plus the rock, so the rock's velocity is all of it.
        damageable.EvaluateCollision(own("LeftWing"), rock.GetComponent<Collider>());
        Assert.False(Broken(a, DT.LeftWing));
        Assert.Equal(WarningsDisplay.WarnType.SystemsDamaged, Warning());
        // 6 m/s across the safe vector now breaks the wing.
        rockBody.velocity = new Vector3(-20f, 6f, 0f);
        damageable.EvaluateCollision(own("LeftWing"), rock.GetComponent<Collider>());
        Assert.True(Broken(a, DT.LeftWing) && !Broken(a, DT.LeftWingTip) && !Broken(a, DT.Full));
        // The wing costs 50 of 100 without destroying the aircraft.
        Assert.Equal(50f, damageable.DamageCanTake);
        Assert.True(Wreck(a, DT.LeftWing).PartsTear.All(t => t.gameObject.layer == Useful.WrecksLayer));   // the tip too

        // A category breaks each of its types, here the three gears, and nothing else.
        damageable.ApplyDamageCategory(DT.AllLandingGear);
        Assert.True(Broken(a, DT.NoseGear) && Broken(a, DT.LeftGear) && Broken(a, DT.RightGear) && !Broken(a, DT.Engine1));
        damageable.ApplyDamageCategory(DT.AllEngines);
        Assert.All(new[] { DT.Engine1, DT.Engine2, DT.Engine3, DT.Engine4 }, t => Assert.True(Wreck(a, t).IsAppliedAlready));
        damageable.ApplyDamageCategory(DT.AllWheels);                  // not a category
        Assert.False(Broken(a, DT.Door1) || Broken(a, DT.Tail));
        // Takes (primary, secondary): whether breaking the first takes the second with it.
        Func<DT, DT, bool> affects = Damageable.DamageData.IsAffectingSecondary;
        Assert.True(affects(DT.LeftWing, DT.LeftWingTip) && affects(DT.Back, DT.Tail) && affects(DT.Full, DT.Door3));
        Assert.False(affects(DT.Tail, DT.Back) || affects(DT.LeftWing, DT.RightWingTip));
        Assert.Empty(EngineLoop.Errors);
    }

    // A floater's box (its scale) gives the volume under water: upright, the depth times its footprint, never more
    // than its volume; sinking takes away that share of it (none once out of the water); a disabled floater is empty.
    [Fact]
    public void FloaterVolumesAndSinking()
    {
        GameObject box = new GameObject("Floater");
        box.transform.localScale = new Vector3(2, 1, 4);
        // A 2 by 1 by 4 box: footprint 8, volume 8.
        var floater = new Floatable.Floater { Trans = box.transform, SinkRate = 0.5f };
        floater.Init();
        // The diagonal is Sqrt(20), about 4.47.
        Func<float, float> volume = depth => floater.GetUnderwaterVolume(depth * Mathf.Sqrt(2 * 2 + 4 * 4));   // upright: depth x diagonal
        // At 0.5 deep: 0.5 × 8 = 4. At 3 deep it would be 24, capped at the volume of 8.
        Assert.Equal(new[] { 4f, 8f }, new[] { volume(0.5f), volume(3f) });
        // At SinkRate 0.5, RefreshSinking(1) sinks half: 4 becomes 2.
        floater.RefreshSinking(1f);
        Assert.Equal(2f, volume(0.5f), 3);
        // Fully sunk, nothing under water counts.
        floater.RefreshSinking(1f);
        Assert.Equal(0f, volume(0.5f));
        // A negative step brings it back out with all 4 again.
        floater.RefreshSinking(-1f);
        Assert.Equal(4f, volume(0.5f), 3);
        floater.Disabled = true;
        // Disabled, it gives 0 or less whatever the depth.
        Assert.True(volume(0.5f) <= 0f);
    }
}
