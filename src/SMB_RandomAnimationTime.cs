/*
 * Restarts the layer's next state at a random normalized time, either on state enter or, when
 * triggerOnStateEnter is false, on state exit.
 */
using UnityEngine;
using UnityEngine.Animations;

public class SMB_RandomAnimationTime : StateMachineBehaviour
{
	public bool triggerOnStateEnter;

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, AnimatorControllerPlayable controller)
	{
		// A normalized time of 0.5 starts the clip halfway through.
		if (triggerOnStateEnter) controller.Play(controller.GetNextAnimatorStateInfo(layerIndex).fullPathHash, layerIndex, Random.Range(0f, 1f));
		base.OnStateEnter(animator, stateInfo, layerIndex);
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, AnimatorControllerPlayable controller)
	{
		if (!triggerOnStateEnter)
			controller.Play(controller.GetNextAnimatorStateInfo(layerIndex).fullPathHash, layerIndex, Random.Range(0f, 1f));

		base.OnStateExit(animator, stateInfo, layerIndex, controller);
	}
}
