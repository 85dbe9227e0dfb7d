using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Minigames.MinigameTypesetting;
using Xunit;

/// <summary>J45–J48, J55–J60: mining, fishing, reconstitooter, capsule machine, typesetting, photos, snowglobes, printer, seasons, the book.</summary>
[Collection("engine")]
public class ActivityTests
{
	/// <summary>
	/// A new game on the farm (World.NewGame) with the player as a scene load makes it
	/// (DataLibrary.playerPrefab2), and the farm's region log as the farm scene's load makes it.
	/// </summary>
	static Player NewGame()
	{
		World.NewGame();
		World.RegisterPlayer();
		Player player = UnityEngine.Object.Instantiate(DataLibrary.Get().playerPrefab2).GetComponent<Player>();
		Player.instance = player;
		WorldManager.I().CreateRegionLog(SceneTag.playerFarm);
		AssetRegistry.RegisterPrefab("Assets/Audio/Source2D.prefab", go => go.AddComponent<AudioSource>());
		AssetRegistry.RegisterPrefab("Assets/Audio/Source3D.prefab", go => go.AddComponent<AudioSource>());
		return player;
	}

	static T Item<T>(string uuid) where T : CollectableItem
	{
		return (T)FullItemLibrary.Get().GetItemByUUID(uuid);
	}

	/// <summary>An item the player has had before, so getting one again goes straight to the bag.</summary>
	static CollectableItem Known(string uuid)
	{
		CollectableItem item = Item<CollectableItem>(uuid);
		Stats.Statistics.I().LogCollectionOfItem(item, 0);
		return item;
	}

	static PlayerInteraction Act(IInteractable target, int btn, InventoryCell held = null)
	{
		var i = new PlayerInteraction(null, held, btn);
		target.DetermineAction(i);
		i.TryToTriggerActionMethod();
		return i;
	}

	// ---------------------------------------------------------------- J45 mining

	[Fact]
	public void J45_SwingCostsEnergyAndBurstsNurniesThatArePickedUp()
	{
		Player player = NewGame();
		ItemPanels();
		CollectableItem nurny = Known("item-nurny");
		GameObject spot = new GameObject("mineSpot");
		Pickaxe_Interactor mine = spot.AddComponent<Pickaxe_Interactor>();
		mine.dropPosition = World.Child<Transform>(spot, "drop");
		mine.particlePosition = World.Child<Transform>(spot, "particles");
		Assert.Same(mine, Pickaxe_Interactor.instance);
		var offer = new PlayerInteraction(null, null, 0);
		mine.DetermineAction(offer);
		Assert.Equal("BeginMine", offer.GetActionString(false));
		GameManager.I().specialFeature_tenMinuteLoop = true;
		offer = new PlayerInteraction(null, null, 0);
		mine.DetermineAction(offer);
		Assert.Equal("null", offer.GetActionString(false));
		GameManager.I().specialFeature_tenMinuteLoop = false;
		Pickaxe pickaxe = new GameObject("pickaxe").AddComponent<Pickaxe>();
		pickaxe.groundPuff_forMine = new GameObject("puff");
		pickaxe.groundPuff_forMine2 = new GameObject("puff2");
		float energy = InventoryManager.I().currentPlayerEnergy;
		int ticks = GameManager.I().timeOfDayInTicks;

		pickaxe.Hit(); // the swing's animation event

		Assert.Equal(energy - Pickaxe.energyCost, InventoryManager.I().currentPlayerEnergy);
		Assert.Equal(ticks + 10, GameManager.I().timeOfDayInTicks);
		NewPhysicsPickup[] drops = UnityEngine.Object.FindObjectsOfType<NewPhysicsPickup>();
		Assert.InRange(drops.Length, 1, 2);
		Assert.All(drops, p => Assert.Same(nurny, p.item));
		// The pickups become collectable and fly to the player's hand, standing beside them.
		player.transform.position = mine.dropPosition.position;
		foreach (NewPhysicsPickup p in drops)
		{
			p.transform.position = player.hand.position;
		}
		Assert.True(Host.RunUntil(() => InventoryManager.PlayerInv().NumberOfThisItem(nurny) == drops.Length, 600));
	}

	/// <summary>The error tip the jobs' refusals open (its prefab's text box).</summary>
	static void ErrorTip()
	{
		World.RegisterPanel<UI_ErrorTip>(delegate(GameObject root, UI_ErrorTip panel)
		{
			panel.textContainer = World.Child<ContainedText>(root, "text");
			panel.textContainer.container = panel.textContainer.GetComponent<RectTransform>();
			panel.textContainer.textComponent = World.Child<TextMeshProUGUI>(panel.textContainer.gameObject, "tmp");
			panel.textContainer.gameObject.AddComponent<NewNewTest>();
		});
	}

	// ---------------------------------------------------------------- J47 reconstitooter

	[Fact]
	public void J47_CanDepositedFromTheHotbarTurnsIntoSlurryOverTime()
	{
		NewGame();
		World.RegisterPanel<UI_ReconstitooterHUD>(delegate(GameObject root, UI_ReconstitooterHUD hud)
		{
			hud.cvs = root.GetComponent<Canvas>();
			hud.slurryNum = World.Child<TextMeshProUGUI>(root, "slurry");
			hud.meter = World.Child<UI_LinearMeter>(root, "meter");
			hud.indicator = World.Child<RectTransform>(root, "indicator");
		});
		CollectableItem can = Item<CollectableItem>("0aeb9d3a37f04964198633c3cea10d3c");
		CollectableItem nurny = Item<CollectableItem>("item-nurny");
		InventoryContainer inv = InventoryManager.PlayerInv();
		inv.Add(can, 2);
		inv.Add(nurny, 1);
		GameObject go = new GameObject("reconstitooter");
		NewReconstitooter machine = go.AddComponent<NewReconstitooter>();
		machine.top = World.Child<Transform>(go, "top");

		// Not built yet: the machine offers nothing.
		Assert.Equal("null", Act(machine, 1, inv.GetCellContainingItem(can)).GetActionString(false));
		TownProjectState.Get(TownProjects.TownProjectTag.reconstitooterNew).status = TownProjects.TownProjectStatus.done;

		Act(machine, 1, inv.GetCellContainingItem(can));
		Assert.Equal("null", Act(machine, 1, inv.GetCellContainingItem(nurny)).GetActionString(false)); // a nurny is no can
		Assert.Equal(1, inv.NumberOfThisItem(can));
		Assert.Equal(1, inv.NumberOfThisItem(nurny));
		RegionData.ReconstitooterData data = RegionData.ReconstitooterData.Get("");
		Assert.Same(can, Assert.Single(data.processingItems));
		Assert.Equal(1, Stats.Statistics.I().GetCountOfAction(Stats.ActionType.reconstitootedACan));

		// The machine runs at an eighth of real time: a can of slurry value 3 takes 24 s.
		Host.RunFrames(30, 1f / 3f);
		Assert.Single(data.processingItems);
		Assert.Equal(1, data.slurry);
		Assert.NotNull(UI_ReconstitooterHUD.instance);
		Host.RunFrames(45, 1f / 3f);
		Assert.Empty(data.processingItems);
		Assert.Equal(3, data.slurry);

		// At the machine, the panel turns slurry into bait (a basic bait costs 2); 1 left buys none.
		CameraRig();
		machine.camSetting = AssetRegistry.Load<CameraSetting>("Assets/Data/Cameras/default.asset");
		machine.playerHook = World.Child<Transform>(go, "playerHook");
		World.RegisterPanel<UI_NewReconstitooter>(delegate(GameObject root, UI_NewReconstitooter panel)
		{
			panel.canvas = root.GetComponent<Canvas>();
			panel.invRend = World.Child<NewInventoryRenderer>(root, "inventory");
			panel.invRend.lbh = List(panel.invRend.gameObject, "cells");
			panel.invRend.grid = panel.invRend.lbh.gameObject.AddComponent<CustomGridLayoutGroup>();
			panel.invRend.hotbarbg = World.Child<RectTransform>(panel.invRend.gameObject, "hotbarbg");
			panel.invRend.invbg = World.Child<RectTransform>(panel.invRend.gameObject, "invbg");
			panel.processingLbh = List(World.Child<RectTransform>(root, "processing").gameObject, "list");
			panel.baitsLbh = List(root, "baits");
			panel.baitCost = World.Child<TextMeshProUGUI>(World.Child<RectTransform>(root, "cost").gameObject, "baitCost");
			panel.fitters = new MyContentSizeFitter[0];
			panel.inventoryHeader_ct = Contained(root, "inventoryHeader");
			panel.slurryHeader_ct = Contained(root, "slurryHeader");
			panel.baitsHeader_ct = Contained(root, "baitsHeader");
			panel.slurryCount = World.Child<TextMeshProUGUI>(root, "slurryCount");
		});
		CollectableItem bait = ItemLibrary.Get().baits[0];
		Known(bait.referenceUUID);
		ItemPanels();
		Act(machine, 0);
		Assert.True(Host.RunUntil(() => UI_NewReconstitooter.instance != null, 120));
		UI_NewReconstitooter ui = UI_NewReconstitooter.instance;
		Assert.Equal("3", ui.slurryCount.text);
		ui.baitsLbh.Submit(ui.baitsLbh.uiList.items[0]);
		Assert.Equal(1, data.slurry);
		Assert.Equal(1, inv.NumberOfThisItem(bait));
		Assert.Equal("1", ui.slurryCount.text);
		Host.RunFrames(30); // past the list's double-click window
		ui.baitsLbh.Submit(ui.baitsLbh.uiList.items[0]);
		Assert.Equal(1, data.slurry);
		Assert.Equal(1, inv.NumberOfThisItem(bait));
	}

	// ---------------------------------------------------------------- J48 capsule machine

	/// <summary>A prize cell of the capsule panel: the usual cell with its mesh, tooltip and number.</summary>
	static void PrizeCell(GameObject cell)
	{
		cell.AddComponent<Image>();
		World.Child<RenderUIMesh>(cell, "mesh");
		World.Child<LittleTooltip_JustTxtNotGlyph>(cell, "tip");
		World.Child<TextMeshProUGUI>(World.Child<RectTransform>(cell, "numRoot").gameObject, "num");
	}

	[Fact]
	public void J48_TokensBuyACapsuleFromTheMachinesSetAndTooFewAreRefused()
	{
		NewGame();
		CameraRig();
		ItemPanels();
		World.RegisterPanel<UI_InfoDialog>((root, dialog) => dialog.text = World.Child<TextMeshProUGUI>(root, "text"));
		World.RegisterPanel<UI_Gotsapon_New>(delegate(GameObject root, UI_Gotsapon_New panel)
		{
			panel.getButton = World.Child<AltButtonJuice2>(root, "get");
			panel.lbh = List(root, "prizes");
			PrizeCell(panel.lbh.uiList.sourceItem);
			panel.cell0 = World.Child<RectTransform>(root, "cell0").gameObject;
			PrizeCell(panel.cell0);
			panel.gummiesIcon = World.Child<RenderUIMesh>(root, "tokenIcon");
			panel.playerMoney = World.Child<TextMeshProUGUI>(root, "money");
		});
		// The machine is found in ItemLibrary.gotsapons by its object's name; its capsule animates.
		GameObject go = new GameObject("gotsapon_portForward");
		Gotsapon machine = go.AddComponent<Gotsapon>();
		World.Child<Animation>(go, "capsule");
		CollectableItem token = FullItemLibrary.Get().GetItemByUUID("fdb240eac1fd3bf408d26c109d700fab");
		CollectableItem bowtie = Known("b0e70000000000000000000000000002"); // worn items are had once
		CollectableItem teacup = Item<CollectableItem>("7eacc0f0000000000000000000000001");
		InventoryContainer inv = InventoryManager.PlayerInv();
		inv.Add(token, 3);

		Act(machine, 0);
		Assert.Equal(GameManager.GameState.cutscene, GameManager.I().currentState);
		Assert.True(Host.RunUntil(() => UI_Gotsapon_New.instance != null, 120));
		UI_Gotsapon_New panel = UI_Gotsapon_New.instance;
		Assert.Equal(1, panel.lbh.uiList.currentSize); // prize #1 in cell0, #2 in the list
		Assert.Equal("#2", panel.lbh.uiList.items[0].transform.Find("numRoot/num").GetComponent<TMP_Text>().text);
		Assert.True(panel.getButton.IsDisabled());
		Assert.False(machine.CanBeGot(bowtie));
		Assert.True(machine.CanBeGot(teacup));

		panel.Get(); // 3 of 5 tokens
		Assert.NotNull(UI_InfoDialog.instance);
		Assert.Equal(3, inv.NumberOfThisItem(token));

		inv.Add(token, 4);
		panel.Get();
		Assert.Equal(2, inv.NumberOfThisItem(token));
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
		Assert.Equal(1, inv.NumberOfThisItem(teacup)); // the bowtie, owned once, is never drawn
		Assert.Equal(0, inv.NumberOfThisItem(bowtie));
		Assert.True(Host.RunUntil(() => GameManager.I().currentState == GameManager.GameState.normal, 120));
	}

	// ---------------------------------------------------------------- J55 typesetting puzzle

	/// <summary>A prefab's private [SerializeField] field, filled as the prefab would hold it.</summary>
	static void Fill(object target, string field, object value)
	{
		target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
	}

	/// <summary>The typesetting panel: the grid list of piece cells (piece and solved images, canvases, button, number).</summary>
	static void TypesettingPanels()
	{
		World.RegisterPanel<UI_MinigameTypesetting>(delegate(GameObject root, UI_MinigameTypesetting panel)
		{
			GridLayoutGroup grid = World.Child<GridLayoutGroup>(root, "grid");
			ListBehaviourHandler lbh = grid.gameObject.AddComponent<ListBehaviourHandler>();
			lbh.uiList = grid.gameObject.AddComponent<UI_List>();
			GameObject cell = new GameObject("piece", typeof(RectTransform), typeof(Canvas));
			cell.SetActive(false);
			cell.transform.SetParent(grid.transform, false);
			Canvas backing = World.Child<Canvas>(cell, "backing");
			backing.gameObject.AddComponent<CanvasGroup>();
			GameObject btn = World.Child<Button>(cell, "btn").gameObject;
			btn.AddComponent<AltButtonJuice2>();
			World.Child<TextMeshProUGUI>(btn, "id");
			UI_MinigameTypesettingGridObj obj = cell.AddComponent<UI_MinigameTypesettingGridObj>();
			Fill(obj, "pieceImage", World.Child<Image>(cell, "pieceImage"));
			Fill(obj, "bgSolvedImage", World.Child<Image>(cell, "bgSolved"));
			Fill(obj, "backingCanvas", backing);
			lbh.uiList.sourceItem = cell;
			Fill(panel, "gridGrp", grid);
			Fill(panel, "lstHandler", lbh);
			Fill(panel, "openSound", new AudioProperties());
		});
		World.RegisterPanel<UI_TypesettingNewspaper>(delegate(GameObject root, UI_TypesettingNewspaper paper)
		{
			paper.isModal = true;
			Fill(paper, "newspaperTr", World.Child<RectTransform>(root, "newspaper"));
			Fill(paper, "newspaperImg", World.Child<Image>(root, "newspaperImg"));
			Fill(paper, "tooltip", World.Child<CanvasGroup>(root, "tooltip"));
			Fill(paper, "sound", new AudioProperties());
			Fill(paper, "closingSound", new AudioProperties());
		});
	}

	[Fact]
	public void J55_SlidingTheLastPieceSolvesTheSavedBoardAndRewardsUpToThreeTimesADay()
	{
		NewGame();
		CameraRig();
		ItemPanels();
		ErrorTip();
		TypesettingPanels();
		AssetRegistry.Register("Assets/Textures/typesettingPuzzle.png", new Texture2D(512, 512)); // the puzzle's sheet
		MinigameSlidingPuzzleData data = AssetRegistry.Load<MinigameSlidingPuzzleData>("Assets/Data/Minigames/TypesettingPuzzle.asset");
		PuzzleTypesettingInteractable press = new GameObject("typesetting").AddComponent<PuzzleTypesettingInteractable>();
		Fill(press, "puzzleID", "press");
		Fill(press, "puzzleDefinitions", new[] { data });
		// Today's board, saved one move from solved: slot 2 holds the blank (piece 3), slot 3 piece 2.
		WorldManager.I().slidingPuzzleMinigame = new List<SlidingPuzzleMinigame>
		{
			new SlidingPuzzleMinigame { puzzleID = "press", puzzleData = data, currentPositions = new[] { 0, 1, 3, 2 } },
		};
		WorldManager.I().typeSettingMinigameLastPlayedDay = GameManager.I().day;
		CollectableItem teacup = Known("7eacc0f0000000000000000000000001");

		Act(press, 0);
		UI_MinigameTypesetting panel = UIManager.I().GetOpenPanel<UI_MinigameTypesetting>();
		Assert.NotNull(panel);
		ListBehaviourHandler grid = panel.GetComponentInChildren<ListBehaviourHandler>();
		Assert.Equal(4, grid.uiList.currentSize);
		Assert.False(grid.uiList.items[2].GetComponentInChildren<TMP_Text>().enabled); // the blank
		SlidingPuzzleMinigame puzzle = Assert.Single(WorldManager.I().slidingPuzzleMinigame);

		grid.Submit(grid.uiList.items[1]); // not beside the blank: stays
		Host.RunFrames(30);
		Assert.Equal(new[] { 0, 1, 3, 2 }, puzzle.currentPositions);
		grid.Submit(grid.uiList.items[3]);
		Assert.True(Host.RunUntil(() => WorldManager.I().typeSettingMinigameTimesPlayed == 1, 120));
		Assert.Equal(new[] { 0, 1, 2, 3 }, puzzle.currentPositions);
		Assert.Empty(WorldManager.I().slidingPuzzleMinigame);
		UI_TypesettingNewspaper paper = UIManager.I().GetOpenPanel<UI_TypesettingNewspaper>();
		Assert.NotNull(paper);

		// The reward comes once the newspaper is put away.
		Host.RunFrames(10);
		paper.BeginClose();
		Assert.True(Host.RunUntil(() => UI_JunkGet_Simple.instance != null && !UI_JunkGet_Simple.instance.opening, 600));
		Assert.True(Host.RunUntil(() =>
		{
			if (UI_JunkGet_Simple.ClosedOrClosing())
			{
				return true;
			}
			UI_JunkGet_Simple.instance.GetItems();
			return false;
		}, 600));
		Assert.Equal(1, InventoryManager.PlayerInv().NumberOfThisItem(teacup));

		// The fourth play of the day is refused.
		WorldManager.I().typeSettingMinigameTimesPlayed = 3;
		Host.RunUntil(() => UIManager.I().GetOpenPanel<UI_MinigameTypesetting>() == null, 120);
		Act(press, 0);
		Assert.NotNull(UI_ErrorTip.instance);
		Assert.Null(UIManager.I().GetOpenPanel<UI_MinigameTypesetting>());
	}

	// ---------------------------------------------------------------- J58 3D printer

	[Fact]
	public void J58_AFloppyUnlocksATrinketThatThePrinterPrintsForNurnies()
	{
		NewGame();
		CameraRig();
		ItemPanels();
		World.RegisterPanel<UI_ConfirmationDialog>(delegate(GameObject root, UI_ConfirmationDialog panel)
		{
			panel.isModal = true;
			panel.text = World.Child<TextMeshProUGUI>(root, "text");
			panel.box = World.Child<RectTransform>(root, "box");
			panel.yesBtn = Contained(root, "yes");
			panel.noBtn = Contained(root, "no");
		});
		GameObject go = new GameObject("printer");
		ThreeDeePrinter printer = go.AddComponent<ThreeDeePrinter>();
		printer.hookA = World.Child<Transform>(go, "hookA");
		printer.hookB = World.Child<Transform>(go, "hookB");
		printer.mask = World.Child<Transform>(go, "mask");
		printer.woosh = World.Child<ParticleSystem>(go, "woosh");
		printer.cameraSetting = printer.cameraSetting2 = AssetRegistry.Load<CameraSetting>("Assets/Data/Cameras/default.asset");
		World.Child<Transform>(go, "playerHook").position = new Vector3(1, 0, 2);
		CollectableItem floppy = Known("item-floppydisk");
		CollectableItem trinket = Known("item-trinket");
		CollectableItem nurny = Known("item-nurny");
		InventoryContainer inv = InventoryManager.PlayerInv();
		inv.Add(floppy, 1);

		// Before any creature is scanned the drive takes nothing.
		Assert.Equal("null", Act(printer, 1).GetActionString(false));
		Stats.Statistics.I().LogAction(Stats.ActionType.scanOoblet, 1);
		Assert.Same(trinket, FigurineLibrary.Get().GetUnlockableTrinket());
		Act(printer, 1);
		UI_ConfirmationDialog.instance.Yes();
		Assert.Equal(0, inv.NumberOfThisItem(floppy));
		Assert.Null(FigurineLibrary.Get().GetUnlockableTrinket()); // unlocked: no more to load

		// The printer panel's confirmed trinket (UI_Printer.PrintItem) prints for 100 nurnies.
		inv.Add(nurny, 120);
		printer.BeginPrint(trinket);
		Assert.True(Host.RunUntil(() => inv.NumberOfThisItem(trinket) == 1, 400, 0.05f));
		Assert.Equal(20, inv.NumberOfThisItem(nurny));
		Assert.Equal(new Vector3(1, 0, 2), Player.instance.transform.position);
		Assert.Equal(GameManager.GameState.normal, GameManager.I().currentState);
	}

	// ---------------------------------------------------------------- J60 town map

	/// <summary>A map list: rows with a label, a hover mark and the portrait on the button and the hover.</summary>
	static ListBehaviourHandler MapList(GameObject parent, string name)
	{
		GameObject list = World.Child<RectTransform>(parent, name).gameObject;
		ListBehaviourHandler lbh = list.AddComponent<ListBehaviourHandler>();
		lbh.uiList = list.AddComponent<UI_List>();
		GameObject row = World.Child<RectTransform>(list, "row").gameObject;
		Contained(row, "label");
		World.Child<Image>(World.Child<RectTransform>(row, "hover").gameObject, "portrait");
		World.Child<Image>(World.Child<Button>(row, "btn").gameObject, "portrait");
		lbh.uiList.sourceItem = row;
		return lbh;
	}

	[Fact]
	public void J60_TheTownMapPlacesTownsfolkAndOpenTasksBetweenItsCorners()
	{
		NewGame();
		CameraRig();
		World.RegisterPanel<UI_TinstleTasks_New>(delegate(GameObject root, UI_TinstleTasks_New board)
		{
			board.showThese = new List<TownProjects.TownProjectTag> { TownProjects.TownProjectTag.scanner, TownProjects.TownProjectTag.threePlennysOrders };
			board.bgColors = board.tagColors = board.textColors = new Color[5];
		});
		World.RegisterPanel<UI_TownMap>(delegate(GameObject root, UI_TownMap panel)
		{
			panel.map = World.Child<RectTransform>(root, "map");
			panel.map.sizeDelta = new Vector2(400, 400);
			panel.npcsList = MapList(root, "npcs");
			panel.oobletsList = MapList(root, "ooblets");
			panel.tinstleTasksList = MapList(root, "tasks");
			panel.tinstleTaskRenderer = World.Child<RectTransform>(root, "taskRenderer");
			GameObject bg = World.Child<Image>(World.Child<RectTransform>(panel.tinstleTaskRenderer.gameObject, "btn").gameObject, "bg").gameObject;
			World.Child<TextMeshProUGUI>(World.Child<RectTransform>(bg, "taskName_container").gameObject, "txt");
			World.Child<Image>(Contained(bg, "tag").gameObject, "bg");
		});
		// The town's corner markers and its region log, as the town scene holds them.
		new GameObject("badgetown_topLeft").transform.position = Vector3.zero;
		new GameObject("badgetown_bottomRight").transform.position = new Vector3(120, 0, 120);
		WorldManager.I().CreateRegionLog(SceneTag.newBadgetown_whitebox);
		RegionLog.Get(SceneTag.newBadgetown_whitebox).TickHerds(SceneInfo.Get(SceneTag.newBadgetown_whitebox));
		TownProjectState.Get(TownProjects.TownProjectTag.scanner).status = TownProjects.TownProjectStatus.available;
		TownProjectState.Get(TownProjects.TownProjectTag.threePlennysOrders).status = TownProjects.TownProjectStatus.done;
		List<NPCName> townsfolk = NPCLibrary.Get().GetBefriendableNPCs();
		Assert.NotEmpty(townsfolk);
		NPCStatus walker = NPCStatus.Get(townsfolk[0]);
		walker.npcInScene = new GameObject("npc").AddComponent<NPCController>();
		walker.npcInScene.enabled = false; // only where it stands matters here
		walker.npcInScene.transform.position = new Vector3(30, 0, 60);
		TownMap_Interactor wallMap = new GameObject("townMap").AddComponent<TownMap_Interactor>();

		Act(wallMap, 0);
		UI_TownMap map = UI_TownMap.instance;
		Assert.NotNull(map);
		Assert.Equal(map.befriendable.Count, map.npcsList.uiList.currentSize);
		Assert.Equal(townsfolk.Count + (EventChain_AfterHq.GetES() < EventChain_AfterHq.EventState.done ? 1 : 0), map.befriendable.Count);
		Assert.Equal(new[] { TownProjects.TownProjectTag.scanner }, map.availableTownProjects); // only open tasks
		Assert.True(Host.RunUntil(() => !map.opening, 120));
		Host.RunFrames(1);
		Assert.True(map.tinstleTaskRenderer.gameObject.activeSelf); // the first task, selected, is described
		int row = map.befriendable.IndexOf(townsfolk[0]);
		Assert.Equal(new Vector2(100, -200), ((RectTransform)map.npcsList.uiList.items[row].transform).anchoredPosition);
	}

	[Fact]
	public void J60_TheBookOpensOnItsLastPageTheFriendsListedMetFirst()
	{
		NewGame();
		CameraRig();
		World.RegisterPanel<UI_GrumboireModal>(delegate(GameObject root, UI_GrumboireModal book)
		{
			GrumboireTabs tabs = World.Child<GrumboireTabs>(root, "tabs");
			int pages = UILibrary.Get().grumboirePages.Length;
			tabs.tabs = new Transform[pages];
			tabs.texts = new TMP_Text[pages];
			for (int i = 0; i < pages; i++)
			{
				tabs.texts[i] = World.Child<TextMeshProUGUI>(root, "tab" + i);
				tabs.tabs[i] = tabs.texts[i].transform;
			}
			tabs.colors = new[] { Color.white, Color.gray };
			tabs.scale = new[] { 1f, 0.9f };
		});
		World.RegisterPanel<UI_AlmanacFriends>(delegate(GameObject root, UI_AlmanacFriends page)
		{
			page.npcsLbh = MapList(root, "npcs");
			GameObject row = page.npcsLbh.uiList.sourceItem;
			UI_AlmanacFriend friend = row.AddComponent<UI_AlmanacFriend>();
			friend.portrait = World.Child<Image>(row, "portrait");
			friend.notMet = World.Child<RectTransform>(row, "notMet").gameObject;
			friend.dailyoIndicator = World.Child<Image>(row, "daily");
			friend.hankerIndicator = World.Child<RectTransform>(row, "hanker").gameObject;
			page.stickersLbh = MapList(World.Child<RectTransform>(root, "stickers").gameObject, "list");
		});
		List<NPCName> townsfolk = NPCLibrary.Get().GetBefriendableNPCs();
		NPCName pal = townsfolk[townsfolk.Count - 1];
		NPCStatus.Get(pal).met = true; // as the first talk leaves it (the last listed: met ones come first)
		UI_GrumboireModal.lastPage = UILibrary.GrumboirePage.friends; // the page the book was last left on

		UIManager.I().GetPanel<UI_GrumboireModal>().OpenLast(); // the book button (InputController.GrumboireBtn)

		UI_AlmanacFriends friends = UI_AlmanacFriends.instance;
		Assert.NotNull(friends);
		Assert.Equal(townsfolk.Count, friends.npcsLbh.uiList.currentSize);
		Assert.Equal(pal, friends.befriendable[0]);
		Assert.False(friends.npcsLbh.uiList.items[0].GetComponent<UI_AlmanacFriend>().notMet.activeSelf);
		for (int i = 1; i < townsfolk.Count; i++)
		{
			Assert.True(friends.npcsLbh.uiList.items[i].GetComponent<UI_AlmanacFriend>().notMet.activeSelf);
		}
		Assert.Equal(UILibrary.GrumboirePage.friends, UI_GrumboireModal.lastPage);
	}

	// ---------------------------------------------------------------- J59 seasonal events

	[Fact]
	public void J59_SeasonalContentFollowsTheDateAndTheUserPreference()
	{
		NewGame();
		MetaManager.userPreferences_preLoaded = new MetaManager.UserPreferences().Init(); // the user's preferences, fresh
		DateTime now = GameManager.Date();
		bool halloween = now >= new DateTime(now.Year, 10, 1) && now < new DateTime(now.Year, 11, 16);
		bool festive = now.Month == 12 || (now.Month == 1 && now.Day <= 10) || (now.Year == 2023 && now.Month == 11 && now.Day >= 26);

		MetaManager.I().UserPrefs().seasonalContent = true;
		GameManager.seasonalContentDisabled_gm = 0;
		Assert.Equal(halloween, GameManager.HalloweenDate());
		Assert.Equal(festive, GameManager.FestiveDate());
		Assert.Equal(now.Month == 5 || (now.Month == 4 && now.Day >= 18), GameManager.SpringDate());

		MetaManager.I().UserPrefs().seasonalContent = false;
		GameManager.seasonalContentDisabled_gm = 0;
		Assert.False(GameManager.HalloweenDate());
		Assert.False(GameManager.FestiveDate());
		Assert.False(GameManager.SpringDate());
		GameManager.seasonalContentDisabled_gm = 0;
	}

	// ---------------------------------------------------------------- J46 fishing

	/// <summary>
	/// A list of a panel prefab: UI_List with its handler and the usual cell (btn with icon and
	/// amount badge, tooltip).
	/// </summary>
	static ListBehaviourHandler List(GameObject parent, string name)
	{
		GameObject list = World.Child<RectTransform>(parent, name).gameObject;
		ListBehaviourHandler lbh = list.AddComponent<ListBehaviourHandler>();
		lbh.uiList = list.AddComponent<UI_List>();
		GameObject cell = World.Child<RectTransform>(list, "cell").gameObject;
		GameObject btn = World.Child<Button>(cell, "btn").gameObject;
		btn.AddComponent<Image>();
		btn.AddComponent<ToolTipper>();
		World.Child<Image>(btn, "icon");
		World.Child<TextMeshProUGUI>(World.Child<Image>(btn, "amt_bg").gameObject, "amt");
		lbh.uiList.sourceItem = cell;
		return lbh;
	}

	static ContainedText Contained(GameObject parent, string name)
	{
		ContainedText text = World.Child<ContainedText>(parent, name);
		text.container = text.GetComponent<RectTransform>();
		text.textComponent = World.Child<TextMeshProUGUI>(text.gameObject, "tmp");
		return text;
	}

	/// <summary>The popups a new or added item opens: the item alert and the reward panel.</summary>
	static void ItemPanels()
	{
		World.RegisterPanel<UI_BetterLittleAlert>((root, alert) =>
		{
			alert.colors = new[] { new NumberLibrary.ColourPairing(), new NumberLibrary.ColourPairing(), new NumberLibrary.ColourPairing(), new NumberLibrary.ColourPairing() };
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
		World.RegisterPanel<UI_GenericModal>((root, modal) => modal.randomizedColors = new[] { Color.white });
		World.RegisterPanel<UI_JunkGet_Simple>((root, junk) =>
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
	}

	/// <summary>The level's camera rig (CameraLerp with the main camera) and the UI's event system.</summary>
	static CameraLerp CameraRig()
	{
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
		GameObject rig = new GameObject("CameraRig");
		Transform pitch = World.Child<Transform>(rig, "pitch");
		GameObject cam = new GameObject("Main Camera", typeof(Camera));
		cam.tag = "MainCamera";
		cam.transform.SetParent(pitch, false);
		CameraLerp lerp = rig.AddComponent<CameraLerp>();
		lerp.pitchController = pitch;
		lerp.twistController = pitch;
		lerp.cameraTransform = cam.transform;
		lerp.SwitchState(AssetRegistry.Load<CameraSetting>("Assets/Data/Cameras/default.asset")); // the scene's camera, as its load sets it
		return lerp;
	}

	[Fact]
	public void J46_CastWithBaitCatchesFromTheSpotsTableAndReelsItIn()
	{
		NewGame();
		CameraRig();
		ItemPanels();
		World.RegisterPanel<UI_Fishing>(delegate(GameObject root, UI_Fishing panel)
		{
			panel.baitslbh = List(root, "baits");
			panel.fishBtnGrp = World.Child<RectTransform>(root, "fishBtnGrp");
			panel.baitsGrp = World.Child<RectTransform>(root, "baitsGrp");
			panel.okGrp = World.Child<RectTransform>(root, "okGrp");
			panel.resultsGrp = World.Child<RectTransform>(root, "resultsGrp");
			panel.doneGrp = World.Child<RectTransform>(root, "doneGrp");
			panel.offHk = World.Child<RectTransform>(root, "offHk");
			panel.onHk = World.Child<RectTransform>(root, "onHk");
			panel.resultsOn = World.Child<RectTransform>(root, "resultsOn");
			panel.resultsOff = World.Child<RectTransform>(root, "resultsOff");
			panel.chosenBaitT = Contained(root, "chosenBait");
			panel.itemName = new TMP_Text[] { World.Child<TextMeshProUGUI>(root, "itemName") };
		});
		new GameObject("bobb").AddComponent<MeshRenderer>();
		new GameObject("ripples").AddComponent<ParticleSystem>();
		FishingSpot spot = new GameObject("fishingSpot").AddComponent<FishingSpot>();
		spot.playerHook = World.Child<Transform>(spot.gameObject, "playerHook");
		spot.playerHook.position = new Vector3(3, 0, 4);
		spot.rodPrefab = new GameObject("rod"); // the rod's cast and reel are animation (see below)
		CollectableItem bait = ItemLibrary.Get().baits[0];
		CollectableItem seaweed = Known("item-seaweed"); // the wildlands basic-bait table; had before, so it goes straight to the bag
		InventoryContainer inv = InventoryManager.PlayerInv();
		inv.Add(bait, 1);

		Act(spot, 0);
		Assert.Equal(GameManager.GameState.cutscene, GameManager.I().currentState);
		Assert.Equal(spot.playerHook.position, Player.instance.transform.position);
		Assert.True(Host.RunUntil(() => UI_Fishing.instance != null, 120));
		UI_Fishing panel = UI_Fishing.instance;
		Assert.Equal(UI_Fishing.State.chooseBait, panel.state);
		Assert.Equal(1, panel.baitslbh.uiList.currentSize);

		panel.baitslbh.Submit(panel.baitslbh.uiList.items[0]);
		Assert.Same(bait, UI_Fishing.chosenBait);
		Assert.Equal(UI_Fishing.State.readyToFish, panel.state);
		panel.OKBtn();

		Assert.Equal(UI_Fishing.State.fishing, panel.state);
		Assert.Same(seaweed, panel.outputItem);
		Assert.Equal(0, inv.NumberOfThisItem(bait));
		Assert.Equal(0, inv.NumberOfThisItem(seaweed));
		// The rod (FishingRod.CastOut, an animation event of the cast clip) reels in and shows the catch.
		UI_Fishing.ShowCatchState();
		Assert.Equal(1, inv.NumberOfThisItem(seaweed));
		Assert.Equal(seaweed.DisplayName(), panel.itemName[0].text);
		Assert.True(panel.doneGrp.gameObject.activeSelf); // no bait left: only "done"
		Assert.False(panel.baitsGrp.gameObject.activeSelf);

		// Another cast with the bait gone misses: the choice is cleared and nothing is caught.
		panel.OKBtn();
		Assert.Null(UI_Fishing.chosenBait);
		Assert.Equal(UI_Fishing.State.chooseBait, panel.state);
		Assert.Equal(1, inv.NumberOfThisItem(seaweed));
	}

	[Fact]
	public void J46_CastingWithoutBaitIsRefused()
	{
		NewGame();
		ErrorTip();
		new GameObject("bobb").AddComponent<MeshRenderer>();
		new GameObject("ripples").AddComponent<ParticleSystem>();
		FishingSpot spot = new GameObject("fishingSpot").AddComponent<FishingSpot>();

		Assert.False(spot.PlayerHasBait());
		Act(spot, 0);
		Assert.NotNull(UI_ErrorTip.instance);
		Assert.Equal(GameManager.GameState.normal, GameManager.I().currentState);

		InventoryManager.PlayerInv().Add(ItemLibrary.Get().baits[0], 1);
		Assert.True(spot.PlayerHasBait());
		Assert.True(UI_Fishing.IsBait(ItemLibrary.Get().baits[0]));
		Assert.False(UI_Fishing.IsBait(Item<CollectableItem>("item-nurny")));
	}
}
