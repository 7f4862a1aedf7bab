/*
 * Drives the running game through text command lines ("click", "frames", "axis", "press", "drag",
 * "slide") passed to Host.Do, then checks the person's state, position, button labels and the
 * objects it acts on. Most tests begin with InPerson, which builds the scene, starts free flight
 * after any given menu clicks, and switches from the aircraft to the person. Place, Facing and
 * OnFloor then move the person and run 30 frames, so the selected item and its labels have updated
 * before Label reads them. Most tests end by requiring EngineLoop.Errors to be empty. The last
 * test calls PersonInteraction's area and item code directly and does not need the person.
 */
using System.IO;
using UnityEngine;
using Xunit;

// The person: switched to from the aircraft and from a vehicle, walking, riding the aircraft's floor, the parachute, the
// aircraft's items, the vehicles' and packages', the VTOL demo, the inside attenuation; then the rules they rest on.
public class PersonTests
{
    /// <summary>
    /// Widget paths under the "UI" object. Label drops the first three characters ("UI/") before
    /// searching under that object, so every path passed to it must begin with "UI/".
    /// </summary>
    const string Ui = "UI/Game/Person/Controls/", Button1 = Ui + "Interaction/Button1", Button2 = Ui + "Interaction/Button2", Slider = Ui + "Interaction/Slider";

    /// <summary>
    /// Sends all lines through one shared writer and checks it only after the last line has run. If
    /// any line writes text, such as an error, the test fails. Empty output counts as success.
    /// </summary>
    static void Do(params string[] lines)
    {
        StringWriter output = new StringWriter();
        foreach (string line in lines)
            Host.Do(line, output);
        Assert.Equal("", output.ToString());
    }

    // free flight started (the menu's clicks given first), then the person switched to from the aircraft
    static PersonUserInput InPerson(params string[] menu)
    {
        // Builds the scene before the first command, so each test starts from the same fresh
        // state.
        Scene.Build();
        // Two frames run before the tab click, the same start StartTests uses for the main menu.
        Do("frames 2", "click UI/Menus/Tabs/FreeFlight");
        // The caller's clicks run while the free-flight menu is open and before Fly, so they
        // change that flight's parameters. An empty list adds nothing.
        Do(menu);
        // After Fly, 60 frames run before the switch to the person, then 30 more before the
        // "Person" object is looked up.
        Do("click UI/Menus/FreeFlight/Fly", "frames 60", "click UI/Game/Aircraft/Common/InPerson", "frames 30");
        return GameObject.Find("Person").GetComponent<PersonUserInput>();
    }

    // the person placed at pos (on what is below), heading to the look point at its eyes' height
    static void Place(PersonUserInput person, Vector3 pos, Vector3 look)
    {
        // A bare transform that only carries the pose handed to ResetPos.
        Transform loc = new GameObject("Loc").transform;
        loc.position = pos;
        // The rotation points from pos to look. Facing passes a look point at pos's own height, so
        // the heading stays level.
        loc.rotation = Quaternion.LookRotation(look - pos);
        person.GetComponent<PersonPhysics>().ResetPos(loc);
        // Thirty frames let the body land and the interaction target update before the caller
        // reads labels.
        Do("frames 30");
    }

    // in front of an item: dist away along -towards (world), standing on the ground or a floor at height
    static void Facing(PersonUserInput person, Transform item, Vector3 towards, float dist, float height)
    {
        Vector3 target = item.position;
        // Stands dist short of the item, measured along towards. Example: item at (10, 0, 0),
        // towards = (1, 0, 0), dist 4 gives (6, y, 0), facing +x toward the item.
        Vector3 pos = target - towards.normalized * dist;
        // The body's center sits one HumanRadius above the given floor height. The ramp test
        // checks for the same offset once the person stands on the floor.
        pos.y = height + PersonPhysics.HumanRadius;
        // The look point uses the item's x and z at the person's own height, so the view is not
        // tilted.
        Place(person, pos, new Vector3(target.x, pos.y, target.z));
    }

    [Fact]
    public void SwitchToThePersonFromTheAircraftAndAVehicle()
    {
        // The truck is placed parked, so it stands outside beside the aircraft.
        PersonUserInput person = InPerson("click UI/Menus/FreeFlight/Vehicles/Truck4x4", "click UI/Menus/FreeFlight/Params/Vehicle/Usage/Parked");
        Assert.Equal(ControlStatus.Active, person.State);
        Assert.True(Useful.UseFollowCams.IsCrtPivotPerson);
        VehiclePhysics truck = GameObject.Find("Truck4x4").GetComponent<VehiclePhysics>();

        // pos = truck − right × 4 puts the person 4 m off the truck's left side, facing it.
        Facing(person, truck.transform, truck.transform.right, 4f, truck.transform.position.y);
        Do("click " + Button1, "frames 10");                            // DRIVE
        // While driving, the person stays in the scene but receives no input.
        Assert.Equal(ControlStatus.NoUserInput, person.State);
        Assert.Equal(ControlStatus.Active, truck.GetComponent<VehicleUserInput>().State);

        // A box collider on the structures layer is placed at each of the truck's two exit points.
        // The next request to leave must then be refused, so the person stays NoUserInput.
        var walls = new GameObject[2];                                  // both exits blocked: refused
        for (int i = 0; i < 2; i++)
        {
            walls[i] = Scene.Obj("Wall", null, truck.transform.Find(i == 0 ? "ExitLeft" : "ExitRight").position);
            walls[i].layer = Useful.StructuresLayer;
            walls[i].Add<BoxCollider>();
            walls[i].SetActive(true);
        }
        Do("click UI/Game/Vehicle/Controls/InPerson", "frames 10");
        Assert.Equal(ControlStatus.NoUserInput, person.State);

        // DestroyImmediate removes the left wall's collider before the next click runs.
        Object.DestroyImmediate(walls[0]);                              // the left one free
        Transform exit = truck.transform.Find("ExitLeft");
        Do("click UI/Game/Vehicle/Controls/InPerson", "frames 10");
        Assert.Equal(ControlStatus.Active, person.State);
        // The person is put back within 0.5 m of the free ExitLeft point.
        Assert.True((person.transform.position - exit.position).magnitude < 0.5f);
        Facing(person, truck.transform, truck.transform.right, 4f, truck.transform.position.y);     // the view the person's, not on the rabbit
        // xUnit's precision argument rounds both values to that many decimals, so the two yaws
        // must agree to one decimal place.
        Assert.Equal(person.transform.eulerAngles.y, Useful.UseFollowCams.transform.eulerAngles.y, 1);
        Assert.Equal("DRIVE", Label(Button1));
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void RefusedWhereTheVehicleCantBeLeft()
    {
        PersonUserInput person = InPerson("click UI/Menus/FreeFlight/Vehicles/Truck4x4", "click UI/Menus/FreeFlight/Params/Vehicle/Usage/Parked");
        VehiclePhysics truck = GameObject.Find("Truck4x4").GetComponent<VehiclePhysics>();
        Facing(person, truck.transform, truck.transform.right, 4f, truck.transform.position.y);
        Do("click " + Button1, "frames 10");
        // Two metres per second along the truck's forward is enough to have the request refused.
        truck.GetComponent<Rigidbody>().velocity = truck.transform.forward * 2f;     // rolling slowly: the button is on
        Do("click UI/Game/Vehicle/Controls/InPerson", "frames 2");
        Assert.Equal(ControlStatus.NoUserInput, person.State);
        Assert.Equal("CAN'T LEAVE THE VEHICLE HERE", Label("UI/Game/Warnings"));
    }

    [Fact]
    public void WalkStrafeTurnAndJump()
    {
        PersonUserInput person = InPerson();
        Vector3 start = person.transform.position;
        Do("axis Pitch 1", "frames 60", "axis Pitch 0", "frames 5");
        // The person starts facing east (yaw 90), so walking forward raises x.
        Assert.True(person.transform.position.x - start.x > 4f);        // heading east
        Do("axis Roll -1", "frames 60", "axis Roll 0", "frames 5");
        // Strafing left from an eastward heading moves toward +z.
        Assert.True(person.transform.position.z - start.z > 3f);        // strafed left: north (the aircraft is south)
        Do("press " + Ui + "Rotate", "drag " + Ui + "Rotate 30 0", "frames 10", "release " + Ui + "Rotate", "frames 2");
        // Precision 0 rounds to whole degrees. The start yaw of 90 plus the 85 from a half drag
        // gives 175.
        Assert.Equal(175f, person.transform.eulerAngles.y, 0);          // half the stick: 85 degrees right
        float ground = person.transform.position.y;
        Do("click " + Ui + "Jump", "frames 20");
        // Twenty frames after the jump, the body must be more than 1 m above its standing height.
        Assert.True(person.transform.position.y - ground > 1f);
        Do("frames 60");
        // Sixty frames later it is back at the standing height, rounded to one decimal place.
        Assert.Equal(ground, person.transform.position.y, 1);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void WalkUpTheRampAndRideTheFloorWhileItTaxis()
    {
        PersonUserInput person = InPerson();
        GameObject aircraft = GameObject.Find("Turboprop");
        Transform foot = aircraft.transform.Find("ProxyFloor/Step19");
        // Starts 2 m behind the ramp's Step19 point (along the aircraft's −forward) and 1 m up,
        // facing the aircraft's center, so walking forward climbs the ramp.
        Place(person, foot.position - aircraft.transform.forward * 2f + Vector3.up, aircraft.transform.position);
        Do("axis Pitch 1", "frames 180", "axis Pitch 0", "frames 10");
        PersonPhysics phys = person.GetComponent<PersonPhysics>();
        // Checks are done in the aircraft's local space, so they hold whatever the aircraft's
        // world pose.
        Vector3 local = aircraft.transform.InverseTransformPoint(person.transform.position);
        Assert.True(phys.IsOnProxyCollider && local.z > -6f, local + " " + phys.IsOnProxyCollider);     // on the floor, inside
        // The local height must be within 0.1 m of ProxyFloor's height plus HumanRadius, the
        // resting height on the floor.
        Assert.True(Mathf.Abs(aircraft.transform.Find("ProxyFloor").localPosition.y + PersonPhysics.HumanRadius - local.y) < 0.1f, local.ToString());

        Vector3 onFloor = aircraft.transform.InverseTransformPoint(person.transform.position);
        AircraftPhysics physics = aircraft.GetComponent<AircraftPhysics>();
        // The same inputs are given before each of the 300 frames, because the loop drives the
        // aircraft directly rather than through a command line.
        for (int i = 0; i < 300; i++)
        {
            physics.ReceiveInputs(0f, 0f, 0f, 0.4f, 0f);
            EngineLoop.Frame();
        }
        Assert.True(physics.Velo > 3f);
        // The aircraft is moving (Velo > 3), yet the person's local position changed by less than
        // 0.5 m, so the floor carries the person along.
        Assert.True((aircraft.transform.InverseTransformPoint(person.transform.position) - onFloor).magnitude < 0.5f);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void JumpFromHighOpenTheParachuteSteerLandAndWalk()
    {
        PersonUserInput person = InPerson();
        // The spot is 300 m above the start point, offset 50 m on both x and z.
        Vector3 high = person.transform.position + new Vector3(50f, 300f, 50f);
        Place(person, high, high + Vector3.right);
        Do("frames 60");
        Rigidbody body = person.GetComponent<Rigidbody>();
        // After 60 frames of falling, the vertical speed must be below −10.
        Assert.True(body.velocity.y < -10f);
        Do("click " + Ui + "Parachute", "frames 120");
        Assert.True(person.InParachuteMode && person.Parachute.CrtState == Parachute.ParachuteState.Deployed);
        Assert.True(body.velocity.y > -6f);                             // slowed down
        Vector3 before = person.transform.position;
        Do("axis Pitch 1", "press " + Ui + "Rotate", "drag " + Ui + "Rotate 30 0", "frames 120", "release " + Ui + "Rotate");
        Assert.True((person.transform.position - before).x > 3f && person.transform.eulerAngles.y > 100f);  // glides ahead, turned
        Do("axis Pitch 0");
        // Waits at most 80 × 60 = 4800 frames and stops as soon as the parachute mode ends. The
        // assertion after the loop fails if the person has not landed within that bound.
        for (int i = 0; i < 80 && person.InParachuteMode; i++)
            Do("frames 60");
        Assert.False(person.InParachuteMode);
        // After landing, the parachute goes back to Packed.
        Assert.Equal(Parachute.ParachuteState.Packed, person.Parachute.CrtState);
        Vector3 landed = person.transform.position;
        Do("axis Pitch 1", "frames 60", "axis Pitch 0");
        // Walking still works after landing: 60 frames of forward input must cover more than 4 m.
        Assert.True((person.transform.position - landed).magnitude > 4f);
        Assert.Empty(EngineLoop.Errors);
    }

    static string Label(string widget)     // its label's text
    {
        // Example: Button1's path becomes "Game/Person/Controls/Interaction/Button1/Label",
        // searched under the "UI" object.
        return GameObject.Find("UI").transform.Find(widget.Substring(3) + "/Label").GetComponent<UILabel>().text;
    }

    // on the aircraft's floor at its local (x, z), facing its local direction
    static void OnFloor(PersonUserInput person, GameObject aircraft, float x, float z, Vector3 dir)
    {
        Transform t = aircraft.transform;
        // x and z are in the aircraft's local space. The height is the floor's local y plus
        // HumanRadius plus 0.05 m, so the person starts just above its resting height and settles
        // onto the floor.
        Vector3 pos = t.TransformPoint(new Vector3(x, t.Find("ProxyFloor").localPosition.y + PersonPhysics.HumanRadius + 0.05f, z));
        // dir is a local direction, and TransformDirection turns it into the world direction the
        // person faces.
        Place(person, pos, pos + t.TransformDirection(dir));
    }

    [Fact]
    public void SitInASeatResumePilotingFromItAndFromTheFlightPanel()
    {
        PersonUserInput person = InPerson();
        GameObject aircraft = GameObject.Find("Turboprop");
        // Only the seat's local z is used for the first spot. The second spot uses both its x and
        // z.
        Vector3 seat = aircraft.transform.Find("CaptainSeat").localPosition;
        OnFloor(person, aircraft, 0.9f, seat.z, -Vector3.right);          // the copilot's seat nearer than the captain's, listed first
        Assert.Equal("COPILOT SEAT", aircraft.GetComponent<PersonAircraftInteract>().SelectedItemTitle);
        // Stands 1.2 m behind the captain's seat, facing forward, so that seat becomes the
        // selected item.
        OnFloor(person, aircraft, seat.x, seat.z - 1.2f, Vector3.forward);
        Assert.Equal("SEATED", Label(Button1));
        Vector3 parked = aircraft.transform.position;
        // Stays seated for 600 frames so any push from the person's body would show as aircraft
        // motion.
        Do("click " + Button1, "frames 600");
        Assert.True((aircraft.transform.position - parked).magnitude < 0.1f);     // not pushed by the idle person
        Assert.True(person.InSpecialView);                              // the seated view
        // While seated, the follow camera's current pivot is a child of the CaptainSeat transform.
        Assert.Equal(aircraft.transform.Find("CaptainSeat"), Useful.UseFollowCams.CrtCamPivot.transform.parent);
        // Clicking Button1 again leaves the seat. Button2 then offers to take the controls.
        Do("click " + Button1, "frames 5");
        Assert.False(person.InSpecialView);
        Assert.Equal("PILOT", Label(Button2));
        Do("click " + Button2, "frames 5");
        Assert.Equal(ControlStatus.NoUserInput, person.State);
        Assert.Equal(ControlStatus.Active, aircraft.GetComponent<AircraftUserInput>().State);

        // Returning to the person puts it back near the aircraft. It is then placed at the center
        // line, 0.5 m behind the seat, where Button1 reads "PILOT".
        Do("click UI/Game/Aircraft/Common/InPerson", "frames 30");      // back, at the flight panel
        OnFloor(person, aircraft, 0f, seat.z - 0.5f, Vector3.forward);
        Assert.Equal("PILOT", Label(Button1));
        Do("click " + Button1, "frames 5");
        Assert.Equal(ControlStatus.Active, aircraft.GetComponent<AircraftUserInput>().State);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void OpenCloseRampFlatAndEjectDoors()
    {
        PersonUserInput person = InPerson();
        GameObject aircraft = GameObject.Find("Turboprop");
        Interior interior = aircraft.GetComponent<Interior>();
        Transform t = aircraft.transform;
        // Height 12 is the outside ground height used throughout these tests. pos = door − right ×
        // 4 puts the person 4 m off the left side.
        Facing(person, t.Find("PilotDoor"), t.right, 4f, 12f);          // outside, on the ground
        Assert.Equal("OPENED", Label(Button1));
        // Two hundred frames give the door time to finish moving before its state is read.
        Do("click " + Button1, "frames 200");
        // DoorsOperations is indexed as these tests expect: 0 the pilot door, 1 the side door, 2
        // and 3 the two operated from the ramp spot.
        Assert.Equal(Interior.DoorState.Open, interior.DoorsOperations[0].CrtDoorState);
        Do("click " + Button1, "frames 200");
        Assert.Equal(Interior.DoorState.Closed, interior.DoorsOperations[0].CrtDoorState);

        Facing(person, t.Find("SideDoor"), t.right, 4f, 12f);
        Assert.Equal("EJECTED", Label(Button2));
        Do("click " + Button2, "frames 5");
        // Ejecting is instant. Five frames are enough for the state to become Removed.
        Assert.Equal(Interior.DoorState.Removed, interior.DoorsOperations[1].CrtDoorState);

        // Local (0, −3), facing back, is where both the ramp and flat buttons are offered.
        OnFloor(person, aircraft, 0f, -3f, Vector3.back);              // inside, at the ramp
        Assert.Equal("RAMP", Label(Button1));
        Assert.Equal("FLAT", Label(Button2));
        Do("click " + Button1, "frames 200", "click " + Button2, "frames 200");
        Assert.Equal(Interior.DoorState.Open, interior.DoorsOperations[2].CrtDoorState);
        Assert.Equal(Interior.DoorState.Open, interior.DoorsOperations[3].CrtDoorState);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void StartAnEngineSetItsBladesAndTheFlapsWithTheSlider()
    {
        PersonUserInput person = InPerson();
        GameObject aircraft = GameObject.Find("Turboprop");
        AircraftPhysics physics = aircraft.GetComponent<AircraftPhysics>();
        AircraftPhysics.EnginePropFan engine = physics.Engines[0];
        // pos = engine − (−forward) × 5 = engine + forward × 5, which puts the person 5 m ahead of
        // the engine, facing back toward it.
        Facing(person, engine.Trans, -aircraft.transform.forward, 5f, 12f);     // ahead of the engine
        Assert.Equal("STARTED", Label(Button1));
        Assert.Equal("BLADES PITCH", Label(Slider));
        if (!engine.IsStopped)
            Do("click " + Button1, "frames 300");                       // stopped first: the blades turn only then
        Do("slide " + Slider + " 0.5", "frames 60");
        // A slider value of 0.5 gives half of BladeAngleReverse, checked to one decimal place.
        Assert.Equal(0.5f * physics.BladeAngleReverse, engine.BladesAngle, 1);
        // The second click starts the engine again after the blades were set.
        Do("click " + Button1, "frames 300");
        Assert.False(engine.IsStopped);

        Transform wing = aircraft.transform.Find("Wing");
        // A point on the Wing transform, local (4, 0, −1), is used as the flaps' spot.
        Vector3 flaps = wing.TransformPoint(new Vector3(4f, 0f, -1f));
        // Stands 5 m behind that spot at height 12.2 and looks at it at the same height.
        Place(person, new Vector3(flaps.x, 12.2f, flaps.z) - aircraft.transform.forward * 5f, new Vector3(flaps.x, 12.2f, flaps.z));
        Assert.Equal("FLAPS POSITION", Label(Slider));
        Do("slide " + Slider + " 1", "frames 60");
        // A slider value of 1 selects the full-flaps index.
        Assert.Equal(physics.IdxFlapsFull, physics.FlapsIndex);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void TiltTheWingsOfTheTiltWing()
    {
        PersonUserInput person = InPerson("click UI/Menus/FreeFlight/Aircraft/TiltWing");
        GameObject aircraft = GameObject.Find("TiltWing");
        TiltWingPhysics physics = aircraft.GetComponent<TiltWingPhysics>();
        Vector3 tip = aircraft.transform.Find("Wing").TransformPoint(new Vector3(6.25f, 0f, 0.5f));
        Place(person, new Vector3(tip.x, 12.2f, tip.z) - aircraft.transform.forward * 5f, new Vector3(tip.x, 12.2f, tip.z));
        Assert.Equal("WINGS ANGLE", Label(Slider));
        float before = physics.NormalizedTgtThrustAng;
        // Slides to the end opposite the current target, so the value must change whatever it
        // starts at. Example: before = 0.8 gives "0".
        Do("slide " + Slider + " " + (before > 0.5f ? "0" : "1"), "frames 60");
        Assert.NotEqual(before, physics.NormalizedTgtThrustAng);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void AVehicleInTheBayDrivenOutOnlyWithTheRampOpen()
    {
        PersonUserInput person = InPerson("click UI/Menus/FreeFlight/Vehicles/Truck4x4", "click UI/Menus/FreeFlight/Params/Vehicle/Usage/Inside");
        GameObject aircraft = GameObject.Find("Turboprop");
        VehiclePhysics truck = GameObject.Find("Truck4x4").GetComponent<VehiclePhysics>();
        Vector3 inBay = aircraft.transform.InverseTransformPoint(truck.transform.position);
        // Stands 4.5 m ahead of the truck along the aircraft's local z, facing back toward it.
        OnFloor(person, aircraft, 0f, inBay.z + 4.5f, Vector3.back);
        Assert.Equal("DRIVE", Label(Button1));
        Do("click " + Button1, "frames 10");
        // The expected state follows CanExitCargoBay, so the test holds whether or not the bay can
        // be left at start.
        Assert.Equal(truck.CanExitCargoBay ? ControlStatus.Active : ControlStatus.NoUserInput, truck.GetComponent<VehicleUserInput>().State);
        if (!truck.CanExitCargoBay)                                     // the ramp closed: can't leave the bay
            Assert.Equal("CAN'T EXIT THE CARGO BAY", Label("UI/Game/Warnings"));
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void TheVTOLDemoSlidersMoveItsParts()
    {
        PersonUserInput person = InPerson();
        VTOLDemo demo = GameObject.Find("VTOLDemo").GetComponent<VTOLDemo>();
        Transform wings = demo.transform.Find("Wings"), left = wings.Find("BladesL"), right = wings.Find("BladesR");
        // Stands 1.3 m below and 5 m back (world −z) from the wings' local point (−2.5, 0, 0),
        // looking toward local (−2.5, 0, 5) at the same drop.
        Place(person, wings.TransformPoint(new Vector3(-2.5f, 0f, 0f)) + new Vector3(0f, -1.3f, -5f), wings.TransformPoint(new Vector3(-2.5f, 0f, 5f)) + Vector3.down * 1.3f);
        Assert.Equal("WINGS ANGLE", Label(Slider));
        Do("slide " + Slider + " 0.5", "frames 2");
        // Unity reports Euler angles in the range [0, 360), so 315 is the same pitch as −45.
        Assert.Equal(315f, wings.localEulerAngles.x, 0);
        // The person moves in front of each blade set in turn, and the slider acts on whatever is
        // selected there.
        Place(person, new Vector3(left.position.x, 12.2f, left.position.z - 5f), new Vector3(left.position.x, 12.2f, left.position.z));
        Do("slide " + Slider + " 0", "frames 2");
        // Slider 0 gives the blades' minimum length, read from the Blades' local z scale to two
        // decimals.
        Assert.Equal(demo.BladesMinLength, left.Find("Blades").localScale.z, 2);
        Place(person, new Vector3(right.position.x, 12.2f, right.position.z - 5f), new Vector3(right.position.x, 12.2f, right.position.z));
        Do("slide " + Slider + " 1", "frames 2");
        Assert.Equal(demo.BladesMaxPitch, right.Find("Blades").localEulerAngles.z, 0);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void TheInsideAttenuationFollowsThePersonInside()
    {
        PersonUserInput person = InPerson();
        GameObject aircraft = GameObject.Find("Turboprop");
        CommonSFXManager sfx = Useful.UseSFXManager;
        OnFloor(person, aircraft, 0f, 0f, Vector3.forward);
        Do("frames 60");
        // Reads the mixer's exposed "LowPassFreq" parameter.
        sfx.InsideAttenuationMixer.GetFloat("LowPassFreq", out float inside);
        // 22000 is the value read outside (see the last check). The cabin value lies between that
        // and InsideLowPassFreq.
        Assert.True(inside < 22000f && inside > sfx.InsideLowPassFreq); // in the cabin: between outside's and the cockpit's
        // Local z 5 is in the cockpit, where the value equals InsideLowPassFreq exactly.
        OnFloor(person, aircraft, 0f, 5f, Vector3.forward);
        Do("frames 60");
        sfx.InsideAttenuationMixer.GetFloat("LowPassFreq", out float cockpit);
        Assert.Equal(sfx.InsideLowPassFreq, cockpit);                   // in the cockpit
        // Stands 8 m to the aircraft's right, outside. The 120 frames give the value time to
        // settle back.
        Place(person, aircraft.transform.position + aircraft.transform.right * 8f, aircraft.transform.position);
        Do("frames 120");
        sfx.InsideAttenuationMixer.GetFloat("LowPassFreq", out float outside);
        Assert.Equal(22000f, outside);                                  // out again
        Assert.Empty(EngineLoop.Errors);
    }

    // areas: a turned box; an item's params, category and area; its spheres hit by a ray from the right area, ahead, near
    [Fact]
    public void AreasAndItemsSelectedByRay()
    {
        Scene.Build();
        // Turned 90° about y, the box's local z lies along world +x and its local x along world
        // −z.
        Transform box = Scene.Obj("Box", null, Vector3.zero, new Vector3(0f, 90f, 0f)).transform;
        var area = new PersonInteraction.Area { CenterTrans = box, Extents = new Vector3(1f, 1f, 3f) };
        // World (2.5, 0, 0) is local z 2.5, within the 3 extent. World (0, 0, 2.5) is local x
        // −2.5, beyond the 1 extent, so it is outside.
        Assert.True(area.CheckInside(new Vector3(2.5f, 0f, 0f)));       // its z along the world's x
        Assert.False(area.CheckInside(new Vector3(0f, 0f, 2.5f)));
        // An Area with no CenterTrans reports even the origin as outside.
        Assert.False(new PersonInteraction.Area().CheckInside(Vector3.zero));

        var item = new PersonInteraction.InteractiveItem { Params = "CARGO_RAMP:2:3", ItemType = PersonInteraction.TypeItem.CargoRamp,
                                                           Container = box, Spheres = new[] { new Vector4(0f, 0f, 2f, 0.5f) } };
        // Init splits Params at ':'. The name, with underscores turned to spaces, replaces Params,
        // the numbers go to Values, and CargoRamp is given the Door category.
        item.Init();
        Assert.Equal("CARGO RAMP", item.Params);
        Assert.Equal(new[] { 2, 3 }, item.Values);
        Assert.Equal(PersonInteraction.CategoryItem.Door, item.ItemCateg);
        Vector3 from = new Vector3(-3f, 0f, 0f);
        PersonInteraction.TypeArea inside = PersonInteraction.TypeArea.Inside | PersonInteraction.TypeArea.OutOfCockpit;
        // The sphere at local (0, 0, 2) sits at world (2, 0, 0) after the turn. From (−3, 0, 0)
        // along +x, the result is 5: the distance to the sphere's center, not to its surface at
        // 4.5.
        Assert.Equal(5f, item.CheckRay(from, Vector3.right, inside, 100f), 3);
        // Same ray, but from the InCockpit area, so the item is not offered.
        Assert.Equal(-1f, item.CheckRay(from, Vector3.right, PersonInteraction.TypeArea.Inside | PersonInteraction.TypeArea.InCockpit, 100f));
        Assert.Equal(-1f, item.CheckRay(from, -Vector3.right, inside, 100f));                     // behind
        // Raised 0.6 m, the ray passes outside the 0.5 m radius.
        Assert.Equal(-1f, item.CheckRay(from + Vector3.up * 0.6f, Vector3.right, inside, 100f)); // beside
        // A reach of 4 is shorter than the 5 m to the sphere, so the item is not found.
        Assert.Equal(-1f, item.CheckRay(from, Vector3.right, inside, 4f));                      // beyond the reach
    }
}
