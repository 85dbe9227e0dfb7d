/*
 * Gives the player the crafting recipe taken from EventLibrary, once. At load it removes itself if
 * that recipe is already unlocked. Otherwise a primary-button interaction shows the recipe panel,
 * unlocks the recipe and destroys the pickup.
 */
using UnityEngine;

public class BeeBunRecipePickup : MonoBehaviour, IInteractable
{
	private CraftingRecipe recipe;

	void Awake ()
	{
		recipe = EventLibrary.Get ().bungleMine_beebunRecipe;
		if (ManagerSingleton<InventoryManager>.I ().unlockedRecipes.Contains (recipe))
		{
			Destroy (gameObject);
			return;
		}
	}

	public void DetermineAction (PlayerInteraction i)
	{
		if (i.btnPress == 0)
		{
			i.completeAction += PickUp;
		}
	}

	public bool CanBeInteractedWith ()
	{
		// Any stage value below 10 returns false here, so the pickup can only be used from stage
		// 10 on.
		if ((int)EventChain_BungleMine.GetES () < 10)
			return false;
		return (int)EventChain_BungleMine.GetES () >= 8 ? true : false;
	}

	public string[] FetchHeaders ()
	{
		return new string[]{};
	}
	
	private void PickUp (PlayerInteraction interaction)
	{
		ManagerSingleton<UIManager>.I ().GetPanel<UI_JunkGet_Simple> ().Go (recipe);
		recipe.Unlock ();
		Destroy (gameObject);
	}
}
