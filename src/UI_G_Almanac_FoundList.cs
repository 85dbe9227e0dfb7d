/*
 * Lists the almanac's found items and drives a UI_G_Almanac_FoundInfo panel from the selection.
 * Init copies ItemLibrary's almanacFoundItems, hooks the render, select and deselect delegates
 * onto the list handler, fills one row per item and selects the first. Selecting a row renders its
 * item in the detail panel, and deselecting hides the panel.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class UI_G_Almanac_FoundList : MonoBehaviour
{
	public ListBehaviourHandler list;
	/// <summary>
	/// Row index i always shows allFound[i], so the order must stay fixed after FillList.
	/// </summary>
	private List<CollectableItem> allFound;
	public UI_G_Almanac_FoundInfo foundInfo;

	public void Init()
	{
		gameObject.SetActive( true );
		allFound = ItemLibrary.Get().almanacFoundItems.ToList();
		list.renderDelegate += RenderRecipe;
		list.deselectDelegate += HideRecipeInfo;
		list.selectDelegate += ShowRecipeInfo;
		list.FillList( allFound.Count );
		// Selecting index 0, or the closest valid row, opens the detail panel on the first entry
		// straight away.
		list.TryToSelectIndex_FallBacktoClosest( 0 );
	}

	/// <summary>
	/// Appends the helper's items to the list, skipping names containing "NullItem", ProxyItem
	/// instances, and entries that are not CollectableItem.
	/// </summary>
	private void AddItems(List<CollectableItem> allFound, ItemLibrary.RandomizationHelper items)
	{
		for (int j = 0; j < items.items.Length; j++)
		{
			if ( items.items[j].name.Contains("NullItem") )
			{
				continue;
			}
			CollectableItem realItem = items.items[j] as CollectableItem;
			if ((realItem as ProxyItem) != null)
			{
				continue;
			}
			if (realItem == null)
			{
				continue;
			}
			allFound.Add( realItem );
		}
	}

	public void RenderRecipe(int index, Transform root)
	{
		root.GetComponent<UI_G_Almanac_FoundListItem>().Refresh( allFound[index] );
	}

	private void HideRecipeInfo(int index, Transform root)
	{
		foundInfo.Hide();
	}

	private void ShowRecipeInfo(int index, Transform root)
	{
		foundInfo.Render( allFound[index] );
	}

}
