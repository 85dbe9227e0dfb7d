/*
 * Describes which item categories a merchant buys and finds the matching stacks in the player's
 * inventory. Prices come from each item's gummy merchant price, with one NPC-specific markup.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[CreateAssetMenu(menuName = "Data/Merchant Data", fileName = "New Merchant Data")]
public class MerchantData : ScriptableObject {
    public enum MerchantSellType {none, cropSeeds, crops, cafeItems}

    [Serializable]
    public class MerchantSell {
        public MerchantSellType sellType;

        public List<CollectableItem> GetAppropriateItems() {
            return FullItemLibrary.Get().GetItemsByMerchantTag(sellType);
        }
    }

    /// <summary>
    /// Collects the template items of every sellableItems category, then keeps the non-empty player
    /// inventory cells whose template is in that list, in inventory order. An empty sellableItems
    /// array gives an empty result.
    /// </summary>
    public List<InventoryCell> GetItems() {
        List<CollectableItem> appropriateItems = new List<CollectableItem>();

        for(int i = 0; i < sellableItems.Length; i++) {
            List<CollectableItem> itemsForCategory = sellableItems[i].GetAppropriateItems();
            appropriateItems.AddRange(itemsForCategory);
        }
        
        List<InventoryCell> sellableInventory = new List<InventoryCell>();

        for(int i = 0; i < InventoryManager.PlayerInv().itms.Count; i++) {
            if(!InventoryManager.PlayerInv().itms[i].IsEmpty() && appropriateItems.Contains(InventoryManager.PlayerInv().itms[i].template)) {
                sellableInventory.Add(InventoryManager.PlayerInv().itms[i]);
            }
        }
        return sellableInventory;
    }

    public int GetSellPrice(CollectableItem item, NPCName npc) {
        // For the npc dubble, the item named springbean pays 1.5 times its gummy price, rounded to
        // an integer; for example, a price of 10 gives 15.
        if(npc == NPCName.dubble && item.name == "springbean") {
            return Mathf.RoundToInt(item.MerchantPrice(PurchaseHook.Currency.gummies) * 1.5f);
        }
        return item.MerchantPrice(PurchaseHook.Currency.gummies);
    }

    public MerchantSell[] sellableItems;
}
