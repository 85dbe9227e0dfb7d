/*
 * Runs the friends page of the grumboire, with a list of befriendable NPCs and a detail view for
 * the selected one. Init orders the NPCs and fills the list handler. Each row is drawn by
 * UI_AlmanacFriend through RenderNPC. Selecting a row calls Deets, which fills the portrait, name,
 * hanker item, location, clubhouse and a six-slot sticker list drawn by RenderSticker. curNPC is
 * the state shared between Deets and RenderSticker, and Update handles closing and paging through
 * UI_GrumboireModal.
 */
using System.Collections;
using System.Collections.Generic;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_AlmanacFriends : UI_Panel, IRecordInstance, IGrumboirePage {
	#region Startup
	public static UI_AlmanacFriends instance;

	public void RecordInstance() { instance = this; }

	public ListBehaviourHandler npcsLbh;
	public ListBehaviourHandler stickersLbh;
	
	public void Init()
	{
		// Met NPCs are moved ahead of unmet ones, and each group keeps the library's order; for
		// example, [A unmet, B met, C unmet] becomes [B, A, C].
		befriendable = NPCLibrary.Get().GetBefriendableNPCs();
		List<NPCName> npcerino = new List<NPCName>();
		for (int i = 0; i < befriendable.Count; i++)
		{
			NPCName b = befriendable[i];
			NPCStatus sta = NPCStatus.Get(b);
			if (sta.met) npcerino.Add(b);
		}
		for (int i = 0; i < befriendable.Count; i++)
		{
			NPCName b = befriendable[i];
			NPCStatus sta = NPCStatus.Get(b);
			if (!sta.met) npcerino.Add(b);
		}
		befriendable = npcerino;

		// The handlers are added with +=, so every Init call adds another subscription to the same
		// handler.
		npcsLbh.renderDelegate += RenderNPC;
		npcsLbh.selectDelegate += SelectNPC;
		npcsLbh.FillList(befriendable.Count);
		// Selects the first row, which is a met NPC whenever any NPC has been met.
		npcsLbh.TryToSelectIndex_FallBacktoClosest(0);
	}
	
	/// <summary>
	/// Waits one frame before reversing the rows, giving the list time to create its children
	/// first.
	/// </summary>
	IEnumerator RevRoutine()
	{
		yield return 0;
		ReverseGridLayoutGroup(npcsLbh.transform);
	}

	/// <summary>
	/// The grid is turned off so it does not lay the children out again. The children are stored
	/// before any are moved because SetAsFirstSibling changes the child indices. Moving each one to
	/// the front in turn reverses the order: A,B,C becomes B,A,C and then C,B,A.
	/// </summary>
	public void ReverseGridLayoutGroup(Transform t)
	{
		t.GetComponent<GridLayoutGroup>().enabled = false;
		Transform[] all = new Transform[t.childCount];
		for (int i = 0; i < all.Length; i++)
		{
			all[i] = t.GetChild(i);
		}

		for (int i = 0; i < all.Length; i++)
		{
			all[i].SetAsFirstSibling();
		}
	}

	/// <summary>
	/// index refers to the reordered befriendable list that was built in Init.
	/// </summary>
	public void SelectNPC(int index, Transform root)
	{
		NPCName npc = befriendable[index];
		Deets(npc);
	}

	public void Deets(NPCName npc)
	{
		// curNPC has to be set before the sticker list is filled, because RenderSticker reads it.
		curNPC = npc;
		NPCStatus status = NPCStatus.Get(npc);

		deets_met.SetActive(status.met);
		deets_notMet.SetActive(!status.met);

		// For an unmet NPC only the not-met view is switched on, and the other fields keep
		// whatever the previous NPC left in them.
		if (!status.met) return;

		DrawQuest(status);
		
		// portrait and color
		portrait_bg.color = StaticNPCData.Get(npc).npcColors[0];
		Sprite spr = StaticNPCData.Get(npc).portrait;
		portrait.sprite = spr;
		portrait.SetNativeSize();

		// name
		npcName.SetText(StaticNPCData.Get(npc).npcName_obj);

		// hanker is the thing they need
		bool shouldDrawHanker = (status.hanker != null) && !status.hankerRecieved && SystemToggle.HankerbotIsRunning();
		hankerRoot.SetActive(shouldDrawHanker);
		if (shouldDrawHanker) hankerItemSprite.sprite = status.hanker.Sprite;

		// display the name of the current scene
		SceneInfo scene = status == null ? null : SceneInfo.Get(status.currentScene);
		string scenestring = scene == null ? "?" : scene.sceneVisualName_obj;
		scenestring = "<font=\"FredokaOne-Regular SDF\">"+scenestring+"</font>";
		string locationtxt = TextObject.Create("UI_General/locationPrefix", "location: {0}").ToString(scenestring);
		currentLocation.text = locationtxt;

		// stickers
		stickersLbh.Reset();
		stickersLbh.renderDelegate += RenderSticker;
		stickersLbh.FillList(6);
		// The sticker area's parent is hidden while the friendship system is off.
		stickersLbh.transform.parent.gameObject.SetActive(SystemToggle.Friendship());


		// club house
		Clubhouse cl = StaticNPCData.Get(npc).clubhouse;
		// An NPC without a clubhouse shows its reason text instead of the formatted clubhouse
		// name.
		if (cl == Clubhouse.none)
		{
			clubhouse.text = StaticNPCData.Get(npc).noClubhouseReason_obj;
		}
		else
		{
			string txt = TextLibrary.ClubhouseName(cl);
			TextObject to = TextObject.Create("UI_General/clubhouseString", "<color=#5ea2ef>Club</color>: {0}");
			clubhouse.text = to.ToString(txt);
		}
	}

	public void DrawQuest(NPCStatus status)
	{

	}
	#endregion

	#region StickerRendering
	public Image portrait;
	public Image portrait_bg;
	public ContainedText npcName;
	NPCName curNPC;
	public TMP_Text currentLocation;
	public ContainedText clubhouse;
	public Image hankerItemSprite;
	public GameObject hankerRoot;
	public List<NPCName> befriendable;

	/// <summary>
	/// Draws one of six sticker slots. Owned stickers fill slots from 0, and the slot just after
	/// the last owned one (index == length) shows the friendship meter in colorA. Any later empty
	/// slot is tinted colorB. With 2 stickers, slots 0 and 1 show stickers, slot 2 shows the meter,
	/// and slots 3 to 5 are greyed-out previews.
	/// </summary>
	public void RenderSticker(int index, Transform root)
	{
		int[] stix = NPCStatus.Get(curNPC).stickers;
		// A null sticker array counts as zero stickers, so slot 0 then carries the meter.
		int length = stix == null ? 0 : stix.Length;

		int stickerName = -1;
		if (stix != null && index >= 0 && index < stix.Length)
		{
			stickerName = stix[index];
		}

		Image im = root.Find("sticker").GetComponent<Image>();
		Image empty = root.Find("noSticker").GetComponent<Image>();
		UI_LinearMeter meter =  root.GetComponentInChildren<UI_LinearMeter>();

		meter.gameObject.SetActive(length == index);

		if (stickerName == -1)
		{
			empty.gameObject.SetActive(true);
			// Empty slots preview the NPC's liked sticker for the same index, so stickersILike
			// needs an entry for every empty slot up to index 5.
			int fakeSprite = StaticNPCData.Get(curNPC).stickersILike[index];
			empty.sprite = NPCLibrary.Get().stickers[fakeSprite].Sprite;
			im.gameObject.SetActive(false);

			if (length == index)
			{
				empty.color = colorA;
				// Friendship points are shown against the points one sticker takes.
				meter.HardSet(NPCStatus.Get(curNPC).friendshipPoints, NumberLibrary.pointsPerSticker);
				// The meter uses the preview sprite of the sticker being worked towards.
				meter.meterImg.sprite = empty.sprite;
			}
			else
			{
				empty.color = colorB;
			}

		}

		else
		{
			im.gameObject.SetActive(true);
			im.sprite = NPCLibrary.Get().stickers[stickerName].Sprite;
			empty.gameObject.SetActive(false);
		}
	}

	public Color colorA;
	public Color colorB;

	/// <summary>
	/// Each row's root needs a UI_AlmanacFriend component to draw the NPC.
	/// </summary>
	public void RenderNPC(int index, Transform root)
	{
		NPCName npc = befriendable[index];
		root.GetComponent<UI_AlmanacFriend>().Draw(npc);
	}
	#endregion

	#region close thiso
	/// <summary>
	/// Closes the modal before this page's own panel.
	/// </summary>
	void CloseThis()
	{
		UI_GrumboireModal.Close();
		BeginClose();
	}

	void Update()
	{
		// Input is ignored once closing has begun, so a close is not triggered a second time.
		if (closing) return;

		InputController I;
		Rewired.Player player;
		InputController.GetInputObjects(out I, out player);

		// cancel or open the almanac
		if ( I.CancelBtn(player) || 
			(I.GrumboireBtn(player) && MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.keyboardAndMouse))
		{
			CloseThis();
		}

		// switch pages
		if (I.TabRightBtn(player) || I.HotItemUp(player))
		{
                UI_GrumboireModal.OpenNext(this, UILibrary.GrumboirePage.friends, 1);
		}
		if (I.TabLeftBtn(player) || I.HotItemDown(player))
		{
                UI_GrumboireModal.OpenNext(this, UILibrary.GrumboirePage.friends, -1);
		}
	}

	public UILibrary.GrumboirePage PageOfGrumboire()
	{
		return UILibrary.GrumboirePage.friends;
	}
	#endregion

	[Header("OLD SHIT")]
	public GameObject deets_met;
	public GameObject deets_notMet;
	public GameObject quest;

}
