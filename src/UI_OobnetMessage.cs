/*
 * Base page for message panels: each frame the button is made interactable only when the
 * scroller's bounds check for it, with a 40 margin, returns -1.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_OobnetMessage : UI_OobnetPage
{   
    public UnityEngine.UI.Button interactableButton;
    public SimpleScroller2 scroller;
    public TMP_Text[] ohcMessages;

    public virtual void CloseOobnet()
    {

    }

    
    private void Update()
    {
        bool outside = scroller.IsOutsideBounds(interactableButton.transform as RectTransform, 40f) == -1;

        interactableButton.interactable = outside;
    }
}
