/*
 * Keeps a TMP input field locked until SelectInputField unlocks and focuses it, and locks it again
 * on the cancel button. While the field holds EventSystem focus, this object's Button and Image
 * raycasts are disabled, then restored once focus moves away.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Rewired;

public class InputFieldInteractor : MonoBehaviour
{
    public TMP_InputField inputField;
    Rewired.Player player;
    Button button;
    Image buttonImage;

    public void Start()
    {
        button = GetComponent<Button>();
        buttonImage = GetComponent<Image>();
        if (inputField)
            inputField.interactable = false;

        player = ReInput.players.GetPlayer(0);
    }

    public void SelectInputField()
    {
        if(inputField)
        {
            inputField.interactable = true;
            inputField.Select();
            inputField.ActivateInputField();
        }
    }

    public void Update()
    {
        InputController.GetInputObjects(out var c, out var p);

        if(c.CancelBtn(p) && inputField)
        {
            inputField.interactable = false;
        }

        // This check runs every frame, so the button comes back as soon as anything else is
        // selected.
        if (EventSystem.current.currentSelectedGameObject == inputField.gameObject)
        {
            button.interactable = false;
            buttonImage.raycastTarget = false;
        }
        else
        {
            button.interactable = true;
            buttonImage.raycastTarget = true;
        }
    }
}
