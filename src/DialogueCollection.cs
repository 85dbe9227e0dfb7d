/*
 * Serves one NPC's dialogue: which story node to show today, which reaction comment to make, and
 * fallback lines. GetTodaysDailyo first keeps the current story, then takes the first unvisited
 * node in npcStoryNodes_asUUIDs order, and otherwise picks an evergreen node. Evergreen picks are
 * seeded from the save name and this NPC's talk count. Nodes are found by linear UUID search over
 * npcStory. Reaction choice shuffles every ReactionType and keeps the first one that has authored
 * text and passes the ReactionaryDialogueLog checks.
 */
using System.Collections.Generic;
using UnityEngine;
using Stats;
using System;

public class DialogueCollection : ScriptableObject
{
    public static DialogueCollection Get(NPCName npc)
    {
        return StaticNPCData.Get(npc).dialogueCollection;
    }

    public NPCName npc;
    public string[] npcStoryNodes_asUUIDs;
    public StaticNPCData.NPCStory[] npcStory;
    public TextAsset npcStoryText;

    public DialogueGroup[] fallbackDialogues;
    public ReactionaryDialogue[] reactions;
    public TextAsset npcReactionsText;
    [Serializable] public class ReactionaryDialogue {
        public ReactionType condition;
        public string dialogue;
        /// <summary>
        /// The text key has the form Dialogue_&lt;npc&gt;/reaction_&lt;condition&gt;, and any
        /// exception during creation yields TextObject.error instead.
        /// </summary>
        public TextObject DialogueObj(NPCName who) {
            try {
                return TextObject.Create("Dialogue_" + who.ToString() + "/reaction_" + condition.ToString(), dialogue); 
            }catch {return TextObject.error; }
        }
    }
    public enum ReactionType {
        none,
        newHair,
        newClothes,
        raining,
        followbaby,
        hat,
        shirt,
        shoes,
        lowego,
        outfit,
        backpack,
        exterior,
        tired,
    }

    /// <summary>
    /// Builds the list by casting indices, which relies on ReactionType values running 0 to n-1.
    /// Any exception while checking is logged and ends in none.
    /// </summary>
    public ReactionType GetReactionalDailyo() {
        //New idea: spews out all conditions and returns a random one
        List<ReactionType> results = new List<ReactionType>();
        for(int i = 0; i < Enum.GetNames(typeof(ReactionType)).Length; i++) {
            ReactionType type = (ReactionType)i;
            if(type == ReactionType.none)continue;
            results.Add(type);
        }
        HelperMonkey.RandomizeList(results);

        try {
            for(int i = 0; i < results.Count; i++) {
                if(WillDoReaction(results[i]))return (ReactionType)results[i];
            }
        }catch(Exception e) {DebugGUI.OobletsException("DialogueCollection | GetReactionalDailyo | Failed to find reaction", e); }
        return ReactionType.none;
    }
    
    /// <summary>
    /// Needs authored text for the type and no earlier comment on it in the log. Only the types
    /// listed with a log check can return true; lowego, newClothes, newHair, exterior and unknown
    /// types return false.
    /// </summary>
    public bool WillDoReaction(ReactionType type) {
        if(GetReaction(type)==null) return false;
        if(ReactionaryDialogueLog.Get().AlreadyCommented(type))return false;
        switch(type) {
            case ReactionType.tired: return ReactionaryDialogueLog.Get().DoCommentOnTired();
            case ReactionType.raining: return ReactionaryDialogueLog.Get().DoCommentOnRain();
            case ReactionType.followbaby: return ReactionaryDialogueLog.Get().DoCommentOnNewOoblet();

            case ReactionType.hat: return ReactionaryDialogueLog.Get().DoCommentOnNewHat();
            case ReactionType.shirt: return ReactionaryDialogueLog.Get().DoCommentOnNewShirt();
            case ReactionType.shoes: return ReactionaryDialogueLog.Get().DoCommentOnNewShoes();

            case ReactionType.outfit: return ReactionaryDialogueLog.Get().DoCommentOnNewOutfit();

            case ReactionType.backpack: return ReactionaryDialogueLog.Get().DoCommentOnNewBackpack();


            case ReactionType.lowego:
            case ReactionType.newClothes:
            case ReactionType.newHair:
            case ReactionType.exterior:
                return false;
            default: return false;
        }
    }


    /// <summary>
    /// Returns the first entry whose condition matches, so a duplicate condition later in the array
    /// is never reached.
    /// </summary>
    public ReactionaryDialogue GetReaction(ReactionType condition) {
        if(reactions == null) return null;
        for(int i = 0; i < reactions.Length; i++) {
            if(reactions[i].condition == condition)return reactions[i];
        }
        return null;
    }

    /// <summary>
    /// Uniform pick using the integer Range overload, whose upper bound is exclusive, so every
    /// index from 0 to Length - 1 can come up.
    /// </summary>
    public DialogueGroup GetFallbackDialogue() {
        if(fallbackDialogues == null || fallbackDialogues.Length == 0) return null;
        return fallbackDialogues[UnityEngine.Random.Range(0, fallbackDialogues.Length)];
    }

    /// <summary>
    /// Reseeds the global UnityEngine.Random state, so later Random calls anywhere follow from this
    /// seed. The same save name and talk count give the same shuffle, and a new talk count changes
    /// it.
    /// </summary>
    public StaticNPCData.NPCStory RandomEvergreen() {
        //seed random for player by their game name
        int myHash = 0;
        myHash += MetaManager.I().gameName.GetHashCode();

        myHash += ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.talkedToNPC_specific, (int)npc);

        UnityEngine.Random.InitState(myHash);

        //shuffle list
        string[] shufStoryNodes_guids = HelperMonkey.RandomizeBuiltinArray(this.npcStoryNodes_asUUIDs, true);
        for(int i = 0; i < shufStoryNodes_guids.Length; i++) {
            StaticNPCData.NPCStory node = GetDailyoNode(shufStoryNodes_guids[i]);
            if(node != null && node.evergreen) {
                return node;
            }
        }


        return null;
    }

    public StaticNPCData.NPCStory GetDailyoNode(string uuid) {
        int i = GetDailyoNodeIndex(uuid);
        if(i != -1) return npcStory[i];
        return null;
    }

    /// <summary>
    /// Returns -1 when no npcStory entry's UUID() matches.
    /// </summary>
    public int GetDailyoNodeIndex(string uuid) {
        for(int i = 0; i < npcStory.Length; i++) {
            if(npcStory[i].UUID() == uuid)return i;
        }
        return -1;
    }

    /// <summary>
    /// The current story wins unless ignoreCurrentUuid is set or it is no longer listed in
    /// npcStoryNodes_asUUIDs. Node UUIDs without a matching npcStory entry are skipped.
    /// </summary>
    public StaticNPCData.NPCStory GetTodaysDailyo(List<string> storyProgress, string currentStoryUuid, bool ignoreCurrentUuid) {
        if(currentStoryUuid != null || currentStoryUuid != "") {
            if(!ignoreCurrentUuid && Array.IndexOf(npcStoryNodes_asUUIDs,currentStoryUuid) != -1) {//IF CURRENT STORY IS AVAILABLE....
                StaticNPCData.NPCStory test = GetDailyoNode(currentStoryUuid);
                if(test != null) {
                    return test; //return the current story for no repeated content
                }
            }
        }



        //attempt the first one not visited
        for(int i = 0; i < npcStoryNodes_asUUIDs.Length; i++) {
            if(storyProgress.Contains(npcStoryNodes_asUUIDs[i]))continue;
            string guid = npcStoryNodes_asUUIDs[i];
            StaticNPCData.NPCStory s = GetDailyoNode(guid);
            if(s != null) {
                return s; 
            }
        }

        //return the tiered up evergreen story for casual stuff
        return RandomEvergreen();
    }
}
