/*
 * Picks one sprite at Awake using weights. It can also flip that sprite horizontally at random.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Minigames.ArcadeHerder
{
    public class ArcadeHerderRandomSprite : MonoBehaviour
    {
        public SpriteRenderer spriteRenderer;
        public SpriteContext[] sprites;

        private void Awake()
        {
            if (sprites.Length == 0)
                return;

            var newList = new List<Sprite>();
            var contextList = new List<SpriteContext>();
            for (int i = 0; i < sprites.Length; i++)
            {
                // Each entry is added probability times, so the weight is proportional. Weights 3
                // and 1 give the list [A, A, A, B], which makes A three times as likely. An entry
                // with zero or negative weight never appears.
                for (int j = 0; j < sprites[i].probability; j++)
                {
                    newList.Add(sprites[i].sprite);
                    contextList.Add(sprites[i]);
                }
            }
            // The integer Range excludes its upper bound, so every index in the list can be
            // picked.
            var randomIndex = UnityEngine.Random.Range(0, newList.Count);
            spriteRenderer.sprite = newList[randomIndex];

            if (contextList[randomIndex].randomizeFlipX)
            {
                // This is a 50/50 choice between flipped and unflipped.
                spriteRenderer.flipX = UnityEngine.Random.Range(0, 2) == 0 ? false : true;
            }
        }

        [Serializable]
        public class SpriteContext
        {
            public Sprite sprite;
            public int probability;
            public bool randomizeFlipX;
        }
    }
}
