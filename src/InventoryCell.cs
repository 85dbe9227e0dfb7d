/*
 * Represents one inventory slot as an item template plus a count, with an optional per-slot item
 * restriction. A cell counts as empty when it has no template or a count of zero or less. The
 * template can therefore stay set after the cell is depleted, and it is overwritten when the cell
 * is reused. Methods that change the count ask the inventory manager to refresh, and when the
 * count reaches zero they also refresh the held item for the selected hotbar slot.
 */
using OobSave;
using System;
using UnityEngine;

[Serializable]
public class InventoryCell : SaveableClass
{
	public CollectableItem template;

	public int amt;

	public CollectableItem quickLimitItem;

	/// <summary>
	/// A value of -1 or 0 means no quantity limit, because HasQuantityLimit only reports a limit
	/// for positive values.
	/// </summary>
	public int quickLimitAmt = -1;

	public InventoryCell()
	{
	}

	/// <summary>
	/// Copies only the item and the count; the quick-limit fields keep their defaults.
	/// </summary>
	public InventoryCell(InventoryCell cellToDuplicate)
	{
		template = cellToDuplicate.template;
		amt = cellToDuplicate.amt;
	}

	public bool IsSeed()
	{
		if (IsEmpty())
		{
			return false;
		}
		if (!template)
		{
			return false;
		}
		return template.GetType() == typeof(SeedItem);
	}

	/// <summary>
	/// Plays the drink sound for drink-tagged items and the eat sound otherwise. It then hands the
	/// template to the inventory manager as a HarvestedItem and removes one from the stack.
	/// </summary>
	public void Eat()
	{
		if (template.IsTaggedAs(ItemTag.drink))
		{
			ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().drinkItem);
		}
		else
		{
			ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().eatItem);
		}
		ManagerSingleton<InventoryManager>.I().EatThis((HarvestedItem)template);
		ConsumeOne();
	}

	public bool IsHoldable()
	{
		if (IsEmpty())
		{
			return false;
		}
		if (!template)
		{
			return false;
		}
		return template.IsTaggedAs(ItemTag.toolOrHoldable);
	}

	public bool IsPlaceable()
	{
		if (IsEmpty())
		{
			return false;
		}
		if (!template)
		{
			return false;
		}
		return template.IsPlaceable();
	}

	public bool ItemNameIs(string n)
	{
		if (template == null)
		{
			return false;
		}
		return template.name.ToLower() == n.ToLower();
	}

	public bool ItemTagged(ItemTag tag)
	{
		if (IsEmpty())
		{
			return false;
		}
		return template.IsTaggedAs(tag);
	}

	public void AddAmount(int a)
	{
		amt += a;
		ManagerSingleton<InventoryManager>.I().Refresh();
	}

	public void ConsumeAmt(int a)
	{
		amt -= a;
		ManagerSingleton<InventoryManager>.I().Refresh();
		// The held-item refresh runs only when the count lands exactly on zero; dropping below
		// zero skips it.
		if (amt == 0)
		{
			ManagerSingleton<InventoryManager>.I().RefreshHeldItem(ManagerSingleton<InventoryManager>.I().SelectedHotbarItem());
		}
	}

	public void ConsumeOne()
	{
		amt--;
		if (amt == 0)
		{
			ManagerSingleton<InventoryManager>.I().RefreshHeldItem(ManagerSingleton<InventoryManager>.I().SelectedHotbarItem());
		}
		ManagerSingleton<InventoryManager>.I().Refresh();
	}

	/// <summary>
	/// Moves the larger half into a new cell and leaves the rest here: with 5, the new cell gets
	/// ceil(2.5) = 3 and this cell keeps 2. A single item is not split, and the method returns this
	/// same cell.
	/// </summary>
	public InventoryCell SplitInHalf()
	{
		if (amt == 1)
		{
			return this;
		}
		int half = (int)Mathf.Ceil((float)amt / 2f);
		InventoryCell newCell = new InventoryCell();
		newCell.amt = half;
		newCell.template = template;
		amt -= half;
		ManagerSingleton<InventoryManager>.I().Refresh();
		return newCell;
	}

	public void FullyDeplete()
	{
		amt = 0;
		ManagerSingleton<InventoryManager>.I().RefreshHeldItem(ManagerSingleton<InventoryManager>.I().SelectedHotbarItem());
		ManagerSingleton<InventoryManager>.I().Refresh();
	}

	public void Limit(ItemLibrary.ItemAndAmount itemAndAmount)
	{
		quickLimitAmt = itemAndAmount.amount;
		quickLimitItem = itemAndAmount.itm;
	}

	public bool IsEmpty()
	{
		if (template == null)
		{
			return true;
		}
		return amt <= 0;
	}

	public InventoryCell SetItemAndQuantity(CollectableItem item, int quantity)
	{
		template = item;
		amt = quantity;
		return this;
	}

	public int savedIndex { get; set; }

	public bool isSaved { get; set; }

	public bool isImportantInstance => true;

	public void Save(NewSaveManager saveManager)
	{
		new InventoryCell_Save().Save(saveManager, this);
	}

	public bool HasQuantityLimit()
	{
		return quickLimitAmt > 0;
	}

	/// <summary>
	/// With no limiting item, any held cell may transfer in; with one, only a held cell whose
	/// template is that exact item may.
	/// </summary>
	public bool CanContentsTransfer(InventoryCell heldCell)
	{
		if (quickLimitItem == null)
		{
			return true;
		}
		return heldCell.template == quickLimitItem;
	}

	private void RecipeAlert()
	{
		string replacement = ManagerSingleton<InputController>.I().UsingMouse() ? "*ctrl_RightClick*" : "*ctrl_MenuAction*";
		UI_QueuedAlert.NewAlert_B(DialogueHelper.CtrlModeSpecificReplacements(UI_QueuedAlert.recipePieceAlert.ToString(new string[] { GraphicsLibrary.Get().HighlightRichText_Yellow("4"), replacement })));
	}

	/// <summary>
	/// Shows the recipe alert only in the player inventory, only for the item with this reference
	/// ID, and only when this addition takes the count from below 4 to 4 or more. For example,
	/// going from 3 to 5 alerts, but going from 4 to 6 does not.
	/// </summary>
	public void OnItemAdded(CollectableItem item, int amtAdded, bool playerInventory)
	{
		if (playerInventory && amt >= 4 && amt - amtAdded < 4 && item.referenceUUID == "1095dad8cf820c24a8ecaf76a7295f1a")
		{
			RecipeAlert();
		}
	}
}
