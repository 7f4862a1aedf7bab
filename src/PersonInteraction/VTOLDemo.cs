using UnityEngine;

/// <summary>
/// VTOL model whose wings angle, blades length and blades pitch are set by a person's interaction (each 0..1).
/// </summary>
public class VTOLDemo : MonoBehaviour
{
    public Transform[] Wings;           // turn about their X axis, 0..WingsMaxAngle
    public float WingsMaxAngle = 90f;
    public Transform[] Blades;          // scaled along their Z axis (BladesMinLength..1) and pitched about it
    public float BladesMinLength = 0.5f;
    public float BladesMaxPitch = 30f;

    float wingsAng, bladesExt = 1f, bladesAng;

    public float CrtWingsAngRelative
    {
        get { return wingsAng; }
        set
        {
            wingsAng = Mathf.Clamp01(value);
            foreach (Transform wing in Wings)
                wing.localRotation = Quaternion.Euler(-wingsAng * WingsMaxAngle, 0f, 0f);
        }
    }

    public float CrtBladesExtRelative
    {
        get { return bladesExt; }
        set
        {
            bladesExt = Mathf.Clamp01(value);
            foreach (Transform blade in Blades)
                blade.localScale = new Vector3(1f, 1f, Mathf.Lerp(BladesMinLength, 1f, bladesExt));
        }
    }

    public float CrtBladesAngRelative
    {
        get { return bladesAng; }
        set
        {
            bladesAng = Mathf.Clamp01(value);
            foreach (Transform blade in Blades)
                blade.localRotation = Quaternion.Euler(0f, 0f, bladesAng * BladesMaxPitch);
        }
    }
}
