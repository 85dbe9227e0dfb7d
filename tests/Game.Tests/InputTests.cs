using System.Collections.Generic;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using RAction = RewiredConsts.Action;

/// <summary>J10–J13: input and remapping, localization, debug GUI and cheats, audio.</summary>
[Collection("engine")]
public class InputTests
{
	/// <summary>A new game on the farm with the scene's EventSystem and the audio sources; the input manager is past its 1.5 s start-up hold.</summary>
	static Rewired.Player NewGame()
	{
		World.NewGame();
		GameManager.I().currentScene = SceneTag.playerFarm;
		LoadPrefs();
		new GameObject("EventSystem").AddComponent<EventSystem>();
		World.RegisterAudioSources();
		InputController.I();
		Assert.True(Host.RunUntil(() => Time.time > 1.6f, 200));
		return ReInput.players.GetPlayer(0);
	}

	/// <summary>
	/// The user's preferences (ooblets_prefs.sav) of a fresh install, loaded as the loader's
	/// quickstart loads them: storage (in a folder of its own) first, then the settings.
	/// </summary>
	static void LoadPrefs()
	{
		Application.persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "inputtests-" + System.Guid.NewGuid().ToString("N"));
		System.IO.Directory.CreateDirectory(Application.persistentDataPath);
		LaundryBear.ServiceLocator.GetService<ServiceManager>().CreateStorage(delegate(bool ok) { });
		Relaunch();
	}

	/// <summary>The settings read as the next launch reads them (statics outlive a boot; a launch starts them unset).</summary>
	static void Relaunch()
	{
		MetaManager.userPreferences_preLoaded = null;
		MetaManager.cachedLang = LocalizedGroup.Language.none;
		MetaManager.I().LoadUserSettings();
		Assert.True(Host.RunUntil(MetaManager.UserPrefsAreLoaded, 300));
	}

	/// <summary>A press and release of a button action, one frame each, as the stand-in's player sees them.</summary>
	static void Press(Rewired.Player player, int actionId)
	{
		player.SetButton(actionId, true);
		Host.Frame();
		player.SetButton(actionId, false);
		Host.Frame();
	}

	static TextMeshProUGUI Text(GameObject parent, string name)
	{
		return World.Child<TextMeshProUGUI>(parent, name);
	}

	// ---------------------------------------------------------------- J10 input and remapping

	static void RegisterPauseMenu()
	{
		World.RegisterPanel<UI_PauseMenu>(delegate(GameObject root, UI_PauseMenu panel)
		{
			panel.isModal = true;
			panel.mainMenuGrp = World.Child<RectTransform>(root, "mainMenu").gameObject;
			panel.saveBtnGrp = World.Child<RectTransform>(root, "save").gameObject;
			panel.saveQuitBtnGrp = World.Child<RectTransform>(root, "saveQuit").gameObject;
		});
	}

	/// <summary>Walks into the level `tag` (registered by the caller) behind the fade, as a scene change does, until play resumes.</summary>
	static GameManager WalkInto(SceneTag tag)
	{
		GameManager gm = GameManager.I();
		gm.sceneTransition = new SceneTransition(tag, 0.4f, 0.4f, SceneTransition.TravelMode.walk);
		gm.BeginLoadScene();
		Assert.True(Host.RunUntil(() => gm.InNormalState() && gm.sceneTransition == null, 900));
		return gm;
	}

	/// <summary>Walks onto the farm (the audio sources, the player, the fader, the level with its EventSystem) until the player has control.</summary>
	static void OnTheFarm()
	{
		World.RegisterAudioSources();
		World.RegisterPlayer();
		World.RegisterFader();
		World.RegisterLevel("playerFarm", null, (SceneTag.seedShop, new Vector3(3, 0, 4)));
		WalkInto(SceneTag.playerFarm);
		Assert.True(Host.RunUntil(() => !Player.instance.HasInteraction() && !InputController.I().playerControlsEscaped, 300));
	}

	// J10: the movement stick on the Rewired player walks the player the way the camera looks and
	// lets go when released; the number keys pick the hotbar slot.
	[Fact]
	public void J10_StickMovesThePlayerAndNumberKeysPickTheHotbarSlot()
	{
		Rewired.Player player = NewGame();
		OnTheFarm();
		Vector3 start = Player.instance.transform.position;

		player.SetAxis(RAction.Vertical, 1f);
		Host.RunFrames(30);
		player.SetAxis(RAction.Vertical, 0f);
		Host.RunFrames(30);
		Vector3 walked = Player.instance.transform.position - start;
		Assert.True(walked.z > 1f, "walked " + walked);
		Assert.InRange(walked.x, -0.1f, 0.1f);
		Vector3 stopped = Player.instance.transform.position;
		Host.RunFrames(10);
		Assert.Equal(stopped, Player.instance.transform.position);
		player.SetAxis(RAction.Horizontal, 1f);
		Host.RunFrames(30);
		player.SetAxis(RAction.Horizontal, 0f);
		Assert.True(Player.instance.transform.position.x - stopped.x > 1f);

		Assert.Equal(0, InventoryManager.I().selectedItem);
		Input.SetKey(KeyCode.Alpha2, true);
		Host.Frame();
		Input.SetKey(KeyCode.Alpha2, false);
		Assert.Equal(1, InventoryManager.I().selectedItem);
		Assert.Equal("hoe", InventoryManager.I().SelectedHotbarItem().template.name);
	}

	[Fact]
	public void J10_PauseOnTheRewiredPlayerOpensAndClosesThePauseMenu()
	{
		Rewired.Player player = NewGame();
		RegisterPauseMenu();

		Press(player, RAction.Pause);
		Assert.NotNull(UI_PauseMenu.instance);
		Assert.Same(UI_PauseMenu.instance, UIManager.I().highestModal);

		Host.RunFrames(5);
		Press(player, RAction.Pause);
		Assert.True(Host.RunUntil(() => UI_PauseMenu.instance == null, 300));
	}

	/// <summary>The remapping panel as its prefab lays it out: a list whose rows hold a category header and an action binder.</summary>
	static void RegisterRemappingPanel()
	{
		World.RegisterPanel<UI_Remapping>(delegate(GameObject root, UI_Remapping panel)
		{
			panel.isModal = true;
			panel.waitForKeyTime = 5f;
			panel.remappinglbh = World.Child<ListBehaviourHandler>(root, "list");
			UI_List list = World.Child<UI_List>(panel.remappinglbh.gameObject, "items");
			panel.remappinglbh.uiList = list;
			GameObject row = World.Child<Button>(list.gameObject, "row").gameObject;
			GameObject binding = World.Child<ActionBinderObject>(row, "actionBinding").gameObject;
			ActionBinderObject binder = binding.GetComponent<ActionBinderObject>();
			binder.actionText = Text(binding, "action");
			binder.inputText1 = Text(binding, "input1");
			binder.inputText2 = Text(binding, "input2");
			Text(World.Child<RectTransform>(row, "actionCategory").gameObject, "categoryName");
			list.sourceItem = row;
			panel.controllerDropdown = World.Child<TMP_Dropdown>(root, "controllers");
			panel.controlSchemeText = Text(root, "scheme");
			panel.controllerIgnoreText = Text(root, "ignore");
			panel.schemeIncButton = World.Child<Button>(root, "schemeInc");
			panel.schemeDecButton = World.Child<Button>(root, "schemeDec");
		});
	}

	static ActionBinderObject Binder(UI_Remapping panel, int actionId)
	{
		foreach (GameObject item in panel.remappinglbh.uiList.items)
		{
			ActionBinderObject b = item.GetComponentInChildren<ActionBinderObject>(true);
			if (item.transform.Find("actionBinding").gameObject.activeSelf && b.currentAction != null && b.currentAction.id == actionId)
			{
				return b;
			}
		}
		return null;
	}

	static void Rebind(UI_Remapping panel, ActionBinderObject binder, KeyCode key)
	{
		ButtonBindingInfo info = new GameObject("slot0").AddComponent<ButtonBindingInfo>();
		info.buttonBinderScript = binder;
		info.buttonIndex = 0;
		panel.TryNewBinding(info);
		Host.Frame();
		ReInput.controllers.Keyboard.SetElementDown((int)key, key.ToString(), ControllerElementType.Button, Pole.Positive, key);
		Host.RunFrames(2);
	}

	[Fact]
	public void J10_RemapAKeyAppliesAndIsKeptByTheUserDataStore()
	{
		Rewired.Player player = NewGame();
		RegisterRemappingPanel();
		UI_Remapping panel = UIManager.I().GetPanel<UI_Remapping>();
		panel.Init(false);
		ActionBinderObject binder = Binder(panel, RAction.Context1);
		Assert.NotNull(binder);
		Assert.Null(binder.actionElementMap1);
		// The HUD's button hints (icon switchers in its prefab) show the unbound action's error glyph.
		RemappingAssetSwitcher hint = new GameObject("hint", typeof(Image)).AddComponent<RemappingAssetSwitcher>();
		hint.actionName = "Context1";
		ControlSchemeAssetSwitcher primary = new GameObject("primary", typeof(Image)).AddComponent<ControlSchemeAssetSwitcher>();
		Host.Frame();
		Assert.Same(InputSpritesLibrary.GetErrorSprite(), hint.GetComponent<Image>().sprite);

		Rebind(panel, binder, KeyCode.P);
		Assert.Equal(KeyCode.P, binder.actionElementMap1.keyCode);
		Assert.Equal("P", binder.inputText1.text);
		ControllerMap gameplay = player.controllers.maps.GetFirstMapInCategory(player.controllers.Keyboard, "Gameplay");
		Assert.Single(gameplay.GetElementMapsWithAction(RAction.Context1));

		// Apply switches the hints to the keyboard's P glyph and stores the binding.
		panel.Apply();
		Assert.Equal("P", hint.GetComponent<Image>().sprite.name);
		Assert.Equal("P", primary.GetComponent<Image>().sprite.name);
		Assert.Contains("\"keyCode\":112", PlayerPrefs.GetString("RewiredUserData"));
		Assert.True(Host.RunUntil(() => UIManager.I().highestModal != panel, 300));

		// A second visit rebinds to 1 and cancels: the stored P comes back.
		panel = UIManager.I().GetPanel<UI_Remapping>();
		panel.Init(false);
		Host.RunFrames(2);
		binder = Binder(panel, RAction.Context1);
		Rebind(panel, binder, KeyCode.Alpha1);
		Assert.Equal(KeyCode.Alpha1, gameplay.GetElementMapsWithAction(RAction.Context1)[0].keyCode);
		Host.RunFrames(10);
		Press(player, RAction.Cancel);
		ActionElementMap[] kept = gameplay.GetElementMapsWithAction(RAction.Context1);
		Assert.Single(kept);
		Assert.Equal(KeyCode.P, kept[0].keyCode);
	}

	[Fact]
	public void J10_ControlSchemeSwitchesToAConnectedControllerOnlyAndIsKeptInPrefs()
	{
		Rewired.Player player = NewGame();
		RegisterRemappingPanel();
		World.RegisterErrorTip();
		int switches = 0;
		MetaManager.I().controlSwitchDelegate += () => switches++;
		UI_Remapping panel = UIManager.I().GetPanel<UI_Remapping>();
		panel.Init(false);
		Assert.Equal(DeveloperSettings.ControlScheme.keyboardAndMouse, panel.desiredCS);

		// No joystick: the controller scheme is skipped over, with a tip.
		panel.ControlSchemeInc(1);
		Assert.Equal(DeveloperSettings.ControlScheme.keyboardAndMouse, panel.desiredCS);
		Assert.Equal("No controllers connected!", UI_ErrorTip.instance.textContainer.text);
		Host.RunFrames(10);
		Press(player, RAction.Cancel);
		Assert.True(Host.RunUntil(() => panel == null, 300));

		// A pad is plugged in: the game adopts it as the user's controller.
		Joystick pad = ReInput.controllers.ConnectJoystick("Pad");
		Host.RunFrames(2);
		Assert.Equal(pad.id, MetaManager.I().ControllerId());
		panel = UIManager.I().GetPanel<UI_Remapping>();
		panel.Init(false);
		panel.ControlSchemeInc(1);
		Assert.Equal(DeveloperSettings.ControlScheme.controller, panel.desiredCS);
		panel.Apply();
		Assert.Equal(DeveloperSettings.ControlScheme.controller, MetaManager.I().ControlScheme());
		Assert.True(switches > 0);

		// The next launch reads the scheme and the pad back from the prefs file.
		Relaunch();
		Assert.Equal(DeveloperSettings.ControlScheme.controller, MetaManager.I().ControlScheme());
		Assert.Equal(pad.id, MetaManager.I().ControllerId());
	}

	// ---------------------------------------------------------------- J11 localization

	[Fact]
	public void J11_TextFollowsTheLanguageChosenInSettingsAndFallsBackAsTheCodeDoes()
	{
		Rewired.Player player = NewGame();
		RegisterPauseMenu();
		World.RegisterSettingsPanel();
		try
		{
			// A fresh install is on "System Default": the system's language, English here.
			Assert.Equal("error", TextObject.error.ToString());

			// Pause > Settings, step the language to French and apply.
			Press(player, RAction.Pause);
			UI_PauseMenu.instance.OpenSettings();
			UI_Settings settings = UI_Settings.instance;
			Assert.Equal("System Default", settings.langText.text);
			settings.LangInc(1);
			settings.LangInc(1);
			settings.LangInc(1);
			Assert.Equal("Français", settings.langText.text);
			settings.Apply();
			Assert.Equal("erreur", TextObject.error.ToString());
			// No human translation: the machine text, marked.
			Assert.Equal("*inacceptable !", TextObject.unacceptable.ToString());
			// A key missing from the group, or a missing group, gives the source text.
			Assert.Equal("hello", TextObject.Create("UI_General/notThere", "hello").ToString());
			Assert.Equal("hi", TextObject.Create("NoSuchGroup/x", "hi").ToString());

			// The choice is in the prefs file the next launch reads.
			Relaunch();
			Assert.Equal("erreur", TextObject.error.ToString());
		}
		finally
		{
			MetaManager.cachedLang = LocalizedGroup.Language.none; // the other tests read English
		}
	}

	// ---------------------------------------------------------------- J12 debug GUI and cheats

	static DebugGUI DebugGui()
	{
		GameObject go = new GameObject("DebugGUI");
		go.AddComponent<FPS>();
		return go.AddComponent<DebugGUI>();
	}

	static void Cheat(Rewired.Player player, string sequence)
	{
		Press(player, RAction.leftBumper);
		foreach (char c in sequence)
		{
			Press(player, c == 'u' ? RAction.gamepad_dpad_up : c == 'd' ? RAction.gamepad_dpad_down : c == 'l' ? RAction.gamepad_dpad_left : RAction.gamepad_dpad_right);
		}
		Press(player, RAction.rightBumper);
	}

	static void RegisterDebugBox()
	{
		World.RegisterPanel<UI_GenericModal>();
		World.RegisterPanel<UI_DebugBox>(delegate(GameObject root, UI_DebugBox panel)
		{
			panel.isModal = true;
			panel.btnColors = new Color[] { Color.white };
			panel.lbh = World.Child<ListBehaviourHandler>(root, "list");
			UI_List list = World.Child<UI_List>(panel.lbh.gameObject, "items");
			panel.lbh.uiList = list;
			GameObject row = new GameObject("row", typeof(RectTransform));
			row.transform.SetParent(list.transform, false);
			GameObject btn = World.Child<Button>(row, "btn").gameObject;
			btn.AddComponent<Image>();
			Text(btn, "text");
			list.sourceItem = row;
		});
	}

	static void Submit(UI_DebugBox box, string command)
	{
		foreach (GameObject item in box.lbh.uiList.items)
		{
			if (item.activeSelf && item.transform.Find("btn/text").GetComponent<TMP_Text>().text == command)
			{
				box.lbh.Submit(item);
				Host.RunFrames(15);
				return;
			}
		}
		Assert.Fail("no debug command " + command);
	}

	[Fact]
	public void J12_CheatSequenceOpensTheDebugBoxWhoseCommandsEditMoneyAndTime()
	{
		Rewired.Player player = NewGame();
		OnTheFarm();
		RegisterDebugBox();
		DebugGui();
		int money = InventoryManager.I().money;

		Cheat(player, "dlrlruuuudduuuurlrldd");
		Assert.NotNull(UI_DebugBox.instance);

		Submit(UI_DebugBox.instance, "1000 gummies");
		Assert.Equal(money + 1000, InventoryManager.I().money);
		int time = GameManager.I().timeOfDayInTicks;
		Submit(UI_DebugBox.instance, "hour++");
		Assert.InRange(GameManager.I().timeOfDayInTicks - time, 60, 61); // the farm's clock runs on

		// "add item": the keyboard's search lists the matching items; picking one gives it.
		World.RegisterKeyboard();
		World.RegisterItemAlert();
		CollectableItem teacup = FullItemLibrary.Get().GetItem("Teacup");
		int cups = InventoryManager.PlayerInv().NumberOfThisItem(teacup);
		Submit(UI_DebugBox.instance, "add item");
		UI_NewOnScreenKeyboard.instance.inputField.text = "TEAcup";
		UI_NewOnScreenKeyboard.instance.Done();
		Submit(UI_DebugBox.instance, "Teacup"); // the row names the item
		Assert.Equal(cups + 1, InventoryManager.PlayerInv().NumberOfThisItem(teacup));
	}

	[Fact]
	public void J12_UnknownOrShortCheatsDoNothingAndTheShopResetAsksFirst()
	{
		Rewired.Player player = NewGame();
		RegisterDebugBox();
		World.RegisterConfirmationDialog();
		DebugGui();

		// The short form of the debug-box cheat only works once the box's own toggle allows it.
		Cheat(player, "lrlu");
		Cheat(player, "udud");
		Assert.True(UI_DebugBox.instance == null);
		Assert.True(UI_ConfirmationDialog.instance == null);

		PlayerShopManager shop = PlayerShopManager.I();
		shop.shopIsOpen = true;
		Cheat(player, "uurruudlrlduuddd");
		Assert.NotNull(UI_ConfirmationDialog.instance);
		Assert.True(shop.shopIsOpen);
		UI_ConfirmationDialog.instance.Yes();
		Assert.False(shop.shopIsOpen);
	}

	/// <summary>A click on the IMGUI button labelled label, in the next frame's OnGUI pass.</summary>
	static void Click(string label)
	{
		Host.PressGUIButton(label);
		Host.Frame();
	}

	[Fact]
	public void J12_WithTheDeveloperTokenTheDebugMenuButtonOpensPagesThatChangeTheGame()
	{
		World.InDocuments(delegate(string documents)
		{
			System.IO.File.WriteAllText(documents + "\\stelboo.txt", "developer");
			Rewired.Player player = NewGame();
			OnTheFarm();
			DebugGui();
			Press(player, RAction.DebugMenu);

			// The GameManager page (its mode button) and its hour++ button: the clock an hour on.
			int time = GameManager.I().timeOfDayInTicks;
			Click("GameManager");
			Click("hour++");
			Assert.InRange(GameManager.I().timeOfDayInTicks - time, 60, 61);
		});
	}

	// ---------------------------------------------------------------- J13 audio

	static AudioSource Playing(string clip)
	{
		foreach (AudioSource s in Object.FindObjectsOfType<AudioSource>())
		{
			if (s.isPlaying && s.clip != null && s.clip.name == clip)
			{
				return s;
			}
		}
		return null;
	}

	[Fact]
	public void J13_SequenceAndSceneMusicAndAmbiencePlayFromTheAudioLibrary()
	{
		NewGame();
		GameManager.I().SetTodayTag(GameManager.DayTag.sunny);

		ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().levelUp);
		Assert.True(Host.RunUntil(() => Playing("levelUp") != null, 60));
		Assert.Equal(0.8f, Playing("levelUp").volume, 3);

		// Walking onto the farm: behind the fade, the farm's entry in the library gives its music
		// and its daytime ambience.
		OnTheFarm();
		Host.RunFrames(90);
		Assert.Equal(MusicTag.twinkleTown, MusicManager.I().currentMusic);
		AudioSource music = Playing("twinkleTown");
		Assert.NotNull(music);
		Assert.Equal(1f, music.volume, 2);
		AudioSource ambience = ManagerSingleton<AmbienceManager>.I().currentAmbienceTrack;
		Assert.Equal("birds", ambience.clip.name);
		Assert.Equal(0.6f, ambience.volume, 2);

		// On into the seed shop (the library's default entry): the farm's track fades out and
		// stops, the default music fades in.
		World.RegisterLevel("seedShop", null, (SceneTag.playerFarm, new Vector3(0, 0, 2)));
		WalkInto(SceneTag.seedShop);
		Host.RunFrames(120);
		Assert.Equal(MusicTag.cuteBadgetown, MusicManager.I().currentMusic);
		Assert.False(MusicManager.I().GetTrack(MusicTag.twinkleTown).currentlyPlaying);
		Assert.Null(Playing("twinkleTown"));
		Assert.True(MusicManager.I().GetTrack(MusicTag.cuteBadgetown).currentlyPlaying);
		Assert.Equal(1f, Playing("cuteBadgetown").volume, 2);
	}

	[Fact]
	public void J13_UnknownSceneFallsBackToDefaultAndVolumeSettingsReachTheMixer()
	{
		Rewired.Player player = NewGame();
		AudioLibrary.AmbientAudioProperties other = AudioLibrary.Get().GetAmbienceFor(SceneTag.seedShop);
		Assert.Equal("default", other.sceneName);
		Assert.Equal(AudioLibrary.AmbienceTag.rain, other.GetAmbienceNow_Tag(GameManager.DayTag.rainy, false));

		// Pause > Settings: music down 25 steps to 50%, sound effects up past the top (kept at 100%).
		RegisterPauseMenu();
		World.RegisterSettingsPanel();
		Press(player, RAction.Pause);
		UI_PauseMenu.instance.OpenSettings();
		UI_Settings settings = UI_Settings.instance;
		for (int i = 0; i < 25; i++)
		{
			settings.MusicInc(-1);
		}
		settings.SFXInc(1);
		Assert.Equal("50%", settings.musicVolText.text);
		Assert.Equal("100%", settings.sfxVolText.text);
		UnityEngine.Audio.AudioMixer mixer = ServiceSingleton<AudioManager>.I().audioMixer;
		Assert.True(mixer.GetFloat("userMusicVolume", out float music));
		Assert.Equal(-6.02f, music, 1);
		mixer.GetFloat("userSFXVolume", out float sfx);
		Assert.Equal(0f, sfx, 3);
		settings.Apply();

		// The next launch reads the volumes back from the prefs file.
		Relaunch();
		Assert.Equal(0.5f, MetaManager.I().UserPrefs().musicVolume, 3);
		Assert.Equal(1f, MetaManager.I().UserPrefs().sfxVolume, 3);
	}
}
