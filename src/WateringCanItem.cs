/*
 * Watering can item whose sprite, holdable properties, description, name and capacity follow the
 * inventory manager's current can level. It does this by delegating to per-level item assets from
 * ItemLibrary.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Items/WateringCan", fileName = "New Watering Can Item")]
public class WateringCanItem : CollectableItem {
    public override Sprite Sprite
    {
        get
        {
            // Only items tagged wateringCan take the sprite from the level's asset; any other item
            // keeps its base sprite.
            if(IsTaggedAs(ItemTag.wateringCan))
            {
                return GetProxy().sprite;
            }

            return base.Sprite;
        }
    }
    /// <summary>
    /// Level 0, any unknown level and edit mode return this asset itself; levels 1 and 2 return the
    /// library's upgrade assets.
    /// </summary>
    private WateringCanItem GetProxy()
    {
        if (!Application.isPlaying) return this;
        switch (ManagerSingleton<InventoryManager>.I().wateringCanLevel)
        {
            case 0:
                return this;
            case 1:
                return ItemLibrary.Get().wateringCan_level1;
            case 2:
                return ItemLibrary.Get().wateringCan_level2;
            default:
                return this;
        }
    }

    public override HoldableItemProperties Holdable
    {
        get
        {
            return GetProxy().holdableItemProperties;
        }
    }

    /// <summary>
    /// Capacity rises by 100 per level: 100, 200 and 300. Edit mode and any other level give 100.
    /// </summary>
    public int Capacity {
        get {
            if (!Application.isPlaying) return 100;
            switch (ManagerSingleton<InventoryManager>.I().wateringCanLevel) {
                case 0: return 100;
                case 1: return 200;
                case 2: return 300;
                default: return 100;
            }
        }
    }

    public override string GetDescription(bool appendDetails = true) {
        return GetProxy().description_obj;
    }

    public override string DisplayName(bool plural = false) {
        return GetProxy().displayName_obj;
    }
}
