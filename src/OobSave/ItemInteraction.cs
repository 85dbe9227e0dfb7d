/*
 * Saves and restores groups of item-and-amount pairs. The group record stores its entries as an
 * int array that is resolved against listOfItemLibraryItemAndAmount, and each entry record stores
 * the item as a GetRef string plus its amount.
 */
using UnityEngine;
namespace OobSave
{
    [System.Serializable]
    public class ItemLibraryItemAndAmountGroup_Save : SaveyDavey
    {
        //refList
        public int[] items;
        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            if (source.isSaved) { return; }
            var _source = source as ItemLibrary.ItemAndAmountGroup;
            // The group's items are an array, so the _FromArray and _ToArray variants are paired;
            // the group and entry records must use the same list for the ints to resolve.
            items = sm.GetSavedObjects_FromArray<ItemLibrary.ItemAndAmount>(_source.items);
            _source.savedIndex = sm.SaveThis<ItemLibraryItemAndAmountGroup_Save>(SD().listOfItemLibraryItemAndAmountGroup, this);
            sm.LogSavedFile(source);
        }
        public override void Load(SaveableClass d = null)
        {
            if (isLoaded) { return; }
            var newObj = d as ItemLibrary.ItemAndAmountGroup;
            if (newObj == null) { newObj = new ItemLibrary.ItemAndAmountGroup(); }
            newObj.items = SM().GetLoadedObjects_ToArray<ItemLibrary.ItemAndAmount, ItemLibraryItemAndAmount_Save>(items, SD().listOfItemLibraryItemAndAmount);
            loaded = newObj;
            isLoaded = true;
        }
    }
    [System.Serializable]
    public class ItemLibraryItemAndAmount_Save : SaveyDavey
    {
        //ref
        public string itm;
        //prim
        public int amount;
        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            if (source.isSaved) { return; }
            var _source = source as ItemLibrary.ItemAndAmount;
            itm = GetRef(_source.itm);
            amount = _source.amount;
            _source.savedIndex = sm.SaveThis<ItemLibraryItemAndAmount_Save>(SD().listOfItemLibraryItemAndAmount, this);
            sm.LogSavedFile(source);
        }
        public override void Load(SaveableClass d = null)
        {
            if (isLoaded) { return; }
            var newObj = d as ItemLibrary.ItemAndAmount;
            if (newObj == null) { newObj = new ItemLibrary.ItemAndAmount(); }
            // The reference is cast to CollectableItem, so one that resolves to another asset type
            // throws here.
            newObj.itm = (CollectableItem)LoadRef(itm);
            newObj.amount = amount;
            loaded = newObj;
            isLoaded = true;
        }
    }
}
