using UnityEngine;

/// <summary>
/// Gunship fire control: a sub-mode of the game panel.
/// </summary>
public class GunshipFireCtrl : MonoBehaviour
{
}
