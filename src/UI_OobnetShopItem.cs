/*
 * One row of the shop list. Setup takes the item and an owned count, where -1 means sold out; a
 * sold-out row disables its button and shows the sold-out object. The row's colour is picked from
 * a seed derived from the item's uuid. AttemptBuy opens the purchase popup with the stored item
 * and count.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class UI_OobnetShopItem : MonoBehaviour {
	public Image[] itemIcon;
	public Button selectButton;
	public TMP_Text[] nameText;
	public TMP_Text[] costText;
	public GameObject soldOutObj;
	public CollectableItem entryItem;
	[NonSerialized] public bool soldOut;
	private int ownedAmount;
	public TMP_Text soldOutText;
	public Image costBg;
	public Image btnBg;
	public SimpleScroller2 scrollRectIBelongTo;
	public AltButtonJuice2 button;

	/// <summary>
	/// ownedAmt is stored so that AttemptBuy can pass it on to the purchase popup.
	/// </summary>
	public void Setup(CollectableItem furnitureItem, int ownedAmt, UI_OobnetShop from) {
		ownedAmount = ownedAmt;
		soldOut = ownedAmt == -1;
		if (soldOut) {
			button.Disable(false);
		} else {
			button.UnDisable(false);
		}
		soldOutText.text = UI_Oobnet_Purchase.soldOut.ToString();
		SetupColors(furnitureItem, from);
		MultSprite(itemIcon, furnitureItem.sprite);
		MultText(nameText, furnitureItem.DisplayName(false));
		MultText(costText, furnitureItem.OobnetPrice(false, PurchaseHook.Currency.gummies).ToString());
		entryItem = furnitureItem;
		soldOutObj.SetActive(soldOut);
	}
	/// <summary>
	/// Seeding from the uuid gives an item the same colour on every setup. %= 3 limits the pick to
	/// the first three entries: with five colours, a roll of 4 becomes 1. The global seed is then
	/// reset from the clock so later Random calls do not follow the item's seed.
	/// </summary>
	void SetupColors(CollectableItem furnitureItem, UI_OobnetShop from) {
		UnityEngine.Random.InitState(furnitureItem.SeedFromUuid());
		var clrIndex = UnityEngine.Random.Range(0, from.colors.Length);
		clrIndex %= 3;
		UnityEngine.Random.InitState((int)DateTime.Now.Ticks);
		this.costBg.color = from.colors[clrIndex].A;
		this.btnBg.sprite = from.colors_bgs[clrIndex];
		itemIcon[0].color = from.colors[clrIndex].B;
	}
	void MultSprite(Image[] itemIcon, Sprite sprite) {
		foreach (Image icon in itemIcon) {
			icon.sprite = sprite;
		}
	}
	void MultText(TMP_Text[] textComponents, string text) {
		foreach (TMP_Text textComponent in textComponents) {
			textComponent.text = text;
		}
	}
	public void AttemptBuy(UI_OobnetShop src) {
		if (soldOut) {
			return;
		}
		if (button.IsDisabled()) {
			return;
		}
		ManagerSingleton<UIManager>.I().GetPanel<UI_Oobnet_Purchase>(null, 0, -1).Init(entryItem, src, ownedAmount);
	}

	/// <summary>
	/// The background is shown only when IsOutsideBounds, with a -200 margin, returns -1.
	/// </summary>
	private void Update() {
		float outside = this.scrollRectIBelongTo.IsOutsideBounds(this.transform as RectTransform, -200.0f);
		if (outside == -1) {
			this.btnBg.gameObject.SetActive(true);
		} else {
			this.btnBg.gameObject.SetActive(false);
		}
	}
}
