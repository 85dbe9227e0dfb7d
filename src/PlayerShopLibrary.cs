/*
 * Tuning data for the player shop, reached through DataLibrary. It covers which items may be sold,
 * customer and timing values, minigame and wheel odds, XP, sell bonuses and energy costs.
 * IsAllowedItem checks an item against allowed class names and explicit objects. EnergyReturn
 * scales an energy cost by purchase grade. The two wheel methods derive per-grade odds that shift
 * toward Good and Great as the spin count rises.
 */
using UnityEngine;
using static BattleMove_New;

[CreateAssetMenu(menuName = "PlayerShopLibrary", order = 1)]
public class PlayerShopLibrary : ScriptableObject
{
	public static PlayerShopLibrary Get()
	{
		return DataLibrary.Get().playerShopLibrary;
	}
	[Header("Allowed Shop Items")]
	public string[] allowedItemClasses;
	public CollectableItem[] allowedItemObjects;


	/// <summary>
	/// An item passes if its runtime type matches one of the four recognised class names, or if it
	/// equals an entry in allowedItemObjects. An unrecognised name logs an error on every call and
	/// is otherwise ignored.
	/// </summary>
	public static bool IsAllowedItem(CollectableItem item)
	{
		var storeLib = Get();
		foreach (var c in storeLib.allowedItemClasses)
		{
			switch (c)
			{
				case "FigurineItem":
					if (item is FigurineItem)
					{
						return true;
					}
					break;
				case "OobletAccessory":
					if (item is OobletAccessory)
					{
						return true;
					}
					break;
				case "HarvestedItem":
					if (item is HarvestedItem)
					{
						return true;
					}
					break;
				case "NurnyItem":
					if (item is NurnyItem)
					{
						return true;
					}
					break;
				default:
					Debug.LogError("Class '" + c + "' has not been setup, add to code first or double check spelling!");
					break;
			}
		}
		foreach (var i in storeLib.allowedItemObjects)
		{
			if (item == i)
			{
				return true;
			}
		}
		return false;
	}
	public float reactionHeadOffset = 0.8f;
	public float reactionLifetime = 1.2f;
	public float reactionLifeHeight = 0.4f;
	public float reactionLifeScale = 0.92f;
	public float reactionWaitTime = 0.2f;
	[Header("Customer Reactions")]
	public GameObject reactionPrefab;
	[Header("Weekly Event Settings")]
	public int minWeeklyEvents = 0;
	public int maxWeeklyEvents = 2;
	[System.Serializable]
	public class BonusStat
	{
		public string statName;
		public Color bgColor;
		public TextObject statName_obj
		{
			get
			{
				// Builds the text object from statName on every read, using the UI_PlayerShop
				// table and the statName_ prefix.
				return TextObject.QuickObj(statName, "UI_PlayerShop", 2000, "statName_");
			}
		}
	}
	[Header("Shop Timing Values")]
	public int closeWarningPeriod = 50;
	public int closeTime = 1300;
	public int openTime = 300;
	[Header("Shop Customer Values")]
	public int maxCustomers = 3;
	public float minBrowseTime = 60f;
	public float maxBrowseTime = 90f;
	public float minWaitTime = 3.2f;
	public float maxWaitTime = 4f;
	public float minLineWaitTime = 25f;
	public float maxLineWaitTime = 28f;
	public float lineWaitWarning = 5f;
	public float minCustomerSpawnInterval = 8f;
	public float maxCustomerSpawnInterval = 20f;
	public float minNoCustomerSpawnInterval = 1f;
	public float maxNoCustomerSpawnInterval = 5f;
	[Header("Slider Minigame Settings")]
	public float normalSectionFractionAmt = 0.4f;
	public float goodSectionFractionAmt = 0.2f;
	public float greatSectionFractionAmt = 0.1f;
	public float borderFractionAmt = 0.1f;
	[Header("Chance Wheel Settings")]
	public float wheelNoneChance = 0.2f;
	public float wheelNormalChance = 0.3f;
	public float wheelGoodChance = 0.3f;
	public float wheelGreatChance = 0.2f;
	[Header("Shop Level Up Requirements")]
	public int[] shopXpCaps;
	[Header("Item Sell Bonuses")]
	public int preferedPercentBonus = 15;
	public int eventPercentBonus = 15;
	public int goodPercentBonus = 10;
	public int greatPercentBonus = 25;
	[Header("XP Values")]
	public int baseXp = 5;
	public int preferedXpBonus = 5;
	public int eventXpBonus = 5;
	public int noneXpBonus = -3;
	public int goodXpBonus = 2;
	public int greatXpBonus = 5;
	[Header("Enery Usage Values")]
	public int haggleChanceEnergy = 8;
	public int haggleMinigameEnergy = 4;
	public int restockEnergy = 1;

	/// <summary>
	/// Uses integer math. With baseCost 7, Normal returns 3 (7/2 truncated), Good returns 7 and
	/// Great returns 10 (10.5 truncated). None and any unlisted value return 0.
	/// </summary>
	public static int EnergyReturn(PlayerShopManager.ShopPurchaseType purchaseType, int baseCost)
	{
		var ret = 0;
		switch (purchaseType)
		{
			case PlayerShopManager.ShopPurchaseType.None:
				ret = 0;
				break;
			case PlayerShopManager.ShopPurchaseType.Normal:
				ret = (baseCost/2);
				break;
			case PlayerShopManager.ShopPurchaseType.Good:
				ret = baseCost;
				break;
			case PlayerShopManager.ShopPurchaseType.Great:
				ret = (int)(baseCost * 1.5f);
				break;
		}
		return ret;
	}
    [Header("Checkout Values")]
    public float checkoutBaseTime = 5.00f;
	[Header("Stat Boost Values")]
	public float customerSpawnMultiplier = 0.9f;
	public float registerSpeedReducer = 0.3f;
	public float priceBoostPerLevel = 0.15f;
	[Header("Bonus Stats Settings")]
	public BonusStat[] saleStats;
	public BonusStat preferedStat;
	public BonusStat eventStat;



	/// <summary>
	/// After the shift, spinAmount 0 keeps the base odds. Higher counts shrink None and Normal and
	/// hand what they lose to Good (30%) and Great (70%), so the four values keep the base total.
	/// Example with the defaults and spinAmount 1: None is 0.2/1.3 ≈ 0.154 and Normal is 0.3/1.2 =
	/// 0.25. That frees 0.096, giving Good ≈ 0.329 and Great ≈ 0.267.
	/// </summary>
	public float WheelChanceFraction(PlayerShopManager.ShopPurchaseType purchaseType, int spinAmount)
	{
		spinAmount -= 1;//make it 0 based

		var 	noneChance = (spinAmount != -1) ? wheelNoneChance * (1.0f / ((0.5f * spinAmount) + 1.3f)) : wheelNoneChance;
		var normalChance = (spinAmount != -1) ? wheelNormalChance * (1.0f / ((0.3f * spinAmount) + 1.2f)) : wheelNormalChance;
		var none = wheelNoneChance - noneChance + (wheelNormalChance - normalChance);//calculate in all the values removed so far

		var goodAdded = none * 0.3f;
		var greatAdded = none * 0.7f;

		var goodChance = wheelGoodChance + goodAdded;
		var greatChance = wheelGreatChance + greatAdded;		

		switch (purchaseType)
		{
			case PlayerShopManager.ShopPurchaseType.None:
				return noneChance;
			case PlayerShopManager.ShopPurchaseType.Normal:
				return normalChance;
			case PlayerShopManager.ShopPurchaseType.Good:
				return goodChance;
			case PlayerShopManager.ShopPurchaseType.Great:
				return greatChance;
			default:
				return -1;
		}
	}

	/// <summary>
	/// Returns cumulative thresholds for one roll: None, None+Normal, and None+Normal+Good. It
	/// copies the formulas of WheelChanceFraction, so the two must change together. Great has no
	/// case and returns -1 like any other value. The span above the Good threshold, up to the base
	/// total, is Great's share.
	/// </summary>
	public float WheelChanceSum(PlayerShopManager.ShopPurchaseType purchaseType, int spinAmount)
	{
		spinAmount -= 1;//make it 0 based

		var noneChance = (spinAmount != -1) ? wheelNoneChance * (1.0f / ((0.5f * spinAmount) + 1.3f)) : wheelNoneChance;
		var normalChance = (spinAmount != -1) ? wheelNormalChance * (1.0f / ((0.3f * spinAmount) + 1.2f)) : wheelNormalChance;
		var none = wheelNoneChance- noneChance + (wheelNormalChance - normalChance);//calculate in all the values removed so far

		var goodAdded = none * 0.3f;

		var goodChance = wheelGoodChance + goodAdded;


		switch (purchaseType)
		{
			case PlayerShopManager.ShopPurchaseType.None:
				return noneChance;
			case PlayerShopManager.ShopPurchaseType.Normal:
				return noneChance + normalChance;
			case PlayerShopManager.ShopPurchaseType.Good:
				return noneChance + normalChance + goodChance;
			default:
				return -1;
		}
	}


}
