using System;
using UnityEngine;


public class HeadsUpDisplay : MonoBehaviour
{
    public GameObject HUDContainer;

    [Space(5.0f)]
    public float GyroTapeMaxMoveIntervals;
    public int GyroTapeValPerInterval;
    public int GyroTapeTextMidLineIdx;


    public void SetGyroParams(float maxMoveIntervals, int valPerInterval, int textMidLineIdx, float scale)
    {
        throw new NotImplementedException();
    }

    public void LinkToAircraft(AircraftPhysics aircraft)
    {
        throw new NotImplementedException();
    }
}
