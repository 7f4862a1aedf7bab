using UnityEngine;
using System;

/// <summary>
/// The scene's start: missions, game panel and menus; messages and fades.
/// </summary>
public class UIManager : MonoBehaviour
{
    public MissionsManager MissionsMng;


    void Awake()
    {
        Useful.UseUIManager = this;
    }

    public void ShowMessageUnlock(string category, string itemName, int numUnlockPnts)
    {
        throw new NotImplementedException();
    }

    public void ShowMessageCantUnlock()
    {
        throw new NotImplementedException();
    }

    public void FadeOut(bool instant)
    {
        throw new NotImplementedException();
    }
}
