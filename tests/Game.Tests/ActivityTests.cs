using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
		MetaManager.userPreferences_preLoaded = new MetaManager.UserPreferences().Init(); // the user's preferences, as the menu loads them before a game
		Player player = World.MakePlayer();
		WorldManager.I().CreateRegionLog(SceneTag.playerFarm);
		World.RegisterAudioSources();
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

	/// <summary>The energy HUD the mining overlay keeps open: day, clock, weather, the energy and stamina meters; the low-energy darkener.</summary>
	static void EnergyHud()
	{
		World.RegisterPanel<UI_MiningUI>((root, panel) => { });
		World.RegisterPanel<UI_SleepyDarkener>(); // low energy darkens the screen
		World.RegisterPanel<UI_EnergyHUD>(delegate(GameObject root, UI_EnergyHUD hud)
		{
			hud.day = World.Child<TextMeshProUGUI>(root, "day");
			hud.clockHand = World.Child<Transform>(root, "clockHand");
			hud.weather = World.Child<Image>(root, "weather");
			hud.sleepSoonAlert = World.Child<Transform>(root, "sleepSoon").gameObject;
			hud.sleepyAlert = World.Child<Transform>(root, "sleepy").gameObject;
			hud.energyMeterrr = World.EnergyMeter(root, "energy");
		});
	}


	[Fact]
	public void J45_SwingsAtTheMineCostEnergyAndBurstNurniesThatArePickedUp()
	{
		Player player = NewGame();
		CameraRig();
		ItemPanels();
		World.RegisterErrorTip();
		EnergyHud();
		// The player's model takes the swing clip's events (PlayerLayerController).
		player.animator.gameObject.AddComponent<PlayerLayerController>().animator = player.animator;
		CollectableItem nurny = Known("item-nurny");
		GameObject spot = new GameObject("mineSpot");
		Pickaxe_Interactor mine = spot.AddComponent<Pickaxe_Interactor>();
		mine.dropPosition = World.Child<Transform>(spot, "drop");
		mine.particlePosition = World.Child<Transform>(spot, "particles");
		mine.playerHook = World.Child<Transform>(spot, "playerHook");
		mine.playerHook.position = new Vector3(2, 0, 3);
		mine.worldPickaxe = World.Child<MeshRenderer>(spot, "pickaxe");
		mine.pickaxePrefab = AssetRegistry.RegisterPrefab("Assets/Prefabs/Pickaxe.prefab", delegate(GameObject go)
		{
			Pickaxe p = go.AddComponent<Pickaxe>();
			p.groundPuff_forMine = new GameObject("puff");
			p.groundPuff_forMine2 = new GameObject("puff2");
		});
		Assert.Same(mine, Pickaxe_Interactor.instance);
		GameManager.I().specialFeature_tenMinuteLoop = true;
		Assert.Equal("null", Act(mine, 0).GetActionString(false));
		GameManager.I().specialFeature_tenMinuteLoop = false;
		float energy = InventoryManager.I().currentPlayerEnergy;
		int ticks = GameManager.I().timeOfDayInTicks;

		Act(mine, 0);
		Assert.Equal(GameManager.GameState.cutscene_noFrame, GameManager.I().currentState);
		Assert.Equal(mine.playerHook.position, player.transform.position);
		Assert.False(mine.worldPickaxe.enabled); // the pickaxe is taken into the player's hand
		Assert.NotNull(player.rightHand.GetComponentInChildren<Pickaxe>());
		Host.RunFrames(70); // a second's set-up before swings are taken
		Assert.NotNull(UI_MiningUI.instance);
		Assert.NotNull(UI_EnergyHUD.instance);
		World.Press(RewiredConsts.Action.Select);
		Assert.True(mine.RecentlyClicked());
		Assert.Equal("Pickaxe_Clink", player.PA().OverrideController()["stubClip_player_gesture"].name); // the swing plays
		player.animator.GetComponent<PlayerLayerController>().Pickaxe_Hit(); // the swing clip's hit event

		Assert.Equal(energy - Pickaxe.energyCost, InventoryManager.I().currentPlayerEnergy);
		Assert.Equal(ticks + 10, GameManager.I().timeOfDayInTicks);
		NewPhysicsPickup[] drops = UnityEngine.Object.FindObjectsOfType<NewPhysicsPickup>();
		Assert.InRange(drops.Length, 1, 2);
		Assert.All(drops, p => Assert.Same(nurny, p.item));

		// Below 5 energy a swing is refused with an error.
		InventoryManager.I().currentPlayerEnergy = 4;
		Host.RunFrames(40);
		World.Press(RewiredConsts.Action.Select);
		Assert.NotNull(UI_ErrorTip.instance);
		Assert.False(mine.RecentlyClicked());

		// Cancel leaves the mine: the pickaxe goes back and the game returns to normal.
		World.Press(RewiredConsts.Action.Cancel);
		Assert.Equal(GameManager.GameState.normal, GameManager.I().currentState);
		Assert.True(mine.worldPickaxe.enabled);
		Host.Frame();
		Assert.Null(player.rightHand.GetComponentInChildren<Pickaxe>());
		// The pickups become collectable and fly to the player's hand, standing beside them.
		player.transform.position = mine.dropPosition.position;
		foreach (NewPhysicsPickup p in drops)
		{
			p.transform.position = player.hand.position;
		}
		Assert.True(Host.RunUntil(() => InventoryManager.PlayerInv().NumberOfThisItem(nurny) == drops.Length, 600));
		Assert.NotNull(GameObject.Find("Nurny").GetComponent<SpinAThing>()); // the new-item pop over the head
	}

	/// <summary>The Tippy Top level's own prefabs its event chain opens: the frost overlay panel (UI_TippyTop) and the wind sound (EventLibrary.tippyTopSoundPrefab).</summary>
	static void TippyTopLevel()
	{
		World.RegisterPanel<UI_TippyTop>(delegate(GameObject root, UI_TippyTop frost)
		{
			frost.imgScreenFrost = World.Child<Image>(root, "frost");
			frost.alphaFade = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
		});
		AssetRegistry.RegisterPrefab("Assets/Prefabs/TippyTopWind.prefab", go => go.AddComponent<AudioSource>());
	}

	[Fact]
	public void J45_BouldersBrokenWithThePickaxeCostEnergyGiveAHerdOrTheirFindAndStayBrokenThatDay()
	{
		NewGame();
		CameraRig();
		ItemPanels();
		World.RegisterErrorTip();
		World.RegisterFader();
		World.RegisterCreature("Rockstack");
		World.RegisterChallengePopups();
		TippyTopLevel();
		// A boulder as the level holds it: its interactable, the rock shown until it breaks and the rubble after,
		// and its herd spot, on one of the level's wander radii (SceneInfo tippytop).
		GameObject prefab = AssetRegistry.RegisterPrefab("Assets/Prefabs/TippyTopBoulder.prefab", delegate(GameObject go)
		{
			TippyTopBoulder b = go.AddComponent<TippyTopBoulder>();
			go.AddComponent<Interactable>().interactor = b;
			World.Fill(b, "particlesOnUse", new ParticleSystem[0]);
			World.Fill(b, "enableOnUse", new[] { World.Child<Transform>(go, "rubble").gameObject });
			World.Fill(b, "disableOnUse", new[] { World.Child<Transform>(go, "rock").gameObject });
			World.Fill(b, "geodeOnlyObjs", new GameObject[0]);
			World.Fill(b, "geodeMatAsset", new Material(Shader.Find("geode")));
			World.Fill(b, "geodeRenderers", new Renderer[0]);
			World.Fill(b, "herdRadius", new[] { World.Child<Transform>(go, "herdSpot") });
		});
		TippyTopBoulder Boulder(int id, Vector3 herdSpot)
		{
			TippyTopBoulder b = UnityEngine.Object.Instantiate(prefab, herdSpot + new Vector3(0, 0, -4), Quaternion.identity).GetComponent<TippyTopBoulder>();
			b.id = id;
			b.transform.Find("herdSpot").position = herdSpot;
			return b;
		}
		// The level: the first boulder on the way up (its first break always frees a rockstack herd) and three more.
		TippyTopBoulder first = null;
		var others = new List<TippyTopBoulder>();
		World.RegisterLevel(SceneTag.tippytop.ToString(), delegate
		{
			CameraRig();
			new GameObject("summitBench").AddComponent<FurnitureInteractable>();
			new GameObject("tippytopGelidiaShop_hk00");
			first = Boulder(1, new Vector3(6, 0, 8));
			World.Fill(first, "isFirstBoulder", true);
			others.Add(Boulder(2, new Vector3(-6, 0, 8)));
			others.Add(Boulder(3, new Vector3(0, 0, 14)));
			others.Add(Boulder(4, new Vector3(0, 0, -8)));
		}, (SceneTag.playerFarm, Vector3.zero));
		GameManager gm = GameManager.I();
		gm.sceneTransition = new SceneTransition(SceneTag.tippytop, 0.4f, 0.4f, SceneTransition.TravelMode.walk);
		gm.BeginLoadScene();
		Assert.True(Host.RunUntil(() => gm.InNormalState() && gm.sceneTransition == null, 900));
		RegionLog log = RegionLog.Get(SceneTag.tippytop);
		Assert.Equal(4, log.tippytopBoulders.Length); // a save slot per boulder, made by the level's load
		Assert.True(first.CanBeInteractedWith());
		Assert.True(first.transform.Find("rock").gameObject.activeSelf);
		float energy = InventoryManager.I().currentPlayerEnergy;
		InventoryContainer inv = InventoryManager.PlayerInv();

		int swings = 0;
		RegionLog.TippyTopBoulderData Swing(TippyTopBoulder at)
		{
			Player.instance.Teleport(at.transform.position, Quaternion.identity); // walked up to it
			var i = new PlayerInteraction(at.GetComponent<Interactable>(), InventoryManager.I().SelectedHotbarItem(), 0);
			i.DetermineAction();
			i.TryToTriggerActionMethod();
			if (!at.CanBeInteractedWith())
			{
				swings++;
				Assert.True(Host.RunUntil(() => Stats.Statistics.I().GetCountOfAction(Stats.ActionType.pickaxeBoulder) == swings, 120));
			}
			return log.tippytopBoulders.Single(b => b.monoID == at.id);
		}
		Swing(first); // no pickaxe in hand
		Assert.NotNull(UI_ErrorTip.instance);
		Assert.Equal(energy, InventoryManager.I().currentPlayerEnergy);
		Assert.True(first.CanBeInteractedWith());

		inv.Add(Known("ffc722f634c8c18489c2215faa3627b2"), 1);
		InventoryManager.I().SelectHotbarItem(inv.itms.IndexOf(inv.GetCellContainingItem(Item<CollectableItem>("ffc722f634c8c18489c2215faa3627b2"))));
		// The first boulder frees a common rockstack herd of three at its herd spot.
		RegionLog.TippyTopBoulderData saved = Swing(first);
		Assert.Equal(energy - 40, InventoryManager.I().currentPlayerEnergy);
		Assert.False(first.CanBeInteractedWith());
		Assert.Equal(GameManager.I().day, saved.lastUsedDay);
		Assert.Equal((int)TippyTopBoulder.Reward.Rockstack_C, saved.spawnedID);
		Assert.False(first.transform.Find("rock").gameObject.activeSelf);
		Assert.True(first.transform.Find("rubble").gameObject.activeSelf);
		SimpleHerder[] herd = UnityEngine.Object.FindObjectsOfType<SimpleHerder>();
		Assert.Equal(3, herd.Length);
		Assert.All(herd, h => Assert.Equal(OobletSpecies.rockstack, h.herd.ooblets[0].oobletType.species));
		Assert.All(herd, h => Assert.True(Vector3.Distance(new Vector3(6, 0, 8), h.transform.position) <= 3));

		// Swung on, boulder by boulder, each rolls its find with the game's own dice until one gives droostrals, which
		// burst out and are picked up by themselves.
		CollectableItem droostral = Known("item-droostral");
		TippyTopBoulder boulder = others.FirstOrDefault(b => Swing(b).spawnedID == (int)TippyTopBoulder.Reward.Droostrals);
		Assert.NotNull(boulder);
		Assert.Equal(energy - 40 * swings, InventoryManager.I().currentPlayerEnergy);
		Assert.False(boulder.CanBeInteractedWith());
		Assert.Equal(GameManager.I().day, log.tippytopBoulders.Single(b => b.monoID == boulder.id).lastUsedDay);
		Assert.True(Host.RunUntil(() => inv.NumberOfThisItem(droostral) >= 2, 600));
		Assert.InRange(inv.NumberOfThisItem(droostral), 2, 4);

		// Loaded again the same day, it is still broken.
		TippyTopBoulder again = Boulder(boulder.id, new Vector3(0, 0, 20));
		again.Go(log);
		Assert.False(again.CanBeInteractedWith());
		Assert.False(again.transform.Find("rock").gameObject.activeSelf);

		// J30: back by the freed herd with a quib in the bag (rockstacks have no favourite food of their own, so
		// they ask for a quib), the herd runs up to the player and its challenger's popup opens asking for it, ticked.
		inv.Add(Known("item-quib"), 1);
		SimpleHerder challenger = herd.Single(h => h.amChallenger);
		Player.instance.Teleport(challenger.transform.position + new Vector3(1, 0, 0), Quaternion.identity);
		Assert.True(Host.RunUntil(() => UI_OobletChallengePopup3.instance != null, 300));
		UI_List foods = UI_OobletChallengePopup3.instance.itemList.uiList;
		Assert.Single(foods.items);
		Assert.True(foods.items[0].transform.Find("check").gameObject.activeSelf);
	}

	// ---------------------------------------------------------------- J47 reconstitooter

	[Fact]
	public void J47_CanDepositedFromTheHotbarTurnsIntoSlurryOverTime()
	{
		NewGame();
		CameraRig();
		World.RegisterPanel<UI_ReconstitooterHUD>(delegate(GameObject root, UI_ReconstitooterHUD hud)
		{
			hud.cvs = root.GetComponent<Canvas>();
			hud.slurryNum = World.Child<TextMeshProUGUI>(root, "slurry");
			hud.meter = World.Child<UI_LinearMeter>(root, "meter");
			hud.meter.meterImg = World.Child<Image>(hud.meter.gameObject, "fill");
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
			panel.inventoryHeader_ct = World.Contained(root, "inventoryHeader");
			panel.slurryHeader_ct = World.Contained(root, "slurryHeader");
			panel.baitsHeader_ct = World.Contained(root, "baitsHeader");
			panel.slurryCount = World.Child<TextMeshProUGUI>(root, "slurryCount");
		});
		CollectableItem bait = ItemLibrary.Get().baits[0];
		Known(bait.referenceUUID);
		ItemPanels();
		ItemDescriber();
		World.RegisterTooltipper();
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

	/// <summary>
	/// The item describer a selected row opens beside it (UI_FloatingItemDescriber): kept on screen, its pointer line with
	/// its tail, the describer on its backing (bg and empty bg) with header, description, tag box and stat rows.
	/// </summary>
	static void ItemDescriber()
	{
		World.RegisterPanel<UI_FloatingItemDescriber>(delegate(GameObject root, UI_FloatingItemDescriber panel)
		{
			panel.root = World.Child<RectTransform>(root, "root");
			StayOnScreenElement sos = root.AddComponent<StayOnScreenElement>();
			sos.moveableRectTr = sos.sizeRectTr = panel.root;
			panel.line = World.Child<RectTransform>(root, "line");
			World.Child<RectTransform>(panel.line.gameObject, "tail");
			GameObject back = World.Child<Image>(panel.root.gameObject, "back").gameObject;
			World.Child<Image>(back, "bg");
			World.Child<Image>(back, "bg_empty");
			UI_SimpleItemDescriber describer = panel.describer = World.Child<UI_SimpleItemDescriber>(back, "describer");
			describer.headerContainer = World.Contained(describer.gameObject, "header");
			describer.descContainer = World.Contained(describer.gameObject, "desc");
			describer.tagContainer = World.Contained(describer.gameObject, "tag");
			describer.tagContainer.container.gameObject.AddComponent<Image>();
			describer.fitters = new MyContentSizeFitter[0];
			describer.statsGrp = World.Child<RectTransform>(describer.gameObject, "stats").gameObject;
			TMP_Text Stat(string name) => World.Child<TextMeshProUGUI>(World.Child<RectTransform>(describer.statsGrp, name).gameObject, "n");
			describer.stats_playerEnergy = Stat("energy");
			describer.stats_growTime = Stat("growTime");
			describer.stats_slurryValue = Stat("slurry");
		});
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
		InfoDialog();
		World.RegisterTooltipper();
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
		World.TakeRewards();
		Assert.Equal(1, inv.NumberOfThisItem(teacup)); // the bowtie, owned once, is never drawn
		Assert.Equal(0, inv.NumberOfThisItem(bowtie));
		Assert.True(Host.RunUntil(() => GameManager.I().currentState == GameManager.GameState.normal, 120));
	}

	// ---------------------------------------------------------------- J55 typesetting puzzle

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
			World.Fill(obj, "pieceImage", World.Child<Image>(cell, "pieceImage"));
			World.Fill(obj, "bgSolvedImage", World.Child<Image>(cell, "bgSolved"));
			World.Fill(obj, "backingCanvas", backing);
			lbh.uiList.sourceItem = cell;
			World.Fill(panel, "gridGrp", grid);
			World.Fill(panel, "lstHandler", lbh);
			World.Fill(panel, "openSound", new AudioProperties());
		});
		World.RegisterPanel<UI_TypesettingNewspaper>(delegate(GameObject root, UI_TypesettingNewspaper paper)
		{
			paper.isModal = true;
			World.Fill(paper, "newspaperTr", World.Child<RectTransform>(root, "newspaper"));
			World.Fill(paper, "newspaperImg", World.Child<Image>(root, "newspaperImg"));
			World.Fill(paper, "tooltip", World.Child<CanvasGroup>(root, "tooltip"));
			World.Fill(paper, "sound", new AudioProperties());
			World.Fill(paper, "closingSound", new AudioProperties());
		});
	}

	[Fact]
	public void J55_SlidingTheLastPieceSolvesTheSavedBoardAndRewardsUpToThreeTimesADay()
	{
		NewGame();
		CameraRig();
		ItemPanels();
		World.RegisterErrorTip();
		TypesettingPanels();
		AssetRegistry.Register("Assets/Textures/typesettingPuzzle.png", new Texture2D(512, 512)); // the puzzle's sheet
		MinigameSlidingPuzzleData data = AssetRegistry.Load<MinigameSlidingPuzzleData>("Assets/Data/Minigames/TypesettingPuzzle.asset");
		PuzzleTypesettingInteractable press = new GameObject("typesetting").AddComponent<PuzzleTypesettingInteractable>();
		World.Fill(press, "puzzleID", "press");
		World.Fill(press, "puzzleDefinitions", new[] { data });
		// Today's board, saved one move from solved: slot 2 holds the blank (piece 3), slot 3 piece 2.
		WorldManager.I().slidingPuzzleMinigame = new List<SlidingPuzzleMinigame>
		{
			new SlidingPuzzleMinigame { puzzleID = "press", puzzleData = data, currentPositions = new[] { 0, 1, 3, 2 } },
		};
		WorldManager.I().typeSettingMinigameLastPlayedDay = GameManager.I().day;
		CollectableItem teacup = Known("7eacc0f0000000000000000000000001");

		// The player looks at the saved board twice, backing out each time, and leaves: the press
		// unloads with the room. Back in the room, the same board opens.
		for (int look = 0; look < 2; look++)
		{
			Act(press, 0);
			World.Press(RewiredConsts.Action.Cancel);
			Assert.True(Host.RunUntil(() => UIManager.I().GetOpenPanel<UI_MinigameTypesetting>() == null, 120));
		}
		UnityEngine.Object.DestroyImmediate(press.gameObject);
		press = new GameObject("typesetting").AddComponent<PuzzleTypesettingInteractable>();
		World.Fill(press, "puzzleID", "press");
		World.Fill(press, "puzzleDefinitions", new[] { data });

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
		World.TakeRewards(600);
		Assert.Equal(1, InventoryManager.PlayerInv().NumberOfThisItem(teacup));

		// The second play of the day opens a new, shuffled medium board (3 by 2); the player backs
		// out of it. With two played, the third opens the hard one (3 by 3).
		Assert.True(Host.RunUntil(() => UIManager.I().GetOpenPanel<UI_MinigameTypesetting>() == null, 120));
		Act(press, 0);
		panel = UIManager.I().GetOpenPanel<UI_MinigameTypesetting>();
		Assert.NotNull(panel);
		Assert.Equal(6, panel.GetComponentInChildren<ListBehaviourHandler>().uiList.currentSize);
		Assert.Equal(6, Assert.Single(WorldManager.I().slidingPuzzleMinigame).currentPositions.Length);
		World.Press(RewiredConsts.Action.Cancel);
		Assert.True(Host.RunUntil(() => UIManager.I().GetOpenPanel<UI_MinigameTypesetting>() == null, 120));
		WorldManager.I().typeSettingMinigameTimesPlayed = 2;
		Act(press, 0);
		panel = UIManager.I().GetOpenPanel<UI_MinigameTypesetting>();
		Assert.NotNull(panel);
		Assert.Equal(9, panel.GetComponentInChildren<ListBehaviourHandler>().uiList.currentSize);
		World.Press(RewiredConsts.Action.Cancel);

		// The fourth play of the day is refused.
		WorldManager.I().typeSettingMinigameTimesPlayed = 3;
		Host.RunUntil(() => UIManager.I().GetOpenPanel<UI_MinigameTypesetting>() == null, 120);
		Act(press, 0);
		Assert.NotNull(UI_ErrorTip.instance);
		Assert.Null(UIManager.I().GetOpenPanel<UI_MinigameTypesetting>());
	}

	// ---------------------------------------------------------------- J56 photo booth

	/// <summary>The photo panels: the planner's follower list, the photo view, the album and the wall's twelve frames.</summary>
	static void PhotoPanels()
	{
		World.RegisterPanel<UI_PhotoPlanner>(delegate(GameObject root, UI_PhotoPlanner planner)
		{
			planner.modalToUse = 0;
			planner.playerOobletsList = List(root, "followers");
			planner.beginBattleButton = World.Child<AltButtonJuice2>(root, "begin");
		});
		World.RegisterPanel<UI_ShowPhoto>(delegate(GameObject root, UI_ShowPhoto view)
		{
			view.btns_view = World.Child<RectTransform>(root, "btns_view").gameObject;
			view.btns_options = World.Child<RectTransform>(root, "btns_options").gameObject;
			view.photoRenderer = World.Child<MeshRenderer>(root, "photo").gameObject.AddComponent<PhotoRenderer>();
			view.downloadToPCButton = World.Child<AltButtonJuice2>(root, "download");
		});
		World.RegisterPanel<UI_PhotoLibrary>(delegate(GameObject root, UI_PhotoLibrary album)
		{
			album.lbh = List(root, "photos");
			World.Child<RawImage>(album.lbh.uiList.sourceItem.transform.Find("btn").gameObject, "photo");
		});
		World.RegisterPanel<UI_PhotoWall>(delegate(GameObject root, UI_PhotoWall wall)
		{
			GameObject list = World.Child<RectTransform>(root, "frames").gameObject;
			wall.lbh = list.AddComponent<ListBehaviourHandler>();
			wall.lbh.uiList = list.AddComponent<UI_List>();
			GameObject frame = World.Child<RectTransform>(list, "frame").gameObject;
			World.Child<Button>(frame, "empty").gameObject.AddComponent<ToolTipper>();
			GameObject full = World.Child<ToolTipper>(frame, "notEmpty").gameObject;
			World.Child<RawImage>(World.Child<Button>(full, "btn").gameObject, "photo");
			wall.lbh.uiList.sourceItem = frame;
			wall.photoPositions = World.Child<RectTransform>(root, "positions");
			for (int i = 0; i < UI_PhotoWall.numberOfPhotos; i++)
			{
				World.Child<RectTransform>(wall.photoPositions.gameObject, "pos" + i).position = new Vector3(i, 0, 0);
			}
		});
	}

	/// <summary>
	/// The booth as its prefab holds it: the spot the player is walked to, the curtain with its open and closed marks,
	/// the curtain material and textures, the flash, the camera setting, the booth's camera and lighting, and a pose
	/// group with its human hook; the scene's lighting system the lighting is forced on; the player's visual pieces
	/// (animator, face) the booth copies onto the hook.
	/// </summary>
	static PhotoBooth Booth()
	{
		GameObject go = new GameObject("photoBooth");
		PhotoBooth booth = go.AddComponent<PhotoBooth>();
		booth.cam = World.Child<Camera>(go, "boothCam");
		booth.overlay = new Texture2D(PhotoBooth.photoWidth, PhotoBooth.photoHeight);
		booth.animHook = World.Child<Transform>(go, "animHook");
		booth.enterTiming = booth.exitTiming = new[] { 0.1f, 0.5f, 0.1f, 0.5f };
		booth.curtain = World.Child<Transform>(go, "curtain");
		booth.curtain_open = World.Child<Transform>(go, "curtain_open");
		booth.curtain_closed = World.Child<Transform>(go, "curtain_closed");
		booth.curtainMaterial = new Material((Shader)null);
		booth.curtains = new[] { new Texture2D(4, 4) };
		booth.flashMaterial = new Material((Shader)null);
		booth.flashLight = World.Child<Light>(go, "flash");
		booth.cameraSetting = AssetRegistry.Load<CameraSetting>("Assets/Data/Cameras/default.asset");
		booth.playerAnimator = new RuntimeAnimatorController { name = "player" };
		booth.photoBoothLighting = AssetRegistry.Load<DaySchedule>("Assets/Data/Lighting/PhotoBooth.asset");
		PhotoBoothPoseGrp pose = World.Child<PhotoBoothPoseGrp>(go, "pose");
		pose.humanClip = new AnimationClip();
		World.Child<Transform>(pose.gameObject, "human");

		World.SceneLighting();

		World.PlayerFace(World.Child<Animator>(Player.instance.gameObject, "allPieces").transform);
		return booth;
	}

	[Fact]
	public void J56_APhotoTakenInThePaidBoothIsKeptInTheAlbumAndHungOnTheWall()
	{
		NewGame();
		CameraRig();
		ItemPanels();
		World.RegisterErrorTip();
		World.RegisterConfirmationDialog();
		PhotoPanels();
		PhotoBooth booth = Booth();
		InventoryManager.I().money = PhotoBooth.costOfPhotos - 1;
		World.MountStorage(); // the platform storage the menu mounts (photos are written there)

		Act(booth, 0);
		UI_ConfirmationDialog.instance.Yes(); // too few gummies
		Assert.NotNull(UI_ErrorTip.instance);
		Assert.True(UI_PhotoPlanner.instance == null);

		InventoryManager.I().money = 100;
		Host.RunUntil(() => UI_ConfirmationDialog.instance == null, 120);
		Act(booth, 0);
		UI_ConfirmationDialog.instance.Yes();
		UI_PhotoPlanner planner = UI_PhotoPlanner.instance;
		Assert.NotNull(planner);
		Assert.Equal(0, planner.playerOobletsList.uiList.currentSize); // no followers to pose
		Host.RunUntil(() => !planner.opening, 120);
		planner.BeginBattle(); // the session: in, four flashes each showing its photo, out
		Assert.True(Host.RunUntil(() => UI_ShowPhoto.instance != null && !UI_ShowPhoto.instance.opening, 600));
		string uuid = PhotoGenerator.uuidForCurrentImage;
		Assert.Equal(PhotoBooth.photoWidth, PhotoGenerator.instance.main.width);
		Assert.True(UI_ShowPhoto.instance.btns_options.activeSelf);
		Assert.NotNull(GameObject.Find("allPieces(Clone)")); // the player's copy posed on the hook
		UI_ShowPhoto.instance.Keep();
		InventoryManager.PhotoLibraryPhoto photo = Assert.Single(InventoryManager.I().photoLibrary);
		Assert.Equal(uuid, photo.photoUUID);
		Assert.Equal(108, photo.thumb.width); // a 0.15 thumbnail
		// The other three shots are passed on; then the booth is left and the fee paid.
		string shown = uuid;
		for (int shot = 1; shot < booth.numberOfShots; shot++)
		{
			Assert.True(Host.RunUntil(() => UI_ShowPhoto.instance != null && !UI_ShowPhoto.instance.opening && PhotoGenerator.uuidForCurrentImage != shown, 600));
			shown = PhotoGenerator.uuidForCurrentImage;
			UI_ShowPhoto.instance.BeginClose(); // cancelled: not kept
		}
		Assert.True(Host.RunUntil(() => GameManager.I().InNormalState(), 600));
		Assert.Equal(100 - PhotoBooth.costOfPhotos, InventoryManager.I().money);
		// The wall's first frame is empty: pressing it opens the album, and choosing the photo hangs it.
		PhotoWallInteractor wallSpot = new GameObject("photoWall").AddComponent<PhotoWallInteractor>();
		Act(wallSpot, 0);
		UI_PhotoWall wall = UI_PhotoWall.instance;
		Assert.NotNull(wall);
		Assert.Equal(UI_PhotoWall.numberOfPhotos, wall.lbh.uiList.currentSize);
		wall.lbh.Submit(wall.lbh.uiList.items[0]);
		UI_PhotoLibrary album = UI_PhotoLibrary.instance;
		Assert.NotNull(album);
		Assert.Equal(1, album.lbh.uiList.currentSize);
		album.lbh.Submit(album.lbh.uiList.items[0]);
		Assert.Same(photo, InventoryManager.I().photoWall[0]);
		Assert.True(wall.lbh.uiList.items[0].transform.Find("notEmpty").gameObject.activeSelf);
		Assert.Equal(new Vector3(0, 0, 0), wall.lbh.uiList.items[0].transform.position);
		// The frame shows the thumbnail, then the full photo read back from storage.
		RawImage frame = wall.lbh.uiList.items[0].transform.Find("notEmpty/btn/photo").GetComponent<RawImage>();
		Assert.Same(photo.thumb, frame.texture);
		Assert.True(Host.RunUntil(() => frame.texture.height == PhotoBooth.photoHeight, 60));
	}

	// ---------------------------------------------------------------- J58 3D printer

	/// <summary>
	/// The printer panel: the figurine rows (species name; per rarity a button with its hook and "new" mark) and the
	/// trinket list, each under its scroller; the scrollbar, tab strip, chosen-figurine and nurny meshes, nurny count.
	/// </summary>
	static void PrinterPanel()
	{
		World.RegisterPanel<UI_Printer>(delegate(GameObject root, UI_Printer panel)
		{
			SimpleScroller2 Scroller(string name)
			{
				SimpleScroller2 scroller = World.Child<SimpleScroller2>(root, name);
				scroller.enabled = false; // only the scrollbar's link to it is used here
				return scroller;
			}
			panel.lbh = World.List(Scroller("figurines").gameObject, "list", delegate(GameObject row)
			{
				World.Contained(row, "speciesContainer");
				foreach (string rarity in new[] { "common", "unusual", "gleamy" })
				{
					GameObject button = World.Child<ToolTipper>(row, rarity).gameObject;
					World.Child<RectTransform>(button, "hk");
					World.Child<RectTransform>(button, "new");
				}
			});
			panel.lbh_other = World.List(Scroller("trinkets").gameObject, "list", delegate(GameObject row)
			{
				World.Child<ToolTipper>(row, "btn");
				World.Child<RenderUIMesh>(row, "mesh");
			});
			panel.scrollbar = World.Child<CustomScrollbar>(root, "scrollbar");
			panel.chosenOobletHk = World.Child<RenderUIMesh>(root, "chosen");
			panel.nurnyMesh = World.Child<RenderUIMesh>(root, "nurny");
			panel.noNurnies = World.Child<RectTransform>(root, "noNurnies").gameObject;
			panel.nurniesQuantity = World.Child<RectTransform>(root, "nurnies").gameObject;
			World.Child<TextMeshProUGUI>(panel.nurniesQuantity, "amount");
			panel.tabs = World.Child<UI_Tabs>(root, "tabs");
			panel.tabs.tabType = UI_Tabs.TabType.justkbm;
			panel.tabs.lbh = World.List(panel.tabs.gameObject, "list", null);
			World.Child<TextMeshProUGUI>(World.Child<AltButtonJuice2>(panel.tabs.lbh.uiList.sourceItem, "btn").gameObject, "label");
		});
	}

	[Fact]
	public void J58_AFloppyUnlocksATrinket_AndThePrinterPrintsTrinketsAndFigurinesForNurnies()
	{
		NewGame();
		CameraRig();
		ItemPanels();
		World.RegisterConfirmationDialog();
		World.RegisterTooltipper();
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

		// Printing opens the printer panel; its trinkets tab lists the unlocked trinket, printed for 100 nurnies once confirmed.
		PrinterPanel();
		World.RegisterErrorTip();
		World.RegisterCreatures();
		Act(printer, 0);
		Assert.True(Host.RunUntil(() => UI_Printer.instance != null, 200));
		UI_Printer panel = UI_Printer.instance;
		Assert.Equal(OobletLibrary.Get().AppropriateOoblets().Count - 1, panel.lbh.uiList.currentSize); // a row per species but the bee, not yet seen
		panel.tabs.lbh.Submit(panel.tabs.lbh.uiList.items[1]);
		Assert.Equal(1, panel.panelState);
		Assert.True(panel.lbh_other.gameObject.activeInHierarchy);
		Assert.Equal(2, panel.lbh_other.uiList.currentSize); // the base trinket and the unlocked one
		panel.lbh_other.Submit(panel.lbh_other.uiList.items[0]); // no nurnies
		Assert.NotNull(UI_ErrorTip.instance);
		Assert.True(UI_ConfirmationDialog.instance == null); // no confirmation
		inv.Add(nurny, 120);
		Host.RunFrames(30); // past the list's double-click window
		panel.lbh_other.Submit(panel.lbh_other.uiList.items[0]);
		UI_ConfirmationDialog.instance.Yes();
		Assert.True(Host.RunUntil(() => inv.NumberOfThisItem(trinket) == 1, 400, 0.05f));
		Assert.True(UI_Printer.instance == null); // the panel closed for the print
		Assert.Equal(20, inv.NumberOfThisItem(nurny));
		Assert.Equal(new Vector3(1, 0, 2), Player.instance.transform.position);
		Assert.Equal(GameManager.GameState.normal, GameManager.I().currentState);

		// Once the shrumbo is researched, pressing its common figurine on the figurines tab asks to print it for 5 nurnies.
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
		WorldManager.I().rugnoliasResearch.Add(new WorldManager.ResearchOoblet { species = OobletSpecies.shrumbo, rarity = OobletSpeciesData.SpeciesVariation.Rarity.common });
		CollectableItem figurine = Known("item-figurine-shrumbo");
		Act(printer, 0);
		Assert.True(Host.RunUntil(() => UI_Printer.instance != null, 200));
		panel = UI_Printer.instance;
		GameObject row = panel.lbh.uiList.items[0]; // the researched species come first
		Assert.Equal("Shrumbo", row.transform.Find("speciesContainer").GetComponent<ContainedText>().text);
		InputController.I().SelectThis(row.transform.Find("common").gameObject);
		Host.RunFrames(2);
		panel.lbh.Submit(row);
		Assert.Equal("Print <color=#000000>Shrumbo</color> figurine for <color=#000000>5</color> nurnies?", UI_ConfirmationDialog.instance.text.text);
		UI_ConfirmationDialog.instance.Yes();
		Assert.True(Host.RunUntil(() => inv.NumberOfThisItem(figurine) == 1, 400, 0.05f));
		Assert.Equal(15, inv.NumberOfThisItem(nurny));
	}

	[Fact]
	public void J58_AFigurinePickedForAShelfSlotIsRecordedAndTakenBackOnTheSecondPress()
	{
		NewGame();
		CameraRig();
		ItemPanels();
		World.RegisterErrorTip();
		World.RegisterItemPicker();
		AssetRegistry.RegisterPrefab("Assets/Prefabs/SparkleB.prefab", go => go.AddComponent<ParticleSystem>());
		World.RegisterPanel<UI_FigurineGroup>(delegate(GameObject root, UI_FigurineGroup panel)
		{
			panel.canvas = root.GetComponent<Canvas>();
			root.AddComponent<CanvasScaler>();
			panel.header = World.Contained(root, "header");
			GameObject list = World.Child<RectTransform>(root, "hooks").gameObject;
			panel.hooks = list.AddComponent<ListBehaviourHandler>();
			panel.hooks.uiList = list.AddComponent<UI_List>();
			GameObject hook = World.Child<RectTransform>(list, "hook").gameObject;
			World.Contained(hook, "label");
			World.Child<ToolTipper>(World.Child<Button>(hook, "addBtn").gameObject, "tip");
			World.Child<ToolTipper>(World.Child<Button>(hook, "removeBtn").gameObject, "tip");
			panel.hooks.uiList.sourceItem = hook;
		});
		// The shelf as the scene holds it: two slots, each a mesh filter.
		GameObject go = new GameObject("shelf");
		go.SetActive(false);
		FigurineGroup shelf = go.AddComponent<FigurineGroup>();
		shelf.figurineGroup = "wildlands";
		shelf.cameraSetting = AssetRegistry.Load<CameraSetting>("Assets/Data/Cameras/default.asset");
		shelf.slots = World.Child<Transform>(go, "slots");
		World.Child<MeshFilter>(shelf.slots.gameObject, "slot0");
		World.Child<MeshFilter>(shelf.slots.gameObject, "slot1");
		go.SetActive(true);
		FigurineItem figurine = (FigurineItem)Known("item-figurine-shrumbo");
		InventoryContainer inv = InventoryManager.PlayerInv();
		inv.Add(figurine, 1);

		Act(shelf, 0);
		Assert.Equal(GameManager.GameState.cutscene, GameManager.I().currentState);
		UI_FigurineGroup panel = UI_FigurineGroup.instance;
		Assert.NotNull(panel);
		Assert.Equal(2, panel.hooks.uiList.currentSize);

		panel.hooks.Submit(panel.hooks.uiList.items[0]); // an empty slot: the figurine picker
		UI_FilteredInventoryList picker = UI_FilteredInventoryList.instance;
		Assert.NotNull(picker);
		Assert.Equal(1, picker.renderedItems.uiList.currentSize);
		picker.renderedItems.Submit(picker.renderedItems.uiList.items[0]);
		WorldManager.FigurineGroupStatus status = WorldManager.FigurineGroupStatus.Get("wildlands", null, false);
		Assert.Same(figurine, status.inSlots[0]);
		Assert.Null(status.inSlots[1]);
		Assert.Equal(0, inv.NumberOfThisItem(figurine));
		Assert.True(panel.hooks.uiList.items[0].transform.Find("removeBtn").gameObject.activeSelf);

		// With no figurine left, the empty slot has nothing to offer.
		Assert.True(Host.RunUntil(() => UI_FilteredInventoryList.instance == null, 120));
		Host.RunFrames(30); // past the list's double-click window
		panel.hooks.Submit(panel.hooks.uiList.items[1]);
		Assert.NotNull(UI_ErrorTip.instance);
		Assert.True(UI_FilteredInventoryList.instance == null); // closed, not reopened

		// Pressing the filled slot gives its figurine back.
		Host.RunFrames(30); // past the list's double-click window
		panel.hooks.Submit(panel.hooks.uiList.items[0]);
		Assert.Null(status.inSlots[0]);
		Assert.Equal(1, inv.NumberOfThisItem(figurine));
	}

	// ---------------------------------------------------------------- J60 town map

	/// <summary>A map list: rows with a label, a hover mark and the portrait on the button and the hover.</summary>
	static ListBehaviourHandler MapList(GameObject parent, string name)
	{
		GameObject list = World.Child<RectTransform>(parent, name).gameObject;
		ListBehaviourHandler lbh = list.AddComponent<ListBehaviourHandler>();
		lbh.uiList = list.AddComponent<UI_List>();
		GameObject row = World.Child<RectTransform>(list, "row").gameObject;
		World.Contained(row, "label");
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
			World.Child<Image>(World.Contained(bg, "tag").gameObject, "bg");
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
		World.RegisterBook();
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
			GameObject sticker = page.stickersLbh.uiList.sourceItem;
			World.Child<Image>(sticker, "sticker");
			World.Child<Image>(sticker, "noSticker");
			World.Child<UI_LinearMeter>(sticker, "meter").meterImg = World.Child<Image>(sticker, "meterImg");
			page.deets_met = World.Child<RectTransform>(root, "met").gameObject;
			page.deets_notMet = World.Child<RectTransform>(root, "notMet").gameObject;
			page.portrait_bg = World.Child<Image>(page.deets_met, "portraitBg");
			page.portrait = World.Child<Image>(page.deets_met, "portrait");
			page.npcName = World.Contained(page.deets_met, "name");
			page.hankerRoot = World.Child<RectTransform>(page.deets_met, "hanker").gameObject;
			page.hankerItemSprite = World.Child<Image>(page.hankerRoot, "item");
			page.currentLocation = World.Child<TextMeshProUGUI>(page.deets_met, "location");
			page.clubhouse = World.Contained(page.deets_met, "clubhouse");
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
		// J60: the first friend (arah), selected, is drawn beside the list under her name, on her colour.
		Host.RunFrames(1);
		Assert.True(friends.deets_met.activeSelf);
		Assert.Equal("Arah", friends.npcName.text);
		Assert.Equal(StaticNPCData.Get(pal).npcColors[0], friends.portrait_bg.color);
		Assert.Equal(UILibrary.GrumboirePage.friends, UI_GrumboireModal.lastPage);
	}

	[Fact]
	public void J60_TheCreaturePageListsTheCaughtCreatureAndDescribesTheFirst()
	{
		NewGame();
		CameraRig();
		World.RegisterBook();
		World.RegisterShrumbo();
		World.RegisterCreaturePage();
		OobletStats caught = OobletManager.I().MakePlayerOoblet(OobletLibrary.Get().GetOobletType(OobletSpecies.shrumbo).defaultStats[0], true).stats;
		caught.status = OobletStats.Status.following;
		caught.NickName = "Bloop";
		UI_GrumboireModal.lastPage = UILibrary.GrumboirePage.ooblets;

		UIManager.I().GetPanel<UI_GrumboireModal>().OpenLast(); // the book button

		UI_GrumboireNewOoblets page = UI_GrumboireNewOoblets.instance;
		Assert.NotNull(page);
		ListBehaviourHandler followers = page.oobletList.followBabyList2.list;
		Assert.Equal(1, followers.uiList.currentSize);
		Assert.Equal(0, page.oobletList.homebuddyList2.list.uiList.currentSize);
		Transform row = followers.uiList.items[0].transform;
		Assert.Equal("Bloop", row.Find("btn/oobletName/GameObject/name").GetComponent<TMP_Text>().text);
		Assert.Equal("following", row.Find("btn/status/n").GetComponent<TMP_Text>().text);
		Assert.Equal("Bloop", page.oobletInfo.oobletNickname.textComponent.text); // the first is described
		Assert.False(page.oobletInfo.IsFocussed());
	}

	/// <summary>The almanac's species pane for one rarity: its label, owned tick and info icons.</summary>
	static Transform RarityPane(GameObject parent, string name)
	{
		Transform pane = World.Child<TextMeshProUGUI>(parent, name).transform;
		World.Child<RectTransform>(World.Child<RectTransform>(pane.gameObject, "checkbox").gameObject, "check");
		GameObject icons = World.Child<RectTransform>(pane.gameObject, "infoIcons").gameObject;
		foreach (string icon in new[] { "rugnolia", "planted", "seedFound" })
		{
			World.Child<RectTransform>(icons, icon);
		}
		return pane;
	}

	[Fact]
	public void J60_TheAlmanacListsTheSpeciesAndMarksTheRarityCaught()
	{
		NewGame();
		CameraRig();
		World.RegisterBook();
		World.RegisterCreatures();
		World.RegisterPanel<UI_GrumboireAlmanac>(delegate(GameObject root, UI_GrumboireAlmanac page)
		{
			page.tabs_kbm = World.Child<UI_Tabs>(root, "tabs");
			page.tabs_kbm.tabType = UI_Tabs.TabType.justkbm;
			page.tabs_kbm.lbh = World.List(page.tabs_kbm.gameObject, "list", null);
			World.Child<TextMeshProUGUI>(World.Child<AltButtonJuice2>(page.tabs_kbm.lbh.uiList.sourceItem, "btn").gameObject, "label");
			UI_G_Almanac_OobletInfo info = page.oobletInfo = World.Child<UI_G_Almanac_OobletInfo>(root, "info");
			info.oobletSpecies = World.Contained(info.gameObject, "species");
			info.c_root = RarityPane(info.gameObject, "c");
			info.u_root = RarityPane(info.gameObject, "u");
			info.g_root = RarityPane(info.gameObject, "g");
			info.oobletHook = info.u_oobletHook = info.g_oobletHook = World.Child<RectTransform>(info.gameObject, "hook");
			info.generalInfoList = World.List(info.gameObject, "biomes", null);
			World.Child<RectTransform>(info.generalInfoList.uiList.sourceItem, "50");
			World.Contained(info.generalInfoList.uiList.sourceItem, "name").gameObject.AddComponent<Image>();
			info.likesList = World.List(World.Child<RectTransform>(info.gameObject, "likes").gameObject, "list", null);
			World.Child<Image>(info.likesList.uiList.sourceItem, "icon");
			World.Child<RectTransform>(info.likesList.uiList.sourceItem, "check");
			page.ooblets = World.Child<UI_G_Almanac_OobletList>(root, "ooblets");
			page.ooblets.oobletInfo = info;
			page.ooblets.list = World.List(page.ooblets.gameObject, "list", null);
			GameObject row = page.ooblets.list.uiList.sourceItem;
			UI_G_Almanac_OobletListItem item = row.AddComponent<UI_G_Almanac_OobletListItem>();
			item.bgColorImage = World.Child<Image>(row, "bg");
			item.oobHook = World.Child<RectTransform>(row, "hook");
			World.Child<Button>(row, "btn");
		});
		OobletManager.I().MakePlayerOoblet(OobletLibrary.Get().GetOobletType(OobletSpecies.shrumbo).defaultStats[0], true); // a common one caught
		UI_GrumboireModal.lastPage = UILibrary.GrumboirePage.almanac;

		UIManager.I().GetPanel<UI_GrumboireModal>().OpenLast(); // the book button

		UI_GrumboireAlmanac almanac = UI_GrumboireAlmanac.instance;
		Assert.NotNull(almanac);
		Assert.Equal(4, almanac.tabs_kbm.lbh.uiList.currentSize); // ooblets, crops, recipes, found items
		List<OobletSpecies> listed = UI_G_Almanac_OobletList.SortOobletTypes(OobletLibrary.Get().AppropriateOoblets().FindAll(s => s != OobletSpecies.bee)); // the bee, not yet seen, is left out
		Assert.Equal(listed.Count, almanac.ooblets.list.uiList.currentSize);
		Host.RunFrames(2); // the first species, selected, is described
		Assert.NotNull(UI_GrumboireModal.instance.transform.Find("forEnergy").GetComponentInChildren<EnergyMeter>(true)); // the energy meter put in the book, out of view
		UI_G_Almanac_OobletInfo info = almanac.oobletInfo;
		Assert.True(info.gameObject.activeSelf);
		InputController.I().SelectThis(almanac.ooblets.list.uiList.items[listed.IndexOf(OobletSpecies.shrumbo)]); // the shrumbo's row
		Host.RunFrames(2);
		Assert.Equal("Shrumbo", info.oobletSpecies.textComponent.text);
		Assert.True(info.c_root.Find("checkbox/check").gameObject.activeSelf);
		Assert.False(info.u_root.Find("checkbox/check").gameObject.activeSelf);
		Assert.True(info.c_root.Find("infoIcons/rugnolia").gameObject.activeSelf); // caught, not yet researched
	}

	// ---------------------------------------------------------------- J57 glimmy globes

	/// <summary>
	/// The glimmy globe panel: four recipe sections (name and an ingredient list each), the craft,
	/// take and rewards groups with their on/off marks.
	/// </summary>
	static void GlobePanel()
	{
		World.RegisterPanel<UI_EnclosureDesignB>(delegate(GameObject root, UI_EnclosureDesignB panel)
		{
			GameObject list = World.Child<RectTransform>(root, "recipes").gameObject;
			panel.lbh = list.AddComponent<ListBehaviourHandler>();
			panel.lbh.uiList = list.AddComponent<UI_List>();
			GameObject section = World.Child<RectTransform>(list, "section").gameObject;
			World.Contained(section, "nameOfItem");
			World.Child<Button>(section, "btn");
			GameObject lines = World.Child<RectTransform>(section, "ingredients").gameObject;
			lines.AddComponent<ListBehaviourHandler>().uiList = lines.AddComponent<UI_List>();
			GameObject line = World.Child<RectTransform>(lines, "line").gameObject;
			World.Contained(line, "container");
			World.Child<Button>(line, "btn");
			lines.GetComponent<UI_List>().sourceItem = line;
			panel.lbh.uiList.sourceItem = section;
			panel.onscreen = World.Child<RectTransform>(root, "onscreen");
			panel.offscreen = World.Child<RectTransform>(root, "offscreen");
			panel.craftBtnGrp = World.Child<RectTransform>(root, "craftBtnGrp").gameObject;
			panel.takeButton = World.Child<RectTransform>(root, "take").gameObject;
			panel.takeButton_on = World.Child<RectTransform>(root, "take_on");
			panel.takeButton_off = World.Child<RectTransform>(root, "take_off");
			panel.backTooltip = World.Child<RectTransform>(root, "backTooltip").gameObject;
			panel.rewardsGrp = World.Child<RectTransform>(root, "rewards").gameObject;
			World.Contained(panel.rewardsGrp, "text");
			World.Child<RectTransform>(panel.rewardsGrp, "on");
			World.Child<RectTransform>(panel.rewardsGrp, "off");
		});
	}

	/// <summary>The station as the scene holds it: four spots (bowl, clump slots, the player's stand point), a timed camera move and the made thing's spawn.</summary>
	static SnowglobeInteractor GlobeStation()
	{
		GameObject go = new GameObject("snowglobeStation");
		go.SetActive(false);
		SnowglobeInteractor station = go.AddComponent<SnowglobeInteractor>();
		station.hooks = new Transform[SnowglobeInteractor.numberOfSpots];
		for (int i = 0; i < station.hooks.Length; i++)
		{
			GlimmyGlobeSpot spot = World.Child<GlimmyGlobeSpot>(go, "spot" + i);
			spot.bowl = World.Child<Transform>(spot.gameObject, "bowl").gameObject;
			spot.clumpsRoot = World.Child<Transform>(spot.gameObject, "clumps");
			World.Child<Transform>(spot.gameObject, "animHook").position = new Vector3(i, 0, 5);
			station.hooks[i] = spot.transform;
		}
		station.animationActions = new[]
		{
			new SnowglobeInteractor.AnimationAction { type = "camera", obj = AssetRegistry.Load<CameraSetting>("Assets/Data/Cameras/default.asset"), waitTime = 1 },
			new SnowglobeInteractor.AnimationAction { type = "spawn", waitTime = 2 },
		};
		station.spawnTime = station.rotDur = 0.5f;
		go.SetActive(true);
		return station;
	}

	[Fact]
	public void J57_TheFourthSpotTakesItsIngredientsThroughTheTimedMakingAndGivesItsItem()
	{
		NewGame();
		CameraRig();
		ItemPanels();
		World.RegisterErrorTip();
		GlobePanel();
		SnowglobeInteractor station = GlobeStation();
		CollectableItem seaweed = Known("item-seaweed");
		CollectableItem plamp = Known("item-plamp");
		InventoryContainer inv = InventoryManager.PlayerInv();

		Act(station, 0);
		Assert.Equal(GameManager.GameState.cutscene_noFrame, GameManager.I().currentState);
		Assert.Equal(0, SnowglobeInteractor.spotLookingAt);
		UI_EnclosureDesignB panel = UI_EnclosureDesignB.instance;
		Assert.NotNull(panel);
		Assert.True(Host.RunUntil(() => panel.state == "normal" && !panel.opening, 120));
		Assert.Equal(4, panel.lbh.uiList.currentSize);

		// Left from the first spot wraps round to the fourth, made without a figurine (UI_EnclosureDesignB.Update's left input).
		Assert.True(station.LookAtSnowGlobeInstance(-1));
		panel.Refresh(SnowglobeInteractor.spotLookingAt);
		Assert.Equal(3, SnowglobeInteractor.spotLookingAt);
		Assert.True(Host.RunUntil(() => panel.state == "normal", 60));

		panel.TryMake(); // no seaweed
		Assert.NotNull(UI_ErrorTip.instance);
		Assert.Equal("normal", panel.state);

		inv.Add(seaweed, 3);
		panel.TryMake();
		Host.RunFrames(1); // a state takes hold a frame late
		Assert.Equal("making", panel.state);
		Assert.Equal(new Vector3(3, 0, 5), Player.instance.transform.position);
		Host.RunFrames(60 * 6);
		Assert.Equal("making", panel.state); // the take button comes after 7 s
		Assert.True(Host.RunUntil(() => panel.state == "take", 120));
		Assert.NotNull(GameObject.Find("Plamp")); // the made plamp's mesh took the bowl's place
		Assert.False(station.hooks[3].GetComponent<GlimmyGlobeSpot>().bowl.activeSelf);

		panel.DoTake(); // the take button
		Assert.Equal(1, inv.NumberOfThisItem(seaweed));
		Assert.Equal(1, inv.NumberOfThisItem(plamp));
		Assert.True(Host.RunUntil(() => panel.state == "normal", 60));
		Assert.True(station.hooks[3].GetComponent<GlimmyGlobeSpot>().bowl.activeSelf);
	}

	[Fact]
	public void J60_TheBadgesPageShowsProgressTowardsABadgeNotYetAchieved()
	{
		NewGame();
		CameraRig();
		World.RegisterBook();
		World.RegisterPanel<UI_GrumboireBadges>(delegate(GameObject root, UI_GrumboireBadges page)
		{
			page.scroller = World.Child<SimpleScroller2>(root, "scroller");
			page.scroller.enabled = false; // only its size is set here
			page.scrollbar = World.Child<CustomScrollbar>(root, "scrollbar");
			page.hookList = World.Child<RectTransform>(root, "hooks");
			((RectTransform)World.Child<RectTransform>(page.hookList.gameObject, "hook0")).anchoredPosition = new Vector2(40, -60);
			World.Child<RectTransform>(page.hookList.gameObject, "hook1").anchoredPosition = new Vector2(140, -60);
			GameObject list = World.Child<RectTransform>(root, "badges").gameObject;
			page.badgesLbh = list.AddComponent<ListBehaviourHandler>();
			page.badgesLbh.uiList = list.AddComponent<UI_List>();
			GameObject cell = World.Child<RectTransform>(list, "badge").gameObject;
			World.Child<Image>(cell, "backing");
			World.Child<Image>(cell, "badge");
			World.Child<Image>(cell, "slot").gameObject.AddComponent<Button>();
			UI_LinearMeter meter = World.Child<UI_LinearMeter>(cell, "meter");
			meter.meterImg = World.Child<Image>(meter.gameObject, "fill");
			page.badgesLbh.uiList.sourceItem = cell;
		});
		// The detail box the selected badge opens: its description, progress meter and rewards list.
		World.RegisterPanel<UI_BadgeInfo>(delegate(GameObject root, UI_BadgeInfo info)
		{
			StayOnScreenElement sos = root.AddComponent<StayOnScreenElement>();
			sos.moveableRectTr = sos.sizeRectTr = World.Child<RectTransform>(root, "box");
			info.infoBox = sos.moveableRectTr.gameObject;
			info.infoBox_desc = World.Contained(info.infoBox, "desc");
			info.line = World.Child<RectTransform>(root, "line").gameObject;
			info.progressMeter = World.Child<UI_LinearMeter>(info.infoBox, "meter");
			info.progressMeter.meterImg = World.Child<Image>(info.progressMeter.gameObject, "fill");
			info.fitters = new MyContentSizeFitter[0];
			info.zeroPercent = World.Child<RectTransform>(info.infoBox, "zero").gameObject;
			info.rewardsList = World.List(info.infoBox, "rewards", null);
		});
		Stats.Statistics.I().LogAction(Stats.ActionType.harvestCrop, 2); // two of the badge's five harvests
		UI_GrumboireModal.lastPage = UILibrary.GrumboirePage.badges;

		UIManager.I().GetPanel<UI_GrumboireModal>().OpenLast(); // the book button

		UI_GrumboireBadges badges = UI_GrumboireBadges.instance;
		Assert.NotNull(badges);
		Assert.Equal(2, badges.badgesLbh.uiList.currentSize); // the shipped badges, harvest first
		Transform cell = badges.badgesLbh.uiList.items[0].transform;
		Assert.Equal(new Vector2(40, -60), ((RectTransform)cell).anchoredPosition);
		UI_LinearMeter progress = cell.Find("meter").GetComponent<UI_LinearMeter>();
		Assert.True(progress.gameObject.activeSelf);
		Assert.Equal(0.4f, progress.meterImg.fillAmount, 3);
		Assert.True(cell.Find("slot").gameObject.activeSelf); // not got: the empty slot, no badge art
		Assert.False(cell.Find("badge").gameObject.activeSelf);
		Assert.False(Badges.BadgeManager.I().BadgeIsAchieved(Badges.BadgeTag.harvest));

		// The badge is selected (the list's first): its detail box opens beside it with the progress.
		Assert.True(Host.RunUntil(() => UI_BadgeInfo.instance != null, 10));
		Assert.True(UI_BadgeInfo.instance.infoBox.activeSelf);
		Assert.Equal("Crops harvested: " + NumberLibrary.FractionStr(2, 5), UI_BadgeInfo.instance.infoBox_desc.text);
		Assert.Equal(0.4f, UI_BadgeInfo.instance.progressMeter.meterImg.fillAmount, 3);
	}

	/// <summary>
	/// The globe parts (GlimmyGlobeLibrary's preset prefab: a figurine spot per species and the
	/// glass; the blossom with its petal particles) and the panel that shows a made globe.
	/// </summary>
	static void GlobeParts()
	{
		Material glass = new Material(Shader.Find("glass"));
		AssetRegistry.RegisterPrefab("Assets/Prefabs/Glimmy/Globe.prefab", delegate(GameObject root)
		{
			Snowglobe globe = root.AddComponent<Snowglobe>();
			globe.baseRoot = World.Child<Transform>(root, "base");
			GameObject spot = World.Child<MeshRenderer>(root, "shrumbo").gameObject;
			spot.AddComponent<MeshFilter>();
			globe.figurineSpots = new[] { spot };
			globe.glassOut = World.Child<MeshRenderer>(root, "glass").gameObject;
			globe.glassOut.AddComponent<MeshFilter>();
			globe.glassOut.AddComponent<GlassRenderer>().material = glass;
			globe.glassB = glass;
		});
		AssetRegistry.RegisterPrefab("Assets/Prefabs/Glimmy/Blossom.prefab", go => World.Child<ParticleSystem>(go, "petals").gameObject.AddComponent<ParticleSystemRenderer>());
		World.RegisterPanel<UI_LookAtGlimmy>(delegate(GameObject root, UI_LookAtGlimmy look)
		{
			look.uiGrp = World.Child<CanvasGroup>(root, "ui");
			look.shakeParticlesPrefab = new GameObject("shake");
			World.Child<ParticleSystem>(look.shakeParticlesPrefab, "particles");
		});
	}

	[Fact]
	public void J57_AFigurineChosenForAGlobeSpotIsBuiltIntoTheGlobeThatIsKeptAndShown()
	{
		NewGame();
		CameraRig();
		ItemPanels();
		World.RegisterErrorTip();
		World.RegisterItemPicker();
		World.RegisterTooltipper();
		World.RegisterConfirmationDialog();
		GlobePanel();
		GlobeParts();
		SnowglobeInteractor station = GlobeStation();
		FigurineItem figurine = (FigurineItem)Known("item-figurine-shrumbo");
		CollectableItem nurny = Known("item-nurny");
		InventoryContainer inv = InventoryManager.PlayerInv();
		inv.Add(nurny, 5);
		inv.Add(figurine, 1);

		Act(station, 0);
		UI_EnclosureDesignB panel = UI_EnclosureDesignB.instance;
		Assert.True(Host.RunUntil(() => panel.state == "normal" && !panel.opening, 120));
		panel.TryMake(); // the first spot: a basic globe needs a figurine
		UI_FilteredInventoryList picker = UI_FilteredInventoryList.instance;
		Assert.NotNull(picker);
		Assert.Equal(1, picker.renderedItems.uiList.currentSize); // only figurines are offered
		picker.renderedItems.Submit(picker.renderedItems.uiList.items[0]);
		UI_ConfirmationDialog.instance.Yes();
		Assert.Same(figurine, SnowglobeInteractor.providedFigurine);

		Assert.True(Host.RunUntil(() => panel.state == "take", 60 * 8));
		GlimmyGlobeSpot spot = station.hooks[0].GetComponent<GlimmyGlobeSpot>();
		Snowglobe built = spot.spawnedGlimmy.GetComponent<Snowglobe>();
		Assert.True(built.figurineSpots[0].GetComponent<MeshRenderer>().enabled); // the figurine's spot shows
		Assert.False(spot.bowl.activeSelf);

		panel.DoTake(); // the take button
		Assert.Equal(0, inv.NumberOfThisItem(nurny));
		Assert.Equal(0, inv.NumberOfThisItem(figurine));
		InventoryCell globe = Assert.Single(inv.GetFilteredCells(item => item is RuntimeItem));
		Assert.Equal("runtime_gg_0_1_0", globe.template.referenceUUID); // spot 0's size, a shrumbo, common
		Assert.Equal(1, globe.amt);
		Assert.NotNull(UI_LookAtGlimmy.instance); // the new globe is shown
		Assert.Equal(GameManager.GameState.cutscene, GameManager.I().currentState);

		// Put away, the globe leaves the station at its spot; the spots to the right (the panel's
		// right input) make the bigger globes, the second a size-1 globe, the third an exquisite one
		// (size 2), each from the next figurine.
		for (int size = 1; size <= 2; size++)
		{
			Host.RunUntil(() => !UI_LookAtGlimmy.instance.opening, 120);
			World.Press(RewiredConsts.Action.Cancel);
			Assert.True(Host.RunUntil(() => panel.state == "normal" && UI_LookAtGlimmy.instance == null, 120));
			inv.Add(nurny, 5);
			inv.Add(figurine, 1);
			Assert.True(station.LookAtSnowGlobeInstance(1));
			panel.Refresh(SnowglobeInteractor.spotLookingAt);
			Assert.Equal(size, SnowglobeInteractor.spotLookingAt);
			Assert.True(Host.RunUntil(() => panel.state == "normal", 60));
			panel.TryMake();
			picker = UI_FilteredInventoryList.instance;
			picker.renderedItems.Submit(picker.renderedItems.uiList.items[0]);
			UI_ConfirmationDialog.instance.Yes();
			Assert.True(Host.RunUntil(() => panel.state == "take", 60 * 8));
			Assert.NotNull(station.hooks[size].GetComponent<GlimmyGlobeSpot>().spawnedGlimmy.GetComponent<Snowglobe>().petals);
			panel.DoTake();
			Assert.Equal(0, inv.NumberOfThisItem(figurine));
			Assert.Contains(inv.GetFilteredCells(item => item is RuntimeItem), cell => cell.template.referenceUUID == "runtime_gg_" + size + "_1_0");
			Assert.NotNull(UI_LookAtGlimmy.instance);
		}
	}

	// ---------------------------------------------------------------- J59 seasonal events

	/// <summary>
	/// A new game on date (month/day/year) as the game's own date source reads it: the DATE_OVERRIDE
	/// line of its token file (DebugGUI.TokenFile: "stelboo.txt" after a backslash in the user's Documents).
	/// </summary>
	static void NewGameOn(string documents, string date)
	{
		File.WriteAllText(documents + "\\stelboo.txt", "DATE_OVERRIDE: " + date);
		NewGame();
	}

	[Fact]
	public void J59_TheHalloweenChainRunsOnADateInItsSeasonAndNotAfterIt()
	{
		World.InDocuments(delegate(string documents)
		{
			NewGameOn(documents, "10/1/2026"); // the season's first day
			Assert.Equal(new DateTime(2026, 10, 1, 1, 1, 1), GameManager.Date());
			Assert.True(GameManager.HalloweenDate());
			Assert.NotNull(EventChain_HalloweenEvent.instance); // the new game's chains (EventChainHelper.Load)
			Assert.Equal(EventChain_HalloweenEvent.EventState.readingGrave, QuestManager.I().halloween_state);
			Assert.True(QuestLibrary.Get().halloweenMail.EverSent());
			MetaManager.I().UserPrefs().seasonalContent = false; // the settings' seasonal toggle (UI_Settings)
			GameManager.seasonalContentDisabled_gm = 0;
			Assert.False(GameManager.HalloweenDate());

			NewGameOn(documents, "11/16/2026"); // the day after it ends
			Assert.False(GameManager.HalloweenDate());
			Assert.Null(EventChain_HalloweenEvent.instance);
			Assert.Equal(EventChain_HalloweenEvent.EventState.notActive, QuestManager.I().halloween_state);
			Assert.False(QuestLibrary.Get().halloweenMail.EverSent());
		});
	}

	/// <summary>A scene's festive decoration as the scene's load wakes it: a toggler shown on festive dates once the town hall is open.</summary>
	static GameObject FestiveDecor()
	{
		GameObject prefab = AssetRegistry.RegisterPrefab("Assets/Prefabs/FestiveTree.prefab", delegate(GameObject go)
		{
			ConditionalToggler toggler = go.AddComponent<ConditionalToggler>();
			toggler.condition = ConditionalToggler.Condition.festiveDateAndTutorialOver;
			toggler.toggleThis = World.Child<Transform>(go, "tree").gameObject;
		});
		return UnityEngine.Object.Instantiate(prefab).transform.Find("tree").gameObject;
	}

	[Fact]
	public void J59_FestiveDecorShowsFromDecemberToTheTenthOfJanuaryAndWinterCountsOnlyTheirFirstTenDays()
	{
		World.InDocuments(delegate(string documents)
		{
			NewGameOn(documents, "12/20/2026");
			Assert.True(GameManager.FestiveDate());
			Assert.False(GameManager.WinterDate()); // winter (more snowy days) is December's and January's first ten days
			Assert.False(FestiveDecor().activeSelf); // the town hall is not open yet
			TownProjectState.Get(TownProjects.TownProjectTag.openTownHall).status = TownProjects.TownProjectStatus.done;
			Assert.True(FestiveDecor().activeSelf);

			NewGameOn(documents, "1/10/2027"); // the season's last day
			Assert.True(GameManager.FestiveDate());
			Assert.True(GameManager.WinterDate());

			NewGameOn(documents, "1/11/2027");
			TownProjectState.Get(TownProjects.TownProjectTag.openTownHall).status = TownProjects.TownProjectStatus.done;
			Assert.False(GameManager.FestiveDate());
			Assert.False(GameManager.WinterDate());
			Assert.False(FestiveDecor().activeSelf);

			NewGameOn(documents, "11/26/2026");
			Assert.False(GameManager.FestiveDate());
			NewGameOn(documents, "11/26/2023"); // that year only, the season began in late November
			Assert.True(GameManager.FestiveDate());
		});
	}

	/// <summary>
	/// The graveyard's secret as the Halloween level holds it (made after the game's chains, as the level loads
	/// after them): the sign naming the grave to fill, two grave zones, a blinking grave icon.
	/// </summary>
	static GraveSecret Graveyard()
	{
		GameObject go = new GameObject("graveSecret");
		GraveSecret secret = go.AddComponent<GraveSecret>();
		secret.posGraveText = World.Child<TextMeshProUGUI>(go, "signText");
		secret.posGraveText.text = "Feed the grave locString";
		secret.posGraveSign = World.Child<ReadableEventGrave>(go, "sign");
		secret.posGraveSign.cameraHook = World.Child<Transform>(secret.posGraveSign.gameObject, "cameraHook");
		secret.graveZones = new[] { World.Child<GraveDropZone>(go, "zoneA"), World.Child<GraveDropZone>(go, "zoneB") };
		secret.graveZones[0].locationName = "by the gate";
		secret.graveZones[1].locationName = "under the tree";
		MeshRenderer icon = World.Child<MeshRenderer>(go, "blinker");
		icon.material = new Material(Shader.Find("icon"));
		GameObject blinker = icon.gameObject;
		blinker.AddComponent<Animation>();
		secret.graveIconBlinkers = new[] { blinker };
		secret.gravesToDisable = new GraveText[0];
		return secret;
	}

	/// <summary>The info dialog (UI_InfoDialog) a read sign or a refusal shows its text in.</summary>
	static void InfoDialog()
	{
		World.RegisterPanel<UI_InfoDialog>((root, dialog) => dialog.text = World.Child<TextMeshProUGUI>(root, "text"));
	}

	[Fact]
	public void J59_ReadingTheGraveSignInTheSeasonStartsTheGraveSecretWhoseGraveBlinksAtNight()
	{
		World.InDocuments(delegate(string documents)
		{
			NewGameOn(documents, "10/20/2026");
			CameraRig();
			InfoDialog();
			GraveSecret secret = Graveyard();
			Host.Frame();
			GraveDropZone zone = secret.selectedGraveZone;
			Assert.Contains(zone, secret.graveZones);
			Assert.Same(secret, zone.graveParent);
			Assert.Equal("Feed the grave " + zone.locationName, secret.posGraveText.text);
			GameManager.I().timeOfDayInTicks = 1320; // night
			Host.Frame();
			Assert.False(secret.graveIconBlinkers[0].activeSelf); // not until the sign is read

			Act(secret.posGraveSign, 0);
			Assert.NotNull(UI_InfoDialog.instance);
			Assert.Equal(EventChain_HalloweenEvent.EventState.isActive, QuestManager.I().halloween_state);
			Host.Frame();
			Assert.True(secret.graveIconBlinkers[0].activeSelf);
			GameManager.I().timeOfDayInTicks = 600; // day: the icon fades away
			Assert.True(Host.RunUntil(() => !secret.graveIconBlinkers[0].activeSelf, 200));

			// Out of season the sign starts nothing and the grave never blinks.
			NewGameOn(documents, "11/16/2026");
			CameraRig();
			InfoDialog();
			secret = Graveyard();
			GameManager.I().timeOfDayInTicks = 1320;
			Act(secret.posGraveSign, 0);
			Assert.NotNull(UI_InfoDialog.instance); // the sign is read all the same
			Host.Frame();
			Assert.Equal(EventChain_HalloweenEvent.EventState.notActive, QuestManager.I().halloween_state);
			Assert.False(secret.graveIconBlinkers[0].activeSelf);
		});
	}

	/// <summary>
	/// The potion picker (UI_CauldronBrew: three cards, each with its name, button and brew tooltip, the three
	/// recipes, the ingredient module its hover shows) and the floating describer the module opens in.
	/// </summary>
	static void CauldronPanels()
	{
		World.RegisterPanel<UI_CauldronBrew>(delegate(GameObject root, UI_CauldronBrew panel)
		{
			GameObject list = World.Child<RectTransform>(root, "cards").gameObject;
			panel.lbh = list.AddComponent<ListBehaviourHandler>();
			panel.lbh.uiList = list.AddComponent<UI_List>();
			panel.lbh.useMoreReliableDeselect = true; // the buttons sit below the cards' roots
			GameObject card = World.Child<RectTransform>(list, "card").gameObject;
			World.Child<TextMeshProUGUI>(card, "potionName");
			GameObject grp = World.Child<RectTransform>(card, "grp").gameObject;
			GameObject btn = World.Child<AltButtonJuice2>(grp, "btn").gameObject;
			btn.AddComponent<Image>();
			btn.AddComponent<Button>();
			World.Child<RectTransform>(btn, "hkForDot");
			World.Child<RectTransform>(grp, "hkForBox");
			World.Contained(grp, "brew");
			panel.lbh.uiList.sourceItem = card;
			panel.cards = new Sprite[3];
			panel.recipes = new[] { 0, 1, 2 }.Select(i => AssetRegistry.Load<CraftingRecipe>("Assets/Data/Recipes/Cauldron" + i + ".asset")).ToArray();
			panel.redBox = World.Child<RectTransform>(root, "redBox").gameObject;
			panel.redBox.SetActive(false);
			World.List(panel.redBox, "list1", row =>
			{
				World.Child<TextMeshProUGUI>(row, "text");
				World.Child<Image>(row, "sprite");
			});
			World.Contained(World.Child<RectTransform>(panel.redBox, "rewardsGrp").gameObject, "text");
		});
		World.RegisterPanel<UI_FloatingGenericDescriber>(delegate(GameObject root, UI_FloatingGenericDescriber describer)
		{
			describer.root = World.Child<RectTransform>(root, "root");
			describer.leftPoint = World.Child<RectTransform>(describer.root.gameObject, "left");
			describer.rightPoint = World.Child<RectTransform>(describer.root.gameObject, "right");
			describer.topPoint = World.Child<RectTransform>(describer.root.gameObject, "top");
			describer.bottomPoint = World.Child<RectTransform>(describer.root.gameObject, "bottom");
			UI_FloatingGenericDescriber.LineDrawer lines = describer.lineDrawerB = new UI_FloatingGenericDescriber.LineDrawer();
			lines.horizontalLineA = World.Child<RectTransform>(root, "horizontalA");
			lines.horizontalLineB = World.Child<RectTransform>(root, "horizontalB");
			lines.verticalLineA = World.Child<RectTransform>(root, "verticalA");
			lines.verticalLineB = World.Child<RectTransform>(root, "verticalB");
			lines.dotA = World.Child<RectTransform>(root, "dotA");
			lines.dotB = World.Child<RectTransform>(root, "dotB");
			describer.header = World.Contained(describer.root.gameObject, "header");
			describer.body = World.Contained(describer.root.gameObject, "body");
			describer.backgrounds = new[] { World.Child<Image>(describer.root.gameObject, "bg").gameObject };
		});
	}

	/// <summary>
	/// The cauldron as the Halloween level holds it: the player's stand point and look target, its camera moves,
	/// four colour groups with the brew's materials and particles, the spots an ingredient drops through and the
	/// potion rises between, the level's lighting it forces.
	/// </summary>
	static CauldronInteractor Cauldron()
	{
		World.SceneLighting();
		GameObject go = new GameObject("cauldron");
		go.SetActive(false);
		CauldronInteractor cauldron = go.AddComponent<CauldronInteractor>();
		cauldron.standHook = World.Child<Transform>(go, "standHook");
		cauldron.standHook.position = new Vector3(0, 0, 3);
		cauldron.lookHook = cauldron.camTarget = World.Child<Transform>(go, "pot");
		cauldron.cauldronSetting = cauldron.cameraSetting2 = AssetRegistry.Load<CameraSetting>("Assets/Data/Cameras/default.asset");
		cauldron.colorGrps = new[] { new CauldronInteractor.ColorGrp(), new CauldronInteractor.ColorGrp(), new CauldronInteractor.ColorGrp(), new CauldronInteractor.ColorGrp() };
		cauldron.materialA = new Material((Shader)null);
		cauldron.materialB = new Material((Shader)null);
		cauldron.stirBubbles = World.Child<ParticleSystem>(go, "stirBubbles");
		cauldron.particlesC = World.Child<ParticleSystem>(go, "particlesC");
		cauldron.particlesD = World.Child<ParticleSystem>(go, "particlesD");
		cauldron.splash = World.Child<ParticleSystem>(go, "splash");
		cauldron.drips = World.Child<ParticleSystem>(go, "drips");
		cauldron.lightingOverride = AssetRegistry.Load<LightingSettings>("Assets/Data/Lighting/Cauldron.asset");
		cauldron.anims = new SnowglobeInteractor.AnimationAction[0];
		cauldron.spawnItemSpot = World.Child<Transform>(go, "spawnItemSpot");
		cauldron.plopSpot = World.Child<Transform>(go, "plopSpot");
		cauldron.plopSpot2 = World.Child<Transform>(go, "plopSpot2");
		cauldron.raiseFrom = World.Child<Transform>(go, "raiseFrom");
		cauldron.raiseTo = World.Child<Transform>(go, "raiseTo");
		cauldron.time1 = cauldron.time2 = cauldron.raiseTime = 0.5f;
		go.SetActive(true);
		return cauldron;
	}

	[Fact]
	public void J59_TheCauldronBrewsTheChosenCardsPotionFromItsIngredients()
	{
		World.InDocuments(delegate(string documents)
		{
			NewGameOn(documents, "10/20/2026");
			World.MakePlayer();
			World.RegisterAudioSources();
			CameraRig();
			ItemPanels();
			CauldronPanels();
			CauldronInteractor cauldron = Cauldron();
			CollectableItem plamp = Known("item-plamp");
			InventoryContainer inv = InventoryManager.PlayerInv();
			inv.Add(plamp, 2, false);

			Act(cauldron, 0);
			Assert.True(Host.RunUntil(() => UI_CauldronBrew.instance != null, 900));
			Assert.True(Vector3.Distance(new Vector3(0, 0, 3), Player.instance.transform.position) < 0.5f); // walked to the cauldron
			UI_CauldronBrew panel = UI_CauldronBrew.instance;
			Host.RunFrames(2);
			Transform card = panel.lbh.uiList.items[1].transform;
			Assert.Equal("Distillate of Decomposition", card.GetComponentInChildren<TMP_Text>().text);
			// The pad moves onto the second card: its ingredients and the potion's possible items show.
			InputController.I().SelectThis(card.Find("grp/btn").gameObject);
			Host.RunFrames(2);
			Assert.Equal("0/1 unique items conjured", UI_FloatingGenericDescriber.instance.instancedCustomModule.transform.Find("rewardsGrp").GetComponentInChildren<ContainedText>().text);

			panel.lbh.Submit(card.gameObject);
			Assert.Equal(0, inv.NumberOfThisItem(plamp));
			World.TakeRewards(1200);
			Assert.Equal(1, inv.NumberOfThisItem(Item<CollectableItem>("e5ffd1ae959dcae4e8acedadada84b48"))); // potion 1's glimmy petal
			// The picker comes back for another brew.
			Assert.True(Host.RunUntil(() => UI_CauldronBrew.instance != null && !UI_CauldronBrew.instance.closing, 600));
		});
	}

	// ---------------------------------------------------------------- J46 fishing

	/// <summary>
	/// A list of a panel prefab: UI_List with its handler and the usual cell (btn with its juice, icon
	/// and amount badge, tooltip).
	/// </summary>
	static ListBehaviourHandler List(GameObject parent, string name)
	{
		GameObject list = World.Child<RectTransform>(parent, name).gameObject;
		ListBehaviourHandler lbh = list.AddComponent<ListBehaviourHandler>();
		lbh.uiList = list.AddComponent<UI_List>();
		GameObject cell = World.Child<RectTransform>(list, "cell").gameObject;
		GameObject btn = World.Child<Button>(cell, "btn").gameObject;
		btn.AddComponent<Image>();
		btn.AddComponent<AltButtonJuice2>();
		btn.AddComponent<ToolTipper>();
		World.Child<Image>(btn, "icon");
		World.Child<TextMeshProUGUI>(World.Child<Image>(btn, "amt_bg").gameObject, "amt");
		lbh.uiList.sourceItem = cell;
		return lbh;
	}

	/// <summary>The popups a new or added item opens: the item alert and the reward panel.</summary>
	static void ItemPanels()
	{
		World.RegisterItemAlert();
		World.RegisterPanel<UI_GenericModal>((root, modal) => modal.randomizedColors = new[] { Color.white });
		World.RegisterRewardPanel();
	}

	/// <summary>The level's camera rig (CameraLerp with the main camera) and the UI's event system.</summary>
	static CameraLerp CameraRig()
	{
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
		CameraLerp lerp = World.CameraRig();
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
			panel.chosenBaitT = World.Contained(root, "chosenBait");
			panel.itemName = new TMP_Text[] { World.Child<TextMeshProUGUI>(root, "itemName") };
		});
		FishingSpot spot = Spot();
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
		// The cast clip's animation event casts the rod, which reels the catch in, hangs it from the
		// player's hand and shows it.
		Player.instance.rightHand.GetComponentInChildren<FishingRod>().CastOut();
		Assert.True(Host.RunUntil(() => UI_Fishing.InShowState(), 600));
		Assert.NotNull(ToolJoint.Get().transform.Find("FishDangle(Clone)/dangleRoot/hookToMe/Seaweed(Clone)")); // the caught seaweed
		Assert.Equal(1, inv.NumberOfThisItem(seaweed));
		Assert.Equal(seaweed.DisplayName(), panel.itemName[0].text);
		Assert.True(panel.doneGrp.gameObject.activeSelf); // no bait left: only "done"
		Assert.False(panel.baitsGrp.gameObject.activeSelf);

		// Another cast with the bait gone misses: the choice is cleared and nothing is caught.
		panel.OKBtn();
		Assert.Null(UI_Fishing.chosenBait);
		Assert.Equal(UI_Fishing.State.chooseBait, panel.state);
		Assert.Equal(1, inv.NumberOfThisItem(seaweed));

		// The player leaves the spot (cancel) and walks to the port, whose own spot (its camera
		// set, its catch table) fishes the same way.
		World.Press(RewiredConsts.Action.Cancel);
		Assert.True(Host.RunUntil(() => UI_Fishing.instance == null, 120));
		World.RegisterFader();
		FishingSpot port = null;
		World.RegisterLevel(SceneTag.portForward.ToString(), delegate
		{
			new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
			port = Spot();
		}, (SceneTag.playerFarm, Vector3.zero));
		GameManager gm = GameManager.I();
		gm.sceneTransition = new SceneTransition(SceneTag.portForward, 0.4f, 0.4f, SceneTransition.TravelMode.walk);
		gm.BeginLoadScene();
		Assert.True(Host.RunUntil(() => gm.InNormalState() && gm.sceneTransition == null, 900));
		inv.Add(bait, 1);
		Act(port, 0);
		Assert.True(Host.RunUntil(() => UI_Fishing.instance != null, 120));
		panel = UI_Fishing.instance;
		panel.baitslbh.Submit(panel.baitslbh.uiList.items[0]);
		panel.OKBtn();
		Assert.Equal(UI_Fishing.State.fishing, panel.state);
		Player.instance.rightHand.GetComponentInChildren<FishingRod>().CastOut();
		Assert.True(Host.RunUntil(() => UI_Fishing.InShowState(), 600));
		Assert.Equal(2, inv.NumberOfThisItem(seaweed));
	}

	/// <summary>
	/// A fishing spot as a level holds it: the bobber rig (its animated hook holds the bobber and the
	/// line's end) and ripples it finds by name, the player's stand point, the rod with its splash and
	/// the dangle that hangs a catch.
	/// </summary>
	static FishingSpot Spot()
	{
		Transform hook = World.Child<Transform>(new GameObject("fishAnim", typeof(Animation)), "hook");
		World.Child<Transform>(World.Child<MeshRenderer>(hook.gameObject, "bobb").gameObject, "end");
		new GameObject("ripples").AddComponent<ParticleSystem>();
		FishingSpot spot = new GameObject("fishingSpot").AddComponent<FishingSpot>();
		spot.playerHook = World.Child<Transform>(spot.gameObject, "playerHook");
		spot.playerHook.position = new Vector3(3, 0, 4);
		GameObject splash = AssetRegistry.RegisterPrefab("Assets/Prefabs/FX/splash.prefab", null);
		GameObject dangle = AssetRegistry.RegisterPrefab("Assets/Prefabs/FishDangle.prefab", delegate(GameObject root)
		{
			GameObject dangleRoot = World.Child<Transform>(root, "dangleRoot").gameObject;
			World.Child<Transform>(dangleRoot, "hookToMe");
			World.Child<Transform>(dangleRoot, "drips_0.1").gameObject.SetActive(false);
			World.Child<Transform>(dangleRoot, "drips_0.39").gameObject.SetActive(false);
		});
		spot.rodPrefab = AssetRegistry.RegisterPrefab("Assets/Prefabs/FishingRod.prefab", delegate(GameObject root)
		{
			FishingRod rod = root.AddComponent<FishingRod>();
			rod.bobber = World.Child<Transform>(root, "bobber");
			rod.rod_end = World.Child<Transform>(root, "rodEnd");
			rod.lr = root.AddComponent<LineRenderer>();
			rod.dangleb = World.Child<Transform>(root, "dangleb").gameObject;
			rod.testa = rod.testb = new float[5];
			rod.fishingDuration = 2f;
			rod.splash = splash;
			rod.dangle = dangle;
		});
		return spot;
	}

	[Fact]
	public void J46_CastingWithoutBaitIsRefused()
	{
		NewGame();
		CameraRig();
		World.RegisterErrorTip();
		FishingSpot spot = Spot();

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
