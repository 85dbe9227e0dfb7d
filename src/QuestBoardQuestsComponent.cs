/*
 * Shows one of two quest lists held by WorldManager, picked by isPlennysPlus, as rows in a
 * ListBehaviourHandler, and turns row clicks into confirmation or info dialogs. Init hooks the
 * render, submit, select and (mouse only) right-click callbacks, fills the list and writes the
 * quest cap text. Submit and right-click store the row's quest in selectedOrder, and the confirm
 * callbacks added to the dialog act on that field, then call Refresh to rebuild the rows. So
 * selectedOrder must be set before any confirm callback runs.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class QuestBoardQuestsComponent : MonoBehaviour
{
	/// <summary>
	/// The row indices that the handler passes in index this list, which Refresh re-reads from
	/// WorldManager so that changes made there show up.
	/// </summary>
	List<QuestBoardQuest> quests;

	public ListBehaviourHandler questsLbh;
	public TMP_Text maxNumberText;

	public bool isPlennysPlus;

	public void Init()
	{
		if(!isPlennysPlus)
		{
			quests = ManagerSingleton<WorldManager>.I().questBoardQuests;
		}
		else
		{
			quests = ManagerSingleton<WorldManager>.I().plentysPlusQuests;
		}

		// The handlers are added with +=, so each further Init call adds another subscription.
		questsLbh.renderDelegate += RenderOrder;
		questsLbh.submitDelegate += SubmitOrder;
		questsLbh.selectDelegate += SelectOrder;

		// Right-click cancelling is wired only if the mouse is in use when Init runs.
		if(ManagerSingleton<InputController>.I().UsingMouse())
		{
			questsLbh.rightClickDelegate += RightClickOrder;
		}

		Refresh();

		string str = MaxQuestAmt().ToString ();
		str = GraphicsLibrary.Get().HighlightRichText_Yellow (str);
		ContainedText.SetAndContainIfPossible (maxNumberText, UI_QuestBoardQuests.maxMessage.ToString(str));
	}

	public int MaxQuestAmt()
	{
		QuestLibrary lib = QuestLibrary.Get ();

		if (!isPlennysPlus) {
			// Cap is a start amount plus tier times a per-tier step, e.g. start 3, tier 2, step 1
			// gives 5.
			return lib.plennysAcceptQuestStartNum + ManagerSingleton<WorldManager>.I ().questBoardTier * lib.plennysAcceptQuestPerTier;
		} else {
			return lib.plennysPlusAcceptQuestStartNum + ManagerSingleton<WorldManager>.I ().questBoardTier * lib.plennysPlusAcceptQuestPerTier;
		}
	}

	/// <summary>
	/// The quest that the pending dialog callbacks act on; set by select, submit and right-click.
	/// </summary>
	QuestBoardQuest selectedOrder;

	public void SelectOrder(int index, Transform root)
	{
		// An index of -1 is ignored, so the previous selection is kept.
		if(index > -1)
		{
			selectedOrder = quests[index];
		}
	}

	public void Refresh()
	{
		if(!isPlennysPlus)
		{
			quests = ManagerSingleton<WorldManager>.I().questBoardQuests;
		}
		else
		{
			quests = ManagerSingleton<WorldManager>.I().plentysPlusQuests;
		}

		// With a null list the handler is not filled.
		if(quests != null)
		{
			questsLbh.FillList(quests.Count);
		}
	}

	public void RenderOrder(int index, Transform root)
	{	
		QuestBoardQuest order = quests[index];

		// Only the first wanted entry is shown on the row.
		int itemWantedAmt = order.wanted_amt[0];
		CollectableItem wantedItem = order.wanted_itm[0];

		UI_Panel.SetText("itmName", root, itemWantedAmt.ToString() + " " + wantedItem.DisplayName(true));
		UI_Panel.SetText("value", root, order.payment.ToString());


		string fromWhomSpeakerKey = order.getOrderFrom;

		UI_Panel.SetText("from", root, UI_QuestBoardQuests.fromWhomPrefix.ToString (fromWhomSpeakerKey));

		Sprite wantedSprite = wantedItem.Sprite;

		root.Find("btn/itm_bg/itmIcon").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = wantedSprite;
		
		bool accepted = order.accepted;
		// A quest counts as ready only if it is accepted and can be fulfilled; accepted is then
		// cleared so that only the ready marker shows, not both.
		bool completable = accepted ? order.CanBeFulfilled() : false;

		if(completable)
		{
			accepted = false;
		}

		root.Find("stateBox/active").gameObject.SetActive(accepted);
		root.Find("stateBox/ready").gameObject.SetActive(completable);

		// Tier colours are applied only to the regular board; Plus rows keep their existing
		// colours.
		if(!isPlennysPlus)
		{
			root.Find("btn").GetComponent<UnityEngine.UI.Image>().color = QuestLibrary.Get().questTierColours[order.orderTier].A;
			root.Find("btn/payment_bg").GetComponent<UnityEngine.UI.Image>().color = QuestLibrary.Get().questTierColours[order.orderTier].B;
			root.Find("btn/itm_bg").GetComponent<UnityEngine.UI.Image>().color = QuestLibrary.Get().questTierColours[order.orderTier].B;
		}

		ToolTipper tipper = root.GetComponentInChildren<ToolTipper>();

		// The tooltip labels follow the real accepted flag, not the cleared local one.
		if(!order.accepted)
		{
			tipper.submit0 = TextObject.Quick("accept", "UI_Misc", 20).ToString ();
			tipper.submit1 = TextObject.Quick("decline", "UI_Misc", 20).ToString ();
		}
		else
		{
			tipper.submit0 = TextObject.Quick("complete", "UI_Misc", 20).ToString ();
			tipper.submit1 = TextObject.Quick("cancel", "UI_Misc", 20).ToString ();
		}
	}

	public void RightClickOrder(int index, Transform root)
	{
		selectedOrder = quests[index];
		
		CancelSelectedQuest();
	}

	public void SubmitOrder(int index, Transform root)
	{
		QuestBoardQuest order = quests[index];
	
		selectedOrder = order;

		// Accepted quests go to a complete confirmation or a not-ready error; unaccepted ones go
		// to an accept confirmation or a cap-reached error.
		if(order.accepted)
		{
			if(order.CanBeFulfilled())
			{
				UI_ConfirmationDialog dialog = ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1, -1);
				dialog.Init(UI_QuestBoardQuests.conf1.ToString(),0,false);
				
				UI_ConfirmationDialog.instance.action += ConfirmFulfilQuest;
			}
			else
			{
				UI_InfoDialog infoDialog = ManagerSingleton<UIManager>.I().GetPanel<UI_InfoDialog>(null, 0, -1);
				infoDialog.ShowText(UI_QuestBoardQuests.error1.ToString(),true, 700);
			}
		}
		else
		{
			if(order.CanBeAccepted(isPlennysPlus))
			{
				UI_ConfirmationDialog dialog = ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1, -1);
				dialog.Init(UI_QuestBoardQuests.conf3.ToString(),0,false);
				
				UI_ConfirmationDialog.instance.action += ConfirmAcceptQuest;
			}
			else
			{
				// The error text uses the quest's own MaxQuestAmt, not this component's method.
				int max = order.MaxQuestAmt(isPlennysPlus);
				UI_InfoDialog infoDialog = ManagerSingleton<UIManager>.I().GetPanel<UI_InfoDialog>(null, 0, -1);
				infoDialog.ShowText(UI_QuestBoardQuests.error2.ToString(max.ToString()),true, 700);
			}
		}
	}

	public void ConfirmFulfilQuest()
	{
		selectedOrder.Complete(isPlennysPlus);
		selectedOrder = null;

		Refresh();
	}

	public void ConfirmAcceptQuest()
	{
		// selectedOrder is left set here, unlike after completing, declining or cancelling.
		selectedOrder.Accept();
		Refresh();
	}

	public void CancelSelectedQuest()
	{
		// Unaccepted quests get a decline confirmation; accepted ones get a cancel confirmation
		// only if the quest is still in this board's WorldManager list, otherwise nothing opens.
		if(!selectedOrder.accepted)
		{
			UI_ConfirmationDialog dialog = ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1, -1);
			dialog.Init(UI_QuestBoardQuests.conf2.ToString(),0,false);
		
			UI_ConfirmationDialog.instance.action += ConfirmDeclineSelectedQuest;
			return;
		}

		if(!isPlennysPlus)
		{
			if(!ManagerSingleton<WorldManager>.I().questBoardQuests.Contains(selectedOrder))
			{
				return;
			}
		}
		else
		{
			if(!ManagerSingleton<WorldManager>.I().plentysPlusQuests.Contains(selectedOrder))
			{
				return;
			}
		}

		UI_ConfirmationDialog dialog2 = ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1, -1);
		dialog2.Init(UI_QuestBoardQuests.conf2.ToString(),0,false);
		
		UI_ConfirmationDialog.instance.action += ConfirmCancelSelectedQuest;
	}

	public void ConfirmDeclineSelectedQuest()
	{
		selectedOrder.Decline(isPlennysPlus);
		selectedOrder = null;
		Refresh();
	}

	public void ConfirmCancelSelectedQuest()
	{
		selectedOrder.Cancel(isPlennysPlus);
		selectedOrder = null;
		Refresh();
	}
}
