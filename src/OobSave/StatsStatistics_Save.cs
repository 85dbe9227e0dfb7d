/*
 * Saves the Stats.Statistics component and restores it. Logged actions and ooblets go through the
 * save manager as indexes into their record lists, collected items and battle moves go as string
 * references, and string actions go as a plain array copy. Save and Load wrap their steps in
 * nested try blocks that log failures with Debug.LogError instead of throwing, and each message is
 * tagged so the failing stage shows in the log. Load creates a GameObject with a Statistics
 * component when none is passed in, and it finishes by calling OnLoad on the object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Stats;

namespace OobSave
{
    [Serializable]
    public class StatsStatistics_Save : SaveyDavey
    {
        public int[] loggedActions;
        public int[] loggedActionsSinceSleep;
        public int[] loggedOoblets;
        public string[] itemsPlayerHasCollected;
        public string[] loggedStringActions;
        public string[] battleMovesUsedToday;

        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            try
            {
                // The return inside the try still ends Save when the source is already saved. An
                // exception thrown here is only logged, and Save then carries on.
                if (source.isSaved)
                    return;
            }
            catch (Exception e)
            {
                Debug.LogError("Save error (source): " + e.ToString());
            }

            try
            {
                var thisdata = source as Stats.Statistics;

                // Both action lists are resolved from listOfStatsLoggedAction on load, so the same
                // save type serves the full log and the since-sleep log.
                this.loggedActions = sm.GetSavedObjects_FromList(thisdata.loggedActions);
                this.loggedActionsSinceSleep = sm.GetSavedObjects_FromList(thisdata.loggedActionsSinceSleep);
                this.loggedOoblets = sm.GetSavedObjects_FromList(thisdata.loggedOoblets);
                this.itemsPlayerHasCollected = GetRefs_FromList(thisdata.itemsPlayerHasCollected);
                this.loggedStringActions = thisdata.loggedStringActions == null ? default : thisdata.loggedStringActions.ToArray();
                this.battleMovesUsedToday = GetRefs_FromList(thisdata.battleMovesUsedToday);

                try
                {
                    // If registering the record fails, the fields already copied above stay in
                    // this record and only this stage's error is logged.
                    thisdata.savedIndex = sm.SaveThis(SD().listOfStatsStatistics, this);
                    sm.LogSavedFile(source);
                }
                catch (Exception e)
                {
                    Debug.LogError("Save error (end): " + e.ToString());
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Save error: " + e.ToString());
            }
        }

        public override void Load(SaveableClass d = default)
        {
            if (isLoaded)
                return;

            try
            {
                var data = d as Stats.Statistics;
                if (data == null)
                    data = new GameObject().AddComponent<Stats.Statistics>();

                // A failure while filling the fields is logged and loading goes on, so data may be
                // only partly filled when it is stored as loaded below.
                try
                {
                    var sm = SM();
                    var l = SD();
                    data.loggedActions = sm.GetLoadedObjects_ToList<Stats.LoggedAction, StatsLoggedAction_Save>(this.loggedActions, l.listOfStatsLoggedAction);
                    data.loggedActionsSinceSleep = sm.GetLoadedObjects_ToList<Stats.LoggedAction, StatsLoggedAction_Save>(this.loggedActionsSinceSleep, l.listOfStatsLoggedAction);
                    data.loggedOoblets = sm.GetLoadedObjects_ToList<Stats.LoggedOoblet, StatsLoggedOoblet_Save>(this.loggedOoblets, l.listOfStatsLoggedOoblet);
                    data.itemsPlayerHasCollected = LoadRefs_ToList<CollectableItem>(this.itemsPlayerHasCollected);
                    // A null saved array leaves the target's loggedStringActions as it was.
                    if (this.loggedStringActions != null)
                    {
                        data.loggedStringActions = new List<string>();
                        for (int i = 0; i < this.loggedStringActions.Length; i++)
                        {
                            data.loggedStringActions.Add(this.loggedStringActions[i]);
                        }
                    }
                    data.battleMovesUsedToday = LoadRefs_ToList<BattleMove_New>(this.battleMovesUsedToday);
                }
                catch (Exception e)
                {
                    Debug.LogError("Load error (2): " + e.ToString());
                }

                try
                {
                    // The loaded and isLoaded flags are set before OnLoad runs, so an exception
                    // from OnLoad is logged but the record still counts as loaded.
                    this.loaded = data;
                    isLoaded = true;
                    data.OnLoad();
                }
                catch (Exception e)
                {
                    Debug.LogError("Load error (3): " + e.ToString());
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Load error (1): " + e.ToString());
            }
        }
    }
}
