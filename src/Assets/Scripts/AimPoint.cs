/*
 * Tags a scene point with an aim type and registers it at most once with a MarkersDisplay, keeping
 * the returned id for removal; -1 means no marker is registered.
 */
using UnityEngine;

public class AimPoint : MonoBehaviour {

    public enum TypeAim { View, Weapon01, Weapon02, Weapon03, Weapon04, Weapon05, Orbit }

    public TypeAim TypeAimPoint;

    [HideInInspector]
    public int MarkerUniqueId = -1;

    // Support
    public void AddMarker (MarkersDisplay markersDisplay)
    {
        if (MarkerUniqueId < 0 && markersDisplay != null)
            MarkerUniqueId = markersDisplay.AddMarker(this);
    }
    public void RemMarker (MarkersDisplay markersDisplay)
    {
        if (MarkerUniqueId >= 0 && markersDisplay != null) {
            markersDisplay.RemoveMarker(MarkerUniqueId);
            MarkerUniqueId = -1;
        }
    }
}
