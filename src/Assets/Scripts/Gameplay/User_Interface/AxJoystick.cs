using UnityEngine;
using System;

// on-screen joystick: sends its input (Vector2) to the eventReceiver
public class AxJoystick : MonoBehaviour
{
    public GameObject eventReceiver;

    public void CalculateAndSetThumbPos(float x, float y, bool sendInput)
    {
        throw new NotImplementedException();
    }
}
