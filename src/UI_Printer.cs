/*
 * Runs the printer panel, where the player spends nurnies to print an ooblet figurine (5 nurnies)
 * or a trinket (100 nurnies). Init builds a sorted species list plus three parallel rarity stat
 * arrays, wires render, select and submit delegates on two list handlers and fills the tab bar.
 * Refresh then shows the list that panelState picks and updates the nurny counter. Selecting a
 * rarity button stores chosenOoblet only when that variation is researched. Submitting checks
 * research and cost, then opens a confirmation dialog whose action passes the item to the scene's
 * ThreeDeePrinter. Update redraws every row's three preview ooblets each frame and closes the
 * panel on cancel.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Stats;
using System.Linq;
using Rewired;

public class UI_Printer : UI_Panel, IRecordInstance
{
    /// <summary>
    /// Set by RecordInstance and read by CloseIfInstanced.
    /// </summary>
    public static UI_Printer instance;
    public ListBehaviourHandler lbh;
    public ListBehaviourHandler lbh_other;
    /// <summary>
    /// Built by FetchUnlockedTrinkets; its indices match the rows of lbh_other and the index
    /// SubmitOther receives.
    /// </summary>
    List<CollectableItem> unlockedTrinkets;
    /// <summary>
    /// 0 shows the figurine list and 1 the trinket list; ChangedTab copies the tab index straight
    /// into it.
    /// </summary>
    public int panelState;

    public CustomScrollbar scrollbar;

    private List<OobletSpecies> allOobletTypes;
    /// <summary>
    /// gleamies, commons and unusuals run parallel to allOobletTypes: element i holds that rarity's
    /// preview stats for species i, the same index the lbh rows use.
    /// </summary>
    OobletStats[] gleamies;
    OobletStats[] commons;
    OobletStats[] unusuals;
    /// <summary>
    /// The variation chosen at the last selection, or null when that variation is unresearched; the
    /// figurine dialog and PrintOoblet both read it.
    /// </summary>
    OobletStats chosenOoblet;

    public RenderUIMesh chosenOobletHk;
    public RenderUIMesh nurnyMesh;

    public UI_Tabs tabs;

    public static TextObject figurinesTab;
    public static TextObject trinketsTab;
    public static TextObject needsNurnies;
    public static TextObject printTooltip;
    public static TextObject needNurniesWarning;
    public static TextObject printConfirmation_trinket;
    public static TextObject printConfirmation_figurine;
    public static TextObject oobletNotScannedError;

    /// <summary>
    /// Trinket picked in SubmitOther, held until the confirmation action PrintItem runs.
    /// </summary>
    CollectableItem itmToPrint;

    /// <summary>
    /// Fetched on the first SelectOoblet call; the lbh submit handler reads its current selection
    /// to learn which rarity button was pressed.
    /// </summary>
    EventSystem es;
    public SimpleScroller2 scroll;
    public GameObject noNurnies;
    public GameObject nurniesQuantity;

    public void RecordInstance()
    {
        instance = this;
    }

    void Update()
    {
        // Each row has three "hk" anchors, and each gets its rarity's preview model drawn every
        // frame, but only while the figurine list is active.
        for (int i = 0; i < allOobletTypes.Count; i++)
        {
            if (lbh.gameObject.activeInHierarchy)
            {
                Transform hk;

                hk = lbh.uiList.items[i].transform.Find("gleamy/hk");
                gleamies[i].UIOoblet(3, false).BeDrawn(hk);

                hk = lbh.uiList.items[i].transform.Find("common/hk");
                commons[i].UIOoblet(3, false).BeDrawn(hk);

                hk = lbh.uiList.items[i].transform.Find("unusual/hk");
                unusuals[i].UIOoblet(3, false).BeDrawn(hk);
            }
        }

        // Input is ignored while the panel animates open or closed.
        if (closing || opening)
        {
            return;
        }
        Rewired.Player rPlayer;
        InputController controller;
        InputController.GetInputObjects(out controller, out rPlayer);

        // Cancel restores the normal game state and the default camera before the close starts.
        if (controller.CancelBtn(rPlayer))
        {
            ServiceSingleton<GameManager>.I().GoToNormalState();
            CameraLerp.InstantDefault();
            BeginClose();
            return;
        }
    }

    void Refresh()
    {
        // This local shadows the field and ends up as whichever handler panelState picked, so the
        // shared scrollbar can be bound to that list.
        ListBehaviourHandler lbh = null;

        // Both list containers are hidden first, so only the chosen one ends up active.
        this.lbh.transform.parent.gameObject.SetActive(false);
        this.lbh_other.transform.parent.gameObject.SetActive(false);

        switch (panelState)
        {
            case 0:
                lbh = this.lbh;
                lbh.transform.parent.gameObject.SetActive(true);
                lbh.FillList(allOobletTypes.Count);
                break;
            case 1:
                lbh = this.lbh_other;
                lbh.transform.parent.gameObject.SetActive(true);
                lbh.FillList(unlockedTrinkets.Count);
                break;
            default:
                break;
        }
        // Rebinds the shared scrollbar to the SimpleScroller2 on the visible list's parent.
        scrollbar.simpleScroller2 = lbh.transform.parent.GetComponent<SimpleScroller2>();

        // nurny
        bool playerHasNurny = InventoryManager.PlayerInv().HasItem(ItemLibrary.Get().nurny as CollectableItem, 1);
        // Shows either the "no nurnies" art or the counter, never both.
        noNurnies.SetActive(!playerHasNurny);
        nurniesQuantity.SetActive(playerHasNurny);

        if (playerHasNurny)
        {
            // The nurny mesh is rendered once and kept across later refreshes.
            if (nurnyMesh.IsRendered() == false)
            {
                nurnyMesh.Render(ItemLibrary.Get().nurny.mesh, GraphicsLibrary.Get().biggerSwatch);
            }

            // The suffix is the current tab's price: holding 12 nurnies shows "12/5" on the
            // figurine tab and "12/100" on the trinket tab.
            string appendedString = "/";
            switch (panelState)
            {
                case 0:
                    appendedString += 5.ToString();
                    break;
                case 1:
                    appendedString += 100.ToString();
                    break;
                default:
                    break;
            }

            TMP_Text txt = nurniesQuantity.GetComponentInChildren<TMP_Text>();
            txt.text = InventoryManager.PlayerInv().NumberOfThisItem(ItemLibrary.Get().nurny as CollectableItem) + appendedString;
        }
        else
        {
            // Fades the nurny model out over 0.2 seconds.
            nurnyMesh.End(0.2f);
        }
    }

    /// <summary>
    /// Static, so other code can close the printer without holding a reference; it does nothing
    /// when no instance is recorded or it is already closing.
    /// </summary>
    internal static void CloseIfInstanced()
    {
        if (instance != null && instance.closing == false)
        {
            instance.BeginClose();
        }
    }

    /// <summary>
    /// Must run before Init, which reads the tab labels, and before any submit, which fills {0} and
    /// {1} with the item name and the cost.
    /// </summary>
    public static void LocalizeStrings()
    {
        figurinesTab = TextObject.Create("UI_Printer/figTab", "figurines", "");
        trinketsTab = TextObject.Create("UI_Printer/trinketTab", "trinkets", "");
        needsNurnies = TextObject.Create("UI_Printer/needsNurnies", "needs nurnies", "");
        printTooltip = TextObject.Create("UI_Printer/printTooltip", "print", "");
        needNurniesWarning = TextObject.Create("UI_Printer/needsNurniesWarning", "This item requires {0} nurnies", "");
        printConfirmation_trinket = TextObject.Create("UI_Printer/printConfirmation_trinket", "Print {0} for {1} nurnies?", "");
        printConfirmation_figurine = TextObject.Create("UI_Printer/printConfirmation_figurine", "Print {0} figurine for {1} nurnies?", "");
        oobletNotScannedError = TextObject.Create("UI_Printer/oobletNotScannedError", "This ooblet has not been scanned.", "");

    }

    /// <summary>
    /// Researched species (key 0) come before unresearched ones (key 1), then biome value orders
    /// within each group, so a researched species precedes any unresearched one whatever its biome.
    /// </summary>
    public static List<OobletSpecies> SortOobletTypes(List<OobletSpecies> src)
    {
        return src.OrderBy((OobletSpecies x) => ScannedValue(x)).ThenBy((OobletSpecies x) => UI_G_Almanac_OobletList.GetBiomeValue(OobletLibrary.Get().GetOobletType(x))).ToList<OobletSpecies>();
    }

    /// <summary>
    /// The int is returned boxed as object; OrderBy compares the boxed values with the default
    /// comparer.
    /// </summary>
    static object ScannedValue(OobletSpecies x)
    {
        if (WorldManager.ResearchOoblet.OobletHasBeenResearched_AnyRarity(x))
        {
            return 0;
        }
        return 1;
    }

    public void Init()
    {
        // The order of allOobletTypes becomes the row order of lbh and the index order of the
        // three stat arrays.
        allOobletTypes = OobletLibrary.Get().AppropriateOoblets();

        allOobletTypes = SortOobletTypes(allOobletTypes);

        // The bee is removed after sorting, so the remaining order is kept until it has been seen.
        if (Stats.LoggedOoblet.OobletWasSeen(OobletSpecies.bee) == false)
        {
            allOobletTypes.Remove(OobletSpecies.bee);
        }

        // fetch unlocked trinkets
        FetchUnlockedTrinkets();

        // The arrays are sized after the bee removal, so their indices stay aligned with
        // allOobletTypes.
        gleamies = new OobletStats[allOobletTypes.Count];
        commons = new OobletStats[allOobletTypes.Count];
        unusuals = new OobletStats[allOobletTypes.Count];
        for (int i = 0; i < gleamies.Length; i++)
        {
            // Element 0 is stored as common, 1 as unusual and 2 as gleamy; GetOobletByButton
            // relies on the same mapping.
            OobletStats[] stats = OobletLibrary.Get().GetOobletType(allOobletTypes[i]).GetVariationPreviewHelpers();
            gleamies[i] = stats[2];
            commons[i] = stats[0];
            unusuals[i] = stats[1];
        }

        // Handlers are added with +=, so a second Init call would register each one again.
        lbh.renderDelegate += RenderOoblet;
        lbh.selectDelegate += SelectOoblet;
        // The row index is not used; the pressed button's name and row decide the species and
        // rarity.
        lbh.submitDelegate += (index, root) => SubmitOoblet(es.currentSelectedGameObject);
        lbh.FillList(allOobletTypes.Count);

        lbh_other.renderDelegate += RenderOther;
        lbh_other.submitDelegate += SubmitOther;
        lbh_other.FillList(unlockedTrinkets.Count);

        tabs.tabChanged += ChangedTab;
        // The tab order fixes the index meaning, 0 figurines and 1 trinkets, which matches
        // panelState.
        tabs.Fill(new string[] { figurinesTab.ToString(), trinketsTab.ToString() });

        // Runs last so the list, scrollbar and nurny counter reflect the starting panelState.
        Refresh();
    }

    void FetchUnlockedTrinkets()
    {
        this.unlockedTrinkets = new List<CollectableItem>();
        foreach (CollectableItem item in FigurineLibrary.Get().trinkets)
        {
            unlockedTrinkets.Add(item);
        }

        foreach (CollectableItem item in FigurineLibrary.Get().unlockableTrinkets)
        {            
            // A null unlocked list adds none of the unlockable trinkets.
            if (ManagerSingleton<InventoryManager>.I().unlockedTrinkets != null &&
                ManagerSingleton<InventoryManager>.I().unlockedTrinkets.Contains(item))
            {
                unlockedTrinkets.Add(item);
            }
        }
    }

    void ChangedTab(int index, Transform root)
    {
        panelState = index;
        Refresh();
    }

    void SubmitOther(int index, Transform root)
    {
        itmToPrint = unlockedTrinkets[index];

        // The trinket price of 100 is the same figure shown in the counter and the dialog.
        bool playerHasNurny = InventoryManager.PlayerInv().HasItem(ItemLibrary.Get().nurny as CollectableItem, 100);
        if (playerHasNurny == false)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(needNurniesWarning.ToString(100.ToString()));
        }
        else
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>().Init(printConfirmation_trinket.ToString(new string[]
            {
                    GraphicsLibrary.Get().HighlightRichText_Yellow(itmToPrint.DisplayName(false)),
                    GraphicsLibrary.Get().HighlightRichText_Yellow(100.ToString())

            }), (float)0);

            // PrintItem is attached to the dialog's action, so itmToPrint is used only once the
            // player confirms.
            UI_ConfirmationDialog.instance.action += PrintItem;
        }
    }

    void PrintItem()
    {
        // Prints on the first ThreeDeePrinter found in the scene.
        FindObjectOfType<ThreeDeePrinter>().BeginPrint(itmToPrint);
    }

    void RenderOther(int index, Transform root)
    {
        root.GetComponentInChildren<ToolTipper>().submit0 = printTooltip.ToString();

        RenderUIMesh hk = root.GetComponentInChildren<RenderUIMesh>();

        // A row object renders its mesh only once; a row already showing a mesh keeps it.
        if (hk.GetRendereredMesh() == null)
        {
            hk.Render(GraphicsLibrary.GetCentered(unlockedTrinkets[index].mesh), GraphicsLibrary.Get().maskableUIMaterial);
        }
    }

    void SelectOoblet(int index, Transform root)
    {
        if (es == null)
        {
            es = FindObjectOfType<EventSystem>();
        }

        // The rarity comes from the selected button's name and the species from that button's row,
        // not from the index argument.
        SelectOoblet(GetOobletByButton(es.currentSelectedGameObject));

        // An unresearched choice fades the figurine preview out over 0.2 seconds instead of
        // showing a figurine.
        if (chosenOoblet == null)
        {
            chosenOobletHk.End(0.2f);
        }
        else
        {
            chosenOobletHk.Render(FigurineLibrary.Get().GetFig(chosenOoblet.oobletType.species, chosenOoblet.rarity).GetMesh(), GraphicsLibrary.Get().biggerSwatch);
        }
    }

    void RenderOoblet(int index, Transform root)
    {
        // Each rarity is checked on its own; the species name is shown if any of the three is
        // researched, otherwise "?".
        bool common = WorldManager.ResearchOoblet.OobletHasBeenResearched(allOobletTypes[index], OobletSpeciesData.SpeciesVariation.Rarity.common);
        bool unusual = WorldManager.ResearchOoblet.OobletHasBeenResearched(allOobletTypes[index], OobletSpeciesData.SpeciesVariation.Rarity.unusual);
        bool gleamy = WorldManager.ResearchOoblet.OobletHasBeenResearched(allOobletTypes[index], OobletSpeciesData.SpeciesVariation.Rarity.gleamy);
        bool atLeastOneResearched = common || unusual || gleamy;

        root.Find("speciesContainer").GetComponent<ContainedText>().SetText(atLeastOneResearched == true ? OobletSpeciesData.Get(allOobletTypes[index]).visualName_obj : "?");

        RenderVariation(OobletSpeciesData.SpeciesVariation.Rarity.common, common, root, commons[index]);
        RenderVariation(OobletSpeciesData.SpeciesVariation.Rarity.unusual, unusual, root, unusuals[index]);
        RenderVariation(OobletSpeciesData.SpeciesVariation.Rarity.gleamy, gleamy, root, gleamies[index]);
    }

    void RenderVariation(OobletSpeciesData.SpeciesVariation.Rarity rar, bool researched, Transform root, OobletStats oob)
    {        
        // Unresearched variations get an empty tooltip instead of the print prompt.
        root.Find(rar.ToString()).GetComponent<ToolTipper>().submit0 = researched == true ? printTooltip.ToString() : "";

        SetupVisOfOoblet(oob);

        bool playerOwns = ManagerSingleton<Statistics>.I().PlayerHasOwnedThis(FigurineLibrary.Get().GetFig(oob.oobletType.species, oob.rarity));
        // The "new" badge marks a researched variation whose figurine the player has never owned.
        root.Find(rar.ToString()).Find("new").gameObject.SetActive(researched == true && playerOwns == false);
    }

    /// <summary>
    /// The button name picks the rarity and its row index picks the species; any other name returns
    /// null.
    /// </summary>
    public OobletStats GetOobletByButton(GameObject btn)
    {
        string name = btn.name;
        int index = lbh.uiList.GetIndexByChild(btn.transform);

        switch (name)
        {
            case "common":
                return new OobletStats[] { commons[index], unusuals[index], gleamies[index] }[0];
            case "unusual":
                return new OobletStats[] { commons[index], unusuals[index], gleamies[index] }[1];
            case "gleamy":
                return new OobletStats[] { commons[index], unusuals[index], gleamies[index] }[2];
            default:
                break;
        }

        return null;
    }

    void SelectOoblet(OobletStats ooblet)
    {
        bool researched = WorldManager.ResearchOoblet.OobletHasBeenResearched(ooblet);
        chosenOoblet = researched == true ? ooblet : null;
    }

    void SubmitOoblet(GameObject btn)
    {
        // An unresearched variation is rejected before the cost is checked.
        bool vis = WorldManager.ResearchOoblet.OobletHasBeenResearched(GetOobletByButton(btn));

        if (vis == false)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(oobletNotScannedError.ToString());
            return;
        }

        // A figurine needs at least 5 nurnies.
        bool playerHasNurny = InventoryManager.PlayerInv().HasItem(ItemLibrary.Get().nurny as CollectableItem, 5);
        if (playerHasNurny == false)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(needNurniesWarning.ToString(5.ToString()));
        }
        else
        {
            // The dialog names chosenOoblet, the variation stored at the last selection.
            ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>().Init(printConfirmation_figurine.ToString(new string[]
            {
                    GraphicsLibrary.Get().HighlightRichText_Yellow(chosenOoblet.oobletType.visualName_obj),
                    GraphicsLibrary.Get().HighlightRichText_Yellow(5.ToString())

            }), (float)0);

            UI_ConfirmationDialog.instance.action += PrintOoblet;
        }
    }

    void PrintOoblet()
    {
        // Prints chosenOoblet's species and rarity on the first ThreeDeePrinter in the scene.
        FindObjectOfType<ThreeDeePrinter>().BeginPrint(chosenOoblet.oobletType.species, chosenOoblet.rarity);
    }

    void SetupVisOfOoblet(OobletStats oob)
    {
        LoggedOoblet logged = ManagerSingleton<Statistics>.I().GetLoggedOoblet(oob.oobletType.species, false);
        bool playerOwns = logged != null ? logged.RarityHasOwned(oob) : false;

        // visibility     
        if (WorldManager.ResearchOoblet.OobletHasBeenResearched(oob))
        {
            // A researched variation is unfrozen; an unresearched one is frozen with the printer's
            // greyed-out material.
            oob.UIOoblet(3, false).TryFreeze(false, null);
        }
        else
        {
            oob.UIOoblet(3, false).TryFreeze(true, GraphicsLibrary.Get().greyedOutOobletMat_printer);
        }
    }
}
