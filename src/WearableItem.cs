/*
 * Wearable item that sorts itself into clothing categories by the type in its WearableProperties
 * and builds a description for backpacks. Buying one specific item also grants a second item.
 * IsGivenCategory routes each ClothingCategory to its matching predicate, where Shirt and Outfit
 * are both tops, told apart by hideLowerBody.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Items/Wearable", fileName = "New Item")]
public class WearableItem : CollectableItem {

    public enum ClothingCategory {NotApplicable, Shoes, Backpack, Shirt, Outfit, Pants, Accessory}
    [SerializeField]
    public WearableProperties wearableProperties;


    /// <summary>
    /// Wearables that are not backpacks return an empty description.
    /// </summary>
    public override string GetDescription(bool appendDetails = true) {
        if(IsBackpack()) {
            return BackpackHelperDescription();
        }
        return "";
    }

    public override bool DisplayNameIsPlayerFacing() {
        return true;
    }


    /// <summary>
    /// Shows the larger of this item's inventory increase and InventoryManager's largest backpack
    /// size, clamped to 0..100. For example, with this item at 4 and the largest at 6, it shows 6.
    /// A value of exactly 1 picks the singular wording.
    /// </summary>
    public string BackpackHelperDescription() {
        int wearableBackpackValue, largestBackpackSize;
        wearableBackpackValue = wearableProperties.increasesInventorySize;
        largestBackpackSize = InventoryManager.GetLargestBackpackSize();
        int backpackValue = (largestBackpackSize > wearableBackpackValue) ? largestBackpackSize : wearableBackpackValue;
        backpackValue = Mathf.Clamp(backpackValue, 0, 100);
        string color = "<color=#76b532>";
        string endColor = "</color>";
        string numString = color + backpackValue.ToString() + endColor;

        TextObject description_s = TextObject.Create("oobletsItem/backpackDescriptionSingular", "Adds {0} additional inventory slot when wearing any bag or backpack.", "");
        TextObject description_ss = TextObject.Create("oobletsItem/backpackDescriptionPlural", "Adds {0} additional inventory slots when wearing any bag or backpack.", "");

        if(backpackValue == 1) {
            return description_s.ToString(backpackValue.ToString());
        }
        return description_ss.ToString(backpackValue.ToString());
    }


    public bool IsClothing() {
        // Returns false when wearableProperties is null; the other predicates require it to be
        // set.
        if (wearableProperties == null) return false;
        if(wearableProperties.wearableType == WearableType.top || wearableProperties.wearableType == WearableType.bottoms) {
            return true;
        }
        return false;
    }

    public override bool IsShoes() {
        return (wearableProperties.wearableType == WearableType.boots);
    }


    public bool IsBackpack() {
        return (wearableProperties.wearableType == WearableType.backpack);
    }

    /// <summary>
    /// When this item's referenceUUID equals the fixed ID, one unit of the item found under the
    /// second ID is added to the player inventory before the base purchase handling runs.
    /// </summary>
    public override void OnBuy() {
        if(referenceUUID == "438d6282ac14f874a88110451ef43ae3") {
            InventoryManager.PlayerInv().Add(FullItemLibrary.Get().GetItemByUUID("96b98e818e734d44fbbc845c4eba8a65"), 1, true);
        }
        base.OnBuy();
    }


    /// <summary>
    /// A top that hides the lower body counts as an outfit instead, so every top is exactly one of
    /// shirt or outfit.
    /// </summary>
    public bool IsShirt() {
        return (wearableProperties.wearableType == WearableType.top && !wearableProperties.hideLowerBody);
    }


    public bool IsOutfit() {
        return (wearableProperties.wearableType == WearableType.top && wearableProperties.hideLowerBody);
    }

    internal bool IsPants() {
        return (wearableProperties.wearableType == WearableType.bottoms);
    }

    /// <summary>
    /// Accessory covers five wearable types: accessory, hat, holdable, face and mouth.
    /// </summary>
    public bool IsAccessory() {
        return (wearableProperties.wearableType == WearableType.accessory || wearableProperties.wearableType == WearableType.hat || wearableProperties.wearableType == WearableType.holdable || wearableProperties.wearableType == WearableType.face || wearableProperties.wearableType == WearableType.mouth);
    }

    public WearableMesh[] GetWearableMeshes(bool forMannequin = false) {
        return wearableProperties.GetWearableMeshes(referenceUUID, forMannequin);
    }

    /// <summary>
    /// NotApplicable, and any value not listed, falls to the default and returns false.
    /// </summary>
    public bool IsGivenCategory(ClothingCategory category) {
        switch (category) {
            case ClothingCategory.Accessory: return IsAccessory();
            case ClothingCategory.Backpack: return IsBackpack();
            case ClothingCategory.Outfit: return IsOutfit();
            case ClothingCategory.Pants: return IsPants();
            case ClothingCategory.Shirt: return IsShirt();
            case ClothingCategory.Shoes: return IsShoes();
            default: return false;
        }
    }
}
