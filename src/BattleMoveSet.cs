/*
 * Stores a saveable list of moves, each with an unlocked flag and a level, plus helpers that
 * filter unlocked moves and make clones for a given level. Both the set and each move hand their
 * saving to dedicated save classes.
 */
using OobSave;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Timeline;

[CreateAssetMenu()]
public class BattleMoveSet : ScriptableObject, SaveableClass
{
    [Serializable]
    public class SetMove : SaveableClass
    {
        public BattleMove_New moveObj;

        public bool hasBeenUnlocked;

        public int currentLevel;

        public int savedIndex { get; set; }
        public bool isSaved { get; set; }
        public bool isImportantInstance => true;

        public void Save(NewSaveManager saveManager)
        {
            new BattleMoveSetSetMove_Save().Save(saveManager, this);
        }
    }
    public SetMove[] moves;

    public string notes;

    public int numberOfUpgradesDone;

    /// <summary>
    /// Reads each move's description and visual name and discards the values, so whatever work
    /// those getters do runs up front.
    /// </summary>
    internal void LocalizeEverything()
    {
        foreach(SetMove s in moves)
        {
            _ = s.moveObj.lvl1Description;
            _ = s.moveObj.visualName_obj;
        }

    }

    /// <summary>
    /// Keeps the original order of moves, and returns an empty list when none are unlocked.
    /// </summary>
    public List<SetMove> AvailableMovesOnly()
    {
        List<SetMove> r = new List<SetMove>();

        for(int i = 0; i < moves.Length; i++)
        {
            if(moves[i].hasBeenUnlocked)
            {
                r.Add(moves[i]);
            }
        }

        return r;
    }



    /// <summary>
    /// Works on a clone from Instantiate rather than on src. Each slot i is unlocked according to
    /// OobletStats.MoveCanBeUnlocked for the given level, so the unlock state depends on a move's
    /// position in the array.
    /// </summary>
    public static BattleMoveSet ClonedMoveset_Simple(BattleMoveSet src, int level)
    {
        var thisInstanceOnly = Instantiate(src);

        for(int i = 0; i < thisInstanceOnly.moves.Length; i++)
        {
            thisInstanceOnly.moves[i].hasBeenUnlocked = OobletStats.MoveCanBeUnlocked(level, i, false);
        }

        return thisInstanceOnly;
    }

    public int savedIndex { get; set; }
    public bool isSaved { get; set; }
    public bool isImportantInstance => true;

    public void Save(NewSaveManager saveManager)
    {
        new BattleMoveSet_Save().Save(saveManager, this);
    }
}
