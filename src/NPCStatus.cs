/*
 * Holds the saved per-NPC runtime state: friendship points and stickers, dialogue progress, the
 * hanker gift, follow-baby flags, and where the NPC stands or travels. Statuses are fetched
 * through Get, which asks WorldManager to set up the slot before indexing it by NPC enum value,
 * and are persisted by Save through NPCStatus_Save. Tick drives location: it re-places the NPC
 * when the schedule from Sched changes, then advances the schedule and any journey. Talking goes
 * through GetTalkyOrder, which picks dialogue by priority, while the daily cycle runs BeginDailyos
 * once, then BeginDailyoDay each day, with GetTodaysDialogue recording shown stories.
 */
using System.Collections.Generic;
using OobSave;
using UnityEngine;

public class NPCStatus : ScriptableObject, SaveableClass
{
	public NPCName npc;

	/// <summary>
	/// Only the remainder toward the next sticker; FriendshipEarn subtracts pointsPerSticker
	/// whenever the total reaches it.
	/// </summary>
	public int friendshipPoints;

	public bool met;

	public NPCController npcInScene;

	public NPCController duplicateNpcInScene;

	public NPCController shopNpcInScene;

	/// <summary>
	/// When set, GetTalkyOrder returns it alone, ahead of quests and dailyos; ResumeDailyos clears
	/// it by default.
	/// </summary>
	public DialogueGroup overridenPrimaryDialogue;

	public bool canDanceBarn;

	/// <summary>
	/// True once today's dailyo has been used; BeginDailyoDay only starts a new day's story when
	/// this is true.
	/// </summary>
	public bool dailyoDoneToday;

	public enum DialogueRunningMode
	{
		none,
		dailyo,
		fallback
	}

	/// <summary>
	/// Separate from lastTimeSpokenTo so statistic logging can be throttled while lastTimeSpokenTo
	/// updates on every talk.
	/// </summary>
	public OobletsTime lastTimeSpokenTo_logged;

	public OobletsTime lastTimeSpokenTo;

	/// <summary>
	/// UUIDs of daily stories already shown, appended by GetTodaysDialogue and reset by
	/// BeginDailyos.
	/// </summary>
	public List<string> storyProgress;

	public string currentStoryUuid;

	public DialogueHandler.DialogueStatus[] dialogueStatuses;

	public SceneInfo.StandPoint standPoint;

	public SceneTag currentScene;

	public DialogueRunningMode dialogueRunningMode;

	public NPCSchedule.ScheduleBlocking currentScheduleBlock;

	public NPCSchedule currentSchedule;

	/// <summary>
	/// Its length is the number of stickers earned, which sets the hanker tier and the NextSticker
	/// index.
	/// </summary>
	public int[] stickers;

	/// <summary>
	/// Indexed like the NPC's ooblets in StaticNPCData; a missing or too-short array counts as
	/// enabled.
	/// </summary>
	public bool[] disabledFollowBabies;

	public bool disableFollowBabies;

	public CollectableItem hanker;

	public bool hankerRecieved;

	public float headSwellFactor = 1f;

	public int headSwellTime;

	public int headSwellDay;

	public NPCJourney currentJourney;

	public CollectableItem heldItem;

	/// <summary>
	/// Not serialized; Tick compares the current schedule to it to detect a switch, and it starts
	/// null so the first Tick with a schedule re-places the NPC.
	/// </summary>
	[System.NonSerialized]
	private NPCSchedule lastScheduleTicked;

	public int savedIndex { get; set; }

	public bool isSaved { get; set; }

	public bool isImportantInstance
	{
		get
		{
			return true;
		}
	}

	public void Save(NewSaveManager saveManager)
	{
		new NPCStatus_Save().Save(saveManager, this);
	}

	public CollectableItem RandomHanker()
	{
		// The tier is the sticker count, clamped to the last tier when out of range, e.g. 5
		// stickers with 3 tiers gives tier 2; then one item in that tier is picked uniformly.
		int tier = stickers.Length;
		if (HelperMonkey.OutOfRange(tier, NPCLibrary.Get().hankers.Length))
		{
			tier = NPCLibrary.Get().hankers.Length - 1;
		}
		ItemLibrary.ItemAndAmountGroup group = NPCLibrary.Get().hankers[tier];
		ItemLibrary.ItemAndAmount[] items = group.items;
		return items[Random.Range(0, items.Length)].itm;
	}

	public static NPCStatus Get(NPCName who)
	{
		// SetupNPCStatus runs first so the slot for this enum value exists before the array is
		// read.
		WorldManager worldManager = ManagerSingleton<WorldManager>.I();
		worldManager.SetupNPCStatus(who);
		return worldManager.npcStatuses[(int)who];
	}

	public void Meet()
	{
		// The npcMet statistic is logged only on the first meeting.
		if (!met)
		{
			met = true;
			ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.npcMet);
		}
	}

	public void ForceRefresh()
	{
		// With a schedule, any journey is dropped and block, scene and stand point snap to the
		// block for the current time of day; without one nothing changes.
		if (!(Sched() == null))
		{
			currentJourney = null;
			currentScheduleBlock = Sched().GetCurrentBlock(ServiceSingleton<GameManager>.I().timeOfDayInTicks);
			currentScene = currentScheduleBlock.scene;
			standPoint = currentScheduleBlock.GetStandPoint();
		}
	}

	public void PauseDailyos()
	{
		dialogueRunningMode = DialogueRunningMode.fallback;
	}

	public void ResumeDailyos(bool andClearOverride = true)
	{
		if (andClearOverride)
		{
			overridenPrimaryDialogue = null;
		}
		// Only NPCs whose default running mode is dailyo can resume; others log an error and keep
		// their current mode.
		if (StaticNPCData.Get(npc).defaultRunningMode != DialogueRunningMode.dailyo)
		{
			Debug.LogError("this npc doesn't support dailyo dialogue so cannot be resumed");
		}
		else
		{
			dialogueRunningMode = DialogueRunningMode.dailyo;
		}
	}

	public bool GiveHanker(PlayerInteraction i)
	{
		CollectableItem template = i.hotbarItem.template;
		// Accepted only for the exact hankered item and only once; one item is consumed from the
		// hotbar, the item-get is shown and gift friendship is awarded.
		if (hanker == template && !hankerRecieved)
		{
			hankerRecieved = true;
			i.hotbarItem.ConsumeOne();
			HelperMonkey.I().NewItemGet_NPC(template, npcInScene);
			FriendshipEarn(NumberLibrary.friendshipEarn_gift);
			return true;
		}
		return false;
	}

	public DialogueHandler.DialogueStatus GetDialogueStatus(DialogueGroup dialogueGroup)
	{
		if (dialogueGroup == null)
		{
			Debug.Log("why is this null??");
		}
		if (dialogueGroup.nodes == null)
		{
			Debug.Log("nodes are null for " + dialogueGroup.name);
		}
		// Guarantees a non-null array so the search loop and the push below work.
		if (dialogueStatuses == null || dialogueStatuses.Length == 0)
		{
			dialogueStatuses = new DialogueHandler.DialogueStatus[0];
		}
		for (int i = 0; i < dialogueStatuses.Length; i++)
		{
			// Null entries are skipped; on a hit the group's nodes are re-taught their parent
			// before the stored status is returned.
			if (dialogueStatuses[i] != null && dialogueStatuses[i].dg == dialogueGroup)
			{
				dialogueStatuses[i].dg.TeachNodesAboutParent();
				return dialogueStatuses[i];
			}
		}
		// A new status starts at the group's first node and is appended so the next call finds it.
		DialogueHandler.DialogueStatus dialogueStatus = new DialogueHandler.DialogueStatus(dialogueGroup, dialogueGroup.nodes[0].id);
		dialogueStatuses = HelperMonkey.NewPushToArray(dialogueStatuses, dialogueStatus);
		return dialogueStatus;
	}

	public void FriendshipEarn(int earn)
	{
		// Nothing happens, not even statistics, when the friendship system is toggled off.
		if (SystemToggle.Friendship())
		{
			Stats.Statistics statistics = ManagerSingleton<Stats.Statistics>.I();
			statistics.LogAction(Stats.ActionType.friendshipPointsEarned, earn);
			statistics.LogAction_SpecificDetails(Stats.ActionType.friendshipPointsEarned_specific, (int)npc, earn);
			int pointsBefore = friendshipPoints;
			friendshipPoints += earn;
			bool gotSticker = false;
			// At most one sticker per call: with 100 per sticker, 90 points plus 30 gives 120,
			// leaving 20 and a sticker, while 0 plus 250 leaves 150.
			if (friendshipPoints >= NumberLibrary.pointsPerSticker)
			{
				friendshipPoints -= NumberLibrary.pointsPerSticker;
				gotSticker = true;
				DialogueHandler.I().AddStringReplacer("[stickertalk]", StaticNPCData.Get(npc).stickerMessage_obj);
				DialogueHandler.I().lateTalky = NPCLibrary.Get().hereSticker;
				statistics.LogAction(Stats.ActionType.friendStickerGot);
			}
			ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().friendshipPoints);
			// The HUD gets the points before and the unwrapped sum, plus the leftover only when a
			// sticker was given, otherwise 0.
			ManagerSingleton<UIManager>.I().GetPanel<UI_FriendshipHUD>().Init(pointsBefore, pointsBefore + earn, gotSticker ? friendshipPoints : 0, npc);
		}
	}

	public void DisableFollowBaby(int babyIndex)
	{
		// The array is resized to the NPC's ooblet count, keeping existing flags; an index past
		// that count sets nothing.
		bool[] resized = new bool[StaticNPCData.Get(npc).ooblets.Length];
		if (disabledFollowBabies != null)
		{
			disabledFollowBabies.CopyTo(resized, 0);
		}
		disabledFollowBabies = resized;
		for (int i = 0; i < disabledFollowBabies.Length; i++)
		{
			if (i == babyIndex)
			{
				disabledFollowBabies[i] = true;
			}
		}
	}

	public void EnableFollowBaby(int babyIndex)
	{
		// With no array every baby is already enabled; an out-of-range index changes nothing.
		if (disabledFollowBabies == null)
		{
			return;
		}
		for (int i = 0; i < disabledFollowBabies.Length; i++)
		{
			if (i == babyIndex)
			{
				disabledFollowBabies[i] = false;
			}
		}
	}

	public bool IsFollowBabyEnabled(int index)
	{
		if (disabledFollowBabies == null || disabledFollowBabies.Length <= index)
		{
			return true;
		}
		return !disabledFollowBabies[index];
	}

	public void DestroyNPCInScene()
	{
		if (npcInScene != null)
		{
			Debug.Log("destroying " + npc);
			npcInScene.DestroySelfAndOoblets();
		}
		npcInScene = null;
	}

	public bool NPCHasDaily()
	{
		return dialogueRunningMode == DialogueRunningMode.dailyo && !dailyoDoneToday;
	}

	public void LogStats_SpokenTo()
	{
		// Empty times are seeded well in the past (offset -10000), so the first talk passes the
		// logging cutoff.
		if (lastTimeSpokenTo_logged == null || lastTimeSpokenTo_logged.AsTicks() == 0)
		{
			lastTimeSpokenTo_logged = OobletsTime.OffsetFromNow(-10000);
		}
		if (lastTimeSpokenTo == null || lastTimeSpokenTo.AsTicks() == 0)
		{
			lastTimeSpokenTo = OobletsTime.OffsetFromNow(-10000);
		}
		OobletsTime cutoff = OobletsTime.OffsetFromNow(-180);
		// Statistics are logged only when the last logged talk is before the -180 offset from now;
		// lastTimeSpokenTo is updated on every call.
		if (lastTimeSpokenTo_logged.IsBefore(cutoff))
		{
			if (StaticNPCData.Get(npc).livesInBadgetownByDefault)
			{
				ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.talkedToBadgetownResident);
			}
			ManagerSingleton<Stats.Statistics>.I().LogAction_SpecificDetails(Stats.ActionType.talkedToNPC_specific, (int)npc, 1);
			lastTimeSpokenTo_logged = OobletsTime.Now();
		}
		lastTimeSpokenTo = OobletsTime.Now();
	}

	private DialogueGroup[] SpecialTalkyOrder()
	{
		// polt and patootPerson always use their work dialogue, ahead of any town project talk.
		if (npc == NPCName.polt || npc == NPCName.patootPerson)
		{
			return new DialogueGroup[1] { StaticNPCData.Get(npc).workDialogue };
		}
		DialogueGroup townProjectTalky = GetTownProjectTalky();
		if (townProjectTalky != null)
		{
			return new DialogueGroup[1] { townProjectTalky };
		}
		return null;
	}

	private DialogueGroup GetTownProjectTalky()
	{
		// The first town project that has a talky for this NPC wins.
		for (int i = 0; i < ManagerSingleton<WorldManager>.I().townProjects.Length; i++)
		{
			DialogueGroup talky = ManagerSingleton<WorldManager>.I().townProjects[i].EV().GetTalky(npc);
			if (talky != null)
			{
				return talky;
			}
		}
		return null;
	}

	public QuestStatus MostRecentQuest()
	{
		List<QuestStatus> quests = ManagerSingleton<QuestManager>.I().quests;
		if (quests == null)
		{
			return null;
		}
		// Scanning from the end returns the quest for this NPC that sits latest in the list.
		for (int i = ManagerSingleton<QuestManager>.I().quests.Count - 1; i >= 0; i--)
		{
			if (quests[i].npc == npc)
			{
				return quests[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Priority: world event override, primary override, special order, latest quest's dialogue,
	/// dancebarn when feelLikeBattle, fallback mode, then dailyo; each earlier branch returns a
	/// single group.
	/// </summary>
	public DialogueGroup[] GetTalkyOrder()
	{
		List<DialogueGroup> list = new List<DialogueGroup>();
		DialogueGroup dialogueGroup = WorldEventChain.OverrideDialogue(npc);
		if (dialogueGroup != null)
		{
			return new DialogueGroup[1] { dialogueGroup };
		}
		if (overridenPrimaryDialogue != null)
		{
			return new DialogueGroup[1] { overridenPrimaryDialogue };
		}
		DialogueGroup[] specialOrder = SpecialTalkyOrder();
		if (specialOrder != null)
		{
			return specialOrder;
		}
		if (MostRecentQuest() != null && MostRecentQuest().questData.dialogue_ifApplicable != null)
		{
			// Quest placeholders are filled in before the quest's dialogue is handed back.
			DialogueHandler.I().QuestStringReplacer(MostRecentQuest());
			return new DialogueGroup[1] { MostRecentQuest().questData.dialogue_ifApplicable };
		}
		if (npcInScene != null && npcInScene.feelLikeBattle)
		{
			// The dancebarn line is chosen by enum value modulo the count, e.g. value 7 with 3
			// dialogues gives index 1.
			int index = (int)npc % NPCLibrary.Get().dancebarnDialogues.Length;
			return new DialogueGroup[1] { NPCLibrary.Get().dancebarnDialogues[index] };
		}
		if (dialogueRunningMode == DialogueRunningMode.fallback)
		{
			return new DialogueGroup[1] { GetFallbackDialogue() };
		}
		if (dialogueRunningMode == DialogueRunningMode.dailyo)
		{
			DailyoTalkyOrder(list);
		}
		// Only reached with an empty list when the mode is none, since DailyoTalkyOrder always
		// adds an entry.
		if (list.Count == 0)
		{
			list.Add(NPCLibrary.Get().fallbackDialogue);
		}
		return list.ToArray();
	}

	private void DailyoTalkyOrder(List<DialogueGroup> list)
	{
		// The first talk of the day reports DailyoDone to WorldManager and uses today's dialogue;
		// later talks show the friendship HUD and fall back.
		if (!dailyoDoneToday)
		{
			ManagerSingleton<WorldManager>.I().DailyoDone(this);
			list.Add(GetTodaysDialogue());
		}
		else
		{
			UI_FriendshipHUD.TalkingToDailyNPC(npc, friendshipPoints);
		}
		if (list.Count == 0)
		{
			list.Add(GetFallbackDialogue());
		}
	}

	public int NextSticker()
	{
		// Cycles through the liked stickers by earned count, e.g. 4 earned and 3 liked gives index
		// 1.
		int index = stickers.Length % StaticNPCData.Get(npc).stickersILike.Length;
		return StaticNPCData.Get(npc).stickersILike[index];
	}

	public void EarnSticker(int sticker)
	{
		if (stickers == null)
		{
			stickers = new int[0];
		}
		stickers = HelperMonkey.NewPushToArray(stickers, sticker);
	}

	private DialogueGroup GetFallbackDialogue()
	{
		if (StaticNPCData.Get(npc).dialogueCollection != null)
		{
			return StaticNPCData.Get(npc).dialogueCollection.GetFallbackDialogue();
		}
		return null;
	}

	public void SetOverrideScheduleTo(NPCSchedule to)
	{
		currentSchedule = to;
	}

	public void BeginDailyos(bool overrideToFallback = false)
	{
		// The fallback option only switches mode; otherwise progress is reset and dailyoDoneToday
		// is set true so BeginDailyoDay starts the first story.
		if (overrideToFallback)
		{
			dialogueRunningMode = DialogueRunningMode.fallback;
			return;
		}
		dialogueRunningMode = DialogueRunningMode.dailyo;
		storyProgress = new List<string>();
		dailyoDoneToday = true;
		BeginDailyoDay();
	}

	public StaticNPCData.NPCStory GetTodaysDailyo(bool ignoreCurrentUuid = false)
	{
		return StaticNPCData.Get(npc).dialogueCollection.GetTodaysDailyo(storyProgress, currentStoryUuid, ignoreCurrentUuid);
	}

	public DialogueGroup GetTodaysDialogue()
	{
		StaticNPCData.NPCStory todaysDailyo = GetTodaysDailyo();
		// Half the time, once some story has been shown and today's story is not a quest, a
		// non-zero reaction is inserted into the auto-replace dialogue; that path records no
		// progress.
		if (HelperMonkey.PercentBasedChance(50f) && storyProgress != null && storyProgress.Count > 0 && todaysDailyo.nodeType != StaticNPCData.NPCStory.type.quest)
		{
			DialogueCollection.ReactionType reactionalDailyo = DialogueCollection.Get(npc).GetReactionalDailyo();
			if (reactionalDailyo != 0)
			{
				DialogueHandler.I().AddStringReplacer("[autoReplace]", (string)DialogueCollection.Get(npc).GetReaction(reactionalDailyo).DialogueObj(npc));
				return NPCLibrary.Get().autoReplaceDialogue;
			}
		}
		// Quest stories return the quest's dialogue without adding to storyProgress.
		if (todaysDailyo.nodeType == StaticNPCData.NPCStory.type.quest)
		{
			return todaysDailyo.quest.questData.dialogue_ifApplicable;
		}
		DialogueGroup dg = todaysDailyo.dg;
		if (storyProgress == null)
		{
			storyProgress = new List<string>();
		}
		// Only plain stories reach here, so storyProgress grows by one UUID per story shown.
		storyProgress.Add(todaysDailyo.UUID());
		return dg;
	}

	internal void HeldItemGot(CollectableItem itm)
	{
		heldItem = itm;
		if (npcInScene != null)
		{
			npcInScene.RenderHeldItem(heldItem);
		}
	}

	internal bool TalkedToRecently(int x)
	{
		// Never spoken to means false; otherwise true unless the last talk is before now offset by
		// -(x * 60).
		if (lastTimeSpokenTo == null || lastTimeSpokenTo.AsTicks() == 0)
		{
			return false;
		}
		OobletsTime cutoff = OobletsTime.OffsetFromNow(-(x * 60));
		if (lastTimeSpokenTo.IsBefore(cutoff))
		{
			return false;
		}
		return true;
	}

	public bool HasInitQuest()
	{
		return false;
	}

	public void BeginDailyoDay()
	{
		// Runs only for dailyo NPCs whose daily was used; picks today's story ignoring the stored
		// UUID, stores its UUID, and starts its quest unless QuestManager already has it.
		if (StaticNPCData.Get(npc).IsDailyoNPC() && dailyoDoneToday)
		{
			dailyoDoneToday = false;
			StaticNPCData.NPCStory todaysDailyo = GetTodaysDailyo(ignoreCurrentUuid: true);
			currentStoryUuid = todaysDailyo.UUID();
			if (todaysDailyo.nodeType == StaticNPCData.NPCStory.type.quest && ManagerSingleton<QuestManager>.I().GetQuestByData(todaysDailyo.quest.questData) == null)
			{
				ManagerSingleton<QuestManager>.I().InitiateQuest(npc, todaysDailyo.quest);
			}
		}
	}

	public void NextStory()
	{
	}

	public NPCSchedule.ScheduleBlocking GetCurrentScheduleBlock()
	{
		// Without a stored block, the block for the current time is computed but not stored.
		if (currentScheduleBlock == null)
		{
			return Sched().GetCurrentBlock(ServiceSingleton<GameManager>.I().timeOfDayInTicks);
		}
		return currentScheduleBlock;
	}

	public string GetCurrentStandHook()
	{
		// Always recomputed from the schedule at the current time, not taken from
		// currentScheduleBlock.
		return Sched().GetCurrentBlock(ServiceSingleton<GameManager>.I().timeOfDayInTicks).standHook;
	}

	public Transform FetchSpawnHook(SceneTag scene)
	{
		// During an unfinished journey the NPC spawns at its segment start for the loaded scene
		// instead of the stand hook.
		if (currentJourney != null && !currentJourney.journeyCompleted)
		{
			return currentJourney.GetSegmentStartPoint_SceneLoaded(scene);
		}
		string currentStandHook = GetCurrentStandHook();
		return SceneDataLibrary.Get().GetSceneInfo(scene).GetStandHook(currentStandHook);
	}

	public bool IsJourneying()
	{
		if (currentJourney != null && !currentJourney.journeyCompleted)
		{
			return true;
		}
		return false;
	}

	public NPCSchedule Sched()
	{
		// This one tinstle schedule reference is discarded so the default schedule applies; then
		// the order is override schedule, null for nobody, static default.
		if (npc == NPCName.tinstle && currentSchedule != null && currentSchedule.referenceUUID == "312dd1a5c670fe74e9ced280aecefa71")
		{
			currentSchedule = null;
		}
		if (currentSchedule != null)
		{
			return currentSchedule;
		}
		if (npc == NPCName.nobody)
		{
			return null;
		}
		StaticNPCData staticNPCData = StaticNPCData.Get(npc);
		if (!(staticNPCData == null))
		{
			return staticNPCData.GetDefaultSchedule();
		}
		return null;
	}

	public void Tick()
	{
		NPCSchedule schedule = Sched();
		// A changed schedule, including the first non-null one, re-places the NPC before the
		// schedule ticks.
		if (schedule != lastScheduleTicked)
		{
			ResetNPCLocation();
		}
		if (schedule != null)
		{
			schedule.TickSchedule(ServiceSingleton<GameManager>.I().timeOfDayInTicks, npc, this);
		}
		lastScheduleTicked = schedule;
		if (currentJourney != null)
		{
			currentJourney.Tick(npcInScene);
			// A journey is dropped right after the tick that completes it.
			if (currentJourney.journeyCompleted)
			{
				currentJourney = null;
			}
		}
	}

	private void ResetNPCLocation()
	{
		ForceRefresh();
	}

	public NPCController.BehaviourType WhatShouldNPCBeDoing()
	{
		// Priority: battle, unfinished journey, standing when no scene instance, then the stand
		// type of the hook at standPoint.
		if (BattleHandler.currentlyInBattle && BattleHandler.npcInBattle != null && BattleHandler.npcInBattle.whom == npc)
		{
			return NPCController.BehaviourType.inBattle;
		}
		if (currentJourney != null && !currentJourney.journeyCompleted)
		{
			return NPCController.BehaviourType.journey;
		}
		if (npcInScene == null)
		{
			return NPCController.BehaviourType.standing;
		}
		InteractionHook interactionHook = InteractionHook.Find(standPoint);
		if (interactionHook != null)
		{
			switch (interactionHook.standType)
			{
			case InteractionHook.StandType.wander:
				return NPCController.BehaviourType.wander;
			case InteractionHook.StandType.wanderRun:
				return NPCController.BehaviourType.wanderRun;
			case InteractionHook.StandType.gamerScurry:
				return NPCController.BehaviourType.gamerScurry;
			}
		}
		return NPCController.BehaviourType.standing;
	}

	public NPCStatus Clone()
	{
		return Object.Instantiate(this);
	}

	public Transform FindShooPoint()
	{
		return new GameObject().transform;
	}

	public bool BeginJourney(SceneTag to, SceneTag from, string sceneHookFrom, string sceneHookTo)
	{
		// A journey is looked up from-to first, then to-from and reversed; the NPC works on a
		// clone of the library journey.
		if (to == SceneTag.notApplicable || from == SceneTag.notApplicable)
		{
			return false;
		}
		NPCJourney journey = SceneDataLibrary.Get().FindJourney(from, to);
		bool reversed = false;
		if (journey == null)
		{
			journey = SceneDataLibrary.Get().FindJourney(to, from);
			reversed = true;
		}
		if (journey == null)
		{
			Debug.LogWarning("no journey found to " + to.ToString() + " from " + from.ToString() + "(" + npc.ToString() + ")");
			return false;
		}
		currentJourney = journey.Clone();
		if (reversed)
		{
			currentJourney.Reverse();
		}
		currentJourney.sceneHookFrom = sceneHookFrom;
		currentJourney.sceneHookTo = sceneHookTo;
		currentJourney.whoIsJourneying = npc;
		// A live NPC switches behaviour and facing at once rather than waiting for a tick.
		if (npcInScene != null)
		{
			npcInScene.SwitchState(WhatShouldNPCBeDoing());
			npcInScene.SetFaceToInteractionHook();
		}
		return true;
	}

	public void DebugGUI()
	{
		// Hue is the enum position over the count of names, e.g. value 3 of 12 names gives hue
		// 0.25.
		string hex = RainbowText.ColorToHex(Color.HSVToRGB((int)npc * 1f / ((float)System.Enum.GetNames(typeof(NPCName)).Length * 1f), 1f, 0.55f));
		string colorTag = "<color=hex>text</color>".Replace("hex", hex);
		GUILayout.BeginVertical();
		GUILayout.Box(colorTag.Replace("text", npc.ToString()));
		GUILayout.Box(colorTag.Replace("text", currentScene.ToString()));
		GUILayout.EndVertical();
	}
}
