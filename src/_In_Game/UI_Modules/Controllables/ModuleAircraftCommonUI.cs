using UnityEngine;
using System;

public class ModuleAircraftCommonUI : ModuleGameUI {

	[Serializable] public sealed class ModeParams {

		public PanelGame.UIMechanism UIMechanism;
		public bool ShowInPersonButton;
		
		public MultiDrawerShelves.ShelfType[] HideShelfTypes;

		public bool CanShowShelfType(MultiDrawerShelves.ShelfType shelfType) {
			// True unless the type is listed; an empty list hides nothing.
			return Array.FindIndex(HideShelfTypes, (MultiDrawerShelves.ShelfType st) => st == shelfType) < 0;
		}
	
	}    // End of class "ModeParams"

	#region Public inspector fields

	[Space(5f)]
	public SubModuleUI[] SubModules;
	[Space(5f)]
	public ModeParams[] ModesParams;
	[Space(5f)]
	public HeadsUpDisplay HUD;
	[Space(5f)]
	public ButtonGeneric PilotModeButton;
	public ButtonGeneric AutoPilotModeButton;
	public ButtonGeneric SearchCamModeButton;
	[Space(5f)]
	public TweenPosition MiscDrawer;
	public Transform[] MiscArrows;
	public UIDraggablePanel MiscItemsPanel;
	public ButtonGeneric[] MiscButtons;
	public UIButtonMessage[] EnginesButtons;
	public UISprite[] EnginesLightsON;
	public UISprite[] EnginesLightsOFF;
	public Transform HiddenMiscButtonsParent;
	[Space(5f)]
	public Transform VectorIcon;
	public UISprite VectorIconSprite;
	public Transform ElevationIcon;
	public UISprite ElevationIconSprite;
	[Space(5f)]
	public GameObject InPersonButton;
	public MultiDrawerShelves MultipurposeDrawer;
	[Space(5f)]
	public UIButtonMessage ToggleHUDButton;
	public UISprite ToggleHUDLight;
	public UIButtonMessage CycleScreensButton;
	public UILabel CycleScreensLabel;
	[Space(5f)]
	public GameObject AIFlyingMessage;
	[Space(8f)]
	public UILabel DistLabel;
	public float FirstMiscBttnXPos = -160f;
	public float MiscBttnsXDist = 90f;

	#endregion

	#region Non-inspector fields

	protected AircraftPhysics aircraft;
	protected AircraftUserInput userInput;
	protected AircraftAIInput aiInput;
	protected Cockpit cockpit;
	protected CargoBay cargoBay;

	protected float lastCheckDist = 0f;
	protected Checkpoint lastCheckpoint = null;

	protected bool refreshAfterLink = false;

	#endregion

	#region Public properties

	public CargoBay AircraftCargoBay {
		get { return cargoBay; }
	}

	#endregion

	#region UI behaviour

	public override void LinkTo(MonoBehaviour mechanism, bool missionOver = false) {
		ModeParams prms = null;
		GameObject goMechanism = null;
		AircraftPhysics prevAircraft = aircraft;

		aircraft = null;   // Assume no link possible.

		if (mechanism != null) {

			PanelGame.UIMechanism mechanismUI;
			// The component's type picks the mode: AircraftPhysics itself is the pilot,
			// AircraftAIInput the autopilot, any other the search cam.
			aircraft = mechanism as AircraftPhysics;

			// If aircraft is null check if someone is trying to link us to an AircraftAIInput or AircraftAimController component!

			if (aircraft == null) {
				aircraft = mechanism.GetComponent<AircraftPhysics>();
				if (mechanism is AircraftAIInput) { mechanismUI = PanelGame.UIMechanism.AircraftAutoPilot; }
				else { mechanismUI = PanelGame.UIMechanism.AircraftSearchCam; }
			} 
			else {
				mechanismUI = PanelGame.UIMechanism.AircraftPilot;
			}

			// prms is null when ModesParams lacks this mode, and it is read below for the
			// in-person button and the shelves.
			prms = Array.Find(ModesParams, (ModeParams mp) => mp.UIMechanism == mechanismUI);
		}

		if (aircraft != null) {

			// The mode buttons are redrawn on the next UpdateUI.
			refreshAfterLink = true;

			goMechanism = mechanism.gameObject;

			// Buttons, receivers and the drawer are rebuilt only for a new aircraft; a mode switch
			// on the same aircraft only reshows the shelves.
			if (aircraft != prevAircraft) {

				foreach (GameObject go in UIContainers) { go.SetActive( true ); }

				userInput = aircraft.GetComponent<AircraftUserInput>();
				aiInput = aircraft.GetComponent<AircraftAIInput>();
				cockpit = aircraft.GetComponent<Cockpit>();

				Damageable damageable = aircraft.GetComponent<Damageable>();
				if (damageable != null) { 
					Useful.FindAndSetReceiver(damageable.DamageEventReceivers, "_Reserved_PanelGame_", this.gameObject, "OnViewDamageEffect");
				}

				int iMiscBttnsCount = 0;
				// First misc button is placed on the left.
				float MiscBttnsCrtXPos = FirstMiscBttnXPos;

				// An engine button shows only if the EngineN aux command links to it. Buttons go
				// left to right: -160, -70, 20 at the defaults.
				for (int iEng = 0; iEng < EnginesButtons.Length; iEng++) {
					Transform bttnTr = EnginesButtons[iEng].transform;
					string auxCommand = "Engine" + (iEng + 1);
					if (userInput.LinkAuxCommandToButton(auxCommand, bttnTr.gameObject, "OnClick")) {
						bttnTr.parent = MiscItemsPanel.transform;
						Useful.ChangeTransformLocalPos(bttnTr, Useful.ElemName.XY, new float[] { MiscBttnsCrtXPos, 0f });
						// Next misc button will be placed to the right of the current one.
						MiscBttnsCrtXPos += MiscBttnsXDist;
					}
					else {
						bttnTr.parent = HiddenMiscButtonsParent;
					}
				}

				ObjectLights lights = aircraft.GetComponent<ObjectLights>();
				if (lights != null) {
					// Lights and then the interior continue the count and the x position where the
					// previous ones stopped.
					lights.AssignButtons(MiscButtons, ref iMiscBttnsCount, ref MiscBttnsCrtXPos, 0f, MiscBttnsXDist);
				}

				Interior interior = aircraft.GetComponent<Interior>();
				if (interior != null) {
					interior.AssignButtons(MiscButtons, ref iMiscBttnsCount, ref MiscBttnsCrtXPos, 0f, MiscBttnsXDist);
				}

				// The first iMiscBttnsCount buttons stay in the panel. Setting parent keeps the
				// world position, so the local position is saved and put back.
				for (int iMisc = 0; iMisc < MiscButtons.Length; iMisc++) {
					Transform bttnTr = MiscButtons[iMisc].transform;
					if (iMisc < iMiscBttnsCount) {
						Vector3 localPos = bttnTr.localPosition;
						bttnTr.parent = MiscItemsPanel.transform;
						bttnTr.localPosition = localPos;
					}
					else {
						bttnTr.parent = HiddenMiscButtonsParent;
					}
				}

				// The panel's parent is activated briefly, since the scrollbars only update on an
				// active object, then put back as it was.
				bool activeParent = MiscItemsPanel.transform.parent.gameObject.activeSelf;
				if (! activeParent) { 
					// If the panel holding the items is not active, UIScrollbars and UIScrollView components are not internally initialized, we call Awake() manually.
					MiscItemsPanel.Awake();
					MiscItemsPanel.transform.parent.gameObject.SetActive( true );
				}
				MiscItemsPanel.UpdateScrollbars(true);
				MiscItemsPanel.RestrictWithinBounds(true);
				if (! activeParent) { 
					MiscItemsPanel.transform.parent.gameObject.SetActive( false );
				}

				if (MiscDrawer.tweenFactor == 1f) {
					OnExtendRetractMisc();   // Either start retracting or reset arrows direction.
				}

				cargoBay = aircraft.GetComponent<CargoBay>();

				foreach (SubModuleUI uiMod in SubModules) {
					uiMod.SubLinkTo(this);
				}

				ConfigureMultipurposeDrawer( true, prms );

			} // End of "if (aircraft != prevAircraft)"
			else {
				// Reshow only the corresponding shelves:
				ConfigureMultipurposeDrawer( true, prms, true );
			}

			// Disable mechanism controls that we don't need:

			ControlStatusUI stateUI = userInput.StateUI;
			// ExclusiveAI leaves the aircraft UI as it is; the AI message shows instead.
			if (stateUI < ControlStatusUI.ExclusiveAI) {
				gamePanel.EnableDisableAircraftUI( stateUI );
			}
			// Show message informing the player that he'll get control after takeoff
			AIFlyingMessage.SetActive( stateUI == ControlStatusUI.ExclusiveAI );

			// prms must not be null here.
			InPersonButton.SetActive( prms.ShowInPersonButton && gamePanel.FindControllablePhysSystem<PersonPhysics>() != null );

		}
		else {

			userInput = null;
			aiInput = null;
			cockpit = null;

			foreach (GameObject go in UIContainers) { go.SetActive( false ); }
			foreach (ButtonGeneric bttn in MiscButtons) { bttn.BttnMessage.target = null; }

			foreach (SubModuleUI uiMod in SubModules) {
				uiMod.SubLinkTo( null );
			}

			ConfigureMultipurposeDrawer( false );

			if (missionOver) {   // Allow modules to show changes when mission is over...
				// ... including restoring player's aircraft controls:
				gamePanel.EnableDisableAircraftUI(ControlStatusUI.Full);
				lastCheckpoint = null;
			}

		}  // End of "if (! aircraft == null) ... else ..."

		// Runs for both branches; when unlinked goMechanism is null, so these buttons target
		// nothing.
		HUD.LinkToAircraft( aircraft );

		ToggleHUDButton.target = goMechanism;
		foreach (UIButtonMessage bttn in EnginesButtons) { bttn.target = goMechanism; }
	}   // End of method "LinkTo"

	public override void UpdateUI() {

		if (aircraft == null) {
			return;
		}

			if (refreshAfterLink) {
				PilotModeButton.EnableDisableFrontSprites( IsCurrentUIMechanism(PanelGame.UIMechanism.AircraftPilot) );
				AutoPilotModeButton.EnableDisableFrontSprites( IsCurrentUIMechanism(PanelGame.UIMechanism.AircraftAutoPilot) );
				SearchCamModeButton.EnableDisableFrontSprites( IsCurrentUIMechanism(PanelGame.UIMechanism.AircraftSearchCam) );
				refreshAfterLink = false;
			}

			// Hands control to the pilot once the exclusive AI can be overridden. State goes
			// first: the setter now accepts Active because CanOverrideNow holds.
			if ( userInput.StateUI == ControlStatusUI.ExclusiveAI && aiInput.CanOverrideNow ) {
				userInput.State = ControlStatus.Active;
				userInput.StateUI = ControlStatusUI.Full;
				gamePanel.EnableDisableAircraftUI(ControlStatusUI.Full);
				AIFlyingMessage.SetActive(false);
			}

			// EnginesLightsON and EnginesLightsOFF need at least one entry per engine.
			for (int iEng = aircraft.Engines.Length - 1; iEng >= 0; iEng--) {
				AircraftPhysics.EnginePropFan engine = aircraft.Engines[iEng];
				// A negative malfunction shows the off light steadily.
				if (aircraft.GetMalfunction( Damageable.DamageType.Engine1, iEng ) < 0f) {
					EnginesLightsOFF[iEng].alpha = 1f;
					EnginesLightsON[iEng].alpha = 0f;
				}
				else if (engine.RPM > 0f) {   // Engine is on.
					EnginesLightsOFF[iEng].alpha = 0f;
					EnginesLightsON[iEng].alpha = engine.IsStarting( aircraft.EngineIdleRPM ) ? Useful.FlickerAnim : 1f;   // If engine is starting, it flickers faster.
				}
				else {
					EnginesLightsOFF[iEng].alpha = engine.IsShuttingDown ? Useful.FlickerAnim : 0f;   // If the engine is starting or slow, it may be detected as shutting down, therefore we need to flicker the light faster.
					EnginesLightsON[iEng].alpha = 0f;
				}
			}
		   
			bool showVectorIcon = false;
			bool showElevationIcon = false;
			Checkpoint crtTarget = null;
			MarkersDisplay md = gamePanel.MarkDisplay;

			if (aircraft.IsVectorVisible) {
				float distFadeOut;
				// Hidden last frame, the distance jumps to the aircraft's value; while shown, it
				// eases 20% of the way per frame.
				if (VectorIconSprite.enabled == false) {
					lastCheckDist = aircraft.LastCheckedDist;
					distFadeOut = 1f;
				}
				else {
					// Aircraft vector icon is showing, dynamically change the reference distance at which the vector will stabilize in the aircraft flight direction.
					lastCheckDist = Mathf.Lerp( lastCheckDist, aircraft.LastCheckedDist, 0.2f );
					distFadeOut = 0.3f;
				}

				Vector3 worldPos = aircraft.Position;
				Vector3 fwdNorm = aircraft.VeloNorm;

				// DirectionOverCheckpoint may change lastCheckDist through ref.
				crtTarget = gamePanel.Mission.DirectionOverCheckpoint( worldPos, fwdNorm, ref lastCheckDist );   // getting crtTarget here for cockpit indicator
				if (md.RefreshExternalIndicator( VectorIcon, worldPos + fwdNorm * lastCheckDist, aircraft.transform.right, distFadeOut )) {
					// Scale 1.2 at 50 m or closer, 0.4 at 1600 m or farther, about 0.8 at 825 m.
					distFadeOut = Mathf.InverseLerp( 50f, 1600f, lastCheckDist );   // Scale icons to keep on constant size, a part of the fade out process...
					Vector3 tmpScale = Vector3.one * Mathf.Lerp( 0.4f, 1.2f, 1f - distFadeOut );
					VectorIcon.localScale = tmpScale;
					showVectorIcon = true;
					// Elevation angle indicator
					if (Useful.PitchOutputType != Useful.MobileControlMethod.TiltAndCircular && ! aircraft.MightBeLanding) {
						fwdNorm = Quaternion.AngleAxis( aircraft.PitchElevation*Mathf.Rad2Deg - aircraft.PitchAngleInFlightOffset, aircraft.FlatRight ) * aircraft.FlatForward;
						md.RefreshExternalIndicator( ElevationIcon, worldPos + fwdNorm * lastCheckDist, aircraft.FlatRight, distFadeOut );
						ElevationIcon.localScale = tmpScale;
						showElevationIcon = true;
					}
					else {
						showElevationIcon = false;
					}
				}
			}   // End of "if (aircraft.IsVectorVisible)"
			VectorIconSprite.enabled = showVectorIcon;
			ElevationIconSprite.enabled = showElevationIcon;

			// Indicator over the cockpit:

			if (showVectorIcon) {
				// The target checkpoint's arrow is hidden while it is the vector's target and
				// restored when the target changes or the icon hides. A landing checkpoint keeps
				// its arrow.
				if (crtTarget != lastCheckpoint) {
					if (lastCheckpoint != null) {
						md.RefreshMarkerVisual( lastCheckpoint, MarkersDisplay.VisualType.ShowArrow, true );  // Reset cockpit indicator for previous check.
					}
					if (crtTarget != null && crtTarget.TypeCheckpoint != Checkpoint.CheckType.Landing) {  // Hide indicator for landing lane.
						md.RefreshMarkerVisual( crtTarget, MarkersDisplay.VisualType.ShowArrow, false );
					}
					lastCheckpoint = crtTarget;
				}
			}
			else if (lastCheckpoint != null) {  // ! showVectorIcon
				md.RefreshMarkerVisual( lastCheckpoint, MarkersDisplay.VisualType.ShowArrow, true );  // Reset cockpit indicator for previous check.
				lastCheckpoint = null;
			}

			// HUD button feedback

			if (ToggleHUDButton.gameObject.activeSelf) {
				// The HUD button is active only in the captain's and copilot's views, set in
				// ResetOnLinkOrCamChanged; a state of -1 flickers.
				int hudState = cockpit.HUDCrtState;
				if (hudState == 1) {   // On:
					ToggleHUDLight.enabled = true;
				}
				else if (hudState == 0) {   // Off:
					ToggleHUDLight.enabled = false;
				}
				else {   // hudState == -1   // Disabled:
					ToggleHUDLight.enabled = Useful.FlickerOn;
				}
			}

		foreach (SubModuleUI uiMod in SubModules) {
			uiMod.UpdateUI();
		}

	}   // End of method "UpdateUI"

	private void UpdateDistInfo() {

		if ( UnityEngine.Input.GetKeyDown( KeyCode.Alpha0 ) ) {
			DistLabel.text = "0";
		}

		if ( Mathf.Abs( aircraft.Velocity.y ) < 0.5f ) {   // Don't track distance while we move along Y:
			if (aircraft.IsGrounded || aircraft.GroundDist < 2f) {  // Just to use all the height of the wheel...
				float deltaDist = aircraft.ForwardSpeed * Time.deltaTime;   // We assume plane flies horizontal and facing forward all the time....
				float dist = Useful.TryParseFloat( DistLabel.text );
				DistLabel.text = (dist + deltaDist).ToString("F3");
			}
		}
		else if (aircraft.GroundDist > 100f) {      // In a descent and without touching the ground:
			DistLabel.text = "0";
		}
	}   // End of method "UpdateDistInfo"
  
	public void ResetOnLinkOrCamChanged() {
		CamPivot camPiv = gamePanel.Cams.CrtCamPivot;

		// Aircraft vector system:

		VectorIcon.gameObject.SetActive(camPiv.CanShowVectorIcon);
		VectorIconSprite.enabled = false;
		ElevationIconSprite.enabled = false;

		CamPivot.Flavour flav = camPiv.Flavo;

		// HUD toggle only for captain and copilot views. The screens button also shows in the
		// center and instruments views.
		if (flav == CamPivot.Flavour.Cockpit_Captain || flav == CamPivot.Flavour.Cockpit_Close_Captain ||
			flav == CamPivot.Flavour.Cockpit_Copilot || flav == CamPivot.Flavour.Cockpit_Close_Copilot) {
			ToggleHUDButton.gameObject.SetActive( true );
			CycleScreensButton.gameObject.SetActive( true );
			RefreshCycleScreensLabel();
		}
		else {
			ToggleHUDButton.gameObject.SetActive( false );
			if (flav == CamPivot.Flavour.Cockpit_Center || flav == CamPivot.Flavour.Cockpit_Instruments) {
				CycleScreensButton.gameObject.SetActive( true );
				RefreshCycleScreensLabel();
			}
			else {
				CycleScreensButton.gameObject.SetActive( false );
			}
		}

		// Indicator in the cockpit:

		if (lastCheckpoint != null) {
			gamePanel.MarkDisplay.RefreshMarkerVisual( lastCheckpoint, MarkersDisplay.VisualType.ShowArrow, true );  // Reset cockpit indicator for previous check.  Just in case it was showing.
			lastCheckpoint = null;
		}
	}   // End of method "ResetOnLinkOrCamChanged"
	
	#endregion

	#region Callbacks

	void OnExtendRetractMisc() {
		// Toggle the direction also of the drawer.
		gamePanel.ToggleDrawer( MiscDrawer );
		// Arrows point to the inverse direction of the drawer at any given moment (if arrow anim time is the same as the drawer anim time).
		float dir = (MiscDrawer.direction == AnimationOrTween.Direction.Forward) ? 180 : 0;
		// Arrows turn 180° while the drawer plays forward and 0° otherwise.
		foreach (Transform tr in MiscArrows) {
			Useful.ChangeTransformLocalEulers( tr, Useful.ElemName.Z, new float[] { dir } );
		}
		Useful.PlayClickButtonSound();
	}

	void OnCycleCockpitScreens() {
		cockpit.UseScreensPreset(true);
		RefreshCycleScreensLabel();
		Useful.PlayClickButtonSound();
	}
	
	void RefreshCycleScreensLabel() {
		int crtPreset, maxPresets;
		cockpit.GetUsedScreensPreset(out crtPreset, out maxPresets);
		CycleScreensLabel.text = string.Format( "{0} / {1}", crtPreset, maxPresets );
	}

	void ConfigureMultipurposeDrawer(bool populate, ModeParams modePrms = null, bool extendModesDrawer = false) {

		if (populate) {
			// modePrms must not be null when populating.
			bool cargoOption = (cargoBay != null) && modePrms.CanShowShelfType( MultiDrawerShelves.ShelfType.Cargo );
			
			bool showAutoPilotButton = false;
			bool showSearchCamButton = false;

			// Special modes are not available in any mission type:

			if (gamePanel.Mission.TypeOfMission == Mission.TypeGameplay.FreeFlight) {
				// Special modes exist only in free flight, and each needs both its custom item and
				// its component on the aircraft.
				showAutoPilotButton = Useful.UseCustomItem( FFParamType.ItemAutoPilot, null ) && aircraft.GetComponent<AircraftAIInput>() != null;
				showSearchCamButton = Useful.UseCustomItem( FFParamType.ItemSearchCamera, aircraft.gameObject ) && aircraft.GetComponent<AimController>() != null;
			}

			ArrayR<MultiDrawerShelves.ShelfType> shelvesTmp = new ArrayR<MultiDrawerShelves.ShelfType>(0, 2);   // Capacity 2 (cargo and special modes)
			ArrayR<ButtonGeneric> bttnsTmp = new ArrayR<ButtonGeneric>(0, 4);   // Capacity currently 3 (don't need to update if we add new character types!) 

			if (cargoOption) {
				shelvesTmp.Add( MultiDrawerShelves.ShelfType.Cargo );
			}

			if (showAutoPilotButton || showSearchCamButton) {
				shelvesTmp.Add( MultiDrawerShelves.ShelfType.Modes );
			}

			if (shelvesTmp.Count > 0) {
				MultipurposeDrawer.Step1ActivateShelves( shelvesTmp );

				if (cargoOption) {
					MultipurposeDrawer.Step2PopulateShelf( MultiDrawerShelves.ShelfType.Cargo, this.gameObject, null );
				}

				if (showAutoPilotButton || showSearchCamButton) {
					// Character special modes:
					bttnsTmp.ClearCount();
					// Whenever a special mode shows, the pilot button comes first.
					bttnsTmp.Add( PilotModeButton );
					if (showAutoPilotButton) { bttnsTmp.Add( AutoPilotModeButton ); }
					if (showSearchCamButton) { bttnsTmp.Add( SearchCamModeButton ); }
					MultipurposeDrawer.Step2PopulateShelf( MultiDrawerShelves.ShelfType.Modes, this.gameObject, bttnsTmp );
				}
			}
		}
		else {   // ! populate
			MultipurposeDrawer.DeactivateAllShelves();
		}
	}   // End of method "ConfigureMultipurposeDrawer"

	// Shelf "Other" callback:
	void OnSwitchAircraftToInPerson() {
		gamePanel.SwitchToInPerson( null );
		Useful.PlayClickButtonSound();
	}

	// Shelf "Modes" callbacks:
	void OnSwitchToPilotMode() {
		SwitchMode( 1 );
	}
	void OnSwitchToAutoPilotMode() {
		SwitchMode( 2 );
	}
	void OnSwitchToSearchCamMode() {
		SwitchMode( 3 );
	}

	void SwitchMode(int idxMode) {
		Mission msn = gamePanel.Mission;
		int idxAircraft = msn.IdxCrtControllable;
		if (idxMode == 1) {
			if (! IsCurrentUIMechanism( PanelGame.UIMechanism.AircraftPilot )) {
				// The controllable drops user input before the panel relinks to the aircraft
				// itself (a null type).
				msn.CrtControllable.State = ControlStatus.NoUserInput;
				gamePanel.LinkToControllable( idxAircraft, null );
				Useful.PlayClickButtonSound();
			}
		}
		else if (idxMode == 2) {
			if (! IsCurrentUIMechanism( PanelGame.UIMechanism.AircraftAutoPilot )) {
				gamePanel.LinkToControllable( idxAircraft, typeof(AircraftAIInput) );
				Useful.PlayClickButtonSound();
			}
		}
		else if (idxMode == 3) {
			if (! IsCurrentUIMechanism( PanelGame.UIMechanism.AircraftSearchCam )) {
				gamePanel.LinkToControllable( idxAircraft, typeof(AimController) );
				Useful.PlayClickButtonSound();
			}
		}
	}

	#endregion

}   // End of class "ModuleAircraftCommonUI"
