/*
 * Drives a staged quest in the bungleHQ scene from one EventState value stored in the
 * QuestManager, moving it forward as the player hits triggers, finishes cutscenes and returns from
 * battles. Update runs SceneUpdate_BungleHQ each frame, but only in that scene and only in the
 * normal game state. SceneUpdate_BungleHQ checks triggers against the current state and starts
 * cutscenes, often attaching callbacks such as MetBabbum or TalkedServerBabbum that run after the
 * cutscene fades. SetES writes the state and always calls ESChanged, which starts the follow-up
 * quest when the state reaches done. The server battle result passes from
 * ReturnedFromBattle_Instance to ReturnFromBattle_Server, then through ServerUIDone into the
 * ServerTransition coroutine.
 */
using UnityEngine;
using System.Collections;

public class EventChain_BungleHQ : WorldEventChain 
{
	/// <summary>
	/// Assigned in InitializeEventChain so other code can reach the most recently initialized chain
	/// statically.
	/// </summary>
	public static EventChain_BungleHQ instance;

    private const string LOG_OBTAIN_SEAL = "bungleHq_obtainSeal";
    private const string LOG_MET_YOSORE = "bungleHq_metYosore";
    private const string LOG_WON_SERVER_BATTLE = "bungleHQ_wonBattle";

    /// <summary>
    /// Restarted on each crossing of the server area in SceneUpdate_BungleHQ; ModifyLighting reads
    /// its progress through GetCompletePercent to blend the lighting.
    /// </summary>
    private Timer mLightingOverrideTimer = new Timer();
    /// <summary>
    /// Refreshed every frame from the serverArea trigger; ModifyLighting uses it to choose which
    /// way the blend runs.
    /// </summary>
    public bool IsPlayerInServerRoom = false;

    /// <summary>
    /// Static, so one lookup result is shared by every instance of this chain.
    /// </summary>
    private static LightingSystem mLighting;

    /// <summary>
    /// Holds the battle result between ReturnFromBattle_Server and the later ServerTransition
    /// coroutine, which runs only after ServerUIDone is called.
    /// </summary>
    private bool wonServerBattle = false;

    /// <summary>
    /// Order matters: several checks compare states as integers, e.g. getSeal is 6 and serverBattle
    /// is 8, so any new value must keep story order.
    /// </summary>
    public enum EventState
    {
        none = 0,
        enterHQ,
        meetTroppo,
        fightTroppo, 
        svart,
        lookAtSeal,
        getSeal,
        serverRoom,
        serverBattle,
        done,
    }

    public override void InitializeEventChain(bool firstTime)
    {
        EventChain_BungleHQ.instance = this;
        NPCName[] npcs = new NPCName [] {
            NPCName.bungleHQ_troppo,
            NPCName.bungleHQ_svart,
            NPCName.bungleHQ_babbum,
            NPCName.bungleHQ_yosore,
        };
        // Leaves all four HQ NPCs without a current schedule each time the chain initializes,
        // whether on first run or on load.
        foreach (NPCName whom in npcs)
        {
            NPCStatus.Get(whom).currentSchedule = null;
        }

        // A new chain, or a saved state of none (0), starts at enterHQ; any later saved state is
        // kept as is and is not passed through SetES again.
        if (firstTime || (int)GetES() == 0)
            SetES(EventState.enterHQ);
    }

    /// <summary>
    /// The HQ scene gets three copies of one schedule, so its lighting is the same in every entry;
    /// any other scene gets null.
    /// </summary>
    static internal DaySchedule[] GetLighting(SceneTag sceneTag)
    {
        if (sceneTag == SceneTag.bungleHQ)
        {
            DaySchedule defaultLighting = EventLibrary.Get().bungleHQ_lighting;
            return new DaySchedule[] { defaultLighting, defaultLighting, defaultLighting };
        }
        return null;
    }

    // Schedules

    TriggerList TL()
    {
        return EventLibrary.Get ().bungleHQ_triggers;
    }

    public EventTemplate ET()
    {
        return EventLibrary.Get ().bungleHQ;
    }

    // ES

    public static EventState GetES ()
    {
        return ManagerSingleton<QuestManager>.I().bungleHQ_state;
    }

    public void SetES (EventState state)
    {
        // ESChanged still runs when the state is unchanged, so its side effects repeat if SetES is
        // called again with the same value.
        if (ManagerSingleton<QuestManager>.I().bungleHQ_state != state)
            ManagerSingleton<QuestManager>.I().bungleHQ_state = state;

        ESChanged(state);
    }

    void ESChanged (EventState state)
    {
        switch (state)
        {
            case EventState.done:
			{
                ManagerSingleton<QuestManager>.I().InitiateQuest (NPCName.nobody, EventLibrary.Get ().bungleHq_returnEvidence);
                // Reaching done starts the return-evidence quest and calls LockGameAtTime with 12
                // * 60 = 720.
                EventChain_AfterHq.LockGameAtTime(12 * 60);
            } break;
        }
    }

    void Update()
    {
        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.bungleHQ)
        {
            // The normal-state check pauses all scene logic while a cutscene or any other game
            // state is active.
            if (ServiceSingleton<GameManager>.I().currentState == GameManager.GameState.normal)
                SceneUpdate_BungleHQ();
        }
    }

    private static LightingSystem Lighting
    {
        get
        {
            // The scene is searched only while the cache is null, so a scene without a
            // LightingSystem triggers a new search on each read.
            if (mLighting == null)
                mLighting = LightingSystem.FindObjectOfType<LightingSystem>();

            return mLighting;
        }
    }

    void SceneUpdate_BungleHQ()
    {
        bool prevInServerRoom = IsPlayerInServerRoom;
        IsPlayerInServerRoom = Trigger("serverArea", TL());
        mLightingOverrideTimer.OnTick();
        // Comparing with the previous frame catches only the frame on which the player enters or
        // leaves the server area.
        if (prevInServerRoom != IsPlayerInServerRoom)
        {
            // The blend takes 2 seconds before serverBattle (8) or once Yosore has been met, and
            // 0.1 seconds otherwise. For example, in serverRoom (7) it takes 2 s, and in
            // serverBattle before meeting Yosore it takes 0.1 s.
            if ((int)GetES() < 8 || ManagerSingleton<QuestManager>.I().CustomEventOccured(LOG_MET_YOSORE))
                mLightingOverrideTimer.StartTimer(2f);
            else 
                mLightingOverrideTimer.StartTimer(0.1f);
        }

        // Branches that start a cutscene return at once, so the seal, server and Yosore checks
        // below wait for a later frame.
        if (GetES() == EventState.meetTroppo && Trigger("troppo", TL()))
        {
            NewCutsceneSystem.StaticGO(ET().Cutscene("bungleHQ_meetTroppo"));
            SetES(EventState.fightTroppo);
            return;
        }
        else if (GetES() == EventState.fightTroppo && Trigger("troppo", TL()))
        {
            NewCutsceneSystem.StaticGO(ET().Cutscene("bungleHQ_returnTroppo"));
            return;
        }
        else if (GetES() == EventState.svart && Trigger("svart", TL()))
        {
            NewCutsceneSystem.StaticGO(ET().Cutscene("bungleHQ_meetBabbum"));
            SetES(EventState.lookAtSeal);
            // The callback is attached after StaticGO so it runs when this meeting cutscene fades
            // out.
            NewCutsceneSystem.instance.endAction_afterFade += MetBabbum;
            return;
        }
        else if ((int)GetES() <= (int)EventState.getSeal && Trigger("officeArea", TL()))
        {
            DialogueHandler.I().JustSpeak(NPCName.playersOwnThoughts, ET().NonDefaultDialogue("player_hq_officeBlock_dg"), DialogueHandler.ZoomType.none, DialogueHandler.TravelMode.playerStay);
        }

        // Looking at the seal moves the state to getSeal and starts the stamp quest; the seal
        // itself is granted by ObtainSeal.
        if (GetES() == EventState.lookAtSeal && Trigger("seal", TL()))
        {
            DialogueHandler.I().JustSpeak(NPCName.playersOwnThoughts, ET().NonDefaultDialogue("player_hq_sealLook_dg"), DialogueHandler.ZoomType.none, DialogueHandler.TravelMode.playerStay);
            SetES(EventState.getSeal);
            ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.nobody, EventLibrary.Get().bungleHq_getStampQuest);
        }
        if (GetES() == EventState.serverRoom && Trigger("serverBabbum", TL()))
        {
            NewCutsceneSystem.StaticGO(ET().Cutscene("bungleHQ_serverBabbum"));
            // TalkedServerBabbum runs after this cutscene fades and moves the state to
            // serverBattle.
            NewCutsceneSystem.instance.endAction_afterFade += TalkedServerBabbum;
        }
        // The logged event makes the Yosore cutscene play once, and only from serverBattle onward;
        // the same log unlocks trash and sets the lighting blend back to 2 seconds.
        if (!ManagerSingleton<QuestManager>.I().CustomEventOccured(LOG_MET_YOSORE) && (int)GetES() > (int)EventState.serverRoom && Trigger("yosore", TL()))
        {
            ManagerSingleton<QuestManager>.I().LogCustomQuestEvent(LOG_MET_YOSORE);
            NewCutsceneSystem.StaticGO(ET().Cutscene("bungleHQ_yosore"));
        }
    }

    public void MetBabbum()
    {
        ManagerSingleton<QuestManager>.I().CompleteQuest(EventLibrary.Get().bungleHq_contactIncogbeetoQuest.questData);
        ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.nobody, EventLibrary.Get().bungleHq_reconveneBabbumQuest);
    }

    public void TalkedServerBabbum()
    {
        ManagerSingleton<QuestManager>.I().CompleteQuest(EventLibrary.Get().bungleHq_reconveneBabbumQuest.questData);
        SetES(EventState.serverBattle);
        ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.nobody, EventLibrary.Get().bungleHq_serverBattleQuest);
    }

    /// <summary>
    /// Attached in ServerTransition after a won fight; it closes the battle quest, and setting done
    /// runs ESChanged's done branch.
    /// </summary>
    public void TalkedWinServer()
    {
        ManagerSingleton<QuestManager>.I().CompleteQuest(EventLibrary.Get().bungleHq_serverBattleQuest.questData);
        SetES(EventState.done);
    }

    // META

    static internal bool MetScart()
    {
        // Compares above svart, so this is true from lookAtSeal onward.
        return (int)GetES() > (int)EventState.svart;
    }

    static internal bool CanBattleServer()
    {
        // The logged win blocks a rematch even before TalkedWinServer has set the state to done.
        return GetES() == EventState.serverBattle && !ManagerSingleton<QuestManager>.I().CustomEventOccured(LOG_WON_SERVER_BATTLE);
    }

    static internal bool TrashUnlocked ()
    {
        return ManagerSingleton<QuestManager>.I().CustomEventOccured(LOG_MET_YOSORE);
    }

    // API

    public static bool NPCSShouldBeHidden()
    {
        // True from enterHQ through serverBattle, and false for none and done.
        return ((int)GetES() != (int)EventState.none && (int)GetES() < (int)EventState.done);
    }

    public bool AlreadyHasSeal()
    {
        return ManagerSingleton<QuestManager>.I().CustomEventOccured(LOG_OBTAIN_SEAL);
    }

    /// <summary>
    /// Does not check the current state; logging the event makes AlreadyHasSeal true, and the state
    /// then moves to serverRoom.
    /// </summary>
    public void ObtainSeal()
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_JunkGet_Simple>().Go(UnlockLibrary.Get().ochSeal, true);
        LogEvent(LOG_OBTAIN_SEAL);

        SetES(EventState.serverRoom);
    }
    
    public override void AnySceneLoaded(SceneTag s)
    {
        if (s == SceneTag.bungleHQ)
        {
            // Just in case we never turn it off, turn it off
            mLightingOverrideTimer.totalTime = 1f;
            mLightingOverrideTimer.timeLeft = 0f;
            // Reading the trigger here means the first frame sees no false crossing and does not
            // restart the blend.
            IsPlayerInServerRoom = Trigger("serverArea", TL());

            // On first arrival, the earlier meet quest hands off to the contact quest and the
            // state moves straight to meetTroppo.
            if (GetES() == EventState.enterHQ)
            {
                ManagerSingleton<QuestManager>.I().CompleteQuest(EventLibrary.Get().oobnet_meetIncogbeeto.questData);
                ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.nobody, EventLibrary.Get().bungleHq_contactIncogbeetoQuest);
                SetES(EventState.meetTroppo);
            }
        }

        base.AnySceneLoaded(s);
    }

    public override void ModifyLighting (LightingSettings lightingSetting)
    {
        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() != SceneTag.bungleHQ)
            return;

        // Inside the server area the two lighting arguments are scene lighting then override, and
        // outside they are swapped, so the same timer progress fades toward the override on entry
        // and away from it on exit.
        LightingSettings overrideLightingSetting = EventLibrary.Get().bungleHQ_serverRoomLighting;
        if (IsPlayerInServerRoom)
        {
            DaySchedule.DayChunk.LerpedLighting(lightingSetting, lightingSetting, overrideLightingSetting, mLightingOverrideTimer.GetCompletePercent(), Lighting.runTimeRamp);
        }
        else
        {
            DaySchedule.DayChunk.LerpedLighting(lightingSetting, overrideLightingSetting, lightingSetting, mLightingOverrideTimer.GetCompletePercent(), Lighting.runTimeRamp);
        }
    }

    bool InHQScene()
    {
        // A one-entry list, so only bungleHQ matches.
        SceneTag[] sceneTags = new SceneTag[] { SceneTag.bungleHQ };
        bool ret = false;
        foreach (SceneTag s in sceneTags)
            if (s == ServiceSingleton<GameManager>.I().WhatSceneAreWeIn())
                ret = true;

        return ret;
    }

    public override bool OverrideTalkAction_Instance (NPCName whom)
    {
        if (!InHQScene ())
            return false;
        return base.OverrideTalkAction_Instance (whom);
    }

    public override DialogueGroup OverrideDialogue_Instance(NPCName whom)
    {
        switch (whom)
        {
            case NPCName.bungleHQ_troppo: return ET().NonDefaultDialogue("troppo_hq_evergreens_dg");
            case NPCName.bungleHQ_babbum:
                // Babbum's pre-win line covers every state through serverBattle, so the post-win
                // line appears only at done.
                if ((int)GetES() <= (int)EventState.serverBattle)
                    return ET().NonDefaultDialogue("babbum_hq_preWin_dg");
                else return ET().NonDefaultDialogue("babbum_hq_postWin_dg");
            case NPCName.bungleHQ_yosore: return ET().NonDefaultDialogue("yosore_hq_evergreens_dg");
        }

        // Any NPC not listed gets null, meaning no dialogue override.
        return null;
    }

    public override void ReturnedFromBattle_Instance(bool won)
    {
        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.bungleHQ)
        {
            // The last battled NPC decides whether the battle was the Troppo fight.
            NPCName whom = ManagerSingleton<OobletManager>.I().playerLastBattledWhom;
            switch (GetES ())
            {
                case EventState.meetTroppo:
                // A win over Troppo in either meetTroppo or fightTroppo moves the state to svart;
                // a loss changes nothing.
                case EventState.fightTroppo:
                {
                    if (won && whom == NPCName.bungleHQ_troppo)
                    {
                        SetES(EventState.svart);
                    }
                } break;
                case EventState.serverBattle:
                {
                    // In serverBattle, any battle in this scene is treated as the server fight,
                    // without checking who was fought.
                    ReturnFromBattle_Server(won);
                } break;
            }
        }
    }

    public void ReturnFromBattle_Server (bool won)
    {
        wonServerBattle = won;
        if (won)
            ManagerSingleton<UIManager>.I().GetPanel<UI_SecurityServer>().Init(UI_SecurityServer.DisplayTypes.win, 0.5f);
        else
            ManagerSingleton<UIManager>.I().GetPanel<UI_SecurityServer>().Init(UI_SecurityServer.DisplayTypes.lose, 0.5f);
        // The cutscene state stops SceneUpdate_BungleHQ while the security-server panel is shown.
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);
    }

    public void ServerUIDone ()
    {
        StartCoroutine(ServerTransition());
    }

    IEnumerator ServerTransition ()
    {
        yield return StartCoroutine(FadeInFadeOut.I().BeginFadeToBlack(0.75f, 0.2f, FadeInFadeOut.fademode.tv));
        // The panel is closed only after the fade to black has finished.
        if (UI_SecurityServer.instance != null)
            UI_SecurityServer.instance.BeginInstantClose();
        // After a loss the screen fades back, control returns and Babbum speaks, while the state
        // stays serverBattle so the fight can be tried again.
        if (wonServerBattle)
        {
            LogEvent(LOG_WON_SERVER_BATTLE);
            NewCutsceneSystem.StaticGO(ET().Cutscene("bungleHQ_serverBeat"));
            NewCutsceneSystem.instance.endAction_afterFade += TalkedWinServer;
        }
        else 
        {
            yield return StartCoroutine(FadeInFadeOut.I().BeginFadeToNotBlack(0.5f, 0.5f, FadeInFadeOut.fademode.circle));
            ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);
            DialogueHandler.I().JustSpeak(NPCName.bungleHQ_babbum, ET().NonDefaultDialogue("babbum_hq_serverLose_dg"), DialogueHandler.ZoomType.none, DialogueHandler.TravelMode.playerWalk);
        }
    }
}
