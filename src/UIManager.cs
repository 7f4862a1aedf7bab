using UnityEngine;
using System;

/// <summary>
/// The scene's start: missions, game panel and menus; a mission started (FLY, or chosen in the missions menu), paused,
/// resumed, skipped, left; free-flight checkpoints added and removed; messages and fades.
/// </summary>
public class UIManager : MonoBehaviour
{
    [Serializable]
    public class MissionItem     // a mission in the missions menu's list
    {
        public string MissionCode;
        public UIButtonMessage Button;
        public UILabel Label;
        public GameObject Lock;
        public GameObject Done;
    }

    public MissionsManager MissionsMng;

    [Space(5)]
    public PanelMenus MainMenu;
    public MenuFreeFlight FreeFlightMenu;
    public PanelGame GamePanel;
    public GameObject InGameMenu;           // while paused: resume, leave

    [Space(5)]
    public UICheckbox MissionsTab;          // shows the missions menu
    public GameObject MissionsMenu;
    public MissionItem[] MissionItems;
    public UILabel MissionTitle;
    public UILabel MissionBriefing;
    public UILabel MissionRewards;
    public UILabel WingsLabel;
    public UIButton StartMissionButton;

    [Space(5)]
    public GameObject SkipButton;           // in the in-game menu, but in free flight
    public UILabel SkipLabel;
    public GameObject FreeFlightCheckpoints;// in the in-game menu, in free flight: add, remove, remove collected, landing
    public float AddCheckpointDist = 1000f; // ahead of the last one not collected (else of the controllable)

    [Space(5)]
    public GameObject MessageBox;
    public UILabel MessageLabel;
    public GameObject MessageConfirm;       // shown for an unlock only
    public UISprite FadeSprite;
    public float FadeTime = 0.4f;           // seconds to black, then as many back

    private int fadeDir;                    // 1 to black, -1 back, 0 none
    private Mission selectedMission;


    void Awake()
    {
        // Set in Awake so that other components can already find the UI manager in their Start.
        Useful.UseUIManager = this;
    }

    void Start()
    {
        // The manager is set up before its missions, which receive it in their own OneTimeInit.
        MissionsMng.OneTimeInit();
        foreach (Mission mission in MissionsMng.Missions)
            mission.OneTimeInit(MissionsMng, Useful.UseFollowCams);   // the MENU mission puts its aircraft in view

        GamePanel.OneTimeInit();
        GamePanel.SetActive(false);
        FreeFlightMenu.OneTimeInit(this);

        MessageBox.SetActive(false);
        InGameMenu.SetActive(false);
        MainMenu.SetActive(true);
    }

    void Update()
    {
        if (fadeDir == 0)
            return;

        // Alpha moves by deltaTime / FadeTime per frame, so at 0.4 s it takes 0.4 s to black and
        // 0.4 s back. Reaching 1 reverses the direction, so a fade always comes back.
        // Time.deltaTime is scaled, so a fade stands still while the game is paused.
        float alpha = FadeSprite.alpha + fadeDir * Time.deltaTime / FadeTime;
        if (alpha >= 1f)
        {
            alpha = 1f;
            fadeDir = -1;
        }
        else if (alpha <= 0f)
        {
            alpha = 0f;
            fadeDir = 0;
        }
        FadeSprite.alpha = alpha;
    }

    // a menu's checkbox shows or hides that menu
    void OnMenuCheckbox(bool isChecked)
    {
        // Inactive children are included, since a hidden menu must be found in order to show it.
        foreach (MenuBaseMain menu in MainMenu.GetComponentsInChildren<MenuBaseMain>(true))
            if (menu.GetMenuCheckbox() == UICheckbox.current)
                menu.SetActive(isChecked);

        if (UICheckbox.current == MissionsTab)
        {
            MissionsMenu.SetActive(isChecked);
            if (isChecked)
                RefreshMissionsMenu();
        }
    }

    // FLY: the free-flight mission as the menu has it
    void OnFly()
    {
        Mission freeFlight = MissionsMng.FindMission(Mission.UniqueIdFreeFlight, true);
        FreeFlightMenu.PrepareFreeFlightMission(freeFlight);
        Play(freeFlight);
    }

    // the mission selected in the missions menu, unless locked
    void OnStartMission()
    {
        // The start button is already disabled for a locked mission; this check covers the message
        // arriving anyway.
        if (selectedMission.LockStatus != LockState.Locked)
            Play(selectedMission);
    }

    // the mission started, the game panel linked to it from the menu's state, then played
    void Play(Mission mission)
    {
        MissionsMng.StartMission(mission);

        MainMenu.SetActive(false);
        GamePanel.SetActive(true);
        GamePanel.EnableDisableGameUI(PanelGame.UIMode.Play);
        // The panel is linked to the mission first; gameplay is then turned off and on again, so
        // both calls see the new mission.
        GamePanel.LinkToMission(mission);
        GamePanel.EnableDisableGameplay(false, true);
        GamePanel.EnableDisableGameplay(true);
        Useful.PlayClickButtonSound();
    }

    // the missions with their lock state, the selected one's details and the wings
    void RefreshMissionsMenu()
    {
        foreach (MissionItem item in MissionItems)
        {
            Mission mission = MissionsMng.FindMission(item.MissionCode, true);
            item.Label.text = mission.MissionTitle;
            item.Lock.SetActive(mission.LockStatus == LockState.Locked);
            // This relies on the LockState order: every state from CanGoNext on counts as done.
            item.Done.SetActive(mission.LockStatus >= LockState.CanGoNext);
        }
        // With nothing selected yet, the first item's mission is shown, so MissionItems needs at
        // least one entry.
        ShowMission(selectedMission ?? MissionsMng.FindMission(MissionItems[0].MissionCode, true));
        // Wings come from PlayerPrefs and are 0 when the key is absent.
        WingsLabel.text = string.Format("{0} WINGS", PlayerPrefs.GetInt(MissionsManager.PrefWings, 0));
    }

    void ShowMission(Mission mission)
    {
        selectedMission = mission;
        MissionTitle.text = mission.MissionTitle;
        MissionBriefing.text = mission.MissionBriefing;
        string rewards = string.Empty;
        // One reward per line, with the newline only between entries: two rewards give "A: x\nB:
        // y".
        foreach (Mission.Reward reward in mission.Rewards)
            rewards += string.Format("{0}{1}: {2}", rewards.Length > 0 ? "\n" : "", reward.Description, reward.GetRewardText());
        MissionRewards.text = rewards;
        StartMissionButton.isEnabled = (mission.LockStatus != LockState.Locked);
    }

    void OnSelectMission(GameObject button)
    {
        // Array.Find returns null when no item holds this button.
        MissionItem item = Array.Find(MissionItems, i => i.Button.gameObject == button);
        ShowMission(MissionsMng.FindMission(item.MissionCode, true));
        Useful.PlayClickButtonSound();
    }

    void OnPause()
    {
        GamePanel.EnableDisableGameplay(false, true);
        // In free flight the checkpoint tools show instead of skip, and skip also hides once the
        // mission is over.
        bool freeFlight = (Useful.UseCrtMission.TypeOfMission == Mission.TypeGameplay.FreeFlight);
        FreeFlightCheckpoints.SetActive(freeFlight);
        SkipButton.SetActive(!freeFlight && !MissionsMng.IsMissionOver);
        SkipLabel.text = string.Format("SKIP FOR {0} WINGS", MissionsMng.GetSkipMissionFeeW());
        InGameMenu.SetActive(true);
        // A time scale of 0 also stops FixedUpdate, so the aircraft freeze until resume, skip or
        // leave restores it to 1.
        Time.timeScale = 0f;
        Useful.PlayClickButtonSound();
    }

    // the mission skipped when the wings pay the fee: the next missions open, no reward
    void OnSkip()
    {
        int wings = PlayerPrefs.GetInt(MissionsManager.PrefWings, 0);
        int fee = MissionsMng.GetSkipMissionFeeW();
        // The fee is checked before it is taken, so the wings stored here never go below zero.
        if (wings < fee)
        {
            ShowMessage("NOT ENOUGH WINGS", false);
            return;
        }
        PlayerPrefs.SetInt(MissionsManager.PrefWings, wings - fee);
        MissionsMng.OnMissionOver(true, "MISSION SKIPPED", true, false);
        InGameMenu.SetActive(false);
        // The pause's time scale of 0 has to be undone here too, since the in-game menu closes
        // without OnResume.
        Time.timeScale = 1f;
        Useful.PlayClickButtonSound();
    }

    // free flight: a checkpoint ahead, before the landing
    void OnAddCheckpoint()
    {
        Mission mission = Useful.UseCrtMission;
        ArrayR<Checkpoint> checkpoints = mission.AllCheckpoints;
        // The new checkpoint goes after the last free one, so it lands before a final landing
        // checkpoint: [A, B, Landing] inserts at index 2.
        int idx = IdxLastFreeCheckpoint(checkpoints) + 1;
        Transform ctrl = mission.CrtControllable.transform;
        Checkpoint last = (idx > 0) ? checkpoints[idx - 1] : null;
        // Measured from the last free checkpoint while it is still uncollected, otherwise from the
        // controllable. The direction is the controllable's forward flattened to the horizontal.
        Vector3 from = (last != null && last.IsCollected == Checkpoint.Collected.TBD) ? last.transform.position : ctrl.position;
        mission.AddCheckpointInFreeFlightMission(idx, from + Useful.GetPlanarVector(ctrl.forward, true) * AddCheckpointDist);
        Useful.PlayClickButtonSound();
    }

    // free flight: the last checkpoint before the landing
    void OnRemoveCheckpoint()
    {
        int idx = IdxLastFreeCheckpoint(Useful.UseCrtMission.AllCheckpoints);
        // idx is -1 for an empty list or one holding only the landing; nothing is removed, though
        // the click still sounds.
        if (idx >= 0)
            Useful.UseCrtMission.RemoveCheckpointInFreeFlightMission(idx);
        Useful.PlayClickButtonSound();
    }

    void OnRemoveCollectedCheckpoints()
    {
        Useful.UseCrtMission.RemoveAllCollectedCheckpointInFreeFlightMission();
        Useful.PlayClickButtonSound();
    }

    // free flight: the landing on the runway in the direction the button is named after
    void OnLandingRunway(GameObject button)
    {
        // Every runway with a matching name is set; the flag tells whether the button named its
        // main direction.
        foreach (Airport airport in Useful.UseWorldContainer.Airports)
            foreach (Runway runway in airport.Runways)
                if (runway.MainName == button.name || runway.BackName == button.name)
                    Useful.UseCrtMission.SetLandingInFreeFlightMission(runway, runway.MainName == button.name);
        Useful.PlayClickButtonSound();
    }

    static int IdxLastFreeCheckpoint(ArrayR<Checkpoint> checkpoints)
    {
        int idx = checkpoints.Count - 1;
        // A final landing checkpoint is skipped: [A, B, Landing] gives 1, [Landing] gives -1, and
        // an empty list gives -1.
        return (idx >= 0 && checkpoints[idx].TypeCheckpoint == Checkpoint.CheckType.Landing) ? idx - 1 : idx;
    }

    void OnResume()
    {
        InGameMenu.SetActive(false);
        Time.timeScale = 1f;
        GamePanel.EnableDisableGameplay(true);
        Useful.PlayClickButtonSound();
    }

    // the in-game menu's opacity slider: the game panel's, when resumed
    void OnUIAlpha(float alpha)
    {
        GamePanel.UIAlpha = alpha;
    }

    // the mission ends; the main menu with the menu's aircraft in view
    void OnLeave()
    {
        InGameMenu.SetActive(false);
        Time.timeScale = 1f;
        MissionsMng.StopMission();
        GamePanel.LinkToMission(null);
        // The panel is unlinked first, then linked to the MENU mission so that the menu's aircraft
        // is in view again.
        GamePanel.LinkToMission(MissionsMng.FindMission(Mission.UniqueIdMenuMission, true));
        GamePanel.SetActive(false);
        MainMenu.SetActive(true);
        // The mission just left may have changed lock states and wings, so a visible missions menu
        // is redrawn.
        if (MissionsMenu.activeSelf)
            RefreshMissionsMenu();
        Useful.PlayClickButtonSound();
    }

    public void ShowMessageUnlock(string category, string itemName, int numUnlockPnts)
    {
        // An empty category adds no leading space: "UNLOCK 'X'\nFOR 5 WINGS?".
        ShowMessage(string.Format("UNLOCK {0}'{1}'\nFOR {2} WINGS?", category.Length > 0 ? category + " " : "", itemName, numUnlockPnts), true);
    }

    public void ShowMessageCantUnlock()
    {
        ShowMessage("THIS CAN'T BE UNLOCKED YET", false);
    }

    void ShowMessage(string text, bool confirm)
    {
        MessageLabel.text = text;
        MessageConfirm.SetActive(confirm);
        MessageBox.SetActive(true);
    }

    void OnConfirmUnlock()
    {
        MessageBox.SetActive(false);
        // The box closes before the attempt, so a failed unlock can reopen it with the new
        // message.
        if (!FreeFlightMenu.UnlockCurrentItem())
            ShowMessage("NOT ENOUGH WINGS", false);
        Useful.PlayClickButtonSound();
    }

    void OnCloseMessage()
    {
        MessageBox.SetActive(false);
        Useful.PlayClickButtonSound();
    }

    // to black, then back (instant: black at once)
    public void FadeOut(bool instant)
    {
        // Instant only jumps straight to black. Update still brings it back, because reaching 1
        // reverses the direction.
        fadeDir = 1;
        if (instant)
            FadeSprite.alpha = 1f;
    }
}
