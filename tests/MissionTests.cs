using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;
using C = Mission.Reward.TypeCondition;
using S = Checkpoint.Collected;

// Missions started from the missions menu and flown with the axes: checkpoints, the end, rewards, wings and unlocks;
// free-flight checkpoints; the HSI and the flight vector; the saved status. Then the rules they rest on.
public class MissionTests
{
    const string Menu = "UI/Menus/Missions/";

    public static void Do(params string[] actions)
    {
        foreach (string action in actions)
        {
            StringWriter output = new StringWriter();
            Host.Do(action, output);
            Assert.Equal("", output.ToString());
        }
    }

    static MissionsManager Mng { get { return Useful.UseMissionsMng; } }
    static Mission Crt { get { return Useful.UseCrtMission; } }
    static Checkpoint Cp(int id) { return Crt.GetCheckpoint(id); }
    static int Wings { get { return PlayerPrefs.GetInt(MissionsManager.PrefWings); } }
    static string Text(string path) { return Scene.Find(path).GetComponent<UILabel>().text; }

    // The game started (missions saved as open first, when asked), then the mission started from the missions menu.
    public static AircraftPhysics Start(string code, params string[] open)
    {
        Scene.Build();
        foreach (string opened in open)
            PlayerPrefs.SetInt(MissionsManager.PrefMission + opened, (int)LockState.Unlocked);
        Do("frames 2", "click UI/Menus/Tabs/Missions", "click " + Menu + "List/" + code, "click " + Menu + "Start", "frames 1");
        // Null when the mission has no Turboprop.
        return Scene.Find("Turboprop")?.GetComponent<AircraftPhysics>();
    }

    // The aircraft on its way at the speed of level flight (a test's direct flight setup).
    static void Place(AircraftPhysics a, Vector3 pos, float heading)
    {
        a.transform.position = pos;
        a.transform.rotation = Quaternion.Euler(0f, heading, 0f);
        // SetInFlight returns the throttle for level flight at 250; fed as the throttle input, it
        // keeps the user input from pulling the aircraft off that speed.
        a.GetComponent<AircraftUserInput>().ReceiveThrottleInput(new Vector2(0f, a.SetInFlight(250f, -1f)));
    }

    // Flown as a pilot would, with the axes: the stick down the heights of the track's points, gear and flaps out past
    // gearAt (m along the track), idle 25 m above its end; on the ground the pedals on its line and the brakes.
    static void FlyDown(AircraftPhysics a, Vector3[] track, float gearAt, Func<bool> done)
    {
        // Cross(up, dir) is the track's right in Unity's axes; heading +x it points to -z.
        Vector3 dir = Useful.GetPlanarVector(track[track.Length - 1] - track[0], true), side = Vector3.Cross(Vector3.up, dir);
        Func<Vector3, float> along = p => Vector3.Dot(p - track[0], dir);
        Func<float, string> f = v => v.ToString(CultureInfo.InvariantCulture);
        // At most 800 steps of 15 frames, 12,000 frames in all.
        for (int i = 0; i < 800 && !done(); i++)
        {
            float s = along(a.Position);
            int k = 1;
            // Picks the segment whose end lies beyond the aircraft; k stays between 1 and the last
            // index, so past the end the last segment is extended.
            while (k < track.Length - 1 && s > along(track[k]))
                k++;
            // Height is interpolated along segment k and held at the first point's height before
            // it; on the ROUTE-1 track, 600 m past (-5400, 159) the slope is -39 / 1200 and the
            // target 139.5 m.
            float s0 = along(track[k - 1]), slope = (track[k].y - track[k - 1].y) / (along(track[k]) - s0);
            float height = track[k - 1].y + slope * Mathf.Max(0f, s - s0);
            // Flaps and gear are tapped only while the gear state reads 0, so the taps are not
            // repeated every step.
            if (s > gearAt && a.GearStateByAnimation == 0)
                Do("button FlapsDown", "button FlapsDown", "button Gear");
            // Idle below 25 m above the end point; the throttle axis stays at -1 until the reset
            // after the loop.
            if (s > gearAt && a.Position.y < track[track.Length - 1].y + 25f)
                Do("axis Throttle -1");
            // Pitch follows the height error and the vertical speed against the slope's rate,
            // clamped to ±0.5; 10 m above the line with matching sink rate gives 0.05 × 10 = 0.5.
            float pitch = Mathf.Clamp(0.05f * (a.Position.y - height) + 0.2f * (a.Velocity.y - slope * Vector3.Dot(a.Velocity, dir)), -0.5f, 0.5f);
            // Steering back to the line on the ground: 4 m to the right with no side speed gives
            // -0.2.
            float yaw = Mathf.Clamp(-0.05f * Vector3.Dot(a.Position - track[0], side) - 0.3f * Vector3.Dot(a.Velocity, side), -1f, 1f);
            bool ground = a.IsGrounded;
            // In the air only pitch is used; on the ground only yaw, with full brakes.
            Do("axis Pitch " + f(ground ? 0f : pitch), "axis Yaw " + f(ground ? yaw : 0f), "axis Brakes " + (ground ? "1" : "0"), "frames 15");
        }
        // Axes released so the next step or call starts from neutral.
        Do("axis Pitch 0", "axis Yaw 0", "axis Brakes 0", "axis Throttle 0");
    }

    static void FramesUntil(Func<bool> done, int max = 3000)
    {
        // Checked every 30 frames, so the condition can be met up to 29 frames early.
        for (int i = 0; i < max && !done(); i += 30)
            Do("frames 30");
    }

    [Fact]
    public void RouteInOrderThenLandingWinsRewardsWingsTheNextMissionsInPersonAndAnAffordableVehicle()
    {
        Scene.Build();
        Do("frames 2", "click UI/Menus/Tabs/Missions", "click " + Menu + "List/FLAGS-1");
        Assert.True(Scene.Find(Menu + "List/FLAGS-1/Lock").activeSelf);
        StringWriter refused = new StringWriter();
        // A locked mission's Start is refused, and the host's reply says so.
        Host.Do("click " + Menu + "Start", refused);
        Assert.StartsWith("refused", refused.ToString());

        AircraftPhysics a = Start("ROUTE-1");
        Assert.Equal(Mission.TypeGameplay.Route, Crt.TypeOfMission);
        Assert.True(Cp(1).Model.activeSelf && Cp(2).Model.activeSelf && !Cp(3).Model.activeSelf);   // the current one, the next one
        Vector3[] track = { new Vector3(-9000, 159, 0), new Vector3(-5400, 159, 0), new Vector3(-4200, 120, 0), new Vector3(-3000, 80, 0), new Vector3(-500, 10, 0) };
        // Stops at the first checkpoint; the next call goes on from where the aircraft is, with
        // the same track.
        FlyDown(a, track, 6000f, () => Mng.NumCheckpointsReached == 1);
        Assert.True(Cp(1).IsCollected == S.Success && !Cp(1).Model.activeSelf && Crt.FirstCrtCheckpoint == Cp(2));

        FlyDown(a, track, 6000f, () => Mng.IsMissionOver);
        Assert.Equal(4, Mng.NumCheckpointsReached);
        Assert.True(a.IsGrounded && a.Velo <= 25f);
        Assert.False(Scene.Find("UI/Game/SubPanel").activeSelf);
        Assert.Equal("MISSION COMPLETE\nALL CHECKPOINTS REACHED\nTIME " + Useful.TimeString(Mng.TimerMission) + "\n+45 WINGS", Text("UI/Game/End/Finish"));
        Assert.All(Crt.Rewards, r => Assert.True(r.IsClaimed));
        Assert.Equal(45 - 10, Wings);                                   // In Person bought

        Do("click UI/Game/End/Continue", "click " + Menu + "List/ROUTE-1");
        Assert.False(Scene.Find(Menu + "List/FLAGS-1/Lock").activeSelf || Scene.Find(Menu + "List/FOLLOW-1/Lock").activeSelf);
        Assert.True(Scene.Find(Menu + "List/ROUTE-1/Done").activeSelf);
        Assert.Equal("Complete the route: DONE\nComplete in 2:30: DONE\nReach all checkpoints: DONE", Text(Menu + "Rewards"));
        // The APC takes 25 wings, 35 down to 10.
        Do("click UI/Menus/Tabs/FreeFlight", "click UI/Menus/FreeFlight/Vehicles/APC", "click UI/Message/Confirm", "frames 1");
        Assert.Null(Scene.Find("UI/Menus/FreeFlight/Vehicles/APC/Lock"));
        Assert.Equal(10, Wings);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void FlagsInAnyOrderThenALandingThatNeedsAStopEndsWithTheCountReached()
    {
        AircraftPhysics a = Start("FLAGS-1", "FLAGS-1");
        Assert.Equal(Mission.TypeGameplay.Flags, Crt.TypeOfMission);
        foreach (int flag in new[] { 3, 1 })
        {
            // From 800 m west and 100 m above, heading east onto the flag; 3 before 1 shows any
            // order is taken.
            Place(a, Cp(flag).transform.position + new Vector3(-800f, 100f, 0f), 90f);
            FramesUntil(() => Cp(flag).IsCollected != S.TBD);
            Assert.Equal(S.Success, Cp(flag).IsCollected);
        }
        Assert.False(Mng.IsMissionOver);                                 // the landing is still ahead

        Place(a, new Vector3(4000f, 82f, 0f), 270f);
        Vector3[] track = { new Vector3(4000f, 82f, 0f), new Vector3(600f, 10f, 0f) };
        // Stops once slow on the ground, before the landing checkpoint is judged.
        FlyDown(a, track, 0f, () => a.IsGrounded && a.Velo < 10f);
        Assert.Equal(S.TBD, Cp(4).IsCollected);                          // rolling
        FlyDown(a, track, 0f, () => Mng.IsMissionOver);
        // The landing needs a stop, so it completes only at StopSpeed or below.
        Assert.True(a.Velo <= CheckpointLanding.StopSpeed);
        Assert.StartsWith("MISSION COMPLETE\n3 OF 4 CHECKPOINTS REACHED\n", Text("UI/Game/End/Finish"));
        Assert.True(Crt.Rewards[0].IsClaimed && Crt.Rewards[1].IsClaimed && !Crt.Rewards[2].IsWon);   // not all flags
        Assert.Equal(20, Wings);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void DestroyedAircraftFailsTheMissionWithoutReward()
    {
        AircraftPhysics a = Start("ROUTE-1");
        Place(a, new Vector3(-2400f, 312f, 500f), 90f);                 // over the island
        Do("axis Pitch 1");
        FramesUntil(() => Mng.IsMissionOver);
        Assert.True(a.GetComponent<Damageable>().IsDestroyed);
        Assert.Equal("MISSION FAILED\nCAUSE: Aircraft destroyed", Text("UI/Game/End/Finish"));
        Assert.All(Crt.Rewards, r => Assert.False(r.IsWon));
        Assert.Equal(0, Wings);
        // A failed mission saves no opening for the next one.
        Assert.False(PlayerPrefs.HasKey(MissionsManager.PrefMission + "FLAGS-1"));
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void EmergencyLandingAndFollowJudgeTheirSpecialReward()
    {
        AircraftPhysics a = Start("EMERGENCY-1", "EMERGENCY-1");
        Assert.Equal(Mission.TypeGameplay.EmergencyLanding, Crt.TypeOfMission);
        // The engines stop during these frames in this mission.
        Do("frames 300");
        Assert.True(a.EnginesAllStopped);
        FlyDown(a, new[] { new Vector3(7000f, 244f, -1600f), new Vector3(7000f, 2f, -4800f) }, 2200f, () => Mng.IsMissionOver);
        Assert.InRange(Mng.Param01Mission, 100f, 900f);                  // rolled from the touchdown
        Assert.True(Crt.Rewards[2].IsClaimed);

        Start("FOLLOW-1", "FOLLOW-1");
        Assert.Equal(Mission.TypeGameplay.Follow, Crt.TypeOfMission);
        FramesUntil(() => Mng.IsMissionOver);
        Assert.Equal(1f, Mng.Param02Mission);                            // always within 600 m of the leader
        Assert.True(Crt.Rewards[2].IsClaimed);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void FreeFlightCheckpointsAddedRemovedLandingOnAChosenRunwayFlown()
    {
        Scene.Build();
        const string Cps = "click UI/InGameMenu/Checkpoints/";
        Do("frames 2", "click UI/Menus/Tabs/FreeFlight", "click UI/Menus/FreeFlight/StartLocs/North", "click UI/Menus/FreeFlight/Params/Items/Runway1/Approach",
           "click UI/Menus/FreeFlight/Fly", "frames 1", "click UI/Game/SubPanel/Menu", Cps + "Add", Cps + "Add", Cps + "Add", Cps + "Remove", Cps + "Landing/27");
        AircraftPhysics a = Scene.Find("Turboprop").GetComponent<AircraftPhysics>();
        ArrayR<Checkpoint> all = Crt.AllCheckpoints;
        Assert.Equal(3, all.Count);
        Assert.Same(all[1], all[2].Previous);
        Assert.InRange(all[1].transform.position.x - a.Position.x, 1990f, 2000f);  // ahead (the taps' frames flown since), one after the other
        Assert.Equal(-1f, all[2].transform.forward.x, 3);                   // runway 27, then 09
        Do(Cps + "Landing/09", "click UI/InGameMenu/Resume");
        Checkpoint landing = all[2];
        Assert.Equal(1f, landing.transform.forward.x, 3);

        FramesUntil(() => all[1].IsCollected != S.TBD);
        Assert.Equal(S.Success, all[0].IsCollected);
        Assert.Same(landing, Crt.FirstCrtCheckpoint);
        // Only the landing stays, with no previous one.
        Do("click UI/Game/SubPanel/Menu", Cps + "RemoveCollected", "click UI/InGameMenu/Resume", "frames 1");
        Assert.Equal(1, all.Count);
        Assert.Null(landing.Previous);

        Place(a, new Vector3(-3000f, 80f, 0f), 90f);
        FlyDown(a, new[] { new Vector3(-3000f, 80f, 0f), new Vector3(-500f, 10f, 0f) }, 0f, () => landing.IsCollected != S.TBD);
        Assert.True(a.IsGrounded && a.Velo <= 25f);
        Assert.False(Mng.IsMissionOver);                                 // free flight goes on
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void TheHSIShowsTheLandingApproachTheFlightVectorPicksTheCheckpointAhead()
    {
        const string Cam = "click UI/Game/SubPanel/Camera", Markers = "UI/Game/Markers/Checkpoint1";
        AircraftPhysics a = Start("ROUTE-1");
        Do(Cam, "frames 10");                                           // a view showing the flight vector
        Assert.True(Scene.Find(Markers).activeSelf && !Scene.Find(Markers + "/Arrow").activeSelf);      // its arrow hidden
        Assert.True((Scene.Find("UI/Game/Aircraft/Common/VectorIcon").transform.localPosition - Scene.Find(Markers).transform.localPosition).magnitude < 5f);
        Do(Cam, Cam, Cam, "frames 2");                                  // past the tail's and the HUD's: the captain's seat
        Assert.False(a.GetComponentInChildren<ScreenHSI>().PathContainer.gameObject.activeSelf);          // a ring is next

        a = Start("EMERGENCY-1", "EMERGENCY-1");                        // the landing first
        Do(Cam, Cam, Cam, Cam, "frames 2");
        Transform path = a.GetComponentInChildren<ScreenHSI>().PathContainer;
        Assert.True(path.gameObject.activeSelf);
        Assert.Equal(0f, path.Find("PathDeviation").localPosition.x, 1);    // on the runway's line
        // 300 m to the side; the deviation bar moves off centre but within its range.
        Place(a, a.Position + new Vector3(300f, 0f, 0f), 180f);
        Do("frames 1");
        Assert.InRange(path.Find("PathDeviation").localPosition.x, 1f, 59f);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void SavedStatusSurvivesARestartWithTheSameSavedData()
    {
        // A temporary path whose file is deleted at once, so the prefs start from no file.
        Scene.PrefsFile = System.IO.Path.GetTempFileName();
        File.Delete(Scene.PrefsFile);
        Start("FOLLOW-1", "FOLLOW-1");
        FramesUntil(() => Mng.IsMissionOver);
        // The same prefs file is loaded again, as after a restart.
        Scene.Build();                                                  // the player restarted
        // The file is removed and the path cleared once loaded, so no later build reads it.
        File.Delete(Scene.PrefsFile);
        Scene.PrefsFile = null;
        Do("frames 2", "click UI/Menus/Tabs/Missions", "click " + Menu + "List/FOLLOW-1");
        Assert.Equal(LockState.CanGoNext, Mng.FindMission("FOLLOW-1", true).LockStatus);
        Assert.True(Scene.Find(Menu + "List/FOLLOW-1/Done").activeSelf);
        Assert.Equal("Finish the rings: DONE\nComplete in 1:00: DONE\nFollow 80% of the time: DONE", Text(Menu + "Rewards"));
        Assert.Equal(LockState.Unlocked, Mng.FindUnlock("APC").LockStatus);
        Assert.Equal(35 - 25, Wings);                                   // the APC bought
        Assert.Empty(EngineLoop.Errors);
    }
}

public class MissionRulesTests
{
    // the free-flight mission started from the menu, the turboprop at rest on runway 09
    static AircraftPhysics FreeFlightOnTheRunway()
    {
        Scene.Build();
        // 120 frames for the aircraft to come to rest on the runway.
        MissionTests.Do("frames 2", "click UI/Menus/Tabs/FreeFlight", "click UI/Menus/FreeFlight/Fly", "frames 120");
        return Scene.Find("Turboprop").GetComponent<AircraftPhysics>();
    }

    /// <summary>
    /// The checkpoint is made current first; only colliders on the mask's layers count, the
    /// aircraft's layer by default.
    /// </summary>
    static S Collect(Checkpoint cp, PhysSystem ps, int mask = 1 << Useful.AircraftLayer)
    {
        cp.SetNextState(true);
        return cp.CheckCollected(new[] { ps }, mask);
    }

    static Checkpoint Zone(Checkpoint.CheckType type, Vector3 pos, float heading = 0f)
    {
        GameObject go = new GameObject("Zone");
        go.transform.position = pos;
        go.transform.rotation = Quaternion.Euler(0f, heading, 0f);
        return go.Add<Checkpoint>(c => { c.TypeCheckpoint = type; c.Size = 30f; c.Model = new GameObject("Model"); });
    }

    [Fact]
    public void CollectionByPlaceLayerKindSpeedAndGround()
    {
        AircraftPhysics a = FreeFlightOnTheRunway();
        Vector3 p = a.Position;
        // Along the ring's axis (+x at heading 90) the slab reaches past 4 m but not 6 m; 15 up
        // and 20 across are within its size of 30.
        Assert.Equal(S.Success, Collect(Zone(Checkpoint.CheckType.Ring, p + new Vector3(4f, 15f, 20f), 90f), a));     // within its slab
        Assert.Equal(S.TBD, Collect(Zone(Checkpoint.CheckType.Ring, p + new Vector3(6f, 0f, 0f), 90f), a));          // beyond it
        Assert.Equal(S.TBD, Collect(Zone(Checkpoint.CheckType.Ring, p, 90f), a, 1 << Useful.VehiclesLayer));        // not a layer asked
        // The flag collects 55 m above its base but not 65 m.
        Assert.Equal(S.Success, Collect(Zone(Checkpoint.CheckType.Flag, p + new Vector3(20f, -55f, 0f)), a));       // below its top
        Assert.Equal(S.TBD, Collect(Zone(Checkpoint.CheckType.Flag, p + new Vector3(20f, -65f, 0f)), a));
        Mission ff = Useful.UseCrtMission;
        // Free checkpoints of size 16 collect within 16 m: 10 up and 12 ahead is 15.6 m, 13 ahead
        // is 16.4 m.
        Assert.Equal(S.Success, Collect(CheckpointFree.Create(50, p + new Vector3(0f, 10f, 12f), Quaternion.identity, null, ff, 16f, null), a));
        Assert.Equal(S.TBD, Collect(CheckpointFree.Create(51, p + new Vector3(0f, 10f, 13f), Quaternion.identity, null, ff, 16f, null), a));

        CheckpointLanding strip = CheckpointLanding.Create(52, p, Quaternion.Euler(0f, 90f, 0f), null, ff, 4f, null);
        strip.SetLength(100f);
        strip.SetWidth(30f);
        strip.StopToCollect = true;
        Assert.Equal(S.Success, Collect(strip, a));
        a.OwnRigid.velocity = a.Forward * 10f;
        Assert.Equal(S.TBD, Collect(strip, a));                         // not stopped
        strip.StopToCollect = false;
        strip.MaxSpeedToCollect = 8f;
        Assert.Equal(S.TBD, Collect(strip, a));                         // too fast
        strip.MaxSpeedToCollect = 12f;
        Assert.Equal(S.Success, Collect(strip, a));
        strip.GroundOnly = true;
        Assert.Equal(S.TBD, Collect(strip, a));                         // ground vehicles only
        strip.GroundOnly = false;
        a.SetInFlight(100f, -1f);
        Assert.Equal(S.TBD, Collect(strip, a));                         // not on the ground

        Checkpoint trigger = Zone(Checkpoint.CheckType.Trigger, p), silent = Zone(Checkpoint.CheckType.Ring, p);
        silent.IsSilent = true;
        Assert.Equal(S.Success, Collect(trigger, a));
        trigger.ChangeVisibility(true);
        silent.ChangeVisibility(true);
        Assert.False(trigger.Model.activeSelf || silent.Model.activeSelf);  // never shown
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
        // Inserting at index 1 relinks the chain around the new one.
        ff.AddCheckpointInFreeFlightMission(1, p + Vector3.up * 550f);      // inserted between
        Checkpoint first = all[0], inserted = all[1], last = all[2];
        Assert.Same(first, inserted.Previous);
        Assert.Same(inserted, last.Previous);
        ff.SetLandingInFreeFlightMission(Useful.UseWorldContainer.Airports[0].Runways[0], true);
        Assert.Same(last, all[3].Previous);

        ff.RemoveCheckpointInFreeFlightMission(2);
        Assert.Same(inserted, all[2].Previous);                         // the landing follows the inserted one
        ff.RemoveCheckpointInFreeFlightMission(-1);                     // the landing
        // -1 removes the last only when it is a landing.
        ff.RemoveCheckpointInFreeFlightMission(-1);                     // the last is no landing: kept
        Assert.Equal(2, all.Count);

        // Placed at the aircraft, it is collected within two frames.
        ff.AddCheckpointInFreeFlightMission(0, p);                      // a new first one, where the aircraft is
        MissionTests.Do("frames 2");
        Assert.Equal(S.Success, all[0].IsCollected);
        Assert.Same(first, ff.FirstCrtCheckpoint);                      // then the old first one
        // True when something was removed; a second call finds nothing.
        Assert.True(ff.RemoveAllCollectedCheckpointInFreeFlightMission());
        Assert.False(ff.RemoveAllCollectedCheckpointInFreeFlightMission());
        Assert.Equal(2, all.Count);
        Assert.Null(first.Previous);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void RewardsByTimeCheckpointsReachedAndFollowShare()
    {
        MissionTests.Start("FOLLOW-1", "FOLLOW-1");
        Mission follow = Useful.UseCrtMission;
        // Rewards are rebuilt on every call, so no won flag carries over between cases.
        Func<C, string, Mission.Reward> reward = (c, prm) => new Mission.Reward { Conditions = c, CondParams = prm, RewardParams = "1" };
        Func<float, int, float, bool[]> won = (time, reached, share) =>
        {
            follow.Rewards = new[] { reward(C.Complete_In, "60"), reward(C.Reach_All_Checkpoints, ""), reward(C.Reach_All_Checkpoints, "2"),
                                     reward(C.Complete_In | C.Reach_All_Checkpoints, "60"), reward(C.Special1, "80") };
            Useful.UseMissionsMng.Param02Mission = share;
            follow.CheckRewardsWon(time, reached);
            return Array.ConvertAll(follow.Rewards, r => r.IsWon);
        };
        // 60.9 s counts as within "60"; an empty param asks for every checkpoint, "2" for two;
        // Special1 "80" is met by a 0.8 share.
        Assert.Equal(new[] { true, true, true, true, true }, won(60.9f, 3, 0.8f));
        // At 61 s and 2 reached, only the two-checkpoint reward holds; 0.79 falls short of 80.
        Assert.Equal(new[] { false, false, true, false, false }, won(61f, 2, 0.79f));
        // A combined condition needs both parts.
        Assert.Equal(new[] { true, false, true, false, true }, won(10f, 2, 1f));
    }
}
