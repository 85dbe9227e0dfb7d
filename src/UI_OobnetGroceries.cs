/*
 * Builds the grocery shop page, which has a single "All" category. Its item list is a fixed set of
 * six library items looked up by ID, and the availability filter passes the list through
 * unchanged. The rest of Init follows the other shop pages: set the address bar, fill the arrays,
 * hook the list callbacks and refresh.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UI_OobnetGroceries : UI_OobnetShop, IRecordInstance
{    
    public static UI_OobnetGroceries instance;

    
    public void RecordInstance()
    {
        instance = this;
    }


    public override void Init()
    {
        shopCategories = new DisplayCategory[]
        {
            new DisplayCategory("All", true),
        };

        base.Init();
        
        UpdateAddressBar(UI_Oobnet_Purchase.groceryAddress.ToString());

        allItemsArray = GetAllGroceries();
        allItemsArray = FilterShopAvailability(allItemsArray);
        currentItemsArray = allItemsArray;

        // These use +=, so repeated Init calls stack extra subscriptions.
        list.renderDelegate += RenderItem; // vital
        list.submitDelegate += SubmitItem; // vital

        UpdateItems();
    }

    private List<CollectableItem> FilterShopAvailability(List<CollectableItem> srcList)
    {
        // Returns the same list instance, so allItemsArray and currentItemsArray both reference
        // the list built by GetAllGroceries.
        return srcList;
    }

    private void SubmitItem(int index, Transform root)
    {
        prevSelected = root.transform.GetComponentInChildren<Selectable>().gameObject;
        root.GetComponent<UI_OobnetShopItem>().AttemptBuy(this);
    }

    public void RenderItem(int index, Transform root)
    {
        root.GetComponent<UI_OobnetShopItem>().Setup(currentItemsArray[index], GetOwnedCount(currentItemsArray[index]), this);
    }

    public static List<CollectableItem> GetAllGroceries()
    {
        List<CollectableItem> groceries = new List<CollectableItem>();

        // Each lookup result is added without a check, so the list always has exactly six entries
        // in this order.
        groceries.Add(FullItemLibrary.Get().GetItemByUUID("bdefec37a3457bd4bb52effbeccbb150"));
        groceries.Add(FullItemLibrary.Get().GetItemByUUID("4bcee9371a4634362aef44217206d29f"));
        groceries.Add(FullItemLibrary.Get().GetItemByUUID("f62115799a4fedb44a02d86f61e1a900"));
        groceries.Add(FullItemLibrary.Get().GetItemByUUID("ec45f1b477561d441a3cb8e054d99431"));
        groceries.Add(FullItemLibrary.Get().GetItemByUUID("f324d1c29989d0f42a7b4ba562493022"));
        groceries.Add(FullItemLibrary.Get().GetItemByUUID("201786afce2cb1049b7afa060310af8f"));

        return groceries;
    }
}
