/*
 * A Unity asset describing one quest: short description, subquests, type and tags, broadcast
 * hooks, HUD choice and rewards. Tag queries go through IsTagged, which treats a null tag array as
 * untagged. Completion side effects come from OnComplete_QuestTagBehaviour. Descriptions are
 * localized when read through shortDescription_obj, and LocalizeEverything walks every non-legacy
 * QuestData and reads all of them.
 */
using UnityEngine;
[CreateAssetMenu(fileName = "Quest_FetchQuest", menuName = "OotInventory/Quest/QuestData", order = 1)]
public class QuestData : ReferenceableObject
{
    public string shortDescription;

    /// <summary>
    /// The "[useCurSubquest]" marker is returned unchanged so that ShortDescription can swap it for
    /// the current subquest's description. Any other text goes through TextObject.QuickObj with
    /// "UI_Quests" and this asset's name.
    /// </summary>
    public string shortDescription_obj
    {
        get
        {
            if (shortDescription == "[useCurSubquest]") { return shortDescription; }
            return TextObject.QuickObj(shortDescription, "UI_Quests", -1, "", name);
        }
    }

    public bool useRuntimeSubquests;

    public SubQuest[] subQuests;

    public QuestType questType;

    public DialogueGroup dialogue_ifApplicable;

    public bool dailyFromNPC;

    public float header_broadcastOptions;
    public string broadcastMethod_onInit;
    public string broadcastParameter_onInit;
    public string broadcastMethod_onBegin;
    public string broadcastParameter_onBegin;
    public string broadcastMethod_onComplete;
    public string broadcastParameter_onComplete;
    public string broadcastMethod_onFulfil;
    public string broadcastMethod_onTick;

    public float header_alertAndHUDSettings;
    public bool beckonOnFulfil;
    public enum HUDType : int
    {
        none,
        fancy,
        normalHUD,
        gotsaplopHUD
    }
    public HUDType hudType;
    public SceneTag fancyHUD_ifApplicable;

    public Reward[] reward;
    public string rewardText_fromImporter;
    public Reward[] preQuestItemRecieve;
    public bool IsClubhouseQuest()
    {
        return IsTagged(QuestTag.clubhouse);
    }
    /// <summary>
    /// True for both Plenny's board types, main and plus.
    /// </summary>
    public bool IsPlennys()
    {
        return (questType == QuestType.plennysPlus || questType == QuestType.plennys); 
    }
    public bool IsDailyChallenge()
    {
        return IsTagged(QuestTag.dailyChallenge);
    }
    public enum QuestTag : int
    {
        gotsaplop,
        clubhouse,
        dailyChallenge,
        dubblesSign
    }
    public QuestTag[] questTags;
    /// <summary>
    /// A null tag array counts as having no tags rather than throwing.
    /// </summary>
    public bool IsTagged(QuestTag tag)
    {
        if (questTags != null)
        {
            for (int i = 0; i < questTags.Length; i++)
            {
                if (questTags[i] == tag) { return true; }
            }
        }
        return false;
    }
    /// <summary>
    /// Only the dubblesSign tag has a completion effect here: it switches on the dubblesSign flag
    /// in SystemToggle. All other tags are ignored.
    /// </summary>
    public void OnComplete_QuestTagBehaviour()
    {
        if (questTags != null)
        {
            for (int i = 0; i < questTags.Length; i++)
            {
                if (questTags[i] == QuestTag.dubblesSign)
                {
                    SystemToggle.Get().dubblesSign = true;
                }
            }
        }
    }
    /// <summary>
    /// True when any subquest is a fetchNew or fetchRandomItem that also has useDeposit set. Other
    /// subquest types never count, even with useDeposit set.
    /// </summary>
    public static bool IsDepositQuest(SubQuest[] sqs)
    {
        for (int i = 0; i < sqs.Length; i++)
        {
            bool isDepositQuest = (sqs[i].type == SubQuest.SubQuestType.fetchNew || sqs[i].type == SubQuest.SubQuestType.fetchRandomItem);
            if (isDepositQuest)
            {
                if (sqs[i].useDeposit)
                {
                    return true;
                }
            }
        }
        return false;
    }
    public Clubhouse clubhouseIfClubhouseQuest;

    public bool autoComplete;
    public bool pinnedQuest;

    public string ShortDescription(QuestStatus qs)
    {
        // The marker is replaced only if shortDescription_obj returned it unchanged; localized
        // text is passed through as is.
        return shortDescription_obj.Replace("[useCurSubquest]", qs.DescriptionOfCurrentSubQuest());
    }
    internal static void LocalizeEverything()
    {
        foreach (QuestData q in SaveableReferencesList.Get().GetObjectsOfType<QuestData>())
        {
            if (!q.legacyUnusedAsset)
            {
                string s = q.shortDescription_obj;
                SubQuest[] subQuests = q.subQuests;
                foreach (SubQuest sq in subQuests)
                {
                    // The back-reference is set before the subquest's descriptions are read. The
                    // values read are not used; the loop's effect lies in the getter calls and
                    // this assignment.
                    sq.questIBelongToIfApplicable = q;
                    string s2 = sq.customDescription_obj;
                    string s3 = sq.customCompletedDescription_obj;
                }
            }
        }
    }
}
