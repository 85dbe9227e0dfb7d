/*
 * Bounces a UI element's anchored position back and forth while it is enabled, and snaps it back
 * to zero when it is disabled.
 */
using Prime31.ZestKit;
using UnityEngine;

public class BounceNotification : MonoBehaviour
{
    public EaseType et;
    public float time = 0.3f;
    public float bounceDistanceMultiplier = 1f;
    public BounceType bounceType;

    public void OnEnable()
    {
        Ssstart();
    }

    public void OnDisable()
    {
        Stop();
    }

    void Ssstart()
    {
        RectTransform rt = transform as RectTransform;
        switch (bounceType)
        {
            case BounceType.horizontalBounce:
                // Ping-pongs toward 20 units right, scaled by the multiplier, with an effectively
                // endless loop count; the tween ignores time scale, so it keeps moving while the
                // game is paused.
                rt.ZKanchoredPositionTo(new Vector2(20f * bounceDistanceMultiplier, 0), time).setLoops(LoopType.PingPong, 10000000, 0f).setEaseType(et).setIsTimeScaleIndependent().start();
                break;
            case BounceType.verticalBounce:
                rt.ZKanchoredPositionTo(new Vector2(0, 5f * bounceDistanceMultiplier), time).setLoops(LoopType.PingPong, 10000000, 0f).setEaseType(et).setIsTimeScaleIndependent().start();
                break;
            default:
                break;
        }
    }

    void Stop()
    {
        // The reset goes to zero, so the element's rest position must be the zero anchored
        // position.
        ZestKit.StopOn(transform as RectTransform, false);
        (transform as RectTransform).anchoredPosition = Vector2.zero;
    }

    public enum BounceType
    {
        horizontalBounce,
        verticalBounce
    }
}
