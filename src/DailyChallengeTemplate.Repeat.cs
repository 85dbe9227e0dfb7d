/*
 * Describes one kind of daily challenge and builds the target a generated challenge quest asks
 * for. Templates whose conditions are met go into a weighted pool, and the chosen difficulty is
 * looked up in the parallel difficulty and count lists. The static helpers fill a subquest with a
 * random specific NPC, unlocked crop or craftable item. They run when a challenge quest is
 * generated and again when saved challenges are checked; with no candidate they log an error and
 * leave the subquest as it is.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "NewDailyChallengeTemplate", menuName = "ScriptableObject/DailyChallengeTemplate")]
public class DailyChallengeTemplate : QuestLibrary.ConditionalUnlockableTemplate
{
    [SerializeField] TextObject naming; //this should be the simple item name or what the person wanted to collect
    public TextObject confirmText; //include the number gracefully.
    public TextObject declineText;
    public Stats.ActionType action;
    /// <summary>
    /// Parallel to numberOfTimes: the position of a difficulty here selects the count at the same
    /// position, so difficulty [1,2,3] with numberOfTimes [3,5,10] makes difficulty 2 ask for 5.
    /// </summary>
    public List<int> difficulty;
    public List<int> numberOfTimes;
    /// <summary>
    /// Number of copies of this template added to the pool before shuffling, so a value of 3 is
    /// three times as likely as 1, and zero or less keeps it out entirely.
    /// </summary>
    public int likelyhoodFudge;

    public bool IsPossible() {
        return ConditionsMet();
    }

    public string Naming() {
        // An empty text id falls back to a label built from the action; unsupported actions log
        // and then use the text object's own string.
        if (naming.id == "") {
            switch (action)
            {
                case Stats.ActionType.craftItem:
                    return "Crafted any item";
                case Stats.ActionType.craftItem_specific:
                    return ItemLibrary.Get().PlzGetName_SubquestMode(specificCraftableItem);
                case Stats.ActionType.gotPlennys:
                    return "Plennys";
                case Stats.ActionType.plantedSeed:
                    return "Planted any seed";
                case Stats.ActionType.plantedSeed_specific:
                    return specificPlantableSeed.cropName + " seed";
                case Stats.ActionType.talkedToNPC:
                    return "Talked to any Oobish";
                case Stats.ActionType.talkedToNPC_specific:
                    return specificPersonThatWeCanBefriend.ToString();
                default:
                    UnityEngine.Debug.Log("not yet supported action type");
                    break;
            }
        }
        return naming.ToString("");
    }
    
    internal static void CustomizeSubquest_AnyBefriendableNPC(SubQuest subq)
    {
        // Picks a random befriendable NPC whose enum value sits below newChum1. If none qualify
        // the error is logged and the subquest is left as it is.
        List<int> npcs = new List<int>();
        for (int i = 0; i < WorldManager.I().npcStatuses.Length; i++)
        {
            // The cast compares enum values, so only names declared before newChum1 qualify.
            if (WorldManager.I().npcStatuses[i].npc.CanAffectFriendship() && (int)WorldManager.I().npcStatuses[i].npc < (int)NPCName.newChum1)
                npcs.Add(i);
        }
        if (npcs.Count == 0)
        {
            Debug.LogError("npcs doesn't contain anyone!");
            return;
        }
        // npcs holds indices into npcStatuses, so the random pick selects a status and its npc is
        // used.
        subq.npcTag = WorldManager.I().npcStatuses[npcs[Random.Range(0, npcs.Count)]].npc;
    }

    internal static void CustomizeSubquest_AnyPlantableSeed(SubQuest subq)
    {
        // Only crops that are already unlocked can be asked for. With none unlocked, the error is
        // logged and the subquest is left as it is.
        List<int> allowed = new List<int>();
        var crops = QuestLibrary.Get().cropsYouCanAsk;
        for (int i = 0; i < crops.Length; i++)
        {
            if (!crops[i].IsUnlocked())
                continue;
            
            allowed.Add(i);
        }

        if (allowed.Count == 0)
        {
            Debug.LogError("state of game is too early maybe");
            return;
        }

        subq.cropTag = crops[allowed[Random.Range(0, allowed.Count)]];
    }

    internal static void CustomizeSubquest_AnyCraftableItem(SubQuest subq)
    {
        List<int> items = new List<int>();
        for (int i = 0; i < CraftingLibrary.Get().table.Length; i++)
        {
            var cat = CraftingLibrary.Get().table[i].cat;
            // Only "furniture" ignores case; the other two category names must match exactly.
            if (cat.ToLower().Contains("furniture") || cat.Contains("consumableItems") ||
                cat.Contains("hatPlantEx"))
            {
                items.AddSingle(i);
            }
        }

        if (items.Count == 0)
        {
            Debug.LogError("state of the save file is too early?");
            return;
        }

        subq.item = CraftingLibrary.Get().table[items[Random.Range(0, items.Count)]].itm;
    }


    internal bool IsComplete(int num) {
        int i = difficulty.IndexOf(num);
        if (i == -1)
            return false;
        int inNumbers = numberOfTimes[i];

        return false;
    }
}
