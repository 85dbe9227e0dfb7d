/*
 * Saves the ShopManager by storing each shop inventory as the index the save manager returns for
 * it, and each tier number and furniture pack flag as a plain value. Load resolves every index
 * against listOfShopInventory through ShopInventory_Save, so the shops come back as ShopInventory
 * objects, and then it copies the tiers and flags. When no ShopManager is passed in, Load creates
 * a new GameObject and adds a ShopManager component to it to hold the data. Each shop has its own
 * int field, so Save and Load have to pair the same fields shop by shop.
 */
using System;
using UnityEngine;

namespace OobSave
{
    [Serializable]
    public class ShopManager_Save : SaveyDavey
    {
        public int vampireBentoShop;
        public int halloweenEventShop;
        public int frunbunsShop;
        public int peaksnubsShop;
        public int mimpinsShop;
        public int seedShop;
        public int clothingShop;
        public int furnitureShop;
        public int hairShop;
        public int cafeShop;
        public int mamooniaSeedShop;
        public int vampireBentoShop_new;
        public int poltShop;
        public int mossproutsShop;
        public int nullwhereShop;
        public int wilbaShop;
        /// <summary>
        /// Holds the save index of the live manager's halloweenEventShop, not of a field named
        /// halloweenEventShop_new. Load writes the resolved shop back into halloweenEventShop.
        /// </summary>
        public int halloweenEventShop_new;
        public int festiveEventShop;
        public int bunglecorpShop;
        public int arcadeTokenShop;
        public int portforwardPrizesShop;
        public int pantsabearHillScrimblesShop;
        public int pantsabearHillEoieenShop;
        public int tippytopGelidiaShop;
        public int dmvShop_vanilla;
        public int dmvShop_seasonal;
        /// <summary>
        /// The tier values are copied as plain ints in both directions, with no range check.
        /// </summary>
        public int meedsSeedsTier;
        public int hairShopTier;
        public int clothingShopTier;
        public int furnitureShopTier;
        public int decorTier;
        /// <summary>
        /// The three furniture pack flags are stored and restored unchanged.
        /// </summary>
        public bool playerShopFurniturePackI;
        public bool playerShopFurniturePackII;
        public bool playerShopFurniturePackIII;

        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            if (source.isSaved)
                return;

            var thisdata = source as ShopManager;
            // Each GetSaved call turns a ShopInventory reference into an int that Load later
            // passes to GetLoadedObject. Adding a shop takes a field above, a line here and a
            // matching line in Load.
            this.frunbunsShop = sm.GetSaved(thisdata.frunbunsShop);
            this.peaksnubsShop = sm.GetSaved(thisdata.peaksnubsShop);
            this.mimpinsShop = sm.GetSaved(thisdata.mimpinsShop);
            this.seedShop = sm.GetSaved(thisdata.seedShop);
            this.clothingShop = sm.GetSaved(thisdata.clothingShop);
            this.furnitureShop = sm.GetSaved(thisdata.furnitureShop);
            this.hairShop = sm.GetSaved(thisdata.hairShop);
            this.cafeShop = sm.GetSaved(thisdata.cafeShop);
            this.mamooniaSeedShop = sm.GetSaved(thisdata.mamooniaSeedShop);
            this.vampireBentoShop_new = sm.GetSaved(thisdata.vampireBentoShop_new);
            this.poltShop = sm.GetSaved(thisdata.poltShop);
            this.mossproutsShop = sm.GetSaved(thisdata.mossproutsShop);
            this.nullwhereShop = sm.GetSaved(thisdata.nullwhereShop);
            this.wilbaShop = sm.GetSaved(thisdata.wilbaShop);
            // The live halloweenEventShop is written into halloweenEventShop_new, and Load reads
            // it back from that field.
            this.halloweenEventShop_new = sm.GetSaved(thisdata.halloweenEventShop);
            this.festiveEventShop = sm.GetSaved(thisdata.festiveEventShop);
            this.bunglecorpShop = sm.GetSaved(thisdata.bunglecorpShop);
            this.arcadeTokenShop = sm.GetSaved(thisdata.arcadeTokenShop);
            this.portforwardPrizesShop = sm.GetSaved(thisdata.portforwardPrizesShop);
            this.pantsabearHillScrimblesShop = sm.GetSaved(thisdata.pantsabearHillScrimblesShop);
            this.pantsabearHillEoieenShop = sm.GetSaved(thisdata.pantsabearHillEoieenShop);
            this.tippytopGelidiaShop = sm.GetSaved(thisdata.tippytopGelidiaShop);
            this.dmvShop_vanilla = sm.GetSaved(thisdata.dmvShop_vanilla);
            this.dmvShop_seasonal = sm.GetSaved(thisdata.dmvShop_seasonal);
            this.meedsSeedsTier = thisdata.meedsSeedsTier;
            this.hairShopTier = thisdata.hairShopTier;
            this.clothingShopTier = thisdata.clothingShopTier;
            this.furnitureShopTier = thisdata.furnitureShopTier;
            this.decorTier = thisdata.decorTier;
            this.playerShopFurniturePackI = thisdata.playerShopFurniturePackI;
            this.playerShopFurniturePackII = thisdata.playerShopFurniturePackII;
            this.playerShopFurniturePackIII = thisdata.playerShopFurniturePackIII;
            // SaveThis is called only after every shop has been converted, and the index it
            // returns becomes this manager's savedIndex.
            thisdata.savedIndex = sm.SaveThis(SD().listOfShopManager, this);
            sm.LogSavedFile(source);
        }

        public override void Load(SaveableClass d = default)
        {
            if (isLoaded)
                return;

            var data = d as ShopManager;
            if (data == null)
                data = new GameObject().AddComponent<ShopManager>();

            // The save manager and the save data are fetched once and reused for every shop below.
            var sm = SM();
            var l = SD();

            // Every shop is looked up in the same listOfShopInventory with ShopInventory_Save as
            // the save type. Because of that, the ints stored for different shops all refer into
            // that one list.
            data.frunbunsShop = sm.GetLoadedObject<ShopInventory, ShopInventory_Save>(this.frunbunsShop, l.listOfShopInventory);
            data.peaksnubsShop = sm.GetLoadedObject<ShopInventory, ShopInventory_Save>(this.peaksnubsShop, l.listOfShopInventory);
            data.mimpinsShop = sm.GetLoadedObject<ShopInventory, ShopInventory_Save>(this.mimpinsShop, l.listOfShopInventory);
            data.seedShop = sm.GetLoadedObject<ShopInventory, ShopInventory_Save>(this.seedShop, l.listOfShopInventory);
            data.clothingShop = sm.GetLoadedObject<ShopInventory, ShopInventory_Save>(this.clothingShop, l.listOfShopInventory);
            data.furnitureShop = sm.GetLoadedObject<ShopInventory, ShopInventory_Save>(this.furnitureShop, l.listOfShopInventory);
            data.hairShop = sm.GetLoadedObject<ShopInventory, ShopInventory_Save>(this.hairShop, l.listOfShopInventory);
            data.cafeShop = sm.GetLoadedObject<ShopInventory, ShopInventory_Save>(this.cafeShop, l.listOfShopInventory);
            data.mamooniaSeedShop = sm.GetLoadedObject<ShopInventory, ShopInventory_Save>(this.mamooniaSeedShop, l.listOfShopInventory);
            data.vampireBentoShop_new= sm.GetLoadedObject<ShopInventory, ShopInventory_Save>(this.vampireBentoShop_new, l.listOfShopInventory);
            data.poltShop= sm.GetLoadedObject<ShopInventory, ShopInventory_Save>(this.poltShop, l.listOfShopInventory);
            data.mossproutsShop = sm.GetLoadedObject<ShopInventory, ShopInventory_Save>(this.mossproutsShop, l.listOfShopInventory);
            data.nullwhereShop= sm.GetLoadedObject<ShopInventory, ShopInventory_Save>(this.nullwhereShop, l.listOfShopInventory);
            data.wilbaShop= sm.GetLoadedObject<ShopInventory, ShopInventory_Save>(this.wilbaShop, l.listOfShopInventory);
            // Reads halloweenEventShop_new back into halloweenEventShop, which reverses the
            // pairing made in Save.
            data.halloweenEventShop= sm.GetLoadedObject<ShopInventory, ShopInventory_Save>(this.halloweenEventShop_new, l.listOfShopInventory);
            data.festiveEventShop= sm.GetLoadedObject<ShopInventory, ShopInventory_Save>(this.festiveEventShop, l.listOfShopInventory);
            data.bunglecorpShop= sm.GetLoadedObject<ShopInventory, ShopInventory_Save>(this.bunglecorpShop, l.listOfShopInventory);
            data.arcadeTokenShop= sm.GetLoadedObject<ShopInventory, ShopInventory_Save>(this.arcadeTokenShop, l.listOfShopInventory);
            data.portforwardPrizesShop= sm.GetLoadedObject<ShopInventory, ShopInventory_Save>(this.portforwardPrizesShop, l.listOfShopInventory);
            data.pantsabearHillScrimblesShop= sm.GetLoadedObject<ShopInventory, ShopInventory_Save>(this.pantsabearHillScrimblesShop, l.listOfShopInventory);
            data.pantsabearHillEoieenShop= sm.GetLoadedObject<ShopInventory, ShopInventory_Save>(this.pantsabearHillEoieenShop, l.listOfShopInventory);
            data.tippytopGelidiaShop= sm.GetLoadedObject<ShopInventory, ShopInventory_Save>(this.tippytopGelidiaShop, l.listOfShopInventory);
            data.dmvShop_vanilla = sm.GetLoadedObject<ShopInventory, ShopInventory_Save>(this.dmvShop_vanilla, l.listOfShopInventory);
            data.dmvShop_seasonal   =sm.GetLoadedObject<ShopInventory, ShopInventory_Save>(this.dmvShop_seasonal, l.listOfShopInventory);
            // The tiers and pack flags need no lookup and do not depend on the shops above being
            // resolved.
            data.meedsSeedsTier = this.meedsSeedsTier;
            data.hairShopTier = this.hairShopTier;
            data.clothingShopTier= this.clothingShopTier;
            data.furnitureShopTier= this.furnitureShopTier;
            data.decorTier= this.decorTier;
            data.playerShopFurniturePackI= this.playerShopFurniturePackI;
            data.playerShopFurniturePackII= this.playerShopFurniturePackII;
            data.playerShopFurniturePackIII= this.playerShopFurniturePackIII;
            // The loaded and isLoaded flags are set last. If any lookup above throws, isLoaded
            // stays false and a later Load call runs the whole restore again.
            this.loaded = data;
            isLoaded = true;

        }
    }
}
