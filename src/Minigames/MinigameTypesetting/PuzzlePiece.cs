/*
 * A tile's sprite, its grid slot and the grid size it belongs to.
 */
using UnityEngine;

namespace Minigames.MinigameTypesetting
{
    [System.Serializable]
    public class PuzzlePiece
    {
        public Sprite sprite;
        public Vector2 position;
        public Vector2 size;
    }
}
