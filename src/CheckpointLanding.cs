using UnityEngine;
using System;

public class CheckpointLanding : Checkpoint
{
    public bool GroundOnly;
    public bool StopToCollect;
    public float MaxSpeedToCollect;

    public bool Visible
    {
        set { throw new NotImplementedException(); }
    }

    public static CheckpointLanding Create(int id, Vector3 pos, Quaternion rot, Checkpoint previous, Mission mission,
        float size, GameObject model)
    {
        throw new NotImplementedException();
    }

    public void SetLength(float length)
    {
        throw new NotImplementedException();
    }

    public void SetWidth(float width)
    {
        throw new NotImplementedException();
    }
}
