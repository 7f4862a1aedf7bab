using UnityEngine;
using System;

/// <summary>
/// Messages on the center of the game panel.
/// </summary>
public class MessageDisplay : MonoBehaviour
{
    public void OneTimeInit()
    {
        throw new NotImplementedException();
    }

    public void Clear()
    {
        throw new NotImplementedException();
    }
}
