using UnityEngine;

/// <summary>
/// A gun turret turning to its target (several per object): its Head turns at TurnRate towards CrtTarget.
/// </summary>
public class Turret : MonoBehaviour
{
    public Transform Head;
    public float TurnRate = 60f;        // degrees per second

    public Transform CrtTarget { get; set; }

    void Update()
    {
        // RotateTowards caps each frame's turn at TurnRate * deltaTime degrees: 60 at 0.02 s gives
        // 1.2°.
        if (CrtTarget != null)
            Head.rotation = Quaternion.RotateTowards(Head.rotation, Quaternion.LookRotation(CrtTarget.position - Head.position), TurnRate * Time.deltaTime);
    }
}
