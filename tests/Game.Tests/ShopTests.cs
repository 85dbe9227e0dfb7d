using System;
using System.Reflection;
using OobSave;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J25–J29: NPC shops, home computer, player-run shop, furniture and decor, clothing and hair.</summary>
[Collection("engine")]
public class ShopTests
{
	/// <summary>
	/// A new game (World.NewGame) standing in the given scene, with the UI's event system, the audio
	/// sources and the icon shooter a purchase's feedback uses.
	/// </summary>
	static void NewGame(SceneTag scene = SceneTag.playerFarm)
	{
		World.NewGame();
		GameManager.I().currentScene = scene;
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
		World.RegisterAudioSources();
		World.RegisterIconShooter();
	}

	static T Item<T>(string uuid) where T : CollectableItem
	{
		return (T)FullItemLibrary.Get().GetItemByUUID(uuid);
	}

	/// <summary>
	/// Registers panel T's prefab with its inner objects wired as a prefab would have them: every
	/// empty object or component field gets a child carrying it (four levels deep), a button's juice
	/// on its Button with a backing image, a scrolling text on its text; arrays stay as the
	/// serializer gives them (empty).
	/// </summary>
	static void Panel<T>(Action<GameObject, T> build = null) where T : UI_Panel
	{
		World.RegisterPanel<T>(delegate(GameObject root, T panel)
		{
			panel.tweenTemplates = AssetRegistry.Load<UIPanelTween>("Assets/UI/Tweens/PanelOpen.asset");
			Wire(panel, 4);
			build?.Invoke(root, panel);
		});
	}

	static void Wire(Component c, int depth)
	{
		if (depth <= 0)
		{
			return;
		}
		for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if ((!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.GetCustomAttribute<NonSerializedAttribute>() != null || f.GetValue(c) as object != null)
				{
					continue;
				}
				Type ft = f.FieldType;
				if (typeof(UI_Panel).IsAssignableFrom(ft))
				{
					continue;
				}
				GameObject child = new GameObject(f.Name, typeof(RectTransform));
				child.transform.SetParent(c.transform, false);
				if (ft == typeof(GameObject))
				{
					f.SetValue(c, child);
					continue;
				}
				if (!typeof(Component).IsAssignableFrom(ft))
				{
					UnityEngine.Object.DestroyImmediate(child);
					continue;
				}
				Type make = ft == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : ft == typeof(Graphic) ? typeof(Image) : ft;
				if (make.IsAbstract || make.IsInterface)
				{
					UnityEngine.Object.DestroyImmediate(child);
					continue;
				}
				// A button's juice sits on its Button (its backing an image), a scrolling text on its text.
				if (make == typeof(AltButtonJuice2))
				{
					child.AddComponent<Button>();
				}
				if (make == typeof(NewScrollingText))
				{
					child.AddComponent<TextMeshProUGUI>();
				}
				Component made = child.GetComponent(make) ?? child.AddComponent(make);
				f.SetValue(c, made);
				if (made is AltButtonJuice2 juice)
				{
					juice.backing = World.Child<Image>(child, "backing").transform;
				}
				Wire(made, depth - 1);
			}
		}
	}

	/// <summary>The scene's purchase hooks group as the shop scene lays them out ("x_hkN" children).</summary>
	static GameObject Hooks(string group, params PurchaseDisplayType[] types)
	{
		GameObject grp = new GameObject(group);
		for (int i = 0; i < types.Length; i++)
		{
			GameObject h = new GameObject("hook_hk" + i);
			h.transform.SetParent(grp.transform, false);
			PurchaseHook hook = h.AddComponent<PurchaseHook>();
			hook.hookData = new ShopInventory.PurchaseHookDat { displayType = types[i] };
		}
		return grp;
	}

	/// <summary>The player at the shop's counter, and the purchase panel with the tips and alerts a purchase shows.</summary>
	static void ShopPanels()
	{
		World.MakePlayer();
		Panel<UI_Purchase_New2>(delegate(GameObject root, UI_Purchase_New2 panel)
		{
			panel.describer.tagContainer = null;
			Wire(World.Child<ContainedText>(panel.buyBtn.gameObject, "label"), 2);
			panel.multiPurchaseGrp.transform.SetParent(panel.fitter.transform, false);
		});
		World.RegisterErrorTip();
		World.RegisterItemAlert();
	}

	[Fact]
	public void J25_BuyAtTheCafeTakesThePriceAddsTheItemAndReducesStock()
	{
		NewGame(SceneTag.cafe);
		ShopPanels();
		Hooks("shopHks_cafe", PurchaseDisplayType.simple);
		var cup = Item<CollectableItem>("7eacc0f0000000000000000000000001");
		InventoryManager.I().money = 25;

		ShopManager.I().SceneLoaded(SceneTag.cafe);
		PurchaseableItem stand = UnityEngine.Object.FindObjectOfType<PurchaseableItem>();
		Assert.NotNull(stand);
		Assert.Equal(3, stand.sellItem.quantity);
		Host.RunFrames(1);

		World.Press(stand);
		UI_Purchase_New2.instance.Buy();
		Assert.Equal(15, InventoryManager.I().money);
		Assert.Equal(1, InventoryManager.PlayerInv().NumberOfThisItem(cup));
		Assert.Equal(2, ShopManager.I().cafeShop.availableItems[0].quantity);
	}

	[Fact]
	public void J25_BuyWithoutTheMoneyIsRefusedAndANewDayRestocks()
	{
		NewGame(SceneTag.cafe);
		ShopPanels();
		Hooks("shopHks_cafe", PurchaseDisplayType.simple);
		var cup = Item<CollectableItem>("7eacc0f0000000000000000000000001");
		InventoryManager.I().money = 9;
		ShopManager.I().SceneLoaded(SceneTag.cafe);
		World.Press(UnityEngine.Object.FindObjectOfType<PurchaseableItem>());

		UI_Purchase_New2.instance.Buy();
		Assert.Equal(9, InventoryManager.I().money);
		Assert.Equal(0, InventoryManager.PlayerInv().NumberOfThisItem(cup));
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<UI_ErrorTip>());

		// Buying the stand out: each purchase rebuilds the stand from its hook, the last leaves none.
		InventoryManager.I().money = 30;
		for (int n = 0; n < 3; n++)
		{
			Host.RunFrames(30);
			World.Press(UnityEngine.Object.FindObjectOfType<PurchaseableItem>());
			UI_Purchase_New2.instance.Buy();
		}
		Assert.Equal(3, InventoryManager.PlayerInv().NumberOfThisItem(cup));
		Assert.True(ShopManager.I().cafeShop.availableItems[0].IsEmpty());
		Host.RunFrames(1);
		Assert.Null(UnityEngine.Object.FindObjectOfType<PurchaseableItem>());

		ShopManager.I().NewDay();
		Assert.Equal(3, ShopManager.I().cafeShop.availableItems[0].quantity);
	}

	[Fact]
	public void J25_AHouseUpgradeIsRefusedBeforeTheShackIsFixedThenRecordsTheNewSize()
	{
		NewGame(SceneTag.furnitureShop);
		ShopPanels();
		Hooks("shopHks_manatwee", PurchaseDisplayType.simple);
		InventoryManager.I().money = 500;
		ShopManager.I().SceneLoaded(SceneTag.furnitureShop);
		Host.RunFrames(1);

		// Before the shack is fixed up the upgrade is refused and nothing is paid.
		World.Press(UnityEngine.Object.FindObjectOfType<PurchaseableItem>());
		UI_Purchase_New2.instance.Buy();
		Assert.Equal(500, InventoryManager.I().money);
		Assert.Equal(0, WorldItemManager.I().playerHouse.buildingSize);

		// The shack's fix-up town project (its own job) done.
		TownProjectState.Get(TownProjects.TownProjectTag.houseFixUp0).Status = TownProjects.TownProjectStatus.done;
		UI_Purchase_New2.instance.Buy();
		Assert.Equal(300, InventoryManager.I().money);
		Assert.Equal(1, WorldItemManager.I().playerHouse.buildingSize);
		Assert.Equal(1, ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.increasedHouseSize));
		Assert.Equal(0, InventoryManager.PlayerInv().NumberOfThisItem(Item<CollectableItem>("db1c97f61a11f2c4cb60acd7a5e23b87")));

		// Back on the farm the house stands at its new size.
		World.RegisterFader();
		World.RegisterLevel("playerFarm", null, (SceneTag.furnitureShop, new Vector3(3, 0, 4)));
		GameManager gm = GameManager.I();
		gm.sceneTransition = new SceneTransition(SceneTag.playerFarm, 0.4f, 0.4f, SceneTransition.TravelMode.walk);
		gm.BeginLoadScene();
		Assert.True(Host.RunUntil(() => gm.InNormalState() && gm.sceneTransition == null, 900));
		Transform house = GameObject.Find("playerHouseHook").transform;
		Assert.NotNull(house.Find("house_1(Clone)"));
		Assert.Null(house.Find("house_0(Clone)"));
	}

	[Fact]
	public void J25_AFarmUpgradeBoughtAtTheWishingWellGrowsTheFarm()
	{
		NewGame();
		World.RegisterWishiesStore();
		// The new land's nature-junk hooks: a weed where the bigger farm begins.
		AssetRegistry.RegisterPrefab("Assets/Prefabs/FarmNatureJunk_1.prefab", delegate(GameObject root)
		{
			Transform weed = new GameObject("weed_0").transform;
			weed.SetParent(root.transform, false);
			weed.position = new Vector3(30, 0, 30);
		});
		InventoryManager.PlayerInv().Add((CollectableItem)ItemLibrary.Get().zowie, 4, false);
		Assert.Null(TileStuff.TileManager.I().FindTile(SceneTag.playerFarm, new Vector3(31, 0, 31)));
		WishyWellInteractor well = new GameObject("wishyWell", typeof(Interactable)).AddComponent<WishyWellInteractor>();
		well.GetComponent<Interactable>().interactor = well;

		World.Press(well);
		Host.RunFrames(2);
		// The store's second wish, after the teacup, is the bigger farm.
		Assert.Equal("wish-biggerFarm", UI_SparkleSpend.instance.rewards[1].id);
		UI_SparkleSpend.instance.rewardlbh.uiList.items[1].GetComponent<ListBehaviourHandler_Element>().Click();
		UI_ConfirmationDialog.instance.Yes();
		Assert.Equal(1, WorldItemManager.I().farmSize);
		Assert.Equal(0, InventoryManager.I().sparklePoints.amt);
		Assert.NotNull(TileStuff.TileManager.I().FindTile(SceneTag.playerFarm, new Vector3(31, 0, 31)));
		Assert.True(TileStuff.TileManager.I().FindTile(SceneTag.playerFarm, new Vector3(30, 0, 30)).IsWeedy());
	}

	[Fact]
	public void J25_SellingToTheCafeMerchantPaysItsPricePerItem()
	{
		NewGame(SceneTag.cafe);
		Panel<UI_Seller>(delegate(GameObject root, UI_Seller seller)
		{
			seller.sellSection.gameObject.AddComponent<CanvasGroup>();
			seller.selectSection.gameObject.AddComponent<CanvasGroup>();
			World.Child<TextMeshProUGUI>(seller.sellSection.gameObject, "quantity_text");
			World.Child<TextMeshProUGUI>(seller.sellSection.gameObject, "eachAbbrev");
			GameObject row = seller.itemsLbh.uiList.sourceItem;
			World.Child<Image>(World.Child<Button>(row, "btn").gameObject, "img");
			World.Child<TextMeshProUGUI>(row, "priceText");
			World.Child<TextMeshProUGUI>(row, "quantity_text");
		});
		var cup = Item<CollectableItem>("7eacc0f0000000000000000000000001");
		InventoryManager.PlayerInv().Add(cup, 3);
		InventoryManager.I().money = 0;
		MerchantInteractor merchant = new GameObject("merchant", typeof(Interactable)).AddComponent<MerchantInteractor>();
		merchant.GetComponent<Interactable>().interactor = merchant;
		// The merchant in the cafe, as their schedule spawns them (the panel opens only then).
		World.RegisterNPC(merchant.merchant);
		World.SceneLighting();
		Host.Frame();
		WorldManager.I().InstanceNPC(merchant.merchant, new GameObject("merchantSpot").transform, false, false);

		// Pressing the merchant opens the seller on the scene's merchant stock.
		World.Press(merchant);
		Assert.True(Host.RunUntil(() => UI_Seller.instance != null, 300));
		UI_Seller seller = UI_Seller.instance;
		seller.CellChosen(0, seller.itemsLbh.uiList.items[0].transform);
		seller.IncreaseQuantity();
		Host.RunFrames(30);
		seller.SellItem();

		Assert.Equal(10, InventoryManager.I().money);
		Assert.Equal(1, InventoryManager.PlayerInv().NumberOfThisItem(cup));
	}

	/// <summary>
	/// The home computer, usable (the petition already seen), with the browser, its loading overlay
	/// and its home page with the shop buttons.
	/// </summary>
	static Oobnet_Interactor HomeComputer()
	{
		Panel<UI_OobnetModal>((root, browser) => browser.isModal = true);
		Panel<UI_OobnetOverlay>();
		Panel<UI_OobnetHome>(delegate(GameObject root, UI_OobnetHome home)
		{
			home.oobleLogo = new TMP_Text[] { World.Child<TextMeshProUGUI>(root, "logo"), World.Child<TextMeshProUGUI>(root, "logoBack") };
			home.petitionTab.transform.SetParent(World.Child<RectTransform>(root, "petitionTabs"), false);
			foreach (GameObject btn in new[] { home.furnBtn, home.clothingBtn, home.groceryBtn, home.petitionBtn, home.plennysBtn })
			{
				World.Child<TextMeshProUGUI>(btn, "label");
			}
		});
		QuestManager.I().oobnet_state = EventChain_Oobnet.EventState.waitForSignatures;
		Oobnet_Interactor computer = new GameObject("computer", typeof(Interactable)).AddComponent<Oobnet_Interactor>();
		computer.GetComponent<Interactable>().interactor = computer;
		OobnetSignal signal = computer.oobnetSignal = World.Child<OobnetSignal>(computer.gameObject, "signal");
		signal.signalParticles = new ParticleSystem[0];
		signal.backgroundParticle = signal.lineParticles = signal.flashParticles = World.Child<ParticleSystem>(signal.gameObject, "particles");
		Host.RunFrames(2);
		return computer;
	}

	/// <summary>A home computer shop page as its prefab lays it out: a row per item with its button and icon.</summary>
	static void ShopPage<T>() where T : UI_OobnetShop
	{
		Panel<T>(delegate(GameObject root, T page)
		{
			page.colors = new NumberLibrary.ColourPairing[] { new NumberLibrary.ColourPairing() };
			page.colors_bgs = new Sprite[1];
			GameObject row = page.list.uiList.sourceItem;
			World.Child<Button>(row, "btn");
			UI_OobnetShopItem entry = row.AddComponent<UI_OobnetShopItem>();
			Wire(entry, 2);
			entry.itemIcon = new[] { World.Child<Image>(row, "icon") };
		});
	}

	/// <summary>The items a shop page lists, once its rows are filled.</summary>
	static CollectableItem[] Listed(UI_OobnetShop page)
	{
		Host.RunFrames(15);
		return Array.ConvertAll(page.list.uiList.items, r => r.GetComponent<UI_OobnetShopItem>().entryItem);
	}

	[Fact]
	public void J26_HomeComputerGroceryPurchasePaysAndDeliversAndRefusesWithoutTheMoney()
	{
		NewGame(SceneTag.playerHouse);
		World.RegisterItemAlert();
		World.RegisterErrorTip();
		ShopPage<UI_OobnetGroceries>();
		ShopPage<UI_OobnetFurniture>();
		ShopPage<UI_OobnetClothes>();
		Panel<UI_Oobnet_Purchase>(delegate(GameObject root, UI_Oobnet_Purchase popup)
		{
			GameObject window = World.Child<RectTransform>(root, "window").gameObject;
			popup.purchasePanel = new UI_Oobnet_Purchase.PurchaseWindow
			{
				nameText = World.Child<TextMeshProUGUI>(window, "name"),
				supplierText = World.Child<TextMeshProUGUI>(window, "supplier"),
				priceText = World.Child<TextMeshProUGUI>(window, "price"),
				moneyText = World.Child<TextMeshProUGUI>(window, "money"),
				icon = World.Child<RenderUIMesh>(window, "icon"),
				youOwnAmount = World.Child<TextMeshProUGUI>(World.Child<RectTransform>(window, "owned").gameObject, "amount")
			};
		});
		var milk = Item<CollectableItem>("f62115799a4fedb44a02d86f61e1a900");
		InventoryManager.I().money = 12;
		Oobnet_Interactor computer = HomeComputer();

		// The computer's home page's grocery button opens the page; the player submits the milk's row.
		World.Press(computer);
		Assert.True(Host.RunUntil(() => UI_OobnetHome.instance != null && UI_OobnetModal.instance.currentPage == UI_OobnetHome.instance, 300));
		// The furniture and clothes buttons open their pages with the shops' furniture and clothes;
		// back returns home.
		UI_OobnetHome.instance.ClickedFurniture();
		Assert.True(Host.RunUntil(() => UI_OobnetFurniture.instance != null && UI_OobnetModal.instance.currentPage == UI_OobnetFurniture.instance, 300));
		Assert.Contains(Item<PlaceableItem>("5e1f0000000000000000000000000001"), Listed(UI_OobnetFurniture.instance));
		UI_OobnetModal.instance.TryBackOobnet();
		Assert.True(Host.RunUntil(() => UI_OobnetHome.instance != null && UI_OobnetModal.instance.currentPage == UI_OobnetHome.instance, 300));
		UI_OobnetHome.instance.ClickedClothes();
		Assert.True(Host.RunUntil(() => UI_OobnetClothes.instance != null && UI_OobnetModal.instance.currentPage == UI_OobnetClothes.instance, 300));
		Assert.NotEmpty(Listed(UI_OobnetClothes.instance));
		UI_OobnetModal.instance.TryBackOobnet();
		Assert.True(Host.RunUntil(() => UI_OobnetHome.instance != null && UI_OobnetModal.instance.currentPage == UI_OobnetHome.instance, 300));
		UI_OobnetHome.instance.ClickedGroceries();
		Assert.True(Host.RunUntil(() => UI_OobnetGroceries.instance != null && UI_OobnetModal.instance.currentPage == UI_OobnetGroceries.instance, 300));
		UI_OobnetGroceries page = UI_OobnetGroceries.instance;
		Host.RunFrames(15);
		GameObject row = System.Array.Find(page.list.uiList.items, r => r.GetComponent<UI_OobnetShopItem>().entryItem == milk);
		page.list.Submit(row);
		UI_Oobnet_Purchase.instance.Buy();
		Assert.Equal(2, InventoryManager.I().money);
		Assert.Equal(1, InventoryManager.PlayerInv().NumberOfThisItem(milk));
		Host.RunFrames(30);

		page.list.Submit(row);
		UI_Oobnet_Purchase.instance.Buy();
		Assert.Equal(2, InventoryManager.I().money);
		Assert.Equal(1, InventoryManager.PlayerInv().NumberOfThisItem(milk));
	}

	/// <summary>The player's action on a tile with the held hotbar cell, as TileInteractor hands it on.</summary>
	static void Act(TileStuff.TileData tile, CollectableItem held, int btn = 0)
	{
		var i = new PlayerInteraction(null, InventoryManager.PlayerInv().GetCellContainingItem(held), btn);
		tile.DetermineAction(i);
		i.TryToTriggerActionMethod();
	}

	[Fact]
	public void J28_FurnitureHeldOnATileIsPlacedOnItsFootprintAndRefusedOnAnOccupiedSpot()
	{
		NewGame(SceneTag.playerHouse);
		Panel<UI_ProgressMeters>();
		var stool = Item<PlaceableItem>("5700100000000000000000000000000a");
		var tm = TileStuff.TileManager.I();
		TileStuff.TileData tile = tm.FindOrCreateTile(SceneTag.playerHouse, new Vector3(1, 0, 1));
		InventoryManager.PlayerInv().Add(stool, 2);
		WorldItemManager.I().nextPlacedItemRotation = 0;

		Act(tile, stool);
		Assert.Equal(1, InventoryManager.PlayerInv().NumberOfThisItem(stool));
		Assert.Equal(TileStuff.TileStatus.furniture, tile.status);
		TileStuff.TileObject_Furniture placed = tm.FindFurnitureData(tile);
		Assert.Same(stool, placed.item);

		Act(tile, stool);
		Assert.Equal(1, InventoryManager.PlayerInv().NumberOfThisItem(stool));
		Assert.Single(tm.furniture);
	}

	/// <summary>
	/// The item describer a selected row opens: kept on screen, its pointer line with its tail, and
	/// the describer on its backing (bg and empty bg), the tag box filled in.
	/// </summary>
	static void Describer()
	{
		Panel<UI_FloatingItemDescriber>(delegate(GameObject root, UI_FloatingItemDescriber panel)
		{
			StayOnScreenElement sos = root.AddComponent<StayOnScreenElement>();
			sos.moveableRectTr = sos.sizeRectTr = panel.root;
			World.Child<RectTransform>(panel.line.gameObject, "tail");
			GameObject back = World.Child<Image>(root, "back").gameObject;
			panel.describer.transform.SetParent(back.transform, false);
			World.Child<Image>(back, "bg");
			World.Child<Image>(back, "bg_empty");
			panel.describer.tagContainer.container.gameObject.AddComponent<Image>();
		});
	}

	/// <summary>The furniture editor's row: its button with the amount and icon, and the check mark.</summary>
	static void FurnitureRow(ListBehaviourHandler list)
	{
		GameObject btn = World.Child<Button>(list.uiList.sourceItem, "btn").gameObject;
		btn.AddComponent<AltButtonJuice2>();
		World.Child<TextMeshProUGUI>(World.Child<Image>(btn, "amt_bg").gameObject, "amt");
		World.Child<Image>(btn, "icon");
		World.Child<RectTransform>(list.uiList.sourceItem, "check");
	}

	/// <summary>A panel's gamepad tab strip row: its button, highlight image and label.</summary>
	static void TabRow(UI_Tabs tabs)
	{
		tabs.tabType = UI_Tabs.TabType.justgamepad;
		GameObject tab = tabs.lbh.uiList.sourceItem;
		tab.AddComponent<Button>();
		World.Child<Image>(World.Child<RectTransform>(tab, "else").gameObject, "img");
		World.Child<TextMeshProUGUI>(tab, "label");
	}

	[Fact]
	public void J28_TheDecorateMenuPlacesFurnitureRefusesAnOccupiedSpotAndEditModePicksItUp()
	{
		NewGame(SceneTag.playerHouse);
		Panel<UI_ProgressMeters>();
		Describer();
		Panel<UI_DecorModeTooltips>();
		Panel<UI_GenericModal>();
		World.RegisterErrorTip();
		Panel<UI_NewFurnitureEditor>(delegate(GameObject root, UI_NewFurnitureEditor editor)
		{
			FurnitureRow(editor.furnitureList);
			TabRow(editor.tabs);
		});
		AssetRegistry.RegisterPrefab("Assets/Prefabs/DeleteHighlight.prefab", root => root.AddComponent<RectTransform>());
		// The house as decorating sees it: the camera rig, SceneData (the camera's target), the player
		// at (1,0,1) and the floor's tiles with their interactors, which bound the cursor.
		World.CameraRig().cameraSetting = CameraLibrary.Get().GetCameraSetting("default");
		new GameObject("SceneData").AddComponent<SceneData>();
		World.MakePlayer();
		Player.instance.transform.position = new Vector3(1, 0, 1);
		var tm = TileStuff.TileManager.I();
		for (int x = 0; x < 3; x++)
		{
			for (int z = 0; z < 3; z++)
			{
				tm.FindOrCreateTile(SceneTag.playerHouse, new Vector3(x, 0, z));
				new GameObject("tile").AddComponent<TileInteractor>().transform.position = new Vector3(x, 0, z);
			}
		}
		var stool = Item<PlaceableItem>("5700100000000000000000000000000a");
		InventoryManager.I().SendToFurnitureInventory(stool, 2);
		WorldItemManager.I().nextPlacedItemRotation = 0;
		// The user's preferences, as the menu loads them before a game (the input loop waits for them).
		MetaManager.userPreferences_preLoaded = new MetaManager.UserPreferences().Init();
		Assert.True(Host.RunUntil(() => Time.time > 1.5f, 300));

		// Before the shack is fixed up the decorate button only says so.
		World.Press(RewiredConsts.Action.DecorateMenu);
		Assert.Null(UI_NewFurnitureEditor.instance);
		Assert.NotNull(UI_ErrorTip.instance);
		Host.RunFrames(2);
		TownProjectState.Get(TownProjects.TownProjectTag.houseFixUp0).Status = TownProjects.TownProjectStatus.done;

		World.Press(RewiredConsts.Action.DecorateMenu);
		ListBehaviourHandler list = UI_NewFurnitureEditor.instance.furnitureList;
		Host.RunFrames(2);
		list.Submit(list.uiList.items[0]);
		// Placement mode: the cursor starts at the player, where confirm sets one stool down.
		Host.RunFrames(2);
		World.Press(RewiredConsts.Action.Select);
		Assert.Equal(1, InventoryManager.I().furnitureInventory.NumberOfThisItem(stool));
		TileStuff.TileObject_Furniture placed = Assert.Single(tm.furniture);
		Assert.Same(stool, placed.item);
		Assert.Equal(TileStuff.TileStatus.furniture, tm.FindTile(SceneTag.playerHouse, new Vector3(1, 0, 1)).status);

		World.Press(RewiredConsts.Action.Select);
		Assert.Equal(1, InventoryManager.I().furnitureInventory.NumberOfThisItem(stool));
		Assert.Single(tm.furniture);

		// Done placing (the editor reopens and is closed), then the edit button's select mode: the
		// menu action on the stool picks it up.
		World.Press(RewiredConsts.Action.Cancel);
		Host.RunFrames(30);
		World.Press(RewiredConsts.Action.Cancel);
		Host.RunFrames(30);
		World.Press(RewiredConsts.Action.EditMode);
		World.Press(RewiredConsts.Action.MenuAction);
		Assert.Empty(tm.furniture);
		Assert.Equal(TileStuff.TileStatus.empty, tm.FindTile(SceneTag.playerHouse, new Vector3(1, 0, 1)).status);
		Assert.Equal(1, InventoryManager.PlayerInv().NumberOfThisItem(stool));
	}

	/// <summary>A wardrobe list's row: its button with the icon, the tooltip and the worn check mark.</summary>
	static void WardrobeRow(ListBehaviourHandler list)
	{
		GameObject btn = World.Child<Button>(list.uiList.sourceItem, "btn").gameObject;
		btn.AddComponent<ToolTipper>();
		btn.AddComponent<AltButtonJuice2>();
		World.Child<Image>(btn, "icon");
		World.Child<RectTransform>(list.uiList.sourceItem, "check");
	}

	[Fact]
	public void J29_WearingFromTheWardrobeFillsTheSlotAndTheOldOneGoesBack()
	{
		NewGame(SceneTag.playerHouse);
		PlayerWithCreator();
		Describer();
		Panel<UI_GenericModal>();
		World.MountStorage(null, true); // the user's settings the menu reads (the tooltips' text size)
		World.RegisterTooltipper();
		World.SceneLighting().manualControl = false;
		Panel<UI_Wardrobe>(delegate(GameObject root, UI_Wardrobe panel)
		{
			WardrobeRow(panel.wardrobeLbh);
			WardrobeRow(panel.wornItemsLbh);
			TabRow(panel.tabs);
		});
		var scarf = Item<WearableItem>("5caf0000000000000000000000000001");
		var bowtie = Item<WearableItem>("b0e70000000000000000000000000002");
		InventoryManager.PlayerInv().Add(scarf, 1);
		InventoryManager.PlayerInv().Add(bowtie, 1);
		Assert.Equal(new[] { scarf, bowtie }, InventoryManager.I().clothingInventory);

		// The player uses a mirror standing in the house, then submits the wardrobe's rows.
		TileStuff.TileManager.I().FindOrCreateTile(SceneTag.playerHouse, new Vector3(2, 0, 2));
		Assert.True(TileStuff.TileManager.I().PlaceItem_New(Item<PlaceableItem>("a1b0000000000000000000000000000c"), new Vector3(2, 0, 2), 0, SceneTag.playerHouse, true));
		World.Press(Assert.Single(TileStuff.TileManager.I().furniture).interactor);
		ListBehaviourHandler list = UI_Wardrobe.instance.wardrobeLbh;
		Host.RunFrames(1);
		list.Submit(list.uiList.items[0]);
		Assert.Same(scarf, InventoryManager.I().GetWornItemInSlot(WearableType.accessory));
		Assert.True(list.uiList.items[0].transform.Find("check").gameObject.activeSelf);
		Host.RunFrames(30);

		// A babbify dance move on the player's team babbifies the player for a day (BattleMove_New);
		// two days on, the next outfit change ends it and the wardrobe's player is back to size.
		Transform neck = UIPlayer.playerCreator.GetBone("Neck");
		FaceAnimator face = UIPlayer.playerCreator.GetComponentInChildren<FaceAnimator>();
		Vector3 facePosition = face.transform.localPosition, faceScale = face.transform.localScale;
		InventoryManager.I().babbify = true;
		InventoryManager.I().babbifyUntil = OobletsTime.OffsetFromNow(1440);
		PlayerCharacterClothingAction.RefreshJointModifiers();
		Assert.Equal(Vector3.one * 1.4f, neck.localScale);
		GameManager.I().day += 2;

		list.Submit(list.uiList.items[1]);
		Assert.Same(bowtie, InventoryManager.I().GetWornItemInSlot(WearableType.accessory));
		Assert.False(InventoryManager.I().babbify);
		Assert.Equal(Vector3.one, neck.localScale);
		Assert.Equal(facePosition, face.transform.localPosition);
		Assert.Equal(faceScale, face.transform.localScale);
		Assert.Equal(0f, face.eyeScaleOffset);
		Assert.DoesNotContain(scarf, InventoryManager.I().wornItems);
		Assert.Contains(scarf, InventoryManager.I().clothingInventory);
		Assert.Equal(0, InventoryManager.PlayerInv().NumberOfThisItem(scarf));
		Assert.Single(UI_Wardrobe.instance.wornItemsLbh.uiList.items);
	}

	/// <summary>
	/// The player prefab (World.RegisterPlayer) with the PlayerCreator its model carries: the spine
	/// and head hooks (wear effects, hair), the face beside the head (World.PlayerFace) and the rig's
	/// bones down to the neck (GetBone), and the player made from it, and the skinned meshes its body
	/// skins come from. UIPlayer copies this for the UI.
	/// </summary>
	static void PlayerWithCreator()
	{
		World.RegisterPlayer();
		World.RegisterPlayerSkins();
		GameObject prefab = AssetRegistry.Load<GameObject>("Assets/Prefabs/Player.prefab");
		Transform head = prefab.transform.Find("model/spine/head");
		PlayerCreator creator = prefab.transform.Find("model").gameObject.AddComponent<PlayerCreator>();
		creator.headHook = World.Child<Transform>(head.gameObject, "headHook");
		creator.spine2Hook = head.parent;
		World.PlayerFace(head);
		Transform bone = creator.transform;
		foreach (string name in new[] { "Hips", "Spine", "Spine1", "Spine2", "Neck" })
		{
			bone = World.Child<Transform>(bone.gameObject, name);
		}
		Player.instance = UnityEngine.Object.Instantiate(prefab).GetComponent<Player>();
	}

	/// <summary>A salon chooser's row: its button with the owned/price marks, sprite and tooltip.</summary>
	static void SalonRow(ListBehaviourHandler list)
	{
		GameObject btn = World.Child<Button>(list.uiList.sourceItem, "btn").gameObject;
		btn.AddComponent<Image>();
		btn.AddComponent<ToolTipper>();
		World.Child<RectTransform>(btn, "owned");
		World.Child<TextMeshProUGUI>(World.Child<RectTransform>(btn, "price").gameObject, "priceText");
		World.Child<Image>(btn, "sprite");
		World.Child<RenderUIMesh>(btn, "bottle");
	}

	static void SalonPanels()
	{
		PlayerWithCreator();
		Panel<UI_HairChooser_New>((root, panel) => SalonRow(panel.hairList));
		Panel<UI_HairColourChooser>((root, panel) => SalonRow(panel.hairList));
		World.RegisterConfirmationDialog();
		World.MountStorage(null, true); // the user's settings the menu reads (the tooltips' text size)
		World.RegisterTooltipper();
		Panel<UI_InfoDialog>();
	}

	/// <summary>The player moves the list's selection onto row index, as the event system reports it.</summary>
	static void Choose(ListBehaviourHandler list, int index)
	{
		ManagerSingleton<InputController>.I().SelectThis(list.uiList.items[index].GetComponentInChildren<Button>().gameObject);
		Host.RunFrames(2);
	}

	[Fact]
	public void J29_TheSalonChairRestylesHairAndChargesForANewStyle()
	{
		NewGame(SceneTag.hairSalon);
		SalonPanels();
		var bob = Item<HairMeshItem>("b0b0000000000000000000000000000a");
		var mohawk = Item<HairMeshItem>("70ca000000000000000000000000000b");
		InventoryManager.I().hair = bob;
		InventoryManager.I().money = 40;

		// HairLauncher.Sit opens the chooser once the player sits in the chair.
		UI_HairChooser_New chooser = UIManager.I().GetPanel<UI_HairChooser_New>();
		chooser.Init(false);
		Assert.Equal(2, chooser.hairList.uiList.items.Length);
		Host.RunFrames(1);

		Choose(chooser.hairList, 1);
		Assert.Same(mohawk, InventoryManager.I().hair);
		Assert.NotNull(UIPlayer.playerCreator.hair);

		chooser.hairList.Submit(chooser.hairList.uiList.items[1]);
		Assert.Equal(40, InventoryManager.I().money);
		UI_ConfirmationDialog.instance.Yes();
		Assert.Equal(10, InventoryManager.I().money);
		Assert.True(ManagerSingleton<Stats.Statistics>.I().PlayerHasOwnedThis(mohawk));
		Assert.True(HairLauncher.didChangeHair);
		Assert.Same(mohawk, InventoryManager.I().hair);
	}

	[Fact]
	public void J29_HairColourIsBoughtForTwentyAndRefusedWithoutTheMoney()
	{
		NewGame(SceneTag.hairSalon);
		SalonPanels();
		InventoryManager.I().hair = Item<HairMeshItem>("b0b0000000000000000000000000000a");
		InventoryManager.I().money = 19;

		UI_HairColourChooser chooser = UIManager.I().GetPanel<UI_HairColourChooser>();
		chooser.Init();
		Host.RunFrames(1);
		Choose(chooser.hairList, 0);
		Assert.Equal(3, InventoryManager.I().hairColor);

		chooser.hairList.Submit(chooser.hairList.uiList.items[0]);
		Assert.Null(UI_ConfirmationDialog.instance);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<UI_InfoDialog>());
		Assert.Equal(19, InventoryManager.I().money);

		InventoryManager.I().money = 25;
		Host.RunFrames(30);
		chooser.hairList.Submit(chooser.hairList.uiList.items[0]);
		UI_ConfirmationDialog.instance.Yes();
		Assert.Equal(5, InventoryManager.I().money);
		Assert.Equal(3, InventoryManager.I().hairColor);
		Assert.True(ManagerSingleton<Stats.Statistics>.I().PlayerHasOwnedThis(Item<ColourItem>("c0103000000000000000000000000003")));
	}

	/// <summary>
	/// The player shop scene's parts PlayerShopManager.SceneWasLoaded looks up: the entrance,
	/// register and waiting points, and the ShopGridHelper's walkable subtile grid (6x6 half-tiles
	/// around `centre`, entrance at one corner, register at the other), each subtile on a floor tile.
	/// </summary>
	static void ShopScene(Vector3 centre)
	{
		foreach (string point in new[] { "enterance_point", "register_point", "waiting_point_1", "waiting_point_2" })
		{
			new GameObject(point);
		}
		ShopGridHelper grid = new GameObject("shopGrid").AddComponent<ShopGridHelper>();
		grid.subtileGrid = new System.Collections.Generic.List<ShopGridHelper.GridColumn>();
		for (int x = 0; x < 6; x++)
		{
			var column = new System.Collections.Generic.List<Vector3>();
			for (int z = 0; z < 6; z++)
			{
				Vector3 p = centre + new Vector3(-1.25f + 0.5f * x, 0, -1.25f + 0.5f * z);
				TileStuff.TileManager.I().FindOrCreateTile(SceneTag.playerShop, new Vector3(Mathf.Round(p.x), 0, Mathf.Round(p.z)));
				column.Add(p);
			}
			grid.subtileGrid.Add(new ShopGridHelper.GridColumn(column));
		}
		grid.entranceGridTiles = new[] { new Vector2Int(0, 0) };
		grid.registerGridTile = new Vector2Int(5, 5);
		grid.blockedTileSections = new ShopGridHelper.RemovableSection[0];
	}

	/// <summary>
	/// A new game in the player's shop at opening time with the player in it, the shop scene around
	/// centre, and its open sign (the alert and confirmation panels it opens).
	/// </summary>
	static ShopOpenSign ShopWithItsSign(Vector3 centre)
	{
		NewGame(SceneTag.playerShop);
		World.MakePlayer();
		World.RegisterItemAlert();
		World.RegisterConfirmationDialog();
		GameManager.I().timeOfDayInTicks = PlayerShopLibrary.Get().openTime + 10;
		ShopScene(centre);
		ShopOpenSign sign = new GameObject("openSign", typeof(Interactable)).AddComponent<ShopOpenSign>();
		sign.sign = World.Child<Transform>(sign.gameObject, "sign");
		sign.GetComponent<Interactable>().interactor = sign;
		return sign;
	}

	/// <summary>A tutorial box as its prefab lays it out: the box and the scrolling text in it.</summary>
	static void TutorialBox()
	{
		World.RegisterPanel<UI_TutorializedText>(delegate(GameObject root, UI_TutorializedText box)
		{
			box.container = World.Child<RectTransform>(root, "box");
			box.scrollingText = World.Child<TextMeshProUGUI>(box.container.gameObject, "text").gameObject.AddComponent<NewScrollingText>();
		});
	}

	/// <summary>
	/// A display's panel as its prefab lays it out: the surface view, a slot per hook (its line, the
	/// button with the item's sprite, the empty circle, the in-use mark, the price tag and tooltip),
	/// the energy meter's place and warning, and the shop's first-time tutorial.
	/// </summary>
	static void DisplayPanel()
	{
		AssetRegistry.RegisterPrefab("Assets/UI/EnergyMeter.prefab", root => Wire(World.Child<EnergyMeter>(root, "meter"), 2));
		TutorialBox();
		World.RegisterPanel<UI_PlacerDoodad>(delegate(GameObject root, UI_PlacerDoodad panel)
		{
			panel.isModal = true;
			panel.canvas = root.GetComponent<Canvas>();
			panel.mshR = World.Child<RenderUIMesh>(root, "surface");
			panel.energyWarning = World.Child<RectTransform>(root, "energyWarning").gameObject;
			GameObject forEnergy = World.Child<RectTransform>(root, "forEnergy").gameObject;
			World.Child<RectTransform>(forEnergy, "offScreen");
			World.Child<RectTransform>(forEnergy, "onScreen");
			panel.energyMeterPrefab = AssetRegistry.Load<GameObject>("Assets/UI/EnergyMeter.prefab");
			panel.tto = AssetRegistry.Load<TutorialTextObject>("Assets/Data/UI/Tutorials/shopDisplay.asset");
			panel.slotsList = World.List(root, "slots", delegate(GameObject slot)
			{
				World.Child<RectTransform>(slot, "line");
				GameObject btn = World.Child<Button>(slot, "btn").gameObject;
				btn.AddComponent<ToolTippableUI>();
				World.Child<Image>(btn, "sprite");
				World.Child<RectTransform>(btn, "circle");
				World.Child<RectTransform>(btn, "greyedOut");
				World.Child<TextMeshProUGUI>(World.Child<RectTransform>(slot, "gummyCost").gameObject, "txt");
			});
		});
	}

	[Fact]
	public void J27_TheOpenSignRefusesWithoutDisplaysAndOpensTheShopOnceAnItemIsDisplayed()
	{
		Vector3 centre = new Vector3(2, 0, 2);
		ShopOpenSign sign = ShopWithItsSign(centre);
		PlayerShopManager shop = PlayerShopManager.I();
		shop.SceneWasLoaded(SceneTag.playerShop);

		// Refused: the player's own thought says there are no displays.
		World.RegisterThoughtBubble();
		World.Press(sign);
		Assert.False(shop.shopIsOpen);
		Assert.Null(UI_ConfirmationDialog.instance);
		Assert.Equal(GameManager.GameState.dialogue, GameManager.I().currentState);
		Assert.True(Host.RunUntil(() => UI_DialogueBubble_Player.instance != null && UI_DialogueBubble_Player.instance.scrollingText.IsComplete(), 600));
		Assert.Equal(UI_ShopCheckout.cantOpenNoDisplays.ToString(), UI_DialogueBubble_Player.instance.scrollingText.GetComponent<TMP_Text>().text);

		// A shelf placed in the shop, stocked with a floppy disk: the shelf opens its display panel (and the
		// first time its tutorial), its empty spot the picker, whose selected cell shows its hint; the
		// disk goes on the shelf, and the decorate mode's Donezo revalidates.
		GameManager.I().GoToNormalState();
		World.MountStorage(null, true); // the user's settings the menu reads (the hints' text size)
		World.RegisterAudioSources();
		DisplayPanel();
		World.RegisterItemPicker();
		World.RegisterTooltipper();
		var disk = Item<CollectableItem>("item-floppydisk");
		InventoryManager.PlayerInv().Add(disk, 1);
		Assert.True(TileStuff.TileManager.I().PlaceItem_New(Item<PlaceableItem>("5e1f0000000000000000000000000001"), centre, 0, SceneTag.playerShop, true));
		TileStuff.TileObject_Furniture shelf = Assert.Single(TileStuff.TileManager.I().furniture);
		World.Press(shelf.interactor);
		UI_PlacerDoodad display = UI_PlacerDoodad.instance;
		Assert.NotNull(display);
		Assert.True(display.isShopDisplay);
		Assert.NotNull(UI_TutorializedText.instance);
		display.slotsList.Submit(display.slotsList.uiList.items[0]);
		UI_FilteredInventoryList picker = UI_FilteredInventoryList.instance;
		Assert.NotNull(picker);
		Assert.True(Host.RunUntil(() => UI_Tooltipper.instance != null, 10));
		Host.RunFrames(2);
		Assert.Contains(UI_Tooltipper.instance.GetComponentsInChildren<ContainedText>(), hint => hint.text == UI_Processor.addTooltip.ToString());
		int disksRow = InventoryManager.PlayerInv().GetFilteredCells(item => true).FindIndex(cell => cell.template == disk);
		picker.renderedItems.Submit(picker.renderedItems.uiList.items[disksRow]);
		Assert.Same(disk, shelf.contents.itms[0].template);
		Assert.Equal(0, InventoryManager.PlayerInv().NumberOfThisItem(disk));
		Assert.Equal(PlayerShopManager.ShopValidState.Valid, shop.ValidateShopFurniture());
		Assert.Single(shop.validShopDisplays);

		World.Press(sign);
		UI_ConfirmationDialog.instance.Yes();
		Assert.True(shop.shopIsOpen);
		Assert.True(shop.shopOpenedToday);
		Assert.True(shop.ShopInventoryNotEmpty());
	}

	/// <summary>
	/// What the shop's closing reaches: the camera rig and its closing point, the fader, and the
	/// day's summary (a row per sale) over its modal.
	/// </summary>
	static void ShopClosing()
	{
		World.CameraRig();
		World.RegisterFader();
		new GameObject("closeCam_point");
		Panel<UI_GenericModal>();
		Panel<UI_PlayerShopSummary>(delegate(GameObject root, UI_PlayerShopSummary summary)
		{
			World.Child<Button>(summary.list.uiList.sourceItem, "btn");
			GameObject details = World.Child<RectTransform>(summary.list.uiList.sourceItem, "stat_details").gameObject;
			World.Child<Image>(details, "sprite");
			World.Child<TextMeshProUGUI>(details, "nameTxt");
			World.Child<TextMeshProUGUI>(World.Child<RectTransform>(details, "gummy_area").gameObject, "gummies");
			World.Child<TextMeshProUGUI>(details, "xpTxt");
			GameObject bonus = World.Child<RectTransform>(details, "bonus").gameObject;
			World.Child<TextMeshProUGUI>(World.Child<Image>(bonus, "stat").gameObject, "statTxt");
			World.Child<TextMeshProUGUI>(bonus, "txt");
		});
	}

	/// <summary>
	/// The shop scene's customer parts: the closing (ShopClosing), the checkout's panels, the HUD's
	/// sale banner, the lighting the NPCs count into, SceneData with the entrance from town (its
	/// "npc" point), the town door with no door leaves, the reaction prefab, and the customer's
	/// shop NPC prefab on its NavMeshAgent.
	/// </summary>
	static void ShopCustomers(NPCName who)
	{
		ShopClosing();
		Panel<UI_ShoppingTooltip>(delegate(GameObject root, UI_ShoppingTooltip bar)
		{
			root.AddComponent<Canvas>();
			bar.checkoutSequence = AssetRegistry.Load<AudioSequence>("Assets/Data/Audio/ShopCheckout.asset");
		});
		AssetRegistry.RegisterPrefab("Assets/UI/EnergyMeter.prefab", root => Wire(World.Child<EnergyMeter>(root, "meter"), 2));
		Panel<UI_GameHUD>(delegate(GameObject root, UI_GameHUD hud)
		{
			hud.hudQuests_tt.gameObject.AddComponent<TextMeshProUGUI>();
			World.Child<Image>(World.Child<RectTransform>(hud.shopGrp.gameObject, "iconBg").gameObject, "icon");
			World.Child<TextMeshProUGUI>(World.Child<Image>(World.Child<RectTransform>(hud.shopGrp.gameObject, "bonus").gameObject, "stat").gameObject, "statTxt");
		});
		World.RegisterNPCBubble<UI_DialogueBubble_WithinModal>(delegate(GameObject root, UI_DialogueBubble_WithinModal bubble)
		{
			bubble.tweenTemplates = AssetRegistry.Load<UIPanelTween>("Assets/UI/Tweens/PanelOpen.asset");
			Wire(bubble, 4);
			World.Child<RectTransform>(root, "bottomLeft");
		});
		Panel<UI_ShopCheckout>(delegate(GameObject root, UI_ShopCheckout checkout)
		{
			checkout.defaultTextObj = AssetRegistry.Load<TutorialTextObject>("Assets/Data/UI/Tutorials/shopCheckout.asset");
			checkout.energyMeterPrefab = AssetRegistry.Load<GameObject>("Assets/UI/EnergyMeter.prefab");
			GameObject forEnergy = World.Child<RectTransform>(root, "forEnergy").gameObject;
			World.Child<RectTransform>(forEnergy, "offScreen");
			World.Child<RectTransform>(forEnergy, "onScreen");
			World.Child<RenderUIMesh>(root, "itemMesh");
			foreach (GameObject btn in new[] { checkout.normalBtn, checkout.haggleBtn, checkout.negotiateBtn, checkout.respinBtn, checkout.doneBtn })
			{
				btn.AddComponent<ToolTippableUI>();
			}
		});
		World.SceneLighting();
		SceneData data = new GameObject("SceneData").AddComponent<SceneData>();
		data.sceneEntrances = World.Child<Transform>(data.gameObject, "sceneEntrances");
		SceneEntrance entrance = World.Child<SceneEntrance>(data.sceneEntrances.gameObject, "fromTown");
		entrance.connectedScene = SceneTag.newBadgetown_whitebox;
		entrance.transform.position = new Vector3(0.75f, 0, 0.75f);
		World.Child<Transform>(entrance.gameObject, "npc");
		DoorToScene door = new GameObject("door").AddComponent<DoorToScene>();
		door.leadsToScene = SceneTag.newBadgetown_whitebox;
		door.doors = new Door[0];
		AssetRegistry.RegisterPrefab("Assets/Prefabs/ShopReaction.prefab", delegate(GameObject root)
		{
			foreach (string r in new[] { "FoundItem", "Impatient", "LeaveLine", "Decisive", "Question", "BonusHeart" })
			{
				World.Child<SpriteRenderer>(root, r).gameObject.SetActive(false);
			}
		});
		World.RegisterNPC(who, true);
	}

	/// <summary>
	/// The register's two panels as their prefabs lay them out, each with its first-time tutorial:
	/// the week's events (a row per day: its event and day names on their backings, the tooltip's
	/// hook; the event's item icons) and the upgrade catalogue (a row per upgrade: its name, dims,
	/// mesh, cost and marks; the points and their icon).
	/// </summary>
	static void RegisterCounterPanels()
	{
		TutorialBox();
		World.RegisterPanel<UI_WeeklyEvents>(delegate(GameObject root, UI_WeeklyEvents panel)
		{
			panel.isModal = true;
			panel.tto = AssetRegistry.Load<TutorialTextObject>("Assets/Data/UI/Tutorials/shopEvents.asset");
			panel.title = World.Contained(root, "title");
			panel.weekInfo = Array.ConvertAll(new int[7], day => new UI_WeeklyEvents.DayInfo());
			panel.eventTooltip = World.Child<RectTransform>(root, "eventTooltip").gameObject;
			panel.dayList = World.List(root, "days", delegate(GameObject day)
			{
				GameObject bg = World.Child<Image>(World.Child<Button>(day, "btn").gameObject, "bg").gameObject;
				World.Contained(bg, "eventText");
				World.Child<Image>(World.Contained(bg, "dayText").gameObject, "bg");
				World.Child<RectTransform>(day, "tooltipHook");
			});
			panel.itemList = World.List(root, "items", item => World.Child<Image>(item, "icon"));
		});
		World.RegisterPanel<UI_PlayerShopCatalog>(delegate(GameObject root, UI_PlayerShopCatalog panel)
		{
			panel.isModal = true;
			panel.tto = AssetRegistry.Load<TutorialTextObject>("Assets/Data/UI/Tutorials/shopUpgrades.asset");
			panel.eventDayColors = panel.sellPriceColors = panel.ringupSpeedColors = panel.furnitureColors = new NumberLibrary.ColourPairing();
			panel.tokenText = World.Contained(root, "points");
			panel.tokenIcon = World.Child<RenderUIMesh>(root, "pointsIcon");
			panel.rewardlbh = World.List(root, "upgrades", delegate(GameObject row)
			{
				GameObject btn = World.Child<Image>(row, "btn").gameObject;
				btn.AddComponent<ToolTippableUI>();
				World.Child<TextMeshProUGUI>(World.Child<TextMeshProUGUI>(btn, "name").gameObject, "name");
				World.Child<RectTransform>(btn, "dim");
				World.Child<RectTransform>(btn, "dim_purchased");
				World.Child<RenderUIMesh>(btn, "mesh");
				World.Contained(btn, "costBg");
				World.Child<RectTransform>(btn, "purchased");
			});
		});
	}

	[Fact]
	public void J27_AVisitingCustomerBuysTheDisplayedItemAtItsComputedPriceAndLeavesAtClosing()
	{
		Vector3 centre = new Vector3(2, 0, 2);
		ShopOpenSign sign = ShopWithItsSign(centre);
		ShopCustomers(NPCName.arah);
		var cup = Item<CollectableItem>("7eacc0f0000000000000000000000001");
		PlayerShopManager shop = PlayerShopManager.I();
		var shelfContents = new InventoryContainer();
		shelfContents.Add(cup, 1);
		Assert.True(TileStuff.TileManager.I().PlaceItem_New(Item<PlaceableItem>("5e1f0000000000000000000000000001"), centre, 0, SceneTag.playerShop, true, shelfContents));
		shop.SceneWasLoaded(SceneTag.playerShop);
		InventoryManager.I().money = 0;

		World.Press(sign);
		UI_ConfirmationDialog.instance.Yes();
		Assert.True(shop.shopIsOpen);

		// The spawn loop sends arah in; she browses, finds the cup she prefers and queues at the register.
		Assert.True(Host.RunUntil(() => shop.checkoutQueue != null && shop.checkoutQueue.Count == 1 && shop.checkoutQueue[0].purchaseState == CustomerState.PurchaseState.WaitingToCheckout, 3000, 0.1f));
		CustomerState arah = shop.checkoutQueue[0];
		Assert.Equal(NPCName.arah, arah.customerNpc);
		Assert.Same(cup, arah.heldItem);
		Assert.NotNull(NPCController.GetShopVersion(NPCName.arah));
		Assert.False(shop.ShopInventoryNotEmpty());

		// The player rings her up at the register: the ring-up bar runs, then the checkout's normal sale.
		ShopRegisterInteractor register = new GameObject("register", typeof(Interactable), typeof(MeshFilter)).AddComponent<ShopRegisterInteractor>();
		register.goIntoHere = World.Child<Transform>(register.gameObject, "goIntoHere");
		register.registerIndicator = World.Child<Transform>(register.gameObject, "indicator").gameObject;
		register.GetComponent<Interactable>().interactor = register;
		register.ringingUpCustomer = AssetRegistry.Load<CameraSetting>("Assets/Data/Cameras/default.asset");
		World.Press(register);
		Assert.True(Host.RunUntil(() => UI_ShopCheckout.instance != null, 600));
		int[] stats = shop.GetSellStats(arah, PlayerShopManager.ShopPurchaseType.Normal);
		Assert.Equal(new[] { 115, 10 }, stats);
		int price = cup.Price(115, PurchaseHook.Currency.gummies);
		// Arah says her line in the checkout's speech bubble.
		Assert.True(Host.RunUntil(() => UI_DialogueBubble_WithinModal.instance != null, 600));
		Host.RunFrames(2);
		Assert.Equal(UI_ShopCheckout.instance.defaultTextObj.texts[0], UI_DialogueBubble_WithinModal.instance.scrollingText.GetComponent<TMP_Text>().text);
		UI_ShopCheckout.instance.NormalSaleBtn();
		Assert.Equal(price, InventoryManager.I().money);
		PlayerShopManager.ShopPurchaseEntry sale = Assert.Single(shop.purchaseHistory);
		Assert.Same(cup, sale.soldItem);
		Assert.Equal(price, sale.gummiesPrice);
		Assert.Equal(10, sale.xpAmount);
		Assert.Equal(0, shelfContents.itms[0].amt);
		Assert.Equal(CustomerState.PurchaseState.Leaving, arah.purchaseState);
		Assert.True(Host.RunUntil(() => shop.peopleInShop.Count == 0, 600, 0.1f));
		Assert.Null(NPCController.GetShopVersion(NPCName.arah));

		// Closing time: the shop closes, fades to the day's summary, which adds the sales XP (a level at 8).
		GameManager.I().timeOfDayInTicks = PlayerShopLibrary.Get().closeTime + 1;
		Host.RunFrames(1);
		Assert.False(shop.shopIsOpen);
		Assert.True(Host.RunUntil(() => UI_PlayerShopSummary.instance != null && shop.playerShopLevel == 2, 600, 0.1f));
		Assert.Equal(2, shop.playerShopXP);
		Assert.Equal(1, shop.upgradePoints);
		Assert.True(shop.shopActuallyClosed);

		// The register's context button shows the week's events; its pickup button the upgrade
		// catalogue, where the level's point buys the faster register.
		RegisterCounterPanels();
		World.Press(register, 1);
		UI_WeeklyEvents events = UI_WeeklyEvents.instance;
		Assert.NotNull(events);
		Assert.Equal(7, events.dayList.uiList.currentSize);
		// A day of the week with one of the shipped events shows its name; selected, its items.
		int eventDay = Array.FindIndex(shop.thisWeeksEvents, day => day != null && day.dayName != "None");
		Assert.InRange(eventDay, 0, 6);
		PlayerShopManager.ShopEventDay preset = Assert.Single(DataLibrary.Get().shopEventPresets, p => p.dayName == shop.thisWeeksEvents[eventDay].dayName);
		Transform row = events.dayList.uiList.items[eventDay].transform;
		Assert.Equal(preset.dayName, row.Find("btn/bg/eventText").GetComponent<ContainedText>().text);
		UIManager.I().SelectAButton(row.Find("btn"));
		Host.Frame();
		Assert.True(events.eventTooltip.activeSelf);
		Assert.Equal(events.GetEventItemsCount(preset), events.itemList.uiList.currentSize);
		World.Press(register, 2);
		UI_PlayerShopCatalog catalogue = UI_PlayerShopCatalog.instance;
		Assert.NotNull(catalogue);
		Assert.Equal(1, catalogue.rewardlbh.uiList.currentSize);
		catalogue.rewardlbh.Submit(catalogue.rewardlbh.uiList.items[0]);
		UI_ConfirmationDialog.instance.Yes();
		Assert.Equal(0, shop.upgradePoints);
		Assert.Equal(1, shop.ringupBoostLvl);
	}

	[Fact]
	public void J26_ThePetitionsFirstViewingPlaysItsOpeningAndMovesTheStoryOn()
	{
		NewGame(SceneTag.badgetownTowerRoom);
		Panel<UI_Oobnet_SignNotif>();
		Panel<UI_OobnetModal>();
		Panel<UI_OobnetOverlay>();
		Panel<UI_OobnetPetition>(delegate(GameObject root, UI_OobnetPetition page)
		{
			page.introComments = new[] { "Signed!", "Me too!" };
			GameObject entry = page.listEntry;
			World.Child<TextMeshProUGUI>(World.Child<RectTransform>(entry, "CommentEntry").gameObject, "CommentText");
			World.Child<TextMeshProUGUI>(entry, "CommentSignature");
			page.signatureCounter.onscreenNum = World.Child<TextMeshProUGUI>(page.signatureCounter.gameObject, "num");
		});
		// The player and camera rig, the hooks of the tower cutscene the petition's viewing ends on,
		// and the town it walks the player back to.
		World.RegisterFader();
		World.RegisterAudioSources();
		World.MakePlayer();
		World.CameraRig();
		AssetRegistry.RegisterPrefab("Assets/Prefabs/Cutscenes/oobnetTowerHooks.prefab", go => World.Child<InteractionHook>(go, "player"));
		World.RegisterLevel("newBadgetown_whitebox", null, (SceneTag.badgetownTowerRoom, Vector3.zero));
		Assert.NotNull(EventChain_Oobnet.instance);
		QuestManager.I().oobnet_state = EventChain_Oobnet.EventState.seeOobnetFirstTime;
		// The quest the chain's seeOobnetFirstTime step gives: check out the petition.
		QuestStatus check = QuestManager.I().InitiateQuest(NPCName.nobody, EventLibrary.Get().oobnet_checkPetition, true);

		// Oobnet_Interactor's zoom boots the browser straight to the petition; its page loads behind the overlay.
		UIManager.I().GetPanel<UI_OobnetModal>().Init(true);
		Assert.True(Host.RunUntil(() => UI_OobnetPetition.instance != null, 300));
		UI_OobnetPetition petition = UI_OobnetPetition.instance;
		Assert.Same(petition, UI_OobnetModal.instance.currentPage);
		Assert.False(petition.canClose);
		// Two signatures come in, then the two commenters' comments.
		Assert.True(Host.RunUntil(() => petition.signatureCounter.actualCounter == 2, 600));
		Assert.True(Host.RunUntil(() => petition.listTransform.childCount == 2, 600));
		TMP_Text[] signatures = Array.FindAll(petition.listTransform.GetComponentsInChildren<TMP_Text>(), t => t.name == "CommentSignature");
		Assert.Equal(StaticNPCData.Get(NPCName.nullwhere_nilda).npcName_obj, signatures[0].text);
		Assert.Equal(StaticNPCData.Get(NPCName.mamoonia_downmark).npcName_obj, signatures[1].text);
		Assert.Equal(EventChain_Oobnet.EventState.seeOobnetFirstTime, EventChain_Oobnet.GetES());

		// The browser closes itself and the story moves on.
		Assert.True(Host.RunUntil(() => EventChain_Oobnet.GetES() == EventChain_Oobnet.EventState.sawOobnetPetition, 600));
		Assert.True(Host.RunUntil(() => UI_OobnetModal.instance == null, 300));
		Assert.DoesNotContain(check, QuestManager.I().quests);
		// Its cutscene plays to its end: the petition waits for signatures and the player walks back
		// into town with control.
		Assert.True(Host.RunUntil(() => GameManager.I().WhatSceneAreWeIn() == SceneTag.newBadgetown_whitebox && GameManager.I().InNormalState(), 600));
		Assert.Equal(EventChain_Oobnet.EventState.waitForSignatures, EventChain_Oobnet.GetES());
	}

	[Fact]
	public void J26_TheHomeComputersOrderBoardAcceptsAnOrder()
	{
		NewGame(SceneTag.playerHouse);
		Panel<UI_GenericModal>((root, modal) => modal.randomizedColors = new[] { Color.white });
		World.RegisterConfirmationDialog();
		Panel<UI_InfoDialog>();
		// The page's board is Plenny's Plus; its order row as QuestTests' board lays it out.
		Panel<UI_OobnetPlennys>(delegate(GameObject root, UI_OobnetPlennys page)
		{
			page.questBoardComponent.isPlennysPlus = true;
			page.questBoardComponent.maxNumberText = World.Contained(page.questBoardComponent.gameObject, "maxNumber").textComponent;
			GameObject row = page.questBoardComponent.questsLbh.uiList.sourceItem;
			row.AddComponent<ToolTipper>();
			GameObject btn = World.Child<Button>(row, "btn").gameObject;
			btn.AddComponent<Image>();
			World.Child<Image>(World.Child<Image>(btn, "itm_bg").gameObject, "itmIcon");
			World.Child<Image>(btn, "payment_bg");
			foreach (string t in new[] { "itmName", "value", "from" })
			{
				World.Child<TextMeshProUGUI>(btn, t);
			}
			GameObject state = World.Child<RectTransform>(row, "stateBox").gameObject;
			World.Child<RectTransform>(state, "active");
			World.Child<RectTransform>(state, "ready");
		});
		// Noon posts the day's orders on both boards.
		GameManager.I().timeOfDayInTicks = 360;
		WorldManager.I().Tick(true, false);
		QuestBoardQuest order = WorldManager.I().plentysPlusQuests[0];
		Oobnet_Interactor computer = HomeComputer();

		World.Press(computer);
		Assert.True(Host.RunUntil(() => UI_OobnetModal.instance != null && UI_OobnetModal.instance.currentPage == UI_OobnetHome.instance && UI_OobnetHome.instance != null, 300));
		UI_OobnetHome.instance.ClickedPlennys();
		Assert.True(Host.RunUntil(() => UI_OobnetPlennys.instance != null && UI_OobnetModal.instance.currentPage == UI_OobnetPlennys.instance, 300));
		ListBehaviourHandler list = UI_OobnetPlennys.instance.questBoardComponent.questsLbh;
		Assert.Equal(WorldManager.I().plentysPlusQuests.Count, list.uiList.items.Length);
		Host.RunFrames(15);

		list.Submit(list.uiList.items[0]);
		UI_ConfirmationDialog.instance.Yes();
		Assert.True(order.accepted);
		Assert.Contains(order.generatedQuest, QuestManager.I().quests);
		Assert.True(list.uiList.items[0].transform.Find("stateBox/active").gameObject.activeSelf);
	}
}
