/*
 * Runs the game clock, weather, game state and scene changes. Update calls Ticker, which calls
 * Tick at a fixed interval. Tick advances a fractional minute counter, passes whole-minute ticks
 * to the world, farm, inventory, ooblet and quest managers, and calls NewDay at 1440, which rolls
 * the yesterday/today/tomorrow weather tags and notifies the day-based managers. A scene change
 * runs through BeginLoadScene, a fade to black, LoadScene, LoadSceneRoutine, EndLoadScene and
 * CompleteLoadScene, and every step reads the single pending sceneTransition, which is cleared
 * when the load finishes. Static date helpers decide seasonal content from the real or overridden
 * calendar, and sleeping fast-forwards the clock with forced ticks.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using LaundryBear;
using static LaundryBear.ServiceLocator;

using OobSave;

using Random = UnityEngine.Random;
using UnityEngine.SceneManagement;
using UnityEngine.ResourceManagement.ResourceProviders;

using Steamworks;


/// <summary>
/// Registered as a service but stays short of INITIALIZED until the ServiceLocator raises
/// ManagersInitializedEvent; Update and Ticker do nothing before then. Saving passes the instance
/// to GameManager_Save.
/// </summary>
public class GameManager : ServiceSingleton<GameManager>, IService, SaveableClass
{
    #region singleton
    public string Name => "Game Manager";
    public ServiceInitializationStatus InitializationStatus { get; private set; } = ServiceInitializationStatus.NOT_INITIALIZED;
    #endregion
    
    #region service
    /// <summary>
    /// Only subscribes to the all-managers event and marks the service as initializing. The real
    /// setup waits for OnManagersInitialized, because OnSceneLoaded needs the UIManager to exist.
    /// </summary>
    public IEnumerator Initialize()
    {
        ServiceLocator.ManagersInitializedEvent += OnManagersInitialized;

        InitializationStatus = ServiceInitializationStatus.INITIALIZING;

        yield break;
    }
    #endregion

    public void OnManagersInitialized()
    {
        // Calls the scene-loaded handler by hand for the scene that is already active, because the
        // sceneLoaded subscription made in Start only reports scenes loaded later.
        OnSceneLoaded(SceneManager.GetActiveScene(), LoadSceneMode.Single);
        
        Cursor.visible = false;

        InitializationStatus = ServiceInitializationStatus.INITIALIZED;
    }

    /// <summary>
    /// After a save loads, any of the three current weather tags still at unknown is replaced by
    /// sunny, so weather checks and the day roll start from a real weather.
    /// </summary>
    public void OnLoad()
    {
        if(todayTag == DayTag.unknown)
            todayTag = DayTag.sunny;
        if(yesterdayTag == DayTag.unknown)
            yesterdayTag = DayTag.sunny;
        if(tomorrowTag == DayTag.unknown)
            tomorrowTag = DayTag.sunny;
    }

    [Space(20)]
    #region main time and weather
    public float normalTimeScale = 1;

    /// <summary>
    /// When set, Update no longer chooses between spedTimeScale and normalTimeScale, and
    /// desiredTimeScale keeps whatever value was last set.
    /// </summary>
    public bool dontChangeTimeScale;
    public bool alwaysFast;
    /// <summary>
    /// Whole minutes since midnight, equal to the floor of ticksAsFloat. It reaches 1440 only
    /// inside Tick, just before NewDay resets it to 0.
    /// </summary>
    public int timeOfDayInTicks;
    /// <summary>
    /// Running total that only adds the per-call change in whole minutes, so it keeps growing
    /// across day rollovers.
    /// </summary>
    public int ticksGameRunning;
    /// <summary>
    /// Last whole minute Tick saw. Starting at -1 makes the very first Tick count as a whole tick.
    /// </summary>
    private int lastWholeTick = -1;
    /// <summary>
    /// Fractional clock that Tick advances by DataLibrary's tickAmount. Any code that sets
    /// timeOfDayInTicks directly (NewDay, TenMinuteLoop, FirstEverDay) sets this as well; otherwise
    /// the next Tick would recompute the minute from the old float.
    /// </summary>
    public float ticksAsFloat;

    /// <summary>
    /// Incremented once per NewDay. RandomDaySchedule allows snow only once it is above 18.
    /// </summary>
    public int day;
    public int overnightSleepCounter;

    [Space(20)]
    public DayTag yesterdayTag;
    public DayTag todayTag;
    public DayTag tomorrowTag;
    /// <summary>
    /// Weather log, newest last. RandomDaySchedule appends to it, HowManyRecentConsecutiveSnowDays
    /// reads it from the end, and SetTodayTag overwrites its last entry.
    /// </summary>
    public List<DayTag> historicalDays;
    #endregion

    #region other date checks
    /// <summary>
    /// Day-of-month cutoff that WinterDate applies in months 12 and 1.
    /// </summary>
    private const int janEndWinter = 10;

    /// <summary>
    /// Decides how heavily snowy days are weighted in RandomDaySchedule: 7 pool entries in winter,
    /// 3 otherwise. Month 11 counts only when the year equals one hardcoded year, and any month
    /// other than 11, 12 and 1 is not winter.
    /// </summary>
    public static bool WinterDate()
    {
        bool winter = false;
        if(Date().Year == 2020)
        {
            winter = true;
        }
        switch(Date().Month){
          case 12:
          case 1:
            if(Date().Day <= janEndWinter)
                return true;
            else
                return false;
          case 11:
            if(winter)
                return true;
            else
                return false;
          default:
            return false;
        }
    }
    /// <summary>
    /// cache mode screws up if seasonal content is toggled on and off
    /// </summary>
    static int halloweenDate_cache = 0;

    #region festive date
    

    /// <summary>
    /// Three-state cache: 0 means not computed yet, 1 means festive, -1 means not festive.
    /// </summary>
    static int festiveDate_cache = 0;
    /// <summary>
    /// Returns false whenever seasonal content is off, before the cache is touched. With useCache,
    /// the calendar check runs once and later cached calls reuse it. Without useCache, the check
    /// runs again and the cache is refreshed, so later cached calls see the newest answer.
    /// </summary>
    public static bool FestiveDate(bool useCache = false)
    {
        if(!SeasonalContentEnabled())
            return false;

        if(useCache)
        {
            if(festiveDate_cache == 0)
                festiveDate_cache = GetFestiveDate() ? 1 : -1;

            return festiveDate_cache == 1;
        }else{   
            festiveDate_cache = GetFestiveDate() ? 1 : -1;
        
            return GetFestiveDate();
        }
    }

    /// <summary>
    /// Raw calendar test with no seasonal-content gate. It accepts all of month 12, days up to 10
    /// of month 1, and day 26 onward of month 11, but only in the year checked by yearRight.
    /// </summary>
    public static bool GetFestiveDate()
    {
            bool yearRight = Date().Year == 2023;

            switch(Date().Month){
            case 12:
                return true;
            case 1:
                if(Date().Day <= 10)
                    return true;
                else
                    return false;
            case 11:
                if(!yearRight) return false;
                return Date().Day >= 26;
            default:
                return false;
            }
    }
    #endregion

    /// <summary>
    /// Every seasonal check reads the date here, so a DATE_OVERRIDE token can fake the calendar.
    /// The override array is read as month, day, year, with the time fixed at 01:01:01; for
    /// example, {12, 5, y} gives day 5 of month 12 in year y. An invalid combination such as month
    /// 13 throws, shows an error tip and falls back to the real clock, as does an array whose
    /// length is not 3. The universal flag only affects that fallback.
    /// </summary>
    public static DateTime Date(bool universal = false)
    {
        if(DebugGUI.TokenFileContains("DATE_OVERRIDE") )
        {
            var overrideVal = DebugGUI.GetDateOverride();

            if(overrideVal.Length == 3)
            {
                try{
                    return new DateTime(overrideVal[2], /*year*/overrideVal[0], /*mo*/overrideVal[1], /*day*/1,/*h*/1, 1);
                }catch(Exception e)
                {
                    ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(e.ToString(), -1);
                }
            }
        }
        
        if(!universal)
            return DateTime.Now;
        
        return DateTime.UtcNow;
    }

    /// <summary>
    /// Three-state flag: 0 means unresolved, 1 means seasonal content is on, -1 means it is off.
    /// </summary>
    public static int seasonalContentDisabled_gm = 0;
    /// <summary>
    /// Treats seasonal content as enabled while user prefs are not loaded yet and leaves the flag
    /// at 0, so the prefs are read on a later call. Once the flag holds 1 or -1, the prefs are not
    /// read here again.
    /// </summary>
    private static bool SeasonalContentEnabled()
    {

        if(seasonalContentDisabled_gm == 0)
        {
            if(!MetaManager.UserPrefsAreLoaded())
            {
                seasonalContentDisabled_gm = 0;
                return true;
            }
            else
            {
                seasonalContentDisabled_gm = MetaManager.I().UserPrefs().seasonalContent ? 1 : -1;
            }
        }
        return seasonalContentDisabled_gm == 1;
    }

    /// <summary>
    /// Uses the same gate and caching scheme as FestiveDate, with halloweenDate_cache.
    /// </summary>
    public static bool HalloweenDate(bool useCache = false)
    {
        if(!SeasonalContentEnabled())
            return false;

        if(useCache)
        {
            if(halloweenDate_cache == 0)
            {
                halloweenDate_cache = GetHalloweenDate() ? 1 : -1;
            }

            return halloweenDate_cache == 1;
        }

        halloweenDate_cache = GetHalloweenDate() ? 1 : -1;
        
        return GetHalloweenDate();
    }
    /// <summary>
    /// Not cached. Month 4 counts from day 18, or from day 17 on Xbox builds, and all of month 5
    /// counts.
    /// </summary>
    public static bool SpringDate()
    {
        if(!SeasonalContentEnabled())
            return false;
        switch(Date().Month){
            case 4:
                if(BuildProperties.xbox)
                    return Date().Day >= 17;
                return Date().Day >= 18;
            case 5:
                return true;
            default:
                return false;
        }
    }
    
    /// <summary>
    /// The check is inclusive at both ends, and the end bound is set to 23:59:59 so the whole last
    /// day counts. Both bounds use the year that Date() currently reports.
    /// </summary>
    static bool GetHalloweenDate()
    {
        return Date() >= HalloweenBeginDate() && Date() <= HalloweenEndDate();
    }
    
    /// <summary>
    /// skipping a year would introduce problems if I simply just used date+1 year, so this is the clean way to do it
    /// </summary>
    public static DateTime HalloweenEndDate()
    {
        return new DateTime(Date().Year, 11, 15, 23, 59, 59);
    }
    public static DateTime HalloweenBeginDate()
    {
        return new DateTime(Date().Year, 10, 1, 0, 0, 0);
    }

    /// <summary>
    /// Returns false in every case, so IsHollidayEventDate depends only on the spring, Halloween
    /// and festive checks.
    /// </summary>
    public static bool AnniversaryDate()
    {
        return false;
    }
    /// <summary>
    /// Calls the uncached forms of HalloweenDate and FestiveDate, so every call also refreshes
    /// their caches.
    /// </summary>
    public static bool IsHollidayEventDate()
    {
        return SpringDate() || AnniversaryDate() || HalloweenDate() || FestiveDate();
    }
    #endregion

    /// <summary>
    /// Only normal lets an unforced Tick run. furniturePlacement also counts for
    /// InNormalOrFurniturePlacementState.
    /// </summary>
    public enum GameState
    {
        normal,
        battle,
        dialogue,
        preBattle,
        cutscene,
        nonGame,
        furniturePlacement,
        balloon,
        cutscene_noFrame,
        minigame
    }
    /// <summary>
    /// unknown is the default value. NewDay reads it as "no forced tag", RandomDaySchedule does not
    /// log it, and OnLoad replaces it with sunny.
    /// </summary>
    public enum DayTag
    {
        unknown,
        sunny,
        rainy,
        stormy,
        snowy,
        gleamy,
    }

    #region scene stuff
    /// <summary>
    /// One-shot callbacks: CompleteLoadScene invokes them and then drops every subscriber, so a
    /// handler must subscribe again for each load.
    /// </summary>
    public event SceneLoadDelegate sceneWasLoaded_action;
    public delegate void SceneLoadDelegate();

    #region scene transition logic
    /// <summary>
    /// Can be set only while no load is pending. Assignments are ignored until LoadSceneRoutine
    /// nulls the backing field at the end of a load, so a second request during a transition is
    /// dropped and the first one still drives the load.
    /// </summary>
    public SceneTransition sceneTransition{
        get{
            return _sceneTransition;
        }
        set{
            if(_sceneTransition == null)
                _sceneTransition = value;
        }
    }
    private SceneTransition _sceneTransition;
    #endregion
    #endregion

    #region weather helpers
    /// <summary>
    /// gleamy counts as rain unless includingGleamyRain is false. snowy is not treated as rain.
    /// </summary>
    public bool IsRaining(bool includingGleamyRain = true)
    {
        if(includingGleamyRain && todayTag == DayTag.gleamy)
            return true;
        return todayTag == DayTag.rainy || todayTag == DayTag.stormy;
    }
    public bool IsSnowing()
    {
        return todayTag == DayTag.snowy;
    }
    #endregion

    #region event stuff
    public SceneTag currentScene;
    public bool gameRunning;
    public bool[] eventChains;
    public SystemToggle systemToggle;
    [NonSerialized]
    public TileStuff.TileObject_Furniture currentCoop;
    public List<string> dialogue_replaceThis;
    public List<string> dialogue_withThis;
    #endregion
    /// <summary>
    /// Toggles the scene picker shown by Instance_DebugGUI.
    /// </summary>
    private bool debugScenes = false;

    #region START
    public static bool BuildIsAuth()
    {
        return true;
    }
    #region event chains
    public void CreateEventChains(bool firstTime)
    {
        EventChainHelper.Load(firstTime);
    }
    #endregion
    private void Start()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }
    private void OnEnable()
    {
        // Paired with OnDisable so that a disabled manager stops reacting to the Steam overlay.
        SteamFriends.OnGameOverlayActivated += OnSteamOverlayActivated;
    }
    private void OnDisable()
    {
        SteamFriends.OnGameOverlayActivated -= OnSteamOverlayActivated;
    }
    /// <summary>
    /// Shows the version panel for every scene except the loader scene. Resets normalTimeScale to 1
    /// so a changed scale does not carry into the next scene.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name != "gameLoader")
            ManagerSingleton<UIManager>.I().GetPanel<UI_Version>().Go(scene.name);

        normalTimeScale = 1;
    }
    #endregion

    #region debug & misc
    public SceneTag WhatSceneAreWeIn()
    {
        return currentScene;
    }
    /// <summary>
    /// Static entry point for the debug GUI. It shows a notice box until the singleton exists.
    /// </summary>
    public static void Static_DebugGUI()
    {
        if (ServiceSingleton<GameManager>.instance == null)
        {
            GUILayout.Box("no instance of this class exists yet");
            return;
        }

        ServiceSingleton<GameManager>.instance.Instance_DebugGUI();
    }
    string sceneSearch = "";
    /// <summary>
    /// Lays the scene buttons out in rows of ten: a row opens when s % 10 == 0 and closes when s %
    /// 10 == 9 or at the last entry, so 23 scenes give rows of 10, 10 and 3. Null entries draw no
    /// button but still count toward a row. Legacy scenes are shown red, and while a search is
    /// typed, scenes whose names do not contain it (case-insensitive) turn black.
    /// </summary>
    public void DebugGUI_Scenes()
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label("Scene search:", GUILayout.Width(150));
        sceneSearch = GUILayout.TextField(sceneSearch);
        GUILayout.EndHorizontal();

        SceneInfo[] all = SceneDataLibrary.Get().sceneInfo;

        GUILayout.Space(30);
        for (int s = 0; s < all.Length; s++)
        {
            if (s % 10 == 0)
            {
                GUILayout.BeginHorizontal();
            }

            SceneInfo i = all[s];

            if (i != null)
            {
                string inf = i.sceneTag.ToString();

                string c = SceneDataLibrary.IsLegacyScene(i.sceneTag) ? "red": "white";

                if(!string.IsNullOrEmpty(sceneSearch)){
                    c = inf.ToLower().Contains(sceneSearch.ToLower()) ? c : "black";
                }
                if (GUILayout.Button("<color=[col]>[scene]</color>".Replace("[col]", c).Replace("[scene]", inf)))
                {
                    // Goes through the set-once sceneTransition property, so this has no effect
                    // while a transition is already pending; BeginLoadScene then loads whichever
                    // transition is pending.
                    sceneTransition = new SceneTransition(i.sceneTag, 0, 0.4f, 0.4f, SceneTransition.TravelMode.walk);
                    BeginLoadScene();
                }
            }

            GUILayout.Space(10);

            if (s % 10 == 9 || s == all.Length-1)
            {
                GUILayout.EndHorizontal();
                GUILayout.Space(15);
            }
        }
    }
    /// <summary>
    /// The first snow-days button runs NewDay 300 times, advancing the day and the weather log by
    /// 300. The second sorts historicalDays in place by enum value, which reorders the log that the
    /// snow-streak count reads.
    /// </summary>
    public void Instance_DebugGUI()
    {
        if(GUILayout.Button("check snow days1"))
        {
            for(int ij = 0; ij < 300; ij++)
                this.NewDay();
        }
        if(GUILayout.Button("check snow days2"))
        {
            this.historicalDays.Sort();
        }
        if(GUILayout.Button("check snow days"))
        {
            Debug.Log(this.HowManyRecentConsecutiveSnowDays());
        }
        if(GUILayout.Button("halt time"))
        {
            gameRunning = false;
        }
        if(GUILayout.Button("resume time"))
        {
            gameRunning = true;
        }
        GUILayout.Box("scenes: ");
        if (GUILayout.Button("scenes"))
        {
            debugScenes = !debugScenes;
        }
        if(debugScenes)
        {
            DebugGUI_Scenes();
        }
        
        GUILayout.Box(" ");
        if (GUILayout.Button("11:59pm"))
        {
            SkipToMidnight();
        }
        if (GUILayout.Button("hour++"))
        {
            SkipOneHour();
        }
    }
    /// <summary>
    /// The target wraps at 1440: from 1400 the target is 20, and the loop crosses midnight, which
    /// makes Tick call NewDay. The ticks are forced and skip both NPC schedules and ooblet jobs.
    /// </summary>
    public void SkipOneHour()
    {
        int target = ServiceSingleton<GameManager>.I().timeOfDayInTicks + 60;
        target %= 1440;

        while (ServiceSingleton<GameManager>.I().timeOfDayInTicks != target)
        {
            Tick(true, true, false);
        }
    }
    /// <summary>
    /// Ticks until the clock reads 1439, then runs one more forced tick; Tick calls NewDay once the
    /// clock reaches 1440.
    /// </summary>
    public void SkipToMidnight()
    {
        while (this.timeOfDayInTicks != 1439)
        {
            Tick(true, true, false);
        }
        Tick(true, true, false);
    }
    /// <summary>
    /// Replaces today's weather and rewrites the newest history entry to match, so the snow-streak
    /// count sees the new tag. A null or empty log is started with just this tag.
    /// </summary>
    public void SetTodayTag(DayTag day)
    {
        todayTag = day;

        if(this.historicalDays == null || this.historicalDays.Count == 0)
        {
            this.historicalDays = new List<DayTag>() {day};
        }else{
            this.historicalDays[this.historicalDays.Count-1] = day;
        }
    }
    #endregion

    #region first day stuff
    /// <summary>
    /// Sets day one below the scenario's start day because NewDay increments it; for example,
    /// startDay 1 gives 0 and then 1. gameLoading stays true for the whole setup.
    /// </summary>
    public void FirstEverDay(){
        MetaManager.I().gameLoading = true;

        day = StartingScenario.Get().startDay-1;

            // Touches NPCStatus for every NPCName by casting the indices 0 to count-1, which
            // requires the enum's values to be those consecutive numbers.
            int l = Enum.GetNames(typeof(NPCName)).Length;
            for(int nr = 0; nr < l; nr++)
            {
                NPCStatus.Get((NPCName)nr);
            }
        
        // Forces sunny weather for the first day. NewDay also resets the clock to 0, which is why
        // the scenario's start time is applied further down.
        NewDay(forceDayTag:DayTag.sunny);

        ManagerSingleton<WorldManager>.I().CreateRegionLog(SceneTag.mamoonia);
        ManagerSingleton<WorldManager>.I().CreateRegionLog(SceneTag.nullwhere_legacy);
        ManagerSingleton<WorldManager>.I().CreateRegionLog(SceneTag.peaksnubs);
        ManagerSingleton<WorldManager>.I().CreateRegionLog(SceneTag.colouredSceneB);
        ManagerSingleton<WorldManager>.I().CreateRegionLog(SceneTag.newBadgetown_whitebox);
        ManagerSingleton<WorldManager>.I().CreateRegionLog(SceneTag.portForward);
        ManagerSingleton<WorldManager>.I().CreateRegionLog(SceneTag.pantsabearHill);
        ManagerSingleton<WorldManager>.I().CreateRegionLog(SceneTag.danceBarn);
        ManagerSingleton<WorldManager>.I().CreateRegionLog(SceneTag.mossprouts);
        ManagerSingleton<WorldManager>.I().CreateRegionLog(SceneTag.frunbunsClubhouse);
        ManagerSingleton<WorldManager>.I().CreateRegionLog(SceneTag.playerFarm);
        ManagerSingleton<WorldManager>.I().CreateRegionLog(SceneTag.townhall);
        ManagerSingleton<WorldManager>.I().CreateRegionLog(SceneTag.badgetownTowerRoom);
        ManagerSingleton<WorldManager>.I().CreateRegionLog(SceneTag.testingScene1);
        ManagerSingleton<WorldManager>.I().CreateRegionLog(SceneTag.badgetownWilds);
        ManagerSingleton<WorldManager>.I().CreateRegionLog(SceneTag.nullwhereTrail);
        ManagerSingleton<WorldManager>.I().CreateRegionLog(SceneTag.tippytop);
        ManagerSingleton<WorldManager>.I().CreateRegionLog(SceneTag.bungleMine);
        ManagerSingleton<WorldManager>.I().CreateRegionLog(SceneTag.bungleHQ);
        ManagerSingleton<WorldManager>.I().CreateRegionLog(SceneTag.miniOobletIsland1);

        ManagerSingleton<InventoryManager>.I().money = StartingScenario.Get().money;
        // An empty scenario name keeps the current PlayerName. The value "**randomizeme**" is
        // replaced by a random pick from TextLibrary's randomPlayerNames.
        ManagerSingleton<InventoryManager>.I().PlayerName = StartingScenario.Get().playerName == "" ? ManagerSingleton<InventoryManager>.I().PlayerName : StartingScenario.Get().playerName;
        if(ManagerSingleton<InventoryManager>.I().PlayerName == "**randomizeme**")
            ManagerSingleton<InventoryManager>.I().PlayerName = RandomPlayerName();

        ManagerSingleton<TileStuff.TileManager>.I().PrewarmTiles(SceneTag.playerFarm);
        ManagerSingleton<TileStuff.TileManager>.I().PrewarmTiles(SceneTag.playerHouse);
        ManagerSingleton<TileStuff.TileManager>.I().PrewarmTiles(SceneTag.playerShop);

        StartingScenario.Get().PrePlacedItems();
        StartingScenario.Get().PlacePreExistingPickups();

        ManagerSingleton<WorldManager>.I().GrowNewWildObjects(true);

        ManagerSingleton<InventoryManager>.I().FirstEverDay();

        ManagerSingleton<OobletManager>.I().ForcePlayerOoblets(StartingScenario.Get().starterOoblets);

        // Sets both the float and the integer clock so the next Tick continues from the start
        // time.
        ticksAsFloat = StartingScenario.Get().startTime;
        timeOfDayInTicks = StartingScenario.Get().startTime;

        QuestBoardQuest.NewDay();

        ManagerSingleton<WorldManager>.I().Hanker();

        #region unlocks
        ManagerSingleton<WorldManager>.I().InitializeWorldUnlocksAndTownProjects();
        CraftingRecipe.DayOneAutoUnlock();
        RegionData.DiscoveryItem_Data.DayOne();
        #endregion

        // Resizes the index array to the number of Clubhouse values. Each index from 1 upward is
        // then set to the length of that clubhouse's quest array, one past its last quest; index 0
        // is left as it is.
        if(StartingScenario.Get().completeAllClubhouseQuests)
        {
            
            ManagerSingleton<WorldManager>.I().currentClubhouseQuestIndices = HelperMonkey.ResizeArray<int>(ManagerSingleton<WorldManager>.I().currentClubhouseQuestIndices, Enum.GetNames(typeof(Clubhouse)).Length);

            for(int c = 1; c < ManagerSingleton<WorldManager>.I().currentClubhouseQuestIndices.Length; c++)
            {
                // get clubhouse questboard size, set to that size.
                var clubhouse = ((Clubhouse)c);

                QuestStatus[] questboards = null;
                switch(clubhouse){
                    case Clubhouse.frunbuns:
                        questboards = QuestLibrary.Get().frunbuns_clubhouseQuests;
                        break;
                    case Clubhouse.mossprouts:
                        questboards = QuestLibrary.Get().mossprouts_clubhouseQuests;
                        break;
                    case Clubhouse.mimpins:
                        questboards = QuestLibrary.Get().mimpins_clubhouseQuests;
                        break;
                    case Clubhouse.peaksnubs:
                        questboards = QuestLibrary.Get().peaksnubs_clubhouseQuests;
                        break;
                }

                ManagerSingleton<WorldManager>.I().currentClubhouseQuestIndices[c] = questboards.Length;   
            }
        }
        if(StartingScenario.Get().skipPbhOpeningCutscene)
        {
            EventChain_PantsabearHill.instance.SetES(EventChain_PantsabearHill.EventState.findMissingStatuePieces);
        }
        if(StartingScenario.Get().completeColaTutoralEvents)
        {
            ManagerSingleton<QuestManager>.I().cola_A_state = EventChain_Cola_A.EventState.endChain;
            ManagerSingleton<QuestManager>.I().cola_B_state = EventChain_Cola_B.EventState.endChain;
            ManagerSingleton<QuestManager>.I().cola_C_state = EventChain_Cola_C.EventState.endChain;
            ManagerSingleton<QuestManager>.I().cola_D_state = EventChain_Cola_D.EventState.endChain;
        }

        MetaManager.I().gameLoading = false;
    }

    /// <summary>
    /// Uniform pick over the name list, which must not be empty for the index to be valid.
    /// </summary>
    private string RandomPlayerName()
    {
        var names = TextLibrary.Get().randomPlayerNames;
        return names[UnityEngine.Random.Range(0, names.Length)];
    }

    /// <summary>
    /// Runs amt forced ticks that skip NPC schedules but do tick ooblet jobs. With a tickAmount of
    /// 0.5, for example, 10 calls advance the clock by 5 minutes.
    /// </summary>
    public void FastTickForward(int amt)
    {
        for(int a = 0; a < amt; a++)
            Tick(true, true, true);
    }
    /// <summary>
    /// Ticks until the clock reads time-1, then runs one more tick, using the same forced,
    /// ooblet-ticking mode as FastTickForward.
    /// </summary>
    public void FastTickUntil(int time)  
    {
        while(this.timeOfDayInTicks != time-1)
        {
            Tick(true, true, true);
        }
        Tick(true, true, true);
    }
    #endregion

    #region game state

    public GameState currentState;

    float lastTimeStateChanged;
    float lastTimeModalOpen;
    
    /// <summary>
    /// Static override that lets unforced Tick calls run while a UI modal is open.
    /// </summary>
    public static bool forceAllowTickDespiteModal;
    /// <summary>
    /// Unscaled seconds spent without focus, accumulated in Update. UnscaledFocusTime subtracts it
    /// from total unscaled time to get time spent in focus.
    /// </summary>
    float unfocusedTime = 0;
    [NonSerialized]
    private bool wholeTick;

    bool hasFocus = true;
    public float GetTimeSinceLastStateChange()
    {
        return Time.unscaledTime - this.lastTimeStateChanged;
    }
    /// <summary>
    /// Update refreshes lastTimeModalOpen on every frame a modal is open, so this stays near zero
    /// while one is open and counts up after it closes.
    /// </summary>
    public float GetTimeSinceModalOpen()
    {
        return Time.unscaledTime - this.lastTimeModalOpen;
    }

    private void OnApplicationFocus(bool focus)
    {
        this.hasFocus = focus;
    }

    float UnscaledFocusTime()
    {
        return Time.unscaledTime - this.unfocusedTime;
    }
    /// <summary>
    /// A request for the current state is dropped before any delay is scheduled. Delays over 0.01 s
    /// wait in real time, so a time scale of 0 does not stall them, and the same-state check runs
    /// again when the delay ends. lastTimeStateChanged only moves on an actual change.
    /// </summary>
    public void TransitionState(GameState to, float delay = 0)
    {
        if(to == this.currentState)
            return;

        Debug.Log("<color=yellow>"+to.ToString()+"</color>");

        if(delay > 0.01f)
        {
            StartCoroutine(TransitionState_Delay(to, delay));
            return;
        }
        this.currentState = to;
        this.lastTimeStateChanged = Time.unscaledTime;
    }
    public void GoToNormalState()
    {
        TransitionState(GameState.normal, 0);
    }
    IEnumerator TransitionState_Delay(GameState to, float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        TransitionState(to, 0);
    }
    public bool InNormalState()
    {
        return this.currentState == GameState.normal;
    }
    public static bool NotNormalState()
    {
        return ServiceSingleton<GameManager>.I().InNormalState() == false;
    }
    public bool InNormalOrFurniturePlacementState()
    {
        return this.currentState == GameState.normal || this.currentState == GameState.furniturePlacement;
    }
    #endregion

    #region helpers

    #region weather
    /// <summary>
    /// Walks historicalDays from newest to oldest and stops at the first entry that is not snowy:
    /// [sunny, snowy, snowy] gives 2, and [snowy, sunny] gives 0.
    /// </summary>
    int HowManyRecentConsecutiveSnowDays()
    {
        int amt = 0;

        for(int i = 0; i < historicalDays.Count; i++)
        {
            if(historicalDays[historicalDays.Count-(i+1)] == DayTag.snowy)
            {
                amt ++;
            }else{
                return amt;
            }
        }
        return amt;
    }
    /// <summary>
    /// After exactly one snowy day, snow continues for certain. After two, it continues half the
    /// time. With zero, or three or more, the caller falls back to the weighted pool.
    /// </summary>
    bool SnowChain()
    {
        var snowDays = HowManyRecentConsecutiveSnowDays();

        if( snowDays == 1)
            return true;
        if( snowDays == 2)
        if(HelperMonkey.PercentBasedChance(50, 100))
            return true;
        
        return false;
    }
    /// <summary>
    /// Logs dayPrior before picking, so the snow-streak count includes it. The pool holds 81 sunny,
    /// 13 rainy and 6 stormy entries (100 in total), plus snowy entries only after day 18: 7 in
    /// winter, 3 otherwise. For example, day 20 in winter gives 107 entries and a 7/107 chance of
    /// snow. After a rainy or stormy day both wet tags are removed, leaving 81 sunny plus any
    /// snowy, so this method does not pick rain or storm right after one.
    /// </summary>
    DayTag RandomDaySchedule(DayTag dayPrior)
    {
        if(this.historicalDays == null)
        {
            this.historicalDays = new List<DayTag>();
        }

        if(dayPrior != DayTag.unknown)
        {
            this.historicalDays.Add(dayPrior);
        }

        bool snowy = day > 18;

        if(snowy)
            if(SnowChain())
                return DayTag.snowy;
        
        List<DayTag> pool = new List<DayTag>();

        for(int i = 0; i < 81; i++)
        {
            pool.Add(DayTag.sunny);
        }
        for(int i = 0; i < 13; i++)
        {
            pool.Add(DayTag.rainy);
        }
        for(int i = 0; i < 6; i++)
        {
            pool.Add(DayTag.stormy);
        }

        bool winter = WinterDate();

        for(int i = 0; i < (winter?7:3); i++)
        {
            if(snowy)
                pool.Add(DayTag.snowy);
        }
        
        if(dayPrior == DayTag.rainy || dayPrior == DayTag.stormy)
        {
            pool.RemoveAll(IsRainyOrStormy);
        }
        
        return pool[UnityEngine.Random.Range(0, pool.Count)];
    }
    bool IsRainyOrStormy(DayTag tag)
    {
        return tag == DayTag.rainy || tag == DayTag.stormy;
    }
    #endregion

    /// <summary>
    /// Ticks are minutes, so 1260 is 21:00. Night also covers times before 06:00, or before 05:00
    /// with earlyNight; for example, 330 (05:30) is night normally but not with earlyNight.
    /// </summary>
    public bool IsNight(bool earlyNight = false)
    {
        if (this.timeOfDayInTicks >= 1260)
            return true;

        //or is after 5(6) am
        if(this.timeOfDayInTicks < ((earlyNight? 5:6)*60))
            return true;

        return false;
    }
    #endregion

    #region tick
    /// <summary>
    /// Forced tick that runs NPC schedules and ooblet jobs and ignores the running, state and modal
    /// checks.
    /// </summary>
    public void OneTick()
    {
        this.Tick(true, false, false);
    }
    /// <summary>
    /// Does nothing outside the game meta-state. Unforced calls also need gameRunning, the normal
    /// state and no open modal (unless forceAllowTickDespiteModal is set).
    /// </summary>
    private void Tick(bool forceTickRegardlessOfState, bool dontTickNPCSchedules, bool doTickOobletJobs = true)
    {
        if(MetaManager.I().state != MetaManager.MetaManagerState.game)
            return;

        if(!forceTickRegardlessOfState)
        {
            if (!gameRunning)
                return;

            if (this.InNormalState() == false)
                return;

            if (ManagerSingleton<UIManager>.I().modalOpen && !forceAllowTickDespiteModal)
                return;
        }
        
        this.wholeTick = false;

        int delta = this.timeOfDayInTicks;
        ticksAsFloat += DataLibrary.Get().tickAmount;
        this.timeOfDayInTicks = Mathf.FloorToInt(ticksAsFloat);
        delta = this.timeOfDayInTicks - delta;
        ticksGameRunning += delta;

        // If tickAmount were 0.25, the minute would change on every fourth call, and only that
        // call would be a whole tick that updates world items, the farm, ambience and energy. The
        // ooblet, inventory, world and quest ticks run on every call and receive the flag.
        if (this.timeOfDayInTicks != lastWholeTick)
        {
            this.wholeTick = true;
            this.lastWholeTick = this.timeOfDayInTicks;
        }

        // The ten-minute loop runs before the midnight check, so it can pull the clock back before
        // a rollover happens.
        if(specialFeature_tenMinuteLoop)
        {
            TenMinuteLoop();
        }

        // NewDay resets both clocks to 0. The whole-tick work below still passes lastWholeTick,
        // which holds the value from before the reset.
        if (this.timeOfDayInTicks >= 1440)
        {
            NewDay(DayTag.unknown);
        }

        if (this.wholeTick)
        {
            // Manager ticks wrapped in try blocks report a failure and let the rest of Tick
            // continue.
            try
            {
                ManagerSingleton<WorldItemManager>.I().Tick(this.lastWholeTick);
            }
            catch (Exception e)
            {
                OobletsExceptionDisplayer.OobletsException("couldn't tick world items", e);
            }

            if (!specialFeature_pauseFarmProgress)
            {
                try
                {
                    ManagerSingleton<TileStuff.TileManager>.I().Tick(this.lastWholeTick);
                }
                catch (Exception e)
                {
                    OobletsExceptionDisplayer.OobletsException("couldn't tick farm", e);
                }
            }
            
            // Ambience receives 2 at night and 1 by day.
            ManagerSingleton<AmbienceManager>.I().RefreshTimeOfDay(this.IsNight() ? 2 : 1);
            ManagerSingleton<InventoryManager>.I().EnergyTick();
        }

        #region ooblet jobs
        // Ooblet jobs are skipped when no OobletManager exists, when the caller opts out, or while
        // farm progress is paused.
        if(ManagerSingleton<OobletManager>.HasInstance)
            if (doTickOobletJobs && !specialFeature_pauseFarmProgress)
                ManagerSingleton<OobletManager>.I().Tick(this.wholeTick, this.timeOfDayInTicks);
        #endregion
        #region inventory ee per tick
        if(ManagerSingleton<InventoryManager>.HasInstance)
            ManagerSingleton<InventoryManager>.I().Tick(this.wholeTick);
        #endregion

        
        try
        {
            // The second argument turns NPC schedule ticking off when dontTickNPCSchedules is set.
            ManagerSingleton<WorldManager>.I().Tick(this.wholeTick, !dontTickNPCSchedules);
        }
        catch (Exception e)
        {
            OobletsExceptionDisplayer.OobletsException("couldn't tick World", e);
        }

        ManagerSingleton<QuestManager>.I().Tick();
    }

    /// <summary>
    /// When set, Tick calls TenMinuteLoop every time so the clock stays inside the window starting
    /// at specialFeature_tenMinuteLoopFrom. BeginSleepTil clears it.
    /// </summary>
    public bool specialFeature_tenMinuteLoop;
    public int specialFeature_tenMinuteLoopFrom;
    public bool specialFeature_balloonCallerDisabled;
    public bool specialFeature_lockMeedsSeeds;
    public bool specialFeature_cannotFleeBattle;
    public bool specialFeature_disableMerchants;
    public bool specialFeature_disableFarming;
    public bool specialFeature_doNotAlertQuests;
    /// <summary>
    /// While set, Tick skips the farm tile tick and the ooblet jobs.
    /// </summary>
    public bool specialFeature_pauseFarmProgress;

    public bool eventOccured_wishiesSplained = false;

    public const int validityRange = 28;

    /// <summary>
    /// Keeps the clock between from and from+10: with from = 600, reaching 611 snaps back to 600,
    /// and any time before 600 jumps forward to 600. ticksAsFloat is set too, so the next Tick
    /// builds on the snapped value.
    /// </summary>
    public void TenMinuteLoop()
    {
        int end = specialFeature_tenMinuteLoopFrom+10;
        int begin = specialFeature_tenMinuteLoopFrom;

        if(this.timeOfDayInTicks > end)
        {
            this.timeOfDayInTicks = begin;
            this.ticksAsFloat = this.timeOfDayInTicks;
            return;
        }
        if(this.timeOfDayInTicks < begin)
        {
            this.timeOfDayInTicks = begin;
            this.ticksAsFloat = this.timeOfDayInTicks;
            return;
        }
    }

    /// <summary>
    /// The tag passed to WorldEventChain is the forced tag if there is one; otherwise it is the
    /// stored tomorrow, which is the weather the new day is about to take.
    /// </summary>
    public void NewDay(DayTag forceDayTag = DayTag.unknown)
    {
        this.ticksAsFloat = 0;
        this.timeOfDayInTicks = 0;
        this.day++;

        DayTag tomorrowLocal = forceDayTag == DayTag.unknown? this.tomorrowTag: forceDayTag;

        #region weather events
        WorldEventChain.NewDay(this.day, tomorrowLocal);
        #endregion

        // Tags shift yesterday from today and today from tomorrow, with today replaced by the
        // forced tag when one is given. In both branches the old tomorrow is the tag
        // RandomDaySchedule logs into historicalDays.
        if(forceDayTag == DayTag.unknown)
        {
            DayTag oldTomorrow = this.tomorrowTag;
            this.yesterdayTag = this.todayTag;
            this.todayTag = this.tomorrowTag;
            this.tomorrowTag = RandomDaySchedule(oldTomorrow);
        }else{
            DayTag oldTomorrow = this.tomorrowTag;
            
            this.yesterdayTag = this.todayTag;
            this.todayTag = forceDayTag;
            this.tomorrowTag = RandomDaySchedule(oldTomorrow);
        }

        // Lighting is refreshed only if a LightingSystem exists in the loaded scene.
        var ls = GameObject.FindObjectOfType<LightingSystem>();
        if(ls != null)
            ls.FetchAppropriateLightingSettings();

        // The day-based managers are notified after the weather has rolled, so TileManager and
        // Statistics receive the new todayTag.
        ManagerSingleton<ShopManager>.I().NewDay();
        ManagerSingleton<PlayerShopManager>.I().NewDay(day);
        ManagerSingleton<WorldManager>.I().NewDay(day);
        ManagerSingleton<TileStuff.TileManager>.I().NewDay(this.todayTag);
        ManagerSingleton<Stats.Statistics>.I().NewDay(this.todayTag);
    }

    /// <summary>
    /// 720 ticks (noon) gives 0.5.
    /// </summary>
    public float TimeAsPercentage()
    {
        return this.timeOfDayInTicks * 1f / 1440f;
    }

    /// <summary>
    /// Stops Ticker from running unforced ticks. Forced ticks from sleep and the skip helpers still
    /// run.
    /// </summary>
    public bool regularTickSuspended = false;
    float lastTick = 0;
    private const bool disablefifo = true;
    public const bool includeGimble = false;
    /// <summary>
    /// Paced by scaled Time.time, so a higher time scale also speeds up the game clock. Debug speed
    /// uses a 0.1 s interval instead of DataLibrary's timeBetweenTicks. Runs at most one Tick per
    /// frame.
    /// </summary>
    public void Ticker()
    {
        if(InitializationStatus != ServiceInitializationStatus.INITIALIZED)
            return;

        if(regularTickSuspended)
            return;

        bool debugSpeed = ManagerSingleton<InputController>.I().DebugSpeedGame();

        if (Time.time >= lastTick + (debugSpeed? 0.1f : DataLibrary.Get().timeBetweenTicks))
        {
            this.Tick(false, false);
            lastTick = Time.time;
        }
    }
    #endregion

    #region time scale
    [NonSerialized]
    public float desiredTimeScale = 1;
    #endregion

    public const float spedTimeScale = 2.5f;
    /// <summary>
    /// Opens the pause menu when the Steam overlay appears during normal play with no modal already
    /// open.
    /// </summary>
    void OnSteamOverlayActivated(bool active)
    {
        if (active && InNormalState() && !ManagerSingleton<UIManager>.I().modalOpen)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_PauseMenu>();
        }
    }
    private void Update()
    {
        if(InitializationStatus != ServiceInitializationStatus.INITIALIZED)
        {
            return;
        }
        // Refreshed every frame a modal is open, which is what GetTimeSinceModalOpen measures
        // from.
        if(ManagerSingleton<UIManager>.HasInstance && ManagerSingleton<UIManager>.I().modalOpen)
        {
            this.lastTimeModalOpen = Time.unscaledTime;
        }

        this.Ticker();

        // While gameRunning and dontChangeTimeScale is not set, the target scale is spedTimeScale
        // under debug speed or alwaysFast, and normalTimeScale otherwise.
        if (!dontChangeTimeScale && gameRunning)
        {
            if (ManagerSingleton<InputController>.I().DebugSpeedGame() || alwaysFast)
            {
                SetDesiredTimeScale(spedTimeScale);
            }
            else
            {
                SetDesiredTimeScale(normalTimeScale);
            }
        }
        float unscaledDeltaTime = Time.unscaledDeltaTime;
        LightingSystem.UpdateGlobalShaderDeltaTime();

        // Eases Time.timeScale toward the target using unscaled time, so the easing still works
        // when the scale is near 0. At 60 fps each frame closes about 8% of the remaining gap.
        Time.timeScale = Mathf.Lerp(Time.timeScale, desiredTimeScale, unscaledDeltaTime * 5);

        // Eases the xray material colour toward the clearsight colour in the normal state with
        // clearsight enabled, and toward black otherwise.
        DataLibrary.Get().xrayMat.color = Color.Lerp(DataLibrary.Get().xrayMat.color, this.currentState == GameState.normal && DeveloperSettings.Get().clearsightEnabled ? GraphicsLibrary.Get().clearsightColor : Color.black, Time.unscaledDeltaTime * 10);

        if(!this.hasFocus)
        {
            unfocusedTime += unscaledDeltaTime;
        }
    }

    public void SetDesiredTimeScale(float to)
    {
        this.desiredTimeScale = to;
    }
    #region scene overarch
    /// <summary>
    /// Does nothing when no transition is pending. The fade to black receives LoadScene as its
    /// completion callback, so the scene load starts after the fade.
    /// </summary>
    public void BeginLoadScene()
    {
        try
        {
            if (sceneTransition == null)
            {
                return;
            }

            FadeInFadeOut.I().FadeToBlack(sceneTransition._fifoTime,/*timeDelay*/ 0, sceneTransition.fadeMode, LoadScene);

            // Ambience is looked up by scene tag, or by scene name when the tag is notApplicable.
            var sceneStuff = sceneTransition._sceneTag == SceneTag.notApplicable ? AudioLibrary.Get().GetAmbienceFor(sceneTransition._scene) : AudioLibrary.Get().GetAmbienceFor(sceneTransition._sceneTag);

            if(sceneTransition.doPlayMusic)
            {
                AudioStuffForSceneChangedWhenCan(sceneStuff);
            }
            

            SceneTransition.TravelMode mode = sceneTransition._modeOfTravel;

            // Walk transitions set ForceMoveStraight(true) on the player here, and
            // EndLoadScene_Walk sets it back to false on arrival.
            if(Player.HasInstance && mode == SceneTransition.TravelMode.walk)
            {
                Player.instance.ForceMoveStraight(true);
            }
        }
        catch (Exception e)
        {
            DebugGUI.OobletsException("something went wrong in Begin Load Scene", e);
        }
    }

    void AudioStuffForSceneChangedWhenCan(AudioLibrary.AmbientAudioProperties sceneStuff)
    {
        StartCoroutine(AudioStuffForSceneChangedWhenCan_Routine(sceneStuff));
    }
    /// <summary>
    /// Waits until the screen is fully black and user prefs are loaded, plus one more frame, before
    /// switching music and ambience, so the audio change happens behind the fade.
    /// </summary>
    IEnumerator AudioStuffForSceneChangedWhenCan_Routine(AudioLibrary.AmbientAudioProperties sceneStuff)
    {
        while (!FadeInFadeOut.TotallyBlack())
        {
            yield return null;
        }

        while (!MetaManager.UserPrefsAreLoaded())
        {
            yield return null;
        }

        yield return null;

        MusicTag music = sceneStuff.RandomMusicBecauseSceneChanged();

        float noFadeIn = ManagerSingleton<MusicManager>.I().NoFadeInIfMusicProgressIsZero(music, 1);

        ManagerSingleton<MusicManager>.I().TransitionToThisMusic(music,1, noFadeIn, 0.5f);
        ManagerSingleton<AmbienceManager>.I().PlayAmbience(sceneStuff.GetAmbienceNow(this.todayTag, this.IsNight()));

        yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// Marks the fade as waiting. The callback that LoadSceneRoutine runs at its end clears the
    /// flag again.
    /// </summary>
    public void LoadScene()
    {
        FadeInFadeOut.instance.waiting = true;
        FancyCameraMovement.isGoing = false;
        
        try
        {
            ManagerSingleton<WorldManager>.I().SceneBeganLoad(sceneTransition._sceneTag);
        }
        catch (Exception e)
        {
            DebugGUI.OobletsException("WorldManager.I().SceneBeganLoad - fail", e);
        }
        try
        {
            System.Action action = () =>
            {
                FadeInFadeOut.instance.waiting = false;
            };
            StartCoroutine(LoadSceneRoutine(sceneTransition._timeBetweenFifo, action));
        }
        catch (Exception e)
        {
            DebugGUI.OobletsException("couldn't do load scene routine", e);
        }
    }

    public int savedIndex{
        get; set;
    }
    public bool isSaved{
        get; set;
    }

    public bool temporarySaveDisable;
    public bool temporaryAutosaveDisable;

    public bool isImportantInstance => true;
    public void Save(NewSaveManager saveManager)
    {
        new GameManager_Save().Save(saveManager, this);
    }

    #region load scene routine
    /// <summary>
    /// Waits the transition's time between fades plus 0.1 s, in real time. currentScene is
    /// notApplicable during the load, so InNonGameScene reports true for that whole period.
    /// </summary>
    IEnumerator LoadSceneRoutine(float delay, System.Action completeAction)
    {
        yield return new WaitForSecondsRealtime(delay+0.1f);
        
        this.currentScene = SceneTag.notApplicable;
        this.OnBeginLoadScene();

        SceneService sceneService;
        ServiceLocator.TryGetService(out sceneService);

        CustomYieldInstruction request = sceneService.LoadSceneAsync(this.sceneTransition._scene, LoadSceneMode.Single);
        // For Addressables loads, polls the handle every frame. Once PercentComplete reports 1.0
        // but IsDone is still false, it calls WaitForCompletion to finish the load synchronously.
        if(request is SceneService.AddressableYield<SceneInstance>)
        {
            var ay = ((SceneService.AddressableYield<SceneInstance>)request);
            while(ay.Handle.IsDone == false)
            {
                if((double)ay.Handle.PercentComplete == 1.0)
                {
                    ay.Handle.WaitForCompletion();
                }
                yield return null;
            }
        }else{
            yield return request;
        }
        // After one extra frame, a plain scene load is also waited on until its AsyncOperation is
        // done.
        yield return null;

        if(request is SceneService.SceneLoadYield)
        {
            var ay = ((SceneService.SceneLoadYield)request);
            while(ay.AsyncOp.isDone == false)
            {
                yield return null;
            }
        }

        // EndLoadScene reads sceneTransition, so the field is cleared only after it returns.
        // Clearing the backing field lets the next transition be assigned.
        this.currentScene = this.sceneTransition._sceneTag;

        EndLoadScene();

        this._sceneTransition = null;
        completeAction?.Invoke();
    }

    
    /// <summary>
    /// Calls SceneLoaded_Initialize on each MonoBehaviour that FindObjectsOfType returns and that
    /// implements ICustomGameBehaviour. That search skips inactive objects, so they are not
    /// initialized.
    /// </summary>
    void InitializeCustomGameBehaviours()
    {
        var behaviours = FindObjectsOfType<MonoBehaviour>();
        
        foreach (MonoBehaviour b in behaviours)
        {
            if (b is ICustomGameBehaviour)
            {
                ICustomGameBehaviour cgb = (ICustomGameBehaviour)b;
                cgb.SceneLoaded_Initialize();
            }
        }
    }
    #endregion

    #region on begin load scene
    /// <summary>
    /// Runs before the new scene loads. Worn wearable meshes are removed here and reattached at the
    /// end of CompleteLoadScene.
    /// </summary>
    void OnBeginLoadScene()
    {
        try
        {
            ManagerSingleton<InputController>.I().SceneBeginLoad();
        }
        catch (System.Exception e)
        {
            DebugGUI.OobletsException("InputController begin scene loaded fail", e);
        }

        if (UIPlayer.playerCreator != null)
        {
            UIPlayer.playerCreator.RemoveWornWearableMeshes();
        }
    }
    #endregion

    #region complete scene load
    /// <summary>
    /// Dispatches on the travel mode, and each branch does its own arrival setup and then calls
    /// CompleteLoadScene. Each check sits in its own try block, so an exception is reported and the
    /// later checks still run. A mode not handled below never gets a CompleteLoadScene call.
    /// </summary>
    void EndLoadScene()
    {
        SceneTransition.TravelMode mode = sceneTransition._modeOfTravel;

        try
        {
            if (SceneData.instance != null)
                SceneData.instance.Init();
        }
        catch (Exception e)
        {
          DebugGUI.OobletsException("couldn't init sceneData instance", e);
        }

        this.SetDesiredTimeScale(1);

        try
        {
            MetaManager.I().SceneLoaded(sceneTransition._scene.ToLower(), sceneTransition._sceneTag);
        }
        catch(Exception e)
        {
            DebugGUI.OobletsException("", e);
        }

        try
        {
            InitializeCustomGameBehaviours();
        }
        catch(Exception e)
        {
            DebugGUI.OobletsException("", e);
        }

        #region mode condition checking

        try
        {
            // Non-game scenes (splash, testcutscene, disclaimer, emptyscene, compared in
            // lowercase) only fade back in. They skip player creation and CompleteLoadScene.
            if (TransitioningToNonGameScene())
            {
                StartCoroutine(FadeInFadeOut.I().BeginFadeToNotBlack(sceneTransition._fifoTime, 0.5f, sceneTransition.fadeMode));
                return;
            }
        }
        catch(Exception e)
        {
            DebugGUI.OobletsException("", e);
        }   

        try
        {
            // Balloon and balloonOverworld arrivals pass false, so the state is not forced to
            // cutscene.
            if (mode == SceneTransition.TravelMode.balloon)
            {
                EndLoadScene_Balloon();
            
                CompleteLoadScene(false);
            
                return;
            }
        }
        catch(Exception e)
        {
            DebugGUI.OobletsException("", e);
        }   

        try
        {
            if (mode == SceneTransition.TravelMode.walk)
            {
                EndLoadScene_Walk();

                CompleteLoadScene();
                return;
            }
        }
        catch(Exception e)
        {
            DebugGUI.OobletsException("", e);
        }   

        try
        {
            if(mode == SceneTransition.TravelMode.wake)
            {
                EndLoadScene_Wake();
                
                CompleteLoadScene();
                
                return;
            }
        }
        catch(Exception e)
        {
            DebugGUI.OobletsException("", e);
        }   

        try
        {
            if(mode == SceneTransition.TravelMode.balloonOverworld)
            {
                EndLoadScene_Overworld();
                
                
                CompleteLoadScene(false);
                
                return;
            }
        }
        catch(Exception e)
        {
            DebugGUI.OobletsException("", e);
        }   

        try
        {
            if (mode == SceneTransition.TravelMode.fromSave)
            {
                EndLoadScene_FromSave();
                CompleteLoadScene();
                
                return;
            }
        }
        catch(Exception e)
        {
            DebugGUI.OobletsException("", e);
        }

        try
        {
            // simplestWalk is simpleWalk without the camera snap.
            if (mode == SceneTransition.TravelMode.simpleWalk || mode == SceneTransition.TravelMode.simplestWalk)
            {
                EndLoadScene_SimpleWalk(mode != SceneTransition.TravelMode.simplestWalk);
                CompleteLoadScene();
                return;
            }
        }
        catch(Exception e)
        {
            DebugGUI.OobletsException("", e);
        }

        try
        {
            // notApplicable spawns no player but still completes the load.
            if(mode == SceneTransition.TravelMode.notApplicable)
            {
                CompleteLoadScene();
                return;
            }
        }
        catch(Exception e)
        {
            DebugGUI.OobletsException("", e);
        }   

        try
        {
            if (mode == SceneTransition.TravelMode.fromOobCoop)
            {
                EndLoadScene_FromOobCoop();
                CompleteLoadScene();
                
                return;
            }
        }
        catch(Exception e)
        {
            DebugGUI.OobletsException("", e);
        }

        // Minecart and trash-chute arrivals hand placement to CartArriver and BugnleMineTrashChute
        // before completing.
        if (mode == SceneTransition.TravelMode.minecart)
        {
            CartArriver.EndLoadScene();

            CompleteLoadScene();

            return;
        }
        if (mode == SceneTransition.TravelMode.trashChute)
        {
            BugnleMineTrashChute.EndLoadScene();

            CompleteLoadScene();

            return;
        }
        #endregion
    }

    bool TransitioningToNonGameScene()
    {
        string to = sceneTransition._scene.ToLower();
        return to == "splash" || to == "testcutscene" || to == "disclaimer" || to == "emptyscene";
    }

    /// <summary>
    /// Enters the cutscene state by default. The fade back in switches to normal through
    /// NormalState only when the transition's enterNormalMode is set; otherwise the state set here
    /// remains. currentScene is set before any manager is told about the load.
    /// </summary>
    void CompleteLoadScene(bool trnsState = true)
    {
        try
        {

            if (trnsState)
            {
                this.TransitionState(GameManager.GameState.cutscene);
            }
        }
        catch (Exception e)
        {
            DebugGUI.OobletsException("could not transition state", e);
        }

        this.currentScene = sceneTransition._sceneTag;

        try
        {
            ManagerSingleton<WorldManager>.I().SceneWasLoaded(sceneTransition._sceneTag);
        }
        catch (Exception e)
        {
            DebugGUI.OobletsException("WorldManager scene load failed", e);
        }

        try
        {
            if(sceneWasLoaded_action != null)
            {
                sceneWasLoaded_action();
                this.sceneWasLoaded_action = null;
            }
        }
        catch (Exception e)
        {
            DebugGUI.OobletsException("scene was loaded callback action failed", e);
        }

        try
        {
            ManagerSingleton<WorldItemManager>.I().SceneWasLoaded();
            
        }
        catch (Exception e)
        {
            DebugGUI.OobletsException("WorldItemManager scene load failed", e);
        }

        try
        {
            ManagerSingleton<TileStuff.TileManager>.I().SceneWasLoaded();
        }
        catch (Exception e)
        {
            DebugGUI.OobletsException("TileManager scene load failed", e);
        }

        try
        {
            MakeSureTheresAnInputController();
        }
        catch (Exception e)
        {
            DebugGUI.OobletsException("InputController init failed", e);
        }

        try
        {
            FadeInFadeOut.CompleteDelegate completion = null;
            if(_sceneTransition.enterNormalMode)
            {
                completion = NormalState;
            }
            FadeInFadeOut.I().FadeToNotBlack(sceneTransition._fifoTime, 0.5f, sceneTransition.fadeMode, del:completion);
        }
        catch (Exception e)
        {
            DebugGUI.OobletsException("couldn't fade to not black - coroutine", e);
        }

        try
        {
            ManagerSingleton<InputController>.I().SceneLoaded();
        }
        catch (System.Exception e)
        {
            DebugGUI.OobletsException("InputController scene loaded fail", e);
        }
        try
        {
            this.sceneTransition.complete = true;
        }
        catch (Exception e)
        {
            DebugGUI.OobletsException("couldn't mark sceneTransition as complete", e);
        }

        //re-add accessories
        try
        {
            if (UIPlayer.instance != null)
            {
                UIPlayer.playerCreator.AttachWornWearableMeshes();
            }
        }
        catch (Exception e)
        {
            DebugGUI.OobletsException("Problem refreshing UIPlayer visuals", e);
        }
    }

    void NormalState()
    {
        TransitionState(GameState.normal);
    }

    /// <summary>
    /// The player appears at the scene connection that matches the scene travelled from, and the
    /// scene's HotAirBalloonCaller plays the arrival.
    /// </summary>
    void EndLoadScene_Balloon()
    {
        Transform _balloonstation = SceneData.instance.GetSceneConnection(sceneTransition._sceneFrom).transform;

        MakePlayer(_balloonstation.position, _balloonstation.rotation);

        ManagerSingleton<OobletManager>.I().LoadTheBabies(this.sceneTransition);

        GameObject.FindObjectOfType<HotAirBalloonCaller>().ArriveBalloon();
    }
    void EndLoadScene_Overworld()
    {
        
    }

    void MakeSureTheresAnInputController()
    {
        if (!ManagerSingleton<InputController>.HasInstance)
        {
            ManagerSingleton<InputController>.I();
        }
    }
    /// <summary>
    /// Spawns the player at the position and rotation MetaManager stored, with an arrival distance
    /// of 0.5. The camera lerp runs only if a CameraLerp exists.
    /// </summary>
    void EndLoadScene_FromSave()
    {
        Vector3 pos = MetaManager.I().lastKnownPosition;
        Quaternion rot = MetaManager.I().lastKnownRotation;

        MakePlayer(pos, rot);

        Player.instance.Arrive(0.5f);
        
        ManagerSingleton<OobletManager>.I().LoadTheBabies(this.sceneTransition);

        if(CameraLerp.instance != null)
            StartCoroutine(CameraLerp.instance.SceneLoad_Walk());
    }
    
    /// <summary>
    /// Instantiates the player prefab only when no player exists. An existing player is not moved
    /// here, so pos and rot matter only when the player is first created.
    /// PlayerCreator.worldInstance is refreshed in both cases.
    /// </summary>
    public Player MakePlayer(Vector3 pos, Quaternion rot)
    {
        if (!Player.HasInstance)
        {
            Player.instance = GameObject.Instantiate(DataLibrary.Get().playerPrefab2, pos, rot).GetComponent<Player>();
        }

        PlayerCreator.worldInstance = Player.instance.GetComponentInChildren<PlayerCreator>();

        return Player.instance;
    }

    /// <summary>
    /// Spawns the player at the source connection's player point or at a custom entrance found by
    /// object name; the string "null" counts as no entrance. A custom entrance that is found
    /// shortens the walk-in distance to 1. The rotation comes from the source connection in both
    /// cases.
    /// </summary>
    void EndLoadScene_Walk()
    {
        SceneEntrance source = SceneData.instance.GetSceneConnection(sceneTransition._sceneFrom);
        float walkDist = source.playerWalkDistance;

        Transform customEntrance = null;
        if (!string.IsNullOrEmpty(sceneTransition.customEntrance) && sceneTransition.customEntrance != "null")
        {
            GameObject entranceObject = GameObject.Find(sceneTransition.customEntrance);
            if (entranceObject != null)
            {
                customEntrance = entranceObject.transform;
                walkDist = 1f;
            }
            else
            {
                Debug.Log($"Failed to find custom entrance: {sceneTransition.customEntrance} | In Scene: {sceneTransition._scene} | Came from scene: {sceneTransition._sceneFrom}");
            }
        }

        MakePlayer(customEntrance == null ? source.Player().position : customEntrance.position, source.Player().rotation);
        Player.instance.ForceMoveStraight(false);
        Player.instance.Arrive(walkDist);

        ManagerSingleton<OobletManager>.I().LoadTheBabies(this.sceneTransition);

        StartCoroutine(CameraLerp.instance.SceneLoad_Walk());
    }
    /// <summary>
    /// Same placement as EndLoadScene_Walk, without the walk-in distance or the straight-move
    /// reset. With cam set, the camera retargets the player and snaps at once instead of lerping.
    /// </summary>
    void EndLoadScene_SimpleWalk(bool cam = true)
    {
        SceneEntrance source = SceneData.instance.GetSceneConnection(sceneTransition._sceneFrom);

        Transform customEntrance = null;
        if (!string.IsNullOrEmpty(sceneTransition.customEntrance) && sceneTransition.customEntrance != "null")
        {
            GameObject entranceObject = GameObject.Find(sceneTransition.customEntrance);
            if (entranceObject != null)
                customEntrance = entranceObject.transform;
        }

        MakePlayer(customEntrance == null ? source.Player().position : customEntrance.position, source.Player().rotation);

        Player.instance.SimpleArrive();
        ManagerSingleton<OobletManager>.I().LoadTheBabies(this.sceneTransition);

        if(cam && CameraLerp.instance != null)
        {
            CameraLerp.instance.ChangeTargetToPlayer();
            CameraLerp.instance.DefaultState();

            CameraLerp.instance.InstantSnapToState();
        }
    }

    /// <summary>
    /// Holds two entries: index 0 is the position and index 1 is the Euler angles.
    /// </summary>
    [NonSerialized]
    public Vector3[] lastCoopEnteredPositionRotation;
    /// <summary>
    /// Any other length falls back to a simple walk arrival. The stored rotation is turned 180
    /// degrees about Y, so the player faces the opposite way from how they entered, and any idle
    /// animation override is cleared.
    /// </summary>
    void EndLoadScene_FromOobCoop()
    {
        if(lastCoopEnteredPositionRotation.Length != 2)
        {
            EndLoadScene_SimpleWalk();
            
            return;
        }

        MakePlayer(lastCoopEnteredPositionRotation[0], Quaternion.Euler(lastCoopEnteredPositionRotation[1]) * Quaternion.Euler(0,180,0));

        Player.instance.SimpleArrive();
        Player.instance.GetComponent<PlayerAnimator>().OverrideIdleAnimation((AnimationClip)null);

        ManagerSingleton<OobletManager>.I().LoadTheBabies(this.sceneTransition);

        CameraLerp.instance.ChangeTargetToPlayer();
        CameraLerp.instance.DefaultState();

        CameraLerp.instance.InstantSnapToState();
    }

    /// <summary>
    /// Spawns the player at the object named "wakeHook", which must exist in the loaded scene.
    /// </summary>
    void EndLoadScene_Wake()
    {
        Transform hook = GameObject.Find("wakeHook").transform;

        MakePlayer(hook.position, hook.rotation);

        Player.instance.SimpleArrive();
        ManagerSingleton<OobletManager>.I().LoadTheBabies(this.sceneTransition);

        StartCoroutine(CameraLerp.instance.SceneLoad_Walk());
    }

    #endregion
    #endregion

    #region unclear, tbh.
    /// <summary>
    /// Also true while a load is in progress, because currentScene is notApplicable during loading.
    /// </summary>
    public bool InNonGameScene()
    {
        return ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.reuseableNonGameScenes || ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.notApplicable;
    }
    #endregion
    #region backwards compatability issues
    /// <summary>
    /// Prewarms the shop tiles first, then places three display cases of the item with this UUID at
    /// fixed positions in the player shop.
    /// </summary>
    internal void BackwardsCompatabilityIssue_0_99_0_ShopStarterDisplays()
    {
        ManagerSingleton<TileStuff.TileManager>.I().PrewarmTiles(SceneTag.playerShop);

        PlaceableItem standardDisplayCase = FullItemLibrary.Get().GetItemByUUID("82caf0d80be007c42a51841cae42eefe") as PlaceableItem;
        
        StartingScenario.PrePlacedItem a = new StartingScenario.PrePlacedItem(new TileStuff.TileObject_Furniture(standardDisplayCase, SceneTag.playerShop, new Vector3(.5f,0,-3.5f), 0));
        StartingScenario.PrePlacedItem b = new StartingScenario.PrePlacedItem(new TileStuff.TileObject_Furniture(standardDisplayCase, SceneTag.playerShop, new Vector3(.5f,0,1f), 0));
        StartingScenario.PrePlacedItem c = new StartingScenario.PrePlacedItem(new TileStuff.TileObject_Furniture(standardDisplayCase, SceneTag.playerShop, new Vector3(-3.5f,0,1f), 0));

        a.Place();
        b.Place();
        c.Place();
    }
    #endregion
    #region sleep
    /// <summary>
    /// Cancels the ten-minute loop so the clock can advance, enters the cutscene state and stores
    /// the target time. The fade to black then runs SleepTilTime when it completes.
    /// </summary>
    public void BeginSleepTil(int ticks)
    {
        ServiceSingleton<GameManager>.I().specialFeature_tenMinuteLoop = false;
        this.TransitionState(GameState.cutscene);
        this.targetTime = ticks;
        FadeInFadeOut.I().FadeToBlack(0.65f, 1, FadeInFadeOut.fademode.circle, new FadeInFadeOut.CompleteDelegate(this.SleepTilTime));
    }
    
    int sleepHours;
    int targetTime;
    /// <summary>
    /// Forced ticks skip NPC schedules but run ooblet jobs, and passing 1440 triggers NewDay. Each
    /// loop pass adds 1 energy, so the energy gained equals the number of loop passes, not the
    /// number of minutes slept.
    /// </summary>
    private void SleepTilTime()
    {
        int targetTime = this.targetTime;

        try
        {
            this.Tick(true, true);
        }
        catch (Exception e)
        {
            DebugGUI.OobletsException("sleep tick fail, A", e);
        }

        while (ServiceSingleton<GameManager>.I().timeOfDayInTicks != targetTime)
        {
            try
            {
                this.Tick(true, true);
            }
            catch (Exception e)
            {
                DebugGUI.OobletsException("sleep tick fail, B", e);
            }

            if (this.wholeTick)
            {
                try
                {
                    this.TickOobletDrops();
                }
                catch (Exception e)
                {
                    DebugGUI.OobletsException("Tick ooblet drops fail, A", e);
                }
            }
            ManagerSingleton<InventoryManager>.I().SetEnergyByDelta(1);
        }
        // With a day summary, EndSleep waits for UI_DaySummary.action; otherwise it runs at once.
        // The summary flag and the sleepy tea effect are cleared in both cases.
        if(SleeperBed.doDaySummary)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_DaySummary>();
            UI_DaySummary.action += this.EndSleep;
        }
        else
        {
            this.EndSleep();
        }
        SleeperBed.doDaySummary = false;
        ClearSleepyEffect();
    }

    void ClearSleepyEffect()
    {
        var slot = HelperMonkey.SafeFetch<HarvestedItem.PlayerEffect>((int)HarvestedItem.ItemConsumeEffect.sleepyTea, ManagerSingleton<InventoryManager>.I().playerEffectSlots);

        if(slot != null)
        {
            ManagerSingleton<InventoryManager>.I().playerEffectSlots[(int)HarvestedItem.ItemConsumeEffect.sleepyTea] = null;
        }
    }


    /// <summary>
    /// Runs only on the hour (minute % 60 == 0). Each ooblet gets a 2% roll, and only gleamy ones
    /// drop one oobsidian at a random child of the drop hooks. With 50 ooblets, about one roll
    /// passes per hour.
    /// </summary>
    void TickOobletDrops()
    {
        if (ServiceSingleton<GameManager>.I().timeOfDayInTicks % 60 != 0)
        {
            return;
        }

        var hooks = SceneDataLibrary.Get().oobletDropHooks.transform;//foyafarm transform parent child

        for (int i = 0; i < ManagerSingleton<OobletManager>.I().playerOoblets.Count; i++)
        {
            if (HelperMonkey.PercentBasedChance(2f, 100f))
            {
                var o = ManagerSingleton<OobletManager>.I().playerOoblets[i];
                if (o.stats.rarity == OobletSpeciesData.SpeciesVariation.Rarity.gleamy)
                {
                    Vector3 pos = hooks.GetChild(UnityEngine.Random.Range(0, hooks.childCount)).position;
                    PickupSpawner.I().ItemExplosion_New(FullItemLibrary.Get().GetItem("oobsidian"), 1, pos + Vector3.up * 0.5f, 0.55f, SceneTag.playerFarm, false, 1);
                }
            }
        }
    }
    /// <summary>
    /// Energy comes from SleeperBed.resultingEnergy, which is then reset, and stamina is set to
    /// match it. Without a bed, the 2.65 s delay before the normal state equals the 0.65 and 2
    /// passed to the fade; with a bed, the bed's WakeUp takes over.
    /// </summary>
    void EndSleep()
    {
        ManagerSingleton<InventoryManager>.I().timeSinceSlept = 0;
        ManagerSingleton<InventoryManager>.I().SetEnergy(SleeperBed.resultingEnergy);
        ManagerSingleton<InventoryManager>.I().SetStamina(ManagerSingleton<InventoryManager>.I().currentPlayerEnergy);
        SleeperBed.resultingEnergy = 0;

        if(SleeperBed.currentBed == null)
        {
            ReturnToFormerMusic();

            StartCoroutine(FadeInFadeOut.I().BeginFadeToNotBlack(0.65f, 2f, FadeInFadeOut.fademode.circle));
            TransitionState(GameManager.GameState.normal, 2.65f);            
        }else{
            SleeperBed.currentBed.WakeUp();
        }
    }
    /// <summary>
    /// MusicTag.none means no music was stored. The stored tag is cleared after use, so a second
    /// call does nothing.
    /// </summary>
    public static void ReturnToFormerMusic()
    {
        if (SleeperBed.sleepMusic_previous != MusicTag.none)
        {
            ManagerSingleton<MusicManager>.I().TransitionToThisMusic(SleeperBed.sleepMusic_previous, 0.5f, 1, 0);
            SleeperBed.sleepMusic_previous = MusicTag.none;
        }
    }
    #endregion
}
