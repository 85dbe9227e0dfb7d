/*
 * Keeps a single static instance of the minigame renderer. A later copy destroys its own
 * GameObject in Awake, while the first copy caches its RectTransform and its parent Canvas.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Minigames
{
    public class MinigameRenderer : MonoBehaviour
    {
        public static MinigameRenderer instance;

        Canvas mCanvas;
        [HideInInspector]
        public RectTransform rectTr;

        private void Awake()
        {
            if (instance != null)
            {
                Destroy(gameObject);
                return;
            }

            instance = this;
            rectTr = transform as RectTransform;

            mCanvas = GetComponentInParent<Canvas>();
        }
    }
}
