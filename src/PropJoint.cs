using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// for propping the player's hand up with objects
// mesh
// destroyTime
// scale
// hideInteractableInWorld
public class PropJoint : MonoBehaviour
{
	public Transform rightHand;                 // The player's right hand so we know where to hook things to
	public Transform leftHand;                  // The player's left hand

	GameObject rendered;

	PlayerInteraction i;

	static PropJoint propJoint;

	/// <summary>
	/// Caches the first PropJoint found in the scene. The lookup runs again after the cached one is
	/// destroyed.
	/// </summary>
	public static PropJoint Get()
	{
		if (!propJoint) { propJoint = FindObjectOfType<PropJoint>(); }
		return propJoint;
	}

	/// <summary>
	/// Only one prop is shown at a time. A previous prop's hidden world object is revealed and its
	/// mesh destroyed before the new one is made.
	/// </summary>
	public void RenderThis( Mesh mesh, float destroyTime, float scale, bool hideInteractableInWorld )
	{
		PlayerInteraction thisinter = Player.instance.Interaction();

		if (i != null)
		{
			i.target.PropAnimation_Reveal();
			i = null;
		}

		if (rendered != null)
		{
			Destroy(rendered);
			rendered = null;
		}

		i = thisinter;
		Instantiate(GraphicsLibrary.Get().getPoof, transform.position, Quaternion.identity);
		rendered = HelperMonkey.MakeMesh(mesh, null);
		rendered.transform.localScale = Vector3.one * scale;
		rendered.gameObject.name = "RENDERED BY PROP JOINT";
		rendered.transform.SetParent( transform, false);

		// Stopping all coroutines cancels a pending DestroyIn or hide routine from an earlier
		// prop, so it cannot remove this one early. The revealing at the top of this method makes
		// up for the cancelled reveal.
		StopAllCoroutines();
		StartCoroutine(DestroyIn(destroyTime));
		if (hideInteractableInWorld)
		{
			StartCoroutine(HideInteractableInWorld_Routine(destroyTime));
		}
	}

	IEnumerator DestroyIn(float t)                                                                  // destroyes the propped object
	{

		// Sets the flag before HideTool so ShowTool and the layer controller ignore the held item
		// while the prop is shown. The flag is cleared before ShowTool, because ShowTool returns
		// early while it is set.
		ToolJoint.disableToolForNow_forAnimationStuff = true;
		ToolJoint.Get().HideTool();
		yield return new WaitForSeconds(t);
		Destroy( rendered );
		ToolJoint.disableToolForNow_forAnimationStuff = false;
		ToolJoint.Get().ShowTool();
	}
    
	IEnumerator HideInteractableInWorld_Routine( float time )                                      // hides the actual in world version of the propped object
	{
		// Uses the interaction captured in RenderThis; i.target must be non-null here.
		i.target.PropAnimation_Hide();
		yield return new WaitForSeconds(time);
		i.target.PropAnimation_Reveal();

	}
}
