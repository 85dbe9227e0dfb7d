/*
 * Fades a grave's TextMeshPro text in during a night window and out after it, pulsing its alpha
 * while it is shown. The linked Interactable is enabled only once the text has fully faded in.
 * Update picks the fade direction from OobletsTime, and ManuallySetVisibility overrides it after
 * stopping every running coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class GraveText : MonoBehaviour
{
    /// <summary>
    /// The window wraps midnight: the text shows when the time is past appearTime or before
    /// disapperTime.
    /// </summary>
    public float appearTime, disapperTime;
    public float fadeTime;
    public float pulseMinAlpha;
    public float pulseSpeed;

    public bool isVisible;

    Coroutine pulseCoroutine;

    TMP_Text text;
    public Interactable interactableGrave;

    public bool affectedByGraveProgress;

    void Start()
    {
        text = GetComponent<TMP_Text>();

        // The text starts fully transparent, so the first fade-in begins from alpha 0.
        Color thisColor = text.color;
        thisColor = new Color(thisColor.r, thisColor.g, thisColor.b, 0);
        text.color = thisColor;
    }

    void Update()
    {
        OobletsTime currentTime = OobletsTime.Now();

        if (!isVisible)
        {
            if (currentTime.time > appearTime || currentTime.time < disapperTime)
            {
                // Graves with this flag stay hidden for the rest of the year once the secret is
                // recorded as found.
                if(affectedByGraveProgress)
                {
                    if (QuestManager.I().graveSecretFound_whatYear == System.DateTime.Now.Year)
                        return;
                }

                isVisible = true;

                StartCoroutine(TextFade(true));
            }
        }
        else
        {
            if (currentTime.time < appearTime && currentTime.time > disapperTime)
            {
                isVisible = false;
                StartCoroutine(TextFade(false));
            }
        }
    }

    public void ManuallySetVisibility(bool newVisibility)
    {
        // StopAllCoroutines ends any running fade and the pulse so they cannot fight the new fade.
        // Update can still flip visibility later when its time window calls for it.
        StopAllCoroutines();
        isVisible = newVisibility;
        StartCoroutine(TextFade(newVisibility));
    }

    IEnumerator TextFade(bool fadeIn)
    {
        // Fades from the current alpha, so a reversed fade carries on from where the last one
        // stopped.
        float startVal = text.color.a;
        float endVal = 1;

        if (!fadeIn)
        {
            startVal = text.color.a;
            endVal = 0;
            if (pulseCoroutine != null)
                StopCoroutine(pulseCoroutine);
        }

        float elapsedTime = 0f;
        while (elapsedTime < fadeTime)
        {
            Color thisColor = text.color;
            thisColor = new Color(thisColor.r, thisColor.g, thisColor.b, Mathf.Lerp(startVal, endVal, elapsedTime / fadeTime));
            text.color = thisColor;

            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // The Interactable is switched only after the fade ends: the grave can't be used while
        // fading in, and it stays usable until fully faded out.
        if(fadeIn)
        {
            pulseCoroutine = StartCoroutine(TextPulse());
            interactableGrave.disabled = false;
        }
        else
        {
            interactableGrave.disabled = true;
        }
    }

    IEnumerator TextPulse()
    {
        float elapsedTime = 0;

        while(true)
        {
            Color thisColor = text.color;

            // PingPong runs between 0 and 1 - pulseMinAlpha, so alpha swings between 1 and
            // pulseMinAlpha; with 0.4 it goes 1 → 0.4 → 1. The pace scales with pulseSpeed divided
            // by fadeTime.
            float pingPong = Mathf.PingPong(elapsedTime / fadeTime, 1-pulseMinAlpha);
            thisColor = new Color(thisColor.r, thisColor.g, thisColor.b, (1 - pingPong));
            text.color = thisColor;

            elapsedTime += Time.deltaTime * pulseSpeed;
            yield return null;
        }
    }
}
