/*
 * Runs the player character of the herder minigame as a single instance. Update reads movement
 * each frame and sets the facing and the animation. FixedUpdate turns that movement into physics.
 * The build button starts a coroutine that holds the player still for 0.5 real seconds. That
 * coroutine either spawns a wall or places the held crate. mIEBuildVisuals being non-null is what
 * blocks movement and input. mCanBuildWall is cleared when a wall is spawned, and it is set again
 * only when the wall calls OnWallBuildEnd after it finishes or fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Minigames.ArcadeHerder
{
    public class ArcadeHerderPlayer : MonoBehaviour
    {
        [SerializeField] private float speed = 10.0f;
        [SerializeField] private GameObject wallPrefab = null;
        [SerializeField] private GameObject cratePrefab = null;
        [SerializeField] private float walkSoundRate = 0.1f;
        [SerializeField] private SpriteRenderer spriteRenderer = null;
        [SerializeField] private Transform spriteRoot = null;
        [SerializeField] private GameObject dustPrefab = null;
        [SerializeField] private AudioSequence soundWalk = null;
        [SerializeField] private AudioSequence soundBuild = null;
        [SerializeField] private AudioSequence soundWallBuildComplete = null;
        [SerializeField] private AudioSequence soundSwitchModes = null;
        [SerializeField] private AudioSequence soundSwitchModeFail = null;
        private Vector3 moveDirection = Vector3.zero;
        private Rigidbody mRigidBody;
        private BuildMode mBuildMode;
        /// <summary>
        /// Starts facing back. After any input, only one of its x and z is non-zero, so it always
        /// names a single grid axis.
        /// </summary>
        private Vector3 mLastMoveDirection = Vector3.back;
        private bool mCanBuildWall = true;
        /// <summary>
        /// Picks the wall orientation when true. Facing along x (z == 0) gives an unrotated wall,
        /// and facing along z gives a 90-degree Y rotation.
        /// </summary>
        private bool AltWallDirection = true;
        /// <summary>
        /// The crate that is being carried while in Crate mode. It is null in Wall mode.
        /// </summary>
        private ArcadeHerderCrate mCrate;
        private UnityEngine.Animator mAnim;
        private float mLastWalkSound;
        private Collider mCollider;

        public Vector3 Facing { get { return mLastMoveDirection; } }
        public Collider Collider
        {
            get
            {
                return mCollider;
            }
        }

        public static ArcadeHerderPlayer instance;
        /// <summary>
        /// A second copy destroys itself. The first copy becomes the shared instance that walls and
        /// segments call back into.
        /// </summary>
        private void Awake()
        {
            if (instance != null)
            {
                Destroy(gameObject);
                return;
            }

            instance = this;

            // The dust object acts only as a template. It is kept inactive, and each clone made in
            // _BuildVisuals is switched on by itself.
            dustPrefab.SetActive(false);

            mRigidBody = GetComponent<Rigidbody>();
            mCollider = GetComponentInChildren<Collider>();
            mAnim = GetComponentInChildren<UnityEngine.Animator>();

            // Only balls that exist at Awake are excluded from colliding with the player.
            ArcadeHerderBall[] balls = FindObjectsOfType<ArcadeHerderBall>();
            IgnoreCollision(balls.Select(o => o.Collider).ToArray());
        }
        

        /// <summary>
        /// Stops physical motion and blocks any further wall or crate placement.
        /// </summary>
        public void Freeze()
        {
            mRigidBody.isKinematic = true;
            mCanBuildWall = false;
        }

        private void Update()
        {
            // Returns while a build sequence is running, which also skips build input. A press
            // during a build therefore cannot restart it.
            if (!CanMove())
                return;

            if (UI_QuitMinigame.instance != null)
                return;

            moveDirection = GetMoveInput();

            // z is checked second, so it wins when both axes are held. For example, input (0.5, 0,
            // -1) leaves the facing at (0, 0, -1).
            if (moveDirection.x != 0)
            {
                mLastMoveDirection.x = moveDirection.x;
                mLastMoveDirection.z = 0;
            }
            if (moveDirection.z != 0)
            {
                mLastMoveDirection.z = moveDirection.z;
                mLastMoveDirection.x = 0;
            }

            mAnim.SetFloat("horz", mLastMoveDirection.x);
            mAnim.SetFloat("vert", mLastMoveDirection.z);
            bool isMoving = moveDirection.x != 0 || moveDirection.z != 0;
            mAnim.SetBool("moving", isMoving);

            if (isMoving)
            {
                // Throttles footsteps to at most one every walkSoundRate seconds (0.1 s by
                // default) while the player is moving.
                if (Time.time - mLastWalkSound > walkSoundRate)
                {
                    ServiceSingleton<AudioManager>.I().PlaySequence(soundWalk);
                    mLastWalkSound = Time.time;
                }
            }

            InputController input;
            Rewired.Player controller;
            InputController.GetInputObjects(out input, out controller);
            GetWallModifierInput(input, controller);
            GetBuildInput(input, controller);
        }

        private void FixedUpdate()
        {
            if (moveDirection.x != 0 || moveDirection.z != 0)
            {
                // Caps speed. Once the velocity reaches speed, it is replaced outright by
                // moveDirection * speed. Below that, an impulse is added each physics step. With
                // speed 10 and input (1, 0, 0), impulses of 10 are added until the cap is hit, and
                // then the velocity is held at 10.
                if (mRigidBody.velocity.magnitude >= speed)
                {
                    mRigidBody.velocity = (moveDirection * speed);
                }
                else
                {
                    mRigidBody.AddForce(moveDirection * speed, ForceMode.Impulse);
                }
            }
        }

        private Vector3 GetMoveInput()
        {
            Vector2 input = MiniGameManager.GetMiniGameMoveInput();
            return new Vector3(input.x, 0, input.y);
        }

        private void GetWallModifierInput(InputController input, Rewired.Player controller)
        {
            if (input.Arcade2Btn(controller))
            {
                // The button toggles between the two modes. The switch to Crate can still be
                // refused in ChangeBuildMode.
                BuildMode changedTo = mBuildMode == BuildMode.Crate ? BuildMode.Wall : BuildMode.Crate;
                ChangeBuildMode(changedTo);
            }
        }

        private void ChangeBuildMode(BuildMode mode)
        {
            if (mode == BuildMode.Wall)
            {
                // Leaving Crate mode throws away the unplaced crate that was being carried.
                if (mCrate != null)
                {
                    Destroy(mCrate.gameObject);
                    mCrate = null;
                }

                mBuildMode = BuildMode.Wall;
            }
            else
            {
                // With no crates left, the mode falls back to Wall. The code plays the fail sound
                // and returns before the normal switch sound.
                if (ArcadeHerderManager.instance.GetCratesAmount() <= 0)
                {
                    mBuildMode = BuildMode.Wall;
                    ServiceSingleton<AudioManager>.I().PlaySequence(soundSwitchModeFail);
                    return;
                }

                mBuildMode = BuildMode.Crate;
                // The new crate appears at the player's snapped grid cell and is held in mCrate
                // until it is placed.
                SpawnCrate(transform.position);
            }

            ServiceSingleton<AudioManager>.I().PlaySequence(soundSwitchModes);
        }

        private void GetBuildInput(InputController input, Rewired.Player controller)
        {
            // This flag gates crate placement as well as walls. A crate cannot be placed while a
            // wall is still being built.
            if (!mCanBuildWall)
                return;

            if (!input.Arcade1Btn(controller))
                return;

            if (mIEBuildVisuals != null)
                StopCoroutine(mIEBuildVisuals);

            mIEBuildVisuals = _BuildVisuals();
            StartCoroutine(mIEBuildVisuals);
        }

        private bool CanMove()
        {
            return mIEBuildVisuals == null;
        }

        private IEnumerator mIEBuildVisuals = null;
        private WaitForSecondsRealtime mWaitBuildStart = new WaitForSecondsRealtime(0.23f);
        private WaitForSecondsRealtime mWaitBuildEnd = new WaitForSecondsRealtime(0.27f);
        /// <summary>
        /// The build sequence mirrors the sprite when the player faces left. It makes the body
        /// kinematic, waits 0.23 s, builds, and waits another 0.27 s. Then it undoes the mirroring
        /// and frees movement.
        /// </summary>
        private IEnumerator _BuildVisuals()
        {
            Vector3 scale = spriteRoot.localScale;
            bool flipSprite = mLastMoveDirection.x < 0;
            if (flipSprite && scale.x > 0)
            {
                scale.x *= -1;
            }
            spriteRoot.transform.localScale = scale;

            mAnim.SetTrigger("build");
            mRigidBody.isKinematic = true;

            yield return mWaitBuildStart;

            // The catch makes sure the reset at the end still runs if building throws. Without it,
            // mIEBuildVisuals would stay non-null and the player would never move again.
            try
            {
                if (mBuildMode == BuildMode.Wall)
                {
                    var rot = (AltWallDirection ? mLastMoveDirection.z == 0 : mLastMoveDirection.z != 0) ? Quaternion.identity: Quaternion.Euler(0, 90, 0);
                    SpawnWall(transform.position, rot);
                }
                else if (mBuildMode == BuildMode.Crate)
                {
                    mCrate.TryPlace();
                }

                ServiceSingleton<AudioManager>.I().PlaySequence(soundBuild);

                GameObject dust = Instantiate(dustPrefab);
                dust.transform.position = transform.position;
                dust.SetActive(true);

                // The dust is mirrored the same way as the sprite, so it matches the facing.
                if (flipSprite)
                {
                    Vector3 dustScale = dust.transform.localScale;
                    dustScale.x *= -1;
                    dust.transform.localScale = dustScale;
                }
            }
            catch(Exception e)
            {
                DebugGUI.OobletsException("Ploblen Build wall", e);
            }

            yield return mWaitBuildEnd;

            mRigidBody.isKinematic = false;
            // Clearing this allows movement again through CanMove.
            mIEBuildVisuals = null;

            if (flipSprite)
            {
                scale.x *= -1;
            }
            spriteRoot.transform.localScale = scale;
        }

        public void SpawnWall(Vector3 pos, Quaternion rotation)
        {
            Vector3 snappedStartingBuildPos = ArcadeHerderManager.SnapToGrid(pos);
            Vector2 gridPos = new Vector2(snappedStartingBuildPos.x, snappedStartingBuildPos.z);

            // No wall is built on a tile that the manager reports as cleared. In that case
            // mCanBuildWall is left as it was.
            if (ArcadeHerderManager.instance.IsPositionCleared(gridPos))
                return;

            var wall = Instantiate(wallPrefab);
            // The true argument keeps the world position while re-parenting under the board. The
            // position is then set to the snapped cell.
            wall.transform.SetParent(ArcadeHerderManager.instance.BoardTransform, true);
            wall.transform.position = snappedStartingBuildPos; 
            wall.transform.rotation = rotation;

            ArcadeHerderScreenShake.instance.ShakeOnce(mLastMoveDirection, 0.2f);

            // Further building stays blocked until the wall calls OnWallBuildEnd.
            mCanBuildWall = false;
        }

        public void SpawnCrate(Vector3 pos)
        {
            Vector3 snappedStartingBuildPos = ArcadeHerderManager.SnapToGrid(pos);

            var crateGo = Instantiate(cratePrefab);
            crateGo.transform.SetParent(ArcadeHerderManager.instance.BoardTransform, true);
            crateGo.transform.position = snappedStartingBuildPos;

            mCrate = crateGo.GetComponent<ArcadeHerderCrate>();
        }

        /// <summary>
        /// The wall passes null when it was invalid or aborted. Building is re-enabled either way,
        /// but only a completed wall has its colliders ignored and triggers a recount of cleared
        /// tiles.
        /// </summary>
        public void OnWallBuildEnd(ArcadeHerderWall wall)
        {
            mCanBuildWall = true;

            if (wall != null)
            {
                ServiceSingleton<AudioManager>.I().PlaySequence(soundWallBuildComplete);

                var colliders = wall.Colliders;
                IgnoreCollision(colliders);
                
                ArcadeHerderManager.instance.FindClearedTiles();
            }
        }

        public void OnCrateBuildEnd(ArcadeHerderCrate crate)
        {
            if (crate != null)
            {
                IgnoreCollision(crate.Collider);
                ArcadeHerderManager.instance.FindClearedTiles();
            }
            // Re-entering Crate mode spawns the next crate at once. If none remain, it drops to
            // Wall mode with the fail sound.
            ChangeBuildMode(BuildMode.Crate);
        }

        private void IgnoreCollision(Collider[] cols)
        {
            for (int i = 0; i < cols.Length; i++)
            {
                IgnoreCollision(cols[i]);
            }
        }

        private void IgnoreCollision(Collider col)
        {
            Physics.IgnoreCollision(mCollider, col);
        }

        /// <summary>
        /// Wall is the first value, so it is the default and the player starts in Wall mode.
        /// </summary>
        private enum BuildMode { Wall, Crate }
    }
}
