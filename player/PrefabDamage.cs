// The prefabs' damage and water parts: an aircraft's Damageable with its wreck types (full, wings and tips, engines,
// gear, tail, back, doors), their impact colliders under its ParentColliders, the model parts each tears, hides and
// shows (some with a DamagedPart of their own); floaters: AircraftFloatable with its flood doors, VehicleFloatable,
// and the amphibious VehicleAmphibious with its rudder, propeller and enter-water clip. Model parts are blank
// placeholders scaled to their size (the colliders their wrecks get follow the scale).
using System;
using System.Collections.Generic;
using UnityEngine;
using DT = Damageable.DamageType;
using DM = Damageable.DamageMsgParam;

public static partial class Scene
{
    public const string EnterWaterClipName = "EnterWater";
    public const float SinkRateSideDoor = 0.05f, SinkRateRamp = 0.2f;     // share of the floats' buoyancy lost per second

    // Equips an aircraft equipped to fly (EquipAircraft): its fuselage box becomes the front and back impact colliders,
    // with the wings, tips, tail, engines' nacelles and gear legs beside them; a wreck type for each, one for each door.
    public static void EquipAircraftDamage(GameObject aircraft)
    {
        AircraftPhysics phys = aircraft.GetComponent<AircraftPhysics>();
        float mass = aircraft.GetComponent<Rigidbody>().mass;
        BoxCollider body = aircraft.GetComponent<BoxCollider>();
        Vector3 c = body.center, s = body.size;
        UnityEngine.Object.DestroyImmediate(body);
        float top = c.y + s.y * 0.5f, belly = Mathf.Min(c.y - s.y * 0.5f, phys.Engines[0].Trans.localPosition.y - 0.8f);
        c.y = (top + belly) * 0.5f;     // the fuselage reaching down below the wing and its engines
        s.y = top - belly;
        Transform wing = aircraft.transform.Find("Wing");
        float span = phys.WingSpan, chord = phys.WingArea / span, wingZ = phys.Engines[0].Trans.localPosition.z;
        float backZ = c.z - s.z * 0.3f, tipX = span * 0.4f;

        GameObject colliders = Obj("Colliders", aircraft);
        GameObject parts = Obj("Parts", aircraft);
        Func<string, Vector3, Vector3, Collider> box = (name, center, size) =>
        {
            GameObject go = Obj(name, colliders, center);
            go.layer = Useful.AircraftLayer;
            return go.Add<BoxCollider>(b => b.size = size);
        };
        Func<string, GameObject, Vector3, Vector3, float, Transform> part = (name, parent, pos, size, timeAlive) =>
        {
            GameObject go = Obj(name, parent, pos);
            go.transform.localScale = size;
            if (timeAlive > 0f)
                go.Add<DamagedPart>(d => d.TimeAlive = timeAlive);
            return go.transform;
        };
        Func<DT, float, DM, float, float, Damageable.WreckDetails> wreck = (type, damage, msg, minSpeed, unsafeSpeed) => new Damageable.WreckDetails
        {
            DamageType = type, Damage = damage, PartMsgParam = msg, ImpactMinSpeed = minSpeed, ImpactUnsafeSpeed = unsafeSpeed,
            ImpactSafeVector = unsafeSpeed > 0f ? Vector3.forward : Vector3.zero, ImpactColliders = new Collider[0],
            PartsChild = new Transform[0], PartsTear = new Transform[0], PartsHide = new Transform[0], PartsShow = new Transform[0],
            CollidersDisable = new Collider[0], ScriptsDisable = new MonoBehaviour[0], DragFactor = 0.5f, CrashSFXParams = "Crash",
            MassTotal = mass * 0.05f, ExplosionForce = mass * 0.05f * 3f
        };
        var wrecks = new List<Damageable.WreckDetails>();
        var allColliders = new List<Collider>();
        var allParts = new List<Transform>();
        Action<Damageable.WreckDetails, Collider[], Transform[]> add = (w, impact, tear) =>
        {
            w.ImpactColliders = w.CollidersDisable = impact;
            w.PartsTear = tear;
            allColliders.AddRange(Array.FindAll(impact, i => !allColliders.Contains(i)));
            allParts.AddRange(Array.FindAll(tear, t => !allParts.Contains(t)));
            wrecks.Add(w);
        };

        // the wings and their tips, each wing tearing its engines' propellers too
        for (int side = -1; side <= 1; side += 2)
        {
            string name = side < 0 ? "Left" : "Right";
            float rootX = side * s.x * 0.5f, tipMid = side * (tipX + span * 0.5f) * 0.5f;
            Collider tipColl = box(name + "WingTip", new Vector3(tipMid, 0f, wingZ), new Vector3(span * 0.1f, 0.5f, chord));
            Transform tip = part(name + "WingTip", wing.gameObject, new Vector3(tipMid, 0f, wingZ), new Vector3(span * 0.1f, 0.3f, chord), 15f);
            var tipWreck = wreck(side < 0 ? DT.LeftWingTip : DT.RightWingTip, 10f, DM.a_wing, 3f, 30f);
            tipWreck.ExplosionPosLocal = new Vector3(side * tipX, 0f, wingZ);
            add(tipWreck, new[] { tipColl }, new[] { tip });

            Vector3 mid = new Vector3((rootX + side * tipX) * 0.5f, 0f, wingZ), size = new Vector3(tipX - s.x * 0.5f, 0.6f, chord);
            Collider wingColl = box(name + "Wing", mid, size);
            Transform wingPart = part(name + "Wing", wing.gameObject, mid, new Vector3(size.x, 0.4f, chord), 0f);
            var wingWreck = wreck(side < 0 ? DT.LeftWing : DT.RightWing, 50f, DM.a_wing, 4f, 40f);
            wingWreck.ExplosionPosLocal = new Vector3(rootX, 0f, wingZ);
            wingWreck.PartsShow = new[] { part(name + "WingStub", parts, new Vector3(rootX + side, 0f, wingZ), new Vector3(2f, 0.4f, chord), 0f) };
            wingWreck.PartsShow[0].gameObject.SetActive(false);
            add(wingWreck, new[] { wingColl }, new[] { wingPart, tip });
            wingWreck.CollidersDisable = new[] { wingColl, tipColl };
            wingWreck.MassTotal = mass * 0.1f;
        }

        // the engines: a hit breaks the propeller and the engine smokes
        for (int i = 0; i < phys.Engines.Length; i++)
        {
            Transform engine = phys.Engines[i].Trans;
            Vector3 pos = aircraft.transform.InverseTransformPoint(engine.position);
            Collider nacelle = box("Engine" + (i + 1), pos, new Vector3(1.2f, 1.2f, 3f));
            var engineWreck = wreck(DT.Engine1 + i, 15f, DM.an_engine, 5f, 0f);     // any way
            engineWreck.ExplosionPosLocal = pos;
            engineWreck.PartsShow = new[] { Obj("Smoke", engine.gameObject).transform };
            engineWreck.PartsShow[0].gameObject.SetActive(false);
            add(engineWreck, new[] { nacelle }, new[] { part("Propeller", engine.gameObject, new Vector3(0f, 0f, 1.6f), new Vector3(3f, 3f, 0.2f), 15f) });
            engineWreck.CollidersDisable = new Collider[0];
            WreckDetailsFor(wrecks, pos.x < 0f ? DT.LeftWing : DT.RightWing).PartsTear =
                Append(WreckDetailsFor(wrecks, pos.x < 0f ? DT.LeftWing : DT.RightWing).PartsTear, engineWreck.PartsTear[0]);
        }

        // the gear legs: their colliders touch the ground only past the wheels' full stroke
        foreach (WheelCollider wheel in phys.Wheels)
        {
            Vector3 pos = wheel.transform.localPosition;
            DT type = pos.z > 0f ? DT.NoseGear : pos.x < 0f ? DT.LeftGear : DT.RightGear;
            float legBottom = pos.y - wheel.radius + 0.05f, legTop = pos.y + 0.3f;
            Vector3 center = new Vector3(pos.x, (legBottom + legTop) * 0.5f, pos.z);
            var gearWreck = wreck(type, 10f, DM.the_landing_gear, 3.5f, 200f);
            gearWreck.ExplosionPosLocal = center;
            add(gearWreck, new[] { box(type.ToString(), center, new Vector3(0.6f, legTop - legBottom, 0.8f)) },
                new[] { part(type.ToString(), parts, center, new Vector3(0.4f, legTop - legBottom, 0.4f), 0f) });
        }

        // the tail, and the back fuselage that takes the tail with it
        Vector3 tailPos = new Vector3(0f, c.y + s.y * 0.6f, c.z - s.z * 0.45f), tailSize = new Vector3(span * 0.3f, s.y * 0.7f, s.z * 0.15f);
        Collider tailColl = box("Tail", tailPos, tailSize);
        Transform tail = part("Tail", parts, tailPos, tailSize, 0f);
        var tailWreck = wreck(DT.Tail, 40f, DM.the_tail, 10f, 0f);
        tailWreck.ExplosionPosLocal = tailPos;
        add(tailWreck, new[] { tailColl }, new[] { tail });

        Vector3 backPos = new Vector3(c.x, c.y, (c.z - s.z * 0.5f + backZ) * 0.5f), backSize = new Vector3(s.x, s.y, s.z * 0.2f);
        Collider backColl = box("Back", backPos, backSize);
        var backWreck = wreck(DT.Back, 60f, DM.the_back_fuselage, 3f, 45f);
        backWreck.ExplosionPosLocal = new Vector3(c.x, c.y, backZ);
        backWreck.MassTotal = mass * 0.15f;
        add(backWreck, new[] { backColl }, new[] { part("Back", parts, backPos, backSize, 0f), tail });
        backWreck.CollidersDisable = new[] { backColl, tailColl };

        // the doors, ejected (Interior.DoorOperation.RemoveEject) but never broken by a hit while the aircraft is whole
        Interior.DoorOperation[] doors = aircraft.GetComponent<Interior>().DoorsOperations;
        for (int i = 0; i < doors.Length; i++)
        {
            var doorWreck = wreck(DT.Door1 + i, 5f, DM.the_fuselage, 1000f, 0f);
            doorWreck.ExplosionPosLocal = doors[i].Door.localPosition;
            add(doorWreck, new Collider[0], new[] { doors[i].Door });
        }

        // the whole aircraft: the front fuselage (the wreck the camera tracks) and every part not yet torn; the body
        // keeps a box of its size
        Vector3 frontPos = new Vector3(c.x, c.y, (c.z + s.z * 0.5f + backZ) * 0.5f), frontSize = new Vector3(s.x, s.y, c.z + s.z * 0.5f - backZ);
        Transform fuselage = part("Fuselage", parts, frontPos, frontSize, 60f);
        var full = wreck(DT.Full, 100f, DM.the_fuselage, 6f, 70f);
        full.ImpactColliders = new[] { box("Fuselage", frontPos, frontSize) };
        allColliders.Add(full.ImpactColliders[0]);
        full.CollidersDisable = allColliders.ToArray();
        full.PartParent = fuselage;
        full.PartsTear = allParts.ToArray();
        full.PartsShow = new[] { Obj("Fire", parts, c).transform };
        full.PartsShow[0].gameObject.SetActive(false);
        full.ExplosionPosLocal = c;
        full.MassTotal = mass;
        full.MassBigParts = mass * 0.4f;
        full.NumBigParts = 1;
        full.ExplosionForce = mass * 0.6f / allParts.Count * 4f;
        wrecks.Insert(0, full);

        Damageable damageable = aircraft.GetComponent<Damageable>();
        damageable.ParentColliders = colliders.transform;
        damageable.WreckTypes = wrecks.ToArray();
        damageable.WreckPartCamTrack = fuselage;
        damageable.ColliderDimAfterDestroyed = new Vector3(s.x, 1f, s.z);
        damageable.ScrapeClip = AudioClip.Create("Scrape", 44100, 1, 44100, false);
        damageable.VolumeScrape = 0.8f;
        damageable.PitchScrape = 0.8f;
        damageable.PitchScrapeMaxSpeed = 1.5f;
    }

    static Damageable.WreckDetails WreckDetailsFor(List<Damageable.WreckDetails> wrecks, DT type)
    {
        return wrecks.Find(w => w.DamageType == type);
    }

    // Floaters for an aircraft that lands on water, as EquipAircraftDamage left it: two floats under the fuselage and
    // one under its back, holding it with half their height to spare, and a small one under each wing tip;
    // the open flood doors sink it.
    public static void EquipAircraftFloaters(GameObject aircraft, params AircraftFloatable.FloodDoor[] floodDoors)
    {
        AircraftPhysics phys = aircraft.GetComponent<AircraftPhysics>();
        Transform fuselage = aircraft.transform.Find("Colliders/Fuselage"), back = aircraft.transform.Find("Colliders/Back");
        Vector3 s = fuselage.GetComponent<BoxCollider>().size;
        float volume = 2f * aircraft.GetComponent<Rigidbody>().mass / Useful.WaterDensity, height = 2f;
        float hullLength = s.z + back.GetComponent<BoxCollider>().size.z;
        float hullWidth = 0.35f * volume / (hullLength * height);
        float backWidth = 0.3f * volume / (s.z * 0.6f * height);
        Transform floaters = Obj("Floaters", aircraft).transform;
        Func<string, Vector3, Vector3, DT, Floatable.Floater> floater = (name, pos, size, type) =>
        {
            GameObject go = Obj(name, floaters.gameObject, pos);
            go.transform.localScale = size;
            return new Floatable.Floater { Trans = go.transform, DamageType = type };
        };
        float y = -height * 0.5f, hullZ = (fuselage.localPosition.z + back.localPosition.z) * 0.5f, tipX = phys.WingSpan * 0.4f;
        aircraft.Add<AircraftFloatable>(f =>
        {
            f.Floaters = new[]
            {
                floater("LeftHull", new Vector3(-s.x * 0.5f, y, hullZ), new Vector3(hullWidth, height, hullLength), DT.Full),
                floater("RightHull", new Vector3(s.x * 0.5f, y, hullZ), new Vector3(hullWidth, height, hullLength), DT.Full),
                floater("Back", new Vector3(0f, y, back.localPosition.z), new Vector3(backWidth, height, s.z * 0.6f), DT.Back),
                floater("LeftTip", new Vector3(-tipX, y, 0f), new Vector3(1.5f, 1f, 2.5f), DT.LeftWing),
                floater("RightTip", new Vector3(tipX, y, 0f), new Vector3(1.5f, 1f, 2.5f), DT.RightWing)
            };
            f.FloodDoors = floodDoors;
        });
    }

    // Floaters for a vehicle (EquipVehicle): the four quarters of its body's box, floatShare of its height (too little
    // for a truck to float); below depthStopEngine its engine stops.
    public static void EquipVehicleFloaters(GameObject vehicle, float floatShare, float depthStopEngine)
    {
        Floatable.Floater[] floaters = VehicleFloaters(vehicle, floatShare);
        vehicle.Add<VehicleFloatable>(f => { f.Floaters = floaters; f.DepthStopEngine = depthStopEngine; });
    }

    // The amphibious vehicle (EquipVehicle): its whole body floats; in the water its propeller at the back pushes it,
    // the rudder behind steers it, and the enter-water clip plays (back when it drives out).
    public static void EquipAmphibious(GameObject vehicle)
    {
        Floatable.Floater[] floaters = VehicleFloaters(vehicle, 1f);
        BoxCollider body = vehicle.GetComponent<BoxCollider>();
        float backZ = body.center.z - body.size.z * 0.5f, bottom = body.center.y - body.size.y * 0.5f;
        Transform propeller = Obj("Propeller", vehicle, new Vector3(0f, bottom + 0.3f, backZ)).transform;
        Transform rudder = Obj("Rudder", vehicle, new Vector3(0f, bottom + 0.3f, backZ - 0.3f)).transform;
        vehicle.Add<Animation>().AddClip(new AnimationClip { name = EnterWaterClipName, length = 2f }, EnterWaterClipName);
        vehicle.Add<VehicleAmphibious>(a =>
        {
            a.Floaters = floaters;
            a.MaxHSpeed = 25f;
            a.DepthStopEngine = body.size.y + bottom;
            a.ThrusterLocalPos = new Vector3(0f, bottom, -0.5f);  // its push turns it as much as a rudder so close to the middle would
            a.ViscousEffect = 1f;
            a.WaterDevices = new[]
            {
                new Floatable.WaterDevice { DeviceType = Floatable.WaterDeviceType.Rudder, Trans = rudder },
                new Floatable.WaterDevice { DeviceType = Floatable.WaterDeviceType.Propeller, Trans = propeller, Fraction = 1f, Param = 1f }
            };
            a.AnimEnterWaterClipName = EnterWaterClipName;
        });
    }

    static Floatable.Floater[] VehicleFloaters(GameObject vehicle, float floatShare)
    {
        BoxCollider body = vehicle.GetComponent<BoxCollider>();
        Vector3 size = new Vector3(body.size.x * 0.5f, body.size.y * floatShare, body.size.z * 0.5f);
        float y = body.center.y - body.size.y * 0.5f + size.y * 0.5f;
        GameObject floaters = Obj("Floaters", vehicle);
        var quarters = new Floatable.Floater[4];
        for (int i = 0; i < 4; i++)
        {
            GameObject go = Obj("Floater" + (i + 1), floaters, new Vector3((i % 2 - 0.5f) * size.x, y, body.center.z + (i / 2 - 0.5f) * size.z));
            go.transform.localScale = size;
            quarters[i] = new Floatable.Floater { Trans = go.transform };
        }
        return quarters;
    }
}
