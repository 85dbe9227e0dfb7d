/*
 * Jitters this transform's local position on the chosen axes while a shake is active, and every
 * frame eases it back toward the position it had in Awake. Each jitter lowers the magnitude by the
 * falloff, so a default BeginShake (0.1 magnitude, 0.004 falloff) runs about 25 jitters before
 * stopping.
 */
using UnityEngine;

public class CustomShake : MonoBehaviour
{
    float nextShake = 0;
    float shakeTimeMin = 0.01f;
    float shakeTimeMax = 0.03f;

    float shakeMagnitude = 0.1f;
    float falloff = 0.004f;
    float returnSpeed = 6;

    bool shaking = false;

    public bool x, y, z;
    Vector3 defaultPos;
    public bool useUnscaledTime;

    public float shakeBlastMultiplier = 1;
    private void Awake()
    {
        defaultPos = transform.localPosition;
    }
    float GetTime()
    {
        return useUnscaledTime ? Time.unscaledTime : Time.time;
    }
    public bool debugShake = false;

    void Update()
    {
        if (shaking)
        {
            if (GetTime() >= nextShake)
            {
                Shake();
                // Jitters happen at random intervals of 0.01 to 0.03 seconds rather than every
                // frame.
                nextShake = GetTime() + Random.Range(shakeTimeMin, shakeTimeMax);
            }
            if (shakeMagnitude <= 0)
            {
                shaking = false;
            }
        }
        // The return lerp runs even while shaking, so each jitter is pulled back and the object
        // does not drift away from defaultPos.
        transform.localPosition = Vector3.Lerp(transform.localPosition, defaultPos, (useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * returnSpeed);

        if(debugShake)
        {
            BeginShake(shakeBlastMultiplier, shakeBlastMultiplier); 
            debugShake = false; 
        }
    }
    void Shake()
    {
        Vector3 newPos = transform.localPosition;
        if (x)
        {
            newPos.x += Random.Range(-1f, 1f) * shakeMagnitude;
        }
        if (y)
        {
            newPos.y += Random.Range(-1f, 1f) * shakeMagnitude;
        }
        if (z)
        {
            newPos.z += Random.Range(-1f, 1f) * shakeMagnitude;
        }
        transform.localPosition = newPos;
        shakeMagnitude -= falloff;
    }

    public void MaintainShake(float amt)
    {
        shakeMagnitude = amt;
        // Falloff equals the magnitude, so one Shake drops it to zero and shaking ends unless this
        // is called again each frame.
        falloff = amt;
        shaking = true;
    }

    public void BeginShake(float multiplier = 1, float falloffMultiplier = 1)
    {
        shakeMagnitude = 0.1f * multiplier;
        falloff = 0.004f * falloffMultiplier;
        shaking = true;
    }
}
