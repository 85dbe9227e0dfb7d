/*
 * HUD panel that shows the game's render texture and the score. The panel is hidden by zeroing the
 * canvas group's alpha when it is recorded and at cleanup, and restored when a run starts.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Minigames.ArcadeBittleBurrow
{
    public class UI_ArcadeBittleBurrow_Game : UI_Panel, IRecordInstance
    {
        public static UI_ArcadeBittleBurrow_Game instance;
        /// <summary>
        /// The score is written to two stacked text layers.
        /// </summary>
        public TMP_Text txtScore;         ///// Top Layer
        public TMP_Text txtScoreBg1;      ///// Bottom Layer
        public CanvasGroup canvasGroup;

        [SerializeField] private RawImage gameRenderer;

        public void RecordInstance()
        {
            instance = this;
            DisableGameHUD();

            // Binds the same lazily created texture the manager's camera renders into.
            gameRenderer.texture = ArcadeBittleBurrowManager.instance.RenderText;
        } 

        public void DisableGameHUD()
        {
            canvasGroup.alpha = 0f;
        }

        public void OnStartGame()
        {
            canvasGroup.alpha = 1f;
        }

        public void UpdateScore(int score)
        {
            // Both layers get the same string, so they stay identical.
            txtScore.text = ArcadeMinigamesManager.score.ToString(score);
            txtScoreBg1.text = ArcadeMinigamesManager.score.ToString(score);
        }
    }
}
