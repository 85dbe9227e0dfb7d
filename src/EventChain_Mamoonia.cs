/*
 * Runs a staged story event as a state machine. Its current stage is stored in QuestManager's
 * mamoonia_state rather than on this component. Update polls each frame in normal game state and
 * dispatches by the current scene. The inherited scene-load, balloon-exit, dialogue and battle
 * hooks move the stage forward, start and complete quests, and play cutscenes. Several steps are
 * deferred by adding a method to the cutscene system's endAction_beforeFade, so they run as that
 * cutscene ends. Keycap progress is counted from which opponent events have occurred, and keycap
 * hats are removed from the opponents' ooblets.
 */
using System.Collections;
using UnityEngine;
using TownProjects;
using Prime31.ZestKit;
using static UnityEngine.Debug;

public class EventChain_Mamoonia : WorldEventChain
{
    /// <summary>
    /// Set to the latest initialized chain in InitializeEventChain.
    /// </summary>
    public static EventChain_Mamoonia instance;

    public const NPCName beanjuiceNPC = NPCName.mamoonia_ottomatt;

    /// <summary>
    /// IsAlmostFinished compares stages with &gt;=, so member order matters: reordering or
    /// inserting members changes which stages count as nearly done.
    /// </summary>
    public enum EventState
    {
        balloonLand = 0,
        justArrived,//spawned from balloon

        goCollect,//downmark has quest, nearby keycaps can be fought

        finishedCollect,//take the quest back

        inTower_cutscene,//cutscene
        inTower_afterCutscene,//set up in the tower

        nearlyDone,//pulled the lever

        tinstleCutscene,//cutscene
        runToBadgetownTower,//what the event is called when it opens the quest
        insideBadgetownTower,//inside badgetown tower

        done
    }

    //events

    public const string eventA = "mamoonia_opponentA";
    public const string eventB = "mamoonia_opponentB";
    public const string eventC = "mamoonia_opponentC";
    /// <summary>
    /// Counts as three keycaps in CalculateNumberFetched, and its occurrence alone ends the collect
    /// stage.
    /// </summary>
    public const string kropredyBeat = "mamoonia_opponentD";

    /// <summary>
    /// Cached on first successful lookup and stays null until the quest exists.
    /// </summary>
    private QuestStatus fetchQuest;

    public static EventState GetES()
    {
        return QuestManager.I().mamoonia_state;
    }

    /// <summary>
    /// On a first start the default state is loaded from the event library; later starts only
    /// reassign instance.
    /// </summary>
    public override void InitializeEventChain(bool firstTime)
    {
        instance = this;
        if (firstTime)
        {
            LoadDefaultState(EventLibrary.Get().mamoonia);
        }
        
    }

    /// <summary>
    /// Adds one per opponent event A, B and C and three for kropredyBeat, for a maximum of 6. For
    /// example, A, C and kropredyBeat occurred gives 1+1+3 = 5. It also writes the total into
    /// counter 0 of the fetch quest, so every call updates the quest display as a side effect.
    /// </summary>
    private int CalculateNumberFetched()
    {
        if(fetchQuest == null)
            fetchQuest = QuestManager.I().GetQuestByData(QuestLibrary.Get().mamoonia_fetchKeycaps.questData);
        // With no quest found, nothing is written and the count is 6 once the chain is done,
        // otherwise 0.
        if (fetchQuest == null)
        {
            //if we're done but havent found the quest yet, count them all as given
            if(GetES()==EventState.done)            return 6;
            else            return 0;
        }
        int numTriggered = 0;
        if (Occured(eventA))
        {
            numTriggered += 1;
        }
        if (Occured(eventB))
        {
            numTriggered += 1;
        }
        if (Occured(eventC))
        {
            numTriggered += 1;
        }
        if (Occured(kropredyBeat))
        {
            numTriggered += 3;
        }
        fetchQuest.SetManualNum(0, numTriggered);
        return numTriggered;
    }

    private void SceneUpdate_Badgetown()
    {
        // The navigation entry is ended in every other stage, so it disappears as soon as the
        // stage moves on.
        if (GetES() == EventState.runToBadgetownTower)
        {
            NavIf("mamoonia_badgetownTower", SceneTag.newBadgetown_whitebox, SceneTag.badgetownTowerRoom, "");
        }
        else
        {
            NavigationMagic.End("mamoonia_badgetownTower");
        }
    }

    /// <summary>
    /// Downmark's dialogue is blocked while the player is expected to walk into the outsideTower
    /// trigger, which plays the matching cutscene.
    /// </summary>
    public override bool DisallowDialogue_Instance(NPCName whom)
    {
        if(whom == NPCName.mamoonia_downmark)
        {
            if(GetES() == EventState.justArrived || GetES()==EventState.finishedCollect)
            {
                return true;
            }
        }
        return base.DisallowDialogue_Instance(whom);
    }
    
    private void SceneUpdate_Mamoonia()
    {
        
        // These blocks run in sequence within one call, so a stage set by one block is seen by the
        // blocks below it in the same frame.
        if (GetES()==EventState.balloonLand && Trigger("outsideTower", TL()))
        {
            SetES(EventState.justArrived);
        }

        if (GetES() == EventState.justArrived && Trigger("outsideTower", TL()))
        {
            NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().meetDownmark);
            QuestManager.I().InitiateQuest(NPCName.mamoonia_downmark, QuestLibrary.Get().mamoonia_fetchKeycaps, true);

            SetES(EventState.goCollect);
        }
        if(GetES()==EventState.goCollect)
        {
            // Recomputed every frame in this stage so the quest counter follows the opponent
            // events.
            CalculateNumberFetched();
            //boss fights
            TriggerIfNot(eventA, "triggerA", NPCName.mamoonia_bryter, TL());
            TriggerIfNot(eventB, "triggerB", NPCName.mamoonia_pubrock, TL());
            TriggerIfNot(eventC, "triggerC", NPCName.mamoonia_ottomatt, TL());
            TriggerIfNot(kropredyBeat, "triggerD", NPCName.mamoonia_kropredy, TL());

            // Only Kropredy's event is checked here, so beating the other three is not required to
            // finish collecting.
            if (Occured(kropredyBeat))
            {
                SetES(EventState.finishedCollect);
                QuestManager.I().CompleteQuest(QuestLibrary.Get().mamoonia_fetchKeycaps.questData);
                QuestManager.I().InitiateQuest(NPCName.nobody, QuestLibrary.Get().mamoonia_returnKeycaps, true);
                
            }
        }

        if(GetES()==EventState.finishedCollect && Trigger("outsideTower", TL()))
        {
            NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().mamoonia_doneA);
            // The stage is set to inTower_cutscene below, so that when GoInTower loads the tower
            // room, AnySceneLoaded plays the next cutscene.
            NewCutsceneSystem.instance.endAction_beforeFade += GoInTower;

            QuestManager.I().CompleteQuest(QuestLibrary.Get().mamoonia_returnKeycaps.questData);
            SetES(EventState.inTower_cutscene);
        }
    }

    private void Update()
    {
        // Nothing advances during cutscenes or other non-normal states.
        if(!GameManager.I().InNormalState())
            return;
        if (GameManager.I().WhatSceneAreWeIn() == SceneTag.newBadgetown_whitebox)
        {
            SceneUpdate_Badgetown();
        }
        if (GameManager.I().WhatSceneAreWeIn() == SceneTag.mamoonia_towerRoom)
        {
            if (GetES() == EventState.inTower_afterCutscene)
            {
                // This trigger is looked up in the town project trigger list, not in TL().
                if(Trigger("towerTrigger", EventLibrary.Get().townProject_triggers))
                    DialogueHandler.I().JustSpeak(NPCName.playersOwnThoughts, UnlockLibrary.Get().oobnet_dontLeave, DialogueHandler.ZoomType.none,
                     DialogueHandler.TravelMode.playerStay);
            }
        }
        if (GameManager.I().WhatSceneAreWeIn() == SceneTag.mamoonia)
        {
            SceneUpdate_Mamoonia();
        }
    }

    

    public void GoInTower()
    {
        // The override must follow this assignment, because OverrideSceneTransitionForCutscene
        // edits GameManager's current sceneTransition and would otherwise be replaced.
        GameManager.I().sceneTransition = new SceneTransition(SceneTag.mamoonia_towerRoom, 1.0f, 1.0f,
                    SceneTransition.TravelMode.simplestWalk);
        OverrideSceneTransitionForCutscene();
        GameManager.I().BeginLoadScene();
    }


    //dialogue stuff
    public override void SceneBeganLoad(SceneTag s)
    {
        // Any load of the tower room during the last three stages uses the cutscene-style
        // transition.
        if(s == SceneTag.badgetownTowerRoom)
        {
            if(GetES() == EventState.runToBadgetownTower || GetES()==EventState.tinstleCutscene || GetES() == EventState.insideBadgetownTower)
            {
                OverrideSceneTransitionForCutscene();
            }
        }
    }



    /// <summary>
    /// Gives dialogue entry 0 while collecting and entry 1 from inTower_afterCutscene onward. Other
    /// stages and other NPCs return null.
    /// </summary>
    public override DialogueGroup OverrideDialogue_Instance(NPCName whom)
    {
        if (whom == NPCName.mamoonia_downmark)
        {
            switch (GetES())
            {
                case EventState.goCollect:
                    return EventLibrary.Get().mamoonia.nonDefaultDialogues[0];
                case EventState.inTower_afterCutscene:
                case EventState.nearlyDone:
                case EventState.tinstleCutscene:
                case EventState.runToBadgetownTower:
                case EventState.insideBadgetownTower:
                case EventState.done:
                    return EventLibrary.Get().mamoonia.nonDefaultDialogues[1];
            }
        }
        return null;
    }

    public override void AnySceneLoaded(SceneTag s)
    {
        if(s == SceneTag.mamoonia_towerRoom)
        {
            if (GetES() == EventState.inTower_cutscene)
            {
                NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().mamoonia_doneB);
                QuestManager.I().InitiateQuest(NPCName.nobody, QuestLibrary.Get().mamoonia_turnLever, true);

                SetES(EventState.inTower_afterCutscene);
            }
        }
        if (s == SceneTag.badgetownTowerRoom)
        {
            // Entering in any of these stages moves to insideBadgetownTower and plays the
            // cutscene, and AllDone runs when that cutscene ends.
            if (GetES() == EventState.runToBadgetownTower || GetES() == EventState.tinstleCutscene || GetES() == EventState.insideBadgetownTower)
            {
                SetES(EventState.insideBadgetownTower);
                NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().mamoonia_insideBadgetownTower);
                NewCutsceneSystem.instance.endAction_beforeFade += AllDone;
            }
        }
        if (s == SceneTag.mamoonia)
        {
            // Once any keycap counts, Bryter's keycap hat is removed each time this scene loads.
            if (CalculateNumberFetched() > 0)
            {
                RemoveOobKeycap(NPCStatus.Get(NPCName.mamoonia_bryter));
            }
        }
    }

    /// <summary>
    /// Kropredy is given three follow ooblets and every other NPC one, and the fixed indexes rely
    /// on those counts. Only a worn hat accessory is removed; an ooblet with no hat is left alone.
    /// </summary>
    private void RemoveOobKeycap(NPCStatus npc)
    {
        if(npc!=null && npc.npcInScene != null && npc.npcInScene.instancedFollowBabies != null)
        {
            var list = new System.Collections.Generic.List<GameObject>();
            if(npc.npc == NPCName.mamoonia_kropredy)
            {
                list.Add(npc.npcInScene.instancedFollowBabies[0]);
                list.Add(npc.npcInScene.instancedFollowBabies[1]);
                list.Add(npc.npcInScene.instancedFollowBabies[2]);
            }
            else
            {
                list.Add(npc.npcInScene.instancedFollowBabies[0]);
            }

            for (int i = 0; i < list.Count; i++)
            {
                var oob = list[i].GetComponent<OobletController>();
                var hat = oob.stats.WornAccessoryOfType(OobletAccessory.AccessoryType.hat);
                if (hat != null)
                {
                    oob.stats.UnWearAccessory(hat, true);
                }
            }
        }
    }

    public override bool OverridePostBattleDialogue_Instance(NPCName whom, bool won)
    {
        // A loss leaves the hats in place; the base result is returned either way.
        if (won)
        {
            switch (whom)
            {
                case NPCName.mamoonia_bryter:
                case NPCName.mamoonia_pubrock:
                case NPCName.mamoonia_kropredy:
                    RemoveOobKeycap(NPCStatus.Get(whom));
                    //we don't do ottomatt because that would remove a half-chewed keycap
                    break;
            }
        }
            
        return base.OverridePostBattleDialogue_Instance(whom, won);
    }

    public override void DialogueEnded_Instance(NPCName withWhom)
    {
        if (withWhom == NPCName.mamoonia_ottomatt)
        {
            // Three or more keycaps must count before Ottomatt's keycap is taken.
            if (CalculateNumberFetched() >= 3)
                RemoveOobKeycap(NPCStatus.Get(withWhom));
        }
        base.DialogueEnded_Instance(withWhom);
    }

    /// <summary>
    /// Runs when the final cutscene ends: it closes the last quest, sets the final stage and marks
    /// the tower town project done.
    /// </summary>
    private void AllDone()
    {
        QuestManager.I().CompleteQuest(QuestLibrary.Get().mamoonia_badgetownTower.questData);
        SetES(EventState.done);
        TownProjectState.Get(TownProjectTag.mamooniaTower, true).BeDone();
    }

    /// <summary>
    /// Returns true only when a stage change and cutscene were started here; otherwise returns
    /// false.
    /// </summary>
    public override bool BalloonExit_Instance(SceneTag s)
    {
        if (s == SceneTag.mamoonia)
        {
            if (GetES() == EventState.balloonLand)
            {
                SetES(EventState.justArrived);
                LogEvent("tp_visitedMamoonia");
                NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().landingInMamoonia);
                return true;
            }
        }
        if (s == SceneTag.newBadgetown_whitebox)
        {
            if (GetES() == EventState.nearlyDone)
            {
                SetES(EventState.tinstleCutscene);
                NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().landingInBadgetown);
                NewCutsceneSystem.instance.endAction_beforeFade += RunToTower;
                return true;
            }
        }
        return false;
    }

    private void RunToTower()
    {
        SetES(EventState.runToBadgetownTower);
        QuestManager.I().InitiateQuest(NPCName.nobody, QuestLibrary.Get().mamoonia_badgetownTower, true);
    }


    public void LeverPulled()
    {
        // Ignored in any other stage, so repeat pulls do nothing once the stage has moved on.
        if(GetES() == EventState.inTower_afterCutscene)
        {
            QuestManager.I().CompleteQuest(QuestLibrary.Get().mamoonia_turnLever.questData);
            StartCoroutine(PullLever_R());
        }    
    }

    /// <summary>
    /// Timeline: snap the handle to -50, wait 1s, play the pull clip, wait 1s, then swing to 50
    /// over 0.3s. At 0.2s into the swing the stage becomes nearlyDone, and 3s after that the
    /// closing cutscene plays, about 5.2s in all.
    /// </summary>
    private IEnumerator PullLever_R()
    {
        GameManager.I().TransitionState(GameManager.GameState.cutscene, 0f);
        var lever = FindObjectOfType<OobnetLever>();
        lever.handle.localEulerAngles = new Vector3(-50, 0, 0);
        CameraLerp.InstantSwitch(lever.transform, "lookAtLever");
        Player.instance.Teleport(lever.transform.Find("playerHook"));
        yield return new WaitForSeconds(1.0f);
        Player.instance.PA().PlayClip("leverPull", 1f);
        yield return new WaitForSeconds(1.0f);
        lever.handle.ZKlocalEulersTo(new Vector3(50, 0, 0), 0.3f).setEaseType(Prime31.ZestKit.EaseType.QuadIn).start();
        yield return new WaitForSeconds(0.2f);
        SetES(EventState.nearlyDone);
        yield return new WaitForSeconds(3.0f);
        NewCutsceneSystem.StaticGO(CutsceneLibrary.Get().mamoonia_doneC);
    }

    /// <summary>
    /// Edits the transition already held by GameManager, so it must run after that transition is
    /// assigned.
    /// </summary>
    void OverrideSceneTransitionForCutscene()
    {
        GameManager.I().sceneTransition.enterNormalMode = false;
        GameManager.I().sceneTransition._fifoTime = 1.0f;
        GameManager.I().sceneTransition._modeOfTravel = SceneTransition.TravelMode.simplestWalk;
        GameManager.I().sceneTransition.fadeMode = FadeInFadeOut.fademode.alpha;
    }

    TriggerList TL() { return EventLibrary.Get().mamoonia_triggers; }

    /// <summary>
    /// Setting the current stage again does nothing.
    /// </summary>
    public void SetES(EventState state)
    {
        if (QuestManager.I().mamoonia_state == state)
            return;
        QuestManager.I().mamoonia_state = state;
    }

    /// <summary>
    /// True for nearlyDone, tinstleCutscene, runToBadgetownTower and insideBadgetownTower while the
    /// tower project is not yet done. The done stage is excluded.
    /// </summary>
    public override bool IsAlmostFinished()
    {
        return GetES()>=EventState.nearlyDone && GetES()!=EventState.done && !TownProjectState.Get(TownProjectTag.mamooniaTower, true).IsDone();
    }
}
