using UnityEngine;
using System;

/// <summary>
/// Physics of a propeller aircraft: engines, flaps, gear, brakes, flight.
/// </summary>
public class AircraftPhysics : PhysSystem
{
    [Serializable]
    public class EnginePropFan
    {
        public Transform Trans;

        public float RPM
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsStopped
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsShutDown
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsShuttingDown
        {
            get { throw new NotImplementedException(); }
        }

        public float BladesAngle
        {
            get { throw new NotImplementedException(); }
        }

        // 0..1 from the RPM between idle and full
        public float GetThrottle(float idleRPM, float fullRPM)
        {
            return Mathf.InverseLerp(idleRPM, fullRPM, RPM);
        }

        public bool IsStarting(float idleRPM)
        {
            throw new NotImplementedException();
        }

        public void ChangeBladesAngle(float angle, float rate)
        {
            throw new NotImplementedException();
        }
    }


    [Space(8)]
    public EnginePropFan[] Engines;
    public float EngineIdleRPM;
    public float EngineFullRPM;
    public float EngineReverserRPM;
    public bool  PropsInterlinked;
    public float BladeAngleReverse;

    [Space(8)]
    public float FlapsMaxAngle;     // degrees
    public float MaxSpeedKmph;
    public Vector3 SizeAircraft;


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

    public Vector3 WindForce { get; set; }

    public virtual float EnginesInitialRPM
    {
        set { throw new NotImplementedException(); }
    }

    public bool EnginesAllStopped
    {
        get { throw new NotImplementedException(); }
    }

    public float Throttle
    {
        get { throw new NotImplementedException(); }
    }

    public bool Reversers
    {
        get { throw new NotImplementedException(); }
    }

    public float PitchInputRaw
    {
        get { throw new NotImplementedException(); }
    }

    public float RollInputRaw
    {
        get { throw new NotImplementedException(); }
    }

    public float YawInput
    {
        get { throw new NotImplementedException(); }
    }

    public float BrakesInput
    {
        get { throw new NotImplementedException(); }
    }

    public bool AutoBrakes
    {
        get { throw new NotImplementedException(); }
    }

    public int ParkingBrakes
    {
        get { throw new NotImplementedException(); }
    }

    public float FlapsPosition      // 0..1
    {
        get { throw new NotImplementedException(); }
    }

    public int FlapsIndex
    {
        get { throw new NotImplementedException(); }
    }

    public int IdxFlapsFull
    {
        get { throw new NotImplementedException(); }
    }

    /// <summary>
    /// 1 down and locked, 0 up, negative in transit (-2 going down).
    /// </summary>
    public int GearStateByAnimation
    {
        get { throw new NotImplementedException(); }
    }

    public bool IsGrounded
    {
        get { throw new NotImplementedException(); }
    }

    public float PitchAngle         // radians
    {
        get { throw new NotImplementedException(); }
    }

    public float RollAngle          // radians
    {
        get { throw new NotImplementedException(); }
    }

    public float PitchElevation     // radians
    {
        get { throw new NotImplementedException(); }
    }

    public float PitchAngleInFlightOffset   // degrees
    {
        get { throw new NotImplementedException(); }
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
        get { throw new NotImplementedException(); }
    }

    public bool IsVectorVisible
    {
        get { throw new NotImplementedException(); }
    }

    public float LastCheckedDist
    {
        get { throw new NotImplementedException(); }
    }


    public override void ExplicitInit()
    {
        if (initialized)
            return;

        ownRigid = GetComponent<Rigidbody>();
        initialized = true;
    }

    void Awake()
    {
        ExplicitInit();
    }

    /// <summary>
    /// Negative when the part (type + index) is broken.
    /// </summary>
    public float GetMalfunction(Damageable.DamageType type, int index)
    {
        throw new NotImplementedException();
    }

    public bool ToggleEngineState(int engineIdx)
    {
        throw new NotImplementedException();
    }

    public void ChangeFlapsState(float normalized, bool byUser)
    {
        throw new NotImplementedException();
    }

    public void ChangeFlapsState(bool extend, bool byUser)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Puts the aircraft in flight at that speed; controlThrottle -1 lets it choose.
    /// Returns the throttle to use.
    /// </summary>
    public float SetInFlight(float initialForwardSpeedKmph, float controlThrottle)
    {
        throw new NotImplementedException();
    }

    public void DisableProxyColliders()
    {
        throw new NotImplementedException();
    }
}
