public enum LockState : byte
{
    Locked,
    Unlocked,
    CanGoNext,
    LAST        // offset of the encoded rewards status
}
