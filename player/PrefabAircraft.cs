// What an aircraft prefab needs to fly: physics with its engines, wheels, gear clip and flaps, the pilot's input with
// its aux commands, sounds, lights, damage events, and the cockpit with its levers, lights, HUD and screen slots;
// also the cockpit screens' prefabs and the screens presets of the aircraft's VehiclePrepPrms.
using System;
using UnityEngine;

public enum AircraftKind
{
    Turboprop,
    VTOL,       // thrust vectoring nozzles
    TiltWing
}

public static partial class Scene
{
    /// <summary>
    /// Resource paths of the four cockpit screens; the order matters, because CockpitScreenPrefabs
    /// builds ECAM, GYRO, HSI and DMG at indices 0 to 3, and the indices of CockpitScreensPresets
    /// refer to these positions.
    /// </summary>
    public static readonly string[] CockpitScreensPrefabs = { "Cockpit/ScreenECAM", "Cockpit/ScreenGYRO", "Cockpit/ScreenHSI", "Cockpit/ScreenDMG" };

    /// <summary>
    /// Each row pairs an input axis name with the function called on the aircraft when that button
    /// goes down; these rows follow the engine commands in the aux array.
    /// </summary>
    static readonly string[,] AuxCommands =
    {
        { "FlapsDown", "ReceiveFlapsDownInput" }, { "FlapsUp", "ReceiveFlapsUpInput" }, { "Gear", "ReceiveGearInput" },
        { "Reversers", "ReceiveReverseInput" }, { "AutoBrakes", "ReceiveAutoBrakesInput" },
        { "ParkingBrakes", "ReceiveParkingBrakesInput" }, { "HUD", "OnToggleHUD" }
    };

    // Equips the aircraft (a prefab shell or a scene object), adding what it lacks: numEngines (1..4) engines;
    // prepName names the VehiclePrepPrms holding its cockpit screens presets.
    public static void EquipAircraft(GameObject aircraft, AircraftKind kind, int numEngines, string prepName)
    {
        // Only the first path is tested: if ECAM cannot be loaded from Resources, all four screen
        // prefabs are built before the aircraft is equipped.
        if (Resources.Load(CockpitScreensPrefabs[0]) == null)
            CockpitScreenPrefabs();
        // Picks the value for the kind: Turboprop takes the first argument, VTOL the second, and
        // any other kind the third.
        Func<float, float, float, float> pick = (turboprop, vtol, tiltWing) =>
            kind == AircraftKind.Turboprop ? turboprop : kind == AircraftKind.VTOL ? vtol : tiltWing;
        aircraft.layer = Useful.AircraftLayer;

        // a shell's body, mass, size and max speed are kept; the wing and the engines are sized for the mass
        Rigidbody rigid = aircraft.GetComponent<Rigidbody>() ?? aircraft.Add<Rigidbody>(r => r.mass = pick(20000, 7000, 9000));
        // The mass comes from the body actually on the object, so a shell's own mass drives the
        // inertia, thrust, wing area and springs below.
        float mass = rigid.mass;
        // The inertia scales with the mass: a default 20000 kg turboprop gets (980000, 1280000,
        // 720000).
        rigid.inertiaTensor = mass * new Vector3(pick(49, 9, 16), pick(64, 12, 20), pick(36, 5, 12));
        // The physics component is created by the type that matches the kind and is then used
        // through its AircraftPhysics members.
        AircraftPhysics phys = aircraft.GetComponent<AircraftPhysics>() ?? (AircraftPhysics)aircraft.AddComponent(
            kind == AircraftKind.Turboprop ? typeof(AircraftPhysics) : kind == AircraftKind.VTOL ? typeof(VTOLPhysics) : typeof(TiltWingPhysics));
        // A zero size or zero speed means unset; only then are the kind's defaults written, so a
        // shell keeps its values.
        if (phys.SizeAircraft == Vector3.zero)
            phys.SizeAircraft = new Vector3(pick(40, 9, 15), pick(14, 4, 5), pick(43, 14, 16));
        if (phys.MaxSpeedKmph == 0)
            phys.MaxSpeedKmph = pick(480, 900, 500);
        float span = phys.SizeAircraft.x;
        Animation anim = Get<Animation>(aircraft);
        // An empty 4-second clip is added under the gear clip's name only when the animation lacks
        // one.
        if (anim[AircraftPhysics.GearClipName] == null)
            anim.AddClip(new AnimationClip { name = AircraftPhysics.GearClipName, length = 4f }, AircraftPhysics.GearClipName);
        BoxCollider body = Get<BoxCollider>(aircraft);      // the fuselage, above the wheels
        body.center = new Vector3(0, 1.8f, 0);
        body.size = new Vector3(pick(4, 2, 2.5f), 2.5f, pick(14, 10, 10));

        // engines: spread along the wing (the tilt-wing's turn with it), numbered from the left
        GameObject wing = Obj("Wing", aircraft);
        var engines = new AircraftPhysics.EnginePropFan[numEngines];
        for (int i = 0; i < numEngines; i++)
        {
            // Engines sit symmetrically around the centre line: for four turboprop engines, (i -
            // 1.5) * 4.5 gives x = -6.75, -2.25, 2.25 and 6.75, while a single engine gets x = 0;
            // VTOL engines stay at z 0, the others move 1.5 forward.
            Vector3 pos = new Vector3((i - (numEngines - 1) * 0.5f) * pick(4.5f, 3, 7), 0, kind == AircraftKind.VTOL ? 0 : 1.5f);
            engines[i] = new AircraftPhysics.EnginePropFan { Trans = Obj("Engine" + (i + 1), wing, pos).transform };
        }

        // wheels: the nose's ahead of the centre of mass, the mains just behind, springs holding the weight
        float weight = mass * Useful.Gravity, suspension = 0.5f;
        // Stiffness chosen so that one spring compressed through the whole 0.5 m travel pushes 0.9
        // of the weight (spring * 0.5 = 0.9 * weight).
        float spring = 0.9f * weight / suspension;
        // The nose wheel is ahead (positive z, per kind) and the two mains sit 2.5 m to each side
        // at z -0.8, all 0.5 m under the origin; the order matches wheelsNames.
        Vector3[] wheelsPos = { new Vector3(0, -0.5f, pick(6, 4, 4.5f)), new Vector3(-2.5f, -0.5f, -0.8f), new Vector3(2.5f, -0.5f, -0.8f) };
        string[] wheelsNames = { "NoseWheel", "LeftWheel", "RightWheel" };
        var wheels = new WheelCollider[3];
        GameObject gear = Obj("Gear", aircraft);
        for (int i = 0; i < 3; i++)
        {
            wheels[i] = Obj(wheelsNames[i], gear, wheelsPos[i]).Add<WheelCollider>(w =>
            {
                w.radius = 0.6f;
                w.suspensionDistance = suspension;
                // The damper is sqrt(0.45 * k * m), about a third of 2 * sqrt(k * m) for the whole
                // mass; the target position 0.5 puts the rest point at mid-travel.
                w.suspensionSpring = new JointSpring { spring = spring, damper = Mathf.Sqrt(spring * mass * 0.45f), targetPosition = 0.5f };
            });
        }

        phys.Engines = engines;
        phys.EngineIdleRPM = pick(700, 600, 700);
        phys.EngineFullRPM = 1000;
        phys.EngineReverserRPM = pick(900, 600, 850);
        // Thrust is split per engine: total thrust is 0.35 times the weight for a turboprop, but
        // 1.3 or 1.35 times it for VTOL and tilt-wing, more than the weight.
        phys.EngineMaxThrust = weight * pick(0.35f, 1.3f, 1.35f) / numEngines;
        phys.BladeAngleReverse = -15;
        phys.PropsInterlinked = kind == AircraftKind.TiltWing;
        // Wing area is the weight divided by the kind's wing loading, so a heavier shell gets a
        // proportionally bigger wing.
        phys.WingArea = weight / pick(2180, 2750, 2940);      // wing loading, N/m2
        phys.WingSpan = span;
        phys.LiftCoef0 = pick(0.35f, 0.2f, 0.3f);
        phys.LiftSlope = pick(5, 4.5f, 5);
        phys.LiftCoefMax = pick(1.4f, 1.3f, 1.4f);
        phys.DragCoef0 = pick(0.025f, 0.03f, 0.03f);
        phys.InducedDrag = pick(0.045f, 0.06f, 0.05f);
        // The VTOL gets a single retracted detent (with zero flaps lift below); the turboprop has
        // four detents and the tilt-wing three.
        phys.FlapsDetents = kind == AircraftKind.Turboprop ? new[] { 0f, 0.25f, 0.5f, 1f } : kind == AircraftKind.VTOL ? new[] { 0f } : new[] { 0f, 0.5f, 1f };
        phys.FlapsMaxAngle = 40;
        phys.FlapsLift = pick(0.6f, 0, 0.4f);
        phys.FlapsDrag = 0.05f;
        phys.GearDrag = 0.02f;
        phys.Wheels = wheels;
        // A physics that is a VTOLPhysics gets its vectored parts: the engines' transforms on a
        // VTOL, the whole wing otherwise.
        VTOLPhysics vtol = phys as VTOLPhysics;
        if (vtol != null)
            vtol.ThrustVectorParts = kind == AircraftKind.VTOL ? Array.ConvertAll(engines, e => e.Trans) : new[] { wing.transform };

        // pilot's input: keyboard axes, and the aux commands' buttons sent to the aircraft
        var aux = new Controllable.AuxCommand[numEngines + AuxCommands.GetLength(0)];
        // The first numEngines entries are engine buttons and the rest are the AuxCommands rows:
        // with two engines the array has 9 entries, and index 2 becomes row 0, FlapsDown, calling
        // ReceiveFlapsDownInput.
        for (int i = 0; i < aux.Length; i++)
        {
            bool engine = i < numEngines;
            aux[i] = new Controllable.AuxCommand
            {
                AxisName = engine ? "Engine" + (i + 1) : AuxCommands[i - numEngines, 0],
                OnDownOnly = true,
                CommandReceiver = new Useful.EventReceivers { Target = aircraft, FunctionName = engine ? "ReceiveEngine" + (i + 1) + "Input" : AuxCommands[i - numEngines, 1] }
            };
        }
        AircraftUserInput userInput = Get<AircraftUserInput>(aircraft);
        userInput.AuxiliaryCommands = aux;
        userInput.WarningReceivers = new[] { new Useful.EventReceivers { Name = "_Reserved_PanelGame_" } };   // linked by the game panel

        AircraftSounds sounds = Get<AircraftSounds>(aircraft);
        // A 2-second silent mono clip (88200 samples at 44100 Hz), named Jet for the VTOL and
        // Turboprop otherwise.
        sounds.EngineClip = AudioClip.Create(kind == AircraftKind.VTOL ? "Jet" : "Turboprop", 88200, 1, 44100, false);

        GameObject lights = Obj("Lights", aircraft, new Vector3(0, 0, 8));
        ObjectLights objLights = Get<ObjectLights>(aircraft);
        objLights.LightSource = lights.Add<Light>();
        objLights.BulbsParticles = lights.Add<ParticleSystem>();
        // Red bulb at the left wing end, green at the right (half the span each way) and a white
        // one at (0, 2, -10).
        objLights.Bulbs = new[]
        {
            new ObjectLights.BulbLight { Color = Color.red, Location = new Vector3(-span * 0.5f, 0, 0), Size = 0.5f },
            new ObjectLights.BulbLight { Color = Color.green, Location = new Vector3(span * 0.5f, 0, 0), Size = 0.5f },
            new ObjectLights.BulbLight { Color = Color.white, Location = new Vector3(0, 2, -10), Size = 0.5f }
        };

        // damage events: slots for the mission and the panel, then the physics' malfunctions shown by the cockpit's screens
        Damageable damageable = Get<Damageable>(aircraft);
        // Each reserved slot is appended only when no receiver of that name exists yet, so
        // equipping twice adds no duplicates; the mission and panel slots get a name only, the
        // physics and cockpit slots are bound to functions on the aircraft.
        foreach (string slot in new[] { "_Reserved_Mission_", "_Reserved_PanelGame_", "_Reserved_Physics_", "_Reserved_Cockpit_" })
        {
            if (Array.Exists(damageable.DamageEventReceivers, r => r.Name == slot))
                continue;
            var receiver = new Useful.EventReceivers { Name = slot };
            if (slot == "_Reserved_Cockpit_")
                receiver.SetObjectAndFunc(aircraft, "OnViewDamageEffect");
            else if (slot == "_Reserved_Physics_")
                receiver.SetObjectAndFunc(aircraft, "OnApplyDamageEffect");
            // Append returns a larger copy, so the result must be stored back into the component.
            damageable.DamageEventReceivers = Append(damageable.DamageEventReceivers, receiver);
        }

        // Every kind except the turboprop passes true, letting the flaps lever drive thrust
        // vectoring.
        Cockpit cockpit = EquipCockpit(aircraft, numEngines, kind != AircraftKind.Turboprop);
        cockpit.NamePrepPrmsUseScrPresets = prepName;
        CamViews views = Get<CamViews>(aircraft);
        views.Cockpit = cockpit;
        views.PhysSystem = phys;
    }

    // The cockpit: sticks, pedals, thrust and engine levers, gear lever and lights, brakes and flaps levers,
    // the HUD with its captain, copilot and outside slots, and four screen slots.
    static Cockpit EquipCockpit(GameObject aircraft, int numEngines, bool thrustVectoring)
    {
        // The cabin sits 7 m ahead and 1.5 m up; the panel and pedestal positions are relative to
        // it.
        GameObject cabin = Obj("Cockpit", aircraft, new Vector3(0, 1.5f, 7));
        GameObject panel = Obj("Panel", cabin, new Vector3(0, 0.3f, 0.8f));
        GameObject pedestal = Obj("Pedestal", cabin, new Vector3(0, -0.2f, 0.4f));
        Func<string, GameObject, Vector3, Transform> part = (name, parent, pos) => Obj(name, parent, pos).transform;
        var thrustLevers = new Transform[numEngines];
        var engineLevers = new Transform[numEngines];
        for (int i = 0; i < numEngines; i++)
        {
            // Levers are spaced 5 cm apart in x, and each engine lever sits 0.2 m behind its
            // thrust lever.
            thrustLevers[i] = part("ThrustLever" + (i + 1), pedestal, new Vector3(0.05f * i, 0, 0));
            engineLevers[i] = part("EngineLever" + (i + 1), pedestal, new Vector3(0.05f * i, 0, -0.2f));
        }

        HeadsUpDisplay hud = HUDOf(Obj("HUD", cabin));
        // Each HUD slot gets its own Combiner object under the given parent with a Pivot child at
        // its origin; RetractedAngleX is 80 in the cabin and 0 for the outside slot.
        Func<Cockpit.HUDPivot, GameObject, Vector3, float, Cockpit.SlotHUD> hudSlot = (type, parent, pos, retracted) => new Cockpit.SlotHUD
        {
            TypePivot = type,
            Pivot = part("Pivot", Obj("Combiner" + type, parent, pos), Vector3.zero),
            RetractedAngleX = retracted
        };

        // Set configures the found or newly added Cockpit inline and returns it, which
        // EquipAircraft then uses.
        return Get<Cockpit>(aircraft).Set(c =>
        {
            c.CockpitTransform = cabin.transform;
            c.VariousButtons = Obj("VariousButtons", panel);
            c.RollPitchHandleType = Cockpit.RollPitchHandle.Stick;
            c.Sticks = new[] { part("StickCaptain", cabin, new Vector3(-0.6f, -0.3f, 0.3f)), part("StickCopilot", cabin, new Vector3(0.6f, -0.3f, 0.3f)) };
            c.Pedals = new[] { part("PedalLeft", cabin, new Vector3(-0.15f, -0.6f, 0.6f)), part("PedalRight", cabin, new Vector3(0.15f, -0.6f, 0.6f)) };
            c.ThrustLevers = thrustLevers;
            c.ThrustLeversMotion = Cockpit.LeverMotion.AngularX;
            c.ThrustIdleAngleX = 0;
            c.ThrustFullAngleX = 40;
            // Reverse lies below idle: the lever sweeps from -20 (reverse) through 0 (idle) to 40
            // (full).
            c.ThrustReverseAngleX = -20;
            c.EngineButtonLevers = engineLevers;
            c.EngineOffAngleX = 0;
            c.EngineOnAngleX = 30;
            c.GearLever = part("GearLever", panel, new Vector3(0.3f, -0.1f, 0));
            c.GearDownAngleX = 30;
            c.GearUpAngleX = -30;
            c.GearDownLight = Obj("GearDownLight", panel, new Vector3(0.35f, 0, 0)).Add<UISprite>();
            c.GearUnlockLight = Obj("GearUnlockLight", panel, new Vector3(0.35f, 0.05f, 0)).Add<UISprite>();
            c.BrakesLever = part("BrakesLever", pedestal, new Vector3(-0.1f, 0, 0));
            c.BrakesOffAngle = 0;
            // At 120 degrees per second the brakes lever travels from 0 to 60 in half a second.
            c.BrakesOnAngle = 60;
            c.BrakesAngSpeed = 120;
            c.FlapsLever = part("FlapsLever", pedestal, new Vector3(0.25f, 0, 0));
            c.FlapsNoneAngleX = 0;
            c.FlapsFullAngleX = 40;
            c.UseFlapsLeverThurstVectoring = thrustVectoring;
            c.LeversAngSpeed = 60;
            c.LeversLinearSpeed = 0.2f;
            c.HUD = hud;
            c.SlotsHUDs = new[]
            {
                hudSlot(Cockpit.HUDPivot.Captain, cabin, new Vector3(-0.6f, 0.6f, 0.6f), 80),
                hudSlot(Cockpit.HUDPivot.Copilot, cabin, new Vector3(0.6f, 0.6f, 0.6f), 80),
                hudSlot(Cockpit.HUDPivot.Outside, aircraft, new Vector3(0, 2, 30), 0)
            };
            c.SlotsCockpitScreens = new Cockpit.SlotCockpitScreen[4];
            for (int i = 0; i < 4; i++)
                c.SlotsCockpitScreens[i] = new Cockpit.SlotCockpitScreen { Pivot = part("Screen" + (i + 1), panel, new Vector3(-0.45f + 0.3f * i, 0, 0)) };
            // This assigns the same array instance, not a copy.
            c.ScreensPrefabsNames = CockpitScreensPrefabs;
        });
    }

    // The screens presets of an aircraft's VehiclePrepPrms: indices into CockpitScreensPrefabs for the four slots.
    public static Cockpit.ScreensPreset[] CockpitScreensPresets()
    {
        Func<Cockpit.HUDPivot, int[], Cockpit.ScreensPreset> preset = (pivot, indices) => new Cockpit.ScreensPreset { PivotType = pivot, Indices = indices };
        // Each preset maps slot i to a prefab index: the first Captain preset shows GYRO, HSI,
        // ECAM and DMG in slots 1 to 4.
        return new[]
        {
            preset(Cockpit.HUDPivot.Captain, new[] { 1, 2, 0, 3 }),
            preset(Cockpit.HUDPivot.Captain, new[] { 0, 3, 1, 2 }),
            preset(Cockpit.HUDPivot.Copilot, new[] { 0, 3, 1, 2 }),
            preset(Cockpit.HUDPivot.Copilot, new[] { 1, 2, 0, 3 }),
            preset(Cockpit.HUDPivot.OtherInterior, new[] { 1, 2, 0, 3 }),
            preset(Cockpit.HUDPivot.Both, new[] { 1, 2, 0, 3 })
        };
    }

    // ECAM (engines' power, RPM and temperature, flaps), GYRO (attitude tape), HSI (heading, path), DMG (parts).
    static void CockpitScreenPrefabs()
    {
        GameObject ecam = Prefab(CockpitScreensPrefabs[0]);
        // Four engine groups are always built, at x = -60, -20, 20 and 60, whatever the aircraft's
        // engine count.
        var engines = new ScreenECAM.EngineDisplayParams[4];
        for (int i = 0; i < 4; i++)
        {
            GameObject eng = Obj("Engine" + (i + 1), ecam, new Vector3(-60 + 40 * i, 0, 0));
            engines[i] = new ScreenECAM.EngineDisplayParams
            {
                PowerNeedle = Obj("PowerNeedle", eng).transform,
                PowerLabel = Obj("PowerLabel", eng).Add<UILabel>(),
                PowerBackDial = Obj("PowerBackDial", eng).Add<UISprite>(),
                NPRPMLabel = Obj("NPRPMLabel", eng).Add<UILabel>(),
                TempNeedle = Obj("TempNeedle", eng).transform,
                TempLabel = Obj("TempLabel", eng).Add<UILabel>()
            };
        }
        ecam.Add<ScreenECAM>(s =>
        {
            s.EnginesDispPrms = engines;
            s.PowerNeedleIdleAngle = 0;
            // Power and temperature needles both sweep from 0 to -270 degrees.
            s.PowerNeedleFullAngle = -270;
            s.TempNeedleMinAngle = 0;
            s.TempNeedleMaxAngle = -270;
            s.ONColor = Color.green;
            s.OFFColor = new Color(0.5f, 0.5f, 0.5f, 1f);
            s.Flaps = Obj("Flaps", ecam).transform;
        });

        GameObject gyro = Prefab(CockpitScreensPrefabs[1]);
        GameObject gyroCircle = Obj("Gyro", gyro);
        gyro.Add<ScreenGYRO>(s =>
        {
            s.Gyro = gyroCircle.transform;
            // The tape label starts with the text "-" and is stretched 20 times vertically.
            s.GyroTape = Obj("GyroTape", gyroCircle).Add<UILabel>(l => { l.text = "-"; l.transform.localScale = new Vector3(1, 20, 1); });
            s.GyroGround = Obj("GyroGround", gyroCircle).transform;
            s.GyroGround.localScale = new Vector3(300, 200, 1);
        });

        GameObject hsi = Prefab(CockpitScreensPrefabs[2]);
        GameObject path = Obj("PathContainer", hsi);
        hsi.Add<ScreenHSI>(s =>
        {
            s.Compass = Obj("Compass", hsi).transform;
            s.PathContainer = path.transform;
            s.PathAlignment = Obj("PathAlignment", path).transform;
            s.PathDeviation = Obj("PathDeviation", path).transform;
        });

        GameObject dmg = Prefab(CockpitScreensPrefabs[3]);
        Damageable.DamageType[] parts =
        {
            Damageable.DamageType.LeftWing, Damageable.DamageType.RightWing, Damageable.DamageType.Tail, Damageable.DamageType.NoseGear,
            Damageable.DamageType.LeftGear, Damageable.DamageType.RightGear, Damageable.DamageType.Engine1, Damageable.DamageType.Engine2,
            Damageable.DamageType.Engine3, Damageable.DamageType.Engine4
        };
        dmg.Add<ScreenDMG>(s =>
        {
            // Each damage type gets a sprite named after the enum value, so the list and the
            // widgets stay one-to-one.
            s.ViewParts = Array.ConvertAll(parts, t => new ScreenDMG.ViewDamagedPart { DmgType = t, PartWidget = Obj(t.ToString(), dmg).Add<UISprite>() });
            s.HealthyColor = Color.green;
            s.DamagedColor = Color.red;
        });
    }

    /// <summary>
    /// Returns the existing component or adds one; the test uses != so that Unity's overloaded null
    /// comparison decides.
    /// </summary>
    static T Get<T>(GameObject go) where T : Component
    {
        T c = go.GetComponent<T>();
        return c != null ? c : go.AddComponent<T>();
    }

    /// <summary>
    /// Extension for any type: it runs the action on the object and returns that same object for
    /// chaining.
    /// </summary>
    static T Set<T>(this T c, Action<T> set)
    {
        set(c);
        return c;
    }

    static T[] Append<T>(T[] array, T item)
    {
        // Array.Resize allocates a new array one longer and copies the elements; callers must keep
        // the returned array.
        Array.Resize(ref array, array.Length + 1);
        array[array.Length - 1] = item;
        return array;
    }
}
