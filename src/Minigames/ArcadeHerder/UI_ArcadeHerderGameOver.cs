/*
 * Panel that serves both as the Herder game-over screen and as the plain high-score view. Awake
 * records whether a game was running and whether its score is a new best. Start then fills the
 * high-score list and shows the title, score and new-best label only when a game was running. It
 * also plays the lost-game music and locks Continue briefly. Continue closes the panel and returns
 * the manager to its start screen.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Minigames.ArcadeHerder
{
    public class UI_ArcadeHerderGameOver : UI_Panel, IRecordInstance
    {
        [SerializeField] private TMP_Text txtScore;
        [SerializeField] private TMP_Text txtScoreBg;
        [SerializeField] private Button btnContine;
        [SerializeField] private GameObject newBestLabel;
        [SerializeField] private GameObject gameOverTitle;
        [SerializeField] private UI_ArcadeHighScoreRenderer highscore;

        private bool mRestarting;
        private bool mWasPlaying;
        private bool mNewBest;

        public static UI_ArcadeHerderGameOver instance;
        public void RecordInstance()
        {
            instance = this;
        }

        /// <summary>
        /// These values are captured at creation, before the manager leaves its playing state. Any
        /// remaining player object is destroyed here.
        /// </summary>
        void Awake()
        {
            btnContine.onClick.AddListener(OnContinueBtn);

            mWasPlaying = ArcadeHerderManager.instance.IsPlaying;
            mNewBest = ArcadeHerderManager.instance.IsPlayersBestScore();

            if(ArcadeHerderPlayer.instance != null)
            {
                Destroy(ArcadeHerderPlayer.instance.gameObject);
            }
        }

        /// <summary>
        /// Continue stays disabled for 1.5 s realtime after a finished game, so input still held
        /// from play does not skip the screen. The branch that hides the title and score is the
        /// high-score view opened from the start screen.
        /// </summary>
        IEnumerator Start()
        {
            var highscores = ArcadeHerderManager.instance.GetHighScores();
            highscore.Init(highscores);

            if(mWasPlaying)
            {
                gameOverTitle.SetActive(true);
                ArcadeMinigamesManager.gameOver.SetText(gameOverTitle.GetComponentsInChildren<TMP_Text>());
                newBestLabel.SetActive(mNewBest);
                txtScoreBg.transform.parent.gameObject.SetActive(true);
                txtScore.text = ArcadeMinigamesManager.scoreResult.ToString(ArcadeHerderManager.instance.GetScore());
                txtScoreBg.text = txtScore.text;
                StartCoroutine(SwitchMusic());

                btnContine.interactable = false;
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

        /// <summary>
        /// After 3 s of lost-game music, the menu music returns only if a new game has not already
        /// started.
        /// </summary>
        IEnumerator SwitchMusic()
        {
            ManagerSingleton<MusicManager>.I().LostBattlePitchAndMusic(3f, false);
            yield return new WaitForSecondsRealtime(3f);
            if(!ArcadeHerderManager.instance.IsPlaying)
            {
                ManagerSingleton<MusicManager>.I().TransitionToThisMusic(ArcadeHerderManager.instance.menuMusicA, 0.5f);
            }
        }

        /// <summary>
        /// The flag keeps repeated presses from closing the panel twice and calling ShowStartScreen
        /// again.
        /// </summary>
        void OnContinueBtn()
        {
            if(mRestarting) return;
            mRestarting = true;
            BeginClose();
            ArcadeHerderManager.instance.ShowStartScreen();
        }

        /// <summary>
        /// Stopping coroutines here keeps SwitchMusic from changing the music after the panel is
        /// gone.
        /// </summary>
        public override void OnPanelIsDestroyed()
        {
            base.OnPanelIsDestroyed();
            this.StopAllCoroutines();
        }
    }
}
