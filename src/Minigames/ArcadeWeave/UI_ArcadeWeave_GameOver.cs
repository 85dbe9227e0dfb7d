/*
 * Game-over and high-score panel. Awake records whether a game was running and whether the score
 * is a new best; Start then fills the high-score table. After a played game it also shows the
 * title, the new-best label and the score, changes the music and holds the continue button
 * disabled for 1.5 s. When the panel is opened with no game running, only the table and the
 * continue button show. Continue closes the panel and returns to the start screen.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Minigames.ArcadeWeave
{

  public class UI_ArcadeWeave_GameOver : UI_Panel, IRecordInstance
  {
    [SerializeField] private TMP_Text txtScore = default;
    [SerializeField] private TMP_Text txtScoreBg = default;
    [SerializeField] private Button btnContine = default;
    [SerializeField] private GameObject newBestLabel = default;
    [SerializeField] private GameObject gameOverTitle = default;
    [SerializeField] private UI_ArcadeHighScoreRenderer highscore = default;

    private bool mRestarting = false;
    private bool mWasPlaying = false;
    private bool mNewBest = false;
    public static UI_ArcadeWeave_GameOver instance;

    public void RecordInstance()
    {
      instance = this;
    }

    private void Awake()
    {
      btnContine.onClick.AddListener( OnContinueBtn );
      // Read in Awake, so the state is captured before anything in Start can change it.
      mWasPlaying = ArcadeWeaveManager.instance.IsPlaying;
      mNewBest = ArcadeWeaveManager.instance.IsPlayersBestScore();
    }

    private System.Collections.IEnumerator Start()
    {
      ArcadeHighScoreContext[] scores = ArcadeWeaveManager.instance.GetHighScores();
      highscore.Init(scores);

      if (mWasPlaying == true)
      {
        gameOverTitle.SetActive(true);
        ArcadeMinigamesManager.gameOver.SetText(gameOverTitle.GetComponentsInChildren<TMP_Text>());
        newBestLabel.SetActive(mNewBest);
        if (mNewBest == true)
        {
          ArcadeMinigamesManager.newBest.SetText(newBestLabel.GetComponentInChildren<ContainedText>());
        }

        // The score text's parent holds both score texts; the background copy mirrors the main
        // text.
        txtScoreBg.transform.parent.gameObject.SetActive(true);
        txtScore.text = ArcadeMinigamesManager.scoreResult.ToString(ArcadeWeaveManager.instance.GetScore());
        txtScoreBg.text = txtScore.text;

        StartCoroutine(SwitchMusic());

        // Realtime waits keep the delay working even if the time scale has been changed.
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

    private System.Collections.IEnumerator SwitchMusic()
    {
      ManagerSingleton<MusicManager>.I().LostBattlePitchAndMusic(3f, false);
      yield return new WaitForSecondsRealtime(3f);
      // After the losing-music effect, menu music is restored only if no new game has started in
      // the meantime.
      if (ArcadeWeaveManager.instance.IsPlaying == false)
      {
        ManagerSingleton<MusicManager>.I().TransitionToThisMusic(ArcadeWeaveManager.instance.menuMusic, 0.5f, 1f, 0f);
      }
    }

    private void OnContinueBtn()
    {
      // Guards against repeated clicks while the panel is closing.
      if (mRestarting == true)
      {
        return;
      }

      mRestarting = true;
      BeginClose();
      ArcadeWeaveManager.instance.ShowStartScreen();
    }
    
    public override void OnPanelIsDestroyed()
    {
      base.OnPanelIsDestroyed();
      // Stops the Start and SwitchMusic coroutines, so no music change runs after the panel is
      // gone.
      StopAllCoroutines();
    }
  }
}
