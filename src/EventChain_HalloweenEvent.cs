/*
 * Runs the Halloween event. While the Halloween date is active and the town hall project is done,
 * it sends the two event letters once, spawns night herds in Badgetown and removes them at
 * daybreak, and swaps town NPC dialogue for Halloween lines. Those lines are offered only to a
 * player wearing the pail in a Badgetown scene, once per NPC per day; this is tracked in
 * QuestManager.halloweenDialogues, which is cleared each new day and filled in as dialogues end.
 * Buying the pail starts a short tutorial, and CostumeAttachments dresses an NPC when called,
 * gated by a flag computed when a scene begins loading.
 */
using System.Collections;
using UnityEngine;

public class EventChain_HalloweenEvent : WorldEventChain
{
    /// <summary>
    /// Initialization moves notActive to readingGrave, and EndHalloween sets the state back to
    /// notActive.
    /// </summary>
    public enum EventState
    {
        notActive,
        readingGrave,
        isActive
    }
    public static EventChain_HalloweenEvent instance;
    /// <summary>
    /// Holds the night flag that was last acted on, so Update reacts only when it changes.
    /// </summary>
    bool wasNight;
    static WearableItem halloweenPail;
    static CollectableItem halloweenTwizzler;
    /// <summary>
    /// Set in SceneBeganLoad so that the static CostumeAttachments can check it without the
    /// instance.
    /// </summary>
    static bool costumeShould;
    public EventState GetES()
    {
        return QuestManager.I().halloween_state;
    }
    public void SetES(EventState state)
    {
        if(QuestManager.I().halloween_state == state)
        {
            return;
        }
        QuestManager.I().halloween_state = state;

    }


    /// <summary>
    /// Each letter is sent only while Running() is true and only if it has never been sent, so a
    /// later initialization does not resend it.
    /// </summary>
    public override void InitializeEventChain(bool firstTime)
    {
        instance = this;
        if (Running())
        {
            if (!QuestLibrary.Get().gleamyGraveMail.EverSent())
            {
                QuestLibrary.Get().gleamyGraveMail.Send("Unknown");
            }
            if (!QuestLibrary.Get().halloweenMail.EverSent())
            {
                QuestLibrary.Get().halloweenMail.Send(NPCName.arah);
            }
        }
        if (GetES() == EventState.notActive)
        {
            SetES(EventState.readingGrave);
        }
    }
    /// <summary>
    /// Seeds wasNight when Badgetown loads, so the first Update compares against the current time
    /// instead of a stale value.
    /// </summary>
    public override void BadgetownLoaded()
    {
        base.BadgetownLoaded();
        wasNight = GameManager.I().IsNight();
    }
    /// <summary>
    /// Each frame in Badgetown, a change in the night flag flips wasNight. At nightfall, if
    /// CanXanabooHerdSpawn allows it, every herd log spawns from the scene's source herd; at
    /// daybreak, each xanaboo herd is removed.
    /// </summary>
    void Update()
    {
        if(GameManager.I().WhatSceneAreWeIn() == SceneTag.newBadgetown_whitebox)
        { bool isNight = GameManager.I().IsNight(true);
            if (isNight != wasNight)
            {
                wasNight = !wasNight;
                if (isNight)
                {
                    if (CanXanabooHerdSpawn())
                    {
                        RegionLog auwgerb = RegionLog.Get(SceneTag.newBadgetown_whitebox);
                        for (int i = 0; i < auwgerb.herdLogs.Length; i++)
                        {
                            auwgerb.herdLogs[i].Spawn(SceneInfo.Get(SceneTag.newBadgetown_whitebox).srcHerdForThisScene);
                        }
                    }
                }
                else
                {
                    //remove xanaboohs
                    RegionLog auwgerb = RegionLog.Get(SceneTag.newBadgetown_whitebox);
                    for (int i = 0; i < auwgerb.herdLogs.Length; i++)
                    {
                        OobletStats[] oobleys = auwgerb.herdLogs[i].ooblets;
                        // Herd logs with a null or empty ooblets array are left alone, and only
                        // the first ooblet decides whether the herd counts as a xanaboo herd.
                        if (oobleys != null && oobleys.Length > 0 && oobleys[0].oobletType.species == OobletSpecies.xanaboo)
                            auwgerb.herdLogs[i].RemoveHerd();
                    }
                }
            }
        }
    }
    public static bool CanXanabooHerdSpawn()
    {
        return GameManager.I().IsNight() && GameManager.HalloweenDate();
    }
    public override void NewDay_Instance(int day, GameManager.DayTag dayTag)
    {
        QuestManager.I().halloweenDialogues = null;
    }
    public override void DialogueEnded_Instance(NPCName withWhom)
    {
        // Sizing the array to the number of NPCName values lets the enum value serve directly as
        // the index marking this NPC as spoken to today.
        QuestManager.I().halloweenDialogues = HelperMonkey.ResizeArray(QuestManager.I().halloweenDialogues, System.Enum.GetNames(typeof(NPCName)).Length);
        QuestManager.I().halloweenDialogues[((int)withWhom)] = true;
    }
    
    /// <summary>
    /// Check if the player COULD benefit by doing interacting with halloween stuff.
    /// </summary>
    internal static bool Running()
    {
        // Outside a running game only the date is checked; during play the event also needs the
        // instance to be set and the town hall project to be done.
        if (!GameManager.I().gameRunning)
            return GameManager.HalloweenDate();
        return (GameManager.HalloweenDate() && instance != null && TownProjectState.Get(TownProjects.TownProjectTag.openTownHall, true).IsDone());
    }

    public static void ApplyRandomHalloweenAccessory(OobletStats stats)
    {
        stats.RandomizeAccessories(EventLibrary.Get().halloweenHerdAccessories, 35);
    }

    /// <summary>
    /// A failure in SetES or EndChain is caught and only logged, so this call does not throw to its
    /// caller.
    /// </summary>
    public void EndHalloween()
    {
        try
        {
            SetES(EventState.notActive);
            EndChain();
        }
        catch
        {
            Debug.LogError("couldn't end halloween");
        }
    }
    public override void OnPurchaseItem(CollectableItem item)
    {
        if(item == HalloweenPail())
        {
            StartCoroutine(ShowUI());
        }
    }
    /// <summary>
    /// Waits until the game is in its normal state with no modal open, then switches to nonGame
    /// immediately and shows the pail text; DoneSplaining restores the normal state when the text
    /// finishes.
    /// </summary>
    IEnumerator ShowUI()
    {
        while (!GameManager.I().InNormalState() || UIManager.I().modalOpen)
            yield return null;
        GameManager.I().TransitionState(GameManager.GameState.nonGame, 0f);
        TTL().halloweenPail.ShowIfNotShowing();
        UI_TutorializedText.instance.doneAction += DoneSplaining;
    }
    void DoneSplaining()
    {
        TutorialTextLibrary.Get().End();
        GameManager.I().TransitionState(GameManager.GameState.normal, 0f);
    }
    public override DialogueGroup OverrideDialogue_Instance(NPCName whom)
    {
        bool bag = BagEnabled();
        bool badge = BadgetownScene();
        bool spoken = HelperMonkey.SafeFetch((int)whom, QuestManager.I().halloweenDialogues);
        // Returns null unless the pail is worn, the scene is in Badgetown, this NPC has not had
        // its line today and the event is running.
        if (!(bag && badge) || spoken || !Running())
        {
            return null;
        }

        // Each named NPC maps to a fixed index, so the template list must stay in this order;
        // every other NPC gets index 17, so the list needs at least 18 entries.
        switch (whom)
        {
            case NPCName.arah:
                return ET().nonDefaultDialogues[0];
            case NPCName.bazil:
                return ET().nonDefaultDialogues[1];
            case NPCName.churles:
                return ET().nonDefaultDialogues[2];
            case NPCName.dubble:
                return ET().nonDefaultDialogues[3];
            case NPCName.gimble:
                return ET().nonDefaultDialogues[4];
            case NPCName.meed:
                return ET().nonDefaultDialogues[5];
            case NPCName.melda:
                return ET().nonDefaultDialogues[6];
            case NPCName.millew:
                return ET().nonDefaultDialogues[7];
            case NPCName.outgrid:
                return ET().nonDefaultDialogues[8];
            case NPCName.padrig:
                return ET().nonDefaultDialogues[9];
            case NPCName.polt:
                return ET().nonDefaultDialogues[10];
            case NPCName.rugnolia:
                return ET().nonDefaultDialogues[11];
            case NPCName.sprin:
                return ET().nonDefaultDialogues[12];
            case NPCName.taffy:
                return ET().nonDefaultDialogues[13];
            case NPCName.tinstle:
                return ET().nonDefaultDialogues[14];
            case NPCName.videon:
                return ET().nonDefaultDialogues[15];
            case NPCName.zuffle:
                return ET().nonDefaultDialogues[16];
            default:
                return ET().nonDefaultDialogues[17];
        }
    }

    bool BagEnabled()
    {
        if (InventoryManager.I().wornItems == null)
            return false;

        return InventoryManager.I().wornItems.Contains(HalloweenPail());
    }

    /// <summary>
    /// Looked up once by UUID and cached in a static field. If the item is not a WearableItem, the
    /// as cast yields null, the cache stays empty and the lookup repeats on the next call.
    /// </summary>
    public static WearableItem HalloweenPail()
    {
        if(halloweenPail == null)
        {
            halloweenPail = FullItemLibrary.Get().GetItemByUUID("884fb3805956d8940a243f29e1769171") as WearableItem;
        }
        return halloweenPail;
    }

    bool BadgetownScene()
    {
        for(int i = 0; i < SceneDataLibrary.Get().badgetownScenes.Length; i++)
        {
            if(SceneDataLibrary.Get().badgetownScenes[i] == GameManager.I().WhatSceneAreWeIn())
            {
                return true;
            }
        }
        return false;
    }

    public static CollectableItem HalloweenTwizzler()
    {
        if (halloweenTwizzler == null)
        {
            halloweenTwizzler = FullItemLibrary.Get().GetItemByUUID("ef8e04dded9e4834eac25059aeea146b");
        }
        return halloweenTwizzler;
    }

    /// <summary>
    /// Compares referenceUUID values rather than object references, so any selected hotbar cell
    /// whose template shares the twizzler's UUID counts.
    /// </summary>
    public bool TwizzlerEnabled()
    {
        InventoryCell cell = InventoryManager.I().SelectedHotbarItem();
        return cell != null && cell.template != null && cell.template.referenceUUID == HalloweenTwizzler().referenceUUID;
    }

    EventTemplate ET()
    {
        return EventLibrary.Get().halloweenEvent;
    }

    public override void SceneBeganLoad(SceneTag s)
    {
        // Decided when loading starts: true only if the event is running and the scene maps to the
        // Badgetown region, so Badgetown sub-scenes count too.
        costumeShould = Running() && RegionLog.SubSceneToRegionScene(s) == SceneTag.newBadgetown_whitebox;
    }

    /// <summary>
    /// True from 19 * 60 = 1140 ticks onward or below 240 ticks; for example 1200 and 100 both
    /// qualify, while 600 does not.
    /// </summary>
    public bool CostumeTime()
    {
        int timingTime = GameManager.I().timeOfDayInTicks;
        int timingWindow = 240;
        if(timingTime >= 19 * 60)
        {
            return true;
        }
        if (timingTime < timingWindow)
        {
            return true;
        }
        return false;
    }
    class HalloweenCostume
    {
        public Mesh meshToAttach;
        public bool isHat;
    }
    /// <summary>
    /// Gathers every costume this NPC may wear and every one it must wear. Exactly one required
    /// costume is worn; with more than one, an error is logged and no required costume is chosen.
    /// </summary>
    public static void CostumeAttachments(NPCController npc)
    {
        if(!costumeShould)
        {
            return;
        }
        bool timing = false;
        var canWear = new System.Collections.Generic.List<NPCAppearanceAmmender>();
        var should = new System.Collections.Generic.List<NPCAppearanceAmmender>();
        for (int i = 0; i < GraphicsLibrary.Get().halloweenCostumes.Length; i++)
        {
            if(GraphicsLibrary.Get().halloweenCostumes[i].npcCanWear.Yes(npc.whom))
            {
                canWear.Add(GraphicsLibrary.Get().halloweenCostumes[i]);
            }
            if (GraphicsLibrary.Get().halloweenCostumes[i].npcShouldWear.Yes(npc.whom))
            {
                should.Add(GraphicsLibrary.Get().halloweenCostumes[i]);
            }
        }
        NPCAppearanceAmmender toWear = null;
        if(should.Count > 1)
        {
            Debug.LogError("multiple costumes assigned to " + npc.whom);
        }
        if(should.Count == 1)
        {
            toWear = should[0];
        }
        else if(canWear.Count > 0 && timing)
        {
            toWear = canWear[UnityEngine.Random.Range(0,canWear.Count)];
        }
        if(toWear != null)
            toWear.Wear(npc, npc.whom);
        // The pail index is (day + NPC index) modulo the pail count, so it stays the same within a
        // day and rotates daily; for example, day 10 with NPC index 3 and 4 pails gives 13 % 4 =
        // 1. The pail is worn only if this NPC may wear it.
        int halloweenPailConstant = GameManager.I().day + (int)npc.whom;
        halloweenPailConstant %= GraphicsLibrary.Get().halloweenPails.Length;
        toWear = GraphicsLibrary.Get().halloweenPails[halloweenPailConstant];
        if(toWear.npcCanWear.Yes(npc.whom))
        {
            toWear.Wear(npc, npc.whom);
        }

    }
}
