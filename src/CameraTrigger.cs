/*
 * Switches the shared camera to this component's setting each time the linked trigger fires.
 */
using UnityEngine;

public class CameraTrigger : MonoBehaviour {
	public CameraSetting cs;
	public GenericTrigger trigger;

	void Start () {
		trigger.triggerAction += Trigger;
	}

	void Trigger () {
		CameraLerp.instance.SwitchState(cs);
	}

}
