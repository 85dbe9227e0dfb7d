/*
 * Start menu panel: starts menu music, costs one arcade token to start, and opens the how-to-play
 * overlay, the high-score panel or the exit. The game itself starts only when the panel is
 * destroyed after closing, and only if a start was requested.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Minigames.ArcadeWeave
{
  public class UI_ArcadeWeave_StartScreen : UI_Panel, IRecordInstance
  {
    [SerializeField] GameObject howToPlay = default;

    public Button highscoreBtn = default;

    private bool mIsStartingGame = false;
    public static UI_ArcadeWeave_StartScreen instance;
    private bool mHowToPlayOpen = false;

    public void RecordInstance()
    {
      instance = this;
      ManagerSingleton<MusicManager>.I().TransitionToThisMusic( ArcadeWeaveManager.instance.menuMusic, 0.5f, 1, 0 );      
      CloseHowToPlay();
    }

    private void Update()
    {
      // While the overlay is open, the Rewired cancel button closes it.
      if ( mHowToPlayOpen )
      {
        InputController ic;
        Rewired.Player player;
        InputController.GetInputObjects( out ic, out player );
        if (ic.CancelBtn( player ) == true)
        {
          CloseHowToPlay();
        }
      }
    }

    public bool CanOpenQuitMenu()
    {
      // Blocks the quit menu while the how-to-play overlay is open, so cancel only closes the
      // overlay.
      return (mHowToPlayOpen == false);
    }

    public void BtnOnStart()
    {
      if (mIsStartingGame == true)
      {
        return;
      }

      // No token, no start: the panel stays open and nothing changes.
      if (ArcadeMinigamesManager.TakeArcadeToken(1) == false)
      {
        return;
      }

      mIsStartingGame = true;
      BeginClose();
    }

    public void BtnOnHowToPlay()
    {      
      howToPlay.SetActive( true );
      mHowToPlayOpen = true;
      ManagerSingleton<UIManager>.I().SelectAButton( howToPlay.transform );
    }

    public void CloseHowToPlay()
    {      
      howToPlay.SetActive( false );
      mHowToPlayOpen = false;
    }

    public void BtnOnHighscores()
    {      
      // Opens the game-over panel; with no game running, it shows just the high-score table.
      ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeWeave_GameOver>();
    }

    public void BtnOnQuit()
    {      
      ManagerSingleton<ArcadeMinigamesManager>.I().ExitMinigame();
    }

    public override void OnPanelIsDestroyed()
    {
      base.OnPanelIsDestroyed();

      // StartGame runs here, after the close has finished, so the game does not start under the
      // closing menu.
      if (mIsStartingGame == true)
      {
        ArcadeWeaveManager.instance.StartGame();
      }
      mIsStartingGame = false;
    }
  }
}
