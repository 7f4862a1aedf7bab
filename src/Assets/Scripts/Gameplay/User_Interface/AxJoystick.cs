using UnityEngine;
using System;

// On-screen joystick (or lever): dragging its thumb sends the input (Vector2, each axis within MinInput..MaxInput,
// the thumb Radius pixels away for 1) to the eventReceiver's functionName; it recentres when released if CenterOnRelease.
public class AxJoystick : MonoBehaviour
{
    public GameObject eventReceiver;
    public string functionName;

    public Transform Thumb;
    public float Radius = 60f;
    public Vector2 MinInput = new Vector2(-1f, -1f);
    public Vector2 MaxInput = new Vector2(1f, 1f);
    public bool CenterOnRelease = true;

    private Vector2 input;

    public Vector2 CrtInput
    {
        get { return input; }
    }

    void OnPress(bool isPressed)
    {
        if (!isPressed && CenterOnRelease)
            CalculateAndSetThumbPos(0f, 0f, true);
    }

    void OnDrag(Vector2 delta)
    {
        CalculateAndSetThumbPos(input.x + delta.x / Radius, input.y + delta.y / Radius, true);
    }

    // the thumb at the input (x, y), sent to the receiver if sendInput
    public void CalculateAndSetThumbPos(float x, float y, bool sendInput)
    {
        input = new Vector2(Mathf.Clamp(x, MinInput.x, MaxInput.x), Mathf.Clamp(y, MinInput.y, MaxInput.y));
        Thumb.localPosition = new Vector3(input.x * Radius, input.y * Radius, 0f);
        if (sendInput)
            eventReceiver.SendMessage(functionName, input, SendMessageOptions.DontRequireReceiver);
    }
}
