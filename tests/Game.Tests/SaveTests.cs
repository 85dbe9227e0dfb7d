using System;
using System.IO;
using System.Linq;
using LaundryBear;
using OobSave;
using TileStuff;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>J6–J9: save game, load game and save slots (delete, index repair), pause menu, settings and preferences.</summary>
[Collection("engine")]
public class SaveTests
{
	/// <summary>
	/// A new game (World.NewGame) with its save storage in a fresh folder: the menu's storage step
	/// (NewMMController.LoadTocAndMainMenu) mounts the platform storage there and reads the prefs
	/// and save index, then the game walks onto the farm level.
	/// </summary>
	static string NewGame(string folder = null)
	{
		World.NewGame();
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
		// The prefs live in a static across restarts; each test reads its own folder's.
		MetaManager.userPreferences_preLoaded = null;
		RegisterPrefabs();
		folder = World.MountStorage(folder, true);
		// The new game's walk onto the farm: the fade, the level load and the player it makes.
		GameManager gm = GameManager.I();
		gm.sceneTransition = new SceneTransition(SceneTag.playerFarm, 0.4f, 0.4f, SceneTransition.TravelMode.walk);
		gm.BeginLoadScene();
		Assert.True(Host.RunUntil(() => gm.InNormalState() && gm.sceneTransition == null && NewSaveManager.SafeToSave(), 900));
		Assert.True(Player.HasInstance);
		return folder;
	}

	static void Panel<T>(Action<GameObject, T> build) where T : UI_Panel
	{
		World.RegisterPanel(build);
	}

	static TextMeshProUGUI Text(GameObject parent, string name) => World.Child<TextMeshProUGUI>(parent, name);

	/// <summary>The player prefab (DataLibrary.playerPrefab2), the screen fader and the panels these jobs open.</summary>
	static void RegisterPrefabs()
	{
		World.RegisterPlayer();
		World.RegisterFader();
		World.RegisterAudioSources();
		World.RegisterLevel("playerFarm", null, (SceneTag.seedShop, new Vector3(3, 0, 4)));
		Panel<UI_PlatformSaveError>(delegate(GameObject root, UI_PlatformSaveError panel)
		{
			panel.isModal = true;
			World.Fill(panel, "m_mainMenuGroup", World.Child<RectTransform>(root, "mainMenu").gameObject);
			World.Fill(panel, "m_text", Text(root, "text"));
			panel.littleError = Text(root, "littleError");
			panel.repairBtnGrp = World.Child<RectTransform>(root, "repair").gameObject;
			panel.continueBtnGrp = World.Child<RectTransform>(root, "continue").gameObject;
			panel.exitBtnGrp = World.Child<RectTransform>(root, "exit").gameObject;
			panel.proceedBtnGrp = World.Child<RectTransform>(root, "proceed").gameObject;
			panel.pcOnly_MessageAboutRepairs = Text(root, "repairMsg").gameObject;
			foreach (GameObject g in new[] { panel.repairBtnGrp, panel.continueBtnGrp, panel.exitBtnGrp, panel.proceedBtnGrp, panel.pcOnly_MessageAboutRepairs })
				g.SetActive(false);
		});
		Panel<UI_PauseMenu>(delegate(GameObject root, UI_PauseMenu panel)
		{
			panel.isModal = true;
			panel.mainMenuGrp = World.Child<RectTransform>(root, "mainMenu").gameObject;
			panel.saveBtnGrp = World.Child<RectTransform>(root, "save").gameObject;
			panel.saveQuitBtnGrp = World.Child<RectTransform>(root, "saveQuit").gameObject;
		});
		Panel<UI_Saving>(delegate(GameObject root, UI_Saving panel)
		{
			panel.isModal = true;
			Text(root, "msg");
		});
		World.RegisterErrorTip();
		Panel<UI_NewMainMenu>((root, panel) => panel.loadGameBtn = World.Child<RectTransform>(root, "load").gameObject);
		Panel<UI_MultisaveLoadGame>(delegate(GameObject root, UI_MultisaveLoadGame panel)
		{
			panel.isModal = true;
			GameObject list = World.Child<RectTransform>(root, "saves").gameObject;
			panel.saves = list.AddComponent<UI_List>();
			panel.savesLbh = list.AddComponent<ListBehaviourHandler>();
			panel.savesLbh.uiList = panel.saves;
			// One row: date, the load button with the player's name, gummies and day.
			GameObject row = World.Child<RectTransform>(list, "save").gameObject;
			row.AddComponent<ToolTipper>();
			Text(row, "date");
			GameObject btn = World.Child<UnityEngine.UI.Button>(row, "btn").gameObject;
			Text(btn, "name");
			GameObject grp = World.Child<RectTransform>(btn, "grp").gameObject;
			World.Contained(grp, "gummiesContainer");
			World.Contained(grp, "dayContainer");
			panel.saves.sourceItem = row;
		});
		World.RegisterSettingsPanel();
		World.RegisterItemAlert();
		// The menu and the load screen's empty scene hold the UI's event system.
		AssetRegistry.RegisterScene(GameHost.MainMenuScene, scene => new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>());
		AssetRegistry.RegisterScene("emptyScene", scene => new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>());
		World.RegisterConfirmationDialog();
	}

	static string SlotFile(string folder, int slot, string game = null)
	{
		return Path.Combine(folder, "SaveData", game ?? MetaManager.I().gameName, slot + ".sav");
	}

	static OobletsTOC TocOnDisk(string folder)
	{
		return JsonUtility.FromJson<OobletsTOC>(File.ReadAllText(Path.Combine(folder, "ooblets_toc.sav")));
	}

	/// <summary>The pause menu's Save button, as the player presses it, until the saving panel has closed.</summary>
	static void SaveFromPauseMenu()
	{
		UIManager.I().GetPanel<UI_PauseMenu>().Save();
		Assert.NotNull(UI_Saving.instance);
		Assert.True(Host.RunUntil(() => UI_Saving.instance == null, 300));
		UIManager.I().GetPanel<UI_PauseMenu>().BeginClose();
		Host.RunFrames(30);
	}

	// ---------------------------------------------------------------- J6 save

	[Fact]
	public void J6_PauseMenuSaveWritesTheGameToItsSlotAndTheIndex()
	{
		string folder = NewGame();
		InventoryManager.I().money = 1234;
		InventoryManager.I().PlayerName = "Tester";

		SaveFromPauseMenu();

		string name = MetaManager.I().gameName;
		Assert.StartsWith("gm_", name);
		Assert.Equal(1, MetaManager.I().saveIndex);
		var saved = JsonUtility.FromJson<NewSaveManager.AllSaveableData>(File.ReadAllText(SlotFile(folder, 1)));
		Assert.Equal(1234, saved.listOfInventoryManager[saved.listOfInventoryManager.Count - 1].money);
		Assert.Equal(name, saved.listOfMetaManager[saved.listOfMetaManager.Count - 1].gameName);
		OobletsTOC.SaveGame entry = TocOnDisk(folder).GetSave(name, false);
		Assert.NotNull(entry);
		Assert.Equal(1, entry.latestSave);
		Assert.Equal(1234, entry.gummies);
		Assert.Equal("Tester", entry.playerName);
	}

	[Fact]
	public void J6_SavesRollThroughFourSlotsPerGame()
	{
		string folder = NewGame();
		for (int i = 1; i <= 5; i++)
		{
			Host.RunFrames(20);
			Assert.True(NewSaveManager.SafeToSave());
			NewSaveManager.I().SaveGame();
		}
		Assert.Equal(5, MetaManager.I().saveIndex);
		string dir = Path.GetDirectoryName(SlotFile(folder, 0));
		Assert.Equal(new[] { "0.sav", "1.sav", "2.sav", "3.sav" }, Array.ConvertAll(Directory.GetFiles(dir), Path.GetFileName).OrderBy(f => f));
		Assert.Equal(1, TocOnDisk(folder).GetSave(MetaManager.I().gameName, false).latestSave);
	}

	[Fact]
	public void J6_AutosaveWaitsForNormalPlayThenSavesEveryThreeMinutes()
	{
		// Frames of a third of a second, the longest step the clock takes.
		const float dt = 1f / 3f;
		string folder = NewGame();
		// Nothing during a cutscene, though the first autosave is due after a minute.
		GameManager.I().TransitionState(GameManager.GameState.cutscene);
		Host.RunUntil(() => Time.time > 75f, 300, dt);
		Assert.False(Directory.Exists(Path.Combine(folder, "SaveData")));

		GameManager.I().TransitionState(GameManager.GameState.normal);
		Assert.True(Host.RunUntil(() => File.Exists(SlotFile(folder, 1)), 60, dt));
		Assert.NotNull(UI_BetterLittleAlert.instance);
		Assert.Equal(1, TocOnDisk(folder).GetSave(MetaManager.I().gameName, false).latestSave);
		// The next one comes three minutes later.
		float first = Time.time;
		Assert.True(Host.RunUntil(() => MetaManager.I().saveIndex == 2, 600, dt));
		Assert.InRange(Time.time - first, 179f, 181f);
	}

	[Fact]
	public void J6_SaveIsRefusedOutsideNormalPlay_AndAfterAStorageErrorRetryListsTheGame()
	{
		string folder = NewGame();
		GameManager.I().currentState = GameManager.GameState.battle;
		UIManager.I().GetPanel<UI_PauseMenu>().Save();
		Assert.NotNull(UI_ErrorTip.instance);
		Assert.True(UI_Saving.instance == null);
		Assert.False(Directory.Exists(Path.Combine(folder, "SaveData")));

		// A file where the game's folder should go: the platform storage cannot make the folder.
		GameManager.I().currentState = GameManager.GameState.normal;
		MetaManager.I().CreateNewSaveFile();
		Directory.CreateDirectory(Path.Combine(folder, "SaveData"));
		File.WriteAllText(Path.Combine(folder, "SaveData", MetaManager.I().gameName), "");
		NewSaveManager.I().SaveGame();
		Assert.NotNull(UI_PlatformSaveError.instance);
		Assert.True(UI_PlatformSaveError.instance.continueBtnGrp.activeSelf);

		// The file moved out of the way, Retry writes the game and then the index the load list reads.
		string name = MetaManager.I().gameName;
		File.Delete(Path.Combine(folder, "SaveData", name));
		UI_PlatformSaveError.instance.RetrySave();
		Assert.True(File.Exists(SlotFile(folder, 1)));
		Assert.Equal(1, TocOnDisk(folder).GetSave(name, false).latestSave);
	}

	// ---------------------------------------------------------------- J7 load, slots, index repair

	/// <summary>
	/// Back to the main menu (DebugGUI.RestartApp, the managers reset) and its Load button: the
	/// empty scene opens the load panel listing the saves.
	/// </summary>
	static UI_MultisaveLoadGame OpenLoadPanelFromTheMenu()
	{
		DebugGUI.RestartApp();
		Host.Frame();
		Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == GameHost.MainMenuScene, 300));
		UIManager.I().GetPanel<UI_NewMainMenu>().VerifyUserSelectionAndLoadSaveGame();
		Assert.True(Host.RunUntil(() => UI_MultisaveLoadGame.instance != null && GameManager.I().sceneTransition == null, 600));
		Host.RunFrames(2);
		return UI_MultisaveLoadGame.instance;
	}

	[Fact]
	public void J7_LoadingASaveFromTheLoadScreenBringsBackTheSavedState()
	{
		string folder = NewGame();
		CollectableItem hoe = FullItemLibrary.Get().GetItemByUUID("item-hoe");
		InventoryManager.I().money = 777;
		InventoryManager.PlayerInv().Add(hoe, 1);
		int hoes = InventoryManager.PlayerInv().NumberOfThisItem(hoe);
		// Server parts from the Oobnet fetch, an item of this round's data.
		CollectableItem parts = AssetRegistry.Load<CollectableItem>("Assets/Data/Items/ServerParts.asset");
		InventoryManager.PlayerInv().Add(parts, 3);
		GameManager.I().day = 12;
		Player.instance.transform.position = new Vector3(6, 0, 2);
		// A tilled and planted farm tile, a named creature and a started quest part-way done.
		SeedItem seed = (SeedItem)FullItemLibrary.Get().GetItemByUUID("item-plampseed");
		TileData tile = TileManager.I().FindOrCreateTile(SceneTag.playerFarm, new Vector3(5, 0, 7));
		tile.FarmData().Till(null);
		Assert.True(tile.FarmData().PlantSeed_Simple(seed));
		WorldItemManager.CropTag crop = tile.FarmData().crop.cropTag;
		World.RegisterCreatures();
		OobletStats oob = OobletManager.I().MakePlayerOoblet(OobletLibrary.Get().GetOobletType(OobletSpecies.shrumbo).defaultStats[0], true).stats;
		Assert.Equal(OobletStats.Status.atHome, oob.status);
		oob.level = 4;
		oob.nickName = "Sporey";
		OobletManager.I().MakePlayerOoblet(OobletLibrary.Get().GetOobletType(OobletSpecies.rockstack).defaultStats[0], true); // one of a boulder's herd
		QuestStatus quest = QuestManager.I().InitiateQuest(NPCName.arah, EventLibrary.Get().pbh_findStatuePieces, true);
		quest.SetManualNum(0, 1);
		// The salon's hair style and colour.
		HairMeshItem mohawk = (HairMeshItem)FullItemLibrary.Get().GetItemByUUID("70ca000000000000000000000000000b");
		InventoryManager.I().hair = mohawk;
		InventoryManager.I().hairColor = 3;
		SaveFromPauseMenu();
		string name = MetaManager.I().gameName;

		UI_MultisaveLoadGame panel = OpenLoadPanelFromTheMenu();
		Assert.Equal(0, InventoryManager.I().money);
		GameObject row = panel.saves.items.Single();
		Assert.Equal("Day 13", row.transform.Find("btn/grp/dayContainer").GetComponent<ContainedText>().text);
		Assert.Equal("777", row.transform.Find("btn/grp/gummiesContainer").GetComponent<ContainedText>().text);

		panel.LoadGame(row);
		GameManager gm = GameManager.I();
		Assert.True(Host.RunUntil(() => gm.currentScene == SceneTag.playerFarm && gm.InNormalState() && gm.sceneTransition == null, 900));
		Assert.True(UI_MultisaveLoadGame.instance == null);
		Assert.Equal(name, MetaManager.I().gameName);
		Assert.Equal(MetaManager.MetaManagerState.game, MetaManager.I().state);
		Assert.Equal(777, InventoryManager.I().money);
		Assert.Equal(12, gm.day);
		Assert.Equal(hoes, InventoryManager.PlayerInv().NumberOfThisItem(hoe));
		Assert.Equal(3, InventoryManager.PlayerInv().NumberOfThisItem(parts));
		Assert.Same(DataLibrary.Get().cola, MetaManager.I().currentScenario);
		Assert.InRange(Vector3.Distance(Player.instance.transform.position, new Vector3(6, 0, 2)), 0f, 0.5f);
		TileData loadedTile = TileManager.I().FindTile(SceneTag.playerFarm, new Vector3(5, 0, 7));
		Assert.Equal(TileStatus.farm, loadedTile.status);
		Assert.True(loadedTile.FarmData().tilled && loadedTile.FarmData().cropPlanted);
		Assert.Equal(crop, loadedTile.FarmData().crop.cropTag);
		OobletStats loadedOob = OobletManager.I().playerOoblets.Single(o => o.stats.nickName == "Sporey").stats;
		Assert.Equal(OobletSpecies.shrumbo, loadedOob.oobletType.species);
		Assert.Equal(4, loadedOob.level);
		Assert.Contains(OobletManager.I().playerOoblets, o => o.stats.oobletType.species == OobletSpecies.rockstack);
		// At home: back on the farm as a home buddy.
		Assert.NotNull(loadedOob.oobletInWorld.GetComponent<HomeBuddy>());
		Assert.Equal(SceneTag.playerFarm.ToString(), loadedOob.oobletInWorld.scene.name);
		QuestStatus loadedQuest = QuestManager.I().quests.Single(q => q.questData.referenceUUID == "quest-pbh_findStatuePieces");
		Assert.Equal(NPCName.arah, loadedQuest.npc);
		Assert.Equal(1, loadedQuest.subquestStatuses[0].manualNum);
		Assert.Same(mohawk, InventoryManager.I().hair);
		Assert.Equal(3, InventoryManager.I().hairColor);
	}

	[Fact]
	public void J7_DeletingASaveRemovesItsFilesAndIndexEntry_AndAMissingSaveFileStaysOnTheList()
	{
		string folder = NewGame();
		SaveFromPauseMenu();
		string name = MetaManager.I().gameName;
		UI_MultisaveLoadGame panel = OpenLoadPanelFromTheMenu();

		// The save's files are gone behind the game's back: loading it shows an error and the list stays.
		string dir = Path.GetDirectoryName(SlotFile(folder, 0, name));
		foreach (string f in Directory.GetFiles(dir)) File.Delete(f);
		panel.LoadGame(panel.saves.items[0]);
		Assert.True(Host.RunUntil(() => UI_ErrorTip.instance != null, 120));
		Assert.Same(panel, UI_MultisaveLoadGame.instance);

		// Delete (the selected row), hold to confirm.
		panel.DeleteSave();
		UI_ConfirmationDialog.instance.HoldYes();
		Assert.True(Host.RunUntil(() => !Directory.Exists(dir) && panel.saves.items == null, 300));
		Assert.Null(TocOnDisk(folder).GetSave(name, false));
		Assert.False(OobletsTOC.HasSaves());
	}

	[Fact]
	public void J7_ABrokenIndexIsRepairedFromTheSaveFiles()
	{
		string folder = NewGame();
		InventoryManager.I().money = 321;
		SaveFromPauseMenu();
		string name = MetaManager.I().gameName;
		File.WriteAllText(Path.Combine(folder, "ooblets_toc.sav"), "{ not json");

		OobletsTOC.LoadIfNull(() => { }, true);
		Assert.False(OobletsTOCHolder.Loaded());
		Assert.True(UI_PlatformSaveError.instance.repairBtnGrp.activeSelf);
		UI_PlatformSaveError.instance.Repair();
		UI_ConfirmationDialog.instance.Yes();
		Assert.True(Host.RunUntil(() => File.ReadAllText(Path.Combine(folder, "ooblets_toc.sav")).Contains(name), 600));

		OobletsTOC.SaveGame entry = TocOnDisk(folder).GetSave(name, false);
		Assert.Equal(1, entry.latestSave);
		Assert.Equal(321, entry.gummies);
	}

	// ---------------------------------------------------------------- J8 pause menu

	[Fact]
	public void J8_PauseMenuExitSavesAndRestartsToTheMainMenuWithFreshServices()
	{
		string folder = NewGame();
		GameManager oldGm = GameManager.I();
		InventoryManager oldInv = InventoryManager.I();
		FadeInFadeOut fader = FadeInFadeOut.instance;
		string name = MetaManager.I().gameName;
		InventoryManager.I().money = 4321;

		UIManager.I().GetPanel<UI_PauseMenu>().Restart();
		Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == GameHost.MainMenuScene && FadeInFadeOut.instance != null && !FadeInFadeOut.instance.fading, 600));

		// Saved on the way out.
		var saved = JsonUtility.FromJson<NewSaveManager.AllSaveableData>(File.ReadAllText(SlotFile(folder, 1, name)));
		Assert.Equal(4321, saved.listOfInventoryManager[saved.listOfInventoryManager.Count - 1].money);
		// The services are reset: a new GameManager, the managers and the player gone; the fader,
		// the locator and the save index kept.
		Assert.NotSame(oldGm, GameManager.I());
		Assert.Same(GameManager.I(), Services.GameManager);
		Assert.True(oldInv == null);
		Assert.False(Player.HasInstance);
		Assert.True(UI_PauseMenu.instance == null && UI_Saving.instance == null);
		Assert.Same(fader, FadeInFadeOut.instance);
		Assert.True(OobletsTOCHolder.Loaded());
		Assert.NotNull(OobletsTOC.Get().GetSave(name, false));
	}

	[Fact]
	public void J8_ExitWhenSavingIsUnsafeAsksFirstAndLeavesWithoutSaving()
	{
		string folder = NewGame();
		GameManager.I().currentState = GameManager.GameState.cutscene;
		UIManager.I().GetPanel<UI_PauseMenu>().Restart();
		Assert.NotNull(UI_ConfirmationDialog.instance);
		Assert.Equal(SceneTag.playerFarm, GameManager.I().currentScene);

		UI_ConfirmationDialog.instance.Yes();
		Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == GameHost.MainMenuScene, 600));
		Assert.False(Directory.Exists(Path.Combine(folder, "SaveData")));
		Assert.False(Player.HasInstance);
	}

	// ---------------------------------------------------------------- J9 settings and preferences

	[Fact]
	public void J9_SettingsFromThePauseMenuApplyToTheEngineAndTheirFile()
	{
		string folder = NewGame();
		UIManager.I().GetPanel<UI_PauseMenu>().OpenSettings();
		UI_Settings settings = UI_Settings.instance;
		Assert.Equal(1f, settings.desiredMusicVol);
		Assert.Equal("fantastic", settings.graphicsQualityText.text); // the project's starting quality level

		settings.MusicInc(-10);
		settings.SFXInc(-25);
		settings.ResolutionInc(2);
		settings.WindowedToggle();
		settings.QualitySettingsInc(-2);
		Assert.Equal("good", settings.graphicsQualityText.text);
		settings.FarmModeToggle();
		// Volumes are heard at once, the rest waits for Apply.
		Assert.True(ServiceSingleton<AudioManager>.I().audioMixer.GetFloat("userMusicVolume", out float music));
		Assert.Equal(AudioManager.LogScaledVol(0.8f), music, 3);
		Assert.True(Screen.fullScreen);
		settings.Apply();

		Assert.Equal(new[] { 1280, 720 }, new[] { Screen.width, Screen.height });
		Assert.False(Screen.fullScreen);
		Assert.Equal(settings.desiredGraphicsQuality, QualitySettings.GetQualityLevel());
		Assert.Equal(MetaManager.Quality.pc_good, MetaManager.GetCurrentQuality());
		var onDisk = JsonUtility.FromJson<MetaManager.UserPreferences>(File.ReadAllText(Path.Combine(folder, NewSaveManager.oobletsPrefsPath)));
		Assert.Equal(0.8f, onDisk.musicVolume, 3);
		Assert.Equal(0.5f, onDisk.sfxVolume, 3);
		Assert.Equal((int)MetaManager.UserPreferences.Resolution._1280x720, onDisk.resolution);
		Assert.True(onDisk.windowed);
		Assert.Equal(settings.desiredGraphicsQuality, onDisk.qualityLevel);
		Assert.Equal(!new MetaManager.UserPreferences().Init().farmToggle, onDisk.farmToggle);
		// The pause menu is rebuilt behind the closing settings.
		Assert.True(Host.RunUntil(() => UI_Settings.instance == null, 120));
		Assert.NotNull(UI_PauseMenu.instance);

		// Leaving without Apply takes the heard volume back and writes nothing.
		UI_PauseMenu.instance.OpenSettings();
		UI_Settings.instance.MusicInc(-20);
		UI_Settings.instance.RevertVolume();
		Assert.Equal(0.8f, MetaManager.I().UserPrefs().musicVolume, 3);
		Assert.Equal(0.8f, JsonUtility.FromJson<MetaManager.UserPreferences>(File.ReadAllText(Path.Combine(folder, NewSaveManager.oobletsPrefsPath))).musicVolume, 3);
	}

	[Fact]
	public void J9_PreferencesAreWrittenToTheirFileAndReadOnTheNextBoot()
	{
		string folder = NewGame();
		MetaManager.I().SetVolumes(0.25f, 0.5f, 0.75f, true);
		Assert.Contains("0.25", File.ReadAllText(Path.Combine(folder, NewSaveManager.oobletsPrefsPath)));

		NewGame(folder);
		Assert.Equal(0.25f, MetaManager.I().UserPrefs().sfxVolume);
		Assert.Equal(0.5f, MetaManager.I().UserPrefs().musicVolume);
	}
}
