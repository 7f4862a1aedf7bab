using UnityEngine;
using System;

// drag area: sends its drags as DragData to the Receiver
public class AxSimpleDrag : MonoBehaviour
{
    public enum DragFlag
    {
        Normal,
        Clear,
        EndedReset
    }

    public class DragData
    {
        public DragFlag Flag;
        public float DeltaX;
        public float DeltaY;
    }

    [Serializable]
    public class DragReceiver
    {
        public GameObject ReceiverObject;
    }

    public DragReceiver Receiver;
}
