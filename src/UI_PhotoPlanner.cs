/*
 * Lets the player pick up to three of their current following ooblets into ordered slots and hands
 * the picks to a callback. Init builds three empty slots and wires the list's click and render
 * delegates. Each click toggles an ooblet into the lowest free slot or out of its slot, then
 * re-renders every row. Update does nothing unless this panel is the highest modal; otherwise it
 * mirrors closing onto the begin-battle button, closes on cancel and redraws each ooblet onto its
 * button. BeginBattle closes the panel and passes the slot array to onDone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_PhotoPlanner : UI_Panel, IRecordInstance
{
    public static UI_PhotoPlanner instance;

    public int modalToUse = 1;

    public ListBehaviourHandler playerOobletsList;
    public Sprite selected; public Sprite unselected;

    /// <summary>
    /// Receives an array of exactly three entries in slot order, with null for an empty slot; it is
    /// called without a null check, so it must be assigned before BeginBattle.
    /// </summary>
    public System.Action<PlayerOoblet[]> onDone;

    [NonSerialized]
    List<PlayerOoblet> slots;

    List<PlayerOoblet> playerOoblets;

    public Color selectedColor;
    public Color unselectedColor;

    public AltButtonJuice2 beginBattleButton;

    public void RecordInstance()
    {
        instance = this;
    }

    public static bool ClosingOrClosed()
    {
        return instance == null || instance.closing;
    }

    private void Awake()
    {
        // The returned panel is not used; OnPanelIsClosing later closes the generic modal through
        // CloseIfInstanced.
        ManagerSingleton<UIManager>.I().GetPanel<UI_GenericModal>(null, modalToUse);
    }

    public override void OnPanelIsClosing()
    {
        UI_GenericModal.CloseIfInstanced();
    }

    public void Init()
    {
        playerOoblets = ManagerSingleton<OobletManager>.I().GetCurrentFollowBabies();
        slots = new List<PlayerOoblet>();
        for (int i = 0; i < 3; i++)
        {
            slots.Add(null);
        }
        playerOobletsList.submitDelegate += List_PlayerOobletClick;
        playerOobletsList.rightClickDelegate += AltSubmitFollowBaby;
        playerOobletsList.xButtonDelegate += AltSubmitFollowBaby;
        playerOobletsList.renderDelegate += List_RenderPlayerOoblet;

        playerOobletsList.FillList(playerOoblets.Count);
    }

    void AltSubmitFollowBaby(int index, Transform root)
    {
    }
    

    public void DrawOobletOnButton(int oobletIndex, int buttonIndex)
    {
        // -1 is the no-selection marker, so either index being -1 draws nothing.
        if (oobletIndex == -1 || buttonIndex == -1) return;
        // Update passes the same value for both indices, so list row i always shows ooblet i.
        Transform drawHere = playerOobletsList.uiList.items[buttonIndex].transform.Find("btn/hook");
        playerOoblets[oobletIndex].stats.UIOoblet(0, true, false, false).BeDrawn(drawHere);
    }

    public void Update()
    {
        // This return comes before the closing check, so the button state is frozen while another
        // modal is on top.
        if (ManagerSingleton<UIManager>.I().highestModal != this)
        {
            return;
        }

        if (closing)
        {
            beginBattleButton.Disable();
        }
        else
        {
            beginBattleButton.UnDisable();
        }

        if (closing) return;

        Rewired.Player myInput; InputController myInputController;
        InputController.GetInputObjects(out myInputController, out myInput);

        if (myInputController.CancelBtn(myInput)) BeginClose();

        for (int i=0; i< playerOoblets.Count; i++)
        {
            DrawOobletOnButton(i, i);
        }
    }

    /// <summary>
    /// Returns the lowest null index, or -1 when all three slots are taken.
    /// </summary>
    int GetAvailableSlot()
    {
        for (int i=0; i<slots.Count;i++)
        {
            if (slots[i]==null)
            {
                return i;
            }
        }

        return -1;
    }

    public void PlayerOobletToggleOn(int index, int availableSlot)
    {
        // With all slots full, the click does nothing and the ooblet stays unselected.
        if (availableSlot == -1) return;
        slots[availableSlot] = playerOoblets[index];
    }

    public void PlayerOobletToggleOff(int oobletIndex)
    {
        int slot = GetSlotForThis(playerOoblets[oobletIndex]);
        // GetSlotForThis returns -1 for an unpicked ooblet, so the selection check must come
        // before the slot is written.
        if (OobletIsSelected(playerOoblets[oobletIndex])) slots[slot] = null;
    }

    public void Refresh()
    {
        playerOobletsList.Refresh();
    }

    public void List_RenderPlayerOoblet(int index, Transform root)
    {
        PlayerOoblet oob = playerOoblets[index];
        root.GetComponentInChildren<ToolTipper>().submit0 = TextObject.Create("UI_BattlePlanner/chooseTooltip", "choose").ToString();
        int selectIndex = GetSlotForThis(oob);
        bool isSelected = OobletIsSelected(oob);

        OobletInfoRenderer oobRen = root.GetComponentInChildren<OobletInfoRenderer>();

        oobRen.Render(oob.stats);

        //highlight...
        oobRen.oobletLevel.transform.parent.GetComponent<Image>().color = isSelected ? HelperMonkey.HexToColor(0xff6565) : HelperMonkey.HexToColor(0x6557BA);

        root.Find("btn").GetComponent<Image>().color = isSelected ? selectedColor : unselectedColor;

        // Unselected rows shrink to 85% and selected rows return to full size, tweened over 0.25 s
        // independent of timeScale.
        Vector3 buttonSize = isSelected ? Vector3.one : Vector3.one * .85f;

        root.ZKlocalScaleTo(buttonSize, .25f).setIsTimeScaleIndependent().start();
    }

    public void List_PlayerOobletClick(int index, Transform root)
    {
        int availableSlot = GetAvailableSlot();

        // With slots [A, null, null], clicking B fills slot 1; clicking A then frees slot 0, and a
        // later click on C fills slot 0 again.
        if (!OobletIsSelected(playerOoblets[index]))
        {
            PlayerOobletToggleOn(index, availableSlot);
        }
        else
        {
            PlayerOobletToggleOff(index);
        }
        
        Refresh();
    }

    public bool OobletIsSelected(PlayerOoblet oob)
    {
        // IndexOf returns -1 when the ooblet sits in no slot.
        return GetSlotForThis(oob) != -1;
    }

    public int GetSlotForThis( PlayerOoblet oob)
    {
        return slots.IndexOf(oob);
    }

    public void BeginBattle()
    {
        // Update disables the button once closing starts, so a second press after BeginClose
        // returns here and onDone runs only once.
        if (beginBattleButton.IsDisabled())
        {
            return;
        }
        BeginClose();
        onDone(slots.ToArray());
        
    }
}
