/*
 * Holds one arcade high-score row: a name, a score, the 1-based rank set after sorting, the owning
 * minigame, and flags that mark player or cheated rows. Save passes the object to an OobSave
 * writer.
 */
using System;
using UnityEngine;
using OobSave;

namespace Minigames 
{
    [System.Serializable]    
    public class ArcadeHighScoreContext : SaveableClass
    {
        // Character Name
        public string name;
        // Game Score
        public int score;

        // Game score ranking
        [HideInInspector]
        public int rank;
        // MinigameID
        public string minigameID;
        // Is player score
        public bool isPlayerScore;
        // Is cheated
        public bool isCheated;

        public int savedIndex { get; set; }
        public bool isSaved { get; set; }

        public bool isImportantInstance { get { return true; } }

        public void Save(NewSaveManager saveManager)
        {
            new MinigamesArcadeHighScoreContext_Save().Save(saveManager, this);
        }
    }
}
