using UnityEngine;

/// <summary>
/// Gunship fire control: a sub-mode of the game panel. Its aim mode (a Gunship view) aims the gunship's turrets (they
/// follow the aim point); from its start until it is switched off (Undefined), the aircraft's AI flies an orbit around
/// the point below it where it started.
/// </summary>
public class GunshipFireCtrl : AimController
{
    public int OrbitPathId = 8900;          // a transit path (PathsManager.TransitPathsBaseId)
    public float OrbitRadius = 1500f;       // m
    public float OrbitSpeedKmh = 300f;
    public float OrbitThrottle = 0.55f;     // the AI's on the orbit (slower: its turns tight enough)

    private float aiCruiseThrottle;

    public override void SetCurrentAimMode(CamPivot.Category modeCategory, MarkersDisplay markersDisplay)
    {
        base.SetCurrentAimMode(modeCategory, markersDisplay);
        AircraftAIInput ai = GetComponent<AircraftAIInput>();
        // The old orbit path is removed on every call, including when switching off, so a new
        // start never reuses it.
        Useful.UsePathsManager.DestroyAndRemovePath(null, OrbitPathId);
        if (crtMode != null)
        {
            // For a forward of (0,0,1), the start is at center + (-1500,0,0), heading along
            // (0,0,-1).
            Vector3 center = transform.position, fwd = GetComponent<AircraftPhysics>().FlatForward;     // from OrbitRadius on the left (the gun's side), along its tangent: anticlockwise
            Useful.UsePathsManager.GenerateOrbitPathEx(OrbitPathId, center + new Vector3(-fwd.z, 0f, fwd.x) * OrbitRadius, -fwd, center, OrbitRadius, OrbitRadius, 0f, OrbitSpeedKmh);
            ai.Active = true;
            // This must run before AimTurrets, so the turrets get the aim point on the ground.
            RepositionAimPoint();       // on the ground before the aircraft moves on
            AimTurrets(AimPoint.transform);
            // The throttle is saved here so that FinishCurrentAimMode can restore it once the
            // orbit ends.
            aiCruiseThrottle = ai.CruiseThrottle;
            ai.CruiseThrottle = OrbitThrottle;
        }
        // When there is no mode, the AI is given -1 in place of the orbit path that was just
        // removed.
        ai.FlyPath(crtMode != null ? OrbitPathId : -1);
    }

    protected override void FinishCurrentAimMode()
    {
        // The throttle is restored only when a mode ran, because only then was it saved.
        if (crtMode != null)
            GetComponent<AircraftAIInput>().CruiseThrottle = aiCruiseThrottle;     // the AI's own, as before the orbit
        base.FinishCurrentAimMode();
        AimTurrets(null);
    }

    void AimTurrets(Transform target)
    {
        foreach (Turret turret in gameObject.GetComponents<Turret>())
            turret.CrtTarget = target;
    }
}
