// The missions menu (a tab of the main menu): the missions listed with their lock state, the selected one's title,
// briefing and rewards, the wings, START; in the in-game menu the skip and the free-flight checkpoints (add, remove,
// remove the collected ones, the landing on a runway named by its button); CONTINUE at the mission's end.
using System;
using UnityEngine;

public static partial class Scene
{
    static void BuildMissionMenu(params Mission[] missions)
    {
        GameObject ui = Find("UI");
        UICheckbox tab = Obj("Missions", Find("UI/Menus/Tabs")).Add<UICheckbox>(c => { c.startsChecked = false; c.eventReceiver = ui; c.functionName = "OnMenuCheckbox"; });
        GameObject menu = Obj("Missions", Find("UI/Menus"));
        GameObject list = Obj("List", menu);
        UIManager.MissionItem[] items = Array.ConvertAll(missions, m =>
        {
            UIButtonMessage button = Button(list, m.MissionCode, m.MissionTitle, ui, "OnSelectMission");
            return new UIManager.MissionItem { MissionCode = m.MissionCode, Button = button, Label = LabelOf(button),
                                               Lock = Mark(button.gameObject, "Lock", false), Done = Mark(button.gameObject, "Done", false) };
        });
        UIButton start = Button(menu, "Start", "START", ui, "OnStartMission").GetComponent<UIButton>();
        menu.SetActive(false);

        GameObject inGameMenu = Find("UI/InGameMenu");
        UIButtonMessage skip = Button(inGameMenu, "Skip", "SKIP", ui, "OnSkip");
        GameObject checkpoints = Obj("Checkpoints", inGameMenu);
        Button(checkpoints, "Add", "ADD CHECKPOINT", ui, "OnAddCheckpoint");
        Button(checkpoints, "Remove", "REMOVE CHECKPOINT", ui, "OnRemoveCheckpoint");
        Button(checkpoints, "RemoveCollected", "REMOVE COLLECTED", ui, "OnRemoveCollectedCheckpoints");
        GameObject landing = Obj("Landing", checkpoints);
        foreach (Airport airport in Find("World").GetComponent<WorldContainer>().Airports)
            foreach (Runway runway in airport.Runways)
            {
                Button(landing, runway.MainName, "LAND " + runway.MainName, ui, "OnLandingRunway");
                Button(landing, runway.BackName, "LAND " + runway.BackName, ui, "OnLandingRunway");
            }
        Button(Find("UI/Game/End"), "Continue", "CONTINUE", ui, "OnLeave");

        UIManager manager = ui.GetComponent<UIManager>();
        manager.MissionsTab = tab;
        manager.MissionsMenu = menu;
        manager.MissionItems = items;
        manager.MissionTitle = Obj("Title", menu).Add<UILabel>();
        manager.MissionBriefing = Obj("Briefing", menu).Add<UILabel>();
        manager.MissionRewards = Obj("Rewards", menu).Add<UILabel>();
        manager.WingsLabel = Obj("Wings", menu).Add<UILabel>();
        manager.StartMissionButton = start;
        manager.SkipButton = skip.gameObject;
        manager.SkipLabel = LabelOf(skip);
        manager.FreeFlightCheckpoints = checkpoints;
    }
}
