using UnityEngine;
using System;

public class AircraftSounds : MonoBehaviour
{
    // Doppler effect on the engines' sounds
    public void EnableDisableDoppler(bool enable)
    {
        throw new NotImplementedException();
    }
}
