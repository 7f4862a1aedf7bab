/*
 * Runs an airdrop panel for an aircraft's cargo bay through a small state machine in airdropPrep
 * that follows the flat door. Pressing prepare opens the door, switches to a cargo-drop camera and
 * enables the drop button, and the light flickers until the door reports open. Pressing again, or
 * the door closing on its own, reverses this. UpdateUI advances these states each frame and
 * rebuilds the "to drop / total" label when the item count changes. Horizontal drags change how
 * many items are queued, and OnAirdrop starts the drop and points the follow camera at the first
 * falling item.
 */
using UnityEngine;
using System;

public sealed class SubModuleAirdropUI : SubModuleUI
{
	public UISprite PrepLightON;

	public UILabel ItemsDropLabel;

	public UIButton DropButton;

	public float DragDelta = 0.025f;

	private ModuleAircraftCommonUI moduleAircraft;

	/// <summary>
	/// Last cargo count shown, compared each frame so the label is rebuilt only when items join or
	/// leave.
	/// </summary>
	private int numTotalItems = 0;
	private Interior.DoorState airdropPrep = Interior.DoorState.Closed;

	private float crtDragDelta = 0.0f;

	public override void SubLinkTo(ModuleGameUI module)
	{
		moduleAircraft = module as ModuleAircraftCommonUI;

		if (moduleAircraft != null)
		{
			CargoBay bay = moduleAircraft.AircraftCargoBay;

			// A module without a cargo bay leaves moduleAircraft null, which makes UpdateUI return
			// early every frame.
			if (bay != null)
			{
				bay.RefreshNumItemsCanDrop(Int32.MinValue);
				airdropPrep = Interior.DoorState.Closed;
				crtDragDelta = 0.0f;
				
				PrepLightON.alpha = 0.0f;
				DropButton.isEnabled = false;
				
				RefreshNumItemsLabel(bay);
			}
			else
				moduleAircraft = null;
		}
	}

	public override void UpdateUI()
	{
		if (moduleAircraft == null) return;
		RefreshNumItemsLabel(moduleAircraft.AircraftCargoBay, onlyIfNumTotalItemsChanged: true);  // an item joined or left

		// flash effect while door is opening
		if (airdropPrep != Interior.DoorState.Closed)
		{
			CargoBay bay = moduleAircraft.AircraftCargoBay;

			Interior.DoorOperation airdropDoor = bay.GetFlatDoorStatus();

			if (airdropPrep == Interior.DoorState.Opening)
			{
				// A missing flat door counts as already open, so the light goes solid at once.
				if (airdropDoor == null || airdropDoor.CrtDoorState == Interior.DoorState.Open)
				{
					airdropPrep = Interior.DoorState.Open;
					PrepLightON.alpha = 1.0f;
				}
				else
					PrepLightON.alpha = Useful.FlickerAnim;
			}
			else if (airdropPrep == Interior.DoorState.Closing)
			{
				// Likewise, a missing door counts as closed immediately; the light is off
				// throughout closing.
				if (airdropDoor == null || airdropDoor.CrtDoorState == Interior.DoorState.Closed)
					airdropPrep = Interior.DoorState.Closed;

				PrepLightON.alpha = 0.0f;
			}
			else if (airdropPrep == Interior.DoorState.Open)
			{
				// If the door was shut elsewhere, a null sender reverts the panel to Closing
				// without a click sound, provided the door is usable.
				if (bay.IsRampOrFlatDoorOpen(true, false, true))
					RefreshNumItemsLabel(bay, onlyIfNumTotalItemsChanged: true);
				else
					OnPrepareAirdrop(null);
			}
		}
	}
	
	private void RefreshNumItemsLabel(CargoBay cargoBay, bool onlyIfNumTotalItemsChanged = false)
	{
		int numItems = cargoBay.Items.Count;
		// A changed count always rebuilds the label. An unchanged count skips it only when
		// onlyIfNumTotalItemsChanged is set, so callers that changed NumItemsToDrop pass false.
		if (numTotalItems != numItems)
			numTotalItems = numItems;
		else if (onlyIfNumTotalItemsChanged)
			return;

		ItemsDropLabel.text = String.Format("{0} / {1}", cargoBay.NumItemsToDrop, numItems);
	}

	private void OnPrepareAirdrop(GameObject sender)
	{
		CargoBay bay = moduleAircraft.AircraftCargoBay;
		Interior.DoorOperation airdropDoor = bay.GetFlatDoorStatus();

		// Closing counts as closed, so pressing mid-close reopens. Opening and Open close instead,
		// but only when the door is usable now.
		if (airdropPrep == Interior.DoorState.Closed || airdropPrep == Interior.DoorState.Closing)
		{
			airdropPrep = Interior.DoorState.Opening;
			if (airdropDoor != null)
				airdropDoor.OpenClose(true, false);

			DropButton.isEnabled = true;
			
			moduleAircraft.ResetCamViews(CamPivot.Flavour.Cargo_Drop_Behind, CamPivot.Category.CargoAirdrop);
		}
		else if (airdropDoor == null || airdropDoor.IsUsableNow)
		{
			airdropPrep = Interior.DoorState.Closing;
			if (airdropDoor != null)
				airdropDoor.OpenClose(false, false);

			DropButton.isEnabled = false;
			
			moduleAircraft.ResetCamViews(CamPivot.Flavour.Invalid, CamPivot.Category.Undefined);
		}
		else
			return;
		
		if (sender != null)
			Useful.PlayClickButtonSound();
	}

	private void OnItemsToDrop(AxSimpleDrag.DragData dragData)
	{
		if (dragData.Flag == AxSimpleDrag.DragFlag.Normal)
		{
			// Drag distance accumulates and converts to whole DragDelta steps, keeping the
			// remainder. With DragDelta 0.025, a 0.06 drag adds 2 and leaves 0.01; a -0.06 drag
			// subtracts 2, because the cast truncates toward zero.
			crtDragDelta += dragData.DeltaX;
			int numberToDrop = (int)(crtDragDelta / DragDelta);
			if (numberToDrop != 0)
				crtDragDelta -= DragDelta * numberToDrop;

			// try to reassign this
			CargoBay bay = moduleAircraft.AircraftCargoBay;
			// The bay receives the requested total, and the label then reads NumItemsToDrop back
			// from the bay.
			numberToDrop = bay.NumItemsToDrop + numberToDrop;
			bay.RefreshNumItemsCanDrop(numberToDrop);
			RefreshNumItemsLabel(bay);
		}
		else if (dragData.Flag == AxSimpleDrag.DragFlag.Clear)
		{
			// Discards the leftover fraction so the next drag starts from zero.
			crtDragDelta = 0.0f;
		}
	}
	
	private void OnAirdrop()
	{
		CargoBay bay = moduleAircraft.AircraftCargoBay;
		if (bay.BeginCargoDrop(null))
		{
			RefreshNumItemsLabel(bay);

			// Only the first item marked InDropOut gets the camera.
			foreach (CargoItem item in bay.Items)
			{
				if (item.InDropOut)
				{
					Useful.UseFollowCams.SetTrackOther(item.transform, 0f, true);
					break;
				}
			}

			Useful.PlayClickButtonSound();
		}
	}
}
