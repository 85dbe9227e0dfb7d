/*
 * Runs the Mossprouts project as a timer project that mirrors the Frunbuns flow. Activation starts
 * the quest, plays a cutscene and marks the project seen, and a repair-kit deposit appears in the
 * town scene while the project is active. When the timer ends, the status becomes custom
 * "outgridWaiting". The next load of the mossprouts scene then overrides the transition, plays the
 * third cutscene and completes the project.
 */
using UnityEngine;
using UnityEngine.Events;
using TownProjects;

public class TP_EventHandler_Mossprouts : TP_EventHandler
{
    public override bool DoorAction(SceneTag leadsToScene)
    {
        // Doors to any other scene are left alone by returning false.
        if (leadsToScene != SceneTag.mossprouts)
            return false;

        switch (Status())
        {
            case TownProjectStatus.available:
                ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTaskInitiate>().Init(
                    state.id, DoorOpener_Player.lastDoorInteractedWith.transform);
                // Subscribes Begin to the initiate panel; Begin ignores calls once the project has
                // begun.
                UI_TinstleTaskInitiate.instance.action += state.Begin;
                return true;
            case TownProjectStatus.hidden:
            case TownProjectStatus.active:
            case TownProjectStatus.activeSeen:
            case TownProjectStatus.locked:
                // While unfinished, hidden or locked, the door is refused with the locked message.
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
            return QuestLibrary.Get().townProjectIndicator2_balloon_yellow;
            
        return base.CustomIndicator();
    }

    public override void OnBecomeActive()
    {
        base.OnBecomeActive();

        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().mossproutsCutscene);
        // Marking seen right after activation is what lets CanInteractWithWorldUnlock return true.
        state.MarkAsSeen();
    }

    public override void OnTimerDone()
    {
        // Switching to custom ends the per-Tick OnTimerDone calls and arms the end cutscene for
        // the next mossprouts load.
        state.Status = TownProjectStatus.custom;
        state.customStatus = "outgridWaiting";
    }

    public override bool CanInteractWithWorldUnlock()
    {
        return Status() == TownProjectStatus.activeSeen;
    }

    public override void SceneBeganLoad(SceneTag scene)
    {
        if (state.CustomStatus() == "outgridWaiting" && scene == SceneTag.mossprouts)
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
                Object.Instantiate(UnlockLibrary.Get().mossproutsRepairKit).GetComponent<DepositTest>().Init(state);
            }

            if (state.IsDone())
            {
                PositionAndSpawnFlag();
            }
        }

        //END CUTSCENE
        if (state.CustomStatus() == "outgridWaiting" && scene == SceneTag.mossprouts)
        {
            NewCutsceneSystem.StaticGO(UnlockLibrary.Get().mossproutsCutscene3);
            // Done status clears the custom marker, so the cutscene cannot replay.
            state.AbsolutelyDone();
        }

    }

    void PositionAndSpawnFlag()
    {
    }

    public override void OnDone()
    {
        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().mossproutsCutscene2);
        PositionAndSpawnFlag();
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
