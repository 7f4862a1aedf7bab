using UnityEngine;
using System;

/// <summary>
/// Base of the physics of every controllable body: aircraft, vehicle, trailer, person.
/// </summary>
public abstract class PhysSystem : ExplicitInitBehaviour
{
    public enum MobilityState
    {
        Mobile,
        ToImmobilize,
        Immobile,
        Immobilized     // parked on a proxy parent (e.g. in a cargo bay)
    }

    public ProxyColliders ProxyColl;    // own proxy colliders, may be null

    protected Rigidbody ownRigid;

    private bool ownRigidParamsKept;
    private Vector3 ownCenterOfMass, ownInertiaTensor;


    public abstract PhysTypeSystem TypeSystem { get; }

    public abstract Vector3 Dimensions { get; }

    public virtual float ForwardSpeed { get; protected set; }

    public float FwdAndBackSpeed { get; protected set; }    // signed local Z speed

    public virtual float Velo
    {
        get { return Velocity.magnitude; }
    }

    public virtual Vector3 Acceleration { get; protected set; }

    public MobilityState Mobility { get; set; }

    public bool InWater { get; set; }

    public float AdditionalDragFactor { get; set; }

    public Rigidbody OwnRigid
    {
        get { return ownRigid; }
    }

    public Vector3 Position
    {
        get { return transform.position; }
    }

    public Vector3 Forward
    {
        get { return transform.forward; }
    }

    public Vector3 Velocity
    {
        get { return ownRigid.velocity; }
    }

    /// <summary>
    /// Compass heading of the forward direction, degrees 0..360.
    /// </summary>
    public float Heading
    {
        get
        {
            Vector3 fwd = transform.forward;
            float heading = Mathf.Atan2(fwd.x, fwd.z) * Useful.ConvRadToDeg;
            return heading < 0 ? heading + 360f : heading;
        }
    }

    public virtual float GroundDist
    {
        get
        {
            RaycastHit hit;
            // from a bit above, so a body resting on the ground still finds it
            if (Physics.Raycast(transform.position + Vector3.up, Vector3.down, out hit, float.PositiveInfinity, Useful.MaskEnviro))
                return hit.distance - 1f;
            return float.PositiveInfinity;
        }
    }

    public bool IsBodyDestroyed
    {
        get
        {
            Damageable damageable = GetComponent<Damageable>();
            return damageable != null && damageable.IsDestroyed;
        }
    }

    /// <summary>
    /// Stopped, out of the water, and resting on the ground or parked on a proxy parent.
    /// </summary>
    public bool CanBeLeftHere
    {
        get { return !InWater && Velo < 1f && (Mobility == MobilityState.Immobilized || GroundDist < 0.5f); }
    }


    /// <summary>
    /// The body's own centre of mass and inertia again, as they were first (colliders added or removed, e.g. cargo, change them).
    /// </summary>
    public virtual void ResetRigidbodyParams()
    {
        if (!ownRigidParamsKept)
        {
            ownCenterOfMass = ownRigid.centerOfMass;
            ownInertiaTensor = ownRigid.inertiaTensor;
            ownRigidParamsKept = true;
        }
        ownRigid.centerOfMass = ownCenterOfMass;
        ownRigid.inertiaTensor = ownInertiaTensor;
    }

    public void SendWarningEventMessage(WarningsDisplay.WarnType warn)
    {
        Controllable controllable = GetComponent<Controllable>();
        if (controllable == null || controllable.WarningEventReceivers == null)
            return;

        foreach (Useful.EventReceivers receiver in controllable.WarningEventReceivers)
            receiver.SendMessage(warn, gameObject);
    }

    /// <summary>
    /// The proxy colliders right below, if parked on a potential proxy vehicle, else null.
    /// </summary>
    protected ProxyColliders CheckOnProxy()
    {
        RaycastHit rayHit;
        if (Physics.Raycast(transform.position + 0.5f * transform.up, -transform.up, out rayHit, 10,
                            1 << Useful.ProxyCollidersLayer, QueryTriggerInteraction.Collide))
        {
            Rigidbody rig = rayHit.rigidbody;
            if (rig != null)
                return rig.GetComponent<ProxyColliders>();
        }
        return null;
    }
}
