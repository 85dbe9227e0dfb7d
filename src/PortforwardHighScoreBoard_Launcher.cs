/*
 * An interactable that always accepts interaction and shows no header; on the first button press
 * it requests the UI_PortforwardHighScoreBoard panel from UIManager.
 */
using UnityEngine;

public class PortforwardHighScoreBoard_Launcher : MonoBehaviour, IInteractable
{
    public bool CanBeInteractedWith()
    {
        return true;
    }

    public void DetermineAction(PlayerInteraction i)
    {
        if(i.btnPress == 0)
        {
            i.completeAction += Look;
        }
    }

    public string[] FetchHeaders()
    {
        return new string[0];
    }
    void Look(PlayerInteraction i)
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_PortforwardHighScoreBoard>();
    }
}
