using UnityEngine;

// The pilot's controls: keyboard axes (Pitch, Roll, Yaw, Throttle, Brakes) or the on-screen controls' messages,
// and the aux commands (Engine1..EngineN, flaps, gear, reversers, brakes, HUD) sent to the aircraft's receivers.
[RequireComponent(typeof(AircraftPhysics))]
public class AircraftUserInput : Controllable
{
    public Useful.EventReceivers[] WarningReceivers;
    public float ThrottleRate = 0.5f;       // lever travel per second with the Throttle axis held

    private AircraftPhysics aircraft;

    private Vector2 stickReceived;          // x roll, y pitch
    private float yawReceived;
    private float throttleReceived;
    private float brakesReceived;

    public override ControlStatus State
    {
        get { return state; }
        set
        {
            AircraftAIInput ai = GetComponent<AircraftAIInput>();
            // A take-over request is dropped while an exclusive AI has not yet taken off.
            if (value == ControlStatus.Active && state == ControlStatus.ExternalInput && ai != null && ai.ExclusiveWhenActive && !ai.CanOverrideNow)
                return;     // the AI flies until it can be overridden (after take-off)
            // On taking control, the lever starts at the aircraft's current throttle, so the
            // throttle does not jump.
            if (value == ControlStatus.Active && state != ControlStatus.Active)
                throttleReceived = aircraft.Throttle;
            state = value;
        }
    }

    public override Useful.EventReceivers[] WarningEventReceivers
    {
        get { return WarningReceivers; }
    }

    public override void ExplicitInit()
    {
        if (initialized)
            return;

        aircraft = GetComponent<AircraftPhysics>();
        PhysSystem = aircraft;
        initialized = true;
    }

    void Awake()
    {
        ExplicitInit();

        // An ExternalInput state already set before Awake is kept; anything else starts without
        // user input.
        if (state != ControlStatus.ExternalInput)
            state = ControlStatus.NoUserInput;
    }

    void FixedUpdate()
    {
        if (state == ControlStatus.Active)
        {
            float pitch, roll, yaw, brakes;
            if (Useful.UseTouchControls)
            {
                pitch = stickReceived.y;
                roll = stickReceived.x;
                yaw = yawReceived;
                brakes = brakesReceived;
            }
            else
            {
                pitch = Input.GetAxis("Pitch");
                roll = Input.GetAxis("Roll");
                yaw = Input.GetAxis("Yaw");
                // The keyboard moves the lever: at ThrottleRate 0.5 a full travel takes 2 s,
                // clamped to 0..1.
                throttleReceived = Mathf.Clamp01(throttleReceived + Input.GetAxis("Throttle") * ThrottleRate * Time.fixedDeltaTime);
                // The stronger of the key brakes and the on-screen brakes button.
                brakes = Mathf.Max(Input.GetAxis("Brakes"), brakesReceived);
            }

            // This limitation overrides any brake input.
            if ((Limited & Useful.LimitationMask.AutoBrakesAlways) != 0)
                brakes = 1;

            aircraft.ReceiveInputs(pitch, roll, yaw, throttleReceived, brakes);
        }
        else if (state == ControlStatus.NoUserInput)
            aircraft.ReceiveInputs(0, 0, 0, aircraft.Throttle, 0);
    }

    void ReceiveSteerInput(Vector2 input)
    {
        stickReceived = input;
    }

    void ReceiveYawInput(Vector2 input)
    {
        yawReceived = input.x;
    }

    public void ReceiveThrottleInput(Vector2 input)
    {
        // On-screen throttle sets the lever directly, clamped to 0..1.
        throttleReceived = Mathf.Clamp01(input.y);
    }

    void ReceiveBrakesInput(GameObject buttonObject)
    {
        var trigger = UIButtonMessage.LatestRecordedOperation.GetLastOperation(buttonObject);
        if (trigger != UIButtonMessage.Trigger.Unknown)
        {
            // Brakes are 1 while pressed and 0 on any other recorded operation; an unknown one
            // changes nothing.
            brakesReceived = (trigger == UIButtonMessage.Trigger.OnPress) ? 1 : 0;
            Useful.PlayClickButtonSound();
        }
    }

    void ReceiveAutoBrakesInput()
    {
        Click(aircraft.ToggleAutoBrakes());
    }

    void ReceiveParkingBrakesInput()
    {
        Click(aircraft.ToggleParkingBrakes());
    }

    void ReceiveReverseInput()
    {
        Click(aircraft.ToggleReversers());
    }

    void ReceiveGearInput()
    {
        Click(aircraft.ToggleGear());
    }

    void ReceiveFlapsDownInput()
    {
        aircraft.ChangeFlapsState(true, true);
        Useful.PlayClickButtonSound();
    }

    void ReceiveFlapsUpInput()
    {
        aircraft.ChangeFlapsState(false, true);
        Useful.PlayClickButtonSound();
    }

    // aux commands Engine1..Engine4
    void ReceiveEngine1Input() { ToggleEngine(0); }
    void ReceiveEngine2Input() { ToggleEngine(1); }
    void ReceiveEngine3Input() { ToggleEngine(2); }
    void ReceiveEngine4Input() { ToggleEngine(3); }

    private void ToggleEngine(int idx)
    {
        // && skips the toggle for an index past the aircraft's engines, so no click sounds.
        Click(idx < aircraft.Engines.Length && aircraft.ToggleEngineState(idx));
    }

    private void Click(bool done)
    {
        if (done)
            Useful.PlayClickButtonSound();
    }
}
