/*
 * Runs the dirigible town-project event as a linear state machine whose state is stored in
 * QuestManager.dirigible_state. While the player is in the dirigible scene and the game is in its
 * normal state, Update checks the trigger for the current step; when it fires, it plays that
 * step's cutscene and advances the state, so the four crew members are met in a fixed order. After
 * the last meeting and its fade, the state waits for a return to Badgetown, where the landing
 * cutscene plays and AllDone completes the project. Crew dialogue is blocked while their meeting
 * is pending and is otherwise replaced with return lines.
 */
using UnityEngine;

public class EventChain_Dirigible : WorldEventChain
{
    /// <summary>
    /// Order matters: IsAlmostFinished compares states with &gt;=, so any new state must be placed
    /// where that comparison stays correct.
    /// </summary>
    public enum EventState
    {
        none,
        meetWynterloon,
        meetAlda,
        meetLestorb,
        meetLedween,
        metLedween,
        tinstleCutscene,
        done
    }
    
    public static EventChain_Dirigible instance;
    const string TP_EVENT_INVESTIGATE_DIRIGIBLE = "tp_investigateDirigible";

    public EventState GetES()
    {
        return QuestManager.I().dirigible_state;
    }
    /// <summary>
    /// Setting the current state again does nothing, so ESChanged fires only on a real transition;
    /// for example, metLedween logs its quest event once.
    /// </summary>
    public void SetES(EventState state)
    {
        if(QuestManager.I().dirigible_state == state)
        {
            return;
        }
        QuestManager.I().dirigible_state = state;


        ESChanged(state);

    }

    public void ESChanged(EventState state)
    {
        if(state == EventState.metLedween)
        {
            QuestManager.I().LogCustomQuestEvent(TP_EVENT_INVESTIGATE_DIRIGIBLE);
        }
    }

    /// <summary>
    /// Returns the return dialogue for each of the four crew members whatever the state, and null
    /// for any other NPC.
    /// </summary>
    public override DialogueGroup OverrideDialogue_Instance(NPCName whom)
    {
        switch (whom)
        {
            case NPCName.dirigible_wynterloon:
                return ET().NonDefaultDialogue("wynterloon_return");
            case NPCName.dirigible_alda:
                return ET().NonDefaultDialogue("alda_return");
            case NPCName.dirigible_lestorb:
                return ET().NonDefaultDialogue("lestorb_return");
            case NPCName.dirigible_ledween:
                return ET().NonDefaultDialogue("ledween_return");
        }
        return null;
    }

    /// <summary>
    /// A crew member refuses dialogue only while the state is waiting to meet them, so they cannot
    /// be talked to until their meeting trigger has fired.
    /// </summary>
    public override bool DisallowDialogue_Instance(NPCName whom)
    {
        switch (whom)
        {
            case NPCName.dirigible_wynterloon:
                return GetES() == EventState.meetWynterloon;
            case NPCName.dirigible_alda:
                return GetES() == EventState.meetAlda;
            case NPCName.dirigible_lestorb:
                return GetES() == EventState.meetLestorb;
            case NPCName.dirigible_ledween:
                return GetES() == EventState.meetLedween;
        }
        return false;
    }


    public static EventTemplate ET()
    {
        return EventLibrary.Get().dirigibleEvent;
    }

    public void Update()
    {
        if(GameManager.I().currentState != GameManager.GameState.normal)
        {
            return;
        }
        if(GameManager.I().WhatSceneAreWeIn() == SceneTag.dirigible)
        {
            switch (GetES())
            {
                default:
                    return;
                case EventState.meetWynterloon:
                    // When the named trigger from the template list fires, the cutscene starts and
                    // the state advances in the same frame, so the next frame checks the next
                    // trigger.
                    if (Trigger("meetWynterloon", ET().triggerList))
                    {
                        NewCutsceneSystem.StaticGO(ET().Cutscene("wynterloonA_cs"));
                        SetES(EventState.meetAlda);
                    }
                    break;
                case EventState.meetAlda:
                    if (Trigger("meetAlda", ET().triggerList))
                    {
                        NewCutsceneSystem.StaticGO(ET().Cutscene("aldaA_cs"));
                        SetES(EventState.meetLestorb);
                    }
                    break;
                case EventState.meetLestorb:
                    if (Trigger("meetLestorb", ET().triggerList))
                    {
                        NewCutsceneSystem.StaticGO(ET().Cutscene("lestorbA_cs"));
                        SetES(EventState.meetLedween);
                    }
                    break;
                case EventState.meetLedween:
                    if (Trigger("meetLedween", ET().triggerList))
                    {
                        NewCutsceneSystem.StaticGO(ET().Cutscene("ledweenA_cs"));
                        // The move to tinstleCutscene waits until the cutscene fades out; in the
                        // meantime metLedween holds the state and logs the investigate event
                        // through ESChanged.
                        NewCutsceneSystem.instance.endAction_afterFade += () => {SetES(EventState.tinstleCutscene); };
                        SetES(EventState.metLedween);

                    }
                    break;
            }
        }
    }




    /// <summary>
    /// Handles arrival in Badgetown by balloon: if the landing is pending, it plays the landing
    /// cutscene, finishes the chain after the fade and returns true; in all other cases it returns
    /// false.
    /// </summary>
    public override bool BalloonExit_Instance(SceneTag s)
    {
        if (s == SceneTag.newBadgetown_whitebox)
        {
            Debug.Log("Loaded Balloon");
            if (GetES() == EventState.tinstleCutscene)
            {
                NewCutsceneSystem.StaticGO(ET().Cutscene("dirigible_bt_landing"));
                NewCutsceneSystem.instance.endAction_afterFade += () =>
                {
                    AllDone();
                };
                return true;
            }
        }
        return false;
    }

    public override void AnySceneLoaded(SceneTag s)
    {
        // Balloon arrivals are excluded here because BalloonExit_Instance handles them, so the
        // landing cutscene is not started twice.
        if (s == SceneTag.newBadgetown_whitebox && GameManager.I().sceneTransition._modeOfTravel != SceneTransition.TravelMode.balloon)
        {
            Debug.Log("Loaded Scene");
            if (GetES() == EventState.tinstleCutscene)
            {
                NewCutsceneSystem.StaticGO(ET().Cutscene("dirigible_bt_landing"));
                NewCutsceneSystem.instance.endAction_afterFade += () =>
                {
                    AllDone();
                };
            }
        }
    }

    void AllDone()
    {
        TownProjectState.Get(TownProjects.TownProjectTag.dirigible, true).BeDone();
        QuestManager.I().CompleteQuest(EventLibrary.Get().dirigible_tp.questData);
        SetES(EventState.done);
    }

    /// <summary>
    /// Sets the static instance and starts a fresh chain at meetWynterloon; the four crew schedules
    /// are cleared on every initialization, not only the first.
    /// </summary>
    public override void InitializeEventChain(bool firstTime)
    {
        instance = this;
        if(GetES() == EventState.none)
        {
            SetES(EventState.meetWynterloon);
        }

        foreach(NPCName name in new NPCName[] { NPCName.dirigible_alda,NPCName.dirigible_ledween,NPCName.dirigible_lestorb,NPCName.dirigible_wynterloon })
        {
            NPCStatus.Get(name).currentSchedule = null;
        }
    }

    /// <summary>
    /// Of the states at or after tinstleCutscene, only tinstleCutscene survives the done check, so
    /// this returns true only while the landing is pending and the project is not yet done.
    /// </summary>
    public override bool IsAlmostFinished()
    {
        return GetES() >= EventState.tinstleCutscene && GetES() != EventState.done && !TownProjectState.Get(TownProjects.TownProjectTag.dirigible, true).IsDone();
    }

    /// <summary>
    /// Rebuilds the saved state from the town project: a done project forces done, an activeSeen
    /// project restarts at meetWynterloon, and any other status leaves the state as it is. It
    /// writes the field directly, so ESChanged does not run.
    /// </summary>
    public static void FixBrokenEventState()
    {
        if(TownProjectState.Get(TownProjects.TownProjectTag.dirigible, true).IsDone())
        {
            QuestManager.I().dirigible_state = EventState.done;
            return;
        }
        if(TownProjectState.Get(TownProjects.TownProjectTag.dirigible, true).Status == TownProjects.TownProjectStatus.activeSeen)
        {
            QuestManager.I().dirigible_state = EventState.meetWynterloon;
            return;
        }
        
    }
}
