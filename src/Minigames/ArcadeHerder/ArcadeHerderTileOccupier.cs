using UnityEngine;

namespace Minigames.ArcadeHerder
{
    public class ArcadeHerderTileOccupier : MonoBehaviour
    {
        /// <summary>
        /// Holds grid coordinates as (x, z) pairs.
        /// </summary>
        private Vector2[] mOccupiesTiles;

        public void SetOccupiedGrid(Vector2[] gridPositions)
        {
            // Stores the caller's array itself, so later changes to that array show up here.
            mOccupiesTiles = gridPositions;
        }

        public Vector2[] GetGridPositions()
        {
            return mOccupiesTiles;
        }
    }
}
