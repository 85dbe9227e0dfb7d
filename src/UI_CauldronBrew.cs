/*
 * Shows three brewing cards for a cauldron and turns the chosen card into a brew. Init attaches
 * four callbacks to the list handler and fills three cards, which RenderCard fans out and names by
 * index. Hovering a card opens the floating describer with that recipe's ingredients and a count
 * of the potion's reward items the player has owned. Submitting checks the player inventory,
 * consumes the recipe's items, passes the recipe to the interactor and closes the panel. Closing
 * also shuts the describer and exits the interactor. One card index addresses the cards sprites,
 * the recipes and the halloween potion items, so those arrays must line up.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

using Prime31.ZestKit;
using Rewired;

public class UI_CauldronBrew : UI_Panel, IRecordInstance
{
	public static UI_CauldronBrew instance;

	public ListBehaviourHandler lbh;

	public int modalIndex;
	public Transform onscreen;
	public Transform offscreen;

	public Sprite[] cards;

	CauldronInteractor interactor;

	public Texture2D[] cardGfx;

	public CraftingRecipe[]  recipes;

	/// <summary>
	/// Call this before the panel is used. It stores the interactor that SubmitCard and
	/// OnPanelIsClosing call, attaches the four list callbacks and then asks for exactly three
	/// cards.
	/// </summary>
	public void Init(CauldronInteractor interactor)
	{
		this.interactor = interactor;
		this.lbh.renderDelegate += this.RenderCard;
		this.lbh.submitDelegate += this.SubmitCard;
		this.lbh.selectDelegate += this.HoverCard;
		this.lbh.deselectDelegate += this.UnhoverCard;
		this.lbh.FillList(3);
	}

	/// <summary>
	/// Undoes HoverCard. It shrinks the card's Brew label back to zero and closes the describer.
	/// </summary>
	void UnhoverCard(int index, Transform root)
	{
		root.Find("grp/brew").localScale = Vector3.zero;

		UI_FloatingGenericDescriber.CloseIfInstanced(false);
	}

	/// <summary>
	/// Index of the last hovered card, starting at -1. The ingredient render callback below reads
	/// it rather than its own index, so it must be set before that list is filled.
	/// </summary>
	int selectedCard = -1;
	void HoverCard(int index, Transform root)
	{
		root.Find("grp/brew").localScale = Vector3.one;
		this.selectedCard = index;
		Transform t1 = root.Find("grp/btn/hkForDot");
		Transform t2 = root.Find("grp/hkForBox");
		var ui = ManagerSingleton<UIManager>.I().GetPanel<UI_FloatingGenericDescriber>(null, 0, 111);

		ui.Position(t1, t2);
		// Replaces the describer's contents with an instance of the redBox prefab. The ingredient
		// list and the rewards group are then looked up inside that instance.
		UI_FloatingGenericDescriber.instance.UseCustomModule(this.redBox, true);
		GameObject t3 = UI_FloatingGenericDescriber.instance.instancedCustomModule;

		var lbh = t3.transform.Find("list1").GetComponent<ListBehaviourHandler>();
		lbh.renderDelegate += delegate(int i, Transform t)
		{
			t.GetComponentInChildren<TMP_Text>().text = recipes[this.selectedCard].inItems[i].VisualName_Quantified(true);
			t.Find("sprite").GetComponent<Image>().sprite = recipes[this.selectedCard].inItems[i].Sprite();
		};
		// Makes one row per input item of the hovered recipe. A recipe with two inItems gives two
		// rows, each with a quantified name and a sprite.
		lbh.FillList(recipes[index].inItems.Length);

		// Draw the rewards indicator
		this.DrawRewardsDeets(index, t3.transform.Find("rewardsGrp").GetComponentInChildren<ContainedText>());


		// Resizes only after the rows and reward text are in place, so the describer is sized to
		// the filled module.
		UI_FloatingGenericDescriber.instance.AutoSizeToModule();
	}

	/// <summary>
	/// Counts how many of this potion's reward items the player has ever owned. With five rewards
	/// of which two were owned, the text is formatted with 2 and 5. The card index is also used as
	/// the index into halloweenPotionItems.
	/// </summary>
	void DrawRewardsDeets(int index, ContainedText rewardsDeets)
	{
		rewardsDeets.gameObject.SetActive(true);

		int numOfRewards = ItemLibrary.Get().halloweenPotionItems[index].helper.items.Length;
		int numOfNotches = 0;
		for (int i = 0; i < numOfRewards; i++)
		{
			// The as cast yields null for any entry that is not a CollectableItem, and that value
			// is passed on as it is.
			var thisItem = ItemLibrary.Get().halloweenPotionItems[index].helper.items[i] as CollectableItem;
			if (ManagerSingleton<Stats.Statistics>.I().PlayerHasOwnedThis(thisItem))
			{
				numOfNotches++;
			}
		}

		rewardsDeets.text = TextObject.Create("UI_Misc/halloweenCauldronItemsText", "{0}/{1} unique items conjured", "").ToString(new string[] { numOfNotches.ToString(), numOfRewards.ToString() });
	}

	void SubmitCard(int index, Transform root)
	{
		bool bag = false;
		// If the player inventory does not meet the recipe, an error tip is shown and the method
		// returns before anything is consumed.
		if (!this.recipes[index].IsMet(InventoryManager.PlayerInv()))
		{
			var ui_errorTip = ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null, 0, -1);
			ui_errorTip.Init(TextObject.Create("UI_General/dontHaveItems", "You don't have the items!", ""), 3, true, true, true);

			if (!bag) 
				return;
		}
		// Items are taken from the inventory first. Only then is the interactor told which recipe
		// and card were picked, and the panel starts closing.
		this.recipes[index].ConsumeFromContainer(InventoryManager.PlayerInv());
		this.interactor.SelectedCard(this.recipes[index], index);
		base.BeginClose();
	}

	/// <summary>
	/// Fans the cards around the centre. Index 0, 1 and 2 sit at x -400, 0 and 400, with z
	/// rotations of 6, 0 and -6 degrees.
	/// </summary>
	void RenderCard(int index, Transform root)
	{
		// Position
		(root as RectTransform).anchoredPosition = new Vector3((float)((index - 1) * 400), 0f, 0f);
		(root as RectTransform).localEulerAngles = new Vector3(0f, 0f, (float)((index - 1) * -6));

		//Sprite image
		root.GetComponentInChildren<AltButtonJuice2>().GetComponent<Image>().sprite = cards[index];

		//Set text label
		string potionName = "";
		// Any index other than 0 to 2 leaves the name empty.
		switch (index)
		{
			case 0:
				potionName = TextObject.Create("UI_Misc/halloweenCauldron_potionName0", "Concentrate of Copious Confection", "");
				break;
			case 1:
				potionName = TextObject.Create("UI_Misc/halloweenCauldron_potionName1", "Distillate of Decomposition", "");
				break;
			case 2:
				potionName = TextObject.Create("UI_Misc/halloweenCauldron_potionName2", "Tincture of Torpid Treasure", "");
				break;
		}
		root.GetComponentInChildren<TMP_Text>().text = potionName;

		// set "brew" text container (AND CONTENTS)
		root.Find("grp/brew").GetComponentInChildren<ContainedText>().text = TextObject.Create("UI_Misc/halloweenCauldron_brewTooltip", "Brew", "");

		// initial show description
		root.Find("grp/brew").localScale = Vector3.zero;
	}

	public void RecordInstance()
	{
		instance = this;
	}

	/// <summary>
	/// The interactor is exited here, when the panel closes, so it runs both after a brew and on
	/// any other close.
	/// </summary>
	public override void OnPanelIsClosing()
	{
		base.OnPanelIsClosing();
		UI_FloatingGenericDescriber.CloseIfInstanced(false);
		this.interactor.Exit();
	}

	private void Update()
	{
		// Hands the standard modal input handling to the UI manager each frame, with no extra
		// callback.
		ManagerSingleton<UIManager>.I().DefaultModalBehav(this, null);
	}

	public GameObject redBox;

}
