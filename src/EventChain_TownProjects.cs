using UnityEngine;
using System.Collections;
using Prime31.ZestKit;

public class EventChain_TownProjects : WorldEventChain {
	public static EventChain_TownProjects instance;

	/// <summary>
	/// Index into this chain's saved bools. It is set once the tower battle is won and, together
	/// with leverPulled, decides when the tower reminder shows.
	/// </summary>
	public const int towerOobletsDefeated = 0;
	/// <summary>
	/// Index into this chain's saved bools. It is set when the lever is pulled, and that ends the
	/// tower reminder.
	/// </summary>
	public const int leverPulled = 1;

	public enum EventState {
		none,
		fishingTutorial
	}

	BattlePlan towerBattlePlan;

	public override void InitializeEventChain(bool firstTime) {
		instance = this;
	}

	public override void AnySceneLoaded(SceneTag s) {
		if (s == SceneTag.townhall) {
			TownhallLoaded();
		}
		else if (s == SceneTag.badgetownTowerRoom) {
			TowerRoomLoaded();
		}
	}

	public override void WokeUp_Instance() {
		// The reminder runs only while the townhall project is running but has not yet reached the
		// active-seen status.
		if (!TownProjectState.Get(TownProjects.TownProjectTag.openTownHall).IsActiveSeenOrMore() &&
		    TownProjectState.Get(TownProjects.TownProjectTag.openTownHall).IsRunning()) {
			StartCoroutine(RemindPlayer_TownHall());
		}
	}


	IEnumerator RemindPlayer_TownHall() {
		// This is read before waiting for normal state. A reminder quest that is started during
		// the wait is not seen here.
		bool alreadyReminded = QuestManager.I().GetQuestByData(UnlockLibrary.Get().remindPlayer.questData) != null;


		while (!GameManager.I().InNormalState())
			yield return null;


		if (!alreadyReminded) {
			DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, TextLibrary.tinstleReminder, DialogueHandler.ZoomType.none, DialogueHandler.TravelMode.playerStay);
			QuestManager.I().InitiateQuest(NPCName.nobody, UnlockLibrary.Get().remindPlayer, true);
		}
	}

	int CurrentBundle() {
		return WorldManager.I().currentTownProjectBundle;
	}

	void Update() {
		if (GameManager.I().WhatSceneAreWeIn() == SceneTag.badgetownTowerRoom) {
			Tower_Update();
		}
		FishingTutorial_Update();
	}


	//townhall balloon happens in townhall
	#region Townhall Balloon
	public bool InteractedWithBalloon(Transform balloon) {
		if (TownProjectState.Get(TownProjects.TownProjectTag.balloon).Status == TownProjects.TownProjectStatus.available) {
			UIManager.I().GetPanel<UI_TinstleTaskInitiate>().Init(TownProjects.TownProjectTag.balloon, balloon);
			UI_TinstleTaskInitiate.instance.action += TownProjectState.Get(TownProjects.TownProjectTag.balloon).Begin;

			return true;
		}
		else if (TownProjectState.Get(TownProjects.TownProjectTag.balloon).Status == TownProjects.TownProjectStatus.doneTimer) {
			DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, TextLibrary.playerThoughts_balloonInProgress, DialogueHandler.ZoomType.none, DialogueHandler.TravelMode.playerStay);
			return true;
		}
		return false;
	}
	#endregion

	#region Fix stuff for Toot
	public override bool ImStuckAllowed_Instance() {

		// The stuck option stays disabled for the whole fishing tutorial in badgetown, so the
		// player cannot leave it that way.
		if (QuestManager.I().townProjects_state == EventState.fishingTutorial && GameManager.I().WhatSceneAreWeIn() == SceneTag.newBadgetown_whitebox)
			return false;

		return true;
	}
	#endregion

	public void BundleCompleted(int index) {
		Debug.Log("where did this come from?");
		QuestManager.I().InitiateQuest(NPCName.tinstle, UnlockLibrary.Get().bundleCompleteQuest, true);
	}

	#region Battle
	public override void ReturnedFromBattle_Instance(bool won) {
		if (GameManager.I().WhatSceneAreWeIn() == SceneTag.townhall) {
			if (TownProjectState.Get(TownProjects.TownProjectTag.openTownHall).IsActive())
				BackFromBattle_Townhall(won);
		}
		else if (GameManager.I().WhatSceneAreWeIn() == SceneTag.badgetownTowerRoom) {
			if (TowerState() == TownProjects.TownProjectStatus.activeSeen) {
				if (won) {
					// The flag is set before the cutscene starts so the battle handler does not
					// return to normal play first.
					ManagerSingleton<BattleHandler>.I().cutsceneWillHappenAfterBattle = true;
					// Winning locks the exit to badgetown until the lever is pulled, because
					// LeverPulled_Badgetown_R unblocks it. Tower_Update reminds the player to stay
					// during this window.
					AreaTriggerToScene3.BlockThisScene(SceneTag.newBadgetown_whitebox);
					SetBool(towerOobletsDefeated, true);
					NewCutsceneSystem.StaticGO(UnlockLibrary.Get().towerCutscene4);
				}
				else {
					KickOutToBadgetown(Tower_DefeatCutscene);
				}
			}
		}
	}
	#endregion
	#region Save/Load Stuff

	/// <summary>
	/// Any town project can veto saving. If the array is null, saving is allowed. Null entries are
	/// skipped. A project whose check throws is ignored, so a failing project never blocks saving.
	/// </summary>
	public static bool SafeToSave() {
		if (WorldManager.I().townProjects == null)
			return true;

		for (int i = 0; i < WorldManager.I().townProjects.Length; i++) {
			if (WorldManager.I().townProjects[i] != null) {
				try {
					if (!WorldManager.I().townProjects[i].EV().SafeToSave()) {
						return false;
					}
				}
				catch { }
			}
		}
		return true;
	}

	/// <summary>
	/// The order of the overrides matters because each call rewrites the same transition settings
	/// and the last call wins. A completed bundle in the townhall replaces a project's "show player
	/// a bit" mode with playerStay.
	/// </summary>
	public override void SceneBeganLoad(SceneTag s) {
		bool shouldOverrideSceneTransitionForCutscene_forTownprojects = false;
		// Every project is checked with no early exit. A single project that expects a cutscene is
		// enough to force the override.
		for (int i = 0; i < WorldManager.I().townProjects.Length; i++) {
			if (WorldManager.I().townProjects[i] != null && WorldManager.I().townProjects[i].EV().SceneTransitionWillCauseCutscene(s)) {
				shouldOverrideSceneTransitionForCutscene_forTownprojects = true;
			}
		}

		//standard townhall and tower task stuff
		if (shouldOverrideSceneTransitionForCutscene_forTownprojects) {
			OverrideSceneTransitionForCutscene(true);
		}

		if (s == SceneTag.townhall) {
			if (WorldManager.I().currentBundleComplete) {
				OverrideSceneTransitionForCutscene(false);
			}
		}
		if (s == SceneTag.badgetownTowerRoom) {
			if (TowerState() == TownProjects.TownProjectStatus.activeSeen) {
				OverrideSceneTransitionForCutscene(true);
			}
		}


	}
	#endregion



	/// <summary>
	/// Turns the next scene transition into a cutscene-style entry with alpha fade and a 2 second
	/// fade time. Callers that need a different time must set it after this call.
	/// </summary>
	void OverrideSceneTransitionForCutscene(bool doShowPlayerABit = false) {
		GameManager.I().sceneTransition.enterNormalMode = false;
		GameManager.I().sceneTransition._fifoTime = 2;
		GameManager.I().sceneTransition._modeOfTravel = doShowPlayerABit ? SceneTransition.TravelMode.simplestWalk : SceneTransition.TravelMode.notApplicable;
		GameManager.I().sceneTransition.fadeMode = FadeInFadeOut.fademode.alpha;
	}

	public void ActivateFlatTownProjects(TownProjects.TownProjectTag[] projects) {
		for (int i = 0; i < projects.Length; i++) {
			TownProjectState.Get(projects[i]).MakeAvailable();
		}
	}

	public void HouseFixupDone() {
		StartCoroutine(HouseFixupCutscene());
	}

	IEnumerator HouseFixupCutscene() {
		//1. start the "cutscenery"
		FixupHouseCutscene cs = GameObject.Instantiate(CutsceneLibrary.Get().fixupHousePlayerAnim).GetComponent<FixupHouseCutscene>();
		GameManager.I().TransitionState(GameManager.GameState.cutscene);
		// The cutscene state is entered before the fade so the player cannot act during the pause.
		yield return new WaitForSeconds(1f);
		//2.  fade out
		yield return StartCoroutine(FadeInFadeOut.I().BeginFadeToBlack(1, 0, FadeInFadeOut.fademode.alpha));
		//3 Camera in

		StartCoroutine(FadeInFadeOut.I().BeginFadeToNotBlack(0.5f, 0.5f, FadeInFadeOut.fademode.alpha));

		CoroutineHelper[] rts = CoroutineHelper.InitArr(new[] { cs.Goooo(false) }, true);

		while (!CoroutineHelper.HelpersDone(rts))
			yield return null;

		yield return new WaitForSeconds(0.5f);

		NewCutsceneSystem.StaticGO( CutsceneLibrary.Get().fixupHouse);

	}

	IEnumerator FadeOutRoutine() {
		yield return StartCoroutine(FadeInFadeOut.I().BeginFadeToBlack(0.5f, 0, FadeInFadeOut.fademode.alpha));
	}

	IEnumerator FadeInRoutine(float delay) {
		if (delay > 0) {
			yield return new WaitForSeconds(delay);
		}
		yield return StartCoroutine(FadeInFadeOut.I().BeginFadeToNotBlack(0.5f, 0, FadeInFadeOut.fademode.alpha));
	}

	/// <summary>
	/// begins a battle with event oobs you've made specially
	/// 
	/// </summary>
	void StartBattleWithTownhallOoblet() {
		StartCoroutine(ForceBattleRoutine(EventLibrary.Get().townhallOoblets, false));
	}

	#region Activate Existing Quests

	void CompleteReturnQuest() {
		QuestStatus qq = QuestManager.I().GetQuestByData(UnlockLibrary.Get().bundleCompleteQuest.questData);
		if (qq != null) {
			QuestManager.I().CompleteQuest(qq);
		}
	}
	#endregion


	#region Towns
	#region Townhall

	TownProjects.TownProjectStatus TownhallState() {
		return TownProjectState.Get(TownProjects.TownProjectTag.openTownHall).Status;
	}

	public void TownhallLoaded() {
		// Arriving while the townhall project is active-seen forces the scripted battle.
		if (TownhallState() == TownProjects.TownProjectStatus.activeSeen) {
			StartBattleWithTownhallOoblet();
		}
		// Bundles 0 to 4 each get their own completion cutscene and close the return quest. Any
		// other index does nothing. Only bundle 2 also raises the quest board tier to 1.
		if (WorldManager.I().currentBundleComplete) {
			if (CurrentBundle() == 0) {

				NewCutsceneSystem.StaticGO(UnlockLibrary.Get().cs_bundle0Complete);
				CompleteReturnQuest();
			}
			if (CurrentBundle() == 1) {
				NewCutsceneSystem.StaticGO(UnlockLibrary.Get().cs_bundle1Complete);
				CompleteReturnQuest();
			}
			if (CurrentBundle() == 2) {
				WorldManager.I().questBoardTier = 1;
				NewCutsceneSystem.StaticGO(UnlockLibrary.Get().cs_bundle2Complete);
				CompleteReturnQuest();
			}
			if (CurrentBundle() == 3) {
				NewCutsceneSystem.StaticGO(UnlockLibrary.Get().cs_bundle3Complete);
				CompleteReturnQuest();
			}
			if (CurrentBundle() == 4) {
				NewCutsceneSystem.StaticGO(UnlockLibrary.Get().cs_bundle4Complete);
				CompleteReturnQuest();
			}
		}
	}
	void BackFromBattle_Townhall(bool won) {
		ManagerSingleton<BattleHandler>.I().cutsceneWillHappenAfterBattle = true;
		if (won) {
			NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().townHallCutscene2);
			ActivateFlatTownProjects(UnlockLibrary.Get().flatTownProjects);
			QuestLibrary.Get().scheduledMail_day2.Send(NPCName.arah, -1);

			// The project is marked done last, after the cutscene, the flat projects and the mail
			// have been queued.
			TownProjectState.Get(TownProjects.TownProjectTag.openTownHall).BeDone();
		}
		else {
			KickOutToBadgetown(Townhall_DefeatCutscene);
		}

	}

	public void Townhall_DefeatCutscene() {
		NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().townHallCutscene3);
	}
	public void Tower_DefeatCutscene() {
		NewCutsceneSystem.StaticGO(UnlockLibrary.Get().towerCutscene3);
	}
	#endregion
	/// <summary>
	/// starts the battle with the special ooblets in the tower
	/// 
	/// </summary>
	void StartBattleWithTowerOoblets() {
		StartCoroutine(ForceBattleRoutine(EventLibrary.Get().badgetownTowerBattle, true));
	}

	void TowerRoomLoaded() {
		if (TowerState() == TownProjects.TownProjectStatus.activeSeen) {
			StartBattleWithTowerOoblets();
		}
	}
	/// <summary>
	/// Both the townhall fight and the tower fight use this routine and share towerBattlePlan. The
	/// plan is rebuilt while the screen is black, which is between the fade out and the fade in.
	/// </summary>
	IEnumerator ForceBattleRoutine(BattleTestHelper.OobletTemplateHelper[] ooblets, bool challengingBattle) {
		GameManager.I().TransitionState(GameManager.GameState.cutscene);
		//1. start the "cutscenery"
		yield return new WaitForSeconds(1.5f);
		// Walks the player 1.5 units forward before the fade.
		Player.instance.SetPathTarget(Player.instance.transform.position + Player.instance.transform.forward * 1.5f);
		yield return new WaitForSeconds(1.5f);
		yield return StartCoroutine(FadeOutRoutine());
		CreateBattlePlan(ooblets, challengingBattle);
		yield return StartCoroutine(FadeInRoutine(1));

		UIManager.I().GetPanel<UI_ConfirmationDialog>().Init(towerBattlePlan.GetMsg(), -300, false);
		UI_ConfirmationDialog.instance.action += InitiateBattle;
		// With no cancel button, confirming the battle is the only way out of the dialog.
		UI_ConfirmationDialog.instance.DisableCancelBtn();
	}
	#region Tower

	TownProjects.TownProjectStatus TowerState() {
		return TownProjectState.Get(TownProjects.TownProjectTag.badgetownOobnetTower).Status;
	}

#pragma warning disable IDE1006 // Naming Styles
	public void LeverPulled_Badgetown(OobnetLever lever) {
#pragma warning restore IDE1006 // Naming Styles
		StartCoroutine(LeverPulled_Badgetown_R(lever));
	}

	IEnumerator LeverPulled_Badgetown_R(OobnetLever lever) {
		GameManager.I().TransitionState(GameManager.GameState.cutscene);

		// The handle starts at -50 degrees and tweens to +50 over 0.3 seconds after the pull clip
		// plays.
		lever.handle.localEulerAngles = new Vector3(-50, 0, 0);
		CameraLerp.InstantSwitch(lever.transform, CutsceneLibrary.Get().allCameraSettings2[0]);
		Player.instance.Teleport(lever.transform.Find("playerHook"));
		GameObject signal = GameObject.Find("signal1");
		// The saved bool, the unblocked exit and the project completion are all applied before the
		// first wait. The lever counts as done even if the animation that follows is cut short.
		SetBool(leverPulled, true);
		AreaTriggerToScene3.UnblockThisScene(SceneTag.newBadgetown_whitebox);
		TownProjectState.Get(TownProjects.TownProjectTag.badgetownOobnetTower).BeDone();

		yield return new WaitForSeconds(1.0f);
		Player.instance.PA().PlayClip("leverPull", 1);
		yield return new WaitForSeconds(1.0f);
		lever.handle.ZKlocalEulersTo(new Vector3(50, 0, 0), 0.3f).setEaseType(EaseType.QuadIn).start();

		yield return new WaitForSeconds(0.5f);

		FindObjectOfType<OobnetSignal>().AddBar();
		CameraLerp.InstantSwitch(signal.transform, CutsceneLibrary.Get().allCameraSettings2[1]);

		//wait for signal to go
		yield return new WaitForSeconds(3.5f);

		NewCutsceneSystem.StaticGO(UnlockLibrary.Get().towerCutscene2);
	}

	public void InitiateBattle() {
		UIManager.I().GetPanel<UI_BattlePlanner>().Init_Attack(towerBattlePlan);
		// The plan's preview is ended only after the planner has received it.
		towerBattlePlan.EndSFS();
	}

	void CreateBattlePlan(BattleTestHelper.OobletTemplateHelper[] ooblets, bool challengingBattle) {
		towerBattlePlan = new BattlePlan();
		towerBattlePlan.shouldBeChallengingBattle = challengingBattle;

		towerBattlePlan.CreateBattlePlan_ForceEvent(ooblets.Length, ooblets, BattlePlan.BattleType.specialWild);

		towerBattlePlan.CreatePreviewScene(GameObject.Find("oobletSpotThing").transform);
		CameraLerp.InstantSwitch(GameObject.Find("oobletSpotThing").transform, "cutsceneZommedInCam2");
	}

	void Tower_Update() {
		// This only fires between the tower win and the lever pull, and only while the player is
		// inside the trigger.
		if (GetBool(towerOobletsDefeated) && !GetBool(leverPulled) && Trigger("towerTrigger", EventLibrary.Get().townProject_triggers)) {
			DialogueHandler.I().JustSpeak(NPCName.playersOwnThoughts, UnlockLibrary.Get().oobnet_dontLeave, DialogueHandler.ZoomType.none, DialogueHandler.TravelMode.playerStay);
		}
	}
	void KickOutToBadgetown(GameManager.SceneLoadDelegate cutsceneAction) {
		StartCoroutine(KickToBadgetown(cutsceneAction));
	}

	IEnumerator KickToBadgetown(GameManager.SceneLoadDelegate cutsceneAction) {

		ManagerSingleton<BattleHandler>.I().cutsceneWillHappenAfterBattle = true;
		GameManager.I().TransitionState(GameManager.GameState.cutscene);
		yield return new WaitForSeconds(2);
		GameManager.I().sceneTransition = new SceneTransition(SceneTag.newBadgetown_whitebox, 0.5f, 0.5f, SceneTransition.TravelMode.simplestWalk);
		OverrideSceneTransitionForCutscene(false);
		// This must come after OverrideSceneTransitionForCutscene, which would otherwise reset the
		// fade time to 2.
		GameManager.I().sceneTransition._fifoTime = 1;
		GameManager.I().BeginLoadScene();
		// The callback is attached after the load has begun and fires once the badgetown scene has
		// finished loading. That is how the defeat cutscene plays after the kick-out.
		GameManager.I().sceneWasLoaded_action += cutsceneAction;
	}




	#endregion

	#region fishing

	public void FishingTutorial() {
		// Saving stays off until EndFishingTutorial clears both flags. They must be turned on and
		// off as a pair.
		GameManager.I().temporarySaveDisable = true;
        SystemToggle.noSave_temporaryDeletionDisabled = true;

		QuestManager.I().townProjects_state = EventState.fishingTutorial;
		TutorialTextLibrary.Get().splainFishing.ShowIfNotShowing();
		NPCMovementManager.HookUsingJustInteractionHook(GameObject.Instantiate(UnlockLibrary.Get().reconstitoot_new_cutscene.hooks).transform.Find("C").GetComponent<InteractionHook>(), NPCName.videon, false, false);
	}

	public void EndFishingTutorial() {
		TutorialTextLibrary.Get().End();
		QuestManager.I().townProjects_state = EventState.none;
		NewCutsceneSystem.StaticGO(UnlockLibrary.Get().reconstitoot_new_cutscene2);
		QuestManager.I().LogCustomQuestEvent("tp_rc1");

		GameManager.I().temporarySaveDisable = false;
        SystemToggle.noSave_temporaryDeletionDisabled = false;
	}

	/// <summary>
	/// This does nothing outside the fishing tutorial state or outside badgetown.
	/// </summary>
	void FishingTutorial_Update() {
		if (QuestManager.I().townProjects_state != EventState.fishingTutorial || GameManager.I().WhatSceneAreWeIn() != SceneTag.newBadgetown_whitebox) {
			return;
		}

		//trigger to tell player he should stay until the fishing is done
		if (Trigger("fishingTutorial", EventLibrary.Get().townProject_triggers) && NPCController.Get(NPCName.videon) != null) {
			DialogueHandler.I().JustSpeak(NPCName.videon, UnlockLibrary.Get().fishingTutorial_dontLeave, DialogueHandler.ZoomType.none, DialogueHandler.TravelMode.playerStay);
		}

		if (UI_Fishing.instance != null) {
			// The second hint shows only while the fishing UI is waiting to cast. Any other
			// fishing state hides the tutorial text.
			switch (UI_Fishing.instance.state) {
				case UI_Fishing.State.readyToFish:
					TutorialTextLibrary.Get().splainFishing2.ShowIfNotShowing();
					break;
				default:
					TutorialTextLibrary.Get().End();
					break;
			}
		}
		else {
			TutorialTextLibrary.Get().splainFishing.ShowIfNotShowing();
		}

		// The tutorial ends after at least one fish is counted and the fishing UI has closed. A
		// fish that was counted before the tutorial started also meets this test.
		if (Stats.Statistics.I().GetCountOfAction(Stats.ActionType.fish) > 0 && UI_Fishing.ClosedOrClosing()) {
			EndFishingTutorial();
		}
	}
	#endregion
	#endregion
}
