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
            Forward,    // along the path to its end, in forward gear
            Reverse,    // along the path to its end, in reverse gear
            Wait        // stopped for WaitTime seconds (0: until resumed)
        }

        public int PathId;
        public RpCategory Kind;
        public float WaitTime;

        public static RpCategory IdentifyLocationKind(string kind)
        {
            RpCategory category;
            if (!Enum.TryParse(kind, true, out category))
                Debug.LogWarning("Unknown route point kind: " + kind);
            return category;
        }

        public void SetValueStrings(string[] values, int startIdx)
        {
            if (Kind == RpCategory.Wait && values.Length > startIdx)
                WaitTime = Useful.TryParseFloat(values[startIdx]);
        }
    }

    private const float CornerAngle = 10f;  // degrees: a sharper change of heading at a point is taken at the point's speed
    private const float StopSpeed = 0.5f;   // m/s: slower, the agent has reached the end of its path

    private Path.AgentType agent;
    private GameObject owner;
    private Transform pathPivot;
    private Vector3[] turnRadSpeedDist;
    private Vector2[] radiusSpeeds;         // speed for a turn radius
    private float minDistThreshold;
    private List<RoutePoint> route;

    private int routeIdx = -1;
    private int gear = 1;                   // 1 forward, -1 reverse
    private Path path;
    private PathSegment crtSegment;         // the one the pivot is on
    private readonly List<Vector2> restrictions = new List<Vector2>();  // (distance ahead, wanted speed)

    public ChasePoint(Path.AgentType agent, GameObject owner, Transform pathPivot, Vector3[] turnRadSpeedDist,
        float minDistThreshold, List<RoutePoint> route)
    {
        this.agent = agent;
        this.owner = owner;
        this.pathPivot = pathPivot;
        this.turnRadSpeedDist = turnRadSpeedDist;
        this.minDistThreshold = minDistThreshold;
        this.route = route;

        radiusSpeeds = Array.ConvertAll(turnRadSpeedDist, v => new Vector2(v.x, v.y));
    }

    // the route's first path, once the route is known
    public Path Path
    {
        get
        {
            if (path == null && routeIdx < 0 && route.Count > 0)
                StartRoutePoint(0);
            return path;
        }
        set
        {
            path = value;
            crtSegment = path != null ? path.FirstPoint.SegmentsOut[0] : null;
        }
    }

    public int PathById
    {
        set { Path = Useful.UsePathsManager.GetPathById(value); }
    }

    public GameObject Receiver { get; set; }        // receiver of the route events
    public float WaitingTime { get; set; }          // pause on the route
    public float VelAlignmentFactor { get; set; }

    public float CurrentDistance { get; private set; }
    public float CurrentWantedSpeed { get; private set; }
    public float FutureWantedSpeed { get; private set; }

    public void ResetRouteAndPath(List<RoutePoint> route)
    {
        this.route = route;
        routeIdx = -1;
        Path = null;
        WaitingTime = 0f;
    }

    public void ResetPathPivot(Transform pivot)
    {
        pathPivot = pivot;
    }

    // returns the position to steer to
    public Vector3 Update(float dt, float speedAbs, float deceleration, float gripFactor)
    {
        if (WaitingTime > 0f)
        {
            WaitingTime -= dt;
            if (WaitingTime > 0f || !NextRoutePoint())
                return Stop(pathPivot.position);
        }

        // where the pivot is along the path
        Vector3 pivotPos = pathPivot.position;
        float rel = crtSegment.GetClosestRelative(pivotPos);
        while (rel >= 1f - Useful.Epsilon && Next(crtSegment) != null)
        {
            crtSegment = Next(crtSegment);
            rel = crtSegment.GetClosestRelative(pivotPos);
        }

        // end of the path reached (or passed) and stopped: on to the next route point
        PathPoint end = crtSegment.PointEnd;
        if (Next(crtSegment) == null && speedAbs < StopSpeed &&
            (Vector3.Distance(pivotPos, end.Position) < minDistThreshold || Vector3.Dot(pivotPos - end.Position, end.Forward) > 0f))
        {
            NextRoutePoint();
            return Stop(pivotPos);
        }

        // the chase point, far enough ahead to brake in time; the wanted speeds on the way, and as far again: each segment's
        // (turn radii, speed limit), a corner's at its point, none at the end of the path
        float decel = Mathf.Max(-deceleration, Useful.Epsilon);
        float grip = Mathf.Sqrt(gripFactor);
        float ahead = Mathf.Max(turnRadSpeedDist[0].z, speedAbs * speedAbs / (2f * decel));
        PathSegment seg = crtSegment;
        float segLen = seg.TotalLength;
        float dist = -rel * segLen;     // to the start of seg
        Vector3 target = Vector3.zero;
        bool targetFound = false;
        restrictions.Clear();
        restrictions.Add(new Vector2(0f, SegmentSpeed(seg, grip)));
        while (dist + segLen < 2f * ahead)
        {
            if (!targetFound && dist + segLen >= ahead)
            {
                target = seg.GetPosition((ahead - dist) / segLen);
                targetFound = true;
            }
            dist += segLen;
            PathSegment next = Next(seg);
            if (next == null)
            {
                restrictions.Add(new Vector2(dist, 0f));
                if (!targetFound)
                {
                    ahead = dist;
                    target = seg.PointEnd.Position;
                    targetFound = true;
                }
                break;
            }
            if (Vector3.Angle(seg.GetApproxNormalDirection(1f), next.GetApproxNormalDirection(0f)) > CornerAngle)
                restrictions.Add(new Vector2(dist, turnRadSpeedDist[0].y * grip));
            seg = next;
            segLen = seg.TotalLength;
            restrictions.Add(new Vector2(dist, SegmentSpeed(seg, grip)));
        }
        if (!targetFound)
            target = seg.GetPosition((ahead - dist) / segLen);

        // allowed now: braking to each wanted speed in time; at the chase point: the same, as seen from there
        CurrentDistance = ahead;
        CurrentWantedSpeed = FutureWantedSpeed = float.PositiveInfinity;
        foreach (Vector2 r in restrictions)
        {
            CurrentWantedSpeed = Mathf.Min(CurrentWantedSpeed, Mathf.Sqrt(r.y * r.y + 2f * decel * r.x));
            FutureWantedSpeed = Mathf.Min(FutureWantedSpeed, Mathf.Sqrt(Mathf.Max(0f, r.y * r.y - 2f * decel * (ahead - r.x))));
        }
        return target;
    }

    private static PathSegment Next(PathSegment segment)
    {
        PathSegment[] outs = segment.PointEnd.SegmentsOut;
        return outs.Length > 0 ? outs[0] : null;
    }

    // wanted speed along a segment: from its tightest turn radius (less with less grip), within its speed limit
    private float SegmentSpeed(PathSegment segment, float grip)
    {
        float radius = Mathf.Min(segment.TurnRadStart, segment.TurnRadEnd);
        float turnSpeed = float.IsPositiveInfinity(radius) ? radius : Useful.GetOutputFromGraph(radius, radiusSpeeds) * grip;
        return Mathf.Min(turnSpeed, segment.GetSpeedLimit(PathSegment.ParamKind.Road));
    }

    private Vector3 Stop(Vector3 pivotPos)
    {
        CurrentDistance = CurrentWantedSpeed = FutureWantedSpeed = 0f;
        return pivotPos;
    }

    // the current route point is done: the receiver hears of it, the next one starts; false at the route's end
    private bool NextRoutePoint()
    {
        if (Receiver != null)
            Receiver.SendMessage("OnRoutePointReached", routeIdx, SendMessageOptions.DontRequireReceiver);
        StartRoutePoint(routeIdx + 1);
        return path != null;
    }

    // a wait, or a path to drive in its gear (the owner hears of a change of gear)
    private void StartRoutePoint(int idx)
    {
        routeIdx = idx;
        if (idx >= route.Count)
        {
            Path = null;
            return;
        }
        RoutePoint rp = route[idx];
        if (rp.Kind == RoutePoint.RpCategory.Wait)
        {
            WaitingTime = rp.WaitTime > 0f ? rp.WaitTime : float.PositiveInfinity;
            return;
        }
        PathById = rp.PathId;
        int newGear = rp.Kind == RoutePoint.RpCategory.Reverse ? -1 : 1;
        if (newGear != gear)
        {
            gear = newGear;
            owner.SendMessage("OnForwardReverse", gear, SendMessageOptions.DontRequireReceiver);
        }
    }
}
