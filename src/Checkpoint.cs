using UnityEngine;
using System;

public class Checkpoint : MonoBehaviour
{
    public enum CheckType
    {
        Ring,
        Flag,
        Trigger,
        Landing
    }

    public enum Collected
    {
        TBD,
        Success,
        Fail
    }

    public CheckType TypeCheckpoint;
    public int Id;              // unique in its mission
    public bool IsSilent;       // persistent data, not a real checkpoint
    public Checkpoint Previous; // in the route chain

    public Collected IsCollected { get; protected set; }

    public bool IsUsableBy(PhysTypeSystem type)
    {
        throw new NotImplementedException();
    }

    public void SetMarkerObject(GameObject prefab)
    {
        throw new NotImplementedException();
    }

    public void SetNextState(bool reset)
    {
        throw new NotImplementedException();
    }

    public void ChangeVisibility(bool visible)
    {
        throw new NotImplementedException();
    }

    public Collected CheckCollected(PhysSystem[] controllables, int layerMask)
    {
        throw new NotImplementedException();
    }

    public bool DirectionIntersectApprox(Vector3 origin, Vector3 dirNormal, ref float minDist)
    {
        throw new NotImplementedException();
    }
}
