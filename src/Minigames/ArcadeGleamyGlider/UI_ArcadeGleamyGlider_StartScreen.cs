/*
 * The start menu panel: plays the menu music when recorded, opens and closes a how-to-play
 * overlay, and opens the high-score view. Starting costs one arcade token. The game itself starts
 * only in OnPanelIsDestroyed, after the panel has finished closing.
 */
namespace Minigames.ArcadeGleamyGlider
{
    using UnityEngine;
    using UnityEngine.UI;
    public class UI_ArcadeGleamyGlider_StartScreen : UI_Panel, IRecordInstance
    {
        [SerializeField] private GameObject howToPlay;
        public Button highscoreBtn;

        private bool mIsStartingGame;
        private bool mHowToPlayOpen;
        private bool mClosing;

        public static UI_ArcadeGleamyGlider_StartScreen instance;

        public void RecordInstance()
        {
            instance = this;
            
            ManagerSingleton<MusicManager>.I().TransitionToThisMusic(ArcadeGleamyGliderManager.instance.menuMusicA, 0.5f, 1f, 0f);
            CloseHowToPlay();
        }

        private void Update()
        {
            if (mHowToPlayOpen)
            {
                // While the overlay is open, the cancel button closes it.
                InputController.GetInputObjects(out var input, out var p);
                if (input.CancelBtn(p))
                {
                    CloseHowToPlay();
                }
            }
        }

        public bool CanOpenQuitMenu()
        {
            return !mHowToPlayOpen;
        }

        public void OnStartBtn()
        {
            if (mIsStartingGame)
            {
                return;
            }

            // With no token available nothing changes, so the button can be pressed again.
            if (ArcadeMinigamesManager.TakeArcadeToken(1) == false)
            {
                return;
            }
            
            
            mIsStartingGame = true;
            BeginClose();
        }

        public void OnHowToPlayBtn()
        {
            howToPlay.SetActive(true);
            mHowToPlayOpen = true;
            // Asks UIManager to select a button under the overlay so it can be navigated.
            ManagerSingleton<UIManager>.I().SelectAButton(howToPlay.transform);
        }

        public void CloseHowToPlay()
        {
            howToPlay.SetActive(false);
            mHowToPlayOpen = false;
        }

        public void OnHighscoresBtn()
        {
            CloseImmediate();
            // Opens the game-over panel, which shows only the high-score table when the manager
            // reports no finished game.
            ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeGleamyGlider_GameOver>(null, 0, -1);
        }
        
        public void BtnOnQuit()
        {
            ManagerSingleton<ArcadeMinigamesManager>.I().ExitMinigame();
        }
        
        public override void OnPanelIsDestroyed()
        {
            base.OnPanelIsDestroyed();
            // The flag set in OnStartBtn turns this close into a game start, and is then cleared.
            if (mIsStartingGame)
            {
                ArcadeGleamyGliderManager.instance.StartGame();
            }
            mIsStartingGame = false;
        }
    }
}
