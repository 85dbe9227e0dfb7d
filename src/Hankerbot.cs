/*
 * Forwards an interact-button press to the hankerbot town project's handler with this object's
 * transform, and asks the player to stand at a distance range of 1 to 1 with no stand requirement.
 */
using UnityEngine;

public class Hankerbot : MonoBehaviour, IInteractable, IStandHelper
{


    public void DetermineAction(PlayerInteraction i)
    {
        if (i.btnPress == 0)
        {
            i.completeAction += HankerBot;
        }
    }

    public bool CanBeInteractedWith()
    {
        return true;
    }


    public void HankerBot(PlayerInteraction i)
    {
        (TownProjectState.Get(TownProjects.TownProjectTag.hankerbot).EV() as TP_EventHandler_Hankerbot).InteractedWithHankerBot(transform);
    }

    public string[] FetchHeaders()
    {

        return new string[] { };
    }


    #region StandHelper


    public NumberLibrary.MinMax GetStandDistance()
    {
        return new NumberLibrary.MinMax(1, 1);
    }

    public PlayerInteraction.StandRequirement GetStandRequirement()
    {
        return PlayerInteraction.StandRequirement.none;
    }
    #endregion
}
