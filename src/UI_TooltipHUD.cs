/*
 * Drives the on-screen interaction prompts for whatever the player is looking at. Each frame,
 * Update toggles the decor, farming-mode and edit-decor hints according to the scene.
 * DeterminePlayerInteractions then rebuilds three PlayerInteraction objects whenever the looked-at
 * interactable, the selected hotbar item's template or interactableChangedRecently changes, and
 * SetupTooltip fills the matching ToolTip slot for each. The same rebuild fetches the
 * interactable's header strings and sets headersUpdated, so the rest of that Update redraws the
 * header once. Pos keeps cursorThang over the target's tooltip position, in canvas units.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_TooltipHUD : UI_Panel,IRecordInstance
{

    [Serializable]
    public class ToolTip
    {
        public TMP_Text text;
        public GameObject grp;
        public GameObject root;
        public Image btnSprite;
        public GameObject energyCircle;
        public bool energy;
        public TMP_Text energyCost;
        public UI_LinearMeter holdMeter;
        public GameObject holdIcon;

        /// <summary>
        /// True when the slot has no action and its target is unchanged. UpdateMeterIfApplicable
        /// also uses it to show slot 0's meter as full rather than empty.
        /// </summary>
        public bool isInteractComplete;
        /// <summary>
        /// Time.time of the last SetupTooltip call that had an action or a changed target.
        /// </summary>
        public float lastActiveTime;
        /// <summary>
        /// Instance ID of the last non-null target. A value of 0 stands for none, which matches how
        /// SetupTooltip encodes a null target.
        /// </summary>
        public int lastTarget = 0;

        public bool CanClear()
        {
            // Example: with lastActiveTime at 10.0, CanClear stays false until Time.time passes
            // 10.5.
            return Time.time - lastActiveTime > WAIT_TO_REMOVE_OLD_TOOLTIP;
        }

        /// <summary>
        /// The string "null" is a sentinel meaning the slot has no action. Code compares it as text
        /// throughout.
        /// </summary>
        public string actionString = "null";
    }

    public static UI_TooltipHUD instance;
    const float WAIT_TO_REMOVE_OLD_TOOLTIP = 0.5f; // time.time in seconds instead of deltatime, for easier calculation
    public GameObject newFurnitureNotifcation;
    public Interactable lastLookedAtInteractable;
    public CollectableItem lastSelectedHotbarItem;
    /// <summary>
    /// Forces DeterminePlayerInteractions to rebuild even when the target and the item are
    /// unchanged.
    /// </summary>
    public static bool interactableChangedRecently = false;

    public RectTransform cursorThang;


    public GameObject decorTooltip;
    public GameObject farmingModeTooltip;
    public GameObject editDecorTooltip;

    /// <summary>
    /// Comes from FetchHeaders: index 0 holds the detail mode, 1 the header text and 2 a value used
    /// by that mode. The array is empty when nothing is looked at.
    /// </summary>
    public string[] headers;
    public GameObject header;
    public GameObject header_detailsGeneric;
    public GameObject header_detailsGummies;
    public GameObject header_detailProgressMeter;

    public ToolTip[] tooltips;

    public Sprite gummySprite;

    public Sprite[] emojis;

    /// <summary>
    /// Converts the TMP preferred width into background width inside SetHeaderText.
    /// </summary>
    public float textWidthMultplier;
    public float paddingThing = 30;
	public float textPadding = 0;

    public TMP_Text headerText;

    /// <summary>
    /// Set whenever headers is replaced. Update clears it after redrawing the header.
    /// </summary>
    bool headersUpdated = false;

    /// <summary>
    /// Static, so the last interactions persist on the class. UpdateMeterIfApplicable reads the
    /// first two.
    /// </summary>
    public static PlayerInteraction interact0;
    public static PlayerInteraction interact1;
    public static PlayerInteraction interact2;

    public override float fontSizeScale => 1.15f;

    public override int panelSizeScale => 125;

    public void RecordInstance()
    {
        instance = this;
    }

    void Awake()
	{

        // Shows the new-furniture badge according to the inventory flag once, when the panel
        // wakes.
        newFurnitureNotifcation.SetActive(InventoryManager.I().newFurnitureAlert);
    }

    void Start()
    {
        
        FarmingModeText();
    }

    bool FarmingMode()
    {
        return SceneDataLibrary.Get().PrecisionNow(); // Leave this
    }

    /// <summary>
    /// Slots 0 and 1 take hold progress from their interaction when it is a repeat action.
    /// Otherwise slot 0 shows full or empty according to isInteractComplete, and slot 1 shows
    /// empty. Slot 2's meter is not touched.
    /// </summary>
    void UpdateMeterIfApplicable()
    {
        if (interact0 != null && interact0.repeatAction) { interact0.SetMeterValues(tooltips[0].holdMeter); }
        else { tooltips[0].holdMeter.SetValues(tooltips[0].isInteractComplete ? 1 : 0,1); }

        if (interact1 != null && interact1.repeatAction) { interact1.SetMeterValues(tooltips[1].holdMeter); }
        else { tooltips[1].holdMeter.SetValues(0, 1); }
    }

    /// <summary>
    /// Does nothing when no HUD is recorded. Otherwise the hint switches between "exit" and "enter"
    /// according to inPrecisionMode.
    /// </summary>
    public static void FarmingModeText()
    {
        if (instance == null)
            return;

        instance.farmingModeTooltip.GetComponentInChildren<ContainedText>().SetText(InputController.I().inPrecisionMode ? TextObject.Create("UI_Tooltips/exitFarmingMode", "exit farming mode").ToString() : TextObject.Create("UI_Tooltips/enterFarmingMode", "enter farming mode").ToString());
    }

    void Update()
    {

        bool inHouse = ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerHouse;
        bool inShop = ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerShop;
        // True in the farm, house and shop scenes, so it also covers both indoor flags above.
        bool outside = ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerFarm || ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerHouse || ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerShop;
        
        decorTooltip.SetActive(outside && PlayerShopManager.I().shopActuallyClosed);
        farmingModeTooltip.SetActive(!inHouse && FarmingMode());
        // Edit-decor always shows in the house. In the shop it shows only once the shop is
        // actually closed.
        editDecorTooltip.SetActive(inHouse || (inShop && PlayerShopManager.I().shopActuallyClosed));


        // Runs before Pos, so the cursor follows a newly looked-at interactable in the same frame.
        DeterminePlayerInteractions();
        Pos();

        if (lastLookedAtInteractable == null)
        {
            tooltips[0].actionString = "null";
            tooltips[1].actionString = "null";
        }

        bool dontShowTooltip = lastLookedAtInteractable == null || !lastLookedAtInteractable.CanBeInteractedWith() || (tooltips[0].actionString == "null" && tooltips[1].actionString == "null");
        // Any header keeps the tooltip counted as shown, even when no slot has an action.
        if (headers.Length > 0)
        { dontShowTooltip = false; }

        // Hides the header and reflows the grid when there is nothing to show. The branch below
        // can turn the header on again in a frame where headers was just replaced.
        if (dontShowTooltip && header.activeSelf)
        {
            header.SetActive(false);
            GetComponentInChildren<CustomGridLayoutGroup>().UpdateGrid();
        }

        UpdateMeterIfApplicable();

        // The rest of Update runs only in a frame where DeterminePlayerInteractions replaced
        // headers.
        if (!headersUpdated) return;
        headersUpdated = false;

        header.SetActive(headers.Length > 0);
        // An empty headers array hides the header and returns here, before headers[0] is read.
        if (!header.activeSelf) {  GetComponentInChildren<CustomGridLayoutGroup>().UpdateGrid(); return; }


        string mode = headers[0];
        // lastLookedAtInteractable is not null here, because a non-empty headers array only comes
        // from its FetchHeaders.
        ToggleHeaderDetails(mode,lastLookedAtInteractable.interactor as IInteractable);

        // send the thing and what it wants to utilize as a RectTransform, and then use a thing otherwise for the other
        SetHeaderText(headers[1],headerText, header.transform.Find("0_grp/GameObject") as RectTransform);

		GetComponentInChildren<CustomGridLayoutGroup>().UpdateGrid();
    }

    /// <summary>
    /// Maps a mode name to a currency icon. "gummies" uses this panel's own sprite, and the token
    /// modes ask ItemLibrary for the matching currency token. Every other mode, including "details"
    /// and the progress modes, gets null.
    /// </summary>
    Sprite GetCurrencySprite(string mode)
    {
        switch (mode)
        {
            case "gummies":
                return gummySprite;
            case "frunbunsToken":
                return ItemLibrary.Get().CurrencyToToken(PurchaseHook.Currency.frunbunsToken).Sprite;
            case "peaksnubsToken":
                return ItemLibrary.Get().CurrencyToToken(PurchaseHook.Currency.peaksnubsToken).Sprite;
			case "mimpinsToken":
                return ItemLibrary.Get().CurrencyToToken(PurchaseHook.Currency.mimpinsToken).Sprite;
            case "mossproutsToken":
                return ItemLibrary.Get().CurrencyToToken(PurchaseHook.Currency.mossproutsToken).Sprite;
            case "arcadeTickets":
                return ItemLibrary.Get().CurrencyToToken(PurchaseHook.Currency.arcadeTickets).Sprite;
            case "candies":
                return ItemLibrary.Get().CurrencyToToken(PurchaseHook.Currency.candies).Sprite;
            case "baubles":
                return ItemLibrary.Get().CurrencyToToken(PurchaseHook.Currency.baubles).Sprite;
            default:
                return null;
        }
    }

    /// <summary>
    /// Activates only the detail block that matches the mode and fills it: an emoji for "details",
    /// the amount text for currency modes, and text plus a meter for the two progress modes. An
    /// unknown mode is logged and all three blocks stay hidden.
    /// </summary>
    void ToggleHeaderDetails(string mode, IInteractable obj)
    {


        IProgressShow progressObj = obj as IProgressShow;

        bool
            generic = false,
            gummies = false,
            progressMeter = false;

        Sprite currencySprite = GetCurrencySprite(mode);

        switch (mode)
        {
            case "simple":
                break;

            case "details":

                generic = true;
                header_detailsGeneric.transform.Find("emoji").GetComponent<Image>().sprite = GetEmoji(headers[2]);

                break;

            case "gummies":
            case "frunbunsToken":
            case "peaksnubsToken":
            case "mimpinsToken":
            case "mossproutsToken":
            case "arcadeTickets":
            case "candies":
            case "baubles":

                gummies = true;
                header_detailsGummies.GetComponent<ContainedText>().text = headers[2];
                break;

            case "progressMeter_wet":

                progressMeter = true;

                // Without an IProgressShow the block still shows, but its text and meter keep
                // their earlier values.
                if (progressObj == null)
                    break;

                // The "[d]" token in the wet template is replaced with headers[2]. The dry case
                // below uses a different template in the same way.
                header_detailProgressMeter.transform.Find("txt").GetComponent<TMP_Text>().text = TextLibrary.progressDayHelper.Replace("[d]", headers[2]);
                header_detailProgressMeter.transform.Find("meterbg/meter").GetComponent<UI_LinearMeter>().HardSet(progressObj.GetProgress(), 1);

                break;

            case "progressMeter_dry":

                progressMeter = true;

                if (progressObj == null)
                    break;

                header_detailProgressMeter.transform.Find("txt").GetComponent<TMP_Text>().text = TextLibrary.richText_progressString.Replace("[d]", headers[2]);
                header_detailProgressMeter.transform.Find("meterbg/meter").GetComponent<UI_LinearMeter>().HardSet(progressObj.GetProgress(), 1);

                break;


            default:

                Debug.LogError(mode);
                break;
        }

        header_detailsGeneric.SetActive(generic);
        header_detailProgressMeter.SetActive(progressMeter);
        header_detailsGummies.SetActive(gummies);

        // Assigned in every mode. For non-currency modes this sets null while the block is hidden.
        header_detailsGummies.transform.Find("gummiesSprite").GetComponent<Image>().sprite = currencySprite;
    }

    /// <summary>
    /// Linear search by sprite asset name. Returns null when no emoji matches.
    /// </summary>
    Sprite GetEmoji(string emojiName)
    {
        for (int i = 0; i < emojis.Length; i++)
        {
            if (emojis[i].name == emojiName)
                return emojis[i];
        }
        return null;
    }

    /// <summary>
    /// Sets the text and forces a mesh update so the preferred size matches it. It then sets the
    /// box width to preferred width times textWidthMultplier, plus textPadding and
    /// additionalPadding, and keeps the height. Example: width 100, multiplier 1, textPadding 0 and
    /// extra 30 give 130.
    /// </summary>
    void SetHeaderText(string message, TMP_Text text, RectTransform box, float additionalPadding = 0)
    {
        text.text = message; // set text
        text.ForceMeshUpdate();
        Vector2 textBounds = text.GetPreferredValues(); // retrieve the width of the text
        box.sizeDelta = new Vector2(textBounds.x * textWidthMultplier + textPadding + additionalPadding, box.sizeDelta.y);
    }

    void Pos()
    {
        if (lastLookedAtInteractable == null)
            return;

        Vector3 objectPosition = lastLookedAtInteractable.GetPositionForTooltip();
        // WorldToScreenPoint returns pixels, and dividing by the canvas scaleFactor converts them
        // to anchored units. Example: 1920 pixels on a canvas scaled by 2 becomes 960.
        cursorThang.anchoredPosition = ScreenPosition(objectPosition) / GetComponent<Canvas>().scaleFactor;
    }

    Vector3 ScreenPosition(Vector3 worldPosition)
    {
        return Camera.main.WorldToScreenPoint(worldPosition);
    }

    public void DeterminePlayerInteractions()
    {
        bool run = false;

        if (interactableChangedRecently || lastLookedAtInteractable != InputController.I().lookingAt || lastSelectedHotbarItem != CurSelectedItem())
            run = true;

        if (!run)
            return;

        lastLookedAtInteractable = InputController.I().lookingAt; // set last looked at before initiating interaction, so as to avoid conflicts
        lastSelectedHotbarItem = CurSelectedItem();

        // Indices 0 to 2 line up with the Context1 to Context3 button icons chosen in
        // SetupTooltip.
        interact0 = new PlayerInteraction(lastLookedAtInteractable, InventoryManager.I().SelectedHotbarItem(), 0);
        interact1 = new PlayerInteraction(lastLookedAtInteractable, InventoryManager.I().SelectedHotbarItem(), 1);
        interact2 = new PlayerInteraction(lastLookedAtInteractable, InventoryManager.I().SelectedHotbarItem(), 2);

        SetupTooltip(tooltips[0], interact0, 0);
        SetupTooltip(tooltips[1], interact1, 1);
        SetupTooltip(tooltips[2], interact2, 2);


        // With no target, headers becomes empty and an update is still flagged, so Update hides
        // the header.
        if (lastLookedAtInteractable == null) 
        {
            headers = new string[] { };
            headersUpdated = true;
            return; 
        } 
        
        headers = lastLookedAtInteractable.FetchHeaders();
        headersUpdated = true;


    }

    CollectableItem CurSelectedItem()
    {
        // Compares templates, not inventory entries, so switching between two stacks of the same
        // item does not trigger a rebuild.
        return InventoryManager.I().SelectedHotbarItem() != null ? InventoryManager.I().SelectedHotbarItem().template : null;
    }

    /// <summary>
    /// A slot with no action and the same target as last time counts as complete. It then keeps its
    /// previous contents until CanClear allows clearing, so a just-finished prompt lingers for half
    /// a second. Any action or target change refreshes lastActiveTime.
    /// </summary>
    public void SetupTooltip(ToolTip tt, PlayerInteraction pi, int index)
    {
        pi.DetermineAction();
        tt.actionString = pi.GetActionString(true);
        tt.energy = pi.energyCost > 0;
        // The energy cost is never shown while energy depletion is switched off.
        if (!SystemToggle.Get().energyDeplete)
            tt.energy = false;

        bool hasAction = tt.actionString != "null";
        // A null target is compared as instance ID 0.
        bool targetWasDifferent = tt.lastTarget != (pi.target == null ? 0 : pi.target.GetInstanceID());

		tt.isInteractComplete = !hasAction && !targetWasDifferent;
        if (!hasAction && tt.isInteractComplete)
        {
            // wait until the wait time is over to clear completely
            if (!tt.CanClear())
            {
                return;
            }
        }
        else
        {
            // Writes through tooltips[index], which is the same slot as tt for the calls made in
            // DeterminePlayerInteractions.
            tooltips[index].lastActiveTime = Time.time;
        }

        // A null target leaves lastTarget unchanged.
        if (pi.target != null)
        {
            tt.lastTarget = pi.target.GetInstanceID();
        }

        if (hasAction)
        {

            bool hasEnergyCost = tt.energy;

            // Icons are fetched for all three context actions, but only the one at index is used.
            Sprite[] actionButtonSprites = new Sprite[]
            {
                InputController.I().GetIconForAction("Context1", Rewired.AxisRange.Full, false, -1),
                InputController.I().GetIconForAction("Context2", Rewired.AxisRange.Full, false, -1),
                InputController.I().GetIconForAction("Context3", Rewired.AxisRange.Full, false, -1),
            };

            Sprite btnSprite = actionButtonSprites[index];

            tt.btnSprite.sprite = btnSprite;
            tt.energyCircle.SetActive(tt.energy);
            tt.energyCost.text = pi.GetEnergyString();
            tt.holdIcon.SetActive(false);

            // With an energy cost, the group shifts 30, the text shifts 45 instead of 20, and the
            // background gets 25 extra padding to fit the energy circle.
            tt.grp.GetComponent<RectTransform>().anchoredPosition = new Vector2(hasEnergyCost ? 30 : 0,0);
            tt.text.GetComponent<RectTransform>().anchoredPosition = new Vector2(hasEnergyCost ? 45 : 20, 0);

            SetHeaderText(tt.actionString, tt.text, tt.grp.transform.Find("bg") as RectTransform, hasEnergyCost ? paddingThing + 25 : paddingThing); // resize properly
        }
        else
        {
            //meter
            tt.holdMeter.HardSet(0);
        }

        // A slot with no action is hidden here. The lingering case above returns before reaching
        // this line.
        tt.root.SetActive(hasAction);
        GetComponentInChildren<CustomGridLayoutGroup>().UpdateGrid();
    }


    public static void CloseLatest()
    {
        if (!instance) return;
        instance.BeginClose();
    }
}
