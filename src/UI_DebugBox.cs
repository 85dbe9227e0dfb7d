/*
 * Debug panel that shows a list of text commands and runs the one picked. Every list view goes
 * through the shared Init(cmds, render, submit) overload, which stores the strings in commands and
 * attaches the list handler's render and submit callbacks, so each callback reads commands by the
 * clicked row index. Submit_MainMode dispatches on the command string. Some commands swap in a
 * sub-list of scenes, badges, quality levels, ooblets or item search results, and that list's own
 * submit callback finishes the action and usually closes the panel. Adding an ooblet takes two
 * steps, with the chosen species kept in speciesChosen until a rarity is picked.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Rewired;
using Prime31.ZestKit;
using UnityEngine.UI;
using LaundryBear;
using LaundryBear.PlatformServices;
using Badges;

public class UI_DebugBox : UI_Panel, IRecordInstance
{
	/// <summary>
	/// Set by RecordInstance to the panel that last recorded itself.
	/// </summary>
	public static UI_DebugBox instance;

	public ListBehaviourHandler lbh;

	/// <summary>
	/// Strings shown in the current list. The whole list is replaced each time a new list is built,
	/// and every callback indexes it with the handler's row index.
	/// </summary>
	List<string> commands;
	/// <summary>
	/// Button tint palette cycled by ColorItem; it must hold at least one color, since ColorItem
	/// takes the row index modulo its length.
	/// </summary>
	public Color[] btnColors;

	/// <summary>
	/// Lowercased keyboard text, read by MatchesSearch and MatchesSearchUUID while the library is
	/// filtered.
	/// </summary>
	string itemSearch;

	/// <summary>
	/// Species picked in the ooblet list, kept until SubmitOobletRarity spawns it.
	/// </summary>
	OobletSpecies speciesChosen;

	/// <summary>
	/// Toggled by the "force nin buttons" command, which then shows the new value in a tip.
	/// </summary>
	internal static bool quickForceNinUI;


	#region Awake etc...

	public void RecordInstance()
	{
		instance = this;
	}

	void Awake()
	{
		// Fetches the generic modal panel as soon as this panel wakes; OnPanelIsClosing closes it
		// again if an instance exists.
		ManagerSingleton<UIManager>.I().GetPanel<UI_GenericModal>(null, 3);
	}

	public override void OnPanelIsClosing()
	{
		UI_GenericModal.CloseIfInstanced();
	}

	#endregion

	#region Initializing...

	/// <summary>
	/// Builds the top-level list. With defaultMode the full developer list is shown and the
	/// exception displayer is switched to developer mode; otherwise the list holds only "add item
	/// by id". Each string must match a case label in Submit_MainMode exactly, or the pick falls
	/// through to "unknown".
	/// </summary>
	public void Init(bool defaultMode)
	{
		commands = new List<string>();

		if (defaultMode)
		{
			OobletsExceptionDisplayer.iAmDeveloper = true;
			commands.Add("display language of system");
			commands.Add("build uuid");
			commands.Add("scenes");
			commands.Add("show debug scenario buttons");
			commands.Add("add item");
			commands.Add("add ooblet");
			commands.Add("randomOoblet");
			commands.Add("port forward");
			commands.Add("badgetown");
			commands.Add("force nin buttons");
			commands.Add("1000 gummies");
			commands.Add("level up player");
			commands.Add("rain plops");
			commands.Add("planklets");
			commands.Add("short debug cheat");
			commands.Add("toggle fps");
			commands.Add("set quality level");
			commands.Add("loc - toggle");
			commands.Add("loc - fr");
			commands.Add("loc - es");
			commands.Add("loc - de");
			commands.Add("fill farm");
			commands.Add("earn badge");
			commands.Add("earn achievement");
			commands.Add("earn badge - no achievement");
			commands.Add("correct achievements");
			commands.Add("correct achievements - no wait");
			commands.Add("force a null ref");
			commands.Add("force an out-of-range");
			commands.Add("11:59pm");
			commands.Add("hour++");
			commands.Add("write to player prefs");
			commands.Add("read from player prefs");
			// Console clearing is offered only in debug builds.
			if (DeveloperSettings.DebugBuild())
			{
				commands.Add("clear console");
			}

			commands.Add("toggle battle particles");
		}

		else
		{
			commands.Add("add item by id");
		}

		Init(commands, Render_Generic, Submit_MainMode);
	}

	/// <summary>
	/// Shared entry for every list: it resets the handler, swaps in the new strings, attaches the
	/// given render callback plus ColorItem and the given submit callback, then fills one row per
	/// string.
	/// </summary>
	public void Init(List<string> cmds, ListBehaviourHandler.ItemDelegate renderAction, ListBehaviourHandler.ItemDelegate submitAction)
	{
		lbh.Reset();
		commands = cmds;
		lbh.renderDelegate += renderAction;
		lbh.renderDelegate += ColorItem;
		lbh.submitDelegate += submitAction;
		lbh.FillList(commands.Count);
	}

	/// <summary>
	/// Cycles the palette by row; with three colors, row 5 gets btnColors[2].
	/// </summary>
	void ColorItem(int index, Transform root)
	{
		root.GetComponentInChildren<Button>().GetComponent<Image>().color = btnColors[index % btnColors.Length];
	}

	/// <summary>
	/// Builds scene names by casting 0..count-1 to SceneTag, so it relies on the enum's values
	/// running contiguously from zero; legacy scenes are left out. SubmitScene maps a name back to
	/// its scene the same way.
	/// </summary>
	public void InitScenes()
	{
		commands = new List<string>();
		for (int i = 0; i < System.Enum.GetNames(typeof(SceneTag)).Length; i++)
		{
			SceneTag scn = (SceneTag)i;
			if (SceneDataLibrary.IsLegacyScene(scn))
			{
				// donothin
			}
			else
			{
				commands.Add(scn.ToString());
			}
		}


		Init(commands, Render_Generic, SubmitScene);
	}

	/// <summary>
	/// mode picks the submit action: 0 grants a badge, 1 unlocks only the platform achievement, and
	/// 2 grants the badge with the last GetBadge flag false.
	/// </summary>
	public void InitBadges(int mode = 0)
	{
		commands = new List<string>();
		for (int i = 0; i < BadgeLibrary.Get().Badges().Length; i++)
		{
			commands.Add(BadgeLibrary.Get().Badges()[i].ToString());
		}

		switch(mode)
		{
			case 0:
				Init(commands, Render_Generic, GetBadge);
				break;
			case 1:
				Init(commands, Render_Generic, GetAchievement);
				break;
			case 2:
				Init(commands, Render_Generic, GetBadge_NoAchievement);
				break;
		}
	}

	public void Init_QualityLevel()
	{
		commands = new List<string>();
		for (int i = 0; i < QualitySettings.names.Length; i++)
		{
			commands.Add(QualitySettings.names[i]);
		}

		Init(commands, Render_Generic, SubmitQuality);
	}

	/// <summary>
	/// Lists species from AppropriateOoblets; SubmitOoblet parses each label back with Enum.Parse,
	/// so each ToString must be an OobletSpecies name.
	/// </summary>
	public void Init_Ooblets()
	{
		commands = new List<string>();
		for (int i = 0; i < OobletLibrary.Get().AppropriateOoblets().Count; i++)
		{
			var ooblet = OobletLibrary.Get().AppropriateOoblets()[i];
			commands.Add(OobletLibrary.Get().AppropriateOoblets()[i].ToString());
		}

		Init(commands, Render_Generic, SubmitOoblet);
	}

	/// <summary>
	/// Second step of adding an ooblet: it offers every rarity name, cast from 0..count-1 as in
	/// InitScenes.
	/// </summary>
	public void Init_OobletVariation()
	{
		commands = new List<string>();
		for (int i = 0; i < System.Enum.GetNames(typeof(OobletSpeciesData.SpeciesVariation.Rarity)).Length; i++)
		{
			OobletSpeciesData.SpeciesVariation.Rarity scn = (OobletSpeciesData.SpeciesVariation.Rarity)i;
			commands.Add(scn.ToString());
		}


		Init(commands, Render_Generic, SubmitOobletRarity);
	}

	void Render_Generic(int index, Transform root)
	{
		string comm = commands[index];
		root.Find("btn/text").GetComponent<TMP_Text>().text = comm;

	}

	/// <summary>
	/// Used for item search results, where commands holds reference UUIDs; the label is the item's
	/// display name looked up by that UUID, not the raw string.
	/// </summary>
	void Render_Item(int index, Transform root)
	{
		string comm = commands[index];

		root.Find("btn/text").GetComponent<TMP_Text>().text = FullItemLibrary.Get().GetItemByUUID(comm).DisplayName(false);

	}
	#endregion

	/// <summary>
	/// Persisted toggle stored in PlayerPrefs as 1 for on and -1 for off. A missing key reads as
	/// -1, so it defaults to false. The setter saves at once so the value survives a restart.
	/// </summary>
	public static bool shortDebugCheat
	{
		get
		{
			return PlayerPrefs.GetInt("db_c", -1) == 1;
		}
		set
		{
			PlayerPrefs.SetInt("db_c", (value ? 1 : -1));
			PlayerPrefs.Save();
		}
	}

	#region Submitting...



	/// <summary>
	/// Runs the top-level command named by the clicked row. Commands that open a sub-list reset the
	/// handler first and hand control to that list's submit callback. Toggles show their new value
	/// in an error tip, and the other commands act at once and leave the panel open.
	/// </summary>
	void Submit_MainMode(int index, Transform root)
	{
		string comm = commands[index];

		switch (comm)
		{
			case "earn badge":
				lbh.Reset();
				InitBadges();

				break;

			case "correct achievements - no wait":
				ManagerSingleton<BadgeManager>.I().CorrectifyAchievements(false);
				break;

			case "correct achievements":

				ManagerSingleton<BadgeManager>.I().PostLoad();
				break;

			case "earn badge - no achievement":
				lbh.Reset();
				InitBadges(2);

				break;

			case "earn achievement":
				lbh.Reset();
				InitBadges(1);

				break;


			case "11:59pm":
				ServiceSingleton<GameManager>.I().SkipToMidnight();
				break;

			case "write to player prefs":
				// The write and read commands share this key; the read shows the text "null" when
				// nothing has been written yet.
				PlayerPrefs.SetString("test123", "hello");
				PlayerPrefs.Save();
				break;

			case "read from player prefs":
				ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(PlayerPrefs.GetString("test123", "null"), -1, false, true);
				break;

			case "hour++":
				ServiceSingleton<GameManager>.I().SkipOneHour();
				break;

			case "randomOoblet":
				ManagerSingleton<OobletManager>.I().RandomFollowBaby(false, OobletSpecies.chickadingding);
				break;

			case "force nin buttons":
				quickForceNinUI = !quickForceNinUI;

				ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(quickForceNinUI.ToString(), -1, false, true);
				break;

			case "1000 gummies":
				ManagerSingleton<InventoryManager>.I().money += 1000;
				break;

			case "level up player":
				ManagerSingleton<InventoryManager>.I().PlayerLevel++;

				break;

			case "rain plops":
				// Grants a fixed item looked up by its reference UUID; the planklets case does the
				// same with another UUID.
				InventoryManager.PlayerInventoryGetItem(FullItemLibrary.Get().GetItemByUUID("f923306c9c74bf44bb303b3a5029e1a7"), true, 0, 10);


				break;

			case "planklets":
				InventoryManager.PlayerInventoryGetItem(FullItemLibrary.Get().GetItemByUUID("b43e0fcb64ae6d84caca39c9d102b6da"), true, 0, 10);


				break;

			case "show debug scenario buttons":
				// Any exception from the main menu call is shown as a tip instead of escaping.
				try
				{
					UI_NewMainMenu.instance.DrawDebugScenarioButtons();
				}

				catch
				{
					ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init("can't do that right now...", -1, false, true);

				}
				break;

			case "toggle battle particles":
				BattleParticles.ParticleHelper.particles_optimiz = !BattleParticles.ParticleHelper.particles_optimiz;

				ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(BattleParticles.ParticleHelper.particles_optimiz.ToString(), -1, false, true);

				break;

			case "clear console":
				Debug.ClearDeveloperConsole();
				break;

			case "scenes":

				lbh.Reset();
				InitScenes();

				break;

			case "set quality level":

				lbh.Reset();
				Init_QualityLevel();

				break;

			case "short debug cheat":

				shortDebugCheat = !shortDebugCheat;
				ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(shortDebugCheat.ToString(), -1, false, true);
				
				break;

			case "toggle fps":
				try
				{
					UI_Version.showFPS = !UI_Version.showFPS;
					UI_Version.Refresh();
				}

				catch
				{
					ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init("can't do that right now...", -1, false, true);

				}
				break;
			
			case "add item":
				// Opens the keyboard; entered text goes to ItemSearch, which replaces this list
				// with the matching items.
				ManagerSingleton<UIManager>.I().GetPanel<UI_NewOnScreenKeyboard>().Init("", true);
				UI_NewOnScreenKeyboard.instance.action += ItemSearch;

				break;

			case "add item by id":
				ManagerSingleton<UIManager>.I().GetPanel<UI_NewOnScreenKeyboard>().Init("", true);
				UI_NewOnScreenKeyboard.instance.action += ItemSearch_UUID;

				break;

			case "add ooblet":
				Init_Ooblets();
				break;

			case "display language of system":

				try
				{
					// If TryGetService finds no platform, platform stays null and the call below
					// throws, so both that case and a throwing GetLanguage show "err".
					IPlatform platform;
					ServiceLocator.TryGetService<IPlatform>(out platform);
					ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(platform.GetLanguage(), -1, false, true);
				}

				catch
				{
					ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init("err", -1, false, true);
				}

				break;

			case "force a null ref":

				TextObject copy = TextObject.Create("UI_Quests/dailyChallengeDescription_jibberish", "JIBBERISH");
				string copy2 = copy.ToString();

				break;

			case "force an out-of-range":

				// Reading index 4 of a two-element array throws IndexOutOfRangeException, which is
				// what this command is for.
				var textarray = new TextObject[2];
				var darray = textarray[4];
				string array_copy = darray.ToString();

				var locarray = new LocalizedGroup.LocalizedElement[2];
				var larray = locarray[4];
				array_copy = larray.srcId;

				ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(array_copy, -1, false, true);

				break;

			case "build uuid":

				ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init("wuupqmm", -1, false, true);

				break;
			case "loc - fr":

				MetaManager.I().SetLanguageTo(LocalizedGroup.Language.fr);
				
				break;
			case "loc - es":

				MetaManager.I().SetLanguageTo(LocalizedGroup.Language.es);
				break;
			case "loc - de":

				MetaManager.I().SetLanguageTo(LocalizedGroup.Language.de);
				break;

			case "fill farm":
				// Grows the farm using the autoFillCrops value from DeveloperSettings.
				ManagerSingleton<WorldItemManager>.I().AutoGrow(DeveloperSettings.Get().autoFillCrops);

				break;

			default:
				// unknown
				ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init("unknown", -1, false, true);

				break;
		}


	}

	/// <summary>
	/// Filters the library by a case-insensitive substring match on the internal or display name.
	/// The matches are shown by reference UUID with Render_Item and Submit_Item. An empty search
	/// matches every item, since every string contains "".
	/// </summary>
	public void ItemSearch(string se)
	{
		itemSearch = se.ToLower();

		var items = FullItemLibrary.Get().GetFilteredItemList(MatchesSearch);

		var strs = new List<string>();

		for (int i = 0; i < items.Count; i++)
		{
			strs.Add(items[i].referenceUUID);
		}

		lbh.Reset();

		Init(strs, Render_Item, Submit_Item);

	}

	/// <summary>
	/// Works like ItemSearch but matches against idWithoutNumbers. Searches shorter than six
	/// characters match nothing, so "abc12" gives an empty list.
	/// </summary>
	public void ItemSearch_UUID(string se)
	{
		itemSearch = se.ToLower();

		var items = FullItemLibrary.Get().GetFilteredItemList(MatchesSearchUUID);

		var strs = new List<string>();

		for (int i = 0; i < items.Count; i++)
		{
			strs.Add(items[i].referenceUUID);
		}

		lbh.Reset();

		Init(strs, Render_Item, Submit_Item);

	}

	/// <summary>
	/// Looks the stored UUID up again and adds that item to the inventory; the panel stays open for
	/// more picks.
	/// </summary>
	void Submit_Item(int index, Transform root)
	{
		string comm = commands[index];

		InventoryManager.PlayerInventoryGetItem(FullItemLibrary.Get().GetItemByUUID(comm), false, 1);
	}

	bool MatchesSearch(CollectableItem itm)
	{
		bool containsSrc = itm.name.ToLower().Contains(itemSearch);
		bool containsName = itm.dispName.ToLower().Contains(itemSearch);
		return containsSrc || containsName;
	}

	bool MatchesSearchUUID(CollectableItem itm)
	{
		if (itemSearch.Length < 6) return false;
		bool containsSrc = itm.idWithoutNumbers.ToLower().Contains(itemSearch);
		return containsSrc;
	}

	void SubmitQuality(int index, Transform root)
	{
		string comm = commands[index];

		// The quality name is turned into a quality value and then into its settings index before
		// it is applied.
		MetaManager.I().SetQualityLevelTo(MetaManager.GetIndexOfQualitySetting(MetaManager.QualityNameToQuality(commands[index])));

		BeginClose();

	}

	void SubmitOoblet(int index, Transform root)
	{
		string comm = commands[index];
		// The row text is parsed back into a species and kept for the rarity step, which replaces
		// this list.
		speciesChosen = (OobletSpecies)System.Enum.Parse(typeof(OobletSpecies), comm);

		Init_OobletVariation();

	}
	void SubmitOobletRarity(int index, Transform root)
	{
		string comm = commands[index];
		var rarity = (OobletSpeciesData.SpeciesVariation.Rarity)System.Enum.Parse(typeof(OobletSpeciesData.SpeciesVariation.Rarity), comm);

		// Spawns the species kept from the previous step with the chosen rarity.
		ManagerSingleton<OobletManager>.I().RandomFollowBaby(true, speciesChosen, rarity);

		BeginClose();

	}

	/// <summary>
	/// Finds the SceneTag whose name equals the row text, loads it and closes instantly. If no name
	/// matches, the panel closes normally and nothing loads.
	/// </summary>
	void SubmitScene(int index, Transform root)
	{
		for (int i = 0; i < System.Enum.GetNames(typeof(SceneTag)).Length; i++)
		{
			SceneTag scn = (SceneTag)i;
			if (scn.ToString() == commands[index])
			{
				LoadScene(scn);
				BeginInstantClose();
				return;
			}
		}

		BeginClose();
	}

	void GetBadge(int index, Transform root)
	{
		BadgeTag tag = BadgeNameToBadgeTag(commands[index]);
		ManagerSingleton<BadgeManager>.I().GetBadge(tag, true, true);
		BeginInstantClose();
	}

	void GetBadge_NoAchievement(int index, Transform root)
	{
		BadgeTag tag = BadgeNameToBadgeTag(commands[index]);
		ManagerSingleton<BadgeManager>.I().GetBadge(tag, true, false);
		BeginInstantClose();
	}

	void GetAchievement(int index, Transform root)
	{
		BadgeTag tag = BadgeNameToBadgeTag(commands[index]);
		ManagerSingleton<BadgeManager>.I().UnlockPlatformAchievement(tag);
		BeginInstantClose();
	}

	/// <summary>
	/// Linear search over 0..count-1 that compares names; it returns nullBadge when no name
	/// matches.
	/// </summary>
	BadgeTag BadgeNameToBadgeTag(string v)
	{
		for (int i = 0; i < System.Enum.GetNames(typeof(BadgeTag)).Length; i++)
		{
			BadgeTag scn = (BadgeTag)i;
			if (scn.ToString() == v)
			{
				return scn;
			}
		}

		return BadgeTag.nullBadge;
	}

	void LoadScene(SceneTag scene)
	{
		ServiceSingleton<GameManager>.I().sceneTransition = new SceneTransition(scene, 0, 0.4f, 0.4f, SceneTransition.TravelMode.walk);
		ServiceSingleton<GameManager>.I().BeginLoadScene();
	}
	#endregion

	void Update()
	{
		// Input is ignored while closing or while a newer modal is on top, so cancel closes only
		// the topmost panel.
		if (closing) return;
		if (ManagerSingleton<UIManager>.I().NewerModalsExist(this)) return;

		InputController.GetInputObjects(out InputController ic, out Rewired.Player playerA);
		if (ic.CancelBtn(playerA)) BeginClose();

		
	}


	#region static methods
	/// <summary>
	/// Closes every open modal before fetching this panel and building its list.
	/// </summary>
	internal static void Open(bool defaultMode = true)
	{
		ManagerSingleton<UIManager>.I().CloseAllModals();
		ManagerSingleton<UIManager>.I().GetPanel<UI_DebugBox>().Init(defaultMode);
	}

	#endregion
}
