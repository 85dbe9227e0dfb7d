/*
 * A panel that writes strings into its text slots and closes itself on the cancel button.
 */
using Rewired;
using UnityEngine;

public class UI_BigDebugText : UI_Panel, IRecordInstance
{
    public static UI_BigDebugText instance;

    public ContainedText[] text;

    public void RecordInstance()
    {
        instance = this;
    }

    public void Init(string[] disp)
    {
        // Each string goes to the slot of the same index; more strings than slots would throw, and
        // slots beyond disp keep their old text.
        for (int i = 0; i < disp.Length; i++)
        {
            text[i].SetText(disp[i]);
        }

    }

    void Update()
    {
        // Cancel is ignored while the panel is opening or closing.
        if(closing || opening) { return; }
        InputController input; Rewired.Player controller;
        InputController.GetInputObjects(out input, out controller);
        if(input.CancelBtn(controller)) { BeginClose(); }
    }
}
