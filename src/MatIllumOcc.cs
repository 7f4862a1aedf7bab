using System;
using UnityEngine;


// Materials of an object: livery, illumination and occlusion levels.
public class MatIllumOcc : MonoBehaviour
{
    public Renderer[] Renderers;            // sharing the object's material
    public Material[] Liveries;             // by name (VehiclePrepPrms.Liveries)
    public float[] IllumLevels = { 1f, 0.5f, 0.25f };    // brightness at each level of occlusion (0: none)
    public int LevelOcclusionOnChildren;    // level given to the transported items

    private Material baseMaterial;          // the livery (at first, the renderers' material)
    private int toLevel = -1;
    private float toLevelTime;


    public int LevelOccluded { get; private set; }


    void Update()
    {
        if (toLevel >= 0 && (toLevelTime -= Time.deltaTime) <= 0f)
        {
            LevelOccluded = toLevel;
            toLevel = -1;
            RefreshMaterial();
        }
    }

    public void SetNewLiveryMaterial(string liveryName)
    {
        baseMaterial = Array.Find(Liveries, m => m.name == liveryName);
        RefreshMaterial();
    }

    // time: after it (negative: at once)
    public void SetOccluded(int level, float time)
    {
        toLevel = level;
        toLevelTime = time;
        if (time < 0f)
            Update();
    }

    void RefreshMaterial()
    {
        if (baseMaterial == null)
            baseMaterial = Renderers[0].sharedMaterial;
        Material mat = Useful.UseMatManager.GetOccludedMaterial(baseMaterial, LevelOccluded, IllumLevels[LevelOccluded]);
        foreach (Renderer r in Renderers)
            r.sharedMaterial = mat;
    }
}
