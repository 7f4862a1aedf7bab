// Follow training mission (Mission.TypeGameplay.Follow).
public class ModFollowTraining : ModMission
{
}
