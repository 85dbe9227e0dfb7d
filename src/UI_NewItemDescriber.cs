/*
 * Fills a panel that describes one collectable item. RenderGeneric shows or hides the panel and
 * writes the item's name, description and colour-coded tag. RenderIngredients stores a recipe and
 * hands the list handler RenderIngredient, so each row shows one recipe input with owned against
 * needed counts. Fit forces a canvas and layout pass and then refits the size fitters, so it
 * belongs after text changes. The public static RenderIngredient takes its recipe as a parameter
 * instead of reading the stored field.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_NewItemDescriber : MonoBehaviour {
	public ContainedText itemName_container;
	public ContainedText itemDescription_container;
	public ContainedText itemTag_container;

	public ListBehaviourHandler ingredients;

	/// <summary>
	/// Recipe captured by RenderIngredients and read by the per-row instance callback; it stays
	/// null until RenderIngredients runs.
	/// </summary>
	private CraftingRecipe recipe;
	public MyContentSizeFitter[] fitters;
	public Transform ingredientsSection;
	void Start(){
	}
	void Update(){
	}
	/// <summary>
	/// A null item hides the whole panel instead of rendering; otherwise the panel is re-enabled
	/// before its texts are set.
	/// </summary>
	public void RenderGeneric(CollectableItem item){
		if(item == null){
			this.gameObject.SetActive(false);
			return;
		}
		this.gameObject.SetActive(true);
		OverallTag overallTag = item.overallTag;
		itemName_container.SetText(item.DisplayName(false));
		itemDescription_container.SetText(item.GetDescription(true));
		// The tag colour is looked up by the enum's integer value, so tagColors needs one entry
		// per OverallTag value, in enum order.
		if(itemTag_container != null){
			itemTag_container.SetText(CollectableItem.OverallTagString(overallTag));
			itemTag_container.container.GetComponent<Image>().color = ItemLibrary.Get().tagColors[(int)overallTag];
		}
	}
	public void Fit(){
		// Canvases are updated first so the layout group and fitters measure the newly set text
		// rather than stale sizes.
		Canvas.ForceUpdateCanvases();
		GetComponentInChildren<VerticalLayoutGroup>().SetLayoutVertical();
		MyContentSizeFitter.RefitThese(fitters);
	}
	public void HideIngredients(){
		ingredients.gameObject.SetActive(false);
	}
	public void RenderIngredients(CraftingRecipe selectedRecipe){
		ingredients.gameObject.SetActive(true);
		recipe = selectedRecipe;
		ingredients.renderDelegate += RenderIngredient;
		// FillList gets the input count, and each row is drawn through RenderIngredient with its
		// index into inItems.
		ingredients.FillList(recipe.inItems.Length);
	}
	public void Position(Transform root){
		this.transform.position = root.position;
	}
	void RenderIngredient(int index, Transform root){
		RenderIngredient(recipe, index, root, true);
	}
	public static void RenderIngredient(CraftingRecipe rec, int index, Transform root, bool allowIncludeContainers){
		// Owned counts come from the combined inventories reached through the oven UI only when
		// the caller allows containers and the inventory manager's includeContainers flag is on;
		// otherwise only the player inventory counts.
		InventoryContainer invy = allowIncludeContainers && ManagerSingleton<InventoryManager>.I().includeContainers ? UI_Oven.instance.InventoriesCombined() : InventoryManager.PlayerInv();
		CollectableItem itm = rec.inItems[index].itm;
		int owned = invy.NumberOfThisItem(itm);
		int needed = rec.inItems[index].amt;
		root.Find("name").GetComponent<TMP_Text>().text = itm.DisplayName(false);
		root.Find("sprite").GetComponent<Image>().sprite = itm.Sprite;
		// Rows are found by child name, so the row needs children called name, sprite and amt; the
		// amt text shows owned against needed, such as 2 owned of 5 needed.
		root.Find("amt").GetComponent<TMP_Text>().text = NumberLibrary.FractionStr(owned, needed, true);
	}
}
