using UnityEngine;

/// <summary>
/// Feeds the game panel with a slider for the VTOL wings or blades, but only while the camera pivot
/// is on a person.
/// </summary>
public class PersonVTOLInteract : PersonInteraction
{
    // Components
    protected VTOLDemo vtolDemo;
    
////////////////////////////////////////////////////////////////////////
//************************ UNITY MESSAGES METHODS ********************//
////////////////////////////////////////////////////////////////////////
#region Unity_Messages_Methods
    protected override void Start()
    {
        base.Start();

        vtolDemo = GetComponent<VTOLDemo>();
    }


	protected override void Update()
    {
        // not my turn(s) to shine
        if(cams.IsCrtPivotPerson == false)
        {
            // invalidate input once
            if(areaType != TypeArea.Undefined)
            {
                areaType = TypeArea.Undefined;
                selectedItem = null;

                // this clears up panel/buttons
                SetInteraction();
            }
        }
        else
        {
            if(areaType == TypeArea.Undefined)
            {
                // On the first frame the pivot returns to a person, the area is reset and the
                // person is looked up once from the current pivot.
                areaType = TypeArea.Outside;
                if(person == null)
                    person = cams.CrtCamPivot.GetComponentInParent<PersonUserInput>();
            }

            SetInteraction();
        }
    }
#endregion Unity_Messages_Methods


////////////////////////////////////////////////////////////////////////
//***************************** PUBLIC METHODS ***********************//
////////////////////////////////////////////////////////////////////////
#region Public_Methods
	protected void SetInteraction()
    {
        if(CanTrySetNewInteraction() == false)
            return;

        prevSelectedItem = selectedItem;
        // With nothing selected, the panel gets no owner, -1 and no labels, which clears it.
        if(SetInteractionSelectedItem() == false)
            gamePanel.SetInteraction(null, -1f, new string[0]);
    }
#endregion Public_Methods


////////////////////////////////////////////////////////////////////////////////////////
//************************************ PRIVATE METHODS *****************************//
//////////////////////////////////////////////////////////////////////////////////////
#region Private_Methods

    protected virtual bool SetInteractionSelectedItem()
    {        
        // Each pair is a label and a handler name that matches a private method below. Renaming a
        // handler means updating its string. Any other item type still returns true and leaves the
        // panel unchanged.
        if(selectedItem != null)
        {
            // target with rotatble wings
            if(selectedItem.ItemType == TypeItem.Wings)
                gamePanel.SetInteraction(this, vtolDemo.CrtWingsAngRelative,
                    new string[2] {"WINGS ANGLE", "OnWingsAngle"});

            // vtol main blades length
            else if(selectedItem.ItemType == TypeItem.BladesLen)
                gamePanel.SetInteraction(this, vtolDemo.CrtBladesExtRelative,
                    new string[2] {"BLADES LENGTH", "OnBladesLength"});

            // vtol main blades angle
            else if(selectedItem.ItemType == TypeItem.BladesAng)
                gamePanel.SetInteraction(this, vtolDemo.CrtBladesAngRelative,
                    new string[2] {"BLADES PITCH", "OnBladesAngle"});

            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// The slider value goes straight to the relative property and is applied only while wings are
    /// still selected.
    /// </summary>
    private void OnWingsAngle(float sliderVal)
    {
        // this might work without validating the item(that is rotatable wings) 
        // but it's better and easier to follow the code this way
        if(ValidateSelectedItemByType(TypeItem.Wings) == true)
            vtolDemo.CrtWingsAngRelative = sliderVal;
    }

    private void OnBladesLength(float sliderVal)
    {
        // this might work without validating the item(that is blades with settable LocalScale) 
        // but it's better and easier to follow the code this way
        if(ValidateSelectedItemByType(TypeItem.BladesLen) == true)
            vtolDemo.CrtBladesExtRelative = sliderVal;
    }

    private void OnBladesAngle(float sliderVal)
    {
        // this might work without validating the item(that is blades with settable LocalRotation) 
        // but it's better and easier to follow the code this way
        if(ValidateSelectedItemByType(TypeItem.BladesAng) == true)
            vtolDemo.CrtBladesAngRelative = sliderVal;
    }
#endregion Private_Methods
}
