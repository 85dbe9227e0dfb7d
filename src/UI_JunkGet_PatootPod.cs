/*
 * Shows a single item in a popup over the shared generic modal and adds it to the player's
 * inventory on confirmation. Awake fetches the generic modal and randomizes its color. Go stores
 * the item and starts GoRoutine, which animates in and fills in the header, description, mesh and
 * name. GetItems adds the item, waits 0.3 s, runs onClose and closes, and closing also closes the
 * generic modal.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Prime31.ZestKit;

public class UI_JunkGet_PatootPod : UI_Panel, IRecordInstance
{
	public static UI_JunkGet_PatootPod instance;
	public Transform circle;
	public EaseType ease1;
	public EaseType ease2;
	public EaseType ease3;
	public EaseType ease4;
	public float duration1;
	public float duration2;
	public float duration3;
	public float duration4;
	public float wait1;
	public float wait2;
	public float wait3;
	public float wait4;
	public Transform creatureNameBox;

	/// <summary>
	/// Set by Go; ShowInventoryItem does nothing while it is null.
	/// </summary>
	OobletsItem itm;

	public Transform meshHook;

	public ContainedText descriptionOfItem;

	/// <summary>
	/// Optional callback that CloseJunkGet runs just before the close begins.
	/// </summary>
	public System.Action onClose;

	public TMP_Text[] headerTexts;

	bool gettingItems;

	public ContainedText itemName_text;

	public void RecordInstance ()
	{
		instance = this;
	}

	/// <summary>
	/// Returns a fixed 1.3 font size scale for this panel.
	/// </summary>
	public override float fontSizeScale
	{
		get
		{
			return 1.3f;
		}
	}

	public void Awake ()
	{
		// Gets the generic modal panel from UIManager before its static instance is used.
		UIManager.I().GetPanel<UI_GenericModal>();
		UI_GenericModal.instance.RandomizeColor();
	}

	/// <summary>
	/// Raises this panel's sorting order to 160, above the generic modal's 150. It also places this
	/// panel's modal and panel children at z -2000 and -2100, further along negative z than the
	/// generic modal at -1900.
	/// </summary>
	public void ForegroundForGrumboire()
	{
		Transform modal = UI_GenericModal.instance.transform;

		modal.GetComponent<Canvas>().sortingOrder = 150;
		GetComponent<Canvas>().sortingOrder = 160;

		modal.Find("modal").localPosition = new Vector3(0, 0, -1900);
		transform.Find("modal").localPosition = new Vector3(0, 0, -2000);
		transform.Find("panel").localPosition = new Vector3(0, 0, -2100);
	}

	public void Go (OobletsItem item)
	{
		itm = item;
		StartCoroutine (GoRoutine ());
	}

	IEnumerator GoRoutine ()
	{

		// The name box starts at zero scale and grows to 1.5 after wait2, while the circle grows
		// to 1.551072 over duration3.
		creatureNameBox.transform.localScale = Vector3.zero;

		circle.ZKlocalScaleTo (new Vector3 (1.551072f, 1.551072f, 1.551072f), duration3).setEaseType (ease3).setIsTimeScaleIndependent ().start ();

		yield return new WaitForSecondsRealtime (wait2);

		creatureNameBox.transform.ZKlocalScaleTo (new Vector3 (1.5f, 1.5f, 1.5f), duration2).setEaseType (ease2).setIsTimeScaleIndependent ().start ();

		yield return new WaitForSecondsRealtime (wait1);

		ShowInventoryItem ();
		ServiceSingleton<AudioManager>.I ().PlaySequence (AudioLibrary.Get ().junkGet);

	}

	public override void OnPanelIsClosing ()
	{
		RenderUIMesh[] comps = GetComponentsInChildren<RenderUIMesh> ();
		foreach (RenderUIMesh c in comps) {
			c.End (0.05f);
		}

		UI_GenericModal.CloseIfInstanced ();
	}

	void ShowInventoryItem ()
	{
		if (itm == null) {
			return;
		}

		ShowInventoryItem (itm);
	}

	/// <summary>
	/// Writes the same text into four header slots, so headerTexts needs at least four entries.
	/// </summary>
	void HeaderText (string t)
	{
		headerTexts[0].text = t;
		headerTexts[1].text = t;
		headerTexts[2].text = t;
		headerTexts[3].text = t;
	}

	void ShowInventoryItem (OobletsItem item)
	{
		descriptionOfItem.gameObject.SetActive ( true);
		HeaderText (TextObject.Quick("ok cool.", "UI_Misc", 20));
		descriptionOfItem.SetText(item.GetDescription(true));
		RenderUIMesh uiMesh = GetUIMesh ();
		item.RenderUIMesh (uiMesh);

		itemName_text.gameObject.SetActive(true);
		itemName_text.SetText(item.DisplayName(false));
	}

	RenderUIMesh GetUIMesh ()
	{
		return GetComponentInChildren<RenderUIMesh> ();
	}

	public void GetItems ()
	{
		// gettingItems is never cleared here, so only the first accepted press adds the item and
		// closes.
		if (opening || closing || gettingItems) {
			return;
		}

		gettingItems = true;
		StartCoroutine (GetItemsRoutine ());
	}

	/// <summary>
	/// Runs onClose first, then either an instant or an animated close; GetItemsRoutine asks for
	/// the animated one.
	/// </summary>
	void CloseJunkGet(bool instant = false)
	{
		if(onClose != null)
		{
			onClose();
		}
		if(instant)
		{
			BeginInstantClose();
		}
		else
		{
			BeginClose();
		}
	}

	IEnumerator GetItemsRoutine ()
	{

		// Adds one unit of the item, cast to CollectableItem, before the wait and the close.
		InventoryManager.PlayerInv ().Add (itm as CollectableItem, 1);

		yield return new WaitForSecondsRealtime (0.3f);

		CloseJunkGet(false);

	}

}
