/*
 * Captures GameManager's clock, day tags, feature switches and dialogue substitutions in a
 * serializable record and restores them. Save turns the DayTag list into an int array, the
 * systemToggle link into an index from GetSaved, and the string lists into arrays. Load rebuilds
 * the lists, casts the ints back to DayTag and resolves the toggle from listOfSystemToggle. Both
 * directions wrap their work in try/catch blocks that log errors with stage labels instead of
 * throwing. When Load has no target, it adds a GameManager to a new GameObject, then sets loaded
 * and calls OnLoad.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OobSave
{
    [System.Serializable]
    public class GameManager_Save : SaveyDavey
    {
        public bool alwaysFast;

        public int timeOfDayInTicks;
        public float ticksAsFloat;
        public int day;
        public int overnightSleepCounter;
        /// <summary>
        /// Day tags are stored as enum ints and cast back to GameManager.DayTag in Load, so the
        /// enum's numbering has to stay stable between saving and loading.
        /// </summary>
        public int yesterdayTag;
        public int todayTag;
        public int tomorrowTag;
        public int[] historicalDays;
        public bool gameRunning;
        public bool[] eventChains;
        public int systemToggle;
        public string[] dialogue_replaceThis;
        public string[] dialogue_withThis;
        public int specialFeature_tenMinuteLoopFrom;
        public bool specialFeature_tenMinuteLoop;
        public bool specialFeature_balloonCallerDisabled;
        public bool specialFeature_lockMeedsSeeds;
        public bool specialFeature_cannotFleeBattle;
        public bool specialFeature_disableMerchants;
        public bool specialFeature_disableFarming;
        public bool specialFeature_doNotAlertQuests;
        public bool specialFeature_pauseFarmProgress;
        public bool eventOccured_wishiesSplained;
        public Vector3[] lastCoopEnteredPositionRotation;

        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            // A null source makes this check throw. The error is logged and execution moves on to
            // the main block, where the same null is caught again as a general save error.
            try {if (source.isSaved) { return; }}
            catch(System.Exception E){Debug.LogError("Save error (source): " + E);}

            try 
			{
                GameManager se = source as GameManager;

                //vars 
                #region Vars
                alwaysFast = se.alwaysFast;
                timeOfDayInTicks = se.timeOfDayInTicks;
                ticksAsFloat = se.ticksAsFloat;
                day = se.day;
                overnightSleepCounter = se.overnightSleepCounter;
                yesterdayTag = (int)se.yesterdayTag;
                todayTag = (int)se.todayTag;
                tomorrowTag = (int)se.tomorrowTag;
                // A null historicalDays list is saved as an empty array, not as null; a list of
                // two DayTags whose values are 1 and 4 becomes the array [1, 4].
                historicalDays = se.historicalDays == null ? new int[0] : new int[se.historicalDays.Count];
                for (int i = 0; i < historicalDays.Length; i++)
                {
                    historicalDays[i] = (int)se.historicalDays[i];
                }
                gameRunning = se.gameRunning;
                eventChains = se.eventChains;
                // Stored as the int from GetSaved and resolved again in Load through
                // GetLoadedObject over listOfSystemToggle.
                systemToggle = sm.GetSaved(se.systemToggle);
                // Null string lists stay null here, and Load then leaves the matching list on the
                // target untouched rather than clearing it.
                dialogue_replaceThis = se.dialogue_replaceThis == null ? null : se.dialogue_replaceThis.ToArray();
                dialogue_withThis = se.dialogue_withThis == null ? null : se.dialogue_withThis.ToArray();
                specialFeature_tenMinuteLoopFrom = se.specialFeature_tenMinuteLoopFrom;
                specialFeature_tenMinuteLoop = se.specialFeature_tenMinuteLoop;
                specialFeature_balloonCallerDisabled = se.specialFeature_balloonCallerDisabled;
                specialFeature_lockMeedsSeeds = se.specialFeature_lockMeedsSeeds;
                specialFeature_cannotFleeBattle = se.specialFeature_cannotFleeBattle;
                specialFeature_disableMerchants = se.specialFeature_disableMerchants;
                specialFeature_disableFarming = se.specialFeature_disableFarming;
                specialFeature_doNotAlertQuests = se.specialFeature_doNotAlertQuests;
                specialFeature_pauseFarmProgress = se.specialFeature_pauseFarmProgress;
                eventOccured_wishiesSplained = se.eventOccured_wishiesSplained;
                lastCoopEnteredPositionRotation = se.lastCoopEnteredPositionRotation;

                //o
                #endregion
                

                try 
				{
					se.savedIndex = sm.SaveThis(SaveyDavey.SD().listOfGameManager, this);
            		sm.LogSavedFile(source);
				}
				catch(System.Exception E){Debug.LogError("Save error (end): " + E);}
			}
			catch(System.Exception E){Debug.LogError("Save error: " + E);}
        }

        public override void Load(SaveableClass d = null)
        {
            if (isLoaded) { return; }

            try {GameManager item = d as GameManager;

			// With no GameManager passed in, a new GameObject is created to host one, so the
			// restored values land on that new component.
			if(item == null) { item = new GameObject().AddComponent<GameManager>(); }

            NewSaveManager m = SM();
            NewSaveManager.AllSaveableData dat = SD();

            try	{//Vars
                #region Vars
                item.alwaysFast = alwaysFast;
                item.timeOfDayInTicks = timeOfDayInTicks;
                item.ticksAsFloat = ticksAsFloat;
                item.day = day;
                item.overnightSleepCounter = overnightSleepCounter;
                item.yesterdayTag = (GameManager.DayTag)yesterdayTag;
                item.todayTag = (GameManager.DayTag)todayTag;
                item.tomorrowTag = (GameManager.DayTag)tomorrowTag;
                item.historicalDays = new System.Collections.Generic.List<GameManager.DayTag>();
                // A null array gives zero iterations and leaves historicalDays as a new empty
                // list.
                for (int i = 0; i < (historicalDays == null ? 0 : historicalDays.Length); i++)
                {
                    item.historicalDays.Add((GameManager.DayTag)historicalDays[i]);
                }
                item.gameRunning = gameRunning;
                item.eventChains = eventChains;
                item.systemToggle = m.GetLoadedObject<SystemToggle, SystemToggle_Save>(systemToggle, dat.listOfSystemToggle);
                // A saved array that is not null replaces the target's list with a new one holding
                // each string in order; a null array leaves the target's list as it was.
                if (dialogue_replaceThis != null)
                {
                    item.dialogue_replaceThis = new List<string>();
                    for (int i = 0; i < dialogue_replaceThis.Length; i++)
                    {
                        item.dialogue_replaceThis.Add(dialogue_replaceThis[i]);
                    }
                }
                if (dialogue_withThis != null)
                {
                    item.dialogue_withThis = new List<string>();
                    for (int i = 0; i < dialogue_withThis.Length; i++)
                    {
                        item.dialogue_withThis.Add(dialogue_withThis[i]);
                    }
                }
                item.specialFeature_tenMinuteLoopFrom = specialFeature_tenMinuteLoopFrom;
                item.specialFeature_tenMinuteLoop = specialFeature_tenMinuteLoop;
                item.specialFeature_balloonCallerDisabled = specialFeature_balloonCallerDisabled;
                item.specialFeature_lockMeedsSeeds = specialFeature_lockMeedsSeeds;
                item.specialFeature_cannotFleeBattle = specialFeature_cannotFleeBattle;
                item.specialFeature_disableMerchants = specialFeature_disableMerchants;
                item.specialFeature_disableFarming = specialFeature_disableFarming;
                item.specialFeature_doNotAlertQuests = specialFeature_doNotAlertQuests;
                item.specialFeature_pauseFarmProgress = specialFeature_pauseFarmProgress;
                item.eventOccured_wishiesSplained = eventOccured_wishiesSplained;
                item.lastCoopEnteredPositionRotation = lastCoopEnteredPositionRotation;

                //o
                #endregion
				}
                catch(System.Exception E){Debug.LogError("Load error (2): " + E);}

                try {
                    //MUST BE AT END
                    loaded = item;
                    // Reached even when the field copy above threw and was logged, so OnLoad may
                    // run on a partly restored manager.
                    isLoaded = true;

                    item.OnLoad();}
                catch(System.Exception E){Debug.LogError("Load error (3): " + E);}
			}
			catch(System.Exception E){Debug.LogError("Load error (1): " + E);}
        }
    }
}
