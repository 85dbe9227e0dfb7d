/*
 * Runs the Oobnet quest chain as a state machine whose state is stored in
 * QuestManager.oobnet_state rather than on this component. SetES records a state and runs its
 * entry actions in ESChanged, such as starting cutscenes, starting or completing quests and
 * spawning the server deposit box. Moves between states come from scene hooks (SceneBeganLoad,
 * AnySceneLoaded, BalloonExit_Instance), from quest completion, and from handlers added to the
 * cutscene system's end actions. The static helpers at the bottom compare enum values by order to
 * decide where NPCs stand and whether eviction signs show.
 */
using UnityEngine;

public class EventChain_Oobnet : WorldEventChain
{
    /// <summary>
    /// The order of these values matters: NPCSShouldBeInTower uses &gt;= and &lt; on them, so any
    /// value inserted between runToBadgetownTower and findMineEntrance counts as a tower state.
    /// </summary>
    public enum EventState
    {
        none,
        active,
        runToBadgetownTower,
        deliverServerParts,
        seeOobnetFirstTime,
        sawOobnetPetition,
        waitForSignatures,
        returnToBadgetownTower,
        lookAtCompletedPetition,
        oobnetMessage,
        findMineEntrance,
        openMine,
        done
    }
    /// <summary>
    /// Assigned in InitializeEventChain, so it holds whichever chain instance was initialized most
    /// recently.
    /// </summary>
    public static EventChain_Oobnet instance;
    /// <summary>
    /// These keys are looked up through ET().Cutscene to start each cutscene.
    /// </summary>
    const string CS_BT_LANDING = "cs_oobnet_bt_landing";
    const string CS_TOWER_ARRIVE = "cs_oobnet_tower_arrive"; //when you finally arrive to the tower
    const string CS_SERVER_PARTS_DELIVERED = "cs_oobnet_tower_deliveredParts";
    const string CS_SAW_OOBNET_FIRST_TIME = "cs_oobnet_tower_sawOobnet";
    const string CS_TINSTLE_FETCH_PLAYER = "cs_oobnet_farm_tinstleFetch";
    const string CS_SEE_COMPLETED_PETITION = "cs_oobnet_tower_seeCompletedPetition";

    /// <summary>
    /// Created on Badgetown load while EvictionSignsVisible holds, and released only by
    /// DestroyEvictionObject.
    /// </summary>
    GameObject evictionSigns;
    /// <summary>
    /// Replaced on every SpawnAllPiecesDepositBox call; this class never destroys it.
    /// </summary>
    GameObject depositGO;

    public override void InitializeEventChain(bool firstTime)
    {
        instance = this;
    }
    public EventTemplate ET() { 
        return EventLibrary.Get().oobnet;
    }
    /// <summary>
    /// Static so the static helpers below can read the state without an instance.
    /// </summary>
    public static EventState GetES() { return ManagerSingleton<QuestManager>.I().oobnet_state; }
    /// <summary>
    /// The store is skipped when the state is unchanged, but ESChanged still runs, so setting the
    /// same state again repeats its entry actions.
    /// </summary>
    public void SetES(EventState state) 
    { 
        if (GetES() != state) 
            ManagerSingleton<QuestManager>.I().oobnet_state = state; 
        ESChanged(state);
    }
    void ESChanged(EventState state)
    {
        // none, active, returnToBadgetownTower, lookAtCompletedPetition, oobnetMessage and done
        // have no entry action here.
        switch (state) {
            case EventState.runToBadgetownTower:
                NewCutsceneSystem.StaticGO(ET().Cutscene(CS_BT_LANDING));
                ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.nobody, EventLibrary.Get().oobnet_badgetownTower, true);
                break;
                
            case EventState.deliverServerParts:
                // Marks the tippyTopTower town project done directly, whatever its progress was.
                TownProjectState.Get(TownProjects.TownProjectTag.tippyTopTower, true).BeDone();//force this state manually
                ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.nobody, EventLibrary.Get().oobnet_setupServer, true);
                // Passing true makes the box play PoofInit before its normal init.
                SpawnAllPiecesDepositBox(true);
                break;

            case EventState.seeOobnetFirstTime:
                NewCutsceneSystem.StaticGO(ET().Cutscene(CS_SERVER_PARTS_DELIVERED));
                ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.nobody, EventLibrary.Get().oobnet_checkPetition, true); 
                break;

            case EventState.sawOobnetPetition:
                ManagerSingleton<QuestManager>.I().CompleteQuest(EventLibrary.Get().oobnet_checkPetition.questData);
                NewCutsceneSystem.StaticGO(ET().Cutscene(CS_SAW_OOBNET_FIRST_TIME));
                // Added to the cutscene system's instance right after StaticGO; once the fade ends
                // it moves to waitForSignatures and walks the player back to Badgetown with 0.4
                // transitions.
                NewCutsceneSystem.instance.endAction_afterFade += () => { SetES(EventState.waitForSignatures); ServiceSingleton<GameManager>.I().sceneTransition = new SceneTransition(SceneTag.newBadgetown_whitebox, 0.4f, 0.4f, SceneTransition.TravelMode.walk); ServiceSingleton<GameManager>.I().BeginLoadScene(); };
                break;

            case EventState.waitForSignatures:
                // Example: with overnightSleepCounter at 5 the target is 6, so the farm check in
                // AnySceneLoaded fires only after one more overnight sleep.
                ManagerSingleton<QuestManager>.I().oobnetPetitionCompleteAfterSleepCount = ServiceSingleton<GameManager>.I().overnightSleepCounter + 1;
                break;

            case EventState.findMineEntrance:
                ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.nobody, EventLibrary.Get().oobnet_findMineEntrance, true);
                break;
            
            case EventState.openMine:
                ManagerSingleton<QuestManager>.I().CompleteQuest(EventLibrary.Get().oobnet_findMineEntrance.questData);
                ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.nobody, EventLibrary.Get().oobnet_meetIncogbeeto, true); 
                // This nested SetES call ends the chain; done has no case, so nothing further
                // runs.
                SetES(EventState.done);
                break;
                
        }
    }
    void Update()
    {
        // Outside the normal game state, no navigation marker is started or ended.
        if(ServiceSingleton<GameManager>.I().currentState != GameManager.GameState.normal)
            return;
        if(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.newBadgetown_whitebox)
            SceneUpdate_Badgetown();
    }
    void SceneUpdate_Badgetown()
    {
        // Shows the route to the tower room while running to or returning to the tower, and ends
        // it in every other state.
        if(GetES() == EventState.runToBadgetownTower || GetES() == EventState.returnToBadgetownTower)
            NavIf("oobnet_badgetownTower", SceneTag.newBadgetown_whitebox, SceneTag.badgetownTowerRoom, "");
        else
            NavigationMagic.End("oobnet_badgetownTower");
    }
    /// <summary>
    /// Both accepted states open the same panel, and any other state only logs an error.
    /// </summary>
    public void OpenOobnetUI()
    {
        EventState s = GetES();
        switch(s)
        {
            case EventState.lookAtCompletedPetition: 
                ManagerSingleton<UIManager>.I().GetPanel<UI_OobnetModal>(UILibrary.Get().oobnetPetitionTween,0,-1).Init(true);
                // The coroutine polls every frame until no UI_OobnetModal panel is open, and
                // DialogueYieldWhileRoutine wraps that wait.
                StartCoroutine(DialogueYieldWhileRoutine(_WaitForOobnetUIClose()));
            break;
            case EventState.oobnetMessage: 
            //using the same panel
                ManagerSingleton<UIManager>.I().GetPanel<UI_OobnetModal>(UILibrary.Get().oobnetPetitionTween,0,-1).Init(true);
                StartCoroutine(DialogueYieldWhileRoutine(_WaitForOobnetUIClose()));
            break;
            default: Debug.LogError("No case for state: "+GetES().ToString());
            break;
        }
    }
    System.Collections.IEnumerator _WaitForOobnetUIClose()
    {
        while(ManagerSingleton<UIManager>.I().GetOpenPanel<UI_OobnetModal>() != null)
        {
            yield return null;
        }
    }
    public override void QuestCompleted_Instance(QuestStatus qs)
    {
        // Only completion of the setupServer quest advances the chain; other quests are ignored
        // here.
        string qref = EventLibrary.Get().oobnet_setupServer.questData.referenceUUID;
        if(qs.questData.referenceUUID == qref)
            SetES(EventState.seeOobnetFirstTime);
    }

    public override void AnySceneLoaded(SceneTag s)
    {
        if(s == SceneTag.badgetownTowerRoom)
        {
            if(GetES() == EventState.runToBadgetownTower)
            {
                ManagerSingleton<QuestManager>.I().CompleteQuest(EventLibrary.Get().oobnet_badgetownTower.questData);
                NewCutsceneSystem.StaticGO(ET().Cutscene(CS_TOWER_ARRIVE));
                // This runs before the fade, so the deliverServerParts entry action spawns the box
                // with its poof while the screen is still covered.
                NewCutsceneSystem.instance.endAction_beforeFade += () => SetES(EventState.deliverServerParts);
            }
            else if(GetES() == EventState.deliverServerParts)
            {
                // Entering the room again during this state respawns the box without the poof and
                // reassigns depositGO.
                SpawnAllPiecesDepositBox();         
            }
            else if(GetES() == EventState.returnToBadgetownTower)
            {
                ManagerSingleton<QuestManager>.I().CompleteQuest(EventLibrary.Get().oobnet_returnToBadgetownTower.questData);
                // The state is lookAtCompletedPetition while the cutscene plays, which is one of
                // the states OpenOobnetUI accepts; findMineEntrance follows before the fade.
                SetES(EventState.lookAtCompletedPetition);
                NewCutsceneSystem.StaticGO(ET().Cutscene(CS_SEE_COMPLETED_PETITION));
                NewCutsceneSystem.instance.endAction_beforeFade += () => SetES(EventState.findMineEntrance);
            }
        }
        else if(s == SceneTag.playerFarm)
        {
            // Both checks must pass: the chain must be waiting and the sleep count must have
            // reached the target set on entering waitForSignatures.
            if(GetES() == EventState.waitForSignatures && ServiceSingleton<GameManager>.I().overnightSleepCounter >= ManagerSingleton<QuestManager>.I().oobnetPetitionCompleteAfterSleepCount)
            {            
                NewCutsceneSystem.StaticGO(ET().Cutscene(CS_TINSTLE_FETCH_PLAYER));
                NewCutsceneSystem.instance.endAction_beforeFade += () => SetES(EventState.returnToBadgetownTower);
                // The quest starts at once, but the state changes only when the cutscene ends.
                ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.nobody, EventLibrary.Get().oobnet_returnToBadgetownTower, true);
            }
        }
        else if(s == SceneTag.newBadgetown_whitebox)
        {
            // Depends only on the TippyTop and StoryFinale chains, not on this chain's state.
            if(EvictionSignsVisible())
            {
                GameObject prefab = EventLibrary.Get().badgeTownEvictionPrefab;
                evictionSigns = Instantiate(prefab);
            }
        }
        
    }
    public override void SceneBeganLoad(SceneTag s)
    {
        if(s == SceneTag.badgetownTowerRoom)
        {
            if(GetES() == EventState.runToBadgetownTower)
            {
            // Only the first arrival, in runToBadgetownTower, gets the cutscene transition
            // override.
            ServiceSingleton<GameManager>.I().sceneTransition.OverrideTransitionForCutscene();
            }
        }
        // Moves none to active the first time Badgetown starts loading after TippyTop is done.
        if(s == SceneTag.newBadgetown_whitebox && GetES() == EventState.none && ManagerSingleton<QuestManager>.instance.tippyTop_state == EventChain_TippyTop.EventState.done)
        {
            SetES(EventState.active);
        }
        
    }
    public override bool BalloonExit_Instance(SceneTag s)
    {
        // Returns true only when it moves the chain from active to runToBadgetownTower.
        if(s == SceneTag.newBadgetown_whitebox && GetES() == EventState.active)
        {
            SetES(EventState.runToBadgetownTower);
            return true;
        }
        return false;
    }
    public override bool OverrideTalkAction_Instance(NPCName whom)
    {
        // Adds no behaviour and defers entirely to the base class.
        return base.OverrideTalkAction_Instance(whom);
    }
    public override DialogueGroup OverrideDialogue_Instance(NPCName whom)
    {
        return null;
    }
    public override bool NPCCanBeInteractedWith_Instance(NPCName whom)
    {
        // Blocks NPC interaction in the tower room while seeOobnetFirstTime is active; elsewhere
        // the base rule applies.
        if(GetES() == EventState.seeOobnetFirstTime && ServiceSingleton<GameManager>.I().currentScene == SceneTag.badgetownTowerRoom)
            return false;
        return base.NPCCanBeInteractedWith_Instance(whom);
    }

    QuestStatus GetServerPartsQuest()
    {
        return ManagerSingleton<QuestManager>.I().GetQuestByDataGUID(EventLibrary.Get().oobnet_setupServer.questData.referenceUUID);
    }
    void SpawnAllPiecesDepositBox(bool firstTime = false)
    {
        QuestStatus qs = GetServerPartsQuest();
        // Without the setupServer quest in QuestManager, it logs an error and spawns nothing.
        if(qs == null)
        {
            Debug.LogError("Why did deposit box try to spawn without an active quest?");
            return;
        }
        depositGO = Instantiate(EventLibrary.Get().oobnet_serverDepositBox);
        if(firstTime)
            depositGO.GetComponent<DepositTest>().PoofInit();
        depositGO.GetComponent<DepositTest>().Init_Generic(qs);
    }


    public static bool NPCSShouldBeInTower() 
    {
        // Example: deliverServerParts and oobnetMessage return true, while none, active,
        // findMineEntrance, openMine and done return false.
        return GetES() >= EventState.runToBadgetownTower && GetES() < EventState.findMineEntrance;
    }
    public static bool NPCSShouldBeHidden()
    {
        // Covers the two mine states, which come after the range NPCSShouldBeInTower accepts.
        return GetES() == EventState.findMineEntrance || GetES() == EventState.openMine;
    }
    public static bool EvictionSignsVisible()
    {
        // Signs show from TippyTop completion until the story finale reaches its returnBack
        // stage, independent of this chain's own state.
        return EventChain_TippyTop.GetES() == EventChain_TippyTop.EventState.done && EventChain_StoryFinale.GetES() < EventChain_StoryFinale.EventState.returnBack;
    }
    public void DestroyEvictionObject()
    {
        // The null check makes repeated calls harmless, and clearing the field lets a later
        // Badgetown load create the signs again.
        if(evictionSigns != null)
        {
            Destroy(evictionSigns);
            evictionSigns = null;
        }
    }
}
