// The game panel (PanelMainGame, or the variant given to Scene.Build): the modes and controls drawers (PanelMainGame's),
// the camera button and label, the FPS label, the menu button (pause); the warnings, markers and messages displays, the
// paning area; the modules: flight controls (ModuleAircraftCtrlsUI), the aircraft's (ModuleAircraftCommonUI: HUD, misc
// drawer, icons, cockpit buttons, the multipurpose drawer with the airdrop sub-module), the vehicle's (ModuleVehicleUI)
// and the person's (ModulePersonUI). Positions: pixels from the screen's centre.
using System;
using UnityEngine;
using Shelf = MultiDrawerShelves.ShelfType;

public static partial class Scene
{
    static Type gamePanelType = typeof(PanelMainGame);

    static readonly string[] WarningTexts = {   // by WarningsDisplay.WarnType
        "", "MALFUNCTION", "SYSTEMS DAMAGED", "CAN'T COUPLE: NO TRAILER", "CAN'T COUPLE: NOT CLOSE ENOUGH", "CAN'T DECOUPLE HERE",
        "CAN'T EXIT THE CARGO BAY", "CAN'T DRIVE", "CAN'T LEAVE THE VEHICLE HERE", "NO OTHER CARGO BAY", "NO SPACE FOR THE CARGO",
        "OPEN THE CARGO FLAT", "CARGO BAYS NOT ALIGNED", "NOTHING TO TRANSFER", "CAN'T AIRDROP ON THE GROUND",
        "CAN'T AIRDROP: FLAT CLOSED", "CAN'T AIRDROP: OBSTRUCTED", "TOO FAST FOR THE RAMP", "TOO FAST FOR THE DOOR" };

    /// <summary>
    /// Builds the whole game panel under ui and returns it inactive. The modules are built first
    /// because the UIBlocks and drawers below look up their children by path. The panel component
    /// is added only after the Game object already holds every child it is given.
    /// </summary>
    static PanelGame GamePanel(GameObject ui)
    {
        GameObject game = Obj("Game", ui);
        GameObject subPanel = Obj("SubPanel", game);
        GameObject camera = Obj("Camera", subPanel, new Vector3(560, 320, 0));
        camera.Add<UIButton>();
        camera.Add<UIButtonMessage>(b => { b.target = game; b.functionName = "OnNextCamera"; });
        UILabel fps = Obj("FPS", subPanel, new Vector3(560, 290, 0)).Add<UILabel>();
        // Pause goes to the UI root, not to the Game object like the camera message.
        Button(subPanel, "Menu", "MENU", ui, "OnPause").transform.localPosition = new Vector3(600, 340, 0);

        ModuleAircraftCtrlsUI flight = FlightModule(Obj("Flight", game));
        ModuleAircraftCommonUI aircraft = AircraftModule(Obj("Aircraft", game));
        ModuleVehicleUI vehicle = VehicleModule(Obj("Vehicle", game));
        // Unlike the three modules above, which build their own Controls container, the person
        // module gets its container assigned in the same initializer, ahead of PersonModule(m).
        ModulePersonUI person = Obj("Person", game).Add<ModulePersonUI>(m => { m.UIContainers = new[] { Obj("Controls", m.gameObject) }; PersonModule(m); });
        // Transform.Find returns null for a path it does not know, so a name here that differs
        // from those given in FlightModule or AircraftModule throws while the scene is built.
        Func<string, GameObject> flightBlock = path => flight.UIContainers[0].transform.Find(path).gameObject;
        Func<string, GameObject> aircraftBlock = path => aircraft.UIContainers[0].transform.Find(path).gameObject;

        GameObject warnings = Obj("Warnings", game, new Vector3(400, 150, 0));
        GameObject markers = Obj("Markers", game);
        GameObject marker = Mark(markers, "Marker", false);
        Mark(marker, "Arrow", true);
        // The configured type must derive from PanelGame, or this cast throws.
        PanelGame panel = (PanelGame)game.AddComponent(gamePanelType);
        panel.OwnUIPanel = game.Add<UIPanel>();
        panel.Modules = new ModuleGameUI[] { flight, aircraft, vehicle, person };
        panel.WarnDisplay = warnings.Add<WarningsDisplay>(w => { w.Label = Obj("Label", warnings).Add<UILabel>(); w.Texts = WarningTexts; });
        panel.MarkDisplay = markers.Add<MarkersDisplay>(m => m.MarkerTemplate = marker.transform);
        panel.MsgDisplay = Obj("Messages", game).Add<MessageDisplay>();
        panel.PaningArea = Obj("PaningArea", game).Add<AxSimpleDrag>(d => d.Receiver.FunctionName = "OnPaning");
        panel.SubPanel = subPanel;
        // The End object must keep this name, because BuildMissionMenu looks up "UI/Game/End" to
        // add the CONTINUE button.
        panel.EndContainer = Obj("End", game);
        panel.FinishLabel = Obj("Finish", panel.EndContainer).Add<UILabel>();
        panel.ColorNormal = Color.white;
        panel.ColorSelected = Color.green;
        panel.ColorWarning = Color.red;
        panel.CamLabel = camera.Add<UILabel>();
        panel.FPSLabel = fps;
        // Fourteen entries in the order of PanelGame.UIBlock. Inserting or moving one hands
        // another control to the wrong block.
        panel.UIBlocks = new GameObject[] {    // by PanelGame.UIBlock, to MultiDrawer
            flightBlock("Sticks/Stick"), flightBlock("Sticks/Yaw"), flightBlock("Sticks/Throttle"), flightBlock("Systems/Brakes"),
            flightBlock("Systems/AutoBrakes"), flightBlock("Systems/Reverse"), flightBlock("Systems/Gear"), flightBlock("Systems/Flaps"),
            camera, fps.gameObject, aircraftBlock("Misc"), panel.PaningArea.gameObject, flightBlock("Systems/ParkingBrakes"), aircraftBlock("MultiDrawer") };
        // Only a PanelMainGame, or a type derived from it, gets the two drawers. Other variants
        // keep the HUD active, since only ModesAndCtrlsDrawers hides it.
        if (panel is PanelMainGame main)
            ModesAndCtrlsDrawers(main, subPanel, flightBlock("Sticks"), flightBlock("Systems"), aircraftBlock("HUD"));
        // The panel is built complete, then left hidden until the game shows it.
        game.SetActive(false);
        return panel;
    }

    // the modes drawer (extended: the controllables' buttons, their sub-modes) and the controls drawer (retracted: the
    // controls groups, each hiding the groups on its places: a 3x3 mask of the screen, rows from the top)
    static void ModesAndCtrlsDrawers(PanelMainGame panel, GameObject subPanel, GameObject sticks, GameObject systems, GameObject hud)
    {
        GameObject game = panel.gameObject;
        // Built extended, so it starts at y 320 and slides up to y 420 when retracted. Game
        // receives its tween's completion message.
        panel.ModesDrawer = Drawer(subPanel, "Modes", new Vector3(-500, 420, 0), new Vector3(-500, 320, 0), true, game);
        Transform modesArrow = Button(panel.ModesDrawer.gameObject, "Arrow", "", game, "OnExtendRetractModes").transform;
        modesArrow.localPosition = new Vector3(0, -40, 0);
        GameObject modes = Obj("Buttons", panel.ModesDrawer.gameObject);
        // These words name the objects and build the function names, e.g. column 0 gives ModeOne
        // sending OnModeButtonOne and SubModeOne sending OnSubModeButtonOne.
        string[] numbers = { "One", "Two", "Three" };
        panel.ModeButtons = new PanelMainGame.ModeButton[3];
        panel.SubModeButtons = new PanelMainGame.SubModeButton[3];
        // Three columns at x 0, 120 and 240, with the sub-mode row 30 px below each mode button.
        for (int i = 0; i < 3; i++)
        {
            panel.ModeButtons[i] = ModeButton<PanelMainGame.ModeButton>(modes, "Mode" + numbers[i], game, "OnModeButton" + numbers[i], i, 0);
            panel.SubModeButtons[i] = ModeButton<PanelMainGame.SubModeButton>(modes, "SubMode" + numbers[i], game, "OnSubModeButton" + numbers[i], i, -30);
        }
        panel.ModesArrows = new[] { modesArrow };

        // Starts retracted at x -700 and slides right to x -560. The arrow is 80 px to the
        // drawer's right, so at rest it stands at x -620.
        panel.CtrlsDrawer = Drawer(subPanel, "Ctrls", new Vector3(-700, 0, 0), new Vector3(-560, 0, 0), false, game);
        Transform ctrlsArrow = Button(panel.CtrlsDrawer.gameObject, "Arrow", "", game, "OnExtendRetractCtrls").transform;
        ctrlsArrow.localPosition = new Vector3(80, 0, 0);
        panel.CtrlsArrows = new[] { ctrlsArrow };
        // This must come before the CtrlsGroup calls: each checkbox starts checked only if its
        // container is active at that moment, so the HUD group starts unchecked.
        hud.SetActive(false);
        // Each mask's 9 characters read the 3x3 screen row by row from the top. "000000111" is the
        // whole bottom row, "000001000" the right cell of the middle row, and "010010010" the
        // middle column. The groups are stacked at y 40, 0 and -40.
        panel.CtrlsGroups = new[] {
            CtrlsGroup(panel.CtrlsDrawer.gameObject, "Sticks", game, sticks, "000000111", 40),
            CtrlsGroup(panel.CtrlsDrawer.gameObject, "Systems", game, systems, "000001000", 0),
            CtrlsGroup(panel.CtrlsDrawer.gameObject, "HUD", game, hud, "010010010", -40) };
    }

    // a tween moving the drawer between its places, its children hidden when retracted (PanelGame.ToggleDrawer)
    static TweenPosition Drawer(GameObject parent, string name, Vector3 retracted, Vector3 extended, bool isExtended, GameObject receiver)
    {
        // The object is placed where its tween factor says (1 at the extended place, 0 at the
        // retracted one), so the first toggle starts from where it stands. The tween is disabled
        // so nothing plays on load.
        return Obj(name, parent, isExtended ? extended : retracted).Add<TweenPosition>(t =>
        {
            t.from = retracted;
            t.to = extended;
            t.duration = 0.3f;
            t.tweenFactor = isExtended ? 1f : 0f;
            t.eventReceiver = receiver;
            t.callWhenFinished = "OnDrawerTweenComplete";
            t.enabled = false;
        });
    }

    // a checkbox of a radio group, telling receiver's function its state, and its label
    static B ModeButton<B>(GameObject group, string objName, GameObject receiver, string function, int column, float y) where B : PanelMainGame.ModeButton, new()
    {
        // x = column × 120, e.g. column 2 at 240 px.
        GameObject go = Obj(objName, group, new Vector3(column * 120, y, 0));
        // The generic type with new() lets one builder fill both ModeButton and SubModeButton.
        return new B
        {
            Label = Obj("Label", go).Add<UILabel>(),
            Checkbox = go.Add<UICheckbox>(c => { c.startsChecked = false; c.radioButtonRoot = group.transform; c.eventReceiver = receiver; c.functionName = function; })
        };
    }

    // its checkbox (shown with the drawer extended) checked as the container is shown
    static PanelMainGame.CtrlsGroup CtrlsGroup(GameObject drawer, string name, GameObject receiver, GameObject container, string mask, float y)
    {
        GameObject go = Obj(name, drawer, new Vector3(0, y, 0));
        Obj("Label", go).Add<UILabel>(l => l.text = name.ToUpper());
        // The group starts hidden; per the comment above, it shows only with the drawer extended.
        go.SetActive(false);
        // The initial state mirrors the container's current activeSelf, not its eventual one, so
        // containers must be in their start state before this call.
        UICheckbox checkbox = go.Add<UICheckbox>(c => { c.startsChecked = container.activeSelf; c.eventReceiver = receiver; c.functionName = "OnCtrlsGroup"; });
        return new PanelMainGame.CtrlsGroup { Checkbox = checkbox, Container = container, MaskLocation = mask };
    }

    // The flight controls: the sticks group (roll and pitch, yaw, the throttle lever) and the systems group (brakes held,
    // parking brakes, auto-brakes, reversers, gear, flaps).
    static ModuleAircraftCtrlsUI FlightModule(GameObject go)
    {
        GameObject controls = Obj("Controls", go);
        GameObject sticks = Obj("Sticks", controls);
        // The systems column stands 560 px right of the centre.
        GameObject systems = Obj("Systems", controls, new Vector3(560, 0, 0));
        // Stacks a systems button at height y in the systems column, with no receiver.
        Func<string, string, string, float, UIButtonMessage> button = (name, label, function, y) =>
        {
            UIButtonMessage b = Button(systems, name, label, null, function);
            b.transform.localPosition = new Vector3(0, y, 0);
            return b;
        };
        // With press-and-release triggering, the brakes get a message on press and another on
        // release, so they act only while held.
        UIButtonMessage brakes = button("Brakes", "BRAKES", "ReceiveBrakesInput", -150);
        brakes.trigger = UIButtonMessage.Trigger.OnPressAndRelease;
        GameObject flaps = Obj("Flaps", systems, new Vector3(0, 150, 0));
        // Seven buttons, from the bottom of the column up (y -150 to 50 in steps of 50), then the
        // two flaps buttons under the Flaps object at y 150.
        UIButtonMessage[] buttons = {
            brakes, button("ParkingBrakes", "PARKING BRAKES", "ReceiveParkingBrakesInput", -100), button("AutoBrakes", "AUTO BRAKES", "ReceiveAutoBrakesInput", -50),
            button("Reverse", "REVERSE", "ReceiveReverseInput", 0), button("Gear", "GEAR", "ReceiveGearInput", 50),
            Button(flaps, "Down", "FLAPS DOWN", null, "ReceiveFlapsDownInput"), Button(flaps, "Up", "FLAPS UP", null, "ReceiveFlapsUpInput") };
        return go.Add<ModuleAircraftCtrlsUI>(m =>
        {
            m.UIContainers = new[] { controls };
            // The roll and pitch stick spans -1..1 on both axes and recentres. Yaw uses x only.
            // The throttle spans 0..1 on y and stays where it is left.
            m.RollPitchJoystick = Joystick(sticks, "Stick", new Vector3(-480, -240, 0), "ReceiveSteerInput", new Vector2(-1, -1), new Vector2(1, 1), true);
            m.YawJoystick = Joystick(sticks, "Yaw", new Vector3(0, -300, 0), "ReceiveYawInput", new Vector2(-1, 0), new Vector2(1, 0), true);
            m.ThrottleJoystick = Joystick(sticks, "Throttle", new Vector3(480, -280, 0), "ReceiveThrottleInput", new Vector2(0, 0), new Vector2(0, 1), false);
            m.Buttons = buttons;
        });
    }

    /// <summary>
    /// A base sprite with a Thumb sprite child, handed to the joystick as its moving part.
    /// </summary>
    static AxJoystick Joystick(GameObject parent, string name, Vector3 pos, string function, Vector2 min, Vector2 max, bool centerOnRelease)
    {
        GameObject go = Obj(name, parent, pos);
        go.Add<UISprite>();
        Transform thumb = Obj("Thumb", go).transform;
        thumb.gameObject.Add<UISprite>();
        return go.Add<AxJoystick>(j => { j.functionName = function; j.Thumb = thumb; j.MinInput = min; j.MaxInput = max; j.CenterOnRelease = centerOnRelease; });
    }

    // The aircraft's module: its HUD, the misc drawer (engines and misc buttons, laid out when an aircraft links), the
    // flight-vector and elevation icons, the in-person, HUD and screens buttons, the autopilot message, the multipurpose
    // drawer (the cargo shelf with the airdrop sub-module's buttons, the modes shelf with the pilot, autopilot and search
    // camera buttons).
    static ModuleAircraftCommonUI AircraftModule(GameObject go)
    {
        GameObject common = Obj("Common", go);
        HeadsUpDisplay hud = HUDOf(Obj("HUD", common, new Vector3(0, 60, 0)));
        TweenPosition misc = Drawer(common, "Misc", new Vector3(-300, 470, 0), new Vector3(-300, 270, 0), false, null);   // kept active when in: the keys reach the engines through their buttons
        // The arrow messages the module object, not the Game object that the other drawers' arrows
        // use.
        Transform miscArrow = Button(misc.gameObject, "Arrow", "", go, "OnExtendRetractMisc").transform;
        miscArrow.localPosition = new Vector3(0, -60, 0);
        GameObject items = Obj("Items", misc.gameObject);
        GameObject miscPanel = Obj("Panel", items);
        miscPanel.Add<UIPanel>();
        GameObject hidden = Obj("HiddenButtons", common);
        hidden.SetActive(false);

        // Four engines numbered from 1, e.g. i = 0 gives Engine1, ENGINE 1 and
        // ReceiveEngine1Input. Each engine has a green LightOn and a red LightOff sprite.
        UIButtonMessage[] engines = new UIButtonMessage[4];
        UISprite[] enginesOn = new UISprite[4], enginesOff = new UISprite[4];
        for (int i = 0; i < 4; i++)
        {
            engines[i] = Button(hidden, "Engine" + (i + 1), "ENGINE " + (i + 1), null, "ReceiveEngine" + (i + 1) + "Input");
            enginesOn[i] = Obj("LightOn", engines[i].gameObject).Add<UISprite>(s => s.color = Color.green);
            enginesOff[i] = Obj("LightOff", engines[i].gameObject).Add<UISprite>(s => s.color = Color.red);
        }
        // Six placeholders with no label and no function, filled in by the module.
        ButtonGeneric[] miscButtons = new ButtonGeneric[6];
        for (int i = 0; i < miscButtons.Length; i++)
            miscButtons[i] = Generic(hidden, "Misc" + (i + 1), "", null, "");

        GameObject vectorIcon = Obj("VectorIcon", common);
        GameObject elevationIcon = Obj("ElevationIcon", common);
        GameObject cycle = Button(common, "CycleScreens", "", go, "OnCycleCockpitScreens").gameObject;
        GameObject hudToggle = Button(common, "HUDToggle", "HUD", null, "OnToggleHUD").gameObject;
        // The module object is passed on as the receiver of the drop-items drag.
        MultiDrawerShelves multi = MultiDrawer(Obj("MultiDrawer", common, new Vector3(600, -100, 0)), go);

        go.Add<SubModuleAirdropUI>(a =>
        {
            Transform cargo = multi.FindDrawerShelf(Shelf.Cargo).BttnsContainer;
            a.PrepLightON = cargo.Find("Prepare/Light").GetComponent<UISprite>();
            a.DropButton = cargo.Find("Drop").GetComponent<UIButton>();
            a.ItemsDropLabel = cargo.Find("Items").GetComponent<UILabel>();
        });
        return go.Add<ModuleAircraftCommonUI>(m =>
        {
            m.UIContainers = new[] { common };
            m.SubModules = new SubModuleUI[] { go.GetComponent<SubModuleAirdropUI>() };
            // Pilot mode shows the in-person button and keeps every shelf. Autopilot and search
            // camera hide the cargo shelf.
            m.ModesParams = new[] {
                new ModuleAircraftCommonUI.ModeParams { UIMechanism = PanelGame.UIMechanism.AircraftPilot, ShowInPersonButton = true, HideShelfTypes = new Shelf[0] },
                new ModuleAircraftCommonUI.ModeParams { UIMechanism = PanelGame.UIMechanism.AircraftAutoPilot, HideShelfTypes = new[] { Shelf.Cargo } },
                new ModuleAircraftCommonUI.ModeParams { UIMechanism = PanelGame.UIMechanism.AircraftSearchCam, HideShelfTypes = new[] { Shelf.Cargo } } };
            m.HUD = hud;
            // Indices 0 to 2 follow the order in which MultiDrawer creates the generic buttons:
            // pilot, autopilot, search camera.
            m.PilotModeButton = multi.GenericBttns[0];
            m.AutoPilotModeButton = multi.GenericBttns[1];
            m.SearchCamModeButton = multi.GenericBttns[2];
            m.MiscDrawer = misc;
            m.MiscArrows = new[] { miscArrow };
            m.MiscItemsPanel = miscPanel.Add<UIDraggablePanel>();
            m.MiscButtons = miscButtons;
            m.EnginesButtons = engines;
            m.EnginesLightsON = enginesOn;
            m.EnginesLightsOFF = enginesOff;
            m.HiddenMiscButtonsParent = hidden.transform;
            m.VectorIcon = vectorIcon.transform;
            m.VectorIconSprite = vectorIcon.Add<UISprite>();
            m.ElevationIcon = elevationIcon.transform;
            m.ElevationIconSprite = elevationIcon.Add<UISprite>();
            m.InPersonButton = Button(common, "InPerson", "IN PERSON", go, "OnSwitchAircraftToInPerson").gameObject;
            m.MultipurposeDrawer = multi;
            m.ToggleHUDButton = hudToggle.GetComponent<UIButtonMessage>();
            m.ToggleHUDLight = Obj("Light", hudToggle).Add<UISprite>();
            m.CycleScreensButton = cycle.GetComponent<UIButtonMessage>();
            m.CycleScreensLabel = LabelOf(m.CycleScreensButton);
            m.AIFlyingMessage = Mark(common, "AIFlying", false, "AUTOPILOT FLYING: YOUR CONTROLS AFTER TAKE-OFF");
        });
    }

    // a HUD (the cockpit's, the panel's): gyro tape, speed, altitude, heading
    public static HeadsUpDisplay HUDOf(GameObject go)
    {
        GameObject container = Obj("HUDContainer", go);
        GameObject gyro = Obj("Gyro", container);
        // The speed, altitude and heading labels sit in HUDContainer; the gyro tape sits under
        // Gyro inside the same container.
        return go.Add<HeadsUpDisplay>(h =>
        {
            h.HUDContainer = container;
            h.GyroTapeMaxMoveIntervals = 3;
            h.GyroTapeValPerInterval = 10;
            h.GyroTapeTextMidLineIdx = 5;
            h.Gyro = gyro.transform;
            h.GyroTape = Obj("GyroTape", gyro).Add<UILabel>();
            h.SpeedLabel = Obj("Speed", container).Add<UILabel>();
            h.AltitudeLabel = Obj("Altitude", container).Add<UILabel>();
            h.HeadingLabel = Obj("Heading", container).Add<UILabel>();
        });
    }

    // a button with a back, a lit front and a label, its message to receiver's function
    static ButtonGeneric Generic(GameObject parent, string name, string label, GameObject receiver, string function)
    {
        UIButtonMessage message = Button(parent, name, label, receiver, function);
        return message.gameObject.Add<ButtonGeneric>(b =>
        {
            b.BttnMessage = message;
            b.Label = LabelOf(message);
            // The back sprite lives on the button object itself; the single front sprite is a
            // Light child.
            b.Back = message.gameObject.Add<UISprite>();
            b.FrontSprites = new[] { Obj("Light", message.gameObject).Add<UISprite>() };
        });
    }

    // The multipurpose drawer, deploying leftwards: the cargo shelf (fixed buttons: prepare the airdrop, drop, the
    // number of items dragged) and the modes shelf (the generic buttons given to it: pilot, autopilot, search camera).
    static MultiDrawerShelves MultiDrawer(GameObject go, GameObject module)
    {
        const float half = 27f, bttnHalf = 55f, border = 13f;
        // Three buttons of 2 × 55 px plus a 13 px border: 3 × 110 + 13 = 343 px.
        float cargoWidth = 3 * 2 * bttnHalf + border;
        MultiDrawerShelves.ShelfData cargo = ShelfOf(go, Shelf.Cargo, cargoWidth, half, 0);
        Transform cargoBttns = cargo.BttnsContainer;
        ButtonGeneric prepare = Generic(cargoBttns.gameObject, "Prepare", "PREPARE AIRDROP", null, "OnPrepareAirdrop");
        ButtonGeneric drop = Generic(cargoBttns.gameObject, "Drop", "DROP", null, "OnAirdrop");
        // The prepare button sits one button width (110 px) left of the container's middle, and
        // the items label one width to the right.
        prepare.transform.localPosition = new Vector3(-2 * bttnHalf, 0, 0);
        GameObject dropItems = Obj("Items", cargoBttns.gameObject, new Vector3(2 * bttnHalf, 0, 0));
        dropItems.Add<UILabel>();
        // Dragging over the items count sends OnItemsToDrop to the aircraft module.
        dropItems.Add<AxSimpleDrag>(d => { d.Receiver.ReceiverObject = module; d.Receiver.FunctionName = "OnItemsToDrop"; });
        cargo.FixedBttns = new[] { prepare, drop };
        // The modes shelf gets width 0 and depth 10 for its buttons' back; its buttons come from
        // GenericBttns.
        MultiDrawerShelves.ShelfData modes = ShelfOf(go, Shelf.Modes, 0f, half, 10);
        return go.Add<MultiDrawerShelves>(m =>
        {
            m.Shelves = new[] { cargo, modes };
            m.GenericBttns = new[] {
                Generic(go, "Pilot", "PILOT", null, "OnSwitchToPilotMode"), Generic(go, "AutoPilot", "AUTOPILOT", null, "OnSwitchToAutoPilotMode"),
                Generic(go, "SearchCam", "SEARCH CAMERA", null, "OnSwitchToSearchCamMode") };
            m.BackShadow = Mark(go, "BackShadow", false).transform;
            m.DrawerBttnHalfDim = half;
            m.GenericBttnHalfDim = bttnHalf;
            m.ContainerBackBorder = border;
        });
    }

    // a shelf: its drawer (its arrow extends and retracts it), its buttons' container (back and frame) behind it
    static MultiDrawerShelves.ShelfData ShelfOf(GameObject multi, Shelf type, float width, float half, int depth)
    {
        GameObject drawer = Obj(type.ToString(), multi);
        TweenPosition tween = drawer.Add<TweenPosition>(t =>
        {
            // The drawer rests one drawer button width (2 × 27 = 54 px) left of the multipurpose
            // drawer and extends left by the shelf's width. For cargo that is from x -54 to -54 -
            // 343 = -397. A zero-width shelf's from and to match.
            t.from = new Vector3(-2 * half, 0, 0);
            t.to = new Vector3(-2 * half - width, 0, 0);
            t.duration = 0.3f;
            t.enabled = false;
        });
        Button(drawer, "Arrow", "", multi, "OnExtendRetractShelf");
        // The buttons sit half a shelf plus half a drawer button to the drawer's right, e.g. 343 ×
        // 0.5 + 27 = 198.5 px for cargo, so they fill the gap the drawer opens.
        GameObject bttns = Obj("Buttons", drawer, new Vector3(width * 0.5f + half, 0, 0));
        return new MultiDrawerShelves.ShelfData
        {
            TypeShelf = type,
            Drawer = drawer.Add<DrawerShelf>(d => d.Tweener = tween),
            ContainerBack = Mark(bttns, "Back", true).transform,
            ContainerFrame = Mark(bttns, "Frame", true).transform,
            FixedBttns = new ButtonGeneric[0],
            DepthBttnsBack = depth
        };
    }

    // The vehicle's module: steering joystick and wheel, throttle, brakes held, auto-brakes and reverse with their
    // lights, in-person button, free look, lights, cargo transfer and trailer coupling buttons (blinking when asked).
    static ModuleVehicleUI VehicleModule(GameObject go)
    {
        GameObject controls = Obj("Controls", go);
        Func<string, string, string, Vector3, UIButtonMessage> button = (name, label, function, pos) =>
        {
            UIButtonMessage b = Button(controls, name, label, null, function);
            b.transform.localPosition = pos;
            return b;
        };
        // Like the plain helper, but the button messages target and gets a sprite with a disabled
        // ping-pong colour tween of 0.5 s toward the given colour, so it blinks only when the
        // module enables the tween.
        Func<string, string, GameObject, string, Vector3, TweenColor> blinking = (name, label, target, function, pos) =>
        {
            UIButtonMessage b = button(name, label, function, pos);
            b.target = target;
            b.gameObject.Add<UISprite>();
            return b.gameObject.Add<TweenColor>(t => { t.style = UITweener.Style.PingPong; t.duration = 0.5f; t.to = new Color(1f, 0.9f, 0f, 1f); t.enabled = false; });
        };
        // As for the aircraft, press-and-release makes these brakes act only while held.
        UIButtonMessage brakes = button("Brakes", "BRAKES", "ReceiveBrakesInput", new Vector3(560, -150, 0));
        brakes.trigger = UIButtonMessage.Trigger.OnPressAndRelease;
        UIButtonMessage autoBrakes = button("AutoBrakes", "AUTO BRAKES", "ReceiveAutoBrakesInput", new Vector3(560, -100, 0));
        UIButtonMessage reverse = button("Reverse", "REVERSE", "ReceiveReverseInput", new Vector3(560, -50, 0));
        TweenColor cargo = blinking("CargoTransfer", "TRANSFER CARGO", null, "OnReceiveCargoTransferOrder", new Vector3(0, -200, 0));
        // The coupling message goes to the module object; the cargo transfer button's target is
        // left null.
        TweenColor trailer = blinking("TrailerCoupling", "TRAILER", go, "OnReceiveCouplingOrder", new Vector3(0, -200, 0));
        return go.Add<ModuleVehicleUI>(m =>
        {
            m.UIContainers = new[] { controls };
            // Steering uses x only, from -1 to 1, and recentres. The wheel transform sits at the
            // same place as the joystick.
            m.SteerJoystick = Joystick(controls, "Steer", new Vector3(-480, -240, 0), "ReceiveSteerInput", new Vector2(-1, 0), new Vector2(1, 0), true);
            m.SteerLabel = Obj("SteerLabel", controls, new Vector3(-480, -160, 0)).Add<UILabel>();
            m.Steering = Obj("Wheel", controls, new Vector3(-480, -240, 0)).transform;
            // Unlike the aircraft's, this throttle spans -1..1 and recentres when released.
            m.ThrottleJoystick = Joystick(controls, "Throttle", new Vector3(480, -280, 0), "ReceiveThrottleInput", new Vector2(0, -1), new Vector2(0, 1), true);
            m.BrakesButton = brakes;
            m.AutoBrakesButton = autoBrakes;
            m.AutoBrakesLight = Obj("Light", autoBrakes.gameObject).Add<UISprite>();
            m.ReverseButton = reverse;
            m.ReverseLight = Obj("Light", reverse.gameObject).Add<UISprite>();
            // The in-person message targets the module object; the module keeps the UIButton on
            // the same object.
            m.InPersonButton = button("InPerson", "IN PERSON", "OnSwitchVehicleToInPerson", new Vector3(560, 100, 0)).Set(b => b.target = go).GetComponent<UIButton>();
            m.FreeLookCheckbox = Obj("FreeLook", controls, new Vector3(560, 150, 0)).Add<UICheckbox>(c => { c.startsChecked = false; c.functionName = "ReceiveFreeLookInput"; });
            // A generic button with no function name.
            m.LightsButton = Generic(controls, "Lights", "LIGHTS", null, "");
            m.CargoTransferButton = cargo.GetComponent<UIButtonMessage>();
            m.CargoTransferTween = cargo;
            m.TrailerCouplingButton = trailer.GetComponent<UIButtonMessage>();
            m.TrailerCouplingTween = trailer;
        });
    }
}
