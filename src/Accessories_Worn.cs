/*
 * Shows one row per accessory slot of a single ooblet and lets the player take off a worn
 * accessory. Init binds the list handler to the ooblet's own accessory list. The handler then
 * calls DrawWornItem to paint each slot and RemoveAccessory when a slot is submitted. A removal
 * goes through the ooblet, refreshes the info panel and moves the selection back onto a valid row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Accessories_Worn : MonoBehaviour
{
    public ListBehaviourHandler wornLbh;
    public List<OobletAccessory> worn;
    private OobletStats oob;
    public UI_OobletInfoNew oobletInfo;

    public void Init(OobletStats o)
    {
        wornLbh.Reset();
        this.oob = o;
        // A null list is replaced with an empty one, so later lookups and the shared reference
        // stored in worn always have a list to work on.
        if (oob.accessories == null)
        {
            oob.accessories = new List<OobletAccessory>();
        }
        InitWornLbh();
    }

    private void InitWornLbh()
    {
        // worn refers to the same list object as the ooblet's accessories, so changes made through
        // the ooblet show up here without any copying.
        worn = oob.accessories;
        wornLbh.renderDelegate += DrawWornItem;
        wornLbh.submitDelegate += RemoveAccessory;
        wornLbh.FillList(AccessoryLength());
    }

    int AccessoryLength()
    {
        // Row indices are cast straight to AccessoryType in the delegates, so this count decides
        // which types get a row. Without a driving permit the count drops by one: if the enum had
        // 5 values, there would be 5 rows with a permit and 4 without.
        int n = Enum.GetValues(typeof(OobletAccessory.AccessoryType)).Length;
        int adj = (oob != null && oob.hasDrivingPermit) ? 0 : 1;
        return n - adj;
    }

    public void Refresh()
    {
        wornLbh.FillList(AccessoryLength());
        SimpleScroller2 scroller = GetComponentInChildren<SimpleScroller2>();
        if (scroller)
        {
            scroller.FetchButtons();
        }
    }

    public void DrawWornItem(int index, Transform root)
    {
        OobletAccessory.AccessoryType type = (OobletAccessory.AccessoryType)index;
        // Slots the ooblet's body can't use are hidden rather than shown as empty: wands for types
        // with no hands, shoes for types with no legs.
        if (type == OobletAccessory.AccessoryType.wand && oob.oobletType.noHands)
        {
            root.gameObject.SetActive(false);
            return;
        }
        else
        if (type == OobletAccessory.AccessoryType.shoes && oob.oobletType.noLegs)
        {
            root.gameObject.SetActive(false);
            return;
        }
        OobletAccessory wear = oob.WornAccessoryOfType(type);
        bool isEmpty = true;
        if (wear != null)
        {
            isEmpty = false;
        }
        root.Find("type").GetComponent<ContainedText>().SetText(OobletAccessory.AccessoryTypeString(type));
        // Exactly one of the "btn" and "empty" children is active, chosen by whether something of
        // this type is worn.
        root.Find("btn").gameObject.SetActive(!isEmpty);
        root.Find("empty").gameObject.SetActive(isEmpty);
        if (isEmpty) { return; }
        root.Find("btn/img").GetComponent<Image>().sprite = wear.Sprite;
        // The remove hint goes through submit0, which puts it in the mouse-click slot or the
        // button slot depending on the control scheme.
        root.Find("btn").GetComponent<ToolTipper>().submit0 = (string)TextObject.Create("UI_Misc/removeClothingTooltip", "remove");
    }

    public void RemoveAccessory(int index, Transform root)
    {
        OobletAccessory.AccessoryType type = (OobletAccessory.AccessoryType)index;
        OobletAccessory wear = oob.WornAccessoryOfType(type);
        // Submitting an empty slot does nothing.
        if (wear == null) { return; }
        // The item is taken off only if the player's inventory can take one of it. Otherwise an
        // error tip with the full-pockets text appears and the ooblet keeps wearing the item.
        if (!InventoryManager.PlayerInv().CanAcceptItem(wear, 1))
        {
            UI_OobletInfoNew.LocalizeStrings();
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null).Init(UI_Processor.fullPockets.ToString());
            return;
        }
        oob.UnWearAccessory(wear);
        oobletInfo.Refresh(false);
        // After the panel refresh, selection returns to the same index, or to the nearest
        // remaining one.
        wornLbh.TryToSelectIndex_FallBacktoClosest(index);
    }
}
