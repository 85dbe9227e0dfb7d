using UnityEngine;

/// <summary>
/// The scrollbar beside a scrolled list: its value (0 = top, 1 = bottom) is handed to the list's
/// SimpleScroller2, which the owning panel assigns once the list exists.
/// </summary>
public class CustomScrollbar : MonoBehaviour
{
    public SimpleScroller2 simpleScroller2;

    // Hooked to the scrollbar's value-changed event.
    public void OnValueChanged(float progress)
    {
        if (simpleScroller2 != null)
            simpleScroller2.Scrollbar_Scroll(progress);
    }
}
