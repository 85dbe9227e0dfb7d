/*
 * Drives the digging player as a gravity-free rigidbody. Input read in Update steers it sideways
 * through torque and force in FixedUpdate. Each physics step overwrites the vertical velocity with
 * the manager's game speed, so the fall rate follows that speed. When the player rises more than 2
 * units above the kill plane, Kill stops the looping digging sound and ends the run through the
 * manager's GameOver.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Minigames.ArcadeBittleBurrow
{
    public class ArcadeBittleBurrowPlayer : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake. The manager reads this to compute the score and to destroy the
        /// player on cleanup.
        /// </summary>
        public static ArcadeBittleBurrowPlayer instance;

        [SerializeField] private float rollTorque = 25f;
        [SerializeField] private float moveForce = 10f;
        [SerializeField] private float gravity = -15f;
        [SerializeField] private float fallFactor = 1.5f;
        /// <summary>
        /// The player falls faster until it is this far below the camera. After that it matches the
        /// game speed.
        /// </summary>
        [SerializeField] private float camYStop = -15f;  

        [SerializeField] private Transform diggingFx;
        [SerializeField] private AudioSequence diggingSound;
        [SerializeField] private AudioSequence impactSound;

        private Rigidbody mRigidbody;
        private Vector3 moveDirection;

        ///// Audio
        private AudioSource mDiggingSrc;
        private Renderer mRenderer;
        private WaitForEndOfFrame mWait = new WaitForEndOfFrame();
        private IEnumerator mIEKill;

        #region Init
        private void Awake()
        {
            if (instance != null)
            {
                Destroy(this.gameObject);
                return;
            }

            instance = this;

            mRigidbody = GetComponent<Rigidbody>();
            // Built-in gravity is off because FixedUpdate sets the vertical velocity directly each
            // step.
            mRigidbody.useGravity = false;
            mRenderer = GetComponentInChildren<Renderer>();

            // Starts the first clip of the digging sequence and keeps its source so Kill can
            // destroy it.
            mDiggingSrc = ServiceSingleton<AudioManager>.I().Play2D(diggingSound.chain[0], diggingSound.volumeMultiplierForChain, diggingSound.pitchMultiplierForChain);
        }
        #endregion
    
        private void Update()
        {
            if (!CanMove()) return;
            // While the quit menu is open, moveDirection keeps its last value and the kill check
            // is skipped.
            if (UI_QuitMinigame.instance != null) return;

            Vector2 moveInput = MiniGameManager.GetMiniGameMoveInput();
            moveDirection.x = moveInput.x;
            moveDirection.y = moveInput.y;

            //// Point the digging effect along the direction of movement
            diggingFx.LookAt(transform.position + mRigidbody.velocity.normalized, Vector3.back);
            ////Correct rotation of object will be wrong at this point, so fix it.
            diggingFx.Rotate(new Vector3(-90, 0f, 0f));

            // Kill fires once the player is more than 2 units above the kill plane. The call
            // repeats each frame while that holds, and GameOver ignores the repeats.
            if (ArcadeBittleBurrowKillPlane.instance != null && transform.position.y > ArcadeBittleBurrowKillPlane.instance.transform.position.y + 2)
                Kill();

        }

        /// Movement in the sidways (x) direction
        private void FixedUpdate()
        {
            //// Roll and push sideways from input
            mRigidbody.AddTorque(transform.forward * -moveDirection.x * rollTorque, ForceMode.Acceleration);
            // Acceleration applies a continuous push that ignores mass, so sideways steering
            // responds the same whatever the rigidbody's mass.
            mRigidbody.AddForce(Vector3.right * moveDirection.x * moveForce, ForceMode.Acceleration);

            // Example: at game speed 6 and above camera y - 15, the player falls at 9 (fallFactor
            // 1.5). At or below that line it falls at 6, which holds its position relative to that
            // line if the camera descends at game speed.
            if (transform.position.y <= ArcadeBittleBurrowCamera.instance.transform.position.y + camYStop)
            {
                var v = mRigidbody.velocity;
                var spd = ArcadeBittleBurrowManager.instance.GetGameSpeed();
                v.y = -spd;
                mRigidbody.velocity = v;
            }
            else
            {
                var v = mRigidbody.velocity;
                var spd = ArcadeBittleBurrowManager.instance.GetGameSpeed();
                v.y = -spd * fallFactor;
                mRigidbody.velocity = v;
            }
        }

        private bool CanMove()
        {
            return true;
        }

        #region Colision & Kill
        private void OnCollisionEnter(Collision collision)
        {
            ServiceSingleton<AudioManager>.I().PlaySequence(impactSound);
        }

        private void StopKill()
        {
            // Only acts when a kill coroutine handle is held: it stops the coroutine and restores
            // the time scale to 1.
            if (mIEKill != null)
            {
                StopCoroutine(mIEKill);
                mIEKill = null;

                Time.timeScale = 1f;
            }
        }

        #region Slow Time
        private IEnumerator _SlowTime()
        {
            float startTime = Time.time;
            float p = 0; //linear percentage
            float length = 0.5f;
            while (p <= 1f)
            {
                float timeLeft = length - (Time.time - startTime);
                p = (length - timeLeft) / length; //linear percentage
                Time.timeScale = Mathf.Lerp(1f, 0.33f, p);
                yield return mWait;
            }
  
            while (true)
            {
                yield return mWait;
            }
        }
        #endregion

        private void Kill()
        {
    
            // The null check makes repeated Kill calls destroy the sound source only once.
            if (mDiggingSrc != null)
            {
                Destroy(mDiggingSrc.gameObject);
                mDiggingSrc = null;
            }

            StopKill();

            ArcadeBittleBurrowManager.instance.GameOver();
        }
        #endregion
    }

}
