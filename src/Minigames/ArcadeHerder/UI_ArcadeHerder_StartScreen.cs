/*
 * Start screen for the Herder arcade, with start, how-to-play, high-score and quit buttons. Start
 * spends one arcade token and closes the panel. The game itself starts only when the panel is
 * destroyed with the starting flag set. While how-to-play is open, cancel closes it and the quit
 * menu is held off.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;

namespace Minigames.ArcadeHerder
{
    public class UI_ArcadeHerder_StartScreen : UI_Panel, IRecordInstance
    {
        [SerializeField] private GameObject howToPlay;
        public Button highscoreBtn;

        private bool mIsStartingGame;
        private bool mHowToPlayOpen;

        public static UI_ArcadeHerder_StartScreen instance;
        /// <summary>
        /// Registering the panel also switches to menu music and makes sure how-to-play starts
        /// hidden.
        /// </summary>
        public void RecordInstance()
        {
            instance = this;
            ManagerSingleton<MusicManager>.I().TransitionToThisMusic(ArcadeHerderManager.instance.menuMusicA, 0.5f);
            CloseHowToPlay();
        }

        void Update()
        {
            if(mHowToPlayOpen)
            {
                InputController input;
                Rewired.Player player;
                InputController.GetInputObjects(out input, out player); //gets screen input object player and the input object
                if(input.CancelBtn(player))
                {
                    CloseHowToPlay();
                }
            }
        }

        public bool CanOpenQuitMenu()
        {
            return !mHowToPlayOpen;
        }

        /// <summary>
        /// If no token can be taken the press does nothing, and the flag keeps a second press from
        /// spending another token.
        /// </summary>
        public void OnStartBtn()
        {
			if(mIsStartingGame) return;
            if (!ArcadeMinigamesManager.TakeArcadeToken(1)) 
					return;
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

        /// <summary>
        /// The game-over panel opened here shows only the score table, since no game is playing.
        /// </summary>
        public void OnHighscoresBtn()
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ArcadeHerderGameOver>(null, 0);
        }

        public void BtnOnQuit()
        {
            ManagerSingleton<ArcadeMinigamesManager>.I().ExitMinigame();
        }

        /// <summary>
        /// Starting the game here, rather than in OnStartBtn, lets the close finish first and ties
        /// the start to the token-paid path only.
        /// </summary>
        public override void OnPanelIsDestroyed()
        {
            base.OnPanelIsDestroyed();
            if(mIsStartingGame)
            {
                ArcadeHerderManager.instance.StartGame();
            }
            mIsStartingGame = false;
        }
    }
}
