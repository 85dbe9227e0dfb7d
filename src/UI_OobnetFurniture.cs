/*
 * Builds the furniture shop page in the same order as the clothing page, with two differences. The
 * categories mix furniture and decorative kinds, and the item pool accepts two item types. Init
 * assigns categories, runs the base setup and sets the address bar. It then collects matching
 * items, filters them by shop availability, wires the list's render and submit callbacks, and
 * refreshes. Rows are drawn from currentItemsArray by the index the list passes in.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class UI_OobnetFurniture : UI_OobnetShop, IRecordInstance
{    
    public static UI_OobnetFurniture instance;

    
    public void RecordInstance()
    {
        instance = this;
    }


    public override void Init()
    {
        Debug.Log("Where come from");
        // The list mixes PlaceableItem furniture categories with DecorativeItem categories for
        // paint, wallpaper and flooring, matching the two item types that GetAllFurniture accepts.
        shopCategories = new DisplayCategory[]
        {
            new DisplayCategory("All", true),
            new DisplayCategory("Rug", PlaceableItem.FurnitureCategory.Rug),
            new DisplayCategory("Bed", PlaceableItem.FurnitureCategory.Bed),
            new DisplayCategory("Lamp", PlaceableItem.FurnitureCategory.Lamp),
            new DisplayCategory("Chair", PlaceableItem.FurnitureCategory.Chair),
            new DisplayCategory("Decoration", PlaceableItem.FurnitureCategory.Decoration),
            new DisplayCategory("Plants", PlaceableItem.FurnitureCategory.Plants),
            new DisplayCategory("Table", PlaceableItem.FurnitureCategory.Table),
            new DisplayCategory("Bookshelf", PlaceableItem.FurnitureCategory.Bookshelf),
            new DisplayCategory("Chest", PlaceableItem.FurnitureCategory.Chest),
            new DisplayCategory("Sofa", PlaceableItem.FurnitureCategory.Sofa),
            new DisplayCategory("Cabinet", PlaceableItem.FurnitureCategory.Cabinet),
            new DisplayCategory("Kitchen", PlaceableItem.FurnitureCategory.Kitchen),
            new DisplayCategory("Paint", DecorativeItem.DecorativeCategory.Paint),
            new DisplayCategory("Wallpaper", DecorativeItem.DecorativeCategory.Wallpaper),
            new DisplayCategory("Flooring", DecorativeItem.DecorativeCategory.Flooring),
        };

        base.Init();
        
        UpdateAddressBar(UI_Oobnet_Purchase.furnitureAddress.ToString());

        allItemsArray = GetAllFurniture();
        allItemsArray = FilterShopAvailability(allItemsArray);
        currentItemsArray = allItemsArray;

        // These use +=, so each further Init call adds one more subscription of each handler.
        list.renderDelegate += RenderItem; // vital
        list.submitDelegate += SubmitItem; // vital

        UpdateItems();
    }

    private List<CollectableItem> FilterShopAvailability(List<CollectableItem> srcList)
    {
        List<CollectableItem> newList = new List<CollectableItem>();

        for (int i = 0; i < srcList.Count; i++)
        {
            // This asks a different availability check than the clothing page does; only a result
            // of -1 removes the item.
            if (ManagerSingleton<ShopManager>.I().ManatweeAvailability(srcList[i]) != -1)
            {
                newList.Add(srcList[i]);
            }
        }

        return newList;
    }

    private void SubmitItem(int index, Transform root)
    {
        // Records the row's Selectable as prevSelected, then hands the purchase attempt to the
        // row's shop item with this page as owner.
        prevSelected = root.transform.GetComponentInChildren<Selectable>().gameObject;
        root.GetComponent<UI_OobnetShopItem>().AttemptBuy(this);
    }

    public void RenderItem(int index, Transform root)
    {
        // Passes the item, how many are already owned, and this page to the row component.
        root.GetComponent<UI_OobnetShopItem>().Setup(currentItemsArray[index], GetOwnedCount(currentItemsArray[index]), this);
    }

    public override void UpdateItems()
    {
        base.UpdateItems();        
    }

    public static List<CollectableItem> GetAllFurniture()
    {
        List<CollectableItem> furniture = new List<CollectableItem>();

        for (int i = 0; i < FullItemLibrary.Get().items.Length;i ++)
        {
            CollectableItem item = FullItemLibrary.Get().items[i];
            // An item passes only if all three hold: its type is exactly PlaceableItem or
            // DecorativeItem, it has none of the excludeFromOobnet, legacyItem or WIP tags, and it
            // has at least one of the furniture, interiorDecor or exteriorDecor tags. For example,
            // a DecorativeItem tagged only interiorDecor passes, while one tagged furniture and
            // WIP fails.
            if ((item.GetType() == typeof(PlaceableItem) || item.GetType() == typeof(DecorativeItem))
            && !item.IsTaggedAs_DontCache(ItemTag.excludeFromOobnet) && !item.IsTaggedAs_DontCache(ItemTag.legacyItem) && !item.IsTaggedAs_DontCache(ItemTag.WIP) 
            && (item.IsTaggedAs_DontCache(ItemTag.furniture) || item.IsTaggedAs_DontCache(ItemTag.interiorDecor) || item.IsTaggedAs_DontCache(ItemTag.exteriorDecor)))
            {
                
                // these are placeable furniture
                furniture.Add(item);
            }
        }

        return furniture;
    }
}
