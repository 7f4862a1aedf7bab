using UnityEngine;
using System;

/// <summary>
/// The person's controls and the buttons of the item it interacts with.
/// </summary>
public class ModulePersonUI : ModuleGameUI
{
    public float CrtInteractItemDist { get { throw new NotImplementedException(); } }
    public int CrtInteractItemUniqueId { get { throw new NotImplementedException(); } }

    // the person to control: its controls show, and its camera views
    public override void LinkTo(MonoBehaviour mechanism, bool missionOver = false)
    {
        bool person = mechanism is PersonPhysics;
        foreach (GameObject go in UIContainers)
            go.SetActive(person);
        if (person)
            SetCurrentUIMechanism(PanelGame.UIMechanism.PersonControl);
    }

    // labelsAndFunctions: pairs "LABEL", "FuncName"; sliderVal -1 = no slider
    public void SetInteraction(PersonInteraction interaction, float sliderVal, string[] labelsAndFunctions)
    {
        throw new NotImplementedException();
    }
}
