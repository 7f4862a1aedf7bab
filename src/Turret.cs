using UnityEngine;

/// <summary>
/// A gun turret turning to its target (several per object).
/// </summary>
public class Turret : MonoBehaviour
{
    public Transform CrtTarget { get; set; }
}
