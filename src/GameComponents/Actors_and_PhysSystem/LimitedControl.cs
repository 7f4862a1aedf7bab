/// <summary>
/// Flag set of control limits; zero means none, ForceStop is bit 1.
/// </summary>
[System.Flags]
public enum LimitedControl
{
    Unlimited = 0,
    ForceStop = 1
}
