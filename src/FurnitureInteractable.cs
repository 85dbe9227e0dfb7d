/*
 * Lets the player sit on furniture and stand up again with the cancel button. Sit starts
 * BeginSit_Routine only when neither the sit nor the stand coroutine is running; the routine
 * disables movement, moves from the normal state to a frameless cutscene, opens the sitting panel,
 * optionally changes camera, then lerps the player onto SitSpot over the BeginSit clip's length.
 * Once seated, Update watches for cancel and calls StopSitting, whose coroutine plays EndSit,
 * waits its length, restores control, places the player at StandSpot and resets the camera. The
 * two stored coroutine references act as locks against overlapping sit and stand sequences.
 */
using System.Collections;
using UnityEngine;
using Rewired;

public class FurnitureInteractable : MonoBehaviour, IInteractable, IStandHelper
{
    public AnimationClip BeginSit;
    public PlayerAnimationLibrary.AnimationIdleHolder Idle;
    public AnimationClip EndSit;
    public Transform SitSpot;
    public Transform StandSpot;

    public delegate void SitEnd();
    public event SitEnd OnEndSit;
    public event System.Action<PlayerInteraction> OnInteractedWithSuccess;

    /// <summary>
    /// Rates per second: 1/30 energy, about 0.033, and 10 stamina.
    /// </summary>
    public const float energyPerSecond = 1f / 30f;
    public const float staminaPerSecond = 10;

    public const bool sittingEnergyEnabled = false;

    [TooltipAttribute("Optional")]
    public CameraSetting cameraSetting;
    [TooltipAttribute("Optional")]
    public Transform cameraTarget;

    /// <summary>
    /// True from the start of sitting until ExitSittingState finishes; Update ignores input while
    /// it is false.
    /// </summary>
    private bool mIsBeingUsed;
    private IEnumerator mIESit;
    private IEnumerator mIEStandUp;

    public bool CanBeInteractedWith()
    {
        return true;
    }

    public void DetermineAction(PlayerInteraction i)
    {

        if (i.btnPress == 0)
        {
            i.completeAction += Sit;
        }
    }

    void Sit(PlayerInteraction i)
    {
        // Ignores a new sit while either sequence is still running.
        if (mIESit != null || mIEStandUp != null)
        {
            return;
        }


        if (OnInteractedWithSuccess != null)
        {
            OnInteractedWithSuccess(i);
        }

        mIESit = BeginSit_Routine();
        StartCoroutine(mIESit);
    }
    public string[] FetchHeaders()
    {

        return new string[] { };
    }

    #region StandHelper

    public NumberLibrary.MinMax GetStandDistance()
    {
        return new NumberLibrary.MinMax(0, 1);
    }

    public PlayerInteraction.StandRequirement GetStandRequirement()
    {
        return PlayerInteraction.StandRequirement.range;
    }
    #endregion

    IEnumerator BeginSit_Routine()
    {
        PlayerAnimator.sleepinessAllowed = true;
        Player.instance.DisableForBeingMovedInCode();

        // The state is only changed from normal; Update honours cancel only in cutscene_noFrame,
        // so sitting down from any other state leaves cancel inactive until that state is entered.
        if (ServiceSingleton<GameManager>.I().currentState == GameManager.GameState.normal)
        {
            //slightly lighter transition if we are in normal
            ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene_noFrame, 0);
        }

        ManagerSingleton<UIManager>.I().GetPanel<UI_Sitting>();




        mIsBeingUsed = true;


        if (cameraSetting != null)
        {
            //SIMPLE CAMERA SWITCH
            CameraLerp.instance.cameraSetting = cameraSetting;
        }

        if (cameraTarget != null)
        {
            CameraLerp.instance.ChangeTarget(cameraTarget);
        }



        yield return StartCoroutine(SittingLerp());
        //sitting
        Player.instance.PA().OverrideIdleAnimation(Idle);


        //final pos of player
        Transform playerT = Player.instance.transform;
        playerT.position = SitSpot.position;
        playerT.rotation = SitSpot.rotation;
        // Clearing mIESit here is what lets Update accept cancel.
        mIESit = null;

        yield return null;

    }


    IEnumerator SittingLerp()
    {
        Player.instance.PA().QuickPlayClip(BeginSit, true);

        //pict the beginning and end points for the lerp
        Transform playerTransform = Player.instance.transform;

        Vector3 startPosition = playerTransform.position;
        Quaternion startRotation = playerTransform.rotation;

        Vector3 finalPosition = SitSpot.position;
        Quaternion finalRotation = SitSpot.rotation;

        float clipLength = BeginSit.length;
        float t = 0;

        //begin the loop, t stands for the completeness of the lerp which will be between 0 and 1
        while (t <= 1)
        {
            // t advances by the frame's share of the clip; e.g. a 0.5 s clip at 60 fps adds about
            // 0.033 per frame and passes 1 after about 30 frames. Lerp clamps t above 1, and the
            // snap after the loop lands exactly on SitSpot; a zero-length clip makes t infinite
            // and ends the loop after one frame.
            t += Time.deltaTime / clipLength;
            // lerp the transform.

            playerTransform.rotation = Quaternion.Lerp(startRotation, finalRotation, t);
            playerTransform.position = Vector3.Lerp(startPosition, finalPosition, t);

            yield return null;
        }
        playerTransform.position = finalPosition;
        playerTransform.rotation = finalRotation;
    }

    #region End Sitting
    void Update()
    {
        if (!mIsBeingUsed)
        {
            return;
        }
        InputController.GetInputObjects(out InputController control, out Rewired.Player rPlayer);
        if (control.CancelBtn(rPlayer)
            && mIESit == null
            && mIEStandUp == null
            && ServiceSingleton<GameManager>.instance.currentState == GameManager.GameState.cutscene_noFrame
            )
        {
            StopSitting();
        }
    }
    /// <summary>
    /// Public, so other code can end sitting directly; OnEndSit fires as soon as the stand
    /// coroutine starts, before the EndSit clip has played.
    /// </summary>
    public void StopSitting()
    {

        mIEStandUp = ExitSittingState();
        StartCoroutine(mIEStandUp);

        if (OnEndSit != null)
        {
            OnEndSit();
        }

    }

    IEnumerator ExitSittingState()
    {
        Player.instance.PA().QuickPlayClip(EndSit, true);
        yield return new WaitForSeconds(EndSit.length);

        PlayerAnimator.sleepinessAllowed = true;

        ServiceSingleton<GameManager>.I().GoToNormalState();
        Player.instance.ResumePlayerControl();
        //show tool
        Player.instance.PA().OverrideIdleAnimation(PlayerAnimationLibrary.Get().playerIdles[0]);

        Player.instance.transform.position = StandSpot.position;
        Player.instance.transform.rotation = StandSpot.rotation;
        UI_Sitting.CloseIfInstanced();

        CameraLerp.instance.DefaultState();
        CameraLerp.instance.ChangeTarget(Player.instance.transform);


        // Released last, after the player is back at StandSpot, so Sit and Update stay blocked for
        // the whole exit.
        mIsBeingUsed = false;
        mIEStandUp = null;
    }




    #endregion

}
