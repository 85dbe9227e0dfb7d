/*
 * Makes this object follow its parent's x and z at once, and its height with a smoothed lag plus
 * oofset. The local x and z it had before the update are kept.
 */
using UnityEngine;

public class VerticalLerper : MonoBehaviour
{
	public float lerpRate = 3f;
	private Vector3 trackedRootPosition;
	private float lerpedVerticalPosition;
	public float oofset;

	void Start ()
	{
		lerpedVerticalPosition = transform.parent.position.y;
	}

	void LateUpdate ()
	{
		Vector3 oldPosition = transform.localPosition;
		trackedRootPosition = transform.parent.position;
		// The ease fraction per frame is deltaTime times lerpRate; at 60 fps with a rate of 3 it
		// closes 5% of the gap.
		lerpedVerticalPosition = Mathf.Lerp (lerpedVerticalPosition, trackedRootPosition.y, Time.deltaTime * lerpRate);
		transform.position = new Vector3 (trackedRootPosition.x, lerpedVerticalPosition + oofset, trackedRootPosition.z);
		// Local x and z are restored, so only the smoothed height comes from the world position
		// set above.
		transform.localPosition = new Vector3 (oldPosition.x, transform.localPosition.y, oldPosition.z);
	}
}
