// The player: plays Unity's part for the game's scripts. Builds the scene, then runs the host actions read from
// standard input or from the file given as argument; `--prefs FILE` keeps PlayerPrefs in FILE; `--touch` plays on a
// touch screen (the game panel's controls drive); `--panel CLASS` gives the scene that game panel (e.g. PanelGunshipGame).
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string actionsFile = null;
        bool touch = false;
        Type panel = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--prefs")
                Scene.PrefsFile = args[++i];
            else if (args[i] == "--touch")
                touch = true;
            else if (args[i] == "--panel")
                panel = typeof(PanelGame).Assembly.GetType(args[++i]);
            else
                actionsFile = args[i];
        }
        Scene.Build(touch, panel);
        using (TextReader input = actionsFile != null ? new StreamReader(actionsFile) : Console.In)
            Host.Run(input, Console.Out);
        return 0;
    }
}
