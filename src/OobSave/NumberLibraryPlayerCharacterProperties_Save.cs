/*
 * Copies the player character's inventory, hotbar and energy values, their modifiers and two
 * walk-speed flags to a serializable record and back, with no nested references.
 */
using UnityEngine;

namespace OobSave
{
    [System.Serializable]
    public class NumberLibraryPlayerCharacterProperties_Save : SaveyDavey
    {
        //prim
        public int invSize;
        public int hotbarSize;
        public int energy;
        public int hotbarSizeModifier;
        public int invSizeModifier;
        public bool walkSpeedModifier1;
        public bool walkSpeedModifier2;
        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            if (source.isSaved) { return; }
            var _source = source as NumberLibrary.PlayerCharacterProperties;
            invSize = _source.invSize;
            hotbarSize = _source.hotbarSize;
            energy = _source.energy;
            hotbarSizeModifier = _source.hotbarSizeModifier;
            invSizeModifier = _source.invSizeModifier;
            walkSpeedModifier1 = _source.walkSpeedModifier1;
            walkSpeedModifier2 = _source.walkSpeedModifier2;
            // InventoryManager_Save refers to this record through an int from GetSaved and loads
            // it from this same list.
            _source.savedIndex = sm.SaveThis<NumberLibraryPlayerCharacterProperties_Save>(SD().listOfNumberLibraryPlayerCharacterProperties, this);
            sm.LogSavedFile(source);
        }
        public override void Load(SaveableClass d = null)
        {
            if (isLoaded) { return; }
            var newObj = d as NumberLibrary.PlayerCharacterProperties;
            // With no target, a plain new PlayerCharacterProperties is built; unlike
            // InventoryManager_Save, no hook is called after the fields are filled.
            if (newObj == null) { newObj = new NumberLibrary.PlayerCharacterProperties(); }
            newObj.invSize = invSize;
            newObj.hotbarSize = hotbarSize;
            newObj.energy = energy;
            newObj.hotbarSizeModifier = hotbarSizeModifier;
            newObj.invSizeModifier = invSizeModifier;
            newObj.walkSpeedModifier1 = walkSpeedModifier1;
            newObj.walkSpeedModifier2 = walkSpeedModifier2;

            loaded = newObj;
            isLoaded = true;
        }
    }
}
