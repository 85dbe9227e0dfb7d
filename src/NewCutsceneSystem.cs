/*
 * Plays a CutsceneTemplate through one shared NewCutsceneSystem instance. StaticGO reuses or
 * creates the instance, and Go switches to cutscene state and starts Cutscene. Cutscene waits out
 * fades, may change music and fade to black, clears NPCs, cans and herders, places the actors at
 * hooks from an instantiated copy of the template's hooks prefab, runs the pre-dialogue coroutines
 * by name, and hands off to DialogueHandler.JustSpeak. While the dialogue runs, NodeBegan_S drives
 * the camera through CamStuff. TreeEnded starts DialogueEnded, which fades out, ends the dialogue,
 * restores the world and either chains the next template on this same object or destroys it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NewCutsceneSystem : MonoBehaviour
{
    /// <summary>
    /// One cached yield object that CamLookAt reuses on every frame, so no new object is created
    /// per frame.
    /// </summary>
    WaitForEndOfFrame mWait = new WaitForEndOfFrame();

    /// <summary>
    /// Set by StaticGO and cleared only by TreeEnded(true). Once DialogueEnded destroys the object,
    /// Unity's overloaded null check makes this compare equal to null, so the next StaticGO creates
    /// a fresh object.
    /// </summary>
    public static NewCutsceneSystem instance;
    public delegate void DoThis();
    /// <summary>
    /// The three end events fire in this order: beforeCutsceneEnd just before EndDialogue,
    /// beforeFade after endWaits_1, and afterFade after the final fade-in. The last two fire only
    /// for an unchained template. A chain reuses this object, so subscribers stay attached until
    /// the last link ends.
    /// </summary>
    public event DoThis endAction_afterFade;
    public event DoThis endAction_beforeFade;
    public event DoThis endAction_beforeCutsceneEnd;

    CutsceneTemplate template;
    int cam;
    int nodeCount;
    /// <summary>
    /// Created on first use and not reset by Go, so actors accumulate across chained cutscenes.
    /// CreateOrFectchActorState keeps one entry per NPC, and the player is never added.
    /// </summary>
    List<ActorState> actorStates;

    class ActorState
    {
        public NPCName whom;

        /// <summary>
        /// NPCs named in exceptions, which are the next chained cutscene's NPCs, are left standing.
        /// Every other actor is destroyed with its ooblets and loses its standPoint, and
        /// RevertActorsWhenCan_Routine then reloads the scene's NPCs.
        /// </summary>
        public void Revert(List<NPCName> exceptions)
        {
            if (exceptions.Contains(whom))
            {
                return;
            }

            NPCController n = NPCController.Get(whom);
            if(n != null)
            {
                n.DestroySelfAndOoblets();
            }
            NPCStatus.Get(whom).standPoint = null;
        }
    }

    /// <summary>
    /// Returns 0 when no node camera is active, so callers can add this value unconditionally.
    /// </summary>
    public static float CamRotOffset()
    {
        DialogueGroup.DialogueCutsceneCam cs = CutsceneCam();
        if(cs != null)
        {
            return cs.rotOffset;
        }

        return 0;
    }

    public static float CamZoomOffset()
    {
        DialogueGroup.DialogueCutsceneCam cs = CutsceneCam();
        if (cs != null)
        {
            return cs.zoomOffset;
        }

        return 0;

    }

    /// <summary>
    /// Returns null when there is no instance or no active node camera, for example after CamLookAt
    /// or ClearCamOffsets.
    /// </summary>
    public static DialogueGroup.DialogueCutsceneCam CutsceneCam()
    {
        if (instance == null)
        {
            return null;
        }

        if (instance.currentCamFromCurrentNode == null)
        {
            return null;
        }

        return instance.currentCamFromCurrentNode;

        
    }

    /// <summary>
    /// Because CamStuff skips a node camera equal to the current one, clearing this makes the next
    /// node re-apply its camera even if it is the same one.
    /// </summary>
    public static void ClearCamOffsets()
    {
        if (instance == null)
        {
            return;
        }
        instance.currentCamFromCurrentNode = null;
    }

    /// <summary>
    /// Linear search by NPC. It returns false before any cutscene has hooked actors, and always
    /// returns false for the player.
    /// </summary>
    internal bool NPCInvolved(NPCName whom)
    {
        if (actorStates == null)
        {
            return false;
        }

        for (int i = 0; i < actorStates.Count; i++)
        {
            if (actorStates[i].whom == whom)
            {
                return true;
            }
        }
        return false;
    }

    public static void StaticGO(CutsceneTemplate t)
    {
        if (instance != null)
        {
            instance.Go(t);
            return;
        }
        instance = new GameObject().AddComponent<NewCutsceneSystem>();
        instance.Go(t);
    }

    /// <summary>
    /// Clearing instancedHooks makes the next hook lookup instantiate this template's hooks prefab
    /// rather than reuse the previous one.
    /// </summary>
    public void Go(CutsceneTemplate t)
    {
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);

        ManagerSingleton<InputController>.I().ExitPrecisionMode();
        instancedHooks = null;
        cam = 0;
        nodeCount = 0;
        template = t;
        StartCoroutine(Cutscene());
    }

    IEnumerator Cutscene()
    {
        // Waits for any fade already in progress before touching the scene.
        while (FadeInFadeOut.I().alreadyFading)
        {
            yield return null;
        }

        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);

        // didChangeMusic lets DialogueEnded restore the scene's ambience music only when a
        // cutscene changed it.
        if (template.music != MusicTag.none)
        {
            ManagerSingleton<MusicManager>.I().TransitionToThisMusic(template.music);
            didChangeMusic = true;
        }

        // The fade to black is awaited in full, so the clearing and placing of actors below happen
        // while the screen is black.
        if (template.fo_beginning)
        {
            yield return new WaitForSeconds(.5f);
            FadeInFadeOut.I().disableLoadingAnimation = true;
            yield return StartCoroutine(FadeInFadeOut.I().BeginFadeToBlack(.5f, 0, FadeInFadeOut.fademode.alpha));
        }
        else
        {
            while (FadeInFadeOut.I().alreadyFading)
            {
                yield return null;
            }
        }
        
        // The scene clearing runs before HookNPCsAndPlayer places the actors at their start hooks.
        DestroyAllNPCs();
        DestroyCanGroups();
        HideWildOoblets();
        HookNPCsAndPlayer();


        // Applies the first node's camera for firstPersonToTalk before any fade-in, then lets the
        // override setting and override target replace it. The target is looked up first among the
        // hook children and then as any scene object by name, and ChangeTarget receives null if
        // both lookups fail.
        if (template.preWarmCam)
        {
            CamStuff(template.dialogueGroup.nodes[0], template.firstPersonToTalk);

            if (template.preWarmCamOverride != null)
            {
                CameraLerp.instance.SwitchState(template.preWarmCamOverride);
            }

            if (!string.IsNullOrEmpty(template.preWarmCamOverrideTarget))
            {
                string hk = template.preWarmCamOverrideTarget;
                Transform tHook = GetTransformHook(hk);
                if(tHook == null)
                {
                    Debug.Log("hook is null");
                    GameObject go = GameObject.Find(hk);
                    if(go != null)
                    {
                        tHook = go.transform;
                    }
                    if(tHook == null)
                    {
                        Debug.Log("hook is still null");
                    }
                }
                CameraLerp.instance.ChangeTarget(tHook,false);
            }
        }

        // Methods started by name take no arguments, so the parameters are stored in
        // routineParameters first, and the routine reads them from there. The name must match an
        // IEnumerator method of this class, such as ActorRunIn.
        if (template.preDialogueRoutine != "")
        {
            routineParameters = template.preDialogueRoutine_parameters;
            yield return StartCoroutine(template.preDialogueRoutine);
        }

        // With no second routine, the fade-in is awaited before the dialogue starts. With a second
        // routine, the fade is started without waiting, so it plays alongside that routine.
        if (template.fi_beginning && template.preDialogueRoutine2 == "")
        {
            FadeInFadeOut.I().disableLoadingAnimation = true;
            yield return StartCoroutine(FadeInFadeOut.I().BeginFadeToNotBlack(.5f, .5f, FadeInFadeOut.fademode.alpha));
        }

        if (template.preDialogueRoutine2 != "")
        {
            if (template.fi_beginning)
            {
                FadeInFadeOut.I().disableLoadingAnimation = true;
                StartCoroutine(FadeInFadeOut.I().BeginFadeToNotBlack(.5f, .5f, FadeInFadeOut.fademode.alpha));
            }

            routineParameters = template.preDialogueRoutine2_parameters;
            yield return StartCoroutine(template.preDialogueRoutine2);
        }

        // The dialogue is started with the first actor as the speaker, not firstPersonToTalk, so
        // the template needs at least one actor.
        DialogueHandler.I().JustSpeak(template.actors[0].npc, template.dialogueGroup, DialogueHandler.ZoomType.cutscene, DialogueHandler.TravelMode.playerStay);

    }

    /// <summary>
    /// With instant set, the object is destroyed at once and DialogueEnded never runs, so there is
    /// no fade, no end events and no restoring of actors, cans, herds or music.
    /// </summary>
    public static void TreeEnded(bool instant = false)
    {
        if (instant && instance != null)
        {
            Destroy(instance.gameObject);
            instance = null;
        }

        if (instance != null)
        {
            instance.StartCoroutine(instance.DialogueEnded());
        }
    }

    Transform HeadHook(NPCName npc)
    {
        if (npc == NPCName.playersOwnThoughts)
        {
            return Player.instance.GetHeadHookForDialogue();
        }
        return NPCController.Get(npc).GetHeadHookForDialogue();
    }

    /// <summary>
    /// When clearScene is off, only a single dialogue group, matched by its referenceUUID, removes
    /// the two finale demolition NPCs. When it is on, every active NPCController in the scene is
    /// destroyed along with its ooblets.
    /// </summary>
    public void DestroyAllNPCs()
    {
        if (template.clearScene == false)
        {
            if(template.dialogueGroup.referenceUUID == "1e5478e312b15df4e9dc5a9439557210")
            {
                NPCController n = NPCController.Get(NPCName.finale_demolition1);
                if (n != null)
                {
                    n.DestroySelfAndOoblets();
                }
                n = NPCController.Get(NPCName.finale_demolition2);
                if (n != null)
                {
                    n.DestroySelfAndOoblets();
                }
            }

            return;
        }
        NPCController[] npcs = (NPCController[])FindObjectsOfType(typeof(NPCController));
        Debug.Log("npcs count :" + npcs.Length);
        for (int i = 0; i < npcs.Length; i++)
        {
            npcs[i].DestroySelfAndOoblets();
        }
    }

    /// <summary>
    /// Destroys the root object of each can once. Three cans under two roots give two Destroy
    /// calls. DialogueEnded reloads the cans through RegionLog.
    /// </summary>
    public void DestroyCanGroups()
    {
        if (template.clearCans == false)
        {
            return;
        }
        List<Transform> groups = new List<Transform>();
        RegionData.MysteryCanInWorld[] cans = (RegionData.MysteryCanInWorld[])FindObjectsOfType(typeof(RegionData.MysteryCanInWorld));
        for (int i = 0; i < cans.Length; i++)
        {
            if (groups.Contains(cans[i].transform.root) == false)
            {
                groups.Add(cans[i].transform.root);
            }
        }
        for (int i = 0; i < groups.Count; i++)
        {
            Destroy(groups[i].gameObject);
        }
    }

    /// <summary>
    /// Destroys the object of every active SimpleHerder, and DialogueEnded reloads the herds
    /// afterwards.
    /// </summary>
    public void HideWildOoblets()
    {
        if (template.clearWildOoblets == false)
        {
            return;
        }

        SimpleHerder[] s = (SimpleHerder[])FindObjectsOfType(typeof(SimpleHerder));

        for (int i = 0; i < s.Length; i++)
        {
            Destroy(s[i].gameObject);
        }
    }

    void RevertActorsWhenCan(List<NPCName> exceptions)
    {
        // Runs on GameManager because DialogueEnded may destroy this object right afterwards, and
        // Unity stops the coroutines of a destroyed MonoBehaviour.
        ServiceSingleton<GameManager>.I().StartCoroutine(RevertActorsWhenCan_Routine(exceptions));
    }

    /// <summary>
    /// When fo_end is set, waits until the screen is fully black, so the actors vanish while they
    /// cannot be seen. One frame passes between the revert, whose Destroy calls complete at the end
    /// of that frame, and the reload of the scene's NPCs.
    /// </summary>
    IEnumerator RevertActorsWhenCan_Routine(List<NPCName> exceptions)
    {

        if (template != null)
        {
            if (template.fo_end)
            {
                while (FadeInFadeOut.TotallyBlack() == false)
                {
                    yield return null;
                }
            }
        }



        RevertActors(exceptions);
        yield return null;
        ManagerSingleton<WorldManager>.I().ForceLoadNPCsInScene(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn());
    }

    IEnumerator DialogueEnded()
    {
        if(template.endWaits_0 > 0)
        {
            yield return new WaitForSeconds(template.endWaits_0);
        }

        // Read once, so every step below treats the chain the same way.
        bool chain = template.chainedCutscene != null;

        if (template.fo_end)
        {
            FadeInFadeOut.I().disableLoadingAnimation = true;
            yield return StartCoroutine(FadeInFadeOut.I().BeginFadeToBlack(.5f, .5f, FadeInFadeOut.fademode.circle));
        }
        currentCamFromCurrentNode = null;
        if (endAction_beforeCutsceneEnd != null)
        {
            endAction_beforeCutsceneEnd();
        }
        // The game stays in cutscene state while chaining or when transitionToNormalState is
        // false; otherwise it returns to normal.
        DialogueHandler.I().EndDialogue(chain || template.transitionToNormalState == false ? GameManager.GameState.cutscene : GameManager.GameState.normal);

        if (template.endWaits_1 > 0)
        {
            yield return new WaitForSeconds(template.endWaits_1);
        }

        if (chain == false && endAction_beforeFade != null)
        {
            endAction_beforeFade();
        }

        if (template.resetEveryoneAtEnd)
        {
            // The chained cutscene's NPCs are passed as exceptions, so actors that the next
            // cutscene reuses are not destroyed.
            RevertActorsWhenCan(chain ? template.chainedCutscene.InvolvedNPCs() : new List<NPCName>());
        }

        // Restores the cans and herds that DestroyCanGroups and HideWildOoblets removed at the
        // start.
        if (template.clearCans)
        {
            SceneTag sceneag = ServiceSingleton<GameManager>.I().WhatSceneAreWeIn();
            RegionLog.Get(sceneag).SceneLoad_MysteryCans(sceneag);
        }

        if (template.clearWildOoblets)
        {
            RegionLog.GetCurrent().LoadHerds(SceneInfo.Get(ServiceSingleton<GameManager>.I().currentScene));
        }

        // A chain reuses this object, so didChangeMusic set by any earlier link still restores the
        // ambience music at the last link.
        if (chain == false && didChangeMusic)
        {
            ManagerSingleton<MusicManager>.I().TransitionToThisMusic(
                AudioLibrary.Get().GetAmbienceFor(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn()).RandomMusicBecauseSceneChanged(), 2f, 0.1f, 0.5f);
        }

        if (template.fi_end)
        {
            FadeInFadeOut.I().disableLoadingAnimation = true;
            yield return null;
            yield return StartCoroutine(FadeInFadeOut.I().BeginFadeToNotBlack(.7f, 0, FadeInFadeOut.fademode.circle));
        }

        if (chain)
        {
            // The instance still exists here, so StaticGO calls Go on this same object, which
            // starts a new Cutscene coroutine; this object is not destroyed.
            StaticGO(template.chainedCutscene);
        }
        else
        {
            if (endAction_afterFade != null)
            {
                endAction_afterFade();
            }
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Null entries are skipped. The NPC refresh runs after every actor has been reverted.
    /// </summary>
    private void RevertActors(List<NPCName> exceptions)
    {
        for (int i = 0; i < actorStates.Count; i++)
        {
            if(actorStates[i] != null)
            {
                actorStates[i].Revert(exceptions);
            }
        }

        ManagerSingleton<WorldManager>.I().ForceRefreshAllNPCs();
    }

    /// <summary>
    /// Fixed pauses of 0.5 s here and 3.5 s below, meant to be named as pre-dialogue routines.
    /// </summary>
    public IEnumerator JustWaitAWhile()
    {
        yield return new WaitForSeconds(.5f);
    }

    public IEnumerator JustWaitAWhileBitMore()
    {
        yield return new WaitForSeconds(3.5f);
    }

    /// <summary>
    /// manualCoroutineIfApplicable must be assigned before this routine is started by name.
    /// </summary>
    public IEnumerator ManualRoutine()
    {
        yield return StartCoroutine(manualCoroutineIfApplicable);
    }

    public IEnumerator LookAtFaces()
    {
        yield return StartCoroutine(LookAtFaces2());
    }

    /// <summary>
    /// A fixed sequence of camera cuts between millew, arah, tinstle and the player's head,
    /// alternating the test1 and test2 settings. It lasts 2.5 + 1 + 2.5 + 1 + 2.5 + 2 = 11.5 s, and
    /// each NPC must have a controller.
    /// </summary>
    public IEnumerator LookAtFaces2()
    {
        CameraLerp.InstantSwitch(HeadHook(NPCName.millew), CutsceneLibrary.Get().test1);
        yield return new WaitForSeconds(2.5f);

        CameraLerp.InstantSwitch(HeadHook(NPCName.playersOwnThoughts), CutsceneLibrary.Get().test2);
        yield return new WaitForSeconds(1f);

        CameraLerp.InstantSwitch(HeadHook(NPCName.arah), CutsceneLibrary.Get().test1);
        yield return new WaitForSeconds(2.5f);

        CameraLerp.InstantSwitch(HeadHook(NPCName.playersOwnThoughts), CutsceneLibrary.Get().test2);
        yield return new WaitForSeconds(1f);

        CameraLerp.InstantSwitch(HeadHook(NPCName.tinstle), CutsceneLibrary.Get().test1);
        yield return new WaitForSeconds(2.5f);

        CameraLerp.InstantSwitch(HeadHook(NPCName.playersOwnThoughts), CutsceneLibrary.Get().test2);

        yield return new WaitForSeconds(2f);
    }

    /// <summary>
    /// routineParameters[0] is an index into template.actors and routineParameters[1] is a hook
    /// name: ["1", X] walks actors[1] to hook X after 1 s, with the camera on the hook.
    /// </summary>
    public IEnumerator ActorRunIn()
    {
        NPCName actr = template.actors[int.Parse(routineParameters[0])].npc;
        yield return new WaitForSeconds(1f);

        yield return StartCoroutine(NPCRunIn(actr, routineParameters[1], false, true));
    }

    public IEnumerator ActorRunIn_NoWait()
    {
        NPCName actr = template.actors[int.Parse(routineParameters[0])].npc;

        yield return StartCoroutine(NPCRunIn(actr, routineParameters[1], false, true));
    }

    /// <summary>
    /// Cuts the camera to the actor with camA before the walk, so the actor must already have a
    /// controller.
    /// </summary>
    public IEnumerator ActorRunIn_Cam()
    {
        NPCName actr = template.actors[int.Parse(routineParameters[0])].npc;
        CameraLerp.InstantSwitch(NPCController.Get(actr).transform, template.camA);
        yield return new WaitForSeconds(1f);

        yield return StartCoroutine(NPCRunIn(actr, routineParameters[1], false, true));
    }

    /// <summary>
    /// routineParameters[0] must be an exact DialogueEmote name, because Enum.Parse is
    /// case-sensitive here. The emote plays on every actor's face, the player's included.
    /// </summary>
    public IEnumerator SetAllStartReactions()
    {
        foreach (CutsceneTemplate.Actor ac in template.actors)
        {
            NPCName a = ac.npc;
            FaceAnimator face = null;

            if (a == NPCName.playersOwnThoughts)
            {
                face = Player.instance.transform.GetComponentInChildren<FaceAnimator>();
            }
            else
            {
                face = NPCController.Get(a).GetComponentInChildren<FaceAnimator>();
            }

            DialogueGroup.DialogueEmote emote = (DialogueGroup.DialogueEmote)System.Enum.Parse(typeof(DialogueGroup.DialogueEmote), routineParameters[0]);

            face.PlayEmotion(emote, true);
        }
        yield return null;
    }

    /// <summary>
    /// Starts each run without waiting for arrival, 0.25 s apart, then waits 0.5 s. Three NPCs
    /// return after 1.25 s, whether or not they have arrived.
    /// </summary>
    public IEnumerator NpcsRunAway(NPCName[] npcs, string hook)
    {

        for (int i = 0; i < npcs.Length; i++)
        {
            StartCoroutine(NPCRunIn(npcs[i], hook, true, false));
            yield return new WaitForSeconds(.25f);
        }
        yield return new WaitForSeconds(.5f);
    }

    /// <summary>
    /// While walking, the NPC is marked busy and ReachedTarget is polled once per frame. If the NPC
    /// has no controller, the loop ends at once and only the final hooking at the InteractionHook
    /// happens.
    /// </summary>
    public IEnumerator NPCRunIn(NPCName npc, string hook, bool run, bool lookAtRunTo = true)
    {
        InteractionHook hk = HookFromPrefab(hook);
        if (lookAtRunTo)
        {
            CameraLerp.InstantSwitch(hk.transform, template.camA);
        }
        NPCController npcc = NPCController.Get(npc);
        NPCStatus.Get(npc).standPoint = null;
        if (npcc != null) npcc.WalkToHere(hk.transform, run);
        if (npcc != null) npcc.busy = true;
        while (npcc != null && npcc.ReachedTarget() == false)
        {
            yield return null;
        }
        if (npcc != null) npcc.busy = false;
        NPCMovementManager.HookUsingJustInteractionHook(hk, npc, false, false);
    }

    public IEnumerator PoltRunIn()
    {
        yield return StartCoroutine(NPCRunIn(NPCName.polt, "runTo", true, true));
    }

    public IEnumerator TinstleRunIn()
    {
        yield return StartCoroutine(NPCRunIn(NPCName.tinstle, "tinstleHook", true, true));

    }

    /// <summary>
    /// Picks the speaker for the camera: the current talker by default, the node's secondaryNPC if
    /// set, and the player for a playerDialogue node, which takes priority over both. It does
    /// nothing when no cutscene is running.
    /// </summary>
    public static void NodeBegan_S(DialogueGroup.DialogueNode node)
    {
        if (instance != null)
        {
            NPCName whoTalks = DialogueGroup.whoIsCurrentlyTalking;

            if (node.secondaryNPC != NPCName.nobody)
            {
                whoTalks = node.secondaryNPC;
            }

            if (node.type == DialogueGroup.NodeType.playerDialogue)
            {
                whoTalks = NPCName.playersOwnThoughts;
            }

            instance.NodeBegan(node, whoTalks);
        }
    }

    public void NodeBegan(DialogueGroup.DialogueNode node, NPCName npc)
    {
        nodeCount++;
        CamStuff(node, npc);
    }

    public void CamStuff(DialogueGroup.DialogueNode node, NPCName npc)
    {
        // Recorded on every node, even when the node has no camera.
        currentCamFromCurrentNode_forEditor = node.cutsceneCam;
        // A node without a CameraSetting keeps the current node camera. It only moves the target
        // to the speaker's head when slowSwitch is set.
        if (node.cutsceneCam == null || node.cutsceneCam.cs == null)
        {
            if (node.cutsceneCam != null && node.cutsceneCam.slowSwitch)
            {
                CamHook(npc);
                CameraLerp.instance.ChangeTarget(camHook);
            }
            return;
        }

        // Consecutive nodes that share a camera object do not cut again.
        if (node.cutsceneCam == currentCamFromCurrentNode)
        {
            return;
        }

        currentCamFromCurrentNode = node.cutsceneCam;
        CameraSetting camState = currentCamFromCurrentNode.cs;
        CamHook(npc);

        if (currentCamFromCurrentNode.slowSwitch)
        {
            CameraLerp.instance.ChangeTarget(camHook);
            CameraLerp.instance.SwitchState(camState);
        }
        else
        {
            // Makes sure the hooks prefab is instantiated before an instant cut.
            InstancedHooks();

            if (string.IsNullOrEmpty(currentCamFromCurrentNode.overrideHook))
            {
                CameraLerp.InstantSwitch(camHook, camState);
            }
            else
            {
                // overrideHook is looked up as any scene object by name, not among the hooks.
                CameraLerp.InstantSwitch(GameObject.Find(currentCamFromCurrentNode.overrideHook).transform, camState);
            }
        }
    }

    /// <summary>
    /// Copies the head hook's position and rotation into one reused CutsceneCamHook object. The
    /// copy is taken at call time and does not follow later head movement. If the speaker has no
    /// controller, camHook stays where the previous speaker put it.
    /// </summary>
    void CamHook(NPCName npc)
    {
        if (npc != NPCName.playersOwnThoughts && NPCController.Get(npc) == null)
        {
            return;
        }

        if (camHook == null)
        {
            camHook = new GameObject().transform;
            camHook.name = "CutsceneCamHook";
        }

        Transform source = HeadHook(npc);

        camHook.transform.position = source.position;
        camHook.transform.rotation = source.rotation;
    }

    InteractionHook HookFromPrefab(string hkName)
    {
        return HookFromPrefab(hkName, InstancedHooks());
    }

    /// <summary>
    /// Returns the first active InteractionHook under hkRoot, root included, whose object name
    /// matches exactly, or null when there is none.
    /// </summary>
    public static InteractionHook HookFromPrefab(string hkName, GameObject hkRoot)
    {
        InteractionHook[] hks = hkRoot.GetComponentsInChildren<InteractionHook>();
        for (int i = 0; i < hks.Length; i++)
        {
            if (hks[i].gameObject.name == hkName)
            {
                return hks[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Like HookFromPrefab, but matches any Transform under the instantiated hooks, so hooks
    /// without an InteractionHook can be found.
    /// </summary>
    public Transform GetTransformHook(string hkName)
    {
        Transform[] hks = InstancedHooks().GetComponentsInChildren<Transform>();
        for (int i = 0; i < hks.Length; i++)
        {
            if (hks[i].gameObject.name == hkName)
            {
                return hks[i];
            }
        }
        return null;
    }

    private ActorState CreateOrFectchActorState(NPCName npc)
    {
        ActorState actState;
        for (int i = 0; i < actorStates.Count; i++)
        {
            if (actorStates[i].whom == npc)
            {
                return actorStates[i];
            }
        }

        actState = new ActorState();
        actorStates.Add(actState);
        actState.whom = npc;

        return actState;
    }

    /// <summary>
    /// The player is teleported to its hook and not tracked. NPCs are recorded in actorStates so
    /// they can be reverted, hooked at their start point, and stripped of ooblets when noOoblets is
    /// set, which needs a controller.
    /// </summary>
    public void HookNPCsAndPlayer()
    {
        if (actorStates == null)
        {
            actorStates = new List<ActorState>();
        }

        for (int i = 0; i < template.actors.Length; i++)
        {
            InteractionHook hk = HookFromPrefab(template.actors[i].startAtHook);

            if (template.actors[i].npc == NPCName.playersOwnThoughts)
            {
                Player.instance.Teleport(hk.transform);
            }
            else
            {
                CreateOrFectchActorState(template.actors[i].npc);
                NPCMovementManager.HookUsingJustInteractionHook(hk, template.actors[i].npc, true);
                if (template.actors[i].noOoblets)
                {
                    NPCController.Get(template.actors[i].npc).DestroyOoblets();
                }
            }
        }
    }

    public bool didChangeMusic;
    public System.Collections.IEnumerator manualCoroutineIfApplicable;
    /// <summary>
    /// Shared by all routines started by name; it is overwritten before each one starts.
    /// </summary>
    private string[] routineParameters;

    [System.NonSerialized]
    public DialogueGroup.DialogueCutsceneCam currentCamFromCurrentNode;
    [System.NonSerialized]
    public DialogueGroup.DialogueCutsceneCam currentCamFromCurrentNode_forEditor;

    Transform camHook;

    GameObject instancedHooks;
    /// <summary>
    /// Instantiated once per Go, on first use.
    /// </summary>
    public GameObject InstancedHooks()
    {
        if (instancedHooks == null)
        {
            instancedHooks = Instantiate(template.hooks);
        }
        return instancedHooks;
    }

    #region npcUtility


    public IEnumerator ChangeScene(string parameter)
    {
        // Only the first '|' field is used, parsed case-sensitively as a SceneTag. The routine
        // ends as soon as loading begins, without waiting for the new scene.
        string scene = parameter.Split('|')[0];
        SceneTag st = SceneTag.notApplicable;
        System.Enum.TryParse<SceneTag>(scene, out st);
        if (st == SceneTag.notApplicable)
        {
            Debug.LogError("Couldn't find scene: " + scene);
            yield break;
        }

        ServiceSingleton<GameManager>.I().sceneTransition = new SceneTransition(st, .4f, .4f, SceneTransition.TravelMode.walk);
        ServiceSingleton<GameManager>.I().BeginLoadScene();
        yield break;
    }

    /// <summary>
    /// The parameter is "npc|hook[|zoom[|value]]". The zoom is turned off only with exactly three
    /// fields and a third field of "false". With four fields the third is ignored and Zoom uses the
    /// fourth, defaulting to -10. "polt|door|false" skips the zoom, while "polt|door|x|-5" zooms by
    /// -5.
    /// </summary>
    public IEnumerator RunOrWalkToHook_WaitForDestination(string parameter, bool run = true)
    {
        string wo = parameter.Split('|')[0];
        string hook = parameter.Split('|')[1];
        bool zoomEnabled = true;
        float zm = -10;
        if (parameter.Split('|').Length == 3 && parameter.Split('|')[2].ToLower() == "false")
        {
            zoomEnabled = false;
        }
        if (parameter.Split('|').Length == 4)
        {
            zm = HelperMonkey.SafeFloatParse(parameter.Split('|')[3].ToLower(), -10f);
        }

        // The NPC name is parsed ignoring case, unlike ChangeScene.
        NPCName whom = (NPCName)System.Enum.Parse(typeof(NPCName), wo, true);
        Transform hk = GetTransformHook(hook);

        NPCController.Get(whom).PointAt(hk.Find("pointAt"));
        NPCStatus.Get(whom).standPoint = null;
        NPCController.Get(whom).WalkToHere(hk, run);
        if (zoomEnabled)
        {
            CameraLerp.instance.Zoom(zm);
        }
        OobletManager.Timeout tm = new OobletManager.Timeout();
        // Stops waiting when the NPC arrives or when the Timeout reports 20 passed, whichever
        // comes first.
        while (!NPCController.Get(whom).ReachedTarget() && !tm.TimedOut(20))
        {
            yield return null;
        }

        InteractionHook ihk = hk.GetComponent<InteractionHook>();
        if(ihk != null)
        {
            NPCMovementManager.HookUsingJustInteractionHook(ihk, whom, false, false);
        }

        yield return new WaitForSeconds(.5f);
    }

    /// <summary>
    /// Same walk, timeout, hooking and 0.5 s wait as above, but with no parsing, no pointing and no
    /// zoom.
    /// </summary>
    public IEnumerator RunOrWalkToHook2(NPCName whom, string hookName, bool run)
    {
        
        Transform hook = GetTransformHook(hookName);
        NPCStatus.Get(whom).standPoint = null;
        NPCController.Get(whom).WalkToHere(hook, run);
        OobletManager.Timeout tm = new OobletManager.Timeout();
        while (!NPCController.Get(whom).ReachedTarget() && !tm.TimedOut(20))
        {
            yield return null;
        }

        InteractionHook ihk = hook.GetComponent<InteractionHook>();

        if (ihk != null)
        {
            NPCMovementManager.HookUsingJustInteractionHook(ihk, whom, false, false);
        }

        yield return new WaitForSeconds(.5f);
    }

    /// <summary>
    /// The parameter is "npc|hook|wait". It does not wait for arrival: it waits the given time, or
    /// 1.5 s when the field is missing or does not parse. The player is pathed to the hook facing
    /// along the hook's forward.
    /// </summary>
    public IEnumerator RunOrWalkToHook_ShortWait(string parameter, bool run = true)
    {
        string[] ps = parameter.Split('|');
        string wo = ps.Length >= 1 ? ps[0] : "";
        string hook = ps.Length >= 2 ? ps[1] : "";
        string wt = ps.Length >= 3 ? ps[2] : "";

        NPCName whom = (NPCName)System.Enum.Parse(typeof(NPCName), wo, true);
        Transform hk = GetTransformHook(hook);

        if (whom == NPCName.playersOwnThoughts)
        {
            Player.instance.SetPathTargetWithFixedOrientation(hk.position, hk.position + hk.forward);
        }
        else
        {
            NPCStatus.Get(whom).standPoint = null;
            NPCController.Get(whom).WalkToHere(hk, run);
        }        

        float waitTime = HelperMonkey.SafeFloatParse(wt, 1.5f);

        yield return new WaitForSeconds(waitTime);
    }

    public IEnumerator PlayerRunToHook(string parameter)
    {
        Transform hook = GetTransformHook(parameter);
        Player.instance.SetPathTargetWithFixedOrientation(hook.position, hook.position + hook.forward);
        yield return new WaitForSeconds(1.5f);
    }

    /// <summary>
    /// The parameter is "hook|wait", and the wait defaults to 1.5 s as in
    /// RunOrWalkToHook_ShortWait.
    /// </summary>
    public IEnumerator PlayerRunToHook_ShortWait(string parameter)
    {
        string[] ps = parameter.Split('|');
        string hook = ps.Length >= 1 ? ps[0] : "";
        string wt = ps.Length >= 2 ? ps[1] : "";

        Transform hk = GetTransformHook(hook);

        Player.instance.SetPathTargetWithFixedOrientation(hk.position, hk.position + hk.forward);

        float waitTime = HelperMonkey.SafeFloatParse(wt, 1.5f);

        yield return new WaitForSeconds(waitTime);
    }

    /// <summary>
    /// The parameter is "hook|wait|setting", and the wait defaults to 1 s. The hook falls back to
    /// any scene object by name. Clearing currentCamFromCurrentNode makes the next dialogue node
    /// re-apply its camera. The setting is switched by name only when given, and instant adds a
    /// hard cut.
    /// </summary>
    public IEnumerator CamLookAt(string parameter, bool instant = false)
    {
        string[] ps = parameter.Split('|');
        string hook = ps.Length >= 1 ? ps[0] : "";
        string wt = ps.Length >= 2 ? ps[1] : "";
        string cs = ps.Length >= 3 ? ps[2] : "";

        float waitTime = HelperMonkey.SafeFloatParse(wt, 1f);

        Transform hk = GetTransformHook(hook);
        if(hk == null)
        {
            Debug.Log("hook is null");
            GameObject go = GameObject.Find(hook);
            if (go != null)
            {
                hk = go.transform;
            }
            if (hk == null)
            {
                Debug.Log("hook is still null");
            }
        }

        currentCamFromCurrentNode = null;
        if (cs != "")
        {
            CameraLerp.instance.SwitchState(cs);
        }
        CameraLerp.instance.ChangeTarget(hk, false);

        if (instant)
        {
            CameraLerp.InstantSwitch(hk, cs);
        }

        Timer tmr = new Timer();
        tmr.StartTimer(waitTime);

        // The timer is advanced once per frame, after rendering, until it finishes.
        while (tmr.IsFinished(false) == false)
        {
            tmr.OnTick();

            yield return mWait;
        }
    }

    #endregion
}
