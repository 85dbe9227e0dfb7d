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
	/// A new game (the new-game seeding World.NewGame runs) standing at the arcade, with its save
	/// storage mounted; the player prefab and the panels the hub opens are registered.
	/// </summary>
	static string NewGame()
	{
		string folder = Path.Combine(Path.GetTempPath(), "arcadetests-" + Guid.NewGuid().ToString("N"));
		GameHost.Prepare(folder);
		World.RegisterPlayer();
		World.RegisterAudioSources();
		World.RegisterErrorTip();
		Assert.True(Host.RunUntil(GameHost.Booted, 3000));
		World.MountStorage(folder, true);
		MetaManager.I().currentScenario = DataLibrary.Get().cola;
		StartingScenario.Get().Initialize();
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

	/// <summary>
	/// A results panel's parts (all five games lay it out alike): the continue button, the new-best
	/// label, the title, the score, and the high-score table (a display list of rank, name and score rows).
	/// </summary>
	static void FillGameOver(GameObject root, object panel)
	{
		World.Fill(panel, "btnContine", World.Child<UnityEngine.UI.Button>(root, "continue"));
		GameObject newBest = World.Child<RectTransform>(root, "newBest").gameObject;
		World.Contained(newBest, "label");
		World.Fill(panel, "newBestLabel", newBest);
		World.Fill(panel, "gameOverTitle", World.Child<RectTransform>(root, "title").gameObject);
		GameObject score = World.Child<RectTransform>(root, "score").gameObject;
		World.Fill(panel, "txtScore", Text(score, "txtScore"));
		World.Fill(panel, "txtScoreBg", Text(score, "txtScoreBg"));
		var table = World.Child<UI_ArcadeHighScoreRenderer>(root, "highscore");
		table.title = new TMP_Text[] { Text(root, "highscoreTitle") };
		var rows = table.gameObject.AddComponent<ListBehaviourHandler>();
		rows.selectFirstItem = false;
		rows.uiList = table.gameObject.AddComponent<UI_List>();
		rows.uiList.sourceItem = World.Child<RectTransform>(table.gameObject, "row").gameObject;
		Text(rows.uiList.sourceItem, "txtRank");
		Text(rows.uiList.sourceItem, "txtName");
		Text(rows.uiList.sourceItem, "txtScore");
		World.Fill(table, "lhbScores", rows);
		World.Fill(panel, "highscore", table);
	}

	/// <summary>The player's confirm on the button the panel selected (a results panel's continue).</summary>
	static void ConfirmSelected()
	{
		UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
	}

	static TextMeshProUGUI Text(GameObject parent, string name) => World.Child<TextMeshProUGUI>(parent, name);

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
		World.Fill(cabinet, "goIntoHere", spot);
		World.Fill(cabinet, "cutsceneCameraTarget", spot);
		World.Fill(cabinet, "cutsceneCamSettings", CameraLibrary.Get().GetCameraSetting("default"));
		if (!cameraRig)
		{
			go.SetActive(true);
			return cabinet;
		}
		// The scene's camera rig.
		World.CameraRig().cameraSetting = CameraLibrary.Get().GetCameraSetting("default");
		go.SetActive(true);
		return cabinet;
	}

	[Fact]
	public void J49_CabinetTokenScoreTicketsHighScoreSaveAndPayout()
	{
		string folder = NewGame();
		RegisterWeavePanels();
		InventoryContainer inv = InventoryManager.PlayerInv();
		inv.Add(Item(Token), 1);

		// The player presses the cabinet: walk in, set the mode, and the game's scene loads.
		EnterCabinet(SceneTag.arcade_weave, "b", WeaveScene);
		Assert.Equal("b", ArcadeMinigamesManager.GetGameMode());

		// The game's start screen shows the table (defaults fill it) and takes the token; a second play has none left.
		Assert.Equal(1000, Arcade.GetHighScores("arcadeWeave")[0].score);
		Assert.True(ArcadeMinigamesManager.TakeArcadeToken());
		Assert.Equal(0, inv.NumberOfThisItem(Item(Token)));
		Assert.False(ArcadeMinigamesManager.TakeArcadeToken());
		Assert.NotNull(UI_ErrorTip.instance);

		// Game over: the score becomes tickets (defaults 200..1000 map onto 2..30) and a high score.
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

		// Back at the cabinet the feed pays out: above 50 the rest goes straight to the inventory.
		ArcadeMinigamesManager.SetTicketsOwed(60, false);
		LeaveForTheHub(SceneTag.arcade_weave, "b", () => Arcade.ExitMinigame());
		Assert.Equal(10, inv.NumberOfThisItem(Item(Ticket)));

		// Back in normal play the game autosaves: the save holds the player's row and best only.
		World.RegisterItemAlert(); // the "saving" alert
		Assert.True(Host.RunUntil(() => File.Exists(SlotFile(folder)), 400, 0.25f));
		var saved = JsonUtility.FromJson<NewSaveManager.AllSaveableData>(File.ReadAllText(SlotFile(folder)));
		Assert.Contains(saved.listOfMinigamesHighscores, h => h?.score == 900);
		Assert.DoesNotContain(saved.listOfMinigamesHighscores, h => h?.score == 1000);

		// The hub's leader board shows each game's top score.
		World.RegisterPanel<UI_PortforwardHighScoreBoard>(delegate(GameObject root, UI_PortforwardHighScoreBoard board)
		{
			board.title = Text(root, "title");
			board.entry_legit = Text(root, "entry_legit");
			board.entry_letloose = Text(root, "entry_letloose");
			board.entry_herder = Text(root, "entry_herder");
			board.entry_burrow = Text(root, "entry_burrow");
			board.entry_glider = Text(root, "entry_glider");
			board.entry_weave = Text(root, "entry_weave");
			board.title_legit = Text(root, "title_legit");
			board.title_letloose = Text(root, "title_letloose");
			board.title_herder = Text(root, "title_herder");
			board.title_burrow = Text(root, "title_burrow");
			board.title_glider = Text(root, "title_glider");
			board.title_weave = Text(root, "title_weave");
		});
		var look = new PlayerInteraction(null, null, 0);
		new GameObject("leaderBoard").AddComponent<PortforwardHighScoreBoard_Launcher>().DetermineAction(look);
		look.TryToTriggerActionMethod();
		Assert.NotNull(UI_PortforwardHighScoreBoard.instance);
		Assert.Equal(table[0].name + " - 1000", UI_PortforwardHighScoreBoard.instance.entry_weave.text);
	}

	/// <summary>The cheat screen with an entry per game: its button, the doodle and title images.</summary>
	static void RegisterCheatScreen(params string[] games)
	{
		World.RegisterPanel<Minigames.UI_ArcadeCheatScreen>(delegate(GameObject root, Minigames.UI_ArcadeCheatScreen screen)
		{
			screen.isModal = true;
			foreach (string game in games)
			{
				GameObject entry = World.Child<CanvasGroup>(root, game).gameObject;
				var anim = entry.AddComponent<ArcadeCheatScreenAnim>();
				World.Fill(anim, "btnJuice", World.Child<UnityEngine.UI.Button>(entry, "btn").gameObject.AddComponent<AltButtonJuice2>());
				World.Fill(anim, "minigameID", game);
				foreach (string image in new[] { "imgDoodleLine", "imgDoodleColor", "imgTitleLine", "imgTitleColor1", "imgTitleColor2", "pointer", "imgHaxed" })
				{
					World.Fill(anim, image, World.Child<UnityEngine.UI.Image>(entry, image));
				}
			}
		});
	}

	/// <summary>Cabbudge, who sells hacked high scores in the hub, standing there (the hub's lighting counts him in), and the speech bubble he talks in.</summary>
	static NPCController Cabbudge()
	{
		GameObject lighting = new GameObject("LightingSystem");
		lighting.SetActive(false);
		lighting.AddComponent<LightingSystem>().manualControl = true;
		lighting.SetActive(true);
		World.RegisterNPCBubble<UI_DialogueBubble_NPC>();
		World.RegisterNPC(NPCName.portforward_cabbudge);
		GameObject hook = new GameObject("cabbudgeHook");
		hook.transform.position = new Vector3(0, 0, 4);
		Host.Frame();
		return WorldManager.I().InstanceNPC(NPCName.portforward_cabbudge, hook.transform, false, false);
	}

	/// <summary>The bubble's next line (after `previous`), shown whole (the first confirm), then read on (the second).</summary>
	static string ReadLine(string previous = "")
	{
		Assert.True(Host.RunUntil(() => UI_DialogueBubble_NPC.instance != null && UI_DialogueBubble_NPC.instance.scrollingText.GetComponent<TMP_Text>().text is string t && t != "" && t != previous, 600));
		World.Press(RewiredConsts.Action.Select);
		string line = UI_DialogueBubble_NPC.instance.scrollingText.GetComponent<TMP_Text>().text;
		World.Press(RewiredConsts.Action.Select);
		return line;
	}

	/// <summary>
	/// A talk with cabbudge: his offer opens the cheat screen (its dialogue message), where the player
	/// picks a game's entry and says yes; the screen closes and his answer ends the talk. Gives the answer.
	/// </summary>
	static string CheatOnTheScreen(NPCController cabbudge, string game)
	{
		var talk = new PlayerInteraction(cabbudge.GetComponent<Interactable>(), null, 0);
		talk.DetermineAction();
		talk.TryToTriggerActionMethod();
		string offer = ReadLine();
		Assert.StartsWith("cabbudge cheat offer line", offer);
		Assert.True(Host.RunUntil(() => Minigames.UI_ArcadeCheatScreen.instance != null && !Minigames.UI_ArcadeCheatScreen.instance.opening, 120));
		Minigames.UI_ArcadeCheatScreen.instance.transform.Find(game).GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
		UI_ConfirmationDialog.instance.Yes();
		Assert.True(Host.RunUntil(() => Minigames.UI_ArcadeCheatScreen.instance == null, 120));
		string answer = ReadLine(offer);
		Assert.True(Host.RunUntil(() => GameManager.I().InNormalState() && UI_DialogueBubble_NPC.instance == null, 600));
		Host.RunFrames(90); // he can't be talked to again for a second after a talk
		return answer;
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
		World.CameraRig();
		World.RegisterConfirmationDialog();
		RegisterCheatScreen("arcadeGleamyGlider", "arcadePlobpen");
		NPCController cabbudge = Cabbudge();
		InventoryManager.I().money = 299;
		Assert.Equal("cabbudge no deal line", CheatOnTheScreen(cabbudge, "arcadeGleamyGlider"));
		Assert.Equal(0, Arcade.minigamesCheated);
		Assert.NotNull(UI_ErrorTip.instance);
		InventoryManager.I().money = 1000;
		Assert.Equal("cabbudge hacked <color=#000000>Gleamy Glider</color> line", CheatOnTheScreen(cabbudge, "arcadeGleamyGlider"));
		Assert.Equal("cabbudge hacked <color=#000000>Plobpen</color> line", CheatOnTheScreen(cabbudge, "arcadePlobpen"));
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
		World.RegisterPanel<Minigames.ArcadeGleamyGlider.UI_ArcadeGleamyGlider_Cabinet>((root, panel) => root.AddComponent<Animator>());
		World.RegisterPanel<Minigames.ArcadeGleamyGlider.UI_ArcadeGleamyGlider_StartScreen>((root, panel) => World.Fill(panel, "howToPlay", World.Child<RectTransform>(root, "howToPlay").gameObject));
		World.RegisterPanel<Minigames.ArcadeGleamyGlider.UI_ArcadeGleamyGlider_Game>(delegate(GameObject root, Minigames.ArcadeGleamyGlider.UI_ArcadeGleamyGlider_Game panel)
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
		World.RegisterPanel<Minigames.ArcadeGleamyGlider.UI_ArcadeGleamyGlider_GameOver>((root, panel) => FillGameOver(root, panel));
	}

	/// <summary>The cabinet scene: the spinner, its lamps and two targets, and the manager.</summary>
	static Minigames.ArcadeGleamyGlider.ArcadeGleamyGliderManager GliderScene(out Minigames.ArcadeGleamyGlider.ArcadeGleamyGlider_Target[] targets)
	{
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
			World.Fill(light, "lightRenderer", renderer);
			World.Fill(light, "isTargetLight", true);
			World.Fill(light, "lightContexts", new Minigames.ArcadeGleamyGlider.ArcadeGleamyGlider_Light.LightContext[0]);
			Animated(lamp, "anim");
			var target = lamp.AddComponent<Minigames.ArcadeGleamyGlider.ArcadeGleamyGlider_Target>();
			target.rollagainVisuals = new[] { World.Child<Transform>(lamp, "roll").gameObject };
			target.nextLevelVisuals = World.Child<Transform>(lamp, "next").gameObject;
			target.emptyVisuals = World.Child<Transform>(lamp, "empty").gameObject;
			targets[i] = target;
		}
		var objective = World.Child<Minigames.ArcadeGleamyGlider.ArcadeGleamyGlider_Objective>(scene, "spinner");
		objective.soundMovingLoop = Sound("Glider_soundMovingLoop");
		var manager = scene.AddComponent<Minigames.ArcadeGleamyGlider.ArcadeGleamyGliderManager>();
		manager.soundMachineLoop = Sound("Glider_soundMachineLoop");
		World.Fill(manager, "camera", Animated(scene, "camera").transform);
		var next = Minigames.ArcadeGleamyGlider.ArcadeGleamyGliderManager.ObjectiveType.NextLevel;
		var roll = Minigames.ArcadeGleamyGlider.ArcadeGleamyGliderManager.ObjectiveType.RollAgain;
		World.Fill(manager, "levelTargets", new[] { new Minigames.ArcadeGleamyGlider.ArcadeGleamyGliderManager.LevelData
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
		for (int i = 0; i < 3; i++)
		{
			StopAt(manager, 90);
		}
		StopAt(manager, 300);
		Assert.Equal(2, manager.GetLives());
		StopAt(manager, 300);
		StopAt(manager, 300);
		Assert.Equal(0, manager.GetLives());

		// Game over hands the score to the hub: tickets owed, a player best, and the results panel's
		// table shows 45 ranked fourth among the NPC defaults (the lowest, 20, drops off).
		Assert.True(Host.RunUntil(() => !manager.IsPlaying, 300));
		Assert.Equal(Arcade.ScoreToTickets("arcadeGleamyGlider", 45), ArcadeMinigamesManager.GetTicketsOwed());
		Assert.Equal(45, ArcadeMinigamesManager.I().GetPlayerBestScore("arcadeGleamyGlider"));
		Host.RunFrames(2);
		UI_List rows = Minigames.ArcadeGleamyGlider.UI_ArcadeGleamyGlider_GameOver.instance.GetComponentInChildren<ListBehaviourHandler>().uiList;
		string Cell(int row, string name) => rows.items[row].transform.Find(name).GetComponent<TMP_Text>().text;
		Assert.Equal(5, rows.currentSize);
		Assert.Equal(new[] { "100", "80", "60", "45", "40" }, Enumerable.Range(0, 5).Select(i => Cell(i, "txtScore")));
		Assert.Equal("4", Cell(3, "txtRank"));
		Assert.Equal("Tester", Cell(3, "txtName"));
	}

	// ---------------------------------------------------------------- the cabinets' scenes

	/// <summary>A cabinet's sound as its prefab names it (Assets/Data/Audio/Arcade/name).</summary>
	static AudioSequence Sound(string name)
	{
		return AssetRegistry.Load<AudioSequence>("Assets/Data/Audio/Arcade/" + name + ".asset");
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
		World.RegisterPanel<Minigames.ArcadeBittleBurrow.UI_ArcadeBittleBurrow_Cabinet>();
		World.RegisterPanel<Minigames.ArcadeBittleBurrow.UI_ArcadeBittleBurrow_StartScreen>((root, panel) => World.Fill(panel, "howToPlay", World.Child<RectTransform>(root, "howToPlay").gameObject));
		World.RegisterPanel<Minigames.ArcadeBittleBurrow.UI_ArcadeBittleBurrow_Game>(delegate(GameObject root, Minigames.ArcadeBittleBurrow.UI_ArcadeBittleBurrow_Game panel)
		{
			panel.txtScore = Text(root, "score");
			panel.txtScoreBg1 = Text(root, "scoreBg");
			panel.canvasGroup = World.Child<CanvasGroup>(root, "hud");
			World.Fill(panel, "gameRenderer", World.Child<UnityEngine.UI.RawImage>(root, "renderer"));
		});
		World.RegisterPanel<Minigames.ArcadeBittleBurrow.UI_ArcadeBittleBurrow_GameOver>((root, panel) => FillGameOver(root, panel));
	}

	/// <summary>The burrow cabinet's scene: its camera, the manager and the player, floor and kill-plane prefabs.</summary>
	static void BurrowScene()
	{
		GameObject player = AssetRegistry.RegisterPrefab("Assets/Minigames/BittleBurrow/Player.prefab", delegate(GameObject go)
		{
			go.AddComponent<Rigidbody>();
			World.Child<MeshRenderer>(go, "model");
			var bittle = go.AddComponent<Minigames.ArcadeBittleBurrow.ArcadeBittleBurrowPlayer>();
			World.Fill(bittle, "diggingFx", World.Child<Transform>(go, "diggingFx"));
			World.Fill(bittle, "diggingSound", Sound("Bittle_diggingSound"));
			World.Fill(bittle, "impactSound", Sound("Bittle_impactSound"));
		});
		GameObject tile = AssetRegistry.RegisterPrefab("Assets/Minigames/BittleBurrow/Tile.prefab", go => World.Child<BoxCollider>(go, "collider"));
		GameObject floor = AssetRegistry.RegisterPrefab("Assets/Minigames/BittleBurrow/Floor.prefab", delegate(GameObject go)
		{
			var level = go.AddComponent<Minigames.ArcadeBittleBurrow.ArcadeBittleBurrowFloor>();
			World.Fill(level, "tilePrefab", tile);
			World.Fill(level, "bgSprite", World.Child<SpriteRenderer>(go, "bg"));
		});
		GameObject killPlane = AssetRegistry.RegisterPrefab("Assets/Minigames/BittleBurrow/KillPlane.prefab", go => go.AddComponent<Minigames.ArcadeBittleBurrow.ArcadeBittleBurrowKillPlane>());
		GameObject scene = new GameObject("bittleBurrow");
		scene.SetActive(false);
		Transform cameraGrp = World.Child<Minigames.ArcadeBittleBurrow.ArcadeBittleBurrowCamera>(scene, "cameraGrp").transform;
		var manager = scene.AddComponent<Minigames.ArcadeBittleBurrow.ArcadeBittleBurrowManager>();
		World.Fill(manager, "gameCamera", World.Child<Camera>(cameraGrp.gameObject, "camera"));
		World.Fill(manager, "cameraGrp", cameraGrp);
		World.Fill(manager, "playerPrefab", player.transform);
		World.Fill(manager, "levelPrefab", floor.transform);
		World.Fill(manager, "killplanePrefab", killPlane.transform);
		World.Fill(manager, "bgGradient", new Gradient());
		World.Fill(manager, "soundGameOver", Sound("Bittle_soundGameOver"));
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
		// Steering accelerates it by 10 units/s each second: about 20 units/s sideways after the two seconds held.
		Assert.True(body.velocity.x > -25f);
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
			ConfirmSelected();
			Assert.True(Host.RunUntil(() => Minigames.ArcadeBittleBurrow.UI_ArcadeBittleBurrow_StartScreen.instance != null, 120));
			Minigames.ArcadeBittleBurrow.UI_ArcadeBittleBurrow_StartScreen.instance.BtnOnQuit();
		});
	}

	// ---------------------------------------------------------------- J51 Weave

	static void RegisterWeavePanels()
	{
		World.RegisterPanel<Minigames.ArcadeWeave.UI_ArcadeWeave_Cabinet>();
		World.RegisterPanel<Minigames.ArcadeWeave.UI_ArcadeWeave_StartScreen>((root, panel) => World.Fill(panel, "howToPlay", World.Child<RectTransform>(root, "howToPlay").gameObject));
		World.RegisterPanel<Minigames.ArcadeWeave.UI_ArcadeWeave_Game>(delegate(GameObject root, Minigames.ArcadeWeave.UI_ArcadeWeave_Game panel)
		{
			World.Fill(panel, "txtScore", Text(root, "score"));
			World.Fill(panel, "txtLife", Text(root, "lives"));
			World.Fill(panel, "hudCanvasGrp", World.Child<CanvasGroup>(root, "hud"));
			World.Fill(panel, "gameRenderer", World.Child<UnityEngine.UI.RawImage>(root, "renderer"));
		});
		World.RegisterPanel<Minigames.ArcadeWeave.UI_ArcadeWeave_GameOver>((root, panel) => FillGameOver(root, panel));
	}

	/// <summary>
	/// The weave cabinet's scene: the manager, its camera and spawn point; the flyer; a level
	/// section with one pickup slot (a +10 pickup) and one obstacle slot (a hazard).
	/// </summary>
	static void WeaveScene()
	{
		GameObject player = AssetRegistry.RegisterPrefab("Assets/Minigames/Weave/Player.prefab", delegate(GameObject go)
		{
			go.AddComponent<Rigidbody>();
			go.AddComponent<Animator>();
			go.AddComponent<BoxCollider>();
			var flyer = go.AddComponent<Minigames.ArcadeWeave.ArcadeWeavePlayer>();
			World.Fill(flyer, "spriteRenderer", World.Child<SpriteRenderer>(go, "sprite"));
			World.Fill(flyer, "flameEffect", World.Child<Transform>(go, "flame"));
			foreach (string sound in new[] { "goFastStartSound", "goFastSound", "stopGoFastSound", "fallingSound", "climbingSound", "climbingStartSound", "climbingEndSound", "damageSound", "deathSound" })
			{
				World.Fill(flyer, sound, Sound("Weave_" + sound));
			}
		});
		GameObject points = AssetRegistry.RegisterPrefab("Assets/Minigames/Weave/Points.prefab", delegate(GameObject go)
		{
			go.AddComponent<BoxCollider>();
			var pickup = go.AddComponent<Minigames.ArcadeWeave.ArcadeWeavePickup>();
			World.Fill(pickup, "disableOnPickup", new GameObject[0]);
			World.Fill(pickup, "enableOnPickup", new GameObject[0]);
			World.Fill(pickup, "pickupSound", new AudioProperties());
			var award = World.Child<Minigames.ArcadeWeave.ArcadeWeavePickup_Points>(go, "points");
			World.Fill(award, "canvasTr", award.transform);
			World.Fill(award, "txtScore", new TMP_Text[] { Text(award.gameObject, "label") });
		});
		GameObject hazard = AssetRegistry.RegisterPrefab("Assets/Minigames/Weave/Hazard.prefab", delegate(GameObject go)
		{
			go.AddComponent<BoxCollider>();
			World.Fill(go.AddComponent<Minigames.ArcadeWeave.ArcadeWeave_HurtPlayer>(), "hurtPlayerSound", Sound("Weave_hurtPlayerSound"));
		});
		GameObject section = AssetRegistry.RegisterPrefab("Assets/Minigames/Weave/Section.prefab", delegate(GameObject go)
		{
			go.AddComponent<Minigames.ArcadeWeave.ArcadeWeave_LevelSection>().width = 40f;
			World.Child<Transform>(go, "right").localPosition = new Vector3(20f, 0f, 0f);
			var slot = World.Child<Minigames.ArcadeWeave.ArcadeWeaverPickup>(go, "pickupSlot");
			World.Fill(slot.gameObject.AddComponent<Minigames.ArcadeWeave.ArcadeWeaverPickupSpawner>(), "spawns", new[] { new Minigames.ArcadeWeave.ArcadeWeaverPickupSpawner.SpawnContext { pickupPrefab = points } });
			var obstacle = World.Child<Minigames.ArcadeWeave.ArcadeWeaverObstacle>(go, "obstacleSlot");
			World.Fill(obstacle.gameObject.AddComponent<Minigames.ArcadeWeave.ArcadeWeaverPickupSpawner>(), "spawns", new[] { new Minigames.ArcadeWeave.ArcadeWeaverPickupSpawner.SpawnContext { pickupPrefab = hazard } });
		});
		GameObject scene = new GameObject("weave");
		scene.SetActive(false);
		var manager = scene.AddComponent<Minigames.ArcadeWeave.ArcadeWeaveManager>();
		World.Fill(manager, "playerPrefab", player);
		World.Fill(manager, "playerSpawnLocation", World.Child<Transform>(scene, "spawn"));
		World.Fill(manager, "firstLevelSectionPrefab", section);
		World.Fill(manager, "levelSectionPrefabs", new[] { section, section });
		World.Fill(manager, "gameSpeedMaterials", new Material[0]);
		World.Fill(manager, "soundGameOver", Sound("Weave_soundGameOver"));
		World.Fill(manager, "gameCamera", World.Child<Camera>(scene, "camera"));
		scene.SetActive(true);
	}

	[Fact]
	public void J51_WeaveFliesScoresPickupsLosesLivesToHazardsAndReturnsToTheHub()
	{
		NewGame();
		RegisterWeavePanels();
		InventoryManager.PlayerInv().Add(Item(Token), 1);
		ArcadeMinigamesManager.SetTicketsOwed(0, false);
		EnterCabinet(SceneTag.arcade_weave, "a", WeaveScene);
		var manager = Minigames.ArcadeWeave.ArcadeWeaveManager.instance;
		var start = Minigames.ArcadeWeave.UI_ArcadeWeave_StartScreen.instance;
		Assert.NotNull(start);
		Assert.Equal(3, manager.GetLives());

		// Start takes the token; once the start screen has closed the flyer and three sections are out.
		start.BtnOnStart();
		Assert.True(Host.RunUntil(() => manager.IsPlaying && manager.BoardTransform.GetComponentsInChildren<Minigames.ArcadeWeave.ArcadeWeave_HurtPlayer>().Length == 3, 120));
		Assert.Equal(0, InventoryManager.PlayerInv().NumberOfThisItem(Item(Token)));
		var flyer = Minigames.ArcadeWeave.ArcadeWeavePlayer.instance;

		// Holding the arcade button flies up (the animator's "Up"); each second of play scores a point.
		int before = manager.GetScore();
		Services.ServiceManager.GetRewiredPlayer().SetButton(RewiredConsts.Action.ArcadeButton1, true);
		Host.RunFrames(61);
		Assert.True(flyer.GetComponent<Animator>().GetBool("Up"));
		Services.ServiceManager.GetRewiredPlayer().SetButton(RewiredConsts.Action.ArcadeButton1, false);
		Assert.Equal(before + 1, manager.GetScore());

		// Flying into a pickup (its trigger) scores +10 and removes it.
		var pickup = manager.BoardTransform.GetComponentsInChildren<Minigames.ArcadeWeave.ArcadeWeavePickup>()[0];
		before = manager.GetScore();
		pickup.SendMessage("OnTriggerEnter", flyer.Collider);
		Assert.Equal(before + 10, manager.GetScore());
		Host.RunFrames(2);
		Assert.False(pickup);

		// A hazard costs a life, then 3 s of invincibility; the third life lost ends the game.
		var hazards = manager.BoardTransform.GetComponentsInChildren<Minigames.ArcadeWeave.ArcadeWeave_HurtPlayer>();
		flyer.SendMessage("OnTriggerEnter", hazards[0].GetComponent<Collider>());
		flyer.SendMessage("OnTriggerEnter", hazards[1].GetComponent<Collider>());
		Assert.Equal(2, manager.GetLives());
		Host.RunFrames(190);
		flyer.SendMessage("OnTriggerEnter", hazards[1].GetComponent<Collider>());
		Host.RunFrames(190);
		int score = manager.GetScore();
		flyer.SendMessage("OnTriggerEnter", hazards[2].GetComponent<Collider>());
		Assert.Equal(0, manager.GetLives());
		Assert.False(manager.IsPlaying);
		Assert.True(score >= 17);

		// Game over hands the score to the hub: tickets owed and the player's best.
		Assert.Equal(Arcade.ScoreToTickets("arcadeWeave", score), ArcadeMinigamesManager.GetTicketsOwed());
		Assert.Equal(score, Arcade.GetPlayerBestScore("arcadeWeave"));
		Assert.NotNull(Minigames.ArcadeWeave.UI_ArcadeWeave_GameOver.instance);

		// Continue back to the start screen, quit: the hub's cabinet pays out.
		LeaveForTheHub(SceneTag.arcade_weave, "a", delegate
		{
			Host.RunFrames(100);
			ConfirmSelected();
			Assert.True(Host.RunUntil(() => Minigames.ArcadeWeave.UI_ArcadeWeave_StartScreen.instance != null, 120));
			Minigames.ArcadeWeave.UI_ArcadeWeave_StartScreen.instance.BtnOnQuit();
		});
	}

	// ---------------------------------------------------------------- J52 Legsy Runner

	static void RegisterLegsyPanels()
	{
		World.RegisterPanel<Minigames.ArcadeLegsyRunner.UI_ArcadeLegsyRunner_Cabinet>((root, panel) => World.Fill(panel, "image", World.Child<UnityEngine.UI.Image>(root, "image")));
		World.RegisterPanel<Minigames.ArcadeLegsyRunner.UI_ArcadeLegsyRunner_StartScreen>(delegate(GameObject root, Minigames.ArcadeLegsyRunner.UI_ArcadeLegsyRunner_StartScreen panel)
		{
			foreach (string part in new[] { "gameModeAGrp", "howToPlayA", "gameModeBGrp", "howToPlayB" })
			{
				World.Fill(panel, part, World.Child<RectTransform>(root, part).gameObject);
			}
		});
		World.RegisterPanel<Minigames.ArcadeLegsyRunner.UI_ArcadeLegsyRunner_Game>(delegate(GameObject root, Minigames.ArcadeLegsyRunner.UI_ArcadeLegsyRunner_Game panel)
		{
			World.Fill(panel, "grpModeA", World.Child<RectTransform>(root, "modeA").gameObject);
			World.Fill(panel, "grpModeB", World.Child<RectTransform>(root, "modeB").gameObject);
			World.Fill(panel, "txtScore", new TMP_Text[] { Text(root, "score") });
			World.Fill(panel, "txtLife", new TMP_Text[] { Text(root, "lives") });
			World.Fill(panel, "gameRenderer", World.Child<UnityEngine.UI.RawImage>(root, "renderer"));
		});
		World.RegisterPanel<Minigames.ArcadeLegsyRunner.UI_ArcadeLegsyRunner_GameOver>((root, panel) => FillGameOver(root, panel));
		World.RegisterPanel<Minigames.ArcadeLegsyRunner.UI_ArcadeLegsyRunner_LevelEnd>(delegate(GameObject root, Minigames.ArcadeLegsyRunner.UI_ArcadeLegsyRunner_LevelEnd panel)
		{
			World.Fill(panel, "btnContinue", World.Child<UnityEngine.UI.Button>(root, "continue"));
			foreach (string part in new[] { "levelScores", "totalScores" })
			{
				var group = World.Child<RectTransform>(root, part);
				Text(group.gameObject, "text");
				World.Fill(panel, part, group);
			}
		});
	}

	/// <summary>A track section; with collectables it holds one obstacle spawner with each of them in each lane.</summary>
	static GameObject LegsySection(string kind, params GameObject[] collectables)
	{
		return AssetRegistry.RegisterPrefab("Assets/Minigames/LegsyRunner/Section_" + kind + ".prefab", delegate(GameObject go)
		{
			var section = go.AddComponent<Minigames.ArcadeLegsyRunner.ArcadeLegsyRunner_LevelSection>();
			section.length = 20f;
			section.connectorTr = World.Child<Transform>(go, "connector");
			section.connectorTr.localPosition = new Vector3(0f, 0f, 20f);
			if (collectables.Length == 0)
			{
				return;
			}
			GameObject spawnerGo = World.Child<Transform>(go, "spawner").gameObject;
			foreach (string lane in new[] { "laneLeftTr", "laneMidTr", "laneRightTr" })
			{
				Transform tr = World.Child<Transform>(spawnerGo, lane);
				foreach (GameObject collectable in collectables)
				{
					UnityEngine.Object.Instantiate(collectable, tr).name = collectable.name;
				}
			}
			var spawner = spawnerGo.AddComponent<Minigames.ArcadeLegsyRunner.ArcadeLegsyRunner_ObstacleSpawner>();
			foreach (string lane in new[] { "laneLeftTr", "laneMidTr", "laneRightTr" })
			{
				World.Fill(spawner, lane, spawnerGo.transform.Find(lane));
			}
		});
	}

	/// <summary>A collectable with its settings per mode (a weight of 0 keeps it out of that mode).</summary>
	static GameObject LegsyCollectable(string kind, int lives, bool goFast, int pointsB = 0, int weightA = 1, int weightB = 1)
	{
		return AssetRegistry.RegisterPrefab("Assets/Minigames/LegsyRunner/" + kind + ".prefab", delegate(GameObject go)
		{
			go.AddComponent<Rigidbody>();
			go.AddComponent<BoxCollider>();
			var collectable = go.AddComponent<Minigames.ArcadeLegsyRunner.ArcadeLegsyRunner_Collectable>();
			World.Fill(collectable, "allSettings", new[]
			{
				new Minigames.ArcadeLegsyRunner.ArcadeLegsyRunner_Collectable.CollectableSettings { gameMode = "a", lives = lives, goFast = goFast, spawnProbability = weightA, collectSound = Sound("Legsy_collectSound") },
				new Minigames.ArcadeLegsyRunner.ArcadeLegsyRunner_Collectable.CollectableSettings { gameMode = "b", lives = lives, points = pointsB, spawnProbability = weightB, collectSound = Sound("Legsy_collectSound") }
			});
		});
	}

	/// <summary>
	/// The runner cabinet's scene: its light, camera and start-screen backdrop, the manager, Legsy,
	/// a plain first piece, a last piece holding the level-end trigger, and two sections that the
	/// spawner alternates: rocks, and crates (mode "a") or 60-point gems (mode "b") in the same slots.
	/// </summary>
	static void LegsyScene()
	{
		GameObject player = AssetRegistry.RegisterPrefab("Assets/Minigames/LegsyRunner/Player.prefab", delegate(GameObject go)
		{
			go.AddComponent<Rigidbody>();
			GameObject model = World.Child<Animator>(go, "model").gameObject;
			model.AddComponent<MeshRenderer>();
			World.Child<Minigames.ArcadeLegsyRunner.ArcadeLegsyRunnerPlayerCollider>(go, "collider").gameObject.AddComponent<BoxCollider>();
			var legsy = go.AddComponent<Minigames.ArcadeLegsyRunner.ArcadeLegsyRunnerPlayer>();
			World.Fill(legsy, "mSecondaryCollider", World.Child<BoxCollider>(go, "secondary"));
			World.Fill(legsy, "flipTransform", model.transform);
			World.Fill(legsy, "jumpCurve", new AnimationCurve());
			World.Fill(legsy, "rotateCurve", new AnimationCurve());
			World.Fill(legsy, "flipCurve", new AnimationCurve());
			World.Fill(legsy, "kickSound", Sound("Legsy_kickSound"));
			World.Fill(legsy, "legsyMaterial", new Material((Shader)null));
			World.Fill(legsy, "bamParticle", World.Child<ParticleSystem>(go, "bam"));
		});
		GameObject plain = LegsySection("plain");
		GameObject end = AssetRegistry.RegisterPrefab("Assets/Minigames/LegsyRunner/Section_end.prefab", delegate(GameObject go)
		{
			var section = go.AddComponent<Minigames.ArcadeLegsyRunner.ArcadeLegsyRunner_LevelSection>();
			section.length = 20f;
			section.connectorTr = World.Child<Transform>(go, "connector");
			World.Child<BoxCollider>(go, "finish").gameObject.AddComponent<Minigames.ArcadeLegsyRunner.ArcadeLegsyRunner_EndLevelTrigger>();
		});
		GameObject crates = LegsySection("crate", LegsyCollectable("crate", 0, false, weightB: 0), LegsyCollectable("gem", 0, false, 60, weightA: 0));
		GameObject rocks = LegsySection("rock", LegsyCollectable("rock", -1, false));
		GameObject backdrop = AssetRegistry.RegisterPrefab("Assets/Minigames/LegsyRunner/StartScreenBg.prefab", delegate(GameObject go)
		{
			World.Child<SpriteRenderer>(go, "bg");
			World.Child<Camera>(go, "camera");
		});
		new GameObject("Directional Light").AddComponent<Light>();
		GameObject scene = new GameObject("legsyRunner");
		scene.SetActive(false);
		var manager = scene.AddComponent<Minigames.ArcadeLegsyRunner.ArcadeLegsyRunnerManager>();
		World.Fill(manager, "playerPrefab", player);
		World.Fill(manager, "playerSpawnLocation", World.Child<Transform>(scene, "spawn"));
		World.Fill(manager, "firstPiece", plain);
		World.Fill(manager, "lastPiece", end);
		World.Fill(manager, "levelSectionPrefabs", new[] { crates, rocks });
		World.Fill(manager, "speedParticles", World.Child<ParticleSystem>(scene, "speed"));
		World.Fill(manager, "startScreenBgPrefab", backdrop);
		World.Fill(manager, "gameCamera", World.Child<Camera>(scene, "camera"));
		scene.SetActive(true);
	}

	/// <summary>
	/// Mode "a" (the cabinet's default; "Leg It"): endless, the score is the distance run. Mode "b"
	/// ("Let Loose") shares the scene: 45 s levels ending at the last piece, score from pickups.
	/// </summary>
	[Fact]
	public void J52_LegsyRunnerARunsLanesDashesHitsRocksAndReturnsToTheHub()
	{
		NewGame();
		RegisterLegsyPanels();
		InventoryManager.PlayerInv().Add(Item(Token), 1);
		ArcadeMinigamesManager.SetTicketsOwed(0, false);
		EnterCabinet(SceneTag.arcade_legsyRunner, "a", LegsyScene);
		var manager = Minigames.ArcadeLegsyRunner.ArcadeLegsyRunnerManager.instance;
		var start = Minigames.ArcadeLegsyRunner.UI_ArcadeLegsyRunner_StartScreen.instance;
		Assert.NotNull(start);
		Assert.Equal("arcadeLegsyRunnerA", Minigames.ArcadeLegsyRunner.ArcadeLegsyRunnerManager.GetMinigameID());

		// Start takes the token; once the start screen has closed Legsy runs with six sections ahead.
		start.OnStartBtn();
		Assert.True(Host.RunUntil(() => manager.IsPlaying && manager.BoardTransform.GetComponentsInChildren<Minigames.ArcadeLegsyRunner.ArcadeLegsyRunner_LevelSection>().Length == 6, 120));
		Assert.Equal(0, InventoryManager.PlayerInv().NumberOfThisItem(Item(Token)));
		var legsy = Minigames.ArcadeLegsyRunner.ArcadeLegsyRunnerPlayer.instance;
		Func<string, Minigames.ArcadeLegsyRunner.ArcadeLegsyRunner_Collectable> ahead = kind => manager.BoardTransform
			.GetComponentsInChildren<Minigames.ArcadeLegsyRunner.ArcadeLegsyRunner_Collectable>()
			.FirstOrDefault(c => c.name == kind && c.GetComponent<Collider>().enabled);

		// Right on the stick (Rewired) moves Legsy one lane over.
		var rewired = Services.ServiceManager.GetRewiredPlayer();
		rewired.SetAxis(RewiredConsts.Action.UIHorizontal, 1f);
		Host.Frame();
		rewired.SetAxis(RewiredConsts.Action.UIHorizontal, 0f);
		Host.RunFrames(40);
		Assert.Equal(Minigames.ArcadeLegsyRunner.ArcadeLegsyRunnerManager.LANE_OFFSET, legsy.transform.position.x);

		// A double tap left dashes; turning back right before the far lane ends the dash in the
		// middle lane, and the next single tap moves at the normal lane-change speed again.
		Action<float> tap = dir =>
		{
			rewired.SetAxis(RewiredConsts.Action.UIHorizontal, dir);
			Host.Frame();
			rewired.SetAxis(RewiredConsts.Action.UIHorizontal, 0f);
			Host.Frame();
		};
		tap(-1f);
		tap(-1f);
		tap(1f);
		Host.RunFrames(40);
		Assert.Equal(0f, legsy.transform.position.x);
		tap(1f);
		Host.RunFrames(6);
		Assert.True(legsy.transform.position.x < Minigames.ArcadeLegsyRunner.ArcadeLegsyRunnerManager.LANE_OFFSET / 2f);
		Host.RunFrames(30);
		Assert.Equal(Minigames.ArcadeLegsyRunner.ArcadeLegsyRunnerManager.LANE_OFFSET, legsy.transform.position.x);

		// Holding up (Rewired) dashes: Legsy runs faster; the score is the distance run.
		rewired.SetAxis(RewiredConsts.Action.UIVertical, 1f);
		Host.RunFrames(60);
		rewired.SetAxis(RewiredConsts.Action.UIVertical, 0f);
		Assert.True(manager.GetMoveSpeed() > 12f);
		Assert.True(manager.GetScore() > 5);

		// Running into a crate kicks it away and costs nothing.
		var crate = ahead("crate");
		crate.SendMessage("OnTriggerEnter", legsy.Collider);
		Assert.False(crate.GetComponent<Collider>().enabled);
		Assert.Equal(3, manager.GetLives());

		// Each rock costs a life; the third ends the run.
		Assert.True(Host.RunUntil(() => manager.GetScore() > 60, 1200));
		for (int lives = 2; lives >= 0; lives--)
		{
			Assert.True(Host.RunUntil(() => ahead("rock") != null, 600));
			ahead("rock").SendMessage("OnTriggerEnter", legsy.Collider);
			Assert.Equal(lives, manager.GetLives());
		}
		Assert.False(manager.IsPlaying);

		// Game over hands the distance to the hub: tickets owed and the player's best.
		int score = manager.GetScore();
		Assert.Equal(Arcade.ScoreToTickets("arcadeLegsyRunnerA", score), ArcadeMinigamesManager.GetTicketsOwed());
		Assert.True(ArcadeMinigamesManager.GetTicketsOwed() > 0);
		Assert.Equal(score, Arcade.GetPlayerBestScore("arcadeLegsyRunnerA"));
		Assert.NotNull(Minigames.ArcadeLegsyRunner.UI_ArcadeLegsyRunner_GameOver.instance);

		// Continue back to the start screen, quit: the hub's "a" cabinet pays out.
		LeaveForTheHub(SceneTag.arcade_legsyRunner, "a", delegate
		{
			Host.RunFrames(100);
			ConfirmSelected();
			Assert.True(Host.RunUntil(() => Minigames.ArcadeLegsyRunner.UI_ArcadeLegsyRunner_StartScreen.instance != null, 120));
			Minigames.ArcadeLegsyRunner.UI_ArcadeLegsyRunner_StartScreen.instance.BtnOnQuit();
		});
	}

	[Fact]
	public void J52_LegsyRunnerBScoresPickupsOnlyEndsALevelAtTheLastPieceAndReturnsToTheHub()
	{
		NewGame();
		RegisterLegsyPanels();
		InventoryManager.PlayerInv().Add(Item(Token), 1);
		ArcadeMinigamesManager.SetTicketsOwed(0, false);
		// The hub's "b" cabinet sets the mode before the shared scene loads.
		EnterCabinet(SceneTag.arcade_legsyRunner, "b", LegsyScene);
		Assert.Equal("arcadeLegsyRunnerB", Minigames.ArcadeLegsyRunner.ArcadeLegsyRunnerManager.GetMinigameID());
		var manager = Minigames.ArcadeLegsyRunner.ArcadeLegsyRunnerManager.instance;
		Minigames.ArcadeLegsyRunner.UI_ArcadeLegsyRunner_StartScreen.instance.OnStartBtn();
		Assert.True(Host.RunUntil(() => manager.IsPlaying && manager.BoardTransform.GetComponentsInChildren<Minigames.ArcadeLegsyRunner.ArcadeLegsyRunner_LevelSection>().Length == 6, 120));
		Assert.Equal(0, InventoryManager.PlayerInv().NumberOfThisItem(Item(Token)));
		Func<string, Minigames.ArcadeLegsyRunner.ArcadeLegsyRunner_Collectable> ahead = kind => manager.BoardTransform
			.GetComponentsInChildren<Minigames.ArcadeLegsyRunner.ArcadeLegsyRunner_Collectable>()
			.FirstOrDefault(c => c.name == kind && c.GetComponent<Collider>().enabled);

		// Running scores nothing; the crate slots hold gems here, and a gem scores its 60.
		Host.RunFrames(60);
		Assert.Equal(12f, manager.GetMoveSpeed());
		Assert.Equal(0, manager.GetScore());
		Assert.Null(ahead("crate"));
		Assert.True(Host.RunUntil(() => ahead("gem") != null, 600));
		ahead("gem").SendMessage("OnTriggerEnter", Minigames.ArcadeLegsyRunner.ArcadeLegsyRunnerPlayer.instance.Collider);
		Assert.Equal(60, manager.GetScore());
		Assert.Equal(60, manager.GetLevelScore());

		// After 45 s the next piece is the last; its trigger reaching Legsy ends the level (tenth-second frames).
		Minigames.ArcadeLegsyRunner.ArcadeLegsyRunner_EndLevelTrigger finish = null;
		Assert.True(Host.RunUntil(() => (finish = manager.BoardTransform.GetComponentInChildren<Minigames.ArcadeLegsyRunner.ArcadeLegsyRunner_EndLevelTrigger>()) != null, 600, 0.1f));
		Assert.True(manager.GetLevelActiveTime() >= 45f);
		Assert.True(Host.RunUntil(() => finish.transform.position.z <= 0f, 600, 0.1f));
		finish.SendMessage("OnTriggerEnter", Minigames.ArcadeLegsyRunner.ArcadeLegsyRunnerPlayer.instance.Collider);
		var levelEnd = Minigames.ArcadeLegsyRunner.UI_ArcadeLegsyRunner_LevelEnd.instance;
		Assert.NotNull(levelEnd);
		Assert.Equal("+60", levelEnd.GetComponentsInChildren<TMP_Text>().First(t => t.name == "text").text);

		// Continue (once the count-up is done) starts level 2: score kept, level score fresh, harder and faster.
		var next = levelEnd.transform.Find("continue").GetComponent<UnityEngine.UI.Button>();
		Assert.True(Host.RunUntil(() => !next.interactable, 10));
		Assert.True(Host.RunUntil(() => next.interactable, 300));
		Assert.Equal("Total: 60", levelEnd.transform.Find("totalScores/text").GetComponent<TMP_Text>().text);
		ConfirmSelected();
		// (The old board, Legsy with it, is gone before the new Legsy wakes.)
		Assert.True(Host.RunUntil(() => manager.IsPlaying && Minigames.ArcadeLegsyRunner.ArcadeLegsyRunnerPlayer.instance != null && manager.BoardTransform.GetComponentsInChildren<Minigames.ArcadeLegsyRunner.ArcadeLegsyRunner_LevelSection>().Length == 6, 120));
		Assert.Equal(60, manager.GetScore());
		Assert.Equal(0, manager.GetLevelScore());
		Assert.Equal(4f, manager.GetGameDifficulty());
		Assert.Equal(3, manager.GetLives());

		// Rocks cost lives here too; the third ends the run.
		for (int lives = 2; lives >= 0; lives--)
		{
			Assert.True(Host.RunUntil(() => ahead("rock") != null, 600));
			ahead("rock").SendMessage("OnTriggerEnter", Minigames.ArcadeLegsyRunner.ArcadeLegsyRunnerPlayer.instance.Collider);
			Assert.Equal(lives, manager.GetLives());
		}
		Assert.False(manager.IsPlaying);

		// Game over hands the pickups' 60 to the hub under "b": one ticket (under the lowest default, 100) and the best.
		Assert.Equal(60, manager.GetScore());
		Assert.Equal(1, ArcadeMinigamesManager.GetTicketsOwed());
		Assert.Equal(60, Arcade.GetPlayerBestScore("arcadeLegsyRunnerB"));
		Assert.NotNull(Minigames.ArcadeLegsyRunner.UI_ArcadeLegsyRunner_GameOver.instance);

		// Continue back to the start screen, quit: the hub's "b" cabinet pays out.
		LeaveForTheHub(SceneTag.arcade_legsyRunner, "b", delegate
		{
			Host.RunFrames(100);
			ConfirmSelected();
			Assert.True(Host.RunUntil(() => Minigames.ArcadeLegsyRunner.UI_ArcadeLegsyRunner_StartScreen.instance != null, 120));
			Minigames.ArcadeLegsyRunner.UI_ArcadeLegsyRunner_StartScreen.instance.BtnOnQuit();
		});
		Assert.Equal("a", ArcadeMinigamesManager.GetGameMode());
	}

	// ---------------------------------------------------------------- J50 Herder ("Plobpen")

	static void RegisterHerderPanels()
	{
		World.RegisterPanel<Minigames.ArcadeHerder.UI_ArcadeHerder_Cabinet>();
		World.RegisterPanel<Minigames.UI_QuitMinigame>((root, panel) => panel.isModal = true);
		World.RegisterPanel<Minigames.ArcadeHerder.UI_ArcadeHerder_StartScreen>((root, panel) => World.Fill(panel, "howToPlay", World.Child<RectTransform>(root, "howToPlay").gameObject));
		World.RegisterPanel<Minigames.ArcadeHerder.UI_ArcadeHerder_Game>(delegate(GameObject root, Minigames.ArcadeHerder.UI_ArcadeHerder_Game panel)
		{
			panel.txtScore = Text(root, "score");
			panel.txtScoreBg1 = Text(root, "scoreBg");
			panel.txtHealth = Text(root, "health");
			panel.txtHealthBg1 = Text(root, "healthBg");
			panel.txtLevel = Text(root, "level");
			panel.txtLevelBg1 = Text(root, "levelBg");
			panel.txtCrate = Text(root, "crate");
			panel.txtCrateBg1 = Text(root, "crateBg");
			panel.meter = World.Child<UI_LinearMeter>(root, "meter");
			panel.meter.meterImg = World.Child<UnityEngine.UI.Image>(panel.meter.gameObject, "fill");
			panel.quickMeter = World.Child<UI_LinearMeter>(root, "quickMeter");
			panel.quickMeter.meterImg = World.Child<UnityEngine.UI.Image>(panel.quickMeter.gameObject, "fill");
			panel.canvasGroup = World.Child<CanvasGroup>(root, "hud");
			panel.levelTransition = World.Child<RectTransform>(root, "levelTransition").gameObject;
			panel.txtLevelTransitionNum = Text(panel.levelTransition, "num");
			panel.txtLevelTransitionNumBg1 = Text(panel.levelTransition, "numBg");
			World.Fill(panel, "soundNextLevel", Sound("Herder_soundNextLevel"));
			World.Fill(panel, "gameRenderer", World.Child<UnityEngine.UI.RawImage>(root, "renderer"));
		});
		World.RegisterPanel<Minigames.ArcadeHerder.UI_ArcadeHerderGameOver>((root, panel) => FillGameOver(root, panel));
	}

	/// <summary>
	/// The pen cabinet's scene: a 4x4 board (columns x -2..1, rows z -2..1; sides even, as with an
	/// odd side the far edge would sit on the last row), its camera rig and screen shake, and the
	/// tile, ball, player, wall, wall-segment and dust prefabs.
	/// </summary>
	static void HerderScene()
	{
		GameObject tile = AssetRegistry.RegisterPrefab("Assets/Minigames/Herder/Tile.prefab", go => go.AddComponent<Minigames.ArcadeHerder.ArcadeHerderTile>().spriteRenderer = World.Child<SpriteRenderer>(go, "sprite"));
		GameObject ball = AssetRegistry.RegisterPrefab("Assets/Minigames/Herder/Ball.prefab", delegate(GameObject go)
		{
			go.AddComponent<Rigidbody>();
			go.AddComponent<Animator>();
			go.AddComponent<BoxCollider>();
			var plob = go.AddComponent<Minigames.ArcadeHerder.ArcadeHerderBall>();
			plob.visualsTransform = World.Child<Transform>(go, "visuals");
			plob.soundCollide = Sound("HerderPlob_soundCollide");
		});
		GameObject segment = AssetRegistry.RegisterPrefab("Assets/Minigames/Herder/WallSegment.prefab", delegate(GameObject go)
		{
			go.AddComponent<BoxCollider>();
			World.Child<Animator>(go, "anim");
			var seg = go.AddComponent<Minigames.ArcadeHerder.ArcadeHerderWallSegment>();
			World.Fill(seg, "mTileRenderer", World.Child<SpriteRenderer>(go, "tile"));
			World.Fill(seg, "mBuildVisuals", World.Child<Transform>(go, "build"));
			World.Fill(seg, "mDestroyVisuals", World.Child<Transform>(go, "destroy"));
			World.Fill(seg, "mTileData", new Minigames.ArcadeHerder.ArcadeHerderWallSegment.TileData[0]);
			World.Fill(seg, "soundBuild", Sound("HerderWall_soundBuild"));
			World.Fill(seg, "soundDestroy", Sound("HerderWall_soundDestroy"));
		});
		GameObject wall = AssetRegistry.RegisterPrefab("Assets/Minigames/Herder/Wall.prefab", delegate(GameObject go)
		{
			go.AddComponent<Minigames.ArcadeHerder.ArcadeHerderTileOccupier>();
			var spawners = new Minigames.ArcadeHerder.ArcadeHerderWallSpawner[2];
			for (int i = 0; i < 2; i++)
			{
				spawners[i] = World.Child<Minigames.ArcadeHerder.ArcadeHerderWallSpawner>(go, "spawner" + i);
				spawners[i].transform.localRotation = Quaternion.Euler(0f, 180f * i, 0f);
				World.Fill(spawners[i], "wallSegmentPrefab", segment);
			}
			World.Fill(go.AddComponent<Minigames.ArcadeHerder.ArcadeHerderWall>(), "spawners", spawners);
		});
		GameObject dust = AssetRegistry.RegisterPrefab("Assets/Minigames/Herder/Dust.prefab", go => { });
		GameObject player = AssetRegistry.RegisterPrefab("Assets/Minigames/Herder/Player.prefab", delegate(GameObject go)
		{
			go.AddComponent<Rigidbody>();
			World.Child<Animator>(go, "model");
			World.Child<BoxCollider>(go, "collider");
			var herder = go.AddComponent<Minigames.ArcadeHerder.ArcadeHerderPlayer>();
			World.Fill(herder, "wallPrefab", wall);
			World.Fill(herder, "spriteRenderer", World.Child<SpriteRenderer>(go, "sprite"));
			World.Fill(herder, "spriteRoot", herder.transform.Find("sprite"));
			World.Fill(herder, "dustPrefab", dust);
			foreach (string sound in new[] { "soundWalk", "soundBuild", "soundWallBuildComplete", "soundSwitchModes", "soundSwitchModeFail" })
			{
				World.Fill(herder, sound, Sound("Herder_" + sound));
			}
		});
		World.Child<Minigames.ArcadeHerder.ArcadeHerderScreenShake>(new GameObject("shakeRig"), "shake");
		GameObject scene = new GameObject("herder");
		scene.SetActive(false);
		var manager = scene.AddComponent<Minigames.ArcadeHerder.ArcadeHerderManager>();
		manager.boardSizeX = 4;
		manager.boardSizeY = 4;
		World.Fill(manager, "gameCamera", World.Child<Camera>(World.Child<Transform>(scene, "cameraGrp").gameObject, "camera"));
		World.Fill(manager, "tilePrefab", tile);
		World.Fill(manager, "ballPrefab", ball);
		World.Fill(manager, "playerPrefab", player);
		World.Fill(manager, "soundLoseHp", Sound("Herder_soundLoseHp"));
		World.Fill(manager, "soundGameOver", Sound("Herder_soundGameOver"));
		scene.SetActive(true);
	}

	/// <summary>The herder walks along its row (Rewired stick, moved by the physics step) to column x.</summary>
	static void WalkTo(float x)
	{
		var herder = Minigames.ArcadeHerder.ArcadeHerderPlayer.instance;
		Rigidbody body = herder.GetComponent<Rigidbody>();
		var rewired = Services.ServiceManager.GetRewiredPlayer();
		rewired.SetAxis(RewiredConsts.Action.UIHorizontal, Mathf.Sign(x - herder.transform.position.x));
		Assert.True(Host.RunUntil(() => { Step(body); return Mathf.Abs(herder.transform.position.x - x) < 0.2f; }, 120));
		rewired.SetAxis(RewiredConsts.Action.UIHorizontal, 0f);
		Host.Frame();
	}

	/// <summary>
	/// The arcade button builds a wall where the herder stands; its two spawners lay segments each
	/// way until their raycast finds the board's edge, where each stops and reports to the wall:
	/// four segments across the four-row board, finished (or, with finished false, still growing).
	/// </summary>
	static Minigames.ArcadeHerder.ArcadeHerderWall BuildWall(bool finished = true)
	{
		var rewired = Services.ServiceManager.GetRewiredPlayer();
		rewired.SetButton(RewiredConsts.Action.ArcadeButton1, true);
		var earlier = UnityEngine.Object.FindObjectsOfType<Minigames.ArcadeHerder.ArcadeHerderWall>();
		Host.Frame();
		rewired.SetButton(RewiredConsts.Action.ArcadeButton1, false);
		Minigames.ArcadeHerder.ArcadeHerderWall wall = null;
		Assert.True(Host.RunUntil(() => (wall = UnityEngine.Object.FindObjectsOfType<Minigames.ArcadeHerder.ArcadeHerderWall>().FirstOrDefault(w => !earlier.Contains(w) && (finished ? w.Colliders != null : w.GetComponentsInChildren<Minigames.ArcadeHerder.ArcadeHerderWallSegment>().Length > 1))) != null, 60));
		Assert.Equal(finished ? 4 : 3, wall.GetComponentsInChildren<Minigames.ArcadeHerder.ArcadeHerderWallSegment>().Length);
		Assert.Equal(finished, wall.Colliders != null);
		return wall;
	}

	[Fact]
	public void J50_PlobpenWallsOffThePlobsClearsALevelLosesLivesToHitsAndReturnsToTheHub()
	{
		NewGame();
		RegisterHerderPanels();
		InventoryManager.PlayerInv().Add(Item(Token), 1);
		ArcadeMinigamesManager.SetTicketsOwed(0, false);
		EnterCabinet(SceneTag.arcade_herder, "a", HerderScene);
		var manager = Minigames.ArcadeHerder.ArcadeHerderManager.instance;
		var start = Minigames.ArcadeHerder.UI_ArcadeHerder_StartScreen.instance;
		Assert.NotNull(start);

		// Start takes the token; level 1 lays the 16 tiles, one plob and the herder.
		start.OnStartBtn();
		Assert.True(Host.RunUntil(() => manager.IsPlaying && Minigames.ArcadeHerder.ArcadeHerderPlayer.instance != null, 120));
		Assert.Equal(0, InventoryManager.PlayerInv().NumberOfThisItem(Item(Token)));
		Assert.Equal(1, manager.CurrentLevel());
		Assert.Equal(16, manager.Tiles.Length);
		Assert.Single(manager.Balls);

		// Walls across the board next to the plob, on its larger side, pen it in: the wall's tiles and
		// every tile the plob cannot reach are cleared; 75% clears the level for 100 points.
		float plob = manager.Balls[0].transform.position.x, low = -2f, high = 1f, cleared = 0f;
		while (manager.GetScore() == 0)
		{
			float column = high - plob > plob - low ? plob + 1f : plob - 1f;
			if (column > plob) high = plob; else low = plob;
			if (Mathf.Abs(Minigames.ArcadeHerder.ArcadeHerderPlayer.instance.transform.position.x - column) < 0.2f)
			{
				WalkTo(column == 1f ? 0f : column + 1f);
			}
			WalkTo(column);
			BuildWall();
			Assert.True(manager.CurrentClearedPercent() > cleared);
			cleared = manager.CurrentClearedPercent();
			if (manager.GetScore() == 0)
			{
				Assert.True(Host.RunUntil(() => !Minigames.ArcadeHerder.ArcadeHerderPlayer.instance.GetComponent<Rigidbody>().isKinematic, 60));
			}
		}
		Assert.True(cleared >= Minigames.ArcadeHerder.ArcadeHerderManager.WIN_PERCENT);
		Assert.Equal(100, manager.GetScore());

		// The next level: two plobs, one more life (2).
		Assert.True(Host.RunUntil(() => manager.CurrentLevel() == 2 && Minigames.ArcadeHerder.ArcadeHerderPlayer.instance != null && manager.Balls.Length == 2, 200));
		Host.RunFrames(2);

		// A plob running into a wall still being built knocks it down and costs a life; the second ends the game.
		for (int life = 1; life >= 0; life--)
		{
			var wall = BuildWall(false);
			// The collision the engine reports to the segment.
			wall.GetComponentsInChildren<Minigames.ArcadeHerder.ArcadeHerderWallSegment>()[0].SendMessage("OnCollisionEnter", Host.Collision(manager.Balls[0].Collider));
			if (life > 0)
			{
				Assert.True(manager.IsPlaying);
				Assert.True(Host.RunUntil(() => Minigames.ArcadeHerder.ArcadeHerderPlayer.instance.GetComponent<Rigidbody>().isKinematic == false, 60));
			}
		}
		Assert.False(manager.IsPlaying);

		// Game over hands the score to the hub: 100 is under half the lowest default (1000), so no
		// tickets, but it is the player's best.
		Assert.Equal(0, Arcade.ScoreToTickets("arcadePlobpen", 100));
		Assert.Equal(0, ArcadeMinigamesManager.GetTicketsOwed());
		Assert.Equal(100, Arcade.GetPlayerBestScore("arcadePlobpen"));
		Assert.NotNull(Minigames.ArcadeHerder.UI_ArcadeHerderGameOver.instance);

		// Continue back to the start screen; the pause button opens the quit menu, whose quit leaves:
		// back in the hub at this cabinet.
		LeaveForTheHub(SceneTag.arcade_herder, "a", delegate
		{
			Host.RunFrames(100);
			ConfirmSelected();
			Assert.True(Host.RunUntil(() => Minigames.ArcadeHerder.UI_ArcadeHerder_StartScreen.instance != null && Minigames.ArcadeHerder.UI_ArcadeHerderGameOver.instance == null, 120));
			World.Press(RewiredConsts.Action.Pause);
			Assert.NotNull(Minigames.UI_QuitMinigame.instance);
			Minigames.UI_QuitMinigame.instance.QuitMiniGame();
		});
	}
}
