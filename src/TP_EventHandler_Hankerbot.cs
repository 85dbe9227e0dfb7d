/*
 * Runs the hankerbot project in the laboratory. Talking to the bot shows the initiate panel when
 * available and otherwise speaks a thought line. While the project is active its deposit box is
 * spawned, both when the lab scene loads and as the activation cutscene ends.
 */
using UnityEngine;

public class TP_EventHandler_Hankerbot : TP_EventHandler
{
    public void InteractedWithHankerBot(Transform hankerbot)
    {
        var status = Status();
        // Locked speaks the iWonderWhatThisIs line, and every status other than available and
        // locked speaks rugnoliasHankerBot.
        switch (status)
        {
            case TownProjects.TownProjectStatus.available:
                ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTaskInitiate>().Init(state.id, hankerbot);
                UI_TinstleTaskInitiate.instance.action += state.Begin;
                break;
            case TownProjects.TownProjectStatus.locked:
                DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, (string)TextLibrary.iWonderWhatThisIs);
                break;
            default:
                DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, (string)TextLibrary.rugnoliasHankerBot);
                break;
        }
    }

    public override void OnBecomeActive()
    {
        base.OnBecomeActive();
        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().hankerbotCutscene);
        // Hooking SpawnBox to endAction_beforeFade means the deposit exists right after the
        // activation cutscene, not only after the next lab load.
        NewCutsceneSystem.instance.endAction_beforeFade += SpawnBox;
        state.MarkAsSeen(false);
    }

    public override void SceneLoaded(SceneTag scene)
    {
        if(scene == SceneTag.laboratory)
        {
            var status = Status();
            // Both active and activeSeen count, so the box is spawned whether or not the project
            // has been marked seen.
            if (status == TownProjects.TownProjectStatus.activeSeen || status == TownProjects.TownProjectStatus.active)
            {
                SpawnBox();
            }
        }
    }

    public override void OnDone()
    {
        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().hankerbotCutscene2);
    }

    void SpawnBox()
    {
        GameObject box = GameObject.Instantiate(UnlockLibrary.Get().hankerbotDeposit);
        DepositTest dp = box.GetComponent<DepositTest>();
        dp.Init(state);
    }
}
