/*
 * Runs the almanac page of the grumboire, which has four tabs: ooblets, crops, recipes and found
 * items. Each tab has a list and an info panel. Init picks a tab strip for the control scheme,
 * fills it with localized labels and starts the ooblet list. When the tab changes, the list and
 * info panel of the old tab are hidden before the new list is initialised. Update handles closing
 * and paging, but only while this is the topmost modal.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UI_GrumboireAlmanac : UI_Panel, IRecordInstance, IGrumboirePage
{
	public static UI_GrumboireAlmanac instance;

	public UI_Tabs tabs_kbm;
	public UI_Tabs tabs_gamepad;
	UI_Tabs tabs;

	public UI_G_Almanac_OobletInfo oobletInfo;
	public UI_G_Almanac_OobletList ooblets;

	public UI_G_Almanac_CropInfo cropInfo;
	public UI_G_Almanac_CropList crops;

	public UI_G_Almanac_RecipeInfo recipeInfo;
	public UI_G_Almanac_RecipeList recipes;

	public UI_G_Almanac_FoundInfo foundInfo;
	public UI_G_Almanac_FoundList found;

	public int currentTab;

	public void RecordInstance() { instance = this;}

	public UILibrary.GrumboirePage PageOfGrumboire()
	{
		return UILibrary.GrumboirePage.almanac;
	}

	public void Init()
	{
		// Controller users get the gamepad tab strip, and every other scheme uses the keyboard and
		// mouse strip.
		tabs = MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.controller ? tabs_gamepad : tabs_kbm;
		tabs.tabChanged += ChangedTab;

		// The label order sets the tab indices: 0 ooblets, 1 crops, 2 recipes, 3 found items, and
		// these must match the cases in ChangedTab and ExitedTab.
		tabs.Fill(new string[]{TextObject.Create("UI_Buttons/grumboire_ooblets", "ooblets").ToString(),TextObject.Create("UI_Buttons/grumboire_crops", "crops").ToString(),
		                           TextObject.Create("UI_Buttons/grumboire_recipes", "recipes").ToString(),TextObject.Create("UI_Buttons/grumboire_foundItems", "found items").ToString()});
		

		ooblets.Init();
	}

	void ChangedTab(int index, Transform root)
	{
		// The old tab is hidden before currentTab is overwritten, because ExitedTab needs the old
		// index.
		ExitedTab(currentTab);
		currentTab = index;
		switch (index)
		{
			case 0:
				ooblets.Init();
				break;
			case 1:
				crops.Init();
				break;
			case 2:
				recipes.Init();
				break;
			case 3:
				found.Init();
				break;
		}
	}

	/// <summary>
	/// Hides both the list and the info panel of a tab, and an index outside 0 to 3 hides nothing.
	/// </summary>
	void ExitedTab(int tab)
	{
		switch (tab)
		{
			case 0:
				ooblets.gameObject.SetActive(false);
				oobletInfo.gameObject.SetActive(false);
				break;
			case 1:
				crops.gameObject.SetActive(false);
				cropInfo.gameObject.SetActive(false);
				break;
			case 2:
				recipes.gameObject.SetActive(false);
				recipeInfo.gameObject.SetActive(false);
				break;
			case 3:
				found.gameObject.SetActive(false);
				foundInfo.gameObject.SetActive(false);
				break;
		}
	}

	void Update()
	{
		if (closing) return;
		// Input is read only when this panel is the highest modal, so an open child modal keeps
		// the input.
		if (UIManager.I().highestModal != this) return;

		InputController I;
		Rewired.Player player;
		InputController.GetInputObjects(out I, out player);

		// cancel or open the almanac
		if ( I.CancelBtn(player) || (I.GrumboireBtn(player) && MetaManager.I().ControlScheme() == DeveloperSettings.ControlScheme.keyboardAndMouse))
		{
			UI_GrumboireModal.Close();
			BeginClose();
		}

		// switch pages
		if (I.TabRightBtn(player) || I.HotItemUp(player))
		{
                UI_GrumboireModal.OpenNext(this, UILibrary.GrumboirePage.almanac, 1);
		}
		if (I.TabLeftBtn(player) || I.HotItemDown(player))
		{
                UI_GrumboireModal.OpenNext(this, UILibrary.GrumboirePage.almanac, -1);
		}
	}
}
