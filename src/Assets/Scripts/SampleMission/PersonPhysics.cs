/*
 * Moves a person's rigidbody by setting velocities directly with VelocityChange forces, either
 * freely or anchored to a ProxyColliders body it stands on. IntersectProxyColliders, run at Start
 * and at the end of each Move, raycasts down for such a body and stores the anchor point and
 * heading in that body's local space. Move then adds the body's point velocity so the person rides
 * along with it. PrepMove and MaintainPos switch between dynamic and kinematic modes. While
 * kinematic, a camera-move event keeps the person on the anchor. ExplicitInit must run before
 * Move, since it converts speeds and derives drag and jump values.
 */
using UnityEngine;

public class PersonPhysics: PhysSystem
{
  public static Vector3 HumanDimens= new Vector3(0.4f, 1.8f, 0.4f);
  /// <summary>
  /// Degrees of yaw for a full unit change of turn input when TurnByAngle is set.
  /// </summary>
  public const float MaxTurnAngle= 170;
  /// <summary>
  /// Used as the anchor height above a proxy surface, the "on ground" height for jumping there, and
  /// the factor that damps upward speed.
  /// </summary>
  public const float HumanRadius= 0.2f;
  public const float HumanMinHeight= 1.3f;

  [Space(5)]
  public LayerMask CheckMask;
  public float MoveFwdSpeed= 20;  // kph, converted in ExplicitInit()
  public float MoveBackSpeed= 10;
  public float StrafeSpeed= 15;
  public float TurnSpeed= 120;  // degrees per second
  public float TerminalVelocity= 290f;  // kph, converted in ExplicitInit()
  public bool TurnByAngle= true;
  [Space(5)]
  public float BringDownMaxAcc = 40;
  /// <summary>
  /// Extra downward acceleration on a proxy grows with the square of height up to
  /// BringDownMaxHeight, then stays at BringDownMaxAcc.
  /// </summary>
  public float BringDownMaxHeight= 0.5f;
  public float JumpHeight= 1.6f;

  // internal values:
  float turnSpeedRad;
  float prevTurnInput;
  float dragPerSqrSpeed;
  float jumpSpeedForce;
  float jumpAirTime;
  /// <summary>
  /// Counts down while airborne after a jump. While positive it blocks new jumps off a proxy's
  /// surface and the damping of upward speed.
  /// </summary>
  float jumpedInAirTimer;
  int proxyCollidersMask;
  /// <summary>
  /// Non-null while standing over a ProxyColliders body, and the anchor fields below are only
  /// meaningful then.
  /// </summary>
  ProxyColliders proxyParent= null;
  Vector3 posOnProxyLocal;
  Vector3 forwardProxyLocal;
  Vector3 rightProxyLocal;
  /// <summary>
  /// On a proxy, the proxy's velocity at the anchor. After leaving it, leftover carried velocity
  /// that fades out.
  /// </summary>
  Vector3 addedVelocity;
  Useful.EventReceivers evReceiverCamMove;

  //////////////////////////////////////////////
  public override PhysTypeSystem TypeSystem
  {
    get {
      return PhysTypeSystem.Person;
    }
  }

  public override float ForwardSpeed
  {
    get {
      // Only forward motion counts; moving backwards reads as 0.
      return Mathf.Max(0, Vector3.Dot(this.transform.forward, ownRigid.velocity));
    }
  }

  public override float Velo
  {
    get {
      return ownRigid.velocity.magnitude;
    }
  }

  public override Vector3 Acceleration
  {
    get {
      return Vector3.zero;
    }
  }

  public override Vector3 Dimensions
  {
    get {
      return HumanDimens;
    }
  }
  
  public bool IsOnProxyCollider
  {
    get {
      return proxyParent!=null;
    }
  }
  //////////////////////////////////////////////

  public override void ExplicitInit()
  {
    if (initialized) {
      return;
    }

    ownRigid= GetComponent<Rigidbody>();
    // Converts kph to m/s exactly once; the initialized guard keeps repeat calls from scaling
    // again.
    MoveFwdSpeed*= Useful.ConvKmHToMS;
    MoveBackSpeed*= Useful.ConvKmHToMS; StrafeSpeed*= Useful.ConvKmHToMS; TerminalVelocity*= Useful.ConvKmHToMS;
    // Unity's drag slows a body by about drag*v per second. With drag = v²·g/Vt³ that is g·v³/Vt³,
    // which equals gravity at v = Vt. Vt is 290 kph, about 80.6 m/s.
    dragPerSqrSpeed= Useful.Gravity/ Mathf.Pow(TerminalVelocity, 3f);

    // Launch speed v = sqrt(2gh) reaches JumpHeight. If Gravity is 9.81, 1.6 m gives about 5.6
    // m/s, and 2v/g gives about 1.14 s airborne.
    jumpSpeedForce= Mathf.Sqrt(2f* Useful.Gravity* JumpHeight);
    jumpAirTime= 2f* jumpSpeedForce/ Useful.Gravity;  // time from jump until end of free fall at same height

    turnSpeedRad= TurnSpeed* Mathf.Deg2Rad;

    proxyCollidersMask= 1 << Useful.ProxyCollidersLayer;

    initialized= true;
  }

  void Start()
  {
    if (ownRigid==null) {
      ownRigid= GetComponent<Rigidbody>();
    }
    evReceiverCamMove= Useful.UseFollowCams.AddEventReceiver(FollowCams.Event.MainCamMoved, this.gameObject, "MaintainPosOnMainCamMoved");
    // Finds an initial anchor so the first camera-move event or PrepMove can use it.
    IntersectProxyColliders(transform.up);
  }

  void OnDestroy()
  {
    Useful.UseFollowCams.RemoveEventReceiver(FollowCams.Event.MainCamMoved, evReceiverCamMove);
  }

  /// <summary>
  /// Returns to dynamic movement. On a proxy, the person is snapped to the stored anchor with a
  /// level heading and given the proxy's velocity at that point, so they do not slide when physics
  /// resumes.
  /// </summary>
  public void PrepMove()
  {
    gameObject.layer= Useful.PersonsLayer;
    ownRigid.isKinematic= false;

    if (proxyParent!=null) {
      Transform proxyTrans= proxyParent.transform;
      Vector3 pos= proxyTrans.TransformPoint(posOnProxyLocal);
      Vector3 forw= proxyTrans.TransformDirection(forwardProxyLocal);

      transform.position= pos;
      transform.rotation= Quaternion.LookRotation(Useful.GetPlanarVector(forw));
      ownRigid.velocity= proxyParent.LinkedRigid.GetPointVelocity(pos);
      ownRigid.angularVelocity= Vector3.zero;
    } else {
      addedVelocity= Vector3.zero;
    }
  }

  /// <summary>
  /// Sets the velocity for one fixed step. sumForces starts as the desired input velocity, and each
  /// branch subtracts the current relative velocity so the new velocity becomes desired plus
  /// carried velocity plus the kept vertical part. Ends by refreshing the proxy anchor.
  /// </summary>
  public void Move(float dt, float moveInput, float strafeInput, float turnInput, bool jumpInput)
  {
    Vector3 prevVelo= ownRigid.velocity;

    Vector3 proxyPos, forwardProp, rightProp, upDir;
    if (proxyParent!=null) {
      ownRigid.drag= 0;
      Transform proxyTrans= proxyParent.transform;
      proxyPos= proxyTrans.TransformPoint(posOnProxyLocal);
      forwardProp= proxyTrans.TransformDirection(forwardProxyLocal);
      rightProp= proxyTrans.TransformDirection(rightProxyLocal);
      addedVelocity= proxyParent.LinkedRigid.GetPointVelocity(proxyPos);
      upDir= Vector3.up;
    } else {
      // Free movement uses speed-dependent drag; on a proxy, drag is zero so the body follows the
      // proxy exactly.
      ownRigid.drag= prevVelo.sqrMagnitude* dragPerSqrSpeed;

      forwardProp= this.transform.forward;
      rightProp= this.transform.right;
      upDir= this.transform.up;
      proxyPos= Vector3.zero;

      // Velocity carried from a proxy persists only while faster than MoveFwdSpeed. Each
      // horizontal component is capped by the body's current speed on that axis, so it fades as
      // the body slows. Vertical carry is dropped.
      if (addedVelocity.sqrMagnitude>MoveFwdSpeed*MoveFwdSpeed) {
        float signX= Mathf.Sign(addedVelocity.x);
        addedVelocity.x= signX* Mathf.Min(signX*addedVelocity.x, Mathf.Abs(prevVelo.x));
        addedVelocity.y= 0;
        float signZ= Mathf.Sign(addedVelocity.z);
        addedVelocity.z= signZ* Mathf.Min(signZ*addedVelocity.z, Mathf.Abs(prevVelo.z));
      } else {
        addedVelocity= Vector3.zero;
      }
    }

    ///////////////////////////////////////////
    // FORCES
    Vector3 sumForces= Mathf.Abs(moveInput)<0.01f && Mathf.Abs(strafeInput)<0.01f ? Vector3.zero
    : forwardProp* moveInput* (moveInput>0f ? MoveFwdSpeed : MoveBackSpeed) + rightProp* strafeInput* StrafeSpeed;

    if (proxyParent!=null) {
      // From here prevVelo is relative to the proxy, so inputs act in the proxy's frame.
      prevVelo-= addedVelocity;
      bool doFallVel= true;
      float height= Vector3.Dot(transform.position-proxyPos, upDir);
      // Jumping is allowed only within HumanRadius of the anchor, with half the air time set
      // before falling assistance resumes.
      if (jumpInput && height<HumanRadius) {
        sumForces+= upDir* jumpSpeedForce;
        jumpedInAirTimer= jumpAirTime*0.5f;
        doFallVel= false;
      } else if (jumpedInAirTimer>0) {
        jumpedInAirTimer-= dt;
        if (jumpedInAirTimer<=0) {
          // When the timer runs out while still above 0.1 m, the tiny remainder re-runs this check
          // next step. Fall assistance stays off until the person is back near the surface.
          if (height>0.1f) {  // if not on ground
            jumpedInAirTimer= 0.0001f;
            doFallVel= false;
          }
        } else {
          doFallVel= false;
        }
      }

      float prevVSpeed= Vector3.Dot(prevVelo, upDir);  // has to be on proxyparent's local orientation frame
      if (doFallVel && prevVSpeed>0) {
        prevVSpeed*= HumanRadius;
      }
      // Cancels relative horizontal velocity but keeps vertical speed. Upward speed is cut to 20%
      // unless just jumped, damping bounces.
      sumForces-= prevVelo - upDir*prevVSpeed;
      if (doFallVel) {
        // With BringDownMaxHeight 0.5 and BringDownMaxAcc 40, a height of 0.25 gives ratio 0.5 and
        // 40·0.25 = 10 m/s² downward. At or above 0.5 m the full 40 applies.
        float ratio= Mathf.InverseLerp(0, BringDownMaxHeight, height);
        ownRigid.AddForce(- upDir* Mathf.Lerp(0, BringDownMaxAcc, ratio*ratio), ForceMode.Acceleration);
      }
    } else {
      // Off a proxy, a new jump needs the previous air time to have fully elapsed.
      if (jumpedInAirTimer<=0) {
        if (jumpInput) {
          sumForces+= upDir* jumpSpeedForce;
          jumpedInAirTimer= jumpAirTime;
        }
      } else {
        jumpedInAirTimer-= dt;
      }
      float prevVSpeed= Vector3.Dot(prevVelo, upDir);  // has to be on gravity center's local orientation frame
      if (jumpedInAirTimer<=0f && prevVSpeed>0f) {
        prevVSpeed*= HumanRadius;
      }
      // New velocity becomes desired input plus carried velocity plus the kept vertical speed.
      sumForces+= addedVelocity - prevVelo + upDir* prevVSpeed;
    }
    ownRigid.AddForce(sumForces, ForceMode.VelocityChange);
    /////////////////////////////////////////////////////

    if (TurnByAngle) {
      // Turn input acts as a stick position: only its change since the last step rotates. Moving
      // from 0 to 0.5 yaws 85°. Releasing to 0 resets the reference without turning back.
      ownRigid.angularVelocity= Vector3.zero;
      if (turnInput!=0f) {
        float diffAngle= (turnInput - prevTurnInput)* MaxTurnAngle;
        this.ownRigid.MoveRotation(Quaternion.Euler(0f, Useful.ClampAngle(transform.eulerAngles.y+ diffAngle), 0f));
      }
      prevTurnInput= turnInput;
    } else {
      Vector3 requiredTurn= Mathf.Abs(turnInput)<0.01f ?
        Vector3.zero : new Vector3(0, turnInput*turnSpeedRad, 0);
      // Sets yaw rate to turnInput times TurnSpeed, for example 120°/s at full input.
      ownRigid.AddTorque(requiredTurn- ownRigid.angularVelocity, ForceMode.VelocityChange);
    }
    
    // once all forces are applied in FixedUpdate() (but before interpolation applied), check for colliders within range of up dir
    IntersectProxyColliders(upDir);
  }

  /// <summary>
  /// Freezes the body while the person is not walking. Layer 2 is Unity's Ignore Raycast layer, so
  /// the frozen body does not block raycasts.
  /// </summary>
  public void MaintainPos()
  {
    if (!ownRigid.isKinematic) {
      ownRigid.isKinematic= true;
      gameObject.layer= 2;  // ignore raycasts
    }
  }

  void MaintainPosOnMainCamMoved(Camera mainCamera)
  {
    // Keeps a frozen person on the anchor as the proxy moves.
    if (ownRigid.isKinematic && proxyParent!=null) {
      transform.position= proxyParent.transform.TransformPoint(posOnProxyLocal);
    }
  }

  public void ResetPos(Transform location)
  {
    // Clearing the anchor makes the next Move run in free mode until IntersectProxyColliders finds
    // a proxy again.
    proxyParent= null;
    transform.position= location.position;
    transform.rotation= Quaternion.LookRotation(Useful.GetPlanarVector(location.forward));
  }

  /// <summary>
  /// Casts 10 m down from half a unit above, including trigger colliders, against the proxy layer
  /// only. A hit whose rigidbody has a ProxyColliders component becomes the anchor; any other
  /// result clears it.
  /// </summary>
  void IntersectProxyColliders(Vector3 up)
  {
    RaycastHit rayHit;
    if (Physics.Raycast(transform.position+ 0.5f*up, -up, out rayHit, 10, proxyCollidersMask, QueryTriggerInteraction.Collide)) {
      Rigidbody rig= rayHit.rigidbody;
      if (rig!=null) {
        proxyParent= rig.GetComponent<ProxyColliders>();
        if (proxyParent!=null) {
          // The anchor sits HumanRadius above the hit point along world up, so its height matches
          // the jump threshold used in Move.
          posOnProxyLocal= proxyParent.transform.InverseTransformPoint(rayHit.point+ Vector3.up* PersonPhysics.HumanRadius);
          forwardProxyLocal= proxyParent.transform.InverseTransformDirection(transform.forward);
          rightProxyLocal= proxyParent.transform.InverseTransformDirection(transform.right);
          return;
        }
      }
    }
    if (proxyParent!=null) {
      proxyParent= null;
    }
  }
}
