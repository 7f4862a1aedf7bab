// ordered: the states below ExclusiveAI configure the aircraft UI
public enum ControlStatusUI
{
    Full,
    CargoCinematic,
    /// <summary>
    /// Must stay last: the aircraft UI is configured only for states compared below ExclusiveAI.
    /// </summary>
    ExclusiveAI
}
