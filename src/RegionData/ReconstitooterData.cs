/*
 * Saveable state for one machine, keyed by identifier, that turns queued items into slurry.
 * ProcessItem queues an item, logs statistics and raises OnProcessItem. Tick moves the front item
 * forward by amt, and each whole unit of accumulated progress yields one slurry. A partial unit
 * above 0.9 is rounded up when an item finishes. Instances live in WorldManager's reconstitooters
 * list, created by Add and found by Get.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Stats;

namespace RegionData
{

    [Serializable]
    public class ReconstitooterData : SaveableClass
    {
        public string identifier;
        public List<CollectableItem> processingItems;
        public float currentItem_progress;
        public float slurryBuffer;
        public int slurry;

        public event Action OnProcessItem;

        public event Action OnAddSlurry;


        public void ProcessItem(CollectableItem template)
        {
            if (processingItems == null) processingItems = new List<CollectableItem>();
            processingItems.Add(template);
            // Items with this reference also log the can statistic; every item logs the general
            // one.
            if (template.referenceUUID == "0aeb9d3a37f04964198633c3cea10d3c")
            {
                ManagerSingleton<Statistics>.I().LogAction(ActionType.reconstitootedACan, 1);
            }
            ManagerSingleton<Statistics>.I().LogAction(ActionType.reconstitootedAmItem, 1);

            if (OnProcessItem != null) OnProcessItem.Invoke();
        }

        public void Tick(float amt)
        {


            // Nothing accrues while the queue is empty.
            if (processingItems == null || processingItems.Count == 0) return;
            CollectableItem currentCollItem = processingItems[0];
            currentItem_progress += amt;
            slurryBuffer += amt;

            // Example with slurryValue 2.5 and amt 0.5: slurry is added at progress 1.0 and 2.0,
            // then the item finishes with 0.5 buffered, which is not above 0.9 and is dropped, for
            // 2 slurry. Progress past slurryValue is also discarded.
            if (currentItem_progress >= currentCollItem.slurryValue)
            {
                processingItems.RemoveAt(0);
                currentItem_progress = 0;
                UI_NewReconstitooter.RefreshIfInstanced(true);
                if (slurryBuffer > 0.9f) AddSlurry();
                slurryBuffer = 0;
            }

            // After an item finishes the buffer is 0, so this cannot add a second slurry in the
            // same tick.
            if (slurryBuffer >= 1) AddSlurry();
        }

        void AddSlurry()
        {
            // Clearing the buffer here means one call yields one slurry, whatever excess over 1
            // had built up.
            slurryBuffer = 0;
            slurry++;
            UI_NewReconstitooter.RefreshIfInstanced(false);
            if (OnAddSlurry != null) OnAddSlurry.Invoke();

        }

        public static ReconstitooterData Get(string id)
        {
            // A null list is treated as empty; the first entry with a matching identifier is
            // returned, otherwise null.
            for (int i = 0; i < (ManagerSingleton<WorldManager>.I().reconstitooters == null ? 0 : ManagerSingleton<WorldManager>.I().reconstitooters.Count); i++)
            {
                if (ManagerSingleton<WorldManager>.I().reconstitooters[i].identifier == id) return ManagerSingleton<WorldManager>.I().reconstitooters[i];
            }
            return null;
        }



        /// <summary>
        /// Add does not check for an existing identifier, and Get returns the earliest match.
        /// </summary>
        public static ReconstitooterData Add(string id)
        {
            if (ManagerSingleton<WorldManager>.I().reconstitooters == null) ManagerSingleton<WorldManager>.I().reconstitooters = new List<ReconstitooterData>();

            var data = new ReconstitooterData();
            data.identifier = id;

            ManagerSingleton<WorldManager>.I().reconstitooters.Add(data);

            return data;
        }

        public int savedIndex { get; set; }
        public bool isSaved { get; set; }
        public bool isImportantInstance => true;

        public void Save(OobSave.NewSaveManager saveManager)
        {
            new OobSave.RegionDataReconstitooterData_Save().Save(saveManager, this);
        }
    }
}
