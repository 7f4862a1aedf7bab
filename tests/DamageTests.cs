using System;
using System.IO;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using DT = Damageable.DamageType;
using DM = Damageable.DamageMsgParam;

public class DamageLog : MonoBehaviour
{
    public static System.Collections.Generic.List<string> Lines = new System.Collections.Generic.List<string>();
    void OnApplyDamageEffect(Damageable.DamageData d) { Lines.Add($"t={Time.time:F2} {d.DamageType} {d.PartMsgParam} {d.EnvMsgParam} hp={d.HPRemaining} warn={d.WarnType}"); }
}

public class DamageTests
{
    readonly ITestOutputHelper log;
    public DamageTests(ITestOutputHelper log) { this.log = log; }

    public static AircraftPhysics Spawn(Vector3 pos, float heading, Action<AircraftPhysics> prepare = null, bool floats = false)
    {
        Scene.Build();
        GameObject menuMissions = Scene.Find("Missions");
        if (menuMissions != null) menuMissions.SetActive(false);
        GameObject field = Scene.Obj("TestField");
        Useful.UseCrtMission = field.Add<Mission>(c => c.enabled = false);
        field.SetActive(true);
        GameObject prefab = (GameObject)Resources.Load("Prefabs/Aircraft/Turboprop");
        Scene.EquipAircraftDamage(prefab);
        if (floats) Scene.EquipAircraftFloaters(prefab, new AircraftFloatable.FloodDoor { IdxDoor = 1, SinkRate = Scene.SinkRateSideDoor });
        GameObject go = UnityEngine.Object.Instantiate(prefab);
        go.name = "Aircraft";
        go.transform.position = pos;
        go.transform.rotation = Quaternion.Euler(0, heading, 0);
        Scene.Roots.Add(go);
        ExplicitInitBehaviour[] inits = go.GetComponents<ExplicitInitBehaviour>();
        Array.Sort(inits, ExplicitInitBehaviour.ComparisonFunc);
        foreach (ExplicitInitBehaviour init in inits) init.ExplicitInit();
        AircraftPhysics aircraft = go.GetComponent<AircraftPhysics>();
        if (prepare != null) prepare(aircraft);
        go.GetComponent<AircraftUserInput>().State = ControlStatus.Active;
        return aircraft;
    }

    static void Do(params string[] actions) { foreach (string a in actions) Host.Do(a, TextWriter.Null); }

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
    // than its volume; sinking takes away that share of it; a disabled floater is empty. Sink adds to the hull's floaters.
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
