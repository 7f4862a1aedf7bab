using UnityEngine;
using System;

public class CheckpointFree : Checkpoint
{
    public static CheckpointFree Create(int id, Vector3 pos, Quaternion rot, Checkpoint previous, Mission mission,
        float size, GameObject model)
    {
        throw new NotImplementedException();
    }
}
