/*
 * Runs a cargo bay. It keeps the loaded CargoItems in a list ordered from the front of the bay to
 * the rear exit and places them in the Pivot's local frame, with latitude on x and longitude on z.
 * It also drives airdrops and bay-to-bay transfers. BeginCargoDrop only arms items through
 * StartDropOut; LateUpdate then advances the dropping items each frame, pushes out items that
 * stand between a dropping item and the exit, and opens or jams the flat door. A transfer order is
 * either latched for a single read through IsTransferOrdered, or starts ExecuteUnplannedTransfer
 * as a coroutine with a suitable bay nearby. That coroutine sets HandleTransfer to UnplannedNow,
 * which pauses LateUpdate's drop handling until it ends.
 */
using UnityEngine;
using System.Collections.Generic;


public class CargoBay : ExplicitInitBehaviour {
  public enum Entrance {
    Front,
    Back,
    Both,
  };
  public enum TransferMode {
    Unplanned,
    UnplannedNow,
    /// <summary>
    /// Every mode except UnplannedNow lets LateUpdate advance drops. CargoDirector only latches
    /// transfer orders, while Unplanned looks for a partner bay itself.
    /// </summary>
    CargoDirector = 10,
  };

  public const float SpeedTransfer = 3f;
  /// <summary>
  /// Sentinel for LateUpdate's reference row. It lies outside the row values CrtRow yields (-1, 0,
  /// 1) and means no dropping item has been met yet in this pass.
  /// </summary>
  const int FlagUnknownRowDrop = 10;
  /// <summary>
  /// Seconds added between successive items armed by one drop request, so they leave one after
  /// another at 0, 0.4, 0.8 s and so on.
  /// </summary>
  const float DelayBetweenDrops = 0.4f;


  /// <summary>
  /// Origin and axes of the bay. Items sit at local (latitude, 0, longitude), and the exit lies
  /// along -forward.
  /// </summary>
  public Transform Pivot;
  public float DistFront;
  public float DistBack;
  public float Width;
  public float LengthRamp;
  public float LengthFlat;
  public Entrance Entry;
  [Space(5)]
  public TransferMode HandleTransfer;
  [Space(5)]
  public PhysSystem PhysSystem;
  public Interior Interior;
  [Space(5)]
  public List<CargoItem> Items;

  /// <summary>
  /// 1 when the Pivot came from the proxy colliders, so LateUpdate mirrors interior visibility on
  /// it; 0 when idle; -1 after an item was added or removed, asking LateUpdate for one rigidbody
  /// reset. Adding and removing items never overwrite the value 1.
  /// </summary>
  int cleanRigidParams;
  /// <summary>
  /// Stays -1 until the first RefreshNumItemsCanDrop, which then defaults it to all items.
  /// </summary>
  int numItemsToDrop = -1;
  bool transferOrder;


  public float DistTotal {
    get { return DistFront + DistBack; }
  }

  public string RouteFlag {
    get { return Entry != Entrance.Back ? "Forward" : "Reverse"; }
  }

  public Vector3 DropOutFullVelocity {
    // Bay velocity plus the drop-out speed along the exit direction, so a released item keeps the
    // motion it had while sliding out.
    get { return PhysSystem.Velocity - Pivot.forward * CargoItem.SpeedDropOut; }
  }

  public int NumItemsToDrop {
    get { return numItemsToDrop; }
  }
    
  /// <summary>
  /// Reading consumes the order: the first read after an order returns true, and later reads return
  /// false until another order arrives.
  /// </summary>
  public bool IsTransferOrdered {
    get {
      if (transferOrder) {
        transferOrder = false;
        return true;
      }
      return false;
    }
  }


  public override void ExplicitInit() {
    if (!initialized) {
      // With no Pivot assigned, the proxy colliders' cargo-bay pivot is used and flagged so that
      // LateUpdate keeps its active state in step with interior visibility.
      if (Pivot == null) {
        ProxyColliders pc = PhysSystem.ProxyColl;
        if (pc != null) {
          Pivot = pc.FindExtraPivot(ProxyColliders.ExtraPivotType.CargoBay);
          cleanRigidParams = 1;
        }
      }
      // Items is replaced here, so any list set on the component is discarded; the initialized
      // guard makes the call from Awake and any explicit call harmless.
      Items = new List<CargoItem>();

      initialized = true;
    }
  }
    
  void Awake() {
    ExplicitInit();
  }
    
  void LateUpdate() {
    // A reset requested by adding or removing items is applied once here, so several changes in
    // one frame cost a single reset.
    if (cleanRigidParams < 0) {
      PhysSystem.ResetRigidbodyParams();
      cleanRigidParams = 0;
    }
    else if (cleanRigidParams == 1) {
      bool ivis = Interior.IsInteriorVisible;
      if (ivis != Pivot.gameObject.activeSelf)
        Pivot.gameObject.SetActive(ivis);
    }

    // Drops are not advanced while an unplanned transfer coroutine is moving the items.
    if (HandleTransfer != TransferMode.UnplannedNow) {
      float dt = Time.deltaTime;
      int neededDoorAct = 0;  // 0=nothing, 1=open, 2=jam opened
      float refRow = FlagUnknownRowDrop;
      
      // Items run from the front of the bay (largest longitude) toward the exit. The first
      // dropping item's row becomes refRow, and later idle items in that row are pushed out with
      // it. refRow 0 comes from dropping items in mixed rows or from a middle-row item, and pushes
      // out every later item. Example: dropping item in row -1 at longitude 3, idle items in row
      // -1 at 1 and row 1 at 0; only the item at 1 is started.
      for (int i = 0; i < Items.Count; ++i) {
        CargoItem item = Items[i];
        if (item.InDropOut) {
          // UpdateDropOut returns true in the frame the item leaves. Any item still sliding out
          // sets 2, so the door stays jammed open; 1 results only when every updated item left
          // this frame.
          neededDoorAct = item.UpdateDropOut(dt, -Pivot.forward) ? Mathf.Max(1, neededDoorAct) : 2;
          float itemRow = item.CrtRow;
          if (refRow == FlagUnknownRowDrop)
            refRow = itemRow;
          else {
            if (refRow != itemRow)
              refRow = 0;
          }
        }
        else if (refRow != FlagUnknownRowDrop) {
          float itemRow = item.CrtRow;
          if (itemRow == 0)
            refRow = 0;
          if (itemRow == refRow || refRow == 0) {
            item.StartDropOut(0);
            neededDoorAct = item.UpdateDropOut(dt, -Pivot.forward) ? Mathf.Max(1, neededDoorAct) : 2;
          }
        }
      }

      if (neededDoorAct > 0) {
        // Without a flat door there is nothing to operate, and the return ends this LateUpdate.
        Interior.DoorOperation doorOp = GetFlatDoorStatus();
        if (doorOp == null)
          return;
        // Open once the last item is out; JammedOpen, written only if not already set, while items
        // are still on their way.
        if (neededDoorAct == 1)
          doorOp.CrtDoorState = Interior.DoorState.Open;
        else if (doorOp.CrtDoorState != Interior.DoorState.JammedOpen)
          doorOp.CrtDoorState = Interior.DoorState.JammedOpen;
      }
    }
  }

  /// <summary>
  /// Registers the item and keeps Items sorted by descending longitude: the item goes before the
  /// first entry whose longitude is not greater, so on a tie the newcomer comes first. Example: [5,
  /// 2, -1] plus 2 gives [5, 2(new), 2, -1], while -3 runs past every entry and is appended.
  /// </summary>
  void SetCargoItemInside(CargoItem item, float longitude, float latitude, bool asChild) {
    item.InsideCargoBay = this;
    item.CrtLongitude = longitude;
    item.CrtLatitude = latitude;

    int i, count;
    for (i = 0, count = Items.Count; i < count; ++i)
      if (longitude >= Items[i].CrtLongitude) {
        Items.Insert(i, item);
        break;
      }
    if (i == count)
      Items.Add(item);

    // Only parented items get their transform placed by the bay; vehicles keep their own
    // placement.
    if (asChild) {
      item.transform.parent = Pivot;
      item.transform.localPosition = new Vector3(latitude, 0, longitude);
    }
  }
  public void AddCargoItem(CargoItem item, float longitude, float latitude,
                           float direction = -1) {
    SetCargoItemInside(item, longitude, latitude, true);
    // A negative direction snaps yaw to 0 or 180 degrees, whichever matches the item's current
    // facing relative to the bay. Any other value is used as the yaw in degrees.
    if (direction < 0) {
      if (Vector3.Dot(item.transform.forward, Pivot.forward) > 0)
        item.transform.localEulerAngles = Vector3.zero;
      else
        item.transform.localEulerAngles = new Vector3(0, 180, 0);
    }
    else
      item.transform.localEulerAngles = new Vector3(0, direction, 0);
    if (cleanRigidParams == 0)
      cleanRigidParams = -1;
  }
  /// <summary>
  /// Vehicles stay unparented, so their proxy position is projected on the Pivot's forward and
  /// right axes to give longitude and latitude.
  /// </summary>
  public void AddCargoItem(CargoItemVehicle item) {
    Vector3 delta = item.Vehicle.GetPosOnProxy(true) - Pivot.position;
    SetCargoItemInside(item, Vector3.Dot(Pivot.forward, delta),
                       Vector3.Dot(Pivot.right, delta), false);
    RefreshNumItemsCanDrop(int.MaxValue);  // May join after the items were counted.
  }

  public void RemoveCargoItem(CargoItem item) {
    if (Items.Remove(item)) {
  		// Only items the bay had parented move to the mission's temporary transform.
  		// InsideCargoBay is cleared, but CrtLongitude and CrtLatitude keep their last values,
  		// which the transfer reads when it re-adds the item.
  		if (item.transform.parent == Pivot)
			item.transform.parent = Useful.UseTempMissionTransform;
      item.InsideCargoBay = null;
	}
    if (cleanRigidParams == 0)
      cleanRigidParams = -1;
  }

  public Vector3 GetInsideBayPositionWS(float longitude, float latitude) {
    return Pivot.TransformPoint(latitude, 0, longitude);
  }

  public Vector3 GetInsideBayDirection(CargoItem item) {
    Vector3 forwDir = Pivot.forward;
    return Vector3.Dot(item.transform.forward, forwDir) > 0 ? forwDir : -forwDir;
  }

  /// <summary>
  /// Distance along -forward from the item's longitude to the outer edge of the flat, at longitude
  /// -(DistBack + LengthFlat). Example: longitude 1.5, DistBack 3 and LengthFlat 2 give 6.5.
  /// </summary>
  public float GetDropOutDistance(CargoItem item) {
    return item.CrtLongitude + DistBack + LengthFlat;
  }


  public Interior.DoorOperation GetFlatDoorStatus() {
    return Interior != null ? Interior.FindDoor(Interior.StandardFlatDoorName) : null;
  }

  public Interior.DoorOperation GetRampDoorStatus() {
    return Interior != null ? Interior.FindDoor(Interior.StandardRampDoorName) : null;
  }

  public Interior.DoorOperation GetHookDoorStatus() {
    return Interior != null ? Interior.FindDoor(Interior.StandardHookDoorName) : null;
  }

  /// <summary>
  /// A missing flat door counts as open, but a missing ramp door counts as closed. Callers here
  /// pass (false, false), which checks only the flat door and ignores Opening.
  /// </summary>
  public bool IsRampOrFlatDoorOpen(bool includeOpeningNow, bool checkRamp=true, bool checkFlat=true) {
    if (checkFlat) {
      Interior.DoorOperation doorOp = GetFlatDoorStatus();
      if (doorOp== null
          || doorOp.CrtDoorState == Interior.DoorState.Open
          || doorOp.CrtDoorState == Interior.DoorState.JammedOpen
              || (includeOpeningNow && doorOp.CrtDoorState == Interior.DoorState.Opening))
        return true;
    }
    if (checkRamp) {
      Interior.DoorOperation doorOp = GetRampDoorStatus();
      if (doorOp == null)
        return false;

      return doorOp.CrtDoorState == Interior.DoorState.Open
        || doorOp.CrtDoorState == Interior.DoorState.JammedOpen
            || (includeOpeningNow && doorOp.CrtDoorState == Interior.DoorState.Opening);
    }
    return false;
  }
        
  /// <summary>
  /// True when a body, taken as a circle of radius half its z dimension, overlaps the ramp area:
  /// within half Width of the centre line and between DistBack and DistBack + LengthRamp behind the
  /// Pivot. Example: DistBack 3, LengthRamp 2, radius 1 and a centre 5.5 behind; 4.5 is not beyond
  /// 5, so it overlaps.
  /// </summary>
  public bool CheckObstructingEntrance(PhysSystem physSystem) {
    Vector3 position = physSystem.Position;
    float radius = 0.5f * physSystem.Dimensions.z;
    float lateral = Mathf.Abs(Vector3.Dot(Pivot.right, position - Pivot.position));
    if (lateral - radius > Width * 0.5f)
      return false;
    float longitudinal = - Vector3.Dot(Pivot.forward, position - Pivot.position);
    if (longitudinal + radius < DistBack || longitudinal - radius > DistBack + LengthRamp)
      return false;
    return true;
  }

  /// <summary>
  /// Moves every item of the fuller bay into the other; on equal counts the other bay is the
  /// source. Both controllables are force-stopped and both flat doors jammed open for the duration,
  /// then restored to Unlimited and Open.
  /// </summary>
  System.Collections.IEnumerator ExecuteUnplannedTransfer(CargoBay otherCargoBay) {
    // Suspends LateUpdate drops on this bay and makes new transfer orders here do nothing until
    // the end.
    HandleTransfer = TransferMode.UnplannedNow;

    Controllable thisControllable = GetRelatedControllable();
    Controllable otherControllable = otherCargoBay.GetRelatedControllable();
    if (thisControllable != null)
      thisControllable.Limited = LimitedControl.ForceStop;
    if (otherControllable != null)
      otherControllable.Limited = LimitedControl.ForceStop;

    Interior.DoorOperation doorOpThis = GetFlatDoorStatus();
    if (doorOpThis != null)
      doorOpThis.CrtDoorState = Interior.DoorState.JammedOpen;
    Interior.DoorOperation doorOpOther = otherCargoBay.GetFlatDoorStatus();
    if (doorOpOther != null)
      doorOpOther.CrtDoorState = Interior.DoorState.JammedOpen;

    CargoBay fromCargoBay, toCargoBay;
	if (Items.Count > otherCargoBay.Items.Count) {
      fromCargoBay = this;
      toCargoBay = otherCargoBay;
    }
    else {
      fromCargoBay = otherCargoBay;
      toCargoBay = this;
    }
        
    List<CargoItem> transferItems = new List<CargoItem>(fromCargoBay.Items.Count);
    // The bays meet rear to rear, so each item's longitude and latitude are negated to reach the
    // mirrored spot in the target bay. Items are taken from the exit end of the source list.
    for (int i = fromCargoBay.Items.Count - 1; i >= 0; --i) {
      CargoItem item = fromCargoBay.Items[i];
      fromCargoBay.RemoveCargoItem(item);
      item.StartTransfer(toCargoBay.GetInsideBayPositionWS(-item.CrtLongitude,
                                                           -item.CrtLatitude),
                         toCargoBay.GetInsideBayDirection(item));
      transferItems.Add(item);
    }

    do {
      // Yielding first makes the movement start on the next frame.
      yield return 0;

      // Items move SpeedTransfer units per second. Arrived items are added at the mirrored
      // coordinates with yaw snapped to 0 or 180, and removed from the list; walking backwards
      // keeps RemoveAt from skipping entries.
      float distDelta = SpeedTransfer * Time.deltaTime;
      for (int i = transferItems.Count - 1; i >= 0; --i) {
        CargoItem item = transferItems[i];
        if (item.UpdateTransfer(distDelta)) {
          toCargoBay.AddCargoItem(item, -item.CrtLongitude, -item.CrtLatitude);
          transferItems.RemoveAt(i);
        }
      }
    } while (transferItems.Count > 0);

    RefreshNumItemsCanDrop(int.MaxValue);  // Update status after transfers.

    if (doorOpThis != null)
      doorOpThis.CrtDoorState = Interior.DoorState.Open;
    if (doorOpOther != null)
      doorOpOther.CrtDoorState = Interior.DoorState.Open;

    if (thisControllable != null)
      thisControllable.Limited = LimitedControl.Unlimited;
    if (otherControllable != null)
      otherControllable.Limited = LimitedControl.Unlimited;

    HandleTransfer = TransferMode.Unplanned;
  }

  /// <summary>
  /// Returns the bay's own Controllable, or for a trailer the tractor's, so the vehicle that drives
  /// the bay is the one stopped.
  /// </summary>
  Controllable GetRelatedControllable() {
    Controllable c = GetComponent<Controllable>();
    if (c == null && PhysSystem.TypeSystem == PhysTypeSystem.Trailer) {
      VehiclePhysics veh = ((TrailerPhysics)PhysSystem).TractorVehicle;
      if (veh != null)
        c = veh.GetComponent<Controllable>();
    }
    return c;
  }
        
  /// <summary>
  /// Checks that the two bays face each other rear to rear at the expected spacing. The lateral
  /// offset must be within deviationLimit, and for exactly opposed bays the two forward tests allow
  /// Pivots totalLength ± 0.2 apart. Example: totalLength 8 and Pivots 7.9 apart pass, since 7.9
  /// &lt;= 8.2 and -7.9 &lt;= -7.8; at 7.7 the second test fails.
  /// </summary>
  public bool CheckAlignedWith(CargoBay otherCargoBay, float deviationLimit=1) {
    Vector3 pivDelta = Pivot.position - otherCargoBay.Pivot.position;
    float lateral = Vector3.Dot(Pivot.right, pivDelta);
    if (lateral < -deviationLimit || lateral > deviationLimit)
      return false;
    float totalLength = DistBack + LengthFlat + otherCargoBay.DistBack + otherCargoBay.LengthFlat;
    float longitudinal = Vector3.Dot(Pivot.forward, pivDelta);
    if (longitudinal < 0 || longitudinal > totalLength + 0.2f)
      return false;
    longitudinal = Vector3.Dot(otherCargoBay.Pivot.forward, pivDelta);
    if (longitudinal > -totalLength + 0.2f)
      return false;
    return true;
  }

  /// <summary>
  /// CargoDirector latches the order and Unplanned searches for a partner bay; in UnplannedNow the
  /// order is ignored.
  /// </summary>
  void OnReceiveCargoTransferOrder() {
    if (HandleTransfer == TransferMode.CargoDirector) {
      transferOrder = true;
      Useful.PlayClickButtonSound();
    }
    else if (HandleTransfer == TransferMode.Unplanned) {
      // Each examined candidate overwrites this warning, so the reason from the last candidate is
      // shown.
      WarningsDisplay.WarnType warn = WarningsDisplay.WarnType.CantTransferNoOther;
      if (IsRampOrFlatDoorOpen(false, false)) {
        bool foundAnotherBay = false;
        // Searches a sphere of radius 10 around the outer edge of the flat, on the aircraft and
        // vehicle layers; several colliders of one bay just repeat the same checks.
        Collider[] cols = Physics.OverlapSphere(Pivot.position - Pivot.forward *
                (DistBack + LengthFlat), 10, (1 << Useful.AircraftLayer) |
                                       (1 << Useful.VehiclesLayer));
        for (int i = cols.Length - 1; i >= 0; --i) {
          CargoBay cbay = cols[i].GetComponentInParent<CargoBay>();
          if (cbay == null || cbay == this)
            continue;

          foundAnotherBay = true;

          // Exactly one of the two bays must hold items, and the loaded one must carry no vehicle
          // item. Two empty bays are skipped without changing the warning.
          if (Items.Count > 0) {
            if (cbay.Items.Count > 0) {
              warn = WarningsDisplay.WarnType.CantTransferNoSpace;
              continue;
            }
            if (Items.Find(item => item is CargoItemVehicle) != null) {
              warn = WarningsDisplay.WarnType.CantTransferNoSpace;
              continue;
            }
          }
          else if (cbay.Items.Count > 0) {
            if (cbay.Items.Find(item => item is CargoItemVehicle) != null) {
              warn = WarningsDisplay.WarnType.CantTransferNoSpace;
              continue;
            }
          }
          else
            continue;

          // The first aligned partner with an open flat door starts the transfer and ends the
          // search.
          if (CheckAlignedWith(cbay)) {
            if (cbay.IsRampOrFlatDoorOpen(false, false)) {
              Useful.PlayClickButtonSound();
              StartCoroutine(ExecuteUnplannedTransfer(cbay));
              return;
            }
            else
              warn = WarningsDisplay.WarnType.CantTransferFlatClosed;
          }
          else
            warn = WarningsDisplay.WarnType.CantTransferNotAligned;
        }
        // Partners were found but all were empty, like this bay.
        if (foundAnotherBay && warn == WarningsDisplay.WarnType.CantTransferNoOther)
          warn = WarningsDisplay.WarnType.CantTransferNothing;
      }
      else
        warn = WarningsDisplay.WarnType.CantTransferFlatClosed;
      Useful.UseWarningMessage(warn);
    }
  }


  /// <summary>
  /// int.MinValue keeps the current choice, or selects all items the first time (from -1); any
  /// other value is clamped to 0..Items.Count. The result is then capped to items that can be
  /// airdropped and are neither dropping nor in transfer. Example: 5 items, 3 of them droppable,
  /// and int.MaxValue give 5, then 3.
  /// </summary>
  public void RefreshNumItemsCanDrop(int preferredNumItems=int.MinValue) {
    if (preferredNumItems != int.MinValue)
      numItemsToDrop = Mathf.Clamp(preferredNumItems, 0, Items.Count);
    else if (numItemsToDrop < 0)
      numItemsToDrop = Items.Count;

    int numDroppable = 0;
  	foreach (CargoItem item in Items) {
  		if (!item.CanBeAirdropped || item.InDropOut || item.InTransfer) {
        continue;
      }
      ++numDroppable;
    }
    numItemsToDrop = Mathf.Min(numItemsToDrop, numDroppable);
  }

  /// <summary>
  /// Without a specific item, arms up to numItemsToDrop items from the exit end inward with
  /// staggered delays. With one, arms it together with the items in its way. Returns false when
  /// nothing was armed.
  /// </summary>
  public bool BeginCargoDrop(CargoItem specificItem=null) {
    if (specificItem == null) {
      // A drop is refused when the bay is less than 2 units above the ground.
      if (PhysSystem.GroundDist < 2) {
        Useful.UseWarningMessage(WarningsDisplay.WarnType.CantAirdropOnGround);
        return false;
      }
      if (!IsRampOrFlatDoorOpen(false, false)) {
        Useful.UseWarningMessage(WarningsDisplay.WarnType.CantAirdropNotFlat);
        return false;
      }

      float dropDelay = 0;
      int numDropped = 0;
      bool leftColumnClear = true;
      bool rightColumnClear = true;
    	// Walks inward from the exit. A non-droppable side-row item blocks its column for items
    	// further in, and a non-droppable middle-row item blocks both and stops the walk. A
    	// droppable middle-row item needs both columns clear, otherwise the walk stops; a
    	// droppable side-row item is skipped when its column is blocked. Example, from the exit:
    	// [row -1 fixed, row 1, row 0]; the row 1 item drops at delay 0 and the middle item ends
    	// the walk.
    	for (int i = Items.Count - 1; i >= 0 && numDropped < numItemsToDrop; --i) {
    		CargoItem item = Items[i];
        if (item.InDropOut)
          continue;
        
        float itemRow = item.CrtRow;
        if (item.CanBeAirdropped) {
          if (itemRow == 0) {
            if (!leftColumnClear || !rightColumnClear)
              break;
          }
          else {
            // Protect from dropping in the middle column without having the
            // left and right-most columns empty, further inside the cargobay.
            if (itemRow < 0 && !leftColumnClear || itemRow > 0 && !rightColumnClear)
              continue;
          }
          item.StartDropOut(dropDelay);

          dropDelay += DelayBetweenDrops;
          numDropped += 1;
        }
        else {
          if (itemRow == 0) {
            leftColumnClear = false;
            rightColumnClear = false;
            break;
          }
          if (itemRow < 0)
            leftColumnClear = false;
          else
            rightColumnClear = false;
        }
      }
      // The warning is shown only when items were asked for but none could go.
      if (numDropped == 0) {
        if (numItemsToDrop > 0)
          Useful.UseWarningMessage(WarningsDisplay.WarnType.CantAirdropObstruct);
        return false;
      }

      // Recounts so the items just armed no longer count as droppable.
      RefreshNumItemsCanDrop();
    }
    else {  // Requested to drop a specific cargo item.
      if (!CanItemBeDroppedNow(specificItem))
        return false;
        
      float dropDelay = 0;
      float itemRow = specificItem.CrtRow;

      // Drop all loaded cargoes including requested, but give way to those requiring
      // emptiness behind them, if not dropping cargoes of the middle row.
    	for (int i = Items.Count - 1; i >= 0; --i) {
    		CargoItem item = Items[i];
        // The requested item is armed last, with the largest delay, and the walk stops there,
        // leaving items further in untouched.
        if (item == specificItem) {
          item.StartDropOut(dropDelay);
          break;
        }
        if (!item.InDropOut) {
          // Items nearer the exit in the same row, or all of them for a middle-row request, are
          // armed first in exit order.
          if (itemRow == 0 || item.CrtRow == itemRow) {
            item.StartDropOut(dropDelay);
            dropDelay += DelayBetweenDrops;
          }
        }
      }
    }
    return true;
  }

  /// <summary>
  /// Applies the same column rules as BeginCargoDrop, but only non-droppable, non-dropping items
  /// between the exit and the requested item can block. Every refusal shows a warning.
  /// </summary>
  public bool CanItemBeDroppedNow(CargoItem itemToDrop) {
    if (PhysSystem.GroundDist < 2) {
      Useful.UseWarningMessage(WarningsDisplay.WarnType.CantAirdropOnGround);
      return false;
    }
    if (!IsRampOrFlatDoorOpen(false, false)) {
      Useful.UseWarningMessage(WarningsDisplay.WarnType.CantAirdropNotFlat);
      return false;
    }

    bool leftColumnClear = true;
    bool rightColumnClear = true;
  	for (int i = Items.Count - 1; i >= 0; --i) {
  		CargoItem item = Items[i];
      if (item == itemToDrop)
        break;
        
      if (item.CanBeAirdropped || item.InDropOut)
        continue;

      float itemRow = item.CrtRow;
      if (itemRow == 0) {
        leftColumnClear = false;
        rightColumnClear = false;
        break;
      }
      if (itemRow < 0)
        leftColumnClear = false;
      else
        rightColumnClear = false;
    }
    float itemToDropRow = itemToDrop.CrtRow;
    bool canBeDropped;
    if (itemToDropRow == 0)  // Brutally drop in middle row (clusterbomb effect).
      canBeDropped = leftColumnClear && rightColumnClear;
    else if (itemToDropRow < 0)
      canBeDropped = leftColumnClear;
    else
      canBeDropped = rightColumnClear;

    if (!canBeDropped)
      Useful.UseWarningMessage(WarningsDisplay.WarnType.CantAirdropObstruct);

    return canBeDropped;
  }
}
