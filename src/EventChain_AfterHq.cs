/*
 * Runs the story step between the HQ raid and the finale as a four-state chain (none,
 * bringEvidence, gotExpose, done) stored on the QuestManager. A scene load moves none to
 * bringEvidence once the Bungle HQ chain is done. A report trigger in Badgetown moves it to
 * gotExpose when its cutscene fades, and loading the dirigible moves it to done, which hands off
 * to the finale chain. The static helpers lock and unlock the ten-minute time loop and the
 * everyday game systems.
 */
using UnityEngine;

public class EventChain_AfterHq : WorldEventChain
{
    public static EventChain_AfterHq instance;

    public enum EventState { none, bringEvidence, gotExpose, done }

    public override void InitializeEventChain(bool firstTime)
    {
        // The static instance is reassigned on every initialization, so other chains always reach
        // the latest one.
        instance = this;

        if (!firstTime)
        {
            // On a reload, a finale that is already done while the loop flag is still on leaves
            // the game locked, so the lock is lifted here.
            if (EventChain_StoryFinale.GetES() > 0 && ServiceSingleton<GameManager>.I().specialFeature_tenMinuteLoop)
            {
                if (EventChain_StoryFinale.GetES() >= EventChain_StoryFinale.EventState.done)
                {
                    UnlockGame();
                }
            }
        }
    }

    TriggerList TL()
    {
        return ET().triggerList;
    }

    public EventTemplate ET()
    { return EventLibrary.Get().afterHq; }

    public static EventState GetES()
    {
        return ManagerSingleton<QuestManager>.I().afterHq_state;
    }
    /// <summary>
    /// The side effects in ESChanged run even when the stored state is unchanged, so setting the
    /// same state twice repeats them.
    /// </summary>
    public void SetES(EventState state)
    {
        if (ManagerSingleton<QuestManager>.I().afterHq_state != state)
        {
            ManagerSingleton<QuestManager>.I().afterHq_state = state;
        }
        ESChanged(state);
    }
    void ESChanged(EventState state)
    {
        switch (state)
        {
            case EventState.bringEvidence:
                // Entering bringEvidence restores the event's default state and then clears the
                // listed NPCs' schedules so they stop following any routine.
                LoadDefaultState(EventLibrary.Get().afterHq);
                for (int i = 0; i < sceneNPCs.Length; i++)
                {
                    NPCStatus.Get(sceneNPCs[i]).currentSchedule = null;
                }
                break;
            case EventState.gotExpose:
                ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.nobody, EventLibrary.Get().afterHq_deliverExpose, true);
                break;
            case EventState.done:
                ManagerSingleton<QuestManager>.I().CompleteQuest(EventLibrary.Get().afterHq_deliverExpose.questData);
                // Finishing this chain starts the finale chain's returnBack step.
                EventChain_StoryFinale.instance.SetES(EventChain_StoryFinale.EventState.returnBack);
                break;
            default:
                break;
        }

    }
    public override void AnySceneLoaded(SceneTag s)
    {
        if(s == SceneTag.dirigible && GetES() == EventState.gotExpose)
        {
            // The state becomes done only when the cutscene reaches its fade, not when it starts.
            NewCutsceneSystem.StaticGO(ET().Cutscene("dirigibleAfterHQ_cs"));

            NewCutsceneSystem.instance.endAction_beforeFade += () =>
            {
                SetES(EventState.done);
            };
        }
        // This check runs after the dirigible check, so on the same load a chain in none can move
        // to bringEvidence as soon as the HQ chain is done.
        if (ManagerSingleton<QuestManager>.I().bungleHQ_state == EventChain_BungleHQ.EventState.done &&
            GetES() == EventState.none)
        {
            SetES(EventState.bringEvidence);
        }
    }
    void Update()
    {
        // Triggers are polled only in the normal game state, so nothing fires during cutscenes or
        // menus.
        if (ServiceSingleton<GameManager>.I().currentState != GameManager.GameState.normal)
        {
            return;
        }

        if(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.newBadgetown_whitebox)
        {
            SceneUpdate_Badgetown();
        }
    }


    void SceneUpdate_Badgetown()
    {
        if(GetES() == EventState.bringEvidence && Trigger("reportBack", TL()))
        {
            // Polt's schedule is looked up by its stored id before the cutscene starts.
            NPCStatus.Get(NPCName.polt).currentSchedule = SaveableReferencesList.Get().GetObjectByUUID("c92ca1da3495c1d43b2a6095c2655028") as NPCSchedule;
            
            NewCutsceneSystem.StaticGO(ET().Cutscene("btAfterHQ_cs"));

            ManagerSingleton<QuestManager>.I().CompleteQuest(EventLibrary.Get().bungleHq_returnEvidence.questData);

            // The chain stays in bringEvidence until this cutscene fades, and only then becomes
            // gotExpose.
            NewCutsceneSystem.instance.endAction_beforeFade += () => SetES(EventState.gotExpose);

            ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.nobody, EventLibrary.Get().afterHq_unlockCages, true);
        }

        // While the game is limited, walking into the leave trigger makes the player speak the
        // chain's first non-default line as a thought.
        if(InLimitedGameState() && Trigger("dontleave_badgetown", TL()))
        {
            DialogueHandler.I().JustSpeak(NPCName.playersOwnThoughts, ET().nonDefaultDialogues[0], DialogueHandler.ZoomType.none, DialogueHandler.TravelMode.playerStay);
            return;
        }
    }

    NPCName[] sceneNPCs = new NPCName[] { NPCName.persimmy };

    /// <summary>
    /// True while this chain is strictly between none and done, or the finale chain is strictly
    /// between its first state and done; for example, gotExpose returns true.
    /// </summary>
    public static bool InLimitedGameState()
    {
        if(GetES() > 0 && GetES() < EventState.done)
        {
            return true;
        }

        if (EventChain_StoryFinale.GetES() > 0
            && EventChain_StoryFinale.GetES() < EventChain_StoryFinale.EventState.done)
        {
            return true;
        }

        return false;
    }

    [ContextMenu("LockGame")]
    void LockGameDebug()
    {
        // Debug menu entry that locks the game at the current time of day.
        LockGameAtTime(ServiceSingleton<GameManager>.I().timeOfDayInTicks);
    }
    /// <summary>
    /// Turns on the ten-minute loop starting at tick t and pauses farm progress. It sets both clock
    /// fields to t, switches off sleeping, energy, pickups, garbage and wild growth, closes the
    /// energy HUD, and fades the lighting to t when a lighting system exists.
    /// </summary>
    public static void LockGameAtTime(int t)
    {
        ServiceSingleton<GameManager>.I().specialFeature_tenMinuteLoop = true;
        ServiceSingleton<GameManager>.I().specialFeature_pauseFarmProgress = true;
        ServiceSingleton<GameManager>.I().specialFeature_tenMinuteLoopFrom = t;
        ServiceSingleton<GameManager>.I().ticksAsFloat = t;
        ServiceSingleton<GameManager>.I().timeOfDayInTicks = t;
        SystemToggle.Get().sleepForDuration = false;
        SystemToggle.Get().energyHUD = false;
        SystemToggle.Get().energyDeplete = false;
        SystemToggle.Get().pickupStuff = false;
        SystemToggle.Get().collectGarbage = false;
        SystemToggle.Get().wildGrowth = false;
        UI_EnergyHUD.CloseInstance();
        if (LightingSystem.instance != null)
        {
            LightingSystem.instance.FadePlease(t);
        }
    }
    /// <summary>
    /// Undoes the lock: it clears the loop and pause flags, starts a new sunny day, sets both clock
    /// fields to 8 * 60 = 480 ticks, turns the systems back on, and fades the lighting to that
    /// time.
    /// </summary>
    public static void UnlockGame()
    {
        ServiceSingleton<GameManager>.I().specialFeature_tenMinuteLoop = false;
        ServiceSingleton<GameManager>.I().specialFeature_pauseFarmProgress = false;
        ServiceSingleton<GameManager>.I().NewDay(GameManager.DayTag.sunny);
        int t = (8*60);
        ServiceSingleton<GameManager>.I().ticksAsFloat = t;
        ServiceSingleton<GameManager>.I().timeOfDayInTicks = t;
        SystemToggle.Get().sleepForDuration = true;
        SystemToggle.Get().energyHUD = true;
        SystemToggle.Get().energyDeplete = true;
        SystemToggle.Get().pickupStuff = true;
        SystemToggle.Get().collectGarbage = true;
        SystemToggle.Get().wildGrowth = true;
        if (LightingSystem.instance != null)
        {
            LightingSystem.instance.FadePlease(t);
        }
    }
}
