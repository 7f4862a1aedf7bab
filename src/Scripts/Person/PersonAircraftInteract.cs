using UnityEngine;


/// <summary>
/// Interaction for a person in or around one aircraft. Each frame it works out whether the camera
/// is outside, in the cabin or in the cockpit. It shows interior and cockpit only when they are
/// needed, and maps the selected item onto the game panel buttons.
/// </summary>
public class PersonAircraftInteract : PersonInteraction {

	[Space(5f)]

	public Interior Interior;
	public Area InteriorArea;
	[Space(5f)]
	public Cockpit Cockpit;
	public Area CockpitArea;
	public Area CockpitArea2;

	private AircraftPhysics aircraft;


	// Call the base function and get the aircraft physics.
	protected override void Start() {
		base.Start();
		aircraft = GetComponent<AircraftPhysics>();
	}

	// Detect area type on each frame and update the interaction.
	protected override void Update() {
		// Leave interaction directly if the player is not human anymore.
		if (!cams.IsCrtPivotPerson) {
			// EndInteraction is guarded by the area type, so calling it every frame while not
			// human only clears things once.
			EndInteraction();
		}
		else {
			// Leave interaction directly if aircraft disintegrated.
			if (aircraft.IsBodyDestroyed) {
				EndInteraction();
				aircraft.DisableProxyColliders();
			}
			else {
				// Update area status.
				if (areaType == TypeArea.Undefined) {
					// Area detection runs only while the area is undefined; reset makes the sound
					// attenuation jump with no smoothing.
					DetectArea(cams.transform.position, true);
					// Retry search for a potential player, in case it gets eject suddenly at the start of the game.
					if (person == null) {
						person = cams.CrtCamPivot.GetComponentInParent<PersonUserInput>();
					}
				}
				// Enable/disable interior view (optimization).
				Interior.ChangeInnerObjectsVisibility((areaType & TypeArea.Inside) != 0, 3);
				ShowCockpit((areaType & TypeArea.InCockpit) != 0);
				// Set current interaction level.
				SetInteraction();
				// Show item status (began by base-class).
				if (selectedItem != null) {
					InteractiveItem item = selectedItem;
					if (item.ItemCateg == CategoryItem.Seat) {
						// The seat button lights while the person is in the seat view, and the
						// lines are hidden then.
						bool btnEnabled = person.InSpecialView;
						Buttons[0].EnableDisableFrontSprites(btnEnabled);
						Lines.SetActive(!btnEnabled);
					}
					else if (item.ItemCateg == CategoryItem.Engine) {
						bool btnEnabled;
						// For engines, Values[0] is the engine index.
						AircraftPhysics.EnginePropFan engine = aircraft.Engines[item.Values[0]];
						if (engine.IsStopped) {
							btnEnabled = false;
							// The blades slider works only under the same rule OnBladesAngle
							// applies: this engine stopped, and all engines stopped when the props
							// are interlinked.
							Slider.enabled = !aircraft.PropsInterlinked || aircraft.EnginesAllStopped;
						}
						else {
							// Below idle RPM the button flickers at FlickerRate (2 a second)
							// instead of staying lit.
							btnEnabled = engine.RPM < aircraft.EngineIdleRPM ? Useful.FlickerOn : true;
							// Reset gamePanel button to avoid resetting blades without player asking it.
							if (Slider.enabled) {
								Slider.sliderValue = 0f;
								Slider.enabled = false;
							}
						}
						Buttons[0].EnableDisableFrontSprites(btnEnabled);
					}
				}
			}
		}
	}
		

	// Check player location against the interior and cockpit areas, to know where he is (inside / outside).
	protected override void DetectArea(Vector3 camPos, bool reset = false) {
		float extVoiceFactor;
		// Use faster smooth transition between outside<->inside if the player has only swapped in or out.
		float smoothTime = reset ? 0f : 0.6f;

		// Register area if the camera is "inside" the aircraft.
		if (InteriorArea.CheckInside(camPos)) {
			areaType = TypeArea.Inside;
			if (CockpitArea.CheckInside(camPos) || CockpitArea2.CheckInside(camPos)) {
				areaType |= TypeArea.InCockpit;
				extVoiceFactor = 1f;
			}
			else {
				areaType |= TypeArea.OutOfCockpit;
				// Voice factor: 0 outside, 0.9 in the cabin with a door open, 0.97 with all doors
				// closed, 1 in the cockpit.
				extVoiceFactor = Interior.CheckAllDoorsClosed(false) ? 0.97f : 0.9f;
			}
		}
		else {
			// Register area as outside.
			areaType = TypeArea.Outside | TypeArea.OutOfCockpit;
			extVoiceFactor = 0f;
		}
		// Update external voice volume.
		Useful.UseSFXManager.TrySetInsideAttenuation(extVoiceFactor, smoothTime);
	}

	private void ShowCockpit(bool show) {
		// Runs every frame, so the cockpit is only re-prepared when its state actually changes.
		if (Cockpit.IsInside != show) {
			Cockpit.PrepareForInsideView(show);
			Cockpit.SwitchHUDAndScreens(show ? Cockpit.HUDPivot.Both : Cockpit.HUDPivot.None);
		}
	}


	// Set gamePanel interaction according to selected item type (seat, open/close door, flight panel...).
	private void SetInteraction() {
		if (!CanTrySetNewInteraction()) {
			return;
		}

		// Unassign previous selected item to gamePanel buttons (if needed).
		if (prevSelectedItem != null) {
			int[] values = prevSelectedItem.Values;
			int valsLen = values.Length;
			// Door buttons are bound with 1 on selection and -1 here. This must run before
			// prevSelectedItem is overwritten, or the old doors stay bound.
			if (prevSelectedItem.ItemCateg == CategoryItem.Door) {
				for (int i = 0; i < valsLen; i++) {
					// Door i is paired with Buttons[i], so Buttons must have at least as many
					// entries as Values.
					Interior.DoorsOperations[values[i]].AssignButton(Buttons[i], -1);
				}
			}
		}
		// Prepare for next loop.
		prevSelectedItem = selectedItem;

		// Set gamePanel interaction according to current selection item.
		if (selectedItem != null) {
			InteractiveItem item = selectedItem;
			int[] values = item.Values;
			int valsLen = values.Length;
			if (item.ItemCateg == CategoryItem.Seat) {
				// A piloting seat keeps its pilot flavour in Values[0], so it needs at least one
				// value to offer PILOT.
				if (valsLen > 0 && item.IsPilotingSeat) {
					gamePanel.SetInteraction(this, -1f, new string[] { "SEATED", "OnSeatDown", "PILOT", "OnSeatResumePiloting" });
					// Be sure we can't use piloting with the seat.
					Buttons[1].EnableDisableFrontSprites(false);
				}
				else {
					gamePanel.SetInteraction(this, -1f, new string[] { "SEATED", "OnSeatDown" });
				}
			}
			else if (item.ItemType == TypeItem.FlightPanel) {
				gamePanel.SetInteraction(this, -1f, new string[] { "PILOT", "OnResumePiloting" });
				// Be sure we can't use seat camera with currently piloting.
				Buttons[0].EnableDisableFrontSprites(false);
			}
			else if (item.ItemCateg == CategoryItem.Door) {
				if (valsLen == 1) {
					Interior.DoorOperation doorOp = Interior.DoorsOperations[values[0]];
					// Removable 0 gives one OPENED button and 1 gives one EJECTED button, both
					// handled by OnDoorOpen. 2 or more gives both buttons, and the second is lit
					// only once the door is removed.
					if (doorOp.Removable < 2) {
						gamePanel.SetInteraction(this, -1f,
								doorOp.Removable == 0 ? new string[] { "OPENED", "OnDoorOpen" } : new string[] { "EJECTED", "OnDoorOpen" });
						doorOp.AssignButton(Buttons[0], 1);
					}
					else {
						gamePanel.SetInteraction(this, -1f, new string[] { "OPENED", "OnDoorOpen", "EJECTED", "OnDoorEject" });
						doorOp.AssignButton(Buttons[0], 1);
						Buttons[1].EnableDisableFrontSprites(doorOp.CrtDoorState == Interior.DoorState.Removed);
					}
				}
				else {
					// Several values mean a ramp exit with one door operation per button, RAMP on
					// the first and FLAT on the second.
					gamePanel.SetInteraction(this, -1f, new string[] { "RAMP", "OnDoorOpen", "FLAT", "OnDoorOpenAlt" });
					for (int i = 0; i < valsLen; i++) {
						Interior.DoorsOperations[values[i]].AssignButton(Buttons[i], 1);
					}
				}
			}
			else if (item.ItemCateg == CategoryItem.Engine) {
				float currBladesStep = aircraft.Engines[values[0]].BladesAngle;
				// Slider start is the blade angle over the reverse angle, e.g. 10 out of 20 gives
				// 0.5. 0 is forward thrust, 1 is full reverse.
				gamePanel.SetInteraction(this, currBladesStep / aircraft.BladeAngleReverse, new string[] { "STARTED", "OnStartEngine", "BLADES PITCH", "OnBladesAngle" });
			}
			else if (item.ItemCateg == CategoryItem.Flaps) {
				// The cast keeps this from being an integer division: index 2 of full 4 gives 0.5,
				// not 0.
				gamePanel.SetInteraction(this, (float)aircraft.FlapsIndex / aircraft.IdxFlapsFull, new string[] { "FLAPS POSITION", "OnFlapsPosition" });
			}
			else if (item.ItemType == TypeItem.Wings) {
				// No worries on getting PersonInteract cast, only Aircraft has the appropriate class.
				TiltWingPhysics tiltWingPhys = aircraft as TiltWingPhysics;
				if (tiltWingPhys != null) {
					gamePanel.SetInteraction(this, tiltWingPhys.NormalizedTgtThrustAng, new string[] { "WINGS ANGLE", "OnWingsTilt" });
				}
			}
		}
		else {
			gamePanel.SetInteraction(null, -1f);
		}
	}

	// Set area to undefined, hidding deactivation button and hiding/showing correct gamePanel buttons.
	private void EndInteraction() {
		if (areaType != TypeArea.Undefined) {
			areaType = TypeArea.Undefined;
			Interior.ChangeInnerObjectsVisibility(false, 3);
			selectedItem = null;
			// With selectedItem null, this unbinds any door buttons and clears the panel, if the
			// base class allows a new interaction.
			SetInteraction();
		}
	}
		

	private void OnSeatDown() {
		if (ValidateSelectedItem(CategoryItem.Seat)) {
			InteractiveItem item = selectedItem;
			int ixCam = 0, ixOpenShake = 0;
			// Values layout: piloting seats [flavour, camera, open shake], other seats [camera,
			// open shake]. Missing entries stay 0.
			int startIdx = item.IsPilotingSeat ? 1 : 0;		// Skip the piloting value for pilot seats.
			if (item.Values.Length > startIdx) {
				ixCam = item.Values[startIdx];
				if (item.Values.Length > startIdx + 1) {
					ixOpenShake = item.Values[startIdx + 1];
				}
			}
			// The near objects follow whether the person has just taken a seat.
			bool newSeat = person.ToggleSpecialView(cams, aircraft, item.Container, ixCam, ixOpenShake);
			aircraft.GetComponent<CamViews>().ChangeNearObjects(newSeat);
			Useful.PlayClickButtonSound();
		}
	}

	private void OnSeatResumePiloting() {
		if (ValidateSelectedItem(CategoryItem.Seat, 0)) {
			// 1 selects the copilot view; any other value selects the captain's.
			CamPivot.Flavour flavour = selectedItem.Values[0] == 1 ? CamPivot.Flavour.Cockpit_Copilot : CamPivot.Flavour.Cockpit_Captain;
			StartCoroutine(gamePanel.ChangeModeByPhysSystem(aircraft, flavour));
			Useful.PlayClickButtonSound();
		}
	}

	// Resume piloting from the flight panel.
	private void OnResumePiloting() {
		if (ValidateSelectedItem(CategoryItem.Other)) {		// CategOther valid in this case.
			StartCoroutine(gamePanel.ChangeModeByPhysSystem(aircraft));
			Useful.PlayClickButtonSound();
		}
	}
		
	// Toggle door open/closed state.
	private void OnDoorOpen() {
		if (ValidateSelectedItem(CategoryItem.Door, 0)) {
			Interior.DoorOperationToggle(selectedItem.Values[0], true);
		}
	}
		

	// Identical first door operation but refering second door version for exits with ramp.
	private void OnDoorOpenAlt() {
		if (ValidateSelectedItem(CategoryItem.Door, 1)) {
			Interior.DoorOperationToggle(selectedItem.Values[1], true);
		}
	}
		
	// Detach doors from aircraft, if possible.
	private void OnDoorEject() {
		if (ValidateSelectedItem(CategoryItem.Door, 0)) {
			Interior.DoorOperation doorOp = Interior.DoorsOperations[selectedItem.Values[0]];
			// The eject button is lit and the click played only when the door was actually
			// ejected.
			if (doorOp.RemoveEject()) {
				Buttons[1].EnableDisableFrontSprites(true);
				Useful.PlayClickButtonSound();
			}
		}
	}
		

	// Start/stop engine.
	private void OnStartEngine() {
		// The engine toggles only after validation, and the click plays only if the toggle
		// succeeded.
		if (ValidateSelectedItem(CategoryItem.Engine, 0) && aircraft.ToggleEngineState(selectedItem.Values[0])) {
			Useful.PlayClickButtonSound();
		}
	}

	// Update blades angle/blade pith
	private void OnBladesAngle(float sliderVal) {	// sliderVal = [0.0 forward thrust, 1.0 reverse thrust]
		if (ValidateSelectedItem(CategoryItem.Engine, 0)) {
			AircraftPhysics.EnginePropFan engine = aircraft.Engines[selectedItem.Values[0]];
			if (!aircraft.PropsInterlinked) {
				if (engine.IsStopped) {
					// Slider 0..1 maps to 0..BladeAngleReverse, e.g. 0.5 gives half the reverse
					// angle.
					engine.ChangeBladesAngle(sliderVal * aircraft.BladeAngleReverse, 1f);
				}
			}
			else if (aircraft.EnginesAllStopped) {
				engine.ChangeBladesAngle(sliderVal * aircraft.BladeAngleReverse, 1f);
			}
		}
	}

	// Update flaps position with slider.
	private void OnFlapsPosition(float sliderVal) {
		if (ValidateSelectedItem(CategoryItem.Flaps)) {
			aircraft.ChangeFlapsState(sliderVal, true);
			if (sliderVal == 0f) {
				// At exactly 0 the bool overload is also called with false, besides setting
				// position 0.
				aircraft.ChangeFlapsState(false, true);
			}
		}
	}

	// Tilt wings on person interaction.
	private void OnWingsTilt(float sliderVal) {
		if (ValidateSelectedItemByType(TypeItem.Wings)) {
			// No worries on getting PersonInteract cast, only Aircraft has the appropriate class.
			TiltWingPhysics tiltWingPhys = aircraft as TiltWingPhysics;
			if (tiltWingPhys != null) {
				tiltWingPhys.ReceiveThrustAngleInput(new Vector2(0f, -sliderVal));
			}
		}
	}

}
