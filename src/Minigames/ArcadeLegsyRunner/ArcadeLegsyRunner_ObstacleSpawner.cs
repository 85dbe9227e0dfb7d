/*
 * Fills three lanes with obstacles. Awake hides every child of each lane. Spawn then picks how
 * many lanes to fill from the game mode and the difficulty, and fills distinct random lanes. In
 * each chosen lane, PickObstacle shows one collectable, chosen at random by the weights from
 * GetSpawnProbability, and hides its siblings.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Minigames.ArcadeLegsyRunner
{
   public class ArcadeLegsyRunner_ObstacleSpawner : MonoBehaviour
   {
      [SerializeField]
      private Transform laneLeftTr;
      [SerializeField]
      private Transform laneMidTr;
      [SerializeField]
      private Transform laneRightTr;

      private void Awake()
      {
         // Every child starts hidden, so a lane shows nothing until PickObstacle activates one.
         for (int i = 0; i < laneLeftTr.childCount; i++)
         {
            laneLeftTr.GetChild(i).gameObject.SetActive(false);
         }
         for (int i = 0; i < laneMidTr.childCount; i++)
         {
            laneMidTr.GetChild(i).gameObject.SetActive(false);
         }
         for (int i = 0; i < laneRightTr.childCount; i++)
         {
            laneRightTr.GetChild(i).gameObject.SetActive(false);
         }
      }

      public void Spawn()
      {
         int chosenNumObstaclesToSpawn = 0;
         float difficulty = ArcadeLegsyRunnerManager.instance.GetGameDifficulty();

         if (ArcadeLegsyRunnerManager.IsDefaultGameMode())
         {
            if (difficulty < 2)
            {
               // The int overload excludes the upper bound, so (1, 2) always gives 1, (0, 3) gives
               // 0 to 2, (1, 4) gives 1 to 3 and (2, 4) gives 2 or 3.
               chosenNumObstaclesToSpawn = Random.Range(1, 2);
            }
            else if (difficulty < 6)
            {
               chosenNumObstaclesToSpawn = Random.Range(0, 3);
            }
            else
            {
               chosenNumObstaclesToSpawn = Random.Range(0, 3);
            }

            // Above difficulty 5 there is a 5% chance of one extra obstacle.
            if (difficulty > 5)
            {
               if (Random.Range(0f, 1f) <= 0.05f)
               {
                  chosenNumObstaclesToSpawn++;
               }
            }
         }
         else
         {
            if (difficulty < 2)
            {
               chosenNumObstaclesToSpawn = Random.Range(0, 2);
            }
            else if (difficulty < 5)
            {
               chosenNumObstaclesToSpawn = Random.Range(0, 3);
            }
            else if (difficulty < 10)
            {
               chosenNumObstaclesToSpawn = Random.Range(1, 4);
            }
            else if (difficulty < 15)
            {
               chosenNumObstaclesToSpawn = Random.Range(2, 4);
            }
            else
            {
               chosenNumObstaclesToSpawn = 3;
            }
            
            // In the other mode every spawn has a 25% chance of one extra obstacle.
            if (Random.Range(0f, 1f) <= 0.25f)
            {
               chosenNumObstaclesToSpawn++;
            }
            
         }
         
         // There are only three lanes, so a roll of 4 (for example 3 plus the bonus) is capped at
         // 3.
         if (chosenNumObstaclesToSpawn > 3) chosenNumObstaclesToSpawn = 3;

         List<Transform> lanesToPick = new List<Transform>();
         lanesToPick.Add(laneLeftTr);
         lanesToPick.Add(laneMidTr);
         lanesToPick.Add(laneRightTr);

         for (int i = 0; i < chosenNumObstaclesToSpawn; i++)
         {
            int chosenIndex = Random.Range(0, lanesToPick.Count);
            PickObstacle(lanesToPick[chosenIndex]);
            // Removing the picked lane means no lane is filled twice.
            lanesToPick.RemoveAt(chosenIndex);
         }
      }

      private void PickObstacle(Transform lane)
      {
         // The inactive flag is set because the lane's children were deactivated in Awake.
         var allPickups = lane.GetComponentsInChildren<ArcadeLegsyRunner_Collectable>(true);
         bool isDefaultGameMode = ArcadeLegsyRunnerManager.IsDefaultGameMode();
         List<ArcadeLegsyRunner_Collectable> all = new List<ArcadeLegsyRunner_Collectable>();
         for (int i = 0; i < allPickups.Length; i++)
         {
            // Each candidate is added once per unit of its weight. With weights 2 and 1, the list
            // is [A, A, B], so A is chosen two times in three.
            for (int j = 0; j < allPickups[i].GetSpawnProbability(); j++)
            {
               all.Add(allPickups[i]);
            }
         }

         // When every weight is 0, the lane's children are left as they are.
         if (all.Count == 0)
         {
            return;
         }
         
         int index = Random.Range(0, all.Count);
         ArcadeLegsyRunner_Collectable chosen = all[index];
         
         for (int i = 0; i < allPickups.Length; i++)
         {
            // Shows only the chosen collectable and hides the rest of the lane.
            allPickups[i].gameObject.SetActive(allPickups[i] == chosen);
         }
      }
   }
}
