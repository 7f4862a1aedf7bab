using UnityEngine;
using System;

/// <summary>
/// Shows the warnings of the linked sources, each for a while.
/// </summary>
public class WarningsDisplay : MonoBehaviour
{
    public enum WarnType
    {
        None,
        Malfunction,
        SystemsDamaged,
        CantCoupleNoTrailer,
        CantCoupleNotClose,
        CantDecoupleHere,
        CantExitCargoBay,
        CantDrive,
        CantLeaveVehicleHere,
        CantTransferNoOther,
        CantTransferNoSpace,
        CantTransferFlatClosed,
        CantTransferNotAligned,
        CantTransferNothing,
        CantAirdropOnGround,
        CantAirdropNotFlat,
        CantAirdropObstruct,
        OverSpeedRamp,
        OverSpeedDoor
    }


    public void OneTimeInit()
    {
        gameObject.SetActive(false);    // shown when it has a warning to show
    }

    public void LinkToWarningsSource(Useful.EventReceivers[] receivers, bool clear)
    {
        throw new NotImplementedException();
    }

    public void OnDisplayWarning(WarnType warn)
    {
        throw new NotImplementedException();
    }
}
