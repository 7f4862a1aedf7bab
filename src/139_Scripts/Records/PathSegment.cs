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

    public Vector3 Forward { get { return transform.forward; } }
    public float TotalLength { get { throw new NotImplementedException(); } }
    public float TurnRadStart { get { throw new NotImplementedException(); } }
    public float TurnRadEnd { get { throw new NotImplementedException(); } }


    // relative: 0..1 along the segment
    public Vector3 GetPosition(float relative)
    {
        throw new NotImplementedException();
    }

    public Vector3 GetApproxNormalDirection(float relative)
    {
        throw new NotImplementedException();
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
