/*
 * Holds one sliding puzzle's authored data: the source texture, the full image, every piece for
 * every grid size, and the grid size and rewards for each difficulty. A caller first sets the
 * runtime difficulty. GetPieces, GetSize and GetRandomReward then look up that difficulty's
 * context. GetPieces keeps only the pieces whose size matches that context's grid and caches the
 * result per difficulty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Minigames.MinigameTypesetting
{
    [CreateAssetMenu(menuName = "MiniGames/Puzzle/Sliding Puzzle")]
    public class MinigameSlidingPuzzleData : ReferenceableObject
    {
        [SerializeField] Texture2D texture;
        [SerializeField] DifficultyContexts[] difficultyContexts;
        [SerializeField] Sprite[] sprites;
        [SerializeField] PuzzlePiece[] pieces;
        [SerializeField] Sprite fullImage;

        /// <summary>
        /// The interactable casts the day's play count to this type, so 0, 1 and 2 map to easy,
        /// medium and hard in declaration order.
        /// </summary>
        public enum Difficulty
        {
            easy,
            medium,
            hard,
        }

        [System.Serializable]
        public class DifficultyContexts
        {
            public Difficulty difficulty;
            public int puzzleWidth = 4, puzzleHeight = 3;
            public Reward[] rewards;
        }

        /// <summary>
        /// Filled lazily by GetPieces; once a difficulty has an entry, that array is returned again
        /// without refiltering.
        /// </summary>
        Dictionary<Difficulty, PuzzlePiece[]> cachedPiecesByDiff = new Dictionary<Difficulty, PuzzlePiece[]>();
        Difficulty mDifficulty;
        DifficultyContexts mCtx;

        //--- Interfaces
        public Sprite GetFullSprite()
        {
            return fullImage;
        }

        /// <summary>
        /// Returns the first context whose difficulty matches, or null when none does; GetPieces,
        /// GetSize and GetRandomReward use the result without a null check, so the runtime
        /// difficulty needs a context.
        /// </summary>
        public DifficultyContexts GetDifficultyContext(Difficulty difficulty)
        {
            for (int i = 0; i < difficultyContexts.Length; i++)
            {
                if (difficultyContexts[i].difficulty == difficulty)
                {
                    return difficultyContexts[i];
                }
            }
            return null;
        }

        public PuzzlePiece[] GetPieces()
        {
            if (!cachedPiecesByDiff.ContainsKey(mDifficulty))
            {
                DifficultyContexts diffCtx = GetDifficultyContext(mDifficulty);
                List<PuzzlePiece> eList = new List<PuzzlePiece>();

                for (int i = 0; i < pieces.Length; i++)
                {
                    // Example: on a 4x3 grid, only pieces with size (4, 3) are kept.
                    if (pieces[i].size.x == diffCtx.puzzleWidth && pieces[i].size.y == diffCtx.puzzleHeight)
                    {
                        eList.Add(pieces[i]);
                    }
                }
                cachedPiecesByDiff.Add(mDifficulty, eList.ToArray());
            }
            return cachedPiecesByDiff[mDifficulty];
        }

        Vector2 size;
        public Vector2 GetSize()
        {
            DifficultyContexts diffCtx = GetDifficultyContext(mDifficulty);
            size.x = diffCtx.puzzleWidth;
            size.y = diffCtx.puzzleHeight;
            return size;
        }

        public void SetRuntimeDifficulty(Difficulty difficulty)
        {
            mDifficulty = difficulty;
        }

        Vector2 textureSize;
        public Vector2 GetTextureSize()
        {
            textureSize.x = texture.width;
            textureSize.y = texture.height;
            return textureSize;
        }

        public Reward GetRandomReward()
        {
            DifficultyContexts diffCtx = GetDifficultyContext(mDifficulty);
            return diffCtx.rewards[HelperMonkey.RandomIndexFromArray<Reward>(diffCtx.rewards)];
        }
    }
}
