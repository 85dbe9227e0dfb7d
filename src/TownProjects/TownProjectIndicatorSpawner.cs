/*
 * Shows a floating indicator for one town project while its status calls for one. Start spawns it
 * at an NPC's neck or at this object. Each Update then spawns or destroys it as ShouldIndicate
 * changes, and respawns it when the project's indicator prefab changes. Each spawned indicator is
 * initialised with its target, the tag and dist.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TownProjects
{
    public class TownProjectIndicatorSpawner : MonoBehaviour
    {
        public string type = "npc";

        public TownProjectTag townProject;

        public bool useConditions;

        public bool inverseConditions;

        public List<TownProjectStatus> conditions;

        public float angle;

        public float dist = 1.3f;

        /// <summary>
        /// Null when nothing is shown, and Update uses that as the shown state; Unity's null check
        /// also treats a destroyed object as null.
        /// </summary>
        private GameObject spawnedIndicator;

        /// <summary>
        /// Remembered so Update can tell when the project's indicator prefab has changed.
        /// </summary>
        private GameObject lastSpawnedPrefab;

        private void Start()
        {
            if (ShouldIndicate(townProject))
            {
                if (type == "npc")
                {
                    Go_NPC(GetComponentInParent<NPCController>(), townProject);
                }
                else
                {
                    Go(base.transform, townProject);
                }
            }
        }

        private void Update()
        {
            bool shouldShow = ShouldIndicate(townProject);
            bool isShown = spawnedIndicator != null;
            if (shouldShow != isShown)
            {
                if (shouldShow)
                {
                    // Spawns from Update attach to this object's transform.
                    Go(base.transform, townProject);
                }
                else
                {
                    Object.Destroy(spawnedIndicator);
                }
            }
            else
            {
                if (!shouldShow)
                {
                    return;
                }

                // When the prefab differs, the old indicator is destroyed and a new one is spawned
                // from the current prefab.
                GameObject prefab = Indicator(townProject);
                if (lastSpawnedPrefab != prefab)
                {
                    Object.Destroy(spawnedIndicator);
                    Go(base.transform, townProject);
                }
            }
        }

        public bool ShouldIndicate(TownProjectTag tag)
        {
            // Outside the normal game state, indicators show only while the task initiate panel
            // exists.
            if (!ServiceSingleton<GameManager>.I().InNormalState() && UI_TinstleTaskInitiate.instance == null)
            {
                return false;
            }

            TownProjectStatus status = ManagerSingleton<WorldManager>.I().townProjects[(int)tag].Status;
            if (useConditions)
            {
                // The match is XORed with inverseConditions: with conditions [done] and inverse
                // set, it shows for every status except done.
                return conditions.Contains(status) != inverseConditions;
            }
            // Without conditions, it shows only for active and activeSeen.
            return status == TownProjectStatus.active || status == TownProjectStatus.activeSeen;
        }

        public void Go_NPC(NPCController npc, TownProjectTag townProjectTag)
        {
            Go(npc.neck, townProjectTag);
        }

        public void Go(Transform target, TownProjectTag townProjectTag)
        {
            GameObject prefab = Indicator(townProjectTag);
            spawnedIndicator = Object.Instantiate(prefab);
            spawnedIndicator.GetComponent<TownProjectIndicator>().Init(target, townProjectTag, dist);
            lastSpawnedPrefab = prefab;
        }

        public GameObject Indicator(TownProjectTag tp)
        {
            return TownProjectState.Get(tp).EV().CustomIndicator();
        }

        private void OnDestroy()
        {
        }
    }
}
