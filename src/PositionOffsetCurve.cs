/*
 * Moves an object in a loop around its starting local position, adding each axis's curve value
 * scaled by offsetStrength, with one cycle every loopTime seconds. It runs in play mode, and in
 * edit mode only while TogglePlayInEditor has testing switched on. OnEnable records the starting
 * position, and both OnDisable and turning testing off put the object back there.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PositionOffsetCurve : MonoBehaviour
{
    [HideInInspector]
    public AnimationCurve xOffsetCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));
    [HideInInspector]
    public AnimationCurve yOffsetCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));
    [HideInInspector]
    public AnimationCurve zOffsetCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));
    public Vector3 offsetStrength = Vector3.one;
    public bool unscaledTime;
    public float loopTime = 1;
    private float currentTime = 0;
    private Vector3 startPos;
    private bool isTesting;

    public void OnEnable()
    {
        currentTime = 0;
        startPos = transform.localPosition;
        isTesting = false;
    }

    public void OnDisable()
    {
        currentTime = 0;
        transform.localPosition = startPos;
        isTesting = false;
    }
    void Update()
    {
        // Outside play mode it only moves while testing is on.
        if (!Application.isPlaying && !isTesting) return;

        if (unscaledTime)
            currentTime += Time.unscaledDeltaTime;
        else
            currentTime += Time.deltaTime;

        // Wraps time into one cycle, for example 2.3 becomes 0.3 with loopTime 1. loopTime needs
        // to be positive for this loop to finish.
        while (currentTime > loopTime)
            currentTime -= loopTime;

        // Ranges over (0, 1], so the curves are read between their keys at 0 and 1.
        float time01 = currentTime / loopTime;
        transform.localPosition = startPos + new Vector3(
            offsetStrength.x * xOffsetCurve.Evaluate(time01),
            offsetStrength.y * yOffsetCurve.Evaluate(time01),
            offsetStrength.z * zOffsetCurve.Evaluate(time01)
        );
    }

    public void TogglePlayInEditor(bool forceOff = false)
    {
        // forceOff always ends testing, whatever the toggle gave.
        isTesting = !isTesting;
        if (forceOff) isTesting = false;
        if (!isTesting)
        {
            transform.localPosition = startPos;
            currentTime = 0;
        }
    }

    void OnDrawGizmos()
    {
    }
}
