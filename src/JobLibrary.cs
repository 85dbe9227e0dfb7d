/*
 * Holds tuning data for player jobs as a ScriptableObject asset: action durations, per-job energy
 * costs, and per-level watering can timing and particle values. The shared instance is reached
 * through Get, which reads it from DataLibrary. The static WCP overloads index its watering can
 * table, either by the inventory manager's current can level or by an explicit level.
 * MethodStringToPrettyString turns an interaction method name into the short label shown in its
 * tooltip. GetEnergyString builds a rich-text energy cost badge, coloured by whether the player's
 * current energy covers the cost.
 */
using UnityEngine;
using System;

using Random = UnityEngine.Random;

/// <summary>
/// The asset menu entry lets instances be created from the Unity editor's Create menu; the static
/// helpers below only ever read the one that DataLibrary references.
/// </summary>
[CreateAssetMenu(menuName = "Data/Job Library", fileName = "Job Library")]
public class JobLibrary : ScriptableObject {
    /// <summary>
    /// Field initializers only set defaults for a newly created asset, and serialized inspector
    /// values replace them. waterDuration has no initializer, so it starts at 0, while the plant
    /// pair starts at .4/.4 and the hoe pair at .45/2.
    /// </summary>
    public float waterDuration, plantDuration = .4f, plantDuration2 = .4f, hoeDuration = .45f, hoeDuration2 = 2f;

    public float waterDuration2 = 0f;

    public int wateringCanProperty = 0;

    /// <summary>
    /// Energy costs default to 0 unless set on the asset, except energyCost_harvest_farm, which
    /// starts at 1. A cost of 0 or less makes GetEnergyString return an empty string, so no badge
    /// is shown for it.
    /// </summary>
    public float energyCost_battle;
    public float energyCost_hoe;
    public float energyCost_harvest;
    public float energyCost_harvest_farm = 1f;
    public float energyCost_pet;
    public float energyCost_water;
    public float energyCost_plant;
    public float energyCost_shakeTree;

    public float energyCost_snapBranch;
    public float energyCost_halloweenDigBones;
    public bool weedingRequiresHold;
    /// <summary>
    /// Serializable so that each level's values show and save in the inspector as elements of
    /// wateringCanProperties.
    /// </summary>
    [Serializable]
    public class WateringCanProperties {
        public float actionDelay, endActionDelay, animationSpeed, particleAmount, particleDuration, particleDelay;
    }
    /// <summary>
    /// Indexed directly by watering can level in WCP, so element N holds the values for level N. A
    /// level with no matching element throws IndexOutOfRangeException instead of falling back to
    /// another entry.
    /// </summary>
    public WateringCanProperties[] wateringCanProperties;

    /// <summary>
    /// Reads the current level from the InventoryManager singleton on every call, so the result
    /// follows an upgrade at once; for example, level 1 returns wateringCanProperties[1].
    /// </summary>
    public static WateringCanProperties WCP() {
        return WCP(ManagerSingleton<InventoryManager>.I().wateringCanLevel);
    }
    /// <summary>
    /// Reads the shared asset returned by Get, not any other JobLibrary instance, so values from an
    /// unreferenced asset are never used here.
    /// </summary>
    public static WateringCanProperties WCP(int wateringCanLevel) {
        return Get().wateringCanProperties[wateringCanLevel];
    }

    /// <summary>
    /// Every static helper in this class goes through this call, so they all depend on DataLibrary
    /// having its jobLibrary reference assigned.
    /// </summary>
    public static JobLibrary Get() {
        return DataLibrary.Get().jobLibrary;
    }

    /// <summary>
    /// Most cases return a localized label from TextObject.Create with a UI_Tooltips key and an
    /// English fallback text. A few return a raw icon glyph instead of words, some of them wrapped
    /// in a rich-text colour tag. Matching is exact and case-sensitive, so a name with different
    /// casing falls through to the default case.
    /// </summary>
    public string MethodStringToPrettyString(string methodString) {
        switch (methodString) {
            // Returns a plain question mark, with no localization lookup.
            case "OpenInfo":
                return "?";
            case "TakePhoto":
                // TextObject.Create receives the localization key, the English fallback text and
                // an empty third argument, and ToString turns the result into the returned string.
                return TextObject.Create("UI_Tooltips/methodString_TakePhoto", "Take a picture", "").ToString();
            case "ToggleLamp":
                return TextObject.Create("UI_Tooltips/methodString_ToggleLamp", "Flippy Switch", "").ToString();
            case "LoadFloppy":
                return TextObject.Create("UI_Tooltips/methodString_LoadFloppy", "Insert Strange Square", "").ToString();

            case "OpenChallengePopup":
                return TextObject.Create("UI_Tooltips/methodString_OpenChallengePopup", "Dance", "").ToString();
            // Returns an icon glyph with no localization; Clear, Harvest and CantGet return this
            // same glyph.
            case "ConsumeItemByPlayer":
                return "\uf255";
            case "ConfirmBattle":
                return TextObject.Create("UI_Tooltips/methodString_ConfirmBattle", "battle", "").ToString();
            case "LaunchDialogue":
                return TextObject.Create("UI_Tooltips/methodString_LaunchDialogue", "talk", "").ToString();
            case "OpenDoor":
                return TextObject.Create("UI_Tooltips/methodString_OpenDoor", "open", "").ToString();
            case "OpenGotsaponUI":
                return TextObject.Create("UI_Tooltips/methodString_OpenGotsaponUI", "get", "").ToString();
            case "LookAtSign":
                return TextObject.Create("UI_Tooltips/methodString_LookAtSign", "read", "").ToString();
            case "OpenPurchaseUI":
                return TextObject.Create("UI_Tooltips/methodString_OpenPurchaseUI", "buy", "").ToString();
            case "OpenMerchantPanel":
                return TextObject.Create("UI_Tooltips/methodString_OpenMerchantPanel", "trade", "").ToString();
            case "PetOoblet":
                return TextObject.Create("UI_Tooltips/methodString_PetOoblet", "pet", "").ToString();
            case "OpenDialog":
                return "\uf022";
            case "Till":
                return TextObject.Create("UI_Tooltips/methodString_Till", "Till", "").ToString();
            // UnTill shares the fallback text "Till" with Till but keeps a separate key, so the
            // two can still be translated differently; ValidateUnTill, CantUntill and CantTill do
            // the same.
            case "UnTill":
                return TextObject.Create("UI_Tooltips/methodString_UnTill", "Till", "").ToString();
            case "FillCan":
                return TextObject.Create("UI_Tooltips/methodString_FillCan", "Fill", "").ToString();
            case "OpenMail":
                return TextObject.Create("UI_Tooltips/methodString_OpenMail", "Check", "").ToString();
            case "SleepTilEight":
                return TextObject.Create("UI_Tooltips/methodString_SleepTilEight", "Sleep", "").ToString();
            case "BecomeNotWeedy":
                return TextObject.Create("UI_Tooltips/methodString_BecomeNotWeedy", "weed", "").ToString();
            case "Fertilize":
                return TextObject.Create("UI_Tooltips/methodString_Fertilize", "Fertilize", "").ToString();
            case "GetLoot":
                return TextObject.Create("UI_Tooltips/methodString_GetLoot", "Open", "").ToString();
            case "Clear":
                return "\uf255";
            // Each hat-error name falls through to the matching launch case, so the tooltip shows
            // the same label whether or not the action is blocked by a hat.
            case "LaunchHairUI":
            case "WearingAHatError_Hair":
                return TextObject.Create("UI_Tooltips/methodString_LaunchHairUI", "change hair", "").ToString();
            case "LaunchFacialHairUI":
            case "WearingAHatError_FacialHair":
                return TextObject.Create("UI_Tooltips/methodString_LaunchFacialHairUI", "change facial hair", "").ToString();
            case "LaunchColourUI":
            case "WearingAHatError_Colour":
                return TextObject.Create("UI_Tooltips/methodString_LaunchColourUI", "recolour hair", "").ToString();
            case "PlantSeed":
                return TextObject.Create("UI_Tooltips/methodString_PlantSeed", "plant", "").ToString();
            // Both water cases return the same glyph and differ only in their colour tag, so
            // availability is shown by colour alone.
            case "NoWaterInteraction":
                return "<color=#F44242>\uF043";
            case "WaterInteraction":
                return "<color=#33DBFF>\uF043";
            case "CallBalloon":
                return TextObject.Create("UI_Tooltips/methodString_CallBalloon", "call flater", "").ToString();
            case "Harvest":
                return "\uf255";
            // Returns a colour-tagged glyph instead of text; NotOpen below uses the same colour
            // with a different glyph.
            case "DoorLocked":
                return "<color=#F44242>\uf30d";
            case "OpenContainer":
                return TextObject.Create("UI_Tooltips/methodString_OpenContainer", "open", "").ToString();
            case "CantGet":
                return "\uf255";
            case "FeedTreebie":
                return TextObject.Create("UI_Tooltips/methodString_FeedTreebie", "Feed Treabie", "").ToString();
            // Uses its own key but the same fallback text as FeedTreebie, so the two look
            // identical until a translation tells them apart.
            case "FullHpAlert":
                return TextObject.Create("UI_Tooltips/methodString_FullHpAlert", "Feed Treabie", "").ToString();
            case "OpenSleepDialog":
                return TextObject.Create("UI_Tooltips/methodString_OpenSleepDialog", "sleep", "").ToString();
            case "NotSleepyDialog":
                return TextObject.Create("UI_Tooltips/methodString_NotSleepyDialog", "sleep", "").ToString();
            case "Interactypoo":
                return TextObject.Create("UI_Tooltips/methodString_Interactypoo", "repair", "").ToString();
            case "Interact":
                return TextObject.Create("UI_Tooltips/methodString_Interact", "Inspect", "").ToString();
            case "ShakeTree":
                return TextObject.Create("UI_Tooltips/methodString_ShakeTree", "Shake Tree", "").ToString();
            case "OpenQuestBoard":
                return TextObject.Create("UI_Tooltips/methodString_OpenQuestBoard", "Check Orders", "").ToString();
            case "GiftItem_NonDailyoType":
                return TextObject.Create("UI_Tooltips/methodString_GiftItem_NonDailyoType", "give", "").ToString();
            case "GiftItem_DailyoType":
                return TextObject.Create("UI_Tooltips/methodString_GiftItem_DailyoType", "give", "").ToString();
            // TestBranchHarvest and SnapBranch use separate keys and different fallbacks ("Snap
            // Branch" and "Snap").
            case "TestBranchHarvest":
                return TextObject.Create("UI_Tooltips/methodString_TestBranchHarvest", "Snap Branch", "").ToString();
            case "CollectTrash":
                return TextObject.Create("UI_Tooltips/methodString_CollectTrash", "Collect", "").ToString();
            case "BeginReconstitoot":
                return TextObject.Create("UI_Tooltips/methodString_BeginReconstitoot", "Reconstitoot", "").ToString();
            case "OpenPlacerDoodadUI":
                return TextObject.Create("UI_Tooltips/methodString_OpenPlacerDoodadUI", "Shelve", "").ToString();
            case "AskLaunch":
                return TextObject.Create("UI_Tooltips/methodString_AskLaunch", "Sign Up", "").ToString();
            case "Door_Interact":
                return TextObject.Create("UI_Tooltips/methodString_Door_Interact", "open", "").ToString();
            case "OpenTownProjects":
                return TextObject.Create("UI_Tooltips/methodString_OpenTownProjects", "view", "").ToString();
            case "Inspectypoo":
                return TextObject.Create("UI_Tooltips/methodString_Inspectypoo", "inspect", "").ToString();
            case "SnapBranch":
                return TextObject.Create("UI_Tooltips/methodString_SnapBranch", "Snap", "").ToString();
            case "GivePlanklets":
                return TextObject.Create("UI_Tooltips/methodString_GivePlanklets", "Chop", "").ToString();
            case "SmashRock":
                return TextObject.Create("UI_Tooltips/methodString_SmashRock", "Break", "").ToString();
            case "ValidateUnTill":
                return TextObject.Create("UI_Tooltips/methodString_ValidateUnTill", "Till", "").ToString();
            case "CantUntill":
                return TextObject.Create("UI_Tooltips/methodString_CantUntill", "Till", "").ToString();
            case "Describe":
                return TextObject.Create("UI_Tooltips/methodString_Describe", "Wot is this?", "").ToString();
            case "NotOpen":
                return "<color=#F44242>\uF023";
            case "GoIntoOobCoop":
                return TextObject.Create("UI_Tooltips/methodString_GoIntoOobCoop", "enter", "").ToString();
            case "OpenDeposit":
                return TextObject.Create("UI_Tooltips/methodString_OpenDeposit", "deposit", "").ToString();
            case "PullLever":
                return TextObject.Create("UI_Tooltips/methodString_PullLever", "Pull", "").ToString();
            case "BeginSeaDangle":
                return TextObject.Create("UI_Tooltips/methodString_BeginSeaDangle", "Sea Dangle", "").ToString();
            case "OpenDiscovery":
                return TextObject.Create("UI_Tooltips/methodString_OpenDiscovery", "Look", "").ToString();
            case "ConfirmTakeNap":
                return TextObject.Create("UI_Tooltips/methodString_ConfirmTakeNap", "Nap", "").ToString();
            case "ConfirmSleepWell":
                return TextObject.Create("UI_Tooltips/methodString_ConfirmSleepWell", "Sleep", "").ToString();
            case "ConfirmSleepPoorly":
                return TextObject.Create("UI_Tooltips/methodString_ConfirmSleepPoorly", "Sleep", "").ToString();
            case "RemoveInteraction":
                return TextObject.Create("UI_Tooltips/methodString_RemoveInteraction", "Remove", "").ToString();
            // The fallback text itself contains a rich-text colour tag around a bracketed token,
            // and it is returned exactly as written.
            case "DirectDeposit":
                return TextObject.Create("UI_Tooltips/methodString_DirectDeposit", "Add <color=#33DBFF>[HOTBAR]</color>", "").ToString();
            case "TryToPlaceItemHere":
                return TextObject.Create("UI_Tooltips/methodString_TryToPlaceItemHere", "Place", "").ToString();
            case "UseBalloon":
                return TextObject.Create("UI_Tooltips/methodString_UseBalloon", "Fly", "").ToString();
            case "OpenTinstleTaskList":
                return TextObject.Create("UI_Tooltips/methodString_OpenTinstleTaskList", "Look", "").ToString();
            case "OpenMap":
                return TextObject.Create("UI_Tooltips/methodString_OpenMap", "Look", "").ToString();
            case "OpenProcessor":
                return TextObject.Create("UI_Tooltips/methodString_OpenProcessor", "Open", "").ToString();
            case "OpenSparkleSpend":
                return TextObject.Create("UI_Tooltips/methodString_OpenSparkleSpend", "Wishywell", "").ToString();
            case "CantTill":
                return TextObject.Create("UI_Tooltips/methodString_CantTill", "Till", "").ToString();
            case "RotateObject":
                return TextObject.Create("UI_Tooltips/methodString_RotateObject", "Rotate", "").ToString();
            case "OpenMirror":
                return TextObject.Create("UI_Tooltips/methodString_OpenMirror", "style", "").ToString();
            case "NoRoom":
                return TextObject.Create("UI_Tooltips/methodString_NoRoom", "Harvest", "").ToString();
            case "LookAtClubhouseQuests":
                return TextObject.Create("UI_Tooltips/methodString_LookAtClubhouseQuests", "Look", "").ToString();
            // GiveRocks, SmashRock and BreakBoulder each keep their own key and fallback text,
            // even though they describe similar actions.
            case "GiveRocks":
                return TextObject.Create("UI_Tooltips/methodString_GiveRocks", "smash", "").ToString();
            case "CantInteract_Job":
                return "\uf023";
            case "LaunchDeposit":
                return TextObject.Create("UI_Tooltips/methodString_LaunchDeposit", "look", "").ToString();
            case "CantMeltilize":
                return TextObject.Create("UI_Tooltips/methodString_CantMeltilize", "meltilize", "").ToString();
            // BeginMine and PickUp share the fallback text "Pick Up" under separate keys.
            case "BeginMine":
                return TextObject.Create("UI_Tooltips/methodString_BeginMine", "Pick Up", "").ToString();
            case "PickUp":
                return TextObject.Create("UI_Tooltips/methodString_PickUp", "Pick Up", "").ToString();
            case "EnterTower":
                return TextObject.Create("UI_Tooltips/methodString_EnterTower", "Enter", "").ToString();
            case "LookCloser":
                return TextObject.Create("UI_Tooltips/methodString_LookCloser", "Typeset", "").ToString();
            case "Sit":
                return TextObject.Create("UI_Tooltips/methodString_Sit", "Sit", "").ToString();
            // The fallback text is the method name itself, so if the key is not translated the raw
            // identifier is shown.
            case "OpenDebugBox":
                return TextObject.Create("UI_Tooltips/methodString_OpenDebugBox", "OpenDebugBox", "").ToString();
            case "UseTrashChute":
                return TextObject.Create("UI_Tooltips/methodString_UseTrashChute", "Chute scoot back to cave", "").ToString();
            case "UseHeadset":
                return TextObject.Create("UI_Tooltips/methodString_UseHeadset", "Use Headset", "").ToString();
            case "Print":
                return TextObject.Create("UI_Tooltips/methodString_Print", "Print", "").ToString();
            case "Scan":
                return TextObject.Create("UI_Tooltips/methodString_Scan", "Scan", "").ToString();
            case "HankerBot":
                return TextObject.Create("UI_Tooltips/methodString_HankerBot", "Hankerbot", "").ToString();
            case "Look":
                return TextObject.Create("UI_Tooltips/methodString_Look", "Look", "").ToString();
            case "Open":
                return TextObject.Create("UI_Tooltips/methodString_Open", "Open", "").ToString();
            case "BreakBoulder":
                return TextObject.Create("UI_Tooltips/methodString_BreakBoulder", "Break Boulder", "").ToString();
            case "BuyPickAxe":
                return TextObject.Create("UI_Tooltips/methodString_BuyPickAxe", "Buy Pickaxe", "").ToString();
            case "LaunchPostcardDialogue":
                return TextObject.Create("UI_Tooltips/methodString_LaunchPostcardDialogue", "Give Postcard", "").ToString();
            case "BrowseTheWeb":
                return TextObject.Create("UI_Tooltips/methodString_BrowseTheWeb", "Look", "").ToString();
            case "Retreive":
                return TextObject.Create("UI_Tooltips/methodString_Retreive", "Retreive", "").ToString();
            case "GoInside":
                return TextObject.Create("UI_Tooltips/methodString_GoInside", "Go Inside", "").ToString();
            case "MineCart":
                return TextObject.Create("UI_Tooltips/methodString_MineCart", "Get In", "").ToString();
            case "FindOoblet":
                return TextObject.Create("UI_Tooltips/methodString_FindOoblet", "Retrieve", "").ToString();
            case "OpenShopPlacerDoodadUI":
                return TextObject.Create("UI_Tooltips/methodString_OpenShopPlacerDoodadUI", "Restock Item", "").ToString();
            // The fallback text carries its own colour tag, so this unavailable ring-up label
            // looks different from CheckoutCustomer.
            case "NoCustomer":
                return TextObject.Create("UI_Tooltips/methodString_NoCustomer", "<color=#89999D>Ring-up (None)", "").ToString();
            case "CheckoutCustomer":
                return TextObject.Create("UI_Tooltips/methodString_CheckoutCustomer", "Ring-up", "").ToString();
            case "CheckEvents":
                return TextObject.Create("UI_Tooltips/methodString_CheckEvents", "Weekly Events", "").ToString();
            case "CheckUpgrades":
                return TextObject.Create("UI_Tooltips/methodString_CheckUpgrades", "Upgrades", "").ToString();
            case "OpenShop":
                return TextObject.Create("UI_Tooltips/methodString_OpenShop", "Open Shop", "").ToString();
            case "CloseShop":
                return TextObject.Create("UI_Tooltips/methodString_CloseShop", "Close Shop", "").ToString();
            case "ShopAssistDialogue":
                return TextObject.Create("UI_Tooltips/methodString_ShopAssistDialogue", "Assist", "").ToString();
            case "CheckoutDialogue":
                return TextObject.Create("UI_Tooltips/methodString_CheckoutDialogue", "Checkout", "").ToString();
            case "NoWateringCan":
                return "<color=#F44242>\uF043</color>";
            // This key does not follow the methodString_<name> pattern. ReturnToCave and Brew also
            // use their own keys, and OpenSnowglobe reuses the Look key, so searching the
            // localization table by method name will not find these four.
            case "Play":
                return TextObject.Create("UI_Tooltips/methodString_PlayArcadeMinigame", "Play", "").ToString();
            case "ReturnToCave":
                return TextObject.Create("UI_Tooltips/methodString_bungleFactoryReturn", "Return To Cave", "").ToString();
            case "OpenSnowglobe":
                // These last four cases return the TextObject without calling ToString and depend
                // on its conversion to string to match the return type.
                return TextObject.Create("UI_Tooltips/methodString_Look", "Look", "");
            case "GiveBones":
                return TextObject.Create("UI_Tooltips/methodString_GiveBones", "Dig", "");
            case "TakeTicket":
                return TextObject.Create("UI_Tooltips/methodString_TakeTicket", "Take", "");
            case "Brew":
                return TextObject.Create("UI_Tooltips/methodString_BrewPotion_Cauldron", "Brew", "");

            // An unknown name logs a warning and is returned unchanged, so the tooltip shows the
            // raw identifier instead of nothing.
            default: {
                    Debug.LogWarning("no pretty string found for " + methodString);
                    return methodString;
                }
        }
    }

    
    /// <summary>
    /// Builds the badge from a template with two placeholders: CULLER is replaced by a colour and !
    /// by the rounded cost, and the result is appended to an empty string. A cost of 0 or below
    /// skips the branch and returns an empty string.
    /// </summary>
    public static string GetEnergyString(float energyCost) {

        string iconEnergyWithColour = "<b><color=CULLER>!\uf0e7</color></b>";
        string energyColour = "#33DBFF";
        string energyColourBad = "#F44242";
        string energyMods = "";
        if (energyCost > 0) {
            // Affordability compares the unrounded cost with the player's current energy, and only
            // the displayed number is rounded. For example, a cost of 2.6 with 2.55 energy shows 3
            // in energyColourBad, while a cost of 3.4 with 5 energy shows 3 in energyColour.
            bool canAffordEnergy = (ManagerSingleton<InventoryManager>.I().currentPlayerEnergy >= energyCost);
            // Replace swaps every occurrence of its target, so the template must keep exactly one
            // ! and one CULLER; any other ! in the template would also become the number.
            energyMods += iconEnergyWithColour.Replace("CULLER", canAffordEnergy ? energyColour : energyColourBad).Replace("!", Mathf.RoundToInt(energyCost).ToString());
        }
        return energyMods;
    }
}
