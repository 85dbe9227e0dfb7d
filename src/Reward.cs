/*
 * Models a serializable reward, which can be an item, a recipe, money or a custom unlock, with a
 * quantity. The reward can be shown to the player through a UI panel or granted silently. It can
 * also be cloned by a JSON round trip and saved through the save manager. For recipe rewards, the
 * item field holds a CraftingRecipe, and every method that sees the recipe type casts it back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class Reward : SaveableClass
{
	public enum CustomUnlock
	{
		notApplicable = 0,
		questboardLevel2 = 1,
		plennysLevel2 = 2,
		reconstitooterLvl2 = 3,
		reconstitooterLvl3 = 4,
		wildOobletsUnlockA = 5,
		wildOobletsUnlockB = 6,
		moreSeedsI = 7,
		moreHairI = 8,
		moreClothingI = 9,
		moreHairII = 10,
		moreHairIII = 11,
		moreClothingII = 12,
		moreClothingIII = 13,
		moreDecorI = 14,
		moreDecorII = 15,
		moreDecorIII = 16,
		moreFurnitureI = 17,
		moreFurnitureII = 18,
		moreFurnitureIII = 19,
		biggerFarm = 20,
		biggerhotbar = 21,
		fasterRun = 22,
		fasterRun2 = 23,
		moreEnergy = 24,
		wildOobletsUnlockC = 25,
		wildOobletsUnlockD = 26,
		wildOobletsUnlockE = 27,
		plennysLevel3 = 28,
		plennysLevel4 = 29,
		shopPricePlusI = 30,
		shopPricePlusII = 31,
		shopPricePlusIII = 32,
		shopRingupPlusI = 33,
		shopRingupPlusII = 34,
		shopRingupPlusIII = 35,
		eventDayPackI = 36,
		eventDayPackII = 37,
		eventDayPackIII = 38,
		shopDecorI = 39,
		shopDecorII = 40,
		shopDecorIII = 41
	}

	public enum RewardType
	{
		item = 0,
		money = 1,
		sticker = 2,
		moneyAsPercentOfSomething = 3,
		customUnlock = 4,
		badge = 5,
		recipe = 6,
		nullReward = 7
	}

	public CustomUnlock customUnlockType;

	public RewardType rewardType;

	public int quantity;

	public OobletsItem item;

	public string customUnlock_desc;

	public string customUnlock_title;

	public string customUnlock_desc_obj => TextObject.QuickObj(customUnlock_desc, "Rewards", -1, "desc:", "").ToString();

	public string customUnlock_title_obj => TextObject.QuickObj(customUnlock_title, "Rewards", -1, "title:", "").ToString();

	public Reward Clone()
	{
		// Round-trips through JsonUtility to get an independent copy of the public fields; the
		// auto-properties savedIndex and isSaved are not serialized, so the copy starts with their
		// defaults.
		return JsonUtility.FromJson<Reward>(JsonUtility.ToJson(this));
	}

	public static Reward[] Convert(OobletsItem[] itms)
	{
		// Each item becomes an item reward with quantity 1, so three items give three rewards in
		// the same order.
		Reward[] rewards = new Reward[itms.Length];
		for (int i = 0; i < rewards.Length; i++)
		{
			rewards[i] = new Reward();
			rewards[i].rewardType = RewardType.item;
			rewards[i].quantity = 1;
			rewards[i].item = itms[i];
		}
		return rewards;
	}

	public string Description_Item()
	{
		string template = "[n] [itemName]";
		// Asks for the plural name only when quantity exceeds 1, so quantity 3 gives "3 " plus the
		// plural name, and 1 or 0 uses the singular.
		string itemName = item.DisplayName(quantity > 1);
		return template.Replace("[n]", quantity.ToString()).Replace("[itemName]", itemName);
	}

    public int savedIndex
    {
        get;
        set;
    }

    public bool isSaved
    {
        get;
        set;
    }

    public bool isImportantInstance
    {
        get
        {
            // Every reward reports itself as important.
            return true;
        }
    }

    public void Save(OobSave.NewSaveManager saveManager)
    {
        new OobSave.Reward_Save().Save(saveManager, this);
    }

    internal string DisplayName()
	{
		// The recipe case is checked first and casts item, so a recipe reward must hold a
		// CraftingRecipe; otherwise the method returns null when there is no item.
		if (rewardType == RewardType.recipe)
		{
			return ((CraftingRecipe)item).DisplayName(false);
		}
		if (item != null)
		{
			return item.DisplayName(false);
		}
		return null;
	}

	public void DrawSprite(Image img)
	{
		// A recipe is drawn with the sprite of the item it produces.
		if (rewardType == RewardType.recipe)
		{
			((CraftingRecipe)item).outItem.itm.DrawSprite(img);
		}
		else if ((Object)(object)item == (Object)null)
		{
			img.sprite = null;
		}
		else
		{
			item.DrawSprite(img);
		}
	}

	public void GiveRewardToPlayer(bool hidden)
	{
		// When not hidden, the reward goes to the UI_JunkGet_Simple panel as a single-element
		// array; when hidden, it is granted directly here.
		if (!hidden)
		{
			List<Reward> list = new List<Reward>();
			list.Add(this);
			ManagerSingleton<UIManager>.I().GetPanel<UI_JunkGet_Simple>(null, 0, -1).Go(list.ToArray(), NPCName.nobody, false, true);
		}
		else
		{
			switch (rewardType)
			{
			case RewardType.item:
				InventoryManager.PlayerInventoryGetItem(item as CollectableItem, false, quantity, 1);
				break;
			case RewardType.recipe:
				((CraftingRecipe)item).Unlock(false);
				break;
			// Only item and recipe rewards can be granted silently; other types are only logged.
			default:
				Debug.LogError("No handler for this type of reward yet!");
				break;
			}
		}
	}

	internal HelperMonkey.GreyBool HasBeenEarned()
	{
		if (rewardType == RewardType.recipe)
		{
			if (((CraftingRecipe)item).IsUnlocked())
			{
				return HelperMonkey.GreyBool.True;
			}
			return HelperMonkey.GreyBool.False;
		}
	    // Only recipe rewards can report whether they were earned.
	    return HelperMonkey.GreyBool.Unknown;
	}
}
