/*
 * Recipe items named and described after their recipe's output item. The buy price is Price(100)
 * whether or not it is discounted, and SpecialMeshRender does nothing.
 */
using UnityEngine;

public class RecipeItem : CollectableItem
{
	public CraftingRecipe recipe;

	public override string DisplayName(bool plural = false)
	{
		// An output named "Jam" gives "Jam recipe".
		return recipe.outItem.itm.DisplayName() + " recipe";
	}

	public override string GetDescription(bool appendDetails = true)
	{
		return recipe.outItem.itm.GetDescription(appendDetails);
	}

	public override int BuyPrice(bool discounted = false, PurchaseHook.Currency wantedCurrency = PurchaseHook.Currency.gummies)
	{
		return Price(100, wantedCurrency);
	}

	public override void SpecialMeshRender(GameObject renderedMesh)
	{
	}
}
