/*
 * Drives a staged quest in the bungleMine scene from one EventState value stored in the
 * QuestManager, together with logged custom events for steps that have no state of their own.
 * Update calls SceneUpdate_BungleMine only in the normal game state and in that scene.
 * SceneUpdate_BungleMine swaps in a camera for the honey area, checks NPC triggers against the
 * state, and starts cutscenes or the Shoo coroutine. The state moves forward through SetES from
 * triggers, cutscene end callbacks, battle results, the mine cart and the cage door, while
 * ESChanged starts or completes quests and toggles a cage light's updates. Checks on worn items
 * decide Clobbytrim's gatekeeping and Ardrell's dialogue and comments.
 */
using UnityEngine;
using System.Collections;

public class EventChain_BungleMine : WorldEventChain 
{
	/// <summary>
	/// Assigned in InitializeEventChain so other code can reach the chain statically.
	/// </summary>
	public static EventChain_BungleMine instance;

	/// <summary>
	/// Comparisons such as &lt;= meetClobbytrim, &lt;= meetAjagal and &lt;= useMineCart depend on
	/// this exact order.
	/// </summary>
	public enum EventState
	{
		none = 0,
		yerbertBattle,
		meetClobbytrim,
		meetArdrell,
        wanderingAround,
        meetDrinsley,
        defeatedDrinsley,
		meetAjagal, 
		useMineCart,
		openCageDoor, 
		done, 
	}

    NPCName[] sceneNPCs = new NPCName [] {
        NPCName.bungleMine_yerbert,
        NPCName.bungleMine_clobbytrim,
        NPCName.bungleMine_ardrell,
        NPCName.bungleMine_drinsley,
        NPCName.bungleMine_ajagal,
    };

    /// <summary>
    /// Time.time of Ardrell's last triggered comment; later comments must come more than 40 seconds
    /// after it.
    /// </summary>
    private float mLastArdellCommentTime = 0f;

	private const string LOG_MET_YERBERT = "bungleMine_metYerbert";
    private const string LOG_CLOBBYTRIM_WARN = "bunglemine_clobbytrim_warn";
    private const string LOG_CLOBBYTRIM_VALIDATED_UNIFORM = "bunglemine_clobbytrim";
	private const string LOG_DRINSLEY_MET = "bunglemine_drinsley_met";
	private const string LOG_DRINSLEY_DEFEATED = "bunglemine_drinsley_defeated";

    private const string CS_MEET_YERBERT = "cs_bungleMine_yerbert_meet";
    private const string CS_CLOBBYTRIM_UNIFORM_CHECK = "cs_bungleMine_clobbytrim";
    private const string CS_ARDRELL = "cs_bungleMine_ardrell_meet";
	private const string CS_MEET_DRINSLEY = "cs_bungleMine_drinsley_meet";
	private const string CS_DRINSLEY_LOREDUMP = "cs_bungleMine_drinsleyLoreDump";
	private const string CS_AJAGAL = "cs_bungleMine_ajagal_meet";
    
    /// <summary>
    /// Found when the scene loads; its updates stay off until the state reaches done.
    /// </summary>
    CameraDistanceCulling cageLightCulling = null;
    /// <summary>
    /// Looked up on the first scene update and compared by reference with the camera's current
    /// setting.
    /// </summary>
    CameraSetting honeyAreaCam;

    private const string DG_MEET_YERBERT = "dg_bungleMine_yerbert_battle";
    private const string YERBERT_EVERGREENS = "dg_bungleMine_yerbert_return";
    private const string CLOBBYTRIM_EVERGREENS = "dg_bungleMine_clobbytrim_return";
    private const string ARDRELL_EVERGREENS = "dg_bungleMine_ardrell_return";
	private const string DG_MEET_DRINSLEY = "dg_bungleMine_drinsley_battle";
	private const string DRINSLEY_EVERGREENS = "dg_bungleMine_drinsley_return";
	private const string AJAGAL_EVERGREENS = "dg_bunglemine_ajagal_return";

    private const string ARDRELL_EVERGREENS_SKATES = "dg_bungleMine_ardrell_return_skates";
    private const string ARDRELL_EVERGREENS_UNIFORM = "dg_bungleMine_ardrell_return_uniform";
    private const string ARDRELL_EVERGREENS_HARDHAT = "dg_bungleMine_ardrell_return_hardHat";
    /// <summary>
    /// Non-null while Shoo is running, which stops the Clobbytrim trigger from starting it a second
    /// time.
    /// </summary>
    IEnumerator mIEShoo = null;

    /// <summary>
    /// No starting state is set here, so the state stays none until the Yerbert trigger fires.
    /// </summary>
    public override void InitializeEventChain(bool firstTime)
	{
		EventChain_BungleMine.instance = this;

        for (int i = 0; i < this.sceneNPCs.Length; i++)
            NPCStatus.Get(this.sceneNPCs[i]).currentSchedule = null;
	}

    /// <summary>
    /// The mine scene gets three copies of one schedule; any other scene gets null.
    /// </summary>
    static internal DaySchedule[] GetLighting(SceneTag sceneTag)
    {
        if (sceneTag == SceneTag.bungleMine)
        {
            DaySchedule defaultLighting = EventLibrary.Get().bungleMine_lighting;
            return new DaySchedule[] { defaultLighting, defaultLighting, defaultLighting };
        }

        return null;
    }

	// Schedules

	TriggerList TL()
	{
        return EventLibrary.Get ().bungleMine_triggers;
	}

	public EventTemplate ET()
	{
        return EventLibrary.Get ().bungleMine;
	}

	// ES

	public static EventState GetES ()
	{
		return ManagerSingleton<QuestManager>.I().bungleMine_state;
	}

	public void SetES (EventState state)
	{
		if (ManagerSingleton<QuestManager>.I().bungleMine_state != state)
			ManagerSingleton<QuestManager>.I().bungleMine_state = state;

		// Runs on every call, even when the state has not changed.
		ESChanged(state);
	}

	void ESChanged (EventState state)
	{
        // Every state change turns the cage light's updates off, and only the done case below
        // turns them back on.
        if (cageLightCulling != null)
            cageLightCulling.CanUpdate = false;

		switch (state)
		{
			case EventState.defeatedDrinsley:
			{
				// Adds a callback to the running cutscene so the state becomes meetAjagal before
				// its fade; this needs NewCutsceneSystem.instance to exist when defeatedDrinsley
				// is set.
				NewCutsceneSystem.instance.endAction_beforeFade += delegate { SetES(EventState.meetAjagal); };
			} break;
			case EventState.useMineCart:
			{
				ManagerSingleton<QuestManager>.I().InitiateQuest (NPCName.nobody, EventLibrary.Get ().bungleMine_useMineCart);
			} break;
			case EventState.openCageDoor:
			{
				ManagerSingleton<QuestManager>.I().CompleteQuest (EventLibrary.Get ().bungleMine_useMineCart.questData);
			} break;
			case EventState.done:
			{
				// Finishing the chain completes the after-HQ unlock-cages quest.
				ManagerSingleton<QuestManager>.I().CompleteQuest (EventLibrary.Get ().afterHq_unlockCages.questData);
                if (cageLightCulling != null)
                    cageLightCulling.CanUpdate = true;
			} break;
		}
	}

	void Update()
	{
		// The game-state check comes first, so dialogue and cutscenes pause all scene logic,
		// including the camera swap.
		if (ServiceSingleton<GameManager>.I().currentState != GameManager.GameState.normal)
			return;

		if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.bungleMine)
		{
			SceneUpdate_BungleMine();
		}
	}

	void SceneUpdate_BungleMine()
	{
        if (honeyAreaCam == null)
        {
            honeyAreaCam = ET().CameraSetting("bungleMine_honeyArea");
        }

        // The camera switches only on a change: entering sets honeyAreaCam once, and leaving
        // restores the default only if that camera is still active, so other camera changes are
        // left alone.
        bool checkHoneyArea = Trigger("honeyArea", TL());
        if (checkHoneyArea && CameraLerp.instance.cameraSetting != honeyAreaCam)
        {
            CameraLerp.instance.SwitchState(honeyAreaCam);
        }
        else if (!checkHoneyArea && CameraLerp.instance.cameraSetting == honeyAreaCam)
        {
            CameraLerp.instance.DefaultState();
        }

        if (GetES() == EventState.none && Trigger("yerbert", TL()))
		{
            // The state is set before the cutscene so OverrideDialogue_Instance returns Yerbert's
            // battle dialogue.
            SetES(EventState.yerbertBattle);
            NewCutsceneSystem.StaticGO(ET().Cutscene(CS_MEET_YERBERT));
            return;
		}
        else if ((int)GetES () <= (int)EventState.meetClobbytrim && Trigger("clobbytrim", TL()))
        {
            if (this.mIEShoo == null)
            {
                if (PlayerIsWearingUniform())
                {
                    if (!Occured(LOG_CLOBBYTRIM_VALIDATED_UNIFORM))
                    {
                        LogEvent(LOG_CLOBBYTRIM_VALIDATED_UNIFORM);
                        NewCutsceneSystem.StaticGO(ET().Cutscene(CS_CLOBBYTRIM_UNIFORM_CHECK));
                    }
                }
                else 
                {
                    if (Occured(LOG_CLOBBYTRIM_WARN))
                    {
                        mIEShoo = Shoo();
                        StartCoroutine(mIEShoo);
                    }
                    else
                    { 
                        LogEvent(LOG_CLOBBYTRIM_WARN);
                        NewCutsceneSystem.StaticGO(ET().Cutscene(CS_CLOBBYTRIM_UNIFORM_CHECK));
                    }
                }
                return;
            }
        }
		else if ((int)GetES () < (int)EventState.meetArdrell && Trigger("ardrell", TL()))
		{
            NewCutsceneSystem.StaticGO(ET().Cutscene(CS_ARDRELL));
            NewCutsceneSystem.instance.endAction_beforeFade += delegate { SetES(EventState.wanderingAround); };
            return;
		}
		else if (!Occured(LOG_DRINSLEY_MET) && Trigger("drinsley", TL()))
		{
			DrinsleyMeet();
			return;
		}
		else if ((int)GetES () <= (int)EventState.meetAjagal && Trigger("ajagal", TL()))
		{
            // Any state up to meetAjagal jumps to useMineCart, which makes ESChanged start the
            // mine-cart quest before the cutscene begins.
            SetES(EventState.useMineCart);
            NewCutsceneSystem.StaticGO(ET().Cutscene(CS_AJAGAL));
            return;
		}

        NPCStatus ardrellStatus = NPCStatus.Get(NPCName.bungleMine_ardrell);
		// Ardrell comments only after the state passes meetArdrell, within a squared distance of 6
		// (about 2.45 units), and only when the player's gear breaks a rule. For example, after a
		// comment at time 70, the next can come only after time 110.
		if (ardrellStatus.npcInScene != null && (int)GetES() > (int)EventState.meetArdrell && Time.time > this.mLastArdellCommentTime + 40f)
		{
            if ((Player.instance.transform.position - ardrellStatus.npcInScene.transform.position).sqrMagnitude <= 6f && ShouldArdrellReactToPlayer())
			{
				this.mLastArdellCommentTime = Time.time;
                DialogueHandler.I().BeginTriggeredDialogue(NPCController.Get(NPCName.bungleMine_ardrell), false, false);
			}
		}
	}

	/// <summary>
	/// Used by both the trigger and the talk override; the event is logged first so neither path
	/// plays the meeting again.
	/// </summary>
	public void DrinsleyMeet()
	{
		LogEvent (LOG_DRINSLEY_MET);
		NewCutsceneSystem.StaticGO (ET().Cutscene(CS_MEET_DRINSLEY));
	}

	public bool HaveMetDrinsley ()
	{
		return Occured (LOG_DRINSLEY_MET);
	}

    /// <summary>
    /// Waits 0.33 s, takes control in cutscene_noFrame, walks the player toward
    /// clobbytrimTriggerExit until the player arrives or 3 seconds pass, then shows the
    /// wear-uniform thought and returns to normal.
    /// </summary>
    private IEnumerator Shoo()
    {
        // Short pause before input
        Timer timer = new Timer();
        timer.StartTimer(0.33f);
        while (!timer.IsFinished())
        {
            timer.OnTick();
            yield return null;
        }
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene_noFrame);
        // Needs a scene object with exactly this name.
        Transform exitPoint = GameObject.Find("clobbytrimTriggerExit").transform;
        Player.instance.SetPathTarget(exitPoint.position, false, 0f);
        timer.StartTimer(3f);
        while (!Player.instance.ReachedTarget() && !timer.IsFinished())
        {
            timer.OnTick();
            yield return null;
        }
        // Cleared before control returns, so a later trigger can start Shoo again.
        this.mIEShoo = null;
        DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, TextLibrary.wearUniform, DialogueHandler.ZoomType.none, DialogueHandler.TravelMode.playerStay);
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);
    }

    public override bool DisallowDialogue_Instance(NPCName whom)
    {
        switch (whom)
        {
            case NPCName.bungleMine_clobbytrim:
                // Clobbytrim can't be talked to until either the warning or the uniform check has
                // been logged.
                if (!Occured(LOG_CLOBBYTRIM_WARN) && !Occured(LOG_CLOBBYTRIM_VALIDATED_UNIFORM))
                    return true;
                break;
            case NPCName.bungleMine_ardrell:
                if ((int)GetES() <= (int)EventState.meetArdrell)
                    return true;
                break;
            case NPCName.bungleMine_ajagal:
                if ((int)GetES() <= (int)EventState.meetAjagal)
                    return true;
                break;
        }
        return base.DisallowDialogue_Instance(whom);
    }

	public override DialogueGroup OverrideDialogue_Instance (NPCName whom)
	{
        // The same single-scene check as in the HQ chain; outside bungleMine no dialogue is
        // overridden.
        SceneTag[] sceneTags = new SceneTag[] { SceneTag.bungleMine };
        bool ret = false;
        foreach (SceneTag s in sceneTags)
            if (s == ServiceSingleton<GameManager>.I().WhatSceneAreWeIn())
                ret = true;

        if (!ret)
            return null;

		switch (whom)
		{
			case NPCName.bungleMine_yerbert: 
				if (GetES() == EventState.yerbertBattle) return ET ().NonDefaultDialogue (DG_MEET_YERBERT);
				else return ET ().NonDefaultDialogue (YERBERT_EVERGREENS);
			case NPCName.bungleMine_clobbytrim: return ET ().NonDefaultDialogue (CLOBBYTRIM_EVERGREENS);
			case NPCName.bungleMine_ardrell: 
                // Ardrell's lines go by priority: skates first, then a missing uniform, then a
                // missing hard hat, then the default. For example, skates with no hard hat gives
                // the skates line.
                if (PlayerIsWearingSkates())
                    return ET().NonDefaultDialogue(ARDRELL_EVERGREENS_SKATES);
                if (!PlayerIsWearingUniform())
                    return ET().NonDefaultDialogue(ARDRELL_EVERGREENS_UNIFORM);
                if (!PlayerIsWearingHardHat())
                    return ET().NonDefaultDialogue(ARDRELL_EVERGREENS_HARDHAT);
                return ET().NonDefaultDialogue(ARDRELL_EVERGREENS);
			case NPCName.bungleMine_drinsley: 
				if (!Occured(LOG_DRINSLEY_DEFEATED)) return ET ().NonDefaultDialogue (DG_MEET_DRINSLEY);
				else return ET ().NonDefaultDialogue (DRINSLEY_EVERGREENS);
			case NPCName.bungleMine_ajagal: return ET ().NonDefaultDialogue (AJAGAL_EVERGREENS);
		}
		
		return null;
	}

	public override bool OverrideTalkAction_Instance (NPCName whom)
	{
		// The first talk with Drinsley plays the meeting instead, and returning true marks the
		// talk as handled.
		if (whom == NPCName.bungleMine_drinsley && !Occured(LOG_DRINSLEY_MET))
		{
			DrinsleyMeet ();
			return true;
		}

		return base.OverrideTalkAction_Instance (whom);
	}

	public override void ReturnedFromBattle_Instance (bool won)
	{
		// There is no scene check here, only the last battled NPC. A win over Yerbert moves the
		// state to meetClobbytrim, and a win over Drinsley logs his defeat, which switches his
		// dialogue; losses change nothing.
		switch (ManagerSingleton<OobletManager>.I().playerLastBattledWhom)
		{
			case NPCName.bungleMine_yerbert:
			{
				if (won)
				{
					SetES(EventState.meetClobbytrim);
				}
			} break;
			case NPCName.bungleMine_drinsley:
			{
				if (won)
				{
					LogEvent(LOG_DRINSLEY_DEFEATED);
				}
			} break;
		}

		base.ReturnedFromBattle_Instance (won);
	}

    public override void AnySceneLoaded(SceneTag s)
    {
        base.AnySceneLoaded(s);

        if (s == SceneTag.bungleMine)
        {
            var cageLight = GameObject.Find("cageLight");
            if (cageLight != null)
            {
                cageLightCulling = cageLight.GetComponent<CameraDistanceCulling>();
                // Light updates run only once the state is done; ESChanged keeps this in step
                // after later changes.
                cageLightCulling.CanUpdate = (GetES() == EventState.done);
            }
        }
    }
    public static bool NPCSShouldBeHidden ()
	{
		// NPCs are hidden from yerbertBattle through useMineCart, and shown at none, openCageDoor
		// and done.
		return ((int)GetES () != (int)EventState.none && (int)GetES () <= (int)EventState.useMineCart);
	}

    private static WearableItem mCachedWorkerUniformItem;

    public static bool ShouldArdrellReactToPlayer ()
    {
        // True if the player breaks any gear rule: no uniform, skates worn, or no hard hat.
        return (!PlayerIsWearingUniform() || PlayerIsWearingSkates() || !PlayerIsWearingHardHat());
    }

    public static bool PlayerIsWearingUniform()
    {
        // A null worn-item list counts as not wearing anything.
        if (ManagerSingleton<InventoryManager>.I().wornItems == null)
            return false;
       
        return (ManagerSingleton<InventoryManager>.I().wornItems.Contains(WorkerUniformItem()));
    }

    private static WearableItem mCachedHardHatItem;

    public static bool PlayerIsWearingHardHat()
    {
        if (ManagerSingleton<InventoryManager>.I().wornItems == null)
            return false;
        
        return (ManagerSingleton<InventoryManager>.I().wornItems.Contains(HardHatItem()));
    }

    public static bool PlayerIsWearingSkates()
    {
        if (ManagerSingleton<InventoryManager>.I().wornItems == null)
            return false;

        // Any worn item whose move mode is roller skates counts, not one specific item.
        for (int i = 0; i < ManagerSingleton<InventoryManager>.I().wornItems.Count; i++) 
        {
            if (ManagerSingleton<InventoryManager>.I().wornItems[i].wearableProperties.moveMode == MoveMode.ROLLER_SKATES)
                return true;
        }

        return false;
    }

    private static WearableItem WorkerUniformItem()
    {
        // Cached in a static field after the first lookup; if the lookup or the cast yields null,
        // it is tried again on the next call.
        if (mCachedWorkerUniformItem == null)
            mCachedWorkerUniformItem = FullItemLibrary.Get().GetItemByUUID("721a4ecb2ad14d14896525e4ea567ffd") as WearableItem;
        return mCachedWorkerUniformItem;
    }

    private static WearableItem HardHatItem()
    {
        // Cached and retried the same way as WorkerUniformItem.
        if (mCachedHardHatItem == null)
            mCachedHardHatItem = FullItemLibrary.Get().GetItemByUUID("721a4ecb2ad14d14896525e4ea567ffd") as WearableItem;
        return mCachedHardHatItem;
    }

    public void UsedMineCart()
    {
        // Only the useMineCart state reacts to the cart; in other states this call does nothing.
        if (GetES() == EventState.useMineCart)
        {
            SetES(EventState.openCageDoor);
        }
    }

    private static CollectableItem mCachedCageKeyItem;

    private static CollectableItem CageKeyItem()
    {
        // The key is looked up once and then reused from the static cache.
        if (mCachedCageKeyItem == null)
            mCachedCageKeyItem = FullItemLibrary.Get().GetItemByUUID("796697c4df3ff6043b8befb8e46b6c6e");
        return mCachedCageKeyItem;
    }

    public static bool CageDoorCanOpen()
    {
        // Opening the door requires the cage key in the player's inventory.
        return (ManagerSingleton<InventoryManager>.I().playerInventory.HasItem(CageKeyItem()));
    }

    /// <summary>
    /// Does not check the current state: it removes the key through ConsumeThis and sets done, so
    /// ESChanged completes the unlock-cages quest and turns the cage light on.
    /// </summary>
    public void OnCageDoorOpenFirstTime()
    {
        ManagerSingleton<InventoryManager>.I().playerInventory.ConsumeThis(CageKeyItem());
        SetES(EventState.done);
    }
}
