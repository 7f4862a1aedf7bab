using UnityEngine;
using System;

/// <summary>
/// Messages on the center of the game panel.
/// </summary>
public class MessageDisplay : MonoBehaviour
{
    public void OneTimeInit()
    {
        gameObject.SetActive(false);    // shown when it has a message to show
    }

    /// <summary>
    /// Like OneTimeInit, it only hides the display and resets nothing else.
    /// </summary>
    public void Clear()
    {
        gameObject.SetActive(false);    // no message to show
    }
}
