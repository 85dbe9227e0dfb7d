/*
 * A world item the player collects by proximity. Init arms it after a delay and flags special
 * items by reference id. Once armed, Update marks it for pickup when the player comes within
 * triggerDist, or at once when distance triggering is off, if the inventory has room. FixedUpdate
 * then pulls the rigidbody toward the player's hand until it comes within consumeDist, when it is
 * destroyed, logged as consumed and added to the inventory. Every frame its pose is copied into a
 * region log entry, either created here or supplied by LoadedFrom.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NewPhysicsPickup : MonoBehaviour
{
    public CollectableItem item;
    public int itemVariation;
    public bool noDrop = true;
    public bool useCollaspedDist;

    [System.NonSerialized]
    public bool distanceBasedTrigger = true;

    bool bePickedUp;
    bool proximityReady;

    RegionLog.PhysicsPickupData loggedData;
    public bool dontLog;

    public static TextObject inventoryFullError;
    public static void LocalizeStrings()
    {
        inventoryFullError = TextObject.Create("UI_Misc/inventoryFullError", "Inventory full!", "");
    }

    public const float triggerDist = 2f;
    public const float consumeDist = 1f;
    public SpecialPickupBehaviour specialPickupBehaviour = SpecialPickupBehaviour.none;
    public enum SpecialPickupBehaviour
    {
        none,
        beachball
    }
    float lastAlert;

    public Rigidbody rb;

    public void Init(float timeTilReady)
    {
        rb = GetComponent<Rigidbody>();
        StartCoroutine(BeReady(timeTilReady));
        switch (item.referenceUUID)
        {
            case ("edf9c1bff94e07249b124ee81a10fee5"):
                specialPickupBehaviour = SpecialPickupBehaviour.beachball;
                return;
            case ("8d568f3cf5234a8498dcac5f95c6eb03"):
                useCollaspedDist = true;
                return;
        }
    }
    IEnumerator BeReady(float t)
    {
        yield return new WaitForSeconds(t);
        proximityReady = true;
    }

    void Update()
    {
        if (loggedData == null)
            loggedData = RegionLog.Get(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn(), true).LogPhysicsPickup(this);
        loggedData.position = transform.position;
        loggedData.rotation = transform.eulerAngles;
        Update_ProximityPickup();
    }
    public void LoadedFrom(RegionLog.PhysicsPickupData dat)
    {
        loggedData = dat;
    }

    private void Update_ProximityPickup()
    {
        if (!proximityReady)
            return;
        Vector3 itemPos = transform.position;
        Vector3 playerPos = Player.instance.transform.position;

        // The beachball spawns its prefab as a prop in place and is removed without entering the
        // inventory. Clearing proximityReady stops this repeating before the deferred Destroy
        // takes effect.
        if(specialPickupBehaviour == SpecialPickupBehaviour.beachball)
        {
            Instantiate(item.prefabIfApplicable, transform.position, Quaternion.identity).GetComponent<InWorldProp>().Init_New(item);
            ConsumeItem(false);
            proximityReady = false;
            return;
        }

        // Items that never go in the inventory skip the capacity check.
        if (item != null && !item.doesntGoInInventory && !InventoryManager.PlayerInv().CanAcceptItem(item))
        {
            if (Vector3.Distance(itemPos, playerPos) < triggerDist)
            {
                AlertTimer();                
            }

            //manual pickups still need to ensure the player has room
            bePickedUp = false;            

            return;
        }
        if (!bePickedUp && !distanceBasedTrigger)
            bePickedUp = true;
        if (useCollaspedDist)
        {
            // Only horizontal distance counts, e.g. an item 3 m above the player at the same x and
            // z is 0 m away. The consume check below still uses full 3D distance to the hand.
            itemPos.y = 0;
            playerPos.y = 0;
        }
        if (!bePickedUp && Vector3.Distance(itemPos, playerPos) < triggerDist)
        {
            bePickedUp = true;
        }
        // Consumption waits while a modal UI is open, and suction keeps running meanwhile.
        if (bePickedUp && Vector3.Distance(transform.position, Player.instance.hand.position) < consumeDist && !ManagerSingleton<UIManager>.I().modalOpen)
        {
            ConsumeItem();
        }
    }

    void AlertTimer()
    {
        // The inventory-full tip shows at most once per 10 s of unscaled time.
        if (Time.unscaledTime < lastAlert + 10f)
            return;
        ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init_CenterOfScreen(inventoryFullError.ToString());
        lastAlert = Time.unscaledTime;
    }

    public void ConsumeItem(bool andAddToPlayerInventory = true)
    {
        Destroy(gameObject);
        if (loggedData != null)
            RegionLog.Get(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn(), false).ConsumePhysicsPickup(loggedData);
        if (andAddToPlayerInventory)
            InventoryManager.PlayerInventoryGetItem(item, true, loggedData.itemVariationIfApplicable, 1);

        if(!dontLog)
            ManagerSingleton<Stats.Statistics>.I().LogForageable_CurRegion(1, item);
    }

    void FixedUpdate()
    {
        if (bePickedUp)
        {
            // The force grows with the offset to the hand, so farther items are pulled harder.
            rb.isKinematic = false;
            Vector3 force = Player.instance.hand.position - transform.position;
            rb.AddForce(force * NumberLibrary.Get().pickupSuctionForce);
            return;
        }

        if (noDrop)//to avoid physics intersection glitches during item get
        {
            rb.isKinematic = true;
        }
    }
}
