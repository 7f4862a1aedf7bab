/*
 * Plays the game through Host actions, the same clicks, presses, drags, axes, buttons and frame
 * counts a player or the host would send, then checks labels, poses and states. Each test starts
 * with Fly or MissionTests.Start, and every step goes through Do, which fails at once on any
 * output from Host. Frame counts are game time at 1/60 s per frame of EngineLoop, so 60 frames
 * make one second. Each test ends by asserting that EngineLoop.Errors is empty, so an exception
 * thrown in any script message fails it even when every other check passed.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// The cameras (FollowCams), the search camera, the autopilot and AI pilots, from the player: FLY, the panel's camera
// button, the modes shelf, drags and the mouse wheel; then the rules they rest on.
public class CameraTests
{
    /// <summary>
    /// These are path prefixes for Host clicks and Scene.Find: FF is joined to free-flight menu
    /// buttons, and Shelf, built on Cargo, names the modes shelf inside the cargo drawer,
    /// "UI/Game/Aircraft/Common/MultiDrawer/Cargo/Modes/".
    /// </summary>
    const string FF = "UI/Menus/FreeFlight/", Cam = "UI/Game/SubPanel/Camera", Cargo = "UI/Game/Aircraft/Common/MultiDrawer/Cargo/", Shelf = Cargo + "Modes/";

    /// <summary>
    /// It builds the scene, runs two frames so that EngineLoop sends Start, opens the free-flight
    /// tab, clicks each given menu path under FF and then Fly, and allows two more frames before
    /// returning the mission that Useful reports as current.
    /// </summary>
    static Mission Fly(params string[] menuClicks)
    {
        Scene.Build();
        EngineLoop.Frames(2);
        Do("click UI/Menus/Tabs/FreeFlight");
        foreach (string path in menuClicks)
            Do("click " + FF + path);
        Do("click " + FF + "Fly", "frames 2");
        return Useful.UseCrtMission;
    }

    /// <summary>
    /// Actions run one at a time, each with its own writer, so any text Host writes stops the test
    /// at that action.
    /// </summary>
    static void Do(params string[] actions)
    {
        foreach (string action in actions)
        {
            StringWriter output = new StringWriter();
            Host.Do(action, output);
            Assert.Equal("", output.ToString());
        }
    }

    static GameObject Obj(string path) { return Scene.Find(path); }
    static string Label() { return Obj(Cam).GetComponent<UILabel>().text; }
    /// <summary>
    /// One use of the panel's camera button: it clicks, allows one frame for the label to change,
    /// then reads the label.
    /// </summary>
    static string NextCamera() { Do("click " + Cam, "frames 1"); return Label(); }
    static FollowCams Cams { get { return Useful.UseFollowCams; } }
    /// <summary>
    /// This is the Camera on the same object as FollowCams; its pose and field of view are what the
    /// tests measure.
    /// </summary>
    static Camera Main { get { return Cams.GetComponent<Camera>(); } }

    [Fact]
    public void CycleTheCamerasOfTheAircraftTheVehicleAndThePerson()
    {
        Fly("Vehicles/Truck4x4");
        Assert.Equal("FORWARD FLOATING", Label());
        // Each NextCamera moves one step along FORWARD FLOATING, REARWARD FLOATING, TAIL NEAR,
        // FRONT HUD, COCKPIT CAPTAIN and COCKPIT CENTER, then wraps back to the start.
        Assert.Equal("REARWARD FLOATING", NextCamera());
        Assert.Equal("TAIL NEAR", NextCamera());
        Assert.True(Cams.NearCamera.enabled);
        Assert.Equal("FRONT HUD", NextCamera());
        Assert.Equal("COCKPIT CAPTAIN", NextCamera());
        Assert.True(Obj("Turboprop/Inside").activeSelf && Cams.NearCamera.enabled);     // cockpit and interior shown
        Assert.False(Obj("UI/Game/Aircraft/Common/HUD/HUDContainer").activeSelf);          // the panel's HUD follows the pivot
        Assert.Equal(Obj("Turboprop/CamCockpit").transform.position, Main.transform.position);
        Assert.Equal("COCKPIT CENTER", NextCamera());
        Assert.Equal("FORWARD FLOATING", NextCamera());                                      // the search camera is skipped
        Assert.False(Obj("Turboprop/Inside").activeSelf || Cams.NearCamera.enabled);
        Assert.True(Obj("UI/Game/Aircraft/Common/HUD/HUDContainer").activeSelf);
        // This opens the cargo drawer, waits 30 frames and prepares a drop; the label switches to
        // the drop view with no camera click.
        Do("click " + Cargo + "Arrow", "frames 30", "click " + Cargo + "Buttons/Prepare", "frames 2");
        Assert.Equal("CARGO DROP BEHIND", Label());

        // ModeThree followed by 60 frames (one second) moves to the vehicle; cycling there returns
        // the same label, so only that one view is reached.
        Do("click UI/Game/SubPanel/Modes/Buttons/ModeThree", "frames 60");
        Assert.Equal("REARWARD FLOATING", Label());
        Assert.True(Vector3.Angle(Obj("Truck4x4").transform.forward, Main.transform.forward) < 20f);     // ahead over the vehicle
        Assert.Equal("REARWARD FLOATING", NextCamera());
        // ModeTwo moves to the person, and cycling stays on PERSON ATTACHED there as well.
        Do("click UI/Game/SubPanel/Modes/Buttons/ModeTwo", "frames 2");
        Assert.Equal("PERSON ATTACHED", Label());
        Assert.True(Cams.IsCrtPivotPerson);
        Assert.Equal("PERSON ATTACHED", NextCamera());
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void TheSearchCameraPansZoomsItsAimPointAndMarkerFollowThenBackToPilot()
    {
        Mission m = Fly("Aircraft/Turboprop", "Params/Items/SearchCamera", "StartLocs/North", "Params/Items/HighAbove");    // at 250 km/h
        // The search camera is picked from the modes shelf, because cycling skips it (see the
        // first test); the shelf gets 30 frames, and three more follow the pick.
        Do("click " + Shelf + "Arrow", "frames 30", "click " + Shelf + "Buttons/SearchCam", "frames 3");
        Assert.Equal("SEARCH CAMERA", Label());
        AimController aim = Useful.UseGamePanel.InAimMode;
        Transform pivot = Obj("Turboprop/CamSearch").transform, aimPoint = aim.AimPoint.transform;
        Assert.True(aim.IsOn && Obj("UI/Game/Markers/AimPoint").activeSelf);
        // A precision of 1 rounds both values to one decimal, so 40.04 passes and 40.06 does not;
        // a precision of 0 below lets -29.6 pass as -30.
        Assert.Equal(40f, Main.fieldOfView, 1);
        Assert.Equal(-30f, Useful.GetElevationAngle(pivot, pivot.parent), 0);
        Assert.Equal(0f, Useful.GetTraverseAngle(pivot, pivot.parent), 0);                 // ahead, not flipped back
        Assert.True(Vector3.Angle(pivot.forward, aimPoint.position - pivot.position) < 1f);  // the aim point ahead on the ground

        // Dragging by (200, 100) over the panning area for 30 frames turns the pivot more than 10
        // degrees right and raises it above -30, while the aim point stays on its line of sight.
        Do("press UI/Game/PaningArea", "drag UI/Game/PaningArea 200 100", "frames 30");
        Assert.True(Useful.GetTraverseAngle(pivot, pivot.parent) > 10f && Useful.GetElevationAngle(pivot, pivot.parent) > -30f);
        Assert.True(Vector3.Angle(pivot.forward, aimPoint.position - pivot.position) < 1f);
        // An axis keeps its value until it is set again, so after 30 frames at 0.5 the wheel is
        // put back to 0 to stop zooming; the field of view has by then fallen from 40 to below 10.
        Do("release UI/Game/PaningArea", "axis Mouse ScrollWheel 0.5", "frames 30", "axis Mouse ScrollWheel 0");
        Assert.True(Main.fieldOfView < 10f);

        // Pilot mode from the aircraft's modes drawer, not the cargo one, restores the forward
        // floating view at 50 degrees and turns aiming off, and the aim marker can no longer be
        // found.
        Do("click UI/Game/Aircraft/Common/MultiDrawer/Modes/Buttons/Pilot", "frames 2");
        Assert.Equal("FORWARD FLOATING", Label());
        Assert.Equal(50f, Main.fieldOfView, 1);
        Assert.False(aim.IsOn);
        Assert.Null(Obj("UI/Game/Markers/AimPoint"));
        Assert.Equal(ControlStatus.Active, m.CrtControllable.State);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void TheAutopilotFliesTheAircraftAndPilotModeTakesItBack()
    {
        Mission m = Fly("Aircraft/Turboprop");
        AircraftPhysics aircraft = Obj("Turboprop").GetComponent<AircraftPhysics>();
        float ground = aircraft.transform.position.y;
        // 4800 frames are 80 s of game time on autopilot, after which the aircraft must be more
        // than 100 m above its start and holding its heading.
        Do("click " + Shelf + "Arrow", "frames 30", "click " + Shelf + "Buttons/AutoPilot", "frames 4800");
        Assert.True(aircraft.GetComponent<AircraftAIInput>().AutoPilotModeInUse);
        Assert.True(!aircraft.IsGrounded && aircraft.transform.position.y > ground + 100f);
        Assert.InRange(aircraft.transform.eulerAngles.y, 88f, 92f);  // its heading held
        Do("click UI/Game/Aircraft/Common/MultiDrawer/Modes/Buttons/Pilot", "frames 2");
        Assert.Equal(ControlStatus.Active, m.CrtControllable.State);
        Assert.False(aircraft.GetComponent<AircraftAIInput>().AutoPilotModeInUse);

        // This is a second Fly within the same test; ground still holds the Turboprop's starting
        // height, and the VTOL's hover is checked against it.
        Fly("Aircraft/VTOL");                                               // a VTOL hovering: its height held
        // A pressed button counts as down only during the next frame, so each of the four flap
        // steps gets its own press and frames.
        for (int i = 0; i < 4; i++)
            Do("button FlapsDown", "frames 2");
        // This is a hand-flown climb: 320 frames idle, full throttle for 90 (1.5 s), neutral for
        // 300, full reverse for 30, then neutral for 120; each axis value persists, hence the
        // zeroing after each burst.
        Do("frames 320", "axis Throttle 1", "frames 90", "axis Throttle 0", "frames 300", "axis Throttle -1", "frames 30", "axis Throttle 0", "frames 120");
        Transform vtol = Obj("VTOL").transform;
        float height = vtol.position.y;
        // After 1800 frames (30 s) on autopilot, the VTOL must stay within 2 m of the height it
        // reached by hand.
        Do("click UI/Game/Aircraft/Common/MultiDrawer/Modes/Arrow", "frames 30", "click UI/Game/Aircraft/Common/MultiDrawer/Modes/Buttons/AutoPilot", "frames 1800");
        Assert.True(height > ground + 5f && vtol.GetComponent<AircraftAIInput>().AutoPilotModeInUse);
        Assert.InRange(vtol.position.y - height, -2f, 2f);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void AnAIAircraftFliesItsRouteAndThePlayerGetsControlAfterTakeOff()
    {
        MissionTests.Start(Scene.AIRoutesMission);
        AircraftUserInput user = Obj("UserAircraft").GetComponent<AircraftUserInput>();
        Transform gunship = Obj("World/MissionTemp/AIGunship").transform;
        Assert.True(user.State == ControlStatus.ExternalInput && Obj("UI/Game/Aircraft/Common/AIFlying").activeSelf);
        // At 1200 frames (20 s) the AI still flies the user's aircraft; by 3000 frames in all (50
        // s) control has passed to the player and the notice is hidden.
        Do("frames 1200");
        Assert.Equal(ControlStatus.ExternalInput, user.State);      // still on the runway
        Do("frames 1800");
        Assert.Equal(ControlStatus.Active, user.State);             // taken off: the player's
        Assert.False(Obj("UI/Game/Aircraft/Common/AIFlying").activeSelf);
        // After 5400 frames in all (90 s), the gunship must be at x below 4500 and z above 3500,
        // and within 20 m of a height of 300.
        Do("frames 2400");
        Assert.True(gunship.position.x < 4500f && gunship.position.z > 3500f);   // turned north along the route, to its end
        Assert.True(Mathf.Abs(gunship.position.y - 300f) < 20f);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void AfterACrashTheCameraTracksTheWreckAndSlowsDown()
    {
        Mission m = Fly("Aircraft/Turboprop");
        // Two camera clicks from FORWARD FLOATING step through REARWARD FLOATING to TAIL NEAR.
        Do("click " + Cam, "frames 1", "click " + Cam, "frames 1");     // near the tail
        Damageable dmg = Obj("Turboprop").GetComponent<Damageable>();
        // A tracking part is filled in when the scene sets none, so the camera always has a wreck
        // part to aim at.
        if (dmg.WreckPartCamTrack == null)
            dmg.WreckPartCamTrack = Obj("Turboprop/Hull").transform;
        // Full damage is applied through the mission; the 150 frames (2.5 s) that follow let the
        // camera settle on the wreck.
        m.OnApplyDamageEffect(new Damageable.DamageData(Damageable.DamageType.Full, 0f, Damageable.DamageMsgParam.______, Damageable.DamageMsgParam.______, dmg));
        Do("frames 150");
        Assert.Equal(CamPivot.Category.Floating, Cams.CrtCamGategory);
        // A precision of 3 rounds both values to three decimals before they are compared.
        Assert.Equal(0.01f, Cams.ReducedDistFactor, 3);
        Assert.Equal(0.9f, Cams.ReducedHeightFactor, 3);
        Vector3 toWreck = (dmg.WreckPartCamTrack.position - Main.transform.position).normalized;
        Assert.True(Vector3.Angle(Main.transform.forward, toWreck) < 1f);
        Assert.StartsWith("MISSION FAILED", Obj("UI/Game/End/Finish").GetComponent<UILabel>().text);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void FarRenderCamRendersTheFarViewWhenTheFarClipIsShort()
    {
        // In the default flight the far plane starts hidden; a short far clip shows it after two
        // frames, and the long one hides it again after one.
        Fly();
        Renderer farPlane = Obj("MainCamera/FarPlane").GetComponent<Renderer>();
        Assert.False(farPlane.enabled);
        Cams.SetClipPlanes(0);      // a close view
        Do("frames 2");
        Assert.True(farPlane.enabled);
        Assert.Equal(3900f, farPlane.transform.localPosition.z, 1);      // just before the main camera's far clip
        Cams.SetClipPlanes(1);
        Do("frames 1");
        Assert.False(farPlane.enabled);
        Assert.Empty(EngineLoop.Errors);
    }

    // Rules: the pivots' categories, the cycling order (both ways, special ones skipped), the aim angle limits
    [Fact]
    public void PivotCategoriesCyclingOrderAndAimAngleLimits()
    {
        Fly("Aircraft/Turboprop", "Params/Items/SearchCamera");
        Assert.False(Cams.IsCrtPivotSpecial || Cams.IsCrtPivotPerson);
        // From FORWARD FLOATING, true steps back to COCKPIT CENTER in the interior category, and
        // false steps forward twice, so the chosen search camera is passed over in both
        // directions.
        Assert.Equal(CamPivot.Flavour.Cockpit_Center, Cams.SelectNextCamPivot(true));
        Assert.Equal(CamPivot.Category.Interior, Cams.CrtCamGategory);
        Assert.Equal(CamPivot.Flavour.Forward_Floating, Cams.SelectNextCamPivot(false));
        Assert.Equal(CamPivot.Flavour.Rearward_Floating, Cams.SelectNextCamPivot(false));

        Do("click " + Shelf + "Arrow", "frames 30", "click " + Shelf + "Buttons/SearchCam", "frames 3");
        Assert.True(Cams.IsCrtPivotSpecial);
        Assert.Equal("SEARCH CAMERA", Cams.CrtCamString);
        Transform pivot = Cams.CrtCamPivot.transform;
        AimController aim = Useful.UseGamePanel.InAimMode;
        // The drag takes effect at once, before any frame: because it goes far past the limits,
        // both normalized targets already sit at their ends, 1 and 0.
        Do("press UI/Game/PaningArea", "drag UI/Game/PaningArea 5000 -5000");
        Assert.Equal(1f, aim.NextTraverseNormalized);       // 170 degrees right
        Assert.Equal(0f, aim.NextElevationNormalized);      // 85 down
        // 600 frames (10 s) let the pivot turn all the way to the limits; 0.01 degree of slack
        // covers float error.
        Do("frames 600");
        Assert.True(Useful.GetTraverseAngle(pivot, pivot.parent) <= 170.01f && Useful.GetElevationAngle(pivot, pivot.parent) >= -85.01f);
        // This drag goes twice as far the other way, so both targets clamp at their opposite ends.
        Do("drag UI/Game/PaningArea -10000 10000");
        Assert.Equal(0f, aim.NextTraverseNormalized);
        Assert.Equal(1f, aim.NextElevationNormalized);
        Do("frames 600");
        Assert.True(Useful.GetTraverseAngle(pivot, pivot.parent) >= -170.01f && Useful.GetElevationAngle(pivot, pivot.parent) <= 10.01f);
        Assert.Empty(EngineLoop.Errors);
    }
}
