/*
 * Holds the list of player-shop upgrades, each with a point cost, a reward, a category and
 * optional mesh overrides for display. The list is reached through BadgeLibrary.Get().
 */
using System;
using UnityEngine;

public class ShopUpgradeStore : ScriptableObject
{
    public ShopUpgrade_Entry[] shopUpgrades;

    [Serializable]
    public class ShopUpgrade_Entry
    {
        public string id;
        /// <summary>
        /// Creates a new TextObject on every read, keyed "UI_PlayerShop/description_" plus id, with
        /// description as the second argument.
        /// </summary>
        public TextObject description_obj
        {
            get
            {
                return TextObject.Create("UI_PlayerShop/description_" + id, description, "");
            }
        }

        public int pointCost;

        [Header("Reward and Name")]
        public Reward reward;

        [Header("Visual Portion")]
        public string lockedBy_id;
        public string description;
        public ShopUpgradeType category;
        public Mesh overrideMesh;
        public Material overrideMaterial;
        public float overrideMesh_sizeMultiplier = 1;
    }

    public enum ShopUpgradeType
    {
        EventDay,
        SellPrice, 
        RingupSpeed,
        Furniture
    }

    public static ShopUpgradeStore Get()
    {
        return Badges.BadgeLibrary.Get().shopUpgradeStore;
    }
}
