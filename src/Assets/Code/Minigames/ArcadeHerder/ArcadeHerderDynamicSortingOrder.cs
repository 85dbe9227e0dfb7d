/*
 * Sets every listed sprite's sorting order from this object's z position, once in Start and every
 * frame if updateEachFrame is set.
 */
using UnityEngine;

namespace Assets.Code.Minigames.ArcadeHerder
{
    public class ArcadeHerderDynamicSortingOrder : MonoBehaviour
    {
        [SerializeField] private bool updateEachFrame;
        [SerializeField] private SpriteRenderer[] sprites;

        void Start()
        {
            UpdateSortingOrder();
        }

        void Update()
        {
            if (!updateEachFrame) return;
            UpdateSortingOrder();
        }

        void UpdateSortingOrder()
        {
            for (int i = 0; i < sprites.Length; i++)
            {
                // Larger z gives a lower order, for example z 1.5 gives -150 and z -0.234 gives
                // 23.
                sprites[i].sortingOrder = Mathf.RoundToInt(-transform.position.z * 100);
            }
        }
    }
}
