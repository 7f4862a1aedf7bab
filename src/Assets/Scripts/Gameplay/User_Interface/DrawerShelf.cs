using UnityEngine;
using System;

public class DrawerShelf : MonoBehaviour
{
    public UITweener Tweener;

    public bool IsExtended
    {
        get { throw new NotImplementedException(); }
    }

    public bool IsRetracted
    {
        get { throw new NotImplementedException(); }
    }

    public void Reset(bool retracted)
    {
        throw new NotImplementedException();
    }

    public void OnExtendRetract()
    {
        throw new NotImplementedException();
    }

    public void ExtendRetract(bool extend)
    {
        throw new NotImplementedException();
    }
}
