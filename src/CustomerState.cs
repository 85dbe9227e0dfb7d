/*
 * Holds one shop customer's state: the NPC, its pose, purchase stage, browse and wait timers, and
 * preferred item groups. The constructor rolls random browse and wait limits and builds the
 * preferences. SetupCustomer spawns the NPC at the scene entrance, while Init respawns it from the
 * stored pose. Tick advances the browse timer and mirrors the NPC transform into currentPos and
 * currentRotation. While the customer is queued to pay and is not being served, Tick also advances
 * the wait timer, first warning and then triggering an impatient leave. The preference helpers
 * filter candidate items against the groups.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


[System.Serializable]
public class CustomerState : ScriptableObject, SaveableClass {

    public int savedIndex {get;set;}
    public bool isSaved {get;set;}
    public bool isImportantInstance {get{return true;}}


    /// <summary>
    /// Delegates the work to CustomerState_Save, passing the manager and this instance.
    /// </summary>
    public void Save(OobSave.NewSaveManager saveManager) {

        var zedAerSaveState = new OobSave.CustomerState_Save();
        zedAerSaveState.Save(saveManager, this);

    }

    #region Info

    [Header("Customer Info")]
    public NPCName                              customerNpc;
    public PurchaseState                        purchaseState;

    /// <summary>
    /// Key None holds the NPC's individual preferred items, and EventItems holds today's event
    /// items. The other keys come from the NPC's configured groups.
    /// </summary>
    public Dictionary<StaticNPCData.ShoppingItemGroup, List<CollectableItem>> preferredItemGroups;
    

    [Header("Position Info")]
    public Vector3                              currentPos;
    public Quaternion                           currentRotation;
    public Vector3                              targetMovePos;
    public Quaternion                           targetRotation;

    [Header("Shopping Info")]
    public int                                  targetDisplayIndex;
    public TileStuff.TileObject_Furniture       itemFromDisplay;
    public int                                  targetDisplayItemIndex;
    public CollectableItem                      heldItem;
    public int                                  itemCount;
    public bool                                 isGrabbingItem;
    public bool                                 isDecisive;

    public Coroutine                            currentCoroutine;

    public float                                maxBrowseTime;
    public float                                currentBrowseTime;
    public float                                maxWaitTime;
    public float                                currentWaitTime;
    public float                                timeLastLookedAtItem;
    public bool                                 talkedTo;
    public bool                                 pauseWaitTime;

    public NPCController                        npcController;
    #endregion

    #region Setup
    public void Init(){

        Debug.Log("Spawning an NPC back in");

        // Rebuilds the helper transform from the stored pose so the NPC reappears where it was.
        // Preferences are recomputed rather than restored.
        var spawnPos = MakeTargetTransform(currentPos, newRotation: currentRotation);
        npcController = ManagerSingleton<WorldManager>.I().InstanceShopNPC(customerNpc, spawnPos, true);
        preferredItemGroups = SetupPreferredItems();
    }

    Transform helperTransform;

    /// <summary>
    /// Finds the NPC's shop instance by name instead of using npcController. The reference is
    /// cleared only when an instance is found.
    /// </summary>
    public void DestroyNPC(){
        if (NPCController.GetShopVersion(customerNpc)) {
            NPCController.GetShopVersion(customerNpc).DestroyShopSelfAndOoblets();
            npcController = null;
        }
    }

    #endregion


    #region Events
    /// <summary>
    /// Makes the impatience warning fire at most once for this customer.
    /// </summary>
    bool waitWarned;

    public bool CanLeaveBrowsing() {
        return purchaseState == PurchaseState.LookingAround || purchaseState == PurchaseState.LookingAtItem;
    }
    public bool IsLeavingOrBuying(){
        return purchaseState == PurchaseState.WaitingToCheckout || purchaseState == PurchaseState.MovingToRegister || purchaseState == PurchaseState.Leaving;
    }
    public bool IsPurchasing() {
        return purchaseState == PurchaseState.WaitingToCheckout || purchaseState == PurchaseState.MovingToRegister;
    }

    public void Tick() {

        // Clamps the timer to the limit. For example, with a limit of 10, a time of 9.98 and a
        // delta of 0.05, the sum of 10.03 becomes 10, and the timer stops advancing after that.
        if (currentBrowseTime < maxBrowseTime) {
            currentBrowseTime += Time.deltaTime;

            if (currentBrowseTime > maxBrowseTime) {
                currentBrowseTime = maxBrowseTime;
            }
        }

        if (npcController != null) {
            currentPos = npcController.transform.position;
            currentRotation = npcController.transform.rotation;
        }

        // The null and count checks come before reading element 0, so an empty or missing queue
        // means "not first".
        var isFirstOfQue = ManagerSingleton<PlayerShopManager>.I().checkoutQueue != null && ManagerSingleton<PlayerShopManager>.I().checkoutQueue.Count > 0 && ManagerSingleton<PlayerShopManager>.I().checkoutQueue[0] == this;
        var ifInBrowseOrCheckout = UI_ShoppingTooltip.instance != null || UI_ShopCheckout.instance != null;

        // The wait timer runs only while the customer is purchasing. It is held when the customer
        // is at the front of the queue and a tooltip or checkout UI is open, which is when they
        // are being served.
        if (IsPurchasing() && (isFirstOfQue && ifInBrowseOrCheckout) == false) {

            if (pauseWaitTime == false) {

                if (currentWaitTime < maxWaitTime) {
                    currentWaitTime += Time.deltaTime;

                    // The warning fires once the remaining time is at most lineWaitWarning. For
                    // example, with a limit of 60 and a warning of 10, it fires at 50 seconds.
                    if (currentWaitTime >= maxWaitTime - PlayerShopLibrary.Get().lineWaitWarning && !waitWarned) {
                        waitWarned = true;
                        NPCController.GetShopVersion(customerNpc).PerformGesture(DialogueGroup.DialogueGesture.shopWaiting, DialogueGroup.DialogueFX.none);
                        ManagerSingleton<PlayerShopManager>.I().SpawnReaction(this, PlayerShopManager.ReactionTypes.Impatient, false);
                    }

                    // Clamping to the limit makes the check above fail afterwards, so the leave
                    // request is issued only once.
                    if (currentWaitTime >= maxWaitTime) {
                        currentWaitTime = maxWaitTime;
                        ManagerSingleton<PlayerShopManager>.I().CustomerImpatientLeave(this);
                    }
                }
            }
        }


    }
    #endregion

    #region Creation
    /// <summary>
    /// targetDisplayIndex of -1 means no display has been chosen. With that value, the indexing in
    /// GetTargetedDisplaySurfaces throws, and the method returns null from its catch.
    /// </summary>
    public CustomerState(NPCName customerName) {
        Debug.Log("Created");
        customerNpc = customerName;
        currentBrowseTime = 0;
        maxBrowseTime = PlayerShopManager.RandomBrowseTime();

        maxWaitTime = PlayerShopManager.RandomWaitTime();

        preferredItemGroups = SetupPreferredItems();

        targetDisplayIndex = -1;
    }

    /// <summary>
    /// Spawns the NPC at the connection for the current scene and notifies that entrance's door, if
    /// it has one, before marking the customer as Entering.
    /// </summary>
    public void SetupCustomer() {
        var spawnEntrance = SceneData.instance.GetSceneConnection(ServiceSingleton<GameManager>.I().currentScene);

        npcController = ManagerSingleton<WorldManager>.I().InstanceShopNPC(customerNpc, spawnEntrance.transform, true);
        if(spawnEntrance.door != null) {
            spawnEntrance.door.NPCIsExiting();
        }
        purchaseState = PurchaseState.Entering;

    }

    /// <summary>
    /// The indented values are the stages within browsing. CanLeaveBrowsing accepts only
    /// LookingAround and LookingAtItem.
    /// </summary>
    public enum PurchaseState {
        Entering,
        Browsing,
            LookingAround,
            MovingToItem,
            LookingAtItem,
        MovingToRegister,
        WaitingToCheckout,
        Leaving,
    }

    #endregion

    #region Util

    /// <summary>
    /// Reuses a single helper GameObject per customer and records the target position. If both
    /// rotation arguments are given, newRotation wins because it is applied last. If neither is
    /// given, the helper keeps its previous rotation and targetRotation is left unchanged.
    /// </summary>
    public Transform MakeTargetTransform(Vector3 newPos, Vector3? rotateTarget = null, Quaternion? newRotation = null) {

        targetMovePos = newPos;

        if (helperTransform == null) {
            helperTransform = new GameObject().transform;
            helperTransform.name = customerNpc.ToString() + "_shopHelper";
        }

        helperTransform.position = newPos;

        if (rotateTarget != null) {
            helperTransform.rotation = Quaternion.LookRotation((rotateTarget.Value - newPos).normalized);
            targetRotation = helperTransform.rotation;
        }

        if(newRotation != null) {
            helperTransform.rotation = newRotation.Value;
            targetRotation = helperTransform.rotation;
        }

        return helperTransform;
    }

    /// <summary>
    /// Looks for the display interactor's "surfaceHooksParent" child and returns the positions of
    /// hooks that have at least one child. It returns null when that child is absent or any lookup
    /// throws, and an empty array when no hook has a child.
    /// </summary>
    public Vector3[] GetTargetedDisplaySurfaces() {
        try {
            var displayTran = ManagerSingleton<PlayerShopManager>.I().validShopDisplays[targetDisplayIndex].furnitureObject.interactor.gameObject.transform;
            var surfHook = displayTran.Find("surfaceHooksParent");

            List<Vector3> validPos = new List<Vector3>();
            if (surfHook != null) {
                foreach (Transform p in surfHook) {
                    if (p.childCount > 0) {
                        validPos.Add(p.position);
                    }
                }
                return validPos.ToArray();
            }
            else {
                return null;
            }
        }
        catch {
            return null;
        }



    }

    /// <summary>
    /// Returns an empty dictionary when there is no static data or both preference lists are null.
    /// A group without a case in the switch is stored with an empty list.
    /// </summary>
    public Dictionary<StaticNPCData.ShoppingItemGroup, List<CollectableItem>> SetupPreferredItems() {

        var staticData = StaticNPCData.Get(customerNpc);
        Dictionary<StaticNPCData.ShoppingItemGroup, List<CollectableItem>> items = new Dictionary<StaticNPCData.ShoppingItemGroup, List<CollectableItem>>();


        if (staticData) {

            if (staticData.shoppingPreferredItems != null || staticData.shoppingPreferredGroups != null) {

                if (staticData.shoppingPreferredGroups != null) {
                    foreach (var group in staticData.shoppingPreferredGroups) {
                        List<CollectableItem> groupItems = new List<CollectableItem>();
                        switch (group) {
                            case StaticNPCData.ShoppingItemGroup.OobletAccessories:
                                groupItems = FullItemLibrary.Get().GetOobletAccessories().ToList();
                                break;

                            case StaticNPCData.ShoppingItemGroup.OobletWands:
                                groupItems = FullItemLibrary.Get().GetOobletAccessoryType(OobletAccessory.AccessoryType.wand).ToList();
                                break;
                            case StaticNPCData.ShoppingItemGroup.OobletGlasses:
                                groupItems = FullItemLibrary.Get().GetOobletAccessoryType(OobletAccessory.AccessoryType.glasses).ToList();
                                break;
                            case StaticNPCData.ShoppingItemGroup.OobletHats:
                                groupItems = FullItemLibrary.Get().GetOobletAccessoryType(OobletAccessory.AccessoryType.hat).ToList();
                                break;
                            case StaticNPCData.ShoppingItemGroup.OobletNeckwear:
                                groupItems = FullItemLibrary.Get().GetOobletAccessoryType(OobletAccessory.AccessoryType.neck).ToList();
                                break;
                            case StaticNPCData.ShoppingItemGroup.OobletShoes:
                                groupItems = FullItemLibrary.Get().GetOobletAccessoryType(OobletAccessory.AccessoryType.shoes).ToList();
                                break;
                            case StaticNPCData.ShoppingItemGroup.OobletFigurines:
                                groupItems = FullItemLibrary.Get().GetFigurineItems().ToList();
                                break;

                        }
                        // If a group is listed twice, the first entry is kept and the duplicate
                        // only logs an error.
                        try {
                            items.Add(group, groupItems);
                        }
                        catch {
                            Debug.LogError($"Key \"{group.ToString()}\" already exists in perferred items, remove the duplicate shoppingPreferredGroup in the StaticNPCData");
                        }
                    }
                }

                if (staticData.shoppingPreferredItems != null) {
                    items.Add(StaticNPCData.ShoppingItemGroup.None, staticData.shoppingPreferredItems.ToList());
                }


                // Event items are added only when today has an event whose dayName is not "None".
                var devent = ManagerSingleton<PlayerShopManager>.I().GetTodaysEvent();
                if (devent != null && devent.dayName != "None") {
                    items.Add(StaticNPCData.ShoppingItemGroup.EventItems, ManagerSingleton<PlayerShopManager>.I().GetEventItems());
                }


            }

        }

        return items;
    }

    /// <summary>
    /// Each item is tested against every group, or only against specificKey when it is given. An
    /// item found in several groups is added once per match. For example, an item in both
    /// OobletHats and EventItems appears twice when no key is given. A null list is treated as
    /// empty.
    /// </summary>
    public List<CollectableItem> ItemsThatArePrefered(List<CollectableItem> listToCheck, StaticNPCData.ShoppingItemGroup? specificKey = null) {

        List<CollectableItem> validOnes = new List<CollectableItem>();

        if(listToCheck == null) {
            listToCheck = new List<CollectableItem>();
        }

        for (int i = 0; i < listToCheck.Count; i++) {
            foreach (var preferredCategories in preferredItemGroups) {

                //If a key was given to check against specifically
                if (specificKey != null) {
                    //Check to see if its the spesific group it came from,
                    if (preferredCategories.Key != specificKey) {
                        continue;
                    }
                }

                if (preferredCategories.Value.Contains(listToCheck[i])) {
                    validOnes.Add(listToCheck[i]);
                }
            }
        }

        return validOnes;

    }


    /// <summary>
    /// Returns true only when the item is in the EventItems group. Other groups are ignored.
    /// </summary>
    public bool HasPreferredItem(CollectableItem checkItem) {
        foreach(var s in preferredItemGroups) {
            if (s.Key == StaticNPCData.ShoppingItemGroup.EventItems) {
                if (s.Value.Contains(checkItem)) {
                    return true;
                }
            }
        }
        return false;
    }

    public int CategoryMatchingCount(List<CollectableItem> listToCheck, StaticNPCData.ShoppingItemGroup specificKey) {
        // Intersect removes duplicates, so this counts distinct matching items. Indexing with a
        // key that is absent from the dictionary throws KeyNotFoundException.
        return preferredItemGroups[specificKey].Intersect(listToCheck).ToList().Count;
    }

    #endregion
}
