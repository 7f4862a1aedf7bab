using UnityEngine;

////////////////////////////////////////////////////////////////////////////
// Physics system from which we can calculate vehicle physics:

public class VehicleFloatable : Floatable
{
	[Space(5)]
	public float DepthStopEngine = 1.0f; // for VehiclePhysics with amphibious behavior

	////////////////////////////////////////////////////////////////////////////
	// Performance optimization:

	protected VehiclePhysics vehicle;

	////////////////////////////////////////////////////////////////////////////

	protected override void Awake()
	{
		base.Awake();

		vehicle = GetComponent<VehiclePhysics> ();
	}

	protected override void FixedUpdate()
	{
		// Derived classes override InWaterFixedUpdate instead of this method:
		base.FixedUpdate ();

		// Runs after the base update so InWater reflects this step.
		InWaterFixedUpdate ();
	}

	// Derived classes override this method instead of FixedUpdate:
	protected virtual void InWaterFixedUpdate()
	{
		bool crtInWater = InWater;
		// Keeps the vehicle's flag in step with the floatable state.
		if (vehicle.InWater != crtInWater)
			vehicle.InWater = crtInWater;

		// Engine stops working if you move too low:
		if (crtInWater && vehicle.CrtEngineState == VehiclePhysics.EngineState.ON)
			if (transform.position.y < crtWaterY - DepthStopEngine)
				vehicle.CrtEngineState = VehiclePhysics.EngineState.DEFECTIVE;
	}
}
