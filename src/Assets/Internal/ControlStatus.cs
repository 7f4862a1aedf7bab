/// <summary>
/// States of control input: none from the user, active, external, or paused.
/// </summary>
public enum ControlStatus
{
    NoUserInput,
    Active,
    ExternalInput,
    Paused
}
