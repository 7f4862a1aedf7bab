// numbered as MissionsManager.UnlockState: compared as int with it
public enum ActionUnlock
{
    /// <summary>
    /// The order of these values matters: they are compared as ints with
    /// MissionsManager.UnlockState.
    /// </summary>
    Locked,
    WaitingUnlock,
    Unlocked
}
