/*
 * On state machine entry, sets an integer parameter to a random choice.
 */
using UnityEngine;

public class SMB_RandomNumber : StateMachineBehaviour
{
    [SerializeField]
	private int maxChoices;

    [SerializeField]
    private string intAnimProperty;

	override public void OnStateMachineEnter(Animator animator, int stateMachinePathHash, UnityEngine.Animations.AnimatorControllerPlayable controller)
	{
        base.OnStateMachineEnter(animator, stateMachinePathHash, controller);
        // The integer Random.Range excludes its maximum, so maxChoices 3 yields 0, 1 or 2.
        animator.SetInteger(intAnimProperty, Random.Range(0, maxChoices));
	}
}
