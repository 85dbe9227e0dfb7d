/*
 * Holds figurine, trinket, group, mail and reward data as one asset reached through the item
 * library. Lookups scan the arrays in order, matching figurines by species and rarity, groups by
 * name, and trinkets by what the inventory has not yet unlocked. Group lists keep parallel species
 * and type arrays, so one index selects both a species and a rarity rule. Mail selection reads a
 * sent-mail counter kept by the world manager and then raises it.
 */
using UnityEngine;
using System.Linq;

public class FigurineLibrary : ScriptableObject
{
    public FigurineItem[] figurines;
    public CollectableItem[] trinkets;
    public CollectableItem[] unlockableTrinkets;
    public FigurineGroupList[] groups;
    public SendableMailData missingFigurineMail;
    public SendableMailData[] mail;
    public ItemLibrary.ItemAndAmountGroup[] rewards;
    public Mesh baseMesh;

    public static FigurineLibrary Get()
    {
        return ItemLibrary.Get().figurineLibrary;
    }

    /// <summary>
    /// Returns the first figurine whose species and rarity both match, or null when none does.
    /// </summary>
    public FigurineItem GetFig(OobletSpecies spec, OobletSpeciesData.SpeciesVariation.Rarity rar)
    {
        for (int i = 0; i < figurines.Length; i++)
        {
            if (figurines[i].species == spec && figurines[i].rar == rar)
            {
                return figurines[i];
            }
        }
        return null;
    }
    /// <summary>
    /// Gives the first unlockable trinket the inventory has not yet unlocked. With no unlocked list
    /// yet, entry 0 is given, and once all are unlocked the result is null.
    /// </summary>
    public CollectableItem GetUnlockableTrinket()
    {
        if (ManagerSingleton<InventoryManager>.I().unlockedTrinkets == null)
            return unlockableTrinkets[0];
        for (int i = 0; i < unlockableTrinkets.Length; i++)
        {
            if (!ManagerSingleton<InventoryManager>.I().unlockedTrinkets.Contains(unlockableTrinkets[i]))
            {
                return unlockableTrinkets[i];
            }
        }

        return null;
    }

    public FigurineGroupList GetGroup(string figurineGroup)
    {
        int id = GetGroupIndex(figurineGroup);
        if (id != -1)
        {
            return groups[id];
        }
        return null;
    }
    /// <summary>
    /// Compares names ignoring case, with a null search treated as an empty string, and returns the
    /// first matching index. On no match it logs an error and returns -1, which GetGroup turns into
    /// null.
    /// </summary>
    public int GetGroupIndex(string _searchFor)
    {
        string searchFor = _searchFor;
        if (searchFor == null)
            searchFor = "";

        if (searchFor == null)
        {
            Debug.LogError("figurine group null");
        }
        if (groups == null)
        {
            Debug.LogError("groups null");
        }
        for (int i = 0; i < groups.Length; i++)
        {
            if (groups[i] == null)
            {
                Debug.LogError("groups[i] null");
            }
            if (groups[i].name == null)
            {
                Debug.LogError("groups[i].name null");
            }
            if (groups[i].name.ToLower() == searchFor.ToLower())
            {
                return i;
            }
        }

        Debug.LogError("null result");
        return -1;
    }

    [System.Serializable]
    public class FigurineGroupList
    {
        public enum Type
        {
            any,
            common,
            unusual,
            gleamy,
        }
        public string name;
        public OobletSpecies[] species;

        public Type[] type;

        public float[] headerOffsets;
        public static bool FigurineMatchesHook(FigurineItem itm, FigurineGroupList list, int index)
        {
            return list.FigurineMatchesHook(itm, index);
        }
        /// <summary>
        /// The index picks a slot in the parallel species and type arrays. For example, if type[2]
        /// is gleamy, only gleamy figurines of species[2] match, while any accepts every rarity of
        /// that species. A null figurine never matches.
        /// </summary>
        public bool FigurineMatchesHook(FigurineItem itm, int index)
        {
            if (itm == null)
                return false;
            bool isSpecies = itm.species == species[index];

            switch (type[index])
            {
                case Type.any:
                    return isSpecies;
                case Type.common:
                    return isSpecies && itm.rar == OobletSpeciesData.SpeciesVariation.Rarity.common;
                case Type.unusual:
                    return isSpecies && itm.rar == OobletSpeciesData.SpeciesVariation.Rarity.unusual;
                case Type.gleamy:
                    return isSpecies && itm.rar == OobletSpeciesData.SpeciesVariation.Rarity.gleamy;
            }
            return false;
        }
    }

    public SendableMailData GetMail()
    {
        SendableMailData m = HelperMonkey.SafeFetch<SendableMailData>(ManagerSingleton<WorldManager>.I().figurineMailSent, mail);
        // When the fetch for the current count gives null, a random entry from index 1 to the last
        // is used, so this fallback never picks entry 0. The count rises on every call either way.
        if (m == null)
        {
            m = mail[Random.Range(1, mail.Length)];
        }

        ManagerSingleton<WorldManager>.I().figurineMailSent++;
        return m;
    }
}
