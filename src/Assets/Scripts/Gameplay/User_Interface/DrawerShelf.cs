using UnityEngine;
using System;

// A shelf of a multi-drawer: its tween moves it out (extended, factor 1) and back in (retracted, factor 0).
public class DrawerShelf : MonoBehaviour
{
    public UITweener Tweener;

    public bool IsExtended
    {
        get { return Tweener.tweenFactor == 1f; }
    }

    public bool IsRetracted
    {
        get { return Tweener.tweenFactor == 0f; }
    }

    // at once
    public void Reset(bool retracted)
    {
        Tweener.tweenFactor = retracted ? 0f : 1f;
        Tweener.Sample(Tweener.tweenFactor, true);
        Tweener.enabled = false;
    }

    public void OnExtendRetract()
    {
        Tweener.Toggle();
    }

    public void ExtendRetract(bool extend)
    {
        Tweener.Play(extend);
    }
}
