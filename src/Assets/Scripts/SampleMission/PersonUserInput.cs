/*
 * Turns touch or axis input into person motion and camera-pivot orientation through a sub-state
 * machine of Move, PrepMove, Parachute and SpecialView. Input receivers store raw values in
 * rawValues, set the jump flag or enter parachute mode. FixedUpdate smooths the inputs and drives
 * PersonPhysics or the Parachute, and Update aims the camera pivot from tilt and turn. Leaving
 * NoUserInput or SpecialView passes through PrepMove, so PersonPhysics.PrepMove runs once on the
 * next fixed step before walking resumes.
 */
using UnityEngine;

[RequireComponent(typeof(PersonPhysics))]
public class PersonUserInput: Controllable
{
  public enum SubState
  {
    Move,
    PrepMove,
    Parachute,
    SpecialView
  }

  [Space(5)]
  public Parachute Parachute;
  // INTERNAL MEMBERS:
  PersonPhysics personPhys;
  SubState subState;
  PhysSystem physSystemSpecView;
  float devLateralSpecView;
  float devForwardSpecView;

  float move;
  float strafe;
  float turn;
  float tilt;
  float idleTilt;
  bool jump;

  /// <summary>
  /// Components: x strafe, y move, z turn, w tilt, each clamped to [-1, 1].
  /// </summary>
  Vector4 rawValues;
  Transform camPivot;
  Vector3 defaultCamPivotLocalPos;
  Quaternion defaultCamPivotLocalRot;
  Useful.AveragerVector3 camRightPara;
  int camLimitMask;
  Useful.EventReceivers evReceiverCamMove;
  //////////////////////////

  override public ControlStatus State
  {
    get {
      return this.state;
    }

    set {
      if (value==ControlStatus.Active) {
        // Only the switch from NoUserInput re-homes the camera pivot and schedules PrepMove.
        // Setting Active again while already Active keeps the current sub-state.
        if (this.state==ControlStatus.NoUserInput) {
          camPivot.parent= transform;
          camPivot.localPosition= defaultCamPivotLocalPos;
          camPivot.localRotation= defaultCamPivotLocalRot;
          subState= SubState.PrepMove;
        }
      } else if (value==ControlStatus.NoUserInput) {
        subState= SubState.Move;
      }
      this.state= value;
    }
  }

  public bool InSpecialView {
    get {
      return subState==SubState.SpecialView;
    }
  }

  public bool InParachuteMode {
    get {
      return subState==SubState.Parachute;
    }
  }

  override public Useful.EventReceivers[] WarningEventReceivers
  {
    get {
      return null;
    }
  }

  override public void ExplicitInit()
  {
    if (!initialized) {
      camLimitMask= 1 << Useful.ProxyCollidersLayer | 1 << Useful.VehiclesLayer;
      initialized= true;
      camRightPara= new Useful.AveragerVector3();
    }
  }

  void Awake()
  {
    ExplicitInit();

    personPhys= GetComponent<PersonPhysics>();
    this.PhysSystem= personPhys;

    // An ExternalInput state set before Awake is kept. Any other state starts as NoUserInput, so
    // the person stays frozen until activated.
    if (state!=ControlStatus.ExternalInput) {
      state= ControlStatus.NoUserInput;
    }
    camPivot= base.GetComponent<CamViews>().Pivots[0].transform;
    defaultCamPivotLocalPos= camPivot.localPosition;
    defaultCamPivotLocalRot= camPivot.localRotation;
  }

  void Start()
  {
    evReceiverCamMove= Useful.UseFollowCams.AddEventReceiver(FollowCams.Event.MainCamMoved, this.gameObject, "OnMainCamMoved");
  }

  void OnDestroy()
  {
    Useful.UseFollowCams.RemoveEventReceiver(FollowCams.Event.MainCamMoved, evReceiverCamMove);
  }

  public bool ToggleSpecialView(FollowCams cams, PhysSystem physSystem=null, Transform newCamPivotParent=null, int devLateralmm=0, int devForwardmm=0)
  {
    bool isEnabled= false;
    // Enters the special view only from Move and leaves only to PrepMove. From PrepMove or
    // Parachute nothing changes, but the near camera is still disabled and clip-plane setting 1 is
    // applied, and false is returned.
    if (subState==SubState.Move) {
      camPivot.parent= newCamPivotParent;
      camPivot.localPosition= Vector3.zero;
      camPivot.localRotation= Quaternion.identity;
      physSystemSpecView= physSystem;
      // Offsets arrive in millimetres: 250 mm becomes 0.25 m.
      devLateralSpecView= devLateralmm* 0.001f;
      devForwardSpecView= devForwardmm* 0.001f;
      subState= SubState.SpecialView;
      isEnabled= true;
    } else if (subState==SubState.SpecialView) {
      camPivot.parent= transform;
      camPivot.localPosition= defaultCamPivotLocalPos;
      camPivot.localRotation= defaultCamPivotLocalRot;
      physSystemSpecView= null;
      subState= SubState.PrepMove;
    }
    cams.EnableDisableNearCamera(isEnabled);
    cams.SetClipPlanes(isEnabled ? 0 : 1);

    return isEnabled;
  }

  override public void DisableOnMissionEnded()
  {
  }

  protected override void Update()
  {
    if (this.state==ControlStatus.Active) {
      base.Update();
      // Eases tilt 10% per frame toward the held tilt plus stick tilt, clamped to ±1.2.
      tilt= Mathf.Clamp(Mathf.Lerp(tilt, idleTilt+rawValues.w, 0.1f), -1.2f, 1.2f);

      if (subState==SubState.Parachute) {
        if (Parachute.CrtState>=Parachute.ParachuteState.Deployed) {
          // The right vector is averaged with the 5 argument, steadying the camera against canopy
          // sway. Forward is levelled from that average, then pitched by tilt·64°. Looking down is
          // capped at 64° from the body's forward.
          camRightPara.AddDataPoint(transform.right, 5);
          Vector3 meanRight= camRightPara.CrtAverage;
          Vector3 fwdPara= Vector3.Cross(meanRight, Vector3.up).normalized;
          Vector3 forw= Quaternion.AngleAxis(-tilt*64, meanRight) * fwdPara;
          if (tilt>0 && Vector3.Angle(transform.forward, forw)>64f) {
            forw= Quaternion.AngleAxis(-64, meanRight) * transform.forward;
          }
          Vector3 meanUp= Vector3.Cross(forw, meanRight);
          camPivot.rotation= Quaternion.LookRotation(forw, meanUp);
        } else {  // jumping out of plane
          // Before deployment the averaged right vector seeded by ReceiveParaInput stays fixed,
          // and only pitch follows tilt.
          Vector3 meanRight= camRightPara.CrtAverage;
          Vector3 fwdPara= Vector3.Cross(meanRight, Vector3.up).normalized;
          fwdPara.y= 2f* tilt;
          camPivot.rotation= Quaternion.LookRotation(fwdPara);
        }
      } else if (subState==SubState.SpecialView) {
        // on rotation, only work on planar projection
        Vector3 clampDir= Useful.GetPlanarVector(camPivot.parent.InverseTransformVector(camPivot.forward), true);
        // rotate in the opposite direction that user pans the stick
        clampDir= Quaternion.AngleAxis((rawValues.z-turn)*170, Vector3.up) * clampDir;
        // Pivot offset scales with how far the view points toward the offset's side. Looking fully
        // to that side (x=1) applies the whole devLateral and devForward; looking the other way
        // applies none.
        float ratio= Mathf.Clamp01(clampDir.x*Mathf.Sign(devLateralSpecView));
        Useful.ChangeTransformLocalPos(camPivot, Useful.ElemName.XZ, ratio*devLateralSpecView, ratio*devForwardSpecView);
        // turn keeps the last stick value, so the rotation above applies only the change since the
        // previous frame.
        turn= rawValues.z;
        clampDir.y= 2f* tilt;
        camPivot.localRotation= Quaternion.LookRotation(clampDir);
      } else {
        // Pitch from tilt: tilt 0.5 gives direction (0,1,1), 45° up.
        camPivot.localRotation= Quaternion.LookRotation(new Vector3(0f, 2f*tilt, 1f));
      }
    }
  }

  void FixedUpdate()
  {
    if (this.state==ControlStatus.Active) {
      if (subState==SubState.SpecialView) {
        // If the vehicle being viewed is destroyed, the view is left automatically, which also
        // schedules PrepMove.
        if (physSystemSpecView!=null && physSystemSpecView.IsBodyDestroyed) {
          ToggleSpecialView(Useful.UseFollowCams);
        } else {
          personPhys.MaintainPos();
        }
      } else if (subState==SubState.PrepMove) {
        personPhys.PrepMove();
        subState= SubState.Move;
      } else {
        if (Useful.UseTouchControls) {
          // Each fixed step halves the gap to the target, smoothing sudden stick changes.
          move= Mathf.Lerp(move, rawValues.y, 0.5f);
          strafe= Mathf.Lerp(strafe, rawValues.x, 0.5f);
        } else {
          move= Mathf.Lerp(move, Input.GetAxis("Pitch"), 0.5f);
          strafe= Mathf.Lerp(strafe, Input.GetAxis("Roll"), 0.5f);
        }
        turn= Mathf.Lerp(turn, rawValues.z, 0.5f);

        if (subState==SubState.Move) {
          personPhys.Move(Time.fixedDeltaTime, move, strafe, turn, jump);
          LimitCamPos();
        } else if (Parachute.UpdateState(Time.fixedDeltaTime, move, strafe, turn)) {
          subState= SubState.Move;
        }
      }
      // Clearing every active step makes a jump press last exactly one fixed step.
      jump= false;
    } else if (this.state==ControlStatus.NoUserInput) {
      personPhys.MaintainPos();
    }
  }

  void OnMainCamMoved(Camera mainCamera)
  {
    if (State==ControlStatus.Active && subState==SubState.Move) {
    }
  }
  
  void LimitCamPos()
  {
    // check collisions ahead and above
    float maxHeight= 2.2f;
    RaycastHit rhh;
    // A 0.1-radius sphere cast up to 2.2 m against proxy colliders and vehicles finds a ceiling.
    // The pivot height becomes the hit distance minus 0.2 but never above its default. A hit at
    // 1.9 gives 1.7.
    if (Physics.SphereCast(transform.position, 0.1f, transform.up, out rhh, maxHeight, camLimitMask, QueryTriggerInteraction.Ignore)) {
      maxHeight= rhh.distance;
    }
    maxHeight= Mathf.Min(maxHeight- 0.2f, defaultCamPivotLocalPos.y);  // radius is 0.2
    Useful.ChangeTransformLocalPos(camPivot, Useful.ElemName.Y, maxHeight);
  }
  
  void ReceiveMoveInput(Vector2 data)
  {
    // With a sensitivity of 0.5, an input of 0.8 becomes 1.2, clamped to 1.
    rawValues.x= Mathf.Clamp(data.x* (1+ Useful.MoveSensitivity), -1, 1);
    rawValues.y= Mathf.Clamp(data.y* (1+ Useful.MoveSensitivity), -1, 1);
  }

  void ReceiveRotateInput(Vector2 data)
  {
    if (data.x==0) {
      // Zeroing turn as well skips the smoothing tail, so rotation stops at once when the finger
      // lifts.
      turn= rawValues.z= 0;
    } else {
      rawValues.z= Mathf.Clamp(data.x* (1f+ Useful.RotateSensitivity), -1, 1);
    }
    if (data.y==0) {
      rawValues.w= 0;
      idleTilt= tilt;  // this will prevent tilt interpolation when fingers are put back on
    } else {
      rawValues.w= Mathf.Clamp(data.y* (1f+ Useful.RotateSensitivity), -1, 1);
    }
  }

  void ReceiveJumpInput()
  {
    jump= true;
    Useful.PlayClickButtonSound();
  }
  
  void ReceiveParaInput()
  {
    subState= SubState.Parachute;
    Parachute.Deploy();
    // set camera right vector for camera adjustment buffer, adding the same for a number of the time steps
    camRightPara.CrtAverage= transform.right;
    camRightPara.CrtNumDataPoints= 5;
    Useful.PlayClickButtonSound();
  }
}
