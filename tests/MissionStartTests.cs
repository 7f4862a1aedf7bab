/*
 * Starts the free-flight mission from the menu by clicks sent through Host.Do, each of which must
 * produce no output. The tests then check where FLY placed the aircraft, person and vehicles, what
 * the game panel shows, and how pause, resume and leave behave. Open builds the scene, optionally
 * unlocks the APC and the person, runs two frames, and opens the free-flight tab. The last two
 * tests stop at PrepareFreeFlightMission and read the placements stored in the mission's objects
 * instead of flying.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// The free-flight mission started from the menu (FLY) as it was configured; the game panel; pause, resume, leave.
public class MissionStartTests
{
    /// <summary>
    /// Path prefixes of the free-flight menu's buttons; Items is where an item's parameter buttons
    /// sit.
    /// </summary>
    const string FF = "UI/Menus/FreeFlight/";
    const string Items = FF + "Params/Items/";

    // Builds the scene (with the APC and "in person" bought when asked), starts the game, opens the free-flight menu.
    static MenuFreeFlight Open(bool apc = false)
    {
        Scene.Build();
        if (apc)
        {
            // The unlocks are written to PlayerPrefs before any frame runs.
            PlayerPrefs.SetInt(MissionsManager.PrefUnlock + "APC", (int)ActionUnlock.Unlocked);
            PlayerPrefs.SetInt(MissionsManager.PrefUnlock + "InPerson", (int)ActionUnlock.Unlocked);
        }
        EngineLoop.Frames(2);
        Click("UI/Menus/Tabs/FreeFlight");
        return Scene.Find("UI/Menus/FreeFlight").GetComponent<MenuFreeFlight>();
    }

    static void Click(params string[] paths)
    {
        foreach (string path in paths)
        {
            StringWriter output = new StringWriter();
            Host.Do("click " + path, output);
            // An empty output is the sign that the host found and clicked the path.
            Assert.Equal("", output.ToString());
        }
    }

    static Transform Obj(string path) { return Scene.Find(path).transform; }
    static MissionsManager.VehiclePrepPrms Prep(string name) { return Useful.UseMissionsMng.FindVehiclePrep(name); }
    static Mission FreeFlight { get { return Useful.UseMissionsMng.FindMission(Mission.UniqueIdFreeFlight, true); } }

    static void AssertNear(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
    {
        // On failure the message shows both vectors.
        Assert.True((expected - actual).magnitude < tolerance, expected + " != " + actual);
    }

    // the location the menu stored for its item (its first param)
    static Vector3 Stored(MenuFreeFlight.ConfigurableItem item, out Vector3 eulers)
    {
        Vector3 pos;
        // The first param of an item holds its location text, parsed into a position and Euler
        // angles.
        Mission.MsObj.ParseLocation(item.Params[0].PValue, out pos, out eulers);
        return pos;
    }

    [Fact]
    public void OnTheRunwayWithThePersonPackagesLiveryAndThePresetsTimeWeatherAndWind()
    {
        Open();
        Click(FF + "Aircraft/Turboprop", Items + "LiveryDesert", Items + "Packages", FF + "Presets/Windy", FF + "Fly");
        Transform aircraft = Obj("Turboprop");
        PathSegment entry = Obj("World/Islands/North/Runway09").GetComponent<Runway>().MainDir.FirstPoint.SegmentsOut[0];
        // The aircraft stands a tenth of the way along the runway's first segment, raised by its
        // pivot height less 0.8 m; the heading of 90 matches runway 09.
        AssertNear(entry.GetPosition(0.1f) + Vector3.up * (Prep("Turboprop").PivotAboveGnd - 0.8f), aircraft.position);
        Assert.Equal(90f, aircraft.eulerAngles.y, 2);
        // The person is placed at the aircraft's person pivot, converted to world space.
        AssertNear(aircraft.TransformPoint(Prep("Turboprop").PivotPersonLocal), Obj("Person").position);

        CargoBay bay = aircraft.GetComponent<CargoBay>();
        // The Packages item loads 10 items, each parented to the bay's pivot.
        Assert.Equal(10, bay.Items.Count);
        Assert.All(bay.Items, p => Assert.Same(bay.Pivot, p.transform.parent));
        Assert.All(bay.Items, p => Assert.Equal(1, p.GetComponent<MatIllumOcc>().LevelOccluded));    // in the dark bay
        Assert.Equal("Desert", Obj("Turboprop/Hull").GetComponent<Renderer>().sharedMaterial.name);

        Assert.Equal(1f, Obj("Managers/Sun").GetComponent<Light>().intensity);   // the afternoon
        Assert.Equal(0.5f, Obj("Turboprop/Inside/Light").GetComponent<Light>().intensity, 3);    // its day light (Interior)
        Assert.Equal(0.0008f, RenderSettings.fogDensity, 6);
        // The Windy preset gives a wind of 6 m/s along both x and z.
        AssertNear(new Vector3(6f, 0f, 6f), aircraft.GetComponent<AircraftPhysics>().WindForce);
        EngineLoop.Frames(5);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void AtTheStandsEnginesOffDoorsOpenAParkedAircraftAndTheVehiclesParked()
    {
        MenuFreeFlight menu = Open();
        Click(FF + "Aircraft/TiltWing", FF + "Params/Aircraft/Usage/Parked", FF + "StartLocs/North", Items + "StandsEngOFF",
              FF + "Vehicles/Truck4x4", FF + "Vehicles/Truck8x8", Items + "Trailer", FF + "Fly");
        Airport north = Obj("World/Islands/North").GetComponent<Airport>();
        Transform turboprop = Obj("Turboprop"), tiltWing = Obj("TiltWing");
        // Both aircraft are parked at the North airport's stands, 50 m apart along local x (-300
        // and -250), at their pivot heights; the turboprop is parked as well as the chosen
        // TiltWing.
        AssertNear(north.transform.TransformPoint(-300f, 0f, 300f) + Vector3.up * Prep("Turboprop").PivotAboveGnd, turboprop.position);
        AssertNear(north.transform.TransformPoint(-250f, 0f, 300f) + Vector3.up * Prep("TiltWing").PivotAboveGnd, tiltWing.position);
        Assert.True(turboprop.GetComponent<AircraftPhysics>().EnginesAllStopped && tiltWing.GetComponent<AircraftPhysics>().EnginesAllStopped);
        Vector3 eulers;
        // The Truck4x4 (item 0) and the Truck8x8 (item 3) must stand where the menu stored their
        // locations.
        foreach (MenuFreeFlight.VehicleItem vehicle in new[] { menu.VehicleItems[0], menu.VehicleItems[3] })     // as the menu parked them
            AssertNear(Stored(vehicle, out eulers), Obj(vehicle.UnlockId).position);
        Assert.NotNull(Scene.Find("PlatformTrailer"));

        Interior.DoorOperation[] doors = turboprop.GetComponent<Interior>().DoorsOperations;
        // Only doors 0 and 2 start opening; after 30 frames door 0 is fully open and the interior
        // is shown.
        Assert.Equal(new[] { Interior.DoorState.Opening, Interior.DoorState.Closed, Interior.DoorState.Opening, Interior.DoorState.Closed,
                             Interior.DoorState.Closed, Interior.DoorState.Closed },
                     Array.ConvertAll(doors, d => d.CrtDoorState));
        EngineLoop.Frames(30);
        Assert.Equal(Interior.DoorState.Open, doors[0].CrtDoorState);
        Assert.True(Obj("Turboprop/Inside").gameObject.activeSelf);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void OnApproachInFlightWithTwoVehiclesInTheBay()
    {
        MenuFreeFlight menu = Open(apc: true);
        // Both vehicles are set inside the aircraft, which starts on approach; the APC needs the
        // unlock that Open(apc: true) writes.
        Click(FF + "StartLocs/North", Items + "Runway1/Approach", FF + "Vehicles/Truck4x4", FF + "Params/Vehicle/Usage/Inside", Items + "Parachute4x4",
              FF + "Vehicles/APC", FF + "Params/Vehicle/Usage/Inside", FF + "Fly");
        Transform aircraft = Obj("Turboprop");
        Vector3 eulers;
        AssertNear(Stored(menu.AircraftItems[0], out eulers), aircraft.position);
        AircraftPhysics physics = aircraft.GetComponent<AircraftPhysics>();
        // The approach preset sets 250 km/h along the nose, converted to m/s, and a throttle of
        // 0.8.
        AssertNear(aircraft.forward * 250f / Useful.ConvMSToKmH, physics.Velocity);      // "250; 0.8"
        Assert.Equal(0.8f, physics.Throttle, 3);

        Vector3 floor = Prep("Turboprop").PivotCargoLocal;
        // For a vehicle inside, the first param holds its offset along the cargo floor; the
        // Truck4x4 gets a negative z, behind the APC's positive one.
        float z4x4 = Useful.TryParseFloat(menu.VehicleItems[0].Params[0].PValue), zAPC = Useful.TryParseFloat(menu.VehicleItems[2].Params[0].PValue);
        Assert.True(z4x4 < 0f && zAPC > 0f);    // the one with a parachute at the back
        AssertNear(aircraft.TransformPoint(floor + Vector3.forward * z4x4), Obj("Truck4x4").position);
        AssertNear(aircraft.TransformPoint(floor + Vector3.forward * zAPC), Obj("APC").position);
        Assert.True(Obj("Truck4x4").GetComponent<CargoItem>().CanBeAirdropped);
        // The APC in the bay is occluded at level 1.
        Assert.Equal(1, Obj("APC").GetComponent<MatIllumOcc>().LevelOccluded);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void TheGamePanelShowsTheFirstControllablesNameAndCamera()
    {
        Open();
        Click(FF + "Fly");
        // One frame after FLY, the menus are hidden and the panel is filled.
        EngineLoop.Frame();
        Assert.False(Scene.Find("UI/Menus").activeSelf);
        Assert.Equal("Turboprop", Obj("UI/Game/SubPanel/Modes/Buttons/ModeOne/Label").GetComponent<UILabel>().text);
        Assert.Equal("Person", Obj("UI/Game/SubPanel/Modes/Buttons/ModeTwo/Label").GetComponent<UILabel>().text);
        Assert.False(Scene.Find("UI/Game/SubPanel/Modes/Buttons/ModeThree").activeSelf);
        Assert.Equal("FORWARD FLOATING", Obj("UI/Game/SubPanel/Camera").GetComponent<UILabel>().text);
        // The follow camera starts on the aircraft's forward pivot, which the panel labels FORWARD
        // FLOATING.
        Assert.Same(Obj("Turboprop/CamForward").GetComponent<CamPivot>(), Useful.UseFollowCams.CrtCamPivot);
        AssertNear(Obj("Turboprop/CamForward").position, Obj("MainCamera").position);
        Assert.Equal(ControlStatus.Active, FreeFlight.CrtControllable.State);
        // The second controllable, the person, has no user input while the aircraft is the current
        // one.
        Assert.Equal(ControlStatus.NoUserInput, FreeFlight.Controllables[1].State);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void PauseStopsTheGameAndResumeGoesOn()
    {
        Open();
        Click(FF + "StartLocs/North", Items + "Runway1/Approach", FF + "Fly");     // in flight
        Controllable pilot = FreeFlight.CrtControllable;
        EngineLoop.Frames(60);
        // 60 frames of play advance the mission timer by about one second.
        float played = Useful.UseMissionsMng.TimerMission;
        Assert.Equal(1f, played, 1);

        Click("UI/Game/SubPanel/Menu");
        Assert.True(Scene.Find("UI/InGameMenu").activeSelf);
        Assert.Equal(ControlStatus.Paused, pilot.State);
        Vector3 pos = pilot.transform.position;
        EngineLoop.Frames(60);
        // While paused, neither the timer nor the aircraft's position changes at all, not even by
        // rounding.
        Assert.Equal(played, Useful.UseMissionsMng.TimerMission);     // time stands while paused
        Assert.Equal(pos, pilot.transform.position);                  // and so does the aircraft

        Click("UI/InGameMenu/Resume");
        Assert.False(Scene.Find("UI/InGameMenu").activeSelf);
        Assert.Equal(ControlStatus.Active, pilot.State);
        EngineLoop.Frames(60);
        Assert.True(Useful.UseMissionsMng.TimerMission > played + 0.9f);
        // At 250 km/h, about 69.4 m/s, one second of flight covers roughly 69 m, well over 50.
        Assert.True((pilot.transform.position - pos).magnitude > 50f);     // flies on at 250 km/h
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void LeaveDestroysTheMissionObjectsAndASecondFlyWorks()
    {
        Open();
        Click(FF + "Aircraft/Turboprop", Items + "Packages", FF + "Vehicles/Truck8x8", Items + "Trailer", FF + "Fly");
        EngineLoop.Frames(2);
        // References are kept before leaving so that their destruction can be checked.
        GameObject[] spawned = { Scene.Find("Turboprop"), Scene.Find("Person"), Scene.Find("Truck8x8"), Scene.Find("PlatformTrailer"),
                                 Useful.UseTempMissionObject };
        Click("UI/Game/SubPanel/Menu", "UI/InGameMenu/Leave");
        // go == null uses Unity's equality, which is true for destroyed objects.
        Assert.All(spawned, go => Assert.True(go == null));
        Assert.Null(Useful.UseCrtMission);
        Assert.True(Scene.Find("UI/Menus/FreeFlight").activeInHierarchy);
        Assert.False(Scene.Find("UI/Game").activeSelf);
        // After leaving, the menu's aircraft takes over the camera.
        Assert.Same(Obj("MenuAircraft/CamForward").GetComponent<CamPivot>(), Useful.UseFollowCams.CrtCamPivot);

        Click(FF + "Aircraft/VTOL", FF + "StartLocs/North", Items + "HighAbove", FF + "Fly");
        EngineLoop.Frames(2);
        Assert.True(Obj("VTOL").position.y > 2000f);
        // The previous mission's turboprop is back in the scene on the ground, while the chosen
        // VTOL starts high above.
        Assert.True(Obj("Turboprop").position.y < 20f);     // parked now
        Assert.Equal("VTOL", Obj("UI/Game/SubPanel/Modes/Buttons/ModeOne/Label").GetComponent<UILabel>().text);
        Assert.Equal(ControlStatus.Active, FreeFlight.CrtControllable.State);
        Assert.Empty(EngineLoop.Errors);
    }

    // ------------------------------------ the placement rules ------------------------------------

    [Fact]
    public void TheCargoBayTakesTheVehiclesThatFitTheOthersGoToTheStands()
    {
        MenuFreeFlight menu = Open();
        Click(FF + "Aircraft/TiltWing", FF + "Vehicles/Flatbed", FF + "Params/Vehicle/Usage/Inside", FF + "Vehicles/Truck4x4", FF + "Params/Vehicle/Usage/Inside");
        // The mission is prepared without FLY, so the stored params can be read directly.
        menu.PrepareFreeFlightMission(FreeFlight);
        Mission.MsObj truck = FreeFlight.MissionObjects.Find(mo => mo.Description == "Truck4x4");
        Mission.MsObj flatbed = FreeFlight.MissionObjects.Find(mo => mo.Description == "Flatbed");
        Assert.True(truck.FindParam(Mission.MsTypeParam.SetInTransport) >= 0);     // 4.5 m in the 6 m bay
        Assert.True(flatbed.FindParam(Mission.MsTypeParam.SetInTransport) < 0);    // 7 m: parked
        // The flatbed that did not fit has its first param turned into an airport location.
        Assert.Equal(FFParamType.LocationAirport, menu.VehicleItems[1].Params[0].PType);
    }

    [Fact]
    public void ParkedVehiclesStandSideBySideTheTrailerBehindItsTruck()
    {
        MenuFreeFlight menu = Open();
        Click(FF + "Vehicles/Truck4x4", FF + "Vehicles/Flatbed", FF + "Vehicles/Truck8x8", Items + "Trailer");
        menu.PrepareFreeFlightMission(FreeFlight);
        Vector3[] pos = new Vector3[3], eulers = new Vector3[3];
        string[] names = { "Truck4x4", "Flatbed", "Truck8x8" };
        for (int i = 0; i < 3; i++)
            FreeFlight.MissionObjects.Find(mo => mo.Description == names[i]).ParseLocation(out pos[i], out eulers[i]);
        // The stand's right side comes from the first truck's Euler angles, and the next two
        // vehicles follow along it.
        Vector3 side = Quaternion.Euler(eulers[0]) * Vector3.right;
        AssertNear(pos[0] + side * 5f, pos[1]);       // 5 m apart, to the right of the stand's heading
        AssertNear(pos[0] + side * 10f, pos[2]);
        Vector3 trailerPos, trailerEulers;
        FreeFlight.MissionObjects.Find(mo => mo.Description == "PlatformTrailer").ParseLocation(out trailerPos, out trailerEulers);
        // The trailer is stored 20 m behind the Truck8x8 along its forward axis, with the same
        // angles.
        AssertNear(pos[2] - Quaternion.Euler(eulers[2]) * Vector3.forward * 20f, trailerPos);
        AssertNear(eulers[2], trailerEulers);
    }
}
