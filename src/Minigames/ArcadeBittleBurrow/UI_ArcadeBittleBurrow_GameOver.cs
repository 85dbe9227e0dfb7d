/*
 * One panel serves as both the end-of-run results screen and the plain highscore table. Awake
 * records whether a run was active, and Start picks the mode from that. In results mode it fills
 * in the score and best label, fades the music and blocks Continue for 1.5 real seconds. Continue
 * closes the panel and returns to the start screen.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Minigames.ArcadeBittleBurrow
{
    public class UI_ArcadeBittleBurrow_GameOver : UI_Panel, IRecordInstance
    {
        [SerializeField] private TMP_Text txtScore;
        [SerializeField] private TMP_Text txtScoreBg;
        [SerializeField] private Button btnContine;
        [SerializeField] private GameObject newBestLabel;
        [SerializeField] private GameObject gameOverTitle;
        [SerializeField] private UI_ArcadeHighScoreRenderer highscore;

        private bool mRestarting;
        /// <summary>
        /// Captured in Awake because the manager clears IsPlaying right after requesting this
        /// panel. When opened from the start screen's highscore button, this is false.
        /// </summary>
        private bool mWasPlaying;
        /// <summary>
        /// Read before the manager adds the new score, so the comparison is against the earlier
        /// scores.
        /// </summary>
        private bool mNewBest;

        public static UI_ArcadeBittleBurrow_GameOver instance;
        public void RecordInstance()
        {
            instance = this;
        }

        #region Init
        private void Awake()
        {
            btnContine.onClick.AddListener(OnContinueBtn);
            mWasPlaying = ArcadeBittleBurrowManager.instance.IsPlaying;
            mNewBest = ArcadeBittleBurrowManager.instance.IsPlayersBestScore();
        }

        private IEnumerator Start()
        {
            var getHighScores = ArcadeBittleBurrowManager.instance.GetHighScores();
            highscore.Init(getHighScores);

            if (mWasPlaying)
            {
                gameOverTitle.SetActive(true);
                ArcadeMinigamesManager.gameOver.SetText(gameOverTitle.GetComponentsInChildren<TMP_Text>());
                newBestLabel.SetActive(mNewBest);
                txtScoreBg.transform.parent.gameObject.SetActive(true);

                txtScore.text = ArcadeMinigamesManager.scoreResult.ToString(ArcadeBittleBurrowManager.instance.GetScore());
                txtScoreBg.text = txtScore.text;

                StartCoroutine(SwitchMusic());

                //Wait to be able to press continue
                btnContine.interactable = false;
                // Realtime waits are not affected by the time scale.
                yield return new WaitForSecondsRealtime(1.5f);
                btnContine.interactable = true;
            }
            else
            {
                gameOverTitle.SetActive(false);
                txtScoreBg.transform.parent.gameObject.SetActive(false);
                newBestLabel.SetActive(false);
            }

            btnContine.Select();
        }

        private IEnumerator SwitchMusic()
        {
            ManagerSingleton<MusicManager>.I().LostBattlePitchAndMusic(3f, false);
            yield return new WaitForSecondsRealtime(3f);

            // If a new run started within the 3 s, the game music stays and the menu music is not
            // restored.
            if (!ArcadeBittleBurrowManager.instance.IsPlaying)
            {
                ManagerSingleton<MusicManager>.I().TransitionToThisMusic(ArcadeBittleBurrowManager.instance.menuMusicA, 0.5f);
            }
        }
        #endregion

        #region Callbacks
        private void OnContinueBtn()
        {
            // The flag stays set, so repeated clicks close the panel and open the start screen
            // only once.
            if (mRestarting) return;
            mRestarting = true;
            BeginClose();
            ArcadeBittleBurrowManager.instance.ShowStartScreen();
        }
        #endregion

        public override void OnPanelIsDestroyed()
        {
            base.OnPanelIsDestroyed();
            // Stops SwitchMusic so it cannot change the music after the panel is gone.
            StopAllCoroutines();
        }
    }
}
