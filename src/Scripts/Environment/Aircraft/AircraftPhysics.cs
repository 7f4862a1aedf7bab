using UnityEngine;
using System;

/// <summary>
/// Physics of a propeller aircraft: engines, flaps, gear, brakes, flight.
/// Thrust, lift and drag act on the body; the controls turn it, and with the stick released the flight computer
/// levels the wings and holds the height; on the ground the wheels roll, steer and brake.
/// </summary>
public class AircraftPhysics : PhysSystem, IDamageReceiver
{
    public const string GearClipName = "Gear";     // clip of the aircraft's Animation: gear down at 0, up at its end
    public const float AirDensity = 1.225f;         // kg/m3
    protected const float IdleThrust = 0.05f;       // share of the full thrust at idle RPM
    const float ThrustSpeedFactor = 1.6f;           // the propellers' thrust is gone at this multiple of the max speed
    const float MaxHoverTilt = 0.2f;                // rad, attitude given by the full stick while hovering
    const float MinVectorSpeed = 10f;               // m/s
    const float CheckDistInterval = 0.5f;           // s
    const float GroundLawTime = 1f;                 // s after the wheels last touched, not to fly off a bounce
    const float GroundYawShare = 0.05f;             // of the sideslip's turn on the wheels: the tyres hold the track
    const float MaxCheckedDist = 1600f;             // m


    [Serializable]
    public class EnginePropFan
    {
        public Transform Trans;

        private float rpm;
        private bool shutDown;
        private float bladesAngle;

        public float RPM
        {
            get { return rpm; }
        }

        public bool IsStopped
        {
            get { return rpm <= 0f; }
        }

        public bool IsShutDown
        {
            get { return shutDown; }
        }

        public bool IsShuttingDown
        {
            get { return shutDown && rpm > 0f; }
        }

        public float BladesAngle
        {
            get { return bladesAngle; }
        }

        // 0..1 from the RPM between idle and full
        public float GetThrottle(float idleRPM, float fullRPM)
        {
            return Mathf.InverseLerp(idleRPM, fullRPM, RPM);
        }

        public bool IsStarting(float idleRPM)
        {
            return !shutDown && rpm > 0f && rpm < idleRPM;
        }

        public void ChangeBladesAngle(float angle, float blend)
        {
            bladesAngle = Mathf.Lerp(bladesAngle, angle, blend);
        }

        public void StartOrShutDown(bool start)
        {
            shutDown = !start;
        }

        public void SetRPM(float value)
        {
            rpm = value;
            shutDown = value <= 0f;
        }

        // Starting: up to idle at startRate; running: towards tgtRPM; shut down: back to 0.
        public void Spool(float tgtRPM, float idleRPM, float startRate, float spoolRate, float dt)
        {
            if (shutDown)
                rpm = Mathf.MoveTowards(rpm, 0f, spoolRate * dt);
            else if (rpm < idleRPM)
                rpm = Mathf.MoveTowards(rpm, idleRPM, startRate * dt);
            else
                rpm = Mathf.MoveTowards(rpm, tgtRPM, spoolRate * dt);
        }
    }


    [Space(8)]
    public EnginePropFan[] Engines;
    public float EngineIdleRPM;
    public float EngineFullRPM;
    public float EngineReverserRPM;
    public float EngineStartRate = 70f;     // RPM/s while starting
    public float EngineSpoolRate = 150f;    // RPM/s when running or shutting down
    public float EngineMaxThrust;           // N, each engine at full RPM, standing
    public bool  PropsInterlinked;
    public float BladeAngleReverse;         // degrees
    public float BladesRate = 3f;           // share of the way to the blades' target per second

    [Space(8)]
    public float WingArea;                  // m2
    public float WingSpan;                  // m
    public float LiftCoef0;                 // lift coefficient at zero angle of attack
    public float LiftSlope;                 // per radian
    public float LiftCoefMax;
    public float DragCoef0;
    public float InducedDrag;               // drag coefficient per squared lift coefficient
    public float SideForceCoef = 0.5f;      // per radian of sideslip

    [Space(8)]
    public float[] FlapsDetents = { 0f };   // positions 0..1
    public float FlapsMaxAngle;             // degrees
    public float FlapsLift;                 // lift coefficient added by full flaps
    public float FlapsDrag;
    public float FlapsRate = 0.25f;         // per second
    public float GearDrag;

    [Space(8)]
    public float ControlSpeed = 40f;        // m/s of air speed giving the controls their full effect
    public float ControlResponse = 4f;      // 1/s
    public float MaxPitchRate = 0.3f;       // rad/s
    public float MaxRollRate = 0.8f;
    public float MaxYawRate = 0.2f;
    public float AlphaGain = 3f;            // 1/s: the nose follows the angle of attack the height needs
    public float VSpeedGain = 0.5f;         // 1/s: the vertical speed brought back to zero
    public float LandingSinkRate = 1.5f;    // m/s, vertical speed kept instead with the gear down and the throttle idle
    public float RollLevelGain = 1f;        // 1/s
    public float YawStability = 2f;         // 1/s per radian of sideslip

    [Space(8)]
    public WheelCollider[] Wheels;          // nose wheels ahead of the centre of mass steer, the others brake
    public float NoseSteerMaxAngle = 40f;
    public float NoseSteerSpeed = 30f;      // m/s, no nose wheel steering above
    public float MaxDeceleration = 3f;      // m/s2 with full brakes
    public float RollingResistance = 0.015f;    // share of the weight
    public float AutoBrakesInput = 0.5f;

    [Space(8)]
    public float MaxSpeedKmph;
    public Vector3 SizeAircraft;
    public float PitchAngleInFlightOffset;  // degrees


    private Animation ownAnimation;
    private AnimationState gearState;
    private float[] malfunctions;
    private int flapsIdx;
    private float flapsPos;
    private float alpha, beta;
    private float brakeTorqueFull, rollTorque;
    private float checkDistTimer;
    private float groundLawTimer;
    private float lastCheckedDist = MaxCheckedDist;

    protected Vector3 liftForce, thrustForce;


    #region Properties of PhysSystem
    public override PhysTypeSystem TypeSystem
    {
        get { return PhysTypeSystem.Aircraft; }
    }

    public override Vector3 Dimensions
    {
        get { return SizeAircraft; }
    }
    #endregion

    public Vector3 WindForce { get; set; }      // m/s of the air

    /// <summary>
    /// Sets all engines running at that RPM, or stopped at 0 (then held by the parking brakes).
    /// </summary>
    public virtual float EnginesInitialRPM
    {
        set
        {
            foreach (EnginePropFan engine in Engines)
                engine.SetRPM(value);
            ParkingBrakes = value > 0f ? 0 : 2;
        }
    }

    public bool EnginesAllStopped
    {
        get { return Array.TrueForAll(Engines, e => e.IsStopped); }
    }

    public float Throttle { get; protected set; }           // lever 0..1; with reversers, 1 - reverse power

    public bool Reversers { get; private set; }

    public float PitchInputRaw { get; private set; }        // -1..1, positive pushes the nose down

    public float RollInputRaw { get; private set; }         // positive rolls right

    public float YawInput { get; private set; }             // positive yaws right

    public float BrakesInput { get; private set; }

    public bool AutoBrakes { get; private set; }

    public int ParkingBrakes { get; private set; }          // 2 set, 0 released

    public float FlapsPosition      // 0..1
    {
        get { return flapsPos; }
    }

    public int FlapsIndex
    {
        get { return flapsIdx; }
    }

    public int IdxFlapsFull
    {
        get { return FlapsDetents.Length - 1; }
    }

    /// <summary>
    /// 1 down and locked, 0 up, negative in transit (-1 going up, -2 going down).
    /// </summary>
    public int GearStateByAnimation
    {
        get
        {
            if (ownAnimation.IsPlaying(GearClipName))
                return gearState.speed > 0f ? -1 : -2;
            return gearState.time >= gearState.length ? 0 : 1;
        }
    }

    public bool IsGrounded
    {
        get { return Array.Exists(Wheels, w => w.enabled && w.isGrounded); }
    }

    public float PitchAngle         // radians, positive nose down
    {
        get { return Useful.ClampAngle180(transform.eulerAngles.x) * Useful.ConvDegToRad; }
    }

    public float RollAngle          // radians, positive left wing down
    {
        get { return Useful.ClampAngle180(transform.eulerAngles.z) * Useful.ConvDegToRad; }
    }

    public float PitchElevation     // radians, elevation of the flight path, positive descending
    {
        get
        {
            Vector3 velo = Velocity;
            return Mathf.Atan2(-velo.y, new Vector2(velo.x, velo.z).magnitude);
        }
    }

    public Vector3 VeloNorm
    {
        get { return Velocity.normalized; }
    }

    public Vector3 FlatForward
    {
        get { return new Vector3(transform.forward.x, 0, transform.forward.z).normalized; }
    }

    public Vector3 FlatRight
    {
        get { return new Vector3(transform.right.x, 0, transform.right.z).normalized; }
    }

    public bool MightBeLanding
    {
        get { return !IsGrounded && GearStateByAnimation == 1 && Velocity.y < 0f; }
    }

    public bool IsVectorVisible
    {
        get { return ForwardSpeed > MinVectorSpeed; }
    }

    public float LastCheckedDist    // distance to the ground ahead along the flight path
    {
        get { return lastCheckedDist; }
    }

    // Share of the whole lift the wing gives (the tilt-wing's lifts less when tilted).
    protected virtual float WingLiftFactor
    {
        get { return 1f; }
    }

    // 0 in wing-borne flight .. 1 when the thrust holds the aircraft up.
    protected virtual float HoverWeight
    {
        get { return 0f; }
    }


    public override void ExplicitInit()
    {
        if (initialized)
            return;

        ownRigid = GetComponent<Rigidbody>();
        ownAnimation = GetComponent<Animation>();
        gearState = ownAnimation[GearClipName];
        malfunctions = new float[(int)Damageable.DamageType.Num];
        foreach (EnginePropFan engine in Engines)
            engine.SetRPM(EngineIdleRPM);

        int numBraked = Array.FindAll(Wheels, w => !IsNoseWheel(w)).Length;
        float radius = Wheels[0].radius;
        brakeTorqueFull = ownRigid.mass * MaxDeceleration * radius / numBraked;
        rollTorque = ownRigid.mass * Useful.Gravity * RollingResistance * radius / Wheels.Length;
        initialized = true;
    }

    void Awake()
    {
        ExplicitInit();
    }

    void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;
        FwdAndBackSpeed = transform.InverseTransformDirection(ownRigid.velocity).z;
        ForwardSpeed = Mathf.Max(0f, FwdAndBackSpeed);

        UpdateSystems(dt);
        ApplyThrust();
        ApplyAerodynamics();
        groundLawTimer = IsGrounded ? GroundLawTime : groundLawTimer - dt;
        ApplyControls();
        UpdateWheels();

        checkDistTimer -= dt;
        if (checkDistTimer <= 0f)
        {
            checkDistTimer = CheckDistInterval;
            RaycastHit hit;
            lastCheckedDist = Physics.Raycast(Position, VeloNorm, out hit, MaxCheckedDist, Useful.MaskEnviro) ? hit.distance : MaxCheckedDist;
        }
    }

    /// <summary>
    /// The pilot's (or the autopilot's) controls, applied at the next physics steps.
    /// </summary>
    public void ReceiveInputs(float pitch, float roll, float yaw, float throttle, float brakes)
    {
        PitchInputRaw = Mathf.Clamp(pitch, -1f, 1f);
        RollInputRaw = Mathf.Clamp(roll, -1f, 1f);
        YawInput = Mathf.Clamp(yaw, -1f, 1f);
        Throttle = Mathf.Clamp01(throttle);
        BrakesInput = Mathf.Clamp01(brakes);
    }


    #region Flight
    // Engines spooling after the throttle, blades, flaps.
    protected virtual void UpdateSystems(float dt)
    {
        float tgtRPM = EngineTargetRPM();
        foreach (EnginePropFan engine in Engines)
        {
            engine.Spool(tgtRPM, EngineIdleRPM, EngineStartRate, EngineSpoolRate, dt);
            if (!engine.IsShutDown)
                engine.ChangeBladesAngle(Reversers ? BladeAngleReverse : 0f, Mathf.Min(1f, BladesRate * dt));
        }
        flapsPos = Mathf.MoveTowards(flapsPos, FlapsDetents[flapsIdx], FlapsRate * dt);
    }

    protected virtual float EngineTargetRPM()
    {
        if (Reversers)
            return Mathf.Lerp(EngineIdleRPM, EngineReverserRPM, 1f - Throttle);
        return Mathf.Lerp(EngineIdleRPM, EngineFullRPM, Throttle);
    }

    // The RPM giving that share of the full thrust.
    protected float RPMForThrust(float share)
    {
        return Mathf.Lerp(EngineIdleRPM, EngineFullRPM, Mathf.InverseLerp(IdleThrust, 1f, share));
    }

    private float ThrustShare(float rpm)
    {
        if (rpm < EngineIdleRPM)
            return IdleThrust * rpm / EngineIdleRPM;
        return Mathf.Lerp(IdleThrust, 1f, Mathf.InverseLerp(EngineIdleRPM, EngineFullRPM, rpm));
    }

    private float PropSpeedLimit
    {
        get { return MaxSpeedKmph * Useful.ConvKmHToMS * ThrustSpeedFactor; }
    }

    // Each engine pushes along its Trans; reversed blades pull back.
    private void ApplyThrust()
    {
        Vector3 air = ownRigid.velocity - WindForce;
        thrustForce = Vector3.zero;
        foreach (EnginePropFan engine in Engines)
        {
            Vector3 dir = engine.Trans.forward;
            float share = ThrustShare(engine.RPM) * (1f - 2f * engine.BladesAngle / BladeAngleReverse);
            if (share > 0f)
                share *= Mathf.Max(0f, 1f - Vector3.Dot(air, dir) / PropSpeedLimit);
            Vector3 force = dir * (share * EngineMaxThrust);
            ownRigid.AddForceAtPosition(force, engine.Trans.position);
            thrustForce += force;
        }
    }

    // Lift across the air flow (half on each wing), drag along it, side force against the sideslip.
    private void ApplyAerodynamics()
    {
        Vector3 air = ownRigid.velocity - WindForce;
        Vector3 local = transform.InverseTransformDirection(air);
        liftForce = Vector3.zero;
        alpha = beta = 0f;
        if (local.z < 1f)
            return;

        alpha = Mathf.Atan2(-local.y, local.z);
        beta = Mathf.Atan2(local.x, local.z);
        float speed = air.magnitude;
        Vector3 airDir = air / speed;
        float qS = 0.5f * AirDensity * speed * speed * WingArea;
        float cl = (Mathf.Clamp(LiftCoef0 + LiftSlope * alpha, -LiftCoefMax, LiftCoefMax) + FlapsLift * flapsPos) * WingLiftFactor;
        float gearOut = 1f - gearState.time / gearState.length;
        float cd = DragCoef0 + InducedDrag * cl * cl + FlapsDrag * flapsPos + GearDrag * gearOut + AdditionalDragFactor;

        Vector3 halfLift = Vector3.Cross(airDir, transform.right).normalized * (0.5f * qS * cl);
        Vector3 center = transform.TransformPoint(ownRigid.centerOfMass);
        Vector3 halfWing = transform.right * (0.25f * WingSpan);
        if (IsHealthy(Damageable.DamageType.LeftWing))
        {
            ownRigid.AddForceAtPosition(halfLift, center - halfWing);
            liftForce += halfLift;
        }
        if (IsHealthy(Damageable.DamageType.RightWing))
        {
            ownRigid.AddForceAtPosition(halfLift, center + halfWing);
            liftForce += halfLift;
        }
        ownRigid.AddForce(-airDir * (qS * cd) - transform.right * (qS * SideForceCoef * beta));
    }

    // Wanted turn rates (pitch, yaw, roll about the own axes) reached as fast as the air speed (or the hovering
    // thrust) allows: stick and pedals, wings levelled, nose into the wind (slowly on the wheels), and the angle of
    // attack that holds the height (or lets it sink slowly to land).
    private void ApplyControls()
    {
        float speed = (ownRigid.velocity - WindForce).magnitude;
        float effect = Mathf.Clamp01(speed / ControlSpeed);
        float hover = HoverWeight * (1f - effect);

        float pitchRate = PitchInputRaw * MaxPitchRate;
        if (groundLawTimer > 0f)
            pitchRate += AlphaGain * alpha;     // on the ground: the nose back down, unless the stick holds it up
        else
        {
            float qS = Mathf.Max(0.5f * AirDensity * speed * speed * WingArea * WingLiftFactor, 1f);
            float vSpeed = GearStateByAnimation == 1 && Throttle <= 0f ? -LandingSinkRate : 0f;
            float liftNeeded = ownRigid.mass * (Useful.Gravity + VSpeedGain * (vSpeed - ownRigid.velocity.y)) - thrustForce.y;
            float clNeeded = liftNeeded / (qS * Mathf.Max(Mathf.Cos(RollAngle), 0.5f));
            float stallAlpha = (LiftCoefMax - LiftCoef0) / LiftSlope;
            float alphaTgt = Mathf.Clamp((clNeeded - LiftCoef0 - FlapsLift * flapsPos) / LiftSlope, -stallAlpha, stallAlpha);
            pitchRate += AlphaGain * (alpha - alphaTgt);
        }
        pitchRate = Mathf.Lerp(pitchRate, RollLevelGain * (PitchInputRaw * MaxHoverTilt - PitchAngle), hover);
        float rollRate = -RollInputRaw * MaxRollRate - RollLevelGain * RollAngle;
        float yawRate = YawInput * MaxYawRate + YawStability * beta * (groundLawTimer > 0f ? GroundYawShare : 1f);

        Vector3 angVelo = transform.InverseTransformDirection(ownRigid.angularVelocity);
        float authority = Mathf.Max(effect, hover) * (IsHealthy(Damageable.DamageType.Tail) ? 1f : 0.3f);
        Vector3 accel = (new Vector3(pitchRate, yawRate, rollRate) - angVelo) * (ControlResponse * authority);
        ownRigid.AddTorque(transform.TransformDirection(accel), ForceMode.Acceleration);
    }

    // Wheels out with the gear (unless broken), nose wheels steered by the pedals, the others braked.
    private void UpdateWheels()
    {
        bool gearOut = GearStateByAnimation != 0;
        float brakes = ParkingBrakes > 1 ? 1f : BrakesInput;
        if (AutoBrakes && Throttle <= 0f)
            brakes = Mathf.Max(brakes, AutoBrakesInput);
        float steer = YawInput * NoseSteerMaxAngle * Mathf.InverseLerp(NoseSteerSpeed, 0f, ForwardSpeed);

        foreach (WheelCollider wheel in Wheels)
        {
            bool nose = IsNoseWheel(wheel);
            wheel.enabled = gearOut && IsHealthy(GearOf(wheel));
            wheel.steerAngle = nose ? steer : 0f;
            wheel.brakeTorque = rollTorque + (nose ? 0f : brakes * brakeTorqueFull);
        }
    }

    private bool IsNoseWheel(WheelCollider wheel)
    {
        return transform.InverseTransformPoint(wheel.transform.position).z > 0f;
    }

    private Damageable.DamageType GearOf(WheelCollider wheel)
    {
        Vector3 local = transform.InverseTransformPoint(wheel.transform.position);
        if (local.z > 0f)
            return Damageable.DamageType.NoseGear;
        return local.x < 0f ? Damageable.DamageType.LeftGear : Damageable.DamageType.RightGear;
    }
    #endregion


    #region Systems
    /// <summary>
    /// Negative when the part (type + index) is broken.
    /// </summary>
    public float GetMalfunction(Damageable.DamageType type, int index)
    {
        return malfunctions[(int)type + index];
    }

    private bool IsHealthy(Damageable.DamageType type)
    {
        return malfunctions[(int)type] >= 0f;
    }

    /// <summary>
    /// Damage event of the own Damageable: the parts it names are broken; broken engines shut down.
    /// </summary>
    public void OnApplyDamageEffect(Damageable.DamageData dmgData)
    {
        Damageable.DamageType type = dmgData.DamageType;
        int first = (int)type, last = (int)type;
        if (type == Damageable.DamageType.Full)
        {
            first = 0;
            last = malfunctions.Length - 1;
        }
        else if (type == Damageable.DamageType.AllEngines)
        {
            first = (int)Damageable.DamageType.Engine1;
            last = first + Engines.Length - 1;
        }
        else if (type == Damageable.DamageType.AllLandingGear)
        {
            first = (int)Damageable.DamageType.NoseGear;
            last = (int)Damageable.DamageType.RightGear;
        }
        else if (type < Damageable.DamageType.LeftWing)
            return;     // none, partial or off the runway: no part broken

        for (int i = first; i <= last; i++)
            malfunctions[i] = -1f;
        for (int i = 0; i < Engines.Length; i++)
        {
            if (GetMalfunction(Damageable.DamageType.Engine1, i) < 0f)
                Engines[i].StartOrShutDown(false);
        }
    }

    public bool ToggleEngineState(int engineIdx)
    {
        EnginePropFan engine = Engines[engineIdx];
        if (engine.IsShutDown && GetMalfunction(Damageable.DamageType.Engine1, engineIdx) < 0f)
            return false;
        engine.StartOrShutDown(engine.IsShutDown);
        return true;
    }

    public void ChangeFlapsState(float normalized, bool byUser)
    {
        flapsIdx = Mathf.RoundToInt(Mathf.Clamp01(normalized) * IdxFlapsFull);
    }

    // One detent down (extend) or up.
    public virtual void ChangeFlapsState(bool extend, bool byUser)
    {
        flapsIdx = Mathf.Clamp(flapsIdx + (extend ? 1 : -1), 0, IdxFlapsFull);
    }

    // Not on the ground (nor just after a bounce); reverses the gear's way when in transit.
    public bool ToggleGear()
    {
        if (groundLawTimer > 0f)
            return false;
        int gear = GearStateByAnimation;
        gearState.speed = gear == 1 || gear == -2 ? 1f : -1f;
        ownAnimation.Play(GearClipName);
        return true;
    }

    public bool ToggleReversers()
    {
        if (groundLawTimer <= 0f)
            return false;
        Reversers = !Reversers;
        return true;
    }

    public bool ToggleAutoBrakes()
    {
        AutoBrakes = !AutoBrakes;
        return true;
    }

    public bool ToggleParkingBrakes()
    {
        ParkingBrakes = ParkingBrakes > 1 ? 0 : 2;
        return true;
    }

    /// <summary>
    /// Puts the aircraft in flight at that speed along its nose, gear up, engines running;
    /// controlThrottle -1 lets it choose the throttle of level flight. Returns the throttle to use.
    /// </summary>
    public float SetInFlight(float initialForwardSpeedKmph, float controlThrottle)
    {
        float speed = initialForwardSpeedKmph * Useful.ConvKmHToMS;
        ownRigid.velocity = transform.forward * speed;
        ownRigid.angularVelocity = Vector3.zero;
        gearState.speed = 1f;
        gearState.time = gearState.length;
        foreach (WheelCollider wheel in Wheels)
            wheel.enabled = false;
        Reversers = false;

        if (controlThrottle < 0f)
        {
            // the thrust that balances the drag of level flight
            float qS = 0.5f * AirDensity * speed * speed * WingArea;
            float cl = ownRigid.mass * Useful.Gravity / qS;
            float drag = qS * (DragCoef0 + InducedDrag * cl * cl + FlapsDrag * flapsPos);
            float thrust = Engines.Length * EngineMaxThrust * Mathf.Max(0.1f, 1f - speed / PropSpeedLimit);
            controlThrottle = Mathf.InverseLerp(IdleThrust, 1f, drag / thrust);
        }
        Throttle = Mathf.Clamp01(controlThrottle);
        EnginesInitialRPM = Mathf.Lerp(EngineIdleRPM, EngineFullRPM, Throttle);
        return Throttle;
    }

    public void DisableProxyColliders()
    {
        if (ProxyColl != null)
        {
            foreach (Collider coll in ProxyColl.GetComponentsInChildren<Collider>(true))
                coll.enabled = false;
        }
    }
    #endregion
}
