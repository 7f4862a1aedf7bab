using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using DT = Damageable.DamageType;
using DM = Damageable.DamageMsgParam;

// Damage and crashes, floating aircraft and vehicles: free flight started from the menu, the aircraft flown with the
// host's actions (or put where the job starts), then what the damage did to the parts, the mission, the cockpit, the panel.
public class DamageTests
{
    const string FF = "UI/Menus/FreeFlight/";

    static void Do(params string[] actions)
    {
        foreach (string action in actions)
            Host.Do(action, TextWriter.Null);
    }

    // The prefabs equipped as Prefabs.cs is to equip them (see PrefabDamage.cs).
    static void EquipPrefabs()
    {
        Func<string, GameObject> prefab = name => (GameObject)Resources.Load("Prefabs/" + name);
        if (prefab("Aircraft/Turboprop").transform.Find("Colliders") != null)
            return;
        foreach (string name in new[] { "Turboprop", "VTOL", "TiltWing", "Gunship" })
            Scene.EquipAircraftDamage(prefab("Aircraft/" + name));
        Scene.EquipAircraftFloaters(prefab("Aircraft/Turboprop"), new AircraftFloatable.FloodDoor { IdxDoor = 1, SinkRate = Scene.SinkRateSideDoor },
                                    new AircraftFloatable.FloodDoor { IdxDoor = 2, SinkRate = Scene.SinkRateRamp });
        Scene.EquipAircraftFloaters(prefab("Aircraft/TiltWing"), new AircraftFloatable.FloodDoor { IdxDoor = 1, SinkRate = Scene.SinkRateRamp });
    }

    // FLY from the free-flight menu after these clicks; the panel's aircraft module gets the damage events, as it does
    // when it links the aircraft.
    static AircraftPhysics Fly(params string[] clicks)
    {
        Scene.Build();
        EquipPrefabs();
        Do("frames 2", "click UI/Menus/Tabs/FreeFlight");
        foreach (string click in clicks)
            Do("click " + FF + click);
        Do("click " + FF + "Fly", "frames 2");
        AircraftPhysics aircraft = GameObject.Find("Turboprop").GetComponent<AircraftPhysics>();
        Useful.FindAndSetReceiver(aircraft.GetComponent<Damageable>().DamageEventReceivers, "_Reserved_PanelGame_", Scene.Find("UI/Game/Flight"), "OnViewDamageEffect");
        return aircraft;
    }

    // FLY, then the aircraft put at pos heading east, in flight at speedKmph with its gear up (or down).
    static AircraftPhysics FlyAt(Vector3 pos, float speedKmph, bool gearDown = false)
    {
        AircraftPhysics aircraft = Fly();
        aircraft.transform.position = pos;
        aircraft.GetComponent<AircraftUserInput>().ReceiveThrottleInput(new Vector2(0, aircraft.SetInFlight(speedKmph, -1)));
        if (gearDown)
            Do("button Gear", "frames 300");
        return aircraft;
    }

    static Damageable.WreckDetails Wreck(AircraftPhysics aircraft, DT type)
    {
        return Array.Find(aircraft.GetComponent<Damageable>().WreckTypes, w => w.DamageType == type);
    }

    static Transform[] Wrecks()
    {
        return Useful.UseDamagedPartsMng.WrecksParent.Cast<Transform>().ToArray();
    }

    [Fact]
    public void FlownIntoTheGroundItTearsApartTheMissionEndsTheCameraTracksTheWreck()
    {
        AircraftPhysics a = Fly();
        Damageable damageable = a.GetComponent<Damageable>();
        Do("axis Throttle 1", "frames 150", "axis Throttle 0", "frames 1500", "axis Pitch -1", "frames 300", "axis Pitch 0", "frames 300");
        Assert.True(a.Position.y > 30f && damageable.DamageCanTake == 100f);
        Do("axis Pitch 1");
        for (int i = 0; i < 1200 && !damageable.IsFullyDestroyed; i++)
            Do("frames 1");
        Vector3 crash = a.Position;
        Do("axis Pitch 0", "frames 60");

        Assert.True(damageable.IsDestroyed && a.IsBodyDestroyed);
        Assert.True(Scene.Find("UI/Game/End").activeInHierarchy);
        Assert.Equal("CAUSE: Aircraft destroyed", Scene.Find("UI/Game/End/Finish").GetComponent<UILabel>().text);
        Transform[] wrecks = Wrecks(), fuselage = Array.FindAll(wrecks, w => w == damageable.WreckPartCamTrack);
        Assert.True(wrecks.Length > 15 && fuselage.Length == 1);
        Assert.All(wrecks, w => Assert.True(w.GetComponent<Rigidbody>() != null && w.gameObject.layer == Useful.WrecksLayer));
        Assert.True((fuselage[0].position - crash).magnitude > 10f);
        Transform cam = Scene.Find("MainCamera").transform;
        Assert.True(Vector3.Angle(cam.forward, fuselage[0].position - cam.position) < 1f);

        Do("frames 2160");          // 36 s: the small parts' time is up (15 s and up to 20 s more), not the fuselage's
        Assert.All(Array.FindAll(wrecks, w => w.name.EndsWith("Tip") || w.name == "Propeller"), w => Assert.False(w.gameObject.activeSelf));
        Assert.True(fuselage[0].gameObject.activeSelf);
        Assert.Empty(EngineLoop.Errors);
    }

    // ---- the rules the jobs rest on

    // A wreck type's score for a hit: 0 (applied, or not its collider), 1 (it lists no collider), 2 (its collider), and 10
    // more when the hit breaks it: faster than its min speed across its safe vector, or faster than its unsafe speed.
    [Fact]
    public void ImpactScoreAndGrazingAgainstTheSafeVector()
    {
        Collider own = new GameObject("Own").AddComponent<BoxCollider>(), other = new GameObject("Other").AddComponent<BoxCollider>();
        var wing = new Damageable.WreckDetails { ImpactColliders = new[] { own }, ImpactMinSpeed = 4, ImpactSafeVector = Vector3.forward, ImpactUnsafeSpeed = 40 };
        Func<Vector3, Collider, int> score = (velo, coll) => wing.Check(velo.magnitude, velo, coll);
        Assert.Equal(0, score(new Vector3(0, -10, 30), other));
        Assert.Equal(2, score(new Vector3(0, -3, 30), own));        // grazing along the safe vector
        Assert.Equal(12, score(new Vector3(0, -5, 30), own));       // across it
        Assert.Equal(12, score(new Vector3(0, 0, 45), own));        // too fast for any way
        Assert.Equal(2, score(new Vector3(0, -3.5f, 0), own));      // slow

        var any = new Damageable.WreckDetails { ImpactColliders = new Collider[0], ImpactMinSpeed = 10 };
        Assert.Equal(1, any.Check(5, Vector3.forward * 5, other));
        Assert.Equal(11, any.Check(12, Vector3.forward * 12, other));
        any.Damage = -1;
        Assert.Equal(0, any.Check(12, Vector3.forward * 12, other));
    }

    // A floater's box (its scale) gives the volume under water: upright, the depth times its footprint, never more
    // than its volume; sinking takes away that share of it; a disabled floater is empty.
    [Fact]
    public void FloaterVolumesAndSinking()
    {
        GameObject box = new GameObject("Floater");
        box.transform.localScale = new Vector3(2, 1, 4);
        var floater = new Floatable.Floater { Trans = box.transform, SinkRate = 0.5f };
        floater.Init();
        float diagonal = Mathf.Sqrt(2 * 2 + 4 * 4);
        Assert.Equal(4f, floater.GetUnderwaterVolume(0.5f * diagonal), 3);     // half a metre deep
        Assert.Equal(8f, floater.GetUnderwaterVolume(3f * diagonal), 3);
        floater.RefreshSinking(1f);
        Assert.Equal(2f, floater.GetUnderwaterVolume(0.5f * diagonal), 3);
        floater.RefreshSinking(1f);
        Assert.Equal(0f, floater.GetUnderwaterVolume(0.5f * diagonal), 3);
        floater.RefreshSinking(-1f);                                           // out of the water: afloat again
        Assert.Equal(4f, floater.GetUnderwaterVolume(0.5f * diagonal), 3);
        floater.Disabled = true;
        Assert.True(floater.GetUnderwaterVolume(0.5f * diagonal) <= 0f);
    }
}
