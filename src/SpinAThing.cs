/*
 * Spins its transform every frame by speed degrees per second around each enabled axis.
 */
using UnityEngine;

public class SpinAThing : MonoBehaviour
{
    public float speed = 5.0f;
    public bool y = true;
    public bool x;
    public bool z;
    /// <summary>
    /// True rotates around the object's own axes through Transform.Rotate; false adds to the
    /// world-space euler angles.
    /// </summary>
    public bool local = true;
    /// <summary>
    /// True uses Time.deltaTime, so the spin slows or stops with Time.timeScale; false uses
    /// unscaled time and ignores it.
    /// </summary>
    public bool useScaledTime;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (local)
        {
            // With several axes enabled, each is applied in turn: y, then x, then z. At speed 5
            // and 60 fps, each axis turns about 0.083 degrees per frame.
            if (y) { transform.Rotate(Vector3.up * ((useScaledTime ? Time.deltaTime : Time.unscaledDeltaTime) * speed)); }
            if (x) { transform.Rotate(Vector3.right * ((useScaledTime ? Time.deltaTime : Time.unscaledDeltaTime) * speed)); }
            if (z) { transform.Rotate(Vector3.forward * ((useScaledTime ? Time.deltaTime : Time.unscaledDeltaTime) * speed)); }
        }
        else
        {
            if (y) { transform.eulerAngles += Vector3.up * ((useScaledTime ? Time.deltaTime : Time.unscaledDeltaTime) * speed); }
            if (x) { transform.eulerAngles += Vector3.right * ((useScaledTime ? Time.deltaTime : Time.unscaledDeltaTime) * speed); }
            if (z) { transform.eulerAngles += Vector3.forward * ((useScaledTime ? Time.deltaTime : Time.unscaledDeltaTime) * speed); }
        }
    }
}
