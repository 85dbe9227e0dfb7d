/*
 * Covers the screen with a persistent UI overlay and uncovers it again, driven by a single
 * progress value, tweenValue, that runs from 0 (clear) to 1 (covered). Each fade coroutine first
 * waits until no other fade is running. It then tweens the alpha of a helper CanvasGroup in real
 * time and copies that alpha into SetValue every frame. SetValue updates the loading animation and
 * the main group, then calls Calculate, which maps the value onto alpha, circle-mask size or both,
 * according to the fade mode. Static queries let other code ask how covered the screen is.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Prime31.ZestKit;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

public class FadeInFadeOut : MonoBehaviour
{
    /// <summary>
    /// Assigned here only by I(), and the static queries return false while it is null.
    /// </summary>
    public static FadeInFadeOut instance;
    
    public bool fading = false;
    public bool waiting = false;
    /// <summary>
    /// The ZestKit tween animates this group's alpha, and the fade coroutines read it back each
    /// frame as the progress value.
    /// </summary>
    public CanvasGroup tweenHelper;
    public float tweenValue;

    /// <summary>
    /// Either flag makes both fade coroutines wait frame by frame before they start, so fades run
    /// one after another instead of overlapping.
    /// </summary>
    public bool alreadyFading { get { return fading || waiting; } }

    public Color colour;
    public Image[] recolour;
    public CanvasGroup canvasGroup;
    
    public float circleWidth;
    public float circleHeight;
    public RectTransform circle;
    public fademode mode = fademode.circle;
    
    public delegate void CompleteDelegate();
    /// <summary>
    /// One-shot callback shared by both directions: whichever fade finishes next invokes it and
    /// clears it, unlike the per-call del argument.
    /// </summary>
    public event CompleteDelegate completeDelegate;

    /// <summary>
    /// Circle size when fully open; Calculate lerps it down to 0 as tweenValue approaches 1.
    /// </summary>
    public const float maxVal = 4000;
    public enum fademode {circle, alpha, both, tv};
    
    public CanvasGroup loadingAnimation;

    /// <summary>
    /// Suppresses the loading animation for the current fade only, because both coroutines reset it
    /// to false when they end.
    /// </summary>
    public bool disableLoadingAnimation = false;

    public static bool TotallyBlack()
    {
        if (instance == null)
            return false;
        
        // The 0.01 margin means a value of 0.995 already counts as black.
        if (instance.tweenValue >= 0.99f)
            return true;

        return false;
    }
    
    public void FadeToBlack(float time, float delay = 0, fademode fadeMode = fademode.circle, CompleteDelegate del = null)
    {
        StartCoroutine(BeginFadeToBlack(time, delay, fadeMode, del));
    }
    
    public void FadeToNotBlack(float time, float delay = 0, fademode fadeMode = fademode.circle, CompleteDelegate del = null)
    {
        StartCoroutine(BeginFadeToNotBlack(time, delay, fadeMode, del));
    }
    
    public static bool TotallyNotBlack()
    {
        if (instance == null)
            return false;
        
        if (instance.tweenValue <= 0.01f)
            return true;

        return false;
    }

    /// <summary>
    /// This also returns true when no instance exists, because both checks are then false.
    /// </summary>
    public static bool SortaBlack()
    {
        if (TotallyBlack())
            return false;
        
        if (TotallyNotBlack())
            return false;
        
        return true;
    }

    public static FadeInFadeOut I()
    {
        if (instance == null)
            instance = GameObject.Instantiate(UILibrary.Get().fadeInFadeOut).GetComponent<FadeInFadeOut>();

        return instance;
    }

    private void Awake()
    {
        // Keeps the overlay alive across scene loads, so a fade can span a load.
        DontDestroyOnLoad(this.gameObject);
        Canvas c= GetComponent<Canvas>();
        c.renderMode = RenderMode.ScreenSpaceCamera;
        c.worldCamera = ManagerSingleton<UIManager>.I().UICam();
    }

    public void ReturnedToMainMenu()
    {
        // Re-binds the canvas to whichever camera UIManager reports now.
        GetComponent<Canvas>().worldCamera = ManagerSingleton<UIManager>.I().UICam();
    }

    public CanvasGroup CanvasGroup()
    {
        if (canvasGroup == null)
            canvasGroup = GetComponentInChildren<CanvasGroup>();
        
        return canvasGroup;
    }
    
    public IEnumerator BeginFadeToBlack(float time, float delay = 0, fademode fadeMode = fademode.circle, CompleteDelegate del = null)
    {
        while (alreadyFading)
        {
            yield return null;
        }
        
        mode = fadeMode;
        
        // Set before the delay, so other fades queue behind this one during the delay as well.
        fading = true;

        if (delay > 0)
        {
            yield return new WaitForSecondsRealtime(delay);
        }

        // Fading in always restarts from fully clear, even if the screen was partly covered.
        SetValue(0);
        
        // Time-scale independent and linear, so the fade still runs while the game's time scale is
        // 0, and the progress follows elapsed real time evenly.
        ITween<float> tween = tweenHelper.ZKalphaTo(1, time).setIsTimeScaleIndependent().setEaseType(EaseType.Linear);
        tween.start();

        while (tween.isRunning())
        {
            SetValue(tweenHelper.alpha);

            yield return null;
        }
        
        // Snaps to exactly 1 in case the last tween frame stopped short of it.
        SetValue(1);

        // Holds the screen fully covered for a moment before the callbacks run; the second hold
        // keeps fading set briefly after them.
        yield return new WaitForSecondsRealtime(0.125f);

        try
        {
            if (completeDelegate != null)
            {
                completeDelegate.Invoke();
                completeDelegate = null;
            }
        }
        catch (Exception e)
        {
            DebugGUI.OobletsException("couldn't trigger complete delegate in FadeInFadeOut _ FadeToBlack",e);
        }
        
        if (del != null)
            del.Invoke();
        
        yield return new WaitForSecondsRealtime(0.125f);
        
        fading = false;
        disableLoadingAnimation = false;
    }

   
    
    void Update()
    {
        // Pushes colour onto every listed image each frame, so a change to colour shows on the
        // next frame.
        for (int i = 0; i < recolour.Length; i++)
        {
            recolour[i].color = colour;
        }
    }

    /// <summary>
    /// Calculate runs last in SetValue, so the alpha it writes replaces the one SetValue just set.
    /// </summary>
    public void Calculate()
    {
        if (mode != fademode.tv)
        {
            if (mode == fademode.alpha || mode == fademode.both)
            {
                CanvasGroup().alpha = tweenValue;
            }
            else
            {
                // In circle mode the group alpha stays 0, and only the circle size follows
                // tweenValue.
                CanvasGroup().alpha = 0;
            }
        
            if (mode == fademode.circle || mode == fademode.both)
            {
                circleWidth = Mathf.Lerp(maxVal, 0, tweenValue);
                circleHeight = circleWidth;
            }
            else
            {
                circleWidth = maxVal;
                circleHeight = circleWidth;
            }  
        }
        else
        {
            CanvasGroup().alpha = 0;
            // Mathf.Lerp clamps t, so the width stays 4000 until tweenValue reaches 0.9. At 0.95,
            // t = 0.5 gives a width of 2000 while the height is Lerp(4000, 0, 0.95) = 200.
            circleWidth = Mathf.Lerp(maxVal, 0, (tweenValue - 0.9f) / 0.1f);
            circleHeight = Mathf.Lerp(maxVal, 0, tweenValue);
        }

        

        circle.sizeDelta = new Vector2(circleWidth, circleHeight);

    }

    public IEnumerator BeginFadeToNotBlack(float time, float delay = 0, fademode fadeMode = fademode.circle, CompleteDelegate del = null)
    {
        while (alreadyFading)
        {
            yield return null;
        }

        mode = fadeMode;
        fading = true;

        // Starts fully covered and holds there through the delay, whereas BeginFadeToBlack waits
        // before it resets the value.
        SetValue(1);
        
        yield return new WaitForSecondsRealtime(delay);

        ITween<float> tween = tweenHelper.ZKalphaTo(0, time).setIsTimeScaleIndependent().setEaseType(EaseType.Linear);
        tween.start();

        while (tween.isRunning())
        {
            SetValue(tweenHelper.alpha);

            yield return null;
        }

        SetValue(0);
        
        yield return new WaitForSecondsRealtime(0.125f);

        try
        {
            if (completeDelegate != null)
            {
                completeDelegate.Invoke();
                completeDelegate = null;
            }
        }
        catch (Exception e)
        {
            DebugGUI.OobletsException("couldn't trigger complete delegate in FadeInFadeOut _ FadeToNotBlack",e);
        }

        if (del != null)
            del.Invoke();

        yield return new WaitForSecondsRealtime(0.125f);

        fading = false;
        disableLoadingAnimation = false;
    }

    public void SetValue(float a, bool force = false)
    {
        if (force)
        {
            // With force set, the tween carrier's alpha is also set to a, so the two values agree.
            tweenHelper.alpha = a;
        }

        tweenValue = a;
        // The loading animation fades along with the overlay unless disableLoadingAnimation is
        // set.
        loadingAnimation.alpha = disableLoadingAnimation ? 0 : a;
        CanvasGroup().alpha = a;
        
        Calculate();
    }
}
