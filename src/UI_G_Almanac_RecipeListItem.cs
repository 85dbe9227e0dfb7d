/*
 * Draws one recipe-list row. Both images get the output item's sprite, and the recipe's unlocked
 * state decides whether the normal or the not-seen image is active.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_G_Almanac_RecipeListItem : MonoBehaviour
{
	public Image recipeImage;
	public Image recipeImage_notSeen;
	public UI_Panel panelIBelongTo;
	private bool ready;

	public void Refresh(CraftingRecipe cr)
	{
		bool unlocked = cr.IsUnlocked();
		int count = Stats.Statistics.I().GetCountOfAction( Stats.ActionType.craftItem_specific, -1, cr.outItem.itm );
		recipeImage.sprite = cr.outItem.itm.sprite;
		recipeImage_notSeen.sprite = cr.outItem.itm.sprite;
		recipeImage.gameObject.SetActive(unlocked);
		recipeImage_notSeen.gameObject.SetActive(!unlocked);
	}
}
