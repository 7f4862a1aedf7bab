using UnityEngine;
using System;

/// <summary>
/// VTOL whose wings tilt with the engines.
/// </summary>
public class TiltWingPhysics : VTOLPhysics
{
    public void ReceiveThrustAngleInput(Vector2 input)
    {
        throw new NotImplementedException();
    }
}
