/*
 * On pickup, instantiates each prefab in spawnObjs as a child of this object at posOffset in local
 * space, so the spawned objects move with this object and are destroyed with it.
 */
using UnityEngine;

namespace Minigames.ArcadeWeave
{
    public class ArcadeWeavePickup_SpawnObj : MonoBehaviour, IArcadeWeavePickup
    {
        [SerializeField]
        private GameObject[] spawnObjs;

        [SerializeField]
        private Vector3 posOffset;

        public void OnPickup()
        {
            for (int i = 0; i < spawnObjs.Length; ++i)
            {
                var go = Instantiate(spawnObjs[i]);
                go.transform.parent = transform;
                go.transform.localPosition = posOffset;
            }
        }
    }
}
