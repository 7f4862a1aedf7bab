using UnityEngine;

/// <summary>
/// Simple physics for any vehicle.
/// More or less including custom made arcade type vehicles.
/// </summary>
public class VehiclePhysics : PhysSystem {
    /// <summary>
    /// DEFECTIVE is permanent: the CrtEngineState setter ignores every change once this state is
    /// reached.
    /// </summary>
    public enum EngineState {
        OFF            = 0,
        ON             = 1,
        DEFECTIVE     = 100
    }

    /// <summary>
    /// A wheel without a WCollider only has a model. Awake gives it the next real wheel's collider
    /// and a LerpBetween, so its spin and height are blended between its neighbouring real wheels.
    /// </summary>
    [System.Serializable]
    public sealed class WheelParams {
        public Transform  Model;
        
        public WheelCollider  WCollider;
        public bool           Steerable;
        public bool           Motor;

        [HideInInspector]
        public float  RotAngle;
        /// <summary>
        /// Zero marks a real wheel that drives its own collider. Above zero, the value is the blend
        /// fraction from the previous real wheel to the next one.
        /// </summary>
        [HideInInspector]
        public float  LerpBetween;
    }


    [Space(8)]
    public WheelParams[] Wheels;
    /// <summary>
    /// Local Z of the axle that never steers. The wheel base and every steer angle are measured
    /// from here.
    /// </summary>
    public float  FixedAxleLocalZ;
    public bool   LimitSteerAngleWithSpeed;

    [Space(4)]
    public float  MaxSpeed = 120;       // km/h
    public float  MaxAcceleration = 7;  // m/s2
    public float  MaxDeceleration = 10; // m/s2
    public float  ThrottleChangeRate = 0.7f;
    [Range(0.01f, 0.25f)]
    public float  WheelsDampRotation = 0.1f;

    [Range(30, 50)]
    public float  MaxSteerAngle = 45;    // degrees
    public float  ChangeSteerAngleRate = 120;
    public float  LimitCentrifugalAcceleration = 6; // m/s2, to control the steer angle with speed

    /// <summary>
    /// These three are entered in km/h. ExplicitInit converts them to m/s in place, so its
    /// initialized guard must keep that from happening twice.
    /// </summary>
    [Space(8)]
    public float  AutoSpeedMin = 5;
    public float  AutoSpeedMax = 200;
    public float  TerminalVelocity = 700;

    [Space(8)]
    public Vector3  SizeVehicle;
    public float    SizeOffsetZ;    // usefull for using a proxy box collider which is not centered w.r.t. the vehicle
    public float    GroundClearance;

    public Transform  CenterOfMass;
    public Vector3    InertiaTensor;

    [Space(8)]
    public AudioClip  EngineClip;
    [Range(0, 1)]
    public float  EngineMinVolume = 0.1f;
    [Range(0, 1)]
    public float  EngineMaxVolume = 0.5f;
    [Range(0.1f, 1)]
    public float  EngineMinPitch = 0.4f;
    [Range(0.5f, 1.5f)]
    public float  EngineMaxPitch = 0.9f;

    [Space(8)]
    public float  DebugSpeed;
    public float  DebugAcceleration;
    public float  DebugOther;

    private float  motorTorquePerWheel;
    private float  brakingTorquePerWheel;
    private float  crtSteerAngle;
    private EngineState  crtEngineState;
    private float  wheelBase;
    private float  wheelBaseInv;
    private float  highSpeedSqMS;
    /// <summary>
    /// Squared m/s at 85% and 115% of MaxSpeed. For example, 120 km/h gives 33.33 m/s, so these are
    /// 28.33² ≈ 802.8 and 38.33² ≈ 1469.
    /// </summary>
    private float  maxSpeedSqMS;
    private int    halfNumWheels;
    /// <summary>
    /// Zero means auto brakes are off. Positive means accelerating toward the desired speed and
    /// negative means slowing down to it. A magnitude of 2 means the brakes are being forced.
    /// </summary>
    private int    wantedSpeedRateSign;


    private ProxyColliders  proxyParent;
    private Vector3         posOnProxyLocal, forwardProxyLocal, upProxyLocal;
    private GameObject  proxyBox;

    private float  dragTerminalVelo;

    private Useful.EventReceivers  evReceiverCamPos;

    private AudioSource  engineSoundSource;


    #region Properties of PhysSystem
    public override PhysTypeSystem  TypeSystem {
        get { return PhysTypeSystem.Vehicle; }
    }

    public float MaxSpeedMS {
        get { return MaxSpeed * Useful.ConvKmHToMS; }
    }

    public override Vector3 Dimensions {
        get { return SizeVehicle; }
    }
    #endregion

    public bool Reverse { get; set; }

    /// <summary>
    /// 0 is off, 1 normal, 2 when cruising around max speed.
    /// </summary>
    public int AutoBrakes {
        get { return Mathf.Abs(wantedSpeedRateSign); }
    }

    public float SteerInput { get; private set; }
    public float ThrottleInput { get; private set; }
    public float BrakesInput { get; private set; }

    public float CrtSteerAngle {
        get { return crtSteerAngle; }
    }

    /// <summary>
    /// Changing this state might modify other variables too.
    /// No checks are made if the change makes sense AT ALL.
    /// </summary>
    public EngineState CrtEngineState {
        get { return crtEngineState; }
        set {
            // Any state other than ON mutes the engine immediately. Update only raises the volume
            // again while the state is ON.
            if (crtEngineState != value  &&  crtEngineState != EngineState.DEFECTIVE) {
                crtEngineState = value;
                if (value != EngineState.ON) {
                    Useful.ChangeSoundSourceVolumeSelf(engineSoundSource, 0);
                }
            }
        }
    }

    /// <summary>
    /// Vehicle can be made mobile even if remotely, needs to be driven in case it is still.
    /// </summary>
    public bool CanBeDriven {
        // The proxy parent must be slower than 10 m/s.
        get { return proxyParent == null  ||  proxyParent.LinkedRigid.velocity.sqrMagnitude < 10*10; }
    }

    /// <summary>
    /// Vehicle can be made immobile even if it's reversing in cruise speed through
    /// the ramp of a cargo bay, because at the end would stop on the cargo bay's platform.
    /// </summary>
    public bool CanExitCargoBay {
        get {
            var cargoBay = InsideCargoBay;
            return cargoBay == null  ||  cargoBay.IsRampOrFlatDoorOpen(false);
        }
    }

    /// <summary>
    /// Vehicle might stop inside a <see cref="CargoBay"/> and will stop because there is no controller anyway.
    /// </summary>
    public CargoBay InsideCargoBay {
        get { return proxyParent == null ? null : proxyParent.LinkedCargoBay; }
    }


    public override void  ExplicitInit() {
        if (initialized)
            return;

        ownRigid = GetComponent<Rigidbody>();
        
        highSpeedSqMS = Mathf.Pow(0.85f * MaxSpeed * Useful.ConvKmHToMS, 2);
        maxSpeedSqMS = Mathf.Pow(1.15f * MaxSpeed * Useful.ConvKmHToMS, 2);

        // Rounded up, so 5 wheels give blocks of 3 and then 2 in UpdateWheels.
        halfNumWheels = (Wheels.Length + 1) / 2;

        AutoSpeedMin *= Useful.ConvKmHToMS;
        AutoSpeedMax *= Useful.ConvKmHToMS;
        TerminalVelocity *= Useful.ConvKmHToMS;

        // Linear drag of v²·k slows the body by roughly drag·v = v³·k. With k = g / Vt³, that
        // slowing equals gravity exactly at TerminalVelocity.
        dragTerminalVelo = Useful.Gravity / Mathf.Pow(TerminalVelocity, 3);

        initialized = true;
    }

    void Awake() {
        ExplicitInit();

        int  numWheels = Wheels.Length;
        int  numMotorized = 0;
        int  numRealWheels = 0;
        float  radius = 0;
        float zMax = float.MinValue;

        WheelParams wref = null, witp = null;
        // Each collider-less entry must come after a real wheel and have a real wheel after it.
        // The blend uses wref as the previous real wheel and witp as the next one.
        for (int i = 0; i < numWheels; i++) {
            WheelParams wp = Wheels[i];
            if (wp.WCollider != null) {
                // at least one wheel needs to be motoring
                if (wp.Motor) numMotorized++;
                numRealWheels++;
                radius += wp.WCollider.radius;
                
                float z = wp.WCollider.transform.localPosition.z;
                // zMax ends up as the foremost wheel's local Z.
                if (zMax < z) zMax = z;

                for (int j = i+1; j < numWheels; j++) {
                    if (Wheels[j].WCollider != null) {
                        witp = Wheels[j];
                        break;
                    }
                }

                wref = wp;
            }
            else {
                wp.WCollider = witp.WCollider;
                wp.LerpBetween = Mathf.InverseLerp(wref.WCollider.transform.localPosition.z,
                                                   witp.WCollider.transform.localPosition.z, wp.Model.localPosition.z);
            }
        }
        radius /= numRealWheels;

        // Full throttle over all motor wheels gives m·a·r in total. For example, 1500 kg · 7 m/s²
        // · 0.35 m = 3675 N·m, which is 918.75 each over 4 wheels.
        motorTorquePerWheel = ownRigid.mass * MaxAcceleration * radius / numMotorized;
        // Braking is spread over every real wheel, not only the motorized ones.
        brakingTorquePerWheel = ownRigid.mass * MaxDeceleration * radius / numRealWheels;

        wheelBase = zMax - FixedAxleLocalZ;
        wheelBaseInv = 1 / wheelBase;

        // wantedSpeedRateSign starts at 0, so this switches auto brakes on at 1.
        ToggleAutoBrakes();
    }

    void Start() {
        evReceiverCamPos = Useful.UseFollowCams.AddEventReceiver(FollowCams.Event.MainCamMoved, gameObject,
                                                                 "MaintainPosOnMainCamMoved");
        engineSoundSource = Useful.AddSoundEffect(gameObject, EngineClip, true, 0, 1, false,
                                                  -99f, 0, 10f, 100f);
        engineSoundSource.Play();  

        ResetRigidbodyParams();
        if (Mobility == MobilityState.ToImmobilize)
            EnableDisableMovement(false);
    }

    void  OnDestroy() {
        RemoveImmobilizedCollider();
        Useful.UseFollowCams.RemoveEventReceiver(FollowCams.Event.MainCamMoved, evReceiverCamPos);
        Useful.RemoveSoundSource(engineSoundSource);
    }

    void Update() {
        if (crtEngineState == EngineState.ON) {
            float  localSpeed = FwdAndBackSpeed * Useful.ConvMSToKmH;
            float  spd = Mathf.InverseLerp(0, MaxSpeed, Mathf.Abs(localSpeed));
            float  throttle = Mathf.Abs(ThrottleInput);
            // Ranges 0 to 1. Throttle alone reaches at most 0.5, and full pitch needs full
            // throttle at MaxSpeed. For example, full throttle at 60 of 120 km/h gives 0.75.
            float  para = (throttle * (1 + spd)) * 0.5f;

            engineSoundSource.pitch = Mathf.Lerp(EngineMinPitch, EngineMaxPitch, para);
            Useful.ChangeSoundSourceVolumeSelf(engineSoundSource, Mathf.Lerp(EngineMinVolume, EngineMaxVolume, para));

            DebugSpeed = localSpeed;
            DebugAcceleration = Acceleration.z;
        }
    }

    /// <summary>
    /// Advances the vehicle by one physics step.
    /// Use <paramref name="dt"/> as delta time, should be some fixed interval, e.g. <code>Time.fixedDeltaTime</code>.
    /// </summary>
    public void Move(float dt, float steerInput, float throttleInput, float brakesInput) {
        SteerInput = Mathf.Clamp(steerInput, -1, 1);
        // Throttle ramps rather than jumps. At a rate of 0.7, going from 0 to full takes about
        // 1.43 s.
        ThrottleInput = Mathf.MoveTowards(ThrottleInput, Mathf.Clamp(throttleInput, -1, 1), ThrottleChangeRate * dt);
        BrakesInput = Mathf.Clamp01(brakesInput);

        // Speed must be computed first, because steering and auto brakes read it. AutoSpeedBrakes
        // may raise BrakesInput before UpdateWheels applies it.
        CalculateForwardSpeed(dt);
        CalculateSteering(dt);
        AutoSpeedBrakes();
        
        UpdateWheels(dt);
        UpdateForTerminalVelo();
    }

    #region Movement

    private void CalculateForwardSpeed(float dt) {
        float  prevSpeed = FwdAndBackSpeed;

        // roll causes unstable nonlinear movements, pitch right now doesn't, but might do with different vehicles
        FwdAndBackSpeed = transform.InverseTransformDirection(ownRigid.velocity).z;

        // With dt of zero, Acceleration keeps its previous value instead of dividing by zero.
        if (dt > 0)
            Acceleration = new Vector3(0, 0, (FwdAndBackSpeed - prevSpeed) / dt);
        ForwardSpeed = Mathf.Max(0, FwdAndBackSpeed);
    }

    private void CalculateSteering(float dt) {
        float  desiredAngle;
        if (LimitSteerAngleWithSpeed) {
            // 90° − atan2(v²/ac, L) is the angle whose turn radius keeps the centrifugal
            // acceleration at ac. With L = 2.5, ac = 6 and v = 20 m/s this is about 2.15°. At
            // standstill it is 90°, so MaxSteerAngle applies.
            desiredAngle = SteerInput * Mathf.Min(MaxSteerAngle,
                90 - Useful.ConvRadToDeg * Mathf.Atan2(FwdAndBackSpeed*FwdAndBackSpeed / LimitCentrifugalAcceleration, wheelBase));
        }
        else {
            desiredAngle = SteerInput * MaxSteerAngle;
        }
        
        // The angle moves at most ChangeSteerAngleRate degrees per second and never passes the
        // desired angle.
        if (desiredAngle > crtSteerAngle) {
            crtSteerAngle = Mathf.Min(crtSteerAngle + ChangeSteerAngleRate*dt, desiredAngle);
        }
        else if (desiredAngle < crtSteerAngle) {
            crtSteerAngle = Mathf.Max(desiredAngle, crtSteerAngle - ChangeSteerAngleRate*dt);
        }
    }

    private void AutoSpeedBrakes() {
        if (wantedSpeedRateSign == 0)
            return;

        float  currSpeed = Mathf.Abs(FwdAndBackSpeed);
        // In m/s. Straight ahead targets AutoSpeedMax and full steer targets AutoSpeedMin, falling
        // off with the square of the steer input.
        float  desiredSpeed = Mathf.Lerp(AutoSpeedMax, AutoSpeedMin, SteerInput * SteerInput);

        if (wantedSpeedRateSign > 0) {  // accelerating to desired speed
            // needed so it doesn't loop back on itself with first if below
            // since the desired speed won't be reached
            desiredSpeed = Mathf.Min(desiredSpeed + 0.5f, desiredSpeed * 1.2f); 

            if (currSpeed >= desiredSpeed)
                wantedSpeedRateSign = -1;
            else
                wantedSpeedRateSign = 1;
        }
        else {  // decelerating to desired speed
            // needed so it doesn't loop back on itself with first if below
            // since the desired speed won't be reached
            desiredSpeed = Mathf.Max(desiredSpeed - 0.5f, desiredSpeed * 0.8f);

            if (currSpeed > desiredSpeed) {
                // The extra braking grows with the overshoot and reaches full at 0.5 m/s above the
                // lowered target.
                BrakesInput = Mathf.Max(BrakesInput, Mathf.InverseLerp(0f, 0.5f, currSpeed - desiredSpeed));
                wantedSpeedRateSign = -2;
            }
            else
                wantedSpeedRateSign = 1;
        }

        // While coasting with no throttle, at least half brakes are applied. The state is also
        // doubled while the vehicle moves faster than 0.1 m/s.
        if (ThrottleInput == 0) {
            BrakesInput = Mathf.Max(BrakesInput, 0.5f);
            if (currSpeed > 0.1f)
                wantedSpeedRateSign *= 2;
        }
    }

    private void UpdateWheels(float dt) {
        // when driving local X+ is backward but the wheels will follow negative local X torque to move
        // so we need to multiply by vehicle's speed sign to counteract this phenomenon
        float  signForwardSpeed = Mathf.Sign(FwdAndBackSpeed);

        // Mathf.Sign returns 1 for zero, so a standing vehicle counts as moving forward.
        float  speedAbs = FwdAndBackSpeed * signForwardSpeed;

        // spin speed for "picky" wheels (it doesn't really move like a wheel)
        float  spin = 0.2f * speedAbs * Useful.ConvRadToDeg;

        // Motor torque is full below 85% of MaxSpeed and falls linearly in squared speed to zero
        // at 115%. For example, at 33.33 m/s with MaxSpeed 120 it is (1469 − 1111) / 666 ≈ 0.54 of
        // full.
        float  brakingTorque = BrakesInput * brakingTorquePerWheel;

        // torque decreases near max speed, zero at 115% of MaxSpeed
        float  motorTorque = ThrottleInput == 0  ||  crtEngineState != EngineState.ON ?
                             0 : (Reverse ? -1 : 1) * ThrottleInput * motorTorquePerWheel *
                                 Mathf.InverseLerp(maxSpeedSqMS, highSpeedSqMS, speedAbs * speedAbs);

        DebugOther = brakingTorque;

        Vector3  wheelCenter;
        // Angles near zero of either sign count as straight, so wheelBase / tan never blows up.
        float  sign_steer_angle = Mathf.Sign(crtSteerAngle);
        float  tan_alpha = Mathf.Tan(crtSteerAngle * Useful.ConvDegToRad);

        // fix for difficult numbers and rotation stability
        if (tan_alpha * sign_steer_angle < Useful.Epsilon) {
            tan_alpha = 0;
            wheelCenter = Vector3.zero;
        }
        else {
            // The turn centre lies on the fixed axle line, L / tan(angle) to the side. For
            // example, L = 2.5 at 30° puts it 4.33 m away.
            wheelCenter = new Vector3(wheelBase / tan_alpha, 0, FixedAxleLocalZ);
        }

        // There is no increment here, because the inner loop advances i one block of halfNumWheels
        // at a time. For example, 4 wheels give two passes of 2.
        for (int i = 0; i < Wheels.Length; ) {
            float  targetAngle;

            if (tan_alpha != 0) {
                Vector3  pos = Wheels[i].WCollider.transform.localPosition;
                pos.y = 0;
                // This is an angle per metre from the fixed axle. Multiplying it by a wheel's
                // offset gives the full angle at wheelBase and proportionally less nearer the
                // axle.
                targetAngle = sign_steer_angle * (Vector3.Angle(Vector3.forward, wheelCenter-pos) - 90) * wheelBaseInv;
            }
            else {
                targetAngle = 0;
            }

            // we might not rotate/spin/update all wheels, so init them to something forced anyway
            WheelCollider  prevWheelCollider = null;
            // These are reset for every block, so blended wheels never read values from the
            // previous block.
            float  rotAngle = 0, rotAngle_sync = 0;
            float  wheelDeltaY = 0, wheelDeltaY_sync = 0;

            // first half of the wheels are the real ones, we form the prototype of another half
            for (int imax = Mathf.Min(i + halfNumWheels, Wheels.Length);  i < imax;  i++) {
                WheelParams  wp = Wheels[i];
                WheelCollider  wc = wp.WCollider;
                Transform  wcTr = wc.transform;

                // A collider-less wheel shares the next real wheel's collider. Its pose is read
                // once here and reused when that real wheel follows.
                if (wc != prevWheelCollider) {
                    prevWheelCollider = wc;

                    Vector3  worldCenter;
                    Quaternion  worldOrient;
                    wc.GetWorldPose(out worldCenter, out worldOrient);
                    // This is the collider's local Y less the suspension compression along its up
                    // axis.
                    wheelDeltaY_sync = wcTr.localPosition.y - Vector3.Dot(wcTr.position - worldCenter, wcTr.up);

                    // rpm · 6 gives degrees per second, since 360 / 60 = 6.
                    float  crt_spin = Mathf.Abs(wc.rpm) * 6;
                    // This is one fifth of the free-rolling rate in degrees per second. The larger
                    // of the measured and the target spin is used.
                    float  goal_spin = spin / wc.radius;
                    // spinning "sync" has as of yet no significance other than an overall measure against forgetting
                    // negativeness and not for the vehicle's real forward speed, same formula is reused for simplicity
                    rotAngle_sync = dt * signForwardSpeed * (Mathf.Abs(crt_spin) > goal_spin ? crt_spin : goal_spin);
                }

                float  wheelRot, wheelPosY;
                // Only real wheels set torque and steer on the collider. The others blend the last
                // real wheel's values toward the shared collider's.
                if (wp.LerpBetween == 0) {
                    wc.brakeTorque = brakingTorque;
                    wc.motorTorque = wp.Motor ? motorTorque : 0;

                    if (wp.Steerable)
                        wc.steerAngle = targetAngle * (wcTr.localPosition.z - FixedAxleLocalZ);

                    wheelRot = rotAngle = rotAngle_sync;
                    wheelPosY = wheelDeltaY = wheelDeltaY_sync;
                }
                else {
                    wheelRot = Mathf.LerpAngle(rotAngle, rotAngle_sync, wp.LerpBetween);
                    wheelPosY = Mathf.Lerp(wheelDeltaY, wheelDeltaY_sync, wp.LerpBetween);
                }

                // steering for wheel's Transform object is done here
                var  modelRot = wp.Steerable ? targetAngle * (wp.Model.localPosition.z - FixedAxleLocalZ) : 0;
                wp.RotAngle = Useful.ClampAngle(wp.RotAngle + wheelRot, -360);
                wp.Model.rotation = wcTr.rotation * Quaternion.Euler(wp.RotAngle, modelRot, 0);

                Useful.ChangeTransformLocalPos(wp.Model, Useful.ElemName.Y, wheelPosY);
            }
        }
    }

    private void UpdateForTerminalVelo() {
        if (Mobility == MobilityState.Mobile) {
            var  collisionDetectionMode = ownRigid.collisionDetectionMode;
            float  forwardSqSpeed = ownRigid.velocity.sqrMagnitude;

            // Below 115% of MaxSpeed there is no drag and discrete detection. Above it, drag grows
            // with v² and continuous detection takes over for the fast movement.
            if (forwardSqSpeed < maxSpeedSqMS) {
                ownRigid.drag = 0;
                if (collisionDetectionMode != CollisionDetectionMode.Discrete)
                    ownRigid.collisionDetectionMode = CollisionDetectionMode.Discrete;
            }
            else {
                ownRigid.drag = forwardSqSpeed * dragTerminalVelo;
                if (collisionDetectionMode != CollisionDetectionMode.Continuous)
                    ownRigid.collisionDetectionMode = CollisionDetectionMode.Continuous;
            }
        }
    }
    #endregion  // Movement

    #region AI
    // Returns the max speed for a zero angle
    public float GetSpeedLimitForSteer(float steerAngleRadians) {
        // Negative angles are mirrored. Angles near zero give MaxSpeedMS.
        if (steerAngleRadians <= Useful.Epsilon) {
            if (steerAngleRadians <= -Useful.Epsilon)
                steerAngleRadians = -steerAngleRadians;
            else
                return MaxSpeedMS;
        }

        float  angle = Mathf.Min(steerAngleRadians, MaxSteerAngle * Useful.ConvDegToRad);
        float  alpha = Useful.ConvDegToRad*90 - angle;  // angle between wheel and vehicle direction
        // Without this, tan near 90° would make the result explode.
        if (alpha > (Mathf.PI / 2 - Useful.Epsilon))
            return MaxSpeedMS;

        // V = SQRT( F*R / m ) = SQRT( ac*R ) = SQRT( ac*L*tan(alpha) )
        return Mathf.Sqrt(LimitCentrifugalAcceleration * wheelBase * Mathf.Tan(alpha));
    }
    #endregion  // AI

    #region DirectInput
    public bool ToggleAutoBrakes() {
        // Any non-zero state, including the braking ones, switches auto brakes off. Switching them
        // on always resumes at 1.
        wantedSpeedRateSign = (wantedSpeedRateSign == 0) ? 1 : 0;
        return true;
    }

    public bool ToggleReverse() {
        Reverse = !Reverse;
        return true;
    }
    #endregion

    #region OtherMobilityStuff
    public void EnableDisableMovement(bool enable, float dt = 0) {
        if (enable) {
            if (Mobility == MobilityState.Mobile) 
                return;

            EndImmobilized(true);
        }
        else {
            if (Mobility == MobilityState.Immobile) {
                // stop it if still moving but make sure we don't redo it each frame
                if (dt > 0) {
                    // Braking continues while the vehicle is faster than 0.1 m/s. Once it is
                    // slower, the Continuous detection set by EndImmobilized(false) goes back to
                    // Discrete.
                    if (ownRigid.velocity.sqrMagnitude > 0.1f*0.1f) {
                        BrakesInput = 1;
                        UpdateWheels(dt);
                    }
                    else {
                        if (ownRigid.collisionDetectionMode != CollisionDetectionMode.Discrete)
                            ownRigid.collisionDetectionMode = CollisionDetectionMode.Discrete;
                    }
                }
            }
            else if (Mobility == MobilityState.Mobile  ||  Mobility == MobilityState.ToImmobilize) {
                SetImmobilized();
            }
            // so this is a remote setter and the proxy vehicle already parked somewhere
            else if (proxyParent != null  &&  proxyParent.IsDisabledByDamage) {
                EndImmobilized(false);
                SendMessage(ProxyColliders.FuncNameOnOutOfProxyParent, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    /// <summary>
    /// Stops moving forward which is sort of the last relic left of direct input.
    /// The AI will not steer this vehicle anyway. The remote disabler might.
    /// </summary>
    private void SetImmobilized() {
        // this should be the only place where the variables are zeroed from direct input
        FwdAndBackSpeed = ForwardSpeed = 0;

        ownRigid.velocity = Vector3.zero;
        ownRigid.angularVelocity = Vector3.zero;
        ownRigid.collisionDetectionMode = CollisionDetectionMode.Discrete;

        // check if we're parked on a potential ProxyVehicle
        ProxyColliders  check = CheckOnProxy();
        if (check != null) {
            proxyParent = check;
            Transform  prTransf = proxyParent.transform;
            // The pose is stored in the proxy's local space, so MaintainPosOnMainCamMoved can
            // reapply it while the proxy moves.
            posOnProxyLocal = prTransf.InverseTransformPoint(transform.position);
            forwardProxyLocal = prTransf.InverseTransformDirection(transform.forward);
            upProxyLocal = prTransf.InverseTransformDirection(transform.up);

            // deactivate the components used for "real" mobility
            // that way even if someone tries to disable the proxy parent (real vehicle)
            // the whole movement (position changes due to colliders) would still not feel right
            // because there won't be any colliders besides the minimal one from below
            ownRigid.useGravity = false;
            ownRigid.detectCollisions = false;
            ownRigid.isKinematic = true;
            foreach (var wp in Wheels)
                wp.WCollider.enabled = false;

            // but we have to keep safety so we activate a non-traditional rigidbody - box collider minimal combo            
            proxyBox = new GameObject("VehicleProxyBox");
            proxyBox.layer = Useful.VehiclesLayer;
            proxyBox.transform.position = transform.position;
            proxyBox.transform.rotation = transform.rotation;
            BoxCollider  cldr = proxyBox.AddComponent<BoxCollider>();
            // The box starts at GroundClearance. For example, a height of 2 with a clearance of
            // 0.3 gives a box 1.7 high centred at 1.15, spanning 0.3 to 2.0.
            cldr.size = new Vector3(SizeVehicle.x, SizeVehicle.y-GroundClearance, SizeVehicle.z);
            cldr.center = new Vector3(0, GroundClearance + cldr.size.y*0.5f, SizeOffsetZ);
            // The world pose is set before parenting, and setting parent keeps the world pose, so
            // the box stays where the vehicle is.
            proxyBox.transform.parent = prTransf;

            Mobility = MobilityState.Immobilized;
        }
        else {
            Mobility = MobilityState.Immobile;
        }

        // A DEFECTIVE engine stays DEFECTIVE, since the setter ignores this.
        CrtEngineState = EngineState.OFF;
    }

    public void EndImmobilized(bool becomeMobile) {
        if (Mobility == MobilityState.Immobilized) {
            // Kinematic mode and the wheel colliders must be undone before ResetRigidbodyParams
            // reapplies mass settings.
            RemoveImmobilizedCollider();
            proxyParent = null;

            ownRigid.isKinematic = false;
            ownRigid.detectCollisions = true;
            ownRigid.useGravity = true;
            foreach (var wp in Wheels)
                wp.WCollider.enabled = true;

            ResetRigidbodyParams();
        }

        if (becomeMobile) {
            Mobility = MobilityState.Mobile;
            CrtEngineState = EngineState.ON;
            // UpdateForTerminalVelo switches to Continuous on its own at high speed.
            ownRigid.collisionDetectionMode = CollisionDetectionMode.Discrete;
        }
        else {
            Mobility = MobilityState.Immobile;
            CrtEngineState = EngineState.OFF;
            // This stays Continuous until EnableDisableMovement(false, dt) sees the vehicle nearly
            // still.
            ownRigid.collisionDetectionMode = CollisionDetectionMode.Continuous;
        }
    }

    public void RemoveImmobilizedCollider() {
        if (proxyBox != null) {
            // DestroyImmediate removes the box in the same frame, before the vehicle's own
            // colliders are re-enabled.
            DestroyImmediate(proxyBox);
            proxyBox = null;
        }
    }

    /// <summary>
    /// Without a proxy parent, world space falls back to the vehicle's own position, while local
    /// space still returns the stored offset.
    /// </summary>
    public Vector3 GetPosOnProxy(bool worldSpace = true) {
        if (worldSpace) {
            if (proxyParent != null)
                return proxyParent.transform.TransformPoint(posOnProxyLocal);
            
            return transform.position;
        }

        return posOnProxyLocal;
    }

    // you need a position on a proxy to have changed earlier for this happen, its use is only from there on
    public void ChangePosOnProxy(float longitudeDelta, float angleDelta = 0) {
        // Only the proxy's local Z changes.
        posOnProxyLocal.z += longitudeDelta;

        // become tilted along with everything else, roll not plausible for drifting somewhere like package box anyway
        if (angleDelta > 0) {
            // Only positive deltas tilt, rotating about the proxy's local X.
            var  diffRot = Quaternion.AngleAxis(-angleDelta, Vector3.right);
            forwardProxyLocal = diffRot * forwardProxyLocal;
            upProxyLocal = diffRot * upProxyLocal;
        }
    }
    #endregion  // OtherMobilityStuff


    /// <summary>
    /// This is invoked by name through the event receiver registered in Start, so renaming it
    /// breaks the link.
    /// </summary>
    private void MaintainPosOnMainCamMoved(Camera mainCamera) {
        if (Mobility == MobilityState.Immobilized) {
            Transform  prTransf = proxyParent.transform;
            transform.position = prTransf.TransformPoint(posOnProxyLocal);

            Vector3  worldForward = prTransf.TransformDirection(forwardProxyLocal);
            Vector3  worldUp = prTransf.TransformDirection(upProxyLocal);
            transform.rotation = Quaternion.LookRotation(worldForward, worldUp);
        }
    }

    public override void ResetRigidbodyParams() {
        ownRigid.centerOfMass = CenterOfMass.localPosition;
        // LookRotation(Vector3.forward) is the identity, so the tensor axes stay the body axes.
        ownRigid.inertiaTensorRotation = Quaternion.LookRotation(Vector3.forward);
        // InertiaTensor is given per unit of mass.
        ownRigid.inertiaTensor = InertiaTensor * ownRigid.mass;

        foreach (var wp in Wheels) {
            wp.WCollider.wheelDampingRate = WheelsDampRotation;
        }
    }
}
