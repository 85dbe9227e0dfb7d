/*
 * Opens the sparkle-spending panel when the player uses the well from day 1 onward, standing
 * within a distance range of 0 to 5.
 */
using UnityEngine;

public class WishyWellInteractor : MonoBehaviour, IInteractable, IStandHelper
{
	public bool CanBeInteractedWith()
	{
		// Wait until after the 0th day to let the player use this.
		return WishiesAvailable();
	}

	/// <summary>
	/// Public and static, so availability can be checked without a well instance.
	/// </summary>
	public static bool WishiesAvailable()
	{
		return ServiceSingleton<GameManager>.I().day >= 1;
	}

	public void DetermineAction(PlayerInteraction i)
	{
		if (i.btnPress == 0)
		{
			i.completeAction += OpenSparkleSpend;
		}
	}

	private void OpenSparkleSpend(PlayerInteraction i)
	{
		ManagerSingleton<UIManager>.I().GetPanel<UI_SparkleSpend>().Init();
	}

	public string[] FetchHeaders()
	{
		return new string[0];
	}

	public NumberLibrary.MinMax GetStandDistance()
	{
		return new NumberLibrary.MinMax(0f, 5f);
	}

	public PlayerInteraction.StandRequirement GetStandRequirement()
	{
		return PlayerInteraction.StandRequirement.range;
	}
}
