using UnityEngine;
using System;

/// <summary>
/// Controls of the search camera or the gunship's fire control (AimController): its first mode started on link (aim point
/// marker on the panel's markers, the panning area's drags to it, its zoom lever), switched off and the outside field of
/// view released when it is left.
/// </summary>
public class ModuleAimCtrlsUI : ModuleGameUI
{
    public AxJoystick ZoomJoystick;     // sends ReceiveZoomCamInput (y: zoom level 0..1)

    public AimController AimCtrl { get; private set; }

    public override void LinkTo(MonoBehaviour mechanism, bool missionOver = false)
    {
        // The previous controller is switched off and the outside field of view released first, so
        // linking the same controller again restarts it.
        if (AimCtrl != null)
        {
            gamePanel.Cams.ResetOutsideFOVParam();
            AimCtrl.SetCurrentAimMode(CamPivot.Category.Undefined, null);     // off
        }
        AimCtrl = mechanism as AimController;
        foreach (GameObject go in UIContainers)
            go.SetActive(AimCtrl != null);
        // Zoom input goes to the controller's object; with no controller, the lever has no
        // receiver.
        ZoomJoystick.eventReceiver = AimCtrl != null ? AimCtrl.gameObject : null;
        if (AimCtrl != null)
        {
            AimCtrl.ExplicitInit();
            // The first mode always starts, so Modes must not be empty.
            AimCtrl.SetCurrentAimMode(AimCtrl.Modes[0].Category, gamePanel.MarkDisplay);
            gamePanel.SetCurrentUIMechanism(AimCtrl is GunshipFireCtrl ? PanelGame.UIMechanism.AircraftAimWeapons : PanelGame.UIMechanism.AircraftSearchCam, true);
            // The lever is placed at the zoom level the controller will use next.
            ZoomJoystick.CalculateAndSetThumbPos(0f, AimCtrl.NextZoomLevel, false);
            gamePanel.ResetCamViewsAfterSpecialCameraSet(AimCtrl.gameObject);
        }
    }
}
