/*
 * Each frame, picks an arm hold pose from the selected hotbar item and sets target weights for
 * animator layers 1 and 2. It also swaps that item's hold clip into the player's override
 * controller. It then eases every tracked layer's weight toward its target. Pose -1 (tool
 * disabled, no item, or empty cell) zeros both layers, 0 drives layer 1 and 1 drives layer 2.
 * Layer contexts are created on their first SetWeights call and kept in a list that Update reads.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerLayerController : MonoBehaviour
{
	public Animator animator;
	public float transitionSpeed;
	public float bothArmsWeight;
	public float oneArmWeight;

	private List<WeightChangeContext> mLayerWeightContexts = new List<WeightChangeContext>();

	private void Update()
	{
		// Stays -1 when the tool is disabled or the cell is empty; an index other than -1, 0 or 1
		// leaves the previous targets and clip in place.
		int holdPoseIndex = -1;
		InventoryCell currentItem = null;

		if( !ToolJoint.disableToolForNow_forAnimationStuff )
		{
			currentItem = ManagerSingleton<InventoryManager>.I().SelectedHotbarItem();
		}
		if( currentItem != null && currentItem.template != null && !currentItem.IsEmpty() )
		{
			holdPoseIndex = currentItem.template.Holdable.holdPoseIndex;
		}

		if( holdPoseIndex == -1 )
		{
			ArmWeights( 0f, 0f );
			SetClip( null );
		}
		if( holdPoseIndex == 0 )
		{
			ArmWeights( 1f, 0f );
			SetClip( currentItem.template.Holdable.clip );
		}
		if( holdPoseIndex == 1 )
		{
			ArmWeights( 0f, 1f );
			SetClip( currentItem.template.Holdable.clip );
		}

		for( int i = 0; i < mLayerWeightContexts.Count; i++ )
		{
			WeightChangeContext context = mLayerWeightContexts[i];
			// With current 0, target 1 and a factor of 0.1, the weight goes 0.1, then 0.19,
			// nearing the target without reaching it; a factor above 1 snaps it to the target.
			context.currentWeight = Mathf.Lerp( context.currentWeight, context.targetWeight, Time.deltaTime * transitionSpeed );
			animator.SetLayerWeight( context.layer, context.currentWeight );
		}
	}

	private AnimationClip curclip;
	private void SetClip( AnimationClip clip )
	{
		// Skips reassigning the same clip, null included, so clearing runs once per change.
		if( curclip == clip ) return;
		OverrideController()["holdingWateringCan"] = clip;
		OverrideController()["humanoid_holdingTool2"] = clip;
		curclip = clip;
	}

	private void ArmWeights( float bothArms, float oneArm )
	{
		SetWeights( 1, bothArms );
		SetWeights( 2, oneArm );
	}

	public void SetWeights( int layer, float targetWeight )
	{
		WeightChangeContext context = GetWeightContext( layer );
		if( context == null )
		{
			// A new context starts with currentWeight 0, so a new layer fades in from zero.
			mLayerWeightContexts.Add( new WeightChangeContext( layer, targetWeight ) );
			return;
		}

		context.targetWeight = targetWeight;
	}

	private WeightChangeContext GetWeightContext( int layer )
	{
		for( int i = 0; i < mLayerWeightContexts.Count; i++ )
		{
			if( mLayerWeightContexts[i].layer == layer )
			{
				return mLayerWeightContexts[i];
			}
		}

		return null;
	}

	AnimatorOverrideController OverrideController()
	{
		return Player.instance.PA().OverrideController();
	}

	private class WeightChangeContext
	{
		public int layer;
		public float targetWeight;
		public float currentWeight;

		public WeightChangeContext( int layer, float targetWeight )
		{
			this.layer = layer;
			this.targetWeight = targetWeight;
		}
	}

	public void ActivateProp()
	{
	}

	public void CastRod()
	{
		FishingRod rod = GetComponentInChildren<FishingRod>();
		Pickaxe pi = GetComponentInChildren<Pickaxe>();

		if( rod != null )
		{
			rod.CastOut();
		}

		if( pi != null )
		{
			pi.Clonk();
		}
	}

	public void Pickaxe_Hit() {
		Pickaxe pi = GetComponentInChildren<Pickaxe>();
		if( pi != null )
		{
			pi.Hit();
		}
	}
}
