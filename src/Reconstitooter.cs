/*
 * Runs a station where the player trades Mystery Cans for random pickups. A primary press first
 * plays a cutscene while the cleanup project is active. After that, a press locks the camera and
 * player in place and, after one second, sets ready. Update then spends one can per confirm press
 * and spawns a reward at pickupHook. Cancel runs Exit, which undoes the setup. The ready flag, the
 * static PickupSpawner.useSpitCurve and the static ToolJoint flag are set on entry and cleared on
 * exit.
 */
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

public class Reconstitooter : MonoBehaviour, IInteractable
{
    public CameraSetting camSetting;
    public Transform playerHook, pickupHook;
    public string sanimation = "yay";
    /// <summary>
    /// Gates all input in Update. It turns true only after the one-second wait in
    /// BeginReconstitoot_Routine, and Exit clears it.
    /// </summary>
    public bool ready = false;
    /// <summary>
    /// Time.time of the last successful reconstitoot, used for the 0.15 s cooldown in Update.
    /// </summary>
    private float lastReconstitoot = 0;
    public void DetermineAction(PlayerInteraction i)
    {
        // Until the cleanup project has begun, no action is registered, so pressing does nothing.
        if (!TownProjectState.Get(TownProjects.TownProjectTag.legacy_cleanupTrash).HasBegun()) return;
        
        if (i.btnPress == 0)
        {
            i.completeAction += BeginReconstitoot;
        }
    }

    public bool CanBeInteractedWith()
    {
        return true;
    }

    public string[] FetchHeaders()
    {
        return new string[0];
    }

    public void BeginReconstitoot(PlayerInteraction i)
    {
        // While the project status is active, the press plays the intro cutscene and marks the
        // project seen. Reconstitooting does not start on that press, and no trash check happens.
        if (TownProjectState.Get(TownProjects.TownProjectTag.legacy_cleanupTrash).Status == TownProjects.TownProjectStatus.active)
        {
            NewCutsceneSystem.StaticGO(UnlockLibrary.Get().reconstitootCustscene);
            TownProjectState.Get(TownProjects.TownProjectTag.legacy_cleanupTrash).MarkAsSeen();
            return;
        }
        if (HasTrash())
        {
            StartCoroutine(BeginReconstitoot_Routine());
        }
        else
        {
            UIManager.I().GetPanel<UI_InfoDialog>().ShowText("You don't have any Mystery Cans to reconstitoot");
        }
    }

    IEnumerator BeginReconstitoot_Routine()
    {
        // Hides the tool and sets its static flag. Exit reverses both through YesToolJoint.
        NoToolJoint();
        
        GameManager.I().TransitionState(GameManager.GameState.cutscene, 0);
        CameraLerp.instance.ChangeTarget(transform);
        CameraLerp.instance.SwitchState(camSetting);
        CameraLerp.instance.InstantSnapToState();
        Player.instance.navMeshAgent.isStopped = !false;
        Player.instance.transform.position = playerHook.position;
        Player.instance.transform.rotation = playerHook.rotation;
        yield return new WaitForSeconds(1);
        ready = true;
        // Stays on for the whole session; only Exit turns it back off.
        PickupSpawner.useSpitCurve = true;
        UIManager.I().GetPanel<UI_ReconstitootTooltip>();
    }

    bool HasTrash()
    {
        return InventoryManager.PlayerInv().HasItem(FullItemLibrary.Get().GetItem("TrashItem"), 1);
    }

    void Update()
    {
        if (!ready) return;
        // Cooldown example: after a can at 10.00 s, presses before 10.15 s are ignored. Open junk
        // or info dialogs also block input.
        if (Time.time < lastReconstitoot+0.15f) return;
        if (UI_JunkGet_Simple.instance != null || UI_InfoDialog.instance != null) return;
        InputController.GetInputObjects(out InputController scriptRef, out Rewired.Player systemPlayer);
        if (scriptRef.ClickOrConfirm(systemPlayer))
        {
            // With no cans left, the mode stays open and the timestamp is not updated, so the next
            // press checks again at once.
            if (!HasTrash())
            {     
                UIManager.I().GetPanel<UI_InfoDialog>().ShowText("You don't have any more Mystery Cans to reconstitoot!");
                return;
            }
            Reconstitoot();
            lastReconstitoot = Time.time;
        }
        
        if (scriptRef.CancelBtn(systemPlayer))
        {
            Exit();
        }
    }

    /// <summary>
    /// Undoes the setup from BeginReconstitoot_Routine: clears the spit curve and ready, returns to
    /// normal state, and resets the camera to the player. It then shows the tool and closes the
    /// tooltip if one is open.
    /// </summary>
    void Exit()
    {
        PickupSpawner.useSpitCurve = false;
        ready = false;
        GameManager.I().TransitionState(GameManager.GameState.normal, 0);
        CameraLerp.instance.DefaultState();
        CameraLerp.instance.ChangeTargetToPlayer();
        CameraLerp.instance.InstantSnapToState();
        YesToolJoint();
        if (UI_ReconstitootTooltip.instance != null)
        {
            UI_ReconstitootTooltip.instance.BeginClose();
        }
    }

    void YesToolJoint()
    {
        ToolJoint.disableToolForNow_forAnimationStuff = false;
        Player.instance.GetComponentInChildren<ToolJoint>().ShowTool();
    }

    void NoToolJoint()
    {
        ToolJoint.disableToolForNow_forAnimationStuff = true;
        Player.instance.GetComponentInChildren<ToolJoint>().HideTool();
    }

    /// <summary>
    /// Consumes exactly one TrashItem, plays the sound, animation and statistic, and then rolls for
    /// the reward.
    /// </summary>
    void Reconstitoot()
    {
        AudioManager.I().PlaySequence(AudioLibrary.Get().reconstitoot);
        InventoryManager.PlayerInv().ConsumeThis(FullItemLibrary.Get().GetItem("TrashItem"), 1);
        HelperMonkey.I().PopThis(transform, true);
        UI_ReconstitootTooltip.Boop();

        FindObjectOfType<PlayerAnimator>().PlayClip(sanimation);
        
        Stats.Statistics.I().LogAction(Stats.ActionType.reconstitootedACan);
        // Two separate rolls. If the first succeeds, the reward is gummies. If it fails, a second
        // roll chooses a nurny. The token comes only when both rolls fail.
        if (HelperMonkey.PercentBasedChance(77, 100))
        {
            GiveGummy();
        }
        else if (HelperMonkey.PercentBasedChance(85, 100))
        {
            GiveNurny();
        }
        else
        {
            GiveToken();
        }
    }

    
    void GiveToken()
    {
        PickupSpawner.I().ItemExplosion_New(FullItemLibrary.Get().GetItem("GotsaponToken"), 1, pickupHook.position, 0.55f, SceneTag.notApplicable);
    }

    void GiveGummy()
    {
        PickupSpawner.I().ItemExplosion_New(FullItemLibrary.Get().GetItem("GummiesItem"), 1, pickupHook.position, 0.55f, SceneTag.notApplicable);
    }
    
    void GiveNurny()
    {
        PickupSpawner.I().ItemExplosion_New(FullItemLibrary.Get().GetItem("nurny"), 1, pickupHook.position, 0.55f, SceneTag.notApplicable);
    }
}
