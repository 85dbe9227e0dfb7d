/*
 * Lists the quest manager's daily challenges, one row each with an icon, a reward, a progress
 * meter and a description. Refresh runs Init once to attach the render callback, plus the hover
 * tooltip callbacks when the section is not in a modal. It then refills the list, using zero rows
 * when there are no challenges. Rows and tooltips both fetch the challenge by the row index.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UI_DailyChallengesSection : MonoBehaviour
{
	public ListBehaviourHandler lbh;

	public bool inModal;

	public const uint zowiesColor = 0xFF5533U;

	public void Refresh()
	{
		// The init flag keeps repeated refreshes from attaching the callbacks again.
		if (!init) 
			Init();
		lbh.FillList(ManagerSingleton<QuestManager>.I().dailyChallenges == null ? 0 : ManagerSingleton<QuestManager>.I().dailyChallenges.Length);
	}

	bool init;
	void Init()
	{
		lbh.renderDelegate += RenderDaily;
		if (!inModal)
		{
			lbh.mouseEnterDelegate += ShowTT;
			lbh.mouseExitDelegate += HideTT;
		}
		init = true;
	}

	/// <summary>
	/// Hides the tooltip by moving it to y -200 rather than deactivating it. ShowTT moves it back
	/// to y 98.6.
	/// </summary>
	void HideTT(int index, Transform root)
	{
		(root.Find("tooltip") as RectTransform).anchoredPosition = new Vector2(0, -200);
	}
	void ShowTT(int index, Transform root)
	{
		(root.Find("tooltip") as RectTransform).anchoredPosition = new Vector2(0, 78.6f+20);
		// Rebuilds the description on each hover, so it shows the current progress.
		Desc(root, ManagerSingleton<QuestManager>.I().dailyChallenges[index]);
	}
	
	public void RenderDaily(int index, Transform root)
	{
		GameObject iconGO =  root.Find("bg/icon").gameObject;
		GameObject icon_npcGO = root.Find("bg/icon_npc").gameObject;

		QuestManager.DailyChallenge daily = ManagerSingleton<QuestManager>.I().dailyChallenges[index];
		bool complete = daily.totallyComplete;
		Sprite iconSprite = daily.template.Icon(daily.quest.SubQuests()[0]);
		iconGO.GetComponent<Image>().sprite = iconSprite;
		icon_npcGO.GetComponent<Image>().sprite = iconSprite;

		// Portrait sprites are recognised by their name and shown through the separate npc icon
		// image while the plain icon is hidden. A null sprite counts as not a portrait.
		bool fromNpcAtlas = iconSprite != null && iconSprite.name.Contains("portrait_");
		iconGO.SetActive(!fromNpcAtlas);
		icon_npcGO.SetActive(fromNpcAtlas);

		root.Find("bg/zowiesBg/text").GetComponent<TMPro.TMP_Text>().text = daily.Zowies().ToString();
		root.Find("bg/zowiesBg").gameObject.SetActive(!complete);
		root.Find("bg/zowiesBgComplete").gameObject.SetActive(complete);
		// A finished challenge passes 0 and 1 instead of its live counts, and its reward badge
		// switches to the complete variant.
		root.GetComponentInChildren<UI_LinearMeter>().SetValues(complete?0:daily.NumberDone(), complete?1:daily.NumberTarget());
		Desc(root, daily);
	}

	private void Desc(Transform root, QuestManager.DailyChallenge d)
	{
		string rawText = d.template.Description(d);
		// Each [n] placeholder is first wrapped in size, offset and colour tags, then replaced
		// with done / target. For example, 3 of 10 gives a highlighted 3 / 10.
		rawText = rawText.Replace("[n]", "<size=150%><voffset=-2><color=#FFB908>[n]</color><voffset=0></size>");
		string currentNumberString = d.NumberDone().ToString() + " / " + d.NumberTarget().ToString();
		rawText = rawText.Replace("[n]", currentNumberString);

		root.GetComponentInChildren<ContainedText>(true).SetText(rawText);
	}
}
