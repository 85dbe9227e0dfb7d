/*
 * Runs the merchant's "sell" screen. It lists what the merchant will buy, lets the player pick one
 * item and a quantity, and pays them for it. The screen has two sliding sections, tracked by
 * `section`: 0 is the item list and 1 is the sell detail. `CellChosen` slides the list out and the
 * detail in, `SectionBack` reverses that, and cancel in `Update` either steps back or closes the
 * panel. `Init` must receive the merchant before the list is drawn, and `Refresh` re-runs it after
 * each sale. Merchant speech goes through the `MerchantTalk` coroutine, which cuts off any line
 * still being written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Prime31.ZestKit;
using UnityEngine;
using UnityEngine.UI;

public class UI_Seller : UI_Panel, IRecordInstance
{
	public static UI_Seller instance;

	private List<InventoryCell> itemsWhichCanBeSold;

	public ListBehaviourHandler itemsLbh;

	public ContainedText priceTotal;

	public TMPro.TMP_Text[] selectedItem_nameB;

	public RectTransform sellSection;

	public RectTransform selectSection;

	public TMPro.TMP_Text quantity;

	public RenderUIMesh selectedItem_mesh2;

	public AltButtonJuice2 sellBtn;

	/// <summary>
	/// False only while a `MerchantTalk` line is still being written. A new line waits on it.
	/// </summary>
	private bool canWrite = true;

	public MerchantData merchant;

	public GameObject noItems;

	public RenderUIMesh gummiesIcon;

	public ContainedText playerMoney;

	public TMPro.TMP_Text priceEach;

	public Image portrait;

	public TMPro.TMP_Text[] npcNames;

	public NewScrollingText dialogue;

	/// <summary>
	/// 0 while the item list is active, 1 while the sell detail is shown. `Update`, `SelectCell`
	/// and the section transitions branch on it.
	/// </summary>
	private int section;

	public float offset1;

	public float offset2;

	public float offset3;

	public float offset4;

	public GameObject buySection;

	public EaseType easeType;

	public EaseType easeType2;

	public float transitionTime;

	public float transitionTime2;

	public ITween<Vector2> hideTween;

	private ITween<Vector2> showTween;

	private int sellQuantity;

	private int selectedIndex;

	public AltButtonJuice2 moreButton;

	public AltButtonJuice2 lessButton;

	public void RecordInstance()
	{
		instance = this;
	}

	private void Start()
	{
		sellSection.gameObject.SetActive(value: false);
		canWrite = true;
		// The greeting runs only after `canWrite` is forced true, so it starts writing at once
		// instead of waiting on an earlier line.
		StartCoroutine(MerchantTalk(TextObject.Create("MiscDialogue/merchantWhatSell", "What do you want to sell to me?")));
	}

	public override void OnPanelIsClosing()
	{
		// Ends every child mesh render, with 0.05 passed to each `End` call.
		RenderUIMesh[] rums = GetComponentsInChildren<RenderUIMesh>();
		for (int i = 0; i < rums.Length; i++)
		{
			rums[i].End(0.05f);
		}
	}

	private NPCName MerchantNPC()
	{
        // The scene picks which NPC is trading. Any scene other than the seed shop or café gets
        // `nobody`. The result feeds name, portrait, price lookups and the statistics.
        switch (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn())
		{
		case SceneTag.seedShop:
			return NPCName.meed;
		case SceneTag.cafe:
			return NPCName.dubble;
		default:
			return NPCName.nobody;
		}
	}

	private void VisNPCStuff()
	{
		StaticNPCData staticNPCData = StaticNPCData.Get(MerchantNPC());
		TMPro.TMP_Text[] nameTexts = npcNames;
		for (int i = 0; i < nameTexts.Length; i++)
		{
			nameTexts[i].text = staticNPCData.npcName_obj;
		}
		portrait.sprite = staticNPCData.portrait;
	}

	public void Init(MerchantData merch)
	{
		moreButton.SetRepeatAction(IncreaseQuantity);
		lessButton.SetRepeatAction(DecreaseQuantity);
		VisNPCStuff();
		gummiesIcon.Render(GraphicsLibrary.Get().gummiesMesh, GraphicsLibrary.Get().justForGummies);
		playerMoney.text = ManagerSingleton<InventoryManager>.I().quantifiedMoneyAsString;
		merchant = merch;
		itemsWhichCanBeSold = merch.GetItems();
		// An empty stock hides both sections and shows the `noItems` object instead.
		if (itemsWhichCanBeSold.Count == 0)
		{
			sellSection.gameObject.SetActive(value: false);
			selectSection.gameObject.SetActive(value: false);
			noItems.SetActive(value: true);
		}
		itemsLbh.renderDelegate += DrawCell;
		itemsLbh.selectDelegate += SelectCell;
		itemsLbh.submitDelegate += CellChosen;
		itemsLbh.FillList(itemsWhichCanBeSold.Count);
		// This keeps the remembered selection inside a stock that may have shrunk after a sale.
		// With 0 items it becomes -1, which is why the focus call below is guarded by the count
		// check.
		if (selectedIndex >= itemsWhichCanBeSold.Count)
		{
			selectedIndex = itemsWhichCanBeSold.Count - 1;
		}
		if (itemsWhichCanBeSold.Count != 0)
		{
			ManagerSingleton<UIManager>.I().SelectAButton(itemsLbh.uiList.items[selectedIndex].transform);
		}
	}

	private IEnumerator MerchantTalk(string t)
	{
		// While another line is mid-write, `End` is called on the dialogue each frame. The wait
		// lasts until the coroutine that started that line sees it complete and sets `canWrite`
		// back to true.
		while (!canWrite)
		{
			this.dialogue.End();
			yield return null;
		}
		this.dialogue.BeginWrite(t);
		canWrite = false;
		while (!this.dialogue.IsComplete())
		{
			yield return null;
		}
		canWrite = true;
	}

	public void Refresh()
	{
		itemsLbh.Reset();
		// The panel is rebuilt from the current scene's merchant data, so owned amounts and the
		// list length match the inventory after a sale.
		Init(SceneInfo.Get(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn()).merchant);
		SimpleScroller2 scroller = GetComponentInChildren<SimpleScroller2>();
		if (scroller)
		{
			scroller.FetchButtons();
		}
	}

	private void Update()
	{
		// Input is ignored during closing and while a section slide runs, so cancel can't fire
		// mid-transition.
		if (!closing && !Tweening())
		{
			Rewired.Player player;
			InputController.GetInputObjects(out var c, out player);
			if (c.CancelBtn(player))
			{
				if (section == 1)
				{
					StartCoroutine(MerchantTalk(TextObject.Create("MiscDialogue/merchantWhatElse", "What else you got?")));
					SectionBack();
				}
				else
				{
					BeginClose();
				}
			}
		}
	}

	/// <summary>
	/// Returns true while either the show or the hide slide is running. `SectionBack`, `CellChosen`
	/// and `SellItem` use it to avoid starting overlapping slides.
	/// </summary>
	private bool Tweening()
	{
		if (showTween != null && showTween.isRunning())
		{
			return true;
		}
		if (hideTween != null && hideTween.isRunning())
		{
			return true;
		}
		return false;
	}

	private void SectionBack()
	{
		// Returns focus to the list row at `selectedIndex`, the item just viewed or sold.
		if (!Tweening())
		{
			StartCoroutine(HideSection(sellSection, offset3));
			StartCoroutine(ShowSection(selectSection, offset4));
			section = 0;
			ManagerSingleton<UIManager>.I().SelectAButton(itemsLbh.uiList.items[selectedIndex].transform);
			buySection.SetActive(value: false);
		}
	}

	/// <summary>
	/// Render callback for one list row. It shows the item sprite, the merchant's per-unit price
	/// for this NPC and how many the player holds.
	/// </summary>
	public void DrawCell(int index, Transform root)
	{
		CollectableItem template = itemsWhichCanBeSold[index].template;
		root.Find("btn/img").GetComponent<Image>().sprite = template.Sprite;
		int sellPrice = merchant.GetSellPrice(itemsWhichCanBeSold[index].template, MerchantNPC());
		UI_Panel.SetText("priceText", root, sellPrice.ToString());
		UI_Panel.SetText("quantity_text", root, itemsWhichCanBeSold[index].amt.ToString());
	}

	public void SelectCell(int index, Transform root)
	{
		// Highlight changes are ignored while the sell detail is open, so moving focus there
		// doesn't overwrite the chosen item's preview.
		if (section != 1)
		{
			sellSection.gameObject.SetActive(value: true);
			InventoryCell inventoryCell = itemsWhichCanBeSold[index];
			TMPro.TMP_Text[] nameTexts = selectedItem_nameB;
			for (int i = 0; i < nameTexts.Length; i++)
			{
				nameTexts[i].text = inventoryCell.template.DisplayName();
			}
			selectedItem_mesh2.Render(inventoryCell.template.GetUIMesh(), GraphicsLibrary.Get().biggerSwatch);
			TextObject textObject = TextObject.Create("UI_General/merchant_youHave", "You have {0}");
			UI_Panel.SetText("quantity_text", sellSection, textObject.ToString(inventoryCell.amt));
			int sellPrice = merchant.GetSellPrice(inventoryCell.template, MerchantNPC());
			priceEach.text = sellPrice.ToString();
			UI_Panel.SetText("eachAbbrev", sellSection, TextObject.Create("UI_General/merchant_eachAbbreviation", "ea."));
		}
	}

	public void CellChosen(int index, Transform root)
	{
		if (!Tweening())
		{
			section = 1;
			StartCoroutine(HideSection(selectSection, offset1));
			StartCoroutine(ShowSection(sellSection, offset2));
			selectedIndex = index;
			// Quantity restarts at 1 for each newly chosen item.
			sellQuantity = 1;
			RenderSellSection();
			buySection.SetActive(value: true);
			ManagerSingleton<UIManager>.I().SelectAButton(sellBtn.transform);
			CollectableItem template = itemsWhichCanBeSold[index].template;
			int sellPrice = merchant.GetSellPrice(template, MerchantNPC());
			TextObject textObject = TextObject.Create("MiscDialogue/merchantOooh", "Ooohh a {0}, I can give you {1} for each of these.");
			// The price is paired with the gummy name for that count and coloured. For example,
			// price 5 becomes the number 5, then that name, wrapped in the colour tags, and this
			// fills slot {1} of the line.
			string priceText = $"{sellPrice} {ItemLibrary.Get().gummy.QuantifiedName(sellPrice)}";
			priceText = "<color=#BF318C>" + priceText + "</color>";
			string line = textObject.ToString(new string[] { template.DisplayName(), priceText });
			StartCoroutine(MerchantTalk(line));
		}
	}

	public void SellItem()
	{
		if (!Tweening())
		{
			InventoryCell inventoryCell = itemsWhichCanBeSold[selectedIndex];
			// The items are removed from the stack and the money is added next. The payout is
			// price × quantity, so 12 each × 3 sold gives 36.
			inventoryCell.ConsumeAmt(sellQuantity);
			int price = merchant.GetSellPrice(inventoryCell.template, MerchantNPC());
			price *= sellQuantity;
			ManagerSingleton<InventoryManager>.I().RecieveMoney(price);
			SectionBack();
			StartCoroutine(Thanks());
			// `Refresh` runs after the sale so the list rebuilds from the updated inventory.
			Refresh();
			// The crafted-item counter counts only templates flagged as craftable. The
			// per-merchant counters that follow count only in the matching scene.
			if ((inventoryCell.template != null) && inventoryCell.template.canBeCrafted)
			{
				ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.sellCraftedItem, sellQuantity);
			}
			if (MerchantNPC() == NPCName.meed)
			{
				ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.sellItem_meed, sellQuantity);
			}
			if (MerchantNPC() == NPCName.dubble)
			{
				ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.sellItem_dubble, sellQuantity);
				ManagerSingleton<Patoots.PatootManager>.I().ActionOcurred(Patoots.PatootAction.sellToDubble_specific, sellQuantity, inventoryCell.template.idWithoutLetters);
			}
			ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.sellItem, sellQuantity);
			ManagerSingleton<Stats.Statistics>.I().LogAction_SpecificItem(Stats.ActionType.sellItem_specific, inventoryCell.template, sellQuantity);
		}
	}

	private IEnumerator Thanks()
	{
		StartCoroutine(MerchantTalk(TextObject.Create("MiscDialogue/merchantThankYou", "Thank you!")));
		// The wait uses real time, so it isn't affected by time scale. The second line then cuts
		// off the first if it is still writing.
		yield return new WaitForSecondsRealtime(1f);
		StartCoroutine(MerchantTalk(TextObject.Create("MiscDialogue/merchantGotAnythingElse", "Got anything else?")));
	}

	public void MaxQuantity()
	{
		// Sets the quantity to the whole stack. `QuantityUpdated` then disables the "more" button.
		sellQuantity = itemsWhichCanBeSold[selectedIndex].amt;
		QuantityUpdated();
	}

	public IEnumerator HideSection(RectTransform rt, float pos)
	{
		// Waits for a previous hide slide to finish before starting another, so two hides never
		// fight over `hideTween`.
		if (hideTween != null)
		{
			while (hideTween.isRunning())
			{
				yield return null;
			}
		}
		Transform transform = rt.Find("dimmer");
		if (transform)
		{
			// The section being hidden is dimmed to 0.8 alpha over 0.3s, if it has a "dimmer"
			// child. It also stops taking input.
			transform.GetComponent<Image>().ZKalphaTo(0.8f, 0.3f).setIsTimeScaleIndependent().start();
		}
		rt.GetComponent<CanvasGroup>().interactable = false;
		// Sections slide only horizontally, to x = `pos`, at a fixed y of -93.8.
		hideTween = rt.ZKanchoredPositionTo(new Vector2(pos, -93.8f), transitionTime2).setIsTimeScaleIndependent().setEaseType(easeType2);
		hideTween.start();
	}

	public IEnumerator ShowSection(RectTransform rt, float pos)
	{
		if (showTween != null)
		{
			while (showTween.isRunning())
			{
				yield return null;
			}
		}
		// Mirrors `HideSection`: the section becomes interactable right away and its dimmer fades
		// to 0.
		rt.GetComponent<CanvasGroup>().interactable = true;
		Transform transform = rt.Find("dimmer");
		if (transform)
		{
			transform.GetComponent<Image>().ZKalphaTo(0f, 0.3f).setIsTimeScaleIndependent().start();
		}
		showTween = rt.ZKanchoredPositionTo(new Vector2(pos, -93.8f), transitionTime).setIsTimeScaleIndependent().setEaseType(easeType);
		showTween.start();
	}

	public void RenderSellSection()
	{
		InventoryCell inventoryCell = itemsWhichCanBeSold[selectedIndex];
		selectedItem_mesh2.Render(inventoryCell.template.GetUIMesh(), GraphicsLibrary.Get().biggerSwatch);
		TMPro.TMP_Text[] nameTexts = selectedItem_nameB;
		for (int i = 0; i < nameTexts.Length; i++)
		{
			nameTexts[i].text = inventoryCell.template.DisplayName();
		}
		priceEach.text = merchant.GetSellPrice(inventoryCell.template, MerchantNPC()).ToString();
		QuantityUpdated();
	}

	public void QuantityUpdated()
	{
		quantity.text = "x " + sellQuantity;
		int price = merchant.GetSellPrice(itemsWhichCanBeSold[selectedIndex].template, MerchantNPC());
		price *= sellQuantity;
		priceTotal.text = price.ToString();
		// The buttons hold the quantity between 1 and the owned amount, without greying out. With
		// 4 owned, "less" is off at 1 and "more" is off at 4.
		if (sellQuantity <= 1)
		{
			lessButton.Disable(greyout: false);
		}
		else
		{
			lessButton.UnDisable(greyOut: false);
		}
		if (sellQuantity >= itemsWhichCanBeSold[selectedIndex].amt)
		{
			moreButton.Disable(greyout: false);
		}
		else
		{
			moreButton.UnDisable(greyOut: false);
		}
	}

	public void IncreaseQuantity()
	{
		// Repeat actions check the disabled state, so holding a button stops at the bounds set by
		// `QuantityUpdated`.
		if (!moreButton.IsDisabled())
		{
			sellQuantity++;
			QuantityUpdated();
		}
	}

	public void DecreaseQuantity()
	{
		if (!lessButton.IsDisabled())
		{
			sellQuantity--;
			QuantityUpdated();
		}
	}
}
