/*
 * Runs one trash can in the world, which is one slot of a MysteryCanGroup; Init must run first
 * because grp and canIndex come from it. Interaction is ignored while garbage collection is
 * toggled off or while the group marks this slot absent. A can whose data carries the
 * townProjectHugePile tag offers the moreTrash town project while that project is available,
 * instead of being collected. Collecting reports to the group, hides the object, gives a
 * TrashItem, plays a sound and logs two statistics.
 */
using System;
using Stats;
using UnityEngine;

namespace RegionData
{
    public class MysteryCanInWorld : MonoBehaviour, IInteractable
    {
        [NonSerialized]
        private MysteryCanGroup grp;
        private int canIndex;

        public void Init(MysteryCanGroup _grp, int index)
        {
            this.canIndex = index;
            this.grp = _grp;
        }

        public void DetermineAction(PlayerInteraction i)
        {
            if (!SystemToggle.Get().collectGarbage) return;

            if (!grp.present[this.canIndex])
                return;

            if (i.btnPress == 0)
            {
                // This check comes first, so an available project blocks collecting this can.
                if(grp.CanData(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn(), grp.prefabIndex).specialTag == "townProjectHugePile" && TownProjectState.Get(TownProjects.TownProjectTag.moreTrash).Status == TownProjects.TownProjectStatus.available)
                {
                    i.completeAction += Look;
                    return;
                }
                
                // Pickup animation, 0.4 delay and energy cost 2 are set before CollectTrash runs
                // on completion.
                i.animationTag = PlayerAnimationLibrary.Get().pickupTrashAnimation;
                i.SetDelay(0.4f);
                i.completeAction += CollectTrash;
                i.energyCost = 2;
            }
        }

        void Look(PlayerInteraction i)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTaskInitiate>().Init(TownProjects.TownProjectTag.moreTrash, transform.parent);
            // Subscribes again on each Look; the panel's action begins the project.
            UI_TinstleTaskInitiate.instance.action += BeginTownProject;


        }

        void BeginTownProject()
        {

            TownProjectState.Get(TownProjects.TownProjectTag.moreTrash).Begin();
        }

        void CollectTrash(PlayerInteraction i)
        {
            // The group is told before the object is disabled, so its present slot is updated
            // first.
            grp.CanCollected(transform, canIndex);

            gameObject.SetActive(false);
            var itm = FullItemLibrary.Get().GetItem("TrashItem");
            InventoryManager.PlayerInventoryGetItem(itm, true);
            AudioLibrary.Get().harvest.PlayRandom();
            
            ManagerSingleton<Statistics>.I().LogAction(ActionType.cleanedUpTrash, 1);
            ManagerSingleton<Statistics>.I().LogAction_SpecificItem(ActionType.forageableCollected_specific, itm, 1);
            

        }

        public bool CanBeInteractedWith() => SystemToggle.Get().collectGarbage;

        public string[] FetchHeaders() => new string[]{};
    }
}
