/*
 * Handles a readable sign. Awake builds a localized text object from the sign's text. Reading it
 * shows that text, optionally hides the player until the dialog's action fires, moves the camera
 * to either the reading view or an override setting, and enters dialogue state. The stand helper
 * decides whether the player walks up to it first.
 */
using UnityEngine;

public class ReadableSign : MonoBehaviour, IInteractable, IStandHelper
{
    public Transform cameraHook;

    [TextArea(3, 3)]
    public string textToRead = "goobygabby";

    TextObject textToRead_localized;
    public bool dontWalkToMe;

    public bool hidePlayer = true;

    public CameraSetting overrideCameraIfApplicable;

    public void Awake()
    {
        // The localization key is built from the camel-cased text only while the game is running.
        // Otherwise a fixed "ignoreMe" key is used.
        if (ServiceSingleton<GameManager>.instance != null && ServiceSingleton<GameManager>.instance.gameRunning)
            textToRead_localized = TextObject.Create("UI_SignsAndReadables/ReadableSign_" + TextObject.GeneratedAddress_CamelCase(textToRead), textToRead);
        else
            textToRead_localized = TextObject.Create("ignoreMe", textToRead);
    }

    public void DetermineAction(PlayerInteraction i)
    {
        if (i.btnPress == 0)
        {
            i.completeAction += LookAtSign;
        }
    }

    public void LookAtSign(PlayerInteraction i)
    {
        if (ServiceSingleton<GameManager>.I().currentState == GameManager.GameState.dialogue)
            return;
        else if (UI_InfoDialog.instance != null)
            return;

        ManagerSingleton<UIManager>.I().GetPanel<UI_InfoDialog>().ShowText(textToRead_localized, forceRebuild: false).
            onClose_defaultCameraState = true;
        if (hidePlayer)
        {
            Player.instance.BeVisible(false);
            // UnhidePlayer is tied to the dialog's action and removes itself, so the player
            // reappears once per reading.
            UI_InfoDialog.instance.action += UnhidePlayer;
        }
        UI_InfoDialog.instance.onClose_normalGameMode = true;
        CameraLerp.instance.ChangeTarget(cameraHook);

        // Without an override, the shared reading camera is used. With one, the camera switches
        // straight to the override setting at cameraHook.
        if(overrideCameraIfApplicable == null)
        {
            CameraLerp.instance.SwitchState("readingASign");
            CameraLerp.instance.Zoom(-1f, true);
            CameraLerp.instance.InstantSnapToState();
            CameraLerp.instance.Zoom(1f, true);
        }
        else
        {
            CameraLerp.InstantSwitch(cameraHook, overrideCameraIfApplicable);
        }
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.dialogue);
    }

    public bool CanBeInteractedWith()
    {
        return true;
    }
    #region Forced Materials
    //Dynamically loaded assets
    public string[] FetchHeaders()
    {
        return new string[0];
    }
    #endregion

    void UnhidePlayer()
    {
        Player.instance.BeVisible(true);
        UI_InfoDialog.instance.action -= UnhidePlayer;
    }

    public NumberLibrary.MinMax GetStandDistance()
    {
        return new NumberLibrary.MinMax(1, 1);
    }

    public PlayerInteraction.StandRequirement GetStandRequirement()
    {
        // On PC, the player never walks to the sign. On other builds, the player walks to exactly
        // one unit away unless dontWalkToMe is set.
        if (BuildProperties.pc)
            return PlayerInteraction.StandRequirement.none; //would be none for PC
        else return dontWalkToMe ? PlayerInteraction.StandRequirement.none : PlayerInteraction.StandRequirement.specifyDistance;
    }
}
