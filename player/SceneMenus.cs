// The UI: UIManager, the main menu (PanelMenus) with its free-flight menu and all its widgets (FLY), the message box,
// the fade; the game panel and the in-game menu (SceneGame.cs).
using UnityEngine;
using T = FFParamType;
using FF = MenuFreeFlight;

public static partial class Scene
{
    /// <summary>
    /// Builds the UI root and everything under it; the root stays inactive until Build activates
    /// the roots, so no component's Awake runs while fields are still being set here.
    /// </summary>
    static void BuildMenus(MissionsManager missionsMng)
    {
        GameObject ui = Obj("UI");
        UIRoot root = ui.Add<UIRoot>();
        GameObject menus = Obj("Menus", ui);
        GameObject tabs = Obj("Tabs", menus);
        // The tab's checkbox sends OnMenuCheckbox to the UI object, which gets its UIManager at
        // the end of this method; a target is a GameObject, so it can be wired before its receiver
        // exists.
        UICheckbox tab = Obj("FreeFlight", tabs).Add<UICheckbox>(c => { c.startsChecked = false; c.eventReceiver = ui; c.functionName = "OnMenuCheckbox"; });
        MenuFreeFlight freeFlight = FreeFlightMenu(Obj("FreeFlight", menus), tab);
        Button(freeFlight.gameObject, "Fly", "FLY", ui, "OnFly");
        PanelMenus mainMenu = menus.Add<PanelMenus>(p => { p.Root = root; p.ItemsLeftAnchor = new[] { tabs.transform }; });
        // Deactivated after its parts are built, so the main menu stays hidden when the UI root is
        // activated.
        menus.SetActive(false);

        GameObject msg = Obj("Message", ui);
        UILabel msgLabel = Obj("Label", msg).Add<UILabel>();
        // Kept so UIManager can show or hide the unlock button on its own; the close button needs
        // no reference.
        GameObject confirm = Button(msg, "Confirm", "UNLOCK", ui, "OnConfirmUnlock").gameObject;
        Button(msg, "Close", "CLOSE", ui, "OnCloseMessage");
        // Fully transparent black at the start.
        UISprite fade = Obj("Fade", ui).Add<UISprite>(s => s.color = new Color(0f, 0f, 0f, 0f));

        PanelGame gamePanel = GamePanel(ui);
        GameObject inGameMenu = Obj("InGameMenu", ui);
        Button(inGameMenu, "Resume", "RESUME", ui, "OnResume");
        Button(inGameMenu, "Leave", "LEAVE", ui, "OnLeave");
        Obj("Opacity", inGameMenu).Add<UISlider>(s => { s.eventReceiver = ui; s.functionName = "OnUIAlpha"; });

        // Added last, once every panel and widget it refers to exists.
        ui.Add<UIManager>(m =>
        {
            m.MissionsMng = missionsMng;
            m.MainMenu = mainMenu;
            m.FreeFlightMenu = freeFlight;
            m.GamePanel = gamePanel;
            m.InGameMenu = inGameMenu;
            m.MessageBox = msg;
            m.MessageLabel = msgLabel;
            m.MessageConfirm = confirm;
            m.FadeSprite = fade;
        });
    }

    /// <summary>
    /// Builds the free-flight menu's widgets, collects them into item arrays, and hands everything
    /// to one MenuFreeFlight; every button sends its message to ff, which gets that component at
    /// the end.
    /// </summary>
    static MenuFreeFlight FreeFlightMenu(GameObject ff, UICheckbox tab)
    {
        // the selected item's params: its name, a container per kind (an aircraft's and a vehicle's usage in theirs), the custom items (below)
        GameObject prms = Obj("Params", ff);
        UILabel crtName = Obj("Name", prms).Add<UILabel>();
        Button(prms, "Close", "CLOSE", ff, "OnCloseConfigurableParams");
        // Index order matters: 0 aircraft and 1 vehicle, the only containers with a stats label,
        // then 2 start location, 3 preset (which holds the epilepsy note) and 4 auto systems.
        FF.ParamsContainer[] containers = {
            Container(prms, "Aircraft", true), Container(prms, "Vehicle", true), Container(prms, "StartLoc", false),
            Container(prms, "Preset", false), Container(prms, "AutoSystems", false) };
        // Each usage row goes inside the container of its kind, so it is shown with that kind's
        // params.
        GameObject acUsage = Obj("Usage", containers[0].Container), vhUsage = Obj("Usage", containers[1].Container);    // a type's usage with its params
        GameObject acs = Obj("Aircraft", ff);
        FF.AircraftItem[] aircraft = {
            Controllable<FF.AircraftItem>(acs, "Turboprop", ff, "OnSelectAircraft", "TURBOPROP", "Turboprop", false, "SPEED {S600}\nRANGE {D3800}",
                                          Prm(T.LocationDefault), Prm(T.ItemPlanePackages), Prm(T.ItemLivery, "Grey"), Prm(T.ItemSearchCamera)),
            Controllable<FF.AircraftItem>(acs, "VTOL", ff, "OnSelectAircraft", "VTOL", "VTOL", false, "SPEED {S1100}\nRANGE {D1800}", Prm(T.LocationDefault)),
            Controllable<FF.AircraftItem>(acs, "TiltWing", ff, "OnSelectAircraft", "TILTWING", "TiltWing", false, "SPEED {S500}\nRANGE {D1500}",
                                          Prm(T.LocationDefault), Prm(T.ItemPlanePackages)),
            Controllable<FF.AircraftItem>(acs, "Gunship", ff, "OnSelectAircraft", "GUNSHIP", "Gunship", true, "SPEED {S550}\nRANGE {D3000}",
                                          Prm(T.LocationDefault), Prm(T.ItemSearchCamera)) };
        // All three usage buttons send the same OnAircraftUsage; the button passed with the
        // message tells them apart.
        UIButtonMessage acStart = Button(acUsage, "StartWith", "START WITH", ff, "OnAircraftUsage");
        UIButtonMessage acParked = Button(acUsage, "Parked", "PARKED", ff, "OnAircraftUsage");
        UIButtonMessage acNotUsed = Button(acUsage, "NotUsed", "NOT USED", ff, "OnAircraftUsage");
        // The usage highlight starts on START WITH and is active.
        GameObject acUsageHl = Mark(acStart.gameObject, "Highlight", true);
        // Placed 30 units above the aircraft list.
        GameObject markerStart = Mark(acs, "MarkerStart", true, "NOW STARTING");
        markerStart.transform.localPosition = new Vector3(0f, 30f, 0f);

        GameObject vhs = Obj("Vehicles", ff);
        // This order also matches VehicleKind's order: Truck4x4, Flatbed, APC, Truck8x8.
        FF.VehicleItem[] vehicles = {   // MenuFreeFlight's order: 4x4, flatbed, APC, 8x8
            Controllable<FF.VehicleItem>(vhs, "Truck4x4", ff, "OnSelectVehicle", "4X4", "Truck4x4", false, "SPEED {S130}", Prm(T.LocationDefault), Prm(T.Item4x4Parachute)),
            Controllable<FF.VehicleItem>(vhs, "Flatbed", ff, "OnSelectVehicle", "FLATBED", "Flatbed", false, "SPEED {S100}", Prm(T.LocationDefault), Prm(T.ItemTruckPackages)),
            Controllable<FF.VehicleItem>(vhs, "APC", ff, "OnSelectVehicle", "APC", "APC", true, "SPEED {S90}", Prm(T.LocationDefault), Prm(T.ItemAPCParachute)),
            Controllable<FF.VehicleItem>(vhs, "Truck8x8", ff, "OnSelectVehicle", "8X8", "Truck8x8", false, "SPEED {S90}", Prm(T.LocationDefault), Prm(T.ItemPlatformTrailer)) };
        // As with the aircraft, one message for all three, told apart by the button.
        UIButtonMessage vhInside = Button(vhUsage, "Inside", "INSIDE AIRCRAFT", ff, "OnVehicleUsage");
        UIButtonMessage vhParked = Button(vhUsage, "Parked", "PARKED", ff, "OnVehicleUsage");
        UIButtonMessage vhNotUsed = Button(vhUsage, "NotUsed", "NOT USED", ff, "OnVehicleUsage");

        GameObject locs = Obj("StartLocs", ff);
        // Each start location carries a runway param of "1"; South Bay starts locked.
        FF.StartLocItem[] startLocs = {
            Item<FF.StartLocItem>(locs, "North", ff, "OnSelectStartLoc", "NORTH FIELD", "AirportNorth", false, Prm(T.LocationRunway, "1")),
            Item<FF.StartLocItem>(locs, "South", ff, "OnSelectStartLoc", "SOUTH BAY", "AirportSouth", true, Prm(T.LocationRunway, "1")) };

        GameObject presets = Obj("Presets", ff);
        // Each preset's int id becomes both its time-of-day id and its weather id; only the night
        // storm has a nonzero lightning value and an unlock id, and it starts locked.
        FF.TimeOfDayItem[] timesOfDay = {
            Preset(presets, "Morning", ff, "MORNING", "", false, 1, "0.0000", "Season_0"),
            Preset(presets, "Windy", ff, "WINDY AFTERNOON", "", false, 2, "0.0000", "Season_1"),
            Preset(presets, "Storm", ff, "NIGHT STORM", "NightStorm", true, 3, "0.5000", "Season_2"),
            Preset(presets, "Night", ff, "CLEAR NIGHT", "", false, 4, "0.0000", "Season_2") };
        // Its local y of -40 matches WindVectorsBaseY below.
        UISprite windVectors = Obj("WindVectors", presets, new Vector3(200f, -40f, 0f)).Add<UISprite>();

        GameObject systems = Obj("Systems", ff);
        FF.ConfigurableItem[] systemItems = {
            Item<FF.ConfigurableItem>(systems, "AutoSystems", ff, "OnSelectAutoSys", "AUTO SYSTEMS", "", false, Prm(T.ItemAutoPilot), Prm(T.ItemAutoReturn)) };

        // Placed under container 3, the preset one, and starts hidden.
        GameObject epilepsyNote = Mark(containers[3].Container, "EpilepsyNote", false, "LIGHTNING FLASHES: EPILEPSY WARNING");

        GameObject items = Obj("Items", prms);
        // Shared highlights, one per group: every livery, location and season item points to the
        // same object, so one marker moves between the group's buttons.
        GameObject liveryUsed = Mark(items, "LiveryUsed", false), locUsed = Mark(items, "LocUsed", false), seasonUsed = Mark(items, "SeasonUsed", false);
        // Runway 1's buttons are placed 120 units left and runway 2's 120 units right; the first
        // container is passed to the menu below.
        GameObject rw1 = Obj("Runway1", items, new Vector3(-120f, 0f, 0f)), rw2 = Obj("Runway2", items, new Vector3(120f, 0f, 0f));
        // Grouped items share a highlight and set preventUncheck, so the current choice of a group
        // can't be cleared; runway values are signed, such as 1 and -1 for runway 1, 10 and -10
        // for its approaches, 20 and -20 for runway 2's. Only AutoPilot is used by default, and
        // with a null highlight it gets its own.
        FF.CustomItem[] customItems = {
            Custom(items, "Packages", ff, "PACKAGES", "Package", T.ItemPlanePackages),
            Custom(items, "SearchCamera", ff, "SEARCH CAMERA", "SearchCamera", T.ItemSearchCamera),
            Custom(items, "LiveryGrey", ff, "TURBOPROP GREY", "Grey", T.ItemLivery, liveryUsed, true),
            Custom(items, "LiveryDesert", ff, "TURBOPROP DESERT", "Desert", T.ItemLivery, liveryUsed, true),
            Custom(items, "Parachute4x4", ff, "PARACHUTE", "Parachute", T.Item4x4Parachute),
            Custom(items, "ParachuteAPC", ff, "PARACHUTE", "Parachute", T.ItemAPCParachute),
            Custom(items, "TruckPackages", ff, "PACKAGES", "Package", T.ItemTruckPackages),
            Custom(items, "Trailer", ff, "PLATFORM TRAILER", "PlatformTrailer", T.ItemPlatformTrailer),
            Custom(rw1, "On", ff, "RUNWAY", "1", T.LocationRunway, locUsed, true),
            Custom(rw1, "OnBack", ff, "RUNWAY", "-1", T.LocationRunway, locUsed, true),
            Custom(rw1, "Approach", ff, "RUNWAY", "10", T.LocationRunway, locUsed, true),
            Custom(rw1, "ApproachBack", ff, "RUNWAY", "-10", T.LocationRunway, locUsed, true),
            Custom(rw2, "On", ff, "RUNWAY", "2", T.LocationRunway, locUsed, true),
            Custom(rw2, "OnBack", ff, "RUNWAY", "-2", T.LocationRunway, locUsed, true),
            Custom(rw2, "Approach", ff, "RUNWAY", "20", T.LocationRunway, locUsed, true),
            Custom(rw2, "ApproachBack", ff, "RUNWAY", "-20", T.LocationRunway, locUsed, true),
            Custom(items, "HighAbove", ff, "HIGH ABOVE", "HighAbove", T.LocationRunway, locUsed, true),
            Custom(items, "StandsEngON", ff, "STANDS, ENGINES ON", "StandsEngON", T.LocationRunway, locUsed, true),
            Custom(items, "StandsEngOFF", ff, "STANDS", "StandsEngOFF", T.LocationRunway, locUsed, true),
            Slider(items, "WindStrength", ff, "WIND STRENGTH", T.PresetWindStrength, "OnWindStrength"),
            Slider(items, "WindDirection", ff, "WIND DIRECTION", T.PresetWindDirection, "OnWindDirection"),
            Slider(items, "Lightning", ff, "LIGHTNING", T.PresetLightningFrequency, "OnLightningFreq"),
            Custom(items, "Summer", ff, "SPRING-SUMMER", "Season_0", T.PresetSeason, seasonUsed, true),
            Custom(items, "Autumn", ff, "AUTUMN", "Season_1", T.PresetSeason, seasonUsed, true),
            Custom(items, "Winter", ff, "WINTER", "Season_2", T.PresetSeason, seasonUsed, true),
            Custom(items, "AutoPilot", ff, "AUTOPILOT", "AutoPilot", T.ItemAutoPilot, null, true, true),
            Custom(items, "AutoReturn", ff, "AUTO RETURN", "AutoReturn", T.ItemAutoReturn) };

        // Active from the start.
        GameObject inPersonNote = Mark(ff, "InPersonNote", true, "VEHICLES: UNLOCK 'IN PERSON' FIRST");
        MenuFreeFlight menu = ff.Add<MenuFreeFlight>(m =>
        {
            m.MenuCheckbox = tab;
            m.ParamsCrtName = crtName;
            m.ParamsContainers = containers;
            m.AircraftItems = aircraft;
            m.AircraftStartWith = acStart.GetComponent<UIButton>();
            m.AircraftParked = acParked.GetComponent<UIButton>();
            m.AircraftParkedLabel = LabelOf(acParked);
            m.AircraftNotUsed = acNotUsed.GetComponent<UIButton>();
            m.HighlightAircraftUsage = acUsageHl.transform;
            m.MarkerStartAircraft = markerStart.transform;
            m.VehicleItems = vehicles;
            m.VehicleInsideAircraft = vhInside.GetComponent<UIButton>();
            m.VehicleParked = vhParked.GetComponent<UIButton>();
            m.VehicleParkedLabel = LabelOf(vhParked);
            m.VehicleNotUsed = vhNotUsed.GetComponent<UIButton>();
            // The vehicle usage highlight starts on PARKED, unlike the aircraft one, which starts
            // on START WITH.
            m.HighlightVehicleUsage = Mark(vhParked.gameObject, "Highlight", true).transform;
            m.StartLocItems = startLocs;
            m.HighlightStartLoc = Mark(locs, "Highlight", true).transform;
            m.FirstRunwayBttnsContainer = rw1.transform;
            m.TimeOfDayItems = timesOfDay;
            m.HighlightTimeOfDay = Mark(presets, "Highlight", true).transform;
            m.WindVectors = windVectors;
            // These three agree: a base y of -40, a maximum length of 80, and 1/80 = 0.0125 as the
            // inverse of the regular length.
            m.WindVectorsBaseY = -40f;
            m.WindVectorsMaxLen = 80f;
            m.WindVectorsRegularLenInv = 1f / 80f;
            m.SystemItems = systemItems;
            m.CustomItems = customItems;
            m.InPersonNote = inPersonNote;
            m.EpilepsyNote = epilepsyNote;
        });
        // Hidden after its component is added; nothing under the inactive UI root has woken yet.
        ff.SetActive(false);
        return menu;
    }

    /// <summary>
    /// An empty value by default; only some callers give one, such as a livery name or a runway
    /// number.
    /// </summary>
    static FFParam Prm(FFParamType type, string value = "")
    {
        return new FFParam { PType = type, PValue = value };
    }

    // a button sending function(button) to target, with its label
    static UIButtonMessage Button(GameObject parent, string objName, string label, GameObject target, string function)
    {
        // Each button is an object with a UIButton, a child named "Label" with the text, and a
        // UIButtonMessage to the target; LabelOf relies on that child's name.
        GameObject go = Obj(objName, parent);
        go.Add<UIButton>();
        Obj("Label", go).Add<UILabel>(l => l.text = label);
        return go.Add<UIButtonMessage>(b => { b.target = target; b.functionName = function; });
    }

    static UILabel LabelOf(UIButtonMessage button)
    {
        // Transform.Find returns null when there is no "Label" child, and GetComponent then
        // throws; buttons made by Button always have one.
        return button.transform.Find("Label").GetComponent<UILabel>();
    }

    // a sprite (highlight, marker, lock, note), with a text when given
    static GameObject Mark(GameObject parent, string objName, bool active, string text = null)
    {
        GameObject go = Obj(objName, parent);
        go.Add<UISprite>();
        if (text != null)
            Obj("Label", go).Add<UILabel>(l => l.text = text);
        // Set after the label child is added, so an inactive mark holds its label hidden too.
        go.SetActive(active);
        return go;
    }

    static I Item<I>(GameObject parent, string objName, GameObject menu, string function, string name, string unlockId, bool locked,
                     params FFParam[] prms) where I : FF.ConfigurableItem, new()
    {
        // The item's button shows its name and sends the given function to the menu.
        I item = new I { Name = name, UnlockId = unlockId, Params = prms, Button = Button(parent, objName, name, menu, function) };
        // A lock sprite, active, on the button itself.
        if (locked)
            item.Lock = Mark(item.Button.gameObject, "Lock", true);
        return item;
    }

    static I Controllable<I>(GameObject parent, string objName, GameObject menu, string function, string name, string unlockId, bool locked,
                             string stats, params FFParam[] prms) where I : FF.ControllableItem, new()
    {
        I item = Item<I>(parent, objName, menu, function, name, unlockId, locked, prms);
        // The "Used" mark starts hidden under the button.
        item.Highlight = Mark(item.Button.gameObject, "Used", false);
        item.Stats = stats;
        return item;
    }

    static FF.TimeOfDayItem Preset(GameObject parent, string objName, GameObject menu, string name, string unlockId, bool locked, int id,
                                   string lightning, string season)
    {
        FF.TimeOfDayItem item = Item<FF.TimeOfDayItem>(parent, objName, menu, "OnSelectTimeOfDay", name, unlockId, locked,
            Prm(T.PresetWindStrength), Prm(T.PresetWindDirection), Prm(T.PresetLightningFrequency, lightning), Prm(T.PresetSeason, season));
        // For example, CLEAR NIGHT gets 4 for both ids.
        item.TimeOfDayUniqueId = item.WeatherUniqueId = id;
        return item;
    }

    static FF.ParamsContainer Container(GameObject parent, string objName, bool stats)
    {
        GameObject go = Obj(objName, parent);
        // The stats label exists only when stats is true, else the field is null.
        return new FF.ParamsContainer { Container = go, StatsValues = stats ? Obj("Stats", go).Add<UILabel>() : null };
    }

    // a toggled item; highlight: shared by a group (one of them on), else its own
    static FF.CustomItem Custom(GameObject parent, string objName, GameObject menu, string name, string unlockId, FFParamType type,
                                GameObject highlight = null, bool preventUncheck = false, bool byDefault = false)
    {
        // Every custom item sends the same OnSelectCustomItem, told apart by its button.
        UIButtonMessage button = Button(parent, objName, name, menu, "OnSelectCustomItem");
        // With no shared highlight given, the item gets its own hidden "Used" mark.
        return new FF.CustomItem { Button = button, Name = name, UnlockId = unlockId, ItemType = type, PreventUncheck = preventUncheck,
                                   ToUseByDefault = byDefault, Highlight = highlight ?? Mark(button.gameObject, "Used", false) };
    }

    // a value dragged along its bar (the direction: its arrow turned)
    static FF.CustomItem Slider(GameObject parent, string objName, GameObject menu, string name, FFParamType type, string dragFunction)
    {
        // A slider has no child button: its UIButtonMessage goes on the slider object itself.
        GameObject go = Obj(objName, parent);
        Obj("Label", go).Add<UILabel>(l => l.text = name);
        GameObject bar = Mark(go, "Bar", true);
        // Dragging sends the slider's own function, such as OnWindStrength, to the menu.
        go.Add<AxSimpleDrag>(d => { d.Receiver.ReceiverObject = menu; d.Receiver.FunctionName = dragFunction; });
        // Disabled, so a click doesn't select the slider as a custom item, while the item still
        // has a Button like the others.
        UIButtonMessage button = go.Add<UIButtonMessage>(b => { b.target = menu; b.functionName = "OnSelectCustomItem"; b.enabled = false; });
        // The always-active bar serves as its highlight, and an empty unlock id.
        return new FF.CustomItem { Button = button, Name = name, UnlockId = "", ItemType = type, Highlight = bar, ValueSlider = true };
    }
}
