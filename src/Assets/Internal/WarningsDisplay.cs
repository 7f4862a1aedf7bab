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


    public UILabel Label;               // shows the warning's text
    public string[] Texts;              // by WarnType
    public float DisplayTime = 3f;      // seconds a warning shows

    public WarnType CrtWarning { get; private set; }

    private float timeLeft;


    public void OneTimeInit()
    {
        Label.gameObject.SetActive(false);  // shown when it has a warning to show
    }

    // the source's warnings come here (receivers may be null: none); clear: the one shown goes
    public void LinkToWarningsSource(Useful.EventReceivers[] receivers, bool clear)
    {
        // Zero time left makes the next Update hide the warning now shown, if any.
        if (clear)
            timeLeft = 0f;
        if (receivers != null)
            foreach (Useful.EventReceivers receiver in receivers)
                receiver.SetObjectAndFunc(gameObject, "OnDisplayWarning");
    }

    /// <summary>
    /// Texts is indexed by the enum's numeric value, so it needs one entry per WarnType in
    /// declaration order, with None at index 0.
    /// </summary>
    public void OnDisplayWarning(WarnType warn)
    {
        CrtWarning = warn;
        Label.text = Texts[(int)warn];
        Label.gameObject.SetActive(true);
        timeLeft = DisplayTime;
    }

    void Update()
    {
        // timeLeft keeps falling below zero while nothing shows; each new warning resets it to
        // DisplayTime.
        timeLeft -= Time.deltaTime;
        if (timeLeft <= 0f && CrtWarning != WarnType.None)
        {
            CrtWarning = WarnType.None;
            Label.gameObject.SetActive(false);
        }
    }
}
