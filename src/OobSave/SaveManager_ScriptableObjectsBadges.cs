/*
 * Save records for the badge system. BadgesBadgeManager_Save stores the manager's badge states as
 * an int array from GetSavedObjects_FromArray, plus a greetings counter and two string lists
 * copied into arrays. Its Load rebuilds the BadgeState array from listOfBadgesBadgeState and the
 * lists, creating a BadgeManager on a new GameObject when none is given, and then calls OnLoad.
 * BadgesBadgeState_Save copies the two flags of one BadgeState. The manager record wraps its work
 * in try/catch blocks that log errors by stage rather than throw.
 */
using System.Collections.Generic;
using UnityEngine;
using Badges;

namespace OobSave
{
    [System.Serializable]
    public class BadgesBadgeManager_Save : SaveyDavey
    {
        public int[] badgeStates;
        public int badgeGreetingsUsed;
        public string[] recievedSparkleRewards;
        public string[] recievedShopUpgrades;

        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            // A null source makes this check throw; the error is logged and the main block then
            // fails on the same null and logs a general save error.
            try {if (source.isSaved) { return; }}
            catch(System.Exception E){Debug.LogError("Save error (source): " + E);}

            try 
			{
                BadgeManager se = source as BadgeManager;

                //lists
                #region Lists
                badgeStates = sm.GetSavedObjects_FromArray(se.badgeStates);

                //o
                #endregion
                
                //vars 
                #region Vars
                badgeGreetingsUsed = se.badgeGreetingsUsed;
                // A null list is stored as null, and Load then leaves the manager's own list as it
                // is.
                recievedSparkleRewards = se.recievedSparkleRewards == null ? null : se.recievedSparkleRewards.ToArray();
                recievedShopUpgrades = se.recievedShopUpgrades == null ? null : se.recievedShopUpgrades.ToArray();

                //o
                #endregion

                try {se.savedIndex = sm.SaveThis(SaveyDavey.SD().listOfBadgesBadgeManager, this);
                    sm.LogSavedFile(source);}
                catch(System.Exception E){Debug.LogError("Save error (end): " + E);}
			}
			catch(System.Exception E){Debug.LogError("Save error: " + E);}
        }

        public override void Load(SaveableClass d = null)
        {
            if (isLoaded) { return; }

            try {BadgeManager item = d as BadgeManager;

			// Without a target, a new GameObject is created to carry a BadgeManager for the
			// restored data.
			if(item == null) { item = new GameObject().AddComponent<BadgeManager>(); }

            NewSaveManager m = SM();
            NewSaveManager.AllSaveableData dat = SD();

            try {//Lists
                #region Lists
                item.badgeStates = m.GetLoadedObjects_ToArray<BadgeState, BadgesBadgeState_Save>(this.badgeStates, dat.listOfBadgesBadgeState);

                //o
                #endregion
                //Vars
                #region Vars
                item.badgeGreetingsUsed = badgeGreetingsUsed;
                if (recievedSparkleRewards != null)
                {
                    item.recievedSparkleRewards = new List<string>();
                    for (int i = 0; i < recievedSparkleRewards.Length; i++)
                    {
                        item.recievedSparkleRewards.Add(recievedSparkleRewards[i]);
                    }
                }
                if (recievedShopUpgrades != null)
                {
                    item.recievedShopUpgrades = new List<string>();
                    for (int i = 0; i < recievedShopUpgrades.Length; i++)
                    {
                        item.recievedShopUpgrades.Add(recievedShopUpgrades[i]);
                    }
                }
                //o
                #endregion
            }
            catch(System.Exception E){Debug.LogError("Load error (2): " + E);}

            try {
                //MUST BE AT END
                loaded = item;
                isLoaded = true;

                // Reached even if restoring the lists or fields threw and was logged, so OnLoad
                // can see a partly restored manager.
                item.OnLoad();}
            catch(System.Exception E){Debug.LogError("Load error (3): " + E);}
			}
			catch(System.Exception E){Debug.LogError("Load error (1): " + E);}
        }
    }

    [System.Serializable]
    public class BadgesBadgeState_Save : SaveyDavey
    {
        public bool achieved;
        public bool badgeGotten;

        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            if (source.isSaved) { return; }

            BadgeState se = source as BadgeState; 

            //VARS
            #region Vars
            achieved = se.achieved;
            badgeGotten = se.badgeGotten;
            //o
            #endregion

            se.savedIndex = sm.SaveThis(SaveyDavey.SD().listOfBadgesBadgeState, this);
            sm.LogSavedFile(source);
        }

        public override void Load(SaveableClass d = null)
        {
            if (isLoaded) { return; }

            BadgeState item = d as BadgeState;

            // A missing target yields a new BadgeState holding just the two saved flags.
            if (item == null) { item = new BadgeState(); }

            //VARS
            #region Vars
            item.achieved = achieved;
            item.badgeGotten = badgeGotten;
            //o
            #endregion

            //MUST BE AT END
            loaded = item;
            isLoaded = true;
        }
    }
}
