using LaundryBear;
using Rewired;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Remapping panel: lists every remappable Rewired action for the chosen scheme and device,
/// captures new inputs, swaps clashes inside the swap-overlap category, and saves on Apply or
/// reloads stored data on Cancel.
/// </summary>
public class UI_Remapping : UI_Panel
{
	[Header("Remapping Objects")]
	public ListBehaviourHandler remappinglbh;
	
	[Header("Remapping Settings")]
	public float waitForKeyTime;        // How long to wait for a key press (seconds)
	public float waitForUnmapTime;      // How long a keyboard key must be held for to unbind it

	bool waitingForKey;      // Waiting for key
	/// <summary>
	/// Set for 0.1s after a rebind starts so the cancel press that may have opened it is not taken
	/// as a cancel in Update.
	/// </summary>
	bool waitForInputBind;		// Waiting to attempt another input bind after an unbind happens during the same frame
	Coroutine waitKeyCoroutine;
	Coroutine waitBindCoroutine;
	Rewired.Player player;       // Rewired player
	
	List<GameObject> remapObjects = new List<GameObject>();
	List<ActionBinderObject> swapOverlapButtons = new List<ActionBinderObject>();
	ActionBinderObject selectedRebindObject;
	/// <summary>
	/// Which of a row's two slots (0 or 1) is being rebound; SetBinding reads it after the wait
	/// ends.
	/// </summary>
	int buttonIndex;

	/// <summary>
	/// These must match the Rewired action category names exactly; the first two and the dev one
	/// are hidden from the list, the last one enables swapping.
	/// </summary>
	const string rewiredActionCategory_nonRemappable = "Non-Remappable";
	const string rewiredActionCategory_defaults = "Default";
	const string rewiredActionCategory_dev = "Dev";
	const string rewiredActionCategory_swapOverlap = "SwapOverlap";

	[Header("Controller Dropdown Selection")]
	public TMP_Dropdown controllerDropdown;
	private int selectedControllerId;

	[Header("Control Scheme")]
	public DeveloperSettings.ControlScheme desiredCS;
	public TMP_Text controlSchemeText;
	public Button schemeIncButton;
	public Button schemeDecButton;

	[Header("Ignore Controller")]
	public TMP_Text controllerIgnoreText;
	bool ignoreOtherControllers;
	bool initialIgnoreSettings;

	EventSystem uiEventSystem;
	static TextObject noControllersConnected;
	static TextObject cantUnbind;

	bool waitForButton;
	DeveloperSettings developerSettings;

	void Awake()
	{
		developerSettings = DeveloperSettings.Get();
	}

	public static void LocalizeStrings()
	{
		noControllersConnected = TextObject.Create("UI_General/remapping_noControllersConnectedErr", "No controllers connected!", "");
		cantUnbind = TextObject.Create("UI_General/remapping_cantUnbind", "This action can't be unbinded.", "");
	}

	List<BindingButtonCreateInfo> buttonCreationInfo = new List<BindingButtonCreateInfo>();

	/// <summary>
	/// One row of the virtual list: either a category header or a single action binding row; axes
	/// yield two rows, negative then positive.
	/// </summary>
	public class BindingButtonCreateInfo
	{
		public bool isCategory;
		public string categoryName;

		public string catName { get { return TextObject.QuickObj(categoryName, "UI_Remapping", 20, "categoryName_", ""); } }

		public InputAction inputAction;
		public ActionElementMap elementMap1;
		public ActionElementMap elementMap2;
		public ControllerMap categoryMap;
		public bool isAxis;
		public AxisRange rangeType = AxisRange.Positive;
		public string altName = "";
		public string actionTag;
	}

	/// <summary>
	/// Loads the saved controller id, ignore flag and scheme before building rows, since
	/// UpdateMappingOptions reads desiredCS and selectedControllerId.
	/// </summary>
	public void Init(bool onLaunchScreen)
	{
		bool isntConsole = !BuildProperties.console;
		selectedControllerId = MetaManager.I().UserPrefs().controllerId;

		ignoreOtherControllers = MetaManager.I().IgnoringOtherControllers();
		initialIgnoreSettings = ignoreOtherControllers;

		if (isntConsole)
		{
			desiredCS = MetaManager.I().ControlScheme();
			SetDropdownEnable();
		}

		remappinglbh.renderDelegate += DrawMapping;

		UpdateMappingOptions();
		DisplayText();

		InputController.I().AllowMouseForController(true);
	}

	/// <summary>
	/// Render callback for the recycled list; the same root may be reused for different indexes, so
	/// both child objects are switched each time.
	/// </summary>
	public void DrawMapping(int index, Transform root)
	{
		BindingButtonCreateInfo data = buttonCreationInfo[index];

		var binding = root.Find("actionBinding");
		var category = root.Find("actionCategory");

		if (data.isCategory)
		{
			category.gameObject.SetActive(true);
			binding.gameObject.SetActive(false);
			category.Find("categoryName").GetComponent<TextMeshProUGUI>().text = data.catName;
		}
		else
		{
			category.gameObject.SetActive(false);
			binding.gameObject.SetActive(true);
			ActionBinderObject newBinderObject = binding.GetComponent<ActionBinderObject>();

			newBinderObject.SetupButton(data.inputAction, data.elementMap1, data.elementMap2, data.categoryMap, data.isAxis, data.rangeType, data.altName);
			AddBindCategoryObjects(data.actionTag, newBinderObject);
		}

		// remapObjects grows on every draw and is only emptied when the list is rebuilt.
		remapObjects.Add(root.gameObject);
	}

	void OnEnable()
	{
		player = ReInput.players.GetPlayer(0);
		uiEventSystem = GameObject.FindObjectOfType<EventSystem>();
		ReInput.ControllerConnectedEvent += OnControllerConnected;
		ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;
	}

	void OnDisable()
	{
		ReInput.ControllerConnectedEvent -= OnControllerConnected;
		ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
	}

	/// <summary>
	/// Rebuilds the row data from scratch; clearing swapOverlapButtons here keeps it from holding
	/// binders from the old list.
	/// </summary>
	void UpdateMappingOptions()
	{
		remappinglbh.uiList.Reset();
		remapObjects.Clear();
		swapOverlapButtons.Clear();
		buttonCreationInfo.Clear();

		// Always false here, so the dev category never appears.
		bool devMode = false;

		foreach (var cat in ReInput.mapping.ActionCategories)
		{
			if (cat.name == rewiredActionCategory_nonRemappable || cat.name == rewiredActionCategory_defaults)
				continue;

			if (cat.name == rewiredActionCategory_dev && !devMode)
				continue;

			BindingButtonCreateInfo category = new BindingButtonCreateInfo();

			category.isCategory = true;
			category.categoryName = cat.descriptiveName;
			buttonCreationInfo.Add(category);

			ControllerMap categoryMap = null;

			if (desiredCS == DeveloperSettings.ControlScheme.keyboardAndMouse)
			{
				categoryMap = player.controllers.maps.GetFirstMapInCategory(player.controllers.Keyboard, cat.name);
			}
			//Else controller
			else if (desiredCS == DeveloperSettings.ControlScheme.controller)
			{
				categoryMap = player.controllers.maps.GetFirstMapInCategory(ControllerType.Joystick, selectedControllerId, cat.name);
			}

			// Cycle through all actions
			foreach (InputAction myAction in ReInput.mapping.ActionsInCategory(cat.name))
			{
				// User must have joystick assigned for the selected joystick element map to show up in the category Ex: If you switch to Mouse & Keyboard while the Buttons element is selected
				if (categoryMap != null)
				{
					if (myAction.type == InputActionType.Button)
					{
						CreateActionForButton(myAction, categoryMap, cat.tag);
					}
					else
					{
						CreateActionForAxis(myAction, categoryMap, cat.tag);
					}
				}
				// No categoryMap due to the player having a joystick not match the desired selected was in the dropdown, so show basic info
				else
				{
					// Buttons can only have one set of positive input to bind to, so the rest of the info is null.
					if (myAction.type == InputActionType.Button)
					{
						AddRebindButton(myAction, null, null, categoryMap, cat.tag, false, AxisRange.Positive);
						continue;
					}

					// Axis can have both positive and negative input bound, so a different method is used.
					{
						// Negative first
						AddRebindButton(myAction, null, null, categoryMap, cat.tag, true, AxisRange.Negative, myAction.negativeDescriptiveName);

						// Now positive
						AddRebindButton(myAction, null, null, categoryMap, cat.tag, true, AxisRange.Positive, myAction.positiveDescriptiveName);
					}
				}
			}
		}

		remappinglbh.FillList(buttonCreationInfo.Count);
	}


	void AddBindCategoryObjects(string categoryName, ActionBinderObject binderObject)
	{
		if (categoryName == rewiredActionCategory_swapOverlap)
		{
			if (!swapOverlapButtons.Contains(binderObject))
				swapOverlapButtons.Add(binderObject);
		}
		else
		{
			swapOverlapButtons.Remove(binderObject);
		}
	}


	/// <summary>
	/// A button action shows at most two bindings; elementMaps stays null in any unused slot, e.g.
	/// one binding gives [map, null].
	/// </summary>
	void CreateActionForButton(InputAction inputAction, ControllerMap categoryMap, string actionTag)
	{
		int i = 0;
		ActionElementMap[] elementMaps = new ActionElementMap[2];

		// Up to 2 inputs can be bound per action, so go through and assign the first two binds in variable "elementMaps"
		foreach (ActionElementMap elementMap in categoryMap.ElementMapsWithAction(inputAction.id))
		{
			if (i >= 2)
			{
				Debug.LogError("There's more than two elements assigned to input action \"" + inputAction.name + "\", ignoring all extras.");
				break;
			}

			elementMaps[i] = elementMap;
			i++;
		}

		// Now create the row with the inputs bound for the action
		AddRebindButton(inputAction, elementMaps[0], elementMaps[1], categoryMap, actionTag);
	}
	/// <summary>
	/// Splits an axis action's bindings by pole into a negative row and a positive row, each
	/// holding up to two.
	/// </summary>
	void CreateActionForAxis(InputAction inputAction, ControllerMap categoryMap, string actionTag)
	{
		int positiveCount = 0;
		int negativeCount = 0;
		ActionElementMap[] positiveElementMaps = new ActionElementMap[2];
		ActionElementMap[] negativeElementMaps = new ActionElementMap[2];

		// A full-range (non-split) binding logs an error and adds an extra empty row, then is
		// still sorted by pole below.
		foreach (ActionElementMap elementMap in categoryMap.GetElementMapsWithAction(inputAction.id))
		{
			if (elementMap.axisType == AxisType.Normal)
			{
				Debug.LogError("Action " + inputAction.name + " isn't a split axis, please change it it the rewired editor to be split.");
				AddRebindButton(inputAction, null, null, categoryMap, actionTag);
			}

			if (elementMap.axisContribution == Pole.Negative)
			{
				if (negativeCount >= 2)
				{
					Debug.LogError("There's more than two elements assigned to input action \"" + inputAction.name + "\", ignoring all extras.");
					break;
				}

				negativeElementMaps[negativeCount] = elementMap;
				negativeCount++;
			}
			else
			{
				if (positiveCount >= 2)
				{
					Debug.LogError("There's more than two elements assigned to input action \"" + inputAction.name + "\", ignoring all extras.");
					break;
				}

				positiveElementMaps[positiveCount] = elementMap;
				positiveCount++;
			}
		}

		AddRebindButton(inputAction, negativeElementMaps[0], negativeElementMaps[1], categoryMap, actionTag, true, AxisRange.Negative, inputAction.negativeDescriptiveName);
		AddRebindButton(inputAction, positiveElementMaps[0], positiveElementMaps[1], categoryMap, actionTag, true, AxisRange.Positive, inputAction.positiveDescriptiveName);
	}

	void AddRebindButton(InputAction inputAction, ActionElementMap elementMap1, ActionElementMap elementMap2, ControllerMap categoryMap, string actionTag,
		bool isAxis = false, AxisRange rangeType = AxisRange.Positive, string altName = "")
	{
		BindingButtonCreateInfo createInfo = new BindingButtonCreateInfo();

		createInfo.inputAction = inputAction;
		createInfo.elementMap1 = elementMap1;
		createInfo.elementMap2 = elementMap2;
		createInfo.categoryMap = categoryMap;
		createInfo.actionTag = actionTag;

		// Set rewired axis range if it's an axis category that they are using
		createInfo.isAxis = isAxis;
		createInfo.rangeType = rangeType;
		createInfo.altName = altName;

		buttonCreationInfo.Add(createInfo);
	}

	/// <summary>
	/// Called when a controller is connected.
	/// </summary>
	void OnControllerConnected(ControllerStatusChangedEventArgs args)
	{
		UpdateControllerDropdown();
		InputController.I().ManualUpdateAvailableControllers(selectedControllerId);
	}

	void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
	{
		// If the chosen joystick went away, fall back to the first one still connected; with none
		// left the old id stays.
		if (args.controllerId == selectedControllerId)
		{
			if (ReInput.controllers.joystickCount > 0)
			{
				selectedControllerId = ReInput.controllers.Joysticks[0].id;
			}
		}

		if (ReInput.controllers.joystickCount > 0)
		{
			UpdateControllerDropdown();
			InputController.I().ManualUpdateAvailableControllers(selectedControllerId);
		}
		else
		{
			// No joysticks left, so step the scheme away from controller; ControlSchemeInc skips
			// controller when none are present.
			ControlSchemeInc(1);
		}

		SetDropdownEnable();
		DisplayText();
		UpdateMappingOptions();
	}

	void UpdateControllerDropdown()
	{
		int joystickCount = ReInput.controllers.Joysticks.Count;

		controllerDropdown.options.Clear();

		for (int i = 0; i < joystickCount; i++)
		{
			controllerDropdown.options.Add(new TMP_Dropdown.OptionData()
			{
				text = ReInput.controllers.Joysticks[i].name
			});
		}

		if (joystickCount == 0)
		{
			controllerDropdown.options.Add(new TMP_Dropdown.OptionData()
			{
				text = "(None)"
			});
		}

		// Dropdown index defaults to 0 when the saved id matches no connected joystick.
		int controllerValue = 0;

		for (int i = 0; i < ReInput.controllers.Joysticks.Count; i++)
		{
			if (ReInput.controllers.Joysticks[i].id != selectedControllerId)
				continue;

			controllerValue = i;
			break;
		}

		controllerDropdown.value = controllerValue;
		controllerDropdown.RefreshShownValue();
	}

	public void ControllerOptionSelected()
	{
		Debug.Log("Called dropdown");

		// The "(None)" entry also counts as an option, so with no joysticks Joysticks[optionValue]
		// below has nothing to index.
		if (controllerDropdown.options.Count <= 0)
			return;

		int optionValue = controllerDropdown.value;
		selectedControllerId = ReInput.controllers.Joysticks[optionValue].id;

		UpdateMappingOptions();
		InputController.I().ManualUpdateAvailableControllers(selectedControllerId);
	}

	public void SetDropdownEnable()
	{
		if (desiredCS == DeveloperSettings.ControlScheme.keyboardAndMouse)
		{
			controllerDropdown.interactable = false;
		}
		else
		{
			controllerDropdown.interactable = true;
		}
	}

	/// <summary>
	/// Steps the scheme by amt (e.g. +1 or -1) with wraparound, recursing past justKeyboard and
	/// past controller when no joystick is assigned.
	/// </summary>
	public void ControlSchemeInc(int amt)
	{
		Debug.Log("Called Inc");

		int currentChoice = (int)desiredCS;

		currentChoice = UI_Settings.CycleEnum(currentChoice + amt, typeof(DeveloperSettings.ControlScheme));

		desiredCS = (DeveloperSettings.ControlScheme)currentChoice;

		//skip over justKeyboard option as its not a valid remapping option atm
		if (desiredCS == DeveloperSettings.ControlScheme.justKeyboard)
		{
			ControlSchemeInc(amt);
			return;
		}

		if (desiredCS == DeveloperSettings.ControlScheme.controller)
		{
			if (player.controllers.joystickCount == 0)
			{
				ControlSchemeInc(amt);
				ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(noControllersConnected.ToString());
				return;
			}
		}

		SetDropdownEnable();
		DisplayText();
		UpdateMappingOptions();
	}

	public static string ControlSchemeString(DeveloperSettings.ControlScheme desiredCS)
	{
		switch (desiredCS)
		{
			case DeveloperSettings.ControlScheme.controller:
				return InputController.str_controlScheme_controller;

			case DeveloperSettings.ControlScheme.keyboardAndMouse:
				return InputController.str_controlScheme_keyboardAndMouse;

			default:
				return "err";
		}
	}

	public void DisableSchemeSwap()
	{
		schemeIncButton.interactable = false;
		schemeDecButton.interactable = false;
	}

	/// <summary>
	/// Drops input from devices that do not belong to the selected scheme, and always drops mouse
	/// and custom controllers.
	/// </summary>
	void OnControllerInputUpdate(ControllerPollingInfo buttonPollInfo)
	{
		//if the player is on a controller scheme and only wants to rebind the control scheme, ignore any keyboard presses.
		if (buttonPollInfo.controllerType == ControllerType.Keyboard && desiredCS == DeveloperSettings.ControlScheme.controller)
			return;

		if (buttonPollInfo.controllerType == ControllerType.Joystick && desiredCS == DeveloperSettings.ControlScheme.keyboardAndMouse)
			return;

		if (buttonPollInfo.controllerType == ControllerType.Custom || buttonPollInfo.controllerType == ControllerType.Mouse)
			return;


		// Got signal
		if (waitingForKey)
		{
			Debug.Log("Binding To Controller Button");
			Debug.Log("Button Type: " + buttonPollInfo.elementType.ToString());
			Debug.Log(buttonPollInfo.elementIdentifierName);
			// Stops the timeout so it cannot call SetBinding a second time with no input.
			StopCoroutine(waitKeyCoroutine);
			SetBinding(buttonPollInfo);
			waitingForKey = false;
		}

	}


	/// <summary>
	/// If no input arrives in waitForKeyTime, SetBinding runs with no polling info and the row ends
	/// binding empty-handed.
	/// </summary>
	IEnumerator WaitForKeyPress()
	{
		waitingForKey = true;

		yield return new WaitForSecondsRealtime(waitForKeyTime);
		SetBinding();
		waitingForKey = false;
	}

	IEnumerator WaitForBindTimer()
	{
		waitForInputBind = true;
		yield return new WaitForSecondsRealtime(0.1f);
		waitForInputBind = false;
		waitBindCoroutine = null;
	}

	/// <summary>
	/// Turns off UI navigation while capturing and for 0.1s after, so the captured press does not
	/// also move the selection; disableRemapDelayed blocks a new rebind and Cancel meanwhile.
	/// </summary>
	IEnumerator DisableEventNavigationTimer()
	{
		disableRemapDelayed = true;
		uiEventSystem.sendNavigationEvents = false;

		while (waitingForKey)
		{
			yield return null;
		}

		yield return new WaitForSecondsRealtime(0.1f);
		uiEventSystem.sendNavigationEvents = true;
		disableRemapDelayed = false;
	}

	bool disableRemapDelayed;

	/// <summary>
	/// Restarting the bind timer and remembering the slot must come before WaitForKeyPress, which
	/// reads buttonIndex when it ends.
	/// </summary>
	public void TryNewBinding(ButtonBindingInfo buttonInfo)
	{
		if (disableRemapDelayed)
			return;

		Debug.Log("Start Binding Button");

		if (waitBindCoroutine != null)
			StopCoroutine(waitBindCoroutine);

		waitBindCoroutine = StartCoroutine(WaitForBindTimer());
		selectedRebindObject = buttonInfo.buttonBinderScript;
		selectedRebindObject.StartBinding(buttonInfo.buttonIndex);

		buttonIndex = buttonInfo.buttonIndex;
		waitKeyCoroutine = StartCoroutine(WaitForKeyPress());
		StartCoroutine(DisableEventNavigationTimer());
	}

	//called by button event in canvas.
	public void UndoBinding(ButtonBindingInfo buttonInfo)
	{
		ActionBinderObject buttonBinder = buttonInfo.buttonBinderScript;

		//allow unbinding outside of swap overlaps
		if (!swapOverlapButtons.Contains(buttonBinder))
		{
			buttonBinder.EndBinding(null, buttonInfo.buttonIndex, true);
		}
		//disallow unbinding of swap overlaps
		else
		{
			ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(cantUnbind.ToString());
		}
	}

	/// <summary>
	/// Swapping only happens for swap-overlap rows that actually got an input; a timeout just ends
	/// binding.
	/// </summary>
	void SetBinding(ControllerPollingInfo? pollingInfo = null)
	{
		//if finding conflicts in the swappable category, attempt to swap with the other binders
		bool doSwap = swapOverlapButtons.Contains(selectedRebindObject) && pollingInfo.HasValue;

		if (doSwap)
		{
			ControllerPollingInfo pollInfo = pollingInfo.Value;

			foreach (var binder in swapOverlapButtons)
			{
				bool isSelectedRebindObject = binder == selectedRebindObject;

				//check elements on the binder being assigned our input
				if (isSelectedRebindObject)
				{
					// Example: rebinding slot 0 checks slot 1 of the same row; a match there swaps
					// the two slots instead of binding one input twice.
					int binderIndex = (buttonIndex == 0 ? 1 : 0);          //since the other binder object isn't being changed, take the opposite index of the binder the player is trying ot change.
					ActionElementMap elementMap = binder.GetElementMap(binderIndex);

					//do the swap
					if (elementMap != null)
					{
						//if controller the element we found matched the element of the swap original, then we have a conflict.
						if (elementMap.elementIdentifierId == pollInfo.elementIdentifierId)
						{
							binder.SwapWithOtherBinderElement(selectedRebindObject, binderIndex, buttonIndex);
						}
					}
				}
				//now inspect the others
				else
				{
					for (int i = 0; i < 2; i++)
					{
						var elementMap = binder.GetElementMap(i);

						//if there's an element mapped, see if it conflicts
						if (elementMap != null)
						{
							//if controller we found a conflict
							if (elementMap.elementIdentifierId == pollInfo.elementIdentifierId)
							{
								if (elementMap.elementType == ControllerElementType.Button)
								{
									binder.SwapWithOtherBinderElement(selectedRebindObject, i, buttonIndex);
									continue;
								}

								//if "split" stick (opposite sides are split off into either button or axis types) the conflict is still present
								//but since the rest of the stick minus the split element is still functional, double check if the polling input
								//is on the same pole
								AxisRange conflictRange = pollInfo.axisPole == Pole.Positive 
									? AxisRange.Positive : AxisRange.Negative;

								//final check if the pole is also matching, else the conflict is a false alarm
								if (elementMap.axisRange == conflictRange)
								{
									binder.SwapWithOtherBinderElement(selectedRebindObject, i, buttonIndex);
									continue;
								}
							}
						}
					}
				}
			}
		}

		// Blocks ControllerIgnoreToggle for one frame so the bind press does not also toggle it.
		StartCoroutine(WaitForButtonRoutine());
		selectedRebindObject.EndBinding(pollingInfo, buttonIndex);
	}


	public void DisplayText()
	{
		controlSchemeText.text = ControlSchemeString(desiredCS);
		controllerIgnoreText.text = ignoreOtherControllers ? UI_Settings.onText.ToString() : UI_Settings.offText.ToString();

		UpdateControllerDropdown();
	}

	void Update()
	{
		#region Watch For Input Buttons
		if (player.controllers.joystickCount > 0)
		{
			var controller = player.controllers.GetController(ControllerType.Joystick, selectedControllerId);

			// Only acts on the frame an element changed, so holding a key does not fire again
			// every frame.
			if (controller != null && controller.GetLastTimeAnyElementChanged() == ReInput.time.unscaledTime)
			{
				Debug.Log("Controller Element Changed");

				var pollInfo = controller.PollForFirstElementDown();

				if (pollInfo.success)
				{
					//attempt to find the mouse cancel button on the controller if we want to allow clicking (for touchscreens!),
					//however in the case of us registering a cancel button press while trying to rebind a menu button,
					//ignore our cancel button so we can actually fk it up and rebind instead of canceling
					if (player.GetButtonDown(RewiredConsts.Action.Select)
						&& waitForInputBind)
						return;

					OnControllerInputUpdate(pollInfo);
				}
			}
		}

		if (player.controllers.hasKeyboard)
		{
			var controller = player.controllers.GetController(ControllerType.Keyboard, player.controllers.Keyboard.id);

			if (controller.GetLastTimeAnyElementChanged() == ReInput.time.unscaledTime)
			{
				Debug.Log("Keyboard Element Changed");
				var pollInfo = controller.PollForFirstElementDown();

				if (pollInfo.success)
				{
					//attempt to find the mouse cancel button on the controller if we want to allow clicking (for touchscreens!),
					//however in the case of us registering a cancel button press while trying to rebind a menu button,
					//ignore our cancel button so we can actually fk it up and rebind instead of canceling
					if (player.GetButtonDown(RewiredConsts.Action.Select)
						&& waitForInputBind)
						return;

					OnControllerInputUpdate(pollInfo);
				}
			}
		}
		#endregion

		// Capture runs even when another panel is on top; cancel handling only runs when this
		// panel is topmost and idle.
		if (ManagerSingleton<UIManager>.I().highestModal != this)
			return;

		if (waitingForKey)
			return;

		if (closing)
			return;

		InputController inputController;

		Rewired.Player playerInput;

		InputController.GetInputObjects(out inputController, out playerInput);

		if (inputController.CancelBtn(playerInput))
		{
			if (!disableRemapDelayed)
			{
				// Cancel throws away unsaved edits by reloading stored maps, and restores the
				// ignore setting from when the panel opened.
				ReInput.userDataStore.Load();
				ReInput.userDataStore.LoadControllerData(ControllerType.Joystick, MetaManager.I().GetControllerId());
				ReInput.userDataStore.LoadControllerData(ControllerType.Keyboard, player.controllers.Keyboard.id);

				// Update Joystick list
				inputController.UpdateAvailableControllers();

				// Prevents keyboard input from being locked
				inputController.AllowMouseForController(false);

				MetaManager.I().SetControllerIgnoreTo(initialIgnoreSettings);

				BeginClose();
			}
		}
	}

	public void Apply()
	{
		//if the current build has a control scheme option, save what control scheme we are using
		if (ServiceLocator.GetService<ServiceManager>().SupportsNonJoystickControllers())
		{
			MetaManager.I().SetControlSchemeTo(desiredCS);
		}

		MetaManager.I().SetControllerIdTo(selectedControllerId);
		MetaManager.I().SetControllerIgnoreTo(ignoreOtherControllers);

		InputController.I().UpdateAvailableControllers();

		// Saved after SetControllerIdTo, because GetControllerId is read to pick which joystick's
		// data is written.
		SaveControllerInfo();

		// Prevents keyboard input from being locked
		InputController.I().AllowMouseForController(false);

		BeginClose();
	}

	void SaveControllerInfo()
	{
		ReInput.userDataStore.SaveControllerData(ControllerType.Joystick, MetaManager.I().GetControllerId());
		ReInput.userDataStore.SaveControllerData(ControllerType.Keyboard, player.controllers.Keyboard.id);
		
		ReInput.userDataStore.Save();
	}

	//Called from Buttons at bottom of remapping screen
	public void RestoreDefault()
	{
		// Only the in-memory maps are reset; nothing is stored until Apply, and Cancel reloads
		// what was saved.
		player.controllers.maps.LoadDefaultMaps(ControllerType.Joystick);
		player.controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);

		UpdateMappingOptions();
	}

	public void ControllerIgnoreToggle()
	{
		//Prevent input spam while an action is occuring
		if (waitForButton)
			return;

		StartCoroutine(WaitForButtonRoutine());

		ignoreOtherControllers = !ignoreOtherControllers;
		MetaManager.I().SetControllerIgnoreTo(ignoreOtherControllers);

		InputController.I().UpdateAvailableControllers();

		DisplayText();
	}

	/// <summary>
	/// Sets waitForButton for exactly one frame.
	/// </summary>
	IEnumerator WaitForButtonRoutine()
	{
		waitForButton = true;
		yield return null;
		waitForButton = false;
	}

}
