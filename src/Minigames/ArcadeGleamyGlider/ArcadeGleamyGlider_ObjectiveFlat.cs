/*
 * A variant of the objective that tracks which snake light passes the angle test against its
 * transform, without rotating. When stopped, it slides its x onto the current light's x along
 * endPosCurve, started once from Update. Go cancels that slide and the blink that Stop started on
 * the light.
 */
namespace Minigames.ArcadeGleamyGlider
{
    using UnityEngine;
    public class ArcadeGleamyGlider_ObjectiveFlat : MonoBehaviour
    {
        public float speed = 1.0f;
        public AnimationCurve endPosCurve;
        public float endLerpPosRate = 14.0f;
        bool mIsStopped;
        WaitForEndOfFrame mWait = new WaitForEndOfFrame();
        ArcadeGleamyGlider_Light mCurrentLight;
        System.Collections.IEnumerator mIELerpToFinalPosition;

        private void Update()
        {
            if (mIsStopped)
            {
                // The non-null handle stops a new slide from starting every frame; only Go clears
                // it.
                if (mIELerpToFinalPosition == null)
                {
                    mIELerpToFinalPosition = LerpToFinalPosition();
                    StartCoroutine(mIELerpToFinalPosition);
                }
                return;
            }

            for (int i = 0; i < ArcadeGleamyGlider_Light.allSnakeLights.Count; i++)
            {
                var light = ArcadeGleamyGlider_Light.allSnakeLights[i];
                if (ArcadeGleamyGliderManager.WithInTargetAngle(light.transform, transform) && mCurrentLight != light)
                {
                    if (mCurrentLight != null)
                    {
                        mCurrentLight.ExitLight(transform);
                    }

                    mCurrentLight = light;
                    mCurrentLight.EnterLight(transform);
                    ArcadeGleamyGliderManager.ObjectiveType type = ArcadeGleamyGliderManager.ObjectiveType.None;
                    mCurrentLight.SetColorByType(type);
                }
            }
        }

        private System.Collections.IEnumerator LerpToFinalPosition()
        {
            // With no light the slide ends at once, and because the handle stays set it does not
            // retry until Go.
            if (mCurrentLight == null)
            {
                yield break;
            }
            float startX = transform.position.x;
            var startTime = Time.time;
            while (true)
            {
                var currentTime = Time.time;
                // timePassed holds the time left, so lerp01 equals elapsed time over
                // endLerpPosRate, which acts as the slide's length in seconds: with 14, at 7 s
                // lerp01 is 0.5 and the curve is read at 0.5.
                float timePassed = endLerpPosRate - (currentTime - startTime);
                float lerp01 = (endLerpPosRate - timePassed) / endLerpPosRate;
                Vector3 pos = transform.position;
                pos.x = Mathf.Lerp(startX, mCurrentLight.transform.position.x, endPosCurve.Evaluate(lerp01));
                transform.position = pos;

                // The final snap lands exactly on the light even if the curve does not end at 1.
                if (lerp01 >= 1.0f)
                {
                    pos.x = mCurrentLight.transform.position.x;
                    transform.position = pos;
                    break;
                }
                yield return mWait;
            }
        }

        public void Stop()
        {
            mIsStopped = true;

            var type = ArcadeGleamyGliderManager.ObjectiveType.None;

            // The first target in list order that passes the angle test sets the type; if none
            // passes, the type stays None.
            for (int i = 0; i < ArcadeGleamyGlider_Target.allTargets.Count; i++)
            {
                var target = ArcadeGleamyGlider_Target.allTargets[i];
                if (ArcadeGleamyGliderManager.WithInTargetAngle(target.transform, transform))
                {
                    type = target.objectiveType;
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
            if (mIELerpToFinalPosition != null)
            {
                StopCoroutine(mIELerpToFinalPosition);
                mIELerpToFinalPosition = null;
            }
        }
    }
}
