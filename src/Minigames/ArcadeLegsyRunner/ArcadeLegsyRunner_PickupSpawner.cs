/*
 * Spawns at most one pickup prefab as a child when it wakes: it succeeds with a chance of
 * activationChance, and the prefab is chosen by integer weight.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Minigames.ArcadeLegsyRunner
{
   public class ArcadeLegsyRunner_PickupSpawner : MonoBehaviour
   {
      [System.Serializable]
      public class PickupContext
      {
         public GameObject prefab;
         public int probability;
      }

      [SerializeField]
      private PickupContext[] pickupPrefabs;
      [SerializeField]
      private float activationChance = 0.1f;

      private void Awake()
      {
         // Each prefab is added once per unit of probability, so weights 3 and 1 pick the first
         // prefab about three times in four.
         List<GameObject> all = new List<GameObject>();
         for (int i = 0; i < pickupPrefabs.Length; i++)
         {
            for (int j = 0; j < pickupPrefabs[i].probability; j++)
            {
               all.Add(pickupPrefabs[i].prefab);
            }
         }
         // The float range is inclusive, so a chance of 0.1 spawns about one time in ten, and a
         // chance of 1 always spawns.
         if (Random.Range(0f, 1f) <= activationChance)
         {
            int chosenIndex = HelperMonkey.RandomIndexFromArray(all.ToArray());
            GameObject newPickup = Instantiate(all[chosenIndex], transform);
            newPickup.transform.parent = transform;
         }
      }
   }
}
