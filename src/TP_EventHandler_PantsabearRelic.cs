/*
 * Town project handler for the relic kit. It spawns a deposit box whenever newBadgetown_whitebox
 * loads while the project is active. On first activation it plays a cutscene and spawns the box
 * with a poof after that cutscene's fade. Finishing plays a done cutscene and sets the
 * PantsabearHill event chain to its arrive state, and a custom quest event records whether the
 * relic was obtained.
 */
using UnityEngine;

public class TP_EventHandler_PantsabearRelic : TP_EventHandler
{
	/// <summary>
	/// Most recently spawned deposit box; each spawn overwrites it.
	/// </summary>
	private GameObject depositGO;

	private const string OBTAIN_RELIC = "pantsabearhill_obtainRelic";

	private void SpawnDepositBox(bool firstTime = false)
	{
		depositGO = UnityEngine.Object.Instantiate<GameObject>(UnlockLibrary.Get().pantsabearHillRelicKit);
		// PoofInit runs before Init, and only for the first spawn after activation.
		if(firstTime) { depositGO.GetComponent<DepositTest>().PoofInit();  }
		depositGO.GetComponent<DepositTest>().Init(state);
	}

	private void SpawnFirstTime()
	{
		SpawnDepositBox(true);
	}

	public override void SceneLoaded(SceneTag scene)
	{
		if (state.IsActive() && scene == SceneTag.newBadgetown_whitebox)
		{
			SpawnDepositBox(false);
		}
	}

	public override void OnDone()
	{
		NewCutsceneSystem.StaticGO(UnlockLibrary.Get().cs_pantsabearRelicDone);
		EventChain_PantsabearHill.instance.SetES(EventChain_PantsabearHill.EventState.arrive);
	}

	public override void OnBecomeActive()
	{
		base.OnBecomeActive();
		NewCutsceneSystem.StaticGO(UnlockLibrary.Get().cs_pantsabearRelicActive);
		state.MarkAsSeen(false);
		// The first box is spawned by the cutscene's after-fade callback rather than here, so it
		// appears once the fade ends; SpawnFirstTime passes true so the box poofs in.
		NewCutsceneSystem.instance.endAction_afterFade += SpawnFirstTime;

		ManagerSingleton<ShopManager>.I().clothingShop.TryReplenish();
	}

	public bool AlreadyHasRelicObject()
	{
		return ManagerSingleton<QuestManager>.I().CustomEventOccured(OBTAIN_RELIC);
	}

	public void ObtainRelic()
	{
		ManagerSingleton<UIManager>.I().GetPanel<UI_JunkGet_Simple>().Go(UnlockLibrary.Get().pantsabearHillRelic, true);
		ManagerSingleton<QuestManager>.I().LogCustomQuestEvent(OBTAIN_RELIC);
	}
}
