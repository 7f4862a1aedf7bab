using UnityEngine;

// Emergency landing mission (Mission.TypeGameplay.EmergencyLanding).
// Param01Mission: the landing's distance, rolled on the ground since the last touchdown (its value when the landing
// checkpoint is collected judges the reward).
public class ModEmergencyLanding : ModMission
{
    private Vector3 touchdown;
    private bool wasGrounded;


    public override void PrepareBeforeMission(Mission mission, Mission.MsObj missionObject)
    {
        base.PrepareBeforeMission(mission, missionObject);
        manager.Param01Mission = float.MaxValue;    // no landing yet
    }

    void Update()
    {
        AircraftPhysics aircraft = (mission.CrtControllable != null) ? mission.CrtControllable.PhysSystem as AircraftPhysics : null;
        if (aircraft == null || manager.IsMissionOver)
            return;

        bool grounded = aircraft.IsGrounded;
        if (grounded && !wasGrounded)
            touchdown = aircraft.Position;
        if (grounded)
            manager.Param01Mission = Vector3.Distance(touchdown, aircraft.Position);
        wasGrounded = grounded;
    }
}
