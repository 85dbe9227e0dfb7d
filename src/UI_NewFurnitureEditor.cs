/*
 * Drives the panel for placing furniture and applying wallpaper, flooring and paint to the
 * player's buildings. TryFurnish checks free cam, the scene, the decorate toggle and the shop
 * state, then fetches the panel and calls Init. Init tops up the furniture inventory, filters the
 * inventories into four cell lists, wires the list and tab callbacks and calls Refresh. Refresh
 * works out from the scene which sections are usable, shows each list or its empty message, and
 * fills the lists, whose render callbacks read the cell lists by index. Submitting a decor item
 * toggles it on the house or shop, re-renders the building and closes the panel, while submitting
 * furniture enters placement mode instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using TileStuff;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each list handler below is driven by callbacks that index into the matching cell list, so a cell
/// list must be gathered before its handler is filled.
/// </summary>
public class UI_NewFurnitureEditor : UI_Panel, IRecordInstance
{
    /// <summary>
    /// Points at whichever panel last called RecordInstance.
    /// </summary>
    public static UI_NewFurnitureEditor instance;
    public ListBehaviourHandler furnitureList;
    public ListBehaviourHandler wallpaperList;
    public ListBehaviourHandler floorsList;
    public ListBehaviourHandler paintList;
    public ListBehaviourHandler shopFurnitureList;
    public GameObject noFurnitureMessage;
    public GameObject noWallpaperMessage;
    public GameObject noFlooringMessage;
    public GameObject noPaintMessage;
    public GameObject noShopFurnitureMessage;
    public GameObject furnitureHeader;
    public GameObject wallpaperHeader;
    public GameObject flooringHeader;
    public GameObject paintHeader;
    public GameObject shopFurnitureHeader;
    /// <summary>
    /// Furniture cells filtered from the furniture inventory in Init. The shop display list also
    /// reads this list, and its render callback hides rows that are not shop displays.
    /// </summary>
    public List<InventoryCell> furniture;
    /// <summary>
    /// Decor cells filtered from the decor inventory in Init, one list per decor kind. List row
    /// indices refer to positions in these filtered lists, not to inventory slots.
    /// </summary>
    public List<InventoryCell> wallpapers;
    public List<InventoryCell> floors;
    public List<InventoryCell> paints;
    public UI_Tabs tabs;
    public GameObject bumpers;
    public MyContentSizeFitter decorFitter;
    public MyContentSizeFitter furnitureFitter;
    /// <summary>
    /// Recomputed from the scene on each Refresh and read by the render callbacks to tint the
    /// buttons of sections that cannot be used here.
    /// </summary>
    private bool furnitureUsable;
    private bool paintUsable;
    private bool wallpaperUsable;
    private bool flooringUsable;
    /// <summary>
    /// Tints applied by SetButtonBlocked to mark unusable items. Only the normal and highlighted
    /// colors are replaced.
    /// </summary>
    public Color unusableNormalColor;
    public Color unusableSelectedColor;
    /// <summary>
    /// Shared by all instances and filled by LocalizeStrings, which must run before Awake and Init
    /// because both read these objects.
    /// </summary>
    private static TextObject furnitureHeaderStr;
    private static TextObject wallpaperHeaderStr;
    private static TextObject flooringHeaderStr;
    private static TextObject paintHeaderStr;
    private static TextObject shopFurnitureHeaderStr;
    private static TextObject furnitureTab;
    private static TextObject decorTab;
    private static TextObject noShopFurniture;
    private static TextObject noFurniture;
    private static TextObject noWallpaper;
    private static TextObject noFloor;
    private static TextObject noPaint;
    /// <summary>
    /// Static so the chosen tab carries over to the next opening. ChangedTab writes it and Init
    /// selects it again.
    /// </summary>
    private static int mLastOpenedTab;
    private bool openedViaGrumboire;
    /// <summary>
    /// UUIDs of two items that Init adds to the furniture inventory when they are neither placed in
    /// the tiles nor held.
    /// </summary>
    public const string camperStoveUUID = "949872f2b118b8c479ef80d5b81be28d";
    public const string camperBedUUID = "05fc7f481d666da41b9fe9c95014db33";
    /// <summary>
    /// Tab containers. ChangedTab hides both and then shows only the one for the selected tab.
    /// </summary>
    public Transform furnitureList_root;
    public Transform decorList_root;

    /// <summary>
    /// Publishes this panel through the static instance field.
    /// </summary>
    public void RecordInstance()
    {
        instance = this;
    }

    /// <summary>
    /// Creates each localized text object from its key and fallback text. These objects are later
    /// pushed into the UI by Awake and used as the tab labels in Init.
    /// </summary>
    public static void LocalizeStrings()
    {
        UI_NewFurnitureEditor.shopFurnitureHeaderStr = TextObject.Create("UI_Furniture/shopFurnHdr", "Shop Displays");
        UI_NewFurnitureEditor.furnitureHeaderStr = TextObject.Create("UI_Furniture/furnHdr", "Furniture");
        UI_NewFurnitureEditor.wallpaperHeaderStr = TextObject.Create("UI_Furniture/wallpaperHdr", "Wallpaper");
        UI_NewFurnitureEditor.flooringHeaderStr = TextObject.Create("UI_Furniture/flooringHdr", "Flooring");
        UI_NewFurnitureEditor.paintHeaderStr = TextObject.Create("UI_Furniture/paintHdr", "Paint");
        UI_NewFurnitureEditor.furnitureTab = TextObject.Create("UI_Furniture/furnitureTab", "Furniture");
        UI_NewFurnitureEditor.decorTab = TextObject.Create("UI_Furniture/decorTab", "Decor");
        UI_NewFurnitureEditor.noShopFurniture = TextObject.Create("UI_Furniture/noShopMessage", "You have no shop displays to place right now.");
        UI_NewFurnitureEditor.noFurniture = TextObject.Create("UI_Furniture/noFurnitureMessage", "You have no furniture to place right now.");
        UI_NewFurnitureEditor.noWallpaper = TextObject.Create("UI_Furniture/noWallpaper", "You have no wallpaper to use right now.");
        UI_NewFurnitureEditor.noFloor = TextObject.Create("UI_Furniture/noFloor", "You have no flooring to use right now.");
        UI_NewFurnitureEditor.noPaint = TextObject.Create("UI_Furniture/noPaint", "You have no paint to use right now.");
    }

    /// <summary>
    /// Pushes the localized empty messages and section headers into their UI objects, then fetches
    /// the generic modal panel, which OnPanelIsClosing closes again.
    /// </summary>
    private void Awake()
    {
        UI_NewFurnitureEditor.noShopFurniture.SetText(noShopFurnitureMessage);
        UI_NewFurnitureEditor.noFurniture.SetText(noFurnitureMessage);
        UI_NewFurnitureEditor.noWallpaper.SetText(noWallpaperMessage);
        UI_NewFurnitureEditor.noFloor.SetText(noFlooringMessage);
        UI_NewFurnitureEditor.noPaint.SetText(noPaintMessage);
        ContainedText.SetAndContainIfPossible(furnitureHeader, UI_NewFurnitureEditor.furnitureHeaderStr);
        ContainedText.SetAndContainIfPossible(wallpaperHeader, UI_NewFurnitureEditor.wallpaperHeaderStr);
        ContainedText.SetAndContainIfPossible(flooringHeader, UI_NewFurnitureEditor.flooringHeaderStr);
        ContainedText.SetAndContainIfPossible(paintHeader, UI_NewFurnitureEditor.paintHeaderStr);
        ContainedText.SetAndContainIfPossible(shopFurnitureHeader, UI_NewFurnitureEditor.shopFurnitureHeaderStr);
        ManagerSingleton<UIManager>.I().GetPanel<UI_GenericModal>(null, 3, -1);
    }

    /// <summary>
    /// Prepares the panel for one opening. The cell lists are gathered after the two items are
    /// added so that they appear. Refresh runs last because it fills the lists whose callbacks read
    /// those cells.
    /// </summary>
    public void Init(bool viaGrumboire)
    {
        ManagerSingleton<InventoryManager>.I().SendToFurnitureInventory(null, 0);
        ManagerSingleton<InventoryManager>.I().SendToDecorInventory(null, 0);
        // Makes sure the camper stove is either placed or held before the lists
        // are built. It adds one only when the item is neither placed in the tiles nor already in
        // the furniture inventory, so opening the panel again never adds a duplicate.
        AddItemIfMIssingFromWorldAndInventory(camperStoveUUID);
        // Same rule for the camper bed.
        AddItemIfMIssingFromWorldAndInventory(camperBedUUID);
        openedViaGrumboire = viaGrumboire;

        // Opening in the house or shop clears the new furniture alert. Opening anywhere else
        // leaves it as it was.
        if (InCustomizableBuilding())
        {
            ManagerSingleton<InventoryManager>.I().newFurnitureAlert = false;
        }
        // Non short-circuit OR on two bools, so it gives the same result as ||. Example: on the
        // farm via Grumboire this is false | true, which is true.
        bool furnitureTabUsable = InCustomizableBuilding() | viaGrumboire;
        // Each list holds only the cells that pass its filter, and list callbacks receive indices
        // into these lists.
        furniture = ManagerSingleton<InventoryManager>.I().furnitureInventory.GetFilteredCells(new ItemFilterDelegate(ItemLibrary.ItemIsFurniture));
        wallpapers = ManagerSingleton<InventoryManager>.I().decorInventory.GetFilteredCells(new ItemFilterDelegate(ItemLibrary.ItemIsWallpaper));
        floors = ManagerSingleton<InventoryManager>.I().decorInventory.GetFilteredCells(new ItemFilterDelegate(ItemLibrary.ItemIsFlooring));
        paints = ManagerSingleton<InventoryManager>.I().decorInventory.GetFilteredCells(new ItemFilterDelegate(ItemLibrary.ItemIsPaint));
        // The furniture and shop display lists share select, deselect, submit and right click
        // handlers and differ only in how their rows render.
        furnitureList.renderDelegate += RenderFurniture;
        furnitureList.selectDelegate += SelectItem;
        furnitureList.deselectDelegate += DeselectItem;
        furnitureList.submitDelegate += SubmitFurniture;
        furnitureList.rightClickDelegate += RightClickFurniture_Editor;

        shopFurnitureList.renderDelegate += RenderShopFurniture;
        shopFurnitureList.selectDelegate += SelectItem;
        shopFurnitureList.deselectDelegate += DeselectItem;
        shopFurnitureList.submitDelegate += SubmitFurniture;
        shopFurnitureList.rightClickDelegate += RightClickFurniture_Editor;

        tabs.tabChanged += ChangedTab;
        int last = mLastOpenedTab;

        // Tab 0 is furniture and tab 1 is decor, matching the indices ChangedTab switches on.
        tabs.Fill(new string[] { UI_NewFurnitureEditor.furnitureTab, UI_NewFurnitureEditor.decorTab } );
        tabs.SelectTab(last);
        // Outside the house and shop, unless opened via Grumboire, the furniture tab is disabled
        // and the decor tab is selected in place of the remembered one.
        if (!furnitureTabUsable)
        {
            tabs.DisableTab(0);
            tabs.SelectTab(1);
            //We don't need this until customizable.
            bumpers.SetActive(false);
        }
        // Each decor list gets its own select handler because each one reads a different cell list
        // for the item description.
        wallpaperList.renderDelegate += RenderWallpaper;
        wallpaperList.submitDelegate += SubmitWallpaper;
        wallpaperList.selectDelegate += SelectWallpaper;
        wallpaperList.deselectDelegate += DeselectWallpaper;
        floorsList.renderDelegate += RenderFloor;
        floorsList.submitDelegate += SubmitFloor;
        floorsList.selectDelegate += SelectFloor;
        floorsList.deselectDelegate += DeselectFloor;
        paintList.renderDelegate += RenderPaint;
        paintList.submitDelegate += SubmitPaint;
        paintList.selectDelegate += SelectPaint;
        paintList.deselectDelegate += DeselectPaint;
        // Runs only after every render callback is subscribed, since Refresh fills all the lists.
        Refresh();
    }

    /// <summary>
    /// Closes the floating description that SelectPaint opened.
    /// </summary>
    private void DeselectPaint(int index, Transform root)
    {
        UI_FloatingItemDescriber.CloseIfInstanced(true);
    }

    /// <summary>
    /// Shows the floating description for paints[index] beside the row's button, with its tag
    /// hidden.
    /// </summary>
    private void SelectPaint(int index, Transform root)
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_FloatingItemDescriber>(null, 0, -1).Position(root.GetComponentInChildren<AltButtonJuice2>().transform).Mode_None().DescribeThis(this.paints[index].template)
            .HideTag();
    }

    private void DeselectFloor(int index, Transform root)
    {
        UI_FloatingItemDescriber.CloseIfInstanced(true);
    }

    private void SelectFloor(int index, Transform root)
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_FloatingItemDescriber>(null, 0, -1).Position(root.GetComponentInChildren<AltButtonJuice2>().transform).Mode_None().DescribeThis(this.floors[index].template)
            .HideTag();
    }

    private void DeselectWallpaper(int index, Transform root)
    {
        UI_FloatingItemDescriber.CloseIfInstanced(true);
    }

    private void SelectWallpaper(int index, Transform root)
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_FloatingItemDescriber>(null, 0, -1).Position(root.GetComponentInChildren<AltButtonJuice2>().transform).Mode_None().DescribeThis(this.wallpapers[index].template)
            .HideTag();
    }

    /// <summary>
    /// Looks the item up by UUID and adds one to the furniture inventory only when it is neither in
    /// the tiles nor already held, so repeated openings add it at most once.
    /// </summary>
    private void AddItemIfMIssingFromWorldAndInventory(string uuid)
    {
        CollectableItem itemByUUID = FullItemLibrary.Get().GetItemByUUID(uuid);
        bool placed = ManagerSingleton<TileManager>.I().TilesContainThis(itemByUUID);
        bool held = ManagerSingleton<InventoryManager>.I().furnitureInventory.HasItem(itemByUUID);
        if (!placed && !held)
        {
            ManagerSingleton<InventoryManager>.I().furnitureInventory.Add(itemByUUID);
        }
    }

    private void RightClickFurniture_Editor(int index, Transform root)
    {
    }

    /// <summary>
    /// Paint applies only on the farm and toggles the house's outer wall covering. Submitting the
    /// paint already on the walls removes it, and any other paint replaces it.
    /// </summary>
    private void SubmitPaint(int index, Transform root)
    {
        // Shows the can't use that here tip and returns, leaving the panel open and the house
        // unchanged.
        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() != SceneTag.playerFarm)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null, 0, -1).Init(PlaceItemHelper.youCantUseThatHere.ToString(), -1, false, true, true);
            return;
        }
        DecorativeItem decorativeItem = this.paints[index].template as DecorativeItem;
        if (this.House().outerWalls_covering == decorativeItem)
        {
            this.House().outerWalls_covering = null;
        }
        else
        {
            this.House().outerWalls_covering = decorativeItem;
        }
        // Re-renders the current building and closes the panel.
        this.DecorChanged(false);
    }

    /// <summary>
    /// In the house, toggles the selected flooring on the room the player stands in; in the shop,
    /// it toggles the shop floor. Submitting the flooring already set clears it.
    /// </summary>
    private void SubmitFloor(int index, Transform root)
    {
        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() != SceneTag.playerHouse && ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() != SceneTag.playerShop)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null, 0, -1).Init(PlaceItemHelper.youCantUseThatHere.ToString(), -1, false, true, true);
            return;
        }
        DecorativeItem decorativeItem = this.floors[index].template as DecorativeItem;
        // Example: if the player stands inside the second roomBounds child, WhichRoom returns 1
        // and floorB is toggled.
        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerHouse)
        {
            switch (this.WhichRoom())
            {
                case 0:
                    if (this.House().floorA == decorativeItem)
                    {
                        this.House().floorA = null;
                    }
                    else
                    {
                        this.House().floorA = decorativeItem;
                    }
                    break;
                case 1:
                    if (this.House().floorB == decorativeItem)
                    {
                        this.House().floorB = null;
                    }
                    else
                    {
                        this.House().floorB = decorativeItem;
                    }
                    break;
                case 2:
                    if (this.House().floorC == decorativeItem)
                    {
                        this.House().floorC = null;
                    }
                    else
                    {
                        this.House().floorC = decorativeItem;
                    }
                    break;
                // A result of -1, which means there is no player, or any index above 2 returns
                // without re-rendering or closing the panel.
                default:
                    return;
            }
        }
        else if (ManagerSingleton<PlayerShopManager>.I().shopFlooring == decorativeItem)
        {
            ManagerSingleton<PlayerShopManager>.I().shopFlooring = null;
        }
        else
        {
            ManagerSingleton<PlayerShopManager>.I().shopFlooring = decorativeItem;
        }
        this.DecorChanged(true);
    }

    /// <summary>
    /// Same rule as SubmitFloor, for wallpaper: per room in the house and a single shop wallpaper
    /// in the shop, with a second submit of the same item clearing it.
    /// </summary>
    private void SubmitWallpaper(int index, Transform root)
    {
        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() != SceneTag.playerHouse && ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() != SceneTag.playerShop)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null, 0, -1).Init(PlaceItemHelper.youCantUseThatHere.ToString(), -1, false, true, true);
            return;
        }
        DecorativeItem decorativeItem = this.wallpapers[index].template as DecorativeItem;
        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerHouse)
        {
            // Example: if the player stands in the first room, the result is 0 and wallpaperA is
            // toggled.
            switch (this.WhichRoom())
            {
                case 0:
                    if (this.House().wallpaperA == decorativeItem)
                    {
                        this.House().wallpaperA = null;
                    }
                    else
                    {
                        this.House().wallpaperA = decorativeItem;
                    }
                    break;
                case 1:
                    if (this.House().wallpaperB == decorativeItem)
                    {
                        this.House().wallpaperB = null;
                    }
                    else
                    {
                        this.House().wallpaperB = decorativeItem;
                    }
                    break;
                case 2:
                    if (this.House().wallpaperC == decorativeItem)
                    {
                        this.House().wallpaperC = null;
                    }
                    else
                    {
                        this.House().wallpaperC = decorativeItem;
                    }
                    break;
                // No player, or a room index above 2, leaves the wallpaper unchanged and the panel
                // open.
                default:
                    return;
            }
        }
        else if (ManagerSingleton<PlayerShopManager>.I().shopWallpaper == decorativeItem)
        {
            ManagerSingleton<PlayerShopManager>.I().shopWallpaper = null;
        }
        else
        {
            ManagerSingleton<PlayerShopManager>.I().shopWallpaper = decorativeItem;
        }
        this.DecorChanged(true);
    }

    /// <summary>
    /// Returns -1 when there is no player, 0 when there is no roomBounds object or no child
    /// contains the player, and otherwise the index of the first child whose bounds contain the
    /// player. The submit methods map only 0 to 2 to rooms.
    /// </summary>
    private int WhichRoom()
    {
        GameObject roomBounds = GameObject.Find("roomBounds");
        if (!Player.HasInstance)
        {
            return -1;
        }
        if (roomBounds == null)
        {
            return 0;
        }
        for (int i = 0; i < roomBounds.transform.childCount; i++)
        {
            // Each child needs a MeshRenderer. Its bounds are a world-space axis-aligned box, so
            // where rooms overlap, the lower child index wins.
            if (roomBounds.transform.GetChild(i).GetComponent<MeshRenderer>().bounds.Contains(Player.instance.transform.position))
            {
                return i;
            }
        }
        return 0;
    }

    /// <summary>
    /// Re-renders the player building for the current scene with the changed decor, then closes the
    /// panel. On the farm or farm expansion the house exterior is rendered, which is the scene
    /// where paint is applied.
    /// </summary>
    private void DecorChanged(bool interior)
    {
        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerHouse)
        {
            ManagerSingleton<WorldItemManager>.I().RenderPlayerHouseInterior(House());
        }
        else if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerShop)
        {
            ManagerSingleton<WorldItemManager>.I().RenderPlayerShopInterior();
        }
        else if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerFarm || ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerFarmExpansion)
        {
            ManagerSingleton<WorldItemManager>.I().RenderPlayerHouse(House());
        }
        BeginClose();
    }

    /// <summary>
    /// The house record whose floor, wallpaper and outer wall fields the submit methods change.
    /// </summary>
    private WorldItemManager.PlayerBuildingTemplate House()
    {
        return ManagerSingleton<WorldItemManager>.I().playerHouse;
    }

    /// <summary>
    /// Shows the list when amount is at least 1, and otherwise the empty message, and always shows
    /// the header. When the section is unusable in this scene, it moves the header, list and
    /// message to the last sibling position in that order, so they keep their relative order behind
    /// the usable sections.
    /// </summary>
    private static void ToggleComponents(GameObject header, ListBehaviourHandler list, GameObject noneMessage, int amount, bool correctScene)
    {
        list.gameObject.SetActive(amount >= 1);
        noneMessage.SetActive(amount < 1);
        header.SetActive(true);
        int childCount = header.transform.parent.childCount;
        if (!correctScene)
        {
            header.transform.SetAsLastSibling();
            list.gameObject.transform.SetAsLastSibling();
            noneMessage.transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Recomputes usability for the current scene, shows or hides each section, fills every list
    /// from the cells gathered in Init and resizes any active fitter. It does not refilter the
    /// inventories, so counts stay as they were at the last Init.
    /// </summary>
    private void Refresh()
    {
        SceneTag sceneTag = ServiceSingleton<GameManager>.I().WhatSceneAreWeIn();
        furnitureUsable = InCustomizableBuilding();
        // Paint is usable only on the farm; wallpaper, flooring and furniture only in the house or
        // shop.
        paintUsable = (sceneTag == SceneTag.playerFarm);
        wallpaperUsable = (sceneTag == SceneTag.playerHouse || sceneTag == SceneTag.playerShop);
        flooringUsable = (sceneTag == SceneTag.playerHouse || sceneTag == SceneTag.playerShop);

        // In the shop the furniture cells are split between two lists. Both lists are filled with
        // every furniture cell, and each render callback hides the rows that belong to the other
        // list.
        if (sceneTag == SceneTag.playerShop)
        {
            // FindIndex returns -1 when nothing matches, so the index + 1 is 0 and the section shows its
            // empty message. Any match gives at least 1. For example, a first match at index 3
            // gives 4. Only whether the value is below 1 matters.
            int firstFurniture = furniture.FindIndex((InventoryCell item) => {
                // Cells without a template are not counted as regular furniture.
                return item.template != null && !item.template.tags.Contains(ItemTag.playerShopDisplay);
            });
            int firstShopDisplay = furniture.FindIndex((InventoryCell item) => {
                return item.ItemTagged(ItemTag.playerShopDisplay);
            });
            ToggleComponents(furnitureHeader, furnitureList, noFurnitureMessage, firstFurniture + 1, furnitureUsable);
            ToggleComponents(shopFurnitureHeader, shopFurnitureList, noShopFurnitureMessage, firstShopDisplay + 1, furnitureUsable);
            // Filled with the full furniture count, and RenderShopFurniture then hides the
            // non-display rows.
            shopFurnitureList.FillList(furniture.Count);
        }
        else
        {
            // Outside the shop the whole shop display section is hidden, including its empty
            // message.
            ToggleComponents(furnitureHeader, furnitureList, noFurnitureMessage, furniture.Count, furnitureUsable);
            shopFurnitureHeader.SetActive(false);
            this.shopFurnitureList.gameObject.SetActive(false);
            this.noShopFurnitureMessage.SetActive(false);
        }

        // Decor sections show by count alone; usability only changes their order and button tint.
        ToggleComponents(wallpaperHeader, wallpaperList, noWallpaperMessage, wallpapers.Count, wallpaperUsable);
        ToggleComponents(flooringHeader, floorsList, noFlooringMessage, floors.Count, flooringUsable);
        ToggleComponents(paintHeader, paintList, noPaintMessage, paints.Count, paintUsable);
        furnitureList.FillList(furniture.Count);
        wallpaperList.FillList(wallpapers.Count);
        floorsList.FillList(floors.Count);
        paintList.FillList(paints.Count);
        UI_GenericOobletListModule.HookToBase_Arr_S(new Transform[] { wallpaperList.transform, floorsList.transform }, 100f, false);
        // A fitter is resized only while it is active in the hierarchy. An inactive one keeps its
        // old size until a later Refresh finds it active.
        if (decorFitter.gameObject.activeInHierarchy)
        {
            decorFitter.Resize(true);
        }
        if (furnitureFitter.gameObject.activeInHierarchy)
        {
            furnitureFitter.Resize(true);
        }
    }

    /// <summary>
    /// Sets the paint icon and tints the button when paint can't be used here. The button stays
    /// clickable, and SubmitPaint rejects the click with an error tip.
    /// </summary>
    private void RenderPaint(int index, Transform root)
    {
        RenderDecor(this.paints[index].template as DecorativeItem, root);
        if (!paintUsable)
        {
            SetButtonBlocked(root.Find("btn").GetComponent<Button>());
        }
    }

    private void RenderFloor(int index, Transform root)
    {
        RenderDecor(this.floors[index].template as DecorativeItem, root);
        if (!flooringUsable)
        {
            SetButtonBlocked(root.Find("btn").GetComponent<Button>());
        }
    }

    /// <summary>
    /// The template must be a DecorativeItem. Otherwise the as cast gives null and reading Sprite
    /// throws. The row must hold an Image at btn/icon.
    /// </summary>
    private void RenderDecor(DecorativeItem decorativeItem, Transform root)
    {
        root.Find("btn/icon").GetComponent<Image>().sprite = decorativeItem.Sprite;
    }

    private void RenderWallpaper(int index, Transform root)
    {
        RenderDecor(this.wallpapers[index].template as DecorativeItem, root);
        if (!wallpaperUsable)
        {
            SetButtonBlocked(root.Find("btn").GetComponent<Button>());
        }
    }

    /// <summary>
    /// Hides both tab roots and any floating description, then shows the root for index 0 or 1; any
    /// other index leaves both hidden. The index is stored for the next opening, and Refresh
    /// re-applies the sections and sizes.
    /// </summary>
    private void ChangedTab(int index, Transform root)
    {
        this.furnitureList_root.gameObject.SetActive(false);
        this.decorList_root.gameObject.SetActive(false);
        UI_FloatingItemDescriber.CloseIfInstanced(true);
        switch (index)
        {
            case 0:
                this.furnitureList_root.gameObject.SetActive(true);
                break;
            case 1:
                this.decorList_root.gameObject.SetActive(true);
                break;
        }
        mLastOpenedTab = index;
        Refresh();
    }

    /// <summary>
    /// Outside the house and shop this shows an error tip and keeps the panel open. Otherwise it
    /// opens the decor mode tooltips, hands the cell to placement mode and closes this panel.
    /// </summary>
    private void SubmitFurniture(int index, Transform root)
    {
        if (!InCustomizableBuilding())
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null, 0, -1).Init(PlaceItemHelper.youCantPlaceThatHere.ToString(), -1, false, true, true);
            return;
        }
        ManagerSingleton<UIManager>.I().GetPanel<UI_DecorModeTooltips>(null, 0, -1);
        InventoryCell cell = this.furniture[index];
        ManagerSingleton<PlaceItemHelper>.I().EnterPlacementMode(cell);
        BeginClose();
    }

    private void DeselectItem(int index, Transform root)
    {
        UI_FloatingItemDescriber.CloseIfInstanced(true);
    }

    /// <summary>
    /// Describes furniture[index]. The shop display list uses this too, and its indices point into
    /// the same furniture list.
    /// </summary>
    private void SelectItem(int index, Transform root)
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_FloatingItemDescriber>(null, 0, -1).Position(root.GetComponentInChildren<AltButtonJuice2>().transform).Mode_None().DescribeThis(this.furniture[index].template)
            .HideTag();
    }

    /// <summary>
    /// In the shop, shop display rows are hidden here because the shop display list shows them. The
    /// row is still filled after hiding. The amount label shows how many of the item the cell
    /// holds, and the check mark is always hidden.
    /// </summary>
    private void RenderFurniture(int index, Transform root)
    {
        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerShop && furniture[index].ItemTagged(ItemTag.playerShopDisplay))
        {
            root.gameObject.SetActive(false);
        }
        TMP_Text amountText = root.Find("btn/amt_bg/amt").GetComponent<TMP_Text>();
        root.Find("btn/icon").GetComponent<Image>().sprite = this.furniture[index].template.Sprite;
        amountText.text = this.furniture[index].amt.ToString();
        if (!furnitureUsable)
        {
            SetButtonBlocked(root.Find("btn").GetComponent<Button>());
        }
        Transform check = root.Find("check");
        check.gameObject.SetActive(false);
    }

    /// <summary>
    /// ColorBlock is a struct, so it is copied, changed and assigned back; editing btn.colors in
    /// place would not reach the button.
    /// </summary>
    private void SetButtonBlocked(Button btn)
    {
        ColorBlock colors = btn.colors;
        colors.normalColor = this.unusableNormalColor;
        colors.highlightedColor = this.unusableSelectedColor;
        btn.colors = colors;
    }

    /// <summary>
    /// Hides every row that isn't a shop display, so this list, filled with all furniture cells,
    /// shows only displays. Example: cells [chair, display] give a hidden row 0 and a visible row
    /// 1.
    /// </summary>
    private void RenderShopFurniture(int index, Transform root)
    {
        if (!furniture[index].ItemTagged(ItemTag.playerShopDisplay))
        {
            root.gameObject.SetActive(false);
        }
        TMP_Text amountText = root.Find("btn/amt_bg/amt").GetComponent<TMP_Text>();
        root.Find("btn/icon").GetComponent<Image>().sprite = this.furniture[index].template.Sprite;
        amountText.text = this.furniture[index].amt.ToString();
        Transform check = root.Find("check");
        check.gameObject.SetActive(false);
    }


    /// <summary>
    /// Closes the generic modal fetched in Awake and any open floating description.
    /// </summary>
    public override void OnPanelIsClosing()
    {
        UI_GenericModal.CloseIfInstanced();
        UI_FloatingItemDescriber.CloseIfInstanced(true);
    }

    /// <summary>
    /// Ignores input while the panel animates open or closed. Otherwise a cancel press closes this
    /// panel, the decor mode tooltips and the latest placement mode panel.
    /// </summary>
    private void Update()
    {
        if (this.closing || this.opening)
        {
            return;
        }
        InputController inputController;
        Rewired.Player player;
        InputController.GetInputObjects(out inputController, out player);
        if (inputController.CancelBtn(player))
        {
            this.BeginClose();
            UI_DecorModeTooltips.Close();
            UI_FurniturePlacementMode.CloseLatest();
        }
    }

    /// <summary>
    /// Opens the panel and returns whether it opened. It fails silently while free cam runs, or
    /// outside the farm, house and shop unless viaGrumboire is set. When decorating is allowed it
    /// can still fail with a tip if the shop is not closed, and when it is not allowed it shows the
    /// fix up first tip.
    /// </summary>
    public static bool TryFurnish(bool viaGrumboire)
    {
        if (NewFreeCam.freeCamRunning)
        {
            return false;
        }
        SceneTag sceneTag = ServiceSingleton<GameManager>.I().WhatSceneAreWeIn();
        bool allowedHere = sceneTag == SceneTag.playerFarm || sceneTag == SceneTag.playerHouse || sceneTag == SceneTag.playerShop;
        if (viaGrumboire)
        {
            allowedHere = true;
        }
        SystemToggle.CanDecorate();
        if (!allowedHere)
        {
            return false;
        }
        if (SystemToggle.CanDecorate())
        {
            // Checked in every scene, not only in the shop: while the shop is not closed the panel
            // refuses to open.
            if (!ManagerSingleton<PlayerShopManager>.I().shopActuallyClosed)
            {
                ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null, 0, -1).Init(PlaceItemHelper.cantEditWhileOpen.ToString(), -1, false, true, true);
                return false;
            }
            ManagerSingleton<UIManager>.I().GetPanel<UI_NewFurnitureEditor>(null, 0, -1).Init(viaGrumboire);
            return true;
        }
        ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null, 0, -1).Init(PlaceItemHelper.fixUpFirst.ToString(), -1, false, true, true);
        return false;
    }

    private bool InPlayerHouse()
    {
        return ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerHouse;
    }

    /// <summary>
    /// True only in the house or shop, the scenes where furniture can be placed and where Init
    /// clears the new furniture alert.
    /// </summary>
    private bool InCustomizableBuilding()
    {
        return ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerHouse || ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerShop;
    }
}
