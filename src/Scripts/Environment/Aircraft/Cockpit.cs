/*
 * Animates a cockpit's controls to match an aircraft physics component: the stick or yoke, pedals,
 * thrust and engine levers, gear, brakes, flaps and the HUD slots. ExplicitInit must run before
 * anything else because it caches the aircraft, the HUD container, the inside gyro-tape
 * parameters, the single-lever flag and the pedal rest position. Update does work only after
 * PrepareForInsideView(true), and it then eases each part toward a target derived from aircraft
 * state. SwitchHUDAndScreens moves the one shared HUD container under the slot that matches the
 * chosen pivot and then applies a cockpit screens preset.
 */
using System;
using UnityEngine;

public class Cockpit : ExplicitInitBehaviour
{
    public enum RollPitchHandle
    {
        Stick,
        Yoke
    };


    public enum LeverMotion
    {
        AngularX,
        LinearZ
    };


    [Serializable]
    public sealed class SlotHUD
    {
        public HUDPivot TypePivot;
        public Transform Pivot;
        [HideInInspector]
        public float DeployedAngleX;
        public float RetractedAngleX;
        [HideInInspector]
        public int CrtState;
        private float crtAngleX;

        public bool IsDeployed
        {
            get
            {
                return CrtState == 1;
            }

            // Setting true snaps straight to deployed. Setting false leaves a retracted slot at 0
            // and starts a retract (-1) from any other state, including mid-deploy.
            set
            {
                if (value)
                    CrtState = 1;
                else
                    CrtState = CrtState == 0 ? 0 : -1;
            }
        }

        public bool IsTransitioning
        {
            get
            {
                return CrtState < 0;
            }
        }

        /// <summary>
        /// Takes the parent's current pitch as the deployed angle, so the slot must already be in
        /// its deployed pose when this runs.
        /// </summary>
        public void Init()
        {
            CrtState = 1;
            crtAngleX = Pivot.parent.localEulerAngles.x;
            DeployedAngleX = crtAngleX;
        }

        /// <summary>
        /// Returns true only on the frame a deploy completes, so the caller knows when to show the
        /// HUD again. A finished retract settles at 0 and returns false. Writing the euler angles
        /// zeroes the parent's Y and Z.
        /// </summary>
        public bool UpdateDeployRetract(float deltaAngle)
        {
            if (CrtState >= 0)
                return false;
            float tgtAngle = CrtState == -1 ? RetractedAngleX : DeployedAngleX;
            crtAngleX = Mathf.MoveTowardsAngle(crtAngleX, tgtAngle, deltaAngle);
            Pivot.parent.localEulerAngles = new Vector3(crtAngleX, 0.0f, 0.0f);
            if (Mathf.Approximately(crtAngleX, tgtAngle))
            {
                if (tgtAngle == DeployedAngleX)
                {
                    CrtState = 1;
                    return true;
                }
                else 
                    CrtState = 0;
            }
            return false;
        }

        /// <summary>
        /// Subtracting 2 maps deployed 1 to retracting -1 and retracted 0 to deploying -2. The call
        /// is ignored while a transition is running.
        /// </summary>
        public void Toggle()
        {
            if (CrtState >= 0)
                CrtState = CrtState - 2;
        }
    }


    [Serializable]
    public sealed class SlotCockpitScreen
    {
        public Transform Pivot;
        private int crtIndexPrefab;

        /// <summary>
        /// A negative index clears the slot. If the slot already holds the same index, nothing
        /// happens. Otherwise the old screen is destroyed before the new one is created.
        /// </summary>
        public void CreateScreen(AircraftPhysics aircraft, int indexPrefab, String[] screensPrefabsNames)
        {
            if (indexPrefab < 0)
            {
                DestroyScreen();
                return;
            }
            if (Pivot.childCount > 0)
            {
                if (crtIndexPrefab == indexPrefab)
                    return;
                DestroyScreen();
            }
            crtIndexPrefab = indexPrefab;
            ScreenCockpit.CreateScreen(screensPrefabsNames[indexPrefab], Pivot, aircraft);
        }

        public void DestroyScreen()
        {
            if (Pivot.childCount > 0)
            {
                Transform screenTrans = Pivot.GetChild(0);
                UnityEngine.Object.Destroy(screenTrans.gameObject);
                // Reset so that a later CreateScreen with any index does not match a destroyed
                // screen.
                crtIndexPrefab = -1;
            }
        }
    }


    public enum HUDPivot
    {
        None,
        Captain,
        Copilot,
        OtherInterior,
        Outside,
        Both
    };


    [Serializable]
    public sealed class ScreensPreset
    {
        public HUDPivot PivotType;
        public int[] Indices;
        public bool InUse;
    }


    [Space(5.0f)]
    public Transform CockpitTransform;
    public GameObject VariousButtons;
    [Space(5.0f)]
    public RollPitchHandle RollPitchHandleType;
    public Transform[] Sticks;
    [Space(5.0f)]
    public Transform[] Pedals;
    [Space(5.0f)]
    public Transform[] ThrustLevers;
    public LeverMotion ThrustLeversMotion;
    /// <summary>
    /// When ThrustLeversMotion is LinearZ, these three values are used as local Z positions rather
    /// than angles.
    /// </summary>
    public float ThrustIdleAngleX;
    public float ThrustFullAngleX;
    public float ThrustReverseAngleX;
    [Space(5.0f)]
    public Transform[] EngineButtonLevers;
    public float EngineOffAngleX;
    public float EngineOnAngleX;
    /// <summary>
    /// When set, the engine levers use four positions driven by RPM instead of a plain on/off.
    /// </summary>
    public bool EngineConditionLever;
    [Space(5.0f)]
    public Transform GearLever;
    public float GearDownAngleX;
    public float GearUpAngleX;
    public UISprite GearDownLight;
    public UISprite GearUnlockLight;
    [Space(5.0f)]
    public Transform BrakesLever;
    public float BrakesOffAngle;
    public float BrakesOnAngle;
    public float BrakesAngSpeed;
    [Space(5.0f)]
    public Transform FlapsLever;
    public float FlapsNoneAngleX;
    public float FlapsFullAngleX;
    public bool UseFlapsLeverThurstVectoring;
    [Space(5.0f)]
    public float LeversAngSpeed;
    public float LeversLinearSpeed;

    [Space(5.0f)]
    public HeadsUpDisplay HUD;
    public SlotHUD[] SlotsHUDs;
    public SlotCockpitScreen[] SlotsCockpitScreens;
    public String[] ScreensPrefabsNames;
    public String UIScreenDMGPrefabName;


    private AircraftPhysics aircraft;
    private VTOLPhysics vtol;
    private Transform hudContainer;

    /// <summary>
    /// Gyro-tape settings read from the HUD at init, so they can be restored after the outside
    /// settings have been applied.
    /// </summary>
    private float insideHUDMaxMoveIntervals;
    private int insideHUDValPerInterval;
    private int insideHUDTextMidLineIdx;

    private float defaultPedalsZPos;
    private bool isInside;

    private HUDPivot crtPivotType;
    /// <summary>
    /// True when one lever stands for several engines. The lever then follows aircraft.Throttle
    /// directly and is not eased.
    /// </summary>
    private bool singleThrustLever;

    public float StickMaxAngleX = 12.0f;
    public float StickMaxAngleZ = 12.0f;
    public float StickAngSpeedX = 80.0f;
    public float StickAngSpeedZ = 80.0f;
    public float PedalsMaxDistZ = 0.07f;
    public float PedalsSpeed = 0.05f;
    public Useful.ElemName BrakesAngleType = Useful.ElemName.Y;
    public float HUDsAngSpeed = 90.0f;
    public float OutsideHUDMaxMoveIntervals = 3.0f;
    public int OutsideHUDValPerInterval = 10;
    public int OutsideHUDTextMidLineIdx = 5;

    [Space(5.0f)]
    public String NamePrepPrmsUseScrPresets = "C-400";


    public bool IsInside
    {
        get
        {
            return isInside;
        }
    }

    /// <summary>
    /// Reports the CrtState of whichever slot currently parents the HUD container, or 0 when none
    /// does.
    /// </summary>
    public int HUDCrtState
    {
        get
        {
            if (hudContainer != null)
            {
                foreach (SlotHUD slot in SlotsHUDs)
                {
                    if (hudContainer.parent == slot.Pivot)
                        return slot.CrtState;
                }
            }
            return 0;
        }
    }


    override public void ExplicitInit()
    {
        aircraft = GetComponent<AircraftPhysics>();
        // vtol is cast only in thrust-vectoring mode, and that mode reads vtol in Update.
        if (UseFlapsLeverThurstVectoring)
            vtol = aircraft as VTOLPhysics;
        if (HUD != null)
        {
            hudContainer = HUD.HUDContainer.transform;
            foreach (SlotHUD slot in SlotsHUDs)
                slot.Init();
            insideHUDMaxMoveIntervals = HUD.GyroTapeMaxMoveIntervals;
            insideHUDValPerInterval = HUD.GyroTapeValPerInterval;
            insideHUDTextMidLineIdx = HUD.GyroTapeTextMidLineIdx;
        }
        singleThrustLever = ThrustLevers.Length == 1 && aircraft.Engines.Length > 1;
        // The rest position of the first pedal is used for both pedals.
        defaultPedalsZPos = Pedals[0].localPosition.z;
    }


    private void Update() 
    {
        if (!isInside)
            return;
        // Retrieve some values
        float deltaTime = Time.deltaTime;
        float deltaAngle = LeversAngSpeed * deltaTime;
        float deltaLinear = LeversLinearSpeed * deltaTime;
        // Target stick angles scale raw input by the maximum angle. For example, pitch 0.5 with
        // StickMaxAngleX 12 gives 6 degrees, reached at StickAngSpeedX degrees per second.
        float stickPitch = aircraft.PitchInputRaw * StickMaxAngleX;
        float stickRoll = -aircraft.RollInputRaw * StickMaxAngleZ;
        // Stick / Yoke
        stickPitch = Mathf.MoveTowardsAngle(Sticks[0].localEulerAngles.x, stickPitch, StickAngSpeedX * deltaTime);
        if (RollPitchHandleType == RollPitchHandle.Stick)
        {
            // Stick mode eases from Sticks[0]'s angles and copies the result onto every stick, so
            // all sticks stay in lockstep.
            stickRoll = Mathf.MoveTowardsAngle(Sticks[0].localEulerAngles.z, stickRoll, StickAngSpeedZ * deltaTime);
            foreach (Transform stick in Sticks)
                Useful.ChangeTransformLocalEulers(stick, Useful.ElemName.XZ, stickPitch, stickRoll);
        }
        else
        {
            // Yoke mode treats Sticks as pairs: even entries take pitch and odd entries take roll,
            // so the array length must be even.
            stickRoll = Mathf.MoveTowardsAngle(Sticks[1].localEulerAngles.z, stickRoll, StickAngSpeedZ * deltaTime);
            for (int i = 0; i < Sticks.Length; i += 2)
            {
                Useful.ChangeTransformLocalEulers(Sticks[i], Useful.ElemName.X, stickPitch);
                Useful.ChangeTransformLocalEulers(Sticks[i + 1], Useful.ElemName.Z, stickRoll);
            }
        }
        // Pedals
        float pedalZ = -aircraft.YawInput * PedalsMaxDistZ;
        // The two pedals move in opposite directions. With YawInput 1 and PedalsMaxDistZ 0.07,
        // pedal 0 targets rest-0.07 and pedal 1 targets rest+0.07.
        for (int i = 0; i < 2; i++)
        {
            Useful.ChangeTransformLocalPos(Pedals[i], Useful.ElemName.Z,
                Mathf.MoveTowards(Pedals[i].localPosition.z, defaultPedalsZPos + pedalZ, PedalsSpeed * deltaTime));
            pedalZ = -pedalZ;
        }
        // Thrust levers
        float minThrustRPM = aircraft.EngineIdleRPM;
        float maxThrustRPM = aircraft.EngineFullRPM;
        // With reversers engaged, RPM is normalised against the reverser RPM instead of full RPM.
        float maxReverseThrustRPM = aircraft.Reversers ? aircraft.EngineReverserRPM : maxThrustRPM;
        // Lever, engine-button and engine arrays share one index per engine.
        for (int i = aircraft.Engines.Length - 1; i >= 0; i--)
        {
            AircraftPhysics.EnginePropFan engine = aircraft.Engines[i];
            float RPM = engine.RPM;
            if (!singleThrustLever)
            {
                float throttle;
                if (!engine.IsShutDown)
                {
                    float RPMRatio = Mathf.InverseLerp(minThrustRPM, maxReverseThrustRPM, RPM);
                    if (!aircraft.Reversers)
                        throttle = Mathf.LerpAngle(ThrustIdleAngleX, ThrustFullAngleX, Mathf.Min(RPMRatio, aircraft.Throttle));
                    else
                        throttle = Mathf.LerpAngle(ThrustIdleAngleX, ThrustReverseAngleX, Mathf.Min(RPMRatio, 1.0f - aircraft.Throttle));
                }
                else
                    throttle = ThrustIdleAngleX;
                if (ThrustLeversMotion == LeverMotion.AngularX)
                {
                    Useful.ChangeTransformLocalEulers(ThrustLevers[i], Useful.ElemName.X,
                        Mathf.MoveTowardsAngle(ThrustLevers[i].localEulerAngles.x, throttle, deltaAngle));
                }
                else
                {
                    Useful.ChangeTransformLocalPos(ThrustLevers[i], Useful.ElemName.Z,
                        Mathf.MoveTowards(ThrustLevers[i].localPosition.z, throttle, deltaLinear));
                }
            }
            // Engine button
            float tgtEngButtonAngle = 0.0f;
            if (EngineConditionLever)
            {
                // Four positions spaced by the on-off step. With Off 0 and On 20, the lever sits
                // at 0 when stopped, 20 up to idle RPM, 40 between idle and full, and 60 at full
                // RPM.
                if (RPM <= 0.01f)
                    tgtEngButtonAngle = EngineOffAngleX;
                else if (RPM <= minThrustRPM)
                    tgtEngButtonAngle = EngineOnAngleX;
                else if (RPM < maxThrustRPM)
                    tgtEngButtonAngle = EngineOnAngleX + (EngineOnAngleX - EngineOffAngleX);
                else
                    tgtEngButtonAngle = EngineOnAngleX + 2.0f * (EngineOnAngleX - EngineOffAngleX);
            }
            else
                tgtEngButtonAngle = RPM > 0.0f ? EngineOnAngleX : EngineOffAngleX;
            Useful.ChangeTransformLocalEulers(EngineButtonLevers[i], Useful.ElemName.X,
                Mathf.MoveTowardsAngle(EngineButtonLevers[i].localEulerAngles.x, tgtEngButtonAngle, deltaAngle));
        }
        if (singleThrustLever)
        {
            float throttle;
            if (!aircraft.Reversers)
                throttle = Mathf.LerpAngle(ThrustIdleAngleX, ThrustFullAngleX, aircraft.Throttle);
            else
                throttle = Mathf.LerpAngle(ThrustIdleAngleX, ThrustReverseAngleX, 1.0f - aircraft.Throttle);
            if (ThrustLeversMotion == LeverMotion.AngularX)
                Useful.ChangeTransformLocalEulers(ThrustLevers[0], Useful.ElemName.X, throttle);
            else
                Useful.ChangeTransformLocalPos(ThrustLevers[0], Useful.ElemName.Z, throttle);
        }
        // Gear
        int gearState = aircraft.GearStateByAnimation;
        // Gear state 1 lights the down light, and any negative state lights the unlock light.
        GearDownLight.enabled = gearState == 1;
        GearUnlockLight.enabled = gearState < 0;
        Useful.ChangeTransformLocalEulers(GearLever, Useful.ElemName.X,
            Mathf.MoveTowardsAngle(GearLever.localEulerAngles.x, IsGearLeverDown(gearState) ? GearDownAngleX : GearUpAngleX, deltaAngle));
        // Brakes
        float crtBrakesAngle = BrakesAngleType == Useful.ElemName.Y ? BrakesLever.localEulerAngles.y : BrakesLever.localEulerAngles.x;
        float brakes;
        // Parking brakes above 1 pin the lever fully on. Otherwise manual input reaches at most
        // 0.75, and autobrakes keep it at least 0.5; for example, input 0.4 with autobrakes gives
        // max(0.5, 0.3) = 0.5.
        if (aircraft.ParkingBrakes > 1)
            brakes = 1.0f;
        else
        {
            if (aircraft.AutoBrakes)
                brakes = Mathf.Max(0.5f, 0.75f * aircraft.BrakesInput);
            else
                brakes = 0.75f * aircraft.BrakesInput;
        }
        // The lever turns about Y when BrakesAngleType is Y and about X for any other value.
        Useful.ChangeTransformLocalEulers(BrakesLever, BrakesAngleType,
            Mathf.MoveTowardsAngle(crtBrakesAngle, Mathf.LerpAngle(BrakesOffAngle, BrakesOnAngle, brakes), BrakesAngSpeed * deltaTime));
        // Flaps or Thrust Vector
        if (FlapsLever != null)
        {
            float crtFlapsAngle = FlapsLever.localEulerAngles.x;
            if (!UseFlapsLeverThurstVectoring)
            {
                Useful.ChangeTransformLocalEulers(FlapsLever, Useful.ElemName.X,
                    Mathf.MoveTowardsAngle(crtFlapsAngle, Mathf.LerpAngle(FlapsNoneAngleX, FlapsFullAngleX, aircraft.FlapsPosition), deltaAngle));
            }
            else
            {
                // In thrust-vectoring mode, the lever follows the VTOL's normalised target thrust
                // angle instead of the flaps position.
                Useful.ChangeTransformLocalEulers(FlapsLever, Useful.ElemName.X,
                    Mathf.MoveTowardsAngle(crtFlapsAngle, Mathf.LerpAngle(FlapsNoneAngleX, FlapsFullAngleX, vtol.NormalizedTgtThrustAng), deltaAngle));
            }
        }
        // HUD
        float HUDAngDelta = HUDsAngSpeed * deltaTime;
        // Every slot keeps animating, but the HUD is shown again only when the slot that hosts it
        // finishes deploying. Because Update returns early outside, HUD transitions pause in
        // outside view.
        foreach (SlotHUD slot in SlotsHUDs)
        {
            if (slot.UpdateDeployRetract(HUDAngDelta) && hudContainer.parent == slot.Pivot)
                HUD.HUDContainer.SetActive(true);
        }
    }


    /// <summary>
    /// Presets exist only for interior pivots with HUD. For None, Outside and OtherInterior, or
    /// when no prep parameters match the name, every screen slot is cleared. preset.Indices must
    /// have at least as many entries as there are slots. next is passed to the preset lookup.
    /// </summary>
    public void UseScreensPreset(bool next = false)
    {
        ScreensPreset preset = null;
        if (crtPivotType != HUDPivot.None && crtPivotType != Cockpit.HUDPivot.Outside)
        {
            MissionsManager.VehiclePrepPrms playerPrep = Useful.UseMissionsMng.FindVehiclePrep(NamePrepPrmsUseScrPresets);
            if (playerPrep != null)
                preset = playerPrep.GetCockpitScreenPreset(crtPivotType, next);
        }
        if (preset != null)
        {
            for (int i = 0; i < SlotsCockpitScreens.Length; i++)
                SlotsCockpitScreens[i].CreateScreen(aircraft, preset.Indices[i], ScreensPrefabsNames);
        }
        else
        {
            foreach (SlotCockpitScreen slot in SlotsCockpitScreens)
                slot.DestroyScreen();
        }
    }

    /// <summary>
    /// Reports 0 and 0 whenever UseScreensPreset would find no preset source.
    /// </summary>
    public void GetUsedScreensPreset(out int crt, out int total)
    {
        if (crtPivotType != HUDPivot.None && crtPivotType != Cockpit.HUDPivot.Outside)
        {
            MissionsManager.VehiclePrepPrms playerPrep = Useful.UseMissionsMng.FindVehiclePrep(NamePrepPrmsUseScrPresets);
            if (playerPrep != null)
            {
                playerPrep.GetUsedCockpitScreenPreset(crtPivotType, out crt, out total);
                return;
            }
        }
        crt = total = 0;
    }


    public void SwitchHUDAndScreens(HUDPivot pivotType)
    {
        crtPivotType = pivotType;
        if (HUD != null)
        {
            // With no pilot HUD pivot, the HUD is hidden and its container is parked under
            // CockpitTransform, so the HUD slots no longer match it.
            if (pivotType == HUDPivot.None || pivotType == HUDPivot.OtherInterior)
            {
                HUD.HUDContainer.SetActive(false);
                if (hudContainer != null)
                    hudContainer.parent = CockpitTransform;
            }
            else
            {
                // Outside view uses its own gyro-tape spacing and passes 2 as the last parameter,
                // while interior pivots restore the values cached at init and pass 1.
                if (pivotType == HUDPivot.Outside)
                    HUD.SetGyroParams(OutsideHUDMaxMoveIntervals, OutsideHUDValPerInterval, OutsideHUDTextMidLineIdx, 2.0f);
                else
                    HUD.SetGyroParams(insideHUDMaxMoveIntervals, insideHUDValPerInterval, insideHUDTextMidLineIdx, 1.0f);
                foreach (SlotHUD slot in SlotsHUDs)
                {
                    // The first slot with a matching pivot takes the container, reset to its local
                    // origin. The HUD shows only if that slot is deployed. With no matching slot,
                    // the container stays where it was.
                    if (slot.TypePivot == pivotType)
                    {
                        hudContainer.parent = slot.Pivot;
                        hudContainer.localPosition = Vector3.zero;
                        hudContainer.localEulerAngles = Vector3.zero;
                        HUD.HUDContainer.SetActive(slot.IsDeployed);
                        break;
                    }
                }
            }
        }
        // Screens are refreshed on every pivot change using the current preset (next is false).
        UseScreensPreset();
    }


    /// <summary>
    /// Gates Update and, when entering, snaps levers that Update did not track while outside.
    /// </summary>
    public void PrepareForInsideView(bool inside)
    {
        isInside = inside;
        if (inside)
        {
            // Set levers according to props state, in case prop was shut down
            for (int i = aircraft.Engines.Length - 1; i >= 0; i--)
            {
                AircraftPhysics.EnginePropFan engine = aircraft.Engines[i];
                // Levers of shut-down engines snap to idle. Running engines keep their lever pose
                // and are eased by Update.
                if (engine.IsShutDown && !singleThrustLever)
                {
                    if (ThrustLeversMotion == LeverMotion.AngularX)
                        Useful.ChangeTransformLocalEulers(ThrustLevers[i], Useful.ElemName.X, ThrustIdleAngleX);
                    else
                        Useful.ChangeTransformLocalPos(ThrustLevers[i], Useful.ElemName.Z, ThrustIdleAngleX);
                }
                // Engine buttons snap to the binary on/off pose here, even with a condition lever;
                // Update then eases them to the RPM-based position.
                Useful.ChangeTransformLocalEulers(EngineButtonLevers[i], Useful.ElemName.X,
                    engine.RPM > 0.0f ? EngineOnAngleX : EngineOffAngleX);
            }
            // Set gear according to current state, since it can be set remotely
            int gearState = aircraft.GearStateByAnimation;
            Useful.ChangeTransformLocalEulers(GearLever, Useful.ElemName.X, IsGearLeverDown(gearState) ? GearDownAngleX : GearUpAngleX);
        }
        VariousButtons.SetActive(inside);
    }


    /// <summary>
    /// The lever shows down for gear states 1 and -2 and up for every other state.
    /// </summary>
    private bool IsGearLeverDown(int gearState)
    {
        return gearState == 1 || gearState == -2;
    }


    /// <summary>
    /// Forwards damage data to the ScreenDMG inside each screen slot, skipping slots that have
    /// none.
    /// </summary>
    private void OnViewDamageEffect(Damageable.DamageData dmgData)
    {
        foreach (SlotCockpitScreen slot in SlotsCockpitScreens)
        {
            ScreenDMG screenDMG = slot.Pivot.GetComponentInChildren<ScreenDMG>();
            if (screenDMG != null)
                screenDMG.SetViewOfDamage(dmgData);
        }
    }


    /// <summary>
    /// Toggles only the slot that hosts the HUD container and hides the HUD at once. After a
    /// deploy, Update shows it again when UpdateDeployRetract returns true. The click sound plays
    /// whether or not a slot matched.
    /// </summary>
    private void OnToggleHUD()
    {
        foreach (SlotHUD slot in SlotsHUDs)
        {
            if (hudContainer.parent == slot.Pivot)
            {
                slot.Toggle();
                HUD.HUDContainer.SetActive(false);
                break;
            }
        }
        Useful.PlayClickButtonSound();
    }
}
