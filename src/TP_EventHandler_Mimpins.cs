/*
 * Runs the Mimpins project, gated at the mimpins door and finished in two stages. While it is
 * active the town scene gets a fix-up kit deposit. When the timer ends, a custom status marked
 * videonWaiting is set. The next entry into mimpins overrides the transition at load start, plays
 * the inside cutscene and forces the state done. While the status is custom, CustomIndicator
 * returns the purple balloon indicator.
 */
using UnityEngine;

public class TP_EventHandler_Mimpins : TP_EventHandler
{
    public override void SceneLoaded(SceneTag scene)
    {
        if(state.IsActive() && scene == SceneTag.newBadgetown_whitebox)
        {
            GameObject kit = GameObject.Instantiate(UnlockLibrary.Get().mimpinsFixup);
            DepositTest dp = kit.GetComponent<DepositTest>();
            dp.Init(state);
        }

        // Checked on every scene load, but only a load of mimpins while the marker is set ends the
        // project.
        if(state.CustomStatus() == "videonWaiting" && scene == SceneTag.mimpins)
        {
            NewCutsceneSystem.StaticGO(UnlockLibrary.Get().mimpins_inside);
            state.AbsolutelyDone();
        }
    }

    public override GameObject CustomIndicator()
    {
        if (Status() == TownProjects.TownProjectStatus.custom)
            return QuestLibrary.Get().townProjectIndicator2_balloon_purple;
        return base.CustomIndicator();
    }

    public override void SceneBeganLoad(SceneTag scene)
    {
        if (state.CustomStatus() == "videonWaiting" && scene == SceneTag.mimpins)
        {
            OverrideSceneTransitionForCutscene();
        }
    }

    public override bool CanInteractWithWorldUnlock()
    {
        return Status() == TownProjects.TownProjectStatus.activeSeen;
    }

    public override void OnTimerDone()
    {
        state.Status = TownProjects.TownProjectStatus.custom;
        state.customStatus = "videonWaiting";
    }

    /// <summary>
    /// Returns true when the handler takes the door: the initiate panel when available, the locked
    /// message for hidden, locked, active and activeSeen, and the construction message during
    /// doneTimer. Done, custom and any other status return false, leaving the door to its own
    /// handling, which is how the custom stage reaches mimpins.
    /// </summary>
    public override bool DoorAction(SceneTag leadsToScene)
    {
        if (leadsToScene != SceneTag.mimpins)
            return false;

        var status = Status();

        switch (status)
        {
            case TownProjects.TownProjectStatus.available:
                ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTaskInitiate>().Init(state.id, DoorOpener_Player.lastDoorInteractedWith.transform);
                UI_TinstleTaskInitiate.instance.action += state.Begin;
                return true;
            case TownProjects.TownProjectStatus.hidden:
            case TownProjects.TownProjectStatus.locked:
            case TownProjects.TownProjectStatus.active:
            case TownProjects.TownProjectStatus.activeSeen:
                DoorOpener_Player.SeemsLocked();
                return true;
            case TownProjects.TownProjectStatus.doneTimer:
                DoorOpener_Player.ConstructionInProgress();
                return true;
            case TownProjects.TownProjectStatus.done:
            case TownProjects.TownProjectStatus.custom:
                return false;
            default:
                return false;
        }
    }

    public override void OnBecomeActive()
    {
        base.OnBecomeActive();
        NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().mimpinsCutscene1);
        // The mimpins state is fetched through TownProjectState.Get here instead of the state
        // field.
        TownProjectState.Get(TownProjects.TownProjectTag.mimpins, true).MarkAsSeen(false);
    }

    public override void OnDone()
    {
        NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().mimpinsCutscene2);
    }

    public override bool IsTimerProject()
    {
        return true;
    }
}
