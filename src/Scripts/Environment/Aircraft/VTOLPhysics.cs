using UnityEngine;

/// <summary>
/// Aircraft with thrust vectoring (nozzles from horizontal to vertical). With the thrust turned up, the engines
/// hold the climb rate the throttle sets (mid throttle holds the height) and the stick tilts the aircraft.
/// </summary>
public class VTOLPhysics : AircraftPhysics
{
    public const float HoverThrottle = 0.5f;
    const float HoverThrustAng = 0.25f;     // from this thrust angle up, the engines' RPM is all for hovering

    [Space(8)]
    public Transform[] ThrustVectorParts;   // turned up with the thrust: the nozzles, or the tilting wing
    public float ThrustAngleRate = 0.2f;    // share of the way from horizontal to vertical per second
    public float ThrustAngleStep = 0.25f;   // one step of the flaps' controls
    public float MaxHoverClimb = 5f;        // m/s at full throttle
    public float HoverClimbGain = 1.5f;     // 1/s

    private float tgtThrustAng;
    protected float crtThrustAng;


    public float NormalizedTgtThrustAng     // 0 horizontal .. 1 vertical
    {
        get { return tgtThrustAng; }
    }

    protected override float HoverWeight
    {
        get { return crtThrustAng; }
    }


    /// <summary>
    /// Thrust angle set at once; above 0 the engines run as needed to hover.
    /// </summary>
    public void SetInitialVTOLElements(float value)
    {
        tgtThrustAng = crtThrustAng = Mathf.Clamp01(value);
        TurnThrustVectorParts();
        if (crtThrustAng > 0f)
        {
            Throttle = HoverThrottle;
            EnginesInitialRPM = RPMForThrust(OwnRigid.mass * Useful.Gravity / (Engines.Length * EngineMaxThrust));
        }
    }

    // y from 0 (horizontal) down to -1 (vertical)
    public void ReceiveThrustAngleInput(Vector2 input)
    {
        tgtThrustAng = Mathf.Clamp01(-input.y);
    }

    // The flaps' controls turn the thrust: extending turns it one step down towards vertical.
    public override void ChangeFlapsState(bool extend, bool byUser)
    {
        tgtThrustAng = Mathf.Clamp01(tgtThrustAng + (extend ? ThrustAngleStep : -ThrustAngleStep));
    }

    protected override void UpdateSystems(float dt)
    {
        base.UpdateSystems(dt);
        crtThrustAng = Mathf.MoveTowards(crtThrustAng, tgtThrustAng, ThrustAngleRate * dt);
        TurnThrustVectorParts();
    }

    // Blends towards the RPM whose vertical thrust (with the lift) gives the climb rate the throttle asks for.
    // (Lerp clamps the blend at 1 above HoverThrustAng.)
    protected override float EngineTargetRPM()
    {
        float rpm = base.EngineTargetRPM();
        if (crtThrustAng <= 0f || Reversers)
            return rpm;
        float climb = (Throttle - HoverThrottle) * 2f * MaxHoverClimb;
        float vertical = OwnRigid.mass * (Useful.Gravity + HoverClimbGain * (climb - Velocity.y)) - liftForce.y;
        float sin = Mathf.Sin(crtThrustAng * 90f * Useful.ConvDegToRad);
        return Mathf.Lerp(rpm, RPMForThrust(vertical / (sin * Engines.Length * EngineMaxThrust)), crtThrustAng / HoverThrustAng);
    }

    private void TurnThrustVectorParts()
    {
        foreach (Transform part in ThrustVectorParts)
            Useful.ChangeTransformLocalEulers(part, Useful.ElemName.X, -90f * crtThrustAng);
    }
}
