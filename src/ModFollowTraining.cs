using UnityEngine;

// Follow training mission (Mission.TypeGameplay.Follow). Mod data: the leader's mission object id; the distance within
// which the user follows it. Param02Mission: the share of the mission's time spent following.
public class ModFollowTraining : ModMission
{
    private Transform leader;
    private float maxDistance;
    private float timeFollowing;
    private float lastTimer;


    public override void PrepareBeforeMission(Mission mission, Mission.MsObj missionObject)
    {
        base.PrepareBeforeMission(mission, missionObject);
        leader = mission.GetMissionGameObject((int)modData[0]).transform;
        maxDistance = modData[1];
        manager.Param02Mission = 0f;
    }

    // the mission's timer runs while it is played: the time following counts along
    void Update()
    {
        float dt = manager.TimerMission - lastTimer;
        lastTimer = manager.TimerMission;
        if (mission.CrtControllable == null || dt <= 0f)
            return;

        if (Vector3.Distance(mission.CrtControllable.transform.position, leader.position) <= maxDistance)
            timeFollowing += dt;
        manager.Param02Mission = timeFollowing / lastTimer;
    }
}
