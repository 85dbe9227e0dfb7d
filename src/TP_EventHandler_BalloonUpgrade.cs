/*
 * Runs the balloon upgrade as a timer project. Activation plays an intro cutscene and marks the
 * project seen, and while it is active the town scene gets an upgrade-kit deposit. Opening that
 * deposit while the project is available shows the initiate panel, whose action begins the
 * project. When the timer ends the state is forced done, and OnDone plays the closing cutscene.
 */
using UnityEngine;

public class TP_EventHandler_BalloonUpgrade : TP_EventHandler
{
    public override void SceneLoaded(SceneTag scene)
    {
        if (state.IsActive() && scene == SceneTag.newBadgetown_whitebox)
        {
            GameObject go = GameObject.Instantiate(UnlockLibrary.Get().balloon_upgradeKit);
            go.GetComponent<DepositTest>().Init(state);
        }
    }

    public override bool IsTimerProject()
    {
        return true;
    }

    public override void OnTimerDone()
    {
        state.AbsolutelyDone();
    }

    public override void OnDone()
    {
        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().balloonUpgrade_cs2);
    }

    public override void OpenedIngredientUI(DepositTest dp)
    {
        // Available opens the initiate panel at the deposit and hooks BeginTP to its action;
        // hidden and done ignore the click; every other status falls through to the base
        // ingredient UI.
        switch (Status())
        {
            case TownProjects.TownProjectStatus.hidden:
                break;
            case TownProjects.TownProjectStatus.available:
                ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTaskInitiate>().Init(state.id, dp.transform);
                UI_TinstleTaskInitiate.instance.action += BeginTP;
                break;
            case TownProjects.TownProjectStatus.done:
                break;
            default:
                base.OpenedIngredientUI(dp);
                break;
        }
    }

    void BeginTP()
    {
        state.Begin();
    }

    public override void OnBecomeActive()
    {
        base.OnBecomeActive();
        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().balloonUpgrade_cs);
        state.MarkAsSeen(false);
    }
}
