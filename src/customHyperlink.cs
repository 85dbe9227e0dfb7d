/*
 * Makes a TMP text act as a link. Awake makes the Image transparent, stores the raw text,
 * registers hover and click handlers, and draws the idle look. Off and Over rewrite each
 * <u=1>…</u=1> span of the stored source into coloured, underlined markup, using a different
 * colour for hover. Because both start from the stored source, repeated calls do not stack markup.
 * Hovering also selects this object in the input controller, and clicking raises clickDelegate if
 * anything is subscribed.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CustomHyperlink : MonoBehaviour
{

    public TMP_Text text;
    public int hyperLinkID;

    void Awake(){
        GetComponent<Image>().color = new Color(1,1,1,0);
        // The source must be captured before Off runs, because Off replaces the text and removes
        // the <u=1> markers.
        srcText = text.text;

        AltButtonJuice2.AddUIEvent(MouseIsOver, EventTriggerType.PointerEnter, gameObject);
        AltButtonJuice2.AddUIEvent(MouseIsNotOver, EventTriggerType.PointerExit, gameObject);

        AltButtonJuice2.AddUIEvent(Click, EventTriggerType.PointerClick, gameObject);
        

        Off();
    }


    void MouseIsOver(BaseEventData eventData){
        Over();
        ManagerSingleton<InputController>.I().SelectThis(gameObject);
    }
    void MouseIsNotOver(BaseEventData eventData){
        Off();
        ManagerSingleton<InputController>.I().SelectThis(null);
    }

    void Click(BaseEventData eventData){
        if (clickDelegate != null) {
            clickDelegate();
        }
    }

    public delegate void ClickDelegate();
    public event ClickDelegate clickDelegate;



    string srcText = "";
    public void Off(){
        

        string coloriseText = srcText.Replace("<u=1>", "<color=#6F6AF6>"+"<u>");
        coloriseText = coloriseText.Replace("</u=1>", "</u>"+"</color>");

        text.text = coloriseText;
    }

    public void Over(){

        string coloriseText = srcText.Replace("<u=1>", "<color=#AC50DB>"+"<u>");
        coloriseText = coloriseText.Replace("</u=1>", "</u>"+"</color>");

        text.text = coloriseText;
    }

}
