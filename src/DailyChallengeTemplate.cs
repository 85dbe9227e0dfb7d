/*
 * Defines one kind of daily challenge: the action it counts, a game-state condition that must hold
 * before it is offered, and how its icon and text are built for a concrete quest. ConditionsMet
 * and IsPossible check the template against live manager state. The static CustomizeSubquest_
 * methods fill a SubQuest with a randomly chosen NPC, crafted item or crop. Icon and Description
 * later read those same SubQuest fields back, so a specific-target challenge depends on its
 * subquest having been customized first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Items;
using Stats;

public class DailyChallengeTemplate : ReferenceableObject
{
    public Sprite icon;
    public ActionType action;
    public DailyChallengeCondition condition;
    public int[] numberOfTimes;
    /// <summary>
    /// Looks up localized text keyed by this template's referenceUUID, with the description field
    /// as default text. The lookup runs again on every access.
    /// </summary>
    public string description_obj { get { return TextObject.Create("UI_Quests/dailyChallengeDescription_" + this.referenceUUID, this.description, "").ToString(); } }
    public List<int> difficulty;
    [Header("description")]
    public string description;
    public string notes;

    [Header("todo:")]
    public todot todo2 = DailyChallengeTemplate.todot.notDone;
    public int likelyhoodFudge = 1;
    /// <summary>
    /// For the three specific-target actions the sprite comes from the quest's chosen target.
    /// talkedToNPC with npcTag nobody, and every other action, fall back to the assigned icon and
    /// then to the library's fallback sprite.
    /// </summary>
    public Sprite Icon(SubQuest quest)
    {
        switch (action)
        {
            case ActionType.craftItem_specific:
                return quest.item.sprite;
            case ActionType.plantedSeed_specific:
                    return FullItemLibrary.Get().GetCropItem(quest.cropTag).sprite;
            case ActionType.talkedToNPC_specific:
                if (quest.npcTag != NPCName.nobody)
                {
                    return StaticNPCData.Get(quest.npcTag).portrait;
                }
                break;
        }
        if(icon != null)
        {
            return icon;
        }
        return GraphicsLibrary.Get().fallbackSprite;
    }
    /// <summary>
    /// Reads only the first subquest and switches on its statActionIfApplicable, not on this
    /// template's action field. It swaps an [item], [crop] or [npc] placeholder for the target's
    /// display name. Text without the placeholder comes back unchanged.
    /// </summary>
    public string Description(QuestManager.DailyChallenge d)
    {
        var sub = d.quest.SubQuests()[0];
        switch (sub.statActionIfApplicable)
        {
            case ActionType.craftItem_specific:
                return description_obj.Replace("[item]", sub.item.DisplayName(false));
            case ActionType.plantedSeed_specific:
                return description_obj.Replace("[crop]", FullItemLibrary.Get().GetCropItem(sub.cropTag).DisplayName(false));
            case ActionType.talkedToNPC_specific:
                if (sub.npcTag != NPCName.nobody)
                {
                    return description_obj.Replace("[npc]", StaticNPCData.Get(sub.npcTag).npcName_obj);
                }
                break;
        }        
        return description_obj;
    }
    /// <summary>
    /// Conditions outside the switch, including none, count as met.
    /// </summary>
    internal bool ConditionsMet()
    {
        switch (condition)
        {
            case DailyChallengeCondition.hankerbotActivated:
                return SystemToggle.HankerbotIsRunning();
            case DailyChallengeCondition.anNPCHasBeenMet:
                return NPCLibrary.Get().GetBefriendableNPCs(true).Count > 0;
            case DailyChallengeCondition.houseIsUpgradeable:
                return (SystemToggle.CanDecorate() && ManagerSingleton<WorldItemManager>.I().playerHouse.buildingSize <= 1);
            case DailyChallengeCondition.friendshipSystemActive:
                return (SystemToggle.Friendship());
            case DailyChallengeCondition.aClubhouseIsOpen:
                return (SystemToggle.HowManyClubhousesAreOpen() >= 1);
            case DailyChallengeCondition.plennysIsActive:
                return SystemToggle.PlennysIsActive();

        }
        return true;
    }
    /// <summary>
    /// The integer Random.Range excludes its max, so every index from 0 to Count-1 can be picked.
    /// With an empty list, Range(0,0) returns 0 and the indexing throws; the anNPCHasBeenMet
    /// condition tests this same call for a nonempty result.
    /// </summary>
    public static void CustomizeSubquest_AnyBefriendableNPC(SubQuest sq)
    {
        var possible = NPCLibrary.Get().GetBefriendableNPCs(true);
        sq.npcTag = possible[UnityEngine.Random.Range(0, possible.Count)];
    }
    /// <summary>
    /// Pools hotplate and kettle recipes so each recipe is equally likely whichever group it is in.
    /// The chosen recipe's output item becomes the target.
    /// </summary>
    public static void CustomizeSubquest_AnyCraftableItem(SubQuest sq)
    {
        var cookTops = ItemLibrary.Get().GetRecipeGroup(RecipeGroup.hotplate, true);
        var kettleTops = ItemLibrary.Get().GetRecipeGroup(RecipeGroup.kettle, true);
        var recipes = new List<CraftingRecipe>();
        for (int i = 0; i < cookTops.Length; i++)
        {
            recipes.Add(cookTops[i]);
        }
        for (int i = 0; i < kettleTops.Length; i++)
        {
            recipes.Add(kettleTops[i]);
        }
        sq.item = recipes[UnityEngine.Random.Range(0, recipes.Count)].outItem.itm;
    }
    /// <summary>
    /// Nine crops are always in the pool. bubblesprouts joins as a tenth after Pantsabear Hill has
    /// been visited, which moves each crop's odds from 1 in 9 to 1 in 10.
    /// </summary>
    public static void CustomizeSubquest_AnyPlantableSeed(SubQuest sq)
    {
        var crops = new List<WorldItemManager.CropTag>();
        crops.Add(WorldItemManager.CropTag.sweetiebeetie);
        crops.Add(WorldItemManager.CropTag.caroot);
        crops.Add(WorldItemManager.CropTag.muz);
        crops.Add(WorldItemManager.CropTag.clothplant);
        crops.Add(WorldItemManager.CropTag.pompadoot);
        crops.Add(WorldItemManager.CropTag.flooti);
        crops.Add(WorldItemManager.CropTag.lopauliflower);
        crops.Add(WorldItemManager.CropTag.springbean);
        crops.Add(WorldItemManager.CropTag.zinooka);

        if (WildlandsChallenge.VisitedPantsabearHill()){
            crops.Add(WorldItemManager.CropTag.bubblesprouts);
        }

        sq.cropTag = crops[UnityEngine.Random.Range(0, crops.Count)];
    }

    /// <summary>
    /// Returns false when the action has nothing left to do today, for example when every
    /// appropriate ooblet is already researched or every badge is earned. Actions outside the
    /// switch are always possible. Any exception while querying the managers is logged and counts
    /// as not possible.
    /// </summary>
    public bool IsPossible()
    {
        try
        {
            switch (action)
            {
                case ActionType.scanOoblet:
                    return OobletLibrary.Get().AppropriateOoblets().Any(x => !WorldManager.ResearchOoblet.OobletHasBeenResearched_AllRarities(x) );
                case ActionType.earnedAnyBadge:
                    return Badges.BadgeLibrary.Get().badges.Any(x => !ManagerSingleton<Badges.BadgeManager>.I().BadgeIsGot(x.tag));
                case ActionType.tinstleTaskCompleted:
                    return ManagerSingleton<WorldManager>.I().townProjects.Any(x => (x.IsActive() || x.status == TownProjects.TownProjectStatus.doneTimer || x.status == TownProjects.TownProjectStatus.custom));
                // Possible only when the clothing shop offers a wearable the player does not
                // already own.
                case ActionType.buyClothing:
                    try
                    {
                        if (ManagerSingleton<ShopManager>.I().clothingShop.availableItems.Any(x => ((x.item is WearableItem) && !ManagerSingleton<InventoryManager>.I().clothingInventory.Contains(x.item as WearableItem))))
                        {
                            return true;
                        }
                    }
                    catch (Exception err)
                    {
                        Debug.LogError(err);
                        return false;
                    }
                    return false;
                case ActionType.collectUncommonSeed:
                    return ManagerSingleton<WorldManager>.I().GetTodaysOoblets().Any(x => x.rarity == OobletSpeciesData.SpeciesVariation.Rarity.unusual);
                case ActionType.collectGleamySeed:
                    // Also possible after Portforward has been visited, even if none of today's
                    // ooblets is gleamy.
                    return (ManagerSingleton<WorldManager>.I().GetTodaysOoblets().Any(x => x.rarity == OobletSpeciesData.SpeciesVariation.Rarity.gleamy)) || WildlandsChallenge.VisitedPortforward();
                case ActionType.assembleARecipe:
                    return ManagerSingleton<InventoryManager>.I().GetUnlearnedPartialRecipe() != null;
            }
        }
        catch(Exception err)
        {
            Debug.LogError(err);
            return false;
        }
        return true;
    }

    public enum DailyChallengeCondition
    {
        none, hankerbotActivated, anNPCHasBeenMet, houseIsUpgradeable, friendshipSystemActive, aClubhouseIsOpen, plennysIsActive
    }
    public enum todot
    {
        notDone, doLater, done, maybeDone
    }
}
