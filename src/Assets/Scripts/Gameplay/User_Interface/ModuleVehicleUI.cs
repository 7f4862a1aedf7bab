using UnityEngine;

/// <summary>
/// Vehicle driving panel. LinkTo binds the widgets to a vehicle, or unbinds them when given null,
/// and UpdateUI mirrors the vehicle's state every frame.
/// </summary>
public class ModuleVehicleUI : ModuleGameUI {

    [Space(5)]
    public AxJoystick SteerJoystick;
    public UILabel SteerLabel;

    public Transform Steering;
    public AxJoystick ThrottleJoystick;

    [Space(5)]
    public UIButtonMessage BrakesButton;
    public UIButtonMessage AutoBrakesButton;
    public UISprite AutoBrakesLight;

    [Space(5)]
    public UIButtonMessage ReverseButton;
    public UISprite ReverseLight;

    [Space(5)]
    public UIButton InPersonButton;
    public UICheckbox FreeLookCheckbox;
    
    public ButtonGeneric LightsButton;

    [Space(5)]
    public UIButtonMessage CargoTransferButton;
    public TweenColor CargoTransferTween;
    public UIButtonMessage TrailerCouplingButton;
    public TweenColor TrailerCouplingTween;

    VehiclePhysics vehicle;
    VehicleUserInput userInput;
    TrailerCoupling coupling;

    // support for vehicles with trailer - use this field to set the space between the two action buttons when both of them are in use
    public float BothActionButtonsXOffset = 63f;
	

	public ModuleVehicleUI()
	{
	}


	public override void OneTimeInit(PanelGame gamePanel)
	{
		base.OneTimeInit(gamePanel);
	}


    public override void EnableDisableInput(bool enable, bool inMainMenu)
    {
        if (enable && !inMainMenu)
        {
            if (Useful.UseTouchControls)
            {
                // SteerInputType is a flag set, so tilt and circular mode are tested
                // independently.
                string tiltStatus = (Useful.SteerInputType & Useful.MobileControlMethod.Tilt) != 0 ? "ON" : "OFF";
                string joyStatus = (Useful.SteerInputType & Useful.MobileControlMethod.Circular) != 0 ? "CIRCULAR" : "X-AXIS";
                SteerLabel.text = string.Format("TILT {0}  |  JOYSTICK {1}", tiltStatus, joyStatus);
            }
            else if (gamePanel.ShowMobileControls)
            {
                SteerLabel.text = "TILT ON  |  JOYSTICK X-AXIS";
            }
        }
    }


	public override void LinkTo(MonoBehaviour mechanism, bool missionOver = false)
	{
        GameObject vehicleGO = null;
        vehicle = mechanism != null ? mechanism as VehiclePhysics : null;
        
        if(vehicle != null)
		{
            SetCurrentUIMechanism(PanelGame.UIMechanism.VehicleDrive);
            vehicleGO = vehicle.gameObject;
            foreach (GameObject go in UIContainers)
            {
                go.SetActive(true);
            }
            // we assume that only the local player gets on that vehicle
            userInput = gamePanel.Mission.CrtControllable as VehicleUserInput;
            // connect UIButtons for special actions (Reverse and AutoBrakes) into the local player's comm queue
            userInput.LinkAuxCommandToButton("AutoBrakes", AutoBrakesButton.gameObject, "OnClick");
            userInput.LinkAuxCommandToButton("Reversers", ReverseButton.gameObject, "OnClick");
            userInput.SetFreeLook(FreeLookCheckbox.isChecked);
            // bind the editor vehicle lights button with this vehicle
            ObjectLights vehicleLights = vehicleGO.GetComponent<ObjectLights>();
            if (vehicleLights != null)
            {
                vehicleLights.AssignButton(LightsButton);
            }
            // look for a trailer coupling on this vehicle or its children
            coupling = vehicleGO.GetComponentInChildren<TrailerCoupling>();
            TrailerCouplingButton.gameObject.SetActive(coupling != null);
            // we don't want the trailer button blinking by default...
            EnableDisableTrailerCouplingBlinking(false);
            // we don't want the cargo transfer button by default...
            RefreshCargoTransferButton();
        }
		else
		{
            foreach (GameObject go in UIContainers)
            {
                go.SetActive(false);
            }
            // remove the local player's UIButtons link to aux commands
            userInput = null;
            coupling = null;
            // sanity code, only because this vehicle may not have lights - purpose is to detach them from this UIButton
            LightsButton.BttnMessage.target = null;
            // we don't want this being displayed unless a vehicle is clicked in editor
            TrailerCouplingButton.gameObject.SetActive(false);
            // we don't want this being displayed unless a vehicle is clicked in editor
            CargoTransferButton.gameObject.SetActive(false);
            CargoTransferButton.target = null;
        }
        // This block runs after both branches. In the unlink branch vehicleGO is still null, so
        // every receiver below is cleared. The throttle joystick is only rebound when touch
        // controls are used.
        if (Useful.UseTouchControls)
        {
            ThrottleJoystick.eventReceiver = vehicleGO;
        }
        SteerJoystick.eventReceiver = vehicleGO;
        BrakesButton.target = vehicleGO;
        AutoBrakesButton.target = vehicleGO;
        ReverseButton.target = vehicleGO;
        FreeLookCheckbox.eventReceiver = vehicleGO;
    }
	

	public override void UpdateUI()
	{
		if(vehicle == null)
		{
			return;
		}

		int autoBrakes = vehicle.AutoBrakes;
		// 0 means the light is off, 1 means steady on, and any other value flickers.
		AutoBrakesLight.enabled = autoBrakes == 0 ? false
                                : autoBrakes == 1 ? true
                                : Useful.FlickerOn;
		ReverseLight.enabled = vehicle.Reverse ? Useful.FlickerOn : false;

        // Abs makes the limit apply in reverse too. Leaving the vehicle is only offered below 10.
        InPersonButton.isEnabled = Mathf.Abs(vehicle.FwdAndBackSpeed) < 10f;

        

        // Without touch controls, or while the controllable isn't Active, the thumb follows the
        // vehicle's throttle. Otherwise the finger drives it, and the thumb is only forced to
        // centre at zero throttle.
        if (!Useful.UseTouchControls || gamePanel.Mission.CrtControllable.State != ControlStatus.Active)
        {
            ThrottleJoystick.CalculateAndSetThumbPos(0f, vehicle.ThrottleInput, false);
        }
        else if ( vehicle.ThrottleInput == 0f ) // force recentering if using mobile controls since GUI based reaction to finger lift-off is a bit delayed
        {
            ThrottleJoystick.CalculateAndSetThumbPos(0f, 0f, false);
        }

        
        // The steer angle is mapped onto the wheel's range. For example, with MaxSteerAngle 30 and
        // CrtSteerAngle 15 the ratio is 0.75, and with a max wheel angle of 450 the wheel gets
        // 225, applied negated on Z. InverseLerp clamps the ratio to 0..1.
        float normalizedVehicleSteerAngle = Mathf.InverseLerp(-vehicle.MaxSteerAngle, vehicle.MaxSteerAngle, vehicle.CrtSteerAngle);
        float steeringWheelAngle = Mathf.Lerp(-Useful.GetMaxSteeringWheelAngle(), Useful.GetMaxSteeringWheelAngle(), normalizedVehicleSteerAngle);
		Useful.ChangeTransformLocalEulers(Steering, Useful.ElemName.Z, -steeringWheelAngle);
    }


    /// <summary>
    /// Shows or hides the cargo button for the vehicle's own bay, or for the coupled trailer's bay
    /// when the vehicle has none, and lays out both action buttons.
    /// </summary>
    public void RefreshCargoTransferButton(bool activateForCargoDirector = false)
    {
        if (vehicle == null)
        {
            return;
        }
        GameObject vehicleGO =  vehicle.gameObject;
        CargoBay cargo = vehicleGO.GetComponent<CargoBay>();
        if (cargo == null && coupling != null && coupling.Trailer != null)
        {
            cargo = coupling.Trailer.GetComponent<CargoBay>();
        }
        // The enum is compared by its underlying value. Modes before CargoDirector always show the
        // button, and later ones only when the caller asks.
        bool displayCargoButton = cargo != null && (cargo.HandleTransfer < CargoBay.TransferMode.CargoDirector || activateForCargoDirector);
        CargoTransferButton.gameObject.SetActive(displayCargoButton);
        // The target is set even when the button stays hidden, and cleared when there is no bay.
        CargoTransferButton.target = cargo != null ? cargo.gameObject : null;
        if (displayCargoButton)
        {
            if (!activateForCargoDirector)
            {
                CargoTransferTween.enabled = false;
                CargoTransferTween.color = Color.white;
            }
            else
            {
                CargoTransferTween.enabled = true;
            }
            if (coupling != null)
            {
                // current position for CargoTransferButton is already correct, we just impose/restore offsets
                Useful.ChangeTransformLocalPos(CargoTransferButton.transform, Useful.ElemName.X, -BothActionButtonsXOffset);
                Useful.ChangeTransformLocalPos(TrailerCouplingButton.transform, Useful.ElemName.X, BothActionButtonsXOffset);
            }
            else
            {
                // have to restore original position for CargoTransferButton
                Useful.ChangeTransformLocalPos(CargoTransferButton.transform, Useful.ElemName.X, 0f);
            }
        }
        else if (coupling != null)
        {
            // have to restore original position for TrailerCouplingButton
            Useful.ChangeTransformLocalPos(TrailerCouplingButton.transform, Useful.ElemName.X, 0f);
        }
    }

    /// <summary>
    /// Switching the blink off also resets the colour, so the button doesn't freeze on a mid-tween
    /// tint.
    /// </summary>
    public void EnableDisableTrailerCouplingBlinking(bool enableForCargoDirector)
    {
        TrailerCouplingTween.enabled = enableForCargoDirector;
        if (!enableForCargoDirector)
        {
            TrailerCouplingTween.color = Color.white;
        }
    }


    void OnReceiveCouplingOrder()
    {
        if (coupling == null)
        {
            // irelevant case, but it aligns the context of calling this method with Transfer and PersonVehicleInteract scripts
            return;
        }
        int result = coupling.ExecuteCoupling();
        // A negative result means no action was performed, so there is no refresh and no click
        // sound.
        if (result >= 0)
        {
            // not doing this leads to having and being able to still use CargoTransferButton after detaching but not attaching the trailer
            RefreshCargoTransferButton();
            // happens only if a open/close trailer action was performed
            Useful.PlayClickButtonSound();
        }
    }


    void OnSwitchVehicleToInPerson()
	{
		// calculate safe position to switch person to. If we found it, proceed to do the switch
		PersonPhysics nextPerson = gamePanel.FindControllablePhysSystem<PersonPhysics>();
		// A null exit location silently cancels the switch, without any warning.
		Transform newPersonRef = vehicle.GetComponent<PersonVehicleInteract>().GetValidPersonExitLocation(0.24f, PersonPhysics.HumanMinHeight, nextPerson.CheckMask.value);
		if (newPersonRef != null)
		{
            // An attached trailer must also be leavable at this spot.
            if (vehicle.CanBeLeftHere && (coupling == null || coupling.Trailer == null || coupling.Trailer.CanBeLeftHere))
            {
                // turn off lights if they are on
                ObjectLights vehicleLights = vehicle.GetComponent<ObjectLights>();
                if (vehicleLights != null)
                {
                    vehicleLights.TurnLightOff();
                }
                // we give a partial reset on next character (pos, rot, maybe a input cancelation)
                nextPerson.ResetPos(newPersonRef);
                gamePanel.SwitchToInPerson(nextPerson);
                Useful.PlayClickButtonSound();
            }
            else
            {
                gamePanel.WarnDisplay.OnDisplayWarning(WarningsDisplay.WarnType.CantLeaveVehicleHere);
            }
		}
	}
}
