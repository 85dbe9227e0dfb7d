/*
 * Holds patoot data as a ScriptableObject: collectible groups, per-patoot templates, a pool of
 * quests and three rotating quest slots, plus the quest and saved-patoot classes. Groups unlock by
 * a paid or counted requirement, stay always on, or open for a 7-day window offset from
 * patootBundlesBeginDate. Each quest slot asks PatootManager for its current window end and picks
 * a quest by hours since 2020 modulo a tier's weighted, shuffled pool, which is built once and
 * cached. PatootQuest fills its description placeholders with highlighted values and decides
 * whether a reported action counts. PatootDat is a saveable owned patoot that spawns through its
 * template.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Patoots
{
    public class PatootLibrary : ScriptableObject
    {
        [System.Serializable]
        public class UnlockRequirement
        {
            /// <summary>
            /// The type string is matched against four keys; any other value shows "?" and never
            /// passes CanDo.
            /// </summary>
            public string type;
            public int quantity;

            public string UnlockReqAsString()
            {
                switch (type)
                {
                    case "numberOfPatootQuestsCompleted":
                        // With quantity 5 this gives "Complete 5 Patoot Requests", the 5 wrapped
                        // in yellow highlight rich text.
                        return PatootQuest.HLReplace("[x]", quantity.ToString(), "Complete [x] Patoot Requests");
                    case "gummies":
                        return PatootQuest.HLReplace("[x]", quantity.ToString(), "[x] Gummies");
                    case "wishies":
                        return PatootQuest.HLReplace("[x]", quantity.ToString(), "[x] Wishies");
                    case "patootTokens":
                        return PatootQuest.HLReplace("[x]", quantity.ToString(), "[x] Patoot Tokens");
                }

                return "?";
            }

            /// <summary>
            /// Each key compares a different counter with quantity using &gt;=, so holding exactly
            /// quantity passes.
            /// </summary>
            internal bool CanDo()
            {
                if (type == "numberOfPatootQuestsCompleted")
                    return ManagerSingleton<PatootManager>.I().numberOfPatootQuestsCompleted >= quantity;
                else
                if (type == "gummies")
                    return ManagerSingleton<InventoryManager>.I().money >= quantity;
                else
                if (type == "wishies")
                    return ManagerSingleton<InventoryManager>.I().sparklePoints.amt >= quantity;
                else
                if (type == "patootTokens")
                    return InventoryManager.PlayerInv().HasItem(UI_PatootGroup.patootToken, quantity);

                return false;
            }

            /// <summary>
            /// Only the three currencies are deducted; the quest-count requirement is a threshold
            /// and spends nothing. No balance check happens here, CanDo is the matching test.
            /// </summary>
            public void SpendUnlock()
            {
                if (type == "gummies")
                {
                    ManagerSingleton<InventoryManager>.I().DepleteMoney(quantity, PurchaseHook.Currency.gummies);
                }
                else
                if (type == "wishies")
                {
                    ManagerSingleton<InventoryManager>.I().sparklePoints.ConsumeAmt(quantity);
                }
                else
                if (type == "patootTokens")
                {
                    InventoryManager.PlayerInv().ConsumeThis(UI_PatootGroup.patootToken, quantity);
                }
            }
        }

        [System.Serializable]
        public class PatootGroup
        {
            public enum UnlockType { unlockable, alwaysOn, timed }
            public string grpName;
            public string[] patoots;
            public CollectableItem pod;
            public UnlockRequirement unlockRequirement;
            public UnlockType unlockType;
            public Sprite color;

            /// <summary>
            /// For timed groups the window starts this many days after patootBundlesBeginDate.
            /// </summary>
            public int dayOffsetIfTimed;

            /// <summary>
            /// Counts entries of patoots whose name was ever owned, not how many copies are held.
            /// </summary>
            internal int numberIOwn
            {
                get
                {
                    var count = 0;

                    for (int i = 0; i < patoots.Length; i++)
                    {
                        if (PatootTemplate.Get(patoots[i]).EverOwned()) count++;
                    }

                    return count;
                }
            }

            internal bool IsUnlocked()
            {
                if (unlockType == UnlockType.alwaysOn) return true;
                if (unlockType == UnlockType.unlockable)
                {
                    return ManagerSingleton<PatootManager>.I().listOfGrpsUnlocked != null && ManagerSingleton<PatootManager>.I().listOfGrpsUnlocked.Contains(grpName);
                }

                if (unlockType == UnlockType.timed)
                {
                    var gametime = GameManager.Date();
                    // Both bounds are strict, so the exact begin and end instants count as locked.
                    return gametime > BeginTime() && gametime < EndTime();
                }

                return false;
            }

            public TimeSpan TimeSpanRemaining()
            {
                var endTime = EndTime();
                return endTime - GameManager.Date();

            }

            public TimeSpan TotalTimeSpan()
            {
                var endTime = EndTime();
                return endTime - BeginTime();
            }

            public float TimeRemainingAsFactor()
            {
                // Fraction of the window left, for example 2 days left of 7 gives about 0.286; it
                // drops below 0 after the end and exceeds 1 before the start.
                return (1f * TimeSpanRemaining().Ticks) / (1f * TotalTimeSpan().Ticks);

            }

            public TimeSpan TimeUntilBegins()
            {
                var beginTime = BeginTime();
                return beginTime - GameManager.Date();
            }

            /// <summary>
            /// True only when the start is strictly between 0 and 10 days away; a window already
            /// begun gives a negative span.
            /// </summary>
            public bool BeginsSoon() => TimeUntilBegins().TotalDays < 10 && TimeUntilBegins().TotalDays > 0;


            public DateTime BeginTime()
            {
                return PatootLibrary.Get().patootBundlesBeginDate.AsDate(false).AddDays(dayOffsetIfTimed);
            }

            public DateTime EndTime()
            {
                // Every timed window lasts exactly 7 days from its begin time.
                return BeginTime().AddDays(7);

            }

            /// <summary>
            /// Draws from Unity's global random state, with any index of patoots possible.
            /// </summary>
            internal string RandPatoot() => patoots[UnityEngine.Random.Range(0, patoots.Length)];

            internal static PatootGroup Get(string v)
            {
                // Searches patootGroups by grpName, logging an error when no group matches.
                return HelperMonkey.GetFromArray<PatootGroup>(PatootLibrary.Get().patootGroups, delegate (PatootGroup obj)
                {
                    return obj.grpName == v;
                }, delegate
                {
                    Debug.LogError("could not find " + v);
                });
            }
        }

        [System.Serializable]
        public class PatootTemplate
        {
            public enum Rarity { common, uncommon, rare }
            public string name;
            public Sprite sprite;
            public GameObject prefab;
            public Texture2D texture;

            public Rarity rarity;

            public static PatootTemplate Get(string name)
            {
                // Searches patoots by name, logging an error when no template matches.
                return HelperMonkey.GetFromArray<PatootTemplate>(PatootLibrary.Get().patoots, delegate (PatootTemplate obj)
                {
                    return obj.name == name;
                }, delegate
                {
                    Debug.LogError("could not find " + name);
                });
            }

            internal bool EverOwned()
            {
                if (ManagerSingleton<PatootManager>.I().myPatoots == null) return false;
                return ManagerSingleton<PatootManager>.I().myPatoots.Find(obj => obj.type == name) != null;
            }

            public int NumOwned()
            {
                if (ManagerSingleton<PatootManager>.I().myPatoots == null) return 0;
                return ManagerSingleton<PatootManager>.I().myPatoots.FindAll(obj => obj.type == name).Count;
            }

            public PatootBehav Spawn(Vector3 position, Quaternion rotation)
            {
                // The prefab is expected to carry PatootBehav on its root object.
                var go = Instantiate(prefab, position, rotation);
                var pb = go.GetComponent<PatootBehav>();

                Material mat = GraphicsLibrary.Get().reColourableMaterial;
                // The material is cloned so setting colour and texture leaves the shared asset
                // untouched; the five parts of one spawn share this single clone.
                mat = Instantiate(mat);
                mat.color = Color.gray;
                mat.mainTexture = texture;
                var list = new List<string> { "root", "r/leftArm", "r/leftLeg", "r/rightArm", "r/rightLeg" };
                for (int i = 0; i < list.Count; i++)
                {
                    var str = list[i];
                    // "r/leftArm" becomes "root/patoot_0001_leftArm" while "root" is kept as is,
                    // and each resulting path must hold a MeshRenderer.
                    str = str.Replace("r/", "root/patoot_0001_");
                    pb.transform.Find(str).GetComponent<MeshRenderer>().sharedMaterial = mat;
                }

                return pb;
            }
        }


        [System.Serializable]
        public class QuestStructure
        {
            /// <summary>
            /// Length of each quest window in hours; also the divisor in CurrentQuestIndex.
            /// </summary>
            public int everyXHours;
            public bool onSpecificHour;
            public int specificHour;
            public PatootQuest.DifficultyTier tier;

            /// <summary>
            /// The NonSerialized fields below are filled by Calculate and are not kept as asset
            /// data.
            /// </summary>
            [NonSerialized]
            private DateTime referenceTime;

            [NonSerialized]
            public DateTime calculatedEndTime;
            [NonSerialized]
            public DateTime calculatedBeginTime;
            [NonSerialized]
            public PatootQuest calculatedQuest;

            /// <summary>
            /// End time must be computed first, because the begin time and the quest index both
            /// derive from it; with everyXHours 4 and an end of 16:00 the begin is 12:00.
            /// </summary>
            public void Calculate(DateTime referenceTime)
            {
                this.referenceTime = referenceTime;
                calculatedEndTime = CalculateEndTime();
                calculatedBeginTime = calculatedEndTime.AddHours(-1 * everyXHours);
                calculatedQuest = PatootLibrary.Get().DoablePatootQuests(tier)[CurrentQuestIndex()];

            }

            public DateTime CalculateEndTime()
            {
                if (onSpecificHour)
                    return ManagerSingleton<PatootManager>.I().GetNextTimeItsHour(specificHour, referenceTime);

                return ManagerSingleton<PatootManager>.I().GetNextHourInterval(everyXHours, referenceTime);

            }

            public int CurrentQuestIndex()
            {
                // An end 24 hours after 2020-01-01 with everyXHours 8 gives 24/8 = 3, and with a
                // pool of 5 quests index 3; integer division advances the index by one per window.
                return (NumberOfHourseSince2020(calculatedEndTime) / everyXHours) % PatootLibrary.Get().DoablePatootQuests(tier).Length;
            }

            public static int NumberOfHourseSince2020(DateTime time)
            {
                // Rounds to the nearest whole hour so small offsets in the end time do not change
                // the quotient.
                return (int)(Math.Round((time - new DateTime(2020, 1, 1)).TotalHours));
            }
        }

        public DeveloperSettings.SerializableDate patootBundlesBeginDate;


        public OobletSpeciesJointOffsets patootJoints;

        public GameObject patootCart;

        /// <summary>
        /// The three slots are reached by index 0, 1 and 2 through GetQuest; any other index gives
        /// null.
        /// </summary>
        public QuestStructure questA;
        public QuestStructure questB;
        public QuestStructure questC;

        /// <summary>
        /// Used through myRandomOffset as the shuffle seed for tiers a and b.
        /// </summary>
        public int tempRandom;



        public PatootQuest[] possiblePatootQuests;

        public string[] patootsIOwn_temp;
        public string[] groupsIveUnlocked_temp;

        public PatootGroup[] patootGroups;
        public PatootTemplate[] patoots;

        /// <summary>
        /// Per-tier pools built on first request; a null or empty cache is rebuilt on every call.
        /// </summary>
        [NonSerialized] private PatootQuest[] cachedTierAQuests;
        [NonSerialized] private PatootQuest[] cachedTierBQuests;
        [NonSerialized] private PatootQuest[] cachedTierCQuests;

        public static PatootLibrary Get()
        {
            return null;
        }

        public QuestStructure GetQuest(int index)
        {
            switch (index)
            {
                case 0:
                    return questA;
                case 1:
                    return questB;
                case 2:
                    return questC;
            }

            return null;
        }

        public int myRandomOffset => tempRandom;

        public PatootQuest[] DoablePatootQuests(PatootQuest.DifficultyTier tier)
        {
            // Tiers a and b shuffle with the myRandomOffset seed, tier c with the fixed seed used
            // in GetWeightedDoable, so each pool's order is repeatable for the same seed and
            // CurrentQuestIndex keeps naming the same quest.
            switch (tier)
            {
                case PatootQuest.DifficultyTier.a:
                    if (cachedTierAQuests == null || cachedTierAQuests.Length == 0) cachedTierAQuests = GetWeightedDoable(tier, true);
                    return cachedTierAQuests;
                case PatootQuest.DifficultyTier.b:
                    if (cachedTierBQuests == null || cachedTierBQuests.Length == 0) cachedTierBQuests = GetWeightedDoable(tier, true);
                    return cachedTierBQuests;
                case PatootQuest.DifficultyTier.c:
                    if (cachedTierCQuests == null || cachedTierCQuests.Length == 0) cachedTierCQuests = GetWeightedDoable(tier, false);
                    return cachedTierCQuests;
            }
            return null;
        }

        private PatootQuest[] GetWeightedDoable(PatootQuest.DifficultyTier tier, bool localRandomize)
        {
            var presented = new List<PatootQuest>();
            foreach (var item in possiblePatootQuests)
            {
                if(item.doable)
                {
                    var currDifficulty = item.difficultyTier;
                    if (currDifficulty != tier) continue;

                    // Weight is copied 20 times per 1.0, so 0.5 gives 10 entries and anything
                    // below 0.025 gives none. Only quests of the requested tier are included.
                    var rounded = Mathf.RoundToInt(item.likelyhoodweight * 20);
                    for (int i = 0; i < rounded; i++)
                    {
                        presented.Add(item);
                    }
                }
            }

            //fixed random
            if (localRandomize)
                UnityEngine.Random.InitState(myRandomOffset);

            else
                UnityEngine.Random.InitState(23);


            HelperMonkey.RandomizeList(presented);

            //restore random;
            UnityEngine.Random.InitState(System.Environment.TickCount);

            return presented.ToArray();
        }

        public static void GiveUUIDs()
        {
        }
    }

    [Serializable]
    public class PatootQuest
    {
        public string desc;
        /// <summary>
        /// Read by GetWeightedDoable as 20 pool copies per 1.0 of weight.
        /// </summary>
        public float likelyhoodweight = 1f;
        public bool doable;
        public enum ActionArrayType { doAll, doAll_Sequential }
        public ActionArrayType actionArrayType;

        public ActionGrp[] actions;

        public enum DifficultyTier { a, b, c }
        public DifficultyTier difficultyTier;

        [Serializable]
        public class ActionGrp
        {
            public PatootAction act;
            public PatootActionCondition cond;
            public int targetNumber;
            /// <summary>
            /// -1 and the empty string mean no filter in ActionDoesTrigger.
            /// </summary>
            public int details_int = -1;
            public string details_string = "";
        }

        [HideInInspector]
        public string descBaked;

        /// <summary>
        /// Placeholders are per action index, so "Give [n0] to [npcName0]" with targetNumber 3
        /// becomes "Give 3 to" plus the highlighted name. Item name replacement runs inside the
        /// loop, so a quest without actions gets none of it.
        /// </summary>
        public string GetDesc(bool richText = true)
        {
            var tempDesc = desc;
            for (int i = 0; i < (actions == null ? 0 : actions.Length); i++)
            {
                tempDesc = HLReplace("[n[i]]".Replace("[i]", i.ToString()), actions[i].targetNumber.ToString(), tempDesc);
                // details_int is read as an NPCName for this placeholder.
                tempDesc = HLReplace("[npcName[i]]".Replace("[i]", i.ToString()), GetNPCName((NPCName)actions[i].details_int), tempDesc);

                tempDesc = HLReplace("[npcNameRef_dubble]", GetNPCName(NPCName.dubble), tempDesc);

                tempDesc = TextLibrary.ItemNameReplace(tempDesc, true);                
            }

            if (!richText)
                tempDesc = HelperMonkey.DiscardRichText(tempDesc);

            return tempDesc;
        }

        private string GetNPCName(NPCName ofWhom)
        {
            var data = StaticNPCData.Get(ofWhom);
            if (data != null)
                return data.npcName_obj;

            // Falls back to the literal text "null" when no NPC data is found.
            return "null";
        }

        public static string HLReplace(string key, string with, string src)
        {
            return src.Replace(key, GraphicsLibrary.Get().HighlightRichText_Yellow(with));
        }
        /// <summary>
        /// Calls GiveUUIDs before reading uuid, which starts at -1.
        /// </summary>
        public int id
        {
            get
            {

                PatootLibrary.GiveUUIDs();
                return uuid;
            }
        }

        public int uuid = -1;

        public bool sequential => actionArrayType == ActionArrayType.doAll_Sequential;

        public int rewardQuantity
        {
            get
            {
                // Reward grows by tier: a gives 1, b gives 3, c gives 6; anything else gives 1.
                switch (difficultyTier)
                {
                    case DifficultyTier.a: return 1;
                    case DifficultyTier.b: return 3;
                    case DifficultyTier.c: return 6;
                }
                return 1;
            }
        }

        /// <summary>
        /// A reported action counts only if its type matches, the target is nonzero, the int filter
        /// equals, the string filter equals ignoring case, and the action's condition holds; for
        /// example details_int 5 accepts only a reported 5.
        /// </summary>
        internal bool ActionDoesTrigger(PatootAction at, int details_int, string details_string, int index)
        {
            var action = actions[index];
            if (action.act != at) return false;
            if (action.targetNumber == 0) return false;

            if (action.details_int != -1 && action.details_int != details_int) return false;
            if (action.details_string != "" && action.details_string.ToLower() != details_string.ToLower()) return false;

            if (!ConditionMet(index)) return false;

            return true;
        }

        private bool ConditionMet(int actionIndex)
        {
            // Only raining and wearingSpooky are checked; every other condition passes.
            switch (actions[actionIndex].cond)
            {
                case PatootActionCondition.raining: return ServiceSingleton<GameManager>.I().IsRaining();

                case PatootActionCondition.wearingSpooky:
                    {
                        // Passes when at least one worn item is tagged spooky.
                        return FullItemLibrary.FilterItems<WearableItem>(itm => itm.IsTaggedAs(ItemTag.spooky), ManagerSingleton<InventoryManager>.I().wornItems.ToArray()).Count >= 1;

                    }
            }

            return true;
        }

        internal bool IsSingular(PatootManager.PatootQuestStatus stat)
        {
            // With no status, or no incomplete action (-1), the last action is judged; a target of
            // 0 or 1 counts as singular.
            var index = stat == null ? -1 : stat.indexOfFirstIncomplete;
            if (index == -1) index = actions.Length - 1;

            return actions[index].targetNumber == 0 || actions[index].targetNumber == 1;
        }

        public string GetEditorDisp()
        {
            return GetDesc() + "     " + id.ToString();
        }

        public static PatootQuest Get(int id)
        {
            // Linear search of possiblePatootQuests by id.
            return HelperMonkey.GetFromArray(PatootLibrary.Get().possiblePatootQuests, obj => obj.id == id);
        }
    }

    [Serializable]
    public class PatootDat : SaveableClass
    {

        public string type;
        public enum Status { justAdded, inCollection, atHome, onPlayer }
        public Status status;
        public bool test;
        public Vector3 lastKnownPosition = new Vector3();

        internal void DropIntoPatootRoom(Vector3 position)
        {
            // The patoot is marked atHome before spawning, and spawns with no player to follow.
            status = Status.atHome;
            Spawn(position, Quaternion.identity);

        }

        public PatootDat() { }

        public PatootDat(string patootType)
        {
            type = patootType;
        }

        /// <summary>
        /// Always reports true, for every instance.
        /// </summary>
        public bool isImportantInstance => true;

        //backend
        public int savedIndex { get; set; }
        public bool isSaved { get; set; }

        public void Save(OobSave.NewSaveManager saveManager)
        {
            new OobSave.PatootsPatootDat_Save().Save(saveManager, this);
        }

        public PatootBehav SpawnAtPlayer()
        {
            var newb = PatootLibrary.PatootTemplate.Get(type).Spawn(Player.instance.transform.position, Player.instance.transform.rotation);
            // Init with true and the player binds the new patoot to the player.
            newb.Init(true, Player.instance, this);
            return newb;
        }


        public PatootBehav Spawn(Vector3 position, Quaternion rotation)
        {
            var newb = PatootLibrary.PatootTemplate.Get(type).Spawn(position, rotation);
            newb.Init(false, null, this);
            return newb;
        }
    }

}
