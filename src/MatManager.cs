using System;
using UnityEngine;


// Materials created during a mission (Useful.UseMatManager).
public class MatManager : MonoBehaviour
{
    void Awake()
    {
        Useful.UseMatManager = this;
    }

    public void Clear()
    {
        throw new NotImplementedException();
    }
}
