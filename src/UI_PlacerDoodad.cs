/*
 * Lets the player place single items on the hooks of a piece of furniture, either as decoration or
 * as a shop display. Init sizes the furniture's container and rotation array to its hook count and
 * renders the furniture mesh with one child model per hook. It then fills a slot list whose
 * render, submit, select and right-click callbacks all lead back into this class. Each frame,
 * while this panel is the top modal, Update moves the slot buttons next to the hooks' screen
 * positions and handles cancel, remove-all and rotate input. Adding or taking an item changes both
 * the furniture's contents and the player inventory, then Refresh redraws the world surface, the
 * UI surface and the slots.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Prime31.ZestKit;
using Rewired;

public class UI_PlacerDoodad : UI_Panel, IRecordInstance{
    CollectableItem item;
    public bool isShopDisplay;

    /// <summary>
    /// Furniture being edited; its contents.itms, surfaceItemRotations and itemsUsed are all
    /// indexed by hook number, in the same order as properties.hooks.
    /// </summary>
    TileStuff.TileObject_Furniture _pwi;

    public RenderUIMesh mshR;
    public Color[] dotColors;
    /// <summary>
    /// Per-hook transforms returned by DrawItemsOnSurface, used by DrawSlotsNearHooks to find where
    /// each slot button belongs on screen.
    /// </summary>
    Transform[] hooks;
    public ListBehaviourHandler slotsList;
    /// <summary>
    /// Distance in canvas units that a slot button is pushed away from its hook's screen point, in
    /// the direction HookUIDirection gives for that hook.
    /// </summary>
    public float uiSpotOffset = 300;
    public GameObject energyWarning;

    PlaceableItem.SurfaceProperties properties;

    public static UI_PlacerDoodad instance;

    public TutorialTextObject tto;
    public Canvas canvas;
    /// <summary>
    /// Hook index the player last chose; SubmitFigurine writes the picked item here and DecorateBtn
    /// rotates this slot, while Update skips rotation input while it is -1.
    /// </summary>
    int selectedSlot;

    // -----------
    // delegates
    // -----------
    public void RecordInstance(){
        instance = this;
    }

    // -----------
    // text
    // -----------
    static TextObject customerAlreadyPurchasing;
    static TextObject chooseTooltip;
    static TextObject takeTooltip;
    static TextObject rotateTooltip;
    static TextObject displayAnItemHeader;
    static TextObject energyWarningto;
    /// <summary>
    /// The static tooltips and messages stay null until this runs, so it has to be called before
    /// any slot is rendered or Init shows the energy warning.
    /// </summary>
    public static void LocalizeStrings() {
        customerAlreadyPurchasing = TextObject.Create("UI_General/PlacerDoodad_customerAlreadyPurchasing", "A customer is currently trying to purchase this item!", "");
        chooseTooltip = TextObject.Create("UI_General/PlacerDoodad_chooseTooltip", "choose item", "");
        takeTooltip = TextObject.Create("UI_General/PlacerDoodad_takeTooltip", "take item", "");
        rotateTooltip = TextObject.Create("UI_General/PlacerDoodad_rotateTooltip", "rotate", "");
        displayAnItemHeader = TextObject.Create("UI_General/PlacerDoodad_displayAnItemHeader", "Display an item in this spot!", "");
        // The {0} placeholder is filled in Init with the text from JobLibrary.GetEnergyString(1).
        energyWarningto = TextObject.Create("UI_General/PlacerDoodad_energyWarning", "The shop is open so it'll cost {0} to add an item!", "");
    }

    // -----------
    // setup
    // -----------
    public void Init(TileStuff.TileObject_Furniture p, bool shopVersion = false){
        energyMeter.Modular_Init();
        isShopDisplay = shopVersion;
        _pwi = p;
        // The hook count in these properties sets the size of the container, the rotation array,
        // the drawn models and the slot list.
        properties = _pwi.item.surfaceProperties;

        // Must run before DrawSurface and FillList, because both index contents.itms by hook
        // number and would go out of range on a shorter container.
        VerifyContainer();

        DrawSurface();

        // The list calls back here: render draws one slot, submit adds or takes an item, select
        // records the chosen slot.
        slotsList.renderDelegate += this.RenderSlot;
        slotsList.submitDelegate += this.ConfirmSlot;
        slotsList.selectDelegate += this.SelectSlot;

        // Right-click rotation is only wired up for mouse players; controller players rotate the
        // selected slot through DecorateBtn in Update.
        if(ManagerSingleton<InputController>.I().UsingMouse()){
            slotsList.rightClickDelegate += this.RotateSlot;
        }

        // One list entry per hook, so list entry i always stands for hook i.
        slotsList.FillList(properties.hooks.Length);

        // The shop tutorial text is shown once, guarded by the shop manager's didDisplayTut flag.
        if(isShopDisplay && !ManagerSingleton<PlayerShopManager>.I().didDisplayTut) {
            tto.ShowIfNotShowing();
            ManagerSingleton<PlayerShopManager>.I().didDisplayTut = true;
        }

        if(isShopDisplay && ManagerSingleton<PlayerShopManager>.I().shopIsOpen) {
            energyWarning.SetActive(true);
            energyWarning.GetComponent<ContainedText>().text = energyWarningto.ToString(JobLibrary.GetEnergyString(1));
        } else {
            energyWarning.SetActive(false);
        }
    }

    /// <summary>
    /// Whenever the contents are missing or their cell count differs from the hook count, a
    /// brand-new container is made, so any stored items are dropped. For example, 3 stored cells on
    /// furniture with 4 hooks become 4 empty cells. Rotations are likewise replaced with all zeros
    /// when their length differs. Exceptions are reported through OobletsExceptionDisplayer, not
    /// rethrown.
    /// </summary>
    void VerifyContainer() {
        try {
            if (_pwi.contents == null || _pwi.contents.itms == null
                || _pwi.contents.itms.Count != properties.hooks.Length) {
                _pwi.contents = new InventoryContainer();
                _pwi.contents.itms = new List<InventoryCell>();
                _pwi.contents.SetSizeTo(properties.hooks.Length);
            }

            if (_pwi.surfaceItemRotations == null || _pwi.surfaceItemRotations.Length != properties.hooks.Length) {
                _pwi.surfaceItemRotations = new int[properties.hooks.Length];
            }
        } catch {
            OobletsExceptionDisplayer.OobletsException("could not verify container", null, false, false, "shop bug", false, true);
        }
    }

    // ---------------
    // events
    // ---------------
    public override void OnPanelIsClosing(){
        mshR.End(0.05f);
    }

    // ---------------
    // drawing
    // ---------------
    public void DrawDot(int index, Transform root) {
        // Index 0 gives "A" and 25 gives "Z"; an index of 26 or more is outside the string and
        // throws.
        string letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        root.Find("char").GetComponent<TMP_Text>().text = letters[index].ToString();
    }

    public void DrawSurface() {
        try {
            PlaceableItem itm = _pwi.item;
            hooks = new Transform[properties.hooks.Length];

            // An already-rendered mesh is reused, so Refresh only rebuilds the item models on top
            // of it; the mesh itself is rendered only on the first draw.
            var surface = mshR.GetRendereredMesh();
            // For example, a sizeMultiplierInUI of 2 gives a multiplier of 5.5.
            mshR.sizeMultiplier = 2.75f * properties.sizeMultiplierInUI;

            if (surface == null) {
                mshR.Render(itm.mesh, GraphicsLibrary.Get().biggerSwatch);
                surface = mshR.GetRendereredMesh();
            }

            hooks = DrawItemsOnSurface(surface, itm, _pwi, true);
        } catch (System.Exception e) {
            OobletsExceptionDisplayer.OobletsException("could not draw surface", e, true, false, "shop bug", false, true);
        }
    }

    /// <summary>
    /// Turns the furniture's cells into item templates, with null for empty cells, and hands them
    /// on with the stored rotations.
    /// </summary>
    public static Transform[] DrawItemsOnSurface(GameObject surface, PlaceableItem itm, TileStuff.TileObject_Furniture pwi, bool inUI) {
        CollectableItem[] items = new CollectableItem[itm.surfaceProperties.hooks.Length];
        for (int i = 0; i < items.Length; i++) {
            items[i] = pwi.contents.itms[i].IsEmpty() ? null : pwi.contents.itms[i].template;
        }

        return DrawItemsOnSurface(surface, itm, items, pwi.surfaceItemRotations, inUI, pwi);
    }

    /// <summary>
    /// Keeps one "surfaceHooksParent" child under the surface, clears it, then adds one child per
    /// hook at that hook's local position. The returned array is indexed by hook number.
    /// </summary>
    public static Transform[] DrawItemsOnSurface(GameObject surface, PlaceableItem itm, CollectableItem[] items, int[] rots, bool inUI, TileStuff.TileObject_Furniture pwi = null) {
        // make a parent is one doesn't exist
        Transform p = surface.transform.Find("surfaceHooksParent");
        if (p == null) {
            p = new GameObject("surfaceHooksParent").transform;
            p.SetParent(surface.transform, false);
        }
        Transform[] itemModels = new Transform[itm.surfaceProperties.hooks.Length];

        // delete anything that is there
        for (int i = 0; i < p.childCount; i++) {
            // Unity's Destroy is deferred to the end of the frame, so childCount does not shrink
            // while this loop runs and each old child is reached.
            Destroy(p.GetChild(i).gameObject);
        }

        // make the new items
        for (int i = 0; i < itm.surfaceProperties.hooks.Length; i++) {
            CollectableItem itmToDraw = HelperMonkey.SafeFetch(i, items);
            int rot = HelperMonkey.SafeFetch(i, rots);
            itemModels[i] = itmToDraw == null
                ? new GameObject(i.ToString()).transform : itmToDraw.DrawOnSurface(inUI, rot, i);
            itemModels[i].SetParent(p, false);
            itemModels[i].localPosition = itm.surfaceProperties.hooks[i];

            // delete the display dot if there's an item there
            bool isEmpty = itmToDraw == null;
            // For hook 2 this looks up "surface (2)"; that marker stays visible only while its
            // hook is empty.
            Transform display = surface.transform.Find("surface ([i])".Replace("[i]", i.ToString()));
            if (display != null) {
                display.gameObject.SetActive(isEmpty);
            }

            // grey out if the item is in use
            if (pwi != null && itmToDraw != null && pwi.ItemUsed(i)) {
                Material mat = GraphicsLibrary.Get().transparentSwatch;
                if (itmToDraw.replacementTexture != null) {
                    mat = Instantiate(mat);
                    mat.mainTexture = itmToDraw.replacementTexture;
                }
                itemModels[i].GetComponentInChildren<MeshRenderer>().material = mat;
            }
        }

        return itemModels;
    }

    // ------------
    // energy
    // ------------
    EnergyMeter energyMeter { get { return EnergyMeter.ModularInstance(transform.Find("forEnergy"), energyMeterPrefab); } }
    internal void ShowEnergy() {
        energyMeter.Modular_DoDisplay(true, 3f);
    }
    public GameObject energyMeterPrefab;

    // --------------
    // interactions
    // --------------

    public bool ItemIsUsed(int index){
        // Returns false when itemsUsed is null or too short to hold this index.
        return _pwi.itemsUsed != null && _pwi.itemsUsed.Length > index && _pwi.itemsUsed[index];
    }

    /// <summary>
    /// Vertical surfaces always face Right; otherwise the per-hook direction is used when one is
    /// given for this index, else Up.
    /// </summary>
    public PlaceableItem.SurfaceUIDirections HookUIDirection(int index){
        if (properties.vertical) return PlaceableItem.SurfaceUIDirections.Right;
        if (properties.hookDirection != null && properties.hookDirection.Length > index) return properties.hookDirection[index];
        return PlaceableItem.SurfaceUIDirections.Up;
    }

    public void RenderSlot(int index, Transform root){
        // Z rotation of the slot's line: Up 0, Right -90, Down 180, Left 90 degrees.
        float lineAngle = 0;
        switch (HookUIDirection(index)){
            case PlaceableItem.SurfaceUIDirections.Right:
                lineAngle = -90;
                break;
            case PlaceableItem.SurfaceUIDirections.Down:
                lineAngle = 180;
                break;
            case PlaceableItem.SurfaceUIDirections.Left:
                lineAngle = 90;
                break;
        }
        root.Find("line").localEulerAngles = new Vector3(0, 0, lineAngle);
        // An empty slot shows the circle and a filled slot shows the item sprite; the greyed-out
        // overlay marks an item in use.
        bool isEmpty = _pwi.contents.itms[index].IsEmpty();
        root.Find("btn/sprite").gameObject.SetActive(!isEmpty);
        root.Find("btn/circle").gameObject.SetActive(isEmpty);
        root.Find("btn/greyedOut").gameObject.SetActive(ItemIsUsed(index));

        // load sprite
        if (!isEmpty){
            Image im = root.Find("btn/sprite").GetComponent<Image>();
            CollectableItem itm = _pwi.contents.itms[index].template;
            im.sprite = itm.Sprite;
        }

        // Only shop displays with an item show a price, taken from ShopBasePrice for that item's
        // template.
        bool showingGummies = isShopDisplay && !isEmpty;
        root.Find("gummyCost").gameObject.SetActive(showingGummies);
        if (showingGummies) {
            root.Find("gummyCost/txt").GetComponent<TMP_Text>().text = ManagerSingleton<PlayerShopManager>.I().ShopBasePrice(_pwi.contents.itms[index].template).ToString() ?? "";
        }

        ToolTippableUI tt = root.GetComponentInChildren<ToolTippableUI>();
        // Empty slots offer "choose"; filled slots offer "take" on A and "rotate" on X.
        tt.aButton = isEmpty ? chooseTooltip : takeTooltip;
        tt.xButton = isEmpty ? "" : rotateTooltip;
    }

    /// <summary>
    /// An in-use slot only shows an error tip. An empty slot opens the inventory picker, and a
    /// filled slot returns its one item to the player.
    /// </summary>
    public void ConfirmSlot(int index, Transform root){
        // still using item?
        if (ItemIsUsed(index)){
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(customerAlreadyPurchasing, -1, false, true, true);
            return;
        }

        // Set before OpenList because the picker's SubmitFigurine callback fills whichever slot
        // this names when it fires later.
        selectedSlot = index;
        if (_pwi.contents.itms[index].IsEmpty()){ // is empty: put an item here
            OpenList();
        } else { // has an item: remove the item
            InventoryManager.PlayerInv().Add(_pwi.contents.itms[index].template, 1);
            // Setting amt to 0 is what empties the cell; the template itself is not cleared here.
            _pwi.contents.itms[index].amt = 0;
            Refresh();

            if(isShopDisplay) {
                ManagerSingleton<PlayerShopManager>.I().UpdateShopInventory();
            }
        }

        SelectSlot(index, root);
    }

    void OpenList() {
        // GetPanel is called first so UI_FilteredInventoryList.instance exists before its
        // callbacks and options are set.
        ManagerSingleton<UIManager>.I().GetPanel<UI_FilteredInventoryList>();
        UI_FilteredInventoryList.instance.action += SubmitFigurine;
        UI_FilteredInventoryList.instance.singleItemsOnly = true;
        UI_FilteredInventoryList.instance.disableFilter += CantBePlaced;

        UI_FilteredInventoryList.instance.Init(Figurines, displayAnItemHeader, UI_Processor.addTooltip, isShopDisplay, -518.13f);
    }

    /// <summary>
    /// Accepts every item; which items are disabled is decided by CantBePlaced through
    /// disableFilter.
    /// </summary>
    bool Figurines(CollectableItem itm) {
        return true;
    }

    /// <summary>
    /// True means the item is disabled in the picker. Shop displays disable anything
    /// PlayerShopLibrary does not allow; other surfaces disable anything whose exact type is not
    /// FigurineItem and that lacks the canBeShelved tag.
    /// </summary>
    bool CantBePlaced(CollectableItem itm) {
        return isShopDisplay ? !PlayerShopLibrary.IsAllowedItem(itm) : itm.GetType() != typeof(FigurineItem) && !itm.IsTaggedAs(ItemTag.canBeShelved);
    }

    /// <summary>
    /// Puts one of the chosen item into selectedSlot and consumes one from the source cell; the
    /// amount argument is not used.
    /// </summary>
    void SubmitFigurine(InventoryCell cell, int amount){
        _pwi.contents.itms[selectedSlot].SetItemAndQuantity(cell.template, 1);
        cell.ConsumeOne();
        Refresh();

        if(isShopDisplay) {
            ManagerSingleton<PlayerShopManager>.I().UpdateShopInventory();
        }
    }

    /// <summary>
    /// Refreshes the world furniture first, then redraws the UI surface, then rebuilds the slot
    /// list so its sprites match the new contents.
    /// </summary>
    void Refresh(){
        _pwi.interactor.RefreshSurface();
        DrawSurface();
        slotsList.FillList(properties.hooks.Length);
    }

    public void SelectSlot(int index, Transform root){
        bool isEmpty = _pwi.contents.itms[index].IsEmpty();
        selectedSlot = index;
    }

    /// <summary>
    /// Does nothing until hooks are drawn and the list has one entry per hook. Each hook's world
    /// position is projected by the UI camera to screen pixels, divided by the canvas scale factor,
    /// then offset. For example, screen (960, 540) with scale 2 gives (480, 270); Up with an offset
    /// of 300 gives (480, 570).
    /// </summary>
    public void DrawSlotsNearHooks(){
        if (hooks == null) return;
        if (slotsList.uiList.items.Length != hooks.Length) return;


        for (int i = 0; i < hooks.Length; ++i){
            if (hooks[i] == null) continue;
            Vector3 vec = ScreenPosition(hooks[i].position, ManagerSingleton<UIManager>.I().UICam());
            vec = vec / canvas.scaleFactor;
            Vector2 dif = Vector2.zero;
            switch (HookUIDirection(i)){
                case PlaceableItem.SurfaceUIDirections.Up:
                    dif = new Vector2(0, uiSpotOffset); break;
                case PlaceableItem.SurfaceUIDirections.Right:
                    dif = new Vector2(uiSpotOffset, 0); break;
                case PlaceableItem.SurfaceUIDirections.Down:
                    dif = new Vector2(0, -uiSpotOffset); break;
                case PlaceableItem.SurfaceUIDirections.Left:
                    dif = new Vector2(-uiSpotOffset, 0); break;
            }

            ((RectTransform)slotsList.uiList.items[i].transform).anchoredPosition = new Vector2(vec.x, vec.y) + dif;
        }
    }

    Vector3 ScreenPosition(Vector3 worldPosition, Camera cam) {
        // With no UI camera every slot is placed at the origin plus its offset.
        if (!cam) return Vector3.zero;
        return cam.WorldToScreenPoint(worldPosition);
    }

    void RotateSlot(int index, Transform root) {
        RotateObject(1, index);
    }

    /// <summary>
    /// Finds the first child of the model under hook "slot"; if there is none, it logs and returns.
    /// The selected slot's rotation count then changes by dir, and the model tweens over 0.3 s of
    /// unscaled time to 90 degrees times that count around Y. The count is not wrapped, so 5 gives
    /// 450 degrees, which looks the same as 90.
    /// </summary>
    void RotateObject(int dir, int slot) {
        Transform t = null;
        try { t = mshR.GetRendereredMesh().transform.Find("surfaceHooksParent").GetChild(slot).GetChild(0); } catch { Debug.Log("no shelf item here"); return; }
        if (t == null) return;

        _pwi.surfaceItemRotations[selectedSlot] += dir;
        t.ZKlocalRotationTo(Quaternion.Euler(0, 90 * _pwi.surfaceItemRotations[selectedSlot], 0), 0.3f).setIsTimeScaleIndependent().start();
        // The world copy of the furniture is refreshed so it shows the new rotation too.
        _pwi.interactor.RefreshSurface();
    }

    // -----------
    // input
    // -----------

    public void Update() {

        if (ManagerSingleton<UIManager>.I().highestModal != this) return;

        DrawSlotsNearHooks();

        InputController.GetInputObjects(out InputController inputController, out Rewired.Player playerInput);
        if (ManagerSingleton<UIManager>.I().highestModal == this) {
            // Cancel starts closing and ContextBtn3 clears every slot it can.
            if (inputController.CancelBtn(playerInput)) BeginClose();
            if (inputController.ContextBtn3(playerInput)) RemoveAllItems();
        }
        // Once BeginClose has started, no rotation input is handled.
        if (closing) return;
        if (ManagerSingleton<UIManager>.I().highestModal != this) return;
        if (selectedSlot == -1) return;

        if (inputController.DecorateBtn(playerInput)) {
            RotateObject(1, selectedSlot);
        }
    }

    /// <summary>
    /// Each filled cell not in use goes back to the player inventory and is emptied; cells in use
    /// keep their items.
    /// </summary>
    public void RemoveAllItems(){
        for (int i = 0; i < _pwi.contents.itms.Count; i++){
            if (ItemIsUsed(i)) continue;
            if (_pwi.contents.itms[i].IsEmpty()) continue;
            InventoryManager.PlayerInv().Add(_pwi.contents.itms[i].template, 1);
            _pwi.contents.itms[i].amt = 0;
        }

        Refresh();

        if(isShopDisplay){
            ManagerSingleton<PlayerShopManager>.I().UpdateShopInventory();
        }
    }
}
