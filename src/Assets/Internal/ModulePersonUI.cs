/*
 * Shows the person controls only when linked to a PersonPhysics, and points their sticks and
 * buttons at that person. Linking anything else hides the controls and clears the interaction.
 * SetInteraction fills the interaction buttons and the optional slider from label and function
 * pairs, and hands those widgets to the PersonInteraction. It also records the selected item's id,
 * which is exposed together with the item distance through the two read-only properties.
 */
using UnityEngine;

/// <summary>
/// The person's controls (move and rotate sticks, jump and parachute buttons) and the interaction area: the buttons and
/// the slider of the item the person looks at.
/// </summary>
public class ModulePersonUI : ModuleGameUI
{
    public AxJoystick MoveJoystick;
    public AxJoystick RotateJoystick;
    public UIButtonMessage JumpButton;
    public UIButtonMessage ParaButton;
    [Space(5)]
    public GameObject InteractContainer;    // shown while an item is selected
    public ButtonGeneric[] InteractButtons;
    public UISlider InteractSlider;
    public UILabel SliderLabel;
    public GameObject InteractLines;

    PersonInteraction crtInteraction;
    int crtItemUniqueId = -1;

    public float CrtInteractItemDist
    {
        get { return crtInteraction != null ? crtInteraction.DistSelectedItem : -1f; }
    }

    public int CrtInteractItemUniqueId
    {
        get { return crtItemUniqueId; }
    }

    // the person to control: its controls show and send to it
    public override void LinkTo(MonoBehaviour mechanism, bool missionOver = false)
    {
        bool person = mechanism is PersonPhysics;
        foreach (GameObject go in UIContainers)
            go.SetActive(person);
        if (person)
        {
            GameObject target = mechanism.gameObject;
            MoveJoystick.eventReceiver = target;
            RotateJoystick.eventReceiver = target;
            JumpButton.target = target;
            ParaButton.target = target;
            SetCurrentUIMechanism(PanelGame.UIMechanism.PersonControl);
        }
        else
            SetInteraction(null, -1f, new string[0]);
    }

    // labelsAndFunctions: pairs "LABEL", "FuncName", the last pair the slider's when sliderVal >= 0 (-1: no slider)
    public void SetInteraction(PersonInteraction interaction, float sliderVal, string[] labelsAndFunctions)
    {
        // Integer division drops an odd trailing string, so 5 strings give 2 pairs. With a null
        // interaction or no pairs, everything below is hidden and the id becomes -1.
        int numPairs = interaction != null ? labelsAndFunctions.Length / 2 : 0;
        crtInteraction = numPairs > 0 ? interaction : null;
        crtItemUniqueId = crtInteraction != null ? interaction.SelectedItemUniqueId : -1;
        InteractContainer.SetActive(crtInteraction != null);
        // The slider is detached from any previous item before it is hidden or set up again.
        InteractSlider.eventReceiver = null;
        InteractSlider.gameObject.SetActive(crtInteraction != null && sliderVal >= 0f);
        if (crtInteraction == null)
            return;

        // The interaction receives a new list built from the button array, along with the slider
        // and the lines.
        interaction.Buttons = new System.Collections.Generic.List<ButtonGeneric>(InteractButtons);
        interaction.Slider = InteractSlider;
        interaction.Lines = InteractLines;
        InteractLines.SetActive(true);
        // With a slider, the last pair belongs to it. For example, 3 pairs and sliderVal 0.4 give
        // 2 buttons, and the slider takes strings 4 and 5.
        int numButtons = sliderVal >= 0f ? numPairs - 1 : numPairs;
        // Buttons beyond numButtons get an empty label and function. Pairs beyond the button count
        // are not shown.
        for (int i = 0; i < InteractButtons.Length; i++)
        {
            if (i < numButtons)
            {
                InteractButtons[i].SetInteraction(interaction.gameObject, labelsAndFunctions[2 * i], labelsAndFunctions[2 * i + 1]);
                InteractButtons[i].EnableDisableFrontSprites(false);
            }
            else
                InteractButtons[i].SetInteraction(null, "", "");
        }
        if (sliderVal >= 0f)
        {
            // Index 2 * numButtons is the first string of the last pair.
            SliderLabel.text = labelsAndFunctions[2 * numButtons];
            InteractSlider.enabled = true;
            InteractSlider.sliderValue = sliderVal;
            InteractSlider.functionName = labelsAndFunctions[2 * numButtons + 1];
            InteractSlider.eventReceiver = interaction.gameObject;
        }
    }
}
