/*
 * Keeps one persistent MetaManager that holds the current save's metadata (game name, last scene,
 * position and rotation, save index, build-type flags) and owns the static user-preferences
 * object. It also runs a timed autosave and sends save-file loading into the game's scene
 * transition. Preferences must be loaded first, through PreLoadUserPrefs or
 * WaitForUserPrefsAndThen, because most setters and queries go through UserPrefs() and read the
 * shared static userPreferences_preLoaded. Setters write a field on that object and call its
 * matching Apply method; saving is a separate step through UserPreferences.Save. Changes to the
 * control scheme or controller raise controlSwitchDelegate so listeners can refresh.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using System.Linq;
using System;
using LaundryBear.PlatformServices;
using OobSave;
using TMPro;
using LaundryBear;

public class MetaManager : MonoBehaviour, SaveableClass
{
    /// <summary>
    /// Assigned only by I() in this class, which creates the object on first request.
    /// </summary>
    public static MetaManager instance;
    public MetaManagerState state; 
    public string gameName;
    public long saveFileDate;
    public SceneTag lastKnownScene;
    public Vector3 lastKnownPosition;
    public Quaternion lastKnownRotation;
    public int saveIndex;
    public StartingScenario currentScenario;
    public string versionSavedOn;
    public int[] versionSavedOn_asArr; // so we can load save files from old builds. Store as arr cause its easier to compare, eg. if version is less than some version.
    public const string playerPrefsName = "ooblets_prefs2";
    /// <summary>
    /// Time.time threshold for the next autosave attempt, so the first attempt comes after 60
    /// seconds of play time; Update moves it forward.
    /// </summary>
    private float nextSave = 60;
    public static bool gameHasProgressedBeyondGameLoader = false; // hack because we can't figure out a good way to "Move beyond a first loading screen"

    public static BuildValidateState allowPlay = BuildValidateState.unknown;

    /// <summary>
    /// Static and shared by all callers; null means not loaded yet, which is exactly what
    /// UserPrefsAreLoaded tests.
    /// </summary>
    public static MetaManager.UserPreferences userPreferences_preLoaded;
    /// <summary>
    /// Set while an asynchronous storage load is pending so repeated PreLoadUserPrefs calls don't
    /// start a second load; the storage callback clears it.
    /// </summary>
    private static bool loadingUserPrefs = false;

    public bool everExperimental_ifKnown; // if we can't verify a build is not experimental or not, we flag PCs by default.
    public bool everEarlyAccess_ifKnown;
    public bool everFullRelease_ifKnown;

    private DeveloperSettings developerSettings;

    public Color test;

    /// <summary>
    /// AddComponent runs Awake right away, so KillAudio is already subscribed to quit before
    /// SingletonBehaviour runs.
    /// </summary>
    public static MetaManager I()
    {
        if (instance == null)
        {
            instance = new GameObject("MetaManager").AddComponent<MetaManager>();
            instance.SingletonBehaviour();
        }
        return instance;
    }

    /// <summary>
    /// Keeps the object across scene loads; if the scene already holds another MetaManager, the
    /// count is not 1 and this new object is destroyed.
    /// </summary>
    void SingletonBehaviour()
    {
        DontDestroyOnLoad(gameObject);
        if (FindObjectsOfType<MetaManager>().Length != 1)
            Destroy(gameObject);
    }

    /// <summary>
    /// Reads the active quality level index, looks up its name and maps that name onto the Quality
    /// enum, so an unrecognised name gives na.
    /// </summary>
    public static Quality GetCurrentQuality()
    {
        int currentQualityLevel = QualitySettings.GetQualityLevel();
        return QualityNameToQuality(QualitySettings.names[currentQualityLevel]);
    }

    /// <summary>
    /// Enum.TryParse needs an exact member name, e.g. "pc_good" gives Quality.pc_good, while a name
    /// matching no member falls through to na.
    /// </summary>
    public static Quality QualityNameToQuality(string name)
    {
        Quality q = Quality.na;
        if(Enum.TryParse(name, out q))
        {
            return q;
        }
        return Quality.na;
    }

    /// <summary>
    /// Reverse of QualityNameToQuality: a linear search for the level whose name equals the enum's
    /// text, returning -1 when none matches, as for na.
    /// </summary>
    public static int GetIndexOfQualitySetting(Quality qual)
    {
        for (int a = 0; a < QualitySettings.names.Length; a++)
        {
            if (QualitySettings.names[a] == qual.ToString())
            {
                return a;
            }
        }
        return -1;
    }

    /// <summary>
    /// Wraps saveIndex into the slot's range, e.g. saveIndex 7 with 5 saves per slot gives 2.
    /// </summary>
    public int saveIndex_capped { get { return saveIndex % ServiceLocator.GetService<ServiceManager>().GetNumberOfSavesPerSlot(); } }
    /// <summary>
    /// none means unresolved; the lang getter fills it and SetLanguageTo resets it.
    /// </summary>
    public static LocalizedGroup.Language cachedLang = LocalizedGroup.Language.none;
    public static bool correctSaves = true;

    /// <summary>
    /// Resolution order: localization off gives English, then the cache, then the system language
    /// while prefs are unloaded, then the saved choice, with none or systemDefault falling back to
    /// the system language.
    /// </summary>
    public static LocalizedGroup.Language lang
    {
        get
        {
            if (!LocalizedLibrary.localizationTurnedOn) return LocalizedGroup.Language.en;

            if (cachedLang != LocalizedGroup.Language.none) return cachedLang;
            // Not cached on this path, so once prefs load, the next read picks up the saved choice
            // instead of the system language.
            if (!UserPrefsAreLoaded()) return GetSystemInternalLanguage();
            LocalizedGroup.Language desired = (LocalizedGroup.Language)I().UserPrefs().language;
            if (desired == LocalizedGroup.Language.none || desired == LocalizedGroup.Language.systemDefault) desired = GetSystemInternalLanguage();
            cachedLang = desired;
            return cachedLang;
        }
    }

    /// <summary>
    /// Maps Unity's system language onto the supported set; all three Chinese variants map to cn
    /// and any unlisted language to en.
    /// </summary>
    static LocalizedGroup.Language GetSystemInternalLanguage()
    {
        switch (Application.systemLanguage)
        {
            case SystemLanguage.French: return LocalizedGroup.Language.fr;
            case SystemLanguage.German: return LocalizedGroup.Language.de;
            case SystemLanguage.Spanish: return LocalizedGroup.Language.es;
            case SystemLanguage.English: return LocalizedGroup.Language.en;
            case SystemLanguage.Chinese:
            case SystemLanguage.ChineseSimplified:
            case SystemLanguage.ChineseTraditional:
                return LocalizedGroup.Language.cn;
            default: return LocalizedGroup.Language.en;
        }
    }

    /// <summary>
    /// Returning true from the wantsToQuit handler lets the quit go ahead after audio is stopped.
    /// </summary>
    private void Awake()
    {
        Application.wantsToQuit += KillAudio;
        developerSettings = DeveloperSettings.Get();
    }

    /// <summary>
    /// Stops every AudioSource found in the scene; both paths return true, so a failure while
    /// stopping never blocks quitting.
    /// </summary>
    static bool KillAudio()
    {
        try
        {
            AudioSource[] sources = FindObjectsOfType<AudioSource>();
            foreach (AudioSource source in sources) source.Stop();
            return true;
        }
        catch
        {
            return true;
        }
    }

    /// <summary>
    /// Each flag is sticky: once true it is never cleared here, so a save ever touched by an
    /// early-access build keeps that mark after being loaded in a full release.
    /// </summary>
    internal static void MarkEarlyAcessOrExperimental(MetaManager metaManager, DeveloperSettings ds)
    {
        if (!metaManager.everEarlyAccess_ifKnown)
            metaManager.everEarlyAccess_ifKnown = BuildProperties.isEarlyAccess;
        if (!metaManager.everExperimental_ifKnown)
            metaManager.everExperimental_ifKnown = BuildProperties.experimental;
        if (!metaManager.everFullRelease_ifKnown)
            metaManager.everFullRelease_ifKnown = BuildProperties.isFullRelease;
    }

    /// <summary>
    /// Priority order: debug override, console build, Steam Deck, then prefs; before prefs load a
    /// PC reports keyboardAndMouse instead of calling UserPrefs().
    /// </summary>
    public DeveloperSettings.ControlScheme ControlScheme()
    {
        if (UI_DebugBox.quickForceNinUI) return DeveloperSettings.ControlScheme.controller;
        if (BuildProperties.console) return DeveloperSettings.ControlScheme.controller;
        ServiceManager m;
        if (ServiceLocator.TryGetService<ServiceManager>(out m))
        {
            if (m.IsSteamDeck())
            {
                return DeveloperSettings.ControlScheme.controller;
            }
        }
        if (!UserPrefsAreLoaded()) return DeveloperSettings.ControlScheme.keyboardAndMouse;
        return (DeveloperSettings.ControlScheme)UserPrefs().controlMode;
    }

    public void ErrorHappened(LogType type, string msg)
    {
    }

    public delegate void ControlSwitchDelegate();
    /// <summary>
    /// Raised by SetControlSchemeTo, SetControllerIdTo, RefreshRemappedIcons and
    /// WaitForControllerChange; each raise checks for null first, because the event is null while
    /// nothing is subscribed.
    /// </summary>
    public event ControlSwitchDelegate controlSwitchDelegate;
    public void EnterState(MetaManagerState s)
    {
        state = s;
    }

    /// <summary>
    /// With both arguments at their defaults it warns and returns; otherwise only the scene name
    /// "emptyscene" triggers anything, and the tag alone does nothing more.
    /// </summary>
    public void SceneLoaded(string s = "noneSpecified", SceneTag st = SceneTag.notApplicable)
    {
        if (st == SceneTag.notApplicable && s == "noneSpecified")
        {
            Debug.LogWarning("no scene was specified");
            return;
        }

        if (s == "emptyscene") EmptySceneLoaded();
    }

    /// <summary>
    /// Starts the prefs load if needed, then applies the loaded settings through OnAppBegin once
    /// they are available.
    /// </summary>
    public void LoadUserSettings()
    {
        WaitForUserPrefsAndThen(() =>
        {
            UserPrefs().OnAppBegin();
           
        }, true);
    }
    /// <summary>
    /// The coroutine runs on this component, and andThen may be null when the caller only wants the
    /// load started.
    /// </summary>
    internal void WaitForUserPrefsAndThen(System.Action andThen, bool andLoad = false)
    {
        StartCoroutine(WaitForUserPrefsAndThen_R(andThen, andLoad));
    }
    IEnumerator WaitForUserPrefsAndThen_R(System.Action andThen, bool andLoad)
    {
        if (andLoad) PreLoadUserPrefs();
        // Polls once per frame; if a load ends without setting prefs (an empty file or an
        // unhandled storage result), the loop keeps waiting.
        while (!UserPrefsAreLoaded())
        {
            yield return null;
        }
        if (andThen != null) andThen();
    }

    /// <summary>
    /// During a battle outside the editor it returns before changing anything; it does not save
    /// prefs, so callers must call Save to persist the change.
    /// </summary>
    public void SetControlSchemeTo(DeveloperSettings.ControlScheme sch, bool doAlert = false)
    {
        Debug.Log("setting to " + sch.ToString());
        if (ServiceSingleton<GameManager>.I().currentState == GameManager.GameState.battle && !Application.isEditor) return; // stop dumb battle preview
        UserPrefs().controlMode = (int)sch;
        if (doAlert) ManagerSingleton<UIManager>.I().GetPanel<UI_BetterLittleAlert>(null, 0, -1).Go(InputController.str_controlScheme_switching.ToString(UI_Remapping.ControlSchemeString(sch)), 65);

        if (controlSwitchDelegate != null)
            controlSwitchDelegate();
    }

    /// <summary>
    /// Returns a position in Rewired's joystick list, not a joystick id. E.g. with ids [3, 7] and a
    /// stored id of 7 it returns 1; with a stored id of 5 it adopts id 3, saves it and returns 0;
    /// with no joysticks it returns 0 and changes nothing.
    /// </summary>
    public int ControllerIndex()
    {
        if (BuildProperties.console) return 0;
        int myControllerID = UserPrefs().controllerId;

        int indxOfDesiredController = -1;
        for (int a = 0; a < ReInput.controllers.Joysticks.Count; a++)
        {
            if (ReInput.controllers.Joysticks[a].id == myControllerID)
            {
                indxOfDesiredController = a;
                break;
            }
        }
        // If the stored id is gone, the first connected joystick is adopted and saved, and its
        // index in the list, 0, is returned.
        if (indxOfDesiredController == -1)
        {
            if (ReInput.controllers.Joysticks.Count > 0)
            {
                SetControllerIdTo(ReInput.controllers.Joysticks[0].id);
                return 0;
            }
            return 0;
        }
        return indxOfDesiredController;
    }

    /// <summary>
    /// Same search as ControllerIndex but returns the id. E.g. with ids [3, 7] and a stored id of 5
    /// it stores and returns 3; with no joysticks it returns 0 and leaves the stored id as it was.
    /// </summary>
    public int GetControllerId()
    {
        // unity input is just gonna fuck this all up
        if (BuildProperties.console) return 0;
        int unstableControllerId = UserPrefs().controllerId;
        bool foundPlayerInList = false;
        for (int a = 0; a < ReInput.controllers.Joysticks.Count; a++)
        {
            if (ReInput.controllers.Joysticks[a].id == unstableControllerId)
            {
                foundPlayerInList = true;
                break;
            }
        }
        if (!foundPlayerInList)
        {
            if (ReInput.controllers.Joysticks.Count > 0)
            {
                SetControllerIdTo(ReInput.controllers.Joysticks[0].id);
                return UserPrefs().controllerId;
            }
            return 0;
        }
        return UserPrefs().controllerId;
    }

    /// <summary>
    /// Raises the listeners without changing any state, so bindings and icons can be redrawn.
    /// </summary>
    public void RefreshRemappedIcons()
    {
        if (controlSwitchDelegate != null)
            controlSwitchDelegate();
    }

    /// <summary>
    /// Waits one frame before raising the listeners, so they run after the current frame's input
    /// changes.
    /// </summary>
    IEnumerator WaitForControllerChange()
    {
        yield return null;
        if (controlSwitchDelegate != null)
            controlSwitchDelegate();
    }

    public int ControllerId()
    {
        return UserPrefs().controllerId;
    }

    /// <summary>
    /// Unlike most setters here, this one saves prefs right away before notifying listeners.
    /// </summary>
    public void SetControllerIdTo(int controllerId)
    {
        UserPrefs().controllerId = controllerId;
        UserPrefs().Save();

        if (controlSwitchDelegate != null)
            controlSwitchDelegate();
    }

    /// <summary>
    /// Safe to call before prefs load, when it reports false instead of going through UserPrefs().
    /// </summary>
    public bool IgnoringOtherControllers()
    {
        if (!UserPrefsAreLoaded()) return false;
        return UserPrefs().ignoreOtherControllers;
    }

    public void SetControllerIgnoreTo(bool toggle)
    {
        UserPrefs().ignoreOtherControllers = toggle;
        UserPrefs().Save();
    }

    /// <summary>
    /// Returns early if prefs are already loaded or a load is pending. On the storage path it needs
    /// the service locator initialised and storage present; otherwise it logs and returns without
    /// setting the loading flag, so a later call can retry.
    /// </summary>
    public static void PreLoadUserPrefs()
    {
        if (userPreferences_preLoaded != null) return;
        if (loadingUserPrefs) return;

        ServiceManager m = ServiceLocator.GetService<ServiceManager>();
        if (!BuildProperties.userPrefsToPlayerPrefs)
        {
            if (ServiceLocator.IsInitialized != ServiceLocator.ServiceInitializationStatus.INITIALIZED || m == null || !m.storageExists)
            {
                Debug.LogError("we can't load user prefs yet, services or storage hasn't started");
                return;
            }
        }
        
        // Set before the asynchronous call so that calls made while it is pending return early at
        // the check above.
        loadingUserPrefs = true;
        // you have to make sure this is loaded before you use ANY method utilizing UserPrefs
        // we do this in game loader and main menu
        if (!BuildProperties.userPrefsToPlayerPrefs)
        {
            // Success with JSON parses it, and a parse failure falls back to fresh prefs; NotFound
            // and PermissionDenied also make fresh prefs. Any other result logs and leaves prefs
            // null, and the loading flag is cleared in every case so a later call can retry.
            ServiceLocator.GetService<ServiceManager>().LoadFileAsync(NewSaveManager.oobletsPrefsPath, (LaundryBear.PlatformServices.StorageResult success, string json) =>
            {
                switch (success)
                {
                    case LaundryBear.PlatformServices.StorageResult.Success:
                        // An empty file leaves userPreferences_preLoaded null, unlike a missing
                        // or unparsable file, so callers waiting on UserPrefsAreLoaded keep
                        // waiting.
                        if (json != null && json != "")
                        {
                            try
                            {
                                userPreferences_preLoaded = JsonUtility.FromJson<UserPreferences>(json);
                            }
                            catch
                            {
                                Debug.LogError("could not parse json");
                                MakeFreshUserPrefs();
                            }
                        }
                        else
                        {
                            Debug.LogError("json empty");

                        }
                        break;

                    case LaundryBear.PlatformServices.StorageResult.NotFound:
                    case LaundryBear.PlatformServices.StorageResult.PermissionDenied:
                        Debug.LogError("making new one");
                        MakeFreshUserPrefs();
                        break;

                    default:
                        Debug.LogError("Couldn't load the prefs.");
                        break;
                }
                loadingUserPrefs = false;
            });
        }

        else
        {
            // The PlayerPrefs path is synchronous, so prefs are available as soon as this returns;
            // an empty or unparsable string gives fresh prefs.
            string playerPrefsVersion = PlayerPrefs.GetString(playerPrefsName, "");
            if (playerPrefsVersion != "")
            {
                try
                {
                    userPreferences_preLoaded = JsonUtility.FromJson<UserPreferences>(playerPrefsVersion);
                }
                catch
                {
                    MakeFreshUserPrefs();
                }
            }
            else
            {
                MakeFreshUserPrefs();
            }
        }
    }
    /// <summary>
    /// Builds defaults from the current hardware through Init and applies them through OnAppBegin;
    /// nothing is written to storage here.
    /// </summary>
    static void MakeFreshUserPrefs()
    {
        userPreferences_preLoaded = new UserPreferences();
        userPreferences_preLoaded.Init();
        userPreferences_preLoaded.OnAppBegin();
    }

    public static bool UserPrefsAreLoaded()
    {
        return userPreferences_preLoaded != null;
    }

    /// <summary>
    /// If prefs are not loaded, it starts a load, reports an error screen on PC or console builds,
    /// and returns a temporary default object. That object is not stored in
    /// userPreferences_preLoaded, so changes made to it are not kept.
    /// </summary>
    public UserPreferences UserPrefs()
    {
        if (userPreferences_preLoaded == null)
        {
            WaitForUserPrefsAndThen(null, true);
            Debug.LogError("why are you trying to load user prefs here");

            if (BuildProperties.pc)
                OobletsExceptionDisplayer.OobletsException("prefs err", null);

            if (BuildProperties.console)
                OobletsExceptionDisplayer.OobletsException("*", null, false, true);

            return new UserPreferences().Init();
        }
        else
        {
            return userPreferences_preLoaded;
        }
    }

    /// <summary>
    /// Stores the enum's integer value, which is its position in the Resolution declaration; the
    /// caller must save to persist it.
    /// </summary>
    public void SetResolutionTo(UserPreferences.Resolution r)
    {
        UserPrefs().resolution = (int)r;
        UserPrefs().ApplyResolution();
    }

    public void SetWindowedTo(bool toggle)
    {
        UserPrefs().windowed = toggle;
        UserPrefs().ApplyWindowed();
    }

    /// <summary>
    /// These toggles are tri-state ints: 1 means on and -1 means off, while 0 is the untouched
    /// default that EnlargedUIToggled and LightningToggled treat as unset.
    /// </summary>
    public void SetBigUIModeTo(bool toggle)
    {
        UserPrefs().enlargedUIMode = toggle ? 1 : -1;
    }

    public void SetZoomModeTo(bool toggle)
    {
        UserPrefs().zoomMode = toggle ? 1 : -1;
    }

    public void SetLightningToggleTo(bool toggle)
    {
        UserPrefs().lightningToggled = toggle ? 1 : -1;
    }

    public void SetFarmToggleTo(bool toggle)
    {
        UserPrefs().farmToggle = toggle;
    }

    /// <summary>
    /// The value is an index into Unity's quality levels, applied at once.
    /// </summary>
    public void SetQualityLevelTo(int desiredGraphicsQuality)
    {
        UserPrefs().qualityLevel = desiredGraphicsQuality;
        UserPrefs().ApplyQualityLevel();
    }
    internal void SetFastModeTo(bool toggle)
    {
        UserPrefs().fasterRendering = toggle ? 1 : -1;
        UserPrefs().ApplyFastMode();
    }

    /// <summary>
    /// amt may be negative; ApplyVolume clamps the result to 0..1 and writes it back, e.g. 0.95 +
    /// 0.1 is stored as 1.
    /// </summary>
    public void IncreaseMusicVolume(float amt)
    {
        UserPrefs().musicVolume += amt;
        UserPrefs().ApplyVolume();

    }

    public void IncreaseOobmobileVolume(float amt)
    {
        UserPrefs().OMVol += amt;
        UserPrefs().ApplyVolume();
    }

    public void IncreaseSFXVolume(float amt)
    {
        UserPrefs().sfxVolume += amt;
        UserPrefs().ApplyVolume();
    }

    /// <summary>
    /// Values are applied to the mixer at once but written to storage only when andSave is true.
    /// </summary>
    public void SetVolumes(float sfx, float music, float oobmobileVol, bool andSave)
    {
        UserPrefs().sfxVolume = sfx;
        UserPrefs().musicVolume = music;
        UserPrefs().OMVol = oobmobileVol;
        UserPrefs().ApplyVolume();

        if (andSave) UserPrefs().Save();
    }

    /// <summary>
    /// Opens the new-game creator or the save-list panel depending on state; any other state opens
    /// nothing.
    /// </summary>
    public void EmptySceneLoaded()
    {
        if (state == MetaManagerState.createNewGame)
            ManagerSingleton<UIManager>.I().GetPanel<UI_SaveFileCreator2>(null, 0, -1);

        if (state == MetaManagerState.loadSavedGame)
            ManagerSingleton<UIManager>.I().GetPanel<UI_MultisaveLoadGame>(null, 0, -1).Init();
    }

    /// <summary>
    /// Does nothing until a GameManager exists. When due, a check that says not safe, or that
    /// throws, pushes the next attempt 10 seconds ahead; a save pushes it 3 minutes ahead (10
    /// minutes on Switch). E.g. at t=60 not safe gives a retry at 70, and a save at 70 gives the
    /// next attempt at 250.
    /// </summary>
    public void Update()
    {
        if (ServiceSingleton<GameManager>.instance == null) return;
        
        if (Time.time > nextSave)
        {
            nextSave = Time.time + 10; // autosaving is relatively expensive, let's not spam attempts
            try
            {
                if (!NewSaveManager.SafeToSave_ViaAutoSave())
                {
                    return;
                }
            }
            catch(Exception j)
            {
                Debug.LogError(j.Message);
                return;
            }

            nextSave = Time.time + 60 * 3;

            if (DeveloperSettings.Get().buildType == DeveloperSettings.BuildType.Switch)
            {
                nextSave = Time.time + 60 * 10;
            }
          
            ManagerSingleton<UIManager>.I().GetPanel<UI_BetterLittleAlert>(null, 0, -1).Go(TextLibrary.savingAlert, 25, "", 2, 0, AudioLibrary.Get().genericAlert2);
            ManagerSingleton<NewSaveManager>.I().SaveGame(); 
        }
    }

    /// <summary>
    /// Directory deletions are started asynchronously and their results ignored, while the table of
    /// contents is reset and written right away, possibly before the deletions finish.
    /// </summary>
    public static void ClearSaveData()
    {
        GetExistingSaves((paths) =>
        {
            foreach (string path in paths)
            {
                ServiceLocator.GetService<ServiceManager>().DeleteDirectoryAsync(path, (result) =>
                {
                    return;
                });
            }
            
        });

        
        OobletsTOCHolder.I().New();
        NewSaveManager.WriteFile_TOC(null);
    }

    /// <summary>
    /// Lists the directories under the save-data folder; doTruncate is passed straight to the
    /// storage service.
    /// </summary>
    public static void GetExistingSaves(Action<string[]> onGetSavesComplete, bool doTruncate = true)
    {
        ServiceLocator.GetService<ServiceManager>().GetDirectories(NewSaveManager.FOLDER_SAVEDATA, (paths) =>
        {
            onGetSavesComplete(paths);
        }, doTruncate);
    }

    /// <summary>
    /// gameName becomes empty for a null save. On success it closes the load panel, rebuilds event
    /// chains, and builds the transition from lastKnownScene, read after the load so it holds the
    /// loaded value, then enters the game state and starts the scene load. On failure it shows an
    /// error tip and re-enables the load panel.
    /// </summary>
    public void LoadGameViaPath(OobletsTOC.SaveGame sg)
    {
        gameName = sg == null ? "" : sg.GameNameCorrected();
        ManagerSingleton<NewSaveManager>.I().LoadGame(sg, () => {

            UI_MultisaveLoadGame.TryCloseImmediate();
            ServiceSingleton<GameManager>.I().CreateEventChains(false);//  recreate msgs so any changes in update are reflected, eg. steam deck switch over

            SceneTag sTag = I().lastKnownScene;
            ServiceSingleton<GameManager>.I().sceneTransition = new SceneTransition(sTag, 0.4f, 0.4f, SceneTransition.TravelMode.fromSave);
            I().EnterState(MetaManager.MetaManagerState.game);
            ServiceSingleton<GameManager>.I().BeginLoadScene();
        }, () => {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null, 0, -1).Init(UI_ErrorTip.fileDoesntExist.ToString(), -1, false, true);
            if (UI_MultisaveLoadGame.instance != null) UI_MultisaveLoadGame.instance.UnblockInteractions(true);
        });
    }

    /// <summary>
    /// Rewrites the paths array in place, turning each slash character into '*', then parses the
    /// last segment without ".sav" as an int and keeps the largest. E.g. "s/3.sav", "s\12.sav" and
    /// "s/auto.sav" give originalPath + "/12.sav"; with no numeric name the callback gets an empty
    /// string.
    /// </summary>
    void GetLatestSaveOnGetFilesComplete(string[] paths, string originalPath, System.Action<string> onGetLatestComplete)
    {
        int biggestNumber = -1;
        for (int a = 0; a < paths.Length; a++)
        {
            paths[a] = paths[a].Replace(@"∕", "*").Replace(@"\", "*").Replace(@"/", "*");
            string[] split = paths[a].Split('*');
            int n;

            if (int.TryParse(split[split.Length - 1].Replace(".sav", ""), out n))
            {
                if (n > biggestNumber)
                {
                    biggestNumber = n;
                }
            }
        }

        if (biggestNumber == -1)
        {
            onGetLatestComplete(string.Empty);
            return;
        }

        onGetLatestComplete(originalPath + "/***.sav".Replace("***", biggestNumber.ToString()));
    }

    /// <summary>
    /// Uses only the Hours component, so whole days are dropped: 90061 seconds (1d 1h 1m 1s) gives
    /// "01h:01m:01s".
    /// </summary>
    string PrettyTime(int seconds)
    {
        TimeSpan t = TimeSpan.FromSeconds(seconds);

        return string.Format("{0:D2}h:{1:D2}m:{2:D2}s",
                        t.Hours,
                        t.Minutes,
                        t.Seconds);
    }

    /// <summary>
    /// E.g. on a Tuesday the 14th this gives "gm_Tuesday14_&lt;ticks&gt;"; consoles leave the day
    /// part empty, giving "gm__&lt;ticks&gt;". The ticks keep names apart, and saveIndex restarts
    /// at 0.
    /// </summary>
    public void CreateNewSaveFile()
    {
        string dayString = BuildProperties.console ? "" : System.DateTime.Now.DayOfWeek.ToString() + System.DateTime.Now.Day.ToString();
        gameName = "gm_" + dayString + "_" + System.DateTime.Now.Ticks.ToString();
        saveIndex = 0;
    }

    #region saving
    public int savedIndex { get; set; }
    public bool isSaved { get; set; }
    /// <summary>
    /// Fixed at true for this class.
    /// </summary>
    public bool isImportantInstance { get { return true; } } // denotes that we definietly want to save this object. may only be useful for gameManager or metaManager

    /// <summary>
    /// Stamps the UTC time, the player's transform and the current scene before serialising, so
    /// Player.instance must exist when this is called.
    /// </summary>
    public void Save(NewSaveManager saveManager)
    { // called when entering a new scene (autosaving), and pressing save button
        saveFileDate = DateTime.UtcNow.Ticks;
        lastKnownPosition = Player.instance.transform.position;
        lastKnownRotation = Player.instance.transform.rotation;
        lastKnownScene = ServiceSingleton<GameManager>.I().WhatSceneAreWeIn();
        new MetaManager_Save().Save(saveManager, this);
    }
    #endregion

    private void Awake_Auth()
    {
      
    }

    #region com quitting
    public bool gameLoading;
    public bool quitting;
    #endregion

    /// <summary>
    /// Stops audio directly first, then asks the platform service to quit.
    /// </summary>
    public void QuitRoutine()
    {
        KillAudio();
        ServiceLocator.GetService<IPlatform>().Quit();
    }

    /// <summary>
    /// Clearing the cache makes the next lang read resolve from the new pref; the pref is not saved
    /// here.
    /// </summary>
    internal void SetLanguageTo(LocalizedGroup.Language desiredLanguage)
    {
        cachedLang = LocalizedGroup.Language.none;
        UserPrefs().language = (int)desiredLanguage;
    }


    public enum BuildValidateState { unknown, failed, success }
    /// <summary>
    /// Member names must match Unity's quality level names exactly, because the conversions above
    /// map between them by name.
    /// </summary>
    public enum Quality { na, pc_fastest, pc_fast, pc_simple, pc_good, pc_beautiful, pc_fantastic, nintendoSwitch, xboxBasic }
    public enum MetaManagerState { none, createNewGame, loadSavedGame, game, disclaimer, splash }

    [System.NonSerialized] public bool dontAllowSave;

    /// <summary>
    /// Serialised with JsonUtility, so only public fields are persisted; the wrapper properties
    /// below store their state through the backing bool fields.
    /// </summary>
    [System.Serializable]
    public class UserPreferences
    {
        /// <summary>
        /// Stored as an int in prefs, so the declaration order is the saved value and must not be
        /// reordered; ResolutionToVector also parses the member names for width and height.
        /// </summary>
        public enum Resolution { _1920x1080, _1024x576, _1280x720, _3840x2160, _2560x1440, _1600x900, _2560x1600, _1920x1200, _1280x800, _2560x1080, _1366x768, _3440x1440 }

        /// <summary>
        /// Holds a DeveloperSettings.ControlScheme as its integer value.
        /// </summary>
        public int controlMode;
        public bool ignoreOtherControllers;                                            // used in input controller file to force users to use the 1st instance of a device written on by rewired. workaround due to multi-keyboard problem
        public int controllerId = -1;                                                       // unstable, prone to break

        public bool windowed;
        public float musicVolume = 1;
        public float sfxVolume = 1;
        public float OMVol = 1;
        public bool seasonalContentDisabled;
        /// <summary>
        /// Stored inverted, so the default false means seasonal content is on.
        /// </summary>
        public bool seasonalContent { get { return !seasonalContentDisabled; } set { seasonalContentDisabled = !value; } }
        public int qualityLevel;
        public int lang;
        public int language;
       
        /// <summary>
        /// -1 means unset, and CurrentResolution then picks a size from the screen's aspect.
        /// </summary>
        public int resolution = -1;

        public int enlargedUIMode; // 0 is neutral, 1 is yes, -1 is no
        public int lightningToggled;
        public bool farmToggle = true;

        public bool maskMode;
        public int zoomMode;

        public int fasterRendering;

        public bool vignetteDisabled;
        public bool vignetteEnabled { get { return !vignetteDisabled; } set { vignetteDisabled = !value; } }
        public bool getFasterRendering { get { return fasterRendering == 1; } }

        public bool MaskMode()
        {
            return false;
        }

        public string ToJson()
        {
            return JsonUtility.ToJson(this);
        }

        /// <summary>
        /// On the storage path the write is asynchronous and failures open an error panel (quota or
        /// generic); the PlayerPrefs path writes and flushes synchronously.
        /// </summary>
        public void Save()
        {
            string json = this.ToJson();
            string path = NewSaveManager.oobletsPrefsPath;
                
            if (!BuildProperties.userPrefsToPlayerPrefs)
            {
                ServiceLocator.GetService<ServiceManager>().SaveFileAsync(path, json, (result) =>
                {
                    switch (result)
                    {
                        case StorageResult.Success:
                            Debug.Log("saved to " + path);
                            break;

                        case StorageResult.OutOfQuota:
                            ManagerSingleton<UIManager>.I().GetPanel<UI_PlatformSaveError>(null, 0, -1).SetErrorType(UI_PlatformSaveError.SaveErrorType.OutOfQuota, null);
                            break;

                        default:
                            ManagerSingleton<UIManager>.I().GetPanel<UI_PlatformSaveError>(null, 0, -1).SetErrorType(UI_PlatformSaveError.SaveErrorType.Generic, null);
                            break;
                    }
                });
            }
            else
            {
                PlayerPrefs.SetString(playerPrefsName, json);
                PlayerPrefs.Save();
            }
        }

        public void ApplyWindowed()
        {
            Screen.fullScreen = !windowed;
            Screen.fullScreenMode = windowed ? FullScreenMode.Windowed : FullScreenMode.FullScreenWindow;
        }

        /// <summary>
        /// Tells every MonoBehaviour that implements IQualityObject to refresh before the level
        /// changes; exceptions are swallowed per object so one failure doesn't stop the rest.
        /// </summary>
        public void ApplyQualityLevel()
        {
            MonoBehaviour[] allMBs = MonoBehaviour.FindObjectsOfType<MonoBehaviour>();
            for (int a = 0; a < allMBs.Length; a++)
            {
                try
                {
                    IQualityObject qo = allMBs[a] as IQualityObject;
                    if (qo == null) continue;
                    qo.RefreshQualitySettings();
                }
                catch
                {

                }
            }
            QualitySettings.SetQualityLevel(qualityLevel);
        }

        /// <summary>
        /// Only fasterRendering == 1 counts as fast (antialiasing 1, no shadows, no pixel lights);
        /// both 0 and -1 give antialiasing 2, all shadows and 2 pixel lights.
        /// </summary>
        public void ApplyFastMode()
        {
            QualitySettings.antiAliasing = getFasterRendering ? 1 : 2;
            QualitySettings.shadows = getFasterRendering ? UnityEngine.ShadowQuality.Disable : UnityEngine.ShadowQuality.All;
            QualitySettings.pixelLightCount = getFasterRendering ? 0 : 2;
        }

        public void ApplyMaskMode()
        {
           
          
        }

        /// <summary>
        /// Clamps each volume to 0..1, stores the clamped value, and pushes it to the mixer's
        /// exposed parameters through AudioManager.LogScaledVol.
        /// </summary>
        public void ApplyVolume()
        {
            musicVolume = Mathf.Clamp(musicVolume, 0f, 1f);
            ServiceSingleton<AudioManager>.I().audioMixer.SetFloat("userMusicVolume", AudioManager.LogScaledVol(musicVolume));

            sfxVolume = Mathf.Clamp(sfxVolume, 0f, 1f);
            ServiceSingleton<AudioManager>.I().audioMixer.SetFloat("userSFXVolume", AudioManager.LogScaledVol(sfxVolume));

            OMVol = Mathf.Clamp(OMVol, 0f, 1f);
            ServiceSingleton<AudioManager>.I().audioMixer.SetFloat("userOMVolume", AudioManager.LogScaledVol(OMVol));


            float test;
            if (!ServiceSingleton<AudioManager>.I().audioMixer.GetFloat("userMusicVolume", out test))
            {
                test = -1000;
            }

        }

        /// <summary>
        /// A 1280x800 screen forces index 8, the position of _1280x800 in the enum, and stores it.
        /// Otherwise an unset value picks by aspect, e.g. a 2560x1600 screen gives 1600/2560 =
        /// 0.625 and so _1920x1200, while a 1920x1080 screen gives _1920x1080; a set value is
        /// returned as stored.
        /// </summary>
        public Resolution CurrentResolution()
        {
            if (Screen.currentResolution.height == 800)
            {
                if (Screen.currentResolution.width == 1280)
                { // steam deck. odd, when upgrading its coming up short with a shitty resolution of 1221 etc
                    resolution = 8;
                    return Resolution._1280x800;
                }
            }

            if (resolution == -1)
            {
                if (Mathf.Approximately((float)(((double)Screen.currentResolution.height / (double)Screen.currentResolution.width)), 0.625f))
                {
                    return Resolution._1920x1200;
                }
                return Resolution._1920x1080;
            }
            return (Resolution)resolution;
        }

        public void ApplyResolution()
        {
            ApplyResolutionTo((Resolution)resolution);
        }

        /// <summary>
        /// Keeps the current full-screen mode while changing size.
        /// </summary>
        public static void ApplyResolutionTo(Resolution r)
        {
            int[] wH = ResolutionToVector(r);
            Screen.SetResolution(wH[0], wH[1], Screen.fullScreenMode);
        }

        /// <summary>
        /// Values above the last enum member fall back to 1024x576. Otherwise the name is parsed,
        /// e.g. _2560x1440 becomes "2560x1440" and then [2560, 1440].
        /// </summary>
        public static int[] ResolutionToVector(Resolution r)
        {
            if ((int)r > (int)Enum.GetValues(typeof(Resolution)).Cast<Resolution>().Last())
            {
                return ResolutionToVector(Resolution._1024x576);
            }

            string resString = r.ToString().Replace("_", "");

            int width = int.Parse(resString.Split('x')[0]);
            int height = int.Parse(resString.Split('x')[1]);
            int[] ret = new int[2] { width, height };
            return ret;
        }

        /// <summary>
        /// E.g. 1920/1080 = 1.777 gives "16:9", 1920/1200 = 1.6 gives "16:10", and 3440/1440 =
        /// 2.389 gives "21:9"; a ratio outside these bands returns the raw float as text.
        /// </summary>
        public static string ResolutionToAspectRatio(Resolution r)
        {

            int[] wHArray = ResolutionToVector(r);
            float widthFloat = 1 * wHArray[0];
            float heightFloat = 1 * wHArray[1];
            float division = (widthFloat / heightFloat);

            if (division >= 1.77f && division < 1.79f) return "16:9";
            if (division >= 1.59f && division < 1.61f) return "16:10";
            if (division >= 2.3f && division < 2.4f) return "21:9";

            return division.ToString();
        }

        /// <summary>
        /// Returns the fixed order listed below, or that order flipped when reverse is true, and
        /// logs an error when the count differs from the enum's name count.
        /// </summary>
        public static Resolution[] GetAllResolutions_SortedBySize(bool reverse)
        {
            Resolution[] toReturn = new Resolution[]
            {
                Resolution._1024x576,
                Resolution._1280x720,
                Resolution._1600x900,
                Resolution._1920x1080,
                Resolution._1920x1200,
                Resolution._2560x1440,
                Resolution._2560x1600,
                Resolution._3840x2160,
                Resolution._1280x800
            };

            if (toReturn.Length != Enum.GetNames(typeof(Resolution)).Length)
            {
                Debug.LogError("supported resolution mismatch");
            }

            if (reverse) Array.Reverse(toReturn);
            return toReturn;
        }

        /// <summary>
        /// PC only; it switches to controller when at least one joystick is connected and never
        /// switches back to keyboard here.
        /// </summary>
        public void DetectController()
        {
            if (!BuildProperties.pc)
            {
                return;
            }
            if (ManagerSingleton<InputController>.I().Controller().controllers.Joysticks.Count >= 1)
            {
                MetaManager.I().SetControlSchemeTo(DeveloperSettings.ControlScheme.controller);
            }
        }

        /// <summary>
        /// Returns this so it can be chained, as UserPrefs() does. On a Deck, resolution is first
        /// set to 8, so CurrentResolution returns 8 again; on a fresh object elsewhere it is -1 and
        /// the screen's aspect decides.
        /// </summary>
        public UserPreferences Init()
        {
            controllerId = -1;
            musicVolume = 1;
            sfxVolume = musicVolume;
            OMVol = musicVolume;
            windowed = false;
            farmToggle = true;
            bool deck = false;
            ServiceManager m;
            if (ServiceLocator.TryGetService<ServiceManager>(out m))
            {
                if (m.IsSteamDeck())
                {
                    deck = true;
                    resolution = (int)Resolution._1280x800;
                }
            }
            resolution = (int)CurrentResolution();
           

            qualityLevel = deck ? 6 : QualitySettings.GetQualityLevel();
            controlMode = deck ? (int)DeveloperSettings.ControlScheme.controller : (int)DeveloperSettings.ControlScheme.keyboardAndMouse;
            
            return this;
        }

        /// <summary>
        /// Steam builds on a Deck always report true; otherwise only 1 is true, and both 0 and -1
        /// give false.
        /// </summary>
        internal bool EnlargedUIToggled()
        {
            ServiceManager m;

            if (BuildProperties.steam && ServiceLocator.TryGetService<ServiceManager>(out m))
            {
                if (m.IsSteamDeck())
                {
                    return true;
                }
            }

            switch (enlargedUIMode)
            {
                case -1: return false;
                case 1: return true;
                case 0: return false;
            }
            return false;
        }
        /// <summary>
        /// Unset (0) defaults to on, except for Switch builds; 1 is on, and -1 or any other value
        /// is off.
        /// </summary>
        internal bool LightningToggled()
        {
            switch (lightningToggled)
            {
                case -1: return false;
                case 1: return true;
                case 0:
                    switch (DeveloperSettings.Get().buildType)
                    {
                        case DeveloperSettings.BuildType.Switch: return false;
                        default:
                            return true;
                    }
            }
            return false;
        }

        /// <summary>
        /// Console builds force the controller scheme, while others detect a joystick. Volume is
        /// applied on every platform; PC also applies windowed mode and quality, then re-detects
        /// and applies the resolution, while other platforms apply quality and set the level again
        /// directly.
        /// </summary>
        internal void OnAppBegin()
        {
            if (!BuildProperties.console)
                DetectController();
            else
                controlMode = (int)DeveloperSettings.ControlScheme.controller;

            ApplyVolume();

            if (BuildProperties.pc)
            {
                ApplyWindowed();
                ApplyQualityLevel();
                resolution = (int)CurrentResolution();
                ApplyResolution();
            }
            else
            {
                ApplyQualityLevel();
                QualitySettings.SetQualityLevel(qualityLevel);
            }
        }
    }

    [Serializable]
    class JsonHelper{ public bool ok; public string user; }
}
