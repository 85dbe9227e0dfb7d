/*
 * Oscillates this object's position along a sine of game time or unscaled time around `offset`,
 * with each axis turned on separately and given its own multiplier.
 */
using UnityEngine;

public class SinPositionAnimator : MonoBehaviour
{
    public float amplitude = 1;
    public Vector3 offset;
    public float t;
    public bool local;
    public float ySpeed = 1;
    public bool unscaledTime;
    public float xMultiplier;
    public float yMultiplier;
    public float zMultiplier;
    public bool x;
    public bool y;
    public bool z;
    // Update is called once per frame
    void Update()
    {
        // Example: amplitude 1, ySpeed 1 and a time of π/2 give t = 1; with y on and yMultiplier 2
        // the position is offset + (0, 2, 0).
        t = amplitude * Mathf.Sin(ySpeed * ((unscaledTime) ? Time.unscaledTime : Time.time));
        // The position is overwritten every frame, so any other movement of this transform is
        // replaced.
        if(local)
        {
            transform.localPosition = offset + GetPosition();
        }
        else
        {
            transform.position = offset + GetPosition();
        }
    }

    Vector3 GetPosition()
    {
        // The multipliers default to 0, so an enabled axis with no multiplier stays at its offset.
        return new Vector3(x ? t * xMultiplier : 0, y ? t * yMultiplier : 0, z ? t * zMultiplier : 0);
    }
}
