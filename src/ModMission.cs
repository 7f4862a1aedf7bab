using System;
using UnityEngine;


// Mission mod: behaviour specific to a mission type, prepared from its MsTypeParam.ModMissionData.
public class ModMission : MonoBehaviour
{
    public virtual void PrepareBeforeMission(Mission mission, Mission.MsObj missionObject)
    {
        throw new NotImplementedException();
    }
}
