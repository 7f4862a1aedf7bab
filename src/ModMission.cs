using UnityEngine;


// Mission mod: behaviour specific to a mission type, prepared from its MsTypeParam.ModMissionData.
public class ModMission : MonoBehaviour
{
    protected Mission mission;
    protected MissionsManager manager;
    protected float[] modData;      // the values of its MsTypeParam.ModMissionData


    public virtual void PrepareBeforeMission(Mission mission, Mission.MsObj missionObject)
    {
        this.mission = mission;
        manager = mission.MissionsMng;

        int idx = missionObject.FindParam(Mission.MsTypeParam.ModMissionData);
        modData = (idx >= 0) ? missionObject.Params[idx].ParseMultipleFloatValues() : new float[0];
    }
}
