/*
 * The in-game panel, holding the stop group, the HUD group and the animated lives, level and
 * game-over banners. RecordInstance hides them all. Each Show method activates a banner, fills its
 * texts from the manager and fires its show trigger.
 */
namespace Minigames.ArcadeGleamyGlider
{
    using UnityEngine;
    using UnityEngine.UI;
    public class UI_ArcadeGleamyGlider_Game : UI_Panel, IRecordInstance
    {
        public CanvasGroup StopGameGrp;
        public CanvasGroup GameHUD;
        public Animator gameOverAnimator;
        public Animator livesAnimator;
        public Animator lives2Animator;
        public TMPro.TMP_Text[] livesTexts;
        public Animator levelAnimator;
        public TMPro.TMP_Text[] levelTexts;

        public static UI_ArcadeGleamyGlider_Game instance;

        public void RecordInstance()
        {
            instance = this;
            ToggleGameHUD(false);
            ShowStopGame(false);
            gameOverAnimator.gameObject.SetActive(false);
            livesAnimator.gameObject.SetActive(false);
            lives2Animator.gameObject.SetActive(false);
            levelAnimator.gameObject.SetActive(false);
        }

        public void ToggleGameHUD(bool visible)
        {
            GameHUD.alpha = visible ? 0 : 0f;
        }
        public void ShowStopGame(bool visible)
        {
            // Showing the stop group also asks the manager to show its UI; hiding it only sets the
            // alpha to zero.
            StopGameGrp.alpha = visible ? 1 : 0f;

            if (visible)
            {
                ArcadeGleamyGliderManager.instance.ShowUI();
            }
        }

        /// <summary>
        /// Returns to the start screen and hides the stop group.
        /// </summary>
        public void BtnStopPlaying()
        {
            ArcadeGleamyGliderManager.instance.ShowStartScreen();
            ShowStopGame(false);
        }
        public void BtnResume()
        {
            ShowStopGame(false);
            ToggleGameHUD(true);
        }

        public void ShowLives()
        {
            // Both lives animators are switched on together, and every entry in livesTexts gets
            // the same text, such as "lives: 3".
            livesAnimator.gameObject.SetActive(true);
            lives2Animator.gameObject.SetActive(true);

            string livesStr = ArcadeGleamyGliderManager.instance.GetLives().ToString();
            for (int i = 0; i < livesTexts.Length; i++)
            {
                livesTexts[i].text = $"lives: {livesStr}";
            }

            livesAnimator.SetTrigger("show");
            lives2Animator.SetTrigger("show");
        }
        
        public void ShowLevel()
        {
            levelAnimator.gameObject.SetActive(true);

            // Each level text reads like "level: 4", using the manager's current level.
            string levelStr = ArcadeGleamyGliderManager.instance.GetLevel().ToString();
            for (int i = 0; i < levelTexts.Length; i++)
            {
                levelTexts[i].text = $"level: {levelStr}";
            }

            levelAnimator.SetTrigger("show");
        }

        public void GameOver()
        {
            // RecordInstance left this banner inactive, so it is switched on before the trigger
            // fires.
            gameOverAnimator.gameObject.SetActive(true);
            gameOverAnimator.SetTrigger("show");
        }
    }
}
