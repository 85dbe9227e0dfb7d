/*
 * Detail panel for one crafting recipe in the almanac. Render stores the recipe and its output
 * item, turns the panel on and calls Refresh. Refresh always shows the craft count. A locked
 * recipe then gets a "?" name, a greyed mesh and the lock message. An unlocked one gets its
 * ingredients, description and the machine that makes it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Stats;

public class UI_G_Almanac_RecipeInfo : MonoBehaviour
{
	public ContainedText oobletSpecies;
	private CraftingRecipe recipe;
	private CollectableItem item;
	public RenderUIMesh harvestMesh;
	public Material greyedOut;
	public ContainedText description;
	public ContainedText lockedDescription;
	public ContainedText harvestCount;
	public TMP_Text foundIn;
	public TMP_Text growTime;
	public ListBehaviourHandler ingredients;
	
	public void Hide()
	{
		gameObject.SetActive(false);
		item = null;
		recipe = null;
	}

	public void Render(CraftingRecipe cr)
	{
		recipe = cr;
		item = cr.outItem.itm;
		gameObject.SetActive( true );
		Refresh();
	}

	private void Refresh()
	{
		// Count of times this output was crafted. It is shown even while the recipe is locked.
		int count = Statistics.I().GetCountOfAction( Stats.ActionType.craftItem_specific, -1, item );
		bool unlocked = recipe.IsUnlocked();
		description.transform.parent.gameObject.SetActive( unlocked );

		oobletSpecies.SetText( unlocked ? item.DisplayName(false) : "?" );
		
		harvestMesh.Render( item.GetUIMesh( true ), unlocked ? GraphicsLibrary.Get().biggerSwatch : greyedOut, null);
		
		string total_craftedAmtPrefix = TextObject
			.Create( "UI_General/craftedAmtPrefix", "crafted: <color=#F5FF87>{0}</color>", "" )
			.ToString( count.ToString() );
		
		harvestCount.SetText( total_craftedAmtPrefix );
		lockedDescription.gameObject.SetActive( !unlocked );
		// Unlocked recipes clear the lock text, while locked ones get the message from ItemLibrary
		// for this recipe.
		lockedDescription.SetText( unlocked ? "" : ItemLibrary.RecipeLockedMessage( recipe ) );
		if ( !unlocked )
		{
			return;
		}
		// Ingredients are filled before Resize so the size fitter measures the populated list.
		RenderIngredients();
		ingredients.transform.parent.GetComponent<MyContentSizeFitter>().Resize( true );
		description.SetText( item.GetDescription(appendDetails) );

		string machineString = "";
		// Each match overwrites machineString, so a recipe in several arrays shows the last one,
		// with kettle winning over hotplate. A recipe with no match shows an empty name.
		if ( HelperMonkey.ArrayContains(ItemLibrary.Get().hotplateRecipes, recipe) )
		{
			machineString = FullItemLibrary.Get().GetItemByUUID( "949872f2b118b8c479ef80d5b81be28d" ).DisplayName(false);
		}
		if ( HelperMonkey.ArrayContains(ItemLibrary.Get().swooshlerRecipes, recipe) )
		{
			machineString = FullItemLibrary.Get().GetItemByUUID( "8b19757f4634bb04f9b06310d7caed9d" ).DisplayName(false);;
		}
		if ( HelperMonkey.ArrayContains( ItemLibrary.Get().fabricuterRecipes, recipe ) )
		{
			// The fabricuter name comes from localized text rather than an item lookup.
			machineString = TextObject.Quick( "fabricuter", "UI_Misc", 20 ).ToString();
		}
		if ( HelperMonkey.ArrayContains( ItemLibrary.Get().crunchsterRecipes, recipe ) )
		{
			machineString = FullItemLibrary.Get().GetItemByUUID( "ed496c9572323f8449d8ba0d5dc9b43e" ).DisplayName(false);
		}
		if ( HelperMonkey.ArrayContains( ItemLibrary.Get().kettleRecipes, recipe ) )
		{
			machineString = FullItemLibrary.Get().GetItemByUUID( "3c3f244ad67ce5a46bee7e8cc68c40a9" ).DisplayName(false);
		}
		foundIn.text = TextObject.Create( "UI_General/madeInPrefix", "made in: <color=#FF6161>{0}</color>", "" ).ToString( machineString );
	}

	/// <summary>
	/// One ingredient row per entry in recipe.inItems.
	/// </summary>
	public void RenderIngredients()
	{
		ingredients.renderDelegate += RenderIngredient;
		ingredients.FillList( recipe.inItems.Length );
	}

	void RenderIngredient(int index, Transform root)
	{
		UI_NewItemDescriber.RenderIngredient( recipe, index, root,false );
	}

	/// <summary>
	/// Passed to GetDescription for unlocked recipes, default true.
	/// </summary>
	public bool appendDetails = true;
}
