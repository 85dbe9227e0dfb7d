/*
 * Runs the second part of the intro as a numbered state machine held in QuestManager.cola_B_state:
 * reaching the farm, a farming quest, a watering quest and sleeping, then a handover to colaC.
 * SetES runs OnStateChanged, which forces the clock and starts or completes quests and cutscenes.
 * Each done state calls NextState itself, so it passes straight into the next state. Update polls
 * every normal-state frame to limit tilling, handle navigation triggers and check the current
 * quest, which is how the do states advance. The static TML and ForceToTime also set the clock for
 * EventChain_Cola_A.
 */
using System.Collections;

using UnityEngine;

public class EventChain_Cola_B : WorldEventChain {
	public static EventChain_Cola_B instance;

	public EventState GetES() {
		return ManagerSingleton < QuestManager > .I().cola_B_state;
	}

	/// <summary>
	/// Returns early on an unchanged state, so no state is entered twice in a row.
	/// </summary>
	public void SetES(EventState state) {
		if (ManagerSingleton < QuestManager > .I().cola_B_state == state) {
			return;
		}

		ManagerSingleton < QuestManager > .I().cola_B_state = state;
		OnStateChanged();
	}

	/// <summary>
	/// On a first-time start, NextState moves none (0) to goToFarm (1), which starts the go-to-farm
	/// quest.
	/// </summary>
	public override void InitializeEventChain(bool firstTime) {
		instance = this;
		if (firstTime) {
			LoadDefaultState(EventLibrary.Get().colaIntroB);
			NextState();
		}
	}

	/// <summary>
	/// Turns on the looping-time feature from t and sets both tick counters to t, so the clock
	/// jumps there. Lighting fades to t only when a LightingSystem exists.
	/// </summary>
	public static void ForceToTime(int t) { ServiceSingleton < GameManager > .I().specialFeature_tenMinuteLoop = true; ServiceSingleton < GameManager > .I().specialFeature_tenMinuteLoopFrom = t; ServiceSingleton < GameManager > .I().ticksAsFloat = t; ServiceSingleton < GameManager > .I().timeOfDayInTicks = t; if (LightingSystem.instance != null) { LightingSystem.instance.FadePlease(t); } }
	/// <summary>
	/// Multiplies by 60 and truncates toward zero: TML(12f) gives 720 and TML(16.5f) gives 990.
	/// </summary>
	public static void TML(float time) { ForceToTime((int) (time * 60f)); }

	/// <summary>
	/// farmingQuestDone, wateringQuestDone and goSleepDone end by calling NextState. For example,
	/// farmingQuestDone (4) completes its quest, then doWateringQuest (5) runs its case inside the
	/// same call.
	/// </summary>
	private void OnStateChanged() {
		switch (GetES()) {
			case EventState.goToFarm: ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.tinstle, quest: QuestLibrary.Get().intro_goToFarm); break;
			// Pauses meed's and tinstle's daily routines; goSleep restores their default
			// schedules.
			case EventState.enteredFarm: TML(17f); NPCStatus.Get(NPCName.meed).PauseDailyos(); NPCStatus.Get(NPCName.tinstle).PauseDailyos(); ManagerSingleton<QuestManager>.I().CompleteQuest(QuestLibrary.Get().intro_goToFarm.questData); break;
			case EventState.doFarmingQuests: TML(18f); ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.meed, quest: EventLibrary.Get().cola_farmingQuest); break;
			case EventState.farmingQuestDone: TML(19f); ManagerSingleton<QuestManager>.I().CompleteQuest(EventLibrary.Get().cola_farmingQuest.questData); NextState(); break;
			case EventState.doWateringQuest: TML(20f); ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.meed, quest: EventLibrary.Get().cola_wateringQuest); NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().wateringIntroCutscene); break;
			case EventState.wateringQuestDone: TML(21f); ManagerSingleton<QuestManager>.I().CompleteQuest(EventLibrary.Get().cola_wateringQuest.questData); NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().cola_wateringDone); NextState(); break;
			case EventState.goSleep: TML(21.3f); DefaultSchedule(NPCName.meed); DefaultSchedule(NPCName.tinstle); ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.tinstle, quest: EventLibrary.Get().newIntro_quests[2]); break;
			// Sleep-for-duration is switched back on only here, after the sleep quest completes.
			case EventState.goSleepDone: ManagerSingleton<QuestManager>.I().CompleteQuest(EventLibrary.Get().newIntro_quests[2].questData); SystemToggle.Get().sleepForDuration = true; NextState(); break;
			case EventState.endChain: EventChainHelper.EndEC(EventChainType.colaB, this); EventChainHelper.BeginEC(EventChainType.colaC); break;
		}
	}

	/// <summary>
	/// Entering the farm during goToFarm gets the walking fade and moves to enteredFarm as the load
	/// begins, before PlayerFarmLoaded runs.
	/// </summary>
	public override void SceneBeganLoad(SceneTag s) { if (s != SceneTag.playerFarm) { return; } if (GetES() == EventState.goToFarm) { OverrideSceneTransitionForCutscene(); NextState(); } }
	/// <summary>
	/// Badgetown is blocked on every farm load; the arrival cutscene plays only in enteredFarm and
	/// advances to doFarmingQuests after its fade.
	/// </summary>
	public override void PlayerFarmLoaded() { AreaTriggerToScene3.BlockThisScene(SceneTag.newBadgetown_whitebox); if (GetES() == EventState.enteredFarm) { NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().cola_farmArrival); NewCutsceneSystem.instance.endAction_afterFade += NextState; } }

	private void OverrideSceneTransitionForCutscene() {
		ServiceSingleton<GameManager>.I().sceneTransition.enterNormalMode = false;
		ServiceSingleton<GameManager>.I().sceneTransition._fifoTime = 2f;
		ServiceSingleton<GameManager>.I().sceneTransition._modeOfTravel = SceneTransition.TravelMode.simplestWalk;
		ServiceSingleton<GameManager>.I().sceneTransition.fadeMode = FadeInFadeOut.fademode.alpha;
	}

	/// <summary>
	/// Coroutine: meed points at the child named pointAt and walks to the hose stand point; the
	/// coroutine finishes half a second after meed arrives.
	/// </summary>
	public IEnumerator ShowHose() {
		Transform transform = GameObject.Find("pax_MeedStandPointHose").transform;
		NPCController.Get(NPCName.meed).PointAt(transform.Find("pointAt"));
		NPCController.Get(NPCName.meed).WalkToHere(transform, true, true);
		while (!NPCController.Get(NPCName.meed).ReachedTarget()) {
			yield return null;
		}

		yield return new WaitForSeconds(0.5f);
	}

	/// <summary>
	/// After one second, meed stops pointing and walks back to its stand point.
	/// </summary>
	public IEnumerator ReturnMeed_Routine() {
		yield return new WaitForSeconds(1f);
		NPCController.Get(NPCName.meed).PointAt(null);
		NPCController.Get(NPCName.meed).WalkToHere(NPCStatus.Get(NPCName.meed).standPoint.AsTransform(), false, true);
	}

	private void UpdateQuests() {
		switch (GetES()) { case EventState.doFarmingQuests: FarmingQuest_Update(); break; case EventState.doWateringQuest: WateringQuest_Update(); break; case EventState.goSleep: SleepQuest_Update(); break; }
	}

	/// <summary>
	/// Subquest 1 counts as done when precision mode is on or subquest 2 is already complete, so
	/// finishing the later step first does not leave it stuck. The first incomplete index picks the
	/// text to show, and -1 advances the state.
	/// </summary>
	private void FarmingQuest_Update() {
		QuestStatus questByData = ManagerSingleton<QuestManager>.I().GetQuestByData(EventLibrary.Get().cola_farmingQuest.questData);
		if (questByData == null) {
			Debug.LogError("uh oh something went wrongggg where is the farmy quest?");
			return;
		}

		bool landTilled = questByData.SubQuestIsComplete(2);
		questByData.SetManualNum(1, ManagerSingleton<InputController>.I().inPrecisionMode || landTilled ? 1 : 0);
		switch (questByData.IndexOfFirstIncompleteSubQuest()) {
			case -1: NextState(); UI_TutorializedText.End(); break;
			// The arrow's x tracks the hotbar cell holding the item with this id, for both the
			// default and the mouse arrow.
			case 0: questByData.SetManualNum(0, HotbarIsHoe() ? 1 : 0); TTL().hotbarSelect.ShowIfNotShowing(); TTL().hotbarSelect.arrowPos_l[0].x = HotbarPositionOf("a1468c1067c244b28bec4b0fa30d52a8").x; TTL().hotbarSelect.overrideIfMouse.arrowPos_l[0].x = TTL().hotbarSelect.arrowPos_l[0].x; break;
			case 1: TTL().farmMode.ShowIfNotShowing(); break;
			case 2: TTL().tillTheLand.ShowIfNotShowing(); break;
			case 3: TTL().plantTheSeeds.arrowPos_l[0].x = HotbarPositionOf("7488449203ef4df4a97508e5c2bd4e0b").x; TTL().plantTheSeeds.overrideIfMouse.arrowPos_l[0].x = TTL().plantTheSeeds.arrowPos_l[0].x; TTL().plantTheSeeds.ShowIfNotShowing(); break;
		}
	}

	/// <summary>
	/// Returns the cell position divided by the hotbar's x scale. Returns (2000, 2000) when the
	/// hotbar is missing, the item is absent, or no cell exists at that index.
	/// </summary>
	public static Vector2 HotbarPositionOf(string uuid) { if (UI_HotBar.instance == null) { return Vector2.one * 2000f; } int cellIndex = InventoryManager.PlayerInv().GetCellIndexContainingItem(uuid); if (cellIndex == -1) { return Vector2.one * 2000f; } GameObject cell = HelperMonkey.SafeFetch(cellIndex, UI_HotBar.instance.cellsList.items); if (!(cell == null)) { return cell.transform.position / UI_HotBar.instance.transform.localScale.x; } return Vector2.one * 2000f; }

	/// <summary>
	/// False when nothing is selected.
	/// </summary>
	private bool HotbarIsHoe() {
		InventoryCell inventoryCell = ManagerSingleton<InventoryManager>.I().SelectedHotbarItem();
		if (inventoryCell == null) {
			return false;
		}

		return inventoryCell.ItemNameIs("hoe");
	}

	/// <summary>
	/// Shows the water-mode text only while subquest 1 is current and precision mode is off, and
	/// ends the text otherwise. Subquest 1's count is the number of watered tiles with a crop.
	/// </summary>
	private void WateringQuest_Update() {
		QuestStatus questByData = ManagerSingleton<QuestManager>.I().GetQuestByData(EventLibrary.Get().cola_wateringQuest.questData);
		if (questByData == null) {
			return;
		}

		int firstIncomplete = questByData.IndexOfFirstIncompleteSubQuest();
		if (firstIncomplete == 1 && !ManagerSingleton<InputController>.I().inPrecisionMode) { TTL().farmMode_water.ShowIfNotShowing(); } else { UI_TutorializedText.End(); }

		switch (firstIncomplete) {
			case 1: questByData.SetManualNum(1, ManagerSingleton<Stats.Statistics>.I().CountTilesWateredWithCrop()); break;
			case -1: NextState(); UI_TutorializedText.End(); break;
		}
	}

	/// <summary>
	/// Completes only while the clock is in ticks 480 to 489 inclusive. It sets the first subquest
	/// to 1 before advancing.
	/// </summary>
	private void SleepQuest_Update() {
		QuestStatus questByData = ManagerSingleton<QuestManager>.I().GetQuestByData(EventLibrary.Get().newIntro_quests[2].questData);
		if (questByData != null) { if (ServiceSingleton<GameManager>.I().timeOfDayInTicks > 479 && ServiceSingleton<GameManager>.I().timeOfDayInTicks < 490) { questByData.SetManualNum(0, 1); NextState(); } }
	}

	/// <summary>
	/// Adds one to the enum value, e.g. goSleep (7) becomes goSleepDone (8).
	/// </summary>
	private void NextState() { SetES(GetES() + 1); }

	private void Update() {
		if (ServiceSingleton<GameManager>.I().currentState != GameManager.GameState.normal) {
			return;
		}

		// Tilling is switched off at five or more tilled tiles and back on below five, which caps
		// how much land the tutorial lets the player till.
		if (ManagerSingleton<Stats.Statistics>.I().CountTilesTilled() >= 5) {
			SystemToggle.Get().till = false;
		} else {
			SystemToggle.Get().till = true;
		}

		Navigation();
		UpdateQuests();
	}

	private void Navigation() {
		// While Badgetown is blocked, the dontleave trigger from EventChain_NewIntroB's list
		// speaks the tutorial line using the replaceable dialogue group.
		if (AreaTriggerToScene3.SceneBlocked(SceneTag.newBadgetown_whitebox) && Trigger("dontleave", EventChain_NewIntroB.TL())) { DialogueGroup dg = NPCLibrary.Get().autoReplaceDialogue_player_shooable; DialogueHandler.I().JustSpeak_String_SupplyDG(NPCName.playersOwnThoughts, TextLibrary.tutorial_dontLeaveBadgetown, dg); }

		if (Trigger("stairs1", TL()) || Trigger("stairs2", TL()) || Trigger("stairs3", TL())) { DialogueHandler.I().JustSpeak(NPCName.playersOwnThoughts, EventLibrary.Get().newIntro.nonDefaultDialogues[0]); }

		// Guidance from Badgetown to the farm runs only during goToFarm and is ended in every
		// other state.
		if (GetES() == EventState.goToFarm) { NavIf("ColaB", SceneTag.newBadgetown_whitebox, SceneTag.playerFarm, ""); } else { NavigationMagic.End("ColaB"); }
	}

	public TriggerList TL() { return EventLibrary.Get().cola_triggers; }

	/// <summary>
	/// NextState adds one to the current value, so order defines the chain's sequence.
	/// </summary>
	public enum EventState {
		none, //0
		goToFarm, //1
		enteredFarm, //2
		doFarmingQuests, //3
		farmingQuestDone, //4
		doWateringQuest, //5
		wateringQuestDone, //6
		goSleep, //7
		goSleepDone, //8
		endChain, //9
	}
}
