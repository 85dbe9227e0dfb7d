/*
 * Chooses which item bundle an NPC gives as a friendship sticker reward and tracks which bundles
 * have already been given. Each reward's identity is a string built from its items' reference
 * UUIDs, and the statistics manager records under that string whether it was given.
 * GetStickerReward(NPCName) stores the NPC in a static field that the array overload then reads,
 * so the two calls share state. The pick draws from that NPC's own list plus the shared pool.
 */
using System.Collections.Generic;
using OobSave;

using UnityEngine;

public class StickerRewardLibrary : ScriptableObject
{
    public StickerReward[] stickerRewards_pool0;
    public StickerReward[] arah;
    public StickerReward[] bazil;
    public StickerReward[] churles;
    public StickerReward[] dubble;
    public StickerReward[] gimble;
    public StickerReward[] meed;
    public StickerReward[] melda;
    public StickerReward[] padrig;
    public StickerReward[] rugnolia;
    public StickerReward[] taffy;
    public StickerReward[] tinstle;
    public StickerReward[] videon;
    public StickerReward[] zuffle;
    public StickerReward[] outgrid;
    public StickerReward[] sprin;
    public StickerReward[] millew;

    public StickerReward recipeReplacementReward;

    public static StickerRewardLibrary Get()
    {
        return NPCLibrary.Get().stickerRewardLibrary;
    }

    static NPCName filterNPC;

    /// <summary>
    /// Sets the static filter before delegating, so the array overload searches this NPC's list
    /// together with stickerRewards_pool0.
    /// </summary>
    public StickerReward GetStickerReward(NPCName npc)
    {
        filterNPC = npc;
        return GetStickerReward(stickerRewards_pool0);
    }

    /// <summary>
    /// Sixteen named NPCs have their own lists. Any other name returns null, which the picker
    /// treats as having no personal rewards.
    /// </summary>
    public StickerReward[] GetNPCStickerRewards(NPCName whose)
    {
        switch (whose)
        {
            case (NPCName.arah):
                return arah;
                case (NPCName.bazil):
                return bazil;
                case (NPCName.churles):
                return churles;
                case (NPCName.dubble):
                return dubble;
                case (NPCName.gimble):
                return gimble;
                case (NPCName.meed):
                return meed;
                case (NPCName.melda):
                return melda;
                case (NPCName.padrig):
                return padrig;
                case (NPCName.rugnolia):
                return rugnolia;
                case (NPCName.taffy):
                return taffy;
                case (NPCName.tinstle):
                return tinstle;
                case (NPCName.videon):
                return videon;
                case (NPCName.zuffle):
                return zuffle;
                case (NPCName.outgrid):
                return outgrid;
                case (NPCName.sprin):
                return sprin;
                case (NPCName.millew):
                return millew;
            default:
                return null;
        }
    }

    /// <summary>
    /// Builds an ordered candidate list and returns its first entry. The order is: ungiven rewards
    /// from the NPC's own list, then ungiven non-evergreen rewards from the pool, then the pool's
    /// evergreen rewards shuffled. Only evergreen rewards can be offered again after being given,
    /// and every other condition is handled the same way. For example, own list [A given, B] and
    /// pool [C onceOnly, E1 evergreen, E2 evergreen] produce [B, C, E1 or E2 first], so B is
    /// returned.
    /// </summary>
    public StickerReward GetStickerReward(StickerReward[] rewards)
    {

        StickerReward[] npc = null;//if no npc, then keep things the same as before, and don't filter by npc

        if (filterNPC != NPCName.nobody)
            npc = GetNPCStickerRewards(filterNPC);

        List<StickerReward> shufflerSafe = new List<StickerReward>();

        for (int i = 0; i < (npc == null ? 0 : npc.Length); i++)
        {
            if (!npc[i].AlreadyGiven())
                shufflerSafe.Add(npc[i]);
        }
        List<StickerReward> evergreenRewards = new List<StickerReward>();

        for (int i = 0; i < (rewards).Length; i++)
        {
            if (rewards[i].rewardCondition == StickerRewardCondition.evergreen)
                evergreenRewards.Add(rewards[i]);
            else if (!rewards[i].AlreadyGiven())
                shufflerSafe.Add(rewards[i]);
        }

        HelperMonkey.RandomizeList(evergreenRewards);

        for (int i = 0; i < evergreenRewards.Count; i++)
            shufflerSafe.Add(evergreenRewards[i]);


        // A reward whose identity contains this fixed item reference is removed from the
        // candidates while the inventory has no unlearned partial recipe.
        bool recipeReady = ManagerSingleton<InventoryManager>.I().GetUnlearnedPartialRecipe() != null;

        for (int i = 0; i < shufflerSafe.Count; i++)
        {
            if (shufflerSafe[i].HelperUUID().Contains("1095dad8cf820c24a8ecaf76a7295f1a") && !recipeReady)
            {
                shufflerSafe.Remove(shufflerSafe[i]);
            }

        }

        // An empty candidate list returns null instead of throwing.
        if (shufflerSafe.Count == 0)
            return null;

        return shufflerSafe[0];
    }

    [System.Serializable]
    public class StickerReward
    {
        public ItemLibrary.ItemAndAmount[] items2;
        public StickerRewardCondition rewardCondition;

        public bool AlreadyGiven()
        {
            return ManagerSingleton<Stats.Statistics>.I().StringActionOccured(HelperUUID());
        }
        /// <summary>
        /// Joins the items' reference UUIDs after a reward_ prefix, with underscores between them.
        /// Items a and b give reward_a_b, and no items give just reward_. Rewards with the same
        /// items in the same order share one identity, and therefore one given flag.
        /// </summary>
        public string HelperUUID()
        {
            string s = "reward_";
            for (int i = 0; i < items2.Length; i++)
            {
                s += items2[i].itm.referenceUUID + (i == items2.Length - 1 ? "" : "_");
            }
            return s;
        }

        public void IsBeingGiven_LogPlease()
        {
            ManagerSingleton<Stats.Statistics>.I().LogStringAction(HelperUUID());
        }

        public Reward[] AsRewards()
        {
            Reward[] r = new Reward[items2.Length];
            for (int i = 0; i < r.Length; i++)
            {
                r[i] = items2[i].AsReward();
            }
            return r;

        }
    }

    public enum StickerRewardCondition
    {
        evergreen, onceOnly, npcOnly
    }
}
