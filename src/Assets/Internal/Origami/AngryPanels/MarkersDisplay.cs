using UnityEngine;
using System;

/// <summary>
/// Markers of aim points and checkpoints, and screen icons for world points.
/// </summary>
public class MarkersDisplay : MonoBehaviour
{
    public enum VisualType
    {
        ShowArrow
    }

    public void OneTimeInit()
    {
        gameObject.SetActive(false);    // shown when it has a marker to show
    }

    public int AddMarker(AimPoint point)
    {
        throw new NotImplementedException();
    }

    public void RemoveMarker(int uniqueId)
    {
        throw new NotImplementedException();
    }

    public void RemoveAllMarkers()
    {
        gameObject.SetActive(false);    // no marker to show
    }

    // true if the icon is shown
    public bool RefreshExternalIndicator(Transform icon, Vector3 worldPos, Vector3 rightAxis, float fadeOut)
    {
        throw new NotImplementedException();
    }

    public void RefreshMarkerVisual(Checkpoint checkpoint, VisualType visual, bool show)
    {
        throw new NotImplementedException();
    }
}
