/*
 * Steers the active follow-camera pivot for one aim mode at a time and keeps an AimPoint object
 * out in front of it. SetCurrentAimMode picks the Mode whose first pivot category matches, resets
 * the cameras and starts all angles and zoom at that mode's defaults; ExplicitInit must have run
 * first so the FollowCams reference exists. Input handlers (OnPaning, the mouse wheel,
 * ReceiveZoomCamInput) only move the next* targets. Each Update eases the crt* values toward those
 * targets, applies the angles to the pivot, scales camera FOV by zoom and then pushes the aim
 * point forward. The mode ends as soon as a camera of another category becomes active.
 */
using UnityEngine;
using System;

/*\
 * AimController
\*/

public class AimController : ExplicitInitBehaviour {

    /// <summary>
    /// Limits and defaults for one aim mode; angles are in degrees and zoom levels act as a 0 to 1
    /// lerp factor for magnification and rotation speed.
    /// </summary>
    [Serializable]
    public sealed class Mode {
        public CamPivot[] Pivots;
        public float MinTraverseAngle;
        public float MaxTraverseAngle;    // > 359 means it turns 360
        public float DefaultTraverseAngle;
        public float MinElevationAngle;
        public float MaxElevationAngle;
        public float DefaultElevationAngle;
        public float MaxMagnification;
        public float MinZoomRotFactor;
        public float MaxZoomRotFactor;
        public float DefaultZoomLevel;
        /// <summary>
        /// Reads the first pivot only, so Pivots needs at least one entry, and that entry decides
        /// which camera category selects this mode.
        /// </summary>
        public CamPivot.Category Category { get { return Pivots[0].Categ; } }
        /// <summary>
        /// Example: Min -180 and Max 180 give a span of 360, so traversal is unclamped; Min 0 and
        /// Max 359 give 359, which is not over 359, so it stays clamped.
        /// </summary>
        public bool Is360 { get { return MaxTraverseAngle - MinTraverseAngle > 359.0f; } }
    }

    // Instance variables - Inspector
	[Space(5)]
    public Mode[] Modes;
	[Space(5)]
    public AimPoint AimPoint;
    public enum AimType { Simple, MaintainDirection, MaintainPoint, MaintainObjectLock }
    /// <summary>
    /// MaintainPoint and MaintainObjectLock rank above MaintainDirection, and SetCrtPivotAimZoom
    /// tests with &gt;= to give both of them the point-tracking rotation.
    /// </summary>
    public AimType AimMode = AimType.MaintainPoint;
    public float DistMaintainPoint = 10000.0f;		// just a large value
    public float ZoomRateMouse = 0.5f;

    // Internal
    protected Mode crtMode = null;
    protected CamViews views;
    protected FollowCams cams;
    protected MarkersDisplay markersDisplay;
    /// <summary>
    /// crt* values are what is applied this frame; next* values are the targets that input writes
    /// and the crt* values ease toward.
    /// </summary>
    protected float crtZoomLevel, nextZoomLevel, crtTraverseAngle, nextTraverseAngle, crtElevationAngle, nextElevationAngle;
    protected bool is360;

    // Accessor
    public bool IsOn { get { return crtMode != null; } }
    public float NextZoomLevel { get { return nextZoomLevel; } }
    /// <summary>
    /// Example: traverse limits -60 and 60 with a target of 30 give 0.75; reports 0 while no mode
    /// is active.
    /// </summary>
    public float NextTraverseNormalized { get { return crtMode != null ? Mathf.InverseLerp(crtMode.MinTraverseAngle, crtMode.MaxTraverseAngle, nextTraverseAngle) : 0.0f; } }
    public float NextElevationNormalized { get { return crtMode != null ? Mathf.InverseLerp(crtMode.MinElevationAngle, crtMode.MaxElevationAngle, nextElevationAngle) : 0.0f; } }

    public override void ExplicitInit ()
    {
        if (initialized)
            return;
        views = GetComponent<CamViews>();
        cams = Useful.UseFollowCams;
        // Reparenting to the mission transform means the aim point no longer inherits this
        // object's movement.
        AimPoint.transform.parent = Useful.UseTempMissionTransform;
        initialized = true;
    }
    protected virtual void Start()
    {
        ExplicitInit();
    }
    protected virtual void OnDestroy()
    {
        RemoveAimPointMarkers();
    }

    // Support (may be externally called to start, change and finish)
    public virtual void SetCurrentAimMode (CamPivot.Category modeCategory, MarkersDisplay markersDisplay)
    {
        FinishCurrentAimMode();
        // Array.Find returns the first matching mode or null; with null the controller stays off
        // and nothing below runs.
        crtMode = Array.Find(Modes, mode => mode.Category == modeCategory);
        if (crtMode != null) {
            cams.ResetCamViews(views, crtMode.Pivots[0].Flavo, crtMode.Category);
            crtTraverseAngle = nextTraverseAngle = crtMode.DefaultTraverseAngle;
            crtElevationAngle = nextElevationAngle = crtMode.DefaultElevationAngle;
            crtZoomLevel = nextZoomLevel = crtMode.DefaultZoomLevel;
            is360 = crtMode.Is360;
            // The reset pass sets the pivot to the default angles and places the aim point just
            // ahead of it, since there is no earlier aim point position to track.
            SetCrtPivotAimZoom(true);
            AddAimPointMarkers(markersDisplay);
        }
    }
    protected virtual void FinishCurrentAimMode ()
    {
        RemoveAimPointMarkers();
        crtMode = null;  // "of Off" state
     }

    // Collaborators
    protected virtual void Update ()
    {
        if (crtMode == null)
            return;  // it is Off
        // A camera of another category becoming active ends the mode and removes its marker.
        if (cams.CrtCamGategory != crtMode.Category) {
            FinishCurrentAimMode();  // whenever a non compatible cam pivot (category) becomes active (ex: searchlight: full stop triggered by an automatic change to other cam category)
            return;
        }
        // Must run before RepositionAimPoint: it reads where the aim point was pushed last frame,
        // then resets it to the pivot, and RepositionAimPoint pushes it out again.
        SetCrtPivotAimZoom();
        RepositionAimPoint();
    }
    protected virtual void SetCrtPivotAimZoom (bool reset = false)
    {
        CamPivot pivot = cams.CrtCamPivot;
        Transform tAimPoint = AimPoint.transform;
        if (! reset) {

            Transform tFollowAim = pivot.transform;
            Transform tParent = tFollowAim.parent;
            // Rotation
            if (AimMode >= AimType.MaintainPoint) {     // rotation towards a moving point
                // Shifts the target by the pivot's height offset (zero when Params has fewer than
                // three entries), so the ray from the pivot origin runs parallel to the ray from
                // the raised camera position to the aim point.
                Vector3 pointPos = tAimPoint.position - (pivot.GetPositionWithDistHeight(false) - pivot.Position);
                tFollowAim.LookAt(pointPos, tParent.up);
            } else {    // direction from target
                // Simple and MaintainDirection copy the aim point's facing instead of looking at
                // its position.
                tFollowAim.rotation = Quaternion.LookRotation(tAimPoint.forward, tParent.up);
            }
            float newTraverseAngle = Useful.GetTraverseAngle(tFollowAim, tParent);
            float newElevationAngle = Useful.GetElevationAngle(tFollowAim, tParent);
            if (! is360)
                newTraverseAngle = Mathf.Clamp(newTraverseAngle, crtMode.MinTraverseAngle, crtMode.MaxTraverseAngle);
            newElevationAngle = Mathf.Clamp(newElevationAngle, crtMode.MinElevationAngle, crtMode.MaxElevationAngle); 
            // How far the tracked aim point turned the pivot since the angles were last applied;
            // adding it to the targets makes them follow the point.
            float diffTrav = newTraverseAngle - crtTraverseAngle;       // relative to last change
            float diffElev = newElevationAngle - crtElevationAngle;
            if (! is360)
                nextTraverseAngle = Mathf.Clamp(nextTraverseAngle + diffTrav, crtMode.MinTraverseAngle, crtMode.MaxTraverseAngle);
            else
                nextTraverseAngle = nextTraverseAngle + diffTrav;   // no visual limits
            nextElevationAngle = Mathf.Clamp(nextElevationAngle + diffElev, crtMode.MinElevationAngle, crtMode.MaxElevationAngle);
            // Frame-rate independent easing: at 60 fps the exponent is 1 and the factor 0.1; at 30
            // fps it is 1 - 0.81 = 0.19, giving the same decay per second.
            float lerpVal = 1.0f - Mathf.Pow(0.9f, Time.deltaTime * 60);
            // Eases from the freshly measured angle, not from the previous crt value, toward the
            // target.
            crtTraverseAngle = Mathf.Lerp(newTraverseAngle, nextTraverseAngle, lerpVal);
            crtElevationAngle = Mathf.Lerp(newElevationAngle, nextElevationAngle, lerpVal);
            tFollowAim.localEulerAngles = new Vector3(-crtElevationAngle, crtTraverseAngle, 0.0f);
            // Zoom
            if (! Useful.UseTouchControls) {    // Touch is processed asynchronously
                // Each wheel unit moves the target zoom by ZoomRateMouse, kept within 0 to 1.
                float mouseWheel = Input.GetAxis("Mouse ScrollWheel");
                nextZoomLevel = Mathf.Clamp01(nextZoomLevel + mouseWheel * ZoomRateMouse);
            }
            // A fixed 10% step per call toward the target zoom, not scaled by frame time.
            crtZoomLevel = Mathf.Lerp(crtZoomLevel, nextZoomLevel, 0.1f);
            // Pos and Rot - same as camera
            tAimPoint.rotation = pivot.Rotation;
            tAimPoint.position = pivot.GetPositionWithDistHeight(false);

        } else {
            // Rotation
            pivot.transform.localEulerAngles = new Vector3(-crtElevationAngle, crtTraverseAngle, 0.0f);
            // Pos and Rot - same as camera
            tAimPoint.rotation = pivot.Rotation;
            tAimPoint.position = pivot.GetPositionWithDistHeight(false) + tAimPoint.forward * 0.5f;
        }
        float baseFOV = pivot.FieldOfView;
        // Zoom is squared before the magnification lerp; e.g. base FOV 60, MaxMagnification 4 and
        // zoom 0.5 give 60 / Lerp(1, 4, 0.25) = 60 / 1.75 ≈ 34.3 degrees.
        cams.SetCamerasFOV(baseFOV / Mathf.Lerp(1.0f, crtMode.MaxMagnification, crtZoomLevel * crtZoomLevel));
    }
    protected virtual void RepositionAimPoint ()
    {
        Transform tAimPoint = AimPoint.transform;
        // Raycast
        float distAimPoint = DistMaintainPoint;
        RaycastHit hitInfo;
        // Only MaintainPoint stops at environment geometry; the other modes use the full
        // DistMaintainPoint. Example: a hit at 250 places the aim point 250 units along its
        // forward.
        if (AimMode == AimType.MaintainPoint && Physics.Raycast(tAimPoint.position, tAimPoint.forward, out hitInfo, distAimPoint, Useful.MaskEnviro))
            distAimPoint = hitInfo.distance;
        // Adjust
        tAimPoint.position = tAimPoint.position + tAimPoint.forward * distAimPoint;
    }
    /// <summary>
    /// Keeps the display so RemoveAimPointMarkers, run on finish or destroy, removes the marker
    /// from the same one.
    /// </summary>
    protected virtual void AddAimPointMarkers (MarkersDisplay markersDisplay)
    {
        this.markersDisplay = markersDisplay;
        AimPoint.AddMarker(markersDisplay);
    }
    protected virtual void RemoveAimPointMarkers ()
    {
        AimPoint.RemMarker(markersDisplay);
    }

    // Messages
    private void OnPaning(AxSimpleDrag.DragData dragData)
    {
        if (crtMode == null)
            return;     // Off
        if (dragData.Flag == AxSimpleDrag.DragFlag.Normal) {
            // Pan sensitivity blends from MinZoomRotFactor at zoom 0 to MaxZoomRotFactor at zoom
            // 1, using zoom squared as the FOV does.
            float rotationFactor = Mathf.Lerp(crtMode.MinZoomRotFactor, crtMode.MaxZoomRotFactor, crtZoomLevel * crtZoomLevel);
            if (! is360)
                nextTraverseAngle = Mathf.Clamp(nextTraverseAngle + rotationFactor * dragData.DeltaX, crtMode.MinTraverseAngle, crtMode.MaxTraverseAngle);
            else
                nextTraverseAngle = nextTraverseAngle + rotationFactor * dragData.DeltaX;   // no visual limits
            nextElevationAngle = Mathf.Clamp(nextElevationAngle + rotationFactor * dragData.DeltaY, crtMode.MinElevationAngle, crtMode.MaxElevationAngle);
        } else if (dragData.Flag == AxSimpleDrag.DragFlag.EndedReset) {
            // A reset drag sends the targets back to the defaults; the crt angles then ease there
            // over the next frames.
            nextTraverseAngle = crtMode.DefaultTraverseAngle;
            nextElevationAngle = crtMode.DefaultElevationAngle;
        }
    }

    private void ReceiveZoomCamInput (Vector2 input)
    {
        // Touch zoom replaces the target outright, without the 0 to 1 clamp used for wheel input.
        nextZoomLevel = input.y;
    }
}
