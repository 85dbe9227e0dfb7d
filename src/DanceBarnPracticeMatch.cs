/*
 * Keeps a fixed set of dance barn slots, each holding one NPC pulled off its usual schedule until
 * a chosen day and tick. HourlyTick creates the slot array in WorldManager when it is missing or
 * empty, then refreshes each slot. A slot whose time has passed releases its NPC and immediately
 * tries to claim a new random eligible one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using OobSave;

[Serializable]
public class DanceBarnPracticeMatch : SaveableClass
{
    public const int numberOfSpotsInDanceBarn = 0;

    public NPCName npc;
    public int untilDay;
    public int untilTime;
    public int barnIndex;

    public static void HourlyTick()
    {
        if(!SystemToggle.Get().danceBarn) { return; }

        if(Matches() == null || Matches().Length == 0) {
            WorldManager.I().danceBarnPracticeMatches = new DanceBarnPracticeMatch[numberOfSpotsInDanceBarn];
            for(int i=0; i<numberOfSpotsInDanceBarn; i++) {
                WorldManager.I().danceBarnPracticeMatches[i] = new DanceBarnPracticeMatch();
                WorldManager.I().danceBarnPracticeMatches[i].barnIndex = i;
            }
        }


        for (int i=0; i<numberOfSpotsInDanceBarn; i++) {
            Matches()[i].Refresh();
        }
    }

    public void Refresh()
    {
        // Both parts are checked separately: the current day must be at or past untilDay and the
        // time of day at or past untilTime.
        if(GameManager.I().day >= untilDay && GameManager.I().timeOfDayInTicks >= untilTime) {
            ReleaseNPC();
            npc = NPCName.nobody;
        }

        if(npc == NPCName.nobody) {
            NewNPCPlease();
            return;
        }
    }

    void ReleaseNPC()
    {
        if(npc == NPCName.nobody) { return; }

        //ReattachToOldSchedule
        NPCStatus.Get(npc).currentSchedule = null;
    }

    void NewNPCPlease()
    {
        npc = FindNPCWhoCouldBeUsed();
        if(npc == NPCName.nobody) { return; }

        //hook yr caller into the npc status
        NPCStatus.Get(npc).SetOverrideScheduleTo(SceneDataLibrary.Get().danceBarnMatch_hooks[barnIndex]);

        // Random.Range with ints excludes the upper bound, so this gives 6 to 9 times 60, that is
        // 360 to 540 ticks.
        int new_epochTimeInTicks = UnityEngine.Random.Range(6, 10) * 60;
        untilDay = GameManager.I().day;
        untilTime = GameManager.I().timeOfDayInTicks + new_epochTimeInTicks;

        // Wraps past a 1440-tick day: at 1200 plus 480, untilTime becomes 1680, then 240 on the
        // next day; exactly 1440 is not wrapped.
        if(untilTime > 1440) {
            untilTime -= 1440;
            untilDay++;
        }
    }

    public static NPCName FindNPCWhoCouldBeUsed()
    {
        // randomize a list of npcs
        List<NPCName> firstList = new List<NPCName>();
        // Casts every index below the enum's name count, so it covers all NPCName values only when
        // they run from 0 upward without gaps.
        for(int i=0; i<Enum.GetNames(typeof(NPCName)).Length; i++) {
            firstList.Add((NPCName)i);
        }
        // Shuffling first makes the first eligible NPC a random pick.
        HelperMonkey.RandomizeList(firstList);

        for(int i=0; i<firstList.Count; i++) {
            NPCName whom = firstList[i];
            // is it allowed? can it dance?
            if(whom == NPCName.nobody) { continue; }
            if(NPCStatus.Get(whom) == null) { continue; }
            if(!NPCStatus.Get(whom).canDanceBarn) { continue; }

            // is it in the battle pool?
            if(HelperMonkey.ArrayToList(Tournament.Get().battleWhom).Contains(whom)) { continue; }

            // make sure they aren't being used already
            if(NPCIsUsedInDanceBarn(whom)) { continue; }

            return whom;
        }
        return NPCName.nobody;
    }

    public static bool NPCIsUsedInDanceBarn(NPCName whom)
    {
        // A null array counts as zero slots.
        for(int i=0; i<(Matches() == null ? 0 : Matches().Length); i++) {
            if(Matches()[i].npc == whom) {
                return true;
            }
        }
        return false;
    }

    static DanceBarnPracticeMatch[] Matches() {
        return WorldManager.I().danceBarnPracticeMatches;
    }

    public int savedIndex {get; set;}
    public bool isSaved {get; set;}
    public bool isImportantInstance {get{return true;}}
    public void Save(NewSaveManager saveManager)
    {
        new DanceBarnPracticeMatch_Save().Save(saveManager, this);
    }
}
