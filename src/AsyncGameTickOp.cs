/*
 * Runs callback(i) for i from 0 to processCount - 1, spread over frames by a coroutine started on
 * the GameManager service. If Tick is called while an earlier run is still going, the earlier
 * run's remaining indices are called at once by Abort, its coroutine is stopped, and then the new
 * run starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AsyncGameTickOp
{
    IEnumerator IEAsyncTick;
    Action<int> callback;
    WaitForEndOfFrame mWait = new WaitForEndOfFrame();

    public AsyncGameTickOp(Action<int> callback)
    {
        this.callback = callback;
    }

    int lastProcessedAmt;
    public void Tick(int processCount)
    {
        if (IEAsyncTick != null)
        {
            // Abort resumes at curIndex and runs to the previous run's count. For a run that
            // already finished, curIndex equals that count and nothing is called.
            Abort(lastProcessedAmt);
            ServiceSingleton<GameManager>.I().StopCoroutine(IEAsyncTick);
        }

        lastProcessedAmt = processCount;
        IEAsyncTick = AsyncTick(processCount);
        ServiceSingleton<GameManager>.I().StartCoroutine(IEAsyncTick);
    }

    int curIndex;
    IEnumerator AsyncTick(int processCount)
    {
        if (callback == null)
            yield break; // Don't even do the loop if we don't have a callback

        // Sets calls per frame to the count divided by the current frame rate, so a run takes
        // about one second. Example: 600 items at 1/60 s per frame gives 600 / 60 = 10 per frame.
        // Max(1, ...) keeps the loop moving when the count is small.
        int processPerFrame = Mathf.Max(1, Mathf.RoundToInt((float)processCount / (1 / Time.unscaledDeltaTime)));

        curIndex = 0;

        while(curIndex < processCount)
        {
            int start = curIndex;
            for(int i = start; i < start + processPerFrame && i < processCount; i++)
            {
                callback(i);
                // Updated after each call, so an abort continues exactly after the last completed
                // index.
                curIndex = i + 1;
            }
            yield return mWait;
        }
    }

    void Abort(int processCount)
    {
        for(int i = curIndex; i < processCount; i++)
        {
            callback(i);
        }
    }
}
