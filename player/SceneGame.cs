// The game panel (PanelMainGame) as the mission's start needs it: the controllables' mode buttons, the camera label,
// the flight module linking the aircraft's views, the displays; its menu button pauses.
using UnityEngine;

public static partial class Scene
{
    static PanelMainGame GamePanel(GameObject ui)
    {
        GameObject game = Obj("Game", ui);
        GameObject subPanel = Obj("SubPanel", game);
        GameObject modes = Obj("Modes", subPanel);
        string[] numbers = { "One", "Two", "Three" };
        PanelMainGame.ModeButton[] modeButtons = new PanelMainGame.ModeButton[3];
        PanelMainGame.SubModeButton[] subModeButtons = new PanelMainGame.SubModeButton[3];
        for (int i = 0; i < 3; i++)
        {
            modeButtons[i] = ModeButton<PanelMainGame.ModeButton>(modes, "Mode" + numbers[i], game, "OnModeButton" + numbers[i]);
            subModeButtons[i] = ModeButton<PanelMainGame.SubModeButton>(modes, "SubMode" + numbers[i], game, "OnSubModeButton" + numbers[i]);
        }
        GameObject flight = Obj("Flight", game);
        ModuleAircraftCtrlsUI flightModule = flight.Add<ModuleAircraftCtrlsUI>(m => m.UIContainers = new[] { Obj("Controls", flight) });
        Button(subPanel, "Menu", "MENU", ui, "OnPause");

        PanelMainGame gamePanel = game.Add<PanelMainGame>(p =>
        {
            p.OwnUIPanel = game.Add<UIPanel>();
            p.Modules = new ModuleGameUI[] { flightModule };
            p.WarnDisplay = Obj("Warnings", game).Add<WarningsDisplay>();
            p.MarkDisplay = Obj("Markers", game).Add<MarkersDisplay>();
            p.MsgDisplay = Obj("Messages", game).Add<MessageDisplay>();
            p.PaningArea = Obj("PaningArea", game).Add<AxSimpleDrag>();
            p.SubPanel = subPanel;
            p.EndContainer = Obj("End", game);
            p.FinishLabel = Obj("Finish", p.EndContainer).Add<UILabel>();
            p.CamLabel = Obj("Camera", subPanel).Add<UILabel>();
            p.FPSLabel = Obj("FPS", subPanel).Add<UILabel>();
            p.ModeButtons = modeButtons;
            p.SubModeButtons = subModeButtons;
        });
        game.SetActive(false);
        return gamePanel;
    }

    // a checkbox of a radio group, telling receiver's function its state, and its label
    static B ModeButton<B>(GameObject group, string objName, GameObject receiver, string function) where B : PanelMainGame.ModeButton, new()
    {
        GameObject go = Obj(objName, group);
        return new B
        {
            Label = Obj("Label", go).Add<UILabel>(),
            Checkbox = go.Add<UICheckbox>(c => { c.startsChecked = false; c.radioButtonRoot = group.transform; c.eventReceiver = receiver; c.functionName = function; })
        };
    }
}
