/*
 * Scrolls a content RectTransform vertically inside this object's rect, which serves as the
 * visible window. The content's anchoredPosition.y runs from 0 at the top to the content height
 * minus the window height. Each frame, Update refreshes the more-above and more-below arrows. It
 * then scrolls from an input axis, or on controller eases the content so the selected child (or
 * its ScrollerCustomSelect.newRect) fits the window plus a buffer. Two invisible helpers are
 * placed at a target's world position to read where it sits in window space.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SimpleScroller2 : MonoBehaviour
{
    public RectTransform scrollRect;
    public Image theresMoreUpArrow;
    public Image theresMoreDownArrow;
    RectTransform helper_top;
    RectTransform helper_bottom;

    public bool scrollWithoutInteractablesOnConroller = false;

    EventSystem es;

    public float buffer = 20;

    void Awake()
    {
        helper_bottom = CreateHelper();
        helper_top = CreateHelper();
    }

    RectTransform CreateHelper()
    {
        // The helper is anchored to the window's top centre. Its anchoredPosition.y is therefore 0
        // at the window's top edge and -MaskHeight() at its bottom, which the bound checks rely
        // on.
        RectTransform rt = new GameObject("helper", typeof(RectTransform)).transform as RectTransform;
        rt.SetParent(this.transform);
        rt.anchoredPosition = Vector2.zero;
        rt.pivot = new Vector2(.5f, .5f);
        rt.anchorMin = new Vector2(.5f, 1f);
        rt.anchorMax = new Vector2(.5f, 1f);
        rt.sizeDelta = new Vector2(10, 10);
        return rt;
    }

    public void NonInteractable_Scroll(float speed, float speedMult)
    {
        Vector2 scrollPos = scrollRect.anchoredPosition;

        if (NoScroll())
        {
            scrollPos.y = 0;
            scrollRect.anchoredPosition = scrollPos;
            return;
        }

        // Vertical
        scrollPos += Vector2.up * speed * Time.unscaledDeltaTime * speedMult;

        // Keeps the position inside [0, MaxScroll]. Example: content 500 and window 300 give
        // MaxScroll 200, so a step to 230 is cut to 200.
        if (scrollPos.y < 0)
            scrollPos.y = 0;

        if (scrollPos.y > MaxScroll())
            scrollPos.y = MaxScroll();

        scrollRect.anchoredPosition = scrollPos;
    }

    /// <summary>
    /// Called after the scrolled list is refilled: keeps the scroll position inside the new
    /// content height, back at the top when everything fits.
    /// </summary>
    public void FetchButtons()
    {
        Vector2 scrollPos = scrollRect.anchoredPosition;
        // When the content fits inside the window, the position is reset to the top.
        scrollPos.y = NoScroll() ? 0 : Mathf.Clamp(scrollPos.y, 0, MaxScroll());
        scrollRect.anchoredPosition = scrollPos;
    }

    public void Scrollbar_Scroll(float progress)
    {
        Vector2 scrollPos = scrollRect.anchoredPosition;
        // A progress of 0 maps to the top and 1 to the bottom; Mathf.Lerp clamps progress to that
        // range.
        scrollPos = new Vector2(scrollPos.x, Mathf.Lerp(0, MaxScroll(), progress));
        scrollRect.anchoredPosition = scrollPos;
    }

    public void LeftStick_Update()
    {
        // The axis is negated as in KBMouse_Update, and the stick scrolls at half the
        // keyboard-and-mouse speed.
        NonInteractable_Scroll(-ManagerSingleton<InputController>.I().Controller().GetAxis(114), NumberLibrary.Get().scrollspeed * .5f);
    }

    public void KBMouse_Update()
    {
        NonInteractable_Scroll(-ManagerSingleton<InputController>.I().Controller().GetAxis(RewiredConsts.Action.Scroll), NumberLibrary.Get().scrollspeed);
    }

    public void Controller_Update()
    {
        Vector2 scrollPos = scrollRect.anchoredPosition;

        if (NoScroll())
        {
            scrollPos.y = 0;
            scrollRect.anchoredPosition = scrollPos;
            return;
        }

        GameObject go = ES().currentSelectedGameObject;

        if (go == null)
            return;

        // Selections outside this scroller's hierarchy leave it alone.
        if (!go.transform.IsChildOf(this.transform))
            return;

        ScrollerCustomSelect scs = go.GetComponent<ScrollerCustomSelect>();
        RectTransform r = go.transform as RectTransform;

        if (scs != null && scs.newRect != null) // This allows us to define the area we want to scroll to if the current active GameObject rect is too big or small
            r = scs.newRect;

        PositionHelpers(r);

        // If the target's top plus buffer sticks above the window, scroll up by the overshoot.
        // Example: helper_top at y 30 lowers scrollPos.y by 30.
        if (helper_top.anchoredPosition.y > 0)
        {
            float mod = Mathf.Abs(helper_top.anchoredPosition.y);
            scrollPos.y -= mod;
        }

        // If the target's bottom minus buffer falls below the window, scroll down by the
        // overshoot. Example: a window of 300 with helper_bottom at -340 raises scrollPos.y by 40.
        if (helper_bottom.anchoredPosition.y < -MaskHeight())
        {
            float mod = -(helper_bottom.anchoredPosition.y) - MaskHeight();
            scrollPos.y += mod;
        }

        // Eases toward the target position by a fraction of the gap each frame (10 × unscaled
        // delta, about 1/6 at 60 fps) instead of jumping there. This path does not clamp to
        // MaxScroll.
        scrollRect.anchoredPosition = Vector2.Lerp(scrollRect.anchoredPosition, scrollPos, Time.unscaledDeltaTime * 10);
    }

    void PositionHelpers(RectTransform t)
    {
        helper_top.position = t.position;
        Vector2 p = helper_top.anchoredPosition;
        // Moves helper_top from the target's pivot up to its top edge. Example: pivot y 0.5 and
        // height 80 add 40, and helper_bottom then sits 80 lower.
        p.y += t.rect.height * (1 - t.pivot.y);
        helper_top.anchoredPosition = p;

        p.y -= t.rect.height;
        helper_bottom.anchoredPosition = p;

        // Widens the checked span by buffer at both ends, so the selection stops short of the
        // window edges.
        helper_bottom.anchoredPosition -= Vector2.up * buffer;
        helper_top.anchoredPosition += Vector2.up * buffer;
    }

    public int IsOutsideBounds(RectTransform t, float upperPadding, float lowerPadding)
    {
        helper_top.position = t.position;

        // Only the target's pivot is tested, not its height. It returns 0 above the top minus
        // upperPadding and 1 below the bottom plus lowerPadding.
        if (helper_top.anchoredPosition.y > -upperPadding)
            return 0;
        if (helper_top.anchoredPosition.y < -MaskHeight() + lowerPadding)
            return 1;

        return -1;
    }

    /// <summary>
    /// Returns 0 if outside upper bounds, 1 if outside lower bounds, -1 if not outside bounds
    /// </summary>
    public int IsOutsideBounds(RectTransform t, float padding = 0)
    {
        return IsOutsideBounds(t, padding, padding);
    }

    bool NoScroll()
    {
        return scrollRect.rect.height <= MaskHeight();
    }

    float MaxScroll()
    {
        return scrollRect.rect.height - MaskHeight();
    }

    public float MaskHeight()
    {
        return ((RectTransform)transform).rect.height;
    }

    /// <summary>
    /// Only the controller and keyboard-and-mouse schemes scroll; any other scheme only updates the
    /// arrows.
    /// </summary>
    void Update()
    {
        Arrows();

        if (MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.controller)
        {
            if (scrollWithoutInteractablesOnConroller)
                LeftStick_Update();
            else
                Controller_Update();

            return;
        }

        if (MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.keyboardAndMouse)
        {
            KBMouse_Update();
            return;
        }
    }

    void Arrows()
    {
        if (theresMoreDownArrow == null || theresMoreUpArrow == null || NoScroll())
            return;

        // The down arrow hides only when the position equals MaxScroll exactly, and the up arrow
        // only at exactly 0. When the content fits, both arrows are left as they were.
        if (scrollRect.anchoredPosition.y == MaxScroll())
        {
            theresMoreDownArrow.enabled = false;
        }
        else
        {
            theresMoreDownArrow.enabled = true;
        }

        if (scrollRect.anchoredPosition.y == 0)
        {
            theresMoreUpArrow.enabled = false;
        }
        else
        {
            theresMoreUpArrow.enabled = true;
        }
    }

    EventSystem ES()
    {
        if (es == null)
            es = FindObjectOfType<EventSystem>();
        return es;
    }
}
