/*
 * Shows tutorial messages one page at a time in a scrolling text box and runs a completion
 * callback or closes after the last page. Show fetches the panel variant for the tutorial's type
 * and calls DisplayText. That starts a coroutine which waits for any current scroll, applies the
 * tutorial's layout and writes the page at index. When index is out of range it resets to 0 and
 * runs doneAction or closes. On confirm, Update moves to the next page once the text is complete,
 * or finishes an unfinished scroll. Update also keeps the tutorial arrow and the battle HUD panels
 * in line with the current special behaviour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;


public class UI_TutorializedText : UI_Panel, IRecordInstance
{    
    public static UI_TutorializedText instance;
    /// <summary>
    /// Show casts the type to int as the panel index, and the two passive types make Update return
    /// before reading input.
    /// </summary>
    public enum TutorializedTextType { passiveNPC=0, legacy_dontUse=1, legacy_dontUse2 = 2, activeModal=3, passive = 4, activeNonModal = 5}

    //ivars....
    public RectTransform.Axis test;
    public NewScrollingText scrollingText;
    public RectTransform container;
    string[] messages;

    Canvas canvas;

    /// <summary>
    /// Not reset by DisplayText, so a new Show continues from the current page unless the previous
    /// run wrapped it back to 0.
    /// </summary>
    public int index;

    public bool skipIfInput = true;
    /// <summary>
    /// Stays false until the end of the first Update after DisplayText, so a confirm press in that
    /// frame cannot cut short text just shown from outside.
    /// </summary>
    bool skippedFrame;

    TutorialTextObject.SpecialBehaviour currentBe;

    [NonSerialized]
    public TutorialTextObject tutorialText_Current;


    //-------------------------------------------//
    //              Instance                     //
    //-------------------------------------------//

    public void RecordInstance()
    {
        instance = this;
    }
    public delegate void DoThis();

    /// <summary>
    /// Cleared before it is invoked through doneActionCopy, so a callback that subscribes a new
    /// action for the next sequence keeps that subscription.
    /// </summary>
    public event DoThis doneAction;
    public event DoThis doneActionCopy;
    

    public void DisplayText(string[] msgs, TutorialTextObject t = null)
    {
        if (t != null) SetSpecial(t.specialBehaviour);

        skippedFrame = false;
        StartCoroutine(DisplayTextRoutine(msgs, t));
    }

    void CanvasPlaneDistance()
    {
        if (canvas == null)
        {
            canvas = GetComponent<Canvas>();
        }

        if (canvas != null)
        {
            canvas.planeDistance = (UI_GrumboireModal.instance == null) ? 54 : 110;
        }
    }

    IEnumerator DisplayTextRoutine(string[] msgs, TutorialTextObject t = null)
    {
        // The next page waits until the current text stops scrolling, so pages never overwrite
        // each other mid-write.
        while (scrollingText.Scrolling())
        {
            yield return null;
        }

        if (HelperMonkey.OutOfRange( index , msgs.Length))
        {
            index = 0;

            if (doneAction != null)
            {
                doneActionCopy = doneAction;
                doneAction = null;
                // The yield break skips both BeginClose and the reset of the special behaviour, so
                // the callback decides what happens next.
                doneActionCopy();
                doneActionCopy = null;
                yield break;
            }
            else
            {
                BeginClose();
            }

            SetSpecial(TutorialTextObject.SpecialBehaviour.none);
            yield break;
        }

        // Stored so that Update can request the next page from the same array.
        messages = msgs;

        if (t != null)
        {
            container.anchorMin = new Vector2(t.anchor.x, t.anchor.y);
            container.anchorMax = new Vector2(t.anchor.x, t.anchor.y);
            container.pivot = new Vector2(t.anchor.x, t.anchor.y);
            container.anchoredPosition = t.position;
            // With resizeTextBox set, only the text's width comes from the tutorial and the
            // container size is left as it is.
            if (!t.resizeTextBox)
            {
                container.sizeDelta = t.size;
            }
            else
            {
                ((RectTransform)scrollingText.transform).sizeDelta = new Vector2(t.size.x, -1);
            }
        }

        string str = msgs[index];
        str = DialogueHelper.CtrlModeSpecificReplacements(str);
        if (t != null && t.overrideFontSize > 0)
        {
            scrollingText.GetComponent<TMP_Text>().fontSize = t.overrideFontSize;
        }
        // The resize flag is passed on only when a tutorial object was given; plain message arrays
        // never resize.
        scrollingText.BeginWrite(str, t == null ? false : t.resizeTextBox);
        
        yield break;
    }

    void Update()
    {
        if (closing) return;

        CanvasPlaneDistance();

        HideInappropriatePanels();

        if (CurrentTut() != null && CurrentTut().usesArrow)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_TutorialPointer>().PointAt(CurrentTut().arrowPos_l, CurrentTut().arrowRot_l, CurrentTut().arrowPivot_l);
        }

        // Passive tutorials take no input, so they leave the screen only through End or a later
        // Show.
        if (CurrentTut() != null && (CurrentTut().type == TutorializedTextType.passiveNPC || CurrentTut().type == TutorializedTextType.passive)) return;
        
        InputController.GetInputObjects(out var ic, out var pl);

        if (ic.ConfirmButton(pl))
        {
            if (scrollingText.IsComplete())
            {
                index++;
                // Passing CurrentTut reapplies the tutorial's anchor, size and special behaviour
                // for each page.
                DisplayText(messages, CurrentTut());
            }
            else if (skippedFrame && skipIfInput && !scrollingText.IsComplete())
            {
                scrollingText.End();
            }
        }
        if (!skippedFrame) skippedFrame = true;
    }

    //Turn off all other normal hud panels except for tutorial story special behaviors
    void HideInappropriatePanels()
    {
        // Runs every frame, so battle HUD panels that something else shows are hidden again while
        // a tutorial behaviour is active; none shows both again.
        switch (currentBe)
        {
            case TutorialTextObject.SpecialBehaviour.showBeats:
                UI_BattleOobletButtons.PleaseHide();
                UI_BattleOobletSelector.PleaseShow();
                break;
            case TutorialTextObject.SpecialBehaviour.showCards:
                UI_BattleOobletButtons.PleaseHide();
                UI_BattleOobletSelector.PleaseHide();
                break;
            case TutorialTextObject.SpecialBehaviour.none:
                UI_BattleOobletButtons.PleaseShow();
                UI_BattleOobletSelector.PleaseShow();
                break;
            default:
                break;
        }
    }

    void SetSpecial(TutorialTextObject.SpecialBehaviour be)
    {
        currentBe = be;
    }

    public static bool ClosedOrClosing()
    {
        if (instance==null)
        {
            return true;
        }

        if (instance.closing)
        {
            return true;
        }

        return false;
    }

    // Used for displaying text via the new system!
    public static void Show(TutorialTextObject t)
    {
        string[] scrollingSegments = t.tutorialTexts;

        // The panel index comes from the tutorial type, so each type can use its own panel
        // variant.
        ManagerSingleton<UIManager>.I().GetPanel<UI_TutorializedText>(null, (int)t.type).DisplayText(scrollingSegments, t);

        instance.tutorialText_Current = t;
    }

    //Used by NPCs to avoid overlaps
    public static void ShowIfNotShowing(TutorialTextObject t)
    {
        // Calling this again with the tutorial already current does nothing, so an NPC can call it
        // every frame without restarting the text.
        if (CurrentTut() == null || CurrentTut() != t) Show(t);
    }

    public static void End()
    {
        if (ClosedOrClosing())
        {
            return;
        }
        // Unlike running out of pages, End does not invoke doneAction.
        instance.tutorialText_Current = null;
        instance.SetSpecial(TutorialTextObject.SpecialBehaviour.none);
        instance.BeginClose();
    }
    public static TutorialTextObject CurrentTut()
    {
        if (instance == null) return null;
        return instance.tutorialText_Current;
    }
}
