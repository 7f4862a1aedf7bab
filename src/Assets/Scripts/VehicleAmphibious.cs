using UnityEngine;
using System;

////////////////////////////////////////////////////////////////////////////
// This is a physics system and should be the only one attached to a
// VehiclePhysics-controlled vehicle which can float on water.

public class VehicleAmphibious : VehicleFloatable
{
	////////////////////////////////////////////////////////////////////////////
	// Simulation of viscous liquid drag in water:

	[Space(5)]
	public Vector3 ThrusterLocalPos;

	[Space(5)]
	public float ViscousEffect = 0.2f;

	[Space(5)]
	public float RudderMaxAngle = 25;
	public Floatable.WaterDevice[] WaterDevices;
	public float PropMinRPM = 59.0f;
	public float PropMaxRPM = 317.0f;

	////////////////////////////////////////////////////////////////////////////
	// Animation:

	[Space(5)]
	public string AnimEnterWaterClipName; // must be animated in reverse order
	AnimationState animState;

	////////////////////////////////////////////////////////////////////////////
	// Performance optimization:

	private float propulsionFraction;
	private float originalAngularDrag;
	private float radiusApplyForce; // magnitude of ThrusterLocalPos's XZ projection
	private float crtRudderAngle;

	////////////////////////////////////////////////////////////////////////////

	protected override void Awake()
	{
		base.Awake ();

		// Animation:
		if (!string.IsNullOrEmpty(AnimEnterWaterClipName))
		{
			Animation anim = GetComponent<Animation>();
			if (anim != null)
				animState = anim [AnimEnterWaterClipName];
		}

		originalAngularDrag = ownRigid.angularDrag;
		radiusApplyForce = Useful.GetPlanarVector (ThrusterLocalPos, false).magnitude;
	}

	private void Start()
	{
		// Inactive devices lose their fraction, while the remainder 1 - sum always counts for the
		// hull: fractions 0.3 and 0.3 with one inactive give 0.3 + 0.4 = 0.7.
		float leftOvers = 1.0f;
		foreach (Floatable.WaterDevice wd in WaterDevices)
		{
			leftOvers -= wd.Fraction;

			if (wd.Trans.gameObject.activeSelf)
			{
				Transform trans = wd.Trans.parent;
				// Only the device and its direct parent are checked for being active.
				if (trans == transform || trans.gameObject.activeSelf)
					propulsionFraction += wd.Fraction;
			}
		}
		propulsionFraction += leftOvers; // object is always present
	}

	////////////////////////////////////////////////////////////////////////////

	protected override void InWaterFixedUpdate()
	{
		// Update variables:
		float dt = Time.fixedDeltaTime;

		bool crtInWater = InWater;
		if (vehicle.InWater != crtInWater)
		{
			vehicle.InWater = crtInWater;

			if (crtInWater) // in water animation:
				ExecuteInWaterAnimation(1);
			else
			{
				ExecuteInWaterAnimation(-1);
				// Leaving water restores the drag that was raised while floating.
				ownRigid.angularDrag = originalAngularDrag;
			}
		}

		// The rudder eases toward its target at a rate of 5 per second.
		crtRudderAngle = Mathf.Lerp(crtRudderAngle, -RudderMaxAngle * vehicle.SteerInput, 5 * dt);
		foreach (Floatable.WaterDevice wd in WaterDevices)
		{
			Floatable.WaterDeviceType wdt = wd.DeviceType;
			if (wdt == WaterDeviceType.Rudder || wdt == WaterDeviceType.DualUse)
				wd.Trans.localEulerAngles = new Vector3(0, crtRudderAngle, 0);
		}

		if (crtInWater)
		{
			// Calculate drag:
			float actualAngVelocity = radiusApplyForce * Mathf.Abs (ownRigid.angularVelocity.y);
			// Drag follows the faster of the hull's rotational surface speed and its linear speed,
			// and never drops below the original.
			float speedAngMag = Mathf.Max (actualAngVelocity, Mathf.Abs (vehicle.FwdAndBackSpeed));
			ownRigid.angularDrag = Mathf.Max(originalAngularDrag, speedAngMag * ViscousEffect); // applied at surface, not torque

			// Apply propellers force:
			float throttle = vehicle.ThrottleInput;
			if (throttle > 0)
			{
				// Degrees to turn this step (RPM * 6 = deg/s): 317 RPM at dt 0.02 gives 38
				// degrees.
				float speedRPM = Mathf.Lerp(PropMinRPM, PropMaxRPM, throttle) * 6.0f * dt;
 
				float reverseMult = 1.0f;
				if (vehicle.Reverse)
				{
					reverseMult = -1.0f;
					// Reverse flips the propeller spin and gives half thrust backwards.
					throttle *= -0.5f;
				}

				Vector3 pos = transform.TransformPoint(ThrusterLocalPos);
				Vector3 crtFwd = Quaternion.AngleAxis(crtRudderAngle, transform.up) * vehicle.Forward;
				// Acceleration mode makes thrust independent of mass. Applying it at the thruster
				// lets the rudder angle turn the hull.
				ownRigid.AddForceAtPosition(crtFwd * vehicle.MaxAcceleration * throttle * propulsionFraction, pos, ForceMode.Acceleration);

				// Animate propellers:
				foreach (Floatable.WaterDevice wd in WaterDevices)
				{
					if (wd.DeviceType == WaterDeviceType.Propeller)
					{
						Vector3 rotVector = reverseMult * wd.Param * Vector3.back;

						wd.Trans.Rotate(rotVector, speedRPM, Space.Self);
					}
				}
			}
		}
	}
		
	////////////////////////////////////////////////////////////////////////////

	// Note: It assumes that clip is set with the first frame being the entering water
	// and the last (upper frame) is the waiting outside water.
	private void ExecuteInWaterAnimation(float sign)
	{
		if (animState == null)
			return;

		// Used to resume after interruptions:
		float currentTime = animState.time;

		animState.speed = sign; // less than zero = reverse animation
		animState.time = currentTime; // maintain time different to zero to resume animation

		// Detect end:
		if (sign < 0 && currentTime == 0.0f)
			animState.time = animState.length; // start from the end

		GetComponent<Animation>().Play(AnimEnterWaterClipName);
	}
}
