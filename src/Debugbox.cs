/*
 * Interactable that, when btnPress is 0, queues opening the debug box panel, initialised with
 * true, for when the interaction completes.
 */
using UnityEngine;

public class Debugbox : MonoBehaviour, IInteractable
{
    public bool CanBeInteractedWith()
    {
        return true;
    }

    public void DetermineAction(PlayerInteraction i)
    {
        if (i.btnPress == 0)
        {
            i.completeAction += OpenDebugBox;
        }
    }
    
    public void OpenDebugBox(PlayerInteraction i)
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_DebugBox>(null,0,-1).Init(true);
    }

    public string[] FetchHeaders()
    {
        return new string[0];
    }
}
