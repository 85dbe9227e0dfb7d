/*
 * Copies its performingWholeBodyGesture value onto the player when its animator state is entered
 * if OnEnter is true, otherwise when the state is exited.
 */
using UnityEngine;

public class ToolUseEnded : StateMachineBehaviour
{
    public bool OnEnter = true;
    public bool performingWholeBodyGesture = true;
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (OnEnter)
        {
            Player.instance.performingWholeBodyGesture = performingWholeBodyGesture;
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!OnEnter)
        {
            Player.instance.performingWholeBodyGesture = performingWholeBodyGesture;
        }
    }
}
