/*
 * An interactable that opens the player shop upgrade catalog when the interact button, 0, is
 * pressed. Other buttons add no action, and it can always be interacted with.
 */
using UnityEngine;

public class ShopUpgradeInteractor : MonoBehaviour, IInteractable
{
    public bool CanBeInteractedWith()
    {
        return true;
    }

    public string[] FetchHeaders()
    {
        return new string[0];
    }

    public void DetermineAction(PlayerInteraction i)
    {
        if (i.btnPress == 0) //Interact
        {
            i.completeAction += CheckUpgrades;
        }
    }

    public void CheckUpgrades(PlayerInteraction i)
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_PlayerShopCatalog>().Init();
    }
}
