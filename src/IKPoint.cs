/*
 * Points the Animator's right hand at a target through IK. The hand's position goes to the target,
 * and its rotation comes from the forearm bone turned -90 degrees about x. With no target, the IK
 * weights drop to zero and animation takes over again. OnAnimatorIK runs only when the Animator
 * layer has IK Pass enabled.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]

public class IKPoint : MonoBehaviour {
	protected Animator animator;
	public Transform pointAt;

	void Start() {
		animator = GetComponent<Animator>();
	}
	void OnAnimatorIK() {
		if (animator) {
			if (pointAt != null)
			{
				animator.SetIKPositionWeight(AvatarIKGoal.RightHand, 1);
				animator.SetIKRotationWeight(AvatarIKGoal.RightHand, 1);  

				animator.SetIKPosition(AvatarIKGoal.RightHand, pointAt.position);

				animator.SetIKRotation(AvatarIKGoal.RightHand, RightForearm().rotation * Quaternion.Euler(-90, 0, 0));
			} else {
				animator.SetIKPositionWeight(AvatarIKGoal.RightHand, 0);
				animator.SetIKRotationWeight(AvatarIKGoal.RightHand, 0); 
			}        
		}
	}

	Transform RightForearm () {
		// Looks the forearm up by its full bone path on every IK pass, so the rig must keep these
		// exact names.
		return transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm");
	}
}
