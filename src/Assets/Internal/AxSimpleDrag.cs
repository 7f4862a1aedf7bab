/*
 * Passes this object's press, release and drag events by SendMessage to Receiver's object and
 * function as DragData. A press starts a drag (Clear), a release ends it (EndedReset), and each
 * movement sends Normal. Nothing is sent while the component is disabled.
 */
using UnityEngine;
using System;

// drag area: sends its drags as DragData to the Receiver
public class AxSimpleDrag : MonoBehaviour
{
    public enum DragFlag
    {
        Normal,         // dragging
        Clear,          // pressed: a new drag begins
        EndedReset      // released
    }

    public class DragData
    {
        public DragFlag Flag;
        public float DeltaX;    // in screen heights
        public float DeltaY;
    }

    [Serializable]
    public class DragReceiver
    {
        public GameObject ReceiverObject;
        public string FunctionName;
    }

    public DragReceiver Receiver;


    void OnPress(bool isPressed)
    {
        // Press and release carry no movement, so their deltas are zero.
        Send(isPressed ? DragFlag.Clear : DragFlag.EndedReset, default(Vector2));
    }

    void OnDrag(Vector2 delta)
    {
        Send(DragFlag.Normal, delta);
    }

    void Send(DragFlag flag, Vector2 delta)
    {
        if (!enabled)
            return;
        // Deltas are in screen heights, so they do not depend on resolution: a 540-pixel drag on a
        // 1080-pixel-high screen gives 0.5.
        float scale = 1f / Screen.height;
        DragData data = new DragData { Flag = flag, DeltaX = delta.x * scale, DeltaY = delta.y * scale };
        Receiver.ReceiverObject.SendMessage(Receiver.FunctionName, data, SendMessageOptions.DontRequireReceiver);
    }
}
