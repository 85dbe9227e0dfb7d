/*
 * Runs a repeating Badgetown festival whose on/off state, start and end days, and per-NPC
 * talked-to flags live on the QuestManager. Each new day ends an active festival once its end day
 * has passed, or, sixty days after the last end, starts it again. While it is active in Badgetown,
 * each listed villager gives one festival dialogue until the player has talked to them, scene
 * loads spawn decorations, and NPCs celebrate on the start day.
 */
using UnityEngine;

public class EventChain_BadgetownDay : WorldEventChain
{
    public static EventChain_BadgetownDay instance;

    public enum EventState { notActive, isActive }
    public static EventState GetES()
    {
        return ManagerSingleton<QuestManager>.I().badgetownDay_state;
    }
    /// <summary>
    /// Returns early when the state is unchanged, so the side effects below run only on a real
    /// change.
    /// </summary>
    public void SetES(EventState state)
    {
        if (ManagerSingleton<QuestManager>.I().badgetownDay_state == state)
        {
            return;
        }
        ManagerSingleton<QuestManager>.I().badgetownDay_state = state;

        switch (state)
        {
            case EventState.notActive:
                // Ending the festival marks the finale chain as done.
                EventChain_StoryFinale.instance.SetES(EventChain_StoryFinale.EventState.done);
                break;
            case EventState.isActive:
                // An end day of zero means the festival never ran, so the first run lasts through
                // day + 3 (start on day 10, end on day 13). Later runs end on the start day
                // itself, so they last one day.
                if (ManagerSingleton<QuestManager>.I().badgetownDayEndDay == 0)
                {
                    ManagerSingleton<QuestManager>.I().badgetownDayEndDay = ServiceSingleton<GameManager>.I().day + 3;
                }
                else
                {
                    ManagerSingleton<QuestManager>.I().badgetownDayEndDay = ServiceSingleton<GameManager>.I().day;
                }
                ManagerSingleton<QuestManager>.I().badgetownDayStartDay = ServiceSingleton<GameManager>.I().day;
                // Clearing the talked-to flags makes every villager's festival dialogue available
                // again.
                ManagerSingleton<QuestManager>.I().badgetownDayDialogues = null;
                break;
            default:
                break;
        }
    }

    
    public override void InitializeEventChain(bool firstTime)
    {
        instance = this;
    }

    public override void DialogueEnded_Instance(NPCName withWhom)
    {
        // The flag array is resized to one slot per NPCName before each write, so a null array
        // left by activation is filled before it is indexed.
        ManagerSingleton<QuestManager>.I().badgetownDayDialogues = 
            HelperMonkey.ResizeArray(ManagerSingleton<QuestManager>.I().badgetownDayDialogues, System.Enum.GetNames(typeof(NPCName)).Length);
        ManagerSingleton<QuestManager>.I().badgetownDayDialogues[(int)withWhom] = true;
    }

    public override void NewDay_Instance(int day, GameManager.DayTag newDayTag)
    {
        // An end day of zero means the festival has never been scheduled, so nothing happens here.
        if (ManagerSingleton<QuestManager>.I().badgetownDayEndDay > 0)
        {
            if (GetES() == EventState.isActive)
            {
                // With end day 13, the festival switches off on the first new day numbered 14 or
                // later.
                if(day > ManagerSingleton<QuestManager>.I().badgetownDayEndDay)
                {
                    SetES(EventState.notActive);
                    ManagerSingleton<QuestManager>.I().badgetownDayHasCompletedOnce = true;
                }
            }
            else
            {
                // Reactivates once more than 59 days have passed since the end; with end day 13,
                // that is day 73.
                if (day > ManagerSingleton<QuestManager>.I().badgetownDayEndDay + 59)
                {
                    if (ManagerSingleton<QuestManager>.I().badgetownDayHasCompletedOnce
                        && GameManager.IsHollidayEventDate())
                    {
                        // After a completed run, a holiday date moves the end day to today, which
                        // delays the next run by another sixty days. The return also skips the
                        // base new-day handling.
                        ManagerSingleton<QuestManager>.I().badgetownDayEndDay = day;
                        return;
                    }
                    else
                    {
                        SetES(EventState.isActive);
                    }
                }
            }
        }
        base.NewDay_Instance(day, newDayTag);
    }

    EventTemplate ET()
    {
        return EventLibrary.Get().badgetownDayEvent;
    }

    public override DialogueGroup OverrideDialogue_Instance(NPCName whom)
    {
        if (ServiceSingleton<GameManager>.I().currentScene != SceneTag.newBadgetown_whitebox)
        {
            return base.OverrideDialogue_Instance(whom);
        }
        // Outside Badgetown, or when the festival is off, the default dialogue is used.
        if (GetES() != EventState.isActive)
        {
            return base.OverrideDialogue_Instance(whom);
        }

        // A true flag means this NPC has already had their festival talk today, so the default
        // dialogue is used.
        if (HelperMonkey.SafeFetch((int)whom, ManagerSingleton<QuestManager>.I().badgetownDayDialogues))
        {
            return base.OverrideDialogue_Instance(whom);
        }

        // Each of the sixteen villagers maps to a fixed slot, 0 to 15, in the event's non-default
        // dialogues, so the asset's list order must match this switch.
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
            case NPCName.rugnolia:
                return ET().nonDefaultDialogues[10];
            case NPCName.sprin:
                return ET().nonDefaultDialogues[11];
            case NPCName.taffy:
                return ET().nonDefaultDialogues[12];
            case NPCName.tinstle:
                return ET().nonDefaultDialogues[13];
            case NPCName.videon:
                return ET().nonDefaultDialogues[14];
            case NPCName.zuffle:
                return ET().nonDefaultDialogues[15];
            default:
                break;
        }
        return base.OverrideDialogue_Instance(whom);
    }

    public static bool IsBadgetownDayActive()
    {
        return EventChain_BadgetownDay.GetES() == EventChain_BadgetownDay.EventState.isActive;
    }

    public override void AnySceneLoaded(SceneTag s)
    {
        if(IsBadgetownDayActive() && s == SceneTag.newBadgetown_whitebox)
        {
            SpawnDecor();
        }
        base.AnySceneLoaded(s);
    }

    public void SpawnDecor()
    {
        // Creates a fresh copy of the decor prefab on each call, once for each Badgetown load
        // while the festival is active.
        Object.Instantiate(UnlockLibrary.Get().badgetownDayDecor);
    }

    public static bool NPCsShouldCelebrate()
    {
        // True only on the festival's first day, not on the later days of a multi-day run.
        return IsBadgetownDayActive() && ServiceSingleton<GameManager>.I().day == ManagerSingleton<QuestManager>.I().badgetownDayStartDay;
    }
}
