/*
 * Drives the runner's character. Each frame it reads input, moves the character across three
 * lanes, starts jumps and double-tap dashes, and holds or cancels the speed boost on
 * ArcadeLegsyRunnerManager. State is shared with the manager singleton both ways: the player reads
 * lives and move speed from it, and the manager's ChangeLives calls OnHurt, which slows the run,
 * plays a crash and flashes the character white. Dash and crash coroutines are kept in fields so a
 * second one is not started while one runs, and a crash cancels a jump while a jump ends a crash.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Minigames.ArcadeLegsyRunner
{
    public class ArcadeLegsyRunnerPlayer : MonoBehaviour, IArcadeTrigger {

        public static ArcadeLegsyRunnerPlayer instance;        

        /// <summary>
        /// Length of a jump in seconds; the secondary collider stays off and the height curve runs
        /// for this span.
        /// </summary>
        private const float JUMP_TIME = 1f;

        [SerializeField] private float speedAnimFactor = 1;
        /// <summary>
        /// changeLaneRate is the normal sideways speed in units per second, changeLaneFastRate is
        /// the dash speed, and fastFowardRate is the boost added to the cruise target while up is
        /// held.
        /// </summary>
        [SerializeField] private float changeLaneRate = 5;
        [SerializeField] private float changeLaneFastRate = 10;
        [SerializeField] private float fastFowardRate = 5;
        [SerializeField] private float rotCenterOffset = -.845f;
        
        [SerializeField] private Transform flipTransform;
        
        [SerializeField] private AnimationCurve jumpCurve;
        [SerializeField] private AnimationCurve rotateCurve;
        [SerializeField] private AnimationCurve flipCurve;
             
        /// <summary>
        /// Turned off for the airborne part of a jump and back on when it ends.
        /// </summary>
        [SerializeField] private Collider mSecondaryCollider;

        [SerializeField] private AudioSequence kickSound;
        [SerializeField] private AudioProperties damageSound;
        [SerializeField] private AudioProperties deathSound;
        [SerializeField] private AudioProperties jumpSound;
        [SerializeField] private AudioProperties dashSound;

        [SerializeField] private Material legsyMaterial;

        [SerializeField] private bool debugUpdateSpeed;

        [SerializeField] private ParticleSystem bamParticle;
        
        private Rigidbody mRigidBody;
        private Animator mAnim;

        private float mLastSpeed;
        private bool mLastMoving;

        /// <summary>
        /// Cached yield instructions, so the coroutines allocate nothing per wait.
        /// </summary>
        private WaitForSeconds mJumpWaitSecs = new WaitForSeconds(JUMP_TIME);

        private WaitForEndOfFrame mWait = new WaitForEndOfFrame();
        private bool mIsJumping;

        /// <summary>
        /// Lane index kept within -1 to 1; multiplied by LANE_OFFSET it gives the target x.
        /// </summary>
        private int mLane;
        /// <summary>
        /// Record a lane change in progress and its direction; a jump that starts during one spins
        /// instead of flipping.
        /// </summary>
        private bool changingLanes;
        private int changingLandDir;

        /// <summary>
        /// True during a crash; CanHurt reports its inverse, and OnHurt returns early while it is
        /// set.
        /// </summary>
        private bool mInvincible;
        private WaitForSeconds mWaitSecsCrash = new WaitForSeconds(.5f);

        private Material mMat;
        private Texture mDefaultTexture;

        private Texture2D mWhiteTexture;

        private WaitForEndOfFrame mWaitFrame = new WaitForEndOfFrame();

        private WaitForSeconds mWaitSecs = new WaitForSeconds(.15f);

        /// <summary>
        /// Time and direction of the latest horizontal press, used to spot a double tap within
        /// mDoubleTapWindow seconds.
        /// </summary>
        private float mLastInputX;
        private float mLastInputXDir;
        private const float mDoubleTapWindow = .25f;

        private Collider mCollider;
        /// <summary>
        /// First Collider found on this object or its children; it is turned off when the player
        /// dies.
        /// </summary>
        public Collider Collider
        {
            get
            {
                return mCollider;
            }
        }

        /// <summary>
        /// Keeps one player instance and caches components. It also builds a 1x1 white texture for
        /// the hurt flash and gives every mesh renderer one copy of legsyMaterial, so changing that
        /// copy's texture touches only this character.
        /// </summary>
        void Awake()
        {
            if(instance != null)
            {
                Destroy(gameObject);
                return;
            }

            instance = this;

            mRigidBody = GetComponent<Rigidbody>();
            mCollider = GetComponentInChildren<Collider>();
            mAnim = GetComponentInChildren<Animator>();

            mWhiteTexture = new Texture2D(1, 1);
            mWhiteTexture.SetPixel(0, 0, Color.white);
            mWhiteTexture.Apply();

            MeshRenderer[] renderer = GetComponentsInChildren<MeshRenderer>();
            mMat = new Material(legsyMaterial);            
            mMat.name = "legsyInstance";

            // Saved so the hurt flash can put the original texture back.
            mDefaultTexture = mMat.GetTexture("_MainTex");                            

            for (int i = 0; i < renderer.Length; i++)
            {
                renderer[i].material = mMat;
            }            

            currentChangeLaneRate = changeLaneRate;
        }                

        /// <summary>
        /// Stops reacting once lives reach zero. Animator parameters are written only when their
        /// values change, unless debugUpdateSpeed is set.
        /// </summary>
        private void Update()
        {
            if (ArcadeLegsyRunnerManager.instance.GetLives() <= 0)
            {
                return;
            }

            float currentSpeed = ArcadeLegsyRunnerManager.instance.GetMoveSpeed() * speedAnimFactor;
            if (debugUpdateSpeed || currentSpeed != mLastSpeed)
            {
                mLastSpeed = currentSpeed;
                mAnim.SetFloat("speed", currentSpeed);
            }

            bool currentMoving = currentSpeed > 0;
            if (debugUpdateSpeed || currentMoving != mLastMoving)
            {
                mLastMoving = currentMoving;
                mAnim.SetBool("moving", currentMoving);
            }
                                              
            InputController controller;
            Rewired.Player player;

            InputController.GetInputObjects(out controller, out player);

            if (!mIsJumping)
            {
                if (Input.GetMouseButtonDown(0) || controller.Arcade1Btn(player))
                {
                    if (UI_ArcadeLegsyRunner_LevelEnd.instance == null)
                    {
                        Jump();
                    }
                }
            }

            float horizontal = controller.UIHorizontalBtn(player);
            float vertical = controller.UIVerticalAxis(player);
            
            // With no horizontal input t stays infinite, so the double-tap test fails; a press in
            // the same direction within 0.25 seconds of the last one starts a dash.
            float t = Mathf.Infinity;
            if(horizontal != 0)
            {
                t = Time.time;
            }

            if(!mIsJumping && t - mLastInputX < mDoubleTapWindow && horizontal == mLastInputXDir)
            {
                QuickChangeLane();                                    
            }
            
            // Recorded after the test, so the test compares against the previous press.
            if(horizontal != 0)
            {
                mLastInputX = Time.time;
                mLastInputXDir = horizontal;
            }
            
            // Lane changes are ignored mid-jump, and the lane index stops at -1 and 1.
            if (!mIsJumping)
            {
                if (horizontal > 0)
                {
                    if (mLane < 1)
                    {
                        mLane++;

                        changingLanes = true;
                        changingLandDir = 1;                       
                    }
                }
                else if (horizontal < 0)
                {
                    if (mLane > -1)
                    {
                        mLane--;

                        changingLanes = true;
                        changingLandDir = -1;                        
                    }
                }
            }
                        
            Vector3 position = Vector3.zero;
            position.x = mLane * ArcadeLegsyRunnerManager.LANE_OFFSET;

            Vector3 movePos = transform.position;
            
            // Moves toward the lane's x at currentChangeLaneRate units per second, for example 0.4
            // seconds from x 0 to 2 at rate 5. Within 0.1 units it snaps to the target, whose y
            // and z are zero, and clamping keeps x between -2 and 2.
            Vector3 diff = position - movePos;
            if(diff.sqrMagnitude < .01f)
            {
                changingLanes = false;

                movePos = position;
            }
            else
            {
                Vector3 currentMoveAmt = diff.normalized * currentChangeLaneRate * Time.deltaTime;
                movePos.x = Mathf.Clamp(movePos.x + currentMoveAmt.x, -ArcadeLegsyRunnerManager.LANE_OFFSET, ArcadeLegsyRunnerManager.LANE_OFFSET);
            }

            // Called every frame while up is held, which keeps refreshing the boost timer; any
            // other frame cancels the boost.
            if (vertical > 0)
            {
                ArcadeLegsyRunnerManager.instance.GoFast(fastFowardRate);
            }
            else
            {
                ArcadeLegsyRunnerManager.instance.CancelGoFast();
            }
                
            transform.position = movePos;
        }

        /// <summary>
        /// Sideways speed in use; a dash raises it to changeLaneFastRate and restores
        /// changeLaneRate when the dash ends.
        /// </summary>
        private float currentChangeLaneRate;

        private IEnumerator mIEQuickChangeLane;
        /// <summary>
        /// Only one dash runs at a time; further double taps are ignored while one is in progress.
        /// </summary>
        private void QuickChangeLane()
        {
            if (mIEQuickChangeLane != null)
            {
                return;
            }

            mIEQuickChangeLane = QuickChangeLaneRate();
            StartCoroutine(mIEQuickChangeLane);
        }

        /// <summary>
        /// Fires dashEnd whether or not a dash took place, then frees the slot so the next double
        /// tap can dash.
        /// </summary>
        private IEnumerator QuickChangeLaneRate()
        {            
            float laneX = transform.position.x;                      

            // No dash when already at an outer lane edge; the loop waits until x exactly equals an
            // edge or the target lane, which the clamp and snap in Update can produce.
            if (laneX != ArcadeLegsyRunnerManager.LANE_OFFSET && laneX != -ArcadeLegsyRunnerManager.LANE_OFFSET)
            {
                if (mLastInputXDir > 0)
                {
                    mAnim.SetTrigger("dashRight");
                }
                else
                {
                    mAnim.SetTrigger("dashLeft");
                }

                changingLanes = false;
                currentChangeLaneRate = changeLaneFastRate;

                ServiceSingleton<AudioManager>.I().Play2D(dashSound);

                // Update takes the new lane first, so a dash from rest is not ended at once.
                yield return mWait;
                while (true)
                {
                    laneX = transform.position.x;
                    if (laneX == ArcadeLegsyRunnerManager.LANE_OFFSET || laneX == -ArcadeLegsyRunnerManager.LANE_OFFSET || laneX == mLane * ArcadeLegsyRunnerManager.LANE_OFFSET)
                    {
                        break;
                    }

                    yield return mWait;
                }

                currentChangeLaneRate = changeLaneRate;               
            }

            mAnim.SetTrigger("dashEnd");

            mIEQuickChangeLane = null;
        }

        /// <summary>
        /// Returns the analog horizontal and vertical input as x and z, and records the time of
        /// horizontal input in mLastInputX, the field the double-tap test reads.
        /// </summary>
        private Vector3 GetMoveInput()
        {            
            InputController controller;
            Rewired.Player player;

            InputController.GetInputObjects(out controller, out player);

            float horizontal = controller.UIHorizontalAxis(player);
            float vertical = controller.UIVerticalAxis(player);
            
            if(horizontal != 0)
            {
                mLastInputX = Time.time;
            }

            return new Vector3(horizontal, 0, vertical);
        }

        private IEnumerator mIECrash;
        /// <summary>
        /// Ignored while a crash is already running.
        /// </summary>
        private void Crash()
        {
            if (mIECrash != null)
            {
                return;
            }

            mIECrash = _Crash();
            StartCoroutine(mIECrash);
        }

        /// <summary>
        /// Ends a crash early by clearing the crash animation and invincibility; Jump calls it, so
        /// jumping cuts a crash short.
        /// </summary>
        private void StopCrash()
        {
            if(mIECrash != null)
            {
                StopCoroutine(mIECrash);

                mAnim.SetBool("crash", false);                                            
                mInvincible = false;

                mIECrash = null;
            }
        }

        /// <summary>
        /// Grants invincibility and cancels any jump. If lives are already zero it never finishes,
        /// leaving the crash pose and invincibility in place; otherwise both clear after 0.5
        /// seconds.
        /// </summary>
        private IEnumerator _Crash()
        {
            mInvincible = true;
            
            StopJump();

            mAnim.SetBool("crash", true);

            if(ArcadeLegsyRunnerManager.instance.GetLives() <= 0)
            {
                while (true)
                {                    
                    yield return new WaitForEndOfFrame();
                }                
            }

            yield return mWaitSecsCrash;

            mAnim.SetBool("crash", false);                                            
            mInvincible = false;

            mIECrash = null;
        }

        private IEnumerator mIEJump;
        /// <summary>
        /// Jumps are refused while the level-end panel exists; the guard against jumping twice is
        /// Update's mIsJumping check, not this method.
        /// </summary>
        private void Jump()
        {
            if(UI_ArcadeLegsyRunner_LevelEnd.instance != null)
            {
                return;
            }

            StopCrash();

            mIEJump = _Jump();

            StartCoroutine(mIEJump);
        }

        /// <summary>
        /// Returns the character to height 0 with no rotation and re-enables the secondary
        /// collider. _JumpYMovement runs as its own coroutine, so stopping mIEJump does not stop
        /// it.
        /// </summary>
        private void StopJump()
        {
            if(mIEJump != null)
            {
                StopCoroutine(mIEJump);

                mIEJump = null;
                mIsJumping = false;

                Vector3 position = transform.position;
                position.y = 0;
                transform.position = position;
                transform.rotation = Quaternion.identity;

                mSecondaryCollider.enabled = true;
            }
        }

        /// <summary>
        /// mIsJumping blocks new jumps and lane changes for JUMP_TIME, while the height animation
        /// runs in a separate coroutine.
        /// </summary>
        private IEnumerator _Jump()
        {
            mIsJumping = true;

            mAnim.SetTrigger("jump");

            mSecondaryCollider.enabled = false;

            ServiceSingleton<AudioManager>.I().Play2D(jumpSound);

            StartCoroutine(_JumpYMovement());

            yield return mJumpWaitSecs;
            
            mSecondaryCollider.enabled = true;

            mIsJumping = false;
        }

        private IEnumerator _JumpYMovement()
        {
            float startTime = Time.time;
            float duration = JUMP_TIME;

            float percent = 0f;

            Vector3 pos = transform.position;

            bool wasChangingLane = changingLanes;

            // About one jump in three does a trick. If the character was changing lanes when the
            // jump began it spins around Y in that direction; otherwise flipTransform flips around
            // X.
            bool flip = Random.Range(0f, 1f) <= .33f;
            while (percent < 1)
            {
                // percent works out to elapsed time over duration, so 0.25 seconds into a 1-second
                // jump gives 0.25; the loop ends once it reaches 1.
                float elapsed = Time.time - startTime;
                elapsed = duration - elapsed;

                percent = (duration - elapsed) / duration;

                pos = transform.position;
                // Only y is written, so sideways movement from Update carries on during the jump.
                pos.y = jumpCurve.Evaluate(percent) * 1f;
                transform.position = pos;

                if (wasChangingLane && flip)
                {
                    transform.rotation = Quaternion.Euler(new Vector3(0, changingLandDir * 360 * rotateCurve.Evaluate(percent), 0));
                }else if (flip)
                {
                    flipTransform.localRotation = Quaternion.Euler(new Vector3(360 * flipCurve.Evaluate(percent), 0, 0));
                }

                yield return mWaitFrame;
            }

            // The final step puts the character back on the ground with no rotation.
            pos = transform.position;
            pos.y = 0;
            transform.position = pos;

            transform.rotation = Quaternion.identity;
        }

        public bool CanHurt()
        {
            return !mInvincible;
        }

        /// <summary>
        /// Trigger callbacks required by IArcadeTrigger; they take no action.
        /// </summary>
        public void CustomOnTriggerEnter(Collider col)
        {

        }

        public void CustomOnTriggerStay(Collider col)
        {
            
        }

        public void CustomOnTriggerExit(Collider col)
        {
            
        }

        /// <summary>
        /// Plays the kick animation, the hit particles and the kick sound sequence.
        /// </summary>
        public void OnCollect()
        {
            mAnim.SetTrigger("kick");
            bamParticle.Play();

            ServiceSingleton<AudioManager>.I().PlaySequence(kickSound);
        }

        private IEnumerator mIEOnHurt;
        /// <summary>
        /// Also does nothing while the minigame is quitting. The manager calls this after storing
        /// the new life count, so zero lives here means this hit was fatal: the death sound plays
        /// and the main collider turns off.
        /// </summary>
        public void OnHurt()
        {
            // Cant hurt me if im invincible.
            if (mInvincible || ArcadeMinigamesManager.IsQuittingMiniGame)
            {
                return;
            }

            if (mIEOnHurt == null)
            {
                mIEOnHurt = _OnHurt();
            }

            // Cancelling the boost first means the slowdown reads the plain speed; it drops by 1
            // but never below 3, so 12 becomes 11 and 3.5 becomes 3.
            ArcadeLegsyRunnerManager.instance.CancelGoFast();
            float spd = ArcadeLegsyRunnerManager.instance.GetMoveSpeed();
            ArcadeLegsyRunnerManager.instance.ChangeMoveSpeed(Mathf.Max(3, spd - 1));

            if (ArcadeLegsyRunnerManager.instance.GetLives() > 0)
            {
                ServiceSingleton<AudioManager>.I().Play2D(damageSound);
            }
            else
            {
                ServiceSingleton<AudioManager>.I().Play2D(deathSound);

                mCollider.enabled = false;
            }

            Crash();

            StartCoroutine(mIEOnHurt);
        }

        /// <summary>
        /// Swaps in the white texture for 0.15 seconds, then restores the saved one.
        /// </summary>
        private IEnumerator _OnHurt()
        {
            mMat.SetTexture("_MainTex", mWhiteTexture);

            yield return mWaitSecs;

            mMat.SetTexture("_MainTex", mDefaultTexture);

            mIEOnHurt = null;
        }
    }
}
