/*
 * Builds the clothing shop page. Init sets the category tabs, runs the base shop setup, collects
 * every wearable item from the item library, and keeps only those the shop manager reports as
 * available. It then hooks the list's render and submit callbacks and refreshes the list. Each
 * list row is drawn from currentItemsArray by index, so that array must be filled before
 * UpdateItems runs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class UI_OobnetClothes : UI_OobnetShop, IRecordInstance
{    
    public static UI_OobnetClothes instance;
    
    public void RecordInstance()
    {
        instance = this;
    }

    public override void Init()
    {
        // The first entry uses the bool overload instead of a clothing category, unlike every
        // other entry.
        shopCategories = new DisplayCategory[]
        {
            new DisplayCategory("All", true),
            new DisplayCategory("Shirt", WearableItem.ClothingCategory.Shirt),
            new DisplayCategory("Pants", WearableItem.ClothingCategory.Pants),
            new DisplayCategory("Outfit", WearableItem.ClothingCategory.Outfit),
            new DisplayCategory("Shoes", WearableItem.ClothingCategory.Shoes),
            new DisplayCategory("Backpack", WearableItem.ClothingCategory.Backpack),
            new DisplayCategory("Accessory", WearableItem.ClothingCategory.Accessory),
        };

        base.Init();
        
        UpdateAddressBar(UI_Oobnet_Purchase.clothingAddress.ToString());

        allItemsArray = GetAllClothes();
        allItemsArray = FilterShopAvailability(allItemsArray);
        currentItemsArray = allItemsArray;

        // These use +=, so calling Init a second time adds the same handlers again rather than
        // replacing them.
        list.renderDelegate += RenderItem; // vital
        list.submitDelegate += SubmitItem; // vital

        UpdateItems();
    }

    private List<CollectableItem> FilterShopAvailability(List<CollectableItem> srcList)
    {
        List<CollectableItem> newList = new List<CollectableItem>();

        for (int i = 0; i < srcList.Count; i++)
        {
            // A result of -1 drops the item and any other value keeps it, so items stay in their
            // original library order.
            if (ManagerSingleton<ShopManager>.I().KibbonbonAvailability(srcList[i]) != -1)
            {
                newList.Add(srcList[i]);
            }
        }

        return newList;
    }

    private void SubmitItem(int index, Transform root)
    {
        // The Selectable under the submitted row is stored in prevSelected before the purchase
        // attempt starts.
        prevSelected = root.transform.GetComponentInChildren<Selectable>().gameObject;
        root.GetComponent<UI_OobnetShopItem>().AttemptBuy(this);
    }

    public void RenderItem(int index, Transform root)
    {
        // The index from the list is used directly on currentItemsArray, so it must stay below
        // that array's Count.
        root.GetComponent<UI_OobnetShopItem>().Setup(currentItemsArray[index], GetOwnedCount(currentItemsArray[index]), this);
    }

    public static List<CollectableItem> GetAllClothes()
    {
        List<CollectableItem> clothes = new List<CollectableItem>();

        for (int i = 0; i < FullItemLibrary.Get().items.Length; i++)
        {
            CollectableItem item = FullItemLibrary.Get().items[i];

            // The type check is an exact match, so subclasses of WearableItem are left out; an
            // item must also carry none of the three exclusion tags.
            if (item.GetType() == typeof(WearableItem)
            && !item.IsTaggedAs_DontCache(ItemTag.excludeFromOobnet)
            && !item.IsTaggedAs_DontCache(ItemTag.legacyItem)
            && !item.IsTaggedAs_DontCache(ItemTag.WIP))
            {
                // these are clothing
                clothes.Add(item);
            }
        }

        return clothes;
    }
}
