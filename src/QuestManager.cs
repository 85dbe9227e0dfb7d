using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OobSave;
using TMPro;
using UnityEngine;

public class QuestManager : ManagerSingleton<QuestManager>, SaveableClass
{
    public List<QuestStatus> quests;
    public List<QuestStatus> initializedQuests;
    public List<string> customQuestEventLog;
    public List<QuestStatus> unacceptedClubhouseQuests = new List<QuestStatus>();
    public List<int> clubhouseQuestGeneratedDays = new List<int>();
    public bool[] halloweenDialogues;
    public bool[] badgetownDayDialogues;
    public List<string> usedFindSpots = new List<string>();

    public EventChain_PortForward_Legacy.EventState portforward_state;
    public EventChain_PortForward.EventState portforward2_state;
    public EventChain_Dirigible.EventState dirigible_state;
    public EventChain_PantsabearHill.EventState pantsabearHill_state;
    public EventChain_TippyTop.EventState tippyTop_state;
    public EventChain_Oobnet.EventState oobnet_state;
    public EventChain_BungleMine.EventState bungleMine_state;
    public EventChain_BungleFactory.EventState bungleFactory_state;
    public EventChain_BungleHQ.EventState bungleHQ_state;
    public EventChain_AfterHq.EventState afterHq_state;
    public EventChain_StoryFinale.EventState storyFinale_state;
    public int newIntroA_state;
    public int newIntroB_state;
    public int newIntroC_state;
    public int newIntroD_state;
    public EventChain_Mamoonia.EventState mamoonia_state;
    public EventChain_NullwhereTrail3.EventState nullwhere_state;
    public EventChain_Cola_A.EventState cola_A_state;
    public EventChain_Cola_B.EventState cola_B_state;
    public EventChain_Cola_C.EventState cola_C_state;
    public EventChain_Cola_D.EventState cola_D_state;
    public EventChain_HalloweenEvent.EventState halloween_state;
    public EventChain_TownProjects.EventState townProjects_state;

    public int licensesAvailableOnDay = -1;
    public float paxDemo_timer;
    public List<NPCName> paxDemo_talkedTo;
    public bool[] eventChain_customBools;
    public DailyChallenge[] dailyChallenges;
    public int lastColor;
    public WildlandsChallenge wildlandsC;
    public InventoryCell wildlandsBoxCell;
    public int graveSecretFound_whatYear;
    public int tippytopBecomeActiveAfterSleepCount;
    public int oobnetPetitionCompleteAfterSleepCount;
    
    public EventChain_OobletIslands.EventState oobletIslands_state;
    public EventChain_BadgetownDay.EventState badgetownDay_state;
    public int badgetownDayEndDay;
    public int badgetownDayStartDay;
    public bool badgetownDayHasCompletedOnce;

    internal bool HasDailyChallenges()
    {
        return QuestManager.I().dailyChallenges != null && QuestManager.I().dailyChallenges.Length > 0;
    }

    public bool licensesAvailable
    {
        get
        {
            // Zero and -1 both mean no day has been set. Otherwise licenses unlock from that day
            // onward, so with day 12 stored they become available on day 12.
            if (licensesAvailableOnDay == -1 || licensesAvailableOnDay == 0)
                return false;
            return GameManager.I().day >= licensesAvailableOnDay;
        }
    }

    public delegate void BroadcastDelegate(string str);

    public event BroadcastDelegate broadcastAction;
    public void BroadcastString(string str)
    {
        if (broadcastAction != null)
        {
            broadcastAction(str);
        }
    }

    protected override void Init()
    {
        if (quests == null)
        {
            quests = new List<QuestStatus>();
        }
        if (customQuestEventLog == null)
        {
            customQuestEventLog = new List<string>();
        }
    }

    /// <summary>
    /// call when loading a save, it repairs certain backwards compatability
    /// </summary>
    public void OnLoad()
    {
        // Deletions are gathered first and removed afterwards, so the list is never changed while
        // the loop walks it. Quests without data are dropped, as are clubhouse quests that
        // WorldManager no longer lists.
        var deletes = new List<QuestStatus>();
        for (int i = 0; i < quests.Count; i++)
        {
            if (quests[i].questData == null)
            {
                deletes.Add(quests[i]);
                Debug.LogError("quest data is missing from quest " + i);
                continue;
            }

            if (quests[i].questData.IsClubhouseQuest())
            {
                if(HelperMonkey.ArrayContains(WorldManager.I().currentClubhouseQuests, quests[i])==false)
                    deletes.Add(quests[i]);
            }
        }
        for(int i = 0; i < deletes.Count; i++)
        {
            quests.Remove(deletes[i]);
        }

        // This is the reverse check: a clubhouse slot pointing at a quest that is no longer
        // running is cleared, so the two lists stay in agreement.
        for(int i = 0; i < ManagerSingleton<WorldManager>.I().currentClubhouseQuests.Length; i++)
        {
            var csq = ManagerSingleton<WorldManager>.I().currentClubhouseQuests[i];
            if (csq == null)
                continue;
            if(!quests.Contains(csq))
            {
                ManagerSingleton<WorldManager>.I().currentClubhouseQuests[i] = null;
            }    
        }

        // An initialized quest is dropped if it has a find-ooblet subquest with no species chosen,
        // or if the same data is already running. A quest can match both tests and be added twice;
        // Remove on a missing entry does nothing.
        List<QuestStatus> initDeletion = new List<QuestStatus>();
        foreach (var iq in initializedQuests)
        {
            var subs = iq.SubQuests();
            foreach (var subq in subs)
            {
                if(subq.type == SubQuest.SubQuestType.findOoblet)
                {
                    if(iq.findOobSpecies == OobletSpecies.none)
                    {
                        initDeletion.Add(iq);
                        break;
                    }
                }
            }

            foreach (var quest in quests)
            {
                if(quest.questData == iq.questData)
                {
                    initDeletion.Add(iq);
                    break;
                }
            }
        }

        foreach (var del in initDeletion)
        {
            initializedQuests.Remove(del);
        }

    }

    /// <summary>
    /// call once on load when the save files correction is happening. Fixes the issue regarding backwards compatability
    /// for the save files of version 0.99.0
    /// </summary>
    internal void BackwardCompatabilityIssue_0_99_0()
    {
        if(quests != null)
        {
            // Only quests that are not NPC dailies survive, because quests is replaced by toSave.
            // A daily also loses every dialogue status whose associated quest shares its data.
            List<QuestStatus> toSave = new List<QuestStatus>();
            for (int i = 0; i < quests.Count; i++)
            {
                var q = quests[i];
                if (q == null)
                    continue;

                try
                {
                    if (!q.questData.dailyFromNPC)
                    {
                        toSave.Add(q);
                        continue;
                    }
                    var npc = NPCStatus.Get(q.npc);
                    for (int j = 0; j < npc.dialogueStatuses.Length; j++)
                    {
                        var ds = npc.dialogueStatuses[j];

                        if (ds.dg != null && ds.dg != null && ds.dg.associatedQuest != null && ds.dg.associatedQuest.questData == q.questData)
                        { //if so, erase it, we don't need this dialogue status to continue it's not contributing real data to the 
                            //game
                            List<DialogueHandler.DialogueStatus> data = new List<DialogueHandler.DialogueStatus>(npc.dialogueStatuses);
                            // Removing at j shifts the next entry into slot j, which the loop then
                            // passes over. The array is rebuilt on each removal.
                            data.RemoveAt(j);
                            npc.dialogueStatuses = data.ToArray();
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Debug.LogError(ex);
                }
            }

            quests = toSave;
        }

        if(usedFindSpots != null && usedFindSpots.Count > 0)
        { //fixes an issue where people in a lot of places _could_ count as this, but it's supposed to just count wildlands.
            // Keeps only find spots that belong to the wildlands owner, so spots recorded
            // elsewhere stop counting.
            usedFindSpots = usedFindSpots.Intersect(FindOobletLibrary.Get().GetSpotsForOwner("wildlands")).ToList();
        }

        for (int i = 0; i < ManagerSingleton<WorldManager>.I().npcStatuses.Length; i++)
        {
            var npcStat = ManagerSingleton<WorldManager>.I().npcStatuses[i];
            if (npcStat == null)
                continue;

            if (StaticNPCData.Get(npcStat.npc) == null)
                continue;

            if (!StaticNPCData.Get(npcStat.npc).IsDailyoNPC())
                continue;

            var todaysDailyo = npcStat.GetTodaysDailyo(false);
            if (todaysDailyo.nodeType != StaticNPCData.NPCStory.type.quest)
                continue;

            var qd = todaysDailyo.quest.questData;

            var currentStatus = ManagerSingleton<QuestManager>.I().GetQuestByData(qd);
            // When today's dailyo quest is not running, the day is marked done and restarted so
            // the NPC does not wait on a quest that no longer exists.
            if (currentStatus == null) //the player is not doing this quest
            {
                npcStat.dailyoDoneToday = true;
                npcStat.BeginDailyoDay();
                continue;
            }
            //we are doing it, and we're fine
        }
    }

    /// <summary>
    /// use this method to complete a quest, this make sure events triggered upon quest completion fire.
    /// </summary>
    public void CompleteQuest(QuestStatus q)
    {
        // Contains is checked before the null test, so a null argument that is not in the list is
        // reported as not running.
        if (!quests.Contains(q))
        {
            Debug.LogError("quest isn't even running");
            return;
        }
        if (q == null)
        {
            Debug.LogError("passed null quest");
            return;
        }

        // The order matters: clubhouse bookkeeping and tag behaviour come first, then the daily
        // challenge reward starts while the DailyChallenge entry still points at q. Only after
        // that is the quest removed, and Complete is called last.
        if (q.questData.IsClubhouseQuest())
        {
            ManagerSingleton<WorldManager>.I().EndClubhouseQuest(q);
        }

        q.questData.OnComplete_QuestTagBehaviour();

        if (q.questData.IsDailyChallenge())
        {
            Debug.Log("daily challenge ended");
            EndDailyChallenge(q);
            UI_GameHUD.TryToRefreshQuestHUD();
        }

        EndQuest(q);
        q.Complete();
    }

    /// <summary>
    /// so if you have a quest spawned currently from a certain QD, supply this call with the data and it'll resolve and pass it onto
    /// CompleteQuest(QuestStatus)
    /// </summary>
    public void CompleteQuest(QuestData qd)
    {
        // If no running or initialized quest matches the data, null is passed on and handled by
        // the guard in the overload.
        CompleteQuest(GetQuestByData(qd));
    }

    /// <summary>
    /// given an NPCName, tells list of quests given by that NPC
    /// </summary>
    public List<QuestStatus> GetQuestsAssignedToNPC(NPCName npc)
    {
        List<QuestStatus> assigned = new List<QuestStatus>();

        for (int i = 0; i < (quests == null ? 0 : quests.Count); i++)
        {
            if (quests[i].npc == npc)
            {
                assigned.Add(quests[i]);
            }
        }

        return assigned;
    }

    /// <summary>
    /// use methods lol
    /// </summary>
    public void EndQuest(QuestStatus q, bool canceled = false)
    {
        // The data and NPC are read before removal because the clone sweep below needs them.
        // Cancelling only notifies the quest; it does not mark it done.
        var qd = q.questData; var assignedToWhom = q.npc;

        quests.Remove(q);

        if (initializedQuests != null)
            initializedQuests.Remove(q);

        if (canceled)
            q.Canceled();

        quests = Repair_RemoveAnyClonesIfApplicable(qd, assignedToWhom, quests);
        initializedQuests = Repair_RemoveAnyClonesIfApplicable(qd, assignedToWhom, initializedQuests);

        UI_GameHUD.TryToRefreshQuestHUD();
    }

    private List<QuestStatus> Repair_RemoveAnyClonesIfApplicable(QuestData qd, NPCName assignedToWhom, List<QuestStatus> src)
    {


        bool condition = true;

        // Only NPC dailies with a real assignee are swept. Every other quest returns the same list
        // instance unchanged.
        if(qd == null || !qd.dailyFromNPC || assignedToWhom == NPCName.nobody)
            condition = false;

        if (!condition)
            return src;

        //Okay there's really only one situation where this could get clogged up, and that would be if somebody started multiple of a daily
        //quest for the junkget. This is mostly an issue for daily quests so they don't re-start straight away, but its just like an extra
        //precaution this whole function i guess
        List<QuestStatus> retVal = new List<QuestStatus>();
        for (int i = 0; i < (src == null ? 0 : src.Count); i++)
        {
            // Every entry with the same NPC and data is dropped, not just extra copies. Null
            // entries are kept.
            if (src[i] != null && src[i].npc == assignedToWhom && src[i].questData != null && src[i].questData == qd)
            {
                Debug.Log("duplicate found!");
            }
            else
            {
                retVal.Add(src[i]); //not bad
            }
        }

        return retVal;

    }

    /// <summary>
    /// uses the resulting event after a daily quest is done, gives FR etc. If the quest we're removing was canceled we also erase
    /// any instances of reward progress.
    /// </summary>
    public void DailyoQuestDone(NPCName n, QuestData qd, bool canceled = false)
    {
        // A cancelled daily gives no friendship, but its reference id is still added to story
        // progress, so the daily is disabled either way.
        if (!canceled)
            StartCoroutine(FriendshipEarnOnceReady(n));

        NPCStatus.Get(n).storyProgress.Add(qd.referenceUUID); //disable daily
    }

    /// <summary>
    /// gives player FR when the screen is free (subsequently marks this daily COMPLETE)
    /// </summary>
    IEnumerator FriendshipEarnOnceReady(NPCName npc)
    {
        // Waits until no item popup and no modal is showing. Friendship then rises by 40 and the
        // daily is flagged done.
        while (UI_JunkGet_Simple.instance != null)
            yield return null;

        while (UIManager.I().modalOpen)
            yield return null;

        NPCStatus.Get(npc).FriendshipEarn(NumberLibrary.friendshipEarn_quest);
        NPCStatus.Get(npc).dailyoDoneToday = true; //enable complete
    }

    /// <summary>
    /// starts a quest. Typically used for quests with no instance already in game (e.g. loading a fresh save and it picks the quest
    /// up from storyManager from the start)
    /// </summary>
    public QuestStatus AddQuest(QuestStatus q)
    {
        if (quests == null)
        {
            quests = new List<QuestStatus>();
        }

        quests.Add(q);
        q.Begin();
        q.SetDesc();

        // Colours cycle through the palette. With 4 colours, lastColor values 0 through 5 give
        // colours 0, 1, 2, 3, 0, 1.
        q.color = lastColor % QuestLibrary.Get().questColours.Length;
        lastColor++;

        // Fancy-HUD quests and daily challenges are added without the "New task" alert.
        if (q.questData.hudType != QuestData.HUDType.fancy && !q.questData.IsDailyChallenge())
        {
            UI_QueuedAlert.NewAlert_B(TextObject.Create("UI_Quests/newTaskPrefix", "New task: {0}", "").ToString(GraphicsLibrary.Get().HighlightRichText_Yellow(q.QuestDescription())),
                0.1f, true);
        }

        UI_GameHUD.TryToRefreshQuestHUD(); //so the HUD updates as much as is required
        UI_QuestHUD.TryRefreshQUestHUD();
        return q;
    }

    /// <summary>
    /// Check if a quest (for finding your package box somewhere)
    /// </summary>
    public bool QuestIsFulfilled(string questRefID)
    {
        QuestStatus qs = GetQuestByRefID(questRefID);
        if (qs == null)
            return false;

        return qs.AllSubQuestsDone();
    }

    /// <summary>
    /// returns a running quest if the provided thing matches what we're after
    /// </summary>
    public QuestStatus GetQuestByRefID(string questRefID)
    {
        for (int i = 0; i < quests.Count; i++)
        {
            if (quests[i].quest_refID == questRefID)
            {
                return quests[i];
            }
        }

        return null;
    }

    /// <summary>
    /// given quest data, outputs running quest for that data, used only when quests need freezing.
    /// </summary>
    public QuestStatus GetQuestByData(QuestData dat)
    {
        // Running quests are searched before initialized ones, so a quest in both lists resolves
        // to the running one.
        for (int j = 0; j < (quests == null ? 0 : quests.Count); j++)
        {
            if (quests[j].questData == dat)
            {
                return quests[j];
            }
        }

        for (int j = 0; j < (initializedQuests == null ? 0 : initializedQuests.Count); j++)
        {
            if (initializedQuests[j].questData == dat)
            { //unfortunate necessity; completing quests otherwise.
                return initializedQuests[j];
            }
        }

        return null;
    }

    /// <summary>
    /// FRAGILE CODE IT'S ONLY HERE TO SERVE WILDLANDSMANAGER RIGHT NOW, because i fucked up prefab names.
    /// </summary>
    public QuestStatus FindInstancedQuestByName(string name)
    {
        for (int j = 0; j < (quests == null ? 0 : quests.Count); j++)
        {
            // Matches any running quest whose name contains the text, ignoring case, and returns
            // the first hit in list order.
            if (quests[j].name.IndexOf(name, System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return quests[j];
            }
        }

        return null;
    }

    /// <summary>
    /// Gets a quest if it's running in the game atm from it's data guid, used for finding persistent data about the quest.
    /// This method is so limited in scope it's about as ludicrous as it sounds. Used for persistent data like
    /// randomly generated plennys quest. This is used currently in loading plennys quest randomized sets and queued forest
    /// fire, because they're procedural.
    /// </summary>
    /// <returns>the current quest, or null if there's no quest running in memory currently</returns>
    public QuestStatus GetQuestByDataGUID(string guid)
    {
        for (int j = 0; j < (quests == null ? 0 : quests.Count); j++)
        {
            // Assumes every running quest has data; a quest without it throws here.
            if (quests[j].questData.referenceUUID == guid)
            {
                return quests[j];
            }
        }

        return null;
    }

    /// <summary>
    /// given an NPC, find_oob subquest tries to find an oob of a certain species to find, and they create their own unique
    /// text, given that oob requested. This function is to get the name of the species. When the NPC wants the oob found in the wild,
    /// we return the species.
    /// </summary>
    public string OobNameForNpcFindQuest(NPCName gottenNpcName)
    {
        try
        {
            if (quests != null)
            {
                foreach (var q in quests)
                {
                    var sqs = q.SubQuests();

                    foreach (var subq in sqs)
                    {
                        if (subq.type == SubQuest.SubQuestType.findOoblet && subq.npcTag == gottenNpcName)
                        {
                            return OobletSpeciesData.Get(q.findOobSpecies).visualName;
                        }
                    }
                }
            }


            if (initializedQuests != null)
            {
                foreach (var q in initializedQuests)
                {
                    var sqs = q.SubQuests();

                    foreach (var subq in sqs)
                    {
                        if (subq.type == SubQuest.SubQuestType.findOoblet && subq.npcTag == gottenNpcName)
                        {
                            return OobletSpeciesData.Get(q.findOobSpecies).visualName;
                        }
                    }
                }

            }

        }
        catch(System.Exception e)
        {
            Debug.LogError(e);
        }


        // Returned when no find-ooblet subquest names this NPC, or when the lookup throws.
        return "NO_OOB_SETUP";
    }

    /// <summary>
    /// given the hud type, outputs quests that use that hud type
    /// </summary>
    public List<QuestStatus> GetHUDQuests(QuestData.HUDType type)
    {
        // A null list gives null rather than an empty list, so callers must check for it.
        if (quests == null)
        {
            return null;
        }

        List<QuestStatus> retrieving = new List<QuestStatus>();

        for (int j = 0; j < quests.Count; j++)
        {
            if (quests[j].questData.hudType == type)
            {
                retrieving.Add(quests[j]);
            }
        }

        return retrieving;
    }

    /// <summary>
    /// fuck it, just this one function, because it's not something you can accidentally get more of.
    /// </summary>
    public QuestStatus GetFancyHUDQuest()
    {
        if (quests == null)
        {
            return null;
        }

        for (int j = 0; j < quests.Count; j++)
        {
            if (quests[j].questData.hudType == QuestData.HUDType.fancy)
            {
                // An untagged scene means the quest shows everywhere. Otherwise it shows only
                // inside the matching scene, and the first match in list order wins.
                if (quests[j].questData.fancyHUD_ifApplicable == SceneTag.notApplicable)
                    return quests[j];
                else if (GameManager.I().WhatSceneAreWeIn() == quests[j].questData.fancyHUD_ifApplicable)
                    return quests[j];
            }
        }

        return null;
    }

    /// <summary>
    /// because quests call these random methods, there are potentially no active game objects when they're called
    /// starts a coroutine within QuestManager I.e. so that the game objects are guaranteed to be alive when the functions
    /// are called.
    /// </summary>
    /// <param name="go"></param>
    /// <param name="method"></param>
    /// <param name="parameter"></param>
    public void SendMessageFromQuest(GameObject go, string method, string parameter)
    {
        StartCoroutine(SendMessageFromQuest_R(go, method, parameter));
    }

    /// <summary>
    /// debug hacky method to work wtih DevelopmentSettings -> DebugGUI buttons
    /// </summary>
    public static void Static_DebugGUI()
    {
        var instances = FindObjectsOfType<QuestManager>();
        if (instances == null || instances.Length == 0) 
        {
            GUILayout.Box("no instance of this class exists yet");
            return;
        }

        foreach (var instance in instances)
        {
            instance.Instance_DebugGUI();
        }
    }

    public void Instance_DebugGUI()
    {
        if (GUILayout.Button("testCustomRequirement1"))
        {
            LogCustomQuestEvent("testCustomRequirement1");
        }

        if (GUILayout.Button("daily challenges"))
        {
            DailyChallengeTemplate debugTemplate = null;

            BeginDailyChallenges(debugTemplate);
            var UI_DailyChallengeSection = UnityEngine.Object.FindObjectOfType<UI_DailyChallengesSection>();
            if (UI_DailyChallengeSection != null)
            {
                UI_DailyChallengeSection.Refresh();
            }
        }
    }

    //waits for the conditions to be right then sends the message.
    IEnumerator SendMessageFromQuest_R(GameObject go, string method, string parameter)
    {
        // Delivery is held until the game is in its normal state. SendMessage does not complain
        // when nothing receives it.
        while (GameManager.I().currentState != GameManager.GameState.normal)
        { 
            yield return null;
        }

        go.SendMessage(method, parameter, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// returns a quest with that same data if in the init list
    /// </summary>
    QuestStatus QuestFromInitList(QuestData quest)
    {
        for (int j = 0; j < (initializedQuests == null ? 0 : initializedQuests.Count); j++)
        {
            if (initializedQuests[j].questData == quest)
            { //unfortunate necessity; completing quests otherwise.
                return initializedQuests[j];
            }
        }

        return null;
    }

    /// <summary>
    /// ok so init quests are slightly nasty, they allow the player to 'SEE' the quest, but it does not activate
    /// when active is true, the quest is used
    /// </summary>
    public QuestStatus InitiateQuest(NPCName toWhom, QuestStatus quest, bool beginQuestRightNow = false)
    {
        // Reuses the initialized instance when one exists; otherwise it copies the given asset, so
        // the asset itself is never changed.
        var IEquest = QuestFromInitList(quest.questData); //we'll use this if it's there.
        bool wasInitializedAlready = false;
        if (IEquest == null)
            IEquest = Instantiate(quest);
        else wasInitializedAlready = true;
        IEquest.npc = toWhom;

        if (beginQuestRightNow)
        {
            // A quest started straight away leaves the init list, so it cannot be both initialized
            // and running.
            if (wasInitializedAlready)
                initializedQuests.Remove(IEquest);

            AddQuest(IEquest);
        }
        else
        {
            if (initializedQuests == null)
                initializedQuests = new List<QuestStatus>();

            if(!wasInitializedAlready)
            {
                initializedQuests.Add(IEquest);
                IEquest.QuestInit();
            }               
            else
            {
                Debug.LogError("you're trying to init the same quest twice...");
            }
        }

        UI_GameHUD.TryToRefreshQuestHUD();


        if(IEquest.questData.IsClubhouseQuest())
        {
            //subscribe to the list of ongoing clubhouses
            ManagerSingleton<WorldManager>.I().LogClubhouseQuest(IEquest);
            // The original argument is passed here, not IEquest. The unaccepted-list removal
            // compares references, so it only matches when the caller passed the generated
            // instance itself.
            OnClubhouseQuestBegin(quest);
        }

            return IEquest;
    }

    // Update runs itself all the time. Should just be keeping track of which quests are active
    void Update()
    {
        if (quests == null)
        {
            return;
        }
        for (int i = 0; i < quests.Count; i++)
        {
            quests[i].Update();
        }
    }

    /// <summary>
    /// Returns if the CR should be considered fulfilled: looks at the data, and transforms that into a bool to let the
    /// CR evaluate itself.
    /// </summary>
    private bool Custom_AllCansRecycled()
    {
        int limitCans_StillInScene = ManagerSingleton<Stats.Statistics>.I().CountMysteryCansInScene(SceneTag.newBadgetown_whitebox);
        int playerInv_cans = InventoryManager.PlayerInv().NumberOfThisItem(ItemLibrary.Get().trash as CollectableItem);
        int monkeyForgotBelow = ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.reconstitootedACan);

        // The cans-recycled event needs all three conditions together: no cans left in the scene,
        // none in the inventory, and more than 10 reconstitutions.
        bool condition = limitCans_StillInScene == 0 && monkeyForgotBelow > 10 && playerInv_cans == 0;
        return condition;
    }

    private bool Custom_AllCansCollected()
    {
        int limitCans_StillInScene = ManagerSingleton<Stats.Statistics>.I().CountMysteryCansInScene(SceneTag.newBadgetown_whitebox);

        bool condition = limitCans_StillInScene == 0;
        return condition;
    }

    public bool CustomEventOccured(string req)
    {
        switch(req)
        {
            case "AllCansRecycled":
                bool valid = Custom_AllCansRecycled(); //cause really there are multiple conditions to this to make it function like a human would expect, 
                                                              //not a game developer that wants a fictional quest to exist.
                if (valid)
                {
                    Debug.Log("returning true!!");
                }
                return valid;
            case "AllCansCollected":
                return Custom_AllCansCollected();
        }

        //if custom quest event log is null, just return false
        if (customQuestEventLog == null)
        {
            return false;
        }
        // Log entries are stored in lower case, so lookups lower the request before comparing.
        // Named built-in events skip the log entirely.
        return customQuestEventLog.Contains(req.ToLower());
    }

    /// <summary>
    /// returns the amount of times this event happens.
    /// </summary>
    public int CustomEventOccured_Quantity(string req)
    {
        //if custom quest event log is null, just return zero
        if (customQuestEventLog == null)
        {
            return 0;
        }

        int count = 0;

        for (int i = 0; i < customQuestEventLog.Count; i++)
        {
            if (customQuestEventLog[i].ToLower() == req.ToLower())
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// allows you to add to the log of. "custom" quests
    /// </summary>
    public void LogCustomQuestEvent(string eve)
    {
        if (customQuestEventLog == null)
        {
            customQuestEventLog = new List<string>();
        }
        customQuestEventLog.Add(eve.ToLower());
    }

    /// <summary>
    /// removes the first log of a custom request
    /// </summary>
    public void RemoveCustomQuestEvent(string eve)
    {
        string eUsed = eve.ToLower();
        // Removes only one occurrence, so a count from the quantity method drops by one per call.
        if (customQuestEventLog.Contains(eUsed))
        {
            customQuestEventLog.Remove(eUsed);
        }
    }

    //controls all of the quests to get their runtime ticking for each IN GAME min.
    public void Tick()
    {
        int time = GameManager.I().timeOfDayInTicks;

        if (quests == null || quests.Count == 0)
        {
            return;
        }

        // Ticks run over a copy because a tick can complete a quest and remove it from the list.
        QuestStatus[] retArray = quests.ToArray();

        for (int i = 0; i < retArray.Length; i++)
        {
            retArray[i].DoBroadcastMethod(retArray[i].questData.broadcastMethod_onTick, ""); //send a message every tick if the quest is told
            retArray[i].Tick();
        }
    }

    /// <summary>
    /// gets templates, for daily challenges, gives an assigned instance of the quest, and rewards will be provided
    /// in the coroutine of this method.
    /// </summary>
    public void BeginDailyChallenges(DailyChallengeTemplate overrideTemplate = null)
    {
        //End any ongoing daily challenges.
        List<QuestStatus> remove = new List<QuestStatus>();
        // Despite the variable name, remove collects the quests to keep. Every daily challenge is
        // dropped at once and without reward.
        for (int i = 0; i < quests.Count; i++)
        {
            if (!quests[i].questData.IsDailyChallenge())
                remove.Add(quests[i]);
        }
        quests = remove;

        int maxPoss = 3;

        List<DailyChallengeTemplate> possible = new List<DailyChallengeTemplate>();

        for (int i = 0; i < QuestLibrary.Get().dailyChallengeTemplates.Length; i++)
        {
            if (!QuestLibrary.Get().dailyChallengeTemplates[i].IsPossible())
                continue;

            // A template goes into the pool likelyhoodFudge times, so a fudge of 3 triples its
            // weight and a fudge of 0 leaves it out.
            for (int h = 0; h < QuestLibrary.Get().dailyChallengeTemplates[i].likelyhoodFudge; h++)
            {
                possible.Add(QuestLibrary.Get().dailyChallengeTemplates[i]);
            }
        }

        if (overrideTemplate != null)
        {
            // 500 copies make the override almost certain to win the first matching slot after
            // shuffling.
            for (int i = 0; i < 500; i++)
            {
                possible.Add(overrideTemplate);
            }
        }

        List<DailyChallengeTemplate> selected = new List<DailyChallengeTemplate>();
        List<int> selectedDifficulty = new List<int>();

        HelperMonkey.RandomizeList(possible);

        for (int i = 0; i < maxPoss; i++)
        {
            // Slot i wants a template that supports difficulty i+1, and the same template is never
            // picked twice. A slot with no match is skipped, and only the filled slots become
            // challenges.
            int number = i + 1;

            for (int j = 0; j < possible.Count; j++)
            {
                //THIS REQUIRES THE TEXT BE NEW!
                if (possible[j].todo2 == DailyChallengeTemplate.todot.done && possible[j].difficulty.Contains(number) && possible[j].ConditionsMet() && !selected.Contains(possible[j]))
                {
                    Debug.Log("found");
                    selected.Add(possible[j]);
                    selectedDifficulty.Add(number);
                    break;
                }
            }
        }

        var newArr = new DailyChallenge[selected.Count];

        for (int i = 0; i < newArr.Length; i ++)
        {
            newArr[i] = new DailyChallenge();
            newArr[i].template = selected[i];
            newArr[i].difficulty = selectedDifficulty[i];

            // The target is the template's count for this difficulty, or -1 when that difficulty
            // is not listed.
            int numb = newArr[i].NumberTarget();

            newArr[i].quest = DailyChallengeAutoGenerate(QuestLibrary.Get().dailyChallengeQuestTemplate, selected[i], numb);
            AddQuest(newArr[i].quest);
        }

        dailyChallenges = newArr;
    }

    void EndDailyChallenge(QuestStatus q)
    {
        DailyChallenge get = null;
        // The last matching entry wins. If none matches, get stays null and the call that follows
        // fails.
        for (int i = 0; i < dailyChallenges.Length; i++)
        {
            if (dailyChallenges[i].quest == q)
                get = dailyChallenges[i];
        }

        get.TotallyComplete();

        StartCoroutine(DailyChallengeRewardR(get));
    }

    IEnumerator DailyChallengeRewardR(DailyChallenge dc)
    {
        while (!GameManager.I().InNormalState() || UIManager.I().modalOpen)
        {
            yield return null;
        }
        // Waits for any fade to finish as well as for normal state, so the reward popup does not
        // appear over a black screen.
        if(FadeInFadeOut.instance!=null)
            while (FadeInFadeOut.instance.alreadyFading || FadeInFadeOut.TotallyBlack())
            {
                yield return null;
            }

        GameManager.I().TransitionState(GameManager.GameState.cutscene_noFrame, 0f);
        yield return new WaitForSecondsRealtime(0.5f);

        var arr = new []{dc.GetReward()};

        UIManager.I().GetPanel<UI_JunkGet_Simple>().Go(arr, NPCName.nobody);

        while (UI_JunkGet_Simple.instance != null)
        {
            yield return null;
        }

        GameManager.I().TransitionState(GameManager.GameState.normal, 0f);
    }

    public void GiveQuestStatusReward(QuestStatus questStatus)
    {
        StartCoroutine(GiveQuestRewardR(questStatus.GetReward(), questStatus.npc));
    }

    IEnumerator GiveQuestRewardR(Reward[] questReward, NPCName questNpc)
    {
        // When the quest board or plennys panel is already open, the state wait and cutscene
        // switch are skipped and the popup shows at once.
        if(UI_QuestBoardQuests.instance == null && UI_OobnetPlennys.instance == null)
        {
            while (!GameManager.I().InNormalState() || UIManager.I().modalOpen)
            { yield return null; }

            GameManager.I().TransitionState(GameManager.GameState.cutscene_noFrame, 0f);
            yield return new WaitForSecondsRealtime(0.5f);
        }

        UIManager.I().GetPanel<UI_JunkGet_Simple>().Go(questReward, questNpc);

        while (UI_JunkGet_Simple.instance != null)
        {
            yield return null;
        }

        GameManager.I().TransitionState(GameManager.GameState.normal, 0f);
    }

    public QuestStatus QuestBoardAutoGenerate(QuestStatus template, QuestBoardQuest gotsaplopQuest)
    {
        var qs = Instantiate(template);
        gotsaplopQuest.FillQuestItems(qs);

        return qs;
    }

    public QuestStatus DailyChallengeAutoGenerate(QuestStatus template, DailyChallengeTemplate dtTemplate, int count)
    {
        var qs = Instantiate(template);

        // Daily challenges always have one stat subquest. Its target count comes from the
        // difficulty, and the specific actions then get a random subject.
        qs.runtime_subQuests = new SubQuest[] {new SubQuest(true) };
        var sq = qs.runtime_subQuests[0];

        sq.type = SubQuest.SubQuestType.stat;
        sq.statActionIfApplicable = dtTemplate.action;
        sq.desiredNumber = count;
        sq.customDescription = "emptyString";

        switch (sq.statActionIfApplicable)
        {
            case Stats.ActionType.craftItem_specific:
                DailyChallengeTemplate.CustomizeSubquest_AnyCraftableItem(sq);
                break;
            case Stats.ActionType.plantedSeed_specific:
                DailyChallengeTemplate.CustomizeSubquest_AnyPlantableSeed(sq);
                break;
            case Stats.ActionType.talkedToNPC_specific:
                DailyChallengeTemplate.CustomizeSubquest_AnyBefriendableNPC(sq);
                break;
        }

        return qs;
    }

    public QuestStatus ClubhouseGenerate(QuestStatus qsTemplate, Clubhouse cb, int count)
    {
        var gm = GameManager.I();
        int thisDay = gm.day;

        if (unacceptedClubhouseQuests == null)
        {
            unacceptedClubhouseQuests = new List<QuestStatus>();
            clubhouseQuestGeneratedDays = new List<int>();
        }

        // Assumes unacceptedClubhouseQuests and clubhouseQuestGeneratedDays stay index-aligned.
        // The same quest is returned all day so the offer does not change when asked again.
        for (int i = 0; i < unacceptedClubhouseQuests.Count; i++)
        {
            if(unacceptedClubhouseQuests[i].GetClubhouse() == cb && thisDay == clubhouseQuestGeneratedDays[i])
            {
                return unacceptedClubhouseQuests[i];
            }
        }

        //on a new day I remove the quests that aren't from this day. They were either canceled or being waited for...which
        //I don't allow actually, so whatever
        for (int i = unacceptedClubhouseQuests.Count - 1; i >= 0; i--)
        {
            if(clubhouseQuestGeneratedDays[i] != thisDay)
            {
                unacceptedClubhouseQuests.RemoveAt(i);
                clubhouseQuestGeneratedDays.RemoveAt(i);
            }
        }

        //so at this point, we have no correct quest, so we are generating one. We should generate the same one every time until
        //a new day. I.e. we will make two data structures: namely storing the quests, and a list of the days they were generated. 
        //Those'll be refreshed in sync on the new day.
        var quests = QuestLibrary.Get().clubhouseRngTemplates;

        List<int> validTemplates = new List<int>();
        for (int i = 0; i < quests.Length; i++)
        {
            if (quests[i].clubhouse == cb)
                validTemplates.Add(i);
        }

        // Assumes at least one template exists for this clubhouse.
        var index = HelperMonkey.RandomIndexFromArray(validTemplates.ToArray());

        var source = quests[validTemplates[index]];


        //so first just copy the quest template
        var use = Instantiate(qsTemplate);
        use.name = source.name;
        use.runtime_Clubhouse = cb;
        //then fill in the subquest
        use.runtime_subQuests = new SubQuest[] { new SubQuest(true) };
        var sq = use.runtime_subQuests[0];

        sq.Copy(source.subquest);
        //and if you've made a generated item quest, generate items for it here
        if(source.subquest.type == SubQuest.SubQuestType.fetchRandomItem)
        {
            sq.itemGroup = SubQuest.GenerateRandomItems(source.subquest);
            for (int i = 0; i < sq.itemGroup.items.Length; i++)
            {
                if (sq.itemGroup.items[i].itm == null)
                    Debug.LogError("item could be found, check configuration settings");
            }
        }
        if(sq.useRandomNumber)
        { //and if the subquest is supposed to have a random number for how many you should give
            sq.desiredNumber = SubQuest.GenerateRandomDesiredNumber(source.subquest);
        }
        sq.cropTag = SubQuest.GenerateCropTag(source.subquest); //and sets a crop if needed
        // Adding the instance id keeps the deposit id apart from that of other copies made from
        // the same template.
        sq.depositID += use.GetInstanceID(); //customized just to make sure the prefab instantiation is honored
        sq.customDescription = source.Description(); //customizes description
        use.runtime_reward = source.GetReward(); //copying one of the rewards (randomness is controlled at this other layer as well)

        unacceptedClubhouseQuests.Add(use);
        clubhouseQuestGeneratedDays.Add(thisDay);

        return use;
    }

    public void OnClubhouseQuestBegin(QuestStatus qs) //removes the quest from the game, because it's been accepted.
    {
        if (unacceptedClubhouseQuests == null)
            return;

        for (int i = 0; i < unacceptedClubhouseQuests.Count; i++)
        {
            if(unacceptedClubhouseQuests[i] == qs)
            {
                unacceptedClubhouseQuests.RemoveAt(i);
                clubhouseQuestGeneratedDays.RemoveAt(i);
                return;
            }
        }
    }


    #region SaveableClass implementation

    public int savedIndex { get; set; }

    public bool isSaved { get; set; }
    public bool isImportantInstance { get { return true; } }



    public void Save(NewSaveManager saveManager) //see LoadableClass
    {
        new QuestManager_Save().Save(saveManager, this);
    }

    #endregion

    public bool HasInitQuest(NPCName npc)
    {
        for (int i = 0; i < (initializedQuests == null ? 0 : initializedQuests.Count); i++)
        {
            if (initializedQuests[i].npc == npc)
                return true;
        }

        return false;
    }

    internal void BackwardsCompatabilityIssue_0_8_21()
    {//you'll need to move plennys quests too
        if (quests == null)
            return;
        for (int i = 0; i < quests.Count; i++)
        {
            var q = quests[i];
            if (q == null)
            {        
                continue;
            }

            try
            {
                if (q.questData.questType == QuestType.plennys)
                {
                    if (q.runtime_subQuests[0].customDescription != "[itemGrp]")
                    {
                        q.runtime_subQuests[0].customDescription = "[itemGrp]";
                    }
                }
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError(e);
            }

        }
    }

    internal void ValidateDailyChallenges()
    {
        if (dailyChallenges == null)
        {
            return;
        }

        for (int i = 0; i < dailyChallenges.Length; i++)
        {
            var dailychallenge = dailyChallenges[i];
            if (dailychallenge == null)
                continue;

            try
            {
                // Fills in any specific subject that a loaded challenge is missing, using the same
                // pickers as generation.
                var subq = dailychallenge.quest.runtime_subQuests[0];

                switch (subq.statActionIfApplicable)
                {
                    case Stats.ActionType.craftItem_specific:
                        if (subq.item == null)
                            DailyChallengeTemplate.CustomizeSubquest_AnyCraftableItem(subq);
                        break;
                    case Stats.ActionType.plantedSeed_specific:
                        if (subq.cropTag == WorldItemManager.CropTag.notApplicable)
                            DailyChallengeTemplate.CustomizeSubquest_AnyPlantableSeed(subq);
                        break;
                    case Stats.ActionType.talkedToNPC_specific:
                        if (subq.npcTag == NPCName.nobody)
                            DailyChallengeTemplate.CustomizeSubquest_AnyBefriendableNPC(subq);
                        break;
                }

                
            }
            catch(System.Exception ex)
            {
                Debug.LogError(ex);
            }

        }
    }

    /// <summary>
    //Class for the three daily challenges. It has its own extra bits because it keeps track of the quest asso. with that challenge, 
    //how far it is, and how to reward it.
    /// </summary>
    [System.Serializable]
    public class DailyChallenge : SaveableClass
    {
        public DailyChallengeTemplate template;
        public QuestStatus quest;
        public int difficulty;
        public bool totallyComplete;

        //returns the number the quest needs if templated in right.
        internal int NumberTarget()
        {
            // The index follows the position in difficulty. For example, with difficulty [1,3] and
            // numberOfTimes [5,9], difficulty 3 gives 9.
            int index = template.difficulty.IndexOf(difficulty);
            if (index != -1)
            {
                return template.numberOfTimes[index];
            }
            return -1;
        }

        internal int NumberDone()
        {
            if (quest == null)
                return 0;

            return quest.SubQuests()[0].FulfilledAmt(quest.subquestStatuses[0]);
        }

        public Reward GetReward()
        {
            return new Reward() { 
                rewardType = Reward.RewardType.item, 
                quantity = Zowies(),
                item = ItemLibrary.Get().zowie
            };
        }

        public int Zowies()
        {
            int[] perk = { 5, 10, 20 };
            // Difficulty must be 1 to 3: 1 gives 5, 2 gives 10, 3 gives 20. Any other value is out
            // of range.
            return perk[difficulty - 1];
        }

        #region SaveableClass implementation

        public int savedIndex { get; set; }

        public bool isSaved { get; set; }
        public bool isImportantInstance { get { return true; } }



        public void Save(NewSaveManager saveManager) //see LoadableClass
        {
            new QuestManagerDailyChallenge_Save().Save(saveManager, this);
        }

        #endregion

        public void TotallyComplete()
        {
            totallyComplete = true;
        }
    }


}
