/*
 * Town project handler: while the project is available, loading the newBadgetown_whitebox scene
 * spawns an interactable. On activation it plays a start cutscene and passes false to MarkAsSeen,
 * and when done it refreshes linked town projects.
 */
using UnityEngine;

public class TP_EventHandler_Dirigible : TP_EventHandler
{
	public override void SceneLoaded(SceneTag scene)
	{
		if (state.status == TownProjects.TownProjectStatus.available && scene == SceneTag.newBadgetown_whitebox)
		{
			Object.Instantiate<GameObject>(UnlockLibrary.Get().dirigibleTownInteract);
		}
	}



	public override void OnBecomeActive()
	{
		base.OnBecomeActive();
		NewCutsceneSystem.StaticGO(EventChain_Dirigible.ET().Cutscene("dirigible_tp_start"));
		state.MarkAsSeen(false);
	}

	public override void OnDone()
	{
		ManagerSingleton<WorldManager>.I().RefreshLinkedTownProjects();
	}
}
