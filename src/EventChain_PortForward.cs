/*
 * Runs the port-forward quest chain as a single EventState kept in
 * QuestManager.portforward2_state. Each frame, when GameManager's state is 0, Update checks the
 * triggers for the current scene. A matching trigger plays a cutscene and advances the state, and
 * some cutscenes advance it again through end-of-cutscene callbacks such as MeetBrubuh, RunToTower
 * and AllDone. The overrides and static helpers read the same state to choose dialogue, whether
 * NPCs can be interacted with, tower lighting and schedule conditions. Because they compare states
 * with <, <= and >=, the order of the enum members is part of the logic.
 */
using System.Collections;
using Minigames;
using Prime31.ZestKit;
using UnityEngine;

#pragma warning disable CS0162

public class EventChain_PortForward : WorldEventChain
{
    /// <summary>
    /// Member order is significant: GetLighting, ScheduleCondition_*, IsAlmostFinished and the
    /// gamerkid5 checks compare states by position, so inserting or reordering members shifts all
    /// those thresholds.
    /// </summary>
    public enum EventState
    {
        none,
        arrive,

        meetJatsam,
        meetBrubuh,
        metBrubuh,

        playGames,

        turnOn,
        turnedOn,

        tinstleCutscene,
        runToBadgetownTower,

        insideBadgetownTower,
        done
    }

    
    
    
    public static EventChain_PortForward instance;
    public const string bloppunCutscene = "bloppunCutscene";
    /// <summary>
    /// Clears the current schedule of every listed NPC on each initialization. It sets the state to
    /// arrive only on the first run or while the stored state is still none, so on later loads the
    /// saved progress is kept.
    /// </summary>
    public override void  InitializeEventChain(bool firstTime)
    {
        instance = this;

        instance = this;
        
        NPCName[] npcs = new[]
        {
            NPCName.portforward_bungleEmployee1,
            NPCName.portforward_bungleEmployee2,
            NPCName.xportforward_gamerkid1,
            NPCName.xportforward_gamerkid2,
            NPCName.xportforward_gamerkid3,
            NPCName.xportforward_gamerkid4,
            NPCName.xportforward_gamerkid5,
            NPCName.portforward_jatsam,
            NPCName.portforward_bardge,
            NPCName.portforward_futhum,
            NPCName.portforward_cabbudge,
            NPCName.bloppun,
            NPCName.laminarya,
        };

        foreach (var npc in npcs)
        {
            NPCStatus.Get(npc).currentSchedule = null;
        }

        if (firstTime || GetES() == EventState.none)
        {
            SetES(EventState.arrive);
        }
        

    }

    
    public override void AnySceneLoaded(SceneTag s)
    {
        
            
        if (s == SceneTag.badgetownTowerRoom) //if this is resume must be in the tower
        {
            // Accepting any of these three states means entering the tower room still plays the
            // inside-tower cutscene, even if the chain was interrupted before RunToTower or
            // AllDone ran. The state is set to insideBadgetownTower first, so a repeat entry takes
            // the same path.
            if (GetES() == EventState.runToBadgetownTower || GetES() == EventState.tinstleCutscene || GetES() == EventState.insideBadgetownTower)
            {
                SetES(EventState.insideBadgetownTower);
                NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().portforward_insideBadgetownTower);
                
                // AllDone runs when this cutscene ends, before its fade.
                NewCutsceneSystem.instance.endAction_beforeFade += AllDone;
            }
        }
        
    }

    /// <summary>
    /// Marks the tower town project done and moves the state to done before touching the quest. If
    /// the quest lookup by data returns null, it looks the quest up by its instanced name instead.
    /// A failure in CompleteQuest is only logged, so the chain still counts as finished.
    /// </summary>
    void AllDone()
    {
        TownProjectState.Get(TownProjects.TownProjectTag.portforwardTower, true).BeDone();
        SetES(EventState.done);
        var questStatus = ManagerSingleton<QuestManager>.I().GetQuestByData(EventLibrary.Get().portforward_badgetownTower.questData);
        if (questStatus == null)
        {
            questStatus = ManagerSingleton<QuestManager>.I().FindInstancedQuestByName("portforward_btTower");
        }

        try
        {
            ManagerSingleton<QuestManager>.I().CompleteQuest(questStatus);
        }
        catch
        {
            Debug.LogError("Error completing portforward quest data");
        }
    }
    

    /// <summary>
    /// Uses the same three-state check as AnySceneLoaded, so the transition is overridden exactly
    /// when the tower cutscene is about to play on load.
    /// </summary>
    public override void SceneBeganLoad(SceneTag s)
    {
        
        if (s == SceneTag.badgetownTowerRoom) //if this is resume must be in the tower
        {
            if (GetES() == EventState.runToBadgetownTower || GetES() == EventState.tinstleCutscene || GetES() == EventState.insideBadgetownTower)
            {
                ServiceSingleton<GameManager>.I().sceneTransition.OverrideTransitionForCutscene();
               
            }
        }
       
    }

    /// <summary>
    /// Ignored in every state except turnOn.
    /// </summary>
    public void LeverPulled()
    {
        if (GetES() == EventState.turnOn)
        {
            StartCoroutine(PullLever_R());
        }
    }

    /// <summary>
    /// Timeline from the call: at 0 s the handle is set to -50°, the camera switches and the player
    /// is moved to the lever's playerHook; at 1 s the pull animation starts; at 2 s the handle
    /// tweens to 50° over 0.3 s; at 2.2 s the state becomes turnedOn and lighting is refreshed; at
    /// about 5.2 s normal play and the default camera return.
    /// </summary>
    IEnumerator PullLever_R()
    {
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene, 0.0f);
        
        var lever =  FindObjectOfType<OobnetLever>();
        lever.handle.localEulerAngles = new Vector3(-50, 0,0);
        CameraLerp.InstantSwitch(lever.transform, "lookAtLever");
        Player.instance.Teleport(lever.transform.Find("playerHook"));
        
        yield return new WaitForSeconds(1f);
        Player.instance.PA().PlayClip("leverPull", 1.0f);
        
        yield return new WaitForSeconds(1);
        lever.handle.ZKlocalEulersTo(new Vector3(50, 0,0), 0.3f).setEaseType(EaseType.QuadIn).start();

        yield return new WaitForSeconds(0.2f);
        // SetES runs before ChangeLighting so that any lighting lookup through GetLighting already
        // sees turnedOn and picks the light schedule.
        SetES(EventState.turnedOn);
        ChangeLighting();
        
        yield return new WaitForSeconds(3);
        
        
        ServiceSingleton<GameManager>.I().GoToNormalState();
        CameraLerp.InstantDefault();
    }

    /// <summary>
    /// FindObjectOfType returns null when no LightingSystem exists, and the call then throws.
    /// Catching it here means the exception is logged instead of aborting the lever coroutine.
    /// </summary>
    void ChangeLighting()
    {
        try
        {
            FindObjectOfType<LightingSystem>().FetchAppropriateLightingSettings();
        }
        catch (System.Exception e)
        {
            DebugGUI.OobletsException("post-battle-nullwhere 1", e);
        }
    }

   

    /// <summary>
    /// Claims the balloon exit, returning true, only when landing in Badgetown while the state is
    /// turnedOn. It then plays the landing cutscene, starts the tower quest and leaves the
    /// runToBadgetownTower step to the cutscene's end callback. In every other case it returns
    /// false.
    /// </summary>
    public override bool BalloonExit_Instance(SceneTag s)
    {
        if (s == SceneTag.newBadgetown_whitebox && GetES() == EventState.turnedOn)
        {
            SetES(EventState.tinstleCutscene);
            NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().landingInBadgetown_portforward);
                
            NewCutsceneSystem.instance.endAction_beforeFade += RunToTower;
            ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.nobody, EventLibrary.Get().portforward_badgetownTower);
            return true;
        }
        return false;
    }

    void RunToTower()
    {
        SetES(EventState.runToBadgetownTower);
    }
    /// <summary>
    /// Navigation keyed portforward_badgetownTower runs only while in runToBadgetownTower. In any
    /// other state End is called every frame to make sure that key is stopped.
    /// </summary>
    void SceneUpdate_Badgetown()
    {
        if (GetES() == EventState.runToBadgetownTower)
        {
            NavIf("portforward_badgetownTower", SceneTag.newBadgetown_whitebox, SceneTag.badgetownTowerRoom);
           
        }
        else
        {
            NavigationMagic.End("portforward_badgetownTower");
        }
    }

    void MeetBrubuh()
    {
        SetES(EventState.meetBrubuh);
    }

    /// <summary>
    /// Per-scene checks run only while GameManager's current state equals 0. Scenes not listed in
    /// the switch do nothing.
    /// </summary>
    void Update()
    {
        if (ServiceSingleton<GameManager>.I().currentState != 0)
        {
            return;
        }

        
        switch (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn()) 
        {
            case SceneTag.portForward:
                SceneUpdate_PortForward();
                break;
            case SceneTag.portforwardTowerRoom:
                
                SceneUpdate_Tower();
                break;
            case SceneTag.newBadgetown_whitebox:
                
                SceneUpdate_Badgetown();
                break;
            
        }
    }

    /// <summary>
    /// In turnOn, hitting towerTrigger plays the player's own "don't leave" thought. The trigger
    /// comes from the town-project trigger list, not from TL().
    /// </summary>
    void SceneUpdate_Tower()
    {
        
        if (GetES() == EventState.turnOn)
        {
            if (Trigger("towerTrigger", EventLibrary.Get().townProject_triggers))
            {
                DialogueHandler.I().JustSpeak(NPCName.playersOwnThoughts, UnlockLibrary.Get().oobnet_dontLeave);
            }
        }
        
        
    }

    TriggerList TL()
    {
        return EventLibrary.Get().portforward_triggers;
    }

    /// <summary>
    /// States advance in this order: arrive → meetJatsam, with MeetBrubuh after the cutscene's fade
    /// → meetBrubuh → metBrubuh, which immediately becomes playGames → turnOn. Each branch returns
    /// after starting a cutscene, so at most one of the first two fires per frame.
    /// </summary>
    void SceneUpdate_PortForward()
    {
        
        
        if (GetES() == EventState.meetBrubuh)
        {
            if (Trigger("brubuh", TL()))
            {
                NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().meetBrubuh);
                // ESChanged turns metBrubuh straight into playGames, so the stored state never
                // stays at metBrubuh.
                SetES(EventState.metBrubuh);
                return;
            }
        }
        
        if (GetES() == EventState.arrive)
        {
            if (Trigger("jatsam", TL()))
            {
                SetES(EventState.meetJatsam);
                NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().meetJatsam);

                NewCutsceneSystem.instance.endAction_afterFade += MeetBrubuh;
                return;
            }

        }
        
        

        // Counted on every frame in this scene, whatever the state.
        int highScores = GetNumberOfHighScores();
        
         if (GetES() == EventState.playGames)
        {
           
            if (Trigger("brubuh2", TL()))
            {
                
                // Example: 4 player scores plays the "some" cutscene and leaves the state at
                // playGames, while 6 plays the "all" cutscene and moves to turnOn. A count outside
                // 0–6 matches no case and nothing plays.
                switch (highScores)
                {
                    case 0:
                        NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().brubuh_noHighscores);
                        break;
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                        NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().brubuh_someHighscores);
                        break;
                    case 6:
                        NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().brubuh_allHighscores);
                        SetES(EventState.turnOn);
                        break;
                }
            }
            
        }
        
        
        
    }

    /// <summary>
    /// Counts only non-null entries flagged isPlayerScore and returns 0 for a null array. For
    /// example, [player, other, null, player] gives 2.
    /// </summary>
    int GetNumberOfHighScores()
    {
        int count = 0;
        var highScores = UI_PortforwardHighScoreBoard.GetAllHighScores();
        if (highScores == null)
        {
            return 0;
        }

        for (int i = 0; i < highScores.Length; i++)
        {
            if (highScores[i] != null && highScores[i].isPlayerScore)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Returns true only for the two employees and bloppun. Every other NPC gets false.
    /// </summary>
    public override bool QuickNoWalkDialogue_Instance(NPCName whom)
    {
        switch (whom)
        {
            case NPCName.portforward_bungleEmployee1:
            case NPCName.portforward_bungleEmployee2:
            case NPCName.bloppun:
                return true;
            
        }

        return false;
    }

    

    /// <summary>
    /// On the first talk with bloppun it plays meetBloppun, logs the bloppunCutscene quest event
    /// and returns true. Once Occured reports that event, it returns false. Other NPCs fall through
    /// to the base class.
    /// </summary>
    public override bool OverrideTalkAction_Instance(NPCName whom)
    {
        if (whom == NPCName.bloppun)
        {
            

            if (Occured(bloppunCutscene))
            {
                return false;
            }
            else
            {
                NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().meetBloppun);
                ManagerSingleton<QuestManager>.I().LogCustomQuestEvent(bloppunCutscene);
                return true;
            }

            
        }

        return base.OverrideTalkAction_Instance(whom);
    }

    public override DialogueGroup OverrideDialogue_Instance(NPCName whom)
    {
        
        
        // Outside these five scenes no NPC gets override dialogue.
        SceneTag[] scenesThisAppliesTo = new[]
        {
            SceneTag.portForward, 
            SceneTag.bunglecorp,
            SceneTag.vampireBento,
            SceneTag.portforwardTowerRoom,
            SceneTag.portForwardSeedShop
        };
        
        bool inListedScene = false;
        foreach (var scene in scenesThisAppliesTo)
        {
            if (scene == ServiceSingleton<GameManager>.I().WhatSceneAreWeIn())
            {
                inListedScene = true;
            }
        }

        if (!inListedScene)
        {
            return null;
        }

        switch (whom)
        {
            
            
            case NPCName.laminarya:
                return ET().NonDefaultDialogue("laminaryaEvergreens");
            case NPCName.portforward_jatsam:
                return ET().NonDefaultDialogue("jatsamEvergreens");
            
            case NPCName.portforward_bardge:
                return ET().NonDefaultDialogue("bardgeEvergreens");
            
            case NPCName.portforward_futhum:
                return ET().NonDefaultDialogue("futhumEvergreens");
            
            case NPCName.nullwhere_boss:
                return ET().NonDefaultDialogue("pezboot_vampireBento");
            case NPCName.xportforward_gamerkid5:

                
                // Only from turnOn onward, which matches NPCCanBeInteractedWith_Instance. Before
                // that the case breaks and returns null.
                if (GetES() > EventState.playGames)
                {
                    return ET().NonDefaultDialogue("brubuhEvergreens");
                }

                break;
            case NPCName.howlingHowurb:
            case NPCName.eerieEhrid:
                
                return ET().NonDefaultDialogue("creepCultist_vampireBento");
            
            case NPCName.portforward_bungleEmployee1:
            case NPCName.portforward_bungleEmployee2:
                return ET().NonDefaultDialogue("bunglebeeEmployees");
            case NPCName.bloppun:

                return ET().NonDefaultDialogue("bloppunDialogue");
            
            case NPCName.portforward_cabbudge:

                // Picks dialogue by minigamesCheated: 0–1 gives the base line, 2–3 increase1, 4
                // increase2 and 5 increase3. Any other value, including 6 or more, gives the done
                // line.
                switch (ManagerSingleton<ArcadeMinigamesManager>.I().minigamesCheated)
                {
                    case 0:
                    case 1:
                        return ET().NonDefaultDialogue("cabbudgeDialogue");
                    case 2:
                    case 3:
                        return ET().NonDefaultDialogue("cabbudgeDialogue_increase1");
                    case 4:
                        return ET().NonDefaultDialogue("cabbudgeDialogue_increase2");
                        
                    case 5:
                        return ET().NonDefaultDialogue("cabbudgeDialogue_increase3");
                    default:
                        return ET().NonDefaultDialogue("cabbudgeDialogue_done");
                }

        }

        return null;
    }

    public EventTemplate ET()
    {
        return EventLibrary.Get().portforward;
    }
    /// <summary>
    /// Gamer kids 1–4 can never be interacted with. Jatsam is blocked only in arrive, and gamerkid5
    /// up to and including playGames. All other NPCs defer to the base class.
    /// </summary>
    public override bool NPCCanBeInteractedWith_Instance(NPCName whom)
    {
        switch (whom)
        {
            case NPCName.xportforward_gamerkid1:
            case NPCName.xportforward_gamerkid2:
            case NPCName.xportforward_gamerkid3:
            case NPCName.xportforward_gamerkid4:
                return false;
            case NPCName.portforward_jatsam:
                if (GetES() == EventState.arrive)
                {
                    return false;
                }

                return true;
            case NPCName.xportforward_gamerkid5:
                if (GetES() <= EventState.playGames)
                {
                    return false;
                }
                return true;
            
            
        }
        return base.NPCCanBeInteractedWith_Instance(whom);
    }

    void Go()
    {
        NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().meetJatsam);
    }
    


    /// <summary>
    /// Only the tower room is affected: it is dark before turnedOn and light from turnedOn onward.
    /// The same schedule fills all three slots of the returned array. Other scenes get null.
    /// </summary>
    internal static DaySchedule[] GetLighting(SceneTag sceneTag)
    {
        if (sceneTag == SceneTag.portforwardTowerRoom)
        {
            DaySchedule which = GetES() < EventState.turnedOn
                ? EventLibrary.Get().gamerLighting_dark
                : EventLibrary.Get().gamerLighting_light;

            return new[]
            {
                
                which,
                which, 
                which
                
            };
        }
        
        return null;
    }
    
    
    /// <summary>
    /// The state lives on QuestManager rather than on this component, so static callers can read it
    /// without an instance.
    /// </summary>
    public static EventState GetES()
    {
        return ManagerSingleton<QuestManager>.I().portforward2_state;
    }

    /// <summary>
    /// The store is skipped when the value is unchanged, but ESChanged runs on every call, so
    /// follow-up transitions also happen on a repeated set.
    /// </summary>
    public void SetES(EventState state)
    {
        
        if (ManagerSingleton<QuestManager>.I().portforward2_state != state)
        {
            ManagerSingleton<QuestManager>.I().portforward2_state = state;
        }

        ESChanged(state);
    }

    /// <summary>
    /// The recursion stops after one step because playGames triggers no further transition.
    /// </summary>
    void ESChanged(EventState state)
    {
        
        if (state == EventState.metBrubuh)
        {
            SetES(EventState.playGames);
        }
    }

    /// <summary>
    /// True for metBrubuh and every later state, done included.
    /// </summary>
    internal static bool ScheduleCondition_MetBrubuh()
    {
        return GetES() >= EventState.metBrubuh;
    }
    internal static bool ScheduleCondition_BeatAllGames()
    {
        return GetES() >= EventState.turnOn;
    }

    /// <summary>
    /// True from turnedOn up to, but not including, done, and only while the tower project is not
    /// yet done. For example, tinstleCutscene gives true and done gives false.
    /// </summary>
    public override bool IsAlmostFinished()
    {
        return GetES() >= EventState.turnedOn && GetES() != EventState.done && !TownProjectState.Get(TownProjects.TownProjectTag.portforwardTower, true).IsDone();
    }
}
