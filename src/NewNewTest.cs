/*
 * Oscillates this transform's local rotation or local position from a single value, val. val is
 * either a sine of time or a sample of an AnimationCurve over a repeating 0–1 window. It is scaled
 * per enabled axis and by Factor, then applied in Update or in LateUpdate, chosen by lateUpdate.
 * TweenAmp animates amplitude by running a linear ZestKit position tween on a helper transform and
 * copying its x each frame.
 */
using UnityEngine;
using System.Collections;
using Prime31.ZestKit;

public class NewNewTest : MonoBehaviour {
    public enum Mode
    {
        rotation,
        position
    }

    public bool useUnscaledTime;

    public float val;
    public float time;
    public float amplitude = 1;
    public float ySpeed = 1;

    public float xMultiplier;
    public float yMultiplier;
    public float zMultiplier;
    public bool x;
    public bool y;
    public bool z;

    public float offset2;
    /// <summary>
    /// If set, Start picks a phase shift in [-0.3, 0.3] seconds for the sine path so copies do not
    /// move in lockstep. The curve path ignores it.
    /// </summary>
    public bool doRandomize = true;
    public bool lateUpdate;

    public Mode mode;

    public AnimationCurve curveIfApplicable;
    public bool useCurve;

    /// <summary>
    /// Extra scale on the whole result, starting at 1; set to 0 to freeze the motion at offset.
    /// </summary>
    public float Factor { get; set; }

    Transform _transform;

    public bool offsetFromOriginalRotation;
    Quaternion defaultRotation;

    void Awake()
    {
        Factor = 1;
        _transform = transform;
    }

    void Start()
    {
        if (doRandomize)
            offset2 = Random.Range(-0.3f, 0.3f);

        // Rest rotation captured once in Start, used when offsetFromOriginalRotation is set.
        defaultRotation = _transform.localRotation;
    }

    void Do()
    {
        if (useCurve)
        {
            // For example, Timey 7.3 with ySpeed 0.5 gives 3.65, which wraps to 0.65 on the curve.
            time = Timey() * ySpeed % 1;
            val = curveIfApplicable.Evaluate(time) * amplitude;
        }
        else
            val = amplitude * Mathf.Sin(ySpeed *( Timey() + offset2));

        if (mode == Mode.rotation)
        {
            if (offsetFromOriginalRotation)
                _transform.localRotation = defaultRotation * Quaternion.Euler(GetAngle());
            else
                _transform.localRotation = Quaternion.Euler(GetAngle());

            // The fixed offset is composed after the oscillation in both rotation branches.
            _transform.localRotation *= Quaternion.Euler(offset);
        }
        else
        {
            // Adds the displacement to whatever position the transform has each frame instead of
            // replacing it.
            if (lateUpdate)
                _transform.localPosition += GetAngle() + offset;
            else
                _transform.localPosition = GetAngle() + offset;
        }
    }

    public void         LateUpdate()
    {
        if (!lateUpdate)
            return;

        Do();
    }

    public void TweenAmp(float from, float to, float time)
    {
        StartCoroutine(TweenAmp_R(from, to, time));
    }

    Transform tweenHelp;
    public IEnumerator TweenAmp_R(float from, float to, float time)
    {
        if(tweenHelp == null)
            tweenHelp = (new GameObject()).transform;
        
        tweenHelp.StopOn(false);
        tweenHelp.position = new Vector3(from, 0, 0);

        // The tween is unaffected by time scale, so amplitude can change while the game is paused.
        ITween<Vector3> ittt = tweenHelp.ZKpositionTo(new Vector3(to, 0, 0), time).setIsTimeScaleIndependent().setEaseType(EaseType.Linear);
        ittt.start();

        while (ittt.isRunning())
        {
            // The helper's x coordinate carries the tweened amplitude from from to to.
            amplitude = tweenHelp.position.x;
            yield return null;
        }
    }

    public void     Update()
    {
        if (lateUpdate)
            return;

        Do();
    }

    /// <summary>
    /// Also used as the position displacement in position mode.
    /// </summary>
    Vector3 GetAngle()
    {
        return
            new Vector3(
            x ? val * xMultiplier : 0,
            y ? val * yMultiplier : 0,
            z ? val * zMultiplier : 0
            ) * Factor;
    }

    float Timey()
    {
        if (!useUnscaledTime)
            return Time.time;

        return Time.unscaledTime;
    }


    public Vector3 offset;
}
