/*
 * A path point that records the segments arriving at it and leaving it; LinkToPoint creates each
 * segment as a sibling object under the same path and lists it on both of its ends. Gizmo sizes
 * are static, so one RefreshGizmosScale call sets them for every point.
 */
using System;
using UnityEngine;


public class PathPoint : MonoBehaviour
{
    public PathSegment[] SegmentsIn;
    public PathSegment[] SegmentsOut;

    public Vector3 Position { get { return transform.position; } }
    public Vector3 Forward { get { return transform.forward; } }


    // A segment from this point to target, beside this point in its path.
    public PathSegment LinkToPoint(PathPoint target, bool curved, PathsManager manager)
    {
        GameObject go = new GameObject("Segment_" + transform.parent.childCount);
        go.transform.parent = transform.parent;
        go.transform.position = Position;
        go.transform.rotation = Quaternion.LookRotation(target.Position - Position);
        PathSegment segment = go.AddComponent<PathSegment>();
        segment.PointStart = this;
        segment.PointEnd = target;
        segment.Curved = curved;
        // The segment is listed out of this point and into target; Append reads the array's
        // Length, so both arrays must already exist, even if empty.
        SegmentsOut = Append(SegmentsOut, segment);
        target.SegmentsIn = Append(target.SegmentsIn, segment);
        return segment;
    }

    static PathSegment[] Append(PathSegment[] segments, PathSegment segment)
    {
        // Array.Resize puts a one-longer array in the local, so the caller must store the returned
        // array, as LinkToPoint does for both ends.
        Array.Resize(ref segments, segments.Length + 1);
        segments[segments.Length - 1] = segment;
        return segments;
    }

    public static float GizmosPointScale = 1f;     // the editor's spheres (PathsManager.GizmosScale)

    public static void RefreshGizmosScale(float pointScale, float tubeScale)
    {
        GizmosPointScale = pointScale;
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawSphere(Position, GizmosPointScale);
    }
}
