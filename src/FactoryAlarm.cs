/*
 * Fades a factory alarm light and spinner on or off to match the public on flag. Update polls the
 * flag, and a coroutine plays one transition at a time. The transitioning flag blocks overlap, and
 * onState records the settled state.
 */
using UnityEngine;
using Prime31.ZestKit;

using System.Collections;
public class FactoryAlarm : MonoBehaviour
{
    public bool on;
    bool onState;
    bool transitioning;

    public Transform spinny;
    public Light light;
    
    void Update()
    {
        if (on != onState && !transitioning) StartCoroutine(TransitionState(on));
    }
    /// <summary>
    /// Waits 0.6 s, longer than the 0.5 s tweens, before settling. When turning off, the light is
    /// disabled only after its intensity reaches 0. If on flips during a transition, onState then
    /// differs again and the next Update starts the reverse.
    /// </summary>
    IEnumerator TransitionState(bool to)
    {
        transitioning = true;
        if (on)
        {
            light.enabled = true;
            spinny.ZKlocalScaleTo(Vector3.one * 1.397143f, 0.5f).start();
            spinny.GetComponent<SpinAThing>().enabled = true;
            light.ZKintensityTo(2f, 0.5f).start();
            yield return new WaitForSeconds(0.6f);
            
        }
        else
        {
            spinny.ZKlocalScaleTo(Vector3.zero, 0.5f).start();
            spinny.GetComponent<SpinAThing>().enabled = false;
            light.ZKintensityTo(0f, 0.5f).start();
            yield return new WaitForSeconds(0.6f);
            light.enabled = false;
        }
        transitioning = false;
        onState = to;
        yield break;

    
    }

}
