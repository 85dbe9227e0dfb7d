/*
 * Saves a ShopInventory ScriptableObject in several forms. Enums become ints, hidden items and
 * packs become arrays of string references, available items become save-manager indexes into
 * listOfShopInventoryShopItem, and the name is kept as it is. Load rebuilds every field, creating
 * the object with ScriptableObject.CreateInstance when none is given. ShopManager_Save loads each
 * of its shops through this type.
 */
using System;
using UnityEngine;

namespace OobSave
{
    [Serializable]
    public class ShopInventory_Save : SaveyDavey
    {
        public int storeType;
        public int shopTag;
        public string[] hiddenItems;
        public int[] availableItems;
        public bool everFilled;
        public int sceneTag;
        public string[] packs;
        public string name;

        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            if (source.isSaved)
                return;

            var thisdata = source as ShopInventory;

            this.storeType = (int)thisdata.storeType;
            this.shopTag = (int)thisdata.shopTag;
            // Hidden items and packs are saved as string references and resolved with
            // LoadRefs_ToArray on load. The available items are saved as records of their own and
            // are referred to by index.
            this.hiddenItems = GetRefs_FromArray(thisdata.hiddenItems);
            this.availableItems = sm.GetSavedObjects_FromArray(thisdata.availableItems);
            this.everFilled = thisdata.everFilled;
            this.sceneTag = (int)thisdata.sceneTag;
            this.packs = GetRefs_FromArray(thisdata.packs);
            this.name = thisdata.name;
            thisdata.savedIndex = sm.SaveThis(SD().listOfShopInventory, this);
            sm.LogSavedFile(source);
        }

        public override void Load(SaveableClass d = default)
        {
            if (isLoaded)
                return;

            var data = d as ShopInventory;
            if(data == null)
            {
                data = ScriptableObject.CreateInstance<ShopInventory>();
                data.name= this.name;
            }

            data.storeType = (ShopInventory.StoreType)this.storeType;
            data.shopTag = (ShopPack.ShopTag)this.shopTag;
            data.hiddenItems = LoadRefs_ToArray<CollectableItem>(this.hiddenItems);
            // Each index is resolved against listOfShopInventoryShopItem into a
            // ShopInventory.ShopItem.
            data.availableItems = SM().GetLoadedObjects_ToArray<ShopInventory.ShopItem, ShopInventoryShopItem_Save>(this.availableItems, SD().listOfShopInventoryShopItem);
            data.everFilled = this.everFilled;
            data.sceneTag = (SceneTag)this.sceneTag;
            data.packs = LoadRefs_ToArray<ShopPack>(this.packs);
            data.name = this.name;
            this.loaded = data;
            isLoaded = true;

        }
    }
}
