/*
 * Runs the main grumboire page, showing the player's name, a placeholder when there are no quests,
 * and a list of quest rows. Init fills the names and quests, and RenderQuest draws each row with
 * its description, colour and NPC portrait. Update handles closing and paging through
 * UI_GrumboireModal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_AlmanacMain : UI_Panel, IRecordInstance
{
	#region Startup
	public static UI_AlmanacMain instance;

	public void RecordInstance() { instance = this;}

	public ListBehaviourHandler questsLbh;
	public GameObject noQuests;

	public RawImage portrait;
	List<QuestStatus> quests;
	public TMPro.TMP_Text[] playerName;
	public float lastPortrait;

	private void Start()
	{
			// Fetches the modal panel before PageNumber runs, because PageNumber works through the
			// modal's static instance.
			ManagerSingleton<UIManager>.I().GetPanel<UI_GrumboireModal>();
			UI_GrumboireModal.PageNumber(UILibrary.GrumboirePage.inventory);
	}

	public void Init()
	{
		StartCoroutine(MakePortrait());
		// A null quest list from QuestManager is replaced with an empty one, so the list fills
		// with zero rows.
		quests = QuestManager.I().quests ?? new List<QuestStatus>();
		// The placeholder is turned on for no quests but never turned off here.
		if (quests == null || quests.Count == 0) noQuests.SetActive(true);
		foreach (TMPro.TMP_Text txt in playerName)
		{
			txt.text = InventoryManager.I().PlayerName;
		}
		// Rainbow colouring goes only to the second name text, so playerName needs at least two
		// entries.
		RainbowText.RenderRainbowText(GraphicsLibrary.Get().rainbowText, playerName[1]);
		questsLbh.renderDelegate += RenderQuest;
		questsLbh.FillList(quests.Count);
	}

	// close the almanac when we press G
	public void Update()
	{
		if (closing) return;

		InputController I;
		Rewired.Player player;
		InputController.GetInputObjects(out I, out player);

		// cancel or open the almanac
		if ( I.CancelBtn(player) || (I.GrumboireBtn(player) && MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.keyboardAndMouse))
		{
			UI_GrumboireModal.Close();
			BeginClose();
		}

		// switch pages
		if (I.TabRightBtn(player) || I.HotItemUp(player))
		{
                UI_GrumboireModal.OpenNext(this, UILibrary.GrumboirePage.main, 1);
		}
		if (I.TabLeftBtn(player) || I.HotItemDown(player))
		{
                UI_GrumboireModal.OpenNext(this, UILibrary.GrumboirePage.main, -1);
		}
	}

	/// <summary>
	/// Waits a frame, then creates UIPlayer through I() if no instance exists, and waits one more
	/// frame after that.
	/// </summary>
	IEnumerator MakePortrait()
	{
		yield return 0;
		if (UIPlayer.instance == null)
		{
			UIPlayer.I();
			yield return 0;
		}
	}
	#endregion

	public void RenderQuest(int index, Transform root)
	{
		// SetDesc runs before QuestDescription is read.
		quests[index].SetDesc();
		
		root.Find("btn/text").GetComponent<TMPro.TMP_Text>().text = quests[index].QuestDescription();
		ColorQuest(root.Find("btn"), quests[index]);
		NPCName npc = quests[index].npc;
		if (npc != NPCName.nobody) 
		{
			root.Find("portrait").GetComponent<Image>().sprite = StaticNPCData.Get(npc).portrait;
			root.Find("portrait").GetComponent<Image>().SetNativeSize();
		}
		else root.Find("portrait").gameObject.SetActive(false);
	}

	public void ColorQuest(Transform btn, QuestStatus quest)
	{
		// The colour index wraps with modulo; for example, quest colour 5 with 4 colours uses
		// entry 1.
		btn.GetComponent<Image>().color = QuestLibrary.Get().questColours[quest.color % QuestLibrary.Get().questColours.Length].B;
	}
}
