/*
 * Central asset that holds each shop's ShopInventory, the ShopPack arrays that the inventory
 * refill methods read by position, and the per-shop purchase hook lists. Get reaches it through
 * ItemLibrary.Get(). Positions in these arrays carry meaning, because tier checks and hook lookups
 * address fixed entries.
 */
using System;
using UnityEngine;

public class ShopLibrary : ScriptableObject
{
    public ShopInventory            clothingShopSaleScheduleB;
    public ShopInventory            mimpinsSaleScheduleB;
    public ShopInventory            frunbunsSaleScheduleB;
    public ShopInventory            peaksnubsSaleScheduleB;
    public ShopInventory            seedShopSaleScheduleB;
    public ShopInventory            furnitureShopSaleSchedule;
    public ShopInventory            decorShop;
    public ShopInventory            hairShop;
    public ShopInventory            poltShop;
    public ShopInventory            cafeShop;
    public ShopInventory            vampireBento;
    public ShopInventory            mamooniaSeedShop;
    public ShopInventory            mossproutsShop;
    public ShopInventory            nullwhereShop;
    public ShopInventory            wilbasShop;
    public ShopInventory            halloweenEventShop;
    public ShopInventory            bunglecorpShop;
    public ShopInventory            festiveEventShop;
    public ShopInventory            arcadeTokenShop;
    public ShopInventory            portforwardPrizesShop;
    public ShopInventory            portforwardSeedShop;
    public ShopInventory            dmvShop_vanilla;
    public ShopInventory            dmvShop_seasonal;
    public ShopInventory            pbhScrimblesShop;
    public ShopInventory            pbhEoieenShop;
    public ShopInventory            tippytopGelidiaShop;

    public ShopPack[] allShopPacks;

    [Header("Hair")]
    public ShopPack[] hairShopPacks;

    [Header("Seeds")]
    public ShopPack[] meedsSeedsPacks;

    [Header("Clothing")]
    public ShopPack[] clothingShopPacks;
    public ShopPack pantsabearHillShopPack;

    [Header("Furniture")]
    public ShopPack[] furnitureShopPacks;
    public ShopPack playerShopPackDefault;
    public ShopPack playerShopFurniturePackI;
    public ShopPack playerShopFurniturePackII;
    public ShopPack playerShopFurniturePackIII;

    [Header("Decor")]
    public ShopPack[] decorPacks;

    [Header("Halloween Cars")]
    public ShopPack halloweenCars;

    [Header("Halloween Cars")]
    public ShopPack festiveCars;

    public static ShopLibrary Get()
    {
        return ItemLibrary.Get().shopLibrary;
    }

    /// <summary>
    /// Indexed by (int)ShopTag in ShopInventory.GetPurchaseHks, so entry order must follow the
    /// ShopTag enum; shopName is not read there.
    /// </summary>
    public PurchaseHookHolder[] hks_perShop;

    [Serializable]
    public class PurchaseHookHolder
    {
        public string shopName;
        public ShopInventory.PurchaseHookDat[] hks;
    }
}
