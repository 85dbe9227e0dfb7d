/*
 * Runs the crafting panel of an oven-like machine: it lists a recipe group, checks ingredients
 * against the player's inventory or every container in the scene, and crafts one recipe at a time.
 * One of the two Init overloads loads and sorts the recipes, then the parameterless Init hooks the
 * list delegates and fills the list. Ingredient counts come from InventoriesCombined, whose cached
 * result must be cleared whenever inventories change. A submit consumes the ingredients, runs the
 * machine animation coroutine, then hands out the outputs one by one. The crafting flag blocks
 * submits, the container toggle and cancel input until the animation ends.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Items;
using System.Collections;
using System.Collections.Generic;
using TileStuff;
using Stats;

public class UI_Oven : UI_Panel, IRecordInstance
{
    public static UI_Oven instance;
    /// <summary>
    /// Recipe the describer shows; null until a row is selected, which makes RefreshDescriber do
    /// nothing.
    /// </summary>
    public CraftingRecipe selectedRecipe;
    public ListBehaviourHandler craftableItems_lbh;
    public UI_NewItemDescriber itemDescriber;
    public UI_LinearMeter craftingMeter;

    float timeHeld;

    public Transform infoboxHelper;
    public CanvasGroup listCanvasGroup;

    public ContainedText ovenName;
    CollectableItem oven;
    StayOnScreenElement mSos;

    /// <summary>
    /// Recipes of the current group, unlocked ones first; list indices refer to this list.
    /// </summary>
    List<CraftingRecipe> recipes;
    public static TextObjectArray recDontKnow;
    public static TextObject recIngredientsMissing;

    public void RecordInstance()
    {
        instance = this;
    }

    /// <summary>
    /// Text in this panel is scaled up by 1.3.
    /// </summary>
    public override float fontSizeScale
    {
        get
        {
            return 1.3f;
        }
    }

    void Awake()
    {
        mSos = GetComponent<StayOnScreenElement>();
    }

    /// <summary>
    /// Furniture entry point: stores the item, titles the panel, loads its recipe group and takes
    /// the OvenMachine from the interactor before the shared Init.
    /// </summary>
    public void Init(TileObject_Furniture pwi)
    {
        PlayerAnimator.sleepinessAllowed = false;
        oven = pwi.item;
        ovenName.SetText(pwi.item.DisplayName());
        GetRecipes(pwi.item.recipeGroup);                                

        machineInWorld = pwi.interactor.GetComponent<OvenMachine>();
        Init();
    }

    /// <summary>
    /// Sort keys keep library order within each group and push locked recipes after unlocked ones;
    /// e.g. A locked, B and C unlocked give keys 1000, 1, 2 and order B, C, A. Keys are unique, so
    /// the sort result is fixed.
    /// </summary>
    void GetRecipes(RecipeGroup recipeGroup)
    {
        CraftingRecipe.DayOneAutoUnlock();
        recipes = HelperMonkey.ArrayToList(ItemLibrary.Get().GetRecipeGroup(recipeGroup));
        for (int i = 0; i < recipes.Count; i++)
        {
            recipes[i].sortHelper = i;
            if (!recipes[i].IsUnlocked())
            {
                recipes[i].sortHelper += 1000;
            }
        }

        recipes.Sort((x, y) => x.sortHelper.CompareTo(y.sortHelper));
    }

    /// <summary>
    /// Requires machineInWorld and recipes to be set by one of the Init overloads first.
    /// </summary>
    public void Init()
    {
        Begin();

        checkmark.SetActive(ManagerSingleton<InventoryManager>.I().includeContainers);

        itemDescriber.gameObject.SetActive(false);
        craftableItems_lbh.renderDelegate += RenderRecipeListItem;
        craftableItems_lbh.selectDelegate += SelectRecipeListItem;
        craftableItems_lbh.submitDelegate += SubmitRecipeListItem;
        craftableItems_lbh.FillList(recipes.Count);
    }

    /// <summary>
    /// Builds the static localised messages; recIngredientsMissing is shown when a submit finds
    /// nothing makeable.
    /// </summary>
    public static void LocalizeStrings()
    {
        recDontKnow = TextObject.CreateArray("UI_Oven/recDontKnow",
            new string[]
            {
                "You don't know this recipe, find it in the world first!",
                "You don't know this recipe yet, assemble more recipe pieces first!",
                "You don't know this recipe yet, unlock in the wishy well first!",
                "You don't know this recipe yet, win it in a dance barn tournament!",
            });


        recIngredientsMissing = TextObject.Create("UI_Oven/recIngredientsMissing", "You don't have the ingredients!");
    }

    /// <summary>
    /// Ignored while crafting; a locked recipe shows its locked message for a couple of seconds,
    /// and a recipe with zero makeable shows the ingredients message.
    /// </summary>
    void SubmitRecipeListItem(int index, Transform root)
    {
        if (crafting)
        {
            return;
        }

        if (!recipes[index].IsUnlocked())
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init_CenterOfScreen(ItemLibrary.RecipeLockedMessage(recipes[index]), true, 2);
            return;
        }

        if(recipes[index].HowManyCanIMake(InventoriesCombined())<=0)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init_CenterOfScreen(recIngredientsMissing.ToString(), false, -1);
            return;
        }
        CraftItem_Begin(recipes[index], index);
    }

    /// <summary>
    /// Not serialized by Unity; null means the next call rebuilds it.
    /// </summary>
    [System.NonSerialized]
    InventoryContainer inventories_cached;
    /// <summary>
    /// With containers included, the result is a new container holding the summed contents of the
    /// player and scene containers, used only for counting. Consumption goes through
    /// GetInventoriesInThisScene, so the real containers are the ones emptied.
    /// </summary>
    public InventoryContainer InventoriesCombined()
    {
        if (inventories_cached != null)
        {
            return inventories_cached;
        }

        if (ManagerSingleton<InventoryManager>.I().includeContainers)
        {
            inventories_cached = CombineContainersInThisScene(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn());
        }
        else
        {
            inventories_cached = InventoryManager.PlayerInv();
        }

        return inventories_cached;
    }

    InventoryContainer CombineContainersInThisScene(SceneTag sceneTag)
    {
        InventoryContainer cont = new InventoryContainer();
        List<InventoryContainer> inventories = GetInventoriesInThisScene(sceneTag);

        for (int i = 0; i < inventories.Count; i++)
        {
            CombineInventories(cont, inventories[i]);
        }

        return cont;
    }

    /// <summary>
    /// The player inventory always comes first; scene furniture is added only if it is in this
    /// scene, has contents and an item, and is tagged as a container.
    /// </summary>
    List<InventoryContainer> GetInventoriesInThisScene(SceneTag sceneTag)
    {
        List<InventoryContainer> inventories = new List<InventoryContainer>();

        // player always has an inventory
        inventories.Add(InventoryManager.PlayerInv());

        if (!ManagerSingleton<InventoryManager>.I().includeContainers)
        {
            return inventories;
        }

        if (ManagerSingleton<TileManager>.I().furniture == null)
        {
            return inventories;
        }

        List<TileObject_Furniture> furn = ManagerSingleton<TileManager>.I().furniture;                
        for (int i = 0; i < ManagerSingleton<TileManager>.I().furniture.Count; i++)
        {
            if (furn[i].scene != sceneTag)
            {
                continue;
            }

            if (furn[i].contents == null)
            {
                continue;
            }

            if (furn[i].item == null)
            {
                continue;
            }

            if (!furn[i].item.IsTaggedAs(ItemTag.container))
            {
                continue;
            }

            inventories.Add(ManagerSingleton<TileManager>.I().furniture[i].contents);
        }

        return inventories;
    }

    /// <summary>
    /// Skips null and empty cells and adds each other cell's template and amount, so stacks of one
    /// item from several inventories add up.
    /// </summary>
    void CombineInventories(InventoryContainer addTo, InventoryContainer addThis)
    {
        for (int i = 0; i < addThis.itms.Count; i++)
        {
            if (addThis.itms[i] != null && addThis.itms[i].IsEmpty() == false)
            {
                addTo.Add(addThis.itms[i].template, addThis.itms[i].amt);
            }
        }
    }

    public GameObject nearbyMenu;
    public GameObject checkmark;
    /// <summary>
    /// The flag lives on the InventoryManager, so the choice outlasts this panel; it cannot change
    /// mid-craft.
    /// </summary>
    public void ToggleIncludeNearbyContainers()
    {
        if (crafting)
        {
            return;
        }

        ManagerSingleton<InventoryManager>.I().includeContainers = !ManagerSingleton<InventoryManager>.I().includeContainers;
        checkmark.SetActive(ManagerSingleton<InventoryManager>.I().includeContainers);
        RefreshAll();
    }

    /// <summary>
    /// The cache is cleared first so the list and describer recount ingredients against the current
    /// inventories.
    /// </summary>
    void RefreshAll()
    {
        inventories_cached = null;
        craftableItems_lbh.FillList(recipes.Count);
        RefreshDescriber();
    }

    OvenMachine machineInWorld;
    
    /// <summary>
    /// Static-machine entry point; a fabricuter hides the nearby-containers menu.
    /// </summary>
    public void Init(StaticCraftingMachine machine)
    {
        ovenName.SetText(machine.visualName);
        GetRecipes(machine.recipeGroup);
        machineInWorld = machine.transform.GetComponent<OvenMachine>();
        if (machineInWorld.ovenType == OvenMachine.OvenType.fabricuter)
        {
            nearbyMenu.SetActive(false);
        }

        Init();
    }

    GameObject instancedSpoon;

    bool crafting = false;
    CraftingRecipe currentlyCrafting;
    int lastSelectedIndex = -1;

    /// <summary>
    /// Cancel is read only when the panel is neither closing nor crafting, so a craft cannot be
    /// abandoned halfway.
    /// </summary>
    void Update()
    {
        if (closing)
        {
            return;
        }

        if (crafting)
        {
            return;
        }

        InputController inpc;
        Rewired.Player rp;
        InputController.GetInputObjects(out inpc, out rp);

        if (inpc.CancelBtn(rp))
        {
            End();
        }
    }

    void Begin()
    {
        machineInWorld.Begin();
    }

    /// <summary>
    /// Ends the machine, starts closing and restores player sleepiness.
    /// </summary>
    void End()
    {
        machineInWorld.End();
        BeginClose();
        PlayerAnimator.sleepinessAllowed = true;
    }

    /// <summary>
    /// Ingredients are taken up front from the real inventories, then the cache is cleared so
    /// refreshed counts drop at once.
    /// </summary>
    public void CraftItem_Begin(CraftingRecipe rec, int index)
    {
        currentlyCrafting = rec;
        currentlyCrafting.ConsumeFromContainers(GetInventoriesInThisScene(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn()));
        inventories_cached = null;
        
        crafting = true;
        machineInWorld.craftingProgress = 0;
        RefreshAll();

        StartCoroutine(CraftAnimation(index, rec.outItem.itm.mesh));
    }

    public void CraftItem_End()
    {
        StartCoroutine(GetOutItems());
        RefreshAll();
    }

    /// <summary>
    /// Shows and zeroes the quantity meter on the crafted row, waits for the machine's animation to
    /// fill it, then clears crafting before handing out the outputs.
    /// </summary>
    IEnumerator CraftAnimation(int index, Mesh msh)
    {        
        Transform quantMeter_bg = craftableItems_lbh.uiList.items[index].transform.Find("btn/quantMeter_bg");
        Transform quantMeter = craftableItems_lbh.uiList.items[index].transform.Find("btn/quantMeter");
        quantMeter_bg.gameObject.SetActive(true);
        quantMeter.gameObject.SetActive(true);

        quantMeter.GetComponent<UI_LinearMeter>().HardSet(0);
        yield return StartCoroutine(machineInWorld.CraftAnimation_PT1(msh, quantMeter.GetComponent<UI_LinearMeter>(), quantMeter_bg, quantMeter, currentlyCrafting));
        crafting = false;
        CraftItem_End();
    }

    /// <summary>
    /// Logs the craft statistics, then adds outputs one at a time every 0.25 real seconds,
    /// unaffected by time scale; e.g. an amount of 4 adds four items over about a second.
    /// </summary>
    IEnumerator GetOutItems()
    {
        if(currentlyCrafting.outItem.itm.IsTaggedAs(ItemTag.playerEat))
        {
            ManagerSingleton<Statistics>.I().LogAction(ActionType.craftItem_edible, currentlyCrafting.outItem.amt);
        }
        if(currentlyCrafting.outItem.itm.IsTaggedAs(ItemTag.sprinkler))
        {
            ManagerSingleton<Statistics>.I().LogAction(ActionType.craftItem_sprinkler, currentlyCrafting.outItem.amt);
        }

        ManagerSingleton<Statistics>.I().LogAction_SpecificItem(ActionType.craftItem_specific, currentlyCrafting.outItem.itm, currentlyCrafting.outItem.amt);
            
        // Taken once, so the loop keeps using this recipe even if currentlyCrafting changes during
        // the waits.
        CraftingRecipe rec = currentlyCrafting;
        for (int i = 0; i < rec.outItem.amt; i++)
        {
            InventoryManager.PlayerInventoryGetItem(rec.outItem.itm);
            inventories_cached = null;
            RefreshDescriber();
            yield return new WaitForSecondsRealtime(0.25f);
        }
    }

    public ComparisonInventory comparison;

    public NumberLibrary.ColourPairing c1;
    public NumberLibrary.ColourPairing c2;
    public NumberLibrary.ColourPairing c3;

    /// <summary>
    /// Row state: 0 makeable, -1 missing ingredients, -2 locked. Locked is checked last, so it wins
    /// over missing ingredients; each state maps to one of c1, c2, c3.
    /// </summary>
    void RenderRecipeListItem(int index, Transform root)
    {
        Image btn = root.Find("btn").GetComponent<Image>();
        Image btnBg2 = root.Find("btn/btnBg2").GetComponent<Image>();

        int hMC = recipes[index].HowManyCanIMake(InventoriesCombined());
        int state = 0;
        if (hMC <= 0)
        {
            state = -1;
        }

        if (!recipes[index].IsUnlocked())
        {
            state = -2;
        }

        Image sprite = root.Find("btn/sprite").GetComponent<Image>();
        sprite.sprite = recipes[index].outItem.itm.Sprite;

        // Only makeable rows show the count that can be made; the others are greyed out.
        if (state == 0)
        {
            sprite.material = null;

            root.Find("btn/quant").gameObject.SetActive(true);
            root.Find("btn/quant/txt").GetComponent<TMP_Text>().text = (hMC).ToString();
        }
        else
        {
            sprite.material = GraphicsLibrary.Get().greyedOutUIShader;
            root.Find("btn/quant").gameObject.SetActive(false);
        }

        NumberLibrary.ColourPairing pair = null;
        switch (state)
        {
            case 0: pair = c1; break;
            case -1: pair = c2; break;
            case -2: pair = c3; break;
        }

        btn.color = pair.A;
        btnBg2.color = pair.B;        
    }

    /// <summary>
    /// when we select an item in the item list
    /// </summary>
    void SelectRecipeListItem(int index, Transform root)
    {
        lastSelectedIndex = index;
        
        selectedRecipe = recipes[index];
        RefreshDescriber();

        // The describer moves to the row's height, and its x comes from infoboxHelper.
        RectTransform rectTransform = (RectTransform)itemDescriber.transform;
        rectTransform.position = new Vector3(infoboxHelper.position.x, root.position.y, rectTransform.position.z);
    }

    /// <summary>
    /// Locked recipes hide the describer and skip ingredients and fitting; Fit runs only after
    /// ingredients are rendered.
    /// </summary>
    void RefreshDescriber()
    {
        if (selectedRecipe == null)
        {
            return;
        }

        itemDescriber.RenderGeneric(selectedRecipe.outItem.itm);
        itemDescriber.gameObject.SetActive(selectedRecipe.IsUnlocked());
        if (selectedRecipe.IsUnlocked())
        {
            itemDescriber.RenderIngredients(selectedRecipe);
        }
        else
        {
            return;
        }

        itemDescriber.Fit();
    }


}
