// Emergency landing mission (Mission.TypeGameplay.EmergencyLanding).
public class ModEmergencyLanding : ModMission
{
}
