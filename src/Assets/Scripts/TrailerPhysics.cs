using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/////////////////////////////////////////////////////////////////////////////
// Prefab requirements:
//   1) At least one pair of its wheels must have WheelColliders specified
//      in [Wheels]; other wheels can reference above pair to set [LerpBetween].

public class TrailerPhysics : PhysSystem
{
	/// <summary>
	/// Used only for braking torque, in m/s^2.
	/// </summary>
	private const float MaxDeceleration = 10.0f;

	public override PhysTypeSystem TypeSystem
	{
		get { return PhysTypeSystem.Trailer; }
	}

	public override Vector3 Dimensions
	{
		get { return SizeTrailer; }
	}

	////////////////////////////////////////////////////////////////////////////
	// Trailer parameters set from outside (tuning and differentiation between prefabs)

	public Transform PivotCoupling; // the spot that must be close to tractor's TrailerCoupling.position
	public Collider[] SupportColliders; // used to give support when the trailer is left on ground

	[Space(8)]
	public VehiclePhysics.WheelParams[] Wheels;

	[Range(0.01f, 0.25f)]
	public float WheelsDampRotation = 0.04f;

	[Space(8)]
	public Vector3 SizeTrailer;
	public float SizeOffsetZ; // forward shift of Middle-Bottom-Back from Transform of game object

	public Transform CenterOfMass;

	public Vector3 InertiaTensor;

	[Space(8)]
	public Transform Legs;
	public float LegsFoldingAngSpeed = 180.0f;

	[Space(8)]
	public ParticleSystem BulbsParticles;
	public ObjectLights.BulbLight[] Bulbs;

	////////////////////////////////////////////////////////////////////////////
	// Auto-determined in Awake:

	private float brakingTorquePerWheel;
	/// <summary>
	/// UpdateWheels walks Wheels in consecutive blocks of this many entries.
	/// </summary>
	private int halfNumWheels; // <= Wheels.Length


	////////////////////////////////////////////////////////////////////////////
	// Determined link to tractor physics:

	private VehiclePhysics tractorVehicle;
	public VehiclePhysics TractorVehicle
	{
		get { return tractorVehicle; }
	}

	private ConfigurableJoint jointCoupling;

	private float legsDestAng;
	private float bulbsRefreshTimer;
	private bool bulbsOn;
	private ObjectLights tractorLights;
	static private ParticleSystem.Particle[] bufferParticles;

	////////////////////////////////////////////////////////////////////////////
	
	public override void ExplicitInit()
	{
		// Guarded so external callers can initialize before Awake without Awake repeating the
		// work.
		if (initialized)
			return;

		// 1) Find references to all components:
		ownRigid = GetComponent<Rigidbody>();
		halfNumWheels = Wheels.Length / 2;
		legsDestAng = -1.0f;

		// The buffer is static and shared by all trailers. It only grows, so it fits the trailer
		// with the most bulbs.
		if (bufferParticles == null || bufferParticles.Length < Bulbs.Length)
		{
			bufferParticles = new ParticleSystem.Particle [Bulbs.Length];
		}

		initialized = true;
	}

	////////////////////////////////////////////////////////////////////////////

	void Awake()
	{
		ExplicitInit();

		// Determine distance between wheels because some wheels don't have their own WheelCollider:

		int length = Wheels.Length;
		int numWC = 0;
		float avgRadius = 0.0f;
		VehiclePhysics.WheelParams backWC = null, frontWC = null;

		// Wheels must be ordered so that every wheel without a WheelCollider lies after one wheel
		// with a collider (backWC) and before another (frontWC).
		for (int i = 0; i < length; i++)
		{
			VehiclePhysics.WheelParams wp = Wheels [i];
			if (wp.WCollider != null)
			{
				numWC++;
				avgRadius += wp.WCollider.radius;

				for (int j = i + 1; j < length; j++)
					if (Wheels [j].WCollider != null)
					{
						// The next wheel that has its own collider becomes the front reference for
						// the collider-less wheels that follow.
						frontWC = Wheels [j];
						break;
					}

				backWC = wp;
			}
			else
			{
				wp.WCollider = frontWC.WCollider; // wheels without their own WheelCollider use values from front WheelCollider
				// This gives the position along z between the two collider wheels: back z -2,
				// front z 0 and model z -1 give 0.5. UpdateWheels reads 0 as "has its own
				// collider".
				wp.LerpBetween = Mathf.InverseLerp(
					backWC.WCollider.transform.localPosition.z,
					frontWC.WCollider.transform.localPosition.z,
					wp.Model.localPosition.z);
			}
		}

		// Needs at least one wheel with a WheelCollider.
		avgRadius /= numWC;
		// Example: mass 8000, avgRadius 0.5 and numWC 4 give 8000 * 10 * 0.5 / 4 = 10000 per
		// wheel.
		brakingTorquePerWheel = ownRigid.mass * MaxDeceleration * avgRadius / numWC;
	}

	private void Start()
	{
		ResetRigidbodyParams ();

		// Default lights:
		for (int i = 0; i < Bulbs.Length; i++)
		{
			ObjectLights.BulbLight bl = Bulbs [i];
			Color crtColor = bulbsOn ? bl.Color :
				Useful.ChangeColorElements(bl.Color, Useful.ColorElemName.A, 0.0f);
			// Each bulb is one long-lived particle, transparent when off. Particle order must
			// match Bulbs order because RefreshLightBulbs indexes Bulbs by particle index.
			BulbsParticles.Emit(bl.Location, Vector3.zero, bl.Size, 1000000.0f, crtColor);

		}
	}

	////////////////////////////////////////////////////////////////////////////

	public void AttachDetach(TrailerCoupling coupling)
	{
		// I) Handle previous link with trailer:
		if (jointCoupling != null)
		{
			// The old joint is removed first, so coupling replaces the link rather than stacking
			// joints.
			Destroy (jointCoupling);
			jointCoupling = null;
		}
		// -1 means no leg coroutine is running. A running one just picks up the new legsDestAng,
		// so a second one is never started.
		bool alreadyMoving = legsDestAng != -1.0f;

		// II) Handle new link with trailer:
		if (coupling != null)
		{
			// 1) Trailer mustn't collider with tractor when connected:
			foreach (Collider collider in SupportColliders)
				collider.enabled = false;

			// 2) Link trailer to tractor physics:
			tractorVehicle = coupling.Vehicle;
			tractorLights = tractorVehicle.GetComponent<ObjectLights> ();

			jointCoupling = gameObject.AddComponent<ConfigurableJoint> ();
			jointCoupling.autoConfigureConnectedAnchor = false;
			jointCoupling.connectedBody = tractorVehicle.OwnRigid;
			// With auto-configuration off, this point is in the tractor body's local space, taken
			// from the coupling's localPosition.
			jointCoupling.connectedAnchor = coupling.transform.localPosition;
			jointCoupling.anchor = PivotCoupling.localPosition;

			jointCoupling.axis = Vector3.up;
			jointCoupling.secondaryAxis = Vector3.right;

			// With axis up and secondaryAxis right, the hitch is fixed in place and roll is
			// locked, while yaw and pitch stay free.
			jointCoupling.zMotion = jointCoupling.yMotion = jointCoupling.xMotion = ConfigurableJointMotion.Locked;
			jointCoupling.angularZMotion = ConfigurableJointMotion.Locked;

			jointCoupling.enableCollision = true;
			jointCoupling.enablePreprocessing = false;

            // 3) Set folding destination of "legs":
            legsDestAng = 90.0f;
		}
		else
		{
			tractorVehicle = null;
			tractorLights = null;

			// 1) Trailer colliders work again:
			foreach (Collider collider in SupportColliders)
				collider.enabled = true;

            // 2) Set folding destination of "legs":
            legsDestAng = 0.0f;
		}

		ResetRigidbodyParams ();

		if (!alreadyMoving)
			StartCoroutine (FoldUnfoldLegs ());

		// This forces the light state to be rechecked on the next FixedUpdate, cancelling the long
		// wait set while uncoupled.
		bulbsRefreshTimer = 0; // reset it
	}

	////////////////////////////////////////////////////////////////////////////

	void FixedUpdate()
	{
		// Update variables:
		float dt = Time.fixedDeltaTime;

		CalculateForwardSpeed ();
		UpdateWheels (dt);
		RefreshLightBulbs (dt);
	}

	////////////////////////////////////////////////////////////////////////////

    private void CalculateForwardSpeed()
    {
        FwdAndBackSpeed = transform.InverseTransformDirection(ownRigid.velocity).z;
        ForwardSpeed = Mathf.Max(0, FwdAndBackSpeed);
    }
    ////////////////////////////////////////////////////////////////////////////

	private void UpdateWheels(float dt)
	{
		// Determino if it's in reverse gear:
		float forwardMul = Mathf.Sign (FwdAndBackSpeed);
		float fAndBSpeedAbs = FwdAndBackSpeed * forwardMul;

		// Trailers with parallel wheels need to consider throttle:
		float stabRPM = 0.2f * fAndBSpeedAbs * Mathf.Rad2Deg;

		float brakes, motor;

		if (tractorVehicle == null)
		{
			brakes = brakingTorquePerWheel;
			motor = 0;
		}
		else
		{
			brakes = tractorVehicle.BrakesInput * brakingTorquePerWheel;
			// A small motor torque is applied while the tractor throttles or the trailer moves,
			// and none when stationary.
			motor = (tractorVehicle.ThrottleInput != 0 || fAndBSpeedAbs > 0.01f) ? 0.2f : 0;
		}

		for (int i = 0; i < Wheels.Length; )
		{
			// Note: Optimize calculus of stuff which is common for pairs of front/back wheels:
			WheelCollider backWC = null;
			float backAngVel = 0.0f, crtAngVel = 0.0f, backYPos = 0.0f, crtYPos = 0.0f;

			// Consecutive wheels sharing one WheelCollider reuse the pose and spin computed for
			// it.
			for (int maxHalfIx = i + halfNumWheels; i < maxHalfIx; i++)
			{
				VehiclePhysics.WheelParams wp = Wheels [i];

				WheelCollider crtColl = wp.WCollider;
				Transform wheelTr = crtColl.transform;

				// 0) Update variables:
				if (crtColl != backWC)
				{
					backWC = crtColl;

					Vector3 colPos;
					Quaternion colRot;
					// We can't set Collider.localPosition, we set model's local position instead:
					crtColl.GetWorldPose (out colPos, out colRot);
					crtYPos = wheelTr.localPosition.y - Vector3.Dot (wheelTr.position - colPos, wheelTr.up);

					float absRPM = Mathf.Abs (crtColl.rpm) * 360 / 60; // 360deg per rotation and 60s per min
					float wheelStabRPM = stabRPM / crtColl.radius; // stability RPM increases with radius
					// This is the angle increment for this step in degrees, signed by travel
					// direction (collider rpm * 6 = deg/s).
					crtAngVel = dt * forwardMul * (absRPM > wheelStabRPM ? absRPM : wheelStabRPM);
				}

				float finalAngle, finalYPos;
				// Only wheels with their own collider receive torques. They also store backAngVel
				// and backYPos so the following collider-less wheels can interpolate toward the
				// front collider.
				if (wp.LerpBetween == 0.0f) // if it isn't determined from other axis
				{
					// 1) Apply physics:
					crtColl.brakeTorque = brakes;
					crtColl.motorTorque = motor;

					finalAngle = backAngVel = crtAngVel; // front and back wheels are on the same line, they're connected
					finalYPos = backYPos = crtYPos;
				}
				else
				{
					finalAngle = Mathf.LerpAngle (backAngVel, crtAngVel, wp.LerpBetween); // for coherence with following line
					finalYPos = Mathf.Lerp (backYPos, crtYPos, wp.LerpBetween);
				}

				// 2) Apply rotation and elevation (angVelocity is a sum of angle -velocity * time- differences, so accumulates angles):
				wp.RotAngle = Useful.ClampAngle(wp.RotAngle + finalAngle, -360);
				wp.Model.rotation = wheelTr.rotation * Quaternion.Euler (wp.RotAngle, 0, 0);
				Useful.ChangeTransformLocalPos (wp.Model, Useful.ElemName.Y, finalYPos);
			}
		}
	}

	////////////////////////////////////////////////////////////////////////////

	private void RefreshLightBulbs(float dt)
	{
		// Timer:
		bulbsRefreshTimer -= dt;
		// Polls every 0.1 s while coupled. When uncoupled, the timer is set so high that polling
		// effectively stops until AttachDetach resets it.
		if (bulbsRefreshTimer > 0.0f)
			return;

		bool refresh = false;

		// Check if headlights are on or off (to change bulbs' color):
		if (tractorLights != null)
		{
			bool crtBulbsOn = tractorLights.LightSource.enabled;
			if (bulbsOn != crtBulbsOn)
			{
				bulbsOn = crtBulbsOn;
				refresh = true;
			}

			bulbsRefreshTimer = 0.1f;
		}
		else
		{
			if (bulbsOn)
			{
				bulbsOn = false;
				refresh = true;
			}

			bulbsRefreshTimer = 1000000.0f;
		}

		if (refresh)
		{
			int numP = BulbsParticles.GetParticles (bufferParticles);

			for (int i = 0; i < numP; i++)
				bufferParticles [i].color = Bulbs [i].CurrentColor (bulbsOn);

			BulbsParticles.SetParticles (bufferParticles, numP);
		}
	}

	////////////////////////////////////////////////////////////////////////////

	// Folds or unfolds the legs.
	private IEnumerator FoldUnfoldLegs()
	{
		float crtAng = Legs.localEulerAngles.x;

		// MoveTowardsAngle handles wrap-around and returns exactly the target once within the
		// step, so the loop ends.
		while (Mathf.Abs (crtAng - legsDestAng) > 0.01f)
		{
			// Interpolation:
			crtAng = Mathf.MoveTowardsAngle(crtAng, legsDestAng, LegsFoldingAngSpeed * Time.deltaTime);
			Legs.localEulerAngles = new Vector3(crtAng, 0.0f, 0.0f);
			yield return 0;
		}

		// Marks the coroutine as idle for AttachDetach.
		legsDestAng = -1.0f;
	}

	////////////////////////////////////////////////////////////////////////////

	public override void ResetRigidbodyParams()
	{
		// Rigidbody parameters work on local space:
		ownRigid.centerOfMass = CenterOfMass.localPosition;
		// The identity rotation makes the principal axes coincide with the local axes.
		ownRigid.inertiaTensorRotation = Quaternion.LookRotation(Vector3.forward);
		// InertiaTensor is given per unit mass: (2, 3, 1) with mass 1000 gives (2000, 3000, 1000).
		ownRigid.inertiaTensor = InertiaTensor * ownRigid.mass;

		// Wheels params:
		foreach (VehiclePhysics.WheelParams wp in Wheels)
			wp.WCollider.wheelDampingRate = WheelsDampRotation;
	}
}
