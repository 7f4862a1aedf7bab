/*
 * Drives a two-row mode selector on top of the base game panel. The first row shows up to three
 * mission controllables by name, and clicking one links the panel to it. The second row offers an
 * extra mechanism for the selected controllable; for now that is a gunship fire control, and
 * clicking it links with that mechanism type. Changing mode by physical system goes through the
 * mode checkbox instead of linking directly. A second drawer toggles control groups: turning one
 * on hides any other active group whose 3x3 mask overlaps it.
 */
using UnityEngine;
using System;

public class PanelMainGame : PanelGame
{
	/// <summary>
	/// Element on first row, to make available different modes.
	/// </summary>
	[Serializable]
	public class ModeButton
	{
		public UICheckbox Checkbox;
		public UILabel Label;

		public virtual void SetActive(bool active, string text = "")
		{
			Checkbox.gameObject.SetActive(active);
			Label.text = text;
		}
	}

	/// <summary>
	/// Element on second row, to make different mechanisms available for currently selected mode.
	/// </summary>
	[Serializable]
	public sealed class SubModeButton : ModeButton
	{
		[HideInInspector]
		public int IdxParentModeButton;

		[HideInInspector]
		public Type MechanismType;

		public override void SetActive(bool active, string text = "")
		{
			base.SetActive(active, text);
			if (!active)
				IdxParentModeButton = -1;
		}

		public void SetData(int idxParentModeButton, Type mechanismType)
		{
			IdxParentModeButton = idxParentModeButton;
			MechanismType = mechanismType;
		}
	}

	[Serializable]
	public sealed class CtrlsGroup
	{
		public UICheckbox Checkbox;
		public GameObject Container;
		/// <summary>
		/// Must hold at least nine characters, one per 3x3 cell, where '1' marks a cell the group
		/// occupies.
		/// </summary>
		public string MaskLocation;	// mask of 3x3 for elements permissions
	}

	[Space(20)]
	public TweenPosition ModesDrawer;
	public Transform[] ModesArrows;

	public ModeButton[] ModeButtons;
	public SubModeButton[] SubModeButtons;


	[Space(5)]
	public TweenPosition CtrlsDrawer;
	public Transform[] CtrlsArrows;

	public CtrlsGroup[] CtrlsGroups;



	public override void OneTimeInit()
	{
		base.OneTimeInit();

		foreach (ModeButton button in ModeButtons)
			button.Checkbox.ForceAwakeAndStart();
	}

	protected override void InitiateModesOnLinkToMission()
	{
		base.InitiateModesOnLinkToMission();

		foreach (SubModeButton button in SubModeButtons)
			button.SetActive(false);

		// Only three mode buttons are filled, so ModeButtons needs at least three entries.
		// Controllables past the third get no button and no warnings link.
		int i = 0;
		int numControllables = mission.Controllables.Count;
		for (; i < 3; i++)
		{
			ModeButton mBtn = ModeButtons[i];

			if (i < numControllables)
			{
				Controllable controllable = mission.Controllables[i];
				WarnDisplay.LinkToWarningsSource(controllable.WarningEventReceivers, false);
				mBtn.SetActive(true, controllable.name);
			}
			else
				mBtn.SetActive(false);
		}

		// also call callback for modes (with ON) to make sure stuff is initialized when first page controllable appears...
		ModeButtons[0].Checkbox.isChecked = true;
		// State 1 takes only the "on" branch. It prepares sub-buttons for controllable 0 without
		// relinking, because LinkToMission has already linked the mission's current controllable.
		OnModeButton(0, 1);
	}

	protected override void ExecuteChangeModeByPhysSystem(int controllableIdx, Type mechanismType)
	{
		// Marks the checkbox clicked and then checked, leaving the actual linking to the
		// checkbox's callback. mechanismType is ignored, and controllableIdx must be below
		// ModeButtons.Length.
		UICheckbox checkbox = ModeButtons[controllableIdx].Checkbox;
		checkbox.isClicked = true;
		checkbox.isChecked = true;
	}

	private void OnExtendRetractModes()
	{
		ToggleDrawer(ModesDrawer);
		// The arrow turns -90 degrees when the drawer now tweens forward and 90 otherwise. The
		// controls drawer uses the opposite signs.
		float rotation = (ModesDrawer.direction == AnimationOrTween.Direction.Forward) ? -90f : 90f;
		foreach (Transform arrow in ModesArrows)
			Useful.ChangeTransformLocalEulers(arrow, Useful.ElemName.Z, rotation);

		Useful.PlayClickButtonSound();
	}

	private void OnModeButtonOne(int state)
	{
		OnModeButton(0, state);
	}

	private void OnModeButtonTwo(int state)
	{
		OnModeButton(1, state);
	}

	private void OnModeButtonThree(int state)
	{
		OnModeButton(2, state);
	}

	private void OnModeButton(int buttonIdx, int state)
	{
		if (state > 0)		// check whether actual controllable has extra mechanism (e.g. gunship, actual joystick, third person, special)...
		{
			Controllable controllable = mission.Controllables[buttonIdx];
			if (controllable != null)
			{
				// The sub-button slot starts at the mode's own index, so mode 2 uses
				// SubModeButtons[2]. SubModeButtons therefore needs an entry for each mode that
				// uses it.
				int idx = buttonIdx;

				// gunship mechanism...
				GunshipFireCtrl gunship = controllable.GetComponent<GunshipFireCtrl>();
				if (gunship != null)
				{
					SubModeButtons[idx].SetActive(true, "GUNSHIP");
					SubModeButtons[idx].SetData(buttonIdx, typeof(GunshipFireCtrl));
					idx = (idx + 1) % SubModeButtons.Length;
				}
			}
			
			// Hides sub-buttons left over from a previously selected mode. Hidden buttons carry -1
			// and never match.
			foreach (SubModeButton button in SubModeButtons)
			{
				if (button.IdxParentModeButton != buttonIdx)
					button.SetActive(false);
			}
		}

		// Only a click relinks; state 1 just refreshes the sub-buttons.
		if (state == 2) // clicked
		{
			LinkToControllable(buttonIdx);
			Useful.PlayClickButtonSound();
		}
	}

	private void OnSubModeButtonOne(int state)
	{
		OnSubModeButton(0, state);
	}

	private void OnSubModeButtonTwo(int state)
	{
		OnSubModeButton(1, state);
	}

	private void OnSubModeButtonThree(int state)
	{
		OnSubModeButton(2, state);
	}

	private void OnSubModeButton(int buttonIdx, int state)
	{
		if (state == 2) // clicked
		{
			SubModeButton subBtn = SubModeButtons[buttonIdx];
			// Links the parent mode's controllable with the stored type. LinkToControllable then
			// sets ExternalInput and uses that component as the physical system.
			LinkToControllable(subBtn.IdxParentModeButton, subBtn.MechanismType);
			Useful.PlayClickButtonSound();
		}
	}

	private void OnExtendRetractCtrls()
	{
		ToggleDrawer(CtrlsDrawer);
		// Mirror of the modes drawer: 90 degrees when tweening forward, -90 otherwise.
		float rotation = (CtrlsDrawer.direction == AnimationOrTween.Direction.Forward) ? 90f : -90f;
		foreach (Transform arrow in CtrlsArrows)
			Useful.ChangeTransformLocalEulers(arrow, Useful.ElemName.Z, rotation);

		Useful.PlayClickButtonSound();
	}

	private void OnCtrlsGroup(int state)
	{
		// Negative states mean off, and a magnitude of 2 means a click, so both -2 and 2 play the
		// sound.
		bool isON = (state > 0);

		if (Mathf.Abs(state) == 2)	// clicked
			Useful.PlayClickButtonSound();

		// One handler serves every group, so the group is found by the checkbox raising the
		// callback. Every group's checkbox must be listed in CtrlsGroups.
		CtrlsGroup group = Array.Find(CtrlsGroups, cg => cg.Checkbox == UICheckbox.current);

		group.Container.SetActive(isON);
		string maskLoc = group.MaskLocation;
		if (isON)
		{
			foreach (CtrlsGroup cg in CtrlsGroups)
			{
				// Only other groups that are currently shown can conflict.
				if (!cg.Container.activeSelf || cg == group)
					continue;

				string mask = cg.MaskLocation;
				// Any shared '1' cell hides the other group. For example, 100000000 and 110000000
				// overlap at cell 0, so the older group closes.
				for (int i = 0; i < 9; i++)
				{
					if ((maskLoc[i] == '1' && mask[i] == '1'))
					{
						cg.Container.SetActive(false);
						break;
					}
				}
			}
		}
	}
}
