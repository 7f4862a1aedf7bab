/// <summary>
/// VTOL whose wings tilt with the engines (its ThrustVectorParts): the tilted wing lifts less.
/// </summary>
public class TiltWingPhysics : VTOLPhysics
{
    protected override float WingLiftFactor
    {
        get { return 1f - crtThrustAng; }
    }
}
