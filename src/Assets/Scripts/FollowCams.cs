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

    // Accessor
    public CamPivot CrtCamPivot { get; private set; }
    public CamPivot.Category CrtCamGategory { get { return CrtCamPivot != null ? CrtCamPivot.Categ : CamPivot.Category.Undefined; } }
    public string CrtCamString { get { return CrtCamPivot != null ? CrtCamPivot.Flavo.ToString().Replace('_', ' ').ToUpper() : string.Empty; } }
    public bool IsCrtPivotPerson { get { return CrtCamPivot != null && CrtCamPivot.Flavo == CamPivot.Flavour.Person_Attached; } }
    public bool IsCrtPivotSpecial { get { return CrtCamGategory >= CamPivot.Category.Special; } }
    public bool AutoRotateAroundTarget { get; set; }
    public float ReducedDistFactor { get; set; }
    public float ReducedHeightFactor { get; set; }

    // Setup
    void Awake()
    {
        Useful.UseFollowCams = this;
        mainCamera = GetComponent<Camera>();
    }

    // the main camera at the current pivot (turning to the tracked object at the track rate, 0: at once), then MainCamMoved
    void LateUpdate()
    {
        if (CrtCamPivot != null)
        {
            Vector3 prevForward = transform.forward;
            transform.position = CrtCamPivot.GetPositionWithDistHeight();
            transform.rotation = CrtCamPivot.Rotation;
            if (trackOther != null)
            {
                Vector3 look = (trackOther.position - transform.position).normalized;
                transform.rotation = Quaternion.LookRotation(trackRate > 0 ? Vector3.Lerp(prevForward, look, trackRate * Time.deltaTime) : look);
            }
            mainCamera.fieldOfView = outsideFOV > 0f ? outsideFOV : CrtCamPivot.FieldOfView;
        }
        foreach (Useful.EventReceivers receiver in eventReceivers[(int)Event.MainCamMoved].ToArray())
            receiver.SendMessage(mainCamera, gameObject);
        Useful.UseSFXManager.RefreshInsideAttenuation();     // the attenuation the receivers asked for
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

    // the pivots of views (null: none), from the pivot of that flavour, else the first of that category, else the first
    public void ResetCamViews (CamViews views, CamPivot.Flavour flavour = CamPivot.Flavour.Invalid, CamPivot.Category categ = CamPivot.Category.Undefined)
    {
        if (crtViews != null)
            crtViews.UnloadCamViews(this);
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
    public IEnumerator SetReducedDistHeightFactor (float distFactor, float heightFactor, float duration)
    {
        throw new NotImplementedException();
    }
    public void ResetOutsideFOVParam ()
    {
        outsideFOV = 0f;
    }
    public void SetCamerasFOV (float fov)
    {
        outsideFOV = fov;
    }
    // mode 0: seated inside (near plane close), 1: normal
    public void SetClipPlanes (int mode)
    {
        mainCamera.nearClipPlane = mode == 0 ? 0.05f : 0.3f;
    }
    public void EnableDisableNearCamera (bool enable)
    {
        NearCamera.enabled = enable;
    }
}
