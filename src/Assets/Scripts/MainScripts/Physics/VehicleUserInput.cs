using UnityEngine;

using System.Linq;

[RequireComponent(typeof(VehiclePhysics))]
public class VehicleUserInput : Controllable {
	[Space(5)]
	public Transform  CamRabbit;

	private VehiclePhysics  vehiclePhys;

	private Vector2  steerReceived;
    private float    throttleReceived;
    private float    brakesReceived;

    private Vector3  camRabbitLocalPos;
    // -2 free look, -1 switching to free look, 0 rabbit to be tracked, 1 rabbit tracked
    private int  camRabbitSet;


    #region ControllableProperties
    public override ControlStatus  State {
		get { return state; }
		set {
            state = value;
            if (value == ControlStatus.Active) {
            	// On activation, this copies the global steer setting and makes the vehicle
            	// mobile.
            	vehiclePhys.LimitSteerAngleWithSpeed = Useful.SteerDependsOnSpeed;

            	vehiclePhys.EnableDisableMovement(true);
            }
		}
	}

    public override Useful.EventReceivers[]  WarningEventReceivers {
        get { return null; }
    }
	#endregion
			
    public bool  FreeLook {
        get { return camRabbitSet < 0; }
    }


    public override void  ExplicitInit() {
    }

	void Awake() {
    	vehiclePhys = GetComponent<VehiclePhysics>();
        PhysSystem = vehiclePhys;

    	// ExternalInput set beforehand is kept, and every other state starts without user input.
    	if (state != ControlStatus.ExternalInput)
			state = ControlStatus.NoUserInput;

        // The rabbit's offset is taken once. Update then keeps placing the rabbit relative to the
        // vehicle with it.
        camRabbitLocalPos = CamRabbit.localPosition;
    }

	protected override void  Update() {
        if (state != ControlStatus.Active) {
            // Losing control drops tracking from 1 back to 0, so it is requested again on the next
            // activation. Free look states stay as they are.
            if (camRabbitSet > 0) {
                camRabbitSet = 0;
            }
            return;
        }

        base.Update();

        if (camRabbitSet >= 0) {
            if (camRabbitSet == 0) {
                Useful.UseFollowCams.SetTrackOther(CamRabbit, 5);
                camRabbitSet = 1;
            }

            var  refv = vehiclePhys.Reverse ? -1 : 1;
            // 0.75 reduces the steer angle but will not be noticed by a player
            var  dirMirr = Quaternion.AngleAxis(refv * vehiclePhys.CrtSteerAngle*0.75f, transform.up) * transform.forward * refv;

            // uses the position of the rabbit on the last frame, thus always slight delay,
            // albeit this should only make a slight arc in camera movement, not e.g.
            // delays infused vertical and horizontal movement, for the rabbit isn't even at any instantaneous
            // position, but actually a mathematical function about interpolated positions of the local Y axis
            // and a few delayed rotations if you want to call them that
            CamRabbit.position = Vector3.Lerp( CamRabbit.position,
                                               transform.position + dirMirr*camRabbitLocalPos.z + transform.up*camRabbitLocalPos.y,
                                               0.005f );
        }
        else if (camRabbitSet == -1) {
            // rabbit exactly where the camera is, but not for long
            Useful.UseFollowCams.SetTrackOther(null, 0);
            camRabbitSet = -2;
        }
	}
		
	void FixedUpdate() {
		if (state == ControlStatus.Active) {
            float    steerInput = 0, throttleInput = 0, brakesInput = 0;

            if (Useful.UseTouchControls) {
                if ((Useful.SteerInputType & Useful.MobileControlMethod.Circular) != 0) {
                    float  origMag = steerReceived.magnitude;
                    if (origMag > Useful.Epsilon) {
                        // A stick magnitude of 0.5 or more counts as full. SteerSmooth squares the
                        // magnitude, so 0.25 gives 0.5, which becomes 0.25.
                        float  mag = Mathf.InverseLerp(0, 0.5f, origMag);
                        if (Useful.SteerSmooth) mag *= mag;

                        float  angle = Vector2.Angle(Vector2.up, steerReceived) * mag;

                        // The sign comes from x. The scaled angle is normalized by the maximum
                        // steering wheel angle.
                        steerInput = Mathf.Sign(steerReceived.x) * Mathf.InverseLerp(0, Useful.GetMaxSteeringWheelAngle(), angle);
                    }
                }
                else {
                    steerInput = Useful.GetSteerOutput(steerReceived.x);
                }

                // tilting wins when it steers harder than the touch control
                if ((Useful.SteerInputType & Useful.MobileControlMethod.Tilt) != 0  &&  Useful.IsTiltCalibrated) {
                    bool  calibrate = false;
                    float  tiltSteer = Useful.GetSteerOutput(Useful.GetCalibratedTilt(ref calibrate).x, true);
                    if (Mathf.Abs(tiltSteer) > Mathf.Abs(steerInput))
                        steerInput = tiltSteer;
                }

                throttleInput = throttleReceived;
                brakesInput = brakesReceived;
            }
            else {
                steerInput = Useful.GetSteerOutput(steerReceived.x);
                // we allow a bit more redundancy
                if (steerInput == 0)
                    steerInput = Input.GetAxis("Roll");
                if (steerInput == 0)
                    steerInput = Input.GetAxis("Yaw");

                // also pitch is used for throttle, although it's also steer for spacecraft
                throttleInput = Input.GetAxis("Pitch");
                if (throttleInput == 0)
                    throttleInput = Input.GetAxis("Throttle");
                // Pulling back brakes instead of reversing. Reversing is only set through
                // ToggleReverse.
                if (throttleInput < 0) {
                    brakesInput = -throttleInput;
                    throttleInput = 0;
                }
                // The strongest of the axis, the UI button and the pulled-back throttle wins.
                brakesInput = Mathf.Max(new float[]{ Input.GetAxis("Brakes"), brakesReceived, brakesInput });
            }

            // This limitation overrides every input with full brakes.
            if ((Limited & Useful.LimitationMask.AutoBrakesAlways) != 0)
                brakesInput = 1;

            vehiclePhys.Move(Time.fixedDeltaTime, steerInput, throttleInput, brakesInput);
		}
        else if (state == ControlStatus.NoUserInput) {
            // Only NoUserInput keeps stopping the vehicle each step. ExternalInput does nothing
            // here.
            vehiclePhys.EnableDisableMovement(false, Time.fixedDeltaTime);
        }
	}

	void ReceiveSteerInput(Vector2 input) {
        steerReceived = input;
    }

	public void ReceiveThrottleInput(Vector2 input) {
        throttleReceived = input.y;
    }

	void ReceiveBrakesInput(GameObject buttonObject) {
        var  trigger = UIButtonMessage.LatestRecordedOperation.GetLastOperation(buttonObject);
        if (trigger != UIButtonMessage.Trigger.Unknown) {
            // A press sets full brakes, and any other known trigger releases them.
            brakesReceived = (trigger == UIButtonMessage.Trigger.OnPress) ? 1 : 0;
            Useful.PlayClickButtonSound();
        }
    }

	void ReceiveAutoBrakesInput() {
        if (vehiclePhys.ToggleAutoBrakes())
            Useful.PlayClickButtonSound();
    }

    void ReceiveReverseInput() {
        if (vehiclePhys.ToggleReverse())
            Useful.PlayClickButtonSound();
    }

    /// <summary>
    /// Switches between free look and following the camera rabbit.
    /// </summary>
    public void SetFreeLook(bool val) {
        if (val) {
            // Entering free look is only allowed from a tracking state. Update then releases
            // tracking once and settles on −2.
            if (camRabbitSet >= 0) {
                camRabbitSet = -1;
            }
        }
        else {
            if (camRabbitSet < 0) {
                camRabbitSet = 0;
            }
        }
    }

    void  ReceiveFreeLookInput(bool check) {
        SetFreeLook(check);
        Useful.PlayClickButtonSound();
    }
}
