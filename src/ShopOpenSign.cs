/*
 * Lets the player open or close their shop by using a sign object. An interaction queues OpenShop
 * or CloseShop according to the current shop state. Opening first checks the dialogue and
 * info-dialog guards, the time of day, whether the shop was already opened today and whether
 * anything is displayed, and voices the player's thought when a check fails. Both paths end in a
 * confirmation dialog that switches the game into dialogue state. Confirming toggles the shop,
 * returns to normal state and spins the sign, and cancelling only returns to normal state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prime31.ZestKit;

public class ShopOpenSign : MonoBehaviour, IInteractable
{
    public Transform sign;
    ITween<Vector3> spinSign;
    public bool CanBeInteractedWith()
    {
        // Interaction is blocked while the sign is still spinning from the last toggle.
        return spinSign == null || !spinSign.isRunning();
    }

    public string[] FetchHeaders()
    {
        return new string[0];
    }

    public void DetermineAction(PlayerInteraction i)
    {
        // Only button index 0 queues an action; other buttons do nothing here.
        if (i.btnPress == 0)
        {
            if (ManagerSingleton<PlayerShopManager>.I().shopIsOpen)
            {
                i.completeAction += CloseShop;
            }
            else
            {
                i.completeAction += OpenShop;
            }
        }
    }

    public void OpenShop(PlayerInteraction i)
    {
        // Ignored while a dialogue is already running or an info dialog is open, so the
        // confirmation cannot stack on top of them.
        if (ServiceSingleton<GameManager>.I().currentState == GameManager.GameState.dialogue)
        {
            return;
        }

        if (UI_InfoDialog.instance != null)
        {
            return;
        }

        if(ServiceSingleton<GameManager>.I().timeOfDayInTicks < PlayerShopLibrary.Get().openTime)
		{
            DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, UI_ShopCheckout.tooEarly.ToString(), DialogueHandler.ZoomType.none, DialogueHandler.TravelMode.playerStay);
            return;
		}

        if (ManagerSingleton<PlayerShopManager>.I().shopOpenedToday)
		{
            DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, UI_ShopCheckout.alreadyOpened.ToString(), DialogueHandler.ZoomType.none, DialogueHandler.TravelMode.playerStay);
            return;
        }

        if (ManagerSingleton<PlayerShopManager>.I().validShopDisplays.Count == 0)
        {
            DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, UI_ShopCheckout.cantOpenNoDisplays.ToString(), DialogueHandler.ZoomType.none, DialogueHandler.TravelMode.playerStay);
            return;
        }

        // The inventory is refreshed before the emptiness check reads it.
        ManagerSingleton<PlayerShopManager>.I().UpdateShopInventory();
        if(!ManagerSingleton<PlayerShopManager>.I().ShopInventoryNotEmpty())
        {
            DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, UI_ShopCheckout.noDisplayedItems.ToString(), DialogueHandler.ZoomType.none, DialogueHandler.TravelMode.playerStay);
            return;
        }

        UI_ConfirmationDialog cDialog = ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>();
        cDialog.Init(UI_ShopCheckout.openConfirmation.ToString(), -300);
        // Both callbacks are added to the dialog instance that Init has just set up; each one
        // moves the game state back to normal.
        UI_ConfirmationDialog.instance.action += ToggleShopState;
        UI_ConfirmationDialog.instance.cancelAction += CancelShopState;
        // The game enters dialogue state here, which the guards at the top of OpenShop and
        // CloseShop check.
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.dialogue);
    }

    public void CloseShop(PlayerInteraction i)
    {
        if (ServiceSingleton<GameManager>.I().currentState == GameManager.GameState.dialogue)
        {
            return;
        }

        if (UI_InfoDialog.instance != null)
        {
            return;
        }

        UI_ConfirmationDialog cDialog = ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>();
        cDialog.Init(UI_ShopCheckout.closeConfirmation.ToString(), -300);        
        UI_ConfirmationDialog.instance.action += ToggleShopState;
        UI_ConfirmationDialog.instance.cancelAction += CancelShopState;
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.dialogue);
    }

    /// <summary>
    /// Runs on confirmation: it leaves dialogue state, flips the shop's open state, then turns the
    /// sign to match.
    /// </summary>
    public void ToggleShopState()
    {
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);
        ManagerSingleton<PlayerShopManager>.I().ToggleShopState();
        RefreshSign();
    }

    void RefreshSign()
    {
        // Turns the sign to 180 degrees on Y when the shop is open and to 0 when closed, over half
        // a second; the stored tween drives CanBeInteractedWith.
        spinSign = sign.ZKlocalEulersTo(new Vector3(0, ManagerSingleton<PlayerShopManager>.I().shopIsOpen ? 180 : 0, 0), .5f).start();
    }

    public void CancelShopState()
    {
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);
    }

    IEnumerator WaitForShopToClose()
    {
        while (true)
        {
            yield return null;
        }
    }
}
