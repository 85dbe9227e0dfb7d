/*
 * Keeps this UI rect matched to the shared minigame renderer's rect, copying its anchors and
 * offsets every frame. It adds offsetPadding to the anchored position and sizePadding to the size.
 * While no renderer instance exists, Update returns early and the rect keeps its last layout.
 */
using UnityEngine;

namespace Minigames.Generic
{
    public class MinigameMatchGameRenderer : MonoBehaviour
    {
        [SerializeField]
        Vector2 offsetPadding;
        [SerializeField]
        Vector2 sizePadding;

        RectTransform rectTransform;

        private void Awake()
        {
            rectTransform = transform as RectTransform;
        }

        private void Update()
        {
            if (MinigameRenderer.instance == null)
                return;

            var parentRender = MinigameRenderer.instance.rectTr;

            rectTransform.anchoredPosition = parentRender.anchoredPosition + offsetPadding;
            rectTransform.anchorMin = parentRender.anchorMin;
            rectTransform.anchorMax = parentRender.anchorMax;
            rectTransform.offsetMin = parentRender.offsetMin;
            rectTransform.offsetMax = parentRender.offsetMax;
            rectTransform.sizeDelta = parentRender.sizeDelta + sizePadding;
        }


    }
}
