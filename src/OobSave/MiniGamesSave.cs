/*
 * Saves arcade minigame state: individual high-score entries, the manager that holds two lists of
 * them, and a sliding puzzle's progress. The manager's highscores and playerBests are both turned
 * into int arrays. On load both are resolved against listOfMinigamesHighscores, the same list each
 * score record registers into. The puzzle record keeps its data asset as a GetRef string and its
 * tile positions as a plain int array.
 */
using UnityEngine;

namespace OobSave
{
    [System.Serializable]
    public class MinigamesArcadeHighScoreContext_Save : SaveyDavey
    {
        //prim
        public string name;
        public int score;
        public int rank;
        public string minigameID;
        public bool isPlayerScore;
        public bool isCheated;
        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            if (source.isSaved) { return; }
            var _source = source as Minigames.ArcadeHighScoreContext;
            name = _source.name;
            score = _source.score;
            rank = _source.rank;
            minigameID = _source.minigameID;
            isPlayerScore = _source.isPlayerScore;
            isCheated = _source.isCheated;
            // Score records go into listOfMinigamesHighscores, which the manager's Load reads for
            // both of its lists, so the two sides must name the same list.
            _source.savedIndex = sm.SaveThis<MinigamesArcadeHighScoreContext_Save>(SD().listOfMinigamesHighscores, this);
            sm.LogSavedFile(source);
        }
        public override void Load(SaveableClass d = null)
        {
            if (isLoaded) { return; }
            var newObj = d as Minigames.ArcadeHighScoreContext;
            // A score entry is built with new when no target is passed, whereas the manager below
            // needs a GameObject to host it.
            if (newObj == null) { newObj = new Minigames.ArcadeHighScoreContext(); }
            newObj.name = name;
            newObj.score = score;
            newObj.rank = rank;
            newObj.minigameID = minigameID;
            newObj.isPlayerScore = isPlayerScore;
            newObj.isCheated = isCheated;
            loaded = newObj;
            isLoaded = true;
        }
    }
    [System.Serializable]
    public class MinigamesArcadeMinigamesManager_Save : SaveyDavey
    {
        //refList
        public int[] highscores;//arcade High score context
        public int[] playerBests;//arcadehighscore context
        //prim
        public int minigamesCheated;
        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            if (source.isSaved) { return; }
            var _source = source as Minigames.ArcadeMinigamesManager;
            highscores = sm.GetSavedObjects_FromList<Minigames.ArcadeHighScoreContext>(_source.highscores);
            playerBests = sm.GetSavedObjects_FromList<Minigames.ArcadeHighScoreContext>(_source.playerBests);
            minigamesCheated = _source.minigamesCheated;
            _source.savedIndex = sm.SaveThis<MinigamesArcadeMinigamesManager_Save>(SD().listOfMinigamesArcadeMinigamesManager, this);
            sm.LogSavedFile(source);
        }
        public override void Load(SaveableClass d = null)
        {
            if (isLoaded) { return; }
            var newObj = d as Minigames.ArcadeMinigamesManager;
            // A missing target gets a new GameObject carrying the ArcadeMinigamesManager
            // component.
            if (newObj == null) { newObj = new GameObject().AddComponent<Minigames.ArcadeMinigamesManager>(); }
            var m = SM();
            var data = SD();
            newObj.highscores = m.GetLoadedObjects_ToList<Minigames.ArcadeHighScoreContext, MinigamesArcadeHighScoreContext_Save>(highscores, data.listOfMinigamesHighscores);
            newObj.playerBests = m.GetLoadedObjects_ToList<Minigames.ArcadeHighScoreContext, MinigamesArcadeHighScoreContext_Save>(playerBests, data.listOfMinigamesHighscores);
            newObj.minigamesCheated = minigamesCheated;
            loaded = newObj;
            // Loaded runs once the object is stored in loaded but before isLoaded is set; of the
            // records in this file, only the manager invokes such a hook after filling its fields.
            newObj.Loaded();
            isLoaded = true;
        }
    }
    [System.Serializable]
    public class MinigamesMinigameTypesettingSlidingPuzzleMinigame_Save : SaveyDavey
    {
        //prim
        public string puzzleID;
        //ref
        public string puzzleData;
        //prim
        public int[] currentPositions;
        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            if (source.isSaved) { return; }
            var _source = source as Minigames.MinigameTypesetting.SlidingPuzzleMinigame;
            puzzleID = _source.puzzleID;
            puzzleData = GetRef(_source.puzzleData);
            // The positions array is stored by reference, so the record and the live puzzle share
            // one array until the record is written out; Load likewise hands that array to the
            // rebuilt puzzle.
            currentPositions = _source.currentPositions;
            _source.savedIndex = sm.SaveThis<MinigamesMinigameTypesettingSlidingPuzzleMinigame_Save>(SD().listOfMinigamesMinigameTypesettingSlidingPuzzleMinigame, this);
            sm.LogSavedFile(source);
        }
        public override void Load(SaveableClass d = null)
        {
            if (isLoaded) { return; }
            var newObj = d as Minigames.MinigameTypesetting.SlidingPuzzleMinigame;
            if (newObj == null) { newObj = new Minigames.MinigameTypesetting.SlidingPuzzleMinigame(); }
            newObj.puzzleID = puzzleID;
            // puzzleData comes back through LoadRef and must be a MinigameSlidingPuzzleData, or
            // the cast throws.
            newObj.puzzleData = (Minigames.MinigameTypesetting.MinigameSlidingPuzzleData)LoadRef(puzzleData);
            newObj.currentPositions = currentPositions;
            loaded = newObj;
            isLoaded = true;
        }
    }
}
