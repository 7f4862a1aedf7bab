using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;
using C = Mission.Reward.TypeCondition;

// Missions started from the missions menu and flown with the axes: checkpoints, the end, rewards, wings and unlocks;
// free-flight checkpoints; the HSI and the flight vector; the saved status. Then the rules they rest on.
public class MissionTests
{
    const string Menu = "UI/Menus/Missions/";

    static void Do(params string[] actions)
    {
        foreach (string action in actions)
        {
            StringWriter output = new StringWriter();
            Host.Do(action, output);
            Assert.Equal("", output.ToString());
        }
    }

    static string F(float v) { return v.ToString(CultureInfo.InvariantCulture); }
    static MissionsManager Manager { get { return Useful.UseMissionsMng; } }
    static Mission Crt { get { return Useful.UseCrtMission; } }
    static AircraftPhysics Aircraft { get { return Scene.Find("Turboprop").GetComponent<AircraftPhysics>(); } }
    static int Wings { get { return PlayerPrefs.GetInt(MissionsManager.PrefWings); } }
    static string Text(string path) { return Scene.Find(path).GetComponent<UILabel>().text; }

    // The game started (missions saved as open first, when asked), the mission started from the missions menu.
    static AircraftPhysics Start(string code, params string[] open)
    {
        Scene.Build();
        foreach (string opened in open)
            PlayerPrefs.SetInt(MissionsManager.PrefMission + opened, (int)LockState.Unlocked);
        Do("frames 2", "click UI/Menus/Tabs/Missions", "click " + Menu + "List/" + code, "click " + Menu + "Start", "frames 1");
        Assert.Equal(code, Crt.MissionCode);
        return Aircraft;
    }

    // The aircraft on its way, at the speed for level flight (a test's direct flight setup).
    static void Place(AircraftPhysics a, Vector3 pos, float heading)
    {
        a.transform.position = pos;
        a.transform.rotation = Quaternion.Euler(0f, heading, 0f);
        a.GetComponent<AircraftUserInput>().ReceiveThrottleInput(new Vector2(0f, a.SetInFlight(250f, -1f)));
    }

    // Flies as a pilot would, with the axes: the stick down the heights of the track's points (along its line), gear and
    // flaps out past gearAt, idle 25 m above the last point; on the ground the pedals on the line and the brakes.
    static void FlyDown(AircraftPhysics a, Vector3[] track, float gearAt, Func<bool> done)
    {
        Vector3 dir = Useful.GetPlanarVector(track[track.Length - 1] - track[0], true), side = Vector3.Cross(Vector3.up, dir);
        Func<Vector3, float> along = p => Vector3.Dot(p - track[0], dir);
        for (int i = 0; i < 800 && !done(); i++)
        {
            Vector3 p = a.Position;
            float s = along(p);
            int k = 1;
            while (k < track.Length - 1 && s > along(track[k]))
                k++;
            float s0 = along(track[k - 1]), s1 = along(track[k]);
            float height = Mathf.Lerp(track[k - 1].y, track[k].y, Mathf.Clamp01((s - s0) / (s1 - s0)));
            float vSpeed = (track[k].y - track[k - 1].y) / (s1 - s0) * Vector3.Dot(a.Velocity, dir);
            if (s > gearAt && a.GearStateByAnimation == 0)
                Do("button FlapsDown", "button FlapsDown", "button Gear");
            if (s > gearAt && p.y < track[track.Length - 1].y + 25f)
                Do("axis Throttle -1");
            float pitch = a.IsGrounded ? 0f : Mathf.Clamp(0.05f * (p.y - height) + 0.2f * (a.Velocity.y - vSpeed), -0.5f, 0.5f);
            float yaw = a.IsGrounded ? Mathf.Clamp(-0.05f * Vector3.Dot(p - track[0], side) - 0.3f * Vector3.Dot(a.Velocity, side), -1f, 1f) : 0f;
            Do("axis Pitch " + F(pitch), "axis Yaw " + F(yaw), "axis Brakes " + (a.IsGrounded ? "1" : "0"), "frames 15");
        }
        Do("axis Pitch 0", "axis Yaw 0", "axis Brakes 0", "axis Throttle 0");
    }

    static void FramesUntil(Func<bool> done, int max = 3000)
    {
        for (int i = 0; i < max && !done(); i += 30)
            Do("frames 30");
    }

    static Checkpoint Cp(int id) { return Crt.GetCheckpoint(id); }

    [Fact]
    public void RouteInOrderThenLandingWinsRewardsWingsTheNextMissionsAndAnAffordableUnlock()
    {
        Scene.Build();
        Do("frames 2", "click UI/Menus/Tabs/Missions", "click " + Menu + "List/FLAGS-1");
        Assert.True(Scene.Find(Menu + "List/FLAGS-1/Lock").activeSelf);
        Assert.Equal("FLAG RUN", Text(Menu + "Title"));
        Assert.Equal("Pass the flags: +10\nComplete in 8:00: +10\nAll flags, then land: UNLOCK NightStorm", Text(Menu + "Rewards"));
        StringWriter refused = new StringWriter();
        Host.Do("click " + Menu + "Start", refused);
        Assert.StartsWith("refused", refused.ToString());

        Do("click " + Menu + "List/ROUTE-1", "click " + Menu + "Start", "frames 1");
        AircraftPhysics a = Aircraft;
        Assert.Equal(Mission.TypeGameplay.Route, Crt.TypeOfMission);
        Assert.Same(Cp(1), Crt.FirstCrtCheckpoint);
        Assert.True(Cp(2).Model.activeSelf && !Cp(3).Model.activeSelf);     // the next one shown, not beyond
        Vector3[] track = { new Vector3(-9000, 159, 0), new Vector3(-5400, 159, 0), new Vector3(-4200, 120, 0), new Vector3(-3000, 80, 0), new Vector3(-500, 10, 0) };
        FlyDown(a, track, 6000f, () => Manager.NumCheckpointsReached == 1);
        Assert.Equal(Checkpoint.Collected.Success, Cp(1).IsCollected);
        Assert.False(Cp(1).Model.activeSelf);
        Assert.Same(Cp(2), Crt.FirstCrtCheckpoint);
        Assert.True(Cp(4).transform.Find("Marker") != null);     // the landing's finish marker

        FlyDown(a, track, 6000f, () => Manager.IsMissionOver);
        Assert.Equal(4, Manager.NumCheckpointsReached);
        Assert.True(a.IsGrounded && a.Velo <= 25f && Cp(4).IsCollected == Checkpoint.Collected.Success);
        Assert.InRange(Manager.TimerMission, 60f, 150f);
        Assert.True(Scene.Find("UI/Game/End").activeSelf && !Scene.Find("UI/Game/SubPanel").activeSelf);
        Assert.Equal("MISSION COMPLETE\nALL CHECKPOINTS REACHED\nTIME " + Useful.TimeString(Manager.TimerMission) + "\n+45 WINGS", Text("UI/Game/End/Finish"));
        Assert.All(Crt.Rewards, r => Assert.True(r.IsClaimed));
        Assert.Equal(45, Wings);
        Assert.Equal(ControlStatus.NoUserInput, a.GetComponent<AircraftUserInput>().State);

        Do("click UI/Game/End/Continue");
        Assert.Null(Crt);
        Assert.False(Scene.Find(Menu + "List/FLAGS-1/Lock").activeSelf);
        Assert.False(Scene.Find(Menu + "List/FOLLOW-1/Lock").activeSelf);
        Assert.True(Scene.Find(Menu + "List/ROUTE-1/Done").activeSelf);
        Assert.Equal("45 WINGS", Text(Menu + "Wings"));
        Do("click " + Menu + "List/ROUTE-1");
        Assert.Equal("Complete the route: DONE\nComplete in 2:30: DONE\nReach all checkpoints: DONE", Text(Menu + "Rewards"));

        Do("click UI/Menus/Tabs/FreeFlight", "click UI/Menus/FreeFlight/Aircraft/Gunship", "click UI/Message/Confirm", "frames 1");
        Assert.Null(Scene.Find("UI/Menus/FreeFlight/Aircraft/Gunship/Lock"));
        Assert.Equal(5, Wings);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void FlagsInAnyOrderThenALandingThatNeedsAStop()
    {
        AircraftPhysics a = Start("FLAGS-1", "FLAGS-1");
        Assert.Equal(Mission.TypeGameplay.Flags, Crt.TypeOfMission);
        foreach (int flag in new[] { 3, 1, 2 })
        {
            Vector3 foot = Cp(flag).transform.position;
            Place(a, foot + new Vector3(-800f, 100f, 0f), 90f);
            FramesUntil(() => Cp(flag).IsCollected != Checkpoint.Collected.TBD);
            Assert.Equal(Checkpoint.Collected.Success, Cp(flag).IsCollected);
        }
        Assert.Equal(3, Manager.NumCheckpointsReached);
        Assert.False(Manager.IsMissionOver);                             // the landing is still ahead

        Place(a, new Vector3(4000f, 82f, 0f), 270f);
        Vector3[] track = { new Vector3(4000f, 82f, 0f), new Vector3(600f, 10f, 0f) };
        FlyDown(a, track, 0f, () => a.IsGrounded && a.Velo < 10f);
        Assert.Equal(Checkpoint.Collected.TBD, Cp(4).IsCollected);     // rolling: not stopped yet
        FlyDown(a, track, 0f, () => Manager.IsMissionOver);
        Assert.True(a.Velo <= CheckpointLanding.StopSpeed);
        Assert.All(Crt.Rewards, r => Assert.True(r.IsClaimed));
        Assert.Equal(LockState.Unlocked, Manager.FindUnlock("NightStorm").LockStatus);     // bought with 15 of the 20 wings won
        Assert.Equal(5, Wings);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void DestroyedAircraftFailsTheMissionWithoutReward()
    {
        AircraftPhysics a = Start("ROUTE-1");
        Do("axis Pitch 1");
        FramesUntil(() => Manager.IsMissionOver, 6000);
        Assert.True(a.GetComponent<Damageable>().IsDestroyed);
        Assert.Equal("MISSION FAILED\nCAUSE: Aircraft destroyed", Text("UI/Game/End/Finish"));
        Assert.All(Crt.Rewards, r => Assert.False(r.IsWon));
        Assert.Equal(0, Wings);
        Assert.Equal(LockState.Unlocked, Crt.LockStatus);
        Assert.False(PlayerPrefs.HasKey(MissionsManager.PrefMission + "FLAGS-1"));
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void EmergencyLandingAndFollowJudgeTheirSpecialReward()
    {
        AircraftPhysics a = Start("EMERGENCY-1", "EMERGENCY-1");
        Assert.Equal(Mission.TypeGameplay.EmergencyLanding, Crt.TypeOfMission);
        Do("frames 300");
        Assert.True(a.EnginesAllStopped);
        FlyDown(a, new[] { new Vector3(7000f, 244f, -1600f), new Vector3(7000f, 2f, -4800f) }, 2200f, () => Manager.IsMissionOver);
        Assert.InRange(Manager.Param01Mission, 100f, 900f);
        Assert.True(Crt.Rewards[2].IsClaimed);

        a = Start("FOLLOW-1", "FOLLOW-1");
        Assert.Equal(Mission.TypeGameplay.Follow, Crt.TypeOfMission);
        FramesUntil(() => Manager.IsMissionOver);
        Assert.Equal(1f, Manager.Param02Mission);
        Assert.True(Crt.Rewards[2].IsClaimed);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void FreeFlightCheckpointsAddedRemovedLandingOnAChosenRunwayFlown()
    {
        Scene.Build();
        Do("frames 2", "click UI/Menus/Tabs/FreeFlight", "click UI/Menus/FreeFlight/StartLocs/North",
           "click UI/Menus/FreeFlight/Params/Items/Runway1/Approach", "click UI/Menus/FreeFlight/Fly", "frames 1",
           "click UI/Game/SubPanel/Menu", "click UI/InGameMenu/Checkpoints/Add", "click UI/InGameMenu/Checkpoints/Add",
           "click UI/InGameMenu/Checkpoints/Add", "click UI/InGameMenu/Checkpoints/Remove", "click UI/InGameMenu/Checkpoints/Landing/27");
        AircraftPhysics a = Aircraft;
        ArrayR<Checkpoint> all = Crt.AllCheckpoints;
        Assert.Equal(3, all.Count);
        Assert.Same(all[1], all[2].Previous);
        Assert.Equal(a.Position.x + 2000f, all[1].transform.position.x, 0);
        Assert.Equal(-1f, all[2].transform.forward.x, 3);                   // runway 27
        Do("click UI/InGameMenu/Checkpoints/Landing/09", "click UI/InGameMenu/Resume");
        CheckpointLanding landing = (CheckpointLanding)all[2];
        Assert.Equal(1f, landing.transform.forward.x, 3);
        Assert.Equal(3, all.Count);

        FramesUntil(() => all[1].IsCollected != Checkpoint.Collected.TBD);
        Assert.Equal(Checkpoint.Collected.Success, all[0].IsCollected);
        Assert.Same(landing, Crt.FirstCrtCheckpoint);
        Do("click UI/Game/SubPanel/Menu", "click UI/InGameMenu/Checkpoints/RemoveCollected", "click UI/InGameMenu/Resume", "frames 1");
        Assert.Equal(1, all.Count);
        Assert.Null(landing.Previous);

        Place(a, new Vector3(-3000f, 80f, 0f), 90f);
        FlyDown(a, new[] { new Vector3(-3000f, 80f, 0f), new Vector3(-500f, 10f, 0f) }, 0f, () => landing.IsCollected != Checkpoint.Collected.TBD);
        Assert.True(a.IsGrounded && a.Velo <= 25f);
        Assert.False(Manager.IsMissionOver);                                // free flight goes on
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void TheHSIShowsTheLandingApproachTheFlightVectorPicksTheCheckpointAhead()
    {
        AircraftPhysics a = Start("EMERGENCY-1", "EMERGENCY-1");
        Cockpit cockpit = a.GetComponent<Cockpit>();
        cockpit.PrepareForInsideView(true);
        cockpit.SwitchHUDAndScreens(Cockpit.HUDPivot.Captain);
        Do("frames 2");
        ScreenHSI hsi = a.GetComponentInChildren<ScreenHSI>();
        Assert.True(hsi.PathContainer.gameObject.activeSelf);
        Assert.Equal(0f, hsi.PathDeviation.localPosition.x, 1);             // on the runway's line
        Place(a, a.Position + new Vector3(300f, 0f, 0f), 180f);             // to its right
        Do("frames 1");
        Assert.InRange(hsi.PathDeviation.localPosition.x, 1f, hsi.MaxPathDevPoints - 1f);

        a = Start("ROUTE-1");
        float dist = a.LastCheckedDist;
        Assert.Same(Cp(1), Crt.DirectionOverCheckpoint(a.Position, a.VeloNorm, ref dist));
        Assert.InRange(dist, Cp(1).transform.position.x - a.Position.x - 1f, Cp(1).transform.position.x - a.Position.x + 1f);
        Assert.Null(Crt.DirectionOverCheckpoint(a.Position, Quaternion.Euler(0, 20, 0) * a.VeloNorm, ref dist));
        cockpit = a.GetComponent<Cockpit>();
        cockpit.PrepareForInsideView(true);
        cockpit.SwitchHUDAndScreens(Cockpit.HUDPivot.Captain);
        Do("frames 2");
        Assert.False(a.GetComponentInChildren<ScreenHSI>().PathContainer.gameObject.activeSelf);    // a ring is next
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void SavedStatusSurvivesARestartWithTheSameSavedData()
    {
        Scene.PrefsFile = System.IO.Path.GetTempFileName();
        File.Delete(Scene.PrefsFile);
        try
        {
            Start("FOLLOW-1", "FOLLOW-1");
            FramesUntil(() => Manager.IsMissionOver);
            Assert.Equal(35 - 25, Wings);                                   // the APC bought
            Scene.Build();
            Do("frames 2");
            Mission follow = Manager.FindMission("FOLLOW-1", true);
            Assert.Equal(LockState.CanGoNext, follow.LockStatus);
            Assert.All(follow.Rewards, r => Assert.True(r.IsClaimed));
            Assert.Equal(LockState.Unlocked, Manager.FindUnlock("APC").LockStatus);
            Assert.Equal(10, Wings);
            Do("click UI/Menus/Tabs/Missions", "click " + Menu + "List/FOLLOW-1");
            Assert.True(Scene.Find(Menu + "List/FOLLOW-1/Done").activeSelf);
            Assert.Equal("Finish the rings: DONE\nComplete in 1:00: DONE\nFollow 80% of the time: DONE", Text(Menu + "Rewards"));
            Assert.Empty(EngineLoop.Errors);
        }
        finally
        {
            File.Delete(Scene.PrefsFile);
            Scene.PrefsFile = null;
        }
    }
}

public class MissionRulesTests
{
    // the free-flight mission started from the menu, the turboprop at rest on runway 09
    static AircraftPhysics FreeFlightOnTheRunway()
    {
        Scene.Build();
        foreach (string action in new[] { "frames 2", "click UI/Menus/Tabs/FreeFlight", "click UI/Menus/FreeFlight/Fly", "frames 120" })
            Host.Do(action, TextWriter.Null);
        return Scene.Find("Turboprop").GetComponent<AircraftPhysics>();
    }

    static Checkpoint.Collected Collect(Checkpoint cp, PhysSystem ps, int mask = 1 << Useful.AircraftLayer)
    {
        cp.SetNextState(true);
        return cp.CheckCollected(new[] { ps }, mask);
    }

    static Checkpoint Zone(Checkpoint.CheckType type, Vector3 pos, float heading)
    {
        GameObject go = new GameObject("Zone");
        go.transform.position = pos;
        go.transform.rotation = Quaternion.Euler(0f, heading, 0f);
        Checkpoint cp = go.AddComponent<Checkpoint>();
        cp.TypeCheckpoint = type;
        cp.Size = 30f;
        cp.Model = new GameObject("Model");
        return cp;
    }

    [Fact]
    public void CollectionByPlaceLayerKindSpeedAndGround()
    {
        AircraftPhysics a = FreeFlightOnTheRunway();
        Vector3 p = a.Position;
        Assert.True(a.IsGrounded && a.Velo < 0.1f);
        const Checkpoint.Collected S = Checkpoint.Collected.Success, N = Checkpoint.Collected.TBD;

        Assert.Equal(S, Collect(Zone(Checkpoint.CheckType.Ring, p + new Vector3(4f, 15f, 20f), 90f), a));        // within its plane's slab
        Assert.Equal(N, Collect(Zone(Checkpoint.CheckType.Ring, p + new Vector3(6f, 0f, 0f), 90f), a));          // beyond it
        Assert.Equal(N, Collect(Zone(Checkpoint.CheckType.Ring, p + new Vector3(0f, 25f, 25f), 90f), a));        // outside the ring
        Assert.Equal(N, Collect(Zone(Checkpoint.CheckType.Ring, p, 90f), a, 1 << Useful.VehiclesLayer));        // not a layer asked
        Assert.Equal(S, Collect(Zone(Checkpoint.CheckType.Flag, p + new Vector3(20f, -55f, 0f), 0f), a));       // below the top
        Assert.Equal(N, Collect(Zone(Checkpoint.CheckType.Flag, p + new Vector3(20f, -65f, 0f), 0f), a));
        Mission ff = Useful.UseCrtMission;
        Assert.Equal(S, Collect(CheckpointFree.Create(50, p + new Vector3(0f, 10f, 12f), Quaternion.identity, null, ff, 16f, null), a));
        Assert.Equal(N, Collect(CheckpointFree.Create(51, p + new Vector3(0f, 10f, 13f), Quaternion.identity, null, ff, 16f, null), a));

        CheckpointLanding strip = CheckpointLanding.Create(52, p, Quaternion.Euler(0f, 90f, 0f), null, ff, 4f, null);
        strip.SetLength(100f);
        strip.SetWidth(30f);
        strip.StopToCollect = true;
        Assert.Equal(S, Collect(strip, a));
        a.OwnRigid.velocity = a.Forward * 10f;
        Assert.Equal(N, Collect(strip, a));                                 // not stopped
        strip.StopToCollect = false;
        strip.MaxSpeedToCollect = 12f;
        Assert.Equal(S, Collect(strip, a));
        strip.MaxSpeedToCollect = 8f;
        Assert.Equal(N, Collect(strip, a));                                 // too fast
        strip.MaxSpeedToCollect = 0f;
        strip.GroundOnly = true;
        Assert.False(strip.IsUsableBy(PhysTypeSystem.Aircraft));
        Assert.True(strip.IsUsableBy(PhysTypeSystem.Vehicle));
        Assert.Equal(N, Collect(strip, a));                                 // ground vehicles only
        strip.GroundOnly = false;
        a.SetInFlight(100f, -1f);
        Assert.Equal(N, Collect(strip, a));                                 // not on the ground

        Checkpoint trigger = Zone(Checkpoint.CheckType.Trigger, p, 0f), silent = Zone(Checkpoint.CheckType.Ring, p, 0f), ring = Zone(Checkpoint.CheckType.Ring, p, 0f);
        silent.IsSilent = true;
        Assert.Equal(S, Collect(trigger, a));
        foreach (Checkpoint cp in new[] { trigger, silent, ring })
            cp.ChangeVisibility(true);
        Assert.False(trigger.Model.activeSelf || silent.Model.activeSelf);  // never shown
        Assert.True(ring.Model.activeSelf);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void FreeFlightChainingAfterInsertAndRemove()
    {
        AircraftPhysics a = FreeFlightOnTheRunway();
        Mission ff = Useful.UseCrtMission;
        ArrayR<Checkpoint> all = ff.AllCheckpoints;
        Vector3 p = a.Position;
        ff.AddCheckpointInFreeFlightMission(0, p + Vector3.up * 500f);
        ff.AddCheckpointInFreeFlightMission(1, p + Vector3.up * 600f);
        ff.AddCheckpointInFreeFlightMission(1, p);                           // inserted between, where the aircraft is
        Checkpoint first = all[0], inserted = all[1], last = all[2];
        Assert.Same(first, inserted.Previous);
        Assert.Same(inserted, last.Previous);
        Assert.Equal(new[] { 1, 3, 2 }, new[] { first.Id, inserted.Id, last.Id });
        ff.SetLandingInFreeFlightMission(Useful.UseWorldContainer.Airports[0].Runways[0], true);
        Assert.Same(last, all[3].Previous);
        Assert.Equal(4, ff.NumCheckpoints);

        ff.RemoveCheckpointInFreeFlightMission(2);
        Assert.Same(inserted, all[2].Previous);                             // the landing follows the inserted one
        ff.RemoveCheckpointInFreeFlightMission(-1);                         // the landing
        Assert.Equal(2, all.Count);
        ff.RemoveCheckpointInFreeFlightMission(-1);                         // the last is no landing: kept
        Assert.Equal(2, all.Count);

        Host.Do("frames 2", TextWriter.Null);
        Assert.Same(first, ff.FirstCrtCheckpoint);
        Assert.Equal(Checkpoint.Collected.TBD, first.IsCollected);          // 500 m above
        ff.AddCheckpointInFreeFlightMission(0, p);                          // a new first one, where the aircraft is
        Host.Do("frames 2", TextWriter.Null);
        Assert.Equal(Checkpoint.Collected.Success, all[0].IsCollected);
        Assert.Same(first, ff.FirstCrtCheckpoint);                          // then the old first one
        Assert.True(ff.RemoveAllCollectedCheckpointInFreeFlightMission());
        Assert.False(ff.RemoveAllCollectedCheckpointInFreeFlightMission());
        Assert.Equal(2, all.Count);
        Assert.Null(first.Previous);
        Assert.Same(first, inserted.Previous);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void RewardsByTimeCheckpointsReachedAndFollowShare()
    {
        Scene.Build();
        PlayerPrefs.SetInt(MissionsManager.PrefMission + "FOLLOW-1", (int)LockState.Unlocked);
        foreach (string action in new[] { "frames 2", "click UI/Menus/Tabs/Missions", "click UI/Menus/Missions/List/FOLLOW-1", "click UI/Menus/Missions/Start" })
            Host.Do(action, TextWriter.Null);
        Mission follow = Useful.UseCrtMission;
        Func<C, string, Mission.Reward> reward = (c, prm) => new Mission.Reward { Conditions = c, CondParams = prm, RewardParams = "1" };
        Func<float, int, float, bool[]> won = (time, reached, share) =>
        {
            follow.Rewards = new[] { reward(C.Complete_In, "60"), reward(C.Reach_All_Checkpoints, ""), reward(C.Reach_All_Checkpoints, "2"),
                                     reward(C.Complete_In | C.Reach_All_Checkpoints, "60"), reward(C.Special1, "80") };
            Useful.UseMissionsMng.Param02Mission = share;
            follow.CheckRewardsWon(time, reached);
            return Array.ConvertAll(follow.Rewards, r => r.IsWon);
        };
        Assert.Equal(new[] { true, true, true, true, true }, won(60.9f, 3, 0.8f));
        Assert.Equal(new[] { false, false, true, false, false }, won(61f, 2, 0.79f));
        Assert.Equal(new[] { true, false, true, false, true }, won(10f, 2, 1f));
        Assert.Equal(new[] { false, false, false, false, true }, won(70f, 1, 0.9f));
    }

    [Fact]
    public void ASkippedMissionIsSavedCompletedWithoutRewardsAndOpensTheNextOnes()
    {
        Scene.Build();
        PlayerPrefs.SetInt(MissionsManager.PrefWings, 25);                 // as if earned
        foreach (string action in new[] { "frames 2", "click UI/Menus/Tabs/Missions", "click UI/Menus/Missions/Start", "frames 1",
                                          "click UI/Game/SubPanel/Menu", "click UI/InGameMenu/Skip" })
            Host.Do(action, TextWriter.Null);
        Assert.Equal("MISSION COMPLETE\nMISSION SKIPPED\nTIME 0:00\n+0 WINGS", Scene.Find("UI/Game/End/Finish").GetComponent<UILabel>().text);
        Assert.Equal(5, PlayerPrefs.GetInt(MissionsManager.PrefWings));
        Assert.Equal((int)LockState.LAST, PlayerPrefs.GetInt(MissionsManager.PrefMission + "ROUTE-1"));
        Assert.Equal((int)LockState.Unlocked, PlayerPrefs.GetInt(MissionsManager.PrefMission + "FOLLOW-1"));

        Mission route = Useful.UseCrtMission;
        route.DecodeMissionStatus(route.EncodeMissionStatus());
        Assert.Equal(LockState.CanGoNext, route.LockStatus);
        Assert.All(route.Rewards, r => Assert.False(r.IsWon));
        Assert.Empty(EngineLoop.Errors);
    }
}
