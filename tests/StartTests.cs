/*
 * Drives the main menu and the free-flight menu through command lines as a user would, then checks
 * which widgets are active, label texts, the parents of the highlights and markers, and the
 * FFParam types and values the clicks leave. OpenFreeFlight builds the scene, lets a test write
 * PlayerPrefs before the first frames run, then runs two frames and opens the free-flight tab. Do
 * fails on any output unless told to return it, so a test can check a refusal's text. The tests
 * after the rules line call MenuFreeFlight and MissionsManager methods directly after the same
 * setup.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using T = FFParamType;

// The start: the game boots to its main menu; the free-flight menu, run by clicks and drags as a user would.
public class StartTests
{
    const string FF = "UI/Menus/FreeFlight/";
    const string Items = FF + "Params/Items/";

    // Builds the scene, sets what the test saved in the prefs, runs the start and opens the free-flight menu.
    static MenuFreeFlight OpenFreeFlight(Action savedPrefs = null)
    {
        Scene.Build();
        if (savedPrefs != null)
            savedPrefs();
        EngineLoop.Frames(2);
        Do("click UI/Menus/Tabs/FreeFlight");
        return Scene.Find("UI/Menus/FreeFlight").GetComponent<MenuFreeFlight>();
    }

    static string Do(string line, bool quiet = true)
    {
        StringWriter output = new StringWriter();
        Host.Do(line, output);
        // With quiet false the output is returned unchecked, so a test can assert that it starts
        // with "refused".
        if (quiet)
            Assert.Equal("", output.ToString());
        return output.ToString();
    }

    static void Click(params string[] paths)
    {
        foreach (string path in paths)
            Do("click " + path);
    }

    /// <summary>
    /// activeInHierarchy is false when the object or any of its parents is inactive.
    /// </summary>
    static bool Active(string path) { return Scene.Find(path).activeInHierarchy; }
    static string Text(string path) { return Scene.Find(path).GetComponent<UILabel>().text; }
    /// <summary>
    /// Highlights and markers are checked by the name of the widget they are parented under.
    /// </summary>
    static string Parent(Transform t) { return t.parent.name; }

    static void AssertNear(Vector3 expected, Vector3 actual)
    {
        // Positions match when they are less than 0.01 m apart.
        Assert.True((expected - actual).magnitude < 0.01f, expected + " != " + actual);
    }

    [Fact]
    public void TheGameStartsToTheMainMenuWithTheMenuAircraftInView()
    {
        Scene.Build();
        EngineLoop.Frames(2);
        Assert.True(Active("UI/Menus"));
        Assert.False(Active("UI/Menus/FreeFlight") || Active("UI/Game") || Active("UI/Message"));
        Transform cam = Scene.Find("MainCamera").transform, pivot = Scene.Find("MenuAircraft/CamForward").transform;
        Assert.Same(pivot.GetComponent<CamPivot>(), cam.GetComponent<FollowCams>().CrtCamPivot);
        AssertNear(pivot.position, cam.position);
        // The menu camera's field of view is 50.
        Assert.Equal(50f, cam.GetComponent<Camera>().fieldOfView);

        // Moves the menu aircraft 25 m. One frame later the camera must be back at the moved
        // pivot.
        Scene.Find("MenuAircraft").transform.position += new Vector3(25f, 0f, 0f);     // every frame at its pivot
        EngineLoop.Frame();
        AssertNear(pivot.position, cam.position);

        Click("UI/Menus/Tabs/FreeFlight");      // the menu's checkbox shows it, then hides it
        Assert.True(Active("UI/Menus/FreeFlight"));
        Click("UI/Menus/Tabs/FreeFlight");
        Assert.False(Active("UI/Menus/FreeFlight"));
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void AnAircraftStartsIsParkedAtAnAirportOrIsNotUsed()
    {
        MenuFreeFlight menu = OpenFreeFlight();
        // AircraftItems are ordered Turboprop, VTOL, TiltWing, Gunship. Params[0] holds the
        // location type that marks starting, parked or unused.
        MenuFreeFlight.AircraftItem turboprop = menu.AircraftItems[0], vtol = menu.AircraftItems[1];
        Assert.Equal(T.LocationInFlight, turboprop.Params[0].PType);

        Click(FF + "Aircraft/VTOL");            // starts with it, the former one parked
        Assert.Equal(T.LocationInFlight, vtol.Params[0].PType);
        Assert.Equal(T.LocationAirport, turboprop.Params[0].PType);
        Assert.Equal("VTOL", Parent(menu.MarkerStartAircraft));
        Assert.Equal("StartWith", Parent(menu.HighlightAircraftUsage));
        // The stats label shows the selected aircraft's speed and range on two lines.
        Assert.Equal("SPEED 1100 KM/H\nRANGE 1800 KM", Text(FF + "Params/Aircraft/Stats"));

        Click(FF + "Params/Aircraft/Usage/Parked");
        Assert.Equal(T.LocationAirport, vtol.Params[0].PType);
        Assert.Equal(T.LocationInFlight, turboprop.Params[0].PType);
        Assert.Equal("Turboprop", Parent(menu.MarkerStartAircraft));
        Assert.Equal("Parked", Parent(menu.HighlightAircraftUsage));
        Assert.Equal("START LOC. AIRPORT", menu.AircraftParkedLabel.text);
        // Each further click on Parked moves to the next airport and wraps back to the start
        // location's airport after SOUTH BAY.
        foreach (string airport in new[] { "NORTH FIELD", "SOUTH BAY", "START LOC. AIRPORT" })
        {
            Click(FF + "Params/Aircraft/Usage/Parked");     // each click: the next airport
            Assert.Equal(airport, menu.AircraftParkedLabel.text);
        }

        Click(FF + "Params/Aircraft/Usage/NotUsed");
        Assert.False(vtol.IsUsed);
        Assert.Equal("NotUsed", Parent(menu.HighlightAircraftUsage));
        // An unused aircraft's params panel is hidden.
        Assert.False(Active(FF + "Params"));
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void AVehicleIsInsideTheAircraftParkedOrNotUsed()
    {
        MenuFreeFlight menu = OpenFreeFlight();
        MenuFreeFlight.VehicleItem truck = menu.VehicleItems[0];
        // VehicleItems are in this order, and tests index the Truck4x4 as 0.
        Assert.Equal(new[] { "Truck4x4", "Flatbed", "APC", "Truck8x8" }, Array.ConvertAll(menu.VehicleItems, v => v.ReliablePrefabName));
        Assert.StartsWith("refused", Do("click " + FF + "Params/Vehicle/Usage/Parked", false));    // shown with a vehicle's params only

        Click(FF + "Vehicles/Truck4x4");        // used, parked at the start airport
        Assert.True(truck.IsUsed);
        Assert.Equal(T.LocationAirport, truck.Params[0].PType);
        Assert.Equal("Parked", Parent(menu.HighlightVehicleUsage));
        Assert.Equal("START LOC. AIRPORT", menu.VehicleParkedLabel.text);
        Click(FF + "Params/Vehicle/Usage/Parked");
        Assert.Equal("NORTH FIELD", menu.VehicleParkedLabel.text);

        Click(FF + "Params/Vehicle/Usage/Inside");
        Assert.Equal(T.LocationTransported, truck.Params[0].PType);
        Assert.Equal("Inside", Parent(menu.HighlightVehicleUsage));

        // Params[1] of the aircraft holds its cargo. Choosing packages sends the transported truck
        // back to the airport.
        Click(FF + "Aircraft/Turboprop", Items + "Packages");   // packages in the bay: the vehicle leaves it
        Assert.Equal("Package", menu.AircraftItems[0].Params[1].PValue);
        Assert.Equal(T.LocationAirport, truck.Params[0].PType);
        Click(FF + "Vehicles/Truck4x4", FF + "Params/Vehicle/Usage/Inside");     // and the vehicle inside clears the packages
        Assert.Equal("", menu.AircraftItems[0].Params[1].PValue);
        // The packages' "Used" mark is turned off along with the cleared value.
        Assert.False(Scene.Find(Items + "Packages/Used").activeSelf);

        Click(FF + "Params/Vehicle/Usage/NotUsed");
        Assert.False(truck.IsUsed);

        Click(FF + "Vehicles/APC");             // locked, and not to be unlocked before 'in person'
        Assert.Equal("THIS CAN'T BE UNLOCKED YET", Text("UI/Message/Label"));
        Assert.False(Active("UI/Message/Confirm"));
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void AStartLocationIsAnAirportAndOneOfItsRunwaysOrPlaces()
    {
        MenuFreeFlight menu = OpenFreeFlight(() => PlayerPrefs.SetInt("Unlock_AirportSouth", (int)ActionUnlock.Unlocked));
        FFParam north = menu.StartLocItems[0].Params[0], south = menu.StartLocItems[1].Params[0];
        // The saved pref leaves South without a lock.
        Assert.Null(menu.StartLocItems[1].Lock);

        Click(FF + "StartLocs/North");
        Assert.Equal("'NORTH FIELD' START LOCATION", Text(FF + "Params/Name"));
        // Each runway end has its own label: "09" for one direction and "27" for the other, and
        // "32" for runway 2's far end.
        Assert.Equal("ON\n09", Text(Items + "Runway1/On/Label"));
        Assert.Equal("ON\n27", Text(Items + "Runway1/OnBack/Label"));
        Assert.Equal("APPROACH\n09", Text(Items + "Runway1/Approach/Label"));
        Assert.Equal("APPROACH\n32", Text(Items + "Runway2/ApproachBack/Label"));
        Assert.True(Active(Items + "HighAbove") && Active(Items + "StandsEngOFF"));
        // CustomItems[8] is the group holding the runway and stand buttons, and its highlight
        // moves between them.
        Assert.Equal("On", Parent(menu.CustomItems[8].Highlight.transform));    // the runway buttons' highlight

        foreach (string button in new[] { "HighAbove", "StandsEngON", "StandsEngOFF", "Runway2/ApproachBack" })
        {
            Click(Items + button);
            // The text after '/' is the button's own name. For names without '/', IndexOf gives −1
            // and the +1 makes it 0, so "HighAbove" stays whole while "Runway2/ApproachBack"
            // becomes "ApproachBack".
            Assert.Equal(button.Substring(button.IndexOf('/') + 1), Parent(menu.CustomItems[8].Highlight.transform));
        }
        Assert.Equal("-20", north.PValue);
        Click(Items + "Runway2/ApproachBack");  // on already: stays on
        Assert.Equal("-20", north.PValue);

        Click(FF + "StartLocs/South");          // its only runway: the same use of it
        Assert.Equal("South", Parent(menu.HighlightStartLoc));
        // South's param reads "-10" after the runway choice is carried over.
        Assert.Equal("-10", south.PValue);
        Assert.Equal("APPROACH\n36", Text(Items + "Runway1/ApproachBack/Label"));
        // With one runway the first buttons' container sits at x 0. North's two runways shift it
        // to −120.
        Assert.Equal(0f, menu.FirstRunwayBttnsContainer.localPosition.x);
        Assert.False(Active(Items + "Runway2/On"));

        Click(FF + "StartLocs/North");
        Assert.Equal(-120f, menu.FirstRunwayBttnsContainer.localPosition.x);
        // Back at North, its param now reads "-10", the value set at South, not its earlier "-20".
        Assert.Equal("-10", north.PValue);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void APresetAndItsWindDirectionAndLightningAreDragged()
    {
        MenuFreeFlight menu = OpenFreeFlight();
        FFParam[] windy = menu.TimeOfDayItems[1].Params;
        Click(FF + "Presets/Windy");
        Assert.Equal("Windy", Parent(menu.HighlightTimeOfDay));
        Assert.Equal("'WINDY AFTERNOON' CONDITIONS PRESET", Text(FF + "Params/Name"));
        // A wind of (6, 0, 6) gives the 45° direction, since atan2(6, 6) = 45°.
        Assert.Equal("0.8317", windy[0].PValue);            // from its weather preset: wind (6, 0, 6)
        Assert.Equal("45.0000", windy[1].PValue);

        Do("drag " + Items + "WindStrength -36 0");         // a twentieth of the screen's height: -0.15
        // 0.8317 − 0.15 = 0.6817.
        Assert.Equal("0.6817", windy[0].PValue);
        Assert.Equal(0.6817f, Scene.Find(Items + "WindStrength/Bar").GetComponent<UISprite>().fillAmount, 4);
        // The wind arrows move with the strength: −40 + 0.6817 × 80 ≈ 14.536.
        Assert.Equal(-40f + 0.6817f * 80f, menu.WindVectors.transform.localPosition.y, 3);
        Assert.Equal(0.6817f, menu.WindVectors.fillAmount, 4);

        Do("drag " + Items + "WindDirection 0 90");         // an eighth of it: +45 degrees
        Assert.Equal("90.0000", windy[1].PValue);
        // 45 + 45 = 90. The bar's z angle reads 270, which is −90 in Unity's [0, 360) range.
        Assert.Equal(270f, Scene.Find(Items + "WindDirection/Bar").transform.localEulerAngles.z, 3);

        Assert.False(Active(FF + "Params/Preset/EpilepsyNote"));
        Do("drag " + Items + "Lightning 24 0");
        // Dragging right by 24 sets the lightning to 0.1, which shows the note. Dragging back by
        // 48 lowers it again and hides the note.
        Assert.Equal("0.1000", windy[2].PValue);
        Assert.True(Active(FF + "Params/Preset/EpilepsyNote"));
        Do("drag " + Items + "Lightning -48 0");
        Assert.False(Active(FF + "Params/Preset/EpilepsyNote"));

        Click(Items + "Winter");
        // The winter button stores "Season_2" in the preset's fourth param.
        Assert.Equal("Season_2", windy[3].PValue);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void CustomItemsGoOnAndOffButOneThatPreventsUncheckingStaysOn()
    {
        MenuFreeFlight menu = OpenFreeFlight();
        // Param indices used below: the aircraft's Params[3] holds the search camera, and the
        // system item's 0 and 1 hold the autopilot and auto-return.
        FFParam searchCam = menu.AircraftItems[0].Params[3], autoPilot = menu.SystemItems[0].Params[0], autoReturn = menu.SystemItems[0].Params[1];
        Click(FF + "Aircraft/Turboprop", Items + "SearchCamera");
        Assert.Equal("SearchCamera", searchCam.PValue);
        Assert.True(Active(Items + "SearchCamera/Used"));
        // A second click empties the value and hides the "Used" mark.
        Click(Items + "SearchCamera");
        Assert.Equal("", searchCam.PValue);
        Assert.False(Active(Items + "SearchCamera/Used"));

        Click(FF + "Systems/AutoSystems");
        Assert.Equal("AutoPilot", autoPilot.PValue);        // used by default
        Click(Items + "AutoPilot", Items + "AutoReturn");
        // Clicking AutoPilot leaves it on, while AutoReturn toggles on with one click and off with
        // the next.
        Assert.Equal("AutoPilot", autoPilot.PValue);
        Assert.True(Active(Items + "AutoPilot/Used"));
        Assert.Equal("AutoReturn", autoReturn.PValue);
        Click(Items + "AutoReturn");
        Assert.Equal("", autoReturn.PValue);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void ALockedItemIsUnlockedOnlyWhenTheWingsCoverItsCost()
    {
        MenuFreeFlight menu = OpenFreeFlight();
        MenuFreeFlight.AircraftItem gunship = menu.AircraftItems[3];
        Click(FF + "Aircraft/Gunship");
        // With no saved wings, the confirm step is refused and the aircraft stays locked and
        // unused.
        Assert.Equal("UNLOCK AIRCRAFT 'GUNSHIP'\nFOR 40 WINGS?", Text("UI/Message/Label"));
        Click("UI/Message/Confirm");
        Assert.Equal("NOT ENOUGH WINGS", Text("UI/Message/Label"));
        Assert.NotNull(gunship.Lock);
        Assert.False(gunship.IsUsed);
        Click("UI/Message/Close");

        PlayerPrefs.SetInt(MissionsManager.PrefWings, 45);  // as if earned
        Click(FF + "Aircraft/Gunship", "UI/Message/Confirm");
        // One frame runs before the lock's widget is looked for.
        EngineLoop.Frame();
        Assert.Null(gunship.Lock);
        Assert.Null(Scene.Find(FF + "Aircraft/Gunship/Lock"));
        Assert.True(gunship.IsUsed);                        // selected: it starts
        Assert.Equal("Gunship", Parent(menu.MarkerStartAircraft));
        // 45 saved wings − 40 cost = 5 left.
        Assert.Equal(5, PlayerPrefs.GetInt(MissionsManager.PrefWings));
        Assert.False(Active("UI/Message"));
        Assert.Empty(EngineLoop.Errors);
    }

    // ---------------------------------------- the rules ----------------------------------------

    [Fact]
    public void TheRunwayCodeGivesTheRunwayItsDirectionAndTheApproach()
    {
        MenuFreeFlight menu = OpenFreeFlight();
        Mission freeFlight = Scene.Find("Missions/FREE-FLIGHT").GetComponent<Mission>();
        // North's runway 1 buttons are then the ones clicked in the loop.
        Click(FF + "StartLocs/North");
        // runway 09/27 (the first): 2400 m centered at North (0, 12, 0), its paths 0.8 m above the tarmac
        var cases = new[] {
            ("Runway1/On", T.LocationRunway, new Vector3(-1169f, 12f, 0f), 90f),              // 10% of the way to touchdown, on the tarmac
            ("Runway1/OnBack", T.LocationRunway, new Vector3(1169f, 12f, 0f), 270f),
            ("Runway1/Approach", T.LocationInFlight, new Vector3(-7200f, 732.8f, 0f), 90f),   // approach's first point + 400 m
            ("Runway1/ApproachBack", T.LocationInFlight, new Vector3(7200f, 732.8f, 0f), 270f) };
        // Each case clicks a button, prepares the mission, and reads the encoded location back
        // with the static ParseLocation.
        foreach (var (button, type, pos, heading) in cases)
        {
            Click(Items + button);
            menu.PrepareFreeFlightMission(freeFlight);
            FFParam location = menu.AircraftItems[0].Params[0];
            Vector3 p, eulers;
            Mission.MsObj.ParseLocation(location.PValue, out p, out eulers);
            Assert.Equal(type, location.PType);
            AssertNear(pos, p);
            // The headings follow the runway numbers: 09 is 90° and 27 is 270°, checked to one
            // decimal place.
            Assert.Equal(heading, eulers.y, 1);
        }
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void AtMostTwoAircraftAreUsedAndAtLeastOne()
    {
        MenuFreeFlight menu = OpenFreeFlight();
        // With only one aircraft used, it cannot be dropped, and its Parked button is disabled.
        Assert.StartsWith("refused", Do("click " + FF + "Params/Aircraft/Usage/NotUsed", false));
        Assert.False(menu.AircraftParked.isEnabled);

        // Starting from Turboprop, VTOL makes Turboprop parked. TiltWing would make three used, so
        // the earliest parked one, Turboprop, goes back to LocationDefault and VTOL is now parked.
        Click(FF + "Aircraft/VTOL", FF + "Aircraft/TiltWing");     // a third one: the oldest parked is dropped
        Assert.Equal(new[] { false, true, true, false }, Array.ConvertAll(menu.AircraftItems, a => a.IsUsed));
        Assert.Equal(T.LocationDefault, menu.AircraftItems[0].Params[0].PType);
        Assert.Equal(T.LocationAirport, menu.AircraftItems[1].Params[0].PType);

        // Parking the starting TiltWing makes the parked VTOL start.
        Click(FF + "Params/Aircraft/Usage/Parked");     // the starting one parked: the other one starts
        Assert.Equal(T.LocationInFlight, menu.AircraftItems[1].Params[0].PType);
        Assert.Equal("VTOL", Parent(menu.MarkerStartAircraft));
        Click(FF + "Params/Aircraft/Usage/NotUsed");
        // Back to one aircraft used, its NotUsed button is disabled.
        Assert.False(menu.AircraftNotUsed.isEnabled);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void ThePurchaseIsRefusedUnlessTheSavedWingsCoverTheCost()
    {
        Scene.Build();
        MissionsManager missions = Scene.Find("MissionsManager").GetComponent<MissionsManager>();
        int cost;
        // Both FindUnlock overloads return the same object, and the out overload also gives the
        // cost, 25.
        Assert.Same(missions.FindUnlock("APC"), missions.FindUnlock("APC", out cost));
        Assert.Equal(25, cost);
        Assert.Equal(25, missions.DecodeExternalW(missions.FindUnlock("APC").Cost));

        Assert.Equal(ActionUnlock.Locked, missions.CheckSavedUnlockStatus("APC", true));     // no wings
        PlayerPrefs.SetInt(MissionsManager.PrefWings, 24);
        // With 24 wings the purchase is refused. An unknown name is also Locked, and the saved
        // wings stay at 24.
        Assert.Equal(ActionUnlock.Locked, missions.CheckSavedUnlockStatus("APC", true));
        Assert.Equal(ActionUnlock.Locked, missions.CheckSavedUnlockStatus("NoSuchUnlock", true));
        Assert.Equal(24, PlayerPrefs.GetInt(MissionsManager.PrefWings));
        Assert.Equal(LockState.Locked, missions.FindUnlock("APC").LockStatus);

        PlayerPrefs.SetInt(MissionsManager.PrefWings, 25);
        Assert.Equal(ActionUnlock.Unlocked, missions.CheckSavedUnlockStatus("APC", true));
        // The second call reports Unlocked without charging again: the wings end at 0, not below.
        Assert.Equal(ActionUnlock.Unlocked, missions.CheckSavedUnlockStatus("APC", true));     // bought once
        Assert.Equal(0, PlayerPrefs.GetInt(MissionsManager.PrefWings));
        Assert.Equal(LockState.Unlocked, missions.FindUnlock("APC").LockStatus);

        Scene.Build();                          // the saved unlock is known from the start
        // The pref is written after the new build and before its first frame, so the start reads
        // the Gunship as already unlocked.
        PlayerPrefs.SetInt("Unlock_Gunship", (int)ActionUnlock.Unlocked);
        EngineLoop.Frame();
        missions = Scene.Find("MissionsManager").GetComponent<MissionsManager>();
        Assert.Equal(LockState.Unlocked, missions.FindUnlock("Gunship").LockStatus);
    }
}
