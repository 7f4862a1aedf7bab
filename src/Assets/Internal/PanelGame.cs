using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Derive a class from this to be your root object in scene.
/// </summary>
public abstract class PanelGame : MenuBase
{
	/// <summary>
	/// All the mechanisms that have a user-input connected
	/// (according to controls scheme (all time, relative to enviroment, etc) to block - RollPitch, Yaw, Throttle, etc)
	/// </summary>
	public enum UIMechanism
	{
		/// <summary>
		/// The numeric order matters: SetCurrentUIMechanism only ever raises CrtUIMechanism, so a
		/// higher value wins over a lower one.
		/// </summary>
		None = 0,

		AircraftPilot = 1,
		AircraftAutoPilot = 2,
		AircraftSearchCam = 3,
		AircraftAimWeapons = 4,

		VehicleDrive = 11,
		
		PersonControl = 21
	}

	/// <summary>
	/// Define different blocks of UI elements in inspector (joys, brakes, Cam, etc) and apply Block sets (already defined) at runtime.
	/// </summary>
	public enum UIBlock	// help enums
	{
		/// <summary>
		/// Each value is an index into the UIBlocks array, so the inspector array must follow this
		/// exact order.
		/// </summary>
		RollPitch = 0,
		Yaw = 1,
		Throttle = 2,
		Brakes = 3,
		AutoBrakes = 4,
		Reverse = 5,
		LandingGear = 6,
		FlapsOrVTOL = 7,
		Cams = 8,
		Info = 9,
		MiscItems = 10,
		PaningArea = 11,
		AuxBrakes = 12,
		MultiDrawer = 13,
		Reserved4 = 14,
		Move = 15,
		Rotate = 16,
		InteractItems = 17,
		Reserved5 = 18,
		Reserved6 = 19,
		Reserved7 = 20,
		Reserved8 = 21,
		VehicleThrottle = 22,
		TransferCargo = 23,

		_Switch_ = 255
	}

	/// <summary>
	/// Configurations (according to UIBlock enum)
	/// </summary>
	public enum UIBlocksConfig
	{
		Full = 0,
		AircraftExclusiveAI = 1,
		AircraftCargo = 2
	}

	/// <summary>
	/// For MainGame advanced mode - use EndContainer instead.
	/// </summary>
	public enum UIMode
	{
		Play,

		EndSuccess,
		EndFailure,

		CutScene
	}

	public bool ShowMobileControls;

	public bool TestingWithKeysInput = false;       // if true, can use inputs like in standalone player...

	/// <summary>
	/// Strongly connected to all child panels that have Predefined (cloned) positions, that need to be refreshed
	/// if camera viewport size is changed through health display, etc.
	/// </summary>
	[Space(5)]
	public UIPanel OwnUIPanel;						// have to be assigned in inspector

	/// <summary>
	/// Assign different modules for in-game UI.
	/// </summary>
	[Space(5)]
	public ModuleGameUI[] Modules;

	/// <summary>
	/// Show warning signs on the right side.
	/// </summary>
	[Space(5)]
	public WarningsDisplay WarnDisplay;

	/// <summary>
	/// Show in-world markers on the left side.
	/// </summary>
	public MarkersDisplay MarkDisplay;

	/// <summary>
	/// Show messages on the center.
	/// </summary>
	public MessageDisplay MsgDisplay;

	/// <summary>
	/// Handle special drag like for rotations, turnings, etc.
	/// </summary>
	public AxSimpleDrag PaningArea;

	/// <summary>
	/// Container of general UI elements - Mode, Ctrls, Cams, Info, etc. - can be disabled manually.
	/// </summary>
	[Space(5)]
	public GameObject SubPanel;						// general components ON/OFF - see UIMode

	/// <summary>
	/// Container for Win/Lose message and meter - enable only in MainGame advanced mode.
	/// </summary>
	public GameObject EndContainer;					// Win/Lose components ON/OFF - see UIMode

	/// <summary>
	/// Show "Success" or "Failure" text label.
	/// </summary>
	public UILabel FinishLabel;						// (MainMode) message for race ended, success or not, that it reflects in EndMeter...

	/// <summary>
	/// Color of labels, ... in normal state.
	/// </summary>
	[Space(5)]
	public Color ColorNormal;                       // SubPanel elements color "Normal"

	/// <summary>
	/// Color of labels, etc. in pressed state.
	/// </summary>
	public Color ColorSelected;						// SubPanel elements color "Selected"

	/// <summary>
	/// Color of labels, ... in end stated - failure only state.
	/// </summary>
	public Color ColorWarning;

	/// <summary>
	/// Display current camera.
	/// </summary>
    [Space(5)]
    public UILabel CamLabel;						// curently represents text of active camera

	/// <summary>
	/// Display current FPS.
	/// </summary>
	public UILabel FPSLabel;						// FPS...

	/// <summary>
	/// List of blocks of UI elements - see UIBlock for sequence.
	/// </summary>
	[Space(5)]
	public GameObject[] UIBlocks;					// RollPitch, Yaw, Throttle, Brakes, AutoBrakes...

	/// <summary>
	/// Display debug messages.
	/// </summary>
	[Space(5)]
	public UILabel DebugLabel;                      // reserved - for debug messages

	public static float DisabledAlpha = 0.6f;


	#region Runtime usage fields

	protected Mission mission;							// reference to current mission
	protected ControlStatus inputPrevState;				// helper to store previous state used in EnableDisableGameplay() calls

	protected FollowCams cams;							// drive camera system
	protected ModuleAircraftCommonUI moduleAircraftCommon;	// not Null only for AppAirplaneDLC...
	protected ModuleAircraftCtrlsUI moduleAircraftCtrls;// not Null only for AppHelicopterDLC
	protected ModuleAimCtrlsUI moduleAimCtrls;			// not Null only for AppAssaultCourseDLC
	protected ModuleVehicleUI moduleVehicle;			// not Null in many applications
	protected ModulePersonUI modulePerson;				// not Null in some applications

	protected int frameCount;
	protected float timePile;
	/// <summary>
	/// This is the interval in seconds between FPS recalculations.
	/// </summary>
	protected float updateRateInv = 0.25f; // update 4 times a second
	protected float fps;

	#endregion


	#region Members accessed at runtime

	public Mission Mission { get { return mission; } }
	
	public FollowCams Cams { get { return cams; } }

	public CamPivot.Flavour StoredCamFlavour { get; set; }
	
	public float UIAlpha // useful to make it translucent while reading briefing, timing, training, etc
	{
		get { return uiAlpha; }
		set { uiAlpha = value; uiAlphaDirty = true; }
	}
	private float uiAlpha = 1.0f;
	private bool uiAlphaDirty = false;

	public UIMechanism CrtUIMechanism { get; protected set; }

	/// <summary>
	/// Can be null, if Module for vehicle does not exist yet (e.g. for Airplane).
	/// </summary>
	public ModuleVehicleUI ModuleVehicle { get { return moduleVehicle; } }

	/// <summary>
	/// Non-null only for AppAssaultCourseDLC.
	/// </summary>
	public AimController InAimMode { get { return moduleAimCtrls != null ? moduleAimCtrls.AimCtrl : null; } }

	#endregion

	
	public virtual void OneTimeInit()
	{
		Useful.UseGamePanel = this;
		cams = Useful.UseFollowCams;

		// initiate sub-panels
		foreach (ModuleGameUI module in Modules)
		{
			module.OneTimeInit(this);

			// create a shortcut to "special" modules
			if (module is ModuleAircraftCommonUI) moduleAircraftCommon = module as ModuleAircraftCommonUI;
			else if (module is ModuleAircraftCtrlsUI) moduleAircraftCtrls = module as ModuleAircraftCtrlsUI;
			else if (module is ModuleAimCtrlsUI) moduleAimCtrls = module as ModuleAimCtrlsUI;
			else if (module is ModuleVehicleUI) moduleVehicle = module as ModuleVehicleUI;
			else if (module is ModulePersonUI) modulePerson = module as ModulePersonUI;
		}

		WarnDisplay.OneTimeInit();
		MarkDisplay.OneTimeInit();
		MsgDisplay.OneTimeInit();
	}

	public override UICheckbox GetMenuCheckbox()
	{
		return null;
	}

	/// <summary>
	/// Called from out, e.g. Mission, MainGame underMenu to enter "End" From Play mode and vice-versa.
	/// </summary>
	public void EnableDisableGameUI(UIMode mode)
	{
		if (mode == UIMode.Play)
		{
			SubPanel.SetActive(true);
			EndContainer.SetActive(false);
		}
		else
		{
			SubPanel.SetActive(false);

			// This relies on the declared order Play, EndSuccess, EndFailure, CutScene; CutScene
			// hides both SubPanel and EndContainer.
			if (mode <= UIMode.EndFailure)
			{
				EndContainer.SetActive(true);
				FinishLabel.color = (mode == UIMode.EndSuccess) ? ColorSelected : ColorWarning;
			}
			else
				EndContainer.SetActive(false);
		}
	}
	
	public void EnableDisableAircraftUI(ControlStatusUI stateUI)
	{
		bool fullControls = (stateUI == ControlStatusUI.Full);

		GameObject[] uiBlocks = this.UIBlocks;
		GameObject throttleObj = uiBlocks[(int)UIBlock.Throttle];

		// The throttle thumb is reset only when the throttle block goes from hidden to shown.
		if (fullControls && !throttleObj.activeSelf)
			moduleAircraftCtrls.ResetThrottleThumbPos();

		throttleObj.SetActive(fullControls);
		uiBlocks[(int)UIBlock.Yaw].SetActive(fullControls);
		uiBlocks[(int)UIBlock.Brakes].SetActive(fullControls);
		uiBlocks[(int)UIBlock.AutoBrakes].SetActive(fullControls);
		uiBlocks[(int)UIBlock.Reverse].SetActive(fullControls);
		uiBlocks[(int)UIBlock.LandingGear].SetActive(fullControls);
		uiBlocks[(int)UIBlock.FlapsOrVTOL].SetActive(fullControls);
		uiBlocks[(int)UIBlock.RollPitch].SetActive(fullControls);
		uiBlocks[(int)UIBlock.AuxBrakes].SetActive(fullControls);
		uiBlocks[(int)UIBlock.MultiDrawer].SetActive(fullControls);
		
		// The Info block is shown in every ControlStatusUI state.
		uiBlocks[(int)UIBlock.Info].SetActive(true);

		if (stateUI == ControlStatusUI.ExclusiveAI)
		{
			uiBlocks[(int)UIBlock.Cams].SetActive(true);
			uiBlocks[(int)UIBlock.MiscItems].SetActive(false);
		}
		else if (stateUI == ControlStatusUI.CargoCinematic)
		{
			uiBlocks[(int)UIBlock.Cams].SetActive(false);
			uiBlocks[(int)UIBlock.MiscItems].SetActive(true);
		}
		else
		{
			uiBlocks[(int)UIBlock.Cams].SetActive(true);
			uiBlocks[(int)UIBlock.MiscItems].SetActive(true);
		}
	}

	/// <summary>
	/// Handles: menu shows/hides, change to cinimatics/3rd/1st pivot cam for gameplay, change cam control etc.
	/// </summary>
	public void EnableDisableGameplay(bool enable, bool inMainMenu = false, bool adjustCamera = true)
	{
		// disable/enable mission logic update & aircraft (or other) controllables
		if (mission != null)
		{
			if (enable)
				RefreshUIPanelsOpacity();

			Controllable crtCtrl = mission.CrtControllable;
			if (crtCtrl != null)
			{
				if (enable)
					crtCtrl.State = inputPrevState != ControlStatus.NoUserInput ? inputPrevState : ControlStatus.Active;
				else
				{
					// The state must be saved before it is overwritten, or the next enable could
					// not restore it.
					inputPrevState = crtCtrl.State; // store current controlable status and disable control
					crtCtrl.State = (inMainMenu ? ControlStatus.Paused : ControlStatus.NoUserInput);
				}
			}

			foreach (ModuleGameUI module in Modules)
				module.EnableDisableInput(enable, inMainMenu);
		}
		
		if (adjustCamera)
		{
			// Outside the main menu, the camera is changed only when the current pivot is neither
			// special nor interior.
			if (inMainMenu || (!cams.IsCrtPivotSpecial && cams.CrtCamGategory != CamPivot.Category.Interior))
			{
				if (inMainMenu)
					cams.ResetOutsideFOVParam();

				// in-game, activated from mission switch, or inMainMenu; if not in-game, set a fancy camera
				cams.SelectCamPivot(enable ? StoredCamFlavour : CamPivot.Flavour.Forward_Floating, inMainMenu, CamPivot.Category.Undefined);
				
				if (!enable) // main menu, no control
					cams.AutoRotateAroundTarget = true;
			}

			if (enable) // disable this while still in menu...
			{
				cams.AutoRotateAroundTarget = false;
				CamLabel.text = cams.CrtCamString;
			}
		}
		
	}

	/// <summary>
	/// Refresh local or (if parent == null) ALL UIPanels alphas...
	/// </summary>
	public void RefreshUIPanelsOpacity(Transform parent = null)
	{
		if (parent == null)
		{
			// The whole tree is re-alpha'd only after UIAlpha changed; the per-parent branch
			// always applies.
			if (uiAlphaDirty)
			{
				// The alpha never goes below 0.002, even when UIAlpha is 0.
				OwnUIPanel.SetAlphaRecursive(Mathf.Max(0.002f, uiAlpha), true);
				uiAlphaDirty = false;
			}
		}
		else
		{
			float alpha = Mathf.Max(0.002f, uiAlpha);
			UIPanel[] uiPanels = parent.GetComponentsInChildren<UIPanel>(true);
			foreach (UIPanel uiPanel in uiPanels)
				uiPanel.alpha = alpha;
		}
	}
	
	public void LinkToMission(Mission mission)
	{
		if (mission != null)
		{
			this.mission = mission;

			// LinkToControllable returns false for Menu and Viewer missions, which also clears
			// mission, so no modes are initiated.
			if (LinkToControllable(-1))
				InitiateModesOnLinkToMission();
		}
		else
		{
			this.mission = null;
			// A later enable without an intervening disable restores this Paused state as it is.
			inputPrevState = ControlStatus.Paused;

			WarnDisplay.LinkToWarningsSource(null, true);
			MarkDisplay.RemoveAllMarkers();
			MsgDisplay.Clear();

			// link to null
			foreach (ModuleGameUI module in Modules)
				module.LinkTo(null, true);
		}
	}

	protected virtual void InitiateModesOnLinkToMission()
	{
		foreach (ModuleGameUI module in Modules)
			module.AfterLinkToMission();
	}

	/// <summary>
	/// Called by input mdlCamSwitch and modules for all child object's buttons.
	/// </summary>
	/// <param name="idxControllable">if -1, will use Mission's controlable</param>
	/// <param name="mechanismType"></param>
	public bool LinkToControllable(int idxControllable, Type mechanismType = null)
	{
		CrtUIMechanism = UIMechanism.None;
		MonoBehaviour physSystem = null;
		// mission must already be set; with idxControllable -1, the mission's current controllable
		// is kept.
		Controllable controllable = mission.CrtControllable;

		if (idxControllable >= 0)
		{
			// No need to put AI in control state
			if (controllable != null && controllable.State != ControlStatus.ExternalInput)
				controllable.State = ControlStatus.NoUserInput;
			
			controllable = mission.Controllables[idxControllable];
			
			if (mechanismType == null)
			{
				controllable.State = ControlStatus.Active;
				// State is read back after being set; if it reports ExternalInput, the UI is
				// switched to the AI-only layout.
				if(controllable.State == ControlStatus.ExternalInput)
					controllable.StateUI = ControlStatusUI.ExclusiveAI;
			}
			else
				controllable.State = ControlStatus.ExternalInput;

			mission.CrtControllable = controllable;
		}

		// Panning goes back to the camera on every relink; ResetCamViewsAfterSpecialCameraSet can
		// redirect it later.
		PaningArea.Receiver.ReceiverObject = cams.gameObject;

		if (controllable != null)
		{
			// No need for panel, exit!!!
			if (mission.TypeOfMission == Mission.TypeGameplay.Menu || 
				mission.TypeOfMission == Mission.TypeGameplay.Viewer)
			{
				ResetCamViews(controllable, CamPivot.Flavour.Invalid);
				// Clearing mission makes Update and the other mission-driven calls stop for these
				// mission types.
				mission = null;
				return false;
			}

			if (mechanismType == null)
				physSystem = controllable.PhysSystem;
			else
				physSystem = (MonoBehaviour)controllable.GetComponent(mechanismType);
		}

		foreach (ModuleGameUI module in Modules)
			module.LinkTo(physSystem, false);

		ResetOnLinkOrCamChanged();

		return true;
	}

	/// <summary>
	/// Handles: "enable AI if available", map button pressed (AIEnableButton.cs), etc.
	/// </summary>
	public void SetCurrentUIMechanism(UIMechanism uiMechanism, bool useSpecialCamViews)
	{
		// CrtUIMechanism is reset to None at each LinkToControllable, so after relinking the
		// highest value reported by the modules is kept.
		if (uiMechanism > CrtUIMechanism)
			CrtUIMechanism = uiMechanism;

		if (!useSpecialCamViews) // mostly for AI mode, where we don't want to switch back to normal cams
			ResetCamViews(mission.CrtControllable, CamPivot.Flavour.Invalid);
	}

	public T GetModule<T>() where T : ModuleGameUI
	{
		foreach (ModuleGameUI module in Modules)
			if (module is T) return module as T;

		return null;
	}

	/// <summary>
	/// Adjust to setup interaction - called by other mdl...UI when looking at certain objects set custom buttons names.
	/// </summary>
	public void SetInteraction(PersonInteraction interaction, float sliderVal, params string[] labelsAndFunctions)
	{
		if (modulePerson != null)
			modulePerson.SetInteraction(interaction, sliderVal, labelsAndFunctions);
	}

	public int GetCrtInteractionItemId(out float dist)
	{
		if (modulePerson != null)
		{
			dist = modulePerson.CrtInteractItemDist;
			return modulePerson.CrtInteractItemUniqueId;
		}
		// -1 for both the id and the distance means there is no person module or no selected item.
		dist = -1;
		return -1;
	}

	public T FindControllablePhysSystem<T>() where T : MonoBehaviour
	{
		int controllableIdx = mission.Controllables.FindByPredicate(c => (c.PhysSystem is T));
		// The first controllable whose PhysSystem is a T is used; null if there is none.
		return (controllableIdx < 0) ? null : (mission.Controllables[controllableIdx].PhysSystem as T);
	}

	/// <summary>
	/// Enter mode for a certain physSystem (e.g. when person enters a vehicle or airplane, switch back to normal view).
	/// </summary>
	/// <param name="physSystem"></param>
	/// <param name="camFlavour"></param>
	/// <returns></returns>
	public IEnumerator ChangeModeByPhysSystem(MonoBehaviour physSystem, CamPivot.Flavour camFlavour = CamPivot.Flavour.Invalid)
	{
		Useful.UseUIManager.FadeOut(false);
		// One frame passes after the fade-out starts, before the controllable changes.
		yield return 0;

		AircraftPhysics aircraftPhys = physSystem as AircraftPhysics;
		// The flavour is stored only for aircraft; for other systems it is ignored.
		if (camFlavour != CamPivot.Flavour.Invalid && aircraftPhys != null)
			StoredCamFlavour = camFlavour;

		// search for correct controllable
		for (int i = mission.Controllables.Count - 1; i >= 0; i--)
		{
			if (mission.Controllables[i].PhysSystem == physSystem)
			{
				Type mechanismType = null;
				
				// In case user was in aircraft with autopilot engaged, need to check that here
				if (aircraftPhys != null)
				{
					AircraftAIInput aircraftAI = aircraftPhys.GetComponent<AircraftAIInput>();
					if (aircraftAI != null && aircraftAI.AutoPilotModeInUse)
						mechanismType = typeof(AircraftAIInput);
				}

				ExecuteChangeModeByPhysSystem(i, mechanismType);
				break;
			}
		}
	}

	/// <summary>
	/// Change current controllable according to mechanismType input - see MainGame for current implementation.
	/// </summary>
	protected virtual void ExecuteChangeModeByPhysSystem(int controllableIdx, Type mechanismType)
	{
		LinkToControllable(controllableIdx, mechanismType);
	}

	/// <summary>
	/// Alternative of ChangeModeByPhysSystem in special mission like: aim assault course and alike...
	/// </summary>
	/// <param name="personPhys"></param>
	public void SwitchToInPerson(PersonPhysics personPhys = null)
	{
		if (personPhys == null)
			personPhys = this.FindControllablePhysSystem<PersonPhysics>();

		if (personPhys != null)
			StartCoroutine(ChangeModeByPhysSystem(personPhys, CamPivot.Flavour.Invalid));
	}
	
	#region protected related

	/// <summary>
	/// Add control with updated state to each module & see to force update in visual elements.
	/// </summary>
	protected virtual void Update()
	{
		if (mission == null)
			return;
       
		// trick to catch camera switching directly from InputMgr for IOS (not more!)...
		if (!Useful.UseTouchControls && Input.GetButtonDown("Camera"))
			OnNextCamera();

		foreach (ModuleGameUI module in Modules)
			module.UpdateUI();

		UpdateFPS();
	}

	protected void UpdateFPS()
	{
		// update delta time
		float dT = Useful.RealDT;
		frameCount++;
		timePile += dT;
		// Example at 60 FPS: after 16 frames timePile is about 0.267 > 0.25, so fps = 16 / 0.267 =
		// 60. The leftover 0.017 s carries into the next window.
		if (timePile > updateRateInv)
		{
			fps = frameCount / timePile;
			timePile -= updateRateInv;
			frameCount = 0;
		}
		// update FPS count text...
		FPSLabel.text = String.Format("{0:F0} FPS", fps);
	}

	/// <summary>
	/// Handles AI possibility & assign special CamApplyModelPosition for every camera view.
	/// </summary>
	public void ResetCamViews(Controllable crtControllable = null, CamPivot.Flavour specialFlavour = CamPivot.Flavour.Invalid, CamPivot.Category specialCateg = CamPivot.Category.Undefined)
	{
		if (crtControllable == null)
			crtControllable = mission.CrtControllable;

		// crtControllable, or mission.CrtControllable in its place, must be non-null here.
		CamViews camViews = crtControllable.GetComponent<CamViews>();
		if (camViews != null)
		{
			if (specialFlavour == CamPivot.Flavour.Invalid)
				cams.ResetCamViews(camViews, StoredCamFlavour, CamPivot.Category.Undefined);
			else
				cams.ResetCamViews(camViews, specialFlavour, specialCateg);
		}
		CamLabel.text = cams.CrtCamString;
	}

	public void ResetCamViewsAfterSpecialCameraSet(GameObject paningAreaReceiver = null)
	{
		CamLabel.text = cams.CrtCamString;
		if (paningAreaReceiver != null)
			PaningArea.Receiver.ReceiverObject = paningAreaReceiver;
	}

	/// <summary>
	/// It can be special, triggered by JumpCargoScript, or regular - called by button NextCamera.
	/// </summary>
	public void ChangeCamera(CamPivot.Flavour camFlavour = CamPivot.Flavour.Invalid)
	{
		if (camFlavour == CamPivot.Flavour.Invalid)
			camFlavour = cams.SelectNextCamPivot(false);
		else
			cams.SelectCamPivot(camFlavour, false, CamPivot.Category.Undefined);
		
		// Special pivots are not stored, so a later restore goes back to the last regular view.
		if (!cams.IsCrtPivotSpecial)
			StoredCamFlavour = camFlavour;

		CamLabel.text = cams.CrtCamString;
		ResetOnLinkOrCamChanged();
	}

	/// <summary>
	/// Adds a press sound...
	/// </summary>
	public void OnNextCamera() 
	{
		ChangeCamera(CamPivot.Flavour.Invalid);	// -> do not trigger from jump cargo anymore!!!
		Useful.PlayClickButtonSound();
	}
	
	protected void ResetOnLinkOrCamChanged()
	{
		if (moduleAircraftCommon != null)
			moduleAircraftCommon.ResetOnLinkOrCamChanged();
	}
	
	/// <summary>
	/// This will propagate the in/out tween anim. to children w/ buttons & finally disable it after tween completes.
	/// </summary>
	public void ToggleDrawer(UITweener drawer)
	{
		// Children are activated before the tween so they are visible while it runs;
		// OnDrawerTweenComplete hides them again.
		foreach (Transform child in drawer.transform)
			child.gameObject.SetActive(true);

		drawer.Toggle();
	}

	/// <summary>
	/// Callback for above anim. in order to disable children to avoid unnecessary update calls.
	/// </summary>
	private void OnDrawerTweenComplete(UITweener drawer)
	{
		// Non-button children are hidden only when the drawer has tweened fully back to its start.
		if (drawer.tweenFactor <= 0)
		{
			foreach (Transform child in drawer.transform)
			{
				if (!child.GetComponent<UIButton>())
					child.gameObject.SetActive(false);
			}
		}
	}

	// just for debug purpose...
	private void OnTestAI()
	{
		AircraftUserInput userInput = mission.GetComponentOfMissionObject<AircraftUserInput>(0);
		if (userInput != null)
		{
			if (userInput.State != ControlStatus.ExternalInput)
				userInput.State = ControlStatus.ExternalInput;
			else
				userInput.State = ControlStatus.Active;
		}
	}

	#endregion
}
