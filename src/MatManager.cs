using System.Collections.Generic;
using UnityEngine;


// Materials created during a mission (Useful.UseMatManager): the occluded copies, shared by the objects at that level.
public class MatManager : MonoBehaviour
{
    private readonly Dictionary<KeyValuePair<Material, int>, Material> created = new Dictionary<KeyValuePair<Material, int>, Material>();


    void Awake()
    {
        Useful.UseMatManager = this;
    }

    // the source itself at level 0, else its copy darkened to illum (0..1)
    public Material GetOccludedMaterial(Material source, int level, float illum)
    {
        if (level == 0)
            return source;
        var key = new KeyValuePair<Material, int>(source, level);
        Material mat;
        if (!created.TryGetValue(key, out mat))
        {
            mat = new Material(source);
            mat.name = source.name + "_Occluded" + level;
            mat.color = Color.Lerp(Color.black, source.color, illum);
            created.Add(key, mat);
        }
        return mat;
    }

    public void Clear()
    {
        foreach (Material mat in created.Values)
            Destroy(mat);
        created.Clear();
    }
}
