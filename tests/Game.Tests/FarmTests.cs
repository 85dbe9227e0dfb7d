using TileStuff;
using UnityEngine;
using Xunit;

/// <summary>J20–J24: farming, creature farm work, inventory and storage, foraging, crafting.</summary>
[Collection("engine")]
public class FarmTests
{
	/// <summary>
	/// A new game (World.NewGame: COLA scenario, day one on the farm, watering can and hoe in the
	/// first two slots), with what the farm's feedback reaches for: the player's rig as far as the
	/// indicators and the new-item pop read it (the body stays asleep and unseen), the audio sources,
	/// the icon shooter, the pop's bouncer, the farming indicators and the processors' progress meters
	/// (a row: meter, output count and sprite); and the scene's event system, which the panels select into.
	/// </summary>
	static void NewGame()
	{
		World.NewGame();
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
		GameObject body = new GameObject("Player");
		body.SetActive(false);
		Transform bone = body.transform;
		foreach (string part in "allPieces/Hips/Spine/Spine1/Spine2/LeftShoulder".Split('/'))
		{
			bone = World.Child<Transform>(bone.gameObject, part);
		}
		Player.instance = body.AddComponent<Player>();
		Player.instance.navMeshAgent = body.AddComponent<UnityEngine.AI.NavMeshAgent>();
		Player.instance.head = World.Child<Transform>(bone.gameObject, "head");
		Player.BeInvisible();
		World.RegisterAudioSources();
		World.RegisterIconShooter();
		World.RegisterFarmingIndicators();
		World.RegisterItemAlert();
		World.RegisterPanel<UI_ProgressMeters>(delegate(GameObject root, UI_ProgressMeters panel)
		{
			panel.canvas = root.GetComponent<Canvas>();
			panel.meters = World.Child<UI_List>(root, "meters");
			GameObject row = World.Child<RectTransform>(panel.meters.gameObject, "row").gameObject;
			GameObject meter = World.Child<RectTransform>(row, "meter").gameObject;
			World.Child<UI_LinearMeter>(meter, "meter").meterImg = World.Child<UnityEngine.UI.Image>(meter, "fill");
			GameObject stuff = World.Child<RectTransform>(meter, "processorStuff").gameObject;
			World.Child<TMPro.TextMeshProUGUI>(World.Child<RectTransform>(stuff, "amt").gameObject, "n");
			World.Child<UnityEngine.UI.Image>(stuff, "sprite");
			panel.meters.sourceItem = row;
		});
	}

	static T Item<T>(string uuid) where T : CollectableItem
	{
		return (T)FullItemLibrary.Get().GetItemByUUID(uuid);
	}

	/// <summary>The player's action on a tile with a hotbar slot selected, as TileInteractor hands it on.</summary>
	static PlayerInteraction Act(TileData tile, int slot)
	{
		InventoryManager.I().SelectHotbarItem(slot);
		var i = new PlayerInteraction(null, InventoryManager.I().SelectedHotbarItem(), 0);
		tile.DetermineAction(i);
		i.TryToTriggerActionMethod();
		return i;
	}

	[Fact]
	public void J20_TillPlantWaterGrowAndHarvest()
	{
		NewGame();
		var can = Item<WateringCanItem>("item-wateringcan");
		var seed = Item<SeedItem>("item-plampseed");
		var plamp = Item<HarvestedItem>("item-plamp");
		InventoryContainer inv = InventoryManager.PlayerInv();
		Assert.Same(can, inv.itms[0].template);
		inv.Add(seed, 3);
		InventoryManager.I().FillCan(can);
		TileData tile = TileManager.I().FindOrCreateTile(SceneTag.playerFarm, new Vector3(3, 0, 4));

		Act(tile, 1);
		Assert.Equal(TileStatus.farm, tile.status);
		TileObject_Farm farm = tile.FarmData();
		Assert.True(farm.tilled);

		Act(tile, 2);
		Assert.True(farm.cropPlanted);
		Assert.Equal(2, inv.NumberOfThisItem(seed));

		Act(tile, 0);
		Assert.True(farm.IsWet());
		Assert.Equal(90, InventoryManager.I().GetWateringCanLevel());

		GameManager.I().FastTickForward(farm.crop.GetGrowTime());
		Assert.True(farm.CropIsGrown());

		Act(tile, 5);
		Assert.Equal(2, inv.NumberOfThisItem(plamp));
		Assert.Same(farm, tile.FarmData());
		Assert.False(farm.cropPlanted);
	}

	[Fact]
	public void J20_SeedOnUntilledSoilAndEmptyCanAreRefusedAndTheHoseFillsTheCan()
	{
		NewGame();
		var seed = Item<SeedItem>("item-plampseed");
		InventoryManager.PlayerInv().Add(seed, 1);
		TileData tile = TileManager.I().FindOrCreateTile(SceneTag.playerFarm, new Vector3(1, 0, 1));

		Act(tile, 2);
		Assert.Equal(TileStatus.empty, tile.status);
		Assert.Equal(1, InventoryManager.PlayerInv().NumberOfThisItem(seed));

		Act(tile, 1);
		PlayerInteraction watering = Act(tile, 0);
		Assert.Equal("NoWaterInteraction", watering.GetActionString(false));
		Assert.Equal(0, tile.FarmData().wetness);
		Assert.Equal(0, InventoryManager.I().GetWateringCanLevel());

		// At the farm's hose the can fills while the camera takes the hose's setting.
		CameraLerp lerp = World.CameraRig();
		WaterHose hose = new GameObject("hose").AddComponent<WaterHose>();
		hose.sys = World.Child<ParticleSystem>(hose.gameObject, "water");
		hose.playerHook = World.Child<Transform>(hose.gameObject, "playerHook");
		InventoryManager.I().SelectHotbarItem(0);
		var filling = new PlayerInteraction(null, InventoryManager.I().SelectedHotbarItem(), 0);
		hose.DetermineAction(filling);
		filling.TryToTriggerActionMethod();
		Assert.Equal("fillHose", lerp.cameraSetting.name);
		Assert.Equal(100, InventoryManager.I().GetWateringCanLevel());
		Assert.True(Host.RunUntil(() => GameManager.I().InNormalState(), 200));
	}

	[Fact]
	public void J22_ItemsStackHotbarSelectionMovesAndMoneyChanges()
	{
		NewGame();
		var seed = Item<SeedItem>("item-plampseed");
		var plamp = Item<HarvestedItem>("item-plamp");
		InventoryContainer inv = InventoryManager.PlayerInv();
		Assert.Equal(20, inv.GetSize());
		inv.Add(seed, 3);
		inv.Add(seed, 4);
		inv.Add(plamp, 1);
		Assert.Equal(7, inv.itms[2].amt);
		Assert.Same(plamp, inv.itms[3].template);

		// The hotbar (UI_HotBar, a HUD panel) steps the selection one slot per push of the hotbar
		// axis, and stops at the last slot.
		World.RegisterPanel<UI_HotBar>(delegate(GameObject root, UI_HotBar panel)
		{
			panel.cellsList = World.Child<UI_List>(root, "cells");
			UI_HotbarCell cell = World.Child<UI_HotbarCell>(panel.cellsList.gameObject, "cell");
			cell.cellNumber = World.Child<TMPro.TextMeshProUGUI>(cell.gameObject, "num");
			cell.icon = World.Child<UnityEngine.UI.Image>(cell.gameObject, "icon");
			cell.bg = World.Child<UnityEngine.UI.Image>(cell.gameObject, "bg");
			cell.quantityHolder = World.Child<RectTransform>(cell.gameObject, "quantityHolder");
			cell.quantity = World.Child<TMPro.TextMeshProUGUI>(cell.quantityHolder.gameObject, "amt");
			cell.meter = World.Child<UI_LinearMeter>(cell.gameObject, "meter");
			cell.meter.meterImg = World.Child<UnityEngine.UI.Image>(cell.meter.gameObject, "fill");
			cell.btn = World.Child<UnityEngine.UI.Image>(cell.gameObject, "btn").gameObject.AddComponent<UnityEngine.UI.Button>();
			World.Child<RectTransform>(cell.gameObject, "cellRoot");
			panel.cellsList.sourceItem = cell.gameObject;
		});
		Assert.NotNull(UIManager.I().GetHotBar());
		HotbarUp(3);
		Assert.Same(plamp, InventoryManager.I().SelectedHotbarItem().template);
		HotbarUp(7);
		Assert.Equal(9, InventoryManager.I().selectedItem);
		InventoryManager.I().SelectHotbarItem(12);
		Assert.Equal(9, InventoryManager.I().selectedItem);

		int money = InventoryManager.I().money;
		InventoryManager.I().RecieveMoney(250);
		InventoryManager.I().DepleteMoney(100);
		Assert.Equal(money + 150, InventoryManager.I().money);
	}

	/// <summary>The hotbar axis pushed up and let go, the given number of times.</summary>
	static void HotbarUp(int times)
	{
		var rewired = Services.ServiceManager.GetRewiredPlayer();
		for (int i = 0; i < times; i++)
		{
			rewired.SetAxis(RewiredConsts.Action.NavigateHotbar, 1f);
			Host.Frame();
			rewired.SetAxis(RewiredConsts.Action.NavigateHotbar, 0f);
			Host.Frame();
		}
	}

	/// <summary>An item grid's list as the storage panel lays it out: rows of btn (Button, tooltip) with icon and amt_bg/amt.</summary>
	static ListBehaviourHandler Cells(GameObject parent, string name)
	{
		ListBehaviourHandler lbh = World.Child<ListBehaviourHandler>(parent, name);
		lbh.selectFirstItem = false;
		lbh.uiList = lbh.gameObject.AddComponent<UI_List>();
		GameObject cell = World.Child<ListBehaviourHandler_Element>(lbh.gameObject, "cell").gameObject;
		GameObject btn = World.Child<UnityEngine.UI.Button>(cell, "btn").gameObject;
		btn.AddComponent<ToolTipper>();
		World.Child<UnityEngine.UI.Image>(btn, "icon");
		World.Child<TMPro.TextMeshProUGUI>(World.Child<RectTransform>(btn, "amt_bg").gameObject, "amt");
		lbh.uiList.sourceItem = cell;
		return lbh;
	}

	/// <summary>A cell of a panel's item grid clicked, as its button's click hands it on.</summary>
	static void Click(ListBehaviourHandler grid, int index)
	{
		grid.uiList.items[index].GetComponent<ListBehaviourHandler_Element>().Click();
	}

	[Fact]
	public void J22_ItemsMoveIntoAndOutOfAChestThroughItsPanel()
	{
		NewGame();
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
		World.RegisterPanel<UI_NewContainer>(delegate(GameObject root, UI_NewContainer panel)
		{
			panel.canvas = root.GetComponent<Canvas>();
			panel.invName = Label(root, "invName");
			panel.contName = Label(root, "contName");
			panel.containerlbh = Cells(root, "container");
			panel.containerlbh.gameObject.AddComponent<UnityEngine.UI.GridLayoutGroup>();
			panel.invRend = World.Child<NewInventoryRenderer>(root, "inventory");
			panel.invRend.lbh = Cells(panel.invRend.gameObject, "cells");
			panel.invRend.grid = panel.invRend.lbh.gameObject.AddComponent<CustomGridLayoutGroup>();
			panel.invRend.hotbarbg = World.Child<RectTransform>(root, "hotbarbg");
			panel.invRend.invbg = World.Child<RectTransform>(root, "invbg");
			panel.fridge = World.Child<RectTransform>(root, "fridge").gameObject;
			panel.box = World.Child<RectTransform>(root, "box").gameObject;
			panel.fitter1 = World.Child<MyContentSizeFitter>(root, "fitter");
		});
		World.RegisterErrorTip();
		var seed = Item<SeedItem>("item-plampseed");
		InventoryContainer inv = InventoryManager.PlayerInv();
		inv.Add(seed, 5);
		var chestItem = Item<PlaceableItem>("c4e57000000000000000000000000001");
		TileManager.I().FindOrCreateTile(SceneTag.playerFarm, new Vector3(8, 0, 8));
		Assert.True(TileManager.I().PlaceItem_New(chestItem, new Vector3(8, 0, 8), 0, SceneTag.playerFarm));
		TileObject_Furniture chest = TileManager.I().FindTile(SceneTag.playerFarm, new Vector3(8, 0, 8)).FurnitureData();

		var open = new PlayerInteraction(chest.interactor.GetComponent<Interactable>(), InventoryManager.I().SelectedHotbarItem(), 0);
		chest.interactor.DetermineAction(open);
		open.TryToTriggerActionMethod();
		UI_NewContainer panel = UI_NewContainer.instance;
		Assert.Equal(4, chest.contents.GetSize());
		Assert.Equal(4, panel.containerlbh.uiList.items.Length);
		Assert.Equal("5", panel.invRend.lbh.uiList.items[2].transform.Find("btn/amt_bg/amt").GetComponent<TMPro.TMP_Text>().text);

		// Pick up the seed stack from the pockets and drop it in the chest's last cell.
		Click(panel.invRend.lbh, 2);
		Host.RunFrames(15);
		Click(panel.containerlbh, 3);
		Assert.Equal(0, inv.NumberOfThisItem(seed));
		Assert.Equal(5, chest.contents.itms[3].amt);
		Assert.Same(seed, chest.contents.itms[3].template);

		// In farming (precision) mode the filled chest is not picked up, so its seeds stay in it.
		InputController.I().inPrecisionMode = true;
		var pickUp = new PlayerInteraction(chest.interactor.GetComponent<Interactable>(), InventoryManager.I().SelectedHotbarItem(), 0);
		TileManager.I().FindTile(SceneTag.playerFarm, new Vector3(8, 0, 8)).DetermineAction(pickUp);
		pickUp.TryToTriggerActionMethod();
		InputController.I().inPrecisionMode = false;
		Assert.Contains(chest, TileManager.I().furniture);
		Assert.Equal(0, inv.NumberOfThisItem(chestItem));
		Assert.Equal(5, chest.contents.itms[3].amt);

		panel.TransferAllToPlayerInventory();
		Assert.Equal(5, inv.NumberOfThisItem(seed));
		Assert.False(chest.contents.HasStuffInside());
		panel.TransferAllToPlayerInventory();
		Assert.Equal("Nothing to transfer...", UI_ErrorTip.instance.textContainer.textComponent.text);
	}

	/// <summary>A label as a ContainedText lays it out.</summary>
	static ContainedText Label(GameObject parent, string name)
	{
		ContainedText label = World.Child<ContainedText>(parent, name);
		label.container = (RectTransform)label.transform;
		label.textComponent = World.Child<TMPro.TextMeshProUGUI>(label.gameObject, "text");
		return label;
	}

	/// <summary>
	/// The player as a scene load makes it, the level's camera rig and event system, and the fabricator station a
	/// workshop scene holds (StaticCraftingMachine and OvenMachine with its hook, item spot and puff),
	/// with the crafting panel: a recipe list whose rows carry btn (sprite, quant, quantMeter), the
	/// item describer and the station's name.
	/// </summary>
	static StaticCraftingMachine Fabricator()
	{
		World.MakePlayer();
		World.CameraRig();
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
		World.RegisterPanel<UI_Oven>(delegate(GameObject root, UI_Oven oven)
		{
			oven.ovenName = Label(root, "ovenName");
			oven.checkmark = World.Child<RectTransform>(root, "checkmark").gameObject;
			oven.nearbyMenu = World.Child<RectTransform>(root, "nearbyMenu").gameObject;
			oven.infoboxHelper = World.Child<RectTransform>(root, "infoboxHelper");
			UI_NewItemDescriber describer = oven.itemDescriber = World.Child<UI_NewItemDescriber>(root, "describer");
			describer.itemName_container = Label(describer.gameObject, "name");
			describer.itemDescription_container = Label(describer.gameObject, "description");
			describer.fitters = new MyContentSizeFitter[0];
			World.Child<UnityEngine.UI.VerticalLayoutGroup>(describer.gameObject, "layout");
			describer.ingredients = World.Child<ListBehaviourHandler>(describer.gameObject, "ingredients");
			describer.ingredients.selectFirstItem = false;
			describer.ingredients.uiList = describer.ingredients.gameObject.AddComponent<UI_List>();
			GameObject ingredient = World.Child<RectTransform>(describer.ingredients.gameObject, "ingredient").gameObject;
			World.Child<TMPro.TextMeshProUGUI>(ingredient, "name");
			World.Child<UnityEngine.UI.Image>(ingredient, "sprite");
			World.Child<TMPro.TextMeshProUGUI>(ingredient, "amt");
			describer.ingredients.uiList.sourceItem = ingredient;
			oven.c1 = oven.c2 = oven.c3 = new NumberLibrary.ColourPairing();
			oven.craftableItems_lbh = World.Child<ListBehaviourHandler>(root, "recipes");
			oven.craftableItems_lbh.uiList = oven.craftableItems_lbh.gameObject.AddComponent<UI_List>();
			GameObject row = World.Child<ListBehaviourHandler_Element>(oven.craftableItems_lbh.gameObject, "recipe").gameObject;
			GameObject btn = World.Child<UnityEngine.UI.Image>(row, "btn").gameObject;
			btn.AddComponent<UnityEngine.UI.Button>();
			World.Child<UnityEngine.UI.Image>(btn, "btnBg2");
			World.Child<UnityEngine.UI.Image>(btn, "sprite");
			World.Child<TMPro.TextMeshProUGUI>(World.Child<RectTransform>(btn, "quant").gameObject, "txt");
			World.Child<RectTransform>(btn, "quantMeter_bg");
			World.Child<UI_LinearMeter>(btn, "quantMeter").meterImg = World.Child<UnityEngine.UI.Image>(btn, "fill");
			oven.craftableItems_lbh.uiList.sourceItem = row;
		});
		World.RegisterErrorTip();
		GameObject station = new GameObject("fabricator");
		station.SetActive(false);
		StaticCraftingMachine machine = station.AddComponent<StaticCraftingMachine>();
		machine.visualName = "Fabricator";
		machine.recipeGroup = Items.RecipeGroup.fabricuter;
		OvenMachine oven = station.AddComponent<OvenMachine>();
		oven.ovenType = OvenMachine.OvenType.fabricuter;
		oven.cameraSetting = AssetRegistry.Load<CameraSetting>("Assets/Data/Cameras/default.asset");
		oven.playerHook = World.Child<Transform>(station, "playerHook");
		oven.itemAppear = World.Child<Transform>(station, "itemAppear");
		oven.puff = new GameObject("puff");
		oven.systems = new ParticleSystem[0];
		station.SetActive(true);
		return machine;
	}

	[Fact]
	public void J24_CraftingAtTheFabricatorConsumesIngredientsAndGivesTheOutputAfterItsTime()
	{
		NewGame();
		StaticCraftingMachine machine = Fabricator();
		var plamp = Item<HarvestedItem>("item-plamp");
		var seed = Item<SeedItem>("item-plampseed");
		InventoryContainer inv = InventoryManager.PlayerInv();
		inv.Add(plamp, 3);
		// Seeds are no news to this player, so the craft's output goes straight into the pockets.
		inv.Add(seed, 1);

		var use = new PlayerInteraction(machine.GetComponent<Interactable>(), InventoryManager.I().SelectedHotbarItem(), 0);
		machine.DetermineAction(use);
		use.TryToTriggerActionMethod();
		UI_Oven panel = Object.FindObjectOfType<UI_Oven>();
		Assert.Equal("Fabricator", panel.ovenName.textComponent.text);
		Assert.Equal(GameManager.GameState.cutscene, GameManager.I().currentState);
		GameObject row = panel.craftableItems_lbh.uiList.items[0];
		Assert.Equal("1", row.transform.Find("btn/quant/txt").GetComponent<TMPro.TMP_Text>().text);

		row.GetComponent<ListBehaviourHandler_Element>().Click();
		Assert.Equal(1, inv.NumberOfThisItem(plamp));
		Assert.Equal(1, inv.NumberOfThisItem(seed));
		Assert.True(Host.RunUntil(() => inv.NumberOfThisItem(seed) == 4, 300));
		Assert.True(Time.time >= 1f);

		// A second recipe begun as the last seed is handed out (fertilized seeds, four) leaves the
		// first craft at its three.
		InventoryManager.PlayerInventoryGetItem(Item<RecipeItem>("item-recipe-fertilizedseeds"), false);
		inv.Add(Item<CollectableItem>("item-fertilizer"), 1);
		panel.craftableItems_lbh.uiList.items[1].GetComponent<ListBehaviourHandler_Element>().Click();
		Assert.True(Host.RunUntil(() => inv.NumberOfThisItem(seed) >= 8, 300));
		Host.RunFrames(60);
		Assert.Equal(8, inv.NumberOfThisItem(seed));
	}

	[Fact]
	public void J24_LockedRecipeAndMissingIngredientsAreRefusedUntilTheRecipeIsLearned()
	{
		NewGame();
		StaticCraftingMachine machine = Fabricator();
		var plamp = Item<HarvestedItem>("item-plamp");
		var seed = Item<SeedItem>("item-plampseed");
		var fertilizer = Item<CollectableItem>("item-fertilizer");
		InventoryContainer inv = InventoryManager.PlayerInv();
		inv.Add(plamp, 1);
		inv.Add(seed, 1);
		inv.Add(fertilizer, 1);
		machine.Open(null);
		UI_Oven panel = Object.FindObjectOfType<UI_Oven>();
		GameObject[] rows = panel.craftableItems_lbh.uiList.items;

		// Row 0 is the day-one recipe (two plamps); the locked one sorts after it.
		rows[0].GetComponent<ListBehaviourHandler_Element>().Click();
		Assert.Equal("You don't have the ingredients!", UI_ErrorTip.instance.textContainer.textComponent.text);
		Host.RunFrames(20);
		rows[1].GetComponent<ListBehaviourHandler_Element>().Click();
		Assert.Equal(UI_Oven.recDontKnow.ToStrings()[0], UI_ErrorTip.instance.textContainer.textComponent.text);
		Assert.Equal(1, inv.NumberOfThisItem(plamp));
		Assert.Equal(1, inv.NumberOfThisItem(fertilizer));

		// Picking up the recipe pops it over the head and teaches it (RecipeItem goes nowhere but
		// into the known recipes).
		var learned = Item<RecipeItem>("item-recipe-fertilizedseeds");
		Assert.Same(ItemLibrary.Get().fabricuterRecipes[1], learned.recipe);
		InventoryManager.PlayerInventoryGetItem(learned, false);
		Assert.True(learned.recipe.IsUnlocked());
		Host.RunFrames(20);
		Assert.NotNull(Object.FindObjectOfType<SpinAThing>()); // the recipe spinning over the head
		rows[1].GetComponent<ListBehaviourHandler_Element>().Click();
		Assert.Equal(0, inv.NumberOfThisItem(fertilizer));
		Assert.True(Host.RunUntil(() => inv.NumberOfThisItem(seed) == 5, 300));
	}

	/// <summary>A fertile tile on the farm, tilled (and planted when seed is given).</summary>
	static TileData FarmTile(float x, float z, SeedItem seed = null)
	{
		TileData tile = TileManager.I().FindOrCreateTile(SceneTag.playerFarm, new Vector3(x, 0, z));
		tile.FarmData().Till(null);
		if (seed != null)
		{
			Assert.True(tile.FarmData().PlantSeed_Simple(seed));
		}
		return tile;
	}


	/// <summary>A list of a panel (no first-row selection) whose rows are built by row.</summary>
	static ListBehaviourHandler List(GameObject parent, string name, System.Action<GameObject> row)
	{
		ListBehaviourHandler lbh = World.Child<ListBehaviourHandler>(parent, name);
		lbh.selectFirstItem = false;
		lbh.uiList = lbh.gameObject.AddComponent<UI_List>();
		GameObject source = World.Child<ListBehaviourHandler_Element>(lbh.gameObject, "row").gameObject;
		row(source);
		lbh.uiList.sourceItem = source;
		return lbh;
	}

	/// <summary>A coop's bonus stats (UI_OobcoopStats): the bonus and housing headers, a checked row per job.</summary>
	static UI_OobcoopStats CoopStats(GameObject parent)
	{
		UI_OobcoopStats stats = World.Child<UI_OobcoopStats>(parent, "stats");
		stats.bonus = Label(stats.gameObject, "bonus").transform;
		stats.numOoblets = Label(stats.gameObject, "numOoblets").transform;
		Transform Stat(string n)
		{
			Transform stat = World.Child<RectTransform>(stats.gameObject, n);
			World.Child<RectTransform>(stat.gameObject, "check");
			return stat;
		}
		stats.clear = Stat("clear");
		stats.water = Stat("water");
		stats.harvest = Stat("harvest");
		stats.plant = Stat("plant");
		stats.heat = Stat("heat");
		return stats;
	}

	/// <summary>
	/// The coop's interior scene as GoIntoOobCoop enters it: its system and the director that plays
	/// the entrance, after which the system opens the coop panel.
	/// </summary>
	static void CoopInterior(TileObject_Furniture coop)
	{
		GameManager.I().currentCoop = coop;
		OobCoopInteriorSystem interior = new GameObject("oobCoopInterior").AddComponent<OobCoopInteriorSystem>();
		interior.director = World.Child<RuntimeDirectorAssistant>(interior.gameObject, "director");
		interior.director.directors = new[] { interior.director.gameObject.AddComponent<UnityEngine.Playables.PlayableDirector>() };
		Assert.True(Host.RunUntil(() => UI_OobCoopUI.instance != null, 120));
	}

	/// <summary>
	/// What the coop's interior (OobCoopInteriorSystem, the creature's model) and its panels hand
	/// the player: the coop panel (creature slots, seed slots, comments, upgrades, bonus stats), its
	/// upgrade popup (the blueprint's cost rows, the two coops' stats) and the creature picker
	/// (followers and home buddies).
	/// </summary>
	static void CoopPanels()
	{
		World.RegisterShrumbo();
		World.RegisterPanel<UI_OobCoopUI>(delegate(GameObject root, UI_OobCoopUI panel)
		{
			panel.oobletList = List(root, "ooblets", delegate(GameObject row)
			{
				GameObject btn = World.Child<UnityEngine.UI.Button>(row, "btn").gameObject;
				btn.AddComponent<ToolTippableUI>();
				GameObject content = World.Child<RectTransform>(btn, "content").gameObject;
				World.Child<TMPro.TextMeshProUGUI>(content, "oobletName");
				World.Child<RectTransform>(content, "oobletHook");
				World.Child<RectTransform>(content, "comment_anchor");
			});
			panel.commentList = List(root, "comments", row => Label(row, "comment"));
			panel.upgradeList = List(root, "upgrades", delegate(GameObject row)
			{
				GameObject rt = World.Child<UnityEngine.UI.Image>(row, "rt").gameObject;
				World.Child<UnityEngine.UI.Image>(rt, "sprite");
				World.Child<RectTransform>(rt, "border");
				World.Child<TMPro.TextMeshProUGUI>(rt, "lvl");
				World.Child<RectTransform>(row, "arrow");
			});
			panel.seedsList = List(root, "seeds", delegate(GameObject row)
			{
				GameObject content = World.Child<RectTransform>(World.Child<UnityEngine.UI.Button>(row, "btn").gameObject, "content").gameObject;
				World.Child<UnityEngine.UI.Image>(content, "seedSprite");
				World.Child<TMPro.TextMeshProUGUI>(content, "seedName");
				World.Child<TMPro.TextMeshProUGUI>(World.Child<RectTransform>(content, "amtbg").gameObject, "amt");
			});
			panel.seedsLst_rt = World.Child<RectTransform>(World.Child<RectTransform>(root, "seedsSection").gameObject, "seedsList").gameObject;
			panel.stats = CoopStats(root);
		});
		World.RegisterPanel<UI_OobCoopUpgrade>(delegate(GameObject root, UI_OobCoopUpgrade panel)
		{
			panel.header = Label(root, "header");
			panel.cost = List(root, "cost", delegate(GameObject row)
			{
				World.Child<UI_LinearMeter>(row, "meter").meterImg = World.Child<UnityEngine.UI.Image>(row, "fill");
				World.Child<UnityEngine.UI.Image>(row, "icon");
				World.Child<TMPro.TextMeshProUGUI>(World.Child<RectTransform>(row, "amt_bg").gameObject, "amt");
			});
			panel.oobcoop1 = World.Child<RectTransform>(root, "oobcoop1");
			panel.oobcoop2 = World.Child<RectTransform>(root, "oobcoop2");
			CoopStats(panel.oobcoop1.gameObject);
			CoopStats(panel.oobcoop2.gameObject);
		});
		World.RegisterPanel<UI_GenericOobletList>(delegate(GameObject root, UI_GenericOobletList picker)
		{
			picker.noFollowbabies = World.Child<RectTransform>(root, "noFollowbabies").gameObject;
			picker.cancelButton = World.Child<RectTransform>(root, "cancel").gameObject;
			picker.instructions = World.Child<TMPro.TextMeshProUGUI>(root, "instructions").gameObject;
			picker.oobletList = World.Child<UI_GenericOobletListModule>(root, "ooblets");
			World.Child<MyContentSizeFitter>(picker.oobletList.gameObject, "fitter");
			OobletListRenderer Section(string n)
			{
				OobletListRenderer section = World.Child<OobletListRenderer>(picker.oobletList.gameObject, n);
				section.panelIBelongTo = picker;
				section.list = List(section.gameObject, "list", row => { });
				GameObject row = section.prefab = new GameObject("ooblet", typeof(RectTransform), typeof(ListBehaviourHandler_Element));
				row.transform.SetParent(section.transform, false);
				row.SetActive(false);
				GameObject btn = World.Child<UnityEngine.UI.Button>(row, "btn").gameObject;
				World.Child<TMPro.TextMeshProUGUI>(World.Child<RectTransform>(World.Child<RectTransform>(btn, "oobletName").gameObject, "GameObject").gameObject, "name");
				World.Child<TMPro.TextMeshProUGUI>(World.Child<RectTransform>(World.Child<RectTransform>(btn, "oobletLevel").gameObject, "GameObject").gameObject, "n");
				World.Child<TMPro.TextMeshProUGUI>(World.Child<RectTransform>(btn, "status").gameObject, "n");
				World.Child<UI_LinearMeter>(btn, "xp").meterImg = World.Child<UnityEngine.UI.Image>(btn, "xpFill");
				World.Child<RectTransform>(btn, "mobletHook");
				return section;
			}
			picker.oobletList.followBabyList2 = Section("followBabies");
			picker.oobletList.homebuddyList2 = Section("homeBuddies");
		});
	}

	[Fact]
	public void J21_CoopPanelAssignsACreatureThatWatersPlantsAndHarvestsItsTiles()
	{
		NewGame();
		CoopPanels();
		var seed = Item<SeedItem>("item-plampseed");
		var plamp = Item<HarvestedItem>("item-plamp");
		TileData dry = FarmTile(11, 10, seed);
		TileData tilled = FarmTile(12, 10);
		TileData grown = FarmTile(13, 10, seed);
		grown.FarmData().cropGrowthProgress = grown.FarmData().crop.GetGrowTime();
		TileManager.I().FindOrCreateTile(SceneTag.playerFarm, new Vector3(10, 0, 10));
		// The first coop (level one), whose work area is the three tiles east of it.
		PlaceableItem coopItem = Item<PlaceableItem>("item-oobcoop1");
		Assert.True(TileManager.I().PlaceItem_New(coopItem, new Vector3(10, 0, 10), 0, SceneTag.playerFarm));
		TileObject_Furniture coop = TileManager.I().FindTile(SceneTag.playerFarm, new Vector3(10, 0, 10)).FurnitureData();
		Assert.Same(coopItem, coop.item);
		coop.oobcoop_assignedSeeds = new[] { new ItemLibrary.ItemAndAmount(seed, 2) };
		OobletStats worker = OobletManager.I().MakePlayerOoblet(OobletLibrary.Get().GetOobletType(OobletSpecies.shrumbo).defaultStats[0], true).stats;

		// Inside the coop (GoIntoOobCoop's scene): its interior system opens the coop panel.
		CoopInterior(coop);
		Assert.Single(UI_OobCoopUI.instance.oobletList.uiList.items);
		Click(UI_OobCoopUI.instance.oobletList, 0);
		UI_GenericOobletList picker = UI_GenericOobletList.instance;
		OobletListRenderer section = worker.status == OobletStats.Status.following ? picker.oobletList.followBabyList2 : picker.oobletList.homebuddyList2;
		Assert.Equal(worker.NickName, section.list.uiList.items[0].transform.Find("btn/oobletName/GameObject/name").GetComponent<TMPro.TMP_Text>().text);
		Click(section.list, 0);
		Assert.Same(worker, Assert.Single(coop.oobcoop_assignedOoblets));
		Assert.Equal(OobletStats.Status.oobcoop_new, worker.status);
		Assert.NotNull(worker.oobletInWorld);
		Assert.True(picker.closing);

		// The player leaves for town: the coop's interior unloads with the creature's model there, and
		// the creature works the farm unseen, so the harvest waits in the farm's log.
		Object.DestroyImmediate(worker.oobletInWorld);
		Object.DestroyImmediate(Object.FindObjectOfType<OobCoopInteriorSystem>().gameObject);
		GameManager.I().currentScene = SceneTag.badgetownRevised;
		GameManager.I().FastTickForward(300);

		Assert.Same(coop, worker.MyCoop());
		Assert.True(dry.FarmData().wetness >= 60);
		Assert.True(tilled.FarmData().cropPlanted);
		// The harvested tile is planted again with the coop's second seed.
		Assert.Equal(0, coop.oobcoop_assignedSeeds[0].amount);
		Assert.True(grown.FarmData().cropPlanted);
		Assert.False(grown.FarmData().CropIsGrown());
		RegionData.BackgroundPickupGroup dropped = Assert.Single(RegionLog.Get(SceneTag.playerFarm).backgroundPickups);
		Assert.Same(plamp, dropped.itm);
		Assert.Equal(2, dropped.quantity);
	}

	[Fact]
	public void J21_TheCoopPanelsUpgradeButtonSpendsTheBlueprintsCostAndRaisesTheCoopALevel()
	{
		NewGame();
		CoopPanels();
		World.RegisterErrorTip();
		TileManager.I().FindOrCreateTile(SceneTag.playerFarm, new Vector3(10, 0, 10));
		Assert.True(TileManager.I().PlaceItem_New(ItemLibrary.Get().oobcoops[0] as PlaceableItem, new Vector3(10, 0, 10), 0, SceneTag.playerFarm));
		TileObject_Furniture coop = TileManager.I().FindTile(SceneTag.playerFarm, new Vector3(10, 0, 10)).FurnitureData();
		CoopInterior(coop);
		Host.RunFrames(30);

		// Refused until the level-two blueprint is found.
		World.Press(RewiredConsts.Action.MenuAction);
		Assert.Null(UI_OobCoopUpgrade.instance);
		Assert.Equal("You haven't discovered this blueprint yet!", UI_ErrorTip.instance.textContainer.textComponent.text);

		// The blueprint found, its cost in the pockets: the upgrade popup takes it and the coop is level two.
		ItemLibrary.Get().oobCoops_recipes[1].Unlock();
		CraftingRecipe.ProcessorRecipeItem cost = ItemLibrary.Get().oobCoops_recipes[1].inItems[0];
		InventoryManager.PlayerInv().Add(cost.itm, cost.amt);
		Host.RunFrames(30);
		World.Press(RewiredConsts.Action.MenuAction);
		Assert.Single(UI_OobCoopUpgrade.instance.cost.uiList.items);
		UI_OobCoopUpgrade.instance.Confirm();
		Assert.Same(ItemLibrary.Get().oobcoops[1], coop.item);
		Assert.Equal(2, coop.item.oobcoopLevel);
		Assert.Equal(0, InventoryManager.PlayerInv().NumberOfThisItem(cost.itm));
		// The level-two coop houses two creatures.
		Assert.Equal(2, UI_OobCoopUI.instance.oobletList.uiList.items.Length);
	}

	[Fact]
	public void J21_ProcessorPanelTakesAnIngredientWhichACreatureTurnsIntoOutput()
	{
		NewGame();
		CoopPanels();
		World.RegisterItemPicker();
		World.RegisterPanel<UI_Processor>(delegate(GameObject root, UI_Processor panel)
		{
			panel.header = Label(root, "header");
			panel.warning = Label(root, "warning");
			panel.input = World.Child<TMPro.TextMeshProUGUI>(root, "input");
			panel.output = World.Child<TMPro.TextMeshProUGUI>(root, "output");
			panel.inputSprite = World.Child<UnityEngine.UI.Image>(root, "inputSprite");
			panel.outputSprite = World.Child<UnityEngine.UI.Image>(root, "outputSprite");
			panel.inputAmt = World.Child<TMPro.TextMeshProUGUI>(World.Child<RectTransform>(root, "inputAmt").gameObject, "amt");
			panel.outputAmt = World.Child<TMPro.TextMeshProUGUI>(World.Child<RectTransform>(root, "outputAmt").gameObject, "amt");
			panel.meter = World.Child<UI_LinearMeter>(root, "meter");
			panel.meter.meterImg = World.Child<UnityEngine.UI.Image>(root, "fill");
			panel.oobletBtnGrp = World.Child<RectTransform>(root, "oobletBtn").gameObject;
			World.Child<ToolTippableUI>(panel.oobletBtnGrp, "tooltip");
			panel.oobletName = World.Child<TMPro.TextMeshProUGUI>(Label(root, "oobletName").gameObject, "name");
			panel.oobletHook = World.Child<Transform>(root, "oobletHook");
			panel.recipeList = World.Child<ListBehaviourHandler>(root, "recipes");
			panel.recipeList.selectFirstItem = false;
			panel.recipeList.uiList = panel.recipeList.gameObject.AddComponent<UI_List>();
			GameObject recipeRow = World.Child<RectTransform>(panel.recipeList.gameObject, "recipe").gameObject;
			World.Child<UnityEngine.UI.Image>(recipeRow, "sprite");
			panel.recipeList.uiList.sourceItem = recipeRow;
		});
		var plamp = Item<HarvestedItem>("item-plamp");
		var seed = Item<SeedItem>("item-plampseed");
		// The crunchster's one recipe (a plamp into a seed) learned: the picker greys out ingredients of recipes not yet learned.
		ItemLibrary.Get().crunchsterRecipes[0].Unlock();
		InventoryContainer inv = InventoryManager.PlayerInv();
		inv.Add(plamp, 2);
		inv.Add(seed, 1);
		OobletStats worker = OobletManager.I().MakePlayerOoblet(OobletLibrary.Get().GetOobletType(OobletSpecies.shrumbo).defaultStats[0], true).stats;
		TileManager.I().FindOrCreateTile(SceneTag.playerFarm, new Vector3(20, 0, 10));
		TileManager.I().FindOrCreateTile(SceneTag.playerFarm, new Vector3(21, 0, 10));
		PlaceableItem crunchster = Item<PlaceableItem>("item-crunchster");
		Assert.True(TileManager.I().PlaceItem_New(crunchster, new Vector3(20, 0, 10), 0, SceneTag.playerFarm));
		TileObject_Furniture processor = TileManager.I().FindTile(SceneTag.playerFarm, new Vector3(20, 0, 10)).FurnitureData();

		var open = new PlayerInteraction(processor.interactor.GetComponent<Interactable>(), InventoryManager.I().SelectedHotbarItem(), 0);
		processor.interactor.DetermineAction(open);
		open.TryToTriggerActionMethod();
		UI_Processor panel = UI_Processor.instance;
		Assert.Single(panel.recipeList.uiList.items);
		// The input slot opens the ingredient picker; its plamp row, then two of them, committed.
		panel.ClickInput();
		UI_FilteredInventoryList ingredients = UI_FilteredInventoryList.instance;
		Assert.Equal(1, ingredients.renderedItems.uiList.currentSize);
		ingredients.renderedItems.Submit(ingredients.renderedItems.uiList.items[0]);
		Assert.Equal(UI_FilteredInventoryList.State.chooseQuantity, ingredients.state);
		// The plus button, once selected, held with confirm for a frame: one more.
		InputController.I().SelectThis(ingredients.plusButton.gameObject);
		Host.Frame();
		World.Press(RewiredConsts.Action.Select);
		Assert.Equal("2 / 2", ingredients.quantityText.text);
		ingredients.Commit(); // the commit button
		Assert.Equal(0, inv.NumberOfThisItem(plamp));
		Assert.Equal("2", panel.inputAmt.text);
		Assert.True(panel.warning.gameObject.activeSelf);

		GameManager.I().FastTickForward(60);
		Assert.True(processor.OutputEmpty());
		Assert.Equal(2, processor.processor_inputItems.amount);

		// The operator button lists the player's creatures; choosing one puts it to work here.
		panel.SubmitOoblet();
		UI_GenericOobletListModule picker = UI_GenericOobletList.instance.oobletList;
		Click((worker.status == OobletStats.Status.following ? picker.followBabyList2 : picker.homebuddyList2).list, 0);
		Assert.Same(worker, Assert.Single(processor.oobcoop_assignedOoblets));
		Assert.Equal(OobletStats.Status.workingAtProcessor, worker.status);
		GameManager.I().FastTickForward(200);
		Assert.True(processor.InputEmpty());
		Assert.Equal(2, processor.processor_outputItems.amount);
		panel.ClickOutput();
		Assert.Equal(3, inv.NumberOfThisItem(seed));
		Assert.True(processor.OutputEmpty());
	}

	[Fact]
	public void J23_ForageablePickedUpIsLoggedUntilTheRegionRegrowsIt()
	{
		NewGame();
		World.RegisterShrumbo(); // the creature of the wilds' herd
		var plamp = Item<HarvestedItem>("item-plamp");
		InventoryContainer inv = InventoryManager.PlayerInv();
		inv.Add(plamp, 1);
		SceneTag wilds = SceneTag.badgetownWilds;
		SceneInfo si = SceneInfo.Get(wilds);
		// The new game grows wild things (the finale's time loop is what switches this off): its
		// first day grew the wilds' forage hook, whose preset gives plamps.
		Assert.True(SystemToggle.Get().wildGrowth);
		RegionLog log = RegionLog.Get(wilds);
		RegionLog.StaticPickupData grownThere = Assert.Single(log.staticPickups);
		Assert.Same(plamp, grownThere.item);
		Assert.Null(grownThere.loadedInWorld);

		GameManager.I().currentScene = wilds;
		log.SceneLoaded(si);
		StaticPickup pickup = grownThere.loadedInWorld;
		Assert.Equal(new Vector3(5, 0, 5), pickup.transform.position);
		var take = new PlayerInteraction(pickup.GetComponent<Interactable>(), InventoryManager.I().SelectedHotbarItem(), 0);
		take.DetermineAction();
		take.TryToTriggerActionMethod();
		Assert.Equal(1 + plamp.WildQuantity(), inv.NumberOfThisItem(plamp));
		Assert.Empty(log.staticPickups);
		Host.RunFrames(1);
		Assert.True(pickup == null);

		log.SceneLoaded(si);
		Assert.Null(Object.FindObjectOfType<StaticPickup>());
		// The day's growth checks (every 240 ticks) regrow it in time, straight into the loaded scene.
		for (int check = 0; check < 100 && log.staticPickups.Count == 0; check++)
		{
			GameManager.I().FastTickForward(240);
		}
		Assert.NotNull(Assert.Single(log.staticPickups).loadedInWorld);
	}

	[Fact]
	public void J23_ShakingAFruitTreeDropsItsFruitWhichRegrowsAfterItsFruitTime()
	{
		NewGame();
		World.MakePlayer();
		var plamp = Item<HarvestedItem>("item-plamp");
		InventoryContainer inv = InventoryManager.PlayerInv();
		inv.Add(plamp, 1);
		SceneTag farm = SceneTag.playerFarm;
		SceneInfo si = SceneInfo.Get(farm);
		// The farm's plamp tree fruited on the new game's first day.
		RegionLog log = RegionLog.Get(farm);
		Assert.Equal(2, log.fruitTrees[0].fruits);

		// The farm's tree (scene object): two fruits in its foliage, the player standing under them.
		GameObject treeObject = new GameObject("fruitTree");
		treeObject.SetActive(false);
		FruitTree tree = treeObject.AddComponent<FruitTree>();
		tree.id = 0;
		Interactable target = treeObject.AddComponent<Interactable>();
		target.interactor = tree;
		GameObject foliage = World.Child<Transform>(treeObject, "foliage").gameObject;
		World.Child<Transform>(foliage, "fruit0").localPosition = new Vector3(0, 2, 0);
		World.Child<Transform>(foliage, "fruit1").localPosition = new Vector3(0, 2, 0);
		treeObject.SetActive(true);
		Player.instance.transform.position = new Vector3(0, 2, 0);
		GameManager.I().currentScene = farm;
		log.SceneLoaded(si);

		var shake = new PlayerInteraction(target, InventoryManager.I().SelectedHotbarItem(), 0);
		tree.DetermineAction(shake);
		for (int tap = 0; tap < 4; tap++)
		{
			shake.TryToTriggerActionMethod();
			Host.RunFrames(21);
		}
		Assert.Equal(0, log.fruitTrees[0].fruits);
		Assert.True(Host.RunUntil(() => inv.NumberOfThisItem(plamp) == 3, 300));
		var again = new PlayerInteraction(target, InventoryManager.I().SelectedHotbarItem(), 0);
		tree.DetermineAction(again);
		Assert.Equal("null", again.GetActionString(false));

		// A plamp tree fruits again two days (its fruitTime, 2880 ticks) after it last grew: the
		// day's growth checks find it bare on the next day and fruited on the one after.
		GameManager.I().FastTickForward(1440);
		Assert.Equal(0, log.fruitTrees[0].fruits);
		GameManager.I().FastTickForward(1440);
		Assert.Equal(2, log.fruitTrees[0].fruits);
	}

	[Fact]
	public void J23_MysteryCansRegrowInTownAndCollectingOneGivesTrash()
	{
		NewGame();
		// The town's can group (WorldLibrary.badgetownMysteryCans): two cans over a splodge.
		AssetRegistry.RegisterPrefab("Assets/Prefabs/MysteryCans_town.prefab", delegate(GameObject root)
		{
			Transform cans = World.Child<Transform>(root, "cans");
			World.Child<RegionData.MysteryCanInWorld>(cans.gameObject, "can (0)");
			World.Child<RegionData.MysteryCanInWorld>(cans.gameObject, "can (1)");
			World.Child<ParticleSystem>(root, "flies");
			World.Child<Transform>(root, "splodge");
		});
		var trash = Item<CollectableItem>("0aeb9d3a37f04964198633c3cea10d3c");
		InventoryContainer inv = InventoryManager.PlayerInv();
		inv.Add(trash, 1);
		SceneTag town = SceneTag.newBadgetown_whitebox;
		RegionLog log = RegionLog.Get(town, true);
		log.MysteryCanGroups_GrowTime_DayEnd(town);
		Assert.Equal(2, Assert.Single(log.mysteryCanGroups).NumPresent());

		GameManager.I().currentScene = town;
		log.SceneLoad_MysteryCans(town);
		var cansInTown = Object.FindObjectsOfType<RegionData.MysteryCanInWorld>();
		Assert.Equal(2, cansInTown.Length);
		var early = new PlayerInteraction(cansInTown[0].GetComponent<Interactable>(), InventoryManager.I().SelectedHotbarItem(), 0);
		cansInTown[0].DetermineAction(early);
		Assert.Equal("null", early.GetActionString(false));
		Assert.False(cansInTown[0].CanBeInteractedWith());
		// Rubbish collecting opens with the intro's "go explore" step (EventChain_Cola_D).
		SystemToggle.Get().collectGarbage = true;
		foreach (var can in cansInTown)
		{
			var take = new PlayerInteraction(can.GetComponent<Interactable>(), InventoryManager.I().SelectedHotbarItem(), 0);
			can.DetermineAction(take);
			take.TryToTriggerActionMethod();
		}
		Assert.Equal(3, inv.NumberOfThisItem(trash));
		Assert.NotNull(GameObject.Find("TrashItem").GetComponent<SpinAThing>()); // the new-item pop over the head
		Assert.Equal(0, log.mysteryCanGroups[0].NumPresent());
		Assert.False(cansInTown[0].gameObject.activeSelf);
		log.MysteryCanGroups_GrowTime_DayEnd(town);
		Assert.Equal(2, log.mysteryCanGroups[0].NumPresent());
	}

	[Fact]
	public void J20_FertilizerGrowsAndAntifreezeProtectsTheCrop()
	{
		NewGame();
		// The player as a scene load makes it (DataLibrary.playerPrefab2), with the prop joint its hand holds things by.
		World.MakePlayer();
		World.Child<PropJoint>(Player.instance.gameObject, "propJoint").rightHand = Player.instance.rightHand;
		AssetRegistry.RegisterPrefab("Assets/Prefabs/FertDrop.prefab", delegate(GameObject go)
		{
			go.AddComponent<Animation>();
			World.Child<MeshFilter>(go, "mesh");
		});
		var seed = Item<SeedItem>("item-plampseed");
		var fertilizer = Item<CollectableItem>("item-fertilizer");
		var antifreeze = Item<CollectableItem>("item-antifreeze");
		InventoryContainer inv = InventoryManager.PlayerInv();
		inv.Add(fertilizer, 2);
		inv.Add(antifreeze, 2);
		GameObject tileObject = new GameObject("tile");
		Interactable target = tileObject.AddComponent<Interactable>();
		TileData bare = FarmTile(4, 5);
		var refused = new PlayerInteraction(target, inv.itms[2], 0);
		bare.DetermineAction(refused);
		Assert.Equal("null", refused.GetActionString(false));
		TileData tile = FarmTile(5, 5, seed);
		TileObject_Farm farm = tile.FarmData();

		var fertilize = new PlayerInteraction(target, inv.itms[2], 0);
		tile.DetermineAction(fertilize);
		fertilize.TryToTriggerActionMethod();
		Assert.True(farm.CropIsGrown());
		Assert.Equal(1, inv.NumberOfThisItem(fertilizer));
		Host.RunFrames(60);

		TileData cold = FarmTile(6, 5, seed);
		farm = cold.FarmData();
		var melt = new PlayerInteraction(target, inv.itms[3], 0);
		cold.DetermineAction(melt);
		melt.TryToTriggerActionMethod();
		Assert.True(farm.antiFreeze);
		Assert.True(farm.IsWet());
		Assert.Equal(1, inv.NumberOfThisItem(antifreeze));
		GameManager.I().todayTag = GameManager.DayTag.snowy;
		Assert.False(farm.ShouldBeFrozen());
	}
}
