/*
 * Save records for battle move sets and herd logs. A SetMove keeps its move asset as a string
 * reference, along with its unlock flag and level. A BattleMoveSet keeps its SetMoves as an int
 * array from GetSavedObjects_FromArray, plus its notes, upgrade count and asset name. A HerdLog
 * keeps its name, its OobletStats as an int array, its defeat flag, its scene tag as an int and
 * its grouping numbers. Each Save skips sources already saved and stores the index from SaveThis
 * on the source; each Load fills the given object or a new one and marks the record loaded.
 */
using UnityEngine;

namespace OobSave
{
    [System.Serializable]
    public class BattleMoveSetSetMove_Save : SaveyDavey
    {
        public string moveObj;
        public bool hasBeenUnlocked;
        public int currentLevel;

        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            if (source.isSaved) { return; }

            BattleMoveSet.SetMove se = source as BattleMoveSet.SetMove;

            moveObj = GetRef(se.moveObj);
            hasBeenUnlocked = se.hasBeenUnlocked;
            currentLevel = se.currentLevel;

            se.savedIndex = sm.SaveThis(SaveyDavey.SD().listOfBattleMoveSetSetMove, this);
            sm.LogSavedFile(source);
        }

        public override void Load(SaveableClass d = null)
        {
            if (isLoaded) { return; }

            BattleMoveSet.SetMove item = d as BattleMoveSet.SetMove;

            if (item == null) { item = new BattleMoveSet.SetMove(); }

            // The string from GetRef is resolved through LoadRef and cast to BattleMove_New.
            item.moveObj = (BattleMove_New)LoadRef(moveObj);

            item.hasBeenUnlocked = hasBeenUnlocked;
            item.currentLevel = currentLevel;

            //MUST BE AT END
            loaded = item;
            isLoaded = true;
        }
    }



    [System.Serializable]
    public class BattleMoveSet_Save : SaveyDavey
    {
        public int[] moves;
        public string notes;
        public int numberOfUpgradesDone;
        public string name;

        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            if (source.isSaved) { return; }

            BattleMoveSet se = source as BattleMoveSet;

            //lists
            #region Lists
            moves = sm.GetSavedObjects_FromArray(se.moves);
            //o
            #endregion

            //vars 
            #region Vars
            notes = se.notes;
            numberOfUpgradesDone = se.numberOfUpgradesDone;
            // The Unity object name is saved so a newly created set gets the same name; it is
            // written onto supplied sets too.
            name = ((ScriptableObject)se).name;

            //o
            #endregion

            se.savedIndex = sm.SaveThis(SaveyDavey.SD().listOfBattleMoveSet, this);
            sm.LogSavedFile(source);
        }

        public override void Load(SaveableClass d = null)
        {
            if (isLoaded) { return; }

            BattleMoveSet item = d as BattleMoveSet;

            // Without a target, the BattleMoveSet is made as a ScriptableObject instance through
            // CreateInstance, not with new.
            if (item == null) { item = ScriptableObject.CreateInstance<BattleMoveSet>(); item.name = name; }

            //Lists
            #region Lists
            item.moves = SM().GetLoadedObjects_ToArray<BattleMoveSet.SetMove, BattleMoveSetSetMove_Save>(moves, SD().listOfBattleMoveSetSetMove);
            //o
            #endregion

            //Vars
            #region Vars
            item.notes = notes;
            item.numberOfUpgradesDone = numberOfUpgradesDone;
            item.name = name;

            //o
            #endregion

            //MUST BE AT END
            loaded = item;
            isLoaded = true;
        }
    }





    [System.Serializable]
    public class HerdLog_Save : SaveyDavey
    {
        public int[] battleParticipants;
        public string herdName;
        public int[] ooblets;
        public bool defeated;
        public int sceneIExistIn;
        public int herdIndex;
        public int radiusGrp;
        public int battleSize;

        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            if (source.isSaved) { return; }

            HerdLog se = source as HerdLog;

            //vars 
            #region Vars
            herdName = se.herdName;
            // Saved as an int array and mapped back in Load through listOfOobletStats.
            ooblets = sm.GetSavedObjects_FromArray(se.ooblets);
            defeated = se.defeated;
            // SceneTag is stored by its numeric value and cast back in Load, so renumbering that
            // enum shifts which scene a saved herd belongs to.
            sceneIExistIn = (int)se.sceneIExistIn;
            herdIndex = se.herdIndex;
            radiusGrp = se.radiusGrp;
            battleSize = se.battleSize;
            //o
            #endregion

            se.savedIndex = sm.SaveThis(SaveyDavey.SD().listOfHerdLog, this);
            sm.LogSavedFile(source);
        }

        public override void Load(SaveableClass d = null)
        {
            if (isLoaded) { return; }

            HerdLog item = d as HerdLog;

            // A missing target gets a plain new HerdLog.
            if (item == null) { item = new HerdLog(); }

            NewSaveManager m = SM();
            NewSaveManager.AllSaveableData dat = SD();

            //Lists
            #region Lists
            item.ooblets = m.GetLoadedObjects_ToArray<OobletStats, OobletStats_Save>(ooblets, dat.listOfOobletStats);
            //o
            #endregion

            //Vars
            #region Vars
            item.herdName = herdName;
            item.defeated = defeated;
            item.sceneIExistIn = (SceneTag)sceneIExistIn;
            item.herdIndex = herdIndex;
            item.radiusGrp = radiusGrp;
            item.battleSize = battleSize;
            //o
            #endregion

            //MUST BE AT END
            loaded = item;
            isLoaded = true;
        }
    }
}
