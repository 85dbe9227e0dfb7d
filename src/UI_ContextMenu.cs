/*
 * Shows a menu with one list row per action and runs the row the player chooses. Init stores three
 * parallel arrays (actions, labels and enabled flags), all read by the same list index, and hooks
 * RenderEntry and SubmitEntry into the list handler, which builds the rows. A submitted row goes
 * through Choose, which checks the index and the enabled flag, starts closing the panel and then
 * runs the action. Update closes the menu on cancel. The static constructor creates the shared
 * button labels before this class is first used.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// A small menu of named actions (use, eat, delete, drop, ...). Choosing an enabled entry closes
/// the menu and runs its action; cancel closes it without running anything.
/// </summary>
public class UI_ContextMenu : UI_Panel, IRecordInstance
{
    public static UI_ContextMenu instance;

    public static TextObject useBtn;
    public static TextObject eatBtn;
    public static TextObject assembleBtn;
    public static TextObject deleteBtn;
    public static TextObject dropBtn;
    public static TextObject removeBtn;
    public static TextObject swapBtn;
    public static TextObject downloadBtn;
    public static TextObject photoHeader;

    public TMP_Text title;
    public ListBehaviourHandler lbh;

    List<Action> actions;
    string[] names;
    bool[] interactable;

    /// <summary>
    /// Runs before any static member is first read, so the nine label objects are set by then;
    /// calling LocalizeStrings again replaces all nine with new objects.
    /// </summary>
    static UI_ContextMenu()
    {
        LocalizeStrings();
    }

    public static void LocalizeStrings()
    {
        useBtn = TextObject.Create("UI_ContextMenu/useBtn", "use");
        eatBtn = TextObject.Create("UI_ContextMenu/eatBtn", "eat");
        assembleBtn = TextObject.Create("UI_ContextMenu/assembleBtn", "assemble");
        deleteBtn = TextObject.Create("UI_ContextMenu/deleteBtn", "delete");
        dropBtn = TextObject.Create("UI_ContextMenu/dropBtn", "drop");
        removeBtn = TextObject.Create("UI_ContextMenu/removeBtn", "remove");
        swapBtn = TextObject.Create("UI_ContextMenu/swapBtn", "swap");
        downloadBtn = TextObject.Create("UI_ContextMenu/downloadBtn", "download");
        photoHeader = TextObject.Create("UI_ContextMenu/photoHeader", "photo");
    }

    public void RecordInstance()
    {
        instance = this;
    }

    /// <summary>
    /// One entry per action, labelled by names. A null interactable array enables every entry.
    /// </summary>
    public void Init(List<Action> acts, string[] btnNames, bool[] interactabilities)
    {
        actions = acts;
        names = btnNames;
        interactable = interactabilities;

        // Init blanks the title, so a title from an earlier opening does not carry over; set a new
        // one with SetTitle after Init.
        SetTitle("");

        // Without a list handler the arrays are still stored, so Choose still works by index.
        if (lbh == null)
            return;
        // Drops the handlers added by an earlier Init, so each Init ends with one render handler
        // and one submit handler.
        lbh.ResetDelegates();
        lbh.renderDelegate += RenderEntry;
        lbh.submitDelegate += SubmitEntry;
        // The row count comes from actions, not names, and a null list gives an empty menu.
        lbh.FillList(actions == null ? 0 : actions.Count);
    }

    public void SetTitle(string t)
    {
        if (title == null)
            return;
        title.text = t;
        title.gameObject.SetActive(!string.IsNullOrEmpty(t));
    }

    bool IsInteractable(int index)
    {
        // A missing or short array leaves the remaining rows enabled: with {true, false} and three
        // actions, row 1 is disabled and row 2 is enabled.
        return interactable == null || index >= interactable.Length || interactable[index];
    }

    void RenderEntry(int index, Transform root)
    {
        // If names is shorter than actions, the extra rows get an empty label.
        string label = names != null && index < names.Length ? names[index] : "";
        ContainedText ct = root.GetComponentInChildren<ContainedText>();
        if (ct != null)
            ct.text = label;
        else
        {
            // TMP_Text is used only when the row has no ContainedText.
            TMP_Text t = root.GetComponentInChildren<TMP_Text>();
            if (t != null)
                t.text = label;
        }

        AltButtonJuice2 btn = root.GetComponentInChildren<AltButtonJuice2>();
        if (btn != null)
        {
            // Both branches set the button state, so a row's enabled look follows the current
            // array.
            if (IsInteractable(index))
                btn.UnDisable();
            else
                btn.Disable();
        }
    }

    void SubmitEntry(int index, Transform root)
    {
        Choose(index);
    }

    /// <summary>
    /// The menu closes before the action runs, so an action may open another panel.
    /// </summary>
    public void Choose(int index)
    {
        // The closing check blocks a second choice while the panel is closing, and an out-of-range
        // index does nothing, for example index 3 with three actions.
        if (closing || actions == null || index < 0 || index >= actions.Count)
            return;
        if (!IsInteractable(index))
            return;

        // A null action still closes the menu.
        BeginClose();
        if (actions[index] != null)
            actions[index]();
    }

    public void Update()
    {
        // While closing, input is skipped, so cancel does not start the close again.
        if (closing)
            return;

        InputController.GetInputObjects(out InputController ic, out Rewired.Player r);
        if (ic.CancelBtn(r))
            BeginClose();
    }
}
