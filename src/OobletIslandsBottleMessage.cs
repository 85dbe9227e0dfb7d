/*
 * A bottle that can always be interacted with; a primary-button interaction tells the islands
 * event chain that the bottle was obtained, then destroys it.
 */
using UnityEngine;

public class OobletIslandsBottleMessage:MonoBehaviour, IInteractable
{

	public void DetermineAction (PlayerInteraction i)
	{
		if (i.btnPress == 0)
		{
			i.completeAction += Look;
		}
	}

	void Look (PlayerInteraction i)
	{
		EventChain_OobletIslands.instance.ObtainBottle ();
		Destroy (gameObject);
	}

	public bool CanBeInteractedWith ()
	{
		return true;
	}

	public string[] FetchHeaders ()
	{
		return new string[]{};
	}
}
