/*
 * Runs the checkout panel for one shop customer, who offers to buy a single held item. Init fills
 * in the item preview, base price and energy costs. The player then picks one of three routes: a
 * normal sale, a paid chance wheel that can be respun, or a paid timing slider. Each route ends in
 * Close, which uses the chosen purchase tier to work out profit, record the sale, free the display
 * slot and close the panel. The purchaseActionActive flag stops a second paid action from starting
 * once one is under way.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Implements IRecordInstance so that RecordInstance can publish the live panel through the static
/// instance field.
/// </summary>
public class UI_ShopCheckout : UI_Panel, IRecordInstance
{
    public static UI_ShopCheckout instance;
    /// <summary>
    /// Set by Init and read by Close, so Init must run before any sale route can finish.
    /// </summary>
    CustomerState currentCustomer;
    public TutorialTextObject defaultTextObj;

    [Header("General Objects")]
    public GameObject chanceWheelObj, minigameSliderObj;
    public GameObject loadingAnimation;
    public Button[] selectionButtons;
    public GameObject normalBtn;
    public GameObject haggleBtn;
    public GameObject negotiateBtn;
    public GameObject doneBtn;
    public GameObject respinBtn;

    [Header("Chance Wheel Variables")]
    public GameObject wheelSection;
    public AudioSequence wheelTickSequence;
    public float wheelMinTickTime = 0.02f, wheelMaxTickTime = 0.1f, wheelTextOffset = 1f;
    public int wheelRotations = 4;
    public float startSpinDelay = 0.6f, spinTime = 2f, endSpinDelay = 0.3f;
    public RectTransform spinWheelRect;
    /// <summary>
    /// Tier that the last spin picked; FinishWheel passes it to Close.
    /// </summary>
    PlayerShopManager.ShopPurchaseType currentWheelType;
    /// <summary>
    /// Spin count for this checkout: 0 on the first spin, increased by each respin. It selects the
    /// chance table that the wheel logic reads.
    /// </summary>
    int spinNumber;
    public GameObject wheelRespinButton, wheelDoneButton;

    [Header("Slider Game Variables")]
    public RectTransform barRect;
    public GameObject barSection;
    public RectTransform barArrow;
    /// <summary>
    /// minigameProgressValue is the unbounded running total fed to PingPong, and currentBarHeight
    /// is the arrow's current y position.
    /// </summary>
    float minigameProgressValue, currentBarHeight;
    public List<MinigameSection> minigameSections = new List<MinigameSection>();
    public float minigameSpeed = 0.9f;
    public AudioSequence minigameMoveSequence;
    public AudioSequence minigameStopSequence;
    public float endMinigameDelay = 0.3f;

    /// <summary>
    /// Set once a paid action starts; it blocks the normal, haggle and minigame buttons from
    /// starting another.
    /// </summary>
    bool purchaseActionActive;

    public ContainedText gummyAmt;
    public TMP_Text chanceEnergyCost1;
    public TMP_Text chanceEnergyCost2;
    public TMP_Text skillEnergyCost;
    public GameObject energyMeterPrefab;

    public ContainedText header;

    public void RecordInstance()
    {
        instance = this;
    }

    /// <summary>
    /// Looks up the energy meter under the "forEnergy" child on every access, so each use goes
    /// through ModularInstance again.
    /// </summary>
    private EnergyMeter energyMeter
    {
        get
        {
            return EnergyMeter.ModularInstance(transform.Find("forEnergy"), energyMeterPrefab);
        }
    }

    public static TextObject notEnoughEnergy;
    public static TextObject baseValuePrefix;

    public static TextObject tooEarly;
    public static TextObject alreadyOpened;
    public static TextObject cantOpenNoDisplays;
    public static TextObject noDisplayedItems;
    public static TextObject openConfirmation;
    public static TextObject closeConfirmation;
    public static TextObject cantLeaveStillOpen;
    static TextObject normalSell_to;
    static TextObject haggleSell_to;
    static TextObject negotiateSell_to;
    static TextObject respinBtn_to;
    static TextObject doneBtn_to;
    /// <summary>
    /// Static strings shared by all panels; this must run before WriteButtonStrings or Init,
    /// because until then the button TextObjects are null.
    /// </summary>
    public static void LocalizeStrings()
    {
        notEnoughEnergy = TextObject.QuickObj("You don't have enough energy!", "UI_PlayerShop");
        baseValuePrefix = TextObject.QuickObj("Base value: {0}", "UI_PlayerShop");
        tooEarly = TextObject.QuickObj("It's too early in the morning to open the shop...", "PlayerCharSpeak");
        alreadyOpened = TextObject.QuickObj("I already opened the shop today, better wait until tomorrow...", "PlayerCharSpeak");
        cantOpenNoDisplays = TextObject.QuickObj("I don't have any shop displays, I should put some down first...", "PlayerCharSpeak");
        noDisplayedItems = TextObject.QuickObj("I don't have any items on display, I should put some down first...", "PlayerCharSpeak");
        openConfirmation = TextObject.QuickObj("Open?", "UI_PlayerShop");
        closeConfirmation = TextObject.QuickObj("Close?", "UI_PlayerShop");
        cantLeaveStillOpen = TextObject.Create("UI_PlayerShop/cantLeaveStillOpen", "Shop is still open!");
        normalSell_to = TextObject.QuickObj("Normal Sell", "UI_PlayerShop", 100, "checkout");
        haggleSell_to = TextObject.QuickObj("Haggle", "UI_PlayerShop", 100, "checkout");
        negotiateSell_to = TextObject.QuickObj("Negotiate", "UI_PlayerShop", 100, "checkout");
        respinBtn_to = TextObject.QuickObj("Respin", "UI_PlayerShop", 100, "checkout");
        doneBtn_to = TextObject.QuickObj("Done", "UI_PlayerShop", 100, "checkout");
    }

    void WriteButtonStrings()
    {
        WriteButtonString(normalBtn, normalSell_to, TextObject.Create("UI_PlayerShop/normalSellBtn_tooltip", "Sell at base rate"));
        WriteButtonString(haggleBtn, haggleSell_to, TextObject.Create("UI_PlayerShop/haggleSellBtn_tooltip", "Random chance of a better or worse sale price"));
        WriteButtonString(negotiateBtn, negotiateSell_to, TextObject.Create("UI_PlayerShop/negotiateSellBtn_tooltip", "Skill-based chance of better or worse sale price"));
        WriteButtonString(respinBtn, respinBtn_to);
        WriteButtonString(doneBtn, doneBtn_to);
    }

    /// <summary>
    /// Writes the label into every TMP_Text under the button whose object name contains
    /// "btnString", inactive ones included. The tooltip is only replaced when one is given, so the
    /// respin and done buttons keep theirs.
    /// </summary>
    void WriteButtonString(GameObject btn, string btnString, TextObject tooltip=null)
    {
        if (tooltip != null)
        {
            btn.GetComponent<ToolTippableUI>().tooltipMessage = tooltip;
        }
        var objs = btn.GetComponentsInChildren<TMP_Text>(true);
        foreach (var b in objs)
        {
            if (b.gameObject.name.Contains("btnString"))
            {
                b.text = btnString;
            }
        }        
    }

    /// <summary>
    /// Sets up the panel for a new customer; Close later depends on the customer stored here.
    /// </summary>
    public void Init(CustomerState customer)
    {
        WriteButtonStrings();

        energyMeter.Modular_Init();

        currentCustomer = customer;

        // Clones the default text object so that the speaking NPC can be set without changing the
        // shared asset, and copies the name because Unity's Instantiate adds "(Clone)" to it.
        var newTextObj = Instantiate(defaultTextObj);
        newTextObj.name = defaultTextObj.name;
        newTextObj.npcSayingIt = customer.customerNpc;

        CustomerTalk(newTextObj);

        chanceWheelObj.SetActive(false);
        minigameSliderObj.SetActive(false);

        var render = GetComponentInChildren<RenderUIMesh>();
        Material mat = GraphicsLibrary.Get().biggerSwatch;
        // The shared swatch material is copied only when the item has a replacement texture, so
        // that setting mainTexture does not change the library material for other users.
        if (customer.heldItem.replacementTexture != null)
        {
            mat = Instantiate(mat);
            mat.mainTexture = customer.heldItem.replacementTexture;
        }
        render.Render(customer.heldItem.GetUIMesh(), mat);

        // Wraps the shop base price in TMP rich-text tags for size, colour and offset, then
        // inserts that markup into the localized "Base value: {0}" prefix.
        string baseValueString = "<size=150%><color=#75FF41><voffset=-8>{0}</color></size>";
        baseValueString = string.Format(baseValueString, ManagerSingleton<PlayerShopManager>.I().ShopBasePrice(customer.heldItem).ToString());
        baseValueString = baseValuePrefix.ToString(baseValueString);
        gummyAmt.SetText(baseValueString);

        header.SetText(customer.heldItem.DisplayName(false));

        // Both chance-wheel labels show the same haggleChanceEnergy cost; the skill label shows
        // the minigame cost.
        chanceEnergyCost1.text = PlayerShopLibrary.Get().haggleChanceEnergy.ToString();
        chanceEnergyCost2.text = chanceEnergyCost1.text;
        skillEnergyCost.text = PlayerShopLibrary.Get().haggleMinigameEnergy.ToString();
    }

    #region Talking

    void CustomerTalk(TutorialTextObject v)
    {
        StartCoroutine(CustomerTalk_R(v));
    }

    /// <summary>
    /// Shows the customer's line, then ends the tutorial text after 10 real-time seconds, so the
    /// wait is not affected by time scale.
    /// </summary>
    IEnumerator CustomerTalk_R(TutorialTextObject v)
    {
        v.ShowIfNotShowing();
        yield return new WaitForSecondsRealtime(10f);
        TutorialTextLibrary.Get().End();
    }

    #endregion

    #region Chance

    /// <summary>
    /// Checks that enough energy is available before charging it, then locks the other routes.
    /// Starting at spinNumber 0 makes the first spin use the first chance table.
    /// </summary>
    public void HaggleChanceBtn()
    {
        if (purchaseActionActive)
        {
            return;
        }
        int energyCost = PlayerShopLibrary.Get().haggleChanceEnergy;
        if (ManagerSingleton<InventoryManager>.I().currentPlayerEnergy < energyCost)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null).Init(notEnoughEnergy.ToString(), -1, false, true);
            return;
        }
        energyMeter.Modular_DoDisplay(true, 3f);
        ManagerSingleton<InventoryManager>.I().SetEnergyByDelta(-energyCost);
        purchaseActionActive = true;

        DisableMainBtns();

        spinNumber = 0;
        StartCoroutine(ChanceWheelSpin());
    }

    /// <summary>
    /// Makes every selection button non-interactable and turns off its button effect, so the main
    /// choices stay locked while the paid action runs.
    /// </summary>
    void DisableMainBtns()
    {
        foreach (var b in selectionButtons)
        {
            b.interactable = false;
            b.GetComponent<AltButtonJuice2>().Disable(true);
        }
    }
    
    /// <summary>
    /// Picks the result tier first, builds the wheel so that the chosen tier's segment sits under
    /// the final angle, then animates toward it over spinTime seconds.
    /// </summary>
    public IEnumerator ChanceWheelSpin()
    {
        //first, decide type of purchase
        //then, get segment fraction amounts per type
        //then, construct wheel, make sure arrow stops at correct segment

        int randomNum = UnityEngine.Random.Range(0, 100);
        PlayerShopManager.ShopPurchaseType result;
        // WheelChanceSum is compared as a running threshold, checked in the order None, Normal,
        // Good, with anything left over counting as Great. For example, if the sums are 0.2, 0.6
        // and 0.9, a roll of 45 fails 45<20 and passes 45<60, so the result is Normal.
        if (randomNum < 100 * PlayerShopLibrary.Get().WheelChanceSum(PlayerShopManager.ShopPurchaseType.None, spinNumber))
        {
            result = PlayerShopManager.ShopPurchaseType.None;
        }
        else if(randomNum < 100 * PlayerShopLibrary.Get().WheelChanceSum(PlayerShopManager.ShopPurchaseType.Normal, spinNumber))
        {
            result = PlayerShopManager.ShopPurchaseType.Normal;
        }
        else if (randomNum < 100 * PlayerShopLibrary.Get().WheelChanceSum(PlayerShopManager.ShopPurchaseType.Good, spinNumber))
        {
            result = PlayerShopManager.ShopPurchaseType.Good;
        }
        else
        {
            result = PlayerShopManager.ShopPurchaseType.Great;
        }

        currentWheelType = result;

        wheelRespinButton.SetActive(false);
        wheelDoneButton.SetActive(false);

        chanceWheelObj.SetActive(true);

        SetupWheel(result);

        float wheelTimer = 0;
        float tickTimer = 0;

        yield return new WaitForSeconds(startSpinDelay);

        // The spin starts from the wheel's current z rotation, so a respin carries on from
        // wherever the last spin stopped.
        float wheelStartRotation = spinWheelRect.localEulerAngles.z;

        while (true)
        {
            wheelTimer += Time.unscaledDeltaTime;
            tickTimer += Time.unscaledDeltaTime;

            float rangedFracValue = Mathf.Clamp(wheelTimer / spinTime, 0f, 1f);

            // Eases from the start angle to wheelRotations full turns, minus half a turn, plus the
            // target angle inside the chosen segment. SmoothStep makes the wheel speed up and then
            // slow down.
            spinWheelRect.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(wheelStartRotation, wheelRotations * 360 -180 + wheelTargetRotation, Mathf.SmoothStep(0, 1, rangedFracValue)));

            // Because PingPong(…,0.5)*2 rises from 0 to 1 and back as eased progress goes from 0
            // to 0.5 to 1, the gap between ticks shrinks from wheelMaxTickTime to wheelMinTickTime
            // at mid-spin and grows again. At eased progress 0.25 the gap is halfway, 0.06 with
            // the default values.
            if(tickTimer >= Mathf.Lerp(wheelMaxTickTime, wheelMinTickTime, Mathf.PingPong(Mathf.SmoothStep(0, 1, rangedFracValue), 0.5f) * 2f))
            {
                ServiceSingleton<AudioManager>.I().PlaySequence(wheelTickSequence);
                tickTimer = 0f;
            }

            if(wheelTimer >= spinTime)
            {
                break;
            }
            else
            {
                yield return null;
            }
        }

        yield return new WaitForSeconds(endSpinDelay);

        // Respin and Done are shown only after the spin and its end delay, so the player can't act
        // during the animation.
        wheelRespinButton.SetActive(true);
        wheelDoneButton.SetActive(true);
    }

    /// <summary>
    /// Charges the chance energy again and increases spinNumber, so the new spin draws from the
    /// next chance table. The result replaces currentWheelType.
    /// </summary>
    public void RespinWheel()
    {
        int energyCost = PlayerShopLibrary.Get().haggleChanceEnergy;
        if (ManagerSingleton<InventoryManager>.I().currentPlayerEnergy < energyCost)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null).Init(notEnoughEnergy.ToString(), -1, false, true);
            return;
        }
        energyMeter.Modular_DoDisplay(true, 3f);
        ManagerSingleton<InventoryManager>.I().SetEnergyByDelta(-energyCost);
        purchaseActionActive = true;

        DisableMainBtns();

        spinNumber++;
        StartCoroutine(ChanceWheelSpin());
    }

    public void FinishWheel()
    {
        Close(currentWheelType, CheckoutType.Chance);
    }

    /// <summary>
    /// Written through ref by SpawnSegment for the segment that matches the picked tier, then read
    /// by the spin animation.
    /// </summary>
    float wheelTargetRotation;
    List<GameObject> wheelSectionObjects;

    /// <summary>
    /// Rebuilds all four segments from the chance fractions for the current spinNumber, after
    /// destroying any segments from a previous spin.
    /// </summary>
    public void SetupWheel(PlayerShopManager.ShopPurchaseType purchaseType)
    {
        if(wheelSectionObjects != null)
        {
            foreach (var obj in wheelSectionObjects)
            {
                Destroy(obj);
            }
            wheelSectionObjects.Clear();
        }
        

        float startingFraction = 0f;

        // The template is activated so that its clones start active, then deactivated again once
        // the segments are built.
        wheelSection.SetActive(true);
        var ogPos = spinWheelRect.localEulerAngles;
        // Rotation is zeroed while the segments are placed so that the world-space text positions
        // are worked out in the wheel's unrotated frame; the original rotation is restored
        // afterwards.
        spinWheelRect.localEulerAngles = Vector3.zero;

        // The order matters: each call moves startingFraction past its own segment, so the
        // segments are laid end to end in None, Normal, Good, Great order.
        SpawnSegment(PlayerShopManager.ShopPurchaseType.None, purchaseType, ref startingFraction, ref wheelTargetRotation);
        SpawnSegment(PlayerShopManager.ShopPurchaseType.Normal, purchaseType, ref startingFraction, ref wheelTargetRotation);
        SpawnSegment(PlayerShopManager.ShopPurchaseType.Good, purchaseType, ref startingFraction, ref wheelTargetRotation);
        SpawnSegment(PlayerShopManager.ShopPurchaseType.Great, purchaseType, ref startingFraction, ref wheelTargetRotation);

        spinWheelRect.localEulerAngles = ogPos;

        wheelSection.SetActive(false);
    }


    /// <summary>
    /// Places one radial-fill segment that starts at fractionStart of a full turn and covers
    /// WheelChanceFraction of it. For example, with a start of 0.3 and an amount of 0.4, the
    /// segment runs from 108° to 252°.
    /// </summary>
    public void SpawnSegment(PlayerShopManager.ShopPurchaseType purchaseType, PlayerShopManager.ShopPurchaseType actualPurchase, ref float fractionStart, ref float targetAngle)
    {
        float sectionAmt = PlayerShopLibrary.Get().WheelChanceFraction(purchaseType, spinNumber);

        GameObject newSection = Instantiate(wheelSection, wheelSection.transform.parent);
        float angleStart = 360f * fractionStart;
        float sectionAngle = sectionAmt * 360f;

        newSection.transform.localEulerAngles = new Vector3(0, 0, -angleStart);
        var img = newSection.GetComponent<Image>();
        img.fillAmount = sectionAmt;
        img.color = PlayerShopLibrary.Get().saleStats[(int)purchaseType].bgColor;


        //write text on segment in middle
        var text = newSection.transform.Find("wheelTextOutline").GetComponentInChildren<TMP_Text>();
        // Puts the label at the segment's middle angle, wheelTextOffset units from the centre,
        // turned to match.
        text.transform.position = newSection.transform.position + Quaternion.AngleAxis((-angleStart - (sectionAngle / 2f)), Vector3.forward) * (Vector3.down * wheelTextOffset);
        text.transform.localEulerAngles = new Vector3(0, 0, (-sectionAngle / 2f)+180f);
        text.text = TextObject.Create("UI_PlayerShop/purchaseType_" + purchaseType.ToString(), purchaseType.ToString());
        // Copies the outline text into the inner "wheelText" label so that both layers show the
        // same string.
        text.transform.Find("wheelText").GetComponent<TMP_Text>().text = text.text;

        if (purchaseType == actualPurchase)
        {
            Debug.Log("Purchase will be " + actualPurchase.ToString());
            // Picks a random landing angle inside the matching segment, 2° in from each edge, so
            // the wheel does not stop on a border.
            targetAngle = UnityEngine.Random.Range(angleStart + 2f, angleStart + sectionAngle - 2f);
        }

        fractionStart = fractionStart + sectionAmt;

        if(wheelSectionObjects == null)
        {
            wheelSectionObjects = new List<GameObject>();
        }
        wheelSectionObjects.Add(newSection);
    }

    #endregion

    #region Minigame

    /// <summary>
    /// Same energy gate as the chance route, but uses haggleMinigameEnergy and starts the slider
    /// game.
    /// </summary>
    public void HaggleMinigameBtn()
    {
        if (purchaseActionActive)
        {
            return;
        }
        int energyCost = PlayerShopLibrary.Get().haggleMinigameEnergy;
        if (ManagerSingleton<InventoryManager>.I().currentPlayerEnergy < energyCost)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null).Init(notEnoughEnergy.ToString(), -1, false, true);
            return;
        }
        energyMeter.Modular_DoDisplay(true, 3f);
        ManagerSingleton<InventoryManager>.I().SetEnergyByDelta(-energyCost);
        purchaseActionActive = true;

        DisableMainBtns();

        StartCoroutine(PlayMinigame());
    }

    
    /// <summary>
    /// Moves the arrow up and down the bar until confirm is pressed, reads the tier under the
    /// arrow, waits endMinigameDelay, then closes with that tier.
    /// </summary>
    public IEnumerator PlayMinigame()
    {
        //set up bar
        SetupMinigame();

        minigameSliderObj.SetActive(true);

        var purchaseType = PlayerShopManager.ShopPurchaseType.None;

        bool minigameDone = false;
        float minigameDelayTimer = 0;

        bool goingUp = false;
        float prevProgress = 0;

        AudioSource moveAudioSource = null;

        yield return null;
        while (true)
        {
            if (!minigameDone)
            {
                // Uses scaled deltaTime for movement, while the end delay below uses unscaled
                // time.
                minigameProgressValue += (Time.deltaTime * minigameSpeed);

                // PingPong bounces the running total between 0 and 1, and SmoothStep slows the
                // arrow near both ends of the bar.
                var rangedFracValue = Mathf.SmoothStep(0f, 1f, Mathf.PingPong(minigameProgressValue, 1f));

                // A change in direction is found by comparing with the previous frame's value.
                // Each turn restarts the move sound, and the first turn creates its AudioSource.
                if ((!goingUp && prevProgress < rangedFracValue) || (goingUp && prevProgress > rangedFracValue))
                {
                    if(moveAudioSource != null)
                    {
                        moveAudioSource.Play();
                    }
                    else
                    {
                        moveAudioSource = ServiceSingleton<AudioManager>.I().Play2D(minigameMoveSequence.chain[0], 1f);
                    }
                    goingUp = !goingUp;
                }
                prevProgress = rangedFracValue;


                currentBarHeight = Mathf.Lerp(barRect.offsetMin.y, barRect.offsetMax.y, rangedFracValue);
                barArrow.anchoredPosition = new Vector2(barArrow.anchoredPosition.x, currentBarHeight);

                InputController input; Rewired.Player player;
                InputController.GetInputObjects(out input, out player);
                if (input.ConfirmButton(player))
                {
                    // The tier comes from the eased fraction, the same value used to place the
                    // arrow.
                    purchaseType = GetMinigameType(rangedFracValue);
                    minigameDone = true;
                    if (moveAudioSource != null)
                    {
                        Destroy(moveAudioSource.gameObject);
                    }
                    ServiceSingleton<AudioManager>.I().PlaySequence(minigameStopSequence);
                }
            }
            else
            {
                minigameDelayTimer += Time.unscaledDeltaTime;
                if(minigameDelayTimer >= endMinigameDelay)
                {
                    break;
                }
            }
            yield return null;
        }
        Close(purchaseType, CheckoutType.Minigame);
    }

    /// <summary>
    /// Centres all three tier bands on one random midpoint. The margin keeps the widest band
    /// (Normal) plus the border inside 0–1; with a border of 0.05 and a Normal width of 0.4, the
    /// midpoint falls between 0.25 and 0.75.
    /// </summary>
    public void SetupMinigame()
    {
        if(minigameSections == null)
        {
            minigameSections = new List<MinigameSection>();
        }

        var edgeMargin = PlayerShopLibrary.Get().borderFractionAmt + (PlayerShopLibrary.Get().normalSectionFractionAmt / 2f);
        var randomPoint = UnityEngine.Random.Range(edgeMargin, 1f - edgeMargin);

        SpawnMinigameSegment(randomPoint, PlayerShopLibrary.Get().normalSectionFractionAmt, PlayerShopManager.ShopPurchaseType.Normal);
        SpawnMinigameSegment(randomPoint, PlayerShopLibrary.Get().goodSectionFractionAmt, PlayerShopManager.ShopPurchaseType.Good);
        // Spawned in the order Normal, Good, Great, so later, narrower bands draw on top and also
        // come later in minigameSections.
        SpawnMinigameSegment(randomPoint, PlayerShopLibrary.Get().greatSectionFractionAmt, PlayerShopManager.ShopPurchaseType.Great);

        barSection.SetActive(false);
    }

    /// <summary>
    /// Records the band as midpoint ± half its width, and sizes and places a coloured bar copy to
    /// that span of the bar's height.
    /// </summary>
    public void SpawnMinigameSegment(float midpoint, float fractionAmt, PlayerShopManager.ShopPurchaseType type)
    {
        minigameSections.Add(new MinigameSection(midpoint - (fractionAmt / 2), midpoint + (fractionAmt / 2), type));

        var newBar = Instantiate(barSection, barRect).GetComponent<RectTransform>();
        newBar.anchoredPosition = new Vector2(newBar.anchoredPosition.x, barRect.sizeDelta.y * (midpoint - (fractionAmt / 2f)));
        newBar.sizeDelta = new Vector2(newBar.sizeDelta.x, barRect.sizeDelta.y * fractionAmt);
        newBar.GetComponent<Image>().color = PlayerShopLibrary.Get().saleStats[(int)type].bgColor;
    }

    /// <summary>
    /// Keeps the last section in list order that contains the fraction, so where bands overlap
    /// Great beats Good and Good beats Normal. A fraction outside all bands gives None.
    /// </summary>
    public PlayerShopManager.ShopPurchaseType GetMinigameType(float currentBarFraction)
    {
        var result = PlayerShopManager.ShopPurchaseType.None;

        foreach (var segment in minigameSections)
        {
            if (currentBarFraction >= segment.startValue && currentBarFraction <= segment.endValue)
            {
                result = segment.sectionType;
            }
        }

        return result;
    }

    [System.Serializable]
    public class MinigameSection
    {
        public float startValue, endValue;
        public PlayerShopManager.ShopPurchaseType sectionType;
        public MinigameSection(float newStart, float newEnd, PlayerShopManager.ShopPurchaseType newType)
        {
            startValue = newStart;
            endValue = newEnd;
            sectionType = newType;
        }
    }

    #endregion

    #region Normal

    /// <summary>
    /// Sells straight away at the Normal tier without charging energy, but only if no paid action
    /// has started.
    /// </summary>
    public void NormalSaleBtn()
    {
        if (purchaseActionActive)
        {
            return;
        }
        Close(PlayerShopManager.ShopPurchaseType.Normal, CheckoutType.Normal);
    }

    #endregion

    private void Update()
    {
        // Shows the loading animation only while neither the wheel nor the slider is active.
        loadingAnimation.SetActive(!minigameSliderObj.activeInHierarchy && !chanceWheelObj.activeInHierarchy);

        if (closing)
        {
            return;
        }

        ManagerSingleton<UIManager>.I().NewerModalsExist(this);
    }

    /// <summary>
    /// Ends the customer's speech and every item preview renderer when the panel starts to close.
    /// </summary>
    public override void OnPanelIsClosing()
    {        
        TutorialTextLibrary.Get().End();

        foreach (var render in GetComponentsInChildren<RenderUIMesh>())
        {
            render.End(0.05f);
        }
    }

    public enum CheckoutType
    {
        Normal,
        Minigame,
        Chance
    }

    /// <summary>
    /// Settles the sale for the chosen tier. Any exception still resets the camera and game state
    /// and closes the panel, so the player is not left stuck in checkout.
    /// </summary>
    public void Close(PlayerShopManager.ShopPurchaseType type, CheckoutType checkoutType)
    {
        //remove item from player inventory
        //calculate real sale value
        //add money to player inventory
        //add purchase log item to shop sales
        //close shopping panel

        try
        {
            CameraLerp.InstantDefault();
            ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);

            // GetSellStats returns the price-chance value at index 0 and the goodwill value at
            // index 1.
            var sellStats = ManagerSingleton<PlayerShopManager>.I().GetSellStats(currentCustomer, type);
            int chance = sellStats[0];
            int goodwill = sellStats[1];

            var profit = currentCustomer.heldItem.Price(chance, PurchaseHook.Currency.gummies);
            if (type == PlayerShopManager.ShopPurchaseType.None)
            {
                // A None tier means the customer didn't buy; the entry is still logged, but with
                // zero profit.
                profit = 0; //withheld item
            }
            ManagerSingleton<InventoryManager>.I().RecieveMoney(profit);
            bool preferred = currentCustomer.HasPreferredItem(currentCustomer.heldItem);
            bool eventItem = ManagerSingleton<PlayerShopManager>.I().IsEventItem(currentCustomer.heldItem);
            ManagerSingleton<PlayerShopManager>.I().AddPurchaseEntry(currentCustomer.heldItem, 1, type, preferred, eventItem, profit, goodwill);

            if (type != PlayerShopManager.ShopPurchaseType.None)
            {
                ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.sellItem, 1);
                ManagerSingleton<Stats.Statistics>.I().LogAction_SpecificItem(Stats.ActionType.sellItem_specific, currentCustomer.heldItem, 1);

                ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.sellItem_playerShop, 1);

                if (currentCustomer.heldItem != null && currentCustomer.heldItem.canBeCrafted)
                {
                    ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.sellCraftedItem, 1);
                }
            }

            TileStuff.TileObject_Furniture displayOwner = currentCustomer.itemFromDisplay;
            //vfx
            Vector3 itemPosition = Vector3.zero;
            // The slot is released in either case, but the display's stock is only set to 0 when
            // the item was sold. If there is no interactor, the effect position stays at
            // Vector3.zero.
            if (displayOwner.interactor != null)
            {
                displayOwner.itemsUsed[currentCustomer.targetDisplayItemIndex] = false;

                if (type != PlayerShopManager.ShopPurchaseType.None)
                {
                    displayOwner.contents.itms[currentCustomer.targetDisplayItemIndex].amt = 0;
                }                

                displayOwner.interactor.RefreshSurface();

                itemPosition = displayOwner.interactor.RefreshSurface()[currentCustomer.targetDisplayItemIndex].position;
            }

            ManagerSingleton<UIManager>.I().GetPanel<UI_GameHUD>(null).ShowShopPurchase(currentCustomer.heldItem, type, currentCustomer.currentPos, itemPosition);

            ManagerSingleton<PlayerShopManager>.I().UpdateShopInventory();

            // The customer's next state is set before the panel starts closing.
            ManagerSingleton<PlayerShopManager>.I().DetermineCustomerNextState(currentCustomer);
            BeginClose();
        }
        catch
        {
            CameraLerp.InstantDefault();
            ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);
            BeginClose();
        }
    }
}
