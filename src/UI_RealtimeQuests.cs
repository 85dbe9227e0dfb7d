/*
 * Lists realtime quest statuses from PatootManager, one row per entry, and offers static helpers
 * that format countdown text and meter fill. Init validates the statuses before the first Refresh.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;
using Rewired;
using Patoots;

public class UI_RealtimeQuests : UI_Panel, IRecordInstance
{
    public static UI_RealtimeQuests instance;
    public ListBehaviourHandler lbh;

    public void RecordInstance()
    {
        instance = this;
    }

    public void Init()
    {
        ManagerSingleton<PatootManager>.I().ValidateQuestStatuses();

        Refresh();
    }

    public void Refresh()
    {
        // Without this reset, each Refresh would stack another RenderRTQuest handler.
        lbh.ResetDelegates();
        lbh.renderDelegate += RenderRTQuest;
        lbh.FillList(ManagerSingleton<PatootManager>.I().realtimeQuests.Count);
    }

    void RenderRTQuest(int index, Transform root)
    {
        PatootManager.PatootQuestStatus stat = ManagerSingleton<PatootManager>.I().realtimeQuests[index];
        root.GetComponent<UI_IndividualRealtimeQuest>().Render(stat);
    }

    public static void RenderTimerMeter_NewQuest(TimeSpan timeSpanRem, UI_LinearMeter meter, TMP_Text t, float timeRemainingAsFactor)
    {
        // Under two hours shows exact time, so 1:05:09 reads "1h 5m 9s"; longer spans use
        // GetTimeSpan.
        if (timeSpanRem.TotalHours <= 2)
        {
            t.text = string.Format("new task begins in {0}", timeSpanRem.ToString("h'h 'm'm 's's'"));
        }
        else if (timeSpanRem.TotalHours > 2)
        {
            t.text = string.Format("new task begins {0}", UI_NewMainMenu.GetTimeSpan(timeSpanRem));
        }
        // The meter fills as time runs out: with 0.25 of the time left it is set to 0.75.
        meter.HardSet(1 - timeRemainingAsFactor);
    }

    public static void RenderTimerMeter(TimeSpan timeSpanRem, UI_LinearMeter meter, TMP_Text t, float timeRemainingAsFactor)
    {
        if (timeSpanRem.TotalHours <= 2)
        {
            t.text = string.Format("ends in {0}", timeSpanRem.ToString("h'h 'm'm 's's'"));
        }
        else if (timeSpanRem.TotalHours > 2)
        {
            t.text = string.Format("ends {0}", UI_NewMainMenu.GetTimeSpan(timeSpanRem));
        }
        meter.HardSet(1 - timeRemainingAsFactor);
    }

    public void RenderQuestProgressMeter(PatootLibrary.QuestStructure quest, UI_LinearMeter meter, TMP_Text t, PatootManager.PatootQuestStatus stat)
    {
        int index = stat.indexOfFirstIncomplete;
        // An indexOfFirstIncomplete of -1 shows 0 progress; the target always comes from the
        // quest's first action.
        t.text = string.Format("{0}/{1}", index == -1 ? 0 : stat.progress[stat.indexOfFirstIncomplete], stat.GetQ().actions[0].targetNumber);
        meter.HardSet(stat.ProgressAsFactor(-1));
    }

    public void Update()
    {
        // Input is ignored during animations, while a newer modal is open, or while UIManager
        // reports somethingChanged.
        if (closing || opening)
        {
            return;
        }

        if (ManagerSingleton<UIManager>.I().NewerModalsExist(this))
        {
            return;
        }

        if (ManagerSingleton<UIManager>.I().somethingChanged)
        {
            return;
        }

        InputController controller;
        Rewired.Player rPlayer;

        InputController.GetInputObjects(out controller, out rPlayer);

        if (controller.CancelBtn(rPlayer))
        {
            BeginClose();
            return;
        }
    }
}
