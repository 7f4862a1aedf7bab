using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;


/// <summary>
/// A directed edge between two path points, straight or a Hermite curve. The relative position 0..1
/// follows the curve parameter, not the distance travelled.
/// </summary>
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
        Flight,     // value: speed limit (km/h) for aircraft
        Road        // value: speed limit (km/h) for vehicles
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
    public List<Param> Params = new List<Param>();

    /// <summary>
    /// Chords used to approximate a curve for its length, its closest point and the gizmos.
    /// </summary>
    const int CurveSteps = 16;

    public Vector3 Forward { get { return transform.forward; } }

    public float TotalLength { get { return Length(0f, 1f); } }

    // mean turn radius over the first and the second half (infinite when straight)
    public float TurnRadStart { get { return TurnRadius(0f, 0.5f); } }
    public float TurnRadEnd { get { return TurnRadius(0.5f, 1f); } }

    float TurnRadius(float from, float to)
    {
        float angle = Vector3.Angle(GetApproxNormalDirection(from), GetApproxNormalDirection(to)) * Useful.ConvDegToRad;
        // Radius is arc length over heading change, e.g. 50 m turning 90° (1.571 rad) gives about
        // 31.8 m. Epsilon keeps a straight stretch from dividing by zero.
        return angle < Useful.Epsilon ? float.PositiveInfinity : Length(from, to) / angle;
    }

    // along the segment between two relative locations
    float Length(float from, float to)
    {
        Vector3 p0 = PointStart.Position, p1 = PointEnd.Position;
        if (!Curved)
            return (to - from) * Vector3.Distance(p0, p1);
        Vector3 dir0 = PointStart.Forward, dir1 = PointEnd.Forward, prev = Hermite(p0, dir0, p1, dir1, from);
        // Chords are in proportion to the span, e.g. 0..0.5 uses 8 of the 16.
        int steps = Mathf.CeilToInt(CurveSteps * (to - from));
        float length = 0f;
        for (int i = 1; i <= steps; i++)
        {
            Vector3 pos = Hermite(p0, dir0, p1, dir1, Mathf.Lerp(from, to, (float)i / steps));
            length += Vector3.Distance(prev, pos);
            prev = pos;
        }
        return length;
    }

    // relative: 0..1 along the segment
    public Vector3 GetPosition(float relative)
    {
        if (!Curved)
            return Vector3.Lerp(PointStart.Position, PointEnd.Position, relative);
        return Hermite(PointStart.Position, PointStart.Forward, PointEnd.Position, PointEnd.Forward, relative);
    }

    // cubic Hermite curve from p0 heading dir0 to p1 heading dir1, the headings scaled by the chord
    public static Vector3 Hermite(Vector3 p0, Vector3 dir0, Vector3 p1, Vector3 dir1, float t)
    {
        float t2 = t * t, t3 = t2 * t, chord = Vector3.Distance(p0, p1);
        // Scaling the unit headings by the chord keeps the curve's shape the same at any distance
        // between the points.
        return p0 * (2f * t3 - 3f * t2 + 1f) + dir0.normalized * (chord * (t3 - 2f * t2 + t)) +
               p1 * (3f * t2 - 2f * t3) + dir1.normalized * (chord * (t3 - t2));
    }

    // relative location (0..1) of the point of the segment closest to pos
    public float GetClosestRelative(Vector3 pos)
    {
        int steps = Curved ? CurveSteps : 1;
        float best = float.MaxValue, relative = 0f;
        Vector3 a = PointStart.Position, dir0 = PointStart.Forward, p1 = PointEnd.Position, dir1 = PointEnd.Forward, p0 = a;
        for (int i = 0; i < steps; i++)
        {
            Vector3 b = Curved ? Hermite(p0, dir0, p1, dir1, (i + 1f) / steps) : p1, ab = b - a;
            // The Epsilon floor avoids dividing by zero when two samples coincide.
            float u = Mathf.Clamp01(Vector3.Dot(pos - a, ab) / Mathf.Max(ab.sqrMagnitude, Useful.Epsilon));
            float dist = (a + ab * u - pos).sqrMagnitude;
            if (dist < best)
            {
                best = dist;
                // Chord index plus fraction, e.g. chord 3 at u = 0.5 gives 3.5 / 16, about 0.219.
                relative = (i + u) / steps;
            }
            a = b;
        }
        return relative;
    }

    // the unit direction along the segment there
    public Vector3 GetApproxNormalDirection(float relative)
    {
        if (!Curved)
            return Forward;
        // The difference is one-sided at 0 and 1, and it is the zero vector if both samples
        // coincide.
        return (GetPosition(Mathf.Min(1f, relative + 0.01f)) - GetPosition(Mathf.Max(0f, relative - 0.01f))).normalized;
    }

    // the segment's params become this one (copied: the caller re-uses it)
    public void SetParams(Param param)
    {
        Params.Clear();
        Params.Add(new Param(param.Kind, param.Value));
    }

    // adds this param, or changes the value of the one of its kind
    public void AppendModifyParams(Param param)
    {
        Param own = Params.Find(p => p.Kind == param.Kind);
        if (own != null)
            own.Value = param.Value;
        else
            Params.Add(new Param(param.Kind, param.Value));
    }

    // m/s, infinite when none
    public float GetSpeedLimit(ParamKind kind)
    {
        Param param = Params.Find(p => p.Kind == kind);
        float kmph;
        // A missing or unparsable value means no limit. The invariant culture reads "90" the same
        // in any locale, and it gives 25 m/s.
        if (param == null || !float.TryParse(param.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out kmph))
            return float.PositiveInfinity;
        return kmph * Useful.ConvKmHToMS;
    }

    public static float GizmosTubeScale = 1f;      // the editor's dotted tube (PathsManager.GizmosScale)

    public static void RefreshGizmosScale(float pointScale, float tubeScale)
    {
        GizmosTubeScale = tubeScale;
    }

    void OnDrawGizmos()
    {
        // Only the inner samples are drawn; the end points are drawn by PathPoint.
        for (int i = 1; i < CurveSteps; i++)
            Gizmos.DrawSphere(GetPosition((float)i / CurveSteps), GizmosTubeScale);
    }
}
