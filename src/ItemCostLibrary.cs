/*
 * Holds per-item price overrides by currency and is reached through DataLibrary; GetItemCost looks
 * an item up here and falls back to the item's base price.
 */
using UnityEngine;

public class ItemCostLibrary : ScriptableObject
{
    public static ItemCostLibrary Get()
    {
        return DataLibrary.Get().itemCostLibrary;
    }

    public ShopConverterEntry[] debugConvertShopPacks;
    public ItemCostEntry[] costEntries;

    [System.Serializable]
    public class ItemCostEntry
    {
        public CollectableItem item;
        public PurchaseHook.Currency currencyType;
        public float cost;

        public ItemCostEntry(CollectableItem newItem, PurchaseHook.Currency newCurrency, float newCost)
        {
            item = newItem;
            currencyType = newCurrency;
            cost = newCost;
        }
    }

    [System.Serializable]
    public class ShopConverterEntry
    {
        public ShopPack shopPack;
        public PurchaseHook.Currency currencyType;
    }

    /// <summary>
    /// The first entry matching both item and currency wins, so later duplicates are ignored. With
    /// no match, basePrice is returned whatever currency was asked for; for example, an item priced
    /// only in one currency but asked for in another gets basePrice.
    /// </summary>
    public static float GetItemCost(CollectableItem itemToCheck, PurchaseHook.Currency wantedCurrency)
    {
        foreach(ItemCostEntry ice in Get().costEntries)
        {
            if(ice.item == itemToCheck && ice.currencyType == wantedCurrency)
            {
                return ice.cost;
            }
        }
        return itemToCheck.basePrice;
    }

    
}
