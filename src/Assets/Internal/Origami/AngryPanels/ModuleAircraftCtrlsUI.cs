using UnityEngine;
using System;

/// <summary>
/// Flight controls of the panel: they send their input to the linked aircraft.
/// </summary>
public class ModuleAircraftCtrlsUI : ModuleGameUI
{
    // an aircraft to pilot: its controls show, and its camera views
    public override void LinkTo(MonoBehaviour mechanism, bool missionOver = false)
    {
        bool pilot = mechanism is AircraftPhysics;
        foreach (GameObject go in UIContainers)
            go.SetActive(pilot);
        if (pilot)
            SetCurrentUIMechanism(PanelGame.UIMechanism.AircraftPilot);
    }

    public void ResetThrottleThumbPos()
    {
        throw new NotImplementedException();
    }
}
