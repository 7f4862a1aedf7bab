/*
 * Drives the game panel end to end through a scripted host: each test builds a scene, starts a
 * free-flight mission from the menu, then sends click, press, drag, slide, release and frames
 * actions by UI path and reads back labels, active states, transforms and physics values. Fly
 * prepares the scene, saved unlocks and menu choices and returns the current mission, while Do
 * feeds each action to Host.Do and fails on any reply. Lookups go through Scene.Find by path, so
 * the path constants below decide what every assertion reads. Every test ends by asserting
 * EngineLoop.Errors is empty, so an error logged during any frame fails it.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// The game panel in a free-flight mission started from the menu (FLY), used by clicks, holds and drags as a user would.
public class PanelTests
{
    /// <summary>
    /// Constants ending in a slash are prefixes that get child names appended, for example Modes +
    /// "Buttons/ModeOne". Cam, Warning and Common have no trailing slash and are used whole or with
    /// "/" added, and several calls strip the slash with TrimEnd to name the group object itself.
    /// </summary>
    const string FF = "UI/Menus/FreeFlight/", Modes = "UI/Game/SubPanel/Modes/", Cam = "UI/Game/SubPanel/Camera";
    const string Sticks = "UI/Game/Flight/Controls/Sticks/", Systems = "UI/Game/Flight/Controls/Systems/", Warning = "UI/Game/Warnings/Label";
    const string Common = "UI/Game/Aircraft/Common", Misc = Common + "/Misc/Items/Panel/";

    // The scene (on a touch screen, with that panel, the unlocks saved), the start, then the menu's clicks and FLY.
    static Mission Fly(bool touch, Type panel, string[] unlocks, params string[] menuClicks)
    {
        // Only the warnings test passes a panel type here; the others pass null. Touch is true
        // only in the tests that drag the on-screen sticks.
        Scene.Build(touch, panel);
        // Unlocks go into PlayerPrefs before any frame runs. The gunship tests need "Gunship" here
        // before its aircraft option can be clicked in the menu.
        foreach (string unlock in unlocks)
            PlayerPrefs.SetInt(MissionsManager.PrefUnlock + unlock, (int)ActionUnlock.Unlocked);
        EngineLoop.Frames(2);
        // The FreeFlight tab is opened first because every menu path is relative to FF.
        Do("click UI/Menus/Tabs/FreeFlight");
        foreach (string path in menuClicks)
            Do("click " + FF + path);
        // Two frames after FLY, so the mission Useful reports as current is the one just started.
        Do("click " + FF + "Fly", "frames 2");
        return Useful.UseCrtMission;
    }

    /// <summary>
    /// A call with no clicks at all, as in Fly(), gives the default mission: no touch screen, a
    /// null panel and nothing unlocked.
    /// </summary>
    static Mission Fly(params string[] menuClicks) { return Fly(false, null, new string[0], menuClicks); }

    static void Do(params string[] actions)
    {
        foreach (string action in actions)
        {
            // A fresh writer per action means the assertion sees only that action's reply. The
            // expected text is empty, so any message from the host fails the test at the action
            // that caused it and the later actions never run.
            StringWriter output = new StringWriter();
            Host.Do(action, output);
            Assert.Equal("", output.ToString());
        }
    }

    /// <summary>
    /// Clicks the mode button named by n, for example "Three", then runs two frames so the switch
    /// has taken effect before the caller asserts.
    /// </summary>
    static void Mode(string n) { Do("click " + Modes + "Buttons/Mode" + n, "frames 2"); }

    static GameObject Obj(string path) { return Scene.Find(path); }
    static T Get<T>(string path) where T : Component { return Obj(path).GetComponent<T>(); }
    static string Text(string path) { return Get<UILabel>(path).text; }
    /// <summary>
    /// Reads one label per name, in order: Texts(Modes + "Buttons/Mode", "One") reads
    /// "UI/Game/SubPanel/Modes/Buttons/ModeOne/Label".
    /// </summary>
    static string[] Texts(string prefix, params string[] names) { return Array.ConvertAll(names, n => Text(prefix + n + "/Label")); }
    /// <summary>
    /// activeInHierarchy is false when any parent is inactive, so a hidden group also reports each
    /// of its children as hidden.
    /// </summary>
    static bool Active(string path) { return Obj(path).activeInHierarchy; }

    [Fact]
    public void GunshipModeOrbitsWithTheAimViewTheTurretFollowingThenPilotTakesItBack()
    {
        // The Runway1 approach start puts the gunship in the air, so the orbit can begin at once.
        Mission m = Fly(false, null, new[] { "Gunship" }, "Aircraft/Gunship", "StartLocs/North", "Params/Items/Runway1/Approach");
        Transform gunship = m.CrtControllable.transform, gun = Obj("Gunship/Gun").transform;
        // The orbit is measured around this starting position. The cruise throttle and orbit
        // radius are read before the sub mode starts so they can be compared afterwards.
        Vector3 center = gunship.position;
        AircraftAIInput ai = gunship.GetComponent<AircraftAIInput>();
        float throttle = ai.CruiseThrottle, radius = gunship.GetComponent<GunshipFireCtrl>().OrbitRadius;
        // SubModeOne is the button beside the gunship's mode, and the long frames run lets the
        // fire control take over and settle before the checks.
        Do("click " + Modes + "Buttons/SubModeOne", "frames 3600");
        Assert.Equal(PanelGame.UIMechanism.AircraftAimWeapons, Useful.UseGamePanel.CrtUIMechanism);
        Assert.Equal("GUNSHIP CAMERA", Text(Cam));
        Assert.True(Active("UI/Game/Aim/Controls") && Obj("Paths/Path_8900") != null);
        // The gun must point within 2 degrees of the aim point.
        Assert.InRange(Vector3.Angle(gun.forward, Useful.UseGamePanel.InAimMode.AimPoint.transform.position - gun.position), 0f, 2f);
        for (int i = 0; i < 18; i++)    // once round: anticlockwise, the centre on the gun's side (left) at the orbit's radius and height
        {
            float heading = gunship.eulerAngles.y;
            Do("frames 300");
            Vector3 off = center - gunship.position;
            // DeltaAngle from the old to the new yaw must fall between -40 and 0, so every step
            // turns left by at most 40 degrees.
            Assert.InRange(Mathf.DeltaAngle(heading, gunship.eulerAngles.y), -40f, 0f);
            // The horizontal distance must stay within 30% of the radius; a radius of 1000 allows
            // 700 to 1300.
            Assert.InRange(new Vector2(off.x, off.z).magnitude, 0.7f * radius, 1.3f * radius);
            // Atan2(x, z) gives the world yaw toward the centre, and a relative bearing between
            // -170 and -10 puts it on the left. Heading 90 with the centre due north gives
            // DeltaAngle(90, 0) = -90, which is inside the range.
            Assert.InRange(Mathf.DeltaAngle(gunship.eulerAngles.y, Mathf.Atan2(off.x, off.z) * Mathf.Rad2Deg), -170f, -10f);
            Assert.InRange(off.y, -20f, 20f);
        }
        // The Pilot button on the MultiDrawer's modes shelf ends the gunship mode. The throttle
        // must be unchanged, control must be back with the user and the turret's target cleared.
        Do("click " + Common + "/MultiDrawer/Modes/Buttons/Pilot", "frames 2");
        Assert.Equal(throttle, ai.CruiseThrottle);
        Assert.Equal(ControlStatus.Active, m.CrtControllable.State);
        Assert.Equal("FORWARD FLOATING", Text(Cam));
        Assert.Null(Obj("Gunship").GetComponent<Turret>().CrtTarget);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void ModeButtonsShowTheControllablesAndSwitchAGunshipHasItsSubMode()
    {
        Mission m = Fly(false, null, new[] { "Gunship" }, "Aircraft/Gunship", "Vehicles/Truck4x4");
        // The buttons are labelled from the controllables in order, three of them for four
        // controllables.
        Assert.Equal(new[] { "Gunship", "Person", "Turboprop" }, Texts(Modes + "Buttons/Mode", "One", "Two", "Three"));
        Assert.Equal(4, m.Controllables.Count);     // the truck has no button
        Assert.Equal("GUNSHIP", Text(Modes + "Buttons/SubModeOne/Label"));

        Mode("Three");
        // Index 2 is the turboprop, matching the third button.
        Controllable turboprop = m.Controllables[2];
        Assert.Same(turboprop, m.CrtControllable);
        Assert.Equal(ControlStatus.Active, turboprop.State);
        // After the switch, the stick's events go to the current aircraft's game object.
        Assert.Same(turboprop.gameObject, Get<AxJoystick>(Sticks + "Stick").eventReceiver);
        Assert.False(Active(Modes + "Buttons/SubModeOne"));

        Mode("Two");
        Assert.Equal("PERSON ATTACHED", Text(Cam));
        Assert.Equal(PanelGame.UIMechanism.PersonControl, Useful.UseGamePanel.CrtUIMechanism);
        // Person control hides both the flight controls and the aircraft's common group.
        Assert.False(Active("UI/Game/Flight/Controls") || Active(Common));

        Mode("One");
        // Clicking the sub mode hands the gunship to its fire control while keeping the common
        // group shown.
        Do("click " + Modes + "Buttons/SubModeOne", "frames 2");
        Assert.Equal(ControlStatus.ExternalInput, m.Controllables[0].State);   // the gunship's fire control
        Assert.False(Active("UI/Game/Flight/Controls"));
        Assert.True(Active(Common));
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void CameraButtonAndLabelFPSAndTheUIOpacity()
    {
        Fly();
        Do("frames 30");     // frames counted over a quarter second
        // The label is parsed after removing " FPS"; the count must be between 56 and 60.
        Assert.InRange(int.Parse(Text("UI/Game/SubPanel/FPS").Replace(" FPS", "")), 56, 60);
        string[] labels = new string[6];
        for (int i = 0; i < 6; i++)
        {
            Do("click " + Cam, "frames 1");
            labels[i] = Text(Cam);
        }
        // Six clicks go through every view and end on FORWARD FLOATING, so the order here is the
        // whole cycle starting after the forward view.
        Assert.Equal(new[] { "REARWARD FLOATING", "TAIL NEAR", "FRONT HUD", "COCKPIT CAPTAIN", "COCKPIT CENTER", "FORWARD FLOATING" }, labels);
        Assert.True(Vector3.Distance(Obj("Turboprop/CamForward").transform.position, Obj("MainCamera").transform.position) < 1f);   // floating: levelled

        Do("click UI/Game/SubPanel/Menu", "slide UI/InGameMenu/Opacity 0.4", "click UI/InGameMenu/Resume");
        // GetComponentsInChildren(true) includes inactive panels, so the 0.4 opacity must reach
        // hidden panels too.
        Assert.All(Obj("UI/Game").GetComponentsInChildren<UIPanel>(true), p => Assert.Equal(0.4f, p.alpha));
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void DrawersExtendAndRetractWithTheirArrows()
    {
        Fly();
        // Thirty frames let the drawer's tween finish. The arrow turns to 90 degrees when
        // retracted and to 270 when extended, compared to 3 decimal places.
        Do("click " + Modes + "Arrow", "frames 30");
        Assert.False(Active(Modes + "Buttons"));
        Assert.Equal(90f, Obj(Modes + "Arrow").transform.localEulerAngles.z, 3);
        Do("click " + Modes + "Arrow", "frames 30");
        Assert.True(Active(Modes + "Buttons/ModeTwo"));
        Assert.False(Active(Modes + "Buttons/ModeThree"));      // no third controllable
        Assert.Equal(270f, Obj(Modes + "Arrow").transform.localEulerAngles.z, 3);

        Do("click " + Common + "/Misc/Arrow", "frames 30");
        // A tweenFactor of 1 means the Misc drawer's tween has reached its end.
        Assert.Equal(1f, Get<TweenPosition>(Common + "/Misc").tweenFactor);
        Assert.Equal(180f, Obj(Common + "/Misc/Arrow").transform.localEulerAngles.z, 3);

        // The Ctrls arrow shows and hides the HUD group in turn.
        Do("click UI/Game/SubPanel/Ctrls/Arrow", "frames 30");
        Assert.True(Active("UI/Game/SubPanel/Ctrls/HUD"));
        Do("click UI/Game/SubPanel/Ctrls/Arrow", "frames 30");
        Assert.False(Active("UI/Game/SubPanel/Ctrls/HUD"));
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void WithTheOnScreenControlsTheAircraftTakesOffAndLands()
    {
        // The touch screen gives the on-screen sticks, and the Runway2 start puts the aircraft on
        // the runway.
        Fly(true, null, new string[0], "StartLocs/North", "Params/Items/Runway2/On");
        AircraftPhysics a = Obj("Turboprop").GetComponent<AircraftPhysics>();
        // Dragging the throttle up gives full throttle; after 1800 frames the aircraft is still on
        // the ground but faster than 60.
        Do("drag " + Sticks + "Throttle 0 60", "frames 1800");
        Assert.Equal(1f, a.Throttle);
        Assert.True(a.IsGrounded && a.ForwardSpeed > 60f);
        // The stick is held pulled back for 300 frames, then the gear is clicked once the aircraft
        // is airborne.
        Do("press " + Sticks + "Stick", "drag " + Sticks + "Stick 0 -60", "frames 300", "release " + Sticks + "Stick",
           "click " + Systems + "Gear", "frames 300");
        Assert.True(!a.IsGrounded && a.Position.y - 13f > 40f);
        // The gear's animation state reads 0 after the first click and must read 1 again after the
        // second before the landing check.
        Assert.Equal(0, a.GearStateByAnimation);

        // Throttle down, gear clicked again, and the stick held pushed slightly forward, 18
        // against the takeoff's -60.
        Do("drag " + Sticks + "Throttle 0 -60", "click " + Systems + "Gear", "press " + Sticks + "Stick", "drag " + Sticks + "Stick 0 18");
        // At most 30 steps of 60 frames, leaving early once grounded; the assertion after it fails
        // if the limit is reached first.
        for (int i = 0; i < 30 && !a.IsGrounded; i++)
            Do("frames 60");
        Assert.True(a.IsGrounded && a.Throttle == 0f && a.GearStateByAnimation == 1);
        Do("release " + Sticks + "Stick", "click " + Systems + "Reverse", "press " + Systems + "Brakes");
        // The same bounded wait, stopping once Velo falls below 0.5 with the reversers on and the
        // brakes held.
        for (int i = 0; i < 30 && a.Velo > 0.5f; i++)
            Do("frames 60");
        Assert.True(a.Reversers && a.BrakesInput == 1f && a.Velo < 0.5f);
        // One frame after the brakes are released their input must be back to 0.
        Do("release " + Systems + "Brakes", "frames 1");
        Assert.Equal(0f, a.BrakesInput);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void AircraftModuleEnginesLightsMiscButtonsFlightVectorAndCockpitButtons()
    {
        Fly("Aircraft/Turboprop", "StartLocs/North", "Params/Items/StandsEngOFF");
        AircraftPhysics a = Obj("Turboprop").GetComponent<AircraftPhysics>();
        Do("click " + Common + "/Misc/Arrow", "frames 30");
        // Ten buttons spaced 90 apart from -160: -160 + 9 × 90 = 650.
        Assert.Equal(new[] { -160f, -70f, 20f, 110f, 200f, 290f, 380f, 470f, 560f, 650f }, Array.ConvertAll(Obj(Misc.TrimEnd('/')).GetComponentsInChildren<UIButtonMessage>(),
                     b => b.transform.localPosition.x));       // 4 engines, then lights and doors
        Assert.Equal(new[] { "LIGHTS", "PILOT DOOR", "SIDE DOOR", "CARGO RAMP", "CARGO FLAT" },
                     Texts(Misc + "Misc", "1", "2", "3", "4", "5"));
        // The sum of the LightOn and LightOff alphas is 0 only when neither sprite shows.
        Func<string, float> light = path => Get<UISprite>(Misc + "Engine1/" + path).alpha;
        Assert.Equal(0f, light("LightOn") + light("LightOff"));           // off

        Do("click " + Misc + "Engine1", "frames 20");
        Assert.InRange(light("LightOn"), 0.01f, 0.99f);                   // flickering while it starts
        Do("frames 600");
        // After 600 more frames the engine runs at idle RPM with its light full, and a second
        // click stops it with both sprites off.
        Assert.True(a.Engines[0].RPM == a.EngineIdleRPM && light("LightOn") == 1f);
        Do("click " + Misc + "Engine1", "frames 600");
        Assert.True(a.Engines[0].RPM == 0f && light("LightOn") + light("LightOff") == 0f);

        Do("click " + Misc + "Misc1");                                    // lights on
        // No frames run before this check, so the light and its sprite must change within the
        // click itself.
        Assert.True(a.GetComponent<ObjectLights>().LightSource.enabled && Get<UISprite>(Misc + "Misc1/Light").enabled);
        Do("click " + Misc + "Misc2", "frames 150");                      // the pilot door closes
        Assert.Equal(Interior.DoorState.Closed, a.GetComponent<Interior>().DoorsOperations[0].CrtDoorState);

        // A second Fly builds the scene again and starts an approach in the air.
        Fly("StartLocs/North", "Params/Items/Runway1/Approach");
        Assert.False(Get<UISprite>(Common + "/VectorIcon").enabled);      // behind the forward view
        // The first click after the forward view gives REARWARD FLOATING, in which both icons
        // show.
        Do("click " + Cam, "frames 2");
        Assert.True(Get<UISprite>(Common + "/VectorIcon").enabled && Get<UISprite>(Common + "/ElevationIcon").enabled);
        Assert.InRange(Obj(Common + "/VectorIcon").transform.localPosition.y, 50f, 150f);   // ahead, below the horizon
        AimPoint aim = Obj("Turboprop").GetComponent<AimController>().AimPoint;             // the search camera's, marked in its mode
        // The aim point is placed 1000 ahead in the turboprop's own frame and its marker added
        // directly, and it must land in the same 50 to 150 band as the flight vector.
        aim.transform.position = Obj("Turboprop").transform.TransformPoint(0f, 0f, 1000f);
        aim.AddMarker(Useful.UseGamePanel.MarkDisplay);
        Do("frames 1");
        Assert.True(Active("UI/Game/Markers/AimPoint"));
        Assert.InRange(Obj("UI/Game/Markers/AimPoint").transform.localPosition.y, 50f, 150f);
        // The Markers group must be hidden at once, with no frame run.
        aim.RemMarker(Useful.UseGamePanel.MarkDisplay);
        Assert.False(Active("UI/Game/Markers"));
        Assert.False(Active(Common + "/HUDToggle") || Active(Common + "/CycleScreens"));

        Do("click " + Cam, "click " + Cam, "click " + Cam, "frames 2");     // past the tail's and the HUD's: the captain's seat
        Assert.False(Active(Common + "/VectorIcon"));
        Cockpit cockpit = Obj("Turboprop").GetComponent<Cockpit>();
        // The label shows the current screen and the count, and one click moves from 1 to 2 of 2.
        Assert.Equal("1 / 2", Text(Common + "/CycleScreens/Label"));
        Do("click " + Common + "/CycleScreens");
        Assert.Equal("2 / 2", Text(Common + "/CycleScreens/Label"));
        int hudState = cockpit.HUDCrtState;
        Do("click " + Common + "/HUDToggle", "frames 120");
        Assert.NotEqual(hudState, cockpit.HUDCrtState);
        // The toggle's light must follow whether the HUD state is 1.
        Assert.Equal(cockpit.HUDCrtState == 1, Get<UISprite>(Common + "/HUDToggle/Light").enabled);
        Do("click " + Cam, "frames 2");                 // the centre seat: the screens only
        Assert.False(Active(Common + "/HUDToggle"));
        Assert.True(Active(Common + "/CycleScreens"));
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void MultipurposeDrawerCargoAndModesShelvesAndTheInPersonButton()
    {
        Mission m = Fly("Aircraft/Turboprop", "Params/Items/Packages", "Params/Items/SearchCamera");
        const string Cargo = Common + "/MultiDrawer/Cargo/";
        // The package count shows as loaded out of total, "10 / 10" here.
        Assert.Equal("10 / 10", Text(Cargo + "Buttons/Items"));
        Assert.Equal(new[] { "PILOT", "AUTOPILOT", "SEARCH CAMERA" }, Texts(Cargo + "Modes/Buttons/", "Pilot", "AutoPilot", "SearchCam"));
        Assert.True(Get<UISprite>(Cargo + "Modes/Buttons/Pilot/Light").enabled);
        Assert.False(Get<UISprite>(Cargo + "Modes/Buttons/AutoPilot/Light").enabled);

        Do("click " + Cargo + "Arrow", "frames 30");
        Assert.True(Get<DrawerShelf>(Cargo.TrimEnd('/')).IsExtended);
        Do("click " + Cargo + "Modes/Arrow", "frames 30");                // the other one retracts
        // One shelf at a time: extending the modes shelf retracts the cargo shelf.
        Assert.True(Get<DrawerShelf>(Cargo + "Modes").IsExtended && Get<DrawerShelf>(Cargo.TrimEnd('/')).IsRetracted);

        Do("click " + Cargo + "Modes/Buttons/AutoPilot", "frames 2");
        Assert.Equal(ControlStatus.ExternalInput, m.CrtControllable.State);
        // Under the autopilot the aircraft takes external input, and the cargo shelf, flight
        // controls and InPerson button are all hidden.
        Assert.False(Active(Cargo.TrimEnd('/')) || Active("UI/Game/Flight/Controls") || Active(Common + "/InPerson"));   // no cargo, no controls
        Do("click " + Common + "/MultiDrawer/Modes/Buttons/Pilot", "frames 2");
        Assert.Equal(ControlStatus.Active, m.CrtControllable.State);
        Assert.True(Active(Cargo + "Modes/Buttons/SearchCam") && Active("UI/Game/Flight/Controls"));

        Do("click " + Common + "/InPerson", "frames 2");
        // InPerson makes the person the current controllable and checks its mode button, the
        // second one.
        Assert.IsType<PersonUserInput>(m.CrtControllable);
        Assert.True(Get<UICheckbox>(Modes + "Buttons/ModeTwo").isChecked);
        Assert.Equal("PERSON ATTACHED", Text(Cam));
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void VehicleModuleSteeringWheelLightsBrakesInPersonTrailerAndCargoButtons()
    {
        const string V = "UI/Game/Vehicle/Controls/";
        Fly(true, null, new string[0], "Vehicles/Truck4x4");
        // In this mission the truck is the third controllable, so Mode("Three") selects it.
        Mode("Three");
        VehiclePhysics truck = Obj("Truck4x4").GetComponent<VehiclePhysics>();
        // The auto brakes are switched off before throttling so the truck can move.
        Assert.True(Get<UISprite>(V + "AutoBrakes/Light").enabled);      // on while parked
        Do("click " + V + "AutoBrakes", "frames 1");
        Assert.False(Get<UISprite>(V + "AutoBrakes/Light").enabled);

        Do("press " + V + "Throttle", "drag " + V + "Throttle 0 60", "frames 300");
        Assert.True(truck.FwdAndBackSpeed > 10f);
        // The InPerson button stays disabled at this speed and is enabled again once the truck has
        // braked for 300 frames.
        Assert.False(Get<UIButton>(V + "InPerson").isEnabled);          // too fast to leave it
        Do("press " + V + "Steer", "drag " + V + "Steer 30 0", "frames 60");
        Assert.True(truck.CrtSteerAngle > 0f);
        // The steer range maps linearly onto -90 to 90: at half the maximum steer, InverseLerp
        // gives 0.75 and Lerp gives 45, so the wheel's z must be Repeat(-45, 360) = 315.
        float wheel = Mathf.Lerp(-90f, 90f, Mathf.InverseLerp(-truck.MaxSteerAngle, truck.MaxSteerAngle, truck.CrtSteerAngle));
        Assert.Equal(Mathf.Repeat(-wheel, 360f), Obj(V + "Wheel").transform.localEulerAngles.z, 2);
        Do("release " + V + "Steer", "release " + V + "Throttle", "press " + V + "Brakes", "frames 300", "release " + V + "Brakes");
        Assert.True(Get<UIButton>(V + "InPerson").isEnabled);

        ObjectLights lights = truck.GetComponent<ObjectLights>();
        // The lights are checked against their state before the click, so the test holds either
        // way it starts.
        bool on = lights.LightSource.enabled;
        Do("click " + V + "Lights");
        Assert.Equal(!on, lights.LightSource.enabled);
        Assert.Equal(!on, Get<UISprite>(V + "Lights/Light").enabled);

        Fly("Vehicles/Flatbed");
        Mode("Three");
        // The flatbed shows the cargo transfer button, aimed at the flatbed itself, and no trailer
        // coupling button.
        Assert.True(Active(V + "CargoTransfer") && !Active(V + "TrailerCoupling"));
        Assert.Same(Obj("Flatbed"), Get<UIButtonMessage>(V + "CargoTransfer").target);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void AWarningShowsForAWhileThenGoesAway()
    {
        Fly("Vehicles/Truck8x8");
        Obj("Turboprop").GetComponent<Damageable>().SendDamageEventMessage(Damageable.DamageType.Engine1, Damageable.DamageMsgParam.an_engine,
                                                                          Damageable.DamageMsgParam._malfunction_);   // to the panel's receiver
        // The damage message from the turboprop's Damageable shows as MALFUNCTION at once.
        Assert.Equal("MALFUNCTION", Text(Warning));
        Mode("Three");
        Do("click UI/Game/Vehicle/Controls/TrailerCoupling", "frames 1");
        // A failed coupling with the Truck8x8 selected replaces the previous warning.
        Assert.Equal("CAN'T COUPLE: NO TRAILER", Text(Warning));
        // Still shown 171 frames after the click and gone by 191, so the warning lasts a time
        // between the two.
        Do("frames 170");
        Assert.True(Active(Warning));
        Do("frames 20");
        Assert.False(Active(Warning));
        Assert.Empty(EngineLoop.Errors);
    }

    // the first three controllables' warnings reach PanelMainGame (its modes); these panels link them all
    [Fact]
    public void GunshipAndTurbopropPanelsLinkEveryControllablesWarnings()
    {
        foreach (Type panel in new[] { typeof(PanelGunshipGame), typeof(PanelTurbopropGame) })
        {
            Mission m = Fly(false, panel, new string[0], "Aircraft/VTOL", "Params/Aircraft/Usage/Parked", "Vehicles/Truck8x8");
            // With the parked VTOL and the Truck8x8 added, the controllables are the turboprop,
            // the person, the VTOL and the truck, in that order.
            Assert.Equal(new[] { "Turboprop", "Person", "VTOL", "Truck8x8" }, Array.ConvertAll(m.Controllables.GetData(true), c => c.name));
            // The first warning receiver of both the turboprop and the VTOL must target the
            // warnings display.
            Assert.All(new[] { 0, 2 }, i => Assert.Same(Obj("UI/Game/Warnings"), m.Controllables[i].WarningEventReceivers[0].Target));
            Assert.False(Active(Warning));
            // The warning is sent straight from the VTOL's physics system, and the label must show
            // it with the display active.
            m.Controllables[2].PhysSystem.SendWarningEventMessage(WarningsDisplay.WarnType.OverSpeedRamp);     // as its interior does
            Assert.Equal("TOO FAST FOR THE RAMP", Text(Warning));
            Assert.True(Active(Warning));
        }
        Assert.Empty(EngineLoop.Errors);
    }

    // ------------------------------------ the rules ------------------------------------

    [Fact]
    public void TheSubModeShowsBesideTheGunshipsModeWhileItIsOn()
    {
        Fly(false, null, new[] { "Gunship" }, "Aircraft/Gunship", "Params/Aircraft/Usage/Parked");
        Func<string, bool> sub = n => Active(Modes + "Buttons/SubMode" + n);
        // With the parked gunship added, it takes the third mode button.
        Assert.Equal("Gunship", Text(Modes + "Buttons/ModeThree/Label"));
        Assert.False(sub("One") || sub("Two") || sub("Three"));
        Do("click " + Modes + "Buttons/ModeThree");
        // Only the sub button beside the selected gunship's mode shows, and switching to another
        // mode hides it again.
        Assert.True(sub("Three") && !sub("One") && !sub("Two"));
        Do("click " + Modes + "Buttons/ModeTwo");
        Assert.False(sub("One") || sub("Two") || sub("Three"));
        Assert.Empty(EngineLoop.Errors);
    }

    // the modes shelf as wide as its buttons (the pilot's, the autopilot's, the search camera's), extending by as much
    [Fact]
    public void ShelvesAreLaidOutForTheirButtons()
    {
        const string Multi = Common + "/MultiDrawer/";
        foreach (bool searchCam in new[] { false, true })
        {
            // With no menu clicks the shelf holds two buttons; the search camera adds a third.
            Fly(searchCam ? new[] { "Aircraft/Turboprop", "Params/Items/SearchCamera" } : new string[0]);
            // Each button is 110 wide plus a 13 margin: two give 233, three give 343.
            float width = (searchCam ? 3 : 2) * 110f + 13f;
            Assert.Equal(width, Obj(Multi + "Cargo/Modes/Buttons/Back").transform.localScale.x);
            // The shelf extends by its own width from -54: two buttons give -54 - 233 = -287.
            Assert.Equal(-54f - width, Get<TweenPosition>(Multi + "Cargo/Modes").to.x);
            Assert.Equal(-54f, Obj(Multi + "Cargo/Modes").transform.localPosition.x);     // after the cargo shelf
            // The buttons are centred 110 apart: two at ±55, three at -110, 0 and 110.
            Assert.Equal(searchCam ? new[] { -110f, 0f, 110f } : new[] { -55f, 55f },
                         Array.ConvertAll(Obj(Multi + "Cargo/Modes/Buttons").GetComponentsInChildren<ButtonGeneric>(), b => b.transform.localPosition.x));
        }
        // The VTOL has no cargo shelf, so the modes shelf takes its place at -54.
        Fly("Aircraft/VTOL");                                               // no cargo bay: the modes shelf first
        Assert.False(Active(Common + "/MultiDrawer/Cargo"));
        Assert.Equal(-54f, Obj(Common + "/MultiDrawer/Modes").transform.localPosition.x);
        Assert.Empty(EngineLoop.Errors);
    }

    // masks of the screen's 3x3 places: sticks 000000111, systems 000001000, HUD 010010010
    [Fact]
    public void AControlsGroupShownHidesTheShownGroupsSharingAPlace()
    {
        Fly();
        const string Groups = "UI/Game/SubPanel/Ctrls/";
        Func<bool[]> shown = () => new[] { Active(Sticks.TrimEnd('/')), Active(Systems.TrimEnd('/')), Active(Common + "/HUD") };
        Do("click " + Groups + "Arrow", "frames 30");
        // After the arrow the sticks and systems show, the HUD doesn't.
        Assert.Equal(new[] { true, true, false }, shown());
        Do("click " + Groups + "HUD", "frames 1");
        // The HUD and sticks masks share the bottom centre place, so showing the HUD hides the
        // sticks, while the systems group keeps its place.
        Assert.Equal(new[] { false, true, true }, shown());                 // the bottom centre
        // At the start the HUD reads speed 0, altitude 13 and heading 90.
        Assert.Equal(new[] { "0", "13", "90" }, Array.ConvertAll(new[] { "Speed", "Altitude", "Heading" }, n => Text(Common + "/HUD/HUDContainer/" + n)));
        Do("click " + Groups + "Systems", "click " + Groups + "Systems");
        // Systems share no place with the HUD, so turning them off and on again leaves the HUD
        // shown.
        Assert.Equal(new[] { false, true, true }, shown());                 // none shared
        Do("click " + Groups + "Sticks", "click " + Groups + "Sticks");     // checked still: off, then on
        // Showing the sticks again hides the HUD through the same shared place.
        Assert.Equal(new[] { true, true, false }, shown());
        Assert.Empty(EngineLoop.Errors);
    }
}
