/*
 * Turns this object every frame to face the player character, easing its aim point toward the
 * player plus an offset.
 */
using UnityEngine;
using Rewired;

public class LookAtPlayerCharacter : MonoBehaviour
{
    public float updateSpeed = 1;
    public Vector3 rotationOffset;
    public Vector3 posOffset;
    Vector3 target;

    void OnEnable()
    {
        target = transform.position + transform.forward;
    }

    void Update()
    {
        if(!Player.HasInstance){ return; } //return if player character hasnt been created yet!
        // The lerp factor scales with frame time, so a higher updateSpeed catches up faster.
        target = Vector3.Lerp(target, Player.instance.transform.position + posOffset, updateSpeed * Time.deltaTime);
        transform.LookAt(target);
        transform.rotation *= Quaternion.Euler(rotationOffset);
        
    }

}
