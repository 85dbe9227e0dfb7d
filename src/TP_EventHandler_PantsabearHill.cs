/*
 * Town project handler: while the project is available, it spawns a tower interactable when
 * newBadgetown_whitebox loads, and it opens an initiation panel in place of the ingredient UI.
 * Once the project is active it sends a one-time mail with tinstle. On activation it begins the
 * pantsabearRelic project, and when done it refreshes linked town projects.
 */
using UnityEngine;

public class TP_EventHandler_PantsabearHill : TP_EventHandler
{
	private const string MAIL_EVNT = "pantsabearhill_active_mail";
	public override void SceneLoaded(SceneTag scene)
	{
		if (state.status == TownProjects.TownProjectStatus.available && scene == SceneTag.newBadgetown_whitebox)
		{
			Object.Instantiate<GameObject>(UnlockLibrary.Get().pantsabearHillTowerTSInteract);
		}

		// The custom event is logged before the mail is sent, so later scene loads find it and
		// never send the mail again.
		if(state.IsActive() && !ManagerSingleton<QuestManager>.I().CustomEventOccured(MAIL_EVNT))
		{
			ManagerSingleton<QuestManager>.I().LogCustomQuestEvent(MAIL_EVNT);
			UnlockLibrary.Get().pantsabearAvailableMail.Send(NPCName.tinstle);
		}
	}

	public override void OpenedIngredientUI(DepositTest dp)
	{
		// Hidden and done open nothing, and available opens the initiation panel; only other
		// statuses fall through to the base ingredient UI.
		switch (Status())
		{
			case TownProjects.TownProjectStatus.hidden:
				return;
			case TownProjects.TownProjectStatus.available:
				ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTaskInitiate>().Init(state.id, dp.transform);
				return;
			case TownProjects.TownProjectStatus.done:
				return;
		}
		base.OpenedIngredientUI(dp);
	}

	public override void OnBecomeActive()
	{
		base.OnBecomeActive();
		TownProjectState.Get(TownProjects.TownProjectTag.pantsabearRelic, true).Begin();
	}

	public override void OnDone()
	{
		ManagerSingleton<WorldManager>.I().RefreshLinkedTownProjects();
	}
}
