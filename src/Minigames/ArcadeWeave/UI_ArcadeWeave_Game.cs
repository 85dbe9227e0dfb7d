/*
 * Shows the in-game HUD: it displays the game's render texture and shows score and lives through
 * the arcade's shared text formatters. The HUD stays hidden until OnStartGame.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Minigames.ArcadeWeave
{
  public class UI_ArcadeWeave_Game : UI_Panel, IRecordInstance
  {
    [SerializeField] private TMP_Text txtScore = default;
    [SerializeField] private TMP_Text txtLife = default;
    [SerializeField] private CanvasGroup hudCanvasGrp = default;
    [SerializeField] private RawImage gameRenderer = default;

    private int mCurrentScore = 0;
    public static UI_ArcadeWeave_Game instance;

    public void RecordInstance()
    {
      instance = this;
      DisableGameHUD();
      // Binds the manager's render texture to the RawImage so the game view is drawn inside the
      // UI.
      gameRenderer.texture = ArcadeWeaveManager.instance.RenderText;
    }

    public void DisableGameHUD()
    {
      hudCanvasGrp.alpha = 0;
    }

    public void OnStartGame()
    {
      hudCanvasGrp.alpha = 1;
    }

    public void UpdateScore(int score)
    {
      // Only stores the value; the text is refreshed in LateUpdate, so many updates in one frame
      // cost a single format.
      mCurrentScore = score;
    }

    public void UpdateLives(int lives)
    {
      // Lives are formatted at once, unlike the score.
      txtLife.text = ArcadeMinigamesManager.lives.ToString(lives);
    }

    private void LateUpdate()
    {
      txtScore.text = ArcadeMinigamesManager.score.ToString(mCurrentScore);
    }
  }
}
