/*
 * Runs the grumboire book that holds the other pages. Static state, namely instance, lastPage and
 * currentPage, is shared across all the pages. OpenPage and OpenOnPage open a page panel and
 * record it as currentPage. PageNumber and PageChanged update the page dots, the number and the
 * tab strip to match lastPage. The pages call OpenNext to move by one and Close to shut the book.
 * An inventory page that cannot close blocks page changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_GrumboireModal : UI_Panel, IRecordInstance {

	public static UI_GrumboireModal instance;

	public Color[] pageColours;
	public UI_List pagination;
	public TMPro.TMP_Text pageNumber;
	public static UILibrary.GrumboirePage lastPage;

	public RectTransform book;

	public Transform itemTooltipHook;

	public TMPro.TMP_Text stuffLabel;
	public TMPro.TMP_Text frenzLabel;
	public TMPro.TMP_Text oobletsLabel;
	public TMPro.TMP_Text badgesLabel;
	public TMPro.TMP_Text almanacLabel;

	public GameObject energyMeterPrefab;
	/// <summary>
	/// Each access looks up the modular energy meter under the "forEnergy" child.
	/// </summary>
	EnergyMeter energyMeter { get { return EnergyMeter.ModularInstance(this.transform.Find("forEnergy"), energyMeterPrefab); } }

	public Transform meterOnScreen;
	public Transform meterOffscreen;
	float showEnergyUntil = 0;

	/// <summary>
	/// The page panel that is open now, used so clicking the same page does nothing.
	/// </summary>
	static IGrumboirePage currentPage;

	public void RecordInstance() { instance = this;}
	
	void Start()
	{
        stuffLabel.text = TextObject.Create("UI_Buttons/grumboire_stuff", "stuff!").ToString();
        frenzLabel.text = TextObject.Create("UI_Buttons/grumboire_pals", "pals!").ToString();
        oobletsLabel.text = TextObject.Create("UI_Buttons/grumboire_ooblets", "ooblets").ToString();
        badgesLabel.text = TextObject.Create("UI_Buttons/grumboire_badges", "badges").ToString();
        almanacLabel.text = TextObject.Create("UI_Buttons/grumboire_almanac", "almanac").ToString();

		// put the energy meter in the grumboire tooltill
		energyMeter.Modular_Init();
        AudioManager.I().PlaySequence(AudioLibrary.Get().grumboireOpenSound);
    }

    /// <summary>
    /// Needs a live instance. Resizes the dots to the page count and doubles the scale of the
    /// current page's dot. The page number is its 1-based position, so the third page shows "3",
    /// and a page missing from grumboirePages shows "0".
    /// </summary>
    public static void PageNumber(UILibrary.GrumboirePage pg)
	{
			int index = -1;
			lastPage = pg;
			instance.PageChanged();
			instance.pagination.ResizeTo(UILibrary.Get().grumboirePages.Length);
			for (int i = 0; i < instance.pagination.items.Length; i++)
			{
				UILibrary.GrumboirePage p = UILibrary.Get().grumboirePages[i];
				instance.pagination.items[i].transform.Find("dotImg").localScale = p == pg ? Vector3.one*2f : Vector3.one;
				if (p == pg) index = i;
			}
			instance.pageNumber.text = (index + 1) + "";
            AudioManager.I().PlaySequence(AudioLibrary.Get().grumboirePageTurnSound);
	}

	/// <summary>
	/// Needs a GrumboireTabs among the children and passes it the page stored in lastPage.
	/// </summary>
	public void PageChanged()
	{
		GrumboireTabs grubstab = this.GetComponentInChildren<GrumboireTabs>();
		grubstab.PageUpdate(lastPage);
	}

	/// <summary>
	/// Does nothing when there is no instance or it is already closing, and it refreshes the held
	/// hotbar item once the close begins.
	/// </summary>
	public static void Close()
	{
		if (instance)
		{
			if (instance.closing) return;

			instance.BeginClose();

			InventoryCell hotshot = InventoryManager.I().SelectedHotbarItem();
			InventoryManager.I().RefreshHeldItem(hotshot);
		}
	}

	public static bool ClosingOrClosed()
	{
		if (instance == null) return true;
		if (instance.closing) return true;
		return false;
	}

	/// <summary>
	/// The close sound plays after the base panel's closing work.
	/// </summary>
	public override void OnPanelIsClosing()
	{
		base.OnPanelIsClosing();
        AudioManager.I().PlaySequence(AudioLibrary.Get().grumboireCloseSound);
    }

	public void ShowMeter()
	{
		energyMeter.Modular_DoDisplay(true, 3f);
	}

	/// <summary>
	/// p is cast to the page enum. The new page opens before the old panel closes instantly.
	/// OpenPage has already stored the page in lastPage, so PageChanged then highlights the right
	/// tab.
	/// </summary>
	public void ClickedOnPage(int p)
	{
		UILibrary.GrumboirePage page = (UILibrary.GrumboirePage)p;
		if (currentPage != null && currentPage.PageOfGrumboire() == page) return;

		UI_Panel panel = currentPage as UI_Panel;

		if (panel is UI_Inventory && !UI_Inventory.CanClose())
		{
			UIManager.I().GetPanel<UI_ErrorTip>().Init(UI_Inventory.placeItemFirst.ToString(), playGenericSound: true);
			return;
		}

		OpenPage((UILibrary.GrumboirePage)p);

		if (panel != null) panel.BeginInstantClose();

		PageChanged();
            AudioManager.I().PlaySequence(AudioLibrary.Get().grumboirePageTurnSound);
        }

	/// <summary>
	/// Opens the page panel with its default tween. The main, unused2, unused and followBaby cases
	/// open nothing and leave currentPage unchanged.
	/// </summary>
	public void OpenOnPage(UILibrary.GrumboirePage page)
	{
		switch (page)
		{
			case UILibrary.GrumboirePage.main:
				break;
			case UILibrary.GrumboirePage.friends:
				UIManager.I().GetPanel<UI_AlmanacFriends>().Init();
				currentPage = UI_AlmanacFriends.instance;
				break;
			case UILibrary.GrumboirePage.inventory:
				UIManager.I().GetPanel<UI_Inventory>().Init();
				currentPage = UI_Inventory.instance;
				break;
			case UILibrary.GrumboirePage.badges:
				UIManager.I().GetPanel<UI_GrumboireBadges>().Init();
				currentPage = UI_GrumboireBadges.instance;
				break;
			case UILibrary.GrumboirePage.almanac:
				UIManager.I().GetPanel<UI_GrumboireAlmanac>().Init();
				currentPage = UI_GrumboireAlmanac.instance;
				break;
			case UILibrary.GrumboirePage.ooblets:
				// Clears the current selection before the ooblet page opens.
				InputController.I().SelectThis(null);
				UIManager.I().GetPanel<UI_GrumboireNewOoblets>().Init();
				currentPage = UI_GrumboireNewOoblets.instance;
				break;
			case UILibrary.GrumboirePage.unused2:
				break;
			case UILibrary.GrumboirePage.unused:
				break;
			case UILibrary.GrumboirePage.followBaby:
				break;
		}
	}

	public void OpenLast()
	{
		OpenSpecific(lastPage);
	}

	/// <summary>
	/// lastPage is set before PageChanged because PageChanged reads it.
	/// </summary>
	public void OpenSpecific(UILibrary.GrumboirePage page)
	{
		OpenOnPage(page);
		lastPage = page;
		PageChanged();
	}

	/// <summary>
	/// Refuses to leave an inventory page that cannot close. Otherwise it asks UILibrary for the
	/// page in direction dir, opens it, updates the dots and number and plays the turn sound, then
	/// instantly closes the source. Finally it recolours by the page's enum value, so pageColours
	/// needs an entry for every value that can come back.
	/// </summary>
	public static void OpenNext(UI_Panel src, UILibrary.GrumboirePage current, int dir)
	{
		if (src is UI_Inventory && !UI_Inventory.CanClose())
		{
			UIManager.I().GetPanel<UI_ErrorTip>().Init(UI_Inventory.placeItemFirst.ToString(), playGenericSound: true);
			return;
		}
		UILibrary.GrumboirePage next = UILibrary.Get().GetNext(current, dir);
		OpenPage(next);
		PageNumber(next);
		if (dir == 1)
		{
			UIPanelTween x = UILibrary.Get().slidingTweens[0];
		}
		else
		{
			UIPanelTween x = UILibrary.Get().slidingTweens[2];
		}
		src.BeginInstantClose();
        instance.Recolour((int)next);
    }

    public Material recolourMaterial;
    /// <summary>
    /// Changes the shared material's colour, which affects everything that renders with it.
    /// </summary>
    public void Recolour(int index)
    {
        recolourMaterial.color = pageColours[index];
    }

	// opens the page on "main page" where no animation is played
	public static void OpenPage(UILibrary.GrumboirePage page)
	{
		lastPage = page;

		UIPanelTween emptyTween = UILibrary.Get().emptyTween;
		if (page == UILibrary.GrumboirePage.friends) 
			{ UIManager.I().GetPanel<UI_AlmanacFriends>(emptyTween).Init(); 
				currentPage = UI_AlmanacFriends.instance;
			}
		if (page == UILibrary.GrumboirePage.inventory) 
			{ UIManager.I().GetPanel<UI_Inventory>(emptyTween).Init();
				currentPage = UI_Inventory.instance;
			}
		if (page == UILibrary.GrumboirePage.badges) 
			{ UIManager.I().GetPanel<UI_GrumboireBadges>(emptyTween).Init();
				currentPage = UI_GrumboireBadges.instance;
			}
		if (page == UILibrary.GrumboirePage.almanac) 
			{ UIManager.I().GetPanel<UI_GrumboireAlmanac>(emptyTween).Init();
				currentPage = UI_GrumboireAlmanac.instance;
			}
		if (page == UILibrary.GrumboirePage.ooblets) 
			{ UIManager.I().GetPanel<UI_GrumboireNewOoblets>(emptyTween).Init();
				currentPage = UI_GrumboireNewOoblets.instance;
			}
	}
}
