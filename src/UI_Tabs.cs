/*
 * Drives a row of tabs built by a ListBehaviourHandler. Each row is rendered from tabsList.
 * Choosing a tab through the list, SelectTab or the tab buttons read in Update makes it current,
 * raises tabChanged and refills the list so every row redraws against the new currentTab. tabType
 * decides whether the gamepad recolouring, the mouse highlight and button, or both are applied,
 * and inputMode picks which controller buttons step through the tabs. Fill is expected to run
 * first, because it hooks the render and submit handlers and creates the rows the other methods
 * index.
 */
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_Tabs : MonoBehaviour
{
    //
    // Fields
    //
    public ListBehaviourHandler lbh;
    /// <summary>
    /// Tab labels; the length sets the row count and the wrap-around range used in Update.
    /// </summary>
    public string[] tabsList;
    public Color col;
    public bool hasDisabledColor;
    public Color disabledCol;
    public int currentTab;
    public TabType tabType;
    private UI_Panel panelIBelongTo;
    public InputMode inputMode;
    //
    // Events
    //
    public event TabDelegate tabChanged;
    //
    // Properties
    //
    public bool gamepad
    {
        get
        {
            return this.tabType == TabType.justgamepad || this.tabType == TabType.both;
        }
    }
    public bool mouse
    {
        get
        {
            return this.tabType == TabType.justkbm || this.tabType == TabType.both;
        }
    }
    //
    // Methods
    //
    public void Fill(string[] tabNames)
    {
        tabsList = tabNames;
        Fill();
        // Only this overload looks up the owning panel, so Update's modal check applies only after
        // Fill(string[]) has been called.
        panelIBelongTo = GetComponentInParent<UI_Panel>();
    }
    public void Fill()
    {
        lbh.renderDelegate += RenderTab;
        lbh.submitDelegate += SubmitTab;
        lbh.FillList(tabsList.Length);
        // Starts on the first tab and raises tabChanged; it reads items[0], so tabsList needs at
        // least one entry.
        SubmitTab(0, lbh.uiList.items[0].transform);
    }
    /// <summary>
    /// Per-tab disabled flags, created at tabsList's length on the first DisableTab call.
    /// </summary>
    private bool[] tabsDisabled;
    public void DisableTab(int index)
    {
        if (tabsDisabled == null || tabsDisabled.Length == 0)
        {
            tabsDisabled = new bool[tabsList.Length];
        }
        tabsDisabled[index] = true;
        // Refill so RenderTab applies the disabled button state and colour.
        lbh.FillList(tabsList.Length);
    }
    public void SelectTab(int index)
    {
        SubmitTab(index, lbh.uiList.items[index].transform);
    }
    public void SubmitTab(int index, Transform root)
    {
        // Submitting a disabled tab is ignored: currentTab stays as it was and no event fires.
        if (HelperMonkey.SafeFetch(index, tabsDisabled))
        {
            return;
        }
        if (gamepad)
        {
            for (int i = 0; i < lbh.uiList.items.Length; i++)
            {
                // The selected tab's image turns white and the rest take col; the refill below
                // then repaints disabled tabs with disabledCol when hasDisabledColor is set.
                lbh.uiList.items[i].transform.Find("else").GetChild(0).GetComponent<Image>().color = index == i ? Color.white : col;
            }
        }
        // currentTab must be set before the refill, since RenderTab compares each row against it.
        currentTab = index;
        if (tabChanged != null)
        {
            tabChanged(index, root);
        }
        lbh.FillList(tabsList.Length);
    }
    private void RenderTab(int index, Transform root)
    {
        // Every text component in the row receives the same label.
        foreach (TMP_Text label in root.GetComponentsInChildren<TMP_Text>())
        {
            label.text = tabsList[index];
        }
        bool isDisabled = HelperMonkey.SafeFetch(index, tabsDisabled);
        if (mouse)
        {
            Transform highlight = root.Find("kbm/highlight");
            if (highlight != null)
            {
                // The current tab shows its highlight and hides its button, so only the other tabs
                // stay clickable.
                highlight.gameObject.SetActive(index == currentTab);
            }
            GameObject buttonObject = root.GetComponentInChildren<AltButtonJuice2>(true).gameObject;
            buttonObject.SetActive(index != currentTab);
            if (isDisabled)
            {
                buttonObject.GetComponent<AltButtonJuice2>().Disable(true);
            }
            else
            {
                buttonObject.GetComponent<AltButtonJuice2>().UnDisable(true);
            }
        }
        if (hasDisabledColor && isDisabled)
        {
            root.Find("else").GetChild(0).GetComponent<Image>().color = disabledCol;
        }
    }
    private void Update()
    {
        // Tab buttons are ignored while the owning panel's CalcModalBlocks returns false.
        if (panelIBelongTo != null && !panelIBelongTo.CalcModalBlocks())
        {
            return;
        }
        InputController inputController;
        Rewired.Player player;
        InputController.GetInputObjects(out inputController, out player);
        if (TabUpBtn(inputController, player))
        {
            // Wraps forward: with three tabs and currentTab 2, next is 3 % 3 = 0.
            int next = currentTab + 1;
            next %= tabsList.Length;
            SubmitTab(next, lbh.uiList.items[next].transform);
            return;
        }
        if (TabDownBtn(inputController, player))
        {
            int previous = currentTab - 1;
            if (previous < 0)
            {
                // Wraps backward: from tab 0 with three tabs, -1 + 3 gives 2.
                previous += tabsList.Length;
            }
            previous %= tabsList.Length;
            SubmitTab(previous, lbh.uiList.items[previous].transform);
        }
    }
    private bool TabUpBtn(InputController input, Rewired.Player controller)
    {
        // In bumpers mode either the tab-right button or hot-item-up advances; triggers mode uses
        // the subtab-right button only.
        if (inputMode != InputMode.triggers)
        {
            return input.TabRightBtn(controller) || input.HotItemUp(controller);
        }
        return input.SubtabRightBtn(controller);
    }
    private bool TabDownBtn(InputController input, Rewired.Player controller)
    {
        if (inputMode != InputMode.triggers)
        {
            return input.TabLeftBtn(controller) || input.HotItemDown(controller);
        }
        return input.SubtabLeftBtn(controller);
    }
    //
    // Nested Types
    //
    public enum InputMode
    {
        triggers,
        bumpers
    }
    public delegate void TabDelegate(int index, Transform root);
    public enum TabType
    {
        both,
        justkbm,
        justgamepad
    }
}
