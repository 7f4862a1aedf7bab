using UnityEngine;
using System;
using System.Collections.Generic;

////////////////////////////////////////////////////////////////////////////
// Point running ahead of an agent along its path (or route of paths):
// the agent steers to it at the wanted speeds.
////////////////////////////////////////////////////////////////////////////

public class ChasePoint
{
    [Serializable]
    public class RoutePoint
    {
        public enum RpCategory
        {
        }

        public int PathId;
        public RpCategory Kind;

        public static RpCategory IdentifyLocationKind(string kind)
        {
            throw new NotImplementedException();
        }

        public void SetValueStrings(string[] values, int startIdx)
        {
            throw new NotImplementedException();
        }
    }

    private Path.AgentType agent;
    private GameObject owner;
    private Transform pathPivot;
    private Vector3[] turnRadSpeedDist;
    private float minDistThreshold;
    private List<RoutePoint> route;

    public ChasePoint(Path.AgentType agent, GameObject owner, Transform pathPivot, Vector3[] turnRadSpeedDist,
        float minDistThreshold, List<RoutePoint> route)
    {
        this.agent = agent;
        this.owner = owner;
        this.pathPivot = pathPivot;
        this.turnRadSpeedDist = turnRadSpeedDist;
        this.minDistThreshold = minDistThreshold;
        this.route = route;
    }

    public Path Path { get; set; }

    public int PathById
    {
        set { throw new NotImplementedException(); }
    }

    public GameObject Receiver { get; set; }        // receiver of the route events
    public float WaitingTime { get; set; }          // pause on the route
    public float VelAlignmentFactor { get; set; }

    public float CurrentDistance { get; private set; }
    public float CurrentWantedSpeed { get; private set; }
    public float FutureWantedSpeed { get; private set; }

    public void ResetRouteAndPath(List<RoutePoint> route)
    {
        throw new NotImplementedException();
    }

    public void ResetPathPivot(Transform pivot)
    {
        pathPivot = pivot;
    }

    // returns the position to steer to
    public Vector3 Update(float dt, float speedAbs, float deceleration, float gripFactor)
    {
        throw new NotImplementedException();
    }
}
