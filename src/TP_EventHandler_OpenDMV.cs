/*
 * Runs the DMV project, which finishes immediately rather than through a timer. Activation plays
 * the first cutscene and spawns the repair-kit deposit when that cutscene ends, and the kit is
 * spawned again on each townhall load while the project is active. On completion, the second
 * cutscene plays, then GoIntoOffice loads the office with playingEndCutscene set. This makes
 * SceneBeganLoad override the transition and SceneLoaded play the third cutscene. A finished
 * project also sets the oobmobile licence day.
 */
using UnityEngine;
using UnityEngine.Events;
using TownProjects;

public class TP_EventHandler_OpenDMV : TP_EventHandler
{
    /// <summary>
    /// Held only by this handler object, not in the saved TownProjectState.
    /// </summary>
    bool playingEndCutscene;

    public void PostInit()
    {
        RefreshOobmobileAvailablity();
    }

    public void RefreshOobmobileAvailablity()
    {
        if (state.IsDone())
        {
            // Only a value of 0 or -1 is replaced, and a day already set is kept. For example, on
            // day 12 licences become available on day 13.
            int d = ManagerSingleton<QuestManager>.I().licensesAvailableOnDay;
            if (d == 0 || d == -1)
            {
                ManagerSingleton<QuestManager>.I().licensesAvailableOnDay = ServiceSingleton<GameManager>.I().day + 1;
            }
        }
    }

    public static void SendOobmobileMail()
    {
        try
        {
            // Sends the mail at most once; failures are logged instead of propagating to the
            // caller.
            if (!QuestLibrary.Get().oobmobileMail.EverSent())
                QuestLibrary.Get().oobmobileMail.Send(NPCName.zuffle, -1);
        }
        catch (System.Exception ex)
        {
            Debug.LogError(ex + "\nerror - couldn't send dmv mail");
        }
    }

    public override bool DoorAction(SceneTag leadsToScene)
    {
        if (leadsToScene != SceneTag.dmvOffice)
            return false;

        switch (Status())
        {
            case TownProjectStatus.available:
                ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTaskInitiate>().Init(
                    state.id, DoorOpener_Player.lastDoorInteractedWith.transform);
                UI_TinstleTaskInitiate.instance.action += state.Begin;
                return true;
            case TownProjectStatus.hidden:
            case TownProjectStatus.active:
            case TownProjectStatus.activeSeen:
            case TownProjectStatus.locked:
                DoorOpener_Player.SeemsLocked();
                return true;
            case TownProjectStatus.doneTimer:
            case TownProjectStatus.done:
            case TownProjectStatus.custom:
                // Any finished state leaves the office door to its normal behaviour, with no
                // construction message.
                return false;
            default:
                return false;
        }
    }

    public override void OnBecomeActive()
    {
        base.OnBecomeActive();

        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().openDMVCutscene1);
        TownProjectState.Get(TownProjectTag.openTheDmv).MarkAsSeen();
        // The kit appears as the cutscene ends, before its fade.
        NewCutsceneSystem.instance.endAction_beforeFade += InstanceRepairKit;        
    }

    private void InstanceRepairKit()
    {
        UnityEngine.Object.Instantiate(UnlockLibrary.Get().openDmvRepairKit).GetComponent<DepositTest>().Init(state);
    }

    public override bool CanInteractWithWorldUnlock()
    {
        return Status() == TownProjectStatus.activeSeen;
    }

    public override void SceneLoaded(SceneTag scene)
    {
        if (scene == SceneTag.townhall && state.IsActive())
        {
            InstanceRepairKit();
        }

        if (scene == SceneTag.dmvOffice)
        {
            if (playingEndCutscene)
            {
                NewCutsceneSystem.StaticGO(UnlockLibrary.Get().openDMVCutscene3);
                // Cleared so that later office visits play no cutscene.
                playingEndCutscene = false;
            }
        }
    }

    public override void SceneBeganLoad(SceneTag scene)
    {
        if (scene == SceneTag.dmvOffice && playingEndCutscene)
        {
            OverrideSceneTransitionForCutscene();
        }
    }

    public override void OnDone()
    {
        EndCutscene();
        // BeDone has already set the status to done before OnDone, so the licence day check passes
        // here.
        RefreshOobmobileAvailablity();
    }

    public void EndCutscene()
    {
        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().openDMVCutscene2);
        // The office load waits until this cutscene ends, just before its fade.
        NewCutsceneSystem.instance.endAction_beforeFade += GoIntoOffice;
    }

    public void GoIntoOffice()
    {
        Debug.Log("going into office");
        ServiceSingleton<GameManager>.I().sceneTransition = new SceneTransition(SceneTag.dmvOffice, 1f, 1f, SceneTransition.TravelMode.simplestWalk);
        ServiceSingleton<GameManager>.I().BeginLoadScene();
        // Set after the load begins; SceneBeganLoad and SceneLoaded for the office then read it.
        playingEndCutscene = true;
    }
}
