/*
 * Lets the player feed reconstitootable inventory items into a region's reconstitooter and spend
 * its slurry on baits. Init looks up the RegionData.ReconstitooterData for the given machine,
 * wires the inventory, processing and bait lists to this panel's handlers, and then calls Refresh.
 * Every handler and Update read and change that shared data through the field r. Feeding an item
 * consumes one from its cell and queues it, and buying a bait deducts slurry and gives the item.
 * Update drives the progress meter of the first queued item each frame.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UI_NewReconstitooter : UI_Panel, IRecordInstance
{
    public static UI_NewReconstitooter instance;
    public Canvas canvas;

    /// <summary>
    /// Template of the selected inventory cell, or null for an empty cell; ShowInfoBox describes it
    /// at lastHoverBtn.
    /// </summary>
    private CollectableItem hoverItem;
    private GameObject lastHoverBtn;

    public ContainedText invName;

    public ListBehaviourHandler processingLbh;
    public ListBehaviourHandler baitsLbh;

    public NewInventoryRenderer invRend;
    public Vector3 offset;

    public TMP_Text baitCost;

    public MyContentSizeFitter[] fitters;

    static TextObject inventoryHeader;
    static TextObject slurryHeader;
    static TextObject baitsHeader;

    public ContainedText inventoryHeader_ct;
    public ContainedText slurryHeader_ct;
    public ContainedText baitsHeader_ct;

    public TMP_Text slurryCount;

    /// <summary>
    /// Assigned only in Init, so Refresh, Update and every list handler need Init to have run
    /// first.
    /// </summary>
    private RegionData.ReconstitooterData r;

    public void RecordInstance()
    {
        instance = this;
    }

    public static void LocalizeStrings()
    {
        inventoryHeader = TextObject.Create("UI_General/reconstitooter_inventoryHeader", "Your Stuff:");
        slurryHeader    = TextObject.Create("UI_General/reconstitooter_slurryHeader", "Slurry:");
        baitsHeader     = TextObject.Create("UI_General/reconstitooter_baitsHeader", "Baits:");
    }

    /// <summary>
    /// The describer opens in slurry mode only for a reconstitootable item; selecting anything else
    /// closes it.
    /// </summary>
    public void ShowInfoBox()
    {
        if(CanReconstitoot(hoverItem))
        {
            UI_FloatingItemDescriber describer = ManagerSingleton<UIManager>.I().GetPanel<UI_FloatingItemDescriber>();
            describer.Position(lastHoverBtn.transform).Mode_Slurry().DescribeThis(hoverItem);
        }
        else UI_FloatingItemDescriber.CloseIfInstanced();
    }

    public override void OnPanelIsClosing()
    {
        UI_FloatingItemDescriber.CloseIfInstanced();
    }

    public void Init(NewReconstitooter rec)
    {
        baitsHeader_ct.text = baitsHeader;
        slurryHeader_ct.text = slurryHeader;
        inventoryHeader_ct.text = inventoryHeader;

        //pass in fake 'cell' to render, because for now we allow non-listed items to be reconstitooted.
        NewInventoryRenderer.GummyCell();

        r = RegionData.ReconstitooterData.Get(rec.identifier);

        // The submit delegate is added before invRend.Init and the others after it; every Init
        // removes each delegate before adding it again.
        invRend.lbh.submitDelegate -= this.ClickedOnInventoryCell;
        invRend.lbh.submitDelegate += this.ClickedOnInventoryCell;
        invRend.Init();
        invRend.lbh.selectDelegate -= SelectCell_Inventory;
        invRend.lbh.selectDelegate += SelectCell_Inventory;
        invRend.lbh.renderDelegate -= this.SecondaryRenderCell;
        invRend.lbh.renderDelegate += this.SecondaryRenderCell;

        processingLbh.renderDelegate -= this.RenderProcessingItems;
        processingLbh.renderDelegate += this.RenderProcessingItems;

        slurryCount.text = r.slurry.ToString();

        baitsLbh.renderDelegate -= RenderBait;
        baitsLbh.renderDelegate += RenderBait;
        baitsLbh.submitDelegate -= SubmitBait;
        baitsLbh.submitDelegate += SubmitBait;
        baitsLbh.selectDelegate -= SelectBait;
        baitsLbh.selectDelegate += SelectBait;
        baitsLbh.deselectDelegate -= DeselectBait;
        baitsLbh.deselectDelegate += DeselectBait;

        this.Refresh();
    }

    void DeselectBait(int index, Transform root)
    {
        baitCost.transform.parent.gameObject.SetActive(false);
        UI_FloatingItemDescriber.CloseIfInstanced();
    }

    /// <summary>
    /// baits and baits_slurryCost are parallel arrays read by the same index. The count always
    /// reads 1. The row is greyed when slurry is short: with 5 slurry and a cost of 8, makeable is
    /// false.
    /// </summary>
    private void RenderBait(int index, Transform root)
    {
        int cost = ItemLibrary.Get().baits_slurryCost[index];
        ToolTipper tTip = root.GetComponentInChildren<ToolTipper>();
        tTip.submit0 = TextObject.Create("UI_General/reconstitoot_makeTooltip", "Make");

        CollectableItem item = ItemLibrary.Get().baits[index];

        Image img_C = root.Find("btn/icon").GetComponent<Image>();
        img_C.sprite = item.Sprite;

        TMP_Text amt = root.Find("btn/amt_bg/amt").GetComponent<TMP_Text>();
        amt.text = "1";

        bool makeable = r.slurry >= cost;

        GraphicsLibrary.GreyOut(root.gameObject, !makeable);
    }

    /// <summary>
    /// Opens the describer on the row's button and shows the price with an "x" prefix, so a cost of
    /// 8 shows "x8"; DeselectBait hides it again.
    /// </summary>
    void SelectBait(int index, Transform root)
    {
        int cost = ItemLibrary.Get().baits_slurryCost[index];
        CollectableItem item = ItemLibrary.Get().baits[index];

        UI_FloatingItemDescriber describer = ManagerSingleton<UIManager>.I().GetPanel<UI_FloatingItemDescriber>();
        describer.Position(root.GetComponentInChildren<AltButtonJuice2>().gameObject.transform);
        UI_FloatingItemDescriber.instance.DescribeThis(item);

        baitCost.text = "x" + cost;
        baitCost.transform.parent.gameObject.SetActive(true);


    }

    /// <summary>
    /// A press with too little slurry does nothing. Otherwise the cost is deducted before the item
    /// is given, and Refresh re-greys the rows: with 10 slurry, a bait costing 8 leaves 2, so that
    /// row renders greyed next time.
    /// </summary>
    void SubmitBait(int index, Transform root)
    {
        int cost = ItemLibrary.Get().baits_slurryCost[index];
        CollectableItem item = ItemLibrary.Get().baits[index];

        if (r.slurry < cost) return;

        r.slurry -= cost;

        InventoryManager.PlayerInventoryGetItem(item);

        Refresh();
        
    }

    /// <summary>
    /// Index 0 is the item now being processed, so only its row pulses and takes the first colour.
    /// Other rows get their scale reset to one, so a row that pulsed earlier does not keep a
    /// mid-pulse size.
    /// </summary>
    private void RenderProcessingItems(int index, Transform root)
    {
        Image img_C = root.Find("btn/icon").GetComponent<Image>();
        img_C.sprite = r.processingItems[index].Sprite;

        SinScaleAnimate ssa = root.GetComponentInChildren<SinScaleAnimate>();
        ssa.enabled = (index == 0);

        if(!ssa.enabled)
        {
            ssa.transform.localScale = Vector3.one;
        }

        root.Find("btn").GetComponent<Image>().color = (index == 0) ? HelperMonkey.HexToColor(0xaa69ff) : HelperMonkey.HexToColor(0x7d4eba);
    }

    public static bool CanReconstitoot(CollectableItem item)
    {
        return item != null && item.IsTaggedAs(ItemTag.reconstitootable);
    }

    public static bool CanReconstitoot(InventoryCell cell)
    {
        if (cell == null) return false;

        return !cell.IsEmpty() && CanReconstitoot(cell.template);
    }

    /// <summary>
    /// Runs as an extra render delegate on invRend's list. Cells that cannot be fed are greyed and
    /// get no "Process" submit hint.
    /// </summary>
    private void SecondaryRenderCell(int index, Transform root)
    {
        InventoryCell contents = Inv().GetContents(index);

        //if glitched state, render an empty cell
        if (contents == null)
            contents = NewInventoryRenderer.GummyCell();

        bool canBeReconstitooted = CanReconstitoot(contents);

        Image img = root.Find("btn/icon").GetComponent<Image>();

        GraphicsLibrary.GreyOut(root.gameObject, !canBeReconstitooted);

        ToolTipper tTip = root.GetComponentInChildren<ToolTipper>();
        tTip.submit0 = (!canBeReconstitooted)? "" : TextObject.Create("UI_General/reconstitoot_processTooltip", "Process");
    }

    public void SelectCell_Inventory(int index, Transform root)
    {
        SelectCell(InventoryManager.PlayerInv().GetContents(index), root);
    }

    public void SelectCell(InventoryCell cell, Transform root)
    {
        hoverItem = (cell == null || cell.IsEmpty()) ? null : cell.template;
        this.lastHoverBtn = root.GetComponentInChildren<AltButtonJuice2>().gameObject;
        this.ShowInfoBox();
    }

    /// <summary>
    /// Does nothing when no panel has recorded itself. With resetMeters, every UI_LinearMeter under
    /// the panel is hard-set to 0 of 1 after the refresh.
    /// </summary>
    public static void RefreshIfInstanced(bool resetMeters)
    {
        if (instance == null) return;

        instance.Refresh();

        if (resetMeters)
        {
            foreach (UI_LinearMeter meter in instance.GetComponentsInChildren<UI_LinearMeter>())
            {
                meter.HardSet(0f, 1f);
            }
        }
    }

    public static void CloseIfInstanced() { if (instance != null && !instance.closing) instance.BeginClose(); }

    /// <summary>
    /// Bait slots follow the reconstitooter level: 1 slot below level 2, 2 at level 2, and 3 at
    /// level 3 or more. The processing section is hidden while nothing is queued. The size fitters
    /// run last, after the lists are refilled.
    /// </summary>
    void Refresh()
    {
        invRend.Refresh(false);

        processingLbh.FillList((r.processingItems == null) ? 0 : r.processingItems.Count);

        slurryCount.text = r.slurry.ToString();

        int baitSlots = 1;
        if (WorldManager.I().reconstitooterLvl >= 2) baitSlots = 2;
        if (WorldManager.I().reconstitooterLvl >= 3) baitSlots = 3;

        baitsLbh.FillList(baitSlots);



        processingLbh.transform.parent.gameObject.SetActive(r.processingItems != null && r.processingItems.Count != 0);
        MyContentSizeFitter.RefitThese(fitters);
    }

    InventoryContainer Inv()
    {
        return InventoryManager.PlayerInv();
    }

    /// <summary>
    /// Checks run in order: an empty cell is ignored silently, an untagged item shows the
    /// cannot-reconstitoot error, and a full machine shows the full error. Only then is one item
    /// queued and the panel refreshed.
    /// </summary>
    public void ClickedOnInventoryCell(int index, Transform root)
    {
        InventoryCell cell = Inv().GetContents(index);

        //if glitched state, render an empty cell
        if (cell == null)
            cell = NewInventoryRenderer.GummyCell();

        if (cell.IsEmpty()) return;

        if(!CanReconstitoot(cell))
        {
            CantReconstitootError();
            return;
        }

        if(ReconstitooterIsFull(r))
        {
            ItsFullError();
            return;
        }

        AddToReconstitooter(cell);

        Refresh();
    }

    #region static error delivery methods
    public static void ItsFullError()
    {
        UI_ErrorTip error_ = ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>();
        error_.Init_CenterOfScreen(UI_Inventory.itsFull.ToString());
    }
    public static void CantReconstitootError()
    {
        UI_ErrorTip error_ = ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>();
        error_.Init(UI_Inventory.cantReconstitoot.ToString());
    }
    #endregion

    /// <summary>
    /// Full at 12 queued items; a null list counts as not full.
    /// </summary>
    public static bool ReconstitooterIsFull(RegionData.ReconstitooterData reconstitooter)
    {
        return reconstitooter.processingItems != null && reconstitooter.processingItems.Count >= 12;
    }

    void AddToReconstitooter(InventoryCell c)
    {
        AddToReconstitooter_S(r, c);
    }

    /// <summary>
    /// Public and static, so it repeats the tag check itself; one item is consumed from the cell
    /// before its template is passed to ProcessItem.
    /// </summary>
    public static void AddToReconstitooter_S(RegionData.ReconstitooterData reconstitooter, InventoryCell cell)
    {
        if (!CanReconstitoot(cell)) return;

        cell.ConsumeOne();

        reconstitooter.ProcessItem(cell.template);
    }

    /// <summary>
    /// Skipped during the open and close animations and while nothing is queued. The meter is taken
    /// from row 0 of processingLbh, which Refresh fills with one row per queued item, and it shows
    /// progress against the first item's slurryValue.
    /// </summary>
    private void Update()
    {
        if (this.opening) return;
        if (this.closing) return;

        if (r.processingItems == null) return;
        if (r.processingItems.Count == 0) return;

        UI_LinearMeter lMeter = processingLbh.uiList.items[0].GetComponentInChildren<UI_LinearMeter>();
        lMeter.SetValues(r.currentItem_progress, r.processingItems[0].slurryValue);
    }
}
