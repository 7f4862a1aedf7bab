// The missions played from the missions menu, with their objects, rewards and the unlocks behind them; their checkpoint
// packs (Resources "Missions/<code>"), the route's markers and the mods. Positions are the world's (the missions at 0):
// North field's runway 09/27 from x -1200 to 1200 at y 12.8; South bay's runway 18/36 from z -4200 to -5800 at x 7000.
using System.Collections.Generic;
using UnityEngine;
using C = Mission.Reward.TypeCondition;
using P = Mission.MsTypeParam;

public static partial class Scene
{
    /// <summary>
    /// Builds the four playable missions and their supporting prefabs. The finish and stop
    /// placeholders, the two mod prefabs and the skip fee go on mm first. Each mission then gets a
    /// checkpoint pack prefab, a Mission object and its rewards. The missions are appended to
    /// mm.Missions, and the menu is built from them. mm.Prefabs and mm.Missions must already be
    /// filled, as BuildMissions does, because their current lengths set the mod indices and the
    /// appended order.
    /// </summary>
    static void BuildMissionRoutes(MissionsManager mm)
    {
        GameObject missions = Find("Missions");
        mm.PrefabRouteFinishNormal = Placeholder("Checkpoints/FinishNormal", "FinishFlag");
        mm.PrefabRouteFinishLandingSlow = Placeholder("Checkpoints/FinishLandingSlow", "FinishSlow");
        mm.PrefabRouteFinishLandingStop = Placeholder("Checkpoints/FinishLandingStop", "FinishStop");
        mm.PrefabRouteStop = Placeholder("Checkpoints/Stop", "StopSign");
        Prefab("Prefabs/Mods/EmergencyLanding").Add<ModEmergencyLanding>();
        Prefab("Prefabs/Mods/FollowTraining").Add<ModFollowTraining>();
        // These indices are taken before the two appends, so they point at the EmergencyLanding
        // and FollowTraining entries added next. For example, with BuildMissions' 11 prefabs and
        // nothing appended since, they are 11 and 12.
        int modEmergency = mm.Prefabs.Length, modFollow = modEmergency + 1;
        mm.Prefabs = Append(Append(mm.Prefabs, PrefabData("EmergencyLanding", "Prefabs/Mods/", MissionsManager.PrefabType.Mod)),
                            PrefabData("FollowTraining", "Prefabs/Mods/", MissionsManager.PrefabType.Mod));
        // The fee is stored XOR-ed with MissionsManager.CostKey, as Unlock does for wing costs;
        // XOR-ing it again with the same key gives back 20.
        mm.SkipMissionFee = 20 ^ MissionsManager.CostKey;

        // a route through three rings down to runway 09, landing slowly
        GameObject pack = Prefab("Missions/ROUTE-1");
        // Ring 1 has no previous checkpoint, so it comes first. Each later ring names the one
        // before it as Previous, which is what makes the order fixed.
        Checkpoint r1 = Ring(pack, 1, new Vector3(-5400f, 159f, 0f), 90f, null);
        // The rings are 1200 m apart along +x and descend from 159 m to 120 m to 80 m, leading the
        // aircraft down toward the runway.
        Checkpoint r2 = Ring(pack, 2, new Vector3(-4200f, 120f, 0f), 90f, r1);
        Checkpoint r3 = Ring(pack, 3, new Vector3(-3000f, 80f, 0f), 90f, r2);
        // Centre x 155 with length 2090 spans x -890 to 1200, which ends at runway 09's east end.
        // Heading 90 faces +x, and ring 3 must be passed before this landing counts.
        Landing(pack, 4, new Vector3(155f, 12.8f, 0f), 90f, 2090f, r3, l => l.MaxSpeedToCollect = 25f);
        // The player's turboprop starts 600 m before ring 1 at x -6000, flying east at "250" with
        // no throttle given.
        Mission route = MissionWithObjects(missions, "ROUTE-1", "NORTH CIRCUIT", "Fly the three rings in order, then land on runway 09.",
            LockState.Unlocked, 1, Flying(0, "Turboprop", new Vector3(-6000f, 162f, 0f), 90f, "250"));
        // The reward strings start with a number followed by ids. FLAGS-1 and EMERGENCY-1 are
        // codes of the missions built below, and InPerson is an id in mm.Unlocks. The Complete_In
        // value is in seconds: 150 s is 2:30.
        route.Rewards = new[] {
            Reward("Complete the route", C.Complete_Mission, "", "15; FLAGS-1; EMERGENCY-1; InPerson"),
            Reward("Complete in 2:30", C.Complete_In, "150", "10"),
            Reward("Reach all checkpoints", C.Reach_All_Checkpoints, "", "20; FOLLOW-1") };

        // three flags in any order; landing is possible from the start, on runway 27, stopped
        pack = Prefab("Missions/FLAGS-1");
        // The flags have no Previous, so any order is accepted. They stand at ground level (y 12),
        // 1500 m north and south of the runway's axis.
        Flag(pack, 1, new Vector3(-2000f, 12f, 1500f));
        Flag(pack, 2, new Vector3(2000f, 12f, 1500f));
        Flag(pack, 3, new Vector3(0f, 12f, -1500f));
        // Heading 270 faces -x. Centre -155 with length 2090 spans x -1200 to 890, the runway-27
        // end. With a null Previous, landing is not tied to the flags.
        Landing(pack, 4, new Vector3(-155f, 12.8f, 0f), 270f, 2090f, null, l => l.StopToCollect = true);
        Mission flags = MissionWithObjects(missions, "FLAGS-1", "FLAG RUN", "Pass the three flags, in any order, then land on runway 27 and stop.",
            LockState.Locked, 1, Flying(0, "Turboprop", new Vector3(-5000f, 112f, 1500f), 90f, "250"));
        // The last reward grants the NightStorm unlock with a leading 0. 480 s is 8:00.
        flags.Rewards = new[] {
            Reward("Land on runway 27", C.Complete_Mission, "", "10"),
            Reward("Complete in 8:00", C.Complete_In, "480", "10"),
            Reward("All flags, then land", C.Reach_All_Checkpoints, "", "0; NightStorm") };

        // engines out: glide down to South bay's runway 18 and stop; the landing distance judged
        pack = Prefab("Missions/EMERGENCY-1");
        // Centre z -5155 and length 1290 span z -4510 to -5800, which ends at runway 18's far end.
        // Heading 180 faces -z.
        Landing(pack, 1, new Vector3(7000f, 4.8f, -5155f), 180f, 1290f, null, l => l.StopToCollect = true);
        // The aircraft starts 2600 m north of the runway's start (z -1600 against -4200), 244 m
        // up.
        Mission.MsObj deadStick = Flying(0, "Turboprop", new Vector3(7000f, 244f, -1600f), 180f, "220");
        // This is appended after UserControlled and SetInFlight, so the parameter order is user,
        // flight, then engine RPM.
        deadStick.Params.Add(new Mission.MsParam(P.EnginesInitialRPM, "0"));
        // Mod object id 1 uses the EmergencyLanding prefab index captured above.
        Mission emergency = MissionWithObjects(missions, "EMERGENCY-1", "DEAD STICK", "Your engines are out. Glide to South bay's runway 18 and stop short.",
            LockState.Locked, 1, deadStick, MissionObj(1, "EmergencyLanding", modEmergency, new Mission.MsParam(P.ModMissionData, "1")));
        // Special1 carries 900, the metres named in the description; AirportSouth is an id in
        // mm.Unlocks.
        emergency.Rewards = new[] {
            Reward("Land and stop", C.Complete_Mission, "", "10"),
            Reward("Complete in 1:30", C.Complete_In, "90", "10"),
            Reward("Stop within 900 m", C.Special1, "900", "15; AirportSouth") };

        // follow the leader through three rings, keeping within 600 m of it
        pack = Prefab("Missions/FOLLOW-1");
        // The rings sit at 609 m, 1000 m apart, chained the same way as ROUTE-1's.
        Checkpoint f1 = Ring(pack, 1, new Vector3(-8000f, 609f, 3000f), 90f, null);
        Checkpoint f2 = Ring(pack, 2, new Vector3(-7000f, 609f, 3000f), 90f, f1);
        // Ring 3's result is not kept because no later checkpoint names it.
        Ring(pack, 3, new Vector3(-6000f, 609f, 3000f), 90f, f2);
        // The leader is passed user false, so it gets no UserControlled parameter. It starts 400 m
        // ahead of the player, who is at x -8700. The mod data's 600 matches the briefing's
        // distance.
        Mission follow = MissionWithObjects(missions, "FOLLOW-1", "FOLLOW THE LEADER", "Stay close behind the leader through the three rings.",
            LockState.Locked, 1, Flying(0, "Turboprop", new Vector3(-8700f, 612f, 3000f), 90f, "250"),
            Flying(1, "Leader", new Vector3(-8300f, 612f, 3000f), 90f, "250", false),
            MissionObj(2, "FollowTraining", modFollow, new Mission.MsParam(P.ModMissionData, "1; 600")));
        follow.Rewards = new[] {
            Reward("Finish the rings", C.Complete_Mission, "", "10"),
            Reward("Complete in 1:00", C.Complete_In, "60", "5"),
            Reward("Follow 80% of the time", C.Special1, "80", "20; APC") };

        // The new missions go after the menu and free-flight missions set in BuildMissions.
        mm.Missions = Append(Append(Append(Append(mm.Missions, route), flags), emergency), follow);
        // The menu lists its items in this argument order, with the AI routes mission fifth.
        BuildMissionMenu(route, flags, emergency, follow, mm.FindMission(AIRoutesMission, true));
    }

    /// <summary>
    /// Each mission is a GameObject named by its code under Missions.
    /// </summary>
    static Mission MissionWithObjects(GameObject missions, string code, string title, string briefing, LockState lockState, int timeWeather,
                                      params Mission.MsObj[] objects)
    {
        return Obj(code, missions).Add<Mission>(m =>
        {
            m.MissionCode = code;
            m.MissionTitle = title;
            m.MissionBriefing = briefing;
            m.LockStatus = lockState;
            // A single preset number serves as both the time of day and the weather.
            m.TimeOfDayPreset = m.WeatherPreset = timeWeather;
            // The objects are copied into a new list, so the params array is not shared.
            m.MissionObjects = new List<Mission.MsObj>(objects);
        });
    }

    // a turboprop set in flight ("speed; throttle", level flight without throttle), heading as given; the user's, unless not
    static Mission.MsObj Flying(int id, string name, Vector3 pos, float heading, string speedThrottle, bool user = true)
    {
        // Prefab index 0 is Turboprop in BuildMissions' table. This holds for the leader too,
        // whose name is only its description.
        Mission.MsObj mo = MissionObj(id, name, 0, new Mission.MsParam(P.SetInFlight, speedThrottle));
        // Inserting at 0 puts UserControlled ahead of SetInFlight.
        if (user)
            mo.Params.Insert(0, new Mission.MsParam(P.UserControlled, "0"));
        // Only the yaw is set from the heading; pitch and roll stay 0.
        mo.EncodeLocation(pos, new Vector3(0f, heading, 0f));
        return mo;
    }

    static Mission.Reward Reward(string description, C conditions, string condParams, string rewardParams)
    {
        return new Mission.Reward { Description = description, Conditions = conditions, CondParams = condParams, RewardParams = rewardParams };
    }

    /// <summary>
    /// The renderer gets a new Material carrying only the given name.
    /// </summary>
    static GameObject Placeholder(string path, string material)
    {
        GameObject go = Prefab(path);
        go.Add<MeshRenderer>(r => r.sharedMaterial = new Material { name = material });
        return go;
    }

    /// <summary>
    /// The checkpoint object is named "Checkpoint" + id under the pack and rotated by the heading.
    /// Its "Model" child holds the renderer and is stored as the checkpoint's Model.
    /// </summary>
    static T CheckpointObj<T>(GameObject pack, int id, Vector3 pos, float heading, Checkpoint previous, string model) where T : Checkpoint
    {
        GameObject go = Obj("Checkpoint" + id, pack, pos, new Vector3(0f, heading, 0f));
        GameObject body = Obj("Model", go);
        body.Add<MeshRenderer>(r => r.sharedMaterial = new Material { name = model });
        return go.Add<T>(c => { c.Id = id; c.Previous = previous; c.Model = body; });
    }

    static Checkpoint Ring(GameObject pack, int id, Vector3 pos, float heading, Checkpoint previous)
    {
        // Rings use size 30; other fields keep their defaults.
        return CheckpointObj<Checkpoint>(pack, id, pos, heading, previous, "Ring").Set(c => { c.TypeCheckpoint = Checkpoint.CheckType.Ring; c.Size = 30f; });
    }

    // a pole: passed within 100 m, up to 150 m above the ground
    static Checkpoint Flag(GameObject pack, int id, Vector3 pos)
    {
        return CheckpointObj<Checkpoint>(pack, id, pos, 0f, null, "Flag").Set(c => { c.TypeCheckpoint = Checkpoint.CheckType.Flag; c.Size = 100f; c.Height = 150f; });
    }

    /// <summary>
    /// The defaults for type, size and length are set first, then set runs, so the callback can
    /// override them. set is invoked without a null check, so a null one throws.
    /// </summary>
    static CheckpointLanding Landing(GameObject pack, int id, Vector3 center, float heading, float length, Checkpoint previous,
                                     System.Action<CheckpointLanding> set)
    {
        CheckpointLanding landing = CheckpointObj<CheckpointLanding>(pack, id, center, heading, previous, "Strip");
        landing.TypeCheckpoint = Checkpoint.CheckType.Landing;
        landing.Size = 4f;
        landing.Length = length;
        set(landing);
        return landing;
    }
}
