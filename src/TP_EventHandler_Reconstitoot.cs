/*
 * Quest-driven town projects, each finishing when Refresh finds every subquest of its associated
 * quest done. The new reconstitoot handler also plays a cutscene on activation and starts the
 * fishing tutorial as that cutscene ends. ReconstitootA and ScanXOoblets re-run Refresh right
 * after activation, so a quest that is already complete finishes them at once.
 */
using UnityEngine;
public class TP_EventHandler_Reconstitoot_New : TP_EventHandler
{
    public override void OnBecomeActive()
    {
        base.OnBecomeActive();
        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().reconstitoot_new_cutscene);
        // The tutorial is hooked to endAction_beforeFade so it starts as the activation cutscene
        // closes.
        NewCutsceneSystem.instance.endAction_beforeFade += BeginFishingTutorial;
    }

    public void BeginFishingTutorial()
    {
        EventChain_TownProjects.instance.FishingTutorial();
    }

    public override void Refresh()
    {
        // Returns early when there is no quest or the project is already done, so BeDone is not
        // called a second time.
        if (state.GetAssociatedQuest() == null)
            return;

        if (state.IsDone())
            return;

        if (state.GetAssociatedQuest().AllSubQuestsDone(false))
        {
            state.BeDone();
        }
    }
}
public class TP_EventHandler_ReconstitootA : TP_EventHandler
{
    public override void OnBecomeActive()
    {
        base.OnBecomeActive();
        // Checking immediately finishes the project if its quest was completed before activation.
        Refresh();
    }

    public override void OnSeen()
    {
        ManagerSingleton<QuestManager>.I().LogCustomQuestEvent("tp_mysteryCans_foundReconstitooter");
    }

    public override void Refresh()
    {
        if (state.GetAssociatedQuest().AllSubQuestsDone(false))
        {
            state.BeDone();
        }
    }

    public override void OnDone()
    {

    }
}
public class TP_EventHandler_ReconstitootB : TP_EventHandler
{
    public override void Refresh()
    {
        if (state.GetAssociatedQuest().AllSubQuestsDone(false))
        {
            state.BeDone();
        }
    }

    public override void OnDone()
    {

    }
}
public class TP_EventHandler_ScanXOoblets : TP_EventHandler
{
    public override void OnBecomeActive()
    {
        base.OnBecomeActive();
        Refresh();
    }

    public override void Refresh()
    {
        if (state.GetAssociatedQuest().AllSubQuestsDone(false))
        {
            state.BeDone();
        }
    }

    public override void OnDone()
    {

    }
}
