/*
 * Drives the inventory page of the Grumboire modal, which shows the player's item grid, currency
 * counts, XP meter and owned clubhouse tokens. Init fills these displays and hooks click,
 * double-click, select, right-click and stack-split handlers onto the grid's list handler. Item
 * moves go through the static UI_DepositTest.heldCell: each handler passes the cell to
 * UI_DepositTest, then calls Refresh to redraw the floating duplicate tile and grid, then rebuilds
 * that slot's tooltip labels. Right-click opens a context menu whose actions all act on
 * cellLastSelected_forContextMenu. Update draws the player model, turns pages, cancels moves and
 * keeps the duplicate tile on the cursor or selected cell, and CanClose blocks leaving while a
 * stack is held.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;
using Rewired;
using Stats;
using Patoots;

/// <summary>
/// Registers itself as the static instance through IRecordInstance and reports its page through
/// IGrumboirePage.
/// </summary>
public class UI_Inventory : UI_Panel, IRecordInstance, IGrumboirePage
{
    /// <summary>
    /// Set by RecordInstance; the static helpers RefreshIfInstanced and ClosedOrClosing treat null
    /// as no open inventory.
    /// </summary>
    public static UI_Inventory instance;
    /// <summary>
    /// Floating copy of the held stack; DrawDuplicateTile shows it while a non-empty cell is held,
    /// and Update moves it every frame.
    /// </summary>
    public GameObject duplicateTile;
    public Canvas canvas;
    public TMP_Text moneyText, zowiesText;

    /// <summary>
    /// Template of the selected cell, or null when that cell is empty; ShowInfoBox closes the
    /// describer when it is null.
    /// </summary>
    CollectableItem hoverItem;
    public GameObject infoBox;
    GameObject lastHoverBtn;
    public Transform playerHook;
    public RenderUIMesh gummiesIcon, zowiesIcon;

    public TMP_Text[] playerName;

    public Vector2 start;
    public Vector2 space;
    public Vector2 hotbarSpace;
    public int columns;
    public NewInventoryRenderer invRend;

    public ListBehaviourHandler clubhouseTokens_list;
    /// <summary>
    /// The tokens from clubhouseTokens with a count of at least one, in the same order;
    /// RenderClubhouseToken receives indexes into this list.
    /// </summary>
    List<CollectableItem> clubhouseTokens_got;
    /// <summary>
    /// Indexed by a token's position in clubhouseTokens, so it needs an entry for each of the four
    /// tokens.
    /// </summary>
    public Color[] chColors;

    public GameObject clothingBtnGrp;
    public UI_LinearMeter meter;
    public TMP_Text xpText_total;

    #region clickable buttons
    public ToolTippableUI tt_clothing, tt_wishies, tt_furniture;
    public AltButtonJuice2 tinstleTasksBtn, wishiesBtn;

    public ContainedText levelPrefixContainer;
    public TMP_Text levelNumberText;

    /// <summary>
    /// These are null until LocalizeStrings runs, so it must run before Init or any tooltip update
    /// calls ToString on them.
    /// </summary>
    public static TextObject furnitureTT, wishiesTT, clothingTT,levelPrefix,tinstleTasksTT;
    public static TextObject dropTooltip, swapTooltip, moveTooltip,
         dropOneTooltip, moveHalfTooltip, optionsTooltip, cancelTooltip, modifierTooltip;
    public static TextObject noMoreRecipes, cantReconstitoot,itsFull, placeItemFirst,inventoryFull,overtiredConf,deleteConf;
    #endregion

    public static void LocalizeStrings()
    {
        // Each TextObject pairs a localization key with fallback English text.
        furnitureTT = TextObject.Create("UI_General/furnitureBtn", "Furniture");
        wishiesTT = TextObject.Create("UI_General/wishiesBtn", "Wishy Well");
        clothingTT = TextObject.Create("UI_General/clothingBtn", "Clothing");
        levelPrefix = TextObject.Create("UI_General/levelPrefix", "level");
        tinstleTasksTT = TextObject.Create("UI_General/TinstleTasks", "Tinstle Tasks");
        dropTooltip = TextObject.Create("UI_General/droptt", "drop");
        swapTooltip = TextObject.Create("UI_General/swaptt", "swap");
        moveTooltip = TextObject.Create("UI_General/movett", "move");
        dropOneTooltip = TextObject.Create("UI_General/dropOnett", "drop one");
        moveHalfTooltip = TextObject.Create("UI_General/moveHalftt", "move half");
        optionsTooltip = TextObject.Create("UI_General/optionstt", "options");
        cancelTooltip = TextObject.Create("UI_General/canceltt", "cancel");
        modifierTooltip = TextObject.Create("UI_General/modifiertt", "mode");
        noMoreRecipes = TextObject.Create("UI_General/noMoreRecipes", "There are no more recipes to learn...");
        cantReconstitoot = TextObject.Create("UI_General/cantReconstitoot", "Can't reconstitoot this!");
        itsFull = TextObject.Create("UI_General/itsFull", "It's full!");
        inventoryFull = TextObject.Create("UI_General/inventoryFull", "Your inventory is full!");
        placeItemFirst = TextObject.Create("UI_General/placeItemFirst", "Place your item first!");
        overtiredConf = TextObject.Create("UI_General/overtiredConf", "You're overtired. Eating this might not give you more energy. Do you still want to eat it?");
        // The {0} placeholder is filled by DeleteItem with the colored item name.
        deleteConf = TextObject.Create("UI_General/deleteConf", "Delete {0}?");
    }

    public void RecordInstance()
    {
        instance = this;
    }

    public void Init()
    {
        // Disabled buttons get a "?" tooltip instead of their label.
        if (SystemToggle.Get().TinstleTasks())
        {
            tinstleTasksBtn.UnDisable(true);
            tinstleTasksBtn.GetComponent<ToolTippableUI>().tooltipMessage = tinstleTasksTT.ToString();
        }
        else
        {
            tinstleTasksBtn.Disable(true);
            tinstleTasksBtn.GetComponent<ToolTippableUI>().tooltipMessage = "?";
        }

        if (WishyWellInteractor.WishiesAvailable())
        {
            wishiesBtn.UnDisable(true);
            tt_wishies.tooltipMessage = wishiesTT.ToString();
        }
        else
        {
            wishiesBtn.Disable(true);
            tt_wishies.tooltipMessage = "?";
        }

        tt_furniture.tooltipMessage = furnitureTT.ToString();
        tt_clothing.tooltipMessage = clothingTT.ToString();

        levelPrefixContainer.text = levelPrefix.ToString();

        RenderXP();

        // The size is refreshed before the grid is set up, so the grid is built at the current
        // capacity.
        ManagerSingleton<InventoryManager>.I().RefreshInventorySize();

        foreach (TMP_Text userNameVis in playerName)
        {
            userNameVis.text = ManagerSingleton<InventoryManager>.I().PlayerName;
        }

        int money = ManagerSingleton<InventoryManager>.I().money;
        // The flag asks for the plural form: 1 gives the singular name, while 0 or 5 give the
        // plural.
        moneyText.text = money.ToString() + " " + ItemLibrary.Get().gummy.DisplayName(money != 1);

        // A null sparklePoints counts as 0, which also selects the plural label.
        int points = ManagerSingleton<InventoryManager>.I().sparklePoints == null ? 0 :
            ManagerSingleton<InventoryManager>.I().sparklePoints.amt;
        zowiesText.text = points.ToString() + " " + ItemLibrary.Get().zowie.DisplayName(points != 1);

        gummiesIcon.Render(GraphicsLibrary.Get().gummiesMesh, GraphicsLibrary.Get().justForGummies, null);
        zowiesIcon.Render(ItemLibrary.Get().zowie.GetUIMesh(true), GraphicsLibrary.Get().biggerSwatch, null);

        // Handlers are added with +=, so Init should run once per panel object; a second call
        // would run each handler twice per event.
        invRend.lbh.submitDelegate += ClickedOnInventoryCell;
        invRend.lbh.doubleSubmitDelegate += DoubleClickInventoryCell;
        invRend.Init();
        invRend.lbh.selectDelegate += SelectCell;
        invRend.lbh.deselectDelegate += DeselectCell;
        invRend.lbh.renderDelegate += SecondaryRenderInventoryCell;

        // The scheme is read once at Init: mouse users open the context menu by right-clicking,
        // other schemes by the X button. Both routes reach RightClickCell.
        if (ManagerSingleton<InputController>.I().UsingMouse())
        {
            invRend.lbh.rightClickDelegate += RightClickCell;
        }
        else
        {
            invRend.lbh.xButtonDelegate += RightClickCell;
        }

        invRend.lbh.stackButtonDelegate += SplitStack;

        invRend.Refresh(false);
        invRend.ResizeForGrumboire(invRend.transform.parent);
        GetGotClubhouseTokens();
        // The render delegate must be attached before FillList, because FillList renders one entry
        // per owned token.
        clubhouseTokens_list.renderDelegate += RenderClubhouseToken;
        clubhouseTokens_list.FillList(clubhouseTokens_got.Count);
    }

    /// <summary>
    /// Hides the floating tile and clears the shared held reference, so other panels and CanClose
    /// no longer see a held item.
    /// </summary>
    public override void OnPanelIsClosing()
    {
        base.OnPanelIsClosing();

        if (duplicateTile != null)
        {
            duplicateTile.SetActive(false);
        }
        UI_DepositTest.heldCell = null;
        UI_FloatingItemDescriber.CloseIfInstanced(true);
    }
    /// <summary>
    /// Searches clubhouseTokens for this token to pick its color. If nothing matches, index 0 is
    /// kept.
    /// </summary>
    void RenderClubhouseToken(int index, Transform root)
    {
        int colorIndex = 0;
        for (int i = 0; i < clubhouseTokens.Length; i++)
        {
            if (clubhouseTokens_got[index] == clubhouseTokens[i])
            {
                colorIndex = i;
            }
        }
        root.GetComponent<Image>().color = chColors[colorIndex];
        CollectableItem itm = clubhouseTokens_got[index];
        // The label shows how many of this token the clubhouse token inventory holds.
        root.GetComponent<ContainedText>().SetText(
            ManagerSingleton<InventoryManager>.I().clubhouseTokenInventory.NumberOfThisItem(itm).ToString());
        // Draws the token's mesh on the child named "mesh", using its replacement texture.
        root.Find("mesh").GetComponent<RenderUIMesh>().Render(clubhouseTokens_got[index].mesh,
            null, clubhouseTokens_got[index].replacementTexture);
    }

    /// <summary>
    /// Builds a fresh array on every get by looking up four fixed item identifiers. Each access
    /// costs four library lookups, and the array order decides each token's color.
    /// </summary>
    CollectableItem[] clubhouseTokens
    {
        get
        {
            string[] tokenStrings = new string[]
            {"ae71ad1177aa6ad43955213ebdf97e69", "d310b8be51bb7c4488f3b37a8e08f507", "fcc870f5e81f6204bb8f012bd4128426", "4ddd89873b55fbd468f3af5ee29a2901"};
            CollectableItem[] ci = new CollectableItem[tokenStrings.Length];
            for (int i = 0; i < tokenStrings.Length; i++)
            {
                ci[i] = FullItemLibrary.Get().GetItemByUUID(tokenStrings[i]);
            }
            return ci;
        }
    }
    /// <summary>
    /// Example: if only the second and fourth tokens are owned, the list is [token 1, token 3].
    /// Rendering list index 1 then finds position 3 and uses chColors[3].
    /// </summary>
    void GetGotClubhouseTokens()
    {
        clubhouseTokens_got = new List<CollectableItem>();
        for (int i = 0; i < clubhouseTokens.Length; i++)
        {
            CollectableItem current = clubhouseTokens[i];
            if (ManagerSingleton<InventoryManager>.I().clubhouseTokenInventory.NumberOfThisItem(current) >= 1)
            {
                clubhouseTokens_got.Add(clubhouseTokens[i]);
            }
        }
    }


    /// <summary>
    /// Runs for each cell the renderer draws. It refreshes the slot tooltip and shows the
    /// "notification" child for one specific item once four or more are stacked. Four is the amount
    /// Assemble consumes and the threshold CellRightClickedOn uses to enable it.
    /// </summary>
    public void SecondaryRenderInventoryCell(int index, Transform root)
    {
        InventoryCell invC = InventoryManager.PlayerInv().GetContents(index);
        ToolTipper tt = root.transform.GetComponentInChildren<ToolTipper>();
        UpdateSlotTooltip(invC, tt);

        Transform notification = root.Find("notification");

        if (notification != null)
        {
            bool notifyVisible = false;

            if (!invC.IsEmpty())
            {
                if (invC.template.referenceUUID == "1095dad8cf820c24a8ecaf76a7295f1a")
                {
                    if (invC.amt >= 4)
                    {
                        notifyVisible = true;
                    }
                }
            }

            notification.gameObject.SetActive(notifyVisible);
        }
    }

    /// <summary>
    /// The last cell and tooltip passed to UpdateSlotTooltip, kept so Update can rebuild the labels
    /// when the modifier key changes.
    /// </summary>
    InventoryCell prevCell;
    ToolTipper prevtt;

    /// <summary>
    /// Sets the button-hint labels for a slot from three things: whether a stack is held, whether
    /// the slot is empty, and whether the split modifier is down.
    /// </summary>
    void UpdateSlotTooltip(InventoryCell cell, ToolTipper tt)
    {
        prevCell = cell;
        prevtt = tt;

        bool holdingSomething = UI_DepositTest.heldCell != null;
        bool cellEmpty = cell.IsEmpty();

        // The modifier only counts on keyboard and mouse. On other schemes it is always false
        // here, and the stackModifier hint is used instead.
        bool modHeld = ManagerSingleton<InputController>.I().SplitStackBtnHeld() && MetaManager.I().ControlScheme() ==
            DeveloperSettings.ControlScheme.keyboardAndMouse;

        // With a stack held and the slot empty or holding the same template, the label is "drop
        // one" with the modifier and "drop" without it. A different template gives "swap". With
        // nothing held, an empty slot gets no label, and a filled slot gets "move half" or "move".
        tt.submit0 = holdingSomething ? (cellEmpty || UI_DepositTest.heldCell.template == cell.template ? modHeld ? dropOneTooltip.ToString() :
            dropTooltip.ToString() : swapTooltip.ToString()) : cellEmpty ? "" : (modHeld ? moveHalfTooltip.ToString() : moveTooltip.ToString());

        // "options" appears only when nothing is held and the slot is filled, the same two
        // conditions under which CellRightClickedOn opens a menu.
        tt.submit1 = holdingSomething ? "" : cellEmpty ? "" :  optionsTooltip.ToString();

        if (MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.keyboardAndMouse)
        {
            tt.btn2 = holdingSomething ? (cellEmpty || UI_DepositTest.heldCell.template == cell.template ? dropOneTooltip.ToString() : "") :
                cellEmpty ? "" : moveHalfTooltip.ToString();
        }
        else
        {
            tt.stackModifier = holdingSomething ? (cellEmpty || UI_DepositTest.heldCell.template == cell.template ? modifierTooltip.ToString() : "") :
                cellEmpty ? "" : modifierTooltip.ToString();
        }

        // Pointing at the very cell object being held (reference equality) always shows drop or
        // drop one, overriding the swap case. Any other slot shows a cancel hint.
        if(holdingSomething)
        {
            if (cell == UI_DepositTest.heldCell)
            {
                tt.submit0 = modHeld ? dropOneTooltip.ToString() : dropTooltip.ToString();
            }
            else
            {
                tt.btn3 = cancelTooltip.ToString();
            }
        }
        else
        {
            tt.btn3 = "";
        }

        // Forces the on-screen tooltip to pick up the changed labels.
        UI_Tooltipper.ForceRefresh_S();
    }

    /// <summary>
    /// Last modifier state seen by Update; a change triggers UpdatePrevTooltip.
    /// </summary>
    bool prevHoldModifier = false;
    /// <summary>
    /// Depends on an earlier render, select or click having stored prevCell and prevtt.
    /// </summary>
    void UpdatePrevTooltip()
    {
        UpdateSlotTooltip(prevCell, prevtt);
        UI_Tooltipper.RefreshTextSize();
    }

    /// <summary>
    /// True when no instance is registered or the registered one is closing.
    /// </summary>
    public static bool ClosedOrClosing()
    {
        if (instance == null)
            return true;
        if (instance.closing)
            return true;
        return false;
    }

    /// <summary>
    /// On keyboard and mouse, clicking with the split modifier held becomes a stack split.
    /// Otherwise UI_DepositTest picks up or places the stack, and the tooltip is rebuilt because
    /// the held state changed.
    /// </summary>
    public void ClickedOnInventoryCell(int index, Transform root)
    {
        InventoryCell cellClicked = InventoryManager.PlayerInv().GetContents(index);
        
        if(ManagerSingleton<InputController>.I().SplitStackBtnHeld() && MetaManager.I().ControlScheme() ==
            DeveloperSettings.ControlScheme.keyboardAndMouse)
        {
            SplitStack(index, root);
            return;
        }

        UI_DepositTest.ClickedOnCell(cellClicked);
        Refresh();
        ToolTipper tt = root.transform.GetComponentInChildren<ToolTipper>();
        UpdateSlotTooltip(cellClicked, tt);
    }

    /// <summary>
    /// Acts only when a non-empty stack is held and the double-clicked cell has the same template.
    /// CondenceToCell's result becomes the new held cell.
    /// </summary>
    public void DoubleClickInventoryCell(int index, Transform root)
    {
        if (UI_DepositTest.heldCell != null)
        {
            if (!UI_DepositTest.heldCell.IsEmpty())
            {
                InventoryCell cellClicked = InventoryManager.PlayerInv().GetContents(index);
                if (UI_DepositTest.heldCell.template != cellClicked.template)
                {
                    return;
                }
                UI_DepositTest.heldCell = UI_DepositTest.CondenceToCell(cellClicked, InventoryManager.PlayerInv());
                Refresh();
            }
        }
    }

    /// <summary>
    /// Reached both from the list handler's stack button and from a modifier-click on keyboard and
    /// mouse.
    /// </summary>
    public void SplitStack(int index, Transform root)
    {
        InventoryCell cellClicked = InventoryManager.PlayerInv().GetContents(index);
        UI_DepositTest.CickedOnCell_Stack(cellClicked);
        Refresh();
        ToolTipper tt = root.transform.GetComponentInChildren<ToolTipper>();
        UpdateSlotTooltip(cellClicked, tt);
    }

    public void SelectCell(int index, Transform root)
    {
        InventoryCell cell = InventoryManager.PlayerInv().GetContents(index);

        ToolTipper tt = root.transform.GetComponentInChildren<ToolTipper>();
        UpdateSlotTooltip(cell, tt);
        // A null or empty cell clears the hover item, so ShowInfoBox closes the describer.
        hoverItem = cell == null || cell.IsEmpty() ? null : cell.template;
        lastHoverBtn = root.gameObject;
        ShowInfoBox();
    }

    public void DeselectCell(int index, Transform root)
    {
        HideInfoBox();
    }

    /// <summary>
    /// Places the describer at the modal's itemTooltipHook and copies its rotation, so
    /// UI_GrumboireModal.instance must exist.
    /// </summary>
    public void ShowInfoBox()
    {
        if (hoverItem == null)
        {
            UI_FloatingItemDescriber.CloseIfInstanced(true);
            return;
        }

        UI_FloatingItemDescriber ufid = ManagerSingleton<UIManager>.I().GetPanel<UI_FloatingItemDescriber>();
        // The mode and position calls come before DescribeThis in the chain.
        ufid.Mode_Slurry().Position(UI_GrumboireModal.instance.itemTooltipHook).Mode_Inventory().DescribeThis(hoverItem);
        ufid.ToggleLine(false);

        ufid.transform.rotation = UI_GrumboireModal.instance.itemTooltipHook.rotation;
    }

    public void HideInfoBox()
    {
        UI_FloatingItemDescriber.CloseIfInstanced(true);
    }

    public void RightClickCell(int index, Transform root)
    {
        CellRightClickedOn(InventoryManager.PlayerInv().GetContents(index));
    }

    /// <summary>
    /// Set by CellRightClickedOn and read by every menu action, including the confirmation
    /// callbacks Eat and DoDelete, which run later.
    /// </summary>
    InventoryCell cellLastSelected_forContextMenu;

    /// <summary>
    /// For outside callers. It passes false, so the inventory size is not re-queried.
    /// </summary>
    public static void RefreshIfInstanced()
    {
        if (instance != null)
            instance.Refresh(false);
    }

    /// <summary>
    /// The default re-queries the inventory size first. Then it redraws the held tile and the grid,
    /// and refits the grid to its parent.
    /// </summary>
    void Refresh(bool alsoRefreshInventoryItself = true)
    {
        if (alsoRefreshInventoryItself)
        {
            ManagerSingleton<InventoryManager>.I().RefreshInventorySize();
        }
        DrawDuplicateTile();
        invRend.Refresh(false);
        invRend.ResizeForGrumboire(invRend.transform.parent);
    }

    void DrawPlayer()
    {
        UIPlayer.I().BeDrawn(playerHook);
    }

    public static void ShowInfoBox_S(CollectableItem itm, GameObject infoB, GameObject infoB_simple, Vector3 pos)
    {
    }

    /// <summary>
    /// While the page animates open, only the player model is drawn; while closing, the model is
    /// hidden. Input is ignored in both cases.
    /// </summary>
    void Update()
    {
        if (opening)
        {
            DrawPlayer();
            return;
        }

        if(closing)
        {
            UIPlayer.I().BeHidden();
            return;
        }

        bool modHeld = ManagerSingleton<InputController>.I().SplitStackBtnHeld() && MetaManager.I().ControlScheme() ==
            DeveloperSettings.ControlScheme.keyboardAndMouse;

        // Rebuilds the last tooltip only on the frame the modifier changes, not every frame.
        if (prevHoldModifier != modHeld)
        {
            prevHoldModifier = modHeld;
            UpdatePrevTooltip();
        }

        DrawPlayer();
        // While a context menu is open it owns the input, so page turns and cancel are skipped.
        if (UI_ContextMenu.instance != null)
        {
            return;
        }

        InputController ic;
        Rewired.Player p;
        InputController.GetInputObjects(out ic, out p);

        // Turning the page is refused with an error tip while a stack is held. The last argument
        // gives the direction: +1 here and -1 below.
        if (ic.TabRightBtn(p) || ic.HotItemUp(p))
        {
                if (!CanClose())
                {
                    ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(placeItemFirst.ToString(), -1);
                    return;
                }
                UI_GrumboireModal.OpenNext(this, UILibrary.GrumboirePage.inventory, 1);
                UIPlayer.I().BeHidden();
        }

        if (ic.TabLeftBtn(p) || ic.HotItemDown(p))
        {
                if (!CanClose())
                {
                    ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(placeItemFirst.ToString(), -1);
                    return;
                }
                UI_GrumboireModal.OpenNext(this, UILibrary.GrumboirePage.inventory, -1);
                UIPlayer.I().BeHidden();
        }

        // Cancel or right-click while holding puts the move back and returns, so the same press
        // cannot also close the book below.
        if(UI_DepositTest.heldCell != null)
        {
            if(ic.CancelBtn(p) || ic.RightClickDown())
            {
                UI_DepositTest.CancelItemMove();
                Refresh();
                return;
            }
        }

        // && binds tighter than ||: cancel always qualifies, but the Grumboire button only
        // qualifies on keyboard and mouse.
        if (ic.CancelBtn(p) || ic.GrumboireBtn(p) && MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.keyboardAndMouse)
        {
            // Closes only when this page is the topmost modal.
            if (ManagerSingleton<UIManager>.I().highestModal == this)
            {
                if (!CanClose())
                {
                    ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(placeItemFirst.ToString(), -1);
                    return;
                }
                CloseGrumboire();
            }
        }

        // The tile follows the cursor only while it is active and the mouse cursor is visible;
        // otherwise it follows the selected cell.
        if (duplicateTile == null || !duplicateTile.activeSelf)
            return;

        if (ic.UsingMouse() && Cursor.visible)
        {
            MatchDuplicateItemToCursor(duplicateTile, canvas);
        }
        else
        {
            MatchDuplicateItemToSelectedCell(duplicateTile, true);
        }
    }

    public void CloseGrumboire()
    {
        UI_GrumboireModal.Close();
        BeginClose();
    }

    /// <summary>
    /// Converts screen pixels to canvas units. For example, the mouse at (800, 600) with
    /// scaleFactor 2 gives an anchored position of (400, 300).
    /// </summary>
    public static void MatchDuplicateItemToCursor(GameObject tile, Canvas c)
    {
        (tile.transform as RectTransform).anchoredPosition = Input.mousePosition * (1 / c.scaleFactor);
    }

    /// <summary>
    /// Snaps the tile to the selected object. With requireKeyword, the selection's parent name must
    /// contain "cell" in any case. When that fails, or nothing is selected, the tile is moved to
    /// the fixed point (3000, 3000, 3000).
    /// </summary>
    public static void MatchDuplicateItemToSelectedCell(GameObject tile, bool requireKeyword = false)
    {
        bool requirementsMet = true;
        GameObject currentSel = ManagerSingleton<InputController>.I().GetEventSystem().currentSelectedGameObject;
        if (requireKeyword && currentSel != null)
        {
            if (!currentSel.transform.parent.gameObject.name.ToLower().Contains("cell"))
            {
                requirementsMet = false;
            }
        }

        Vector3 goTo = new Vector3(3000, 3000, 3000);

        if ((currentSel != null) & requirementsMet)
        {
            goTo = currentSel.transform.position;
        }

        tile.transform.position = goTo;
    }

    /// <summary>
    /// Builds three parallel lists in which entry i of btns, acts and state describe one button;
    /// state is passed to the menu as that button's enable flag. Nothing opens for an empty cell or
    /// while a stack is held.
    /// </summary>
    public void CellRightClickedOn(InventoryCell c)
    {
        if (c.IsEmpty() || UI_DepositTest.IsHeld(true))
        {
            return;
        }

        CollectableItem itm = c.template;
        cellLastSelected_forContextMenu = c;

        List<string> btns = new List<string>();
        List<Action> acts = new List<Action>();
        List<bool> state = new List<bool>();

        if(itm.IsTaggedAs(ItemTag.potion))
        {
            btns.Add(UI_ContextMenu.useBtn.ToString());
            acts.Add(UsePotion);
            state.Add(true);
        }

        if (itm.IsTaggedAs(ItemTag.glimmyGlobe))
        {
            // These two labels are literal strings rather than TextObjects.
            btns.Add("view");
            acts.Add(ViewGlimmyglobe);
            state.Add(true);
        }

        if (itm.IsTaggedAs(ItemTag.patootPod))
        {
            btns.Add("open");
            acts.Add(OpenPatootPod);
            state.Add(true);
        }

        if(itm.IsTaggedAs(ItemTag.playerEat))
        {
            btns.Add(UI_ContextMenu.eatBtn.ToString());
            acts.Add(TryEat);
            state.Add(true);
        }

        // Assemble is listed for this item but enabled only with four or more, matching the four
        // that Assemble consumes.
        if(itm.referenceUUID == "1095dad8cf820c24a8ecaf76a7295f1a")
        {
            btns.Add(UI_ContextMenu.assembleBtn.ToString());
            acts.Add(Assemble);
            state.Add(c.amt >= 4);
        }
        else if(itm.referenceUUID == "ef8e04dded9e4834eac25059aeea146b")
        {
            btns.Add(UI_ContextMenu.useBtn.ToString());
            // This item's use action only shows an error tip; it does not touch the cell.
            acts.Add(delegate 
            {
                ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(
                    TextObject.Create("UI_Misc/twizzlersHotBarAlert", "Equip me in your hot bar!").ToString(), -1);
            });
            state.Add(true);
        }

        // Delete and drop always come last, and both are enabled only when the deleteItems toggle
        // is on and the item allows deletion.
        btns.Add(UI_ContextMenu.deleteBtn.ToString());
        acts.Add(DeleteItem);
        state.Add(SystemToggle.Get().deleteItems && itm.canBeDeleted);

        btns.Add(UI_ContextMenu.dropBtn.ToString());
        acts.Add(DropItem);
        state.Add(SystemToggle.Get().deleteItems&& itm.canBeDeleted);

        ManagerSingleton<UIManager>.I().GetPanel<UI_ContextMenu>().Init(acts, btns.ToArray(), state.ToArray());
        UI_ContextMenu.instance.SetTitle(itm.DisplayName(false));
    }

    /// <summary>
    /// Checks that an unlearned recipe exists before consuming four, so nothing is used up when
    /// none remain. The recipe is shown as a reward brought in front of the book.
    /// </summary>
    public void Assemble()
    {
        Reward r = new Reward();
        r.rewardType = Reward.RewardType.recipe;
        r.item = ManagerSingleton<InventoryManager>.I().GetUnlearnedPartialRecipe();
        if(r.item == null)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(noMoreRecipes.ToString(), -1);
            return;
        }

        cellLastSelected_forContextMenu.ConsumeAmt(4);
        ManagerSingleton<Statistics>.I().LogAction(ActionType.assembleARecipe, 1);
        ManagerSingleton<UIManager>.I().GetPanel<UI_JunkGet_Simple>().Go(new Reward[] { r }, NPCName.nobody, false,true);
        UI_JunkGet_Simple.instance.ForegroundForGrumboire();
    }

    public void ViewGlimmyglobe()
    {
        UI_LookAtGlimmy.LookAtGlimmy(cellLastSelected_forContextMenu.template, true);
        CloseGrumboire();
    }

    /// <summary>
    /// Closes the book, removes one pod, then adds a random patoot from the group whose pod matches
    /// this template. Every pod item needs a matching group here.
    /// </summary>
    public void OpenPatootPod()
    {
        CloseGrumboire();
        CollectableItem podType = cellLastSelected_forContextMenu.template;
        cellLastSelected_forContextMenu.amt--;

        PatootLibrary.PatootGroup pg = null;

        pg = HelperMonkey.GetFromArray(PatootLibrary.Get().patootGroups,
            delegate (PatootLibrary.PatootGroup obj)
            {
                return obj.pod == podType;
            });

        ManagerSingleton<PatootManager>.I().AddPatoot(pg.RandPatoot(), false);
    }

    /// <summary>
    /// Only HarvestedItem templates can be eaten. When TimeSinceSleptMultiplier is below 1 and
    /// eating would exceed the energy size, a confirmation dialog runs Eat on approval. For
    /// example, energy 90 plus 20 against a size of 100 gives 110 &gt; 100, so the dialog appears;
    /// otherwise the item is eaten at once.
    /// </summary>
    public void TryEat()
    {
        HarvestedItem asHI = cellLastSelected_forContextMenu.template as HarvestedItem;
        if(asHI == null)
        {
            return;
        }

        if (NumberLibrary.TimeSinceSleptMultiplier() < 1)
        {
            int ps = NumberLibrary.PlayerEnergySize(true);
            if(ManagerSingleton<InventoryManager>.I().currentPlayerEnergy + asHI.PlayerEnergyInc > ps)
            {
                ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1).Init(overtiredConf.ToString(), 0);
                UI_ConfirmationDialog.instance.action += Eat;
                return;
            }
        }

        Eat();
    }

    /// <summary>
    /// Eats from the cell stored by the context menu, then shows the modal's meter.
    /// </summary>
    public void Eat()
    {
        cellLastSelected_forContextMenu.Eat();

        UI_GrumboireModal.instance.ShowMeter();
    }

    public void UsePotion()
    {
        PotionHelper.UsePotion_S(cellLastSelected_forContextMenu);
    }

    /// <summary>
    /// Makes the grid's parent and the clothing buttons visible again.
    /// </summary>
    public void ClosedClothingInventory()
    {
        invRend.transform.parent.gameObject.SetActive(true);
        clothingBtnGrp.SetActive(true);
    }

    void RenderXP()
    {
        RenderXP(meter, xpText_total, levelNumberText);
    }

    /// <summary>
    /// lvl may be null, and then the level text is skipped. The meter is set directly to the
    /// current XP out of the current cap. XP is rounded for the label: 42.6 with a cap of 100 reads
    /// "43/100 xp".
    /// </summary>
    public static void RenderXP(UI_LinearMeter meter, TMP_Text xpText_total, TMP_Text lvl)
    {
        if(lvl != null)
        lvl.text = ManagerSingleton<InventoryManager>.I().PlayerLevel.ToString();

        meter.HardSet(ManagerSingleton<InventoryManager>.I().playerXP, UI_DaySummary.GetCurrentCap());

        xpText_total.text = TextObject.Create("UI_General/xpFormat","{0}/{1} xp")
            .ToString(new string[] { Mathf.RoundToInt(ManagerSingleton<InventoryManager>.I().playerXP).ToString(),
            UI_DaySummary.GetCurrentCap().ToString() });
    }

    /// <summary>
    /// Refused while a stack is held. Otherwise the book closes without animation before the
    /// wardrobe opens.
    /// </summary>
    public void OpenClothingInventory()
    {
        if (!CanClose())
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(placeItemFirst.ToString(), -1);
            return;
        }
        UI_GrumboireModal.Close();
        BeginInstantClose();
        ManagerSingleton<UIManager>.I().GetPanel<UI_Wardrobe>().Init();
    }

    public void OpenFurniture()
    {
        if (!CanClose())
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(placeItemFirst.ToString(), -1);
            return;
        }

        // The book closes only if TryFurnish reports that furnishing started.
        if (UI_NewFurnitureEditor.TryFurnish(true))
        {
            UI_GrumboireModal.Close();
            BeginInstantClose();
        }
    }

    public void OpenTinstleTasks()
    {
        if (!CanClose())
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(placeItemFirst.ToString(), -1);
            return;
        }

        // If the toggle is off, nothing happens and the book stays open.
        if (SystemToggle.Get().TinstleTasks())
        {
            UI_GrumboireModal.Close();
            BeginInstantClose();
            ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTasks_New>().Init();
        }
    }

    public void OpenSparklesUI()
    {
        if (!CanClose())
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(placeItemFirst.ToString(), -1);
            return;
        }
        if (!CanClose())
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(placeItemFirst.ToString(), -1);
            return;
        }

        // Opens the spending panel only when wishies are available; otherwise the book stays open.
        if (WishyWellInteractor.WishiesAvailable())
        {
            UI_GrumboireModal.Close();
            BeginInstantClose();
            ManagerSingleton<UIManager>.I().GetPanel<UI_SparkleSpend>().Init();
        }   
    }

    /// <summary>
    /// Checks the static instance rather than this object, and does a full refresh including the
    /// size.
    /// </summary>
    public void InventorySizeMayHaveChanged()
    {
        if (instance == null || instance.closing)
            return;
        Refresh();
    }

    /// <summary>
    /// Drops the stored context-menu cell through the inventory manager, then redraws.
    /// </summary>
    public void DropItem()
    {
        ManagerSingleton<InventoryManager>.I().DropItem(cellLastSelected_forContextMenu);
        Refresh();
    }

    /// <summary>
    /// Wraps the name in a rich-text color tag, fills it into the delete prompt, and deletes only
    /// if the dialog is confirmed through DoDelete.
    /// </summary>
    public void DeleteItem()
    {
        string itemName = cellLastSelected_forContextMenu.template.DisplayName(false);
        itemName = "<color=#4be8c1>" + itemName + "</color>";
        string msg = deleteConf.ToString(itemName);
        ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1).Init(msg, 0);
        UI_ConfirmationDialog.instance.action += DoDelete;
    }

    void DoDelete()
    {
        ManagerSingleton<InventoryManager>.I().DeleteItem(cellLastSelected_forContextMenu);
        Refresh();
    }

    /// <summary>
    /// Expects children at "icon" and "amt_bg/amt". The icon is clamped to 70 and the label shows
    /// the held amount.
    /// </summary>
    void DrawDuplicateTile()
    {
        if (duplicateTile == null)
            return;

        if (UI_DepositTest.heldCell == null || UI_DepositTest.heldCell.IsEmpty())
        {
            duplicateTile.SetActive(false);
            return;
        }

        duplicateTile.SetActive(true);

        Image itemIcon = duplicateTile.transform.Find("icon").GetComponent<Image>();
        TMP_Text amount = duplicateTile.transform.Find("amt_bg/amt").GetComponent<TMP_Text>();
        
        itemIcon.sprite = UI_DepositTest.heldCell.template.Sprite;
        amount.text = UI_DepositTest.heldCell.amt.ToString();
        HelperMonkey.I().SpriteSizeClamped(itemIcon, 70);
    }

    public UILibrary.GrumboirePage PageOfGrumboire()
    {
        return UILibrary.GrumboirePage.inventory;
    }

    /// <summary>
    /// Leaving is allowed only when nothing is held or the held cell is empty; every page-changing
    /// and closing path checks this first.
    /// </summary>
    public static bool CanClose()
    {
        if (UI_DepositTest.heldCell == null)
            return true;
        if (UI_DepositTest.heldCell.IsEmpty())
            return true;
        return false;
    }
}
