/*
 * Drives the panel for building glimmyglobes at a snowglobe station, with one list entry per
 * recipe showing its name and ingredients, only the entry for the spot being looked at slid
 * onscreen. Pressing confirm checks the recipe. Index 3 builds at once; the others first ask for a
 * figurine through a filtered inventory list and a confirmation dialog. Building runs a coroutine
 * on the SnowglobeInteractor, and ShowTakeButton later switches to the "take" state, where DoTake
 * consumes ingredients, grants the item and may grant an unclaimed reward. A string `state`,
 * changed only through the one-frame SetState_R coroutine, gates input and decides which groups
 * slide in or out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static HelperMonkey;
using static InventoryManager;
using static AudioLibrary;
using static UIManager;
using static AudioManager;
using static InputController;
using static GraphicsLibrary;
using static GameManager;


public class UI_EnclosureDesignB : UI_Panel, IRecordInstance
{
    public static UI_EnclosureDesignB instance;
    public ListBehaviourHandler lbh;
    public int modalIndex;
    public Transform onscreen, offscreen;
    int currentIndex = 0;
    public GameObject craftBtnGrp;

    SnowglobeInteractor interactorSrc;

    public string state = "none";
    public GameObject rewardsGrp;
    int selectedEnclosure = 0;
    public GameObject takeButton;
    public Transform takeButton_on;
    public Transform takeButton_off;
    float inputTimer;
    public GameObject backTooltip;

    /// <summary>
    /// Snaps the take button offscreen, wires the entry renderer and builds four entries, then
    /// snaps the entry at index into view with no animation.
    /// </summary>
    public void Init(int index, SnowglobeInteractor snowglobeInteractor)
    {
        ManagerSingleton<UIManager>.I().SlideSection_Instant(takeButton.transform, takeButton_off, false);
        interactorSrc = snowglobeInteractor;

        lbh.renderDelegate += RenderItem;
        lbh.FillList(4);
        currentIndex = index;
        SlideSections(true);

        SetState("normal");
    }

    public static bool IsSaladIndex(int i) { return i == 3; }

    /// <summary>
    /// Runs only in "normal" state. Remembers the spot in selectedEnclosure because DoTake uses it
    /// later, after the look spot may have changed. Shows an error tip for 3 seconds when the
    /// player inventory lacks the recipe's items.
    /// </summary>
    public void TryMake()
    {
        if (state != "normal") return;
        int index = SnowglobeInteractor.spotLookingAt;
        selectedEnclosure = index;
        CraftingRecipe r = IndexToRecipe(index);

        if (!r.IsMet(PlayerInv()))
        {
            UIManager.I().GetPanel<UI_ErrorTip>().Init((string)TextObject.Create("UI_General/dontHaveItems", "You don't have the items!", ""), 3, true, true, true);
            return;
        }

        if (IsSaladIndex(index))
        {
            MakeItem();
        }
        else
        {
            UIManager.I().GetPanel<UI_FilteredInventoryList>().Init(
            ItemIsFig, (string)TextObject.QuickObj("Choose a figurine to use", "UI_GlimmyGlobe", 20, "", ""), (string)TextObject.Create("UI_Misc/choose", "Choose", ""), false, -631.96f);
            // Subscribed after the list panel exists, so Confirm runs once the player picks an
            // item. Single items only, since exactly one figurine is consumed.
            UI_FilteredInventoryList.instance.action += Confirm;
            UI_FilteredInventoryList.instance.singleItemsOnly = true;
        }
    }

    public void Refresh(int index)
    {
        currentIndex = index;
        SlideSections();

        SetState("normal");
    }

    /// <summary>
    /// Shows only the entry at currentIndex and hides the rest. With hideAll every entry slides
    /// out, as the "take" state needs.
    /// </summary>
    void SlideSections(bool instant = false, bool hideAll = false)
    {
        for (int i = 0; i < lbh.uiList.items.Length; i++)
        {
            if (currentIndex != i || hideAll)
                SlideSection(false, lbh.uiList.items[i].transform, instant);
            else
                SlideSection(true, lbh.uiList.items[i].transform, instant);
        }

    }
    void SlideSection(bool toggle, Transform section, bool instant)
    {
        if (!instant)
        {
            // Set before the slide call so that call picks it up: sliding in uses BackInOut and
            // sliding out uses CubicInOut.
            UIManager.overrideSlideEase = toggle ? (int)Prime31.ZestKit.EaseType.BackInOut : (int)Prime31.ZestKit.EaseType.CubicInOut;
            ManagerSingleton<UIManager>.I().SlideSection(section, toggle ? offscreen : onscreen, toggle ? onscreen : offscreen, toggle, 1f, true);
        }
        else
        {
            ManagerSingleton<UIManager>.I().SlideSection_Instant(section, toggle ? onscreen : offscreen, toggle);
        }
    }

    void Confirm(InventoryCell cell, int amount)
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1, -1).Init((string)TextObject.QuickObj("Assemble Glimmyglobe?", "UI_GlimmyGlobe", 20, "", ""), 0f, false);
        FigurineItem it = cell.template as FigurineItem;
        // The figurine is stored on the interactor only when the dialog is accepted, so backing
        // out of the dialog leaves the previous choice in place.
        UI_ConfirmationDialog.instance.action += () =>
        {
            SnowglobeInteractor.providedFigurine = it;
            MakeItem();
        };
    }

    private void MakeItem()
    {
        // Guards against a second build starting while one is running or during the one-frame
        // state switch.
        if (state == "making" || state == "changingState") return;
        SetState("making");
        interactorSrc.StartCoroutine(interactorSrc.FullCreateRoutine(SnowglobeInteractor.spotLookingAt));
    }

    bool ItemIsFig(CollectableItem itm)
    {
        return itm.GetType() == typeof(FigurineItem);
    }



    void RenderItem(int index, Transform root)
    {
        CraftingRecipe cr = IndexToRecipe(index);

        // The entry at index 3 takes its name from the recipe's output item, while entries 0 to 2
        // use fixed localized names. Any other index keeps the prefab text.
        if (IsSaladIndex(index))
        {
            root.Find("nameOfItem").GetComponent<ContainedText>().text = cr.outItem.VisualName();
        }

        switch (index)
        {
            case 0:
                root.Find("nameOfItem").GetComponent<ContainedText>().text = (string)TextObject.Create("UI_GlimmyGlobe/glimmyName_0", "Basic Glimmyglobe", "");
                break;
            case 1:
                root.Find("nameOfItem").GetComponent<ContainedText>().text = (string)TextObject.Create("UI_GlimmyGlobe/glimmyName_1", "Fancy Glimmyglobe", "");
                break;
            case 2:
                root.Find("nameOfItem").GetComponent<ContainedText>().text = (string)TextObject.Create("UI_GlimmyGlobe/glimmyName_2", "Exquisite Glimmyglobe", "");
                break;
        }

        // Each entry holds its own nested list of ingredients. It is reset before being refilled
        // with one row per input item.
        ListBehaviourHandler lbh = root.GetComponentInChildren<ListBehaviourHandler>();
        lbh.Reset();
        lbh.renderDelegate += RenderRecipeElement;
        lbh.FillList(cr.inItems.Length);
    }

    internal void ShowTakeButton()
    {
        SetState("take");
    }

    void SetState(string v)
    {
        StartCoroutine(SetState_R(v));
    }

    void RefreshRewardsSection(bool toggle)
    {
        ManagerSingleton<UIManager>.I().SlideSection(rewardsGrp.transform.Find("text"), rewardsGrp.transform.Find(toggle ? "off" : "on"), rewardsGrp.transform.Find(toggle ? "on" : "off"), toggle, 1f, false);
        // Example: 5 rewards with 2 not yet owned gives r = 3, shown as a green "3/5". When r
        // equals max, a fixed all-collected line is shown instead.
        int r = NumberOfPrizesRecievedSoFar();
        int max = GlimmyGlobeLibrary.Get().glimmyGlobeRewards.Length;
        string msg = r + "/";
        msg += max;
        msg = GraphicsLibrary.Get().HighlightRichText(msg, NumberLibrary.greenColor);
        TextObject to = null;
        if (r != max)
        {
            to = TextObject.Create("UI_GlimmyGlobe/prizesSoFarMsg", "{0} Glimmyglobe prizes received", "");

            ContainedText.SetAndContainIfPossible(rewardsGrp, to.ToString(msg));
        }
        else
        {
            to = TextObject.Create("UI_GlimmyGlobe/prizesallGot", "You've gotten all the Glimmyglobe prizes!", "");
            ContainedText.SetAndContainIfPossible(rewardsGrp, (string)to);
        }
    }

    /// <summary>
    /// Collects every reward the stats manager reports the player has never owned, in library
    /// order.
    /// </summary>
    List<OobletsItem> RewardsNotGotten()
    {
        List<OobletsItem> notGottenr = new List<OobletsItem>();
        for (int i = 0; i < GlimmyGlobeLibrary.Get().glimmyGlobeRewards.Length; i++)
        {
            if (!ManagerSingleton<Stats.Statistics>.I().PlayerHasOwnedThis(GlimmyGlobeLibrary.Get().glimmyGlobeRewards[i] as CollectableItem))
            {
                notGottenr.Add(GlimmyGlobeLibrary.Get().glimmyGlobeRewards[i]);
            }
        }
        return notGottenr;
    }


    int NumberOfPrizesRecievedSoFar()
    {
        return GlimmyGlobeLibrary.Get().glimmyGlobeRewards.Length - RewardsNotGotten().Count;
    }

    IEnumerator SetState_R(string v)
    {
        // `state` stays "changingState" for one frame so TryMake and MakeItem refuse to act
        // mid-switch. Setting the same state again returns early, so nothing slides twice.
        string formerState = state;
        state = "changingState";
        yield return null;
        state = v;

        if (formerState == state) yield break;

        // The first switch slides in what the new state shows. The second slides out what the old
        // state showed. Example: normal to take brings the take button in, then hides all entries,
        // the craft group and the rewards text.
        switch (state)
        {
            case "take":
                ManagerSingleton<UIManager>.I().SlideSection(takeButton.transform, takeButton_off, takeButton_on, true, 1f, false);
                SlideSections(false, true);
                break;
            case "normal":
                ManagerSingleton<UIManager>.I().SlideSection(craftBtnGrp.transform, takeButton_off, takeButton_on, true, 1f, false);
                RefreshRewardsSection(true);
                break;
            default:
                break;
        }

        if (formerState != state)
        {
            switch (formerState)
            {
                case "normal":
                    SlideSections(false, true);
                    ManagerSingleton<UIManager>.I().SlideSection(craftBtnGrp.transform, takeButton_on, takeButton_off, false, 1f, false);
                    RefreshRewardsSection(false);
                    break;
                case "take":
                    ManagerSingleton<UIManager>.I().SlideSection(takeButton.transform, takeButton_on, takeButton_off, false, 1f, false);
                    break;
                default:
                    break;
            }
        }
    }

    private void ReturnToNormalMode()
    {
        interactorSrc.LookAtSnowGlobeInstance(0);
        Refresh(SnowglobeInteractor.spotLookingAt);
    }

    private void GetRewardAndThenReturnToNormalMode(OobletsItem itm)
    {
        UIManager.I().GetPanel<UI_JunkGet_Simple>().Go(itm, true);
        UI_JunkGet_Simple.instance.onClose = ReturnToNormalMode;
    }

    /// <summary>
    /// "looking" is neither "normal" nor "take", so input stops and the take button slides out
    /// while the result is viewed. Ingredients are consumed before the new item is granted.
    /// </summary>
    public void DoTake()
    {
        bool isSalad = IsSaladIndex(selectedEnclosure);

        SetState("looking");
        ConsumeIngredients(!isSalad);

        lbh.FillList(4);


        CollectableItem made = null;
        if (!isSalad)
        {
            // The non-salad item is generated from an id built from the enclosure index and the
            // chosen figurine's species and rarity, so the providedFigurine set in Confirm must
            // still be present.
            made = RuntimeItem.Generate(RuntimeItem.DataToID("gg", new int[] { selectedEnclosure, (int)SnowglobeInteractor.providedFigurine.species, (int)SnowglobeInteractor.providedFigurine.rar }));
        }
        else
        {
            made = IndexToRecipe(selectedEnclosure).outItem.itm;
        }

        PlayerInventoryGetItem(made, false, 0, 1);


        if (isSalad)
        {
            ReturnToNormalMode();
            return;
        }

        //give a thing if we have one avalible
        List<OobletsItem> notGottenr = RewardsNotGotten();
        // Random.Range with integers excludes the upper bound, so any not-yet-owned reward can be
        // picked. When rewardToGet is null, only ReturnToNormalMode runs after the viewer closes.
        OobletsItem rewardToGet = SafeFetch_List(UnityEngine.Random.Range(0, notGottenr.Count), notGottenr);

        System.Action actionAfter = ReturnToNormalMode;
        if (rewardToGet != null)
        {
            actionAfter = () =>
            {
                GetRewardAndThenReturnToNormalMode(rewardToGet);
            };
        }

        UI_LookAtGlimmy.LookAtGlimmy(made, false, actionAfter);
    }

    void ConsumeIngredients(bool figurine)
    {
        // Uses the recipe of the spot currently looked at. The figurine is consumed separately
        // because it is not a recipe input.
        IndexToRecipe(SnowglobeInteractor.spotLookingAt).ConsumeFromContainer(PlayerInv());
        if (figurine)
            PlayerInv().ConsumeThis(SnowglobeInteractor.providedFigurine, 1);
    }

    CraftingRecipe IndexToRecipe(int index)
    {
        return GlimmyGlobeLibrary.Get().recipes[index];
    }

    void Update()
    {
        // The back tooltip tracks the state every frame, even while other checks stop input.
        backTooltip.SetActive(state == "normal");
        if (closing || opening) return;
        if (ManagerSingleton<UIManager>.I().NewerModalsExist(this)) return;
        if (ManagerSingleton<UIManager>.I().somethingChanged) return;
        if (state != "normal") return;
        // Input is read only when this panel is open, idle, topmost and in "normal" state.
        GetInputObjects(out InputController c, out Rewired.Player p);

        if (c.CancelBtn(p))
        {
            interactorSrc.Exit();
            BeginClose();
            return;
        }

        if (RepeatInput.I().left.now || c.HotItemDown(p))
        {
            // Refreshes only when the interactor reports that the look spot actually moved, and
            // then shows the entry for the new spot.
            if (interactorSrc.LookAtSnowGlobeInstance(-1))
            {
                Refresh(SnowglobeInteractor.spotLookingAt);
                inputTimer = Time.unscaledTime + 0.3f;
            }
        }

        if (RepeatInput.I().right.now || c.HotItemUp(p))
        {
            if (interactorSrc.LookAtSnowGlobeInstance(1))
            {
                Refresh(SnowglobeInteractor.spotLookingAt);
                inputTimer = Time.unscaledTime + 0.3f;
            }
        }

        if (c.ConfirmButton(p, false))
        {
            TryMake();
            inputTimer = Time.unscaledTime + 0.3f;
        }
    }



    void RenderRecipeElement(int index, Transform root)
    {
        // Asks the outer list for the index matching root and uses it as the recipe index, while
        // index picks the ingredient within that recipe.
        int recipeIndex = lbh.uiList.GetIndexByChild(root);
        CraftingRecipe cr = IndexToRecipe(recipeIndex);
        root.Find("container").GetComponent<ContainedText>().text = cr.inItems[index].VisualName_Quantified(true);
    }

    public override void OnPanelIsClosing()
    {
        UI_GenericModal.CloseIfInstanced();
    }

    public void RecordInstance()
    {
        instance = this;
    }
}
