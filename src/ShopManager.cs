/*
 * Keeps one ShopInventory per in-game shop, builds any missing one from a ShopLibrary template,
 * restocks them, and builds the 3D display objects a player clicks to buy items. Control enters in
 * two ways. NewDay initializes and then restocks every shop. SceneLoaded initializes, picks the
 * shops tied to the loaded scene and passes each to LoadShop. LoadShop walks today's items, and
 * CreateSellable finds a PurchaseHook for each item's position, builds a model with the Create*
 * builder for its display type, and attaches PurchaseableItem and Interactable components. The
 * shop fields, tiers and pack flags are the state handed to ShopManager_Save.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using UnityEngine.Rendering;
using Badges;
using System.Linq;
using OobSave;
using HairTuple = System.Tuple<int, int, int>;
using static HelperMonkey;


/// <summary>
/// Singleton manager that also takes part in saving through SaveableClass. The shop fields below
/// are the live inventories; ShopLibrary only supplies the templates they are built from.
/// </summary>
public class ShopManager : ManagerSingleton<ShopManager>, SaveableClass
{
    /// <summary>
    /// Each inventory field stays null until InitializeShopsIfMissing builds it from its
    /// ShopLibrary template. A field also stays null when that template is missing.
    /// </summary>
    public ShopInventory frunbunsShop;
    public ShopInventory peaksnubsShop;
    public ShopInventory mimpinsShop;
    public ShopInventory seedShop;
    public ShopInventory clothingShop;
    public ShopInventory furnitureShop;
    public ShopInventory hairShop;
    public ShopInventory cafeShop;
    public ShopInventory portforwardSeedShop;
    public ShopInventory mamooniaSeedShop;
    public ShopInventory vampireBentoShop_new;
    public ShopInventory poltShop;
    public ShopInventory mossproutsShop;
    public ShopInventory nullwhereShop;
    public ShopInventory wilbaShop;
    public ShopInventory halloweenEventShop;
    public ShopInventory festiveEventShop;
    public ShopInventory bunglecorpShop;
    public ShopInventory arcadeTokenShop;
    public ShopInventory portforwardPrizesShop;
    public ShopInventory pantsabearHillScrimblesShop;
    public ShopInventory pantsabearHillEoieenShop;
    public ShopInventory tippytopGelidiaShop;
    public ShopInventory dmvShop_vanilla;
    public ShopInventory dmvShop_seasonal;


    /// <summary>
    /// Tier counters start at 0. In this class only BackwardsCompatabilityIssue_0_3_59 writes
    /// decorTier and furnitureShopTier, deriving them from badge rewards.
    /// </summary>
    public int meedsSeedsTier = 0;
    public int hairShopTier = 0;
    public int clothingShopTier = 0;
    public int furnitureShopTier = 0; //manatwee
    public int decorTier = 0; //home decor
    public bool playerShopFurniturePackI = false;
    public bool playerShopFurniturePackII = false;
    public bool playerShopFurniturePackIII = false;
    public ShopPack[] furnitureShopPacks = null;


    /// <summary>
    /// Returns the existing inventory if there is one, otherwise a clone of the template. It
    /// returns null only when both are null. Either way, an inventory that has never been filled
    /// gets one TryReplenish. An existing, already filled inventory comes back untouched and is not
    /// restocked here. Callers must assign the result back to their field, because a newly cloned
    /// inventory exists nowhere else.
    /// </summary>
    public ShopInventory InitializeIfMissing(ShopInventory source, ShopInventory current)
    {
        ShopInventory inv = current;
        if (inv == null)
        {
            if (source == null) { return null; }
            inv = source.Clone();
        }

        // Stocks a shop on first use so its shelves are not empty until the next NewDay. Shops
        // loaded with everFilled already set are left as they are.
        if (!inv.everFilled)
        {
            inv.TryReplenish();
        }
        return inv;
    }

    /// <summary>
    /// Gives every shop field an inventory wherever a template exists. Both NewDay and SceneLoaded
    /// call it first, so restocking and display building work on filled fields. Each assignment is
    /// independent, so their order does not matter. A field whose template is missing stays null;
    /// ReplenishAllShops logs it and LoadShop ignores it.
    /// </summary>
    public void InitializeShopsIfMissing()
    {
        this.frunbunsShop = InitializeIfMissing(ShopLibrary.Get().frunbunsSaleScheduleB, this.frunbunsShop);
        this.mimpinsShop = InitializeIfMissing(ShopLibrary.Get().mimpinsSaleScheduleB, this.mimpinsShop);
        this.peaksnubsShop = InitializeIfMissing(ShopLibrary.Get().peaksnubsSaleScheduleB, this.peaksnubsShop);
        this.seedShop = InitializeIfMissing(ShopLibrary.Get().seedShopSaleScheduleB, this.seedShop);
        this.clothingShop = InitializeIfMissing(ShopLibrary.Get().clothingShopSaleScheduleB, this.clothingShop);
        this.furnitureShop = InitializeIfMissing(ShopLibrary.Get().furnitureShopSaleSchedule, this.furnitureShop);
        this.poltShop = InitializeIfMissing(ShopLibrary.Get().poltShop, poltShop);
        this.mamooniaSeedShop = InitializeIfMissing(ShopLibrary.Get().mamooniaSeedShop, mamooniaSeedShop);
        this.mossproutsShop = InitializeIfMissing(ShopLibrary.Get().mossproutsShop, mossproutsShop);
        this.hairShop = InitializeIfMissing(ShopLibrary.Get().hairShop, hairShop);
        this.cafeShop = InitializeIfMissing(ShopLibrary.Get().cafeShop, cafeShop);
        this.vampireBentoShop_new = InitializeIfMissing(ShopLibrary.Get().vampireBento, vampireBentoShop_new);
        this.nullwhereShop = InitializeIfMissing(ShopLibrary.Get().nullwhereShop, nullwhereShop);
        this.wilbaShop = InitializeIfMissing(ShopLibrary.Get().wilbasShop, wilbaShop);
        halloweenEventShop = InitializeIfMissing(ShopLibrary.Get().halloweenEventShop, halloweenEventShop);
        festiveEventShop = InitializeIfMissing(ShopLibrary.Get().festiveEventShop, festiveEventShop);
        bunglecorpShop = InitializeIfMissing(ShopLibrary.Get().bunglecorpShop, bunglecorpShop);
        arcadeTokenShop = InitializeIfMissing(ShopLibrary.Get().arcadeTokenShop, arcadeTokenShop);
        portforwardPrizesShop = InitializeIfMissing(ShopLibrary.Get().portforwardPrizesShop, portforwardPrizesShop);
        portforwardSeedShop = InitializeIfMissing(ShopLibrary.Get().portforwardSeedShop, portforwardSeedShop);
        pantsabearHillScrimblesShop = InitializeIfMissing(ShopLibrary.Get().pbhScrimblesShop, pantsabearHillScrimblesShop);
        pantsabearHillEoieenShop = InitializeIfMissing(ShopLibrary.Get().pbhEoieenShop, pantsabearHillEoieenShop);
        tippytopGelidiaShop = InitializeIfMissing(ShopLibrary.Get().tippytopGelidiaShop, tippytopGelidiaShop);
        dmvShop_vanilla = InitializeIfMissing(ShopLibrary.Get().dmvShop_vanilla, dmvShop_vanilla);
        dmvShop_seasonal = InitializeIfMissing(ShopLibrary.Get().dmvShop_seasonal, dmvShop_seasonal);
    }

    /// <summary>
    /// Looks the item up by name in FullItemLibrary and unhides it only in frunbunsShop; no other
    /// shop is touched.
    /// </summary>
    public void UnhideItem(string itemName)
    {
        frunbunsShop.UnHide(FullItemLibrary.Get().GetItem(itemName));
    }

    /// <summary>
    /// Static debug entry point. When no singleton instance exists yet, it draws a notice and
    /// returns before touching the instance.
    /// </summary>
    public static void Static_DebugGUI()
    {
        if (HasInstance == false) { GUILayout.Box("no instance of this class exists yet"); return; }
        instance.Instance_DebugGUI();
    }

    /// <summary>
    /// Collects, in array order, every non-null pack in ShopLibrary.allShopPacks whose
    /// storeAppliedTo equals the tag. It returns an empty list when nothing matches.
    /// ShopAvailability uses it to check whether an item is sold under a tag at all.
    /// </summary>
    public List<ShopPack> GetAllShopPacksFromShop(ShopPack.ShopTag tag)
    {
        List<ShopPack> packs = new List<ShopPack>();
        for (int i = 0; i < ShopLibrary.Get().allShopPacks.Length; i++)
        {
            if (ShopLibrary.Get().allShopPacks[i] == null) { continue; }
            if (ShopLibrary.Get().allShopPacks[i].storeAppliedTo == tag)
            {
                packs.Add(ShopLibrary.Get().allShopPacks[i]);
            }
        }
        return packs;
    }

    /// <summary>
    /// Yields one frame at a time until GameManager reports the normal state, then the coroutine
    /// ends.
    /// </summary>
    IEnumerator ShopPackAddedRoutine(string shopName)
    {
        while (ServiceSingleton<GameManager>.I().currentState != GameManager.GameState.normal)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Each button restocks one inventory. Only when the player is in that shop's scene does it
    /// reset all purchase hooks and rebuild the displays. Hooks are reset first so LoadShop starts
    /// from a clean set of hooks. Restocking outside the scene changes only the inventory data.
    /// </summary>
    public void Instance_DebugGUI()
    {
        if (GUILayout.Button("reload furniture shop"))
        {
            furnitureShop.TryReplenish();
            if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == furnitureShop.sceneTag)
            {
                PurchaseHook.ResetAll();
                LoadShop(furnitureShop);
            }
        }

        if (GUILayout.Button("reload prize shop"))
        {
            portforwardPrizesShop.TryReplenish();
            if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == portforwardPrizesShop.sceneTag)
            {
                PurchaseHook.ResetAll();
                LoadShop(portforwardPrizesShop);
            }
        }

        if (GUILayout.Button("reload PBH scrimbles shop"))
        {
            pantsabearHillScrimblesShop.TryReplenish();
            if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == pantsabearHillScrimblesShop.sceneTag)
            {
                PurchaseHook.ResetAll();
                LoadShop(pantsabearHillScrimblesShop);
            }
        }

        if (GUILayout.Button("reload vampire bento"))
        {
            vampireBentoShop_new.TryReplenish();
            if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == vampireBentoShop_new.sceneTag)
            {
                PurchaseHook.ResetAll();
                LoadShop(vampireBentoShop_new);
            }
        }

        if (GUILayout.Button("reload clothing shop"))
        {
            clothingShop.TryReplenish();
            if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == clothingShop.sceneTag)
            {
                PurchaseHook.ResetAll();
                LoadShop(clothingShop);
            }
        }

        if (GUILayout.Button("reload mossprouts"))
        {
            mimpinsShop.TryReplenish();
            if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == mimpinsShop.sceneTag)
            {
                PurchaseHook.ResetAll();
                LoadShop(mimpinsShop);
            }
        }

        if (GUILayout.Button("reload tippytop Gelidia"))
        {
            tippytopGelidiaShop.TryReplenish();
            // This button and the Halloween one test a fixed scene tag rather than the inventory's
            // sceneTag.
            if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.tippytop)
            {
                PurchaseHook.ResetAll();
                LoadShop(tippytopGelidiaShop);
            }
        }

        if (GUILayout.Button("reload Halloween"))
        {
            halloweenEventShop.TryReplenish();
            if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.newBadgetown_whitebox)
            {
                PurchaseHook.ResetAll();
                LoadShop(halloweenEventShop);
            }
        }
    }

    /// <summary>
    /// Initialization must come first. Otherwise ReplenishAllShops would meet null fields for shops
    /// that have templates but were never built.
    /// </summary>
    public void NewDay()
    {
        InitializeShopsIfMissing();
        ReplenishAllShops();
    }

    /// <summary>
    /// Restocks all 25 shop fields in the order listed in the array.
    /// </summary>
    public void ReplenishAllShops()
    {
        ShopInventory[] shops = new ShopInventory[] {
            frunbunsShop,
            peaksnubsShop,
            seedShop,
            clothingShop,
            mimpinsShop,
            furnitureShop,
            vampireBentoShop_new,
            mossproutsShop,
            hairShop,
            cafeShop,
            poltShop,
            mamooniaSeedShop,
            nullwhereShop,
            wilbaShop,
            halloweenEventShop,
            festiveEventShop,
            bunglecorpShop,
            arcadeTokenShop,
            portforwardPrizesShop,
            portforwardSeedShop,
            pantsabearHillScrimblesShop,
            pantsabearHillEoieenShop,
            tippytopGelidiaShop,
            dmvShop_vanilla,
            dmvShop_seasonal
        };

        for (int i = 0; i < shops.Length; i++)
        {
            // A null shop is logged with its array index and skipped, so one missing inventory
            // does not stop the others. For example, a null cafeShop logs index 9.
            if (shops[i] == null) { Debug.LogError("shop is null? index: " + i); continue; }
            shops[i].TryReplenish();
        }
    }

    /// <summary>
    /// Both wrappers pass a fixed tag to ShopAvailability and return its code unchanged.
    /// </summary>
    public int KibbonbonAvailability(CollectableItem itm)
    {
        return ShopAvailability(ShopPack.ShopTag.kibonbon, itm);
    }
    public int ManatweeAvailability(CollectableItem itm)
    {
        return ShopAvailability(ShopPack.ShopTag.manatwee, itm);
    }

    /// <summary>
    /// Returns a code, not a count. It returns 0 when no pack with this tag contains the item. For
    /// the two handled tags it returns 1 when the item is also in that tag's custom pack list from
    /// ShopInventory, and -1 when it is only in the library packs. Any other tag whose packs
    /// contain the item gives -2. For example, a manatwee item that is in a library pack but not in
    /// CustomManatweePacks returns -1.
    /// </summary>
    int ShopAvailability(ShopPack.ShopTag tag, CollectableItem itm)
    {
        List<ShopPack> packs = GetAllShopPacksFromShop(tag);
        if (!ShopPack.Contains(packs, itm)) { return 0; }

        switch (tag)
        {
            case ShopPack.ShopTag.kibonbon:
                if (ShopPack.Contains(ShopInventory.CustomKibbonbonPacks(), itm)) { return 1; }
                else { return -1; }
            case ShopPack.ShopTag.manatwee:
                if (ShopPack.Contains(ShopInventory.CustomManatweePacks(), itm)) { return 1; }
                else { return -1; }
        }
        return -2;
    }

    /// <summary>
    /// Builds displays for today's items in one shop. A null shop returns at once, and both DMV
    /// inventories are skipped, so the DMV office gets no displays from here even though
    /// SceneLoaded lists them. Each item's index in today's list doubles as its hook index, so list
    /// order decides which hook shows which item.
    /// </summary>
    public void LoadShop(ShopInventory shop)
    {
        if (shop == null) { return; }
        if (shop.shopTag == ShopPack.ShopTag.dmvShop_vanilla || shop.shopTag == ShopPack.ShopTag.dmvShop_seasonal)
        {
            return;
        }

        if (shop == null) { DebugGUI.OobletsException("shop is null", null); return; }
        Debug.Log("loading " + shop.name);
        ShopInventory.ShopItem[] items = shop.GetTodaysItems();
        Debug.Log((items == null) ? "todays items null" : "todays items length = " + items.Length);
        // The loop also tests items for null, so a null list builds nothing but still reaches
        // FinishAll.
        for (int i = 0; items != null && i < items.Length; i++)
        {
            if (items[i] == null) { Debug.Log("color=red>item is null</color>"); continue; }
            bool success = this.CreateSellable(items[i], i, shop.GetHkGrp());

            // A failed display is logged with the item's name, or "null" when the entry has no
            // item, and the loop moves on to the next hook.
            if (success == false)
            {
                bool wasnull = items[i].item == null;
                Debug.Log("<color=red>COULD NOT DISPLAY ITEM " + (wasnull ? "null" : items[i].item.name) + "</color>");
            }
        }

        // Runs after every item has been tried, including when the list was null or some displays
        // failed.
        PurchaseHook.FinishAll(shop.GetHkGrp());
    }


    /// <summary>
    /// Maps the loaded scene to the shops displayed in it; scenes not listed load nothing.
    /// Initialization runs first, so a shop first seen in this scene is built and stocked before it
    /// is displayed.
    /// </summary>
    public void SceneLoaded(SceneTag scene)
    {
        Debug.Log("WE WILL LOAD THIS!!!1");
        InitializeShopsIfMissing();
        ShopInventory[] shopsToLoad = null;
        switch (scene)
        {

            case SceneTag.mimpins:
                shopsToLoad = new ShopInventory[] { mimpinsShop };
                break;
            case SceneTag.vampireBento:
                shopsToLoad = new ShopInventory[] { vampireBentoShop_new };
                break;
            case SceneTag.cafe:
                shopsToLoad = new ShopInventory[] { cafeShop };
                break;
            case SceneTag.nullwhereTrail:
                shopsToLoad = new ShopInventory[] { nullwhereShop, wilbaShop };
                break;
            case SceneTag.mamoonia:
                shopsToLoad = new ShopInventory[] { mamooniaSeedShop };
                break;
            case SceneTag.clothingStore:
                shopsToLoad = new ShopInventory[] { clothingShop };
                break;
            case SceneTag.frunbunsClubhouse:
                shopsToLoad = new ShopInventory[] { frunbunsShop };
                break;
            case SceneTag.furnitureShop:
                shopsToLoad = new ShopInventory[] { furnitureShop };
                break;
            case SceneTag.peaksnubs:
                shopsToLoad = new ShopInventory[] { peaksnubsShop };
                break;
            case SceneTag.seedShop:
                shopsToLoad = new ShopInventory[] { seedShop };
                break;
            case SceneTag.mossprouts:
                shopsToLoad = new ShopInventory[] { mossproutsShop };
                break;
            // Both checks run in turn. When the Halloween event and the festive date overlap, the
            // festive shop replaces the Halloween one. When neither holds, no shop loads here.
            case SceneTag.newBadgetown_whitebox:
                if (EventChain_HalloweenEvent.Running()) { shopsToLoad = new ShopInventory[] { halloweenEventShop }; }
                if (GameManager.FestiveDate(false)) { shopsToLoad = new ShopInventory[] { festiveEventShop }; }
                break;
            case SceneTag.bunglecorp:
                shopsToLoad = new ShopInventory[] { bunglecorpShop };
                break;
            case SceneTag.portForward:
                shopsToLoad = new ShopInventory[] { arcadeTokenShop, portforwardPrizesShop };
                break;
            case SceneTag.pantsabearHill:
                shopsToLoad = new ShopInventory[] { pantsabearHillScrimblesShop, pantsabearHillEoieenShop };
                break;
            case SceneTag.portForwardSeedShop:
                shopsToLoad = new ShopInventory[] { portforwardSeedShop };
                break;
            case SceneTag.tippytop:
                shopsToLoad = new ShopInventory[] { tippytopGelidiaShop };
                break;
            case SceneTag.dmvOffice:
                shopsToLoad = new ShopInventory[] { dmvShop_vanilla, dmvShop_seasonal };
                break;
        }
        if (shopsToLoad != null)
        {
            for (int i = 0; i < shopsToLoad.Length; i++)
            {
                LoadShop(shopsToLoad[i]);
            }
        }
    }

    /// <summary>
    /// Marks the hook free before doing anything else, so every failed build leaves it unoccupied.
    /// It then picks a builder by display type; types with no case leave toSell null and return
    /// false. On success the model gets a PurchaseableItem linked to the shop item and hook, plus
    /// an Interactable that forwards clicks to it. The hook is then marked occupied and the sale
    /// rendering is refreshed.
    /// </summary>
    public bool CreateSellable(ShopInventory.ShopItem item, PurchaseHook hk)
    {
        GameObject toSell = null;
        if (hk == null) { Debug.Log("no purchase hook"); return false; }
        hk.occupied = false;
        // item.item is read without a check here; the other overload rejects a null item before
        // calling this one.
        PurchaseDisplayType type = item.item.displayType;
        switch (type)
        {
            case PurchaseDisplayType.seeds:
            case PurchaseDisplayType.cake:
                break;
            default:
                // Every other type is hidden when it is out of stock. For example, a hat with
                // quantity 0 returns false before any model is built.
                if (item.quantity <= 0) { return false; }
                break;
        }

        switch (type)
        {
            //wearables
            case PurchaseDisplayType.mannequin:
                toSell = CreateMannequin(item.item, hk.transform);
                if (toSell == null) { Debug.Log("no mannequin created for some reason"); return false; }
                break;
            case PurchaseDisplayType.hat:
                toSell = CreateHat(item.item, hk.transform);
                break;
            case PurchaseDisplayType.headgear:
                toSell = CreateHeadgear(item.item, hk.transform);
                break;


            //special
            case PurchaseDisplayType.seeds:
                toSell = CreateSeeds(item.item, hk.transform, item.quantity, hk);
                break;
            case PurchaseDisplayType.shoes:
            case PurchaseDisplayType.oobletShoes:
                toSell = CreateShoes(item.item, hk.transform);
                break;

            //base model only (no wearables)
            case PurchaseDisplayType.simple:
            case PurchaseDisplayType.onebyoneFurniture:
            case PurchaseDisplayType.bed:
            case PurchaseDisplayType.dresserOrTable:
            case PurchaseDisplayType.chair:
            case PurchaseDisplayType.armchair:
            case PurchaseDisplayType.sofa:
            case PurchaseDisplayType.chest:
            case PurchaseDisplayType.decor:
            case PurchaseDisplayType.machine:
            case PurchaseDisplayType.special_pail:
            case PurchaseDisplayType.special_meltilizer:
            case PurchaseDisplayType.rug:
            case PurchaseDisplayType.lamp:
            case PurchaseDisplayType.kitchenStuff:
            case PurchaseDisplayType.recipe:
            case PurchaseDisplayType.playerShopDisplay:
                toSell = CreateSimple(item.item, hk.transform);
                break;
            case PurchaseDisplayType.simple_smarterScale:
                toSell = CreateSimple(item.item, hk.transform, true);
                break;
            
            // The potion material is swapped only when a model was built, since CreateSimple
            // returns null when the item has no forSaleMesh.
            case PurchaseDisplayType.potion:
                toSell = CreateSimple(item.item, hk.transform);
                if (toSell != null) { toSell.GetComponent<Renderer>().sharedMaterial = GraphicsLibrary.Get().potionMaterial; }
                break;

            case PurchaseDisplayType.otug:
                toSell = CreateOtug(item.item, hk.transform, item.quantity, hk);
                break;

            case PurchaseDisplayType.accessoryMannequin:
                toSell = CreateAccessoryMannequin(item.item, hk.transform);
                // Items flagged flipDisplay are turned 180 degrees around Y to face the other way
                // on the hook.
                if (item.item.flipDisplay)
                {
                    toSell.transform.localEulerAngles = new Vector3(0, 180, 0);
                }
                break;

            case PurchaseDisplayType.cake:
                toSell = CreateCake(item.item, hk.transform, item.quantity);
                break;

            case PurchaseDisplayType.wallpaper:
                toSell = CreateWallpaper(item.item as DecorativeItem, hk.transform);
                break;
            case PurchaseDisplayType.flooring:
                toSell = CreateFlooring(item.item as DecorativeItem, hk.transform);
                break;

            case PurchaseDisplayType.paint:
                toSell = CreatePaintTin(item.item, hk.transform);
                break;

            case PurchaseDisplayType.arcadeTokenMachine:
                toSell = CreateArcadeTokenMachine(item.item, hk.transform);
                break;
        }

        if (toSell != null)
        {
                // The component is added before the scaling attempt, so it exists even if resizing
                // throws.
                PurchaseableItem pi = toSell.AddComponent<PurchaseableItem>();
            // Any exception thrown while resizing is logged, and the item still goes on sale at
            // its unscaled size.
            try
            {
                if (item.item.IsTaggedAs(ItemTag.scaleInShopViaBounds))
                {
                    MeshRenderer mr = toSell.GetComponent<MeshRenderer>();
                    // Tagged items are resized by their mesh bounds to a 0.6 height-and-width
                    // target.
                    GraphicsLibrary.ResizeMesh(toSell.transform, mr, RenderUIMesh.SizeAdjusterMethod.heightAndWidth, 0.6f);
                }
            }
            catch { Debug.LogError("couldn't scale via bounds"); }

            if (item.item.IsTaggedAs(ItemTag.lamp))
            {
                PlacedItemInteractor.RefreshLamp(toSell, true);
            }
            pi.sellItem = item;
            pi.hook = hk;
            Interactable toClick = toSell.AddComponent<Interactable>();
            toClick.interactor = pi;
            toClick.generateMissingMaterials = true;
            // occupied becomes true only here, after the model and its components are fully set
            // up.
            hk.occupied = true;
            pi.RenderOnSale();
            return true;
        }
        return false;
    }
    /// <summary>
    /// Rejects a null shop item, an item with no CollectableItem, or an undefined display type. It
    /// then asks PurchaseHook.Get for the hook matching the display type, index and group. A null
    /// hook from that lookup is handled by the other overload.
    /// </summary>
    public bool CreateSellable(ShopInventory.ShopItem item, int hkIndex, GameObject hkGrp)
    {
        if (item == null) { return false; }
        if (item.item == null) { return false; }
        if (item.item.displayType == PurchaseDisplayType.notDefined) { return false; }
        PurchaseHook hk = PurchaseHook.Get(item.item.displayType, hkIndex, hkGrp);
        return CreateSellable(item, hk);
    }

    /// <summary>
    /// Builds a two-part paint tin from paintTinMeshes. Part 0 is the body with the shared
    /// biggerSwatch material. Part 1 is the colour area, with a material generated from the item's
    /// decor texture and offset. The item must be a DecorativeItem. Both parents use
    /// worldPositionStays false, so the parts keep the local offsets baked into their meshes.
    /// </summary>
    public GameObject CreatePaintTin(CollectableItem item, Transform hook)
    {
        GameObject toSell = MakeMesh_OldSwatch(GraphicsLibrary.Get().paintTinMeshes[0]);
        GameObject colorObj = MakeMesh_OldSwatch(GraphicsLibrary.Get().paintTinMeshes[1]);
        Material mat = GraphicsLibrary.Get().GenerateMat((item as DecorativeItem).decorData.texture, (item as DecorativeItem).decorData.textureOffset, null);
        toSell.GetComponent<MeshRenderer>().sharedMaterial = GraphicsLibrary.Get().biggerSwatch;
        colorObj.GetComponent<MeshRenderer>().sharedMaterial = mat;
        colorObj.transform.SetParent(toSell.transform, false);
        toSell.transform.SetParent(hook, false);
        return toSell;
    }

    /// <summary>
    /// Instantiates the arcade token machine prefab and puts it under the hook at its local origin.
    /// </summary>
    public GameObject CreateArcadeTokenMachine(CollectableItem item, Transform hook)
    {
        GameObject toSell = Object.Instantiate<GameObject>(ItemLibrary.Get().arcadeTokenMachinePrefab);
        toSell.transform.SetParent(hook, false);
        return toSell;
    }

    public GameObject CreateWallpaper(DecorativeItem item, Transform hook)
    {
        return CreateWallpaperOrFlooring(item, hook, GraphicsLibrary.Get().wallpaperMeshes);
    }
    public GameObject CreateFlooring(DecorativeItem item, Transform hook)
    {
        return CreateWallpaperOrFlooring(item, hook, GraphicsLibrary.Get().flooringMeshes);
    }
    /// <summary>
    /// Same two-part layout as the paint tin, so meshes needs at least two entries: index 0 for the
    /// frame, index 1 for the patterned face. The face uses the decor's override material when
    /// GenerateMat is given one. mainTexture is then set to the decor texture on the returned
    /// material.
    /// </summary>
    public GameObject CreateWallpaperOrFlooring(DecorativeItem item, Transform hook, Mesh[] meshes)
    {
        GameObject toSell = MakeMesh_OldSwatch(meshes[0]);
        GameObject colorObj = MakeMesh_OldSwatch(meshes[1]);

        Material mat = GraphicsLibrary.Get().GenerateMat(item.decorData.texture, item.decorData.textureOffset, item.decorData.overrideMaterial);
        mat.mainTexture = item.decorData.texture;
        toSell.GetComponent<MeshRenderer>().sharedMaterial = GraphicsLibrary.Get().biggerSwatch;
        colorObj.GetComponent<MeshRenderer>().sharedMaterial = mat;


        colorObj.transform.SetParent(toSell.transform, false);
        toSell.transform.SetParent(hook, false);
        return toSell;
    }

    /// <summary>
    /// Returns null when the item has no forSaleMesh, even on the prefab path. The model comes from
    /// one of three sources: the mesh with the item's shop texture, an instance of the placeable
    /// prefab moved to the origin, or the plain mesh. The prefab path casts to PlaceableItem, so
    /// the tag must only be set on placeables.
    /// </summary>
    public GameObject CreateSimple(CollectableItem item, Transform hook, bool smarterScale = false)
    {
        bool placeable = item as PlaceableItem != null;

        if (item.forSaleMesh == null) { return null; }
        GameObject toSell = null;
        if (item.useReplacementTextureInShop)
        {
            toSell = HelperMonkey.MakeMesh(item.forSaleMesh, item.TextureInShop());
        }
        else if (item.IsTaggedAs(ItemTag.usePlaceablePrefabInShopRender))
        {
            toSell = Object.Instantiate<GameObject>((item as PlaceableItem).prefab);
            toSell.transform.position = Vector3.zero;
        }
        else
        {
            toSell = HelperMonkey.MakeMesh(item.forSaleMesh);
        }

        // Placeables use their own scale multiplier and everything else uses 1. For example, a
        // multiplier of 0.5 gives a localScale of (0.5, 0.5, 0.5).
        float stuff = 1;
        if (placeable)
        {
            stuff = (item as PlaceableItem).placeable_scaleMultiplier;
        }

        toSell.transform.localScale = Vector3.one * stuff;
        // SetParent with worldPositionStays false keeps the scale just set relative to the hook.
        toSell.transform.SetParent(hook, false);

        // With smarterScale, the object FakeBasePivot returns replaces toSell and is then resized
        // to a 0.8 height-and-width target. The caller receives that returned object.
        if (smarterScale)
        {
            toSell = HelperMonkey.FakeBasePivot(toSell, true);
            GraphicsLibrary.ResizeGameObject(toSell, RenderUIMesh.SizeAdjusterMethod.heightAndWidth, 0.8f);
        }

        return toSell;
    }

    /// <summary>
    /// Builds a pair of shoes under an empty root. The first shoe is scaled by 22, turned 12
    /// degrees and moved 0.175 to the left. The second is a clone turned -12 degrees and moved
    /// 0.175 to the right, and its X scale of -22 mirrors it into the other foot.
    /// </summary>
    public GameObject CreateShoes(CollectableItem item, Transform hook)
    {
        if (item.forSaleMesh == null) { Debug.Log("<color=red>MESH MISSING</color>"); return null; }
        GameObject toSell = new GameObject();
        GameObject parentGrp = HelperMonkey.MakeMesh(item.forSaleMesh);
        parentGrp.transform.parent = toSell.transform;
        parentGrp.transform.localScale = Vector3.one * 22;
        parentGrp.transform.localEulerAngles = new Vector3(0, 12, 0);
        parentGrp.transform.localPosition = new Vector3(-0.175f, 0, 0);


        GameObject second = Object.Instantiate<GameObject>(parentGrp, toSell.transform);
        second.transform.localEulerAngles = new Vector3(0, -12, 0);
        second.transform.localPosition = new Vector3(0.175f, 0, 0);
        second.transform.localScale = new Vector3(-22, 22, 22);

        // The root is moved onto the hook's world position and rotation before the parent is
        // assigned. Assigning transform.parent keeps world placement, so the shoes end up exactly
        // at the hook.
        toSell.transform.position = hook.position;
        toSell.transform.rotation = hook.rotation;
        toSell.transform.parent = hook;

        return toSell;
    }

    /// <summary>
    /// Uses the hook's own display box when it has one, and the library seed box otherwise. It
    /// places one packet per unit of quantity on children named "packetHook (i)". For example,
    /// quantity 3 fills "packetHook (0)" through "packetHook (2)". Missing hook children are
    /// skipped, so stock beyond the box's hooks shows nothing, and quantity 0 leaves an empty box.
    /// The box is only moved to the hook's pose, not parented to it.
    /// </summary>
    public GameObject CreateSeeds(CollectableItem item, Transform hook, int quantity, PurchaseHook ph)
    {
        GameObject toSell = Object.Instantiate<GameObject>(ph.displayBoxIfApplicable == null
            ? GraphicsLibrary.Get().seedDisplayBox : ph.displayBoxIfApplicable);
        for (int i = 0; i < quantity; i++)
        {
            Transform hookPoint = toSell.transform.Find("packetHook (" + i.ToString() + ")");
            if (hookPoint == null) { continue; }
            GameObject seedPacket = MakeForSaleMesh(item);
            seedPacket.transform.SetParent(hookPoint, false);
        }
        toSell.transform.position = hook.transform.position;
        toSell.transform.rotation = hook.transform.rotation;

        return toSell;
    }

    /// <summary>
    /// Same box-and-packet layout as CreateSeeds, drawing the item's for-sale mesh on each packet
    /// hook.
    /// </summary>
    public GameObject CreateOtug(CollectableItem item, Transform hook, int quantity, PurchaseHook ph)
    {
        GameObject toSell = Object.Instantiate<GameObject>(ph.displayBoxIfApplicable == null
            ? GraphicsLibrary.Get().seedDisplayBox : ph.displayBoxIfApplicable);
        for (int i = 0; i < quantity; i++)
        {
            Transform hookPoint = toSell.transform.Find("packetHook (" + i.ToString() + ")");
            if (hookPoint == null) { continue; }
            GameObject seedPacket = MakeForSaleMesh(item);
            seedPacket.transform.SetParent(hookPoint, false);
        }
        toSell.transform.position = hook.transform.position;
        toSell.transform.rotation = hook.transform.rotation;

        return toSell;
    }

    /// <summary>
    /// The stand is always built. The cake is added only when stock is above 0, raised 0.311 on
    /// local Y so it sits on the stand. An out-of-stock cake therefore shows an empty stand, which
    /// is why CreateSellable does not reject it.
    /// </summary>
    public GameObject CreateCake(CollectableItem item, Transform hook, int quantity)
    {
        GameObject toSell = MakeMesh_CustomMaterial(ItemLibrary.Get().cakeStand, GraphicsLibrary.Get().biggerSwatch);
        if (quantity > 0)
        {
            GameObject cake = MakeMesh_CustomMaterial(item.forSaleMesh, GraphicsLibrary.Get().biggerSwatch);
            cake.transform.parent = toSell.transform;
            cake.transform.localPosition = new Vector3(0, 0.311f, 0);
        }

        toSell.transform.SetParent(hook, false);

        return toSell;
    }

    /// <summary>
    /// The item must be a WearableItem. A mannequin is built from the item's skin and skin texture;
    /// if that fails, it returns null and CreateSellable logs it. Each wearable mesh goes on the
    /// mannequin child named after its hook value, with its stored position, scale and rotation.
    /// </summary>
    public GameObject CreateMannequin(CollectableItem item, Transform hook)
    {
        CollectableItem.WearableProperties twp = (item as WearableItem).wearableProperties;
        CollectableItem.WearableMesh[] bases = (item as WearableItem).GetWearableMeshes(true);
        GameObject mannequin = ItemLibrary.Get().MakeMannequin(twp.skin, twp.skinTexture);
        if (mannequin == null) { return null; }
        for (int i = 0; i < bases.Length; i++)
        {
            GameObject m = MakeMesh_CustomMaterial(bases[i].Attachable() as Mesh, GraphicsLibrary.Get().biggerSwatch);
            m.transform.parent = mannequin.transform.Find(bases[i].hook.ToString());
            // When no child matches, a warning is logged and the mesh stays at the scene root. Its
            // stored offsets then act as world values.
            if (m.transform.parent == null) { Debug.LogWarning("couldn't find hook"); }
            m.transform.localPosition = bases[i].pos;
            m.transform.localScale = bases[i].scale;
            m.transform.localRotation = Quaternion.Euler(bases[i].rot);
        }
        mannequin.transform.SetParent(hook, false);
        return mannequin;
    }

    /// <summary>
    /// Builds the hat model through the HairMeshItem's GetMeshObj; the mesh returned through the
    /// out parameter is not used.
    /// </summary>
    public GameObject CreateHat(CollectableItem item, Transform hook)
    {
        Mesh mesh;
        GameObject toSell = (item as HairMeshItem).GetMeshObj(out mesh, false, true);
        toSell.transform.SetParent(hook, false);
        return toSell;
    }
    /// <summary>
    /// Instantiates the head mannequin and hangs a hair object under its "head" child. The hair
    /// object uses the given material, or is an empty object when hairMesh is null. Non-hair
    /// geometry becomes a child of the hair, with an empty placeholder when there is none, so the
    /// hierarchy always has the same shape. The stored position, scale and rotation are applied
    /// only when hairMesh exists. The whole container is returned unparented.
    /// </summary>
    public static GameObject HairMeshOnMannequin(HairMesh hairMesh, GameObject headMannequinPrefab, Material hairMaterial)
    {
        GameObject container = Object.Instantiate<GameObject>(headMannequinPrefab);
        GameObject hair = hairMesh == null ? new GameObject() : MakeMesh_CustomMaterial(hairMesh.mesh, hairMaterial);

        GameObject geometry = null;
        if (hairMesh != null && hairMesh.nonHairGeometry != null)
        {
            geometry = MakeMesh_CustomMaterial(hairMesh.nonHairGeometry, hairMaterial);
        }

        if (geometry == null) { geometry = new GameObject(); }
        geometry.transform.parent = hair.transform;

        hair.transform.parent = container.transform.Find("head");
        if (hairMesh != null)
        {
            hair.transform.localPosition = hairMesh.pos;
            hair.transform.localScale = hairMesh.scale;
            hair.transform.localRotation = Quaternion.Euler(hairMesh.rot);
        }

        return container;
    }

    /// <summary>
    /// Same attach loop as CreateMannequin, but on the head mannequin prefab. A hook name with no
    /// matching child produces a warning and leaves that mesh at the scene root.
    /// </summary>
    public GameObject CreateHeadgear(CollectableItem item, Transform hook)
    {
        CollectableItem.WearableMesh[] bases = (item as WearableItem).GetWearableMeshes(false);
        GameObject container = Object.Instantiate<GameObject>(ItemLibrary.Get().headMannequin);

        for (int i = 0; i < bases.Length; i++)
        {
            GameObject m = MakeMesh_CustomMaterial(bases[i].Attachable() as Mesh, GraphicsLibrary.Get().biggerSwatch);
            m.transform.parent = container.transform.Find(bases[i].hook.ToString());
            if (m.transform.parent == null) { Debug.LogWarning("couldn't find hook"); }
            m.transform.localPosition = bases[i].pos;
            m.transform.localScale = bases[i].scale;
            m.transform.localRotation = Quaternion.Euler(bases[i].rot);
        }
        container.transform.SetParent(hook, false);

        return container;
    }

    /// <summary>
    /// Same attach loop on the torso mannequin prefab, used for the accessoryMannequin display
    /// type.
    /// </summary>
    public GameObject CreateAccessoryMannequin(CollectableItem item, Transform hook)
    {
        CollectableItem.WearableMesh[] bases = (item as WearableItem).GetWearableMeshes(false);
        GameObject container = Object.Instantiate<GameObject>(ItemLibrary.Get().torsoMannequin);

        for (int i = 0; i < bases.Length; i++)
        {
            GameObject m = MakeMesh_CustomMaterial(bases[i].Attachable() as Mesh, GraphicsLibrary.Get().biggerSwatch);
            m.transform.parent = container.transform.Find(bases[i].hook.ToString());
            if (m.transform.parent == null) { Debug.LogWarning("couldn't find hook"); }
            m.transform.localPosition = bases[i].pos;
            m.transform.localScale = bases[i].scale;
            m.transform.localRotation = Quaternion.Euler(bases[i].rot);
        }
        container.transform.SetParent(hook, false);

        return container;
    }

    /// <summary>
    /// Bookkeeping required by SaveableClass. isImportantInstance is always true for this manager.
    /// </summary>
    public int savedIndex { get; set; }
    public bool isSaved { get; set; }
    public bool isImportantInstance => true;

    /// <summary>
    /// All shop state is written by ShopManager_Save, which receives this instance.
    /// </summary>
    public void Save(OobSave.NewSaveManager saveManager)
    {
        new ShopManager_Save().Save(saveManager, this);
    }

    /// <summary>
    /// Rebuilds the two tiers from the sparkle reward names held by BadgeManager. A null list
    /// returns early and leaves both tiers unchanged.
    /// </summary>
    public void BackwardsCompatabilityIssue_0_3_59()
    {
        if (ManagerSingleton<BadgeManager>.I().recievedSparkleRewards == null) { return; }
        List<string> sparkles = ManagerSingleton<BadgeManager>.I().recievedSparkleRewards;

        int manatweeTier = 0;
        // The checks run from lowest to highest and each one overwrites the last, so the highest
        // tier present wins. For example, "manatweeI" together with "manatweeIII" gives 3.
        if (sparkles.Contains("manatweeI")) { manatweeTier = 1; }
        if (sparkles.Contains("manatweeII")) { manatweeTier = 2; }
        if (sparkles.Contains("manatweeIII")) { manatweeTier = 3; }

        int homeDecorTier = 0;
        if (sparkles.Contains("homeDecorI")) { homeDecorTier = 1; }
        if (sparkles.Contains("homeDecorII")) { homeDecorTier = 2; }

        // Both tiers are overwritten even when no matching reward exists, so a list without these
        // names resets them to 0.
        decorTier = homeDecorTier;
        furnitureShopTier = manatweeTier;
    }
}
