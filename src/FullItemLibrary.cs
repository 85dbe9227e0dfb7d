/*
 * Wraps the full list of collectable items and answers queries over it. It looks items up by name,
 * UUID, crop, tag or merchant sell type, and it builds category lists or random picks for
 * furniture, accessories, figurines, clothing, hair and decor. Category checks compare the exact
 * runtime type, so subclasses do not match. Most category lists are built on first request and
 * kept in non-serialized fields, so later changes to items do not show in those lists.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FullItemLibrary : ScriptableObject
{
    public CollectableItem[] items;

    /// <summary>
    /// These category caches are filled on first use and are not written with the asset.
    /// </summary>
    [System.NonSerialized]
    CollectableItem[] furnitureShopItems;
    [System.NonSerialized]
    CollectableItem[] oobletAccessories;
    [System.NonSerialized]
    CollectableItem[] figurineItems;

    [System.NonSerialized]
    private List<WearableItem> clothingItems;
    [System.NonSerialized]
    private List<HairMeshItem> hairItems;

    [System.NonSerialized]
    private List<ColourItem> hairColors;

    [System.NonSerialized]
    CollectableItem[] outerDecor;
    [System.NonSerialized]
    CollectableItem[] innerDecor;

    public static FullItemLibrary Get()
    {
        // Returns null until services and the game are running, so callers must handle a null
        // library.
        if (!QuestLibrary.servicesAndGameRunning)
        {
            return null;
        }

        return ServiceSingleton<DataManager>.I().FullItemLibrary();
    }

    /// <summary>
    /// Returns the first harvested item linked to the crop, or null.
    /// </summary>
    public HarvestedItem GetCropItem(WorldItemManager.CropTag n)
    {
        for (int i = 0; i < items.Length; i++)
        {
            if (items[i] != null && items[i].GetType() == typeof(HarvestedItem))
            {
                HarvestedItem toTest = items[i] as HarvestedItem;
                if (toTest.associatedCrop2 == n)
                {
                    return toTest;
                }
            }
        }
        return null;
    }


    /// <summary>
    /// Rebuilds its list on every call and overwrites the stored field. Unlike the other category
    /// getters, it never returns an earlier result.
    /// </summary>
    public CollectableItem[] GetFurnitureShopItems()
    {
        List<CollectableItem> itemsList = new List<CollectableItem>();
        for (int i = 0; i < items.Length; i++)
        {
            if (items[i] != null && items[i].GetType() == typeof(PlaceableItem))
            {
                itemsList.Add(items[i]);
            }
        }
        furnitureShopItems = itemsList.ToArray();
        return furnitureShopItems;
    }



    public CollectableItem[] GetOobletAccessories()
    {
        if (oobletAccessories != null)
        {
            return oobletAccessories;
        }
        List<CollectableItem> itemsList = new List<CollectableItem>();
        for (int i = 0; i < items.Length; i++)
        {
            // Like the furniture scan, this one skips null entries.
            if (items[i] != null && items[i].GetType() == typeof(OobletAccessory))
            {
                itemsList.Add(items[i]);
            }
        }
        oobletAccessories = itemsList.ToArray();
        return oobletAccessories;
    }

    /// <summary>
    /// Filters the cached accessory list. The as cast gives null for other types, and the Unity
    /// object check then rejects them.
    /// </summary>
    public CollectableItem[] GetOobletAccessoryType(OobletAccessory.AccessoryType accessoryType)
    {
        List<CollectableItem> accessories = new List<CollectableItem>();
        foreach (var item in GetOobletAccessories())
        {
            var accessory = item as OobletAccessory;
            if (accessory && accessory.type == accessoryType)
            {
                accessories.Add(accessory);
            }
        }
        return accessories.ToArray();
    }

    public CollectableItem[] GetFigurineItems()
    {
        if (figurineItems != null)
        {
            return figurineItems;
        }
        List<CollectableItem> figurineList = new List<CollectableItem>();
        for (int i = 0; i < items.Length; i++)
        {
            // Leaves out entries marked as unused assets.
            if (items[i].GetType() == typeof(FigurineItem) && items[i].unusedAsset == false)
            {
                figurineList.Add(items[i]);
            }
        }
        figurineItems = figurineList.ToArray();
        return figurineItems;
    }

    public enum ClothingTypes
    {
        accessory, pants, shoes, backpack, shirt, outfit
    }

    public WearableItem GetRandomClothingItem(ClothingTypes clothingType)
    {
        // The accessory filter is the default, so accessory, which has no case of its own, uses
        // it.
        ItemFilterDelegate filter = IsAccessory;

        switch (clothingType)
        {
            case ClothingTypes.backpack:
                filter = ItemIsBackpack;
                break;
            case ClothingTypes.outfit:
                filter = IsOutfit;
                break;
            case ClothingTypes.pants:
                filter = IsPants;
                break;
            case ClothingTypes.shirt:
                filter = ItemIsShirt;
                break;
            case ClothingTypes.shoes:
                filter = ItemIsShoes;
                break;
        }

        // The cache holds every wearable in use, whatever type is requested. The type filter runs
        // again on each call, and null comes back when nothing passes it.
        if (clothingItems == null)
        {
            List<WearableItem> clothingItems = new List<WearableItem>();
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].GetType() == typeof(WearableItem) && items[i].unusedAsset == false)
                {
                    clothingItems.Add((WearableItem)items[i]);
                }
            }
            this.clothingItems = clothingItems;
        }

        var options = clothingItems.Where(x => filter(x)).ToList();
        if (options.Count <= 0)
            return null;
        return options[Random.Range(0, options.Count)];
    }
    bool IsAccessory(CollectableItem itm)
    {
        return itm.GetType() == typeof(WearableItem) && ((WearableItem)itm).IsAccessory();
    }
    bool IsPants(CollectableItem itm)
    {
        return itm.GetType() == typeof(WearableItem) && ((WearableItem)itm).IsPants();
    }

    bool ItemIsShoes(CollectableItem itm)
    {
        return itm.GetType() == typeof(WearableItem) && ((WearableItem)itm).IsShoes();
    }

    bool ItemIsBackpack(CollectableItem itm)
    {
        return itm.GetType() == typeof(WearableItem) && ((WearableItem)itm).IsBackpack();
    }

    bool ItemIsShirt(CollectableItem itm)
    {
        return itm.GetType() == typeof(WearableItem) && ((WearableItem)itm).IsShirt();
    }

    bool IsOutfit(CollectableItem itm)
    {
        return itm.GetType() == typeof(WearableItem) && ((WearableItem)itm).IsOutfit();
    }

    /// <summary>
    /// The isHair argument picks head hair when true and facial hair when false.
    /// </summary>
    public HairMeshItem GetRandomHairItem(bool isHair)
    {
        if (hairItems == null)
        {
            var opts = new List<HairMeshItem>();
            for (int i = 0; i < items.Length; i++)
            {
                // Hair meshes are cached without the unused-asset check. Head hair and facial hair
                // share one cache, which is split by display type when a pick is made.
                if (items[i].GetType() == typeof(HairMeshItem))
                {
                    opts.Add((HairMeshItem)items[i]);
                }
            }
            hairItems = opts;
        }
        var hairOptions = hairItems.Where(x => isHair ? IsHair(x) : IsFacialHair(x)).ToList();
        return hairOptions[Random.Range(0, hairOptions.Count)];
    }

    bool IsHair(HairMeshItem itm)
    {
        return itm.displayType == PurchaseDisplayType.hair;
    }
    bool IsFacialHair(HairMeshItem itm)
    {
        return itm.displayType == PurchaseDisplayType.facialhair;
    }
    public ColourItem GetRandomHairColor()
    {
        if (hairColors == null)
        {
            var opts = new List<ColourItem>();
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].GetType() == typeof(ColourItem) && items[i].unusedAsset == false)
                {
                    opts.Add((ColourItem)items[i]);
                }
            }
            hairColors = opts;
        }
        // Picks evenly from the cached colours. Random.Range with integers excludes the upper
        // bound, so every index from 0 to Count - 1 can come up.
        return hairColors[Random.Range(0, hairColors.Count)];
    }

    /// <summary>
    /// Built once from the shared exterior-decor filter in ItemLibrary, then the same array is
    /// returned afterwards. GetInnerDecor does the same with the interior filter.
    /// </summary>
    public CollectableItem[] GetOuterDecor()
    {
        if (outerDecor != null)
        {
            return outerDecor;
        }
        ItemFilterDelegate delg = ItemLibrary.ItemIsExteriorDecor;
        outerDecor = GetFilteredItemList(delg).ToArray();
        return outerDecor;
    }
    public CollectableItem[] GetInnerDecor()
    {
        if (innerDecor != null)
        {
            return innerDecor;
        }
        ItemFilterDelegate delg = ItemLibrary.ItemIsInteriorDecor;
        innerDecor = GetFilteredItemList(delg).ToArray();
        return innerDecor;
    }

    public CollectableItem GetItem(string n)
    {
        for (int i = 0; i < items.Length; i++)
        {
            // Name matching ignores case and returns the first hit, so two names differing only in
            // case resolve to the earlier item. A miss logs a warning and gives null.
            if (items[i] != null && items[i].name.ToLower() == n.ToLower())
            {
                return items[i];
            }
        }
        Debug.LogWarning("couldn't find item");
        return null;
    }

    public CollectableItem GetItemByUUID(string uuid)
    {
        for (int i = 0; i < items.Length; i++)
        {
            // The UUID comparison is exact and case-sensitive, unlike the name lookup.
            if (items[i] != null && items[i].referenceUUID == uuid)
            {
                return items[i];
            }
        }
        Debug.LogWarning("couldn't find item");
        return null;
    }


    /// <summary>
    /// Matches seeds on associatedCrop, while GetCropItem matches harvested items on
    /// associatedCrop2.
    /// </summary>
    public SeedItem GetSeedItem(WorldItemManager.CropTag n)
    {
        for (int i = 0; i < items.Length; i++)
        {
            if (items[i] != null && items[i].GetType() == typeof(SeedItem))
            {
                SeedItem toTest = items[i] as SeedItem;
                if (toTest.associatedCrop == n)
                {
                    return toTest;
                }
            }
        }
        return null;
    }


public CollectableItem[] GetItemsTaggedWith(ItemTag tag)
{
    List<CollectableItem> result = new List<CollectableItem>();
    for (int i = 0; i < items.Length; i++)
    {
        if (items[i] != null && items[i].IsTaggedAs(tag))
        {
            result.Add(items[i]);
        }
    }
    return result.ToArray();
}

public CollectableItem[] GetItemsTaggedWith(ItemTag[] tags)
{
    List<CollectableItem> result = new List<CollectableItem>();
    for (int i = 0; i < items.Length; i++)
    {
        if (items[i] != null)
        {
            // An item is kept only if it carries every tag. The inner loop stops at the first
            // missing tag, and an empty tag array keeps every non-null item.
            bool success = true;
            for (int a = 0; a < tags.Length; a++)
            {
                if (!items[i].IsTaggedAs(tags[a]))
                {
                    success = false;
                    break;
                }
            }

            if (success)
                result.Add(items[i]);
        }
    }
    return result.ToArray();
}


/// <summary>
/// Removes items that carry any of the tags, so untagged items stay. Null entries are kept.
/// </summary>
public CollectableItem[] GetItemsNotTaggedWith(CollectableItem[] itms, ItemTag[] tags)
{
    var result = new List<CollectableItem>(itms);
    for (int i = 0; i < result.Count; i++)
    {
        if (result[i] != null)
        {
            for(int b = 0; b < tags.Length; b++)
            {
                if(result[i].IsTaggedAs(tags[b]))
                {
                    result.RemoveAt(i);
                    // Stepping i back after RemoveAt makes the next pass check the item that moved
                    // into the removed slot. For example, from [A, B] with A tagged, A is removed
                    // and i goes from 0 to -1, then back to 0, which now holds B.
                    i--;
                    break;
                }
            }
        }
    }
    return result.ToArray();
}
    public List<CollectableItem> GetItemsByMerchantTag(MerchantData.MerchantSellType sellType)
    {
        List<CollectableItem> retVal = new List<CollectableItem>();

        for(int i = 0; i < items.Length; i++)
        {
            // Adds each item whose sell types include the given one, in the order of the items
            // array.
            if(items[i].sellTypes.Contains(sellType))
            {
                retVal.Add(items[i]);
            }
        }

        return retVal;
    }

public List<CollectableItem> GetFilteredItemList(ItemFilterDelegate filterDelegate)
{
    return FilterItems(filterDelegate, items);
}

    /// <summary>
    /// Generic, so callers can filter an array of any collectable subtype and get back a list of
    /// that subtype. Null entries are skipped before the delegate sees them.
    /// </summary>
    public static List<T> FilterItems<T>(ItemFilterDelegate filterDelegate, T[] toFilter) where T : CollectableItem
    {
         List<T> filter = new List<T>();

        for (int i = 0; i < toFilter.Length; i++)
        {
            if (toFilter[i] != null && filterDelegate(toFilter[i]))
            {
                filter.Add(toFilter[i]);
            }
        }
        return filter;
    }
}
