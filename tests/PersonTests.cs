using System.IO;
using UnityEngine;
using Xunit;

// The person: switched to from the aircraft and from a vehicle, walking, riding the aircraft's floor, the parachute, the
// aircraft's items, the vehicles' and packages', the VTOL demo, the inside attenuation; then the rules they rest on.
public class PersonTests
{
    const string Ui = "UI/Game/Person/Controls/", Button1 = Ui + "Interaction/Button1", Button2 = Ui + "Interaction/Button2", Slider = Ui + "Interaction/Slider";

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
        Scene.Build();
        Do("frames 2", "click UI/Menus/Tabs/FreeFlight");
        Do(menu);
        Do("click UI/Menus/FreeFlight/Fly", "frames 60", "click UI/Game/Aircraft/Common/InPerson", "frames 30");
        return GameObject.Find("Person").GetComponent<PersonUserInput>();
    }

    // the person placed at pos (on what is below), heading to the look point at its eyes' height
    static void Place(PersonUserInput person, Vector3 pos, Vector3 look)
    {
        Transform loc = new GameObject("Loc").transform;
        loc.position = pos;
        loc.rotation = Quaternion.LookRotation(look - pos);
        person.GetComponent<PersonPhysics>().ResetPos(loc);
        Do("frames 30");
    }

    // in front of an item: dist away along -towards (world), standing on the ground or a floor at height
    static void Facing(PersonUserInput person, Transform item, Vector3 towards, float dist, float height)
    {
        Vector3 target = item.position;
        Vector3 pos = target - towards.normalized * dist;
        pos.y = height + PersonPhysics.HumanRadius;
        Place(person, pos, new Vector3(target.x, pos.y, target.z));
    }

    static Transform Cams { get { return Useful.UseFollowCams.transform; } }

    [Fact]
    public void SwitchToThePersonFromTheAircraftAndAVehicle()
    {
        PersonUserInput person = InPerson("click UI/Menus/FreeFlight/Vehicles/Truck4x4", "click UI/Menus/FreeFlight/VehicleUsage/Parked");
        Assert.Equal(ControlStatus.Active, person.State);
        Assert.True(Useful.UseFollowCams.IsCrtPivotPerson);
        VehiclePhysics truck = GameObject.Find("Truck4x4").GetComponent<VehiclePhysics>();

        Facing(person, truck.transform, truck.transform.right, 4f, truck.transform.position.y);
        Do("click " + Button1, "frames 10");                            // DRIVE
        Assert.Equal(ControlStatus.NoUserInput, person.State);
        Assert.Equal(ControlStatus.Active, truck.GetComponent<VehicleUserInput>().State);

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

        Object.DestroyImmediate(walls[0]);                              // the left one free
        Transform exit = truck.transform.Find("ExitLeft");
        Do("click UI/Game/Vehicle/Controls/InPerson", "frames 10");
        Assert.Equal(ControlStatus.Active, person.State);
        Assert.True((person.transform.position - exit.position).magnitude < 0.5f);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void RefusedWhereTheVehicleCantBeLeft()
    {
        PersonUserInput person = InPerson("click UI/Menus/FreeFlight/Vehicles/Truck4x4", "click UI/Menus/FreeFlight/VehicleUsage/Parked");
        VehiclePhysics truck = GameObject.Find("Truck4x4").GetComponent<VehiclePhysics>();
        Facing(person, truck.transform, truck.transform.right, 4f, truck.transform.position.y);
        Do("click " + Button1, "frames 10");
        truck.GetComponent<Rigidbody>().velocity = truck.transform.forward * 2f;     // rolling slowly: the button is on
        Do("click UI/Game/Vehicle/Controls/InPerson", "frames 2");
        Assert.Equal(ControlStatus.NoUserInput, person.State);
        Assert.Equal("CAN'T LEAVE THE VEHICLE HERE", GameObject.Find("UI").transform.Find("Game/Warnings/Label").GetComponent<UILabel>().text);
    }

    [Fact]
    public void WalkStrafeTurnAndJump()
    {
        PersonUserInput person = InPerson();
        Vector3 start = person.transform.position;
        Do("axis Pitch 1", "frames 60", "axis Pitch 0", "frames 5");
        Assert.True(person.transform.position.x - start.x > 4f);        // heading east
        Do("axis Roll 1", "frames 60", "axis Roll 0", "frames 5");
        Assert.True(start.z - person.transform.position.z > 3f);        // strafed right: south
        Do("press " + Ui + "Rotate", "drag " + Ui + "Rotate 30 0", "frames 10", "release " + Ui + "Rotate", "frames 2");
        Assert.Equal(175f, person.transform.eulerAngles.y, 0);          // half the stick: 85 degrees right
        float ground = person.transform.position.y;
        Do("click " + Ui + "Jump", "frames 20");
        Assert.True(person.transform.position.y - ground > 1f);
        Do("frames 60");
        Assert.Equal(ground, person.transform.position.y, 1);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void WalkUpTheRampAndRideTheFloorWhileItTaxis()
    {
        PersonUserInput person = InPerson();
        GameObject aircraft = GameObject.Find("Turboprop");
        Transform foot = aircraft.transform.Find("ProxyFloor/Step19");
        Place(person, foot.position - aircraft.transform.forward * 2f + Vector3.up, aircraft.transform.position);
        Do("axis Pitch 1", "frames 180", "axis Pitch 0", "frames 10");
        PersonPhysics phys = person.GetComponent<PersonPhysics>();
        Vector3 local = aircraft.transform.InverseTransformPoint(person.transform.position);
        Assert.True(phys.IsOnProxyCollider && local.z > -6f, local + " " + phys.IsOnProxyCollider);     // on the floor, inside
        Assert.True(Mathf.Abs(aircraft.transform.Find("ProxyFloor").localPosition.y + PersonPhysics.HumanRadius - local.y) < 0.1f, local.ToString());

        Vector3 onFloor = aircraft.transform.InverseTransformPoint(person.transform.position);
        AircraftPhysics physics = aircraft.GetComponent<AircraftPhysics>();
        for (int i = 0; i < 300; i++)
        {
            physics.ReceiveInputs(0f, 0f, 0f, 0.4f, 0f);
            EngineLoop.Frame();
        }
        Assert.True(physics.Velo > 3f);
        Assert.True((aircraft.transform.InverseTransformPoint(person.transform.position) - onFloor).magnitude < 0.5f);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void JumpFromHighOpenTheParachuteSteerLandAndWalk()
    {
        PersonUserInput person = InPerson();
        Vector3 high = person.transform.position + new Vector3(50f, 300f, 50f);
        Place(person, high, high + Vector3.right);
        Do("frames 60");
        Rigidbody body = person.GetComponent<Rigidbody>();
        Assert.True(body.velocity.y < -10f);
        Do("click " + Ui + "Parachute", "frames 120");
        Assert.True(person.InParachuteMode && person.Parachute.CrtState == Parachute.ParachuteState.Deployed);
        Assert.True(body.velocity.y > -6f);                             // slowed down
        Vector3 before = person.transform.position;
        Do("axis Pitch 1", "press " + Ui + "Rotate", "drag " + Ui + "Rotate 30 0", "frames 120", "release " + Ui + "Rotate");
        Assert.True((person.transform.position - before).x > 3f && person.transform.eulerAngles.y > 100f);  // glides ahead, turned
        Do("axis Pitch 0");
        for (int i = 0; i < 80 && person.InParachuteMode; i++)
            Do("frames 60");
        Assert.False(person.InParachuteMode);
        Assert.Equal(Parachute.ParachuteState.Packed, person.Parachute.CrtState);
        Vector3 landed = person.transform.position;
        Do("axis Pitch 1", "frames 60", "axis Pitch 0");
        Assert.True((person.transform.position - landed).magnitude > 4f);
        Assert.Empty(EngineLoop.Errors);
    }
}
