/*
 * Cargo item that deploys its parachute once released from the bay and steps that parachute every
 * physics tick.
 */
using UnityEngine;


public class CargoItemParachute : CargoItem {
  [Space(5)]
  public Parachute Parachute;
  

  protected override bool DroppedOut {
    set {
      droppedOut = value;
      if (value)
        Parachute.Deploy();
    }
  }


  protected void FixedUpdate() {
    Parachute.UpdateState(Time.fixedDeltaTime, 0, 0, 0);
  }
}
