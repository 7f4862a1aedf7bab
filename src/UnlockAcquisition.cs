using System;

/// <summary>
/// An item bought with wings: its id, lock status and encoded cost.
/// </summary>
[Serializable]
public class UnlockAcquisition
{
    /// <summary>
    /// Serializable, so it is shown and stored as a field of Unity components.
    /// </summary>
    public string UnlockId;
    public LockState LockStatus;
    public int Cost;        // encoded, see MissionsManager.DecodeExternalW
}
