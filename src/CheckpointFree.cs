using UnityEngine;

/// <summary>
/// A free-flight checkpoint, placed by the player: a sphere of its size, passed in any direction.
/// </summary>
public class CheckpointFree : Checkpoint
{
    public static CheckpointFree Create(int id, Vector3 pos, Quaternion rot, Checkpoint previous, Mission mission,
        float size, GameObject model)
    {
        CheckpointFree cp = Create<CheckpointFree>(id, pos, rot, previous, mission, size, model);
        cp.TypeCheckpoint = CheckType.Ring;
        return cp;
    }

    protected override bool IsInside(Vector3 local)
    {
        return local.magnitude <= Size;
    }
}
