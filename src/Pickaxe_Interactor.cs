/*
 * Handles mining with the pickaxe. BeginMine_Routine swaps the world pickaxe for one in the
 * player's hand, locks the camera and the player at the mine, and after one second sets ready.
 * From then on, Update turns clicks into a clink animation and turns cancel into ExitMiningState,
 * which undoes each of those changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Pickaxe_Interactor : MonoBehaviour, IInteractable
{
    /// <summary>
    /// Set in Awake, so the last pickaxe to wake up is the one held here.
    /// </summary>
    public static Pickaxe_Interactor instance;

    GameObject instancedPickaxe;
    public GameObject pickaxePrefab;
    public Transform playerHook;
    bool ready;
    public MeshRenderer worldPickaxe;

    public Transform dropPosition;
    public Transform particlePosition;

    public void Awake()
    {
        instance = this;
    }
    #region IInteractable
    public bool CanBeInteractedWith()
    {
        return true;
    }

    public void DetermineAction(PlayerInteraction i)
    {
        // Mining is offered only when the energy-depletion toggle is on and the ten-minute loop
        // feature is off.
        if (i.btnPress == 0 && SystemToggle.Get().energyDeplete && !ServiceSingleton<GameManager>.I().specialFeature_tenMinuteLoop)
            i.completeAction += BeginMine;
    }
    #endregion

    void BeginMine(PlayerInteraction i)
    {
        StartCoroutine(BeginMine_Routine());
    }

    #region Forced Materials
    //Dynamically loaded assets
    public string[] FetchHeaders()
    {
        return new string[0];
    }
    #endregion

    IEnumerator BeginMine_Routine()
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_MiningUI>();
        PlayerAnimator.sleepinessAllowed = false;
        worldPickaxe.enabled = false;
        ToolJoint.Get().Cutscene_NoTool(true);
        instancedPickaxe = Instantiate(pickaxePrefab, Player.instance.rightHand);
        // The idle at index 10 is used while mining. ExitMiningState sets it back to index 0.
        Player.instance.PA().OverrideIdleAnimation(PlayerAnimationLibrary.Get().playerIdles[10]);

        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene_noFrame);

        CameraLerp.instance.ChangeTarget(transform);
        CameraLerp.instance.SwitchState(GraphicsLibrary.Get().miningCam);
        CameraLerp.instance.InstantSnapToState();

        // The player's agent is stopped before the move so that the agent doesn't steer the player
        // away from playerHook.
        Player.instance.navMeshAgent.isStopped = true;
        Player.instance.transform.position = playerHook.position;
        Player.instance.transform.rotation = playerHook.rotation;

        // The one-second wait keeps Update from reacting to the same press that started mining.
        yield return new WaitForSeconds(1f);

        ready = true;
    }

    void ExitMiningState()
    {
        PlayerAnimator.sleepinessAllowed = true;
        worldPickaxe.enabled = true;
        ServiceSingleton<GameManager>.I().GoToNormalState();
        CameraLerp.InstantDefault();
        ready = false;
        ToolJoint.Get().Cutscene_NoTool(false);
        Player.instance.PA().OverrideIdleAnimation(PlayerAnimationLibrary.Get().playerIdles[0]);

        if (instancedPickaxe != null)
            Destroy(instancedPickaxe);

        UI_MiningUI.CloseIfInstanced();
    }

    public bool RecentlyClicked()
    {
        // Unscaled time is used, so the half-second window still works when the time scale is
        // changed.
        return Time.unscaledTime - lastClick < .5f;
    }

    float lastPerform;
    float lastClick;
    void Update()
    {
        if (!ready)
            return;
        InputController.GetInputObjects(out InputController ic, out Rewired.Player p);
        if (ic.ClickOrConfirm(p))
        {
            // With energy under 5, the click shows an error and returns. That skips the cancel
            // check for that frame.
            if (NotEnoughEnergy())
            {
                ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(UI_ShopCheckout.notEnoughEnergy.ToString());
                return;
            }
            lastClick = Time.unscaledTime;
        }
        if (RecentlyClicked())
        {
            // Clinks are limited to one per second while clicks keep coming. For example, clicks
            // at 10.0 and 10.4 give one clink at 10.0, and the window closes at 10.9 before 11.0
            // is reached, so no second clink plays.
            if (Time.unscaledTime >= lastPerform + 1f)
            {
                lastPerform = Time.unscaledTime;
                Player.instance.PA().PlayClip("Pickaxe_Clink", 1f);
            }
        }

        if (ic.CancelBtn(p))
            ExitMiningState();
    }
    bool NotEnoughEnergy()
    {
        return ManagerSingleton<InventoryManager>.I().currentPlayerEnergy < 5f;
    }
}
