using UnityEngine;

/// <summary>
/// A landing strip: collected on the ground within its length and width, slow enough, stopped when asked.
/// An aircraft's landing, or (GroundOnly) a ground vehicles' arrival or stop zone.
/// </summary>
public class CheckpointLanding : Checkpoint
{
    public bool GroundOnly;             // for ground vehicles only, not aircraft
    public bool StopToCollect;
    public float MaxSpeedToCollect;     // m/s, 0: any
    public float Length = 200f;
    public float Width = 40f;

    public const float StopSpeed = 0.5f;        // m/s
    public const float GroundTolerance = 1.5f;  // m, a vehicle's pivot above the ground

    public static CheckpointLanding Create(int id, Vector3 pos, Quaternion rot, Checkpoint previous, Mission mission,
        float size, GameObject model)
    {
        CheckpointLanding cp = Create<CheckpointLanding>(id, pos, rot, previous, mission, size, model);
        cp.TypeCheckpoint = CheckType.Landing;
        return cp;
    }

    public void SetLength(float length)
    {
        Length = length;
    }

    public void SetWidth(float width)
    {
        Width = width;
    }

    public override bool IsUsableBy(PhysTypeSystem type)
    {
        return GroundOnly ? type != PhysTypeSystem.Aircraft : type == PhysTypeSystem.Aircraft;
    }

    // on the strip, up to Size above it
    protected override bool IsInside(Vector3 local)
    {
        return Mathf.Abs(local.x) <= Width * 0.5f && Mathf.Abs(local.z) <= Length * 0.5f && Mathf.Abs(local.y) <= Size;
    }

    protected override bool CanCollect(PhysSystem ps)
    {
        AircraftPhysics aircraft = ps as AircraftPhysics;
        bool onGround = (aircraft != null) ? aircraft.IsGrounded : ps.GroundDist < GroundTolerance;
        float speed = ps.Velo;
        return onGround && (MaxSpeedToCollect <= 0f || speed <= MaxSpeedToCollect) && (!StopToCollect || speed <= StopSpeed);
    }

    protected override float ApproxRadius
    {
        get { return Mathf.Max(Length, Width) * 0.5f; }
    }
}
