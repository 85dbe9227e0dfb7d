using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using Xunit;

/// <summary>J30–J36: wild herds and seeds, roster and care, dance battles, tournaments, scanner, licensing office, wildlands.</summary>
[Collection("engine")]
public class CreatureTests : IDisposable
{
	/// <summary>The preferences are a static the engine reset leaves behind; other classes start without them.</summary>
	public void Dispose()
	{
		MetaManager.userPreferences_preLoaded = null;
	}

	/// <summary>A new game (World.NewGame) with the creature prefab the species data names (prefabs are not in the repository).</summary>
	static void NewGame()
	{
		World.NewGame();
		// The user's preferences, as the menu loads them before a game (the input loop waits for them).
		MetaManager.userPreferences_preLoaded = new MetaManager.UserPreferences().Init();
		AssetRegistry.RegisterPrefab("Assets/Prefabs/Ooblets/Shrumbo.prefab", delegate(GameObject go)
		{
			go.AddComponent<UnityEngine.AI.NavMeshAgent>();
			World.Child<Animator>(go, "rig").runtimeAnimatorController = new RuntimeAnimatorController { name = "ooblet" };
			World.Child<MeshFilter>(go, "root");
			go.AddComponent<OobletController>();
		});
	}

	/// <summary>
	/// A new game that walks into the level `tag` (fade, level load, the player prefab), with
	/// `build` adding the level's own objects; the followers and home buddies load with it.
	/// </summary>
	static GameManager EnterLevel(SceneTag tag, Action<Scene> build = null)
	{
		World.RegisterFader();
		World.RegisterPlayer();
		AssetRegistry.RegisterPrefab("Assets/Audio/Source2D.prefab", go => go.AddComponent<AudioSource>());
		AssetRegistry.RegisterPrefab("Assets/Audio/Source3D.prefab", go => go.AddComponent<AudioSource>());
		World.RegisterLevel(tag.ToString(), delegate(Scene scene)
		{
			new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
			build?.Invoke(scene);
		}, (SceneTag.farmEntrance, new Vector3(3, 0, 4)));
		GameManager gm = GameManager.I();
		gm.sceneTransition = new SceneTransition(tag, 0.4f, 0.4f, SceneTransition.TravelMode.walk);
		gm.BeginLoadScene();
		Assert.True(Host.RunUntil(() => gm.InNormalState() && gm.sceneTransition == null, 900));
		Assert.True(Player.HasInstance);
		return gm;
	}

	static OobletStats ShrumboTemplate()
	{
		return OobletLibrary.Get().GetOobletType(OobletSpecies.shrumbo).defaultStats[0];
	}

	static PlayerOoblet Own(OobletStats.Status status)
	{
		PlayerOoblet po = OobletManager.I().MakePlayerOoblet(ShrumboTemplate(), true);
		po.stats.status = status;
		return po;
	}

	/// <summary>The confirm button pressed for one frame, as the pad reports it.</summary>
	static void Confirm()
	{
		Rewired.Player pad = InputController.I().Controller();
		pad.SetButton(RewiredConsts.Action.Select, true);
		Host.Frame();
		pad.SetButton(RewiredConsts.Action.Select, false);
		Host.Frame();
	}

	/// <summary>The player's button press on an interactable, as Player.SetInteractionTarget hands it on.</summary>
	static void Press(Component target, int btn = 0)
	{
		var i = new PlayerInteraction(target.GetComponent<Interactable>(), null, btn);
		i.DetermineAction();
		i.TryToTriggerActionMethod();
	}

	// J31: a home buddy loads on the farm with the level (at the farm's tile interactor). The
	// player's second button pets it through the petting cutscene back to normal play; the first
	// opens its dialog, whose "join" makes it a follower; fed in the world, it eats one of the food.
	[Fact]
	public void J31_HomeBuddyIsPettedJoinsTheFollowersAndEats()
	{
		NewGame();
		PlayerOoblet po = Own(OobletStats.Status.atHome);
		AssetRegistry.RegisterPrefab("Assets/Prefabs/FX/eatEffect.prefab", go => go.AddComponent<ParticleSystem>());
		World.RegisterPanel<UI_HomebuddyDialog>(delegate(GameObject root, UI_HomebuddyDialog panel)
		{
			panel.joinBtn = World.Child<AltButtonJuice2>(root, "join");
			World.Child<TMPro.TextMeshProUGUI>(panel.joinBtn.gameObject, "label");
			panel.cancelBtn = World.Child<AltButtonJuice2>(root, "cancel");
			World.Child<TMPro.TextMeshProUGUI>(panel.cancelBtn.gameObject, "label");
			panel.text = new TMPro.TMP_Text[] { World.Child<TMPro.TextMeshProUGUI>(root, "t0"), World.Child<TMPro.TextMeshProUGUI>(root, "t1") };
		});
		GameManager gm = EnterLevel(SceneTag.playerFarm, scene => new GameObject("tiles").AddComponent<TileInteractor>());
		HomeBuddy buddy = po.stats.OC().GetComponent<HomeBuddy>();
		Assert.NotNull(buddy);
		Assert.Equal(0, OobletManager.I().NumberOfFollowBabies());

		Press(buddy, 1);
		Assert.True(Host.RunUntil(() => Stats.Statistics.I().GetCountOfAction(Stats.ActionType.petAnOoblet) == 1, 900));
		Assert.True(gm.InNormalState());

		Press(buddy, 0);
		Assert.NotNull(UI_HomebuddyDialog.instance);
		Assert.Equal("shrumbo", UI_HomebuddyDialog.instance.text[0].text);
		Assert.False(gm.InNormalState());
		UI_HomebuddyDialog.instance.Yes();
		Host.RunFrames(30);
		Assert.True(gm.InNormalState());
		Assert.Equal(OobletStats.Status.following, po.stats.status);
		Assert.Equal(1, OobletManager.I().NumberOfFollowBabies());
		Assert.NotNull(po.stats.OC().GetComponent<FollowBaby>());

		CollectableItem food = FullItemLibrary.Get().GetItemByUUID("item-plamp");
		InventoryManager.PlayerInv().Add(food, 2);
		OobletManager.I().FeedOoblet(food, po.stats, true);
		Assert.Equal(1, InventoryManager.PlayerInv().NumberOfThisItem(food));
		Assert.Equal(1, Stats.Statistics.I().GetCountOfAction(Stats.ActionType.fedOoblet));
	}

	/// <summary>The alert that reports a finished action (a row template in its list), as its prefab lays it out.</summary>
	static void AlertPanel()
	{
		World.RegisterPanel<UI_BetterLittleAlert>(delegate(GameObject root, UI_BetterLittleAlert alert)
		{
			alert.colors = new NumberLibrary.ColourPairing[5];
			for (int i = 0; i < alert.colors.Length; i++)
				alert.colors[i] = new NumberLibrary.ColourPairing();
			alert.listy = World.Child<UI_ListTypeB>(root, "listy");
			GameObject row = new GameObject("row", typeof(RectTransform), typeof(CanvasGroup));
			GameObject box = World.Child<UnityEngine.UI.Image>(row, "box").gameObject;
			World.Child<TMPro.TextMeshProUGUI>(box, "n");
			World.Child<UnityEngine.UI.Image>(box, "sprite");
			World.Child<UnityEngine.UI.Image>(row, "box_bg");
			row.transform.SetParent(root.transform, false);
			row.SetActive(false);
			alert.listy.prefab = row;
		});
	}

	// J34: with the scanner project running and the researcher away, the scanner says she isn't
	// around; her research dialogue then runs the scan on the first unresearched follower, which
	// records its species and rarity once.
	[Fact]
	public void J34_ScannerResearchesTheFollowerOnce()
	{
		NewGame();
		PlayerOoblet po = Own(OobletStats.Status.following);
		AlertPanel();
		World.RegisterPanel<UI_InfoDialog>((root, dialog) => dialog.text = World.Child<TMPro.TextMeshProUGUI>(root, "text"));
		EnterLevel(SceneTag.laboratory, delegate
		{
			GameObject go = new GameObject("scanner");
			OobletScanner s = go.AddComponent<OobletScanner>();
			go.AddComponent<Interactable>().interactor = s;
			s.oobletHook = World.Child<Transform>(go, "oobletHook");
			s.oobletHook.localPosition = new Vector3(0, 0, 2);
			s.dialogueHook = World.Child<Transform>(go, "dialogueHook");
			World.Child<Transform>(go, "playerHook");
			s.woosh = World.Child<ParticleSystem>(go, "woosh");
			s.cameraSetting = AssetRegistry.Load<CameraSetting>("Assets/Data/Cameras/default.asset");
		});
		OobletScanner scanner = Object.FindObjectOfType<OobletScanner>();
		Assert.NotNull(po.stats.OC());
		Assert.True(WorldManager.ResearchOoblet.PlayerHasANonResearchedOoblet());

		// The scanner project under way (its start cutscene seen).
		TownProjectState.Get(TownProjects.TownProjectTag.scanner).Status = TownProjects.TownProjectStatus.activeSeen;
		Press(scanner);
		Assert.Contains("not around", UI_InfoDialog.instance.text.text);

		scanner.StartCoroutine(scanner.Scan_Routine());
		Assert.True(Host.RunUntil(() => Stats.Statistics.I().GetCountOfAction(Stats.ActionType.scanOoblet) == 1, 600));
		WorldManager.ResearchOoblet entry = Assert.Single(WorldManager.I().rugnoliasResearch);
		Assert.Equal(OobletSpecies.shrumbo, entry.species);
		Assert.True(WorldManager.ResearchOoblet.OobletHasBeenResearched(po.stats));
		Assert.False(WorldManager.ResearchOoblet.PlayerHasANonResearchedOoblet());
		Assert.True(po.stats.OC().GetComponent<FollowBaby>().doFollow);
	}

	// J36: a water-the-plants wildlands challenge wilts the wilds' plants when the level loads;
	// watering one with the can (10 units each) reaches WildsQuestManager.PlantWatered, which
	// counts it once; when all are watered the challenge is done for 25 points toward the level.
	// With too little water the can refuses.
	[Fact]
	public void J36_WateringTheWiltedWildsPlantsCompletesTheChallenge()
	{
		NewGame();
		World.RegisterPanel<UI_FarmingIndicators>(delegate(GameObject root, UI_FarmingIndicators panel)
		{
			panel.canvas = root.GetComponent<Canvas>();
			panel.noWater = World.Child<RectTransform>(root, "noWater");
			panel.noWater.gameObject.AddComponent<CanvasGroup>();
			panel.waterLevelMeter = World.Child<RectTransform>(root, "waterLevelMeter");
			panel.waterLevelMeter.gameObject.AddComponent<CanvasGroup>();
			panel.meter = World.Child<UI_LinearMeter>(root, "meter");
		});
		// The challenge BeginNew picks for the day.
		new WildlandsChallenge().Init(WildlandsChallenge.WildlandsChallengeType.waterPlants, false);
		WildlandsChallenge c = QuestManager.I().wildlandsC;
		EnterLevel(SceneTag.badgetownWilds, delegate
		{
			WildsQuestManager wilds = new GameObject("wildsQuests").AddComponent<WildsQuestManager>();
			wilds.plants = new WildlandsPlant_Interactor[5];
			for (int i = 0; i < 5; i++)
			{
				GameObject plant = new GameObject("plant" + i, typeof(MeshFilter), typeof(MeshRenderer));
				wilds.plants[i] = plant.AddComponent<WildlandsPlant_Interactor>();
				plant.AddComponent<Interactable>().interactor = wilds.plants[i];
			}
		});
		WildlandsPlant_Interactor[] plants = Object.FindObjectOfType<WildsQuestManager>().plants;
		Assert.All(plants, p => Assert.True(p.CanBeInteractedWith()));
		Host.RunFrames(2); // the input loop's first pass gathers each interactable's materials

		InventoryCell can = InventoryManager.I().SelectedHotbarItem();
		Assert.True(can.ItemTagged(ItemTag.wateringCan));
		var dry = new PlayerInteraction(plants[0].GetComponent<Interactable>(), can, 0);
		dry.DetermineAction();
		Assert.Equal("noWater", dry.animationTag);

		InventoryManager.I().FillCan((WateringCanItem)can.template);
		int water = InventoryManager.I().GetWateringCanLevel();
		foreach (WildlandsPlant_Interactor plant in plants)
		{
			var i = new PlayerInteraction(plant.GetComponent<Interactable>(), can, 0);
			i.DetermineAction();
			i.TryToTriggerActionMethod();
			Assert.False(plant.CanBeInteractedWith());
		}
		Assert.Equal(water - 50, InventoryManager.I().GetWateringCanLevel());
		Assert.Equal(5, c.completedIndexes.Length);
		Assert.True(c.ReadyToBeDone());

		// The panel's done button hands the finished challenge in.
		c.BeDone();
		Assert.True(c.done);
		Assert.Equal(25, WorldManager.I().wildlandsPoints);
		Assert.Equal(0, WorldManager.I().wildlandsLevel);
		Assert.True(WildlandsChallenge.NoChallenge());
	}

	static ContainedText Contained(GameObject parent, string name)
	{
		ContainedText c = World.Child<ContainedText>(parent, name);
		c.container = c.GetComponent<RectTransform>();
		c.textComponent = World.Child<TMPro.TextMeshProUGUI>(c.gameObject, "tmp");
		return c;
	}

	// J35: with licences on offer, the licensing office kiosk shows today's car (no creature holds a
	// permit, so a notice comes first); short of money the buy is refused; with the fee in hand
	// the confirmed buy plays the delivery and the car lands in the inventory, the fee spent.
	[Fact]
	public void J35_KioskSellsTodaysCarForItsFee()
	{
		NewGame();
		World.RegisterPanel<UI_InfoDialog>((root, dialog) => dialog.text = World.Child<TMPro.TextMeshProUGUI>(root, "text"));
		World.RegisterPanel<UI_DMVKiosk>(delegate(GameObject root, UI_DMVKiosk panel)
		{
			panel.nameOfOobmobile = new TMPro.TMP_Text[] { World.Child<TMPro.TextMeshProUGUI>(root, "name") };
			panel.price = World.Child<TMPro.TextMeshProUGUI>(root, "price");
		});
		World.RegisterPanel<UI_ConfirmationDialog>(delegate(GameObject root, UI_ConfirmationDialog panel)
		{
			panel.text = World.Child<TMPro.TextMeshProUGUI>(root, "text");
			panel.box = World.Child<RectTransform>(root, "box");
			panel.yesBtn = Contained(root, "yes");
			panel.noBtn = Contained(root, "no");
		});
		AssetRegistry.RegisterPrefab("Assets/Prefabs/Oobmobiles/Oobmobile.prefab", delegate(GameObject car)
		{
			car.AddComponent<Oobmobile>();
			World.Child<MeshRenderer>(car, "body");
		});
		AlertPanel();
		QuestManager.I().licensesAvailableOnDay = 1;
		EnterLevel(SceneTag.dmvOffice, delegate
		{
			new GameObject("alarm").AddComponent<FactoryAlarm>();
			GameObject go = new GameObject("kiosk", typeof(MeshRenderer));
			DMVKiosk k = go.AddComponent<DMVKiosk>();
			go.AddComponent<Interactable>().interactor = k;
			k.carMaterial = go.GetComponent<MeshRenderer>();
			k.carMaterial.sharedMaterial = new Material((Shader)null) { name = "screen" };
			k.camTarget = World.Child<Transform>(go, "camTarget");
			k.renderCarPos = World.Child<Transform>(go, "renderCarPos");
			k.animHook = World.Child<Transform>(go, "animHook");
			k.waitHook = World.Child<Transform>(go, "waitHook");
			k.carDoor = World.Child<Transform>(go, "carDoor");
			foreach (string part in new[] { "spawn", "carTo", "camHook1", "camHook2", "shutter" })
				World.Child<Transform>(k.carDoor.gameObject, part);
			k.cs = k.cs1 = k.cs2 = k.cs3 = AssetRegistry.Load<CameraSetting>("Assets/Data/Cameras/default.asset");
		});
		DMVKiosk kiosk = Object.FindObjectOfType<DMVKiosk>();
		CollectableItem car = kiosk.TodaysOobmobile();
		Assert.Same(AssetRegistry.Load<OobletAccessory>("Assets/Data/Items/Oobmobile.asset"), car);
		int fee = car.BuyPrice();

		Press(kiosk);
		Assert.Contains("permit", UI_InfoDialog.instance.text.text);
		Host.RunFrames(20);
		UI_InfoDialog.instance.Done(); // the player confirms the notice; its close opens the kiosk
		Assert.True(Host.RunUntil(() => UI_DMVKiosk.instance != null && !UI_DMVKiosk.instance.closing, 300));
		Assert.Equal(fee.ToString(), UI_DMVKiosk.instance.price.text);

		int money = InventoryManager.I().money;
		Assert.True(money < fee);
		UI_DMVKiosk.instance.BuyBtn();
		Assert.Equal(UI_Purchase_New2.cantAfford.ToString(), UI_InfoDialog.instance.text.text);
		Assert.Equal(0, InventoryManager.PlayerInv().NumberOfThisItem(car));

		InventoryManager.I().money = fee + 50; // the player comes back with the fee
		UI_DMVKiosk.instance.BuyBtn();
		UI_ConfirmationDialog.instance.Yes();
		Assert.True(Host.RunUntil(() => InventoryManager.PlayerInv().NumberOfThisItem(car) == 1, 1500));
		Assert.Equal(50, InventoryManager.I().money);
		Assert.True(Host.RunUntil(() => GameManager.I().InNormalState(), 60));
	}

	// J30: the day's herd from the scene data (nullwhereTrail's SceneInfo) walks the level as a herder;
	// standing by it, the player's button opens the challenge popup naming the species and its
	// favourite food; without the food the confirm button is refused, and cancelling gives back
	// normal play.
	[Fact]
	public void J30_HerdChallengePopupAsksForTheFavouriteFood()
	{
		NewGame();
		Own(OobletStats.Status.following);
		World.RegisterPanel<UI_OobletChallengePopup2>(delegate(GameObject root, UI_OobletChallengePopup2 popup)
		{
			popup.msg = World.Child<TMPro.TextMeshProUGUI>(root, "msg").gameObject.AddComponent<NewScrollingText>();
			popup.itemList = World.Child<ListBehaviourHandler>(root, "items");
			popup.itemList.selectFirstItem = false;
			popup.itemList.uiList = popup.itemList.gameObject.AddComponent<UI_List>();
			GameObject row = World.Child<RectTransform>(popup.itemList.gameObject, "row").gameObject;
			World.Child<UnityEngine.UI.Image>(row, "icon");
			World.Child<RectTransform>(row, "check");
			popup.itemList.uiList.sourceItem = row;
			popup.uiRoot = World.Child<RectTransform>(root, "uiRoot");
			popup.itemNeedDesc = World.Child<TMPro.TextMeshProUGUI>(root, "need");
			popup.itemHaveDesc = World.Child<TMPro.TextMeshProUGUI>(root, "have");
			popup.danceDmandsHeader = World.Child<TMPro.TextMeshProUGUI>(root, "header");
			popup.canvas = root.GetComponent<Canvas>();
		});
		AlertPanel();
		World.RegisterPanel<UI_ErrorTip>(delegate(GameObject root, UI_ErrorTip tip)
		{
			tip.textContainer = Contained(root, "text");
			tip.textContainer.gameObject.AddComponent<NewNewTest>();
		});
		AssetRegistry.RegisterPrefab("Assets/Prefabs/FX/poof.prefab", go => go.AddComponent<ParticleSystem>());
		EnterLevel(SceneTag.nullwhereTrail);
		SimpleHerder herder = Object.FindObjectOfType<SimpleHerder>();
		Assert.NotNull(herder);
		Assert.Equal(OobletSpecies.shrumbo, herder.herd.ooblets[0].oobletType.species);
		Player.instance.Teleport(herder.transform.position + new Vector3(1, 0, 0), Quaternion.identity);
		Assert.True(Host.RunUntil(() => herder.CanBeInteractedWith(), 120));

		Press(herder);
		UI_OobletChallengePopup2 popup = UI_OobletChallengePopup2.instance;
		Assert.NotNull(popup);
		Assert.Contains("Shrumbo", popup.msg.GetComponent<TMPro.TMP_Text>().text);
		Assert.False(GameManager.I().InNormalState());
		Assert.Contains("(you have", popup.itemHaveDesc.text);

		// Without the favourite food the confirm button is refused with a tip.
		Confirm();
		Assert.Equal("You don't have the items!", UI_ErrorTip.instance.textContainer.textComponent.text);
		Assert.False(popup.closing);
		// Cancelling gives the player back normal play and the herder goes back to wandering.
		popup.CloseThisPanel(true);
		Host.RunFrames(2);
		Assert.Equal(GameManager.GameState.normal, GameManager.I().currentState);
	}

	// J30: the day-end re-roll gives the trail its herd from the scene data; winning against a
	// wild creature gives the seed of its species, a creature bulb; the grown bulb becomes a
	// roster creature of the bulb's rarity. (Rules under the reward and harvest; not from a battle.)
	[Fact]
	public void J30_DefeatedCreatureGivesItsBulbSeed()
	{
		NewGame();
		RegionLog.ResetHerds_STATIC(); // the day-end re-roll of every region's herds
		RegionLog region = RegionLog.Get(SceneTag.nullwhereTrail);
		Assert.Single(region.herdLogs);
		OobletStats wild = region.herdLogs[0].ooblets[0];
		Assert.Equal(OobletSpecies.shrumbo, wild.oobletType.species);
		wild.rarity = OobletSpeciesData.SpeciesVariation.Rarity.common;
		SeedItem seed = wild.GetSeed_PostBattle();
		Assert.Same(OobletLibrary.Get().GetOobletType(OobletSpecies.shrumbo).seed, seed);
		Assert.Equal(WorldItemManager.CropTag.oobletBulb, seed.associatedCrop);
		PlayerOoblet grown = OobletManager.I().MakePlayerOoblet(OobletLibrary.Get().GetOobletType(seed.associatedOoblet).defaultStats[0], true, false, OobletSpeciesData.SpeciesVariation.Rarity.unusual);
		Assert.Equal(OobletSpeciesData.SpeciesVariation.Rarity.unusual, grown.stats.rarity);
		Assert.Contains(grown, OobletManager.I().playerOoblets);
	}

	// J32 (rules under the battle, not from BeginBattle): a level-1 creature's deck, the dealt
	// hand and beats, and the AI picking the strongest move it can afford.
	[Fact]
	public void J32_DeckHandBeatsAndAIPickTheStrongestAffordableMove()
	{
		NewGame();
		PlayerOoblet po = OobletManager.I().MakePlayerOoblet(ShrumboTemplate(), false);
		GameObject body = new GameObject("battler");
		body.AddComponent<OobletController>().stats = po.stats;
		BattleOoblet bo = body.AddComponent<BattleOoblet>();
		BattleHandler.I().battleData = BattleData.Create(new BattlePlan { npcName = NPCName.nobody, plannedOpponents = new BattleableOoblet[0], plannedPlayers = new BattleableOoblet[0] });
		BattleHandler.I().currentTurnID = 1;

		var team = new BattleTeam { ooblets = new[] { bo }, amPlayerTeam = false };
		BattleHandler.I().enemyTeam = team;
		BattleHandler.I().playerTeam = new BattleTeam { ooblets = new BattleOoblet[0], amPlayerTeam = true };
		team.CreateDeck(1, true, NPCName.nobody);
		// Level-1 creature: only its first card is unlocked, plus the shared set's card.
		Assert.Equal(2, team.deck.Count);
		team.DealHand(2, 5);
		Assert.Equal(2, team.hand.Count);
		Assert.Equal(2, team.beats);

		List<MoveInBattle> canDo = BattleEnemyAI.GetCanDoMoves(team.hand, team.beats);
		MoveInBattle best = BattleEnemyAI.GetMostPowerfulPep(canDo);
		Assert.Equal("Shimmy", best.move.visualName);
		team.DepleteActionPoints(best.GetBeatsCost());
		team.ConsumeMove(best);
		Assert.Equal(0, team.beats);
		Assert.DoesNotContain(best, team.hand);
		// No beats left: the remaining card can't be afforded.
		Assert.Empty(BattleEnemyAI.GetCanDoMoves(team.hand, team.beats));
	}

	// J33 (rules, not from the ledger): only tournament battles advance the stages; a loss is kept.
	[Fact]
	public void J33_TournamentStagesAdvanceOnTournamentResultsOnly()
	{
		NewGame();
		WorldManager.I().todaysTournament = new Tournament { isNotNull = true, state = new[] { -1, -1, -1 }, battleWhom = new NPCName[3] };
		Tournament t = Tournament.Get();
		Assert.Equal(0, t.NextBattle());
		Tournament.ReturnedFromBattle(BattlePlan.BattleType.voluntaryWild, true);
		Assert.Equal(0, t.NextBattle());
		Tournament.ReturnedFromBattle(BattlePlan.BattleType.tournament, true);
		Assert.Equal(1, t.NextBattle());
		Assert.False(t.lostABattle);
		Tournament.ReturnedFromBattle(BattlePlan.BattleType.tournament, false);
		Assert.True(t.lostABattle);
		Assert.Equal(new[] { 1, 0, -1 }, t.state);
	}

	// J35 (rule the counter's creature picker greys by): a permit needs level 10 and no permit yet.
	[Fact]
	public void J35_PermitNeedsLevelTenAndNoPermitYet()
	{
		NewGame();
		OobletStats stats = OobletManager.I().MakePlayerOoblet(ShrumboTemplate(), true).stats;
		Assert.Equal(1, DMVCounter.UnlicenseableReason(stats));
		stats.level = 10;
		Assert.Equal(0, DMVCounter.UnlicenseableReason(stats));
		Assert.False(DMVKiosk.OobletHasLicense(stats));
		stats.hasDrivingPermit = true;
		Assert.Equal(2, DMVCounter.UnlicenseableReason(stats));
		Assert.True(DMVKiosk.OobletHasLicense(stats));
	}
}
