using UnityEngine;
using System;
using System.Collections.Generic;

////////////////////////////////////////////////////////////////////////////
// Vehicle controlled by forward notation towards next path node.
// It can move in forward or reverse gear, driving based on cells, path nodes,
// route (with pauses too) and path events.
////////////////////////////////////////////////////////////////////////////

[RequireComponent(typeof(VehiclePhysics))]
public class VehicleAIInput : MonoBehaviour
{
	public Transform PathPivotForward; // for moving along path forward
	public Transform PathPivotReverse; // for moving along path reverse

	////////////////////////////////////////////////////////////////////////////

	[Space(5)]
	[Range(0.4f, 1.0f)]
	public float InReverseCentrifugalReduction = 0.65f;

	//----------------------------------------------------------------------------

	[Space(5)]
	[Range(1.0f, 3.0f)]
	public float MinDistThreshold = 1.2f;

	////////////////////////////////////////////////////////////////////////////

	[Space(5)]
	public Vector2[] SpeedDecel; // speed in kmph, deceleration in m/s^2 at speed
	[Space(5)]
	public Vector3[] TurnRadSpeedDist; // turn ramain in path radius to calculate maxactual speed for vehicle at next node; 0 radius is node itself
	[Space(5)]
	public List<ChasePoint.RoutePoint> Route;

	private VehiclePhysics vehiclePhys;

	private ChasePoint chasePoint;
	private float minDistAhead;

	[Space(5)]
	public bool DebugShowChasePoint;
	private Transform debugChasePoint;

    // Starts off going forward
    private int forwardReverse;

	////////////////////////////////////////////////////////////////////////////

	private void Awake()
	{
		vehiclePhys = GetComponent<VehiclePhysics> ();

		// Convert array of speeds in kmph to m/s:
		for (int i = SpeedDecel.Length - 1; i >= 0; i--)
		{
			Vector2 speedDecelPoint = SpeedDecel [i];
			speedDecelPoint.x *= Useful.ConvKmHToMS;
			SpeedDecel [i] = speedDecelPoint;
		}

		// Cap turn range to consider speeds based on centripetal acceleration:
		Vector3 nodeRadSpeedDist = TurnRadSpeedDist [0];
		nodeRadSpeedDist.y *= Useful.ConvKmHToMS;
		float limitSpeed = nodeRadSpeedDist.y;
		minDistAhead = nodeRadSpeedDist.z;
		TurnRadSpeedDist [0] = nodeRadSpeedDist;

		for (int i = TurnRadSpeedDist.Length - 1; i > 0; i--) // 0 already considered, it's max speed at node
		{
			float radius = TurnRadSpeedDist[i].x;
			float maxSpeed = TurnRadSpeedDist[i].y * Useful.ConvKmHToMS;
			// Entries slower than the node speed are raised to at least sqrt(radius * lateral
			// limit), from a = v^2 / r. Radius 20 and limit 5 give 10 m/s.
			if (maxSpeed < limitSpeed)
				maxSpeed = Mathf.Max(limitSpeed, Mathf.Sqrt(radius * vehiclePhys.LimitCentrifugalAcceleration));

			float brakingdist = TurnRadSpeedDist[i].z;
			if (brakingdist < minDistAhead)
				brakingdist = Mathf.Max(minDistAhead, maxSpeed * maxSpeed / (-2.0f * Useful.GetOutputFromGraph(maxSpeed, SpeedDecel)));

			TurnRadSpeedDist[i] = new Vector3(radius, maxSpeed, brakingdist);
		}
 
        // Start in forward gear:
        forwardReverse = 1;

        // Built after the conversions so ChasePoint receives m/s values.
        chasePoint = new ChasePoint(Path.AgentType.Vehicle, gameObject, PathPivotForward,
			TurnRadSpeedDist, MinDistThreshold, Route);
	}

	private void Start()
	{
		if (DebugShowChasePoint)
		{
			GameObject debugObj = GameObject.CreatePrimitive(PrimitiveType.Sphere);

			Collider sphCollider = debugObj.GetComponent<Collider>();
			// The collider is removed at once so the marker sphere never takes part in physics.
			DestroyImmediate(sphCollider);

			debugChasePoint = debugObj.transform;
			debugChasePoint.localScale = Vector3.one * 2.0f;
		}
	}

	private void OnDestroy()
	{
		if (debugChasePoint != null)
			Destroy(debugChasePoint.gameObject);
	}

	public void SetNewPath(int newPathId)
	{
		chasePoint.PathById = newPathId;
	}

	public void SetNewPath(Path path)
	{
		chasePoint.Path = path;
	}

	public void ResetRouteAndPath()
	{
		chasePoint.ResetRouteAndPath(Route);
	}

	public void SetRouteEventsReceiver(GameObject receiver)
	{
		chasePoint.Receiver = receiver;
	}

	// Used to resume route after pause
	public void ResumeAfterWait()
	{
		chasePoint.WaitingTime = 0.00001f; // any value will be finished
	}

	////////////////////////////////////////////////////////////////////////////

	void FixedUpdate()
	{
		// Update elapsed time:
		float dt = Time.fixedDeltaTime;
		if (dt <= 0.0f)
			return;

		if (chasePoint.Path != null)
		{
			// 1) Update engine state:
			if (vehiclePhys.CrtEngineState == VehiclePhysics.EngineState.OFF)
				vehiclePhys.CrtEngineState = VehiclePhysics.EngineState.ON;

			// 2) Update chase point:
            float crtspeedAbs = Mathf.Abs(vehiclePhys.FwdAndBackSpeed);
            float crtDeceleration = Useful.GetOutputFromGraph(crtspeedAbs, SpeedDecel);
            // Grip available for turning is reduced when reversing.
            float maybeReducedGrip = forwardReverse > 0 ? 1.0f : InReverseCentrifugalReduction;
			Vector3 posTarget = chasePoint.Update (dt, crtspeedAbs, crtDeceleration, maybeReducedGrip);

			// 3) Compute steering:
			float directionSteer, magnitudeSteer, directionAngle;

			// Forward is flipped in reverse so steering aims the rear toward the target.
			Vector3 planarFwd = Useful.GetPlanarVector(transform.forward * forwardReverse, true);
			ComputeSteerParams(posTarget, planarFwd, out directionSteer, out magnitudeSteer,
				out directionAngle);

			// 4) Determine velocity for next step:
			// Formula: v = v0 + a * dt, when v = 0, dist = area = v0 ^ 2 / 2a
			// v0^2 = 2 * a * dist
			float throttle, brakes;
			ComputeThrottleBrakes(crtspeedAbs, crtDeceleration,
				1.0f - 0.5f * magnitudeSteer, directionAngle,
				out throttle, out brakes);
			vehiclePhys.Move(dt, directionSteer, throttle, brakes);

			// Reduce dot product so it changes state before slowing down:
			chasePoint.VelAlignmentFactor = 1.0f - 0.8f * magnitudeSteer;

			// 5) Set debug variables:
			DebugUpdate (posTarget);
		}
		else
		{
			// Path hasn't been set yet:
			vehiclePhys.Move (dt, 0, 0, 1);
		}
	}
		
	////////////////////////////////////////////////////////////////////////////

	private void ComputeSteerParams(Vector3 posTarget, Vector3 planarFwd, out float directionSteer,
		out float magnitudeSteer, out float directionAngle)
	{
		// Y of planar target position will be the same as the transform:
		Vector3 toTarget = posTarget - (forwardReverse > 0 ?
			PathPivotForward.position : PathPivotReverse.position);
		// Within MinDistThreshold there is no steering and the angle is treated as zero.
		if (toTarget.sqrMagnitude > MinDistThreshold * MinDistThreshold)
		{
			// Calculate steering direction:
			Vector3 toTargetPlanar = Useful.GetPlanarVector(toTarget, true);
			Vector3 cross = Vector3.Cross(planarFwd, toTargetPlanar);
			directionSteer = cross.y < 0 ? -1 : 1; // + steer right, - steer left
			// The clamp keeps Acos from getting a dot product just beyond ±1 through rounding,
			// which would give NaN.
			directionAngle = Mathf.Acos (Mathf.Clamp (Vector3.Dot (planarFwd,
				toTargetPlanar), -1.0f, 1.0f));

			// Reaches 1 at 90 degrees: 45 degrees gives 0.5.
			magnitudeSteer = Mathf.Min (2.0f * directionAngle / Mathf.PI, 1.0f);

            directionSteer = directionSteer * (magnitudeSteer * forwardReverse);
		}
		else
		{
			directionSteer = magnitudeSteer = directionAngle = 0.0f;
		}
	}

	////////////////////////////////////////////////////////////////////////////

	private void ComputeThrottleBrakes(float speedAbs, float deceleration,
		float velAlignmentFactor, float directionAngle, out float throttle,
        out float brakes)
	{
		float distToChasePoint = chasePoint.CurrentDistance;
		float futureSpeed = chasePoint.FutureWantedSpeed * velAlignmentFactor;

		// For a stop, full brakes apply when the vehicle is inside the threshold, or inside twice
		// the threshold with the target at or beyond 90 degrees.
		if (futureSpeed <= 0.01f)
		{
			// Stop angle OR angle about to stop:
			if (distToChasePoint < MinDistThreshold ||
                (distToChasePoint < 2 * MinDistThreshold && directionAngle >= Mathf.PI * 0.5f))
			{
                // Full brakes:
                throttle = 0;
                brakes = 1;
				return;
			}
		}

		// Formula: v = v0 + a * dt, when v = 0, dist = area = v0 ^ 2 / 2a
		// Future speed = sqrt(Max(crtSpeed ^ 2 - 2 * a * distToBreak, 0))
		float decel = deceleration * 0.8f;
		// With negative decel this is sqrt(f^2 + 2 * d * |a|): f 0, d 10 and a -4 (scaled to -3.2)
		// give 8 m/s.
		float speedNeeded = Mathf.Sqrt(futureSpeed * futureSpeed - 2 * distToChasePoint * decel);

		float speedAngle = vehiclePhys.GetSpeedLimitForSteer(directionAngle);
		float minSpeed = Mathf.Min(speedAngle, chasePoint.CurrentWantedSpeed * velAlignmentFactor); // smaller (don't accelerate if turning)
		if (minSpeed < speedNeeded)
			speedNeeded = minSpeed;

		if (speedAbs >= speedNeeded)
		{
			throttle = 0;
			// Braking grows 0.8 per m/s of excess speed: 1 m/s over gives 0.8.
			brakes = Mathf.Min (1, 0.8f * (speedAbs - speedNeeded));
		}
		else
		{
			// Throttle grows 1.5 per m/s of shortfall and is signed by gear.
			throttle = Mathf.Min (1, 1.5f * (speedNeeded - speedAbs)) * forwardReverse;
			brakes = 0;
		}
	}

	////////////////////////////////////////////////////////////////////////////

	/// <summary>
	/// Callback for when the gear needs to switch
	/// to forward or reverse.
	/// </summary>
	/// <param name="val">1 if forward, -1 if reverse.</param>
	public void OnForwardReverse(int val)
	{
		forwardReverse = val;
		// In reverse the chase point follows the rear pivot.
		chasePoint.ResetPathPivot(val > 0 ? PathPivotForward : PathPivotReverse);
	}

	// Update debug variables:
	private void DebugUpdate(Vector3 posTarget)
	{
		if (DebugShowChasePoint)
			debugChasePoint.position = posTarget;
	}
}
