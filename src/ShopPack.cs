/*
 * Defines ShopPack, a referenceable list of items with per-item daily quantity and one-time flags,
 * which ShopInventory.RefillFrom draws stock from. It also defines the ShopTag enum that
 * identifies shops. It builds a shop name text for the pack's tag, and provides membership checks
 * over packs that tolerate nulls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShopPack : ReferenceableObject
{
    public ShopTag storeAppliedTo;

    public ShopPackItem[] items;

    /// <summary>
    /// The switch sets only the text passed as TextObject.Create's second argument. The key always
    /// uses the raw tag name, for example "sceneInfo/shopName_manatwee" paired with "Manatwee".
    /// </summary>
    internal string GetDisplayName()
    {
        string nm = storeAppliedTo.ToString();
        switch (storeAppliedTo)
        {
            case ShopTag.meedsSeeds:
                nm = "Meed's Seeds";
                break;
            case ShopTag.vampireBento:
                nm = "Vampire Bento";
                break;
            case ShopTag.manatwee:
                nm = "Manatwee";
                break;
            default:
                nm = storeAppliedTo.ToString();
                break;
        }
        return TextObject.Create("sceneInfo/shopName_" + storeAppliedTo.ToString(), nm, "").ToString();
    }

    [Serializable]
    public class ShopPackItem
    {
        /// <summary>
        /// Once the player has owned the item, RefillFrom leaves it out entirely. Either one-time
        /// flag makes the resulting slot non-multi-buy.
        /// </summary>
        public bool oneTime;
        public bool oneTimeDePrioritize; //used for pantsabear hill patterns - i want to prioritize the patterns that haven't been bought yet
        public NumberLibrary.MinMaxInt quantityPerDay;
        public CollectableItem item;
    }

    /// <summary>
    /// Cast to int to index ShopLibrary.hks_perShop, so inserting or reordering values changes
    /// which hook list each shop reads.
    /// </summary>
    public enum ShopTag
    {
        kibonbon,
        meedsSeeds,
        mimpins,
        hair,
        manatwee,
        cafe,
        portForwardSeedShop,
        vampireBento,
        poltShop,
        mamooniaSeedStall,
        frunbuns,
        peaksnubs,
        mossprouts,
        nullwhereSeedShop,
        wilbasShop,
        notApplicable,
        halloweenEventShop,
        bunglecorp,
        arcadeTokenShop,
        portforwardPrizesShop,
        pbhScrimblesShop,
        pbhEoieenShop,
        tippytopGelidiaShop,
        festiveEventShop,
        dmvShop_vanilla,
        dmvShop_seasonal
    }

    /// <summary>
    /// True if any non-null pack in the list has an entry for itm; a null list gives false.
    /// </summary>
    internal static bool Contains(List<ShopPack> list, CollectableItem itm)
    {
        if (list == null) return false;
        for(int i = 0; i < list.Count; i++)
        {
            if(list[i] != null)
            {
                if (list[i].Contains(itm)) return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Skips null entries and entries with no item, so a null itm never matches.
    /// </summary>
    private bool Contains(CollectableItem itm)
    {
        if (items == null) return false;

        for(int i = 0; i < items.Length; i++)
        {
            if (items[i] != null)
            {
                if (items[i].item != null)
                {
                    if (items[i].item == itm) return true;
                }
            }
        }
        return false;
    }
}
