/*
 * Runs the new-game name prompt. Awake fills the headers with the prompt text. Start moves the
 * camera, opens the on-screen keyboard and hooks Dunnit to its submit action. Dunnit closes both
 * panels, stores the entered string as the player name and opens the player creator. Cancel
 * instead closes the keyboard and this panel, then fades to black and restarts the app.
 */
using TMPro;
using UnityEngine;

public class UI_SaveFileCreator2 : UI_Panel, IRecordInstance
{
	public static UI_SaveFileCreator2 instance;

	public CameraSetting cs;

	public static TextObject whatsYerName;
	public static TextObject heyThereHeader;
	public static TextObject pleaseChooseError1;
	public static TextObject pleaseChooseError2;
	public static TextObject pleaseChooseError3;

	public TMP_Text[] header;

	public void RecordInstance()
	{
		instance = this;
	}

	public static void LocalizeStrings()
	{
		whatsYerName = TextObject.Create("UI_Newgame/whatsYerName", "What's yer name buddy?? Spell it out!", "");
		heyThereHeader = TextObject.Create("UI_Newgame/heyThereHeader", "hey there, {0}!", "");
		pleaseChooseError1 = TextObject.Create("UI_Newgame/pleaseChooseError1", "please choose a hair!", "");
		pleaseChooseError2 = TextObject.Create("UI_Newgame/pleaseChooseError2", "please choose a hair colour!", "");
		pleaseChooseError3 = TextObject.Create("UI_Newgame/pleaseChooseError3", "please choose a skin tone!", "");
	}

	void Awake()
	{
		// LocalizeStrings must have run before this panel wakes, because reading the static
		// whatsYerName here would fail while it is still null.
		header[0].text = whatsYerName.ToString();
		header[1].text = header[0].text;
		header[2].text = header[0].text;
	}

	void Start()
	{
		if (CameraLerp.instance != null)
			CameraLerp.instance.SwitchState(cs);

		ManagerSingleton<UIManager>.I().GetPanel<UI_NewOnScreenKeyboard>(null, 1).Init("", false);

		// The keyboard's submitted text comes back only through this subscription to Dunnit.
		UI_NewOnScreenKeyboard.instance.action += this.Dunnit;
	}

	void Update()
	{
		if (closing)
			return;

		InputController I;
		Rewired.Player Player;

		InputController.GetInputObjects(out I, out Player);

		if (I.CancelBtn(Player))
		{
			UI_NewOnScreenKeyboard.CloseIfInstanced();

			BeginClose();
			FadeInFadeOut.I().FadeToBlack(0.5f, 0.5f, FadeInFadeOut.fademode.circle, DebugGUI.RestartApp);
		}
	}


	public void Dunnit(string output)
	{
		BeginClose(UILibrary.Get().slidingTween);

		if (UI_NewOnScreenKeyboard.instance != null)
		{
			UI_NewOnScreenKeyboard.instance.BeginClose();
		}

		InventoryManager.I().PlayerName = output;
		ManagerSingleton<UIManager>.I().GetPanel<UI_PlayerCreator>();
	}
}
