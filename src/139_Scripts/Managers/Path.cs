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


    public PathPoint AddPoint(Vector3 pos, Vector3 dir, PathPoint prev, bool curved)
    {
        throw new NotImplementedException();
    }

    // Links from prev, splitting segments longer than segLenMax.
    public PathPoint AddPoint(Vector3 pos, Vector3 dir, PathPoint prev, float segLenMax)
    {
        throw new NotImplementedException();
    }
}
