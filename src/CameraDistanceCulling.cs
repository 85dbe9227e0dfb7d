/*
 * Turns a set of behaviours on or off depending on how close the main camera is, checking distance
 * on a timer rather than every frame. Awake records the starting intensity of each Light in the
 * list. Start finds the camera and forces a first check, and Update re-runs the check each time
 * the timer finishes. Non-light behaviours are toggled at once, while lights are faded toward
 * their recorded intensity or to zero by a coroutine that restarts whenever the culled state
 * changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CameraDistanceCulling : MonoBehaviour
{
    const float UPDATE_RATE = 1f;

    public bool CanUpdate = true;
    public float distanceToEnable = 35;
    Timer t = new Timer(); 
    bool cachedActive = true;

    [SerializeField]
    Behaviour[] behaviors;

    /// <summary>
    /// Set once in Awake so Dist can skip the list work when nothing was assigned.
    /// </summary>
    bool hasBehaviors = false;
    public bool IsCulled { get { return cachedActive == false; } }

    private void Awake()
    {
        hasBehaviors = behaviors != null && behaviors.Length > 0;
        if(hasBehaviors)
        {
            for(int i = 0; i < behaviors.Length;i++)
            {
                // Intensities are stored in the order lights appear in the array. Dist collects
                // lights in that same order, so list index i lines up with the i-th light.
                if(typeof(Light).IsAssignableFrom(behaviors[i].GetType()))
                {
                    Light behaviorAsALight = behaviors[i] as Light; 
                    mLightDefaultIntensities.Add(behaviorAsALight.intensity); 
                }
            }
        }
    }

    List<float> mLightDefaultIntensities = new List<float>();

    void Start()
    {
        // A random first delay between 0 and 1 seconds spreads the checks of many instances over
        // different frames.
        t.StartTimer(Random.Range(0f, 1f));
        cam = Camera.main;
        // force makes this first call apply the state even though cachedActive already starts
        // true.
        Dist(true); 
    }

    Camera cam;

    void Update()
    {
        if (CanUpdate == false)
            return;
        
        t.OnTick();

        if (t.IsFinished())
        {
            t.StartTimer(UPDATE_RATE); //distance check every 1 second
           Dist(); 
        } 
    }
    void Dist(bool force = false)
    {
        if (cam == null)
            return;
        // Compares squared lengths to avoid a square root; with distanceToEnable at 35 the object
        // counts as near within 1225 squared units.
        bool finalShouldBeActive = (transform.position - cam.transform.position).sqrMagnitude <= distanceToEnable * distanceToEnable;
        if (!force && cachedActive == finalShouldBeActive)
            return; 
        cachedActive = finalShouldBeActive;
        if (hasBehaviors)
        {
            List<Light> lights = new List<Light>(); 
            for (int i = 0; i < behaviors.Length; i++)
            {
                Behaviour behav = behaviors[i];
                if(behav is Light)
                {
                    lights.Add(behav as Light); //lights shouldn't flicker in and out
                    continue;
                }
                behaviors[i].enabled = finalShouldBeActive;
            }

            // Stopping the previous fade first keeps two coroutines from writing the same
            // intensities.
            if(mIELightFade != null)
            {
                StopCoroutine(mIELightFade); 
            }
            mIELightFade = _LightFade(lights.ToArray(), finalShouldBeActive);

            StartCoroutine(mIELightFade);
        }
    }
    Timer mLightFadeTimer = new Timer(); 
    System.Collections.IEnumerator mIELightFade;
    System.Collections.IEnumerator _LightFade(Light[] lights, bool enabled)
    {
        mLightFadeTimer.StartTimer(1f, false);
        float[] start = new float[lights.Length];
        for(int i = 0; i < lights.Length;i++)
        {
            // Starting from the current intensity lets an interrupted fade continue from wherever
            // it stopped instead of jumping.
            start[i] = lights[i].intensity; 
        }
        while(!mLightFadeTimer.IsFinished(false))
        {
            mLightFadeTimer.OnTick();
            for (int i = 0; i < lights.Length; i++)
            {
                lights[i].intensity = Mathf.Lerp(start[i], enabled ? mLightDefaultIntensities[i] : 0, mLightFadeTimer.GetCompletePercent());
            }
            yield return null; 
        }
        mIELightFade = null; 
    }
}
