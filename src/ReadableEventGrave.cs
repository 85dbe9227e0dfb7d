/*
 * Handles a grave's inscription. Reading it shows the raw text in the info dialog, moves the
 * camera to the reading view and enters dialogue state. If the Halloween chain is waiting at
 * readingGrave, reading moves it to isActive.
 */
using UnityEngine;

public class ReadableEventGrave : MonoBehaviour, IInteractable
{
    public Transform cameraHook;

    [TextArea(3, 3)]
    public string textToRead = "goobygabby";

    public void DetermineAction(PlayerInteraction i)
    {
        if (i.btnPress == 0)
        {
            i.completeAction += LookAtSign;
        }
    }

    public void LookAtSign(PlayerInteraction i)
    {
        // Reading is ignored during dialogue or while an info dialog is already open, so two
        // dialogs can't be stacked.
        if (ServiceSingleton<GameManager>.I().currentState == GameManager.GameState.dialogue) 
            return;
        else if (UI_InfoDialog.instance != null)
            return;

        // The dialog is told to restore the default camera and normal game mode on close, because
        // this method changes both.
        ManagerSingleton<UIManager>.I().GetPanel<UI_InfoDialog>().ShowText(textToRead, forceRebuild: false).onClose_defaultCameraState = true;
        UI_InfoDialog.instance.onClose_normalGameMode = true;
        CameraLerp.instance.ChangeTarget(cameraHook);
        CameraLerp.instance.SwitchState("readingASign");
        // The two opposite Zoom calls bracket the instant snap to the reading camera.
        CameraLerp.instance.Zoom(-1f, true);
        CameraLerp.instance.InstantSnapToState();
        CameraLerp.instance.Zoom(1f, true);
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.dialogue);

        var ec = EventChain_HalloweenEvent.instance;
        if (ec && ec.GetES() == EventChain_HalloweenEvent.EventState.readingGrave)
        {
            ec.SetES(EventChain_HalloweenEvent.EventState.isActive);
        }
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
}
