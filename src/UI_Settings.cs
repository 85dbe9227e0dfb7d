/*
 * Runs the settings panel, where edits are held in pending fields and only written to user
 * preferences when Apply runs. Volume is the exception: it goes to MetaManager at once and is
 * reverted from the values captured in Init if the player cancels. Init reads the current
 * preferences into the pending fields, and each button handler changes one field and calls Refresh
 * to redraw every label. Refresh also sets somethingChanged, which Apply clears. Update handles
 * cancel, which asks for confirmation when there are edits, and the hold-to-repeat volume buttons.
 * LocalizeStrings must run before Init, because Init and Refresh read the static text objects.
 */
using System;
using LaundryBear;
using Rewired;
using TMPro;
using UnityEngine;

public class UI_Settings : UI_Panel, IRecordInstance
{
	/// <summary>
	/// Raised by Apply on PC builds after the quality level has been set, so listeners can refresh
	/// rendering state.
	/// </summary>
	public static event Action QualityLevelChanged;

	public void Credits()
	{
		// Opens the credits panel on top of settings.
		ManagerSingleton<UIManager>.I().GetPanel<UI_Credits>(null, 0, -1);
	}

	public void OpenSaveDirectory_btn()
	{
		// The save folder can only be opened on PC builds; elsewhere the button does nothing.
		if (!BuildProperties.pc)
		{
			return;
		}
		OpenSaveDirectory();
	}

	public static void OpenSaveDirectory()
	{
		string directory = ServiceLocator.GetService<ServiceManager>().GetSaveDirectory();
		Application.OpenURL("file://" + directory);
	}

	public static void LocalizeStrings()
	{
		// Builds each shared text object from a localization key and an English fallback. Refresh
		// calls ToString on onText and offText, so this must run before any panel is initialised.
		// The controller alerts keep a {0} placeholder for the device name.
		UI_Settings.gamepadAlert = TextObject.Create("UI_Misc/gamepadAlert", "You seem to be using a gamepad, do you want to enable gamepad mode?", "");
		UI_Settings.kbmAlert = TextObject.Create("UI_Misc/kbmAlert", "You seem to be using keyboard & mouse, do you want to enable keyboard & mouse mode?", "");
		UI_Settings.experimentalAlert = TextObject.Create("UI_Misc/experimentalAlert", "This save file has been played in an experimental version. Continue anyway?", "");
		UI_Settings.quitAlert = TextObject.Create("UI_Misc/quitAlert", "Are you sure you want to quit ? Progress since your last save will be lost!", "");
		UI_Settings.savingAlert = TextObject.Create("UI_Misc/savingAlert", "Saving...", "");
		UI_Settings.cantSave = TextObject.Create("UI_Misc/cantSave", "You can't save right now", "");
		UI_Settings.controllerConnectedAlert = TextObject.Create("UI_Misc/controllerAlert", "Controller \"{0}\" has connected!", "");
		UI_Settings.controllerDisconnectedAlert = TextObject.Create("UI_Misc/controllerDisconnectedAlert", "Controller \"{0}\" has disconnected!", "");
		UI_Settings.controllerConnected_generic = TextObject.Create("UI_Misc/controllerAlert_gen", "A controller has connected!", "");
		UI_Settings.controllerDisconnected_generic = TextObject.Create("UI_Misc/controllerDisCon_gen", "A controller has disconnected!", "");
		UI_Settings.onText = TextObject.Create("UI_Misc/settingTurnedOn", "on", "");
		UI_Settings.offText = TextObject.Create("UI_Misc/settingTurnedOff", "off", "");
		UI_Settings.generalHeader = TextObject.Create("UI_Settings/generalHeader", "General", "");
		UI_Settings.graphicsHeader = TextObject.Create("UI_Settings/graphicsHeader", "Graphics", "");
		UI_Settings.audioHeader = TextObject.Create("UI_Settings/audioHeader", "Audio", "");
		UI_Settings.accessbilityHeader = TextObject.Create("UI_Settings/accessbilityHeader", "Accessibility", "");
		UI_Settings.extrasHeader = TextObject.Create("UI_Settings/extrasHeader", "Extras/Help", "");
		UI_Settings.imStuckTooltip = TextObject.Create("UI_Settings/imStuckTooltip", "Use this if you're stuck in a wall or something to become unstuck", "");
		UI_Settings.fastRenderTooltipTxt = TextObject.Create("UI_Settings/fastModeTooltip", "Disables advanced rendering", "");
	}

	public UI_Settings.SettingsSection[] SectionsForThisPlatform()
	{
		// The order returned here must match the tab names filled in Init, because TabChanged uses
		// the tab index to pick a section from this array.
		if (BuildProperties.pc)
		{
			return new UI_Settings.SettingsSection[]
			{
				UI_Settings.SettingsSection.general,
				UI_Settings.SettingsSection.graphics,
				UI_Settings.SettingsSection.audio,
				UI_Settings.SettingsSection.accessibility,
				UI_Settings.SettingsSection.extras
			};
		}
		// Non-PC builds have no graphics section, so every section after general moves down by one
		// index.
		return new UI_Settings.SettingsSection[]
		{
			UI_Settings.SettingsSection.general,
			UI_Settings.SettingsSection.audio,
			UI_Settings.SettingsSection.accessibility,
			UI_Settings.SettingsSection.extras
		};
	}

	public void Init()
	{
		LocalizedLibrary.SetFallbackFonts(base.transform, true);
		// The mouse tab bar and the gamepad tab bar share one handler, so both show the same
		// section groups.
		this.tabs.tabChanged += this.TabChanged;
		this.tabs_gp.tabChanged += this.TabChanged;
		ServiceManager serviceManager;
		if (ServiceLocator.TryGetService<ServiceManager>(out serviceManager) && serviceManager.IsSteamDeck())
		{
			// On Steam Deck the resolution row stays visible but cannot be changed.
			this.resolutionCanvasGrp.interactable = false;
		}
		string[] tabNames = new string[]
		{
			(string)UI_Settings.generalHeader,
			(string)UI_Settings.graphicsHeader,
			(string)UI_Settings.audioHeader,
			(string)UI_Settings.accessbilityHeader,
			(string)UI_Settings.extrasHeader
		};
		// Console builds drop the Graphics tab. This list has to stay in step with
		// SectionsForThisPlatform.
		if (BuildProperties.console)
		{
			tabNames = new string[]
			{
				(string)UI_Settings.generalHeader,
				(string)UI_Settings.audioHeader,
				(string)UI_Settings.accessbilityHeader,
				(string)UI_Settings.extrasHeader
			};
		}
		this.tabs.Fill(tabNames);
		this.tabs_gp.Fill(tabNames);
		if (BuildProperties.pc)
		{
			// Window, resolution and quality settings are only loaded on PC, and Apply only writes
			// them back on PC.
			this.desiredGraphicsQuality = QualitySettings.GetQualityLevel();
			this.desiredWindowed = MetaManager.I().UserPrefs().windowed;
			if (MetaManager.I().UserPrefs().resolution == -1)
			{
				// A stored resolution of -1 is replaced with 0 in the preferences themselves, so
				// the cast below always gets the first enum value.
				MetaManager.I().UserPrefs().resolution = 0;
			}
			this.desiredResolution = (MetaManager.UserPreferences.Resolution)MetaManager.I().UserPrefs().resolution;
		}
		if (!ServiceSingleton<GameManager>.I().gameRunning)
		{
			// Settings that are stored in a game save are hidden when no game is running, for
			// example on the main menu.
			for (int i = 0; i < this.runningGameSpecificSettings.Length; i++)
			{
				this.runningGameSpecificSettings[i].SetActive(false);
			}
		}
		this.desiredFarmToggled = MetaManager.I().UserPrefs().farmToggle;
		this.desiredEnlargedUI = MetaManager.I().UserPrefs().EnlargedUIToggled();
		this.desiredSeasonalToggle = MetaManager.I().UserPrefs().seasonalContent;
		this.desiredZoomMode = DeveloperSettings.toggleCameraOffset;
		this.desiredLightningToggled = MetaManager.I().UserPrefs().LightningToggled();
		this.desiredFastMode = MetaManager.I().UserPrefs().getFasterRendering;
		this.desiredVignette = MetaManager.I().UserPrefs().vignetteEnabled;
		// Each volume is kept twice: the original is the value RevertVolume restores on cancel,
		// and the desired value tracks live edits.
		this.originalMusicVol = MetaManager.I().UserPrefs().musicVolume;
		this.desiredMusicVol = this.originalMusicVol;
		this.originalSfxVol = MetaManager.I().UserPrefs().sfxVolume;
		this.desiredSfxVol = this.originalSfxVol;
		this.originalOMVol = MetaManager.I().UserPrefs().OMVol;
		this.desiredOMVol = this.originalOMVol;
		this.desiredCS = MetaManager.I().ControlScheme();
		this.desiredLanguage = (LocalizedGroup.Language)MetaManager.I().UserPrefs().language;
		// Refresh(false) draws the labels without marking the panel as changed, so closing right
		// away needs no confirmation.
		this.Refresh(false);
	}

	public void ControlSchemeInc(int amt)
	{
		// Reads player 0's devices. With no pad and either the mouse or the keyboard missing,
		// every scheme would be rejected below, so the method returns with no change.
		bool noPads = ReInput.players.GetPlayer(0).controllers.joystickCount == 0;
		bool noMouse = !ReInput.players.GetPlayer(0).controllers.hasMouse;
		bool noKeyboard = !ReInput.players.GetPlayer(0).controllers.hasKeyboard;
		if (noPads && (noMouse || noKeyboard))
		{
			return;
		}
		int index = (int)this.desiredCS;
		// Wraps across every ControlScheme value. For example, stepping +1 from the last value
		// lands on value 0.
		index = UI_Settings.CycleEnum(index + amt, typeof(DeveloperSettings.ControlScheme));
		this.desiredCS = (DeveloperSettings.ControlScheme)index;
		if (this.desiredCS == DeveloperSettings.ControlScheme.justKeyboard)
		{
			// justKeyboard is never offered: the method recurses in the same direction to step
			// past it.
			this.ControlSchemeInc(amt);
			return;
		}
		if (this.desiredCS == DeveloperSettings.ControlScheme.controller && noPads)
		{
			// Recursing with the opposite step moves back to the previous scheme and refreshes
			// from there. The error tip is shown after that.
			this.ControlSchemeInc(-amt);
			ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null, 0, -1).Init("No controllers connected!", -1, false, true, true);
			return;
		}
		if (this.desiredCS == DeveloperSettings.ControlScheme.keyboardAndMouse && noMouse)
		{
			this.ControlSchemeInc(-amt);
			ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null, 0, -1).Init("No mouse connected!", -1, false, true, true);
			return;
		}
		if (this.desiredCS == DeveloperSettings.ControlScheme.keyboardAndMouse && noKeyboard)
		{
			this.ControlSchemeInc(-amt);
			ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null, 0, -1).Init("No keyboard connected!", -1, false, true, true);
			return;
		}
		this.Refresh(true);
	}

	private static bool enableCNTranslations
	{
		get
		{
			// Always true, so LangInc offers all six languages.
			return true;
		}
	}

	public void LangInc(int amt)
	{
		LocalizedGroup.Language[] a = new LocalizedGroup.Language[]
		{
			LocalizedGroup.Language.systemDefault,
			LocalizedGroup.Language.en,
			LocalizedGroup.Language.es,
			LocalizedGroup.Language.fr,
			LocalizedGroup.Language.de
		};
		if (UI_Settings.enableCNTranslations)
		{
			a = new LocalizedGroup.Language[]
			{
				LocalizedGroup.Language.systemDefault,
				LocalizedGroup.Language.en,
				LocalizedGroup.Language.es,
				LocalizedGroup.Language.fr,
				LocalizedGroup.Language.de,
				LocalizedGroup.Language.cn
			};
		}
		// If the current language is not in the list, IndexOf gives -1. A step of +1 then lands on
		// index 0 (systemDefault), and a step of -1 wraps to the last entry.
		int index = HelperMonkey.ArrayToList<LocalizedGroup.Language>(a).IndexOf(this.desiredLanguage);
		index = UI_Settings.CycleNumber(index + amt, a.Length);
		this.desiredLanguage = a[index];
		this.Refresh(true);
	}

	private void TabChanged(int index, Transform root)
	{
		// Each child of panel/groups is a section panel named after a SettingsSection value. All
		// of them are hidden before the chosen one is shown.
		Transform groups = base.transform.Find("panel/groups");
		for (int i = 0; i < groups.childCount; i++)
		{
			groups.GetChild(i).gameObject.SetActive(false);
		}
		UI_Settings.SettingsSection settingsSection = this.SectionsForThisPlatform()[index];
		// Finds the section by its enum name. For example, tab 1 on PC is graphics, so the child
		// named "graphics" is shown.
		groups.Find(settingsSection.ToString()).gameObject.SetActive(true);
		// Resizes twice, with false and then true, after the section becomes active, so its layout
		// is rebuilt with the section visible.
		groups.Find(settingsSection.ToString()).gameObject.GetComponent<MyContentSizeFitter>().Resize(false);
		groups.Find(settingsSection.ToString()).gameObject.GetComponent<MyContentSizeFitter>().Resize(true);
	}

	public void StuckButton()
	{
		// WorldEventChain decides whether unsticking is allowed right now; if not, the player sees
		// an error tip and nothing moves.
		if (!WorldEventChain.ImStuckAllowed())
		{
			ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null, 0, -1).Init(TextLibrary.youCantDoThatRightNow.ToString(), -1, false, true, true);
			return;
		}
		if (!Player.HasInstance)
		{
			return;
		}
		// Precision mode is left before teleporting.
		ManagerSingleton<InputController>.I().ExitPrecisionMode();
		if (SceneData.instance != null)
		{
			// Uses the scene connection tagged notApplicable as the fallback spot. If there is no
			// scene data, no connection or no player spot, the button does nothing.
			SceneEntrance sceneConnection = SceneData.instance.GetSceneConnection(SceneTag.notApplicable);
			if (sceneConnection != null)
			{
				Transform playerSpot = sceneConnection.Player();
				if (playerSpot != null)
				{
					GameObject targetObject = new GameObject();
					Transform teleportTarget = targetObject.transform;
					// The target is one unit in front of the spot along its forward axis and faces
					// the same way.
					teleportTarget.position = playerSpot.position + playerSpot.forward;
					teleportTarget.rotation = playerSpot.rotation;
					Player.instance.Teleport(teleportTarget);
					// On success both the settings panel and any open pause menu close, so the
					// player is back in control.
					this.BeginClose();
					if (UI_PauseMenu.instance != null)
					{
						UI_PauseMenu.instance.BeginClose();
					}
				}
			}
		}
	}

	private void ClearSaveData()
	{
		// Clears MetaManager's save data and then deletes every Unity PlayerPrefs key.
		MetaManager.ClearSaveData();
		PlayerPrefs.DeleteAll();
	}

	public void DisplayVol(float volume, TMP_Text text)
	{
		// Turns a 0 to 1 volume into a rounded percentage. For example, 0.46 gives 0.46, then 46,
		// shown as "46%".
		float percent = (0f - volume) / -1f;
		percent *= 100f;
		text.text = Mathf.Round(percent).ToString() + "%";
	}

	public void Refresh(bool change = true)
	{
		if (change)
		{
			// Only user edits pass true; this flag is what makes TryBeginClose ask before closing.
			this.somethingChanged = true;
		}
		this.windowedText.text = (this.desiredWindowed ? UI_Settings.onText.ToString() : UI_Settings.offText.ToString());
		this.farmModeText.text = (this.desiredFarmToggled ? UI_Settings.onText.ToString() : UI_Settings.offText.ToString());
		this.largeUIText.text = (this.desiredEnlargedUI ? UI_Settings.onText.ToString() : UI_Settings.offText.ToString());
		this.lightningToggleText.text = (this.desiredLightningToggled ? UI_Settings.onText.ToString() : UI_Settings.offText.ToString());
		this.zoomToggleText.text = (this.desiredZoomMode ? UI_Settings.onText.ToString() : UI_Settings.offText.ToString());
		this.seasonalToggleText.text = (this.desiredSeasonalToggle ? UI_Settings.onText.ToString() : UI_Settings.offText.ToString());
		this.fastToggleText.text = (string)(this.desiredFastMode ? UI_Settings.onText : UI_Settings.offText);
		this.vignetteToggleText.text = (string)(this.desiredVignette ? UI_Settings.onText : UI_Settings.offText);
		// desiredGraphicsQuality indexes Unity's quality level names. The name is mapped to
		// MetaManager's Quality enum before it is localized.
		string src = QualitySettings.names[this.desiredGraphicsQuality];
		this.graphicsQualityText.text = this.LocalizedQSName(MetaManager.QualityNameToQuality(src));
		this.DisplayVol(this.desiredMusicVol, this.musicVolText);
		this.DisplayVol(this.desiredSfxVol, this.sfxVolText);
		this.DisplayVol(this.desiredOMVol, this.OMVolText);
		// ResolutionString is redrawn on every build; it only needs the enum names to split on
		// 'x'.
		this.resolutionText.text = this.ResolutionString();
		this.controlSchemeText.text = UI_Remapping.ControlSchemeString(this.desiredCS);
		this.langText.text = this.LangString(this.desiredLanguage);
		// Tooltips are reassigned on every refresh so they follow the current language's text
		// objects.
		this.imStuckTooltipObject.tooltipMessage = (string)UI_Settings.imStuckTooltip;
		this.fastRenderTooltip.tooltipMessage = (string)UI_Settings.fastRenderTooltipTxt;
	}

	private string LangString(LocalizedGroup.Language desiredLanguage)
	{
		switch (desiredLanguage)
		{
		case LocalizedGroup.Language.systemDefault:
			// Only "System Default" is translated. The other languages always show their own
			// native names, so a player can find their language whatever is currently active.
			return (string)TextObject.Create("UI_Settings/systemDefaultLanguage", "System Default", "");
		case LocalizedGroup.Language.en:
			return "English";
		case LocalizedGroup.Language.es:
			return "Español";
		case LocalizedGroup.Language.fr:
			return "Français";
		case LocalizedGroup.Language.de:
			return "Deutsch";
		case LocalizedGroup.Language.cn:
			return "简体中文";
		default:
			return "";
		}
	}

	private string LocalizedQSName(MetaManager.Quality src)
	{
		switch (src)
		{
		case MetaManager.Quality.pc_fastest:
			// The key is built from the enum name, so pc_fast uses
			// "UI_Misc/graphicsQuality_pc_fast" with the fallback "fast".
			return TextObject.Create("UI_Misc/graphicsQuality_" + src, "fastest", "").ToString();
		case MetaManager.Quality.pc_fast:
			return TextObject.Create("UI_Misc/graphicsQuality_" + src, "fast", "").ToString();
		case MetaManager.Quality.pc_simple:
			return TextObject.Create("UI_Misc/graphicsQuality_" + src, "simple", "").ToString();
		case MetaManager.Quality.pc_good:
			return TextObject.Create("UI_Misc/graphicsQuality_" + src, "good", "").ToString();
		case MetaManager.Quality.pc_beautiful:
			return TextObject.Create("UI_Misc/graphicsQuality_" + src, "beautiful", "").ToString();
		case MetaManager.Quality.pc_fantastic:
			return TextObject.Create("UI_Misc/graphicsQuality_" + src, "fantastic", "").ToString();
		default:
			// Quality levels without a case show the raw enum name, untranslated.
			return src.ToString();
		}
	}

	public void WindowedToggle()
	{
		this.desiredWindowed = !this.desiredWindowed;
		this.Refresh(true);
	}

	public void FarmModeToggle()
	{
		this.desiredFarmToggled = !this.desiredFarmToggled;
		this.Refresh(true);
	}

	public void EnlargedUIToggle()
	{
		this.desiredEnlargedUI = !this.desiredEnlargedUI;
		this.Refresh(true);
	}

	public void ZoomToggle()
	{
		// On console, turning zoom off needs a confirmation first. Turning it on, or any change on
		// other platforms, goes straight through.
		if (BuildProperties.console && this.desiredZoomMode)
		{
			ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1, -1).Init((string)TextObject.Create("UI_Settings/cameraZoomConfirmation", "Turning this off will slightly lower performance on some platforms. Is that alright?", ""), 0f, false);
			// ConfirmZoomToggle runs only if the player accepts the dialog; declining leaves the
			// pending value as it was.
			UI_ConfirmationDialog.instance.action += this.ConfirmZoomToggle;
			return;
		}
		this.ConfirmZoomToggle();
	}

	public void SeasonalToggle()
	{
		// Seasonal content can only be changed from the main menu. During a game, an info dialog
		// explains this and is pushed to sort order 799 so it draws above the settings panel.
		if (ServiceSingleton<GameManager>.I().gameRunning)
		{
			ManagerSingleton<UIManager>.I().GetPanel<UI_InfoDialog>(null, 1, -1).ShowText((string)TextObject.Create("UI_Settings/seasonalToggleWarning", "You can only change this setting from the main menu.", ""), true, 700f);
			UI_InfoDialog.instance.OverrideSortOrder(799);
			return;
		}
		// Only switching seasonal content off asks for confirmation. Switching it back on is
		// immediate.
		if (this.desiredSeasonalToggle)
		{
			ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1, -1).Init((string)TextObject.Create("UI_Settings/seasonalToggleConfirmation", "This will toggle off all realtime-based events (like Halloween) and any associated colors/lighting & activities. Do you want to proceed?", ""), 0f, false);
			UI_ConfirmationDialog.instance.action += delegate()
			{
				this.desiredSeasonalToggle = !this.desiredSeasonalToggle;
				this.Refresh(true);
			};
			return;
		}
		this.desiredSeasonalToggle = !this.desiredSeasonalToggle;
		this.Refresh(true);
	}

	public void ConfirmZoomToggle()
	{
		this.desiredZoomMode = !this.desiredZoomMode;
		this.Refresh(true);
	}

	public void LightningToggle()
	{
		this.desiredLightningToggled = !this.desiredLightningToggled;
		this.Refresh(true);
	}

	public void FastModeToggle()
	{
		this.desiredFastMode = !this.desiredFastMode;
		this.Refresh(true);
	}

	public void VignetteToggle()
	{
		this.desiredVignette = !this.desiredVignette;
		this.Refresh(true);
	}

	public void ResolutionInc(int amt)
	{
		int index = (int)this.desiredResolution;
		// Wraps over the count of Resolution names, then casts the index back. This assumes the
		// enum values run 0, 1, 2 and so on with no gaps.
		index = UI_Settings.CycleEnum(index + amt, typeof(MetaManager.UserPreferences.Resolution));
		this.desiredResolution = (MetaManager.UserPreferences.Resolution)index;
		this.Refresh(true);
	}

	public void QualitySettingsInc(int amt)
	{
		int quality = this.desiredGraphicsQuality;
		// Wraps over Unity's quality levels. For example, with six levels, stepping -1 from 0
		// gives 5.
		quality = UI_Settings.CycleNumber(quality + amt, QualitySettings.names.Length);
		this.desiredGraphicsQuality = quality;
		this.Refresh(true);
	}

	/// <summary>
	/// Builds the label from the enum name: underscores are removed and the rest is split on 'x'. A
	/// name of the form _1920x1080 becomes "1920 x 1080 (aspect)". Every Resolution name must
	/// contain exactly one 'x' with digits on both sides, or parts[1] is missing.
	/// </summary>
	public string ResolutionString()
	{
		string[] parts = this.desiredResolution.ToString().Replace("_", "").Split(new char[]
		{
			"x"[0]
		});
		return string.Concat(new string[]
		{
			parts[0],
			" x ",
			parts[1],
			" (",
			MetaManager.UserPreferences.ResolutionToAspectRatio(this.desiredResolution),
			")"
		});
	}

	public void MusicInc(int amt)
	{
		// Each step changes the volume by amt × 0.02, and the change is applied live. The pending
		// value is read back from the preferences, so the label shows whatever MetaManager stored.
		MetaManager.I().IncreaseMusicVolume(amt * volInc);
		this.desiredMusicVol = MetaManager.I().UserPrefs().musicVolume;
		this.Refresh(true);
	}

	public void OMSFXInc(int amt)
	{
		// Same live update as MusicInc, for the OM channel.
		MetaManager.I().IncreaseOobmobileVolume(amt * volInc);
		this.desiredOMVol = MetaManager.I().UserPrefs().OMVol;
		this.Refresh(true);
	}

	public void SFXInc(int amt)
	{
		// Same live update as MusicInc, for the SFX channel.
		MetaManager.I().IncreaseSFXVolume(amt * volInc);
		this.desiredSfxVol = MetaManager.I().UserPrefs().sfxVolume;
		this.Refresh(true);
	}

	public void SfxButtonDown(int dir)
	{
		// Pressing a volume button applies one step at once. It also arms the repeat timer that
		// Update uses while the button stays held.
		this.volLoopTimer = this.initialTimerAmt;
		this.volStateTracker = UI_Settings.VolumeState.sfxDown;
		this.volDirection = dir;
		this.volLoopProgress = 0f;
		this.SFXInc(this.volDirection);
	}

	public void MusicButtonDown(int dir)
	{
		this.volLoopTimer = this.initialTimerAmt;
		this.volStateTracker = UI_Settings.VolumeState.musicDown;
		this.volDirection = dir;
		this.volLoopProgress = 0f;
		this.MusicInc(this.volDirection);
	}

	public void OMButtonDown(int dir)
	{
		this.volLoopTimer = this.initialTimerAmt;
		this.volStateTracker = UI_Settings.VolumeState.OMDown;
		this.volDirection = dir;
		this.volLoopProgress = 0f;
		this.OMSFXInc(this.volDirection);
	}

	public void VolumeButtonUp()
	{
		// Releasing any volume button stops the auto-repeat for all three channels.
		this.volStateTracker = UI_Settings.VolumeState.noneDown;
	}

	public static int CycleEnum(int i, Type enumType)
	{
		// Wraps over the number of names in the enum, so the enum values must run from 0 to count
		// - 1.
		return UI_Settings.CycleNumber(i, Enum.GetNames(enumType).Length);
	}

	public static int CycleNumber(int i, int length)
	{
		// C# keeps the sign of the dividend, so a negative result is shifted up. For example, -1 %
		// 5 is -1, which becomes 4. A length of 0 throws DivideByZeroException.
		int wrapped = i % length;
		if (wrapped < 0)
		{
			wrapped += length;
		}
		return wrapped;
	}

	public void OpenControls()
	{
		ManagerSingleton<UIManager>.I().GetPanel<UI_Remapping>(null, 0, -1).Init(false);
	}

	public void Apply()
	{
		if (BuildProperties.pc)
		{
			// Control scheme, resolution, window mode and quality are only written on PC.
			MetaManager.I().SetControlSchemeTo(this.desiredCS, false);
			MetaManager.I().SetResolutionTo(this.desiredResolution);
			MetaManager.I().SetWindowedTo(this.desiredWindowed);
			MetaManager.I().SetQualityLevelTo(this.desiredGraphicsQuality);
			Action qualityLevelChanged = UI_Settings.QualityLevelChanged;
			if (qualityLevelChanged != null)
			{
				qualityLevelChanged();
			}
		}
		MetaManager.I().SetBigUIModeTo(this.desiredEnlargedUI);
		MetaManager.I().SetZoomModeTo(this.desiredZoomMode);
		MetaManager.I().UserPrefs().seasonalContent = this.desiredSeasonalToggle;
		// Reset to 0 whenever settings are applied, next to the seasonal preference.
		GameManager.seasonalContentDisabled_gm = 0;
		MetaManager.I().UserPrefs().farmToggle = this.desiredFarmToggled;
		MetaManager.I().SetLightningToggleTo(this.desiredLightningToggled);
		MetaManager.I().SetLanguageTo(this.desiredLanguage);
		MetaManager.I().SetFastModeTo(this.desiredFastMode);
		MetaManager.I().UserPrefs().vignetteEnabled = this.desiredVignette;
		// The flag is cleared before saving and closing, so the close started here does not ask
		// for confirmation.
		this.somethingChanged = false;
		MetaManager.I().UserPrefs().Save();
		this.BeginClose();
		if (UI_NewMainMenu.instance != null)
		{
			// An open main menu and its animated logo are closed at once and requested again, so
			// they are rebuilt after the new settings are in place.
			UI_NewMainMenu.instance.BeginInstantClose();
			ManagerSingleton<UIManager>.I().GetPanel<UI_NewMainMenu>(null, 0, -1).Init();
			UI_AnimatedLogo.instance.BeginInstantClose();
			ManagerSingleton<UIManager>.I().GetPanel<UI_AnimatedLogo>(null, 0, -1).Init(new Vector2(0f, 195.61f), 0.52f, true);
		}
		if (UI_PauseMenu.instance != null)
		{
			// An open pause menu is closed and opened again in the same way.
			UI_PauseMenu.instance.BeginInstantClose();
			ManagerSingleton<UIManager>.I().GetPanel<UI_PauseMenu>(null, 0, -1);
		}
	}

	public void RevertVolume()
	{
		// Restores the volumes captured in Init. Only volume needs undoing, because every other
		// setting stays in its pending field until Apply.
		MetaManager.I().SetVolumes(this.originalSfxVol, this.originalMusicVol, this.originalOMVol, true);
	}

	private void Update()
	{
		// Input is read only while this panel is the top modal and not closing, so dialogs opened
		// from settings get the input instead.
		if (ManagerSingleton<UIManager>.I().highestModal != this)
		{
			return;
		}
		if (this.closing)
		{
			return;
		}
		InputController input;
		Rewired.Player player;
		InputController.GetInputObjects(out input, out player);
		if (input.CancelBtn(player))
		{
			this.TryBeginClose();
			return;
		}
		if (this.volStateTracker != UI_Settings.VolumeState.noneDown)
		{
			// Unscaled time keeps auto-repeat working while the game is paused.
			this.volLoopProgress += Time.unscaledDeltaTime;
			if (this.volLoopProgress > this.volLoopTimer)
			{
				// Each repeat shortens the wait by the speed-up rate, down to a floor. With the
				// defaults the waits are 0.8 s, 0.64 s, 0.512 s and so on, until they stay at 0.2
				// s.
				this.volLoopTimer *= this.timerSpeedupRate;
				if (this.volLoopTimer < this.minTimerAmt)
				{
					this.volLoopTimer = this.minTimerAmt;
				}
				this.volLoopProgress = 0f;
				switch (this.volStateTracker)
				{
				case UI_Settings.VolumeState.sfxDown:
					this.SFXInc(this.volDirection);
					// Auto-repeat stops once the channel reaches minVol, so holding the down
					// button does not keep firing at zero.
					if (MetaManager.I().UserPrefs().sfxVolume == minVol)
					{
						this.volStateTracker = UI_Settings.VolumeState.noneDown;
						return;
					}
					break;
				case UI_Settings.VolumeState.musicDown:
					this.MusicInc(this.volDirection);
					if (MetaManager.I().UserPrefs().musicVolume == minVol)
					{
						this.volStateTracker = UI_Settings.VolumeState.noneDown;
						return;
					}
					break;
				case UI_Settings.VolumeState.OMDown:
					this.OMSFXInc(this.volDirection);
					if (MetaManager.I().UserPrefs().OMVol == minVol)
					{
						this.volStateTracker = UI_Settings.VolumeState.noneDown;
					}
					break;
				}
			}
		}
	}

	public override void OnPanelIsClosing()
	{
		// The Chinese font stays loaded only when Chinese is the active language after closing.
		if (MetaManager.lang != LocalizedGroup.Language.cn)
		{
			LocalizedLibrary.UnloadCNFont();
		}
		base.OnPanelIsClosing();
	}

	private void TryBeginClose()
	{
		// With no unsaved edits the panel closes at once. Otherwise a dialog asks whether to keep
		// the settings.
		if (!this.somethingChanged)
		{
			this.BeginClose();
			return;
		}
		ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1, -1).Init((string)TextObject.Create("UI_Settings/exitConfirmation", "Do you want to keep these settings?", ""), 0f, false);
		UI_ConfirmationDialog.instance.action += delegate()
		{
			// Keeping the settings applies and saves them all.
			this.Apply();
			this.BeginClose();
		};
		UI_ConfirmationDialog.instance.cancelAction += delegate()
		{
			// Discarding the settings undoes the live volume changes. The other pending values are
			// never written.
			this.RevertVolume();
			this.BeginClose();
		};
	}

	public void RecordInstance()
	{
		// Stores this panel in the static instance.
		UI_Settings.instance = this;
	}

	public UI_Settings()
	{
	}

	public TMP_Text windowedText;

	public TMP_Text graphicsQualityText;

	public TMP_Text musicVolText;

	public TMP_Text sfxVolText;

	public TMP_Text OMVolText;

	public TMP_Text resolutionText;

	public TMP_Text farmModeText;

	public TMP_Text largeUIText;

	public TMP_Text lightningToggleText;

	public TMP_Text zoomToggleText;

	public TMP_Text controlSchemeText;

	public TMP_Text langText;

	public TMP_Text seasonalToggleText;

	public TMP_Text fastToggleText;

	public TMP_Text vignetteToggleText;

	public CanvasGroup resolutionCanvasGrp;

	/// <summary>
	/// Pending resolution, committed by Apply on PC builds only.
	/// </summary>
	public MetaManager.UserPreferences.Resolution desiredResolution;

	[Tooltip("These settings are stored in game saves and can't show up in the main menu")]
	public GameObject[] runningGameSpecificSettings;

	/// <summary>
	/// Set by Refresh(true) and cleared by Apply; it decides whether closing asks for confirmation.
	/// </summary>
	private bool somethingChanged;

	/// <summary>
	/// Index into Unity's quality level names, not a Quality enum value.
	/// </summary>
	public int desiredGraphicsQuality;

	public bool desiredWindowed;

	public bool desiredFarmToggled;

	public bool desiredEnlargedUI;

	public bool desiredZoomMode;

	public bool desiredSeasonalToggle;

	public bool desiredLightningToggled;

	public bool desiredFastMode;

	public bool desiredVignette;

	public LocalizedGroup.Language desiredLanguage;

	public DeveloperSettings.ControlScheme desiredCS;

	/// <summary>
	/// Pending volumes mirror the live preference after each step. The original* fields hold the
	/// values RevertVolume restores.
	/// </summary>
	public float desiredMusicVol;

	public float originalMusicVol;

	public float desiredSfxVol;

	public float originalSfxVol;

	public float desiredOMVol;

	public float originalOMVol;

	public const float maxVol = 1f;

	public const float minVol = 0f;

	/// <summary>
	/// Volume change per button step or auto-repeat step; with the 0 to 1 range that is 50 steps.
	/// </summary>
	public const float volInc = 0.02f;

	public const string musicChannel = "userMusicVolume";

	public const string sfxChannel = "userSFXVolume";

	public const string oobmobileChannel = "userOMVolume";

	public GameObject clearSaveBtn;

	/// <summary>
	/// Mouse tab bar. tabs_gp is its gamepad counterpart, and Init fills both with the same names.
	/// </summary>
	public UI_Tabs tabs;

	public UI_Tabs tabs_gp;

	public static TextObject gamepadAlert;

	public static TextObject kbmAlert;

	public static TextObject experimentalAlert;

	public static TextObject quitAlert;

	public static TextObject savingAlert;

	public static TextObject cantSave;

	public static TextObject controllerConnectedAlert;

	public static TextObject controllerDisconnectedAlert;

	public static TextObject onText;

	public static TextObject offText;

	public static TextObject controllerConnected_generic;

	public static TextObject controllerDisconnected_generic;

	public static TextObject generalHeader;

	public static TextObject graphicsHeader;

	public static TextObject audioHeader;

	public static TextObject accessbilityHeader;

	public static TextObject extrasHeader;

	public static TextObject imStuckTooltip;

	public static TextObject fastRenderTooltipTxt;

	public ToolTippableUI imStuckTooltipObject;

	public LittleTooltip_JustTxtNotGlyph fastRenderTooltip;

	/// <summary>
	/// +1 or -1, taken from the last volume button pressed; Update reuses it for every repeat.
	/// </summary>
	private int volDirection;

	/// <summary>
	/// Which volume channel is being held; noneDown turns off auto-repeat in Update.
	/// </summary>
	private UI_Settings.VolumeState volStateTracker;

	/// <summary>
	/// Current wait between repeats. It is reset to initialTimerAmt on each press and shortened
	/// after each repeat.
	/// </summary>
	private float volLoopTimer;

	/// <summary>
	/// Unscaled seconds since the last step.
	/// </summary>
	private float volLoopProgress;

	/// <summary>
	/// Wait before the first auto-repeat after a press.
	/// </summary>
	public float initialTimerAmt = 0.8f;

	/// <summary>
	/// Factor the repeat wait is multiplied by after each repeat.
	/// </summary>
	public float timerSpeedupRate = 0.8f;

	/// <summary>
	/// Shortest allowed wait between repeats.
	/// </summary>
	public float minTimerAmt = 0.2f;

	public static UI_Settings instance;

	/// <summary>
	/// Each name must match a child object under panel/groups, because TabChanged finds sections
	/// with ToString.
	/// </summary>
	public enum SettingsSection
	{
		general,
		graphics,
		audio,
		accessibility,
		extras
	}

	/// <summary>
	/// Which volume button is currently held, so Update knows which channel to step.
	/// </summary>
	private enum VolumeState
	{
		noneDown,
		sfxDown,
		musicDown,
		OMDown
	}
}
