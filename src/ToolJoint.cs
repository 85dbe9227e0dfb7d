using System.Collections;
using System.Collections.Generic;
using Prime31.ZestKit;
using UnityEngine;

public class ToolJoint : MonoBehaviour
{
	public Transform otherHand;
	public Transform ground;                                                                    // this is just so we can kinda tell which axis we are turning around
	public float smoothingValue;
	[System.NonSerialized]
	public Transform instancedTool;
	static ToolJoint toolJoint;

	HoldableItemProperties prop;
	public static bool disableToolForNow_forAnimationStuff = false;
	public float testWait, testWait2;

	public Vector3 targetLocalEuler, targetLocalPosition, testRot;

	public static ToolJoint Get()
	{
		if (!toolJoint) { toolJoint = FindObjectOfType<ToolJoint>(); }
		return toolJoint;
	}

	/// <summary>
	/// Cutscene toggle: true hides the tool and blocks ShowTool, false clears the block and
	/// rebuilds the tool.
	/// </summary>
	public static void Cutscene_NoTool_Static(bool toggle)
	{
		disableToolForNow_forAnimationStuff = toggle;
		if( !toggle ) Player.instance.GetComponentInChildren<ToolJoint>().ShowTool();
		else Player.instance.GetComponentInChildren<ToolJoint>().HideTool();
	}
	public void Cutscene_NoTool( bool toggle ) {
		Cutscene_NoTool_Static( toggle );
	}


	public void HideTool()
	{
		if( instancedTool != null )
		{
			Destroy( instancedTool.gameObject );
		}

	}

	/// <summary>
	/// True means no visual should be made: no properties, hold type none, or a prefab hold type
	/// with no prefab.
	/// </summary>
	public bool IgnoreProp( HoldableItemProperties prop )
	{
		if( prop == null ) return true;
		if( prop.holdType == HoldableItemProperties.HoldType.none ) return true;
		if( prop.holdType == HoldableItemProperties.HoldType.prefab && prop.prefab == null ) return true;
		return false;
	}

	string propName = "";
	public void ShowTool()
	{
			// Exits while a prop or cutscene has the tool disabled; DestroyIn or the cutscene
			// toggle calls this again afterward.
			if( disableToolForNow_forAnimationStuff ) return;
			prop = ManagerSingleton<InventoryManager>.I().GetCurrentHoldableItemProperties();

			if( IgnoreProp( prop ) )
			{
				propName = "";
				return;
			}

			// propName picks the per-frame aiming mode in Update; an empty value means no aiming.
			propName = prop.t;

			// first check if we already have a tool instance, and destroy it if we do (because we are going to make eww one)
			if( instancedTool != null )
			{
				Destroy( instancedTool.gameObject );
			}

			targetLocalEuler = prop.defaultRot;
			targetLocalPosition = prop.defaultPos;

			if( prop.holdType == HoldableItemProperties.HoldType.prefab )
			{
				// instantiate the new tool
				instancedTool = Instantiate( prop.prefab ).transform;
			}
			else
			{
				// Builds a mesh from the item and scales it so its bounds diagonal equals
				// meshScale. For example, a diagonal of 2 with meshScale 0.5 gives a scale of
				// 0.25. Scale is reset to one first so the measured bounds are unscaled.
				instancedTool = HelperMonkey.MakeItemMesh( ManagerSingleton<InventoryManager>.I().SelectedHotbarItem().template ).transform;
				instancedTool.localScale = Vector3.one;
				float biggestD = instancedTool.GetComponent<MeshRenderer>().bounds.size.magnitude;
				instancedTool.localScale = Vector3.one * (1f / biggestD) * prop.meshScale;
			}

			// reset the position and rotation of the new tool to be where it should be (under this joint)
			instancedTool.parent = transform;
			instancedTool.localEulerAngles = prop.defaultRot;
			instancedTool.localPosition = prop.defaultPos;
			if( prop.holdType == HoldableItemProperties.HoldType.prefab )
			{
				// Prefab tools keep their authored scale after reparenting, while mesh tools keep
				// the normalized scale set above.
				instancedTool.localScale = prop.prefab.transform.localScale;
			}

			// showToolRoutine is started by name, so it must match a coroutine method on this
			// class.
			if( prop.showToolRoutine != "" )
			{
				StartCoroutine(prop.showToolRoutine);
			}
	}

	private void Start()
	{
		ShowTool();                                            // instantiate the right prop for the current hotbar item
	}

	string GetRoutine()                                 // decides what routine name should be applied for this item, based on the item's props
	{
		InventoryCell cell = ManagerSingleton<InventoryManager>.I().SelectedHotbarItem();
		// The watering can fails below a level of 10; otherwise the item's own routine name is
		// used.
		if( cell.IsEmpty()) return "";
		if( cell.ItemTagged( ItemTag.wateringCan ) )
		{
			if( ManagerSingleton<InventoryManager>.I().GetWateringCanLevel() < 10)
			{
				return "WateringCanFail";
			}
			else
			{
				return "WateringCan";
			}
		}

		return ManagerSingleton<InventoryManager>.I().GetCurrentHoldableItemProperties().routineName;
	}

	public void OverrideParticleProperties( float amount, float duration, float delay )
	{
		if( instancedTool == null ) return;
		ParticleSystem pSystem = instancedTool.GetComponentInChildren<ParticleSystem>();
		// Settings are only overridden while the system is stopped, since duration cannot be
		// changed on a playing system.
		if( pSystem.isPlaying ) return;
		ParticleSystem.EmissionModule emi = pSystem.emission;
		emi.rateOverTime = amount;
		ParticleSystem.MainModule main = pSystem.main;
		main.duration = duration;
		main.startDelay = delay;
	}

	public void UseTool( GameObject target )
	{
		HoldableItemProperties itemProps = ManagerSingleton<InventoryManager>.I().GetCurrentHoldableItemProperties();        // get the prop for the tool we are currently sat holding
		if( itemProps == null ) return;

		string routine = GetRoutine();                                                                      // figure out what routine we are supposed to do with this item
		if( routine != "" )
		{
			if( routine == "UseHoe" )																	// if we have it, then do the ones for the hoe
			{
				// The hoe spawns its effect at the target position; target must be non-null for
				// this routine.
				StartCoroutine( SpawnParticle( itemProps.particleEffect, target.transform.position, itemProps.particleEffect.transform.rotation, 0f ) );
				if( instancedTool != null ) instancedTool.transform.Find( "spray" ).GetComponent<ParticleSystem>().Play();
			}
			if( routine == "WateringCan" ) {
				OverrideParticleProperties(JobLibrary.WCP().particleAmount, JobLibrary.WCP().particleDuration, JobLibrary.WCP().particleDelay);
				if( instancedTool != null ) instancedTool.transform.Find( "spray" ).GetComponent<ParticleSystem>().Play();
			}
			if( routine == "WateringCanFail" && instancedTool != null ) {
				instancedTool.transform.Find( "justDrizzle" ).GetComponent<ParticleSystem>().Play();
				StartCoroutine(RotateWateringCan( instancedTool.transform ));

			}


		}

	}

	/// <summary>
	/// While true, Update skips aiming so the tween's rotation is not overwritten.
	/// </summary>
	bool animating = false;
	
	
	IEnumerator RotateWateringCan(Transform wateringCan) {
		if (!wateringCan) { yield break; }

		animating = true;

		var originalRot = wateringCan.localRotation;
		// Tilts 0.5 s out, holds, then returns to the saved rotation; each wait of 1 s covers a
		// 0.5 s tween plus a pause.
		var newRot = wateringCan.localRotation * Quaternion.Euler( GraphicsLibrary.Get().testRotForWC );

		wateringCan.ZKlocalRotationTo(newRot, 0.5f).start();
		yield return new WaitForSeconds(1f);
		
		wateringCan.ZKlocalRotationTo(originalRot, 0.5f).start();
		yield return new WaitForSeconds(1f);

		animating = false;
	}

	IEnumerator SpawnParticle( GameObject prefab, Transform hook, float delay )
	{
		yield return new WaitForSeconds(delay);
		GameObject particleObject = Instantiate(prefab, hook.position, hook.rotation);
		particleObject.transform.parent = hook;
	}

	IEnumerator SpawnParticle( GameObject prefab, Vector3 position, Quaternion rotation, float delay )
	{
		yield return new WaitForSeconds(delay);
		Instantiate(prefab, position, rotation);
	}

	void Update()
	{
		if (animating) { return; }

		if (!instancedTool) { return; }
		if (!otherHand) { return; }

		// Aiming runs every frame after the animation and overrides the joint's local rotation for
		// these modes.
		if ( propName == "hoe" ) { instancedTool.transform.LookAt(otherHand); }
		if ( propName == "lookUp" )
		{
			instancedTool.transform.LookAt(Vector3.up);
			instancedTool.rotation *= Quaternion.Euler( testRot );                                     // always do as a final step
			// Places the tool midway between both hands, then adds the item's offset.
			instancedTool.position = Vector3.Lerp( transform.position, otherHand.position, 0.5f );
			instancedTool.position += prop.holdPoseOffset;
		}
		if ( propName == "lookUp2" ) {
			instancedTool.transform.LookAt(Vector3.up);
			instancedTool.rotation *= Quaternion.Euler( testRot );                                     // always do as a final step
		}

		if ( propName == "matchRot" )
		{
			instancedTool.transform.rotation = Player.instance.transform.rotation;
		}
	}
}
