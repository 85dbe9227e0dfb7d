/*
 * Runs the Bungle factory infiltration as a chain (none, meetMarcot, metMarcot, machinesTriggered)
 * stored on the QuestManager. Entering the factory arms it. Reaching Marcot's area plays a
 * cutscene, opens the mine-cart door and starts a distraction quest, whose first step counts the
 * machines the player has set off in the scene. When all machines are triggered, the quest
 * completes and a warning sound loops. The lighting pulses, the chaos props appear, and the door
 * to the HQ unlocks. Scene loads refresh the door, props, lighting and sound, and the per-NPC
 * hooks adjust the factory workers' dialogue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EventChain_BungleFactory : WorldEventChain
{
    public static EventChain_BungleFactory instance;
    private GameObject mineDoorClosed;
    private GameObject mineDoorOpened;

    public enum EventState { none, meetMarcot, metMarcot, machinesTriggered}

    public override void InitializeEventChain(bool firstTime)
    {
        instance = this;

        // Clears the four factory NPCs' schedules on every initialization so they do not follow
        // any routine.
        NPCName[] factory_tenMinuteNPCs = new NPCName[4] { NPCName.bungleFactory_pouchmeal, NPCName.bungleFactory_aezbou, NPCName.bungleFactory_puffelle, NPCName.bungleFactory_marcot };
        for (int i = 0; i < factory_tenMinuteNPCs.Length; i++)
        {
            NPCStatus.Get(factory_tenMinuteNPCs[i]).currentSchedule = null;
        }
    }


    /// <summary>
    /// Only the factory's door to the Bungle HQ is ever locked, and it stays locked until all
    /// machines have been triggered.
    /// </summary>
    internal static bool DoorIsLocked(SceneTag leadsToScene)
    {
        if(ServiceSingleton<GameManager>.I().currentScene == SceneTag.bungleFactory)
        {
            if(leadsToScene == SceneTag.bungleHQ)
            {
                if (GetES() == EventState.machinesTriggered)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
        return false;
    }

    private void UpdateMineCartDoor()
    {
        // The open barrier shows from metMarcot onward, and the closed one shows before that.
        bool flipped = GetES() >= EventState.metMarcot;
        // The barriers are found by name once and then cached; if either object is missing from
        // the scene, the SetActive calls below throw.
        if (mineDoorClosed == null)
        {
            mineDoorClosed = GameObject.Find("barrier_door_closed");
        }
        if (mineDoorOpened == null)
        {
            mineDoorOpened = GameObject.Find("barrier_door_opened");
        }
        mineDoorClosed.SetActive(!flipped);
        mineDoorOpened.SetActive(flipped);
    }


    public override DialogueGroup OverrideDialogue_Instance(NPCName whom)
    {
        switch (whom)
        {
            case NPCName.bungleFactory_aezbou:
                return ET().NonDefaultDialogue("aezboo_dg");
            case NPCName.bungleFactory_marcot:
                return ET().NonDefaultDialogue("marcot_dg");
            case NPCName.bungleFactory_puffelle:
                return ET().NonDefaultDialogue("puffelle_dg");
            case NPCName.bungleFactory_pouchmeal:
                return ET().NonDefaultDialogue("pouchmeal_dg");
            default:
                break;
        }
        // Returning null leaves every other NPC on their normal dialogue.
        return null;
    }

    static LightingSystem mLighting;
    /// <summary>
    /// Finds the scene's lighting system on first use and again whenever the cached one has been
    /// destroyed.
    /// </summary>
    static LightingSystem Lighting
    {
        get
        {
            if (mLighting == null)
            {
                mLighting = FindObjectOfType<LightingSystem>();
            }
            return mLighting;
        }
    }
    private void ChangeLighting()
    {
        try
        {
            // Exceptions from refetching the lighting are logged and swallowed so a missing
            // lighting system does not stop the caller.
            Lighting.FetchAppropriateLightingSettings(false);
        }
        catch (System.Exception e)
        {
            DebugGUI.OobletsException("post-battle-nullwhere 1", e, false, false, "");
        }
    }

    public static EventTemplate ET()
    {
        return EventLibrary.Get().factoryEvent;
    }

    public void AllMachinesTriggered()
    {
        SetES(EventState.machinesTriggered);
    }

    public void Update()
    {
        if (ServiceSingleton<GameManager>.I().currentState != GameManager.GameState.normal)
        {
            return;
        }

        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.bungleFactory)
        {
            switch (GetES())
            {
                // Entering the factory in none immediately arms the chain.
                case EventState.none:
                    SetES(EventState.meetMarcot);
                    break;
                case EventState.meetMarcot:
                    if (Trigger("marcotArea", ET().triggerList))
                    {
                        NewCutsceneSystem.StaticGO(ET().Cutscene("marcot_cs"));
                        // The player is moved to the trigger's exit just before the cutscene ends,
                        // so they are not standing in the trigger when control returns.
                        NewCutsceneSystem.instance.endAction_beforeCutsceneEnd += () =>
                        Player.instance.Teleport(ET().triggerList.Get("marcotArea").appropriateExit, Player.instance.transform.rotation);
                        // Setting metMarcot opens the mine-cart door before the distraction quest
                        // starts.
                        SetES(EventState.metMarcot);
                        ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.nobody, ET().QuestTemplate("factory_distraction"), true);
                        break;
                    }
                    break;
                case EventState.metMarcot:
                    // Keeps the quest's first step in step with the number of machines completed
                    // in this scene.
                    QuestTick();

                    TriggerIfNot(false, "marcotArea", NPCName.bungleFactory_marcot, ET().triggerList);
                    break;
                default:
                    break;
            }
        }
    }

    

    internal static void RefreshChaos()
    {
        // Shows the chaos props under the toggle child whenever the machines count as flipped,
        // then reapplies the lighting; the static call relies on the instance being set.
        GameObject.Find("chaosItems").transform.Find("toggle").gameObject.SetActive(EventChain_BungleFactory.MachinesFlipped());
        instance.ChangeLighting();
    }


    bool havokSoundPlaying;
    private void PlayHavokSound()
    {
        // The flag keeps the warning sequence from restarting while the player stays in the
        // factory; leaving resets it.
        if (!havokSoundPlaying && GetES() == EventState.machinesTriggered)
        {
            ServiceSingleton<AudioManager>.I().PlaySequence(EventLibrary.Get().factory_warningSound);
            havokSoundPlaying = true;
        }
    }

    public override void AnySceneLoaded(SceneTag s)
    {
        // The base handling runs first, then the factory props are synced to the stored state.
        base.AnySceneLoaded(s);
        if (s == SceneTag.bungleFactory)
        {
            UpdateMineCartDoor();
            RefreshChaos();
            PlayHavokSound();
        }
        else
        {
            havokSoundPlaying = false;
        }
    }
    internal static int IsHavoc()
    {
        // Maps the number of completed machines to a havoc level: 0 gives -1, 1 or 2 gives 1, 3
        // gives 2, and any other count gives -1.
        switch (FactoryMachineInteraction.NumberCompletedInThisScene())
        {
            case 0:
                return -1;
            case 1:
            case 2: return 1;
            case 3: return 2;
            default:
                return -1;
        }
    }

    private QuestData GetQuestDataDistraction()
    {
        return EventLibrary.Get().factoryEvent.QuestTemplate("factory_distraction").questData;
    }

    private QuestStatus GetQuestDistraction()
    {
        QuestStatus qs = null;
        // Any exception during the lookup is treated the same as the quest not being active.
        try
        {
            qs = ManagerSingleton<QuestManager>.I().GetQuestByData(GetQuestDataDistraction());
        } catch { qs = null; }
        return qs;
    }

    private void QuestTick()
    {
        QuestStatus qs = GetQuestDistraction();
        if (qs == null)
        {
            return;
        }

        // The count is written only while the first step is still the current one, so a finished
        // step is not overwritten.
        if (qs.IndexOfFirstIncompleteSubQuest() == 0)
        {
            qs.SetManualNum(0, FactoryMachineInteraction.NumberCompletedInThisScene());
        }
    }

    public override bool DisallowDialogue_Instance(NPCName whom)
    {
        switch (whom)
        {
            // Marcot can never be talked to directly; the other three workers stop talking once
            // the machines are triggered.
            case NPCName.bungleFactory_marcot:
                return true;
            case NPCName.bungleFactory_aezbou:
            case NPCName.bungleFactory_pouchmeal:
            case NPCName.bungleFactory_puffelle:
                return GetES() >= EventState.machinesTriggered;
            default:
                break;
        }
        return false;
    }

    public override bool QuickNoWalkDialogue_Instance(NPCName whom)
    {
        switch (whom)
        {
            case NPCName.bungleFactory_aezbou:
            case NPCName.bungleFactory_pouchmeal:
            case NPCName.bungleFactory_puffelle:
                return true;
            default:
                break;
        }
        return false;
    }

    private void SetES(EventState es)
    {
        // Unlike the other chains, this setter has no equality check, so the side effects run on
        // every call.
        ManagerSingleton<QuestManager>.I().bungleFactory_state = es;
        switch (es)
        {
            case EventState.metMarcot:
                UpdateMineCartDoor();
                break;
            case EventState.machinesTriggered:
                // The count is synced one last time before the quest is completed, so the step
                // shows the final number.
                QuestTick();
                ManagerSingleton<QuestManager>.I().CompleteQuest(GetQuestDataDistraction());
                PlayHavokSound();
                break;
            default:
                break;
        }
    }

    public static EventState GetES()
    {
        return ManagerSingleton<QuestManager>.I().bungleFactory_state;
    }

    public static DaySchedule[] GetLighting(SceneTag sceneTag)
    {
        if (sceneTag == SceneTag.bungleFactory)
        {
            if (MachinesFlipped())
            {
                // While the machines are flipped, all three lighting slots use the dark lighting;
                // null leaves the scene on its normal lighting.
                return new DaySchedule[] { EventLibrary.Get().gamerLighting_dark, EventLibrary.Get().gamerLighting_dark, EventLibrary.Get().gamerLighting_dark };
            }
            return null;
        }
        return null;
    }


    Timer mHavokLightTimer = new Timer();
    public override void ModifyLighting(LightingSettings lightingSetting)
    {
        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() != SceneTag.bungleFactory)
        {
            return;
        }

        LightingSettings light = EventLibrary.Get().factory_havokLighting;
        
        // Pulses only after all machines are triggered. The timer restarts each time it finishes,
        // giving a 1.5-second loop, and the curve maps its progress to a blend weight.
        if (GetES() == EventState.machinesTriggered)
        {
            mHavokLightTimer.OnTick();

            if (mHavokLightTimer.IsFinished(false))
            {
                mHavokLightTimer.StartTimer(1.5f, false);
            }
            float lerp = EventLibrary.Get().factory_lightCurve.Evaluate(mHavokLightTimer.GetCompletePercent());


            // Blends the current settings toward the havoc lighting in place, using the curve
            // value as the weight.
            DaySchedule.DayChunk.LerpedLighting(lightingSetting, lightingSetting, light, lerp, Lighting.runTimeRamp);
        }
    }

    public IEnumerator ReloadNPCs()
    {
        NPCName[] variableFarmNPCs = new NPCName[4] { NPCName.bungleFactory_aezbou, NPCName.bungleFactory_marcot, NPCName.bungleFactory_puffelle, NPCName.bungleFactory_pouchmeal };
        // Runs the reload on the WorldManager so it continues regardless of this object, and waits
        // until it finishes.
        yield return ManagerSingleton<WorldManager>.I().StartCoroutine(ManagerSingleton<WorldManager>.I().ReloadNPCs_Sequence(variableFarmNPCs));
    }

    internal static bool MachinesFlipped()
    {
        if(ServiceSingleton<GameManager>.I().currentScene != SceneTag.bungleFactory)
        {
            return false;
        }
        // Three completed machines flip the factory even before the state is set; otherwise only
        // the machinesTriggered state does.
        if (IsHavoc() == 2)
        {
            return true;
        }
        else
        {
            if(GetES() >= EventState.machinesTriggered)
            {
                return true;
            }
        }
        return false;
    }
}
