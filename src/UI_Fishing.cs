/*
 * Runs the fishing panel: the player picks a bait they hold, casts, and receives a random catch
 * drawn from a table chosen by bait type and current scene. Control moves through State: Awake
 * hides every slide group, SelectBait moves to readyToFish, and OKBtn/BeginFish roll the catch,
 * consume one bait and switch to fishing. ShowCatchState then adds the catch to the inventory and
 * shows it. SwitchState decides which groups slide in or out, and every path ends in Refresh,
 * which rebuilds baitCollection from the inventory and redraws the bait list. The chosen bait is
 * static, so it outlives the panel, and player sleepiness stays off from Awake until the panel is
 * destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using TMPro;
using Items;
using UnityEngine.UI;
using Stats;

public class UI_Fishing : UI_Panel, IRecordInstance
{
    /// <summary>
    /// Set by RecordInstance; the static helpers at the end of the class read it and treat null as
    /// no panel open.
    /// </summary>
    public static UI_Fishing instance;
    public ListBehaviourHandler baitslbh;

    public Transform fishBtnGrp;
    public Transform baitsGrp;
    public Transform offHk;
    public Transform onHk;

    public Transform okGrp;

    public Transform resultsGrp;
    public Transform resultsOn;
    public Transform resultsOff;

    public Transform doneGrp;

    /// <summary>
    /// Current step of the fishing flow; RenderBait reads it to decide whether bait buttons are
    /// usable.
    /// </summary>
    public State state;
    public ContainedText chosenBaitT;

    /// <summary>
    /// Every label in this array gets the same catch name when the catch is shown.
    /// </summary>
    public TMP_Text[] itemName;

    /// <summary>
    /// Static, so the last chosen bait persists across panel instances until NoBait clears it.
    /// </summary>
    public static CollectableItem chosenBait;
    public CollectableItem outputItem;

    /// <summary>
    /// Button tints: selected marks the row whose bait equals chosenBait, notSelected marks all
    /// others.
    /// </summary>
    public Color selected;
    public Color notSelected;

    /// <summary>
    /// Baits the player holds at least one of, in library order; rebuilt by GetBait, and list
    /// indices refer to it.
    /// </summary>
    List<CollectableItem> baitCollection;

    public void RecordInstance()
    {
        instance = this;
    }

    public enum State { chooseBait, readyToFish, fishing, showingCatch }

    /// <summary>
    /// Delegates are hooked before Refresh fills the list, so the first render already uses
    /// RenderBait.
    /// </summary>
    public void Awake()
    {
        PlayerAnimator.sleepinessAllowed = false;

        NoBait();

        baitslbh.renderDelegate += RenderBait;
        baitslbh.submitDelegate += SelectBait;

        // Instant slides put every group in its off position so the panel opens with only the bait
        // list visible.
        ManagerSingleton<UIManager>.I().SlideSection_Instant(fishBtnGrp, offHk, false);
        ManagerSingleton<UIManager>.I().SlideSection_Instant(okGrp, offHk, false);
        ManagerSingleton<UIManager>.I().SlideSection_Instant(resultsGrp, resultsOff, false);
        ManagerSingleton<UIManager>.I().SlideSection_Instant(doneGrp, offHk, false);

        Refresh();
    }

    void NoBait()
    {
        chosenBaitT.SetText(TextObject.Create("UI_General/seaDangling_chooseBait", "Choose a bait:"));
        chosenBait = null;
    }

    /// <summary>
    /// The list index maps into baitCollection, which Refresh rebuilt just before the list was
    /// filled.
    /// </summary>
    void SelectBait(int index, Transform root)
    {
        chosenBait = baitCollection[index];
        SwitchState(State.readyToFish);
        chosenBaitT.SetText(TextObject.Create("UI_General/seaDangling_chosenBait", "Chosen bait: {0}").ToString(chosenBait.DisplayName()));
    }

    public void ChooseBaitMode()
    {
        SwitchState(State.chooseBait);
    }

    /// <summary>
    /// Re-entering the current state only redraws the list, so slide animations are not replayed.
    /// </summary>
    public void SwitchState(State newState)
    {
        if (state == newState)
        {
            Refresh();
            return;
        }

        state = newState;

        // The done and results groups belong only to showingCatch, so every other state slides
        // them away.
        if (state != State.showingCatch)
        {
            UIManager ui = ManagerSingleton<UIManager>.I();
            ui.SlideSection(doneGrp, doneGrp, offHk, onOrOff: false);
            ui.SlideSection(resultsGrp, resultsGrp, resultsOff, onOrOff: false);
        }

        switch (state)
        {
            case State.readyToFish:
                CameraLerp.instance.SwitchState(GraphicsLibrary.Get().FishingCams()[0]);
                ManagerSingleton<UIManager>.I().SlideSection(okGrp, okGrp, offHk, onOrOff: false);
                ManagerSingleton<UIManager>.I().SlideSection(fishBtnGrp, fishBtnGrp, onHk, onOrOff: true);
                break;
            case State.fishing:
                ManagerSingleton<UIManager>.I().SlideSection(okGrp, okGrp, offHk, onOrOff: false);
                ManagerSingleton<UIManager>.I().SlideSection(fishBtnGrp, fishBtnGrp, offHk, onOrOff: false);
                break;
            case State.showingCatch:
                // Evaluated before GetItem, so it counts the bait left after the cast consumed one
                // and ignores anything the catch itself adds.
                bool showOk = !PlayerHasNoBait();
                GetItem();

                for (int i = 0; i < itemName.Length; i++)
                {
                    itemName[i].text = outputItem.DisplayName();
                }

                ManagerSingleton<UIManager>.I().SlideSection(resultsGrp, resultsGrp, resultsOn, onOrOff: true);
                // With bait left, OK offers another cast; with none, Done shows and the bait and
                // OK groups snap off at once.
                if (showOk)
                {
                    ManagerSingleton<UIManager>.I().SlideSection(okGrp, okGrp, onHk, onOrOff: true);
                }
                else
                {
                    ManagerSingleton<UIManager>.I().SlideSection(doneGrp, doneGrp, onHk, onOrOff: true);
                    ManagerSingleton<UIManager>.I().SlideSection_Instant(baitsGrp, offHk, false);
                    ManagerSingleton<UIManager>.I().SlideSection_Instant(okGrp, offHk, false);
                }


                break;
            case State.chooseBait:
                CameraLerp.instance.SwitchState(GraphicsLibrary.Get().FishingCams()[0]);
                ManagerSingleton<UIManager>.I().SlideSection(okGrp, okGrp, offHk, onOrOff: false);
                break;
        }

        Refresh();
    }

    /// <summary>
    /// Rebuilds baitCollection as a side effect, so the list reflects current inventory afterwards.
    /// </summary>
    bool PlayerHasNoBait()
    {
        GetBait();
        return baitCollection == null || baitCollection.Count == 0;
    }

    /// <summary>
    /// A bundle adds bundleSize copies of its contents one at a time, each logged as one
    /// forageable; e.g. bundleSize 3 gives three inventory adds and three logs of 1.
    /// </summary>
    void GetItem()
    {
        if (outputItem.IsTaggedAs(ItemTag.bundle))
        {
            BundleItem bundleItem = outputItem as BundleItem;
            for (int i = 0; i < bundleItem.bundleSize; i++)
            {
                InventoryManager.PlayerInventoryGetItem(bundleItem.bundleOf);
                ManagerSingleton<Statistics>.I().LogForageable_CurRegion(1, bundleItem.bundleOf);
            }

        }
        else
        {
            InventoryManager.PlayerInventoryGetItem(outputItem);
            ManagerSingleton<Statistics>.I().LogForageable_CurRegion(1, outputItem);
        }
    }

    /// <summary>
    /// If the chosen bait has run out, the panel drops back to choosing a bait instead of casting.
    /// </summary>
    public void OKBtn()
    {
        if (InventoryManager.PlayerInv().NumberOfThisItem(chosenBait) <= 0)
        {
            NoBait();
            SwitchState(State.chooseBait);
            return;
        }

        BeginFish();
    }

    /// <summary>
    /// Re-rolls until it gets a usable item: a result that is not a CollectableItem, or a proxy
    /// that resolves to null, leaves outputItem null and the loop draws again.
    /// </summary>
    void DetermineItem(ItemLibrary.RandomizationHelper r)
    {
        bool firstTime = false;
        // While no unlockable trinket is returned, the floppy disk is excluded from the catch and
        // re-rolled.
        if (FigurineLibrary.Get().GetUnlockableTrinket() == null)
        {
            firstTime = true;
        }
        
        outputItem = null;
        while (outputItem == null)
        {
            outputItem = r.GetRandom() as CollectableItem;
            // Proxy entries stand for another item, and the item they return replaces them as the
            // catch.
            ProxyItem proxy = outputItem as ProxyItem;
            if (proxy != null)
            {
                outputItem = proxy.GetItem();
            }

            if (firstTime && outputItem == ItemLibrary.Get().floppyDisk)
            {
                outputItem = null;
            }
        }
    }

    /// <summary>
    /// The table comes from the bait's asset name and, for most baits, the scene: Port Forward and
    /// the Badgetown scene have their own tables, and every other scene uses the wildlands one.
    /// </summary>
    public void BeginFish()
    {
        SceneTag tag = ServiceSingleton<GameManager>.I().WhatSceneAreWeIn();

        switch (chosenBait.name)
        {
            case "bait_basicBait":
                switch (tag)
                {
                    case SceneTag.portForward: DetermineItem(RandomizationHelperLibrary.Get().lowQualityBait_portForward); break;
                    case SceneTag.newBadgetown_whitebox: DetermineItem(RandomizationHelperLibrary.Get().lowQualityBait); break;
                    default: DetermineItem(RandomizationHelperLibrary.Get().lowQualityBait_wildlands); break;
                }
                break;
            case "bait_highQualityBait":
                switch (tag)
                {
                    case SceneTag.portForward: DetermineItem(RandomizationHelperLibrary.Get().highQualityBait_portForward); break;
                    case SceneTag.newBadgetown_whitebox: DetermineItem(RandomizationHelperLibrary.Get().highQualityBait); break;
                    default: DetermineItem(RandomizationHelperLibrary.Get().highQualityBait_wildlands); break;
                }
                break;
            // Ooblet bait uses a single table in every scene.
            case "bait_oobletBait":
                DetermineItem(RandomizationHelperLibrary.Get().oobletBait);
                break;
            case "bait_superBait":
                switch (tag)
                {
                    case SceneTag.portForward: DetermineItem(RandomizationHelperLibrary.Get().superBait_portForward); break;
                    case SceneTag.newBadgetown_whitebox: DetermineItem(RandomizationHelperLibrary.Get().superBait); break;
                    default: DetermineItem(RandomizationHelperLibrary.Get().superBait_wildlands); break;
                }
                break;
        }

        // The catch is rolled first, then the state changes, then one bait is removed from the
        // inventory cell holding it and the cast animation plays.
        SwitchState(State.fishing);
        InventoryManager.PlayerInv().GetCellContainingItem(chosenBait).ConsumeOne();
        Player.instance.PA().PlayClip("FishingCast");
    }


    /// <summary>
    /// Buttons are greyed out and disabled while fishing or showing a catch; the amount label reads
    /// the live inventory count.
    /// </summary>
    void RenderBait(int index, Transform root)
    {
        bool highlight = chosenBait == baitCollection[index];

        bool active = (state == State.chooseBait || state == State.readyToFish);
        GraphicsLibrary.GreyOut(root.gameObject, !active, fadeText: true);
        root.GetComponentInChildren<Button>().interactable = active;

        CollectableItem cur = baitCollection[index];        
        root.Find("btn/icon").GetComponent<Image>().sprite = cur.Sprite;

        root.Find("btn").GetComponent<Image>().color = (highlight ? selected : notSelected);
        root.Find("btn/amt_bg/amt").GetComponent<TMP_Text>().text = InventoryManager.PlayerInv().NumberOfThisItem(cur).ToString();

        root.GetComponentInChildren<ToolTipper>().submit0 = TextObject.QuickObj("Choose", "UI_Misc");
    }

    /// <summary>
    /// Does nothing when no fishing panel is registered.
    /// </summary>
    public static void ShowCatchState()
    {
        if (instance != null) instance.SwitchState(State.showingCatch);
    }

    /// <summary>
    /// False when no panel is registered, otherwise whether the catch is on screen.
    /// </summary>
    public static bool InShowState()
    {
        if (instance == null)
        {
            return false;
        }

        return (instance.state == State.showingCatch);
    }

    /// <summary>
    /// Keeps only library baits with a positive count, so baits the player has none of never appear
    /// in the list.
    /// </summary>
    void GetBait()
    {
        baitCollection = new List<CollectableItem>();
        foreach (CollectableItem item in ItemLibrary.Get().baits)
        {
            if (InventoryManager.PlayerInv().NumberOfThisItem(item) > 0) baitCollection.Add(item);
        }
    }

    public void Refresh()
    {
        GetBait();
        baitslbh.FillList(baitCollection.Count);
    }

    /// <summary>
    /// Restores the sleepiness flag that Awake turned off.
    /// </summary>
    public override void OnPanelIsDestroyed()
    {
        PlayerAnimator.sleepinessAllowed = true;
    }

    /// <summary>
    /// Membership test against the library's bait array; the array is converted to a list on every
    /// call.
    /// </summary>
    public static bool IsBait(CollectableItem itm)
    {
        return HelperMonkey.ArrayToList(ItemLibrary.Get().baits).Contains(itm);
    }

    /// <summary>
    /// Starts closing only once: a panel that is already closing is left alone.
    /// </summary>
    public static void CloseIfInstanced()
    {
        if (instance == null)
        {
            return;
        }

        if (instance.closing == false)
        { 
            instance.BeginClose();
        }
    }

    /// <summary>
    /// True when no panel exists or the current one has begun closing.
    /// </summary>
    internal static bool ClosedOrClosing()
    {
        return (instance == null || instance.closing == true);
    }
}
