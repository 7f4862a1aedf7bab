using System;
using System.Collections.Generic;
using UnityEngine;


public class Mission : MonoBehaviour, IDamageReceiver
{
    //------------------------------------------- EDITOR-VISIBLE MISSION DATA------------------------------------------
    [Space(8f)]
    public string MissionCode;

    [TextArea(1,2)]
    public string MissionTitle;

    [TextArea(1,5)]
    public string MissionBriefing;

    [Space(8f)]
    public PlanSteps[] MissionPlan;         // on step is selected by MissionManager (a container script) as the 'in progress' one during the mission
    public int PlanUpdateFromIdx;           // index in 'plan steps' from which the plan text will be updated during the mission
    public bool MapHideInactiveCheckpoints; // remove distractions during missions involving a large number of checkpoints (it will be up to the GPS system to pinpoint the next CHK)

    [Space(8f)]
    public LockState LockStatus;
    public string[] UnlocksIds;             // unlocks bought once the mission is completed (rewards are described elsewhere)
    public Reward[] Rewards;
    public static readonly string UniqueIdMenuMission = "MENU";
    public static readonly string UniqueIdViewer      = "VIEWER";
    public static readonly string UniqueIdFreeFlight  = "FREE-FLIGHT";

    [Space(8f)]
    public int TimeOfDayPreset;
    public int WeatherPreset;
    public TimeWeatherManager.Season Season;

    [SerializeField, HideInInspector]
    public List<MsObj> MissionObjects;



    // -------------------------------- INTERNAL stuff (not serialized hence not persistent) ----------------------------
    private MissionsManager manager;
    private FollowCams cams;
    private ArrayR<Checkpoint> checkpoints;
    private ArrayR<Checkpoint> crtCheckpoints;
    private bool prepCheckpointsOnFirstUpdate;
    private int layerMaskControllable;
    private Controllable crtControllable;   // pos in 'Controllables' may not match user control order of aircraft in free flight mission
    private PhysSystem[] physControllables; // prioritized for ChekpointStatus.Collected

    private event CheckpointEventHandler changedCP;


    // ------------------------------------------ MISSION STATISTICS  DATA ---------------------------------------------
    // some are filled in a little later, at MissionManager ins creation
    public TypeGameplay TypeOfMission { get; private set; }
    public MissionsManager MissionsMng { get { return manager; } }
    public GameObject TempMissionObj
    {
        get { return manager.TempMissionObject; }
        private set { manager.TempMissionObject = value; }
    }

    public int UnlockCost
    {
        get // sum of all unlocks (ready to be) purchased after mission completion
        {
            if (UnlocksIds.Length > 0)
            {
                int cost = 0;
                foreach (string unlockId in UnlocksIds)
                {
                    UnlockAcquisition unlock = manager.FindUnlock(unlockId);
                    if (unlock != null) // it's null only in case of a data error
                    {
                        // Only unlocks not yet unlocked are added. The stored cost goes through
                        // DecodeExternalW before it is summed.
                        if (unlock.LockStatus != LockState.Unlocked)
                            cost += manager.DecodeExternalW(unlock.Cost);
                    }
                    else Debug.Log(string.Format("Unlock not found: {0}",unlockId));
                }
                return cost;
            }
            return 0;
        }
    }

    public int SkipFee // wraper
    {
        get { return manager.GetSkipMissionFeeW(); }
    }

    public Checkpoint FirstCrtCheckpoint
    {
        get { return (crtCheckpoints != null && crtCheckpoints.Count > 0) ? crtCheckpoints[0] : null; }
    }

    public ArrayR<Checkpoint> AllCheckpoints
    {
        get { return checkpoints; }
    }

    /// <summary>
    ///  New style: the final landing re-uses the first Runway (as it should,  actually).
    ///  But its touchdown criteria are made stricter by using CheckpointLanding instead of CheckpointFree.
    /// </summary>
    public int NumCheckpoints { get; private set; }
    public int NumCheckpointsNoLanding
    {
        get
        {
            if (NumCheckpoints == 0) return 0;

            // Only a Landing checkpoint in the last position is excluded.
            // Checkpoint.CheckType.Landing anywhere else still counts.
            return (checkpoints.LastElement.TypeCheckpoint == Checkpoint.CheckType.Landing) ?
                NumCheckpoints - 1 : // hence no landing checkpoints elements should use Checkpoint.CheckType.Landing until the final one
                NumCheckpoints;
        }
    }

    public ArrayR<Controllable> Controllables { get; private set; }
    public Controllable CrtControllable
    {
        get { return crtControllable; }
        set
        {
            crtControllable = value;

            // update new priority order for the new controllable
            for (int i = 0, count = physControllables.Length; i < count; i++)
            {
                // Swaps the new controllable's physics to index 0 so it is checked first on
                // collection. This needs physControllables, which exists only between
                // PrepareBeforeMission and CleanupAfterMission.
                if (crtControllable.PhysSystem == physControllables[i])
                {
                    PhysSystem ps0 = physControllables[0];
                    physControllables[0] = physControllables[i];
                    physControllables[i] = ps0;
                }
            }
        }
    }
    public int IdxCrtControllable
    {
        get { return Controllables.FindByValue(crtControllable); } // may be -1 if crtController not set yet
    }



    public void OneTimeInit(MissionsManager manager, FollowCams cams)
    {
        this.manager = manager;
        this.cams = cams;

        checkpoints = new ArrayR<Checkpoint>(0, 8); // 7 checkpoints +1 for a Landing CHK in a landing mission
        Controllables = new ArrayR<Controllable>(0, 1);

        // The menu mission stays active and takes the single Controllable found in the scene. All
        // other missions are deactivated until PrepareBeforeMission.
        if (MissionCode.Contains(UniqueIdMenuMission))
        {
            TypeOfMission = TypeGameplay.Menu;

            Controllables.Add(FindObjectOfType<Controllable>()); // !!! currently, the menu plane must be the only controllable in scene !!!
            crtControllable = Controllables[0];
            cams.AddReposObject(crtControllable.transform);
            cams.ResetCamViews(crtControllable.GetComponent<CamViews>());
        }
        else 
        {
            // disable once init-ed
            if      (MissionCode.Contains(UniqueIdViewer))     TypeOfMission = TypeGameplay.Viewer;
            else if (MissionCode.Contains(UniqueIdFreeFlight)) TypeOfMission = TypeGameplay.FreeFlight;

            gameObject.SetActive(false);
        }
    } // OneTimeInit


    // # for external use
    public MissionsManager.PrefabData UserAircraftPrefab()
    {
        // Returns the prefab of the first UserControlled object whose prefab is an Aircraft.
        // PrefabData.Empty is returned when there is none.
        foreach (MsObj mo in MissionObjects)
            if (mo.FindParam(MsTypeParam.UserControlled) >= 0)
            {
                MissionsManager.PrefabData prefab = manager.Prefabs[mo.PrefabIdx];
                if (prefab.TypePrefab == MissionsManager.PrefabType.Aircraft) return prefab;
            }

        return MissionsManager.PrefabData.Empty;
    }


    public MsObj GetMissionObject(int uniqueId)
    {
        return MissionObjects.Find( mo => mo.UniqueId == uniqueId);
    }

    public MsObj GetMissionObject(GameObject gameObjReference)
    {
        return MissionObjects.Find(mo => mo.GameObjReference == gameObjReference);
    }

    public MsObj GetControlledMissionObject(int userControlledParam = 0)
    {
        // FindParam gives the position of the UserControlled entry in Params, not its value, so
        // this matches on that position.
        return MissionObjects.Find( mo => mo.FindParam(MsTypeParam.UserControlled) == userControlledParam );
    }

    public GameObject GetMissionGameObject(int uniqueId)
    {
        // Negative ids mean 'no object' and return null without logging a warning.
        if (uniqueId < 0) return null;

        MsObj mo = GetMissionObject(uniqueId);

        if (mo != null && mo.GameObjReference != null)
            return mo.GameObjReference;

        Debug.LogWarningFormat("Mission object with id {0} was not found", uniqueId);

        return null;
    }

    public T GetComponentOfMissionObject<T>(int uniqueId) where T : Component
    {
        GameObject go = GetMissionGameObject(uniqueId);
        return (go != null) ? go.GetComponent<T>() : null;
    }

    public T[] GetComponentsOfMissionObjects<T>() where T : Component
    {
        var result = new ArrayR<T>(0, 4);

        foreach (MsObj mo in MissionObjects)
        {
            GameObject go = mo.GameObjReference;
            if (go != null)
            {
                T t = go.GetComponent<T>();
                if (t != null) result.Add(t); // expects rare cases => no check for "Add result=false" (too many container re-allocations)
            }
        }

        return result.GetData(true);
    }

    public Controllable GetControllableOfPhysType(PhysTypeSystem physType)
    {
        int idx = Controllables.FindByPredicate(ctrl => ctrl.PhysSystem.TypeSystem == physType);

        return (idx < 0) ? null : Controllables[idx];
    }

    public Checkpoint GetCheckpoint(int uniqueId) // use this only for special, identified checkpoints, not on frequent basis or performance may suffer
    {
        int idx = checkpoints.FindByPredicate(cp => cp.Id == uniqueId);
        return (idx < 0) ? null : checkpoints[idx];
    }

    /// <summary>
    /// Returns the first match in list order. With onlyNotCollected, only checkpoints still TBD
    /// qualify.
    /// </summary>
    public Checkpoint GetCheckpointByType(Checkpoint.CheckType typeCheckpoint, bool onlyNotCollected = false)
    {
        int idx = checkpoints.FindByPredicate( cp =>
                                                ((cp.TypeCheckpoint == typeCheckpoint) && 
                                                (!onlyNotCollected || cp.IsCollected == Checkpoint.Collected.TBD)) );
        return (idx < 0) ? null : checkpoints[idx];
    }


    public UnlockAcquisition GetUnlock(int idx)
    {
        return manager.FindUnlock( UnlocksIds[idx] );
    }

    public int GetUnlockCost(int idx)
    {
        UnlockAcquisition ua = GetUnlock(idx);
        return manager.DecodeExternalW(ua.Cost);
    }

    public int GetUnlockCost(UnlockAcquisition unlock)
    {
        return manager.DecodeExternalW(unlock.Cost);
    }


    public Reward FindUnlockAmongRewards(string unlockId)
    {
        foreach (Reward reward in Rewards)
            if (reward.HasUnlock(unlockId)) return reward;

        return null;
    }

    public void CheckRewardsWon(float timerMission, int numCheckpointsReached)
    {
        foreach (Reward reward in Rewards)
        {
            if (reward.IsWon) continue;

            bool completeMissionAsCondition = false;
            int cond = (int)reward.Conditions;

            if ((cond & (int)Reward.TypeCondition.Complete_In) != 0)
            {
                // The maximum time in seconds is read from slot 0 of CondParams. If that slot is
                // absent it parses to int.MinValue, so no run can meet this limit.
                int maxSecs = reward.ParseIntParam(false, 0);
                // Compared on whole seconds: a timer of 90.9 floors to 90 and passes a 90 s limit.
                if (Mathf.FloorToInt(timerMission) > maxSecs) continue;
                completeMissionAsCondition = true;
            }

            if ((cond & (int)Reward.TypeCondition.Reach_All_Checkpoints) != 0)
            {
                // do not call 'reward.ParseIntParam' without reason (entails array-split), as the default value is the one we will use
                int minCheckpointsNum = !completeMissionAsCondition ? reward.ParseIntParam(false, 0) : -1;
                
                // A missing value parses to int.MinValue, so zero, negative or absent counts all
                // mean 'every real checkpoint'.
                if (minCheckpointsNum <= 0) minCheckpointsNum = NumCheckpoints;

                if (numCheckpointsReached < minCheckpointsNum)
                    continue;
            }

            // A mission in which a vehicle is involved has special conditions, and allows for rewards
            // worth "evaluating penalizing condition events"
            if ((cond & (int)Reward.TypeCondition.Special1) != 0)
            {
                if (TypeOfMission == TypeGameplay.Follow)
                {
                    // Special1 reads slot 1 when Complete_In holds slot 0, otherwise slot 0. A
                    // missing value gives int.MinValue, which always passes.
                    int minPercent = reward.ParseIntParam(false, completeMissionAsCondition ? 1 : 0);
                    // Param02Mission is compared as a rounded percentage: 0.856 becomes 86 and is
                    // checked against minPercent.
                    if (Mathf.RoundToInt(manager.Param02Mission * 100f) < minPercent) continue;
                }
                else if (TypeOfMission == TypeGameplay.EmergencyLanding)
                {
                    // Same slot rule as above. A missing value gives float.MinValue, so any
                    // positive distance fails the check.
                    float maxDistance = reward.ParseFloatParam(false, completeMissionAsCondition ? 1 : 0);
                    if (manager.Param01Mission > maxDistance) continue;
                }
                // else - no check => the type can be used for something else
            } // if (special)

            // If all conditions match, save result !
            reward.IsWon = true;

        } // foreach (reward)
    }


    public void GetNextMissions(LinkedList<Mission> nextMissionsList, MissionsManager mng = null)
    {
        // Falls back to the mission's own manager when no manager is passed.
        if (mng == null) mng = MissionsMng; // exterior call

        // visit all the missions mentioned in the conditions and rewards
        foreach (Reward reward in Rewards)
        {
            string[] strValues = reward.SplitParamsStrings(true);

            // Entry 0 of RewardParams is the number of wings. Later entries are looked up as
            // missions and added once each.
            for (int i = 1; i < strValues.Length; i++) // start after the 'number of wings'
            {
                Mission m = mng.FindMission(strValues[i], true);
                if (m != null && !nextMissionsList.Contains(m))
                    nextMissionsList.AddLast(m);
            }
        }
    }


    public byte EncodeMissionStatus()
    {
        // Lock states up to CanGoNext are saved as their raw value. Anything higher means the
        // mission was completed, and the byte then carries the reward bits.
        if ((int)LockStatus <= (int)LockState.CanGoNext) return (byte)LockStatus;
        else // mission is completed ! => save win/loss state of all rewards +1
        {    // -----------------------------------------------------------------
            // Bit i is set when Rewards[i] is won. Example: rewards 0 and 2 won gives 1 | 4 = 5,
            // which is then offset by LockState.LAST.
            int statusByte = 0;
            for (int i = 0; i < Rewards.Length; i++)
                if (Rewards[i].IsWon) statusByte |= 1 << (i & 31);

            // The LAST offset keeps reward-bearing values apart from the plain lock states. The
            // byte cast below keeps only the low 8 bits of the sum.
            statusByte += (int)LockState.LAST; // reward reception > 'checkpoints'
            return (byte)statusByte;
        }
    }

    public void DecodeMissionStatus(byte val)
    {
        // This mirrors EncodeMissionStatus: values up to CanGoNext are plain lock states. Higher
        // values are LAST plus the reward bit mask.
        if ((int)val <= (int)LockState.CanGoNext) LockStatus = (LockState)val;
        else
        {
            // A completed mission is restored as CanGoNext. The reward flags carry the completion
            // details.
            LockStatus = LockState.CanGoNext;
            // Removes the LAST offset added by EncodeMissionStatus, leaving only the reward bit
            // mask.
            val -= (byte)LockState.LAST;

            for (int i = 0; i < Rewards.Length; i++)
            {
                // The shift count is 7 - i because subtraction binds tighter than the shift.
                // Casting to byte keeps only the low 8 bits, so bit i of val lands on bit 7, and
                // the >> 7 then yields 0 or 1. Example: val 5 (bits 0 and 2) and i 2 gives 5 << 5
                // = 160, then 160 >> 7 = 1.
                int wonFlag = ((byte)(val << 7 - i)) >> 7; // probably simpler on 32 bits values, but who cares ? :)
                // A stored bit means the reward was won and is treated as claimed. A clear bit
                // means not won. The 'won but unclaimed' state (wonFlag 1) is never restored from
                // a saved byte.
                if (wonFlag == 1) Rewards[i].IsClaimed = true;
                else              Rewards[i].IsWon     = false;
            }
        }
    }


    public void CleanupAfterMission()
    {
        // free cameras
        cams.ResetCamViews(null);
        cams.ReducedDistFactor = cams.ReducedHeightFactor = 1f;

        UnloadCheckpoints();

        // clear ammo targets memory
        Useful.UseAmmoTargetsMng.ClearAll();

        // deactivate this mission
        gameObject.SetActive(false);

        // Objects reparented out of the temporary holder are destroyed by the cameras. The holder
        // and everything under it go just below.
        cams.ClearAndDestroyReposObjects();      // clear them BEFORE destroying mission temp object
        if (TempMissionObj != null)
        {
            foreach (MsObj mo in MissionObjects)
            {
                // what was instantiated should be destroyed
                // prefabs should not - just reset the copy back to 'null'
                MissionsManager.PrefabData info = manager.Prefabs[mo.PrefabIdx];
                // Paths are unregistered before the holder is destroyed. Every GameObjReference is
                // reset, because all spawned objects die with the holder or the camera cleanup.
                if (info.TypePrefab == MissionsManager.PrefabType.Path && mo.GameObjReference != null)
                {
                    Path p = mo.GameObjReference.GetComponent<Path>();
                    if (p != null) Useful.UsePathsManager.RegisterUnregisterPrefabPath(p, false); // do it before destroy, as it rejects non-resources
                }

                mo.GameObjReference = null;
            }

            DestroyImmediate(TempMissionObj);
            TempMissionObj = null;
        }

        Useful.UseDamagedPartsMng.Clear();
        Useful.UseMatManager.Clear();
        changedCP = null;
        Controllables.Clear(true, true);
        crtControllable = null;
        physControllables = null;
    } // CleanupAfterMission


    public void PrepareBeforeMission()
    {
        // activate this mission game object (duh!) - needed by several scripts that start early within an DMissionObject
        // (but a little too early by DMissionObject...) - and by observers as well (missions summary panel).
        gameObject.SetActive(true);

        // Time and weather are applied before spawning, so aircraft below read the current wind
        // vector.
        TimeWeatherManager manWeather = Useful.UseTimeWeatherMng;
        manWeather.ApplyTimeOfDayPreset(TimeOfDayPreset);
        manWeather.ApplyWeatherPreset(WeatherPreset, true);

        MissionsManager.PrefabData[] localPrefabs = manager.Prefabs; // wrapper
        WorldContainer world = Useful.UseWorldContainer;
        // All spawned objects go under this holder by default, and CleanupAfterMission destroys
        // it.
        TempMissionObj = new GameObject(manager.NameTempMissionObject);
        TempMissionObj.transform.parent = world.transform;
        TempMissionObj.transform.localPosition = Vector3.zero;

        // Checkpoints must be loaded before objects are spawned, because ExistingCheckpoint
        // parameters look them up by id.
        LoadCheckpoints();
        // Only missions with no type yet are classified: the checkpoint in the middle of the list
        // decides. Example: 5 checkpoints gives index 2. A Flag there means Flags, anything else
        // means Route.
        if ((TypeOfMission == TypeGameplay.Empty) && (checkpoints.Count > 0))
        {
            if (checkpoints[checkpoints.Count/2].TypeCheckpoint == Checkpoint.CheckType.Flag)
                 TypeOfMission = TypeGameplay.Flags;
            else TypeOfMission = TypeGameplay.Route;
        }


        // ------------SPAWN MISSION OBJECTS, as parsed from the DMissionObject (mission file) ----------
        layerMaskControllable = 0;
        foreach (MsObj mo in MissionObjects)
        {
            int paramIdx = mo.FindParam(MsTypeParam.CreateIfUnlocked);
            if (paramIdx >= 0)
            {
                UnlockAcquisition unlock = MissionsMng.FindUnlock( mo.Params[paramIdx].Value);
                // An object is skipped only when its unlock exists and is still locked. An unknown
                // unlock id does not stop it from being created.
                if (unlock != null && unlock.LockStatus < LockState.Unlocked) continue;
            }

            Vector3 pos;
            Vector3 eulers;

            bool haveLocation = mo.ParseLocation(out pos, out eulers);

            Transform parent = TempMissionObj.transform;

            MissionsManager.PrefabData prefabData = localPrefabs[mo.PrefabIdx];

            // ------- re-used and existing or unlockable stuff -----------------
            if (haveLocation)
            {
                paramIdx = mo.FindParam(MsTypeParam.SetAsChild);
                if (paramIdx >= 0)
                {
                    // The parent is found by unique id among objects already spawned. A parent
                    // listed later in MissionObjects is not found yet, and the mission holder
                    // stays the parent.
                    GameObject parentObj = GetMissionGameObject(mo.Params[paramIdx].ParseIntValue());
                    if (parentObj != null) parent = parentObj.transform;
                }

                // Existing objects are only moved, and only when a location was parsed. Their
                // GameObjReference is left unset.
                if (prefabData.TypePrefab == MissionsManager.PrefabType.Exisitng)
                {
                    Transform trExisting = null;

                    // necessarily not container
                    paramIdx = mo.FindParam(MsTypeParam.ExistingCheckpoint);
                    if (paramIdx >= 0)
                    {
                        Checkpoint cp = GetCheckpoint(mo.Params[paramIdx].ParseIntValue());
                        if (cp != null) trExisting = cp.transform;
                    }

                    if (trExisting != null) // connet it where requested
                    {
                        trExisting.parent = parent;
                        trExisting.localPosition = pos;
                        trExisting.localRotation = Quaternion.Euler(eulers);
                    }

                    continue; // end prefab treatment
                }
            }
            // ---end of existing stuff------------------------------------------


            GameObject goModel = Resources.Load<GameObject>(prefabData.AssetName);
            // Deactivating the loaded prefab makes Instantiate produce an inactive copy, so Awake
            // and Start wait until all parameters are applied. The prefab is re-enabled at the end
            // of this iteration.
            goModel.SetActive(false);        // Instantiate() should not trigger potentially lengthy Awake(), Start(), and more
            GameObject instModel = Instantiate(goModel);
            instModel.name = mo.Description; // (Instantiate() would rather add "(Clone)" like Unity itself
            // Without a parsed location, SetInTransport placement is tried first. If that fails
            // too, the prefab's own position and rotation are used.
            if (!haveLocation && !TrySetRelativePosition(prefabData, mo, ref pos, ref eulers))
            {
                pos    = goModel.transform.position;     // if unparsable MsObject location, use the ingame game object position.
                eulers = goModel.transform.eulerAngles;
            }

            // add to DMissionObject managed stuff
            // -------------------------------------
            Transform goTransform = instModel.transform;
            goTransform.parent = parent;
            goTransform.localPosition = pos;
            goTransform.localRotation = Quaternion.Euler(eulers);

            bool setActive = true;
            bool isControllable = false;
            float maxSpeedKmph = 0f;

            // custom AI parameters in AircraftAIInput for aggressivity and self-destruct conditions
            int pIdx = mo.FindParam(MsTypeParam.AIParams);
            if (pIdx >= 0)
            {
                AircraftAIInput compAIAircraft = instModel.GetComponent<AircraftAIInput>();
                if (compAIAircraft != null)
                {
                    float[] fParams = mo.Params[pIdx].ParseMultipleFloatValues();
                    compAIAircraft.Aggressivity = fParams[0];

                    if (fParams.Length > 1) compAIAircraft.FlightCentrifugalGLimit = fParams[1];
                }
            }


            // some stuff needs specific call over the regular Awake() of MonoBehaviour
            var exInits = instModel.GetComponents<ExplicitInitBehaviour>();
            Array.Sort(exInits, ExplicitInitBehaviour.ComparisonFunc);
            // ExplicitInit runs in ComparisonFunc order while the instance is still inactive,
            // before any type-specific setup.
            foreach (var ex in exInits) ex.ExplicitInit();

            // Controllable
            pIdx = mo.FindParam(MsTypeParam.UserControlled);
            if (pIdx >= 0)
            {
                Controllable ctrl = instModel.GetComponent<Controllable>();
                // The layer is masked to 0..31 so the shift stays inside an int. The mask is later
                // passed to checkpoint collection.
                layerMaskControllable |= 1 << (ctrl.gameObject.layer & 31);

                Damageable dmg = instModel.GetComponent<Damageable>();
                if (dmg != null)
                    Useful.FindAndSetReceiver(dmg.DamageEventReceivers, "_Reserved_Mission_", gameObject, "OnApplyDamageEffect");

                // Value 0 marks the primary controllable. It is inserted at index 0 and becomes
                // the current one. Other values are appended in spawn order.
                if (mo.Params[pIdx].ParseIntValue() == 0) // primary controllable => can be TOO tricky to use a transform's hierarchy !
                {
                    isControllable = true;
                    crtControllable = ctrl;
                    Controllables.Insert(ctrl, 0); // id 0 reserved for user (so that we can swap instances in case of multiple controllables in same mission)
                }
                else Controllables.Add(ctrl); // id 0 reserved for user (so that we can swap instances in case of multiple controllables in same mission)
            }


            // regular not-destroyable stuff - note: so not really  clean. hmm...
            if (pIdx >= 0 || mo.FindParam(MsTypeParam.NotUnderTempObj) >= 0)
            {
                // Controllables and NotUnderTempObj objects are detached from the temporary
                // holder, so they do not go away with it. They are handed to the cameras, which
                // destroy them in CleanupAfterMission.
                goTransform.parent = null;
                cams.AddReposObject(goTransform);
            }


            // type-specific stuff
            if (prefabData.TypePrefab == MissionsManager.PrefabType.Aircraft)
            {
                AircraftPhysics compPhysics = instModel.GetComponent<AircraftPhysics>();
                compPhysics.WindForce  = manWeather.WindForceVector; // !! event better off if async: the model component is not enabled at that time
                maxSpeedKmph = compPhysics.MaxSpeedKmph;

                AircraftAIInput compAIAircraft = instModel.GetComponent<AircraftAIInput>();
                if (compAIAircraft != null)
                {
                    compAIAircraft.MissionObjectUniqueId = mo.UniqueId;

                    if (TypeOfMission == TypeGameplay.FreeFlight && 
                        Useful.UseCustomItem(FFParamType.ItemAutoReturn))
                        compAIAircraft.CanAutoReturn = true;
                }

                if (!isControllable)
                {
                    ObjectLights compLights = instModel.GetComponent<ObjectLights>();
                    if (compLights != null) compLights.LightSource.enabled = false;

                    // Doppler sound effect on engines sound
                    // variable: speed, distance to listener, etc. ==> incompatible with a use in a menu
                    if (pIdx < 0) // no controllable => no danger: no continuous sound overuse
                    {
                        AircraftSounds compSounds = instModel.GetComponent<AircraftSounds>();
                        compSounds.EnableDisableDoppler(true);
                    }
                }


                foreach (MsParam mp in mo.Params)
                {
                    if (mp.TypeParam == MsTypeParam.SetInFlight)
                    {
                        float[] fltValues = mp.ParseMultipleFloatValues();

                        float initialForwardSpeedKmph = fltValues[0];

                        // -1 stands for 'no throttle given'. SetInFlight returns the throttle
                        // actually applied, and that value is forwarded to the user input for the
                        // primary controllable.
                        float controlThrottle = (fltValues.Length > 1) ? fltValues[1] : -1f;
                        controlThrottle = compPhysics.SetInFlight(initialForwardSpeedKmph, controlThrottle);
                        if (isControllable)
                            ((AircraftUserInput)crtControllable).ReceiveThrottleInput(new Vector2(0, controlThrottle));
                    }
                    else if (mp.TypeParam == MsTypeParam.RoutePoints)
                    {
                        // A route marked Postpone returns false, so this object is neither
                        // activated nor switched to external input here.
                        if (compAIAircraft != null && PrepAIRoute(mp, compAIAircraft.Route))
                        {
                            Controllable cont = instModel.GetComponent<Controllable>();
                            if (cont != null)
                            {
                                // annoying complications:
                                // => switch off controllability
                                compAIAircraft.ExclusiveWhenActive = true;
                                // An AI aircraft that is also controllable is driven through
                                // external input instead of being activated directly.
                                cont.State = ControlStatus.ExternalInput;
                            }
                            else compAIAircraft.Active = true; // AI: activate 'Chase pathmaking' treatment if requested
                        }
                    }
                    else if (mp.TypeParam == MsTypeParam.EnginesInitialRPM)
                    {
                        float engRPM = mp.ParseFloatValue();
                        compPhysics.EnginesInitialRPM = engRPM; // set all engines RPM: implemented in AircraftPhysics for easy override in each variant (engine number and shape depending)
                        if (engRPM == 0)
                        {
                            ObjectLights compLights = instModel.GetComponent<ObjectLights>();
                            if (compLights != null) compLights.SetBulbsOffBeforeStart();
                        }
                    }
                    else if (mp.TypeParam == MsTypeParam.DoorsInitialStates)
                    {
                        Interior compInter = instModel.GetComponent<Interior>();
                        if (compInter != null)
                        {
                            int[] doorsOpen = mp.ParseMultipleIntValues();
                            foreach (int doorId in doorsOpen)
                                compInter.DoorsOperations[doorId].ForceSetOpen();
                        }
                    }
                    else if (mp.TypeParam == MsTypeParam.VTOLInitialState)
                    {
                        VTOLPhysics compVTPhysics = compPhysics as VTOLPhysics;
                        if (compVTPhysics != null)
                            compVTPhysics.SetInitialVTOLElements(mp.ParseFloatValue());
                    }
                    else if (mp.TypeParam == MsTypeParam.Livery)
                    {
                        MatIllumOcc compIllumOcc = instModel.GetComponent<MatIllumOcc>();
                        if (compIllumOcc != null)
                        {
                            int livery = mp.ParseIntValue();
                            MissionsManager.VehiclePrepPrms prepParams = MissionsMng.FindVehiclePrep(prefabData.AssetName);
                            string[] liveries = prepParams.Liveries;
                            // Only the upper bound of the livery index is checked.
                            if (livery < liveries.Length) compIllumOcc.SetNewLiveryMaterial(liveries[livery]);
                        }
                    }

                } // foreach (mp)

            } // if (aircraft)
            else if (prefabData.TypePrefab == MissionsManager.PrefabType.Vehicle)
            {
                VehiclePhysics compPhysics = instModel.GetComponent<VehiclePhysics>();
                maxSpeedKmph = compPhysics.MaxSpeed;

                foreach (MsParam mp in mo.Params)
                {
                    if (mp.TypeParam == MsTypeParam.RoutePoints)
                    {
                        VehicleAIInput compAIVehic = instModel.GetComponent<VehicleAIInput>();
                        if (compAIVehic != null) 
                            PrepAIRoute(mp, compAIVehic.Route);
                    }
                    else if (mp.TypeParam == MsTypeParam.SetInTransport)
                    {
                        compPhysics.Mobility = PhysSystem.MobilityState.ToImmobilize;
                        float[] values = mp.ParseMultipleFloatValues();
                        int parentObjUnique = (int)values[0];
                        TryOccludeTransportedItem(parentObjUnique, instModel);
                    }
                    else if (mp.TypeParam == MsTypeParam.EnableParachute)
                    {
                        CargoItem compCI = instModel.GetComponent<CargoItem>();
                        if (compCI != null) compCI.CanBeAirdropped = true;
                    }
                } // foreach(mp)

            } // if (vehicle)
            else if (prefabData.TypePrefab == MissionsManager.PrefabType.CargoItem)
            {
                CargoItem compCI = instModel.GetComponent<CargoItem>();
                if (compCI != null)
                {
                    int paramItemBayIdx = mo.FindParam(MsTypeParam.SetInTransport);
                    if (paramItemBayIdx >= 0)
                    {
                        float[] values = mo.Params[paramItemBayIdx].ParseMultipleFloatValues();
                        int vehicUniqueId = (int)values[0];

                        CargoBay cb = GetComponentOfMissionObject<CargoBay>(vehicUniqueId);
                        if (cb != null)
                        {
                            float relZ = 0f, relX = 0f;
                            if (values.Length > 1)
                            {
                                relZ = values[1];
                                if (values.Length > 2)
                                    relX = values[2];
                            }

                            cb.AddCargoItem(compCI, relZ, relX, -1f); // -1 => all compatible bays
                            TryOccludeTransportedItem(vehicUniqueId, instModel);
                        }
                    }
                }
            } // if (cargo)
            else if (prefabData.TypePrefab == MissionsManager.PrefabType.Path)
            {
                // auto-register path positions (for references AFTER they were spawned)
                Path p = instModel.GetComponent<Path>();
                if (p != null)
                {
                    // PathId is read from Params[0] whatever that parameter's type is.
                    if (mo.Params.Count > 0) p.PathId = mo.Params[0].ParseIntValue(); // mandatory : 0 not allowed
                    Useful.UsePathsManager.RegisterUnregisterPrefabPath(p, true);     // not relying on the AutoLink of ChasePoints !!!
                }
            }
            else if (prefabData.TypePrefab == MissionsManager.PrefabType.Mod)
            {
                ModMission compMod = instModel.GetComponent<ModMission>();
                compMod.PrepareBeforeMission(this, mo);
                // A Mod can override the mission type set earlier, including the Flags or Route
                // type derived above.
                if (compMod is ModEmergencyLanding) TypeOfMission = TypeGameplay.EmergencyLanding;
                else if (compMod is ModFollowTraining) TypeOfMission = TypeGameplay.Follow;
            }


            // Generic "after-type-specific"stuff
            foreach (MsParam mp in mo.Params)
            {
                if (mp.TypeParam == MsTypeParam.SetOcclusion)
                {
                    MatIllumOcc compIllumOcc = instModel.GetComponent<MatIllumOcc>();
                    if (compIllumOcc != null)
                        compIllumOcc.SetOccluded(mp.ParseIntValue(), -1f);
                }
                else if (mp.TypeParam == MsTypeParam.EnableChildItem)
                {
                    Transform childTr = instModel.transform.Find(mp.Value);
                    if (childTr != null) childTr.gameObject.SetActive(true); // set active - originally... deactivated (e.g. to save triangles, "Update()" calls and more)
                }
                else if (mp.TypeParam == MsTypeParam.TestGunTarget)
                {
                    GameObject target = GetMissionGameObject(mp.ParseIntValue());
                    if (target != null)
                    {
                        Turret[] components = instModel.GetComponents<Turret>(); // supports multiple Turret components
                        foreach (Turret t in components) t.CrtTarget = target.transform;
                    }
                }

            } // foreach(mp)


            // save object in Mission list (as created or re-used)
            mo.GameObjReference = instModel;

            if (setActive)
            {
                instModel.SetActive(true);
                Useful.UseAmmoTargetsMng.AddTarget(instModel, maxSpeedKmph);
            }
            // Restores the loaded prefab to active after its copy is set up.
            goModel.SetActive(true);

        } // foreach DMissionObject


        // The priority array follows the Controllables order, so the primary controllable starts
        // at index 0 until CrtControllable is reassigned.
        int count = Controllables.Count;
        physControllables = new PhysSystem[count];
        for (int i=0; i<count; i++) physControllables[i] = Controllables[i].PhysSystem;

        // The checkpoint chain is started only after all objects exist and physControllables is
        // filled, because collection checks use both.
        PrepCheckpoints();

        world.InitItemsOnMissionStart(Season);

    } // PrepareBeforeMission


    private bool PrepAIRoute(MsParam mp, List<ChasePoint.RoutePoint> route)
    {
        // Stays true unless a line holding only "Postpone" (or starting with it) is met. Lines
        // with fewer than two values are otherwise ignored.
        bool havePlaceFirstPoint = true; // mainly for aircrafts

        List<string> routeValues = mp.SplitMultilineValues();
        // parse "strings of strings", to deserialize route points (lines of values)
        foreach (string strPoint in routeValues)
        {
            String[] strValues = strPoint.Split(Useful.SeparatorChars, StringSplitOptions.RemoveEmptyEntries);

            if (strValues.Length >= 2) // pathId and RoutePoint kind, 'RoutePoint' subclasses will parse the strings additional entries themselves
            {
                ChasePoint.RoutePoint cpr = new ChasePoint.RoutePoint();
                // strValues[0] is the path id and [1] the point kind. SetValueStrings reads the
                // remaining entries from index 2.
                cpr.PathId = Useful.TryParseInt(strValues[0]); // non-parsable value => 0 == "CreateNew"
                cpr.Kind   = ChasePoint.RoutePoint.IdentifyLocationKind(strValues[1]);
                cpr.SetValueStrings(strValues, 2); // starting index, to let at 0 and 1 the pathId and RpCategory seen HERE

                route.Add(cpr);
            } // else an empty line or post-pone order
            else if (strValues.Length > 0 && strValues[0] == "Postpone")
                havePlaceFirstPoint = false;

        } // foreach (routeValues)

        // error msgs are dealt with by the route points classes
        // first route point treatment in a route can be undone by the DMissionObject - retry it later again and again
        return havePlaceFirstPoint; // useful for aircrafts only
    } // PrepAIRoute


    /// <summary>
    ///  Extrapolate position when a vehicle (or other objects in the futures) is attached to a dedicated parent.
    ///  Good for aircrafts, maybe standalone cars to rescue as well.
    /// </summary>
    private bool TrySetRelativePosition(MissionsManager.PrefabData prefabData, MsObj msObj, ref Vector3 pos, ref Vector3 eulers)
    {
        int paramItemBayIdx = msObj.FindParam(MsTypeParam.SetInTransport);
        if (paramItemBayIdx < 0) return false;

        float[] values = msObj.Params[paramItemBayIdx].ParseMultipleFloatValues();
        int vehicUniqueId = (int) values[0];
        MsObj msVehicle = GetMissionObject(vehicUniqueId);
        if (msVehicle == null) return false;

        // Positions are kept relative to the world container, so its origin is subtracted from the
        // parent's world position.
        Vector3 wco = -Useful.UseWorldContainer.Origin;
        // The carrier must already be spawned, as it is read through GameObjReference.
        Transform trParent = msVehicle.GameObjReference.transform;
        pos = trParent.position + wco;
        eulers = trParent.eulerAngles;
        Quaternion absRot = Quaternion.Euler(eulers);

        string prefabVehic = manager.Prefabs[msVehicle.PrefabIdx].AssetName;
        MissionsManager.VehiclePrepPrms prepParams = manager.FindVehiclePrep(prefabVehic);


        // relative position from the parent's pivot, with optional offsets and half-turn
        Vector3 posLocal;
        float rotY = 0f, relX = 0f, relZ = 0f;
        // Persons use the carrier's person pivot, and everything else its cargo pivot. The z and x
        // offsets are added in local space before rotating.
        if (prefabData.TypePrefab == MissionsManager.PrefabType.Person)
             posLocal = prepParams.PivotPersonLocal;
        else posLocal = prepParams.PivotCargoLocal; // supposedly a robust default

        if (values.Length > 1)
        {
            relZ = values[1];
            if (values.Length > 2)
            {
                relX = values[2];
                if (values.Length > 3)
                    rotY = values[3];
            }
        }

        posLocal.z += relZ;
        posLocal.x += relX;
        pos = Useful.TransformOutOfQuaternionSystem(posLocal, pos, absRot);
        // Any positive fourth value adds a 180° yaw turn on top of the carrier rotation.
        if (rotY > 0)
        {
            absRot = Quaternion.Euler(0f, 180f, 0f) * absRot;
            eulers = absRot.eulerAngles;
        }

        return true;
    } // TrySetRelativePosition


    private void TryOccludeTransportedItem(int idCargoParent, GameObject itemObject)
    {
        MatIllumOcc moParent = GetComponentOfMissionObject<MatIllumOcc>(idCargoParent);
        // Occlusion is copied only when the carrier has a positive level for its children.
        if (moParent != null && moParent.LevelOcclusionOnChildren > 0) // level must be factored in in case of shared (illum-occlusion-toggling) mat in instance of 'itemObject'
        {
            MatIllumOcc moChild = itemObject.GetComponent<MatIllumOcc>();
            if (moChild != null)
                moChild.SetOccluded(moParent.LevelOcclusionOnChildren, -1f);
        }
    }


    // --------------------------------------DMissionObject EVENT DRIVEN CHECKPOINT MANAGEMENT -------------------------------
    public void SaveOrClearCheckpoints(bool save)
    {
        // All children of 'this' are moved under a new temporary holder, which is destroyed at
        // once, so 'this' is left without children whatever 'save' is.
        GameObject folderHolder = new GameObject(MissionCode);
        Transform trFolderHolder = folderHolder.transform;
        trFolderHolder.position = transform.position;

        int children = transform.childCount;
        Transform[] chdrTr = new Transform[children];
        for (int i=0; i<children; i++) chdrTr[i] = transform.GetChild(i);
        for (int i=0; i<children; i++) chdrTr[i].parent = trFolderHolder;

        DestroyImmediate(folderHolder);
    }


    public void LoadCheckpoints()
    {
        // With no children the checkpoints come from the resource "Missions/" + MissionCode.
        // SaveOrClearCheckpoints empties 'this', so every mission start reloads them here.
        if (transform.childCount == 0)
        {
            // we are in the editor here (not playing), so Awake() was not called before : do what it does here
            GameObject resMissCpPack = Resources.Load<GameObject>("Missions/" + MissionCode);
            if (resMissCpPack != null)
            {
                bool playing = Application.isPlaying; // 'DestroyImmediate(..,false)' crashes on Unity exit if in editor mode

                GameObject instMissCpPack = Instantiate(resMissCpPack);
                Transform trPack = instMissCpPack.transform;
                trPack.position = transform.position;

                // move each checkpoint on its way as child of 'this'
                int children = trPack.childCount;
                Transform[] chdrTr = new Transform[children];
                // Children are collected before reparenting, because moving a child changes the
                // indexes of the ones still to be read.
                for (int i = 0; i < children; i++) chdrTr[i] = trPack.GetChild(i); // allocations...
                for (int i = 0; i < children; i++) chdrTr[i].parent = transform;   // so that we instantiate BEFORE unparenting

                // In play mode Destroy defers removal to the end of the frame. Outside play mode
                // DestroyImmediate is used with false.
                if (playing)
                    Destroy(instMissCpPack);
                else
                    DestroyImmediate(instMissCpPack, false);// wait for next 'Start()' to really free up the now parentless pack with the editor visible via Update();

            } // if (resMissCpPack != null)

        } // if (this.childCount == 0)

        // edit mode' visible or not, the CP parenting carousel occurs at most one time => avoid call ASAP
        if (Application.isPlaying)
        {
            // populate scripted CPs from new childs, but skip the "Mission Editor preview" stuff
            int numRealCheckpoints = 0;
            // Silent checkpoints stay in this list and take part in the chain, but only non-silent
            // ones are counted in NumCheckpoints.
            checkpoints.SetData(GetComponentsInChildren<Checkpoint>(), false);
            for (int iCP = checkpoints.Count - 1; iCP >= 0; iCP--)
            {
                Checkpoint chk = checkpoints[iCP];

                if (chk.IsSilent)
                {
                    // nothing to do, chk has the desired persistent data that will be used in game
                }
                else // real checkpoint
                {
                    numRealCheckpoints++;

                    // ignore 'IsSilent' status - since it is just another attribute of the "RealCheckpoint" (in a mission string
                    //        file and in the editor)
                    if ((chk.TypeCheckpoint != Checkpoint.CheckType.Flag) &&
                        (chk.TypeCheckpoint != Checkpoint.CheckType.Trigger))
                    {
                        GameObject prefabNextIndic = null;

                        // Landing checkpoints choose a marker from GroundOnly and StopToCollect. A
                        // GroundOnly landing without StopToCollect gets no marker.
                        if (chk.TypeCheckpoint == Checkpoint.CheckType.Landing)
                        {
                            CheckpointLanding chkLanding = chk as CheckpointLanding;

                            if (!chkLanding.GroundOnly)
                            {
                                prefabNextIndic = (chkLanding.StopToCollect)
                                    ? manager.PrefabRouteFinishLandingStop
                                    : manager.PrefabRouteFinishLandingSlow;
                            }
                            else if (chkLanding.StopToCollect)
                                prefabNextIndic = manager.PrefabRouteStop;
                        }
                        else if (checkpoints.FindByPredicate(cp => cp.Previous == chk) < 0) // independent of "IsSilent" - again
                             prefabNextIndic = manager.PrefabRouteFinishNormal;

                        // Other non-flag, non-trigger checkpoints get the finish marker only when
                        // no checkpoint names them as Previous, that is when they end a chain.
                        if (prefabNextIndic != null) chk.SetMarkerObject(prefabNextIndic);
                    }

                } // else (!)

            } // for (iCP)

            NumCheckpoints  = numRealCheckpoints;
            // Capacity is at least 1 even with no checkpoints.
            crtCheckpoints = new ArrayR<Checkpoint>(0, Mathf.Max(1, checkpoints.Count)); // whatever the reason, avoid size 0 !
        } // Application.isPlaying

    } // LoadMissionCheckpoints()


    private void UnloadCheckpoints()
    {
        // free checkpoints (prefabs data only - mission runtime data when mission instance is destroyed)
        // ------------------------------------------------------------------------------------------------
        checkpoints.Clear(true, false); // Important: Clear() (when destroying the checkpoints) is done BEFORE SaveOrClearCheckpoints(false)!!!
        crtCheckpoints = null;
        prepCheckpointsOnFirstUpdate = false;
        // Must follow the Clear above, as the existing comment requires. After it 'this' has no
        // children, and the next LoadCheckpoints reloads from Resources.
        SaveOrClearCheckpoints(false);
    }


    private void PrepCheckpoints()
    {
        // Set after free-flight edits. This path keeps collected checkpoints as they are and
        // restarts only the pending ones.
        if (prepCheckpointsOnFirstUpdate)
        {
            // resume from the first checkpoint not collected yet
            bool prevCpFound = false;
            Checkpoint prevCheckpoint = null;

            foreach (Checkpoint cp in checkpoints)
            {
                if (cp.IsCollected == Checkpoint.Collected.TBD)
                {
                    cp.SetNextState(true);
                    if (!prevCpFound)
                    {
                        // The chain resumes after the predecessor of the first pending checkpoint
                        // in list order. If nothing is pending, prevCheckpoint stays null and the
                        // chain restarts from its start.
                        prevCheckpoint = cp.Previous; // if any - else null as expected
                        prevCpFound = true;
                    }
                }
            }

            GoToNextCheckpoint(prevCheckpoint);

            // Cleared only after GoToNextCheckpoint, which reads this flag.
            prepCheckpointsOnFirstUpdate = false;
        }
        else
        {
            foreach (Checkpoint cp in checkpoints)
                cp.SetNextState(true);

            // Passing null makes every checkpoint with no Previous current.
            GoToNextCheckpoint(null);
        }
    }


    public void AddCheckpointListener(CheckpointEventHandler eventHandler)
    {
        changedCP += eventHandler;
    }


    public void RemoveCheckpointListener(CheckpointEventHandler eventHandler)
    {
        changedCP -= eventHandler;
    }


    public void NotifyCheckpointListeners(Checkpoint cp)
    {
        if (changedCP != null) changedCP(cp);
    }


    // -------------------------------------LANDING DATA GENERATION-------------------------------------------------
    /// <summary>
    ///  (Mission) Free Flight
    ///  In Free Flight, a landing checkpoint (position, size, etc.) is customed after a specific runway:
    ///  this function sets it.
    /// </summary>
    public void SetLandingInFreeFlightMission(Runway runway, bool main)
    {
        // landing is always last (even when flying away from the runway connected)
        RemoveCheckpointInFreeFlightMission(-1);

        // search for an available checkpoint Id
        int idCheckpoint = 0;
        // A new id is always one above the largest existing id. Example: ids 1, 4, 2 give 5. Gaps
        // are never reused.
        foreach (Checkpoint cp in checkpoints) if (idCheckpoint < cp.Id) idCheckpoint = cp.Id;
        idCheckpoint++;

        // The landing chains after the current last checkpoint. With no checkpoints, LastElement
        // is taken as the chain start.
        Checkpoint previous = checkpoints.LastElement;
        Path pathToUse = main ? runway.MainDir : runway.BackDir;
        PathPoint pp = pathToUse.FirstPoint;
        // Centres the checkpoint (Length + 310) / 2 along the runway. Together with the length of
        // Length - 310 set below, it spans from 310 m after the first path point to the runway
        // end. Example: Length 1500 gives centre 905 and half-length 595, so it covers 310..1500.
        Vector3 posOnPath = pp.Position + pp.Forward * (runway.Length + 310f) * 0.5f; // centered on all the runway
        Quaternion rot = Quaternion.LookRotation(pp.Forward);

        CheckpointLanding chkLanding = CheckpointLanding.Create(idCheckpoint, posOnPath, rot, previous, this, 4f, null);

        chkLanding.SetLength(runway.Length - 310f);
        chkLanding.SetWidth(36f);
        chkLanding.Visible = false;
        chkLanding.MaxSpeedToCollect = 25f; // slow down for landing
        chkLanding.SetMarkerObject(manager.PrefabRouteFinishLandingSlow);

        checkpoints.Add(chkLanding);

        // Clearing the current list and setting the flag makes the next Update rebuild the chain
        // through PrepCheckpoints once the game panel is active.
        crtCheckpoints.Clear(true, true);
        NumCheckpoints++;
        prepCheckpointsOnFirstUpdate = true;
    }


    public void AddCheckpointInFreeFlightMission(int idxCP, Vector3 pos)
    {
        // search for an available checkpoint Id
        int id = 0;
        foreach (Checkpoint cp in checkpoints) if (id < cp.Id) id = cp.Id;
        id++;

        // Index 0 starts a new chain (Previous null). Any other index links the new checkpoint to
        // the one it is inserted after.
        Checkpoint previous = (idxCP > 0) ? checkpoints[idxCP - 1] : null;
        CheckpointFree chkFree = CheckpointFree.Create(id, pos, Quaternion.identity, previous, this, 16f, null);

        // The checkpoint now sitting at idxCP + 1 used to follow idxCP - 1. It is re-pointed to
        // the new checkpoint just below to keep the chain unbroken.
        checkpoints.Insert(chkFree, idxCP);

        // update !following! checkpoint
        if (idxCP < checkpoints.Count-1)
            checkpoints[idxCP+1].Previous = chkFree;

        crtCheckpoints.Clear(true, true);
        prepCheckpointsOnFirstUpdate = true;

        NumCheckpoints++;
    }


    public void RemoveCheckpointInFreeFlightMission(int idxCP)
    {
        Checkpoint chkRem;
        if (idxCP >= 0) // else = -1 hence "the last one"
        {
            chkRem = checkpoints[idxCP];
            // The checkpoint that slid into idxCP inherits the removed checkpoint's predecessor,
            // so the chain skips the removed one.
            checkpoints.RemAt(idxCP);

            // update !following! checkpoint
            if ( idxCP < checkpoints.Count)
                checkpoints[idxCP].Previous = chkRem.Previous;
        }
        else // (idxCP < 0) => find specific last, save an indexation lookup
        {
            // -1 removes only a trailing Landing checkpoint. If the last one is of any other type,
            // or the list is empty, nothing changes and NumCheckpoints is kept.
            chkRem = checkpoints.LastElement;

            // "safe erasing": remove circuit final landing only this way - as a result, other checkpoint must by type landing as well,
            // so that they require strictly the same landing approach and fall into the Mission Editor preview dedicated branch code
            if (chkRem == null || chkRem.TypeCheckpoint != Checkpoint.CheckType.Landing) return;

            // The last element has no follower, so no Previous needs re-linking here.
            checkpoints.RemLast(1); // same as RemAt(last), but without double lookup
        }

        crtCheckpoints.Clear(true, true);
        prepCheckpointsOnFirstUpdate = true;

        NumCheckpoints--;

        // The object is destroyed after the list and the counters are updated, so no list entry is
        // ever left pointing at a destroyed checkpoint.
        DestroyImmediate(chkRem.gameObject); // no runtime restart so far (during missions) => so far, the DestroyImmediate() is transparent for them
    }


    public bool RemoveAllCollectedCheckpointInFreeFlightMission()
    {
        bool checkpointsRemoved = false;

        // Iterates backwards so that RemAt does not shift the indexes still to be visited.
        for (int i = checkpoints.Count-1; i >= 0; i--)
        {
            Checkpoint cp = checkpoints[i];
            // Everything that is not TBD is removed, both successes and failures.
            if (cp.IsCollected != Checkpoint.Collected.TBD)// collected ones only, may be the start or previous Free Flight CPs
            {
                // backup before remove
                checkpoints.RemAt(i);

                // update !following! checkpoint
                if (i < checkpoints.Count)
                    checkpoints[i].Previous = cp.Previous;

                // The rebuild is requested once, on the first removal only. Later removals in the
                // same pass need no further reset.
                if (!checkpointsRemoved)
                {
                    checkpointsRemoved = true;
                    crtCheckpoints.Clear(true, true);
                    prepCheckpointsOnFirstUpdate = true;
                }

                NumCheckpoints--;
                DestroyImmediate(cp.gameObject); // no runtime restart so far (during missions) => so far, the DestroyImmediate() is transparent for them
            }
        }

        return checkpointsRemoved;
    }


    public void CustomizeFreeFlightMission(MenuFreeFlight.TimeOfDayItem preset, 
                                           ArrayR<MenuFreeFlight.AircraftItem> usedAircraft,
                                           MenuFreeFlight.VehicleItem[] vehicles)
    {
        // ------------------- Simple Aesthetical And Physical Parameters --------------------
        TimeOfDayPreset = preset.TimeOfDayUniqueId;
        TimeWeatherManager timewMng = Useful.UseTimeWeatherMng;
        TimeWeatherManager.WeatherPreset weatherPreset = timewMng.GetWeatherPreset(preset.WeatherUniqueId);            // copy parameters critical for the simulation just below hereafter
        TimeWeatherManager.WeatherPreset weatherQuickPreset = timewMng.GetWeatherPreset(manager.FreeFlightWeatherPresetId); // fixed parameters optimized for quick player exp here

        // retrieve and save only critical data (rest is handled above)
        float windStrength = 0f, windDirection = 0f, lightningFrequency = 0f;
        foreach(FFParam param in preset.Params)
        {
            if (param.PType == FFParamType.PresetSeason)
            {
                // "Season_N" => 'N'
                int enumValue = Useful.TryParseInt( param.PValue.Substring(7) );
                Season = (TimeWeatherManager.Season)enumValue;
            }
            if (param.PType == FFParamType.PresetWindStrength)
                windStrength = Useful.TryParseFloat(param.PValue);
            else if (param.PType == FFParamType.PresetWindDirection)
                windDirection = Useful.TryParseFloat(param.PValue);
            else if (param.PType == FFParamType.PresetLightningFrequency)
                lightningFrequency = Useful.TryParseFloat(param.PValue);
            // can be expanded the same way
        }

        weatherQuickPreset.FogDensity = weatherPreset.FogDensity;
        weatherQuickPreset.Lightning  = lightningFrequency;

        // vector magnitude from 1 to 10 - vector base direction from 0° to 180°
        weatherQuickPreset.WindForce = Useful.RotateVectorInPlane(Vector3.forward, windDirection) * (1f + (windStrength * 9f));

        // The wind set just above has magnitude 1 + 9 * windStrength, so strength 0..1 maps to
        // 1..10 (0.5 gives 5.5). Its heading is windDirection rotated in the plane from
        // Vector3.forward.
        WeatherPreset = weatherQuickPreset.UniqueId;

        // ------------------- Aircraft, Vehicles and Items --------------------
        MsObj msUser1 = MissionObjects[0];
        // Only the first two mission objects are kept. MissionObjects[0] is rewritten as the first
        // user aircraft, and new ids and user indexes start at 2 to stay clear of them.
        int userIndex = 2;
        int removeCount = MissionObjects.Count - 2;
        if (removeCount > 0) MissionObjects.RemoveRange(2, removeCount);

        int uniqueId = 2;
        Vector3 wco = -Useful.UseWorldContainer.Origin;
        Vector3 pos = Vector3.zero, eulers = Vector3.zero;
        
        for (int iAircr = 0; iAircr < usedAircraft.Count; iAircr++)
        {
            MenuFreeFlight.AircraftItem aircr = usedAircraft[iAircr];
            string acPrefabName = aircr.ReliablePrefabName;
            MissionsManager.VehiclePrepPrms prepParams = manager.FindVehiclePrep(acPrefabName);

            // still empty mission object for first user aircraft
            if (iAircr == 0)
            {
                msUser1.PrefabIdx   = manager.FindPrefabIdx(acPrefabName);
                msUser1.Description = acPrefabName;
                // Keeps only Params[0], which must be the UserControlled entry. All the parameters
                // from a previous customisation are dropped before new ones are appended.
                msUser1.Params.RemoveRange(1, msUser1.Params.Count - 1); // keep only first MsTypeParam.UserControlled
            }
            else
            {
                msUser1 = new MsObj(uniqueId, acPrefabName, manager.FindPrefabIdx(acPrefabName));
                msUser1.Params.Add(new MsParam(MsTypeParam.UserControlled, userIndex.ToString()));
                MissionObjects.Add(msUser1);
                uniqueId++;     // monotone generation of ids...
                userIndex++;    // with holes, as an id is still the index in Params array
            }

            // Params[0] of every aircraft item is its location. The extra parameters are read from
            // index 1 onwards.
            FFParam ffLocation = aircr.Params[0]; // always at least the location is registered
            MsObj.ParseLocation(ffLocation.PValue, out pos, out eulers);
            Vector3 posAtPivot = pos + wco;
            if (ffLocation.PType == FFParamType.LocationInFlight)
            {
                // pos+eulers already set => simply initial flight physics
                msUser1.Params.Add(new MsParam(MsTypeParam.SetInFlight, prepParams.SetInMotionParams));
            }
            else // runway or other on-ground positions
            {
                // Ground positions are raised by the vehicle's pivot height so that the spawned
                // object starts above ground rather than at terrain level.
                posAtPivot += Vector3.up * prepParams.PivotAboveGnd;

                if (ffLocation.PType == FFParamType.LocationEngOFF)
                {
                    // RPM zeroed => remove control board glowing lights
                    msUser1.Params.Add(new MsParam(MsTypeParam.EnginesInitialRPM, "0"));
                    // Door 0 (pilot seat) is always opened. A positive OtherDoorOpenInitially adds
                    // a second door, giving for example "0; 2".
                    string doorOpenValue = (prepParams.OtherDoorOpenInitially <= 0) ? "0" : "0; " + prepParams.OtherDoorOpenInitially; // pilot seat door number = 0
                    msUser1.Params.Add(new MsParam(MsTypeParam.DoorsInitialStates, doorOpenValue));
                }
                else if (ffLocation.PType == FFParamType.LocationEngON)
                    msUser1.Params.Add(new MsParam(MsTypeParam.VTOLInitialState, "1")); // in case it's a hovering-capable plane

                else if (ffLocation.PType == FFParamType.LocationAirport)
                {
                    // RPM zeroed => remove control glowing board lights
                    msUser1.Params.Add(new MsParam(MsTypeParam.EnginesInitialRPM, "0"));
                }
            } // not "in flight"

            // register position at mission object creation time
            msUser1.EncodeLocation(posAtPivot, eulers);

            // parse additional, situation-dependent, generic item parameters
            for (int iParam = 1; iParam < aircr.Params.Length; iParam++)
            {
                FFParam prm = aircr.Params[iParam];
                if (prm.HasValue)
                {
                    if (prm.PType == FFParamType.ItemPlanePackages)
                        AddTransportedPackages(msUser1.UniqueId, manager.FindPrefabIdx(prm.PValue), ref uniqueId);
                    else if (prm.PType == FFParamType.ItemLivery)
                    {
                        string nameLivery = prm.PValue;
                        // Livery names are stored as indexes into the vehicle's Liveries. A name
                        // not in that list adds no Livery param.
                        int liveryIdx = Array.FindIndex(prepParams.Liveries, livery => livery == nameLivery);
                        if (liveryIdx >= 0)
                            msUser1.Params.Add(new MsParam(MsTypeParam.Livery, liveryIdx.ToString()));
                    }
                }
            } // for (iParam)
        } // for (usedAircraft)


        // avaialble vehicles
        // NOTE: In this DMissionObject, although not enforced in a specific way, the user aircraft are located before the vehicles in the Params array.
        //       Therefore instantiation ordering and account management in the Mission Script rely on it (a bit messy).
        //       The impact must only by assessed when extending the scope of optional items or FFPs.
        foreach (MenuFreeFlight.VehicleItem veh in vehicles)
        {
            // Unused vehicles get neither a mission object nor a user index, so user indexes stay
            // consecutive across the used items.
            if (!veh.IsUsed) continue;

            string vehicPrefabName = veh.ReliablePrefabName;
            MsObj msUserN = new MsObj(uniqueId, vehicPrefabName, manager.FindPrefabIdx(vehicPrefabName));
            msUserN.Params.Add(new MsParam(MsTypeParam.UserControlled, userIndex.ToString()));
            MissionObjects.Add(msUserN);
            uniqueId++;     // monotone generation of ids...
            userIndex++;    // with holes, as an id is still the index in Params array

            FFParam[] vPrms = veh.Params;
            FFParam ffLocation = vPrms[0];
            if (ffLocation.PType == FFParamType.LocationAirport)
            {
                MsObj.ParseLocation(ffLocation.PValue, out pos, out eulers); // Note: use local variables to re-use them
                msUserN.EncodeLocation( pos + wco, eulers);
            }
            else if (ffLocation.PType == FFParamType.LocationTransported)
            {
                if (veh.UnlockId == "Truck8x8") // except hard-coded value (for now)
                {
                    MsObj.ParseLocation(ffLocation.PValue, out pos, out eulers); // Note: use local variables to re-use them
                    // Unique id 0 is given as the carrier. This form carries no offsets, so
                    // TrySetRelativePosition uses the plain pivot.
                    msUserN.Params.Add(new MsParam(MsTypeParam.SetInTransport, "0"));
                }
                else msUserN.Params.Add(new MsParam(MsTypeParam.SetInTransport, "0 " + ffLocation.PValue));
            }

            // parse additional, situation-dependent, generic item parameters
            for (int iParam = 1; iParam < vPrms.Length; iParam++)
            {
                FFParam prm = vPrms[iParam];
                if (prm.HasValue)
                {
                    if (prm.PType == FFParamType.ItemTruckPackages)
                        AddTransportedPackages(msUserN.UniqueId, manager.FindPrefabIdx(prm.PValue), ref uniqueId);
                    else if (prm.PType == FFParamType.Item4x4Parachute || prm.PType == FFParamType.ItemAPCParachute)
                        // only active if transported and used in plane (the later situation is XE-recommended rather than mandatory)
                        msUserN.Params.Add(new MsParam(MsTypeParam.EnableParachute, string.Empty));
                    else if (prm.PType == FFParamType.ItemPlatformTrailer)
                    {
                        int prefabIdx = manager.FindPrefabIdx(prm.PValue);
                        MsObj msTrailerObj = new MsObj(uniqueId++, manager.Prefabs[prefabIdx].Name, prefabIdx);
                        msTrailerObj.Params.Add(new MsParam(MsTypeParam.NotUnderTempObj, string.Empty));

                        // The trailer is placed 20 m behind, along the yaw in eulers.y. It uses
                        // the pos and eulers last parsed in this method, which belong to this
                        // vehicle only when its own location was parsed in this iteration.
                        Vector3 rotated = Useful.RotateVectorInPlane(Vector3.forward, eulers.y); // mind the rotated frame
                        msTrailerObj.EncodeLocation(pos - rotated*20f + wco, eulers); // *20 => same start (before 'rotated')
                        MissionObjects.Add(msTrailerObj);
                    }
                    else if (prm.PType <= FFParamType.ItemNetLauncher) // NOT ItemID_LAST_ITEM (min for next ones)
                        msUserN.Params.Add(new MsParam(MsTypeParam.EnableChildItem, prm.PValue));
                }
            } // for (iParam)
        } // for (vehicles)

    } // CustomizeFreeFlightMission


    private void AddTransportedPackages(int cargoVehicleObjUniqueId, int packagePrefabIdx, ref int nextUniqueId)
    {
        if (packagePrefabIdx >= 0)
        {
            string prefabName = manager.Prefabs[packagePrefabIdx].Name;
            int howMany = 10;
            float relX = 0.75f;
            float relZ = 1f;
            // Starts the first package at the front of the bay so that the ten packages (two rows
            // of five) are centred. With howMany 10 and relZ 1: 0.5 + 2 * (8 / 4) = 4.5, and the z
            // values run 4.5, 3.5, ..., -4.5.
            float zStart = relZ*0.5f + 2f*relZ*((howMany-2)/4f);

            for (int i=0; i < howMany; i++)
            {
                MsObj msObj = new MsObj(nextUniqueId++, prefabName, packagePrefabIdx);
                // Each package records its carrier id, z offset and x offset in the order that
                // TrySetRelativePosition and the CargoItem branch read them back: values[0], [1],
                // [2].
                msObj.Params.Add(new MsParam(MsTypeParam.SetInTransport, string.Format("{0}; {1}; {2}",
                                                                                       cargoVehicleObjUniqueId, zStart, relX)));
                MissionObjects.Add(msObj);
                zStart -= relZ;
                // Alternating sign puts consecutive packages on the left and right rows, at x =
                // +0.75 and -0.75.
                relX = -relX; // two rows
            }
        }
    }


    // ------------------------- COMMON CHECKPOINTS UPDATE -------------------
    private void Update()
    {
        UpdateCheckpoints();
        manager.UpdateMissionStatus();
    }


    private void UpdateCheckpoints()
    {
        // Nothing runs before a controllable is set and LoadCheckpoints has created
        // crtCheckpoints, or after CleanupAfterMission has cleared them.
        if (crtControllable == null || crtCheckpoints == null)
            return;

        // checkpoints are only prepared once the game panel is active
        if (prepCheckpointsOnFirstUpdate)
        {
            // The chain is built only once the game panel is active. Until then no checkpoint is
            // checked at all.
            if (Useful.UseGamePanel.ActiveSelf)
                    PrepCheckpoints();
            else    return;
        }

        foreach (Checkpoint cp in crtCheckpoints)
        {
            // TBD means still pending. Any other result counts as collected or failed and advances
            // the chain.
            Checkpoint.Collected collRes = cp.CheckCollected(physControllables, layerMaskControllable);

            // default 'Fail' behavior: ignore & wait for pilot to correct his attitude
            if (collRes != Checkpoint.Collected.TBD)
            {
                if (cp.TypeCheckpoint != Checkpoint.CheckType.Flag)
                     GoToNextCheckpoint(cp);
                else GoToNextFlagCheckpoint(cp);

                NotifyCheckpointListeners(cp);
                // GoToNextCheckpoint and GoToNextFlagCheckpoint both change crtCheckpoints, so the
                // enumeration must stop here. At most one checkpoint is handled per frame.
                break; // move on to next checkpoint(s), which list just got invalidated
            }
        }
    }


    private void GoToNextCheckpoint(Checkpoint prevCheckpoint)
    {
        // first part : finish all current ones
        foreach (Checkpoint cp in crtCheckpoints)
            cp.SetNextState(false); // else they WILL remain visible as "sub-checkpoints"

        // Every current checkpoint is first set to its finished state, so none stays visible as a
        // sub-checkpoint after the list is rebuilt.
        crtCheckpoints.Clear(true, true);

        // second part : take all the new ongoing ones (maybe more than one - overlapping checkpoints)
        foreach (Checkpoint cp in checkpoints)
        {
            // All checkpoints whose Previous is prevCheckpoint become current, so overlapping
            // branches are all active at once. Followers of those are only made visible, and only
            // when they come later in 'checkpoints' than their predecessor.
            if (cp.Previous == prevCheckpoint)
            {
                crtCheckpoints.Add(cp);
                cp.SetNextState(false);
                cp.ChangeVisibility(true);
            }
            // else show the checkpoints that follow the new current ones
            else if (crtCheckpoints.FindByValue(cp.Previous) >= 0)
                cp.ChangeVisibility(true);
        }

        // In the resume path of PrepCheckpoints the flag is still true here, so the last argument
        // is false on that call only.
        manager.OnCheckpoint(prevCheckpoint, crtCheckpoints, true, !prepCheckpointsOnFirstUpdate);
    }


    private void GoToNextFlagCheckpoint(Checkpoint checkpoint)
    {
        // just remove this flag
        checkpoint.SetNextState(false);
        crtCheckpoints.RemByValue(checkpoint, ArrayR<Checkpoint>.Occurence.FirstOnly);

        // Flags have no successors: collecting one only drops it from the current set.
        manager.OnCheckpoint(checkpoint, crtCheckpoints, false, true);
    }


    // returns the last current checkpoint intersected by the given direction
    public Checkpoint DirectionOverCheckpoint(Vector3 origin, Vector3 vectorNormal, ref float minDist)
    {
        if (crtCheckpoints == null)
            return null;

        Checkpoint intersected = null;
        foreach (Checkpoint cp in crtCheckpoints)
            if (cp.DirectionIntersectApprox(origin, vectorNormal, ref minDist))
                intersected = cp;

        return intersected;
    }


    public void OnApplyDamageEffect(Damageable.DamageData dmgData)
    {
        // soft damages o.k. -- grave damages => mission over
        if (dmgData.DamageType == Damageable.DamageType.Full)
        {
            // In free flight only full damage to the current controllable ends the mission. Damage
            // to other controllables, or without a Damageable, is ignored.
            Damageable dmg = dmgData.Dmgable;

            // free flight mode => there can be several controllables for display sake
            if (TypeOfMission == TypeGameplay.FreeFlight)
                if (dmg == null || dmg.gameObject != crtControllable.gameObject) return;

            // The mission ends before the camera effects, which only follow the wreck.
            manager.OnMissionOver(false, "CAUSE: Aircraft destroyed", false, false);

            if (dmg != null && dmg.WreckPartCamTrack != null)
            {
                CamPivot.Category categ = cams.CrtCamGategory;

                // A cinematic camera is left as it is, with no tracking or slowdown.
                bool lastEffect = (categ != CamPivot.Category.Cinematic);
                if (categ != CamPivot.Category.Floating && categ != CamPivot.Category.Cinematic)
                    cams.SelectCamPivot(CamPivot.Flavour.Forward_Floating);

                if (lastEffect) // further effects are possible, massive damage etc.
                {
                    cams.SetTrackOther(dmg.WreckPartCamTrack);
                    StartCoroutine( cams.SetReducedDistHeightFactor(0.01f, 0.9f, 2f) ); // last slowdown effect
                }
            }
        }
    }



    //---------------------------------------- INTERNAL MISSION DATA DEFINITIONS ---------------------------------------
    [Serializable]
    public enum MsTypeParam : byte
    {
        None                = 0,    // reserved for back-office Parser definition during Editor use
        /// <summary>
        /// The position of this entry within Params, rather than its value, is what
        /// GetControlledMissionObject compares.
        /// </summary>
        UserControlled      = 1,    // index in 'Params'
        SetInFlight         = 2,    // speed, throttle
        RoutePoints         = 3,
        EnginesInitialRPM   = 50,   // value for all engines
        DoorsInitialStates  = 60,   // e.g. "1; 3; 4" to open doors of given indexes on start
        VTOLInitialState    = 70,   // e.g. "1" to hover with vertical nozzles engines ON
        Livery              = 80,   // = selected material index for dedicated MatIllumOcc component (used in FFPs to customize items)
        AIParams            = 130,  // first one is aggressivity, then centrifugal G limit
        NotUnderTempObj     = 148,  // e.g. sole "1" to not instantiate as parent object's child (DynamicParent)
        SetOcclusion        = 149,  // e.g. sole "1" to set active or "1;3;2.5" for illum level, lightmap idx, time
        EnableChildItem     = 150,  // name of the item homonymous to a grandchild, to switch off to save CPU at mission loading
        EnableParachute     = 154,  // in case of transported item that requires the "parachute only if transported" status
        ModMissionData      = 160,  // Mod data, to extract from it by and for ehaviour specific to this mission type
        SetAsChild          = 180,  // child of vehicle - default is mission holder as parent (carry over a convoy etc.) - event double parenting mandatory ow.
        SetInTransport      = 181,  // e.g. sole "1" to be set as a child of specified vehicle, at its center
        CreateIfUnlocked    = 190,  // (+return, special, doesn't fit in the others patterns)
        TestGunTarget       = 200,  // target unique ID
        ExistingCheckpoint  = 220   // "persistent" checkpoint , for instance a supply package or other item remaining after CP expiration
    };


    // One structure specialized for several types of parameters, so to regroup polymorhic data in an single array
    // and so that the array may be exported as a serialized human-readable document
    [Serializable]
    public struct MsParam
    {
        public MsTypeParam TypeParam;
        public string Value;

        public MsParam(MsTypeParam type, string val)
        {
            TypeParam = type;
            Value = val;
        }

        public float ParseFloatValue()
        {
            // simplest in case of one single value
            return Useful.TryParseFloat(Value);
        }

        public int ParseIntValue()
        {
            // simplest in case of one single value
            return Useful.TryParseInt(Value);
        }


        // split (deliver needed array of right internal type) + parse and return immediately it with the same methods, as often done
        public float[] ParseMultipleFloatValues(string strValue = null)
        {
            string[] splitValues = SplitValues(strValue);

            float[] parsedValues = new float[splitValues.Length];
            for (int i = 0; i < splitValues.Length; i++)
                parsedValues[i] = Useful.TryParseFloat( splitValues[i] );

            return parsedValues;
        }

        public int[] ParseMultipleIntValues(string strValue = null)
        {
            string[] splitValues = SplitValues(strValue);

            int[] parsedValues = new int[splitValues.Length];
            for (int i = 0; i < splitValues.Length; i++)
                parsedValues[i] = Useful.TryParseInt(splitValues[i]);

            return parsedValues;
        }

        public string[] SplitValues(string strValue = null)
        {
            if (strValue == null) strValue = Value;

            // RemoveEmptyEntries drops empty tokens, so repeated separators never yield zero
            // values.
            return strValue.Split(Useful.SeparatorChars, StringSplitOptions.RemoveEmptyEntries);
        }


        // valid also for one-line values (returns a list with one element) - no multiple values on several lines in that case!
        public List<string> SplitMultilineValues()
        {
            var valuesOnRow = new List<string>();
            int indexFrom = 0;
            for (; ; )
            {
                // Splits Value on '\n'. Segments of zero length (consecutive newlines) are
                // skipped, and the final segment is always added, even when it is empty.
                int existingIndexTo = Value.IndexOf('\n', indexFrom);
                if (existingIndexTo >= 0)
                {
                    if (existingIndexTo > indexFrom)
                        valuesOnRow.Add( Value.Substring(indexFrom, existingIndexTo - indexFrom - 1));
                    indexFrom = existingIndexTo + 1;
                }
                else
                {
                    valuesOnRow.Add( Value.Substring(indexFrom, Value.Length - indexFrom) );
                    break;
                }
            }

            return valuesOnRow;
        }

        // equality operators, so that List.Remove() and comparisons find the matching structure
        public static bool operator == (MsParam mp1, MsParam mp2) { return mp1.Equals(mp2); }
        public static bool operator != (MsParam mp1, MsParam mp2) { return !mp1.Equals(mp2); }
    } // structure MsParam



    [Serializable]
    public class MsObj
    {
        public int UniqueId;           // name of the container ChaseRoute, or prefab instantiated
        public string Description;
        public int PrefabIdx;          // read only (except from Editor) - located here for serialization convenience (from Editor)
        public string LocationString;  // pos+eulers serialization - optional
        public List<MsParam> Params;

        [HideInInspector]
        public GameObject GameObjReference; // valid only when loaded and partially free from security issue that could exist at edit time

        public MsObj()
        {
            PrefabIdx = -1;
            Params = new List<MsParam>();
        }

        public MsObj(int uniqueId, string decription, int prefabIdx = -1)
        {
            UniqueId = uniqueId;
            Description = decription;
            PrefabIdx = prefabIdx;
            Params = new List<MsParam>();
        }

        public MsObj(int uniqueId, MsObj src)
        {
            UniqueId = uniqueId;
            Description = src.Description;
            PrefabIdx = src.PrefabIdx;

            Params = new List<MsParam>();
            foreach (MsParam mp in src.Params) Params.Add(mp);
        }

        public void EncodeLocation(Vector3 position, Vector3 eulers)
        {
            EncodeLocation(out LocationString, position, eulers);
        }

        public static void EncodeLocation(out string locationString, Vector3 position, Vector3 eulers)
        {
            // F2 keeps two decimals, so a round trip moves values by up to 0.005.
            locationString = string.Format("{0:F2}; {1:F2}; {2:F2} | {3:F2}; {4:F2}; {5:F2}",
                                           position.x, position.y, position.z, eulers.x, eulers.y, eulers.z);
        }

        public bool ParseLocation(out Vector3 position, out Vector3 eulers)
        {
            return ParseLocation(LocationString, out position, out eulers);
        }

        public static bool ParseLocation(string locationString, out Vector3 position, out Vector3 eulers)
        {
            // Empty or null strings give zero vectors and false, so callers use a fallback
            // location.
            if (string.IsNullOrEmpty(locationString))
            {
                position = eulers = Vector3.zero;
                return false;
            }

            // function is called only once per object at mission start => don't piecewise code memory gain
            String[] values = locationString.Split(Useful.SeparatorChars, StringSplitOptions.RemoveEmptyEntries);
            // The string is read as exactly six numbers, position x, y, z then eulers x, y, z, as
            // EncodeLocation writes them.
            position.x = Useful.TryParseFloat(values[0]);
            position.y = Useful.TryParseFloat(values[1]);
            position.z = Useful.TryParseFloat(values[2]);
            eulers.x   = Useful.TryParseFloat(values[3]);
            eulers.y   = Useful.TryParseFloat(values[4]);
            eulers.z   = Useful.TryParseFloat(values[5]);

            return true;
        }

        public int FindParam(MsTypeParam typeParam)
        {
            // Returns the first matching index, or -1 when the parameter is absent.
            return Params.FindIndex( mp => mp.TypeParam == typeParam);
        }

        public ArrayR<int> FindParams(MsTypeParam typeParam)
        {
            // Null, rather than an empty container, when nothing matches.
            ArrayR<int> matchingIndexes = null;
            for (int i = 0; i < Params.Count; i++)
                if (Params[i].TypeParam == typeParam)
                {
                    if (matchingIndexes == null) matchingIndexes = new ArrayR<int>(0);

                    matchingIndexes.Add(i);
                }

            return matchingIndexes;
        }
    }; // MMissionObject

    [Serializable]
    public sealed class Reward
    {
        public string Description;
        [EnumFlags]
        public TypeCondition Conditions;
        public string CondParams;
        public string RewardParams;
        /// <summary>
        /// 0 = not won, 1 = won but not claimed, 2 = won and claimed. IsWon, IsClaimed and
        /// ClaimRewardAndUnlocks all rely on these three values.
        /// </summary>
        private int wonFlag = 0; // if >0, won

        // Bits flags independent of each other, but also some dependance
        // NOTE: see 'Reward.Description'
        [Flags]
        public enum TypeCondition
        {
            Complete_Mission        = 1,
            Complete_In             = 2,
            Reach_All_Checkpoints   = 4, // allow for different missions generation with the same code - cheap alternative to ModEmergencyLanding

            No_Infractions          = 8,
            Only_Minor_Infractions  = 16,
            No_Severe_Infractions   = 32,

            // for mod missions based on a vehicle - for instance a follow camera convoy simulation, as opposed to instant-hit
            Special1                = 64,
            Special2                = 128
        } // internal reward win conditions



        /// <summary>
        /// True for both won states (1 and 2), so a claimed reward still counts as won.
        /// </summary>
        public bool IsWon
        {
            get { return wonFlag > 0; }
            set
            {
                wonFlag = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Setting false does not clear the win: it moves back to 'won, unclaimed' (1). Only IsWon
        /// = false returns to 0.
        /// </summary>
        public bool IsClaimed
        {
            get { return  wonFlag == 2; }
            set
            {
                wonFlag = value ? 2 : 1; // to be 'won', it must also be claimed - not valid the other way round
            }
        }

        public string[] SplitParamsStrings(bool parseReward)
        {
            string strValue = parseReward ? RewardParams : CondParams;
            return strValue.Split(Useful.SeparatorChars, StringSplitOptions.RemoveEmptyEntries);
        }

        public int ParseIntParam(bool parseReward, int idx, string[] strSplit = null)
        {
            if (strSplit == null) strSplit = SplitParamsStrings(parseReward);

            // Missing slots return int.MinValue, which callers treat as 'not given'.
            return (idx < strSplit.Length) ? Useful.TryParseInt(strSplit[idx]) : int.MinValue;
        }

        public float ParseFloatParam(bool parseReward, int idx, string[] strSplit = null)
        {
            if (strSplit == null) strSplit = SplitParamsStrings(parseReward);

            // Missing slots return float.MinValue.
            return (idx < strSplit.Length) ? Useful.TryParseFloat(strSplit[idx]) : float.MinValue;
        }

        public string ParseStringParam(bool parseReward, int idx, string[] strSplit = null)
        {
            if (strSplit == null) strSplit = SplitParamsStrings(parseReward);

            return (idx < strSplit.Length) ? strSplit[idx] : string.Empty;
        }

        public int GetNumWings(string[] strSplit = null)
        {
            return ParseIntParam(true, 0, strSplit);
        }


        public void EditorSetNumWings(int numWings)
        {
            // editor context only (+slow) => can sacrifice a bit of string splitting performance, so not to keep and manage each possibility in a different string array
            string[] strSplit = SplitParamsStrings(true);

            // Entry 0 is replaced by the new wing count, and the remaining entries are rejoined
            // with "; ".
            string sRewardParams = numWings.ToString();
            for (int i = 1; i < strSplit.Length; i++)
                sRewardParams = sRewardParams + "; " + strSplit[i];
            RewardParams = sRewardParams;
        }


        public string GetRewardText()
        {
            string[] strSplit = SplitParamsStrings(true);

            // Wings take precedence over unlocks. With no wings and no unlock id, the text is
            // empty.
            int numWings = GetNumWings(strSplit);
            if (!IsWon)
            {
                if (numWings > 0)
                    return string.Format("+{0}",numWings);
                else if (strSplit.Length > 1) return "UNLOCK " + strSplit[1];
            }
            else
            {
                if (numWings > 0)
                    return "DONE";
                else if (strSplit.Length > 1) return strSplit[1] + " UNLOCKED";
            }
            return string.Empty;
        }


        public string[] ClaimRewardAndUnlocks(out int numWings, bool onSkip = false)
        {
            // A skip bypasses the won check and leaves wonFlag untouched. It still hands out the
            // unlock ids below, but no wings.
            if (!onSkip)
            {
                // Only the 'won, unclaimed' state may claim. A lost reward (0) or a claimed one
                // (2) returns null and zero wings.
                if ( wonFlag != 1) // won but not claimed yet (this call is the reward claim - so far, unlocks arise from the claim itself, which attests the right to buy)
                {
                    numWings = 0;
                    return null; // lost, or already claimed: stop here.
                }
                
                wonFlag = 2;
            }

            string[] strSplit = SplitParamsStrings(true);
            numWings = onSkip ? 0 : GetNumWings(strSplit);

            // return the unlock ids following the number of wings
            int len = strSplit.Length - 1;
            // Entry 0 is the number of wings, so every following entry is an unlock id. An empty
            // array means there are no unlocks.
            if (len > 0)
            {
                string[] singleUnlockIds = new string[len];
                Array.Copy(strSplit, 1, singleUnlockIds, 0, len);
                return singleUnlockIds;
            }
            else return new string[]{};
        } // ClaimRewardAndUnlocks()


        public bool HasUnlock(string unlockId)
        {
            string[] strSplit = SplitParamsStrings(true);
            // Starts at 1 because entry 0 is the wing count.
            for (int i = 1; i < strSplit.Length; i++)
                if (strSplit[i] == unlockId) return true;

            return false;
        }


        // ------------------------ USER INFO (message ingame during mission, and more later) ---------------
        public string GetConditionsString() // useful for GUI alone...
        {
            string cond = string.Empty;
            int iCond = (int)Conditions;
            int iCondStr = 0;
            for (int i = 1; i <= (int)TypeCondition.Special2; i *= 2)
            {
                if ((iCond & i) != 0)
                {
                    String strCond = null;
                    TypeCondition cond0b = (TypeCondition)i;

                    // always fixed conditions (no single numerical parameter associated)
                    if ((int)cond0b < (int)TypeCondition.Special1)
                    {
                        strCond = cond0b.ToString();
                        if (cond0b == TypeCondition.Complete_In)
                        {
                            // Condition values are consumed in bit order, but only by Complete_In
                            // and by the Special flags. The other flags take no slot.
                            float fMaxSecondsSec = ParseFloatParam(false, iCondStr++);
                            if (fMaxSecondsSec > 0f) strCond = string.Format("{0} {1} or Less", strCond, Useful.TimeString(fMaxSecondsSec));
                        }

                    } // if (always)
                    // general purpose
                    else
                    {
                        // Special conditions show their CondParams entry as text. An empty or
                        // missing entry is left out.
                        strCond = ParseStringParam(false, iCondStr++);
                    } // else (special)

                    if (!string.IsNullOrEmpty(strCond))
                    {
                        if (cond == string.Empty) cond = strCond; else
                            cond = cond + "\n" + strCond;
                    }

                } // if (bit eval.)
            } // for (i)

            // Turns enum names such as Complete_In into readable words.
            return cond.Replace('_', ' ');
        } // GetConditionsString
    }; // class Reward


    // 'PlanSteps' is a minimal struct holding the text of one step of the mission plan
    [Serializable]
    public struct PlanSteps
    {
        // WARNING! Both "PlanSteps.<status>" and "<UI_elt>.Text" are NOT internationalized => both hard-coded by missions, until
        // we use "# props.Description"-like mapping (and more robust DTOs)...
        public string Text;
    }; // struct PlanSteps



    public enum EnemyThreatDescr
    {
        None = 0,
        Low = 1,
        Moderate = 2,
        Significant = 3,
        Severe = 4
    };

    public enum TypeGameplay
    {
        Empty                = 0,
        Menu                 = 1,
        Viewer               = 2,
        FreeFlight           = 10,
        Route                = 20,
        CargoDrop            = 30,
        EmergencyLanding     = 35,
        Flags                = 40,
        Follow               = 50
    };
} // class Mission
