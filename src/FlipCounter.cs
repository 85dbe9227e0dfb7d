/*
 * Animated number counter. actualCounter holds the requested value and targetCounter the value
 * already shown. IncrementNumber raises actualCounter and starts a single CounterTick coroutine if
 * none is running. Each tick slides the visible number toward moveOffPoint while the hidden one
 * slides into its place, then snaps both back and writes the new number into the visible text.
 * Ticks repeat until the shown value catches up.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class FlipCounter : MonoBehaviour
{
    [Header("Movement Objects")]
    public TMP_Text onscreenNum;
    public TMP_Text offscreenNum;
    public Transform moveOffPoint;
    Vector3 onScreenPos;
    Vector3 offscreenStartPos;
    public AudioSequence counterSound;

    [Header("Movement Settings")]
    public AnimationCurve movementCurve;
    public float moveTime;

    [Header("Info")] 
    public int actualCounter;
    public int targetCounter;
    Coroutine counterCoroutine;

    /// <summary>
    /// Inspector toggle: Update clears it and performs one increment.
    /// </summary>
    public bool testIncrement;

    void Start()
    {
        SetNumber(actualCounter);
    }
    void Update()
    {
        if (testIncrement)
        {
            testIncrement = false;
            IncrementNumber();
        }
    }

    public void SetNumber(int newNum)
    {
        actualCounter = newNum;
        targetCounter = newNum;
        onscreenNum.text = newNum.ToString();
    }
    public void IncrementNumber()
    {
        // Calls made while a tick runs only raise actualCounter. The running coroutine picks up
        // the difference through its repeat check.
        actualCounter++;

        if (counterCoroutine == null)
        {
            counterCoroutine = StartCoroutine(CounterTick());
        }
    }

    IEnumerator CounterTick()
    {
        if (counterSound)
        {
            ServiceSingleton<AudioManager>.I().PlaySequence(counterSound);
        }

        onScreenPos = onscreenNum.transform.position;
        offscreenStartPos = offscreenNum.transform.position;
        // The incoming number is always one above the shown value, so the display steps by one
        // even when several increments are pending.
        offscreenNum.text = (targetCounter + 1).ToString();

        float elapsedTime = 0;

        while (elapsedTime < moveTime)
        {
            onscreenNum.transform.position = Vector3.Lerp(onScreenPos, moveOffPoint.position, movementCurve.Evaluate(elapsedTime / moveTime));
            offscreenNum.transform.position = Vector3.Lerp(offscreenStartPos, onScreenPos, movementCurve.Evaluate(elapsedTime / moveTime));

            // Unscaled time keeps the flip moving while the game is paused.
            elapsedTime += Time.unscaledDeltaTime;

            yield return null;
        }

        // Both texts return to their start places and the visible text takes the new value, so the
        // swap is only visual.
        onscreenNum.transform.position = onScreenPos;
        offscreenNum.transform.position = offscreenStartPos;

        onscreenNum.text = (targetCounter + 1).ToString();

        targetCounter += 1;

        // Example: actualCounter 5, targetCounter 3. This tick shows 4, then since 4 < 5 a nested
        // tick shows 5 and stops.
        if (targetCounter < actualCounter)
        {
            yield return StartCoroutine(CounterTick());
        }

        // Because nested ticks are awaited, this runs only after the whole chain is done, and a
        // later increment can start a new chain.
        counterCoroutine = null;
    }
}
