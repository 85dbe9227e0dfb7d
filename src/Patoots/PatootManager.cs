/*
 * Keeps the player's patoots and their time-windowed quests, with the system flagged off by a
 * constant and Init only logging an error. PatootQuestStatus is the saved record for one quest: it
 * rebuilds its template from its id on demand, counts progress per action, and reports completion
 * back to the manager. The manager spawns patoots by status when one is added, when the patoot
 * room loads, or on request. It also supplies date helpers that find the next Saturday cutoff or
 * the next matching hour. The whole object saves through PatootsPatootManager_Save.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static TownProjects.TownProject;
using OobSave;

namespace Patoots
{
    public class PatootManager : ManagerSingleton<PatootManager>, SaveableClass
    {
        public const bool patootSystemDisabled=true;
        /// <summary>
        /// Logs the disabled state and returns, so no setup happens when the manager initializes.
        /// </summary>
        protected override void Init()
        {
            Debug.LogError("patoot system disabled");
            return;
        }
        public List<PatootDat> myPatoots;
        public List<int> listOfQuestsCompleted;
        /// <summary>
        /// Holds one quest's template id, parallel progress and done arrays sized to the template's
        /// actions, a group number, and its time window stored as whole hours from a fixed start
        /// date.
        /// </summary>
        [Serializable]
        public class PatootQuestStatus
        {
            public int id;
            public int[] progress;
            public bool[] done;
            public int timeEnds;
            public int timeBegins;
            public int grp;
            [NonSerialized]
            PatootQuest questTemplate=null;
            public bool rewardClaimed;
            /// <summary>
            /// Simply the negation of timeValid, so a quest whose window has not begun also counts
            /// as expired.
            /// </summary>
            internal bool expired {
                get{
                    
                    return !timeValid;
                }
            }
            /// <summary>
            /// Turns the stored hour count back into a DateTime by adding it to the same fixed
            /// start that BeginTime uses.
            /// </summary>
            DateTime EndTime()
            {
               return new DateTime(2020,1,1).AddHours(timeEnds); 
            }
            DateTime BeginTime()
            {
               return new DateTime(2020,1,1).AddHours(timeBegins); 
            }
            /// <summary>
            /// Both ends are inclusive: only a date strictly after the end or strictly before the
            /// begin fails.
            /// </summary>
            internal bool timeValid {
                get {
                    if(GameManager.Date()>EndTime())
                    {
                        return false;
                    }
                    if(GameManager.Date()<BeginTime())
                    {
                        return false;
                    }
                    return true;
                }
            }
            /// <summary>
            /// Returns -1 when every action is done, and also when the done array is empty.
            /// </summary>
            public int indexOfFirstIncomplete {
                get {
                    for (int i = 0; i < done.Length; i++)
                    {
                        if(!done[i])
                        {
                            return i;
                        }
                    }
                    return -1;
                    
                }
            }
            //this could get expensive if we eventually have tons of quests
            public bool fullyDone {
                // An empty done array counts as fully done.
                get {
                    for (int i = 0; i < done.Length; i++)
                    {
                        if(!done[i])
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
            /// <summary>
            /// Fraction of the window still left. Example: a 10-hour window with 2.5 hours
            /// remaining gives 0.25. The value goes below 0 after the end and above 1 before the
            /// begin.
            /// </summary>
            public float TimeRemainingAsFactor()
            {
                return (1f*TimeSpanRemaining().Ticks)/(1f*TotalTimeSpan().Ticks);
            }
            public TimeSpan TimeSpanRemaining()
            {
                return EndTime()-GameManager.Date();
            }
            public TimeSpan TotalTimeSpan()
            {
                return EndTime()-BeginTime();
            }
            public PatootQuestStatus()
            {
            }
            /// <summary>
            /// Calculate must run first, because calculatedQuest and the calculated begin and end
            /// times are read from the structure afterwards. The times are stored as hour counts.
            /// </summary>
            public PatootQuestStatus(PatootLibrary.QuestStructure questStructure,int grp)
            {
                questStructure.Calculate(GameManager.Date());
                questTemplate=questStructure.calculatedQuest;
                id=questTemplate.id;
                progress=new int[questTemplate.actions.Length];
                done=new bool[questTemplate.actions.Length];
                timeEnds=PatootLibrary.QuestStructure.NumberOfHourseSince2020(questStructure.calculatedEndTime);
                timeBegins=PatootLibrary.QuestStructure.NumberOfHourseSince2020(questStructure.calculatedBeginTime);
                this.grp=grp;
            }
            /// <summary>
            /// Fetches the template by id once and caches it for later calls.
            /// </summary>
            public PatootQuest GetQ()
            {
                if(questTemplate==null)
                {
                    questTemplate=PatootQuest.Get(id);
                }
                return questTemplate;
            }

            /// <summary>
            /// Maps the seven listed statistic actions onto patoot actions; every other action maps
            /// to none.
            /// </summary>
            public static PatootAction FromStatAction(Stats.ActionType at)
            {
                switch (at)
                {
                    case Stats.ActionType.tookNap:
                        return PatootAction.takeANap;
                    case Stats.ActionType.talkedToNPC_specific:
                        return PatootAction.talkedToNPC;
                    case Stats.ActionType.petAnOoblet:
                        return PatootAction.petAnOoblet;
                    case Stats.ActionType.buyFurniture:
                        return PatootAction.buyFurniture;
                    case Stats.ActionType.loseTournament:
                        return PatootAction.loseTournament;
                    case Stats.ActionType.wonTournament:
                        return PatootAction.winTournament;
                    case Stats.ActionType.openDoor:
                        return PatootAction.openDoor;
                    default:
                        return PatootAction.none;
                }
            }

            /// <summary>
            /// Ignores actions once the quest is complete. Otherwise it adds num to the matching
            /// action's progress. Example: target 3, progress 2, num 1 gives 3, so that action is
            /// marked done, the manager is told if the whole quest is now complete, and the alert
            /// panel is shown.
            /// </summary>
            internal void ActionOcurred(PatootAction at, int details, string details_string, int num)
            {
                if(fullyDone)
                {
                    return;
                }
                int act=GetActionThatTriggersProgress(at,details,details_string);
                if(act==-1)
                {
                    return;
                }
                progress[act]+=num;
                if(progress[act]>=GetQ().actions[act].targetNumber)
                {
                    done[act]=true;
                    if(fullyDone)
                    {
                        ManagerSingleton<PatootManager>.I().QuestFullyDone(this);
                    }
                    ManagerSingleton<UIManager>.I().GetPanel<UI_BetterLittleAlert>(null,0).Go("Hallo!");
                }
            }
            /// <summary>
            /// For a sequential quest, only the first incomplete action can match. Otherwise the
            /// lowest matching index wins, including actions already done. Returns -1 when nothing
            /// matches.
            /// </summary>
            public int GetActionThatTriggersProgress(PatootAction at, int details, string details_string)
            {
                for (int i = 0; i < GetQ().actions.Length; i++)
                {
                    if(!GetQ().sequential || indexOfFirstIncomplete==i)
                    {
                        if(GetQ().ActionDoesTrigger(at,details,details_string,i))
                        {
                            return i;
                        }
                    }
                }
                return -1;
            }

            /// <summary>
            /// The default index means the first incomplete action; when all actions are done, it
            /// returns 0. Example: progress 2 toward a target of 4 gives 0.5.
            /// </summary>
            internal float ProgressAsFactor(int index=-1)
            {
                if(index==-1)
                {
                    index=indexOfFirstIncomplete;
                }
                if(index==-1)
                {
                    return 0;
                }
                return 1f*progress[index]/(1f*GetQ().actions[index].targetNumber);
            }
        }
        
        public List<PatootQuestStatus> realtimeQuests;
        void QuestFullyDone(PatootQuestStatus patootQuestStatus)
        {
        }
        public List<string> listOfGrpsUnlocked;
        public const SceneTag sceneForPatootRoom = SceneTag.testingScene1;
        public bool isImportantInstance {get{return true;}}
        /// <summary>
        /// The value -1 marks the offset as not yet chosen.
        /// </summary>
        public int localRandomOffset=-1;
        /// <summary>
        /// Picks the offset on first use from Random.Range(0,500), which gives 0 to 499 because the
        /// integer upper bound is exclusive, and returns that same value afterwards.
        /// </summary>
        internal int LocalRandomizedOffset()
        {
            if(localRandomOffset==-1)
            {
                localRandomOffset=UnityEngine.Random.Range(0,500);
            }
            return localRandomOffset;
        }
        /// <summary>
        /// Does nothing without a patoot list. Patoots marked atHome are dropped at their last
        /// known position. If any patoot is still justAdded, one confirmation dialog is opened, the
        /// loop breaks so only one appears, and DropAllNewPatoots is attached to that dialog's
        /// action.
        /// </summary>
        internal void PatootRoomLoaded()
        {
            if(myPatoots==null)
            {
                return;
            }
            HelperMonkey.SafeForEach<PatootDat>(myPatoots,
            (patoot) => {
            if(patoot.status== PatootDat.Status.atHome)
            {
                patoot.DropIntoPatootRoom(patoot.lastKnownPosition);
            }
            }
            );
           
            for (int i = 0; i < myPatoots.Count; i++)
            {
                if(myPatoots[i].status==PatootDat.Status.justAdded)
                {
                    ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null,1).Init("drop patoots?",0,false);
                    UI_ConfirmationDialog.instance.action+=DropAllNewPatoots;
                    break;
                }
            }
        }
        void DropAllNewPatoots()
        {
        }

        public void ActionOcurred_Stats(Stats.ActionType at, int num, int details)
        {
        }
        public void ActionOcurred(PatootAction at, int num, int details=-1, string details_string="")
        {
        }
        internal int numberOfPatootQuestsCompleted;

        public void ValidateQuestStatuses()
        {
        }

        /// <summary>
        /// Orders quest statuses by ascending group number, in the shape List.Sort accepts as a
        /// Comparison.
        /// </summary>
        int CompareByGroup(PatootQuestStatus x, PatootQuestStatus y)
        {
            return x.grp.CompareTo(y.grp);
        }

        public const int hourCutoff=19;//7pm
        public DateTime GetNSaturday()
        {
            return GetNSaturday_From(GameManager.Date());
        }
        /// <summary>
        /// Tries hourCutoff on fromDate's day and each of the following 99 days, and returns the
        /// first Saturday candidate strictly later than fromDate. Example: Saturday 18:00 gives the
        /// same day at 19:00, while Saturday 20:00 gives the next Saturday. If no candidate is
        /// found it logs and returns DateTime.MinValue.
        /// </summary>
        public DateTime GetNSaturday_From(DateTime fromDate)
        {
            for (int days = 0; days < 100; days++)
            {
                DateTime aSaturday=new DateTime(fromDate.Year,fromDate.Month,fromDate.Day,hourCutoff,0,0).AddDays(days);
                if(aSaturday>fromDate && aSaturday.DayOfWeek==DayOfWeek.Saturday)
                {
                    return aSaturday;
                }
            }
            Debug.LogError("err");
            return DateTime.MinValue;
        } 
        /// <summary>
        /// Because the next cutoff is the first one after now, stepping back seven days gives the
        /// latest cutoff at or before now.
        /// </summary>
        public DateTime GetLSaturday()
        {
            return GetNSaturday().AddDays(-7);
        }
        /// <summary>
        /// Truncates to the hour and steps forward up to 23 hours, returning the first strictly
        /// later hour divisible by interval. Example: interval 6 from 13:20 gives 18:00, and from
        /// exactly 12:00 it also gives 18:00. If no hour fits it logs and returns
        /// DateTime.MinValue.
        /// </summary>
        public DateTime GetNextHourInterval(int interval, DateTime relativeToDate)
        {
            for (int hours = 0; hours < 24; hours++)
            {
                DateTime d=relativeToDate;
                DateTime fromDate=new DateTime(d.Year,d.Month,d.Day,d.Hour,0,0).AddHours(hours);
                if(fromDate>relativeToDate && fromDate.Hour%interval==0)
                {
                    return fromDate;
                }
            }
            Debug.LogError("err");
            return DateTime.MinValue;
        }
        /// <summary>
        /// Same stepping as above, over up to 99 hours, looking for the given clock hour. Example:
        /// hour 19 asked at exactly 19:00 gives 19:00 the next day.
        /// </summary>
        public DateTime GetNextTimeItsHour(int hour, DateTime relativeToDate)
        {
            for (int hours = 0; hours < 100; hours++)
            {
                DateTime d=relativeToDate;
                DateTime fromDate=new DateTime(d.Year,d.Month,d.Day,d.Hour,0,0).AddHours(hours);
                if(fromDate>relativeToDate && fromDate.Hour==hour)
                {
                    return fromDate;
                }
            }
            Debug.LogError("err");
            return DateTime.MinValue;
        }
        /// <summary>
        /// Creates the list on first use and appends a new patoot. With andSpawn it is marked
        /// onPlayer and spawned right away. Otherwise it is marked justAdded, which makes the next
        /// patoot-room load offer to drop it.
        /// </summary>
        internal void AddPatoot(string v,bool andSpawn)
        {
            if(myPatoots==null)
            {
                myPatoots=new List<PatootDat>();
            }

            myPatoots.Add(new PatootDat(v));
            if(andSpawn)
            {
                myPatoots[myPatoots.Count-1].status=PatootDat.Status.onPlayer;
                InstancePatoot(myPatoots[myPatoots.Count-1]);
            }
            else
            {
                myPatoots[myPatoots.Count-1].status=PatootDat.Status.justAdded;
            }
        }
        /// <summary>
        /// Spawns only the patoots whose status is onPlayer.
        /// </summary>
        public void SpawnAllPatoots()
        {
            HelperMonkey.SafeForEach<PatootDat>(myPatoots,(p)=>{
                if(p.status== PatootDat.Status.onPlayer)
                {
                    InstancePatoot(p);
                }
            });
        }

        public PatootBehav InstancePatoot(PatootDat p)
        {
            return p.SpawnAtPlayer();
        }

        public int savedIndex{get;set;}
        public bool isSaved{get;set;}
        /// <summary>
        /// Hands this manager to PatootsPatootManager_Save, which does the actual writing.
        /// </summary>
        public void Save(NewSaveManager saveManager)
        {
            new OobSave.PatootsPatootManager_Save().Save(saveManager,this);
        }
    }
}
