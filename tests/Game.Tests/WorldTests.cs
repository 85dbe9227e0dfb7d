using UnityEngine;
using Xunit;

/// <summary>J14–J19: clock and weather, sleep and day summary, scene travel, world map, interaction, energy.</summary>
[Collection("engine")]
public class WorldTests
{
	static GameManager Start()
	{
		World.NewGame();
		World.RegisterAudioSources();
		return GameManager.I();
	}

	/// <summary>Walks in from the farm road (as the menu's new game walks in), so a player stands in town.</summary>
	static GameManager InTown()
	{
		GameManager gm = Start();
		RegisterTownAndShop();
		gm.sceneTransition = new SceneTransition(SceneTag.newBadgetown_whitebox, 0.4f, 0.4f, SceneTransition.TravelMode.walk);
		gm.BeginLoadScene();
		Assert.True(Host.RunUntil(() => gm.InNormalState() && gm.sceneTransition == null, 600));
		return gm;
	}

	/// <summary>A scene object carrying an interactable component, as a placed prefab would.</summary>
	static Interactable Target<T>(out T interactor) where T : MonoBehaviour
	{
		GameObject go = new GameObject(typeof(T).Name);
		interactor = go.AddComponent<T>();
		Interactable interactable = go.AddComponent<Interactable>();
		interactable.interactor = interactor;
		return interactable;
	}

	// J14: frames drive GameManager.Update -> Ticker -> Tick; crossing midnight runs NewDay.
	[Fact]
	public void FramesAdvanceTheClockAndMidnightRollsTheDay()
	{
		GameManager gm = Start();
		int start = gm.timeOfDayInTicks;
		Host.RunFrames(40, 0.25f); // 10 s of game time at DataLibrary.timeBetweenTicks = 1 s per tick
		Assert.InRange(gm.timeOfDayInTicks - start, 9, 11);

		int day = gm.day;
		GameManager.DayTag today = gm.todayTag, tomorrow = gm.tomorrowTag;
		int history = gm.historicalDays.Count;
		gm.SkipToMidnight();
		Assert.Equal(day + 1, gm.day);
		Assert.Equal(0, gm.timeOfDayInTicks);
		Assert.Equal(today, gm.yesterdayTag);
		Assert.Equal(tomorrow, gm.todayTag);
		Assert.NotEqual(GameManager.DayTag.unknown, gm.tomorrowTag);
		Assert.Equal(history + 1, gm.historicalDays.Count);
	}

	// J14 rules: two wet days never come in a row; the clock stands still outside normal play.
	[Fact]
	public void WeatherAndTickRules()
	{
		GameManager gm = Start();
		for (int i = 0; i < 10; i++)
		{
			gm.tomorrowTag = GameManager.DayTag.stormy;
			gm.NewDay();
			Assert.Equal(GameManager.DayTag.stormy, gm.todayTag);
			Assert.NotEqual(GameManager.DayTag.rainy, gm.tomorrowTag);
			Assert.NotEqual(GameManager.DayTag.stormy, gm.tomorrowTag);
		}

		int t = gm.timeOfDayInTicks;
		gm.TransitionState(GameManager.GameState.cutscene);
		Host.RunFrames(10, 0.5f);
		Assert.Equal(t, gm.timeOfDayInTicks);

		gm.TransitionState(GameManager.GameState.normal);
		MetaManager.I().EnterState(MetaManager.MetaManagerState.none);
		gm.OneTick();
		Assert.Equal(t, gm.timeOfDayInTicks);
	}

	// J15: the bed picks the sleep the hour calls for; at night the context button on it asks
	// "Sleep until morning?", yes walks the player into bed, and sleep ticks to morning. The night
	// ends in the day summary: each stat row turns the day's logged actions into XP, enough XP
	// levels the player up (level-up panel), then the creature summary closes the chain and the
	// game wakes on the next day with full energy and the day's statistics cleared.
	[Fact]
	public void BedSleepsThroughTheNightAndTheDaySummaryTurnsTheDaysActionsIntoXP()
	{
		GameManager gm = InTown();
		Controls();
		World.RegisterDaySummaryPanels();
		InventoryManager inv = InventoryManager.I();
		Interactable bed = Bed();
		Stats.Statistics stats = Stats.Statistics.I();
		stats.LogAction(Stats.ActionType.moneyEarned, 120);
		stats.LogAction(Stats.ActionType.winBattle, 3);
		int level = inv.PlayerLevel;
		inv.playerXP = 0;

		PlayerInteraction noon = new PlayerInteraction(bed, null, 0);
		gm.FastTickUntil(12 * 60);
		noon.DetermineAction();
		Assert.Equal("NotSleepyDialog", noon.GetActionString(false));

		gm.FastTickUntil(22 * 60);
		PlayerInteraction night = new PlayerInteraction(bed, null, 0);
		night.DetermineAction();
		Assert.Equal("ConfirmSleepWell", night.GetActionString(false));

		int day = gm.day;
		inv.SetEnergy(300);
		// A full night's sleep in bed (BeginSleepWell) marks the night for a summary.
		GoToBed(bed);
		Assert.True(Host.RunUntil(() => UI_DaySummary.instance != null, 2000));
		Assert.Equal(6 * 60, gm.timeOfDayInTicks);
		Assert.False(gm.InNormalState());

		// 120 gummies at 1 xp + 3 battles at 10 xp = 150 xp: level 1's cap (100) is passed.
		Assert.True(Host.RunUntil(() => UI_DaySummary.instance.doneTooltip.activeSelf, 1200));
		Assert.Equal(level + 1, inv.PlayerLevel);
		Assert.Equal(50, inv.playerXP);
		World.Press(RewiredConsts.Action.Select);
		Assert.True(Host.RunUntil(() => UI_PlayerLevelUp.instance != null, 60));
		Assert.Empty(stats.loggedActionsSinceSleep);
		Assert.Equal(120, stats.GetCountOfAction(Stats.ActionType.moneyEarned));

		Host.RunUntil(() => !UI_PlayerLevelUp.instance.opening, 120);
		UI_PlayerLevelUp.instance.DoneBtn();
		Assert.True(Host.RunUntil(() => UI_OobletSummary.instance != null && !UI_OobletSummary.instance.opening, 120));
		UI_OobletSummary.instance.DoneBtn();
		Assert.True(Host.RunUntil(() => gm.InNormalState(), 2000));
		Assert.Equal(day + 1, gm.day);
		Assert.Equal(6 * 60, gm.timeOfDayInTicks);
		Assert.Equal(NumberLibrary.PlayerCharacterProperties.EnergyCap(), inv.currentPlayerEnergy);
		Assert.Equal(0, inv.timeSinceSlept);
	}

	/// <summary>
	/// A bed a few steps ahead of the player, as its prefab lays it out: SleeperBed with one sleep
	/// hook (where the player lies, gets up, ends up) and the confirmation dialog it asks through.
	/// </summary>
	static Interactable Bed()
	{
		World.RegisterConfirmationDialog();
		Interactable bed = Target(out SleeperBed sleeper);
		bed.transform.position = Player.instance.transform.position + Player.instance.transform.forward * 2.5f;
		Transform Hook(string name, float x)
		{
			Transform hook = World.Child<Transform>(bed.gameObject, name);
			hook.localPosition = new Vector3(x, 0, 0);
			return hook;
		}
		sleeper.hooks = new[] { new SleeperBed.SleepHook { sleepHook = Hook("sleep", 0), wakeupHook = Hook("wakeup", 1), finalPositionHook = Hook("final", 1.5f) } };
		return bed;
	}

	/// <summary>The context button on the bed, then yes to "Sleep until morning?" (its yes button).</summary>
	static void GoToBed(Interactable bed)
	{
		ContextButtonOn(bed);
		Assert.True(Host.RunUntil(() => UI_ConfirmationDialog.instance != null && !UI_ConfirmationDialog.instance.opening, 600));
		UI_ConfirmationDialog.instance.Yes();
	}

	// J15: statistics log lifetime and since-sleep counts.
	[Fact]
	public void StatisticsLogAndSumActions()
	{
		Start();
		Stats.Statistics stats = Stats.Statistics.I();
		stats.LogAction(Stats.ActionType.tileTilled);
		stats.LogAction(Stats.ActionType.tileTilled, 2);
		Assert.Equal(3, stats.GetCountOfAction(Stats.ActionType.tileTilled));
		Assert.Equal(3, stats.GetCountOfAction_SinceSleep(Stats.ActionType.tileTilled));
		Assert.Equal(0, stats.GetCountOfAction(Stats.ActionType.tookNap));
	}

	// J19: eating a harvested plamp from the inventory's context menu ("eat") raises energy and
	// slots its timed effect that ticks down with the clock.
	[Fact]
	public void EatingRestoresEnergyAndSlotsATimedEffect()
	{
		GameManager gm = Start();
		UI_Inventory page = InventoryPage();
		InventoryManager inv = InventoryManager.I();
		HarvestedItem plamp = (HarvestedItem)FullItemLibrary.Get().GetItemByUUID("item-plamp");
		InventoryManager.PlayerInv().Add(plamp, 2);
		InventoryCell cell = InventoryManager.PlayerInv().GetCellContainingItem(plamp);
		inv.SetEnergy(100);

		page.RightClickCell(InventoryManager.PlayerInv().GetCellIndexContainingItem(plamp.referenceUUID), null);
		Host.Frame();
		int eat = System.Array.IndexOf(MenuEntries(), UI_ContextMenu.eatBtn.ToString());
		Assert.True(eat >= 0);
		UI_ContextMenu.instance.lbh.Submit(UI_ContextMenu.instance.lbh.uiList.items[eat]);
		Assert.True(Host.RunUntil(() => UI_ContextMenu.instance == null, 120));
		Assert.Equal(150, inv.currentPlayerEnergy);
		Assert.Equal(1, cell.amt);
		HarvestedItem.PlayerEffect effect = inv.playerEffectSlots[(int)HarvestedItem.ItemConsumeEffect.incRunSpeed];
		Assert.Equal(30, effect.duration);

		gm.FastTickForward(10);
		Assert.Equal(20, effect.duration);

		// Energy never rises past the cap.
		inv.SetEnergyByDelta(100000);
		Assert.Equal(NumberLibrary.PlayerEnergySize(), (int)inv.currentPlayerEnergy);
	}

	// J19 refusal: the inventory's context menu offers "eat" only for items tagged as food: a
	// trinket's menu has no eat entry. The right-click reaches the inventory page as its list
	// hands it on.
	[Fact]
	public void InventoryMenuRefusesToEatWhatIsNotFood()
	{
		Start();
		UI_Inventory page = InventoryPage();
		CollectableItem trinket = AssetRegistry.Load<CollectableItem>("Assets/Data/Items/Trinket.asset");
		InventoryManager.PlayerInv().Add(trinket, 2);

		page.RightClickCell(InventoryManager.PlayerInv().GetCellIndexContainingItem(trinket.referenceUUID), null);
		Host.Frame();
		Assert.DoesNotContain(UI_ContextMenu.eatBtn.ToString(), MenuEntries());
		Assert.Contains(UI_ContextMenu.deleteBtn.ToString(), MenuEntries());
	}

	/// <summary>
	/// The book open with its inventory page, and the context menu the page's cells open. The page
	/// object stays inactive, since its per-frame player preview needs the UI copy of the player
	/// that is not built here.
	/// </summary>
	static UI_Inventory InventoryPage()
	{
		World.RegisterBook();
		UIManager.I().GetPanel<UI_GrumboireModal>(); // the book the page is in
		World.RegisterPanel<UI_ContextMenu>((root, menu) =>
		{
			menu.title = World.Child<TMPro.TextMeshProUGUI>(root, "title");
			menu.lbh = World.List(root, "entries", row => World.Child<TMPro.TextMeshProUGUI>(World.Child<UnityEngine.UI.Button>(row, "btn").gameObject, "label"));
			menu.lbh.selectFirstItem = true;
		});
		World.RegisterPanel<UI_SleepyDarkener>(); // low energy darkens the screen
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>(); // as every scene holds
		GameObject pageObject = new GameObject("inventoryPage");
		pageObject.SetActive(false);
		return pageObject.AddComponent<UI_Inventory>();
	}

	/// <summary>The labels of the open context menu's entries.</summary>
	static string[] MenuEntries()
	{
		return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(
			System.Linq.Enumerable.Where(UI_ContextMenu.instance.lbh.uiList.items, i => i.activeSelf),
			i => i.GetComponentInChildren<TMPro.TMP_Text>().text));
	}

	// J17: in town the player and a follower board the balloon (LanderBalloon -> everyone on board
	// -> the world map); choosing Mamoonia flies the map balloon there, "Set sail!" departs, the
	// balloon scene change loads Mamoonia and the balloon lands at its station, where the player
	// and the follower get off at the entrance from town and play resumes.
	[Fact]
	public void WorldMapSendsTheBalloonToTheChosenStation()
	{
		GameManager gm = Start();
		RegisterBalloonWorld();
		// A creature of the roster follows the player (its prefab as a creature's is laid out).
		World.RegisterShrumbo();
		PlayerOoblet follower = OobletManager.I().MakePlayerOoblet(OobletLibrary.Get().GetOobletType(OobletSpecies.shrumbo).defaultStats[0], true);
		follower.stats.status = OobletStats.Status.following;
		gm.sceneTransition = new SceneTransition(SceneTag.newBadgetown_whitebox, 0.4f, 0.4f, SceneTransition.TravelMode.walk);
		gm.BeginLoadScene();
		Assert.True(Host.RunUntil(() => gm.InNormalState() && gm.sceneTransition == null, 600));
		Assert.NotNull(follower.FollowBaby);
		WorldManager.I().scenesWeveBeenIn[(int)SceneTag.mamoonia] = true; // been there before
		// The pilot waits at the landing spot (the balloon project's scene hook puts him there).
		WorldManager.I().InstanceNPC(NPCName.gimble, GameObject.Find("balloonSpot_mustBePresentInBalloonScenes").transform, false, false);

		// Before the town's tower is built Mamoonia is not on the map; closing the map lets
		// everyone off again.
		TownProjectState.Get(TownProjects.TownProjectTag.mamooniaTower).status = TownProjects.TownProjectStatus.done;
		Object.FindObjectOfType<LanderBalloon>().UseBalloon(null);
		Assert.True(Host.RunUntil(() => UI_WorldMap.instance != null && !UI_WorldMap.instance.opening, 1200));
		Assert.False(UI_WorldMap.instance.transform.Find("places/mamoonia").gameObject.activeSelf);
		UI_WorldMap.instance.BeginClose();
		Assert.True(Host.RunUntil(() => gm.InNormalState() && Player.instance.transform.parent == null, 1200));

		TownProjectState.Get(TownProjects.TownProjectTag.badgetownOobnetTower).status = TownProjects.TownProjectStatus.done;
		Object.FindObjectOfType<LanderBalloon>().UseBalloon(null);
		Assert.True(Host.RunUntil(() => UI_WorldMap.instance != null && !UI_WorldMap.instance.opening, 1200));
		Assert.True(UI_WorldMap.instance.transform.Find("places/mamoonia").gameObject.activeSelf);
		Transform balloon = Object.FindObjectOfType<HotAirBalloonCaller>().Balloon().transform;
		Assert.Same(balloon.Find("playerStand"), Player.instance.transform.parent);
		FollowBaby boarded = follower.FollowBaby;
		Assert.Same(balloon.Find("oobletStand/hk"), boarded.transform.parent);

		ListBehaviourHandler places = UI_WorldMap.instance.GetComponentInChildren<ListBehaviourHandler>();
		GameObject mamoonia = System.Array.Find(places.uiList.items, i => i.GetComponent<UI_WorldMapLocation>().location == SceneTag.mamoonia);
		places.Submit(mamoonia);
		UnityEngine.UI.Button sail = UI_WorldMap.instance.transform.Find("travel/btn").GetComponent<UnityEngine.UI.Button>();
		Host.RunFrames(5);
		sail.onClick.Invoke();
		Assert.True(Host.RunUntil(() => gm.currentScene == SceneTag.mamoonia, 1200));
		Assert.True(Host.RunUntil(() => gm.InNormalState() && Player.instance.transform.parent == null, 1200));
		Assert.Equal("mamoonia", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.True(UI_WorldMap.instance == null);
		Assert.InRange(Vector3.Distance(Player.instance.transform.position, new Vector3(30, 0, 0)), 0f, 6f);
		// The follower travelled too: made anew in Mamoonia, off the balloon at its landing spot, following.
		Assert.True(boarded == null);
		FollowBaby landed = follower.FollowBaby;
		Assert.NotNull(landed);
		Assert.Equal("mamoonia", landed.gameObject.scene.name);
		Assert.Null(landed.transform.parent);
		Assert.True(landed.doFollow);
		Assert.InRange(Vector3.Distance(landed.transform.position, new Vector3(30, 0, -4)), 0f, 3f);

		// With the pilot away from the station, the follower still walks aboard with the player.
		NPCStatus.Get(NPCName.gimble).DestroyNPCInScene();
		Object.FindObjectOfType<LanderBalloon>().UseBalloon(null);
		Assert.True(Host.RunUntil(() => UI_WorldMap.instance != null && !UI_WorldMap.instance.opening, 1200));
		Assert.Same(Object.FindObjectOfType<HotAirBalloonCaller>().Balloon().transform.Find("oobletStand/hk"), landed.transform.parent);
	}

	/// <summary>
	/// The balloon world: the balloon prefab (stands, way in, door), the pilot's prefab, the world
	/// map panel (a travel button, the map's places: town and Mamoonia) and the two balloon stations
	/// (town, Mamoonia) with the caller, the lander and the landing spot.
	/// </summary>
	static void RegisterBalloonWorld()
	{
		World.RegisterFader();
		World.RegisterPlayer();
		AssetRegistry.RegisterPrefab("Assets/Prefabs/Balloon.prefab", root =>
		{
			World.Child<Transform>(root, "npcStand");
			World.Child<Transform>(root, "playerStand");
			World.Child<Transform>(World.Child<Transform>(root, "oobletStand").gameObject, "hk");
			World.Child<Transform>(root, "goIn").localPosition = new Vector3(0, 0, -2);
			World.Child<UnityEngine.AI.NavMeshObstacle>(World.Child<Transform>(root, "balloonDoor").gameObject, "vis");
		});
		World.RegisterNPC(NPCName.gimble);
		World.RegisterPanel<UI_WorldMap>((root, map) =>
		{
			void Set(string field, object value) => World.Fill(map, field, value);
			GameObject travel = World.Child<Animator>(root, "travel").gameObject;
			World.Child<UnityEngine.UI.Button>(travel, "btn");
			Set("btnTravel", travel);
			Set("rootGrp", World.Child<CanvasGroup>(root, "root"));
			Set("mapGrp", World.Child<CanvasGroup>(root, "map"));
			Set("lineRenderer", World.Child<LineRenderer>(root, "line"));
			Set("pathRoot", World.Child<RectTransform>(root, "path"));
			Set("balloonRoot", World.Child<RectTransform>(root, "balloon"));
			Set("balloonUpgrade0", World.Child<UnityEngine.UI.Image>(root, "balloon0"));
			Set("balloonUpgrade1", World.Child<UnityEngine.UI.Image>(root, "balloon1"));
			foreach (string fog in new[] { "badgetownFog", "mamooniaFog", "nullwhereFog", "dirigibleFog", "portforwardFog", "pantsabearHillFog", "tippyTopFog" })
				Set(fog, new UI_WorldMap.RegionContext { disable = new CanvasGroup[0], fogGrp = new CanvasGroup[0] });
			foreach (string sound in new[] { "travelSound", "openSound", "submitSound", "closeSound" })
				Set(sound, new AudioProperties { disable = true });
			ListBehaviourHandler places = World.Child<ListBehaviourHandler>(root, "places");
			places.selectFirstItem = false;
			places.uiList = places.gameObject.AddComponent<UI_List>();
			Set("staticLocationsList", places);
			(SceneTag, Vector3)[] spots = { (SceneTag.newBadgetown_whitebox, Vector3.zero), (SceneTag.mamoonia, new Vector3(2, 1, 0)) };
			foreach (var (tag, at) in spots)
			{
				UI_WorldMapLocation place = World.Child<UI_WorldMapLocation>(places.gameObject, tag.ToString());
				place.location = tag;
				place.balloonLocation = World.Child<RectTransform>(place.gameObject, "balloonHere");
				place.balloonLocation.localPosition = at;
				World.Child<RectTransform>(place.gameObject, "hover");
				ContainedText name = World.Child<ContainedText>(place.gameObject, "name");
				name.container = name.GetComponent<RectTransform>();
				name.textComponent = World.Child<TMPro.TextMeshProUGUI>(name.gameObject, "tmp");
			}
		});
		void Station(SceneTag from, Vector3 at)
		{
			GameObject station = new GameObject("balloonStation");
			station.transform.position = at;
			HotAirBalloonCaller caller = station.AddComponent<HotAirBalloonCaller>();
			caller.balloonStart = World.Child<Transform>(station, "balloonStart");
			caller.balloonStart.localPosition = new Vector3(0, 30, 0);
			caller.balloon_groundTarget = World.Child<Transform>(station, "groundTarget");
			caller.curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
			caller.lowerTime = 2f;
			caller.time1 = 1f;
			station.AddComponent<LanderBalloon>();
			World.Child<Transform>(station, "balloonSpot_mustBePresentInBalloonScenes").localPosition = new Vector3(0, 0, -4);
			World.SceneLighting();
		}
		World.RegisterLevel("newBadgetown_whitebox", _ => Station(SceneTag.mamoonia, new Vector3(10, 0, 0)),
			(SceneTag.playerFarm, new Vector3(-20, 0, 0)), (SceneTag.mamoonia, new Vector3(10, 0, -4)));
		World.RegisterLevel("mamoonia", _ => Station(SceneTag.newBadgetown_whitebox, new Vector3(30, 0, 0)),
			(SceneTag.newBadgetown_whitebox, new Vector3(30, 0, -4)));
	}

	/// <summary>
	/// The town and the seed shop as levels: each has its camera rig and SceneData with an entrance
	/// from the other; the town holds the shop door (DoorToScene with its walk-in points) up the
	/// road from the farm's entrance.
	/// </summary>
	static void RegisterTownAndShop()
	{
		World.RegisterFader();
		World.RegisterPlayer();
		World.RegisterLevel("newBadgetown_whitebox", delegate
		{
			GameObject door = new GameObject("door_seedShop");
			door.transform.position = new Vector3(-20, 0, 10);
			DoorToScene toShop = door.AddComponent<DoorToScene>();
			door.AddComponent<Interactable>().interactor = toShop;
			toShop.leadsToScene = SceneTag.seedShop;
			toShop.doors = new Door[0];
			toShop.enterFromHere = World.Child<Transform>(door, "enterFromHere");
			toShop.enterFromHere.localPosition = new Vector3(0, 0, -1);
			toShop.goIntoHere = World.Child<Transform>(door, "goIntoHere");
			toShop.goIntoHere.localPosition = new Vector3(0, 0, 1);
		}, (SceneTag.seedShop, new Vector3(-20, 0, 8)), (SceneTag.playerFarm, new Vector3(-20, 0, 0)));
		World.RegisterLevel("seedShop", null, (SceneTag.newBadgetown_whitebox, new Vector3(5, 0, 2)));
	}

	// J16: walking in from the farm loads the town and makes the player at the farm road's
	// entrance; the stick walks the player up the road to the shop door, and the context button
	// on it walks them in and loads the shop.
	[Fact]
	public void DoorWalksThePlayerIntoTheNextScene()
	{
		GameManager gm = InTown();
		Assert.Equal("newBadgetown_whitebox", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.Equal(SceneTag.newBadgetown_whitebox, gm.currentScene);
		Assert.True(Player.HasInstance);
		Assert.InRange(Vector3.Distance(Player.instance.transform.position, new Vector3(-20, 0, 0)), 0f, 3.5f);

		Interactable door = Object.FindObjectOfType<DoorToScene>().GetComponent<Interactable>();
		Rewired.Player pad = Controls();
		pad.SetAxis(RewiredConsts.Action.Vertical, 1f); // up the road until the door is in reach
		Assert.True(Host.RunUntil(() => InputController.I().lookingAt == door, 600));
		pad.SetAxis(RewiredConsts.Action.Vertical, 0f);
		ContextButtonOn(door);
		Assert.True(Host.RunUntil(() => gm.currentScene == SceneTag.seedShop && gm.InNormalState() && gm.sceneTransition == null, 1200));
		Assert.Equal("seedShop", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.Same(SceneData.instance, Object.FindObjectOfType<SceneData>());
		Assert.Equal(1, Stats.Statistics.I().GetCountOfAction(Stats.ActionType.openDoor));
		// The player is made anew at the shop's entrance from the town and walks in along its facing.
		Assert.True(Player.HasInstance);
		Assert.Equal("seedShop", Player.instance.gameObject.scene.name);
		Assert.InRange(Vector3.Distance(Player.instance.transform.position, new Vector3(5, 0, 2)), 0f, 3.5f);
	}

	/// <summary>The player's controls as every scene has them: the prefs the input loop waits for and the scene's EventSystem; the pad of Rewired player 0.</summary>
	static Rewired.Player Controls()
	{
		MetaManager.userPreferences_preLoaded = new MetaManager.UserPreferences().Init();
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
		return InputController.I().Controller();
	}

	// J16: the area triggers (which watch the player's distance to their radii each frame). In
	// town, holding the stick forward walks the player into the farm road's switch radius
	// (AreaTriggerToScene3), which loads the farm and makes the player at its entrance from town.
	// On the farm the player stands inside the way back (AreaTriggerToScene2): walking on inside it
	// and out does not send them back; walking in again, on past its distance, loads the town.
	[Fact]
	public void WalkingIntoAreaTriggersLoadsTheNextScene()
	{
		GameManager gm = InTown();
		World.RegisterLevel("playerFarm", null, (SceneTag.newBadgetown_whitebox, new Vector3(4, 0, 4)));
		Rewired.Player pad = Controls();
		bool InControl() => !Player.instance.HasInteraction() && !InputController.I().playerControlsEscaped;
		Assert.True(Host.RunUntil(InControl, 300));
		AreaTriggerToScene3 road = new GameObject("toFarm").AddComponent<AreaTriggerToScene3>();
		road.leadsToScene = SceneTag.playerFarm;
		road.indicationRadii = new Transform[0];
		Transform radius = World.Child<Transform>(road.gameObject, "switch");
		Vector3 ahead = Camera.main.transform.forward;
		ahead.y = 0;
		radius.position = Player.instance.transform.position + ahead.normalized * 4f;
		radius.localScale = Vector3.one * 3f;
		road.switchRadii = new[] { radius };

		Host.RunFrames(10);
		Assert.Equal(SceneTag.newBadgetown_whitebox, gm.currentScene);
		pad.SetAxis(RewiredConsts.Action.Vertical, 1f);
		Assert.True(Host.RunUntil(() => gm.currentScene == SceneTag.playerFarm, 600));
		pad.SetAxis(RewiredConsts.Action.Vertical, 0f);
		Assert.True(Host.RunUntil(() => gm.InNormalState() && gm.sceneTransition == null, 1200));
		Assert.Equal("playerFarm", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.Equal("playerFarm", Player.instance.gameObject.scene.name);
		Assert.InRange(Vector3.Distance(Player.instance.transform.position, new Vector3(4, 0, 4)), 0f, 3.5f);

		Assert.True(Host.RunUntil(InControl, 300));
		AreaTriggerToScene2 back = new GameObject("toTown").AddComponent<AreaTriggerToScene2>();
		back.leadsToScene = SceneTag.newBadgetown_whitebox;
		back.distanceToTrigger = 1.5f;
		Transform around = World.Child<Transform>(back.gameObject, "radius");
		around.position = Player.instance.transform.position;
		around.localScale = Vector3.one * 4f;
		back.radii = new[] { around };
		pad.SetAxis(RewiredConsts.Action.Vertical, 1f);
		Assert.True(Host.RunUntil(() => Vector3.Distance(around.position, Player.instance.transform.position) > 2.5f, 300));
		Assert.Equal(SceneTag.playerFarm, gm.currentScene);
		pad.SetAxis(RewiredConsts.Action.Vertical, -1f);
		Assert.True(Host.RunUntil(() => gm.currentScene == SceneTag.newBadgetown_whitebox, 600));
		pad.SetAxis(RewiredConsts.Action.Vertical, 0f);
		Assert.True(Host.RunUntil(() => gm.InNormalState() && gm.sceneTransition == null, 1200));
		Assert.InRange(Vector3.Distance(Player.instance.transform.position, new Vector3(-20, 0, 0)), 0f, 3.5f);
	}

	/// <summary>
	/// The pad's first context button pressed for one frame once the input loop's look-at
	/// targeting (the interactables' quad tree, nearest in front within reach) picks `target`
	/// and the player's controls are back (normal play, the fade-in over).
	/// </summary>
	static void ContextButtonOn(Interactable target)
	{
		Assert.True(Host.RunUntil(() => InputController.I().lookingAt == target && !InputController.I().playerControlsEscaped, 200));
		World.Press(RewiredConsts.Action.Context1);
	}

	// J18: the context button on a forageable a few steps ahead: the input loop looks at it, the
	// player walks up to it, the pickup plays, then its action takes the item and spends the
	// action's energy. Too tired, the same button is refused: no item, no energy spent.
	[Fact]
	public void ContextButtonWalksToTheTargetRunsItAndSpendsEnergy()
	{
		GameManager gm = InTown();
		Controls();
		InventoryManager inv = InventoryManager.I();
		HarvestedItem plamp = (HarvestedItem)FullItemLibrary.Get().GetItemByUUID("item-plamp");
		InventoryManager.PlayerInv().Add(plamp, 1); // owned before, so no first-find reward panel
		StaticPickup Grow(Vector3 at)
		{
			var data = new RegionLog.StaticPickupData { pickupType = RegionLog.StaticPickupData.PickupType.justItem, item = plamp, pos = at };
			RegionLog log = RegionLog.Get(SceneTag.newBadgetown_whitebox, true);
			log.staticPickups ??= new System.Collections.Generic.List<RegionLog.StaticPickupData>();
			log.staticPickups.Add(data);
			StaticPickup.Spawn(data, SceneInfo.Get(SceneTag.newBadgetown_whitebox));
			return data.loadedInWorld;
		}
		Vector3 start = Player.instance.transform.position;
		Vector3 ahead = start + Player.instance.transform.forward * 2.5f;
		StaticPickup near = Grow(ahead);
		World.RegisterPanel<UI_SleepyDarkener>();
		World.RegisterItemAlert();
		inv.SetEnergy(500);

		ContextButtonOn(near.GetComponent<Interactable>());
		Assert.True(Host.RunUntil(() => near == null, 600));
		Assert.Equal(1 + plamp.WildQuantity(), InventoryManager.PlayerInv().NumberOfThisItem(plamp));
		Assert.Equal(500 - JobLibrary.Get().energyCost_harvest, inv.currentPlayerEnergy);
		Assert.InRange(Vector3.Distance(Player.instance.transform.position, ahead), 0.5f, 1.5f);
		Assert.False(Player.instance.HasInteraction());

		// Too tired: the player says "I need a nap..." in a thought bubble; confirm ends the line.
		World.RegisterThoughtBubble();
		StaticPickup far = Grow(Player.instance.transform.position + Player.instance.transform.forward * 2.5f);
		inv.SetEnergy(1);
		ContextButtonOn(far.GetComponent<Interactable>());
		Assert.True(Host.RunUntil(() => UI_DialogueBubble_Player.instance != null, 600));
		Assert.Equal(GameManager.GameState.dialogue, gm.currentState);
		Assert.True(Host.RunUntil(() => UI_DialogueBubble_Player.instance.scrollingText.IsComplete(), 600));
		Assert.Equal(TextLibrary.iNeedANap.ToString(), UI_DialogueBubble_Player.instance.scrollingText.GetComponent<TMPro.TMP_Text>().text);
		World.Press(RewiredConsts.Action.Select);
		Assert.True(Host.RunUntil(() => gm.InNormalState() && UI_DialogueBubble_Player.instance == null, 600));
		Assert.False(Player.instance.HasInteraction());
		Assert.True(far != null);
		Assert.Equal(1 + plamp.WildQuantity(), InventoryManager.PlayerInv().NumberOfThisItem(plamp));
		Assert.Equal(1, inv.currentPlayerEnergy);
	}
}
