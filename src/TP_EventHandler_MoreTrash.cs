/*
 * Town project handler: when its status becomes available, it grows the mystery can groups tagged
 * townProjectPiles in newBadgetown_whitebox. On refresh it finishes the project once the
 * associated quest exists and all of its subquests are done.
 */
using UnityEngine;

public class TP_EventHandler_MoreTrash : TP_EventHandler
{
	public override void StatusChanged(TownProjects.TownProjectStatus newStatus)
	{
		Debug.Log("more trash status changed");
		if(newStatus == TownProjects.TownProjectStatus.available)
		{
			Debug.Log("am trying to spawn that big pile");
			RegionLog.Get(SceneTag.newBadgetown_whitebox).MysteryCanGroups_GrowTime_Custom(SceneTag.newBadgetown_whitebox, "townProjectPiles", -1);
		}
	}
	public override void Refresh()
	{
		QuestStatus associatedQuest = state.GetAssociatedQuest();
		if (associatedQuest != null && associatedQuest.AllSubQuestsDone())
		{
			state.BeDone();
		}
	}
}
