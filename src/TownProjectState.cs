/*
 * Holds the saved progress of one town project and moves it through its statuses, passing
 * project-specific reactions to a lazily created TP_EventHandler. States live in
 * WorldManager.townProjects, indexed by the integer value of their tag; Get fills missing slots
 * and TickAll walks them all. Begin, MarkAsSeen, BeDone and AbsolutelyDone advance the status,
 * each notifying the handler. Timer projects pass through doneTimer, which Tick watches until
 * OnTimerDone runs. Costs combine gummies with items drawn from the inventory, a per-project
 * deposit or the quest's fetch items.
 */
using UnityEngine;

[System.Serializable]
public class TownProjectState : SaveableClass
{
    /// <summary>
    /// Raw stored status; code reads it through Status, which can report locked instead.
    /// </summary>
    public TownProjects.TownProjectStatus status;
    public TownProjects.TownProjectTag id;
    /// <summary>
    /// Completion time for timer projects as {day, tick}; BeDone writes it and Tick reads it.
    /// </summary>
    public int[] willBeDoneAt;
    public QuestStatus associatedQuestIfApplicable;

    /// <summary>
    /// Only meaningful while the status is custom, because CustomStatus hides it otherwise.
    /// </summary>
    public string customStatus;
    /// <summary>
    /// While true, Tick makes a hidden project available once triggerAt has passed.
    /// </summary>
    public bool waitingToTrigger;
    public OobletsTime triggerAt;


    /// <summary>
    /// Handler cache, filled by EV() on first use.
    /// </summary>
    private TP_EventHandler ev;

    public TownProjects.TownProjectStatus Status
    {
        get
        {
            // Locking is computed, not stored. Available, active and activeSeen read as locked
            // whenever the handler reports IsLocked, and other statuses pass through unchanged.
            switch (status)
            {
                case TownProjects.TownProjectStatus.available:
                case TownProjects.TownProjectStatus.active:
                case TownProjects.TownProjectStatus.activeSeen:

                    if (EV() != null && EV().IsLocked())
                        return TownProjects.TownProjectStatus.locked;

                    return status;

            }

            return status;
        }

        set
        {
            // Locked cannot be stored because the getter derives it, so this assignment is dropped
            // after logging.
            if (value == TownProjects.TownProjectStatus.locked)
            {
                Debug.LogError("You can't set the status to locked currently until we refactor things. Locked is dynamic");
                return;
            }

            // Assigning the current status again does not repeat StatusChanged.
            if (value != status)
            {
                status = value;
                EV().StatusChanged(status);
            }
        }
    }


    /// <summary>
    /// Builds the handler that matches id the first time it is needed and reuses it after that.
    /// Tags without a case get the base TP_EventHandler.
    /// </summary>
    public TP_EventHandler EV()
    {
        if (ev != null)
            return ev;

        switch (id)
        {
            case TownProjects.TownProjectTag.mimpins:
                ev = new TP_EventHandler_Mimpins().Init(this);
                break;
            case TownProjects.TownProjectTag.houseFixUp0:
                ev = new TP_EventHandler_HouseFixUp().Init(this);
                break;
            case TownProjects.TownProjectTag.openTownHall:
                ev = new TP_EventHandler_Townhall().Init(this);
                break;
            case TownProjects.TownProjectTag.frunbuns:
                ev = new TP_EventHandler_Frunbuns().Init(this);
                break;
            case TownProjects.TownProjectTag.badgetownOobnetTower:
                ev = new TP_EventHandler_OobnetTower().Init(this);
                break;
            case TownProjects.TownProjectTag.legacy_cleanupTrash:
                ev = new TP_EventHandler_ReconstitootA().Init(this);
                break;
            case TownProjects.TownProjectTag.scanner:
                ev = new TP_EventHandler_Scanner().Init(this);
                break;
            case TownProjects.TownProjectTag.peaksnubs:
                ev = new TP_EventHandler_Peaksnubs().Init(this);
                break;
            case TownProjects.TownProjectTag.dancebarn:
                ev = new TP_EventHandler_Dancebarn().Init(this);
                break;
            case TownProjects.TownProjectTag.balloon:
                ev = new TP_EventHandler_Balloon().Init(this);
                break;
            case TownProjects.TownProjectTag.threePlennysOrders:
                ev = new TP_EventHandler_Plennys().Init(this);
                break;
            case TownProjects.TownProjectTag.printyPress:
                ev = new TP_EventHandler_Printypress().Init(this);
                break;
            // Both scan-count tags share one handler class.
            case TownProjects.TownProjectTag.scanSixOoblets:
            case TownProjects.TownProjectTag.scanTwelveOoblets:
                ev = new TP_EventHandler_ScanXOoblets().Init(this);
                break;
            case TownProjects.TownProjectTag.legacy_cleanupTrashB:
                ev = new TP_EventHandler_ReconstitootB().Init(this);
                break;
            case TownProjects.TownProjectTag.legacy_exportCrateA:
                ev = new TP_EventHandler_ExportCrateA().Init(this);
                break;
            case TownProjects.TownProjectTag.legacy_exportCrateB:
                ev = new TP_EventHandler_ExportCrateB().Init(this);
                break;
            case TownProjects.TownProjectTag.legacy_exportCrateC:
                ev = new TP_EventHandler_ExportCrateC().Init(this);
                break;
            case TownProjects.TownProjectTag.wildlands:
                ev = new TP_EventHandler_Wilds().Init(this);
                break;
            case TownProjects.TownProjectTag.reconstitooterNew:
                ev = new TP_EventHandler_Reconstitoot_New().Init(this);
                break;
            case TownProjects.TownProjectTag.mossprouts:
                ev = new TP_EventHandler_Mossprouts().Init(this);
                break;
            case TownProjects.TownProjectTag.hankerbot:
                ev = new TP_EventHandler_Hankerbot().Init(this);
                break;
            case TownProjects.TownProjectTag.giftBasketA:
                ev = new TP_EventHandler_GiftBasketA().Init(this);
                break;
            case TownProjects.TownProjectTag.giftBasketB:
                ev = new TP_EventHandler_GiftBasketB().Init(this);
                break;
            case TownProjects.TownProjectTag.mamooniaTower:
                ev = new TP_EventHandler_Mamoonia().Init(this);
                break;
            case TownProjects.TownProjectTag.level6Wildlands:
                ev = new TP_EventHandler_WildlandsLvl6().Init(this);
                break;
            case TownProjects.TownProjectTag.level2Wildlands:
                ev = new TP_EventHandler_WildlandsLvl2().Init(this);
                break;
            case TownProjects.TownProjectTag.level10Wildlands:
                ev = new TP_EventHandler_WildlandsLvl10().Init(this);
                break;
            case TownProjects.TownProjectTag.nullwhereTower:
                ev = new TP_EventHandler_Nullwhere().Init(this);
                break;
            case TownProjects.TownProjectTag.balloonUpgrade:
                ev = new TP_EventHandler_BalloonUpgrade().Init(this);
                break;
            case TownProjects.TownProjectTag.portforwardTower:
                ev = new TP_EventHandler_Portforward().Init(this);
                break;
            case TownProjects.TownProjectTag.moreTrash:
                ev = new TP_EventHandler_MoreTrash().Init(this);
                break;
            case TownProjects.TownProjectTag.openTheDmv:
                // PostInit runs right after Init, so a DMV project that is already done sets its
                // licence day as soon as its handler exists.
                ev = new TP_EventHandler_OpenDMV().Init(this);
                ((TP_EventHandler_OpenDMV)ev).PostInit();
                break;
            case TownProjects.TownProjectTag.dirigible:
                ev = new TP_EventHandler_Dirigible().Init(this);
                break;
            case TownProjects.TownProjectTag.pantsabearRelic:
                ev = new TP_EventHandler_PantsabearRelic().Init(this);
                break;
            case TownProjects.TownProjectTag.pantsabearHillTower:
                ev = new TP_EventHandler_PantsabearHill().Init(this);
                break;
            case TownProjects.TownProjectTag.playerShop:
                ev = new TP_EventHandler_PlayerShop().Init(this);
                break;
            case TownProjects.TownProjectTag.tippyTopTower:
                ev = new TP_EventHandler_TippyTop().Init(this);
                break;


            default:
                ev = new TP_EventHandler().Init(this);
                break;
        }

        return ev;
    }

    public InventoryContainer Deposit()
    {
        // The deposit key is "townProject_" plus the tag name, the same key ObjectCostMet builds.
        return ManagerSingleton<InventoryManager>.I().GetDeposit("townProject_" + id.ToString());
    }

    public bool IsDone()
    {
        return Status == TownProjects.TownProjectStatus.done;
    }

    public bool IsDoneOrTimerDone()
    {
        return Status == TownProjects.TownProjectStatus.done || Status == TownProjects.TownProjectStatus.doneTimer;
    }

    public static void Destroy(TownProjects.TownProjectTag tag)
    {
        // Sizes the array to one slot per tag before clearing, so the slot indexed by this tag
        // exists.
        ManagerSingleton<WorldManager>.I().townProjects = HelperMonkey.ResizeArray(ManagerSingleton<WorldManager>.I().townProjects, System.Enum.GetNames(typeof(TownProjects.TownProjectTag)).Length);
        ManagerSingleton<WorldManager>.I().townProjects[(int)tag] = null;
    }

    public static TownProjectState Get(TownProjects.TownProjectTag tag, bool fixIfMissing = true)
    {
        TownProjectState state = HelperMonkey.SafeFetch((int)tag, ManagerSingleton<WorldManager>.I().townProjects);
        // With fixIfMissing true, a missing entry or one whose id does not match its slot is
        // replaced by a fresh hidden state. With false, the caller may receive null or the
        // mismatched entry.
        if ((state == null || state.id != tag) && fixIfMissing)
        {
            ManagerSingleton<WorldManager>.I().townProjects = HelperMonkey.ResizeArray(ManagerSingleton<WorldManager>.I().townProjects, System.Enum.GetNames(typeof(TownProjects.TownProjectTag)).Length);
            state = new TownProjectState();
            state.id = tag;
            state.status = TownProjects.TownProjectStatus.hidden;
            ManagerSingleton<WorldManager>.I().townProjects[(int)tag] = state;
        }
        return state;
    }

    public void MarkAsSeen(bool onlyIfNotAlready = false)
    {
        // With onlyIfNotAlready, a project already activeSeen skips OnSeen. Done and doneTimer
        // projects are never moved back, and every other status, including hidden, available or
        // custom, becomes activeSeen after OnSeen runs.
        if (onlyIfNotAlready && Status == TownProjects.TownProjectStatus.activeSeen)
            return;

        if (IsDoneOrTimerDone())
            return;

        EV().OnSeen();
        Status = TownProjects.TownProjectStatus.activeSeen;
    }

    public void BeginQuest()
    {
        // Projects without a quest template start no quest.
        var tmp = TownProjects.TownProject.Get(id).questTemplate;
        if (tmp == null)
        {
            return;
        }

        ManagerSingleton<QuestManager>.I().InitiateQuest(tmp.npc, tmp, true);
    }

    public void AbsolutelyDone()
    {
        // The guard makes sure nothing below runs twice. Setting done fires StatusChanged first,
        // then the statistic is logged, the quest completed, follow-up projects triggered and the
        // WorldManager told the task ended.
        if (Status == TownProjects.TownProjectStatus.done)
            return;

        Status = TownProjects.TownProjectStatus.done;
        ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.tinstleTaskCompleted, 1);
        CompleteQuestIfApplicable();
        EV().TriggerOtherProjects();
        ManagerSingleton<WorldManager>.I().TinstleTaskEnded(id);
    }

    public void CompleteQuestIfApplicable()
    {
        var q = GetAssociatedQuest();

        if (q != null)
            ManagerSingleton<QuestManager>.I().CompleteQuest(q);
    }

    public QuestStatus GetAssociatedQuest()
    {
        // Null when the project has no quest template; otherwise the QuestManager's quest for that
        // template's data.
        if (TownProjects.TownProject.Get(id).questTemplate == null)
            return null;

        return ManagerSingleton<QuestManager>.I().GetQuestByData(TownProjects.TownProject.Get(id).questTemplate.questData);
    }

    public TownProjects.TownProject Data()
    {
        return TownProjects.TownProject.Get(id);
    }

    public bool CanBeActivated()
    {
        // A done project can never be activated again; otherwise both the gummy and item costs
        // must be met.
        if (Status == TownProjects.TownProjectStatus.done)
            return false;

        return GummiesCostMet() && ObjectCostMet();
    }

    public bool HasBegun()
    {
        // Everything past hidden and available counts as begun, including locked and custom, so
        // Begin ignores those.
        return Status != TownProjects.TownProjectStatus.hidden && Status != TownProjects.TownProjectStatus.available;
    }

    public bool IsActive()
    {
        // Status reports locked for a locked project, so a locked project is never active here.
        return Status == TownProjects.TownProjectStatus.available
            || Status == TownProjects.TownProjectStatus.active
            || Status == TownProjects.TownProjectStatus.activeSeen;
    }

    public bool IsRunning()
    {
        // True for active, activeSeen, doneTimer, custom and locked.
        switch (Status)
        {
            case TownProjects.TownProjectStatus.hidden:
            case TownProjects.TownProjectStatus.available:
            case TownProjects.TownProjectStatus.done:
                return false;
        }

        return true;
    }

    public bool IsDoableOrDone()
    {
        switch (Status)
        {
            case TownProjects.TownProjectStatus.hidden:
            case TownProjects.TownProjectStatus.locked:
                return false;
        }

        return true;
    }

    public bool IsActiveSeenOrMore()
    {
        switch (Status)
        {
            case TownProjects.TownProjectStatus.activeSeen:
            case TownProjects.TownProjectStatus.doneTimer:
            case TownProjects.TownProjectStatus.done:
            case TownProjects.TownProjectStatus.custom:
            case TownProjects.TownProjectStatus.locked: //Can't be pointed at.
                return true;

            default:
                return false;
        }
    }

    public string CustomStatus()
    {
        // Outside the custom status this returns an empty string, so handlers' marker comparisons
        // match only while the project waits in custom.
        if (Status != TownProjects.TownProjectStatus.custom)
            return "";
        else
            return customStatus;
    }

    public void MakeAvailable()
    {
        if (Status == TownProjects.TownProjectStatus.hidden)
            Status = TownProjects.TownProjectStatus.available;
    }

    public void Begin()
    {
        // Only hidden or available projects start. OnBecomeActive runs once the status is already
        // active, so handlers that call MarkAsSeen move it on to activeSeen.
        if (!HasBegun())
        {
            Status = TownProjects.TownProjectStatus.active;
            EV().OnBecomeActive();
        }
    }

    bool GummiesCostMet()
    {
        // A cost of zero or less is always met. For example, a cost of 50 is not met with 49 money
        // and is met with 50.
        return Data().gummiesCost <= 0 || ManagerSingleton<InventoryManager>.I().money >= Data().gummiesCost;
    }

    bool ObjectCostMet()
    {
        bool useDeposit = Data().useDeposit;
        InventoryContainer deposit = null;
        if (useDeposit)
        {
            string iName = "townProject_" + id.ToString();
            deposit = ManagerSingleton<InventoryManager>.I().GetDeposit(iName);
        }

        // The deposit is passed only when the project uses one; otherwise null is passed.
        return Data().ItemCost().PlayerHas(useDeposit ? deposit : null);
    }

    public void ConsumeRequirements()
    {
        // Exactly one item source is used, in this priority: the quest's fetch items, then the
        // project deposit, then the general item cost.
        if (Data().useCostFromQuest)
        {
            var q = GetAssociatedQuest();
            if (q != null)
                q.ConsumeFetchItems();
        }
        else if (Data().useDeposit)
        {
            foreach (ItemLibrary.ItemAndAmount cost in Data().ItemCost().items)
                Deposit().ConsumeThis(cost.itm, cost.amount);
        }
        else
        {
            Data().ItemCost().Consume();
        }

        // Gummies are deducted after the items, in every branch.
        ManagerSingleton<InventoryManager>.I().money -= Data().gummiesCost;
    }

    public void Refresh()
    {
        EV().Refresh();
    }

    public void BeDone()
    {
        // Timer projects wait in doneTimer until the same tick on the next day, while others
        // finish at once. For example, day 5 at tick 300 gives willBeDoneAt {6, 300}.
        if (EV().IsTimerProject())
        {
            Status = TownProjects.TownProjectStatus.doneTimer;
            willBeDoneAt = new int[2] { ServiceSingleton<GameManager>.I().day + 1, ServiceSingleton<GameManager>.I().timeOfDayInTicks };
        }
        else
        {
            AbsolutelyDone();
        }

        // Costs are taken after the status change on both paths. The world is then refreshed
        // before the handler plays its completion reaction.
        ConsumeRequirements();
        ManagerSingleton<WorldManager>.I().TownProjectsRefresh();
        EV().OnDone();
    }

    public int NumReq()
    {
        return UnlockLibrary.Get().GetTownProject(id).NumReq();
    }

    public static void TickAll()
    {
        for (int i = 0; i < ManagerSingleton<WorldManager>.I().townProjects.Length; i++)
        {
            // Slots can be null, for example after Destroy, and those are skipped.
            if (ManagerSingleton<WorldManager>.I().townProjects[i] != null)
                ManagerSingleton<WorldManager>.I().townProjects[i].Tick();
        }
    }

    public void TriggerInXDays(int days)
    {
        waitingToTrigger = true;

        triggerAt = OobletsTime.Now();
        // Example: days = 2 offsets the current time by 2880.
        triggerAt.OffsetBy(1440 * days);
    }

    void Tick()
    {
        if (waitingToTrigger)
        {
            if (Status != TownProjects.TownProjectStatus.hidden)
            {
                Debug.Log("error here!");
            }

            // Once the trigger time passes, a hidden project becomes available and the trigger is
            // cleared so it fires only once.
            if (triggerAt.HasPassed())
            {
                MakeAvailable();
                waitingToTrigger = false;
                triggerAt = null;
            }
        }

        if (Status != TownProjects.TownProjectStatus.doneTimer)
            return;

        // Rebuilds the completion time from {day, tick}. OnTimerDone runs on every Tick while the
        // status stays doneTimer, until a handler moves it elsewhere, as the timer handlers shown
        // do by switching to custom.
        var cmp = new OobletsTime(willBeDoneAt[0], willBeDoneAt[1]);
        if (cmp.HasPassedOrNow())
        {
            EV().OnTimerDone();
        }
    }

#region SAVE
    public int savedIndex { get; set; }
    public bool isSaved { get; set; }
    public bool isImportantInstance
    {
        get
        {
            // Every project state reports itself as important.
            return true;
        }
    }

    public void Save(OobSave.NewSaveManager saveManager)
    {
        // Writing the fields is handed to TownProjectState_Save.
        new OobSave.TownProjectState_Save().Save(saveManager, this);
    }
#endregion
}
