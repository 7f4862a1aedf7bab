using UnityEngine;
using System;
using System.Collections.Generic;

// AI pilot and autopilot of an aircraft
public class AircraftAIInput : MonoBehaviour
{
    public float Aggressivity;
    public float FlightCentrifugalGLimit;
    [Space(5)]
    public List<ChasePoint.RoutePoint> Route;

    public int MissionObjectUniqueId { get; set; }
    public bool CanAutoReturn { get; set; }
    public bool ExclusiveWhenActive { get; set; }   // the user input is off while the AI is active

    private bool active;

    public bool Active
    {
        set { active = value; }
    }

    public bool CanOverrideNow
    {
        get { throw new NotImplementedException(); }
    }

    // the AI flies this aircraft
    public bool AutoPilotModeInUse
    {
        get { return active; }
    }
}
