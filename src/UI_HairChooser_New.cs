/*
 * Lets the player preview and buy hair or facial hair. Init picks the mode and builds the list
 * from the currently worn hair plus matching hair-shop items. It also saves the original hair and
 * colour so cancel can restore them. Selecting a cell writes that hair straight into the inventory
 * so the UI player previews it. Submitting keeps the hair if it is owned; otherwise it is paid
 * for, with a confirmation when it costs anything. HairLauncher.didChangeHair records the outcome,
 * set true on keep or pay and false on cancel.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Rewired;
using System.Collections.Generic;

public class UI_HairChooser_New : UI_Panel, IRecordInstance
{
    public static UI_HairChooser_New instance;
    public void RecordInstance() { instance = this; }

    public Sprite notCurrentSprite;
    public Sprite currentSprite;

    public Transform playerHook;
    /// <summary>
    /// Saved in Init and written back to the inventory on cancel.
    /// </summary>
    public int originalHairColour = -1;

    public ListBehaviourHandler hairList;

    public Vector2 grpOffset;
    public float space;
    public float unselectedScale = 0.18f;
    public float selectedScale = 0.25f;
    
    /// <summary>
    /// Decides whether every inventory read and write in this panel targets facial hair or hair.
    /// </summary>
    bool changingFacialHair;

    public RenderUIMesh gummiesIcon;
    public TMP_Text playerMoney;

    public static TextObject takeOffHat;
    public static TextObject titleA;
    public static TextObject titleB;
    public static TextObject conf;
    public static TextObject wearTooltip;
    public static TextObject buyTooltip;
    public static TextObject removeTooltip;

	public static TextObject conf2;

	/// <summary>
	/// Fills the static texts that Init, SubmitHair and RenderHairItem read.
	/// </summary>
	public static void LocalizeStrings()
    {
        takeOffHat = TextObject.Create("UI_HairChooser/takeOffHat", "I should take off my hat first...", "");
        titleA = TextObject.Create("UI_HairChooser/titleA", "Choose a new hairdoodle:", "");
        titleB = TextObject.Create("UI_HairChooser/titleB", "Choose some new face fuzz", "");
        conf = TextObject.Create("UI_HairChooser/confirm", "Purchase new hair for {0}?", "");
        conf2 = TextObject.Create("UI_HairChooser/confirmColor", "Purchase new color for {0}?", "");
        wearTooltip = TextObject.Create("UI_HairChooser/wearTooltip", "wear", "");
        buyTooltip = TextObject.Create("UI_HairChooser/buyTooltip", "buy", "");
        removeTooltip = TextObject.Create("UI_HairChooser/removeTooltip", "remove facial hair", "");

    }

    HairMeshItem[] hairsToUse;
    HairMeshItem originalHair;

    public TMP_Text[] header;

    public void Init(bool facialHair)
    {

        foreach (TMP_Text txt in header) txt.text = (facialHair) ? titleB : titleA;

        changingFacialHair = facialHair;

        hairsToUse = GetHairs();

        originalHair = (facialHair) ? ManagerSingleton<InventoryManager>.I().facialHair : ManagerSingleton<InventoryManager>.I().hair;

        // Logs the currently worn hair as collected, as Pay does for bought hair. SubmitHair later
        // checks PlayerHasOwnedThis.
        if (originalHair != null) ManagerSingleton<Stats.Statistics>.I().LogCollectionOfItem(originalHair, 1);

        originalHairColour = (changingFacialHair) ? ManagerSingleton<InventoryManager>.I().facialHairColour : ManagerSingleton<InventoryManager>.I().hairColor;

        // Adds these handlers to the list's render, select and submit delegates.
        hairList.renderDelegate += RenderHairItem;
        hairList.selectDelegate += SelectHair;
        hairList.submitDelegate += SubmitHair;

        hairList.FillList(hairsToUse.Length);
        
        gummiesIcon.Render(GraphicsLibrary.Get().gummiesMesh, GraphicsLibrary.Get().justForGummies);
        int money = ManagerSingleton<InventoryManager>.I().money;

        playerMoney.text = string.Format("{0} {1}", money, ItemLibrary.Get().gummy.QuantifiedName(money));
    }

    public override void OnPanelIsClosing()
    {
        RenderUIMesh[] rums = GetComponentsInChildren<RenderUIMesh>();
        foreach (RenderUIMesh rum in rums)
        {
            rum.End(0.05f);
        }
    }

    /// <summary>
    /// Starts with the worn item; for facial hair it is added only if one is worn. Then come
    /// hair-shop items whose display type matches the mode, and the result goes through
    /// HelperMonkey.ClearDuplicates.
    /// </summary>
    private HairMeshItem[] GetHairs()
    {
        List<HairMeshItem> h = new List<HairMeshItem>();

        if (changingFacialHair)
        {
            if (ManagerSingleton<InventoryManager>.I().facialHair != null) h.Add(ManagerSingleton<InventoryManager>.I().facialHair);
        }
        else
        {
            h.Add(ManagerSingleton<InventoryManager>.I().hair);
        }


        for (int i = 0; i < ManagerSingleton<ShopManager>.I().hairShop.availableItems.Length; i++)
        {
            if (ManagerSingleton<ShopManager>.I().hairShop.availableItems[i].item.displayType == ((!changingFacialHair) ? PurchaseDisplayType.hair : PurchaseDisplayType.facialhair))
                h.Add(ManagerSingleton<ShopManager>.I().hairShop.availableItems[i].item as HairMeshItem);
        }

        h = HelperMonkey.ClearDuplicates(h);

        return h.ToArray();
    }



    /// <summary>
    /// The index is ignored. It acts on the inventory's current hair, which SelectHair has already
    /// set to the highlighted cell. Owned hair is kept and the panel closes. Otherwise, a nonzero
    /// affordable price opens a confirmation that calls Pay, a zero price pays at once, and an
    /// unaffordable one shows cantAfford.
    /// </summary>
    private void SubmitHair(int index, Transform root)
    {
        HairMeshItem item = (changingFacialHair) ? ManagerSingleton<InventoryManager>.I().facialHair : ManagerSingleton<InventoryManager>.I().hair;
        if (ManagerSingleton<Stats.Statistics>.I().PlayerHasOwnedThis(item))
        {
            HairLauncher.didChangeHair = true;
            BeginClose();
        }
        else
        {
			int cost = item.BuyPrice();
            if (ManagerSingleton<InventoryManager>.I().money >= cost)
            {
                if (cost != 0)
                {
                    UI_ConfirmationDialog dialogue = ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1);
					string itemName = string.Format("{0} {1}", cost, ItemLibrary.Get().gummy.QuantifiedName(cost));
                    itemName = "<color=purple>" + itemName + "</color>";
                    dialogue.Init(conf.ToString(itemName));

					// The lambda captures cost, so confirming charges the price shown in the
					// dialog.
					dialogue.action += () => Pay(cost);
                }
                else Pay(cost);
            }
            else { ManagerSingleton<UIManager>.I().GetPanel<UI_InfoDialog>().ShowText(UI_Purchase_New2.cantAfford.ToString()); }
            
        }
    }

	/// <summary>
	/// Marks the hair as changed and starts closing, then deducts the amount and logs the worn hair
	/// as collected.
	/// </summary>
	public void Pay(int amount)
    {

        HairLauncher.didChangeHair = true;
        BeginClose();
        ManagerSingleton<InventoryManager>.I().DepleteMoney(amount);
        ManagerSingleton<Stats.Statistics>.I().LogCollectionOfItem((changingFacialHair) ? ManagerSingleton<InventoryManager>.I().facialHair : ManagerSingleton<InventoryManager>.I().hair, 1);
        
    }

    /// <summary>
    /// Applies the highlighted hair at once for preview; cancel undoes this.
    /// </summary>
    private void SelectHair(int index, Transform root)
    {
        
        if (changingFacialHair) ManagerSingleton<InventoryManager>.I().facialHair = hairsToUse[index];
        else ManagerSingleton<InventoryManager>.I().hair = hairsToUse[index];
        UpdateHairs();
    }

    void Update()
    {
        if (closing) return;

        // The player is drawn every frame, even while a newer modal is open.
        UIPlayer.I().BeDrawn(playerHook);

        // Input is ignored while a newer modal, such as the purchase confirmation, is on top.
        if (ManagerSingleton<UIManager>.I().NewerModalsExist(this)) return;

        InputController input;
        Rewired.Player player;
        InputController.GetInputObjects(out input, out player);

        // Restores both the original hair and its colour for the active mode before closing.
        if (input.CancelBtn(player))
        {
            if (changingFacialHair)
            {
                ManagerSingleton<InventoryManager>.I().facialHairColour = originalHairColour;

                ManagerSingleton<InventoryManager>.I().facialHair = originalHair;
            }
            else
            {
                ManagerSingleton<InventoryManager>.I().hairColor = originalHairColour;
                ManagerSingleton<InventoryManager>.I().hair = originalHair;
            }
            HairLauncher.didChangeHair = false;
            UpdateHairs();
            BeginClose();
        }
    }

    private void UpdateHairs()
    {
        UIPlayer.playerCreator.UpdateHair();
    }


    /// <summary>
    /// Builds a spray-bottle mesh for the index under btn/bottle on layer 5, Unity's built-in UI
    /// layer. It sets the bottle spinning from a random starting yaw.
    /// </summary>
    public void RenderHairColourItem(int index, Transform root)
    {
        GameObject g = HelperMonkey.MakeMesh_CustomMaterial(GraphicsLibrary.Get().sprayBottleMeshes[index], GraphicsLibrary.Get().hairMaterial);

        g.transform.parent = root.Find("btn/bottle");
        g.transform.localPosition = Vector3.zero;
        g.transform.localScale = Vector3.one;
        g.layer = 5;
        g.AddComponent<SpinAThing>().speed = 127.27f;
        g.transform.localEulerAngles = new Vector3(20f, Random.Range(0f, 360f), 0f);

    }
    
    /// <summary>
    /// A cell counts as owned if the stats record it, if it is the original hair, or if it is the
    /// removal item. The original uses the current sprite and an empty tooltip. Owned cells hide
    /// the price.
    /// </summary>
    public void RenderHairItem(int index, Transform root)
    {
        HairMeshItem item = hairsToUse[index];

        string displayName = item.DisplayName(false);

        bool owned = ManagerSingleton<Stats.Statistics>.I().PlayerHasOwnedThis(hairsToUse[index]);

        // The item with this referenceUUID always counts as owned and uses the remove tooltip.
        bool removeFacialHair = item.referenceUUID == "99be83009ea43214186ad8ba999f3fb5";

        if (removeFacialHair) owned = true;
         bool same = item == originalHair;

        if (same) owned = true;

        root.Find("btn").GetComponent<Image>().sprite = (same) ? currentSprite : notCurrentSprite;
        root.Find("btn/owned").gameObject.SetActive(owned);
        root.Find("btn/price").gameObject.SetActive(!owned);
        root.Find("btn/price/priceText").GetComponent<TMP_Text>().text = hairsToUse[index].BuyPrice().ToString();

        string tt = (same) ? "" : ((owned) ? wearTooltip : buyTooltip);
        if (removeFacialHair) tt = removeTooltip;
        root.Find("btn").GetComponent<ToolTipper>().submit0 = tt;

        root.Find("btn/sprite").GetComponent<Image>().sprite = hairsToUse[index].Sprite;
    }
}
