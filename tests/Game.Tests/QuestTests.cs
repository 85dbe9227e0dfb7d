using System;
using System.Collections.Generic;
using Badges;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J37–J44: story chains and quests, daily challenges, order boards, dialogue, NPC life, mail, badges, town projects.</summary>
[Collection("engine")]
public class QuestTests
{
	/// <summary>A new game (World.NewGame) plus the popups a finished quest opens.</summary>
	static void Running()
	{
		World.NewGame();
		RewardPanels();
	}

	/// <summary>The alert and reward popups a finished quest opens.</summary>
	static void RewardPanels()
	{
		Panel<UI_GenericModal>((root, modal) => modal.randomizedColors = new[] { Color.white });
		Panel<UI_JunkGet_Simple>((root, junk) =>
		{
			GameObject panel = root.transform.Find("panel").gameObject;
			junk.circle = World.Child<RectTransform>(panel, "circle");
			junk.creatureNameBox = World.Child<RectTransform>(panel, "creatureNameBox");
			junk.quantity_text = World.Child<TextMeshProUGUI>(World.Child<RectTransform>(panel, "quantity").gameObject, "quantity_text");
			junk.headerTexts = new TMP_Text[4];
			for (int i = 0; i < 4; i++)
			{
				junk.headerTexts[i] = World.Child<TextMeshProUGUI>(panel, "header" + i);
			}
			junk.descriptionOfItem = Contained(panel, "descriptionOfItem");
			junk.itemName_text = Contained(panel, "itemName_text");
			junk.uiMeshes = World.Child<UI_List>(panel, "uiMeshes");
			junk.uiMeshes.sourceItem = World.Child<RenderUIMesh>(junk.uiMeshes.gameObject, "mesh").gameObject;
		});
		Panel<UI_BetterLittleAlert>((root, alert) =>
		{
			alert.colors = new[] { new NumberLibrary.ColourPairing(), new NumberLibrary.ColourPairing() };
			alert.listy = World.Child<UI_ListTypeB>(root, "list");
			GameObject item = new GameObject("alert", typeof(RectTransform), typeof(CanvasGroup));
			item.transform.SetParent(alert.listy.transform, false);
			GameObject box = new GameObject("box", typeof(RectTransform), typeof(Image));
			box.transform.SetParent(item.transform, false);
			World.Child<TextMeshProUGUI>(box, "n");
			World.Child<Image>(box, "sprite");
			World.Child<Image>(item, "box_bg");
			alert.listy.prefab = item;
		});
	}

	static UI_LinearMeter Meter(GameObject parent, string name)
	{
		UI_LinearMeter meter = World.Child<UI_LinearMeter>(parent, name);
		meter.meterImg = World.Child<Image>(meter.gameObject, "fill");
		return meter;
	}

	static ContainedText Contained(GameObject parent, string name)
	{
		ContainedText text = World.Child<ContainedText>(parent, name);
		text.textComponent = World.Child<TextMeshProUGUI>(text.gameObject, "text");
		text.container = (RectTransform)text.transform;
		return text;
	}

	/// <summary>The player takes each reward the open popup shows, as its confirm button does.</summary>
	static void TakeRewards()
	{
		Assert.True(Host.RunUntil(() => UI_JunkGet_Simple.instance != null && !UI_JunkGet_Simple.instance.opening, 300));
		Assert.True(Host.RunUntil(() =>
		{
			if (UI_JunkGet_Simple.ClosedOrClosing())
			{
				return true;
			}
			UI_JunkGet_Simple.instance.GetItems();
			return false;
		}, 600));
	}

	/// <summary>Registers panel T's prefab with an empty open/close tween, as a panel prefab carries one.</summary>
	static void Panel<T>(Action<GameObject, T> build = null) where T : UI_Panel
	{
		World.RegisterPanel<T>((root, panel) =>
		{
			panel.tweenTemplates = ScriptableObject.CreateInstance<UIPanelTween>();
			panel.tweenTemplates.tweens = new UIPanelTween.Tween[0];
			build?.Invoke(root, panel);
		});
	}

	static QuestStatus Quest(Reward reward, params SubQuest[] subQuests)
	{
		QuestData data = ScriptableObject.CreateInstance<QuestData>();
		data.autoComplete = true;
		data.shortDescription = "[useCurSubquest]";
		data.subQuests = subQuests;
		data.reward = new[] { reward };
		QuestStatus quest = ScriptableObject.CreateInstance<QuestStatus>();
		quest.questData = data;
		return quest;
	}

	// J37: a quest whose sub-quests are all done completes itself on the next tick and gives its reward.
	[Fact]
	public void CompletingAQuestsSubQuestsCompletesItAndGivesItsReward()
	{
		Running();
		Reward unlock = new Reward { rewardType = Reward.RewardType.customUnlock, customUnlockType = Reward.CustomUnlock.reconstitooterLvl2 };
		SubQuest metMayor = new SubQuest { type = SubQuest.SubQuestType.custom, customRequirement = "metTheMayor" };
		SubQuest talked = new SubQuest { type = SubQuest.SubQuestType.manual, desiredNumber = 2 };
		QuestStatus quest = QuestManager.I().InitiateQuest(NPCName.arah, Quest(unlock, metMayor, talked), true);

		QuestManager.I().LogCustomQuestEvent("MetTheMayor");
		quest.SetManualNum(1, 1);
		QuestManager.I().Tick();
		Assert.Contains(quest, QuestManager.I().quests);
		Assert.Equal(1, quest.IndexOfFirstIncompleteSubQuest());

		quest.SetManualNum(1, 2);
		QuestManager.I().Tick();
		Assert.DoesNotContain(quest, QuestManager.I().quests);
		Assert.All(quest.subquestStatuses, s => Assert.True(s.done));
		Assert.True(Host.RunUntil(() => WorldManager.I().reconstitooterLvl == 2, 200));
	}

	// J38: the day's challenges come from the finished templates, one per difficulty, and one
	// completes from logged actions (earlier actions do not count).
	[Fact]
	public void DailyChallengesArePickedPerDifficultyAndCompleteFromLoggedActions()
	{
		Running();
		Stats.Statistics stats = Stats.Statistics.I();
		stats.LogAction(Stats.ActionType.tileTilled, 5);
		QuestManager.I().BeginDailyChallenges();

		QuestManager.DailyChallenge[] today = QuestManager.I().dailyChallenges;
		Assert.Equal(new[] { "dc-tillTiles", "dc-fillCan", "dc-winBattles" }, Array.ConvertAll(today, d => d.template.referenceUUID));
		Assert.Equal(new[] { 3, 2, 1 }, Array.ConvertAll(today, d => d.quest.SubQuests()[0].desiredNumber));
		Assert.All(today, d => Assert.Contains(d.quest, QuestManager.I().quests));

		stats.LogAction(Stats.ActionType.tileTilled, 2);
		QuestManager.I().Tick();
		Assert.False(today[0].totallyComplete);
		stats.LogAction(Stats.ActionType.tileTilled);
		QuestManager.I().Tick();
		Assert.True(today[0].totallyComplete);
		Assert.DoesNotContain(today[0].quest, QuestManager.I().quests);
		Assert.Equal(5, today[0].GetReward().quantity);
		TakeRewards();
		Assert.Equal(5, InventoryManager.I().sparklePoints.amt);

		// A new day drops the unfinished ones without reward.
		QuestManager.I().BeginDailyChallenges();
		Assert.Equal(3, QuestManager.I().quests.Count);
		Assert.DoesNotContain(today[1].quest, QuestManager.I().quests);
	}

	// J44: a project becomes available, items deposited toward it count, and completing it
	// unlocks what it names (here the Plenny's order board).
	[Fact]
	public void TownProjectCountsDepositedItemsAndUnlocksOnCompletion()
	{
		Running();
		TownProjectState plennys = TownProjectState.Get(TownProjects.TownProjectTag.threePlennysOrders);
		Assert.False(SystemToggle.PlennysIsActive());
		plennys.MakeAvailable();
		Assert.True(SystemToggle.PlennysIsActive());
		plennys.Begin();
		Assert.Equal(TownProjects.TownProjectStatus.active, plennys.Status);

		CollectableItem teacup = AssetRegistry.Load<CollectableItem>("Assets/Data/Items/Teacup.asset");
		InventoryManager.PlayerInv().Add(teacup, 2, false);
		plennys.Deposit().Add(teacup, 1);
		Assert.False(plennys.CanBeActivated());
		plennys.Deposit().Add(teacup, 1);
		Assert.True(plennys.CanBeActivated());

		int tasksDone = Stats.Statistics.I().GetCountOfAction(Stats.ActionType.tinstleTaskCompleted);
		plennys.BeDone();
		Assert.True(plennys.IsDone());
		Assert.False(plennys.CanBeActivated());
		Assert.Equal(tasksDone + 1, Stats.Statistics.I().GetCountOfAction(Stats.ActionType.tinstleTaskCompleted));
		// The cost is paid from the deposit; what the player still carries stays.
		Assert.Equal(0, plennys.Deposit().NumberOfThisItem(teacup));
		Assert.Equal(2, InventoryManager.PlayerInv().NumberOfThisItem(teacup));
	}

	// J42: sent mail waits in the list and reaches the mailbox on its delivery day from 6am.
	[Fact]
	public void SentMailArrivesInTheMailboxOnTheNextMorning()
	{
		Running();
		GameObject box = new GameObject("mailbox");
		box.SetActive(false);
		MailBox mailBox = box.AddComponent<MailBox>();
		GameManager.I().timeOfDayInTicks = 600;
		SendableMailData letter = ScriptableObject.CreateInstance<SendableMailData>();
		SentMail sent = SentMail.SendMailMessage(letter, "The Mayor");
		Assert.Contains(sent, InventoryManager.I().mail2);
		Assert.False(mailBox.MailCanBeCollected());

		GameManager.I().day = sent.deliverOnDay;
		GameManager.I().timeOfDayInTicks = 300;
		Assert.False(mailBox.MailCanBeCollected());
		GameManager.I().timeOfDayInTicks = 360;
		Assert.True(mailBox.MailCanBeCollected());
	}


	// J37: the new game spawns the always-on story chains, and finishing a chain's quest moves
	// that chain's state (the hill's statue-piece hunt leads on to assembling the statue).
	[Fact]
	public void NewGameCreatesTheStoryChainsAndAFinishedQuestMovesOne()
	{
		Running();
		List<WorldEventChain> chains = WorldManager.I().currentEventChains;
		Assert.Contains(chains, c => c is EventChain_PantsabearHill);
		Assert.Contains(chains, c => c is EventChain_StoryFinale);
		Assert.True(GameManager.I().eventChains[(int)EventChainType.pantsabearHill]);
		Assert.NotEqual(EventChain_PantsabearHill.EventState.assembleStatuePieces, QuestManager.I().pantsabearHill_state);

		QuestStatus hunt = QuestManager.I().InitiateQuest(NPCName.nobody, EventLibrary.Get().pbh_findStatuePieces, true);
		QuestManager.I().CompleteQuest(hunt);
		Assert.Equal(EventChain_PantsabearHill.EventState.assembleStatuePieces, QuestManager.I().pantsabearHill_state);
	}

	// J39: at noon the board posts the day's orders; an accepted order can't be delivered
	// without its items, and delivering them takes the items and pays the order's price.
	[Fact]
	public void NoonPostsPlennysOrdersAndDeliveringOnePays()
	{
		Running();
		WorldManager.I().questBoardQuests.Clear();
		CollectableItem teacup = AssetRegistry.Load<CollectableItem>("Assets/Data/Items/Teacup.asset");
		QuestLibrary.Get().plennysItems_tier1 = new[] { teacup };
		GameManager.I().timeOfDayInTicks = 360;
		WorldManager.I().Tick(true, false);
		Assert.Equal(4, WorldManager.I().questBoardQuests.Count);
		QuestBoardQuest order = WorldManager.I().questBoardQuests[0];
		CollectableItem wanted = order.wanted_itm[0];
		Assert.Equal(teacup, wanted);
		Assert.True(order.payment > 0);
		Assert.True(order.CanBeAccepted());

		order.Accept();
		Assert.Contains(order.generatedQuest, QuestManager.I().quests);
		Assert.False(order.CanBeFulfilled());
		InventoryManager.PlayerInv().Add(wanted, order.wanted_amt[0], false);
		Assert.True(order.CanBeFulfilled());

		int money = InventoryManager.I().money;
		order.Complete();
		Assert.DoesNotContain(order, WorldManager.I().questBoardQuests);
		Assert.Equal(0, InventoryManager.PlayerInv().NumberOfThisItem(wanted));
		TakeRewards();
		Assert.Equal(money + order.payment, InventoryManager.I().money);
	}

	// J41: at the day's first tick one befriendable villager hankers for an item; handing it over
	// pays friendship once (a second try is refused), and 80 points turn into a sticker.
	[Fact]
	public void MorningHankerIsChosenAndGivingItRaisesFriendshipOnce()
	{
		Running();
		Panel<UI_FriendshipHUD>((root, hud) =>
		{
			GameObject panel = root.transform.Find("panel").gameObject;
			hud.portrait = World.Child<Image>(panel, "portrait");
			hud.fastMeter = Meter(panel, "fastMeter");
			hud.slowMeter = Meter(panel, "slowMeter");
			hud.npcName = new TMP_Text[] { World.Child<TextMeshProUGUI>(panel, "npcName0"), World.Child<TextMeshProUGUI>(panel, "npcName1") };
			hud.npcName_container = Contained(panel, "npcName_container");
			hud.tooltip = World.Child<CanvasGroup>(panel, "tooltip");
			ContainedText tip = hud.tooltip.gameObject.AddComponent<ContainedText>();
			tip.textComponent = World.Child<TextMeshProUGUI>(hud.tooltip.gameObject, "t");
			tip.container = (RectTransform)hud.tooltip.transform;
			hud.poof = World.Child<ParticleSystem>(panel, "poof");
			World.Child<NewNewTest>(panel, "wobble");
		});
		// A save where the printy press is done: friendship is switched on.
		TownProjectState.Get(TownProjects.TownProjectTag.printyPress).status = TownProjects.TownProjectStatus.done;
		GameManager.I().timeOfDayInTicks = 1;
		WorldManager.I().Tick(true, false);
		Assert.Equal(new[] { NPCName.arah }, WorldManager.I().hankerNPCs);
		NPCStatus arah = NPCStatus.Get(NPCName.arah);
		Assert.NotNull(arah.hanker);

		GameObject npc = new GameObject("arah");
		arah.npcInScene = npc.AddComponent<NPCController>();
		arah.npcInScene.neck = npc.transform;
		InventoryManager.PlayerInv().Add(arah.hanker, 2, false);
		PlayerInteraction give = new PlayerInteraction(null, InventoryManager.PlayerInv().GetCellContainingItem(arah.hanker), 1);
		Assert.True(arah.GiveHanker(give));
		Assert.Equal(30, arah.friendshipPoints);
		Assert.Equal(1, InventoryManager.PlayerInv().NumberOfThisItem(arah.hanker));
		Assert.False(arah.GiveHanker(give));
		Assert.Equal(30, arah.friendshipPoints);

		arah.FriendshipEarn(50);
		Assert.Equal(0, arah.friendshipPoints);
		Assert.Equal(1, Stats.Statistics.I().GetCountOfAction(Stats.ActionType.friendStickerGot));
	}

	// J43: a logged action that reaches a badge's target marks it achieved; handing the badge over
	// records it, reports the platform achievement and pays its wishies (zowies).
	[Fact]
	public void LoggedActionsEarnABadgeWhoseHandOverPaysWishiesAndTheAchievement()
	{
		Running();
		BadgeObject farming = ScriptableObject.CreateInstance<BadgeObject>();
		farming.tag = BadgeTag.farmingIII;
		farming.amount = 2;
		farming.sparklesReward = new[] { new Reward { rewardType = Reward.RewardType.item, item = ItemLibrary.Get().zowie, quantity = 3 } };
		BadgeLibrary.Get().badges = new[] { farming };
		BadgeLibrary.Get().usedBadges_new2 = new[] { BadgeTag.farmingIII };

		Stats.Statistics.I().LogAction(Stats.ActionType.plennysOrderComplete);
		Assert.False(BadgeManager.I().BadgeIsAchieved(BadgeTag.farmingIII));
		Stats.Statistics.I().LogAction(Stats.ActionType.plennysOrderComplete);
		Assert.True(BadgeManager.I().BadgeIsAchieved(BadgeTag.farmingIII));
		Assert.False(BadgeManager.I().BadgeIsGot(BadgeTag.farmingIII));

		BadgeManager.I().StartCoroutine(BadgeManager.I().EarnBadge_Routine(BadgeTag.farmingIII));
		TakeRewards();
		Assert.True(BadgeManager.I().BadgeIsGot(BadgeTag.farmingIII));
		Assert.Equal(3, InventoryManager.I().sparklePoints.amt);
		LaundryBear.ServiceLocator.TryGetService(out LaundryBear.PlatformServices.Steam.SteamPlatform steam);
		Assert.Equal(100, steam.GetAchievementProgress("farmingIII"));
	}
	/// <summary>
	/// An NPC's speech bubble (UI_DialogueBubble_NPC): the bubble root, the scrolling text, the
	/// name labels and the reply list whose rows carry a label and a button.
	/// </summary>
	static void NPCBubble()
	{
		Panel<UI_DialogueBubble_NPC>((root, bubble) =>
		{
			GameObject panel = root.transform.Find("panel").gameObject;
			bubble.bubbleRoot = World.Child<RectTransform>(panel, "bubble");
			bubble.scrollingText = World.Child<TextMeshProUGUI>(bubble.bubbleRoot.gameObject, "text").gameObject.AddComponent<NewScrollingText>();
			bubble.nameContainer = Contained(bubble.bubbleRoot.gameObject, "name");
			bubble.characterName = new TMP_Text[] { World.Child<TextMeshProUGUI>(panel, "name0"), World.Child<TextMeshProUGUI>(panel, "name1") };
			bubble.responsesList = World.Child<UI_List>(panel, "responses");
			GameObject row = new GameObject("response", typeof(RectTransform));
			row.transform.SetParent(bubble.responsesList.transform, false);
			Contained(row, "label");
			World.Child<AltButtonJuice2>(row, "button");
			bubble.responsesList.sourceItem = row;
			StayOnScreenElement sos = root.AddComponent<StayOnScreenElement>();
			sos.moveableRectTr = sos.sizeRectTr = bubble.bubbleRoot;
		});
	}

	static DialogueGroup.DialogueNode Node(int id, DialogueGroup.NodeType type, string text, params int[] to)
	{
		return new DialogueGroup.DialogueNode(null, type, id) { text = text, dontLocalize = true, connections = Array.ConvertAll(to, c => new DialogueGroup.Connection(c)) };
	}

	static void Confirm()
	{
		Rewired.Player pad = InputController.I().Controller();
		pad.SetButton(RewiredConsts.Action.Select, true);
		Host.Frame();
		pad.SetButton(RewiredConsts.Action.Select, false);
		Host.Frame();
	}

	// J40: talking to a villager walks the player over, shows her line with its replacements and
	// the reply choices; the chosen reply leads to its own line, and the end node closes the talk,
	// back in normal play, with the villager met and the talk counted.
	[Fact]
	public void TalkingToAVillagerRunsHerLinesAndTheChosenReply()
	{
		Running();
		NPCBubble();
		World.RegisterPlayer();
		Player.instance = UnityEngine.Object.Instantiate(DataLibrary.Get().playerPrefab2).GetComponent<Player>();
		GameObject rig = new GameObject("CameraRig");
		CameraLerp lerp = rig.AddComponent<CameraLerp>();
		lerp.pitchController = lerp.twistController = World.Child<Transform>(rig, "pitch");
		GameObject cam = new GameObject("Main Camera", typeof(Camera));
		cam.tag = "MainCamera";
		cam.transform.SetParent(lerp.pitchController, false);
		lerp.cameraTransform = cam.transform;
		new GameObject("LightingSystem").AddComponent<LightingSystem>().manualControl = true;

		AssetRegistry.RegisterPrefab("Assets/Prefabs/NPCs/arah.prefab", delegate(GameObject root)
		{
			root.AddComponent<UnityEngine.AI.NavMeshAgent>();
			root.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { name = "npc" };
			NPCController npc = root.AddComponent<NPCController>();
			npc.neck = World.Child<Transform>(root, "neck");
			npc.head = World.Child<Transform>(npc.neck.gameObject, "head");
			World.Child<Transform>(root, "rightHand");
		});
		AssetRegistry.RegisterPrefab("Assets/Prefabs/DailyoIndicator.prefab", root =>
		{
			DailyoIndicator indicator = root.AddComponent<DailyoIndicator>();
			indicator.sprite = World.Child<SpriteRenderer>(root, "sprite").gameObject;
			indicator.sprite.AddComponent<SinScaleAnimate>();
		});
		StaticNPCData.Get(NPCName.arah).prefab = AssetRegistry.Load<GameObject>("Assets/Prefabs/NPCs/arah.prefab");
		GameObject hook = new GameObject("arahHook");
		hook.transform.position = new Vector3(0, 0, 4);
		Host.Frame();
		NPCController arah = WorldManager.I().InstanceNPC(NPCName.arah, hook.transform, false, false);

		// The hankerbot project (not yet built) that talking checks for.
		TownProjects.TownProject hankerbot = ScriptableObject.CreateInstance<TownProjects.TownProject>();
		hankerbot.tag = TownProjects.TownProjectTag.hankerbot;
		UnlockLibrary.Get().townProjects[(int)hankerbot.tag] = hankerbot;
		DialogueGroup chat = ScriptableObject.CreateInstance<DialogueGroup>();
		chat.nodes = new[]
		{
			Node(0, DialogueGroup.NodeType.dialogue, "Hi [PLAYERNAME]! Seen my [thing]?", 1, 2),
			Node(1, DialogueGroup.NodeType.response, "Yes", 3),
			Node(2, DialogueGroup.NodeType.response, "No", 4),
			Node(3, DialogueGroup.NodeType.dialogue, "Great!", 5),
			Node(4, DialogueGroup.NodeType.dialogue, "Oh well.", 5),
			Node(5, DialogueGroup.NodeType.dialogueAction, "ok"),
		};
		chat.nodes[5].action = DialogueGroup.DialogueAction.endDialogue;
		DialogueHandler.I().OverridePrimaryDialogue(chat, NPCName.arah);
		DialogueHandler.I().AddStringReplacer("[thing]", "teacup");
		NPCStatus status = NPCStatus.Get(NPCName.arah);
		Assert.False(status.met);

		PlayerInteraction talk = new PlayerInteraction(arah.GetComponent<Interactable>(), null, 0);
		talk.DetermineAction();
		talk.TryToTriggerActionMethod();
		Assert.Equal(GameManager.GameState.dialogue, GameManager.I().currentState);
		Assert.True(Host.RunUntil(() => UI_DialogueBubble_NPC.instance != null, 600));
		UI_DialogueBubble_NPC bubble = UI_DialogueBubble_NPC.instance;
		// Confirm shows the whole line at once.
		Confirm();
		Assert.True(bubble.scrollingText.IsComplete());
		Assert.Equal("Hi " + InventoryManager.I().PlayerName + "! Seen my teacup?", bubble.scrollingText.GetComponent<TMP_Text>().text);
		Assert.True(status.met);
		Host.Frame();
		Assert.Equal(2, bubble.responsesList.items.Length);

		// Plain confirm does not pick for the player while there is a choice.
		Confirm();
		Assert.Equal(0, DialogueGroup.currentDialogue.node);
		bubble.ResponseFromBtn(bubble.responsesList.items[1]);
		Assert.True(Host.RunUntil(() => bubble.scrollingText.GetComponent<TMP_Text>().text == "Oh well.", 600));
		Confirm();
		Confirm();
		Assert.True(Host.RunUntil(() => GameManager.I().InNormalState() && UI_DialogueBubble_NPC.instance == null, 600));
		Assert.Equal(1, Stats.Statistics.I().GetCountOfAction(Stats.ActionType.npcMet));
	}
}
