/*
 * Holds the designer-set data for one town project and answers questions about it: its localized
 * texts, its cost in gummies and items, whether its unlock requirements are met, and how to
 * describe them. Runtime status is not stored here: Status reads it from the world manager's town
 * project states by tag. Get finds the asset for a tag through the unlock library. IsLocked
 * combines badge count, player level and, for tower requirements, a fixed chain of other projects
 * that must be done.
 */
using System.Linq;
using static ItemLibrary;
using Stats;
using UnityEngine;

namespace TownProjects
{
    public class TownProject : ScriptableObject
    {
        /// <summary>
        /// The value "n/a" in this field or in depositMessage skips the text lookup and is returned
        /// unchanged by the matching _obj getter.
        /// </summary>
        public string depositHeader = "Frunbuns repair kit";

        public string depositMessage = "Ready to repair Frunbuns?";

        public TownProjectTag tag;

        public string projectDescription;

        public string description;

        public bool useDeposit;

        public bool hasCost;

        public bool useCostFromQuest;

        public int gummiesCost;

        public QuestStatus questTemplate;

        /// <summary>
        /// Used only when useCostFromQuest is false; otherwise ItemCost reads the quest template.
        /// </summary>
        public ItemAndAmountGroup itemCost;

        public TownProjectUnlockRequirement[] unlockRequirements;
        public int badgeRequirementQuantity;
        public int playerLevelRequirement;

        public Vector3 positionInBadgetown_map;

        /// <summary>
        /// The text key is built from the field name and the tag, so the tag balloon gives
        /// "UI_TinstleTasks/projectDescription_balloon", and the serialized text is passed along
        /// with it.
        /// </summary>
        public string projectDescription_obj => TextObject.Create("UI_TinstleTasks/projectDescription_" + tag.ToString(), projectDescription).ToString();

        public string description_obj => TextObject.Create("UI_TinstleTasks/description_" + tag.ToString(), description).ToString();

        public string depositHeader_obj
        {
            get
            {
                if (depositHeader == "n/a")
                    return "n/a";
                return TextObject.Create("UI_TinstleTasks/depositHeader_" + tag.ToString(), depositHeader).ToString();
            }
        }

        public string depositMessage_obj
        {
            get
            {
                if (depositMessage == "n/a")
                    return "n/a";
                return TextObject.Create("UI_TinstleTasks/depositMessage_" + tag.ToString(), depositMessage).ToString();
            }
        }

        /// <summary>
        /// Counts cost entries: one for a positive gummy cost plus one per item entry. For example,
        /// 50 gummies and two item types give 3, and no gummies with a null item group give 0.
        /// </summary>
        public int NumReq()
        {
            int count = 0;
            if (gummiesCost > 0)
            {
                count++;
            }
            ItemLibrary.ItemAndAmountGroup itemAndAmountGroup = ItemCost();
            count += ((itemAndAmountGroup == null) ? 0 : itemAndAmountGroup.items.Length);
            return count;
        }

        /// <summary>
        /// Builds one bullet line per requirement, joined by newlines, with [n] replaced by the
        /// badge or level number. Requirement kinds without a case, such as the tower ones, add no
        /// text but still get a newline separator.
        /// </summary>
        public string GetRequirementText()
        {
            var requirements = unlockRequirements;
            var requirementText = "";

            for (var index = 0; index < requirements.Length; index++)
            {
                var requirement = requirements[index];
                if (index != 0)
                {
                    requirementText += "\n";
                }
                switch (requirement)
                {
                    case TownProjectUnlockRequirement.badgeQuantity:
                        // The tags are rich text markup that raise, enlarge and colour the number.
                        requirementText += "• You need to earn <voffset=-0.1em><size=130%><color=#1dbb9b><b>[n]</b></color><size=100%><voffset=0em> badges before you're ready to take on this task!".Replace(
                            "[n]", badgeRequirementQuantity.ToString());
                        break;

                    case TownProjectUnlockRequirement.otherTownProject:
                        requirementText += "todo";
                        break;

                    case TownProjectUnlockRequirement.playerLevel:
                        requirementText += "• You need to be level <voffset=-0.1em><size=130%><color=#1dbb9b><b>[n]</b></color><size=100%><voffset=0em> before you're ready to take on this task!".Replace(
                            "[n]", playerLevelRequirement.ToString());
                        break;

                    case TownProjectUnlockRequirement.wip:
                        requirementText += "This task is still under development (we broke it real bad)";
                        break;
                }
            }

            return requirementText;
        }

        /// <summary>
        /// Decides whether the requirement text should be shown at all.
        /// </summary>
        public bool DisplayUnlockRequirement()
        {
            // Tower requirements are checked only by IsLocked and have no text in
            // GetRequirementText.
            TownProjectUnlockRequirement[] ignoredRequirements = new TownProjectUnlockRequirement[]
            {
                TownProjectUnlockRequirement.custom_mamooniaTower,
                TownProjectUnlockRequirement.custom_nullwhereTower,
                TownProjectUnlockRequirement.custom_portforwardTower,
                TownProjectUnlockRequirement.custom_pantsabearHillTower,
                TownProjectUnlockRequirement.custom_tippyTopTower,
            };
            if (unlockRequirements.Length == 0)
            {
                return false;
            }

            // Any tower requirement anywhere in the list hides the text.
            if (unlockRequirements.Any(x => ignoredRequirements.Any(y => y == x)))
            {
                return false;
            }

            // Only the first entry is checked here: a player-level requirement listed first hides
            // the text, but one listed later does not.
            if (unlockRequirements[0] == TownProjectUnlockRequirement.playerLevel)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true at the first unmet requirement and false when all are met or the list is
        /// empty. otherTownProject has no case, so it never locks a project here.
        /// </summary>
        public bool IsLocked()
        {
            foreach (var requirement in unlockRequirements)
            {
                switch (requirement)
                {
                    case TownProjectUnlockRequirement.badgeQuantity:
                        if (ManagerSingleton<Badges.BadgeManager>.I().NumberOfBadgesEarned() < badgeRequirementQuantity)
                        {
                            return true;
                        }

                        break;

                    case TownProjectUnlockRequirement.custom_nullwhereTower:
                        // Each tower needs the chain before it: the Oobnet tower and the balloon,
                        // then mamoonia, nullwhere, portforward and pantsabear hill in that order.
                        // For example, portforward needs the first four done.
                        if (!TownProjectState.Get(TownProjectTag.badgetownOobnetTower, true).IsDone()
                            || !TownProjectState.Get(TownProjectTag.balloon, true).IsDone()
                            || !TownProjectState.Get(TownProjectTag.mamooniaTower, true).IsDone())
                        {
                            return true;
                        }

                        break;

                    case TownProjectUnlockRequirement.custom_mamooniaTower:
                        if (!TownProjectState.Get(TownProjectTag.badgetownOobnetTower, true).IsDone()
                            || !TownProjectState.Get(TownProjectTag.balloon, true).IsDone())
                        {
                            return true;
                        }

                        break;

                    case TownProjectUnlockRequirement.wip:
                        // A wip requirement locks the project no matter what else the list holds.
                        return true;

                    case TownProjectUnlockRequirement.playerLevel:
                        if (ManagerSingleton<InventoryManager>.I().PlayerLevel < playerLevelRequirement)
                        {
                            return true;
                        }

                        break;

                    case TownProjectUnlockRequirement.custom_portforwardTower:
                        if (!TownProjectState.Get(TownProjectTag.badgetownOobnetTower, true).IsDone()
                            || !TownProjectState.Get(TownProjectTag.balloon, true).IsDone()
                            || !TownProjectState.Get(TownProjectTag.mamooniaTower, true).IsDone()
                            || !TownProjectState.Get(TownProjectTag.nullwhereTower, true).IsDone())
                        {
                            return true;
                        }

                        break;

                    case TownProjectUnlockRequirement.custom_pantsabearHillTower:
                        if (!TownProjectState.Get(TownProjectTag.badgetownOobnetTower, true).IsDone()
                            || !TownProjectState.Get(TownProjectTag.balloon, true).IsDone()
                            || !TownProjectState.Get(TownProjectTag.mamooniaTower, true).IsDone()
                            || !TownProjectState.Get(TownProjectTag.nullwhereTower, true).IsDone()
                            || !TownProjectState.Get(TownProjectTag.portforwardTower, true).IsDone())
                        {
                            return true;
                        }

                        break;

                    case TownProjectUnlockRequirement.custom_tippyTopTower:
                        if (!TownProjectState.Get(TownProjectTag.badgetownOobnetTower, true).IsDone()
                            || !TownProjectState.Get(TownProjectTag.balloon, true).IsDone()
                            || !TownProjectState.Get(TownProjectTag.mamooniaTower, true).IsDone()
                            || !TownProjectState.Get(TownProjectTag.nullwhereTower, true).IsDone()
                            || !TownProjectState.Get(TownProjectTag.portforwardTower, true).IsDone()
                            || !TownProjectState.Get(TownProjectTag.pantsabearHillTower, true).IsDone())
                        {
                            return true;
                        }

                        break;
                }
            }

            return false;
        }

        public TownProjectStatus Status()
        {
            // Indexes the world manager's state array by the tag's integer value, so that array
            // must follow the enum's order.
            return ManagerSingleton<WorldManager>.I().townProjects[(int)tag].Status;
        }

        public bool IsDone()
        {
            Status();
            return Status() == TownProjectStatus.done;
        }

        /// <summary>
        /// With useCostFromQuest, the cost is the item group of the template quest's fetchNew
        /// sub-quest.
        /// </summary>
        public ItemAndAmountGroup ItemCost()
        {
            if (useCostFromQuest)
            {
                return questTemplate.GetSubQuestOfType(SubQuest.SubQuestType.fetchNew).itemGroup;
            }
            return itemCost;
        }

        /// <summary>
        /// Progress counters exist only for threePlennysOrders: the done count is the number of
        /// completed Plenny's orders from statistics, and the target is 3. Other tags give 0 for
        /// both.
        /// </summary>
        public int DoneQuantity()
        {
            if (tag == TownProjectTag.threePlennysOrders)
            {
                return ManagerSingleton<Statistics>.I().GetCountOfAction(ActionType.plennysOrderComplete);
            }
            return 0;
        }
        public int DoQuantity()
        {
            if (tag == TownProjectTag.threePlennysOrders)
            {
                return 3;
            }
            return 0;
        }
        /// <summary>
        /// The tag check keeps other projects, whose counters are both 0, from counting as
        /// complete.
        /// </summary>
        public bool ShouldBeCompleted()
        {
            return tag == TownProjectTag.threePlennysOrders && DoneQuantity() >= DoQuantity();
        }

        /// <summary>
        /// Looks up the asset for a tag in the unlock library.
        /// </summary>
        public static TownProject Get(TownProjectTag tag)
        {
            var unlockLibrary = UnlockLibrary.Get();
            unlockLibrary.GetTownProject(tag);
            return UnlockLibrary.Get().GetTownProject(tag);
        }
    }
}
