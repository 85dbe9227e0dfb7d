/*
 * Opens the wildlands info panel with this object's unlock string when the player uses the primary
 * button on it.
 */
using UnityEngine;

public class WildlandsCone : MonoBehaviour, IInteractable
{
	public string unlock;

	public bool CanBeInteractedWith()
	{
		return true;
	}

	public void DetermineAction(PlayerInteraction i)
	{
		if (i.btnPress == 0)
		{
			i.completeAction += OpenInfo;
		}
	}

	private void OpenInfo(PlayerInteraction i)
	{
		ManagerSingleton<UIManager>.I().GetPanel<UI_WildlandsInfo>().Init(unlock);
	}

	public string[] FetchHeaders()
	{
		return new string[0];
	}
}
