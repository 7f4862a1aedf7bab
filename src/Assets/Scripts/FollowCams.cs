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
    CamViews crtViews;
    Camera mainCamera;

    // Accessor
    public CamPivot CrtCamPivot { get; private set; }
    public CamPivot.Category CrtCamGategory { get { throw new NotImplementedException(); } }
    public string CrtCamString { get { throw new NotImplementedException(); } }
    public bool IsCrtPivotPerson { get { throw new NotImplementedException(); } }
    public bool IsCrtPivotSpecial { get { throw new NotImplementedException(); } }
    public bool AutoRotateAroundTarget { get; set; }
    public float ReducedDistFactor { get; set; }
    public float ReducedHeightFactor { get; set; }

    // Setup
    void Awake()
    {
        Useful.UseFollowCams = this;
        mainCamera = GetComponent<Camera>();
    }

    // the main camera at the current pivot
    void LateUpdate()
    {
        if (CrtCamPivot == null)
            return;
        transform.position = CrtCamPivot.GetPositionWithDistHeight();
        transform.rotation = CrtCamPivot.Rotation;
        mainCamera.fieldOfView = CrtCamPivot.FieldOfView;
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
    }
    public void ClearAndDestroyReposObjects ()
    {
        throw new NotImplementedException();
    }

    // the pivots of views (null: none), from the pivot of that flavour, else the first of that category, else the first
    public void ResetCamViews (CamViews views, CamPivot.Flavour flavour = CamPivot.Flavour.Invalid, CamPivot.Category categ = CamPivot.Category.Undefined)
    {
        if (crtViews != null)
            crtViews.UnloadCamViews(this);
        crtViews = views;
        CrtCamPivot = null;
        if (views == null)
            return;
        CamPivot pivot = views.FindCamPivotByFlavour(flavour);
        if (pivot == null && categ != CamPivot.Category.Undefined)
            pivot = Array.Find(views.Pivots, p => p.Categ == categ);
        if (pivot == null)
            pivot = views.Pivots[0];
        views.PrepareSwitchToNewCamPivot(pivot, null, this);
        CrtCamPivot = pivot;
    }
    public void SelectCamPivot (CamPivot.Flavour flavour, bool inMainMenu = false, CamPivot.Category categ = CamPivot.Category.Undefined)
    {
        throw new NotImplementedException();
    }
    public CamPivot.Flavour SelectNextCamPivot (bool previous)
    {
        throw new NotImplementedException();
    }
    public void SetTrackOther (Transform target, float rate = 0.0f, bool lookOnly = false)
    {
        throw new NotImplementedException();
    }
    // the distance and height factors brought to these over duration
    public IEnumerator SetReducedDistHeightFactor (float distFactor, float heightFactor, float duration)
    {
        float startDist = ReducedDistFactor, startHeight = ReducedHeightFactor;
        for (float t = 0f; t < duration; t += Time.deltaTime) {
            ReducedDistFactor = Mathf.Lerp(startDist, distFactor, t / duration);
            ReducedHeightFactor = Mathf.Lerp(startHeight, heightFactor, t / duration);
            yield return null;
        }
        ReducedDistFactor = distFactor;
        ReducedHeightFactor = heightFactor;
    }
    public void ResetOutsideFOVParam ()
    {
        throw new NotImplementedException();
    }
    public void SetCamerasFOV (float fov)
    {
        throw new NotImplementedException();
    }
    public void SetClipPlanes (int mode)
    {
        throw new NotImplementedException();
    }
    public void EnableDisableNearCamera (bool enable)
    {
        NearCamera.enabled = enable;
    }
}
