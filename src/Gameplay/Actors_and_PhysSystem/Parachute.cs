using UnityEngine;

// Parachute of a person or of a cargo item: once deployed it brakes the carrier's body (its first Rigidbody up the
// hierarchy) to a slow descent, glides it ahead with the move input, sideways with the strafe and turns it with the turn.
public class Parachute : MonoBehaviour
{
    public enum ParachuteState
    {
        Packed,
        Opening,
        Deployed
    }

    public GameObject Canopy;           // shown while not packed
    public float OpeningTime = 1.5f;
    public float DescentSpeed = 5f;     // m/s
    public float GlideSpeed = 8f;       // m/s at full move input
    public float TurnSpeed = 60f;       // degrees per second at full turn input

    public ParachuteState CrtState { get; private set; }

    Rigidbody body;
    float openTimer;

    public void Deploy()
    {
        body = GetComponentInParent<Rigidbody>();
        CrtState = ParachuteState.Opening;
        openTimer = OpeningTime;
        Canopy.SetActive(true);
    }

    // true when landed (or packed)
    public bool UpdateState(float dt, float move, float strafe, float turn)
    {
        if (CrtState == ParachuteState.Packed || body == null)
            return true;
        float ratio = 1f;
        if (CrtState == ParachuteState.Opening)
        {
            openTimer -= dt;
            ratio = 1f - Mathf.Clamp01(openTimer / OpeningTime);
            if (openTimer <= 0f)
                CrtState = ParachuteState.Deployed;
        }
        Transform trans = body.transform;
        Vector3 tgtVelo = (trans.forward * Mathf.Max(0f, move) + trans.right * strafe * 0.5f) * GlideSpeed - Vector3.up * DescentSpeed;
        body.AddForce((tgtVelo - body.velocity) * Mathf.Clamp01(ratio * 20f * dt), ForceMode.VelocityChange);
        body.angularVelocity = Vector3.zero;
        if (turn != 0f)
            body.MoveRotation(Quaternion.Euler(0f, trans.eulerAngles.y + turn * TurnSpeed * dt, 0f));

        int groundMask = Useful.MaskEnviro | 1 << Useful.AircraftLayer | 1 << Useful.VehiclesLayer | 1 << Useful.ProxyCollidersLayer;
        if (body.velocity.y <= 0f && Physics.Raycast(trans.position + Vector3.up * 0.1f, Vector3.down, 0.5f, groundMask, QueryTriggerInteraction.Ignore))
        {
            DeflateCleanup(false);
            return true;
        }
        return false;
    }

    public void DeflateCleanup(bool immediate)
    {
        CrtState = ParachuteState.Packed;
        Canopy.SetActive(false);
    }
}
