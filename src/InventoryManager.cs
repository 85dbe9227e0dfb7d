/*
 * Keeps the player's saved state on one singleton: inventories, worn clothing, appearance, energy,
 * stamina, food effects, money, mail and photos. Other code reaches it through
 * ManagerSingleton<InventoryManager>.I() or the static PlayerInv. Items arrive through
 * PlayerInventoryGetItem and the SendTo methods, which create their containers on first use.
 * WearItem and UnWearItem keep wornItems, the character's meshes, texture, move mode and the
 * inventory size in step. Update runs stamina and the sleepy darkener every frame, and Tick
 * advances food effects and clamps energy on whole ticks only. Each photo is three image files
 * written through chained save callbacks, reloaded in OnLoad, with paths and formats chosen by the
 * nested PhotoLibraryPhoto.
 */
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using OobSave;
using LaundryBear;
using LaundryBear.PlatformServices;
using Stats;
using Patoots;

/// <summary>
/// stores anything related to the player that is saveworthy
/// </summary>
public class InventoryManager : ManagerSingleton<InventoryManager>, SaveableClass
{
    //book
    public List<PhotoLibraryPhoto> photoLibrary;
    /// <summary>
    /// Counter for photo identifiers; no method in this class reads or changes it, and SavePhoto
    /// takes its uuid from the caller instead.
    /// </summary>
    public int photoGUID;
    /// <summary>
    /// Subset of photoLibrary entries shown on the wall; DeletePhoto and GetAll check it for null,
    /// so it may be absent.
    /// </summary>
    public List<PhotoLibraryPhoto> photoWall;

    public bool newFurnitureAlert = false;
    public bool newClothingAlert = false;

    public int PlayerLevel
    {
        // Maps a stored 0 to level 1, so the starting value of playerLevel reads as level 1; other
        // stored values pass through unchanged.
        get { return (playerLevel == 0) ? 1 : playerLevel; }
        // Writing 0 stores 1, so once set through this property the field never holds 0 again; a
        // direct write to playerLevel can still store 0.
        set { playerLevel = (value == 0) ? 1 : value; }
    }
    public int playerLevel = 0;//...used...amusingly
    public int playerXP = 0;
    public int selectedItem = 0;

    public float stamina = 100;

    public int money;
    public float currentPlayerEnergy = 700f;
    public string playerName = "";
    public InventoryContainer playerInventory;
    public List<WearableItem> wornItems;

    public int playerSkinIndex;//...used!
    public HairMeshItem hair;
    public HairMeshItem facialHair;

    public int hairColor;
    public int eyebrowColour;
    public int facialHairColour;

    public List<OtugItem> otugs;
    public Clubhouse playerClub;
    /// <summary>
    /// Adds the trinket to unlockedTrinkets and creates the list on first use; a trinket added
    /// twice appears twice, because Contains is not checked.
    /// </summary>
    internal void UnlockTrinket(CollectableItem trinket)
    {
        if(unlockedTrinkets == null)
        {
            unlockedTrinkets = new List<CollectableItem>();
        }
        unlockedTrinkets.Add(trinket);
    }

    public List<CraftingRecipe> unlockedRecipes;

    Material playerCharacterMaterial;
    Texture2D playerCharacterTexture;

    public bool exhausted;

    public int timeSinceSlept;

    //swelled head///
    public int headSwellDay;
    public int headSwellTime;
    public float headSwellFactor;

    /// <summary>
    /// Region argument passed to the profanity check in PlayerName; the cast value is used as it
    /// stands.
    /// </summary>
    private const Region _region = (Region)1;

    public string PlayerName
    {
        get {
            //used to be cleaned in player creator.normalize playername
            //but this way allows for a dirty name to be put on a save
            if(ServiceLocator.TryGetService(out IProfanityService service))
            {
                string clean;
                // Only the returned count is used; the cleaned text in clean is discarded, so any
                // hit swaps in the whole placeholder instead of a filtered name.
                var hasProfanity = service.CleanProfanity(_region, playerName, out clean);
                if (hasProfanity > 0)
                {
                    return TextObject.unacceptable;
                }
            }

            // Reached when no profanity service is registered or the check finds nothing, so
            // without the service the raw name is always shown.
            return playerName;
        }
        set { playerName = value; }
    }

    void Awake()
    {
        // Registers this component as the singleton instance;
        // ManagerSingleton<InventoryManager>.I() calls elsewhere depend on it having run.
        SingletonBehaviour();
    }

    public NumberLibrary.PlayerCharacterProperties playerCharacterProperties;
    /// <summary>
    /// Mail the player has been sent, in the order added; it is null until SendMail or a load fills
    /// it.
    /// </summary>
    public List<SentMail> mail2;

    public void SendMail(SentMail toSend)
    {
        if(mail2 == null)
        {
            mail2 = new List<SentMail>();
        }
        mail2.Add(toSend);
    }
    /// <summary>
    /// Rebuilds mail2 without every entry whose template is hanker; the filter looks at the
    /// template only, and the order of the kept mail is preserved.
    /// </summary>
    public void RemoveAnyUnreadHankerMail()
    {
        if (mail2 == null)
        {
            return;
        }
        List<SentMail> newMail = new List<SentMail>();
        for(int i = 0; i < mail2.Count; i++)
        {
            if(mail2[i].template == SentMail.MailMessageTemplate.hanker)
            {
                //don't add to new list. delete it
            } else
            {
                //keep it
                newMail.Add(mail2[i]);

            }
        }
        // Replaces the list reference instead of removing entries in place, so code that kept the
        // old list reference still sees the removed mail.
        mail2 = newMail;
    }

    public InventoryContainer furnitureInventory;
    public InventoryContainer decorInventory;
    public List<WearableItem> clothingInventory;

    /// <summary>
    /// The container is created before the null check, so a call with a null item still leaves an
    /// empty furniture inventory behind.
    /// </summary>
    public void SendToFurnitureInventory(CollectableItem itm, int amt)
    {
        if(furnitureInventory == null)
        {
            furnitureInventory = new InventoryContainer();
        }
        if (itm == null)
        {
            return;
        }
        // The false flag is passed the same way by every SendTo method in this class, unlike the
        // true that PlayerInventoryGetItem passes for player pickups.
        furnitureInventory.Add(itm, amt, false);
    }
    public void SendToDecorInventory(CollectableItem itm, int amt)
    {
        if (decorInventory == null)
        {
            decorInventory = new InventoryContainer();
        }
        if (itm == null)
        {
            return;
        }
        decorInventory.Add(itm, amt, false);
    }

    /// <summary>
    /// Otugs are kept as one list entry per unit, so amt 3 appends the same item three times;
    /// ConsumeOtug later removes them one at a time.
    /// </summary>
    public void SendToOtugInventory(CollectableItem itm, int amt)
    {
        if(otugs == null)
        {
            otugs = new List<OtugItem>();
        }
        for(int i = 0; i < amt; i++)
        {
            // The 'as' cast yields null for items that are not OtugItem, and that null is appended
            // like any other entry.
            otugs.Add(itm as OtugItem);
        }
    }

    public InventoryContainer clubhouseTokenInventory;
    public int wateringCanLevel;
    public int water_fillLevel;
    public bool includeContainers;

    /// <summary>
    /// Unlike the furniture and decor variants, this has no null-item guard before Add.
    /// </summary>
    public void SendToTokenInventory(CollectableItem itm, int amt)
    {
        if (clubhouseTokenInventory == null)
        {
            clubhouseTokenInventory = new InventoryContainer();
        }
        clubhouseTokenInventory.Add(itm, amt, false);
    }

    //a regular inventory that will persist...semi...longlyish...
    public List<string> depositIDs;
    /// <summary>
    /// Parallel to depositIDs: the container at index i belongs to the ID at index i, so both lists
    /// must grow and shrink together or lookups return the wrong container.
    /// </summary>
    public List<InventoryContainer> deposits;
    public InventoryContainer GetDeposit(string depositID)
    {
        if(depositIDs == null)
        {
            depositIDs = new List<string>();
        }
        if(deposits == null)
        {
            deposits = new List<InventoryContainer>();
        }
        // Example: with depositIDs ["a"], asking for "b" gives -1, so "b" and a new empty
        // container are appended at index 1, and the second IndexOf finds 1.
        int currentIndex = depositIDs.IndexOf(depositID);
        if(currentIndex == -1)
        {
            //make new one
            depositIDs.Add(depositID);
            deposits.Add(new InventoryContainer());
        }
        currentIndex = depositIDs.IndexOf(depositID);
        return deposits[currentIndex];
    }

    /// <summary>
    /// One slot per ItemConsumeEffect value, indexed by the enum's int value; an empty slot is null
    /// or reports IsNull.
    /// </summary>
    public HarvestedItem.PlayerEffect[] playerEffectSlots;

    /// <summary>
    /// Records ownership of a wearable; the list holds each item at most once.
    /// </summary>
    public void SendToClothingInventory(CollectableItem itm)
    {
        if (clothingInventory == null)
        {
            clothingInventory = new List<WearableItem>();
        }
        // The direct cast throws InvalidCastException for a non-wearable item, whereas the 'as'
        // cast below would only give null.
        if (clothingInventory.Contains((WearableItem)(itm)))
        {
            // Returns before RefreshInventorySize, so a duplicate changes nothing.
            return;
        }
        clothingInventory.Add(itm as WearableItem);
        // Inventory size depends on the largest backpack in clothingInventory (see
        // GetInventorySize), so a newly owned backpack can change it.
        RefreshInventorySize();
    }

    /// <summary>
    /// Returns the current water amount, not the wateringCanLevel field.
    /// </summary>
    public int GetWateringCanLevel()
    {
        return water_fillLevel;
    }
    public void FillCan(WateringCanItem itm)
    {
        // Filling always sets the level to the can's full Capacity; it does not add to what is
        // already there.
        int newAmt = itm.Capacity;
        ManagerSingleton<Statistics>.I().LogAction(ActionType.wateringCanFilled, 1);
        int oldWaterLevel = water_fillLevel;
        water_fillLevel =  Mathf.RoundToInt(newAmt);
        // The UI gets the new level, a display time of 2.5, the previous level and the capacity,
        // so it can animate from old to new.
        UIManager.I().GetPanel<UI_FarmingIndicators>().ShowWaterLevelOnWateringCan(water_fillLevel, 2.5f, oldWaterLevel, newAmt);
    }
    public void DepleteCan(WateringCanItem itm, int amount)
    {
        int max = itm.Capacity;
        int oldWaterLevel = water_fillLevel;
        // Subtracts the amount with no lower bound here; callers must check the level themselves
        // if it must not go below zero.
        water_fillLevel -= amount;
        UIManager.I().GetPanel<UI_FarmingIndicators>().ShowWaterLevelOnWateringCan(water_fillLevel, 1.5f, oldWaterLevel, max);
    }
    public void EatThis(HarvestedItem itm)
    {
        // Only positive energy values are applied, so a food with zero or negative energy leaves
        // energy unchanged.
        if (itm.PlayerEnergyInc > 0)
        {
            SetEnergyByDelta(itm.PlayerEnergyInc);
        }
        if (itm.additionalConsumeEffect != HarvestedItem.ItemConsumeEffect.none)
        {
            SlotFoodItem(itm);
        }
        // Consumed runs last, after the energy and effect have been read from the item.
        itm.Consumed();
    }

    /// <summary>
    /// Adds energyDelta to the current energy and passes the total to SetEnergy, which clamps it.
    /// Example: 650 + 100 with a maximum of 700 stores 700.
    /// </summary>
    public void SetEnergyByDelta(float energyDelta, bool affectedBySleepy = true)
    {
        float targetEnergy = currentPlayerEnergy + energyDelta;
        SetEnergy(targetEnergy, affectedBySleepy);
    }

    public void SetEnergy(float energy, bool affectedBySleepy = true)
    {
        // With energy depletion toggled off, every change is ignored, gains as well as losses;
        // Tick then refills energy to the cap instead.
        if (!SystemToggle.Get().energyDeplete)
        {
            return;
        }
        currentPlayerEnergy = energy;
        if (currentPlayerEnergy < 0)
        {
            currentPlayerEnergy = 0;
        }
        // The upper bound comes from NumberLibrary and may be lowered by sleepiness when
        // affectedBySleepy is true; passing false lets energy reach the larger unaffected size.
        if (currentPlayerEnergy >= NumberLibrary.PlayerEnergySize(affectedBySleepy))
        {
            currentPlayerEnergy = NumberLibrary.PlayerEnergySize(affectedBySleepy);
        }
    }

    /// <summary>
    /// Advances the time since sleep by one and then pulls energy down to the sleep-affected
    /// maximum, since that maximum can shrink as timeSinceSlept grows.
    /// </summary>
    public void EnergyTick()
    {
        timeSinceSlept++;

        if (currentPlayerEnergy >= NumberLibrary.PlayerEnergySize(true))
        {
            currentPlayerEnergy = NumberLibrary.PlayerEnergySize(true);
        }
    }

    public void SlotFoodItem(HarvestedItem itm)
    {
        SlotEffect(itm.additionalConsumeEffect, itm.additionalConsumeDuration, itm.additionalConsumeValue);
    }

    /// <summary>
    /// Puts an effect in the slot for its enum value, replacing any effect already there, so eating
    /// the same effect twice resets its duration instead of stacking.
    /// </summary>
    public void SlotEffect(HarvestedItem.ItemConsumeEffect effect, int duration, float val)
    {
        // The slot array is sized to the number of enum names and resized on every call, so it
        // keeps up when new effect values are added. This relies on the enum values running 0, 1,
        // 2 and so on, since they are used as indices.
        int slotsSize = System.Enum.GetNames(typeof(HarvestedItem.ItemConsumeEffect)).Length;
        playerEffectSlots = HelperMonkey.ResizeArray(playerEffectSlots, slotsSize);
        HarvestedItem.PlayerEffect toInsert = new HarvestedItem.PlayerEffect();
        toInsert.duration = duration;
        toInsert.value = val;
        toInsert.isNotNull = true;
        playerEffectSlots[(int)effect] = toInsert;


        // A run-speed boost also clears the groggy slot, so the two never remain active together
        // after this call.
        if (effect == HarvestedItem.ItemConsumeEffect.incRunSpeed)
        {
            playerEffectSlots[(int)HarvestedItem.ItemConsumeEffect.groggy] = null;
        }
    }

    /// <summary>
    /// Returns the cached material as is, which may still be null; unlike
    /// GetPlayerCharacterMaterial it creates nothing and rebuilds no texture.
    /// </summary>
    public Material GetPlayerMaterialReal()
    {
        return playerCharacterMaterial;
    }
    /// <summary>
    /// Creates a per-player copy of the library character material on first use, then rebuilds the
    /// skin and clothing texture on every call.
    /// </summary>
    public Material GetPlayerCharacterMaterial()
    {
        if (playerCharacterMaterial == null)
        {
            playerCharacterMaterial = Instantiate(ItemLibrary.Get().characterMaterial);
        }
        GetPlayerCharacterTexture();
        return playerCharacterMaterial;
    }

    /// <summary>
    /// Allocates the texture once, at the undressed texture's size, as RGBA32 with no mipmaps, then
    /// repaints it on every call so it shows the current skin and clothing.
    /// </summary>
    public Texture2D GetPlayerCharacterTexture()
    {
        if (playerCharacterTexture == null)
        {
            Texture2D undressed = PlayerCreator.GetUndressedTexture();
            playerCharacterTexture = new Texture2D(undressed.width, undressed.height, TextureFormat.RGBA32, false);
        }
        PlayerCreator.RefreshSkinAndTextures(playerCharacterTexture);//this can happen first or last, doesn't matter. since clothes just overwrite the skin pixels (transparent)
        return playerCharacterTexture;
    }

    public int savedIndex { get; set; }
    public bool isSaved { get; set; }
    public bool isImportantInstance { get { return true; } }

    /// <summary>
    /// Serialisation is left to InventoryManager_Save; this class only hands itself over.
    /// </summary>
    public void Save(NewSaveManager saveManager)
    {
        new InventoryManager_Save().Save(saveManager, this);
    }

    /// <summary>
    /// Starts three async deletions and acts only on the result of the full-size file. The
    /// thumbnail and adjusted deletions ignore their results.
    /// </summary>
    internal void DeletePhoto(PhotoLibraryPhoto photo)
    {
        // delete the images
        // remove from 2 lists
        Action<bool> nextStep = success =>
        {
            // If deleting the full image reports failure, the photo stays in both lists and the UI
            // is not refreshed.
            if (success)
            {
                photoLibrary.Remove(photo);
                if(photoWall != null)
                    photoWall.Remove(photo);
                UI_PhotoLibrary.RefreshIfInstanced();
            }
        };

        var service = ServiceLocator.GetService<ServiceManager>();
        // Passing the photo lets Path choose the legacy or the newer folder that the file was
        // saved in.
        service.DeleteFileAsync(PhotoLibraryPhoto.Path(photo.photoUUID, "_thumb", photo.fileFormat, photo), wasThere => { });
        service.DeleteFileAsync(PhotoLibraryPhoto.Path(photo.photoUUID, "_adj", photo.fileFormat, photo), wasThere => { });
        service.DeleteFileAsync(PhotoLibraryPhoto.Path(photo.photoUUID, "_full", photo.fileFormat, photo), nextStep);
    }

    /// <summary>
    /// Adds the library entry at once, with a copy of the thumbnail, then writes the files one
    /// after another: full, then thumbnail, then the adjusted image if one was given.
    /// </summary>
    internal void SavePhoto(Texture2D photo, Texture2D downloadablePhoto_pcOnly, Texture2D photoThumb, string uuid)
    {
        string fileFormat = PhotoLibraryPhoto.FormatForThisPlatform();
        if(photoLibrary == null)
        {
            photoLibrary = new List<PhotoLibraryPhoto>();
        }

        // The format is fixed here and stored on the entry, so later loads use the same extension
        // even if the platform default were to differ.
        photoLibrary.Add(new PhotoLibraryPhoto(uuid, Instantiate(photoThumb), fileFormat));

        /*
         * 1. "_full"
         * 2. "_thumb"
         * 3. "_adj"
         */
        Action writeAdjustmentPhoto = null;
        // With no adjusted texture this action stays null, and null becomes the thumbnail write's
        // completion callback, so the chain ends after the thumbnail.
        if(downloadablePhoto_pcOnly != null)
            writeAdjustmentPhoto = () => {
                NewSaveManager.WriteFile_Image(PhotoLibraryPhoto.Path(uuid, "_adj", fileFormat, null), Encode(downloadablePhoto_pcOnly), null);
            };

        Action writeThumbPhoto = () =>
        {

            NewSaveManager.WriteFile_Image(PhotoLibraryPhoto.Path(uuid, "_thumb", fileFormat, null), Encode(photoThumb), writeAdjustmentPhoto);
        };

        // Passing null as the existing photo makes Path use the non-legacy folder, matching the
        // isNotLegacy value the new entry gets in its constructor.
        NewSaveManager.WriteFile_Image(PhotoLibraryPhoto.Path(uuid, "_full", fileFormat, null), Encode(photo), writeThumbPhoto);
    }

    /// <summary>
    /// Encodes with the same per-platform format that SavePhoto uses for the file extension, so the
    /// bytes match the name they are written under.
    /// </summary>
    private byte[] Encode(Texture2D img)
    {
        switch (PhotoLibraryPhoto.FormatForThisPlatform())
        {
            case "jpg":
                return img.EncodeToJPG();
            case "png":
                return img.EncodeToPNG();
        }
        // Any other format string logs an error and falls back to PNG.
        Debug.LogError("no format?");
        return img.EncodeToPNG();
    }

    /// <summary>
    /// static call wrapper for instance method can be useful here
    /// </summary>
    public static void PlayerInventoryGetItem(CollectableItem item, bool allowJunkGet = true, int variationIfApplicable = 0, int quantity = 1)
    {
        // Runtime items skip the junk-get screen and are always added directly.
        if(item is RuntimeItem)
        {
            allowJunkGet = false;
        }
        // The item is matched by its asset name, not by type; gummies get their own notification
        // and are added even on a first pickup.
        if (item.name == "GummiesItem")
        {
            HelperMonkey.I().GummiesGet_Player();
            PlayerInv().Add(item, quantity, true);
            return;
        }
        // Goes straight into the inventory when the player has owned this item before, junk-get is
        // off, or the debug flag is set; variationIfApplicable is only passed to the notification.
        if (Statistics.I().PlayerHasOwnedThis(item) || (!allowJunkGet) || DebugGUI.neverJunkGet)
        {
            HelperMonkey.I().NewItemGet_Player(item, variationIfApplicable);
            PlayerInv().Add(item, quantity, true);
        } else
        {
            // A first-time pickup becomes a one-entry item reward with the full quantity; this
            // branch never calls PlayerInv().Add itself and leaves that to the junk-get panel.
            Reward clothingReward = new Reward();
            clothingReward.rewardType = Reward.RewardType.item;
            clothingReward.quantity = quantity;

            clothingReward.item = item;
            UIManager.I().GetPanel<UI_JunkGet_Simple>().Go(new Reward[] { clothingReward }, NPCName.nobody, false, true);
        }
    }

    /// <summary>
    /// Post-load repair: separates the decor inventory from the player inventory and starts async
    /// thumbnail loads for photos that are not baked.
    /// </summary>
    public void OnLoad()
    {
        // Reference comparison: if both fields point to the same container, decor gets a fresh
        // empty one so that changes to one no longer show in the other.
        if(decorInventory == playerInventory)
        {
            decorInventory = new InventoryContainer();
        }
        if(photoLibrary != null)
        {
            foreach(PhotoLibraryPhoto photo in photoLibrary)
            {
                // Baked photos take their thumbnails from UnlockLibrary through Thumb(), so they
                // have no file to load.
                if (photo.baked)
                    continue;

                var path = PhotoLibraryPhoto.Path(photo.photoUUID, "_thumb", photo.fileFormat, photo);

                ManagerSingleton<NewSaveManager>.I().LoadFile_Generic(path, contents =>
                {
                    // The starting size is a placeholder; Unity's LoadImage resizes the texture to
                    // the decoded image.
                    Texture2D newImg = new Texture2D(720, 800);
                    newImg.LoadImage(contents);
                    photo.thumb = newImg;
                }, () =>
                {
                    // A missing thumbnail file shows an error tip, and that photo's thumb is not
                    // set.
                    UIManager.I().GetPanel<UI_ErrorTip>().Init(UI_ErrorTip.fileDoesntExist.ToString());
                });
            }
        }
    }

    /// <summary>
    /// static call wrapper for instance method can be useful here
    /// </summary>
    public static void PlayerInventoryGetItems(OobletsItem[] items, bool junkGet)
    {
        // Throws on an empty array. Without junk-get, only the first element is announced and at
        // most one unit of it is added; the rest of the array is used only by the junk-get panel.
        OobletsItem firstItem = items[0];
        if (!junkGet)
        {
            HelperMonkey.I().NewItemGet_Player(firstItem, 0);
            // Non-collectable items are announced but nothing is added to the inventory.
            if(firstItem is CollectableItem coll)
                PlayerInv().Add(coll, 1, true);
        } else
        {
            UIManager.I().GetPanel<UI_JunkGet_Simple>().Go(items, true);
        }
    }

    /// <summary>
    /// value will be 1 if item has no special effect
    /// </summary>
    public float GetFoodEffectMultiplier(HarvestedItem.ItemConsumeEffect slot)
    {
        // Turns the effect's value into a multiplier, treating it as a percentage change. Example:
        // value 25 gives 1.25, and -50 gives 0.5.
        HarvestedItem.PlayerEffect itm = HelperMonkey.SafeFetch((int)slot, playerEffectSlots);
        if (itm == null || itm.IsNull())
        {
            // An empty slot leaves the stat unchanged, so callers can always multiply by the
            // result.
            return 1;
        }
        return (playerEffectSlots[(int)slot].value * 1f * 0.01f) + 1;
    }

    /// <summary>
    /// Called from Update once per frame. It clears exhaustion once stamina has recovered enough
    /// and regenerates stamina only while the player is not sprinting.
    /// </summary>
    void Stamina(bool sprinting)
    {
        if (stamina <= 0)
        {
            stamina = 0;
        }
        // Exhaustion ends once stamina reaches a third of the energy cap. Example: with a cap of
        // 300, stamina must be at least 99.9. Nothing here sets exhausted to true.
        if (exhausted && stamina >= NumberLibrary.PlayerCharacterProperties.EnergyCap() * 0.333f)
        {
            exhausted = false;
        }
        if (!sprinting)
        {
            // Scaling by Time.deltaTime makes regeneration a rate per second, independent of frame
            // rate.
            SetStaminaByDelta(NumberLibrary.Get().staminaRepletionRate * Time.deltaTime);
        }
    }

    public void SetStaminaByDelta(float staminaDelta)
    {
        float targetStamina = stamina + staminaDelta;
        SetStamina(targetStamina);
    }

    public void SetStamina(float targetStamina)
    {
        // The cap is the player's current energy (see StaminaCap), so stamina can never exceed
        // energy. Example: with energy 200, a target of 250 stores 200, and with energy 0 stamina
        // is held at 0.
        stamina = Mathf.Clamp(targetStamina, 0, StaminaCap());
    }


    /// <summary>
    /// Returns a random partial recipe that is not unlocked yet, or null when every one is
    /// unlocked.
    /// </summary>
    public CraftingRecipe GetUnlearnedPartialRecipe()
    {
        List<CraftingRecipe> uncheckedRecipes = HelperMonkey.ArrayToList(ItemLibrary.Get().partialRecipes);
        // Shuffling before the scan makes the first unlocked-false match a random pick instead of
        // always the earliest in the library.
        HelperMonkey.RandomizeList(uncheckedRecipes);
        for (int i = 0; i < uncheckedRecipes.Count; i++)
        {
            if (uncheckedRecipes[i].IsUnlocked() == false)
            {
                return uncheckedRecipes[i];
            }
        }
        return null;

    }

    float StaminaCap()
    {
        return currentPlayerEnergy;
    }

    void Update()
    {
        Stamina(Player.playerIsSprinting);

        // Energy as a fraction of the sleep-affected maximum; the multiplications by 1f keep the
        // division in floating point.
        float energyPercentage = (currentPlayerEnergy * 1f) / (NumberLibrary.PlayerEnergySize(true) * 1f);
        float sleepyValueStart = 0.1f;
        float value = 0;
        // The darkener only appears below 10% energy and deepens as energy falls. Example: energy
        // 35 of 700 gives 0.05, so the value is 0.05 / 0.1 = 0.5; at 0 energy it is 0.
        if (energyPercentage < sleepyValueStart)
        {
            //set value at sleepy percentage
            value = energyPercentage / sleepyValueStart;
            UI_SleepyDarkener.Get().SetValue(value);

        }
        else
        {
            UI_SleepyDarkener.CloseIfInstanced();
        }



        // A held-item refresh deferred by RefreshHeldItem while the game state was not normal runs
        // here once the state is normal again; the flag is cleared first so it runs once.
        if (itmNeedsRefreshing && ServiceSingleton<GameManager>.I().currentState == GameManager.GameState.normal)
        {
            itmNeedsRefreshing = false;
            Refresh();
            // Reselecting the current slot re-runs RefreshHeldItem and its other hotbar side
            // effects, now that the player can show the tool.
            SelectHotbarItem(selectedItem);
        }
    }

    /// <summary>
    /// Set by RefreshHeldItem when it cannot update the pose yet; read and cleared in Update.
    /// </summary>
    bool itmNeedsRefreshing;


    public void Tick(bool wholeTick)
    {
        // Partial ticks are ignored, so food durations and energy clamping advance only on whole
        // ticks.
        if (!wholeTick)
        {
            return;
        }

        // Food effects advance before the passing-out check, so their durations keep counting down
        // while the player passes out.
        FoodEffectsTick();
        //energy

        if (passingOut)
        {
            UI_SleepyDarkener.CloseIfInstanced();
            return;
        }

        if (currentPlayerEnergy > NumberLibrary.PlayerCharacterProperties.EnergyCap())
        {
            currentPlayerEnergy = NumberLibrary.PlayerCharacterProperties.EnergyCap();
        }
        // With depletion toggled off, energy is refilled to the cap on every whole tick, because
        // SetEnergy ignores changes in that mode.
        if (!SystemToggle.Get().energyDeplete)
        {
            currentPlayerEnergy = NumberLibrary.PlayerCharacterProperties.EnergyCap();
        }
        if (currentPlayerEnergy < 0)
        {
            currentPlayerEnergy = 0;
        }
    }

    /// <summary>
    /// New-game setup: copies the scenario's starting character properties, applies a visual preset
    /// if one is set, sizes the inventory and adds one of each starter item.
    /// </summary>
    public void FirstEverDay()
    {
        playerCharacterProperties = StartingScenario.Get().defaultPlayerCharacterProperties.Copy();
        // A preset index of -1 means no preset, and the default appearance is kept.
        if (StartingScenario.Get().playerPreset != -1)
        {
            PlayerCreator.AssignPreset(ItemLibrary.Get().playerVisPresets[StartingScenario.Get().playerPreset], false);
        }
        //inventory size
        RefreshInventorySize();
        for (int i = 0; i < StartingScenario.Get().starterItems.Length; i++)
        {
            PlayerInv().Add(StartingScenario.Get().starterItems[i], 1, false);
        }

    }
    /// <summary>
    /// Static, so it is shared across instances and can be set without an instance; Tick reads it
    /// to suspend energy handling.
    /// </summary>
    public static bool passingOut;
    /// <summary>
    /// Advances only the four listed effect slots; other effects placed by SlotEffect are not
    /// counted down here.
    /// </summary>
    public void FoodEffectsTick()
    {
        if (playerEffectSlots == null || playerEffectSlots.Length == 0)
        {
            return;
        }
        TickSlot(HarvestedItem.ItemConsumeEffect.decEnergyDrain);
        TickSlot(HarvestedItem.ItemConsumeEffect.incSprintDuration);
        TickSlot(HarvestedItem.ItemConsumeEffect.incRunSpeed);
        TickSlot(HarvestedItem.ItemConsumeEffect.groggy);

    }

    /// <summary>
    /// Decrements one slot by a tick and empties it when its duration runs out. Example: duration 1
    /// becomes 0 and the slot is cleared on that tick; an effect slotted with 0 is cleared on its
    /// first tick.
    /// </summary>
    void TickSlot(HarvestedItem.ItemConsumeEffect slot)
    {
        HarvestedItem.PlayerEffect itm = HelperMonkey.SafeFetch((int)slot, playerEffectSlots);
        if (itm == null || itm.IsNull())
        {
            return;//avoiding error messages
        }
        itm.duration--;
        if ((itm.duration <= 0))
        {
            playerEffectSlots[(int)slot] = null;
            // The HUD is told only when an effect expires, not on each decrement.
            UIManager.I().GetPanel<UI_GameHUD>().EffectsChanged();
        }
    }


    public bool PlayerHasEnergy(float amt)
    {
        // Having exactly amt counts as enough, because only a strictly smaller value fails.
        if (currentPlayerEnergy < amt)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Static entry point for the player's container; it creates the container on first use, so
    /// callers never see null.
    /// </summary>
    public static InventoryContainer PlayerInv()
    {
        if (ManagerSingleton<InventoryManager>.I().playerInventory == null)
        {
            ManagerSingleton<InventoryManager>.I().playerInventory = new InventoryContainer();
        }
        return ManagerSingleton<InventoryManager>.I().playerInventory;
    }

    public string SelectedItemName()
    {
        // Assumes that playerInventory exists and that selectedItem is a valid index;
        // SelectedHotbarItem is the checked alternative.
        return playerInventory.itms[selectedItem].template.name;
    }
    /// <summary>
    /// Swaps template and amount between two cells, then refreshes the UI and inventory size.
    /// </summary>
    public void TransferContents(InventoryCell a, InventoryCell b)
    {
        var a_template = a.template;
        var a_amt = a.amt;

        a.template = b.template;
        a.amt = b.amt;

        b.template = a_template;
        b.amt = a_amt;

        Refresh();
    }
    /// <summary>
    /// Raised after a wear has fully completed, including the swap-out of any item in the same
    /// slot.
    /// </summary>
    public event Action<WearableItem> OnItemWear;
    /// <summary>
    /// this bool method will check with event can wear item in case they're trying to unwear another thing
    /// </summary>
    /// <param name="itm"></param>
    /// <param name="fromInventory"></param>
    /// <returns></returns>
    public bool WearItem(WearableItem itm, bool fromInventory = true)
    {
        // All veto checks come before any change, so when the call returns false nothing has been
        // consumed or moved.
        if (wornItems == null)
        {
            wornItems = new List<WearableItem>();
        }
        // Only one item per wearable type is worn; an item already in that slot is swapped out
        // below.
        WearableItem oldItm = GetWornItemInSlot(itm.wearableProperties.wearableType);
        if (oldItm != null)
        {
            // CanUnwearItem is a multicast event with a bool result; with several subscribers C#
            // returns only the last handler's answer.
            if (CanUnwearItem != null)
            {
                if (!CanUnwearItem(oldItm))
                {
                    return false;
                }
            }
        }
        if (fromInventory)
        {
            // When wearing from the inventory, one unit is taken from the cell that holds the
            // item; with fromInventory false, as the debug and random-clothing paths use, nothing
            // is consumed.
            playerInventory.GetCellContainingItem(itm).ConsumeOne();
        }

        if (oldItm != null)
        {
            // The displaced item goes back into the player inventory before its wear effects are
            // undone.
            playerInventory.Add(oldItm);
            wornItems.Remove(oldItm);//actually not sure if this is right, should be ConsumeOne?

            // Undoes the displaced item's movement and height changes, so the new item's settings
            // below start from the defaults.
            if (oldItm.wearableProperties.moveMode != MoveMode.DEFAULT)
            {
                Player.instance.PA().SetMoveMode(MoveMode.DEFAULT);
            }
            if (oldItm.wearableProperties.UseVerticalOffset())
            {
                Player.instance.SetHeightOffsetForWornItem(0);
            }
            PlayerCreator.RemoveWearableMeshes(oldItm);
            oldItm.wearableProperties.OnUnWear();
            if (OnItemUnwear != null)
            {
                OnItemUnwear(oldItm);
            }
        }
        wornItems.Add(itm);
        // Resized after the new item is in wornItems, so a newly worn backpack's size is counted.
        RefreshInventorySize();

        // Only clothing, or items flagged addTextureRegardless, paint onto the character texture,
        // so other wearables skip the texture rebuild.
        if (itm.IsClothing() || itm.wearableProperties.addTextureRegardless)
        {
            GetPlayerCharacterTexture();
        }
        if (itm.wearableProperties.wearableType == WearableType.hat)
        {
            //refresh hair + any additional effects that may be granted by wearing a hat
            PlayerCreator.RefreshHairAndHats();
        }
        if (itm.wearableProperties.moveMode != MoveMode.DEFAULT)
        {
            Player.instance.PA().SetMoveMode(itm.wearableProperties.moveMode);
        }
        if (itm.wearableProperties.UseVerticalOffset())
        {
            Player.instance.SetHeightOffsetForWornItem(itm.wearableProperties.verticalOffset);
        }

        // Meshes are attached before the joint modifiers are refreshed and before OnWear runs, so
        // both see the item in place.
        PlayerCreator.AttachWearableMeshes(itm);
        PlayerCharacterClothingAction.RefreshJointModifiers();
        itm.wearableProperties.OnWear();

        if (OnItemWear != null)
        {
            OnItemWear(itm);
        }
        return true;
    }

    /// <summary>
    /// removes the first otug that teaches the given move
    /// </summary>
    /// <param name="move"></param>
    public void ConsumeOtug(BattleMove_New move)
    {
        if (otugs == null)
        {
            Debug.LogError("trying to remove otug that doesnt exist");
            return;
        }
        int idx = -1;
        for(int i =0; i < otugs.Count; i++)
        {
            // Matches with ==, and only the first otug that teaches the move is removed.
            if(otugs[i].move == move)
            {
                idx = i;
                break;
            }
        }
        if (idx == -1)
        {
            Debug.LogError("trying to remove otug that doesnt exist");
            return;
        }
        otugs.RemoveAt(idx);
    }

    public event Action<WearableItem> OnItemUnwear;
    public delegate bool CanUnwearItemCallback(WearableItem itm);
    public event CanUnwearItemCallback CanUnwearItem;
    /// <summary>
    /// Checks run in order: room for a backpack's contents, then the CanUnwearItem veto; either
    /// failure leaves the item worn.
    /// </summary>
    public void UnWearItem(WearableItem itm)
    {
        if (wornItems == null)
        {
            Debug.LogWarning("something has gone wrong..");
            return;
        }
        if (!CanRemoveBackpack(itm))
        {
            UIManager.I().GetPanel<UI_ErrorTip>().Init(UI_ErrorTip.pocketsFull.ToString());
            return;
        }

        if (CanUnwearItem != null)
        {
            if (!CanUnwearItem(itm))
            {
                return;
            }
        }

        // The item leaves wornItems but is not added to playerInventory here; clothingInventory
        // still records that it is owned.
        wornItems.Remove(itm);
        // Resized before the visual cleanup; CanRemoveBackpack has already checked that the shrink
        // fits.
        RefreshInventorySize();
        if (itm.IsClothing() || itm.wearableProperties.addTextureRegardless)
        {
            GetPlayerCharacterTexture();
        }
        if (itm.wearableProperties.wearableType == WearableType.hat)
        {
            //refresh hair, probably cut
            PlayerCreator.RefreshHairAndHats();
        }
        if (itm.wearableProperties.moveMode != MoveMode.DEFAULT)
        {
            Player.instance.PA().SetMoveMode(MoveMode.DEFAULT);
        }
        if (itm.wearableProperties.UseVerticalOffset())
        {
            Player.instance.SetHeightOffsetForWornItem(0);
        }
        PlayerCreator.RemoveWearableMeshes(itm);
        PlayerCharacterClothingAction.RefreshJointModifiers();
        itm.wearableProperties.OnUnWear();

        if (OnItemUnwear != null)
        {
            OnItemUnwear(itm);
        }

    }

    /// <summary>
    /// For a backpack this compares empty cells with the largest owned backpack, which GetInventorySize counts
    /// while any backpack is worn. If that size is unknown (-1), the check always passes. Other
    /// wearables are compared with their own increase.
    /// </summary>
    public bool CanRemoveBackpack(WearableItem itm)
    {
        if (itm.wearableProperties.increasesInventorySize == 0)
        {
            //can add however.
            return true;
        }
        else
        {
            //removing it, will it overcap?
            if (PlayerInv().NumberOfEmptyCells() >= (itm.IsBackpack() ? GetLargestBackpackSize() : itm.wearableProperties.increasesInventorySize))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Checks whether replacing oldItem with newItem still fits the current contents. Example: size
    /// 20, old +8, new +4 gives 16, so at least 4 empty cells are needed; if the new size is not
    /// smaller, it always passes.
    /// </summary>
    public bool CanSwapBackpack(WearableItem oldItem, WearableItem newItem)
    {
        int currentsize = GetInventorySize();
        int outcome = currentsize - oldItem.wearableProperties.increasesInventorySize + newItem.wearableProperties.increasesInventorySize;
        if (outcome >= currentsize)
        {
            return true;
        }
        int currentFree = PlayerInv().NumberOfEmptyCells();
        int whatWillTakeUp = (currentsize - outcome);
        if (currentFree >= whatWillTakeUp)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the first worn item of the given type and skips null entries; null when nothing is
    /// worn there or wornItems is null.
    /// </summary>
    public WearableItem GetWornItemInSlot(WearableType t)
    {
        if (wornItems == null)
        {
            return null;
        }
        for (int i = 0; i < wornItems.Count; i++)
        {
            if (wornItems[i] != null && wornItems[i].wearableProperties.wearableType == t)
            {
                return wornItems[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Resizes the player container to the size computed from base capacity and worn items.
    /// </summary>
    public void RefreshInventorySize()
    {
        PlayerInv().SetSizeTo(GetInventorySize());
    }

    /// <summary>
    /// True when the container has more cells than the computed size allows, for example right
    /// after a size-raising item is removed.
    /// </summary>
    public bool OverCapacity()
    {
        return PlayerInv().GetSize() > GetInventorySize();
    }

    /// <summary>
    /// Base size plus each worn non-backpack's increase, plus the largest owned backpack's size
    /// once if any backpack is worn. Example: base 10, a hat +2 and a worn backpack while owning +6
    /// and +12 backpacks gives 24.
    /// </summary>
    public int GetInventorySize()
    {
        int returnVal = NumberLibrary.PlayerCharacterProperties.InventorySize();
        bool wearingBackpack = false;
        for (int i = 0; i < ((wornItems == null) ? 0 : wornItems.Count); i++)
        {
            if (wornItems[i] == null)
            {
                continue;
            }
            if (wornItems[i].IsBackpack())
            {
                wearingBackpack = true;
            }
            else
            {
                returnVal += wornItems[i].wearableProperties.increasesInventorySize;
            }
        }
        // The size comes from the best backpack in clothingInventory, not the worn one, so owning
        // a bigger backpack raises capacity while any backpack is worn.
        if (wearingBackpack)
        {
            returnVal += GetLargestBackpackSize();
        }
        return returnVal;

    }

    /// <summary>
    /// equals -1 if QuestLibrary.servicesAndGameRunning = false
    /// </summary>
    public static int GetLargestBackpackSize()
    {
        if(QuestLibrary.servicesAndGameRunning == false)
        {
            //-1 means 'unknown'
            return -1;
        }
        int largest = 0;
        // Checked after the services check, so -1 takes precedence over 0 when neither is
        // available.
        if(ManagerSingleton<InventoryManager>.I().clothingInventory == null)
        {
            return 0;
        }
        foreach (WearableItem itm in ManagerSingleton<InventoryManager>.I().clothingInventory)
        {
            if(itm == null)
            {
                continue;
            }
            if (itm.IsBackpack())
            {
                if (itm.wearableProperties.increasesInventorySize > largest)
                {
                    largest = itm.wearableProperties.increasesInventorySize;
                }
            }
        }
        return largest;
    }
    /// <summary>
    /// First backpack in wornItems, or null when none is worn; it does not check wornItems for null
    /// first.
    /// </summary>
    public WearableItem WornBackpack()
    {
        foreach (WearableItem itm in wornItems)
        {
            if (itm.IsBackpack())
            {
                return itm;
            }
        }
        return null;
    }

    /// <summary>
    /// The plop sound plays for every currency, whether or not anything is deducted.
    /// </summary>
    public void DepleteMoney(int amount, PurchaseHook.Currency currency = PurchaseHook.Currency.gummies)
    {
        AudioManager.I().PlayPlop();
        switch (currency)
        {
            case PurchaseHook.Currency.gummies:
                // Gummies come from the money field with no lower bound here; callers are expected
                // to check affordability.
                money -= amount;
                break;
            //Frunbun, Mimpin, Peaksnub, Mossprout
            case PurchaseHook.Currency.frunbunsToken:
            case PurchaseHook.Currency.mimpinsToken:
            case PurchaseHook.Currency.peaksnubsToken:
            case PurchaseHook.Currency.mossproutsToken:
                if (clubhouseTokenInventory != null)
                {
                    // Club tokens are taken from the token container in one call; if that
                    // container has never been created, nothing is deducted.
                    clubhouseTokenInventory.GetCellContainingItem(ItemLibrary.Get().CurrencyToToken(currency)).ConsumeAmt(amount);
                }
                break;
            case PurchaseHook.Currency.gember:
            case PurchaseHook.Currency.candies:
            case PurchaseHook.Currency.arcadeTickets:
            case PurchaseHook.Currency.baubles:
                // These currencies are items in the player inventory and are taken one unit per
                // loop, so amount 3 makes three ConsumeOne calls; each call looks up the holding
                // cell again.
                for (int i = 0; i < amount; i++)
                {
                    PlayerInv().GetCellContainingItem(ItemLibrary.Get().CurrencyToToken(currency)).ConsumeOne();
                }
                break;
        }
    }
    /// <summary>
    /// Adds to money and logs the full amount to statistics as money earned.
    /// </summary>
    public void RecieveMoney(int amount)
    {
        money += amount;
        ManagerSingleton<Statistics>.I().LogAction(ActionType.moneyEarned, amount);
    }

    /// <summary>
    /// Last text typed in the debug amount field, kept so the number is parsed only when the text
    /// changes.
    /// </summary>
    string mCachedInvAmt = "1";
    /// <summary>
    /// Draws the debug panel for the given mode: 0 shows the action buttons and any other value
    /// shows the item spawner list.
    /// </summary>
    public static void Static_DebugGUI(int mode)
    {
        if (InventoryManager.HasInstance == false)
        {
            GUILayout.Box("no instance of this class exists yet");
            return;
        }

        if(mode == 0)
        {
            ManagerSingleton<InventoryManager>.instance.Instance_DebugGUI();
        } else
        {
            ManagerSingleton<InventoryManager>.instance.Instance_DebugGUI2();
        }

    }

    /// <summary>
    /// Formats money with the gummy's quantified name. Example: money 12 gives "12 " followed by
    /// the name QuantifiedName returns for 12.
    /// </summary>
    internal string quantifiedMoneyAsString => $"{money.ToString()} {ItemLibrary.Get().gummy.QuantifiedName(money)}";

    string filter = "";
    int invAmt = 1;

    /// <summary>
    /// Display names in the same order as FullItemLibrary items; index i of this list is used to
    /// spawn items[i], so both must keep matching order.
    /// </summary>
    List<string> cachedDisplayNames;

    bool filterByTag = false;
    public int scroll;


    public InventoryCell sparklePoints;
    public List<CollectableItem> unlockedTrinkets;

    /// <summary>
    /// Debug item spawner: a filterable, scrollable column of buttons that add invAmt of the
    /// clicked library item to the player inventory.
    /// </summary>
    public void Instance_DebugGUI2()
    {
        // Built once; an empty list is also rebuilt, which covers a library that had no items on
        // the first call.
        if (cachedDisplayNames == null || cachedDisplayNames.Count == 0)
        {
            cachedDisplayNames = new List<string>();
            for (int i = 0; i < FullItemLibrary.Get().items.Length; i++)
            {
                cachedDisplayNames.Add(FullItemLibrary.Get().items[i].DisplayName(false));
            }
        }
        filterByTag = GUILayout.Toggle(filterByTag, "filter by tag");
        GUILayout.BeginHorizontal();
        GUILayout.Label("Amt:");
        string mInvAmt = GUILayout.TextField(mCachedInvAmt, 50);
        GUILayout.EndHorizontal();
        if (mInvAmt != mCachedInvAmt)
        {
            // A failed parse sets invAmt to 0, so clicks then add zero items until a valid number
            // is typed.
            int.TryParse(mInvAmt, out invAmt);
            mCachedInvAmt = mInvAmt;
        }

        GUILayout.BeginHorizontal();
        GUILayout.Label("Item:");
        filter = GUILayout.TextField(filter, 50);
        GUILayout.EndHorizontal();


        InputController ic;
        Rewired.Player player;
        InputController.GetInputObjects(out ic, out player);
        // Only full-step input of +1 or -1 moves the list.
        float scrollInput = player.GetAxisRaw(RewiredConsts.Action.Scroll);
        // Compared with exact equality, so only a full-step axis value of +1 or -1 moves the list.
        if (scrollInput == 1)
        {
            scroll++;
        }
        if (scrollInput == -1)
        {
            scroll--;
        }

        int j = 0;

        for (int i = 0; i < cachedDisplayNames.Count; i++)
        {
            bool matchesFilter = false;
            if (!filterByTag)
            {
                if (filter == "")
                {
                    matchesFilter = true;
                }

                // Display names are lower-cased before matching, while the filter text is used as
                // typed.
                if (cachedDisplayNames[i].ToLower().Contains(filter))
                {
                    matchesFilter = true;
                }
            }
            else
            {
                if (filter == "")
                {
                    matchesFilter = true;
                }
                // In tag mode an item matches when any of its tags, as lower-cased text, contains
                // the filter.
                for (int t = 0; t < FullItemLibrary.Get().items[i].tags.Length; t++)
                {
                    if (FullItemLibrary.Get().items[i].tags[t].ToString().ToLower().Contains(filter))
                    {
                        matchesFilter = true;
                    }
                }
            }
            if (matchesFilter)
            {

                // Row positions start at 270 and step 20 per visible row, shifted 20 per scroll
                // step. Example: the third match (j = 2) at scroll -1 is drawn at y 270 + 40 - 20
                // = 290.
                float calc = 270 + ((float)j * 20) + (scroll * 20);
                float calc_high = calc;
                // Rows past 1080 are skipped without advancing j; rows scrolled above the top are
                // still drawn.
                if (calc_high > 1080f)
                {
                    continue;
                }

                j++;


                if (GUI.Button(new Rect(0, calc_high, 300, 20), cachedDisplayNames[i]))
                {
                    PlayerInv().Add(FullItemLibrary.Get().items[i], invAmt, false);
                }

            }
        }
    }

    /// <summary>
    /// Debug actions for tools, level, clothing, furniture and skin; each button acts on the frame
    /// it is clicked.
    /// </summary>
    public void Instance_DebugGUI()
    {
        if (GUILayout.Button("fill can"))
        {
            FillCan(FullItemLibrary.Get().GetItem("WateringCan") as WateringCanItem);
        }
        if (GUILayout.Button("player level++ cur level: " + PlayerLevel.ToString()))
        {
            PlayerLevel++;
        }

        if (GUILayout.Button("all clothing"))
        {
            AddAllClothing();
        }
        if (GUILayout.Button("empty inventory"))
        {
            EmptyInventory();
        }
        if (GUILayout.Button("curated clothing"))
        {
            CuratedClothing();
        }
        if (GUILayout.Button("all furniture"))
        {
            AllFurniture();
        }
        Instance_DebugGUI_RandomClothing();
        if (GUILayout.Button("farming equipment"))
        {
            FarmingEquipment();
        }
        if (GUILayout.Button("placeable items"))
        {
            PlaceableItem();
        }
        if (GUILayout.Button("ooblet accessories"))
        {
            OobletAccessories();
        }
        if (GUILayout.Button("playerSkinIndex++"))
        {
            playerSkinIndex++;
        }
        if (GUILayout.Button("playerSKinIndex--"))
        {
            playerSkinIndex--;
        }

        // One button per allowed skin colour; choosing one also sets the matching eyebrow colour,
        // so skin and eyebrows change together.
        for (int i = 0; i < ItemLibrary.Get().playerCreator_possibleSkinColours.Length; i++)
        {
            if (GUILayout.Button("SKIN COLOR " + i.ToString()))
            {
                int c = ItemLibrary.Get().playerCreator_possibleSkinColours[i];
                ManagerSingleton<InventoryManager>.I().playerSkinIndex = c;
                ManagerSingleton<InventoryManager>.I().eyebrowColour = ItemLibrary.Get().playerSkins[c].matchingEyebrow;
                PlayerCreator.SkinColorChanged();
                PlayerCreator.EyebrowColorChanged();
            }
        }
        GUILayout.Label("playerSkinIndex: " + playerSkinIndex.ToString());
    }

    public void Instance_DebugGUI_RandomClothing()
    {
        if (GUILayout.Button("randomize current clothing"))
        {
            RandomClothing();
        }
        if (GUILayout.Button("random hair"))
        {
            RandomHair();
        }
    }

    public bool sillyArms;
    public bool babbify;
    public OobletsTime sillyArmsUntil;
    public OobletsTime babbifyUntil;

    /// <summary>
    /// Turns on the silly-arms state until the given number of game minutes from now, then
    /// refreshes the joints so it shows at once.
    /// </summary>
    public void GoSilly(int lengthInGameMinutes)
    {
        ManagerSingleton<InventoryManager>.I().sillyArms = true;
        ManagerSingleton<InventoryManager>.I().sillyArmsUntil = OobletsTime.OffsetFromNow(lengthInGameMinutes);
        PlayerCharacterClothingAction.RefreshJointModifiers();
    }
    /// <summary>
    /// Picks a random hair and colour and redraws the hair; the 200-try guard depends on
    /// timesTried, which this body never passes on.
    /// </summary>
    void RandomHair(int timesTried = 0)
    {
        if(timesTried > 200)
        {
            Debug.LogError("can't try anymore");
            return;
        }
        hair = (HairMeshItem)(FullItemLibrary.Get().GetRandomHairItem(true));
        hairColor = FullItemLibrary.Get().GetRandomHairColor().colour;
        PlayerCreator.worldInstance.UpdateHair();
    }

    /// <summary>
    /// Adds two of every item whose exact type is PlaceableItem, skipping subclasses and anything
    /// tagged legacyItem.
    /// </summary>
    void PlaceableItem()
    {
        for (int i = 0; i < FullItemLibrary.Get().items.Length; i++)
        {
            if (FullItemLibrary.Get().items[i].GetType() == typeof(PlaceableItem))
            {
                if (FullItemLibrary.Get().items[i].IsTaggedAs(ItemTag.legacyItem))
                {
                    continue;
                }
                playerInventory.Add(FullItemLibrary.Get().items[i], 2, false);
            }
        }
    }

    void OobletAccessories()
    {
        for (int i = 0; i < FullItemLibrary.Get().items.Length; i++)
        {
            // Exact type match, so subclasses of OobletAccessory are not added.
            if (FullItemLibrary.Get().items[i].GetType() == typeof(OobletAccessory))
            {
                playerInventory.Add(FullItemLibrary.Get().items[i], 10, false);
            }
        }
    }

    void FarmingEquipment()
    {
        playerInventory.Add(FullItemLibrary.Get().GetItem("fermentationMachine"), 10, false);
        playerInventory.Add(FullItemLibrary.Get().GetItem("sprinkler_1x3"), 10, false);
        playerInventory.Add(FullItemLibrary.Get().GetItem("sprinkler_3x3"), 10, false);
        playerInventory.Add(FullItemLibrary.Get().GetItem("sprinkler_5x5"), 10, false);
    }

    /// <summary>
    /// Strips everything worn, empties the inventory and then adds the curated wearable set.
    /// </summary>
    void CuratedClothing()
    {
        // A copy is taken because UnWearItem removes from wornItems, and stepping through that
        // list while it shrinks would skip entries.
        List<WearableItem> dupe = new List<WearableItem>();
        for (int i =0; i < ManagerSingleton<InventoryManager>.I().wornItems.Count; i++)
        {
            dupe.Add(ManagerSingleton<InventoryManager>.I().wornItems[i]);
        }
        for (int i = 0; i < dupe.Count; i++)
        {
            ManagerSingleton<InventoryManager>.I().UnWearItem(dupe[i]);
        }

        EmptyInventory();
        for (int i = 0; i < ItemLibrary.Get().stuffForWearables.Length; i++)
        {
            ManagerSingleton<InventoryManager>.I().playerInventory.Add(ItemLibrary.Get().stuffForWearables[i]);
        }
    }


    void AllFurniture()
    {
        CollectableItem[] others = FullItemLibrary.Get().items;
        for (int i = 0; i < others.Length; i++)
        {
            // The 'is' test includes subclasses of PlaceableItem, unlike the exact type check in
            // the PlaceableItem method.
            if (others[i] is PlaceableItem)
            {
                playerInventory.Add(others[i]);
                continue;
            }
        }
    }

    /// <summary>
    /// Runs as a coroutine so that each unwear and wear happens on its own frame.
    /// </summary>
    void RandomClothing()
    {
        StartCoroutine(StaggerRandomClothing());
    }

    System.Collections.IEnumerator StaggerRandomClothing()
    {
        // Copied first for the same reason as in CuratedClothing: UnWearItem changes wornItems
        // during the loop.
        List<WearableItem> dupe = new List<WearableItem>();
        for (int i = 0; i < wornItems.Count; i++)
        {
            dupe.Add(wornItems[i]);
        }
        for (int i = 0; i < dupe.Count; i++)
        {
            UnWearItem(dupe[i]);
            yield return null;
        }
        // Random.Range with int bounds excludes the upper bound, so each of these checks passes
        // one time in three; otherwise a shirt, trousers and shoes are worn separately.
        if (UnityEngine.Random.Range(0, 3) == 0)
        {
            WearItem(FullItemLibrary.Get().GetRandomClothingItem(FullItemLibrary.ClothingTypes.outfit), false);
            yield return null;
        }
        else
        {
            WearItem(FullItemLibrary.Get().GetRandomClothingItem(FullItemLibrary.ClothingTypes.shirt), false);
            yield return null;
            WearItem(FullItemLibrary.Get().GetRandomClothingItem(FullItemLibrary.ClothingTypes.pants), false);
            yield return null;
            WearItem(FullItemLibrary.Get().GetRandomClothingItem(FullItemLibrary.ClothingTypes.shoes), false);
            yield return null;
        }
        if (UnityEngine.Random.Range(0, 3) == 0)
        {
            WearItem(FullItemLibrary.Get().GetRandomClothingItem(FullItemLibrary.ClothingTypes.backpack), false);
            yield return null;
        }
        if (UnityEngine.Random.Range(0, 3) == 0)
        {
            WearItem(FullItemLibrary.Get().GetRandomClothingItem(FullItemLibrary.ClothingTypes.accessory), false);
            yield return null;
        }


        hair = (HairMeshItem)(FullItemLibrary.Get().GetRandomHairItem(true));
        // Facial hair is given one time in eight, and otherwise removed.
        if (UnityEngine.Random.Range(0, 8) == 0)
        {
            facialHair = (HairMeshItem)(FullItemLibrary.Get().GetRandomHairItem(false));
        }
        else
        {
            facialHair = null;
        }

        hairColor = FullItemLibrary.Get().GetRandomHairColor().colour;
        // Facial hair always takes the new hair colour.
        facialHairColour = hairColor;
        PlayerCreator.worldInstance.UpdateHair();
    }

    /// <summary>
    /// Makes sure the item is recorded as owned, then wears it without taking anything from the
    /// inventory.
    /// </summary>
    void GetAndWearItem(WearableItem itm)
    {
        if (clothingInventory == null)
        {
            clothingInventory = new List<WearableItem>();
        }
        if (!clothingInventory.Contains(itm))
        {
            clothingInventory.Add(itm);
        }
        WearItem(itm, false);
    }
    /// <summary>
    /// Empties each non-empty cell; the cells stay, so the inventory size is unchanged.
    /// </summary>
    public void EmptyInventory()
    {
        for (int i = 0; i < playerInventory.itms.Count; i++)
        {
            if (playerInventory.itms[i].IsEmpty() == false)
            {
                playerInventory.itms[i].FullyDeplete();
            }
        }
    }
    public void AddAllClothing()
    {
        for (int i = 0; i < FullItemLibrary.Get().items.Length; i++)
        {
            // Exact type match, so only plain WearableItem entries are added and subclasses are
            // skipped.
            if (FullItemLibrary.Get().items[i].GetType() == typeof(WearableItem))
            {
                playerInventory.Add(FullItemLibrary.Get().items[i], 1, false);
            }
        }
    }

    /// <summary>
    /// check if the item in your hotbar is placeable in the world (has renderers and placeableItem prefab)
    /// </summary>
    public bool SelectedHotbarItemIsPlaceable()
    {
        return SelectedHotbarItem() != null && SelectedHotbarItem().IsPlaceable();
    }
    /// <summary>
    /// get the item in your hotbar that is currently selected.
    ///
    /// </summary>
    /// <returns></returns>
    public InventoryCell SelectedHotbarItem()
    {
        if (playerInventory == null || playerInventory.itms == null)
        {
            return null;
        }
        // A selection past the end of the container gives null instead of throwing, which can
        // happen after the inventory shrinks.
        if (selectedItem >= playerInventory.itms.Count)
        {
            return null;
        }
        return playerInventory.itms[selectedItem];
    }

    /// <summary>
    /// select a slot in the hotbar, plus or minus
    /// </summary>
    public void HotbarItemIncrement(int byAmt)
    {
        /// start with given item
        int hotbarSize = NumberLibrary.PlayerCharacterProperties.HotbarSize();
        // Clamps to the hotbar ends instead of wrapping. Example: with 8 slots, slot 7 plus 1
        // stays 7, and slot 0 minus 1 stays 0.
        int targetSlot = selectedItem + byAmt;
        if(targetSlot < 0)
        {
            //prevent out of bounce/
            targetSlot = 0;
        }
        if(targetSlot > (hotbarSize - 1)) {
            //clamp to the last slot
            targetSlot = hotbarSize - 1;
        }
        SelectHotbarItem(targetSlot);
    }

    public void SelectHotbarItem(int i)
    {
        int hotbarSize = NumberLibrary.PlayerCharacterProperties.HotbarSize();
        // Indices outside the hotbar are ignored, with no sound and no selection change.
        if (HelperMonkey.OutOfRange(i, length: hotbarSize))
        {
            return;
        }
        // Moving to a higher slot plays the up sound; a lower or identical slot plays the down
        // sound.
        if (selectedItem < i)
        {
            AudioManager.I().Play2D(AudioLibrary.Get().hotbarUp);
        }
        else
        {
            AudioManager.I().Play2D(AudioLibrary.Get().hotbarDown);
        }
        selectedItem = i;
        Refresh();
        UI_HotBar.BounceCellIfInstanced(i);
        InventoryCell cell = SelectedHotbarItem();

        //you just selected....
        RefreshHeldItem(cell);
        UI_TooltipHUD.interactableChangedRecently = true;
        FarmingCursor.HotbarItemChanged();
    }

    /// <summary>
    /// Updates the tool shown in the player's hand and the hold pose for the given cell, deferring
    /// the update until the game state is normal.
    /// </summary>
    public void RefreshHeldItem(InventoryCell item)
    {
        HoldableItemProperties itmHeld = null;
        // -1 is passed as the pose when the cell is empty or not holdable.
        int idxHeld = -1;
        if (item != null && item.IsHoldable())
        {
            itmHeld = item.template.Holdable;
            idxHeld = itmHeld.holdPoseIndex;
        }
        //refresh pose
        if (!Player.HasInstance || Player.instance.invisible)
        {
            // With no player, or an invisible one, the update is dropped rather than deferred.
            return;
        }
        if (ServiceSingleton<GameManager>.I().currentState != GameManager.GameState.normal)
        {
            // Update picks this flag up and reselects the hotbar item once the state returns to
            // normal.
            itmNeedsRefreshing = true;
            return;
        }
        if (itmHeld == null)
        {
            Player.instance.GetComponentInChildren<ToolJoint>().HideTool();
        }
        else
        {
            Player.instance.GetComponentInChildren<ToolJoint>().ShowTool();
        }
        Player.instance.AnimatorHoldPose(idxHeld);
    }

    public HoldableItemProperties GetCurrentHoldableItemProperties()
    {
        var inventoryCell = SelectedHotbarItem();
        if (inventoryCell != null && inventoryCell.IsHoldable())
        {
            return inventoryCell.template.Holdable;
        }

        return null;
    }

    /// <summary>
    /// Redraws each open inventory-related panel and re-applies the computed inventory size.
    /// </summary>
    public void Refresh()
    {

        UI_Inventory.RefreshIfInstanced();
        UI_HotBar.RefreshIfInstanced();
        UI_NewContainer.RefreshIfInstanced();
        RefreshInventorySize();
    }

    public void DropItem(InventoryCell c)
    {
        // Template and amount are read before the cell is depleted, so the spawn and the report
        // use the dropped values.
        CollectableItem itm = c.template;
        int quantity = c.amt;
        // Pickups spawn half a unit in front of the player; the last argument is passed to
        // ItemExplosion_New as given.
        PickupSpawner.I().ItemExplosion_New(itm, quantity, Player.instance.transform.position + (Player.instance.transform.forward * 0.5f), 3f);

        c.FullyDeplete();

        Debug.Log(itm.idWithoutLetters);
        ManagerSingleton<PatootManager>.I().ActionOcurred(PatootAction.droppedItem, quantity, itm.idWithoutLetters);
    }

    /// <summary>
    /// Removes the cell's contents outright, with no pickup spawned and no drop reported.
    /// </summary>
    public void DeleteItem(InventoryCell c)
    {
        c.FullyDeplete();
    }



    /// <summary>
    /// One saved photo record: its UUID, whether it is baked, its file format and which folder its
    /// files live in.
    /// </summary>
    [System.Serializable]
    public class PhotoLibraryPhoto : SaveableClass
    {
        public string photoUUID;
        public Texture2D thumb;
        public bool baked;
        public string savedFileFormat;
        /// <summary>
        /// 1 means the files are in the per-game folder; any other value, including the default 0
        /// that a record without this field gets, means the legacy photos folder.
        /// </summary>
        public int isNotLegacy;
        public static bool LegacyFolder(PhotoLibraryPhoto phot)
        {
            if (phot == null)
            {
                // A null photo counts as non-legacy, which is how new files, saved before a record
                // exists, get the per-game path.
                return false;
            }
            return phot.isNotLegacy != 1;
        }
        public string fileFormat
        {
            get {
                if (string.IsNullOrEmpty(savedFileFormat))
                {
                    // Records without a stored format are treated as PNG.
                    return "png";
                }
                return savedFileFormat;
            }
        }

        public bool IsNull()
        {
            return string.IsNullOrEmpty(photoUUID);
        }

        /// <summary>
        /// Builds a file path from uuid, suffix and extension. Example: uuid "abc", suffix "_thumb"
        /// and "png" end in "abc_thumb.png", under "/photos/" for legacy records or under the game
        /// name and "/p/" otherwise.
        /// </summary>
        public static string Path(string uuid, string suffix, string fileFrmt, PhotoLibraryPhoto existingPhotoIfApplicable)
        {
            if (LegacyFolder(existingPhotoIfApplicable))
            {
                return NewSaveManager.FOLDER_SAVEDATA + "/photos/" + uuid + suffix + "." + fileFrmt;
            }
            else
            {
                string gameName = MetaManager.I().gameName;
                return NewSaveManager.FOLDER_SAVEDATA + "/" + gameName + "/p/" + uuid + suffix + "." + fileFrmt;
            }
        }
        /// <summary>
        /// none and two other build types give "png"; the Switch and xboxOne types, and any type
        /// not listed, give "jpg".
        /// </summary>
        public static string FormatForThisPlatform()
        {
            switch (DeveloperSettings.Get().buildType) {
                case DeveloperSettings.BuildType.none:
                case DeveloperSettings.BuildType.steam:
                case DeveloperSettings.BuildType.egs:
                    //must check...
                    return "png";
                case DeveloperSettings.BuildType.Switch:
                case DeveloperSettings.BuildType.xboxOne:
                    return "jpg";
            }
            return "jpg";
        }

        /// <summary>
        /// return a "thumbnail"
        /// </summary>
        /// <returns></returns>
        public Texture2D Thumb()
        {
            // Baked photos come from UnlockLibrary by UUID, and the thumb field is not used.
            if (baked)
            {
                return UnlockLibrary.BakedPhotoBoothPhoto.Get(photoUUID).thumb;
            }
            return thumb;
        }
        public PhotoLibraryPhoto(string photoUUID, Texture2D thumb, string savedFileFormat)
        {
            this.photoUUID = photoUUID;
            this.thumb = thumb;
            this.savedFileFormat = savedFileFormat;
            // LegacyFolder(null) is always false, so requiresFormat is always true and every photo
            // made here is marked non-legacy with 1.
            bool requiresFormat = LegacyFolder(null) == false;

            isNotLegacy = requiresFormat ? 1 : -1;// if it's using the photo lib, its a "new"?

        }
        /// <summary>
        /// Leaves every field at its default, so isNotLegacy is 0 and the record counts as legacy
        /// until a saved value is loaded.
        /// </summary>
        public PhotoLibraryPhoto()
        {

        }

        public int savedIndex { get; set; }
        public bool isSaved { get; set; }
        public bool isImportantInstance { get { return true; } }

        public void Save(NewSaveManager saveManager)
        {
            // Serialisation is left to InventoryManagerPhotoLibraryPhoto_Save.
            new InventoryManagerPhotoLibraryPhoto_Save().Save(saveManager, this);
        }

        internal void OnLoad()
        {
        }

        /// <summary>
        /// With the wall included, this returns the library list itself, not a copy, and it may be
        /// null; otherwise it builds a new list without wall photos.
        /// </summary>
        internal static List<PhotoLibraryPhoto> GetAll(bool includingPhotosOnWall)
        {
            var library = ManagerSingleton<InventoryManager>.I().photoLibrary;
            if (includingPhotosOnWall)
            {
                return library;
            }

            var wall = ManagerSingleton<InventoryManager>.I().photoWall;
            List<PhotoLibraryPhoto> notOnWall = new List<PhotoLibraryPhoto>();
            if (library != null)
            {
                for (int i = 0; i < library.Count; i++)
                {
                    // A null wall means no photo is on it, so every library photo is kept.
                    if (wall == null || !wall.Contains(library[i]))
                        notOnWall.Add(library[i]);
                }
            }
            return notOnWall;
        }

        /// <summary>
        /// Baked photos hand over the library's downloadable texture straight away; others load the
        /// "_adj" file asynchronously.
        /// </summary>
        internal void LoadDownloadableImage(Action<Texture2D> onImageLoad)
        {
            if (baked)
            {
                onImageLoad(UnlockLibrary.BakedPhotoBoothPhoto.Get(photoUUID).downloadable);
                return;
            }
            LoadImage("_adj", onImageLoad);
        }

        /// <summary>
        /// Reads the file for the given suffix and calls onImageLoad with the decoded texture; if
        /// the file is missing, an error tip is shown and onImageLoad is never called.
        /// </summary>
        internal void LoadImage(string suffix, Action<Texture2D> onImageLoad)
        {
            string path = PhotoLibraryPhoto.Path(photoUUID, suffix, fileFormat, this);
            ManagerSingleton<NewSaveManager>.I().LoadFile_Generic(path, contents =>
            {
                Texture2D newImg = new Texture2D(720, 800);
                newImg.LoadImage(contents);
                onImageLoad(newImg);
            }, () =>
            {
                UIManager.I().GetPanel<UI_ErrorTip>().Init(UI_ErrorTip.fileDoesntExist.ToString());
            });
        }

        /// <summary>
        /// Baked photos hand over the library's full texture straight away; others load the "_full"
        /// file asynchronously.
        /// </summary>
        internal void LoadFullImage(Action<Texture2D> onImageLoad)
        {
            if (baked)
            {
                onImageLoad(UnlockLibrary.BakedPhotoBoothPhoto.Get(photoUUID).full);
                return;
            }

            LoadImage("_full", onImageLoad);
        }
    }
}
