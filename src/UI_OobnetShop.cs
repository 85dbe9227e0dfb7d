/*
 * Drives a searchable, sortable Oobnet shop list. Init gathers the ShopPacks reachable from the
 * ShopLibrary, picks the first category and resets the search box. After that, each change to the
 * term, category or sort calls UpdateItems. UpdateItems copies allItemsArray, filters the copy by
 * term and then by category, sorts it, and hands only the count to the list handler;
 * currentItemsArray keeps the entries. The ownership checks and the supplier lookup here are also
 * used by the item rows and the purchase popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_OobnetShop : UI_OobnetPage {
	/// <summary>
	/// One filter option, built either as the match-everything entry or as a single furniture,
	/// decorative or clothing category. Which constructor runs decides the kind, and the fields a
	/// constructor does not set keep their defaults. Each label is localized with a key made from
	/// the name: "Chairs" looks up "UI_Oobnet/filterCategory_Chairs", and the raw name is also
	/// passed to TextObject.Create.
	/// </summary>
	public class DisplayCategory {
		public bool isAllCategory;
		public PlaceableItem.FurnitureCategory furnitureCategory;
		public DecorativeItem.DecorativeCategory decorativeCategory;
		public WearableItem.ClothingCategory clothingCategory;
		public string displayName;

		public DisplayCategory(string displayName, bool isAllCategory) {
			this.displayName = (TextObject.Create("UI_Oobnet/filterCategory_" + displayName, displayName, "")).ToString();
			this.isAllCategory = isAllCategory;
		}
		public DisplayCategory(string displayName, PlaceableItem.FurnitureCategory furnitureCategory) {
			this.displayName = (TextObject.Create("UI_Oobnet/filterCategory_" + displayName, displayName, "")).ToString();
			this.furnitureCategory = furnitureCategory;
		}
		public DisplayCategory(string displayName, DecorativeItem.DecorativeCategory decorativeCategory) {
			this.displayName = (TextObject.Create("UI_Oobnet/filterCategory_" + displayName, displayName, "")).ToString();
			this.decorativeCategory = decorativeCategory;
		}
		public DisplayCategory(string displayName, WearableItem.ClothingCategory clothingCategory) {
			this.displayName = (TextObject.Create("UI_Oobnet/filterCategory_" + displayName, displayName, "")).ToString();
			this.clothingCategory = clothingCategory;
		}
	}
	public enum SortType {
		name,
		price,
		owned
	}

	/// <summary>
	/// Index 0 is the starting category in Init, and ModifyCategory maps dropdown positions
	/// straight onto this array, so the order matters.
	/// </summary>
	public DisplayCategory[] shopCategories;
	[Header("Shop Search Info")]

	public SortType sortingMethod;
	/// <summary>
	/// Flipped by ModifySortMethod when the same sort is picked again, and kept as it is when
	/// switching to another sort.
	/// </summary>
	public bool sortAscending = true;
	public string searchTerm;
	public DisplayCategory searchCategory;
	[Header("Needed Components")]
	public ListBehaviourHandler list;
	public GameObject nothingInListObj;
	public GameObject clearSearchBtn;
	protected List<CollectableItem> allItemsArray;
	protected List<CollectableItem> currentItemsArray;

	ShopPack[] allShopLibraryPacks;

	protected GameObject prevSelected;
	public TMP_Text searchBoxText;
	public TMP_Text categoryText;

	public NumberLibrary.ColourPairing[] colors;
	public Sprite[] colors_bgs;
	Coroutine fillListCoroutine;
	Coroutine loadScreenCoroutine;
	public SimpleScroller2 scrollRect;
	/// <summary>
	/// Starts true so that Update does not restore the selection on the first frame if the page is
	/// already on top.
	/// </summary>
	bool prevWasTop = true;

	/// <summary>
	/// shopCategories needs at least one entry. ModifySearch only resets the box, so the list is
	/// not filled here.
	/// </summary>
	public override void Init() {
		GetShopLibraryPacks();
		searchCategory = shopCategories[0];
		ModifySearch("");
		base.Init();
	}
	public void ModifySearchAndUpdate(string text) {
		ModifySearch(text);
		UpdateItems();
	}
	public void ClearSearch() {
		ModifySearchAndUpdate("");
	}
	/// <summary>
	/// Updates only the search box, not the list. An empty or null term shows the localized
	/// placeholder in its own colour and hides the clear button; any other term is shown as typed.
	/// </summary>
	public void ModifySearch(string text) {
		searchTerm = text;
		bool isEmpty = string.IsNullOrEmpty(searchTerm);
		searchBoxText.text = isEmpty? UI_Oobnet_Purchase.searchPlaceholder.ToString() : text;
		searchBoxText.color = isEmpty ? HelperMonkey.HexToColor(0xADABC8) : HelperMonkey.HexToColor(0x2E2E60);
		clearSearchBtn.SetActive(!isEmpty);
	}

	public void OpenSearch() {
		ManagerSingleton<UIManager>.I().GetPanel<UI_NewOnScreenKeyboard>(null, 0, -1).Init("", true);
		// The keyboard's result goes through ModifySearchAndUpdate, so confirming text both sets
		// the term and refreshes the list.
		UI_NewOnScreenKeyboard.instance.action += ModifySearchAndUpdate;
	}
	/// <summary>
	/// Menu names and actions share indices with shopCategories. Copying the element into the
	/// per-iteration local cat gives each delegate its own category. Without it they would share
	/// the loop counter, which equals shopCategories.Length by the time an entry is chosen.
	/// </summary>
	public void ModifyCateogry_New() {
		List<Action> acts = new List<Action>();
		string[] names = new string[shopCategories.Length];
		for (int i = 0; i < shopCategories.Length; i++) {
			names[i] = shopCategories[i].displayName;
			DisplayCategory cat = shopCategories[i];
			Action act = delegate {
				this.searchCategory = cat;
				this.UpdateItems();
			};
			acts.Add(act);
		}
		ManagerSingleton<UIManager>.I().GetPanel<UI_ContextMenu>(null, 2, -1).Init(acts, names, null);
	}
	public void ModifyCategory(TMP_Dropdown dropdown) {
		int selIdx = dropdown.value;
		if (shopCategories.Length <= selIdx) {
			Debug.LogError("Dropdown out of bounds for the sorting categories");
			return;
		}
		searchCategory = shopCategories[selIdx];
		UpdateItems();
	}
	/// <summary>
	/// index must be a defined SortType value: 0 name, 1 price, 2 owned. Picking the current sort
	/// again flips the direction, so choosing price twice from ascending ends descending.
	/// </summary>
	public void ModifySortMethod(int index) {

		if (!Enum.IsDefined(typeof(SortType), index)) {
			Debug.LogError("Enum out of range for " + index);
			return;
		}
		var sm = (SortType)index;
		if (sm == sortingMethod) {
			sortAscending = !sortAscending;
		}
		sortingMethod = sm;
		UpdateItems();
	}
	/// <summary>
	/// Any running loading coroutine is stopped before a new one starts. Filtering works on a copy,
	/// so sorting never reorders allItemsArray. The nothing-found object shows exactly when the
	/// filtered result is empty.
	/// </summary>
	public virtual void UpdateItems() {
		categoryText.text = searchCategory.displayName;
		if (loadScreenCoroutine != null) {
			StopCoroutine(loadScreenCoroutine);
		}
		loadScreenCoroutine = StartCoroutine(ShowLoadingScreen());
		List<CollectableItem> tempList = new List<CollectableItem>(allItemsArray);
		tempList = TermSearch(tempList);
		tempList = CategorySearch(tempList);
		tempList = SortSearch(tempList);
		currentItemsArray = tempList;
		list.FillList(currentItemsArray.Count);
		nothingInListObj.SetActive(currentItemsArray.Count == 0 ? true : false);
	}
	IEnumerator ShowLoadingScreen() {
		yield return StartCoroutine(UI_OobnetOverlay.instance.LoadingScreen());
	}
	/// <summary>
	/// Returns the given list itself when no category is set or the all entry is chosen, and a new
	/// list otherwise. Each item is tested as furniture, then decorative, then clothing; the
	/// continue after a match keeps it from being added twice.
	/// </summary>
	public List<CollectableItem> CategorySearch(List<CollectableItem> givenItems) {
		List<CollectableItem> newItems = new List<CollectableItem>();
		if (searchCategory == null || searchCategory.isAllCategory) {
			return givenItems;
		}
		foreach (CollectableItem item in givenItems) {
			PlaceableItem pItem = item as PlaceableItem;
			// A category with its furniture value left at NotApplicable never matches by furniture, so one
			// entry only filters on the type it was built for.
			if (pItem && searchCategory.furnitureCategory != PlaceableItem.FurnitureCategory.NotApplicable
			    && pItem.furnitureCategory == searchCategory.furnitureCategory) {
				newItems.Add(item);
				continue;
			}
			DecorativeItem dItem = item as DecorativeItem;
			if (dItem && searchCategory.decorativeCategory != DecorativeItem.DecorativeCategory.NotApplicable
			    && dItem.IsGivenCategory(searchCategory.decorativeCategory)) {
				newItems.Add(item);
				continue;
			}
			WearableItem wItem = item as WearableItem;
			if (wItem && searchCategory.clothingCategory != WearableItem.ClothingCategory.NotApplicable
			    && wItem.IsGivenCategory(searchCategory.clothingCategory)) {
				newItems.Add(item);
				continue;
			}
		}
		return newItems;
	}
	/// <summary>
	/// Case-insensitive substring match on dispName: the term "cha" keeps both "Chair" and
	/// "Armchair". An empty term returns the given list unchanged.
	/// </summary>
	public List<CollectableItem> TermSearch(List<CollectableItem> givenItems) {
		var searchTerm = this.searchTerm.ToLower();
		List<CollectableItem> boop = new List<CollectableItem>();
		if (searchTerm == null || searchTerm == "") {
			return givenItems;
		}
		foreach (CollectableItem item in givenItems) {
			if (item.dispName.ToLower().Contains(searchTerm.ToLower())) {
				boop.Add(item);
			}
		}
		return boop;
	}
	/// <summary>
	/// Sorts the given list in place and returns it, and descending swaps the comparison arguments.
	/// In the owned sort, false compares before true, so ascending puts items not yet owned first.
	/// </summary>
	public List<CollectableItem> SortSearch(List<CollectableItem> givenItems) {
		switch (sortingMethod) {
			case SortType.name:
				if (sortAscending) {
					givenItems.Sort((x, y) => x.dispName.CompareTo(y.dispName));
					return givenItems;
				} else {
					givenItems.Sort((x, y) => y.dispName.CompareTo(x.dispName));
					return givenItems;
				}
			case SortType.price:
				if (sortAscending) {
					givenItems.Sort((x, y) => x.OobnetPrice().CompareTo(y.OobnetPrice()));
					return givenItems;
				} else {
					givenItems.Sort((x, y) => y.OobnetPrice().CompareTo(x.OobnetPrice()));
					return givenItems;
				}
			case SortType.owned:
				if (sortAscending) {
					givenItems.Sort((x, y) => ClothingOrDecorAlreadyOwn(x).CompareTo(ClothingOrDecorAlreadyOwn(y)));
					return givenItems;
				} else {
					givenItems.Sort((x, y) => ClothingOrDecorAlreadyOwn(y).CompareTo(ClothingOrDecorAlreadyOwn(x)));
					return givenItems;
				}
		}
		return null;
	}
	/// <summary>
	/// Returns -1 for clothing or decor the player already has, which UI_OobnetShopItem.Setup
	/// treats as sold out. Furniture returns the inventory's count of that item, and any other item
	/// returns 0.
	/// </summary>
	public int GetOwnedCount(CollectableItem item) {
		if (ClothingOrDecorAlreadyOwn(item)) {
			return -1;
		}
		if (item as PlaceableItem) {
			return InventoryManager.I().furnitureInventory.HowManyOfThis(item);
		}
		return 0;
	}
	/// <summary>
	/// Clothing counts as owned when it is in the clothing inventory or currently worn, and decor
	/// when the decor inventory holds at least one. Null inventories are skipped. Every other item,
	/// furniture included, returns false.
	/// </summary>
	public bool ClothingOrDecorAlreadyOwn(CollectableItem item) {
		WearableItem itemAsWearable = item as WearableItem;
		if (itemAsWearable != null) {
			if (InventoryManager.I().clothingInventory != null) {
				if (InventoryManager.I().clothingInventory.Contains(itemAsWearable)) {
					return true;
				}
			}
			if (InventoryManager.I().wornItems != null) {
				if (InventoryManager.I().wornItems.Contains(itemAsWearable)) {
					return true;
				}
			}
		}
		DecorativeItem itemAsDecor = item as DecorativeItem;
		if (itemAsDecor != null) {
			if (InventoryManager.I().decorInventory != null) {
				if (InventoryManager.I().decorInventory.HasItem(itemAsDecor, 1)) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Reflects over ShopLibrary's public instance fields. A ShopInventory field adds its packs, a
	/// ShopPack field adds itself, and a ShopPack[] field adds all its elements. Types must match
	/// exactly, so fields of any other type, such as a List, are ignored, and null or empty values
	/// are skipped.
	/// </summary>
	void GetShopLibraryPacks() {
		ShopLibrary shopLibrary = ShopLibrary.Get();
		List<ShopPack> allPacks = new List<ShopPack>();
		Type shopLibType = shopLibrary.GetType();
		Type shopType = new ShopInventory().GetType();
		Type packType = new ShopPack().GetType();
		Type packArrayType = new ShopPack[0].GetType();
		FieldInfo[] shopLibFields = shopLibType.GetFields(BindingFlags.Public | BindingFlags.Instance);
		foreach (FieldInfo shopLibField in shopLibFields) {
			if (shopLibField.FieldType == shopType) {
				ShopInventory inventory = (ShopInventory)shopLibField.GetValue(shopLibrary);
				if (inventory) {
					allPacks.AddRange(inventory.packs);
				}
			} else if (shopLibField.FieldType == packType) {
				ShopPack pack = (ShopPack)shopLibField.GetValue(shopLibrary);
				if (pack) {
					allPacks.Add(pack);
				}
			} else if (shopLibField.FieldType == packArrayType) {
				ShopPack[] packs = (ShopPack[])shopLibField.GetValue(shopLibrary);
				if (packs != null && packs.Length > 0) {
					allPacks.AddRange(packs);
				}
			}
		}

		allShopLibraryPacks = allPacks.ToArray();
	}
	/// <summary>
	/// Returns the first pack, in gather order, that lists the item, or null if none does; when
	/// several packs list it, the reflection field order decides the winner.
	/// </summary>
	public ShopPack GetItemSupplier(CollectableItem item) {
		foreach (ShopPack pack in allShopLibraryPacks) {
			foreach (ShopPack.ShopPackItem packItem in pack.items) {
				if (packItem.item == item) {
					return pack;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// When the page becomes the top modal again after being covered, prevSelected is reselected.
	/// The scroller is enabled only while this page is on top.
	/// </summary>
	public virtual void Update() {
		bool isTop = ManagerSingleton<UIManager>.I().highestModal == this;
		if (!prevWasTop & isTop) {
			EventSystem.current.SetSelectedGameObject(prevSelected);
		}
		prevWasTop = isTop;
		scrollRect.enabled = isTop;
	}
}
