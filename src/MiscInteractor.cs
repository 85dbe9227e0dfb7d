/*
 * Interaction target whose action depends on interactorType. For patootCart, completing the
 * interaction initialises the patoot groups panel; no other branch queues an action.
 */
using UnityEngine;
using static PlayerInteraction;

public class MiscInteractor : MonoBehaviour, IInteractable
{
    public InteractorType interactorType;
    public enum InteractorType
    {
        patootCart,

    }

    public bool CanBeInteractedWith()
    {
        return true;
    }

    public void DetermineAction(PlayerInteraction i)
    {
        if(interactorType == InteractorType.patootCart)
        {
            // Added to completeAction, so the panel opens when the interaction completes, not
            // here.
            i.completeAction += delegate (PlayerInteraction a)
            {
                ManagerSingleton<UIManager>.I().GetPanel<UI_PatootGroups>().Init();
                return;
            };
            return;
        }
    }

    public string[] FetchHeaders()
    {
        return new string[] { };
    }
}
