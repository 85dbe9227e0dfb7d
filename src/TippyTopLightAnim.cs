/*
 * Blinks this object's material between two colours once Play is called: a timer loops over
 * flashTime, and blinkCurve maps the loop fraction to the Lerp blend.
 */
using UnityEngine;

public class TippyTopLightAnim : MonoBehaviour
{
    public Color offColor;
    public Color onColor;
    public float flashTime;
    public AnimationCurve blinkCurve;
    Material mat;

    public bool animate;
    float timer;

    void Start()
    {
        // Reading .material gives this renderer its own material instance, so objects sharing the
        // original material do not blink along.
        mat = GetComponent<MeshRenderer>().material;
    }

    public void Play()
    {
        animate = true;
    }

    void Update()
    {
        if (animate)
        {
            timer += Time.deltaTime;

            mat.color = Color.Lerp(offColor, onColor, blinkCurve.Evaluate(timer / flashTime));

            // Subtracting keeps the overshoot, e.g. flashTime 1 with timer 1.02 restarts at 0.02;
            // the curve has already been sampled just past 1 this frame.
            if (timer > flashTime)
                timer -= flashTime;
        }
    }
}
