using System.Collections.Generic;
using UnityEngine;


// Path geometry generator: the points of turns, go-tos, spirals and orbits.
// The returned arrays come from a pool; callers give them back with Clear(false, true).
// Points are made flat (turns of at most StepDeg on the radius, straights), then given their altitudes:
// from the start's towards the target's, climbing or descending at most slopeCoef.
public static class GenPathGeom
{
    public enum StdLenKind
    {
        Linear0,    // one turn step
        Linear2     // four turn steps
    }

    /// <summary>
    /// Sixteen steps make a full turn; the orbit's circle is built of 16 such points.
    /// </summary>
    const float StepDeg = 22.5f;

    /// <summary>
    /// Arrays stay in the pool for good; one with Count 0 counts as free.
    /// </summary>
    static readonly List<ArrayR<GenPointGeom>> pool = new List<ArrayR<GenPointGeom>>();


    // a pooled array: a free one (given back, so empty) or a new one
    static ArrayR<GenPointGeom> GetPooled()
    {
        // An array is only taken once it holds a point, so each caller adds its first point before
        // asking again.
        ArrayR<GenPointGeom> points = pool.Find(p => p.Count == 0);
        if (points == null)
        {
            points = new ArrayR<GenPointGeom>(0, 64);
            pool.Add(points);
        }
        return points;
    }

    // horizontal distance to level off from startDir's slope (at most slopeCoef), pitching on the radius
    public static float ComputeDistToFlat(Vector3 startDir, float radius, float slopeCoef)
    {
        // Slope is rise over horizontal run, capped at slopeCoef; the epsilon keeps a vertical
        // startDir finite.
        float slope = Mathf.Min(Mathf.Abs(startDir.y) / Mathf.Max(Useful.GetPlanarVector2D(startDir, false).magnitude, Useful.Epsilon), slopeCoef);
        // Arc length to pitch through atan(slope) on the radius: slope 0.3 on radius 100 gives 100
        // * 0.2915 = 29.15.
        return radius * Mathf.Atan(slope);
    }

    public static float GetStandardLength(StdLenKind kind, float radius)
    {
        // Arc length of one StepDeg turn: radius 100 gives 39.27, and Linear2 gives 157.08.
        float step = radius * StepDeg * Useful.ConvDegToRad;
        return kind == StdLenKind.Linear0 ? step : step * 4f;
    }

    public static ArrayR<GenPointGeom> CreateTurnPath(Vector3 startPos, Vector3 startDir, float endAltitude, Vector3 endDir,
                                                      float radius, float distPrep, float overshootDist, float slopeCoef)
    {
        ArrayR<GenPointGeom> points = StartFlat(startPos, startDir, distPrep);
        Vector3 endH = Flat(endDir);
        // Mathf.Sign(0) is 1, so an aligned or exactly reversed endDir turns right.
        float side = Mathf.Sign(Vector3.Cross(points.LastElement.V, endH).y);
        // Vector3.Angle is 0..180, so this turn never takes more than 8 steps.
        AddArc(points, side, radius, Vector3.Angle(points.LastElement.V, endH));
        // straight on until the altitude is reached, at most overshootDist
        float climb = Mathf.Max(0f, Mathf.Abs(endAltitude - startPos.y) / slopeCoef - HDistTotal(points));
        // The straight is at least one turn step, but overshootDist caps even that.
        AddStraight(points, Mathf.Min(overshootDist, Mathf.Max(GetStandardLength(StdLenKind.Linear0, radius), climb)));
        return SetAltitudes(points, startPos.y, endAltitude, slopeCoef);
    }

    public static ArrayR<GenPointGeom> CreateSpiralPath(Vector3 startPos, Vector3 startDir, float endAltitude, float side,
                                                        float radius, float distPrep, float slopeCoef)
    {
        ArrayR<GenPointGeom> points = StartFlat(startPos, startDir, distPrep);
        float climb = Mathf.Abs(endAltitude - startPos.y) / slopeCoef - HDistTotal(points);
        float stepLen = GetStandardLength(StdLenKind.Linear0, radius);
        // One step per turn-step length of climb, at least one: climb 200 with steps of 39.27
        // gives 6 steps, 135°. Long climbs pass 360° and loop.
        AddArc(points, Mathf.Sign(side), radius, Mathf.Max(1, Mathf.CeilToInt(climb / stepLen)) * StepDeg);
        return SetAltitudes(points, startPos.y, endAltitude, slopeCoef);
    }

    // a turn from the start's heading, a straight, and a turn onto endDir at endPos (the shortest of the four ways)
    public static ArrayR<GenPointGeom> CreateGoToPath(Vector3 startPos, Vector3 startDir, Vector3 endPos, Vector3 endDir,
                                                      float radius, float distPrep, float slopeCoef, bool append)
    {
        ArrayR<GenPointGeom> points = StartFlat(startPos, startDir, distPrep);
        // With no endDir, the end heading points from the prep's end to endPos.
        Vector3 p0 = points.LastElement.P, h0 = points.LastElement.V, h1 = endDir == Vector3.zero ? Flat(endPos - p0) : Flat(endDir);
        Vector3 e = new Vector3(endPos.x, p0.y, endPos.z);
        float best = float.MaxValue, bestS0 = 1f, bestS1 = 1f, bestA0 = 0f, bestA1 = 0f;
        Vector3 bestT0 = p0, bestT1 = e;
        // Bit 0 picks the first turn's side, bit 1 the last turn's.
        for (int k = 0; k < 4; k++)
        {
            float s0 = (k & 1) == 0 ? 1f : -1f, s1 = (k & 2) == 0 ? 1f : -1f;
            Vector3 c0 = p0 + Right(h0) * (s0 * radius), c1 = e + Right(h1) * (s1 * radius), d = c1 - c0;
            float dist = d.magnitude;
            // Opposite turns need an inner tangent, which doesn't exist when the circles are
            // closer than 2 radii. Same-side cases are never skipped, so a best is always found.
            if (s0 != s1 && dist < 2f * radius)
                continue;
            // the straight's direction: outer tangent when both turn the same way, else inner
            Vector3 dir = d / Mathf.Max(dist, Useful.Epsilon);
            if (s0 != s1)
                dir = Quaternion.Euler(0f, s0 * Mathf.Asin(2f * radius / dist) * Useful.ConvRadToDeg, 0f) * dir;
            Vector3 t0 = c0 - Right(dir) * (s0 * radius), t1 = c1 - Right(dir) * (s1 * radius);
            float a0 = TurnAngle(h0, dir, s0), a1 = TurnAngle(dir, h1, s1);
            // Both arcs plus the straight: arcs of 90° and 45° on radius 100 add 235.6.
            float len = radius * (a0 + a1) * Useful.ConvDegToRad + Vector3.Distance(t0, t1);
            if (len < best)
            {
                best = len; bestS0 = s0; bestS1 = s1; bestA0 = a0; bestA1 = a1; bestT0 = t0; bestT1 = t1;
            }
        }
        AddArc(points, bestS0, radius, bestA0);
        AddStraight(points, Vector3.Distance(bestT0, bestT1));
        AddArc(points, bestS1, radius, bestA1);
        GenPointGeom last = points.LastElement;
        // Puts the end exactly on e and h1, so rounding in the arc steps leaves no drift.
        last.P = e;
        last.V = h1;
        points.RemLast(1);
        points.Add(last);
        // toEnd lets the slope exceed slopeCoef so the end altitude is met.
        return SetAltitudes(points, startPos.y, endPos.y, slopeCoef, true);
    }

    // as PathsManager.GenerateOrbitPath: parallel arcs on radiusOut while too close, arcs on radiusIn until the circle
    // through the center's side, then the circle (16 points; the last links back to closePointIdx)
    public static ArrayR<GenPointGeom> CreateOrbitEx(Vector3 startPos, Vector3 startDir, Vector3 center,
                                                     float radiusIn, float radiusOut, out int closePointIdx)
    {
        ArrayR<GenPointGeom> points = GetPooled();
        Vector2 pos = new Vector2(startPos.x, startPos.z), dir = Useful.GetPlanarVector2D(startDir, true);
        Vector2 center2D = new Vector2(center.x, center.z);
        Add2D(points, pos, dir, startPos.y);
        float dot = Vector2.Dot(center2D - pos, dir), cross = Useful.Cross2D(center2D - pos, dir);
        int iMax = 100;
        if (dot > 0f && cross < radiusIn)
        {
            // The parallel arcs turn about a center radiusOut to the right.
            Vector2 orbCenterIn = pos + new Vector2(dir.y, -dir.x) * radiusOut;
            do
            {
                Vector2 turnDir = Useful.RotateVector2D(new Vector2(dir.y, -dir.x), StepDeg);
                Vector2 prevPos = pos, prevDir = dir;
                pos = orbCenterIn - turnDir * radiusOut;
                dir = new Vector2(-turnDir.y, turnDir.x);
                float prevDot = dot;
                dot = Vector2.Dot(center2D - pos, dir);
                cross = Useful.Cross2D(center2D - pos, dir);
                if (dot <= 0f)
                {
                    // Fraction of the last step where dot crossed zero, putting the point abeam
                    // the center.
                    float ratio = Mathf.Clamp01(prevDot / Vector2.Distance(prevPos, pos));
                    pos = Vector2.Lerp(prevPos, pos, ratio);
                    dir = Vector2.Lerp(prevDir, dir, ratio).normalized;
                    Add2D(points, pos, dir, center.y);
                    break;
                }
                Add2D(points, pos, dir, center.y);
            }
            while (cross < radiusIn && --iMax > 0);
        }

        // The inner arcs turn about a center radiusIn to the left.
        Vector2 centerMod = pos + new Vector2(-dir.y, dir.x) * radiusIn;
        closePointIdx = -1;
        while (--iMax > 0)
        {
            Vector2 turnDir = Useful.RotateVector2D(new Vector2(-dir.y, dir.x), -StepDeg);
            pos = centerMod - turnDir * radiusIn;
            dir = new Vector2(turnDir.y, -turnDir.x);
            float prevDot = dot;
            dot = Vector2.Dot(center2D - pos, dir);
            cross = Useful.Cross2D(center2D - pos, dir);
            // Close enough sideways and past abeam: move onto the circle around the center,
            // keeping turnDir.
            if (cross <= radiusIn && (dot >= 0f || prevDot >= 0f))
            {
                closePointIdx = points.Count;
                pos = center2D - turnDir * radiusIn;
                Add2D(points, pos, dir, center.y);
                break;
            }
            Add2D(points, pos, dir, center.y);
        }
        // 15 more points make 16 at 22.5° each, a full circle.
        for (int i = 1; i < 16; i++)
        {
            Vector2 turnDir = Useful.RotateVector2D(new Vector2(-dir.y, dir.x), -StepDeg);
            pos = center2D - turnDir * radiusIn;
            dir = new Vector2(turnDir.y, -turnDir.x);
            Add2D(points, pos, dir, center.y);
        }
        SetHDists(points);
        return points;
    }


    /* Flat pieces
     *************/

    static Vector3 Flat(Vector3 v)
    {
        return new Vector3(v.x, 0f, v.z).normalized;
    }

    static Vector3 Right(Vector3 h)
    {
        // h turned 90° clockwise seen from above: (0,0,1) gives (1,0,0).
        return new Vector3(h.z, 0f, -h.x);
    }

    // degrees turned from a to b on the side (1 right, -1 left), 0..360
    static float TurnAngle(Vector3 a, Vector3 b, float side)
    {
        float signedDeg = Vector3.Angle(a, b) * Mathf.Sign(Vector3.Cross(a, b).y);
        // A right turn of 90° taken on the left side (-1) gives 270.
        return Mathf.Repeat(side * signedDeg, 360f);
    }

    static void Add2D(ArrayR<GenPointGeom> points, Vector2 pos, Vector2 dir, float y)
    {
        points.Add(new GenPointGeom { P = new Vector3(pos.x, y, pos.y), V = new Vector3(dir.x, 0f, dir.y) });
    }

    // the start point, and the preparation straight
    static ArrayR<GenPointGeom> StartFlat(Vector3 startPos, Vector3 startDir, float distPrep)
    {
        ArrayR<GenPointGeom> points = GetPooled();
        points.Add(new GenPointGeom { P = startPos, V = Flat(startDir) });
        if (distPrep > 0f)
            AddStraight(points, distPrep);
        return points;
    }

    static void AddStraight(ArrayR<GenPointGeom> points, float dist)
    {
        GenPointGeom last = points.LastElement;
        if (dist > Useful.Epsilon)
            points.Add(new GenPointGeom { P = last.P + last.V * dist, V = last.V });
    }

    // turns by degrees on the side (1 right, -1 left), in equal steps of at most StepDeg
    static void AddArc(ArrayR<GenPointGeom> points, float side, float radius, float degrees)
    {
        GenPointGeom last = points.LastElement;
        Vector3 center = last.P + Right(last.V) * (side * radius), radial = last.P - center;
        // The 0.001 keeps an exact multiple from gaining a step: 90° gives 4 steps, 50° gives 3 of
        // 16.67°, 0° adds no point.
        int steps = Mathf.CeilToInt(degrees / StepDeg - 0.001f);
        for (int i = 1; i <= steps; i++)
        {
            // Each step rotates from the arc's start, so errors don't add up.
            Quaternion rot = Quaternion.Euler(0f, side * degrees * i / steps, 0f);
            points.Add(new GenPointGeom { P = center + rot * radial, V = rot * last.V });
        }
    }

    static float HDistTotal(ArrayR<GenPointGeom> points)
    {
        float dist = 0f;
        for (int i = 1; i < points.Count; i++)
            dist += Useful.GetPlanarVector2D(points[i].P - points[i - 1].P, false).magnitude;
        return dist;
    }

    static void SetHDists(ArrayR<GenPointGeom> points)
    {
        GenPointGeom[] data = points.GetData(false);
        for (int i = 0; i < points.Count; i++)
            data[i].HDistNext = i + 1 < points.Count ? Useful.GetPlanarVector2D(data[i + 1].P - data[i].P, false).magnitude : 0f;
    }

    // from startY towards endY at most slopeCoef, the last point at endY (onto it when toEnd: the slope left as needed)
    static ArrayR<GenPointGeom> SetAltitudes(ArrayR<GenPointGeom> points, float startY, float endY, float slopeCoef, bool toEnd = false)
    {
        SetHDists(points);
        GenPointGeom[] data = points.GetData(false);
        float total = HDistTotal(points), dist = 0f, sign = Mathf.Sign(endY - startY);
        // 100 up over a total run of 150 with slopeCoef 0.5 gives 0.667.
        float slope = toEnd ? Mathf.Max(slopeCoef, Mathf.Abs(endY - startY) / Mathf.Max(total, Useful.Epsilon)) : slopeCoef;
        for (int i = 1; i < points.Count; i++)
        {
            dist += data[i - 1].HDistNext;
            // Capped at the full difference, so points past it hold endY.
            float change = Mathf.Min(Mathf.Abs(endY - startY), slope * dist);
            data[i].P.y = startY + sign * change;
            data[i - 1].V.y = (data[i].P.y - data[i - 1].P.y) / Mathf.Max(data[i - 1].HDistNext, Useful.Epsilon);
        }
        // The end is always at endY and level.
        data[points.Count - 1].P.y = endY;
        data[points.Count - 1].V.y = 0f;
        data[0].P.y = startY;
        return points;
    }
}
