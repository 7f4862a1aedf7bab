using System;

/// <summary>
/// Aircraft with thrust vectoring (nozzles from horizontal to vertical).
/// </summary>
public class VTOLPhysics : AircraftPhysics
{
    public float NormalizedTgtThrustAng     // 0 horizontal .. 1 vertical
    {
        get { throw new NotImplementedException(); }
    }

    /// <summary>
    /// 1 = hover with vertical nozzles.
    /// </summary>
    public void SetInitialVTOLElements(float value)
    {
        throw new NotImplementedException();
    }
}
