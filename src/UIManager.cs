/*
 * Tracks every open UI panel and keeps the shared flags derived from them: modal, low-pass,
 * perspective and blur. GetPanel either returns an already open panel or instantiates one from its
 * prefab. Either way a new panel passes through PanelLaunched, which adds it to openAndVisible and
 * raises those flags. PanelClosed removes a panel and recomputes the flags from whatever is still
 * open. Each frame Update refreshes screen size, shader time and the cursor, and runs the open
 * panels' BaseUpdate. It then opens or closes the HUD, hotbar, tooltip, cutscene frame and
 * furniture-placement panels to match the GameManager state. SomethingChanged stamps the current
 * frame so that DefaultModalBehav can ignore input in the frame a panel opens or closes and in the
 * frame after it.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Collections;
using Prime31;
using Prime31.ZestKit;
using System;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using TMPro;
using UnityEngine.Audio;
using Rewired;

//adding a new panel? dont forget to:
//make a function or access it through GetPanel(name)
//add it to the UILibrary prefab var
//and add it to the lists in UILibrary

public class UIManager : ManagerSingleton<UIManager>
{

	/// <summary>
	/// Subscribing to sceneLoaded means OnLevelLoaded clears the modal and low-pass flags and drops
	/// destroyed panels on every scene load.
	/// </summary>
	protected override void Init()
	{
		SceneManager.sceneLoaded += OnLevelLoaded;
		TextLibrary.LocalizeStrings_Glob();
		uiCamEnabled = true;
	}

	/// <summary>
	/// Returns the live list rather than a copy, so callers see later changes and can alter manager
	/// state. It is null until the first panel launches.
	/// </summary>
	internal List<UI_Panel> GetOpenPanels()
	{
		return openAndVisible;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	/// <summary>
	/// True in the frame SomethingChanged stamped and in the frame after it. A stamp at frame 100
	/// gives true at 100 and 101 and false at 102. Before any stamp the field is 0, so frames 0 and
	/// 1 also read true.
	/// </summary>
	public bool somethingChanged
	{
		get
		{
			return Time.frameCount - panelLaunchedClosedOrChangedState <= 1;
		}
	}

	/// <summary>
	/// Keeps the first length characters and appends "...", so a cut result is length + 3
	/// characters long. For example "Hello world" with 5 gives "Hello...".
	/// </summary>
	internal static string ElipsisTruncate(string str, int length)
	{
		if (str.Length <= length)
		{
			return str;
		}
		return str.Substring(0, length) + "...";
	}

	/// <summary>
	/// Returning true tells the caller to skip its own input this frame. That happens when the
	/// panel is animating, a newer modal sits above it, or the panel set changed within the last
	/// frame. That last guard stops one cancel press from closing two panels in a row. Otherwise a
	/// cancel press starts the close, runs cancelAction and also returns true. False means cancel
	/// was not pressed.
	/// </summary>
	internal bool DefaultModalBehav(UI_Panel modalPanel, Action cancelAction = null)
	{
		if (modalPanel.closing || modalPanel.opening)
		{
			return true;
		}
		if (NewerModalsExist(modalPanel))
		{
			return true;
		}
		if (somethingChanged)
		{
			return true;
		}
		InputController.GetInputObjects(out var ICR, out var player);
		if (ICR.CancelBtn(player))
		{
			modalPanel.BeginClose();
			cancelAction?.Invoke();
			return true;
		}
		return false;
	}

	public Vector2 ScreenResolution
	{
		get
		{
			return mScreenResolution;
		}
	}


	/// <summary>
	/// -1 means no override. SlideSection_Routine reads the value once and resets it, so an
	/// override affects only the next slide that reaches its ease selection.
	/// </summary>
	public static int overrideSlideEase = -1;
	[Serializable]
	public class SpritePosition
	{
		public Sprite sprite;
		public Vector2 position;
	}
	/// <summary>
	/// Created lazily by AlertWhenAppropriate. Update opens the UI_QueuedAlert panel while this
	/// list has entries and UI_QueuedAlert.ShouldAlert allows it.
	/// </summary>
	public List<UI_QueuedAlert.Alert> alertQueue;

	bool camInstanced;
	Camera uiCam;
	public bool uiCamEnabled = true;
	public bool modalOpen = false;
	/// <summary>
	/// Panels in launch order, so a later index means a newer panel; NewerModalsExist and the
	/// highestModal choice rely on this. Null until the first launch.
	/// </summary>
	List<UI_Panel> openAndVisible;
	/// <summary>
	/// Frame number of the last launch, close or state change, written by SomethingChanged.
	/// </summary>
	int panelLaunchedClosedOrChangedState;
	public static bool debugNoCutsceneFrame = false;
	public bool cutsceneMode = false;
	Vector2 mScreenResolution;
	public float fxLerpValue;
	public bool cursorHideOverride;

	//reference to the panel that is guiding
	//the player if there is one.
	//this is only for dialogues at the moment.
	UI_Panel tutorialIsGuiding_panel;

	/// <summary>
	/// Parallel to existingSlideRoutines_targets: the coroutine at index i slides the transform at
	/// index i.
	/// </summary>
	List<Coroutine> existingSlideRoutines;
	List<Transform> existingSlideRoutines_targets;
	bool cursorDark;
	public UI_Panel highestModal;
	public bool shouldLowpass;
	/// <summary>
	/// Records whether a blur component has been added to the main camera, so SetupBlur adds or
	/// removes one only when the wanted state changes.
	/// </summary>
	bool amBlurred = false;

	/// <summary>
	/// The shader property ID is looked up once, and UpdateShaderTime reuses it every frame.
	/// </summary>
	int GLOBAL_UNSCALED_TIME = Shader.PropertyToID("_GlobalUnscaledTime");

	Camera mMainCamera;
	private void Awake()
	{
		SingletonBehaviour();
	}

	/// <summary>
	/// Collects the modals into a separate list first, so the loop is not disturbed if closing
	/// changes openAndVisible.
	/// </summary>
	public void CloseAllModals()
	{
		List<UI_Panel> up = new List<UI_Panel>();
		for (int i = 0; i < openAndVisible.Count; i++)
		{
			if (openAndVisible[i].isModal)
			{
				up.Add(openAndVisible[i]);
			}
		}
		for (int i = 0; i < up.Count; i++)
		{
			up[i].BeginClose();
		}
	}

	/// <summary>
	/// Rebuilds every LayoutGroup under root at once, inactive ones included.
	/// </summary>
	public static void RefreshLayoutGroups(GameObject root)
	{
		LayoutGroup[] groups = root.GetComponentsInChildren<LayoutGroup>(true);
		for (int i = 0; i < groups.Length; i++)
		{
			LayoutRebuilder.ForceRebuildLayoutImmediate(groups[i].GetComponent<RectTransform>());
		}
	}

	/// <summary>
	/// When durationAsMultiplierOfMessageLength is set, duration is multiplied by the length of the
	/// text returned by HelperMonkey.DiscardRichText. For example 0.05 with 40 characters gives 2
	/// seconds. color indexes UILibrary's alertColors. The queued alert is also returned so the
	/// caller can keep hold of it.
	/// </summary>
	public UI_QueuedAlert.Alert AlertWhenAppropriate(string alert, float duration, bool durationAsMultiplierOfMessageLength, int color)
	{
		if (alertQueue == null)
		{
			alertQueue = new List<UI_QueuedAlert.Alert>();
		}

		UI_QueuedAlert.Alert alertie = new UI_QueuedAlert.Alert
			(
				alert,
				durationAsMultiplierOfMessageLength == true ? duration * HelperMonkey.DiscardRichText(alert).Length : duration,
				UILibrary.Get().alertColors[color]
			);

		alertQueue.Add(alertie);
		return alertie;
	}


	/// <summary>
	/// highestModal is set whenever modalOpen becomes true in PanelLaunched or PanelClosed, so it
	/// is read only while a modal is recorded.
	/// </summary>
	public bool DoControlSwatchSat()
	{
		return modalOpen && highestModal.brightenSwatchSat;
	}

	/// <summary>
	/// Static entry point for the debug GUI; it shows a notice box instead when no instance exists.
	/// </summary>
	public static void Static_DebugGUI()
	{
		if (!HasInstance)
		{
			GUILayout.Box("no instance of this class exists yet");
			return;
		}
		instance.Instance_DebugGUI();
	}

	public void Instance_DebugGUI()
	{
		if (GUILayout.Button("Toggle UI"))
		{
			ToggleUI();
		}
		// The label's "true" is replaced with the current value, so the button shows the real
		// state.
		if (GUILayout.Button("Toggle Big DIalogue Bubbles (currently true)".Replace("true", UI_NewDialogueBubble.debugBigDialogue.ToString())))
		{
			UI_NewDialogueBubble.debugBigDialogue = !UI_NewDialogueBubble.debugBigDialogue;
			// On either toggle direction, enlargedUIMode is forced to 1 if enlarged UI is not
			// already toggled.
			if (!MetaManager.I().UserPrefs().EnlargedUIToggled()) { MetaManager.I().UserPrefs().enlargedUIMode = 1; }
		}
		if (GUILayout.Button("Toggle no cutscene frame (currently true)".Replace("true", debugNoCutsceneFrame.ToString())))
		{
			debugNoCutsceneFrame = !debugNoCutsceneFrame;
		}
		if (GUILayout.Button("Toggle Cursor"))
		{
			ToggleCursor();
		}
	}

	/// <summary>
	/// Clears the flag and applies it through the culling mask, the same way both ToggleUI
	/// overloads do.
	/// </summary>
	public void DisableUI()
	{
		uiCamEnabled = false;
		ApplyToggleUI();
	}

	public void ToggleUI()
	{
		uiCamEnabled = !uiCamEnabled;
		ApplyToggleUI();
	}

	public void ToggleCursor()
	{
		cursorHideOverride = !cursorHideOverride;
		InputController.I().OverrideMouseHide(cursorHideOverride);
	}

	/// <summary>
	/// Makes the panel non-interactive and lets raycasts pass through it. It is remembered so
	/// ReleaseTutorialGuidance can restore it. An empty overrideLookat targets the panel root;
	/// otherwise the child path is found with Transform.Find and can come back null. Only one
	/// guided panel is stored, so a second call replaces the first without restoring it.
	/// </summary>
	public void TutorialGuidiance(UI_Panel panel, string overrideLookat, bool doLookAt)
	{
		tutorialIsGuiding_panel = panel;
		panel.tutorialIsGuiding = true;
		panel.GetCanvasGroup().interactable = false;
		panel.GetCanvasGroup().blocksRaycasts = false;

		RectTransform lookat = null;

		if (overrideLookat == "")
		{
			lookat = (RectTransform)panel.transform;
		}
		else
		{
			lookat = (RectTransform)panel.transform.Find(overrideLookat);
		}

		if (doLookAt)
			UIManager.I().GetPanel<UI_LookAtThis>().MatchThis(lookat);
	}

	/// <summary>
	/// Restores interaction on the stored panel, forgets it and closes the look-at highlight
	/// whether or not a panel was stored.
	/// </summary>
	public void ReleaseTutorialGuidance()
	{
		if (tutorialIsGuiding_panel != null)
		{
			tutorialIsGuiding_panel.GetCanvasGroup().interactable = true;
			tutorialIsGuiding_panel.GetCanvasGroup().blocksRaycasts = true;
			tutorialIsGuiding_panel.tutorialIsGuiding = false;
		}
		tutorialIsGuiding_panel = null;

		UI_LookAtThis.CloseIfOpen();

	}


	/// <summary>
	/// Shows or hides the UI by switching the UI camera's culling mask between UILibrary's UI layer
	/// and no layers. uiCam must already exist.
	/// </summary>
	void ApplyToggleUI()
	{
		if (uiCamEnabled == true)
		{
			uiCam.cullingMask = UILibrary.Get().uiLayer;
		}
		else
		{
			uiCam.cullingMask = UILibrary.Get().noLayers;
		}
	}

	public void ToggleUI(bool onoroff)
	{
		uiCamEnabled = onoroff;
		ApplyToggleUI();
	}


	/// <summary>
	/// The hotspot (7, 2) matches the one CursorStuff uses when it swaps cursors.
	/// </summary>
	void Start()
	{
		Cursor.SetCursor(DataLibrary.Get().cursor, new Vector2(7, 2), CursorMode.Auto);
	}

	public Camera UICam()
	{
		// Once the camera is instanced it is returned as is, unless it was destroyed, in which
		// case it is recreated.
		if (camInstanced == true && uiCam != null) { return uiCam; }

		if (uiCam == null)
		{
			// The new camera is parented under this manager's transform.
			GameObject newUIcamera = Instantiate(UILibrary.Get().uiCamera);
			newUIcamera.transform.parent = this.transform;
			uiCam = newUIcamera.GetComponent<Camera>();
			camInstanced = true;
		}
		return uiCam;
	}



	/// <summary>
	/// Selects the first button, in hierarchy order, that is interactable, active and allowed by
	/// CanAutoSelectThisBtn. GetComponentsInChildren here skips inactive objects. If no button
	/// qualifies, nothing is selected.
	/// </summary>
	public void SelectAButton(Transform root)
	{
		Button[] btns = root.GetComponentsInChildren<Button>();
		for (int i = 0; i < btns.Length; i++)
		{
			if (btns[i].IsInteractable() && btns[i].gameObject.activeInHierarchy)
			{
				bool interest = CanAutoSelectThisBtn(btns[i].gameObject);
				if (interest)
				{
					InputController.I().SelectThis(btns[i].gameObject);
					break;
				}
			}
		}
	}

	/// <summary>
	/// A button without AltButtonJuice2 can always be auto-selected; otherwise its
	/// canBeAutoSelected flag decides.
	/// </summary>
	public bool CanAutoSelectThisBtn(GameObject btn)
	{

		AltButtonJuice2 aj;
		if (!btn.TryGetComponent(out aj))
		{
			return true;
		}
		return aj.canBeAutoSelected;

	}

	/// <summary>
	/// While the top modal asks for it, swatchSat eases toward uiBrightenShaderValue by
	/// unscaledDeltaTime * 10 of the remaining gap each frame. At 60 fps that is about a sixth per
	/// frame, and it works while paused. Nothing here restores the value once the modal closes.
	/// </summary>
	void CameraFX()
	{
		if (DoControlSwatchSat())
		{
			LightingSystem.swatchSat = Mathf.Lerp
				(
					LightingSystem.swatchSat,
					GraphicsLibrary.Get().uiBrightenShaderValue,
					Time.unscaledDeltaTime * 10
				);
			Shader.SetGlobalFloat("toonLit_saturation", LightingSystem.swatchSat);
		}

		if (uiCam == null)
		{
			UICam();//necessary when returning to the new game scene
		}
	}

	/// <summary>
	/// Also called from PanelLaunched and PanelClosed, so panels get an extra BaseUpdate in the
	/// frame the open set changes.
	/// </summary>
	void UpdateCallsOnBaseClasses()
	{
		if (openAndVisible == null) { return; }
		for (int i = 0; i < openAndVisible.Count; i++)
		{
			openAndVisible[i].BaseUpdate();
		}
	}


	/// <summary>
	/// First stops any ZestKit tweens on toSlide and any earlier slide coroutine recorded for the
	/// same transform. It then starts the new slide and records it. Because each call clears the
	/// previous record first, at most one recorded slide exists per target.
	/// </summary>
	public void SlideSection(Transform toSlide, Transform from, Transform to, bool onOrOff, float timeMultiplier = 1, bool waitForExistingTweens = false)
	{
		//init
		if (existingSlideRoutines == null) { existingSlideRoutines = new List<Coroutine>(); }
		if (existingSlideRoutines_targets == null) { existingSlideRoutines_targets = new List<Transform>(); }


		//if there is an existing MACHINETIME between the same two objects,
		//stop that one first.
		ZestKit.StopOn(toSlide, true);
		for (int i = 0; i < existingSlideRoutines.Count; i++)
		{
			if (HelperMonkey.SafeFetch_List(i, existingSlideRoutines_targets) == toSlide)
			{
				StopCoroutine(existingSlideRoutines[i]);
				existingSlideRoutines.RemoveAt(i);
				existingSlideRoutines_targets.RemoveAt(i);
				break;
			}
		}

		//do the slide and add it to a list of existing slides
		Coroutine newSlide = StartCoroutine(SlideSection_Routine(toSlide, from, to, onOrOff, timeMultiplier, waitForExistingTweens));

		existingSlideRoutines.Add(newSlide);
		existingSlideRoutines_targets.Add(toSlide);
	}

	/// <summary>
	/// Snaps to the end position and applies the final active and interactable state at once, with
	/// no coroutine. Only ZestKit tweens are stopped here.
	/// </summary>
	public void SlideSection_Instant(Transform toSlide, Transform to, bool onOrOff)
	{
		//if there is an existing tween on these, stop that first
		ZestKit.StopOn(toSlide, true);

		CanvasGroup panelCanvasGroup = toSlide.GetComponent<CanvasGroup>();
		toSlide.position = to.position;
		toSlide.gameObject.SetActive(onOrOff);
		if (panelCanvasGroup != null)
		{
			panelCanvasGroup.interactable = onOrOff;
		}
	}


	/// <summary>
	/// Static so panels can stamp the frame without holding the instance; see somethingChanged.
	/// </summary>
	internal static void SomethingChanged()
	{
		I().panelLaunchedClosedOrChangedState = Time.frameCount;
	}

	public void FadeSection(CanvasGroup cg, bool onOrOff)
	{
		StartCoroutine(FadeSection_Routine(cg, onOrOff));
	}

	/// <summary>
	/// Fading in activates the object, starts at alpha 0 and goes to 1 over 0.4 s after a 0.25 s
	/// delay. Fading out goes from 1 to 0 with no delay and then deactivates the object.
	/// Interaction stays off during the tween, and the time-scale-independent tween keeps it
	/// running while the game is paused.
	/// </summary>
	IEnumerator FadeSection_Routine(CanvasGroup cg, bool onOrOff)
	{
		if (onOrOff == true)
		{
			cg.gameObject.SetActive(true);
		}
		cg.alpha = onOrOff == true ? 0 : 1;
		cg.interactable = false;


		var introTween = cg.ZKalphaTo(onOrOff == true ? 1 : 0, 0.4f).setIsTimeScaleIndependent().setEaseType(EaseType.Linear).setDelay(onOrOff == true ? 0.25f : 0f);
		introTween.start();

		while (introTween.isRunning())
		{
			yield return null;
		}
		if (onOrOff == false)
		{
			cg.gameObject.SetActive(false);
		}

		cg.interactable = onOrOff;

	}

	/// <summary>
	/// True when ZestKit reports at least one tween targeting obj.
	/// </summary>
	bool ObjectIsTweening(Transform obj)
	{
		var ees = ZestKit.instance.allTweensWithTarget(obj);
		if (ees != null && ees.Count >= 1)
		{
			return true;
		}

		return false;
	}
	/// <summary>
	/// With waitForExistingTweens, the routine polls every 0.25 real seconds until the target's
	/// tweens end. The object then snaps to from and tweens to to over 0.4 * timeMultiplier
	/// seconds, so a multiplier of 2 gives 0.8 s. Sliding in uses BackOut after a 0.25 s delay;
	/// sliding out is linear with no delay.
	/// </summary>
	IEnumerator SlideSection_Routine(Transform toSlide, Transform from, Transform to, bool onOrOff, float timeMultiplier, bool waitForExistingTweens)
	{
		if (waitForExistingTweens)
		{
			while (ObjectIsTweening(toSlide))
			{
				yield return new WaitForSecondsRealtime(0.25f);
			}
		}

		CanvasGroup toSlideCG = toSlide.GetComponent<CanvasGroup>();

		if (onOrOff == true)
		{
			toSlide.gameObject.SetActive(true);
		}

		if (toSlideCG != null)
		{
			toSlideCG.interactable = false;
		}


		toSlide.position = from.position;

		var ET = onOrOff == true ? EaseType.BackOut : EaseType.Linear;

		if (overrideSlideEase != -1)
		{
			// The override is cast straight to EaseType, so it holds that enum's integer value.
			ET = (EaseType)(overrideSlideEase);
			overrideSlideEase = -1;
		}

		var introTween = toSlide.ZKpositionTo(to.position, 0.4f * timeMultiplier).setIsTimeScaleIndependent().setEaseType(ET).setDelay(onOrOff == true ? 0.25f : 0f);

		introTween.start();

		while (introTween.isRunning())
		{
			yield return null;
		}
		// The target can be destroyed while the tween runs, hence the check.
		if (toSlide != null)
		{
			toSlide.gameObject.SetActive(onOrOff);
		}
		if (toSlideCG != null)
		{
			toSlideCG.interactable = onOrOff;
		}

	}

	/// <summary>
	/// Only runs when the mouse is in use. The darker cursor2 shows while the EventSystem has a
	/// selected object. While UI_OobnetModal is open the swap is skipped and cursorDark is left as
	/// it was, so the change is retried on later frames.
	/// </summary>
	void CursorStuff()
	{
		if (!InputController.I().UsingMouse()) { return; }

		bool shouldDarken = InputController.I().GetEventSystem() != null && InputController.I().GetEventSystem().currentSelectedGameObject != null;

		if (cursorDark != shouldDarken)
		{
			if (!GetOpenPanel<UI_OobnetModal>())
			{
				cursorDark = shouldDarken;
				Cursor.SetCursor
					(
					cursorDark ? DataLibrary.Get().cursor2 : DataLibrary.Get().cursor,
					new Vector2(7, 2),
					CursorMode.Auto
					);
			}
		}
	}


	/// <summary>
	/// Resolution, shader time, cursor, panel updates and camera FX run even when the game is not
	/// running. After that, an open modal or a non-game scene enters frameless cutscene mode, which
	/// closes the HUD, hotbar and tooltip, and returns early.
	/// </summary>
	void Update()
	{
		if (!MetaManager.gameHasProgressedBeyondGameLoader) { return; }

		mScreenResolution.x = Screen.width;
		mScreenResolution.y = Screen.height;

		UpdateShaderTime();
		CursorStuff();
		UpdateCallsOnBaseClasses();
		CameraFX();
		if (!GameManager.I().gameRunning)
		{
			return;
		}

		if (modalOpen)
		{
			BeginCutSceneMode(false);
			return;
		}

		if (GameManager.I().InNonGameScene())
		{
			BeginCutSceneMode(false);
			return;
		}

		if (GameManager.I().InNormalState() && !InputController.FadeIsCurrentlyFading())
		{
			if (alertQueue != null)
			{
				if(alertQueue.Count > 0)
				{
					if(UI_QueuedAlert.ShouldAlert())
					{
						// The alert panel is opened only if no instance exists; GetPanel would
						// otherwise return the open one.
						if(!UI_QueuedAlert.instance)
						{
							GetPanel<UI_QueuedAlert>();
						}
					}
				}
			}
			if(UI_GameHUD.instance == null)
			{
				UI_GameHUD.instance = GetPanel<UI_GameHUD>();
			}
			if (UI_HotBar.instance == null)
			{
				GetHotBar();
			}
			if (UI_TooltipHUD.instance == null)
			{
				UI_TooltipHUD.instance = GetPanel<UI_TooltipHUD>();
			}
			EndCutSceneMode();
			EndFurniturePlacementMode();
		}
		else
		{
			if (GameManager.I().currentState == GameManager.GameState.preBattle)
			{
				EndFurniturePlacementMode();
			}
			if (GameManager.I().currentState == GameManager.GameState.battle)
			{
				EndFurniturePlacementMode();
			}
			if (GameManager.I().currentState == GameManager.GameState.dialogue)
			{
				BeginCutSceneMode();
				EndFurniturePlacementMode();
			}
			if (GameManager.I().currentState == GameManager.GameState.cutscene)
			{
				BeginCutSceneMode();
				EndFurniturePlacementMode();
			}
			if (GameManager.I().currentState == GameManager.GameState.nonGame)
			{
				EndCutSceneMode();
			}
			if (GameManager.I().currentState == GameManager.GameState.balloon)
			{
				BeginCutSceneMode(false);
			}
			if (GameManager.I().currentState == GameManager.GameState.furniturePlacement)
			{
				EndCutSceneMode();
				BeginFurniturePlacementMode();
			}
			if (GameManager.I().currentState == GameManager.GameState.cutscene_noFrame)
			{
				BeginCutSceneMode(false);
				EndFurniturePlacementMode();
			}
		}
	}

	void UpdateShaderTime()
	{
		Shader.SetGlobalFloat(GLOBAL_UNSCALED_TIME, Time.unscaledTime);
	}

	/// <summary>
	/// Also stores the result in UI_HotBar.instance, including when an open hotbar is returned. The
	/// existing comment above covers the null returns.
	/// </summary>
	public UI_HotBar GetHotBar()
	{
		// Returns null outside the normal state or during cutscene mode, so callers must handle a
		// missing hotbar.
		if (GameManager.I().currentState != GameManager.GameState.normal)
		{
			return null;
		}
		if (cutsceneMode)
		{
			return null;
		}

		UI_HotBar.instance = GetPanel<UI_HotBar>();


		return UI_HotBar.instance;
	}


	/// <summary>
	/// Either debug flag forces frameless mode. With a frame, GetPanel opens the cutscene frame or
	/// returns it if already open; without one, any open frame is closed. The HUD, hotbar and
	/// tooltip close in both cases.
	/// </summary>
	public void BeginCutSceneMode(bool makeFrame = true)
	{
		if (UI_NewDialogueBubble.debugBigDialogue) { makeFrame = false; }
		if (debugNoCutsceneFrame) { makeFrame = false; }
		cutsceneMode = true;
		if (makeFrame) { GetPanel<UI_CutsceneFrame>(); }
		if (!makeFrame) { UI_CutsceneFrame.CloseLatest(); }
		UI_GameHUD.CloseLatest();
		UI_HotBar.CloseLatest();
		UI_TooltipHUD.CloseLatest();
	}
	public void BeginFurniturePlacementMode()
	{
		UI_GameHUD.CloseLatest();
		UI_HotBar.CloseLatest();
		GetPanel<UI_FurniturePlacementMode>();
		UI_TooltipHUD.CloseLatest();
	}

	/// <summary>
	/// Delays under 0.05 s take effect immediately. Longer ones wait in scaled time through
	/// WaitForSeconds and then call back here with a delay of 0.
	/// </summary>
	public void EndCutSceneMode(float delay = 0)
	{
		if (delay < 0.05f)
		{
			cutsceneMode = false;
            UI_CutsceneFrame.CloseLatest();
        }
        else
        {
			StartCoroutine(EndCutSceneModeRoutine(delay));
		}
	}

    public void EndFurniturePlacementMode()
	{
		UI_FurniturePlacementMode.CloseLatest();
	}

	IEnumerator EndCutSceneModeRoutine(float delay)
    {
		yield return new WaitForSeconds(delay);
		EndCutSceneMode();
    }

	/// <summary>
	/// Non-UI_Panel objects are ignored. Fallback fonts are enabled when the language is cn or the
	/// settings panel exists; otherwise they are disabled and the CN font is unloaded. Any modal
	/// being launched becomes highestModal, so the latest one wins. The low-pass, perspective and
	/// blur flags are only raised here; PanelClosed lowers them.
	/// </summary>
	void PanelLaunched(MonoBehaviour p)
	{
		UI_Panel panel = p as UI_Panel;
		if (panel == null)
		{
			return;
		}


		if(MetaManager.lang == LocalizedGroup.Language.cn || UI_Settings.instance != null)
        {
			LocalizedLibrary.SetFallbackFonts(panel.transform, true);
        }else
        {
			LocalizedLibrary.SetFallbackFonts(panel.transform, false);
			LocalizedLibrary.UnloadCNFont();
        }
		if (openAndVisible == null)
		{
			openAndVisible = new List<UI_Panel>();
		}
		openAndVisible.Add(panel);
		if (panel.isModal)
		{
			modalOpen = true;
			highestModal = panel;
		}
		if (panel.lowPass)
		{
			shouldLowpass = true;
		}
		if (panel.usePersp)
		{
			UICam().orthographic = false;
		}
		if (panel.blur)
		{
			SetupBlur(true);
		}
		UpdateCallsOnBaseClasses();

		SomethingChanged();

	}

	/// <summary>
	/// Static accessor that reads false when no instance exists.
	/// </summary>
	public static bool ShouldLowpass()
	{
		if (!HasInstance)
		{
			return false;
		}
		return instance.shouldLowpass;
	}
	/// <summary>
	/// highestModal is not reset here, only modalOpen and shouldLowpass.
	/// </summary>
	void OnLevelLoaded(Scene scene, LoadSceneMode mode)
	{
		modalOpen = false;
		shouldLowpass = false;
		ClearOutDestroyedPanels();
	}

	/// <summary>
	/// Unity's overloaded null check treats destroyed panels as null, so they are left out of the
	/// rebuilt list.
	/// </summary>
	void ClearOutDestroyedPanels()
	{
		if (openAndVisible == null)
		{
			return;
		}
		List<UI_Panel> temp = new List<UI_Panel>();
		for (int i = 0; i < openAndVisible.Count; i++)
		{
			if (openAndVisible[i] != null)
			{
				temp.Add(openAndVisible[i]);
			}
		}

		openAndVisible = temp;
	}

	public GameObject GetPanelPrefabByType(Type type, int index, int knownCollection = -1)
	{
		return UILibrary.Get().GetPanelPrefabByType(type, index, knownCollection);
	}

	/// <summary>
	/// Returns the first panel, in launch order, carrying component T. Destroyed entries are
	/// skipped, and null is returned if there is no list or no match.
	/// </summary>
	public T GetOpenPanel<T>() where T : Component
	{
		if (openAndVisible == null)
		{
			return null;
		}

		for (int i = 0; i < openAndVisible.Count; i++)
		{
			if (openAndVisible[i] == null) { continue; }
			T t = openAndVisible[i].GetComponent<T>();
			if (t != null)
			{
				return t;
			}
		}
		return null;
	}

	/// <summary>
	/// Once the given panel is seen, any later modal returns true. With the list [A modal, B, C
	/// modal], A gives true and C gives false. A panel that is not in the list gives false.
	/// </summary>
	public bool NewerModalsExist(UI_Panel panel)
	{
		if (openAndVisible == null)
		{
			Debug.LogWarning("something wrong..");
			return false;
		}
		bool panelFound = false;

		for (int i = 0; i < openAndVisible.Count; i++)
		{
			if (panelFound && openAndVisible[i].isModal)
			{
				return true;
			}
			if (openAndVisible[i] == panel)
			{
				panelFound = true;
			}
		}

		return false;
	}

	/// <summary>
	/// True if any open panel other than the given one has pausesGame set.
	/// </summary>
	public bool OtherPausersExist(UI_Panel panel)
	{
		if (openAndVisible == null)
		{
			return false;
		}

		for (int i = 0; i < openAndVisible.Count; i++)
		{
			if (openAndVisible[i] != panel)
			{
				if (openAndVisible[i].pausesGame)
				{
					return true;
				}
			}
		}

		return false;
	}


	/// <summary>
	/// After removing the panel, every flag is rebuilt from the panels still open. The last modal
	/// in launch order becomes highestModal. The camera returns to orthographic only when no
	/// remaining panel uses perspective.
	/// </summary>
	public void PanelClosed(MonoBehaviour p)
	{
		bool lp = false;
		bool persp = false;
		bool blur = false;
		UI_Panel panel = p as UI_Panel;
		if (panel == null)
		{
			return;
		}

		openAndVisible.Remove(panel);
		highestModal = null;
		for (int i = 0; i < openAndVisible.Count; i++)
		{
			if (openAndVisible[i].isModal)
			{
				modalOpen = true;
				highestModal = openAndVisible[i];
			}
			if (openAndVisible[i].lowPass)
			{
				lp = true;
			}
			if (openAndVisible[i].usePersp)
			{
				persp = true;
			}
			if (openAndVisible[i].blur)
			{
				blur = true;
			}

		}

		if (highestModal == null)
		{
			//if none are still true at this point, unflag the modalOpen bool.
			modalOpen = false;
		}

		UpdateCallsOnBaseClasses();


		shouldLowpass = lp;
		UICam().orthographic = !persp;
		SetupBlur(blur);

		SomethingChanged();

	}
	/// <summary>
	/// Acts only when the requested state differs from amBlurred, so launching several blur panels
	/// adds a single component.
	/// </summary>
	void SetupBlur(bool toggle)
	{
		if (amBlurred == toggle)
		{
			return;
		}
		if (toggle)
		{
			MakeBlur();
		}
		else
		{
			EndBlur();
		}
		amBlurred = toggle;
	}
	/// <summary>
	/// Adds BlurOptimized to Camera.main using UILibrary's blur shader; EndBlur removes one found
	/// on that camera.
	/// </summary>
	void MakeBlur()
	{
		var blur = Camera.main.gameObject.AddComponent<UnityStandardAssets.ImageEffects.BlurOptimized>();
		blur.blurShader = UILibrary.Get().blurShader;
		blur.enabled = true;
	}
	void EndBlur()
	{
		var blur = Camera.main.gameObject.GetComponent<UnityStandardAssets.ImageEffects.BlurOptimized>();
		if (blur != null)
		{
			Destroy(blur);
		}
	}

	/// <summary>
	/// If a panel of type T is already open it is returned as is, and tt, index and knownCollection
	/// are ignored. Otherwise the prefab is instantiated and the instance recorded if it implements
	/// IRecordInstance. Fonts and panel are scaled when enlarged UI is on and user prefs are
	/// loaded. The panel gets a CustomCanvasScaler if missing, is animated in with tt and is
	/// registered through PanelLaunched.
	/// </summary>
	public T GetPanel<T>(UIPanelTween tt = null, int index = 0, int knownCollection = -1) where T : UI_Panel
	{
		MetaManager.UserPreferences userPrefs = null;
		if(MetaManager.UserPrefsAreLoaded())
        {
			userPrefs = MetaManager.I().UserPrefs();
        }
		T panel = GetOpenPanel<T>();
		if (panel != null)
		{
			return panel;
		}

		GameObject g = Instantiate(GetPanelPrefabByType(typeof(T), index, knownCollection));
		panel = g.GetComponent<T>();
		if (panel is IRecordInstance IRI)
		{
			IRI.RecordInstance();
		}

		if (userPrefs != null)
		{
			if (userPrefs.EnlargedUIToggled())
			{
				panel.TryScaleFonts();
				panel.TryScalePanel();
			}
		}


		// Add a custom canvas scaler on every panel. This will scale with the fonts and panels 
		if (panel.gameObject.GetComponent<CustomCanvasScaler>() == null)
        {
			panel.gameObject.AddComponent<CustomCanvasScaler>();
        }

		((UI_Panel)panel).LaunchAnimation(tt);
		PanelLaunched(panel);
		return panel;
	}

	/// <summary>
	/// Caches Camera.main; Unity's implicit bool makes a destroyed camera be fetched again.
	/// </summary>
	public Camera mainCamera
	{
		get
		{
			if (!mMainCamera)
			{
				mMainCamera = Camera.main;
			}
			return mMainCamera;
		}
	}

	/// <summary>
	/// Returns the origin when there is no main camera.
	/// </summary>
	public Vector3 ScreenPosition(Vector3 worldPosition, bool clamp, Canvas canvas)
	{
		if (!mainCamera)
		{
			return new Vector3(0, 0, 0);
		}
		return ScreenPosition_Cam(worldPosition, clamp, canvas, mainCamera);
	}

	/// <summary>
	/// Dividing by the canvas scaleFactor converts pixels to canvas units, z included. With
	/// scaleFactor 2, screen point (2400, 1000) becomes (1200, 500). Clamping bounds x to 0–1920
	/// and y to 0–1080.
	/// </summary>
	public Vector3 ScreenPosition_Cam(Vector3 worldPosition, bool clamp, Canvas canvas, Camera customCam)
	{
		Vector3 screenSpace = customCam.WorldToScreenPoint(worldPosition) / canvas.scaleFactor;
		if (clamp)
		{
			screenSpace.x = Mathf.Clamp(screenSpace.x, 0, 1920f);
			screenSpace.y = Mathf.Clamp(screenSpace.y, 0, 1080f);
			return screenSpace;
		}
		else
		{
			return screenSpace;
		}
	}

	/// <summary>
	/// True only while an instance exists with the UI camera switched off through uiCamEnabled.
	/// </summary>
	internal static bool disableVignetting
	{
		get
		{
			return UIManager.HasInstance && UIManager.instance.uiCamEnabled == false;
		}
	}

	/// <summary>
	/// Each panel's interactable state saved by PauseAllPanels and restored by UnpauseAllPanels.
	/// </summary>
	Dictionary<UI_Panel, bool> m_prePausePanelStates = new Dictionary<UI_Panel, bool>();
	bool m_allPanelsPaused;
	/// <summary>
	/// The XOR acts only when the request differs from the current state, so repeated pause calls
	/// do not overwrite the saved states.
	/// </summary>
	public void TogglePauseAllPanels(bool pause)
	{
		if (m_allPanelsPaused ^ pause)
		{
			if (pause)
			{
				PauseAllPanels();
			}
			else
			{
				UnpauseAllPanels();
			}
			m_allPanelsPaused = pause;
		}
	}

	void PauseAllPanels()
	{
		m_prePausePanelStates.Clear();

		for (int i = 0; i < openAndVisible.Count; i++)
		{
			UI_Panel panel = openAndVisible[i];
			m_prePausePanelStates.Add(panel, panel.GetCanvasGroup().interactable);
			panel.GetCanvasGroup().interactable = false;
		}
	}

	/// <summary>
	/// Panels opened after the pause have no saved entry and keep their current interactable state.
	/// </summary>
	void UnpauseAllPanels()
	{
		for (int i = 0; i < openAndVisible.Count; i++)
		{
			UI_Panel panel = openAndVisible[i];
			bool interactableState = false;
			if (m_prePausePanelStates.TryGetValue(panel, out interactableState))
			{
				panel.GetCanvasGroup().interactable = interactableState;
			}
		}

		m_prePausePanelStates.Clear();
	}
}
