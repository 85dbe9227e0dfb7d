/*
 * Interactable that opens the town map panel when the primary button's action completes; it offers
 * no headers and is always interactable.
 */
using UnityEngine;

public class TownMap_Interactor : MonoBehaviour, IInteractable
{
    public bool CanBeInteractedWith()
    {
        return true;
    }

    public void DetermineAction(PlayerInteraction i)
    {
        if (i.btnPress == 0)
        {
            i.completeAction += OpenMap;
        }
    }

    void OpenMap(PlayerInteraction i)
    {
        UIManager.I().GetPanel<UI_TownMap>().Init();
    }

    public string[] FetchHeaders()
    {
        return new string[0];
    }
}
