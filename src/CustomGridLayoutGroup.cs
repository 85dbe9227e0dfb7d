using UnityEngine;

/// <summary>
/// Lays out the active children in sibling order. Child n goes to positions[n] when that is set;
/// children beyond the list are stacked below the one before them by its height.
/// </summary>
public class CustomGridLayoutGroup : MonoBehaviour
{
    public Vector2[] positions;

    public void UpdateGrid()
    {
        int n = 0;
        Vector2 next = Vector2.zero;
        foreach (Transform child in transform)
        {
            if (!child.gameObject.activeSelf)
                continue;

            RectTransform rt = child as RectTransform;
            if (rt == null)
                continue;

            if (positions != null && n < positions.Length)
                rt.anchoredPosition = positions[n];
            else
                rt.anchoredPosition = next;

            next = rt.anchoredPosition - new Vector2(0, rt.sizeDelta.y);
            n++;
        }
    }
}
