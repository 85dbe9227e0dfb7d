/*
 * Level-complete panel. Awake shows the level's score as "+N" and the total as it was before the
 * level. Start scales the level score in, counts the total up to the current score over one real
 * second, bounces the total in and then enables Continue. Continue starts the next level and
 * closes the panel at once.
 */
using System.Collections;
using Prime31.ZestKit;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Minigames.ArcadeLegsyRunner
{
   public class UI_ArcadeLegsyRunner_LevelEnd : UI_Panel, IRecordInstance
   {
      public static UI_ArcadeLegsyRunner_LevelEnd instance;
      [SerializeField]
      private Button btnContinue;
      [SerializeField]
      private RectTransform levelScores;
      [SerializeField]
      private RectTransform totalScores;

      private TMP_Text[] allLevelScoreTxts;
      private TMP_Text[] allTotalScoreTxts;
      
      public void RecordInstance()
      {
         instance = this;
      }

      private void Awake()
      {
         btnContinue.onClick.AddListener(BtnContinue);

         allLevelScoreTxts = levelScores.GetComponentsInChildren<TMP_Text>();
         allTotalScoreTxts = totalScores.GetComponentsInChildren<TMP_Text>();

         for (int i = 0; i < allLevelScoreTxts.Length; i++)
         {
            allLevelScoreTxts[i].text = "+" + ArcadeLegsyRunnerManager.instance.GetLevelScore();
         }

         // The total first shows the score from before this level was added.
         SetTotalScore(ArcadeLegsyRunnerManager.instance.GetScore() - ArcadeLegsyRunnerManager.instance.GetLevelScore());
      }

      private void BtnContinue()
      {
         ArcadeLegsyRunnerManager.instance.StartNextLevel();
         BeginInstantClose();
      }

      IEnumerator Start()
      {
         btnContinue.interactable = false;
         
         // Scales up from 1% over 0.7 s, independent of time scale.
         levelScores.localScale = Vector3.one * 0.01f;
         levelScores.ZKlocalScaleTo(Vector3.one * 1f, 0.7f).setEaseType(EaseType.BackInOut).setIsTimeScaleIndependent().start();
         yield return new WaitForSecondsRealtime(1f);
         
         float time = Time.realtimeSinceStartup;
         int targetScore = ArcadeLegsyRunnerManager.instance.GetScore();
         // The count runs from the score before the level up to the current score.
         int startScore = ArcadeLegsyRunnerManager.instance.GetScore() - ArcadeLegsyRunnerManager.instance.GetLevelScore();
         float length = 1f;
         float t = 0;
         while (true)
         {
            float deltaTime = Time.realtimeSinceStartup - time;
            float lifeLeft = length - deltaTime;
            
            // t is the fraction of the one second that has passed. With a start of 900, a target
            // of 1000 and t of 0.5, the total shows 950.
            t = (length - lifeLeft) / length;
            if (t >= 1)
               break;
            
            SetTotalScore(Mathf.RoundToInt(Mathf.Lerp(startScore, targetScore, t)));
            yield return mWait;
         }
         // Sets the exact target, since the loop can exit before reaching t of 1.
         SetTotalScore(targetScore);

         totalScores.localScale = Vector3.one * 0.01f;
         totalScores.ZKlocalScaleTo(Vector3.one * 1.551072f, 0.7f).setEaseType(EaseType.BounceInOut).setIsTimeScaleIndependent().start();
         yield return new WaitForSecondsRealtime(0.1f);
         btnContinue.interactable = true;
         btnContinue.Select();
      }

      private void SetTotalScore(int score)
      {
         for (int i = 0; i < allTotalScoreTxts.Length; i++)
         {
            allTotalScoreTxts[i].text = "Total: " + score;
         }
      }

      private void Update()
      {
         // When nothing is selected, Continue is selected again so controller input keeps a focus.
         if (ManagerSingleton<InputController>.I().GetEventSystem().currentSelectedGameObject == null)
         {
            ManagerSingleton<InputController>.I().SelectThis(btnContinue.gameObject);
         }
      }
      
      /// <summary>
      /// A single cached wait object is reused every frame by the count-up loop.
      /// </summary>
      private WaitForEndOfFrame mWait = new WaitForEndOfFrame();
   }
}
