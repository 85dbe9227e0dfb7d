/*
 * Fills a quest card from questToRender: it sets two texts, lets two list handlers build one row
 * per subquest and one per reward through the render callbacks here, refits the layout and tilts
 * the card. Start renders only when a quest is already assigned; otherwise RenderQuest must be
 * called after one is set.
 */
using System;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using Prime31.ZestKit;
using UnityEngine.SceneManagement;

public class QuestRenderer : MonoBehaviour
{
	public Transform rotateMe;

	public QuestStatus questToRender;

	public ContainedText questDescription;

	public ContainedText questName;

	public ListBehaviourHandler requirements_lbh;

	public ListBehaviourHandler rewards_lbh;

	public GameObject[] rewardSection;

	public MyContentSizeFitter[] sizeFitters;

	private void Start()
	{
		if (!(questToRender == null))
		{
			RenderQuest();
		}
	}

	public void RenderQuest()
	{
		questName.SetText(questToRender.QuestDescription());
		questDescription.SetText(questToRender.QuestDescription());
		// The callback is registered before FillList so it is in place when the rows are built; it
		// is added with +=, so each RenderQuest call adds it again.
		requirements_lbh.renderDelegate += RenderRequirement;
		requirements_lbh.FillList(questToRender.SubQuests().Length);
		RenderReward();
		// Refitting comes after both lists are filled so sizes include every row.
		MyContentSizeFitter.RefitThese(sizeFitters);
		// Random tilt around z between -5 and 5 degrees.
		rotateMe.localEulerAngles = new Vector3(0f, 0f, UnityEngine.Random.Range(-5f, 5f));
	}

	public void RenderReward()
	{
		// All reward sections are shown or hidden together, and the reward list is only filled
		// when there is a reward.
		bool hasReward = questToRender.HasReward();
		GameObject[] sections = rewardSection;
		foreach (GameObject section in sections)
		{
			section.SetActive(hasReward);
		}
		if (hasReward)
		{
			rewards_lbh.renderDelegate += RenderRewardItem;
			rewards_lbh.FillList(questToRender.GetReward().Length);
		}
	}

	private void RenderRewardItem(int index, Transform root)
	{
		Reward reward = questToRender.GetReward()[index];
		Image icon = root.Find("sprite").GetComponent<Image>();
		TMP_Text desc = root.Find("desc").GetComponent<TMP_Text>();
		// Reward types other than these three leave the row's icon and text as they were.
		switch (reward.rewardType)
		{
		case Reward.RewardType.item:
			icon.sprite = reward.item.Sprite;
			desc.text = reward.Description_Item();
			break;
		case Reward.RewardType.money:
			icon.sprite = UILibrary.Get().gummiesSprite;
			desc.text = reward.quantity + " gummies";
			break;
		case Reward.RewardType.sticker:
			icon.sprite = UILibrary.Get().stickiesSprite;
			desc.text = reward.quantity + " stickies";
			break;
		}
	}

	public void RenderRequirement(int index, Transform root)
	{
		CollectableItem item = questToRender.SubQuests()[index].item;
		TMP_Text desc = root.Find("desc").GetComponent<TMP_Text>();
		// A 40-unit left margin leaves room for the icon when the subquest names an item; without
		// one the text starts at 0.
		desc.margin = new Vector4(item == null ? 0 : 40, 0f, 0f, 0f);
		desc.text = questToRender.SubQuests()[index].SubQuestDescription(questToRender, questToRender.subquestStatuses[index], false);
		if (item != null)
		{
			root.Find("sprite").GetComponent<Image>().sprite = item.Sprite;
		}
		// The sprite object is hidden whenever there is no item, so an icon only appears next to
		// an item's text.
		root.Find("sprite").gameObject.SetActive(item != null);
	}
}
