using UnityEngine;
using System;

/// <summary>
/// The scene's start: missions, game panel and menus; a mission started (FLY), paused, resumed, left; messages and fades.
/// </summary>
public class UIManager : MonoBehaviour
{
    public MissionsManager MissionsMng;

    [Space(5)]
    public PanelMenus MainMenu;
    public MenuFreeFlight FreeFlightMenu;
    public PanelGame GamePanel;
    public GameObject InGameMenu;           // while paused: resume, leave

    [Space(5)]
    public GameObject MessageBox;
    public UILabel MessageLabel;
    public GameObject MessageConfirm;       // shown for an unlock only
    public UISprite FadeSprite;
    public float FadeTime = 0.4f;           // seconds to black, then as many back

    private int fadeDir;                    // 1 to black, -1 back, 0 none


    void Awake()
    {
        Useful.UseUIManager = this;
    }

    void Start()
    {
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
        foreach (MenuBaseMain menu in MainMenu.GetComponentsInChildren<MenuBaseMain>(true))
            if (menu.GetMenuCheckbox() == UICheckbox.current)
                menu.SetActive(isChecked);
    }

    // FLY: the free-flight mission as the menu has it; the game panel linked to it from the menu's state, then played
    void OnFly()
    {
        Mission freeFlight = MissionsMng.FindMission(Mission.UniqueIdFreeFlight, true);
        FreeFlightMenu.PrepareFreeFlightMission(freeFlight);
        MissionsMng.StartMission(freeFlight);

        MainMenu.SetActive(false);
        GamePanel.SetActive(true);
        GamePanel.LinkToMission(freeFlight);
        GamePanel.EnableDisableGameplay(false, true);
        GamePanel.EnableDisableGameplay(true);
        Useful.PlayClickButtonSound();
    }

    void OnPause()
    {
        GamePanel.EnableDisableGameplay(false, true);
        InGameMenu.SetActive(true);
        Useful.PlayClickButtonSound();
    }

    void OnResume()
    {
        InGameMenu.SetActive(false);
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
        MissionsMng.StopMission();
        GamePanel.LinkToMission(null);
        GamePanel.LinkToMission(MissionsMng.FindMission(Mission.UniqueIdMenuMission, true));
        GamePanel.SetActive(false);
        MainMenu.SetActive(true);
        Useful.PlayClickButtonSound();
    }

    public void ShowMessageUnlock(string category, string itemName, int numUnlockPnts)
    {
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
        fadeDir = 1;
        if (instant)
            FadeSprite.alpha = 1f;
    }
}
