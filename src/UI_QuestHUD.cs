/*
 * Heads-up list of the sub-quests of the quest chosen by the quest manager, one row per sub-quest;
 * it closes itself once the game HUD is gone or closing.
 */
using UnityEngine;

public class UI_QuestHUD : UI_Panel, IRecordInstance
{
	public static UI_QuestHUD instance;

	public ListBehaviourHandler questRequirements;

	QuestStatus quest;

	public void RecordInstance()
	{
		instance = this;
	}

	private void Start()
	{
		Refresh();
        QuestHUD_Requirement.aRequirementIsShown = false;
    }

	private void Update()
	{
        if (closing)
        {
            return;
        }

        if (UI_GameHUD.instance == null || UI_GameHUD.instance.closing)
        {
            BeginClose();
            return;
        }
    }

    /// <summary>
    /// Clears the shown-requirement flag before refilling; with no HUD quest the list is filled
    /// with zero rows.
    /// </summary>
    public void Refresh()
    {
        QuestHUD_Requirement.aRequirementIsShown = false;

        quest = ManagerSingleton<QuestManager>.I().GetFancyHUDQuest();
        questRequirements.Reset();
        questRequirements.renderDelegate += RenderRequirement;
        questRequirements.FillList(quest == null ? 0 : quest.SubQuests().Length);
    }

	void RenderRequirement(int index, Transform root)
	{
		root.GetComponent<QuestHUD_Requirement>().Init(quest, index);
	}

	/// <summary>
	/// Requests the panel when a HUD quest exists, then refreshes the recorded instance if one is
	/// set.
	/// </summary>
	public static void TryRefreshQUestHUD()
	{
		if (ManagerSingleton<QuestManager>.I().GetFancyHUDQuest() != null)
		{
			ManagerSingleton<UIManager>.I().GetPanel<UI_QuestHUD>();
		}

		if (instance == null)
		{
			return;
		}

		instance.Refresh();
	}
}
