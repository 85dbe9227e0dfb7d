using UnityEngine;
using TMPro;
using Rewired;
using UnityEngine.UI;
using Prime31.ZestKit;

#if UNITY_STANDALONE
using Facepunch.Steamworks;
#endif

public class UI_HomebuddyDialog : UI_Panel, IRecordInstance {

	public static UI_HomebuddyDialog instance;

	#region IRecordInstance implementation
	public void RecordInstance()
	{
		instance = this;
	}
	#endregion

	public TMP_Text[] text;

    public RectTransform box;
    Transform originaltarget;
    CameraSetting originalsetting;
    OobletBehaviour ooblet;
    public GameObject msg;
    public AltButtonJuice2 joinBtn;
    public AltButtonJuice2 cancelBtn;
    public RectTransform container;
    public TMP_Text msg_text;
	public float offsetIfTooSad = 0;
	static TextObject joinEntourage_noRoom1;
	static TextObject joinEntourage_noRoom2;
	static TextObject joinEntourage_joinBtn;
	static TextObject cancelBtnStr;

	public static void LocalizeStrings () {
		joinEntourage_noRoom1 = TextObject.Create("UI_Misc/joinEntourage_noRoom1", "you only have room on your farm for {0} ooblets!", "");
		joinEntourage_noRoom2 = TextObject.Create("UI_Misc/joinEntourage_noRoom2", "you can't have more than {0} followbabies right now!", "");
		joinEntourage_joinBtn = TextObject.Create("UI_Misc/joinEntourage_joinBtn", "Join Followbabies", "");
		cancelBtnStr = TextObject.Create("UI_misc/cancel", "cancel", "");
	}

    public void Init(OobletBehaviour oob)
    {
    	((joinBtn).GetComponentInChildren<TMP_Text>()).text = (string)joinEntourage_joinBtn;
    	((cancelBtn).GetComponentInChildren<TMP_Text>()).text = (string)cancelBtnStr;

        ooblet = oob;
        originaltarget = CameraLerp.instance.cameraTarget;
        originalsetting = CameraLerp.instance.cameraSetting;
        CameraLerp.instance.ChangeTarget(oob.transform, false);
        CameraLerp.instance.SwitchState("cutsceneZommedInCam3");
        text[0].text = oob.Stats().oobletType.species.ToString();
        text[1].text = text[0].text;

        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene, 0f);
        Player.instance.ToggleRenderers();
        CameraLerp.instance.InstantSnapToState();
    }



    public void Yes () {
        if (JoinEntourage(ooblet.Stats())) Cancel();
    }
    public void Cancel () {
        HomeBuddy homebuddy = ooblet as HomeBuddy;
        DepositedOoblet depot = ooblet as DepositedOoblet;

        Player.instance.ToggleRenderers();

        if (homebuddy != null)
            homebuddy.state = HomeBuddy.oobstate.needTarget;
        if (depot != null)
            depot.EnterState(DepositedOoblet.State.needTarget);

        CameraLerp.instance.ChangeTarget(originaltarget, false);
        CameraLerp.instance.SwitchState(originalsetting);
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal, 0f);
        BeginClose();
    }

    public static bool JoinEntourage (OobletStats ooblet) 
    {
        bool shouldMake = ManagerSingleton<OobletManager>.I().GetPlayerOobletByStats(ooblet)  == null;


        bool success = true;
        string error = "";

        if (shouldMake && !ManagerSingleton<OobletManager>.I().RoomInPlayerOoblets())
        {
            success = false;
            error = joinEntourage_noRoom1.ToString(GraphicsLibrary.Get().HighlightRichText(ManagerSingleton<OobletManager>.I().MaxPlayerOoblets().ToString(), ""));
        }

        int maxFollowBabies = 8;

				if (success && ManagerSingleton<OobletManager>.I().NumberOfFollowBabies(false) >= maxFollowBabies)
		        {
		            success = false;
		            error = joinEntourage_noRoom2.ToString(GraphicsLibrary.Get().HighlightRichText(maxFollowBabies.ToString(), ""));
				}

        if (success)
        {
            if (shouldMake) ManagerSingleton<OobletManager>.I().MakePlayerOoblet_Existing(ooblet);
            ooblet.OC().BecomeFollowBaby().Init(true, Player.instance);
            ooblet.RemoveFromWildlands();
        }
        else
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null, 0, -1).Init(error, 4, true, true, true);
        }

        return success;
    }

    public void Update()
    {
        if (closing) return;

        InputController INPUT;
        Rewired.Player PLAYER;
        InputController.GetInputObjects(out INPUT, out PLAYER);
        if (INPUT.CancelBtn(PLAYER)) Cancel();
    }

}
