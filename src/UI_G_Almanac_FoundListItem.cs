/*
 * Draws one found-list row. Both images get the item's sprite, and ownership decides whether the
 * normal or the not-seen image is active.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_G_Almanac_FoundListItem : MonoBehaviour
{
	public Image recipeImage;
	public Image recipeImage_notSeen;
	public UI_Panel panelIBelongTo;
	private bool ready;

	public void Refresh(CollectableItem cr)
	{
		bool owned = Stats.Statistics.I().PlayerHasOwnedThis( cr );
		// A null item gets a null sprite on both images.
		recipeImage.sprite = cr == null ? null : cr.Sprite;
		recipeImage_notSeen.sprite = recipeImage.sprite;
		recipeImage.gameObject.SetActive(owned);
		recipeImage_notSeen.gameObject.SetActive(!owned);
	}
}
