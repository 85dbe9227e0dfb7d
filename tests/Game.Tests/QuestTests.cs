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
	/// <summary>A new game (World.NewGame) plus the popups a finished quest opens and the audio sources its sounds play through.</summary>
	static void Running()
	{
		World.NewGame();
		RewardPanels();
		World.RegisterAudioSources();
	}

	/// <summary>The alert and reward popups a finished quest opens.</summary>
	static void RewardPanels()
	{
		Backdrop();
		World.RegisterRewardPanel();
		World.RegisterItemAlert();
	}

	static UI_LinearMeter Meter(GameObject parent, string name)
	{
		UI_LinearMeter meter = World.Child<UI_LinearMeter>(parent, name);
		meter.meterImg = World.Child<Image>(meter.gameObject, "fill");
		return meter;
	}

	/// <summary>The dark backdrop (UI_GenericModal) a popup opens behind it.</summary>
	static void Backdrop()
	{
		World.RegisterPanel<UI_GenericModal>((root, modal) => modal.randomizedColors = new[] { Color.white });
	}

	/// <summary>The friendship meter a raise opens: portrait, the two meters, names, tooltip, poof.</summary>
	static void FriendshipHUD()
	{
		World.RegisterPanel<UI_FriendshipHUD>((root, hud) =>
		{
			GameObject panel = root.transform.Find("panel").gameObject;
			hud.portrait = World.Child<Image>(panel, "portrait");
			hud.fastMeter = Meter(panel, "fastMeter");
			hud.slowMeter = Meter(panel, "slowMeter");
			hud.npcName = new TMP_Text[] { World.Child<TextMeshProUGUI>(panel, "npcName0"), World.Child<TextMeshProUGUI>(panel, "npcName1") };
			hud.npcName_container = World.Contained(panel, "npcName_container");
			hud.tooltip = World.Child<CanvasGroup>(panel, "tooltip");
			ContainedText tip = hud.tooltip.gameObject.AddComponent<ContainedText>();
			tip.textComponent = World.Child<TextMeshProUGUI>(hud.tooltip.gameObject, "t");
			tip.container = (RectTransform)hud.tooltip.transform;
			hud.poof = World.Child<ParticleSystem>(panel, "poof");
			World.Child<NewNewTest>(panel, "wobble");
		});
	}

	/// <summary>The player (from its prefab) and the camera rig with the main camera.</summary>
	static void PlayerAndCamera()
	{
		World.MakePlayer();
		World.CameraRig();
	}

	// J37: a quest whose sub-quests are all done completes itself on the next tick and gives its
	// reward (the mossprouts club's first quest: a tilled tile, the reconstitooter's second level).
	[Fact]
	public void CompletingAQuestsSubQuestsCompletesItAndGivesItsReward()
	{
		Running();
		QuestStatus quest = QuestManager.I().InitiateQuest(NPCName.nobody, QuestLibrary.Get().mossprouts_clubhouseQuests[0], true);

		QuestManager.I().Tick();
		Assert.Contains(quest, QuestManager.I().quests);
		Assert.Equal(0, quest.IndexOfFirstIncompleteSubQuest());

		Stats.Statistics.I().LogAction(Stats.ActionType.tileTilled, 1);
		QuestManager.I().Tick();
		Assert.DoesNotContain(quest, QuestManager.I().quests);
		Assert.All(quest.subquestStatuses, s => Assert.True(s.done));
		Assert.True(Host.RunUntil(() => WorldManager.I().reconstitooterLvl == 2, 200));
	}

	// J38: the night's day summary picks the day's challenges from the finished templates, one
	// per difficulty, and one completes from logged actions (earlier actions do not count).
	[Fact]
	public void DailyChallengesArePickedPerDifficultyAndCompleteFromLoggedActions()
	{
		Running();
		World.RegisterFader();
		World.RegisterDaySummaryPanels();
		Stats.Statistics stats = Stats.Statistics.I();
		stats.LogAction(Stats.ActionType.tileTilled, 5);
		Assert.Empty(QuestManager.I().dailyChallenges);
		World.Night();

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
		World.TakeRewards();
		Assert.Equal(5, InventoryManager.I().sparklePoints.amt);

		// The next night drops the unfinished ones without reward and picks new ones.
		int others = QuestManager.I().quests.Count - 2;
		World.Night();
		Assert.NotSame(today, QuestManager.I().dailyChallenges);
		Assert.Equal(others + 3, QuestManager.I().quests.Count);
		Assert.DoesNotContain(today[1].quest, QuestManager.I().quests);
	}

	/// <summary>
	/// Tinstle's task board (UI_TinstleTasks_New) listing tags: each row's task name and status tag
	/// on their backgrounds, one colour per status.
	/// </summary>
	static void TaskBoard(params TownProjects.TownProjectTag[] tags)
	{
		World.RegisterPanel<UI_TinstleTasks_New>((root, board) =>
		{
			board.showThese = new List<TownProjects.TownProjectTag>(tags);
			board.bgColors = board.tagColors = board.textColors = new Color[5];
			board.lbh = World.List(root, "tasks", row =>
			{
				GameObject bg = World.Child<Image>(World.Child<RectTransform>(row, "btn").gameObject, "bg").gameObject;
				World.Child<TextMeshProUGUI>(World.Child<RectTransform>(bg, "taskName_container").gameObject, "txt");
				World.Child<Image>(World.Contained(bg, "tag").gameObject, "bg");
			});
		});
	}

	/// <summary>The player opens the board at Tinstle's launcher; gives each row's status tag and closes it.</summary>
	static string[] BoardTags(Interactable launcher)
	{
		World.Press(launcher);
		UI_TinstleTasks_New board = UI_TinstleTasks_New.instance;
		Host.RunFrames(2);
		string[] tags = Array.ConvertAll(board.lbh.uiList.items, r => r.transform.Find("btn/bg/tag").GetComponent<ContainedText>().textComponent.text);
		board.BeginClose();
		Assert.True(Host.RunUntil(() => UI_TinstleTasks_New.instance == null, 300));
		return tags;
	}

	/// <summary>An item cell: its button (juice, tooltip) with the icon and the amount box.</summary>
	static void ItemCell(GameObject row)
	{
		row.AddComponent<ListBehaviourHandler_Element>();
		GameObject btn = World.Child<Button>(row, "btn").gameObject;
		btn.AddComponent<AltButtonJuice2>();
		btn.AddComponent<ToolTippableUI>();
		World.Child<Image>(btn, "icon");
		World.Child<TextMeshProUGUI>(World.Child<RectTransform>(btn, "amt_bg").gameObject, "amt");
	}

	/// <summary>
	/// The task start panel (UI_TinstleTaskInitiate: camera setting and per-task offsets, header,
	/// to-do and requirement texts, yes button) and the deposit panel (UI_DepositTest: name,
	/// message, the pockets' cells, the deposit's cells with their meters, the submit button).
	/// </summary>
	static void TaskPanels()
	{
		World.RegisterPanel<UI_TinstleTaskInitiate>((root, panel) =>
		{
			panel.camSetting = AssetRegistry.Load<CameraSetting>("Assets/Data/Cameras/default.asset");
			panel.camOffsets = new float[Enum.GetNames(typeof(TownProjects.TownProjectTag)).Length];
			panel.camOffsets2 = new float[panel.camOffsets.Length];
			panel.tpheader = World.Contained(root, "header");
			panel.toDoContainer = World.Contained(root, "toDo");
			panel.requirementContianer = World.Contained(root, "requirement");
			panel.fitter = World.Child<MyContentSizeFitter>(root, "fitter");
			World.Child<AltButtonJuice2>(World.Child<RectTransform>(root, "buttons").gameObject, "yes");
		});
		World.RegisterPanel<UI_DepositTest>((root, panel) =>
		{
			panel.depositName = World.Contained(root, "name");
			panel.depositMessage = World.Contained(root, "message");
			panel.fitter = World.Child<MyContentSizeFitter>(root, "fitter");
			panel.submitBtn = World.Child<AltButtonJuice2>(root, "submit");
			NewInventoryRenderer pockets = panel.inventoryRenderer = World.Child<NewInventoryRenderer>(root, "inventory");
			pockets.lbh = World.List(pockets.gameObject, "cells", ItemCell);
			pockets.grid = pockets.lbh.gameObject.AddComponent<CustomGridLayoutGroup>();
			pockets.hotbarbg = World.Child<RectTransform>(root, "hotbarbg");
			pockets.invbg = World.Child<RectTransform>(root, "invbg");
			panel.deposit_lbh = World.List(root, "deposit", row =>
			{
				ItemCell(row);
				Meter(row, "meter");
			});
			panel.deposit_lbh.gameObject.AddComponent<CustomGridLayoutGroup>();
			panel.deposit_lbh.gameObject.AddComponent<MyContentSizeFitter>();
		});
		World.RegisterConfirmationDialog();
	}

	// J44: on Tinstle's board an available task shows as such; its start panel's yes begins it;
	// teacups given at its deposit count toward it (submitting is held back until both are in);
	// confirming completes it, takes the deposit, and unlocks the task it names: the Nullwhere
	// tower becomes available.
	[Fact]
	public void TownProjectCountsDepositedItemsAndUnlocksOnCompletion()
	{
		Running();
		TaskBoard(TownProjects.TownProjectTag.mamooniaTower, TownProjects.TownProjectTag.nullwhereTower);
		TaskPanels();
		PlayerAndCamera();
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
		// A save where the Mamoonia tower task is on offer.
		TownProjectState tower = TownProjectState.Get(TownProjects.TownProjectTag.mamooniaTower);
		tower.status = TownProjects.TownProjectStatus.available;
		GameObject go = new GameObject("tinstlesBoard");
		Interactable board = go.AddComponent<Interactable>();
		board.interactor = go.AddComponent<TinstleTaskLauncher>();
		Assert.Equal(new[] { "available", "hidden" }, BoardTags(board));

		GameObject site = new GameObject("mamooniaSite");
		go = new GameObject("towerSign");
		go.transform.SetParent(site.transform, false);
		TownProjects.TownProjectInteractor sign = go.AddComponent<TownProjects.TownProjectInteractor>();
		JsonUtility.FromJsonOverwrite("{\"townProjectTag\":" + (int)TownProjects.TownProjectTag.mamooniaTower + "}", sign);
		Interactable signInteractable = go.AddComponent<Interactable>();
		signInteractable.interactor = sign;
		World.Press(signInteractable);
		Host.RunFrames(2);
		UI_TinstleTaskInitiate.instance.Yes();
		Assert.True(Host.RunUntil(() => UI_TinstleTaskInitiate.instance == null && GameManager.I().InNormalState(), 300));
		Assert.Equal(new[] { "active", "hidden" }, BoardTags(board));
		// Beginning it starts the task's quest.
		QuestStatus quest = tower.GetAssociatedQuest();
		Assert.Contains(quest, QuestManager.I().quests);

		// The tower's repair kit, set up for the task as its handler spawns it.
		go = new GameObject("repairKit");
		DepositTest kit = go.AddComponent<DepositTest>();
		kit.stackRoot = World.Child<Transform>(go, "stack");
		Interactable kitInteractable = go.AddComponent<Interactable>();
		kitInteractable.interactor = kit;
		kit.Init(tower);
		CollectableItem teacup = AssetRegistry.Load<CollectableItem>("Assets/Data/Items/Teacup.asset");
		InventoryContainer pockets = InventoryManager.PlayerInv();
		pockets.Add(teacup, 1, false);
		World.Press(kitInteractable);
		UI_DepositTest panel = UI_DepositTest.instance;
		Assert.NotNull(panel);
		Host.RunFrames(15);
		panel.inventoryRenderer.lbh.uiList.items[pockets.itms.IndexOf(pockets.GetCellContainingItem(teacup))].GetComponent<ListBehaviourHandler_Element>().Click();
		Assert.Equal(1, tower.Deposit().NumberOfThisItem(teacup));
		Assert.Equal("1/2", panel.deposit_lbh.uiList.items[0].transform.Find("btn/amt_bg/amt").GetComponent<TMP_Text>().text);
		Assert.True(panel.submitBtn.IsDisabled());
		panel.ReadyButton();
		Assert.True(UI_ConfirmationDialog.instance == null);

		pockets.Add(teacup, 1, false);
		panel.DepositAllButton();
		Assert.Equal(0, pockets.NumberOfThisItem(teacup));
		Assert.False(panel.submitBtn.IsDisabled());
		panel.ReadyButton();
		Yes();
		Assert.True(tower.IsDone());
		Assert.DoesNotContain(quest, QuestManager.I().quests); // the task's quest completes with it
		Assert.Equal(0, tower.Deposit().NumberOfThisItem(teacup));
		Assert.True(Host.RunUntil(() => UI_DepositTest.instance == null, 300));
		Assert.Equal(new[] { "complete", "available" }, BoardTags(board));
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
		SentMail sent = SentMail.SendMailMessage(QuestLibrary.Get().gleamyGraveMail, "Unknown");
		Assert.Contains(sent, InventoryManager.I().mail2);
		Assert.False(mailBox.MailCanBeCollected());

		GameManager.I().day = sent.deliverOnDay;
		GameManager.I().timeOfDayInTicks = 300;
		Assert.False(mailBox.MailCanBeCollected());
		GameManager.I().timeOfDayInTicks = 360;
		Assert.True(mailBox.MailCanBeCollected());
	}


	/// <summary>The letter panel (UI_MailMessage): its button text, the letter with its address, sender, typed message and sign-off.</summary>
	static void MailPanel()
	{
		World.RegisterPanel<UI_MailMessage>((root, mail) =>
		{
			GameObject panel = root.transform.Find("panel").gameObject;
			mail.btnText = World.Child<TextMeshProUGUI>(panel, "btnText");
			mail.defaultMail = World.Child<RectTransform>(panel, "defaultMail");
			World.Child<TextMeshProUGUI>(mail.defaultMail.gameObject, "addressPlayer");
			World.Child<TextMeshProUGUI>(mail.defaultMail.gameObject, "fromwhom");
			mail.main = World.Child<TextMeshProUGUI>(mail.defaultMail.gameObject, "main").gameObject.AddComponent<NewScrollingText>();
			World.Child<TextMeshProUGUI>(mail.main.gameObject, "end");
			mail.hankerMail = World.Child<RectTransform>(panel, "hankerMail");
		});
	}

	// J42: the player opens the mailbox: the letter shows, addressed and with its replacements, it
	// leaves the mailbox (read), the first press only finishes the typing, and closing hands over
	// the attachment.
	[Fact]
	public void OpeningMailShowsTheLetterAndGivesItsAttachment()
	{
		Running();
		MailPanel();
		CollectableItem teacup = AssetRegistry.Load<CollectableItem>("Assets/Data/Items/Teacup.asset");
		// Arah's letter after the town hall (its line and two teacups).
		SendableMailData letter = QuestLibrary.Get().scheduledMail_day2;
		SentMail sent = letter.Send(NPCName.arah);
		Assert.Contains(letter, WorldItemManager.I().everSentMail);
		GameManager.I().day = sent.deliverOnDay;

		GameObject box = new GameObject("mailbox");
		MailBox mailBox = box.AddComponent<MailBox>();
		Interactable interactable = box.AddComponent<Interactable>();
		interactable.interactor = mailBox;
		Assert.True(mailBox.CanBeInteractedWith());
		World.Press(interactable);
		Assert.DoesNotContain(sent, InventoryManager.I().mail2);
		Assert.False(mailBox.MailCanBeCollected());

		UI_MailMessage message = UI_MailMessage.instance;
		Assert.NotNull(message);
		string player = InventoryManager.I().PlayerName;
		Assert.Equal("To: " + player, message.defaultMail.Find("addressPlayer").GetComponent<TMP_Text>().text);
		Assert.Equal("From: Arah", message.defaultMail.Find("fromwhom").GetComponent<TMP_Text>().text);
		Assert.Contains("Dear " + player + ", a gift!", message.main.GetComponent<TMP_Text>().text);
		message.Done();
		Assert.True(message.main.IsComplete());
		Assert.Null(UI_JunkGet_Simple.instance);
		Assert.True(Host.RunUntil(() => message.canClose, 300));
		Assert.EndsWith(" xx", message.main.transform.Find("end").GetComponent<TMP_Text>().text);

		int before = InventoryManager.PlayerInv().NumberOfThisItem(teacup);
		message.Done();
		World.TakeRewards();
		Assert.Equal(before + 2, InventoryManager.PlayerInv().NumberOfThisItem(teacup));
	}

	// J43: the wishing well opens the wishies store; a reward the player can't afford is refused,
	// and once she has the zowies, confirming the purchase spends them and gives the item.
	[Fact]
	public void TheWishingWellSellsARewardForZowies()
	{
		Running();
		World.RegisterWishiesStore();
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
		GameObject well = new GameObject("wishyWell");
		Interactable interactable = well.AddComponent<Interactable>();
		interactable.interactor = well.AddComponent<WishyWellInteractor>();
		World.Press(interactable);
		UI_SparkleSpend shop = UI_SparkleSpend.instance;
		Assert.NotNull(shop);
		Host.RunFrames(2);
		CollectableItem teacup = AssetRegistry.Load<CollectableItem>("Assets/Data/Items/Teacup.asset");
		Assert.Equal(2, shop.rewards.Length);
		Assert.Same(teacup, shop.rewards[0].Item());
		GameObject row = shop.rewardlbh.uiList.items[0];
		Assert.Equal("3 Zowies", row.transform.Find("btn/cost/price").GetComponent<TMP_Text>().text);

		row.GetComponent<ListBehaviourHandler_Element>().Click();
		Assert.NotNull(UI_ErrorTip.instance);
		Assert.Null(UI_ConfirmationDialog.instance);

		InventoryManager.PlayerInv().Add((CollectableItem)ItemLibrary.Get().zowie, 5, false);
		Host.RunFrames(30);
		row.GetComponent<ListBehaviourHandler_Element>().Click();
		Assert.NotNull(UI_ConfirmationDialog.instance);
		int before = InventoryManager.PlayerInv().NumberOfThisItem(teacup);
		UI_ConfirmationDialog.instance.Yes();
		World.TakeRewards();
		Assert.Equal(2, InventoryManager.I().sparklePoints.amt);
		Assert.Equal(before + 1, InventoryManager.PlayerInv().NumberOfThisItem(teacup));
		// Bought once, it leaves the store.
		Assert.Contains("wish-teacup", BadgeManager.I().recievedSparkleRewards);
		Assert.DoesNotContain(shop.rewards, r => r.id == "wish-teacup");
	}


	/// <summary>The order board panel (UI_QuestBoardQuests): its rows show item, price, sender, tier colours and state marks.</summary>
	static void OrderBoardPanels()
	{
		World.RegisterPanel<UI_QuestBoardQuests>((root, board) =>
		{
			GameObject panel = root.transform.Find("panel").gameObject;
			board.questBoardComponent = panel.AddComponent<QuestBoardQuestsComponent>();
			board.questBoardComponent.maxNumberText = World.Contained(panel, "max").textComponent;
			ListBehaviourHandler list = board.questBoardComponent.questsLbh = World.Child<ListBehaviourHandler>(panel, "orders");
			list.uiList = list.gameObject.AddComponent<UI_List>();
			list.selectFirstItem = false;
			GameObject row = new GameObject("order", typeof(RectTransform), typeof(ListBehaviourHandler_Element), typeof(ToolTipper));
			row.transform.SetParent(list.transform, false);
			GameObject btn = World.Child<Button>(row, "btn").gameObject;
			btn.AddComponent<Image>();
			World.Child<Image>(World.Child<Image>(btn, "itm_bg").gameObject, "itmIcon");
			World.Child<Image>(btn, "payment_bg");
			World.Child<TextMeshProUGUI>(btn, "itmName");
			World.Child<TextMeshProUGUI>(btn, "value");
			World.Child<TextMeshProUGUI>(btn, "from");
			GameObject state = World.Child<RectTransform>(row, "stateBox").gameObject;
			World.Child<RectTransform>(state, "active");
			World.Child<RectTransform>(state, "ready");
			list.uiList.sourceItem = row;
		});
		World.RegisterConfirmationDialog();
		World.RegisterPanel<UI_InfoDialog>((root, info) => info.text = World.Child<TextMeshProUGUI>(root, "text"));
	}

	/// <summary>The player presses a row of the open list, as its button's click does (not a double click).</summary>
	static void Press(ListBehaviourHandler list, int index)
	{
		Host.RunFrames(15);
		list.uiList.items[index].GetComponent<ListBehaviourHandler_Element>().Click();
	}

	/// <summary>The player says yes in the open confirmation dialog, and it closes.</summary>
	static void Yes()
	{
		Assert.NotNull(UI_ConfirmationDialog.instance);
		UI_ConfirmationDialog.instance.Yes();
		Assert.True(Host.RunUntil(() => UI_ConfirmationDialog.instance == null, 300));
	}

	// J39: the board's first start (its project on offer) asks to open Plenny's; yes begins the
	// project and plays its cutscene, which hands control back. The order board then lists the
	// day's orders; an order accepted there shows as active, one over the limit is refused,
	// delivering without the items is refused, and delivering with them (confirmed) pays and
	// clears the row.
	[Fact]
	public void TheOrderBoardAcceptsAndDeliversOrders()
	{
		Running();
		OrderBoardPanels();
		TaskPanels();
		TalkScene(NPCName.tinstle);
		World.RegisterFader();
		AssetRegistry.RegisterPrefab("Assets/Prefabs/Cutscenes/gotsaplopHooks.prefab", root =>
		{
			World.Child<InteractionHook>(root, "tinstle").transform.position = new Vector3(2, 0, 3);
		});
		TownProjectState plennys = TownProjectState.Get(TownProjects.TownProjectTag.threePlennysOrders);
		plennys.MakeAvailable();
		GameObject go = new GameObject("questBoard");
		Interactable interactable = go.AddComponent<Interactable>();
		interactable.interactor = go.AddComponent<Temp_QuestBoard>();
		World.Press(interactable);
		Host.RunFrames(2);
		UI_TinstleTaskInitiate.instance.Yes();
		Assert.True(Host.RunUntil(() => UI_DialogueBubble_NPC_Zoom.instance != null && UI_DialogueBubble_NPC_Zoom.instance.scrollingText.GetComponent<TMP_Text>().text == "gotsaplop line 1", 600));
		Assert.Equal(TownProjects.TownProjectStatus.activeSeen, plennys.Status);
		Confirm();
		Confirm();
		Assert.True(Host.RunUntil(() => GameManager.I().InNormalState() && NewCutsceneSystem.instance == null, 600));

		WorldManager.I().questBoardQuests.Clear();
		GameManager.I().timeOfDayInTicks = 360;
		WorldManager.I().Tick(true, false);
		World.Press(interactable);
		Assert.NotNull(UI_QuestBoardQuests.instance);
		Host.RunFrames(2);
		ListBehaviourHandler list = UI_QuestBoardQuests.instance.questBoardComponent.questsLbh;
		Assert.Equal(4, list.uiList.items.Length);
		QuestBoardQuest order = WorldManager.I().questBoardQuests[0];
		CollectableItem wanted = order.wanted_itm[0];
		Assert.Equal(order.wanted_amt[0] + " " + wanted.DisplayName(true), list.uiList.items[0].transform.Find("btn/itmName").GetComponent<TMP_Text>().text);

		Press(list, 0);
		Yes();
		Assert.True(order.accepted);
		Assert.Contains(order.generatedQuest, QuestManager.I().quests);
		Assert.True(list.uiList.items[0].transform.Find("stateBox/active").gameObject.activeSelf);
		// A new board takes one order at a time: a second is refused.
		Assert.Equal(1, order.MaxQuestAmt());
		Press(list, 1);
		Assert.True(UI_ConfirmationDialog.instance == null);
		Assert.False(WorldManager.I().questBoardQuests[1].accepted);
		Assert.NotNull(UI_InfoDialog.instance);

		// Without the items the delivery is refused.
		Press(list, 0);
		Assert.True(UI_ConfirmationDialog.instance == null);
		InventoryManager.PlayerInv().Add(wanted, order.wanted_amt[0], false);
		int money = InventoryManager.I().money;
		Press(list, 0);
		Yes();
		Assert.DoesNotContain(order, WorldManager.I().questBoardQuests);
		Assert.Equal(3, list.uiList.currentSize);
		Assert.Equal(0, InventoryManager.PlayerInv().NumberOfThisItem(wanted));
		World.TakeRewards();
		Assert.Equal(money + order.payment, InventoryManager.I().money);
	}


	// J41: a villager's schedule moves her by the clock: in the morning block she is home; when
	// the next block names another place she journeys there segment by segment (arah's route from
	// her house to the cafe: a stretch in each scene, two ticks' walk apiece), arriving in the new
	// scene once the walk through it is done.
	[Fact]
	public void TheScheduleWalksAVillagerToHerNextPlaceByTheClock()
	{
		Running();
		NPCSchedule schedule = StaticNPCData.Get(NPCName.arah).GetDefaultSchedule();
		NPCJourney route = SceneDataLibrary.Get().FindJourney(SceneTag.arahsHouse, SceneTag.cafe);
		NPCStatus arah = NPCStatus.Get(NPCName.arah);

		GameManager.I().timeOfDayInTicks = 360;
		WorldManager.I().Tick(true, true);
		Assert.Equal(SceneTag.arahsHouse, arah.currentScene);
		Assert.Null(arah.currentJourney);

		GameManager.I().timeOfDayInTicks = 601;
		WorldManager.I().Tick(true, true);
		Assert.NotNull(arah.currentJourney);
		Assert.Equal("counter", arah.currentJourney.sceneHookTo);
		Assert.Equal(SceneTag.arahsHouse, arah.currentScene);
		Assert.Equal(NPCController.BehaviourType.journey, arah.WhatShouldNPCBeDoing());
		GameManager.I().timeOfDayInTicks = 602;
		WorldManager.I().Tick(true, true);
		Assert.Equal(SceneTag.cafe, arah.currentScene);
		Assert.NotNull(arah.currentJourney);
		GameManager.I().timeOfDayInTicks = 603;
		WorldManager.I().Tick(true, true);
		GameManager.I().timeOfDayInTicks = 604;
		WorldManager.I().Tick(true, true);
		Assert.Null(arah.currentJourney);
		Assert.Equal(SceneTag.cafe, arah.currentScene);
		Assert.Same(schedule.blocks[1], arah.currentScheduleBlock);
		// The template route itself is left untouched.
		Assert.Equal(0, route.currentSegment);
	}


	// J37: the new game spawns the always-on story chains, and finishing a chain's quest moves
	// that chain's state (the hill's statue-piece hunt leads on to assembling the statue, whose
	// cutscene's end turns the statue on).
	[Fact]
	public void NewGameCreatesTheStoryChainsAndAFinishedQuestMovesOne()
	{
		Running();
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
		PlayerAndCamera();
		World.RegisterFader();
		World.RegisterNPCBubble<UI_DialogueBubble_Player_Zoom>((root, zoom) => zoom.dialogueBubble = zoom.bubbleRoot); // the cutscene's thought bubble
		AssetRegistry.RegisterPrefab("Assets/Prefabs/Cutscenes/pbhStatueHooks.prefab", go => World.Child<InteractionHook>(go, "player"));
		List<WorldEventChain> chains = WorldManager.I().currentEventChains;
		Assert.Contains(chains, c => c is EventChain_PantsabearHill);
		Assert.Contains(chains, c => c is EventChain_StoryFinale);
		Assert.True(GameManager.I().eventChains[(int)EventChainType.pantsabearHill]);
		Assert.NotEqual(EventChain_PantsabearHill.EventState.assembleStatuePieces, QuestManager.I().pantsabearHill_state);

		QuestStatus hunt = QuestManager.I().InitiateQuest(NPCName.nobody, EventLibrary.Get().pbh_findStatuePieces, true);
		QuestManager.I().CompleteQuest(hunt);
		Assert.Equal(EventChain_PantsabearHill.EventState.assembleStatuePieces, QuestManager.I().pantsabearHill_state);
		Assert.True(Host.RunUntil(() => UI_DialogueBubble_Player_Zoom.instance != null && UI_DialogueBubble_Player_Zoom.instance.scrollingText.GetComponent<TMP_Text>().text == "pbh assemble pieces line 1", 600));
		Confirm();
		Confirm();
		Assert.True(Host.RunUntil(() => GameManager.I().InNormalState() && NewCutsceneSystem.instance == null, 600));
		Assert.Equal(EventChain_PantsabearHill.EventState.turnOn, QuestManager.I().pantsabearHill_state);
	}

	// J37: on the Nullwhere trail Nibby's talk gives the find-the-Oogum quest and the Oogum shows
	// at its spot; walking up to it marks the quest's sub-quest, the quest completes and the trail
	// moves on to Dreek. Then Steev's talk asks for bunglebuns: with ten in the bag his quest
	// completes, takes them, and the trail moves on to Ehrid.
	[Fact]
	public void TheTrailsQuestsCompleteAndMoveTheTrailOn()
	{
		Running();
		TalkScene(NPCName.nullwhere_nibby);
		World.RegisterCreatures(); // the Oogum, and the shrumbos of the trail's herd
		// The trail as its level holds it: the Oogum's spot and Nibby at her hook; a save where
		// Glarence is beaten, so Nibby is next.
		GameManager.I().currentScene = SceneTag.nullwhereTrail;
		new GameObject("oogumSpot").transform.position = new Vector3(6, 0, 6);
		GameObject hook = new GameObject("nibbyHook");
		hook.transform.position = new Vector3(-3, 0, 3);
		Host.Frame();
		WorldManager.I().InstanceNPC(NPCName.nullwhere_nibby, hook.transform, false, false);
		QuestManager.I().nullwhere_state = EventChain_NullwhereTrail3.EventState.nibby;

		// Walking up to her starts her talk, whose message gives the quest and sends the player to
		// find the Oogum.
		Player.instance.SetPathTarget(new Vector3(-3, 0, 2));
		Assert.True(Host.RunUntil(() => UI_DialogueBubble_NPC.instance != null, 600));
		Confirm();
		Assert.Equal("nibby nullwhere line", UI_DialogueBubble_NPC.instance.scrollingText.GetComponent<TMP_Text>().text);
		Confirm();
		Assert.True(Host.RunUntil(() => GameManager.I().InNormalState() && UI_DialogueBubble_NPC.instance == null, 600));
		QuestStatus find = QuestManager.I().GetQuestByData(EventLibrary.Get().nullwhere_findOogum.questData);
		Assert.Contains(find, QuestManager.I().quests);
		Assert.Equal(EventChain_NullwhereTrail3.EventState.findOogum, EventChain_NullwhereTrail3.GetES());
		GameObject oogum = GameObject.Find("nullwhereOogum");
		Assert.NotNull(oogum);
		Player.instance.SetPathTarget(new Vector3(6, 0, 5));
		Assert.True(Host.RunUntil(() => EventChain_NullwhereTrail3.GetES() == EventChain_NullwhereTrail3.EventState.dreek, 900));
		Assert.DoesNotContain(find, QuestManager.I().quests);

		// Dreek is beaten: Steev is next, and talking to him gives his quest.
		QuestManager.I().nullwhere_state = EventChain_NullwhereTrail3.EventState.spookySteev;
		World.RegisterNPC(NPCName.nullwhere_spookySteev);
		GameObject steevHook = new GameObject("steevHook");
		steevHook.transform.position = new Vector3(8, 0, 8);
		WorldManager.I().InstanceNPC(NPCName.nullwhere_spookySteev, steevHook.transform, false, false);
		Assert.Equal("steev nullwhere line", Talk(NPCController.Get(NPCName.nullwhere_spookySteev)));
		QuestStatus bunglebuns = QuestManager.I().GetQuestByData(EventLibrary.Get().nullwhere_bunglebuns.questData);
		Assert.Contains(bunglebuns, QuestManager.I().quests);
		Assert.Equal(EventChain_NullwhereTrail3.EventState.bringBunglebuns, EventChain_NullwhereTrail3.GetES());
		CollectableItem bunglebun = AssetRegistry.Load<CollectableItem>("Assets/Data/Items/Bunglebun.asset");
		InventoryManager.PlayerInv().Add(bunglebun, 10, false);
		Assert.True(Host.RunUntil(() => EventChain_NullwhereTrail3.GetES() == EventChain_NullwhereTrail3.EventState.ehrid, 900));
		Assert.DoesNotContain(bunglebuns, QuestManager.I().quests);
		Assert.Equal(0, InventoryManager.PlayerInv().NumberOfThisItem(bunglebun));
	}

	// J37: in the tower room the Oobnet chain's server step gives the set-up-the-server quest and
	// puts out its parts box; the parts given at the box and confirmed complete the quest, and the
	// chain moves on: its parts cutscene plays and the petition check is given.
	[Fact]
	public void TheServerPartsGivenAtTheTowerCompleteTheQuestAndMoveOobnetOn()
	{
		Running();
		TaskPanels();
		PlayerAndCamera();
		World.RegisterFader();
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
		GameManager.I().currentScene = SceneTag.badgetownTowerRoom;
		// The parts box (EventLibrary.oobnet_serverDepositBox) and the tower cutscenes' hooks.
		AssetRegistry.RegisterPrefab("Assets/Prefabs/Oobnet/ServerDepositBox.prefab", root =>
		{
			DepositTest box = root.AddComponent<DepositTest>();
			box.isNotTownProjectDeposit = true;
			box.stackRoot = World.Child<Transform>(root, "stack");
			root.AddComponent<Interactable>().interactor = box;
		});
		AssetRegistry.RegisterPrefab("Assets/Prefabs/Cutscenes/oobnetTowerHooks.prefab", go => World.Child<InteractionHook>(go, "player"));
		// The step the tower's arrival cutscene ends on.
		EventChain_Oobnet.instance.SetES(EventChain_Oobnet.EventState.deliverServerParts);
		QuestStatus setup = QuestManager.I().GetQuestByData(EventLibrary.Get().oobnet_setupServer.questData);
		Assert.Contains(setup, QuestManager.I().quests);
		Interactable box = UnityEngine.Object.FindObjectOfType<DepositTest>().GetComponent<Interactable>();
		CollectableItem parts = AssetRegistry.Load<CollectableItem>("Assets/Data/Items/ServerParts.asset");
		InventoryManager.PlayerInv().Add(parts, 3, false);

		World.Press(box);
		UI_DepositTest panel = UI_DepositTest.instance;
		Assert.NotNull(panel);
		Host.RunFrames(15);
		panel.DepositAllButton();
		Assert.Equal(0, InventoryManager.PlayerInv().NumberOfThisItem(parts));
		panel.ReadyButton();
		Yes();
		Assert.DoesNotContain(setup, QuestManager.I().quests);
		Assert.Equal(EventChain_Oobnet.EventState.seeOobnetFirstTime, EventChain_Oobnet.GetES());
		Assert.Contains(QuestManager.I().quests, q => q.questData == EventLibrary.Get().oobnet_checkPetition.questData);
		Assert.NotNull(NewCutsceneSystem.instance);
		Assert.True(Host.RunUntil(() => GameManager.I().InNormalState() && NewCutsceneSystem.instance == null, 900));
	}

	// J37: taking the message from a bottle washed up in town shows the island's map and gives the
	// island quest; arriving on the island ends the quest.
	[Fact]
	public void ABottlesIslandQuestEndsOnArrival()
	{
		Running();
		World.RegisterFader();
		World.RegisterPlayer();
		SceneTag town = GameManager.I().currentScene;
		World.RegisterLevel("miniOobletIsland1", null, (town, new Vector3(2, 0, 2)));
		OobletIslandsBottleMessage bottle = new GameObject("bottle").AddComponent<OobletIslandsBottleMessage>();

		PlayerInteraction read = new PlayerInteraction(null, null, 0);
		bottle.DetermineAction(read);
		read.TryToTriggerActionMethod();
		World.TakeRewards(); // the map's popup
		QuestStatus island = EventChain_OobletIslands.GetQuestInstance();
		Assert.Contains(island, QuestManager.I().quests);
		Assert.True(EventChain_OobletIslands.IsQuestActive());

		GameManager.I().sceneTransition = new SceneTransition(SceneTag.miniOobletIsland1, 0.4f, 0.4f, SceneTransition.TravelMode.walk);
		GameManager.I().BeginLoadScene();
		Assert.True(Host.RunUntil(() => GameManager.I().InNormalState() && GameManager.I().sceneTransition == null, 900));
		Assert.Equal(SceneTag.miniOobletIsland1, GameManager.I().WhatSceneAreWeIn());
		Assert.DoesNotContain(island, QuestManager.I().quests);
		Assert.Null(EventChain_OobletIslands.GetQuestInstance());
	}

	// J39: at noon the board posts the day's orders; an accepted order can't be delivered
	// without its items, and delivering them takes the items and pays the order's price.
	[Fact]
	public void NoonPostsPlennysOrdersAndDeliveringOnePays()
	{
		Running();
		WorldManager.I().questBoardQuests.Clear();
		GameManager.I().timeOfDayInTicks = 360;
		WorldManager.I().Tick(true, false);
		Assert.Equal(4, WorldManager.I().questBoardQuests.Count);
		QuestBoardQuest order = WorldManager.I().questBoardQuests[0];
		CollectableItem wanted = order.wanted_itm[0];
		Assert.Contains(wanted, QuestLibrary.Get().plennysItems_tier1);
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
		World.TakeRewards();
		Assert.Equal(money + order.payment, InventoryManager.I().money);
	}

	// J41: at the day's first tick one befriendable villager hankers for an item; giving it to her
	// (the second button with it in hand) gets her thanks and pays friendship once (a second try
	// is refused with her no-thanks line), and 80 points turn into a sticker: the talk goes on to
	// her sticker line, hands over the sticker she likes next and her friendship reward.
	[Fact]
	public void MorningHankerIsChosenAndGivingItRaisesFriendshipOnce()
	{
		Running();
		TalkScene(NPCName.arah);
		FriendshipHUD();
		// A save where the printy press (friendship) and the hankerbot (gifts) are done, and arah
		// is 50 points along.
		TownProjectState.Get(TownProjects.TownProjectTag.printyPress).status = TownProjects.TownProjectStatus.done;
		TownProjectState.Get(TownProjects.TownProjectTag.hankerbot).status = TownProjects.TownProjectStatus.done;
		NPCStatus arah = NPCStatus.Get(NPCName.arah);
		arah.friendshipPoints = 50;
		GameManager.I().timeOfDayInTicks = 1;
		WorldManager.I().Tick(true, false);
		Assert.Equal(new[] { NPCName.arah }, WorldManager.I().hankerNPCs);
		Assert.NotNull(arah.hanker);

		GameObject hook = new GameObject("arahHook");
		hook.transform.position = new Vector3(0, 0, 4);
		Host.Frame();
		NPCController npc = WorldManager.I().InstanceNPC(NPCName.arah, hook.transform, false, false);
		InventoryManager.PlayerInv().Add(arah.hanker, 2, false);
		InventoryCell gift = InventoryManager.PlayerInv().GetCellContainingItem(arah.hanker);
		CollectableItem teacup = AssetRegistry.Load<CollectableItem>("Assets/Data/Items/Teacup.asset");
		Assert.Equal("arah hanker yes", Line(npc, gift));
		Assert.Equal(0, arah.friendshipPoints);
		Assert.Equal(1, InventoryManager.PlayerInv().NumberOfThisItem(arah.hanker));
		Assert.Equal(1, Stats.Statistics.I().GetCountOfAction(Stats.ActionType.giftItem));
		Assert.Equal(1, Stats.Statistics.I().GetCountOfAction(Stats.ActionType.friendStickerGot));
		Confirm();
		Assert.True(Host.RunUntil(() => UI_DialogueBubble_NPC.instance != null && UI_DialogueBubble_NPC.instance.scrollingText.GetComponent<TMP_Text>().text == "arah sticker line", 600));
		Confirm();
		Confirm();
		World.TakeRewards();
		Assert.Equal(new[] { 0 }, arah.stickers);
		Assert.True(Host.RunUntil(() => UI_JunkGet_Simple.instance == null, 300));
		World.TakeRewards();
		Assert.True(Host.RunUntil(() => GameManager.I().InNormalState() && UI_DialogueBubble_NPC.instance == null, 600));
		// Her reward and the one every friend gives: a teacup each.
		Assert.Equal(2, InventoryManager.PlayerInv().NumberOfThisItem(teacup));
		Host.RunFrames(90);

		Assert.Equal("arah hanker no", Talk(npc, gift));
		Assert.Equal(0, arah.friendshipPoints);
		Assert.Equal(1, InventoryManager.PlayerInv().NumberOfThisItem(arah.hanker));
	}

	// J43: a logged action that reaches a badge's target marks it achieved; three seconds on, the
	// delivery creature walks up beside the player with Tinstle's letter and hands the badge over,
	// which records it, reports the platform achievement and pays its wishies (zowies).
	[Fact]
	public void LoggedActionsEarnABadgeWhoseHandOverPaysWishiesAndTheAchievement()
	{
		Running();
		PlayerAndCamera();
		World.RegisterShrumbo();
		MailPanel();

		Stats.Statistics.I().LogAction(Stats.ActionType.plennysOrderComplete);
		Assert.False(BadgeManager.I().BadgeIsAchieved(BadgeTag.farmingIII));
		Stats.Statistics.I().LogAction(Stats.ActionType.plennysOrderComplete);
		Assert.True(BadgeManager.I().BadgeIsAchieved(BadgeTag.farmingIII));
		Assert.False(BadgeManager.I().BadgeIsGot(BadgeTag.farmingIII));

		Assert.True(Host.RunUntil(() => UI_MailMessage.instance != null, 900));
		Assert.Equal(BadgeTag.farmingIII, DeliveryOoblet.instance.badgeToGive);
		Assert.Equal(GameManager.GameState.cutscene, GameManager.I().currentState);
		UI_MailMessage letter = UI_MailMessage.instance;
		letter.Done();
		Assert.True(Host.RunUntil(() => letter.canClose, 300));
		letter.Done();
		// Confirm pressed twice at once on the badge: the wishies still show, and are paid only
		// when confirmed.
		Assert.True(Host.RunUntil(() => UI_JunkGet_Simple.instance != null && !UI_JunkGet_Simple.instance.opening, 600));
		UI_JunkGet_Simple.instance.GetItems();
		UI_JunkGet_Simple.instance.GetItems();
		Host.RunFrames(30);
		Assert.False(UI_JunkGet_Simple.ClosedOrClosing());
		Assert.Equal(0, InventoryManager.I().sparklePoints.amt);
		World.TakeRewards(600);
		Assert.True(Host.RunUntil(() => GameManager.I().InNormalState(), 600));
		Assert.True(BadgeManager.I().BadgeIsGot(BadgeTag.farmingIII));
		Assert.Equal(3, InventoryManager.I().sparklePoints.amt);
		LaundryBear.ServiceLocator.TryGetService(out LaundryBear.PlatformServices.Steam.SteamPlatform steam);
		Assert.Equal(100, steam.GetAchievementProgress("farmingIII"));

		// J43: once the creature is gone, a second badge (five harvests) comes with the next
		// letter, and its hand-over ends the same way.
		Assert.True(Host.RunUntil(() => DeliveryOoblet.instance == null, 300));
		Stats.Statistics.I().LogAction(Stats.ActionType.harvestCrop, 5);
		Assert.True(BadgeManager.I().BadgeIsAchieved(BadgeTag.harvest));
		Assert.True(Host.RunUntil(() => UI_MailMessage.instance != null, 900));
		Assert.Equal(BadgeTag.harvest, DeliveryOoblet.instance.badgeToGive);
		letter = UI_MailMessage.instance;
		letter.Done();
		Assert.Contains("Dear " + InventoryManager.I().PlayerName + ", another badge", letter.main.GetComponent<TMP_Text>().text);
		Assert.True(Host.RunUntil(() => letter.canClose, 300));
		letter.Done();
		World.TakeRewards(600);
		Assert.True(Host.RunUntil(() => GameManager.I().InNormalState() && DeliveryOoblet.instance == null, 600));
		Assert.True(BadgeManager.I().BadgeIsGot(BadgeTag.harvest));
	}

	/// <summary>
	/// A scene to talk in: the speech bubbles, the player and camera rig, the lighting, the UI's
	/// event system, the audio sources, and npc's prefab with the daily-talk indicator it carries.
	/// </summary>
	static void TalkScene(NPCName npc)
	{
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
		World.RegisterAudioSources();
		World.RegisterNPCBubble<UI_DialogueBubble_NPC>();
		World.RegisterNPCBubble<UI_DialogueBubble_NPC_Zoom>((root, zoom) => zoom.dialogueBubble = zoom.bubbleRoot);
		PlayerAndCamera();
		World.SceneLighting();
		World.RegisterNPC(npc);
		AssetRegistry.RegisterPrefab("Assets/Prefabs/DailyoIndicator.prefab", root =>
		{
			DailyoIndicator indicator = root.AddComponent<DailyoIndicator>();
			indicator.sprite = World.Child<SpriteRenderer>(root, "sprite").gameObject;
			indicator.sprite.AddComponent<SinScaleAnimate>();
		});
	}

	static void Confirm()
	{
		World.Press(RewiredConsts.Action.Select);
	}

	// J40: talking to a villager (zuffle) walks the player over, shows her name and her line with
	// its replacements and the reply choices; the chosen reply leads to its own line, and the end
	// node closes the talk, back in normal play, with the villager met and the talk counted.
	[Fact]
	public void TalkingToAVillagerRunsHerLinesAndTheChosenReply()
	{
		Running();
		TalkScene(NPCName.zuffle);
		GameObject hook = new GameObject("zuffleHook");
		hook.transform.position = new Vector3(0, 0, 4);
		Host.Frame();
		NPCController zuffle = WorldManager.I().InstanceNPC(NPCName.zuffle, hook.transform, false, false);

		// Between her daily stories zuffle talks from her fallback chat.
		NPCStatus.Get(NPCName.zuffle).PauseDailyos();
		DialogueHandler.I().AddStringReplacer("[thing]", "teacup");
		NPCStatus status = NPCStatus.Get(NPCName.zuffle);
		Assert.False(status.met);

		PlayerInteraction talk = new PlayerInteraction(zuffle.GetComponent<Interactable>(), null, 0);
		talk.DetermineAction();
		talk.TryToTriggerActionMethod();
		Assert.Equal(GameManager.GameState.dialogue, GameManager.I().currentState);
		Assert.True(Host.RunUntil(() => UI_DialogueBubble_NPC.instance != null, 600));
		UI_DialogueBubble_NPC bubble = UI_DialogueBubble_NPC.instance;
		// Confirm shows the whole line at once.
		Confirm();
		Assert.True(bubble.scrollingText.IsComplete());
		Assert.Equal("Hi " + InventoryManager.I().PlayerName + "! Seen my teacup?", bubble.scrollingText.GetComponent<TMP_Text>().text);
		Assert.Equal("Zuffle", bubble.characterName[0].text);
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

	// J37: a cutscene puts its actors on the template's hooks, holds the game in the cutscene
	// state while its lines run, chains into the next template, and at the last one's end hands
	// the game back, clears its actors and runs its end action.
	[Fact]
	public void ACutsceneRunsItsLinesChainsOnAndHandsBackControl()
	{
		Running();
		TalkScene(NPCName.arah);
		World.RegisterFader();
		AssetRegistry.RegisterPrefab("Assets/Prefabs/Cutscenes/arahStickersHooks.prefab", root =>
		{
			World.Child<InteractionHook>(root, "arah").transform.position = new Vector3(2, 0, 3);
		});
		// The printing press's opening cutscene (arah's line), chained into its second part.
		CutsceneTemplate first = UnlockLibrary.Get().arahStickersCutscene;
		Assert.NotNull(first.chainedCutscene);
		bool ended = false;
		Host.Frame();
		NewCutsceneSystem.StaticGO(first);
		NewCutsceneSystem.instance.endAction_afterFade += () => ended = true;

		foreach (string line in new[] { "arah stickers line 1", "arah stickers line 2" })
		{
			// The cutscene talks in the zoomed bubble.
			Assert.True(Host.RunUntil(() => UI_DialogueBubble_NPC_Zoom.instance != null && UI_DialogueBubble_NPC_Zoom.instance.scrollingText.GetComponent<TMP_Text>().text == line, 600));
			NPCController arah = NPCController.Get(NPCName.arah);
			Assert.NotNull(arah);
			Assert.Equal(new Vector3(2, 0, 3), arah.transform.position);
			Assert.Equal(GameManager.GameState.dialogue, GameManager.I().currentState);
			Assert.False(ended);
			Confirm();
			Confirm();
			Confirm();
		}
		Assert.True(Host.RunUntil(() => ended && GameManager.I().InNormalState() && NewCutsceneSystem.instance == null, 600));
		Assert.True(Host.RunUntil(() => NPCController.Get(NPCName.arah) == null, 60));
	}

	/// <summary>
	/// Talks to npc as the player's press does (with a gift: the second button, that hotbar cell in
	/// hand) and shows its first line whole; gives the line.
	/// </summary>
	static string Line(NPCController npc, InventoryCell gift = null)
	{
		PlayerInteraction talk = new PlayerInteraction(npc.GetComponent<Interactable>(), gift, gift == null ? 0 : 1);
		talk.DetermineAction();
		talk.TryToTriggerActionMethod();
		Assert.True(Host.RunUntil(() => UI_DialogueBubble_NPC.instance != null, 600));
		Confirm();
		return UI_DialogueBubble_NPC.instance.scrollingText.GetComponent<TMP_Text>().text;
	}

	/// <summary>
	/// Talks to npc as Line does, reads its line to the end and closes the talk; gives the line.
	/// </summary>
	static string Talk(NPCController npc, InventoryCell gift = null)
	{
		string line = Line(npc, gift);
		Confirm();
		Assert.True(Host.RunUntil(() => GameManager.I().InNormalState() && UI_DialogueBubble_NPC.instance == null, 600));
		// She can't be talked to again for a second after a talk.
		Host.RunFrames(90);
		return line;
	}

	// J40: the first talk of a day tells the villager's story of the day and raises friendship;
	// a second talk that day only has her small talk and raises nothing; the next day brings her
	// next story and the raise again.
	[Fact]
	public void TalkingRaisesFriendshipOnceADayWithTheDaysStory()
	{
		World.NewGame();
		TalkScene(NPCName.arah);
		FriendshipHUD();
		// A save where the printy press is done: friendship is switched on.
		TownProjectState.Get(TownProjects.TownProjectTag.printyPress).status = TownProjects.TownProjectStatus.done;
		GameObject hook = new GameObject("arahHook");
		hook.transform.position = new Vector3(0, 0, 4);
		Host.Frame();
		NPCController arah = WorldManager.I().InstanceNPC(NPCName.arah, hook.transform, false, false);
		NPCStatus status = NPCStatus.Get(NPCName.arah);
		Assert.True(status.NPCHasDaily());

		Assert.Equal("arah story 1", Talk(arah));
		Assert.Equal(10, status.friendshipPoints);
		Assert.False(status.NPCHasDaily());
		Assert.Equal("...", Talk(arah));
		Assert.Equal(10, status.friendshipPoints);

		GameManager.I().NewDay();
		Assert.True(status.NPCHasDaily());
		Assert.Equal("arah story 2", Talk(arah));
		Assert.Equal(20, status.friendshipPoints);
	}

	// J37: starting a town task plays the cutscene its data file describes: the actor stands on
	// the template's hook, every line runs in the zoomed bubble in order, and the end hands the
	// game back and clears the actor.
	[Fact]
	public void StartingATaskPlaysItsCutsceneTemplateToTheEnd()
	{
		World.NewGame();
		TalkScene(NPCName.tinstle);
		World.RegisterFader();
		AssetRegistry.RegisterPrefab("Assets/Prefabs/Cutscenes/mossproutsHooks.prefab", root =>
		{
			World.Child<InteractionHook>(root, "tinstle").transform.position = new Vector3(2, 0, 3);
		});
		Host.Frame();
		TownProjectState mossprouts = TownProjectState.Get(TownProjects.TownProjectTag.mossprouts);
		mossprouts.Begin();
		Assert.Equal(TownProjects.TownProjectStatus.activeSeen, mossprouts.Status);

		foreach (string line in new[] { "mossprouts line 1", "mossprouts line 2" })
		{
			Assert.True(Host.RunUntil(() => UI_DialogueBubble_NPC_Zoom.instance != null && UI_DialogueBubble_NPC_Zoom.instance.scrollingText.GetComponent<TMP_Text>().text == line, 600));
			Assert.Equal(new Vector3(2, 0, 3), NPCController.Get(NPCName.tinstle).transform.position);
			Assert.NotNull(NewCutsceneSystem.instance);
			Confirm();
			Confirm();
		}
		Assert.True(Host.RunUntil(() => GameManager.I().InNormalState() && NewCutsceneSystem.instance == null, 600));
		Assert.True(Host.RunUntil(() => NPCController.Get(NPCName.tinstle) == null, 60));
	}

	/// <summary>
	/// The club picker (UI_ClubhouseChooser2) and what it opens: its backdrop modal, the leader's
	/// speech bubble, the join confirmation; a slide per club (the leader's and ooblet's hooks, the
	/// club and ooblet names, the blurb); and the four leaders' prefabs, each with a blinking face.
	/// </summary>
	static void ChooserPanels()
	{
		Backdrop();
		World.RegisterConfirmationDialog();
		World.RegisterNPCBubble<UI_DialogueBubble_WithinModal>();
		World.RegisterPanel<UI_ClubhouseChooser2>((root, chooser) =>
		{
			GameObject panel = root.transform.Find("panel").gameObject;
			chooser.onScreen = World.Child<RectTransform>(panel, "onScreen");
			chooser.offScreen_left = World.Child<RectTransform>(panel, "offScreen_left");
			chooser.offScreen_right = World.Child<RectTransform>(panel, "offScreen_right");
			chooser.clubhouseDeets = World.Child<ListBehaviourHandler>(panel, "clubhouses");
			chooser.clubhouseDeets.uiList = chooser.clubhouseDeets.gameObject.AddComponent<UI_List>();
			chooser.clubhouseDeets.selectFirstItem = false;
			GameObject slide = new GameObject("clubhouse", typeof(RectTransform), typeof(ListBehaviourHandler_Element));
			slide.transform.SetParent(chooser.clubhouseDeets.transform, false);
			World.Child<RectTransform>(slide, "npcHook");
			// The ooblet stays undrawn: its hook is hidden.
			World.Child<RectTransform>(slide, "oobletHook").gameObject.SetActive(false);
			GameObject layout = World.Child<RectTransform>(slide, "layout").gameObject;
			World.Child<TextMeshProUGUI>(World.Child<TextMeshProUGUI>(layout, "clubhouseName").gameObject, "colour");
			World.Child<TextMeshProUGUI>(layout, "oobletName");
			World.Contained(slide, "about");
			chooser.clubhouseDeets.uiList.sourceItem = slide;
		});
		foreach (NPCName leader in new[] { NPCName.outgrid, NPCName.melda, NPCName.bazil, NPCName.videon })
		{
			World.RegisterNPC(leader, true);
		}
	}

	// J39: in the intro, once the meet-the-townsfolk quest is done the chain shows the clubhouses;
	// in the club picker, declining the join confirmation leaves the player clubless; confirming
	// records the shown club as hers, and the chain moves on to meeting that club's ooblet: its
	// leader's cutscene gives it to her, going by its species' name.
	[Theory]
	[InlineData(0, Clubhouse.frunbuns, NPCName.melda, OobletSpecies.tud, "Tud")]
	[InlineData(1, Clubhouse.peaksnubs, NPCName.bazil, OobletSpecies.bittle, "Bittle")]
	[InlineData(2, Clubhouse.mimpins, NPCName.videon, OobletSpecies.sidekey, "Sidekey")]
	[InlineData(3, Clubhouse.mossprouts, NPCName.outgrid, OobletSpecies.shrumbo, "Shrumbo")]
	public void JoiningAClubInTheIntroRecordsItAndMeetsItsOoblet(int ups, Clubhouse club, NPCName leader, OobletSpecies species, string creature)
	{
		World.NewGame();
		World.RegisterFader();
		TalkScene(NPCName.bazil);
		ChooserPanels();
		World.RegisterCreature(creature);
		// The joiny hooks: where the leaders stand, where the club's ooblet appears and walks to.
		AssetRegistry.RegisterPrefab("Assets/Prefabs/Cutscenes/joinyHooks.prefab", root =>
		{
			foreach (NPCName each in new[] { NPCName.outgrid, NPCName.melda, NPCName.bazil, NPCName.videon })
			{
				World.Child<InteractionHook>(root, each.ToString()).transform.position = new Vector3(2, 0, 4);
			}
			World.Child<Transform>(root, "joiny_testNewOobletHook2").position = new Vector3(0, 0, 2);
			World.Child<Transform>(root, "joiny_testNewOobletHook").position = new Vector3(2, 0, 3);
		});
		// The intro's cutscenes ship in its EventTemplate: after the leader's line each club's meetOoblet one
		// sends NewIntro_GetOoblet and holds its tree until the ooblet has come.
		EventChainHelper.BeginEC(EventChainType.colaA);
		EventChain_Cola_A chain = EventChain_Cola_A.instance;
		Assert.Equal(EventChain_Cola_A.EventState.arrive, chain.GetES());

		chain.SetES(EventChain_Cola_A.EventState.meetPeeps);
		QuestStatus meet = QuestManager.I().GetQuestByData(EventLibrary.Get().cola_meetXPeople.questData);
		Host.Frame();
		Assert.Equal(EventChain_Cola_A.EventState.meetPeeps, chain.GetES());
		meet.SetManualNum(0, 1);
		Host.Frame();
		Assert.Equal(EventChain_Cola_A.EventState.clubhouseIntro, chain.GetES());
		Assert.DoesNotContain(meet, QuestManager.I().quests);
		Assert.NotNull(NewCutsceneSystem.instance);

		// The intro cutscene's end opens the picker; it starts on Frunbuns, then come Peaksnubs,
		// Mimpins and Mossprouts, each with its leader's pitch.
		Assert.True(Host.RunUntil(() => UI_ClubhouseChooser2.instance != null, 600));
		UI_ClubhouseChooser2 chooser = UI_ClubhouseChooser2.instance;
		Host.RunFrames(2);
		for (int i = 0; i < ups; i++)
		{
			chooser.ClubhouseUp();
		}
		Assert.Contains(club.ToString(), UI_DialogueBubble_WithinModal.instance.scrollingText.GetComponent<TMP_Text>().text, StringComparison.OrdinalIgnoreCase);
		chooser.Chosen();
		Assert.Contains(club.ToString(), UI_ConfirmationDialog.instance.text.text, StringComparison.OrdinalIgnoreCase);
		UI_ConfirmationDialog.instance.No();
		Assert.True(Host.RunUntil(() => UI_ConfirmationDialog.instance == null, 300));
		Assert.Equal(Clubhouse.none, InventoryManager.I().playerClub);
		Assert.Equal(EventChain_Cola_A.EventState.clubhouseIntro, chain.GetES());

		chooser.Chosen();
		UI_ConfirmationDialog.instance.Yes();
		Assert.Equal(club, InventoryManager.I().playerClub);
		Assert.Equal(EventChain_Cola_A.EventState.meetOoblet, chain.GetES());
		Assert.True(Host.RunUntil(() => UI_ClubhouseChooser2.instance == null && UI_ConfirmationDialog.instance == null, 300));

		// After the leader's line the club's ooblet, at level 1, joins and follows; the cutscene's
		// end moves on to the battle.
		Assert.True(Host.RunUntil(() => UI_DialogueBubble_NPC_Zoom.instance != null && UI_DialogueBubble_NPC_Zoom.instance.scrollingText.GetComponent<TMP_Text>().text == leader + " line 1", 600));
		Confirm();
		Confirm();
		Assert.True(Host.RunUntil(() => chain.GetES() == EventChain_Cola_A.EventState.battle, 1200));
		PlayerOoblet ooblet = Assert.Single(OobletManager.I().playerOoblets);
		Assert.Equal(species, ooblet.stats.oobletType.species);
		Assert.Equal(creature, ooblet.stats.NickName);
		Assert.Equal(1, ooblet.stats.level);
		Assert.True(ooblet.stats.OC().GetComponent<FollowBaby>().doFollow);
	}

	/// <summary>
	/// The club quest desk panel (UI_ClubhouseQuest): the headers, the clipboard with its quest
	/// card (bg with its corners and text), the backdrop, the in-progress mark, the accept button,
	/// and one colour set per Clubhouse value.
	/// </summary>
	static void ClubhouseQuestPanel()
	{
		World.RegisterPanel<UI_ClubhouseQuest>((root, desk) =>
		{
			GameObject panel = root.transform.Find("panel").gameObject;
			desk.header1 = World.Contained(panel, "header1");
			desk.header1.container.gameObject.AddComponent<Image>();
			desk.header2 = World.Child<TextMeshProUGUI>(panel, "header2");
			World.Child<MeshFilter>(panel, "clipboard");
			desk.questRoot = World.Child<MyContentSizeFitter>(panel, "quest").transform;
			GameObject bg = World.Child<Image>(desk.questRoot.gameObject, "bg").gameObject;
			World.Child<Image>(bg, "corner1");
			World.Child<Image>(bg, "corner2");
			World.Contained(bg, "text");
			desk.modalbg = World.Child<Image>(panel, "modalbg");
			desk.active = World.Child<RectTransform>(panel, "active").gameObject;
			desk.acceptBtn = World.Child<AltButtonJuice2>(panel, "accept");
			desk.gfx = new UI_ClubhouseQuest.ClubhouseSpecificUI[Enum.GetNames(typeof(Clubhouse)).Length];
			for (int i = 0; i < desk.gfx.Length; i++)
			{
				desk.gfx[i] = new UI_ClubhouseQuest.ClubhouseSpecificUI();
			}
		});
	}

	// J39: each club's desk shows the club's next quest; accepting it records it as that club's
	// running quest, and back at the desk it shows as in progress and can't be accepted again.
	// Once done, the desk offers a quest made from the club's random templates.
	[Fact]
	public void TheClubDeskGivesItsQuestOnce()
	{
		Running();
		ClubhouseQuestPanel();
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
		PlayerAndCamera();
		foreach (Clubhouse club in new[] { Clubhouse.mossprouts, Clubhouse.peaksnubs, Clubhouse.mimpins })
		{
			Open(Desk(club));
			Assert.Equal(club + " quest 1", Shown());
			World.Press(RewiredConsts.Action.Cancel);
			Assert.True(Host.RunUntil(() => UI_ClubhouseQuest.instance == null && GameManager.I().InNormalState(), 300));
		}

		Interactable interactable = Desk(Clubhouse.frunbuns);
		Open(interactable);
		UI_ClubhouseQuest board = UI_ClubhouseQuest.instance;
		Assert.False(board.active.activeSelf);
		Assert.Equal("frunbuns quest 1", Shown());

		board.AcceptQuest();
		QuestStatus running = WorldManager.I().GetClubhouseQuest(Clubhouse.frunbuns);
		Assert.NotNull(running);
		QuestData data = QuestLibrary.Get().frunbuns_clubhouseQuests[0].questData;
		Assert.Same(data, running.questData);
		Assert.Contains(running, QuestManager.I().quests);
		Assert.True(Host.RunUntil(() => UI_ClubhouseQuest.instance == null && GameManager.I().InNormalState(), 300));

		Open(interactable);
		Assert.True(UI_ClubhouseQuest.instance.active.activeSelf);
		UI_ClubhouseQuest.instance.AcceptQuest();
		Assert.Single(QuestManager.I().quests, q => q.questData == data);
		World.Press(RewiredConsts.Action.Cancel);
		Assert.True(Host.RunUntil(() => UI_ClubhouseQuest.instance == null && GameManager.I().InNormalState(), 300));

		// A tilled tile completes it.
		Stats.Statistics.I().LogAction(Stats.ActionType.tileTilled, 1);
		QuestManager.I().Tick();
		Assert.Null(WorldManager.I().GetClubhouseQuest(Clubhouse.frunbuns));
		Open(interactable);
		Assert.False(UI_ClubhouseQuest.instance.active.activeSelf);
		Assert.Equal("frunbuns todo 1", Shown());
	}

	/// <summary>A club's quest desk in the clubhouse.</summary>
	static Interactable Desk(Clubhouse club)
	{
		GameObject go = new GameObject(club + "Desk");
		Interactable interactable = go.AddComponent<Interactable>();
		ClubhouseQuestInteractor desk = go.AddComponent<ClubhouseQuestInteractor>();
		desk.clubhouse = club;
		desk.cs = AssetRegistry.Load<CameraSetting>("Assets/Data/Cameras/default.asset");
		interactable.interactor = desk;
		return interactable;
	}

	/// <summary>The quest text on the open desk's clipboard.</summary>
	static string Shown()
	{
		return UI_ClubhouseQuest.instance.questRoot.Find("bg/text").GetComponent<ContainedText>().textComponent.text;
	}

	/// <summary>The player presses the desk, and its quest panel opens after the camera move.</summary>
	static void Open(Interactable desk)
	{
		World.Press(desk);
		Assert.Equal(GameManager.GameState.cutscene, GameManager.I().currentState);
		Assert.True(Host.RunUntil(() => UI_ClubhouseQuest.instance != null, 300));
	}
}
