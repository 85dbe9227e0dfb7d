/*
 * Makes a light flicker like lightning. A coroutine loops forever: it waits a random interval,
 * then runs a burst that raises targetIntensity to onIntensity once per flash, holding each flash
 * for a random duration. Meanwhile Update decays the target toward zero and eases the light toward
 * the target. When lightning is disabled by the user preference, Start and Update switch the light
 * off instead.
 */
using System.Collections;
using UnityEngine;

public class LightningEffect : MonoBehaviour
{
    public NumberLibrary.MinMax timeBetweenFlashes;
    public NumberLibrary.MinMax flashDuration;
    public NumberLibrary.MinMaxInt numberOfFlashes;
    float targetIntensity;
    public float matchSpeed;
    public float downSpeed;
    public float onIntensity;
    public Light light;
    bool isConsole;

    void Start()
    {
        if (DisableLightning()) {
            light.enabled = false;
            return;
        }
        StartCoroutine(LightningRoutine());
    }

    IEnumerator LightningRoutine() {
        while (true) {
            yield return new WaitForSeconds(timeBetweenFlashes.Get());
            yield return StartCoroutine(LightningFlash());
        }
    }

    IEnumerator LightningFlash() {
        // The flash count's random bound is drawn again on every iteration, so the length of a
        // burst is not fixed when the burst starts.
        for (int i = 0; i < numberOfFlashes.Get(); i++) {
            targetIntensity = onIntensity;
            yield return new WaitForSeconds(flashDuration.Get());
        }
    }

    bool DisableLightning() {
        return !LightningAllowed() || !MetaManager.I().UserPrefs().LightningToggled();
    }

    public static bool LightningAllowed() {
        return true;
    }

    void Update()
    {
        if (DisableLightning()) {
            light.enabled = false;
            return;
        }
        // Two chained lerps: the target falls off at downSpeed while the light chases it at
        // matchSpeed. Each flash therefore rises and fades smoothly rather than snapping.
        targetIntensity = Mathf.Lerp(targetIntensity, 0, Time.deltaTime * downSpeed);
        light.intensity = Mathf.Lerp(light.intensity, targetIntensity, Time.deltaTime * matchSpeed);
    }
}
