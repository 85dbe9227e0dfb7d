/*
 * Handles a computer terminal that opens the creature-network modal. The chain state is read in
 * Start and again every frame in Update, and CanBeInteractedWith compares it with
 * deliverServerParts. Opening the terminal normally sets the cutscene state and subscribes
 * ZoomExitComputer to the modal's action. The modal then calls it back to restore the camera and
 * player. The petition route opens the modal in its other mode without that subscription.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Computer terminal; usable only once the creature-network chain is past deliverServerParts.
/// </summary>
public class Oobnet_Interactor : MonoBehaviour, IInteractable
{
    public OobnetSignal oobnetSignal;
    /// <summary>
    /// Cached copy of the chain state. It is refreshed every frame so interaction checks stay cheap
    /// and current.
    /// </summary>
    EventChain_Oobnet.EventState gottenState;

    public Transform camStartPoint;
    public Transform camEndPoint;
    public CameraSetting zoomOobnetSetting;

    public Camera mainCamera;

    public void Start()
    {
        Debug.Log("Start called");
        gottenState = EventChain_Oobnet.GetES();
        // Past server delivery the tower is already working, so the signal particles are turned
        // off when the scene starts.
        if (gottenState > EventChain_Oobnet.EventState.deliverServerParts)
            oobnetSignal.DisableParticles();
    }

    public void Update()
    {
        gottenState = EventChain_Oobnet.GetES();
    }

    public bool CanBeInteractedWith()
    {
        return gottenState > EventChain_Oobnet.EventState.deliverServerParts;
    }

    public void DetermineAction(PlayerInteraction i)
    {
        if (i.btnPress == 0)
            i.completeAction += BrowseTheWeb;
    }

    void BrowseTheWeb(PlayerInteraction i)
    {
        StartCoroutine(ZoomCutscene());
    }

    public void BrowsePetitionSite()
    {
        StartCoroutine(ZoomCutscene(true));
    }

    void ZoomExitComputer(bool isNormal)
    {
        // A normal close fully restores normal game state and the camera. Any other close only
        // makes the player visible again.
        if (isNormal)
        {
            StartCoroutine(ExitComputer());
        }
        else //zoom out and show player again
        {
            Player.instance.BeVisible(true);
            // Each branch unsubscribes itself, so repeated visits don't stack handlers on the
            // modal's action.
            UI_OobnetModal.instance.action -= ZoomExitComputer;
        }
    }

    IEnumerator ExitComputer()
    {
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);
        CameraLerp.instance.ChangeTargetToPlayer();
        CameraLerp.instance.DefaultState();
        Player.instance.BeVisible(true);
        UI_OobnetModal.instance.action -= ZoomExitComputer;
        yield break;
    }

    /// <summary>
    /// Runs as a coroutine but finishes in its first step. Only the normal route subscribes the
    /// exit handler.
    /// </summary>
    IEnumerator ZoomCutscene(bool loadPetition = false)
    {
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene_noFrame);
        if (!loadPetition)
        {
            UI_OobnetModal oobnet = ManagerSingleton<UIManager>.I().GetPanel<UI_OobnetModal>();
            oobnet.Init(false);
            UI_OobnetModal.instance.action += ZoomExitComputer;
        }
        else
            ManagerSingleton<UIManager>.I().GetPanel<UI_OobnetModal>().Init(true);

        yield break;
    }

    #region Forced Materials
    //Dynamically loaded assets
    public string[] FetchHeaders()
    {
        return new string[0];
    }
    #endregion

    public Texture2D CaptureImage()
    {
        return null;
    }
}
