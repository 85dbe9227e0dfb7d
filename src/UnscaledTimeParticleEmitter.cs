/*
 * Advances a ParticleSystem by hand with unscaled delta time while playing, so particles keep
 * moving when Time.timeScale is zero. With autoPlay, playing begins after delay seconds of real
 * time. Play and Stop also switch the GameObject on or off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnscaledTimeParticleEmitter : MonoBehaviour
{
    ParticleSystem ps;
    public bool autoPlay = true;
    public float delay;

    bool playing;
    void Start()
    {
        ps = GetComponent<ParticleSystem>();
        if (autoPlay)
            StartCoroutine(StartWithDelay());
    }

    IEnumerator StartWithDelay()
    {
        yield return new WaitForSecondsRealtime(delay);
        playing = true;
    }

    void Update()
    {
        if (!playing)
            return;
        // Restart is false, so each call continues the existing simulation by one frame's worth of
        // time.
        ps.Simulate(Time.unscaledDeltaTime, true, false);
    }

    public void Play()
    {
        gameObject.SetActive(true);
        playing = true;
        ps.Play();
    }

    public void Stop()
    {
        gameObject.SetActive(false);
        playing = false;
        ps.Stop();
    }
}
