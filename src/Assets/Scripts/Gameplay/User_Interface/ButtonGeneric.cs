using UnityEngine;
using System;

// A panel button given to whatever uses it (lights, doors, modes, interactions): its message, its label, its back
// sprite and its front sprites (lit when what it switches is on).
public class ButtonGeneric : MonoBehaviour
{
    public UIButtonMessage BttnMessage;
    public UILabel Label;
    public UISprite Back;
    public UISprite[] FrontSprites;

    public void EnableDisableFrontSprites(bool enable)
    {
        foreach (UISprite sprite in FrontSprites)
            sprite.enabled = enable;
    }

    // no receiver: the button is not used (hidden); an empty label or function keeps the button's own
    public void SetInteraction(GameObject receiver, string label, string funcName)
    {
        BttnMessage.target = receiver;
        if (label.Length > 0)
            Label.text = label;
        if (funcName.Length > 0)
            BttnMessage.functionName = funcName;
        gameObject.SetActive(receiver != null);
    }

    // the back at depth, the front sprites over it, the label on top
    public void SetDepths(int depth)
    {
        Back.depth = depth;
        foreach (UISprite sprite in FrontSprites)
            sprite.depth = depth + 1;
        Label.depth = depth + 2;
    }

    public void SetNewPosAndHeight(float x, float y)
    {
        Useful.ChangeTransformLocalPos(transform, Useful.ElemName.XY, x, y);
    }
}
