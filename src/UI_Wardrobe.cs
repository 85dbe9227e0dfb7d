/*
 * A panel that lists the player's clothing, filtered by tab, beside a list of worn items. Init
 * first passes each worn item to SendToClothingInventory. It then hooks the list callbacks, labels
 * seven tabs and reopens the last used tab, whose ChangedTab handler rebuilds the filtered list.
 * Submitting a wardrobe entry toggles whether it is worn, and submitting a worn entry removes it.
 * Each change redraws both lists through Refresh. While the panel is open, Update draws the UI
 * player at playerHook and closes the panel on cancel input.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class UI_Wardrobe : UI_Panel, IRecordInstance
{
    public static UI_Wardrobe instance;

    public Transform playerHook;

    public ListBehaviourHandler wardrobeLbh;
    public ListBehaviourHandler wornItemsLbh;

    /// <summary>
    /// The filtered view being drawn. Indexes passed to the wardrobe list callbacks refer to this
    /// list, not to the full clothing inventory.
    /// </summary>
    public List<WearableItem> wardrobe;
    public RectTransform wornItemRoot;

    public UI_Tabs tabs;


    static TextObject wearTooltip;
    static TextObject removeTooltip;


    /// <summary>
    /// Static, so the chosen tab carries over to the next time the panel opens. It starts at 0, the
    /// all tab.
    /// </summary>
    public static int lastTab;

    

    public GameObject wearEffect;

    /// <summary>
    /// Predicate used by FilterList. The tab filters below have this shape.
    /// </summary>
    public delegate bool ItemFilterDelegate(WearableItem itm);

    public void RecordInstance()
    {
        instance = this;
    }

    void Awake()
    {
        
        // Gets a UI_GenericModal through the UI manager when the panel wakes. OnPanelIsClosing
        // closes it again.
        ManagerSingleton<UIManager>.I().GetPanel<UI_GenericModal>(null, 3);

        
    }

    /// <summary>
    /// Must run before DrawWardrobeItem or DrawWornItem, because both call ToString on these static
    /// fields.
    /// </summary>
    public static void LocalizeStrings()
    {
        wearTooltip = TextObject.Create("UI_Misc/wearClothingTooltip", "wear");
        removeTooltip = TextObject.Create("UI_Misc/removeClothingTooltip", "remove");
    }

    public void Init()
    {

        for (int i = 0; i < InventoryManager.I().wornItems.Count; i++)
        {
            InventoryManager.I().SendToClothingInventory(InventoryManager.I().wornItems[i]);
        }


        // Starts as the full clothing list until ChangedTab replaces it with a filtered copy.
        wardrobe = ManagerSingleton<InventoryManager>.I().clothingInventory;
        wardrobeLbh.renderDelegate += DrawWardrobeItem;
        wardrobeLbh.selectDelegate += SelectWardrobeItem;
        wardrobeLbh.deselectDelegate += DeselectWardrobeItem;
        wardrobeLbh.submitDelegate += SubmitWardrobeItem;

        wornItemsLbh.renderDelegate += DrawWornItem;
        wornItemsLbh.submitDelegate += SubmitWornItem;

        wornItemsLbh.FillList(InventoryManager.I().wornItems.Count);

        // Height is 40 plus 90 per worn item, clamped to 130 through 10000. Zero or one item gives
        // 130, and three items give 310.
        wornItemRoot.sizeDelta = new Vector2(106, Mathf.Clamp(40 + InventoryManager.I().wornItems.Count * 90, 130, 10000));


        // The tab order must match the cases in ChangedTab: 0 all, 1 shirts, 2 bottoms, 3 outfits,
        // 4 shoes, 5 backpacks, 6 accessories.
        tabs.Fill(new string[]
        {
            TextObject.Create("UI_Misc/wardrobe_allTab", "all").ToString(),
            TextObject.Create("UI_Misc/wardrobe_shirtsTab", "shirts").ToString(),
            TextObject.Create("UI_Misc/wardrobe_bottomsTab", "bottoms").ToString(),
            TextObject.Create("UI_Misc/wardrobe_outfitsTab", "outfits").ToString(),
            TextObject.Create("UI_Misc/wardrobe_shoesTab", "shoes").ToString(),
            TextObject.Create("UI_Misc/wardrobe_backpacksTab", "backpacks").ToString(),
            TextObject.Create("UI_Misc/wardrobe_accTab", "accessories").ToString(),
        });

        tabs.tabChanged += ChangedTab;
        tabs.SubmitTab(lastTab, tabs.lbh.uiList.items[lastTab].transform);
        
    }

    void SelectWardrobeItem(int index, Transform root)
    {
        // Shows the floating describer for the selected item, placed next to that entry's button.
        ManagerSingleton<UIManager>.I().GetPanel<UI_FloatingItemDescriber>(null, 0).Position(root.GetComponentInChildren<AltButtonJuice2>().transform).Mode_None().DescribeThis(wardrobe[index]);

        
    }

    void DeselectWardrobeItem(int index, Transform root)
    {
        UI_FloatingItemDescriber.instance?.BeginClose();
    }

    /// <summary>
    /// Remembers the tab, rebuilds wardrobe as a new filtered list from the full clothing
    /// inventory, and redraws it. An index outside 0 to 6 keeps the previous list. An empty result
    /// closes the describer, and with a non-keyboard control scheme the first entry is described
    /// straight away.
    /// </summary>
    void ChangedTab(int index, Transform root)
    {
        lastTab = index;
        switch (index)
        {

            case 0:
                wardrobe = FilterList(ManagerSingleton<InventoryManager>.I().clothingInventory, EmptyFilter);
                break;

            case 1:
                wardrobe = FilterList(ManagerSingleton<InventoryManager>.I().clothingInventory, ItemIsShirt);
                break;

            case 2:
                wardrobe = FilterList(ManagerSingleton<InventoryManager>.I().clothingInventory, IsPants);
                break;

            case 3:
                wardrobe = FilterList(ManagerSingleton<InventoryManager>.I().clothingInventory, IsOutfit);
                break;

            case 4:
                wardrobe = FilterList(ManagerSingleton<InventoryManager>.I().clothingInventory, ItemIsShoes);
                break;

            case 5:
                wardrobe = FilterList(ManagerSingleton<InventoryManager>.I().clothingInventory, ItemIsBackpack);
                break;

            case 6:
                wardrobe = FilterList(ManagerSingleton<InventoryManager>.I().clothingInventory, IsAccessory);
                break;
        }

        wardrobeLbh.FillList(wardrobe.Count);
        if (wardrobe.Count == 0)
        {
            UI_FloatingItemDescriber.CloseIfInstanced(true);
            return;
        }


        if (MetaManager.I().ControlScheme() != DeveloperSettings.ControlScheme.keyboardAndMouse)
            SelectWardrobeItem(0, wardrobeLbh.uiList.items[0].transform);
    }

    bool IsAccessory(WearableItem itm) { return itm.IsAccessory();  }
    bool IsPants(WearableItem itm) { return itm.IsPants();  }
    bool ItemIsShoes(WearableItem itm) { return itm.IsShoes();  }
    bool ItemIsBackpack(WearableItem itm) { return itm.IsBackpack(); }
    bool EmptyFilter(WearableItem itm) { return  true;  }
    bool ItemIsShirt(WearableItem itm) { return itm.IsShirt();  }
    bool IsOutfit(WearableItem itm) { return itm.IsOutfit();  }

    /// <summary>
    /// Builds a new list in the source order and leaves the source unchanged.
    /// </summary>
    List<WearableItem> FilterList(List<WearableItem> list, ItemFilterDelegate filter)
    {
        List<WearableItem> returnList = new List<WearableItem>();

        for (int i = 0; i < list.Count; i++)
        {
            if (filter(list[i]))
            {
                returnList.Add(list[i]);
            }
        }

        return returnList;
    }

    /// <summary>
    /// Closing the wardrobe also closes the modal requested in Awake and any item describer.
    /// </summary>
    public override void OnPanelIsClosing()
    {
        UI_GenericModal.CloseIfInstanced();
        UI_FloatingItemDescriber.CloseIfInstanced(true);
    }

    public void SubmitWardrobeItem(int index, Transform root)
    {
        // An entry that is already worn is removed, otherwise it is worn. Only wearing logs a
        // changeClothing statistic.
        bool unwear = InventoryManager.I().wornItems.Contains(wardrobe[index]);

        if (unwear)
        {
            UnwearItem(wardrobe[index]);
        }
        else
        {
            WearItem(wardrobe[index]);
            ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.changeClothing, 1);
        }
    }

    public void SubmitWornItem(int index, Transform root)
    {
        // Here index refers to wornItems, the list that wornItemsLbh was filled from.
        UnwearItem(InventoryManager.I().wornItems[index]);
    }

    void UnwearItem(WearableItem itm)
    {
        InventoryManager.I().UnWearItem(itm);
        // Refresh redraws both lists but does not filter wardrobe again.
        Refresh();
    }



    public void DrawWardrobeItem(int index, Transform root)
    {
        WearableItem itm = wardrobe[index];

        // Worn entries get the check mark and the remove tooltip, and all others get the wear
        // tooltip.
        bool iAmWorn = InventoryManager.I().wornItems.Contains(itm);

        Image image = root.Find("btn/icon").GetComponent<Image>();
        image.gameObject.SetActive(true);

        Sprite sprite = itm == null ? null : itm.Sprite;
        image.sprite = sprite;

        ToolTipper ttp = root.GetComponentInChildren<ToolTipper>();
        ttp.submit0 = iAmWorn ? removeTooltip.ToString() : wearTooltip.ToString();
        // Only the first submit action gets a tooltip. The second is blanked.
        ttp.submit1 = "";

        root.Find("check").gameObject.SetActive(iAmWorn);
    }

    public void DrawWornItem(int index, Transform root)
    {
        WearableItem itm = InventoryManager.I().wornItems[index];

        Image image = root.Find("btn/icon").GetComponent<Image>();
        image.gameObject.SetActive(true);

        Sprite sprite = itm == null ? null : itm.Sprite;
        image.sprite = sprite;

        ToolTipper ttp = root.GetComponentInChildren<ToolTipper>();
        ttp.submit0 = removeTooltip.ToString();
        ttp.submit1 = "";
    }

    public static void RefreshIfInstanced()
    {
        if (instance != null)
        {
            instance.Refresh();
        }
    }
    
    /// <summary>
    /// Skips an instance that is already closing, so BeginClose is not started twice.
    /// </summary>
    public static void CloseIfInstanced()
    {
        if (instance != null && !instance.closing)
           instance.BeginClose();
    }
    void Refresh()
    {
        // Refills from the current filtered list, and a null wardrobe draws no entries. The worn
        // list is then resized with the same height formula as Init.
        wardrobeLbh.FillList(wardrobe == null ? 0 : wardrobe.Count);
        wornItemsLbh.FillList(InventoryManager.I().wornItems.Count);
        wornItemRoot.sizeDelta = new Vector2(106, Mathf.Clamp(40 + InventoryManager.I().wornItems.Count * 90, 130, 10000));
    }

    InventoryContainer Inv()
    {
        return InventoryManager.PlayerInv();
    }

    void DrawPlayer()
    {
      
    }

    private void Update()
    {
        // While opening or closing, the UI player is hidden and input is ignored. Otherwise the
        // player is drawn at playerHook every frame.
        if (closing || opening) { UIPlayer.I().BeHidden(); return; }
        UIPlayer.I().BeDrawn(playerHook);

        InputController.GetInputObjects(out InputController ic, out Rewired.Player r);

        if (ic.CancelBtn(r))
        {
            BeginClose();
        }
    }

    public void WearItem(WearableItem wi)
    {

        // The wear effect and the redraw happen only when InventoryManager reports the item was
        // worn.
        if (InventoryManager.I().WearItem(wi, false))
        {
            UIPlayer.I().ParticleEffect(wearEffect);
            Refresh();
        }

    }




}
