/*
 * Runtime developer overlay drawn with Unity's immediate-mode GUI and driven each frame from
 * Update. Update toggles the menu from an input button, polls a key for move previews, and builds
 * a string from controller presses; when the right bumper is pressed, that string is matched
 * against fixed sequences that open confirmation dialogs or context menus whose callbacks
 * teleport, reset managers or dump state. OnGUI draws a version box and, only when AllowDebug
 * passes, a grid of mode buttons. The chosen mode is kept in the static debuggingMode string and
 * dispatched to the matching manager's own debug GUI. AllowDebug and GetDateOverride both read a
 * text token file in the user's Documents folder, which is cached in static fields after the first
 * read, and RestartApp tears down persistent objects and services before reloading the main menu
 * scene.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using System.IO;
using TMPro;
using Patoots;
using LaundryBear;
/// <summary>
/// Awake marks this object DontDestroyOnLoad, so one instance normally outlives scene changes; the
/// static instance property finds it lazily.
/// </summary>
public class DebugGUI : MonoBehaviour
{
    /// <summary>
    /// Flipped only in Update, by the debug menu button and only when GameManager.BuildIsAuth
    /// returns true; OnGUI draws nothing while it is false.
    /// </summary>
    bool debugMenuEnabled = false;
    /// <summary>
    /// Value written to every Canvas on the next ToggleCanvases call before being inverted, so
    /// starting at false means the first call hides them all.
    /// </summary>
    bool canvasesEnabled = false;
    Transform freeCamTarget;
    public float camSpeed;

    public string testText = "hello";
    public Reward[] test;
    private DeveloperSettings developerSettings;
    CameraSetting instancedCameraSetting;
    /// <summary>
    /// Backing field for instance; Unity's overloaded bool conversion makes a destroyed DebugGUI
    /// count as missing, so the property searches again.
    /// </summary>
    static DebugGUI _instance;
    public int ql;
    /// <summary>
    /// res0 and res1 hold the width and height typed into DebugScreenResolution's two text areas.
    /// </summary>
    string res0;
    string res1;
    public GUISkin skin;
    /// <summary>
    /// Letters appended by ControllerCheatDetection for each d-pad press; cleared by the left
    /// bumper and by some of the matched sequences.
    /// </summary>
    string cheatSequence = "";
    /// <summary>
    /// Static so the selected debug page survives across scenes; null or empty means no page is
    /// selected and every mode button is drawn.
    /// </summary>
    public static string debuggingMode;
    public BattleMove_New[] movesToPreview;
    bool playerHidden;
    public Mesh testMesh;
    public Material maskMaterial;
    public static DebugGUI instance
    {
        get
        {
            // FindObjectOfType runs only when the cache is null or destroyed, and can still return
            // null if no DebugGUI exists in any loaded scene.
            if (!_instance)
            {
                _instance = FindObjectOfType<DebugGUI>();

            }

            return _instance;
        }
    }
    /// <summary>
    /// Hard-wired to true; no other state is consulted.
    /// </summary>
    public static bool DebugGUIEnabled
    {
        get
        {
            return true;
        }
    }
    /// <summary>
    /// Needs an FPS component on this same GameObject, because fps is dereferenced right after
    /// GetComponent to start it disabled until the "toggle fps" button turns it on.
    /// </summary>
    private void Awake()
    {
        developerSettings = DeveloperSettings.Get();
        fps = GetComponent<FPS>();
        fps.enabled = false;
        debuggingMode = "";
        DontDestroyOnLoad(gameObject);



        // Shuffles the prefab array once so the "Test particles" button walks through it in a
        // random order that stays fixed for the session.
        HelperMonkey.RandomizeBuiltinArray(particleTest);
    }
    public OobletsItem sticker2;
    public BattleMove_New movepreviewed;
    /// <summary>
    /// Index of the next particleTest prefab to spawn; wraps to 0 after the last.
    /// </summary>
    int particleTestIndex;
    public GameObject[] particleTest;
    /// <summary>
    /// Pairs an exception message with the unscaled time it was recorded. Stale returns true once
    /// more than 15 unscaled seconds have passed, for example created at 100 and checked at 115.5
    /// gives 15.5 &gt; 15.
    /// </summary>
    [Serializable]
    public class OobletsErrorLog
    {
        public string exception;
        public float time;

        public OobletsErrorLog(string exception, float time)
        {
            this.exception = exception;
            this.time = time;
        }
        public bool Stale()
        {
            // Unscaled time keeps the 15 second window running even when Time.timeScale is 0.
            return Time.unscaledTime - time > 15;
        }
    }
    FPS fps;
    public static bool debugHigherChance = false;
    /// <summary>
    /// Synchronous restart path. Every MonoBehaviour's GameObject is destroyed unless the
    /// behaviour's exact runtime type is ServiceManager, the input manager or DataManager, or,
    /// outside Xbox One and Xbox Series builds, OobletsTOCHolder. Because the comparison is on the
    /// exact type, subclasses of those types are destroyed. Because the whole GameObject is
    /// destroyed, any behaviour sharing a GameObject with a non-exempt one goes with it.
    /// </summary>
    public static void RestartApp_Old()
    {
        #region developer
        // The build type is read once before the loop, so the exemption rule is the same for every
        // object.
        DeveloperSettings.BuildType buildT = DeveloperSettings.Get().buildType;
        #endregion developer
        ManagerSingleton<MusicManager>.I().ManualEnd();

        MonoBehaviour[] mBs = FindObjectsOfType<MonoBehaviour>();
        for (int i = 0; i < mBs.Length; i++)
        {
            if (mBs[i].GetType() != typeof(ServiceManager))
            {
                if (mBs[i].GetType() != typeof(Rewired.InputManager))
                {
                    if (mBs[i].GetType() != typeof(DataManager))
                    {
                        #region developer
                        if (buildT == DeveloperSettings.BuildType.xboxOne || buildT == DeveloperSettings.BuildType.xboxSeries)
                        {
                            Destroy(mBs[i].gameObject);
                        }
                        else
                        {
                            if (mBs[i].GetType() != typeof(OobletsTOCHolder))
                                Destroy(mBs[i].gameObject);
                        }
                        #endregion developer
                    }
                }
            }
        }
        // AudioSources are components, not MonoBehaviours, so the loop above does not reach them;
        // their GameObjects are destroyed here.
        AudioSource[] aSrc = FindObjectsOfType<AudioSource>();

        for (int i = 0; i < aSrc.Length; i++)
        {
            Destroy(aSrc[i].gameObject);
        }

        if (UIPlayer.instance != null) Destroy(UIPlayer.instance.gameObject);

        ServiceLocator.TryGetService(out SceneService sceneService);
        // Single mode unloads every loaded scene and loads the main menu in their place.
        sceneService.LoadScene("NewMainMenu", LoadSceneMode.Single);
    }

    /// <summary>
    /// The coroutine runs on the ServiceLocator instead of on this object. LoadMainMenu spares the
    /// ServiceLocator's root while it destroys other persistent roots, so the coroutine keeps
    /// running through the teardown.
    /// </summary>
    public static void RestartApp()
    {
        Debug.Log("where");
        LaundryBear.ServiceLocator.Instance.StartCoroutine(LoadMainMenu());
        return;
    }

    /// <summary>
    /// Restart sequence: switch to an empty temporary scene, unload the old one and wait, end the
    /// music, then destroy persistent roots except the three kept types. Next, destroy every
    /// AudioSource, reload GameManager, reinitialize the services and finally load the main menu.
    /// The steps run in this order across several frames.
    /// </summary>
    private static IEnumerator LoadMainMenu()
    {
        // The temporary scene is never unloaded explicitly; the Single-mode load at the end
        // replaces it.
        Scene returnToMenu = SceneManager.CreateScene("ReturnToMenu");
        // The current scene is captured before the active scene changes, so its name can be passed
        // to the unload below.
        Scene currScene = SceneManager.GetActiveScene();

        // Set active scene to our temp! (so our DontDestroyOnLoads are preserved)
        SceneManager.SetActiveScene(returnToMenu);

        SceneService sceneService;
        ServiceLocator.TryGetService(out sceneService);

        // Unload old scene in the background
        yield return sceneService.UnloadSceneAsync(currScene.name);

        // Music is stopped only after the old scene has finished unloading.
        ManagerSingleton<MusicManager>.I().ManualEnd();

        // Destroy DontDestroyOnLoads
        Scene ddolScene = ServiceLocator.Instance.gameObject.scene;
        // The persistent scene is reached through the ServiceLocator's own GameObject, and its
        // root objects are listed into this buffer.
        List<GameObject> roots = new List<GameObject>();
        ddolScene.GetRootGameObjects(roots);

        foreach (GameObject root in roots)
        {
            // TryGetComponent checks only the root GameObject itself, so a kept component sitting
            // on a child does not protect its root from being destroyed.
            if (!root.TryGetComponent<FadeInFadeOut>(out _) &&
                !root.TryGetComponent<ServiceLocator>(out _) &&
                !root.TryGetComponent<OobletsTOCHolder>(out _))
            {
                Destroy(root);
            }
        }

        // Destroy any AudioSources
        AudioSource[] audioSources = FindObjectsOfType<AudioSource>();
        // FindObjectsOfType runs after the root destruction above; Destroy takes effect at the end
        // of the frame, so sources under those roots can be found and destroyed a second time
        // here.
        for (int i = 0; i < audioSources.Length; i++)
        {
            Destroy(audioSources[i].gameObject);
        }

        if (UIPlayer.instance != null) Destroy(UIPlayer.instance.gameObject);

        // Reload GameManager
        foreach (IEnumerator r in ServiceLocator.ReloadService<GameManager>())
        {
            while (r.MoveNext());
        }

        // Reinitialize services
        ServiceLocator.TryGetService(out GameManager gameManager);
        // Runs after the enumerators returned by ReloadService<GameManager> were drained with
        // MoveNext in the loop above. That loop waits for nothing a step yields, so the reload
        // finishes within this frame before managers are told to initialize.
        gameManager.OnManagersInitialized();

        (ServiceLocator.Instance as Services).SetInstances();

        // AudioManager's instance variables are reset after every AudioSource was destroyed above.
        ServiceLocator.TryGetService(out AudioManager audioManager);
        audioManager.ResetInstanceVariables();

        // Load in the Main Menu
        var loadMenu = sceneService.LoadSceneAsync("NewMainMenu", LoadSceneMode.Single);
        // Yielding the async load waits until the main menu has finished loading before the
        // coroutine ends.
        yield return loadMenu;
    }

    /// <summary>
    /// Empty or null means the file has not been read yet; the literal "null" marks a file that was
    /// missing or could not be read.
    /// </summary>
    private static string tokenFileCache = "";
    /// <summary>
    /// Once true, TokenFileContains returns false immediately without touching the disk again.
    /// </summary>
    static bool tokenFileKnownToNotExist = false;

    /// <summary>
    /// Reads the Documents-folder token file at most once and caches its text. A file that exists
    /// but is empty leaves the cache empty, so each later call reads it again.
    /// </summary>
    private static string TokenFile()
    {
        try
        {
            if (tokenFileCache == "" || tokenFileCache == null)
            {
                // The path is joined with a backslash separator onto the MyDocuments folder.
                string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);

                // The token is a text file in the user's Documents folder
                path = path + ("\\stelboo.txt");

                // Check if the file exists
                if (!File.Exists(path))
                {
                    tokenFileKnownToNotExist = true;
                    tokenFileCache = "null";
                }
                else
                {
                    // Read the entire file into a string
                    tokenFileCache = File.ReadAllText(path);
                }
            }
        }
        catch
        {
            // Any exception from the folder lookup or the read is treated the same as a missing
            // file.
            tokenFileKnownToNotExist = true;
            tokenFileCache = "null";
        }

        return tokenFileCache;
    }

    /// <summary>
    /// Case-insensitive substring test over the whole file text, so "Developer" anywhere, even
    /// mid-word, matches "developer". A null key throws inside the try and yields false.
    /// </summary>
    public static bool TokenFileContains(string key)
    {
        if (tokenFileKnownToNotExist)
        {
            return false;
        }

        try
        {
            if (TokenFile().ToLower().Contains(key.ToLower()))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        catch
        {
            return false;
        }
    }
    /// <summary>
    /// Three states: 0 not yet checked, 1 token found, -1 not found. The result is fixed for the
    /// session, so editing the file only takes effect after a restart.
    /// </summary>
    static int tokenDetected = 0;
    /// <summary>
    /// Always true in the editor. In builds it depends on the token file containing "developer" in
    /// any case, checked once and remembered in tokenDetected.
    /// </summary>
    public static bool AllowDebug()
    {
        if (Application.isEditor)
        {
            return true;
        }

        if (tokenDetected == 0)
        {
            tokenDetected = TokenFileContains("developer") ? 1 : -1;
        }

        if (tokenDetected == 1)
        {
            return true;
        }

        return false;
    }

    string disp1 = "";
    public static bool neverJunkGet = false;
    private void OnGUI()
    {
        // Scales both axes by Screen.width / 1920 around the top-left corner, so the layout is
        // authored for a 1920-wide screen; at 1280 wide the factor is about 0.667. Height does not
        // affect the factor.
        GUIUtility.ScaleAroundPivot(new Vector2(Screen.width * 1f / 1920f, Screen.width * 1f / 1920f), Vector2.zero);

        // The custom skin applies only when debug is allowed; otherwise null selects Unity's
        // default skin.
        GUI.skin = AllowDebug() ? skin : null;
        if (debugMenuEnabled)
        {

            DateTime dateTime = new DateTime(developerSettings.dateOfBuild);


            // The version box is shown to anyone who opens the menu; the AllowDebug check just
            // below stops everything else for non-debug users.
            string versionString = DeveloperSettings.VersionString(true);

            GUILayout.Box(versionString);

            if (!AllowDebug())
            {
                return;
            }

            // The persistent data path is shown only on PC builds.
            if (BuildProperties.pc)
            {
                GUILayout.Box(Application.persistentDataPath);
            }

            if (GUILayout.Button("patoot quests"))
            {
                ManagerSingleton<UIManager>.I().GetPanel<UI_RealtimeQuests>(null, 0, -1).Init();
            }
            if (GUILayout.Button("random patoot"))
            {
                // Picks a random entry from the patoot library and adds it by name.
                ManagerSingleton<PatootManager>.I().AddPatoot(HelperMonkey.RandomFromArray(PatootLibrary.Get().patoots).name, false);
            }
            if (GUILayout.Button("patoot groups"))
            {
                ManagerSingleton<UIManager>.I().GetPanel<UI_PatootGroups>(null, 0, -1).Init();
            }
            if (GUILayout.Button("test"))
            {
                ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.tookNap, 1);

            }

            if (GUILayout.Button("cart"))
            {
                CartArriver.LoadScene();
            }

            if (GUILayout.Button("port forward cutscene"))
            {
                GraphicsLibrary.Get().PortforwardCamStuff("routA");
            }

            if (GUILayout.Button("port forward cutscene 2"))
            {
                GraphicsLibrary.Get().PortforwardCamStuff("routB");
            }

            // The quick start button appears only while the main menu exists.
            if (UI_NewMainMenu.instance != null)
            {
                if (GUILayout.Button("draw quick start buttons"))
                {
                    if (UI_NewMainMenu.instance != null)
                        UI_NewMainMenu.instance.DrawDebugScenarioButtons();
                }
            }

            // Drawn at a fixed Rect rather than through layout, in the scaled GUI coordinates set
            // at the top of OnGUI.
            if (GUI.Button(new Rect(Screen.width - 100, 0, 100, 50), "restart app"))
            {
                // RestartApp is passed as the callback of a circle-mode fade to black, so the
                // teardown starts from that callback.
                FadeInFadeOut.I().BeginFadeToBlack(.5f, 0, FadeInFadeOut.fademode.circle, DebugGUI.RestartApp);
            }

            ReplacementDebugGUI();
        }
    }

    /// <summary>
    /// Draws rows of mode buttons, then the selected page. Once a mode is chosen, ModeButton draws
    /// nothing for the other names, so the rows shrink to a single back button for the active mode.
    /// </summary>
    void ReplacementDebugGUI()
    {
        GUILayout.BeginHorizontal();
        ModeButton("GlimmyglobeLibrary");
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        ModeButton("BattleHandler");
        ModeButton("WorldManager");
        ModeButton("WorldManager_NPCS");
        ModeButton("OobletManager");
        ModeButton("TownProjects");

        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        ModeButton("GameManager");
        ModeButton("FollowBaby");
        ModeButton("NeighbourAware");
        ModeButton("FreeCam");
        ModeButton("Statistics");
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        ModeButton("LightingSystem");
        ModeButton("ShopManager");
        ModeButton("InventoryManager");
        ModeButton("InventoryManager_AddItem");
        ModeButton("AudioManager");
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        ModeButton("Misc");
        ModeButton("AchievementManager");
        ModeButton("WorldItemManager");
        ModeButton("UIManager");

        ModeButton("PlayerShopManager");

        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        ModeButton("Ooblet Accessories");
        ModeButton("PlayerCreator");

        ModeButton("Player");
        ModeButton("CameraController");
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        ModeButton("OobletController");
        ModeButton("QuestManager");

        ModeButton("PlayerAnimationLibrary");

        ModeButton("ManageOoblets");
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        ModeButton("ChooseOoblets");

        ModeButton("Battle visual stuff");
        ModeButton("WorldManager_CheckScenes");
        ModeButton("TileManager");
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        ModeButton("Screen Resolution");
        ModeButton("Recipes");
        ModeButton("DiscoveryLibrary");
        ModeButton("Capture Settings");
        GUILayout.EndHorizontal();
        ModeSpecificDebugGUI(debuggingMode);
    }
    /// <summary>
    /// Two independent checks rather than if/else. When a mode button is clicked, the second check
    /// in the same call already sees the new mode and draws its back button this frame. Clicking
    /// back clears the mode, which brings all buttons back on the next GUI pass.
    /// </summary>
    void ModeButton(string mode)
    {
        if (debuggingMode == null || debuggingMode == "")
        {
            if (GUILayout.Button(mode, GUILayout.Width(150)))
            {
                debuggingMode = mode;
            }
        }

        if (debuggingMode == mode)
        {
            if (GUILayout.Button("<color=red>back</color>"))
            {
                debuggingMode = "";
            }
        }

    }

    /// <summary>
    /// Dispatches the selected mode to the matching debug GUI. The checks are independent ifs and
    /// the returns are only early exits, since a mode equals at most one string. Several modes
    /// share a manager and pass a page number: OobletManager 1 to 4, WorldManager 0 to 3,
    /// BattleHandler 0 and 1, InventoryManager 0 and 1. An unknown mode draws nothing.
    /// </summary>
    void ModeSpecificDebugGUI(string mode)
    {
        if (mode == "GlimmyglobeLibrary")
        {
            GlimmyGlobeLibrary.Static_DebugGUI();
        }

        if (mode == "Screen Resolution")
        {
            DebugScreenResolution();
        }

        if (mode == "ManageOoblets")
        {
            OobletManager.Static_DebugGUI(4);
            return;
        }
        if (mode == "TileManager")
        {
            TileStuff.TileManager.Static_DebugGUI();
        }

        if (mode == "TownProjects")
        {
            WorldManager.Static_DebugGUI(3);
        }

        if (mode == "DiscoveryLibrary")
        {
            DiscoveryLibrary.Get().DebugGUI();
        }

        if (mode == "GameManager")
        {
            GameManager.Static_DebugGUI();
            return;
        }
        if (mode == "AchievementManager")
        {
            AchievementManager.Static_DebugGUI();
            return;
        }
        if (mode == "UIManager")
        {
            UIManager.Static_DebugGUI();
        }
        if (mode == "OobletManager")
        {
            OobletManager.Static_DebugGUI(1);
            return;
        }
        if (mode == "FollowBaby")
        {
            FollowBaby.Static_DebugGUI();
            return;
        }
        if (mode == "Battle visual stuff")
        {
            BattleHandler.Static_DebugGUI(1);
        }
        if (mode == "BattleHandler")
        {
            BattleHandler.Static_DebugGUI(0);
        }
        if (mode == "ShopManager")
        {
            ShopManager.Static_DebugGUI();
        }
        if (mode == "PlayerShopManager")
        {
            PlayerShopManager.Static_DebugGUI();
        }
        if (mode == "PlayerCreator")
        {
            PlayerCreator.worldInstance.DebugGUI();
        }

        if (mode == "LightingSystem")
        {
            LightingSystem.Static_DebugGUI();
            return;
        }

        if (mode == "Statistics")
        {
            Stats.Statistics.Static_DebugGUI();
        }

        if (mode == "AudioManager")
        {
            AudioManager.DebugGUI();
        }
        if (mode == "InventoryManager")
        {
            InventoryManager.Static_DebugGUI(0);
            return;
        }
        if (mode == "WorldItemManager")
        {
            WorldItemManager.Static_DebugGUI();
            return;
        }

        if (mode == "Player")
        {
            Player.Static_DebugGUI();
            return;
        }
        if (mode == "CameraController")
        {
            CameraLerp.Static_DebugGUI();
        }
        if (mode == "Misc")
        {
            Misc();
            return;
        }
        if (mode == "PlayerAnimationLibrary")
        {
            PlayerAnimationLibrary.Static_DebugGUI();
            return;
        }

        if (mode == "OobletController")
        {
            OobletController.Static_DebugGUI();
            return;
        }
        if (mode == "NeighbourAware")
        {
            NeighbourAware.Static_DebugGUI();
            return;
        }
        if (mode == "WorldManager")
        {
            WorldManager.Static_DebugGUI(0);
            return;
        }
        if (mode == "WorldManager_NPCS")
        {
            WorldManager.Static_DebugGUI(1);
            return;
        }
        if (mode == "WorldManager_CheckScenes")
        {
            WorldManager.Static_DebugGUI(2);
        }

        if (mode == "InventoryManager_AddItem")
        {
            InventoryManager.Static_DebugGUI(1);
            return;
        }
        if (mode == "QuestManager")
        {
            QuestManager.Static_DebugGUI();
            return;
        }
        if (mode == "ChooseOoblets")
        {
            OobletManager.Static_DebugGUI(2);
            return;
        }

        if (mode == "Ooblet Accessories")
        {
            OobletManager.Static_DebugGUI(3);
            return;
        }
        if (mode == "Recipes")
        {
            CraftingRecipe.DebugGUI();
            return;
        }
        if (mode == "Capture Settings")
        {
            CaptureMenu();
            return;
        }
    }
    /// <summary>
    /// Shows the display's native resolution beside the current window size, and applies the two
    /// typed values as width and height while keeping the current full-screen mode.
    /// </summary>
    void DebugScreenResolution()
    {
        float displayHeight = Screen.currentResolution.height;
        float displayWidth = Screen.currentResolution.width;
        float currentWidth = Screen.width;
        float currentHeight = Screen.height;
        res0 = GUILayout.TextArea(res0);
        res1 = GUILayout.TextArea(res1);
        GUILayout.Box("displayWidth " + displayWidth.ToString());
        GUILayout.Box("displayHeight " + displayHeight.ToString());
        GUILayout.Box("currentWidth " + currentWidth.ToString());
        GUILayout.Box("currentHeight " + currentHeight.ToString());
        GUILayout.Space(100);
        if (GUILayout.Button("set to test resolution"))
        {
            // int.Parse throws on a blank or non-numeric field, in which case SetResolution is not
            // reached.
            Screen.SetResolution(int.Parse(res0), int.Parse(res1), Screen.fullScreenMode);
        }
    }
    /// <summary>
    /// Called from Update every frame. When debug is allowed and P is pressed, one random move from
    /// movesToPreview is played on every OobletController whose position is on screen.
    /// </summary>
    void Misc2()
    {
        if (!AllowDebug())
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.P))
        {
            // Random.Range with int arguments excludes the upper bound, so indices run from 0 to
            // Length - 1.
            movepreviewed = movesToPreview[UnityEngine.Random.Range(0, movesToPreview.Length)];
            OobletController[] pcs = FindObjectsOfType<OobletController>();

            for (int i = 0; i < pcs.Length; i++)
            {
                if (!HelperMonkey.PositionIsOnScreen(pcs[i].transform.position)) continue;
                BattleVisualsHelper.PerformMoveTester(movepreviewed, pcs[i]);
            }
        }
    }
    /// <summary>
    /// Grab bag of one-off test buttons for the Misc page; each button acts immediately when
    /// clicked during OnGUI.
    /// </summary>
    void Misc()
    {
        if (GUILayout.Button("open dev cheat menu"))
        {
            UI_DebugBox.Open();
        }

        if (GUILayout.Button("test plennys new day"))
        {
            QuestBoardQuest.NewDay();
        }

        // The label shows the current static flag value, and each click inverts it.
        if (GUILayout.Button("never junk get (" + neverJunkGet + ")"))
        {
            neverJunkGet = !neverJunkGet;
        }

        if (GUILayout.Button("getty"))
        {
            HelperMonkey.I().NewItemGet_Player(sticker2, 0);
        }

        // Steps devTools to the next enum value and wraps around by the count of names. With three
        // names, value 2 goes to 0. This relies on the enum values being 0 to count - 1.
        if (GUILayout.Button("dev mode =" + developerSettings.devTools.ToString()))
        {
            int nextMode = (int)developerSettings.devTools;

            nextMode++;
            nextMode %= Enum.GetNames(typeof(DeveloperSettings.DevTools)).Length;

            developerSettings.devTools = (DeveloperSettings.DevTools)nextMode;
        }




        if (GUILayout.Button("test"))
        {

            // A copy of the player's transform is used as the walk target, so the NPC heads to
            // where the player stood when the button was clicked.
            Transform target = HelperMonkey.CopyTransform(Player.instance.transform, true, true, true);
            NPCController.Get(NPCName.bazil).WalkToHere(target, false, HelperMonkey.PercentBasedChance(50f, 100f));
        }

        // The label template's placeholder word "bool" is replaced with true or false, so the
        // yellow text shows the current toggle state.
        if (GUILayout.Button("energyDeplete = <color=yellow>bool</color>".Replace("bool", SystemToggle.Get().energyDeplete ? "true" : "false")))
        {
            SystemToggle.Get().energyDeplete = !SystemToggle.Get().energyDeplete;
        }

        if (GUILayout.Button("test junk get"))
        {
            Reward[] reward = ItemLibrary.Get().GetItemCollection("tenBunglebuns").itemsAsReward;

            // Shows the item collection named "tenBunglebuns" as rewards in the simple junk-get
            // panel.
            ManagerSingleton<UIManager>.I().GetPanel<UI_JunkGet_Simple>(null, 0, -1).Go(reward, NPCName.nobody, false, true);
        }

        if (GUILayout.Button("test junk get money"))
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_JunkGetScreen>(null, 0, -1).Go(100);
        }

        if (GUILayout.Button("staminaDeplete = <color=yellow>bool</color>".Replace("bool", SystemToggle.Get().staminaDeplete ? "true" : "false")))
        {
            SystemToggle.Get().staminaDeplete = !SystemToggle.Get().staminaDeplete;
        }

        if (GUILayout.Button("balloooooon"))
        {
            ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);
            GameObject gameObject = Instantiate(DataLibrary.Get().balloonControllerPrefab);
            CameraLerp.instance.SwitchState("balloonController");
            CameraLerp.instance.ChangeTarget(gameObject.transform);
        }

        if (GUILayout.Button("toggle player"))
        {
            Player.instance.ToggleRenderers();
        }

        if (GUILayout.Button("Test particles"))
        {
            // Spawns the current prefab one unit in front of the player with the prefab's own
            // rotation, logs its name, then advances the index.
            Instantiate(particleTest[particleTestIndex], Player.instance.transform.position + Player.instance.transform.forward, particleTest[particleTestIndex].transform.rotation);
            UnityEngine.Debug.Log(particleTest[particleTestIndex].name);
            particleTestIndex++;
            // When HelperMonkey.OutOfRange reports the incremented index outside the array, the
            // index goes back to 0.
            if (HelperMonkey.OutOfRange(particleTestIndex, particleTest.Length))
            {
                particleTestIndex = 0;
            }

        }
        if (GUILayout.Button("test earm xp"))
        {
            // Awards 100 XP to the first current follow baby through the ApplyCreatureXP
            // coroutine.
            StartCoroutine(ApplyCreatureXP(ManagerSingleton<OobletManager>.I().GetCurrentFollowBabies_Stats()[0], 100));
        }

        if (GUILayout.Button("toggle fps"))
        {
            fps.enabled = !fps.enabled;
        }

        if (GUILayout.Button("copy DeveloperSettings JSON"))
        {
            // Copy and paste round-trip developer settings as JSON; FromJsonOverwrite writes the
            // clipboard's fields into the existing object instead of creating a new one.
            HelperMonkey.Clipboard = JsonUtility.ToJson(developerSettings, true);
        }

        if (GUILayout.Button("paste DeveloperSettings JSON"))
        {
            JsonUtility.FromJsonOverwrite(HelperMonkey.Clipboard, developerSettings);
        }

        if (GUILayout.Button("test kapow"))
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_KapowText>(null, 0, -1);
        }
    }

    /// <summary>
    /// Page for capture setup: random team and clothing pickers, time-of-day and camera controls
    /// when their instances exist, then the UIManager page.
    /// </summary>
    void CaptureMenu()
    {
        GUILayout.Space(30);

        ManagerSingleton<OobletManager>.I().Instance_DebugGUI_RandomTeam();
        ManagerSingleton<InventoryManager>.I().Instance_DebugGUI_RandomClothing();

        if (LightingSystem.instance == null)
        {
            GUILayout.Box("no instance of this class exists yet");
        }
        else
        {
            LightingSystem.instance.Instance_DebugGUI_SetTime();
        }
        if (CameraLerp.instance == null)
        {
            GUILayout.Box("no instance of this class exists yet");
        }
        else
        {
            CameraLerp.instance.Instance_DebugGUI_FancyCam();
        }



        GUILayout.Space(5);
        UIManager.Static_DebugGUI();
    }
    /// <summary>
    /// Puts the game into the cutscene state, starts the XP panel, and checks the panel's static
    /// in-progress flag once per frame. Once the flag is false, it returns to the normal state and
    /// points the camera back at the player.
    /// </summary>
    private IEnumerator ApplyCreatureXP(OobletStats oob, int xp)
    {
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);
        ManagerSingleton<UIManager>.I().GetPanel<UI_OobletEarnXP>(null, 0, -1).EarnXP(oob, xp);

        while (UI_OobletEarnXP.earnRoutineInProgress)
        {
            yield return null;
        }

        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);

        CameraLerp.instance.DefaultState();
        CameraLerp.instance.ChangeTargetToPlayer();
    }

    /// <summary>
    /// The source clip name is picked by the rig enum's integer value, so the enum's order must
    /// match this array. For example, rig value 1 selects "longLeg_buttWiggle".
    /// </summary>
    public void Move_PlayAppropriateAnimationQueue(BattleMoveAnimationQueue queue, OobletController oc)
    {
        OobletSpeciesData.RigType rig = oc.stats.GetRigType();//Get Rigtype

        string[] clipNames = new string[] { "Stubby_spin", "longLeg_buttWiggle", "quadstack_jump" };//Correlates with RigTypes index

        StartCoroutine(Move_PlayAnimationQueue(queue.GetClips(rig), clipNames[(int)rig], oc));
    }
    /// <summary>
    /// Plays each queued clip in turn by overriding srcAnimationName on the ooblet's animator. Each
    /// wait is the clip length divided by its speed, so a 2 second clip at speed 0.5 waits 4
    /// seconds. The speed parameter goes back to 1 after the last clip.
    /// </summary>
    public IEnumerator Move_PlayAnimationQueue(BattleMoveAnimationQueue.AnimationQueueClip[] queue, string srcAnimationName, OobletController oc)
    {
        // Called before the loop so oc.animator is available for SetFloat.
        oc.GetAnimator();

        for (int i = 0; i < queue.Length; i++)
        {
            BattleMoveAnimationQueue.AnimationQueueClip ac = queue[i];
            oc.animator.SetFloat("battleAnimationSpeed", ac.speed);
            oc.OverrideAnimation(ac.clip, srcAnimationName);
            oc.PlayOnceInitialized(ac.speed);
            yield return new WaitForSeconds(ac.clip.length * (1 / ac.speed));
        }

        oc.animator.SetFloat("battleAnimationSpeed", 1);
    }



    // Update is called once per frame
    void Update()
    {
        // Each frame: the debug menu toggle, then ButtonDetection, then the P-key move preview in
        // Misc2, then the controller sequence check. All of them run whether or not the menu is
        // visible.
        InputController.GetInputObjects(out InputController input, out Rewired.Player player);

        // The debug menu button has an effect only when GameManager.BuildIsAuth returns true.
        if (input.DebugMenuBtn(player))
            if (GameManager.BuildIsAuth())
                debugMenuEnabled = !debugMenuEnabled;

        ButtonDetection();
        Misc2();
        ControllerCheatDetection();

    }
    void ButtonDetection()
    {
    }

    /// <summary>
    /// The buttons and buttonSymbols arrays are parallel by index. D-pad presses append a letter,
    /// the left bumper clears the string, and the right bumper matches the current string against
    /// the cases below. Only the first pressed button in array order is handled each frame, because
    /// of the return after it. For example, d-pad left, right, left, up builds "lrlu".
    /// </summary>
    void ControllerCheatDetection()
    {
        string[] buttons = new string[]{
            "rightBumper",
            "gamepad_dpad_down",
            "gamepad_dpad_right",
            "gamepad_dpad_left",
            "gamepad_dpad_up",
            "leftBumper",

        };

        string[] buttonSymbols = new string[]{
            "x",
            "d",
            "r",
            "l",
            "u",
            "b",
        };

        // GetAnyButtonDown lets frames with no press skip the per-button loop.
        if (ManagerSingleton<InputController>.I().Controller().GetAnyButtonDown())
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                if (ManagerSingleton<InputController>.I().Controller().GetButtonDown(buttons[i]))
                {
                    if (buttons[i] == "rightBumper")
                    {

                        // Only exact whole-string matches act. A sequence that does not match, and
                        // most that do, stay in cheatSequence, so pressing the right bumper again
                        // repeats the action until the left bumper clears it.
                        switch (cheatSequence)
                        {
                            case "rrrrddddurdlurdl":
                                ManagerSingleton<UIManager>.I().CloseAllModals();
                                ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1, -1).Init("Teleport Home?");
                                // The dialog's action runs only if the player confirms. It sets a
                                // walk-mode transition to the player farm and starts the scene
                                // load.
                                UI_ConfirmationDialog.instance.action += () =>
                                {
                                    ServiceSingleton<GameManager>.I().sceneTransition = new SceneTransition(SceneTag.playerFarm, 0, .4f, .4f, SceneTransition.TravelMode.walk);
                                    ServiceSingleton<GameManager>.I().BeginLoadScene();
                                };
                                break;
                            case "ddddrrrrllulurrrd":
                                ManagerSingleton<UIManager>.I().CloseAllModals();
                                ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1, -1).Init("Teleport Home?");
                                UI_ConfirmationDialog.instance.action += () =>
                                {
                                    // Same "Teleport Home?" prompt as the previous case, but the
                                    // transition targets the newBadgetown_whitebox scene.
                                    ServiceSingleton<GameManager>.I().sceneTransition = new SceneTransition(SceneTag.newBadgetown_whitebox, 0, .4f, .4f, SceneTransition.TravelMode.walk);
                                    ServiceSingleton<GameManager>.I().BeginLoadScene();
                                };
                                break;
                            case "uurruudlrlduuddd":
                                ManagerSingleton<UIManager>.I().CloseAllModals();
                                ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1, -1).Init("Reset player shop?");
                                UI_ConfirmationDialog.instance.action += () =>
                                {
                                    // The reset is skipped if no PlayerShopManager instance exists
                                    // when the dialog is confirmed.
                                    if (ManagerSingleton<PlayerShopManager>.instance != null)
                                        ManagerSingleton<PlayerShopManager>.instance.DebugResetPlayerShop();
                                };
                                break;
                            case "uuuuduuuudlrlrddd":
                                DebugDisplayManySingletons();
                                break;
                            case "dddrrrllrlrdurudlruddlddldd":
                                DebugResetManySingletons();
                                return;
                            case "dlrlruuuudduuuurlrldd":
                            // Both sequences share this block. The short one opens the debug box
                            // only while UI_DebugBox.shortDebugCheat is set; otherwise the early
                            // return leaves cheatSequence untouched.
                            case "lrlu":
                                {
                                    if (cheatSequence == "lrlu" && !UI_DebugBox.shortDebugCheat)
                                    {
                                        return;
                                    }
                                    UI_DebugBox.Open();
                                    cheatSequence = "";

                                }
                                break;
                            case "ddrludrrludrlrlul":
                                UI_DebugBox.Open(false);
                                cheatSequence = "";
                                break;

                            case "llrllrluuuddldur":
                                if (UI_NewMainMenu.instance != null)
                                    UI_NewMainMenu.instance.DrawDebugScenarioButtons();
                                break;
                            case "llllldddrudldudlr":
                                // Opens the on-screen keyboard; the text typed there is passed to
                                // ResetDialogueTree.
                                ManagerSingleton<UIManager>.I().GetPanel<UI_NewOnScreenKeyboard>(null, 0, -1).Init("", true);

                                UI_NewOnScreenKeyboard.instance.action += ResetDialogueTree;

                                break;
                            case "uuduudlrlrduurll":
                                ResetDirigibleStoryline_Confirm();
                                break;
                            case "dududdrrdrldrllr":
                                ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1, -1).Init("<color=red>Debug</color> - After HQ: Unlock Time. Are you sure?");
                                UI_ConfirmationDialog.instance.action += () => EventChain_AfterHq.UnlockGame();
                                break;
                            case "lrdudurlrluuddudrl":
                                ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1, -1).Init("<color=red>Debug</color> - Change Port Forward state?");
                                UI_ConfirmationDialog.instance.action += () =>
                                {
                                    List<Action> actions = new List<Action>();
                                    List<string> stateTexts = new List<string>();
                                    List<bool> stateInteractabilities = new List<bool>();
                                    // Builds one context-menu entry per EventState name, each
                                    // setting that state and reporting the result in an error tip.
                                    // The cast from index assumes the enum values run from 0
                                    // upward.
                                    for (int stateIndex = 0; stateIndex < Enum.GetNames(typeof(EventChain_PortForward.EventState)).Length; stateIndex++)
                                    {

                                        int copy = stateIndex; //Again, local copies!!!
                                        Action newAction = () =>
                                        {
                                            EventChain_PortForward.instance.SetES((EventChain_PortForward.EventState)copy);
                                            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null, 0, -1).Init("port forward state changed to " + EventChain_PortForward.GetES().ToString());
                                        };
                                        actions.Add(newAction);
                                        stateTexts.Add(((EventChain_PortForward.EventState)copy).ToString());
                                        stateInteractabilities.Add(true);
                                    }

                                    ManagerSingleton<UIManager>.I().GetPanel<UI_ContextMenu>(null, 0, -1).Init(actions, stateTexts.ToArray(), stateInteractabilities.ToArray());
                                };
                                break;
                            case "uddll":
                                // In debug builds the developer console is cleared; otherwise a
                                // "?" tip is shown.
                                if (Debug.isDebugBuild)
                                {
                                    Debug.ClearDeveloperConsole();
                                }
                                else
                                {
                                    ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null, 0, -1).Init("?");
                                }
                                break;
                            case "dduurrrllldd":
                                // Runs as a coroutine because DebugDisplayAllSaves waits two
                                // seconds before showing its results.
                                StartCoroutine(DebugDisplayAllSaves());
                                break;
                            default:
                                break;

                        }
                    }
                    else if (buttons[i] == "leftBumper")
                    {
                        // The left bumper only resets the sequence; it never appends a letter.
                        cheatSequence = "";
                    }
                    else
                    {
                        // Only d-pad buttons reach here, because both bumpers take the branches
                        // above, so their "x" and "b" symbols are never appended.
                        cheatSequence += buttonSymbols[i];
                    }
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Takes text shaped "npc!id" from the on-screen keyboard. The part before "!" is spelled with
    /// letters a to j standing for digits and names an NPCName by number, for example "bc!intro"
    /// gives 12. The first dialogue group whose idWithoutNumbers contains the id is offered for
    /// reset to its first node.
    /// </summary>
    void ResetDialogueTree(string passedQwerty)
    {
        passedQwerty = passedQwerty.ToLower();
        bool foundIt = false;
        try
        {
            // Input is lowercased before splitting. Text with no "!" makes the [1] index throw,
            // which the catch turns into an error tip.
            NPCName npcName = (NPCName)AlphaToNumber(passedQwerty.Split("!"[0])[0]);
            string id = passedQwerty.Split("!"[0])[1];
            NPCStatus stat = NPCStatus.Get(npcName);
            for (int i = 0; i < stat.dialogueStatuses.Length; i++)
            {
                DialogueGroup dg = stat.dialogueStatuses[i].dg;
                if (dg == null)
                {
                    continue;
                }

                // The id is lowercased but idWithoutNumbers is compared as stored, so only
                // lowercase parts of a group id can match.
                if (dg.idWithoutNumbers.Contains(id))
                {
                    foundIt = true;
                    string userText = "Reset {0} dialogue group - {1} to {2}?";
                    userText = string.Format(userText, npcName.ToString(), dg.name, dg.nodes[0].id.ToString());

                    ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 0, -1).Init(userText);
                    UI_ConfirmationDialog.instance.action += () =>
                    {
                        // Runs only on confirmation; it sets the group's current node to the id of
                        // its first node.
                        stat.GetDialogueStatus(dg).node = dg.nodes[0].id;
                    };
                    return;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null, 0, -1).Init("could not reset dialogue group");
        }

        if (!foundIt)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null, 0, -1).Init("could not reset dialogue group");
        }
    }

    /// <summary>
    /// Maps each letter a to j to a digit 0 to 9 and parses the result, so "ab" gives "01", which
    /// is 1. A letter outside a to j gives IndexOf -1 and the indexer throws; an empty string makes
    /// int.Parse throw.
    /// </summary>
    int AlphaToNumber(string v)
    {
        string convertedID = "";
        var letters = new List<char>("abcdefghij".ToCharArray());
        string numbers = "0123456789";

        for (int i = 0; i < v.Length; i++)
        {
            convertedID += numbers[letters.IndexOf(v[i])];
        }
        Debug.Log(convertedID);
        return int.Parse(convertedID);
    }

    /// <summary>
    /// Lists several managers in a context menu. Null entries show as "unknown" and are not
    /// clickable. Choosing an entry asks for confirmation before destroying that manager's whole
    /// GameObject.
    /// </summary>
    void DebugResetManySingletons()
    {
        List<Action> actions = new List<Action>();
        List<string> names = new List<string>();
        List<bool> interactabilities = new List<bool>();

        MonoBehaviour[] objectsToDebug = {
            ManagerSingleton<QuestManager>.instance,
            ServiceSingleton<GameManager>.instance,
            FindObjectOfType<WorldManager>(),
            ManagerSingleton<WorldItemManager>.instance,
            ManagerSingleton<BattleHandler>.instance,
            ManagerSingleton<ShopManager>.instance,
            ManagerSingleton<PlayerShopManager>.instance,
            ManagerSingleton<BattleHandler>.instance,
            ManagerSingleton<TileStuff.TileManager>.instance,
            ManagerSingleton<InventoryManager>.instance
        };

        for (int i = 0; i < objectsToDebug.Length; i++)
        {
            MonoBehaviour objectToDebug = objectsToDebug[i];

            Action newAction = () => // <-- IMPORTANT! This is a local copy of a variable that might not be local elsewhere.
            {
                DebugResetSingleton(objectToDebug);
            };

            actions.Add(newAction);
            // The null checks use Unity's overloaded equality, so destroyed managers also count as
            // missing.
            names.Add(objectsToDebug[i]==null?"unknown":objectsToDebug[i].name);
            interactabilities.Add(objectsToDebug[i] != null);
        }

        ManagerSingleton<UIManager>.I().GetPanel<UI_ContextMenu>(null, 0, -1).Init(actions, names.ToArray(), interactabilities.ToArray());
        UI_ContextMenu.instance.SetTitle("Reset Manager: ");
    }

    /// <summary>
    /// Removes every quest status tied to the dirigible quest data, one per pass, until the lookup
    /// returns null or throws. Then it resets the dirigible event state to none and rebuilds the
    /// dirigible town project state as available.
    /// </summary>
    void ResetDirigibleStoryline()
    {
        bool keepGetting = false;
        while (!keepGetting)
        {

            try
            {
                QuestStatus quest = ManagerSingleton<QuestManager>.I().GetQuestByData(EventLibrary.Get().dirigible_tp.questData);
                if (quest == null)
                {
                    keepGetting = true;
                }
                else
                {
                    // Each pass removes the quest just found, so the loop ends once no matching
                    // status remains.
                    ManagerSingleton<QuestManager>.I().quests.Remove(quest);
                }
            }
            catch
            {
                keepGetting = true;
            }
        }
        ManagerSingleton<QuestManager>.I().dirigible_state = EventChain_Dirigible.EventState.none;
        TownProjectState.Destroy(TownProjects.TownProjectTag.dirigible);
        // Passing true to Get after Destroy creates a new state, which is then marked available.
        TownProjectState.Get(TownProjects.TownProjectTag.dirigible, true).MakeAvailable();
    }
    void ResetDirigibleStoryline_Confirm()
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 0, -1).Init("Reset dirigible storyline?");

        UI_ConfirmationDialog.instance.action += ResetDirigibleStoryline;
    }

    /// <summary>
    /// Collects save paths through a callback, each on its own line, then waits a fixed two seconds
    /// and shows whatever has been appended by then, together with the table-of-contents JSON.
    /// </summary>
    public IEnumerator DebugDisplayAllSaves()
    {
        // The text is cleared before the request, so a second run does not repeat earlier paths.
        disp1 = "";
        MetaManager.GetExistingSaves(new Action<string[]>(paths =>
        {
            foreach (string s in paths)
            {
                disp1 += s;
                disp1 += "\n";
            }
        }), false);

        yield return new WaitForSeconds(2);


        string oobTOC = JsonUtility.ToJson(OobSave.OobletsTOC.Get(), true);


        ManagerSingleton<UIManager>.I().GetPanel<UI_BigDebugText>(null, 0, -1).Init(new[] { disp1, oobTOC });
    }


    /// <summary>
    /// Same menu layout as DebugResetManySingletons, but choosing an entry shows its serialized
    /// fields as JSON instead of destroying it.
    /// </summary>
    public void DebugDisplayManySingletons()
    {
        List<Action> actions = new List<Action>();
        List<string> names = new List<string>();
        List<bool> interactabilities = new List<bool>();

        UnityEngine.Object[] objectsToDebug = {
            ManagerSingleton<QuestManager>.instance,
            ServiceSingleton<GameManager>.instance,
            FindObjectOfType<WorldManager>(),
            ManagerSingleton<WorldItemManager>.instance,
            ManagerSingleton<BattleHandler>.instance,
            ManagerSingleton<ShopManager>.instance,
            ManagerSingleton<PlayerShopManager>.instance,
        };

        for (int i = 0; i < objectsToDebug.Length; i++)
        {
            UnityEngine.Object objectToDebug = objectsToDebug[i];

            Action newAction = () => // <-- IMPORTANT! This is a local copy of a variable that might not be local elsewhere.
            {
                DebugDisplaySingleton(objectToDebug);
            };

            actions.Add(newAction);
            names.Add(objectsToDebug[i] == null ? "unknown" : objectsToDebug[i].name);
            interactabilities.Add(objectsToDebug[i] != null);

        }

        ManagerSingleton<UIManager>.I().GetPanel<UI_ContextMenu>(null, 0, -1).Init(actions, names.ToArray(), interactabilities.ToArray());
        UI_ContextMenu.instance.SetTitle("Display json:");
    }
    /// <summary>
    /// JsonUtility serializes only the object's serializable fields. A null or destroyed object
    /// shows the text "null".
    /// </summary>
    void DebugDisplaySingleton(UnityEngine.Object objectToDebug)
    {
        string json = objectToDebug==null?"null":JsonUtility.ToJson(objectToDebug, true);

        ManagerSingleton<UIManager>.I().GetPanel<UI_BigDebugText>(null, 0, -1).Init(new[] { json, "" });
    }

    /// <summary>
    /// Shows a confirmation naming the object; on confirm, its GameObject and all of that
    /// GameObject's children are destroyed. Callers reach this only for entries marked
    /// interactable, which are non-null.
    /// </summary>
    void DebugResetSingleton(UnityEngine.Object objectToDebug)
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1, -1).Init("Are you sure you want to Reset " + objectToDebug.name + "?");

        MonoBehaviour asMonoBehaviour = objectToDebug as MonoBehaviour;
        UI_ConfirmationDialog.instance.action += () =>
        {
            if (asMonoBehaviour != null)
                Destroy(asMonoBehaviour.gameObject);
        };
    }

    /// <summary>
    /// FindObjectsOfType returns only canvases on active objects, so canvases under inactive
    /// objects are left as they are.
    /// </summary>
    void ToggleCanvases()
    {
        Canvas[] canvases = FindObjectsOfType<Canvas>();
        for (int i = 0; i < canvases.Length; i++)
        {
            canvases[i].enabled = canvasesEnabled;
        }
        canvasesEnabled = !canvasesEnabled;
    }

    /// <summary>
    /// Forwards to OobletsExceptionDisplayer unchanged, passing its flags and tag through by name.
    /// </summary>
    public static void OobletsException(string text, Exception e, bool logException = false, bool allowConsole = false, string tag = "")
    {
        OobletsExceptionDisplayer.OobletsException(text, e, logException: logException, allowConsole: allowConsole, tag: tag);
    }

    /// <summary>
    /// Returns null unless the token file mentions DATE_OVERRIDE, checked case-insensitively.
    /// Otherwise it takes the last line containing DATE_OVERRIDE, found with a case-sensitive
    /// search, removes the "DATE_OVERRIDE:" prefix and all spaces, and parses the parts between
    /// slashes. For example, "DATE_OVERRIDE: 1/2/3" gives [1, 2, 3].
    /// </summary>
    internal static int[] GetDateOverride()
    {
        if (!TokenFileContains("DATE_OVERRIDE"))
        {
            return null;
        }

        string line = "";

        // Splitting only on newline leaves a trailing carriage return on Windows-style lines.
        // int.Parse allows trailing whitespace by default, so that still parses.
        string[] lines = TokenFile().Split("\n"[0]);
        for (int i = 0; i < lines.Length; i++)
        {
            if (lines[i].Contains("DATE_OVERRIDE"))
            {
                line = lines[i];
            }
        }

        line = line.Replace("DATE_OVERRIDE:", "").Replace(" ", "");
        string[] s = line.Split("/"[0]);
        int[] dateValues = new int[s.Length];

        for (int i = 0; i < s.Length; i++)
        {
            // A non-numeric part throws FormatException to the caller; nothing here catches it.
            dateValues[i] = int.Parse(s[i]);
        }

        return dateValues;
    }
}
