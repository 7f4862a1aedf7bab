using UnityEngine;
using System;

/// <summary>
/// Flight controls of the panel: they send their input to the linked aircraft.
/// </summary>
public class ModuleAircraftCtrlsUI : ModuleGameUI
{
    public override void LinkTo(MonoBehaviour mechanism, bool missionOver = false)
    {
        throw new NotImplementedException();
    }

    public void ResetThrottleThumbPos()
    {
        throw new NotImplementedException();
    }
}
