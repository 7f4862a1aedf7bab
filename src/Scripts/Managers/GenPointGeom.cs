using UnityEngine;


// A generated path point (GenPathGeom).
public struct GenPointGeom
{
    public Vector3 P;           // position
    /// <summary>
    /// After SetAltitudes, y holds the rise per horizontal unit to the next point.
    /// </summary>
    public Vector3 V;           // direction
    public float HDistNext;     // horizontal distance to the next point
}
