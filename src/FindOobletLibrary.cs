/*
 * Tracks which finding spots each owner can offer and hands them out so that an owner's spots do
 * not repeat until all of them have been used. Spot lists come from serialized owner entries and
 * are filtered by whether the world manager records a visit to a required scene. Handed-out spots
 * go into the quest manager's shared used-spot list. GetAvailableSpotAndMarkIt adds to that list,
 * and RemoveAllOwnerMarkedSpots clears one owner's spots from it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FindOobletLibrary : ScriptableObject
{ 

    public FindingSpotEntry[] findingSpotEntries;

    public static FindOobletLibrary Get()
    {
        return DataLibrary.Get().findOobletLibrary;
    }
    /// <summary>
    /// for every owner entry...
    /// </summary>
    public string[] GetSpotsForOwner(string ownerName)
    {
        // Only the first entry with this owner is used. A spot is kept when it has no required
        // scene (the default tag) or when the visited flag at that scene's index is set. With no
        // matching owner the result is null, not an empty array.
        foreach(var entry in findingSpotEntries)
        {
            if (entry.spotOwner == ownerName)
            {
                List<string> list = new List<string>();

                foreach (var id in entry.spotIds)
                {
                    if (id.requiresVisitFirst == default(SceneTag) || HelperMonkey.SafeFetch<bool>((int)id.requiresVisitFirst, ManagerSingleton<WorldManager>.I().scenesWeveBeenIn))
                        list.Add(id.spotId);
                    
                }

                return list.ToArray();
            }
        }

        return null;
    }
    public void RemoveAllOwnerMarkedSpots(string ownerName)
    {
        // Except also removes duplicate entries from the whole used list, not only this owner's
        // spots, and it makes every spot of this owner available again.
        ManagerSingleton<QuestManager>.I().usedFindSpots = ManagerSingleton<QuestManager>.I().usedFindSpots.Except(GetSpotsForOwner(ownerName)).ToList();
    }
    public string GetAvailableSpotAndMarkIt(string spotOwner)
    {
        string[] availableSpots = GetSpotsForOwner(spotOwner);
        if (availableSpots == null || availableSpots.Length == 0)
            return null;
        if (ManagerSingleton<QuestManager>.I().usedFindSpots == null)
            ManagerSingleton<QuestManager>.I().usedFindSpots = new List<string>();
        string result;
        // The count covers used spots of this owner. Once it reaches this owner's spot count, a
        // spot is picked that may repeat and is not recorded.
        if (availableSpots.Count(s => ManagerSingleton<QuestManager>.I().usedFindSpots.Contains(s)) >= availableSpots.Length)
        {
            // For example, if spots A, B and C are all in the used list, any of the three may come
            // back here, and the used list stays unchanged.
            result = availableSpots[Random.Range(0, availableSpots.Length)];
        }
        else
        {
            var spotsToSelectFromForQuest = new List<string>(availableSpots);

            foreach (var spot in ManagerSingleton<QuestManager>.I().usedFindSpots)
            {
                spotsToSelectFromForQuest.Remove(spot);
            }

            // Only this owner's unused spots remain in this list.
            result = spotsToSelectFromForQuest[Random.Range(0, spotsToSelectFromForQuest.Count)];

            ManagerSingleton<QuestManager>.I().usedFindSpots.Add(result);
        }
        return result;
    }


    [System.Serializable]
    public class FindingSpotEntry
    {
        public string spotOwner;
        public List<FindingSpotIdEntry> spotIds = new List<FindingSpotIdEntry>();
        [HideInInspector]
        public List<string> sceneName = new List<string>();

        public bool AlreadyHasId(string spotId)
        {
            foreach(var id in spotIds)
            {
                if(id.spotId == spotId)
                {
                    return true;
                }
            }
            return false;
        }
        public int IndexOfSpotId(string spotId)
        {
            for(int i = 0; i < spotIds.Count; i++)
            {
                if(spotIds[i].spotId == spotId)
                {
                    return i;
                }
            }
            return -1;
        }
    }

    [System.Serializable]
    public class FindingSpotIdEntry
    {
        public string spotId;
        public SceneTag requiresVisitFirst;

        public FindingSpotIdEntry(string newSpotId)
        {
            spotId = newSpotId;
        }
    }
}
