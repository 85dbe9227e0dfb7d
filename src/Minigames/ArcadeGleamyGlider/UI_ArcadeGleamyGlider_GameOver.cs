/*
 * The final panel, used both after a game and as a plain high-score view. Awake records whether
 * the manager reports a finished game and a new best. The Start coroutine uses those flags to show
 * either the title, score and best label, or only the score table. After a game, the continue
 * button stays disabled for 1.5 s and the music drops to a defeat cue. Continue closes the panel
 * and returns to the start screen.
 */
namespace Minigames.ArcadeGleamyGlider
{
    using UnityEngine;
    using UnityEngine.UI;
    public class UI_ArcadeGleamyGlider_GameOver : UI_Panel, IRecordInstance
    {
        [SerializeField] private TMPro.TMP_Text txtScore;
        [SerializeField] private TMPro.TMP_Text txtScoreBg;
        [SerializeField] private Button btnContine;
        [SerializeField] private GameObject newBestLabel;
        [SerializeField] private GameObject gameOverTitle;
        [SerializeField] private UI_ArcadeHighScoreRenderer highscore;
        
        private bool mRestarting;
        private bool mWasPlaying;
        private bool mNewBest;

        public static UI_ArcadeGleamyGlider_GameOver instance;

        public void RecordInstance()
        {
            instance = this;
            ArcadeGleamyGliderManager.instance.ShowUI();
        }

        private void Awake()
        {
            btnContine.onClick.AddListener(OnContinueBtn);
            // Read in Awake, before Start runs, so the layout follows the state at the moment the
            // panel opened.
            mWasPlaying = ArcadeGleamyGliderManager.instance.IsGameOver();
            mNewBest = ArcadeGleamyGliderManager.instance.IsPlayersBestScore();
        }

        private System.Collections.IEnumerator Start()
        {
            var highscores = ArcadeGleamyGliderManager.instance.GetHighScores();

            highscore.Init(highscores);

            if (mWasPlaying)
            {
                gameOverTitle.SetActive(true);
                ArcadeMinigamesManager.gameOver.SetText(gameOverTitle.GetComponentsInChildren<TMPro.TMP_Text>());
                newBestLabel.SetActive(mNewBest);
                txtScoreBg.transform.parent.gameObject.SetActive(true);
                txtScore.text = ArcadeMinigamesManager.scoreResult.ToString(ArcadeGleamyGliderManager.instance.GetScore());
                txtScoreBg.text = txtScore.text;

                if (mWasPlaying)
                {
                    StartCoroutine(SwitchMusic());
                }

                btnContine.interactable = false;
                // A realtime wait, so the delay still passes when timeScale is 0.
                yield return new WaitForSecondsRealtime(1.5f);
                btnContine.interactable = true;
            }
            else
            {
                gameOverTitle.SetActive(false);
                txtScoreBg.transform.parent.gameObject.SetActive(false);
                newBestLabel.SetActive(false);
            }
            
            // Selected in both branches, so controller input lands on continue.
            btnContine.Select();
        }

        System.Collections.IEnumerator SwitchMusic()
        {
            ManagerSingleton<MusicManager>.I().LostBattlePitchAndMusic(3f, false);
            yield return new WaitForSecondsRealtime(3.0f);
            // After the 3 s cue, menu music comes back only if no new game has started in the
            // meantime.
            if (ArcadeGleamyGliderManager.instance.IsPlaying == false)
            {
                ManagerSingleton<MusicManager>.I().TransitionToThisMusic(ArcadeGleamyGliderManager.instance.menuMusicA, 0.5f, 1f, 0f);
            }
        }

        private void OnContinueBtn()
        {
            // Ignores repeated presses while the panel is closing.
            if (mRestarting)
            {
                return;
            }
            mRestarting = true;
            BeginClose();
            ArcadeGleamyGliderManager.instance.ShowStartScreen();
        }

        public override void OnPanelIsDestroyed()
        {
            base.OnPanelIsDestroyed();
            // Stopping the coroutines keeps a pending music switch or button re-enable from
            // running after the panel is gone.
            StopAllCoroutines();
        }
    }
}
