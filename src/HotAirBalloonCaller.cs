/*
 * Drives balloon travel: arriving, unloading, boarding and departing with the player, the gimble
 * NPC and all follow babies. Balloon() creates the balloon at balloonStart on first use and reuses
 * it, and its named children (npcStand, playerStand, oobletStand, goIn, balloonDoor) serve as
 * anchors. ArriveBalloonRoutine hooks everyone on, lowers the balloon to balloon_groundTarget,
 * respawns follow babies and hands off to EverybodyGetOff. EveryoneGetOnBoard walks everyone
 * aboard, and DoDepart flies the balloon up and starts a scene load in balloon travel mode. Group
 * walks run as parallel coroutines capped by Timeout and CoroutineHelper polling.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Prime31.ZestKit;

public class HotAirBalloonCaller : MonoBehaviour, IInteractable
{
    /// <summary>
    /// Created on the first Balloon() call and reused; every stand property and door lookup goes
    /// through it, so any of them can instantiate the balloon.
    /// </summary>
    GameObject balloon;
    public float lowerTime;
    public Transform balloonStart;
    public float time1;
    public Transform balloon_groundTarget;
    public AnimationCurve curve;

    public Transform enterFromHere;

    public CameraSetting camLookUpOverride;
    public CameraSetting camLookAtOverride;
    /// <summary>
    /// Each access searches the balloon's children by name, creating the balloon first if needed.
    /// </summary>
    Transform npcStand { get { return Balloon().transform.Find("npcStand"); } }
    Transform playerStand { get { return Balloon().transform.Find("playerStand"); } }
    Transform oobletStand { get { return Balloon().transform.Find("oobletStand"); } }

    /// <summary>
    /// HookGimble sets this to the gimble controller, either the one already in the scene or a
    /// fresh instance.
    /// </summary>
    public NPCController balloonManner;
    public bool CanBeInteractedWith()
    {
        return true;
    }

    public void DetermineAction(PlayerInteraction i)
    {
    }

    public List<FollowBaby> GetAllOoblets()
    {
        // Player follow babies come first, then the gimble's instanced ones; if anything throws,
        // the error is logged and the ooblets gathered so far are returned.
        List<FollowBaby> temp = new List<FollowBaby>();

        try
        {
            List<PlayerOoblet> playerOoblets = ManagerSingleton<OobletManager>.I().GetCurrentFollowBabies();

            for (int i = 0; i < playerOoblets.Count; i++)
            {
                temp.Add(playerOoblets[i].FollowBaby);
            }

            GameObject[] gimbles = NPCStatus.Get(NPCName.gimble).npcInScene.instancedFollowBabies;
            for (int i = 0; i < gimbles.Length; i++)
            {
                temp.Add(gimbles[i].GetComponent<OobletController>().stats.GetOobOfType<FollowBaby>());
            }

        }
        catch
        {
            Debug.LogError("err");
            return temp;
        }



        return temp;
    }



    public void AllOobletsResumeNav()
    {
        Player.instance.GetComponentInChildren<NewFollowbabyTest>().tightMode = true;
        List<FollowBaby> allOoblets = GetAllOoblets();

        for (int i = 0; i < allOoblets?.Count; i++)
        {
            allOoblets[i].OC().ResumeNavMeshAgentControl();
            allOoblets[i].doFollow = true;
        }

        // Unparenting happens in a second pass, after every ooblet has resumed navigation.
        for (int i = 0; i < allOoblets?.Count; i++)
        {
            allOoblets[i].transform.parent = null;
        }
    }

    public void SceneLoaded(SceneTransition.TravelMode travelMode)
    {
        // Balloon arrivals return here untouched; any other travel mode puts the balloon straight
        // onto the ground target and calls ManuallyHookNPC for the gimble with the balloon-spot
        // marker name.
        if (travelMode== SceneTransition.TravelMode.balloon) { return; }

        Balloon().transform.position = balloon_groundTarget.transform.position;
        Balloon().transform.rotation = balloon_groundTarget.transform.rotation;
        WorldEventChain.ManuallyHookNPC("balloonSpot_mustBePresentInBalloonScenes", NPCName.gimble, true, false);

    }

    public void OpenDebug(PlayerInteraction i)
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_WorldMap>(null,0,-1);
    }

    public string[] FetchHeaders()
    {
        return new string[0];
    }

    public void HookPlayer(bool andHookOoblets)
    {
        // The player leaves normal control and is pinned at the stand's local origin; when
        // requested, its follow babies are disabled and pinned to the same playerStand, not
        // oobletStand.
        Player.instance.DisableForBeingMovedInCode(true, true);
        Player.instance.transform.parent = playerStand;
        Player.instance.transform.localPosition = Vector3.zero;
        Player.instance.transform.localRotation = Quaternion.identity;

        if (!andHookOoblets) { return; }
        List<PlayerOoblet> allPOs = ManagerSingleton<OobletManager>.I().GetCurrentFollowBabies();
        for (int i = 0; i < allPOs.Count; i++)
        {
            FollowBaby fb = allPOs[i].FollowBaby;
            fb.OC().DisableForBeingMovedInCode();
            fb.transform.parent = playerStand;
            fb.transform.localPosition = Vector3.zero;
            fb.transform.localRotation = Quaternion.identity;
        }
    }

    public void HookGimble(bool andHookOoblets)
    {
        // The stand point is cleared and an existing gimble controller is reused when present, so
        // repeated calls during arrival keep working on the same NPC.
        NPCStatus.Get(NPCName.gimble).standPoint = null;
        if(NPCController.Get(NPCName.gimble) != null)
        { 
            balloonManner = NPCController.Get(NPCName.gimble);
        }
        else
        { 
            balloonManner = ManagerSingleton<WorldManager>.I().InstanceNPC(NPCName.gimble, npcStand, false, true);
        }
        balloonManner.DisableNavAgent();
        HelperMonkey.ZeroParent(balloonManner.transform, npcStand, false);

        if (!andHookOoblets) { return; }

        for (int i = 0; i < balloonManner.instancedFollowBabies.Length; i++)
        {
            // These are only reparented; their local positions are kept.
            balloonManner.instancedFollowBabies[i].transform.parent = npcStand;
        }
    }


    public GameObject Balloon()
    {
        if (balloon == null)
        { 
            balloon = Instantiate(GetBalloonPrefab(), balloonStart.position, balloonStart.rotation);
        }
        return balloon;
    }

    GameObject GetBalloonPrefab()
    {
        // Level 1 selects the second prefab, and is picked only when the balloonUpgrade town
        // project exists and is done.
        int level = 0;
        TownProjectState tps = TownProjectState.Get(TownProjects.TownProjectTag.balloonUpgrade, true);
        if (tps != null && tps.IsDone()) { level = 1; }

        if(level == 1) { return DataLibrary.Get().balloonPrefab_level2;}
        return DataLibrary.Get().balloonPrefab;
    }

    [ContextMenu("Arrive")]
    public void ArriveBalloon() { StartCoroutine(ArriveBalloonRoutine()); }

    IEnumerator PlayAudio()
    {
        // Plays balloonAudioBlasts sequences, each followed by a random scaled-time gap between
        // balloonBlastMin and balloonBlastMax seconds.
        for (int i = 0; i < AudioLibrary.Get().balloonAudioBlasts; i++)
        {
            ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().balloonAudio);
            yield return new WaitForSeconds(Random.Range(AudioLibrary.Get().balloonBlastMin, AudioLibrary.Get().balloonBlastMax));
        }
    }

    /// <summary>
    /// Arrival first notifies the bridge and the TippyTop chain if present, starts the audio,
    /// resets the balloon to balloonStart, hooks gimble and player, enters cutscene and opens the
    /// door obstacle.
    /// </summary>
    IEnumerator ArriveBalloonRoutine()
    {
        DrigibleBridge bridge = FindObjectOfType<DrigibleBridge>();
        if(bridge != null)
            bridge.OnEndLoadScene_Balloon();

        if (EventChain_TippyTop.instance != null)
            EventChain_TippyTop.instance.ArriveBalloonRoutine();

        StartCoroutine(PlayAudio());
        Balloon().transform.position = balloonStart.position;
        HookGimble(true);
        HookPlayer(true);
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene, 0f);
        ToggleDoorObstacle(false);
        // After one frame the current follow babies are destroyed, each in its own try so one
        // failure does not stop the rest; new ones are spawned after landing.
        yield return null;
        foreach (FollowBaby f in GetAllOoblets())
        {
            try
            {
                Destroy(f.OC().gameObject);
            }
            catch (System.Exception)
            {

            }
        }
        HookGimble(true);
        CameraLerp.InstantSwitch(balloon_groundTarget, GetCameraSetting(1), false);
        yield return null;
        Player.instance.DisableForBeingMovedInCode(true, true);
        // After another frame the player is pinned again so it sits at playerStand's origin before
        // the descent.
        Player.instance.transform.transform.localPosition = Vector3.zero;

        // This is captured before the descent and used to spawn the gimble's follow babies after
        // landing.
        NPCController gimbleController = NPCStatus.Get(NPCName.gimble).npcInScene;

        // The balloon field is already set by the Balloon() calls above; the tween runs over
        // lowerTime with curve, independent of time scale.
        var moveToPosition = balloon.transform.ZKpositionTo(balloon_groundTarget.position, lowerTime)
            .setIsTimeScaleIndependent().setAnimationCurve(curve);

        moveToPosition.start();

        // After time1 seconds the camera switches to setting 3, while the balloon may still be
        // moving.
        yield return new WaitForSeconds(time1);

        CameraLerp.InstantSwitch(balloon_groundTarget, GetCameraSetting(3), false); //lower

        while (moveToPosition.isRunning() == true) { yield return null; }

        #region spawnobb
        ManagerSingleton<OobletManager>.I().LoadTheBabies(ServiceSingleton<GameManager>.I().sceneTransition);
        ManagerSingleton<WorldManager>.I().InstanceFollowBabiesIfApplicable(gimbleController);
        #endregion

        yield return StartCoroutine(EverybodyGetOff());

    }


    /// <summary>
    /// Disabling the door's NavMeshObstacle lets agents path through the doorway; it is off while
    /// people board or leave and turned back on afterwards.
    /// </summary>
    void ToggleDoorObstacle(bool toggle)
    {
        Balloon().transform.Find("balloonDoor/vis").GetComponent<NavMeshObstacle>().enabled = toggle;
    }

    IEnumerator HumansExitBalloon()
    {
        // Player and gimble exit in parallel, and the loop ends when the helpers are done or the
        // Timeout check reports a timeout.
        IEnumerator[] enums = new IEnumerator[] {PlayerExit(), NPCExit(balloonManner) };
        Timeout tm = new Timeout();
        CoroutineHelper[] helpers = CoroutineHelper.InitArr(enums, true);

        while (CoroutineHelper.HelpersDoneOrTimedOut(helpers, tm, 2, true) == false) { yield return null; }
    }

    public IEnumerator PlayerExit()
    {
        Player.instance.ResumePlayerControl(false);
        yield return null;

        Transform[] hks = new Transform[] {
            Balloon().transform.Find("goIn")
            ,
            new GameObject().transform
        };
        // The second waypoint is a new object placed 3 units along the marker's negative right
        // axis, e.g. a marker at (10,0,0) with default rotation gives (7,0,0).
        Transform balloonSpot = GameObject.Find("balloonSpot_mustBePresentInBalloonScenes").transform;
        hks[1].position = balloonSpot.position - balloonSpot.right * 3f;
        for (int i = 0; i < hks.Length; i++)
        {
            Player.instance.SetPathTarget(hks[i].position, false, 0f);
            while (Player.instance.ReachedTarget() == false) { yield return null; }
        }
    }

    public IEnumerator NPCExit(NPCController balloonManner)
    {
        // The NPC is unparented and gets its nav agent back before walking to goIn, then the
        // marker; each leg gives up after 6 unscaled seconds, calling SummitTimedOut.
        balloonManner.transform.parent = null;
        balloonManner.EnableNavAgent();
        yield return null;

        Transform[] hks = new Transform[] {
            Balloon().transform.Find("goIn")
            ,
            GameObject.Find("balloonSpot_mustBePresentInBalloonScenes").transform
        };
        for (int i = 0; i < hks.Length; i++)
        {
            balloonManner.WalkToHere(hks[i], false, true);
            Timeout tm = new Timeout();
            while (balloonManner.ReachedTarget() == false )
            {
                if(tm.TimedOut(6f, SummitTimedOut))
                        { break; }
                yield return null;
            }
        }
    }

    public IEnumerator EverybodyGetOff()
    {
        // Each step sits in its own try, so a failure is reported through DebugGUI with a letter
        // tag and the rest of the unload still runs.
        try
        {
            HookGimble(true);
        }
        catch(System.Exception e)
        {
            DebugGUI.OobletsException("gimble could not be place in balloon (A)", e, true, false, "balloon");
        }

        // This is not awaited: the door swings open while the camera switches and control returns.
        StartCoroutine(OpenBalloonDoor());

        CameraLerp.InstantSwitch(balloon_groundTarget, GetCameraSetting(0), false); //lookAt

        try
        {
            Player.instance.transform.parent = null;
            Player.instance.ResumePlayerControl(true);
        }
        catch (System.Exception e)
        {
            DebugGUI.OobletsException("could not unparent and resume player control (B)", e, true, false, "balloon");
        }

        try
        {
            Player.instance.GetComponentInChildren<NewVerticalLerper>().UpdateImmediately();
        }
        catch (System.Exception e)
        {
            DebugGUI.OobletsException("could not re-enable verticle lerper (C)", e, true, false, "balloon");
        }

        try
        {
            AllOobletsResumeNav();
        }
        catch (System.Exception e)
        {
            DebugGUI.OobletsException("could not resume nav for ooblets (D)", e, true, false, "balloon");
        }

        // Closing waits for both humans to finish, and the obstacle comes back only after the door
        // is shut.
        yield return StartCoroutine(HumansExitBalloon());

        yield return StartCoroutine(CloseBalloonDoor());

        try
        {
            ToggleDoorObstacle(true);
        }
        catch (System.Exception e)
        {
            DebugGUI.OobletsException("could not toggle door obstacle (E)", e, true, false, "balloon");
        }

        // Normal state and the default camera come back only when BalloonExit returns false for
        // the current scene.
        if (WorldEventChain.BalloonExit(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn()) == false)
        {
            ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal, 0f);
            CameraLerp.InstantDefault();
        }
        try
        {
            TeleportOobletsOut();
        }
        catch (System.Exception e)
        {
            DebugGUI.OobletsException("could not teleport ooblets (F)", e, true, false, "balloon");
        }

    }



    public IEnumerator CloseBalloonDoor()
    {
        // Closed rests at Y 90 degrees, reached in 0.3 s with a BackOut ease.
        yield return StartCoroutine(RotBalloonDoor(90f, .3f, EaseType.BackOut));
    }

    public IEnumerator OpenBalloonDoor()
    {
        // Open rests at Y 225, reached in 1 s with a bouncing ease.
        yield return StartCoroutine(RotBalloonDoor(225, 1f, EaseType.BounceOut));
    }

    IEnumerator RotBalloonDoor(float rot, float time, Prime31.ZestKit.EaseType et)
    {
        var tween = Balloon().transform.Find("balloonDoor").ZKlocalEulersTo(new Vector3(0, rot, 0), time).setEaseType(et);
        tween.start();

        while (tween.isRunning()) { yield return null; }
    }

    /// <summary>
    /// i picks one of four camera names per scene: 0 is the look-at shot, 1 is used on arrival, 2
    /// on departure and 3 while lowering. For example, pantsabearHill with i = 3 gives balloon_11.
    /// Values outside 0 to 3 throw on the array index.
    /// </summary>
    public CameraSetting GetCameraSetting(int i)
    {
        string[] options = null;

        switch (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn())
        {
            case SceneTag.dirigibleExterior: options = new string[] { "balloon_4", "balloon_5", "balloon_6", "balloon_7" }; break;
            case SceneTag.pantsabearHill: options = new string[] { "balloon_8", "balloon_9", "balloon_10", "balloon_11" }; break;
            case SceneTag.portForward: options = new string[] { "balloon_0", "balloon_1b", "balloon_2", "balloon_3" }; break;
            case SceneTag.nullwhereTrail: options = new string[] { "balloon_0", "balloon_1c", "balloon_2", "balloon_3" }; break;
            default: options = new string[] { "balloon_0", "balloon_1", "balloon_2", "balloon_3" }; break;
        }

        return CameraLibrary.Get().GetCameraSetting(options[i]);
    }

    #region get people on board

    public IEnumerator EveryoneGetOnBoard()
    {
        // Boarding opens the obstacle, enters cutscene and starts the door opening, then waits one
        // real second before player, gimble and ooblets walk on in parallel.
        ToggleDoorObstacle(false);

        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene, 0f);
        CameraLerp.InstantSwitch(balloon_groundTarget, GetCameraSetting(0), false); //lookAt

        StartCoroutine(OpenBalloonDoor());

        yield return new WaitForSecondsRealtime(1f);

        IEnumerator[] enums = new IEnumerator[] { PlayerGetOnBalloon(), NPCGetOnBalloon(),OobletsGetOnBalloon() };
        Timeout tm = new Timeout();
        CoroutineHelper[] helpers = CoroutineHelper.InitArr(enums, true);

        while(CoroutineHelper.HelpersDoneOrTimedOut(helpers, tm, 2, true) == false) { yield return null; }
        // The door closes without being awaited while everyone is snapped into place.
        StartCoroutine(CloseBalloonDoor());


        // Teleport runs before HookPlayer(true), which then reparents the player's follow babies
        // to playerStand at local zero.
        TeleportOobletsIn();
        HookGimble(true);
        HookPlayer(true);

    }

    IEnumerator IndividualOoblet_GetOnBoard(FollowBaby fb, Transform goIntoHere)
    {
        // A null entry finishes immediately.
        if(fb == null) { yield break; }
        fb.doFollow = false;
        fb.OC().GoHere(goIntoHere.position, true);

        Timeout tm = new Timeout();
        while (fb.OC().ReachedTarget_Strict() == false)
        {
            // After 3 unscaled seconds the walk is abandoned, but the ooblet is still disabled and
            // snapped to the stand's hk child.
            if(tm.TimedOut(3f, SummitTimedOut)) { break; }
            yield return null;
        }
        fb.OC().DisableForBeingMovedInCode();
        fb.transform.parent = goIntoHere.Find("hk");
        fb.transform.localPosition = Vector3.zero;
    }

    IEnumerator OobletsGetOnBalloon()
    {

        List<FollowBaby> fbs = null;


            fbs = GetAllOoblets();

        // There is one coroutine per ooblet, all aimed at oobletStand; an empty list leaves no
        // helpers to wait for.
        IEnumerator[] enums = new IEnumerator[fbs.Count];

        for (int i = 0; i < enums.Length; i++)
        {
            enums[i] = IndividualOoblet_GetOnBoard(fbs[i], Balloon().transform.Find("oobletStand"));
        }
        Timeout tm = new Timeout();
        CoroutineHelper[] helpers = CoroutineHelper.InitArr(enums, true);

        while (CoroutineHelper.HelpersDoneOrTimedOut(helpers, tm, 2, true) == false) { yield return null; }
    }

    /// <summary>
    /// SummitTimedOut sets this; nothing here clears it.
    /// </summary>
    public bool summitTO;

    public void SummitTimedOut()
    {
        Debug.LogError("summit timed out!!");
        summitTO = true;
    }

    IEnumerator NPCGetOnBalloon()
    {
        NPCController npc = NPCController.Get(NPCName.gimble);
        Transform goIntoHere = Balloon().transform.Find("goIn");

        // Gimble walks through goIn, then to npcStand, waiting a frame between legs. Only then is
        // navigation disabled and the NPC pinned to the stand.
        npc.WalkToHere(goIntoHere, true, true);
        while (npc.ReachedTarget() == false) { yield return null; }

        yield return null;

        npc.WalkToHere(npcStand, true, true);
        while (npc.ReachedTarget() == false) { yield return null; }


        npc.DisableNavAgent();
        npc.transform.position = npcStand.position;
        npc.transform.parent = npcStand;

    }

    IEnumerator PlayerGetOnBalloon()
    {
        Player.instance.SetPathTargetWithFixedOrientation(playerStand.position, playerStand.position + playerStand.forward);
        // The player's status string is polled until navigation completes; ooblets are not hooked
        // here because they board separately.
        while (Player.instance.actionStatus != "navigationComplete") { yield return null; }

        HookPlayer(false);
    }

    void TeleportOobletsIn() { TeleportOobletsTo(oobletStand); }
    public void TeleportOobletsOut() { TeleportOobletsTo(GameObject.Find("balloonSpot_mustBePresentInBalloonScenes").transform); }


    /// <summary>
    /// Each ooblet is teleported in its own try, so one failure only logs and the rest still move.
    /// </summary>
    public void TeleportOobletsTo(Transform to)
    {
        foreach (FollowBaby f in GetAllOoblets())
        {
            try
            {
                f.OC().Teleport(to);
            }
            catch (System.Exception)
            {
                Debug.LogError("couldn't teleport ooblet");
            }
        }
    }
    #endregion

    public float waitTimeTest = 10f;

    #region yup

    public IEnumerator DoDepart(SceneTag toScene = SceneTag.notApplicable)
    {
        // All follow babies are poof-destroyed first, ignoring failures.
        foreach (FollowBaby child in GetAllOoblets())
        {
            try { child.OC().PoofDestroy(); }
            catch { }
        }

        CameraLerp.InstantSwitch(balloon_groundTarget, GetCameraSetting(2), false);

        AudioManager.Play2DClip(AudioLibrary.Get().balloonTakeOff);

        // This is not awaited: the climb back to balloonStart lasts 6 s, while the wait below uses
        // waitTest1 from DataLibrary.
        Balloon().transform.ZKpositionTo(balloonStart.position, 6f).setEaseType(DataLibrary.Get().easeTest1).start();

        yield return new WaitForSeconds(DataLibrary.Get().waitTest1);

        // TravelMode.balloon is the mode SceneLoaded returns early on.
        ServiceSingleton<GameManager>.I().sceneTransition
            = new SceneTransition(toScene, .4f, 1f, SceneTransition.TravelMode.balloon)
            {
                enterNormalMode = false
            };
               
        ServiceSingleton<GameManager>.I().BeginLoadScene();
    }

    #endregion

    public class Timeout
    {//starts the timeout as constructed, turns true when timed out -- resetting the system requires destroying this object
        float began;
        /// <summary>
        /// Uses unscaled time, so it keeps counting when the time scale is zero or reduced.
        /// </summary>
        public Timeout()
        {
            began = Time.unscaledTime;
        }
        public bool TimedOut(float time, System.Action timeOutAction)
        {
            // Returns true on every call once more than time seconds have passed; callers here
            // break on the first true, so the action runs once per wait.
            if ((Time.unscaledTime - began) > time) 
            {
                timeOutAction?.Invoke();
                timeOutAction = null;
                return true; 
            }
            return false;
        }
    }
}
