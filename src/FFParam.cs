/*
 * A serializable parameter pairing an FFParamType with a string value; a location is kept by
 * encoding a position and Euler angles into that string.
 */
using UnityEngine;
using System;

[Serializable]
public class FFParam
{
    public FFParamType PType;
    public string PValue;

    public bool HasValue
    {
        // A null or empty value counts as unset.
        get { return !string.IsNullOrEmpty(PValue); }
    }

    public void StoreLocation(FFParamType type, Vector3 pos, Vector3 eulers)
    {
        PType = type;
        StoreLocation(pos, eulers);
    }

    /// <summary>
    /// Only PValue is overwritten here; PType keeps whatever it already held.
    /// </summary>
    public void StoreLocation(Vector3 pos, Vector3 eulers)
    {
        Mission.MsObj.EncodeLocation(out PValue, pos, eulers);
    }
}
