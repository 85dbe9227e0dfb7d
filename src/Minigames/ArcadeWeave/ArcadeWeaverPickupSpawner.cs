/*
 * Spawns one pickup, chosen at random with weights, as a child of this transform, once per
 * spawner.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Minigames.ArcadeWeave
{


  public class ArcadeWeaverPickupSpawner : MonoBehaviour
  {
    [System.Serializable]
    public class SpawnContext
    {
      public GameObject pickupPrefab;
      public int probability = 1;
    }

    [SerializeField] private SpawnContext[] spawns = null;

    private bool spawned = false;
    private List<GameObject> prefabs = new List<GameObject>();

    public void Spawn()
    {
      if (spawned == true)
      {
        return;
      }

      spawned = true;
      // Each entry is added probability times, so weights are counts. For example, A with 3 and B
      // with 1 gives the list [A,A,A,B], a 75% chance of A. Weights of 0 or less leave the entry
      // out.
      for (int i = 0; i < spawns.Length; ++i)
      {
        SpawnContext context = spawns[i];
        for (int n = 0; n < context.probability; ++n)
        {
          prefabs.Add(context.pickupPrefab);
        }
      }

      int roll = UnityEngine.Random.Range(0, prefabs.Count);
      GameObject prefab = prefabs[roll];
      // An entry with no prefab counts as a chance to spawn nothing.
      if (prefab == null)
      {
        return;
      }

      GameObject go = Instantiate(prefab);
      go.transform.parent = transform;
      go.transform.localPosition = Vector3.zero;
      go.transform.localRotation = Quaternion.identity;
    }
  }


}
