/*
 * Starts a fishing scene on interaction, provided the inventory holds at least one bait cell;
 * otherwise an error tip is shown. The start coroutine hides the tool, parents a rod to the right
 * hand, switches to a cutscene with the first fishing camera, places the player at playerHook,
 * waits one second, opens the fishing panel and sets ready. While ready, Update lets the cancel
 * button call ExitFishing, which removes the rod, restores the tool and default idle, and closes
 * the fishing panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;

public class FishingSpot : MonoBehaviour, IInteractable
{
    public Transform playerHook;

    bool ready;


    public GameObject rodPrefab;
    GameObject instancedRod;



    public void DetermineAction(PlayerInteraction i)
    {

        if (i.btnPress == 0)
        {
            i.completeAction += BeginSeaDangle;
        }
    }

    public void Awake()
    {
        // Finds scene objects by name, so the bobber and ripples start hidden and stopped whenever
        // a spot wakes.
        GameObject.Find("bobb").GetComponent<MeshRenderer>().enabled = false;
        GameObject.Find("ripples").GetComponent<ParticleSystem>().Stop();
    }


    public bool CanBeInteractedWith()
    {

        return true;
    }

    public string[] FetchHeaders()
    {

        return new string[] { };
    }


    public void BeginSeaDangle(PlayerInteraction i)
    {
        if (!PlayerHasBait())
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(
                UI_ErrorTip.dontHaveBait.ToString(),
                -1,
                playGenericSound: true,
                doShake: true);
            return;
        }
        StartCoroutine(BeginFishing_Routine());

    }

    public bool PlayerHasBait()
    {



        List<InventoryCell> baits = InventoryManager.PlayerInv().GetFilteredCells(UI_Fishing.IsBait);

        // One filtered bait cell is enough; the quantity inside the cell is not checked.
        return baits.Count >= 1;
    }
    IEnumerator BeginFishing_Routine()
    {

        ToolJoint.Get().Cutscene_NoTool(true);

        //make rod
        instancedRod = GameObject.Instantiate(rodPrefab, Player.instance.rightHand);


        Player.instance.PA().OverrideIdleAnimation(PlayerAnimationLibrary.Get().playerIdles[10]);

        //transition cutscene
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene, 0);


        //snap camera to first stage
        CameraLerp.instance.ChangeTarget(transform);
        CameraLerp.instance.SwitchState(GraphicsLibrary.Get().FishingCams()[0]);
        CameraLerp.instance.InstantSnapToState();

        //set player pos to spot
        Player.instance.navMeshAgent.isStopped = true;
        // The nav agent is halted before the player is placed on the hook transform.
        Player.instance.transform.position = playerHook.position;
        Player.instance.transform.rotation = playerHook.rotation;




        // ready stays false during this delay, so Update does not read UI_Fishing.instance until
        // after the panel has been requested.
        yield return new WaitForSeconds(1);

        ManagerSingleton<UIManager>.I().GetPanel<UI_Fishing>();
        ready = true;
    }

    void ExitFishing()
    {
        if (instancedRod != null)
        {
            GameObject.Destroy(instancedRod);
            instancedRod = null;
        }

        ToolJoint.Get().Cutscene_NoTool(false);

        NewReconstitooter.Exit();

        UI_Fishing.CloseIfInstanced();
        ready = false;

        Player.instance.PA().OverrideIdleAnimation(PlayerAnimationLibrary.Get().playerIdles[0]);
    }


    void Update()
    {
        if (ready == false)
        {
            return;
        }

        //cancel button is only way to exit early..
        if (UI_Fishing.instance.state != UI_Fishing.State.fishing)
        {
            InputController.GetInputObjects(out InputController control, out Rewired.Player rPlayer);
            if (control.CancelBtn(rPlayer))
            {
                ExitFishing();
            }
        }
    }

}
