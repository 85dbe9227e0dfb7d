/*
 * Drives the spinning pointer. While running, it rotates about the up axis and hands itself from
 * one snake light to the next as it passes them; while stopped, it turns to match its current
 * light's heading. Stop picks the first target that passes the manager's angle test, colours and
 * blinks the current light by that target's type, and exposes the target through CurrentTarget. Go
 * restarts the spin and its sounds, and since the object starts stopped, nothing turns until Go is
 * called.
 */
namespace Minigames.ArcadeGleamyGlider
{
    using UnityEngine;
    public class ArcadeGleamyGlider_Objective : MonoBehaviour
    {
        public ArcadeGleamyGliderManager.ObjectiveType objectiveType;
        public AudioSequence soundStartup;
        public AudioSequence soundMovingLoop;
        public AudioSequence soundStopMoving;

        public float speed = 150.0f;
        
        private AudioSource mSrcMovingLoop;
        
        private bool mIsStopped = true;
        private ArcadeGleamyGlider_Light mCurrentLight;
        private ArcadeGleamyGliderManager.ObjectiveType type;
        private ArcadeGleamyGlider_Target mCurrentTarget;
        private Quaternion mDefaultRotation;

        private float mCurrentSpeed;

        private void Start()
        {
            mDefaultRotation = transform.rotation;
        }

        private void Update()
        {
            if (mIsStopped)
            {
                //face the current light
                if (mCurrentLight != null)
                {
                    Vector3 eulers = transform.rotation.eulerAngles;
                    eulers.y = mCurrentLight.transform.rotation.eulerAngles.y;
                    transform.rotation = Quaternion.Euler(eulers);
                }
                return;
            }

            // Speed grows with level: at the default 150 and level 10 it is 174 degrees per
            // second.
            mCurrentSpeed = speed + ArcadeGleamyGliderManager.instance.GetLevel() * 2.4f;
            transform.Rotate(Vector3.up * mCurrentSpeed * Time.deltaTime);

            for (int i = 0; i < ArcadeGleamyGlider_Light.allSnakeLights.Count; i++)
            {
                var light = ArcadeGleamyGlider_Light.allSnakeLights[i];
                // Entering a new light releases the old one so it can fade, and gives the new one
                // the colour for None while the pointer passes through.
                if (ArcadeGleamyGliderManager.WithInTargetAngle(light.transform, transform) && mCurrentLight != light)
                {
                    if (mCurrentLight != null)
                    {
                        mCurrentLight.ExitLight(transform);
                    }

                    mCurrentLight = light;
                    mCurrentLight.EnterLight(transform);
                    var currentType = ArcadeGleamyGliderManager.ObjectiveType.None;
                    mCurrentLight.SetColorByType(currentType);
                }
            }
        }

        public ArcadeGleamyGlider_Target CurrentTarget => mCurrentTarget;

        public void Stop()
        {
            // Repeated Stop calls return here, so the stop sound and the blink start once per run.
            if (mIsStopped)
            {
                return;
            }

            mIsStopped = true;

            if (mSrcMovingLoop != null)
            {
                Destroy(mSrcMovingLoop.gameObject);
                mSrcMovingLoop = null;
            }
            ServiceSingleton<AudioManager>.I().PlaySequence(soundStopMoving);
            
            type = ArcadeGleamyGliderManager.ObjectiveType.None;
            mCurrentTarget = null;

            // List order decides the result when several targets pass the angle test; if none
            // passes, type stays None and CurrentTarget stays null.
            for (int i = 0; i < ArcadeGleamyGlider_Target.allTargets.Count; i++)
            {
                var target = ArcadeGleamyGlider_Target.allTargets[i];
                if (ArcadeGleamyGliderManager.WithInTargetAngle(target.transform, transform))
                {
                    type = target.objectiveType;
                    mCurrentTarget = target;
                    break;
                }
            }

            if (mCurrentLight != null)
            {
                mCurrentLight.SetColorByType(type);
                mCurrentLight.StartBlink();
            }
        }
        
        public void Go()
        {
            mIsStopped = false;
            if (mCurrentLight != null)
            {
                mCurrentLight.StopBlink();
            }
            // Only the first clip of the loop sequence is played, and the returned source is kept
            // so Stop can destroy it.
            mSrcMovingLoop = ServiceSingleton<AudioManager>.I().Play2D(soundMovingLoop.chain[0], 1f, 1f);
            ServiceSingleton<AudioManager>.I().PlaySequence(soundStartup);
        }

        public void ResetRotation()
        {
            transform.rotation = mDefaultRotation;
        }
    }
}
