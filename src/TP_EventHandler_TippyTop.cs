/*
 * Town project handler: on activation it passes false to MarkAsSeen and launches the TippyTop
 * intro cutscene, and when done it refreshes linked town projects.
 */
using UnityEngine;

public class TP_EventHandler_TippyTop : TP_EventHandler
{
	public override void OnBecomeActive()
	{
		base.OnBecomeActive();
		state.MarkAsSeen(false);
		EventChain_TippyTop.instance.LaunchIntroCutscene();
	}

	public override void OnDone()
	{
		ManagerSingleton<WorldManager>.I().RefreshLinkedTownProjects();
	}
}
