using System;
using System.IO;
using System.Linq;
using Minigames;
using OobSave;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

/// <summary>J49–J54: the arcade hub (cabinets, tokens, tickets, high scores, cheat screen) and its five games.</summary>
[Collection("engine")]
public class ArcadeTests
{
	const string Token = "27d2fd9bba65e584f919df5a836bf76c";
	const string Ticket = "8d568f3cf5234a8498dcac5f95c6eb03";

	/// <summary>
	/// A running game at the arcade with its save storage mounted, seeded as jobs.md 0.3.5 skips
	/// scenes (World.NewGame's full day one may not run yet); the player prefab and the panels the
	/// hub opens are registered.
	/// </summary>
	static string NewGame()
	{
		string folder = Path.Combine(Path.GetTempPath(), "arcadetests-" + Guid.NewGuid().ToString("N"));
		GameHost.Prepare(folder);
		World.RegisterPlayer();
		AssetRegistry.RegisterPrefab("Assets/Audio/Source2D.prefab", go => go.AddComponent<AudioSource>());
		AssetRegistry.RegisterPrefab("Assets/Audio/Source3D.prefab", go => go.AddComponent<AudioSource>());
		Panel<UI_ErrorTip>(delegate(GameObject root, UI_ErrorTip panel)
		{
			panel.textContainer = World.Child<ContainedText>(root, "text");
			panel.textContainer.container = panel.textContainer.GetComponent<RectTransform>();
			panel.textContainer.textComponent = Text(panel.textContainer.gameObject, "tmp");
			panel.textContainer.gameObject.AddComponent<NewNewTest>();
		});
		Assert.True(Host.RunUntil(GameHost.Booted, 3000));
		bool mounted = false;
		Services.ServiceManager.CreateStorage(ok =>
		{
			MetaManager.I().LoadUserSettings();
			OobletsTOC.LoadIfNull(() => mounted = ok);
		});
		Assert.True(Host.RunUntil(() => mounted && MetaManager.UserPrefsAreLoaded(), 10));
		MetaManager.I().EnterState(MetaManager.MetaManagerState.game);
		MetaManager.I().CreateNewSaveFile();
		GameManager.I().systemToggle = new SystemToggle();
		GameManager.I().gameRunning = true;
		InventoryManager.I().RefreshInventorySize();
		InventoryManager.I().PlayerName = "Tester";
		GameManager.I().currentScene = SceneTag.portForward;
		GameManager.I().currentState = GameManager.GameState.normal;
		// The player as the scene load's MakePlayer makes it (made here outright: a Player left by
		// another test that never woke keeps Player.HasInstance set across Host.Reset, as in Unity).
		Player.instance = UnityEngine.Object.Instantiate(DataLibrary.Get().playerPrefab2, Vector3.zero, Quaternion.identity).GetComponent<Player>();
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
		// The save manager's anti-spam stamp (a static in unscaled seconds) outlives Host.Reset, which
		// rewinds the clock: wait out a previous test's last save in quarter-second frames.
		Assert.True(Host.RunUntil(NewSaveManager.SafeToSave, 2400, 0.25f));
		return folder;
	}

	static void Panel<T>(Action<GameObject, T> build = null) where T : UI_Panel
	{
		World.RegisterPanel<T>(delegate(GameObject root, T panel)
		{
			panel.tweenTemplates = ScriptableObject.CreateInstance<UIPanelTween>();
			panel.tweenTemplates.tweens = new UIPanelTween.Tween[0];
			build?.Invoke(root, panel);
		});
	}

	static TextMeshProUGUI Text(GameObject parent, string name) => World.Child<TextMeshProUGUI>(parent, name);

	/// <summary>A private [SerializeField] of a scene object, filled as the scene file would.</summary>
	static void Fill(object target, string field, object value)
	{
		target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
	}

	static object Read(object target, string field)
	{
		return target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);
	}

	static CollectableItem Item(string uuid) => FullItemLibrary.Get().GetItemByUUID(uuid);

	static ArcadeMinigamesManager Arcade => ArcadeMinigamesManager.I();

	static string SlotFile(string folder)
	{
		return Path.Combine(folder, "SaveData", MetaManager.I().gameName, MetaManager.I().saveIndex + ".sav");
	}

	// ---------------------------------------------------------------- J49 hub

	/// <summary>A cabinet in the hub with its ticket feed beside it, as the portForward scene holds one.</summary>
	static ArcadeInteractable Cabinet(SceneTag game, string mode, bool cameraRig = true)
	{
		GameObject stand = new GameObject("cabinetStand");
		GameObject feed = new GameObject("ticketFeed", typeof(Animator));
		feed.transform.SetParent(stand.transform, false);
		feed.AddComponent<ArcadeTicketFeed>();
		GameObject go = new GameObject("cabinet");
		go.transform.SetParent(stand.transform, false);
		go.SetActive(false);
		ArcadeInteractable cabinet = go.AddComponent<ArcadeInteractable>();
		cabinet.leadsToScene = game;
		cabinet.gameMode = mode;
		Transform spot = World.Child<Transform>(go, "goIntoHere");
		Fill(cabinet, "goIntoHere", spot);
		Fill(cabinet, "cutsceneCameraTarget", spot);
		Fill(cabinet, "cutsceneCamSettings", CameraLibrary.Get().GetCameraSetting("default"));
		if (!cameraRig)
		{
			go.SetActive(true);
			return cabinet;
		}
		// The scene's camera rig.
		GameObject cam = new GameObject("Main Camera", typeof(Camera));
		cam.tag = "MainCamera";
		GameObject rig = new GameObject("CameraRig");
		rig.SetActive(false);
		CameraLerp lerp = rig.AddComponent<CameraLerp>();
		lerp.pitchController = World.Child<Transform>(rig, "pitch");
		lerp.twistController = World.Child<Transform>(lerp.pitchController.gameObject, "twist");
		lerp.cameraTransform = cam.transform;
		lerp.cameraSetting = CameraLibrary.Get().GetCameraSetting("default");
		rig.SetActive(true);
		go.SetActive(true);
		return cabinet;
	}

	[Fact]
	public void J49_CabinetTokenScoreTicketsHighScoreSaveAndPayout()
	{
		string folder = NewGame();
		InventoryContainer inv = InventoryManager.PlayerInv();
		inv.Add(Item(Token), 1);
		ArcadeInteractable cabinet = Cabinet(SceneTag.arcade_weave, "B");

		// The player presses the cabinet: walk in (already standing there), set the mode, load the game.
		var press = new PlayerInteraction(null, null, 0);
		cabinet.DetermineAction(press);
		press.TryToTriggerActionMethod();
		Host.RunFrames(2);
		Assert.Equal("b", ArcadeMinigamesManager.GetGameMode());
		Assert.Equal(SceneTag.arcade_weave, GameManager.I().sceneTransition._sceneTag);

		// The game's start screen shows the table (defaults fill it) and takes the token; a second play has none left.
		Assert.Equal(1000, Arcade.GetHighScores("arcadeWeave")[0].score);
		Assert.True(ArcadeMinigamesManager.TakeArcadeToken());
		Assert.Equal(0, inv.NumberOfThisItem(Item(Token)));
		Assert.False(ArcadeMinigamesManager.TakeArcadeToken());
		Assert.NotNull(UI_ErrorTip.instance);

		// Game over: the score becomes tickets (defaults 200..1000 map onto 2..30) and a high score.
		GameManager.I().currentState = GameManager.GameState.normal;
		ArcadeMinigamesManager.SetTicketsOwed(0, false);
		ArcadeMinigamesManager.SetTicketsOwed(Arcade.ScoreToTickets("arcadeWeave", 600));
		Assert.Equal(16, ArcadeMinigamesManager.GetTicketsOwed());
		Host.RunFrames(20);
		Arcade.AddHighScore("arcadeWeave", new ArcadeHighScoreContext { name = "Tester", score = 900 }, true);
		ArcadeHighScoreContext[] table = Arcade.GetHighScores("arcadeWeave");
		Assert.Equal(new[] { 1000, 900, 800, 600, 400 }, table.Select(s => s.score));
		Assert.Equal("Tester", table[1].name);
		Assert.Equal(2, table[1].rank);
		Assert.Equal(900, Arcade.GetPlayerBestScore("arcadeWeave"));

		// The save holds the player's row and best only.
		var saved = JsonUtility.FromJson<NewSaveManager.AllSaveableData>(File.ReadAllText(SlotFile(folder)));
		Assert.Contains(saved.listOfMinigamesHighscores, h => h?.score == 900);
		Assert.DoesNotContain(saved.listOfMinigamesHighscores, h => h?.score == 1000);

		// Back at the cabinet the feed pays out: above 50 the rest goes straight to the inventory.
		ArcadeMinigamesManager.SetTicketsOwed(60, false);
		cabinet.PlayEndGameCutscene();
		Assert.True(cabinet.DoingCutscene);
		Assert.True(Host.RunUntil(() => !cabinet.DoingCutscene, 600));
		Assert.Equal(0, ArcadeMinigamesManager.GetTicketsOwed());
		Assert.Equal(10, inv.NumberOfThisItem(Item(Ticket)));
		Assert.Equal(GameManager.GameState.normal, GameManager.I().currentState);
	}

	[Fact]
	public void J49_TicketBoundsNpcScoresAndCheatScreen()
	{
		NewGame();
		// At or below half the lowest default pays nothing, under the lowest pays one, the top pays the most.
		Assert.Equal(0, Arcade.ScoreToTickets("arcadeWeave", 100));
		Assert.Equal(1, Arcade.ScoreToTickets("arcadeWeave", 150));
		Assert.Equal(30, Arcade.ScoreToTickets("arcadeWeave", 1000));
		Assert.Equal(0, Arcade.ScoreToTickets("noSuchGame", 1000));

		// A new day adds one NPC score between the player and the row below.
		Arcade.AddHighScore("arcadeBittleBurrow", new ArcadeHighScoreContext { name = "Tester", score = 70 }, true);
		Arcade.AddRandomNPCScore("arcadeBittleBurrow");
		Assert.Equal(new[] { 100, 80, 70, 60, 40 }, Arcade.GetHighScores("arcadeBittleBurrow").Select(s => s.score));
		GameManager.I().day++;
		Arcade.AddRandomNPCScore("arcadeBittleBurrow");
		ArcadeHighScoreContext[] table = Arcade.GetHighScores("arcadeBittleBurrow");
		int me = Array.FindIndex(table, s => s.name == "Tester");
		Assert.InRange(table[me + 1].score, 61, 69);
		Assert.Equal(5, table.Length);

		// The cheat screen: not enough gummies is refused; paying buys the top default + 100.
		InventoryManager.I().money = 299;
		Arcade.CheatMinigame("arcadeGleamyGlider");
		Assert.Equal(0, Arcade.minigamesCheated);
		Assert.NotNull(UI_ErrorTip.instance);
		InventoryManager.I().money = 1000;
		Arcade.CheatMinigame("arcadeGleamyGlider");
		Arcade.CheatMinigame("arcadePlobpen");
		Assert.Equal(400, InventoryManager.I().money);
		Assert.Equal(400, Arcade.CostOfCheat());
		ArcadeHighScoreContext top = Arcade.GetHighScores("arcadeGleamyGlider")[0];
		Assert.True(top.isCheated);
		Assert.Equal(200, top.score);
		Assert.Equal("Tester", top.name);
		Assert.Equal(5100, Arcade.GetPlayerBestScore("arcadePlobpen"));
	}

	// ---------------------------------------------------------------- J53 Gleamy Glider

	static GameObject Animated(GameObject parent, string name)
	{
		return World.Child<Animator>(parent, name).gameObject;
	}

	/// <summary>The cabinet's four panels, with the parts their code touches.</summary>
	static void RegisterGliderPanels()
	{
		Panel<Minigames.ArcadeGleamyGlider.UI_ArcadeGleamyGlider_Cabinet>((root, panel) => root.AddComponent<Animator>());
		Panel<Minigames.ArcadeGleamyGlider.UI_ArcadeGleamyGlider_StartScreen>((root, panel) => Fill(panel, "howToPlay", World.Child<RectTransform>(root, "howToPlay").gameObject));
		Panel<Minigames.ArcadeGleamyGlider.UI_ArcadeGleamyGlider_Game>(delegate(GameObject root, Minigames.ArcadeGleamyGlider.UI_ArcadeGleamyGlider_Game panel)
		{
			panel.StopGameGrp = World.Child<CanvasGroup>(root, "stop");
			panel.GameHUD = World.Child<CanvasGroup>(root, "hud");
			panel.gameOverAnimator = World.Child<Animator>(root, "gameOver");
			panel.livesAnimator = World.Child<Animator>(root, "lives");
			panel.lives2Animator = World.Child<Animator>(root, "lives2");
			panel.levelAnimator = World.Child<Animator>(root, "level");
			panel.livesTexts = new TMP_Text[] { Text(root, "livesText") };
			panel.levelTexts = new TMP_Text[] { Text(root, "levelText") };
		});
		Panel<Minigames.ArcadeGleamyGlider.UI_ArcadeGleamyGlider_GameOver>(delegate(GameObject root, Minigames.ArcadeGleamyGlider.UI_ArcadeGleamyGlider_GameOver panel)
		{
			Fill(panel, "btnContine", World.Child<UnityEngine.UI.Button>(root, "continue"));
			Fill(panel, "newBestLabel", World.Child<RectTransform>(root, "newBest").gameObject);
			Fill(panel, "gameOverTitle", World.Child<RectTransform>(root, "title").gameObject);
			GameObject score = World.Child<RectTransform>(root, "score").gameObject;
			Fill(panel, "txtScore", Text(score, "txtScore"));
			Fill(panel, "txtScoreBg", Text(score, "txtScoreBg"));
		});
	}

	/// <summary>The cabinet scene: the spinner, its lamps and two targets, and the manager.</summary>
	static Minigames.ArcadeGleamyGlider.ArcadeGleamyGliderManager GliderScene(out Minigames.ArcadeGleamyGlider.ArcadeGleamyGlider_Target[] targets)
	{
		var sound = ScriptableObject.CreateInstance<AudioSequence>();
		sound.chain = new[] { new AudioProperties() };
		GameObject scene = new GameObject("gleamyGlider");
		scene.SetActive(false);
		targets = new Minigames.ArcadeGleamyGlider.ArcadeGleamyGlider_Target[2];
		for (int i = 0; i < 2; i++)
		{
			GameObject lamp = World.Child<Transform>(scene, "target" + i).gameObject;
			lamp.transform.rotation = Quaternion.Euler(0, 90 * (i + 1), 0);
			var light = lamp.AddComponent<Minigames.ArcadeGleamyGlider.ArcadeGleamyGlider_Light>();
			var renderer = lamp.AddComponent<MeshRenderer>();
			renderer.materials = new[] { new Material((Shader)null) };
			Fill(light, "lightRenderer", renderer);
			Fill(light, "isTargetLight", true);
			Fill(light, "lightContexts", new Minigames.ArcadeGleamyGlider.ArcadeGleamyGlider_Light.LightContext[0]);
			Animated(lamp, "anim");
			var target = lamp.AddComponent<Minigames.ArcadeGleamyGlider.ArcadeGleamyGlider_Target>();
			target.rollagainVisuals = new[] { World.Child<Transform>(lamp, "roll").gameObject };
			target.nextLevelVisuals = World.Child<Transform>(lamp, "next").gameObject;
			target.emptyVisuals = World.Child<Transform>(lamp, "empty").gameObject;
			targets[i] = target;
		}
		var objective = World.Child<Minigames.ArcadeGleamyGlider.ArcadeGleamyGlider_Objective>(scene, "spinner");
		objective.soundMovingLoop = sound;
		var manager = scene.AddComponent<Minigames.ArcadeGleamyGlider.ArcadeGleamyGliderManager>();
		manager.soundMachineLoop = sound;
		Fill(manager, "camera", Animated(scene, "camera").transform);
		var none = Minigames.ArcadeGleamyGlider.ArcadeGleamyGliderManager.ObjectiveType.None;
		var next = Minigames.ArcadeGleamyGlider.ArcadeGleamyGliderManager.ObjectiveType.NextLevel;
		var roll = Minigames.ArcadeGleamyGlider.ArcadeGleamyGliderManager.ObjectiveType.RollAgain;
		Fill(manager, "levelTargets", new[] { new Minigames.ArcadeGleamyGlider.ArcadeGleamyGliderManager.LevelData
		{
			targets = new[] { new Minigames.ArcadeGleamyGlider.ArcadeGleamyGliderManager.TargetData { objective = next }, new Minigames.ArcadeGleamyGlider.ArcadeGleamyGliderManager.TargetData { objective = roll } }
		} });
		scene.SetActive(true);
		return manager;
	}

	/// <summary>The player's stop, with the spinner resting at yaw degrees.</summary>
	static void StopAt(Minigames.ArcadeGleamyGlider.ArcadeGleamyGliderManager manager, float yaw)
	{
		var objective = UnityEngine.Object.FindObjectOfType<Minigames.ArcadeGleamyGlider.ArcadeGleamyGlider_Objective>();
		objective.transform.rotation = Quaternion.Euler(0, yaw, 0);
		manager.StopSpin();
		Host.RunFrames(2);
		// The 2 s pause before the spinner goes again.
		Host.RunFrames(130);
	}

	[Fact]
	public void J53_GleamyGliderScoresStopsLosesLivesAndHandsTheScoreToTheHub()
	{
		NewGame();
		RegisterGliderPanels();
		InventoryManager.PlayerInv().Add(Item(Token), 1);
		ArcadeMinigamesManager.SetTicketsOwed(0, false);
		var manager = GliderScene(out var targets);
		// The cabinet scene's load completes (the manager's SceneLoadedComplete): minigame state, no saving.
		GameManager.I().currentScene = SceneTag.arcade_gleamyGlider;
		GameManager.I().TransitionState(GameManager.GameState.minigame, 0f);
		Host.RunFrames(2);
		var start = Minigames.ArcadeGleamyGlider.UI_ArcadeGleamyGlider_StartScreen.instance;
		Assert.NotNull(start);
		Assert.Equal(3, manager.GetLives());

		// Start pays the token; the start screen closes and the game begins.
		start.OnStartBtn();
		Assert.True(Host.RunUntil(() => manager.IsPlaying, 120));
		Assert.Equal(0, InventoryManager.PlayerInv().NumberOfThisItem(Item(Token)));
		Assert.Equal(Minigames.ArcadeGleamyGlider.ArcadeGleamyGliderManager.ObjectiveType.NextLevel, targets[0].objectiveType);

		// On "next level": +10 and a level; on "roll again": +5; on nothing: a life.
		StopAt(manager, 90);
		Assert.Equal(10, manager.GetScore());
		Assert.Equal(2, manager.GetLevel());
		StopAt(manager, 180);
		Assert.Equal(15, manager.GetScore());
		StopAt(manager, 300);
		Assert.Equal(2, manager.GetLives());
		StopAt(manager, 300);
		StopAt(manager, 300);
		Assert.Equal(0, manager.GetLives());

		// Game over hands the score to the hub: tickets owed and the player's row in the table.
		Assert.True(Host.RunUntil(() => !manager.IsPlaying, 300));
		// (15 is under the lowest default of 20: one ticket, a player best, but no place on the board.)
		Assert.Equal(1, ArcadeMinigamesManager.GetTicketsOwed());
		Assert.Equal(15, ArcadeMinigamesManager.I().GetPlayerBestScore("arcadeGleamyGlider"));
		Assert.DoesNotContain(ArcadeMinigamesManager.I().GetHighScores("arcadeGleamyGlider"), h => h.name == "Tester");
		Assert.NotNull(Minigames.ArcadeGleamyGlider.UI_ArcadeGleamyGlider_GameOver.instance);
	}

	// ---------------------------------------------------------------- the cabinets' scenes

	static AudioSequence Sound()
	{
		var sound = ScriptableObject.CreateInstance<AudioSequence>();
		sound.chain = new[] { new AudioProperties() };
		return sound;
	}

	/// <summary>
	/// The player presses the hub cabinet for `game` and the scene load (fade, level load) brings
	/// up the cabinet's scene, which `build` lays out; its manager puts the game in minigame state.
	/// </summary>
	static void EnterCabinet(SceneTag game, string mode, Action build)
	{
		World.RegisterFader();
		World.RegisterLevel(game.ToString(), delegate(UnityEngine.SceneManagement.Scene scene)
		{
			new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
			build();
		}, (SceneTag.portForward, Vector3.zero));
		ArcadeInteractable cabinet = Cabinet(game, mode);
		var press = new PlayerInteraction(null, null, 0);
		cabinet.DetermineAction(press);
		press.TryToTriggerActionMethod();
		GameManager gm = GameManager.I();
		bool ok = Host.RunUntil(() => gm.currentScene == game && gm.sceneTransition == null && gm.currentState == GameManager.GameState.minigame, 900);
		Assert.True(ok, $"{gm.currentScene} {gm.sceneTransition?._sceneTag} {gm.currentState} {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}");
	}

	/// <summary>
	/// `quit` leaves the game its own way; the hub (portForward) loads with the cabinet and the
	/// entrance the exit names, and the cabinet's payout empties the tickets owed.
	/// </summary>
	static void LeaveForTheHub(SceneTag game, string mode, Action quit)
	{
		World.RegisterLevel(SceneTag.portForward.ToString(), delegate(UnityEngine.SceneManagement.Scene scene)
		{
			new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
			new GameObject(game + "_" + mode + "_entrance");
			Cabinet(game, mode, false);
		}, (game, Vector3.zero));
		quit();
		GameManager gm = GameManager.I();
		Assert.True(Host.RunUntil(() => ArcadeMinigamesManager.IsQuittingMiniGame, 10));
		Assert.True(Host.RunUntil(() => !ArcadeMinigamesManager.IsQuittingMiniGame, 1800));
		Assert.Equal(SceneTag.portForward, gm.currentScene);
		Assert.Equal(0, ArcadeMinigamesManager.GetTicketsOwed());
		Assert.Equal(GameManager.GameState.normal, gm.currentState);
	}

	/// <summary>A rigidbody moved by its velocity over one frame, as the physics step would.</summary>
	static void Step(Rigidbody body)
	{
		if (body && !body.isKinematic)
		{
			body.transform.position += body.velocity * Time.deltaTime;
		}
	}

	// ---------------------------------------------------------------- J54 Bittle Burrow

	static void RegisterBurrowPanels()
	{
		Panel<Minigames.ArcadeBittleBurrow.UI_ArcadeBittleBurrow_Cabinet>();
		Panel<Minigames.ArcadeBittleBurrow.UI_ArcadeBittleBurrow_StartScreen>((root, panel) => Fill(panel, "howToPlay", World.Child<RectTransform>(root, "howToPlay").gameObject));
		Panel<Minigames.ArcadeBittleBurrow.UI_ArcadeBittleBurrow_Game>(delegate(GameObject root, Minigames.ArcadeBittleBurrow.UI_ArcadeBittleBurrow_Game panel)
		{
			panel.txtScore = Text(root, "score");
			panel.txtScoreBg1 = Text(root, "scoreBg");
			panel.canvasGroup = World.Child<CanvasGroup>(root, "hud");
			Fill(panel, "gameRenderer", World.Child<UnityEngine.UI.RawImage>(root, "renderer"));
		});
		Panel<Minigames.ArcadeBittleBurrow.UI_ArcadeBittleBurrow_GameOver>(delegate(GameObject root, Minigames.ArcadeBittleBurrow.UI_ArcadeBittleBurrow_GameOver panel)
		{
			Fill(panel, "btnContine", World.Child<UnityEngine.UI.Button>(root, "continue"));
			Fill(panel, "newBestLabel", World.Child<RectTransform>(root, "newBest").gameObject);
			Fill(panel, "gameOverTitle", World.Child<RectTransform>(root, "title").gameObject);
			GameObject score = World.Child<RectTransform>(root, "score").gameObject;
			Fill(panel, "txtScore", Text(score, "txtScore"));
			Fill(panel, "txtScoreBg", Text(score, "txtScoreBg"));
		});
	}

	/// <summary>The burrow cabinet's scene: its camera, the manager and the player, floor and kill-plane prefabs.</summary>
	static void BurrowScene()
	{
		GameObject player = AssetRegistry.RegisterPrefab("Assets/Minigames/BittleBurrow/Player.prefab", delegate(GameObject go)
		{
			go.AddComponent<Rigidbody>();
			World.Child<MeshRenderer>(go, "model");
			var bittle = go.AddComponent<Minigames.ArcadeBittleBurrow.ArcadeBittleBurrowPlayer>();
			Fill(bittle, "diggingFx", World.Child<Transform>(go, "diggingFx"));
			Fill(bittle, "diggingSound", Sound());
			Fill(bittle, "impactSound", Sound());
		});
		GameObject tile = AssetRegistry.RegisterPrefab("Assets/Minigames/BittleBurrow/Tile.prefab", go => World.Child<BoxCollider>(go, "collider"));
		GameObject floor = AssetRegistry.RegisterPrefab("Assets/Minigames/BittleBurrow/Floor.prefab", delegate(GameObject go)
		{
			var level = go.AddComponent<Minigames.ArcadeBittleBurrow.ArcadeBittleBurrowFloor>();
			Fill(level, "tilePrefab", tile);
			Fill(level, "bgSprite", World.Child<SpriteRenderer>(go, "bg"));
		});
		GameObject killPlane = AssetRegistry.RegisterPrefab("Assets/Minigames/BittleBurrow/KillPlane.prefab", go => go.AddComponent<Minigames.ArcadeBittleBurrow.ArcadeBittleBurrowKillPlane>());
		GameObject scene = new GameObject("bittleBurrow");
		scene.SetActive(false);
		Transform cameraGrp = World.Child<Minigames.ArcadeBittleBurrow.ArcadeBittleBurrowCamera>(scene, "cameraGrp").transform;
		var manager = scene.AddComponent<Minigames.ArcadeBittleBurrow.ArcadeBittleBurrowManager>();
		Fill(manager, "gameCamera", World.Child<Camera>(cameraGrp.gameObject, "camera"));
		Fill(manager, "cameraGrp", cameraGrp);
		Fill(manager, "playerPrefab", player.transform);
		Fill(manager, "levelPrefab", floor.transform);
		Fill(manager, "killplanePrefab", killPlane.transform);
		Fill(manager, "bgGradient", new Gradient());
		Fill(manager, "soundGameOver", Sound());
		scene.SetActive(true);
	}

	[Fact]
	public void J54_BittleBurrowDigsDownScoresDepthEndsAtTheKillPlaneAndReturnsToTheHub()
	{
		NewGame();
		RegisterBurrowPanels();
		InventoryManager.PlayerInv().Add(Item(Token), 1);
		ArcadeMinigamesManager.SetTicketsOwed(0, false);
		EnterCabinet(SceneTag.arcade_bittleBurrow, "a", BurrowScene);
		var manager = Minigames.ArcadeBittleBurrow.ArcadeBittleBurrowManager.instance;
		var start = Minigames.ArcadeBittleBurrow.UI_ArcadeBittleBurrow_StartScreen.instance;
		Assert.NotNull(start);

		// Start takes the token; once the start screen has closed the run begins with the player under four floors.
		start.OnStartBtn();
		Assert.True(Host.RunUntil(() => Minigames.ArcadeBittleBurrow.ArcadeBittleBurrowKillPlane.instance != null, 120));
		Assert.Equal(0, InventoryManager.PlayerInv().NumberOfThisItem(Item(Token)));
		Assert.True(manager.IsPlaying);
		var bittle = Minigames.ArcadeBittleBurrow.ArcadeBittleBurrowPlayer.instance;
		Assert.Equal(0f, bittle.transform.position.y);
		Assert.True(Minigames.ArcadeBittleBurrow.ArcadeBittleBurrowKillPlane.instance.transform.position.y > 2f);

		// The player's Rewired left input rolls it; it falls at the game's speed and the score is its depth.
		Services.ServiceManager.GetRewiredPlayer().SetAxis(RewiredConsts.Action.UIHorizontal, -1f);
		Rigidbody body = bittle.GetComponent<Rigidbody>();
		Host.RunUntil(() => { Step(body); return false; }, 120);
		Assert.True(body.velocity.x < 0f);
		Assert.True(manager.GetScore() > 5);
		Assert.Equal(manager.GetScore(), -(int)bittle.transform.position.y);

		// Held still (a floor under it), the kill plane catches up: game over, the depth becomes tickets and a best score.
		body.isKinematic = true;
		Assert.True(Host.RunUntil(() => !manager.IsPlaying, 1200));
		int score = manager.GetScore();
		Assert.Equal(Arcade.ScoreToTickets("arcadeBittleBurrow", score), ArcadeMinigamesManager.GetTicketsOwed());
		Assert.True(ArcadeMinigamesManager.GetTicketsOwed() > 0);
		Assert.Equal(score, Arcade.GetPlayerBestScore("arcadeBittleBurrow"));
		Assert.NotNull(Minigames.ArcadeBittleBurrow.UI_ArcadeBittleBurrow_GameOver.instance);

		// Continue, then quit from the start screen: back in the hub at this cabinet, which pays the tickets out.
		LeaveForTheHub(SceneTag.arcade_bittleBurrow, "a", delegate
		{
			Host.RunFrames(100);
			((UnityEngine.UI.Button)Read(Minigames.ArcadeBittleBurrow.UI_ArcadeBittleBurrow_GameOver.instance, "btnContine")).onClick.Invoke();
			Assert.True(Host.RunUntil(() => Minigames.ArcadeBittleBurrow.UI_ArcadeBittleBurrow_StartScreen.instance != null, 120));
			Minigames.ArcadeBittleBurrow.UI_ArcadeBittleBurrow_StartScreen.instance.BtnOnQuit();
		});
	}
}
