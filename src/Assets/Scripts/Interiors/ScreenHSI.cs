/*
 * Rotates the compass by heading each frame. When the mission's first current checkpoint is a
 * landing one usable by this system type, it shows a path rotated by the planar angle between
 * aircraft and runway forward. It also offsets a deviation bar by the bearing to the runway point,
 * and otherwise hides the path.
 */
#region Using Directives

using UnityEngine;

#endregion

public class ScreenHSI : ScreenCockpit 
{
    #region Serialized Variables

    [Space(5)]
    public Transform Compass;

    public Transform PathContainer;
    public Transform PathAlignment;
    public Transform PathDeviation;

    public float PathDevPointsPerDeg = 3;
    public float MaxPathDevPoints = 60;

    #endregion

    #region Methods

    private void Update()
    {
        Useful.ChangeTransformLocalEulers(Compass, Useful.ElemName.Z, physSystem.Heading);

        // Other Nav Info
        var nextRW = Useful.UseCrtMission.FirstCrtCheckpoint;
        if (nextRW != null && nextRW.TypeCheckpoint == Checkpoint.CheckType.Landing && nextRW.IsUsableBy(physSystem.TypeSystem))
        {
            PathContainer.gameObject.SetActive(true);

            // Align yourself with the landing pad
            Vector3 rwForward = Useful.GetPlanarVector(nextRW.transform.forward);
            Vector3 crtPlaneDir = Useful.GetPlanarVector(physSystem.Forward);
            float angle = Vector3.Angle(crtPlaneDir, rwForward);    // Returns from 0 to 180 degrees
            // Near 0 or 180 degrees the cross product is degenerate, so the sign defaults to
            // positive.
            float sign = (angle > 0.1f && angle < 179.9f) ? Mathf.Sign(Vector3.Cross(rwForward, crtPlaneDir).y) : 1;
            Useful.ChangeTransformLocalEulers(PathContainer, Useful.ElemName.Z, angle * sign);

            // Now place plane relative to landing pad (change in glidepath perspective)
            crtPlaneDir = Useful.GetPlanarVector(nextRW.transform.position - physSystem.Position);
            angle = Vector3.Angle(crtPlaneDir, rwForward);    // Returns from 0 to 180 degrees
            // Angles past 90 are folded, so 150 becomes 30, and PathAlignment flips 180 degrees.
            if (angle > 90)
            {
                angle = 180 - angle;
                Useful.ChangeTransformLocalEulers(PathAlignment, Useful.ElemName.Z, 180);
            }
            else
                Useful.ChangeTransformLocalEulers(PathAlignment, Useful.ElemName.Z, 0);
            sign = (angle > 0.1f) ? Mathf.Sign(Vector3.Cross(rwForward, crtPlaneDir).y) : 1;
            // Grows by 3 points per degree and caps at 60 (defaults), so 12 degrees gives 36 and
            // 25 gives 60.
            float swingPts = sign * Mathf.Min(angle * PathDevPointsPerDeg, MaxPathDevPoints);
            Useful.ChangeTransformLocalPos(PathDeviation, Useful.ElemName.X, swingPts);           
        }
        else
            PathContainer.gameObject.SetActive(false);
    }
    #endregion
}
