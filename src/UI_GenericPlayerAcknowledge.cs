/*
 * Modal acknowledgement panel: Init sets its message, RecordInstance stores it as the static
 * instance, Update runs the shared modal behaviour every frame, and Acknowledge closes it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using Rewired;

public class UI_GenericPlayerAcknowledge : UI_Panel, IRecordInstance
{
    public static UI_GenericPlayerAcknowledge instance;
    public ContainedText buttonMsgT;

    public void Init(TextObject buttonMsg)
    {
        buttonMsgT.text = buttonMsg;
    }

    public void RecordInstance()
    {
        instance = this;
    }

    // Update is called once per frame
    public void Update()
    {
        ManagerSingleton<UIManager>.I().DefaultModalBehav(this, null);
    }

    public void Acknowledge()
    {
        BeginClose();
    }
}
