/*
 * Collects a short name from the player through one of three input paths. The paths are an
 * on-screen key grid built up in selectedKeys by PressKey_A, a typed input field under a keyboard
 * scheme, or the Steam gamepad text overlay when a controller is used with Chinese language on a
 * Steam build. Init must run first to set close permission, choose the mode and start the blinking
 * cursor. Update re-checks the control scheme each frame and maps digital buttons onto key
 * presses. Done checks length, letters and profanity before raising action with the text, while
 * cancel fires with an empty string.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using System;
using LaundryBear.PlatformServices;
using LaundryBear;

public class UI_NewOnScreenKeyboard : UI_Panel, IRecordInstance {
	public static UI_NewOnScreenKeyboard instance;
	public delegate void DoThis(string passedQwerty);
	public event DoThis action;
	public event DoThis cancel;

	private List<char> selectedKeys;
	/// <summary>
	/// Caps starts on so the first letter is upper case; capsLockAuto marks that automatic
	/// first-letter shift, which PressKey_A drops after one character.
	/// </summary>
	private bool capsLock = true;
	private bool capsLockAuto = true;
	private bool cursor;
	public GameObject[] controllerGrps;
	public GameObject keyboardGrp;
	const int _InfoPanelPositionY = 260;

	const LaundryBear.PlatformServices.Region _region = LaundryBear.PlatformServices.Region.China_Mainland;

	static TextObject invalidStrErr;
	static TextObject profanityErr;
	static TextObject tooLongErr;
	static TextObject tooShortErr;

	public void RecordInstance () {
		instance = this;
	}

	bool allowClose;
	bool keyboardMode;
	/// <summary>
	/// Set only for a controller scheme with Chinese language on a Steam build; then the text field
	/// and overlay replace the controller key grid.
	/// </summary>
	bool keyboardModeForcedDespiteUsingController = false;
	DeveloperSettings.ControlScheme prevScheme;

	/// <summary>
	/// True while the Steam overlay is up, so a confirm press in Update does not open a second one.
	/// </summary>
	bool nativeKeyboardOpen = false;

	public static void CloseIfInstanced(){
		if(instance != null){
			instance.BeginClose();
		}
	}

	/// <summary>
	/// Must run before any error tip appears, since the error texts are static fields read through
	/// ToString.
	/// </summary>
	public static void LocalizeStrings(){
		invalidStrErr = TextObject.Create("UI_Misc/textField_notValid", "That's not a valid input!");
		profanityErr = TextObject.Create("UI_Misc/textField_profanity", "The word filter robot thinks that might not be a great name, could you try something else?");
		tooLongErr = TextObject.Create("UI_Misc/textField_tooLong", "Too long!");
		tooShortErr = TextObject.Create("UI_Misc/textField_tooShort", "Too short!");
	}
	public void PressKey_A (string key) {
		// Case is applied before the switch, so "a" becomes "A" under caps; the named keys are
		// matched on the raw string and never use the converted value.
		string c = capsLock ? key.ToUpper() : key.ToLower();
		switch(key){
			case "backspace":
				Backspace();
				return;
			case "shift":
				capsLockAuto = false;
				capsLock = !capsLock;
				RefreshKeys();
				return;
			case "space":
				// Once 15 characters are held, both space and letters are refused with an error
				// tip and nothing is added.
				if(TooLong()){
					ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null,0,-1).Init(tooLongErr.ToString(),-1);
					return;
				}
				selectedKeys.Add(' ');
				break;
			default:
				if(TooLong()){
					ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null,0,-1).Init(tooLongErr.ToString(),-1);
					return;
				}
				selectedKeys.Add(c[0]);
				break;
		}
		// After the first character typed under automatic caps the case drops to lower; a manual
		// shift clears capsLockAuto so the chosen case stays.
		if(capsLockAuto && capsLock){
			capsLockAuto = false;
			capsLock = false;
		}
		RenderOutput();
		RefreshKeys();
	}
	bool TooLong(){
		// The 15-character limit matches the maximum length handed to the Steam overlay.
		return (selectedKeys.Count >= 15);
	}
	void Backspace () {
		if(selectedKeys.Count == 0){
			return;
		}
		selectedKeys.RemoveAt(selectedKeys.Count-1);
		RenderOutput();
	}
	void RefreshKeys () {
		TMP_Text[] keys = GetComponentsInChildren<TMP_Text>();
		foreach(TMP_Text txt in keys){
			// Only labels on objects named rune are key faces; other texts under the panel keep
			// their case.
			if(txt.gameObject.name == "rune"){
				txt.text = (capsLock ? txt.text.ToUpper() : txt.text.ToLower());
			}
		}
	}
	public void Init (string initialString, bool allowPlayerToClose) {
		allowClose = allowPlayerToClose;
		UpdateKeyboardMode();
		// The key buffer is seeded from the initial string, so backspace can delete pre-filled
		// characters.
		selectedKeys = HelperMonkey.ArrayToList<char>(initialString.ToCharArray());
		inputField.text = initialString;
		capsLockAuto = true;
		capsLock = true;
		RefreshKeys();
		RenderOutput();
		StartCoroutine (CursorTick());
	}

	void Update(){
		if (this.closing) {
			return;
		}
		// A scheme change mid-entry re-runs the mode choice, swapping which key groups are
		// visible.
		if(prevScheme != MetaManager.I().ControlScheme()){
			UpdateKeyboardMode();
		}
		InputController input;
		Rewired.Player player;
		InputController.GetInputObjects(out input, out player);
		// Cancel closes and reports an empty string only when the caller allowed closing.
		if(allowClose && input.CancelBtn(player)){
			BeginClose();
			if(cancel != null){
				cancel.Invoke("");
			}
		}
		if(input.DigitalBackspaceBtn(player)){
			PressKey_A("backspace");
		}
		if(input.DigitalSpaceBtn(player)){
			PressKey_A("space");
		}
		if(input.DigitalShiftBtn(player)){
			PressKey_A("shift");
		}
		// Typed text is filtered every frame, so disallowed characters vanish as soon as they
		// appear.
		if(keyboardMode){
			CorrectString();
		}

		if (keyboardModeForcedDespiteUsingController) {
			GameObject currentlySelected = input.GetEventSystem().currentSelectedGameObject;
			// In the forced overlay mode, focus is pulled back to the text field while it is
			// empty.
			if (currentlySelected != keyboardField && inputField.text == "") {
				input.SelectThis(keyboardField);
			}

			currentlySelected = input.GetEventSystem().currentSelectedGameObject;
			// Confirm on the focused field moves selection to the done button if text exists,
			// otherwise opens the Steam overlay again.
			if (currentlySelected == keyboardField && input.ConfirmButton(player, false)) {
				if (string.IsNullOrEmpty(inputField.text) == false) {
					ManagerSingleton<UIManager>.I().SelectAButton(doneBtnGrp.transform);
				}
				else if (BuildProperties.steam && !nativeKeyboardOpen){
					OpenSteamGamepad();
				}
			}
		}
	}

	void OpenSteamGamepad(){
		if (!BuildProperties.steam) {
			return;
		}
		nativeKeyboardOpen = true;
		// The dismiss handler is subscribed here and removed in NativeKeyboardTextEntered, so it
		// runs once per opening.
		Steamworks.SteamUtils.ShowGamepadTextInput(Steamworks.GamepadTextInputMode.Normal, Steamworks.GamepadTextInputLineMode.SingleLine, "", 15, "");
		Steamworks.SteamUtils.OnGamepadTextInputDismissed += NativeKeyboardTextEntered;
	}

	void NativeKeyboardTextEntered(bool submitted) {
		// Dismissing without submitting clears the field; submitting copies the overlay text in.
		if (submitted == false) {
			inputField.text = "";
		}
		else {
			inputField.text = Steamworks.SteamUtils.GetEnteredGamepadText();
		}
		nativeKeyboardOpen = false;
		Steamworks.SteamUtils.OnGamepadTextInputDismissed -= NativeKeyboardTextEntered;
	}

	public void UpdateKeyboardMode(){
		// While a confirmation dialog exists nothing changes, prevScheme included, so Update keeps
		// retrying each frame until the dialog is gone.
		if(UI_ConfirmationDialog.instance != null){
			return;
		}
		prevScheme = MetaManager.I().ControlScheme();
		keyboardMode = (prevScheme != DeveloperSettings.ControlScheme.controller);

		if (prevScheme == DeveloperSettings.ControlScheme.controller &&
			MetaManager.lang == LocalizedGroup.Language.cn && BuildProperties.steam) {
			keyboardModeForcedDespiteUsingController = true;
		}
		else {
			keyboardModeForcedDespiteUsingController = false;
		}

		// The keyboard group and the controller groups are always set to opposite visibility.
		keyboardGrp.SetActive(keyboardMode || keyboardModeForcedDespiteUsingController);
		for(int i = 0; i < controllerGrps.Length; i++){
			controllerGrps[i].SetActive(!keyboardMode && !keyboardModeForcedDespiteUsingController);
		}

		if (keyboardModeForcedDespiteUsingController) {
			OpenSteamGamepad();
		}
	}
	const string appropriateKeys_forkbm = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ?!- ";
	/// <summary>
	/// Keeps only Latin letters, ?, !, - and space, so "Bob_99!" becomes "Bob!"; Chinese-language
	/// text skips the filter, as the allowed set holds no Chinese characters.
	/// </summary>
	void CorrectString(){
		if(MetaManager.lang == LocalizedGroup.Language.cn){
			return;
		}
		string upstring = inputField.text;
		char[] chars = upstring.ToCharArray();
		upstring = "";
		for(int i = 0; i < chars.Length; i++){
			if(appropriateKeys_forkbm.Contains(chars[i].ToString())){
				upstring += chars[i].ToString(); 
			}
		}
		inputField.text = upstring;
	}
	IEnumerator CursorTick () {
		RenderOutput();
		while(true){
			// Unscaled real time keeps the cursor blinking every 0.5 seconds even while game time
			// is paused.
			yield return new WaitForSecondsRealtime(0.5f);
			cursor = !cursor;
			RenderOutput();
		}
	}
	void RenderOutput () {
		if(selectedKeys == null){
			selectedKeys = new List<char>();
		}
		string output = new string(selectedKeys.ToArray());
		outputText.text = output + (cursor ? "_" : "");
	}
	/// <summary>
	/// Passes any string holding at least one char.IsLetter character, so "123" fails and "a1"
	/// passes.
	/// </summary>
	bool Valid (string text) {
		bool hasLetter = false;
		for(int i = 0; i < text.Length; i++){
			if(char.IsLetter(text[i])){
				hasLetter = true;
			}
		}
		if(hasLetter == false){
			return false;
		}
		return true;
	}

	public GameObject doneBtnGrp;
	public GameObject keyboardField;
	public TMP_InputField inputField;
	
	public void Done () {
		CorrectString();
		// Keyboard modes read the input field; the on-screen grid reads the key buffer.
		string output = (keyboardMode || keyboardModeForcedDespiteUsingController ? inputField.text : new string(selectedKeys.ToArray()));
		// Lengths 0 and 1 count as too short; "Al" passes this check.
		if(output.Length <= 1){
			ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null,0,-1).Init(tooShortErr.ToString(), -1);
			return;
		}
		if(Valid(output) == false){
			ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null,0,-1).Init(invalidStrErr.ToString(), -1);
			return;
		}

		// On profanity the info dialog is raised above other UI and action is not raised; the
		// release handler is subscribed only if blockedByModals was not already set.
		if (ContainsProfanity(output)) {
			UI_InfoDialog infDiag = ManagerSingleton<UIManager>.I().GetPanel<UI_InfoDialog>(null, 0, -1);
			infDiag.ShowText(profanityErr.ToString(), true, 700);
			infDiag.GetComponent<Canvas>().sortingOrder = 300;
			infDiag.Reposition(_InfoPanelPositionY);
			if (blockedByModals == false) {
				blockedByModals = true;
				UI_InfoDialog.instance.action += OnCloseProfanityWarning;
			}
		}
		else {

			if (this.action != null) {
				this.action(output);
			}
			
			if (allowClose) {
				BeginClose();
			}
		}
	}

	void OnCloseProfanityWarning() {
		blockedByModals = false;
		UI_InfoDialog.instance.action -= OnCloseProfanityWarning;
	}

	/// <summary>
	/// A match is detected by comparing the service's cleaned output with the input, so any change
	/// counts; with no service registered nothing is flagged.
	/// </summary>
	bool ContainsProfanity(string output) {
		IProfanityService profanityService;
		ServiceLocator.TryGetService(out profanityService);
		if (profanityService != null) {
			string outVal;
			profanityService.CleanProfanity(_region, output, out outVal);
			return (outVal != output);
		}
		return false;
	}

	public TMP_Text outputText;

}
