/*
 * Plain player speech bubble that registers itself as the static instance. CloseIfInstanced starts
 * closing it only when it exists and isn't already closing.
 */
using UnityEngine;

public class UI_DialogueBubble_Player : UI_NewDialogueBubble, IRecordInstance
{
    public static UI_DialogueBubble_Player instance;

    public void RecordInstance()
    {
        instance = this;
    }


    public static void CloseIfInstanced()
    {
        if (instance == null)
        {
            return;
        }

        if (instance.closing)
        {
            return;
        }

        instance.BeginClose();
    }
}
