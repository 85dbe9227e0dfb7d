/*
 * A modal that shows a progress message, runs a caller-supplied action, then shows a done message
 * and closes. Callers subscribe to action before Go or Go_Delete. Go_Routine waits 0.5 s, invokes
 * and clears action, swaps the text after 0.35 s and closes 0.35 s later, about 1.2 real seconds
 * in all.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_Saving : UI_Panel, IRecordInstance
{
    public static UI_Saving instance;

    public static TextObject savingMsg;
    public static TextObject savedMsg;
    public static TextObject deletingMsg;
    public static TextObject deletedMsg;
    public static TextObject repairingMsg;
    public static TextObject repairedMsg;

    public void RecordInstance()
    {
        instance = this;
    }

    public delegate void DoThis();
    public event DoThis action;

    public static void LocalizeStrings()
    {
        savingMsg = TextObject.Create("UI_Misc/modalMsg_saving", "Saving...", "");
        savedMsg = TextObject.Create("UI_Misc/modalMsg_saved", "Game saved!", "");
        deletingMsg = TextObject.Create("UI_Misc/modalMsg_deleting", "Deleting...", "");
        deletedMsg = TextObject.Create("UI_Misc/modalMsg_deleted", "Save deleted!", "");
        repairedMsg = TextObject.Create("UI_Misc/modalMsg_repaired", "Repairing Complete!", "");
        repairingMsg = TextObject.Create("UI_Misc/modalMsg_repairing", "Repairing...", "");
    }

    public void Go()
    {
        Go_Generic(savingMsg);
        StartCoroutine(Go_Routine(savedMsg));
    }

    public void Go_Generic(TextObject msg)
    {
        // Relies on TextObject converting to a string.
        GetComponentInChildren<TMP_Text>().text = msg;
    }

    public void Go_Delete()
    {
        GetComponentInChildren<TMP_Text>().text = deletingMsg;
        StartCoroutine(Go_Routine(deletedMsg));
    }

    IEnumerator Go_Routine(string msg)
    {
        yield return new WaitForSecondsRealtime(0.5f);
            // action needs a subscriber by this point, because it is invoked directly.
            action();
        action = null; // don't need to do another action once this is being closed; this just removes the action for the instance
        yield return new WaitForSecondsRealtime(0.35f);
        GetComponentInChildren<TMP_Text>().text = msg;
        yield return new WaitForSecondsRealtime(0.35f);
        BeginClose();
    }

    public static bool ClosingOrClosed()
    {
        // A missing instance counts as closed.
        if (instance == null)
        {
            return true;
        }
        if (instance.closing == true)
        {
            return true;
        }
        return false;
    }

}
