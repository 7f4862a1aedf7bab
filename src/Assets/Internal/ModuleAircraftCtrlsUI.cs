using UnityEngine;
using System;

/// <summary>
/// Flight controls of the panel: they send their input to the linked aircraft.
/// </summary>
public class ModuleAircraftCtrlsUI : ModuleGameUI
{
    public AxJoystick RollPitchJoystick;    // ReceiveSteerInput
    public AxJoystick YawJoystick;          // ReceiveYawInput
    public AxJoystick ThrottleJoystick;     // ReceiveThrottleInput, a lever: it stays where it is left

    // brakes (pressed and released), auto-brakes, parking brakes, reverse, gear, flaps down and up: their functions on the aircraft
    public UIButtonMessage[] Buttons;

    private AircraftPhysics aircraft;

    // an aircraft to pilot: its controls show, and its camera views
    public override void LinkTo(MonoBehaviour mechanism, bool missionOver = false)
    {
        // Anything that is not an AircraftPhysics unlinks the controls: their containers hide and
        // the inputs and buttons get no target.
        aircraft = mechanism as AircraftPhysics;
        GameObject target = (aircraft != null) ? aircraft.gameObject : null;

        foreach (GameObject go in UIContainers)
            go.SetActive(aircraft != null);
        RollPitchJoystick.eventReceiver = target;
        YawJoystick.eventReceiver = target;
        ThrottleJoystick.eventReceiver = target;
        foreach (UIButtonMessage button in Buttons)
            button.target = target;

        // An AI-flown aircraft leaves the controls hidden; only the autopilot mode is set and its
        // AI turned on.
        if (aircraft != null)
        {
            // The lever doesn't spring back, so it is matched to the aircraft's current throttle.
            ResetThrottleThumbPos();
            SetCurrentUIMechanism(PanelGame.UIMechanism.AircraftPilot);
        }
        else if (mechanism is AircraftAIInput)
        {
            ((AircraftAIInput)mechanism).Active = true;     // the autopilot flies
            SetCurrentUIMechanism(PanelGame.UIMechanism.AircraftAutoPilot);
        }
    }

    // the lever at the aircraft's throttle (idle without one)
    public void ResetThrottleThumbPos()
    {
        ThrottleJoystick.CalculateAndSetThumbPos(0f, (aircraft != null) ? aircraft.Throttle : 0f, false);
    }
}
