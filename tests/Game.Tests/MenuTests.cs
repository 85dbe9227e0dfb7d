using System;
using System.IO;
using LaundryBear;
using LaundryBear.PlatformServices;
using OobSave;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using RAction = RewiredConsts.Action;

/// <summary>J2-J5: platform user and storage, main menu, debug scenarios, new game.</summary>
[Collection("engine")]
public class MenuTests
{
	/// <summary>
	/// Boots the way the start does, with the main menu scene's controller and the prefabs the
	/// menu opens (fader, dev news, EULA, logo, menu, its music's audio sources) registered, into
	/// a fresh storage folder (optionally holding a save index), and runs until the menu's first
	/// panels are up.
	/// </summary>
	static string BootToMenu(string tocJson = null)
	{
		string folder = Path.Combine(Path.GetTempPath(), "menutests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		if (tocJson != null) File.WriteAllText(Path.Combine(folder, NewSaveManager.oobletsTocPath), tocJson);
		GameHost.Prepare(folder);
		GameHost.RegisterMainMenu();
		World.RegisterFader();
		World.RegisterAudioSources();
		World.RegisterPanel<UI_DevNews>((root, p) =>
		{
			RectTransform card = World.Child<RectTransform>(root, "card");
			World.Child<TextMeshProUGUI>(card.gameObject, "header");
			World.Child<TextMeshProUGUI>(card.gameObject, "body");
			World.Child<Image>(World.Child<RectTransform>(card.gameObject, "mask").gameObject, "image");
			p.newsItems = new[] { new UI_DevNews.NewsItem { carouselRt = card, ni = AssetRegistry.Load<NewsItem>("Assets/Data/UI/News/welcome.asset") } };
			p.readMoreBtn = Contained(root, "readMore");
		});
		World.RegisterPanel<UI_Eula>((root, p) =>
		{
			p.t = World.Child<TextMeshProUGUI>(root, "t");
			p.ct1 = World.Child<TextMeshProUGUI>(root, "ct1");
			p.ct2 = World.Child<TextMeshProUGUI>(root, "ct2");
			p.iAgreeBtn = Contained(root, "agree").transform.parent.gameObject;
			p.declineBtn = Contained(root, "decline").transform.parent.gameObject;
			p.eulaText = AssetRegistry.Load<TextAsset>("Assets/Text/Eula.txt"); // the agreement text the panel points at
		});
		World.RegisterPanel<UI_AnimatedLogo>((root, p) =>
		{
			p.logoGrp = World.Child<RectTransform>(root, "logo");
			p.logoGrp.gameObject.AddComponent<SinScaleAnimate>();
			p.o1 = p.o2 = p.b = p.l = p.e = p.t = p.s = World.Child<Transform>(p.logoGrp.gameObject, "letter");
			p.bgs = new Transform[0];
			p.halloweenDate = World.Child<TextMeshProUGUI>(root, "date");
			p.halloweenSection = World.Child<RectTransform>(root, "halloween").gameObject;
			p.halloweenLog_en = World.Child<RectTransform>(root, "en").gameObject;
			p.halloweenLog_lat = World.Child<RectTransform>(root, "lat").gameObject;
		});
		World.RegisterPanel<UI_NewMainMenu>((root, p) =>
		{
			p.loadGameBtn = World.Child<Button>(root, "load").gameObject;
			p.quitBtn = World.Child<Button>(root, "quit").gameObject;
			p.update_text = new TMP_Text[] { World.Child<TextMeshProUGUI>(root, "update") };
			p.helpAndCommunity_console = new TMP_Text[0];
			p.helpAndCommunity_desktop = new TMP_Text[] { World.Child<TextMeshProUGUI>(root, "help") };
			p.tipText = World.Child<TextMeshProUGUI>(root, "tip");
			p.tipContainer = World.Child<RectTransform>(root, "tipContainer");
			p.eases = new Prime31.ZestKit.EaseType[4];
			p.tipTime = new float[8];
			// The debug scenarios' buttons: a row per scenario, its label and tooltip.
			p.debugScenarioButtons = World.List(root, "debugScenarios", row =>
			{
				row.AddComponent<ToolTippableUI>();
				World.Child<TextMeshProUGUI>(row, "text");
			});
		});
		Assert.True(Host.RunUntil(() => GameHost.Booted() && UI_DevNews.instance != null, 3000));
		return folder;
	}

	static ContainedText Contained(GameObject parent, string name)
	{
		ContainedText c = World.Child<ContainedText>(World.Child<RectTransform>(parent, name).gameObject, "text");
		c.container = c.GetComponent<RectTransform>();
		c.textComponent = World.Child<TextMeshProUGUI>(c.gameObject, "tmp");
		return c;
	}

	/// <summary>The settings panel and the credits.</summary>
	static void RegisterSettings()
	{
		World.RegisterSettingsPanel();
		World.RegisterPanel<UI_Credits>((root, p) => p.mask = World.Child<Mask>(root, "mask"));
	}

	/// <summary>
	/// The player prefab (DataLibrary.playerPrefab2) with the 3D look its model carries: the
	/// PlayerCreator with its body skins, the head hook the hair hangs on, and the face (eyes,
	/// brows, mouth) its FaceAnimator drives.
	/// </summary>
	static void RegisterCreatorPlayer()
	{
		World.RegisterPlayer();
		GameObject prefab = AssetRegistry.Load<GameObject>("Assets/Prefabs/Player.prefab");
		GameObject model = prefab.transform.Find("model").gameObject;
		Transform head = prefab.transform.Find("model/spine/head");
		PlayerCreator creator = model.AddComponent<PlayerCreator>();
		creator.headHook = World.Child<Transform>(head.gameObject, "headHook");
		foreach (string skin in new[] { "underShirt", "underShorts" })
		{
			SkinnedMeshRenderer r = World.Child<SkinnedMeshRenderer>(model, skin);
			r.sharedMesh = new Mesh { name = skin };
			if (skin == "underShirt") creator.upperSkin = r; else creator.lowerSkin = r;
		}
		World.PlayerFace(head);
	}

	/// <summary>
	/// The look screen as its prefab lays it out: three sections (skin, hair, hair colour), each
	/// with its header and a list whose rows hold the swatch (btn_root, fg, icon) and the chosen dot.
	/// </summary>
	static void RegisterLookPanels()
	{
		World.RegisterErrorTip();
		World.RegisterPanel<UI_PlayerCreator>((root, p) =>
		{
			p.cs = AssetRegistry.Load<CameraSetting>("Assets/Data/Cameras/default.asset");
			p.playerName = new TMP_Text[] { World.Child<TextMeshProUGUI>(root, "n0"), World.Child<TextMeshProUGUI>(root, "n1"), World.Child<TextMeshProUGUI>(root, "n2") };
			p.doneBtn = World.Child<Image>(root, "done").gameObject.AddComponent<AltButtonJuice2>();
			p.sections = new CanvasGroup[3];
			ListBehaviourHandler[] lists = new ListBehaviourHandler[3];
			for (int i = 0; i < 3; i++)
			{
				p.sections[i] = World.Child<CanvasGroup>(root, "section" + i);
				p.sections[i].gameObject.AddComponent<Image>();
				World.Child<TextMeshProUGUI>(p.sections[i].gameObject, "header");
				lists[i] = World.Child<ListBehaviourHandler>(p.sections[i].gameObject, "list");
				lists[i].uiList = lists[i].gameObject.AddComponent<UI_List>();
				GameObject row = World.Child<RectTransform>(lists[i].gameObject, "choice").gameObject;
				Image swatch = World.Child<Image>(row, "btn_root");
				swatch.gameObject.AddComponent<Button>();
				World.Child<Image>(swatch.gameObject, "fg");
				World.Child<Image>(swatch.gameObject, "icon");
				World.Child<RectTransform>(row, "dot");
				lists[i].uiList.sourceItem = row;
			}
			p.skinColourLbh = lists[0];
			p.hairShapeLbh = lists[1];
			p.hairColourLbh = lists[2];
		});
		World.RegisterPanel<UI_OutfitChooser>((root, p) => p.cs = AssetRegistry.Load<CameraSetting>("Assets/Data/Cameras/default.asset"));
		World.RegisterPanel<UI_PreviewCharacter>((root, p) => p.playerName = new TMP_Text[]
		{
			World.Child<TextMeshProUGUI>(root, "n0"), World.Child<TextMeshProUGUI>(root, "n1"), World.Child<TextMeshProUGUI>(root, "n2")
		});
	}

	/// <summary>The name screen (its three headers, the stage camera) and the on-screen keyboard it opens.</summary>
	static void RegisterNamePanels()
	{
		World.RegisterPanel<UI_SaveFileCreator2>((root, p) =>
		{
			p.cs = AssetRegistry.Load<CameraSetting>("Assets/Data/Cameras/default.asset");
			p.header = new TMP_Text[] { World.Child<TextMeshProUGUI>(root, "h0"), World.Child<TextMeshProUGUI>(root, "h1"), World.Child<TextMeshProUGUI>(root, "h2") };
		});
		World.RegisterKeyboard();
	}

	/// <summary>A save index with one game in it and the agreement given.</summary>
	const string TocWithOneGame = "{\"eulaAgreed\":true,\"saveGames\":[{\"gameName\":\"gm_Monday1_360\",\"latestSave\":0,\"gummies\":250,\"gameDay\":4,\"playerName\":\"Pim\"}]}";

	// J3: the menu scene's controller mounts storage, loads prefs and the save index, opens the
	// dev news and the EULA (never agreed), loads the backdrop; agreeing writes the index; Play
	// opens the logo and the menu with the update text.
	[Fact]
	public void MainMenuStartsWithNewsEulaAndMenu()
	{
		string folder = BootToMenu();
		Assert.True(Host.RunUntil(() => UI_Eula.instance != null, 60));
		Assert.True(Services.ServiceManager.storageExists);
		Assert.True(MetaManager.UserPrefsAreLoaded());
		Assert.True(OobletsTOCHolder.Loaded());
		Assert.False(OobletsTOC.HasSaves());
		Assert.True(SceneManager.GetSceneByName("bt_ForMM").isLoaded);
		Assert.NotNull(FadeInFadeOut.instance);
		Assert.Equal("Welcome back", UI_DevNews.instance.newsItems[0].carouselRt.Find("header").GetComponent<TMP_Text>().text);
		Assert.Equal("What is new in this version.", UI_DevNews.instance.newsItems[0].carouselRt.Find("body").GetComponent<TMP_Text>().text);
		Assert.Equal("Read the <b><color=#FF5533>terms</b></color>.", UI_Eula.instance.t.text);

		UI_Eula.instance.Agree();
		Assert.True(Host.RunUntil(() => File.Exists(Path.Combine(folder, NewSaveManager.oobletsTocPath)), 60));
		Assert.True(JsonUtility.FromJson<OobletsTOC>(File.ReadAllText(Path.Combine(folder, NewSaveManager.oobletsTocPath))).eulaAgreed);

		UI_DevNews.instance.Play();
		Host.RunFrames(2);
		Assert.NotNull(UI_AnimatedLogo.instance);
		UI_NewMainMenu menu = UI_NewMainMenu.instance;
		Assert.NotNull(menu);
		Assert.Equal("• Menu, news and save index\n• Fixes\n", menu.update_text[0].text);
		Assert.False(menu.loadGameBtn.activeSelf); // no saves: no "Load"
		Assert.True(menu.quitBtn.activeSelf);
	}

	// J3 rules: a refused EULA keeps the panel up with an error; an index that has the agreement
	// and a game skips the EULA and shows "Load".
	[Fact]
	public void EulaRefusalAndKnownIndex()
	{
		BootToMenu();
		Assert.True(Host.RunUntil(() => UI_Eula.instance != null, 60));
		World.RegisterErrorTip();
		UI_Eula.instance.Disagree();
		Assert.NotNull(Object.FindObjectOfType<UI_ErrorTip>());
		Assert.False(UI_Eula.instance.closing);
		Assert.False(OobletsTOC.Get().eulaAgreed);

		BootToMenu(TocWithOneGame);
		Host.RunFrames(5);
		Assert.True(UI_Eula.instance == null);
		UI_DevNews.instance.Play();
		Host.RunFrames(2);
		Assert.True(UI_NewMainMenu.instance.loadGameBtn.activeSelf);
	}

	// J3 settings: from the menu, settings open with the game-only rows hidden (no game runs);
	// Apply writes the prefs file and rebuilds the menu and logo; credits open from settings and
	// close on cancel.
	[Fact]
	public void MenuSettingsApplyAndOpenCredits()
	{
		string folder = BootToMenu(TocWithOneGame);
		UI_DevNews.instance.Play();
		Host.RunFrames(2);
		RegisterSettings();
		UI_NewMainMenu menu = UI_NewMainMenu.instance;
		menu.OpenSettings();
		UI_Settings settings = UI_Settings.instance;
		Assert.False(settings.runningGameSpecificSettings[0].activeSelf);

		settings.SFXInc(-25);
		settings.Apply();
		var onDisk = JsonUtility.FromJson<MetaManager.UserPreferences>(File.ReadAllText(Path.Combine(folder, NewSaveManager.oobletsPrefsPath)));
		Assert.Equal(0.5f, onDisk.sfxVolume, 3);
		Assert.True(Host.RunUntil(() => UI_Settings.instance == null, 120));
		Assert.NotNull(UI_NewMainMenu.instance);
		Assert.NotSame(menu, UI_NewMainMenu.instance);
		Assert.NotNull(UI_AnimatedLogo.instance);

		UI_NewMainMenu.instance.OpenSettings();
		UI_Settings.instance.Credits();
		UI_Credits credits = UI_Credits.instance;
		Assert.NotNull(credits);
		Assert.True(credits.mask.enabled);
		Host.RunFrames(30);
		Rewired.Player player = Rewired.ReInput.players.GetPlayer(0);
		player.SetButton(RAction.Cancel, true);
		Host.Frame();
		player.SetButton(RAction.Cancel, false);
		Assert.True(Host.RunUntil(() => UI_Credits.instance == null, 120));
	}

	// J3 continue: "Load" fades out to the empty scene in the load state, where the save list opens.
	[Fact]
	public void MenuContinueReachesTheSaveList()
	{
		BootToMenu(TocWithOneGame);
		UI_DevNews.instance.Play();
		Host.RunFrames(2);
		World.RegisterPanel<UI_MultisaveLoadGame>((root, p) =>
		{
			p.savesLbh = World.Child<ListBehaviourHandler>(root, "saves");
			p.savesLbh.uiList = p.savesLbh.gameObject.AddComponent<UI_List>();
			GameObject item = World.Child<RectTransform>(p.savesLbh.gameObject, "save").gameObject;
			World.Child<TextMeshProUGUI>(item, "date");
			GameObject btn = World.Child<Button>(item, "btn").gameObject;
			World.Child<TextMeshProUGUI>(btn, "name");
			GameObject grp = World.Child<RectTransform>(btn, "grp").gameObject;
			foreach (string c in new[] { "gummiesContainer", "dayContainer" })
			{
				ContainedText t = World.Child<ContainedText>(grp, c);
				t.container = t.GetComponent<RectTransform>();
				t.textComponent = World.Child<TextMeshProUGUI>(t.gameObject, "tmp");
			}
			btn.AddComponent<ToolTipper>();
			p.savesLbh.uiList.sourceItem = item;
		});
		World.RegisterTooltipper(); // the selected save's hints
		// The empty scene holds only the UI event system.
		AssetRegistry.RegisterScene("emptyScene", scene => new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem)));
		UI_NewMainMenu.instance.VerifyUserSelectionAndLoadSaveGame();
		Assert.Equal(MetaManager.MetaManagerState.loadSavedGame, MetaManager.I().state);
		Assert.True(Host.RunUntil(() => UI_MultisaveLoadGame.instance != null, 900));
		Assert.Equal("emptyScene", SceneManager.GetActiveScene().name);
		Host.RunFrames(2);
		Transform entry = UI_MultisaveLoadGame.instance.savesLbh.uiList.items[0].transform;
		Assert.Equal("Pim", entry.Find("btn/name").GetComponent<TMP_Text>().text);
	}

	// J3 quit: the menu's quit stops the audio and quits through the platform (Application.Quit).
	[Fact]
	public void MenuQuitStopsAudioAndQuits()
	{
		BootToMenu();
		UI_DevNews.instance.Play();
		Host.RunFrames(2);
		AudioSource music = new GameObject("music").AddComponent<AudioSource>();
		music.Play();
		bool asked = false;
		Application.wantsToQuit += () => asked = true;
		UI_NewMainMenu.instance.QuitToDesktop();
		Assert.False(music.isPlaying);
		Assert.True(asked);
		Assert.True(DataManager.IsExitingApplication); // OnApplicationQuit reached the services
		DataManager.IsExitingApplication = false;
	}
	// J2: the PC platform has no user selection, so the menu mounts a storage and all save files go through it.
	[Fact]
	public void StorageMountsAndReadsWritesAndDeletesFiles()
	{
		Assert.True(GameHost.Boot());
		ServiceManager sm = ServiceLocator.GetService<ServiceManager>();
		bool? mounted = null;
		sm.CreateStorage(ok => mounted = ok);
		Assert.True(Host.RunUntil(() => mounted != null, 60));
		Assert.True(mounted);
		string path = "j2test/a/b/file.sav";
		string onDisk = Path.Combine(sm.GetSaveDirectory(), path);
		if (File.Exists(onDisk)) File.Delete(onDisk);

		StorageResult? saved = null;
		sm.SaveFileAsync(path, "hello", r => saved = r);
		Assert.True(Host.RunUntil(() => saved != null, 60));
		Assert.Equal(StorageResult.Success, saved);
		Assert.Equal("hello", File.ReadAllText(onDisk));

		string loaded = null;
		sm.LoadFileAsync(path, (StorageResult r, string s) => loaded = s);
		Assert.True(Host.RunUntil(() => loaded != null, 60));
		Assert.Equal("hello", loaded);

		bool? deleted = null;
		sm.DeleteFileAsync(path, ok => deleted = ok);
		Assert.True(Host.RunUntil(() => deleted != null, 60));
		Assert.True(deleted);
		Assert.False(File.Exists(onDisk));

		// A missing file answers NotFound with no contents, as the save loader checks.
		StorageResult? missing = null;
		string contents = "x";
		sm.LoadFileAsync(path, (StorageResult r, string s) => { missing = r; contents = s; });
		Assert.True(Host.RunUntil(() => missing != null, 60));
		Assert.Equal(StorageResult.NotFound, missing);
		Assert.Null(contents);
	}

	// J2 controllers on PC: the platform ties no pad to a user, so rebinding leaves player 0's
	// controllers as they are and never asks for a controller; a pad plugged in is announced, and
	// pulling it mid-game pauses with an alert, still without the platform's no-controller screen.
	[Fact]
	public void PadsComeAndGoWithoutUserBindingOnPc()
	{
		World.NewGame();
		// The menu has mounted storage and read the user's settings (keyboard and mouse) before.
		World.MountStorage(null, true);
		new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
		World.RegisterErrorTip();
		World.RegisterPanel<UI_PauseMenu>((root, p) =>
		{
			p.mainMenuGrp = World.Child<RectTransform>(root, "mainMenu").gameObject;
			p.saveBtnGrp = World.Child<RectTransform>(root, "save").gameObject;
			p.saveQuitBtnGrp = World.Child<RectTransform>(root, "saveQuit").gameObject;
		});
		ServiceManager sm = ServiceLocator.GetService<ServiceManager>();
		Rewired.Joystick pad = Rewired.ReInput.controllers.ConnectJoystick("Pad");
		Host.RunFrames(2);
		Assert.Equal("Controller \"Pad\" has connected!", UI_ErrorTip.instance.textContainer.text);

		int before = sm.GetRewiredPlayer().controllers.joystickCount;
		sm.UpdateControllerBindings();
		Assert.Equal(before, sm.GetRewiredPlayer().controllers.joystickCount);
		Assert.Null(Object.FindObjectOfType<UI_PlatformNoControllers>());

		// Playing on the pad; pulling the last pad goes back to keyboard and mouse.
		MetaManager.I().SetControlSchemeTo(DeveloperSettings.ControlScheme.controller);
		Rewired.ReInput.controllers.DisconnectJoystick(pad.id);
		Host.RunFrames(2);
		Assert.NotNull(UI_PauseMenu.instance);
		Assert.Equal("Controller \"Pad\" has disconnected!", UI_ErrorTip.instance.textContainer.text);
		Assert.Equal(DeveloperSettings.ControlScheme.keyboardAndMouse, MetaManager.I().ControlScheme());
		Assert.Null(Object.FindObjectOfType<UI_PlatformNoControllers>());
	}

	// J5: the seeding the menu's new game ends in (World.NewGame runs StartingScenario.Initialize on DataLibrary.cola).
	[Fact]
	public void NewGameSeedsTheWorldFromTheColaScenario()
	{
		World.NewGame();
		World.RegisterAudioSources();
		StartingScenario cola = DataLibrary.Get().cola;
		Assert.Same(cola, MetaManager.I().currentScenario);
		Assert.Equal(MetaManager.MetaManagerState.game, MetaManager.I().state);
		Assert.StartsWith("gm_", MetaManager.I().gameName);
		Assert.True(GameManager.I().gameRunning);
		Assert.Equal(cola.startDay, GameManager.I().day);
		Assert.Equal(cola.money, ManagerSingleton<InventoryManager>.I().money);
		Assert.Equal(1, InventoryManager.PlayerInv().HowManyOfThis(cola.starterItems[0]));
		Assert.Equal(1, InventoryManager.PlayerInv().HowManyOfThis(cola.starterItems[1]));
		Assert.NotNull(EventChain_PantsabearHill.instance);
		Assert.Single(ManagerSingleton<WorldManager>.I().hankerNPCs);
		// The clock runs from the scenario's start time.
		int t = GameManager.I().timeOfDayInTicks;
		Host.RunFrames(120);
		Assert.True(GameManager.I().timeOfDayInTicks > t);
	}

	// J5 from the menu: "New game" launches the COLA scenario, fades out and loads its first scene,
	// the creator stage: the player is made at its entrance and stands on the stage, the screen
	// fades back in, and the game, still held out of play, hands over to the name screen.
	[Fact]
	public void MenuNewGameLaunchesColaIntoItsFirstScene()
	{
		BootToMenu();
		RegisterCreatorPlayer();
		RegisterNamePanels();
		RegisterCreatorStage(DataLibrary.Get().cola.defaultScene.ToString());
		UI_DevNews.instance.Play();
		Host.RunFrames(2);
		UI_NewMainMenu.instance.VerifyUserSelectionAndLaunchScenario("COLA");
		StartingScenario cola = DataLibrary.Get().cola;
		Assert.Same(cola, MetaManager.I().currentScenario);
		Assert.Equal(MetaManager.MetaManagerState.createNewGame, MetaManager.I().state);
		Assert.Equal(-1, GameManager.I().day);
		Assert.True(UI_NewMainMenu.instance == null || UI_NewMainMenu.instance.closing);
		Assert.True(Host.RunUntil(() => GameManager.I().currentScene == cola.defaultScene, 900));
		Assert.Equal(cola.defaultScene.ToString(), SceneManager.GetActiveScene().name);
		Assert.True(Host.RunUntil(() => GameManager.I().sceneTransition == null && FadeInFadeOut.instance.tweenValue <= 0.01f, 300));
		Assert.NotNull(UI_NewOnScreenKeyboard.instance);
		Assert.Equal(new Vector3(0, 0, 8), Player.instance.transform.position);
		Assert.Equal(GameManager.GameState.cutscene, GameManager.I().currentState);
	}

	// J5 name entry: arriving in the new-game state opens the name screen; the keyboard refuses a
	// one-letter name, keeps only letters of a real one as the player's name, and opens the look screen.
	[Fact]
	public void NameEntryKeepsThePlayersName()
	{
		Assert.True(GameHost.Boot());
		new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
		World.RegisterErrorTip();
		RegisterNamePanels();
		World.RegisterPanel<UI_PlayerCreator>();
		MetaManager.I().EnterState(MetaManager.MetaManagerState.createNewGame);
		MetaManager.I().EmptySceneLoaded();
		Assert.True(Host.RunUntil(() => UI_NewOnScreenKeyboard.instance != null, 10));
		UI_NewOnScreenKeyboard keyboard = UI_NewOnScreenKeyboard.instance;
		InventoryManager inv = ManagerSingleton<InventoryManager>.I();
		string before = inv.PlayerName;

		keyboard.inputField.text = "P";
		keyboard.Done();
		Assert.NotNull(Object.FindObjectOfType<UI_ErrorTip>());
		Assert.Equal(before, inv.PlayerName);

		keyboard.inputField.text = "Pim 2";
		keyboard.Done();
		Assert.Equal("Pim ", inv.PlayerName);
		Assert.True(UI_SaveFileCreator2.instance.closing);
		Assert.NotNull(UI_PlayerCreator.instance);
	}

	// J5 rule: a scenario name the menu has no handler for shows an error and launches nothing.
	[Fact]
	public void MenuRefusesAnUnknownScenarioName()
	{
		Assert.True(GameHost.Boot());
		World.RegisterPanel<UI_NewMainMenu>((root, p) => p.loadGameBtn = new GameObject("load"));
		UI_NewMainMenu menu = ManagerSingleton<UIManager>.I().GetPanel<UI_NewMainMenu>();
		World.RegisterErrorTip();
		new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
		menu.VerifyUserSelectionAndLaunchScenario("NOPE");
		Assert.NotNull(Object.FindObjectOfType<UI_ErrorTip>());
		Assert.Null(MetaManager.I().currentScenario);
		Assert.NotEqual(MetaManager.MetaManagerState.createNewGame, MetaManager.I().state);
	}

	// J5 character creation: the preview's "begin" seeds the world, keeps the chosen look, and loads the town.
	[Fact]
	public void PreviewBeginGameKeepsTheCharacterAndLoadsTheTown()
	{
		Assert.True(GameHost.Boot());
		// The creator stage runs with the menu's scenario current (the stage itself is a scene, not written here).
		MetaManager.I().currentScenario = DataLibrary.Get().cola;
		World.RegisterFader();
		InventoryManager inv = ManagerSingleton<InventoryManager>.I();
		inv.PlayerName = "Pim";
		inv.playerSkinIndex = 2;
		inv.hairColor = 3;
		World.RegisterPanel<UI_PreviewCharacter>((root, p) => p.playerName = new TMP_Text[]
		{
			World.Child<TextMeshProUGUI>(root, "n0"), World.Child<TextMeshProUGUI>(root, "n1"), World.Child<TextMeshProUGUI>(root, "n2")
		});
		UI_PreviewCharacter preview = ManagerSingleton<UIManager>.I().GetPanel<UI_PreviewCharacter>();
		Assert.True(Host.RunUntil(() => !preview.opening, 300));
		preview.BeginGame();
		Assert.Equal(MetaManager.MetaManagerState.game, MetaManager.I().state);
		Assert.Equal("Pim", inv.PlayerName);
		Assert.Equal(2, inv.playerSkinIndex);
		Assert.Equal(3, inv.hairColor);
		Assert.Equal(DataLibrary.Get().cola.money, inv.money);
		Assert.Equal(SceneTag.newBadgetown_whitebox, GameManager.I().sceneTransition._sceneTag);
	}

	/// <summary>
	/// The creator stage scene `name` (a level whose one entrance walks in to the stage): its camera
	/// setting, the creatures' entrance, a spot named after each clubhouse for its creature (and the
	/// four creatures' prefabs), and the stage the player stands on.
	/// </summary>
	static void RegisterCreatorStage(string name)
	{
		foreach (string species in new[] { "Shrumbo", "Tud", "Bittle", "Sidekey" })
			World.RegisterCreature(species);
		World.RegisterLevel(name, scene =>
		{
			SceneData data = Object.FindObjectOfType<SceneData>();
			data.cameraSetting = AssetRegistry.Load<CameraSetting>("Assets/Data/Cameras/default.asset");
			data.mobletFleePosition = World.Child<Transform>(data.gameObject, "oobEntrance");
			data.mobletFleePosition.position = new Vector3(4, 0, 6);
			for (int i = 1; i < 5; i++)
				new GameObject(((Clubhouse)i).ToString()).transform.position = new Vector3(i, 0, 10);
			new GameObject("stage").AddComponent<PlayerCreatorScene>().transform.position = new Vector3(0, 0, 8);
		}, (SceneTag.notApplicable, new Vector3(0, 0, 2)));
	}

	// J5 creator stage: the stage (camera rig, the player made by GameManager.MakePlayer) sets up
	// the camera, shows the four clubhouse creatures and opens the name screen, whose name opens
	// the look screen. It lists the library's skins, hairs and hair colours; Done refuses until
	// each is picked; the picks land on the player data and the 3D player; the outfit chooser
	// dresses the player in the library's outfits; the preview begins the game with that look.
	[Fact]
	public void LookScreenKeepsTheChosenLookIntoTheGame()
	{
		Assert.True(GameHost.Boot());
		// The menu has mounted storage and read the user's settings (keyboard and mouse) before.
		World.MountStorage(null, true);
		StartingScenario cola = DataLibrary.Get().cola;
		MetaManager.I().currentScenario = cola;
		RegisterCreatorPlayer();
		RegisterLookPanels();
		RegisterNamePanels();
		World.RegisterFader();
		RegisterCreatorStage("creatorStage");
		SceneManager.LoadScene("creatorStage");
		Host.RunFrames(2);
		GameManager.I().MakePlayer(Vector3.zero, Quaternion.identity);
		Assert.True(Host.RunUntil(() => UI_NewOnScreenKeyboard.instance != null, 10));
		OobletController[] dancers = Object.FindObjectsOfType<OobletController>();
		Assert.Equal(new[] { OobletSpecies.shrumbo, OobletSpecies.tud, OobletSpecies.bittle, OobletSpecies.sidekey },
			Array.ConvertAll(dancers, c => c.stats.oobletType.species));
		Assert.Same(Player.instance.transform, CameraLerp.instance.cameraTarget);
		InventoryManager inv = ManagerSingleton<InventoryManager>.I();
		UI_NewOnScreenKeyboard.instance.inputField.text = "Pim";
		UI_NewOnScreenKeyboard.instance.Done();

		UI_PlayerCreator look = UI_PlayerCreator.instance;
		Host.RunFrames(2);
		Assert.Equal(2, look.skinColourLbh.uiList.items.Length);
		Assert.Equal(2, look.hairShapeLbh.uiList.items.Length);
		Assert.Equal(ItemLibrary.Get().playerSkins[1].asColour.B, look.skinColourLbh.uiList.items[1].transform.Find("btn_root").GetComponent<Image>().color);
		Assert.Contains("Pim", look.playerName[0].text);

		look.Done();
		Assert.NotNull(Object.FindObjectOfType<UI_ErrorTip>());
		Assert.Null(UI_OutfitChooser.instance);

		Host.RunFrames(20);
		look.skinColourLbh.Submit(look.skinColourLbh.uiList.items[1]);
		look.hairShapeLbh.Submit(look.hairShapeLbh.uiList.items[1]);
		look.hairColourLbh.Submit(look.hairColourLbh.uiList.items[1]);
		Assert.Equal(1, inv.playerSkinIndex);
		Assert.Equal(3, inv.eyebrowColour);
		Assert.Same(ItemLibrary.Get().playerCreator_possibleHairs[1], inv.hair);
		Assert.Equal(5, inv.hairColor);
		Assert.NotNull(PlayerCreator.worldInstance.hair);
		Host.RunFrames(1);
		Assert.False(look.doneBtn.IsDisabled());
		look.Done();
		Assert.True(look.closing);
		UI_OutfitChooser outfits = UI_OutfitChooser.instance;
		Assert.NotNull(outfits);

		Assert.True(Host.RunUntil(() => inv.wornItems.Count == 1, 120));
		Assert.Same(ItemLibrary.Get().playerCreator_possibleOutfits[0].wornItems[0], inv.wornItems[0]);
		outfits.OutfitInc(1);
		Assert.Same(ItemLibrary.Get().playerCreator_possibleOutfits[1].wornItems[0], inv.wornItems[0]);
		outfits.Confirm();
		UI_PreviewCharacter preview = UI_PreviewCharacter.instance;
		Assert.NotNull(preview);
		Assert.True(Host.RunUntil(() => !preview.opening, 300));
		preview.BeginGame();
		Assert.Equal(MetaManager.MetaManagerState.game, MetaManager.I().state);
		Assert.Equal(1, inv.playerSkinIndex);
		Assert.Same(ItemLibrary.Get().playerCreator_possibleHairs[1], inv.hair);
		Assert.Equal(5, inv.hairColor);
		Assert.Same(ItemLibrary.Get().playerCreator_possibleOutfits[1].wornItems[0], inv.GetWornItemInSlot(WearableType.accessory));
		Assert.Empty(OobletManager.I().playerOoblets); // COLA lists no starter: the first creature is the club's, in the intro
	}

	// J4: a debug quickstart scenario seeds a running game straight away and walks the player
	// into its scene at the cauldron's stand, where play starts.
	[Fact]
	public void DebugScenarioSeedsARunningGame()
	{
		Assert.True(GameHost.Boot());
		World.RegisterFader();
		World.RegisterPlayer();
		World.RegisterAudioSources();
		StartingScenario debug = DataLibrary.Get().debugScenarios[0] as StartingScenario;
		World.RegisterLevel(debug.defaultScene.ToString(), scene => new GameObject("cauldron_standHook").transform.position = new Vector3(-4, 0, 6),
			(SceneTag.seedShop, new Vector3(3, 0, 4)));
		Assert.Equal(StartingScenario.GameInitType.quickstart_debug, debug.gameInitType);
		UI_NewMainMenu.LaunchViaScenario(debug);
		Assert.Equal(MetaManager.MetaManagerState.game, MetaManager.I().state);
		Assert.Equal(debug.money, ManagerSingleton<InventoryManager>.I().money);
		Assert.Equal(debug.startDay, GameManager.I().day);
		Assert.Equal(debug.defaultScene, GameManager.I().sceneTransition._sceneTag);
		Assert.Equal("cauldron_standHook", GameManager.I().sceneTransition.customEntrance);
		GameManager gm = GameManager.I();
		Assert.True(Host.RunUntil(() => gm.InNormalState() && gm.sceneTransition == null, 900));
		Assert.Equal(debug.defaultScene, gm.currentScene);
		Assert.Equal(debug.defaultScene.ToString(), SceneManager.GetActiveScene().name);
		Assert.InRange(Vector3.Distance(Player.instance.transform.position, new Vector3(-4, 0, 6)), 0f, 1.5f);
	}

	// J4: the menu's debug buttons list the debug scenarios; the baked save's button (a save the
	// game wrote of a new game on the farm) loads it into the managers, switches saving off and
	// brings the game back to the saved scene and spot.
	[Fact]
	public void BakedSaveLoadsIntoTheManagers()
	{
		BootToMenu(TocWithOneGame);
		UI_DevNews.instance.Play();
		Host.RunFrames(2);
		World.RegisterPlayer();
		World.RegisterPanel<UI_CutsceneFrame>(); // the arrival's frame
		World.RegisterLevel("playerFarm", null, (SceneTag.seedShop, new Vector3(3, 0, 4)));
		UI_NewMainMenu menu = UI_NewMainMenu.instance;
		menu.DrawDebugScenarioButtons();
		GameObject baked = menu.debugScenarioButtons.uiList.items[1];
		Assert.Equal("bakedFarmSave", baked.transform.Find("text").GetComponent<TMP_Text>().text);
		menu.LaunchViaScenarioButton(baked);
		Assert.Equal(777, ManagerSingleton<InventoryManager>.I().money);
		Assert.True(MetaManager.I().dontAllowSave);
		Assert.Null(NewSaveManager.debugLoadingBakedSaveFile);
		Assert.NotNull(ShopManager.I().seedShop);
		GameManager gm = GameManager.I();
		Assert.True(Host.RunUntil(() => gm.currentScene == SceneTag.playerFarm && gm.InNormalState() && gm.sceneTransition == null, 900));
		Assert.Equal(MetaManager.MetaManagerState.game, MetaManager.I().state);
		Assert.InRange(Vector3.Distance(Player.instance.transform.position, MetaManager.I().lastKnownPosition), 0f, 0.5f);
	}
}
