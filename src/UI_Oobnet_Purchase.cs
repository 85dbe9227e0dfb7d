/*
 * Popup for buying a single shop item, which also holds the static localized strings the Oobnet
 * pages share. Init receives the item, its shop and an owned count. It builds the address, renders
 * the item and records whether the player can afford it. Buy charges the price, adds the item,
 * refreshes the shop list and closes the popup; a cancel press while the popup is topmost closes
 * it too.
 */
using System;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_Oobnet_Purchase : UI_OobnetPage, IRecordInstance {
	public static UI_Oobnet_Purchase instance;
	/// <summary>
	/// Set by Init and used by Buy, so Buy must only run after Init.
	/// </summary>
	private CollectableItem purchaseItem;
	public PurchaseWindow purchasePanel;
	private UI_OobnetShop shopUI;
	public static TextObject exclusive;
	public static TextObject supplied;
	public static TextObject ownedAmt;
	public static TextObject soldOut;
	public static TextObject searchPlaceholder;
	public static TextObject costPrefix;
	public static TextObject youHavePrefix;

	/// <summary>
	/// The address displayed in the address bar of a furniture shop window
	/// </summary>
	public static TextObject furnitureAddress;
	/// <summary>
	/// The address displayed in the address bar of a clothing shop window
	/// </summary>
	public static TextObject clothingAddress;
	/// <summary>
	/// The address of the Ooble home page
	/// </summary>
	public static TextObject homeAddress;
	/// <summary>
	/// The address of the ochresponse panel
	/// </summary>
	public static TextObject ohcMessageAddress;
	/// <summary>
	/// The string displayed to the left of the search bar as the logo for Ooble.
	/// </summary>
	public static TextObject oobleLogoString;
	/// <summary>
	/// Address of plennys.oob
	/// </summary>
	public static TextObject plennysAddress;
	/// <summary>
	/// OCH response panel text
	/// </summary>
	public static TextObject ohcMessage0;
	/// <summary>
	/// OCH response panel text
	/// </summary>
	public static TextObject ohcMessage1;
	/// <summary>
	/// OCH response panel text
	/// </summary>
	public static TextObject ohcMessage2;
	/// <summary>
	/// OCH response panel text
	/// </summary>
	public static TextObject ohcMessage3;
	/// <summary>
	/// Message, petition panel
	/// </summary>
	public static TextObject petitionMessage;
	/// <summary>
	/// Message, petition panel
	/// </summary>
	public static TextObject petitionMessageAddress;
	/// <summary>
	/// Petition panel
	/// </summary>
	public static TextObject petitionAddress;
	/// <summary>
	/// Address of the grocery shop
	/// </summary>
	public static TextObject groceryAddress;
	/// <summary>
	/// Furniture button on the root menu of Ooble
	/// </summary>
	public static TextObject furnitureBtn;

	/// <summary>
	/// Clothing button for the root of Ooble
	/// </summary>
	public static TextObject clothingBtn;

	/// <summary>
	/// Button for Ooble root, petitions
	/// </summary>
	public static TextObject petitionBtn;

	/// <summary>
	/// Button for the Ooble root page, Plennys
	/// </summary>
	public static TextObject plennysBtn;

	/// <summary>
	/// Button for the root of Ooble, grocery shop
	/// </summary>
	public static TextObject groceryBtn;

	/// <summary>
	/// Computed once in Init from the price and current money; Buy relies on this value and does
	/// not check the money again.
	/// </summary>
	private bool canAfford;

	public void RecordInstance() {
		instance = this;
	}
	/// <summary>
	/// Must run before any page reads these statics: the shop's search box uses searchPlaceholder
	/// and the item rows use soldOut. Strings containing {0} are filled later through ToString with
	/// an argument, as Init does with ownedAmt.
	/// </summary>
	public static void LocalizeStrings() {
		exclusive = TextObject.QuickObj("An online exclusive!", "UI_Oobnet", 20, "", "");
		supplied = TextObject.QuickObj("Supplied by {0}!", "UI_Oobnet", 20, "", "");
		ownedAmt = TextObject.QuickObj("Already Owned: {0}", "UI_Oobnet", 20, "", "");
		soldOut = TextObject.QuickObj("Sold Out", "UI_Oobnet", 20, "", "");
		searchPlaceholder = TextObject.QuickObj("Search...", "UI_Oobnet", 20, "", "");
		costPrefix = TextObject.Create("UI_Oobnet/costPrefix", "Cost: {0}", "");
		youHavePrefix = TextObject.Create("UI_Oobnet/youHavePrefix", "You Have: {0}", "");
		furnitureAddress = TextObject.Create("UI_Oobnet/furnitureAddress", "oobazon.oob/furniture", "");
		clothingAddress = TextObject.Create("UI_Oobnet/clothingAddress", "oobazon.oob/clothing", "");
		groceryAddress = TextObject.Create("UI_Oobnet/groceryAddress", "oobazon.oob/grocery", "");
		homeAddress = TextObject.Create("UI_Oobnet/homeAddress", "ooble.oob", "");
		plennysAddress = TextObject.Create("UI_Oobnet/plennysAddress", "plennys.oob/plennys%20plus", "");
		oobleLogoString = TextObject.Create("UI_Oobnet/oobleLogoString", "Ooble", "");
		ohcMessageAddress = TextObject.Create("UI_Oobnet/ochMessageAddress", "affect.oob/message/0473265", "");
		ohcMessage0 = TextObject.Create("UI_Oobnet/ohcMessage0", "Official message from the OHC", "");
		ohcMessage1 = TextObject.Create("UI_Oobnet/ohcMessage1", "Congratulations on your successful petition!\n\n" +
		                                                         "As you likely know, per OHC bylaw 27B-6, any Oobnet petition that receives 100 signatures is entitled to an official response from the OHC to address the matter.\n\n" +
		                                                         "The OHC's response to your petition is as follows:", "");
		ohcMessage2 = TextObject.Create("UI_Oobnet/ohcMessage2", "NO", "");
		ohcMessage3 = TextObject.Create("UI_Oobnet/ohcMessage3", "Best regards,\n" +
		                                                         "The Ooblet High Council", "");
		petitionMessage = TextObject.Create("UI_Oobnet/petitionMessage", "I work for the \"Ooblet High Council\" and am sick of what they're doing to Oob. They're not what they appear to be.\n\n" +
		                                                                 "I will tell you everything but we need to talk in person.\n\n" +
		                                                                 "There's a secret passageway <color=#F62E2E>in the rocks</color> of the Wildlands. Go through it and I'll meet you at the offices beyond the factory.\n\n" +
		                                                                 "-Incogbeeto", "");
		petitionMessageAddress = TextObject.Create("UI_Oobnet/petitionMessageAddress", "oobmail.oob/message/19d4a265", "");
		petitionAddress = TextObject.Create("UI_Oobnet/petitionAddress", "affect.oob/campaign/1d8k003", "");

		furnitureBtn = TextObject.Create("UI_Oobnet/furnitureBtn", "Oobazon Furniture", "");
		clothingBtn = TextObject.Create("UI_Oobnet/clothingBtn", "Oobazon Clothing", "");
		groceryBtn = TextObject.Create("UI_Oobnet/groceryBtn", "Oobazon Grocery", "");
		petitionBtn = TextObject.Create("UI_Oobnet/petitionBtn", "Affect Petitions", "");
		plennysBtn = TextObject.Create("UI_Oobnet/plennysBtn", "Plennys +", "");
	}
	/// <summary>
	/// The address prefix is chosen from the shop's runtime type name. A UI_OobnetFurniture shop
	/// gives furnitureAddress, then "/", then the URL form of the item name. Any other type logs an
	/// error and leaves the prefix empty, so the address starts with "/".
	/// </summary>
	public void Init(CollectableItem displayItem, UI_OobnetShop shop, int owned_amount) {
		string addressPrefix = "";
		switch (shop.GetType().ToString()) {
			case "UI_OobnetClothes":
				addressPrefix = clothingAddress.ToString();
				break;
			case "UI_OobnetFurniture":
				addressPrefix = furnitureAddress.ToString();
				break;
			case "UI_OobnetGroceries":
				addressPrefix = groceryAddress.ToString();
				break;
			default:
				Debug.LogError("what panel is this??");
				break;
		}
		UpdateAddressBar(addressPrefix + "/" + HelperMonkey.URLString(displayItem.DisplayName()));
		
		shopUI = shop;
		purchaseItem = displayItem;
		canAfford = purchaseItem.OobnetPrice() <= InventoryManager.I().money;
		// The owned line shows only for counts of 1 or more, so both 0 and the sold-out -1 hide
		// it.
		purchasePanel.youOwnAmount.transform.parent.gameObject.SetActive(owned_amount >= 1);
		purchasePanel.youOwnAmount.text = ownedAmt.ToString(owned_amount.ToString());
		if (displayItem.useReplacementTexture) {
			purchasePanel.icon.Render(displayItem.GetUIMesh(true), null, displayItem.replacementTexture);
			displayItem.SpecialMeshRender(purchasePanel.icon.GetRendereredMesh());
		} else {
			purchasePanel.icon.Render(displayItem.GetUIMesh(true), GraphicsLibrary.Get().biggerSwatch, null);
			displayItem.SpecialMeshRender(purchasePanel.icon.GetRendereredMesh());
		}
		purchasePanel.nameText.text = displayItem.dispName;
		string priceText = displayItem.OobnetPrice().ToString();
		if (!canAfford) {
			// When the player can't afford the item, the price is wrapped in a red rich-text
			// highlight.
			priceText = GraphicsLibrary.Get().HighlightRichText(priceText, "#ff4343");
		}
		purchasePanel.priceText.text = costPrefix.ToString(priceText);
		purchasePanel.moneyText.text = youHavePrefix.ToString(	InventoryManager.I().money.ToString());
		ShopPack supplier = shopUI.GetItemSupplier(purchaseItem);
		// With no pack listing the item, the exclusive text is shown instead of a supplier name.
		if (!supplier) {
			purchasePanel.supplierText.text = exclusive.ToString();
		} else {
			purchasePanel.supplierText.text = supplied.ToString(supplier.GetDisplayName());
		}
	}
	public void Update() {
		Rewired.Player myRWPlayer;
		InputController myInputController;
		InputController.GetInputObjects(out myInputController, out myRWPlayer);
		// Requiring this panel to be the highest modal keeps a cancel press meant for a panel
		// above it from closing it.
		if (myInputController.CancelBtn(myRWPlayer) && ManagerSingleton<UIManager>.I().highestModal == this) {
			ClosePopup();
		}
	}
	public void ClosePopup() {
		BeginClose();
		purchasePanel.icon.End(0.2f);
	}
	/// <summary>
	/// Unaffordable items only show the error tip. Otherwise the steps run in order: deduct the
	/// floored price, so 12.7 would cost 12; add one item; run OnBuy; log stats; refresh the shop
	/// list so rows pick up new owned counts; close; raise the purchase event; alert the player.
	/// </summary>
	public void Buy() {
		if (!canAfford) {
			ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null, 0, -1).Init(UI_ErrorTip.cantAffordThis.ToString(), -1, false, true, true);
			return;
		}
		int refundVal = Mathf.FloorToInt(purchaseItem.OobnetPrice());
		InventoryManager.I().DepleteMoney(refundVal, PurchaseHook.Currency.gummies);
		Vector3 notifPos = new Vector3(0, 0, 0);
		notifPos.x = Screen.width * 0.5f;
		notifPos.y = -Screen.height * 0.03f;
		InventoryManager.PlayerInv().Add(purchaseItem, 1, true);
		purchaseItem.OnBuy();
		LogStats(purchaseItem);
		shopUI.list.Refresh();
		ClosePopup();
		WorldEventChain.ItemPurchased(purchaseItem);
		AlertPlayer(purchaseItem);
	}
	void AlertPlayer(CollectableItem itm) {
		UI_Purchase_New2.AlertPlayer(itm);
	}
	/// <summary>
	/// Every purchase logs buyFromOobnet. Wearables also log buyClothing and furniture-tagged items
	/// also log buyFurniture, so one item can log both.
	/// </summary>
	void LogStats(CollectableItem itm) {
		ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.buyFromOobnet, 1);
		if (itm as WearableItem != null) {
			ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.buyClothing, 1);
		}
		if (itm.IsTaggedAs(ItemTag.furniture)) {
			ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.buyFurniture, 1);
		}
	}

	/// <summary>
	/// Serialized references for the popup's widgets. Init toggles the parent of youOwnAmount to
	/// show or hide the whole owned line.
	/// </summary>
	[Serializable]
	public class PurchaseWindow {
		public TMP_Text nameText;
		public TMP_Text supplierText;
		public TMP_Text priceText;
		public TMP_Text moneyText;
		public RenderUIMesh icon;
		public TMP_Text youOwnAmount;
	}
}
