/*
 * Shows the player's normal-HUD quests as rows of a list driven by a ListBehaviourHandler. Refresh
 * fetches the quests from the QuestManager and can trim them to the newest one. It hides the
 * section when none remain, otherwise puts pinned quests first, rewires the handler's delegates
 * and fills the list. The handler then calls RenderQuest per row: rows past MaxNum are hidden and
 * the row at MaxNum shows an "and N more" entry. In modal mode, selecting a row drives a details
 * panel listing a fetch subquest's items, and cancelling goes through a confirmation dialog that
 * then calls Refresh.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class QuestSection : MonoBehaviour
{
    public enum ShowType
    {
        all,
        justHUD,
        justGotsaplop,
    }

    public ListBehaviourHandler lbh;
    public List<QuestStatus> quests;
    public bool modal;
    /// <summary>
    /// -1 means unset; MaxNum then treats the limit as 1.
    /// </summary>
    public int maxNum = -1;
    public MyContentSizeFitter fitter;

	public bool onlyShowNewest;
	public RectTransform detailsIfApplicable;

    public void Init()
    {
        Refresh();
    }

    public static List<QuestStatus> GetQuests()
    {
        return ManagerSingleton<QuestManager>.I().GetHUDQuests(QuestData.HUDType.normalHUD);
    }

    public bool HasQuests()
    {
        return GetQuests().Count > 0;
    }
    public void Refresh()
    {
        quests = GetQuests();

        // The newest quest is taken to be the last one in the list as GetHUDQuests returns it.
        if (onlyShowNewest && quests != null && quests.Count > 0)
        {
			quests = new List<QuestStatus>()
			{
				quests[quests.Count-1],
			};
		}



        if (quests == null || quests.Count == 0)
        {
            gameObject.SetActive(false);
            return;
        }

		gameObject.SetActive(true);

		// Sorting ascending by a bool puts unpinned quests first, and the Reverse below puts
		// pinned ones first. Because OrderBy is stable, reversing also flips the original order
		// within each group: [A, P1, B, P2] with P pinned sorts to [A, B, P1, P2], then becomes
		// [P2, P1, B, A].
		quests = quests.OrderBy(x => x.questData.pinnedQuest).ToList();

        quests.Reverse();

        // Refresh runs again after every confirmed cancel, so the += lines below would otherwise
        // add the same handlers once more on each call.
        lbh.ResetDelegates();
        lbh.renderDelegate += RenderQuest;
        lbh.submitDelegate += ChooseQuest;
        if (modal)
        {
            lbh.selectDelegate += SelectQuest;
            lbh.deselectDelegate += DeselectQuest;
            lbh.rightClickDelegate += CancelQuest;
            lbh.xButtonDelegate += CancelQuest;
        }
        // One row per quest is created, even though RenderQuest shows at most MaxNum quests plus
        // one "more" row.
        lbh.FillList(quests.Count);

        // Row sizes must be current before the fitter measures them.
        LayoutRebuilder.ForceRebuildLayoutImmediate(lbh.transform as RectTransform);

        if (fitter)
        {
            fitter.Resize(true);
        }
    }


    /// <summary>
    /// Non-cancellable quests open no dialog. On confirm, the dialog's action cancels the quest at
    /// that index and rebuilds the list through Refresh.
    /// </summary>
    private void CancelQuest(int index, Transform root)
    {
        if (!quests[index].CanPlayerCancel())
        {
            return;
        }

        UI_ConfirmationDialog sp = ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1);
        sp.Init(TextObject.Create("UI_Misc/questcancelConf", "Are you sure you wish to cancel this task?"), 0);
        UI_ConfirmationDialog.instance.action += () => 
        {
            int questIndex = index;
            quests[questIndex].PlayerManuallyCancel();
            Refresh();
        };
        
    }


	void DeselectQuest(int  index, Transform root)
	{
		if (detailsIfApplicable == null)
		{
			return;
		}

		detailsIfApplicable.gameObject.SetActive(false);
	}

	/// <summary>
	/// The panel's anchored x is saved and restored around the move, so it only follows the
	/// selected row vertically. It stays visible only when GetTooltippableSubQuest finds a fetchNew
	/// subquest.
	/// </summary>
	void SelectQuest(int index, Transform root)
	{
		if (detailsIfApplicable == null)
		{
			return;
		}

		var xVal = detailsIfApplicable.anchoredPosition;

		var showDetailsIfApplicable = GetTooltippableSubQuest(quests[index]) != null;
		detailsIfApplicable.gameObject.SetActive(showDetailsIfApplicable);

		detailsIfApplicable.position = root.position;
		detailsIfApplicable.anchoredPosition = new Vector2(xVal.x, detailsIfApplicable.anchoredPosition.y);

		if (showDetailsIfApplicable)
		{
			Static_RenderTooltip(detailsIfApplicable, quests[index]);
		}
	}

	int MaxNum()
    {
        if (maxNum == -1)
        {
            return 1;
        }
        return maxNum;
	}

	/// <summary>
	/// Indexes the first subquest and passes no status, so the quest needs at least one subquest.
	/// </summary>
	public static void Static_RenderQuest_NotRunning(Transform root, QuestStatus questToShow)
	{
		string str = questToShow.SubQuests()[0].SubQuestDescription(questToShow, null, false);
		root.Find("bg/text").GetComponent<ContainedText>().SetText(str);
		root.GetComponent<MyContentSizeFitter>().Resize(false);
	}

	/// <summary>
	/// The localized template gets the count plus a control token, which
	/// CtrlModeSpecificReplacements swaps for the current control mode. A fixed background colour
	/// sets this row apart from quest rows.
	/// </summary>
	public static void RenderIsMore(Transform root, int amountMore)
	{
		string str = TextLibrary.andxMoreTasks.ToString(new[] { amountMore.ToString(), "*ctrl_ExpandQuest*" });
		str = DialogueHelper.CtrlModeSpecificReplacements(str);

		root.Find("bg/text").GetComponent<ContainedText>().SetText(str);

		var bg = new Color(0.2862745f, 0.7490196f, 0.6588235f);
		root.Find("bg").GetComponent<Image>().color = bg;
		root.GetComponent<MyContentSizeFitter>().Resize(false);
	}

	/// <summary>
	/// IsPlennys and randomClubhouse quests show the whole quest description. Any other quest shows
	/// the description of its first incomplete subquest, with "err" as a marker for no subquest.
	/// Pinned quests get an importantQuest sprite prefix.
	/// </summary>
	public static void Static_RenderQuest(Transform root, QuestStatus quest)
    {
		string extraIconObj = quest.questData.pinnedQuest ? "<sprite name=\"importantQuest\"> " : "";

		quest.SetDesc();
        string qDesc = "";
        if (quest.questData.IsPlennys())
        {
            qDesc = quest.QuestDescription();
        }
        else if (quest.questData.questType == QuestType.randomClubhouse)
        {
            qDesc = quest.QuestDescription();
        }
        else
        {
            int firstIncompleteSubQuestIndex = quest.IndexOfFirstIncompleteSubQuest();

            // This means all of our subquests are complete
            if (firstIncompleteSubQuestIndex == -1 && quest.SubQuests() != null)
            {
                // Example: three subquests, all complete, gives index 2, the last one. An empty
                // array gives -1, and a null array leaves -1; both end in "err".
                firstIncompleteSubQuestIndex = quest.SubQuests().Length - 1;
            }

            SubQuest firstIncompleteSubQuest = firstIncompleteSubQuestIndex == -1 ? null : quest.SubQuests()[firstIncompleteSubQuestIndex];
            string concatenatedString = firstIncompleteSubQuest == null ? "err" : firstIncompleteSubQuest.SubQuestDescription(quest, quest.subquestStatuses[firstIncompleteSubQuestIndex], false);

            // Fills the species placeholder in the subquest text with that species' visual name.
            if (quest.findOobSpecies != OobletSpecies.none)
            {
                concatenatedString = concatenatedString.Replace("[QuestOobName]", OobletSpeciesData.Get(quest.findOobSpecies).visualName);
            }

            qDesc = (firstIncompleteSubQuest == null ? "err" : concatenatedString);
        }


        // On "err" the row keeps whatever text it had, but it is still resized and coloured.
        if (qDesc != "err")
        {
            qDesc = extraIconObj + qDesc;
            root.Find("bg/text").GetComponent<ContainedText>().SetText(qDesc);
        }
        root.GetComponent<MyContentSizeFitter>().Resize(false);

        ColorQuest(root.Find("bg"), quest);
    }

	/// <summary>
	/// Returns the first incomplete subquest only when its type is fetchNew, otherwise null.
	/// SelectQuest uses it to decide whether the details panel is shown, and Static_RenderTooltip
	/// to decide its contents.
	/// </summary>
	private static SubQuest GetTooltippableSubQuest(QuestStatus quest)
	{
		var firstIncompleteSubQuest = quest.FirstIncompleteSubQuest();

		if (firstIncompleteSubQuest != null && firstIncompleteSubQuest.type == SubQuest.SubQuestType.fetchNew)
		{
			return firstIncompleteSubQuest;
		}

		return null;
	}

	/// <summary>
	/// Resizes the child UI_List to one entry per item and sets each entry's "itemIcon" sprite and
	/// "itemName" text.
	/// </summary>
	private static void Static_RenderTooltip(Transform details, QuestStatus quest)
	{
		UI_List ui = details.GetComponentInChildren<UI_List>();

		var firstIncompleteSubQuest = GetTooltippableSubQuest(quest);

		if (firstIncompleteSubQuest == null)
		{
			return;
		}

		var items = firstIncompleteSubQuest.itemGroup.items;
		// A null items array counts as zero, which empties the list.
		var k = items == null ? 0 : items.Length;
		ui.ResizeTo(k);
		if (k == 0)
		{
			return;
		}

		for (int i = 0; i < k; i++)
		{
			ui.items[i].transform.Find("itemIcon").GetComponent<Image>().sprite = items[i].itm.sprite;
			ui.items[i].transform.Find("itemName").GetComponent<TMP_Text>().text = items[i].itm.DisplayName(false);
		}
	}


	/// <summary>
	/// Example with MaxNum 1 and four quests: row 0 shows a quest, row 1 shows "and 3 more" (4
	/// minus Clamp(4, 0, 1)), and rows 2 and 3 are hidden. With two quests, row 1 shows "and 1
	/// more" instead of the second quest.
	/// </summary>
	public void RenderQuest(int index, Transform root)
    {
        bool canCancel = quests[index].CanPlayerCancel();
        ToolTipper ttp = HelperMonkey.AddOrGetComponent<ToolTipper>(root.GetComponentInChildren<Button>());
        if (ttp != null)
        {
            // The cancel hint appears only on rows the player can cancel.
            ttp.submit1 = (canCancel ? TextObject.Create("UI_General/canceltt", "cancel") : "");
        }

        bool empty = index > MaxNum();
        if (index == MaxNum())
        {
            int maxIndex = Mathf.Clamp(quests.Count, 0, MaxNum());

            int countLeft = quests.Count - maxIndex;
            RenderIsMore(root, countLeft);
            return;
        }

        root.gameObject.SetActive(!empty);
        if (empty)
        {
            return;
        }

        Static_RenderQuest(root, quests[index]);
    }

    public static void ColorQuest(Transform btn, QuestStatus quest)
    {
        // The colour index wraps with modulo: colour 7 with five pairings uses pairing 2, and the
        // button takes its B colour.
        NumberLibrary.ColourPairing c = QuestLibrary.Get().questColours[quest.color % QuestLibrary.Get().questColours.Length];

        btn.GetComponent<Image>().color = c.B;
	}


    public void ChooseQuest(int index, Transform root)
    {
    }
}
