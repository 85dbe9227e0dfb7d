/*
 * Runs the player shop project as a timer project. Activation plays a cutscene and marks the
 * project seen, and a repair-kit deposit appears in the town scene while it is active. Completion
 * plays the second cutscene, and the timer end sets custom "tinstleWaiting". The next shop load
 * then plays the third cutscene and calls AbsolutelyDone.
 */
using UnityEngine;
using UnityEngine.Events;
using TownProjects;

public class TP_EventHandler_PlayerShop : TP_EventHandler
{
    public override bool DoorAction(SceneTag leadsToScene)
    {
        if (leadsToScene != SceneTag.playerShop)
            return false;

        // With no available case, available, hidden and locked projects (Status reports locked)
        // all reach default and return false.
        switch (Status())
        {
            case TownProjectStatus.active:
            case TownProjectStatus.activeSeen:
                DoorOpener_Player.SeemsLocked();
                return true;
            case TownProjectStatus.doneTimer:
                DoorOpener_Player.ConstructionInProgress();
                return true;
            case TownProjectStatus.done:
                return false;
            case TownProjectStatus.custom:
                return false;
            default:
                return false;
        }
    }

    public override GameObject CustomIndicator()
    {
        if (Status() == TownProjectStatus.custom)
            return QuestLibrary.Get().townProjectIndicator2_balloon_red;
            
        return base.CustomIndicator();
    }

    public override void OnBecomeActive()
    {
        base.OnBecomeActive();

        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().playerShopCutscene1);
        TownProjectState.Get(TownProjectTag.playerShop).MarkAsSeen();
    }

    public override void OnTimerDone()
    {
        state.Status = TownProjectStatus.custom;
        // Moving to custom stops Tick from repeating this and makes the next shop load play the
        // final cutscene.
        state.customStatus = "tinstleWaiting";
    }

    public override bool CanInteractWithWorldUnlock()
    {
        return Status() == TownProjectStatus.activeSeen;
    }

    public override void SceneBeganLoad(SceneTag scene)
    {
        if (state.CustomStatus() == "tinstleWaiting" && scene == SceneTag.playerShop)
        {
            OverrideSceneTransitionForCutscene();
        }
    }

    public override void SceneLoaded(SceneTag scene)
    {
        if (scene == SceneTag.newBadgetown_whitebox && state.IsActive())
        {
            Object.Instantiate(UnlockLibrary.Get().playerShopRepairKit).GetComponent<DepositTest>().Init(state);
        }

        if (state.CustomStatus() == "tinstleWaiting" && scene == SceneTag.playerShop)
        {
            NewCutsceneSystem.StaticGO(UnlockLibrary.Get().playerShopCutscene3);
            // Once done, CustomStatus returns an empty string, so this runs once.
            state.AbsolutelyDone();
        }

    }

    public override void OnDone()
    {
        // Unlike the other timer projects shown, completion here only plays the cutscene.
        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().playerShopCutscene2);
    }

    public override bool IsTimerProject()
    {
        return true;
    }

    public override DialogueGroup GetTalky(NPCName npc)
    {
        return null;
    }
}
