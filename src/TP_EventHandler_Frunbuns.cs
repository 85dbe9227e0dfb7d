/*
 * Runs the Frunbuns clubhouse project as a timer project. Starting plays the first cutscene and
 * marks the project seen. While it is active, a repair-kit deposit is spawned in the town scene,
 * and completing it plays the second cutscene and places a flag. When the timer ends, the project
 * waits in custom status "meldaWaiting", and the next clubhouse load overrides the transition,
 * plays the third cutscene and finishes it for good.
 */
using UnityEngine;
using UnityEngine.Events;
using TownProjects;

public class TP_EventHandler_Frunbuns : TP_EventHandler
{
    public override bool DoorAction(SceneTag leadsToScene)
    {
        // Only the clubhouse door is handled here; true means this handler has already responded.
        if (leadsToScene != SceneTag.frunbunsClubhouse)
            return false;

        switch (Status())
        {
            case TownProjectStatus.available:
                ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTaskInitiate>().Init(
                    state.id, DoorOpener_Player.lastDoorInteractedWith.transform);
                // Begin runs when the panel's action fires, and its HasBegun guard keeps a repeat
                // from restarting the project.
                UI_TinstleTaskInitiate.instance.action += state.Begin;
                return true;
            case TownProjectStatus.hidden:
            case TownProjectStatus.active:
            case TownProjectStatus.activeSeen:
            case TownProjectStatus.locked:
                // Unstarted-but-hidden, locked and in-progress projects all keep the door shut.
                DoorOpener_Player.SeemsLocked();
                return true;
            case TownProjectStatus.doneTimer:
                DoorOpener_Player.ConstructionInProgress();
                return true;
            case TownProjectStatus.done:
                // Done, custom and unknown statuses leave the door to its normal behaviour.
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
            return QuestLibrary.Get().townProjectIndicator2_balloon_pink;
            
        return base.CustomIndicator();
    }

    public override void OnBecomeActive()
    {
        base.OnBecomeActive();

        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().frunbunsCutscene1);
        // Moves active to activeSeen, which CanInteractWithWorldUnlock requires.
        TownProjectState.Get(TownProjectTag.frunbuns).MarkAsSeen();
    }

    public override void OnTimerDone()
    {
        // Leaving doneTimer stops Tick from calling this again, and the marker string makes the
        // next clubhouse load run the end cutscene.
        state.Status = TownProjectStatus.custom;
        state.customStatus = "meldaWaiting";
    }

    public override bool CanInteractWithWorldUnlock()
    {
        return Status() == TownProjectStatus.activeSeen;
    }

    public override void SceneBeganLoad(SceneTag scene)
    {
        if (state.CustomStatus() == "meldaWaiting" && scene == SceneTag.frunbunsClubhouse)
        {
            OverrideSceneTransitionForCutscene();
        }
    }
    
    public override void SceneLoaded(SceneTag scene)
    {
        if (scene == SceneTag.newBadgetown_whitebox)
        {
            if (state.IsActive())
            {
                Object.Instantiate(UnlockLibrary.Get().frunbunsRepairKit2).GetComponent<DepositTest>().Init(state);
            }

            if (state.IsDone())
            {
                Object.Instantiate(UnlockLibrary.Get().frunbunsFlag);
            }
        }
        
        //END CUTSCENE
        if (state.CustomStatus() == "meldaWaiting" && scene == SceneTag.frunbunsClubhouse)
        {
            NewCutsceneSystem.StaticGO(UnlockLibrary.Get().frunbunsCutscene3);
            // AbsolutelyDone sets the status to done, so CustomStatus stops matching and this
            // cutscene plays only once.
            state.AbsolutelyDone();
        }
    }

    public override void OnDone()
    {
        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().frunbunsCutscene2);
        Object.Instantiate(UnlockLibrary.Get().frunbunsFlag);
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
