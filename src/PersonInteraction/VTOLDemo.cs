using UnityEngine;

/// <summary>
/// VTOL model whose wings angle, blades length and blades pitch are set by a person's interaction.
/// </summary>
public class VTOLDemo : MonoBehaviour
{
    public float CrtWingsAngRelative { get; set; }      // 0..1

    public float CrtBladesExtRelative { get; set; }     // 0..1

    public float CrtBladesAngRelative { get; set; }     // 0..1
}
