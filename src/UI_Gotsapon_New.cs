/*
 * Shows a Gotsapon's possible prizes and lets the player spend baubles to get one. Init stores the
 * Gotsapon, renders its first item into the fixed cell0 and the rest into list cells, scales every
 * cell in with a stagger, and shows the player's bauble count. Because cell0 takes item 0, list
 * cell i shows item i+1. Get spends numberOfBaubles baubles and calls Gimme before closing; cancel
 * closes the panel and calls Exit.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Rewired;

public class UI_Gotsapon_New : UI_Panel, IRecordInstance
{
    public static UI_Gotsapon_New instance;
    public void RecordInstance() { instance = this; }
	private Gotsapon g;
	public AltButtonJuice2 getButton;
	public ListBehaviourHandler lbh;

	public GameObject cell0;
	public Prime31.ZestKit.EaseType animationEase;
	public const float animationDelay = 0.05f;

	public RenderUIMesh gummiesIcon;
	public TMP_Text playerMoney;
	public Shader noGetShader;
	public Sprite noGetTexture;

	/// <summary>
	/// Looked up by its UUID on every access.
	/// </summary>
	public CollectableItem bauble { get { return FullItemLibrary.Get().GetItemByUUID("fdb240eac1fd3bf408d26c109d700fab"); } }
	
	/// <summary>
	/// The bauble cost of one Get.
	/// </summary>
	public const int numberOfBaubles = 5;

    public void Init(Gotsapon got)
    {
        g = got;

		// Disables the button when fewer than five are owned; Get checks the count again itself.
		if (numberOfBaubles > NumberOfBaubles())
			getButton.Disable(true);
		
        lbh.renderDelegate += RenderCell;

        // One list cell fewer than the item count, because cell0 holds the first item.
        lbh.FillList(g.possibleItems.items.Length - 1);
        // Passing -1 makes RenderCell's index+1 land on item 0.
        RenderCell(-1, cell0.transform);

		for (int i = 0; i < g.possibleItems.items.Length; i++)
		{
			Transform trans = (i == 0) ? cell0.transform : lbh.uiList.items[i - 1].transform;

			// scale up animation
			trans.localScale = Vector3.zero;
			// cell0 waits 0.4s, and list-backed item i waits i*0.05s, so item 3 starts after
			// 0.15s. The tween is time-scale independent, so it still runs while the game is
			// paused.
			trans.ZKlocalScaleTo(Vector3.one, 0.5f).setIsTimeScaleIndependent().setEaseType(animationEase).setDelay((i == 0) ? 0.4f : i * animationDelay).start();
		}

		gummiesIcon.Render(bauble.GetUIMesh(true), GraphicsLibrary.Get().biggerSwatch);

		int baubleCount = InventoryManager.PlayerInv().HowManyOfThis(bauble);

		playerMoney.text = string.Format("{0} {1}", baubleCount.ToString(), bauble.DisplayName(true));
	}
	
	/// <summary>
	/// Items the Gotsapon reports as not gettable get the no-get background, a greyed mesh and a
	/// greyed number. The label is index+2, so cell0 reads #1 and the first list cell reads #2.
	/// </summary>
	private void RenderCell(int index, Transform root)
	{
        RenderUIMesh rum = root.GetComponentInChildren<RenderUIMesh>();

		CollectableItem item = (CollectableItem)g.possibleItems.items[index + 1];
        root.GetComponentInChildren<LittleTooltip_JustTxtNotGlyph>().tooltipMessage = item.DisplayName(false);

		bool notGettable = !g.CanBeGot(item);

		if (notGettable)
		{
			root.GetComponent<Image>().sprite = noGetTexture;
		}

        item.RenderUIMesh(rum);

		if (notGettable)
		{
			GraphicsLibrary.GreyOutMesh(rum.gameObject, noGetShader);
			GraphicsLibrary.GreyOut(root.Find("numRoot").gameObject, true, true, false);
		}
		root.Find("numRoot/num").GetComponent<TMP_Text>().text = "#" + (index + 2).ToString();
	}

	public override void OnPanelIsClosing()
	{
		RenderUIMesh[] rums = GetComponentsInChildren<RenderUIMesh>();
		foreach (RenderUIMesh rum in rums)
		{
			rum.End(animationDelay);
		}
	}

	public int NumberOfBaubles()
	{
		return InventoryManager.PlayerInv().HowManyOfThis(bauble);
	}
	public void Get()
	{
		// Having none and having too few show different messages.
		if (NumberOfBaubles() == 0)
		{
			ManagerSingleton<UIManager>.I().GetPanel<UI_InfoDialog>().ShowText(TextObject.Create("UI_Misc/noX", "You don't have any {0}!", "").ToString(bauble.DisplayName(true)));
			return;
		}

		if (NumberOfBaubles() < numberOfBaubles)
		{
			ManagerSingleton<UIManager>.I().GetPanel<UI_InfoDialog>().ShowText(TextObject.Create("UI_Misc/notEnoughX", "You don't have enough {0}!", "").ToString(bauble.DisplayName(true)));
			return;
		}


		// Baubles are consumed before Gimme is called.
		InventoryManager.PlayerInv().ConsumeThis(bauble, numberOfBaubles);
		g.Gimme();
        BeginClose();
	}
	
	void Update()
    {
        if (closing) return;

        InputController input;
        Rewired.Player player;
        InputController.GetInputObjects(out input, out player);
		
        if (input.CancelBtn(player))
        {
			BeginClose();
			// The panel starts closing before the Gotsapon is told to exit.
			g.Exit();
		}
    }
}
