/*
 * Drives the first part of the intro as a linear state machine whose current value lives in
 * QuestManager.cola_A_state, outside this component. SetES stores a new state and runs
 * OnStateChanged, which starts that state's cutscene, quest or battle and often subscribes
 * GoToNextState to the cutscene's end, so the chain advances by incrementing the enum. Scene
 * callbacks, the battle return, ChoseClubhouse and Update's quest polling move the chain on from
 * outside events. The endChain state ends this chain and begins colaB. The battle tutorial runs as
 * a chain of text steps, each subscribing the next to doneAction.
 */
using System;

using System.Collections;

using System.Collections.Generic;

using UnityEngine;

public class EventChain_Cola_A : WorldEventChain {
	/// <summary>
	/// Reassigned on every InitializeEventChain call, first time or not.
	/// </summary>
	public static EventChain_Cola_A instance;

	public int videonPri = 0;

	public int outgridPri = 0;

	/// <summary>
	/// Built by CreateBattlePlan in the battle state and reused by InitiateBattle after the
	/// confirmation dialog; null before then.
	/// </summary>
	private BattlePlan lumpstump_battlePlan;

	public EventState GetES() {
		return ManagerSingleton < QuestManager > .I().cola_A_state;
	}

	/// <summary>
	/// Returns early on an unchanged state, so OnStateChanged runs only on real transitions and
	/// setting the same state twice does not replay a cutscene or restart a quest.
	/// </summary>
	public void SetES(EventState state) {
		if (ManagerSingleton < QuestManager > .I().cola_A_state == state) {
			return;
		}

		ManagerSingleton < QuestManager > .I().cola_A_state = state;
		OnStateChanged();
	}

	/// <summary>
	/// Only a first-time start sets up the world: it forces the clock, moves NPCs onto one
	/// schedule, switches off several systems and enters arrive. Later starts only rebind instance.
	/// </summary>
	public override void InitializeEventChain(bool firstTime) {
		instance = this;
		if (firstTime) {
			EventChain_Cola_B.TML(12f);
			// Walks NPCName by index, which relies on the enum's values running contiguously from
			// zero. Non-NPC entries and names containing the two excluded substrings keep their
			// own locations.
			for (int i = 0; i < Enum.GetNames(typeof(NPCName)).Length; i++) {
				NPCName npcName = (NPCName) i;
				if (NPCLibrary.NotNPC(npcName) || npcName.ToString().Contains("mamoonia") || npcName.ToString().Contains("dirigible_")) {
					continue;
				}

				// The same schedule is looked up on each pass, so every included NPC is pinned to
				// one schedule.
				NPCSchedule nPCSchedule = SaveableReferencesList.Get().GetObjectByUUID("c92ca1da3495c1d43b2a6095c2655028") as NPCSchedule;
				EventTemplate.OverrideNPCLocation(npcName, nPCSchedule);
			}

			SystemToggle.Get().sleepForDuration = false;
			SystemToggle.Get().energyHUD = false;
			SystemToggle.Get().grumboire = false;
			SystemToggle.Get().pickupStuff = false;
			SystemToggle.Get().wildOobletsChallenge = false;
			SystemToggle.Get().weedsRocksAndJunk = false;
			SystemToggle.Get().collectGarbage = false;
			SystemToggle.Get().removeWeeds = false;
			DefaultSchedule(NPCName.polt);
			LoadDefaultState(EventLibrary.Get().colaIntro);
			// arrive has no case in OnStateChanged, so nothing starts here; BadgetownLoaded moves
			// the chain on.
			SetES(EventState.arrive);
		}
	}

	public static EventTemplate ET() {
		return EventLibrary.Get().colaIntro;
	}

	public override void SceneBeganLoad(SceneTag s) {
		// Only while still in arrive does entering Badgetown get the special walking fade and
		// music, so later entries use the normal transition.
		if (s == SceneTag.newBadgetown_whitebox && GetES() == EventState.arrive) {
			OverrideSceneTransitionForCutscene();
		}
	}

	/// <summary>
	/// Spawns a player ooblet at the named transform with following off and sends it one unit along
	/// its facing direction, so it steps forward as it appears.
	/// </summary>
	private FollowBaby NewFollowBaby(OobletStats template, string positionTag) {
		Transform spawnPoint = FindTransform(positionTag);
		FollowBaby followBaby =
			ManagerSingleton < OobletManager > .I().MakePlayerOoblet(template, true, false, OobletSpeciesData.SpeciesVariation.Rarity.common).InstanceAsFollowBaby(spawnPoint);
		followBaby.doFollow = false;
		followBaby.OC().GoHere(followBaby.transform.position + followBaby.transform.forward, true);
		return followBaby;
	}

	/// <summary>
	/// Coroutine: spawns the ooblet at level 1, waits a second, walks it to the second hook while
	/// the camera cuts there, waits until it arrives, plays the tutorial particles and animation,
	/// and after four more seconds lets it follow the player.
	/// </summary>
	public IEnumerator GetOobletRoutine() {
		string positionTag = "joiny_testNewOobletHook2";
		string hkB = "joiny_testNewOobletHook";
		// The species depends on playerClub, so ChoseClubhouse must have set the club before this
		// runs.
		OobletStats template =
			OobletSpeciesData.Get(UI_ClubhouseChooser2.ClubhouseOobletType(ManagerSingleton < InventoryManager > .I()
				.playerClub)).defaultStats[0].Clone();
		FollowBaby fb = NewFollowBaby(template, positionTag);
		fb.Stats().level = 1;
		// Replaces the moveset with the level-1 one so it matches the level forced on the line
		// above.
		fb.Stats().moveSet =
			OobletLibrary.Get().GetOobletType(fb.Stats().oobletType.species).ClonedMovesetForLevel(1);
		fb.doFollow = false;
		yield return new WaitForSeconds(1f);
		fb.OC().GoHere(GameObject.Find(hkB).transform, false);
		NewCutsceneSystem.ClearCamOffsets();
		CameraLerp.InstantSwitch(GameObject.Find(hkB).transform, "specialCutscene2");
		while (!fb.OC().ReachedTarget()) {
			yield return null;
		}

		OobletController c = fb.OC();
		ServiceSingleton < AudioManager > .I().MobletJibberish(true);
		ManagerSingleton < BattleVisualsHelper > .I().PlayParticles(c.transform, Player.instance.transform,
			BattleLibrary.Get().tutorial_particles);
		ManagerSingleton < BattleVisualsHelper > .I().Move_PlayAppropriateAnimationQueue(
			BattleLibrary.Get().tutorial_animation, c);
		yield return new WaitForSeconds(4f);
		fb.doFollow = true;
	}

	/// <summary>
	/// States that end in a cutscene subscribe GoToNextState to that cutscene's end. The others
	/// advance elsewhere: meetPeeps from Update, clubhouseIntro from ChoseClubhouse, battle from
	/// ReturnedFromBattle_Instance.
	/// </summary>
	private void OnStateChanged() {
		switch (GetES()) {
			case EventState.boatCutscene:
				// The farm stays blocked until endChain unblocks it.
				AreaTriggerToScene3.BlockThisScene(SceneTag.playerFarm);
				EventChain_Cola_B.TML(12f);
				Instantiate(CutsceneLibrary.Get().boatCutscenePrefab).GetComponent<NewBoatCutscene>().BeginCutscene();
				// Subscribes on the static instance, which relies on the cutscene started on the
				// line above.
				NewBoatCutscene.instance.endAction += GoToNextState;
				break;
			case EventState.tinstleCustscene:
				NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().cola_arrivalCutscene);
				NewCutsceneSystem.instance.endAction_afterFade += GoToNextState;
				break;
			case EventState.meetPeeps:
				EventChain_Cola_B.TML(15f);
				ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.tinstle, EventLibrary.Get().cola_meetXPeople, true);
				break;
			case EventState.clubhouseIntro:
				ManagerSingleton<QuestManager>.I().CompleteQuest(EventLibrary.Get().cola_meetXPeople.questData);
				NewCutsceneSystem.StaticGO(ET().Cutscene("cola_clubhouseJoiny_cs"));
				// Instead of advancing, this opens the club chooser; the chain waits in
				// clubhouseIntro until ChoseClubhouse sets meetOoblet.
				NewCutsceneSystem.instance.endAction_beforeFade += LeadersRun;
				break;
			case EventState.meetOoblet: {
				CutsceneTemplate cutscene;
				switch (ManagerSingleton<InventoryManager>.I().playerClub) {
					case Clubhouse.frunbuns: cutscene = ET().Cutscene("cola_clubhouseJoiny_fb_cs"); break;
					case Clubhouse.mimpins: cutscene = ET().Cutscene("cola_clubhouseJoiny_mp_cs"); break;
					case Clubhouse.peaksnubs: cutscene = ET().Cutscene("cola_clubhouseJoiny_ps_cs"); break;
					// Any club other than the three named ones gets the ms cutscene.
					default: cutscene = ET().Cutscene("cola_clubhouseJoiny_ms_cs"); break;
				}

				NewCutsceneSystem.StaticGO(cutscene);
				NewCutsceneSystem.instance.endAction_beforeFade += GoToNextState;
				break;
			}
			case EventState.battle:
				StartCoroutine(ForceBattleRoutine(EventLibrary.Get().introOoblet_lumpstump));
				break;
			case EventState.afterBattle:
				EventChain_Cola_B.TML(16f);
				ManagerSingleton<BattleHandler>.I().cutsceneWillHappenAfterBattle = true;
				NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().cola_afterBattle);
				NewCutsceneSystem.instance.endAction_beforeFade += GoToNextState;
				break;
			case EventState.endChain:
				EventChain_Cola_B.TML(16.5f);
				AreaTriggerToScene3.UnblockThisScene(SceneTag.playerFarm);
				// Hands over to colaB, whose first-time start moves it straight to goToFarm.
				EventChainHelper.EndEC(EventChainType.colaA, this);
				EventChainHelper.BeginEC(EventChainType.colaB);
				break;
		}
	}

	private void LeadersRun() {
		ManagerSingleton < UIManager > .I().GetPanel < UI_ClubhouseChooser2 > (null, 0);
	}

	/// <summary>
	/// Relies on enum order: meetOoblet (6) plus one is battle (7). Inserting or reordering
	/// EventState values changes the chain's sequence.
	/// </summary>
	public void GoToNextState() { SetES(GetES() + 1); }

	/// <summary>
	/// Waits half a second, builds the plan and preview, and shows a confirmation dialog with
	/// cancel disabled, so accepting and calling InitiateBattle is the only way on. TutorialStuff
	/// runs alongside.
	/// </summary>
	private IEnumerator ForceBattleRoutine(BattleTestHelper.OobletTemplateHelper[] ooblets) {
		yield return new WaitForSeconds(0.5f);
		CreateBattlePlan(ooblets);
		lumpstump_battlePlan.isTutorial = true;
		ManagerSingleton < UIManager > .I().GetPanel < UI_ConfirmationDialog > (null, 0).
			Init(lumpstump_battlePlan.GetMsg(), -300f);
		UI_ConfirmationDialog.instance.action += InitiateBattle;
		UI_ConfirmationDialog.instance.DisableCancelBtn();
		StartCoroutine(TutorialStuff());
	}

	public void InitiateBattle() {
		BattleTeam.forceOneSignature = true;
		ManagerSingleton < UIManager > .I().GetPanel < UI_BattlePlanner > (null, 0).
			Init_Attack(lumpstump_battlePlan);
		lumpstump_battlePlan.EndSFS();
	}

	/// <summary>
	/// Polls every frame: waits for the battle planner to open and shows its text, waits for it to
	/// close and ends the text, then waits for the hand screen before starting the SplainBattle
	/// steps.
	/// </summary>
	private IEnumerator TutorialStuff() { while (UI_BattlePlanner.instance == null) { yield return null; } TTL().splainBattlePlan_new.ShowIfNotShowing(); while (UI_BattlePlanner.instance != null) { yield return null; } TTL().End(); while (UI_BattleShowHand.instance == null) { yield return null; } SplainBattleA(); }
	/// <summary>
	/// Each step moves the highlight, shows one text and subscribes the next step to doneAction, so
	/// the steps run A, A1, A2, B, C, D, End, one per dismissed text. A and C use the larger
	/// highlight at one spot; B and D use a smaller one elsewhere.
	/// </summary>
	private void SplainBattleA() { ManagerSingleton < UIManager > .I().GetPanel < UI_LookAtThis > (null, 0).matchPosition = new Vector3(960f, 0f, 0f); UI_LookAtThis.instance.OverrideSizeAndColour(HelperMonkey.HexToColor(786493u), 4f, 0.7f); TTL().splainBattle_A.ShowIfNotShowing(); UI_TutorializedText.instance.doneAction += SplainBattleA1; }
	private void SplainBattleA1() { TTL().splainBattle_A1.ShowIfNotShowing(); UI_TutorializedText.instance.doneAction += SplainBattleA2; }
	private void SplainBattleA2() { TTL().splainBattle_A2.ShowIfNotShowing(); UI_TutorializedText.instance.doneAction += SplainBattleB; }
	private void SplainBattleB() { ManagerSingleton < UIManager > .I().GetPanel < UI_LookAtThis > (null, 0).matchPosition = new Vector3(158.64f, 43.7f, 0f); UI_LookAtThis.instance.OverrideSizeAndColour(HelperMonkey.HexToColor(786493u), 1.5f, 0.7f); TTL().splainBattle_B.ShowIfNotShowing(); UI_TutorializedText.instance.doneAction += SplainBattleC; }
	private void SplainBattleC() { ManagerSingleton < UIManager > .I().GetPanel < UI_LookAtThis > (null, 0).matchPosition = new Vector3(960f, 0f, 0f); UI_LookAtThis.instance.OverrideSizeAndColour(HelperMonkey.HexToColor(786493u), 4f, 0.7f); TTL().splainBattle_C.ShowIfNotShowing(); UI_TutorializedText.instance.doneAction += SplainBattleD; }
	private void SplainBattleD() { ManagerSingleton < UIManager > .I().GetPanel < UI_LookAtThis > (null, 0).matchPosition = new Vector3(37.6f, 1062.1f, 0f); UI_LookAtThis.instance.OverrideSizeAndColour(HelperMonkey.HexToColor(786493u), 1.5f, 0.7f); TTL().splainBattle_D.ShowIfNotShowing(); UI_TutorializedText.instance.doneAction += End; }
	/// <summary>
	/// Ends the text and closes the highlight panel that the steps opened.
	/// </summary>
	private void End() { TTL().End(); ManagerSingleton < UIManager > .I().GetPanel < UI_LookAtThis > (null, 0).BeginClose(); }

	/// <summary>
	/// The participant count is the array length, so every template takes part. The preview and
	/// camera both need a scene object named oobletSpotThing.
	/// </summary>
	private void CreateBattlePlan(BattleTestHelper.OobletTemplateHelper[] ooblets) {
		lumpstump_battlePlan = new BattlePlan();
		lumpstump_battlePlan.CreateBattlePlan_ForceEvent(ooblets.Length, ooblets, BattlePlan.BattleType.specialWild);
		lumpstump_battlePlan.CreatePreviewScene(GameObject.Find("oobletSpotThing").transform);
		NewCutsceneSystem.ClearCamOffsets();
		CameraLerp.InstantSwitch(GameObject.Find("oobletSpotThing").transform, "cutsceneZommedInCam2");
	}

	/// <summary>
	/// Stores the club before entering meetOoblet, so OnStateChanged picks the matching cutscene
	/// and GetOobletRoutine the matching species.
	/// </summary>
	public void ChoseClubhouse(Clubhouse club) {
		ManagerSingleton < InventoryManager > .I().playerClub = club;
		SetES(EventState.meetOoblet);
	}

	/// <summary>
	/// Switches the next scene transition to a simple-walk alpha fade with _fifoTime 2 that does
	/// not enter normal mode, and fades into the waltz.
	/// </summary>
	private void OverrideSceneTransitionForCutscene() {
		ManagerSingleton < MusicManager > .I().TransitionToThisMusic(MusicTag.pianoWaltz, 0.5f, 1f);
		ServiceSingleton<GameManager>.I().sceneTransition.enterNormalMode = false;
		ServiceSingleton<GameManager>.I().sceneTransition._fifoTime = 2f;
		ServiceSingleton<GameManager>.I().sceneTransition._modeOfTravel = SceneTransition.TravelMode.simplestWalk;
		ServiceSingleton<GameManager>.I().sceneTransition.fadeMode = FadeInFadeOut.fademode.alpha;
	}

	/// <summary>
	/// The desk is instantiated on every Badgetown load; the boat cutscene starts only on the first
	/// load while still in arrive.
	/// </summary>
	public override void BadgetownLoaded() { Instantiate(UnlockLibrary.Get().tinstlesCardboardDesk); if (GetES() == EventState.arrive) { SetES(EventState.boatCutscene); } }

	/// <summary>
	/// Only a return into Badgetown during the battle state advances; won is not read, so a loss
	/// also continues to afterBattle.
	/// </summary>
	public override void ReturnedFromBattle_Instance(bool won) {
		if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() != SceneTag.newBadgetown_whitebox) {
			return;
		}

		if (GetES() == EventState.battle) {
			SetES(EventState.afterBattle);
		}
	}

	/// <summary>
	/// The eight listed NPCs beckon until the player has met them; any other NPC does not.
	/// </summary>
	public override bool NPCShouldBeckon_Instance(NPCName whom) {
		switch (whom) {
			case NPCName.arah: case NPCName.meed: case NPCName.rugnolia: case NPCName.churles: case NPCName.taffy: case NPCName.millew: case NPCName.dubble: case NPCName.polt: return !NPCStatus.Get(whom).met;
		}

		return false;
	}

	/// <summary>
	/// The first dialogue with rugnolia while grumboire is off disables saving and starts its
	/// tutorial. Turning the toggle on here keeps the tutorial from starting twice.
	/// </summary>
	public override void DialogueEnded_Instance(NPCName withWhom) {
		if (withWhom == NPCName.rugnolia && !SystemToggle.Get().grumboire) {
			ServiceSingleton<GameManager>.I().temporarySaveDisable = true;
			SystemToggle.Get().grumboire = true;
			StartCoroutine(GrumboireTutorial());
		}

		// After a listed NPC's dialogue, their override is cleared and they fall back to normal
		// lines, with the indicator refreshed if the NPC is in the scene. polt only has the
		// override cleared.
		switch (withWhom) { case NPCName.arah: case NPCName.meed: case NPCName.rugnolia: case NPCName.churles: case NPCName.taffy: case NPCName.millew: case NPCName.dubble: { NPCStatus.Get(withWhom).overridenPrimaryDialogue = null; NPCStatus.Get(withWhom).dialogueRunningMode = NPCStatus.DialogueRunningMode.fallback; NPCController nPCController = NPCController.Get(withWhom); if (nPCController != null) { nPCController.RefreshDailyoIndicator(); } break; } case NPCName.polt: { NPCStatus.Get(withWhom).overridenPrimaryDialogue = null; break; } }
	}

	/// <summary>
	/// Holds the game in nonGame and polls each frame, opening the modal when the player presses
	/// its button, until it is open; then ends the text, re-enables saving and returns to normal.
	/// </summary>
	private IEnumerator GrumboireTutorial() {
		ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.nonGame);
		TTL().openGrumboire.ShowIfNotShowing();
		InputController.GetInputObjects(out var input, out var controller);
		while (UI_GrumboireModal.instance == null) {
			if (input.GrumboireBtn(controller)) {
				ManagerSingleton < UIManager > .I().GetPanel < UI_GrumboireModal > (null, 0).OpenLast();
			}

			yield return null;
		}

		TTL().End();
		ServiceSingleton<GameManager>.I().temporarySaveDisable = false;
		ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);
	}

	/// <summary>
	/// Skips all checks outside normal game state, so quest polling and triggers pause during
	/// cutscenes and menus.
	/// </summary>
	private void Update() {
		if (ServiceSingleton<GameManager>.I().currentState != GameManager.GameState.normal) { return; }
		// Advances once every subquest of the meet quest is done; a null quest just means no
		// advance yet.
		if (GetES() == EventState.meetPeeps) { QuestStatus questByData = ManagerSingleton<QuestManager>.I().GetQuestByData(EventLibrary.Get().cola_meetXPeople.questData); if (questByData != null && questByData.AllSubQuestsDone()) { SetES(EventState.clubhouseIntro); } }

		// Both trigger checks speak the same first non-default newIntro line as the player's
		// thoughts.
		if (Trigger("dontleave_badgetown", TL())) { DialogueHandler.I().JustSpeak(NPCName.playersOwnThoughts, EventLibrary.Get().newIntro.nonDefaultDialogues[0]); }

		if (Trigger("stairs1", TL()) || Trigger("stairs2", TL()) || Trigger("stairs3", TL())) { DialogueHandler.I().JustSpeak(NPCName.playersOwnThoughts, EventLibrary.Get().newIntro.nonDefaultDialogues[0]); }
	}

	public TriggerList TL() { return EventLibrary.Get().cola_triggers; }

	/// <summary>
	/// GoToNextState adds one to the current value, so order defines the chain. unknown follows
	/// endChain and has no case.
	/// </summary>
	public enum EventState {
		none, //0
		arrive, //1
		boatCutscene, //2
		tinstleCustscene, //3
		meetPeeps, //4
		clubhouseIntro, //5
		meetOoblet, //6
		battle, //7
		afterBattle, //8
		endChain, //9
		unknown //10
	}
}
