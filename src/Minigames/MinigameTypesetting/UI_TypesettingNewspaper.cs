/*
 * Shows a newspaper image as a modal panel. Opening spins it in from zero scale while the music is
 * muted, then fades in a tooltip and brings the earlier music back. Init sets the sprite, Cancel
 * from the top modal begins closing, and closing runs one faster spin that drifts the paper
 * upward. Rotation and delays use unscaled or real time rather than scaled frame time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Minigames.MinigameTypesetting
{
    public class UI_TypesettingNewspaper : UI_Panel
    {
        [SerializeField]
        private RectTransform newspaperTr;
        [SerializeField]
        private Image newspaperImg;
        [SerializeField]
        private CanvasGroup tooltip;
        [SerializeField]
        private AudioProperties sound;
        [SerializeField]
        private AudioProperties closingSound;

        [SerializeField]
        private float spinTime = 3;
        [SerializeField]
        private float spinSpeed = 100f;
        [SerializeField]
        private float translateSpeed = 1f;
        [SerializeField]
        private float finalScale = 1f;
        private Timer timer = new Timer();
        private WaitForEndOfFrame mWait = new WaitForEndOfFrame();
        private WaitForSecondsRealtime mWaitSecs = new WaitForSecondsRealtime(0.5f);

        public override void LaunchAnimation(UIPanelTween tt = null)
        {
            base.LaunchAnimation(tt);
            StartCoroutine(Spin());
        }

        public void Init(Sprite fullImageSprite)
        {
            newspaperImg.sprite = fullImageSprite;
        }

        private IEnumerator Spin()
        {
            tooltip.alpha = 0f;
            newspaperTr.localScale = Vector3.zero;

            // The current track is stored before muting so it can be restored when the animation
            // ends.
            var music = ManagerSingleton<MusicManager>.I().currentMusic;
            ManagerSingleton<MusicManager>.I().TransitionToThisMusic(MusicTag.none, 0.5f, 1f, 0f);

            ServiceSingleton<AudioManager>.I().Play2D(sound, 1f, 1f);

            // Half a second of real time passes before the spin, whatever the time scale.
            yield return mWaitSecs;

            timer.Configure(false);
            timer.StartTimer(spinTime);
            while (!timer.IsFinished(false))
            {
                var p = timer.GetCompletePercent();

                newspaperTr.Rotate(Vector3.forward * spinSpeed * Time.unscaledDeltaTime);
                // Scale grows linearly with timer progress, so halfway through it reaches half of
                // finalScale, while the rotation rate stays constant.
                newspaperTr.localScale = Vector3.Lerp(Vector3.zero, Vector3.one * finalScale, p);

                timer.OnTick();

                yield return mWait;
            }
            // After the spin, the paper snaps to a fixed -6 degree tilt and full scale, whatever
            // angle the spin ended on.
            newspaperTr.rotation = Quaternion.Euler(0f, 0f, -6f);
            newspaperTr.localScale = Vector3.one * finalScale;

            timer.StartTimer(0.3f);
            while (!timer.IsFinished(false))
            {
                var p = timer.GetCompletePercent();

                tooltip.alpha = Mathf.Lerp(0f, 1f, p);

                timer.OnTick();

                yield return mWait;
            }

            // The saved track returns, with 5 passed for both transition values.
            ManagerSingleton<MusicManager>.I().TransitionToThisMusic(music, 5f, 5f, 0f);
            yield return mWait;
        }

        void Update()
        {
            // Only reacts to Cancel when this panel is the highest modal, so panels above it take
            // the input.
            if (ManagerSingleton<UIManager>.I().highestModal != this)
                return;

            if (ManagerSingleton<InputController>.I().Controller().GetButtonDown(RewiredConsts.Action.Cancel))
                BeginClose();
        }

        public override void OnPanelIsClosing()
        {
            base.OnPanelIsClosing();
            // Nothing here resets mIEClose, so the closing spin starts at most once per panel
            // instance.
            if (mIEClose != null) return;

            mIEClose = SpinClose();
            StartCoroutine(mIEClose);
        }

        IEnumerator mIEClose = null;
        private IEnumerator SpinClose()
        {
            ServiceSingleton<AudioManager>.I().Play2D(closingSound, 1f, 1f);

            timer.Configure(false);
            timer.StartTimer(1f);
            while (!timer.IsFinished(false))
            {
                var p = timer.GetCompletePercent();
                // Closing spins at twice spinSpeed for one second. Each second it moves
                // translateSpeed units along its own rotated up axis, since Translate defaults to
                // local space.
                newspaperTr.Rotate(Vector3.forward * spinSpeed * 2 * Time.unscaledDeltaTime);
                newspaperTr.Translate(Vector3.up * translateSpeed * Time.unscaledDeltaTime);
                timer.OnTick();

                yield return mWait;
            }
        }
    }
}
