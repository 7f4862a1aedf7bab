using System;
using System.Collections.Generic;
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
        Exisitng,   // re-use an existing object (e.g. a checkpoint)
        Trailer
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
            Cockpit.ScreensPreset[] presets = Array.FindAll(CockpitScreensPresets, p => p.PivotType == pivot);
            if (presets.Length == 0)
                return null;
            int crt = Math.Max(Array.FindIndex(presets, p => p.InUse), 0);
            if (next)
            {
                presets[crt].InUse = false;
                crt = (crt + 1) % presets.Length;
            }
            presets[crt].InUse = true;
            return presets[crt];
        }

        public void GetUsedCockpitScreenPreset(Cockpit.HUDPivot pivot, out int crt, out int total)
        {
            Cockpit.ScreensPreset[] presets = Array.FindAll(CockpitScreensPresets, p => p.PivotType == pivot);
            total = presets.Length;
            crt = Array.FindIndex(presets, p => p.InUse) + 1;
        }
    }


    [Space(8f)]
    public Mission[] Missions;
    public UnlockAcquisition[] Unlocks;

    [Space(8f)]
    public PrefabData[] Prefabs;
    public VehiclePrepPrms[] VehiclesPrep;

    [Space(8f)]
    public string InPersonUnlockId;
    public int FreeFlightWeatherPresetId;
    public string NameTempMissionObject = "MissionTemp";
    public int SkipMissionFee;                          // encoded as UnlockAcquisition.Cost

    [Space(8f)]
    public GameObject PrefabRouteFinishNormal;
    public GameObject PrefabRouteFinishLandingSlow;
    public GameObject PrefabRouteFinishLandingStop;
    public GameObject PrefabRouteStop;

    public GameObject TempMissionObject { get; set; }   // parent of all spawned mission objects
    public float Param01Mission { get; set; }           // EmergencyLanding: distance of the landing
    public float Param02Mission { get; set; }           // Follow: ratio of time spent following
    public float TimerMission { get; private set; }     // seconds played (not paused) of the mission in progress
    public int NumCheckpointsReached { get; private set; }
    public bool IsMissionOver { get; private set; }

    private float timeStatusUpdated;


    public const int CostKey = 0x5A3C;                     // UnlockAcquisition.Cost = wings ^ CostKey
    public static readonly string PrefWings = "Wings";
    public static readonly string PrefUnlock = "Unlock_";  // + unlock id: the saved UnlockState
    public static readonly string PrefMission = "Mission_"; // + mission code: its saved status (Mission.EncodeMissionStatus)


    void Awake()
    {
        Useful.UseMissionsMng = this;
        Useful.UseCrtMission = null;    // none in progress yet
    }

    // the saved unlocks and missions' status are known to the missions from the start
    public void OneTimeInit()
    {
        foreach (UnlockAcquisition unlock in Unlocks)
            if (CheckSavedUnlockStatus(unlock.UnlockId) == ActionUnlock.Unlocked)
                unlock.LockStatus = LockState.Unlocked;

        foreach (Mission mission in Missions)
        {
            int status = PlayerPrefs.GetInt(PrefMission + mission.MissionCode, -1);
            if (status >= 0)
                mission.DecodeMissionStatus((byte)status);
        }
    }


    public int FindPrefabIdx(string prefabName)
    {
        return Array.FindIndex(Prefabs, p => p.Name == prefabName);
    }

    // by the prefab's name or its asset path (PrefabData.AssetName)
    public VehiclePrepPrms FindVehiclePrep(string prefabName)
    {
        string name = prefabName.Substring(prefabName.LastIndexOf('/') + 1);
        return Array.Find(VehiclesPrep, v => v.PrefabName == name);
    }

    // anyState: locked ones too
    public Mission FindMission(string missionCode, bool anyState)
    {
        return Array.Find(Missions, m => m.MissionCode == missionCode && (anyState || m.LockStatus != LockState.Locked));
    }


    // ------------------------------------------- UNLOCKS -------------------------------------------
    public UnlockAcquisition FindUnlock(string unlockId)
    {
        return Array.Find(Unlocks, u => u.UnlockId == unlockId);
    }

    // numUnlockPnts: its cost in wings
    public UnlockAcquisition FindUnlock(string unlockId, out int numUnlockPnts)
    {
        UnlockAcquisition unlock = FindUnlock(unlockId);
        numUnlockPnts = (unlock != null) ? DecodeExternalW(unlock.Cost) : 0;
        return unlock;
    }

    // The saved state; buy: a locked one is bought when the saved wings cover its cost, which they pay.
    public ActionUnlock CheckSavedUnlockStatus(string unlockId, bool buy = false)
    {
        ActionUnlock state = (ActionUnlock)PlayerPrefs.GetInt(PrefUnlock + unlockId, (int)ActionUnlock.Locked);
        int cost;
        UnlockAcquisition unlock = FindUnlock(unlockId, out cost);
        if (buy && state == ActionUnlock.Locked && unlock != null)
        {
            int wings = PlayerPrefs.GetInt(PrefWings, 0);
            if (wings >= cost)
            {
                PlayerPrefs.SetInt(PrefWings, wings - cost);
                PlayerPrefs.SetInt(PrefUnlock + unlockId, (int)ActionUnlock.Unlocked);
                PlayerPrefs.Save();
                unlock.LockStatus = LockState.Unlocked;
                state = ActionUnlock.Unlocked;
            }
        }
        return state;
    }

    public int DecodeExternalW(int encodedCost)
    {
        return encodedCost ^ CostKey;
    }

    public int GetSkipMissionFeeW()
    {
        return DecodeExternalW(SkipMissionFee);
    }


    // ------------------------------------------- MISSION FLOW -------------------------------------------
    // the mission in progress (Useful.UseCrtMission), its objects spawned
    public void StartMission(Mission mission)
    {
        Useful.UseCrtMission = mission;
        TimerMission = 0f;
        timeStatusUpdated = Time.time;
        NumCheckpointsReached = 0;
        Param01Mission = Param02Mission = 0f;
        IsMissionOver = false;
        mission.PrepareBeforeMission();
    }

    // the mission in progress ends: its objects go
    public void StopMission()
    {
        Useful.UseCrtMission.CleanupAfterMission();
        Useful.UseCrtMission = null;
    }

    // the route moved on (at the start, from none): success when none is left to reach (free flight goes on), telling how
    // many were reached
    public void OnCheckpoint(Checkpoint prevCheckpoint, ArrayR<Checkpoint> crtCheckpoints, bool nextInRoute, bool reached)
    {
        if (prevCheckpoint == null || !reached)
            return;

        if (!prevCheckpoint.IsSilent)
            NumCheckpointsReached++;
        Mission mission = Useful.UseCrtMission;
        if (crtCheckpoints.Count == 0 && mission.TypeOfMission != Mission.TypeGameplay.FreeFlight)
            OnMissionOver(true, NumCheckpointsReached < mission.NumCheckpoints
                ? string.Format("{0} OF {1} CHECKPOINTS REACHED", NumCheckpointsReached, mission.NumCheckpoints) : "ALL CHECKPOINTS REACHED", false, false);
    }

    // The mission ends, once: the controllables' input off; a success (or a paid skip) claims the rewards, the end shown
    // on the game panel (not when the player quits).
    public void OnMissionOver(bool success, string cause, bool skipped, bool quit)
    {
        Mission mission = Useful.UseCrtMission;
        if (mission == null || IsMissionOver)
            return;

        IsMissionOver = true;
        foreach (Controllable ctrl in mission.Controllables)
            ctrl.DisableOnMissionEnded();
        if (quit)
            return;

        string text = (success ? "MISSION COMPLETE\n" : "MISSION FAILED\n") + cause;
        if (success)
        {
            if (!skipped)
                mission.CheckRewardsWon(TimerMission, NumCheckpointsReached);
            text += string.Format("\nTIME {0}\n+{1} WINGS", Useful.TimeString(TimerMission), ClaimRewards(mission, skipped));
        }

        PanelGame panel = Useful.UseGamePanel;
        panel.FinishLabel.text = text;
        panel.EnableDisableGameUI(success ? PanelGame.UIMode.EndSuccess : PanelGame.UIMode.EndFailure);
    }

    // The rewards won claimed (all their unlocks when skipped, no wings): wings added, unlocks bought with them; the
    // mission completed, the next ones opened, saved. Returns the wings won.
    int ClaimRewards(Mission mission, bool skipped)
    {
        int wingsWon = 0;
        List<string> ids = new List<string>();
        foreach (Mission.Reward reward in mission.Rewards)
        {
            int numWings;
            string[] rewardIds = reward.ClaimRewardAndUnlocks(out numWings, skipped);
            if (rewardIds != null)
            {
                wingsWon += numWings;
                ids.AddRange(rewardIds);
            }
        }
        PlayerPrefs.SetInt(PrefWings, PlayerPrefs.GetInt(PrefWings, 0) + wingsWon);
        foreach (string id in ids)
            if (FindUnlock(id) != null)
                CheckSavedUnlockStatus(id, true);

        mission.LockStatus = LockState.LAST;    // completed: saved with its rewards' status
        SaveMissionStatus(mission);
        LinkedList<Mission> nextMissions = new LinkedList<Mission>();
        mission.GetNextMissions(nextMissions, this);
        foreach (Mission next in nextMissions)
        {
            if (next.LockStatus == LockState.Locked)
            {
                next.LockStatus = LockState.Unlocked;
                SaveMissionStatus(next);
            }
        }
        PlayerPrefs.Save();
        return wingsWon;
    }

    void SaveMissionStatus(Mission mission)
    {
        PlayerPrefs.SetInt(PrefMission + mission.MissionCode, mission.EncodeMissionStatus());
    }

    // each frame, from the active missions (the menu's too): the mission's time runs while it is played, not paused
    public void UpdateMissionStatus()
    {
        Mission mission = Useful.UseCrtMission;
        if (mission == null || IsMissionOver)
            return;     // in the menu: no mission in progress; or it is over
        float dt = Time.time - timeStatusUpdated;
        timeStatusUpdated = Time.time;
        if (mission.CrtControllable != null && mission.CrtControllable.State != ControlStatus.Paused)
            TimerMission += dt;
    }
}
