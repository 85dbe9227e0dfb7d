/*
 * A yes/no prompt that runs callbacks supplied by the caller and then closes itself. The caller
 * calls Init with the message and then subscribes, because Init clears any earlier yes
 * subscribers. Yes, HoldYes, No and AltNo each invoke their event if it has subscribers and then
 * call BeginClose. When Init marks yes as hold-only, Yes does nothing and only HoldYes answers
 * yes. While the dialog is open, Update sends the cancel input to No, which does nothing once
 * DisableCancelBtn has disabled the "nuh" button.
 */
using TMPro;
using UnityEngine;
public class UI_ConfirmationDialog : UI_Panel,IRecordInstance
{

    public static UI_ConfirmationDialog instance;

    public TMP_Text text;
    public ContainedText text2;
	public RectTransform box;
    public ContainedText yesBtn;
    public ContainedText noBtn;
    public ContainedText altNoBtn;

    /// <summary>
    /// Set by Init. When true, Yes is a no-op and the yes answer can only arrive through HoldYes.
    /// </summary>
    bool yesIsHoldOnly;

    public void RecordInstance()
    {
        instance = this;
    }

    public delegate void DoThis();

    public event DoThis action;                  // invoked when you press the yes button, unless yes is HoldOnly, in which case it is not invoked. It will later be invoked when you finish the hold phase.
    public event DoThis holdAction;             // invoked when you finish the hold action
    public event DoThis cancelAction;           // invoked when you press "no"
    public event DoThis altCancelAction;        // invoked when you press "Stop asking"   (your probably shouldn't use this)

    /// <summary>
    /// True when no dialog is recorded or the recorded one has begun closing.
    /// </summary>
    public static bool ClosedOrClosing()
    {
        if (instance == null)
        {
            return true;
        }
        if (instance.closing)
        {
            return true;
        }
        return false;
    }

    public void Init(string t,float yPos = 0, bool yesHoldOnly = false)
    {
        yesBtn.text = TextObject.Create("UI_General/confirmationDialog_yuh", "yuh");
        noBtn.text = TextObject.Create("UI_General/confirmationDialog_nuh", "nuh");
        if (altNoBtn != null)
        {
            altNoBtn.text = TextObject.Create("UI_General/confirmationDialog_stopAsking", "Stop Asking");
        }

        yesIsHoldOnly = yesHoldOnly;
        // Only the yes event is cleared here. The hold, cancel and alt-cancel subscribers from
        // earlier uses of this instance stay attached.
        action = null;

        // The plain TMP_Text gets the message when it is assigned. Otherwise the ContainedText
        // gets it.
        if (text == null)
            text2.SetText(t);

        else
            text.text = t;

        
        box.anchoredPosition = new Vector2(0, yPos);

        // The layout groups are refreshed one frame later, after the new message and button labels
        // are in place.
        HelperMonkey.I().WaitOneFrameAndThen(() => { UIManager.RefreshLayoutGroups(this.gameObject); });
    }

    public void Yes()
    {
        if (!yesIsHoldOnly)
        {
            if (action != null)
                action();
            BeginClose();
        }
    }

    public void HoldYes()
    {
        if (holdAction != null)
            holdAction();
        BeginClose();
    }

    public void No()
    {
        // After DisableCancelBtn, both the no button and the cancel input from Update stop here,
        // so the prompt can only be answered with yes.
        if (NoBtn().IsDisabled()) return;
        if (cancelAction != null)
            cancelAction();
        BeginClose();
    }

    public void AltNo()
    {
        if (altCancelAction != null)
            altCancelAction();
        BeginClose();
    }

    public void DisableCancelBtn()
    {
        NoBtn().Disable(true);
    }

    /// <summary>
    /// Finds the no button by the child object's name "nuh", not by its label. Returns null when no
    /// child matches.
    /// </summary>
    AltButtonJuice2 NoBtn()
    {
        AltButtonJuice2[] btns = GetComponentsInChildren<AltButtonJuice2>();

        foreach (AltButtonJuice2 b in btns)
        {
            if (b.gameObject.name == "nuh")
                return b;
        }
        return null;
    }
	
    public void Update()
    {
	    // Input is not read once closing has begun, so cancel is not handled again during the
	    // close.
	    if (closing)
	    {
		    return;
	    }
	    
        InputController.GetInputObjects(out InputController ic, out Rewired.Player r);

        if (ic.CancelBtn(r))
        {
            No();
        }
    }
}
