/*
 * Serialized store of quest data reached through DataLibrary. It holds story and clubhouse quest
 * references, scheduled and holiday mail, town project indicator prefabs, daily and random quest
 * templates, and Plenny's tier settings. It also provides a guarded check that the game is playing
 * with services initialised, formats player goal descriptions from two string tables, and turns
 * Plenny's shop name keys into localised strings.
 */
using LaundryBear;
using UnityEngine;
using static NumberLibrary;

public class QuestLibrary : ScriptableObject
{
    /// <summary>
    /// False in the editor outside play mode. During play it is true only when ServiceLocator
    /// reports INITIALIZED, and any exception while asking counts as not running.
    /// </summary>
    public static bool servicesAndGameRunning
    {
        get
        {
            if (!Application.isPlaying)
                return false;

            var running = false;
            try
            {
                running = ServiceLocator.IsInitialized == ServiceLocator.ServiceInitializationStatus.INITIALIZED;
            }
            catch
            {
                running = false;
            }
            return running;

        }
    }
    public static QuestLibrary Get()
    {
        return DataLibrary.Get().questLibrary;
    }

    public WildlandsSystemLibrary wildlandsSystemLibrary;
    
    public QuestStatus questBoardQuestHelper;
    public QuestStatus questBoardPlusQuestHelper;
    public QuestStatus worldUnlockQuestHelper;
    //---------------------------------------------------
    //------------------STORY QUESTS---------------------
    //---------------------------------------------------

    public bool header_oldIntro;

    public bool header_iDontKnowWhatThisIs;
    public GameObject clubhouseJoinInteractors;

    public bool header_newIntro;
    public QuestStatus intro_talkToThree;
    public QuestStatus intro_goToFarm;

    public bool header_mamoonia;
    public QuestStatus mamoonia_beanjuiceQuest;
    public QuestStatus mamoonia_fetchKeycaps;
    public QuestStatus mamoonia_returnKeycaps;
    public QuestStatus mamoonia_turnLever;
    public QuestStatus mamoonia_badgetownTower;

    public bool header_misc;
    public QuestStatus[] paxDemo_quests;
    public QuestStatus[] portforward_quests;
    //---------------------------------------------------
    //------------------BOARD QUESTS---------------------
    //---------------------------------------------------
    public ColourPairing[] questColours;
    public ColourPairing[] questTierColours;
    public string[] playerLevel_actionDescriptions;
    public string[] playerLevel_statDescriptions;
    /// <summary>
    /// When b is set, the stat table indexed by st is used; otherwise the action table indexed by
    /// ev. Every % is replaced with t, and addIndex appends the index that was used. Example: b
    /// true, st 2, t 10 and a stat text "Own % items" gives "Own 10 items (2)". An index outside
    /// the chosen table throws.
    /// </summary>
    public string GetPlayerGoalDescription(bool b, int ev, int st, int t, bool addIndex = false)
    {
        var n = "";
        if (addIndex)
        {
            n = (b) ? st.ToString() : ev.ToString();
            n = " (" + n + ")";
        }
        if (b)
        {
            return playerLevel_statDescriptions[st].Replace("%", t.ToString()) + n;
        }
        else
        {
            return playerLevel_actionDescriptions[ev].Replace("%", t.ToString()) + n;
        }
    }


    public GameObject townProjectIndicator;
    public GameObject townProjectIndicator2;
    public GameObject townProjectIndicator3;
    public GameObject townProjectIndicator2_locked;
    public GameObject townProjectIndicator2_balloon_purple;
    public GameObject townProjectIndicator2_balloon_red;
    public GameObject townProjectIndicator2_balloon_yellow;
    public GameObject townProjectIndicator2_balloon_grey;
    public GameObject townProjectIndicator2_balloon_pink;

    public SendableMailData scheduledMail_day2;
    public SendableMailData scheduledMail_day2b;
    public SendableMailData scheduledMail_day3a;
    public SendableMailData scheduledMail_day3b;
    public SendableMailData scheduledMail_day5c;
    public SendableMailData scheduledMail_speedyGrow;
    public SendableMailData scheduledMail_day4;
    public SendableMailData scheduledMail_day5;
    public SendableMailData scheduledMail_day5b;
    public SendableMailData scheduledMail_day6;
    public SendableMailData scheduledMail_day7;
    public SendableMailData scheduledMail_day7b;
    public SendableMailData scheduledMail_day8;
    public SendableMailData scheduledMail_day9;
    public SendableMailData scheduledMail_day10;
    public SendableMailData scheduledMail_day10b;
    public SendableMailData scheduledMail_day12;
    public SendableMailData scheduledMail_day15;
    public SendableMailData scheduledMail_day20;
    public SendableMailData scheduledMail_snowDay;
    public SendableMailData scheduledMail_badgetownBirthday;

    //holiday events mail
    public SendableMailData gleamyGraveMail;
    public SendableMailData halloweenMail;
    public SendableMailData wildlandsMail;
    public SendableMailData oobmobileMail;

    public bool header_clubhouseQuests;

    public GameObject[] depositBoxes;

    public QuestStatus[] frunbuns_clubhouseQuests;
    public QuestStatus[] mossprouts_clubhouseQuests;
    public QuestStatus[] peaksnubs_clubhouseQuests;
    public QuestStatus[] mimpins_clubhouseQuests;

    public bool header_dailyQuests;
    public DailyChallengeTemplate[] dailyChallengeTemplates;
    public QuestStatus dailyChallengeQuestTemplate;
    public ClubhouseRngQuestTemplate[] clubhouseRngTemplates;
    public QuestStatus clubhouseRngQuestTemplate;

    //---------------------------------------------------
    //--------------PLENNY'S / PLENNY'S +----------------
    //---------------------------------------------------
    public bool header_plennysQuests;
    public int plennysQuestsPerTier = 4;
    public int plennysAcceptQuestStartNum = 1;
    public int plennysAcceptQuestPerTier = 1;
    [Header("Normal Plenny's")]
    public float[] plennysTierPrecentages;
    public CollectableItem[] plennysItems_tier1;
    public CollectableItem[] plennysItems_tier2;
    public CollectableItem[] plennysItems_tier3;
    public CollectableItem[] plennysItems_tier4;


    public int plennysPlusQuestsPerTier = 4;
    public int plennysPlusAcceptQuestStartNum = 1;
    public int plennysPlusAcceptQuestPerTier = 1;
    [Header("Plenny's Plus")]
    public float[] plennysPlusTierPrecentages;
    public CollectableItem[] plennysPlusItems_tier1;
    public CollectableItem[] plennysPlusItems_tier2;
    public CollectableItem[] plennysPlusItems_tier3;
    public CollectableItem[] plennysPlusItems_tier4;


    [Header("Shop Names")]
    public string[] plennyShopNames;

    public string[] plennysShopNames_obj
    {
        get
        {
            // Rebuilt on every read: each name becomes a text object under the
            // UI_Quests/plennysShopNames_ prefix and is then turned back into a string.
            return TextObject.CreateArray("UI_Quests/plennysShopNames_", plennyShopNames).ToStrings();
        }
    }

    public string[] plennyPlusAdditionalNames;

    public string[] plennyPlusAdditionalNames_obj
    {
        get
        {
            // Works like plennysShopNames_obj, but uses the Plenny's Plus additional-names prefix.
            return TextObject.CreateArray("UI_Quests/plennysPlusAdditionalShopNames_", plennyPlusAdditionalNames).ToStrings();
        }
    }
}
