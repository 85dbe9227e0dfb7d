/*
 * Keeps a UI_List of buttons in step with the inventory's worn items and removes an item when its
 * button is selected. Refresh resizes the list to the worn count and sets each button's icon,
 * clamped icon size and name tooltip. Selected unwears the item at the button's index, refreshes,
 * and makes the inventory panel recheck its size when the item affects it. It then moves focus to
 * a neighbouring button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_WornItems : MonoBehaviour
{
    public UI_List wornItems;

    public static UI_WornItems instance;

    public List<GameObject> wornItemsAsList;

    void Awake()
    {
        instance = this;
        Refresh();
    }

    public void Selected(GameObject btnObj)
    {
        int index = wornItems.GetIndex(btnObj);
        WearableItem itm = ManagerSingleton<InventoryManager>.I().wornItems[index];

        ManagerSingleton<InventoryManager>.I().UnWearItem(itm);
        Refresh();
        // Only an item with a nonzero increasesInventorySize makes the inventory panel recheck its
        // size.
        if (itm.wearableProperties.increasesInventorySize != 0)
        {
            UI_Inventory.instance.InventorySizeMayHaveChanged();
        }

        // Focus moves to the button above the removed one. Removing the first button leaves focus
        // on the list itself, and only if any items remain.
        if (index != 0)
        {
            ManagerSingleton<UIManager>.I().SelectAButton(wornItems.items[index - 1].transform);
        }
        else
        {
            if (ManagerSingleton<InventoryManager>.I().wornItems.Count > 0)
            {
                ManagerSingleton<UIManager>.I().SelectAButton(wornItems.transform);
            }
        }
    }

    public void Refresh()
    {
        wornItems.ResizeTo(ManagerSingleton<InventoryManager>.I().wornItems.Count);
        for (int i = 0; i < ManagerSingleton<InventoryManager>.I().wornItems.Count; i++)
        {
            Image img = wornItems.items[i].transform.Find("btn/icon").GetComponent<Image>();
            img.sprite = ManagerSingleton<InventoryManager>.I().wornItems[i].Sprite;
            wornItems.items[i].transform.Find("btn").GetComponent<ToolTippableUI>().tooltipMessage = ManagerSingleton<InventoryManager>.I().wornItems[i].DisplayName();

            HelperMonkey.I().SpriteSizeClamped(img, 70);
        }
        wornItemsAsList = HelperMonkey.ArrayToList(wornItems.items);
    }

}
