/*
 * Eases Animator layer weights toward target values over time. SetWeights records a target per
 * layer index, adding an entry the first time a layer is seen. Update then moves every recorded
 * layer's current weight toward its target each frame and applies it to the Animator found on this
 * object or a parent. Entries are never removed, so a registered layer keeps being driven.
 */
using System.Collections.Generic;
using UnityEngine;

public class NPCLayerController : MonoBehaviour
{
    private Animator animator;
    public float transitionSpeed = 1f;
    public float bothArmsWeight;
    public float oneArmWeight;
    private List<WeightChangeContext> mLayerWeightContexts = new List<WeightChangeContext>();
    private void Awake()
    {
        animator = gameObject.GetComponentInParent<Animator>();
    }
    private void Update()
    {
        for (int i = 0; i < mLayerWeightContexts.Count; i++)
        {
            WeightChangeContext context = mLayerWeightContexts[i];
            // Lerping by deltaTime times speed closes a fixed share of the remaining gap each
            // frame, e.g. at speed 1 and 60 fps about 1/60 of it, so the weight approaches the
            // target without landing on it exactly, unless deltaTime times speed reaches 1, which
            // snaps it.
            context.currentWeight = Mathf.Lerp(context.currentWeight, context.targetWeight, Time.deltaTime * transitionSpeed);
            animator.SetLayerWeight(context.layer, context.currentWeight);
        }
    }
    public void SetWeights(int layer, float targetWeight)
    {
        WeightChangeContext context = GetWeightContext(layer);
        if (context == null)
        {
            mLayerWeightContexts.Add(new WeightChangeContext(layer, targetWeight));
        }
        else
        {
            context.targetWeight = targetWeight;
        }
    }
    private WeightChangeContext GetWeightContext(int layer)
    {
        for (int i = 0; i < mLayerWeightContexts.Count; i++)
        {
            if (mLayerWeightContexts[i].layer == layer)
            {
                return mLayerWeightContexts[i];
            }
        }
        return null;
    }
    private class WeightChangeContext
    {
        public int layer;
        public float targetWeight;
        public float currentWeight;
        /// <summary>
        /// currentWeight starts at 0, so a newly registered layer always fades in from zero
        /// whatever weight the Animator had before.
        /// </summary>
        public WeightChangeContext(int layer, float targetWeight)
        {
            this.layer = layer;
            this.targetWeight = targetWeight;
        }
    }
}
