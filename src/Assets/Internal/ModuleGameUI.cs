using UnityEngine;
using System;

/// <summary>
/// Base of the game panel's modules: each one shows the UI of one kind of mechanism.
/// </summary>
public abstract class ModuleGameUI : MonoBehaviour
{
    public GameObject[] UIContainers;       // shown while a mechanism is linked

    protected PanelGame gamePanel;

    /// <summary>
    /// This must run before the helpers below, because they all use gamePanel.
    /// </summary>
    public virtual void OneTimeInit(PanelGame gamePanel)
    {
        this.gamePanel = gamePanel;
    }

    /// <summary>
    /// The default does nothing; modules override only what they need.
    /// </summary>
    public virtual void EnableDisableInput(bool enable, bool inMainMenu)
    {
    }

    public abstract void LinkTo(MonoBehaviour mechanism, bool missionOver = false);

    public virtual void AfterLinkToMission()
    {
    }

    public virtual void UpdateUI()
    {
    }

    public void ResetCamViews(CamPivot.Flavour flavour, CamPivot.Category categ)
    {
        gamePanel.ResetCamViews(null, flavour, categ);
    }

    protected void SetCurrentUIMechanism(PanelGame.UIMechanism mechanism)
    {
        // Modules pass false here, while ModuleAimCtrlsUI calls the panel directly with true.
        gamePanel.SetCurrentUIMechanism(mechanism, false);
    }

    protected bool IsCurrentUIMechanism(PanelGame.UIMechanism mechanism)
    {
        return gamePanel.CrtUIMechanism == mechanism;
    }

    // Damage events of the linked aircraft (receiver "_Reserved_PanelGame_"): their warning shown
    protected void OnViewDamageEffect(Damageable.DamageData dmgData)
    {
        // Events whose WarnType is None show no warning.
        if (dmgData.WarnType != WarningsDisplay.WarnType.None)
            gamePanel.WarnDisplay.OnDisplayWarning(dmgData.WarnType);
    }
}
