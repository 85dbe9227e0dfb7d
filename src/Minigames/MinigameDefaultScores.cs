/*
 * ScriptableObject that lists, per minigame ID, default high-score rows and ticket bounds.
 * ArcadeMinigamesManager seeds its tables from these rows and anchors ticket payouts on them,
 * treating the first row as the highest score and the last row as the lowest.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

// Fetches a default score for arcade events, used for default highscores and calculating ticket rewards
namespace Minigames
{
    [CreateAssetMenu(menuName = "MinigameDefaultScores")]
    public class MinigameDefaultScores : ScriptableObject
    {
        [System.Serializable]
        public class ScoreContext
        {
            public string minigameID;
            public int ticketLowBounds;
            public int ticketHighBounds;
            public ArcadeHighScoreContext[] scores;
        }

        public ScoreContext[] scores;

        public ArcadeHighScoreContext[] GetScores(string minigameID)
        {
            ScoreContext ctx = GetScoreContext(minigameID);
            if (ctx != null)
            {
                return ctx.scores;
            }
            return null;
        }

        /// <summary>
        /// Linear search that returns the first entry with a matching ID, or null when none
        /// matches.
        /// </summary>
        public ScoreContext GetScoreContext(string minigameID)
        {
            for (int i = 0; i < scores.Length; i++)
            {
                if (scores[i].minigameID == minigameID) {
                    return scores[i];
                }
            }
            return null;
        }
    }
}
