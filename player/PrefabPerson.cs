// The person's parts: its exit check mask, the person module's widgets (move and rotate sticks, jump and
// parachute buttons, the interaction buttons and slider), the items persons use on the aircraft (seats, flight panel,
// doors, ramp, engines, flaps, the tilt-wing's wings; the interior and cockpit areas; the floor they walk on), the
// vehicles' drive item, the packages' airdrop item, and the VTOL demo in the world.
using System.Collections.Generic;
using UnityEngine;
using Item = PersonInteraction.InteractiveItem;

public static partial class Scene
{
    // persons walk through the aircraft and vehicles' bodies, on their floors (the proxy colliders: a kinematic copy,
    // which the ground doesn't stop); an idle person is kinematic on layer 2 (PersonPhysics.MaintainPos)
    static void PersonLayers()
    {
        Physics.IgnoreLayerCollision(Useful.ProxyCollidersLayer, Useful.TerrainsLayer);
        Physics.IgnoreLayerCollision(Useful.ProxyCollidersLayer, Useful.StructuresLayer);
        // Persons pass through aircraft and vehicle bodies and stand on their proxy floors
        // instead.
        Physics.IgnoreLayerCollision(Useful.PersonsLayer, Useful.AircraftLayer);
        Physics.IgnoreLayerCollision(Useful.PersonsLayer, Useful.VehiclesLayer);
        // The same ignores for the idle person's layer, so becoming kinematic doesn't make the
        // bodies solid to it.
        Physics.IgnoreLayerCollision(2, Useful.AircraftLayer);
        Physics.IgnoreLayerCollision(2, Useful.VehiclesLayer);
    }

    static void EquipPerson(GameObject person)
    {
        // One bit per layer: the structures, aircraft and vehicles layers.
        person.GetComponent<PersonPhysics>().CheckMask = 1 << Useful.StructuresLayer | 1 << Useful.AircraftLayer | 1 << Useful.VehiclesLayer;     // what blocks an exit
    }

    static void PersonModule(ModulePersonUI m)
    {
        // UIContainers must already hold the controls container; GamePanel sets it before calling
        // this.
        GameObject controls = m.UIContainers[0];
        GameObject interact = Obj("Interaction", controls, new Vector3(0f, -150f, 0f));
        interact.SetActive(false);
        var buttons = new ButtonGeneric[2];
        for (int i = 0; i < buttons.Length; i++)
            (buttons[i] = Generic(interact, "Button" + (i + 1), "", null, "")).transform.localPosition = new Vector3(-100f + 200f * i, 0f, 0f);
        GameObject slider = Obj("Slider", interact, new Vector3(0f, -60f, 0f));
        m.MoveJoystick = Joystick(controls, "Move", new Vector3(-480, -240, 0), "ReceiveMoveInput", new Vector2(-1, -1), new Vector2(1, 1), true);
        m.RotateJoystick = Joystick(controls, "Rotate", new Vector3(480, -240, 0), "ReceiveRotateInput", new Vector2(-1, -1), new Vector2(1, 1), true);
        m.JumpButton = Button(controls, "Jump", "JUMP", null, "ReceiveJumpInput");
        m.JumpButton.transform.localPosition = new Vector3(560, -60, 0);
        m.ParaButton = Button(controls, "Parachute", "PARACHUTE", null, "ReceiveParaInput");
        m.ParaButton.transform.localPosition = new Vector3(560, 0, 0);
        m.InteractContainer = interact;
        m.InteractButtons = buttons;
        m.InteractSlider = slider.Add<UISlider>(s => s.eventReceiver = null);
        m.SliderLabel = Obj("Label", slider).Add<UILabel>();
        m.InteractLines = Obj("Lines", interact).Add<UISprite>().gameObject;
    }

    public const float EyeHeight = 1.8f;     // a person's camera above what it stands on
    /// <summary>
    /// StepsDown / StepRise gives the ramp's 19 steps.
    /// </summary>
    const float StepsDown = 1.9f, StepRise = 0.1f;     // from the floor to just above the ground

    static Item ItemOf(string prms, PersonInteraction.TypeItem type, Transform container, params Vector4[] spheres)
    {
        return new Item { Params = prms, ItemType = type, Container = container, Spheres = spheres };
    }

    // The aircraft's floor (a proxy collider along its body), the person's interaction with its seats, flight panel,
    // doors (the cargo ramp and flat one item), engines, flaps and, on the tilt-wing, wings; the interior is its body,
    // the cockpit its front.
    static void AircraftPersonItems(GameObject go, AircraftKind kind)
    {
        AircraftPhysics physics = go.GetComponent<AircraftPhysics>();
        BoxCollider body = go.GetComponent<BoxCollider>();
        // floor is the centre of the body box's bottom face: a size y of 4 centred at y 2 gives a
        // floor at y 0.
        Vector3 half = body.size * 0.5f, floor = body.center - Vector3.up * half.y;
        GameObject proxy = Obj("ProxyFloor", go, floor);
        proxy.layer = Useful.ProxyCollidersLayer;
        proxy.Add<Rigidbody>(r => { r.isKinematic = true; r.useGravity = false; });
        // Pieces across the width are at most 2 m wide: a width of 5 gives 3 pieces 1.67 m wide,
        // centred at x -1.67, 0 and 1.67. Each piece is 0.5 m thick, centred 0.25 m down so its
        // top is the floor.
        int across = Mathf.CeilToInt(body.size.x * 0.5f);
        for (int z = 0; z < body.size.z; z += 2)    // in 2 m pieces: a box tilted or turned with the aircraft keeps close to its bounds
            for (int x = 0; x < across; x++)
                Obj("Floor" + z, proxy, new Vector3(body.size.x * ((x + 0.5f) / across - 0.5f), 0f, -half.z + z + 1f)).Set(f => f.layer = Useful.ProxyCollidersLayer)
                    .Add<BoxCollider>(c => { c.size = new Vector3(body.size.x / across, 0.5f, 2f); c.center = Vector3.down * 0.25f; });
        // The proxy follows the aircraft's rigidbody.
        proxy.Add<ProxyColliders>(p => p.LinkedRigid = go.GetComponent<Rigidbody>());

        // the items' spheres at a person's eyes (EyeHeight above the floor), the doors' reaching down to the ground's
        float front = body.center.z + half.z, seatsZ = front - 1.5f, eye = EyeHeight - 1f;
        // Seats stand 1 m above the floor, so an eye of EyeHeight - 1 puts their spheres 1.8 m
        // above the floor. The seats sit 1.5 m behind the front, and the cockpit area is centred 2
        // m behind it.
        Transform cockpit = Obj("CockpitArea", go, new Vector3(0f, body.center.y, front - 2f)).transform;
        Transform captain = Obj("CaptainSeat", go, new Vector3(-0.6f, floor.y + 1f, seatsZ)).transform;
        Transform copilot = Obj("CopilotSeat", go, new Vector3(0.6f, floor.y + 1f, seatsZ)).transform;
        Interior interior = go.GetComponent<Interior>();
        var items = new List<Item> {
            ItemOf("CAPTAIN_SEAT:0", PersonInteraction.TypeItem.CaptainSeat, captain, new Vector4(0f, eye, 0f, 0.45f)),
            ItemOf("COPILOT_SEAT:1", PersonInteraction.TypeItem.CopilotSeat, copilot, new Vector4(0f, eye, 0f, 0.45f)),
            ItemOf("FLIGHT_PANEL", PersonInteraction.TypeItem.FlightPanel, captain, new Vector4(0.6f, eye, 1.2f, 0.4f)) };
        Interior.DoorOperation[] doors = interior.DoorsOperations;
        for (int i = 0; i < doors.Length; i++)
        {
            Transform door = doors[i].Door;
            if (doors[i].AnimClipName == "CargoRamp")
            {
                door.localPosition = new Vector3(0f, floor.y, -half.z + 0.5f);
                // Step k's top is k × 0.1 below the floor and its back k × 0.2 behind the body.
                // Every step hangs down to 1.9 below the floor, which makes a stair rising 0.1 m
                // every 0.2 m.
                for (int k = 1; k <= Mathf.RoundToInt(StepsDown / StepRise); k++)     // the ramp lowered: steps a person walks up
                    Obj("Step" + k, proxy, new Vector3(0f, -k * StepRise, -half.z - k * 0.2f))
                        .Set(s => s.layer = Useful.ProxyCollidersLayer).Add<BoxCollider>(c => { c.size = new Vector3(2f, StepsDown - k * StepRise, 0.2f); c.center = Vector3.down * c.size.y * 0.5f; });
                // The flat joins the ramp's item only when it comes right after the ramp in the
                // door list: a ramp at index 2 with the flat at 3 gives "CARGO_RAMP:2:3".
                bool flat = i + 1 < doors.Length && doors[i + 1].AnimClipName == "CargoFlat";
                items.Add(ItemOf(flat ? "CARGO_RAMP:" + i + ":" + (i + 1) : "CARGO_RAMP:" + i, PersonInteraction.TypeItem.CargoRamp, door, new Vector4(0f, 1f, 0f, 1.2f)));
            }
            else if (doors[i].AnimClipName != "CargoFlat")
            {
                // Doors go on the left wall, 0.9 m above the floor. The first door is 3.5 m behind
                // the front and the others sit at z 0.
                door.localPosition = new Vector3(-half.x, floor.y + 0.9f, i == 0 ? front - 3.5f : 0f);
                if (doors[i].AnimClipName == "SideDoor")
                    doors[i].Removable = 2;
                // Spaces in the label become underscores: "SIDE DOOR" at index 1 gives
                // "SIDE_DOOR:1".
                items.Add(ItemOf(doors[i].TextLabel.Replace(' ', '_') + ":" + i, PersonInteraction.TypeItem.Door, door, new Vector4(0f, 0f, 0f, 1f), new Vector4(0f, -1f, 0f, 1f)));
            }
        }
        // The name counts from 1 and the index from 0: "ENGINE_1:0".
        for (int i = 0; i < physics.Engines.Length; i++)
            items.Add(ItemOf("ENGINE_" + (i + 1) + ":" + i, PersonInteraction.TypeItem.Engine, physics.Engines[i].Trans, new Vector4(0f, 0f, 0f, 1f)));
        Transform wing = go.transform.Find("Wing");
        // One flaps sphere 2 m beyond each side of the body.
        items.Add(ItemOf("FLAPS", PersonInteraction.TypeItem.Flaps, wing, new Vector4(half.x + 2f, 0f, -1f, 0.8f), new Vector4(-half.x - 2f, 0f, -1f, 0.8f)));
        // Only the tilt-wing gets the wings item, with its spheres 5 m out on each side.
        if (kind == AircraftKind.TiltWing)
            items.Add(ItemOf("WINGS", PersonInteraction.TypeItem.Wings, wing, new Vector4(half.x + 5f, 0f, 0.5f, 1f), new Vector4(-half.x - 5f, 0f, 0.5f, 1f)));

        go.Add<PersonAircraftInteract>(p =>
        {
            p.Items = items.ToArray();
            p.Interior = interior;
            // The interior area is the whole body box.
            p.InteriorArea = new PersonInteraction.Area { CenterTrans = Obj("InteriorArea", go, body.center).transform, Extents = half };
            p.Cockpit = go.GetComponent<Cockpit>();
            p.CockpitArea = new PersonInteraction.Area { CenterTrans = cockpit, Extents = new Vector3(half.x, half.y, 2f) };
        });
    }

    // a vehicle's drive item: its body
    static void VehiclePersonItem(GameObject go, Vector3 size)
    {
        // One sphere at half the vehicle's height, its radius 0.6 × width: a vehicle 2 m wide gets
        // 1.2 m at 1 m up.
        go.GetComponent<PersonVehicleInteract>().Items = new[] {
            ItemOf("VEHICLE", PersonInteraction.TypeItem.Vehicle, go.transform, new Vector4(0f, size.y * 0.5f, 0f, size.x * 0.6f)) };
    }

    // a package's airdrop item
    static void CargoPersonItem(GameObject go, Vector3 size)
    {
        // The sphere sits on top of the package.
        go.Add<PersonCargoInteract>(p => p.Items = new[] {
            ItemOf("PACKAGE", PersonInteraction.TypeItem.Cargo, go.transform, new Vector4(0f, size.y, 0f, 1f)) });
    }

    // The VTOL demo on North field, by the runway 09's start: its wings tilt, its blades extend and pitch.
    static void VTOLDemoObj()
    {
        GameObject go = Obj("VTOLDemo", null, new Vector3(-1150f, 12f, -60f));
        go.Add<BoxCollider>(c => { c.size = new Vector3(2f, 2f, 8f); c.center = Vector3.up; });
        GameObject wings = Obj("Wings", go, new Vector3(0f, 1.5f, 0f));
        // Blade hubs sit 4 m to each side of the wings. The length item uses the left hub and the
        // pitch item the right one.
        Transform[] blades = { Obj("BladesL", wings, new Vector3(-4f, 0.5f, 0f)).transform, Obj("BladesR", wings, new Vector3(4f, 0.5f, 0f)).transform };
        go.Add<VTOLDemo>(d => { d.Wings = new[] { wings.transform }; d.Blades = new[] { Obj("Blades", blades[0].gameObject).transform, Obj("Blades", blades[1].gameObject).transform }; });
        go.Add<PersonVTOLInteract>(p => p.Items = new[] {
            ItemOf("WINGS", PersonInteraction.TypeItem.Wings, wings.transform, new Vector4(-2.5f, 0f, 0f, 0.6f), new Vector4(2.5f, 0f, 0f, 0.6f)),
            ItemOf("BLADES_LENGTH", PersonInteraction.TypeItem.BladesLen, blades[0], new Vector4(0f, 0f, 0f, 0.6f)),
            ItemOf("BLADES_PITCH", PersonInteraction.TypeItem.BladesAng, blades[1], new Vector4(0f, 0f, 0f, 0.6f)) });
    }
}
