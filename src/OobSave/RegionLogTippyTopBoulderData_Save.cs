/*
 * Copies the four values of a RegionLog.TippyTopBoulderData into this serializable record and back
 * again. Save fills the record from a live object, registers it in
 * listOfRegionLogTippyTopBoulderData and stores the returned index on the source. Load writes the
 * stored values onto the given object, or onto a new one, and keeps that object in loaded.
 */
using System;
using UnityEngine;

namespace OobSave
{
    [Serializable]
    public class RegionLogTippyTopBoulderData_Save : SaveyDavey
    {
        public int monoID;
        public int lastUsedDay;
        public int spawnedID;
        public bool herdDefeated;

        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            if (source.isSaved)
                return;

            var thisdata = source as RegionLog.TippyTopBoulderData;

            this.monoID = thisdata.monoID;
            this.lastUsedDay = thisdata.lastUsedDay;
            this.spawnedID = thisdata.spawnedID;
            this.herdDefeated = thisdata.herdDefeated;

            thisdata.savedIndex = sm.SaveThis(SD().listOfRegionLogTippyTopBoulderData, this);
            sm.LogSavedFile(source);
        }

        public override void Load(SaveableClass d = default)
        {
            if (isLoaded)
                return;

            var data = d as RegionLog.TippyTopBoulderData;
            // A null argument, or one of another type (the as cast gives null), gets a fresh
            // object, so Load can rebuild the data with no target at all.
            if (data == null)
                data = new RegionLog.TippyTopBoulderData();

            data.monoID = this.monoID;
            data.lastUsedDay = this.lastUsedDay;
            data.spawnedID = this.spawnedID;
            data.herdDefeated = this.herdDefeated;

            this.loaded = data;
            isLoaded = true;
        }
    }
}
