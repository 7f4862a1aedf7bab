using UnityEngine;

public class TrailerCoupling : MonoBehaviour
{
	public VehiclePhysics Vehicle;

	////////////////////////////////////////////////////////////////////////////
	// An overlap sphere query is used to identify nearby trailers that can be
	// coupled to this tractor.
	// The trailer must have its pivot at its [Pivot Coupling] transform,
	// this is the spot that must be close to the endpoint of coupling (and
	// coincide if ToleranceSquared is zero).
	////////////////////////////////////////////////////////////////////////////

	private TrailerPhysics trailer;
	public TrailerPhysics Trailer
	{
		get { return trailer; }
	}

	public float SearchTrailerRad = 3.0f;
	public float ToleranceSquared = 0.01f;

	////////////////////////////////////////////////////////////////////////////

	public int ExecuteCoupling()
	{
		// With no trailer coupled this searches for one and couples it; otherwise it tries to
		// uncouple. Returns 1 when coupled, 0 when uncoupled and -1 when nothing changed.
		if (trailer == null)
		{
			bool foundTrailer = false;
			Collider[] colliders = Physics.OverlapSphere(transform.position,
				SearchTrailerRad, 1 << Useful.VehiclesLayer);
			// The first trailer within tolerance wins. foundTrailer separates "no trailer nearby"
			// from "trailer nearby but pivot too far" so the right warning is shown.
			for (int i = colliders.Length - 1; i >= 0; i--)
			{
				TrailerPhysics crtTrailer = colliders [i].
					GetComponentInParent<TrailerPhysics> ();
				if (crtTrailer != null)
				{
					foundTrailer = true;
					if ((transform.position -
						crtTrailer.PivotCoupling.position).sqrMagnitude <=
						ToleranceSquared)
					{
						trailer = crtTrailer;
						trailer.AttachDetach (this);
						// Rigidbody parameters are reset after every coupling change.
						Vehicle.ResetRigidbodyParams ();
						return 1; // coupled
					}
				}
			}

			if (!foundTrailer)
				Useful.UseWarningMessage (WarningsDisplay.WarnType.
					CantCoupleNoTrailer);
			else
				Useful.UseWarningMessage (WarningsDisplay.WarnType.
					CantCoupleNotClose);
		}
		else
		{
			if (trailer.CanBeLeftHere)
			{
				trailer.AttachDetach (null);
				trailer = null;
				Vehicle.ResetRigidbodyParams ();
				return 0; // uncoupled
			}
			else
				Useful.UseWarningMessage (WarningsDisplay.WarnType.
					CantDecoupleHere);
		}

		return -1; // didn't change coupling (due to constraints)
	}
}
