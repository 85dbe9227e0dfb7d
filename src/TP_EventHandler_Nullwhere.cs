/*
 * Town project handler whose only action is refreshing linked town projects when the project is
 * done.
 */
using UnityEngine;

public class TP_EventHandler_Nullwhere : TP_EventHandler
{
	public override void OnDone()
	{
		ManagerSingleton<WorldManager>.I().RefreshLinkedTownProjects();
	}
}
