/*
 * Adds a rotation and position offset to a joint after animation has posed it each frame, blended
 * by Factor (1 = full offset, 0 = none). With lockToRotation, the local rotation is blended toward
 * rotOffset itself rather than toward the current rotation combined with the offset.
 */
using UnityEngine;

public class OffsetCharacterJoint : MonoBehaviour
{
    Transform _transform;

    public Vector3 rotOffset; 
    public Vector3 posOffset;

    public bool lockToRotation;

    public float Factor {
        get; set;
    }

    private void Awake() {

        Factor = 1;
        _transform = transform;
    }

    void LateUpdate()
    {
        if (!lockToRotation) {
            _transform.localRotation = Quaternion.Lerp(_transform.localRotation, _transform.localRotation * Quaternion.Euler(rotOffset), Factor);
        } else {
            _transform.localRotation = Quaternion.Lerp(_transform.localRotation, Quaternion.Euler(rotOffset), Factor);
        }

        // The offset is added to whatever the local position is at this point, so it stays fixed
        // only if something else resets the joint each frame.
        _transform.localPosition = Vector3.Lerp(_transform.localPosition, _transform.localPosition + posOffset, Factor);
    }
}
