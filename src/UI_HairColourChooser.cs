using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Rewired;
using Prime31.ZestKit;
using Stats;
#if UNITY_STANDALONE
using Facepunch.Steamworks;
#endif
public class UI_HairColourChooser : UI_Panel, IRecordInstance {

	public static UI_HairColourChooser instance;
	
    #region IRecordInstance implementation
    public void RecordInstance() {
        instance = this;
    }
	#endregion
	
	#region

	public Sprite notCurrentSprite;
	public Sprite currentSprite;
	public Transform playerHook;



	public int originalHairColour;
	public int originalFacialHairColour;

	
	HairMeshItem originalHair;
	HairMeshItem originalFacialHair;

	public ListBehaviourHandler hairList;
	bool changingFacialHair;
	public RenderUIMesh gummiesIcon;

	public TMP_Text playerMoney;
	#endregion
    public void Init () {

    	originalHair = ManagerSingleton<InventoryManager>.I().hair;
    	originalFacialHair = ManagerSingleton<InventoryManager>.I().facialHair;
 
    	originalHairColour = ManagerSingleton<InventoryManager>.I().hairColor;
    	originalFacialHairColour = ManagerSingleton<InventoryManager>.I().facialHairColour;
    	CollectableItem hairColourItem = FullItemLibrary.Get().GetItem("Colour" + originalHairColour.ToString());
    	if (hairColourItem != null)
        ManagerSingleton<Statistics>.I().LogCollectionOfItem(hairColourItem, 1);
    	CollectableItem facialHairColourItem = FullItemLibrary.Get().GetItem("Colour" + originalFacialHairColour.ToString());
    	if (facialHairColourItem != null)
        ManagerSingleton<Statistics>.I().LogCollectionOfItem(facialHairColourItem, 1);

    	changingFacialHair = false;


    	availableColours = GetHairColours();

        hairList.renderDelegate += new ListBehaviourHandler.ItemDelegate(RenderColourItem);
        hairList.selectDelegate += new ListBehaviourHandler.ItemDelegate(SelectColour);
        hairList.submitDelegate += new ListBehaviourHandler.ItemDelegate(SubmitColour);
        hairList.FillList(availableColours.Length);

        gummiesIcon.Render(GraphicsLibrary.Get().gummiesMesh, GraphicsLibrary.Get().justForGummies, null);

        int money = ManagerSingleton<InventoryManager>.I().money;
        playerMoney.text = string.Format("{0} {1}", money, ItemLibrary.Get().gummy.QuantifiedName(money));

    }
    public override void OnPanelIsClosing(){

	    RenderUIMesh[] meshes = GetComponentsInChildren<RenderUIMesh>();

	    foreach (RenderUIMesh mesh in meshes)
	    {
	    	mesh.End(0.05f);
	    }
	}
	public float unselectedScale = 0.18f;
	public float selectedScale = 0.25f;

	ColourItem[] availableColours;

	ColourItem[] GetHairColours()
	{
		List<ColourItem> hairColours = new List<ColourItem>();

		for (int i = 0; i < ManagerSingleton<ShopManager>.I().hairShop.availableItems.Length; i++)
		{
			if (ManagerSingleton<ShopManager>.I().hairShop.availableItems[i].item.GetType() == typeof(ColourItem))
			{
				hairColours.Add(ManagerSingleton<ShopManager>.I().hairShop.availableItems[i].item as ColourItem);
			}
		}

		hairColours = HelperMonkey.ClearDuplicates(hairColours);


		return hairColours.ToArray();
	}
	int originalColour;

	public GameObject payGrp;
	public AltButtonJuice2 payBtn;

	void SubmitColour (int index, Transform root)
	{
		int newColour = changingFacialHair ? ManagerSingleton<InventoryManager>.I().facialHairColour : ManagerSingleton<InventoryManager>.I().hairColor;

		if (ManagerSingleton<Statistics>.I().PlayerHasOwnedThis(FullItemLibrary.Get().GetItem("Colour" + newColour.ToString())))
		{
			HairLauncher.didChangeHair = true;
			BeginClose();
		}
		else
		{
			int cost = NumberLibrary.priceOfHairColour;
			if (ManagerSingleton<InventoryManager>.I().money >= cost)
			{
				string priceString = string.Format("{0} {1}",cost, ItemLibrary.Get().gummy.QuantifiedName(cost));
				priceString = "<color=purple>" + priceString + "</color>";

				UI_ConfirmationDialog confo = ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1, -1);
				confo.Init(UI_HairChooser_New.conf2.ToString(priceString), 0f, false);
				confo.action += Pay;
			}
			else
			{
				ManagerSingleton<UIManager>.I().GetPanel<UI_InfoDialog>(null, 0, -1).ShowText(UI_Purchase_New2.cantAfford.ToString(), true, 700f);
			}
		}
	}
	public void Pay () {
		HairLauncher.didChangeHair = true;
		BeginClose();

		ManagerSingleton<InventoryManager>.I().DepleteMoney(NumberLibrary.priceOfHairColour, PurchaseHook.Currency.gummies);

		int newColour = changingFacialHair ? ManagerSingleton<InventoryManager>.I().facialHairColour : ManagerSingleton<InventoryManager>.I().hairColor;
                ManagerSingleton<Statistics>.I().LogCollectionOfItem(FullItemLibrary.Get().GetItem("Colour" + newColour.ToString()), 1);
	}

	void SelectColour (int index, Transform root)
	{
		if (changingFacialHair)
		{
			ManagerSingleton<InventoryManager>.I().facialHairColour = availableColours[index].colour;
		}
		else
		{	
			ManagerSingleton<InventoryManager>.I().hairColor = availableColours[index].colour;
		}
		UpdateHairs();
	}

	void ModeChange ()
	{
		ManagerSingleton<InventoryManager>.I().facialHairColour = originalFacialHairColour;
		ManagerSingleton<InventoryManager>.I().hairColor = originalHairColour;
		UpdateHairs();

        const float moveTime = 0.3f;

        tabs[changingFacialHair ? 1 : 0].ZKlocalScaleTo(Vector3.one, moveTime).setIsTimeScaleIndependent().setEaseType(EaseType.SineIn).start();
        tabs[changingFacialHair ? 0 : 1].ZKlocalScaleTo(Vector3.one * 0.9f, moveTime).setIsTimeScaleIndependent().setEaseType(EaseType.SineIn).start();

        tabs[changingFacialHair ? 0 : 1].GetComponentInChildren<TMP_Text>().color = HelperMonkey.HexToColor(4404122);
        tabs[changingFacialHair ? 1 : 0].GetComponentInChildren<TMP_Text>().color = Color.white;

        HelperMonkey.I().PopThis(tabs[changingFacialHair ? 1 : 0].transform.Find("pop") as RectTransform, false, 1f);
		tabs[changingFacialHair ? 1 : 0].transform.Find("pop").GetComponent<Image>().color = HelperMonkey.HexToColor(0x62B7FF);
		tabs[changingFacialHair ? 0 : 1].transform.Find("pop").GetComponent<Image>().color = HelperMonkey.HexToColor(0x5162D0);
	}

	public RectTransform[] tabs;
	public void ClickedTab (RectTransform tabRect)
	{
		if (tabRect == tabs[0])
		{
			if (changingFacialHair)
			{
				{
					changingFacialHair = !changingFacialHair;
					ModeChange();
				}
			}
		}
		else
		{
			if (!changingFacialHair)
			{
				{
					changingFacialHair = !changingFacialHair;
					ModeChange();
				}
			}
		}
	}

	void Update () {
    	
        if (closing) return;

		UIPlayer.I().BeDrawn(playerHook);

		if (UI_ConfirmationDialog.instance != null)
			return;

		if (ManagerSingleton<UIManager>.I().NewerModalsExist(this))
			return;



		InputController input;
		Rewired.Player player;
		InputController.GetInputObjects(out input, out player);

		if (input.HotItemUp(player) || input.HotItemDown(player))
		{
			{
				changingFacialHair = !changingFacialHair;
				ModeChange();
				
			}
		}

	    if (input.CancelBtn(player))
        {
	        ManagerSingleton<InventoryManager>.I().hairColor = originalHairColour;
	        ManagerSingleton<InventoryManager>.I().facialHairColour = originalFacialHairColour;
	        
	        ManagerSingleton<InventoryManager>.I().facialHair = originalFacialHair;
	        ManagerSingleton<InventoryManager>.I().hair = originalHair;
	        HairLauncher.didChangeHair = false;
	        UpdateHairs();
	        BeginClose();
        }

	}

    void UpdateHairs () {
        UIPlayer.playerCreator.UpdateHair();
    }

    public void RenderColourItem (int index, Transform root) {
    		availableColours[index].DisplayName(false);

    	    bool owned = ManagerSingleton<Statistics>.I().PlayerHasOwnedThis(availableColours[index]);
    	    bool current = availableColours[index] == originalHair;

    	    if (current) owned = true;

    	    root.Find("btn").GetComponent<Image>().sprite = current ? currentSprite : notCurrentSprite;
    	    root.Find("btn/owned").gameObject.SetActive(owned);
    	    root.Find("btn/price").gameObject.SetActive(!owned);
    	    root.Find("btn/price/priceText").GetComponent<TMP_Text>().text = NumberLibrary.priceOfHairColour.ToString();
			string submit0 = current ? "" : (string)(owned ? UI_HairChooser_New.wearTooltip : UI_HairChooser_New.buyTooltip);
    	    root.Find("btn").GetComponent<ToolTipper>().submit0 = submit0;

    		root.GetComponentInChildren<RenderUIMesh>().Render(GraphicsLibrary.Get().sprayBottleMeshes[availableColours[index].colour], GraphicsLibrary.Get().hairMaterial, null);
	}
}
