/*
 * Models an order on one of two quest boards held by WorldManager (the main list and the plus
 * list) and the daily cycle that maintains them. NewDay drops expired unaccepted orders, then tops
 * up each tier on each board to four. Each new order is built by Init_Random, which picks a tier
 * item not already wanted on that board. Init_Preset then prices it, creates the backing
 * QuestStatus with a money reward, sets its expiry and registers it with WorldManager. Accept,
 * Decline, Cancel and Complete move the order through QuestManager; the order does not store which
 * list it is on, so callers pass isPlus to choose the list, item pools and prices.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class QuestBoardQuest : SaveableClass
{
    public CollectableItem[] wanted_itm;
    public int[] wanted_amt;
    public bool accepted;
    public int payment;
    public QuestStatus generatedQuest;
    public string orderFrom_id;

    /// <summary>
    /// Resolves orderFrom_id, of the form group_index, to a shop name: for "b_3" the split gives
    /// group "b" and index 3, returning plennyPlusAdditionalNames_obj[3]. An empty id is first
    /// replaced by a random "a_" id, and an unknown group yields "-". Any parse or index error
    /// clears the id and retries, and the retry draws a fresh id.
    /// </summary>
    internal string getOrderFrom
    {
        get
        {
            if(orderFrom_id==null || orderFrom_id == "") { orderFrom_id = GetNewShopName(false); }
            try
            {
                string group = orderFrom_id.Split("_"[0])[0];
                int index = int.Parse(orderFrom_id.Split("_"[0])[1]);
                switch (group)
                {
                    case "a":
                        return QuestLibrary.Get().plennysShopNames_obj[index];
                    case "b":
                        return QuestLibrary.Get().plennyPlusAdditionalNames_obj[index];
                }
                return "-";
            }
            catch
            {
                orderFrom_id = "";
                return getOrderFrom;
            }
        }
    }
    /// <summary>
    /// Builds ids for every main shop name ("a_0", "a_1", ...) and, when incPlennysPlus is set,
    /// every additional name ("b_0", ...). It then picks one uniformly; the integer Random.Range
    /// excludes its upper bound, so every list entry can be drawn.
    /// </summary>
    string GetNewShopName(bool incPlennysPlus)
    {
        List<string> list = new List<string>();
        for (int i = 0; i < QuestLibrary.Get().plennysShopNames_obj.Length; i++)
        {
            list.Add("a_" + i);
        }
        if (incPlennysPlus)
        {
            for (int i = 0; i < QuestLibrary.Get().plennyPlusAdditionalNames_obj.Length; i++)
            {
                list.Add("b_" + i);
            }
        }
        return list[UnityEngine.Random.Range(0, list.Count)];
    }
    public OobletsTime expireTime;
    public int orderTier;

    public static void NewDay()
    {
        // Either list may be null on a fresh world, and the code below indexes both without null
        // checks, so they are created first.
        if (ManagerSingleton<WorldManager>.I().questBoardQuests == null) { ManagerSingleton<WorldManager>.I().questBoardQuests = new List<QuestBoardQuest>(); }
        if (ManagerSingleton<WorldManager>.I().plentysPlusQuests == null) { ManagerSingleton<WorldManager>.I().plentysPlusQuests = new List<QuestBoardQuest>(); }

        // Pruning runs before counting so that slots freed by expired orders are refilled the same
        // day.
        RemoveUnacceptedQuests();
        //generate new quests for every tier up to the current player max.
        int maxQuestInTier = 4;
        int highestTier = ManagerSingleton<WorldManager>.I().questBoardTier;
        // Tiers run from 0 to questBoardTier inclusive, while Init_Random handles only tiers 0 to
        // 3.
        for (int i = 0; i < highestTier + 1; i++)
        {
            // Accepted and unaccepted orders are counted alike. The clamp prevents a negative
            // request: with 6 orders at a tier the count becomes 4 and 0 are generated, while with
            // 3 orders 1 is generated.
            int currNumAtThisTier = (NumberAtThisTier(i, false));
            if (currNumAtThisTier >= maxQuestInTier) { currNumAtThisTier = maxQuestInTier; }
            GenerateNewOrders(maxQuestInTier - currNumAtThisTier, i, false);

            currNumAtThisTier = (NumberAtThisTier(i, true));
            if (currNumAtThisTier >= maxQuestInTier) { currNumAtThisTier = maxQuestInTier; }
            GenerateNewOrders(maxQuestInTier - currNumAtThisTier, i, true);
        }
        // Restores tier order on each board after new orders have been appended.
        SortOrdersByTier();
    }
    /// <summary>
    /// Rebuilds each list rather than removing in place. Accepted orders stay regardless of time,
    /// unaccepted ones stay until their expiry passes, and orders with a null expireTime are
    /// dropped either way.
    /// </summary>
    static void RemoveUnacceptedQuests()
    {
        //remove expired quests
        List<QuestBoardQuest> newQuestList = new List<QuestBoardQuest>();
        for (int i = 0; i < ManagerSingleton<WorldManager>.I().questBoardQuests.Count; i++)
        {
            QuestBoardQuest bq = ManagerSingleton<WorldManager>.I().questBoardQuests[i];
            if (bq.expireTime != null)
            {
                if (bq.accepted) { newQuestList.Add(bq); }
                else
                {
                    if (!bq.expireTime.HasPassed())
                    {
                        newQuestList.Add(bq);
                    }
                }
            }
        }
        ManagerSingleton<WorldManager>.I().questBoardQuests = newQuestList;
        List<QuestBoardQuest> newQuestList2 = new List<QuestBoardQuest>();
        for (int i = 0; i < ManagerSingleton<WorldManager>.I().plentysPlusQuests.Count; i++)
        {
            QuestBoardQuest bq = ManagerSingleton<WorldManager>.I().plentysPlusQuests[i];
            if (bq.expireTime != null)
            {
                if (bq.accepted) { newQuestList2.Add(bq); }
                else
                {
                    if (!bq.expireTime.HasPassed())
                    {
                        newQuestList2.Add(bq);
                    }
                }
            }
        }
        ManagerSingleton<WorldManager>.I().plentysPlusQuests = newQuestList2;
    }
    static void SortOrdersByTier()
    {
        // List.Sort is not stable, so orders of equal tier may change their relative position.
        ManagerSingleton<WorldManager>.I().questBoardQuests.Sort((QuestBoardQuest x, QuestBoardQuest y) => { return x.orderTier.CompareTo(y.orderTier); });
        ManagerSingleton<WorldManager>.I().plentysPlusQuests.Sort((QuestBoardQuest x, QuestBoardQuest y) => { return x.orderTier.CompareTo(y.orderTier); });
    }
    static int NumberAtThisTier(int tier, bool isPlus = false)
    {
        int count = 0;
        if (!isPlus)
        {
            for (int i = 0; i < ManagerSingleton<WorldManager>.I().questBoardQuests.Count; i++)
            {
                if (ManagerSingleton<WorldManager>.I().questBoardQuests[i].orderTier == tier) { count++; }
            }
        }
        else
        {
            for (int i = 0; i < ManagerSingleton<WorldManager>.I().plentysPlusQuests.Count; i++)
            {
                if (ManagerSingleton<WorldManager>.I().plentysPlusQuests[i].orderTier == tier) { count++; }
            }
        }
        return count;
    }

    /// <summary>
    /// Each new instance registers itself with WorldManager inside Init_Preset, so the objects
    /// created here need not be kept.
    /// </summary>
    public static void GenerateNewOrders(int number, int tier, bool isPlus = false)
    {
        for (int i = 0; i < number; i++)
        {
            new QuestBoardQuest().Init_Random(tier, isPlus);
        }
    }
    /// <summary>
    /// Checks each item against the player's inventory using the matching amount, so wanted_itm and
    /// wanted_amt must be the same length. An order with no items counts as fulfillable.
    /// </summary>
    public bool CanBeFulfilled()
    {
        for (int i = 0; i < wanted_itm.Length; i++)
        {
            if (!InventoryManager.PlayerInv().HasItem(wanted_itm[i], wanted_amt[i]))
            {
                return false;
            }
        }
        return true;
    }
    public int MaxQuestAmt(bool isPlus = false) //max amount of quests player can take on
    {
        QuestLibrary ql = QuestLibrary.Get();
        if (!isPlus)
            return ql.plennysAcceptQuestStartNum + ManagerSingleton<WorldManager>.I().questBoardTier * ql.plennysAcceptQuestPerTier;
        else
            return ql.plennysPlusAcceptQuestStartNum + ManagerSingleton<WorldManager>.I().questBoardTier * ql.plennysPlusAcceptQuestPerTier;
    }
    public static QuestBoardQuest GetViaQuest(QuestStatus lookFor)
    {
        // Searches the main board first, then the plus board. A null list counts as empty, and
        // null entries are skipped.
        QuestBoardQuest q = GetViaQuest(ManagerSingleton<WorldManager>.I().questBoardQuests, lookFor);
        if(q!=null) { return q; }
        else
        {
            q = GetViaQuest(ManagerSingleton<WorldManager>.I().plentysPlusQuests, lookFor);
            if(q!=null) { return q; }
        }
        return null;
    }
    static QuestBoardQuest GetViaQuest(List<QuestBoardQuest> list, QuestStatus lookFor)
    {
        for (int i = 0; i < (list == null ? 0 : list.Count); i++)
        {
            if (list[i] != null)
            {
                if (list[i].generatedQuest == lookFor)
                {
                    return list[i];
                }
            }
        }
        return null;
    }
    public bool CanBeAccepted(bool isPlus = false)
    {
        // Counts accepted orders on the chosen board, including this one if it is already
        // accepted. Acceptance is allowed only while that count is below the limit.
        int questLimit = MaxQuestAmt(isPlus);
        int questsAccepted = 0;
        if (!isPlus)
        {
            foreach (QuestBoardQuest bq in ManagerSingleton<WorldManager>.I().questBoardQuests)
            {
                if (bq.accepted)
                { questsAccepted++; }
            }
        }
        else
        {
            foreach (QuestBoardQuest bq in ManagerSingleton<WorldManager>.I().plentysPlusQuests)
            {
                if (bq.accepted)
                { questsAccepted++; }
            }
        }
        return (questsAccepted < questLimit);
    }
    public int RandomAmount(int tier)
    {
        // Tier 0 draws from 10, 15 and 20; tier 1 adds 30; any other tier, negative ones included,
        // adds 40. Each amount in the chosen set is equally likely.
        int[] amt = null;
        switch (tier)
        {
            case 0:
                amt = new int[] { 10, 15, 20 };
                break;
            case 1:
                amt = new int[] { 10, 15, 20, 30 };

                break;
            default:
                amt = new int[] { 10, 15, 20, 30, 40 };
                break;
        }
        return amt[Random.Range(0, amt.Length)];
    }
    public void Init_Random(int tier, bool isPlus = false)
    {
        CollectableItem[] itmArray;
        if(!isPlus)
        {
            // The tier indexes a four-element list, so a tier above 3 throws.
            List<CollectableItem[]> cicArray = new List<CollectableItem[]>(4);
            cicArray.Add(QuestLibrary.Get().plennysItems_tier1);
            cicArray.Add(QuestLibrary.Get().plennysItems_tier2);
            cicArray.Add(QuestLibrary.Get().plennysItems_tier3);
            cicArray.Add(QuestLibrary.Get().plennysItems_tier4);
            itmArray = cicArray[tier];
        }
        else
        {
            List<CollectableItem[]> cicArray = new List<CollectableItem[]>(4);
            cicArray.Add(QuestLibrary.Get().plennysPlusItems_tier1);
            cicArray.Add(QuestLibrary.Get().plennysPlusItems_tier2);
            cicArray.Add(QuestLibrary.Get().plennysPlusItems_tier3);
            cicArray.Add(QuestLibrary.Get().plennysPlusItems_tier4);
            itmArray = cicArray[tier];
        }

        // The chosen pool is reordered in place, so the library's own array changes order.
        itmArray = RandomizeItemArray(itmArray);
        CollectableItem itm = null;
        // Takes the first item in the shuffled order that passes IsAppropriate. If none passes,
        // the loop ends holding the last item examined, and that item is used.
        for (int i = 0; i < itmArray.Length; i++)
        {
            itm = itmArray[i];
            if (IsAppropriate(itm, isPlus)) { break; }
        }
        int amt = RandomAmount(tier);
        Init_Preset(new CollectableItem[] {itm}, new int[] {amt}, tier, isPlus);
    }
    /// <summary>
    /// Swaps each position with a random earlier one; Random.Range(0, t) excludes t. At t = 0 the
    /// range is empty and Unity returns 0, so the first step swaps the element with itself.
    /// </summary>
    CollectableItem[] RandomizeItemArray(CollectableItem[] itemArray)
    {
        for (int t = 0; t < itemArray.Length; t++)
        {
            CollectableItem tmp = itemArray[t];
            int r = Random.Range(0, t);
            itemArray[t] = itemArray[r];
            itemArray[r] = tmp;
        }
        return itemArray;
    }
    /// <summary>
    /// Rejects an item that any order on the same board, accepted or not, already wants. Craftable
    /// items also need a recipe that exists and is unlocked; all other items pass.
    /// </summary>
    bool IsAppropriate(CollectableItem itm, bool isPlus = false)
    {
        if (!isPlus)
        {
            for (int i = 0; i < ManagerSingleton<WorldManager>.I().questBoardQuests.Count; i++)
            {
                for (int j = 0; j < ManagerSingleton<WorldManager>.I().questBoardQuests[i].wanted_itm.Length; j++)
                {
                    if (ManagerSingleton<WorldManager>.I().questBoardQuests[i].wanted_itm[j] == itm)
                    {
                        return false;
                    }
                }
            }
        }
        else
        {
            for (int i = 0; i < ManagerSingleton<WorldManager>.I().plentysPlusQuests.Count; i++)
            {
                for (int j = 0; j < ManagerSingleton<WorldManager>.I().plentysPlusQuests[i].wanted_itm.Length; j++)
                {
                    if (ManagerSingleton<WorldManager>.I().plentysPlusQuests[i].wanted_itm[j] == itm)
                    {
                        return false;
                    }
                }
            }
        }
        if (itm.canBeCrafted)
        {
            CraftingRecipe cr = itm.GetRecipe();
            if (cr == null)
            {
                return false;
            }
            return cr.IsUnlocked();
        }
        return true;
    }
    /// <summary>
    /// The order of steps matters. Items, amounts and tier are stored before pricing reads them,
    /// payment is set before CreateQuest copies it into the reward, and the order is registered
    /// with WorldManager only after everything else is filled.
    /// </summary>
    public void Init_Preset(CollectableItem[] itms, int[] amts, int tier, bool isPlus = false)
    {
        wanted_amt = amts;
        wanted_itm = itms;
        orderTier = tier;
        // The price total is a float and is rounded to the nearest integer for the payment.
        payment = Mathf.RoundToInt(GetOrderCostOfAll(isPlus));
        CreateQuest(isPlus);
        expireTime = OobletsTime.Now();
        // Expiry is the creation time moved forward by 60 * 24 * 2 = 2880, in the units OffsetBy
        // takes.
        expireTime.OffsetBy(60 * 24 * 2);
        // The shop-name pool follows the board: plus orders may draw from both name lists, main
        // orders only from the first.
        orderFrom_id = GetNewShopName(isPlus);
        ManagerSingleton<WorldManager>.I().AddNewQuestBoardQuest(this, isPlus);
    }
    public float GetOrderCostOfAll(bool isPlus = false)
    {
        float total = 0;
        for (int i = 0; i < wanted_itm.Length; i++)
        {
            // Each line adds the item's price for this tier and board times its amount; for
            // example, a unit price of 3 for 15 items adds 45.
            total += wanted_itm[i].GotsaplopPrice(orderTier, isPlus) * wanted_amt[i];
        }
        return total;
    }
    /// <summary>
    /// Builds the QuestStatus from the board's helper template through QuestManager, then replaces
    /// its reward with a single money reward equal to payment.
    /// </summary>
    public void CreateQuest(bool isPlus = false)
    {
        QuestStatus sampleStatus;
        if (!isPlus) { sampleStatus = QuestLibrary.Get().questBoardQuestHelper; }
        else { sampleStatus = QuestLibrary.Get().questBoardPlusQuestHelper; }
        generatedQuest = ManagerSingleton<QuestManager>.I().QuestBoardAutoGenerate(sampleStatus, this);
        generatedQuest.runtime_reward = new Reward[] { new Reward()};
        generatedQuest.runtime_reward[0].rewardType = Reward.RewardType.money;
        generatedQuest.runtime_reward[0].quantity = payment;
    }
    /// <summary>
    /// Removes the order from its board and also ends the quest in QuestManager, passing false.
    /// </summary>
    public void Cancel(bool isPlus = false)
    {
        Decline(isPlus);
        ManagerSingleton<QuestManager>.I().EndQuest(generatedQuest, false);
    }
    /// <summary>
    /// Only removes the order from the chosen list; the generated quest is left untouched.
    /// </summary>
    public void Decline(bool isPlentysPlus = false)
    {
        if(!isPlentysPlus) { ManagerSingleton<WorldManager>.I().questBoardQuests.Remove(this); }
        else { ManagerSingleton<WorldManager>.I().plentysPlusQuests.Remove(this); }
    }

    /// <summary>
    /// Marks the order accepted, which keeps it through NewDay pruning and counts it against
    /// MaxQuestAmt, and hands the quest to QuestManager.
    /// </summary>
    public void Accept()
    {
        accepted = true;
        ManagerSingleton<QuestManager>.I().AddQuest(generatedQuest);
    }
    /// <summary>
    /// Logs the completion statistic, removes the order from its board and lets QuestManager
    /// complete the quest.
    /// </summary>
    public void Complete(bool isPlentysPlus = false)
    {
        ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.plennysOrderComplete, 1);
        if (!isPlentysPlus) { ManagerSingleton<WorldManager>.I().questBoardQuests.Remove(this); }
        else { ManagerSingleton<WorldManager>.I().plentysPlusQuests.Remove(this); }
        ManagerSingleton<QuestManager>.I().CompleteQuest(generatedQuest);
    }

    /// <summary>
    /// SaveableClass members: the instance is always marked important, and saving is delegated to
    /// QuestBoardQuest_Save.
    /// </summary>
    public int savedIndex { get; set; }
    public bool isSaved { get; set; }
    public bool isImportantInstance { get { return true; } }
    public void Save(OobSave.NewSaveManager saveManager)
    {
        (new OobSave.QuestBoardQuest_Save()).Save(saveManager, this);
    }
    /// <summary>
    /// After loading, the quest's subquests are rebuilt from wanted_itm and wanted_amt.
    /// </summary>
    internal void OnLoad()
    {
        FillQuestItems(generatedQuest);
    }
    /// <summary>
    /// Replaces any existing runtime subquests with a single fetchNew subquest whose item group is
    /// built from this order's items and amounts. Its description is the "[itemGrp]" token rather
    /// than literal text.
    /// </summary>
    public void FillQuestItems(QuestStatus questStatus)
    {
        questStatus.runtime_subQuests = new SubQuest[1];
        questStatus.runtime_subQuests[0] = new SubQuest(true);
        questStatus.runtime_subQuests[0].type = SubQuest.SubQuestType.fetchNew;
        questStatus.runtime_subQuests[0].itemGroup = new ItemLibrary.ItemAndAmountGroup();
        questStatus.runtime_subQuests[0].itemGroup.BuildFrom(wanted_itm, wanted_amt);
        questStatus.runtime_subQuests[0].customDescription = "[itemGrp]";
    }
}
