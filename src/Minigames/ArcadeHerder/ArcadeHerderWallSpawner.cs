/*
 * Grows one arm of a wall step by step. Each step moves one unit along the spawner's forward
 * direction, snaps to the grid, and probes the cell with a downward raycast. The arm stops at a
 * bouncy collider, an edge, or a blocked cell, and then reports to the parent wall. Otherwise it
 * places a segment and waits buildRate seconds. AbortBuild stops the loop and destroys the arm's
 * segments one after another.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Minigames.ArcadeHerder
{
    public class ArcadeHerderWallSpawner : MonoBehaviour
    {
        [SerializeField] private GameObject wallSegmentPrefab = null;
        private List<ArcadeHerderWallSegment> mWallSegments = new List<ArcadeHerderWallSegment>();
        /// <summary>
        /// Returns a new array on every call, so callers cannot change the internal list.
        /// </summary>
        public ArcadeHerderWallSegment[] WallSegments
        {
            get
            {
                return mWallSegments.ToArray();
            }
        }
        private ArcadeHerderWall wallParent;
        private WaitForSeconds mWaitSecs;
        private bool mIsBuilding;

        /// <summary>
        /// Called by the parent wall in its Start. The initial segment sits on the spawner's
        /// current cell, before the first step.
        /// </summary>
        public void Init(ArcadeHerderWall wallParent, bool spawnInitial = false)
        {
            this.wallParent = wallParent;
            if (spawnInitial)
                CreateSegment();
            StartCoroutine(Spawn());
        }

        /// <summary>
        /// A holder object for the segments, created when the first segment is made.
        /// </summary>
        Transform grp;
        IEnumerator Spawn()
        {
            // With a buildRate of zero or less, there is no wait. The loop then never yields, and
            // the whole arm is built before Init returns.
            if (wallParent.buildRate > 0)
            {
                mWaitSecs = new WaitForSeconds(wallParent.buildRate);
            }
            else
            {
                mWaitSecs = null;
            }

            mIsBuilding = true;
            while (mIsBuilding)
            {
                // Moves one unit forward and snaps. A spawner at (3, 0, 4) facing +x moves to (4,
                // 0, 4).
                transform.position = ArcadeHerderManager.SnapToGrid((transform.forward * 1) + transform.position);

                // Casts from 2 units above the cell straight down for 2 units, only against layer
                // 0 (bit mask 1).
                RaycastHit[] hits = Physics.RaycastAll(new Ray(transform.position + (Vector3.up * 2), Vector3.down), 2f, 1);

                if (hits.Length > 0)
                {
                    for (int j = 0; j < hits.Length; j++)
                    {
                        var hit = hits[j];
                        var go = hit.collider.gameObject;

                        var adoBounce = go.GetComponent<ArcadeHerderBouncyCollider>();
                        if (adoBounce != null)
                        {
                            EndSpawner();
                            yield break;
                        }

                        var edgeBounce = go.GetComponent<ArcadeHerderEdge>();
                        if (edgeBounce != null)
                        {
                            EndSpawner();
                            yield break;
                        }
                    }
                }

                // The step has already moved, so a blocked cell ends the arm without placing a
                // segment on it.
                if (!ValidPosition(transform.position))
                {
                    EndSpawner();
                    yield break;
                }

                CreateSegment();

                // Does not wait when mWaitSecs is null.
                if (mWaitSecs != null)
                    yield return mWaitSecs;
            }
        }

        /// <summary>
        /// A cell is blocked if the downward ray hits an object that carries ArcadeHerderWall or
        /// ArcadeHerderEdge. ArcadeHerderWall sits on the wall root, so in practice only a finished
        /// wall's added collider counts; segments do not block.
        /// </summary>
        public bool ValidPosition(Vector3 position)
        {
            RaycastHit[] hits = Physics.RaycastAll(new Ray(position + (Vector3.up * 2), Vector3.down), 2f, 1);

            if (hits.Length > 0)
            {
                for (int j = 0; j < hits.Length; j++)
                {
                    var hit = hits[j];
                    var go = hit.collider.gameObject;

                    var wall = go.GetComponent<ArcadeHerderWall>();
                    if (wall != null)
                    {
                        return false;
                    }

                    var edgeBounce = go.GetComponent<ArcadeHerderEdge>();
                    if (edgeBounce != null)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private void CreateSegment()
        {
            if (grp == null)
            {
                grp = new GameObject(name + " segments").transform;
                // The false argument keeps local values, so the holder sits at the wall's origin.
                grp.SetParent(wallParent.transform, false);
            }

            GameObject wallSegment = Instantiate(wallSegmentPrefab);
            wallSegment.transform.SetParent(grp);
            // The segment takes the spawner's snapped position with no rotation before Init. Its
            // gridPos and its neighbour lookups depend on that position.
            wallSegment.transform.position = transform.position;
            wallSegment.transform.rotation = Quaternion.identity;
            ArcadeHerderWallSegment seg = wallSegment.GetComponent<ArcadeHerderWallSegment>();
            seg.Init(wallParent);
            mWallSegments.Add(seg);
        }

        private void EndSpawner()
        {
            // Clearing the flag first means the loop will not run again, and the parent is told
            // only once per arm.
            mIsBuilding = false;
            wallParent.OnSpawnerComplete();
        }

        public void AbortBuild(Vector3 destroyedAtPoint)
        {
            // A running Spawn loop sees this on its next iteration and exits without reporting
            // completion.
            mIsBuilding = false;

            for (int i = 0; i < mWallSegments.Count; i++)
            {
                var dist = Vector3.Distance(destroyedAtPoint, mWallSegments[i].transform.position);
                // The delay grows with distance, at 1/20 s per unit. A segment 4 units from the
                // hit goes after 0.2 s, which makes a ripple spread out from the impact.
                mWallSegments[i].DestroySection(dist / 20);
            }
        }

        /// <summary>
        /// Called by the wall once every spawner has finished. It turns off the segments' own
        /// colliders.
        /// </summary>
        public void OnWallComplete()
        {
            if (mWallSegments.Count == 0)
                return;

            for (int i = 0; i < mWallSegments.Count; i++)
            {
                mWallSegments[i].OnWallBuilt();
            }
        }
    }
}
