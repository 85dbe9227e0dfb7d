/*
 * Lets the player open a town project's start panel by interacting with this object while the
 * project is available. Confirming the panel begins the project.
 */
using UnityEngine;

namespace TownProjects
{
    public class TownProjectInteractor : MonoBehaviour, IInteractable
    {
        [SerializeField]
        private TownProjectTag townProjectTag;

        public void DetermineAction(PlayerInteraction i)
        {
            // Only button press 0 registers an action, and Look runs when the interaction
            // completes.
            if (i.btnPress == 0)
            {
                i.completeAction += Look;
            }
        }

        public bool CanBeInteractedWith()
        {
            return TownProjectState.Get(townProjectTag).Status == TownProjectStatus.available;
        }

        public string[] FetchHeaders()
        {
            return new string[0];
        }

        private void Look(PlayerInteraction i)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTaskInitiate>().Init(townProjectTag, base.transform.parent);
            // BeginTownProject is attached to the panel's action rather than called here.
            UI_TinstleTaskInitiate.instance.action += BeginTownProject;
        }

        private void BeginTownProject()
        {
            TownProjectState.Get(townProjectTag).Begin();
        }
    }
}
