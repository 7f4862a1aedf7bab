using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/*\
 * FollowCams - camera system on the main camera: places it at the current CamPivot
\*/

public class FollowCams : MonoBehaviour {

    public enum Event { MainCamMoved }

    public GameObject[] HUDItemsUI;     // HUD roots, shown as CamPivot.CanShowHUD allows
    public Camera NearCamera;           // renders the near layer (cockpit, interior)
    public Vector2[] ClipPlanes;        // near and far clip planes by SetClipPlanes' mode (0: close views, 1: normal)
    public float AutoRotateSpeed = 10f; // degrees per second around the target

    // Internal
    readonly List<Useful.EventReceivers>[] eventReceivers = { new List<Useful.EventReceivers>() };  // per Event
    readonly List<Action> fixedUpdateCallbacks = new List<Action>();
    readonly List<Transform> reposObjects = new List<Transform>();
    int numSceneReposObjects;           // the first ones, added outside a mission (the menu's aircraft): kept
    CamViews crtViews;
    Camera mainCamera;
    Transform trackOther;               // looked at instead of the pivot's direction
    float trackRate;
    float outsideFOV;                   // > 0: replaces the pivots' field of view
    FarRenderCam farRenderCam;
    Vector3 floatingPos;                // where a floating pivot's camera is (it follows with its elasticity)
    float orbitYaw, orbitPitch;         // around the target: the panning area's drags, the auto rotation

    // Accessor
    public CamPivot CrtCamPivot { get; private set; }
    public CamPivot.Category CrtCamGategory { get { return CrtCamPivot != null ? CrtCamPivot.Categ : CamPivot.Category.Undefined; } }
    public string CrtCamString { get { return CrtCamPivot != null ? CrtCamPivot.Flavo.ToString().Replace('_', ' ').ToUpper() : string.Empty; } }
    public bool IsCrtPivotPerson { get { return CrtCamPivot != null && CrtCamPivot.Flavo == CamPivot.Flavour.Person_Attached; } }
    public bool IsCrtPivotSpecial { get { return CrtCamGategory >= CamPivot.Category.Special; } }
    public bool AutoRotateAroundTarget { get; set; }
    public float ReducedDistFactor { get; set; } = 1f;      // the floating camera's follow rate (slow down)
    public float ReducedHeightFactor { get; set; } = 1f;    // the floating pivot's height

    // Setup
    void Awake()
    {
        Useful.UseFollowCams = this;
        mainCamera = GetComponent<Camera>();
        farRenderCam = GetComponentInChildren<FarRenderCam>();
    }

    // the main camera at the current pivot: a floating one levelled around its body (orbited by the drags), its
    // height reduced, followed with its elasticity (Params[1] of two, the part of the gap kept each 1/60 s) slowed
    // down by ReducedDistFactor; the others ride with the body. Turning to the tracked object at the track rate
    // (0: at once), then OnMainCamPosCalculated to the far render camera and MainCamMoved to the receivers.
    void LateUpdate()
    {
        if (CrtCamPivot != null)
        {
            Vector3 prevForward = transform.forward;
            Vector3 pos = CrtCamPivot.GetPositionWithDistHeight();
            Quaternion rot = CrtCamPivot.Rotation;
            if (CrtCamPivot.IsFloating)
            {
                if (AutoRotateAroundTarget)
                    orbitYaw += AutoRotateSpeed * Time.deltaTime;
                Transform body = crtViews.transform;
                Quaternion level = Quaternion.Euler(orbitPitch, body.eulerAngles.y + orbitYaw, 0f) * Quaternion.Inverse(body.rotation);
                Vector3 offset = level * (pos - body.position);
                offset.y *= ReducedHeightFactor;
                float elasticity = CrtCamPivot.Params.Length == 2 ? CrtCamPivot.PrmElasticity : 0f;
                floatingPos = Vector3.Lerp(floatingPos, body.position + offset, (1f - Mathf.Pow(elasticity, Time.deltaTime * 60f)) * ReducedDistFactor);
                pos = floatingPos;
                rot = level * rot;
            }
            transform.position = pos;
            transform.rotation = rot;
            if (trackOther != null)
            {
                Vector3 look = (trackOther.position - transform.position).normalized;
                transform.rotation = Quaternion.LookRotation(trackRate > 0 ? Vector3.Lerp(prevForward, look, trackRate * Time.deltaTime) : look);
            }
            mainCamera.fieldOfView = outsideFOV > 0f ? outsideFOV : CrtCamPivot.FieldOfView;
        }
        if (farRenderCam != null)
            farRenderCam.gameObject.SendMessage("OnMainCamPosCalculated", mainCamera);
        foreach (Useful.EventReceivers receiver in eventReceivers[(int)Event.MainCamMoved].ToArray())
            receiver.SendMessage(mainCamera, gameObject);
    }

    // the panning area's drags turn a floating view around its target (released: back)
    void OnPaning (AxSimpleDrag.DragData dragData)
    {
        if (CrtCamPivot == null || ! CrtCamPivot.IsFloating)
            return;
        if (dragData.Flag == AxSimpleDrag.DragFlag.Normal) {
            orbitYaw += dragData.DeltaX * 180f;
            orbitPitch = Mathf.Clamp(orbitPitch - dragData.DeltaY * 90f, -80f, 80f);
        } else if (dragData.Flag == AxSimpleDrag.DragFlag.EndedReset) {
            orbitYaw = orbitPitch = 0f;
        }
    }

    void FixedUpdate()
    {
        for (int crtIdx = 0; crtIdx < fixedUpdateCallbacks.Count; crtIdx++)
            fixedUpdateCallbacks[crtIdx]();
    }

    // Support
    public Useful.EventReceivers AddEventReceiver (Event evt, GameObject receiver, string funcName)
    {
        var evReceiver = new Useful.EventReceivers();
        evReceiver.SetObjectAndFunc(receiver, funcName);
        eventReceivers[(int)evt].Add(evReceiver);
        return evReceiver;
    }
    public void RemoveEventReceiver (Event evt, Useful.EventReceivers evReceiver)
    {
        eventReceivers[(int)evt].Remove(evReceiver);
    }
    public void AddFixedUpdateCallback (Action callback)
    {
        fixedUpdateCallbacks.Add(callback);
    }

    public void AddReposObject (Transform obj)
    {
        reposObjects.Add(obj);
        if (Useful.UseCrtMission == null)
            numSceneReposObjects = reposObjects.Count;
    }
    // the mission's ones (added while it was in progress) are destroyed; the scene's stay
    public void ClearAndDestroyReposObjects ()
    {
        for (int crtIdx = reposObjects.Count - 1; crtIdx >= numSceneReposObjects; crtIdx--) {
            if (reposObjects[crtIdx] != null)
                DestroyImmediate(reposObjects[crtIdx].gameObject);
        }
        reposObjects.RemoveRange(numSceneReposObjects, reposObjects.Count - numSceneReposObjects);
    }

    // the pivots of views (null: none), from the pivot of that flavour, else the first of that category, else the first;
    // another views' start with no tracked object
    public void ResetCamViews (CamViews views, CamPivot.Flavour flavour = CamPivot.Flavour.Invalid, CamPivot.Category categ = CamPivot.Category.Undefined)
    {
        if (crtViews != null)
            crtViews.UnloadCamViews(this);
        if (views != crtViews)
            trackOther = null;
        crtViews = views;
        CrtCamPivot = null;
        if (views != null)
            SelectCamPivot(flavour, false, categ);
    }
    public void SelectCamPivot (CamPivot.Flavour flavour, bool inMainMenu = false, CamPivot.Category categ = CamPivot.Category.Undefined)
    {
        CamPivot pivot = crtViews.FindCamPivotByFlavour(flavour);
        if (pivot == null && categ != CamPivot.Category.Undefined)
            pivot = Array.Find(crtViews.Pivots, p => p.Categ == categ);
        if (pivot == null)
            pivot = crtViews.Pivots[0];
        crtViews.PrepareSwitchToNewCamPivot(pivot, CrtCamPivot, this);
        CrtCamPivot = pivot;
        floatingPos = crtViews.transform.position + Quaternion.Euler(0f, crtViews.transform.eulerAngles.y, 0f) * Quaternion.Inverse(crtViews.transform.rotation) * (pivot.GetPositionWithDistHeight() - crtViews.transform.position);
        orbitYaw = orbitPitch = 0f;
    }
    // the views' next pivot (previous: the one before) after the current one, out of the special categories
    public CamPivot.Flavour SelectNextCamPivot (bool previous)
    {
        CamPivot[] pivots = crtViews.Pivots;
        int crtIdx = Array.IndexOf(pivots, CrtCamPivot);
        int step = previous ? pivots.Length - 1 : 1;
        do {
            crtIdx = (crtIdx + step) % pivots.Length;
        } while (pivots[crtIdx].Categ >= CamPivot.Category.Special);
        SelectCamPivot(pivots[crtIdx].Flavo);
        return pivots[crtIdx].Flavo;
    }
    public void SetTrackOther (Transform target, float rate = 0.0f, bool lookOnly = false)
    {
        trackOther = target;
        trackRate = rate;
    }
    // the factors go from where they are to these over the duration
    public IEnumerator SetReducedDistHeightFactor (float distFactor, float heightFactor, float duration)
    {
        float startDist = ReducedDistFactor, startHeight = ReducedHeightFactor;
        for (float time = 0f; time < duration; time += Time.deltaTime) {
            ReducedDistFactor = Mathf.Lerp(startDist, distFactor, time / duration);
            ReducedHeightFactor = Mathf.Lerp(startHeight, heightFactor, time / duration);
            yield return null;
        }
        ReducedDistFactor = distFactor;
        ReducedHeightFactor = heightFactor;
    }
    public void ResetOutsideFOVParam ()
    {
        outsideFOV = 0f;
    }
    public void SetCamerasFOV (float fov)
    {
        outsideFOV = fov;
    }
    public void SetClipPlanes (int mode)
    {
        mainCamera.nearClipPlane = ClipPlanes[mode].x;
        mainCamera.farClipPlane = ClipPlanes[mode].y;
    }
    public void EnableDisableNearCamera (bool enable)
    {
        NearCamera.enabled = enable;
    }
}
