using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// ScrollRect that tracks the selected item against the viewport each frame.
/// </summary>
[AddComponentMenu("UI/Modified Scroll Rect", 32)]
[RequireComponent(typeof(RectTransform))]
public class ModifiedScrollRect : ScrollRect
{
    public float horizontalSelectionBuffer;
    public float verticalSelectionBuffer;

    public float selectedTop;
    public float selectedBottom;
    public float viewportTop;
    public float viewportBottom;
    public Vector2 offsetDisplay;

    public void Update()
    {
        // Skips edit mode, where the event system is unavailable.
        if (Application.isPlaying)
        {
            SelectionUpdate();
        }
    }

    public Rect GetWorldRect(RectTransform rectTransform)
    {
        // Convert the rectangle to world corners and grab the top left
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        // corners[0] is the bottom-left in GetWorldCorners order, so the rect's origin is
        // bottom-left.
        Vector3 topLeft = corners[0];

        Vector2 size = new Vector2(
            rectTransform.lossyScale.x * rectTransform.rect.size.x,
            rectTransform.lossyScale.y * rectTransform.rect.size.y);

        return new Rect(topLeft, size);
    }

    public void SelectionUpdate()
    {
         //https://stackoverflow.com/questions/29846800/how-to-make-unity-visible-smooth-scroll-into-an-item-in-a-scroll-rect

         if (!IsActive())
             return;

         // Refreshes bounds so corner positions reflect this frame's layout.
         UpdateBounds();

         GameObject currentSelected = EventSystem.current.currentSelectedGameObject;
        if (currentSelected == null)
        {
            return;
        }

        // Make sure it is in the scroll rect
        if (!currentSelected.transform.IsChildOf(content))
        {
            return;
        }

         RectTransform itemRect = currentSelected.transform as RectTransform; // get the slected item

        Vector3[] itemCorners = new Vector3[4];
        itemRect.GetWorldCorners(itemCorners);

        Vector3[] viewCorners = new Vector3[4];
        viewport.GetWorldCorners(viewCorners);


        Vector3 delta = new Vector3(0, 0, 0);

         // Corner 1 is top-left and corner 0 bottom-left, so these are the vertical world-space
         // edges.
         selectedTop = itemCorners[1].y;
         selectedBottom = itemCorners[0].y;
         viewportTop = viewCorners[1].y;
        viewportBottom = viewCorners[0].y;


         // Divides the buffer by canvas size to scale it roughly into world units; e.g. 20 on a
         // 1080-tall canvas gives about 0.0185.
         float horizBuffer = horizontalSelectionBuffer / transform.GetComponentInParent<Canvas>().GetComponent<RectTransform>().rect.width;// this is a translation of the map buffer
         float vertBuffer = verticalSelectionBuffer / transform.GetComponentInParent<Canvas>().GetComponent<RectTransform>().rect.height;// this is a translation of the map buffer

         // delta is built here and applied to the content's anchored position below.
         if (selectedTop + vertBuffer > viewportTop) // if the ui element is too high above the viewport IN WORLD SPACE
         {
             delta += new Vector3(0, -(selectedTop + vertBuffer - viewportTop), 0);
         }
         if (selectedBottom - vertBuffer < viewportBottom) // if the ui element is too low below the viewport IN WORLD SPACE
         {
             delta += new Vector3(0, (viewportBottom - (selectedBottom - vertBuffer)), 0);
         }

         Vector2 pc = content.anchoredPosition + (Vector2)content.parent.InverseTransformVector(delta);

        offsetDisplay = pc;
        Debug.Log(viewport.anchoredPosition);
        SetContentAnchoredPosition(pc);

        // Recomputes bounds after the content moves so ScrollRect sees the new position.
        UpdateBounds();
    }
}
