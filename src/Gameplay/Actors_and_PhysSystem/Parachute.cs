/*
 * Slows and steers a falling body. Deploy starts the opening, then each UpdateState call grows the
 * canopy over OpenTime and pulls the fall toward DescentSpeed and the horizontal velocity toward
 * the glide target, both in proportion to how open it is. When a short ray below hits the ground
 * or a vehicle, it packs again and Update shrinks the canopy over one second. The caller must call
 * UpdateState each step and handle its true result.
 */
using UnityEngine;
using System;

// Parachute of a person or of a cargo item: deployed, it opens over OpenTime, then brakes the fall of the body
// it hangs on to DescentSpeed, the person steering it (move, strafe: glide; turn: yaw); landed, it deflates.
public class Parachute : MonoBehaviour
{
    public enum ParachuteState
    {
        Packed,
        Opening,
        Deployed
    }

    public GameObject Canopy;
    public float OpenTime = 1.5f;
    public float DescentSpeed = 5;      // m/s, open
    public float GlideSpeed = 6;        // m/s, full move or strafe
    public float TurnSpeed = 60;        // degrees/s, full turn
    public float LandHeight = 0.3f;     // above what's below, landed

    /// <summary>
    /// Stays 1 once deployed; it also scales the braking.
    /// </summary>
    float openFactor;   // 0..1 while opening
    float deflateTime;

    public ParachuteState CrtState { get; private set; }

    void Awake()
    {
        if (Canopy != null)
            Canopy.SetActive(false);
    }

    public void Deploy()
    {
        // Already opening or deployed: deploying again restarts nothing.
        if (CrtState != ParachuteState.Packed)
            return;
        CrtState = ParachuteState.Opening;
        openFactor = 0;
        deflateTime = 0;
        if (Canopy != null)
        {
            Canopy.SetActive(true);
            Canopy.transform.localScale = Vector3.one * 0.1f;
        }
    }

    // true when landed
    public bool UpdateState(float dt, float move, float strafe, float turn)
    {
        if (CrtState == ParachuteState.Packed)
            return false;
        if (CrtState == ParachuteState.Opening)
        {
            // E.g. OpenTime 1.5 and dt 0.02 add about 0.0133 per call, so it is full after 75
            // calls.
            openFactor = Mathf.Min(1, openFactor + dt / OpenTime);
            if (openFactor >= 1)
                CrtState = ParachuteState.Deployed;
            if (Canopy != null)
                Canopy.transform.localScale = Vector3.one * Mathf.Max(0.1f, openFactor);
        }

        Rigidbody rb = GetComponent<Rigidbody>();
        Vector3 up = Vector3.up;
        Vector3 velo = rb.velocity;
        float vSpeed = Vector3.Dot(velo, up);
        Vector3 hVelo = velo - up * vSpeed;
        // Forward flattened onto the horizontal plane; a body pointing straight up or down gives a
        // zero vector.
        Vector3 forward = (transform.forward - up * Vector3.Dot(transform.forward, up)).normalized;
        Vector3 right = Vector3.Cross(up, forward);
        Vector3 tgtHVelo = (forward * move + right * strafe) * GlideSpeed;
        // Blend weight per call: fully open with dt 0.02, the horizontal velocity moves 4% toward
        // the target; Clamp01 caps it at 1 for long steps.
        float brake = openFactor * Mathf.Clamp01(2 * dt);
        // Only a fall faster than DescentSpeed is slowed, by up to 30 m/s² when fully open; rising
        // and slower falls keep their speed.
        if (vSpeed < -DescentSpeed)
            vSpeed = Mathf.MoveTowards(vSpeed, -DescentSpeed, openFactor * 30 * dt);
        rb.velocity = Vector3.Lerp(hVelo, tgtHVelo, brake) + up * vSpeed;
        rb.angularVelocity = Vector3.Lerp(rb.angularVelocity, Vector3.zero, brake * 4);
        if (turn != 0)
            transform.Rotate(up, turn * TurnSpeed * dt, Space.World);
        else if (move == 0 && strafe == 0)  // hanging: the body straightens up
            transform.rotation = Quaternion.LookRotation(forward, Vector3.Lerp(transform.up, up, brake));

        RaycastHit hit;
        // Starts 0.5 above the pivot so ground already touching it is still hit, and reaches
        // LandHeight below the pivot.
        if (Physics.Raycast(transform.position + up * 0.5f, -up, out hit, 0.5f + LandHeight, Useful.MaskEnviro |
                            (1 << Useful.VehiclesLayer) | (1 << Useful.AircraftLayer) | (1 << Useful.ProxyCollidersLayer)))
        {
            DeflateCleanup(false);
            return true;
        }
        return false;
    }

    public void DeflateCleanup(bool immediate)
    {
        CrtState = ParachuteState.Packed;
        openFactor = 0;
        if (Canopy == null)
            return;
        // Otherwise Update shrinks the canopy from full scale over one second, then hides it.
        if (immediate)
            Canopy.SetActive(false);
        else if (Canopy.activeSelf)
            deflateTime = 1;
    }

    void Update()
    {
        if (deflateTime <= 0)
            return;
        deflateTime -= Time.deltaTime;
        Canopy.transform.localScale = Vector3.one * Mathf.Max(0.1f, deflateTime);
        if (deflateTime <= 0)
            Canopy.SetActive(false);
    }
}
