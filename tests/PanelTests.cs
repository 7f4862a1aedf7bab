using System;
using System.IO;
using UnityEngine;
using Xunit;

// The game panel in a free-flight mission started from the menu (FLY), used by clicks, holds and drags as a user would.
public class PanelTests
{
    const string FF = "UI/Menus/FreeFlight/";
    const string Items = FF + "Params/Items/";
    const string Modes = "UI/Game/SubPanel/Modes/";
    const string Sticks = "UI/Game/Flight/Controls/Sticks/";
    const string Systems = "UI/Game/Flight/Controls/Systems/";
    const string Common = "UI/Game/Aircraft/Common";
    const string Misc = Common + "/Misc/Items/Panel/";

    // The scene (on a touch screen, with that panel, the unlocks saved), the start, then the menu's clicks and FLY.
    static Mission Fly(bool touch, Type panel, string[] unlocks, params string[] menuClicks)
    {
        Scene.Build(touch, panel);
        foreach (string unlock in unlocks)
            PlayerPrefs.SetInt(MissionsManager.PrefUnlock + unlock, (int)ActionUnlock.Unlocked);
        EngineLoop.Frames(2);
        Do("click UI/Menus/Tabs/FreeFlight");
        foreach (string path in menuClicks)
            Do("click " + FF + path);
        Do("click " + FF + "Fly", "frames 2");
        return Useful.UseCrtMission;
    }

    static Mission Fly(params string[] menuClicks) { return Fly(false, null, new string[0], menuClicks); }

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
    static T Get<T>(string path) where T : Component { return Obj(path).GetComponent<T>(); }
    static string Text(string path) { return Get<UILabel>(path).text; }
    static bool Active(string path) { return Obj(path).activeInHierarchy; }
    static PanelGame Panel { get { return Useful.UseGamePanel; } }

    [Fact]
    public void ModeButtonsShowTheControllablesAndSwitchAGunshipHasItsSubMode()
    {
        Mission m = Fly(false, null, new[] { "Gunship" }, "Aircraft/Gunship", "Vehicles/Truck4x4");
        Assert.Equal(new[] { "Gunship", "Person", "Turboprop" }, Array.ConvertAll(new[] { "One", "Two", "Three" }, n => Text(Modes + "Buttons/Mode" + n + "/Label")));
        Assert.Equal(4, m.Controllables.Count);     // the truck has no button
        Assert.Equal("GUNSHIP", Text(Modes + "Buttons/SubModeOne/Label"));

        Do("click " + Modes + "Buttons/ModeThree", "frames 2");
        Controllable turboprop = m.Controllables[2];
        Assert.Same(turboprop, m.CrtControllable);
        Assert.Equal(ControlStatus.Active, turboprop.State);
        Assert.Equal(ControlStatus.NoUserInput, m.Controllables[0].State);
        Assert.Same(turboprop.gameObject, Get<AxJoystick>(Sticks + "Stick").eventReceiver);
        Assert.Same(turboprop.transform, Useful.UseFollowCams.CrtCamPivot.transform.parent);
        Assert.False(Active(Modes + "Buttons/SubModeOne"));

        Do("click " + Modes + "Buttons/ModeTwo", "frames 2");
        Assert.Equal("PERSON ATTACHED", Text("UI/Game/SubPanel/Camera"));
        Assert.Equal(PanelGame.UIMechanism.PersonControl, Panel.CrtUIMechanism);
        Assert.False(Active("UI/Game/Flight/Controls") || Active(Common));

        Do("click " + Modes + "Buttons/ModeOne", "click " + Modes + "Buttons/SubModeOne", "frames 2");
        Assert.Equal(ControlStatus.ExternalInput, m.Controllables[0].State);   // the gunship's fire control
        Assert.False(Active("UI/Game/Flight/Controls"));
        Assert.True(Active(Common));
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void CameraButtonAndLabelFPSAndTheUIOpacity()
    {
        Fly();
        Do("frames 30");
        Assert.InRange(int.Parse(Text("UI/Game/SubPanel/FPS").Replace(" FPS", "")), 56, 60);     // frames counted over a quarter second
        string[] labels = new string[4];
        for (int i = 0; i < 4; i++)
        {
            Do("click UI/Game/SubPanel/Camera", "frames 1");
            labels[i] = Text("UI/Game/SubPanel/Camera");
        }
        Assert.Equal(new[] { "REARWARD FLOATING", "COCKPIT CAPTAIN", "COCKPIT CENTER", "FORWARD FLOATING" }, labels);
        Assert.Equal(Obj("Turboprop/CamForward").transform.position, Obj("MainCamera").transform.position);

        Do("click UI/Game/SubPanel/Menu", "slide UI/InGameMenu/Opacity 0.4", "click UI/InGameMenu/Resume");
        Assert.All(Obj("UI/Game").GetComponentsInChildren<UIPanel>(true), p => Assert.Equal(0.4f, p.alpha));
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void DrawersExtendAndRetractWithTheirArrowsAControlsGroupHidesTheOnesItOverlaps()
    {
        Fly();
        Do("click " + Modes + "Arrow", "frames 30");
        Assert.Equal(0f, Get<TweenPosition>(Modes.TrimEnd('/')).tweenFactor);
        Assert.False(Active(Modes + "Buttons"));
        Assert.Equal(90f, Obj(Modes + "Arrow").transform.localEulerAngles.z, 3);
        Do("click " + Modes + "Arrow", "frames 30");
        Assert.True(Active(Modes + "Buttons/ModeTwo"));
        Assert.False(Active(Modes + "Buttons/ModeThree"));      // no third controllable
        Assert.Equal(270f, Obj(Modes + "Arrow").transform.localEulerAngles.z, 3);

        Do("click " + Common + "/Misc/Arrow", "frames 30");
        Assert.True(Active(Misc + "Engine1"));
        Assert.Equal(180f, Obj(Common + "/Misc/Arrow").transform.localEulerAngles.z, 3);

        Do("click UI/Game/SubPanel/Ctrls/Arrow", "frames 30", "click UI/Game/SubPanel/Ctrls/HUD");
        Assert.True(Active(Common + "/HUD"));
        Assert.False(Active(Sticks.TrimEnd('/')));              // under the HUD (bottom centre)
        Assert.True(Active(Systems.TrimEnd('/')));
        Do("click UI/Game/SubPanel/Ctrls/Arrow", "frames 30");
        Assert.False(Active("UI/Game/SubPanel/Ctrls/HUD"));
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void WithTheOnScreenControlsTheAircraftTakesOffAndLands()
    {
        Fly(true, null, new string[0]);
        AircraftPhysics a = Obj("Turboprop").GetComponent<AircraftPhysics>();
        Do("drag " + Sticks + "Throttle 0 60", "frames 1800");
        Assert.Equal(1f, a.Throttle);
        Assert.True(a.IsGrounded && a.ForwardSpeed > 60f);
        Do("press " + Sticks + "Stick", "drag " + Sticks + "Stick 0 -60", "frames 300", "release " + Sticks + "Stick", "frames 300",
           "click " + Systems + "Gear", "frames 300");
        Assert.True(!a.IsGrounded && a.Position.y - 13f > 40f);
        Assert.Equal(0, a.GearStateByAnimation);

        Fly(true, null, new string[0], "StartLocs/North", "Params/Items/Runway1/Approach");
        a = Obj("Turboprop").GetComponent<AircraftPhysics>();
        Do("click " + Systems + "Flaps/Down", "click " + Systems + "Flaps/Down", "click " + Systems + "Flaps/Down", "click " + Systems + "Gear",
           "drag " + Sticks + "Throttle 0 -60", "press " + Sticks + "Stick", "drag " + Sticks + "Stick 0 30");
        for (int i = 0; i < 30 && !a.IsGrounded; i++)
            Do("frames 300");
        Assert.True(a.IsGrounded && a.FlapsPosition == 1f && a.Throttle == 0f);
        Do("release " + Sticks + "Stick", "press " + Systems + "Brakes", "frames 60");
        Assert.Equal(1f, a.BrakesInput);
        Do("release " + Systems + "Brakes", "frames 2");
        Assert.Equal(0f, a.BrakesInput);
        Assert.Empty(EngineLoop.Errors);
    }
}
