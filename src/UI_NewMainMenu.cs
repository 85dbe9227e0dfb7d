/*
 * Drives the main menu panel: it shows the load button only when save directories exist for the
 * current user, hides quit on consoles, starts new games from starting scenarios or baked debug
 * saves, loads an existing save, and fills the tip, help and update texts. RefreshMainMenuButtons
 * runs on Start and again on each user swap raised by UI_PlatformUserInfo. The static time-span
 * helpers turn a TimeSpan into localized "in …" or "… ago" text. Tip fading is split between
 * TipTick, which tweens a helper transform, and Update, which copies that transform's height into
 * the tip text's alpha.
 */
using LaundryBear;
using LaundryBear.PlatformServices;
using OobSave;
using UnityEngine;
using System.Collections;
using System.IO;
using TMPro;
using Prime31.ZestKit;
using System;
using UnityEngine.UI;

public class UI_NewMainMenu : UI_Panel, IRecordInstance
{
    public static UI_NewMainMenu instance;
    public GameObject loadGameBtn;
    public GameObject loadGameBtnBacking;
    public GameObject quitBtn;

    /// <summary>
    /// Minus one means no tip has been picked yet; TipText then chooses a starting point, and after
    /// that it only steps forward.
    /// </summary>
    int tipIndex = -1;

    public TMP_Text[] update_text;

    public ListBehaviourHandler debugScenarioButtons;

    public TMP_Text[] helpAndCommunity_console;
    public TMP_Text[] helpAndCommunity_desktop;

    DeveloperSettings developerSettings;

    /// <summary>
    /// Filled by LocalizeStrings and formatted with the slot count in
    /// VerifyUserSelectionAndLaunchScenario, so LocalizeStrings must have run first.
    /// </summary>
    static TextObject noMoreSaveSlots;

    static TextObject time_minute_singular_fut;
    static TextObject time_minutes_plural_fut;
    static TextObject time_hour_singular_fut;
    static TextObject time_hours_plural_fut;
    static TextObject time_day_singular_fut;
    static TextObject time_days_plural_fut;

    public void RecordInstance()
    {
        instance = this;
    }

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps one handler per enable, so a disabled
    /// menu does not refresh its buttons on a user swap.
    /// </summary>
    private void OnEnable()
    {
        UI_PlatformUserInfo.UserSwapEvent += this.OnUserChanged;
    }
    private void OnDisable()
    {
        UI_PlatformUserInfo.UserSwapEvent -= this.OnUserChanged;
    }

    void Awake()
    {
        developerSettings = DeveloperSettings.Get();
    }

    void Start()
    {
        RefreshMainMenuButtons();
    }

    private void OnUserChanged(IUser user)
    {
        this.RefreshMainMenuButtons();
    }

    /// <summary>
    /// When the platform supports users but none is selected, an empty list is passed so the load
    /// button is hidden; otherwise the directories listed by OobletsTOC decide it.
    /// </summary>
    public void RefreshMainMenuButtons()
    {
        if (/*is there a selected user*/ ServiceLocator.GetService<ServiceManager>().GetCurrentUser() == null && ServiceLocator.GetService<IPlatform>().SupportsUsers)
        {
            this.SetupMenuOnGetExistingSavesComplete(new string[0]);
        }
        else
        {
            this.SetupMenuOnGetExistingSavesComplete(OobletsTOC.Get().GetAllDirectories());
        }
    }

    public static void LocalizeStrings()
    {
        noMoreSaveSlots = TextObject.Create("UI_General/noMoreSaveSlots", "You have already made {0} games");

        time_minute_singular_fut    = TextObject.Create("UI_General/time_minute_singular_fut", "in 1 minute");
        time_minutes_plural_fut     = TextObject.Create("UI_General/time_minutes_plural_fut", "in {0} minutes");
        time_hour_singular_fut      = TextObject.Create("UI_General/time_hour_singular_fut", "in 1 hour");
        time_hours_plural_fut       = TextObject.Create("UI_General/time_hours_plural_fut", "in {0} hours");
        time_day_singular_fut       = TextObject.Create("UI_General/time_day_singular_fut", "in 1 day");
        time_days_plural_fut        = TextObject.Create("UI_General/time_days_plural_fut", "in {0} days");
    }

    /// <summary>
    /// Any non-empty directory list shows the load button and gives it input focus, and zero
    /// directories hide it; the quit button is hidden on console builds.
    /// </summary>
    void SetupMenuOnGetExistingSavesComplete(string[] directories)
    {
        if (directories.Length > 0)
        {
            loadGameBtn.SetActive(true);
            InputController.I().SelectThis(loadGameBtn);
        }
        else
        {
            loadGameBtn.SetActive(false);
        }

        DeveloperSettings.DebugBuild();

        if (BuildProperties.console) quitBtn.SetActive(false);
    }

    /// <summary>
    /// Reset runs before the render delegate is added, and FillList comes last with the number of
    /// debugScenarios entries, so rows are drawn through DrawScenarioBtn by index into that array.
    /// </summary>
    public void DrawDebugScenarioButtons()
    {
        debugScenarioButtons.Reset();
        debugScenarioButtons.renderDelegate += DrawScenarioBtn;
        debugScenarioButtons.FillList(DataLibrary.Get().debugScenarios.Length);
    }

    public void OpenSettings()
    {
        UI_Settings ui = ManagerSingleton<UIManager>.I().GetPanel<UI_Settings>();
        ui.Init();
    }

    /// <summary>
    /// Entries are told apart by runtime type name: a TextAsset is a baked save labelled with its
    /// asset name, and every other entry is cast to StartingScenario, so the array may hold only
    /// those two types. debugScenarioColors is read at the same index and must be at least as long.
    /// </summary>
    public void DrawScenarioBtn(int index, Transform root)
    {
        ToolTippableUI t = root.GetComponentInChildren<ToolTippableUI>();
        string scenarioTypeName = DataLibrary.Get().debugScenarios[index].GetType().ToString();
        

        switch(scenarioTypeName)
        {
            case "UnityEngine.TextAsset":
                {
                    t.tooltipMessage = "baked save file";
                    TextAsset ta = (TextAsset)DataLibrary.Get().debugScenarios[index];

                    SetText("text", root, ta.name);

                    break;
                }
            default:
                {
                    StartingScenario ss = (StartingScenario)DataLibrary.Get().debugScenarios[index];

                    t.tooltipMessage = ss.description;
                    SetText("text", root, ss.visualName);

                    break;
                }
        }
        root.GetComponentInChildren<TMP_Text>().color = DataLibrary.Get().debugScenarioColors[index];
    }

    public void QuitToDesktop()
    {
        MetaManager.I().QuitRoutine();
    }

    /// <summary>
    /// Zero and positive spans count as future, so TimeSpan.Zero gives the future seconds text with
    /// 0; negative spans take the "ago" wording.
    /// </summary>
    public static string GetTimeSpan(TimeSpan ts)
    {
        if(ts.Ticks >= 0L) return GetTimeSpan_Future(ts);
        else return GetTimeSpan_Historical(ts);
    }

    /// <summary>
    /// Each total is floored and made positive, and the first unit under its threshold picks the
    /// wording: seconds under a minute, minutes under an hour, hours under a day, days under 30
    /// days, else months. For 45 days, months is 45 / 30 = 1, giving "in 1 month"; 29 days stays
    /// "in 29 days". Only a count of exactly 1 uses a singular key.
    /// </summary>
    public static string GetTimeSpan_Future(TimeSpan ts)
    {
        int seconds = Math.Abs((int)Math.Floor(ts.TotalSeconds));
        int minutes = Math.Abs((int)Math.Floor(ts.TotalMinutes));
        int hours = Math.Abs((int)Math.Floor(ts.TotalHours));
        int days = Math.Abs((int)Math.Floor(ts.TotalDays));
        int months = days / 30;

        if (minutes < 1)
        {
            if (seconds == 1)
                return (string)TextObject.Create("UI_General/time_second_singular_fut", "in 1 second");
            else
                return TextObject.Create("UI_General/time_seconds_plural_fut", "in {0} seconds").ToString(seconds);
        }

        if (hours < 1)
        {
            if (minutes == 1)
                return (string)TextObject.Create("UI_General/time_minute_singular_fut", "in 1 minute");
            else
                return TextObject.Create("UI_General/time_minutes_plural_fut", "in {0} minutes").ToString(minutes);
        }

        if (days < 1)
        {
            if (hours == 1)
                return (string)TextObject.Create("UI_General/time_hour_singular_fut", "in 1 hour");
            else
                return TextObject.Create("UI_General/time_hours_plural_fut", "in {0} hours").ToString(hours);
        }

        if (months < 1)
        {
            if (days == 1)
                return (string)TextObject.Create("UI_General/time_day_singular_fut", "in 1 day");
            else
                return TextObject.Create("UI_General/time_days_plural_fut", "in {0} days").ToString(days);
        }

        if (months == 1)
            return (string)TextObject.Create("UI_General/time_month_singular_fut", "in 1 month");
        else
            return TextObject.Create("UI_General/time_months_plural_fut", "in {0} months").ToString(months);
    }

    /// <summary>
    /// Same thresholds and floor-then-absolute steps as GetTimeSpan_Future, but with the "ago"
    /// keys.
    /// </summary>
    public static string GetTimeSpan_Historical(TimeSpan ts)
    {
        int seconds = Math.Abs((int)Math.Floor(ts.TotalSeconds));
        int minutes = Math.Abs((int)Math.Floor(ts.TotalMinutes));
        int hours   = Math.Abs((int)Math.Floor(ts.TotalHours));
        int days    = Math.Abs((int)Math.Floor(ts.TotalDays));
        int months  = days / 30;

        if (minutes < 1)
        {
            if(seconds == 1)
                return (string)TextObject.Create("UI_General/time_second_singular", "1 second ago");
            else
                return TextObject.Create("UI_General/time_seconds_plural", "{0} seconds ago").ToString(seconds);
        }

        if (hours < 1)
        {
            if (minutes == 1)
                return (string)TextObject.Create("UI_General/time_minute_singular", "1 minute ago");
            else
                return TextObject.Create("UI_General/time_minutes_plural", "{0} minutes ago").ToString(minutes);
        }

        if (days < 1)
        {
            if (hours == 1)
                return (string)TextObject.Create("UI_General/time_hour_singular", "1 hour ago");
            else
                return TextObject.Create("UI_General/time_hours_plural", "{0} hours ago").ToString(hours);
        }

        if (months < 1)
        {
            if (days == 1)
                return (string)TextObject.Create("UI_General/time_day_singular", "1 day ago");
            else
                return TextObject.Create("UI_General/time_days_plural", "{0} days ago").ToString(days);
        }

        if (months == 1)
            return (string)TextObject.Create("UI_General/time_month_singular", "1 month ago");
        else
            return TextObject.Create("UI_General/time_months_plural", "{0} months ago").ToString(months);
    }

    /// <summary>
    /// The button's position in the list picks the debugScenarios entry. Both as-casts give null on
    /// a mismatch, so StartingScenario entries go to LaunchViaScenario_MM and anything else is
    /// treated as a baked save.
    /// </summary>
    public void LaunchViaScenarioButton(GameObject btn)
    {
        var entry = DataLibrary.Get().debugScenarios[debugScenarioButtons.uiList.GetIndex(btn)];

        StartingScenario ss = entry as StartingScenario;
        TextAsset bakedSave = entry as TextAsset;

        //did this so I can quickly load into a scene, and get into game with the scenario
        if(ss)
        {
            LaunchViaScenario_MM(ss);
        }//... or use a TA, which represents a baked save
        else
        {
            // The baked save is stored in a static field before the load starts, and
            // LoadGameViaPath runs with a null path only when OobletsTOC.LoadIfNull invokes the
            // callback.
            NewSaveManager.debugLoadingBakedSaveFile = bakedSave;
            OobletsTOC.LoadIfNull(
                delegate
                {
                    MetaManager.I().LoadGameViaPath(null);
                }
            );
        }
    }

    /// <summary>
    /// Interactions are blocked before the build check and the launch. The panel closes only after
    /// the static launch has set up the transition.
    /// </summary>
    public void LaunchViaScenario_MM(StartingScenario ss)
    {
        BlockInteractions(true);

        if (!GameManager.BuildIsAuth()) return;

        LaunchViaScenario(ss);
        BeginClose();
    }

    /// <summary>
    /// Being static, it needs no menu instance. It records the scenario, resets the day to -1 and
    /// builds a transition into the scenario's default scene. The debug quickstart walks in to a
    /// named entrance and initializes the scenario itself. quickstart_normal and normal both use
    /// the simplest walk with enterNormalMode off and enter the createNewGame state. Any other
    /// gameInitType changes only the scenario and the day.
    /// </summary>
    public static void LaunchViaScenario(StartingScenario ss)
    {
        if (!GameManager.BuildIsAuth()) return;

        MetaManager.I().currentScenario = ss;
        ServiceSingleton<GameManager>.I().day = -1;

        SceneTag dbiome = ss.defaultScene;
        switch (ss.gameInitType)
        {
            case StartingScenario.GameInitType.quickstart_debug:
                {

                    ServiceSingleton<GameManager>.I().sceneTransition = new SceneTransition(dbiome, 0.4f, 0.4f, SceneTransition.TravelMode.walk);
                    // Only the debug quickstart sets a custom entrance and initializes the
                    // scenario directly instead of entering the create-new-game state.
                    ServiceSingleton<GameManager>.I().sceneTransition.customEntrance = "cauldron_standHook";

                    StartingScenario.Get().Initialize();
                    ServiceSingleton<GameManager>.I().BeginLoadScene();
                }
                break;
            case StartingScenario.GameInitType.quickstart_normal:
                {

                    ServiceSingleton<GameManager>.I().sceneTransition = new SceneTransition(dbiome, 0.4f, 0.4f, SceneTransition.TravelMode.simplestWalk);
                    ServiceSingleton<GameManager>.I().sceneTransition.enterNormalMode = false;

                    MetaManager.I().EnterState(MetaManager.MetaManagerState.createNewGame);
                    ServiceSingleton<GameManager>.I().BeginLoadScene();
                }
                break;
            case StartingScenario.GameInitType.normal:
                {

                    ServiceSingleton<GameManager>.I().sceneTransition = new SceneTransition(dbiome, 0.4f, 0.4f, SceneTransition.TravelMode.simplestWalk);
                    ServiceSingleton<GameManager>.I().sceneTransition.enterNormalMode = false;

                    MetaManager.I().EnterState(MetaManager.MetaManagerState.createNewGame);
                    ServiceSingleton<GameManager>.I().BeginLoadScene();
                }
                break;
        }
    }

    /// <summary>
    /// The transition targets "emptyScene", and MetaManager enters loadSavedGame before
    /// BeginLoadScene. Closing the panel is left to VerifyUserSelectionAndLoadSaveGame.
    /// </summary>
    public void LoadSaveGame()
    {
        if (!GameManager.BuildIsAuth()) return;

        ServiceSingleton<GameManager>.I().sceneTransition = new SceneTransition("emptyScene", 0.4f, 0.4f);

        MetaManager.I().EnterState(MetaManager.MetaManagerState.loadSavedGame);
        ServiceSingleton<GameManager>.I().BeginLoadScene();    
    }

    /// <summary>
    /// On the first call there is an even chance of starting at a random index or at the last one.
    /// Because the index is then incremented modulo the length, the last-index case shows the first
    /// tip: -1 becomes 4, then 5 % 5 = 0. Later calls step forward one and wrap around.
    /// </summary>
    private string TipText()
    {
        string[] tippos = new string[]
        {
            "Tip: You can run faster using *ctrl_Sprint*",
            "Tip: Higher level ooblets work faster on the farm",
            "Tip: You can get extra oobsidian from the Wishy Well",
            "Tip: Soothey Sip tea can bring about sleepiness",
            "Tip: Rainplops only spawn on rainy days"
        };

        if (tipIndex == -1)
        {
            if (HelperMonkey.PercentBasedChance(50f))
                tipIndex = UnityEngine.Random.Range(0, tippos.Length);
            else
                tipIndex = tippos.Length - 1;
        }

        tipIndex++;
        tipIndex %= tippos.Length;

        return DialogueHelper.CtrlModeSpecificReplacements(tippos[tipIndex]);
    }

    public TMP_Text tipText;
    public RectTransform tipContainer;

    /// <summary>
    /// Uses real time, so tips keep cycling while the game is paused. Each pass fades the tip in
    /// and holds it for 14 seconds, then fades it out and waits 5 more. At about 19 seconds a pass,
    /// the 100-pass limit ends after roughly 1,900 seconds. tipTime is read as four
    /// duration-and-delay pairs (eight entries), and eases as four entries.
    /// </summary>
    private IEnumerator TipTick()
    {
        //create a transform on the fly for manipulation
        alphaHelper = new GameObject().transform;

        yield return new WaitForSecondsRealtime(2f);
        for (int x = 0; x < 100; x++)//prevents endless loop
        {
            tipText.text = TipText();

            alphaHelper.ZKpositionTo(Vector3.up, tipTime[0]).setDelay(tipTime[1]).setEaseType(eases[0]).start();
            tipContainer.ZKsizeDeltaTo(rectSize, tipTime[2]).setDelay(tipTime[3]).setEaseType(eases[1]).start();

            yield return new WaitForSecondsRealtime(14f);

            alphaHelper.ZKpositionTo(Vector3.zero, tipTime[4]).setDelay(tipTime[5]).setEaseType(eases[2]).start();
            tipContainer.ZKsizeDeltaTo(new Vector2(0f, rectSize.y), tipTime[6]).setDelay(tipTime[7]).setEaseType(eases[3]).start();

            yield return new WaitForSecondsRealtime(5f);
        }
    }

    public Transform alphaHelper;
    public EaseType[] eases;
    public float[] tipTime;
    public Vector3 rectSize;

    /// <summary>
    /// Does nothing until TipTick has created alphaHelper, so non-English menus never touch the tip
    /// alpha.
    /// </summary>
    private void Update()
    {
        if (alphaHelper != null)
        {
            tipText.alpha = alphaHelper.transform.position.y;
        }
    }

    /// <summary>
    /// Tips start only for English, matching the hardcoded English tip list. Console help labels
    /// get the localized text with its [url] token replaced, while desktop labels get a fixed
    /// rich-text line. The update notes are read synchronously from StreamingAssets; if that read
    /// throws, Init stops before the update labels are set.
    /// </summary>
    internal void Init()
    {
        if (MetaManager.lang == LocalizedGroup.Language.en)
            StartCoroutine(TipTick());

        TextObject discord = TextObject.Create("UI_General/helpCommunityURL", "Help & community: [url]");
        string discord_desktop = "Post any bugs to our" +
                                 "  " +
                                 "<color=#EE6EFF>discord</color>" +
                                 "  " + 
                                 "or" + 
                                 "  " + 
                                 "<color=#EE6EFF>email us</color>";
        foreach (TMP_Text t in helpAndCommunity_console)
        {
            t.text = discord.ToString().Replace("[url]", "discord.gg/examplecommunity");
        }
        foreach (TMP_Text t in helpAndCommunity_desktop)
        {
            t.text = discord_desktop;
        }

        string txt = File.ReadAllText(Application.streamingAssetsPath + "/updateText.txt");
        // "[*]" markers become bullets, and a file containing "[dontRenderMe]" leaves every update
        // label empty.
        txt = txt.Replace("[*]", "•");
        if (txt.Contains("[dontRenderMe]")) txt = "";

        foreach (TMP_Text t in update_text)
        {
            t.text = txt;
        }
    }

    /// <summary>
    /// Only "COLA" maps to a scenario; any other name shows an error tip and returns. A player at
    /// the game cap sees noMoreSaveSlots with the highlighted slot count instead of a launch.
    /// </summary>
    public void VerifyUserSelectionAndLaunchScenario(string scenarioName)
    {
        StartingScenario scenario = null;
        switch(scenarioName)
        {
            
            case "COLA":
                scenario = DataLibrary.Get().cola;
                break;
            default:
                UI_ErrorTip error_ = ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>();
                error_.Init("no handler for scenario name");
                return;
        }

        if (OobletsTOC.ReachedGameCap())
        {
            string lightThis = GraphicsLibrary.Highlight("[hl]" + ServiceLocator.GetService<ServiceManager>().GetNumberOfSaveSlots().ToString() + "[/hl]");

            UI_ErrorTip error_ = ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>();
            error_.Init_CenterOfScreen(noMoreSaveSlots.ToString(lightThis));

            return;
        }

        LaunchViaScenario_MM(scenario);
    }

    public void VerifyUserSelectionAndLoadSaveGame()
    {
        LoadSaveGame();
        BeginClose();
    }
}
