/*
 * Manages one wall that the player spawns. Start checks the origin cell and then starts every
 * spawner. The first spawner places the origin segment. Each spawner extends segments along its
 * own direction and calls OnSpawnerComplete when it stops. When all spawners have reported, the
 * wall records its tiles, adds one box collider over the whole line, and tells the player. A ball
 * hitting a segment during the build calls AbortBuild instead. That tears the segments down, costs
 * 1 HP, and also releases the player.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Minigames.ArcadeHerder
{
    public class ArcadeHerderWall : MonoBehaviour, IArcadeHerderBounce
    {
        [SerializeField] private ArcadeHerderWallSpawner[] spawners = null;
        public float buildRate = 0.01f;
        private bool mIsBuilt;
        /// <summary>
        /// Set by AbortBuild. It makes later completion or abort calls do nothing.
        /// </summary>
        private bool mIsBeingDestroyed;

        /// <summary>
        /// Counts the spawners that have not finished yet. Start resets it to spawners.Length, so
        /// the starting value of 2 is overwritten.
        /// </summary>
        private int mWaitingForSpawners = 2;
        private ArcadeHerderTileOccupier mTileOccupier;
        /// <summary>
        /// All box colliders under the wall, including the segments' colliders. They are filled in
        /// only on completion, so the player can ignore them.
        /// </summary>
        public BoxCollider[] Colliders { get; private set; }

        private void Awake()
        {
            mTileOccupier = GetComponent<ArcadeHerderTileOccupier>();
        }

        void Start()
        {
            // Only the first spawner's check is used, and only for the wall's own position. An
            // invalid origin releases the player's build lock with null and removes the wall.
            if (!spawners[0].ValidPosition(transform.position))
            {
                ArcadeHerderPlayer.instance.OnWallBuildEnd(null);
                Destroy(gameObject);
                return;
            }

            mWaitingForSpawners = spawners.Length;

            for (int i = 0; i < spawners.Length; i++)
            {
                // Only the first spawner places a segment at its starting cell, so the shared cell
                // is not built twice.
                spawners[i].Init(this, i == 0);
            }
        }

        public void OnSpawnerComplete()
        {
            if (mIsBeingDestroyed)
                return;

            // The wall finishes only on the last spawner's report.
            mWaitingForSpawners--;
            if (mWaitingForSpawners == 0)
            {
                List<Vector2> occupiedTiled = new List<Vector2>();

                List<ArcadeHerderWallSegment> wallSegs = new List<ArcadeHerderWallSegment>();
                for (int i = 0; i < spawners.Length; i++)
                {
                    // Turns off each segment's own collider. This stops balls from aborting a wall
                    // that is already finished.
                    spawners[i].OnWallComplete();
                    wallSegs.AddRange(spawners[i].WallSegments);

                    for (int j = 0; j < wallSegs.Count; j++)
                    {
                        var grid = ArcadeHerderManager.SnapToGrid(wallSegs[j].transform.position);
                        occupiedTiled.Add(new Vector2(grid.x, grid.z));
                    }
                }
                mTileOccupier.SetOccupiedGrid(occupiedTiled.ToArray());

                ArcadeHerderWallSegment minSeg = null;
                ArcadeHerderWallSegment maxSeg = null;
                // The Y rotation decides the wall's axis. At 0 or 180 degrees the segments lie
                // along z, and at other angles they lie along x. This matches spawners that
                // advance along their forward direction.
                bool xAxis = transform.rotation.eulerAngles.y % 180 == 0 ? false : true;
                Vector3 totalPos = Vector3.zero;
                for (int j = 0; j < wallSegs.Count; j++)
                {
                    var seg = wallSegs[j];
                    var wallPos = seg.transform.position;
                    totalPos += wallPos;

                    if (xAxis)
                    {
                        if (minSeg == null || wallPos.x < minSeg.transform.position.x)
                        {
                            minSeg = seg;
                        }
                        if (maxSeg == null || wallPos.x > maxSeg.transform.position.x)
                        {
                            maxSeg = seg;
                        }
                    }
                    else
                    {
                        if (minSeg == null || wallPos.z < minSeg.transform.position.z)
                        {
                            minSeg = seg;
                        }
                        if (maxSeg == null || wallPos.z > maxSeg.transform.position.z)
                        {
                            maxSeg = seg;
                        }
                    }
                }
                // This is the mean segment position, which becomes the collider centre.
                totalPos /= wallSegs.Count;

                BoxCollider col = gameObject.AddComponent<BoxCollider>();
                Vector3 center = transform.InverseTransformPoint(totalPos);
                // Pins the collider's centre height at 0.5 in local space.
                center.y = 0.5f;
                col.center = center;
                Vector3 size = Vector3.one * 1;
                // The length is one unit per segment. Five segments give a box 5 long and 1 by 1
                // across.
                float dist = wallSegs.Count * 1;
                if (xAxis)
                {
                    size.x = dist;
                }
                else
                {
                    size.z = dist;
                }
                size = transform.rotation * size;
                col.size = size;

                Colliders = gameObject.GetComponentsInChildren<BoxCollider>();
                // Reports completion. The player then ignores these colliders, re-enables
                // building, and recounts cleared tiles.
                ArcadeHerderPlayer.instance.OnWallBuildEnd(this);
            }
        }

        /// <summary>
        /// Several segments can be hit. The guard lets only the first hit take effect.
        /// </summary>
        public void AbortBuild(ArcadeHerderWallSegment hitSegment)
        {
            if (mIsBeingDestroyed)
                return;

            mIsBeingDestroyed = true;

            for (int j = 0; j < spawners.Length; j++)
            {
                // Each spawner stops and destroys its segments, in order of distance from the hit
                // segment.
                spawners[j].AbortBuild(hitSegment.gridPos);
            }

            ArcadeHerderPlayer.instance.OnWallBuildEnd(null);
            ArcadeHerderManager.instance.ModifyHP(-1);
            // Shakes in the direction from the player to the segment that was hit.
            var hitDir = hitSegment.transform.position - ArcadeHerderPlayer.instance.transform.position;
            ArcadeHerderScreenShake.instance.ShakeOnce(hitDir, 0.5f);
        }
    }
}
