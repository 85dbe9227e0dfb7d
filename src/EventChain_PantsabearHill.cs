/*
 * Runs a story chain that spans the hill, its tower room and Badgetown, keyed on one EventState
 * value stored in the QuestManager. Scene callbacks, per-frame triggers in Update, NPC talk
 * overrides, battle results and quest completions read that value and move it forward through
 * SetES, which also runs the side effects in ESChanged, such as starting quests or cutscenes.
 * Several steps chain through cutscene end actions, so each cutscene is started before its
 * endAction_beforeFade handler is attached. Progress that is not a state, such as meetings, won
 * battles and handed-over items, is kept as custom quest log keys. FixBrokenEventState rebuilds
 * the state from those keys, quests and town projects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EventChain_PantsabearHill : WorldEventChain
{
    /// <summary>
    /// Set by InitializeEventChain, so it stays null until the chain has been initialized at least
    /// once.
    /// </summary>
    public static EventChain_PantsabearHill instance;

    /// <summary>
    /// The order of members matters: IsSocietyMember, GetLighting and IsAlmostFinished compare
    /// states with &gt;= and !=, so inserting or moving a member changes which stages count as "at
    /// or past turnOn" or "at or past turnedOn".
    /// </summary>
    public enum EventState
    {
        none,
        arrive,
        meetShennaghy,
        findMissingStatuePieces,
        assembleStatuePieces,
        turnOn,
        turnedOn,
        tinstleCutscene,
        runToBadgetownTower,
        insideBadgetownTower,
        done
    };

    /// <summary>
    /// Keys for custom quest log events; Occured and CustomEventOccured check them, and
    /// FixBrokenEventState reads several of them to rebuild the state.
    /// </summary>
    const string LOG_TALKED_TO_SHENNAGY = "pbh_shennagyCutscene";
    const string LOG_TALKED_TO_PUBBLIES = "pbh_pubbliesCutscene";
    const string LOG_OBTAIN_FAKE_ROCK = "pbh_obtainFakeRock";
    const string LOG_DELIVERED_FAKE_ROCK = "pbh_deliveredFakeRock";
    const string LOG_OBTAIN_WORLD_PIECE = "pbh_obtainWorldPiece";
    const string LOG_DEFEATED_EOIEEN = "pbh_defeatedEoieen";
    const string LOG_DEFEATED_OEOFIE = "pbh_defeatedOeofie";
    const string LOG_DEFEATED_SCRIMBLE = "pbh_defeatedScrimble";
    const string LOG_PBH_TOWER_TURNED_ON = "pbh_towerTurnedOn";

    /// <summary>
    /// Cutscene names looked up through ET().Cutscene; the three CS_MEET names other than
    /// CS_MEET_PUBBLIES are also logged as events so that each meeting plays only once.
    /// </summary>
    const string CS_BT_LANDING = "pbh_bt_landing";
    const string CS_MEET_PUBBLIES = "pbh_meetPuddlies";
    const string CS_MEET_EOIEEN = "pbh_meetEoieen";
    const string CS_MEET_OEOFIE = "pbh_meetOeofie";
    const string CS_MEET_SCRIMBLE = "pbh_meetScrimble";
    const string CS_ENTER_TOWER = "pbh_enterTower";

    const string ITEM_COLLECTION_PUDDILES = "pbhPuddlies";
    const string MAIL_DIRIGIBLE = "dirigibleReminderMail";

    /// <summary>
    /// Called when the chain starts up; firstTime is false on later inits, for example after
    /// loading a save.
    /// </summary>
    public override void InitializeEventChain(bool firstTime)
    {
        instance = this;

        // Clears the schedules of the five hill NPCs on every init, which leaves them with no
        // currentSchedule of their own.
        foreach (var one in new NPCName[] { NPCName.pantsHill_eoieen, NPCName.pantsHill_oeofie, NPCName.pantsHill_puddlies, NPCName.pantsHill_scrimble, NPCName.pantsHill_shennaghy })
        {
            NPCStatus.Get(one).currentSchedule = null;
        }

        // Runs only when a finished chain is loaded and the Tippytop counter was never set. For
        // example, with overnightSleepCounter at 4 the counter becomes 5, so it unlocks after the
        // next night's sleep.
        if (!firstTime && GetES() == EventState.done && ManagerSingleton<QuestManager>.I().tippytopBecomeActiveAfterSleepCount == 0)
        {
            ManagerSingleton<QuestManager>.I().tippytopBecomeActiveAfterSleepCount = ServiceSingleton<GameManager>.I().overnightSleepCounter + 1;

            if (!WildlandsChallenge.VisitedDirigible())
            {
                // The custom event guard makes this dirigible reminder go out at most once through
                // this path, even across repeated loads.
                if (!ManagerSingleton<QuestManager>.I().CustomEventOccured(MAIL_DIRIGIBLE))
                {
                    ManagerSingleton<QuestManager>.I().LogCustomQuestEvent(MAIL_DIRIGIBLE);
                    UnlockLibrary.Get().diribileFirstMail.Send(NPCName.tinstle, 1);
                }
            }
        }
    }

    /// <summary>
    /// Finishing the statue-pieces quest, matched by reference UUID, moves the chain to
    /// assembleStatuePieces, which plays the assembly cutscene through ESChanged.
    /// </summary>
    public override void QuestCompleted_Instance(QuestStatus qs)
    {
        var id = EventLibrary.Get().pbh_findStatuePieces.questData.referenceUUID;

        if (qs.questData.referenceUUID == id)
        {
            SetES(EventState.assembleStatuePieces);
        }
    }

    /// <summary>
    /// Attached as the end action of the tower-room cutscene. It marks the town project done,
    /// completes the Badgetown tower quest, then sets done, which lets ESChanged schedule Tippytop
    /// and the dirigible mail.
    /// </summary>
    void AllDone()
    {
        TownProjectState.Get(TownProjects.TownProjectTag.pantsabearHillTower, fixIfMissing: true).BeDone();
        ManagerSingleton<QuestManager>.I().CompleteQuest(EventLibrary.Get().pbh_badgetownTower.questData);
        SetES(EventState.done);
    }

    #region UTIL
    TriggerList TL()
    {
        return EventLibrary.Get().pbh_triggers;
    }

    public EventTemplate ET()
    {
        return EventLibrary.Get().pantsabearHill;
    }

    /// <summary>
    /// True from turnOn onward, so it covers turnOn, turnedOn, tinstleCutscene,
    /// runToBadgetownTower, insideBadgetownTower and done.
    /// </summary>
    public static bool IsSocietyMember()
    {
        return GetES() >= EventState.turnOn;
    }

    /// <summary>
    /// Reuses the bear if one named pbh_bearDoor already exists. Otherwise it spawns a random
    /// pantsabear at the spawn hook and gives it the glasses accessory. In both cases the bear is
    /// scaled to twice its size and renamed so that later Find calls locate it, then walked to its
    /// post.
    /// </summary>
    public void SpawnDoorBear()
    {
        GameObject bearbearbear = GameObject.Find("pbh_bearDoor");

        if (bearbearbear == null)
        {
            OobletSpecies speci = OobletSpecies.pantsabear;
            OobletStats bearBouncerStats = OobletLibrary.Get().GetRandomStarterMobletStats(speci, false, false);

            var spont = GameObject.Find("bearBouncerSpawnHook").transform;
            bearbearbear = OobletSpeciesData.Get(speci).SpawnOoblet(bearBouncerStats, spont.position, spont.rotation);

            // The pattern match fails both when the item is missing and when it is not an
            // OobletAccessory; either way only an error is logged and the bear still spawns
            // without glasses.
            if (FullItemLibrary.Get().GetItem("oobglasses6") is OobletAccessory accessor)
            {
                bearBouncerStats.accessories.Add(accessor);
                bearBouncerStats.RefreshAccessoryVisuals();
            }
            else
            {
                Debug.LogError("Could not find door bear accessory.");
            }
        }

        bearbearbear.transform.localScale = Vector3.one * 2;
        bearbearbear.name = "pbh_bearDoor";

        var oob = bearbearbear.GetComponent<OobletController>();

        StartCoroutine(_DoorBearArrive(oob));
    }

    /// <summary>
    /// Polls once per end of frame until the bear reaches the hook. Members then get the happy
    /// animation, and everyone else gets the spin override.
    /// </summary>
    IEnumerator _DoorBearArrive(OobletController oob)
    {
        oob.GoHere(GameObject.Find("bearBouncerHook").transform);

        while (!oob.ReachedTarget())
        {
            yield return mWait;
        }

        if (IsSocietyMember())
        {
            oob.PlayHappy();
        }
        else
        {
            oob.OverrideAnimation(OobletLibrary.Get().doorBear, "Stubby_spin");
            oob.PlayOnceInitialized();
        }
    }

    /// <summary>
    /// Does nothing if no door bear exists, so it can be called freely.
    /// </summary>
    public void RemoveDoorBear()
    {
        GameObject bearbearbear = GameObject.Find("pbh_bearDoor");
        if (bearbearbear == null) { return; }
        var oob = bearbearbear.GetComponent<OobletController>();

        StartCoroutine(_DoorBearLeave(oob));
    }

    /// <summary>
    /// Members send the bear to a side hook and it stays in the scene. For non-members it walks
    /// back to the spawn hook and its GameObject is destroyed once it arrives.
    /// </summary>
    IEnumerator _DoorBearLeave(OobletController oob)
    {
        Transform dest = null;
        if (IsSocietyMember())
        {
            dest = GameObject.Find("bearBouncerSideHook").transform;
        }
        else
        {
            dest = GameObject.Find("bearBouncerSpawnHook").transform;
        }

        oob.GoHere(dest);

        while (!oob.ReachedTarget())
        {
            yield return mWait;
        }

        if (!IsSocietyMember())
        {
            Destroy(oob.gameObject);
        }
    }

    /// <summary>
    /// Plays the enter-tower cutscene first. The choice between opening the door and showing the
    /// sign is made in the end action, so it uses the membership state at the time the cutscene
    /// ends.
    /// </summary>
    public void EnterTower(PlayerInteraction i)
    {
        var door = i.target.GetComponent<DoorOpener_Player>();
        NewCutsceneSystem.StaticGO(ET().Cutscene(CS_ENTER_TOWER));
        NewCutsceneSystem.instance.endAction_beforeFade += () =>
        {
            if (IsSocietyMember())
            {
                door.OpenDoor(i);
            }
            else
            {
                var sign = GameObject.Find("sign_towerSign");

                if (sign == null)
                {
                    Debug.LogError("Failed to find tower sign");
                    return;
                }

                var rs = sign.GetComponent<ReadableSign>();
                rs.LookAtSign(i);
            }
        };
    }

    /// <summary>
    /// Only accepted in turnOn. After the coroutine sets turnedOn, later pulls do nothing.
    /// </summary>
    public void LeverPulled()
    {
        if (GetES() != EventState.turnOn)
        {
            return;
        }

        StartCoroutine(PullLever_R());
    }

    /// <summary>
    /// Timing: the player is placed at the lever and the camera switches, then 1 s later the pull
    /// clip starts, and 1 s after that the handle tweens from -50 to 50 degrees over 0.3 s. At 0.2
    /// s into that tween the state becomes turnedOn and lighting refreshes. After 3 more seconds
    /// the game returns to normal with the default camera.
    /// </summary>
    IEnumerator PullLever_R()
    {
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);

        var lever = GameObject.FindObjectOfType<OobnetLever>();

        lever.handle.localEulerAngles = new Vector3(-50, 0, 0);
        CameraLerp.InstantSwitch(lever.transform, "lookAtLever");
        Player.instance.Teleport(lever.transform.Find("playerHook"));
        yield return new WaitForSeconds(1);

        Player.instance.PA().PlayClip("leverPull");
        yield return new WaitForSeconds(1);
        lever.handle.ZKlocalEulersTo(new Vector3(50, 0, 0), 0.3f).setEaseType(Prime31.ZestKit.EaseType.QuadIn).start();
        yield return new WaitForSeconds(0.2f);
        SetES(EventState.turnedOn);
        ChangeLighting();
        yield return new WaitForSeconds(3);
        ServiceSingleton<GameManager>.I().GoToNormalState();
        CameraLerp.InstantDefault();
    }

    /// <summary>
    /// Returns the same schedule three times for the tower room, lit from turnedOn onward and dark
    /// before. It returns null for every other scene.
    /// </summary>
    internal static DaySchedule[] GetLighting(SceneTag sceneTag)
    {
        if (sceneTag == SceneTag.pantsabearHillTowerRoom)
        {
            var ds = GetES() >= EventState.turnedOn ? EventLibrary.Get().pbh_towerLit : EventLibrary.Get().pbh_towerDark;
            return new DaySchedule[] { ds, ds, ds };
        }

        return null;
    }

    /// <summary>
    /// Asks the scene's LightingSystem to refetch its settings after the state change. Any
    /// exception, including one from a missing LightingSystem, is reported instead of stopping the
    /// lever coroutine.
    /// </summary>
    void ChangeLighting()
    {
        try
        {
            FindObjectOfType<LightingSystem>().FetchAppropriateLightingSettings(false);
        }
        catch (System.Exception e)
        {
            DebugGUI.OobletsException("EventChain_PantsabearHill | ChangeLighting ", e, false, false, "");
        }
    }

    /// <summary>
    /// End action of the Badgetown landing cutscene; it moves the chain to runToBadgetownTower.
    /// </summary>
    void RunToTower()
    {
        SetES(EventState.runToBadgetownTower);
    }
    #endregion

    #region SCENES
    /// <summary>
    /// Checks only in the normal game state, so triggers don't fire during cutscenes or menus. It
    /// then dispatches by the current scene.
    /// </summary>
    void Update()
    {
        if (ServiceSingleton<GameManager>.I().currentState != GameManager.GameState.normal)
        {
            return;
        }

        switch (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn())
        {
            case SceneTag.pantsabearHill: SceneUpdate_PantsabearHill(); break;
            case SceneTag.newBadgetown_whitebox: SceneUpdate_Badgetown(); break;
        }
    }

    /// <summary>
    /// While the player is meant to run to the Badgetown tower, NavIf keeps guidance toward the
    /// tower room active. In any other state the guidance is ended.
    /// </summary>
    void SceneUpdate_Badgetown()
    {
        if (GetES() == EventState.runToBadgetownTower)
        {
            NavIf("pbh_badgetownTower", SceneTag.newBadgetown_whitebox, SceneTag.badgetownTowerRoom);
        }
        else
        {
            NavigationMagic.End("pbh_badgetownTower");
        }
    }

    void SceneUpdate_Tower()
    {
        if (GetES() == EventState.turnOn
            && Trigger("towerTrigger", EventLibrary.Get().townProject_triggers))
        {
            DialogueHandler.I().JustSpeak(NPCName.playersOwnThoughts, UnlockLibrary.Get().oobnet_dontLeave);
        }
    }

    CameraSetting behindTowerCam;

    /// <summary>
    /// The Shennaghy trigger sets meetShennaghy and then findMissingStatuePieces back to back. Both
    /// pass through ESChanged, and the second starts the statue-pieces quest, all while the meeting
    /// cutscene is starting.
    /// </summary>
    void SceneUpdate_PantsabearHill()
    {
        if (GetES() == EventState.arrive
            && Trigger("shennagy", TL()))
        {
            SetES(EventState.meetShennaghy);
            NewCutsceneSystem.StaticGO(ET().Cutscene("pbh_meetShennagy"));

            SetES(EventState.findMissingStatuePieces);
            ManagerSingleton<QuestManager>.I().LogCustomQuestEvent(LOG_TALKED_TO_SHENNAGY);
            return;
        }
        else if (GetES() == EventState.turnOn)
        {
            NavIf("pbh_tower", SceneTag.pantsabearHill, SceneTag.pantsabearHillTowerRoom);
            return;
        }
        else
        {
            NavigationMagic.End("pbh_badgetownTower");
        }


        //--- CAM:
        if (behindTowerCam == null)
        {
            behindTowerCam = ET().CameraSetting("pantsabearHill_behindTower");
        }

        // The camera switches only when the trigger state and the current camera disagree, so
        // SwitchState or DefaultState is not called again every frame while the player stays
        // inside or outside the trigger.
        bool btc = Trigger("behindTowerEnter", TL());

        if (btc && CameraLerp.instance.cameraSetting != behindTowerCam)
        {
            CameraLerp.instance.SwitchState(behindTowerCam);
        }
        else if (!btc && CameraLerp.instance.cameraSetting == behindTowerCam)
        {
            CameraLerp.instance.DefaultState();
        }
    }
    #endregion

    #region INTERACTS

    /// <summary>
    /// Entering the tower room in any of the three late states plays the after cutscene and chains
    /// AllDone. Because insideBadgetownTower is included, re-entering before AllDone has set done
    /// plays the cutscene again.
    /// </summary>
    public override void AnySceneLoaded(SceneTag s)
    {
        if (s == SceneTag.badgetownTowerRoom)
        {
            if (GetES() == EventState.runToBadgetownTower
                || GetES() == EventState.tinstleCutscene
                || GetES() == EventState.insideBadgetownTower)
            {
                SetES(EventState.insideBadgetownTower);
                NewCutsceneSystem.StaticGO(ET().Cutscene("pbh_oobnetTower_after"));
                NewCutsceneSystem.instance.endAction_beforeFade += AllDone;
            }
        }
        else
            if (s == SceneTag.pantsabearHill)
        {
            // Reloading the hill during the search stage spawns the deposit box again without the
            // poof effect.
            if (GetES() == EventState.findMissingStatuePieces)
            {
                SpawnAllPiecesDepositBox();
            }
        }
    }

    /// <summary>
    /// Uses the same three states as AnySceneLoaded, so the scene transition is overridden for
    /// exactly the loads that will start the tower cutscene.
    /// </summary>
    public override void SceneBeganLoad(SceneTag s)
    {
        if (s == SceneTag.badgetownTowerRoom)
        {
            if (GetES() == EventState.runToBadgetownTower
                || GetES() == EventState.tinstleCutscene
                || GetES() == EventState.insideBadgetownTower)
            {
                ServiceSingleton<GameManager>.I().sceneTransition.OverrideTransitionForCutscene();
            }
        }
    }

    /// <summary>
    /// Returns true when the landing is taken over by the chain. That happens only for a Badgetown
    /// landing in turnedOn: the state moves to tinstleCutscene, the landing cutscene plays with
    /// RunToTower as its end action, and the tower quest starts.
    /// </summary>
    public override bool BalloonExit_Instance(SceneTag s)
    {
        if (s == SceneTag.newBadgetown_whitebox
            && GetES() == EventState.turnedOn)
        {
            SetES(EventState.tinstleCutscene);

            NewCutsceneSystem.StaticGO(ET().Cutscene(CS_BT_LANDING));
            NewCutsceneSystem.instance.endAction_beforeFade += RunToTower;
            ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.nobody, EventLibrary.Get().pbh_badgetownTower);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Shennaghy can't be talked to until the meeting is logged, so the first contact happens only
    /// through the hill trigger.
    /// </summary>
    public override bool DisallowDialogue_Instance(NPCName whom)
    {
        if (whom == NPCName.pantsHill_shennaghy
            && !Occured(LOG_TALKED_TO_SHENNAGY))
        {
            return true;
        }

        return base.DisallowDialogue_Instance(whom);
    }

    /// <summary>
    /// Returns true when the talk is replaced by a cutscene. For Eoieen, Oeofie and Scrimble the
    /// meeting is logged before the cutscene starts, so each plays once.
    /// </summary>
    public override bool OverrideTalkAction_Instance(NPCName whom)
    {
        switch (whom)
        {
            case NPCName.pantsHill_eoieen:
                if (!Occured(CS_MEET_EOIEEN))
                {
                    LogEvent(CS_MEET_EOIEEN);
                    NewCutsceneSystem.StaticGO(ET().Cutscene(CS_MEET_EOIEEN));
                    return true;
                }
                return false;
            case NPCName.pantsHill_oeofie:
                if (!Occured(CS_MEET_OEOFIE))
                {
                    LogEvent(CS_MEET_OEOFIE);
                    NewCutsceneSystem.StaticGO(ET().Cutscene(CS_MEET_OEOFIE));
                    return true;
                }
                return false;
            case NPCName.pantsHill_scrimble:
                if (!Occured(CS_MEET_SCRIMBLE))
                {
                    LogEvent(CS_MEET_SCRIMBLE);
                    NewCutsceneSystem.StaticGO(ET().Cutscene(CS_MEET_SCRIMBLE));
                    return true;
                }
                return false;
            // Puddlies' cutscene plays only during the search stage. The talk log and the
            // fake-rock quest are added in the end action, so the cutscene keeps replaying on
            // later talks until it reaches its end.
            case NPCName.pantsHill_puddlies:
                if (GetES() == EventState.findMissingStatuePieces
                    && !Occured(LOG_TALKED_TO_PUBBLIES))
                {
                    NewCutsceneSystem.StaticGO(ET().Cutscene(CS_MEET_PUBBLIES));

                    NewCutsceneSystem.instance.endAction_beforeFade += () =>
                    {
                        LogEvent(LOG_TALKED_TO_PUBBLIES);
                        ManagerSingleton<QuestManager>.I().InitiateQuest(whom, GetFindFakeRockQuest());
                    };

                    return true;
                }
                break;
        }

        return base.OverrideTalkAction_Instance(whom);
    }

    /// <summary>
    /// Lost battles change nothing. A win logs the defeat for the NPC the player last battled, if
    /// that NPC is handled here.
    /// </summary>
    public override void ReturnedFromBattle_Instance(bool won)
    {
        if (!won) { return; }

        switch (ManagerSingleton<OobletManager>.I().playerLastBattledWhom)
        {
            case NPCName.pantsHill_oeofie:
                LogEvent(LOG_DEFEATED_OEOFIE);
                break;
            case NPCName.pantsHill_eoieen:
                LogEvent(LOG_DEFEATED_EOIEEN);
                break;
        }
    }

    #region DIALOGUE
    /// <summary>
    /// Overrides dialogue only while the player is in the hill scene; null means no override. The
    /// scene list holds one entry, so the loop is a single comparison.
    /// </summary>
    public override DialogueGroup OverrideDialogue_Instance(NPCName whom)
    {
        bool inRightScene = false;
        foreach (var thing in new SceneTag[] { SceneTag.pantsabearHill })
        {
            if (thing == ServiceSingleton<GameManager>.I().WhatSceneAreWeIn())
            {
                inRightScene = true;
                break;
            }
        }

        if (!inRightScene)
        {
            return null;
        }

        switch (whom)
        {
            case NPCName.pantsHill_shennaghy:
                return ET().NonDefaultDialogue("shennagy_pbh_evergreens");
            case NPCName.pantsHill_eoieen:
                if (!Occured(LOG_DEFEATED_EOIEEN))
                {
                    return ET().NonDefaultDialogue("eoieen_pbh_battle");
                }
                else
                {
                    return ET().NonDefaultDialogue("eoieen_pbh_return");
                }

            case NPCName.pantsHill_oeofie:
                if (!Occured(LOG_DEFEATED_OEOFIE))
                {
                    return ET().NonDefaultDialogue("oeofie_pbh_battle");
                }
                else
                {
                    return ET().NonDefaultDialogue("oeofie_pbh_return");
                }
            case NPCName.pantsHill_scrimble:
                if (!Occured(LOG_DEFEATED_SCRIMBLE))
                {
                    return ET().NonDefaultDialogue("scrimble_pbh_battle");
                }
                else
                {
                    return ET().NonDefaultDialogue("scrimble_pbh_return");
                }
            // Puddlies switches to the evergreen lines once the rock is delivered, or to the
            // return lines after the first talk. Before either, the break falls through to null.
            case NPCName.pantsHill_puddlies:
                if (Occured(LOG_DELIVERED_FAKE_ROCK))
                {
                    return ET().NonDefaultDialogue("puddlies_pbh_evergreens");
                }
                else if (Occured(LOG_TALKED_TO_PUBBLIES))
                {
                    return ET().NonDefaultDialogue("puddlies_pbh_return");
                }
                break;
        }

        return null;
    }
    #endregion


    #region EVENTS
    /// <summary>
    /// The state lives in the QuestManager and not on this component, so static callers can read it
    /// without an instance.
    /// </summary>
    public static EventState GetES()
    {
        return ManagerSingleton<QuestManager>.I().pantsabearHill_state;
    }

    /// <summary>
    /// ESChanged runs even when the state is unchanged, so setting the same state twice repeats its
    /// side effects, such as starting a quest or a cutscene.
    /// </summary>
    public void SetES(EventState state)
    {
        if (ManagerSingleton<QuestManager>.I().pantsabearHill_state != state)
        {
            ManagerSingleton<QuestManager>.I().pantsabearHill_state = state;
        }

        ESChanged(state);
    }

    void ESChanged(EventState state)
    {
        switch (state)
        {
            case EventState.arrive:
                ManagerSingleton<ShopManager>.I().clothingShop.TryReplenish();
                break;
            case EventState.findMissingStatuePieces:
                ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.nobody, EventLibrary.Get().pbh_findStatuePieces);
                break;
            case EventState.assembleStatuePieces:
                // The cutscene is started before its end action is attached. turnOn is set only
                // when the cutscene ends.
                NewCutsceneSystem.StaticGO(ET().Cutscene("pbh_assemblePieces"));

                NewCutsceneSystem.instance.endAction_beforeFade += () =>
                {
                    SetES(EventState.turnOn);
                };
                break;
            case EventState.turnedOn:
                LogEvent(LOG_PBH_TOWER_TURNED_ON);
                break;
            case EventState.done:
                // Same Tippytop scheduling as on load: overnightSleepCounter 7 gives 8.
                ManagerSingleton<QuestManager>.I().tippytopBecomeActiveAfterSleepCount = ServiceSingleton<GameManager>.I().overnightSleepCounter + 1;
                // This path sends the dirigible mail without logging MAIL_DIRIGIBLE; its only
                // guards are a dirigible visit and the dirigible chain being done.
                if (!WildlandsChallenge.VisitedDirigible()
                    && EventChain_Dirigible.instance.GetES() != EventChain_Dirigible.EventState.done)
                {
                    UnlockLibrary.Get().diribileFirstMail.Send(NPCName.tinstle, 1);
                }
                break;
        }
    }

    #region FAKE ROCK
    /// Get the quest involved in bringing puddlies the fake rock
    QuestStatus GetFindFakeRockQuest()
    {
        return EventLibrary.Get().pbh_findFakeRock;
    }

    /// <summary>
    /// False when the quest is not in the QuestManager. Otherwise it is true only once the quest
    /// has begun and while some subquest is still open.
    /// </summary>
    public bool IsFakeRockQuestActive()
    {
        var qs = ManagerSingleton<QuestManager>.I().GetQuestByDataGUID(GetFindFakeRockQuest().questData.referenceUUID);

        if (qs == null) { return false; }

        return qs.hasBegun
            && !qs.AllSubQuestsDone();
    }

    public bool AlreadyHasFakeRock()
    {
        return ManagerSingleton<QuestManager>.I().CustomEventOccured(LOG_OBTAIN_FAKE_ROCK);
    }

    public void ObtainFakeRock()
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_JunkGet_Simple>().Go(UnlockLibrary.Get().pantsabearHillFakeRock);
        LogEvent(LOG_OBTAIN_FAKE_ROCK);
    }

    /// <summary>
    /// Takes one fake rock from the inventory and shows the first reward item of the Puddlies
    /// collection. It then logs the delivery and completes the fake-rock quest found by its
    /// reference UUID.
    /// </summary>
    public void DeliverFakeRock()
    {
        ManagerSingleton<InventoryManager>.I().playerInventory.ConsumeThis(UnlockLibrary.Get().pantsabearHillFakeRock, 1);

        var item = ItemLibrary.Get().GetItemCollection(ITEM_COLLECTION_PUDDILES).itemsAsReward[0].item;
        ManagerSingleton<UIManager>.I().GetPanel<UI_JunkGet_Simple>().Go(item);
        LogEvent(LOG_DELIVERED_FAKE_ROCK);

        ManagerSingleton<QuestManager>.I().CompleteQuest(ManagerSingleton<QuestManager>.I().GetQuestByDataGUID(GetFindFakeRockQuest().questData.referenceUUID));
    }

    public bool HasDeliveredFakeRock()
    {
        return ManagerSingleton<QuestManager>.I().CustomEventOccured(LOG_DELIVERED_FAKE_ROCK);
    }
    #endregion

    #region WORLD STATUES
    public bool AlreadyHasWorldStatuePiece()
    {
        return ManagerSingleton<QuestManager>.I().CustomEventOccured(LOG_OBTAIN_WORLD_PIECE);
    }

    public void ObtainWorldStatuePiece()
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_JunkGet_Simple>().Go(UnlockLibrary.Get().pantsabearHillWorldPiece);
        LogEvent(LOG_OBTAIN_WORLD_PIECE);
    }

    public void SpawnAssembledStatue()
    {
        StartCoroutine(_AssembleStatue());
    }

    /// <summary>
    /// Warms up the assembly cutscene, waits 1 s, then starts it.
    /// </summary>
    IEnumerator _AssembleStatue()
    {
        PantsabearHillStatueAssemble.instance.WarmupCutscene();
        yield return new WaitForSeconds(1);
        PantsabearHillStatueAssemble.instance.Begin();
    }

    /// Instantiate the deposit box that allows players to deposit the final remaining statue pieces, so they can assemble them.
    void SpawnAllPiecesDepositBox(bool firstTime = false)
    {
        // Without the statue-pieces quest in the QuestManager the box isn't spawned and only an
        // error is logged.
        var qs = GetFindAllStatuePiecesQuest();

        if (qs == null)
        {
            Debug.LogError("Why did deposit box try to spawn without an active quest?");
            return;
        }

        depositGO = Instantiate(UnlockLibrary.Get().pantsabearHillAllPiecesKit);

        // PoofInit runs before Init_Generic, and only for the cutscene path, which passes true
        // after a 0.3 s delay.
        if (firstTime)
        {
            depositGO.GetComponent<DepositTest>().PoofInit();
        }

        depositGO.GetComponent<DepositTest>().Init_Generic(qs);
    }

    public IEnumerator SpawnAllPiecesDepositBoxCutscene()
    {
        yield return new WaitForSeconds(0.3f);
        SpawnAllPiecesDepositBox(true);
    }

    /// <summary>
    /// Holds the most recently spawned deposit box; each spawn overwrites it.
    /// </summary>
    GameObject depositGO;

    QuestStatus GetFindAllStatuePiecesQuest()
    {
        return ManagerSingleton<QuestManager>.I().GetQuestByDataGUID(EventLibrary.Get().pbh_findStatuePieces.questData.referenceUUID);
    }

    /// <summary>
    /// Moves past the search stage only when the chain is in findMissingStatuePieces and all five
    /// logs exist: rock delivered, three duels won and the world piece obtained.
    /// </summary>
    void TryToAdvanceStatePastFindStatues()
    {
        if (GetES() != EventState.findMissingStatuePieces) { return; }

        if (!Occured(LOG_DELIVERED_FAKE_ROCK)) { return; }
        if (!Occured(LOG_DEFEATED_EOIEEN)) { return; }
        if (!Occured(LOG_DEFEATED_OEOFIE)) { return; }
        if (!Occured(LOG_DEFEATED_SCRIMBLE)) { return; }
        if (!Occured(LOG_OBTAIN_WORLD_PIECE)) { return; }

        SetES(EventState.assembleStatuePieces);
    }
    #endregion

    /// <summary>
    /// True from turnedOn through insideBadgetownTower while the tower project is not done; done is
    /// excluded explicitly.
    /// </summary>
    public override bool IsAlmostFinished()
    {
        return GetES() >= EventState.turnedOn
            && GetES() != EventState.done
            && !TownProjectState.Get(TownProjects.TownProjectTag.pantsabearHillTower, true).IsDone();
    }

    /// <summary>
    /// Writes the state field directly instead of using SetES, so no ESChanged side effects run.
    /// Example: relic project done, Shennaghy logged, no statue-pieces quest in the manager,
    /// tower-on logged and the Badgetown tower quest present gives runToBadgetownTower.
    /// </summary>
    public static void FixBrokenEventState()
    {
        EventState retState = EventState.none;

        if (TownProjectState.Get(TownProjects.TownProjectTag.pantsabearHillTower, true).IsDone())
        {
            ManagerSingleton<QuestManager>.I().pantsabearHill_state = EventState.done;
            return;
        }

        // If the relic project isn't done, retState stays none.
        if (TownProjectState.Get(TownProjects.TownProjectTag.pantsabearRelic, true).status == TownProjects.TownProjectStatus.done)
        {
            retState = EventState.arrive;

            if (ManagerSingleton<QuestManager>.I().CustomEventOccured(LOG_TALKED_TO_SHENNAGY))
            {
                retState = EventState.findMissingStatuePieces;

                if (ManagerSingleton<QuestManager>.I().GetQuestByData(EventLibrary.Get().pbh_findStatuePieces.questData) == null)
                {
                    retState = EventState.turnOn;
                    if (ManagerSingleton<QuestManager>.I().CustomEventOccured(LOG_PBH_TOWER_TURNED_ON))
                    {
                        retState = EventState.turnedOn;
                        if (ManagerSingleton<QuestManager>.I().GetQuestByData(EventLibrary.Get().pbh_badgetownTower.questData) != null)
                        {
                            retState = EventState.runToBadgetownTower;
                        }
                    }
                }
            }
        }

        ManagerSingleton<QuestManager>.I().pantsabearHill_state = retState;
    }
    #endregion
    #endregion

    /// <summary>
    /// A single WaitForEndOfFrame instance shared by the door bear coroutines.
    /// </summary>
    private WaitForEndOfFrame mWait = new WaitForEndOfFrame();
}
