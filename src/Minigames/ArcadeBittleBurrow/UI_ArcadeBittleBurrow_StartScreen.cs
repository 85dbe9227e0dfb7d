/*
 * Start menu panel. Starting a run requires an arcade token; the panel only closes itself, and the
 * actual StartGame happens when the panel is destroyed. A how-to-play overlay is closed by the
 * cancel button, and the quit menu is blocked while it is open.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Minigames.ArcadeBittleBurrow
{
    public class UI_ArcadeBittleBurrow_StartScreen : UI_Panel, IRecordInstance
    {
        [SerializeField] private GameObject howToPlay;
        public Button highscoreBtn;

        private bool mIsStartingGame;
        private bool mHowToPlayOpen;

        public static UI_ArcadeBittleBurrow_StartScreen instance;
        public void RecordInstance()
        {
            instance = this;

            // Menu music begins each time the start screen is recorded, and the how-to-play
            // overlay is reset to hidden.
            ManagerSingleton<MusicManager>.I().TransitionToThisMusic(ArcadeBittleBurrowManager.instance.menuMusicA, 0.5f);

            CloseHowToPlay();
        }

        private void Update()
        {
            if (mHowToPlayOpen)
            {
                InputController inputController;
                Rewired.Player player;
                InputController.GetInputObjects(out inputController, out player);

                if (inputController.CancelBtn(player))
                {
                    CloseHowToPlay();
                }
            }
        }

        public bool CanOpenQuitMenu()
        {
            return !mHowToPlayOpen;
        }

        #region Callbacks
        public void OnStartBtn()
        {
            // Guards against a second press taking another token while the panel is closing.
            if (mIsStartingGame) return;

            // With no token available, nothing changes and the menu stays open.
            if (!ArcadeMinigamesManager.TakeArcadeToken())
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
            ManagerSingleton<UIManager>.I().SelectAButton(howToPlay.transform);

        }

        public void CloseHowToPlay()
        {
            howToPlay.SetActive(false);
            mHowToPlayOpen = false;
        }

        public void OnHighscoresBtn()
        {
            // Opened while no run is active, the results panel shows only the highscore table.
            ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeBittleBurrow_GameOver>();
        }
      
        public void BtnOnQuit()
        {
            ManagerSingleton<ArcadeMinigamesManager>.I().ExitMinigame();
        }
        #endregion

        public override void OnPanelIsDestroyed()
        {
            base.OnPanelIsDestroyed();
            // The run starts only after the closing panel is destroyed, and only if Start was
            // accepted. Closing any other way starts nothing.
            if (mIsStartingGame)
            {
                ArcadeBittleBurrowManager.instance.StartGame();
            }
            mIsStartingGame = false;
        }
    }
}
