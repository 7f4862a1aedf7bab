using UnityEngine;


public class PersonCargoInteract : PersonInteraction {

	protected CargoItem cargoItem;


	// Call the base function and get the cargo item.
	protected override void Start() {
		base.Start();
		cargoItem = GetComponent<CargoItem>();
	}

	// Update area status and interaction on each frame.
	protected override void Update() {
		// Leave interaction directly if the player is not human anymore.
		if (!cams.IsCrtPivotPerson) {
			// Still need to perform these updates to get out of a possible previous state.
			if (areaType != TypeArea.Undefined) {
				// Clearing the area and selection makes SetInteraction clear the panel's
				// interaction once, after the player stops being a person.
				areaType = TypeArea.Undefined;
				selectedItem = null;
				SetInteraction();
			}
		}
		else {
			// Update area status.
			if (areaType == TypeArea.Undefined) {
				// This runs only on the first human frame after an Undefined state, so the person
				// lookup is retried only then.
				areaType = TypeArea.Outside;
				// Retry search for a potential player, in case it gets eject suddenly at the start of the game.
				if (person == null) {
					person = cams.CrtCamPivot.GetComponentInParent<PersonUserInput>();
				}
			}
			// Set current interaction level.
			SetInteraction();
		}
	}


	// Set gamePanel interaction according to selected item type (airdrop).
	protected void SetInteraction() {
		if (!CanTrySetNewInteraction()) {
			return;
		}

		// Prepare for next loop.
		prevSelectedItem = selectedItem;

		// Set gamePanel interaction according to current selection item.
		if (!SetInteractionSelectedItem()) {
			// Nothing applicable is selected, so the panel's interaction is cleared.
			gamePanel.SetInteraction(null, -1f);
		}
	}

	/// <summary>
	/// Override point for other interactions. Returns true only when it has set the panel's
	/// interaction itself.
	/// </summary>
	protected virtual bool SetInteractionSelectedItem() {
		if (selectedItem != null && selectedItem.ItemType == TypeItem.Cargo && cargoItem.DroppableFromCargoBay) {
			gamePanel.SetInteraction(this, -1f, new string[] { "AIRDROP", "OnDrop" });
			Buttons[0].EnableDisableFrontSprites(false);
			return true;
		}
		return false;
	}
		

	// Drop the cargo from the cargo bay it is inside.
	protected void OnDrop() {
		if (ValidateSelectedItem(CategoryItem.Other)) {		// CategOther valid in this case.
			CargoBay cargoBay = cargoItem.InsideCargoBay;
			// The click sound plays only when the cargo is inside a bay and the drop actually
			// began.
			if (cargoBay != null && cargoBay.BeginCargoDrop(cargoItem)) {
				Useful.PlayClickButtonSound();
			}
		}
	}

}
