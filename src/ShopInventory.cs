/*
 * Builds a shop's stock as numbered display slots and sells from them. Replenish picks a filling
 * strategy by storeType: either fixed stacks of one item through CustomRefill, or a set of
 * ShopPacks chosen from tiers, progress and dates and passed to RefillFrom. RefillFrom gathers
 * unique pack items, places forced or manual items on the hooks that name them, then fills each
 * remaining slot with a shuffled item whose display type matches that slot's hook. It falls back
 * to already-owned deprioritized items when no fresh item fits. Slot i of availableItems pairs
 * with hook i from GetPurchaseHks. ShopItem holds one slot's stock and handles buying and saving.
 */
using OobSave;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShopInventory : ScriptableObject, SaveableClass
{
    /// <summary>
    /// storeType selects the refill strategy in Replenish. shopTag selects the hook list and, for
    /// seed stores, whether the meedsSeeds path runs.
    /// </summary>
    public StoreType storeType;
    public ShopPack.ShopTag shopTag;
    public CollectableItem[] hiddenItems;
    public ShopItem[] availableItems;
    /// <summary>
    /// Set by TryReplenish only after Replenish finishes without throwing.
    /// </summary>
    public bool everFilled;
    /// <summary>
    /// Read only to fetch hook data from SceneInfo, for shop tags whose hooks are kept in the
    /// scene.
    /// </summary>
    public SceneTag sceneTag;

    //only used sometimes
    public ShopPack[] packs;

    [Serializable]
    public class PurchaseHookDat
    {
        public PurchaseDisplayType displayType;
        public CollectableItem itmIfForced;
        public string manual;
    }

    /// <summary>
    /// Rebuilds hiddenItems without any entry equal to itm, keeping the original order. If itm is
    /// absent, the contents stay the same.
    /// </summary>
    public void UnHide(CollectableItem itm)
    {
        List<CollectableItem> nw2 = new List<CollectableItem>();
        for(int i = 0; i < hiddenItems.Length; i++)
        {
            if(hiddenItems[i] != itm)
            {
                nw2.Add(hiddenItems[i]);
            }
        }
        hiddenItems = nw2.ToArray();
    }

    /// <summary>
    /// Returns the live array, not a copy, so changes to its ShopItems change the shop's stock.
    /// </summary>
    public ShopItem[] GetTodaysItems()
    {
        return availableItems;
    }

    /// <summary>
    /// Instantiate on a ScriptableObject creates a new runtime instance, so refilling the clone
    /// leaves this asset's fields alone.
    /// </summary>
    public ShopInventory Clone()
    {
        return (ShopInventory)Instantiate(this);
    }

    public enum StoreType
    {
        Furniture, Clothing, Fertilizer, Seeds, Cupcakes, Mimpins, Hair, Cafe, Polt,
        Clubhouse,
        misc,
        bunglecorp,
        arcadeTokenShop,
        portforwardPrizesShop,
        vampireBento,
        pbhScrimblesShop,
        pbhEoieenShop,
        tippytopGelidiaShop,
        dmv_seasonal
    }


    /// <summary>
    /// Sizes availableItems from the hook count before the switch (one slot for Polt), because
    /// RefillFrom fills slot by slot up to that length. CustomRefill and the justAddEverything path
    /// replace the array with their own length instead.
    /// </summary>
    public void Replenish()
    {
        if (storeType == StoreType.Polt)
        {
            availableItems = new ShopItem[1];
        }
        else
        {
            availableItems = new ShopItem[GetPurchaseHks(shopTag,sceneTag).Length];
        }
        switch (storeType)
        {
            case StoreType.bunglecorp:
                // Nine fixed stacks of one library item, each taking the quantity at the same
                // index of the array.
                CustomRefill(FullItemLibrary.Get().GetItemByUUID("bdefec37a3457bd4bb52effbeccbb150"), 9, new int[] 
                { 
                    3,
                    5,
                    9,
                    9,
                    10,
                    15,
                    4,
                    6,
                    8
                }, true);
                break;
            case StoreType.arcadeTokenShop:
                CustomRefill(FullItemLibrary.Get().GetItemByUUID("27d2fd9bba65e584f919df5a836bf76c"), 1, new int[]
                {
                    1000
                }, true);
                break;
            case StoreType.Polt:
                CustomRefill(FullItemLibrary.Get().GetItemByUUID("bdefec37a3457bd4bb52effbeccbb150"), 1, new int[]
                {
                    30
                }, true);
                break;
            case StoreType.Furniture:
                // Furniture packs depend on furniture and decor tiers and on player-shop unlocks.
                // Building them also writes the list onto ShopManager.
                RefillFrom(CustomManatweePacks().ToArray());
                break;
            case StoreType.Clothing:
                RefillFrom(CustomKibbonbonPacks().ToArray());
                break;
            case StoreType.Fertilizer:
                // Fertilizer gets a one-off pack holding every item tagged fertilizer, each
                // stocked at quantity 1.
                RefillFrom(GenerateShoppack(FullItemLibrary.Get().GetItemsTaggedWith(ItemTag.fertilizer)));
                break;
            case StoreType.Seeds:
                // Only the meedsSeeds seed shop gets tier- and weather-dependent packs. Other seed
                // stores use their own packs field.
                if (shopTag == ShopPack.ShopTag.meedsSeeds)
                {
                    CustomMeedsSeedsRefill();
                }
                else
                {
                    RefillFrom(packs);
                }

                break;
            case StoreType.Cupcakes:
            case StoreType.Mimpins:
            case StoreType.Cafe:
            case StoreType.Clubhouse:
            case StoreType.portforwardPrizesShop:
            case StoreType.vampireBento:
            case StoreType.pbhScrimblesShop:
            case StoreType.pbhEoieenShop:
            case StoreType.tippytopGelidiaShop:
                RefillFrom(packs);
                break;
            case StoreType.Hair:
                // Hair ignores the hooks: every pack item is listed with quantity 1, in pack
                // order.
                RefillFrom(CustomHairPacks(),true);
                break;
            case StoreType.misc:
                RefillFrom(packs);
                break;
            case StoreType.dmv_seasonal:
                // Outside the Halloween and festive dates this passes no packs, so only
                // hook-forced or manual slots get filled.
                RefillFrom(CustomDMVSeasonal());
                break;
        }
    }
    /// <summary>
    /// Replaces availableItems with stacks slots of the same item, so quantities needs at least
    /// stacks entries or indexing throws. For example, stacks 1 with {30} gives one multi-buy slot
    /// holding 30.
    /// </summary>
    public void CustomRefill(CollectableItem itm, int stacks,int[] quantities, bool multiBuy)
    {

        availableItems = new ShopItem[stacks];
        for(int i = 0; i < availableItems.Length; i++)
        {
            availableItems[i] = new ShopItem();
            availableItems[i].item = itm;
            availableItems[i].quantity = quantities[i];
            availableItems[i].multiBuy = multiBuy;
        }
    }

    /// <summary>
    /// For tags kept in the scene, hooks come from the SceneInfo for sc. Otherwise they come from
    /// the library entry at index (int)shopTag, so hks_perShop must follow the ShopTag enum order.
    /// </summary>
    static PurchaseHookDat[] GetPurchaseHks(ShopPack.ShopTag shopTag, SceneTag sc)
    {
        if (PurchaseHksStoredInScene(shopTag))
        {
            return SceneInfo.Get(sc).purchaseHookDatas;
        }
        else
        {
            return ShopLibrary.Get().hks_perShop[(int)shopTag].hks;
        }
    }

    /// <summary>
    /// The tags listed here keep their hooks in ShopLibrary. Every other tag, notApplicable
    /// included, reads them from the scene.
    /// </summary>
    static bool PurchaseHksStoredInScene(ShopPack.ShopTag shopTag)
    {
        if (shopTag == ShopPack.ShopTag.meedsSeeds)
        {
            return false;
        }
        else if (shopTag == ShopPack.ShopTag.manatwee)
        {
            return false;
        }
        else if (shopTag == ShopPack.ShopTag.cafe)
        {
            return false;
        }
        else if (shopTag == ShopPack.ShopTag.portForwardSeedShop)
        {
            return false;
        }
        else if (shopTag == ShopPack.ShopTag.vampireBento)
        {
            return false;
        }
        else if (shopTag == ShopPack.ShopTag.nullwhereSeedShop)
        {
            return false;
        }
        else if (shopTag == ShopPack.ShopTag.wilbasShop)
        {
            return false;
        }
        else if (shopTag == ShopPack.ShopTag.halloweenEventShop)
        {
            return false;
        }
        else if (shopTag == ShopPack.ShopTag.bunglecorp)
        {
            return false;
        }
        else if (shopTag == ShopPack.ShopTag.arcadeTokenShop)
        {
            return false;
        }
        else if (shopTag == ShopPack.ShopTag.portforwardPrizesShop)
        {
            return false;
        }
        else if (shopTag == ShopPack.ShopTag.pbhScrimblesShop)
        {
            return false;
        }
        else if (shopTag == ShopPack.ShopTag.pbhEoieenShop)
        {
            return false;
        }
        else if (shopTag == ShopPack.ShopTag.tippytopGelidiaShop)
        {
            return false;
        }
        else if (shopTag == ShopPack.ShopTag.festiveEventShop)
        {
            return false;
        }
        else if (shopTag == ShopPack.ShopTag.dmvShop_vanilla)
        {
            return false;
        }
        else if (shopTag == ShopPack.ShopTag.dmvShop_seasonal)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Exceptions are reported through DebugGUI and not rethrown. A failed refill leaves everFilled
    /// unchanged, and availableItems may already be resized or partly filled.
    /// </summary>
    public void TryReplenish()
    {
        try
        {
            Replenish();
            everFilled = true;
        }
        catch(Exception e)
        {
            DebugGUI.OobletsException("replenishing store failed: " + storeType.ToString(), e, false, false, "");
        }
    }

    /// <summary>
    /// Pack 0 is always offered. Pack 1 is added from meedsSeedsTier 1, with the tier counted as 0
    /// when there is no ShopManager. Pack 2 is added only on snowy days, so meedsSeedsPacks needs
    /// three entries on those days.
    /// </summary>
    public ShopPack[] CustomMeedsSeeds()
    {
        List<ShopPack> todaysPacks = new List<ShopPack>();
        ShopPack[] meedPack = ShopLibrary.Get().meedsSeedsPacks;

        todaysPacks.Add(meedPack[0]);
        int tierCheck = 0;
        if ((ManagerSingleton<ShopManager>.HasInstance))
        {

            tierCheck = ManagerSingleton<ShopManager>.I().meedsSeedsTier;
        }

        if (tierCheck >= 1)
        {
            todaysPacks.Add(meedPack[1]);
        }

        if(ServiceSingleton<GameManager>.I().todayTag == GameManager.DayTag.snowy)
        {
            todaysPacks.Add(meedPack[2]);
        }

        return todaysPacks.ToArray();
    }

    public void CustomMeedsSeedsRefill()
    {
        RefillFrom(CustomMeedsSeeds());
        // Multi-buy slots get 10 each, or 20 from meedsSeedsTier 1. Forced and manual slots are
        // never multi-buy, so they keep quantity 1.
        int quant = 10;

        if ((ManagerSingleton<ShopManager>.HasInstance) && ManagerSingleton<ShopManager>.I().meedsSeedsTier >= 1)
            quant = 20;
        for (int i = 0; i < availableItems.Length; i++)
        {
            if (availableItems[i] != null && availableItems[i].multiBuy)
                availableItems[i].quantity = quant;
        }

        DiscountAnItem();
    }
    /// <summary>
    /// Clears onSale on every discountable slot, then sets it on one chosen uniformly; with three
    /// candidates the index is 0 to 2. Slots that can't be discounted keep whatever onSale they
    /// had.
    /// </summary>
    void DiscountAnItem()
    {
        List<int> possDiscounts = new List<int>();
        for(int i = 0; i < availableItems.Length; i++)
        {
            if (availableItems[i] != null && availableItems[i].CanBeDiscounted())
            {
                availableItems[i].onSale = false;
                possDiscounts.Add(i);
            }
        }

        if (possDiscounts.Count == 0) return; 
        availableItems[possDiscounts[UnityEngine.Random.Range(0, possDiscounts.Count)]].onSale = true;
    }

    public static ShopPack[] CustomDMVSeasonal()
    {
        // Halloween is checked first, so if both date checks held, the Halloween cars would be
        // chosen.
        if (GameManager.HalloweenDate(false))
        {
            return new ShopPack[] { ShopLibrary.Get().halloweenCars };
        }
        else if (GameManager.FestiveDate(false))
        {
            return new ShopPack[] { ShopLibrary.Get().festiveCars };
        }
        return new ShopPack[0];
    }

    /// <summary>
    /// Packs 0 and 1 always appear. Packs 2, 3 and 4 unlock at clothingShopTier 1, 2 and 3, and
    /// only when a ShopManager exists. The Pantsabear Hill pack is added once its quest has begun
    /// or its event chain state reaches 1.
    /// </summary>
    public static List<ShopPack> CustomKibbonbonPacks()
    {
        List<ShopPack> todaysPacks = new List<ShopPack>();
        ShopPack[] kibonbonPack = ShopLibrary.Get().clothingShopPacks;

        todaysPacks.Add(kibonbonPack[0]);
        todaysPacks.Add(kibonbonPack[1]);

        if ((ManagerSingleton<ShopManager>.HasInstance))
        {
            if(ManagerSingleton<ShopManager>.I().clothingShopTier >= 1)
            {
                todaysPacks.Add(kibonbonPack[2]);
            }
            if (ManagerSingleton<ShopManager>.I().clothingShopTier >= 2)
            {
                todaysPacks.Add(kibonbonPack[3]);
            }
            if (ManagerSingleton<ShopManager>.I().clothingShopTier >= 3)
            {
                todaysPacks.Add(kibonbonPack[4]);
            }
        }

        QuestStatus q = ManagerSingleton<QuestManager>.I().GetQuestByDataGUID("bea3b2e160457b149ad5edf54e152886");
        bool doneEvent_PH_1 = (int)EventChain_PantsabearHill.GetES() >= 1;
        bool startedPantsabearHill = q != null && q.hasBegun;

        if (startedPantsabearHill || doneEvent_PH_1)
        {
            todaysPacks.Add(ShopLibrary.Get().pantsabearHillShopPack);
        }
        return todaysPacks;
    }

    /// <summary>
    /// Returns null for tags whose hooks are in the scene. Otherwise it looks up an object named
    /// from the tag, such as "shopHks_manatwee", and GameObject.Find gives null if no active object
    /// has that name.
    /// </summary>
    internal GameObject GetHkGrp()
    {
        if (PurchaseHksStoredInScene(shopTag))
        {
            return null;
        }

        return GameObject.Find("shopHks_" + shopTag.ToString());
    }

    /// <summary>
    /// Pack i of each array is offered when its tier is at least i: tier 2 gives packs 0, 1 and 2,
    /// and pack 0 appears even at tier 0. Without a ShopManager, only the player-shop default pack
    /// can be added.
    /// </summary>
    public static List<ShopPack> CustomManatweePacks()
    {
        List<ShopPack> todaysPacks = new List<ShopPack>();

        ShopPack[] manatPacks = ShopLibrary.Get().furnitureShopPacks;
        ShopPack[] decoPacks = ShopLibrary.Get().decorPacks;

        if ((ManagerSingleton<ShopManager>.HasInstance))
        {
            for (int i = 0; i < manatPacks.Length; i++)
            {
                if(ManagerSingleton<ShopManager>.I().furnitureShopTier >= i)
                {
                    todaysPacks.Add(manatPacks[i]);
                }
            }
            for (int i = 0; i < decoPacks.Length; i++)
            {
                if (ManagerSingleton<ShopManager>.I().decorTier >= i)
                {
                    todaysPacks.Add(decoPacks[i]);
                }
            }
        }

        if (TownProjectState.Get(TownProjects.TownProjectTag.playerShop, true).IsDone())
        {
            todaysPacks.Add(ShopLibrary.Get().playerShopPackDefault);
        }
        if ((ManagerSingleton<ShopManager>.HasInstance))
        {
            if (ManagerSingleton<ShopManager>.I().playerShopFurniturePackI)     todaysPacks.Add(ShopLibrary.Get().playerShopFurniturePackI);
            if (ManagerSingleton<ShopManager>.I().playerShopFurniturePackII)    todaysPacks.Add(ShopLibrary.Get().playerShopFurniturePackII);
            if (ManagerSingleton<ShopManager>.I().playerShopFurniturePackIII)   todaysPacks.Add(ShopLibrary.Get().playerShopFurniturePackIII);

            // Overwrites ShopManager's stored pack list with this result on every call.
            ManagerSingleton<ShopManager>.I().furnitureShopPacks = todaysPacks.ToArray();
        }
        return todaysPacks;
    }

    /// <summary>
    /// Starts with packs 0 to 2, then inserts packs 3 and 4 at the front according to hairShopTier.
    /// Tier 2 yields the order 4, 3, 0, 1, 2, and with justAddEverything that is also the listing
    /// order.
    /// </summary>
    public ShopPack[] CustomHairPacks()
    {
        List<ShopPack> todaysPacks = new List<ShopPack>();
        ShopPack[] hairPacks        = ShopLibrary.Get().hairShopPacks;

        todaysPacks.Add(hairPacks[0]);
        todaysPacks.Add(hairPacks[1]);
        todaysPacks.Add(hairPacks[2]);

        if ((ManagerSingleton<ShopManager>.HasInstance))
        {
            if (ManagerSingleton<ShopManager>.I().hairShopTier >= 1)
            {
                todaysPacks.Insert(0, hairPacks[3]);
            }
            if (ManagerSingleton<ShopManager>.I().hairShopTier >= 2)
            {
                todaysPacks.Insert(0, hairPacks[4]);
            }
        }

        return todaysPacks.ToArray();
    }

    /// <summary>
    /// Wraps loose items in a ShopPack created at runtime, with a fixed daily quantity of 1 to 1,
    /// so they can go through RefillFrom. Both one-time flags stay at their default false, so each
    /// item becomes multi-buy.
    /// </summary>
    private ShopPack[] GenerateShoppack(CollectableItem[] items)
    {
        ShopPack packImit = ScriptableObject.CreateInstance<ShopPack>();
        packImit.items = new ShopPack.ShopPackItem[items.Length];
        for(int i = 0; i < items.Length; i++)
        {
            packImit.items[i] = new ShopPack.ShopPackItem();
            packImit.items[i].item = items[i];
            packImit.items[i].quantityPerDay = new NumberLibrary.MinMaxInt(1, 1);
        }
        return new ShopPack[] { packImit };
    }
    /// <summary>
    /// Returns a new list without any entry for toRemove; the input list is left as it was.
    /// </summary>
    private List<ShopPack.ShopPackItem> RemoveThisItem(List<ShopPack.ShopPackItem> removeFrom,CollectableItem toRemove)
    {
        List<ShopPack.ShopPackItem> nw = new List<ShopPack.ShopPackItem>();
        for(int i = 0; i < removeFrom.Count; i++)
        {
            if(removeFrom[i].item != toRemove)
            {
                nw.Add(removeFrom[i]);
            }
        }
        return nw;
    }

    /// <summary>
    /// Removes duplicates by item across packs, and the first occurrence wins, so its quantity
    /// range and flags are the ones used. One-time items the player has owned are dropped.
    /// Deprioritized ones instead go to backupItems, used only when no fresh item fits a slot.
    /// </summary>
    public void RefillFrom(ShopPack[] packs, bool justAddEverything = false,int amountOfEverything = 1, bool debug = false)
    {
        List<ShopPack.ShopPackItem> possItems = new List<ShopPack.ShopPackItem>(); //all possible items from the shop pack(s)
        List<CollectableItem> possItemsN       = new List<CollectableItem>(); //the actual items (no dupes)
        List<ShopPack.ShopPackItem> backupItems = new List<ShopPack.ShopPackItem>(); //items that overlap the items we want. we'll use these if we need extra items

        if (packs != null)
        {
            foreach (ShopPack x in packs)
            {
                foreach (ShopPack.ShopPackItem y in x.items)
                {
                    if (y.oneTime || y.oneTimeDePrioritize)
                    {
                        if (ManagerSingleton<Stats.Statistics>.I().PlayerHasOwnedThis(y.item))
                        {
                            //if we've bought it once, only add it to the backupItems.
                            if (y.oneTimeDePrioritize)
                            {
                                backupItems.Add(y);
                            }
                            continue;
                        }
                    }
                    if (!possItemsN.Contains(y.item))
                    {
                        possItemsN.Add(y.item);
                        possItems.Add(y);
                    }
                }
            }
        }


        // Serve up everything we have :D
        if (justAddEverything)
        {
            availableItems = new ShopItem[possItems.Count];
            for(int i = 0; i < possItems.Count; i++)
            {
                availableItems[i] = new ShopItem();
                availableItems[i].item = possItems[i].item;
                availableItems[i].quantity = amountOfEverything;

                availableItems[i].multiBuy = !possItems[i].oneTime && !possItems[i].oneTimeDePrioritize;
            }
            return;
        }


        // The fill loops read purchHks[i] for every slot, so availableItems must not be longer
        // than the hook list; Replenish sizes it to match.
        PurchaseHookDat[] purchHks = GetPurchaseHks(shopTag,sceneTag);

        // First get the shopkeeper up off her toosh and fill in the blanks
        for(int i = 0; i < availableItems.Length; i ++)
        {
            // A manual command overrides a forced item on the same hook because it is applied
            // second. The forced item is removed from the pool so it can't fill another slot too.
            if(purchHks[i].itmIfForced != null || !string.IsNullOrEmpty(purchHks[i].manual))
            {
                if(purchHks[i].itmIfForced != null)
                {
                    availableItems[i] = new ShopItem() { item = purchHks[i].itmIfForced, quantity = 1, multiBuy=false };
                    possItems = RemoveThisItem(possItems, purchHks[i].itmIfForced);
                }

                if (!string.IsNullOrEmpty(purchHks[i].manual))
                {
                    availableItems[i] = ManualShopItem(purchHks[i].manual);
                }
            }
        }

        // Shuffle the list
        HelperMonkey.RandomizeList(possItems);

        // Fill in the remains using the rest of the bread on the shelf
        for (int i = 0; i < availableItems.Length; i++)
        {
            // Slots already set by hooks are skipped. A slot with no matching item stays null.
            if(availableItems[i] == null)
            {
                ShopPack.ShopPackItem q = TryToGetShopItemOfDisplayType(possItems, backupItems, purchHks[i]);
                if (q != null)
                {
                    // For a backup item this Remove finds nothing, since backup items were never
                    // in possItems; the helper has already taken it out of backupItems.
                    possItems.Remove(q);
                    availableItems[i] = new ShopItem();
                    availableItems[i].item = q.item;
                    // Rolls this slot's stock from the pack item's quantityPerDay range.
                    availableItems[i].quantity = q.quantityPerDay.Get();

                    availableItems[i].multiBuy = !q.oneTime && !q.oneTimeDePrioritize;
                }
            }
            
        }

        
    }

    //if you need to add a new special logic item here, don't forget to set IsBuyLocked in SO_CollectableItem
    public ShopPack.ShopPackItem TryToGetShopItemOfDisplayType(List<ShopPack.ShopPackItem> possItems, List<ShopPack.ShopPackItem> backupItems, PurchaseHookDat t)
    {
        for (int i = 0; i < possItems.Count; i++)
        {
            if(possItems[i].item.displayType == t.displayType)
            {
                return possItems[i];
            }
        }

        //if we get here we didnt' find a match, so let's try the backupItems
        HelperMonkey.RandomizeList(backupItems);
        for (int i = 0; i < backupItems.Count; i++)
        {
            if (backupItems[i].item.displayType == t.displayType)
            {
                ShopPack.ShopPackItem q = backupItems[i];
                backupItems.Remove(q);

                return q;
            }
        }
        return null;
    }

    /// <summary>
    /// Every manual slot is a single, non-multi-buy unit. Unknown commands, "Sprinkler", and cases
    /// with nothing left to offer leave item null, and ShopItem.IsEmpty reports those slots as
    /// empty.
    /// </summary>
    ShopItem ManualShopItem(string manualCommand)
    {
        ShopItem itm = new ShopItem();
        itm.quantity = 1;
        itm.multiBuy = false;
        if (manualCommand != null)
        {
            switch (manualCommand)
            {
                case "WateringCan":
                    CollectableItem itm2 = FullItemLibrary.Get().GetItem("WateringCan2");
                    CollectableItem itm3 = FullItemLibrary.Get().GetItem("WateringCan3");
                    // wateringCanLevel 0 offers WateringCan2, level 1 offers WateringCan3, and
                    // level 2 or more offers nothing.
                    if (ManagerSingleton<InventoryManager>.I().wateringCanLevel == 0)
                    {
                        itm.item = itm2;
                    }
                    if (ManagerSingleton<InventoryManager>.I().wateringCanLevel == 1)
                    {
                        itm.item = itm3;
                    }
                    if (ManagerSingleton<InventoryManager>.I().wateringCanLevel >= 2)
                    {
                        itm.item = null;
                    }

                    break;
                case "Backpack":
                    Debug.Log("did see backpack");
                    string[] invs = new string[]
                    {
                        "44bd0ce86534e0e4fbc40f56aeaa863b",
                        "0222329bbab615244843408f536ddfae",
                        "ae1addfa5dab54249bf6ad4e7fdc7bf5",
                        "d6ecbaa8674f1d048994fe4da4c9cbe4"

                    };

                    // Offers the first listed item not yet owned, so these are sold in list order.
                    itm.item = GetFirstUnownedItem(invs);
                    Debug.Log(itm.item);
                    break;

                case "Sprinkler":
                    
                    Debug.LogError("sprinklers shouldn't be in shops anymore");
                    break;

                case "KettleTable":
                    
                    itm.item = GetFirstUnownedItem(new string[]{ "3c3f244ad67ce5a46bee7e8cc68c40a9" });
                    break;
                   
            }
        }
        return itm;
    }

    /// <summary>
    /// Checks the UUIDs in order and returns null once every listed item has been owned.
    /// </summary>
    CollectableItem GetFirstUnownedItem(string[] uuids)
    {
        for(int i = 0; i < uuids.Length; i++)
        {
            CollectableItem a = FullItemLibrary.Get().GetItemByUUID(uuids[i]);
            if (!ManagerSingleton<Stats.Statistics>.I().PlayerHasOwnedThis(a))
            {
                return a;
            }
        }
        return null;
    }

    [Serializable]
    public class ShopItem : SaveableClass
    {
        public CollectableItem item;
        public int quantity;
        public bool multiBuy;

        public bool onSale;
        public bool IsEmpty()
        {
            return item == null || quantity <= 0;
        }

        /// <summary>
        /// Clamps at zero: a quantity of 3 depleted by 5 ends at 0.
        /// </summary>
        public void DepleteBy(int q)
        {
            quantity -= q;
            if(quantity < 0)
            {
                quantity = 0;
            }
        }

        /// <summary>
        /// Null items and the two named backup tools are never put on sale.
        /// </summary>
        public bool CanBeDiscounted()
        {
            if (item == null) return false;
            if (item.name == "HoeBackup") return false;
            if (item.name == "WateringCanBackup") return false;

            return true;
        }

        #region Save Stuff
        public int savedIndex { get; set; }
        public bool isSaved { get; set; }
        public bool isImportantInstance => true;

        public void Save(NewSaveManager saveManager)
        {
            new ShopInventoryShopItem_Save().Save(saveManager, this);
        }
        #endregion

        /// <summary>
        /// The goods-exchange effect runs only when a source transform is given. After OnBuy
        /// updates stock and inventory, money is reduced by item.BuyPrice in gummies, once per call
        /// whatever q is.
        /// </summary>
        public void SimpleBuy(Transform positionOfSource, int q)
        {
            if(positionOfSource != null)
            {
                HelperMonkey.GoodsExchange(item, PurchaseHook.Currency.gummies, positionOfSource.position, false);
            }

            OnBuy(q);
            ManagerSingleton<InventoryManager>.I().DepleteMoney(item.BuyPrice(false, PurchaseHook.Currency.gummies), PurchaseHook.Currency.gummies);
        }

        /// <summary>
        /// Reduces slot stock, logs stats and runs the item's own OnBuy, then adds q of the item to
        /// the player inventory.
        /// </summary>
        public void OnBuy(int q)
        {
            DepleteBy(q);
            UI_Purchase_New2.LogStats(item, q);
            item.OnBuy();
            InventoryManager.PlayerInv().Add(item, q, true);
        }
    }
    #region Save Stuff
    public int savedIndex { get; set; }
    public bool isSaved { get; set; }
    public bool isImportantInstance => true;

    /// <summary>
    /// Delegates writing to ShopInventory_Save; savedIndex and isSaved are state kept for the save
    /// system.
    /// </summary>
    public void Save(NewSaveManager saveManager)
    {
        new ShopInventory_Save().Save(saveManager, this);
    }
    #endregion
}
