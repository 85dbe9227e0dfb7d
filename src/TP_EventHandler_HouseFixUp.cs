/*
 * Runs the fix-up project for the player's house. While active, the farm scene gets the fixUpHouse
 * object with its deposit bound to this state. In available status, opening it shows the initiate
 * panel, whose action opens the deposit, begins the project and marks it seen.
 */
using UnityEngine;

public class TP_EventHandler_HouseFixUp : TP_EventHandler
{
    public override void SceneLoaded(SceneTag scene)
    {
        if(state.IsActive() && scene == SceneTag.playerFarm)
        {
            GameObject house = GameObject.Instantiate(UnlockLibrary.Get().fixUpHouse);
            DepositTest dp = house.GetComponent<DepositTest>();
            dp.Init(state);
        }
    }

    /// <summary>
    /// Static, so it is shared by every instance; it holds the deposit from the last
    /// available-status open, and BeginThisProjectAndOpenDeposit passes it to the base UI when the
    /// panel action fires.
    /// </summary>
    static DepositTest dpCache;
    public void BeginThisProjectAndOpenDeposit()
    {
        base.OpenedIngredientUI(dpCache);
        state.Begin();
        state.MarkAsSeen(false);
    }

    public override void OpenedIngredientUI(DepositTest dp)
    {
        if(Status() == TownProjects.TownProjectStatus.available)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTaskInitiate>().Init(state.id, dp.transform);
            dpCache = dp;
            UI_TinstleTaskInitiate.instance.action += BeginThisProjectAndOpenDeposit;
        }
        else
        {
            base.OpenedIngredientUI(dp);
        }
    }
}
