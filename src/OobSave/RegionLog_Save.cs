/*
 * Saves a RegionLog, which is a ScriptableObject, and restores it. Plain values are stored
 * directly, and each nested collection of child data is stored as the int array the save manager
 * returns for it. On Load those int arrays are turned back into objects through the SD() list of
 * each child save type, so the child records have to be present in the save data. A missing target
 * is created with ScriptableObject.CreateInstance and named from the stored name.
 */
using System;
using UnityEngine;

namespace OobSave
{
    [Serializable]
    public class RegionLog_Save : SaveyDavey
    {
        public int[] herdLogs;
        public int scene;
        public int[] staticPickups;
        public int[] physicsPickups;
        public bool[] hookEverSpawned;
        public int[] backgroundPickups;
        public int[] mysteryCanGroups;
        public bool pickupsEverGenerated;
        public int[] fruitTrees;
        public int[] tippytopBoulders;
        public string name;

        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            if (source.isSaved)
                return;

            var thisdata = source as RegionLog;

            this.herdLogs = sm.GetSavedObjects_FromArray(thisdata.herdLogs);
            // The scene enum is stored as its int value and cast back to SceneTag on load; any int
            // is accepted by that cast, even one with no named member.
            this.scene = (int)thisdata.scene;
            this.staticPickups = sm.GetSavedObjects_FromList(thisdata.staticPickups);
            this.physicsPickups = sm.GetSavedObjects_FromList(thisdata.physicsPickups);
            this.hookEverSpawned = thisdata.hookEverSpawned;
            this.backgroundPickups = sm.GetSavedObjects_FromList(thisdata.backgroundPickups);
            this.mysteryCanGroups = sm.GetSavedObjects_FromList(thisdata.mysteryCanGroups);
            this.pickupsEverGenerated = thisdata.pickupsEverGenerated;
            this.fruitTrees = sm.GetSavedObjects_FromArray(thisdata.fruitTrees);
            this.tippytopBoulders = sm.GetSavedObjects_FromArray(thisdata.tippytopBoulders);
            this.name = thisdata.name;
            thisdata.savedIndex = sm.SaveThis(SD().listOfRegionLog, this);
            sm.LogSavedFile(source);
        }

        public override void Load(SaveableClass d = default)
        {
            if (isLoaded)
                return;

            var data = d as RegionLog;
            if (data == null)
            {
                // A ScriptableObject has to be made with CreateInstance rather than new. The name
                // is set here and again at the end, so both paths finish with the saved name.
                data = ScriptableObject.CreateInstance<RegionLog>();
                data.name = this.name;
            }

            var sm = SM();
            var l = SD();
            // Each collection is resolved against its matching SD() list, pairing the live type
            // with its save type. Herd logs, fruit trees and boulders come back as arrays and the
            // pickups and can groups come back as lists, which mirrors the FromArray and FromList
            // calls used in Save.
            data.herdLogs = sm.GetLoadedObjects_ToArray<HerdLog, HerdLog_Save>(this.herdLogs, l.listOfHerdLog);
            data.scene = (SceneTag)this.scene;
            data.staticPickups = sm.GetLoadedObjects_ToList<RegionLog.StaticPickupData, RegionLogStaticPickupData_Save>(this.staticPickups, l.listOfRegionLogStaticPickupData);
            data.physicsPickups = sm.GetLoadedObjects_ToList<RegionLog.PhysicsPickupData, RegionLogPhysicsPickupData_Save>(this.physicsPickups, l.listOfRegionLogPhysicsPickupData);
            data.backgroundPickups = sm.GetLoadedObjects_ToList<RegionData.BackgroundPickupGroup, RegionDataBackgroundPickupGroup_Save>(this.backgroundPickups, l.listOfRegionDataBackgroundPickupGroup);
            data.mysteryCanGroups = sm.GetLoadedObjects_ToList<RegionData.MysteryCanGroup, RegionDataMysteryCanGroup_Save>(this.mysteryCanGroups, l.listOfRegionDataMysteryCanGroup);
            data.hookEverSpawned = this.hookEverSpawned;
            data.pickupsEverGenerated= this.pickupsEverGenerated;
            data.fruitTrees = sm.GetLoadedObjects_ToArray<RegionLog.FruitTreeData, RegionLogFruitTreeData_Save>(this.fruitTrees, l.listOfRegionLogFruitTreeData);
            data.tippytopBoulders = sm.GetLoadedObjects_ToArray<RegionLog.TippyTopBoulderData, RegionLogTippyTopBoulderData_Save>(this.tippytopBoulders, l.listOfRegionLogTippyTopBoulderData);
            data.name = this.name;
            // The loaded and isLoaded flags are set only after every field is filled, so an
            // exception above leaves isLoaded false.
            this.loaded = data;
            isLoaded = true;

        }
    }
}
