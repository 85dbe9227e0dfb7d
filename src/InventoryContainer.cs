/*
 * Holds a list of inventory cells and implements adding, finding, counting, consuming and resizing
 * items within it. Items are matched by reference ID. An added item stacks onto the first cell
 * holding it, else fills the first empty cell, else gets a new cell appended. When the container
 * is the inventory manager's player inventory, Add also does more: it routes some item kinds to
 * separate manager inventories, applies special items as effects instead of storing them, logs
 * statistics and refreshes the hotbar and held item.
 */
using OobSave;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class InventoryContainer : SaveableClass
{
	public List<InventoryCell> itms;

	/// <summary>
	/// Caches whether this is the player inventory: 0 means not yet known, 1 means yes, -1 means
	/// no.
	/// </summary>
	private int isPlayerInv_int;

	public bool isPlayerInventory
	{
		get
		{
			// Resolves only while an inventory manager instance exists, then keeps the answer from
			// then on. Checks made before a manager exists return false without caching anything.
			if (isPlayerInv_int == 0 && ManagerSingleton<InventoryManager>.HasInstance)
			{
				if (ManagerSingleton<InventoryManager>.I().playerInventory == this)
				{
					isPlayerInv_int = 1;
				}
				else
				{
					isPlayerInv_int = -1;
				}
			}
			return isPlayerInv_int == 1;
		}
	}

	public int GetSize()
	{
		if (itms != null)
		{
			return itms.Count;
		}
		return 0;
	}

	/// <summary>
	/// Growing appends empty cells; shrinking removes only empty cells. Going from 10 to 12 adds
	/// two cells, while going from 10 to 8 asks to drop two empty cells and may drop fewer.
	/// </summary>
	public void SetSizeTo(int amt)
	{
		int size = GetSize();
		int difference = amt - size;
		if (difference != 0)
		{
			if (difference >= 1)
			{
				IncreaseInventorySizeBy(difference);
			}
			else
			{
				TryToReduceInventorySizeBy(difference);
			}

			if (isPlayerInventory)
			{
				UI_HotBar.RefreshIfInstanced();
				ManagerSingleton<InventoryManager>.I().RefreshHeldItem(ManagerSingleton<InventoryManager>.I().SelectedHotbarItem());
			}
		}
	}

	/// <summary>
	/// Re-adds every non-empty cell into a fresh container, which merges stacks of the same item
	/// into one cell. It then fully depletes the cell of each excluded item, which stays behind as
	/// an empty slot in the copy.
	/// </summary>
	public InventoryContainer CopyWithoutTheseItems(CollectableItem[] excludeItems)
	{
		InventoryContainer inventoryContainer = new InventoryContainer();
		for (int i = 0; i < itms.Count; i++)
		{
			if (!itms[i].IsEmpty())
			{
				inventoryContainer.Add(itms[i].template, itms[i].amt, showAlert: false);
			}
		}
		for (int j = 0; j < excludeItems.Length; j++)
		{
			InventoryCell cellContainingItem = inventoryContainer.GetCellContainingItem(excludeItems[j]);
			if (cellContainingItem != null)
			{
				cellContainingItem.FullyDeplete();
			}
		}
		return inventoryContainer;
	}

	/// <summary>
	/// Returns only the first matching stack's count, whereas NumberOfThisItem sums across all
	/// stacks.
	/// </summary>
	public int HowManyOfThis(CollectableItem itm)
	{
		InventoryCell cellContainingItem = GetCellContainingItem(itm);
		if (cellContainingItem != null)
		{
			return cellContainingItem.amt;
		}
		return 0;
	}

	public void EmptyMe()
	{
		for (int i = 0; i < itms.Count; i++)
		{
			itms[i].FullyDeplete();
		}
	}

	public void RemoveEmptyCells()
	{
		List<InventoryCell> list = new List<InventoryCell>();
		for (int i = 0; i < itms.Count; i++)
		{
			if (!itms[i].IsEmpty())
			{
				list.Add(itms[i]);
			}
		}
		itms = list;
	}

	public InventoryCell GetCellContainingType(Type type)
	{
		for (int i = 0; i < itms.Count; i++)
		{
			if (!itms[i].IsEmpty() && itms[i].template.GetType() == type)
			{
				return itms[i];
			}
		}
		return null;
	}

	private void TryToReduceInventorySizeBy(int excess)
	{
		// While a held cell is not empty, one empty cell is kept back. Shrinking stops entirely if
		// at most one empty cell exists; otherwise one fewer cell is removed. For example, asked
		// to remove 3 with a held item and 5 empty cells, it removes 2.
		int toRemove = Math.Abs(excess);
		if (UI_DepositTest.heldCell != null && !UI_DepositTest.heldCell.IsEmpty())
		{
			if (EmptyCellCount() <= 1)
			{
				return;
			}
			toRemove--;
		}
		for (int i = 0; i < toRemove; i++)
		{
			InventoryCell emptyCell = GetEmptyCell();
			if (emptyCell != null)
			{
				itms.Remove(emptyCell);
			}
			else
			{
				// Stops when no empty cells remain, which leaves the container larger than
				// requested.
				break;
			}
		}
	}

	private void ReduceInventorySizeTo(int size)
	{
	}

	public bool CanAcceptItem(CollectableItem itm, int amt = 1)
	{
		if (itm == null)
		{
			Debug.LogWarning("errrrrr");
			return false;
		}
		if (!itm.canBeTransferedToOtherInventory)
		{
			return false;
		}
		// An item is accepted when any empty cell exists or a stack of that item already exists.
		if (GetEmptyCell() != null)
		{
			return true;
		}
		if (GetCellContainingItem(itm) != null)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Consumes one unit at a time and looks up the first matching stack each time, so removal
	/// moves on to the next stack when one runs out. Once no stack remains, the leftover iterations
	/// do nothing.
	/// </summary>
	public void ConsumeThis(CollectableItem itm, int amount = 1)
	{
		for (int i = 0; i < amount; i++)
		{
			InventoryCell cellContainingItem = GetCellContainingItem(itm);
			if (cellContainingItem != null)
			{
				cellContainingItem.ConsumeOne();
			}
		}
	}

	public InventoryCell GetEmptyCell()
	{
		for (int i = 0; i < itms.Count; i++)
		{
			if (itms[i].IsEmpty())
			{
				return itms[i];
			}
		}
		return null;
	}

	public int EmptyCellCount()
	{
		int count = 0;
		for (int i = 0; i < itms.Count; i++)
		{
			if (itms[i].IsEmpty())
			{
				count++;
			}
		}
		return count;
	}

	public void AddEmpty()
	{
		CreateIfNull();
		InventoryCell inventoryCell = new InventoryCell();
		inventoryCell.template = null;
		inventoryCell.amt = 0;
		itms.Add(inventoryCell);
	}

	private void CreateIfNull()
	{
		if (itms == null)
		{
			itms = new List<InventoryCell>();
		}
	}

	private void IncreaseInventorySizeBy(int amt)
	{
		Debug.Log("increasing size by " + amt);
		for (int i = 0; i < amt; i++)
		{
			AddEmpty();
		}
	}

	/// <summary>
	/// Stacking onto an existing stack comes first. Otherwise the given cell is used, with a count
	/// of one, only if it is empty and belongs to this container; any other case falls back to a
	/// normal Add.
	/// </summary>
	public void AddToThisCellIfPossible(CollectableItem item, InventoryCell cell)
	{
		if (GetCellContainingItem(item) != null)
		{
			Add(item);
		}
		else if (cell.IsEmpty() && itms.Contains(cell))
		{
			cell.template = item;
			cell.amt = 1;
		}
		else
		{
			Add(item);
		}
	}

	/// <summary>
	/// Compares exact runtime types, so subclasses of the listed item types are not matched.
	/// </summary>
	public static bool DoesntGoToNormalInventory(CollectableItem item)
	{
		if (!item.IsTaggedAs(ItemTag.furniture) && item.GetType() != typeof(WearableItem) && item.GetType() != typeof(HairMeshItem) && item.GetType() != typeof(OtugItem) && !item.IsTaggedAs(ItemTag.clubhouseToken))
		{
			return item.GetType() == typeof(DecorativeItem);
		}
		return true;
	}

	public void Add(CollectableItem item, int amt, bool showAlert = false)
	{
		if (isPlayerInventory)
		{
			CustomStatsLogged(item, amt);
		}
		// In the player inventory, furniture, decor, clothing, Otug items and clubhouse tokens go
		// to their own manager inventories and never occupy a cell here. Each branch logs the
		// collection itself.
		if (isPlayerInventory && DoesntGoToNormalInventory(item))
		{
			if (item.IsTaggedAs(ItemTag.furniture))
			{
				ManagerSingleton<InventoryManager>.I().SendToFurnitureInventory(item, amt);
				ManagerSingleton<Stats.Statistics>.I().LogCollectionOfItem(item, amt);
			}
			else if (item.GetType() == typeof(DecorativeItem))
			{
				ManagerSingleton<InventoryManager>.I().SendToDecorInventory(item, amt);
				ManagerSingleton<Stats.Statistics>.I().LogCollectionOfItem(item, amt);
			}
			else if (item.GetType() == typeof(WearableItem) || item.GetType() == typeof(HairMeshItem))
			{
				ManagerSingleton<InventoryManager>.I().SendToClothingInventory(item);
				ManagerSingleton<Stats.Statistics>.I().LogCollectionOfItem(item, amt);
			}
			else if (item.GetType() == typeof(OtugItem))
			{
				ManagerSingleton<InventoryManager>.I().SendToOtugInventory(item, amt);
				ManagerSingleton<Stats.Statistics>.I().LogCollectionOfItem(item, amt);
			}
			else if (item.IsTaggedAs(ItemTag.clubhouseToken))
			{
				ManagerSingleton<InventoryManager>.I().SendToTokenInventory(item, amt);
				ManagerSingleton<Stats.Statistics>.I().LogCollectionOfItem(item, amt);
			}
			return;
		}
		if (isPlayerInventory)
		{
			ServiceSingleton<AudioManager>.I().PlayPlop();
			ManagerSingleton<Stats.Statistics>.I().LogCollectionOfItem(item, amt);
			// Items flagged as not going in the inventory are applied as effects, and the method
			// returns before any cell is touched.
			if (item.doesntGoInInventory)
			{
				RecipeItem recipeItem = item as RecipeItem;
				if (recipeItem != null)
				{
					recipeItem.recipe.Unlock();
					return;
				}
				else if (item.IsTaggedAs(ItemTag.bundle))
				{
					// Re-adds the bundled item through this same method, with the bundle size as
					// its amount, so the contents are routed and logged like any other pickup.
					Add(((BundleItem)item).bundleOf, ((BundleItem)item).bundleSize);
					return;
				}
				else if (item.IsTaggedAs(ItemTag.houseUpgrade))
				{
					// The upgrade is applied only when CanBuyThisUpgrade returns 0; after applying
					// it, execution falls through to the checks below.
					if (WorldItemManager.PlayerBuildingTemplate.CanBuyThisUpgrade(item) != 0)
					{
						return;
					}
					WorldItemManager.PlayerBuildingTemplate.UpgradeHouse(item);
				}

				// This item is matched by asset name and adds to money instead of being stored.
				if (item.name == "GummiesItem")
				{
					ManagerSingleton<InventoryManager>.I().money += amt;
					if (showAlert)
					{
						for (int i = 0; i < amt; i++)
						{
							ManagerSingleton<UIManager>.I().GetPanel<UI_BetterLittleAlert>().Go_Item(item);
						}
					}
				}
				if (item.referenceUUID == "ec044f2d61558c64a88e1271bbdac0a4")
				{
					if (ManagerSingleton<InventoryManager>.I().sparklePoints == null)
					{
						ManagerSingleton<InventoryManager>.I().sparklePoints = new InventoryCell();
					}
					ManagerSingleton<InventoryManager>.I().sparklePoints.template = item;
					ManagerSingleton<InventoryManager>.I().sparklePoints.amt += amt;
					return;
				}
				if (item.IsTaggedAs(ItemTag.wateringCanUpgrade))
				{
					ManagerSingleton<InventoryManager>.I().wateringCanLevel = item.handyProperties.integerProperty;
					return;
				}
				// Each of these two reference IDs is converted into one unit of another library
				// item, which is added to the player inventory with the alert flag passed on.
				if (item.referenceUUID == "e9828f1c2ee62194aa44dc51d88ff36c")
				{
					CollectableItem itemByUUID = FullItemLibrary.Get().GetItemByUUID("fc48ef3d88b524065aba9d20fec9d3d7");
					InventoryManager.PlayerInv().Add(itemByUUID, 1, showAlert);
					return;
				}
				if (item.referenceUUID == "0ba5e3573810df24785e4881162e4412")
				{
					CollectableItem itemByUUID = FullItemLibrary.Get().GetItemByUUID("a1468c1067c244b28bec4b0fa30d52a8");
					InventoryManager.PlayerInv().Add(itemByUUID, 1, showAlert);
					return;
				}
				return;
			}
		}
		// Non-player containers reach this point for every item; the player inventory reaches it
		// only for items that go into cells.
		CreateIfNull();
		
		InventoryCell existingCell = GetCellContainingItem(item);
		InventoryCell row;
		if (existingCell != null)
		{
			existingCell.amt += amt;
			row = existingCell;
		}
		else
		{
			InventoryCell emptyCell = GetEmptyCell();
			if (emptyCell != null)
			{
				emptyCell.template = item;
				emptyCell.amt = amt;
				row = emptyCell;
			}
			else
			{
				InventoryCell newCell = new InventoryCell();
				newCell.template = item;
				newCell.amt = amt;
				itms.Add(newCell);
				row = newCell;
			}
		}

		// row is always set by one of the three branches above.
		row?.OnItemAdded(item, amt, isPlayerInventory);

		if (showAlert)
		{
			// One alert is shown per unit added, so adding 3 shows three alerts.
			for (int j = 0; j < amt; j++)
			{
				ManagerSingleton<UIManager>.I().GetPanel<UI_BetterLittleAlert>().Go_Item(item);
			}
		}
		// Skips the manager refresh outside play mode.
		if (Application.isPlaying)
		{
			ManagerSingleton<InventoryManager>.I().Refresh();
		}
		if (isPlayerInventory)
		{
			ManagerSingleton<InventoryManager>.I().RefreshHeldItem(ManagerSingleton<InventoryManager>.I().SelectedHotbarItem());
		}
		UI_GameHUD.TryToRefreshQuestHUD();
	}

	/// <summary>
	/// Logs an ooblet-seed collection action for ooblet bulb seeds, plus an extra action for the
	/// unusual or gleamy rarity.
	/// </summary>
	private void CustomStatsLogged(CollectableItem itm, int amt)
	{
		SeedItem seedItem = itm as SeedItem;
		if (seedItem != null && seedItem.associatedCrop == WorldItemManager.CropTag.oobletBulb)
		{
			ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.collectOobletSeed);
			if (seedItem.oobletRarity == OobletSpeciesData.SpeciesVariation.Rarity.unusual)
			{
				ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.collectUncommonSeed);
			}
			if (seedItem.oobletRarity == OobletSpeciesData.SpeciesVariation.Rarity.gleamy)
			{
				ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.collectGleamySeed);
			}
		}
	}

	public void Add(InventoryCell[] items)
	{
		for (int i = 0; i < items.Length; i++)
		{
			Add(items[i].template, items[i].amt);
		}
	}

	/// <summary>
	/// Indexes at or past the end return null rather than throwing.
	/// </summary>
	public InventoryCell GetContents(int index)
	{
		if (index >= itms.Count)
		{
			return null;
		}
		return itms[index];
	}

	public bool HasStuffInside()
	{
		if (itms == null)
		{
			return false;
		}
		if (itms.Count == 0)
		{
			return false;
		}
		for (int i = 0; i < itms.Count; i++)
		{
			if (!itms[i].IsEmpty())
			{
				return true;
			}
		}
		return false;
	}

	public void Add(CollectableItem item)
	{
		Add(item, 1);
	}

	public int GetCellIndexContainingItem(string itemUUID)
	{
		if (itms == null)
		{
			return -1;
		}
		for (int i = 0; i < itms.Count; i++)
		{
			if (!(itms[i].template == null) && !(itms[i].template.referenceUUID != itemUUID) && itms[i].amt > 0)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Matches by reference ID rather than object identity. Cells whose count is zero or less are
	/// skipped, so a depleted cell that still holds a template is not returned.
	/// </summary>
	public InventoryCell GetCellContainingItem(CollectableItem item)
	{
		if (item == null)
		{
			return null;
		}
		if (itms == null)
		{
			return null;
		}
		for (int i = 0; i < itms.Count; i++)
		{
			if (!(itms[i].template == null) && !(itms[i].template.referenceUUID != item.referenceUUID) && itms[i].amt > 0)
			{
				return itms[i];
			}
		}
		return null;
	}

	public int NumberOfThisItem(CollectableItem item)
	{
		int count = 0;
		if (itms == null)
		{
			return count;
		}
		if (item == null)
		{
			return count;
		}
		for (int i = 0; i < itms.Count; i++)
		{
			if (!itms[i].IsEmpty() && !(itms[i].template.referenceUUID != item.referenceUUID))
			{
				count += itms[i].amt;
			}
		}

		return count;
	}

	/// <summary>
	/// In the player inventory, gummies are checked against money. The item with this reference ID
	/// counts as held once the finale event chain's stage value is 3 or more. Every other item is
	/// checked against the total of all matching stacks.
	/// </summary>
	public bool HasItem(CollectableItem item, int amt = 1)
	{
		if (item.name == "GummiesItem" && isPlayerInventory)
		{
			return ManagerSingleton<InventoryManager>.I().money >= amt;
		}
		if (item.referenceUUID == "0aeb9d3a37f04964198633c3cea10d3c" && (int)EventChain_StoryFinale.GetES() >= 3)
		{
			return true;
		}
		return NumberOfThisItem(item) >= amt;
	}

	/// <summary>
	/// Compares exact runtime types and adds one entry per non-empty cell, so an item split across
	/// cells appears more than once.
	/// </summary>
	public List<CollectableItem> GetItemsBySubclass(Type t)
	{
		List<CollectableItem> list = new List<CollectableItem>();
		for (int i = 0; i < itms.Count; i++)
		{
			if (!itms[i].IsEmpty() && itms[i].template.GetType() == t)
			{
				list.Add(itms[i].template);
			}
		}
		return list;
	}

	public List<CollectableItem> GetFilteredItemList_ByTag(ItemTag tag)
	{
		List<CollectableItem> list = new List<CollectableItem>();
		for (int i = 0; i < itms.Count; i++)
		{
			if (!itms[i].IsEmpty() && itms[i].template.IsTaggedAs(tag))
			{
				list.Add(itms[i].template);
			}
		}
		return list;
	}

	public List<CollectableItem> GetFilteredItemList(ItemFilterDelegate filterDelegate)
	{
		List<CollectableItem> list = new List<CollectableItem>();
		for (int i = 0; i < itms.Count; i++)
		{
			if (!itms[i].IsEmpty() && filterDelegate(itms[i].template))
			{
				list.Add(itms[i].template);
			}
		}
		return list;
	}

	public List<InventoryCell> GetFilteredCells(ItemFilterDelegate filterDelegate)
	{
		List<InventoryCell> list = new List<InventoryCell>();
		// Treats a null list as empty, unlike the other filter methods.
		for (int i = 0; i < ((itms == null) ? 0 : itms.Count); i++)
		{
			if (!itms[i].IsEmpty() && filterDelegate(itms[i].template))
			{
				list.Add(itms[i]);
			}
		}
		return list;
	}

	public bool FilterHasMatch(ItemFilterDelegate filterDelegate)
	{
		for (int i = 0; i < ((itms == null) ? 0 : itms.Count); i++)
		{
			if (!itms[i].IsEmpty() && filterDelegate(itms[i].template))
			{
				return true;
			}
		}
		return false;
	}

	public int NumberOfOccupiedCells()
	{
		int count = 0;
		for (int i = 0; i < itms.Count; i++)
		{
			if (!itms[i].IsEmpty())
			{
				count++;
			}
		}
		return count;
	}

	public int NumberOfEmptyCells()
	{
		int count = 0;
		for (int i = 0; i < itms.Count; i++)
		{
			if (itms[i].IsEmpty())
			{
				count++;
			}
		}
		return count;
	}

	public int savedIndex { get; set; }

	public bool isSaved { get; set; }

	public bool isImportantInstance => true;

	public void Save(NewSaveManager saveManager)
	{
		new InventoryContainer_Save().Save(saveManager, this);
	}
}
