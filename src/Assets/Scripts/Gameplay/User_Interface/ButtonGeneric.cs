using UnityEngine;
using System;

public class ButtonGeneric : MonoBehaviour
{
    public UIButtonMessage BttnMessage;
    public UILabel Label;

    public void EnableDisableFrontSprites(bool enable)
    {
        throw new NotImplementedException();
    }

    public void SetInteraction(GameObject receiver, string label, string funcName)
    {
        throw new NotImplementedException();
    }

    public void SetDepths(int depth)
    {
        throw new NotImplementedException();
    }

    public void SetNewPosAndHeight(float x, float y)
    {
        throw new NotImplementedException();
    }
}
