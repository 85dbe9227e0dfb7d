/*
 * Lets the player fill or empty the figurine slots of one FigurineGroup, with one hook per species
 * in the group's list. Each frame the hooks follow the matching slot positions, projected from
 * world space to the screen. Selecting a filled hook removes its figurine. Selecting an empty one
 * opens a filtered inventory list in which figurines that don't match that hook are disabled.
 * SubmitFigurine then consumes the chosen item into the remembered hook. Closing restores the
 * player, the game state and the camera.
 */
using UnityEngine;
using UnityEngine.UI;
using static HelperMonkey;
using Stats;

public class UI_FigurineGroup : UI_Panel, IRecordInstance
{
    public static UI_FigurineGroup instance;
    public Canvas canvas;
    CanvasScaler canvasScaler;

    public ContainedText header;
    public ListBehaviourHandler hooks;

    FigurineGroup figurineGroup;
    FigurineLibrary.FigurineGroupList groupList;

    int selectedHook = -1;
    public Vector3 offset;


    static TextObject nothingToPutHere;
    static TextObject addAFigurineHeader;

    public void RecordInstance()
    {
        instance = this;
    }

    private void Awake()
    {
        canvasScaler = base.gameObject.GetComponent<CanvasScaler>();
    }

    public static void LocalizeStrings()
    {
        nothingToPutHere = TextObject.QuickObj("You have nothing to put here!", "UI_Misc", 20, "", "");
        addAFigurineHeader = TextObject.QuickObj("Add a figurine to this spot!", "UI_Misc", 20, "", "");
    }

    /// <summary>
    /// Hides the player while the panel is open and wires submit, render and info callbacks before
    /// the first Refresh builds the hooks.
    /// </summary>
    internal void Init(FigurineGroup figurineGroup, FigurineLibrary.FigurineGroupList group)
    {
        this.figurineGroup = figurineGroup;
        groupList = group;
        Player.BeInvisible();
        hooks.submitDelegate += SelectHook;
        hooks.renderDelegate += RenderHook;
        hooks.rightClickDelegate += OpenInfo;
        hooks.xButtonDelegate += OpenInfo;
        header.SetText(figurineGroup.figurineGroup_obj);
        Refresh();
    }

    void OpenInfo(int index, Transform root)
    {
        // SafeFetch returns null for an empty slot, so info opens only for a slot that holds a
        // figurine.
        CollectableItem ci = SafeFetch(index, figurineGroup.groupStatus.inSlots);
        if (ci == null) return;
        UIManager.I().GetPanel<UI_OobletInfo>().Go(ci as FigurineItem);
    }

    void Refresh()
    {
        hooks.FillList(groupList.species.Length);
    }

    void RenderHook(int index, Transform root)
    {
        bool isFilled = SafeFetch(index, figurineGroup.groupStatus.inSlots) != null;
        OobletSpecies species = groupList.species[index];
        float additionalOffset = SafeFetch(index, groupList.headerOffsets, 0f);
        string t = OobletSpeciesData.Get(species).visualName_obj;
        // The species name is shown only if it was seen or owned, or a figurine already fills the
        // slot. Otherwise "?" is shown.
        bool isKnownSpecies = LoggedOoblet.OobletWasSeen(species) || LoggedOoblet.OobletHasOwned(species) || isFilled;

        ContainedText c = root.GetComponentInChildren<ContainedText>();
        c.SetText(isKnownSpecies ? t : "?");
        ((RectTransform)c.transform).anchoredPosition = new Vector2(0, -69.6f + additionalOffset);

        root.Find("addBtn").gameObject.SetActive(!isFilled);
        root.Find("removeBtn").gameObject.SetActive(isFilled);

        if (isFilled)
        {
            var tooltipper = root.Find("removeBtn").GetComponentInChildren<ToolTipper>();
            tooltipper.submit1 = TextObject.Create("UI_General/FigurineGroup_infoTooltip", "info", "").ToString();
            tooltipper.submit0 = TextObject.Create("UI_General/FigurineGroup_removeTooltip", "remove", "").ToString();
        }

        else
            root.Find("addBtn").GetComponentInChildren<ToolTipper>().submit0 = TextObject.Create("UI_General/FigurineGroup_addTooltip", "add", "").ToString();
    }

    void SelectHook(int index, Transform root)
    {
        selectedHook = index;
        // A filled hook is emptied at once, and both the world group and the hook list redraw.
        if (SafeFetch(index, figurineGroup.groupStatus.inSlots) != null)
        {
            figurineGroup.groupStatus.RemoveFigurine(selectedHook);
            figurineGroup.Refresh(true);
            Refresh();
        }

        else
        {
            if (!UI_FilteredInventoryList.FilterHasResults(Figurines))
            {
                UIManager.I().GetPanel<UI_ErrorTip>().Init(nothingToPutHere.ToString(), -1, false, true, true);
                return;
            }
            // The panel is fetched first so that instance exists before the handlers are attached,
            // and Init runs last.
            UIManager.I().GetPanel<UI_FilteredInventoryList>();
            UI_FilteredInventoryList.instance.action += SubmitFigurine;
            UI_FilteredInventoryList.instance.singleItemsOnly = true;
            // Figurines that don't match the selected hook stay listed but are disabled.
            UI_FilteredInventoryList.instance.disableFilter += FigurineDoesntMatchHook;
            UI_FilteredInventoryList.instance.Init(Figurines, addAFigurineHeader.ToString(), UI_Processor.addTooltip.ToString(), false, -631.96f);

            Refresh();
        }
    }

    void SubmitFigurine(InventoryCell cell, int amount)
    {
        FigurineItem fi = cell.template as FigurineItem;
        // Consumes one from the chosen cell before adding it to the hook stored in selectedHook
        // when the list opened.
        cell.ConsumeOne();
        figurineGroup.FigurineAdded(fi, selectedHook);
        Refresh();
    }


    public static bool Figurines(CollectableItem itm)
    {
        return itm.GetType() == typeof(FigurineItem);
    }

    private bool FigurineDoesntMatchHook(CollectableItem itm)
    {
        FigurineItem figurine = itm as FigurineItem;
        return !groupList.FigurineMatchesHook(figurine, selectedHook);
    }

    public void Update()
    {
        // Positioning runs before the early returns, so hooks keep tracking the slots while the
        // panel opens, closes or has child panels open.
        PositionGrps();

        if (closing || opening) return;
        if (UI_FilteredInventoryList.instance != null) return;
        if (UI_OobletInfo.instance != null) return;
        InputController inputController;
        Rewired.Player player;
        InputController.GetInputObjects(out inputController, out player);
        if (inputController.CancelBtn(player))
        {
            BeginClose();
        }
    }

    void PositionGrps()
    {
        for (int i = 0; i < hooks.uiList.items.Length; i++)
        {
            RectTransform rT = hooks.uiList.items[i].transform as RectTransform;
            // Hook i follows slot child i. The offset is rotated by the group's rotation, so it
            // stays fixed relative to the group however the group turns.
            Vector3 screenPos = (figurineGroup.slots.GetChild(i).position + figurineGroup.transform.rotation * offset);

            Vector3 viewPos = ManagerSingleton<UIManager>.I().mainCamera.WorldToScreenPoint(screenPos);

            StayOnScreen(canvas, canvasScaler, rT, rT.GetChild(0).transform as RectTransform, (Vector2)viewPos, Vector2.zero, Vector2.zero);
        }
    }

    public override void OnPanelIsClosing()
    {
        // Undoes Init's hiding of the player and returns the game and camera to their defaults.
        Player.BeVisible();
        ServiceSingleton<GameManager>.I().GoToNormalState();
        CameraLerp.InstantDefault();
    }
}
