/*
 * Holds shared game text as a ScriptableObject reached through the lazily cached Get, plus static
 * TextObject fields and helpers for rich-text names. The static fields stay null until
 * LocalizeStrings_Glob runs. That method fills them through LocalizeStrings_S first, then asks
 * many other classes to localize their own strings. Nested serializable types look up location
 * responses and uuid-keyed strings by linear search over arrays stored on the asset.
 */
using UnityEngine;
using System.Collections.Generic;

using TMPro;


public class TextLibrary:ScriptableObject {
	public string level;
	public string battleConfirmText;
	/// <summary>
	/// Cached asset, assigned on the first Get call.
	/// </summary>
	private static TextLibrary instance;
	public string wantsToBattle;
	public string[] regionUnlockHeaders;
	public string[] regionUnlockDescriptions;
	public string[] randomPlayerNames;
	public string wildOobletPopup;
    [TextArea]
    public string splainFarming;
    public string[] treabieShrineDesc;

	public LocateOobletResponse[] locateOobletResponses;

    public string[] oobcoopDescriptions;


    /// <summary>
    /// The static texts from here on stay null until LocalizeStrings_S assigns them.
    /// </summary>
    public static TextObject tinstleReminder;
    public static TextObject playerThoughts_balloonInProgress;
    public static TextObject wearUniform;
    public static TextObject bungleMineNeedKey;
    public static TextObject iWonderWhatThisIs;
    public static TextObject rugnoliasHankerBot;
    public static TextObject cantMeltNotCold;
    public static TextObject alreadyMelted;
    public static TextObject noRoomForOoblets;
    public static TextObject inventoryFull;
    public static TextObject tutorial_waterCropsBeforeLeaving;
    public static TextObject tutorial_dontLeaveBadgetown;

    public static TextObject youCantDoThatRightNow;
    public static TextObject stopTilling;

    public static TextObject andxMoreTasks;

    public static TextObject savingAlert;
    public static TextObject iNeedANap;

    /// <summary>
    /// Lazily caches the asset from DataLibrary; if that returns null, every call asks again.
    /// </summary>
    public static TextLibrary Get() {
		if(instance == null) {
			instance = DataLibrary.Get().textLibrary;
		}
		return instance;
	}

    /// <summary>
    /// Includes inactive children. A font asset without an uppercase A glyph gets the LowerCase
    /// style, so TextMeshPro renders that text in lowercase.
    /// </summary>
    internal static void FontCaseHelper(Transform transform) {
        TMP_Text[] texts = transform.GetComponentsInChildren<TMP_Text>(true);
        foreach (TMP_Text text in texts) {
            if (!text.font.HasCharacters("A")) {
                text.fontStyle = FontStyles.LowerCase;
            }
        }
    }

    /// <summary>
    /// Builds a fresh localized day-count TextObject on every read and passes
    /// richText_progressString, a rich-text snippet with a [d] marker, to its ToString.
    /// </summary>
    public static string progressDayHelper { get {
        return TextObject.Create("UI_General/tooltip_daysToGrow", "{0} days", "").ToString(richText_progressString);
    } }

    public static string richText_progressString { get {
        return "<voffset=-0.15em><size=150%><color=#FFB121><b>[d]</b></color><size=100%><voffset=0em>";
    } }

	/// <summary>
	/// Replaces each [itemName_X] tag with the highlighted display name of item X. Example: "Bring
	/// [itemName_planklet] here" splits into "Bring " and "planklet] here". The first piece has no
	/// ], so it yields no tag; the second yields planklet, and its tag becomes the
	/// yellow-highlighted display name. A repeated tag is collected twice, but the first Replace
	/// already swaps every occurrence.
	/// </summary>
	internal static string ItemNameReplace(string src, bool highlight) {
		if(src.Contains("[itemName_") == false)
            return src;

        string[] ss = src.Split(new string[] { "[itemName_" }, System.StringSplitOptions.None);
		List<string> tags = new List<string>();

        // Each piece contributes the text before its first ], or nothing if it has none.
        for (int i = 0; i < ss.Length; i++) {
            string add = "";
            for (int j = 0; j < ss[i].Length; j++) {
                if (ss[i][j] == ']') {
                    tags.Add(add); break;
                }
                add += ss[i][j];
            }
        }

        string final = src;
		for(int i = 0; i < tags.Count; i++) {
			string dispName = FullItemLibrary.Get().GetItem(tags[i]).DisplayName();
			final = final.Replace("[itemName_" + tags[i] + "]", GraphicsLibrary.Get().HighlightRichText_Yellow(dispName));
		}

		return final;
	}

    /// <summary>
    /// (int)ch indexes HtmlColours, so only values 0 to 4 are valid. Value 0 is labelled with the
    /// literal Clubhouse, and other values use the DataLibrary name.
    /// </summary>
    public static string ClubhouseName(Clubhouse ch, bool richText) {
        string format = "<color=[color]>[n]</color>";
        string[] HtmlColours = new string[] { "#000000", "#37A46A", "#D12A75", "#62C849", "#2B71D2" };

        format = format.Replace("[color]", HtmlColours[(int)ch]);

        string baseChName = ((int)ch == 0) ? "Clubhouse" : ClubhouseName(ch);
        return format.Replace("[n]", baseChName);
    }

    public static string ClubhouseName(Clubhouse ch) {
        return DataLibrary.ClubhouseToClubhouseName(ch);
    }

    [System.Serializable]
    public class LocateOobletResponse {
		public string[] forTheseSpots;
		public string response;
		public string id;

		/// <summary>
		/// Any exception while building the localized text yields null, so callers get null instead
		/// of a text.
		/// </summary>
		public TextObject text_obj { get { 
            try { return TextObject.Create($"MiscDialogue/LocateOobletResponse_{id}", response, ""); }
            catch { return null; }
        }}

		/// <summary>
		/// Returns the first response whose forTheseSpots contains spotId, so array order decides
		/// ties; returns null when nothing matches.
		/// </summary>
		public static LocateOobletResponse Get(string spotId) {
			LocateOobletResponse[] responses = TextLibrary.Get().locateOobletResponses;
			for(int i = 0; i < responses.Length; i++) {
				string[] spots = responses[i].forTheseSpots;
				for(int j = 0; j < spots.Length; j++) {
					if(spots[j] == spotId) return responses[i];
				}
			}
			return null;
		}
	}


    /// <summary>
    /// Runs LocalizeStrings_S first so this class's static texts exist, then each listed class's
    /// own localizer.
    /// </summary>
    public static void LocalizeStrings_Glob() {
        LocalizeStrings_S();

        UI_WildlandsInfo.LocalizeStrings();

        ActionBinderObject.LocalizeStrings();

        UI_ClubhouseChooser2.LocalizeStrings();
        UI_DaySummary.LocalizeStrings();
        UI_Saving.LocalizeStrings();
        UI_PlatformSaveError.LocalizeStrings();

        UI_PlayerShopCatalog.LocalizeStrings();
        PlayerShopManager.LocalizeStrings();

        InputController.LocalizeStrings();

        WildlandsChallenge.LocalizeStrings();

        QuestStatus.LocalizeStrings();
        Minigames.ArcadeMinigamesManager.LocalizeStrings();

        UI_NewReconstitooter.LocalizeStrings();

        UI_MultisaveLoadGame.LocalizeStrings();       

        UI_DecorModeTooltips.LocalizeStrings();
        UI_NewFurnitureEditor.LocalizeStrings();

        UI_Eula.LocalizeStrings();

        UI_PlacerDoodad.LocalizeStrings();

        UI_Remapping.LocalizeStrings();

        TextObject.LocalizeStrings();

        UI_DepositTest.LocalizeStrings();

        UI_HomebuddyDialog.LocalizeStrings();

        UI_OobnetModal.LocalizeStrings();
 
        UI_NewMainMenu.LocalizeStrings();

        NewPhysicsPickup.LocalizeStrings();

        UI_HairChooser_New.LocalizeStrings();

        UI_QuestBoardQuests.LocalizeStrings();

        UI_ShopCheckout.LocalizeStrings();

        UI_OobletInfoNew.LocalizeStrings();
        UI_OobletChallengePopup2.LocalizeStrings();

        MerchantInteractor.LocalizeStrings();
        SleeperBed.LocalizeStrings();

        UI_Processor.LocalizeStrings();

        UI_TinstleTaskInitiate.LocalizeStrings();

        PlaceItemHelper.LocalizeStrings();

        UI_Printer.LocalizeStrings();
        UI_NewContainer.LocalizeStrings();
        UI_OobCoopUI.LocalizeStrings();
        UI_FigurineGroup.LocalizeStrings();

        PotionHelper.LocalizeStrings();

        OobletInfo_AccessoriesInInventory.LocalizeStrings();

        PhotoBooth.LocalizeStrings();

        TileStuff.TileData.LocalizeStrings();

        DoorOpener_Player.LocalizeStrings();

        UI_Inventory.LocalizeStrings();

        UI_SimpleItemDescriber.LocalizeStrings();
        CollectableItem.CollectableItemLocalizeStrings();
        OobletListRenderer.LocalizeStrings();

        UI_TinstleTasks_New.LocalizeStrings();
        UI_WorldMap.LocalizeStrings();
        UI_Wardrobe.LocalizeStrings();

        UI_TournamentLedger.LocalizeStrings();

        UI_BattleOobletSelector.LocalizeStrings();
        BattlePlan.LocalizeStrings();

        EventChain_TippyTop.LocalizeStrings();
        UI_BattlePlanner.LocalizeStrings();

        NPCLibrary.LocalizeStrings();

        UI_KapowText.LocalizeStrings();


        UI_SparkleSpend.LocalizeStrings();

        UI_MailMessage.LocalizeStrings();

        BattleRewarder.LocalizeStrings();
        UI_Wildlands.LocalizeStrings();

        UI_Settings.LocalizeStrings();
        UI_ErrorTip.LocalizeStrings();

        UI_Oobnet_Purchase.LocalizeStrings();
        UI_Purchase_New2.LocalizeStrings();

        UI_SaveFileCreator2.LocalizeStrings();
        UI_ContextMenu.LocalizeStrings();
        UI_QueuedAlert.LocalizeStrings();

        PlayerOoblet.OobletJob.LocalizeStrings();

        UI_NewOnScreenKeyboard.LocalizeStrings();

        UI_Oven.LocalizeStrings();

        UI_FriendshipHUD.LocalizeStrings();
    }

    /// <summary>
    /// Rebuilds every static TextObject field from its key and fallback text. youCantDoThatRightNow
    /// uses QuickObj instead of Create.
    /// </summary>
    private static void LocalizeStrings_S() {
        iNeedANap = TextObject.Create("PlayerCharSpeak/iNeedANap", "I need a nap...", "");

        savingAlert = TextObject.Create("UI_Misc/savingAlert", "Saving...", "");

        youCantDoThatRightNow = TextObject.QuickObj("You can't do that right now!", "UI_Misc", 20, "", "");
        stopTilling = TextObject.Create("PlayerCharSpeak/stopTilling", "That's enough...", "");

        andxMoreTasks = TextObject.Create("UI_Misc/quests_andXMore", "{1} to see +{0} other tasks", "");

        tinstleReminder = TextObject.Create("PlayerCharSpeak/tinstleReminder", "I should go see what Tinstle wanted at the town hall...", "");

        playerThoughts_balloonInProgress = TextObject.Create("PlayerCharSpeak/balloonInProgress", "I think Gimble is still fixing her balloon...", "");
        wearUniform = TextObject.Create("PlayerCharSpeak/bungleMineWearUniform", "I should wear the uniform before I get caught.", "");
        bungleMineNeedKey = TextObject.Create("PlayerCharSpeak/bungleMineNeedKey", "I need a key to open this.", "");

        iWonderWhatThisIs = TextObject.Create("PlayerCharSpeak/iWonderWhatThisIs", "I wonder what this is...", "");

        rugnoliasHankerBot = TextObject.Create("PlayerCharSpeak/rugnoliasHankerBot",
                            "It's Rugnolia's Hanker Bot invention!", "");

        cantMeltNotCold = TextObject.Create("PlayerCharSpeak/cantMeltNotCold", "It's not even cold today!", "");
        alreadyMelted = TextObject.Create("PlayerCharSpeak/alreadyMelted", "There's already Meltilizer here!", "");
        noRoomForOoblets = TextObject.Create("PlayerCharSpeak/noRoomForOoblets",
                                "There isn't any space for more ooblets. I should build or upgrade some oobcoops!", "");

        inventoryFull = TextObject.Create("PlayerCharSpeak/inventoryFull", "My pockets are already filled to the tippiest of tops!", "");

        tutorial_waterCropsBeforeLeaving = TextObject.Create("PlayerCharSpeak/tutorial_waterCropsBeforeLeaving", 
                                       "I should really water my crops first.", "");
        tutorial_dontLeaveBadgetown = TextObject.Create("PlayerCharSpeak/dontLeave", "I think I should be doing something else.", "");
    }

    [System.Serializable]
    public class UUIDableString {
        public string uuid;
        public string text;
        public string localizedGroupTagIfApplicable = "UI_Quests";
        /// <summary>
        /// The key is group/uuid. An empty group falls back to UI_Misc, and the field defaults to
        /// UI_Quests; each read builds a fresh string.
        /// </summary>
        public string text_obj { get { return TextObject.Create($"{((localizedGroupTagIfApplicable == "") ? "UI_Misc" : localizedGroupTagIfApplicable)}/{uuid}", this.text, "").ToString(); } }

        /// <summary>
        /// Linear search over the asset's uuidableStrings; the first match wins, and the result is
        /// null if none matches.
        /// </summary>
        public static UUIDableString Get(string uuid) {
            for(int i = 0; i < TextLibrary.Get().uuidableStrings.Length; i++) 
                if (TextLibrary.Get().uuidableStrings[i].uuid == uuid)
                    return TextLibrary.Get().uuidableStrings[i];

            return null;
        }

        /// <summary>
        /// Strips the &lt;stringuuid='...'&gt; wrapper before lookup, so "&lt;stringuuid='abc'&gt;"
        /// looks up abc; a plain uuid passes through unchanged.
        /// </summary>
        public static UUIDableString Get_FromPath(string path) {
            return Get(path.Replace("<stringuuid='", "").Replace("'>", ""));
        }
    }
    /// <summary>
    /// Backing array for UUIDableString.Get, filled in on the asset.
    /// </summary>
    public UUIDableString[] uuidableStrings;
}
