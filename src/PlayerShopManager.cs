/*
 * Runs the player's shop as a Unity singleton, covering the shop's open and close cycle, the
 * weekly sale events and a small state machine for each customer. Opening the shop rebuilds the
 * stock list from the display furniture and starts a loop that spawns customers. Each customer
 * moves through coroutines: entering, browsing, looking around, walking to a display, looking at
 * it, queueing at the register, checking out and leaving. Each movement or wait coroutine ends by
 * calling DetermineCustomerNextState, which picks the next step. Several lists share one index per
 * display: validShopDisplays, shopInventory and isDisplayUsed. Closing the shop sends customers
 * out and starts a fade to the summary panel once nobody is mid-purchase.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using OobSave;

/// <summary>
/// A singleton that holds all shop progress and runtime state and saves itself through
/// PlayerShopManager_Save. Unity calls Update on it each frame to tick customers and enforce
/// closing time. SceneWasLoaded must run before customers can be driven, because it binds the
/// entrance and register transforms.
/// </summary>
public class PlayerShopManager : ManagerSingleton<PlayerShopManager>, SaveableClass
{
    #region Variables
    /// <summary>
    /// playerShopLevel scales customer spawn delays in SpawnCustomerLoop. Each level above 1
    /// multiplies the delay once more by customerSpawnMultiplier.
    /// </summary>
    [Header("Data")]
    public int playerShopLevel = 1;
    /// <summary>
    /// No shown code reads or changes playerShopXP. Sales XP is computed in GetSellStats and
    /// recorded in each purchase entry.
    /// </summary>
    public int playerShopXP;
    public int upgradePoints;
    /// <summary>
    /// Each level adds priceBoostPerLevel to the price multiplier in ShopBasePriceMultipler. That
    /// multiplier feeds both ShopBasePrice and the percent that GetSellStats returns.
    /// </summary>
    public int basePriceBoostLvl = 0;
    /// <summary>
    /// Each level takes registerSpeedReducer off the checkout time multiplier returned by
    /// RegisterTimeMultiplier.
    /// </summary>
    public int ringupBoostLvl = 0;
    /// <summary>
    /// Each unlocked pack adds its presets to the weekly event pool and adds one guaranteed extra
    /// event day in CreateWeeklyEvents.
    /// </summary>
    public bool shopEventUnlockedI = false;
    public bool shopEventUnlockedII = false;
    public bool shopEventUnlockedIII = false;

    [Header("Tutorial Check")]
    public bool didDisplayTut = false;
    public bool didUpgradeTut = false;
    public bool didEventTut = false;

    [Header("Shop Visuals")]

    public DecorativeItem shopFlooring;
    public DecorativeItem shopWallpaper;

    /// <summary>
    /// validShopDisplays lists only display furniture that has at least one reachable edge tile.
    /// Its indices are the display indices used by shopInventory, isDisplayUsed and
    /// CustomerState.targetDisplayIndex.
    /// </summary>
    [Header("Shop Waypoints")]
    public List<ShopDisplayPoints> validShopDisplays = new List<ShopDisplayPoints>();
    /// <summary>
    /// validWanderTiles holds walkable subtiles from ShopGridHelper. Browsing customers pick a
    /// random one as their destination, so the list must not be empty while customers browse. Tiles
    /// are compared by x and z only.
    /// </summary>
    public List<Vector3> validWanderTiles = new List<Vector3>();

    /// <summary>
    /// shopInventory holds one list per entry of validShopDisplays, in the same order. Each list
    /// holds the item templates a customer can still pick from that display. A customer who commits
    /// to buying an item removes it from the list.
    /// </summary>
    [SerializeField]
    private List<List<CollectableItem>> shopInventory;

    /// <summary>
    /// isDisplayUsed runs parallel to shopInventory. An entry is true while some customer targets
    /// that display, which stops two customers from choosing the same display.
    /// </summary>
    [SerializeField]
    private List<bool> isDisplayUsed = new List<bool>();
    /// <summary>
    /// shopActuallyClosed stays false from OpenShop until the closing fadeout finishes. It outlasts
    /// shopIsOpen, so re-entering the scene during that gap still respawns customers and resumes
    /// closing.
    /// </summary>
    public bool shopActuallyClosed = true;

    /// <summary>
    /// shopOpenedToday is set by OpenShop and cleared by NewDay.
    /// </summary>
    [Header("Shop Info")]
    public bool shopOpenedToday = false;
    /// <summary>
    /// shopIsOpen is true only while new customers may spawn. CloseShop clears it at once, even
    /// though customers may still be inside.
    /// </summary>
    public bool shopIsOpen = false;
    /// <summary>
    /// peopleInShop holds every live customer. Entries are removed by the leaving MoveCoroutine, by
    /// HarshCleanShop and by DestroyAllCustomers. The closing fadeout waits for this list to empty.
    /// </summary>
    public List<CustomerState> peopleInShop;
    /// <summary>
    /// checkoutQueue is ordered by arrival. Index 0 is the customer at the register, and later
    /// indices map to the waiting points in registerPoints.
    /// </summary>
    public List<CustomerState> checkoutQueue;
    /// <summary>
    /// todaysVisitors keeps each NPC to one random visit per day. NewDay clears it.
    /// </summary>
    public List<NPCName> todaysVisitors;
    /// <summary>
    /// purchaseHistory holds one entry per recorded sale since the last OpenShop, which clears it.
    /// </summary>
    public List<ShopPurchaseEntry> purchaseHistory;
    /// <summary>
    /// SpawnCustomerCoroutine keeps the spawn loop handle so that CloseShop and ForceShopClose can
    /// stop it.
    /// </summary>
    private Coroutine SpawnCustomerCoroutine;

    public Transform enteranceEndPoint;
    /// <summary>
    /// SceneWasLoaded fills registerPoints with three entries: the register itself, then two
    /// waiting spots. Queue positions past the last entry share that last spot.
    /// </summary>
    public Transform[] registerPoints;

    /// <summary>
    /// closingCamName is the camera setting name looked up when the closing cutscene starts.
    /// </summary>
    public const string closingCamName = "playerShopClosing";

    /// <summary>
    /// ShopPurchaseEntry records one completed sale: the item, amount, sale quality, whether it was
    /// preferred or an event item, and the gummies and XP earned. Saving goes through its own saver
    /// class.
    /// </summary>
    [Serializable]
    public class ShopPurchaseEntry : SaveableClass
    {
        public CollectableItem soldItem;
        public int amount;
        public ShopPurchaseType purchaseType;
        public bool prefered;
        public bool eventItem;
        public int gummiesPrice;
        public int xpAmount;

        public ShopPurchaseEntry(CollectableItem itm, int amt, ShopPurchaseType type, bool wasPrefered, bool wasEventItem, int gummiesEarned, int salesXp)
        {
            soldItem = itm;
            amount = amt;
            purchaseType = type;
            prefered = wasPrefered;
            eventItem = wasEventItem;
            gummiesPrice = gummiesEarned;
            xpAmount = salesXp;
        }

        public ShopPurchaseEntry()
        {
        }

        public int savedIndex { get; set; }
        public bool isSaved { get; set; }
        /// <summary>
        /// isImportantInstance always returns true, for entries and event days alike.
        /// </summary>
        public bool isImportantInstance { get { return true; } }
        public void Save(NewSaveManager saveManager)
        {
            new PlayerShopManagerShopPurchaseEntry_Save().Save(saveManager, this);
        }
    }

    /// <summary>
    /// ShopEventDay describes one day's sale event. It can restrict to an item class through
    /// eventClassType, to a fixed item list through eventItems, or both. A dayName of "None" means
    /// no event; an empty day in the week array is null.
    /// </summary>
    [Serializable]
    public class ShopEventDay : SaveableClass

    {
        /// <summary>
        /// dayName doubles as the key that FixWeeklyEvents uses to match a saved day back to its
        /// preset.
        /// </summary>
        public string dayName = "None";
        /// <summary>
        /// eventClassType is matched as a string in IsEventItem and GetEventItems. Only
        /// "FigurineItem" and "OobletAccessory" are handled; other values log an error in
        /// IsEventItem.
        /// </summary>
        public string eventClassType = "";
        /// <summary>
        /// When customerAskName is empty, GetCustomerResponse uses customerAskFallback_obj instead.
        /// </summary>
        public string customerAskName = "";
        /// <summary>
        /// When eventItems is non-empty, an item must be in this array to count as an event item.
        /// FixWeeklyEvents refreshes the array if any entry is null.
        /// </summary>
        public CollectableItem[] eventItems;

        /// <summary>
        /// The localized properties pass the raw field through TextObject.QuickObj with the
        /// "UI_PlayerShop" table.
        /// </summary>
        public string dayName_obj
        {
            get
            {
                return TextObject.QuickObj(dayName, "UI_PlayerShop");
            }
        }

        public string customerAskName_obj
        {
            get
            {
                return TextObject.QuickObj(customerAskName, "UI_PlayerShop");
            }
        }

        /// <summary>
        /// customerAskFallback_obj is the generic localized phrase a customer uses when asking for
        /// the day's event items and the event has no custom name.
        /// </summary>
        public string customerAskFallback_obj
        {
            get
            {
                return TextObject.QuickObj("event items", "UI_PlayerShop");
            }
        }
        public int savedIndex { get; set; }
        public bool isSaved { get; set; }
        public bool isImportantInstance { get { return true; } }
        public void Save(NewSaveManager saveManager)
        {
            new PlayerShopManagerShopEventDay_Save().Save(saveManager, this);
        }
    }

    /// <summary>
    /// thisWeeksEvents holds seven slots indexed by day % 7. Null slots are days without an event.
    /// Most readers log an error and treat the week as having no events if the array is shorter
    /// than seven.
    /// </summary>
    [Header("Weekly Event Info")]
    public ShopEventDay[] thisWeeksEvents;
    /// <summary>
    /// storedEventItems caches the result of GetEventItems. ShopEndingFadeout resets it to null, so
    /// the next call after a closing rebuilds it.
    /// </summary>
    private List<CollectableItem> storedEventItems;

    /// <summary>
    /// Each ReactionTypes value must match the name of a child object in the reaction prefab,
    /// because SpawnReaction finds the child by name.
    /// </summary>
    public enum ReactionTypes { FoundItem, Impatient, LeaveLine, Decisive, Question}
    /// <summary>
    /// ShopPurchaseType ranks a sale. Good and Great add price and XP bonuses in GetSellStats. None
    /// adds only the none XP bonus and marks a customer who left the line without buying.
    /// </summary>
    public enum ShopPurchaseType
    {
        Normal, Good, Great, None
    }
    /// <summary>
    /// ShopValidState is the result of ValidateShopFurniture, which reports whether the register
    /// and each display can be reached.
    /// </summary>
    public enum ShopValidState { Valid, RegisterBlocked, DisplayBlocked, BothBlocked }
    #endregion

    #region Helper Methods
    /// <summary>
    /// ToggleShopState flips the flag first; OpenShop and CloseShop then set it again to the same
    /// value.
    /// </summary>
    public void ToggleShopState()
    {
        shopIsOpen = !shopIsOpen;

        if (shopIsOpen)
        {
            OpenShop();
        }
        else
        {
            CloseShop();
        }
    }

    /// <summary>
    /// warnedOfClosingSoon makes the "getting late" alert show once per opening. OpenShop resets
    /// it.
    /// </summary>
    private bool warnedOfClosingSoon = false;

    /// <summary>
    /// ShopClosesSoon checks the half-open window from closeTime minus closeWarningPeriod up to
    /// closeTime. For example, with closeTime 1000 and a warning period of 100, ticks 900 through
    /// 999 return true and tick 1000 does not.
    /// </summary>
    public static bool ShopClosesSoon()
    {
        int gameTimeInTicks = ServiceSingleton<GameManager>.I().timeOfDayInTicks;

        if (gameTimeInTicks >= PlayerShopLibrary.Get().closeTime - PlayerShopLibrary.Get().closeWarningPeriod && gameTimeInTicks < PlayerShopLibrary.Get().closeTime)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// ShopIsClosedForNight uses strict comparisons, so the exact openTime and closeTime ticks
    /// still count as open hours.
    /// </summary>
    public static bool ShopIsClosedForNight()
    {
        int gameTimeInTicks = ServiceSingleton<GameManager>.I().timeOfDayInTicks;

        return (gameTimeInTicks < PlayerShopLibrary.Get().openTime || gameTimeInTicks > PlayerShopLibrary.Get().closeTime);
    }

    /// <summary>
    /// RegisterTimeMultiplier returns 1 minus registerSpeedReducer times ringupBoostLvl. For
    /// example, a reducer of 0.1 at level 3 gives 0.7, so checkout takes 70% of its base time.
    /// </summary>
    public float RegisterTimeMultiplier()
    {
        return 1f - (PlayerShopLibrary.Get().registerSpeedReducer * ringupBoostLvl);
    }

    /// <summary>
    /// AddPurchaseEntry creates the history list on first use, so it can be called before OpenShop.
    /// </summary>
    public void AddPurchaseEntry(CollectableItem item, int amt, ShopPurchaseType type, bool isPrefered, bool isEventItem, int gummiesEarned, int salesXp)
    {
        if (purchaseHistory == null)
        {
            purchaseHistory = new List<ShopPurchaseEntry>();
        }

        purchaseHistory.Add(new ShopPurchaseEntry(item, amt, type, isPrefered, isEventItem, gummiesEarned, salesXp));
    }

    /// <summary>
    /// ShopBasePrice passes the multiplier scaled by 100 to FloatPrice, so 1.1 becomes 110, and
    /// truncates the result to an int.
    /// </summary>
    public int ShopBasePrice(CollectableItem item)
    {
        return (int)item.FloatPrice(100f * ShopBasePriceMultipler());
    }

    /// <summary>
    /// ShopBasePriceMultipler grows linearly with the level. For example, level 2 with
    /// priceBoostPerLevel 0.05 gives 1.1.
    /// </summary>
    public float ShopBasePriceMultipler()
    {
        return 1f + (basePriceBoostLvl * PlayerShopLibrary.Get().priceBoostPerLevel);
    }

    /// <summary>
    /// GetSellStats returns a two-element array: the final price percent first, then the XP earned.
    /// It starts at 100% and baseXp, adds the bonus for the sale type, then the preferred and event
    /// bonuses for the customer's held item, then the upgrade boost. Normal adds no type bonus.
    /// </summary>
    public int[] GetSellStats(CustomerState customer, ShopPurchaseType type)
    {
        int finalPricePercent = 100;
        int XPBonus = PlayerShopLibrary.Get().baseXp;

        switch (type)
        {
            case ShopPurchaseType.None:
                XPBonus += PlayerShopLibrary.Get().noneXpBonus;
                break;

            case ShopPurchaseType.Good:
                finalPricePercent += PlayerShopLibrary.Get().goodPercentBonus;
                XPBonus += PlayerShopLibrary.Get().goodXpBonus;
                break;

            case ShopPurchaseType.Great:
                finalPricePercent += PlayerShopLibrary.Get().greatPercentBonus;
                XPBonus += PlayerShopLibrary.Get().greatXpBonus;
                break;
        }

        CustomerState tempCustomer = customer;
        List<CollectableItem> tempitemList = new List<CollectableItem>();
        tempitemList.Add(customer.heldItem);
        if (tempCustomer.ItemsThatArePrefered(tempitemList).Count > 0)
        {
            finalPricePercent += PlayerShopLibrary.Get().preferedPercentBonus;
            XPBonus += PlayerShopLibrary.Get().preferedXpBonus;
        }

        if (IsEventItem(customer.heldItem))
        {
            finalPricePercent += PlayerShopLibrary.Get().eventPercentBonus;
            XPBonus += PlayerShopLibrary.Get().eventXpBonus;
        }

        // This step converts the multiplier into extra percentage points. For example, 1.1 becomes
        // 110 minus 100, or 10 points; with a Good bonus of 20 the result would be 130. The cast
        // truncates fractional percents.
        finalPricePercent += ((int)(ShopBasePriceMultipler() * 100)) - 100;

        return new int[] { finalPricePercent, XPBonus };
    }

    /// <summary>
    /// GetTodaysEvent can return null on a day with no event, because CreateWeeklyEvents leaves
    /// empty slots. Callers must check for null.
    /// </summary>
    public ShopEventDay GetTodaysEvent()
    {
        if (thisWeeksEvents.Length < 7)
        {
            Debug.LogError("Weekly events not set up!");
            return null;
        }

        // The slot is day % 7, so the same seven-slot array repeats until NewDay rebuilds it on a
        // day divisible by 7.
        return thisWeeksEvents[ServiceSingleton<GameManager>.I().day % 7];
    }

    /// <summary>
    /// IsEventItem requires both filters to pass when both are set. For example, if the class
    /// filter is "FigurineItem" and the list names two figurines, only those two figurines qualify.
    /// With no class and no list, any item on an event day counts.
    /// </summary>
    public bool IsEventItem(CollectableItem item)
    {
        ShopEventDay eventDay = GetTodaysEvent();

        if (eventDay == null || eventDay.dayName == "None")
        {
            return false;
        }

        // An unrecognized class name logs an error and leaves validCategory false, so no item
        // qualifies that day.
        if (eventDay.eventClassType != null && eventDay.eventClassType != "")
        {
            bool validCategory = false;
            switch (eventDay.eventClassType)
            {
                case "FigurineItem":
                    if (item is FigurineItem)
                    {
                        validCategory = true;
                        break;
                    }
                    break;

                case "OobletAccessory":
                    if (item is OobletAccessory)
                    {
                        validCategory = true;
                        break;
                    }
                    break;

                default:
                    Debug.LogError("Class '" + eventDay.eventClassType + "' has not been setup, add to code first or double check spelling!");
                    break;
            }

            if (!validCategory)
            {
                return false;
            }
        }

        // An empty or null list places no restriction, so the class filter alone decides.
        if (eventDay.eventItems != null && eventDay.eventItems.Length > 0)
        {
            if (!eventDay.eventItems.Contains(item))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// GetEventItems returns the cached list when it exists, so later calls get the same list
    /// instance. It is built as all items of the event class plus the explicit list, which can
    /// contain duplicates.
    /// </summary>
    public List<CollectableItem> GetEventItems()
    {
        // The cache is not keyed by day; only ShopEndingFadeout clears it.
        if (storedEventItems != null)
        {
            return storedEventItems;
        }
        List<CollectableItem> retList = new List<CollectableItem>();

        if (thisWeeksEvents.Length < 7)
        {
            Debug.LogError("Weekly events not set up!");
            return retList;
        }


        ShopEventDay eventDay = thisWeeksEvents[ServiceSingleton<GameManager>.I().day % 7];

        if (eventDay == null || eventDay.dayName == "None")
        {
            return retList;
        }

        if (eventDay.eventClassType != null && eventDay.eventClassType != "")
        {
            switch (eventDay.eventClassType)
            {
                case "FigurineItem":
                    retList.AddRange(FigurineLibrary.Get().figurines);
                    break;

                case "OobletAccessory":
                    retList.AddRange(FullItemLibrary.Get().GetOobletAccessories());
                    break;
            }
        }

        if (eventDay.eventItems != null && eventDay.eventItems.Length > 0)
        {
            retList.AddRange(eventDay.eventItems);
        }

        // The cache is set only on this path, after a real event day. Days without an event and
        // short week arrays return a fresh empty list every time.
        storedEventItems = retList;

        return retList;
    }

    /// <summary>
    /// GetCustomerState does a linear search and returns the first customer whose NPC matches, or
    /// null if none matches or the list is null.
    /// </summary>
    public CustomerState GetCustomerState(NPCName name)
    {
        if (peopleInShop != null)
        {
            foreach (CustomerState cust in peopleInShop)
            {
                if (cust.customerNpc == name)
                {
                    return cust;
                }
            }
        }

        return null;
    }
    #endregion

    #region Reaction Animation
    /// <summary>
    /// Spawns a reaction above the customer's head. The reaction objects are found by name
    /// among the children of the "Reaction" prefab.
    /// </summary>
    /// <param name="customer"></param>
    /// <param name="reaction"></param>
    public void SpawnReaction(CustomerState customer, ReactionTypes reaction, bool bonusHeart = false)
    {
        // The reaction is parented to the neck so it follows the NPC. ReactionAnimation still
        // rewrites its position every frame.
        Transform reaction_trans = Instantiate(PlayerShopLibrary.Get().reactionPrefab).transform;
        reaction_trans.SetParent(customer.npcController.neck);
        reaction_trans.position = customer.npcController.neck.position + new Vector3(0, PlayerShopLibrary.Get().reactionHeadOffset, 0f);
        // LookAt points the sprite's forward axis at the main camera. The coroutine repeats this
        // each frame because the camera and the NPC move.
        reaction_trans.LookAt(Camera.main.transform);

        switch (reaction)
        {
            case ReactionTypes.FoundItem:
                reaction_trans.Find("FoundItem").gameObject.SetActive(true);
                break;

            case ReactionTypes.Impatient:
                reaction_trans.Find("Impatient").gameObject.SetActive(true);
                break;

            case ReactionTypes.LeaveLine:
                reaction_trans.Find("LeaveLine").gameObject.SetActive(true);
                break;

            case ReactionTypes.Decisive:
                reaction_trans.Find("Decisive").gameObject.SetActive(true);
                break;

            case ReactionTypes.Question:
                reaction_trans.Find("Question").gameObject.SetActive(true);
                break;
        }

        if (bonusHeart)
        {
            reaction_trans.Find("BonusHeart").gameObject.SetActive(true);
        }

        // The coroutine runs on this manager, so OnDestroy's StopAllCoroutines ends any reaction
        // that is still playing.
        StartCoroutine(ReactionAnimation(reaction_trans, customer));
    }

    /// <summary>
    /// ReactionAnimation has two phases. First, over reactionLifetime, the icon rises on a
    /// smoothstep curve to reactionLifeHeight and scales linearly to reactionLifeScale times its
    /// start size. Then it holds at that height while every child sprite fades out over
    /// reactionWaitTime, and it is destroyed.
    /// </summary>
    public IEnumerator ReactionAnimation(Transform reactionTransform, CustomerState customer)
    {
        float animTimer = 0f;
        float startScale = reactionTransform.localScale.x;
        while (true)
        {
            reactionTransform.LookAt(Camera.main.transform);
            animTimer += Time.deltaTime;
            float normalizedTime = animTimer / PlayerShopLibrary.Get().reactionLifetime;
            normalizedTime = Mathf.Clamp(normalizedTime, 0, 1);

            // SmoothStep eases the rise in and out. At half the lifetime the height is half of
            // reactionLifeHeight, but the speed is highest there.
            Vector3 newHeight = new Vector3(0, Mathf.Lerp(0, PlayerShopLibrary.Get().reactionLifeHeight, Mathf.SmoothStep(0, 1, normalizedTime)), 0f);

            float newScale = Mathf.Lerp(startScale, PlayerShopLibrary.Get().reactionLifeScale * startScale, normalizedTime);

            reactionTransform.position = customer.npcController.neck.position + newHeight + new Vector3(0, PlayerShopLibrary.Get().reactionHeadOffset, 0f);
            reactionTransform.localScale = new Vector3(newScale, newScale, newScale);

            if (animTimer > PlayerShopLibrary.Get().reactionLifetime)
            {
                break;
            }
            yield return null;
        }

        // The timer resets so the fade phase has its own clock. The first phase can overshoot by
        // up to a frame, because it breaks only once animTimer passes the lifetime.
        animTimer = 0f;
        while (true)
        {
            reactionTransform.position = customer.npcController.neck.position 
                + new Vector3(0, PlayerShopLibrary.Get().reactionLifeHeight, 0f) + new Vector3(0, PlayerShopLibrary.Get().reactionHeadOffset, 0f);

            reactionTransform.LookAt(Camera.main.transform);

            animTimer += Time.deltaTime;
            float normalizedTime = animTimer / PlayerShopLibrary.Get().reactionWaitTime;

            // Alpha is 1 minus the normalized time, unclamped. On the last frame it can dip
            // slightly below zero before the loop breaks.
            foreach (SpriteRenderer sprite in reactionTransform.GetComponentsInChildren<SpriteRenderer>())
            {
                Color tempCol = sprite.color;
                tempCol.a = 1f - normalizedTime;
                sprite.color = tempCol;
            }

            if (animTimer > PlayerShopLibrary.Get().reactionWaitTime)
            {
                break;
            }
            yield return null;
        }

        // Destroying the root also removes all child sprites.
        Destroy(reactionTransform.gameObject);
    }
    #endregion

    #region Dialogue Helper
    /// <summary>
    /// What is the npc going to say when you check on them
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public DialogueGroup GetCustomerResponse(NPCName name)
    {
        // GetCustomerResponse assumes the NPC is a current customer. The returned group is a
        // shared dialogue whose text comes from the "[shopResponseReplace]" replacer set below.
        CustomerState customer = GetCustomerState(name);

        DialogueGroup customerTalker = NPCLibrary.Get().shopReplaceDialogue;

        string[] talkerDialogue = StaticNPCData.Get(name).shopAssistMessages;

        // The NPC's own messages are used only when exactly three exist, one per ResponseType
        // value. Otherwise the library fallback is used.
        if (talkerDialogue == null || talkerDialogue.Length != 3)
        {
            talkerDialogue = NPCLibrary.Get().fallbackCustomerResponses_obj;
        }

        ResponseType type = ResponseType.Default;
        List<StaticNPCData.ShoppingItemGroup> availableItemGroups = new List<StaticNPCData.ShoppingItemGroup>();
        bool noneInShop = true;
        List<CollectableItem> inShopFromPrefered = new List<CollectableItem>();

        // A customer already talked to always gives the default line and rolls nothing, so the
        // response is decided once per visit.
        if (customer.talkedTo)
        {
            type = ResponseType.Default;
        }
        else
        {
            // This loop builds availableItemGroups, the preferred groups the shop does not stock,
            // and notes whether any preferred item is stocked at all. Named groups drop out as
            // soon as one display matches them.
            foreach (StaticNPCData.ShoppingItemGroup prefGroup in customer.preferredItemGroups.Keys)
            {
                availableItemGroups.Add(prefGroup);

                foreach (List<CollectableItem> shopItems in shopInventory)
                {
                    int matchingPair = customer.CategoryMatchingCount(shopItems, prefGroup);

                    if (matchingPair > 0)
                    {
                        noneInShop = false;
                    }

                    // The None group lists specific preferred items rather than a category.
                    // Instead of removing it, the loop collects which of those items are on
                    // shelves, skipping duplicates through Except.
                    if (prefGroup != StaticNPCData.ShoppingItemGroup.None)
                    {
                        if (matchingPair > 0 && availableItemGroups.Contains(prefGroup))
                        {
                            availableItemGroups.Remove(prefGroup);
                        }

                        continue;
                    }

                    // Except on the accumulated list keeps each stocked item once, even if several
                    // displays hold it. The count check below relies on this.
                    inShopFromPrefered.AddRange(customer.ItemsThatArePrefered(shopItems, prefGroup).Except(inShopFromPrefered));
                }
            }

            // The None group is dropped only when every one of its specific items is in stock, so
            // it counts as unavailable only when nothing in it is missing.
            if (availableItemGroups.Contains(StaticNPCData.ShoppingItemGroup.None) && inShopFromPrefered.Count == customer.preferredItemGroups[StaticNPCData.ShoppingItemGroup.None].Count)
            {
                availableItemGroups.Remove(StaticNPCData.ShoppingItemGroup.None);
            }

            // When nothing the customer likes is stocked, they ask for it 80% of the time.
            // Otherwise a second roll of 0 to 99 decides: below 20 asks if some group is missing,
            // below 50 gives the default line, and 50 or more makes a rushed decision. For
            // example, a roll of 15 with nothing missing falls through to the default line.
            int magicNumber = UnityEngine.Random.Range(0, 100);

            if (noneInShop && customer.preferredItemGroups.Count > 0 && magicNumber < 80)
            {
                type = ResponseType.AskForPrefered;
            }
            else
            {
                // The 20% ask branch is skipped when nothing is missing. Those rolls then land in
                // the default branch, because they are also below 50.
                int magicNumber2 = UnityEngine.Random.Range(0, 100);
                if (magicNumber2 < 20 && availableItemGroups.Count > 0)
                {
                    type = ResponseType.AskForPrefered;
                }
                else
                {
                    if (magicNumber2 < 50)
                    {
                        type = ResponseType.Default;
                    }
                    else
                    {
                        type = ResponseType.RushedDecision;
                        customer.isDecisive = true;
                    }
                }
            }
        }

        // The ResponseType value is used as the index into the three messages, so the enum order
        // must match the order of the message array.
        string responseChoice = talkerDialogue[(int)type];

        if (type == ResponseType.AskForPrefered)
        {
            string itemsName = "error";
            // For a named group the phrase is the group's display name, or the event's ask name
            // for EventItems. For the None group it is the name of one specific preferred item
            // that is not on the shelves.
            StaticNPCData.ShoppingItemGroup selectedGroup = availableItemGroups[UnityEngine.Random.Range(0, availableItemGroups.Count)];

            if (selectedGroup != StaticNPCData.ShoppingItemGroup.None)
            {
                if (selectedGroup == StaticNPCData.ShoppingItemGroup.EventItems)
                {
                    if (GetTodaysEvent().customerAskName == null || GetTodaysEvent().customerAskName == "")
                    {
                        itemsName = GetTodaysEvent().customerAskFallback_obj;
                    }
                    else
                    {
                        itemsName = GetTodaysEvent().customerAskName_obj;
                    }
                }
                else
                {
                    itemsName = StaticNPCData.GetShoppingItemGroupName(selectedGroup);
                }
            }
            else
            {
                // Except removes items already stocked, so the customer names something missing
                // from the shop.
                List<CollectableItem> unstockedItems = customer.preferredItemGroups[selectedGroup].Except(inShopFromPrefered).ToList<CollectableItem>();
                itemsName = unstockedItems[UnityEngine.Random.Range(0, unstockedItems.Count)].displayName_obj;
            }

            // "[item]" is the placeholder the ask message must contain. A message without it is
            // shown unchanged.
            responseChoice = responseChoice.Replace("[item]", itemsName);
        }

        // The string replacer must be registered before the returned dialogue group is played,
        // because the group text refers to "[shopResponseReplace]".
        DialogueHandler.I().AddStringReplacer("[shopResponseReplace]", responseChoice);

        // talkedTo is set on every call, so a second talk always takes the default branch above.
        customer.talkedTo = true;

        return customerTalker;
    }


    #endregion

    #region Sell Compare
    /// <summary>
    /// ResponseType order is fixed: GetCustomerResponse uses each value as an index into a
    /// three-element message array.
    /// </summary>
    public enum ResponseType
    {
        Default,
        AskForPrefered,
        RushedDecision
    }
    #endregion

    #region Base Methods

    /// <summary>
    /// Stopping all coroutines ends spawning, customer movement and reaction animations that this
    /// manager owns.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        StopAllCoroutines();
    }

    /// <summary>
    /// Init generates events only when none exist, so a loaded week is kept.
    /// </summary>
    protected override void Init()
    {
        if (thisWeeksEvents == null || thisWeeksEvents.Length == 0)
        {
            CreateWeeklyEvents();
        }
    }

    /// <summary>
    /// Helper function to spawn in customers after the player already left shop + returned
    /// </summary>
    private void SpawnExistingCustomers()
    {
        // SpawnExistingCustomers rebuilds the NPC for each saved customer and restarts the
        // coroutine for its saved state. Resume flags reuse the saved target position or display
        // instead of picking a new one.
        if (peopleInShop != null && peopleInShop.Count > 0)
        {
            foreach (var person in peopleInShop)
            {
                // Init runs before any state coroutine, because those coroutines drive the
                // customer's NPC controller.
                person.Init();

                // What we doing?
                switch (person.purchaseState)
                {
                    case CustomerState.PurchaseState.Browsing:
                        SetCustomerBrowsing(person, true);
                        break;

                    case CustomerState.PurchaseState.LookingAround:
                        SetCustomerLookingAround(person);
                        break;

                    case CustomerState.PurchaseState.MovingToItem:
                        SetCustomerMovingToItem(person, true);
                        break;

                    case CustomerState.PurchaseState.LookingAtItem:
                        SetCustomerLookAtItem(person);
                        break;

                    case CustomerState.PurchaseState.Entering:
                        SetCustomerEntering(person);
                        break;

                    case CustomerState.PurchaseState.Leaving:
                        SetCustomerLeaving(person);
                        break;

                    case CustomerState.PurchaseState.MovingToRegister:
                        SetCustomerMovingToRegister(person, null, true);
                        break;

                    // A customer already at the register gets no coroutine. They are sent away
                    // only if their wait time ran out while the player was away.
                    case CustomerState.PurchaseState.WaitingToCheckout:
                        if (person.currentWaitTime >= person.maxWaitTime)
                        {
                            CustomerImpatientLeave(person);
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// SceneWasLoaded runs its work only for the shop scene. It binds scene transforms by object
    /// name, so the named objects must exist.
    /// </summary>
    public void SceneWasLoaded(SceneTag scene)
    {
        if (scene == SceneTag.playerShop)
        {
            // Grab entry points
            enteranceEndPoint = GameObject.Find("enterance_point").transform;
            // Index 0 is the register and indices 1 and 2 are waiting spots, matching the queue
            // positions used in AddCustomerToCheckoutQueue and RemoveFromCheckoutQueue.
            registerPoints = new Transform[3];
            registerPoints[0] = GameObject.Find("register_point").transform;
            registerPoints[1] = GameObject.Find("waiting_point_1").transform;
            registerPoints[2] = GameObject.Find("waiting_point_2").transform;

            // Update shop inventory (and check waypoints)
            if (validWanderTiles == null || validWanderTiles.Count == 0)
            {
                // Furniture is validated only when no wander tiles exist yet, so tiles kept from a
                // previous visit are reused.
                ValidateShopFurniture();
            }

            // A shop whose closing fadeout has not finished, or that is still open, is resumed:
            // stock is rebuilt, customers respawn, and then either spawning restarts or closing is
            // retried.
            if (!shopActuallyClosed)
            {
                UpdateShopInventory();

                SpawnExistingCustomers();

                if (shopIsOpen)
                {
                    SpawnCustomerCoroutine = StartCoroutine(SpawnCustomerLoop());
                }
                else if (peopleInShop == null || peopleInShop.Count == 0)
                {
                    // If the shop was closing and everyone has left, the fadeout starts at once.
                    // TryClosingFadeout still waits for any customer who is purchasing.
                    TryClosingFadeout();
                }
            }

            // If any event day has a null entry in its item list, FixWeeklyEvents repopulates the
            // lists from the presets by day name.
            if (thisWeeksEvents != null && thisWeeksEvents.Length != 0)
            {
                if (thisWeeksEvents.Any(q => q != null && q.eventItems != null && q.eventItems.Length > 0 && q.eventItems.Any(i => i == null)))
                {
                    FixWeeklyEvents();
                }
            }
        }
    }

    /// <summary>
    /// LocalizeStrings must run before Update uses these alerts. Assigning a TextObject to a string
    /// uses its conversion to text.
    /// </summary>
    public static void LocalizeStrings()
    {
        gettingLate = TextObject.Create("UI_PlayerShop/gettingLateMsg", "It's getting late, you'll have to close shop soon!", "");
        closingShop = TextObject.Create("UI_PlayerShop/closingShopMsg", "Closing the shop for the night!", "");
        ringUp = TextObject.Create("UI_PlayerShop/ringUpMsg", "Ring up the last customers, it's closing time!", "");
    }

    static TextObject gettingLate;
    static TextObject closingShop;
    static TextObject ringUp;

    public void Update()
    {
        // Each customer is ticked every frame, whatever the shop state, so wait and browse timers
        // keep running while the shop is closing.
        if (peopleInShop != null)
        {
            foreach (CustomerState customer in peopleInShop)
            {
                customer.Tick();
            }
        }

        // The warning shows once per opening, during the window ShopClosesSoon reports.
        if (shopIsOpen && !warnedOfClosingSoon && ShopClosesSoon())
        {
            warnedOfClosingSoon = true;
            ManagerSingleton<UIManager>.I().GetPanel<UI_BetterLittleAlert>().Go(gettingLate, 100f);
        }

        // Once the time leaves opening hours, CloseShop runs and clears shopIsOpen, so this branch
        // fires once. The message differs when customers are still queued to pay.
        if (shopIsOpen && ShopIsClosedForNight())
        {
            string closingMsg = closingShop;
            if (checkoutQueue != null && checkoutQueue.Count > 0)
            {
                closingMsg = ringUp;
            }
            ManagerSingleton<UIManager>.I().GetPanel<UI_BetterLittleAlert>().Go(closingMsg, 100f, "", 0);

            CloseShop();
        }
    }
    #endregion

    #region Shop Management
    /// <summary>
    /// Validate how many shop display we have available
    /// </summary>
    /// <returns></returns>
    public ShopValidState ValidateShopFurniture()
    {
        // Clear old data
        if (validShopDisplays == null)
        {
            validShopDisplays = new List<ShopDisplayPoints>();
        }
        // Both lists are cleared before the scene check, so calling this outside the shop scene
        // leaves them empty and returns Valid.
        validShopDisplays.Clear();

        if (validWanderTiles == null)
        {
            validWanderTiles = new List<Vector3>();
        }
        validWanderTiles.Clear();

        if (ManagerSingleton<TileStuff.TileManager>.I().furniture == null || ServiceSingleton<GameManager>.I().currentScene != SceneTag.playerShop)
        {
            return ShopValidState.Valid;
        }

        ShopGridHelper gridHelper = UnityEngine.Object.FindObjectOfType<ShopGridHelper>();

        // The wander tiles are replaced with the grid helper's list. The clear above only matters
        // on the early-return path.
        validWanderTiles = gridHelper.GetValidSubtiles();

        bool registerBlocked = false;

        Vector3 registerPos = gridHelper.RegisterPosition();

        // registerBlocked is set when the register position, compared by x and z, is among the
        // walkable subtiles.
        if (validWanderTiles.Any(val =>
        {
            return val.x == registerPos.x && val.z == registerPos.z;
        }))
        {
            registerBlocked = true;
        }


        // allAccessible turns false if even one display has no walkable edge tile. That display is
        // left out of validShopDisplays.
        bool allAccessible = true;

        // Grab furniture with item displays
        List<TileStuff.TileObject_Furniture> displays = ManagerSingleton<TileStuff.TileManager>.I().furniture
            .Where(x => x.item.IsTaggedAs(ItemTag.playerShopDisplay) && x.scene == SceneTag.playerShop).ToList();

        // For each display tagged for the shop, its footprint edge tiles are computed from its
        // size, rotation and position. The edges that land on walkable subtiles become the spots
        // where customers stand to browse it.
        foreach (var furniture in displays)
        {
            // Get tile edges from furniture
            Vector3[] tileEdges = PlaceItemHelper.GetTileEdges(ItemLibrary.Get().GetFootprint(furniture.item.size_n), furniture.rot, furniture.position);

            // For each tile edge, check if it's a valid
            List<Vector3> accessableEdges = new List<Vector3>();
            bool validSide = false;
            foreach (var singleEdge in tileEdges)
            {
                if (validWanderTiles.Any(val =>
                {
                    return val.x == singleEdge.x && val.z == singleEdge.z;
                }))
                {
                    validSide = true;
                    accessableEdges.Add(singleEdge);
                }
            }

            // Tile edge wasn't valid, furniture can't be clicked for shop info
            if (!validSide)
            {
                // Invalid
                allAccessible = false;
            }
            else
            {
                // Add a wait tile for each of its valid edges
                validShopDisplays.Add(new ShopDisplayPoints(furniture, accessableEdges));
            }
        }

        // Traced cases: all displays reachable and the register position among the walkable tiles
        // gives Valid. All reachable but the register position not found gives RegisterBlocked. An
        // unreachable display with the register position found gives DisplayBlocked. Both give
        // BothBlocked.
        ShopValidState validState = ShopValidState.Valid;

        // Incorrect set up
        if (!allAccessible)
        {
            validState = ShopValidState.DisplayBlocked;
            if (!registerBlocked)
            {
                validState = ShopValidState.BothBlocked;
            }
        }
        else if (!registerBlocked)
        {
            validState = ShopValidState.RegisterBlocked;
        }

        return validState;
    }

    /// <summary>
    /// EdgeIsAccessible is a static check against the singleton's current wander tiles. It returns
    /// true if any given edge matches a tile by x and z, so it reflects the last
    /// ValidateShopFurniture call.
    /// </summary>
    public static bool EdgeIsAccessible(Vector3[] edges)
    {
        bool validSide = false;
        foreach (var singleEdge in edges)
        {
            if (ManagerSingleton<PlayerShopManager>.I().validWanderTiles.Any(val =>
            {
                return val.x == singleEdge.x && val.z == singleEdge.z;
            }))
            {
                validSide = true;
            }
        }

        return validSide;
    }

    /// <summary>
    /// UpdateShopInventory rebuilds stock from the furniture's current contents and resets
    /// isDisplayUsed to the same length. It then reapplies the targets customers hold. It must
    /// follow ValidateShopFurniture, because it walks validShopDisplays.
    /// </summary>
    public void UpdateShopInventory()
    {
        if (shopInventory == null)
        {
            shopInventory = new List<List<CollectableItem>>();
        }
        // The inner lists are cleared before the outer list, so any reference a caller kept to an
        // old display list becomes empty.
        foreach (List<CollectableItem> item in shopInventory)
        {
            if (item != null)
            {
                item.Clear();
            }
        }
        shopInventory.Clear();

        if (isDisplayUsed == null)
        {
            isDisplayUsed = new List<bool>();
        }
        isDisplayUsed.Clear();

        foreach (ShopDisplayPoints display in validShopDisplays)
        {
            List<CollectableItem> shopItems = new List<CollectableItem>();

            TileStuff.TileObject_Furniture validDisplay = display.furnitureObject;

            if (validDisplay == null)
            {
                Debug.LogError("Couldn't find display tile for shop inventory update call!");
                // A null furniture entry is skipped without adding a list, which would shift
                // indices relative to validShopDisplays.
                continue;
            }

            // Add items from slots
            if (validDisplay.contents != null && validDisplay.contents.itms != null)
            {
                // For each item in storage, add 1 if possible
                for (int i = 0; i < validDisplay.contents.itms.Count; i++)
                {
                    bool itemUsed = validDisplay.ItemUsed(i);
                    // A slot counts only when it holds exactly one item that no customer has
                    // reserved. Stacks larger than one and reserved slots are not offered.
                    if(validDisplay.contents.itms[i].template != null && validDisplay.contents.itms[i].amt == 1 && itemUsed == false)
                    {
                        shopItems.Add(validDisplay.contents.itms[i].template);
                    }
                }
            }

            shopInventory.Add(shopItems);
            isDisplayUsed.Add(false);
        }

        UpdateAvailableDisplays();
    }

    /// <summary>
    /// UpdateAvailableDisplays recomputes isDisplayUsed from scratch by marking every display some
    /// customer targets. A targetDisplayIndex of -1 means no display is targeted.
    /// </summary>
    public void UpdateAvailableDisplays()
    {
        for (int i = 0; i < isDisplayUsed.Count; i++)
        {
            isDisplayUsed[i] = false;
        }

        List<int> searchIndices = new List<int>();

        if (peopleInShop == null)
        {
            peopleInShop = new List<CustomerState>();
        }

        foreach (CustomerState customer in peopleInShop)
        {
            if (customer.targetDisplayIndex != -1)
            {
                searchIndices.Add(customer.targetDisplayIndex);
            }
        }

        // Each target index must be within isDisplayUsed. A saved index beyond the rebuilt list
        // would throw here.
        for (int i = 0; i < searchIndices.Count; i++)
        {
            isDisplayUsed[searchIndices[i]] = true;
        }
    }

    /// <summary>
    /// Used by player shop customer to check if it has an item it wants
    /// </summary>
    /// <returns></returns>
    public int HasWantedItem(CustomerState customer)
    {
        // A customer with no preferences never has a wanted display, so -1 is returned.
        if (customer.preferredItemGroups == null || customer.preferredItemGroups.Count == 0)
        {
            return -1;
        }

        List<int> availableItems = new List<int>();

        // A display is added once for each preference group it matches. A display that matches two
        // groups appears twice and is twice as likely to be picked. Used displays are excluded.
        foreach (KeyValuePair<StaticNPCData.ShoppingItemGroup, List<CollectableItem>> kp in customer.preferredItemGroups)
        {
            if (shopInventory == null)
            {
                break;
            }

            for (int i = 0; i < shopInventory.Count; i++)
            {
                if (!isDisplayUsed[i] && customer.CategoryMatchingCount(shopInventory[i], kp.Key) > 0)
                {
                    availableItems.Add(i);
                }
            }
        }

        if (availableItems.Count > 0)
        {
            // The result is the index of a wanted display, chosen at random from the weighted
            // list.
            return availableItems[UnityEngine.Random.Range(0, availableItems.Count)];
        }
        return -1;
    }

    /// <summary>
    /// ShopInventoryNotEmpty requires shopInventory to be built, and returns true if any display
    /// still offers at least one item.
    /// </summary>
    public bool ShopInventoryNotEmpty()
    {
        for (int i = 0; i < shopInventory.Count; i++)
        {
            if (shopInventory[i].Count > 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A display is available when no customer targets it and its furniture has contents. This is
    /// the same filter the two GetAvailableDisplays methods use.
    /// </summary>
    public bool HasAvailableDisplays()
    {
        if (validShopDisplays == null || validShopDisplays.Count == 0)
        {
            return false;
        }

        // The loop runs over isDisplayUsed and indexes validShopDisplays with the same index,
        // relying on the two lists having equal length after UpdateShopInventory.
        for (int i = 0; i < isDisplayUsed.Count; i++)
        {
            if (!isDisplayUsed[i] && validShopDisplays[i].furnitureObject.HasContents())
            {
                return true;
            }
        }

        return false;
    }
    #endregion

    #region Weekly Events
    /// <summary>
    /// NewDay resets the daily flags and visitors, so every allowed NPC can come back. The week's
    /// events are regenerated only on days divisible by 7, which line up with slot 0 of day % 7.
    /// </summary>
    public void NewDay(int day)
    {
        shopOpenedToday = false;

        if (todaysVisitors != null)
        {
            todaysVisitors.Clear();
        }

        if (day % 7 == 0)
        {
            // Randomize day events
            CreateWeeklyEvents();
        }
    }

    /// <summary>
    /// Fully randomize each day
    /// </summary>
    public void CreateWeeklyEvents()
    {
        // The pool starts with the base presets, and each unlocked pack adds its own.
        List<ShopEventDay> tempvisitorList = DataLibrary.Get().shopEventPresets.ToList();

        int bonusEventCount = 0;
        if (shopEventUnlockedI)
        {
            tempvisitorList.AddRange(DataLibrary.Get().shopEventPackI);
            bonusEventCount++;
        }

        if (shopEventUnlockedII)
        {
            tempvisitorList.AddRange(DataLibrary.Get().shopEventPackII);
            bonusEventCount++;
        }

        if (shopEventUnlockedIII)
        {
            tempvisitorList.AddRange(DataLibrary.Get().shopEventPackIII);
            bonusEventCount++;
        }

        // Add one more day for each unlocked pack
        int randomCount = Mathf.Clamp(UnityEngine.Random.Range(PlayerShopLibrary.Get().minWeeklyEvents, PlayerShopLibrary.Get().maxWeeklyEvents + 1) + bonusEventCount, 0, 7);

        // The event count is the random base count plus one for each unlocked pack, clamped to 0
        // through 7 and capped by the pool size. For example, a minimum of 2, a maximum of 3 and
        // two packs give 4 or 5 event days.
        if (tempvisitorList.Count < randomCount)
        {
            randomCount = tempvisitorList.Count;
        }

        // The remaining days are null slots, so a week always has exactly seven entries.
        ShopEventDay[] nilPresets = new ShopEventDay[7 - randomCount];

        List<ShopEventDay> randomPresets = new List<ShopEventDay>(nilPresets);
        System.Random rnd = new System.Random();
        // Shuffling by random keys and taking the first entries picks distinct presets, so no
        // preset repeats within a week.
        randomPresets.AddRange(tempvisitorList.OrderBy(x => rnd.Next()).Take(randomCount).ToArray());


        // A second shuffle mixes the null days among the event days, so which weekdays have events
        // is random.
        thisWeeksEvents = randomPresets.OrderBy(x => rnd.Next()).ToArray();
    }

    /// <summary>
    /// FixWeeklyEvents copies item lists from the preset with the same dayName across all packs,
    /// locked or not. It repairs only eventItems and leaves the other fields of each saved day
    /// unchanged.
    /// </summary>
    public void FixWeeklyEvents()
    {
        List<ShopEventDay> tempPresets = DataLibrary.Get().shopEventPresets.ToList();
        tempPresets.AddRange(DataLibrary.Get().shopEventPackI);
        tempPresets.AddRange(DataLibrary.Get().shopEventPackII);
        tempPresets.AddRange(DataLibrary.Get().shopEventPackIII);

        for (int i = 0; i < thisWeeksEvents.Length; i++)
        {
            if (thisWeeksEvents[i] != null && thisWeeksEvents[i].dayName != "None")
            {
                // The first preset with a matching name wins, so day names are assumed to be
                // unique across packs.
                ShopEventDay foundDay = tempPresets.FirstOrDefault(q => q.dayName == thisWeeksEvents[i].dayName);
                if (foundDay != null)
                {
                    thisWeeksEvents[i].eventItems = foundDay.eventItems;
                }
            }
        }
    }

    #endregion

    #region Opening & Closing Shop

    public void OpenShop()
    {
        Debug.Log("Shop Opened!");

        if (purchaseHistory == null)
        {
            purchaseHistory = new List<ShopPurchaseEntry>();
        }

        // History is per opening, so the summary after closing shows only this session's sales.
        purchaseHistory.Clear();
        shopIsOpen = true;
        shopActuallyClosed = false;
        shopOpenedToday = true;
        UpdateShopInventory();

        SpawnCustomerCoroutine = StartCoroutine(SpawnCustomerLoop());
        // The warning flag is reset after the loop starts. Update checks it only from the next
        // frame, so the order here has no effect.
        warnedOfClosingSoon = false;
    }

    /// <summary>
    /// CloseShop stops spawning and sends out every customer who is not already leaving or buying.
    /// Queued buyers stay, so the fadeout waits until their purchases end.
    /// </summary>
    public void CloseShop()
    {
        Debug.Log("Shop Closed!");

        shopIsOpen = false;

        if (SpawnCustomerCoroutine != null)
        {
            StopCoroutine(SpawnCustomerCoroutine);
            SpawnCustomerCoroutine = null;
        }

        if (peopleInShop != null)
        {
            foreach (CustomerState customer in peopleInShop)
            {
                // A customer's current state coroutine is stopped before they are redirected, so
                // it cannot call DetermineCustomerNextState later and override the leave.
                if (!customer.IsLeavingOrBuying())
                {
                    if (customer.currentCoroutine != null)
                    {
                        StopCoroutine(customer.currentCoroutine);
                    }
                    SetCustomerLeaving(customer);
                }
            }
        }

        // The fadeout starts only if nobody is purchasing. Otherwise later purchase steps call
        // TryClosingFadeout again while the shop is closed.
        TryClosingFadeout();
    }

    /// <summary>
    /// ForceShopClose differs from CloseShop by also turning away customers in the middle of a
    /// purchase, through CustomerImpatientLeave.
    /// </summary>
    public void ForceShopClose()
    {
        Debug.Log("Shop Forced Closed!");

        shopIsOpen = false;

        if (SpawnCustomerCoroutine != null)
        {
            StopCoroutine(SpawnCustomerCoroutine);
            SpawnCustomerCoroutine = null;
        }

        if (peopleInShop == null)
        {
            return;
        }

        bool turnedAwayBuyer = false;
        foreach (CustomerState customer in peopleInShop)
        {
            if (!customer.IsLeavingOrBuying())
            {
                if (customer.currentCoroutine != null)
                {
                    StopCoroutine(customer.currentCoroutine);
                }
                SetCustomerLeaving(customer);
            }
            // A customer redirected to leave above is checked again here. This branch acts only if
            // IsPurchasing is still true for them.
            if (customer.IsPurchasing())
            {
                if (customer.currentCoroutine != null)
                {
                    StopCoroutine(customer.currentCoroutine);
                }

                turnedAwayBuyer = true;
                CustomerImpatientLeave(customer);
            }
        }

        // CustomerImpatientLeave already tries the fadeout once the last buyer is turned away.
        if (!turnedAwayBuyer)
        {
            TryClosingFadeout();
        }
    }

    /// <summary>
    /// TryClosingFadeout can be called many times. Each call that finds nobody purchasing starts
    /// another fadeout coroutine.
    /// </summary>
    public void TryClosingFadeout()
    {
        // Check if a customer is buying an item, we can't kick them!
        bool customerIsPurchasing = false;
        if (peopleInShop != null)
        {
            foreach (CustomerState customer in peopleInShop)
            {
                if (customer.IsPurchasing())
                {
                    customerIsPurchasing = true;
                }
            }
        }

        if (!customerIsPurchasing)
        {
            StartCoroutine(ShopEndingFadeout());
        }
    }

    /// <summary>
    /// ShopEndingFadeout waits for any fade in progress, switches to a cutscene with the closing
    /// camera and gives customers up to five real seconds to walk out. It then opens the summary
    /// panel and marks the shop fully closed.
    /// </summary>
    public IEnumerator ShopEndingFadeout()
    {
        while (FadeInFadeOut.I().alreadyFading)
        {
            yield return null;
        }

        // The cutscene state is entered before the camera cut, so player control does not
        // interfere with the closing view.
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene, 0f);

        CameraSetting camSettings = CameraLibrary.Get().GetCameraSetting(closingCamName);
        CameraLerp.InstantSwitch(GameObject.Find("closeCam_point").transform, camSettings);

        yield return new WaitForSeconds(1f);

        Timeout tm = new Timeout();

        // The five-second timeout uses unscaled time, so the close finishes even if a customer
        // gets stuck or time scale is zero. Customers still walking when it expires stay in the
        // list.
        while (peopleInShop.Count != 0 && !tm.TimedOut(5))
        {
            yield return null;
        }

        // Fade out to closed shop UI
        ManagerSingleton<UIManager>.I().GetPanel<UI_PlayerShopSummary>().Init(false);
        // shopActuallyClosed is set only after the summary opens. Re-entering the scene before
        // this point resumes the closing sequence.
        shopActuallyClosed = true;

        // Clearing the cache lets GetEventItems rebuild for the next day's event.
        storedEventItems = null;
    }

    /// <summary>
    /// Timeout measures elapsed unscaled time from its construction, unaffected by pause or slow
    /// motion.
    /// </summary>
    private class Timeout
    {
        float began;

        public Timeout()
        {
            began = Time.unscaledTime;
        }

        public bool TimedOut(float time)
        {
            return (Time.unscaledTime - began) > time;
        }
    }

    /// <summary>
    /// HarshCleanShop removes every customer at once and clears every display's reserved-slot
    /// flags, then refreshes the shelves so reserved items show again.
    /// </summary>
    public void HarshCleanShop()
    {
        // The loop runs over a copy, because removing from peopleInShop while iterating it would
        // throw.
        foreach (CustomerState person in new List<CustomerState>(peopleInShop))
        {
            if (checkoutQueue != null && checkoutQueue.Contains(person))
            {
                checkoutQueue.Remove(person);
            }

            peopleInShop.Remove(person);
            person.DestroyNPC();
            Destroy(person);
        }

        List<TileStuff.TileObject_Furniture> displays = ManagerSingleton<TileStuff.TileManager>.I().furniture.Where(x => x.item.IsTaggedAs(ItemTag.playerShopDisplay) && x.scene == SceneTag.playerShop).ToList();

        foreach (TileStuff.TileObject_Furniture display in displays)
        {
            // Replacing itemsUsed with an empty array releases all reservations. ItemUsed and the
            // resize logic in SetCustomerMovingToRegister handle the empty array.
            if (display.itemsUsed != null && display.itemsUsed.Length > 0)
            {
                display.itemsUsed = new bool[] { };
                display.interactor.RefreshSurface();
            }
        }
    }
    #endregion

    #region Simulation Loop

    /// <summary>
    /// RandomBrowseTime and RandomWaitTime draw a float between the library's minimum and maximum.
    /// </summary>
    public static float RandomBrowseTime()
    {
        return UnityEngine.Random.Range(PlayerShopLibrary.Get().minBrowseTime, PlayerShopLibrary.Get().maxBrowseTime);
    }

    public static float RandomWaitTime()
    {
        return UnityEngine.Random.Range(PlayerShopLibrary.Get().minLineWaitTime, PlayerShopLibrary.Get().maxLineWaitTime);
    }

    /// <summary>
    /// The core coroutine that tracks spawning customers
    /// </summary>
    /// <returns></returns>
    public IEnumerator SpawnCustomerLoop()
    {
        // SpawnCustomerLoop waits first, then spawns, so a new opening never spawns a customer on
        // its first frame. The loop runs until it is stopped.
        while (true)
        {
            // The higher shop level is, the faster customers appear!
            float spawnDifficulty = Mathf.Pow(PlayerShopLibrary.Get().customerSpawnMultiplier, playerShopLevel - 1);

            if (peopleInShop == null || peopleInShop.Count == 0)
            {
                // Slow spawn when empty
                yield return new WaitForSeconds(spawnDifficulty * UnityEngine.Random.Range(PlayerShopLibrary.Get().minNoCustomerSpawnInterval, PlayerShopLibrary.Get().maxNoCustomerSpawnInterval));
            }
            else
            {
                // Faster spawn with customers
                yield return new WaitForSeconds(spawnDifficulty * UnityEngine.Random.Range(PlayerShopLibrary.Get().minCustomerSpawnInterval, PlayerShopLibrary.Get().maxCustomerSpawnInterval));
            }

            // A full shop skips this round and goes back to waiting, so the cap is checked only
            // once per interval.
            if (peopleInShop != null)
            {
                // Don't spawn too many characters!
                if (peopleInShop.Count >= PlayerShopLibrary.Get().maxCustomers)
                {
                    continue;
                }
            }

            // Passing nobody asks SpawnShopNpc to choose a random unvisited NPC. When all allowed
            // NPCs have visited today, nothing spawns.
            SpawnShopNpc(NPCName.nobody);
        }
    }

    /// <summary>
    /// SpawnShopNpc takes a specific NPC name, or picks a random unvisited one when given nobody.
    /// The chosen NPC is recorded as today's visitor, added to the shop and started on its entering
    /// walk.
    /// </summary>
    public void SpawnShopNpc(NPCName npcName = NPCName.nobody)
    {
        NPCName spawnedNpcName = npcName;

        if (npcName == NPCName.nobody)
        {
            spawnedNpcName = GetValidShopNPC();
        }

        if (spawnedNpcName == NPCName.nobody)
        {
            return;
        }

        if (todaysVisitors == null)
        {
            todaysVisitors = new List<NPCName>();
        }
        // Even an NPC passed in directly is recorded, which removes it from random picks for the
        // rest of the day.
        todaysVisitors.Add(spawnedNpcName);

        CustomerState personEntering = new CustomerState(spawnedNpcName);
        personEntering.name = spawnedNpcName.ToString() + "_customer";

        if (peopleInShop == null)
        {
            peopleInShop = new List<CustomerState>();
        }
        peopleInShop.Add(personEntering);

        // The customer must be in peopleInShop and set up before SetCustomerEntering starts its
        // move, because the move drives the NPC created here.
        personEntering.SetupCustomer();
        SetCustomerEntering(personEntering);
    }

    private NPCName GetValidShopNPC()
    {
        if (todaysVisitors == null)
        {
            todaysVisitors = new List<NPCName>();
        }

        // The allowed NPCs are filtered to those not yet in todaysVisitors.
        List<NPCName> unusedNPCs = NPCLibrary.Get().allowedShopNPCS.Where(x => todaysVisitors.All(y => y != x)).ToList();

        if (unusedNPCs.Count > 0)
        {
            return unusedNPCs[UnityEngine.Random.Range(0, unusedNPCs.Count)];
        }

        Debug.Log("No more valid npcs for us to spawn!");
        return NPCName.nobody;
    }

    /// <summary>
    /// DestroyAllCustomers destroys every NPC controller in the scene, not only customers, but only
    /// when the shop scene is loaded. The customer lists are cleared either way.
    /// </summary>
    private void DestroyAllCustomers()
    {
        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerShop)
        {
            NPCController[] npcs = FindObjectsOfType<NPCController>();
            foreach (NPCController nnpc in npcs)
            {
                nnpc.DestroySelfAndOoblets();
            }
        }

        if (peopleInShop != null)
        {
            peopleInShop.Clear();
        }

        if (todaysVisitors != null)
        {
            todaysVisitors.Clear();
        }
    }

    #region Shop NPC Helpers
    /// <summary>
    /// DetermineCustomerNextState is called at the end of each movement or wait coroutine and maps
    /// the current state to the next action. A customer whose browse time is up and who can leave
    /// goes straight out, unless they are at a shelf and decide to buy.
    /// </summary>
    public void DetermineCustomerNextState(CustomerState customer)
    {
        if (customer.currentBrowseTime >= customer.maxBrowseTime && customer.CanLeaveBrowsing())
        {
            // Edge case for when a customer is at the shelf's edge and wants to buy the shelf's item
            if (customer.purchaseState == CustomerState.PurchaseState.LookingAtItem)
            {
                CollectableItem shelfFinalItem = ItemToBuy(customer);
                if (shelfFinalItem != null)
                {
                    SetCustomerMovingToRegister(customer, shelfFinalItem);
                    return;
                }
            }

            SetCustomerLeaving(customer);
            return;
        }

        // States not listed here, such as Leaving, take no action.
        switch (customer.purchaseState)
        {
            default:
                break;

            case CustomerState.PurchaseState.Entering:
                customer.purchaseState = CustomerState.PurchaseState.Browsing;
                SetCustomerBrowsing(customer);
                break;

            // A decisive customer skips looking around and heads straight to a display when one is
            // free.
            case CustomerState.PurchaseState.Browsing:
                if (customer.isDecisive && HasAvailableDisplays())
                {
                    SetCustomerMovingToItem(customer);
                    break;
                }

                SetCustomerLookingAround(customer);
                break;

            // After looking around, the customer heads to a display if they roll to look or are
            // decisive, and a display is free. Otherwise they wander to another tile.
            case CustomerState.PurchaseState.LookingAround:
                if ((WillLookAtItem(customer) || customer.isDecisive) && HasAvailableDisplays())
                {
                    SetCustomerMovingToItem(customer);
                }
                else
                {
                    SetCustomerBrowsing(customer);
                }
                break;

            case CustomerState.PurchaseState.MovingToItem:
                SetCustomerLookAtItem(customer);
                break;

            // At the shelf the customer either commits to an item and heads to the register, or
            // moves to another display, or goes back to browsing.
            case CustomerState.PurchaseState.LookingAtItem:
                CollectableItem itemToBuy = ItemToBuy(customer);

                // If we dont buy - we go to a new place
                if (itemToBuy != null)
                {
                    SetCustomerMovingToRegister(customer, itemToBuy);
                }
                else
                {
                    // Do we look @ another item, or return to browsing
                    if (WillLookAtItem(customer) && HasAvailableDisplays())
                    {
                        SetCustomerMovingToItem(customer);
                    }
                    else
                    {
                        SetCustomerBrowsing(customer);
                    }
                }
                break;

            // Customers behind the front of the line do nothing here and stay put.
            // RemoveFromCheckoutQueue later restarts their move, and when that move ends they come
            // back through this state.
            case CustomerState.PurchaseState.MovingToRegister:
                // Are we first in line?
                if (customer == checkoutQueue[0])
                {
                    // The front customer checks out only if their wait time has not run out;
                    // otherwise they leave impatiently.
                    if (customer.currentWaitTime >= customer.maxWaitTime)
                    {
                        CustomerImpatientLeave(customer);
                    }
                    else
                    {
                        SetCustomerCheckout(customer);
                    }
                }
                break;

            // A customer finishing checkout leaves. If the shop is closing, this sale may have
            // been the last one blocking the fadeout.
            case CustomerState.PurchaseState.WaitingToCheckout:
                SetCustomerLeaving(customer);

                if (!shopIsOpen)
                {
                    TryClosingFadeout();
                }
                break;
        }
    }

    /// <summary>
    /// CustomerImpatientLeave releases the shelf slot the customer reserved, shows a None-quality
    /// purchase popup for the unsold item and rebuilds the stock so the item can be picked again.
    /// It then shows the leave-line reaction and sends the customer out.
    /// </summary>
    public void CustomerImpatientLeave(CustomerState customer)
    {
        TileStuff.TileObject_Furniture furniture = customer.itemFromDisplay;

        Vector3 currentPos = Vector3.zero;
        // RefreshSurface is read once for the slot's world position, used as the popup origin, and
        // called again after the slot flag clears so the item shows on the shelf again.
        if (furniture.interactor != null)
        {
            currentPos = furniture.interactor.RefreshSurface()[customer.targetDisplayItemIndex].position;
            furniture.itemsUsed[customer.targetDisplayItemIndex] = false;
            furniture.interactor.RefreshSurface();
        }

        ManagerSingleton<UIManager>.I().GetPanel<UI_GameHUD>().ShowShopPurchase(customer.heldItem, ShopPurchaseType.None, customer.currentPos, currentPos);
        // Rebuilding stock puts the returned item back into shopInventory, because its slot is no
        // longer reserved.
        ManagerSingleton<PlayerShopManager>.I().UpdateShopInventory();
        SpawnReaction(customer, ReactionTypes.LeaveLine);

        SetCustomerLeaving(customer);

        // Leaving may clear the last purchase that blocked the closing fadeout.
        if (!shopIsOpen)
        {
            TryClosingFadeout();
        }
    }

    /// <summary>
    /// DebugResetPlayerShop clears all shop state and customers. If the shop scene is loaded, it
    /// also walks the player out to town so the scene reloads clean.
    /// </summary>
    public void DebugResetPlayerShop()
    {
        shopIsOpen = false;
        shopActuallyClosed = true;
        shopOpenedToday = false;
        DestroyAllCustomers();
        if (purchaseHistory != null)
        {
            purchaseHistory.Clear();
        }
        if (todaysVisitors != null)
        {
            todaysVisitors.Clear();
        }

        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerShop)
        {
            ServiceSingleton<GameManager>.I().sceneTransition = new SceneTransition(SceneTag.newBadgetown_whitebox, 0, 0.4f, 0.4f, SceneTransition.TravelMode.walk);
            ServiceSingleton<GameManager>.I().BeginLoadScene();
        }
    }

    /// <summary>
    /// Allow customers to leave a display use again (customer is not buying it)
    /// </summary>
    /// <param name="customer"></param>
    public void ReallowDisplay(CustomerState customer)
    {
        // ReallowDisplay frees the customer's targeted display and resets their target to -1, so
        // calling it twice is harmless.
        if (customer.targetDisplayIndex != -1)
        {
            isDisplayUsed[customer.targetDisplayIndex] = false;
            customer.targetDisplayIndex = -1;
        }
    }

    /// <summary>
    /// ItemToBuy decides from the customer's targeted display, which must be a valid index.
    /// Preferred items are always bought, and a decisive customer always buys. Otherwise there is a
    /// 20% chance to buy a random item, and an empty display gives 0%.
    /// </summary>
    public CollectableItem ItemToBuy(CustomerState customer)
    {
        // Do we have a prefered item here?
        List<CollectableItem> preferedItem = customer.ItemsThatArePrefered(shopInventory[customer.targetDisplayIndex]);

        // 20% chance to buy non prefered item
        int magicNumber = preferedItem.Count > 0 ? 100 : 20;
        // A decisive customer who finds only non-preferred items still buys, picking a random one.
        magicNumber = customer.isDecisive ? 100 : magicNumber;

        // An empty display forces the chance to 0, so the random pick below never runs on an empty
        // list.
        if (shopInventory[customer.targetDisplayIndex].Count == 0)
        {
            magicNumber = 0;
        }

        if (UnityEngine.Random.Range(0, 100) < magicNumber)
        {
            if (preferedItem.Count > 0)
            {
                return preferedItem[UnityEngine.Random.Range(0, preferedItem.Count)];
            }

            // Otherwise return a random item in the list
            List<CollectableItem> invSearch = shopInventory[customer.targetDisplayIndex];
            return invSearch[UnityEngine.Random.Range(0, invSearch.Count)];
        }

        return null;
    }

    /// <summary>
    /// Roll the die and find out if we gonna like something
    /// </summary>
    /// <param name="customer"></param>
    /// <returns></returns>
    public bool WillLookAtItem(CustomerState customer)
    {
        // Determine if we will look at items at all
        // Weigh towards not looking at first
        int magicNumber = 40;

        // The chance of looking at an item starts at 40. It rises by 60 when at least 80% of the
        // time browsed so far has passed since the last look. For example, 10 seconds of browsing
        // with the last look at 1 second gives 0.9, so the chance is 100.
        if ((customer.currentBrowseTime - customer.timeLastLookedAtItem) / customer.currentBrowseTime >= 0.8)
        {
            magicNumber += 60;
        }

        // Items we like are boosted a bit
        int found = HasWantedItem(customer);

        // A wanted item on some free display adds 20, so the chance can pass 100 and the look is
        // then certain.
        if (found != -1)
        {
            magicNumber += 20;
        }

        return (UnityEngine.Random.Range(0, 100) < magicNumber);
    }
    #endregion

    #region Purchase Loop

    /// <summary>
    /// The entering move is not stored in currentCoroutine. When it ends,
    /// DetermineCustomerNextState moves the customer from Entering to Browsing.
    /// </summary>
    public void SetCustomerEntering(CustomerState customer)
    {
        StartCoroutine(MoveCoroutine(customer, enteranceEndPoint, false, false, false, true));
    }

    /// <summary>
    /// SetCustomerBrowsing frees any targeted display, then walks to a random wander tile. With
    /// resume set, it walks to the saved target instead, so a reloaded customer keeps their
    /// destination.
    /// </summary>
    public void SetCustomerBrowsing(CustomerState customer, bool resume = false)
    {
        Debug.Log("Customer Browsing");

        customer.purchaseState = CustomerState.PurchaseState.Browsing;

        ReallowDisplay(customer);

        if (!resume)
        {
            Vector3 randomWalk = validWanderTiles[UnityEngine.Random.Range(0, validWanderTiles.Count)];

            customer.currentCoroutine = StartCoroutine(MoveCoroutine(customer, customer.MakeTargetTransform(randomWalk)));
        }
        else
        {
            customer.currentCoroutine = StartCoroutine(MoveCoroutine(customer, customer.MakeTargetTransform(customer.targetMovePos)));
        }
    }

    /// <summary>
    /// GetOneFurnitureInRadius returns an array of zero or one positions, chosen at random among
    /// shop furniture within the flat radius of searchPos.
    /// </summary>
    public Vector3[] GetOneFurnitureInRadius(float radius, Vector3 searchPos)
    {
        List<Vector3> nearPositions = new List<Vector3>();

        var furniture = ManagerSingleton<TileStuff.TileManager>.I().furniture.Where(x => x.scene == SceneTag.playerShop);

        // Get all furniture in Radius
        foreach (var furn in furniture)
        {
            if (HelperMonkey.FlattenedDistance(searchPos, furn.position) <= radius)
            {
                nearPositions.Add(furn.position);
            }
        }

        // Get a random furniture
        System.Random rnd = new System.Random();
        Vector3[] randomChoice = nearPositions.OrderBy(x => rnd.Next()).Take(1).ToArray();

        // And return
        return randomChoice;
    }

    /// <summary>
    /// Set the customer to look around
    /// </summary>
    /// <param name="customer"></param>
    public void SetCustomerLookingAround(CustomerState customer)
    {
        Debug.Log("Customer Looking Around");

        customer.purchaseState = CustomerState.PurchaseState.LookingAround;

        Vector3[] lookTowards = null;

        // A single roll of 0 to 99 picks the gesture: below 20 gives a little think, 20 to 39 a
        // big hrrmph, 40 to 59 a big think, and 60 or more no gesture.
        int val = UnityEngine.Random.Range(0, 100);

        if (val < 60)
        {
            DialogueGroup.DialogueGesture gesture;

            if (val < 20)
            {
                gesture = DialogueGroup.DialogueGesture.littleThink;

            }
            else if (val < 40)
            {
                gesture = DialogueGroup.DialogueGesture.bigHrrmph;
            }
            else
            {
                gesture = DialogueGroup.DialogueGesture.bigThink;
            }

            NPCController.GetShopVersion(customer.customerNpc).PerformGesture(gesture, DialogueGroup.DialogueFX.none);
        }

        // With a single look target the NPC also turns to face it. Otherwise the wait runs without
        // turning.
        if (lookTowards != null && lookTowards.Length == 1)
        {
            customer.currentCoroutine = StartCoroutine(WaitCoroutine(customer, UnityEngine.Random.Range(PlayerShopLibrary.Get().minWaitTime, PlayerShopLibrary.Get().maxWaitTime), lookTowards, lookTowards[0]));
        }
        else
        {
            customer.currentCoroutine = StartCoroutine(WaitCoroutine(customer, UnityEngine.Random.Range(PlayerShopLibrary.Get().minWaitTime, PlayerShopLibrary.Get().maxWaitTime), lookTowards));
        }
    }

    /// <summary>
    /// GetAvailableDisplays_Obj and GetAvailableDisplays_Indices use the same filter in the same
    /// order, so position k in one matches position k in the other. DisplayPointToSelect relies on
    /// this.
    /// </summary>
    public List<ShopDisplayPoints> GetAvailableDisplays_Obj()
    {
        List<ShopDisplayPoints> retList = new List<ShopDisplayPoints>();

        for (int i = 0; i < validShopDisplays.Count; i++)
        {
            if (!isDisplayUsed[i] && validShopDisplays[i].furnitureObject.HasContents())
            {
                retList.Add(validShopDisplays[i]);
            }
        }

        return retList;
    }

    public List<int> GetAvailableDisplays_Indices()
    {
        List<int> retList = new List<int>();

        for (int i = 0; i < validShopDisplays.Count; i++)
        {
            if (!isDisplayUsed[i] && validShopDisplays[i].furnitureObject.HasContents())
            {
                retList.Add(i);
            }
        }

        return retList;
    }

    /// <summary>
    /// DisplayPointToSelect reserves a display for the customer and returns two points: a random
    /// reachable edge to stand on and the furniture's position to face. Callers must ensure a
    /// display is free, because the fallback branch indexes a possibly empty list.
    /// </summary>
    public Vector3[] DisplayPointToSelect(CustomerState customer)
    {
        int wantedItemDisplayNum = HasWantedItem(customer);
        int wantedItem = wantedItemDisplayNum != -1 ? 100 : 20;

        // When a wanted display exists the chance is 100, so it is always chosen. The random pick
        // happens only when no display holds a wanted item.
        if (wantedItemDisplayNum != -1 && UnityEngine.Random.Range(0, 100) < wantedItem)
        {
            customer.targetDisplayIndex = wantedItemDisplayNum;
            isDisplayUsed[wantedItemDisplayNum] = true;
            List<Vector3> accessable = validShopDisplays[wantedItemDisplayNum].accessablePoints;
            return new Vector3[]
            {
                accessable[UnityEngine.Random.Range(0, accessable.Count)],
                validShopDisplays[wantedItemDisplayNum].furnitureObject.position
            };
        }
        else
        {
            List<ShopDisplayPoints> usableDisplays = GetAvailableDisplays_Obj();
            List<int> usableIndicies = GetAvailableDisplays_Indices();

            // One random position indexes both lists, giving a display and its index in
            // validShopDisplays together.
            int randomVal = UnityEngine.Random.Range(0, usableDisplays.Count);
            customer.targetDisplayIndex = usableIndicies[randomVal];
            isDisplayUsed[usableIndicies[randomVal]] = true;
            List<Vector3> accessable = usableDisplays[randomVal].accessablePoints;
            return new Vector3[]
            {
                accessable[UnityEngine.Random.Range(0, accessable.Count)],
                usableDisplays[randomVal].furnitureObject.position
            };
        }
    }

    /// <summary>
    /// SetCustomerMovingToItem records when the customer last looked, which WillLookAtItem uses. It
    /// releases the old display before choosing a new one, so the customer can pick the same
    /// display again.
    /// </summary>
    public void SetCustomerMovingToItem(CustomerState customer, bool resume = false)
    {
        Debug.Log("Customer Moving To Item");

        if (!resume)
        {
            customer.purchaseState = CustomerState.PurchaseState.MovingToItem;
            customer.timeLastLookedAtItem = customer.currentBrowseTime;

            ReallowDisplay(customer);

            Vector3[] displayVals = DisplayPointToSelect(customer);

            Vector3 targetPos = displayVals[0];
            Vector3 lookTowards = displayVals[1];

            customer.currentCoroutine = StartCoroutine(MoveCoroutine(customer, customer.MakeTargetTransform(targetPos, lookTowards), false, true));
        }
        else
        {
            // On resume the saved display index is reused and only a standing edge is re-rolled.
            // The index must still be valid after UpdateShopInventory rebuilt the lists.
            List<Vector3> accessable = validShopDisplays[customer.targetDisplayIndex].accessablePoints;
            Vector3 targetPos = accessable[UnityEngine.Random.Range(0, accessable.Count)];

            Vector3 lookTowards = validShopDisplays[customer.targetDisplayIndex].furnitureObject.position;

            customer.currentCoroutine = StartCoroutine(MoveCoroutine(customer, customer.MakeTargetTransform(targetPos, lookTowards), false, true));
        }
    }

    public void SetCustomerLookAtItem(CustomerState customer)
    {
        Debug.Log("Customer Looking At Item");

        customer.purchaseState = CustomerState.PurchaseState.LookingAtItem;

        // The customer looks at the targeted display's item surfaces for a random time, then
        // DetermineCustomerNextState decides whether they buy.
        customer.currentCoroutine = StartCoroutine(WaitCoroutine(customer, UnityEngine.Random.Range(PlayerShopLibrary.Get().minWaitTime, PlayerShopLibrary.Get().maxWaitTime), customer.GetTargetedDisplaySurfaces()));
    }

    /// <summary>
    /// SetCustomerMovingToRegister reserves the chosen item's shelf slot, takes it out of the
    /// offered stock and attaches it to the customer. It then releases the display and joins the
    /// checkout queue. On resume, or with no item, it only rejoins the queue.
    /// </summary>
    public void SetCustomerMovingToRegister(CustomerState customer, CollectableItem itemToBuy = null, bool resume = false)
    {
        Debug.Log("Customer Moving To Register");

        customer.purchaseState = CustomerState.PurchaseState.MovingToRegister;

        TileStuff.TileObject_Furniture furnitureData = null;

        if (itemToBuy != null && !resume)
        {
            // Find the tile with the item
            furnitureData = validShopDisplays[customer.targetDisplayIndex].furnitureObject;

            int foundpos = -1;
            // The loop does not stop at a match, so the last unreserved slot holding this item is
            // taken.
            for (int i = 0; i < furnitureData.contents.itms.Count; i++)
            {
                if (furnitureData.contents.itms[i].template == itemToBuy && furnitureData.contents.itms[i].amt > 0 && furnitureData.ItemUsed(i) == false)
                {
                    foundpos = i;
                }
            }

            if (foundpos != -1)
            {
                // itemsUsed is created or grown to reach the chosen slot. For example, a slot
                // index of 4 with a three-element array is resized to five elements, and earlier
                // flags are kept.
                if (furnitureData.itemsUsed == null)
                {
                    furnitureData.itemsUsed = new bool[foundpos + 1];
                }

                // Prevents rare crash, where shelf size was inconsistent from data (item removed/added)
                if (furnitureData.itemsUsed.Length - 1 < foundpos)
                {
                    Array.Resize(ref furnitureData.itemsUsed, foundpos + 1);
                }


                furnitureData.itemsUsed[foundpos] = true;
                customer.targetDisplayItemIndex = foundpos;
                customer.itemFromDisplay = furnitureData;
                customer.heldItem = itemToBuy;
                // Removing the item from shopInventory stops other customers from choosing it
                // while this customer carries it.
                shopInventory[customer.targetDisplayIndex].Remove(itemToBuy);
            }
            else
            {
                Debug.LogError("Couldn't find item to checkout?");
            }

            // The display is released after the item is taken, so another customer can browse its
            // remaining stock.
            ReallowDisplay(customer);
        }

        // furnitureData stays null on resume or with no item. GrabItemAndMove refreshes that
        // furniture's surface, so a non-resume call needs a real item.
        AddCustomerToCheckoutQueue(customer, furnitureData, resume);
    }

    public void AddCustomerToCheckoutQueue(CustomerState customer, TileStuff.TileObject_Furniture furnitureData, bool resume = false)
    {
        if (checkoutQueue == null)
        {
            checkoutQueue = new List<CustomerState>();
        }

        if (!resume)
        {
            checkoutQueue.Add(customer);
            // The new customer walks to the register point matching their queue position;
            // customers beyond the last point share the last one.
            customer.currentCoroutine = StartCoroutine(GrabItemAndMove(customer, registerPoints[Mathf.Clamp(checkoutQueue.Count - 1, 0, registerPoints.Length - 1)], furnitureData));
        }
        else
        {
            // On resume the customer is added only if missing and moves to the spot for their
            // current position, skipping the pick-up animation.
            if (!checkoutQueue.Contains(customer))
            {
                checkoutQueue.Add(customer);
            }
            MoveRightToRegister(customer, registerPoints[Mathf.Clamp(checkoutQueue.IndexOf(customer), 0, registerPoints.Length - 1)]);
        }
    }

    /// <summary>
    /// GrabItemAndMove plays the pick-up gesture, sound and found-item reaction, then walks the
    /// customer to their queue spot. The reaction shows a bonus heart when the held item is
    /// preferred.
    /// </summary>
    private IEnumerator GrabItemAndMove(CustomerState customer, Transform targetTransform, TileStuff.TileObject_Furniture furnitureData)
    {
        // While isGrabbingItem is set, RemoveFromCheckoutQueue leaves this customer alone, so
        // queue shifts cannot cut the animation short.
        customer.isGrabbingItem = true;
        customer.npcController.PerformGesture(DialogueGroup.DialogueGesture.chooseItem, DialogueGroup.DialogueFX.none);

        yield return new WaitForSeconds(1.7f);

        ServiceSingleton<AudioManager>.I().PlaySequence3D(AudioLibrary.Get().shopItemPickedUp, customer.currentPos);
        SpawnReaction(customer, ReactionTypes.FoundItem, customer.HasPreferredItem(customer.heldItem));
        // Refreshing the surface updates the shelf visuals to match the reserved slot.
        furnitureData.interactor.RefreshSurface();

        yield return new WaitForSeconds(0.5f);

        customer.currentCoroutine = StartCoroutine(MoveCoroutine(customer, targetTransform, false, true, false, true));
        // The flag clears after the move starts. A queue shift during that move can stop and
        // restart it toward the new spot.
        customer.isGrabbingItem = false;
    }

    public void MoveRightToRegister(CustomerState customer, Transform targetTransform)
    {
        // Move actually to the counter
        customer.currentCoroutine = StartCoroutine(MoveCoroutine(customer, targetTransform, false, true, false, true));
    }

    /// <summary>
    /// RemoveFromCheckoutQueue removes one entry and walks the others to the spots matching their
    /// new indices. If the removed entry was not at the front, the front customer keeps their
    /// place. For example, with [A, B, C] removing index 1 leaves A in place and moves C to spot 1;
    /// removing index 0 sends B to the register and C to spot 1.
    /// </summary>
    public void RemoveFromCheckoutQueue(int queueIndex = 0)
    {
        // Remove customer at queueIndex
        if (checkoutQueue != null && checkoutQueue.Count > queueIndex && queueIndex >= 0)
        {
            checkoutQueue.RemoveAt(queueIndex);
        }

        // Now assign them new targets
        for (int i = 0; i < checkoutQueue.Count; i++)
        {
            // An out-of-range index such as -1 removes nothing, but the loop still runs and
            // re-targets everyone except the front customer.
            if (queueIndex != 0 && i == 0)
            {
                continue;
            }

            if (checkoutQueue[i].isGrabbingItem)
            {
                continue;
            }

            if (checkoutQueue[i].currentCoroutine != null)
            {
                StopCoroutine(checkoutQueue[i].currentCoroutine);
            }

            // Each restarted move ends in DetermineCustomerNextState with MovingToRegister, which
            // lets the new front customer begin checkout.
            checkoutQueue[i].currentCoroutine = StartCoroutine(MoveCoroutine(checkoutQueue[i], registerPoints[Mathf.Clamp(i, 0, registerPoints.Length - 1)], false, true, false));
        }
    }

    public void SetCustomerCheckout(CustomerState customer)
    {
        Debug.Log("Customer At Checkout");

        customer.purchaseState = CustomerState.PurchaseState.WaitingToCheckout;

        // Static avoidance keeps the waiting customer from being pushed off the register by
        // passing NPCs.
        customer.npcController.SetAgentAvoidance(customer.npcController.Agent(), DataLibrary.AvoidanceLevel.staticNPC);
    }

    public void SetCustomerLeaving(CustomerState customer)
    {
        Debug.Log("Customer Leaving");

        // A purchasing customer leaves the queue first, so the customers behind move up.
        if (customer.IsPurchasing())
        {
            RemoveFromCheckoutQueue(checkoutQueue.IndexOf(customer));
        }

        customer.purchaseState = CustomerState.PurchaseState.Leaving;

        ReallowDisplay(customer);

        SceneEntrance entrance = SceneData.instance.GetSceneConnection(ServiceSingleton<GameManager>.I().currentScene);
        // The target is the point behind the shop's door when the scene has one, else the entrance
        // transform itself.
        Transform targetTransform = entrance.door != null ? entrance.door.BehindEnterFromHere() : entrance.transform;

        // removeWhenDone makes MoveCoroutine delete the customer on arrival instead of choosing a
        // next state.
        StartCoroutine(MoveCoroutine(customer, targetTransform, false, false, true));
    }
    #endregion

    #region Anim Routines
    /// <summary>
    /// MoveCoroutine walks the customer's NPC to the target and waits until it arrives. If the
    /// player talks to the NPC on the way, the walk is reissued once the talk ends. On arrival it
    /// either hands off to DetermineCustomerNextState or, when removing, opens the door and
    /// destroys the customer.
    /// </summary>
    public IEnumerator MoveCoroutine(CustomerState customer, Transform targetTransform, bool run = false, bool matchRotation = false, bool removeWhenDone = false, bool staticAvoidance = false, bool playWaitAnim = false)
    {
        NPCController.GetShopVersion(customer.customerNpc).WalkToHere(targetTransform, run, matchRotation);

        // The avoidance level is chosen once at the start and again after a talk. Static NPCs are
        // harder to push, which suits customers who stop at the register.
        if (staticAvoidance)
        {
            customer.npcController.SetAgentAvoidance(customer.npcController.Agent(), DataLibrary.AvoidanceLevel.staticNPC);
        }
        else
        {
            customer.npcController.SetAgentAvoidance(customer.npcController.Agent(), DataLibrary.AvoidanceLevel.walkingNPC);
        }

        // The first check tracks the start of a talk, and the second reissues the walk when it
        // ends. Arrival is not accepted during a talk, so talking keeps the customer in place.
        bool wasTalking = false;
        while (true)
        {
            if (!wasTalking && NPCController.GetShopVersion(customer.customerNpc).GetState() == NPCController.BehaviourType.talkingToPlayer)
            {
                wasTalking = true;
            }

            if (wasTalking && NPCController.GetShopVersion(customer.customerNpc).GetState() != NPCController.BehaviourType.talkingToPlayer)
            {
                NPCController.GetShopVersion(customer.customerNpc).WalkToHere(targetTransform, run, matchRotation);

                if (staticAvoidance)
                {
                    customer.npcController.SetAgentAvoidance(customer.npcController.Agent(), DataLibrary.AvoidanceLevel.staticNPC);
                }
                else
                {
                    customer.npcController.SetAgentAvoidance(customer.npcController.Agent(), DataLibrary.AvoidanceLevel.walkingNPC);
                }

                wasTalking = false;
            }

            if (NPCController.GetShopVersion(customer.customerNpc).ReachedTarget() && !wasTalking)
            {
                break;
            }

            yield return null;
        }

        // In the normal case the state machine continues. The coroutine ends right after, so the
        // next action starts its own coroutine.
        if (!removeWhenDone)
        {
            DetermineCustomerNextState(customer);
        }
        else
        {
            // The shop's door to town is found through the scene entrance. When it has no doors,
            // removal waits one frame and continues.
            DoorToScene connection = SceneEntrance.Door(SceneTag.newBadgetown_whitebox) as DoorToScene;
            if (connection.doors == null || connection.doors.Length == 0)
            {
                // No door, do nothing (this happens in-game if there is no door)
                yield return null;
            }
            else
            {
                // A door opener component is added for each leaving customer, and the coroutine
                // waits for its full open routine before removing the NPC.
                DoorOpener_NPC doorOpen = connection.gameObject.AddComponent<DoorOpener_NPC>();

                yield return doorOpen.StartCoroutine(doorOpen.FullOpenRoutine_ShopNPC(customer.npcController));
            }

            // The customer is removed from peopleInShop before being destroyed, so the closing
            // fadeout can see the list empty.
            peopleInShop.Remove(customer);
            customer.DestroyNPC();
            Destroy(customer);
        }
    }

    /// <summary>
    /// WaitCoroutine optionally turns the NPC to face a point, holds it static and spends waitTime
    /// looking at each given position in turn. It then waits out any talk before asking for the
    /// next state.
    /// </summary>
    public IEnumerator WaitCoroutine(CustomerState customer, float waitTime, Vector3[] lookAtPositions, Vector3? rotateTowards = null)
    {
        if (rotateTowards.HasValue)
        {
            NPCController.GetShopVersion(customer.customerNpc).StandAtPoint(customer.MakeTargetTransform(customer.currentPos, rotateTowards.Value), false);
        }

        customer.npcController.SetAgentAvoidance(customer.npcController.Agent(), DataLibrary.AvoidanceLevel.staticNPC);

        NPCController myController = NPCController.GetShopVersion(customer.customerNpc);

        // The head-look path is skipped for the videon NPC, which just waits the full time.
        if (lookAtPositions != null && lookAtPositions.Length > 0 && customer.customerNpc != NPCName.videon)
        {
            myController.disallowHeadLook = false;
            myController.manuallyControlHead = true;
            // The wait is split evenly. For example, 3 seconds over three positions gives 1 second
            // per position.
            for (int i = 0; i < lookAtPositions.Length; i++)
            {
                myController.manualHeadLookPosition = lookAtPositions[i];
                yield return new WaitForSeconds(waitTime / lookAtPositions.Length);
            }
            myController.manuallyControlHead = false;
        }
        else
        {
            yield return new WaitForSeconds(waitTime);
        }

        // A talk that runs past the wait delays the next state until the dialogue ends.
        while (myController.GetState() == NPCController.BehaviourType.talkingToPlayer)
        {
            yield return null;
        }

        DetermineCustomerNextState(customer);
    }
    #endregion
    #endregion

    #region Debug

    /// <summary>
    /// Static_DebugGUI draws the debug controls if the singleton exists, and a notice box
    /// otherwise.
    /// </summary>
    public static void Static_DebugGUI()
    {
        if (ManagerSingleton<PlayerShopManager>.HasInstance == false)
        {
            UnityEngine.GUILayout.Box("no instance of this class exists yet");
            return;
        }
        ManagerSingleton<PlayerShopManager>.instance.Instance_DebugGUI();
    }

    public void Instance_DebugGUI()
    {
        if (UnityEngine.GUILayout.Button("Spawn Random Shop NPC"))
        {
            if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerShop)
            {
                SpawnShopNpc();
            }
        }

        if (UnityEngine.GUILayout.Button("Validate Furniture"))
        {
            if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerShop)
            {
                ValidateShopFurniture();
            }
        }

        if (UnityEngine.GUILayout.Button("Refresh Weekly Events"))
        {
            CreateWeeklyEvents();
        }

        // Marking every customer decisive makes them head straight to displays and buy whatever
        // the display holds.
        if (UnityEngine.GUILayout.Button("Make Customers Decisive"))
        {
            if (peopleInShop == null)
            {
                return;
            }

            foreach (var customer in peopleInShop)
            {
                customer.isDecisive = true;
            }
        }
    }
    #endregion
    #region Save Instance Data
    /// <summary>
    /// These members let the save system track and save this manager. Save delegates to
    /// PlayerShopManager_Save.
    /// </summary>
    public int savedIndex { get; set; }
    public bool isSaved { get; set; }
    public bool isImportantInstance { get { return true; } }
    public void Save(NewSaveManager saveManager)
    {
        new PlayerShopManager_Save().Save(saveManager, this);
    }
    #endregion
}
