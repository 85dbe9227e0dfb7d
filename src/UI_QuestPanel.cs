/*
 * The full quest panel lists daily challenges and quests, and opens only when at least one of them
 * exists. OpenIfApplicable gets the panel from UIManager and calls Init, which refreshes both
 * sections and hides the quest title when there are no quests. Update closes the panel on cancel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using Patoots;

public class UI_QuestPanel : UI_Panel, IRecordInstance
{
    public static UI_QuestPanel instance;

    public GameObject questsTitle;

    public QuestSection qs;
    public UI_DailyChallengesSection dc;

    public void RecordInstance()
    {
        instance = this;
    }

    public void Init()
    {
        dc.Refresh();
        qs.Refresh();

        questsTitle.SetActive(qs.HasQuests());
    }

    public void Update()
    {
        InputController controller;
        Rewired.Player rPlayer;

        InputController.GetInputObjects(out controller, out rPlayer);

        if (controller.CancelBtn(rPlayer))
        {
            BeginClose();
        }
    }

    public static void OpenIfApplicable()
    {
        if (Applicable())
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_QuestPanel>().Init();
        }
    }

    public static bool Applicable()
    {
        bool noQuests = false;
        if (QuestSection.GetQuests().Count == 0)
        {
            noQuests = true;
        }

        bool noDailyChallenges = false;
        if (ManagerSingleton<QuestManager>.I().HasDailyChallenges() == false)
        {
            noDailyChallenges = true;
        }

        // Returns false only when both are empty; for example, no quests with some daily
        // challenges still gives true.
        return !noDailyChallenges || !noQuests;
    }

}
