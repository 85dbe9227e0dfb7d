/*
 * World object that opens the Tinstle task list panel when the player interacts with it using the
 * first button; it is always interactable, shows no headers, and has the player stand at a fixed
 * distance of 1.
 */
using UnityEngine;

public class TinstleTaskLauncher : MonoBehaviour, IInteractable, IStandHelper
{
    public bool CanBeInteractedWith()
    {
        return true;
    }

    public void DetermineAction(PlayerInteraction i)
    {
        switch (i.btnPress)
        {
            // Only button 0 queues the panel to open once the interaction completes; other presses
            // add nothing.
            case 0:
                i.completeAction += OpenTinstleTaskList;
                break;
        }
    }

    public void OpenTinstleTaskList(PlayerInteraction i)
    {
        UI_TinstleTasks_New tasks = ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTasks_New>(null);
        tasks.Init();
    }

    public string[] FetchHeaders()
    {
        return new string[] { };
    }

    public NumberLibrary.MinMax GetStandDistance()
    {
        return new NumberLibrary.MinMax(1f, 1f);
    }

    public PlayerInteraction.StandRequirement GetStandRequirement()
    {
        return PlayerInteraction.StandRequirement.none;
    }
}
