/*
 * In-game HUD. RecordInstance hides both mode groups and shows the manager's render texture.
 * OnStartGame turns on the group for the current mode, and the update methods write score and
 * lives into every assigned text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Minigames.ArcadeLegsyRunner
{
   public class UI_ArcadeLegsyRunner_Game : UI_Panel, IRecordInstance
   {
      [SerializeField]
      private GameObject grpModeA;
      [SerializeField]
      private GameObject grpModeB;
      [SerializeField]
      private TMP_Text[] txtScore;
      [SerializeField]
      private TMP_Text[] txtLife;
      [SerializeField]
      private RawImage gameRenderer;
		
      public static UI_ArcadeLegsyRunner_Game instance;

      public void RecordInstance()
      {
         instance = this;
         DisableGameHUD();
         gameRenderer.texture = ArcadeLegsyRunnerManager.instance.RenderText;
      }
		
      public void UpdateScore(int score)
      {
         for (int i = 0; i < txtScore.Length; i++)
         {
            // Pads to five digits, so a score of 42 shows as "00042".
            txtScore[i].text = string.Format("{0}", score.ToString("00000"));
         }
      }
		
      public void UpdateLives(int lives)
      {
         for (int i = 0; i < txtLife.Length; i++)
         {
            // Lives are padded to two digits, so 3 becomes "03", before being passed to
            // ArcadeMinigamesManager.lives to build the shown text.
            txtLife[i].text = ArcadeMinigamesManager.lives.ToString(lives.ToString("00"));
         }
      }
      
      public void OnStartGame()
      {
         var gameModeA = ArcadeLegsyRunnerManager.IsDefaultGameMode();
         grpModeA.SetActive(gameModeA);
         grpModeB.SetActive(!gameModeA);
      }

      public void DisableGameHUD()
      {
         grpModeA.SetActive(false);
         grpModeB.SetActive(false);
      }
   }
}
