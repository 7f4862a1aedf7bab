using UnityEngine;

public class PersonVehicleInteract : PersonCargoInteract
{
	[Space(5f)]
	public Transform[] ExitLocations;

	
	// Components
	private VehiclePhysics vehicle;

////////////////////////////////////////////////////////////////////////
//************************ UNITY MESSAGES METHODS ********************//
////////////////////////////////////////////////////////////////////////
#region Unity_Messages_Methods
    protected override void Start()
    {
        base.Start();

        vehicle = GetComponent<VehiclePhysics>();
    }
#endregion Unity_Messages_Methods 


////////////////////////////////////////////////////////////////////////////////////////
//************************************ PRIVATE METHODS *****************************//
//////////////////////////////////////////////////////////////////////////////////////
#region Private_Methods
    protected override bool SetInteractionSelectedItem()
    {        
        if(selectedItem != null)
        {
            // target is vehicle(targetVehicle == true)
            if(selectedItem.ItemType == TypeItem.Vehicle)
            {
                // not attached to cargo bay or can't be dropped
                if(cargoItem == null || cargoItem.DroppableFromCargoBay == false)
                {
                    gamePanel.SetInteraction(this, -1f, new string[2] {"DRIVE", "OnDrive"});
                    // Button indices follow the order of the pairs, so index 0 is DRIVE and index
                    // 1 is AIRDROP.
                    Buttons[0].EnableDisableFrontSprites(false); // D~rive
                }
                else // either one ok
                {
                    gamePanel.SetInteraction(this, -1f, new string[4] {"DRIVE", "OnDrive", "AIRDROP", "OnDrop"});
                    Buttons[0].EnableDisableFrontSprites(false); // D~rive
                    Buttons[1].EnableDisableFrontSprites(false); // D~rop
                }
            }

            return true;
        }
        else
            return false;
    }

    // walk around the vehicle and see if a person can get outside
	public Transform GetValidPersonExitLocation(float radiusPerson, float height, int layerMask)
    {
        // Locations are tried in array order and the first clear one wins. Returns null if none
        // are clear.
        foreach(Transform loc in ExitLocations)
        {
            Vector3 pos = loc.position;
            Vector3 fwd = loc.forward;
            float depth = loc.localScale.z;

            // raycast to check space between transform and lateral area(that a person's capsule will occupy during exit)
            if(Physics.Raycast(pos + fwd*depth, -fwd, depth + radiusPerson, layerMask) == true)
                continue; 

            // overlap check with its vertical extents
            if(Physics.CheckCapsule(pos + radiusPerson*Vector3.up, pos + (height - radiusPerson)*Vector3.up, radiusPerson, layerMask) == false)
                return loc;
        }

        return null;
    }



    private void OnDrive()
    {
        if(ValidateSelectedItem(CategoryItem.Other))
        {
            if(vehicle.CanBeDriven == true)
            {
                if(vehicle.CanExitCargoBay == true)
			    {
                    // when driven, let the person pull the parachute
                    person.Parachute.DeflateCleanup(true);

                    // switch to PhysObject simulation with this item
                    StartCoroutine(gamePanel.ChangeModeByPhysSystem(vehicle, CamPivot.Flavour.Invalid));

                    Useful.PlayClickButtonSound();
                }
                else
                    gamePanel.WarnDisplay.OnDisplayWarning(WarningsDisplay.WarnType.CantExitCargoBay);
            }
            else
                gamePanel.WarnDisplay.OnDisplayWarning(WarningsDisplay.WarnType.CantDrive);
        }
    }
#endregion Private_Methods
}
