/*
 * Drives the panel for one processing furniture tile. Init binds the panel to that tile, fills the
 * recipe list from the furniture's recipe group, and draws the input, output, ooblet and warning
 * through Refresh. Clicks on the input, output and ooblet slots move items between the player
 * inventory and the processor's input and output slots, or assign or remove one ooblet, and then
 * call Refresh. While this panel is the top modal, Update draws the ooblet, closes on cancel and
 * fills the progress meter. The static texts must be set by LocalizeStrings before use. Init turns
 * on GameManager ticking under modals, and OnPanelIsDestroyed turns it off.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_Processor : UI_Panel , IRecordInstance
{
    /// <summary>
    /// Set by RecordInstance so that RefreshIfInstanced can redraw the open panel from static code.
    /// </summary>
    public static UI_Processor instance;
    /// <summary>
    /// The furniture whose input, output and ooblet slots this panel reads and writes. It is null
    /// until Init runs.
    /// </summary>
    private TileStuff.TileObject_Furniture processor;
    public Image inputSprite;
    public Image outputSprite;
    public TMP_Text inputAmt;
    public TMP_Text outputAmt;
    public UI_LinearMeter meter;
    public GameObject oobletBtnGrp;
    public TMP_Text oobletName;
    public Transform oobletHook;
    public TMP_Text input; 
    public TMP_Text output; 
    public ContainedText warning; 
    public ContainedText header; 

    public ListBehaviourHandler recipeList;

    /// <summary>
    /// The material and tint applied to recipe icons whose recipe is not unlocked.
    /// </summary>
    public Material unlearnedShader;
    public Color unlearnedColor;

    /// <summary>
    /// These texts stay null until LocalizeStrings runs. The ones containing {0} are filled through
    /// ToString(argument) in Refresh.
    /// </summary>
    private static TextObject noRecipes;
    private static TextObject noRecipe;
    private static TextObject noIngredients;
    private static TextObject unknownRecipe;
    private static TextObject oobletAlready;
    private static TextObject selectOoblet;
    private static TextObject chooseOoblet;
    private static TextObject removeOoblet;
    private static TextObject crunchsterVerb;
    private static TextObject swooshlerVerb;
    private static TextObject chooseAnOobletToOperate;
    private static TextObject chooseAnIngredientToVerb;
    private static TextObject chooseIngredientToProcess;
    public static TextObject fullPockets;
    public static TextObject addTooltip;
    
    public void RecordInstance() 
    {
        instance = this;
    }

    public static void LocalizeStrings() 
    {
        string TRANSLATION_ID = "UI_Processor";
        noRecipe = TextObject.QuickObj("You don't have the recipe for this yet!", TRANSLATION_ID);
        noRecipes = TextObject.QuickObj("You don't have any recipes for this yet!", TRANSLATION_ID);
        noIngredients = TextObject.QuickObj("You have no ingredients which can be used in this", TRANSLATION_ID);
        unknownRecipe = TextObject.QuickObj("Unknown recipe", TRANSLATION_ID);
        fullPockets = TextObject.QuickObj("Your pockets are full!", TRANSLATION_ID);
        oobletAlready = TextObject.QuickObj("this ooblet is already doing something", TRANSLATION_ID);
        selectOoblet = TextObject.QuickObj("select ooblet", TRANSLATION_ID);
        chooseOoblet = TextObject.QuickObj("choose ooblet", TRANSLATION_ID);
        removeOoblet = TextObject.QuickObj("remove ooblet", TRANSLATION_ID);
        crunchsterVerb = TextObject.QuickObj("crunch", TRANSLATION_ID);
        swooshlerVerb = TextObject.QuickObj("swoosh", TRANSLATION_ID);
        chooseAnOobletToOperate = TextObject.QuickObj("Choose an ooblet to operate the {0}", TRANSLATION_ID);
        chooseAnIngredientToVerb = TextObject.Create(TRANSLATION_ID + "/chooseAnIngredientToVerb", "Choose an ingredient to {0}");
        chooseIngredientToProcess = TextObject.Create(TRANSLATION_ID + "/chooseAnIngredientToProcess", "Choose an ingredient to process:");
        addTooltip = TextObject.QuickObj("Add", TRANSLATION_ID);
    }

    public void Init(TileStuff.TileObject_Furniture pwi2) 
    {
        GameManager.forceAllowTickDespiteModal = true;                              // force allow GameManager ticks (for processors or whatever)
        // This must be set before FillList. RecipesForThis returns an empty array while processor
        // is null, which would give a list with no rows.
        processor = pwi2;
        header.SetText(pwi2.item.DisplayName());
        // The render delegate is attached before FillList is given the row count, so it is in
        // place when the rows are filled.
        recipeList.renderDelegate += RenderRecipe;
        recipeList.FillList(RecipesForThis().Length);
        recipeList.mouseEnterDelegate += HoverRecipe;
        Refresh();
    }

    /// <summary>
    /// An unlocked recipe shows its first input item's name as a tip, and a locked one shows the
    /// unknown-recipe text. Any exception, such as an index outside the array, is swallowed.
    /// </summary>
    private void HoverRecipe(int index, Transform root) 
    {
        try 
        {
            var recipe = RecipesForThis()[index];
            var unlocked = recipe.IsUnlocked();
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().NonError(unlocked ? recipe.inItems[0].itm.DisplayName() : unknownRecipe.ToString());
        } 
        catch 
        {

        }
    }

    /// <summary>
    /// Unlocked rows get a null material and a white tint, and locked rows get unlearnedShader and
    /// unlearnedColor. Both branches write both values, so a reused row never keeps the other
    /// state's look. On any exception the sprite is cleared.
    /// </summary>
    private void RenderRecipe(int index, Transform root) 
    {
        try 
        {
            var unlocked = RecipesForThis()[index].IsUnlocked();
            var image = root.Find("sprite").GetComponent<Image>();
            image.material = unlocked ? null : unlearnedShader;
            image.color = unlocked ? Color.white : unlearnedColor;
            image.sprite = RecipesForThis()[index].inItems[0].Sprite();
        }
        catch 
        {
            root.Find("sprite").GetComponent<Image>().sprite = null;
        }
    }

    public static void RefreshIfInstanced() 
    {
        if (instance != null) { instance.Refresh(); }
    }

    private void Refresh() 
    {
        processor.RefreshWorld();
        bool isNotEmpty = !processor.InputEmpty();
        bool isEmpty = processor.OutputEmpty();
        // isNotEmpty means input is present, and isEmpty means output is empty. With input but no
        // output, DrawOutput(true, false) shows the predicted output greyed out with its amount
        // hidden.
        bool displayOutput = isNotEmpty || !isEmpty;
        DrawOutput(displayOutput, !isEmpty);
        DrawInput(isNotEmpty);
        
        // Ooblet stuff //
        var oobz = processor.oobcoop_assignedOoblets;
        // Only the first assigned ooblet (index 0) counts for the button tooltip, the name and the
        // warning.
        var oob = HelperMonkey.SafeFetch<OobletStats>(0, oobz);
        bool oobNull = oob == null;
        oobletBtnGrp.GetComponentInChildren<ToolTippableUI>().aButton = oobNull ? chooseOoblet.ToString() : removeOoblet.ToString();
        oobletName.transform.parent.GetComponent<ContainedText>().text = oobNull ? "" : oob.NickName;

        // The warning is hidden only when there is both an ingredient and an ooblet.
        bool hasOobAndInput = isNotEmpty && !oobNull;
        warning.gameObject.SetActive(!hasOobAndInput);
        string furnitureName = processor.item.DisplayName();
        // This placeholder stays as the verb for any recipe group other than crunchster or
        // swooshler.
        string verb = "doobydoo";
        switch (processor.item.recipeGroup)
        {
            case Items.RecipeGroup.crunchster:
                verb = crunchsterVerb.ToString();
            break;
            case Items.RecipeGroup.swooshler:
                verb = swooshlerVerb.ToString();
            break;
        }
        if (!hasOobAndInput) 
        {
            if (oobNull) warning.SetText(chooseAnOobletToOperate.ToString(furnitureName));
            // When both the ooblet and the ingredient are missing, this second SetText overwrites
            // the first, so the ingredient message is the one shown.
            if (!isNotEmpty) warning.SetText(chooseAnIngredientToVerb.ToString(verb));
        }
        
    }

    private void DrawInput(bool notNull) 
    {
        inputSprite.gameObject.SetActive(notNull);
        inputAmt.transform.parent.gameObject.SetActive(notNull);
        // The name is cleared before the early return, so no stale item name remains once the
        // input slot empties.
        input.text = "";
        
        if (!notNull) { return; }

        input.text = processor.processor_inputItems.itm.DisplayName();
        inputSprite.sprite = processor.processor_inputItems.itm.sprite;
        inputAmt.text = processor.processor_inputItems.amount.ToString();
    }

    /// <summary>
    /// known controls the output sprite and name, while notNull controls the amount. A predicted
    /// but not yet produced output is drawn greyed out, with no amount.
    /// </summary>
    private void DrawOutput(bool known, bool notNull) 
    {
        bool isEmpty = !notNull;
        outputSprite.gameObject.SetActive(known);
        outputAmt.transform.parent.gameObject.SetActive(notNull);
        output.text = "";

        if (!known) { return; }

        var itm = OutputOf(processor);

        output.text = itm.DisplayName();
        outputSprite.sprite = itm.sprite;
        GraphicsLibrary.GreyOut(outputSprite.gameObject, isEmpty, true);
        if (notNull) { outputAmt.text = processor.processor_outputItems.amount.ToString(); }
    }

    /// <summary>
    /// The actual stored output takes precedence. If there is none, an empty input gives null, and
    /// otherwise the result is the output item of the recipe for the current input.
    /// </summary>
    public static CollectableItem OutputOf(TileStuff.TileObject_Furniture processor) 
    {
        if (!processor.OutputEmpty()) { return processor.processor_outputItems.itm; }
        
        if (processor.InputEmpty()) { return null; }

        return ItemLibrary.GetProcessorRecipeForItem(processor.processor_inputItems.itm).outItem.itm;
    }

    public override void OnPanelIsDestroyed() 
    {
        GameManager.forceAllowTickDespiteModal = false;
    }

    private void Update() 
    {
        // Input handling and the meter run only when the panel is neither opening nor closing and
        // is the highest modal.
        if (closing || opening || ManagerSingleton<UIManager>.I().highestModal != this) { return; }
        DrawOoblet();
        InputController.GetInputObjects(out InputController ic, out Rewired.Player rwi);
        // BeginClose does not return, so the meter is still updated on the frame cancel is
        // pressed.
        if (ic.CancelBtn(rwi)) { BeginClose(); }

        if (IsProcessing()) 
        {
            // While input is present, progress is shown out of 1. Otherwise the meter snaps to 0
            // without animating.
            meter.SetValues(processor.processor_progress, 1f);
            return;
        }
        
        meter.HardSet(0f, 1f);
    }

    private bool IsProcessing() 
    {
        return !processor.InputEmpty();
    }

    private void DrawOoblet() 
    {
        var oob = HelperMonkey.SafeFetch<OobletStats>(0, processor.oobcoop_assignedOoblets);
        if (oob == null) { return; }
        oob.UIOoblet(0, false).BeDrawn(oobletHook);
    }

    public void ClickInput() 
    {
        // An empty input slot opens the filtered inventory if any item passes
        // ItemCouldBeProcessableByThis; otherwise a no-ingredients tip is shown. Both paths return
        // before Refresh.
        if (processor.InputEmpty()) 
        {
            if (UI_FilteredInventoryList.FilterHasResults(ItemCouldBeProcessableByThis)) 
            {
                // The returned panel is not kept. The lines below work through
                // UI_FilteredInventoryList.instance.
                ManagerSingleton<UIManager>.I().GetPanel<UI_FilteredInventoryList>();
                UI_FilteredInventoryList.instance.disabledAction += DisableAction;
                // Picking an enabled item goes to SubmitThisIngredient. Picking a disabled item
                // (one with a locked recipe) goes to DisableAction, which shows the no-recipe tip.
                UI_FilteredInventoryList.instance.action += SubmitThisIngredient;
                UI_FilteredInventoryList.instance.disableFilter += Disable;
                UI_FilteredInventoryList.instance.Init(ItemCouldBeProcessableByThis, chooseIngredientToProcess.ToString(), addTooltip.ToString(), false, -631.96f);
                return;
            }
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(noIngredients.ToString(), -1, false, true, true);
            return;
        } 
        else if (!TryToTake(processor.processor_inputItems)) 
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(fullPockets.ToString(), -1, false, true, true);
        } else {
            // This is reached only after TryToTake has already cleared the input slot.
            processor.CancelProcess();
        }
        Refresh();
    }

    /// <summary>
    /// Used as the list's disable filter. It greys out items whose processor recipe is locked and
    /// shows no message.
    /// </summary>
    private bool Disable(CollectableItem itm) 
    {
        return ItemDisabled(itm, false);
    }

    private bool ItemDisabled(CollectableItem itm, bool displayMsg) 
    {
        if (!ItemLibrary.GetProcessorRecipeForItem(itm).IsUnlocked()) 
        {
            if (displayMsg) { ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(noRecipe.ToString(), -1, false, true, true); }
            return true;
        }
        return false;
    }

    private void DisableAction(InventoryCell cell, int amount) 
    {
        // The cell and its template are checked before use, because ItemDisabled looks up a recipe
        // for the template.
        if (cell != null && cell.template != null) 
        {
            ItemDisabled(cell.template, true);
        }
    }

    public CraftingRecipe[] RecipesForThis() 
    {
        if (processor != null && processor.item != null) 
        {
            return ItemLibrary.Get().GetRecipeGroup(processor.item.recipeGroup);
        }
        // With no processor or no furniture item, the recipe list gets zero rows.
        return new CraftingRecipe[0];
    }

    private bool HasKnownRecipes() 
    {
        if (processor != null && processor.item != null) 
        {
            foreach (var r in ItemLibrary.Get().GetRecipeGroup(processor.item.recipeGroup)) 
            {
                if (r.IsUnlocked()) { return true; }
            }
        }
        return false;
    }

    /// <summary>
    /// An item qualifies only if it has a processor recipe and that exact recipe belongs to this
    /// furniture's recipe group. An item whose recipe sits in another group is rejected.
    /// </summary>
    private bool ItemCouldBeProcessableByThis(CollectableItem itm) 
    {
        if (processor != null && processor.item != null) 
        {
            var recipe = ItemLibrary.GetProcessorRecipeForItem(itm);
            if (recipe == null) { return false; }
            return HelperMonkey.ArrayContains<CraftingRecipe>(ItemLibrary.Get().GetRecipeGroup(processor.item.recipeGroup), recipe);
        }
        return false;
    }

    public void ClickOutput() 
    {
        if (!processor.OutputEmpty())
        {
            bool success = TryToTake(processor.processor_outputItems);
            // Refresh runs before the error tip, so the panel reflects the slot either way.
            Refresh();
            if (!success) ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(fullPockets.ToString(), -1, false, true, true);
        }
    }

    public void SubmitOoblet() 
    {
        // With no ooblet assigned, the ooblet list opens with SubmitThisOoblet as its callback.
        // Otherwise the ooblet in slot 0 is taken out of the processor.
        if (processor.oobcoop_assignedOoblets == null || processor.oobcoop_assignedOoblets.Length == 0)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_GenericOobletList>().Init(selectOoblet.ToString(), SubmitThisOoblet, null);
        } 
        else 
        {
            UI_OobCoopUI.TakeOobletOutOfCoopOrProcessor(0, ItemTag.processor, processor);
        }
        Refresh();
    }

    /// <summary>
    /// Only atHome or following counts as idle; every other status is busy and plays the refusal sound and
    /// tip here, so callers just return.
    /// </summary>
    public static bool BusyOoblet(OobletStats oob) 
    {
        bool busy = true;
        switch (oob.status)
        {
            case OobletStats.Status.atHome:
            case OobletStats.Status.following:
            busy = false;
            break;
        }
        if (busy)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(oobletAlready.ToString(), -1, false, true, true);
            ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().cannotRemoveItemSound);
        }
        return busy;
    }

    /// <summary>
    /// Builds a new TextObject on every read rather than a cached static one.
    /// </summary>
    public static TextObject cantUseOobmobile 
    {
        get { 
            return TextObject.Create("UI_misc/oobmobilesCantBeUsed", "Oobmobiles can't be used here, so it has been moved to your inventory"); 
        }
    }

    private void SubmitThisOoblet(OobletStats oob) 
    {
        if (BusyOoblet(oob)) { return; }
        for (int i = 0; i < oob.accessories.Count; i++) 
        {
            OobletAccessory acc = oob.accessories[i];
            // A car accessory is moved from the ooblet's accessories to the player inventory, with
            // an info dialog, before the ooblet starts working.
            if (acc.type == OobletAccessory.AccessoryType.car)
            {
                // bs so the oobmobile doesn't vanish
                ManagerSingleton<UIManager>.I().GetPanel<UI_InfoDialog>(null, 1).ShowText((string)cantUseOobmobile, true, 700f);
                oob.accessories.RemoveAt(i);
                ManagerSingleton<InventoryManager>.I().playerInventory.Add(acc);
            }
        }
        // The status is written before RefreshBehaviour runs. workingAtProcessor is neither atHome
        // nor following, so BusyOoblet now rejects this ooblet from other assignments.
        oob.status = OobletStats.Status.workingAtProcessor;
        oob.RefreshBehaviour();                            // set status to working at processor
        // A new one-element array replaces whatever was assigned before, keeping exactly one
        // ooblet in the processor.
        processor.oobcoop_assignedOoblets = new OobletStats[] { oob };     // assign to processor
        Refresh();                                         // refresh the UI 
        UI_GenericOobletList.instance.BeginClose();        // close list of ooblets
    }

    private bool TryToTake(ItemLibrary.ItemAndAmount items) 
    {
        // This is all or nothing: nothing is taken unless the slot holds at least one item and
        // CanAcceptItem accepts the full amount.
        if (items != null && items.amount >= 1 && items.itm != null && InventoryManager.PlayerInv().CanAcceptItem(items.itm, items.amount)) 
        {
            InventoryManager.PlayerInv().Add(items.itm, items.amount);
            // ItemAndAmount is a reference type, as the null check shows, so clearing it here
            // empties the processor's own slot.
            items.itm = null;
            items.amount = 0;
            return true;
        }
        return false;
    }

    public void SubmitThisIngredient(InventoryCell cell, int amount) 
    {
        // Output that differs from what the new ingredient would produce is dropped. For example,
        // 3 of item X with a new ingredient making Y spawns the 3 X half a unit above the
        // interactor and clears the slot. Matching output is left in place.
        if (!processor.OutputEmpty()) // if there's any contained output, spit it onto the ground as an explosion
        {
            var desired = ItemLibrary.GetProcessorRecipeForItem(cell.template).outItem.itm;      // get the output of the cell in context

            if (processor.processor_outputItems.itm != desired)
            {
                Vector3 pos = processor.interactor.transform.position;      // hacky change of "spawn position" of derived processor item
                PickupSpawner.I().ItemExplosion_New(processor.processor_outputItems.itm, processor.processor_outputItems.amount, pos + Vector3.up * .5f, 0.55f, processor.scene);
                processor.processor_outputItems = new ItemLibrary.ItemAndAmount(null, 0);              // erase output 
            }
        }
        if (processor.InputEmpty())
        {
            // The whole chosen amount moves into the input, and the same amount is consumed from
            // the inventory cell.
            processor.processor_inputItems = new ItemLibrary.ItemAndAmount(cell.template, amount);
            cell.ConsumeAmt(amount);
        } 
        else 
        {
            // An already filled input only shows this error tip. The cell is left untouched.
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init("<color=red>error??</color>", -1, false, true, true);
        }
        Refresh();
    }
}
