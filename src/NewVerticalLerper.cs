/*
 * Smooths the vertical movement of a hips transform. Each LateUpdate a follower value eases toward
 * this object's height, and the hips are shifted by the gap between the eased and actual heights,
 * so sudden steps are blended in over several frames. UpdateImmediately snaps the hips and the
 * follower to the current height.
 */
using UnityEngine;

public class NewVerticalLerper : MonoBehaviour
{
    private Transform test;


    private float lerpedVerticalPosition;
    public Transform hips;

    private float lerpRate = 10;

    Transform _transform;

    private void Awake() {
        _transform = transform;
    }

    void Start()
    {
        // A new empty GameObject that is placed at the eased height each frame; LateUpdate does
        // nothing until Start has created it.
        test = new GameObject().transform;
        lerpedVerticalPosition = _transform.position.y;
    }

    private void LateUpdate()
    {
        if(!test) {
            return;
        }

        // With lerpRate 10 at 60 fps, each frame closes about 1/6 of the gap: after a 0.6 step up,
        // the lag is 0.5 one frame later. When rising, diff is negative, so the hips are lowered
        // by the lag.
        lerpedVerticalPosition = Mathf.Lerp(lerpedVerticalPosition, _transform.position.y, Time.deltaTime * lerpRate);
        float diff = lerpedVerticalPosition - _transform.position.y;
        test.transform.position = new Vector3(_transform.position.x, lerpedVerticalPosition, _transform.position.z);
        hips.position = new Vector3(hips.position.x, hips.position.y + diff, hips.position.z);
    }

    public void UpdateImmediately() {
        Vector3 newPos = hips.position;
        newPos.y = _transform.position.y;
        hips.position = newPos;
        lerpedVerticalPosition = newPos.y;
    }
}
