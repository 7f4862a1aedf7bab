using UnityEngine;
using System;
using System.Collections.Generic;

// AI pilot and autopilot of an aircraft: it flies while Active (an AI aircraft; the autopilot mode, until the pilot's
// input is active again) or, ExclusiveWhenActive, while its pilot's input is on ExternalInput (a route given by the
// mission, until the pilot takes over after take-off). Along its Route's paths (their points in turn, Forward route
// points), then holding the heading and altitude it had when it started: full throttle on the ground, the nose up at
// the control speed, banked turns within FlightCentrifugalGLimit.
public class AircraftAIInput : MonoBehaviour
{
    public float Aggressivity;              // 0..1: the share of the bank limit used
    public float FlightCentrifugalGLimit;   // g of the turns (0: 1 g)
    [Space(5)]
    public List<ChasePoint.RoutePoint> Route;
    public float CruiseThrottle = 0.8f;
    public float ClimbHeight = 150f;        // m above the start, when it starts on the ground
    public float ReachedDist = 150f;        // m: a path point reached
    public float OverrideHeight = 30f;      // m above the ground it started from: taken off

    public int MissionObjectUniqueId { get; set; }
    public bool CanAutoReturn { get; set; }
    // the user input is off while the AI is active (its panel says so until the pilot can take over)
    public bool ExclusiveWhenActive
    {
        get { return exclusiveWhenActive; }
        set
        {
            exclusiveWhenActive = value;
            if (value)
                GetComponent<AircraftUserInput>().StateUI = ControlStatusUI.ExclusiveAI;
        }
    }

    private AircraftPhysics aircraft;
    private AircraftUserInput userInput;
    private bool active, exclusiveWhenActive;
    private bool flying;                    // the hold values taken
    private float holdHeading, holdAltitude, groundHeight = float.MinValue;
    private int routeIdx;
    private PathPoint crtPoint;

    public bool Active
    {
        set { active = value; }
    }

    // the pilot may take the controls back: the aircraft has taken off (or started in flight)
    public bool CanOverrideNow
    {
        get { return flying && !aircraft.IsGrounded && transform.position.y > groundHeight + OverrideHeight; }
    }

    public bool AutoPilotModeInUse
    {
        get { return active && userInput != null && userInput.State == ControlStatus.ExternalInput; }
    }

    bool IsFlying
    {
        get { return active || ExclusiveWhenActive && userInput.State == ControlStatus.ExternalInput; }
    }

    // a VTOL in the air with its thrust turned up
    VTOLPhysics Hovering
    {
        get { VTOLPhysics vtol = aircraft as VTOLPhysics; return vtol != null && vtol.NormalizedTgtThrustAng > 0f && !aircraft.IsGrounded ? vtol : null; }
    }

    void Awake()
    {
        aircraft = GetComponent<AircraftPhysics>();
        userInput = GetComponent<AircraftUserInput>();
    }

    void FixedUpdate()
    {
        if (userInput != null && userInput.State == ControlStatus.Active)
            active = exclusiveWhenActive = false;   // the pilot took over
        if (! IsFlying)
        {
            flying = false;
            return;
        }
        if (! flying)
        {
            flying = true;
            holdHeading = transform.eulerAngles.y;
            bool onGround = aircraft.Velocity.magnitude < aircraft.ControlSpeed && Hovering == null;   // not set in flight, nor hovering
            holdAltitude = transform.position.y + (onGround ? ClimbHeight : 0f);
            if (onGround)
                groundHeight = transform.position.y;
        }

        // target: the route's next point, else the hold values
        Vector3 pos = transform.position;
        float tgtHeading = holdHeading, tgtAltitude = holdAltitude;
        PathPoint point = NextPoint(pos);
        if (point != null)
        {
            Vector3 toPoint = point.Position - pos;
            tgtHeading = Mathf.Atan2(toPoint.x, toPoint.z) * Mathf.Rad2Deg;
            tgtAltitude = Mathf.Max(point.Position.y, holdAltitude);
            holdHeading = tgtHeading;
        }
        float headingErr = Mathf.DeltaAngle(transform.eulerAngles.y, tgtHeading);

        if (aircraft.IsGrounded)
        {
            float pitchUp = aircraft.Velocity.magnitude > aircraft.ControlSpeed ? -0.6f : 0f;
            aircraft.ReceiveInputs(pitchUp, 0f, Mathf.Clamp(headingErr / 20f, -1f, 1f), 1f, 0f);
            return;
        }
        float bankLimit = Mathf.Atan(FlightCentrifugalGLimit > 0f ? FlightCentrifugalGLimit : 1f) * Mathf.Rad2Deg * Mathf.Lerp(0.5f, 1f, Aggressivity);
        bool nearGround = pos.y < groundHeight + OverrideHeight;     // wings level, nose up 6° at most: clear of the ground
        float tgtBank = nearGround ? 0f : Mathf.Clamp(headingErr * 1.5f, -bankLimit, bankLimit);
        float roll = Mathf.Clamp((tgtBank + aircraft.RollAngle * Mathf.Rad2Deg) / 30f, -1f, 1f);
        float tgtVSpeed = Mathf.Clamp((tgtAltitude - pos.y) * 0.2f, -10f, 10f);
        float pitch = Mathf.Clamp((aircraft.Velocity.y - tgtVSpeed) * 0.1f, -1f, 1f);
        if (nearGround)
            pitch = Mathf.Max(pitch, Mathf.Clamp((-aircraft.PitchAngle * Mathf.Rad2Deg - 6f) * 0.2f, -1f, 1f));
        VTOLPhysics hover = Hovering;     // its throttle orders the climb
        float throttle = hover != null ? VTOLPhysics.HoverThrottle + tgtVSpeed / (2f * hover.MaxHoverClimb) : tgtAltitude > pos.y + 20f ? 1f : CruiseThrottle;
        aircraft.ReceiveInputs(pitch, roll, 0f, throttle, 0f);
    }

    // the route's point to fly to (the paths of its Forward points in turn, a point reached or passed; on a closed path
    // once round at most), null at its end
    PathPoint NextPoint(Vector3 pos, HashSet<PathPoint> passed = null)
    {
        while (crtPoint == null && routeIdx < Route.Count)
        {
            ChasePoint.RoutePoint rp = Route[routeIdx++];
            if (rp.Kind == ChasePoint.RoutePoint.RpCategory.Forward)
                crtPoint = Useful.UsePathsManager.GetPathById(rp.PathId).FirstPoint;
        }
        if (crtPoint != null && (passed == null || !passed.Contains(crtPoint)) && ((crtPoint.Position - pos).magnitude < ReachedDist || Vector3.Dot(crtPoint.Position - pos, transform.forward) < 0f))
        {
            passed = passed ?? new HashSet<PathPoint>();
            passed.Add(crtPoint);
            crtPoint = crtPoint.SegmentsOut.Length > 0 ? crtPoint.SegmentsOut[0].PointEnd : null;
            return NextPoint(pos, passed);
        }
        return crtPoint;
    }
}
