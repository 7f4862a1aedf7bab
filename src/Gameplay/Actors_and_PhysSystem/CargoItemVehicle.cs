/*
 * Carries a vehicle as cargo. It is never parented to the bay, so the drop-out moves it through
 * the vehicle's proxy position instead of its transform. UpdateDropOut only marks the release. The
 * next FixedUpdate, while the vehicle is still immobilized, takes it out of the bay, ends the
 * immobilization, and applies the drop-out velocity, tilt and parachute.
 */
using UnityEngine;


public class CargoItemVehicle : CargoItem {
  [Space(5)]
  public VehiclePhysics Vehicle;
  [Space(5)]
  public Parachute Parachute;
  

  protected override bool DroppedOut {
    set {
      droppedOut = value;
    }
  }


  protected void FixedUpdate() {
    if (Parachute != null)
      Parachute.UpdateState(Time.fixedDeltaTime, 0, 0, 0);

    if (Vehicle.Mobility == PhysSystem.MobilityState.Immobilized) {
      // May be included after being out of sight (unshown).
      if (InsideCargoBay == null && Vehicle.InsideCargoBay != null)
        Vehicle.InsideCargoBay.AddCargoItem(this);

      // Release deferred from UpdateDropOut: velocities are applied as impulses after
      // immobilization ends, and clearing the flag makes this run once.
      if (droppedOut) {
        CargoBay cbay = InsideCargoBay;
        cbay.RemoveCargoItem(this);
        Vehicle.EndImmobilized(false);
        Vehicle.OwnRigid.AddForce(cbay.DropOutFullVelocity, ForceMode.VelocityChange);
        Vehicle.OwnRigid.AddTorque(-cbay.Pivot.right * TiltingAngSpeedDropOut, ForceMode.VelocityChange);
        droppedOut = false;
        if (Parachute != null)
          Parachute.Deploy();
      }
    }
    else if (InsideCargoBay != null)
      InsideCargoBay.RemoveCargoItem(this);  // Maybe it hid.
  }

  public override void StartDropOut(float delay) {
    base.StartDropOut(delay);
    Vehicle.RemoveImmobilizedCollider();
  }

  public override bool UpdateDropOut(float dt, Vector3 dirNormal) {
    transferDir.y -= dt;
    if (transferDir.y > 0)
      return false;

    float distDelta = GetDropOutDistDelta(dt);
    CrtLongitude -= distDelta;

    float distTotal = transferDir.z;
    if (distTotal > distDelta) {
      transferDir.z = distTotal - distDelta;
      // Before the edge the vehicle only moves along the bay; past it each step also tilts it by
      // TiltingAngDropOut / HalfLength per unit travelled.
      Vehicle.ChangePosOnProxy(-distDelta, 0);
    }
    else {
      float distInside;
      if (distTotal > 0) {
        transferDir.z = -1;
        distInside = distDelta - distTotal;
        transferDir.x = distInside;
      }
      else {
        distInside = distDelta;
        transferDir.x += distInside;
      }
      Vehicle.ChangePosOnProxy(-distDelta, TiltingAngDropOut * distInside / HalfLength);
      // Unlike the base item, it stays in the bay's list at this point; FixedUpdate removes it.
      if (transferDir.x > HalfLength) {
        transferDir.z = 0;
        DroppedOut = true;
        SendMessage(ProxyColliders.FuncNameOnOutOfProxyParent, SendMessageOptions.DontRequireReceiver);
        return true;
      }
    }
    return false;
  }
}
