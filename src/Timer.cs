/// <summary>
/// A countdown that holds totalTime and timeLeft. It is started with a length and ticked either
/// with an explicit delta or by measuring Unity's scaled or unscaled clock since the last tick. It
/// reports percent done and whether time is up. A positive-infinity length makes it never tick down
/// and never finish.
/// </summary>
public class Timer
{
    public bool respectPause = true;

    public float timeLeft;

    public float totalTime;

    public bool active;

    public bool isInfinite;

    private float lastTime;

    public void StartTimer(float pTimerLength, bool pRespectPause)
    {
        isInfinite = float.IsPositiveInfinity(pTimerLength);
        totalTime = pTimerLength;
        timeLeft = totalTime;
        respectPause = pRespectPause;
        // respectPause picks scaled Time.time, which halts at time scale 0, or unscaledTime;
        // OnTick reads the same clock so the deltas match.
        lastTime = ((!respectPause) ? UnityEngine.Time.unscaledTime : UnityEngine.Time.time);
        active = true;
    }

    public void StartTimer(float timerLength)
    {
        isInfinite = float.IsPositiveInfinity(timerLength);
        totalTime = timerLength;
        timeLeft = totalTime;
        // This overload keeps the current respectPause, which Configure can set beforehand.
        lastTime = ((!respectPause) ? UnityEngine.Time.unscaledTime : UnityEngine.Time.time);
        active = true;
    }

    public void Configure(bool respectPause)
    {
        this.respectPause = respectPause;
    }

    public float GetCompletePercent()
    {
        if (isInfinite)
        {
            return 0f;
        }

        float timeElapsed = totalTime - timeLeft;
        // Reduces to elapsed over total, clamped to 0..1. For example, total 10 and 4 left gives
        // 0.6.
        return UnityEngine.Mathf.Clamp01(1f - (totalTime - timeElapsed) / totalTime);
    }

    public void OnTick(float deltaTime)
    {
        if (!isInfinite)
        {
            // The clamp keeps timeLeft within 0..totalTime, so it stops at zero.
            timeLeft = UnityEngine.Mathf.Clamp(timeLeft - deltaTime, 0f, totalTime);
        }
    }

    public void OnTick()
    {
        float now = (respectPause ? UnityEngine.Time.time : UnityEngine.Time.unscaledTime);
        float elapsed = now - lastTime;
        // lastTime advances on each call, so no span of time is counted twice.
        lastTime = now;
        OnTick(elapsed);
    }

    public bool IsFinished(bool tick = false)
    {
        if (isInfinite)
        {
            return false;
        }
        // Ticks only when asked; callers passing false tick the timer themselves.
        if (tick)
        {
            OnTick();
        }

        // active is only recomputed here, so it drops to false once IsFinished is called after
        // time runs out.
        active = (timeLeft > 0f);
        return !active;
    }
}
