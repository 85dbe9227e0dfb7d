/*
 * Two gift-basket projects. Each spawns its basket deposit in newBadgetown_whitebox while active,
 * and opening the basket in available status shows the initiate panel, whose action begins the
 * project. Becoming active plays an intro cutscene and marks the project seen; OnDone plays a
 * closing cutscene. A additionally triggers project B through TriggerOtherProjects.
 */
using UnityEngine;

public class TP_EventHandler_GiftBasketA : TP_EventHandler
{
    public override void OpenedIngredientUI(DepositTest dp)
    {
        if(Status() == TownProjects.TownProjectStatus.available)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTaskInitiate>().Init(state.id, dp.transform);
            // state.Begin is subscribed directly, so confirming the panel begins this project with
            // no wrapper; other statuses open the base deposit UI.
            UI_TinstleTaskInitiate.instance.action += state.Begin;
        }
        else
        {
            base.OpenedIngredientUI(dp);
        }
    }

    public override void TriggerOtherProjects()
    {
        // Fetches B's state through TownProjectState.Get and passes 3 to its TriggerInXDays.
        TownProjectState.Get(TownProjects.TownProjectTag.giftBasketB, true).TriggerInXDays(3);
    }

    public override void OnBecomeActive()
    {
        base.OnBecomeActive();
        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().giftBasketA_cutscene1);
        state.MarkAsSeen(false);
    }

    void SpawnBox()
    {
        GameObject go = GameObject.Instantiate(UnlockLibrary.Get().giftBasketA);
        go.GetComponent<DepositTest>().Init(state);
    }

    public override void OnDone()
    {
        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().giftBasketA_cutscene2);
    }

    public override void SceneLoaded(SceneTag scene)
    {
        // SpawnBox runs on every load of the town scene while active, so the basket is recreated
        // on each visit.
        if (scene == SceneTag.newBadgetown_whitebox && state.IsActive())
        {
            SpawnBox();
        }
    }
}
public class TP_EventHandler_GiftBasketB : TP_EventHandler
{
    public override void OpenedIngredientUI(DepositTest dp)
    {
        if (Status() == TownProjects.TownProjectStatus.available)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTaskInitiate>().Init(state.id, dp.transform);
            UI_TinstleTaskInitiate.instance.action += state.Begin;
        }
        else
        {
            base.OpenedIngredientUI(dp);
        }
    }

    public override void OnBecomeActive()
    {
        base.OnBecomeActive();
        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().giftBasketB_cutscene1);
        state.MarkAsSeen(false);
    }

    void SpawnBox()
    {
        GameObject go = GameObject.Instantiate(UnlockLibrary.Get().giftBasketB);
        go.GetComponent<DepositTest>().Init(state);
    }

    public override void OnDone()
    {
        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().giftBasketB_cutscene2);
    }

    public override void SceneLoaded(SceneTag scene)
    {
        if(scene == SceneTag.newBadgetown_whitebox && state.IsActive())
        {
            SpawnBox();
        }
    }
}
