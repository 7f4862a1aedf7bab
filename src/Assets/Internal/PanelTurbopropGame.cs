using UnityEngine;

public class PanelTurbopropGame : PanelGame
{
	protected override void InitiateModesOnLinkToMission()
	{
		base.InitiateModesOnLinkToMission();

		// Runs after the base setup; every mission controllable's warnings reach WarnDisplay.
		foreach (Controllable controllable in mission.Controllables)
			WarnDisplay.LinkToWarningsSource(controllable.WarningEventReceivers, false);
	}
}
