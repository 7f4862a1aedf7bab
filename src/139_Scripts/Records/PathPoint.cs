using System;
using UnityEngine;


public class PathPoint : MonoBehaviour
{
    public PathSegment[] SegmentsIn;
    public PathSegment[] SegmentsOut;

    public Vector3 Position { get { return transform.position; } }
    public Vector3 Forward { get { return transform.forward; } }


    public PathSegment LinkToPoint(PathPoint target, bool curved, PathsManager manager)
    {
        throw new NotImplementedException();
    }

    public static void RefreshGizmosScale(float pointScale, float tubeScale)
    {
        throw new NotImplementedException();
    }
}
