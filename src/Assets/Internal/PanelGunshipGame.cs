/*
 * Extends mission linking so every controllable's warning receivers also feed the warnings
 * display.
 */
using UnityEngine;

public class PanelGunshipGame : PanelGame
{
	protected override void InitiateModesOnLinkToMission()
	{
		base.InitiateModesOnLinkToMission();

		foreach (Controllable controllable in mission.Controllables)
			WarnDisplay.LinkToWarningsSource(controllable.WarningEventReceivers, false);
	}
}
