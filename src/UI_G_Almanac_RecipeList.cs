/*
 * Lists every used crafting recipe and drives a UI_G_Almanac_RecipeInfo panel from the selection.
 * Init loads AllUsedRecipes, hooks the render, select and deselect delegates, fills one row per
 * recipe and selects the first. Selecting a row renders that recipe, and deselecting hides the
 * panel.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class UI_G_Almanac_RecipeList : MonoBehaviour
{
	public ListBehaviourHandler list;
	/// <summary>
	/// Row index i always shows allRecipes[i].
	/// </summary>
	private List<CraftingRecipe> allRecipes;
	public UI_G_Almanac_RecipeInfo recipeInfo;

	public void Init()
	{
		gameObject.SetActive( true );
		allRecipes = ItemLibrary.Get().AllUsedRecipes();
		list.renderDelegate += RenderRecipe;
		list.deselectDelegate += HideRecipeInfo;
		list.selectDelegate += ShowRecipeInfo;
		list.FillList( allRecipes.Count );
		list.TryToSelectIndex_FallBacktoClosest( 0 );
	}

	public void RenderRecipe(int index, Transform root)
	{
		root.GetComponent<UI_G_Almanac_RecipeListItem>().Refresh( allRecipes[index] );
	}

	private void HideRecipeInfo(int index, Transform root)
	{
		recipeInfo.Hide();
	}

	private void ShowRecipeInfo(int index, Transform root)
	{
		recipeInfo.Render( allRecipes[index] );
	}

}
