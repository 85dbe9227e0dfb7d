/*
 * Moves a body sideways between two bound markers while it bounces on a rectified sine curve,
 * playing a flying sound at most once a second. Update advances the position each frame, and Flip
 * both mirrors the sprite and reverses direction once the body passes the bound ahead of it.
 */
using UnityEngine;

namespace Minigames.ArcadeWeave
{
    public class ArcadeWeaveDumbirbFlying : MonoBehaviour
    {
        [SerializeField]
        private Transform leftBoundsTr;
        [SerializeField]
        private Transform rightBoundsTr;
        [SerializeField]
        private Transform bodyTr;

        [SerializeField]
        private float moveRate = 1f;
        [SerializeField]
        private float amplitudeY = 5f;
        private float omegaY = 5f;
        private float index;
        private bool moveLeft = true;
        [SerializeField]
        private AudioSequence flyingSound;
        private float mLastFlySound;

        private void Awake()
        {
            // Range over ints excludes the upper bound, so this yields 0 or 1 and about half of
            // the birds start flipped to move right.
            if (UnityEngine.Random.Range(0, 2) > 0)
                Flip();
        }

        private void Update()
        {
            var ourPos = bodyTr.localPosition;
            ourPos += Vector3.right * (moveLeft ? -1 : 1) * moveRate * Time.deltaTime;

            index += Time.deltaTime;
            // Abs keeps the body at or above y 0. With amplitude 5 and omega 5, at index 0.1 the
            // height is 5·sin(0.5) ≈ 2.4, and one bounce lasts π/5 ≈ 0.63 s.
            var newY = Mathf.Abs(amplitudeY * Mathf.Sin(omegaY * index));
            ourPos.y = newY;

            bodyTr.localPosition = ourPos;

            if(Time.time - mLastFlySound > 1f)
            {
                ServiceSingleton<AudioManager>.I().PlaySequence3D(flyingSound, transform.position);
                mLastFlySound = Time.time;
            }


            if (moveLeft)
            {
                if (bodyTr.localPosition.x < leftBoundsTr.localPosition.x)
                    Flip();
            }
            else
            {
                if (bodyTr.localPosition.x > rightBoundsTr.localPosition.x)
                    Flip();
            }
        }

        private void Flip()
        {
            var localScale = bodyTr.localScale;
            localScale.x *= -1;
            bodyTr.localScale = localScale;
            moveLeft = !moveLeft;
        }
    }
}
