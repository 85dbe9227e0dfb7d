/*
 * Three export-crate projects share one crate prefab. Each instantiates the crate on the player
 * farm while its project is active and binds the crate's DepositTest to its own state. A offers
 * the initiate panel from the crate while available, and when it becomes active it plays its intro
 * cutscene, marks itself seen and logs a quest event. B and C run that intro only when the crate
 * is opened in active status, and otherwise defer to the base ingredient UI. All three play their
 * second cutscene in OnDone.
 */
using UnityEngine;

public class TP_EventHandler_ExportCrateA : TP_EventHandler
{
    public override void OpenedIngredientUI(DepositTest dp)
    {
        // Hidden and done ignore the crate; available shows the initiate panel and hooks BeginTP
        // to it; any other status opens the base deposit UI.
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
        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().exportCrateA_cutscene1);
        state.MarkAsSeen(false);
        ManagerSingleton<QuestManager>.I().LogCustomQuestEvent("tp_exportCrateA");
    }

    public override void OnDone()
    {
        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().exportCrateA_cutscene2);
    }

    public override void SceneLoaded(SceneTag scene)
    {
        if (scene == SceneTag.playerFarm && state.IsActive())
        {
            GameObject go = GameObject.Instantiate(UnlockLibrary.Get().exportCrate);
            go.GetComponent<DepositTest>().Init(state);
        }
    }
}
public class TP_EventHandler_ExportCrateB : TP_EventHandler
{
    public override void OpenedIngredientUI(DepositTest dp)
    {
        // Opening the crate while the status is active plays B's intro, marks the project seen and
        // logs tp_exportCrateB instead of showing the deposit; any other status opens the base
        // deposit UI.
        if (Status() == TownProjects.TownProjectStatus.active)
        {
            NewCutsceneSystem.StaticGO(UnlockLibrary.Get().exportCrateB_cutscene1);
            state.MarkAsSeen(false);
            ManagerSingleton<QuestManager>.I().LogCustomQuestEvent("tp_exportCrateB");
        }
        else
        {
            base.OpenedIngredientUI(dp);
        }
    }

    public override void OnDone()
    {
        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().exportCrateB_cutscene2);
    }

    public override void SceneLoaded(SceneTag scene)
    {
        if (scene == SceneTag.playerFarm && state.IsActive())
        {
            GameObject go = GameObject.Instantiate(UnlockLibrary.Get().exportCrate);
            go.GetComponent<DepositTest>().Init(state);
        }
    }
}
public class TP_EventHandler_ExportCrateC : TP_EventHandler
{
    public override void OpenedIngredientUI(DepositTest dp)
    {
        // Same pattern as B, logging tp_exportCrateC.
        if (Status() == TownProjects.TownProjectStatus.active)
        {
            NewCutsceneSystem.StaticGO(UnlockLibrary.Get().exportCrateC_cutscene1);
            state.MarkAsSeen(false);
            ManagerSingleton<QuestManager>.I().LogCustomQuestEvent("tp_exportCrateC");
        }
        else
        {
            base.OpenedIngredientUI(dp);
        }
    }

    public override void OnDone()
    {
        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().exportCrateC_cutscene2);
    }

    public override void SceneLoaded(SceneTag scene)
    {
        if (scene == SceneTag.playerFarm && state.IsActive())
        {
            GameObject go = GameObject.Instantiate(UnlockLibrary.Get().exportCrate);
            go.GetComponent<DepositTest>().Init(state);
        }
    }
}
