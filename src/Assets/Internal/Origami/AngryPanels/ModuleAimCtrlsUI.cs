using UnityEngine;
using System;

/// <summary>
/// Controls of the search camera (AimController).
/// </summary>
public class ModuleAimCtrlsUI : ModuleGameUI
{
    public AimController AimCtrl { get; private set; }

    public override void LinkTo(MonoBehaviour mechanism, bool missionOver = false)
    {
        throw new NotImplementedException();
    }
}
