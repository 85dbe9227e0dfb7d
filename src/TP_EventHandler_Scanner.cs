/*
 * Activating plays the scanner cutscene and marks the project seen; Refresh completes it once
 * every subquest of its quest is done.
 */
using UnityEngine;
using UnityEngine.Events;

public class TP_EventHandler_Scanner : TP_EventHandler
{
    public override void OnBecomeActive()
    {
        base.OnBecomeActive();

        NewCutsceneSystem.StaticGO(UnlockLibrary.Get().scannerCutscene);
        state.MarkAsSeen();
    }

    public override void Refresh()
    {
        var q = state.GetAssociatedQuest();
        if (q == null)
            return;

        if (state.IsDone())
            return;

        if (q.AllSubQuestsDone())
            state.BeDone();
    }
}
