using UnityEngine;

public class TippytopPickaxeSaleStand : MonoBehaviour, IInteractable
{
	public bool CanBeInteractedWith()
	{
		// Only offered while the event chain is still before boughtPickaxe, so the stand stops
		// responding once the pickaxe is owned.
		return EventChain_TippyTop.GetES() < EventChain_TippyTop.EventState.boughtPickaxe;
	}
	
	public string[] FetchHeaders()
	{
		return new string[0];
	}
	
	public void DetermineAction(PlayerInteraction i)
	{
		// Only button 0 queues the purchase; other buttons leave completeAction untouched.
		if(i.btnPress == 0)
		{
			i.completeAction += BuyPickAxe;
		}
	}
	
	void BuyPickAxe(PlayerInteraction i)
	{
		EventChain_TippyTop.instance.InteractedWithSalesStand(i);
	}
}
