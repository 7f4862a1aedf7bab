using UnityEngine;

[RequireComponent(typeof(AircraftPhysics))]
public class AircraftUserInput : Controllable
{
    public Useful.EventReceivers[] WarningReceivers;

    private float throttleReceived;

    public override ControlStatus State
    {
        get { return state; }
        set { state = value; }
    }

    public override Useful.EventReceivers[] WarningEventReceivers
    {
        get { return WarningReceivers; }
    }

    public override void ExplicitInit()
    {
        if (initialized)
            return;

        PhysSystem = GetComponent<AircraftPhysics>();
        initialized = true;
    }

    void Awake()
    {
        ExplicitInit();

        if (state != ControlStatus.ExternalInput)
            state = ControlStatus.NoUserInput;
    }

    public void ReceiveThrottleInput(Vector2 input)
    {
        throttleReceived = input.y;
    }
}
