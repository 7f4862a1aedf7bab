/*
 * Drives free-flight missions of a cargo aircraft through host actions on the game panel, then
 * checks doors, the cargo bay, airdrops, parachutes and bay-to-bay transfer by reading back scene
 * objects and components. Fly rebuilds the scene, clicks through the menu and stores the spawned
 * aircraft in the static aircraft field. Door, State, OverTheIsland and Behind all read that
 * field, so they only make sense after a Fly in the same test. Do runs host actions one at a time
 * and fails on any text the host writes back. The facts after the rules marker call the door, bay
 * and parachute methods directly instead of going through the panel.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// Doors, the cargo bay and what it carries, in a free-flight mission started from the menu (FLY), used from the game
// panel as a user would: the doors from the misc buttons, packages and a vehicle loaded, the airdrop, a vehicle dropped
// with its parachute then driven, the cargo transfer to a truck; then the rules they rest on.
public class CargoTests
{
    /// <summary>
    /// FF ends with a slash, so menu item names are appended directly, as in FF + "Fly".
    /// </summary>
    const string FF = "UI/Menus/FreeFlight/", Warning = "UI/Game/Warnings/Label", Common = "UI/Game/Aircraft/Common";
    /// <summary>
    /// Both prefixes build on Common, so Misc + "Misc5" resolves to
    /// UI/Game/Aircraft/Common/Misc/Items/Panel/Misc5.
    /// </summary>
    const string Misc = Common + "/Misc/Items/Panel/", Cargo = Common + "/MultiDrawer/Cargo/";
    /// <summary>
    /// Clicked together with StartLocs/North to start the mission in flight; a Fly without these
    /// stays on the runway, where airdrops are refused.
    /// </summary>
    const string Approach = "Params/Items/Runway2/ApproachBack";
    /// <summary>
    /// Indexes into Interior.DoorsOperations, used by Door and State; Misc5 is the panel button
    /// that toggles Flat.
    /// </summary>
    const int Pilot = 0, Side = 1, Ramp = 2, Flat = 3, Hook = 4;

    /// <summary>
    /// Each Fly overwrites this field, so in tests that fly twice the helpers act on the latest
    /// mission's aircraft.
    /// </summary>
    static GameObject aircraft;

    static CargoBay Fly(params string[] menuClicks)
    {
        Scene.Build();
        EngineLoop.Frames(2);
        // The Turboprop is picked before the caller's clicks run, so a menuClicks entry such as
        // Aircraft/TiltWing can still choose another aircraft.
        Do("click UI/Menus/Tabs/FreeFlight", "click " + FF + "Aircraft/Turboprop");
        foreach (string path in menuClicks)
            Do("click " + FF + path);
        // The two frames after Fly let the mission spawn the aircraft before Scene.Find looks for
        // it.
        Do("click " + FF + "Fly", "frames 2");
        aircraft = Scene.Find("Turboprop");
        return aircraft.GetComponent<CargoBay>();
    }

    static void Do(params string[] actions)
    {
        foreach (string action in actions)
        {
            // Each action gets its own writer, so output is attributed to the action that produced
            // it.
            StringWriter output = new StringWriter();
            Host.Do(action, output);
            // Any text the host writes fails the test at that action, and the actions after it are
            // not run.
            Assert.Equal("", output.ToString());
        }
    }

    /// <summary>
    /// The Interior is looked up on every call, so after a second Fly this reads the new aircraft's
    /// doors.
    /// </summary>
    static Interior.DoorOperation Door(int idx) { return aircraft.GetComponent<Interior>().DoorsOperations[idx]; }
    static Interior.DoorState State(int idx) { return Door(idx).CrtDoorState; }
    static string Text(string path) { return Scene.Find(path).GetComponent<UILabel>().text; }
    /// <summary>
    /// Reads the enabled flag of the Light child's sprite; the misc-button test samples it frame by
    /// frame to catch flicker.
    /// </summary>
    static bool Lit(string path) { return Scene.Find(path + "/Light").GetComponent<UISprite>().enabled; }

    // the aircraft brought low over the north island, flying on
    static void OverTheIsland(float height)
    {
        // Only the position is changed, so the aircraft keeps its speed; OverTheIsland(80) puts it
        // at y 92, and the later asserts expect landed loads near y 12.
        aircraft.transform.position = new Vector3(-1500f, 12f + height, 1500f);
        EngineLoop.Frames(1);
    }

    [Fact]
    public void DoorsFromTheMiscButtons()
    {
        Fly();
        // The misc drawer is opened and given 30 frames before any of its buttons are clicked.
        Do("click " + Common + "/Misc/Arrow", "frames 30");
        AircraftPhysics physics = aircraft.GetComponent<AircraftPhysics>();
        Animation anim = aircraft.GetComponent<Animation>();
        // At mission start, with every door closed, the interior object is inactive.
        Assert.False(aircraft.transform.Find("Inside").gameObject.activeSelf);

        Do("click " + Misc + "Misc5", "frames 2");                          // the flat opens: its clip, its sound, the interior
        Assert.Equal(Interior.DoorState.Opening, State(Flat));
        Assert.True(anim.IsPlaying("CargoFlat") && Door(Flat).CrtAudioSource.isPlaying);
        Assert.True(aircraft.transform.Find("Inside").gameObject.activeSelf);
        bool on = false, off = false;
        // Thirty single frames are sampled, and at least one lit and one unlit frame must be seen.
        for (int i = 0; i < 30; i++)                                         // the button flickers while it moves
        {
            EngineLoop.Frame();
            on |= Lit(Misc + "Misc5");
            off |= !Lit(Misc + "Misc5");
        }
        Assert.True(on && off);
        Do("frames 120");
        Assert.Equal(Interior.DoorState.Open, State(Flat));
        // The open flat adds a drag factor of 0.02, compared to 4 decimals; once it is closed
        // again the factor returns to 0.
        Assert.Equal(0.02f, physics.AdditionalDragFactor, 4);

        Do("click " + Misc + "Misc5", "frames 150");                        // closed: no drag, the interior hidden
        Assert.Equal(Interior.DoorState.Closed, State(Flat));
        Assert.Equal(0f, physics.AdditionalDragFactor, 4);

        // The ramp is opened first; clicking the hook then starts the ramp closing while the hook
        // waits in ToOpen.
        Do("click " + Misc + "Misc4", "frames 150", "click " + Misc + "Misc6", "frames 2");    // the hook waits for the ramp
        Assert.Equal(Interior.DoorState.ToOpen, State(Hook));
        Assert.Equal(Interior.DoorState.Closing, State(Ramp));
        Do("frames 150");
        Assert.Equal(Interior.DoorState.Closed, State(Ramp));
        // Either state passes, because the exact frame at which the hook starts moving after the
        // ramp closes is not pinned.
        Assert.True(State(Hook) == Interior.DoorState.Opening || State(Hook) == Interior.DoorState.Open);

        // RemoveEject is called directly rather than from the panel and returns true when the door
        // is ejected.
        Assert.True(Door(Side).RemoveEject());                               // the side door ejected, its proxy wall gone
        Assert.Equal(Interior.DoorState.Removed, State(Side));
        Assert.False(aircraft.transform.Find("Proxy/SideWall").gameObject.activeSelf);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void DoorsAboveTheirSpeedLimit()
    {
        // Starting on approach makes the aircraft fast enough for the pilot door's speed limit to
        // refuse it.
        Fly("StartLocs/North", Approach);
        Do("click " + Common + "/Misc/Arrow", "frames 30", "click " + Misc + "Misc2", "frames 2");
        Assert.Equal(Interior.DoorState.Closed, State(Pilot));              // refused
        Assert.Equal("TOO FAST FOR THE DOOR", Text(Warning));
        // ForceSetOpen skips the speed check; within 60 frames the open door is already closing or
        // closed again.
        Door(Pilot).ForceSetOpen();
        Do("frames 60");                                                     // an open one closes
        Assert.True(State(Pilot) == Interior.DoorState.Closing || State(Pilot) == Interior.DoorState.Closed);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void PackagesAndAVehicleLoadedAtMissionStart()
    {
        CargoBay bay = Fly("Params/Items/Packages", "StartLocs/North", Approach);
        // The Packages option loads ten items, each parented to the aircraft's CargoPivot.
        Assert.Equal(10, bay.Items.Count);
        Transform pivot = aircraft.transform.Find("Proxy/CargoPivot");
        Assert.True(bay.Pivot == pivot && bay.Items.TrueForAll(item => item.transform.parent == pivot));

        // The second Fly replaces the first mission; Usage/Inside starts the truck inside the bay
        // as its first item.
        bay = Fly("Vehicles/Truck4x4", "Params/Vehicle/Usage/Inside", "StartLocs/North", Approach);
        VehiclePhysics truck = Scene.Find("Truck4x4").GetComponent<VehiclePhysics>();
        Do("frames 2");
        Assert.Equal(PhysSystem.MobilityState.Immobilized, truck.Mobility);
        Assert.Same(bay, truck.InsideCargoBay);
        Assert.Same(truck.GetComponent<CargoItem>(), bay.Items[0]);
        // The truck's position is stored in aircraft-local coordinates; 120 frames later it is
        // mapped back and must lie within 5 cm, so the truck moved with the aircraft.
        Vector3 inBay = aircraft.transform.InverseTransformPoint(truck.transform.position);
        Do("frames 120");                                                   // kept in the bay in flight
        Assert.True((aircraft.transform.TransformPoint(inBay) - truck.transform.position).magnitude < 0.05f);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void AirdropPackages()
    {
        CargoBay bay = Fly("Params/Items/Packages", "StartLocs/North", Approach);
        Do("click " + Cargo + "Arrow", "frames 30");
        // The label reads selected for drop / in bay: 10 / 10 here, 6 / 10 after the drag, and 4 /
        // 4 once the six have left.
        Assert.Equal("10 / 10", Text(Cargo + "Buttons/Items"));
        Do("click " + Cargo + "Buttons/Prepare", "frames 10");              // the flat opens, the light flashes
        Assert.Equal(Interior.DoorState.Opening, State(Flat));
        // Requiring the alpha to lie strictly between 0.01 and 0.99 catches the light mid-flash.
        Assert.InRange(Scene.Find(Cargo + "Buttons/Prepare/Light").GetComponent<UISprite>().alpha, 0.01f, 0.99f);
        Do("click " + Cargo + "Buttons/Drop", "frames 1");                  // not yet open
        Assert.Equal("CAN'T AIRDROP: FLAT CLOSED", Text(Warning));
        Do("frames 150");

        // Dragging 80 px to the left lowers the count to drop from 10 to 6.
        Do("drag " + Cargo + "Buttons/Items -80 0");                         // 4 of them
        Assert.Equal("6 / 10", Text(Cargo + "Buttons/Items"));
        OverTheIsland(80f);
        Do("click " + Cargo + "Buttons/Drop");
        // The Drop click marks all six selected items InDropOut at once, but they leave one at a
        // time: two are gone after 60 frames and all six after 360.
        CargoItem[] dropping = bay.Items.FindAll(item => item.InDropOut).ToArray();
        Assert.Equal(6, dropping.Length);
        Do("frames 60");
        Assert.Equal(8, bay.Items.Count);                                   // one after another, from the back
        Do("frames 300");
        Assert.Equal(4, bay.Items.Count);
        Assert.Equal("4 / 4", Text(Cargo + "Buttons/Items"));
        Parachute parachute = dropping[0].GetComponent<Parachute>();
        Assert.Equal(Parachute.ParachuteState.Deployed, parachute.CrtState);
        // Under the deployed canopy the descent has settled between -5.5 and -4 m/s.
        Assert.InRange(dropping[0].GetComponent<Rigidbody>().velocity.y, -5.5f, -4f);
        Do("frames 1500");                                                   // landed, deflated
        Assert.Equal(Parachute.ParachuteState.Packed, parachute.CrtState);
        Assert.InRange(dropping[0].transform.position.y, 11f, 13f);

        // the tilt-wing's bay has no flat door: prepared and dropped as if open, the package tilting about the bay's right
        Fly("Aircraft/TiltWing", "Params/Items/Packages", "StartLocs/North", Approach);
        bay = Scene.Find("TiltWing").GetComponent<CargoBay>();
        Do("click " + Cargo + "Arrow", "frames 30", "click " + Cargo + "Buttons/Prepare", "frames 10", "click " + Cargo + "Buttons/Drop");
        // Load's convention puts the rearmost item last in Items, so this is the first to leave
        // the bay.
        CargoItem last = bay.Items[bay.Items.Count - 1];
        for (int i = 0; i < 60 && last.InsideCargoBay != null; i++)
        {
            Do("frames 1");
            // A dot product above 0.999 keeps the item's right axis within about 2.6 degrees of
            // the pivot's, so it may only tilt about that axis while it is still in the bay.
            Assert.True(Vector3.Dot(last.transform.right, bay.Pivot.right) > 0.999f);   // heading north-west
        }
        // Once out of the bay, its up axis must have turned more than 30 degrees from the bay's.
        Assert.True(last.InsideCargoBay == null && Vector3.Angle(last.transform.up, bay.Pivot.up) > 30f);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void AirdropRefusals()
    {
        CargoBay bay = Fly("Params/Items/Packages");                         // on the runway
        Do("click " + Cargo + "Arrow", "frames 30", "click " + Cargo + "Buttons/Prepare", "frames 150", "click " + Cargo + "Buttons/Drop");
        Assert.Equal("CAN'T AIRDROP ON THE GROUND", Text(Warning));

        bay = Fly("Params/Items/Packages", "StartLocs/North", Approach);
        Do("click " + Cargo + "Arrow", "frames 30", "click " + Cargo + "Buttons/Prepare", "frames 150");
        // Blocking the two rearmost items refuses the whole drop, and all ten items stay in the
        // bay.
        bay.Items[bay.Items.Count - 1].CanBeAirdropped = false;             // blocked at the back
        bay.Items[bay.Items.Count - 2].CanBeAirdropped = false;
        Do("click " + Cargo + "Buttons/Drop");
        Assert.Equal("CAN'T AIRDROP: OBSTRUCTED", Text(Warning));
        Assert.Equal(10, bay.Items.Count);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void AVehicleDroppedWithItsParachuteThenDriven()
    {
        // Parachute4x4 gives the truck its own parachute for the drop.
        CargoBay bay = Fly("Vehicles/Truck4x4", "Params/Vehicle/Usage/Inside", "Params/Items/Parachute4x4", "StartLocs/North", Approach);
        VehiclePhysics truck = Scene.Find("Truck4x4").GetComponent<VehiclePhysics>();
        Do("click " + Cargo + "Arrow", "frames 30");
        Assert.Equal("1 / 1", Text(Cargo + "Buttons/Items"));              // loaded after the panel counted
        Do("click " + Cargo + "Buttons/Prepare", "frames 150");
        OverTheIsland(60f);
        // OverTheIsland(60) releases the truck at about y 72.
        Do("click " + Cargo + "Buttons/Drop", "frames 120");
        Assert.Empty(bay.Items);
        // The truck is Immobile while falling, unlike Immobilized inside the bay and Mobile once
        // it is driven.
        Assert.Equal(PhysSystem.MobilityState.Immobile, truck.Mobility);
        Assert.NotEqual(Parachute.ParachuteState.Packed, truck.GetComponent<Parachute>().CrtState);
        Assert.InRange(truck.OwnRigid.velocity.y, -6f, -4f);
        Damageable damageable = aircraft.GetComponent<Damageable>();
        Assert.Equal(damageable.InitialHealth, damageable.DamageCanTake);   // the aircraft left whole

        // ModeThree hands control to the vehicle; 900 frames give it time to land and pack its
        // canopy.
        Do("click UI/Game/SubPanel/Modes/Buttons/ModeThree", "frames 900");  // landed, then driven
        Assert.Equal(Parachute.ParachuteState.Packed, truck.GetComponent<Parachute>().CrtState);
        Assert.InRange(truck.Position.y, 11.5f, 12.5f);
        // After 120 frames at full throttle, the throttle is released before its speed is checked.
        Do("axis Throttle 1", "frames 120", "axis Throttle 0");
        Assert.Equal(PhysSystem.MobilityState.Mobile, truck.Mobility);
        Assert.True(truck.ForwardSpeed > 5f);
        Assert.Empty(EngineLoop.Errors);
    }

    // the flatbed, driven (mode three), brought with its back to the aircraft's, its bay behind the aircraft's flat
    // (sideways by lateral metres)
    static CargoBay Behind(float lateral, float farther = 0f)
    {
        Do("click UI/Game/SubPanel/Modes/Buttons/ModeThree", "frames 2");
        GameObject flatbed = Scene.Find("Flatbed");
        CargoBay bay = flatbed.GetComponent<CargoBay>(), aircraftBay = aircraft.GetComponent<CargoBay>();
        Transform pivot = aircraftBay.Pivot;
        // The flatbed is turned 180 degrees from the pivot's heading, so the two bays face back to
        // back.
        flatbed.transform.rotation = Quaternion.Euler(0f, pivot.eulerAngles.y + 180f, 0f);
        // The target lies behind the aircraft's pivot by both bays' DistBack plus LengthFlat, plus
        // farther; with DistBack 3 and LengthFlat 2 on each, that is 10 m, the spacing
        // AlignmentOfTwoBays accepts.
        Vector3 target = pivot.position - pivot.forward * (aircraftBay.DistBack + aircraftBay.LengthFlat + bay.DistBack + bay.LengthFlat + farther)
                         + pivot.right * lateral;
        Vector3 move = target - bay.Pivot.position;
        // Only x and z are moved, so the flatbed keeps its own height on the ground.
        flatbed.transform.position += new Vector3(move.x, 0f, move.z);
        // The velocity is cleared and 10 frames pass so the flatbed settles before a transfer is
        // tried.
        flatbed.GetComponent<Rigidbody>().velocity = Vector3.zero;
        Do("frames 10");
        return bay;
    }

    static void Transfer(string warning)
    {
        Do("click UI/Game/Vehicle/Controls/CargoTransfer", "frames 1");
        // Only one frame is waited, so the warning is read just after the click.
        Assert.Equal(warning, Text(Warning));
    }

    [Fact]
    public void CargoTransferToATruckBehind()
    {
        CargoBay bay = Fly("Params/Items/Packages", "Vehicles/Flatbed", "Params/Vehicle/Usage/Parked");
        Do("click " + Common + "/Misc/Arrow", "frames 30", "click " + Misc + "Misc5", "frames 150");
        // An offset of 2 m sideways is refused; the alignment fact already refuses 1.2 m.
        CargoBay truckBay = Behind(2f);
        Transfer("CARGO BAYS NOT ALIGNED");
        Behind(0f);
        Transform truck = truckBay.transform;
        // Both positions are recorded so the test can show that neither body was pushed during the
        // 400-frame transfer.
        Vector3 aircraftAt = aircraft.transform.position, truckAt = truck.position;
        Do("click UI/Game/Vehicle/Controls/CargoTransfer", "frames 2");
        Assert.Empty(bay.Items);
        // The aircraft bay empties at once and the flat is held JammedOpen until the move ends,
        // when it reads Open again.
        Assert.Equal(Interior.DoorState.JammedOpen, State(Flat));
        Do("frames 400");                                                    // moved across, one bay's length
        Assert.Equal(10, truckBay.Items.Count);
        Assert.True((aircraft.transform.position - aircraftAt).magnitude < 0.2f && (truck.position - truckAt).magnitude < 0.2f);   // neither pushed
        Assert.True(truckBay.Items.TrueForAll(item => item.transform.parent == truckBay.Pivot));
        Assert.Equal(Interior.DoorState.Open, State(Flat));
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void CargoTransferRefusals()
    {
        Fly("Params/Items/Packages", "Vehicles/Flatbed", "Params/Vehicle/Usage/Parked", "Params/Items/TruckPackages");
        Do("click " + Common + "/Misc/Arrow", "frames 30", "click " + Misc + "Misc5", "frames 150");
        // Placed 30 m farther away, the flatbed's bay is not found at all.
        Behind(0f, 30f);
        Transfer("NO OTHER CARGO BAY");
        Behind(0f);
        // TruckPackages fills the flatbed, so a correctly aligned transfer is refused for lack of
        // space.
        Transfer("NO SPACE FOR THE CARGO");

        Fly("Vehicles/Flatbed", "Params/Vehicle/Usage/Parked");
        Behind(0f);
        Transfer("NOTHING TO TRANSFER");

        Fly("Params/Items/Packages", "Vehicles/Flatbed", "Params/Vehicle/Usage/Parked");
        Behind(0f);
        Transfer("OPEN THE CARGO FLAT");
        Assert.Empty(EngineLoop.Errors);
    }

    // rules

    [Fact]
    public void DoorStateMachine()
    {
        Fly();
        Interior.DoorOperation flat = Door(Flat), ramp = Door(Ramp), hook = Door(Hook), side = Door(Side);
        Assert.True(flat.Toggle());
        Assert.Equal(Interior.DoorState.Opening, flat.CrtDoorState);
        // A second Toggle while the flat is opening is accepted and turns it back into Closing.
        Assert.True(flat.Toggle());                                          // turned back halfway
        Assert.Equal(Interior.DoorState.Closing, flat.CrtDoorState);
        Do("frames 150");
        Assert.Equal(Interior.DoorState.Closed, flat.CrtDoorState);

        // With the ramp forced open, the hook goes to ToOpen instead of Opening, and a second
        // Toggle cancels it straight back to Closed.
        ramp.ForceSetOpen();
        Do("frames 60");
        Assert.True(hook.Toggle());                                          // waits for its twin
        Assert.Equal(Interior.DoorState.ToOpen, hook.CrtDoorState);
        Assert.True(hook.Toggle());                                          // given up while waiting
        Assert.Equal(Interior.DoorState.Closed, hook.CrtDoorState);

        // The state is set directly to JammedOpen, and Toggle then returns false.
        flat.CrtDoorState = Interior.DoorState.JammedOpen;                   // jammed: no operation
        Assert.False(flat.Toggle());
        side.ForceSetOpen();
        Do("frames 60");
        // The side door is refused ejection while it is open, and the pilot door is refused
        // because it is not removable.
        Assert.False(side.RemoveEject());                                    // ejected only while closed
        Assert.False(Door(Pilot).RemoveEject());                             // not removable
        Assert.Empty(EngineLoop.Errors);
    }

    // packages placed in the bay at (longitude, latitude), the rearmost last
    static CargoItem[] Load(CargoBay bay, params float[] lonLat)
    {
        // The loop walks a copy of Items, so it is unaffected if RemoveCargoItem shrinks the list.
        foreach (CargoItem item in bay.Items.ToArray())
            bay.RemoveCargoItem(item);
        // Values are taken in pairs, and integer division drops an odd trailing value: ten values
        // give five packages.
        CargoItem[] items = new CargoItem[lonLat.Length / 2];
        for (int i = 0; i < items.Length; i++)
        {
            items[i] = UnityEngine.Object.Instantiate((GameObject)Resources.Load("Prefabs/Cargo/Package")).GetComponent<CargoItem>();
            bay.AddCargoItem(items[i], lonLat[2 * i], lonLat[2 * i + 1]);
        }
        // Passing int.MaxValue makes every loaded item count as selected for drop.
        bay.RefreshNumItemsCanDrop(int.MaxValue);
        return items;
    }

    [Fact]
    public void DropOrderByRowsAndColumns()
    {
        CargoBay bay = Fly("StartLocs/North", Approach);
        // The flat is set straight to Open, skipping its animation, so drops are allowed at once.
        Door(Flat).CrtDoorState = Interior.DoorState.Open;
        // rear left blocked: the right column drops, the left one and the middle wait
        CargoItem[] items = Load(bay, -4f, -1f, -4f, 1f, -1f, -1f, -1f, 1f, 2f, 0f);
        items[0].CanBeAirdropped = false;
        Assert.True(bay.BeginCargoDrop());
        Assert.Equal(new[] { false, true, false, true, false }, Array.ConvertAll(items, item => item.InDropOut));
        Do("frames 10");                                                     // one after another
        // After 10 frames item 1 has moved back past -4 while item 3 is still at -1.
        Assert.True(items[1].CrtLongitude < -4f && items[3].CrtLongitude == -1f);

        // the middle row waits for both columns to be clear; then it goes alone
        items = Load(bay, -4f, -1f, -2f, 0f);
        items[0].CanBeAirdropped = false;
        Assert.False(bay.BeginCargoDrop());
        Assert.Equal("CAN'T AIRDROP: OBSTRUCTED", Text(Warning));
        Assert.False(bay.CanItemBeDroppedNow(items[1]));
        items[0].CanBeAirdropped = true;
        // Once the rear-left item is droppable again, the middle item may go.
        Assert.True(bay.CanItemBeDroppedNow(items[1]));
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void AlignmentOfTwoBays()
    {
        Scene.Build();
        Func<Vector3, float, CargoBay> bayAt = (pos, heading) =>
        {
            GameObject go = Scene.Obj("Bay", null, pos, new Vector3(0f, heading, 0f));
            Transform pivot = Scene.Obj("Pivot", go).transform;
            // Each bay has DistBack 3 and LengthFlat 2, so two bays back to back fit with their
            // objects 10 m apart.
            CargoBay bay = go.Add<CargoBay>(b => { b.Pivot = pivot; b.DistBack = 3f; b.LengthFlat = 2f; });
            go.SetActive(true);
            return bay;
        };
        CargoBay a = bayAt(Vector3.zero, 0f);                                // ramp to ramp: 10 m apart, back to back
        Assert.True(a.CheckAlignedWith(bayAt(new Vector3(0f, 0f, -10f), 180f)));
        // The bay is refused when 1.2 m sideways, 1 m too far, 1 m overlapping, or facing the same
        // way.
        Assert.False(a.CheckAlignedWith(bayAt(new Vector3(1.2f, 0f, -10f), 180f)));    // sideways
        Assert.False(a.CheckAlignedWith(bayAt(new Vector3(0f, 0f, -11f), 180f)));      // a gap
        Assert.False(a.CheckAlignedWith(bayAt(new Vector3(0f, 0f, -9f), 180f)));       // overlapping
        Assert.False(a.CheckAlignedWith(bayAt(new Vector3(0f, 0f, -10f), 0f)));        // same way
    }

    [Fact]
    public void ParachuteSteeredThenLanded()
    {
        Scene.Build();
        GameObject person = UnityEngine.Object.Instantiate((GameObject)Resources.Load("Prefabs/Person"));
        person.transform.position = new Vector3(-400f, 112f, 800f);
        Rigidbody body = person.GetComponent<Rigidbody>();
        Parachute parachute = person.GetComponent<Parachute>();
        // The person starts at y 112, falling at 30 m/s before the canopy opens.
        body.velocity = new Vector3(0f, -30f, 0f);
        parachute.Deploy();
        Assert.Equal(Parachute.ParachuteState.Opening, parachute.CrtState);
        // That is 150 steps of 0.02 s, or 3 s, and UpdateState returns false on every one while
        // the person is airborne.
        for (int i = 0; i < 150; i++)
            Assert.False(parachute.UpdateState(0.02f, 1f, 0f, 0.5f));
        Assert.Equal(Parachute.ParachuteState.Deployed, parachute.CrtState);
        // The sink rate has settled to -5 m/s, checked to one decimal place.
        Assert.Equal(-5f, body.velocity.y, 1);
        Assert.True(Vector3.Dot(body.velocity, person.transform.forward) > 3f);     // gliding ahead, turning
        Assert.InRange(person.transform.eulerAngles.y, 80f, 100f);
        // Moving the person to y 12.2, just above the ground level the other asserts expect, makes
        // the next update return true and pack the canopy.
        person.transform.position = new Vector3(-400f, 12.2f, 800f);
        Assert.True(parachute.UpdateState(0.02f, 0f, 0f, 0f));                      // landed
        Assert.Equal(Parachute.ParachuteState.Packed, parachute.CrtState);
    }
}
