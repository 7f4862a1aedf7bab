using System;
using UnityEngine;


public class PathSegment : MonoBehaviour
{
    public enum SegmentType
    {
        Turn,
        Spiral,
        Transition,
        GoToPoint
    }

    public enum ParamKind
    {
        NoCollisionCheck,
        Flight
    }

    public sealed class Param
    {
        public ParamKind Kind;
        public string Value;

        public Param(ParamKind kind, string value)
        {
            Kind = kind;
            Value = value;
        }
    }

    public PathPoint PointStart;
    public PathPoint PointEnd;
    public bool Curved;     // from the start point's heading to the end point's, else straight

    const int CurveSteps = 16;

    public Vector3 Forward { get { return transform.forward; } }

    public float TotalLength
    {
        get
        {
            if (!Curved)
                return Vector3.Distance(PointStart.Position, PointEnd.Position);
            float length = 0f;
            Vector3 prev = PointStart.Position;
            for (int i = 1; i <= CurveSteps; i++)
            {
                Vector3 pos = GetPosition((float)i / CurveSteps);
                length += Vector3.Distance(prev, pos);
                prev = pos;
            }
            return length;
        }
    }
    public float TurnRadStart { get { throw new NotImplementedException(); } }
    public float TurnRadEnd { get { throw new NotImplementedException(); } }


    // relative: 0..1 along the segment
    public Vector3 GetPosition(float relative)
    {
        Vector3 p0 = PointStart.Position, p1 = PointEnd.Position;
        if (!Curved)
            return Vector3.Lerp(p0, p1, relative);
        // cubic Hermite curve, the points' headings scaled by the chord
        float t = relative, t2 = t * t, t3 = t2 * t, chord = Vector3.Distance(p0, p1);
        return p0 * (2f * t3 - 3f * t2 + 1f) + PointStart.Forward * (chord * (t3 - 2f * t2 + t)) +
               p1 * (3f * t2 - 2f * t3) + PointEnd.Forward * (chord * (t3 - t2));
    }

    // the unit direction along the segment there
    public Vector3 GetApproxNormalDirection(float relative)
    {
        if (!Curved)
            return Forward;
        return (GetPosition(Mathf.Min(1f, relative + 0.01f)) - GetPosition(Mathf.Max(0f, relative - 0.01f))).normalized;
    }

    public void SetParams(Param param)
    {
        throw new NotImplementedException();
    }

    public void AppendModifyParams(Param param)
    {
        throw new NotImplementedException();
    }

    public static void RefreshGizmosScale(float pointScale, float tubeScale)
    {
        throw new NotImplementedException();
    }
}
