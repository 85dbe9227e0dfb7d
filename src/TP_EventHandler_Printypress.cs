/*
 * Runs the Printypress project. Activation plays the sticker cutscene and marks the project seen,
 * while active the town scene gets its deposit, and OnDone plays the closing cutscene.
 */
using UnityEngine;

public class TP_EventHandler_Printypress : TP_EventHandler
{
    public override void OnDone()
    {
        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().arahStickersCutscene2);
    }

    public override void OnBecomeActive()
    {
        base.OnBecomeActive();
        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().arahStickersCutscene);
        state.MarkAsSeen(false);
    }

    public override void SceneLoaded(SceneTag scene)
    {
        if (scene == SceneTag.newBadgetown_whitebox && state.IsActive())
        {
            GameObject go = GameObject.Instantiate(UnlockLibrary.Get().printypressDeposit);
            go.GetComponent<DepositTest>().Init(state);
        }
    }

    public override bool CanInteractWithWorldUnlock()
    {
        // Only activeSeen permits the world unlock, not plain active.
        return Status() == TownProjects.TownProjectStatus.activeSeen;
    }
}
