using System;
using UnityEngine;


public class MissionsManager : MonoBehaviour
{
    public enum PrefabType
    {
        Aircraft,
        Vehicle,
        CargoItem,
        Path,
        Mod,
        Person,
        Exisitng    // re-use an existing object (e.g. a checkpoint)
    }

    public enum UnlockState     // numbered as ActionUnlock: compared as int with it
    {
        Locked,
        WaitingUnlock,
        Unlocked
    }

    [Serializable]
    public struct PrefabData
    {
        public static readonly PrefabData Empty = new PrefabData();

        public string Name;
        public string AssetName;    // Resources.Load path
        public PrefabType TypePrefab;
    }

    [Serializable]
    public class VehiclePrepPrms    // preparation parameters of one aircraft or vehicle prefab
    {
        public string PrefabName;
        public float Length;
        public float CargoSpace;
        public float CargoMinLongitude;
        public float CargoMaxLongitude;
        public string[] Liveries;
        public Vector3 PivotPersonLocal;
        public Vector3 PivotCargoLocal;
        public string SetInMotionParams;        // "speed; throttle" for MsTypeParam.SetInFlight
        public float PivotAboveGnd;
        public int OtherDoorOpenInitially;      // <= 0 : none
        public Cockpit.ScreensPreset[] CockpitScreensPresets;

        public Cockpit.ScreensPreset GetCockpitScreenPreset(Cockpit.HUDPivot pivot, bool next)
        {
            throw new NotImplementedException();
        }

        public void GetUsedCockpitScreenPreset(Cockpit.HUDPivot pivot, out int crt, out int total)
        {
            throw new NotImplementedException();
        }
    }


    [Space(8f)]
    public PrefabData[] Prefabs;
    public VehiclePrepPrms[] VehiclesPrep;

    [Space(8f)]
    public string InPersonUnlockId;
    public int FreeFlightWeatherPresetId;
    public string NameTempMissionObject = "MissionTemp";

    [Space(8f)]
    public GameObject PrefabRouteFinishNormal;
    public GameObject PrefabRouteFinishLandingSlow;
    public GameObject PrefabRouteFinishLandingStop;
    public GameObject PrefabRouteStop;

    public GameObject TempMissionObject { get; set; }   // parent of all spawned mission objects
    public float Param01Mission { get; set; }           // EmergencyLanding: distance of the landing
    public float Param02Mission { get; set; }           // Follow: ratio of time spent following


    void Awake()
    {
        Useful.UseMissionsMng = this;
    }


    public int FindPrefabIdx(string prefabName)
    {
        return Array.FindIndex(Prefabs, p => p.Name == prefabName);
    }

    public VehiclePrepPrms FindVehiclePrep(string prefabName)
    {
        return Array.Find(VehiclesPrep, v => v.PrefabName == prefabName);
    }

    public Mission FindMission(string missionCode, bool anyState)
    {
        throw new NotImplementedException();
    }


    // ------------------------------------------- UNLOCKS -------------------------------------------
    public UnlockAcquisition FindUnlock(string unlockId)
    {
        throw new NotImplementedException();
    }

    public UnlockAcquisition FindUnlock(string unlockId, out int numUnlockPnts)
    {
        throw new NotImplementedException();
    }

    public ActionUnlock CheckSavedUnlockStatus(string unlockId, bool buy = false)
    {
        throw new NotImplementedException();
    }

    public int DecodeExternalW(int encodedCost)
    {
        throw new NotImplementedException();
    }

    public int GetSkipMissionFeeW()
    {
        throw new NotImplementedException();
    }


    // ------------------------------------------- MISSION FLOW -------------------------------------------
    public void OnCheckpoint(Checkpoint prevCheckpoint, ArrayR<Checkpoint> crtCheckpoints, bool nextInRoute, bool reached)
    {
        throw new NotImplementedException();
    }

    public void OnMissionOver(bool success, string cause, bool skipped, bool quit)
    {
        throw new NotImplementedException();
    }

    public void UpdateMissionStatus()
    {
        throw new NotImplementedException();
    }
}
