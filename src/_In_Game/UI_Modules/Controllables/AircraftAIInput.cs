using UnityEngine;
using System;
using System.Collections.Generic;

// AI pilot and autopilot of an aircraft: it flies while Active (an AI aircraft; the autopilot mode, until the pilot's
// input is active again) or, ExclusiveWhenActive, while its pilot's input is on ExternalInput (a route given by the
// mission, until the pilot takes over after take-off). Along its Route's paths (their points in turn, Forward route
// points), then holding the heading and altitude it had when it started: full throttle on the ground, the nose up at
// the control speed, banked turns within FlightCentrifugalGLimit. With CanAutoReturn, the autopilot in flight flies back
// to the start airport (the nearest at start) along a go-to path onto its nearest runway, lands and brakes to a stop.
public class AircraftAIInput : MonoBehaviour
{
    /// <summary>
    /// Through Lerp(0.5, 1), 0 uses half the bank limit and 1 all of it.
    /// </summary>
    public float Aggressivity;              // 0..1: the share of the bank limit used
    public float FlightCentrifugalGLimit;   // g of the turns (0: 1 g)
    [Space(5)]
    public List<ChasePoint.RoutePoint> Route;
    public float CruiseThrottle = 0.8f;
    public float ClimbHeight = 150f;        // m above the start, when it starts on the ground
    public float ReachedDist = 150f;        // m: a path point reached
    public float OverrideHeight = 30f;      // m above the ground it started from: taken off
    public float ReturnSpeed = 65f;         // m/s held by the throttle along the return path
    public float FlareHeight = 15f;         // m above the threshold: the return path's end, then the landing sink
    public float GearDownHeight = 150f;     // m above the return path's end: gear and flaps down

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
    /// <summary>
    /// Starting at MinValue, the height check in CanOverrideNow passes at once for an aircraft that
    /// started in flight.
    /// </summary>
    private float holdHeading, holdAltitude, groundHeight = float.MinValue;
    private int routeIdx;
    private PathPoint crtPoint;
    private Airport startAirport;
    private Path returnPath;
    private Vector3 landingPos, landingDir;     // the return path's end (above the threshold), the runway's way

    public bool Active
    {
        set { active = value; }
    }

    // the pilot may take the controls back: the aircraft has taken off (or started in flight)
    public bool CanOverrideNow
    {
        // Needs the hold values taken, no wheel contact, and OverrideHeight above the ground
        // height: 30 m at the default.
        get { return flying && !aircraft.IsGrounded && transform.position.y > groundHeight + OverrideHeight; }
    }

    public bool AutoPilotModeInUse
    {
        get { return active && userInput != null && userInput.State == ControlStatus.ExternalInput; }
    }

    bool IsFlying
    {
        // && binds before ||, so either Active alone or the exclusive AI with the pilot's input on
        // ExternalInput.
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

    void Start()
    {
        // The nearest airport is found by squared distance; startAirport stays null when there are
        // no airports.
        if (CanAutoReturn)
            foreach (Airport airport in Useful.UseWorldContainer.Airports)
                if (startAirport == null || (airport.transform.position - transform.position).sqrMagnitude < (startAirport.transform.position - transform.position).sqrMagnitude)
                    startAirport = airport;
    }

    void OnDestroy()
    {
        if (returnPath != null)
            Useful.UsePathsManager.DestroyAndRemovePath(returnPath);
    }

    void FixedUpdate()
    {
        // A pilot in control clears both flags, so the AI stops at once and does not resume by
        // itself.
        if (userInput != null && userInput.State == ControlStatus.Active)
            active = exclusiveWhenActive = false;   // the pilot took over
        if (! IsFlying)
        {
            // Leaving flight drops the return path and the hold values, so a later start takes new
            // ones.
            flying = false;
            if (returnPath != null)
                Useful.UsePathsManager.DestroyAndRemovePath(returnPath);
            returnPath = null;
            return;
        }
        if (! flying)
        {
            flying = true;
            holdHeading = transform.eulerAngles.y;
            // Slower than the control speed and not hovering counts as a ground start: it climbs
            // ClimbHeight and remembers the ground height.
            bool onGround = aircraft.Velocity.magnitude < aircraft.ControlSpeed && Hovering == null;   // not set in flight, nor hovering
            holdAltitude = transform.position.y + (onGround ? ClimbHeight : 0f);
            if (onGround)
                groundHeight = transform.position.y;
        }

        // The bank whose lift gives this g: atan(1) is 45°, atan(2) is 63.4°. Aggressivity 0
        // halves these, to 22.5° at 1 g.
        float bankLimit = Mathf.Atan(FlightCentrifugalGLimit > 0f ? FlightCentrifugalGLimit : 1f) * Mathf.Rad2Deg * Mathf.Lerp(0.5f, 1f, Aggressivity);
        // Built once, when the autopilot first could be overridden, that is after take-off or at
        // once in flight.
        if (CanAutoReturn && active && returnPath == null && CanOverrideNow)
            GenerateReturnPath(bankLimit);

        // target: the route's next point, else the hold values
        Vector3 pos = transform.position;
        float tgtHeading = holdHeading, tgtAltitude = holdAltitude;
        PathPoint point = NextPoint(pos);
        if (point != null)
        {
            Vector3 toPoint = point.Position - pos;
            // Atan2(x, z) measures clockwise from +z, the same way as eulerAngles.y.
            tgtHeading = Mathf.Atan2(toPoint.x, toPoint.z) * Mathf.Rad2Deg;
            tgtAltitude = Mathf.Max(point.Position.y, holdAltitude);
            // The heading follows the route, so after its last point the last leg's heading is
            // held.
            holdHeading = tgtHeading;
            if (returnPath != null && point.SegmentsIn.Length > 0)     // the path's height here
            {
                Vector3 from = point.SegmentsIn[0].PointStart.Position, seg = point.Position - from;
                // On the return, the altitude follows the incoming segment: halfway from 300 m to
                // 200 m gives 250 m. The fraction is not clamped, so outside the segment the line
                // is extended.
                tgtAltitude = Mathf.Lerp(from.y, point.Position.y, Vector3.Dot(pos - from, seg) / seg.sqrMagnitude);
            }
        }
        // the return's landing: past the threshold with the path's last part (along the runway) or its end ahead; then
        // aiming at the runway's centreline 300 m ahead
        float alongRunway = Vector3.Dot(pos - landingPos, landingDir);
        // Landing means past the threshold along the runway, with the path ended or its next point
        // no more than 1 m above the threshold height.
        bool landing = returnPath != null && alongRunway > 0f && (point == null || point.Position.y < landingPos.y + 1f);
        // More than 2 * FlareHeight above the threshold (30 m at the defaults) means a go-around
        // on a newly built path.
        if (landing && pos.y > landingPos.y + 2f * FlareHeight)
        {
            GenerateReturnPath(bankLimit);      // too high: round again, on a new path
            landing = false;
        }
        if (landing)
        {
            // Aiming 300 m down the centreline pulls the aircraft onto it from either side.
            Vector3 toAim = landingPos + landingDir * (alongRunway + 300f) - pos;
            tgtHeading = Mathf.Atan2(toAim.x, toAim.z) * Mathf.Rad2Deg;
        }
        float headingErr = Mathf.DeltaAngle(transform.eulerAngles.y, tgtHeading);
        // Toggled only while the gear state reads 0, so it is not toggled back on the next step.
        if (returnPath != null && aircraft.GearStateByAnimation == 0 && pos.y < landingPos.y + GearDownHeight)
        {
            aircraft.ToggleGear();
            aircraft.ChangeFlapsState(1f, false);
        }

        if (aircraft.IsGrounded)
        {
            // -0.6 is the nose-up input once above the control speed. When landing, pitch and
            // throttle are 0 with full brakes.
            float pitchUp = aircraft.Velocity.magnitude > aircraft.ControlSpeed ? -0.6f : 0f;
            // Inputs are pitch, roll, yaw, throttle, brakes. Yaw steers by the heading error, full
            // at 20° or more.
            aircraft.ReceiveInputs(landing ? 0f : pitchUp, 0f, Mathf.Clamp(headingErr / 20f, -1f, 1f), landing ? 0f : 1f, landing ? 1f : 0f);
            return;
        }
        bool nearGround = pos.y < groundHeight + OverrideHeight && (returnPath == null || landing);  // wings level, nose up 6° at most (the return: until its landing)
        float tgtBank = nearGround ? 0f : Mathf.Clamp(headingErr * 1.5f, -bankLimit, bankLimit);
        // Full roll input once the bank is 30° away from the target bank.
        float roll = Mathf.Clamp((tgtBank + aircraft.RollAngle * Mathf.Rad2Deg) / 30f, -1f, 1f);
        // The target climb is 0.2 m/s per metre of error, capped at ±10: 20 m low gives 4 m/s.
        float tgtVSpeed = Mathf.Clamp((tgtAltitude - pos.y) * 0.2f, -10f, 10f);
        float pitch = Mathf.Clamp((aircraft.Velocity.y - tgtVSpeed) * (returnPath != null ? 0.3f : 0.1f), -1f, 1f);   // the return's descent: firmer
        if (nearGround)
            pitch = Mathf.Max(pitch, Mathf.Clamp((-aircraft.PitchAngle * Mathf.Rad2Deg - 6f) * 0.2f, -1f, 1f));
        VTOLPhysics hover = Hovering;     // its throttle orders the climb
        // When landing, pitch never pushes down and the throttle is idle. Otherwise the return
        // adds 0.1 throttle per m/s below ReturnSpeed; a hovering VTOL adds tgtVSpeed / (2 *
        // MaxHoverClimb) to hover throttle; any other aircraft uses full throttle when more than
        // 20 m below its target.
        if (landing)    // down to the path, then the landing sink of the gear down and the throttle idle
            aircraft.ReceiveInputs(Mathf.Max(pitch, 0f), roll, Mathf.Clamp(headingErr / 20f, -1f, 1f), 0f, 0f);
        else
            aircraft.ReceiveInputs(pitch, roll, 0f, returnPath != null ? CruiseThrottle + (ReturnSpeed - aircraft.Velocity.magnitude) * 0.1f
                                                    : hover != null ? VTOLPhysics.HoverThrottle + tgtVSpeed / (2f * hover.MaxHoverClimb)
                                                    : tgtAltitude > pos.y + 20f ? 1f : CruiseThrottle, 0f);
    }

    // a go-to path from here onto the start airport's nearest runway threshold (FlareHeight above it), along the runway
    // at its end, descending evenly; its turns within the bank limit
    void GenerateReturnPath(float bankLimit)
    {
        Vector3 pos = transform.position;
        if (returnPath != null)
            Useful.UsePathsManager.DestroyAndRemovePath(returnPath);
        // A zero landingDir marks that no runway end is taken yet: the first one present is taken,
        // then any nearer threshold.
        landingDir = Vector3.zero;
        foreach (Runway runway in startAirport.Runways)
            foreach (Path rwPath in new[] { runway.MainDir, runway.BackDir })
                if (rwPath != null && (landingDir == Vector3.zero || (rwPath.FirstPoint.Position - pos).sqrMagnitude < (landingPos - pos).sqrMagnitude))
                {
                    landingPos = rwPath.FirstPoint.Position;
                    landingDir = rwPath.FirstPoint.Forward;
                }
        // The runway's height becomes the ground height, so nearGround and CanOverrideNow refer to
        // it.
        groundHeight = landingPos.y;
        landingPos += Vector3.up * FlareHeight;
        // r = v² / (g tan bank). At 65 m/s, a 45° limit flown at 18° and gravity 9.81: 4225 / 3.19
        // ≈ 1325 m.
        float radius = ReturnSpeed * ReturnSpeed / (Useful.Gravity * Mathf.Tan(0.4f * bankLimit * Mathf.Deg2Rad));    // the turns flown: 0.4 of the limit
        // The path id is offset by the object's id, so each aircraft has its own return path.
        returnPath = Useful.UsePathsManager.GenerateGoToPath(PathsManager.TransitPathsBaseId + MissionObjectUniqueId, pos, transform.forward,
                                                             landingPos, landingDir, radius, 0f, 0f);
        crtPoint = returnPath.FirstPoint;
        // Moving routeIdx past the end makes NextPoint take no more route points once the path
        // ends.
        routeIdx = Route.Count;     // the return replaces what is left of the route
    }

    // its route: that path from its first point (pathId < 0: none, the hold values)
    public void FlyPath(int pathId)
    {
        // Clearing crtPoint makes NextPoint start from the new route's first Forward point.
        Route = new List<ChasePoint.RoutePoint>();
        if (pathId >= 0)
            Route.Add(new ChasePoint.RoutePoint { PathId = pathId, Kind = ChasePoint.RoutePoint.RpCategory.Forward });
        routeIdx = 0;
        crtPoint = null;
    }

    // the route's point to fly to (the paths of its Forward points in turn, a point reached or passed: behind along its
    // path's way; on a closed path once round at most), null at its end
    PathPoint NextPoint(Vector3 pos, HashSet<PathPoint> passed = null)
    {
        while (crtPoint == null && routeIdx < Route.Count)
        {
            // Points of other kinds are skipped.
            ChasePoint.RoutePoint rp = Route[routeIdx++];
            if (rp.Kind == ChasePoint.RoutePoint.RpCategory.Forward)
                crtPoint = Useful.UsePathsManager.GetPathById(rp.PathId).FirstPoint;
        }
        // A point counts as done when within ReachedDist or behind along its Forward. The passed
        // set stops the recursion from circling a closed path more than once.
        if (crtPoint != null && (passed == null || !passed.Contains(crtPoint)) && ((crtPoint.Position - pos).magnitude < ReachedDist || Vector3.Dot(crtPoint.Position - pos, crtPoint.Forward) < 0f))
        {
            passed = passed ?? new HashSet<PathPoint>();
            passed.Add(crtPoint);
            // Only the first outgoing segment is followed. With none, crtPoint is null and the
            // recursion moves on to the next route point.
            crtPoint = crtPoint.SegmentsOut.Length > 0 ? crtPoint.SegmentsOut[0].PointEnd : null;
            return NextPoint(pos, passed);
        }
        return crtPoint;
    }
}
