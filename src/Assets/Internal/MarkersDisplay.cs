using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Markers of aim points and checkpoints, and screen icons for world points.
/// </summary>
public class MarkersDisplay : MonoBehaviour
{
    public enum VisualType
    {
        ShowArrow
    }

    // the screen icon of an aim point or a checkpoint (named as it), with its arrow
    public class Marker
    {
        public int UniqueId;
        public Transform Target;
        public Transform Icon;
        public GameObject Arrow;
    }

    public Transform MarkerTemplate;    // an icon, its arrow as first child: cloned for each marker

    private readonly List<Marker> markers = new List<Marker>();
    private int nextUniqueId;


    public void OneTimeInit()
    {
        gameObject.SetActive(false);    // shown when it has a marker to show
    }

    public int AddMarker(AimPoint point)
    {
        return NewMarker(point.transform).UniqueId;
    }

    // (gone already when all were removed as the mission ended)
    public void RemoveMarker(int uniqueId)
    {
        Marker marker = markers.Find(m => m.UniqueId == uniqueId);
        if (marker == null)
            return;
        Destroy(marker.Icon.gameObject);
        markers.Remove(marker);
        if (markers.Count == 0)
            gameObject.SetActive(false);
    }

    public void RemoveAllMarkers()
    {
        foreach (Marker marker in markers)
            Destroy(marker.Icon.gameObject);
        markers.Clear();
        gameObject.SetActive(false);    // no marker to show
    }

    // The icon (when it can show: active) placed for worldPos; true if shown.
    public bool RefreshExternalIndicator(Transform icon, Vector3 worldPos, Vector3 rightAxis, float fadeOut)
    {
        return icon.gameObject.activeInHierarchy && PlaceIcon(icon, worldPos, rightAxis, fadeOut);
    }

    // The icon at the screen point of worldPos seen by the main camera (pixels from the screen's centre), moved there by
    // fadeOut (1: at once, less: smoothly), its x axis along rightAxis as seen; true if the point is on the screen.
    private bool PlaceIcon(Transform icon, Vector3 worldPos, Vector3 rightAxis, float fadeOut)
    {
        Camera cam = Camera.main;
        Vector3 screenPos = cam.WorldToScreenPoint(worldPos);
        // If the point is behind the camera (z <= 0) or off the screen, the icon stays where it
        // was.
        if (screenPos.z <= 0f || screenPos.x < 0f || screenPos.x > Screen.width || screenPos.y < 0f || screenPos.y > Screen.height)
            return false;

        // The origin is the screen's centre: on a 1920x1080 screen, (1440, 270) becomes (480,
        // -270).
        Vector3 pos = new Vector3(screenPos.x - Screen.width * 0.5f, screenPos.y - Screen.height * 0.5f, 0f);
        // With a fadeOut of 0.5, the icon closes half of the remaining gap on each call.
        icon.localPosition = Vector3.Lerp(icon.localPosition, pos, fadeOut);
        Vector3 right = cam.transform.InverseTransformDirection(rightAxis);
        // The icon rolls to follow rightAxis; the camera's own right gives 0 degrees.
        Useful.ChangeTransformLocalEulers(icon, Useful.ElemName.Z, Mathf.Atan2(right.y, right.x) * Mathf.Rad2Deg);
        return true;
    }

    // the checkpoint's marker (made when it has none) shows its arrow or not
    public void RefreshMarkerVisual(Checkpoint checkpoint, VisualType visual, bool show)
    {
        // A checkpoint's existing marker is reused, found by comparing its transform.
        Marker marker = markers.Find(m => m.Target == checkpoint.transform) ?? NewMarker(checkpoint.transform);
        marker.Arrow.SetActive(show);
    }

    private Marker NewMarker(Transform target)
    {
        // The display is shown again even if it was hidden when the last marker was removed.
        gameObject.SetActive(true);
        Transform icon = Instantiate(MarkerTemplate.gameObject).transform;
        icon.parent = transform;
        icon.name = target.name;
        // Ids only grow and are never reused, so a stale id given to RemoveMarker finds nothing.
        // The template's first child becomes the arrow.
        Marker marker = new Marker { UniqueId = nextUniqueId++, Target = target, Icon = icon, Arrow = icon.GetChild(0).gameObject };
        markers.Add(marker);
        return marker;
    }

    // each marker's icon over its target while the target is there and on the screen
    void LateUpdate()
    {
        Vector3 camRight = Camera.main.transform.right;
        foreach (Marker marker in markers)
        {
            Transform target = marker.Target;
            // A destroyed or inactive target hides its icon but keeps its marker in the list.
            bool shown = target != null && target.gameObject.activeInHierarchy && PlaceIcon(marker.Icon, target.position, camRight, 1f);
            marker.Icon.gameObject.SetActive(shown);
        }
    }
}
