/*
 * Start screen for the runner. It shows the group and how-to-play panel for the current game mode,
 * and closes the how-to-play panel on Cancel. Start only goes ahead when an arcade token is taken.
 * The game itself starts in OnPanelIsDestroyed, so it begins only after this panel has finished
 * closing.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;

namespace Minigames.ArcadeLegsyRunner
{
   public class UI_ArcadeLegsyRunner_StartScreen : UI_Panel, IRecordInstance
   {
      [SerializeField]
      private GameObject gameModeAGrp;
      [SerializeField]
      private GameObject howToPlayA;
      
      [SerializeField]
      private GameObject gameModeBGrp;
      [SerializeField]
      private GameObject howToPlayB;
      
      public Button highscoreBtnA;
      public Button highscoreBtnB;

      private bool mIsStartingGame;
      private bool mHowToPlayOpen;
      
      public static UI_ArcadeLegsyRunner_StartScreen instance;
      
      public void RecordInstance()
      {
         // Closing how-to-play here also clears mHowToPlayOpen.
         instance = this;
         CloseHowToPlay();
      }
      
      private void Awake()
      {
         var gameMode = ArcadeLegsyRunnerManager.IsDefaultGameMode();
         gameModeAGrp.SetActive(gameMode);
         gameModeBGrp.SetActive(!gameMode);
         howToPlayA.SetActive(false);
         howToPlayB.SetActive(false);
      }

      private void Update()
      {
         if (mHowToPlayOpen)
         {
            // Cancel is only polled while how-to-play is open.
            InputController.GetInputObjects(out var inputController, out Rewired.Player rePlayer);
            if (inputController.CancelBtn(rePlayer))
            {
               CloseHowToPlay();
            }
         }
      }

      public void CloseHowToPlay()
      {
         howToPlayA.SetActive(false);
         howToPlayB.SetActive(false);
         mHowToPlayOpen = false;
      }

      /// <summary>
      /// The quit menu is blocked while how-to-play is open.
      /// </summary>
      public bool CanOpenQuitMenu()
      {
         return mHowToPlayOpen == false;
      }
      
      public void OnStartBtn()
      {
         if (mIsStartingGame)
            return;
         
         // Without a token the button does nothing, and it can be pressed again.
         if (!ArcadeMinigamesManager.TakeArcadeToken())
         {
            return;
         }

         mIsStartingGame = true;
         BeginClose();
      }

      public void OnHowToPlayBtn()
      {
         var gameMode = ArcadeLegsyRunnerManager.IsDefaultGameMode();
         GameObject nextSelectedObj;
         if (gameMode)
         {
            howToPlayA.SetActive(gameMode);
            // Selects the first Button inside the opened panel so controller input lands there.
            nextSelectedObj = howToPlayA.GetComponentInChildren<Button>().gameObject;
         }
         else
         {
            howToPlayB.SetActive(!gameMode);
            nextSelectedObj = howToPlayB.GetComponentInChildren<Button>().gameObject;
         }
         
         mHowToPlayOpen = true;
         ManagerSingleton<InputController>.I().SelectThis(nextSelectedObj);
      }

      public void OnHighscoresBtn()
      {
         // Opens the game-over panel, which shows only the high scores when no game was running.
         ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeLegsyRunner_GameOver>();
      }

      public void BtnOnQuit()
      {
         ManagerSingleton<ArcadeMinigamesManager>.I().ExitMinigame();
      }
      
      public override void OnPanelIsDestroyed()
      {
         base.OnPanelIsDestroyed();
         // Starts the game only when the close came from OnStartBtn, then clears the flag.
         if (mIsStartingGame)
         {
            ArcadeLegsyRunnerManager.instance.StartGame();
         }

         mIsStartingGame = false;
      }
   }
}
