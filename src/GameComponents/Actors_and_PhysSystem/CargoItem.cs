/*
 * Makes an object loadable into a CargoBay, holding its bay position and two ways of moving. A
 * transfer is started with StartTransfer and stepped by UpdateTransfer toward a destination kept
 * in the world container's frame, with a kinematic rigidbody meanwhile. A drop-out is armed by
 * StartDropOut and stepped through UpdateDropOut from the bay's LateUpdate. The item slides to the
 * exit, tips over the edge, and once more than half its length is past the edge it leaves the bay
 * as a free physics body. transferDir doubles as drop-out state: y is the remaining delay, z the
 * distance left to the edge (-1 past it, 0 when done) and x the distance travelled past the edge.
 */
using UnityEngine;


public class CargoItem : MonoBehaviour {
  public const float SpeedDropStartMin = 2.777778f;
  public const float SpeedDropOut = 8.333334f;

  public float Inertia = 4;
  public float HalfLength;
  public float HalfWidth;
  public float TiltingAngDropOut = 40;
  [Space(5)]
  public bool CanBeAirdropped;

  protected Vector3? transferDest;
  protected Vector3 transferDir;
  protected bool droppedOut;
  protected Rigidbody tempRigidBody;


  public float Length {
    get { return HalfLength + HalfLength; }
  }

  public bool InTransfer {
    get { return transferDest != null; }
  }

  public bool InDropOut {
    get { return transferDest == null && transferDir.z != 0; }
  }
    
  public float CrtLongitude {
    get; set;
  }
    
  public float CrtLatitude {
    get; set;
  }

  /// <summary>
  /// 0 (middle row) when the item's centre is within HalfWidth of the bay's centre line, otherwise
  /// the sign of its side. Example: with HalfWidth 0.6, latitude -1.0 gives -1 and latitude 0.5
  /// gives 0.
  /// </summary>
  public float CrtRow {
    get {
      float sign = Mathf.Sign(CrtLatitude);
      return sign * CrtLatitude - HalfWidth <= 0 ? 0 : sign;
    }
  }

  public CargoBay InsideCargoBay {
    get; set;
  }

  public bool DroppableFromCargoBay {
    get {
      CargoBay cbay = InsideCargoBay;
      if (cbay == null)
        return false;
      return CanBeAirdropped && cbay.PhysSystem.TypeSystem == PhysTypeSystem.Aircraft;
    }
  }

  protected virtual bool DroppedOut {
    set { droppedOut = value; }
  }

  /// <summary>
  /// Angular speed in radians per second that tilts the item by TiltingAngDropOut over HalfLength
  /// of travel at SpeedDropOut. With HalfLength 2 it is 40 * 8.333334 / 2 ≈ 166.7 degrees, about
  /// 2.91 rad, per second.
  /// </summary>
  protected float TiltingAngSpeedDropOut {
    get {
      float speedFactor = SpeedDropOut / HalfLength;
      return TiltingAngDropOut * speedFactor * Mathf.Deg2Rad;
    }
  }


  public void StartTransfer(Vector3 transferDest, Vector3 transferDir) {
    this.transferDest = Useful.UseWorldContainer.ConvertToWorldCont(transferDest);
    this.transferDir = transferDir;

    // A rigidbody added here is recorded so that UpdateTransfer can destroy it on arrival; an
    // existing one is only made kinematic.
    Rigidbody rb = GetComponent<Rigidbody>();
    if (rb == null) {
      rb = gameObject.AddComponent<Rigidbody>();
      rb.interpolation = RigidbodyInterpolation.Interpolate;
      tempRigidBody = rb;
    }
    rb.isKinematic = true;
    rb.useGravity = false;
  }

  public bool UpdateTransfer(float maxDistDelta) {
    if (transferDest == null)
      return true;
    Vector3 destWS = Useful.UseWorldContainer.ConvertToWorldSpace(
							transferDest.GetValueOrDefault());
    Vector3 newPos = Vector3.MoveTowards(transform.position, destWS, maxDistDelta);
    float distToDest = (destWS - newPos).magnitude;
    if (distToDest > 0.001f) {
      transform.position = newPos;
      // Blending by the step over the remaining distance turns the facing in step with the
      // approach. Example: a step of 0.05 with 3 left blends about 1.7 percent.
      Vector3 newDir = Vector3.Lerp(transform.forward, transferDir,
                                    maxDistDelta / distToDest);
      transform.rotation = Quaternion.LookRotation(newDir);
    }
    else {
      transform.position = destWS;
      transform.rotation = Quaternion.LookRotation(transferDir);
      transferDest = null;
      transferDir = Vector3.zero;
      if (tempRigidBody != null) {
        Object.Destroy(tempRigidBody);
        tempRigidBody = null;
      }
      return true;
    }
    return false;
  }

  public virtual void StartDropOut(float delay) {
    CargoBay cbay = InsideCargoBay;
    if (cbay == null)
      return;

    transferDir.z = cbay.GetDropOutDistance(this);
    transferDir.y = delay;
    transferDir.x = 0;
  }

  public virtual bool UpdateDropOut(float dt, Vector3 dirNormal) {
    transferDir.y -= dt;
    if (transferDir.y > 0)
      return false;

    float distDelta = GetDropOutDistDelta(dt);
    transform.position += dirNormal * distDelta;
    CrtLongitude -= distDelta;

    float distTotal = transferDir.z;
    if (distTotal > distDelta)
      transferDir.z = distTotal - distDelta;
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
      CargoBay cbay = InsideCargoBay;
      // Each unit past the edge tilts the item by TiltingAngDropOut / HalfLength degrees about the
      // bay's right axis, so the full angle is reached at half its length.
      transform.Rotate(-cbay.Pivot.right, TiltingAngDropOut * distInside / HalfLength, Space.World);
      // On release the item leaves the bay's list and becomes a dynamic body with the bay's
      // drop-out velocity and tilt rate.
      if (transferDir.x > HalfLength) {
        transferDir.z = 0;
        cbay.RemoveCargoItem(this);

        SetRigidOutOfCargoBay(cbay);
        SendMessage(ProxyColliders.FuncNameOnOutOfProxyParent, SendMessageOptions.DontRequireReceiver);
        DroppedOut = true;
        return true;
      }
    }
    return false;
  }

  protected float GetDropOutDistDelta(float dt) {
    return dt * SpeedDropOut;
  }

  private void SetRigidOutOfCargoBay(CargoBay cargoBay) {
    Rigidbody rb = GetComponent<Rigidbody>();
    if (rb == null) {
      rb = gameObject.AddComponent<Rigidbody>();
      tempRigidBody = rb;
    }
    rb.isKinematic = false;
    rb.useGravity = true;
    rb.interpolation = RigidbodyInterpolation.Interpolate;
    rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
    rb.inertiaTensor = Vector3.one * Inertia;
    rb.velocity = cargoBay.DropOutFullVelocity;
    rb.AddTorque(-cargoBay.Pivot.right * TiltingAngSpeedDropOut, ForceMode.VelocityChange);
  }
}
