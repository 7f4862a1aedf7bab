/*
 * Flies an aircraft in a scene built for each test. The tests send the host's button and axis
 * commands through Host.Do, advance frames, then check the aircraft's physics, cockpit parts and
 * screens. Spawn builds the scene, adds only the managers the scene lacks, then equips and
 * instantiates the prefab. It runs ExplicitInit on the aircraft's components in sorted order,
 * hands the aircraft to the test's prepare callback, and only then makes the user input active.
 * Most tests end by requiring EngineLoop.Errors to be empty, so any error logged during the frames
 * fails them.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using DT = Damageable.DamageType;
using DM = Damageable.DamageMsgParam;

// Flying an aircraft equipped by Scene.EquipAircraft, with the host's actions, over a runway.
public class FlightTests
{
    /// <summary>
    /// Spawn adds the caller's pos to this point, so every position a test passes is relative to
    /// it.
    /// </summary>
    static readonly Vector3 Field = new Vector3(-20000, 0, 0);     // the test's runway, away from the scene's islands

    // The scene, a runway, the managers the aircraft reaches if the scene has none, then the aircraft spawned and
    // prepared as a mission does, its user input made active as the panel does.
    static AircraftPhysics Spawn(AircraftKind kind, int engines, Vector3 pos, Action<AircraftPhysics> prepare = null)
    {
        // The scene is built first so that the Useful lookups below see whatever managers it
        // already has.
        Scene.Build();
        GameObject field = Scene.Obj("TestField", null, Field);
        GameObject runway = Scene.Obj("Runway", field, new Vector3(0, -0.5f, 0));
        // The box is 1 m tall and centred 0.5 m down, so its top is at y = 0; the heights the
        // tests assert are measured from that surface.
        runway.layer = Useful.TerrainsLayer;
        runway.Add<BoxCollider>(c => c.size = new Vector3(8000, 1, 8000));
        // Each manager is added only when the scene has none, so the aircraft never finds two of
        // one kind.
        if (Useful.UseDamagedPartsMng == null)
            field.Add<DamagedPartsManager>(c => c.enabled = false); // the Damageable's lowest height; no cameras here
        if (Useful.UseWorldContainer == null)
            field.Add<WorldContainer>();
        if (Useful.UseMissionsMng == null)
            field.Add<MissionsManager>();
        if (Useful.UseSFXManager == null)
            field.Add<CommonSFXManager>();
        GameObject menuMissions = Scene.Find("Missions");
        if (menuMissions != null)
            menuMissions.SetActive(false);                          // a mission in progress instead: the test's
        // A disabled Mission becomes the current mission, and the field is activated only after
        // all its components are added.
        Useful.UseCrtMission = field.Add<Mission>(c => c.enabled = false);
        field.SetActive(true);

        GameObject prefab = Scene.Prefab("Aircraft/" + kind);
        // The prefab is equipped before it is instantiated, so the new copy carries the engines
        // and equipment.
        Scene.EquipAircraft(prefab, kind, engines, "C-400");
        GameObject go = UnityEngine.Object.Instantiate(prefab);
        go.name = "Aircraft";
        go.transform.position = Field + pos;
        Scene.Roots.Add(go);
        ExplicitInitBehaviour[] inits = go.GetComponents<ExplicitInitBehaviour>();
        // ExplicitInit runs in the order ComparisonFunc gives, and all of it runs before prepare,
        // so prepare's settings are not overwritten by initialisation.
        Array.Sort(inits, ExplicitInitBehaviour.ComparisonFunc);
        foreach (ExplicitInitBehaviour init in inits)
            init.ExplicitInit();
        AircraftPhysics aircraft = go.GetComponent<AircraftPhysics>();
        if (prepare != null)
            prepare(aircraft);
        // Input becomes Active last, after prepare, so the Host.Do commands reach the aircraft
        // only once it is fully set up.
        go.GetComponent<AircraftUserInput>().State = ControlStatus.Active;
        return aircraft;
    }

    /// <summary>
    /// Each action is a host command such as "button Gear", "axis Pitch -1" or "frames 60", run in
    /// the order given; the host's output is thrown away.
    /// </summary>
    static void Do(params string[] actions)
    {
        foreach (string action in actions)
            Host.Do(action, TextWriter.Null);
    }

    static float Height(AircraftPhysics a) { return a.Position.y; }

    static float Deg(float rad) { return rad * Mathf.Rad2Deg; }

    [Fact]
    public void FromTheStandsStartEnginesTakeOffClimbTurnAndLevelOff()
    {
        // Engines at 0 RPM and bulbs off reproduce a cold aircraft at the stands.
        AircraftPhysics a = Spawn(AircraftKind.Turboprop, 4, new Vector3(0, 1.2f, -2000), ac =>
        {
            ac.EnginesInitialRPM = 0;
            ac.GetComponent<ObjectLights>().SetBulbsOffBeforeStart();
        });
        // After 60 frames the cold state must hold: engines stopped, parking brakes at 2, the
        // light off and the engine sound silent.
        Do("frames 60");
        AudioSource sound = a.Engines[0].Trans.GetComponent<AudioSource>();
        Assert.True(a.EnginesAllStopped && a.ParkingBrakes == 2 && a.IsGrounded);
        Assert.False(a.GetComponent<ObjectLights>().LightSource.enabled);
        Assert.Equal(0f, sound.volume);

        // Each Engine button starts its own engine; after 60 frames all four must be spooling
        // toward idle, and after 600 more they must sit exactly at EngineIdleRPM.
        Do("button Engine1", "button Engine2", "button Engine3", "button Engine4", "frames 60");
        Assert.All(a.Engines, e => Assert.True(e.IsStarting(a.EngineIdleRPM)));
        Do("frames 600");
        Assert.All(a.Engines, e => Assert.Equal(a.EngineIdleRPM, e.RPM));
        Assert.True(sound.isPlaying && sound.volume > 0f && sound.pitch > 0.5f);

        // The throttle axis moves the lever only while it is held: 150 frames at 1 leave Throttle
        // at 1 after the axis returns to 0. The 1800 frames that follow make up the take-off roll.
        Do("button ParkingBrakes", "axis Throttle 1", "frames 150", "axis Throttle 0", "frames 1800");
        Assert.Equal(1f, a.Throttle);
        Assert.True(a.IsGrounded && a.ForwardSpeed > 60f);
        // Pitch -1 rotates the aircraft off the runway, and the Gear button then retracts the
        // gear; a GearStateByAnimation of 0 means fully up.
        Do("axis Pitch -1", "frames 300", "axis Pitch 0", "frames 300", "button Gear", "frames 300");
        Assert.True(!a.IsGrounded && Height(a) > 40f);
        Assert.Equal(0, a.GearStateByAnimation);

        float heading = a.Heading;
        // Roll -0.5 gives a positive RollAngle and a falling heading (negative DeltaAngle), and
        // Roll 0.5 gives the opposite. Releasing the axis must bring the aircraft back within 1°
        // of level and within 1 m/s of vertical speed.
        Do("axis Roll -0.5", "frames 600");
        Assert.True(Deg(a.RollAngle) > 15f && Mathf.DeltaAngle(heading, a.Heading) < -10f);
        heading = a.Heading;
        Do("axis Roll 0.5", "frames 900");
        Assert.True(Deg(a.RollAngle) < -15f && Mathf.DeltaAngle(heading, a.Heading) > 10f);
        Do("axis Roll 0", "frames 600");
        Assert.True(Mathf.Abs(Deg(a.RollAngle)) < 1f && Mathf.Abs(a.Velocity.y) < 1f && Height(a) > 40f);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void InACrosswindTheTakeOffRollWeathervanesOnlySlowly()
    {
        // WindForce points along +x, across the runway, while the heading starts at 0.
        AircraftPhysics a = Spawn(AircraftKind.Turboprop, 4, new Vector3(0, 1.2f, -2000), ac => ac.WindForce = new Vector3(2, 0, 0));
        Do("axis Throttle 1", "frames 150", "axis Throttle 0", "frames 1200");
        Assert.True(a.IsGrounded && a.ForwardSpeed > 50f);
        Assert.InRange(Mathf.DeltaAngle(0f, a.Heading), -6f, -1f);          // no pedal: the nose slowly into the wind
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void FlapsAndGearDownLandBrakeToAStopReversersSlowTheRoll()
    {
        // SetInFlight returns a throttle value, which is fed in as throttle input so the aircraft
        // keeps its 280 km/h at 120 m.
        AircraftPhysics a = Spawn(AircraftKind.Turboprop, 4, new Vector3(0, 120, -3000), ac =>
            ac.GetComponent<AircraftUserInput>().ReceiveThrottleInput(new Vector2(0, ac.SetInFlight(280, -1))));
        // Three FlapsDown presses step from index 0 to IdxFlapsFull (3), and Gear lowers the gear
        // (1 means down). The height must stay within 10 m of 120 over the 600 frames.
        Do("button FlapsDown", "button FlapsDown", "button FlapsDown", "button Gear", "frames 600");
        Assert.Equal(a.IdxFlapsFull, a.FlapsIndex);
        Assert.Equal(1f, a.FlapsPosition);
        Assert.Equal(1, a.GearStateByAnimation);
        Assert.InRange(Height(a), 110f, 130f);

        // A 120-frame pulse of throttle -1 pulls power back, and a slight pitch-up is held for the
        // flare.
        Do("axis Throttle -1", "frames 120", "axis Throttle 0", "axis Pitch 0.3");
        // Up to 200 × 30 = 6000 frames are run, stopping at the first check that finds the
        // aircraft on the ground.
        for (int i = 0; i < 200 && !a.IsGrounded; i++)
            Do("frames 30");
        Assert.True(a.IsGrounded);
        Do("axis Pitch 0", "frames 60");
        // The speed lost over 60 frames of coasting is the baseline; with reversers on, the loss
        // over the next 60 frames must be more than twice it.
        float speed = a.Velo;
        Do("frames 60");
        float coasting = speed - a.Velo;
        Do("button Reversers", "frames 60");
        speed = a.Velo;
        Do("frames 60");
        Assert.True(a.Reversers && speed - a.Velo > 2f * coasting);
        // The second Reversers press toggles them off, then full brakes must stop the aircraft
        // below 0.2 m/s within 1200 frames.
        Do("button Reversers", "axis Brakes 1", "frames 1200");
        Assert.True(a.IsGrounded && a.Velo < 0.2f);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void SetInFlightKeepsFlyingCuttingTheEnginesGlidesDown()
    {
        // The throttle that SetInFlight returns must lie strictly between idle and full. Over 600
        // frames the aircraft must then hold 500 m within 5 m and 300 km/h within 10.
        AircraftPhysics a = Spawn(AircraftKind.Turboprop, 4, new Vector3(0, 500, 0), ac =>
            ac.GetComponent<AircraftUserInput>().ReceiveThrottleInput(new Vector2(0, ac.SetInFlight(300, -1))));
        Assert.InRange(a.Throttle, 0.1f, 0.9f);
        Do("frames 600");
        Assert.InRange(Height(a), 495f, 505f);
        Assert.InRange(a.Velo * Useful.ConvMSToKmH, 290f, 310f);

        // On running engines the Engine buttons shut them down; after 4200 frames the aircraft
        // must be descending at more than 2 m/s while still above 40 m/s.
        Do("button Engine1", "button Engine2", "button Engine3", "button Engine4", "frames 4200");
        Assert.True(a.EnginesAllStopped);
        Assert.True(Height(a) < 480f && a.Velocity.y < -2f && a.Velo > 40f);
        Assert.Empty(EngineLoop.Errors);
    }

    // the autopilot with AUTO RETURN, engaged 3 km short of North's runway 09 (its start airport, the nearest)
    [Fact]
    public void AutoReturnFliesOntoTheStartRunwayLandsAndBrakesToAStop()
    {
        AircraftPhysics a = Spawn(AircraftKind.Turboprop, 4, new Vector3(15800, 200, 100), ac =>
        {
            // A yaw of 90° points the nose along +x.
            ac.transform.rotation = Quaternion.Euler(0, 90, 0);
            ac.SetInFlight(234, -1);
            // The AI input is added in prepare, before user input is made active, and it may
            // auto-return.
            ac.gameObject.AddComponent<AircraftAIInput>().CanAutoReturn = true;
        });
        // ExternalInput takes the user input out of control so that the activated AI input flies.
        a.GetComponent<AircraftUserInput>().State = ControlStatus.ExternalInput;    // the panel's AUTOPILOT
        a.GetComponent<AircraftAIInput>().Active = true;
        // At most 40 × 300 = 12000 frames are run, stopping at the first check that finds the
        // aircraft on the ground below 0.2 m/s.
        for (int i = 0; i < 40 && !(a.IsGrounded && a.Velo < 0.2f); i++)
            Do("frames 300");
        Assert.True(a.IsGrounded && a.Velo < 0.2f && a.Throttle == 0f);
        Assert.InRange(a.Position.x, -1200f, 1200f);        // on the runway: 2400 m along x, 22 m each side
        Assert.InRange(a.Position.z, -22f, 22f);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void VTOLHoversWithVerticalNozzlesAndTransitions()
    {
        // SetInitialVTOLElements(1) starts the aircraft with its nozzles vertical: 270° about
        // local x.
        VTOLPhysics a = (VTOLPhysics)Spawn(AircraftKind.VTOL, 2, new Vector3(0, 1.2f, 0), ac => ((VTOLPhysics)ac).SetInitialVTOLElements(1));
        Assert.Equal(270f, a.Engines[0].Trans.localEulerAngles.x, 1);
        // A short pulse of throttle up makes it climb. After a pulse down it must hover, drifting
        // less than 0.5 m in height over 300 frames at under 1 m/s.
        Do("axis Throttle 1", "frames 30", "axis Throttle 0", "frames 600");
        Assert.True(Height(a) > 15f && a.Velocity.y > 1f);
        Do("axis Throttle -1", "frames 30", "axis Throttle 0", "frames 300");
        float height = Height(a);
        Do("frames 300");
        Assert.InRange(Height(a) - height, -0.5f, 0.5f);
        Assert.True(a.Velo < 1f);

        // Four FlapsUp presses, 300 frames apart, rotate the nozzles back to horizontal (0°). The
        // aircraft must accelerate past 70 m/s while losing less than 5 m.
        for (int i = 0; i < 4; i++)
            Do("button FlapsUp", "frames 300");
        Assert.Equal(0f, a.NormalizedTgtThrustAng);
        Assert.Equal(0f, a.Engines[1].Trans.localEulerAngles.x, 1);
        Assert.True(a.ForwardSpeed > 70f && Height(a) > height - 5f);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void TiltWingTiltsItsWings()
    {
        // As with the VTOL, the wing starts at 270° about x.
        TiltWingPhysics a = (TiltWingPhysics)Spawn(AircraftKind.TiltWing, 2, new Vector3(0, 1.2f, 0), ac => ((TiltWingPhysics)ac).SetInitialVTOLElements(1));
        Transform wing = a.transform.Find("Wing");
        Assert.Equal(270f, wing.localEulerAngles.x, 1);
        Do("axis Throttle 1", "frames 30", "axis Throttle 0", "frames 600", "axis Throttle -1", "frames 30", "axis Throttle 0", "frames 300");
        float height = Height(a);
        // Thrust angle input of -0.5 is applied straight to the physics, bypassing the host; the
        // wing settles at 315°, halfway from 270 to 360.
        a.ReceiveThrustAngleInput(new Vector2(0, -0.5f));
        Do("frames 600");
        Assert.Equal(315f, wing.localEulerAngles.x, 1);
        Assert.True(a.ForwardSpeed > 40f && Mathf.Abs(Height(a) - height) < 2f);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void CockpitFollowsHUDDeploysAndRetractsScreensShowTheAircraft()
    {
        // Only Engine1 is started below, so lever 1 and lever 2 can be compared.
        AircraftPhysics a = Spawn(AircraftKind.Turboprop, 4, new Vector3(0, 1.2f, 0), ac => ac.EnginesInitialRPM = 0);
        Cockpit cockpit = a.GetComponent<Cockpit>();
        Func<string, Transform> part = path => a.transform.Find("Cockpit/" + path);
        cockpit.PrepareForInsideView(true);
        // The inside view and the captain's HUD pivot are set before any input, so the checks
        // below see the captain's side.
        cockpit.SwitchHUDAndScreens(Cockpit.HUDPivot.Captain);
        Do("button Engine1", "button FlapsDown", "button FlapsDown", "axis Pitch -1", "axis Roll 0.5", "axis Yaw 1", "frames 600");
        // localEulerAngles wraps into 0–360, so 348 is a 12° deflection of the stick for pitch -1.
        Assert.Equal(348f, part("StickCaptain").localEulerAngles.x, 1);
        Assert.True(part("PedalRight").localPosition.z > part("PedalLeft").localPosition.z);
        Assert.Equal(new Vector3(30, 0, 0), part("Pedestal/EngineLever1").localEulerAngles);
        Assert.Equal(Vector3.zero, part("Pedestal/EngineLever2").localEulerAngles);
        Assert.Equal(20f, part("Pedestal/FlapsLever").localEulerAngles.x, 1);
        // The parking brakes are still set at this point; the next Do releases them.
        Assert.Equal(60f, part("Pedestal/BrakesLever").localEulerAngles.y, 1);     // parking brakes
        Assert.Equal(30f, part("Panel/GearLever").localEulerAngles.x, 1);
        Assert.True(part("Panel/GearDownLight").GetComponent<UISprite>().enabled);
        Do("button ParkingBrakes", "axis Yaw 0", "axis Throttle 1", "frames 240");
        Assert.Equal(40f, part("Pedestal/ThrustLever1").localEulerAngles.x, 1);
        Assert.Equal(0f, part("Pedestal/ThrustLever2").localEulerAngles.x, 1);      // shut down

        HeadsUpDisplay hud = part("HUD").GetComponent<HeadsUpDisplay>();
        Assert.True(hud.HUDContainer.activeSelf && cockpit.HUDCrtState == 1);
        Assert.Equal(part("CombinerCaptain/Pivot"), hud.HUDContainer.transform.parent);
        // The gyro tape text must have 11 lines.
        Assert.Equal(11, hud.GyroTape.text.Split('\n').Length);
        // The HUD button toggles the HUD: off hides the container and folds the combiner to 80°,
        // and a second press restores state 1.
        Do("button HUD", "frames 120");
        Assert.False(hud.HUDContainer.activeSelf || cockpit.HUDCrtState != 0);
        Assert.Equal(80f, part("CombinerCaptain").localEulerAngles.x, 1);
        Do("button HUD", "frames 120");
        Assert.True(hud.HUDContainer.activeSelf && cockpit.HUDCrtState == 1);

        // presets cycled (MissionsManager.VehiclePrepPrms picks them; here in turn)
        foreach (Cockpit.ScreensPreset preset in Scene.CockpitScreensPresets())
        {
            // Each slot builds the screen its preset index names, then two frames run before the
            // child's name is compared. The expected name is the prefab entry from its ninth
            // character on, plus Unity's "(Clone)" suffix for instantiated copies.
            for (int i = 0; i < cockpit.SlotsCockpitScreens.Length; i++)
                cockpit.SlotsCockpitScreens[i].CreateScreen(a, preset.Indices[i], cockpit.ScreensPrefabsNames);
            Do("frames 2");
            for (int i = 0; i < cockpit.SlotsCockpitScreens.Length; i++)
                Assert.Equal(Scene.CockpitScreensPrefabs[preset.Indices[i]].Substring(8) + "(Clone)", cockpit.SlotsCockpitScreens[i].Pivot.GetChild(0).name);
        }
        // Damage to Engine3 feeds the panel screens checked below; they are read after 30 frames.
        a.GetComponent<Damageable>().SendDamageEventMessage(DT.Engine3, DM.an_engine, DM.projectiles);
        Do("frames 30");
        ScreenECAM ecam = part("Panel").GetComponentInChildren<ScreenECAM>();
        Assert.Equal("100.0", ecam.EnginesDispPrms[0].PowerLabel.text);
        Assert.Equal("884", ecam.EnginesDispPrms[0].NPRPMLabel.text);
        Assert.Equal("XX", ecam.EnginesDispPrms[1].TempLabel.text);
        Assert.Equal(340f, ecam.Flaps.localEulerAngles.z, 1);
        Assert.StartsWith("50---50", part("Panel").GetComponentInChildren<ScreenGYRO>().GyroTape.text);
        Assert.InRange(Mathf.DeltaAngle(a.Heading, part("Panel").GetComponentInChildren<ScreenHSI>().Compass.localEulerAngles.z), -0.1f, 0.1f);
        // On the damage screen only the Engine3 part is red; every other part is green.
        foreach (ScreenDMG.ViewDamagedPart view in part("Panel").GetComponentInChildren<ScreenDMG>().ViewParts)
            Assert.Equal(view.DmgType == DT.Engine3 ? Color.red : Color.green, view.PartWidget.color);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void EngineStartAndShutdownStates()
    {
        // Two engines, both at 0 RPM.
        AircraftPhysics a = Spawn(AircraftKind.Turboprop, 2, new Vector3(0, 1.2f, 0), ac => ac.EnginesInitialRPM = 0);
        AircraftPhysics.EnginePropFan engine = a.Engines[0];
        Assert.True(engine.IsStopped && engine.IsShutDown && !engine.IsShuttingDown && !engine.IsStarting(a.EngineIdleRPM));
        // ToggleEngineState returns true when it accepts the command; on a stopped engine it
        // starts it.
        Assert.True(a.ToggleEngineState(0));
        Do("frames 60");
        Assert.True(engine.IsStarting(a.EngineIdleRPM) && !engine.IsShutDown && engine.RPM > 0f);
        Do("frames 600");
        Assert.Equal(a.EngineIdleRPM, engine.RPM);
        Assert.False(engine.IsStarting(a.EngineIdleRPM) || a.EnginesAllStopped);
        // A second toggle starts the shutdown. While winding down, the engine counts as both
        // shutting down and shut down, until it stops after 600 frames.
        Assert.True(a.ToggleEngineState(0));
        Do("frames 30");
        Assert.True(engine.IsShuttingDown && engine.IsShutDown && !engine.IsStarting(a.EngineIdleRPM));
        Do("frames 600");
        Assert.True(engine.IsStopped && !engine.IsShuttingDown && a.EnginesAllStopped);

        // ChangeBladesAngle is called with 1f, and BladesAngle must equal the target immediately
        // after the call.
        engine.ChangeBladesAngle(a.BladeAngleReverse, 1f);       // a stopped engine's blades, as the person sets them
        Assert.Equal(a.BladeAngleReverse, engine.BladesAngle);
        // Full damage to Engine1 makes index 0 refuse to start while index 1 still accepts, so
        // Engine1 maps to index 0.
        a.OnApplyDamageEffect(new Damageable.DamageData(DT.Engine1, 1f, DM.an_engine, DM.the_water, null));
        Assert.False(a.ToggleEngineState(0));                  // broken: won't start
        Assert.True(a.ToggleEngineState(1));
    }

    [Fact]
    public void FlapDetentsAndGearStates()
    {
        // Flaps and gear are tested in flight, where the gear starts up.
        AircraftPhysics a = Spawn(AircraftKind.Turboprop, 4, new Vector3(0, 300, 0), ac => ac.SetInFlight(300, -1));
        Assert.Equal(3, a.IdxFlapsFull);
        // Stepping down at index 0 stays at 0; the index changes at once, while FlapsPosition
        // follows over frames.
        a.ChangeFlapsState(false, true);
        Assert.Equal(0, a.FlapsIndex);
        a.ChangeFlapsState(true, true);
        Do("frames 30");
        Assert.Equal(1, a.FlapsIndex);
        Assert.InRange(a.FlapsPosition, 0.1f, 0.25f);           // on its way to the first detent (0.25)
        // A continuous value of 0.6 maps to index 2. After 1f, a further step up stays at 3.
        a.ChangeFlapsState(0.6f, true);
        Assert.Equal(2, a.FlapsIndex);
        a.ChangeFlapsState(1f, true);
        a.ChangeFlapsState(true, true);
        Assert.Equal(3, a.FlapsIndex);

        Assert.Equal(0, a.GearStateByAnimation);                 // up in flight
        // ToggleGear returns true when accepted. After 60 frames the gear is extending (-2);
        // toggling then turns it back (-1 while retracting) until it is up (0) with every wheel
        // disabled.
        Assert.True(a.ToggleGear());
        Do("frames 60");
        Assert.Equal(-2, a.GearStateByAnimation);
        Assert.True(a.ToggleGear());                              // back up from half way
        Do("frames 10");
        Assert.Equal(-1, a.GearStateByAnimation);
        Do("frames 120");
        Assert.Equal(0, a.GearStateByAnimation);
        Assert.All(a.Wheels, w => Assert.False(w.enabled));
        // From up, a toggle and 300 frames bring the gear to 1 (down) with the wheels enabled
        // again.
        a.ToggleGear();
        Do("frames 300");
        Assert.Equal(1, a.GearStateByAnimation);
        Assert.All(a.Wheels, w => Assert.True(w.enabled));

        // A second Spawn rebuilds the scene with an aircraft on the ground, where ToggleGear
        // refuses.
        AircraftPhysics onGround = Spawn(AircraftKind.Turboprop, 4, new Vector3(0, 1.2f, 0));
        Do("frames 30");
        Assert.False(onGround.ToggleGear());
    }

    [Fact]
    public void MalfunctionValuesFromDamageEvents()
    {
        AircraftPhysics a = Spawn(AircraftKind.Turboprop, 4, new Vector3(0, 1.2f, 0));
        // Each damage event goes through the Damageable with the same message parameters.
        Action<DT> damage = t => a.GetComponent<Damageable>().SendDamageEventMessage(t, DM.______, DM.the_ground);
        Func<DT, int, float> malfunction = a.GetMalfunction;
        // OutRunway and None must leave every type from LeftWing to RightGear at 0; the loop
        // relies on the enum order between them.
        damage(DT.OutRunway);
        damage(DT.None);
        for (DT t = DT.LeftWing; t <= DT.RightGear; t++)
            Assert.Equal(0f, malfunction(t, 0));

        // Damage to Engine2 shows as GetMalfunction(Engine1, 1), the second engine by index, and
        // shuts down Engines[1] while index 0 and the wings stay at 0.
        damage(DT.Engine2);
        Assert.True(malfunction(DT.Engine1, 1) < 0f && a.Engines[1].IsShutDown);
        Assert.Equal(0f, malfunction(DT.Engine1, 0));
        Assert.Equal(0f, malfunction(DT.LeftWing, 0));

        // AllLandingGear marks each gear, and two frames later every wheel is disabled.
        damage(DT.AllLandingGear);
        Assert.True(malfunction(DT.NoseGear, 0) < 0f && malfunction(DT.RightGear, 0) < 0f);
        Do("frames 2");
        Assert.All(a.Wheels, w => Assert.False(w.enabled));

        // AllEngines shuts down every engine but leaves the tail at 0; only Full marks the tail
        // and wings.
        damage(DT.AllEngines);
        Assert.All(a.Engines, e => Assert.True(e.IsShutDown));
        Assert.True(malfunction(DT.Engine1, 3) < 0f && malfunction(DT.Tail, 0) == 0f);
        damage(DT.Full);
        Assert.True(malfunction(DT.Tail, 0) < 0f && malfunction(DT.LeftWing, 0) < 0f);
    }
}
