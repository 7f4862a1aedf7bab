/*
 * Holds a vehicle's camera pivots and switches its near-render layers, cockpit and interior
 * visibility and HUDs as the follow cameras move between pivots. PrepareSwitchToNewCamPivot
 * compares the previous and next pivot and changes only what their category or nearness transition
 * needs. UnloadCamViews returns everything to the outside, non-near state. The isUnloaded flag
 * links the two: at start and after an unload, the next switch treats the previous pivot as
 * Undefined and not near, so the full setup is applied. ChangeHUDs tells the caller whether the
 * near camera should be on.
 */
using UnityEngine;
using System;

/*\
 * CamViews
\*/

public class CamViews : MonoBehaviour {

	[Space(4)]
    public CamPivot[] Pivots;
	[Space(4)]
    public Cockpit Cockpit;
    public Interior Interior;
	[Space(4)]
    public GameObject[] NearSetObjects;
	[Space(4)]
    public PhysSystem PhysSystem;
    public GameObject ShadowProxy;
   
    // Internal
    public int IdxLastNearUseChildren = -1;
    bool isUnloaded;

    // Setup    (wannabe Awake)
	void Awake()
	{
        isUnloaded = true;
	}

    // Support
    public CamPivot FindCamPivotByFlavour (CamPivot.Flavour flavour)
    {
        // Returns the first pivot with that flavour, or null.
        return Array.Find(Pivots, pivot => pivot.Flavo == flavour);
    }
    public int FindCamPivotIdxInCateg (CamPivot.Flavour flavour, CamPivot.Category categ)
    {
        int rvIdx = -1;
        // Example: categories [Attached, Floating, Attached] and the third pivot's flavour make
        // rvIdx go 0, 0, 1, and 1 is returned, its place among the Attached pivots.
        for (int crtIdx = 0; crtIdx < Pivots.Length; crtIdx++) {
            var pivot = Pivots[crtIdx];
            if (pivot.Categ == categ)
                rvIdx++;
            if (pivot.Flavo == flavour)
                return rvIdx;
        }
        return -1;
    }
    public int GetNumPivotsFromCateg (CamPivot.Category categ)
    {
        int rv = 0;
        for (int crtIdx = Pivots.Length - 1; crtIdx >= 0; crtIdx--) {
            if (Pivots[crtIdx].Categ == categ)
                rv++;
        }
        return rv;
    }

    public void UnloadCamViews (FollowCams cams)
    {
        // Passing null hides the cockpit HUD and shows every UI HUD; the returned false turns the
        // near camera off.
        cams.EnableDisableNearCamera(ChangeHUDs(null, cams.HUDItemsUI));
        ChangeNearObjects(false);
        if (Cockpit)
            Cockpit.PrepareForInsideView(false);
        if (Interior)
            Interior.ChangeInnerObjectsVisibility(false, 1);
        isUnloaded = true;
    }
    public void PrepareSwitchToNewCamPivot (CamPivot nextPivot, CamPivot prevPivot, FollowCams cams)
    {
        bool prevIsNear = false, nextIsNear = nextPivot.IsNear;
        CamPivot.Category prevCategory = CamPivot.Category.Undefined, nextCategory = nextPivot.Categ;
        // Cur
        if (! isUnloaded) {
            if (prevPivot != null) {
                prevCategory = prevPivot.Categ;
                prevIsNear = prevPivot.IsNear;
            }
        } else {
            isUnloaded = false;
        }
        // Prep
        cams.EnableDisableNearCamera(ChangeHUDs(nextPivot, cams.HUDItemsUI));
        // Same category and same nearness need no layer or interior change.
        if (nextCategory == prevCategory && nextIsNear == prevIsNear)
            return;
        if (nextIsNear) {
            if (! prevIsNear)
                ChangeNearObjects(true);
        } else if (prevIsNear) {
            ChangeNearObjects(false);
        }
        // Entering Interior turns the cockpit view and inner objects on, leaving it turns them
        // off, and moves between two other categories touch neither.
        if (nextCategory == CamPivot.Category.Interior) {
            if (Cockpit)
                Cockpit.PrepareForInsideView(true);
            if (Interior)
                Interior.ChangeInnerObjectsVisibility(true, 1);
        } else if (prevCategory == CamPivot.Category.Interior) {
            if (Cockpit)
                Cockpit.PrepareForInsideView(false);
            if (Interior)
                Interior.ChangeInnerObjectsVisibility(false, 1);
        }
    }
    public void ChangeNearObjects (bool setToNear, bool onlyInterior = false)
    {
        int originalLayer, destinationLayer;
        // Moves objects between the default layer 0 and the near render layer; objects on any
        // other layer are left alone.
        if (setToNear) {
            originalLayer = 0;
            destinationLayer = Useful.NearRenderLayer;
        } else {
            originalLayer = Useful.NearRenderLayer;
            destinationLayer = 0;
        }
        // onlyInterior switches to the Interior's own list and children index, so it needs an
        // Interior assigned.
        GameObject[] nearObjs = onlyInterior ? Interior.InnerObjects : NearSetObjects;
        int idxLastChildren = onlyInterior ? Interior.IdxLastInnerUseChildren : IdxLastNearUseChildren;
        for (int crtIdx = nearObjs.Length - 1; crtIdx >= 0; crtIdx--) {
            var nearObj = nearObjs[crtIdx];
            if (nearObj.layer == originalLayer) {
                nearObj.layer = destinationLayer;
                if (crtIdx <= idxLastChildren) {
                    // apply to children too
                    var objChildrenInNear = nearObj.GetComponentsInChildren<Renderer>(true);
                     foreach (Renderer render in objChildrenInNear) {
                        if (render.gameObject.layer == originalLayer)
                            render.gameObject.layer = destinationLayer;
                    }
                }
            }
        }
        // The shadow proxy is active only while the near objects sit on the near layer.
        if (! onlyInterior && ShadowProxy != null)
            ShadowProxy.SetActive(setToNear);
    }
    bool ChangeHUDs (CamPivot nextPivot, GameObject[] uiHUDs)
    {
        bool cockpitHUD = false;
        if (Cockpit != null) {
            if (nextPivot != null) {
                if (nextPivot.Categ == CamPivot.Category.Interior) {
                    // HUD in cockpit views
                    if (nextPivot.Flavo == CamPivot.Flavour.Cockpit_Captain || nextPivot.Flavo == CamPivot.Flavour.Cockpit_Close_Captain) {
                        Cockpit.SwitchHUDAndScreens(Cockpit.HUDPivot.Captain);
                    } else if (nextPivot.Flavo == CamPivot.Flavour.Cockpit_Copilot || nextPivot.Flavo == CamPivot.Flavour.Cockpit_Close_Copilot) { 
                        Cockpit.SwitchHUDAndScreens(Cockpit.HUDPivot.Copilot);
                    } else {
                        Cockpit.SwitchHUDAndScreens(Cockpit.HUDPivot.OtherInterior);
                    }
                    cockpitHUD = true;
                } else if (nextPivot.Flavo == CamPivot.Flavour.Front_HUD) {
                    Cockpit.SwitchHUDAndScreens(Cockpit.HUDPivot.Outside);
                    cockpitHUD = true;
                } else {
                    Cockpit.SwitchHUDAndScreens(Cockpit.HUDPivot.None);
                }
            } else {
                Cockpit.SwitchHUDAndScreens(Cockpit.HUDPivot.None);
            }
        }
        for (int crtIdx = uiHUDs.Length - 1; crtIdx >= 0; crtIdx--) {
            uiHUDs[crtIdx].SetActive(nextPivot == null || nextPivot.CanShowHUD(crtIdx));
        }
        // True when a cockpit HUD is shown or the next pivot is near; false for a null pivot.
        return cockpitHUD || nextPivot != null && nextPivot.IsNear;
    }
}
