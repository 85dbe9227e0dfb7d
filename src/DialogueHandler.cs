/*
 * Starts and ends NPC conversations. Each entry point stops the player, switches GameManager into
 * the dialogue state and records the speaking NPC in currentNPC. It then places player and NPC
 * using two reusable helper transforms, polls until DialogueHelper.instance is null, and calls
 * DialogueHelper.I().ShowDialogue. JustSpeak and its string variants first install a single-group
 * talky order and reset that speaker's DialogueStatus to the group's first node. Text substitution
 * relies on two parallel string lists kept on GameManager, filled by AddStringReplacer and applied
 * by TextReplacer. EndDialogue clears the static speaker fields on DialogueGroup, moves to the
 * requested state and resets the camera when returning to normal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DialogueHandler : MonoBehaviour
{
    /// <summary>
    /// Filled lazily by I(); Awake does not assign it.
    /// </summary>
    public static DialogueHandler instance;

    [NonSerialized] public NPCController currentNPC;
    [NonSerialized] public DialogueGroup lateTalky;
    [NonSerialized] public DialogueGroup[] talkyOrder;
    [NonSerialized] public int talkyIndex;
    /// <summary>
    /// Static, so it outlives any one handler; JustSpeak and BeginCutsceneDialogue set it, and
    /// EndDialogue resets it to none.
    /// </summary>
    public static ZoomType zoomDialogue;

    /// <summary>
    /// Created on first use by CreateHelpers and then moved and reused for every later
    /// conversation, never recreated while non-null.
    /// </summary>
    public Transform npcStandHelper, playerStandHelper;

    public DialogueStatus currentDialogue_inst_doNotSave;
    public NPCName whoIsCurrentlyTalking_inst_doNotSave;
    public NPCName[] whoElseIsCurrentlyTalking_inst_doNotSave;

    /// <summary>
    /// Lookup order is the cached field, then a scene search, then a fresh GameObject named
    /// "DialogueHandler", so the result is never null; a created instance runs Awake and thus
    /// SingletonBehaviour.
    /// </summary>
    public static DialogueHandler I()
    {
        if (instance == null)
        {
            instance = FindObjectOfType<DialogueHandler>();
        }
        if (instance == null)
        {
            instance = new GameObject().AddComponent<DialogueHandler>();
            instance.gameObject.name = "DialogueHandler";
        }
        return instance;
    }

    /// <summary>
    /// Marks the object to survive scene loads, but destroys it unless the scene holds exactly one
    /// WorldManager.
    /// </summary>
    private void SingletonBehaviour()
    {
        DontDestroyOnLoad(this.gameObject);
        if (FindObjectsOfType<WorldManager>().Length != 1)
        {
            Destroy(this.gameObject);
        }
    }

    void Awake()
    {
        SingletonBehaviour();
    }

    /// <summary>
    /// TeachNodesAboutParent runs before the group becomes the whole talky order, and talkyIndex is
    /// rewound so playback starts at this single group.
    /// </summary>
    public static void HijackTalkyOrder(DialogueGroup dg)
    {
        dg.TeachNodesAboutParent();

        I().talkyOrder = new DialogueGroup[] { dg };

        I().talkyIndex = 0;
    }

    /// <summary>
    /// The text is stored under the "[autoReplace]" key, so it appears wherever the supplied
    /// group's lines contain that key once TextReplacer runs; a later call overwrites the earlier
    /// text instead of adding a second entry.
    /// </summary>
    public void JustSpeak_String_SupplyDG(NPCName whom, string text, DialogueGroup dg, ZoomType zoom = ZoomType.none, TravelMode travelMode = TravelMode.playerStay)
    {
        DialogueHandler.I().AddStringReplacer("[autoReplace]", text);
        JustSpeak(whom, dg, zoom, travelMode);
    }

    public void JustSpeak_String(NPCName whom, string text, ZoomType zoom = ZoomType.none, TravelMode travelMode = TravelMode.playerStay)
    {
        DialogueGroup dg_toActivate;

        // The player's thoughts use a separate auto-replace group from NPCLibrary; every other
        // speaker shares autoReplaceDialogue.
        if (whom == NPCName.playersOwnThoughts)
        {
            dg_toActivate = NPCLibrary.Get().autoReplaceDialogue_player;
        }
        else
        {
            dg_toActivate = NPCLibrary.Get().autoReplaceDialogue;
        }

        JustSpeak_String_SupplyDG(whom, text, dg_toActivate, zoom, travelMode);
    }

    /// <summary>
    /// With a null group, the existing talky order and status stay untouched and only zoom and
    /// travel handling run; otherwise SetDealio is called with reset true, so the group restarts at
    /// its first node even if already assigned.
    /// </summary>
    public void JustSpeak(NPCName whom, DialogueGroup say, ZoomType zoom = ZoomType.none, TravelMode travelMode = TravelMode.playerStay)
    {
        if (say != null)
        {
            HijackTalkyOrder(say);

            SetDealio(say, whom, true);
        }

        zoomDialogue = zoom;

        // playerStay takes the cutscene path with no walking and is the only case that passes zoom
        // on; the other modes go through BeginTriggeredDialogue with the teleport or walkNPC flag.
        switch (travelMode)
        {
            case TravelMode.playerWalk:
                BeginTriggeredDialogue(NPCController.Get(whom));
                break;
            case TravelMode.playerStay:
                BeginCutsceneDialogue(whom, zoom);
                break;
            case TravelMode.playerTeleport:
                BeginTriggeredDialogue(NPCController.Get(whom), true);
                break;
            case TravelMode.npcWalk:
                BeginTriggeredDialogue(NPCController.Get(whom), false, true);
                break;
        }
    }

    /// <summary>
    /// WorldEventChain gets first claim on the post-battle moment; when it returns true nothing
    /// else happens here, and the won flag is used only by that check.
    /// </summary>
    public void PostBattleDialogue(NPCName whom, bool won)
    {
        if (WorldEventChain.OverridePostBattleDialogue(whom, won))
        {
            return;
        }

        BeginTriggeredDialogue(NPCController.Get(whom));
    }

    /// <summary>
    /// A null controller from NPCController.Get is tolerated: currentNPC becomes null, the stand
    /// step is skipped, and EndDialogue later skips the NPC's end routine.
    /// </summary>
    public void BeginCutsceneDialogue(NPCName who, ZoomType zoom = ZoomType.none)
    {
        NPCController target = NPCController.Get(who);
        zoomDialogue = zoom;
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.dialogue);
        currentNPC = target;
        Player.instance.navMeshAgent.isStopped = true;
        Player.instance.navMeshAgent.velocity = Vector3.zero;

        if (target != null)
        {
            target.MakeNPCStandForDialogue();
        }

        StartCoroutine(JustDialogue(who));
    }

    /// <summary>
    /// Polls once per frame until DialogueHelper.instance is null before opening the window for
    /// who.
    /// </summary>
    IEnumerator JustDialogue(NPCName who)
    {
        while (DialogueHelper.instance != null)
        {
            yield return null;
        }
        DialogueHelper.I().ShowDialogue(who);
    }

    /// <summary>
    /// npc must be non-null because npc.whom is read on the first line; the 0.5 passed to either
    /// coroutine delays movement until after the voice and waving gesture have started.
    /// </summary>
    public void BeginTriggeredDialogue(NPCController npc, bool teleportPlayer = false, bool walkNPC = false)
    {
        ServiceSingleton<AudioManager>.I().PlayByVoiceTag(StaticNPCData.Get(npc.whom).voiceTag);

        npc.PerformGesture(DialogueGroup.DialogueGesture.waving, DialogueGroup.DialogueFX.alarmed);
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.dialogue);
        currentNPC = npc;
        // isStopped is touched only while the agent is on a NavMesh, but velocity is zeroed in
        // every case.
        if (Player.instance.navMeshAgent.isOnNavMesh)
        {
            Player.instance.navMeshAgent.isStopped = true;
        }
        Player.instance.navMeshAgent.velocity = Vector3.zero;
        npc.MakeNPCStandForDialogue();

        if (!walkNPC)
        {
            StartCoroutine(RunPlayerToNPCAndBeginDialogue(npc, 0.5f, true, teleportPlayer));
        }
        else
        {
            StartCoroutine(RunNPCToPlayerAndBeginDialogue(npc, 0.5f));
        }
    }

    /// <summary>
    /// Passes a zero wait and logTalkStat true, so player-initiated talks are counted; the quick
    /// path below skips walking and that stat and opens the window without polling
    /// DialogueHelper.instance.
    /// </summary>
    public void BeginVoluntaryDialogue(NPCController npc, bool npcCanSwivel = true)
    {
        currentNPC = npc;
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.dialogue);
        npc.MakeNPCStandForDialogue();
        Player.instance.navMeshAgent.isStopped = true;
        Player.instance.navMeshAgent.velocity = Vector3.zero;

        if (WorldEventChain.QuickNoWalkDialogue(npc.whom))
        {
            // no need to walk, we're going to cut to printosaurus anyway
            DialogueHelper.I().ShowDialogue(npc.whom);
            return;
        }

        StartCoroutine(RunPlayerToNPCAndBeginDialogue(npc, 0f, npcCanSwivel, false, true));
    }

    bool PlayerIsNearPoint(Vector3 position)
    {
        // Arrival threshold is 0.6 units as measured by HelperMonkey.FlattenedDistance, looser
        // than the 0.2 used by PlayerIsAtStandPoint.
        return HelperMonkey.FlattenedDistance(Player.instance.transform.position, position) < .6f;
    }

    /// <summary>
    /// Pulls the rotation back toward a pure yaw so it lies about maximumAngleOffset from it.
    /// Example: desired 0, max 30, current 90 gives ratio 1/3, and Lerp(desired, current, 1/3)
    /// lands near 30 degrees (Lerp is not exactly angular). Rotations already within the limit are
    /// left untouched.
    /// </summary>
    public static void ClampRot(Transform target, float desiredYEuler, float maximumAngleOffset)
    {
        Quaternion current = target.rotation;
        Quaternion desired = Quaternion.Euler(0f, desiredYEuler, 0f);
        float angle = Quaternion.Angle(current, desired);

        if (angle > maximumAngleOffset)
        {
            // target is too far away from desired
            // spin back
            float ratio = (maximumAngleOffset) / angle;
            target.rotation = Quaternion.Lerp(desired, target.rotation, ratio);
        }
    }

    /// <summary>
    /// The NPC helper sits on hook and faces the player, limited to the scene orientation plus or
    /// minus its allowed offset. The player helper goes 2 units in front of it and 0.5 to its
    /// right, facing back at hook. Example: NPC helper at the origin facing +z puts the player
    /// helper at (0.5, 0, 2), looking toward the origin.
    /// </summary>
    public void CreateHelpers(Transform hook)
    {
        if (npcStandHelper == null)
        {
            npcStandHelper = new GameObject().transform;
        }
        if (playerStandHelper == null)
        {
            playerStandHelper = new GameObject().transform;
        }
        npcStandHelper.position = hook.position;
        // The look target takes the helper's own height so the helper only yaws.
        npcStandHelper.LookAt(new Vector3(Player.instance.transform.position.x, npcStandHelper.position.y, Player.instance.transform.position.z));
        ClampRot(npcStandHelper, SceneInfo.Current().sceneOrientation, SceneInfo.Current().sceneOrientation_maxOffset);

        playerStandHelper.position = npcStandHelper.transform.position + (npcStandHelper.transform.forward * 2f) + (npcStandHelper.transform.right * 0.5f);
        Vector3 playerLookat = hook.position - playerStandHelper.position;
        playerLookat.y = 0f;
        playerStandHelper.rotation = Quaternion.LookRotation(playerLookat);
    }

    /// <summary>
    /// Sequence: build helpers, optional wait, turn the NPC, send or teleport the player, wait up
    /// to 2.5 s for arrival, settle 0.5 s, wait for any DialogueHelper to clear, then show. Hitting
    /// the timeout still starts the dialogue from wherever the player stopped.
    /// </summary>
    public IEnumerator RunPlayerToNPCAndBeginDialogue(NPCController npc, float waitTime = 0f, bool npcCanSwivel = true, bool teleportPlayer = false, bool logTalkStat = false)
    {
        CreateHelpers(npc.transform);
        if (waitTime > 0f)
        {
            yield return new WaitForSeconds(waitTime);
        }

        // With npcCanSwivel false the NPC keeps its current facing, though the player still goes
        // to the helper computed from it.
        if (npcCanSwivel)
        {
            npc.StandAtPoint(npcStandHelper, false);
        }

        if (!teleportPlayer)
        {
            Player.instance.SetPathTargetWithFixedOrientation(playerStandHelper.position, playerStandHelper.position + playerStandHelper.forward);
        }
        else
        {
            // Teleport places the player on the helper instead of pathing there.
            Player.instance.Teleport(playerStandHelper);
        }

        float timeout = Time.time + 2.5f;

        while (!PlayerIsNearPoint(playerStandHelper.position))
        {
            if (Time.time > timeout)
            {
                break;
            }

            yield return null;
        }

        // Gives the player a moment to settle after arriving or timing out before the window
        // appears.
        yield return new WaitForSeconds(0.5f);

        while (DialogueHelper.instance != null)
        {
            yield return null;
        }

        DialogueHelper.I().ShowDialogue(npc.whom);

        // Logged only after ShowDialogue, and only for voluntary talks.
        if (logTalkStat)
        {
            NPCStatus.Get(npc.whom).LogStats_SpokenTo();
        }
    }

    /// <summary>
    /// Reverses the roles: the camera snaps to the NPC, and the helpers are built around the
    /// player, so npcStandHelper sits on the player's position and playerStandHelper lies 2 units
    /// ahead of it, where the NPC is sent.
    /// </summary>
    public IEnumerator RunNPCToPlayerAndBeginDialogue(NPCController npc, float waitTime = 0f, bool npcCanSwivel = true)
    {
        CameraLerp.instance.ChangeTarget(npc.transform);
        CameraLerp.instance.InstantSnapToState();


        CreateHelpers(Player.instance.transform);

        if (waitTime > 0f)
        {
            yield return new WaitForSeconds(waitTime);
        }

        if (npcCanSwivel)
        {
            npc.StandAtPoint(playerStandHelper, true);
        }

        // Paths the player onto npcStandHelper, i.e. roughly its own spot, only to fix its facing
        // along that helper's forward.
        Player.instance.SetPathTargetWithFixedOrientation(npcStandHelper.position, npcStandHelper.position + npcStandHelper.forward);

        float timeout = Time.time + 10f;

        // Arrival is judged by the NPC reaching its target, with a 10 s limit because the NPC may
        // have further to travel.
        while (!npc.ReachedTarget())
        {
            if (Time.time > timeout)
            {
                break;
            }

            yield return null;
        }

        yield return new WaitForSeconds(0.5f);

        while (DialogueHelper.instance != null)
        {
            yield return null;
        }

        DialogueHelper.I().ShowDialogue(npc.whom);
    }

    public IEnumerator FixedNPCBeginDialogueRoutine(NPCController npc)
    {
        // Stand point is 2 units in front of the NPC and 0.7 to its right, and the player is
        // oriented toward the NPC's position.
        Vector3 standPosition = npc.transform.position + (npc.transform.forward * 2f) + (npc.transform.right * 0.7f);

        Player.instance.SetPathTargetWithFixedOrientation(standPosition, npc.transform.position);

        float timeout = Time.time + 10f;

        while (!PlayerIsNearPoint(standPosition))
        {
            if (Time.time > timeout)
            {
                break;
            }

            yield return null;
        }

        Transform chath = new GameObject("hedhuk").transform;
        chath.position = new Vector3(npc.transform.position.x, npc.neck.position.y, npc.transform.position.z);
        chath.rotation = npc.transform.rotation;

        yield return new WaitForSeconds(0.5f);

        while (DialogueHelper.instance != null)
        {
            yield return null;
        }

        DialogueHelper.I().ShowDialogue(npc.whom);
    }

    /// <summary>
    /// The speaker comes from the static fields on DialogueGroup, not from currentNPC. If anything
    /// throws, the error is reported and those two fields are still reset, but the state change and
    /// camera reset may not have happened; currentNPC is not cleared on either path.
    /// </summary>
    public void EndDialogue(GameManager.GameState toState = GameManager.GameState.normal, bool snapCamera = true)
    {
        try
        {
            // Captured before the reset below so WorldEventChain.DialogueEnded is told who just
            // finished.
            NPCName was = DialogueGroup.whoIsCurrentlyTalking;
            if (DialogueGroup.whoIsCurrentlyTalking != NPCName.playersOwnThoughts)
            {
                if (currentNPC != null)
                {
                    // Runs on the NPC's own MonoBehaviour, so the NPC's wind-down proceeds
                    // independently of this handler.
                    currentNPC.StartCoroutine(currentNPC.EndDialogue());
                }
            }
            if (DialogueGroup.whoElseIsCurrentlyTalking != null)
            {
                // The array is copied and the static field nulled before iterating, so the loop
                // works from a fixed list.
                NPCName[] whoElse = DialogueGroup.whoElseIsCurrentlyTalking;
                DialogueGroup.whoElseIsCurrentlyTalking = null;
                for (int i = 0; i < whoElse.Length; i++)
                {
                    NPCController npc = NPCController.Get(whoElse[i]);
                    if (npc != null)
                    {
                        npc.StartCoroutine(npc.EndDialogue());
                    }
                }
            }

            DialogueGroup.whoElseIsCurrentlyTalking = null;
            DialogueGroup.whoIsCurrentlyTalking = NPCName.nobody;
            zoomDialogue = ZoomType.none;

            ServiceSingleton<GameManager>.I().TransitionState(toState);

            // The camera is reset only when returning to normal; other target states leave the
            // camera to whatever follows. snapCamera also clears cutscene offsets and snaps
            // instantly instead of easing.
            if (toState == GameManager.GameState.normal)
            {
                CameraLerp.instance.ChangeTarget(Player.instance.transform);
                CameraLerp.instance.DefaultState();
                if (snapCamera)
                {
                    NewCutsceneSystem.ClearCamOffsets();
                    CameraLerp.InstantDefault();
                }
            }

            WorldEventChain.DialogueEnded(was);
        }
        catch (Exception e)
        {
            OobletsExceptionDisplayer.OobletsException("failed to end dialogue", e, true, true, "dialogue", false, true);
            DialogueGroup.whoElseIsCurrentlyTalking = null;
            DialogueGroup.whoIsCurrentlyTalking = NPCName.nobody;
        }
    }

    /// <summary>
    /// Closes any open window and switches to the cutscene state first; the routine then waits for
    /// the shoo routine to finish before EndDialogue returns the game to normal with a snapped
    /// camera.
    /// </summary>
    public void ShooPlayerAndExitDialogue()
    {
        DialogueHelper.CloseIfInstanced();
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);
        StartCoroutine(ShooPlayerAndExitDialogueRoutine());
    }

    IEnumerator ShooPlayerAndExitDialogueRoutine()
    {
        yield return StartCoroutine(DialogueMessageReciever.I().ShooPlayerRoutine_NoStateChange());

        EndDialogue(GameManager.GameState.normal, true);
    }

    /// <summary>
    /// Camera first frames a point 1 unit in front of the player in the "pre-dialog-new" state,
    /// holds 1 s, then follows the NPC, then the NPC stand hook; taffy gets "lo-dialog" and every
    /// other NPC "dialog".
    /// </summary>
    IEnumerator ActorsStandInPlace(NPCController npc)
    {
        float timeout;
        Transform cameraPoint = new GameObject().transform;
        Transform npcStandHook = new GameObject().transform;
        Transform playerHook = new GameObject("playerHook").transform;

        PositionCameraPoint(cameraPoint);
        CameraLerp.instance.SwitchState("pre-dialog-new");
        CameraLerp.instance.ChangeTarget(cameraPoint);


        timeout = Time.time;

        yield return new WaitForSeconds(1f);

        CameraLerp.instance.ChangeTarget(npc.transform);

        PositionActorStandHooks(npcStandHook, playerHook);
        // Waits one frame after placing the hooks before the camera retargets onto them.
        yield return null;

        CameraLerp.instance.ChangeTarget(npcStandHook);
        if (npc.whom == NPCName.taffy)
        {
            CameraLerp.instance.SwitchState("lo-dialog");
        }
        else
        {
            CameraLerp.instance.SwitchState("dialog");
        }

        DialogueHelper.I().ShowDialogue(npc.whom);
    }

    bool PlayerIsAtStandPoint(Transform sp)
    {
        // Uses full 3D distance with a 0.2 threshold, stricter than PlayerIsNearPoint.
        if (Vector3.Distance(Player.instance.transform.position, sp.position) < 0.2f)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    bool NpcIsAtStandPoint(Transform sp, NPCController npc)
    {
        return npc.ReachedTarget();
    }

    void PositionCameraPoint(Transform cp)
    {
        cp.position = Player.instance.transform.position + Player.instance.transform.forward;
    }

    /// <summary>
    /// The player hook sits on the player and faces the scene orientation; the NPC hook goes 2
    /// units ahead and looks at a point 0.7 to the player hook's right. Example: orientation 0 puts
    /// the NPC hook at player + (0, 0, 2), looking at player + (0.7, 0, 0).
    /// </summary>
    void PositionActorStandHooks(Transform npc, Transform pla)
    {
        float sceneForward = 0f;

        sceneForward = SceneDataLibrary.Get().GetSceneInfo(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn()).sceneOrientation;

        pla.transform.position = Player.instance.transform.position;
        pla.transform.rotation = Quaternion.Euler(0f, sceneForward, 0f);

        npc.transform.position = pla.position + (pla.forward * 2f);
        npc.transform.LookAt(pla.position + (pla.right * .7f));
    }

    /// <summary>
    /// Applies every key in list order, replacing all occurrences, so a replacement containing a
    /// later key is itself replaced. Example: key "[itemz]" with "3 eggs" turns "Bring [itemz]"
    /// into "Bring 3 eggs". A null or empty key list returns src unchanged, and dialogue_withThis
    /// must be at least as long as the key list.
    /// </summary>
    public string TextReplacer(string src)
    {
        if (ServiceSingleton<GameManager>.I().dialogue_replaceThis == null || ServiceSingleton<GameManager>.I().dialogue_replaceThis.Count == 0)
        {
            return src;
        }

        string result = src;

        for (int i = 0; i < ServiceSingleton<GameManager>.I().dialogue_replaceThis.Count; i++)
        {
            if (result.Contains(ServiceSingleton<GameManager>.I().dialogue_replaceThis[i]))
            {
                result = result.Replace(ServiceSingleton<GameManager>.I().dialogue_replaceThis[i], ServiceSingleton<GameManager>.I().dialogue_withThis[i]);
            }
        }

        return result;
    }

    /// <summary>
    /// Both lists are created together and must stay parallel, index i of one pairing with index i
    /// of the other. An existing key has its replacement overwritten in place, so keys never repeat
    /// and the last value set wins.
    /// </summary>
    public void AddStringReplacer(string key, string replacement)
    {
        if (ServiceSingleton<GameManager>.I().dialogue_replaceThis == null)
        {
            ServiceSingleton<GameManager>.I().dialogue_withThis = new List<string>();
            ServiceSingleton<GameManager>.I().dialogue_replaceThis = new List<string>();
        }
        int alreadyIndex = ServiceSingleton<GameManager>.I().dialogue_replaceThis.IndexOf(key);
        if (alreadyIndex != -1)
        {
            ServiceSingleton<GameManager>.I().dialogue_replaceThis[alreadyIndex] = key;
            ServiceSingleton<GameManager>.I().dialogue_withThis[alreadyIndex] = replacement;
        }
        else
        {
            ServiceSingleton<GameManager>.I().dialogue_replaceThis.Add(key);
            ServiceSingleton<GameManager>.I().dialogue_withThis.Add(replacement);
        }
    }

    /// <summary>
    /// A null quest returns early, leaving any earlier "[itemz]" text in place.
    /// </summary>
    public void QuestStringReplacer(QuestStatus quest)
    {
        if (quest == null)
        {
            return;
        }

        string itemPlaceholder = quest.GetItemList();

        AddStringReplacer("[itemz]", itemPlaceholder);
    }

    [Serializable]
    public class DialogueStatus : SaveableClass
    {
        public int node;
        public DialogueGroup dg;

        /// <summary>
        /// dg must be non-null here, since TeachNodesAboutParent is called on it.
        /// </summary>
        public DialogueStatus(DialogueGroup dg, int node)
        {
            this.dg = dg;
            this.node = node;
            dg.TeachNodesAboutParent();
        }

        public DialogueStatus()
        { }

        #region SaveableInterface

        public int savedIndex { get; set; }
        public bool isSaved { get; set; }
        /// <summary>
        /// Always true for every status.
        /// </summary>
        public bool isImportantInstance { get { return true; } }

        /// <summary>
        /// Writing is delegated entirely to the matching OobSave record type.
        /// </summary>
        public void Save(OobSave.NewSaveManager saveManager)
        {
            OobSave.DialogueHandlerDialogueStatus_Save save = new OobSave.DialogueHandlerDialogueStatus_Save();
            save.Save(saveManager, this);
        }

        /// <summary>
        /// Reruns TeachNodesAboutParent for a loaded group, mirroring the constructor; skipped when
        /// no group was loaded.
        /// </summary>
        internal void OnLoad()
        {
            if (dg != null)
            {
                dg.TeachNodesAboutParent();
            }
        }
        #endregion
    }

    /// <summary>
    /// Only records the group on the NPC's status; a conversation already in progress is not
    /// touched.
    /// </summary>
    public void OverridePrimaryDialogue(DialogueGroup dg, NPCName whose)
    {
        NPCStatus.Get(whose).overridenPrimaryDialogue = dg;
    }

    /// <summary>
    /// Static access forwards to a field on the singleton, so reading or writing it creates the
    /// handler through I() if none exists.
    /// </summary>
    public static DialogueStatus playersOwnThoughts
    {
        get
        {
            return DialogueHandler.I().playersOwnThoughts_inst_doNotSave;
        }
        set
        {
            DialogueHandler.I().playersOwnThoughts_inst_doNotSave = value;
        }
    }
    DialogueStatus playersOwnThoughts_inst_doNotSave;

    public static DialogueStatus noNPCTalkingDialogueStatus
    {
        get
        {
            return DialogueHandler.I().noNpcTalkingStatus_inst_doNotSave;
        }
        set
        {
            DialogueHandler.I().noNpcTalkingStatus_inst_doNotSave = value;
        }
    }
    DialogueStatus noNpcTalkingStatus_inst_doNotSave;

    /// <summary>
    /// Player thoughts and nobody get a brand-new status at the first node on every call, whatever
    /// resetToDefaultNode says. NPCs reuse their stored status, left as is when it already holds
    /// this group and no reset is asked. d.nodes must contain at least one node.
    /// </summary>
    public void SetDealio(DialogueGroup d, NPCName whose, bool resetToDefaultNode = false)
    {
        if (d == null)
        {
            return;
        }

        if (whose == NPCName.playersOwnThoughts)
        {
            DialogueHandler.playersOwnThoughts = new DialogueStatus(d, d.nodes[0].id);
        }
        else if (whose == NPCName.nobody)
        {
            DialogueHandler.noNPCTalkingDialogueStatus = new DialogueStatus(d, d.nodes[0].id);
        }
        else
        {
            DialogueStatus dealio = NPCStatus.Get(whose).GetDialogueStatus(d);

            if (dealio.dg == d && !resetToDefaultNode)
            {
                return;
            }

            dealio.dg = d;
            dealio.node = d.nodes[0].id;
        }
    }

    void RefreshNPCStateIfAlreadyInstanced(NPCName whom)
    {
        // Only acts when the NPC currently has a controller; otherwise nothing is refreshed.
        NPCController npc = NPCController.Get(whom);
        if (npc != null)
        {
            npc.RefreshDialogueType();
        }
    }

    public void SetNPCScene(NPCName whom, SceneTag s)
    {
        NPCStatus npc = NPCStatus.Get(whom);

        // A missing status is logged and the scene is left unchanged instead of throwing.
        if (npc == null)
        {
            Debug.LogError("Could not get npc status for " + whom.ToString());
            return;
        }

        npc.currentScene = s;
    }

    /// <summary>
    /// Chosen by callers of JustSpeak to decide whether the player stays, walks, teleports, or the
    /// NPC walks over.
    /// </summary>
    public enum TravelMode { playerStay, playerWalk, playerTeleport, npcWalk }

    /// <summary>
    /// Stored in the static zoomDialogue for the length of a conversation and returned to none by
    /// EndDialogue.
    /// </summary>
    public enum ZoomType { none, autoZoom, cutscene }
}
