/*
 * Writes a weighted random id into an integer animator parameter. This happens on state machine
 * entry, or on state entry when mOnStateEnter is set. Each transition's probability is added as a
 * weight to a static IndexSampler, and the index read back from Result selects the id.
 */
using UnityEngine;

/// <summary>
/// Randomly selects a number and intAnimProperty
/// </summary>
public class SMB_ProbabilityNumber : StateMachineBehaviour
{
    [System.Serializable]
    public class Transition
    {
        public float probability;
        [Tooltip("Less than 0 numbers can be used to not transition")]
        public int id;
    }

    [Tooltip("If true activates OnStateEnter. If fales activates OnStateMachineEnter")]
    public bool mOnStateEnter = false;
    [SerializeField]
    private Transition[] transitions;
    [SerializeField]
    private string intAnimProperty;

    /// <summary>
    /// Static, so every instance shares one sampler.
    /// </summary>
    private static IndexSampler sampler = new IndexSampler();
    override public void OnStateMachineEnter(Animator animator, int stateMachinePathHash, UnityEngine.Animations.AnimatorControllerPlayable controller)
    {
        base.OnStateMachineEnter(animator, stateMachinePathHash, controller);
        // Only one of the two callbacks picks, so each entry yields one id.
        if (mOnStateEnter) { return; }
        PickID(animator);
    }

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);
        if (!mOnStateEnter) { return; }
        PickID(animator);
    }

    private void PickID(Animator animator)
    {
        if (sampler == null) { sampler = new IndexSampler(); }
        else
        {
            // Clears weights left by any earlier pick so that only this behaviour's transitions
            // are sampled.
            sampler.ClearAll();
        }

        //sample the transition
        for (int i = 0; i < transitions.Length; i++)
        {
            sampler.AddWeightedIndex(i, transitions[i].probability);
        }
        int index = sampler.Result;

        int id = transitions[index].id;
        // Per the tooltip, a negative id leaves the controller's transitions untaken.
        animator.SetInteger(intAnimProperty, id);
    }
}
