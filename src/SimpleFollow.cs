/*
 * Moves this object smoothly toward a target plus an offset and keeps it facing the target; once
 * the target has existed and then becomes null, this object destroys itself.
 */
using UnityEngine;
using Prime31.ZestKit;

public class SimpleFollow : MonoBehaviour
{
    public Transform target;
    public Vector3 offset;
    bool hasBeenNotNull;

    /// <summary>
    /// Jumps straight to the follow position; it requires a target to be set.
    /// </summary>
    public void Snap()
    {
        transform.position = target.transform.position + offset;
    }

    public void Update()
    {
        if(target == null)
        {
            // A target that was never assigned only makes Update wait; destruction needs a target
            // that was set and is now gone.
            if(hasBeenNotNull)
            {
                Destroy(gameObject);
            }
            return;
        }

        hasBeenNotNull = true;

        // Example: at 60 fps the factor is about 0.17, so each frame closes roughly a sixth of the
        // remaining gap.
        transform.position = Vector3.Lerp(transform.position, target.transform.position + offset, Time.deltaTime * 10);        
        transform.LookAt(target.position);       
    }

    public void End()
    {
        Destroy(gameObject);
    }
}
