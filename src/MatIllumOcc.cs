using System;
using UnityEngine;


// Materials of an object: livery, illumination and occlusion levels.
public class MatIllumOcc : MonoBehaviour
{
    public int LevelOcclusionOnChildren;    // level given to the transported items


    public void SetNewLiveryMaterial(string liveryName)
    {
        throw new NotImplementedException();
    }

    public void SetOccluded(int level, float time)
    {
        throw new NotImplementedException();
    }
}
