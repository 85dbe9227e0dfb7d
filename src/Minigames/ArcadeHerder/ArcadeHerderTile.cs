/*
 * Holds a board tile's colour. The tile records its starting colour and switches to clearedColor
 * when it is marked cleared.
 */
using UnityEngine;

namespace Minigames.ArcadeHerder
{
    public class ArcadeHerderTile : MonoBehaviour
    {
        public SpriteRenderer spriteRenderer;
        private Color occupiedColor = Color.red;
        public Color clearedColor;
        private Color defaultColor;

        private bool mIsCleared;
        private void Awake()
        {
            defaultColor = spriteRenderer.color;
        }

        private void Update()
        {
        }

        public void OnTileCleared()
        {
            spriteRenderer.color = clearedColor;
            mIsCleared = true;
        }        
    }
}
