using System;
using UnityEngine;


// A path: points linked by segments (PathPoint, PathSegment), from its first point.
public class Path : MonoBehaviour
{
    public enum AgentType
    {
        Vehicle
    }

    public int PathId;
    public PathPoint FirstPoint;

    public PathsManager Manager { get; set; }


    // A point at pos heading dir, linked from prev when there is one; the first one added is FirstPoint.
    public PathPoint AddPoint(Vector3 pos, Vector3 dir, PathPoint prev, bool curved)
    {
        // Numbered by child count, so other children shift the numbers.
        GameObject go = new GameObject("Point_" + transform.childCount);
        go.transform.parent = transform;
        go.transform.position = pos;
        // dir must not be zero; Unity then warns and uses no rotation.
        go.transform.rotation = Quaternion.LookRotation(dir);
        PathPoint point = go.AddComponent<PathPoint>();
        if (FirstPoint == null)
            FirstPoint = point;
        if (prev != null)
            prev.LinkToPoint(point, curved, Manager);
        return point;
    }

    // Links from prev along a curve, split in pieces no longer than segLenMax.
    public PathPoint AddPoint(Vector3 pos, Vector3 dir, PathPoint prev, float segLenMax)
    {
        // prev must not be null here.
        Vector3 p0 = prev.Position, dir0 = prev.Forward;
        // Points 100 apart with segLenMax 39.27 give 3 pieces: two points between, then the end.
        int pieces = Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(p0, pos) / segLenMax));
        for (int i = 1; i < pieces; i++)
        {
            float t = (float)i / pieces, dt = 0.5f / pieces;
            // Central difference, half a piece either side of t.
            Vector3 tangent = PathSegment.Hermite(p0, dir0, pos, dir, t + dt) - PathSegment.Hermite(p0, dir0, pos, dir, t - dt);
            prev = AddPoint(PathSegment.Hermite(p0, dir0, pos, dir, t), tangent, prev, true);
        }
        return AddPoint(pos, dir, prev, true);
    }
}
