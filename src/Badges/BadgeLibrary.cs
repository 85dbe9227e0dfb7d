/*
 * Holds the badge data asset, reached through the instance that DataLibrary exposes. It keeps the
 * badge definitions, the ordered list of badge tags in use, badge mail, and the wishies and
 * shop-upgrade stores. The nested FlatReward_Sparkles describes an entry with a cost, a level lock
 * and a reward, and resolves that reward to an item and a category tag. LocalizeEverything walks
 * the badges and wishies and reads their localized text.
 */
using Badges;
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace Badges
{
    public class BadgeLibrary : ScriptableObject
    {

        /// <summary>
        /// Static accessor for the badge library asset held by the DataLibrary instance; every
        /// static helper here goes through it.
        /// </summary>
        public static BadgeLibrary Get()
        {
            return DataLibrary.Get().badgeLibrary;
        }
        public WishiesStore wishiesStore;
        public ShopUpgradeStore shopUpgradeStore;

        [Serializable]
        public class FlatReward_Sparkles
        {
            public string id;
            public int lockedUntilLevel=-1;
            /// <summary>
            /// Compares the player level against the lock. With the default of -1, any player level
            /// of -1 or more counts as unlocked.
            /// </summary>
            internal bool LvlUnlocked()
            {
                return ManagerSingleton<InventoryManager>.I().PlayerLevel>=lockedUntilLevel;
            }
            public Reward reward;
            public int cost;
            public string lockedBy_id;
            public bool repeat;
            public string description;
            public string description_obj{get{
                return TextObject.QuickObj(description,"Rewards",-1,"desc2:","").ToString();
            }}
            public Mesh overrideMesh;
            public float overrideMesh_sizeMultiplier=1;
            /// <summary>
            /// Resolves the reward to the item it grants. An item reward is cast with 'as', so a
            /// non-CollectableItem gives null. A recipe reward gives the recipe's output item. A
            /// null reward or any other type gives null.
            /// </summary>
            public CollectableItem Item()
            {
                if(reward==null)
                {
                    return null;
                }
                if(reward.rewardType== Reward.RewardType.item)
                {
                    return reward.item as CollectableItem;
                }
                else if(reward.rewardType== Reward.RewardType.recipe)
                {
                    return (reward.item as CraftingRecipe).outItem.itm;
                }
                else
                {
                    return null;
                }
            }
            /// <summary>
            /// Picks the category for the reward. Items report their own overallTag. Recipes become
            /// blueprint or recipe depending on isBlueprint. customUnlock becomes unlock, and every
            /// other type becomes none.
            /// </summary>
            public OverallTag Tag()
            {
                if(reward.rewardType== Reward.RewardType.item)
                {
                    return Item().overallTag;
                }
                else if(reward.rewardType== Reward.RewardType.recipe)
                {
                    if((reward.item as CraftingRecipe).isBlueprint)
                    {
                        return OverallTag.blueprint;
                    }
                    return OverallTag.recipe;
                }
                else
                {
                    switch (reward.rewardType)
                    {
                        case Reward.RewardType.customUnlock:
                            return OverallTag.unlock;
                        default:
                            break;
                    }
                    return OverallTag.none;
                }
            }
        }
        public BadgeObject[] badges;
        public QuestStatus visitTinstle;
        /// <summary>
        /// Linear scan that returns the first badge whose tag matches, or null when none does.
        /// </summary>
        internal BadgeObject GetBadge(BadgeTag tag)
        {
            for (int i = 0; i < badges.Length; i++)
            {
                if(badges[i].tag == tag)
                {
                    return badges[i];
                }
            }
            return null;
        }
        public BadgeTag[] usedBadges_new2;

        /// <summary>
        /// The tag list that callers such as LocalizeEverything iterate over; it comes straight
        /// from usedBadges_new2.
        /// </summary>
        public BadgeTag[] Badges()
        {
            
            return usedBadges_new2;

        }
        public SendableMailData[] badgeMail;

        /// <summary>
        /// Reads every listed badge's localized name, every wish description, and the custom-unlock
        /// title and description for customUnlock rewards through their _obj getters. The returned
        /// strings are not kept, so the loop exists only for whatever those getters do when called.
        /// </summary>
        public static void LocalizeEverything() {
            for (int a=0; a<Get().Badges().Length; a++) {
                string badgeName = BadgeObject.Get(Get().Badges()[a]).badgeName_obj;
            }

            for (int a=0; a<Get().wishiesStore.wishies.Length; a++) {
                string description = Get().wishiesStore.wishies[a].description_obj;
                if (Get().wishiesStore.wishies[a].reward.rewardType == Reward.RewardType.customUnlock) {
                    string unlockDescription = Get().wishiesStore.wishies[a].reward.customUnlock_desc_obj;
                    string unlockTitle = Get().wishiesStore.wishies[a].reward.customUnlock_title_obj;
                }
            }
        }
    }
}
