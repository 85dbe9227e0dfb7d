/*
 * Game-over and high-score panel. Awake records whether a game was running and whether its score
 * is the player's best. Start always fills the high-score table, and shows the title, the score
 * and the switch to lost music only when a game was running. This lets the start screen open the
 * same panel just to show high scores. When the panel is destroyed, the start screen comes back.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Minigames.ArcadeLegsyRunner
{
   public class UI_ArcadeLegsyRunner_GameOver : UI_Panel, IRecordInstance 
   {
      [SerializeField] 
      private GameObject gameOverTitle;
      [SerializeField]
      private TMP_Text txtScore;
      [SerializeField] 
      private TMP_Text txtScoreBg;
      [SerializeField]
      private Button btnContine;
      [SerializeField] 
      private GameObject newBestLabel;
      [SerializeField] 
      private UI_ArcadeHighScoreRenderer highscore;

      private bool mRestarting;
      private bool mWasPlaying;
      private bool mNewBest;

      public static UI_ArcadeLegsyRunner_GameOver instance;
      
      public void RecordInstance() 
      {
         instance = this;
      }
	
      private void Awake()
      {
         btnContine.onClick.AddListener(OnContinueBtn);

         // Read in Awake so the flags are already captured before Start decides what to show.
         mWasPlaying = ArcadeLegsyRunnerManager.instance.IsPlaying;
         mNewBest = ArcadeLegsyRunnerManager.instance.IsPlayersBestScore();
      }
      
      private IEnumerator Start()
      {
         ArcadeHighScoreContext[] scores = ArcadeLegsyRunnerManager.instance.GetHighScores();
         highscore.Init(scores);
         
         if (mWasPlaying)
         {
            gameOverTitle.SetActive(true);
            ArcadeMinigamesManager.gameOver.SetText(gameOverTitle.GetComponentsInChildren<TMP_Text>());
            newBestLabel.SetActive(mNewBest);
            txtScore.gameObject.SetActive(true);
            txtScoreBg.gameObject.SetActive(true);
            txtScore.text = ArcadeMinigamesManager.scoreResult.ToString(ArcadeLegsyRunnerManager.instance.GetScore());
            txtScoreBg.text = txtScore.text;
            
            StartCoroutine(SwitchMusic());

            // Keeps Continue unusable for 1.5 real seconds; the realtime wait runs even when
            // Time.timeScale is 0.
            btnContine.interactable = false;
            yield return new WaitForSecondsRealtime(1.5f);
            btnContine.interactable = true;
         }
         else
         {
            gameOverTitle.SetActive(false);
            txtScore.gameObject.SetActive(false);
            txtScoreBg.gameObject.SetActive(false);
            newBestLabel.SetActive(false);
         }
         
         btnContine.Select();
      }

      private IEnumerator SwitchMusic()
      {
         // Plays the lost-battle music, then returns to menu music after 3 real seconds, unless a
         // new game has started by then.
         ManagerSingleton<MusicManager>.I().LostBattlePitchAndMusic(3, false);
         yield return new WaitForSecondsRealtime(3);

         if (ArcadeLegsyRunnerManager.instance.IsPlaying == false)
         {
            ManagerSingleton<MusicManager>.I().TransitionToThisMusic(
               ArcadeLegsyRunnerManager.instance.menuMusicA, 
               fadeOut:0.5f);
         }
      }

      private void RenderHighScoreListItem(int index, Transform root)
      {
         
      }
	
      private void OnContinueBtn()
      {
         // Repeated presses after the first are ignored, so BeginClose runs once.
         if (mRestarting)
            return;
         
         mRestarting = true;
         BeginClose();
      }

      public override void OnPanelIsDestroyed()
      {
         base.OnPanelIsDestroyed();
         // Stopping the coroutines means SwitchMusic cannot change the music after the panel is
         // gone.
         StopAllCoroutines();
         ArcadeLegsyRunnerManager.instance.ShowStartScreen();
      }
   }
}
