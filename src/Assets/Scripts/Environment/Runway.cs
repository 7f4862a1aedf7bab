/*
 * Describes one runway as a main path and an optional back path, with approach points, length and
 * width. OneTimeInit fills in the length from the path segments when it is not set.
 * GetFartherApproachSegment walks back along the segments that lead into the runway to find a
 * point some distance out. TurnLightsOn adds edge, centre and end lights to the world.
 * NumTotalLights must match the number of lights TurnLightsOn adds.
 */
using UnityEngine;
using System;

// defines runway details

public class Runway : MonoBehaviour
{
    public const float DistToTouchDownLoc = 310f;   // this could be touchdown locator distance

    private const float SizeLightsEdge = 1.5f;
    private const float SizeLightsCenter = 1.4f;
    private const float SizeLightsEnds = 1f;

    private const float SpacingLightsEdge = 60f;
    private const float SpacingLightsCenter = 30f;
    private const float SpacingLightsEnds = 3f;
    /// <summary>
    /// Each end bar has this many lights on each side of the centreline.
    /// </summary>
    private const int NumLightsEnds = 4;

    static private readonly Color ColorLights = Color.white;
    static private readonly Color BackColorLights = Useful.ChangeColorElements(ColorLights, Useful.ColorElemName.A, 0.3f);
    static private readonly Color BackCenterColorLights = Useful.ChangeColorElements(ColorLights, Useful.ColorElemName.A, 0.1f);

    static private readonly Color ColorLightsEnds = Color.green;
    static private readonly Color BackColorLightsEnds = Useful.ChangeColorElements(ColorLightsEnds, Useful.ColorElemName.A, 0.3f);


    // ---------------------------------------------------
    // MANDATORY INSPECTOR ASSIGNMENTS

    public string MainName;
    public string BackName;

    public Path MainDir;
    public Path BackDir;

    [Space(5)]
    public Approach[] Approaches;

    [Space(5)]
    public float Length;
    public float HalfWidth;
    public float LightYOffset = -0.6f;

    public enum ApproachType { Final, Entry, StartFF }

    public int NumTotalLights
    {
        get
        {
            // Edge lights on both sides (divs + 1 each), centre lights (divs + 1), and 16 end
            // lights (4 per side × 2 sides × 2 ends). For example, Length 3000 gives 50 edge
            // divisions and 100 centre divisions, so 51 + 51 + 101 + 16 = 219.
            return NumDivEdgeLights + 1 + NumDivEdgeLights + 1 + NumDivCenterLights + 1 + 16;
        }
    }

    public int NumDivEdgeLights
    {
        get
        {
            return Mathf.CeilToInt(Length / SpacingLightsEdge);
        }
    }

    public int NumDivCenterLights
    {
        get
        {
            return Mathf.CeilToInt(Length / SpacingLightsCenter);
        }
    }

    [Serializable]
    public sealed class Approach
    {
        public ApproachType TypeApproach;

        public PathSegment Segment;     // on which segment the approach lies
        public float RelativeLocation;  // location on segment between 0 and 1

        public float Parameter;     // tweaking

        public Vector3 Location { get { return Segment.GetPosition(RelativeLocation); } }
        public Vector3 Direction { get { return Segment.GetApproxNormalDirection(RelativeLocation); } }

        public bool IsValidApproachFor(Vector3 posAircraft, Vector3 dirAircraft)
        {
            // Entry approaches always qualify, Final approaches need an angle check, and StartFF
            // never qualifies.
            if (TypeApproach == ApproachType.Entry) return true;

            if (TypeApproach == ApproachType.Final)
            {
                Vector3 dir = Direction;
                // Both the aircraft's heading and the bearing from the aircraft to the approach
                // point must be within Parameter degrees of the approach direction.
                return Vector3.Angle(dir, dirAircraft) <= Parameter &&
                    Vector3.Angle(dir, Location - posAircraft) <= Parameter;
            }

            return false;
        }
    }

    // ------------------------------------------------
    // ONE TIME INIT

    public void OneTimeInit()
    {
        // A length of zero or less is replaced by the sum of the first two segments leaving the
        // main path's first point.
        if (Length <= 0)
        {
            PathSegment seg0 = MainDir.FirstPoint.SegmentsOut[0];
            Length = seg0.TotalLength;
            Length += seg0.PointEnd.SegmentsOut[0].TotalLength;
        }
    }

    // -----------------------------------------------

    public PathSegment GetFartherApproachSegment(bool mainDir, ref float dist)
    {
        Path path = mainDir ? MainDir : BackDir;
        // With no back path it returns null and leaves dist unchanged.
        if (path == null) return null;

        PathSegment rwySegm = path.FirstPoint.SegmentsOut[0];
        PathSegment seg = rwySegm;

        // Looks at the first segment other than the runway itself that enters the runway segment's
        // end point. If there is none, the runway segment is returned.
        foreach (PathSegment pathIn in rwySegm.PointEnd.SegmentsIn)
        {
            if (pathIn != rwySegm)
            {
                seg = pathIn;

                while (true)
                {
                    // Walks back through the segments, subtracting each length, until dist is used
                    // up or no segment leads in.
                    dist -= seg.TotalLength;
                    if (dist <= 0)
                    {
                        break;
                    }

                    if (seg.PointStart.SegmentsIn.Length > 0)
                    {
                        seg = seg.PointStart.SegmentsIn[0];
                    }
                    else
                    {
                        break;
                    }
                }

                break;
            }
        }

        // The returned dist is how far past the returned segment's start the target lies. For
        // example, 500 across segments of 300 then 400 leaves -200, so 200 is returned for the
        // second segment. If the chain runs out first, 0 is returned.
        dist = Mathf.Max(0f, -dist);
        return seg;
    }


    public void TurnLightsOn(WorldContainer world)
    {
        PathPoint point = MainDir.FirstPoint;
        // Positions are made relative to world.Origin and lowered by LightYOffset.
        Vector3 pos = point.Position + Vector3.up * LightYOffset - world.Origin;
        Vector3 dir = point.SegmentsOut[0].Forward;
        Vector3 rt = point.SegmentsOut[0].transform.right;

        int divs = NumDivEdgeLights;
        // step is Length / divs, so the first and last stations sit exactly on the threshold and
        // the far end.
        float step = Length / divs;
        for (int ix = 0; ix <= divs; ix++)
        {
            Vector3 divPos = pos + dir * (ix * step);
            world.AddSignalLight(divPos + rt * HalfWidth, SizeLightsEdge, ColorLights, BackColorLights);
            world.AddSignalLight(divPos - rt * HalfWidth, SizeLightsEdge, ColorLights, BackColorLights);
        }

        divs = NumDivCenterLights;
        step = Length / divs;
        for (int ix = 0; ix <= divs; ix++)
        {
            world.AddSignalLight(pos + dir * (ix * step), SizeLightsCenter, ColorLights, BackCenterColorLights);
        }

        for (int ix = 0; ix < NumLightsEnds; ix++)
        {
            // Lateral offsets are HalfWidth, then HalfWidth - 3, - 6 and - 9.
            step = HalfWidth - ix * SpacingLightsEnds;

            // One green bar sits SpacingLightsEnds before the start, and the other sits the same
            // distance past the end.
            Vector3 destPos = pos - dir * SpacingLightsEnds;
            world.AddSignalLight(destPos + rt * step, SizeLightsEnds, ColorLightsEnds, BackColorLightsEnds);
            world.AddSignalLight(destPos - rt * step, SizeLightsEnds, ColorLightsEnds, BackColorLightsEnds);



            destPos = pos + dir * (Length + SpacingLightsEnds);
            world.AddSignalLight(destPos + rt * step, SizeLightsEnds, ColorLightsEnds, BackColorLightsEnds);
            world.AddSignalLight(destPos - rt * step, SizeLightsEnds, ColorLightsEnds, BackColorLightsEnds);

        }
    }
}
