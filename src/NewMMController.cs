/*
 * Boots the main menu scene: Start fades to full and waits a frame before MenuInit, which sets up
 * the user or storage and, when onAwake is set, loads the backdrop scene, starts ambience music
 * and runs the fade-in. LoadMMVisuals picks one backdrop, points the camera at it and applies
 * seasonal lighting. Setup then runs in a chain of callbacks: user or storage, then user settings
 * and the TOC, then the first menu panels. MainMenuPanelsB opens the logo and main menu and is
 * left to other callers.
 */
using System.Collections;
using UnityEngine;
using LaundryBear;
using UnityEngine.SceneManagement;

public class NewMMController : MonoBehaviour {
    public bool onAwake;
    public MMVisuals mmVisuals;
    public enum MMVisuals { none, random, badgetownSteps, tuds, legsyDancing, frunbuns, frunbuns2, water, spooky}
    public CameraSetting[] cameraSettings;

    void MenuInit() {
        // Storage and user setup runs before the onAwake check, so it happens even when no
        // backdrop or music is loaded.
        MainMenuRoutine_SetupUserAndStorage();
        FadeInFadeOut.I().ReturnedToMainMenu();
        Prime31.ZestKit.ZestKit.removeAllTweensOnLevelLoad = false;
        Prime31.ZestKit.ZestKit.enableBabysitter = true;

        // With onAwake false, the method stops here: no backdrop scene, no music and no fade-in
        // routine.
        if (!onAwake) return;

        StartCoroutine(LoadMMVisuals());


        // Music is chosen only after user prefs are loaded, through the callback rather than
        // straight away.
        MetaManager.I().WaitForUserPrefsAndThen(() => {
            ManagerSingleton<MusicManager>.I().TransitionToThisMusic(AudioLibrary.Get().GetAmbienceFor("NewMainMenu").RandomMusicBecauseSceneChanged());
        });

        StartCoroutine(MainMenuRoutine());
    }

    void Start() {
        MetaManager.gameHasProgressedBeyondGameLoader = true;
        FadeInFadeOut.I().SetValue(1f);
        StartCoroutine(LoadInitMenu());
    }

    IEnumerator LoadInitMenu() {
        // Waiting one frame lets other objects finish their own Start before MenuInit uses them.
        yield return null;
        MenuInit();

    }

    IEnumerator LoadMMVisuals() {
        ServiceLocator.TryGetService(out SceneService scene);
        scene.LoadScene("bt_ForMM", LoadSceneMode.Additive);
        // The additive scene is expected to provide CameraLerp.instance; the loop polls each frame
        // until it exists and prefs are loaded, since both are used below.
        while (CameraLerp.instance == null) {
            yield return null;
        }
        while (!MetaManager.UserPrefsAreLoaded()) {
            yield return null;
        }

        if (mmVisuals == MMVisuals.random) {
            MMVisuals[] arr = { MMVisuals.badgetownSteps, MMVisuals.tuds, MMVisuals.legsyDancing, MMVisuals.frunbuns, MMVisuals.frunbuns2, MMVisuals.water };
            // The int overload of Random.Range excludes its upper bound, so 0 to 5 indexes all six
            // entries; none and spooky are never drawn here.
            mmVisuals = arr[Random.Range(0, 6)];
        }

        // Halloween overrides any choice, including a random draw or one set in the inspector.
        if (GameManager.HalloweenDate(false)) {
            mmVisuals = MMVisuals.spooky;
        }

        Transform thing = null;
        CameraSetting cs = null;
        // For none or random there is no case, so thing stays null and cs falls back to the
        // camera's current setting below.
        switch (mmVisuals) {
            case MMVisuals.badgetownSteps:

                thing = transform.Find("camTarget_tumbleBuddies").transform;
                cs = cameraSettings[1];
                break;
            case MMVisuals.legsyDancing:

                thing = transform.Find("camTarget_legsy").transform;
                cs = cameraSettings[0];
                break;
            case MMVisuals.frunbuns:

                thing = transform.Find("camTarget_frunbuns").transform;
                cs = cameraSettings[0];
                break;
            case MMVisuals.frunbuns2:

                thing = transform.Find("camTarget_frunbuns2").transform;
                cs = cameraSettings[0];
                break;
            case MMVisuals.water:

                thing = transform.Find("camTarget_water").transform;
                cs = cameraSettings[0];
                break;
            case MMVisuals.tuds:

                thing = transform.Find("camTarget_tuds").transform;
                cs = cameraSettings[0];
                break;
            case MMVisuals.spooky:

                thing = transform.Find("camTarget_spooky").transform;
                cs = cameraSettings[2];
                break;
        }
        CameraLerp.InstantSwitch(thing, cs == null ? CameraLerp.instance.cameraSetting : cs);

        // lighting here
        if (GameManager.FestiveDate(false)) {
            DaySchedule preset = DataLibrary.Get().GetLightingPresetByTags(GameManager.DayTag.snowy, LightingSceneTag.defaultOutdoors);
            LightingSystem.instance.days = new DaySchedule[] { preset, preset, preset };
            LightingSystem.instance.newTime = 1167;
        }
        else if (GameManager.HalloweenDate(false)) {
            DaySchedule preset = DataLibrary.Get().GetLightingPresetByTags(GameManager.DayTag.sunny, LightingSceneTag.defaultOutdoors);
            LightingSystem.instance.days = new DaySchedule[] { preset, preset, preset };
            LightingSystem.instance.newTime = 1410;
        }

        SeasonalAsset.Auto();
    }

    IEnumerator MainMenuRoutine() {
        FadeInFadeOut.I().SetValue(1f);
        // Uses real time, so the 3 second hold runs even when the time scale is zero.
        yield return new WaitForSecondsRealtime(3f);
        StartCoroutine(FadeInFadeOut.I().BeginFadeToNotBlack(1f, 0f, FadeInFadeOut.fademode.circle));

        FadeInFadeOut.I().completeDelegate += delegate {
            
        };

        yield return null;
    }

    public void MainMenuRoutine_SetupUserAndStorage() {
        // Case 1: Requires users
        if (ServiceLocator.GetService<LaundryBear.PlatformServices.IPlatform>().SupportsUsers) {
            if (ServiceLocator.GetService<ServiceManager>().GetCurrentUser() == null) {
                // toss up the user engagement thing, exit
                ManagerSingleton<UIManager>.I().GetPanel<UI_PlatformEngagementScreen>(null, 0);
                return;
            }

            LoadTocAndMainMenu();
            return;
        }

        // Case 2: Doesn't require users, just a Storage
        ServiceLocator.GetService<ServiceManager>().CreateStorage(success => {
            if (!success) {
                Debug.LogError("Somehow couldn't create a storage object for what is very likely a PC platform. Oh No?!");
                return;
            }

            LoadTocAndMainMenu();
        });
    }

    private void LoadTocAndMainMenu() {
        MetaManager.I().LoadUserSettings();
        // LoadIfNull runs its callback once the TOC exists, so the first panels open only after
        // the save index is available.
        OobSave.OobletsTOC.LoadIfNull(() => {
            MainMenuPanelsA();
        });
    }

    public static void MainMenuPanelsA() {
        string myLanguage = MetaManager.lang.ToString();
        // The dev news panel gets 1 on the spring date and 0 otherwise; the EULA panel opens only
        // if it was never agreed to.
        ManagerSingleton<UIManager>.I().GetPanel<UI_DevNews>(null, GameManager.SpringDate() ? 1 : 0);
        UI_Eula.OpenIfNeverAgreed();

        if (BuildProperties.experimental) {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ExperimentalInfo>();
        }
    }
    public static void MainMenuPanelsB() {
        if (BuildProperties.xbox) {
            ManagerSingleton<UIManager>.I().GetPanel<UI_PlatformUserInfo>();
        }
        ManagerSingleton<UIManager>.I().GetPanel<UI_AnimatedLogo>().Init(new Vector2(0f, 195.61f), .52f, true);
        ManagerSingleton<UIManager>.I().GetPanel<UI_NewMainMenu>().Init();
    }
}
