using UnityEngine;
using System;

// Parachute of a person or of a cargo item.
public class Parachute : MonoBehaviour
{
    public enum ParachuteState
    {
        Packed,
        Opening,
        Deployed
    }

    public ParachuteState CrtState { get; private set; }

    public void Deploy()
    {
        throw new NotImplementedException();
    }

    // true when landed
    public bool UpdateState(float dt, float move, float strafe, float turn)
    {
        throw new NotImplementedException();
    }

    public void DeflateCleanup(bool immediate)
    {
        throw new NotImplementedException();
    }
}
