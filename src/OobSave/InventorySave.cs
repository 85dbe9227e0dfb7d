/*
 * Converts the player and inventory state into flat serializable records and back. Each _Save
 * class copies plain fields from its live counterpart, turns asset references into strings with
 * GetRef and nested saveable objects into ints, then passes itself to SaveThis with its own list
 * from SD(). The returned int is stored as the source's savedIndex. Load reverses this: it fills
 * the object passed in, or a new one, resolving the ints against the same lists through SM(), then
 * sets loaded and isLoaded so a repeated call returns at once. InventoryManager_Save points to
 * containers, which point to cells, and also to photo, mail, effect and properties records.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OobSave
{
    /// <summary>
    /// Record for one inventory cell: the item asset kept as the string GetRef returns, and the
    /// amount copied as is.
    /// </summary>
    [System.Serializable]
    public class InventoryCell_Save : SaveyDavey
    {
        //references
        public string template;//CollectableItem
        //primatives
        public int amt;
        /// <summary>
        /// source must be an InventoryCell; any other type makes the as-cast yield null, and the
        /// first field read below then throws.
        /// </summary>
        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            if (source.isSaved) { return; }
            var _source = source as InventoryCell;
            template = GetRef(_source.template);
            amt = _source.amt;
            // The int SaveThis returns for listOfInventoryCell is kept on the live cell as
            // savedIndex; container records refer to cells by ints and resolve them against this
            // same list on load.
            _source.savedIndex = sm.SaveThis<InventoryCell_Save>(SD().listOfInventoryCell, this);
            sm.LogSavedFile(source);
        }
        /// <summary>
        /// With d null a new InventoryCell is built, otherwise d is filled in place. The template
        /// string goes back through LoadRef and is cast to CollectableItem, so a reference that
        /// resolves to a different type throws InvalidCastException here.
        /// </summary>
        public override void Load(SaveableClass d = null)
        {
            if (isLoaded) { return; }
            var newObj = d as InventoryCell;
            if (newObj == null) { newObj = new InventoryCell(); }
            newObj.template = (CollectableItem)LoadRef(template);
            newObj.amt = amt;
            // Both flags are set only after every field is filled, so a later call returns early
            // and leaves the object in loaded untouched.
            loaded = newObj;
            isLoaded = true;
        }
    }
    /// <summary>
    /// Record for an InventoryContainer whose cells are kept as an int array.
    /// </summary>
    [System.Serializable]
    public class InventoryContainer_Save : SaveyDavey
    {
        //refList
        public int[] itms;//InventoryCell
        //prim
        public bool isPlayerInventory;
        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            if (source.isSaved) { return; }
            var _source = source as InventoryContainer;
            // The cell list becomes an int array; Load turns it back with GetLoadedObjects_ToList
            // against listOfInventoryCell, the list InventoryCell_Save registers into, so both
            // sides must name the same list.
            itms = sm.GetSavedObjects_FromList<InventoryCell>(_source.itms);
            _source.savedIndex = sm.SaveThis<InventoryContainer_Save>(SD().listOfInventoryContainer, this);
            sm.LogSavedFile(source);
        }
        public override void Load(SaveableClass d = null)
        {
            if (isLoaded) { return; }
            var newObj = d as InventoryContainer;
            if (newObj == null) { newObj = new InventoryContainer(); }
            newObj.itms = SM().GetLoadedObjects_ToList<InventoryCell, InventoryCell_Save>(itms, SD().listOfInventoryCell);
            loaded = newObj;
            isLoaded = true;
        }
    }
    /// <summary>
    /// Record for the InventoryManager component: plain values are copied, asset references become
    /// string arrays, nested saveable objects become ints, and sparklePoints keeps the
    /// InventoryCell object itself.
    /// </summary>
    [System.Serializable]
    public class InventoryManager_Save : SaveyDavey
    {
        public int playerMoveSet;
        //refList
        public int[] photoLibrary;//InventoryManager.PhotoLibraryPhoto
        public int photoGUID;//InventoryManager.PhotoLibraryPhoto
        public int[] photoWall;//InventoryManager.PhotoLibraryPhoto

        //prim
        public bool newFurnitureAlert;
        public bool newClothingAlert;
        public int playerLevel;
        public int playerXP;

        public int selectedItem;
        public int money;
        //referance
        public int playerInventory;//invContainer
        public string[] wornItems;//wearableITem
        public int playerSkinIndex;
        public string hair;//hair
        public string facialHair;//hair
        public int hairColor;
        public int eyebrowColour;
        public int facialHairColour;

        public string[] otugs;//otugItem
        /// <summary>
        /// Holds the numeric value of the Clubhouse enum and is cast back in Load, so renumbering
        /// that enum would change what existing saves load as.
        /// </summary>
        public int playerClub;
        public string[] unlockedRecipes;//craftingRecipe

        //prim
        public float stamina;
        public float currentPlayerEnergy;
        public bool exhausted;
        public int timeSinceSlept;
        public int headSwellDay;
        public int headSwellTime;
        public float headSwellFactor;
        public string playerName;
        public int clubhouseTokenInventory;
        public int wateringCanLevel;
        public int water_fillLevel;
        public bool includeContainers;
        /// <summary>
        /// furnitureInventory, decorInventory, clubhouseTokenInventory and playerInventory are all
        /// ints from sm.GetSaved and are loaded as InventoryContainer entries of
        /// listOfInventoryContainer.
        /// </summary>
        public int furnitureInventory;

        public int decorInventory;
        public string[] clothingInventory;//wearableItem

        public int playerCharacterProperties;//playerCharProperties

        public int[] mail2;//type=mailsave




        //lists
        public string[] depositIDs;
        public int[] deposits;


        public int[] playerEffectSlots;

        /// <summary>
        /// Unlike the other nested objects, this field is not turned into an int through GetSaved;
        /// Load assigns the same InventoryCell reference back.
        /// </summary>
        public InventoryCell sparklePoints;
        public string[] unlockedTrinkets;//trinket

        /// <summary>
        /// The isSaved check and the copying run in separate try blocks. An exception in the first
        /// is only logged and copying goes on, while one during copying skips SaveThis and
        /// LogSavedFile, so the source gets no new savedIndex.
        /// </summary>
        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            try
            {

                if (source.isSaved) { return; }
            }
            catch (System.Exception e) { Debug.LogError("Save error (source): " + e.ToString()); }
            try
            {

                // If source is not an InventoryManager, _source is null and the first field read
                // throws into the outer catch, which logs it and ends Save.
                var _source = source as InventoryManager;
                photoLibrary = sm.GetSavedObjects_FromList<InventoryManager.PhotoLibraryPhoto>(_source.photoLibrary);
                photoGUID = _source.photoGUID;
                photoWall = sm.GetSavedObjects_FromList<InventoryManager.PhotoLibraryPhoto>(_source.photoWall);
                newFurnitureAlert = _source.newFurnitureAlert;
                newClothingAlert = _source.newClothingAlert;
                playerLevel = _source.playerLevel;
                playerXP = _source.playerXP;

                selectedItem = _source.selectedItem;
                money = _source.money;
                playerInventory = sm.GetSaved(_source.playerInventory);
                wornItems = GetRefs_FromList<WearableItem>(_source.wornItems);
                playerSkinIndex = _source.playerSkinIndex;
                hair = GetRef(_source.hair);
                facialHair = GetRef(_source.facialHair);
                hairColor = _source.hairColor;
                eyebrowColour = _source.eyebrowColour;
                facialHairColour = _source.facialHairColour;

                otugs = GetRefs_FromList<OtugItem>(_source.otugs);
                playerClub = (int)_source.playerClub;
                unlockedRecipes = GetRefs_FromList<CraftingRecipe>(_source.unlockedRecipes);

                stamina = _source.stamina;
                currentPlayerEnergy = _source.currentPlayerEnergy;
                exhausted = _source.exhausted;
                timeSinceSlept = _source.timeSinceSlept;
                headSwellDay = _source.headSwellDay;
                headSwellTime = _source.headSwellTime;
                headSwellFactor = _source.headSwellFactor;
                playerName = _source.playerName;
                clubhouseTokenInventory = sm.GetSaved(_source.clubhouseTokenInventory);
                wateringCanLevel = _source.wateringCanLevel;
                water_fillLevel = _source.water_fillLevel;
                includeContainers = _source.includeContainers;
                furnitureInventory = sm.GetSaved(_source.furnitureInventory);

                decorInventory = sm.GetSaved(_source.decorInventory);
                clothingInventory = GetRefs_FromList<WearableItem>(_source.clothingInventory);

                playerCharacterProperties = sm.GetSaved(_source.playerCharacterProperties);

                mail2 = sm.GetSavedObjects_FromList<SentMail>(_source.mail2);


                // ToArray copies the list, so later edits to the live list leave the record
                // unchanged; a null list stays null.
                depositIDs = _source.depositIDs == null ? null : _source.depositIDs.ToArray();
                deposits = sm.GetSavedObjects_FromList<InventoryContainer>(_source.deposits);

                // playerEffectSlots is an array on the live object, so the _FromArray variant is
                // paired with GetLoadedObjects_ToArray in Load.
                playerEffectSlots = sm.GetSavedObjects_FromArray<HarvestedItem.PlayerEffect>(_source.playerEffectSlots);
                sparklePoints = _source.sparklePoints;
                unlockedTrinkets = GetRefs_FromList<CollectableItem>(_source.unlockedTrinkets);

                // Reached only when every field above copied without throwing.
                try
                {
                    _source.savedIndex = sm.SaveThis<InventoryManager_Save>(SD().listOfInventoryManager, this);
                    sm.LogSavedFile(source);
                }
                catch (System.Exception e) { Debug.LogError("Save error (end): " + e.ToString()); }
            }
            catch (System.Exception e) { Debug.LogError("Save error: " + e.ToString()); }
        }
        /// <summary>
        /// Field copying sits in an inner try logged as (2) that does not stop the next block, so
        /// loaded, isLoaded and OnLoad still run with whatever fields were set before the
        /// exception.
        /// </summary>
        public override void Load(SaveableClass d = null)
        {
            if (isLoaded) { return; }
            try
            {

                var newObj = d as InventoryManager;
                // Without a target object, a new empty GameObject is created to carry the
                // InventoryManager component.
                if (newObj == null) { newObj = new GameObject().AddComponent<InventoryManager>(); }
                var m = SM();
                var data = SD();
                try
                {
                    newObj.photoLibrary = m.GetLoadedObjects_ToList<InventoryManager.PhotoLibraryPhoto, InventoryManagerPhotoLibraryPhoto_Save>(photoLibrary, data.listOfInventoryManagerPhotoLibraryPhoto);
                    newObj.photoGUID = photoGUID;
                    newObj.photoWall = m.GetLoadedObjects_ToList<InventoryManager.PhotoLibraryPhoto, InventoryManagerPhotoLibraryPhoto_Save>(photoWall, data.listOfInventoryManagerPhotoLibraryPhoto);
                    newObj.newFurnitureAlert = newFurnitureAlert;
                    newObj.newClothingAlert = newClothingAlert;
                    newObj.playerLevel = playerLevel;
                    newObj.playerXP = playerXP;

                    newObj.selectedItem = selectedItem;
                    newObj.money = money;
                    newObj.playerInventory = m.GetLoadedObject<InventoryContainer, InventoryContainer_Save>(playerInventory, data.listOfInventoryContainer);
                    newObj.wornItems = LoadRefs_ToList<WearableItem>(wornItems);
                    newObj.playerSkinIndex = playerSkinIndex;
                    newObj.hair = (HairMeshItem)LoadRef(hair);
                    newObj.facialHair = (HairMeshItem)LoadRef(facialHair);
                    newObj.hairColor = hairColor;
                    newObj.eyebrowColour = eyebrowColour;
                    newObj.facialHairColour = facialHairColour;

                    newObj.otugs = LoadRefs_ToList<OtugItem>(otugs);
                    newObj.playerClub = (Clubhouse)playerClub;
                    newObj.unlockedRecipes = LoadRefs_ToList<CraftingRecipe>(unlockedRecipes);

                    newObj.stamina = stamina;
                    newObj.currentPlayerEnergy = currentPlayerEnergy;
                    newObj.exhausted = exhausted;
                    newObj.timeSinceSlept = timeSinceSlept;
                    newObj.headSwellDay = headSwellDay;
                    newObj.headSwellTime = headSwellTime;
                    newObj.headSwellFactor = headSwellFactor;
                    newObj.playerName = playerName;
                    newObj.clubhouseTokenInventory = m.GetLoadedObject<InventoryContainer, InventoryContainer_Save>(clubhouseTokenInventory, data.listOfInventoryContainer); ;
                    newObj.wateringCanLevel = wateringCanLevel;
                    newObj.water_fillLevel = water_fillLevel;
                    newObj.includeContainers = includeContainers;
                    newObj.furnitureInventory = m.GetLoadedObject<InventoryContainer, InventoryContainer_Save>(furnitureInventory, data.listOfInventoryContainer);

                    newObj.decorInventory = m.GetLoadedObject<InventoryContainer, InventoryContainer_Save>(decorInventory, data.listOfInventoryContainer);
                    newObj.clothingInventory = LoadRefs_ToList<WearableItem>(clothingInventory);

                    newObj.playerCharacterProperties = m.GetLoadedObject<NumberLibrary.PlayerCharacterProperties, NumberLibraryPlayerCharacterProperties_Save>(playerCharacterProperties, data.listOfNumberLibraryPlayerCharacterProperties);

                    newObj.mail2 = m.GetLoadedObjects_ToList<SentMail, SentMail_Save>(mail2, data.listOfSentMail);

                    // Only a non-null saved array replaces depositIDs; with null, the target keeps
                    // the value it already had. For example, two stored IDs become a new
                    // List<string> holding those two in the same order.
                    if (depositIDs != null)
                    {
                        newObj.depositIDs = new List<string>();
                        for (int i = 0; i < depositIDs.Length; i++)
                        {
                            newObj.depositIDs.Add(depositIDs[i]);
                        }
                    }
                    newObj.deposits = m.GetLoadedObjects_ToList<InventoryContainer, InventoryContainer_Save>(deposits, data.listOfInventoryContainer);

                    newObj.playerEffectSlots = m.GetLoadedObjects_ToArray<HarvestedItem.PlayerEffect, HarvestedItemPlayerEffect_Save>(playerEffectSlots, data.listOfHarvestedItemPlayerEffect);
                    newObj.sparklePoints = sparklePoints;
                    newObj.unlockedTrinkets = LoadRefs_ToList<CollectableItem>(unlockedTrinkets);
                }
                catch (System.Exception e) { Debug.LogError("Load error (2): " + e.ToString()); }
                try
                {
                    loaded = newObj;
                    isLoaded = true;
                    // OnLoad runs only after the object is stored in loaded and isLoaded is true;
                    // an exception from it is logged as (3) and the object stays marked loaded.
                    newObj.OnLoad();
                }
                catch (System.Exception e) { Debug.LogError("Load error (3): " + e.ToString()); }
            }
            catch (System.Exception e) { Debug.LogError("Load error (1): " + e.ToString()); }
        }
    }
    /// <summary>
    /// Record for one photo entry, holding only plain values, with the same layered try blocks and
    /// logging as InventoryManager_Save.
    /// </summary>
    [System.Serializable]
    public class InventoryManagerPhotoLibraryPhoto_Save : SaveyDavey
    {
        //prim
        public string photoUUID;
        public bool baked;
        public string savedFileFormat;
        public int isNotLegacy;
        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            try
            {
                if (source.isSaved) { return; }
            }
            catch (System.Exception e) { Debug.LogError("Save error (source): " + e.ToString()); }
            try
            {

                var _source = source as InventoryManager.PhotoLibraryPhoto;
                photoUUID = _source.photoUUID;
                baked = _source.baked;
                savedFileFormat = _source.savedFileFormat;
                isNotLegacy = _source.isNotLegacy;

                try
                {

                    _source.savedIndex = sm.SaveThis<InventoryManagerPhotoLibraryPhoto_Save>(SD().listOfInventoryManagerPhotoLibraryPhoto, this);
                    sm.LogSavedFile(source);
                }
                catch (System.Exception e) { Debug.LogError("Save error (end): " + e.ToString()); }
            }
            catch (System.Exception e) { Debug.LogError("Save error: " + e.ToString()); }
        }
        /// <summary>
        /// A failure while copying is logged as (2), but the entry is still stored in loaded,
        /// marked loaded and given OnLoad.
        /// </summary>
        public override void Load(SaveableClass d = null)
        {
            if (isLoaded) { return; }
            try
            {

                var newObj = d as InventoryManager.PhotoLibraryPhoto;
                if (newObj == null) { newObj = new InventoryManager.PhotoLibraryPhoto(); }//InventoryManager.PhotoLibraryPhoto
                var m = SM();
                var data = SD();
                try
                {
                    newObj.photoUUID = photoUUID;
                    newObj.baked = baked;
                    newObj.savedFileFormat = savedFileFormat;
                    newObj.isNotLegacy = isNotLegacy;
                }
                catch (System.Exception e) { Debug.LogError("Load error (2): " + e.ToString()); }
                try
                {
                    loaded = newObj;
                    isLoaded = true;
                    newObj.OnLoad();
                }
                catch (System.Exception e) { Debug.LogError("Load error (3): " + e.ToString()); }
            }
            catch (System.Exception e) { Debug.LogError("Load error (1): " + e.ToString()); }
        }
    }
}
