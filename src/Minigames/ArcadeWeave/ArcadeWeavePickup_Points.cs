/*
 * Adds a fixed score when picked up and floats the score texts upward over one second. Awake hides
 * the texts until the pickup shows them.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Minigames.ArcadeWeave
{
    public class ArcadeWeavePickup_Points : MonoBehaviour, IArcadeWeavePickup
    {
        [SerializeField]
        private int score = 10;

        [SerializeField]
        private Transform canvasTr;
        [SerializeField]
        private TMP_Text[] txtScore;

        private WaitForEndOfFrame mWait = new WaitForEndOfFrame();

        private void Awake()
        {
            for (int i = 0; i < txtScore.Length; ++i)
            {
                txtScore[i].gameObject.SetActive(false);
            }
        }

        public void OnPickup()
        {
            ArcadeWeaveManager.instance.ChangeScore(score);
            StartCoroutine(_ScoreText());
        }

        private IEnumerator _ScoreText()
        {
            for (int i = 0; i < txtScore.Length; ++i)
            {
                txtScore[i].gameObject.SetActive(true);
                // A positive score of 10 shows "+10". A negative score shows "-" plus its
                // magnitude, so -5 shows "-5".
                txtScore[i].text = score > 0 ? "+" + score.ToString() : "-" + Mathf.Abs(score).ToString();
            }

            var startPos = canvasTr.localPosition;
            var targetPos = canvasTr.localPosition + Vector3.up * 4.5f;
            var percent = 0f;
            var time = Time.time;
            var length = 1f;
            while(percent < 1.0f)
            {
                var now = Time.time - time;
                var diff = length - now;
                // (length - diff) reduces to elapsed / length. At 0.25 s, percent is 0.25 and the
                // canvas has risen 1.125 of its 4.5 units.
                percent = (length - diff) / length;

                canvasTr.localPosition = Vector3.Lerp(startPos, targetPos, percent);
                yield return mWait;
            }

            // Snaps to the exact target once the loop exits.
            canvasTr.localPosition = targetPos;
        }
    }
}
