/*
 * Represents one grid tile of a wall. Every live segment sits in a static list, and neighbours are
 * found there by matching grid x and z. UpdateVisuals picks the sprite whose left/right/up/down
 * pattern matches the neighbours. It then asks each neighbour to update too, so joins redraw
 * across all walls. While a wall is building, each segment's collider detects balls and aborts the
 * wall. DestroySection waits, plays the destroy visuals, and removes the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Minigames.ArcadeHerder
{
    public class ArcadeHerderWallSegment : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer mTileRenderer = null;
        [SerializeField] private Transform mBuildVisuals = null;
        [SerializeField] private Transform mDestroyVisuals = null;
        [SerializeField] private TileData[] mTileData = null;
        [SerializeField] private AudioSequence soundBuild = null;
        [SerializeField] private AudioSequence soundDestroy = null;
        private ArcadeHerderWall wall;
        private BoxCollider mCollider;
        [HideInInspector] public Vector3 gridPos;
        private UnityEngine.Animator mAnim;

        [Serializable]
        public class TileData
        {
            public Sprite sprite;
            public bool flipHorz;
            [Space(5)]
            public bool left;
            public bool right;
            public bool up;
            public bool down;
        }
        /// <summary>
        /// Holds every live segment across all walls. Awake adds to it and OnDestroy removes from
        /// it.
        /// </summary>
        public static List<ArcadeHerderWallSegment> allWallsSegs = new List<ArcadeHerderWallSegment>();
        private void Awake()
        {
            mCollider = gameObject.GetComponent<BoxCollider>();
            mAnim = gameObject.GetComponentInChildren<UnityEngine.Animator>();

            // Requires the player instance to already exist, because every segment calls into it
            // here.
            Physics.IgnoreCollision(mCollider, ArcadeHerderPlayer.instance.Collider);

            // This runs at Instantiate, before a position is set. That is why gridPos is filled
            // later in Init.
            allWallsSegs.Add(this);

            mTileRenderer.enabled = false;
            mBuildVisuals.gameObject.SetActive(true);
            mDestroyVisuals.gameObject.SetActive(false);

            ServiceSingleton<AudioManager>.I().PlaySequence(soundBuild);
        }

        private void OnDestroy()
        {
            allWallsSegs.Remove(this);
        }

        /// <summary>
        /// Shows the build visuals for 0.1 s of scaled time, then shows the tile sprite.
        /// </summary>
        IEnumerator Start()
        {
            mTileRenderer.enabled = false;
            yield return new WaitForSeconds(0.1f);
            mTileRenderer.enabled = true;
            mBuildVisuals.gameObject.SetActive(false);
        }

        /// <summary>
        /// Must be called after the segment has been placed. The grid cell is taken from the
        /// position at that moment.
        /// </summary>
        public void Init(ArcadeHerderWall wall)
        {
            this.wall = wall;
            gridPos = ArcadeHerderManager.SnapToGrid(transform.position);
            UpdateVisuals(this);
        }

        public void OnWallBuilt()
        {
            mCollider.enabled = false;
        }

        /// <summary>
        /// Any collision with a ball while this collider is enabled aborts the whole wall, not only
        /// this segment.
        /// </summary>
        private void OnCollisionEnter(Collision collision)
        {
            var ball = collision.collider.gameObject.GetComponent<ArcadeHerderBall>();
            if (ball != null)
            {
                wall.AbortBuild(this);
            }
        }

        private IEnumerator mIEDestroy = null;
        public void DestroySection(float waitTime)
        {
            // Only the first call takes effect. Later calls, with other delays, do nothing.
            if (mIEDestroy != null)
                return;

            mIEDestroy = _Destroy(waitTime);
            StartCoroutine(mIEDestroy);
        }

        private IEnumerator _Destroy(float waitTime)
        {
            // The collider is disabled at once, so no more ball hits can happen during the delay.
            mCollider.enabled = false;
            yield return new WaitForSeconds(waitTime);

            mTileRenderer.enabled = false;
            mDestroyVisuals.gameObject.SetActive(true);
            mAnim.SetTrigger("destroy");
            ServiceSingleton<AudioManager>.I().PlaySequence(soundDestroy);
            // The 0.5 s delay lets the destroy animation play. OnDestroy then removes the segment
            // from the shared list.
            Destroy(gameObject, 0.5f);
        }

        private float mLastCheckFrame;
        /// <summary>
        /// Holds the instance IDs of the segments that have triggered an update on this segment
        /// during the current frame.
        /// </summary>
        private HashSet<int> mTestedFrom = new HashSet<int>();
        public void UpdateVisuals(ArcadeHerderWallSegment testingSource)
        {
            // Uses the frame number to scope the recursion guard to one frame.
            float frame = Time.frameCount;

            var testID = testingSource == null ? -1 : testingSource.GetInstanceID();
            // The guard stops neighbours from updating each other forever. If A updates B, B calls
            // back into A from source B, which is new, so A runs again and calls B from A. B has
            // already been tested from A this frame, so it returns there. A null source uses ID -1
            // and is never blocked.
            if(mLastCheckFrame == frame)
            {
                if (testingSource != null && mTestedFrom.Contains(testID))
                    return;
            }
            else
            {
                mTestedFrom.Clear();
            }
            mLastCheckFrame = frame;
            mTestedFrom.Add(testID);

            // Neighbours are the four cells one unit away on x and z. Forward is +z, which counts
            // as up.
            var rightGridPos = (gridPos + (Vector3.right * 1));
            var right = GetWallSegAt(rightGridPos);
            bool hasRight = right != null;
            var left = GetWallSegAt(gridPos + (Vector3.left * 1));
            bool hasLeft = left != null;
            var upGridPos = (gridPos + (Vector3.forward * 1));
            var up = GetWallSegAt(upGridPos);
            bool hasUp = up != null;
            var down = GetWallSegAt(gridPos + (Vector3.back * 1));
            bool hasDown = down != null;

            for (int i = 0; i < mTileData.Length; i++)
            {
                var data = mTileData[i];
                // The first entry whose four flags all match wins. If none match, the sprite stays
                // as it was.
                if (hasRight == data.right && hasLeft == data.left && hasUp == data.up && hasDown == data.down)
                {
                    mTileRenderer.sprite = data.sprite;
                    var s = mTileRenderer.transform.localScale;
                    // Sets the x scale to exactly ±1. This replaces any other x scale the renderer
                    // had.
                    s.x = data.flipHorz ? -1 : 1;
                    mTileRenderer.transform.localScale = s;
                    break;
                }
            }

            // Passing this segment as the source lets each neighbour skip calling back again
            // within the same frame.
            if (right != null)
                right.UpdateVisuals(this);
            if (left != null)
                left.UpdateVisuals(this);
            if (up != null)
                up.UpdateVisuals(this);
            if (down != null)
                down.UpdateVisuals(this);
        }

        /// <summary>
        /// Scans every live segment of every wall and returns the first one on that cell. The test
        /// is exact equality of x and z, so it depends on SnapToGrid giving identical values.
        /// </summary>
        private static ArcadeHerderWallSegment GetWallSegAt(Vector3 targetGridPos)
        {
            for (int i = 0; i < ArcadeHerderWallSegment.allWallsSegs.Count; i++)
            {
                var wall = ArcadeHerderWallSegment.allWallsSegs[i];
                if (wall.gridPos.x == targetGridPos.x && wall.gridPos.z == targetGridPos.z)
                {
                    return ArcadeHerderWallSegment.allWallsSegs[i];
                }
            }

            return null;
        }
    }
}
