/*
 * Runs the Peaksnubs project around a gate in town and the door to peaksnubs. The gate offers the
 * initiate panel while the project is available. Activation plays a cutscene that spawns the
 * repair-kit deposit as it ends, and later town loads spawn it while active. When the timer ends,
 * a custom status marked bazilWaiting is set, and the next entry into peaksnubs plays the final
 * cutscene and forces the state done.
 */
using UnityEngine;

public class TP_EventHandler_Peaksnubs : TP_EventHandler
{
    public override bool DoorAction(SceneTag leadsToScene)
    {
        if (leadsToScene != SceneTag.peaksnubs)
            return false;

        var status = Status();

        // Only done and custom let the door through; every other status shows the locked message
        // and claims the door.
        switch (status)
        {
            case TownProjects.TownProjectStatus.done:
            case TownProjects.TownProjectStatus.custom:
                return false;
            default:
                DoorOpener_Player.SeemsLocked();
                return true;
        }
    }

    public override void SceneBeganLoad(SceneTag scene)
    {
        if(scene == SceneTag.peaksnubs && state.CustomStatus() == "bazilWaiting")
        {
            OverrideSceneTransitionForCutscene();
        }
    }

    public override GameObject CustomIndicator()
    {
        if (Status() == TownProjects.TownProjectStatus.custom)
            return QuestLibrary.Get().townProjectIndicator2_balloon_grey;
        return base.CustomIndicator();
    }

    public override void SceneLoaded(SceneTag scene)
    {
        if (scene == SceneTag.newBadgetown_whitebox)
        {
            #region StateInfluencedSpawn
            // The gate is instantiated on each town load unless the project is done or custom.
            TownProjects.TownProjectStatus status = Status();
            if (status != TownProjects.TownProjectStatus.done)
            {
                if (status != TownProjects.TownProjectStatus.custom)
                {
                    GameObject gate = GameObject.Instantiate(UnlockLibrary.Get().peaksnubsGate);
                }
                else
                {
                    if (state.CustomStatus() == "bazilWaiting")
                    {
                        
                    } 
                }
            }
            #endregion

            if (state.IsActive())
            {
                SpawnBox();
            }
        }

        // Runs on any scene load, but only peaksnubs with the bazilWaiting marker plays the final
        // cutscene and finishes the project.
        if(scene == SceneTag.peaksnubs && state.CustomStatus() == "bazilWaiting")
        {
            NewCutsceneSystem.StaticGO(UnlockLibrary.Get().peaksnubsCutscene3);
            state.AbsolutelyDone();
        }
    }

    public override bool CanInteractWithWorldUnlock()
    {
        // Either active or activeSeen allows the world unlock, whereas Dancebarn and Mimpins
        // require activeSeen.
        return Status() == TownProjects.TownProjectStatus.activeSeen || Status() == TownProjects.TownProjectStatus.active;
    }

    public override bool IsTimerProject()
    {
        return true;
    }

    public override void OnTimerDone()
    {
        state.Status = TownProjects.TownProjectStatus.custom;
        state.customStatus = "bazilWaiting";
    }

    /// <summary>
    /// Returns true only when it opened the initiate panel, so callers can tell whether the gate
    /// click was handled.
    /// </summary>
    public bool InteractedWithGate(Transform gate)
    {
        if(Status() == TownProjects.TownProjectStatus.available)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTaskInitiate>().Init(state.id, gate);
            UI_TinstleTaskInitiate.instance.action += state.Begin;
            return true;
        }
        return false;
    }

    public override void OnDone()
    {
        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().peaksnubsCutscene2);
    }

    void SpawnBox()
    {
        GameObject box = GameObject.Instantiate(UnlockLibrary.Get().peaksnubsRepairKit);
        DepositTest dp = box.GetComponent<DepositTest>();
        dp.Init(state);
    }

    public override void OnBecomeActive()
    {
        base.OnBecomeActive();
        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().peaksnubsCutscene1);
        // SpawnBox on endAction_beforeFade makes the deposit appear as the activation cutscene
        // ends, without waiting for the next town load.
        NewCutsceneSystem.instance.endAction_beforeFade += SpawnBox;
        state.MarkAsSeen(false);
    }
}
