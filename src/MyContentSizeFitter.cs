using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sizes its own RectTransform to fit the last active child, or to match another rect plus padding.
/// </summary>
[ExecuteInEditMode]
public class MyContentSizeFitter : MonoBehaviour
{
    public bool refresh;

    public float lowerPadding; // requires lower left anchor

    public RectTransform matchThis;
    public Vector2 matchThis_padding;

    public bool clampSize;
    public Vector2 sizeToClampTo;

    public void Resize(bool waitOneFrame = true)
    {
        // Waits a frame so children's layout settles first; an inactive object cannot run
        // coroutines, so it resizes at once.
        if (waitOneFrame && gameObject.activeInHierarchy)
        {
            StartCoroutine(WaitOneFrame());
            return;
        }
       
        if(matchThis)
        {
            MatchRect();
            ClampSize((RectTransform)transform);
            return;
        }

        // Uses the last active, non-ignored child as the bottom of the content, so children must
        // be ordered top to bottom.
        RectTransform last = LastActiveChild(); // this accounts for items not having equal size// will break if size is 0
        Vector2 sd = ((RectTransform)transform).sizeDelta; // this only stretches one way

        if (last != null)
        {
            // Height is the child's downward offset plus its height plus padding; e.g. y -300,
            // height 50, padding 10 gives 360.
            sd.y = (-last.anchoredPosition.y + last.sizeDelta.y) + lowerPadding;
        }
        else
        {
            // With no active children, the height collapses to zero.
            sd.y = 0;
        }
            ((RectTransform)transform).sizeDelta = sd;
        ClampSize((RectTransform)transform);

    }

    void ClampSize(RectTransform box)
    {
        if(!clampSize)
        {
            return;
        }

        // Clamps each axis into 0..sizeToClampTo, so negative sizes also become zero.
        box.sizeDelta = new Vector2(Mathf.Clamp(box.sizeDelta.x, 0, sizeToClampTo.x), Mathf.Clamp(box.sizeDelta.y, 0, sizeToClampTo.y));
    }

    void MatchRect()
    {
        ((RectTransform)transform).sizeDelta = new Vector2(matchThis.rect.width+ matchThis_padding.x, matchThis.rect.height+ matchThis_padding.y);
    }

    IEnumerator WaitOneFrame()
    {
        yield return null;
        Resize(false);
    }

    RectTransform LastActiveChild()
    {
        int numberOfChildren = transform.childCount;
        Transform last = null;
        for (int i = 0; i < numberOfChildren; ++i)
        {
            if (transform.GetChild(i).gameObject.activeSelf && !LayoutIgnore(transform.GetChild(i)))
            {

                last = transform.GetChild(i);
            }
        }

        return last as RectTransform;
    }

    bool LayoutIgnore(Transform t)
    {
        LayoutElement le = t.GetComponent<LayoutElement>();
        if (le == null)
        {
            return false;
        }
        else
        {
            return le.ignoreLayout;
        }
    }

    public void Update()
    {
        // In edit mode only the match runs, so editing never triggers the child-based resize.
        if (!Application.isPlaying)
        {
            // it resizes itslef when sibling being activated could lead to messy behavious if its active during play
            MatchRectIfApplicable(); // if we are able to be smiliar to another object
        }
        else
        {
            // refresh is a one-shot trigger, reset before resizing so it runs once.
            if (refresh)
            {
                refresh = false;
                Resize();
            }

            MatchRectIfApplicable(); // if we are able to be smiliar to another object
        }// this doesnt need to be checked every frame but not sure where to put it tbh
    }

    void MatchRectIfApplicable()
    {
        if (matchThis)
        {
            MatchRect();
            ClampSize((RectTransform)transform);
        }
    }

    public static void RefitThese(MyContentSizeFitter[] fitters)
    {
        // Each fitter waits one frame, or resizes at once if it is inactive.
        for(int i = 0; i < fitters.Length; i++)
        {
            fitters[i].Resize(true);
        }
    }
}
