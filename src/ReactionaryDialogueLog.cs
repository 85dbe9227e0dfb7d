/*
 * Tracks which ooblet species and worn items have already drawn a reaction, and which reaction
 * types were used today, keeping one shared instance on WorldManager so it can be saved. Each
 * DoCommentOn check tests a condition. When the condition holds, the check records the subject so
 * it will not trigger again, appends its reaction type to reactionsToday, and returns true.
 * AlreadyCommented is the only member that creates reactionsToday when it is null, while the
 * DoCommentOn methods append to it directly, so it has to run before them.
 */
using System.Collections.Generic;
using OobSave;
using UnityEngine;

[System.Serializable]
public class ReactionaryDialogueLog : SaveableClass
{
    public List<OobletSpecies> commentedOn_oobletSpecies;
    public List<CollectableItem> commentedOn_items;
    /// <summary>
    /// Reaction types used so far; entries can repeat, because the rain and tired checks append on
    /// every true call.
    /// </summary>
    public List<DialogueCollection.ReactionType> reactionsToday;

    /// <summary>
    /// Creates the log lazily on WorldManager, so every caller gets the one instance held there.
    /// </summary>
    public static ReactionaryDialogueLog Get()
    {
        if (ManagerSingleton<WorldManager>.I().reactionaryDialogueLog == null)
        {
            ManagerSingleton<WorldManager>.I().reactionaryDialogueLog = new ReactionaryDialogueLog();
        }

        return ManagerSingleton<WorldManager>.I().reactionaryDialogueLog;
    }

    /// <summary>
    /// Creates the list on first use, so callers can Add right after a true result; true means this
    /// species has not drawn a comment yet.
    /// </summary>
    public bool DoCommentOnThis(OobletSpecies species)
    {
        if (commentedOn_oobletSpecies == null)
        {
            commentedOn_oobletSpecies = new List<OobletSpecies>();
        }

        return !commentedOn_oobletSpecies.Contains(species);
    }

    public bool DoCommentOnNewOoblet()
    {
        List<OobletStats> currentFollowers = ManagerSingleton<OobletManager>.I().GetCurrentFollowBabies_Stats();
        // Stops at the first follower whose species is new, so one call records at most one
        // species; an empty follower list returns false.
        foreach (OobletStats follower in currentFollowers)
        {
            if (DoCommentOnThis(follower.oobletType.species))
            {
                commentedOn_oobletSpecies.Add(follower.oobletType.species);
                reactionsToday.Add(DialogueCollection.ReactionType.followbaby);
                return true;
            }
        }

        return false;
    }

    public bool DoCommentOnThis(CollectableItem item)
    {
        // A null item means nothing is worn in that slot; returning before the list is created
        // keeps the hat, shoes and backpack checks from adding null.
        if (item == null)
        {
            return false;
        }

        if (commentedOn_items == null)
        {
            commentedOn_items = new List<CollectableItem>();
        }

        return !commentedOn_items.Contains(item);
    }

    public bool DoCommentOnNewHat()
    {
        WearableItem hat = ManagerSingleton<InventoryManager>.I().GetWornItemInSlot(WearableType.hat);
        if (DoCommentOnThis(hat))
        {
            commentedOn_items.Add(hat);
            reactionsToday.Add(DialogueCollection.ReactionType.hat);
            return true;
        }

        return false;
    }

    public bool DoCommentOnNewShirt()
    {
        WearableItem shirt = ManagerSingleton<InventoryManager>.I().GetWornItemInSlot(WearableType.top);
        if (shirt == null)
        {
            return false;
        }

        if (shirt.wearableProperties == null)
        {
            return false;
        }

        // Tops that hide the lower body count as outfits and are handled by DoCommentOnNewOutfit,
        // so each top goes down exactly one of the two paths.
        if (shirt.wearableProperties.hideLowerBody == true)
        {
            return false;
        }

        if (DoCommentOnThis(shirt))
        {
            commentedOn_items.Add(shirt);
            reactionsToday.Add(DialogueCollection.ReactionType.shirt);
            return true;
        }

        return false;
    }

    public bool DoCommentOnNewShoes()
    {
        WearableItem shoes = ManagerSingleton<InventoryManager>.I().GetWornItemInSlot(WearableType.boots);
        if (DoCommentOnThis(shoes))
        {
            commentedOn_items.Add(shoes);
            reactionsToday.Add(DialogueCollection.ReactionType.shoes);
            return true;
        }

        return false;
    }

    public bool DoCommentOnRain()
    {
        // There is no seen-list here, so every call while it is raining appends another raining
        // entry.
        if (ServiceSingleton<GameManager>.I().IsRaining(true))
        {
            reactionsToday.Add(DialogueCollection.ReactionType.raining);
            return true;
        }

        return false;
    }

    public bool DoCommentOnTired()
    {
        // For example, energy 19.5 counts as tired while exactly 20 does not; like rain, each true
        // call appends again.
        if (ManagerSingleton<InventoryManager>.I().currentPlayerEnergy < 20f)
        {
            reactionsToday.Add(DialogueCollection.ReactionType.tired);
            return true;
        }

        return false;
    }

    public bool AlreadyCommented(DialogueCollection.ReactionType conditional)
    {
        if (reactionsToday == null)
        {
            reactionsToday = new List<DialogueCollection.ReactionType>();
        }

        bool result = reactionsToday.Contains(conditional);
        return result;
    }

    public bool DoCommentOnNewOutfit()
    {
        WearableItem shirt = ManagerSingleton<InventoryManager>.I().GetWornItemInSlot(WearableType.top);
        if (shirt == null)
        {
            return false;
        }

        if (shirt.wearableProperties == null)
        {
            return false;
        }

        // This is the reverse of the shirt check: only tops that hide the lower body are treated
        // as outfits.
        if (shirt.wearableProperties.hideLowerBody == false)
        {
            return false;
        }

        if (DoCommentOnThis(shirt))
        {
            commentedOn_items.Add(shirt);
            reactionsToday.Add(DialogueCollection.ReactionType.outfit);
            return true;
        }

        return false;
    }

    public bool DoCommentOnNewBackpack()
    {
        WearableItem backpack = ManagerSingleton<InventoryManager>.I().GetWornItemInSlot(WearableType.backpack);
        if (DoCommentOnThis(backpack))
        {
            commentedOn_items.Add(backpack);
            reactionsToday.Add(DialogueCollection.ReactionType.backpack);
            return true;
        }

        return false;
    }

    #region SAVE INTERFACE FUNCTIONS

    public int savedIndex { get; set; }
    public bool isSaved { get; set; }
    public bool isImportantInstance => true;
    public void Save(NewSaveManager saveManager)
    {
        // Hands this instance to ReactionaryDialogueLog_Save, which writes it through the given
        // save manager.
        ReactionaryDialogueLog_Save save = new ReactionaryDialogueLog_Save();
        save.Save(saveManager, this);
    }
    #endregion
}
