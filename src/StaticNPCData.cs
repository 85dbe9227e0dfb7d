/*
 * Holds the fixed, designer-set data for one NPC (ooblets, visuals, text, shopping tastes,
 * schedules, clubhouse and reward settings) and turns it into localized strings and run-time
 * decisions. Get looks up a template by indexing NPCLibrary's npcTemplates with the NPCName's
 * integer value. Most *_obj properties build a TextObject from a key made of a fixed prefix plus
 * the npc enum name, together with the matching raw field, and return its string.
 * LocalizeEverything reads all of these properties for every template. GetDefaultSchedule picks
 * the first default schedule whose paired condition holds, and ScheduleConditionIsMet checks those
 * conditions against town project states and event chain progress.
 */
using System;
using UnityEngine;

public class StaticNPCData : ScriptableObject
{
    public NPCName npc;
    public BattleTestHelper.OobletTemplateHelper[] ooblets;
    public bool[] doShowOobletInWorld;

    /// <summary>
    /// Starts from the per-ooblet flag fetched by index, then overrides it. The five NPCs listed as
    /// phones never show their ooblets while the player is in portForward or vampireBento, whatever
    /// the flag says.
    /// </summary>
    public bool DoShowOobletInWorld(int i)
    {
        bool doShow = HelperMonkey.SafeFetch(i, doShowOobletInWorld);

        SceneTag s = GameManager.I().WhatSceneAreWeIn();
        bool hidePhones = s == SceneTag.portForward || s == SceneTag.vampireBento;
        bool isPhone = npc == NPCName.eerieEhrid
                    || npc == NPCName.nullwhere_glarence
                    || npc == NPCName.nullwhere_spookySteev
                    || npc == NPCName.howlingHowurb
                    || npc == NPCName.nullwhere_boss;

        if(hidePhones && isPhone)
            return false;

        return doShow;
    }

    public enum LevelMatchMode
    {
        default_doLevelMatch,
        dontLevelMatch,
    }
    public LevelMatchMode levelMatchMode;

    public Sprite portrait;
    public DialogueGroup workDialogue;

    public AudioLibrary.VoiceTag voiceTag;

    public GameObject prefab;
    public GameObject altPrefab;

    public string visualName;
    public string npcName_obj
    {
        get
        {
            // The key is staticNPCData/npcName_ plus the enum name, so the npc value arah gives
            // staticNPCData/npcName_arah. visualName is passed as the second argument.
            return TextObject.Create("staticNPCData/npcName_" + npc.ToString(),visualName).ToString();
        }
    }

    public string visualName_shortened;
    public string npcNameShort_obj
    {
        get
        {
            // With no short name set, the full localized name is used. Otherwise the key is
            // npcName_short followed directly by the enum name.
            if (string.IsNullOrEmpty(visualName_shortened))
                return npcName_obj;

            return TextObject.Create("staticNPCData/npcName_short" + npc.ToString(), visualName_shortened).ToString();
        }
    }

    [Tooltip("Name of this npc's team in dance battles. Should be plural to work grammatically. If this is left empty 'Team NPCNAME' will be used.")]
    public string teamName;
    public string teamName_obj
    {
        get
        {
            return TextObject.Create("UI_BattlePlanner/customTeamName_" + npc.ToString(), teamName).ToString();
        }
    }

    public CollectableItem[] favouriteItems;

    [Header("Shopping Variables")]
    public CollectableItem[] shoppingPreferredItems;
    public ShoppingItemGroup[] shoppingPreferredGroups;

    public enum ShoppingItemGroup
    {
        None,
        OobletAccessories,
        OobletWands,
        OobletGlasses,
        OobletHats,
        OobletNeckwear,
        OobletShoes,
        OobletFigurines,
        EventItems,
    }

    /// <summary>
    /// Maps each ooblet item group to its localized display name. None and EventItems have no case,
    /// so they log an error and return the literal ERROR.
    /// </summary>
    public static string GetShoppingItemGroupName(ShoppingItemGroup itemGroup)
    {
        switch (itemGroup)
        {
            case ShoppingItemGroup.OobletAccessories:
                return TextObject.Create("MiscDialogue/playerShop_OobletAccessories", "ooblet accessories").ToString();
            case ShoppingItemGroup.OobletWands:
                return TextObject.Create("MiscDialogue/playerShop_OobletWands", "ooblet wands").ToString();
            case ShoppingItemGroup.OobletGlasses:
                return TextObject.Create("MiscDialogue/playerShop_OobletGlasses", "ooblet glasses").ToString();
            case ShoppingItemGroup.OobletHats:
                return TextObject.Create("MiscDialogue/playerShop_OobletHats", "ooblet hats").ToString();
            case ShoppingItemGroup.OobletNeckwear:
                return TextObject.Create("MiscDialogue/playerShop_OobletNeckwear", "ooblet neckwear").ToString();
            case ShoppingItemGroup.OobletShoes:
                return TextObject.Create("MiscDialogue/playerShop_OobletShoes", "ooblet shoes").ToString();
            case ShoppingItemGroup.OobletFigurines:
                return TextObject.Create("MiscDialogue/playerShop_OobletFigurines", "ooblet figurines").ToString();
            default:
                Debug.LogError("no pretty string found for " + itemGroup.ToString());
                return "ERROR";
        }
    }

    [Header("Defaults")]
    public NPCStatus.DialogueRunningMode defaultRunningMode;
    public NPCSchedule[] defaultSchedules;
    public enum NPCScheduleCondition
    {
        none, mimpinsIsOpen, mossproutsIsOpen, frunbunsIsOpen, townhallIsOpen, 
        scannerTownProjectIsRunning, townHallProjectIsActive, peaksnubsIsOpen,  nullwhere_hiddenNPC , nullwhere_pezbootDefeated,
        creepCultMovedToPortForward,
        portForward_metBrubuh,
        portforward_beatAllGames,
        oobnet_InTower,
        bungleBee_finale,
        tippytop_rhimyTrunkOpen,
        factory_allMachinesFlipped,
        bungleHq_metSvart,
        postScript,
        afterHQ,
        finale, tippyTopTower, celebrate, bungleHq_preServerRoom,
    } 
    public NPCScheduleCondition[] defaultSchedules_conditions;

    public Clubhouse clubhouse;
    public string noClubhouseReason;
    public string noClubhouseReason_obj { get { return TextObject.Create("staticNPCData/noClubhouseReason_" + npc.ToString(), noClubhouseReason).ToString(); } }
    public string[] hankerMessages;
    /// <summary>
    /// hankerMessages is read by position: index 0 is the yes message and index 1 the no message.
    /// Each property returns an empty string when the array is null or too short to hold its entry.
    /// </summary>
    public string hankerMessage_yes { get { if (hankerMessages == null || hankerMessages.Length == 0) return "";  return TextObject.Create("staticNPCData/hankerMessage_yes_" + npc.ToString(), hankerMessages[0]).ToString(); } }
    public string hankerMessage_no { get { if (hankerMessages == null || hankerMessages.Length < 2) return ""; return TextObject.Create("staticNPCData/hankerMessage_no_" + npc.ToString(), hankerMessages[1]).ToString(); } }
    public string stickerMessage;
    public string stickerMessage_obj {
        get {
            // The literal value sticker yields an empty string instead of a localized message.
            if (stickerMessage == "sticker")
                return "";

            return TextObject.Create("staticNPCData/stickerMessage_" + npc.ToString(), stickerMessage).ToString();
        }
    }

    /// <summary>
    /// Picking a reward also logs it as given, so a second call for the same NPC skips it unless it
    /// is evergreen. Returns null when the library has nothing left.
    /// </summary>
    public static StickerRewardLibrary.StickerReward GetFriendshipReward(NPCName whose)
    {
        StickerRewardLibrary.StickerReward r = StickerRewardLibrary.Get().GetStickerReward(whose);
        if (r != null)
            r.IsBeingGiven_LogPlease();
        return r;
    }
    

    public string[] shopAssistMessages;

    public Color[] npcColors;

    public int[] stickersILike;

    public bool livesInBadgetownByDefault;

    /// <summary>
    /// The lines come from NPCLibrary's shared win and lose lists, so every NPC returns the same
    /// set for a given result.
    /// </summary>
    public string[] PostTournamentDialogues(bool win)
    {
        if (!win)
            return NPCLibrary.postTournamentDialogues_lose.ToStrings();

        return NPCLibrary.postTournamentDialogues_win.ToStrings();
    }
    /// <summary>
    /// Prefers the localized custom team name. When that comes back null or empty, the generic team
    /// name template is filled with the NPC's short name.
    /// </summary>
    public string GetTeamName()
    {
        string v = "";
        if (!string.IsNullOrEmpty(teamName_obj))
            v = teamName_obj;
        else
            v = UI_BattlePlanner.teamNameGeneric.ToString(npcNameShort_obj);
        return v;
    }
    public DialogueCollection dialogueCollection;
    [Serializable]
    public class NPCStory
    {
        public type nodeType;
        public enum type
        {
            dialogueGroup, unusedenum, quest
        };
        public DialogueGroup dg;
        public QuestStatus quest;
        public bool evergreen;
        public bool used;

        [TextArea]
        public string dailyoFromText;

        public SendableMailData letter;

        /// <summary>
        /// Dialogue group nodes return the group's reference UUID, or an empty string when no group
        /// is assigned. Quest nodes read the quest data's UUID, and any other node type returns an
        /// empty string.
        /// </summary>
        public string UUID()
        {
            switch (nodeType)
            {
                case type.dialogueGroup:
                    return dg != null ? dg.referenceUUID : "";
                case type.quest:
                    return quest.questData.referenceUUID;
                default: return "";
            }
        }
    }
    

    public bool IsDailyoNPC()
    {
        return defaultRunningMode == NPCStatus.DialogueRunningMode.dailyo;
    }
    public BattleMove_New[] additionalMovesIfApplicable;

    /// <summary>
    /// The index into npcTemplates is the NPCName's integer value, so the template array has to be
    /// ordered to match the enum.
    /// </summary>
    public static StaticNPCData Get(NPCName whose)
    {
        return HelperMonkey.SafeFetch((int)whose, NPCLibrary.Get().npcTemplates);
    }

    /// <summary>
    /// Conditions and schedules are parallel arrays, and a size mismatch throws with the asset's
    /// name. The first entry whose condition holds wins, so order sets priority. For example, with
    /// conditions [mimpinsIsOpen, none], schedule 0 applies once the mimpins project is done and
    /// schedule 1 applies otherwise. If no condition holds, the result is null.
    /// </summary>
    public NPCSchedule GetDefaultSchedule()
    {
        if (defaultSchedules_conditions.Length != defaultSchedules.Length)
            throw new Exception("Schedule misconfiguration, defaultSchedules and defaultSchedules_conditions must have matching sizes. " + name);

        for (int i = 0; i < defaultSchedules.Length; i++)
        {
            if (ScheduleConditionIsMet(defaultSchedules_conditions[i]))
                return defaultSchedules[i];

        }
        return null;
    }
    /// <summary>
    /// Each condition queries current game state on every call; nothing here caches a result.
    /// </summary>
    bool ScheduleConditionIsMet(NPCScheduleCondition cond)
    {
        switch (cond)
        {
            case NPCScheduleCondition.none:
                return true;
            case NPCScheduleCondition.mimpinsIsOpen:
                return TownProjectState.Get(TownProjects.TownProjectTag.mimpins).IsDone();
              // This is always true, whatever state the mossprouts project is in.
              case NPCScheduleCondition.mossproutsIsOpen:
                return true;
            case NPCScheduleCondition.frunbunsIsOpen:
                // The clubhouse also counts as open while the project's custom status is
                // meldaWaiting; peaksnubs does the same with bazilWaiting.
                return TownProjectState.Get(TownProjects.TownProjectTag.frunbuns).IsDone() || TownProjectState.Get(TownProjects.TownProjectTag.frunbuns).CustomStatus() == "meldaWaiting";
            case NPCScheduleCondition.peaksnubsIsOpen:
                return TownProjectState.Get(TownProjects.TownProjectTag.peaksnubs).IsDone() || TownProjectState.Get(TownProjects.TownProjectTag.peaksnubs).CustomStatus() == "bazilWaiting";
            case NPCScheduleCondition.townhallIsOpen:
                return TownProjectState.Get(TownProjects.TownProjectTag.openTownHall).IsDone();
            case NPCScheduleCondition.scannerTownProjectIsRunning:
                return TownProjectState.Get(TownProjects.TownProjectTag.scanner).IsRunning();
            case NPCScheduleCondition.townHallProjectIsActive:
                return TownProjectState.Get(TownProjects.TownProjectTag.openTownHall).IsActive();
            case NPCScheduleCondition.nullwhere_hiddenNPC:
                // This is the only condition that depends on which NPC is asking, and it passes
                // this template's npc.
                return EventChain_NullwhereTrail3.NPCShouldBeHidden(npc);
            case NPCScheduleCondition.nullwhere_pezbootDefeated:
                return EventChain_NullwhereTrail3.DefeatedPezboot();

            case NPCScheduleCondition.creepCultMovedToPortForward:
                return EventChain_NullwhereTrail3.CreepCultMoved();
            case NPCScheduleCondition.portForward_metBrubuh:
                return EventChain_PortForward.ScheduleCondition_MetBrubuh();
            case NPCScheduleCondition.portforward_beatAllGames:
                return EventChain_PortForward.ScheduleCondition_BeatAllGames();
            case NPCScheduleCondition.oobnet_InTower:
                return EventChain_Oobnet.NPCSShouldBeInTower();
            case NPCScheduleCondition.bungleBee_finale:
                // Uses the non-short-circuit &, so all three chains are always queried. The
                // condition holds only when every one of them reports its NPCs hidden.
                return  EventChain_Oobnet.NPCSShouldBeHidden() &
                        EventChain_BungleMine.NPCSShouldBeHidden() &
                        EventChain_BungleHQ.NPCSShouldBeHidden();
            case NPCScheduleCondition.tippytop_rhimyTrunkOpen:
                // Compares event states by their enum order, so any state declared at or after
                // rhimyTrunkOpen counts.
                return (int)EventChain_TippyTop.GetES() >= (int)EventChain_TippyTop.EventState.rhimyTrunkOpen;
            case NPCScheduleCondition.factory_allMachinesFlipped:
                return EventChain_BungleFactory.MachinesFlipped();
            case NPCScheduleCondition.bungleHq_metSvart:
                return EventChain_BungleHQ.MetScart();
            case NPCScheduleCondition.postScript:
                // postScript starts at celebration and finale ends just before it, so the two
                // conditions never hold at the same time.
                return (int)EventChain_StoryFinale.GetES() >= (int)EventChain_StoryFinale.EventState.celebration;
            case NPCScheduleCondition.afterHQ:
                // Strictly between none and done, so neither endpoint counts.
                return (int)EventChain_AfterHq.GetES() > (int)EventChain_AfterHq.EventState.none && (int)EventChain_AfterHq.GetES() < (int)EventChain_AfterHq.EventState.done;
            case NPCScheduleCondition.finale:
                return (int)EventChain_StoryFinale.GetES() > (int)EventChain_StoryFinale.EventState.none && (int)EventChain_StoryFinale.GetES() < (int)EventChain_StoryFinale.EventState.celebration;
            case NPCScheduleCondition.tippyTopTower:
                return TownProjectState.Get(TownProjects.TownProjectTag.tippyTopTower).Status == TownProjects.TownProjectStatus.available;
            case NPCScheduleCondition.celebrate:
                return EventChain_BadgetownDay.NPCsShouldCelebrate();
            case NPCScheduleCondition.bungleHq_preServerRoom:
                // The comparison is inclusive, so the serverRoom state itself still counts.
                return (int)EventChain_BungleHQ.GetES() <= (int)EventChain_BungleHQ.EventState.serverRoom;
            default:
                // Reached only for values outside the declared conditions, which then never match.
                return false;
        }
    }

    /// <summary>
    /// Reads every localized property of each non-null template and discards the strings, so each
    /// TextObject lookup runs once for every NPC.
    /// </summary>
    internal static void LocalizeEverything()
    {
        for (int i = 0; i < NPCLibrary.Get().npcTemplates.Length; i++)
        {
            StaticNPCData s = NPCLibrary.Get().npcTemplates[i];
            if (s == null)
                continue;

            string discard;

            discard = s.npcName_obj;
            discard = s.npcNameShort_obj;
            discard = s.noClubhouseReason_obj;
            discard = s.stickerMessage_obj;
            discard = s.teamName_obj;
            discard = s.hankerMessage_no;
            discard = s.hankerMessage_yes;
        }
    }
}
