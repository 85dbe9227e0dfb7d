/*
 * Shows a purchase dialog for one shop item, lets the player pick a quantity when the item allows
 * multi-buy, and completes the purchase. Init(PurchaseableItem) or Init(ShopItem) stores the item,
 * resets quantity to 1 and fills the parts that never change, then Refresh redraws the price label
 * and the plus/minus states after each quantity change. Buy runs its checks in order (already
 * owned, affordable, item-specific rules, pocket space) before it charges TotalCost(quantity) in
 * the item's currency, tells the shop entry, re-lists the world object and closes. The currency
 * comes from the world purchaser's hook and falls back to gummies, and every shown or charged
 * price goes through TotalCost, so the label and the charge agree.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Stats;

/*This is the new standard way to make bubs buy stuff. It also supports multi-purchasing with a slider-type thing*/

public class UI_Purchase_New2 : UI_Panel, IRecordInstance
{
    public static UI_Purchase_New2 instance;
    /// <summary>
    /// World object the dialog was opened from; when it is null, Currency falls back to gummies and
    /// Buy skips the goods exchange and the re-listing.
    /// </summary>
    private PurchaseableItem purchaser;
    private bool didBuy;
    private ShopInventory.ShopItem sellItem;
    /// <summary>
    /// Units being bought; Init sets it to 1 and only the plus/minus handlers change it, so it
    /// stays 1 for single-purchase items.
    /// </summary>
    private int quantity;
    /// <summary>
    /// Copied from the shop item's multiBuy; when false, the quantity row is hidden and Refresh
    /// returns before touching the plus/minus buttons.
    /// </summary>
    private bool isMultiPurchaseItem;
    public ContainedText singlePrice;
    public AltButtonJuice2 buyBtn;
    public GameObject multiPurchaseGrp;
    public GameObject shopItemGrp;
    public UI_SimpleItemDescriber describer;
    public TMP_Text quantitytxt;
    public AltButtonJuice2 lessBtn;
    public AltButtonJuice2 moreBtn;
    public RenderUIMesh gummiesIcon;
    public TMP_Text playerMoney;
    public RenderUIMesh icon;
    public GameObject furnitureWarning;
    public MyContentSizeFitter fitter;

    public Image[] currencySprites;
    public Sprite gummySprite;

    public GameObject onSale;

    /// <summary>
    /// Set by CustomCanBuy when it refuses and shown by Buy as the error text.
    /// </summary>
    string cantBuyReason;

    static TextObject alreadyUpgraded;
	static TextObject size2First; 
    static TextObject repairFirst;
    static TextObject backpackUpgradeMessage;
    static TextObject buyButton;
    static TextObject tooManyOtugs;
    static TextObject cantAffordIncrease;
    public static TextObject deliverMessage;
    public static TextObject wardrobeMessage;
    public static TextObject onlyXAvailable;
    public static TextObject outOfStock;
    public static TextObject cantAfford;

    /// <summary>
    /// Cap on one-times held at once, checked in CustomCanBuy against the current count and in
    /// CanIncreaseQuantity against the current count plus the desired quantity.
    /// </summary>
    public const int maxOtugs = 3;

    public void RecordInstance()
    {
        instance = this;
    }

    /// <summary>
    /// Entry point for a world shop object: shows the furniture warning for decoration items while
    /// decorating is not allowed, keeps the object for Buy, then runs the shared ShopItem setup.
    /// </summary>
    public void Init(PurchaseableItem p)
    {

        if (p.hook.isDecorationItem)
        {

            if (!SystemToggle.CanDecorate())
            {
                furnitureWarning.SetActive(true);
            }
        }

        purchaser = p;
        Init(p.sellItem);
    }

    /// <summary>
    /// Repeat action of the plus button. A press on the disabled button still runs
    /// CanIncreaseQuantity with displayError, so the player sees the reason (out of stock, can't
    /// afford, stock limit or one-time cap), and quantity is left unchanged.
    /// </summary>
    public void IncreaseQuantity()
    {
        if (moreBtn.IsDisabled())
        {
            CanIncreaseQuantity(quantity + 1, true);
            return;
        }

        quantity++;
        Refresh();
    }

    public override void OnPanelIsClosing()
    {
        foreach (RenderUIMesh m in GetComponentsInChildren<RenderUIMesh>())
        {
            m.End(.05f);
        }
    }

    /// <summary>
    /// Repeat action of the minus button; Refresh disables it at quantity 1, so this path never
    /// takes quantity below 1.
    /// </summary>
    public void DecreaseQuantity()
    {
        if (lessBtn.IsDisabled())
        {
            return;
        }

        quantity--;
        Refresh();
    }

    /// <summary>
    /// With no purchaser or no hook the price is treated as gummies.
    /// </summary>
    PurchaseHook.Currency Currency()
    {
        if (purchaser == null || purchaser.hook == null)
        {
            return PurchaseHook.Currency.gummies;
        }
        return purchaser.hook.currency;
    }

    /// <summary>
    /// Example: unit price 4, quantity 2, balance 10 gives 8 &lt;= 10, so the purchase is
    /// affordable.
    /// </summary>
    private bool CanAfford()
    {

        return TotalCost(quantity) <= AmountOfCurrency();
    }

    /// <summary>
    /// Gummies come from the money field, the four clubhouse tokens are counted in the clubhouse
    /// token inventory, and gember, candies, arcade tickets and baubles are counted in the player
    /// inventory as their token item. Any other currency reads as 0, so any nonzero price fails.
    /// </summary>
    private int AmountOfCurrency()
    {

        // Creates an empty token inventory on first use so the token counts below read from a
        // container instead of null.
        if (ManagerSingleton<InventoryManager>.I().clubhouseTokenInventory == null)
        {
            ManagerSingleton<InventoryManager>.I().clubhouseTokenInventory = new InventoryContainer();
        }

        switch (Currency())
        {
            case PurchaseHook.Currency.gummies:
                {
                    return ManagerSingleton<InventoryManager>.I().money;
                };
            case PurchaseHook.Currency.frunbunsToken:
                {
                    return ManagerSingleton<InventoryManager>.I().clubhouseTokenInventory.NumberOfThisItem(ItemLibrary.Get().frunbunsToken);
                }
            case PurchaseHook.Currency.mimpinsToken:
                {
                    return ManagerSingleton<InventoryManager>.I().clubhouseTokenInventory.NumberOfThisItem(ItemLibrary.Get().mimpinsToken);
                }
            case PurchaseHook.Currency.peaksnubsToken:
                {
                    return ManagerSingleton<InventoryManager>.I().clubhouseTokenInventory.NumberOfThisItem(ItemLibrary.Get().peaksnubsToken);
                }
            case PurchaseHook.Currency.mossproutsToken:
                {
                    return ManagerSingleton<InventoryManager>.I().clubhouseTokenInventory.NumberOfThisItem(ItemLibrary.Get().mossproutsToken);
                }
            case PurchaseHook.Currency.gember:
            case PurchaseHook.Currency.candies:
            case PurchaseHook.Currency.arcadeTickets:
            case PurchaseHook.Currency.baubles:
                {
                    return InventoryManager.PlayerInv().NumberOfThisItem(ItemLibrary.Get().CurrencyToToken(Currency()));
                }
            default: return (0);
        }
    }

    /// <summary>
    /// Fills the static texts shared by every instance and used by Buy, CustomCanBuy and
    /// CanIncreaseQuantity; they stay null until this runs. The new keyword hides the base panel's
    /// method of the same name.
    /// </summary>
    public static new void LocalizeStrings()
    {

        alreadyUpgraded = TextObject.Create("UI_Misc/purchase_alreadyUpgraded", "You've already upgraded your house to this size!");
        size2First = TextObject.Create("UI_Misc/purchase_size2First", "You need to upgrade your house to size 2 first!");
        repairFirst = TextObject.Create("UI_Misc/purchase_repairFirst", "You need to repair your shack first!");
        cantAfford = TextObject.Create("UI_Misc/purchase_cantAfford", "You can't afford this!");
        tooManyOtugs = TextObject.Create("UI_Misc/purchase_tooManyOtugs", "You can't have more than {0} one-times at a time.");
        cantAffordIncrease = TextObject.Create("UI_Misc/purchase_cantAffordIncrease", "Can't afford", "this means something bub has ran out of gummies and can only afford the previous total or less");
        onlyXAvailable = TextObject.Create("UI_Misc/purchase_onlyXAvailable", "Only {0} available!");
        backpackUpgradeMessage = TextObject.Create("UI_Misc/purchase_backpackUpgrade", "Your {0} has gained {1} more inventory slots!");
        deliverMessage = TextObject.Create("UI_Misc/purchase_deliverMessage", "{0} will be added to your furniture library!");
        wardrobeMessage = TextObject.Create("UI_Misc/purchase_wardrobeMessage", "{0} has been added to your wardrobe!");
        buyButton = TextObject.Create("UI_Misc/purchase_buyButton", "buy: <color=#571593>{0}</color>", "byu <the amount the thing costs>?");
        outOfStock = TextObject.Create("UI_Misc/purchase_outOfStock", "Out of stock!");

    }


    /// <summary>
    /// House upgrades ask the player's building template: 0 allows the buy, -1, -2 and -3 map to
    /// already upgraded, size 2 first and repair first, and any other value stores "unknown". A
    /// one-time is refused once the count already held reaches maxOtugs, so holding 3 refuses and
    /// holding 2 allows. Every other item passes, and a refusal leaves its message in
    /// cantBuyReason.
    /// </summary>
    bool CustomCanBuy()
    {
        if (ItemForSale().IsTaggedAs(ItemTag.houseUpgrade))
        {
            int canBuyValue = WorldItemManager.PlayerBuildingTemplate.CanBuyThisUpgrade(ItemForSale());
            if (canBuyValue == 0)
            {
                return true;
            }

            switch (canBuyValue)
            {
                case -1:
                    {
                        cantBuyReason = alreadyUpgraded.ToString();
                        break;
                    }
                case -2:
                    {
                        cantBuyReason = size2First.ToString();
                        break;
                    }
                case -3:
                    {
                        cantBuyReason = repairFirst.ToString();
                        break;
                    }
                default:
                    {
                        cantBuyReason = "unknown";
                        break;
                    }

            }

            return false;
        }

        else if (ItemForSale().GetType() == typeof(OtugItem))
        {
            if (CurrentOtugQuantity() >= maxOtugs)
            {
                cantBuyReason = tooManyOtugs.ToString(maxOtugs.ToString());
                return false;
            }

        }

        return true;
    }

    /// <summary>
    /// Returns true after showing its own error tip: clothing found in the wardrobe gets the
    /// wardrobe message, while clothing being worn or decor already in the decor inventory gets the
    /// generic one. Each inventory is checked only when it is not null.
    /// </summary>
    public bool ClothingOrDecorAlreadyOwn()
    {
        TextObject alreadyOwn = TextObject.Create("UI_Misc/purchase_alreadyOwn", "You already own this!");

        WearableItem clothing = ItemForSale() as WearableItem;
        if (clothing != null)
        {
            if (ManagerSingleton<InventoryManager>.I().clothingInventory != null && ManagerSingleton<InventoryManager>.I().clothingInventory.Contains(clothing))
            {
                TextObject inventory = TextObject.Create("UI_Misc/purchase_alreadyOwn_cloth", "You already own this item, it's in your wardrobe!");
                ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(inventory.ToString());
                return true;
            }
            if (ManagerSingleton<InventoryManager>.I().wornItems != null && ManagerSingleton<InventoryManager>.I().wornItems.Contains(clothing))
            {
                ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(alreadyOwn.ToString());
                return true;
            }
        }
        DecorativeItem decor = ItemForSale() as DecorativeItem;
        if (decor != null)
        {
            if (ManagerSingleton<InventoryManager>.I().decorInventory != null && ManagerSingleton<InventoryManager>.I().decorInventory.HasItem(decor))
            {
                ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(alreadyOwn.ToString());
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Every check runs before any currency is taken, and each failure shows one error and returns.
    /// After DepleteMoney the buy and quantity buttons are disabled while the panel closes.
    /// </summary>
    public void Buy()
    {

        if (ClothingOrDecorAlreadyOwn())
        {
            return;
        }

        if (!CanAfford())
        {

            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(cantAfford.ToString());
            return;
        }

        if (!CustomCanBuy())
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(cantBuyReason.ToString());
            return;
        }

        bool normal = true;
        if (InventoryContainer.DoesntGoToNormalInventory(ItemForSale()) || ItemForSale().doesntGoInInventory)
        {
            normal = false;
        }
        // Room is asked for a single unit whatever the quantity, and a refusal only stops items
        // that go to the normal inventory.
        if (!InventoryManager.PlayerInv().CanAcceptItem(ItemForSale(), 1))
        {
            if (normal)
            {
                ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(UI_Processor.fullPockets.ToString());
                return;
            }
        }

        // The charge uses the same TotalCost(quantity) that Refresh printed on the buy button.
        int totalPrice = TotalCost(quantity);
        ManagerSingleton<InventoryManager>.I().DepleteMoney(totalPrice, Currency());

        buyBtn.Disable();

        if (isMultiPurchaseItem)
        {
            lessBtn.Disable();
            moreBtn.Disable();
        }

        Vector3 spawnPos = new Vector3(0f, 0f, 0f);
        spawnPos.x = Screen.width * 0.5f;
        spawnPos.y = -Screen.height * 0.03f;

        AlertPlayer(ItemForSale());

        CollectableItem collectible = ItemForSale();
        WearableItem wearable = collectible as WearableItem;
        // Message shown only when a backpack is already worn: the gain is the new backpack's slot
        // increase minus the largest existing backpack size, e.g. 12 - 8 announces 4 more slots,
        // while zero or less announces nothing.
        if (wearable && wearable.IsBackpack() && ManagerSingleton<InventoryManager>.I().WornBackpack() != null)
        {
            int sizeDifference = wearable.wearableProperties.increasesInventorySize - InventoryManager.GetLargestBackpackSize();
            if (sizeDifference > 0)
            {
                string old = GraphicsLibrary.Get().HighlightRichText_Yellow(ManagerSingleton<InventoryManager>.I().WornBackpack().DisplayName(false));
                string newlyBought = sizeDifference.ToString();
                UI_QueuedAlert.NewAlert_B(backpackUpgradeMessage.ToString(new string[] { old, newlyBought }), 0.1f, true);
            }
        }

        if (purchaser != null)
        {
            HelperMonkey.GoodsExchange(ItemForSale(), Currency(), purchaser.transform.position);
        }

        // The shop entry learns the quantity before ReloadPurchaser re-lists that same entry.
        SellItem().OnBuy(quantity);

        if (purchaser != null)
        {
            ReloadPurchaser(purchaser);
        }

        didBuy = true;
        BeginClose();

        WorldEventChain.ItemPurchased(collectible);
       
    }

    /// <summary>
    /// Logs the shop action for the current scene: the cafe also reports the item id to the Patoot
    /// manager, the seed shop and the four clubhouse scenes log their own action, and other scenes
    /// log none. Clothing and furniture purchases are logged on top, whatever the scene.
    /// </summary>
    public static void LogStats(CollectableItem itm, int quanity)
    {
        switch (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn())
        {
            case (SceneTag.cafe):
                {
                    ManagerSingleton<Statistics>.I().LogAction(ActionType.buyFromDubble, quanity);
                    ManagerSingleton<Patoots.PatootManager>.I().ActionOcurred(Patoots.PatootAction.buyFromDubble_specific, itm.idWithoutLetters, quanity);
                    break;
                }
            case (SceneTag.seedShop):
                {
                    ManagerSingleton<Statistics>.I().LogAction(ActionType.buyFromMeed, quanity);
                    break;
                }

            case (SceneTag.frunbunsClubhouse):
            case (SceneTag.peaksnubs):
            case (SceneTag.mossprouts):
            case (SceneTag.mimpins):
                {
                    ManagerSingleton<Statistics>.I().LogAction(ActionType.buyFromClubhouse, quanity);
                    break;
                }
        }

        if (itm as WearableItem != null)
        {
            ManagerSingleton<Statistics>.I().LogAction(ActionType.buyClothing, quanity);
        }

        if (itm.IsTaggedAs(ItemTag.furniture))
        {
            ManagerSingleton<Statistics>.I().LogAction(ActionType.buyFurniture, quanity);
        }

    }

    /// <summary>
    /// Furniture is tested first, so a furniture-tagged item never gets the wardrobe message; the
    /// wardrobe branch compares exact types, so subclasses of WearableItem or HairMeshItem get no
    /// notice.
    /// </summary>
    public static void AlertPlayer(CollectableItem itm)
    {
        string itmName = GraphicsLibrary.Get().HighlightRichText_Yellow(itm.DisplayName(false));

        if (itm.IsTaggedAs(ItemTag.furniture))
        {
            string message = deliverMessage.ToString(itmName);
            ManagerSingleton<InventoryManager>.I().newFurnitureAlert = true;
            UI_QueuedAlert.NewAlert_B(message, 0.1f, true);
        }

        else if (itm.GetType() == typeof(WearableItem) || itm.GetType() == typeof(HairMeshItem))
        {
            string message = wardrobeMessage.ToString(itmName);
            ManagerSingleton<InventoryManager>.I().newClothingAlert = true;
            UI_QueuedAlert.NewAlert_B(message, 0.1f, true);
        }

    }

    /// <summary>
    /// Reads the hook before the world object is destroyed, then has the shop manager create a new
    /// sellable for the same shop entry with that hook.
    /// </summary>
    void ReloadPurchaser(PurchaseableItem itm)
    {
        PurchaseHook hook = purchaser.hook;
        Destroy(purchaser.gameObject);

        ManagerSingleton<ShopManager>.I().CreateSellable(SellItem(), hook);
    }


    /// <summary>
    /// Binds the repeat actions and sets the flags and quantity = 1 before Init and Refresh read
    /// them. Single-purchase items get 100 lower padding because their quantity row is hidden. Each
    /// currency sprite becomes the gummy sprite for gummies and the currency's token sprite
    /// otherwise.
    /// </summary>
    public void Init(ShopInventory.ShopItem itm)
    {
        moreBtn.SetRepeatAction(IncreaseQuantity);
        lessBtn.SetRepeatAction(DecreaseQuantity);

        didBuy = false;

        onSale.SetActive(itm.onSale);

        sellItem = itm;
        quantity = 1;
        isMultiPurchaseItem = sellItem.multiBuy;

        Init();
        Refresh();

        fitter.lowerPadding = isMultiPurchaseItem ? 0 : 100;
        fitter.Resize(waitOneFrame: true);

        for (int i = 0; i < currencySprites.Length; i++)
        {
            switch (Currency())
            {
                case PurchaseHook.Currency.gummies:
                {
                    currencySprites[i].sprite = gummySprite;
                        break;
                }
                case PurchaseHook.Currency.gember:
                case PurchaseHook.Currency.candies:
                case PurchaseHook.Currency.arcadeTickets:
                case PurchaseHook.Currency.baubles:
                    currencySprites[i].sprite = ItemLibrary.Get().CurrencyToToken(Currency()).Sprite;
                    break;
                default:
                    currencySprites[i].sprite = ItemLibrary.Get().CurrencyToToken(Currency()).Sprite;
                    break;
            }
        }
    }

    /// <summary>
    /// Fills what does not depend on quantity: balance line and currency icon, unit price from
    /// TotalCost(1), item icon, description and the shop display group. Gember, candies and baubles
    /// draw their token mesh with the bigger swatch; every other non-gummy currency, arcade tickets
    /// and clubhouse tokens included, draws it with the token's replacement texture.
    /// </summary>
    void Init()
    {
        // player's converted gummies
        CollectableItem currencyToken = null;
        int playerMoneyAmount = 0;
        if (Currency() == PurchaseHook.Currency.gummies)
        {
            gummiesIcon.Render(GraphicsLibrary.Get().gummiesMesh, GraphicsLibrary.Get().justForGummies, null);

            playerMoneyAmount = AmountOfCurrency();
            playerMoney.text = $"{playerMoneyAmount} {ItemLibrary.Get().gummy.QuantifiedName(playerMoneyAmount)}";
        }
        else
        {
            switch (Currency())
            {
                case PurchaseHook.Currency.gember:
                case PurchaseHook.Currency.candies:
                case PurchaseHook.Currency.baubles:
                    currencyToken = ItemLibrary.Get().CurrencyToToken(Currency());
                    playerMoneyAmount = AmountOfCurrency();
                    gummiesIcon.Render(currencyToken.mesh, GraphicsLibrary.Get().biggerSwatch, null);
                    playerMoney.text = $"{playerMoneyAmount} {currencyToken.QuantifiedName(playerMoneyAmount)}";
                    break;
                default:
                    currencyToken = ItemLibrary.Get().CurrencyToToken(Currency());
                    playerMoneyAmount = AmountOfCurrency();
                    gummiesIcon.Render(currencyToken.mesh, null, currencyToken.replacementTexture);
                    playerMoney.text = $"{playerMoneyAmount} {currencyToken.QuantifiedName(playerMoneyAmount)}";
                    break;
            }
        }

        singlePrice.SetText(TotalCost(1).ToString());

        if (ItemForSale().useReplacementTexture)
        {  
            icon.Render(ItemForSale().GetUIMesh(), null, ItemForSale().replacementTexture);
            ItemForSale().SpecialMeshRender(icon.GetRendereredMesh());
        }
        else
        {
            icon.Render(ItemForSale().GetUIMesh(), GraphicsLibrary.Get().biggerSwatch);
            ItemForSale().SpecialMeshRender(icon.GetRendereredMesh());
        }

        describer.RenderDescription_Generic(ItemForSale());

        if (ItemForSale().IsTaggedAs(ItemTag.playerShopDisplay))
        {
            shopItemGrp.SetActive(true);
        }
        else
        {
            shopItemGrp.SetActive(false);
        }
    }

    /// <summary>
    /// The multi-purchase row's parent fitter gets 130 padding while the row is shown;
    /// single-purchase items stop after that. Minus is disabled at 1, and plus is disabled when one
    /// more unit would fail CanIncreaseQuantity, checked without showing an error.
    /// </summary>
    public void Refresh()
    {
        string total = TotalCost(quantity).ToString();

        total = buyButton.ToString(total.ToString());
        buyBtn.GetComponentInChildren<ContainedText>().SetText(total);
        buyBtn.ResizeBacking(10);

        multiPurchaseGrp.SetActive(isMultiPurchaseItem);
        multiPurchaseGrp.transform.parent.GetComponent<MyContentSizeFitter>().matchThis_padding = isMultiPurchaseItem ? new Vector2(0, 130) : new Vector2(0, 0);

        if (!isMultiPurchaseItem)
        {
            return;
        }

        quantitytxt.text = quantity.ToString();

        if (quantity == 1)
        {
            lessBtn.Disable();
        }
        else
        {
            lessBtn.UnDisable();
        }

        if (!CanIncreaseQuantity(quantity + 1))
        {
            moreBtn.Disable();
        }
        else
        {
            moreBtn.UnDisable();
        }
    }

    int CurrentOtugQuantity()
    {
        if (ManagerSingleton<InventoryManager>.I().otugs == null)
        {
            return 0;
        }

        return ManagerSingleton<InventoryManager>.I().otugs.Count;
    }

    /// <summary>
    /// Checks in order: stock at 0, affording one more than the current quantity, desiredQuantity
    /// above stock, then the one-time cap; the first failure returns false and shows its message
    /// only with displayError. Example: stock 3 and desired 4 shows "Only 3 available!"; holding 2
    /// one-times with desired 2 gives 4 &gt; 3 and is refused.
    /// </summary>
    bool CanIncreaseQuantity(int desiredQuantity, bool displayError = false)
    {
        if (SellItem().quantity == 0)
        {
            if (displayError)
            {
                ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(outOfStock.ToString());

            }

            return false;
        }

        if (CantAffordMore())
        {
            if (displayError)
            {
                ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(cantAffordIncrease.ToString());

            }

            return false;
        }

        if (desiredQuantity > SellItem().quantity)
        {
            if (displayError)
            {
                ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(onlyXAvailable.ToString(SellItem().quantity.ToString()));

            }

            return false;
        }

        if (ItemForSale().GetType() == typeof(OtugItem))
        {
            if (CurrentOtugQuantity() + desiredQuantity > maxOtugs)
            {
                if (displayError)
                {
                    ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(tooManyOtugs.ToString(maxOtugs.ToString()));

                }

                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Example: unit price 4, quantity 2, balance 10 gives 12 &gt; 10, so plus is blocked.
    /// </summary>
    bool CantAffordMore()
    {
        return TotalCost(quantity + 1) > AmountOfCurrency();

    }

    CollectableItem ItemForSale()
    {
        return SellItem().item;
    }

    ShopInventory.ShopItem SellItem()
    {
        return sellItem;
    }

    /// <summary>
    /// Only the topmost modal reacts, so a cancel press does not close this dialog while another
    /// panel is above it.
    /// </summary>
    void Update()
    {
        if (ManagerSingleton<UIManager>.I().highestModal != this)
        {
            return;
        }

        InputController input;
        Rewired.Player player;

        InputController.GetInputObjects(out input, out player);

        if (input.CancelBtn(player))
        {
            BeginClose();
            return;
        }
    }

    /// <summary>
    /// Unit price for the sale flag and currency, times quant, floored; a fractional unit price of
    /// 2.5 at quantity 3 gives 7.5, charged as 7.
    /// </summary>
    int TotalCost(int quant)
    {
        return Mathf.FloorToInt((ItemForSale().BuyPrice(SellItem().onSale, Currency()) * quant));
    }
}
