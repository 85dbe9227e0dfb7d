/*
 * Lists ooblet accessories from the player inventory so one can be put on or taken off the ooblet
 * being viewed. Refresh filters the inventory, drops cars for ooblets without a driving permit and
 * fills the list; choosing a cell toggles wearing that accessory, after checks for wands on
 * handless and shoes on legless ooblets. LocalizeStrings must run before those checks can show
 * their messages.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OobletInfo_AccessoriesInInventory : MonoBehaviour {
    public ListBehaviourHandler lbh;

    private OobletStats ooblet;
    private List<CollectableItem> items;

	public UI_OobletInfoNew oobletInfo;

	private static TextObject noFeet;
	private static TextObject noHands;

	public static void LocalizeStrings()
	{
		noFeet = TextObject.QuickObj("they've got no feet!", "UI_Misc", 20, "", "");
		noHands = TextObject.QuickObj("they've got no hands!", "UI_Misc", 20, "", "");
	}

	public void RenderAccessory(int index, Transform root) {
        OobletAccessory t = items[index] as OobletAccessory;
        Image icon = root.Find("btn/sprite").GetComponent<Image>();
        icon.sprite = t.Sprite;

        // Every cell gets the same use tooltip, whether the accessory is worn or not.
        root.GetComponentInChildren<ToolTipper>().submit0 = (string)TextObject.Create("UI_ContextMenu/useBtn", "use");
    }

    public void Init(OobletStats o) {
        // Reset comes before the delegates are added, so repeated Init calls do not stack
        // handlers.
        lbh.Reset();
        ooblet = o;
        lbh.renderDelegate += RenderAccessory;
        lbh.submitDelegate += SubmitAccessory;
        Refresh();
    }
    public void Refresh() {
        items = InventoryManager.PlayerInv().GetFilteredItemList(ItemLibrary.ItemIsOobletAccessory);

        // if the ooblet isn't licensed, hide cars..
        if (ooblet!=null && !ooblet.hasDrivingPermit) {
            // Walking backwards keeps indexes valid while RemoveAt shifts later items down.
            for (int i = items.Count-1; i >= 0; i--) {
                if ((items[i] as OobletAccessory).type == OobletAccessory.AccessoryType.car) {
                    items.RemoveAt(i); ;
                }
            }
        }

        lbh.FillList(items.Count);
    }

    bool AlreadyWorn(OobletAccessory acc) {
        return ooblet.accessories != null && ooblet.accessories.Contains(acc);
    }

    void SubmitAccessory(int index, Transform root) {
        OobletAccessory t = items[index] as OobletAccessory;
        if (t == null) return;

		if (t.type == OobletAccessory.AccessoryType.wand && ooblet.oobletType.noHands)
		{
			ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(noHands.ToString());
			return;
		}
		else if (t.type == OobletAccessory.AccessoryType.shoes && ooblet.oobletType.noLegs)
		{
			ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(noFeet.ToString());
			return;
		}

		Debug.Log("attempting to wear " + t.name);

        // Choosing a worn accessory takes it off; any other is worn using the inventory cell
        // holding it.
        if (AlreadyWorn(t)) {
            ooblet.UnWearAccessory(t);
        } else {
        //this is a bit annoying, but - we aren't taking it off the player, but when we take it off the ooblet it automatically
        //puts it back in the player's inventory, so here we are.
            ooblet.WearAccessory(t,InventoryManager.PlayerInv().GetCellContainingItem(t));
        }
        // The list is rebuilt after the change, and selection moves to the nearest valid index,
        // since the list may be shorter than before.
        Refresh();
        lbh.TryToSelectIndex_FallBacktoClosest(index);
		oobletInfo.Refresh();
	}

}
