/*
 * Interactable that, on the primary button, opens the oven crafting panel initialized with this
 * machine and its public recipeGroup and visualName fields.
 */
using UnityEngine;

public class StaticCraftingMachine : MonoBehaviour, IInteractable
{
    public string visualName;
    public Items.RecipeGroup recipeGroup;
    public void DetermineAction(PlayerInteraction i)
    {   
        if (i.btnPress == 0)
        {
            i.completeAction += Open;
        }
    }

    public void Open(PlayerInteraction i)
    {
        UIManager.I().GetPanel<UI_Oven>().Init(this);
    }

    public bool CanBeInteractedWith()
    {
        return true;
    }

    public string[] FetchHeaders()
    {
        return new string[0];
    }
}
