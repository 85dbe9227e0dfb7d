/*
 * Runs a mountain-region quest chain whose progress is an EventState kept in QuestManager. Area
 * triggers polled each frame, cutscene end actions, won battles, item wear events, dialogue
 * endings and shop purchases advance it. A coldness value comes from the player's height and the
 * number of worn warm-tagged items, eased each frame. Camera zoom, wind and music volume, the
 * lighting ramp, fog, snow particles, the shiver idle, stamina drain and a forced walk back
 * downhill all read that value. The code also runs a postcard delivery subquest across town
 * scenes, a summit bench cutscene that ducks the SFX mixer, and NPC hiding during balloon arrival.
 */
using Prime31.ZestKit;
using Rewired;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

public class EventChain_TippyTop : WorldEventChain
{
    /// <summary>
    /// Set in InitializeEventChain; the static GetColdness returns 0 until then.
    /// </summary>
    public static EventChain_TippyTop instance;
    /// <summary>
    /// LOG_ keys are passed to LogEvent, Occured and LogCustomQuestEvent to record one-off story
    /// facts. CS_ keys name cutscenes fetched through ET().Cutscene, and DG_ keys name dialogue
    /// groups fetched through ET().NonDefaultDialogue.
    /// </summary>
    private const string LOG_FOUND_FIRST_ROCKSTACK = "tippytop_foundRockstack";
    private const string LOG_DEFEATED_ALGUD = "tippytop_defeatedAlgud";
    private const string LOG_TALKED_TO_ALGUD = "tippytop_talkedToAlgud";
    private const string LOG_HIT_FIRST_COLD_WALL = "tippytop_firstColdWall";
    private const string LOG_TALKED_TO_RHIMY = "tippytop_talkedToRhimy";
    private const string LOG_TALKED_TO_BRUMALLORY = "tippytop_talkedToBrumallory";
    private const string LOG_HIT_SECOND_COLD_WALL = "tippytop_secondColdWall";
    private const string LOG_TALKED_TO_GELIDIA = "tippytop_talkedToGelidia";
    private const string LOG_HIT_THIRD_COLD_WALL = "tippytop_thirdColdWall";
    private const string LOG_TALKED_TO_LUKOLD = "tippytop_talkedToLukold";
    private const string LOG_DELIVERED_TO_LUKOLD = "tippytop_deliveredToLukold";
    private const string CS_TINSTLE_FETCH_PLAYER = "tipptytop_farm_tinstleFetch";
    private const string CS_MEET_ALGUD = "tippytop_meetAlgud";
    private const string DG_ALGUD_EVERGREENS = "tippytop_algud_evergreens_dg";
    private const string DG_ALGUD_BATTLE = "tippytop_meetAlgud_dg";
    private const string DG_RHIMY_INTRO = "tippytop_introRhimy_dg";
    private const string CS_MEET_RHIMY = "tippytop_meetRhimy";
    private const string CS_RHIMY_COMPLETE = "tippytop_completeRhimy";
    private const string DG_RHIMY_MEET = "tippytop_meetRhimy_dg";
    private const string DG_RHIMY_RETURN = "tippytop_returnRhimy_dg";
    private const string DG_RHIMY_EVERGREENS = "tippytop_rhimy_evergreens_dg";
    private const string DG_BRUMALLORY_INTRO = "tippytop_introBrumallory_dg";
    private const string CS_MEET_BRUMALLORY = "tippytop_meetBrumallory";
    private const string CS_BRUMALLORY_COMPLETE = "tippytop_completeBrumallory";
    private const string DG_BRUMALLORY_RETURN = "tippytop_returnBrumallory_dg";
    private const string DG_BRUMALLORY_EVERGREENS = "tippytop_brumallory_evergreens_dg";
    /// <summary>
    /// Name of the item collection whose first reward entry is the postcard item that the postcard
    /// subquest hands out and consumes.
    /// </summary>
    private const string BRUMALLORY_ITEM_COLLECTION = "tippyTopBrumallory";
    private const string DG_GELIDIA_INTRO = "tippytop_introGelidia_dg";
    private const string CS_MEET_GELIDIA = "tippytop_meetGelidia";
    private const string DG_GELIDIA_RETURN = "tippytop_returnGelidia_dg";
    private const string DG_GELIDIA_EVERGREENS = "tippytop_gelidia_evergreens_dg";
    private const string DG_LUKOLD_INTRO = "tippytop_introLukold_dg";
    private const string CS_MEET_LUKOLD = "tippytop_meetLukold";
    private const string DG_LUKOLD_RETURN = "tippytop_returnLukold_dg";
    private const string DG_LUKOLD_EVERGREENS = "tippytop_lukold_evergreens_dg";
    /// <summary>
    /// Filled with an entry of mPostcardNPCS by its enum name, so NPCName.meed gives the log key
    /// tippytop_postcard_meed and the dialogue key tippytop_postcard_meed_dg.
    /// </summary>
    private const string LOG_POSTCARD_FORMAT = "tippytop_postcard_{0}";
    private const string DG_POSTCARD_FORMAT = "tippytop_postcard_{0}_dg";
    /// <summary>
    /// Compared with referenceUUID. Wearing the coat or shoes advances the state in OnItemWear,
    /// buying the pickaxe advances it in OnPurchaseItem, and CanUnwearItem locks the coat, hat and
    /// shoes on by height.
    /// </summary>
    private const string ITEM_COAT_GUID = "50082aef83751764fb6ebee433556beb";
    private const string ITEM_HAT_GUID = "5a954c1f76b29ff41a74428e41227f8d";
    private const string ITEM_SHOES_GUID = "928f64ca15f2c884c8a3aa5c5311ba53";
    private const string ITEM_PICKAXE_GUID = "ffc722f634c8c18489c2215faa3627b2";
    /// <summary>
    /// Player thought lines shown by Shoo; they stay null until LocalizeStrings runs.
    /// </summary>
    public static TextObject needWarmerClothes;
    public static TextObject snowTooDeep;
    public static TextObject tooCold;
    public static TextObject boulderPickaxeNeeded;
    /// <summary>
    /// Built lazily by GetNPCPostcardLog and GetNPCPostcardDialogues with the same length and order
    /// as mPostcardNPCS, so one index links an NPC to its log key and its dialogue key.
    /// </summary>
    private string[] mCachedPostcardNPCLogs;
    private string[] mCachedPostcardNPCDialogs;
    private float mDefaultZoom;
    /// <summary>
    /// Current coldness, eased toward mTargetColdness in Update. Below the summit the target comes
    /// from remapping height onto 0 to 1, and the effects key off FROSTY_COLDNESS and
    /// COLDNESS_THRESHOLD.
    /// </summary>
    private float mColdness;
    private float mTargetColdness;
    /// <summary>
    /// Eased floor under the wind volume, so the wind does not jump when the player crosses height
    /// 11.
    /// </summary>
    private float mMinWindSound;
    /// <summary>
    /// Count of worn items tagged tippyTopWarm, capped at maxRange by FineColdRange. It selects the
    /// height band in ranges, so the largest index read is maxRange + 1 = 4, the last slot of the
    /// five-entry array.
    /// </summary>
    private int mColdThreshold;
    private const int maxRange = 3;
    private PlayerAnimationLibrary.AnimationIdleHolder mIdleShivering;
    private PlayerAnimationLibrary.AnimationIdleHolder mIdleDefault;
    private GameObject mSummitBench;
    private GameObject mGelidiaBuyHook;
    /// <summary>
    /// When true, the bench cutscene starts without a frame and Update offers no skip prompt.
    /// </summary>
    private bool benchCutsceneOnce;
    /// <summary>
    /// Guards the InventoryManager event subscriptions so that reloading the region does not add
    /// the handlers twice; it is cleared when another scene loads.
    /// </summary>
    private bool mListeningForPlayerWornEvnts;

    /// <summary>
    /// Recipients of the postcards. The array index ties each NPC to its log key and dialogue key.
    /// ESChanged hands out Length - 1 postcards, which is 8 for the default nine entries.
    /// </summary>
    [SerializeField] NPCName[] mPostcardNPCS = new NPCName[] { NPCName.meed, NPCName.outgrid, NPCName.rugnolia, NPCName.tinstle, NPCName.bazil, NPCName.zuffle, NPCName.sprin, NPCName.churles, NPCName.dubble };
    /// <summary>
    /// Extra camera zoom reached at full coldness; LateUpdate adds none at or below
    /// FROSTY_COLDNESS.
    /// </summary>
    public float zoom = 10;
    [SerializeField] float mColdnessLerpRate = 1;
    /// <summary>
    /// Height bands: with k warm items, coldness rises from 0 at ranges[k] to 1 at ranges[k + 1].
    /// With no warm items it climbs between heights 13 and 20; with two it climbs between 34 and
    /// 51. FindCurrentHeightIndex reads the same values to pick the player's band.
    /// </summary>
    [SerializeField] float[] ranges = new float[5] { 13f, 20f, 34f, 51f, 60 };
    /// <summary>
    /// Wind volume floor used while the player is above height 11.
    /// </summary>
    const float WIND_VOL_MIN_BY_HEIGHT = 0.4f;
    /// <summary>
    /// Coldness at or above this makes SceneUpdate_TippyTop log a cold wall and start Shoo. Shoo
    /// stops walking the player down once coldness drops below it.
    /// </summary>
    const float COLDNESS_THRESHOLD = 0.95f;
    /// <summary>
    /// At or above this height, coldness follows the time of day instead of the bands, and the
    /// music target is silence.
    /// </summary>
    const float TIPPYTOP_Y_HEIGHT = 78.6f;
    /// <summary>
    /// Coldness from which the shiver idle, stamina drain, snow particles, extra zoom and thicker
    /// fog begin. The zoom and fog remap 0.5 to 1 onto 0 to 1.
    /// </summary>
    const float FROSTY_COLDNESS = 0.5f;
    /// <summary>
    /// Region NPCs whose schedules are cleared on initialization and whose scene objects are
    /// destroyed while the balloon arrives.
    /// </summary>
    [SerializeField] NPCName[] sceneNPCs = new NPCName[] { NPCName.tippytop_algud, NPCName.tippytop_brumallory, NPCName.tippytop_gelidia, NPCName.tippytop_lukold, NPCName.tippytop_rhimy };
    /// <summary>
    /// Fog density at zero coldness, the low end of the fog lerp in ModifyLighting.
    /// </summary>
    float mDefaultFogDensity = 0.003f;
    private LightingSystem mLighting;
    private ParticleSystem mColdSnowParticles;
    private Transform soundObj;
    private AudioSource soundSrc;
    /// <summary>
    /// Whether the shiver idle is applied, so the animation overrides change only when coldness
    /// crosses FROSTY_COLDNESS, not every frame.
    /// </summary>
    private bool mWasCold;

    private bool mMusicEnabled = true;

    /// <summary>
    /// Order matters because the code compares states with &gt;= and &lt;. For example, the trunk
    /// is removed once the state is rhimyTrunkOpen or later, and the Gelidia shop hook stays hidden
    /// before buyPickaxe.
    /// </summary>
    public enum EventState
    {
        none,
        algud,
        rhimy,
        rhimyTrunkOpen,
        brumallory,
        postcardQuest,
        seeBoulder,
        gelidia,
        buyPickaxe,
        boughtPickaxe,
        lukold,
        lukoldDeliverSoup,
        turnOn,
        turnedOn,
        done,
    }

    /// <summary>
    /// Creates the player thought lines with their localization keys and default English text; it
    /// must run before Shoo shows one.
    /// </summary>
    public static void LocalizeStrings() {
        needWarmerClothes = TextObject.Create("Region_Tippytop/needWarmerClothes", "I need to wear warmer clothes to continue", "");
        snowTooDeep = TextObject.Create("Region_Tippytop/snowTooDeep", "The snow is too deep, I need better gear!", "");
        tooCold = TextObject.Create("Region_Tippytop/tooCold", "I'm too cold to continue", "");
        boulderPickaxeNeeded = TextObject.Create("Region_Tippytop/needPickAxe", "You need a pickaxe to break this boulder.", "");
    }

    /// <summary>
    /// Registers the static instance and clears the current schedule of each region NPC; firstTime
    /// is not consulted.
    /// </summary>
    public override void InitializeEventChain(bool firstTime)
    {
        instance = this;

        for (int i = 0; i < sceneNPCs.Length; i++)
        {
            var npc = sceneNPCs[i];
            NPCStatus.Get(npc).currentSchedule = null;
        }
    }

    /// <summary>
    /// Trigger list for this region, passed to Trigger together with an area name in
    /// SceneUpdate_TippyTop.
    /// </summary>
    private TriggerList TL()
    {
        return EventLibrary.Get().tippyTop_triggers;
    }
    public EventTemplate ET()
    {
        return EventLibrary.Get().tippyTop;
    }

    /// <summary>
    /// Only the turnOn state starts the lever sequence; a pull in any other state does nothing.
    /// </summary>
    public void LeverPulled()
    {
        if (GetES() == EventState.turnOn)
        {
            StartCoroutine(PullLever());
        }
    }

    /// <summary>
    /// Cutscene for the tower switch. The handle is set to -50 degrees and tweened to +50 over 0.3
    /// s, and the state becomes turnedOn 0.2 s into that tween. After the tower light camera,
    /// particles and animation, the game returns to normal and the state becomes done, which
    /// AnySceneLoaded uses to replay the light on later visits.
    /// </summary>
    private IEnumerator PullLever()
    {
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene, 0);
        var lever = GameObject.FindObjectOfType<OobnetLever>();
        lever.handle.localEulerAngles = new Vector3(-50, 0, 0);
        CameraLerp.InstantSwitch(lever.transform, "lookAtLever");
        Player.instance.Teleport(lever.transform.Find("playerHook"));
        yield return new WaitForSeconds(1f);
        Player.instance.PA().PlayClip("leverPull");
        yield return new WaitForSeconds(1);

        float timing = 0.3f;
        lever.handle.ZKlocalEulersTo(new Vector3(50, 0, 0), timing).setEaseType(EaseType.QuadIn).start();
        yield return new WaitForSeconds(timing - 0.1f);
        SetES(EventState.turnedOn);
        yield return new WaitForSeconds(1.5f);
        var lightTarget = HelperMonkey.instance.FindTransform("towerLight");
        CameraLerp.InstantSwitch(lightTarget, ET().CameraSetting("towerLightCam"), false);
        yield return new WaitForSeconds(0.5f);
        lightTarget.GetComponentInChildren<ParticleSystem>().Play();
        lightTarget.GetComponentInChildren<TippyTopLightAnim>().Play();
        yield return new WaitForSeconds(3.5f);
        ServiceSingleton<GameManager>.I().GoToNormalState();
        CameraLerp.InstantDefault();
        SetES(EventState.done);
    }

    /// <summary>
    /// Returns three copies of the same day schedule for this scene and null for every other scene.
    /// </summary>
    internal static DaySchedule[] GetLighting(SceneTag sceneTag)
    {
        if (sceneTag == SceneTag.tippytop)
        {
            var day = EventLibrary.Get().tippyTop_lighting;
            return new DaySchedule[] { day, day, day };
        }

        return null;
    }

    public static EventState GetES()
    {
        return ManagerSingleton<QuestManager>.I().tippyTop_state;
    }
    /// <summary>
    /// Writes only when the state differs, but ESChanged runs on every call, even when the state is
    /// unchanged, so its side effects repeat.
    /// </summary>
    public void SetES(EventState state)
    {
        if (ManagerSingleton<QuestManager>.I().tippyTop_state != state)
            ManagerSingleton<QuestManager>.I().tippyTop_state = state;

        ESChanged(state);
    }
    /// <summary>
    /// Side effects tied to entering a state; only postcardQuest, buyPickaxe and lukoldDeliverSoup
    /// have any.
    /// </summary>
    void ESChanged(EventState state)
    {
        switch (state)
        {
            // Starts Brumallory's postcard quest and gives the player the postcards to deliver in
            // town.
            case EventState.postcardQuest:
                LogEvent(LOG_TALKED_TO_BRUMALLORY);
                var postcardsQS = GetPostcardQuestData();
                ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.tippytop_brumallory, postcardsQS);
                ManagerSingleton<InventoryManager>.I().playerInventory.Add(GetPostcardItem(), mPostcardNPCS.Length - 1);
                break;
            case EventState.buyPickaxe:
                LogEvent(LOG_TALKED_TO_GELIDIA);
                break;
            case EventState.lukoldDeliverSoup:
                LogEvent(LOG_TALKED_TO_LUKOLD);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Recounts worn warm-tagged items into mColdThreshold, stopping at maxRange. For example, four
    /// warm items still give 3, and a null worn list gives 0. It is called on scene load and after
    /// each wear or unwear.
    /// </summary>
    void FineColdRange()
    {
        mColdThreshold = 0;
        var worn = ManagerSingleton<InventoryManager>.I().wornItems;
        if (worn != null)
        {
            for (int i = 0; i < worn.Count; i++)
            {
                if (mColdThreshold == maxRange)
                {
                    break;
                }

                var cached = ManagerSingleton<InventoryManager>.I().wornItems[i];
                if (cached.IsTaggedAs(ItemTag.tippyTopWarm))
                {
                    mColdThreshold++;
                }
            }
        }
    }

    /// <summary>
    /// In the region scene it eases coldness, runs story triggers only in the normal game state,
    /// and polls the bench skip. In other scenes it only checks whether the tower town project
    /// should open.
    /// </summary>
    void Update()
    {
        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.tippytop)
        {
            UpdateTargetColdness();

            if (mTargetColdness != mColdness)
            {
                // Mathf.Lerp with rate times deltaTime closes a fraction of the gap each frame: at
                // rate 1 and 60 fps about 1.7 percent. Lerp clamps t, so a long frame at most
                // snaps coldness to its target.
                mColdness = Mathf.Lerp(mColdness, mTargetColdness, mColdnessLerpRate * Time.deltaTime);
            }


            if (ServiceSingleton<GameManager>.I().currentState == GameManager.GameState.normal)
            {
                SceneUpdate_TippyTop();
            }

            //if during bench cutscene, allow more user control
            if (!sitEnded && !benchCutsceneOnce && mIEBenchCutScene != null)
            {
                // While the bench cutscene runs, cancel opens a skip confirmation whose action
                // stops sitting. CancelSit, hooked to the bench's OnEndSit in AnySceneLoaded, sets
                // the flag that BenchWaitRoutine polls.
                InputController.GetInputObjects(
                    out var rewInput,
                    out Rewired.Player rewPlayer);
                if (ManagerSingleton<InputController>.I().CancelBtn(rewPlayer))
                {
                    var dialog = ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>();
                    dialog.Init("Skip cutscene?");
                    dialog.action += () =>
                    {
                        mSummitBench.GetComponentInChildren<FurnitureInteractable>().StopSitting();
                    };
                }
            }
        }
        else
        {
            // The tower project opens only when all four hold: it is inactive, this chain has not
            // started, the Pantsabear Hill chain is done, and enough overnight sleeps have passed.
            var ts = TownProjectState.Get(TownProjects.TownProjectTag.tippyTopTower);
            if (!ts.IsActive())
            {
                if (GetES() == EventState.none)
                {
                    if (EventChain_PantsabearHill.GetES() == EventChain_PantsabearHill.EventState.done)
                    {
                        if (ServiceSingleton<GameManager>.I().overnightSleepCounter >= ManagerSingleton<QuestManager>.I().tippytopBecomeActiveAfterSleepCount)
                        {
                            ts.MakeAvailable();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Applies coldness to camera zoom, wind volume and music volume after the frame's Update calls
    /// have run.
    /// </summary>
    private void LateUpdate()
    {
        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.tippytop)
        {
            //zoom player camera
            if (ServiceSingleton<GameManager>.I().currentState == GameManager.GameState.normal)
            {
                // Zoom remaps coldness 0.5..1 onto 0..1, and Mathf.Lerp clamps t. Coldness 0.75
                // gives the default plus half of zoom, and anything at or below 0.5 keeps the
                // default. If the setting had not been instanced before this clone, the camera
                // snaps to it at once.
                var wasNotInstanced = !CameraLerp.instance.cameraSetting.HasBeenInstanced();
                CameraLerp.instance.CloneSetting();
                float z = Mathf.Lerp(mDefaultZoom, mDefaultZoom + zoom, HelperMonkey.Remap(mColdness, FROSTY_COLDNESS, 1, 0, 1f));
                CameraLerp.instance.cameraSetting.zoom = z;

                if (wasNotInstanced)
                {
                    CameraLerp.instance.InstantSnapToState();
                }
            }


            //store and modifying wind sound
            {
                // The wind source is created once and follows the player. Its volume runs from the
                // eased floor at coldness 0 to 0.5 at coldness 1.
                if (soundObj == null)
                {
                    soundObj = Instantiate(EventLibrary.Get().tippyTopSoundPrefab).transform;
                    soundSrc = soundObj.GetComponent<AudioSource>();
                }

                soundObj.transform.position = Player.instance.transform.position;

                float minWindSound = Player.instance.transform.position.y > 11f ? WIND_VOL_MIN_BY_HEIGHT : 0;
                mMinWindSound = Mathf.Lerp(mMinWindSound, minWindSound, 1 * Time.deltaTime);
                soundSrc.volume = Mathf.Lerp(mMinWindSound, 0.5f, mColdness);
            }

            //store and modifying music
            {
                // Music eases toward silence at the summit and toward 1 - coldness below it, using
                // deltaTime as the lerp factor.
                var playerhY = Player.instance.transform.position.y;
                var track = ManagerSingleton<MusicManager>.I().GetTrack(ManagerSingleton<MusicManager>.I().currentMusic);
                if (track != null)
                {
                    var targetVolume = playerhY >= TIPPYTOP_Y_HEIGHT ? 0 : 1 - mColdness;
                    track.volume = Mathf.Lerp(track.volume, targetVolume, Time.deltaTime);
                    track.ApplyMasterVolume();
                }
            }
        }
    }
    /// <summary>
    /// Story triggers form one else-if chain, so at most one fires per frame, and each needs its
    /// state, its trigger area and its logs. The cold effects below run on every normal-state
    /// frame.
    /// </summary>
    void SceneUpdate_TippyTop()
    {
        if (GetES() == EventState.algud && Trigger("algudArea", TL()))
        {
            // Before the first talk the meeting cutscene plays; afterwards, entering the area
            // opens Algud's triggered dialogue.
            if (!Occured(LOG_TALKED_TO_ALGUD))
                TalkToAlgud();
            else
                DialogueHandler.I().BeginTriggeredDialogue(NPCController.Get(NPCName.tippytop_algud));
        }
        else if (GetES() == EventState.rhimy && Occured(LOG_HIT_FIRST_COLD_WALL) && !Occured(LOG_TALKED_TO_RHIMY) && Trigger("rhimyArea", TL()))
        {
            // Rhimy is met only after the first cold wall has been hit; the log keeps the cutscene
            // from repeating.
            NewCutsceneSystem.StaticGO(ET().Cutscene(CS_MEET_RHIMY));
            ManagerSingleton<QuestManager>.I().LogCustomQuestEvent(LOG_TALKED_TO_RHIMY);
        }
        else if (GetES() == EventState.brumallory && Occured(LOG_HIT_SECOND_COLD_WALL) && !Occured(LOG_TALKED_TO_BRUMALLORY) && Trigger("brumalloryArea", TL()))
        {
            // The move to postcardQuest waits for the cutscene's end, but the log is written at
            // once so this branch cannot fire again on the next frame.
            NewCutsceneSystem.StaticGO(ET().Cutscene(CS_MEET_BRUMALLORY));
            NewCutsceneSystem.instance.endAction_beforeFade += () =>
            {
                SetES(EventState.postcardQuest);
            };

            LogEvent(LOG_TALKED_TO_BRUMALLORY);
        }
        else if (GetES() == EventState.seeBoulder && Trigger("boulderBlockArea", TL()))
        {
            // Reaching the boulder only moves the state on; the Gelidia trigger becomes live from
            // the next frame.
            SetES(EventState.gelidia);
        }
        else if (GetES() == EventState.gelidia && Trigger("gelidiaArea", TL()) && !Occured(LOG_TALKED_TO_GELIDIA))
        {
            // The state is set to buyPickaxe at once, which logs the Gelidia talk through
            // ESChanged. The shop hook appears and the shop restocks only after the cutscene fades
            // out.
            NewCutsceneSystem.StaticGO(ET().Cutscene(CS_MEET_GELIDIA));
            NewCutsceneSystem.instance.endAction_afterFade += () =>
            {
                if (mGelidiaBuyHook != null)
                    mGelidiaBuyHook.SetActive(true);

                ManagerSingleton<ShopManager>.I().tippytopGelidiaShop.TryReplenish();
            };
            SetES(EventState.buyPickaxe);
        }
        else if ((GetES() == EventState.buyPickaxe || GetES() == EventState.boughtPickaxe) && Trigger("lukoldArea", TL()))
        {
            // Entering Lukold's area moves the state to lukold whether or not the pickaxe has been
            // bought.
            SetES(EventState.lukold);
        }
        else if (GetES() == EventState.lukold && Occured(LOG_HIT_THIRD_COLD_WALL) && Trigger("lukoldArea", TL()) && !Occured(LOG_TALKED_TO_LUKOLD))
        {
            // Lukold is met only after the third cold wall; entering lukoldDeliverSoup logs the
            // talk through ESChanged.
            NewCutsceneSystem.StaticGO(ET().Cutscene(CS_MEET_LUKOLD));
            SetES(EventState.lukoldDeliverSoup);
        }

        if (mColdness >= FROSTY_COLDNESS)
        {
            if (SystemToggle.Get().staminaDeplete)
            {
                // Drains stamina at 100 per second while frosty, if the system toggle allows it.
                ManagerSingleton<InventoryManager>.I().SetStaminaByDelta(Time.deltaTime * -100);
            }
        }

        // The idle holders are looked up once and reused for the shiver swap.
        if (mIdleShivering == null)
        {
            mIdleShivering = PlayerAnimationLibrary.Get().playerIdles[25];
        }

        if (mIdleDefault == null)
        {
            mIdleDefault = PlayerAnimationLibrary.Get().playerIdles[0];
        }

        // The stub clip, the idle override and a layer weight are switched together so the upper
        // body and the idle agree; mWasCold limits this to threshold crossings.
        if (mColdness >= FROSTY_COLDNESS && !mWasCold)
        {
            mWasCold = true;
            Player.instance.PA().OverrideController()["stubClip_player_upperBody2"] = mIdleShivering.clip;
            Player.instance.PA().OverrideIdleAnimation(mIdleShivering);
            Player.instance.PLC().SetWeights(5, 1);
        }
        else if (mColdness < FROSTY_COLDNESS && mWasCold)
        {
            mWasCold = false;
            Player.instance.PA().OverrideController()["stubClip_player_upperBody2"] = mIdleDefault.clip;
            Player.instance.PA().OverrideIdleAnimation(mIdleDefault);
            Player.instance.PLC().SetWeights(5, 0);
        }

        // A cold wall fires only while no Shoo is running and fewer than maxRange warm items are
        // worn. It logs the wall matching the current count if not yet logged, so with one warm
        // item the second wall is logged even if the first never was. Shoo then walks the player
        // back down.
        if (mColdness >= COLDNESS_THRESHOLD && mIEShoo == null)
        {
            if (mColdThreshold < maxRange)
            {
                if (!Occured(LOG_HIT_FIRST_COLD_WALL) && mColdThreshold == 0)
                {
                    LogEvent(LOG_HIT_FIRST_COLD_WALL);
                }
                else if (!Occured(LOG_HIT_SECOND_COLD_WALL) && mColdThreshold == 1)
                {
                    LogEvent(LOG_HIT_SECOND_COLD_WALL);
                }
                else if (!Occured(LOG_HIT_THIRD_COLD_WALL) && mColdThreshold == 2)
                {
                    LogEvent(LOG_HIT_THIRD_COLD_WALL);
                }

                mIEShoo = Shoo();
                StartCoroutine(mIEShoo);
            }
        }
    }

    /// <summary>
    /// Plays the meeting cutscene and logs the talk; both the area trigger and
    /// OverrideTalkAction_Instance call it.
    /// </summary>
    private void TalkToAlgud()
    {
        NewCutsceneSystem.StaticGO(ET().Cutscene(CS_MEET_ALGUD));
        ManagerSingleton<QuestManager>.I().LogCustomQuestEvent(LOG_TALKED_TO_ALGUD);
    }

    /// <summary>
    /// Above the summit height, the target is 0.45 when timeOfDayInTicks is from 420 to 1050
    /// inclusive, and 0.2 otherwise. Below it, height is remapped across the band for
    /// mColdThreshold: with one warm item, height 27 gives (27 - 20) / (34 - 20) = 0.5.
    /// </summary>
    void UpdateTargetColdness()
    {
        var pH = Player.instance.transform.position.y;
        if (pH >= TIPPYTOP_Y_HEIGHT)
        {
            var t = ServiceSingleton<GameManager>.I().timeOfDayInTicks;
            if (t >= 420 && t <= 1050)
            {
                mTargetColdness = FROSTY_COLDNESS - 0.05f;
            }
            else
            {
                mTargetColdness = 0.2f;
            }
        }
        else
        {
            mTargetColdness = HelperMonkey.Remap(pH, ranges[mColdThreshold], ranges[mColdThreshold + 1], 0, 1f);
        }
    }

    /// <summary>
    /// Scans from the top and returns the highest index whose bound the height exceeds, or 0 when
    /// none is exceeded. Height 40 gives 2, and heights 10 and 15 both give 0.
    /// </summary>
    int FindCurrentHeightIndex()
    {
        var pH = Player.instance.transform.position.y;

        for (int i = ranges.Length - 1; i >= 0; i--)
        {
            if (pH > ranges[i])
            {
                return i;
            }
        }

        return 0;
    }
    /// <summary>
    /// Acts only in the region scene. It moves the snow particles above the player, starts or stops
    /// them around FROSTY_COLDNESS, and blends the correction ramp, fog colour and fog density
    /// toward their cold versions by coldness. The lighting system and the particle instance are
    /// found or created once.
    /// </summary>
    public override void ModifyLighting(LightingSettings lightingSetting)
    {
        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() != SceneTag.tippytop) return;

        if (mLighting == null)
        {
            mLighting = UnityEngine.Object.FindObjectOfType<LightingSystem>();
        }

        var mix = GetColdness();

        if (mColdSnowParticles == null)
        {
            var snowParticles = Instantiate(EventLibrary.Get().tippyTopSnowParticlesPrefab).GetComponent<ParticleSystem>();
            mColdSnowParticles = snowParticles;
        }
        //must be over the player
        mColdSnowParticles.transform.position = Player.instance.transform.position + Vector3.up * 8;
        // While the player moves, the emitter is pushed 5 units ahead along the player's facing.
        if (Player.instance.IsPlayerMoving())
        {
            mColdSnowParticles.transform.position += Player.instance.transform.forward * 5;
        }


        var isPlaying = mColdSnowParticles.isPlaying;
        // Snow starts only when at least one warm item is worn and coldness is above 0.5, and it
        // stops once coldness falls below 0.5. In other cases the emitter keeps its current play
        // state.
        if (mix > FROSTY_COLDNESS && !isPlaying && mColdThreshold >= 1)
        {
            mColdSnowParticles.Play();
        }
        else if (mix < FROSTY_COLDNESS & isPlaying)
        {
            mColdSnowParticles.Stop();
        }

        var a = mLighting.templateRamp;
        var b = EventLibrary.Get().coldTextureRamp;
        lightingSetting.correctionRamp = LightingSystem.LerpedRamp_S(a, b, mix, mLighting.runTimeRamp);
        lightingSetting.fogColor = Color.Lerp(lightingSetting.fogColor, EventLibrary.Get().tippyTopColdFog, mix);
        // Fog density stays at the default up to coldness 0.5 and reaches the cold density at 1;
        // coldness 0.75 lands halfway.
        RenderSettings.fogDensity = Mathf.Lerp(mDefaultFogDensity, EventLibrary.Get().tippyTopColdFogDensity, HelperMonkey.Remap(mix, FROSTY_COLDNESS, 1, 0, 1f));
    }

    /// <summary>
    /// Entering the region scene rebuilds the scene's state from saved progress; loading any other
    /// scene drops the inventory subscriptions.
    /// </summary>
    public override void AnySceneLoaded(SceneTag s)
    {
        base.AnySceneLoaded(s);

        if (s == SceneTag.tippytop)
        {
            // Replays wear handling for the coat, hat and shoes already worn, so a state waiting
            // on one of them can advance on load. Find gives null for an item not worn, and
            // OnItemWear ignores null.
            OnItemWear(ManagerSingleton<InventoryManager>.I().wornItems.Find(x => x.referenceUUID == ITEM_COAT_GUID));
            OnItemWear(ManagerSingleton<InventoryManager>.I().wornItems.Find(x => x.referenceUUID == ITEM_HAT_GUID));
            OnItemWear(ManagerSingleton<InventoryManager>.I().wornItems.Find(x => x.referenceUUID == ITEM_SHOES_GUID));

            if (!mListeningForPlayerWornEvnts)
            {
                mListeningForPlayerWornEvnts = true;
                ManagerSingleton<InventoryManager>.I().OnItemWear += OnItemWear;
                ManagerSingleton<InventoryManager>.I().CanUnwearItem += CanUnwearItem;
                ManagerSingleton<InventoryManager>.I().OnItemUnwear += OnItemUnwear;
            }

            FineColdRange();

            var p = ManagerSingleton<UIManager>.I().GetPanel<UI_TippyTop>();

            // Coldness starts at its target below the summit instead of fading in, and at 0 on the
            // summit. The default zoom is captured here for LateUpdate's zoom lerp.
            UpdateTargetColdness();
            var pH = Player.instance.transform.position.y;
            mColdness = pH < TIPPYTOP_Y_HEIGHT ? mTargetColdness : 0;
            mDefaultZoom = CameraLerp.instance.cameraSetting.getZoom;
            mSummitBench = FindTransform("summitBench").gameObject;
            // Interacting with the bench starts the bench cutscene, and ending the sit cancels it.
            mSummitBench.GetComponentInChildren<FurnitureInteractable>().OnInteractedWithSuccess += OnSummitBenchInteractedWith;
            mSummitBench.GetComponentInChildren<FurnitureInteractable>().OnEndSit += CancelSit;

            var ch = UnityEngine.Object.FindObjectOfType<TippyTopRhimyTrunk>();
            // The trunk is removed once its cutscene has completed, and the Gelidia shop hook
            // stays hidden until buyPickaxe.
            if (GetES() >= EventState.rhimyTrunkOpen)
            {
                Destroy(ch.gameObject);
            }

            mGelidiaBuyHook = FindGelidiaShopTr().gameObject;
            if (GetES() < EventState.buyPickaxe)
            {
                mGelidiaBuyHook.SetActive(false);
            }

            // A finished chain replays the tower light that PullLever first switched on.
            if (GetES() == EventState.done)
            {
                var lightTarget = HelperMonkey.instance.FindTransform("towerLight");
                lightTarget.GetComponentInChildren<ParticleSystem>().Play();
                lightTarget.GetComponentInChildren<TippyTopLightAnim>().Play();
            }

            StartCoroutine(OnPostLoad());
        }
        else
        {
            if (mListeningForPlayerWornEvnts)
            {
                mListeningForPlayerWornEvnts = false;
                ManagerSingleton<InventoryManager>.I().OnItemWear -= OnItemWear;
                ManagerSingleton<InventoryManager>.I().CanUnwearItem -= CanUnwearItem;
                ManagerSingleton<InventoryManager>.I().OnItemUnwear -= OnItemUnwear;
            }
        }
    }

    WaitForEndOfFrame mFrameWait = new WaitForEndOfFrame();
    IEnumerator OnPostLoad()
    {
        yield return new WaitForSeconds(1);
        mMusicEnabled = true;
    }

    /// <summary>
    /// Ignores null. In rhimyTrunkOpen, wearing the coat completes the coat quest and moves the
    /// state to brumallory; a failure while completing is logged and does not stop the state
    /// change. In lukoldDeliverSoup, wearing the shoes moves the state to turnOn. Every non-null
    /// item triggers a warmth recount.
    /// </summary>
    void OnItemWear(WearableItem itm)
    {
        if (itm == null)
        {
            return;
        }

        if (GetES() == EventState.rhimyTrunkOpen)
        {
            if (itm.referenceUUID == ITEM_COAT_GUID)
            {
                try
                {
                    var q = EventLibrary.Get().tippytop_wearCoatQuest;
                    ManagerSingleton<QuestManager>.I().CompleteQuest(q.questData);
                }
                catch (System.Exception e)
                {
                    Debug.LogError(e);
                }
                SetES(EventState.brumallory);
            }
        }
        else if (GetES() == EventState.lukoldDeliverSoup)
        {
            if (itm.referenceUUID == ITEM_SHOES_GUID)
            {
                SetES(EventState.turnOn);
            }
        }

        FineColdRange();
    }

    /// <summary>
    /// Locks gear on by height band: the coat from index 1, the hat from 2 and the shoes from 3,
    /// with an error tip when removal is refused. At height 40 (index 2) the coat and hat stay on
    /// and the shoes may come off.
    /// </summary>
    bool CanUnwearItem(WearableItem itm)
    {
        var h = FindCurrentHeightIndex();

        if (itm.referenceUUID == ITEM_COAT_GUID && h >= 1)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(UI_ErrorTip.cantTakeItemOff.ToString());
            return false;
        }

        if (itm.referenceUUID == ITEM_HAT_GUID && h >= 2)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(UI_ErrorTip.cantTakeItemOff.ToString());
            return false;
        }

        if (itm.referenceUUID == ITEM_SHOES_GUID && h >= 3)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(UI_ErrorTip.cantTakeItemOff.ToString());
            return false;
        }

        return true;
    }

    /// <summary>
    /// Recounts warmth so coldness reflects the removed item.
    /// </summary>
    void OnItemUnwear(WearableItem itm)
    {
        FineColdRange();
    }

    public override bool DisallowDialogue_Instance(NPCName whom)
    {
        return base.DisallowDialogue_Instance(whom);
    }

    /// <summary>
    /// Outside the region, ending a postcard NPC's dialogue counts as a delivery only if that NPC
    /// is still owed a postcard and the first queued dialogue is their postcard dialogue, so
    /// ordinary chats do not count. A delivery logs it, consumes one postcard, and once every
    /// listed NPC is logged, marks subquest 0 done and raises an alert. In the region, ending
    /// Lukold's dialogue with the shoes in the clothing inventory logs the delivery.
    /// </summary>
    public override void DialogueEnded_Instance(NPCName whom)
    {
        if (!InTippyTopScene())
        {
            if (IsPostcardQuestActive())
            {
                for (int i = 0; i < mPostcardNPCS.Length; i++)
                {
                    if (whom == mPostcardNPCS[i])
                    {
                        var log = GetNPCPostcardLog(i);
                        if (!Occured(log))
                        {
                            if (DialogueHandler.I().talkyOrder[0].name == GetNPCPostcardDialogues(i))
                            {
                                LogEvent(log);
                                ManagerSingleton<InventoryManager>.I().playerInventory.ConsumeThis(GetPostcardItem(), 1);

                                if (CanPostcardComplete())
                                {
                                    var postCardQS = GetPostcardQuestInstance();
                                    postCardQS.SetManualNum(0, 1);
                                    postCardQS.TriggerUIAlert(false);
                                }
                            }
                        }
                    }
                }
            }
        }
        else 
        {
            if (whom == NPCName.tippytop_lukold)
            {
                if(ManagerSingleton<InventoryManager>.I().clothingInventory.Any(x => x != null && x.referenceUUID == ITEM_SHOES_GUID))
                {
                    LogEvent(LOG_DELIVERED_TO_LUKOLD);
                }
            }
        }

        base.DialogueEnded_Instance(whom);
    }

    /// <summary>
    /// Picks region NPC dialogue from logs and state; it returns null outside the scene or for
    /// other NPCs, which leaves the default dialogue in place. Rhimy, Brumallory, Gelidia and
    /// Lukold move from intro to return while their task is open, then to evergreens. Algud
    /// switches to evergreens once defeated.
    /// </summary>
    public override DialogueGroup OverrideDialogue_Instance(NPCName whom)
    {
        if (!InTippyTopScene())
        {
            return null;
        }

        switch (whom)
        {
            case NPCName.tippytop_algud:
                return Occured(LOG_DEFEATED_ALGUD) ? ET().NonDefaultDialogue(DG_ALGUD_EVERGREENS) : ET().NonDefaultDialogue(DG_ALGUD_BATTLE);
            case NPCName.tippytop_rhimy:
                return !Occured(LOG_TALKED_TO_RHIMY) ? ET().NonDefaultDialogue(DG_RHIMY_INTRO) : (GetES() >= EventState.rhimyTrunkOpen ? ET().NonDefaultDialogue(DG_RHIMY_EVERGREENS) : ET().NonDefaultDialogue(DG_RHIMY_RETURN));
            case NPCName.tippytop_brumallory:
                return !Occured(LOG_TALKED_TO_BRUMALLORY) ? ET().NonDefaultDialogue(DG_BRUMALLORY_INTRO) : (IsPostcardQuestActive() ? ET().NonDefaultDialogue(DG_BRUMALLORY_RETURN) : ET().NonDefaultDialogue(DG_BRUMALLORY_EVERGREENS));

            case NPCName.tippytop_gelidia:
                return !Occured(LOG_TALKED_TO_GELIDIA) ? ET().NonDefaultDialogue(DG_GELIDIA_INTRO) : (GetES() == EventState.buyPickaxe ? ET().NonDefaultDialogue(DG_GELIDIA_RETURN) : ET().NonDefaultDialogue(DG_GELIDIA_EVERGREENS));

            case NPCName.tippytop_lukold:
                return !Occured(LOG_TALKED_TO_LUKOLD) ? ET().NonDefaultDialogue(DG_LUKOLD_INTRO) : (Occured(LOG_DELIVERED_TO_LUKOLD) ? ET().NonDefaultDialogue(DG_LUKOLD_EVERGREENS) : ET().NonDefaultDialogue(DG_LUKOLD_RETURN));
            default:
                break;
        }

        return null;
    }

    /// <summary>
    /// In the listed town scenes, while the postcard quest is active, a postcard NPC beckons
    /// exactly until their postcard is logged; every other case defers to the base.
    /// </summary>
    public override bool NPCShouldBeckon_Instance(NPCName whom)
    {
        bool canTryToBeckon = false;
        var sceneTag = ServiceSingleton<GameManager>.I().WhatSceneAreWeIn();
        for (int i = 0; i < postCardScenes.Length; i++)
        {
            if (sceneTag == postCardScenes[i])
            {
                canTryToBeckon = true;
                break;
            }
        }

        if (canTryToBeckon)
        {
            if (IsPostcardQuestActive())
            {
                for (int i = 0; i < mPostcardNPCS.Length; i++)
                {
                    if (whom == mPostcardNPCS[i])
                    {
                        var log = GetNPCPostcardLog(i);

                        return !Occured(log);
                    }
                }
            }
        }


        return base.NPCShouldBeckon_Instance(whom);
    }

    /// <summary>
    /// Scenes in which postcard NPCs may beckon.
    /// </summary>
    SceneTag[] postCardScenes = new SceneTag[]
    {
        SceneTag.newBadgetown_whitebox,
        SceneTag.seedShop,
        SceneTag.clothingStore,
        SceneTag.furnitureShop,
        SceneTag.hairSalon,
        SceneTag.cafe,
        SceneTag.laboratory,
        SceneTag.townhall,
        SceneTag.policeOffice,
        SceneTag.mayorsOffice,
        SceneTag.mossprouts,
        SceneTag.heavenlyHome,
        SceneTag.arahsHouse,
        SceneTag.sprinsHouse,
        SceneTag.cozyHouse,
        SceneTag.peaksnubs,
        SceneTag.frunbunsClubhouse,
        SceneTag.danceBarn,
    };

    /// <summary>
    /// Outside the region nothing is overridden. Algud's first talk runs the meeting cutscene. Once
    /// subquest 0 is done but the quest is not, talking to Brumallory plays the completion
    /// cutscene; after its fade the quest completes and the state moves to seeBoulder.
    /// </summary>
    public override bool OverrideTalkAction_Instance(NPCName whom)
    {
        if (!InTippyTopScene())
        {
            return false;
        }

        QuestStatus qs = null;
        switch (whom)
        {
            case NPCName.tippytop_algud:
                {
                    if (!Occured(LOG_TALKED_TO_ALGUD))
                    {
                        TalkToAlgud();
                        return true;
                    }
                } 
                break;
            case NPCName.tippytop_brumallory:
                {
                    qs = GetPostcardQuestInstance();
                    if (qs != null && !qs.AllSubQuestsDone() && qs.SubQuestIsComplete(0))
                    {
                        NewCutsceneSystem.StaticGO(ET().Cutscene(CS_BRUMALLORY_COMPLETE));
                        NewCutsceneSystem.instance.endAction_afterFade += () =>
                        {
                            ManagerSingleton<QuestManager>.I().CompleteQuest(qs);
                            SetES(EventState.seeBoulder);
                        };

                        return true;
                    }
                } 
                break;
            default: break;
        }
        return base.OverrideTalkAction_Instance(whom);
    }


    bool InTippyTopScene()
    {
        return SceneTag.tippytop == ServiceSingleton<GameManager>.I().WhatSceneAreWeIn();
    }

    /// <summary>
    /// Losses change nothing, and the opponent is read from OobletManager. Beating Algud moves the
    /// state to rhimy, logs the win and force-loads the scene's NPCs.
    /// </summary>
    public override void ReturnedFromBattle_Instance(bool won)
    {
        if (!won)
        {
            return;
        }

        switch (ManagerSingleton<OobletManager>.I().playerLastBattledWhom)
        {
            case NPCName.tippytop_algud:
                {
                    SetES(EventState.rhimy);
                    LogEvent(LOG_DEFEATED_ALGUD);
                    ManagerSingleton<WorldManager>.I().ForceLoadNPCsInScene(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn());
                } break;

            // A won battle against NPCName.nobody is treated as a boulder herd; every boulder in the
            // scene is told it was defeated.
            case NPCName.nobody:
                {
                    var boulders = GameObject.FindObjectsOfType<TippyTopBoulder>();
                    foreach (var b in boulders)
                    {
                        b.OnHerdDefeated();
                    }
                } break;
            default:
                break;
        }
    }

    /// <summary>
    /// Set by BalloonExit_Instance and polled by _HideNPCsForBalloon to know when to bring the NPCs
    /// back.
    /// </summary>
    bool exitedBalloon = false;
    /// <summary>
    /// Completes the visit quest if the chain is at algud, the state that LaunchIntroCutscene sets.
    /// </summary>
    public override bool BalloonExit_Instance(SceneTag s)
    {
        exitedBalloon = true;

        if (GetES() == EventState.algud)
        {
            var q = EventLibrary.Get().tippyTop_visit.questData;
            ManagerSingleton<QuestManager>.I().CompleteQuest(q);
        }

        return base.BalloonExit_Instance(s);
    }

    public void ArriveBalloonRoutine()
    {
        if (!InTippyTopScene())
        {
            return;
        }

        StartCoroutine(_HideNPCsForBalloon());
    }

    /// <summary>
    /// Clears the flag first so an earlier exit cannot release the wait, then waits a frame and
    /// removes the region NPCs and their ooblets. It then waits for the balloon exit before
    /// refreshing all NPCs and, a frame later, reloading the scene's NPCs.
    /// </summary>
    IEnumerator _HideNPCsForBalloon()
    {
        exitedBalloon = false;
        yield return mFrameWait;

        for (int i = 0; i < sceneNPCs.Length; i++)
        {
            NPCStatus.Get(sceneNPCs[i]).npcInScene.DestroySelfAndOoblets();
        }

        while (!exitedBalloon)
        {
            yield return mFrameWait;
        }

        ManagerSingleton<WorldManager>.I().ForceRefreshAllNPCs();
        yield return mFrameWait;
        ManagerSingleton<WorldManager>.I().ForceLoadNPCsInScene(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn());
    }

    /// <summary>
    /// The bench music loop keeps waiting while the application is unfocused.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        hasFocus = focus;
    }

    /// <summary>
    /// Non-null while the bench cutscene runs. Update offers the skip prompt only then, and
    /// BenchWaitRoutine watches it to detect the end.
    /// </summary>
    IEnumerator mIEBenchCutScene;
    AudioSource benchMusic;
    bool sitEnded;
    /// <summary>
    /// Only records the request; BenchWaitRoutine stops the coroutine on its next frame.
    /// </summary>
    void CancelSit()
    {
        if (mIEBenchCutScene != null)
        {
            sitEnded = true;
        }
    }

    private void OnSummitBenchInteractedWith(PlayerInteraction i)
    {
        StartCoroutine(BenchWaitRoutine());
    }

    /// <summary>
    /// Saves the SFX mixer level before the cutscene ducks it, runs the cutscene, and stops it when
    /// sitEnded is set. Restoring the saved level and stopping the music afterwards covers both a
    /// finished and a cancelled cutscene, since cancelling can stop it mid-fade.
    /// </summary>
    IEnumerator BenchWaitRoutine()
    {
        float sfxVol = 0;
        var am = ServiceSingleton<AudioManager>.I();
        am.audioMixer.GetFloat("userSFXVolume", out sfxVol);

        mIEBenchCutScene = _BenchCutscene();
        StartCoroutine(mIEBenchCutScene);
        while (mIEBenchCutScene != null)
        {
            if (sitEnded)
            {
                sitEnded = false;
                StopCoroutine(mIEBenchCutScene);
                mIEBenchCutScene = null;
            }
            yield return null;
        }

        am.audioMixer.SetFloat("userSFXVolume", sfxVol);
        if (benchMusic != null)
        {
            benchMusic.Stop();
        }
    }

    bool hasFocus = true;
    /// <summary>
    /// Starts the bench animation and lowers the SFX mixer parameter by 17 over 4 seconds, then
    /// waits 3 seconds. It plays the summit music and waits until the track ends and the
    /// application has focus. Then it drops the frame and raises SFX back over 3 seconds. Clearing
    /// mIEBenchCutScene at the end lets BenchWaitRoutine finish.
    /// </summary>
    IEnumerator _BenchCutscene()
    {
        if (benchCutsceneOnce)
        {
            ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene_noFrame, 0f);
        }
        else
        {
            ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene, 0f);
        }

        mSummitBench.gameObject.GetComponentInChildren<Animator>().SetTrigger("start");

        Timer t = new Timer();
        float sfxVol = 0;
        var am = ServiceSingleton<AudioManager>.I();
        am.audioMixer.GetFloat("userSFXVolume", out sfxVol);
        var newVol = sfxVol - 17f;
        t.StartTimer(4);
        while (!t.IsFinished())
        {
            t.OnTick();
            am.audioMixer.SetFloat("userSFXVolume", Mathf.Lerp(sfxVol, newVol, t.GetCompletePercent()));
            yield return mWait;
        }

        am.audioMixer.SetFloat("userSFXVolume", newVol);
        yield return new WaitForSeconds(3);

        //Music
        benchMusic = ServiceSingleton<AudioManager>.I().Play2D(AudioLibrary.Get().tippyTopSummitMusic, 1, 1f);
        while (benchMusic.isPlaying || !hasFocus)
        {
            yield return mWait;
        }
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene_noFrame, 0f);

        t.StartTimer(3);
        while (!t.IsFinished())
        {
            t.OnTick();
            am.audioMixer.SetFloat("userSFXVolume", Mathf.Lerp(newVol, sfxVol, t.GetCompletePercent()));
            yield return mWait;
        }

        mIEBenchCutScene = null;
    }

    /// <summary>
    /// Removes fireflies in the region once the player is above height 11.
    /// </summary>
    public override void ModifyEnvironmentalParticleSystem(EnviroParticles_Props prop, ref float amount, EnviroParticles_Tag effectTag)
    {
        if (ServiceSingleton<GameManager>.I().currentScene == SceneTag.tippytop)
        {
            if (effectTag == EnviroParticles_Tag.fireflies)
            {
                if (Player.instance.transform.position.y > 11f)
                {
                    amount = 0;
                }
            }
        }
    }

    /// <summary>
    /// Static access for other systems; returns 0 before the chain is initialized.
    /// </summary>
    public static float GetColdness()
    {
        if (instance == null)
        {
            return 0;
        }

        return instance.mColdness;
    }

    /// <summary>
    /// Non-null while Shoo runs, which keeps SceneUpdate_TippyTop from starting another.
    /// </summary>
    IEnumerator mIEShoo;
    WaitForEndOfFrame mWait = new WaitForEndOfFrame();
    /// <summary>
    /// After a third of a second the player loses control and walks toward the mountain base until
    /// arriving or until coldness drops below COLDNESS_THRESHOLD. The path is then reset, mIEShoo
    /// cleared and a thought line chosen by height shown. Control returns once its bubble closes.
    /// </summary>
    IEnumerator Shoo()
    {
        Timer shooWaitTimer = new Timer();
        shooWaitTimer.StartTimer(0.33f);
        while (!shooWaitTimer.IsFinished())
        {
            shooWaitTimer.OnTick();
            yield return null;
        }

        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene_noFrame, 0f);
        var mountainBaseTr = FindTransform("hk_mountainBase");
        Player.instance.SetPathTarget(mountainBaseTr.position, false);
        while (!Player.instance.ReachedTarget())
        {
            if (GetColdness() < COLDNESS_THRESHOLD)
            {
                break;
            }
            yield return null;
        }
        Player.instance.navMeshAgent.ResetPath();
        mIEShoo = null;
        DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, GetShooString(), zoom: DialogueHandler.ZoomType.none, travelMode: DialogueHandler.TravelMode.playerStay);
        while (ManagerSingleton<UIManager>.I().GetOpenPanel<UI_DialogueBubble_Player>() != null)
        {
            yield return null;
        }
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal, 0f);
    }

    /// <summary>
    /// Height index 0 or 1 asks for warmer clothes, 2 says the snow is too deep, and anything else
    /// says it is too cold; height 40 gives index 2.
    /// </summary>
    string GetShooString()
    {
        var h = FindCurrentHeightIndex();

        switch (h)
        {
            case 0:
            case 1:
                return needWarmerClothes.ToString();
            case 2:
                return snowTooDeep.ToString();
            case 3:
            default:
                return tooCold.ToString();
        }
    }

    /// <summary>
    /// Fades out, enters the cutscene state and fades back in without waiting. It completes Rhimy's
    /// quest through the return dialogue's associated quest and runs the trunk thaw. Before the
    /// completion cutscene fades, Rhimy gets the coat and moves to the finished spot, the trunk is
    /// destroyed and the state becomes rhimyTrunkOpen.
    /// </summary>
    public IEnumerator OnRhimyTrunkOpen()
    {
        yield return StartCoroutine(FadeInFadeOut.I().BeginFadeToBlack(0.65f, 0, FadeInFadeOut.fademode.circle, null));
        yield return new WaitForSeconds(1);
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene, 0f);
        StartCoroutine(FadeInFadeOut.I().BeginFadeToNotBlack(0.65f, 0, FadeInFadeOut.fademode.circle, null));

        var rhimyQS = ET().NonDefaultDialogue(DG_RHIMY_RETURN).associatedQuest;
        ManagerSingleton<QuestManager>.I().CompleteQuest(rhimyQS.questData);
        TippyTopRhimyTrunk trunk = UnityEngine.Object.FindObjectOfType<TippyTopRhimyTrunk>();
        yield return StartCoroutine(trunk.StartTrunkThawCutscene());

        NewCutsceneSystem.StaticGO(ET().Cutscene(CS_RHIMY_COMPLETE));
        NewCutsceneSystem.instance.endAction_beforeFade += () =>
        {
            var rhimyNPC = UnityEngine.Object.FindObjectOfType<NPC_Rhimy>();
            if (rhimyNPC != null)
            {
                rhimyNPC.ToggleCoat(true);
                var finPos = HelperMonkey.I().FindTransform("rhimy_finished");

                rhimyNPC.gameObject.GetComponent<NPCController>().Teleport(finPos);
            }

            Destroy(trunk.gameObject);
            SetES(EventState.rhimyTrunkOpen);
        };
    }

    /// <summary>
    /// First reward of the postcard collection; the as cast gives null if that item is not a
    /// CollectableItem.
    /// </summary>
    CollectableItem GetPostcardItem()
    {
        return ItemLibrary.Get().GetItemCollection(BRUMALLORY_ITEM_COLLECTION).itemsAsReward[0].item as CollectableItem;
    }

    QuestStatus GetPostcardQuestData()
    {
        return EventLibrary.Get().tippytop_deliverPostcards;
    }

    /// <summary>
    /// Live quest looked up by the template's data GUID; IsPostcardQuestActive treats null as
    /// inactive.
    /// </summary>
    QuestStatus GetPostcardQuestInstance()
    {
        return ManagerSingleton<QuestManager>.I().GetQuestByDataGUID(GetPostcardQuestData().questData.referenceUUID);
    }

    /// <summary>
    /// Carries the NPC from OverrideNPCDetermineAction to LaunchPostcardDialogue, which clears it
    /// after use.
    /// </summary>
    NPCController mCachedDetermineActionNPC;
    /// <summary>
    /// Button 1 on a postcard NPC still owed a card, while the quest is active, queues the postcard
    /// dialogue. Button 0 on Tinstle while the tower project is available queues the project
    /// prompt. It returns true only when it has attached one of these completion actions.
    /// </summary>
    public override bool OverrideNPCDetermineAction(NPCController npcCtrl, PlayerInteraction i)
    {
        if (i.btnPress == 1)
        {
            if (IsPostcardQuestActive())
            {
                if (CanGivePostcardToNPC(npcCtrl.whom))
                {
                    mCachedDetermineActionNPC = npcCtrl;
                    i.completeAction += LaunchPostcardDialogue;
                    return true;
                }
            }
        }
        else if (i.btnPress == 0 && npcCtrl.whom == NPCName.tinstle)
        {
            if (TownProjectState.Get(TownProjects.TownProjectTag.tippyTopTower).Status == TownProjects.TownProjectStatus.available)
            {
                i.completeAction += LaunchDialogue;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Confirming the prompt begins the tower project.
    /// </summary>
    public void LaunchDialogue(PlayerInteraction i)
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTaskInitiate>().Init(TownProjects.TownProjectTag.tippyTopTower, transform.parent);
        UI_TinstleTaskInitiate.instance.action += () =>
        {
            TownProjectState.Get(TownProjects.TownProjectTag.tippyTopTower).Begin();
        };
    }

    /// <summary>
    /// After the intro cutscene, before its fade, the chain moves to algud.
    /// </summary>
    public void LaunchIntroCutscene()
    {
        NewCutsceneSystem.StaticGO(ET().Cutscene(CS_TINSTLE_FETCH_PLAYER));

        NewCutsceneSystem.instance.endAction_beforeFade += () =>
        {
            SetES(EventState.algud);
        };
    }

    /// <summary>
    /// Launches the postcard dialogue matching the cached NPC, then clears the cache; an NPC not in
    /// the list gets nothing.
    /// </summary>
    void LaunchPostcardDialogue(PlayerInteraction interact)
    {
        if (mCachedDetermineActionNPC == null)
        {
            return;
        }

        for (int i = 0; i < mPostcardNPCS.Length; i++)
        {
            if (mPostcardNPCS[i] == mCachedDetermineActionNPC.whom)
            {
                mCachedDetermineActionNPC.LaunchTalkDialogue(ET().NonDefaultDialogue(GetNPCPostcardDialogues(i)));
                break;
            }
        }
        mCachedDetermineActionNPC = null;
    }

    /// <summary>
    /// False for NPCs not in the list; otherwise true until their postcard is logged.
    /// </summary>
    public bool CanGivePostcardToNPC(NPCName whom)
    {
        for (int i = 0; i < mPostcardNPCS.Length; i++)
        {
            if (whom == mPostcardNPCS[i])
            {
                return !Occured(GetNPCPostcardLog(i));
            }
        }

        return false;
    }

    /// <summary>
    /// Active means the quest has begun and not all of its subquests are done.
    /// </summary>
    public bool IsPostcardQuestActive()
    {
        var postCardQS = GetPostcardQuestInstance();
        if (postCardQS == null)
        {
            return false;
        }

        return postCardQS.hasBegun && !postCardQS.AllSubQuestsDone();
    }

    /// <summary>
    /// True only when every listed NPC's postcard log has occurred.
    /// </summary>
    bool CanPostcardComplete()
    {
        for (int i = 0; i < mPostcardNPCS.Length; i++)
        {
            var log = GetNPCPostcardLog(i);

            if (!Occured(log))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The index must be within mPostcardNPCS; the key cache is built on first use.
    /// </summary>
    string GetNPCPostcardLog(int index)
    {
        if (mCachedPostcardNPCLogs == null)
        {
            mCachedPostcardNPCLogs = new string[mPostcardNPCS.Length];
            for (int i = 0; i < mCachedPostcardNPCLogs.Length; i++)
            {
                mCachedPostcardNPCLogs[i] = string.Format(LOG_POSTCARD_FORMAT, mPostcardNPCS[i].ToString());
            }
        }

        return mCachedPostcardNPCLogs[index];
    }

    string GetNPCPostcardDialogues(int index)
    {
        if (mCachedPostcardNPCDialogs == null)
        {
            mCachedPostcardNPCDialogs = new string[mPostcardNPCS.Length];
            for (int i = 0; i < mCachedPostcardNPCDialogs.Length; i++)
            {
                mCachedPostcardNPCDialogs[i] = string.Format(DG_POSTCARD_FORMAT, mPostcardNPCS[i].ToString());
            }
        }

        return mCachedPostcardNPCDialogs[index];
    }

    /// <summary>
    /// Rockstack discovery is held in one log key, read here and set by DidFindRockstack.
    /// </summary>
    public bool FoundRockstack()
    {
        return Occured(LOG_FOUND_FIRST_ROCKSTACK);
    }

    public void DidFindRockstack()
    {
        LogEvent(LOG_FOUND_FIRST_ROCKSTACK);
    }

    QuestStatus GetDroostalQuestData()
    {
        return EventLibrary.Get().tippytop_deliverDroostals;
    }

    QuestStatus GetDoorstalQuestInstance()
    {
        return ManagerSingleton<QuestManager>.I().GetQuestByDataGUID(GetDroostalQuestData().questData.referenceUUID);
    }

    /// <summary>
    /// Hook object shown or hidden to gate access to the Gelidia shop.
    /// </summary>
    Transform FindGelidiaShopTr()
    {
        return FindTransform("tippytopGelidiaShop_hk00");
    }

    /// <summary>
    /// Interacting with the sales stand opens Gelidia's dialogue.
    /// </summary>
    public void InteractedWithSalesStand(PlayerInteraction i)
    {
        NPCStatus.Get(NPCName.tippytop_gelidia).npcInScene.LaunchDialogue(i);
    }

    /// <summary>
    /// Buying the pickaxe during buyPickaxe moves the state to boughtPickaxe; the base then handles
    /// the purchase as usual.
    /// </summary>
    public override void OnPurchaseItem(CollectableItem item)
    {
        if (GetES() == EventState.buyPickaxe && item.referenceUUID == ITEM_PICKAXE_GUID)
        {
            SetES(EventState.boughtPickaxe);
        }
        base.OnPurchaseItem(item);
    }

    /// <summary>
    /// True when this chain is done and the Oobnet chain is not.
    /// </summary>
    public override bool IsAlmostFinished()
    {
        return GetES() == EventState.done && EventChain_Oobnet.GetES() < EventChain_Oobnet.EventState.done;
    }
}
