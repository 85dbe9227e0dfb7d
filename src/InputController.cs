/*
 * Turns Rewired player input into game actions every frame: walking, interacting with the nearest
 * interactable, precision (farming) mode, pause and menu shortcuts, and a developer free camera.
 * Update drives the per-frame work in a fixed order. It waits for user prefs, refreshes
 * interactables, auto-switches between controller and keyboard-and-mouse schemes, manages the
 * cursor and UI selection, raycasts from the main camera and picks the looked-at interactable, and
 * only then dispatches buttons and movement. Other scripts call the small button and axis
 * wrappers, which read Rewired actions through the ids in the nested Action class, and the icon
 * methods, which map action names to glyph sprites. State such as lookingAt, inPrecisionMode,
 * playerControlsEscaped and the Click_ frame stamps is shared with those callers, so what they
 * read is whatever the last Update or click left behind.
 */
using System;
using Rewired;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using LaundryBear.PlatformServices;
using Rewired.ControllerExtensions;

/// <summary>
/// Reached elsewhere through ManagerSingleton&lt;InputController&gt;.I(), as GetInputObjects shows.
/// Awake registers it through SingletonBehaviour after loading developer settings and the default
/// raycast mask. Start then finds the camera and defers controller setup until user prefs exist.
/// </summary>
public class InputController : ManagerSingleton<InputController>
{
    /// <summary>
    /// Pairs an action id with a time stamp. It is the element type of recordedInputQueue.
    /// </summary>
    private struct RecordedInputContext
    {
        public int action;
        public float time;
    }

    /// <summary>
    /// Integer action ids passed to the Rewired Player calls in this class. Changing a number makes
    /// every wrapper that uses the constant read a different Rewired action. SplitStack is the one
    /// action looked up by name instead.
    /// </summary>
    private static class Action
    {
        public const int Context1 = 66;
        public const int Pause = 67;
        public const int EditMode = 68;
        public const int ExpandQuest = 70;
        public const int ToggleQuestMenu = 71;
        public const int Select = 72;
        public const int Horizontal = 73;
        public const int Vertical = 74;
        public const int Sprint = 79;
        public const int HotbarNav = 80;
        public const int Context2 = 82;
        public const int Cancel = 83;
        public const int Context3 = 84;
        public const int DecorateMenu = 85;
        public const int Grumboire = 86;
        public const int Scroll_MIDDLE = 87;
        public const int DebugSpeedGame = 89;
        public const int FurnitureEditor = 90;
        public const int DigitalBackspace = 91;
        public const int DigitalSpace = 92;
        public const int DigitalShift = 93;
        public const int UIHorizontal = 96;
        public const int UIVertical = 97;
        public const int MenuAction = 98;
        public const int NavigateTab = 99;
        public const int NavigateSubtab = 100;
        public const int EndTurn = 101;
        public const int FleeBattle = 102;
        public const int ArcadeButton1 = 103;
        public const int ArcadeButton2 = 104;
        public const int ArcadeButton3 = 105;
        public const int ArcadeButton4 = 113;
        public const int FreeCamPitch = 114;
        public const int FreeCamOrientation = 115;
        public const int FreeCamRoll = 116;
        public const int FreeCamPan = 117;
        public const int FreecamFollow = 118;
        public const int FreecamSpeed = 119;
        public const int FreeCamZoom = 121;
        public const int FreecamFreeze = 122;
        public const int DeveloperMenu = 126;
        public const int AltFreecam_toggle = 127;
        public const int AltFreecam_lookHorizontal = 128;
        public const int AltFreecam_lookVertical = 129;
        public const int AltFreecam_moveForward = 130;
        public const int AltFreecam_moveRight = 131;
        public const int AltFreecam_moveUp = 132;
        public const int AltFreecam_fovAxis = 133;
        public const int AltFreecam_uiToggle = 134;
        public const int AltFreecam_sizeInc = 135;
        public const int AltFreecam_sizeDec = 136;
        public const int AltFreecam_reset = 137;
        public const int FreecamMode = 138;
    }

    /// <summary>
    /// Mouse position from the previous frame. MouseBehaviour_Update uses it to measure movement
    /// and overwrites it every desktop frame.
    /// </summary>
    private Vector3 lastMouseCoordinate = Vector3.zero;
    private Camera cam = null;
    private EventSystem eventSystem = null;
    private DeveloperSettings developerSettings;
    /// <summary>
    /// Rewritten by GetLookAt every frame, so it stays null when nothing qualifies.
    /// SubmitButtonBehaviour hands it to the player as the interaction target.
    /// </summary>
    public Interactable lookingAt = null;
    private List<Interactable> interactablesInCurrentScene = null;
    /// <summary>
    /// Filled in Start with Alpha1..Alpha9 then Alpha0, so key 1 selects hotbar index 0 and key 0
    /// selects index 9.
    /// </summary>
    private KeyCode[] keycodes;
    private RaycastHit hit;
    private RaycastHit uiHit;
    /// <summary>
    /// Rounded hit point slot, next to the hit results of the camera raycasts.
    /// </summary>
    private Vector3 roundedHitPoint;
    private bool hittingSomething = false;
    public bool inPrecisionMode = false;
    /// <summary>
    /// Set by CheckGameState each frame. When true, Update stops before precision mode, context
    /// buttons, pause and movement, and CastRay_MainCam skips its raycast outside battle.
    /// </summary>
    public bool playerControlsEscaped = false;
    private float lastRefresh = 0;
    /// <summary>
    /// Unscaled time after which the cursor counts as asleep. Each real mouse movement pushes it 5
    /// seconds ahead, or 2 seconds under the controller scheme.
    /// </summary>
    private float mouseShouldSleepAt = 0;
    /// <summary>
    /// Layers hit by CastRay_MainCam. RaycastDefault and RaycastCreaturesOnly swap it between two
    /// masks from DataLibrary.
    /// </summary>
    public LayerMask raycastMask;
    public bool mouseIsSleeping = false;
    public bool mouseIsMoving = false;
    private Queue<RecordedInputContext> recordedInputQueue = new Queue<RecordedInputContext>();
    private Rewired.Player cached_Controller = null;
    /// <summary>
    /// Sleep state from the previous frame. MouseBehaviour_Update compares against it to spot the
    /// single frame the cursor falls asleep.
    /// </summary>
    private bool mouseSleepingPrev = false;
    private bool allowMouseForController = false;
    /// <summary>
    /// Last joystick seen while the controller scheme was active on desktop. A change away from it
    /// makes AutoSwitchControlSchemes save the new joystick's id.
    /// </summary>
    private Controller prevController = null;
    /// <summary>
    /// Scheme that was active before AutoSwitchControlSchemes switched automatically. DontSwitch
    /// and StopAsking restore it.
    /// </summary>
    private DeveloperSettings.ControlScheme toRevertTo;
    private Controller otherController = null;
    /// <summary>
    /// Seconds of fresh input from the "wrong" device class. Once it passes 0.5, a scheme switch
    /// and dialog are triggered. DontSwitch sets it to -10, which delays the next prompt.
    /// StopAsking sets it to -1e10, which in practice stops prompts, because only positive values
    /// are reset.
    /// </summary>
    private float inputWarningTimer = 0;
    private float controllerWarningTimer = 0;
    public float rotSpeed = 10f;
    public float testClamper = 1.2f;
    public float angleThreshold = 45f;
    public float testAmount = 1f;
    public float timeHalt = 0.25f;
    public float angleThreshold2 = 30f;
    public float vib0, vib1;
    public float playerSpeed = 4.0f;
    public float playerPrecisionSpeed = 7.0f;
    /// <summary>
    /// Latch that makes AllContextButtonsDown report a three-button chord once per press rather
    /// than every frame it is held.
    /// </summary>
    private bool allContextWereDown = false;
    private float nextTimeCanMove = 0;
    private Vector3 playerTarget;
    private Interactable wasLookingAt;
    private float lastLookatChange = 0;
    public const bool nonStrictAngleCheck = true;
    /// <summary>
    /// Used as a plain 0.25 factor: as the last argument of the debug sphere in GetLookAt, and as
    /// the look-speed scale in AltFreeCamUpdate.
    /// </summary>
    private const float COS_SIXTY_SQUARED = 0.25f;
    /// <summary>
    /// Reusable 2D query point for the interactables quadtree. It holds world x in x and world z in
    /// y.
    /// </summary>
    private Vector2 pBufferPos = Vector2.zero;
    /// <summary>
    /// Buffer reused by every ClosestInteractable call. It is cleared at the start of each call, so
    /// results never carry over between calls.
    /// </summary>
    private List<Interactable> closeInteractables = new List<Interactable>();
    private Interactable closestInteractable;
    private Camera uiCam;
    private bool ui_hittingSomething = false;
    /// <summary>
    /// Smoothed keyboard movement vector kept across frames by StandardWasd. It is not reset when
    /// the stick falls under the dead zone, so the next press starts from its last value.
    /// </summary>
    private Vector3 velocity_lerped_keyboardOnly;
    public float timeAtWhichWeCanMove;
    private float sceneOrientationForPrecisionDirection;

    public delegate void WaitDelegate();

    /// <summary>
    /// Frame numbers recorded by the Click_ methods. The matching button checks return true only
    /// while Time.frameCount still equals the stamp, which turns an on-screen click into a
    /// one-frame button press.
    /// </summary>
    private int cancelClickedNow = 0;
    private int openQuestClickedNow = 0;
    private int toggleQuest_clickedNow = 0;
    private int grumboire_clickedNow = 0;

    /// <summary>
    /// Filled by LocalizeStrings and null until it runs.
    /// </summary>
    internal static TextObject str_controlScheme_controller;
    internal static TextObject str_controlScheme_keyboardAndMouse;
    internal static TextObject str_controlScheme_switching;
    private void Awake() 
    {
        // Developer settings are read first because RaycastDefault and the later methods depend on
        // them and on DataLibrary being ready.
        developerSettings = DeveloperSettings.Get();

        RaycastDefault();

        SingletonBehaviour();

        // steamDeckKb only says whether a user service was found. ius is read only when it is
        // true, which the && in the check below guarantees.
        bool steamDeckKb = LaundryBear.ServiceLocator.TryGetService(out IUserService ius);
        if (ReInput.controllers.Joysticks.Count == 0)
        {
            // With no joysticks connected and a user service that requires controller binding,
            // startup forces the keyboard-and-mouse scheme.
            if (steamDeckKb && ius.RequiresControllerUserBinding)
            {
                MetaManager.I().SetControlSchemeTo(DeveloperSettings.ControlScheme.keyboardAndMouse);
            }
        }
    }

    private void OnEnable()
    {
        // The handlers are added here and removed in OnDisable in matching pairs, so a disabled
        // controller receives no connect or disconnect events.
        ReInput.ControllerConnectedEvent += ControllerConnected;
        ReInput.ControllerDisconnectedEvent += ControllerDisconnected;
    }

    private void OnDisable()
    {
        ReInput.ControllerConnectedEvent -= ControllerConnected;
        ReInput.ControllerDisconnectedEvent -= ControllerDisconnected;
    }

    void ControllerConnected(ControllerStatusChangedEventArgs args)
    {
        // While a UI_Remapping object exists, both the alert and the deferred controller refresh
        // are skipped.
        UI_Remapping mgr = FindObjectOfType<UI_Remapping>();
        if (!mgr)
        {
            string toGo = UI_Settings.controllerConnectedAlert.ToString(args.name);

            // Console builds show a generic message that does not use the device name from args.
            if (BuildProperties.console)
            {
                toGo = UI_Settings.controllerConnected_generic.ToString();
            }

            UIManager.I().GetPanel<UI_ErrorTip>().Init(toGo, 3, false, true, false);
            // The refresh waits one frame through UpdateControllersDelay instead of running inside
            // the Rewired event callback.
            StartCoroutine(UpdateControllersDelay());
        }
    }

    void ControllerDisconnected(ControllerStatusChangedEventArgs args)
    {
        GameManager gm;
        // While a game is running, a disconnect requests the pause panel the same way the Pause
        // button does in Update. This happens before, and regardless of, the remapping check
        // below.
        if (LaundryBear.ServiceLocator.TryGetService(out gm))
        {
            if (gm.gameRunning)
            {
                UIManager.I().GetPanel<UI_PauseMenu>();
            }
        }

        UI_Remapping mgr = FindObjectOfType<UI_Remapping>();
        if (!mgr)
        {
            string toGo = UI_Settings.controllerDisconnectedAlert.ToString(args.name);

            if (BuildProperties.console)
            {
                toGo = UI_Settings.controllerDisconnected_generic.ToString();
            }

            UIManager.I().GetPanel<UI_ErrorTip>().Init(toGo, 3, false, true, false);
            StartCoroutine(UpdateControllersDelay());
        }
    }

    public IEnumerator UpdateControllersDelay()
    {
        // Resumes on the next frame and only then re-applies the joystick enabling rules.
        yield return null;
        UpdateAvailableControllers();
    }

    public void RaycastCreaturesOnly()
    {
        raycastMask = DataLibrary.Get().mobletsRaycastMask;
    }

    public void RaycastDefault()
    {
        raycastMask = DataLibrary.Get().defaultRaycastMask;
    }

    /// <summary>
    /// Clears the quadtree that ClosestInteractable queries, so entries from the outgoing scene are
    /// not returned as look-at targets.
    /// </summary>
    public void SceneBeginLoad()
    {
        Interactable.interactablesQuadTree.Clear();
    }

    public void SceneLoaded()
    {
        // RegisterInteractable only ever adds entries, so interactables destroyed with the old
        // scene are stripped here.
        interactablesInCurrentScene = HelperMonkey.ClearNulls(interactablesInCurrentScene);
        NewFreeCam.freeCamRunning = false;
    }

    /// <summary>
    /// Calls UpdateInteractable on every registered interactable each frame, including the first
    /// 1.5 seconds that Update otherwise skips. Nothing is updated during battle or before the
    /// first registration.
    /// </summary>
    private void UpdateInteractables(Rewired.Player controller)
    {
        if (BattleHandler.currentlyInBattle)
        {
            return;
        }

        if (interactablesInCurrentScene == null)
        {
            return;
        }

        for (int i = 0; i < interactablesInCurrentScene.Count; i++)
        {
            interactablesInCurrentScene[i].UpdateInteractable(this, controller);
        }
    }

    private void Start()
    {
        keycodes = new KeyCode[] {KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5, KeyCode.Alpha6,
                KeyCode.Alpha7, KeyCode.Alpha8, KeyCode.Alpha9, KeyCode.Alpha0 };
        cam = Camera.main;
        // Controller enabling needs the saved controller id and the ignore-other-controllers flag
        // from user prefs, so it is queued until those load.
        MetaManager.I().WaitForUserPrefsAndThen(UpdateAvailableControllers);
    }

    /// <summary>
    /// Caches the first EventSystem found. The == null check is Unity's overloaded test, so a
    /// destroyed system triggers a fresh search on the next call.
    /// </summary>
    public EventSystem GetEventSystem()
    {
        if (eventSystem == null)
        {
            eventSystem = FindObjectOfType<EventSystem>();
        }
        return eventSystem;
    }

    /// <summary>
    /// The list is created on first use. Duplicates are not checked, so an interactable registered
    /// twice is updated twice per frame and appears twice in searches.
    /// </summary>
    public void RegisterInteractable(Interactable i)
    {
        if (interactablesInCurrentScene == null) { interactablesInCurrentScene = new List<Interactable>(); }

        interactablesInCurrentScene.Add(i);
    }


    /// <summary>
    /// Runs only on desktop builds. It tracks whether the mouse is moving or asleep, sets cursor
    /// visibility and lock for the current scheme, then syncs the EventSystem selection with
    /// whatever UI element sits under the pointer.
    /// </summary>
    private void MouseBehaviour_Update()
    {
        // Squared pixel distance moved since last frame. Moving counts only above 0.1, while the
        // UI code below tests for exactly zero, so tiny jitter still counts as movement there.
        float mouseDelta = (Input.mousePosition - lastMouseCoordinate).sqrMagnitude;
        if (mouseDelta > 0.1f)
        {
            mouseIsMoving = true;
            mouseIsSleeping = false;

            // Example: a move at unscaled time 10 under keyboard and mouse keeps the cursor awake
            // until 15. Under the controller scheme it sleeps at 12.
            float sleepTime = 5.0f;
            if (MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.controller)
            {
                sleepTime = 2.0f;
            }
            mouseShouldSleepAt = Time.unscaledTime + sleepTime;
        }
        else
        {
            mouseIsMoving = false;
        }

        if (Time.unscaledTime > mouseShouldSleepAt)
        {
            mouseIsSleeping = true;
        }

        lastMouseCoordinate = Input.mousePosition;

        CursorLockMode lockToSet = CursorLockMode.None;
        // Mouse scheme: the cursor shows unless asleep, and dontOverrideCursorVisibility being
        // true hides it outright, as the alternate free camera needs.
        if (UsingMouse())
        {
            if (dontOverrideCursorVisibility == false)
            {
                Cursor.visible = !mouseIsSleeping;
            }
            else
            {
                Cursor.visible = false;
            }
            lockToSet = CursorLockMode.None;
        }
        else
        {  // while using controller
            if (dontOverrideCursorVisibility == false)
            {
                Cursor.visible = false;
            }

            // Under the controller scheme the cursor is normally hidden and locked.
            // AllowMouseForController(true) lets it reappear while the mouse is awake.
            if (allowMouseForController)
            {
                Cursor.visible = !mouseIsSleeping;
            }
            lockToSet = CursorLockMode.Locked;
        }

        // PC builds never lock the cursor, whatever the scheme.
        if (BuildProperties.pc)
        {
            lockToSet = CursorLockMode.None;
        }

        Cursor.lockState = lockToSet;

        PointerEventData pointer = new PointerEventData(EventSystem.current);
        pointer.position = Input.mousePosition;

        // RaycastAll can give confusing results, use them to find just the top object (not canvas) that is hit
        List<RaycastResult> raycastResults = new List<RaycastResult>();
        // Raycasts the UI at the mouse position on every desktop frame, even when the mouse has
        // not moved.
        EventSystem.current.RaycastAll(pointer, raycastResults);
        raycastResults = raycastResults.OrderBy(x => x.distance).ToList(); // natural sorting order
        if (raycastResults.Count > 0)
        {
            bool foundFirst = false;
            Canvas highestCanvas = null;
            foreach (RaycastResult result in raycastResults)
            {
                // The canvas of the first result is treated as the top one. Only selectables on
                // that canvas may take selection below.
                if (highestCanvas == null)
                {
                    highestCanvas = result.gameObject.GetComponentInParent<Canvas>();
                }
                // Sends pointer exit to a hit element under the controller scheme, when the mouse
                // is still and the element is not selected, or on the one frame the cursor falls
                // asleep. Nothing is sent while a text field has focus.
                if (MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.controller || (mouseDelta == 0 && EventSystem.current.currentSelectedGameObject != result.gameObject) || (mouseIsSleeping && !mouseSleepingPrev && EventSystem.current.currentSelectedGameObject != result.gameObject))
                {
                    if (!InputFieldIsSelected())
                    {
                        ExecuteEvents.Execute(result.gameObject, pointer, ExecuteEvents.pointerExitHandler);
                    }
                }

                // The first interactable Selectable on the top canvas becomes selected, but only
                // when the mouse actually moved, the cursor is visible and no text field has
                // focus.
                if (mouseDelta != 0 && Cursor.visible && !foundFirst && result.gameObject.GetComponentInParent<Canvas>() == highestCanvas && result.gameObject.GetComponent<Selectable>() && result.gameObject.GetComponent<Selectable>().interactable && !InputFieldIsSelected())
                {
                    foundFirst = true;
                    EventSystem.current.SetSelectedGameObject(result.gameObject);
                }
            }

            // avoid mousing over scroll write field in main menu losing input...TMP
            if (!foundFirst && Cursor.visible && mouseDelta != 0 && !InputFieldIsSelected())
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }

        // Must run after the exit checks above, so that the "just fell asleep" test is true for
        // exactly one frame.
        mouseSleepingPrev = mouseIsSleeping;
    }

    /// <summary>
    /// True when the selected object carries either a legacy InputField or a TextMeshPro input
    /// field. Mouse handling leaves selection and pointer exits alone while this is true.
    /// </summary>
    private bool InputFieldIsSelected()
    {
        GameObject go = EventSystem.current.currentSelectedGameObject;
        return (go != null && (go.GetComponent<InputField>() != null || go.GetComponent<TMPro.TMP_InputField>() != null));
    }

    /// <summary>
    /// Passing true also marks the mouse as asleep, so the cursor stays hidden until the next real
    /// movement wakes it.
    /// </summary>
    public void AllowMouseForController(bool allowMouse)
    {
        allowMouseForController = allowMouse;
        if (allowMouse)
        {
            mouseIsSleeping = true;
        }
    }

    /// <summary>
    /// True if any button or negative button of the Rewired player is active this frame.
    /// </summary>
    public bool AnyInput(Rewired.Player controller)
    {
        if (controller.GetAnyButton() || controller.GetAnyNegativeButton())
        {
            return true;
        }
        return false;
    }

    public void SelectThis(GameObject btn)
    {
        GetEventSystem().SetSelectedGameObject(btn);
    }

    /// <summary>
    /// Player controls are enabled only when the game manager reports its normal state and no fade
    /// is running. Anything else sets playerControlsEscaped.
    /// </summary>
    public void CheckGameState()
    {
        if (ServiceSingleton<GameManager>.I().InNormalState() && !FadeIsCurrentlyFading())
        {
            EnablePlayerController();
        }
        else
        {
            DisablePlayerController();
        }
    }

    /// <summary>
    /// Returns false when no fade object exists. Otherwise it is true while a fade runs or the
    /// screen is mostly black, as reported by SortaBlack.
    /// </summary>
    public static bool FadeIsCurrentlyFading()
    {
        if (FadeInFadeOut.instance == null)
        {
            return false;
        }
        return FadeInFadeOut.instance.alreadyFading || FadeInFadeOut.SortaBlack();
    }

    /// <summary>
    /// Returns false unless dev tools are on and the service locator has finished initializing. It
    /// then returns true while the bound action or the middle mouse button is held.
    /// </summary>
    public bool DebugSpeedGame()
    {
        if (developerSettings.PrettyDevTools() == false)
        {
            return false;
        }

        if (LaundryBear.ServiceLocator.IsInitialized != LaundryBear.ServiceLocator.ServiceInitializationStatus.INITIALIZED)
        {
            return false;
        }

        return (Controller().GetButton(Action.DebugSpeedGame) || Input.GetMouseButton(2));
    }


    /// <summary>
    /// Fetches the Rewired player from the service manager on every call. Update stores the result
    /// in cached_Controller once per frame for its own checks.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public Rewired.Player Controller()
    {
        return Services.ServiceManager.GetRewiredPlayer();
    }

    /// <summary>
    /// Switch and Xbox builds count as non-desktop. A Steam build counts as non-desktop only when
    /// ServiceManager is found and reports a Steam Deck. Every other case, including Steam without
    /// the service, returns true.
    /// </summary>
    bool BuildIsDesktop()
    {
        switch (developerSettings.buildType)
        {
            case DeveloperSettings.BuildType.Switch:
            case DeveloperSettings.BuildType.xboxOne:
            case DeveloperSettings.BuildType.xboxSeries:
                return false;
            case DeveloperSettings.BuildType.steam:
                ServiceManager sm;
                if (LaundryBear.ServiceLocator.TryGetService(out sm))
                {
                    return (sm.IsSteamDeck() == false);
                }
                break;
            default:
                return true;
        }
        return true;
    }

    /// <summary>
    /// Null-safe check on the game manager singleton. It is passed to SetControlSchemeTo when the
    /// player confirms a switch.
    /// </summary>
    bool GameIsRunning()
    {
        return ServiceSingleton<GameManager>.instance != null && ServiceSingleton<GameManager>.instance.gameRunning;
    }

    /// <summary>
    /// Detects input coming from the device class that the current scheme does not expect. After
    /// half a second of such input it switches the scheme and opens a confirmation dialog. The
    /// dialog callbacks either keep the switch, revert it for a while, or revert it for good.
    /// </summary>
    private void AutoSwitchControlSchemes(Rewired.Player controller)
    {
        // Prompting is allowed in game only when a game runs in its normal state with no modal
        // open. The main menu, dev news and the non-game scene allow it as well.
        bool updateChecker = ServiceSingleton<GameManager>.instance.gameRunning && !ManagerSingleton<UIManager>.I().modalOpen;
        
        if (!ServiceSingleton<GameManager>.I().InNormalState())
        {
            updateChecker = false;
        }

        // Joystick tracking runs before the gating checks below, so the saved controller id can
        // follow the active pad even when no prompt is allowed.
        Controller c = controller.controllers.GetLastActiveController(ControllerType.Joystick);

        MetaManager meta = MetaManager.I();

        if (meta.ControlScheme() == DeveloperSettings.ControlScheme.controller && BuildIsDesktop() && c != null)
        {
            // The first joystick seen is only recorded. The id is saved only when activity moves
            // to a different joystick.
            if (prevController != null && c != prevController)
            {
                if (FindObjectOfType<UI_Remapping>() == false) // this is important because we do not want the player to remap a controller that is not actively being used
                {
                    MetaManager.I().SetControllerIdTo(c.id);
                }
            }
            prevController = c;
        }

        bool inCMM = UI_NewMainMenu.instance != null || UI_DevNews.instance != null || UI_NewDevNews_NewsItem.instance != null;
        bool noSceneLoaded = ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.reuseableNonGameScenes;
        if (!(updateChecker || inCMM || noSceneLoaded))
        {
            return;
        }

        // While a confirmation dialog is open, nothing below runs, so the timer neither grows nor
        // resets.
        if (UI_ConfirmationDialog.instance != null)
        {
            return;
        }

        if (BuildIsDesktop() == false)
        {
            return;
        }

        Controller lastActiveController = controller.controllers.GetLastActiveController();
        bool readAxisRaw = false;

        if (lastActiveController == null)
        {
            return;
        }

        // True only when the last active controller produced input this very frame. The timer
        // below grows only on such frames.
        if (lastActiveController.GetLastTimeActive() == ReInput.time.unscaledTime)
        {
            readAxisRaw = true;
        }

        if (meta.ControlScheme() == DeveloperSettings.ControlScheme.justKeyboard)
        {
            meta.SetControlSchemeTo(DeveloperSettings.ControlScheme.keyboardAndMouse, false);
            // toRevertTo will now never be set to "just keyboard"
        }

        // A mismatch is mouse or keyboard input under the controller scheme, or joystick input
        // under any other scheme.
        bool controllerExpectedButNotUsed = false;
        if (meta.ControlScheme() == DeveloperSettings.ControlScheme.controller)
        {
            if (lastActiveController.type == ControllerType.Mouse || lastActiveController.type == ControllerType.Keyboard)
            {
                controllerExpectedButNotUsed = true;
            }
        }
        else
        {
            if (lastActiveController.type == ControllerType.Joystick)
            {
                controllerExpectedButNotUsed = true;
            }
        }

        if (controllerExpectedButNotUsed)
        {
            // Example: at 60 fps each fresh mismatched frame adds about 0.0167 seconds, so about
            // 31 such frames cross the 0.5 threshold. Frames with no fresh input add nothing and
            // do not reset the timer either.
            if (readAxisRaw)
            {
                inputWarningTimer += Time.unscaledDeltaTime;
            }
        }
        else
        {
            // Only positive values are reset, so the negative delays set by DontSwitch and
            // StopAsking survive frames of matching input.
            if (inputWarningTimer > 0.0f)
            {
                inputWarningTimer = 0f;
            }
        }

        float delayForSwitch = 0.5f;
        if (inputWarningTimer > delayForSwitch)
        {
            if (lastActiveController.type == ControllerType.Joystick)
            {
                // The scheme switches at once, before the player answers. Confirming re-applies
                // it, cancelling restores toRevertTo, and the alternate cancel restores it and
                // stops future prompts.
                toRevertTo = meta.ControlScheme();
                meta.SetControlSchemeTo(DeveloperSettings.ControlScheme.controller);
                UIManager.I().GetPanel<UI_ConfirmationDialog>(null, 2).Init(UI_Settings.gamepadAlert.ToString(), 0f);
                UI_ConfirmationDialog.instance.action += SwitchToController;
                UI_ConfirmationDialog.instance.cancelAction += DontSwitch;
                UI_ConfirmationDialog.instance.altCancelAction += StopAsking;
            }
            else if (lastActiveController.type == ControllerType.Mouse || lastActiveController.type == ControllerType.Keyboard)
            {
                toRevertTo = meta.ControlScheme();
                meta.SetControlSchemeTo(DeveloperSettings.ControlScheme.keyboardAndMouse);
                UIManager.I().GetPanel<UI_ConfirmationDialog>(null, 2).Init(UI_Settings.kbmAlert.ToString(), 0f);
                UI_ConfirmationDialog.instance.action += SwitchToKBM;
                UI_ConfirmationDialog.instance.cancelAction += DontSwitch;
                UI_ConfirmationDialog.instance.altCancelAction += StopAsking;
            }
        }
    }

    /// <summary>
    /// Re-applies the controller enabling rules and delays the next scheme prompt by the same -10
    /// used in DontSwitch.
    /// </summary>
    private void DontSwapController()
    {
        UpdateAvailableControllers();
        inputWarningTimer = -10f;
    }

    /// <summary>
    /// Saves otherController's id as the preferred controller, then re-applies the enabling rules
    /// so only that pad stays active when others are ignored.
    /// </summary>
    private void SwapController()
    {
        MetaManager.I().SetControllerIdTo(otherController.id);
        UpdateAvailableControllers();
    }

    private void StopChecking()
    {
        controllerWarningTimer = -666f;
    }

    /// <summary>
    /// Reverts the automatic switch. The timer must then climb from -10 to 0.5, which takes about
    /// 10.5 seconds of fresh mismatched input, before the player is asked again.
    /// </summary>
    private void DontSwitch()
    {
        MetaManager.I().SetControlSchemeTo(toRevertTo);
        inputWarningTimer = -10f;
    }

    /// <summary>
    /// Reverts the switch and pushes the timer so far negative that no realistic amount of input
    /// brings it back above 0.5.
    /// </summary>
    private void StopAsking()
    {
        MetaManager.I().SetControlSchemeTo(toRevertTo);
        inputWarningTimer = -1e10f;
    }

    void SwitchToKBM()
    {
        MetaManager.I().SetControlSchemeTo(DeveloperSettings.ControlScheme.keyboardAndMouse, GameIsRunning());
    }

    void SwitchToController()
    {
        MetaManager.I().SetControlSchemeTo(DeveloperSettings.ControlScheme.controller, GameIsRunning());
    }

    /// <summary>
    /// Order matters. Interactable updates run before the 1.5 second start-up gate. Camera raycast
    /// and look-at run before button handling, so buttons act on this frame's target. Rotation and
    /// look-at still run while controls are escaped or a modal is open.
    /// </summary>
    private void Update()
    {
        // Nothing runs until user prefs load, because the scheme and controller id come from them.
        if (!MetaManager.UserPrefsAreLoaded())
        {
            return;
        }

        cached_Controller = Controller();

        // for visual effects, prompting "E" or "Space" to interact, etc.
        UpdateInteractables(cached_Controller);

        // Time.time is scaled game time, so this start-up gate lasts longer in slow motion.
        if (Time.time < 1.5f)
        {
            return;
        }

        if (cached_Controller == null)
        {
            return;
        }

        AutoSwitchControlSchemes(cached_Controller);

        VibrateTest();

        AltFreeCamUpdate(cached_Controller);

        if (cached_Controller.GetButtonDown(Action.FurnitureEditor))
        {
            developerSettings.BulkDevTools();
        }

        // A selected object that became inactive is deselected. Otherwise the context-button
        // checks below, which need no selection, would stay blocked.
        if (GetEventSystem().currentSelectedGameObject != null)
        {
            if (GetEventSystem().currentSelectedGameObject.activeInHierarchy == false)
            {
                SelectThis(null);
            }
        }

        // Camera.main is looked up again whenever the cached camera is gone, such as after a scene
        // change. The frame stops here until one exists.
        if (!cam)
        {
            cam = Camera.main;
            if (!cam)
            {
                return; // not initialized
            }
        }

        if (NewFreeCam.freeCamRunning == false && developerSettings.PrettyDevTools() && NewFreeCam.ToggleCombo())
        {
            NewFreeCam.ToggleFreeCam();
        }

        if (developerSettings.PrettyDevTools())
        {
            if (LaunchAltFreecam(cached_Controller))
            {
                ToggleAlternateFreeCam();
            }
            if(ResetAltFreecam(cached_Controller))
            {
                RevertAFC();
            }
        }

        // Must run before the escaped check below, because it sets playerControlsEscaped for this
        // frame.
        CheckGameState();

        if (BuildIsDesktop())
        {
            MouseBehaviour_Update();
        }

        CastRay_MainCam();
        GetLookAt();

        // Runs before the escaped and modal return, so rotation still works in furniture
        // placement, which CheckGameState treats as not normal.
        PlaceableItemRotate(cached_Controller);

        if (playerControlsEscaped || ManagerSingleton<UIManager>.I().modalOpen)
        {
            return;
        }

        DeterminePrecisionMode();


        // Context buttons act only when no UI element is selected, so the same press can't both
        // click a button and interact in the world. The argument tells the player which of the
        // three buttons was pressed.
        if (ContextBtn1(cached_Controller) && GetEventSystem().currentSelectedGameObject == null)
        {
            SubmitButtonBehaviour(0);
        }

        if (ContextBtn2(cached_Controller) && GetEventSystem().currentSelectedGameObject == null)
        {
            SubmitButtonBehaviour(1);
        }

        if (ContextBtn3(cached_Controller) && GetEventSystem().currentSelectedGameObject == null)
        {
            SubmitButtonBehaviour(2);
        }

        // In precision mode the pause button leaves precision mode instead of opening the pause
        // menu.
        if (PauseBtn(cached_Controller))
        {
            if (inPrecisionMode == false)
            {
                UIManager.I().GetPanel<UI_PauseMenu>();
            }
            else
            {
                ExitPrecisionMode();
            }
        }

        // In toggle mode, DeterminePrecisionMode above has already reacted to this same press, and
        // TryEdit is called as well in that frame.
        if (PercisionBtn(cached_Controller))
        {
            PlaceItemHelper.TryEdit();
        }

        if (DecorateBtn(cached_Controller))
        {
            UI_NewFurnitureEditor.TryFurnish(false);
        }

        if (GrumboireBtn(cached_Controller) && !Input.GetKey(KeyCode.LeftShift) && !NewFreeCam.freeCamRunning) // some dev controls load grumboire and this handling is problematic, just....change keybind if this is impossible
        {
            UIManager.I().GetPanel<UI_GrumboireModal>().OpenLast();
        }

        // Number keys are read straight through Unity Input, outside Rewired remapping.
        InventoryKeyCodes();

        WASDControls();
    }

    public void VibrateTest()
    {
    }

    /// <summary>
    /// When farming is disabled, precision mode is forced off. With farmToggle off it is
    /// hold-to-use: on while the edit button is held and precision is allowed, off otherwise. With
    /// farmToggle on it is a toggle.
    /// </summary>
    public void DeterminePrecisionMode()
    {
        if (ServiceSingleton<GameManager>.I().specialFeature_disableFarming)
        {
            ExitPrecisionMode();
            return;
        }

        bool farmToggle = MetaManager.I().UserPrefs().farmToggle; // a poorly named pref
        if (farmToggle == false)
        {
            if (CanPrecisionMode() && PercisionBtnHeld(cached_Controller))
            {
                EnterPrecisionMode();
            }
            else
            {
                ExitPrecisionMode();
            }
        }
        else
        {
            // Toggle mode reads button-down edges, so holding the button changes nothing after the
            // first frame.
            bool startStop = PercisionBtn(cached_Controller);
            bool cancelStop = CancelBtn(cached_Controller);

            if (CanPrecisionMode() && inPrecisionMode == false)
            {
                if (startStop)
                {
                    EnterPrecisionMode();
                    // The return stops the same press from reaching the exit check below and
                    // leaving precision mode in the frame it was entered.
                    return;
                }
            }

            // In toggle mode precision ends only through the edit button or Cancel. A later false
            // from CanPrecisionMode does not end it here.
            if (inPrecisionMode && startStop || inPrecisionMode && cancelStop)
            {
                ExitPrecisionMode();
            }
        }
    }

    public float HorizontalAxis(Rewired.Player controller)
    {
        return controller.GetAxis(Action.Horizontal);
    }

    public float HorizontalAxisRaw(Rewired.Player controller)
    {
        return controller.GetAxisRaw(Action.Horizontal);
    }

    public float VerticalAxis(Rewired.Player controller)
    {
        return controller.GetAxis(Action.Vertical);
    }

    public float VerticalAxisRaw(Rewired.Player controller)
    {
        return controller.GetAxisRaw(Action.Vertical);
    }

    public bool SprintBtn(Rewired.Player controller)
    {
        return controller.GetButtonDown(Action.Sprint);
    }

    /// <summary>
    /// Edge detection on the hotbar axis: true only on the frame the raw value becomes exactly -1.
    /// An analog value such as -0.8 never counts. The _Held variants below report every frame at
    /// the exact value instead.
    /// </summary>
    public bool HotItemDown(Rewired.Player controller)
    {
        return controller.GetAxisRaw(Action.HotbarNav) == -1 && controller.GetAxisRawPrev(Action.HotbarNav) != -1;
    }

    public bool HotItemDown_Held(Rewired.Player controller)
    {
        return controller.GetAxisRaw(Action.HotbarNav) == -1;
    }

    public bool HotItemUp_Held(Rewired.Player controller)
    {
        return controller.GetAxisRaw(Action.HotbarNav) == 1;
    }

    public bool HotItemUp(Rewired.Player controller)
    {
        return controller.GetAxisRaw(Action.HotbarNav) == 1 && controller.GetAxisRawPrev(Action.HotbarNav) != 1;
    }

    public bool ContextBtn1(Rewired.Player controller)
    {
        return controller.GetButtonDown(Action.Context1);
    }

    public bool ContextBtn2(Rewired.Player controller)
    {
        return controller.GetButtonDown(Action.Context2);
    }

    public bool ContextBtn3(Rewired.Player controller)
    {
        return controller.GetButtonDown(Action.Context3);
    }

    /// <summary>
    /// Returns true once when all three context buttons become held together. It resets only after
    /// at least one is released, so holding the chord does not repeat.
    /// </summary>
    public bool AllContextButtonsDown(Rewired.Player controller)
    {
        if (controller.GetButton(Action.Context1) && controller.GetButton(Action.Context2) && controller.GetButton(Action.Context3))
        {
            if (!allContextWereDown)
            {
                allContextWereDown = true;
                return true;
            }
        }
        else
        {
            allContextWereDown = false;
        }
        return false;
    }

    /// <summary>
    /// Returns false whenever the grumboire system toggle is off, which also blocks clicks stamped
    /// by Click_Grumboire.
    /// </summary>
    public bool GrumboireBtn(Rewired.Player controller)
    {
        if (SystemToggle.Get().grumboire == false)
        {
            return false;
        }
        return controller.GetButtonDown(Action.Grumboire) || grumboire_clickedNow == Time.frameCount;
    }

    public bool PercisionBtn(Rewired.Player controller)
    {
        return controller.GetButtonDown(Action.EditMode);
    }

    public bool PercisionBtnHeld(Rewired.Player controller)
    {
        return controller.GetButton(Action.EditMode);
    }

    public bool DecorateBtn(Rewired.Player controller)
    {
        return controller.GetButtonDown(Action.DecorateMenu);
    }

    /// <summary>
    /// True for the bound button or when Click_OpenQuestUI stamped the current frame.
    /// </summary>
    public bool OpenQuestBtn(Rewired.Player controller)
    {
        return controller.GetButtonDown(Action.ExpandQuest) || openQuestClickedNow == Time.frameCount;
    }

    /// <summary>
    /// The click stamp is checked first, so a click and a button press in the same frame still
    /// yield a single true.
    /// </summary>
    public bool QuestToggleBtn(Rewired.Player controller)
    {
        if (toggleQuest_clickedNow == Time.frameCount)
        {
            return true;
        }

        if (controller.GetButtonDown(Action.ToggleQuestMenu))
        {
            return true;
        }
        return false;
    }

    public bool PauseBtn(Rewired.Player controller)
    {
        return controller.GetButtonDown(Action.Pause);
    }


    public float UIHorizontalAxis(Rewired.Player controller)
    {
        return controller.GetAxis(Action.UIHorizontal);
    }

    /// <summary>
    /// Returns the sign of the axis only on the frame it changes into a new direction, else 0.
    /// Example: a previous raw 0.3 maps to 1 and a current -0.6 maps to -1, so -1 is returned.
    /// Holding at 0.9 returns 1 once and then 0.
    /// </summary>
    public float UIHorizontalBtn(Rewired.Player controller)
    {
        float currentFrame = controller.GetAxisRaw(Action.UIHorizontal);
        currentFrame = currentFrame > 0 ? 1 : currentFrame < 0 ? -1 : 0;

        float lastFrame = controller.GetAxisRawPrev(Action.UIHorizontal);
        lastFrame = lastFrame > 0 ? 1 : lastFrame < 0 ? -1 : 0;

        if (currentFrame == 0 || lastFrame == currentFrame)
        {
            return 0f;
        }

        return currentFrame;
    }

    public float UIVerticalAxis(Rewired.Player controller)
    {
        return controller.GetAxis(Action.UIVertical);
    }

    public bool MenuActionBtn(Rewired.Player controller)
    {
        return controller.GetButtonDown(Action.MenuAction);
    }

    /// <summary>
    /// SplitStack is looked up by action name rather than by an id from Action, and uses the
    /// current player directly instead of a passed one.
    /// </summary>
    public bool SplitStackBtn()
    {
        return Controller().GetButtonDown("SplitStack");
    }

    public bool SplitStackBtnHeld()
    {
        return Controller().GetButton("SplitStack");
    }

    /// <summary>
    /// The tab and subtab checks use the same exact-value edge detection as the hotbar checks: true
    /// only on the frame the raw axis reaches -1 or 1.
    /// </summary>
    public bool TabLeftBtn(Rewired.Player controller)
    {
        return controller.GetAxisRaw(Action.NavigateTab) == -1 && controller.GetAxisRawPrev(Action.NavigateTab) != -1;
    }

    public bool TabRightBtn(Rewired.Player controller)
    {
        return controller.GetAxisRaw(Action.NavigateTab) == 1 && controller.GetAxisRawPrev(Action.NavigateTab) != 1;
    }

    public bool SubtabLeftBtn(Rewired.Player controller)
    {
        return controller.GetAxisRaw(Action.NavigateSubtab) == -1 && controller.GetAxisRawPrev(Action.NavigateSubtab) != -1;
    }

    public bool SubtabRightBtn(Rewired.Player controller)
    {
        return controller.GetAxisRaw(Action.NavigateSubtab) == 1 && controller.GetAxisRawPrev(Action.NavigateSubtab) != 1;
    }

    /// <summary>
    /// With discardIfTriggerHeld, Select is ignored only on the frame the sprint button goes down,
    /// because SprintBtn reads button-down.
    /// </summary>
    public bool ConfirmButton(Rewired.Player controller, bool discardIfTriggerHeld = false)
    {
        if (discardIfTriggerHeld) {
            if (SprintBtn(controller)) {
                return false;
            }
        }
        return (controller.GetButtonDown(Action.Select));
    }

    /// <summary>
    /// The raw left mouse click counts whatever the control scheme, unlike LeftClickDown.
    /// </summary>
    public bool ClickOrConfirm(Rewired.Player controller)
    {
        return ConfirmButton(controller) || Input.GetMouseButtonDown(0);
    }

    public bool ConfirmBtnHold(Rewired.Player controller)
    {
        return (controller.GetButton(Action.Select));
    }

    public bool ConfirmBtnDown(Rewired.Player controller)
    {
        return (controller.GetButtonDown(Action.Select));
    }

    public bool ConfirmBtnUp(Rewired.Player controller)
    {
        return (controller.GetButtonUp(Action.Select));
    }

    /// <summary>
    /// True for the bound button or when Click_CancelBtn stamped the current frame.
    /// </summary>
    public bool CancelBtn(Rewired.Player controller)
    {
        return controller.GetButtonDown(Action.Cancel) || cancelClickedNow == Time.frameCount;
    }

    public float ScrollAxis(Rewired.Player controller)
    {
        return controller.GetAxis(Action.Scroll_MIDDLE);
    }

    public bool EndTurnBtn(Rewired.Player controller)
    {
        return controller.GetButtonDown(Action.EndTurn);
    }

    public bool FleeBattleBtn(Rewired.Player controller)
    {
        return controller.GetButtonDown(Action.FleeBattle);
    }

    public bool Arcade1Btn(Rewired.Player controller)
    {
        return controller.GetButtonDown(Action.ArcadeButton1);
    }

    public bool Arcade1BtnHeld(Rewired.Player controller)
    {
        return controller.GetButton(Action.ArcadeButton1);
    }

    public bool Arcade2Btn(Rewired.Player controller)
    {
        return controller.GetButtonDown(Action.ArcadeButton2);
    }

    public bool Arcade3Btn(Rewired.Player controller)
    {
        return controller.GetButtonDown(Action.ArcadeButton3);
    }

    public bool Arcade4Btn(Rewired.Player controller)
    {
        return controller.GetButtonDown(Action.ArcadeButton4);
    }

    public bool DebugMenuBtn(Rewired.Player controller)
    {
        return controller.GetButtonDown(Action.DeveloperMenu);
    }

    public float FreeCamPitch(Rewired.Player controller)
    {
        return controller.GetAxis(Action.FreeCamPitch);
    }

    public float FreeCamOrientation(Rewired.Player controller)
    {
        return controller.GetAxis(Action.FreeCamOrientation);
    }
    public float FreeCamPan(Rewired.Player controller)
    {
        return controller.GetAxis(Action.FreeCamPan);
    }

    public float FreeCamRoll(Rewired.Player controller)
    {
        return controller.GetAxis(Action.FreeCamRoll);
    }

    /// <summary>
    /// Same exact-value edge detection: one true per push of the freecam speed axis to +1 or -1.
    /// </summary>
    public bool FreecamSpeedUp(Rewired.Player controller)
    {
        return controller.GetAxisRaw(Action.FreecamSpeed) == 1 && controller.GetAxisRawPrev(Action.FreecamSpeed) != 1;
    }

    public bool FreecamSpeedDown(Rewired.Player controller)
    {
        return controller.GetAxisRaw(Action.FreecamSpeed) == -1 && controller.GetAxisRawPrev(Action.FreecamSpeed) != -1;
    }

    public float FreeCamZoomAxis(Rewired.Player controller)
    {
        return controller.GetAxisRaw(Action.FreeCamZoom);
    }

    public bool FreeCamFreeze(Rewired.Player controller)
    {
        return controller.GetButtonDown(Action.FreecamFreeze);
    }

    public bool FreeCamChangeMode(Rewired.Player controller)
    {
        return controller.GetButtonDown(Action.FreecamMode);
    }

    public bool FreeCamFollow(Rewired.Player controller)
    {
        return controller.GetButtonDown(Action.FreecamFollow);
    }

    public bool LaunchAltFreecam(Rewired.Player controller)
    {
        return controller.GetButtonDown(Action.AltFreecam_toggle);
    }

    public bool ResetAltFreecam(Rewired.Player controller)
    {
        return controller.GetButtonDown(Action.AltFreecam_reset);
    }

    public bool DigitalBackspaceBtn(Rewired.Player controller)
    {
        return controller.GetButtonDown(Action.DigitalBackspace);
    }

    public bool DigitalSpaceBtn(Rewired.Player controller)
    {
        return controller.GetButtonDown(Action.DigitalSpace);
    }

    public bool DigitalShiftBtn(Rewired.Player controller)
    {
        return controller.GetButtonDown(Action.DigitalShift);
    }

    /// <summary>
    /// The Click_ methods stamp the current frame. The matching checks (CancelBtn, OpenQuestBtn,
    /// QuestToggleBtn, GrumboireBtn) are true only during that same frame.
    /// </summary>
    public void Click_CancelBtn()
    {
        cancelClickedNow = Time.frameCount;
    }

    public void Click_OpenQuestUI()
    {
        openQuestClickedNow = Time.frameCount;
    }

    public void Click_ToggleQuestHUD()
    {
        toggleQuest_clickedNow = Time.frameCount;
    }

    public void Click_Grumboire()
    {
        grumboire_clickedNow = Time.frameCount;
    }

    /// <summary>
    /// True when the last active device is a joystick other than the one saved in user prefs.
    /// </summary>
    bool IsWrongController() {
        Rewired.Player player = Controller();

        Controller c = player.controllers.GetLastActiveController();
        if (c.type == ControllerType.Joystick && c != player.controllers.GetController(ControllerType.Joystick, MetaManager.I().GetControllerId())) {
            return true;
        }
        return false;
    }

    public void UpdateAvailableControllers()
    {
        // Start defers this call until prefs load. Other callers reaching it too early get only a
        // log entry.
        if (!MetaManager.UserPrefsAreLoaded())
        {
            Debug.LogError("no user prefs yet, can't do this");
            return;
        }
        
        Rewired.Player player = Controller();

        int cachedPrefControllerId = MetaManager.I().GetControllerId();
        // With other controllers ignored, every joystick is disabled and then only the saved id is
        // re-enabled; if that id no longer matches a connected joystick, GetController returns
        // null and no joystick is enabled.
        if (MetaManager.I().IgnoringOtherControllers())
        {
            // Disable all Joysticks
            foreach (Joystick j in player.controllers.Joysticks)
            {
                j.enabled = false;
            }

            if (ReInput.controllers.Joysticks.Count > 0)
            { // check to make sure the actual controller still exists
                Controller prefController = player.controllers.GetController(ControllerType.Joystick, cachedPrefControllerId);
                if (prefController != null)
                {
                    prefController.enabled = true;
                }
                // Refreshes remapped icons only when at least one joystick is connected.
                MetaManager.I().RefreshRemappedIcons();
            }
        }
        else
        {
            // Enable all Joysticks:
            foreach (Joystick j in player.controllers.Joysticks)
            {
                j.enabled = true;
            }
        }

        // With no joysticks left and a platform that supports non-joystick controllers, the scheme
        // falls back to keyboard and mouse. This runs in both branches above.
        if (ReInput.controllers.joystickCount == 0 && LaundryBear.ServiceLocator.GetService<ServiceManager>().SupportsNonJoystickControllers())
        {
            MetaManager.I().SetControlSchemeTo(DeveloperSettings.ControlScheme.keyboardAndMouse);
        }
    }

    /// <summary>
    /// Disables every joystick, then enables only the one at indexOverride. Preferences and the
    /// saved id are not consulted or changed.
    /// </summary>
    public void ManualUpdateAvailableControllers(int indexOverride)
    {
        Rewired.Player player = Controller();

        foreach (Joystick j in player.controllers.Joysticks)
        {
            j.enabled = false;
        }

        if (ReInput.controllers.Joysticks.Count > 0)
        { // check to make sure the actual controller still exists
            player.controllers.GetController(ControllerType.Joystick, indexOverride).enabled = true;
        }
    }

    /// <summary>
    /// Allowed only with the free camera off, the current scene's data permitting precision, and
    /// the game in its normal state.
    /// </summary>
    public bool CanPrecisionMode()
    {
        if (NewFreeCam.freeCamRunning)
        {
            return false;
        }

        return SceneDataLibrary.Get().PrecisionNow() && ServiceSingleton<GameManager>.I().currentState == GameManager.GameState.normal;
    }

    /// <summary>
    /// Active in furniture placement or precision mode. In placement it also needs a selected item
    /// whenever PlaceItemHelper exists. Context3 then advances the placement rotation through 0 to
    /// 3, plays a sound and notifies the helper.
    /// </summary>
    void PlaceableItemRotate(Rewired.Player controller)
    {
        bool goodState = ServiceSingleton<GameManager>.I().currentState == GameManager.GameState.furniturePlacement;

        if (!goodState && !inPrecisionMode)
        {
            return;
        }

        if (goodState && ManagerSingleton<PlaceItemHelper>.I() != null && !ManagerSingleton<PlaceItemHelper>.I().ItemIsSelected())
        {
            return;
        }

        if (ContextBtn3(controller))
        {
            ManagerSingleton<WorldItemManager>.I().nextPlacedItemRotation++;
            // Wraps the rotation step: 3 becomes 4 and then 0.
            ManagerSingleton<WorldItemManager>.I().nextPlacedItemRotation %= 4;
            PlaceItemHelper.ItemRotated();
            ServiceSingleton<AudioManager>.I().Play2D(AudioLibrary.Get().woosh);
        }
    }

    /// <summary>
    /// False until user prefs load and always false on consoles. Otherwise true only for the
    /// keyboard-and-mouse scheme. The mouse checks, the camera raycast and the cursor handling all
    /// depend on this.
    /// </summary>
    public bool UsingMouse() // this should maybe better be "check to see if the cursor is visible"
    {
        if (!MetaManager.UserPrefsAreLoaded())
        {
            return false;
        }

        if (BuildProperties.console)
        {
            return false;
        }

        if (MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.keyboardAndMouse)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Also true for justKeyboard. StandardWasd uses it to choose smoothed movement, whatever
    /// device actually produced the axis.
    /// </summary>
    public bool UsingKeyboard()
    {
        return MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.justKeyboard || MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.keyboardAndMouse;
    }

    /// <summary>
    /// Rounds x and z to whole units and keeps y. Mathf.RoundToInt rounds halves to even, so 2.5
    /// gives 2 and 3.5 gives 4.
    /// </summary>
    private Vector3 SnappedVector3(Vector3 original)
    {
        int roundedXPos = Mathf.RoundToInt(original.x);
        int roundedZPos = Mathf.RoundToInt(original.z);

        Vector3 snappedVector = new Vector3(roundedXPos, original.y, roundedZPos);
        return snappedVector;
    }

    /// <summary>
    /// Snaps only the yaw to the nearest multiple of 90. Example: 134 / 90 = 1.49, which rounds to
    /// 1, giving 90 degrees.
    /// </summary>
    private Quaternion SnapQuat(Quaternion orig)
    {
        Vector3 origEuler = orig.eulerAngles;
        origEuler.y = Mathf.Round(origEuler.y / 90) * 90;
        return Quaternion.Euler(origEuler);
    }

    /// <summary>
    /// Every newly pressed number key selects its slot in turn, so when several go down in one
    /// frame the highest array index wins.
    /// </summary>
    private void InventoryKeyCodes()
    {
        for (int i = 0; i < keycodes.Length; i++)
        {
            if (Input.GetKeyDown(keycodes[i]))
            {
                ManagerSingleton<InventoryManager>.I().SelectHotbarItem(i);
            }
        }
    }

    /// <summary>
    /// Picks the interaction target for this frame. In precision mode it is the interactable
    /// closest to the farming cursor within 0.1. Otherwise it is the closest within 3 of the player
    /// that passes the facing filter.
    /// </summary>
    private void GetLookAt()
    {
        // The previous target is saved before the early return, so it is updated even when no
        // player exists or a battle runs. lookingAt then keeps its old value.
        wasLookingAt = lookingAt;

        if (!Player.HasInstance || BattleHandler.currentlyInBattle)
        {
            return;
        }

        if (inPrecisionMode)
        {
            lookingAt = ClosestInteractable(FarmingCursor.I().cursor, 0.1f);
            if (lookingAt != null)
            {
                HelperMonkey.DrawSphere(lookingAt.transform.position, Color.red, 0.1f, COS_SIXTY_SQUARED);
            }
        }
        else
        {
            lookingAt = ClosestInteractable(Player.instance.transform.position, 3f, true, Player.instance.transform);
        }
    }

    public bool LookingAtInteractable(Interactable i)
    {
        if (lookingAt == i)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// lookingAt may be null. The button mode and the selected hotbar item go to the player either
    /// way.
    /// </summary>
    private void SubmitButtonBehaviour(int btnPressMode)
    {
        Player.instance.SetInteractionTarget(lookingAt, ManagerSingleton<InventoryManager>.I().SelectedHotbarItem(), btnPressMode);
    }

    private void SubmitButtonBehaviour2(int btnPressMode)
    {
    }

    /// <summary>
    /// Dot product of the forward direction with an unnormalized flattened offset. Anything ahead
    /// or to the side passes, and so does a slightly-behind target while the result stays at or
    /// above -0.2. Example: forward (0,0,1) and offset (1,0,-0.1) give -0.1, which passes.
    /// </summary>
    private bool IsWithinSixtyDegrees(Vector3 forward, Vector3 dirProjectedXZ)
    {
        float dotProduct = (forward.x * dirProjectedXZ.x) + (forward.z * dirProjectedXZ.z);
        return dotProduct >= (-0.2f);
    }

    /// <summary>
    /// Linear scan of every registered interactable. It skips null, disabled, inactive and
    /// non-interactable entries and keeps the first closest one under maxDistance.
    /// </summary>
    private Interactable ClosestInteractable_OLD(Vector3 to, float maxDistance = 3f, bool excludeNonDirectionalMatches = false, Transform srcDirection = null)
    {
        float prox = 99999;
        int indx = -1;

        if (interactablesInCurrentScene == null) return null;

        for (int i = 0; i < interactablesInCurrentScene.Count; i++)
        {
            if (interactablesInCurrentScene[i] == null)
            {
                continue;
            }

            if (interactablesInCurrentScene[i].disabled)
            {
                continue;
            }

            if (!interactablesInCurrentScene[i].gameObject.activeInHierarchy)
            {
                continue;
            }

            if (!interactablesInCurrentScene[i].CanBeInteractedWith())
            {
                continue;
            }

            bool good = true;
            if (excludeNonDirectionalMatches)
            {
                Vector3 toV = interactablesInCurrentScene[i].transform.position - to;
                toV.y = 0;
                toV = toV.normalized;

                // For unit vectors, a distance of at most 1 between them means an angle of at most
                // 60 degrees, since the chord is 2·sin(θ/2). Wider angles are rejected.
                if (Vector3.Distance(toV, srcDirection.forward) > 1f)
                {
                    good = false;
                }


            }

            float newProx = interactablesInCurrentScene[i].GetProximityToPosition(to);
            if ((newProx < prox && newProx < maxDistance) && good)
            {
                indx = i;
                prox = newProx;
            }
        }

        if (indx == -1)
        {
            return null;
        }

        return interactablesInCurrentScene[indx];
    }

    /// <summary>
    /// Gathers candidates from the quadtree around the point plus all dynamic interactables. It
    /// applies the same skips as the scan above and the facing test when requested, then returns
    /// the nearest under maxDistance. Ties keep the earlier candidate.
    /// </summary>
    private Interactable ClosestInteractable(Vector3 to, float maxDistance = 3f, bool excludeNonDirectionalMatches = false, Transform srcDirection = null)
    {
        pBufferPos.x = to.x;
        pBufferPos.y = to.z;

        bool useSrcDirection = srcDirection != null;


        Vector3 directionToer = Vector3.zero;
        if (useSrcDirection)
        {
            directionToer = srcDirection.forward;
        }

        closeInteractables.Clear();
        // The quadtree works in the xz plane using pBufferPos. It fills the shared
        // closeInteractables buffer.
        Interactable.interactablesQuadTree.Query(pBufferPos, maxDistance, closeInteractables);
        // Dynamic interactables are added without any distance prefilter. The maxDistance check
        // below is what excludes far ones.
        closeInteractables.AddRange(Interactable.dynamicInteractables);

        if (closeInteractables.Count == 0)
        {
            return null;
        }

        float prox = 99999;
        closestInteractable = null;
        for (int i = 0; i < closeInteractables.Count; i++)
        {
            Interactable itr = closeInteractables[i];

            if (itr == null)
            {
                continue;
            }

            if (itr.disabled)
            {
                continue;
            }

            if (!itr.gameObject.activeInHierarchy)
            {
                continue;
            }

            if (!itr.CanBeInteractedWith())
            {
                continue;
            }

            bool isSuitableTarget = true;
            // The facing filter needs both the flag and a source transform. With no transform,
            // every candidate counts as facing.
            if (excludeNonDirectionalMatches && useSrcDirection)
            {
                Vector3 toV = (itr.transform.position - to);
                toV.y = 0;

                bool withinPlayerDirection = IsWithinSixtyDegrees(directionToer, toV);
                if (withinPlayerDirection == false)
                {
                    isSuitableTarget = false;
                }
            }

            float newProx = closeInteractables[i].GetProximityToPosition(to);
            if ((isSuitableTarget && newProx < prox && newProx < maxDistance))
            {
                closestInteractable = itr;
                prox = newProx;
            }
        }

        return closestInteractable;
    }

    /// <summary>
    /// Uses the last CastRay_MainCam hit. An Interactable on the hit collider becomes the
    /// interaction target. Otherwise any current interaction is cleared and the player paths to the
    /// hit point.
    /// </summary>
    private void ClickBehaviour(int clickType)
    {
        if (!hittingSomething)
        {
            return;
        }

        if (!Player.HasInstance)
        {
            return;
        }

        if (hit.collider.gameObject.TryGetComponent<Interactable>(out Interactable interacted))
        {
            Player.instance.SetInteractionTarget(interacted, ManagerSingleton<InventoryManager>.I().SelectedHotbarItem(), clickType);
        }
        else
        {
            Player.instance.NullInteraction();
            Player.instance.SetPathTarget(hit.point);
        }
    }

    private void DisablePlayerController()
    {
        if (playerControlsEscaped)
        {
            return;
        }

        playerControlsEscaped = true;
    }

    private void EnablePlayerController()
    {
        playerControlsEscaped = false;
    }

    /// <summary>
    /// All three click helpers return false unless the keyboard-and-mouse scheme is active.
    /// </summary>
    public bool LeftClick()
    {
        if (!UsingMouse())
        {
            return false;
        }

        return Input.GetMouseButton(0);
    }

    /// <summary>
    /// Left click while holding LeftControl is excluded here because RightClickDown treats it as a
    /// right click, so one click never counts as both.
    /// </summary>
    public bool LeftClickDown()
    {
        if (!UsingMouse())
        {
            return false;
        }

        if (Input.GetKey(KeyCode.LeftControl))
        {
            return false;
        }

        return Input.GetMouseButtonDown(0);
    }

    public bool RightClickDown()
    {
        if (!UsingMouse())
        {
            return false;
        }

        if (Input.GetMouseButtonDown(1))
        {
            return true;
        }

        if (Input.GetMouseButtonDown(0) && Input.GetKey(KeyCode.LeftControl))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True only when the latest main-camera raycast hit this exact object's collider under the
    /// mouse scheme.
    /// </summary>
    public bool IsCursorHittingThis(GameObject ths)
    {
        if (!UsingMouse())
        {
            return false;
        }

        if (!hittingSomething)
        {
            return false;
        }

        if (hit.collider == null)
        {
            return false;
        }

        if (hit.collider.gameObject == ths)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Casts a ray up to 1000 units from the mouse through the main camera against raycastMask. The
    /// hit is stored for ClickBehaviour and IsCursorHittingThis.
    /// </summary>
    private void CastRay_MainCam()
    {
        if (!UsingMouse())
        {
            hittingSomething = false;
            return;
        }

        // During battle the raycast still runs even though player controls count as escaped.
        if (playerControlsEscaped && !BattleHandler.currentlyInBattle)
        {
            hittingSomething = false;
            return;
        }

        Ray ray = cam.ScreenPointToRay(Input.mousePosition);

        if (Physics.Raycast(ray, out hit, 1000f, raycastMask))
        {
            hittingSomething = true;
            return;
        }

        hittingSomething = false;
    }

    /// <summary>
    /// Same idea against the UI camera and UI layer. It returns early, leaving the previous result,
    /// when no UI camera exists.
    /// </summary>
    private void CastRay_UICam()
    {

        if (uiCam == null)
        {
            uiCam = ManagerSingleton<UIManager>.I().UICam();
        }

        if (uiCam == null)
        {
            return;
        }

        if (!UsingMouse())
        {
            ui_hittingSomething = false;
            return;
        }

        Ray ray = uiCam.ScreenPointToRay(Input.mousePosition);

        if (Physics.Raycast(ray, out uiHit, 1000, UILibrary.Get().uiLayer))
        {
            ui_hittingSomething = true;
            return;
        }

        ui_hittingSomething = false;
    }

    /// <summary>
    /// Switch builds (or the debug Nintendo flag) and Xbox builds use fixed tables that ignore
    /// remapping. Otherwise the glyph comes from the keyboard under keyboard and mouse, or from the
    /// saved joystick (or indexOverride) for other schemes. Unknown actions or a missing controller
    /// yield the error sprite.
    /// </summary>
    public Sprite GetIconForAction(string actionName, AxisRange axisRange, bool useMouseVersion, int indexOverride = -1)
    {
        Controller ctr = null;

        DeveloperSettings.BuildType buildType = DeveloperSettings.Get().buildType;
        if (buildType == DeveloperSettings.BuildType.Switch || UI_DebugBox.quickForceNinUI)
        {
            return GetIconForAction_BypassRemapping_Switch(actionName, axisRange);
        }

        if (buildType == DeveloperSettings.BuildType.xboxOne || buildType == DeveloperSettings.BuildType.xboxSeries)
        {
            return GetIconForAction_BypassRemapping_Xbox(actionName, axisRange);
        }

        if (MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.keyboardAndMouse)
        {
            ctr = ReInput.controllers.GetController(Controller().controllers.Keyboard.identifier);
        }
        else
        {
            if (indexOverride == -1)
            {
                ctr = Controller().controllers.GetController(ControllerType.Joystick, MetaManager.I().GetControllerId());
            }
            else
            {
                ctr = Controller().controllers.GetController(ControllerType.Joystick, indexOverride);
            }
        }

        if (ctr == null)
        {
            return InputSpritesLibrary.GetErrorSprite();
        }

        if (!string.IsNullOrEmpty(actionName))
        {
            InputAction action = ReInput.mapping.GetAction(actionName);

            if (action != null)
            {
                // For the mouse version of the keyboard, Select shows a click sprite (true) and
                // MenuAction shows the other click sprite (false), instead of a key glyph.
                if (useMouseVersion && ctr.type == ControllerType.Keyboard)
                {
                    if (action.name == "Select")
                    {
                        return InputSpritesLibrary.GetClickSprite(true);
                    }
                    if (action.name == "MenuAction")
                    {
                        return InputSpritesLibrary.GetClickSprite(false);
                    }
                }

                if (MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.keyboardAndMouse)
                {
                    ControllerType type = ctr.type;
                    Sprite presumed = InputSpritesLibrary.GetGlyph(ctr, action, axisRange);

                    // A keyboard action without a glyph falls back to a blank key sprite. The
                    // choice is seeded by the first character of the bound key's name, so the same
                    // key picks the same sprite on every call. Example: "Q" seeds 81.
                    if (presumed == InputSpritesLibrary.Get().missingSprite && type == ControllerType.Keyboard)
                    {
                        string keyboardName = InputSpritesLibrary.GetActionGlyphEntry(ctr, action, axisRange)?.elementName;
                        // An empty or missing element name uses a seed of zero.
                        System.Random rnd = new System.Random(string.IsNullOrEmpty(keyboardName) ? 0 : (int)keyboardName[0]);

                        return InputSpritesLibrary.Get().emptyKeySprites[rnd.Next(0, InputSpritesLibrary.Get().emptyKeySprites.Length)];
                    }

                    return presumed;
                }

                return InputSpritesLibrary.GetGlyph(ctr, action, axisRange);
            }
        }

        return InputSpritesLibrary.GetErrorSprite();
    }

    /// <summary>
    /// Fixed glyphs for a Switch controller by action name. Names without a case fall through to
    /// the error sprite.
    /// </summary>
    private Sprite GetIconForAction_BypassRemapping_Switch(string actionName, AxisRange axisRange)
    {
        const string switchController = "Switch";

        switch (actionName)
        {
            case "EndTurn":
                return InputSpritesLibrary.GetSpriteDirect(switchController, "X");
            case "FleeBattle":
                return InputSpritesLibrary.GetSpriteDirect(switchController, "Y");
            case "MenuAction":
                return InputSpritesLibrary.GetSpriteDirect(switchController, "Y");
            case "Grumboire":
                return InputSpritesLibrary.GetSpriteDirect(switchController, "X");
            case "Context1":
                return InputSpritesLibrary.GetSpriteDirect(switchController, "A");
            case "Context2":
                return InputSpritesLibrary.GetSpriteDirect(switchController, "B");
            case "Context3":
                return InputSpritesLibrary.GetSpriteDirect(switchController, "ZR");
            case "Cancel":
                return InputSpritesLibrary.GetSpriteDirect(switchController, "B");
            case "Select":
                return InputSpritesLibrary.GetSpriteDirect(switchController, "A");
            case "EditMode":
                return InputSpritesLibrary.GetSpriteDirect(switchController, "ZL");
            case "ToggleQuestMenu":
                return InputSpritesLibrary.GetSpriteDirect(switchController, "D-Pad Right");
            case "DecorateMenu":
                return InputSpritesLibrary.GetSpriteDirect(switchController, "Y");
            case "ExpandQuest":
                return InputSpritesLibrary.GetSpriteDirect(switchController, "D-Pad Up");
            case "NavigateHotbar":
                // Any range other than Positive, including Full, shows the negative-side glyph.
                return axisRange != AxisRange.Positive ? InputSpritesLibrary.GetSpriteDirect(switchController, "L") : InputSpritesLibrary.GetSpriteDirect(switchController, "R");
            case "UIVertical":
                return axisRange != AxisRange.Positive ? InputSpritesLibrary.GetSpriteDirect(switchController, "D-Pad Down") : InputSpritesLibrary.GetSpriteDirect(switchController, "D-Pad Up");
            case "NavigateSubtab":
                return axisRange != AxisRange.Positive ? InputSpritesLibrary.GetSpriteDirect(switchController, "ZL") : InputSpritesLibrary.GetSpriteDirect(switchController, "ZR");
            case "NavigateTab":
                return axisRange != AxisRange.Positive ? InputSpritesLibrary.GetSpriteDirect(switchController, "L") : InputSpritesLibrary.GetSpriteDirect(switchController, "R");
            case "DigitalBackspace":
                return InputSpritesLibrary.GetSpriteDirect(switchController, "X");
            case "DigitalSpace":
                return InputSpritesLibrary.GetSpriteDirect(switchController, "Y");
            case "DigitalShift":
                return InputSpritesLibrary.GetSpriteDirect(switchController, "ZL");
            case "ArcadeButton1":
                return InputSpritesLibrary.GetSpriteDirect(switchController, "A");
            case "ArcadeButton2":
                return InputSpritesLibrary.GetSpriteDirect(switchController, "B");
            case "ArcadeButton3":
                return InputSpritesLibrary.GetSpriteDirect(switchController, "Y");
            case "ArcadeButton4":
            case "SplitStack":
                return InputSpritesLibrary.GetSpriteDirect(switchController, "X");

            case "Horizontal":
                return InputSpritesLibrary.GetSpriteDirect(switchController, "Left Stick X", axisRange);
            case "Vertical":
                return InputSpritesLibrary.GetSpriteDirect(switchController, "Left Stick Y", axisRange);
            case "Sprint":
                return InputSpritesLibrary.GetSpriteDirect(switchController, "ZR", axisRange);
        }

        return InputSpritesLibrary.GetErrorSprite();
    }

    /// <summary>
    /// Same mapping for an Xbox 360 layout, with its own button assignments. Names without a case
    /// return the error sprite.
    /// </summary>
    private Sprite GetIconForAction_BypassRemapping_Xbox(string actionName, AxisRange axisRange)
    {
        const string xboxController = "Xbox 360 Controller";

        switch (actionName)
        {
            case "EndTurn":
                return InputSpritesLibrary.GetSpriteDirect(xboxController, "Y");
            case "FleeBattle":
                return InputSpritesLibrary.GetSpriteDirect(xboxController, "X");
            case "MenuAction":
                return InputSpritesLibrary.GetSpriteDirect(xboxController, "X");
            case "Grumboire":
                return InputSpritesLibrary.GetSpriteDirect(xboxController, "Y");
            case "Context1":
                return InputSpritesLibrary.GetSpriteDirect(xboxController, "A");
            case "Context2":
                return InputSpritesLibrary.GetSpriteDirect(xboxController, "B");
            case "Context3":
                return InputSpritesLibrary.GetSpriteDirect(xboxController, "Right Trigger");
            case "Cancel":
                return InputSpritesLibrary.GetSpriteDirect(xboxController, "B");
            case "Select":
                return InputSpritesLibrary.GetSpriteDirect(xboxController, "A");
            case "EditMode":
                return InputSpritesLibrary.GetSpriteDirect(xboxController, "Left Trigger");
            case "ToggleQuestMenu":
                return InputSpritesLibrary.GetSpriteDirect(xboxController, "D-Pad Right");
            case "DecorateMenu":
                return InputSpritesLibrary.GetSpriteDirect(xboxController, "X");
            case "ExpandQuest":
                return InputSpritesLibrary.GetSpriteDirect(xboxController, "D-Pad Up");
            case "NavigateHotbar":
                return axisRange != AxisRange.Positive ? InputSpritesLibrary.GetSpriteDirect(xboxController, "Left Shoulder") : InputSpritesLibrary.GetSpriteDirect(xboxController, "Right Shoulder");
            case "UIVertical":
                return axisRange != AxisRange.Positive ? InputSpritesLibrary.GetSpriteDirect(xboxController, "D-Pad Down") : InputSpritesLibrary.GetSpriteDirect(xboxController, "D-Pad Up");
            case "NavigateSubtab":
                return axisRange != AxisRange.Positive ? InputSpritesLibrary.GetSpriteDirect(xboxController, "Left Trigger") : InputSpritesLibrary.GetSpriteDirect(xboxController, "Right Trigger");
            case "NavigateTab":
                return axisRange != AxisRange.Positive ? InputSpritesLibrary.GetSpriteDirect(xboxController, "Left Shoulder") : InputSpritesLibrary.GetSpriteDirect(xboxController, "Right Shoulder");
            case "DigitalBackspace":
                return InputSpritesLibrary.GetSpriteDirect(xboxController, "X");
            case "DigitalSpace":
                return InputSpritesLibrary.GetSpriteDirect(xboxController, "Y");
            case "DigitalShift":
                return InputSpritesLibrary.GetSpriteDirect(xboxController, "Left Trigger");
            case "ArcadeButton1":
                return InputSpritesLibrary.GetSpriteDirect(xboxController, "A");
            case "ArcadeButton2":
                return InputSpritesLibrary.GetSpriteDirect(xboxController, "B");
            case "ArcadeButton3":
                return InputSpritesLibrary.GetSpriteDirect(xboxController, "X");
            case "ArcadeButton4":
            case "SplitStack":
                return InputSpritesLibrary.GetSpriteDirect(xboxController, "Y");

            case "Horizontal":
                return InputSpritesLibrary.GetSpriteDirect(xboxController, "Left Stick X", axisRange);
            case "Vertical":
                return InputSpritesLibrary.GetSpriteDirect(xboxController, "Left Stick Y", axisRange);
        }

        return InputSpritesLibrary.GetErrorSprite();
    }

    /// <summary>
    /// Same controller choice as GetIconForAction but without the platform tables, using
    /// ControllerId() and ReInput's global lookup. Returns null where no entry applies.
    /// </summary>
    public InputSpritesLibrary.GlyphEntry GetGlyphEntryForAction(string actionName, AxisRange axisRange, bool useMouseVersion, int indexOverride = -1)
    {
        Controller ctr = null;

        if (MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.keyboardAndMouse)
        {
            ctr = ReInput.controllers.GetController(Controller().controllers.Keyboard.identifier);
        }
        else
        {
            if (indexOverride == -1)
            {
                ctr = ReInput.controllers.GetController(ControllerType.Joystick, MetaManager.I().ControllerId());
            }
            else
            {
                ctr = ReInput.controllers.GetController(ControllerType.Joystick, indexOverride);
            }
        }

        if (ctr == null)
        {
            return null;
        }

        if (!string.IsNullOrEmpty(actionName))
        {
            InputAction action = ReInput.mapping.GetAction(actionName);

            if (action != null)
            {
                if (useMouseVersion && ctr.type == ControllerType.Keyboard)
                {
                    // Returns null for the cases where GetIconForAction shows a click sprite
                    // instead of a key glyph.
                    if (action.name == "Select" || action.name == "MenuAction")
                    {
                        return null;
                    }
                }

                return InputSpritesLibrary.GetActionGlyphEntry(ctr, action, axisRange);
            }
        }

        return null;
    }


    /// <summary>
    /// Convenience for callers that need both the singleton and the current Rewired player.
    /// </summary>
    public static void GetInputObjects(out InputController input, out Rewired.Player player)
    {
        input = ManagerSingleton<InputController>.I();
        player = input.Controller();
    }

    public void SetControllerLightColor(Color colorToSet)
    {
        // The light calls only apply to a DualShock 4; a missing controller is treated like any
        // other controller without the extension.
        DualShock4Extension ds4 = Controller().controllers.GetController(ControllerType.Joystick, MetaManager.I().ControllerId())?.GetExtension<DualShock4Extension>();
        if (ds4 == null)
        {
            return;
        }
        
        ds4.SetLightColor(colorToSet);
    }

    /// <summary>
    /// Does nothing unless the saved joystick has a DualShock 4 extension.
    /// </summary>
    public void SetControllerFlash(float flashOnTime, float flashOffTime, float flashTime)
    {
        DualShock4Extension ds4 = Controller().controllers.GetController(ControllerType.Joystick, MetaManager.I().ControllerId())?.GetExtension<DualShock4Extension>();
        if (ds4 == null)
        {
            return;
        }
        
        StartCoroutine(ControllerFlashCoroutine(flashOnTime, flashOffTime, flashTime, ds4));
    }

    /// <summary>
    /// Flashes the light, waits flashTime seconds of real time (unaffected by timeScale), then
    /// stops the flash.
    /// </summary>
    public IEnumerator ControllerFlashCoroutine(float flashOnTime, float flashOffTime, float flashTime, DualShock4Extension ds4)
    {
        ds4.SetLightFlash(flashOnTime, flashOffTime);
        yield return new WaitForSecondsRealtime(flashTime);

        ds4.StopLightFlash();
    }

    /// <summary>
    /// Creates the localized control-scheme strings, each with a key and fallback text. The
    /// switching string takes the scheme name as {0}.
    /// </summary>
    public static void LocalizeStrings()
    {
        str_controlScheme_switching = TextObject.Create("UI_Misc/controlScheme_switching", "switching to {0}");
        str_controlScheme_controller = TextObject.Create("UI_Misc/controlScheme_controller", "Controller");
        str_controlScheme_keyboardAndMouse = TextObject.Create("UI_Misc/controlScheme_keyboardAndMouse", "Keyboard and Mouse");
    }

    // AFREECAM


    private Transform camParent;
    /// <summary>
    /// Camera's local position under its original parent, saved by BeginAFC and restored by
    /// RevertAFC.
    /// </summary>
    Vector3 camParentPos = Vector3.zero;
    public bool afcEnabled;

    public float angleThreshold3 = 10f;
    public float rotSpeed2 = 10f;

    /// <summary>
    /// Direction the alternate free camera turns toward. Look input nudges it and it is
    /// renormalized every frame.
    /// </summary>
    Vector3 lookDirection = Vector3.zero;

    Vector3 lastDirectionThatWasntZero = Vector3.one;
    public float speedThresholdForSnap = 5f;
    /// <summary>
    /// Flips afcEnabled. Turning it on detaches and drives the camera. Turning it off through here
    /// only restores cursor handling; the camera goes back to its parent in RevertAFC.
    /// </summary>
    public void ToggleAlternateFreeCam()
    {
        Debug.Log("<color=red>LAUNCH</color>");

        afcEnabled = !afcEnabled;

        if (afcEnabled)
        {
            BeginAFC();
        }

        if (!afcEnabled)
        {
            EndAFC();
        }
    }

    void EndAFC()
    {
        dontOverrideCursorVisibility = false;
    }

    /// <summary>
    /// BulkDevTools runs once, then runs a second time if massDevToolsEnabled reads true afterward.
    /// CameraLerp is disabled so it doesn't fight the free camera. The camera is unparented after
    /// its parent and local position are saved, and the look and position targets start from its
    /// current pose.
    /// </summary>
    void BeginAFC()
    {
        developerSettings.BulkDevTools();
        if (developerSettings.massDevToolsEnabled)
        {
            developerSettings.BulkDevTools();
        }

        CameraLerp.instance.enabled = false;

        var cam = Camera.main;
        camParent = cam.transform.parent;
        camParentPos = cam.transform.localPosition;

        cam.transform.parent = null;

        lookDirection = Camera.main.transform.forward;
        pos = Camera.main.transform.position;

        Cursor.visible = false;

        dontOverrideCursorVisibility = true;
    }

    /// <summary>
    /// Clears afcEnabled, restores cursor handling, re-enables CameraLerp and reattaches the camera
    /// at the saved local position.
    /// </summary>
    void RevertAFC()
    {
        if (afcEnabled)
        {
            afcEnabled = !afcEnabled;
        }

        EndAFC();

        CameraLerp.instance.enabled = true;
        var cam = Camera.main;
        cam.transform.parent = camParent;
        cam.transform.localPosition = camParentPos;
    }

    /// <summary>
    /// Static, so it applies across instances. When true, MouseBehaviour_Update hides the cursor
    /// under the mouse scheme. OverrideMouseHide sets it directly from its argument.
    /// </summary>
    private static bool dontOverrideCursorVisibility = false;
    public void OverrideMouseHide(bool visible)
    {
        dontOverrideCursorVisibility = visible;
    }

    /// <summary>
    /// Target position of the alternate free camera. Move input accumulates here and the camera
    /// eases toward it.
    /// </summary>
    Vector3 pos = Vector3.zero;

    /// <summary>
    /// Runs every frame while the alternate free camera is on. It applies field-of-view, look and
    /// move input, with rotation and position eased by altFreeCamLerpFactor, and handles the UI
    /// toggle and speed buttons.
    /// </summary>
    public void AltFreeCamUpdate(Rewired.Player controller)
    {
        if (!afcEnabled)
        {
            return;
        }

        // The UI toggle also flips interactable highlighting, so both are shown or hidden
        // together.
        if (controller.GetButtonDown(Action.AltFreecam_uiToggle))
        {
            ManagerSingleton<UIManager>.I().ToggleUI();
            developerSettings.disableInteractableHighlighting = !developerSettings.disableInteractableHighlighting;
        }

        float fovInput = controller.GetAxis(Action.AltFreecam_fovAxis);

        Camera cam = Camera.main;
        Transform tr = cam.transform;
        cam.fieldOfView += fovInput * Time.deltaTime * 10f;

        float mouseInputX = controller.GetAxis(Action.AltFreecam_lookHorizontal);
        float mouseInputY = controller.GetAxis(Action.AltFreecam_lookVertical);

        lookDirection += tr.up * mouseInputY * developerSettings.altFreeCamSpeed * Time.deltaTime * COS_SIXTY_SQUARED;
        lookDirection += tr.right * mouseInputX * developerSettings.altFreeCamSpeed * Time.deltaTime * COS_SIXTY_SQUARED;

        lookDirection.Normalize();

        tr.rotation = Quaternion.Lerp(tr.rotation, Quaternion.LookRotation(lookDirection), Time.deltaTime * developerSettings.altFreeCamLerpFactor);

        // Forward movement is doubled relative to strafing and vertical movement.
        pos += tr.forward * 2f * controller.GetAxis(Action.AltFreecam_moveForward) * developerSettings.altFreeCamMoveSpeed * Time.deltaTime;
        pos += tr.right * controller.GetAxis(Action.AltFreecam_moveRight) * developerSettings.altFreeCamMoveSpeed * Time.deltaTime;
        pos += 1f * tr.up * controller.GetAxis(Action.AltFreecam_moveUp) * developerSettings.altFreeCamMoveSpeed * Time.deltaTime;

        tr.position = Vector3.Lerp(tr.position, pos, Time.deltaTime * developerSettings.altFreeCamLerpFactor);

        UIManager mgr = ManagerSingleton<UIManager>.I();

        // Increase and decrease steps differ. One increase then one decrease leaves move speed 0.2
        // higher and look speed 0.025 higher. Nothing bounds the values, so repeated decreases
        // keep lowering them.
        if (controller.GetButtonDown(Action.AltFreecam_sizeInc))
        {
            developerSettings.altFreeCamMoveSpeed += 0.4f;
            developerSettings.altFreeCamSpeed += 0.05f;

            mgr.GetPanel<UI_BetterLittleAlert>().Go("inc to " + developerSettings.altFreeCamMoveSpeed.ToString(), 50);
            mgr.GetPanel<UI_BetterLittleAlert>().Go("mouse inc to " + developerSettings.altFreeCamSpeed.ToString(), 50);
        }

        if (controller.GetButtonDown(Action.AltFreecam_sizeDec))
        {
            developerSettings.altFreeCamMoveSpeed -= 0.2f;
            developerSettings.altFreeCamSpeed -= 0.025f;

            mgr.GetPanel<UI_BetterLittleAlert>().Go("dec to " + developerSettings.altFreeCamMoveSpeed.ToString(), 50);
            mgr.GetPanel<UI_BetterLittleAlert>().Go("mousedec to " + developerSettings.altFreeCamSpeed.ToString(), 50);
        }
    }

    /// <summary>
    /// Precision mode uses the farming cursor. Otherwise the cursor is turned off and free movement
    /// runs only while the player has no pending interaction.
    /// </summary>
    private void WASDControls()
    {
        if (inPrecisionMode)
        {
            FarmingCursor.I();
        }
        else
        {
            FarmingCursor.Off();

            if (Player.HasInstance)
            {
                if (!Player.instance.HasInteraction()) // getting really dicey, there are actions with this state that need the other kind of WASD (after submitting item use e.g.)...
                {
                    StandardWasd();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Both precision methods return early when the state already matches. They reset the camera
    /// and refresh the farming tooltip only on a real change.
    /// </summary>
    public void ExitPrecisionMode()
    {
        if (inPrecisionMode == false)
        {
            return;
        }
        inPrecisionMode = false;
        CameraLerp.instance.DefaultState();
        UI_TooltipHUD.FarmingModeText();
    }

    public void EnterPrecisionMode()
    {

        if (inPrecisionMode == true)
        {
            return;
        }

        inPrecisionMode = true;
        CameraLerp.instance.DefaultState();

        UI_TooltipHUD.FarmingModeText();
    }

    /// <summary>
    /// Free movement in normal and furniture-placement states. Input is turned into a
    /// camera-relative direction on the ground, smoothed for keyboards, and applied as velocity and
    /// facing. Other states do nothing.
    /// </summary>
    private void StandardWasd()
	{
		GameManager.GameState gState = ServiceSingleton<GameManager>.I().currentState;

        switch (gState)
        {
            case GameManager.GameState.normal:
            case GameManager.GameState.furniturePlacement:
                bool buttonHeld = SprintButtonHeld();
                float a = Controller().GetAxis(Action.Vertical);
                float b = Controller().GetAxis(Action.Horizontal);

                Vector3 forward = Camera.main.transform.forward * a;
                Vector3 worldDir = Camera.main.transform.right * b + forward;
                // Measured before flattening. Below 0.5 the player is stopped, so a light stick
                // tilt counts as no input.
                float magnitude = worldDir.magnitude;

                if (magnitude < 0.5f)
                {
                    Player.instance.SetVelocity(Vector3.zero, false);
                    return;
                }

                // Flattening and renormalizing keep the input strength while removing the camera's
                // pitch from the direction.
                worldDir.y = 0;
                worldDir = worldDir.normalized;
                worldDir *= magnitude;

                if (Player.HasInstance)
                {
                    Vector3 v = worldDir;

                    bool dontAccelerate = false;
                    // Example for keyboards: with deltaTime 1/60 the lerp factor is 0.25, and full
                    // input from rest gives magnitudes 0.25, 0.44, 0.58, 0.68, 0.76. Velocity is
                    // only applied from the fifth frame, when the magnitude first reaches 0.7.
                    if (UsingKeyboard())
                    {
                        velocity_lerped_keyboardOnly = Vector3.Lerp(velocity_lerped_keyboardOnly, v, Time.deltaTime * 15f);
                        v = velocity_lerped_keyboardOnly;
                        dontAccelerate = velocity_lerped_keyboardOnly.magnitude < 0.7f;
                    }

                    // When skipped, the player keeps whatever velocity it last received.
                    if (!dontAccelerate)
                    {
                        Player.instance.SetVelocity(Vector3.ClampMagnitude(v, 1f), buttonHeld);
                    }

                    // Facing eases toward the smoothed vector v rather than the raw direction.
                    if (worldDir.magnitude > 0.1f)
                    {
                        Player.instance.transform.rotation = Quaternion.Lerp(Player.instance.transform.rotation, Quaternion.LookRotation(v), Time.deltaTime * 10f);
                    }
                }
                break;
        }
	}

    /// <summary>
    /// True when the player is within threshold of its x/z-rounded position. Height is kept by
    /// SnappedVector3, so only horizontal offset counts.
    /// </summary>
    private bool NearSnappedPosition(float threshold = 0.1f)
    {
        if (Vector3.Distance(Player.instance.transform.position, SnappedVector3(Player.instance.transform.position)) < threshold)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Runs the delegate once the helper's smoothed tap count nearly reaches the requirement, then
    /// zeroes both counters.
    /// </summary>
    public void FinalTapWait(WaitDelegate del, IRepeatActionHelper rep )
    {
        StartCoroutine(FinalTapWait_Routine(del, rep));
    }

    private IEnumerator FinalTapWait_Routine(WaitDelegate del, IRepeatActionHelper rep)
    {
        // Example: with a requirement of 3 the loop waits until timesTapped_lerp reaches 2.9,
        // checking once per frame.
        while (rep.timesTapped_lerp < rep.tapRequirement - 0.1f)
        {
            yield return null;
        }

        del();
        rep.timesTapped = 0;
        rep.timesTapped_lerp = 0;
    }

    /// <summary>
    /// Maps movement input to a world axis when one component dominates and exceeds 0.7. Equal
    /// magnitudes, such as (0.8, 0.8), return zero.
    /// </summary>
    private Vector3 PrecisionWasdC_FlattenedCameraDirection()
    {
        float y = Controller().GetAxis(Action.Vertical);
        float x = Controller().GetAxis(Action.Horizontal);

        if (Mathf.Abs(y) > Mathf.Abs(x) && Mathf.Abs(y) > 0.7f)
        {
            if (y > 0)
            {
                return Vector3.forward;
            }

            return Vector3.back;
        }

        if (Mathf.Abs(x) > Mathf.Abs(y) && Mathf.Abs(x) > 0.7f)
        {
            if (x > 0)
            {
                return Vector3.right;
            }

            return Vector3.left;
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Snaps the player's facing to the nearest world axis. When |z| equals |x| the x axis is
    /// chosen.
    /// </summary>
    private Vector3 PrecisionWasdC_SnappedPlayerDirection()
    {
        Vector3 forward = Player.instance.transform.forward;

        if (Mathf.Abs(forward.z) > Mathf.Abs(forward.x))
        {
            if (forward.z > 0)
            {
                return Vector3.forward;
            }

            return Vector3.back;
        }

        if (forward.x > 0)
        {
            return Vector3.right;
        }

        return Vector3.left;
    }

    /// <summary>
    /// Steers toward the grid cell nearest to position plus idealDirection, at a speed of eight
    /// times the remaining offset capped at 1. Example: x 4.3 moving right targets 5.0, and 0.7 × 8
    /// clamps to 1. Within 0.07 of a snapped point the navmesh velocity is zeroed.
    /// </summary>
    public void KeepMovingIfNotSnapped(Vector3 idealDirection)
    {
        if (!NearSnappedPosition(0.07f))
        {
            Vector3 finalDestination = Player.instance.transform.position + idealDirection;
            finalDestination = SnappedVector3(finalDestination);

            Vector3 distance = finalDestination - Player.instance.transform.position;
            Player.instance.SetVelocity(Vector3.ClampMagnitude(distance * 8f, 1f), false);
        }
        else
        {
            Player.instance.navMeshAgent.velocity = Vector3.zero;
        }
    }

    /// <summary>
    /// Held state of the sprint action, unlike SprintBtn, which reads only the press frame.
    /// </summary>
    private bool SprintButtonHeld()
    {
        return Controller().GetButton(Action.Sprint);
    }
}
