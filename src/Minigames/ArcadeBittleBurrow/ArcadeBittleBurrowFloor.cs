/*
 * Builds one floor row of twelve tiles side by side, then deletes a random set of them to make
 * gaps, with the number of gaps chosen by the manager's difficulty. The row tints its background
 * from the manager. While the game runs, it asks the manager to remove it once it sits more than
 * 40 units above the player.
 */
namespace Minigames.ArcadeBittleBurrow
{
    using System.Collections.Generic;
    using UnityEngine;
    public class ArcadeBittleBurrowFloor : MonoBehaviour
    {
        [SerializeField] private GameObject tilePrefab;
        [SerializeField] private SpriteRenderer bgSprite;

        private List<GameObject> spawnedTiles = new List<GameObject>();

        public void Init()
        {
            for (int i = 0; i < 12; i++)
            {
                var tile = Instantiate(tilePrefab);
                Transform t = tile.transform;
                t.SetParent(transform);
                float width = tile.GetComponentInChildren<Collider>().bounds.size.x;

                // Tile centres are one collider width apart, starting half a width in: with width
                // 2, tile 0 sits at x 1 and tile 11 at x 23.
                t.localPosition = new Vector3(width / 2 + width * i, 0, 0);
                spawnedTiles.Add(tile);
            }

            // One tile is always removed here. The branch below removes 2 to 7 more when
            // difficulty is above 50, 2 to 3 when it is above 30, and 2 to 5 otherwise, because
            // int Random.Range excludes its upper bound, so at most 8 of the 12 tiles go.
            RemoveRandom();

            float difficulty = ArcadeBittleBurrowManager.instance.GetDifficulty();

            if (difficulty > 50.0f)
            {
                int roll = Random.Range(2, 8);
                for (int i = 0; i < roll; i++)
                {
                    RemoveRandom();
                }
            }
            else if (difficulty > 30.0f)
            {
                int roll = Random.Range(2, 4);
                for (int i = 0; i < roll; i++)
                {
                    RemoveRandom();
                }
            }
            else
            {
                int roll = Random.Range(2, 6);
                for (int i = 0; i < roll; i++)
                {
                    RemoveRandom();
                }
            }
        }

        private void Start()
        {
            Color c = ArcadeBittleBurrowManager.instance.GetBackgroundColor();
            bgSprite.color = c;
            // Lower rows get a higher sorting order: a row at y -20 gets 20 and draws over a row
            // at y -10.
            bgSprite.sortingOrder = -(int)transform.position.y;
        }

        private void Update()
        {
            if (ArcadeBittleBurrowManager.instance.IsPlaying == false ||
                ArcadeBittleBurrowPlayer.instance == null)
            {
                return;
            }

            if (transform.position.y > ArcadeBittleBurrowPlayer.instance.transform.position.y + 40f)
            {
                ArcadeBittleBurrowManager.instance.RemoveFloor(this);
            }
        }

        private void RemoveRandom()
        {
            int removeIndex = Random.Range(0, spawnedTiles.Count);
            Destroy(spawnedTiles[removeIndex]);
            spawnedTiles.RemoveAt(removeIndex);
        }

        public float GetSpawnXOffset()
        {
            return -15.0f;
        }
    }
}
