/*
 * Makes a bone lag and swing like a loose spine. Update moves a hidden lag point toward the
 * transform with a damped spring. LateUpdate aims a sibling helper at that point and blends the
 * transform's local rotation toward the helper's. Restart resets the spring after the mesh
 * reorients.
 */
using UnityEngine;

public class FloppySpine : MonoBehaviour
{
    public bool switchDeltaTimeMode = true;
    public float floppyAmt = 1f;
    public float acceleration = 1;
    public float attentuation = 0.8f;
    public float yOffset = -0.6f;
    public float maxDist = 3;
    public Vector3 rotationOffset = new Vector3(-90f, 90, 90);
    public bool freezeX, freezeY, freezeZ;
    Vector3 _velocity;
    Transform helper, _transform;
    Vector3 laggedPos;

    /// <summary>
    /// This has to stay constantly up to date.
    /// </summary>
    Transform laggedTransform
    {
        get {
            if(mLaggedTransform == null)
            {
                mLaggedTransform = new GameObject("floppyLag").transform;
                mLaggedTransform.position = _transform.position;
            }
            return mLaggedTransform;
        }
    }

    float lastUpdateTime;
    Vector3 originalRotation;
    Transform mLaggedTransform;

    void Awake()
    {
        _transform = transform;
    }

    void Start()
    {
        originalRotation = _transform.localRotation.eulerAngles;
        helper = new GameObject("floppyHelper").transform;
        helper.parent = _transform.parent;
    }

    /// <summary>
    /// Good to call on same frame after your mesh reorients on something.
    /// </summary>
    public void Restart()
    {
        _velocity = Vector3.zero;
        if(laggedTransform != null)
        {
            var pos = _transform.position;
            pos.y -= yOffset;
            laggedTransform.position = pos;
        }    
    }

    void Update()
    {
        var unscaled = Time.unscaledTime;
        // A frame gap over one second counts as zero, so a long pause does not fling the spring.
        var dt = unscaled - lastUpdateTime;
        if (dt > 1)
        {
            dt = 0;
        }
        lastUpdateTime = unscaled;

        // switchDeltaTimeMode picks whether dt scales the pull or the step; an attentuation below
        // 1 damps the velocity each frame.
        Vector3 direction = (_transform.position - laggedTransform.position) * (switchDeltaTimeMode ? dt : 1);
        _velocity += acceleration * direction;
        _velocity *= attentuation;

        


        laggedPos = laggedTransform.position + _velocity * (switchDeltaTimeMode ? 1 : dt);
        var flat = _transform.position;
        flat.y = 0;
        var flat1 = laggedPos;
        flat1.y = 0;

        // If the lag point drifts more than maxDist horizontally (compared squared, so 3 gives 9),
        // it snaps back onto the transform with zero velocity.
        if ((flat - flat1).sqrMagnitude > maxDist * maxDist)
        {
            _velocity = Vector3.zero;
            var nopos = _transform.position;
            laggedPos = nopos;
        }
        // The lag point sits yOffset below the transform; the default -0.6 puts it 0.6 above.
        laggedPos.y = _transform.position.y - yOffset;
        laggedTransform.position = laggedPos;
        helper.transform.position = _transform.position;

    }

    /// <summary>
    /// Indexes 0–5 into forward, up, right and their negatives, used as the LookAt up vector; any
    /// other value throws.
    /// </summary>
    public int dir;
    Vector3 Dir()
    {
        return new Vector3[]
        {
            _transform.forward,
            _transform.up,
            _transform.right,
            -_transform.forward,
            -_transform.up,
            -_transform.right
        }[dir];
    }

    void LateUpdate()
    {
        helper.LookAt(laggedTransform, Dir());
        helper.localRotation *= Quaternion.Euler(rotationOffset);
        // Frozen axes are reset to the local angles captured in Start. A floppyAmt of 1 copies the
        // helper's rotation outright, while smaller values blend part way each frame.
        var f = helper.localRotation.eulerAngles;
        if (freezeX)
        {
            f.x = originalRotation.x;
        }
        if (freezeY)
        {
            f.y = originalRotation.y;
        }
        if (freezeZ)
        {
            f.z = originalRotation.z;
        }
        helper.localRotation = Quaternion.Euler(f);
        _transform.localRotation = Quaternion.Lerp(_transform.localRotation, helper.localRotation, floppyAmt);
    }
}
