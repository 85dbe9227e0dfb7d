/*
 * Saves a ShopInventory.ShopItem as a string reference to its item plus its quantity, its
 * multi-buy flag and its on-sale flag. Load restores those values onto the given item, or onto a
 * new one.
 */
using System;

namespace OobSave
{
    [Serializable]
    public class ShopInventoryShopItem_Save : SaveyDavey
    {
        public string item;
        public int quantity;
        public bool multiBuy;
        public bool onSale;

        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            if (source.isSaved)
                return;

            var thisdata = source as ShopInventory.ShopItem;

            this.item = GetRef(thisdata.item);
            this.quantity = thisdata.quantity;
            this.multiBuy = thisdata.multiBuy;
            this.onSale = thisdata.onSale;
            thisdata.savedIndex = sm.SaveThis(SD().listOfShopInventoryShopItem, this);
            sm.LogSavedFile(source);
        }

        public override void Load(SaveableClass d = default)
        {
            if (isLoaded)
                return;

            var data = d as ShopInventory.ShopItem;
            if (data == null)
                data = new ShopInventory.ShopItem();

            // The resolved reference is cast to CollectableItem, so the stored string has to
            // resolve to an object of that type for the cast to succeed.
            data.item = (CollectableItem)LoadRef(this.item);
            data.quantity = this.quantity;
            data.multiBuy = this.multiBuy;
            data.onSale = this.onSale;

            this.loaded = data;
            isLoaded = true;

        }
    }
}
