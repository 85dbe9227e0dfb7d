/*
 * Controls the dance barn project around its door: entry to danceBarn is gated by status. When the
 * timer ends, the project is parked in a custom status marked dancebarn_waiting instead of being
 * finished. The next trip into danceBarn overrides the scene transition as loading begins, plays
 * the ending cutscene once loaded and forces the state done. While active, the town scene gets a
 * repair-kit deposit bound to this state.
 */
using UnityEngine;

public class TP_EventHandler_Dancebarn : TP_EventHandler
{
    /// <summary>
    /// Returns true when this handler takes over the door, by showing the initiate panel or a
    /// locked or under-construction message. Returns false to leave the door alone, which happens
    /// for done, custom and any destination other than danceBarn.
    /// </summary>
    public override bool DoorAction(SceneTag leadsToScene)
    {
        if(leadsToScene == SceneTag.danceBarn)
        {
            var status = Status();

            switch (status)
            {
                case TownProjects.TownProjectStatus.available:
                    ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTaskInitiate>().Init(state.id, DoorOpener_Player.lastDoorInteractedWith.transform);
                    UI_TinstleTaskInitiate.instance.action += state.Begin;
                    return true;
                case TownProjects.TownProjectStatus.done:
                    return false;
                case TownProjects.TownProjectStatus.custom:
                    return false;
                case TownProjects.TownProjectStatus.doneTimer:
                    DoorOpener_Player.ConstructionInProgress();
                    return true;
                default:
                    DoorOpener_Player.SeemsLocked();
                    return true;
            }
        }

        return false;
    }

    public override void OnBecomeActive()
    {
        base.OnBecomeActive();
        NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().tp_danceBarn1);
        // Fetches the dancebarn state through TownProjectState.Get, shadowing the inherited state
        // field for this call.
        TownProjectState state = TownProjectState.Get(TownProjects.TownProjectTag.dancebarn, true);
        state.MarkAsSeen(false);
    }

    public override GameObject CustomIndicator()
    {
        if (Status() == TownProjects.TownProjectStatus.custom)
            return QuestLibrary.Get().townProjectIndicator2_balloon_red;
        return base.CustomIndicator();
    }

    public override void OnTimerDone()
    {
        // While the project holds this custom status, CustomIndicator returns the red balloon
        // indicator.
        state.Status = TownProjects.TownProjectStatus.custom;
        state.customStatus = "dancebarn_waiting";
    }

    public override void SceneBeganLoad(SceneTag scene)
    {
        // Runs at load start, ahead of SceneLoaded, so the transition is overridden before the
        // danceBarn ending cutscene plays.
        if(scene == SceneTag.danceBarn && state.CustomStatus() == "dancebarn_waiting")
        {
            OverrideSceneTransitionForCutscene();
        }
    }

    public override void SceneLoaded(SceneTag scene)
    {
        if (scene == SceneTag.newBadgetown_whitebox && state.IsActive())
        {
            GameObject go = GameObject.Instantiate(UnlockLibrary.Get().dancebarnRepairkit);
            go.GetComponent<DepositTest>().Init(state);
        }

        if(scene == SceneTag.danceBarn && state.CustomStatus() == "dancebarn_waiting")
        {
            NewCutsceneSystem.StaticGO(UnlockLibrary.Get().tinstle_danceBarnEnd);
            state.AbsolutelyDone();
        }
    }

    public override void OnDone()
    {
        NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().tp_danceBarn2);
    }

    public override bool IsTimerProject()
    {
        return true;
    }

    public override bool CanInteractWithWorldUnlock()
    {
        return Status() == TownProjects.TownProjectStatus.activeSeen;
    }
}
