using System;
using System.Collections.Generic;
using TileStuff;
using UnityEngine;
using UnityEngine.SceneManagement;
using OobSave;
using Object = UnityEngine.Object;
using Xunit;

/// <summary>J30–J36: wild herds and seeds, roster and care, dance battles, tournaments, scanner, licensing office, wildlands.</summary>
[Collection("engine")]
public class CreatureTests
{
	/// <summary>
	/// A new game (World.NewGame) with the scene's event system and the creature prefab the species
	/// data names (prefabs are not in the repository).
	/// </summary>
	static void NewGame()
	{
		World.NewGame();
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
		// The user's preferences, as the menu loads them before a game (the input loop waits for them).
		MetaManager.userPreferences_preLoaded = new MetaManager.UserPreferences().Init();
		World.RegisterShrumbo();
	}

	/// <summary>
	/// A new game that walks into the level `tag` (fade, level load, the player prefab), with
	/// `build` adding the level's own objects; the followers and home buddies load with it.
	/// </summary>
	static GameManager EnterLevel(SceneTag tag, Action<Scene> build = null)
	{
		World.RegisterFader();
		World.RegisterPlayer();
		World.RegisterAudioSources();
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

	static PlayerOoblet Own(OobletStats.Status status, OobletSpeciesData.SpeciesVariation.Rarity rarity = OobletSpeciesData.SpeciesVariation.Rarity.common)
	{
		PlayerOoblet po = OobletManager.I().MakePlayerOoblet(ShrumboTemplate(), true, false, rarity);
		po.stats.status = status;
		return po;
	}

	/// <summary>The confirm button pressed for one frame, as the pad reports it.</summary>
	static void Confirm()
	{
		World.Press(RewiredConsts.Action.Select);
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

		World.Press(buddy, 1);
		Assert.True(Host.RunUntil(() => Stats.Statistics.I().GetCountOfAction(Stats.ActionType.petAnOoblet) == 1, 900));
		Assert.True(gm.InNormalState());

		World.Press(buddy, 0);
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

		// Sent home from its info panel (the grumboire's creature page): on the farm it stays as a home buddy again.
		UI_GrumboireNewOoblets page = GrumboirePage();
		page.ChooseOoblet(po.stats);
		page.oobletInfo.SendHomeBtn();
		Host.Frame();
		Assert.Equal(OobletStats.Status.atHome, po.stats.status);
		Assert.Equal(UI_OobletInfoNew.State.unfocus, page.oobletInfo.state);
		Assert.Equal(0, OobletManager.I().NumberOfFollowBabies());
		Assert.True(po.stats.OC().GetComponent<FollowBaby>() == null);
		Assert.NotNull(po.stats.OC().GetComponent<HomeBuddy>());
	}

	// J31: a gleamy follower (raised from a gleamy bulb: the harvest makes it with the bulb's rarity)
	// walks into the level with the player: the load completes, it follows, and it wears its gleam
	// (a sparkle on each hand and the belly's two effects, on the creature for want of those bones).
	[Fact]
	public void J31_GleamyFollowerWalksIntoTheLevelWithItsGleam()
	{
		NewGame();
		PlayerOoblet po = Own(OobletStats.Status.following, OobletSpeciesData.SpeciesVariation.Rarity.gleamy);
		EnterLevel(SceneTag.playerFarm, scene => new GameObject("tiles").AddComponent<TileInteractor>());
		Assert.True(FadeInFadeOut.TotallyNotBlack()); // the load completed: the screen faded back in
		Assert.Equal(1, OobletManager.I().NumberOfFollowBabies());
		Transform oob = po.stats.OC().transform;
		Assert.NotNull(oob.GetComponent<FollowBaby>());
		GameObject[] fx = OobletLibrary.Get().shinyFX;
		int[] worn = new int[fx.Length];
		foreach (Transform t in oob.GetComponentsInChildren<Transform>())
			for (int i = 0; i < fx.Length; i++)
				if (t.name == fx[i].name + "(Clone)")
					worn[i]++;
		Assert.Equal(new[] { 2, 1, 1, 0 }, worn); // the fourth is the book's (UI) gleam
	}

	/// <summary>A list of rows (one per item) from a row template, as the info panel's prefab lays out its lists.</summary>
	static ListBehaviourHandler RowList(GameObject parent, string name, Action<GameObject> row)
	{
		ListBehaviourHandler lbh = World.Child<ListBehaviourHandler>(parent, name);
		lbh.selectFirstItem = false;
		lbh.uiList = lbh.gameObject.AddComponent<UI_List>();
		GameObject r = World.Child<ListBehaviourHandler_Element>(lbh.gameObject, "row").gameObject;
		row(r);
		lbh.uiList.sourceItem = r;
		return lbh;
	}

	static UI_LinearMeter Meter(GameObject parent, string name)
	{
		UI_LinearMeter m = World.Child<UI_LinearMeter>(parent, name);
		m.meterImg = World.Child<UnityEngine.UI.Image>(m.gameObject, "fill");
		return m;
	}

	static AltButtonJuice2 Button(GameObject parent, string name)
	{
		AltButtonJuice2 b = World.Child<AltButtonJuice2>(parent, name);
		World.Child<TMPro.TextMeshProUGUI>(b.gameObject, "label");
		return b;
	}

	/// <summary>The grumboire's creature page (World.RegisterCreaturePage), opened and filled as the book fills it.</summary>
	static UI_GrumboireNewOoblets GrumboirePage()
	{
		World.RegisterCreaturePage();
		UI_GrumboireNewOoblets page = UIManager.I().GetPanel<UI_GrumboireNewOoblets>();
		page.Init();
		return page;
	}

	// J31: choosing a follower on the grumboire's creature page focuses its info panel; rename opens
	// the on-screen keyboard, whose done keeps the new name (shown on the panel); the accessories
	// button lists the bag's accessories (a car only once the creature holds a permit), and picking
	// one puts it on (out of the bag, into its slot); picking it again takes it off, back to the bag.
	[Fact]
	public void J31_InfoPanelRenamesAndDressesTheCreature()
	{
		NewGame();
		PlayerOoblet po = Own(OobletStats.Status.following);
		World.RegisterKeyboard();
		CarPrefab();
		UI_GrumboireNewOoblets page = GrumboirePage();
		UI_OobletInfoNew info = page.oobletInfo;
		page.ChooseOoblet(po.stats);
		Assert.Equal(UI_OobletInfoNew.State.focus, info.state);

		info.RenameBtn();
		UI_NewOnScreenKeyboard keyboard = UI_NewOnScreenKeyboard.instance;
		Assert.NotNull(keyboard);
		keyboard.inputField.text = "Bloop";
		keyboard.Done();
		Assert.Equal("Bloop", po.stats.NickName);
		Assert.Equal(UI_OobletInfoNew.State.focus, info.state);
		Assert.Equal("Bloop", info.oobletNickname.textComponent.text);

		OobletAccessory car = AssetRegistry.Load<OobletAccessory>("Assets/Data/Items/Oobmobile.asset");
		InventoryManager.PlayerInv().Add(car, 1);
		info.AccessoriesBtn();
		Assert.Equal(UI_OobletInfoNew.State.accessories, info.state);
		ListBehaviourHandler bag = info.accessoriesInInventory.lbh;
		Assert.Empty(bag.uiList.items); // no permit: the car is not offered
		po.stats.hasDrivingPermit = true;
		info.accessoriesInInventory.Refresh();
		bag.uiList.items[0].GetComponent<ListBehaviourHandler_Element>().Click();
		Assert.Contains(car, po.stats.accessories);
		Assert.Same(car, po.stats.WornAccessoryOfType(OobletAccessory.AccessoryType.car));
		Assert.Equal(0, InventoryManager.PlayerInv().NumberOfThisItem(car));

		info.accessories.wornLbh.uiList.items[(int)OobletAccessory.AccessoryType.car].GetComponent<ListBehaviourHandler_Element>().Click();
		Assert.DoesNotContain(car, po.stats.accessories);
		Assert.Equal(1, InventoryManager.PlayerInv().NumberOfThisItem(car));
	}

	static void WildlandsPanels()
	{
		World.RegisterPanel<UI_Wildlands>(delegate(GameObject root, UI_Wildlands w)
		{
			w.challengeHeader = World.Contained(root, "header");
			w.challengeDetails = World.Contained(root, "details");
			w.curLevel = World.Child<TMPro.TextMeshProUGUI>(root, "curLevel");
			w.nextLevel = World.Child<TMPro.TextMeshProUGUI>(root, "nextLevel");
			w.points = World.Child<TMPro.TextMeshProUGUI>(root, "points");
			w.meterSection = World.Child<RectTransform>(root, "meterSection").gameObject;
			w.pointsMeter = Meter(w.meterSection, "meter");
			GameObject buttons = World.Child<RectTransform>(root, "buttons").gameObject;
			w.doneChallengeBtn = Button(World.Child<RectTransform>(buttons, "done").gameObject, "btn");
			w.cancelChallengeBtn = Button(World.Child<RectTransform>(buttons, "cancel").gameObject, "btn");
			w.deposit_lbh = RowList(root, "box", delegate(GameObject row)
			{
				World.Child<UnityEngine.UI.Image>(Button(row, "btn").gameObject, "icon");
			});
			w.challengeContainer = World.Child<RectTransform>(root, "challenge").gameObject;
			w.noChallengeContainer = World.Child<RectTransform>(root, "noChallenge").gameObject;
			World.Contained(w.noChallengeContainer, "text");
			w.ready = World.Child<RectTransform>(root, "ready").gameObject;
			w.checkbox = World.Child<RectTransform>(root, "checkbox").gameObject;
			w.speeeed = 200;
			w.rewardSection = World.Child<RectTransform>(root, "reward").gameObject;
			w.rewardName1 = World.Contained(w.rewardSection, "name1");
			w.rewardName2 = World.Child<TMPro.TextMeshProUGUI>(w.rewardSection, "name2");
			w.rewardSprite = World.Child<UnityEngine.UI.Image>(w.rewardSection, "sprite");
			w.endsSoon = World.Child<RectTransform>(root, "endsSoon").gameObject;
			World.Contained(w.endsSoon, "text");
			w.beginsSoon = World.Child<RectTransform>(root, "beginsSoon").gameObject;
			World.Contained(w.beginsSoon, "text");
			GameObject deposited = World.Child<MyContentSizeFitter>(root, "deposited").gameObject;
			w.oobletList = World.CreatureList(deposited, "list", w);
		});
		World.RegisterPanel<UI_GenericOobletList>(delegate(GameObject root, UI_GenericOobletList panel)
		{
			panel.oobletList = World.Child<UI_GenericOobletListModule>(root, "module");
			panel.oobletList.gameObject.AddComponent<MyContentSizeFitter>();
			panel.oobletList.followBabyList2 = World.CreatureList(panel.oobletList.gameObject, "followBabies", panel);
			panel.oobletList.homebuddyList2 = World.CreatureList(panel.oobletList.gameObject, "homeBuddies", panel);
			panel.oobletList.followBabiesHeader = (RectTransform)World.Contained(panel.oobletList.gameObject, "followBabiesHeader").transform;
			panel.oobletList.homebuddiesHeader = (RectTransform)World.Contained(panel.oobletList.gameObject, "homebuddiesHeader").transform;
			panel.noFollowbabies = World.Child<RectTransform>(root, "noFollowbabies").gameObject;
			panel.cancelButton = World.Child<RectTransform>(root, "cancel").gameObject;
			panel.instructions = World.Child<TMPro.TextMeshProUGUI>(root, "instructions").gameObject;
		});
		World.RegisterConfirmationDialog();
		World.RegisterErrorTip();
		World.RegisterItemAlert();
		AssetRegistry.RegisterPrefab("Assets/Prefabs/FX/poof.prefab", go => go.AddComponent<ParticleSystem>());
	}

	/// <summary>The town's wildlands pod: the deposit interactor by the gate to the wilds (a door the pod opens), its walk-out points and camera.</summary>
	static void WildlandsPod(Scene scene)
	{
		SceneEntrance toWilds = World.Child<SceneEntrance>(GameObject.Find("SceneData").GetComponent<SceneData>().sceneEntrances.gameObject, "sceneEntrance_badgetownWilds");
		toWilds.connectedScene = SceneTag.badgetownWilds;
		World.Child<Transform>(toWilds.gameObject, "player");
		World.Child<Transform>(toWilds.gameObject, "npc");
		GameObject gate = new GameObject("gate_wilds");
		gate.transform.position = new Vector3(0, 0, 12);
		DoorToScene door = gate.AddComponent<DoorToScene>();
		door.leadsToScene = SceneTag.badgetownWilds;
		door.doors = new Door[0];
		GameObject pod = new GameObject("wildlandsPod");
		pod.SetActive(false);
		pod.transform.position = new Vector3(0, 0, 8);
		World.Child<SinPositionAnimator>(pod, "alert");
		OobletDepositInteractor deposit = pod.AddComponent<OobletDepositInteractor>();
		pod.AddComponent<Interactable>().interactor = deposit;
		deposit.oobletFrom = World.Child<Transform>(pod, "oobletFrom");
		deposit.oobletTo = World.Child<Transform>(pod, "oobletTo");
		deposit.oobletTo.localPosition = new Vector3(0, 0, 3);
		deposit.cs1 = deposit.tinstleTaskCam = AssetRegistry.Load<CameraSetting>("Assets/Data/Cameras/default.asset");
		pod.SetActive(true);
	}

	// J36: at the town's wildlands pod the player's button opens the wildlands panel on the day's
	// challenge (deposit an unusual creature); its "add" button lists the followers; choosing the
	// unusual one and confirming walks it out through the gate into the wilds (deposited, out of the
	// roster), the panel reopens, and its done button hands the met challenge in for 25 points,
	// which here fill the level: the level-up popup gives its reward. Keeping no creature is refused.
	[Fact]
	public void J36_PodDepositsACreatureAndTheChallengeIsDone()
	{
		NewGame();
		PlayerOoblet keep = Own(OobletStats.Status.following);
		PlayerOoblet unusual = Own(OobletStats.Status.following, OobletSpeciesData.SpeciesVariation.Rarity.unusual);
		WildlandsPanels();
		World.RegisterDaySummaryPanels(); // the level-up popup
		// The challenge BeginNew picks for the day.
		new WildlandsChallenge().Init(WildlandsChallenge.WildlandsChallengeType.unusualOoblet, false);
		WildlandsChallenge c = QuestManager.I().wildlandsC;
		EnterLevel(SceneTag.newBadgetown_whitebox, WildlandsPod);
		OobletDepositInteractor pod = Object.FindObjectOfType<OobletDepositInteractor>();

		World.Press(pod);
		Assert.True(Host.RunUntil(() => UI_Wildlands.instance != null && !UI_Wildlands.instance.opening, 300));
		Assert.True(c.seen);
		Assert.True(OobletManager.I().wildlandsUIOpened);
		Assert.False(c.ReadyToBeDone());

		UI_Wildlands.instance.Button_AddAnOoblet();
		Assert.True(Host.RunUntil(() => UI_GenericOobletList.instance != null && !UI_GenericOobletList.instance.opening, 300));
		OobletListRenderer followers = UI_GenericOobletList.instance.oobletList.followBabyList2;
		followers.TransformOfOoblet(unusual.stats).GetComponent<ListBehaviourHandler_Element>().Click();
		Assert.True(Host.RunUntil(() => UI_ConfirmationDialog.instance != null && !UI_ConfirmationDialog.instance.opening, 300));
		Assert.Contains(unusual.stats.NickName, UI_ConfirmationDialog.instance.text.text);
		UI_ConfirmationDialog.instance.Yes();
		Assert.True(Host.RunUntil(() => unusual.stats.status == OobletStats.Status.inWildlands, 1200));
		Assert.DoesNotContain(unusual, OobletManager.I().playerOoblets);
		Assert.Contains(unusual.stats, OobletManager.I().depositedOobletsInWildlands);
		Assert.Equal(1, Stats.Statistics.I().GetCountOfAction(Stats.ActionType.depositedAnOoblet));
		Assert.True(Host.RunUntil(() => UI_Wildlands.instance != null && !UI_Wildlands.instance.opening && !UI_Wildlands.instance.closing, 600));
		Assert.True(c.ReadyToBeDone());

		WorldManager.I().wildlandsPoints = 75; // three challenges done before: this one reaches the level's 100
		UI_Wildlands.instance.DoneBtn();
		Assert.True(c.done);
		Assert.Equal(1, WorldManager.I().wildlandsLevel);
		Assert.Equal(0, WorldManager.I().wildlandsPoints);
		// Once the points meter has filled, the level-up popup; closed, it gives the new level's reward (the rare-item alert).
		Assert.True(Host.RunUntil(() => UI_PlayerLevelUp.instance != null && !UI_PlayerLevelUp.instance.opening, 600));
		Assert.Equal("Level 2", UI_PlayerLevelUp.instance.msg.text);
		UI_PlayerLevelUp.instance.DoneBtn();
		Assert.Contains(UIManager.I().alertQueue, a => a.msg == "A rare item can now be found in the Wildlands!");

		// The last creature can't go: the list refuses it with a tip.
		Assert.True(Host.RunUntil(() => UI_PlayerLevelUp.instance == null, 300));
		UI_Wildlands.instance.Button_AddAnOoblet();
		Assert.True(Host.RunUntil(() => UI_GenericOobletList.instance != null && !UI_GenericOobletList.instance.opening && !UI_GenericOobletList.instance.closing, 300));
		UI_GenericOobletList.instance.oobletList.followBabyList2.TransformOfOoblet(keep.stats).GetComponent<ListBehaviourHandler_Element>().Click();
		Assert.NotNull(UI_ErrorTip.instance);
		Assert.True(UI_ConfirmationDialog.instance == null); // no "are you sure" for the last one
		Assert.Contains(keep, OobletManager.I().playerOoblets);
	}

	// J36: at the day's end (the night's day summary, its done button) a wildlands challenge whose
	// last day has come is dropped and the next one begins, running three nights; the next night
	// it is still running and stays.
	[Fact]
	public void J36_DayEndReplacesTheExpiredWildlandsChallenge()
	{
		NewGame();
		World.RegisterAudioSources();
		World.RegisterFader();
		World.RegisterDaySummaryPanels();
		GameManager gm = GameManager.I();
		OobletManager.I().wildlandsUIOpened = true; // the wildlands panel was opened before
		new WildlandsChallenge().Init(WildlandsChallenge.WildlandsChallengeType.unusualOoblet, false);
		WildlandsChallenge old = QuestManager.I().wildlandsC;
		old.endsOnDay = gm.overnightSleepCounter + 1; // tonight is its last
		World.Night();
		WildlandsChallenge next = QuestManager.I().wildlandsC;
		Assert.NotSame(old, next);
		Assert.False(WildlandsChallenge.NoChallenge());
		Assert.Equal(gm.overnightSleepCounter + 3, next.endsOnDay);

		World.Night();
		Assert.Same(next, QuestManager.I().wildlandsC);
	}

	// J34: with the scanner project running and the researcher away, the scanner says she isn't
	// around; once she is in the lab, the scanner calls her over and her work dialogue runs the
	// scan on the first unresearched follower (an unusual one), which records its species and
	// rarity once and pays the unusual rarity's 100 and its unusual figurine. A second visit with
	// nothing new to research gets her refusal: no scan.
	[Fact]
	public void J34_ScannerResearchesTheFollowerOnce()
	{
		NewGame();
		PlayerOoblet po = Own(OobletStats.Status.following, OobletSpeciesData.SpeciesVariation.Rarity.unusual);
		World.RegisterItemAlert();
		World.RegisterPanel<UI_GenericModal>((root, modal) => modal.randomizedColors = new[] { Color.white });
		World.RegisterRewardPanel();
		World.RegisterPanel<UI_InfoDialog>((root, dialog) => dialog.text = World.Child<TMPro.TextMeshProUGUI>(root, "text"));
		World.RegisterNPC(NPCName.rugnolia);
		World.RegisterNPCBubble<UI_DialogueBubble_NPC>();
		EnterLevel(SceneTag.laboratory, delegate
		{
			World.SceneLighting(); // the NPCs count into it
			GameObject go = new GameObject("scanner");
			OobletScanner s = go.AddComponent<OobletScanner>();
			go.AddComponent<Interactable>().interactor = s;
			s.oobletHook = World.Child<Transform>(go, "oobletHook");
			s.oobletHook.localPosition = new Vector3(0, 0, 2);
			s.dialogueHook = World.Child<InteractionHook>(go, "dialogueHook").transform;
			s.dialogueHook.localPosition = new Vector3(2, 0, 0);
			World.Child<Transform>(go, "playerHook");
			s.woosh = World.Child<ParticleSystem>(go, "woosh");
			s.cameraSetting = AssetRegistry.Load<CameraSetting>("Assets/Data/Cameras/default.asset");
		});
		OobletScanner scanner = Object.FindObjectOfType<OobletScanner>();
		Assert.NotNull(po.stats.OC());
		Assert.True(WorldManager.ResearchOoblet.PlayerHasANonResearchedOoblet());

		// The scanner project under way (its start cutscene seen).
		TownProjectState.Get(TownProjects.TownProjectTag.scanner).Status = TownProjects.TownProjectStatus.activeSeen;
		World.Press(scanner);
		Assert.Contains("not around", UI_InfoDialog.instance.text.text);
		UI_InfoDialog.instance.BeginClose();
		Assert.True(Host.RunUntil(() => UI_InfoDialog.instance == null, 300));

		// She comes in (at her desk, as her schedule spawns her); the scanner calls her over to talk.
		GameObject desk = new GameObject("rugnoliaDesk");
		desk.transform.position = new Vector3(4, 0, 0);
		WorldManager.I().InstanceNPC(NPCName.rugnolia, desk.transform, false, false);
		int money = InventoryManager.I().money;
		World.Press(scanner);
		Assert.True(Host.RunUntil(() => UI_DialogueBubble_NPC.instance != null && UI_DialogueBubble_NPC.instance.scrollingText.IsComplete(), 1200));
		Confirm();
		Assert.True(Host.RunUntil(() => Stats.Statistics.I().GetCountOfAction(Stats.ActionType.scanOoblet) == 1, 600));
		WorldManager.ResearchOoblet entry = Assert.Single(WorldManager.I().rugnoliasResearch);
		Assert.Equal(OobletSpecies.shrumbo, entry.species);
		Assert.Equal(OobletSpeciesData.SpeciesVariation.Rarity.unusual, entry.rarity);
		Assert.True(WorldManager.ResearchOoblet.OobletHasBeenResearched(po.stats));
		Assert.False(WorldManager.ResearchOoblet.PlayerHasANonResearchedOoblet());
		Assert.True(po.stats.OC().GetComponent<FollowBaby>().doFollow);
		World.TakeRewards(600); // the money
		Assert.True(Host.RunUntil(() => UI_JunkGet_Simple.instance == null, 300));
		World.TakeRewards(600); // the figurine
		Assert.True(Host.RunUntil(() => GameManager.I().InNormalState(), 600));
		Assert.Equal(money + 100, InventoryManager.I().money);
		Assert.Equal(1, InventoryManager.PlayerInv().NumberOfThisItem(FigurineLibrary.Get().GetFig(OobletSpecies.shrumbo, entry.rarity)));

		// Nothing new to research: her refusal, and no scan.
		World.Press(scanner);
		Assert.True(Host.RunUntil(() => UI_DialogueBubble_NPC.instance != null && UI_DialogueBubble_NPC.instance.scrollingText.IsComplete()
			&& UI_DialogueBubble_NPC.instance.scrollingText.GetComponent<TMPro.TMP_Text>().text == "rugnolia nothing new line", 1200));
		Confirm();
		Assert.True(Host.RunUntil(() => GameManager.I().InNormalState(), 600));
		Assert.Equal(1, Stats.Statistics.I().GetCountOfAction(Stats.ActionType.scanOoblet));
		Assert.Single(WorldManager.I().rugnoliasResearch);
		Assert.Equal(money + 100, InventoryManager.I().money);
	}

	// J36: a water-the-plants wildlands challenge wilts the wilds' plants when the level loads;
	// watering one with the can (10 units each) reaches WildsQuestManager.PlantWatered, which
	// counts it once; when all are watered the challenge is ready to hand in at the pod.
	// With too little water the can refuses.
	[Fact]
	public void J36_WateringTheWiltedWildsPlantsCompletesTheChallenge()
	{
		NewGame();
		World.RegisterFarmingIndicators();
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
			// The spots the creatures deposited in the wildlands stand at.
			GameObject deposited = new GameObject("depositedOobletHooksRoot");
			for (int i = 0; i < 3; i++)
				World.Child<Transform>(deposited, "hook" + i);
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
	}

	/// <summary>The licensing office's alarm: its spinning lamp and light.</summary>
	static void Alarm()
	{
		FactoryAlarm alarm = new GameObject("alarm").AddComponent<FactoryAlarm>();
		alarm.spinny = World.Child<SpinAThing>(alarm.gameObject, "spinny").transform;
		alarm.light = World.Child<Light>(alarm.gameObject, "light");
	}

	/// <summary>The car the data names (Oobmobile.asset's prefab): the car with its driving data, motor sound, seat and collider, and its body.</summary>
	static void CarPrefab()
	{
		AssetRegistry.RegisterPrefab("Assets/Prefabs/Oobmobiles/Oobmobile.prefab", delegate(GameObject car)
		{
			Oobmobile oobmobile = car.AddComponent<Oobmobile>();
			oobmobile.data = AssetRegistry.Load<OobmobileData>("Assets/Data/Oobmobiles/OobmobileData.asset");
			oobmobile.motorSound = AssetRegistry.Load<AudioSequence>("Assets/Data/Audio/OobmobileMotor.asset");
			oobmobile.seatHook = World.Child<Transform>(car, "seat");
			car.AddComponent<CapsuleCollider>();
			World.Child<MeshRenderer>(car, "body");
		});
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
		World.RegisterConfirmationDialog();
		CarPrefab();
		World.RegisterItemAlert();
		QuestManager.I().licensesAvailableOnDay = 1;
		EnterLevel(SceneTag.dmvOffice, delegate
		{
			Alarm();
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

		World.Press(kiosk);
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

	// J35: at the licensing office counter the player's button takes a ticket: its cutscene prints
	// the ticket and opens the creature list (a creature under level 10 is refused); the level-10
	// follower chosen walks to the photo spot, is photographed, and its licence card is shown;
	// closing it charges the fee and grants the permit; then a car is delivered in its box for the
	// creature to drive, and play resumes. The next ticket, short of the fee, is refused.
	[Fact]
	public void J35_CounterTicketPhotographsTheCreatureForItsPermit()
	{
		NewGame();
		PlayerOoblet young = Own(OobletStats.Status.following);
		PlayerOoblet po = Own(OobletStats.Status.following);
		po.stats.level = 10;
		// The creature's rig as the photo reads it: the hat hook (its face height) and the body's mesh.
		Transform root = AssetRegistry.Load<GameObject>("Assets/Prefabs/Ooblets/Shrumbo.prefab").transform.Find("root");
		root.gameObject.AddComponent<MeshRenderer>();
		World.Child<Transform>(World.Child<Transform>(root.gameObject, "accessoryHooks").gameObject, "hat").localPosition = new Vector3(0, 1, 0);
		WildlandsPanels();
		World.RegisterPanel<UI_ShowLicense>(delegate(GameObject panelRoot, UI_ShowLicense card)
		{
			card.text_badgetown = new TMPro.TMP_Text[0];
			card.text_permitDept = World.Child<TMPro.TextMeshProUGUI>(panelRoot, "dept");
			card.text_oobletName = World.Child<TMPro.TextMeshProUGUI>(panelRoot, "name");
			card.text_residence = World.Child<TMPro.TextMeshProUGUI>(panelRoot, "residence");
			card.text_class = World.Child<TMPro.TextMeshProUGUI>(panelRoot, "class");
			card.text_licenseType = World.Child<TMPro.TextMeshProUGUI>(panelRoot, "type");
			card.text_permitNo = World.Child<TMPro.TextMeshProUGUI>(panelRoot, "number");
			card.text_nameOfLicense = World.Child<TMPro.TextMeshProUGUI>(panelRoot, "licence");
			card.photoRenderer = World.Child<PhotoRenderer>(panelRoot, "photo");
			card.photoRenderer.gameObject.AddComponent<MeshRenderer>();
		});
		// The cutscene's hooks (the player's spot at the counter) and the photo camera.
		AssetRegistry.RegisterPrefab("Assets/Prefabs/Cutscenes/dmvHooks.prefab", go => World.Child<InteractionHook>(go, "player").transform.position = new Vector3(0, 0, 2));
		AssetRegistry.RegisterPrefab("Assets/Prefabs/PhotoCamera.prefab", go => go.AddComponent<Camera>());
		// The car's delivery: the box it comes in (six flaps, the dust it lands in), the player's
		// go-ahead, and the car.
		AssetRegistry.RegisterPrefab("Assets/Prefabs/DeliveryBox.prefab", delegate(GameObject go)
		{
			AnimatableBox box = go.AddComponent<AnimatableBox>();
			box.face1 = World.Child<Transform>(go, "face1");
			box.face2 = World.Child<Transform>(go, "face2");
			box.face3 = World.Child<Transform>(go, "face3");
			box.face4 = World.Child<Transform>(go, "face4");
			box.face5 = World.Child<Transform>(go, "face5");
			box.face6 = World.Child<Transform>(go, "face6");
			box.times = new[] { .3f, .3f, .3f, .3f, .3f, .3f };
			box.maxDims = Vector3.one;
			box.dust = AssetRegistry.Load<GameObject>("Assets/Prefabs/FX/poof.prefab");
			box.openSparkles = new GameObject[0];
			box.cs = AssetRegistry.Load<CameraSetting>("Assets/Data/Cameras/default.asset");
		});
		World.RegisterPanel<UI_GenericPlayerAcknowledge>((panelRoot, ack) => ack.buttonMsgT = World.Contained(panelRoot, "msg"));
		CarPrefab();
		QuestManager.I().licensesAvailableOnDay = 1;
		EnterLevel(SceneTag.dmvOffice, delegate
		{
			Alarm();
			GameObject go = new GameObject("counter");
			DMVCounter c = go.AddComponent<DMVCounter>();
			go.AddComponent<Interactable>().interactor = c;
			c.thisisMain = true;
			c.ct = AssetRegistry.Load<CutsceneTemplate>("Assets/Data/Cutscenes/dmvTicket.asset");
			c.shutter = World.Child<Transform>(go, "shutter").gameObject;
			c.ticket = World.Child<Transform>(World.Child<Transform>(go, "printer").gameObject, "ticket");
			c.ticketNumberText = World.Child<TMPro.TextMeshProUGUI>(c.ticket.gameObject, "number");
			c.cameraMesh = World.Child<Transform>(World.Child<Transform>(go, "photoRig").gameObject, "cameraMesh");
			c.cameraMesh.parent.position = new Vector3(0, 0, 6);
			c.cameraLens = World.Child<Transform>(c.cameraMesh.gameObject, "lens");
			c.cameraLens.localPosition = new Vector3(0, 1.5f, 0);
			c.poseHook = World.Child<Transform>(go, "poseHook");
			c.poseHook.position = new Vector3(0, 0, 4);
			c.walkFromSpot = World.Child<Transform>(go, "walkFrom");
			c.walkFromSpot.position = new Vector3(2, 0, 4);
			c.playerTicketPos1 = World.Child<Transform>(go, "ticketPos1");
			c.playerTicketPos2 = World.Child<Transform>(go, "ticketPos2");
			c.cam = AssetRegistry.Load<GameObject>("Assets/Prefabs/PhotoCamera.prefab");
			c.cs1 = c.cs2 = c.cs3 = c.cs4 = AssetRegistry.Load<CameraSetting>("Assets/Data/Cameras/default.asset");
			c.boxPrefab = AssetRegistry.Load<GameObject>("Assets/Prefabs/DeliveryBox.prefab");
			c.boxPosition = World.Child<Transform>(go, "boxPosition");
			c.oobletPosition2 = World.Child<Transform>(go, "oobletPosition2");
			c.oobletPosition3 = World.Child<Transform>(go, "oobletPosition3");
		});
		DMVCounter counter = Object.FindObjectOfType<DMVCounter>();
		InventoryManager.I().money = 1000;
		World.Press(counter);
		Assert.NotNull(NewCutsceneSystem.instance);
		Assert.True(Host.RunUntil(() => UI_GenericOobletList.instance != null && !UI_GenericOobletList.instance.opening, 1200));
		Assert.NotEqual("", counter.ticketNumberText.text);
		OobletListRenderer followers = UI_GenericOobletList.instance.oobletList.followBabyList2;
		// A level-1 creature is refused with a tip; the list stays open.
		followers.TransformOfOoblet(young.stats).GetComponent<ListBehaviourHandler_Element>().Click();
		Assert.Equal("Ooblet must be at least level 10", UI_ErrorTip.instance.textContainer.textComponent.text);
		Assert.False(UI_GenericOobletList.instance.closing);
		Host.RunFrames(30); // the player's next click comes a moment later (not a double click)
		followers.TransformOfOoblet(po.stats).GetComponent<ListBehaviourHandler_Element>().Click();
		Assert.True(Host.RunUntil(() => UI_ShowLicense.instance != null && !UI_ShowLicense.instance.opening, 1500));
		Assert.Contains(po.stats.NickName, UI_ShowLicense.instance.text_oobletName.text);
		Assert.False(po.stats.hasDrivingPermit);
		Assert.Equal(1000, InventoryManager.I().money);

		UI_ShowLicense.instance.BeginClose(); // the player puts the card away
		Assert.True(Host.RunUntil(() => po.stats.hasDrivingPermit, 300));
		Assert.Equal(1000 - DMVCounter.costOfLicense, InventoryManager.I().money);
		// The car comes in its box; the player's go-ahead opens it and the creature drives it.
		Assert.True(Host.RunUntil(() => UI_GenericPlayerAcknowledge.instance != null && !UI_GenericPlayerAcknowledge.instance.opening, 600));
		UI_GenericPlayerAcknowledge.instance.Acknowledge();
		Assert.True(Host.RunUntil(() => GameManager.I().InNormalState() && NewCutsceneSystem.instance == null, 1500));
		Assert.Same(AssetRegistry.Load<OobletAccessory>("Assets/Data/Items/Oobmobile.asset"), po.stats.WornAccessoryOfType(OobletAccessory.AccessoryType.car));
		// Bumping a wall spins the car out for its 0.3 s stun, with no angular drag until the stun ends.
		Rigidbody body = po.stats.OC().GetComponent<Rigidbody>();
		Host.RunFrames(70); // a bump within a second of getting in is ignored
		po.stats.OC().gameObject.SendMessage("OnCollisionEnter", Host.Collision(new GameObject("wall").AddComponent<BoxCollider>()));
		Assert.Equal(0f, body.angularDrag);
		Host.RunFrames(15);
		Assert.Equal(0f, body.angularDrag);
		Assert.True(Host.RunUntil(() => body.angularDrag > 0f, 10));

		// The 200 left is short of the fee for the next creature: the ticket's cutscene ends on
		// the player's line, with no creature list, no permit and no charge.
		World.RegisterNPCBubble<UI_DialogueBubble_Player_Zoom>((panelRoot, zoom) => zoom.dialogueBubble = zoom.bubbleRoot);
		young.stats.level = 10;
		string firstTicket = counter.ticketNumberText.text;
		World.Press(counter);
		Assert.True(Host.RunUntil(() => UI_DialogueBubble_Player_Zoom.instance != null && UI_DialogueBubble_Player_Zoom.instance.scrollingText.IsComplete(), 1200));
		Assert.NotEqual(firstTicket, counter.ticketNumberText.text); // the next ticket is printed
		Assert.True(UI_GenericOobletList.instance == null);
		Confirm();
		Assert.True(Host.RunUntil(() => GameManager.I().InNormalState() && NewCutsceneSystem.instance == null, 1500));
		Assert.False(young.stats.hasDrivingPermit);
		Assert.Equal(1000 - DMVCounter.costOfLicense, InventoryManager.I().money);
	}

	/// <summary>
	/// The battle's panels as their prefabs lay them out: the planner (a follower list whose row
	/// shows the creature's info, and the opponents' hooks grouped by count) over its modal.
	/// </summary>
	static void BattlePanels()
	{
		World.RegisterPanel<UI_GenericModal>(delegate(GameObject root, UI_GenericModal modal)
		{
			modal.particles = new ParticleSystem[0];
			modal.randomizedColors = new[] { Color.white };
		});
		World.RegisterPanel<UI_BattlePlanner>(delegate(GameObject root, UI_BattlePlanner planner)
		{
			planner.playerOobletsList = World.Child<ListBehaviourHandler>(root, "followers");
			planner.playerOobletsList.selectFirstItem = false;
			planner.playerOobletsList.uiList = planner.playerOobletsList.gameObject.AddComponent<UI_List>();
			GameObject row = World.Child<RectTransform>(planner.playerOobletsList.gameObject, "row").gameObject;
			GameObject btn = World.Child<UnityEngine.UI.Image>(row, "btn").gameObject;
			btn.AddComponent<AltButtonJuice2>();
			btn.AddComponent<ToolTippableUI>();
			World.Child<RectTransform>(btn, "hook");
			OobletInfoRenderer info = World.Child<OobletInfoRenderer>(row, "info");
			info.oobletLevel = World.Child<TMPro.TextMeshProUGUI>(World.Child<UnityEngine.UI.Image>(info.gameObject, "lvlBg").gameObject, "lvl");
			planner.playerOobletsList.uiList.sourceItem = row;
			planner.opponentHks_root = World.Child<RectTransform>(root, "opponents");
			for (int n = 1; n <= 3; n++)
			{
				GameObject group = World.Child<RectTransform>(planner.opponentHks_root.gameObject, n.ToString()).gameObject;
				for (int i = 0; i < n; i++)
					World.Child<RectTransform>(group, "opp_" + i);
			}
			planner.challengeText = World.Child<TMPro.TextMeshProUGUI>(root, "challenge");
			planner.quantText = World.Child<TMPro.TextMeshProUGUI>(root, "quant");
			planner.beginBattleButton = World.Child<AltButtonJuice2>(root, "begin");
			planner.isModal = true;
		});
		World.RegisterPanel<UI_BattleOobletButtons>(delegate(GameObject root, UI_BattleOobletButtons panel)
		{
			panel.appropriateStates = new BattleHandler.BattleState[0];
			panel.oobletData = World.Child<UI_List>(root, "infos");
			GameObject row = World.Child<RectTransform>(panel.oobletData.gameObject, "row").gameObject;
			UI_BattleOobletInfo info = row.AddComponent<UI_BattleOobletInfo>();
			info.oobletName = World.Child<RectTransform>(row, "name");
			info.oobletName_text = World.Child<TMPro.TextMeshProUGUI>(info.oobletName.gameObject, "t");
			info.oobletLevel = World.Child<UnityEngine.UI.Image>(row, "level").rectTransform;
			info.oobletLevel_text = World.Child<TMPro.TextMeshProUGUI>(info.oobletLevel.gameObject, "t");
			info.hpRoot = World.Child<RectTransform>(row, "hp");
			World.Child<UnityEngine.UI.Image>(info.hpRoot.gameObject, "effect");
			World.Child<TMPro.TextMeshProUGUI>(World.Child<RectTransform>(info.hpRoot.gameObject, "ticks_grp").gameObject, "ticks");
			info.pointer = World.Child<UnityEngine.UI.Image>(row, "pointer");
			info.cg = row.AddComponent<CanvasGroup>();
			info.canvas = root.GetComponent<Canvas>();
			info.oobletFeetRoot = World.Child<RectTransform>(row, "feet");
			panel.oobletData.sourceItem = row;
		});
		World.RegisterPanel<UI_BattleOobletSelector>(delegate(GameObject root, UI_BattleOobletSelector panel)
		{
			panel.confirmCG = World.Child<CanvasGroup>(root, "confirm");
			panel.backCG = World.Child<CanvasGroup>(root, "back");
			panel.skipCG = World.Child<CanvasGroup>(root, "skip");
			World.Child<UnityEngine.UI.Button>(panel.skipCG.gameObject, "btn");
			panel.fleeCG = World.Child<CanvasGroup>(root, "flee");
			panel.confirmPromptCG = World.Child<CanvasGroup>(root, "confirmPrompt");
			panel.msg_text = World.Contained(root, "msg");
			panel.roundsRemainingMsg = World.Contained(root, "rounds");
			panel.battleMode = World.Contained(root, "mode");
			panel.btnConfirmPrompts = new string[Enum.GetValues(typeof(BattleHandler.BattleState)).Length];
			panel.targetDesc = new string[8];
			panel.playerTeam_info = TeamInfo(root, "playerTeam");
			panel.opponentTeam_info = TeamInfo(root, "opponentTeam");
		});
		World.RegisterPanel<UI_BattleShowHand>(delegate(GameObject root, UI_BattleShowHand panel)
		{
			GameObject hand = World.Child<CardSplayer>(root.transform.Find("panel").gameObject, "hand").gameObject;
			BattleCardInHand card = World.Child<BattleCardInHand>(hand, "srcCard");
			card.discard = World.Child<Transform>(card.gameObject, "discard");
			card.active = World.Child<Transform>(card.gameObject, "active");
			card.inactive = World.Child<Transform>(card.gameObject, "inactive");
			card.selected = World.Child<Transform>(card.gameObject, "selected");
			UI_BattleMoveRenderer2 face = CardFace(World.Child<RectTransform>(root, "cardRoots").gameObject);
			face.gameObject.SetActive(false);
			card.prefab = face.gameObject;
			panel.srcCard = card.gameObject;
			panel.performBtn = World.Child<RectTransform>(hand, "perform").gameObject;
		});
		World.RegisterPanel<UI_BattleCardTooltip>(delegate(GameObject root, UI_BattleCardTooltip panel)
		{
			panel.text = World.Contained(root, "text");
			panel.anchor = World.Child<RectTransform>(root, "anchor");
			panel.alphaController = World.Child<CanvasGroup>(root, "alpha");
		});
		World.RegisterPanel<UI_KapowText>(delegate(GameObject root, UI_KapowText panel)
		{
			panel.customGroup = World.Child<CanvasGroup>(root, "custom").gameObject;
			World.Child<TMPro.TextMeshProUGUI>(panel.customGroup, "referenceText");
			World.Child<RectTransform>(panel.customGroup, "chars");
			World.Child<RectTransform>(panel.customGroup, "bgs");
		});
		World.RegisterPanel<UI_CutsceneFrame>();
		World.RegisterPanel<UI_BattleShowCard>(delegate(GameObject root, UI_BattleShowCard panel)
		{
			panel.mrenderer = CardFace(root);
			UI_BattleMoveRenderer2 face = panel.mrenderer; // drawn in 3D: meshes, materials to instance
			face.threeDee = true;
			face.turns = World.Child<TMPro.TextMeshProUGUI>(face.gameObject, "turns");
			face.otugText = World.Child<TMPro.TextMeshProUGUI>(face.gameObject, "otug");
			face.card = World.Child<MeshRenderer>(face.gameObject, "card");
			face.graphic = World.Child<MeshRenderer>(face.gameObject, "graphic3d");
			face.back = World.Child<MeshRenderer>(face.gameObject, "back");
			face.strip = World.Child<MeshRenderer>(face.gameObject, "strip");
			face.cornerBit = World.Child<MeshRenderer>(face.gameObject, "corner");
			face.shiny = World.Child<MeshRenderer>(face.gameObject, "shiny");
			face.turnsBit = World.Child<MeshRenderer>(face.gameObject, "turnsBit");
			face.otugBit = World.Child<MeshRenderer>(face.gameObject, "otugBit");
			face.materialToInstance = face.colorMaterial = face.shinyMaterial = new Material((Shader)null) { name = "card" };
			panel.off = World.Child<RectTransform>(root, "off");
			panel.on = World.Child<RectTransform>(root, "on");
		});
		World.RegisterPanel<UI_OobletEarnXP>(delegate(GameObject root, UI_OobletEarnXP panel)
		{
			panel.meter = World.Child<UI_LinearMeter>(root, "meter");
			panel.meter.meterImg = panel.meter.gameObject.AddComponent<UnityEngine.UI.Image>();
			panel.xpText = new TMPro.TMP_Text[] { World.Child<TMPro.TextMeshProUGUI>(root, "xp0"), World.Child<TMPro.TextMeshProUGUI>(root, "xp1") };
			panel.xpGroup = World.Child<RectTransform>(root, "xpGroup");
			panel.fillRate = 100;
		});
		World.RegisterPanel<UI_OobletLevelUp>(delegate(GameObject root, UI_OobletLevelUp panel)
		{
			panel.creatureDataCanvasGroup = World.Child<CanvasGroup>(root, "creatureData");
			panel.creatureLevel = World.Child<TMPro.TextMeshProUGUI>(panel.creatureDataCanvasGroup.gameObject, "level");
			panel.defaultButton = World.Child<AltButtonJuice2>(root, "continue").gameObject;
		});
		World.RegisterPanel<UI_JunkGet_BattleMove>(delegate(GameObject root, UI_JunkGet_BattleMove panel)
		{
			panel.circle = World.Child<RectTransform>(root, "circle");
			panel.creatureNameBox = World.Child<RectTransform>(root, "nameBox");
			panel.itemName = World.Child<TMPro.TextMeshProUGUI>(panel.creatureNameBox.gameObject, "name");
			panel.modalTexture = World.Child<UnityEngine.UI.Image>(root, "modal");
			panel.modalColors = new[] { Color.white };
			panel.headerTexts = new TMPro.TMP_Text[] { World.Child<TMPro.TextMeshProUGUI>(root, "h0"), World.Child<TMPro.TextMeshProUGUI>(root, "h1") };
			panel.uiMeshes = World.Child<UI_List>(root, "meshes");
			GameObject face = CardFace(panel.uiMeshes.gameObject).gameObject;
			face.SetActive(false);
			panel.uiMeshes.sourceItem = face;
		});
	}

	/// <summary>
	/// The seed reward's panels: the yes/no dialog, the player's thought bubble and the item-get
	/// panel (its mesh list), as their prefabs lay them out.
	/// </summary>
	static void RewardPanels()
	{
		World.RegisterConfirmationDialog();
		World.RegisterThoughtBubble();
		World.RegisterRewardPanel();
	}

	/// <summary>A card's face: its texts, backgrounds and the button a click lands on (drawn flat).</summary>
	static UI_BattleMoveRenderer2 CardFace(GameObject parent)
	{
		UI_BattleMoveRenderer2 face = World.Child<UI_BattleMoveRenderer2>(parent, "cardFace");
		face.moveName = World.Child<TMPro.TextMeshProUGUI>(face.gameObject, "name");
		face.moveDesc = World.Child<TMPro.TextMeshProUGUI>(face.gameObject, "desc");
		face.actionPoints = World.Child<TMPro.TextMeshProUGUI>(face.gameObject, "beats");
		face.twoDee_cardBG = World.Child<UnityEngine.UI.Image>(face.gameObject, "cardButton");
		face.twoDee_moveNameBG = World.Child<UnityEngine.UI.Image>(face.gameObject, "nameBg");
		face.twoDee_moveGraphic = World.Child<UnityEngine.UI.RawImage>(face.gameObject, "graphic");
		return face;
	}

	/// <summary>A team's info block: points meter, beats, name, and its effects list (a row template under a backdrop).</summary>
	static UI_BattleTeamInfo TeamInfo(GameObject root, string name)
	{
		UI_BattleTeamInfo info = World.Child<UI_BattleTeamInfo>(root, name);
		GameObject backdrop = World.Child<UnityEngine.UI.Image>(info.gameObject, "effectsBg").gameObject;
		info.teamEffects = World.Child<ListBehaviourHandler>(backdrop, "effects");
		info.teamEffects.selectFirstItem = false;
		info.teamEffects.uiList = info.teamEffects.gameObject.AddComponent<UI_List>();
		GameObject row = World.Child<RectTransform>(info.teamEffects.gameObject, "row").gameObject;
		World.Child<UnityEngine.UI.Image>(row, "icon");
		World.Child<TMPro.TextMeshProUGUI>(World.Child<UnityEngine.UI.Image>(World.Child<RectTransform>(row, "txtGrp").gameObject, "img").gameObject, "txt");
		info.teamEffects.uiList.sourceItem = row;
		info.actionPointsText = World.Child<TMPro.TextMeshProUGUI>(info.gameObject, "beats");
		info.actionPointsBG = World.Child<UnityEngine.UI.Image>(info.gameObject, "beatsBg");
		info.meter = World.Child<UI_LinearMeter>(World.Child<SinScaleAnimate>(info.gameObject, "meterShake").gameObject, "meter");
		info.meter.meterImg = info.meter.gameObject.AddComponent<UnityEngine.UI.Image>();
		info.meterText = World.Child<TMPro.TextMeshProUGUI>(info.gameObject, "meterText");
		info.targetPoints = World.Child<TMPro.TextMeshProUGUI>(info.gameObject, "target");
		info.teamName = World.Child<TMPro.TextMeshProUGUI>(info.gameObject, "teamName");
		info.beatAdded = World.Child<ParticleSystem>(info.gameObject, "beatAdded").gameObject;
		return info;
	}

	/// <summary>
	/// The battle's stage prefabs: the arena (player and opponent hooks, its centre, and the
	/// spectators' two hooks), the layout group the battlers stand in (a group per team size with
	/// a point per creature, camera targets) and the target-selection arrows.
	/// </summary>
	static void BattleStage()
	{
		AssetRegistry.RegisterPrefab("Assets/Prefabs/Battle/ChallengeLayout.prefab", delegate(GameObject layout)
		{
			GameObject ooblets = World.Child<Transform>(layout, "ooblets").gameObject;
			for (int i = 0; i < 5; i++)
				World.Child<Transform>(ooblets, "spot" + i).localPosition = new Vector3(i * 2 - 4, 0, 0);
		});
		AssetRegistry.RegisterPrefab("Assets/Prefabs/Battle/BattleArena.prefab", delegate(GameObject arena)
		{
			World.Child<Transform>(World.Child<Transform>(arena, "battleArena_playerHook").gameObject, "0").localPosition = new Vector3(0, 0, -3);
			World.Child<Transform>(arena, "battleArena_opponentHook").localPosition = new Vector3(0, 0, 6);
			World.Child<Transform>(arena, "battleArena_centre");
			GameObject spectators = World.Child<Transform>(arena, "spectators").gameObject;
			World.Child<Transform>(spectators, "hook0").localPosition = new Vector3(-5, 0, 0);
			World.Child<Transform>(spectators, "hook1").localPosition = new Vector3(5, 0, 0);
		});
		AssetRegistry.RegisterPrefab("Assets/Prefabs/Battle/BattleLayout.prefab", delegate(GameObject layout)
		{
			World.Child<Transform>(layout, "playerPoint").localPosition = new Vector3(0, 0, -4);
			World.Child<Transform>(layout, "cameraTarget");
			World.Child<Transform>(layout, "allOpponents_cameraTarget");
			World.Child<Transform>(layout, "opponentStandPoint").localPosition = new Vector3(0, 0, 4);
			for (int n = 1; n <= 3; n++)
			{
				GameObject players = World.Child<Transform>(layout, "playerGrp_" + n).gameObject;
				GameObject opponents = World.Child<Transform>(layout, "opponentGrp_" + n).gameObject;
				for (int i = 0; i < n; i++)
				{
					World.Child<Transform>(players, "p" + i).localPosition = new Vector3(i * 2, 0, -2);
					World.Child<Transform>(opponents, "p" + i).localPosition = new Vector3(i * 2, 0, 2);
				}
			}
		});
		AssetRegistry.RegisterPrefab("Assets/Prefabs/FX/confetti.prefab", go => go.AddComponent<ParticleSystem>());
		AssetRegistry.RegisterPrefab("Assets/Prefabs/FX/confettiLoop.prefab", go => go.AddComponent<ParticleSystem>());
		AssetRegistry.RegisterPrefab("Assets/Prefabs/FX/eatEffect.prefab", go => go.AddComponent<ParticleSystem>());
		AssetRegistry.RegisterPrefab("Assets/Prefabs/FX/levelUpEffect.prefab", go => go.AddComponent<ParticleSystem>());
		AssetRegistry.RegisterPrefab("Assets/Prefabs/Battle/SelectionArrows.prefab", delegate(GameObject arrows)
		{
			foreach (string side in new[] { "left", "right", "forward", "back" })
				World.Child<Transform>(arrows, side);
		});
	}

	/// <summary>
	/// A new game with one follower on the herd's trail (its arena hook in the level), with the
	/// battle's panels and stage registered; the player stands by the herd, of the rarity the
	/// day's roll drew for it (common unless given).
	/// </summary>
	static SimpleHerder HerdBattleLevel(out PlayerOoblet po, OobletSpeciesData.SpeciesVariation.Rarity rarity = OobletSpeciesData.SpeciesVariation.Rarity.common)
	{
		NewGame();
		po = Own(OobletStats.Status.following);
		RegionLog.ResetHerds_STATIC(); // the day-end re-roll: the trail's shrumbo, of a rarity drawn 359:40:1
		RegionLog.Get(SceneTag.nullwhereTrail).herdLogs[0].ooblets[0].rarity = rarity;
		World.RegisterChallengePopups();
		World.RegisterItemAlert();
		BattlePanels();
		RewardPanels();
		BattleStage();
		EnterLevel(SceneTag.nullwhereTrail, scene => Object.FindObjectOfType<SceneData>().arenaBattleHook = World.Child<Transform>(new GameObject("arena"), "battleHook"));
		SimpleHerder herder = Object.FindObjectOfType<SimpleHerder>();
		Player.instance.Teleport(herder.transform.position + new Vector3(1, 0, 0), Quaternion.identity);
		return herder;
	}

	/// <summary>
	/// The herd challenged with its favourite food in hand (the popup's confirm), the follower
	/// picked in the battle planner and the battle begun, up to the player's first move.
	/// </summary>
	static BattleHandler ChallengeHerd(SimpleHerder herder)
	{
		Assert.True(Host.RunUntil(() => herder.CanBeInteractedWith(), 120));
		ItemLibrary.ItemAndAmountGroup food = herder.herd.ooblets[0].oobletType.FavouriteFoods();
		InventoryManager.PlayerInv().Add(food.items[0].itm, food.items[0].amount);
		World.Press(herder);
		Confirm();
		UI_BattlePlanner planner = UI_BattlePlanner.instance;
		Assert.NotNull(planner);
		planner.List_PlayerOobletClick(0, null);
		Host.Frame();
		planner.BeginBattle();
		Assert.Equal(0, InventoryManager.PlayerInv().NumberOfThisItem(food.items[0].itm));
		Assert.True(BattleHandler.currentlyInBattle);
		Assert.True(Host.RunUntil(() => BattleIn(BattleHandler.BattleState.playerChooseMove), 900));
		return BattleHandler.I();
	}

	/// <summary>
	/// Each turn the player plays the cards the beats afford (none when `idle`), then ends the
	/// turn; the opponent's AI answers, until the points decide. Gives the number of cards played.
	/// </summary>
	static int Dance(BattleHandler battle, bool idle = false)
	{
		int plays = 0;
		while (true)
		{
			Assert.True(Host.RunUntil(() => BattleIn(BattleHandler.BattleState.playerChooseMove) || battle.battleHasEnded, 3000));
			if (battle.battleHasEnded)
				return plays;
			MoveInBattle card = idle ? null : battle.playerTeam.hand.Find(m => m.CanBePerformed());
			if (card == null)
			{
				UI_BattleOobletSelector.instance.Skip();
				Host.Frame();
				continue;
			}
			UI_BattleShowHand.instance.ThisCardWasClickedOn(card.card);
			Assert.True(Host.RunUntil(() => BattleIn(BattleHandler.BattleState.playerConfirmTarget) || BattleIn(BattleHandler.BattleState.playerConfirmMove), 300));
			UI_BattleShowHand.instance.ClickPerform();
			plays++;
			Assert.True(Host.RunUntil(() => !BattleIn(BattleHandler.BattleState.playerPerformMove), 3000));
		}
	}

	static bool BattleIn(BattleHandler.BattleState state)
	{
		return BattleHandler.StateIs(state);
	}

	// J32: an aggressive creature's attack (the plan the event chains build) can't be fled: the
	// battle's flee button is refused and the player stays choosing a move.
	[Fact]
	public void J32_AggressiveBattleRefusesToFlee()
	{
		PlayerOoblet po;
		SimpleHerder herder = HerdBattleLevel(out po);
		var plan = new BattlePlan();
		plan.CreateBattlePlan_Attack(herder.herd.ooblets[0]);
		UIManager.I().GetPanel<UI_BattlePlanner>().Init_Attack(plan);
		UI_BattlePlanner.instance.List_PlayerOobletClick(0, null);
		Host.Frame();
		UI_BattlePlanner.instance.BeginBattle();
		Assert.True(Host.RunUntil(() => BattleIn(BattleHandler.BattleState.playerChooseMove), 900));

		UI_BattleOobletSelector.instance.FleeButton();
		Host.RunFrames(5);
		Assert.True(BattleIn(BattleHandler.BattleState.playerChooseMove));
		Assert.True(UI_ConfirmationDialog.instance == null); // no "are you sure" for the last one

		Assert.True(BattleHandler.currentlyInBattle);
	}

	// J32: the herd's challenge confirmed with its favourite food in hand opens the battle planner;
	// the follower picked and the battle begun, everyone is teleported to the arena and the dance
	// runs turn by turn (the player's cards played on the wild creature, the AI answering) until
	// the points decide it; the follower earns XP, which takes it up a level and unlocks its next
	// move, and the wild one's seed is given, of its rarity (the day drew a gleamy herd, sparkling
	// as it walks). Fleeing this voluntary battle asks first.
	[Fact]
	public void J32_HerdBattleIsDancedToTheEndForXPAndTheSeed()
	{
		PlayerOoblet po;
		OobletSpeciesData.SpeciesVariation.Rarity rarity = OobletSpeciesData.SpeciesVariation.Rarity.gleamy;
		BattleHandler battle = ChallengeHerd(HerdBattleLevel(out po, rarity));
		// A voluntary battle may be fled: the flee button asks first; the player stays to dance.
		UI_BattleOobletSelector.instance.FleeButton();
		Assert.True(Host.RunUntil(() => UI_ConfirmationDialog.instance != null, 60));
		Assert.Equal(UI_BattleOobletSelector.fleeBattleQ.ToString(), UI_ConfirmationDialog.instance.text.text);
		UI_ConfirmationDialog.instance.No();
		Assert.True(Host.RunUntil(() => BattleIn(BattleHandler.BattleState.playerChooseMove) && UI_ConfirmationDialog.instance == null, 300));

		Assert.Equal(OobletSpecies.shrumbo, battle.enemyTeam.ooblets[0].Stats().oobletType.species);
		Assert.Same(po.stats, battle.playerTeam.ooblets[0].Stats());

		po.stats.level = 2; // 20 XP short of level 3, where the second card unlocks
		po.stats.XP = po.stats.oobletType.XPTargetForNextMobletLevel(2) - 20;
		Assert.False(po.stats.moveSet.moves[1].hasBeenUnlocked);
		Assert.True(Dance(battle) > 0);
		// The points decide: the player's team reached the target first.
		Assert.True(BattleIn(BattleHandler.BattleState.wonBattle));
		Assert.True(battle.playerTeam.teamPoints >= battle.PointsTarget());
		Assert.True(battle.enemyTeam.teamPoints < battle.playerTeam.teamPoints);
		// The XP (40 for the level-1 wild one) fills the bar: the level-up panel, then the new move's.
		Assert.True(Host.RunUntil(() => UI_OobletLevelUp.instance != null && UI_OobletLevelUp.instance.defaultButton.activeSelf, 3000));
		Assert.Equal("lvl 3", UI_OobletLevelUp.instance.creatureLevel.text);
		UI_OobletLevelUp.instance.Done();
		Assert.True(Host.RunUntil(() => UI_JunkGet_BattleMove.instance != null && !UI_JunkGet_BattleMove.instance.opening, 600));
		Assert.Equal("Shimmy", UI_JunkGet_BattleMove.instance.itemName.text);
		UI_JunkGet_BattleMove.instance.GetItems();
		Assert.True(Host.RunUntil(() => UI_JunkGet_BattleMove.ClosedOrClosing(), 600));
		Assert.Equal(3, po.stats.level);
		Assert.Equal(20, po.stats.XP);
		Assert.True(po.stats.moveSet.moves[1].hasBeenUnlocked);
		// The seed: the reward asks first; yes, the player's thought, then the item-get panel.
		Assert.True(Host.RunUntil(() => UI_ConfirmationDialog.instance != null && !UI_ConfirmationDialog.instance.closing, 3000));
		UI_ConfirmationDialog.instance.Yes();
		Assert.True(Host.RunUntil(() => UI_DialogueBubble_Player.instance != null && UI_DialogueBubble_Player.instance.scrollingText.IsComplete(), 1200));
		Confirm();
		Assert.True(Host.RunUntil(() => UI_JunkGet_Simple.instance != null && !UI_JunkGet_Simple.instance.opening, 1200));
		Assert.Equal("Gleamy Shrumbo Seed", UI_JunkGet_Simple.instance.itemName_text.textComponent.text);
		World.TakeRewards();
		Assert.True(Host.RunUntil(() => !ManagerSingleton<BattleHandler>.HasInstance, 6000));
		// The seed is in the bag, of the wild one's rarity, and play is back to normal.
		InventoryCell won = InventoryManager.PlayerInv().itms.Find(c => c.template is SeedItem s && s.associatedCrop == WorldItemManager.CropTag.oobletBulb);
		Assert.NotNull(won);
		SeedItem seed = (SeedItem)won.template;
		Assert.Equal(1, InventoryManager.PlayerInv().NumberOfThisItem(seed));
		Assert.Equal(OobletSpecies.shrumbo, seed.associatedOoblet);
		Assert.Equal(rarity, seed.oobletRarity);
		Assert.False(BattleHandler.currentlyInBattle);
		Assert.True(OobletManager.I().playerWonLastBattle);
		Assert.Equal(1, Stats.Statistics.I().GetCountOfAction(Stats.ActionType.winBattle));
		Assert.True(Host.RunUntil(() => GameManager.I().InNormalState(), 300));
	}

	// J32: with two followers the herd's team gets a second dancer, made for the battle; backing
	// out of the battle planner still closes it and gives the player back normal play.
	[Fact]
	public void J32_HerdChallengeBackedOutOfWithTwoFollowers()
	{
		PlayerOoblet po;
		SimpleHerder herder = HerdBattleLevel(out po);
		Own(OobletStats.Status.following);
		Assert.True(Host.RunUntil(() => herder.CanBeInteractedWith(), 120));
		ItemLibrary.ItemAndAmountGroup food = herder.herd.ooblets[0].oobletType.FavouriteFoods();
		InventoryManager.PlayerInv().Add(food.items[0].itm, food.items[0].amount);
		World.Press(herder);
		Confirm();
		Assert.NotNull(UI_BattlePlanner.instance);
		World.Press(RewiredConsts.Action.Cancel);
		Assert.True(Host.RunUntil(() => UI_BattlePlanner.instance == null && GameManager.I().InNormalState(), 600));
		Assert.False(BattleHandler.currentlyInBattle);
	}

	// J32: a herd battle the player only skips through is lost once the wild creature's points
	// reach the target: no XP without a move played, no seed offered, the loss not counted as a
	// win; the wild creature leaves with the battle.
	[Fact]
	public void J32_LostHerdBattleGivesNoXPOrSeed()
	{
		PlayerOoblet po;
		BattleHandler battle = ChallengeHerd(HerdBattleLevel(out po));
		int xp = po.stats.XP;

		Assert.Equal(0, Dance(battle, true));
		Assert.True(BattleIn(BattleHandler.BattleState.lostBattle));
		Assert.True(battle.enemyTeam.teamPoints >= battle.PointsTarget());
		Assert.True(Host.RunUntil(() => !ManagerSingleton<BattleHandler>.HasInstance, 6000));
		Assert.True(UI_ConfirmationDialog.instance == null);
		Assert.Equal(0, InventoryManager.PlayerInv().NumberOfThisItem(OobletLibrary.Get().GetOobletType(OobletSpecies.shrumbo).seed));
		Assert.Equal(xp, po.stats.XP);
		Assert.False(OobletManager.I().playerWonLastBattle);
		Assert.Equal(0, Stats.Statistics.I().GetCountOfAction(Stats.ActionType.winBattle));
		// The wild creature leaves with the battle; play is back to normal.
		Assert.True(Host.RunUntil(() => GameManager.I().InNormalState(), 300));
		Assert.True(Object.FindObjectOfType<SimpleHerder>() == null);
	}

	/// <summary>
	/// The tournament's signup ledger: the week's schedule (a row per day: day, mode, description,
	/// prize), today's three battles (a row per opponent: portrait, numbers, won/lost marks),
	/// today's mode, the grand prize, the message and the go button.
	/// </summary>
	static void LedgerPanel()
	{
		World.RegisterPanel<UI_TournamentLedger>(delegate(GameObject root, UI_TournamentLedger ledger)
		{
			GameObject panel = root.transform.Find("panel").gameObject;
			ledger.schedule = World.Child<ListBehaviourHandler>(panel, "schedule");
			ledger.schedule.selectFirstItem = false;
			ledger.schedule.uiList = ledger.schedule.gameObject.AddComponent<UI_List>();
			GameObject day = World.Child<RectTransform>(ledger.schedule.gameObject, "row").gameObject;
			World.Contained(day, "dayText_bg");
			DayTexts(World.Child<RectTransform>(day, "day").gameObject);
			GameObject prize = World.Child<RectTransform>(day, "prize").gameObject;
			World.Child<UnityEngine.UI.Image>(prize, "prizeSprite");
			World.Child<TMPro.TextMeshProUGUI>(prize, "text");
			ledger.schedule.uiList.sourceItem = day;
			ledger.battlesInTodaysTournament = World.Child<ListBehaviourHandler>(panel, "battles");
			ledger.battlesInTodaysTournament.selectFirstItem = false;
			ledger.battlesInTodaysTournament.uiList = ledger.battlesInTodaysTournament.gameObject.AddComponent<UI_List>();
			GameObject battle = World.Child<RectTransform>(ledger.battlesInTodaysTournament.gameObject, "row").gameObject;
			World.Child<RectTransform>(battle, "lost");
			World.Child<RectTransform>(battle, "won");
			World.Child<UnityEngine.UI.Image>(battle, "battleVals");
			World.Child<UnityEngine.UI.Image>(battle, "portrait");
			World.Child<TMPro.TextMeshProUGUI>(battle, "nvnText");
			World.Child<TMPro.TextMeshProUGUI>(battle, "numText");
			World.Child<UnityEngine.UI.Image>(battle, "num");
			World.Child<RectTransform>(battle, "arrow");
			ledger.battlesInTodaysTournament.uiList.sourceItem = battle;
			GameObject today = World.Child<RectTransform>(World.Child<RectTransform>(panel, "today_root").gameObject, "today").gameObject;
			World.Contained(today, "dayText");
			DayTexts(today);
			ledger.letsGoBtn = World.Child<AltButtonJuice2>(panel, "letsGo");
			ledger.msg = World.Child<TMPro.TextMeshProUGUI>(panel, "msg");
			ledger.playStyleColors = new[] { Color.white, Color.yellow, Color.cyan };
			ledger.prizeSprite = World.Child<UnityEngine.UI.Image>(panel, "prizeSprite");
			ledger.prizeText = World.Child<TMPro.TextMeshProUGUI>(panel, "prizeText");
			ledger.darkenShader = new Material((Shader)null) { name = "darken" };
			ledger.isModal = true;
		});
	}

	static void DayTexts(GameObject parent)
	{
		World.Child<TMPro.TextMeshProUGUI>(parent, "mode");
		World.Child<TMPro.TextMeshProUGUI>(parent, "desc");
	}

	/// <summary>
	/// The dance barn with its signup sheet and preview spot (the opponent's preview hook on it), the
	/// arena's battle hook, the spot the opponent talks from after a battle and the lighting the NPCs
	/// count into; the barn's dancers' NPC prefabs, and the ledger's, battle's and rewards' panels.
	/// </summary>
	static void DanceBarn()
	{
		foreach (NPCName dancer in new[] { NPCName.bazil, NPCName.melda, NPCName.zuffle })
			World.RegisterNPC(dancer);
		LedgerPanel();
		BattlePanels();
		RewardPanels();
		BattleStage();
		World.RegisterErrorTip();
		EnterLevel(SceneTag.danceBarn, delegate
		{
			GameObject sheet = new GameObject("signupSheet");
			sheet.AddComponent<Interactable>().interactor = sheet.AddComponent<TournamentInteractor>();
			GameObject spot = new GameObject("oobletSpotThing");
			spot.transform.position = new Vector3(0, 0, 5);
			World.Child<InteractionHook>(spot, "battlePreview_npc");
			Object.FindObjectOfType<SceneData>().arenaBattleHook = World.Child<Transform>(new GameObject("arena"), "battleHook");
			World.Child<InteractionHook>(new GameObject("hooks"), "tournamentSpot").transform.position = new Vector3(0, 0, 3);
			World.SceneLighting();
		});
	}

	// J33: at the dance barn the signup sheet opens the ledger on today's tournament (three
	// dancing opponents, the grand prize); with no follower the go button is refused; with one,
	// the confirmed first stage opens the battle planner against the first opponent's team, which
	// the player may back out of.
	[Fact]
	public void J33_LedgerSignsUpForTheFirstTournamentBattle()
	{
		NewGame();
		DanceBarn();
		World.Press(Object.FindObjectOfType<TournamentInteractor>());
		Assert.True(Host.RunUntil(() => UI_TournamentLedger.instance != null && !UI_TournamentLedger.instance.opening, 600));
		Tournament t = Tournament.Get();
		Assert.Equal(new[] { -1, -1, -1 }, t.state);
		Assert.Equal(3, new HashSet<NPCName>(t.battleWhom).Count);
		Assert.All(t.battleWhom, whom => Assert.True(NPCStatus.Get(whom).canDanceBarn));
		Assert.Contains(StaticNPCData.Get(t.battleWhom[0]).npcName_obj, UI_TournamentLedger.instance.msg.text);

		UI_TournamentLedger.instance.LetsGo();
		Assert.Equal("You need at least 1 ooblet!", UI_ErrorTip.instance.textContainer.textComponent.text);
		Own(OobletStats.Status.following);
		UI_TournamentLedger.instance.LetsGo();
		Assert.True(Host.RunUntil(() => UI_ConfirmationDialog.instance != null && !UI_ConfirmationDialog.instance.opening, 600));
		UI_ConfirmationDialog.instance.Yes();
		Assert.True(Host.RunUntil(() => UI_BattlePlanner.instance != null, 300));
		Assert.Contains(StaticNPCData.Get(t.battleWhom[0]).GetTeamName(), UI_BattlePlanner.instance.challengeText.text);

		// The player backs out with the cancel button: the stage stays to be fought, play resumes.
		World.Press(RewiredConsts.Action.Cancel);
		Assert.True(Host.RunUntil(() => UI_BattlePlanner.instance == null && GameManager.I().InNormalState(), 600));
		Assert.Equal(0, t.NextBattle());
	}

	// J33: the first stage's battle, begun from the ledger, is danced against the first opponent's
	// team; the win gives the stage's prize (20 zowies), the stage is marked won, the opponent's
	// post-tournament words end back in play, and the game's save holds the tournament's state;
	// the ledger then offers the second stage.
	[Fact]
	public void J33_FirstTournamentBattleWonGivesTheStagePrize()
	{
		NewGame();
		Own(OobletStats.Status.following);
		World.RegisterNPCBubble<UI_DialogueBubble_NPC>();
		AssetRegistry.RegisterPrefab("Assets/Prefabs/FX/alarmed.prefab", go => go.AddComponent<ParticleSystem>());
		string folder = World.MountStorage();
		DanceBarn();
		World.Press(Object.FindObjectOfType<TournamentInteractor>());
		Assert.True(Host.RunUntil(() => UI_TournamentLedger.instance != null && !UI_TournamentLedger.instance.opening, 600));
		Tournament t = Tournament.Get();
		UI_TournamentLedger.instance.LetsGo();
		Assert.True(Host.RunUntil(() => UI_ConfirmationDialog.instance != null && !UI_ConfirmationDialog.instance.opening, 600));
		UI_ConfirmationDialog.instance.Yes();
		Assert.True(Host.RunUntil(() => UI_BattlePlanner.instance != null, 300));
		UI_BattlePlanner.instance.List_PlayerOobletClick(0, null);
		Host.Frame();
		UI_BattlePlanner.instance.BeginBattle();
		Assert.True(Host.RunUntil(() => BattleIn(BattleHandler.BattleState.playerChooseMove), 900));
		BattleHandler battle = BattleHandler.I();
		Assert.Equal(t.battleWhom[0], battle.BD().plan.npcName);

		Dance(battle);
		Assert.True(BattleIn(BattleHandler.BattleState.wonBattle));
		World.TakeRewards(1200);
		Assert.Equal(20, InventoryManager.I().sparklePoints.amt); // the zowies, kept in their own cell
		Assert.True(Host.RunUntil(() => !ManagerSingleton<BattleHandler>.HasInstance, 6000));
		Assert.Equal(new[] { 1, -1, -1 }, t.state);
		Assert.Equal(1, t.NextBattle());
		// The opponent walks up with its post-tournament words; the player reads them, then play resumes.
		Assert.True(Host.RunUntil(() => UI_DialogueBubble_NPC.instance != null && UI_DialogueBubble_NPC.instance.scrollingText.IsComplete(), 1200));
		Assert.Contains(UI_DialogueBubble_NPC.instance.scrollingText.GetComponent<TMPro.TMP_Text>().text, NPCLibrary.postTournamentDialogues_win.ToStrings());
		Confirm();
		Assert.True(Host.RunUntil(() => GameManager.I().InNormalState(), 900));
		Assert.True(NPCController.Get(t.battleWhom[0]) == null);

		// Saved with the game: the day's tournament with its first stage won.
		NewSaveManager.I().SaveGame();
		var saved = JsonUtility.FromJson<NewSaveManager.AllSaveableData>(System.IO.File.ReadAllText(System.IO.Path.Combine(folder, "SaveData", MetaManager.I().gameName, "1.sav")));
		var world = saved.listOfWorldManager[saved.listOfWorldManager.Count - 1];
		Assert.Equal(new[] { 1, -1, -1 }, saved.listOfTournament[world.todaysTournament].state);
		System.IO.Directory.Delete(folder, true);

		// The same day the ledger offers the second stage, against its opponent.
		World.Press(Object.FindObjectOfType<TournamentInteractor>());
		Assert.True(Host.RunUntil(() => UI_TournamentLedger.instance != null && !UI_TournamentLedger.instance.opening, 600));
		Assert.Contains(StaticNPCData.Get(t.battleWhom[1]).npcName_obj, UI_TournamentLedger.instance.msg.text);
	}

	// J33: once a stage is lost, the ledger shows the defeat: no go button, and going is refused.
	[Fact]
	public void J33_LostStageEndsTheTournamentInTheLedger()
	{
		NewGame();
		DanceBarn();
		Own(OobletStats.Status.following);
		Tournament.ReturnedFromBattle(BattlePlan.BattleType.tournament, false);
		World.Press(Object.FindObjectOfType<TournamentInteractor>());
		Assert.True(Host.RunUntil(() => UI_TournamentLedger.instance != null && !UI_TournamentLedger.instance.opening, 600));
		Assert.Equal(UI_TournamentLedger.defeatedMsg.ToString(), UI_TournamentLedger.instance.msg.text);
		Assert.False(UI_TournamentLedger.instance.letsGoBtn.gameObject.activeSelf);
		UI_TournamentLedger.instance.LetsGo();
		Assert.Equal(UI_TournamentLedger.defeatedMsg.ToString(), UI_ErrorTip.instance.textContainer.textComponent.text);
		Assert.False(Host.RunUntil(() => UI_ConfirmationDialog.instance != null, 120));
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
		World.RegisterChallengePopups();
		World.RegisterItemAlert();
		World.RegisterErrorTip();
		AssetRegistry.RegisterPrefab("Assets/Prefabs/FX/poof.prefab", go => go.AddComponent<ParticleSystem>());
		EnterLevel(SceneTag.nullwhereTrail);
		SimpleHerder herder = Object.FindObjectOfType<SimpleHerder>();
		Assert.NotNull(herder);
		Assert.Equal(OobletSpecies.shrumbo, herder.herd.ooblets[0].oobletType.species);
		Player.instance.Teleport(herder.transform.position + new Vector3(1, 0, 0), Quaternion.identity);
		Assert.True(Host.RunUntil(() => herder.CanBeInteractedWith(), 120));

		World.Press(herder);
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

	// J30: the day-end re-roll gives the trail its herd from the scene data, whose species' seed
	// (the one a won battle gives, J32) is a creature bulb.
	[Fact]
	public void J30_DayEndRerollGivesTheTrailItsHerd()
	{
		NewGame();
		RegionLog.ResetHerds_STATIC(); // the day-end re-roll of every region's herds
		RegionLog region = RegionLog.Get(SceneTag.nullwhereTrail);
		Assert.Single(region.herdLogs);
		OobletStats wild = region.herdLogs[0].ooblets[0];
		Assert.Equal(OobletSpecies.shrumbo, wild.oobletType.species);
		Assert.Equal(WorldItemManager.CropTag.oobletBulb, wild.oobletType.seed.associatedCrop);
	}

	/// <summary>
	/// The tile tilled for farming, with the house's furniture as a new game
	/// pre-places it (the roster's room counts the coops among the furniture).
	/// </summary>
	static TileObject_Farm TilledWithFurniture(TileData tile)
	{
		TileManager.I().FindOrCreateTile(SceneTag.playerHouse, new Vector3(2, 0, 2));
		Assert.True(TileManager.I().PlaceItem_New(AssetRegistry.Load<PlaceableItem>("Assets/Data/Items/Stool.asset"), new Vector3(2, 0, 2), 0, SceneTag.playerHouse));
		TileObject_Farm farm = tile.FarmData(true);
		farm.Till(null);
		return farm;
	}

	/// <summary>The player's action on a tile with a hotbar slot selected, as TileInteractor hands it on (not yet done).</summary>
	static PlayerInteraction TileAction(TileData tile, int slot)
	{
		InventoryManager.I().SelectHotbarItem(slot);
		var i = new PlayerInteraction(null, InventoryManager.I().SelectedHotbarItem(), 0);
		tile.DetermineAction(i);
		return i;
	}

	// J30: the won bulb seed planted in tilled farm soil and watered grows in a day; the player's
	// harvest raises the creature out of the ground (the bulb's harvest animation, the get panel)
	// and it joins the roster as a follower, the bulb gone from the tile.
	[Fact]
	public void J30_PlantedBulbSeedGrowsIntoANewCreature()
	{
		NewGame();
		AssetRegistry.RegisterPrefab("Assets/Prefabs/Crops/OobletBulbHarvest.prefab", delegate(GameObject go)
		{
			go.AddComponent<CinematicEvent>();
			World.Child<Animator>(go, "bulb").enabled = false;
			World.Child<ParticleSystem>(go, "dirt");
		});
		AssetRegistry.RegisterPrefab("Assets/Prefabs/RootBouncer.prefab", go => go.AddComponent<Animation>());
		World.RegisterPanel<UI_GenericModal>();
		World.RegisterPanel<UI_OobletGet>(delegate(GameObject root, UI_OobletGet panel)
		{
			panel.creatureNameBox = World.Child<RectTransform>(root, "nameBox");
			World.Child<TMPro.TextMeshProUGUI>(panel.creatureNameBox.gameObject, "header");
			panel.gimmeButton = World.Child<UnityEngine.UI.Button>(root, "gimme");
			panel.oobletDescription = World.Contained(root, "description");
			panel.itemName = World.Contained(root, "name");
			panel.oobletHook = World.Child<RectTransform>(root, "oobletHook");
		});
		GameManager gm = EnterLevel(SceneTag.playerFarm, scene => new GameObject("tiles").AddComponent<TileInteractor>());
		SeedItem seed = OobletLibrary.Get().GetOobletType(OobletSpecies.shrumbo).seed;
		InventoryManager.PlayerInv().Add(seed, 1);
		TileData tile = TileManager.I().FindOrCreateTile(SceneTag.playerFarm, new Vector3(3, 0, 6));
		TileObject_Farm farm = TilledWithFurniture(tile);

		TileAction(tile, 2).TryToTriggerActionMethod();
		Assert.True(farm.cropPlanted);
		Assert.Equal(0, InventoryManager.PlayerInv().NumberOfThisItem(seed));
		farm.Water();
		gm.FastTickForward(farm.crop.GetGrowTime(farm.rarityIfOoblet));
		Assert.True(farm.CropIsGrown());

		Assert.Empty(OobletManager.I().playerOoblets);
		TileAction(tile, 5).TryToTriggerActionMethod();
		PlayerOoblet grown = Assert.Single(OobletManager.I().playerOoblets);
		Assert.Equal(OobletSpecies.shrumbo, grown.stats.oobletType.species);
		Assert.False(farm.cropPlanted);
		Assert.Equal(1, Stats.Statistics.I().GetCountOfAction(Stats.ActionType.raiseOoblet));
		Assert.True(Host.RunUntil(() => UI_OobletGet.instance != null && !UI_OobletGet.instance.opening, 600));
		Assert.Contains("Shrumbo", UI_OobletGet.instance.itemName.textComponent.text);
		UI_OobletGet.instance.BeginClose(); // its "gimme" button
		Assert.True(Host.RunUntil(() => grown.stats.status == OobletStats.Status.following, 300));
		Assert.NotNull(grown.stats.OC().GetComponent<FollowBaby>());
	}

	// J30 (rules the bulb's tile rests on): the hoe can't dig up a growing bulb, and a grown one
	// stays in the ground while the roster is full.
	[Fact]
	public void J30_BulbResistsTheHoeAndWaitsForRoomInTheRoster()
	{
		NewGame();
		World.RegisterAudioSources();
		TileData tile = TileManager.I().FindOrCreateTile(SceneTag.playerFarm, new Vector3(3, 0, 6));
		TileObject_Farm farm = TilledWithFurniture(tile);
		farm.PlantSeed_Simple(OobletLibrary.Get().GetOobletType(OobletSpecies.shrumbo).seed);
		farm.Water();
		Assert.Equal("CantUntill", TileAction(tile, 1).GetActionString(false));

		GameManager.I().FastTickForward(farm.crop.GetGrowTime(farm.rarityIfOoblet));
		Assert.Equal("Harvest", TileAction(tile, 5).GetActionString(false));
		while (OobletManager.I().playerOoblets.Count < OobletManager.I().MaxPlayerOoblets())
			Own(OobletStats.Status.atHome);
		Assert.Equal("NoRoom", TileAction(tile, 5).GetActionString(false));
	}

	// J32 (rules under the battle, not from BeginBattle): a level-1 creature's deck, the dealt
	// hand and beats, and the AI picking the strongest move it can afford.
	[Fact]
	public void J32_DeckHandBeatsAndAIPickTheStrongestAffordableMove()
	{
		NewGame();
		PlayerOoblet po = OobletManager.I().MakePlayerOoblet(ShrumboTemplate(), false);
		GameObject body = Object.Instantiate(AssetRegistry.Load<GameObject>("Assets/Prefabs/Ooblets/Shrumbo.prefab"));
		body.GetComponent<OobletController>().stats = po.stats;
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

	// J33 (the daily refresh): just after midnight the day's tick drops today's tournament for a
	// new one, and the week's schedule and prizes move on a day.
	[Fact]
	public void J33_MidnightBringsANewTournamentAndShiftsTheWeek()
	{
		NewGame();
		World.RegisterAudioSources();
		Tournament today = Tournament.Get();
		Tournament.PlayStyle[] week = (Tournament.PlayStyle[])Tournament.GetSchedule().Clone();
		var prizes = new List<OobletsItem>(WorldManager.I().tournamentPrizes_New);

		GameManager.I().FastTickUntil(2);
		Assert.NotSame(today, Tournament.Get());
		Assert.Equal(week[1..], Tournament.GetSchedule()[..6]);
		Assert.Equal(7, Tournament.GetSchedule().Length);
		Assert.Equal(prizes.GetRange(1, 6), WorldManager.I().tournamentPrizes_New.GetRange(0, 6));
		Assert.Equal(7, WorldManager.I().tournamentPrizes_New.Count);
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
