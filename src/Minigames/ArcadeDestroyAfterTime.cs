/*
 * Destroys its own GameObject destroyAfter seconds after each time it is enabled.
 */
using UnityEngine;

namespace Minigames
{
    public class ArcadeDestroyAfterTime : MonoBehaviour
    {
        [SerializeField]
        private float destroyAfter;

        private void OnEnable()
        {
            Destroy(base.gameObject, destroyAfter);
        }
    }
}
