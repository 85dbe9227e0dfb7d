/*
 * Drives the player's Animator and bones: it feeds per-frame timing and velocity parameters, swaps
 * clips into three stub slots of an AnimatorOverrideController, and then adjusts head and
 * sleepy-posture bones after animation in LateUpdate. Awake wraps the controller first, so every
 * later clip override lands on the wrapper. Start begins a once-per-second scan for a nearby NPC
 * and applies move modes from worn items. In LateUpdate, Head rotation picks a target by priority
 * (override, dialogue talker, looked-at interactable, nearby NPC). Sleepy then bends the spines by
 * energy level, and a change of controller instance triggers move-mode detection again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerAnimator : MonoBehaviour, IMoveMode
{
    #region Variables

    MoveMode currentMoveMode;

    const string STUB_LOOPED_ACTION = "stub_loopedAction";
    const string STUB_ACTION = "stubClip_player_gesture";
    const string STUB_IDLE = "standard_idle";

    /// <summary>
    /// Hashes are computed once per instance so SetMoveMode can compare them against each
    /// AnimatorControllerParameter.nameHash.
    /// </summary>
    int moveModeIDProp = Animator.StringToHash("MoveModeID");
    int switchMoveModeTrigProp = Animator.StringToHash("SwitchMoveMode");
    int noInputIdleProp = Animator.StringToHash("noUserInputIdle");

    //rotations
    public Player player;
    public Animator animator;
    /// <summary>
    /// Smoothed head rotation carried between frames; every branch of Head writes it back to the
    /// head bone so the next frame starts from it.
    /// </summary>
    Quaternion lerpedLookRotation;
    public Transform spine;
    public Transform head;
    public float lookLimit = 80f;
    public float snapSpeed = 2f;
    public float lookSpeed = 2f;

    //targets
    [System.NonSerialized]
    public Transform lookTarget_npc;

    /// <summary>
    /// Static, so the smoothed value is shared by every PlayerAnimator instance and survives
    /// instance changes; it eases toward the target sleepiness in Sleepy.
    /// </summary>
    static float sleepinessLerped;
    /// <summary>
    /// Reset to true in Start; when false, Sleepy eases the lean back toward zero even at low
    /// energy.
    /// </summary>
    public static bool sleepinessAllowed = true;
    public static NPCController npcTalking;
    public ParticleSystem zzzParticles;
    public float sleepyOffset = 20f;

    DeveloperSettings developerSettings;

    bool disallowHeadLook;
    float normalizedTime;
    /// <summary>
    /// Compared against the controller's instance ID each LateUpdate; it starts at 0, so
    /// DetectMoveMode also runs again on the first LateUpdate.
    /// </summary>
    private int mCachedRuntimeAnimatorControllerID;

    bool dontRotateHead;

    public AnimationCurve leanCurve;
    public AnimationCurve armSlackCurve;
    public Transform[] sleepyArms;
    public Transform[] sleepyForearms;
    public float sleepyForearmsAmount = 1f;
    public Transform[] sleepySpines;

    public static Transform overrideTarget;

    bool overrideSetup;
    AnimatorOverrideController overrideController;
    AnimationClip curIdleClip;
    AnimationClip curActionClip;
    AnimationClip curLoopedActionClip;
    /// <summary>
    /// When true, Update loops the idle clip at its own length scaled by dontSync_multiplier
    /// instead of following the music BPM.
    /// </summary>
    bool dontSync;

    public float dontSync_multiplier = 1f;

    #endregion

    #region Unity Messages

    private void Awake()
    {
        developerSettings = DeveloperSettings.Get();
        // Wraps the controller before anything can call an Override method, so those calls find an
        // existing override controller.
        OverrideController();
    }

    private void Start()
    {
        sleepinessAllowed = true;
        StartCoroutine(GetNearbyNPCs());

        DetectMoveMode();
    }

    /// <summary>
    /// Each worn item with a non-default move mode calls SetMoveMode in list order, so the last
    /// such item wins. Null items and items without wearable properties are skipped. A failure
    /// while setting the height offset is logged and the loop goes on with the next item.
    /// </summary>
    public void DetectMoveMode()
    {
        var wornItems = InventoryManager.I().wornItems;
        if(wornItems == null) { return; }

        for(int i = 0; i < wornItems.Count; i++)
        {
            if(wornItems[i] == null)
            {
                continue;
            }
            if(wornItems[i].wearableProperties == null)
            {
                continue;
            }
            if(wornItems[i].wearableProperties.moveMode != MoveMode.DEFAULT)
            {
                SetMoveMode(wornItems[i].wearableProperties.moveMode);
            }

            if(wornItems[i].wearableProperties.UseVerticalOffset())
            {
                try 
                { 
                    Player.instance.SetHeightOffsetForWornItem(wornItems[i].wearableProperties.verticalOffset);
                }
                catch 
                { 
                    Debug.LogError("couldn't set height offset"); 
                }
            }
        }
    }

    public MoveMode GetMoveMode()
    {
        return currentMoveMode;
    }

    public void SetMoveMode(MoveMode mode)
    {
        currentMoveMode = mode;

        // Sets only the parameters the current controller declares, because a controller may lack
        // the move-mode ID or the switch trigger.
        for (int i = 0; i < animator.parameters.Length;i++)
        {
            var ap = animator.parameters[i];
            if(ap.nameHash == moveModeIDProp)
            {
                animator.SetInteger(moveModeIDProp, (int)mode);
            }
            else if(ap.nameHash == switchMoveModeTrigProp)
            {
                animator.SetTrigger(switchMoveModeTrigProp);
            }
        }
    }

    public void ToggleNoInputIdleState(bool isIdle)
    {
        animator.SetBool(noInputIdleProp, isIdle);
    }

    /// <summary>
    /// Runs forever: once per second it clears the target and then takes the neck of the first NPC
    /// within 3 units on the flattened plane. The iteration order decides which NPC wins when
    /// several are close.
    /// </summary>
    IEnumerator GetNearbyNPCs()
    {
        while(true)
        {
            lookTarget_npc = null;
            
            var find = FindObjectsOfType<NPCController>();
            for (int i = 0; i < find.Length; i++)
            {
                if (HelperMonkey.FlattenedDistance(transform.position, find[i].transform.position) < 3f)
                {
                    lookTarget_npc = find[i].neck;
                    break;
                }
            }

            yield return new WaitForSeconds(1f);
        }
    }

    #endregion

    #region Animator controls

    public void PerformGesture(DialogueGroup.DialogueGesture gesture, DialogueGroup.DialogueFX fx)
    {
        // A none gesture only re-enables head look and plays nothing; otherwise the gesture's own
        // flag replaces it.
        if(gesture == DialogueGroup.DialogueGesture.none)
        {
            disallowHeadLook = false;
        }

        if (animator != null && gesture != DialogueGroup.DialogueGesture.none)
        {
            // The gesture library is indexed by the enum's integer value, so its array order must
            // match the enum.
            var gestureAnim = DialogueGestureLibrary.Get().gestures[(int)gesture];
            disallowHeadLook = gestureAnim.disallowHeadLook;
            QuickPlayClip(gestureAnim.clip);
        }
    }

    /// <summary>
    /// Maps the idle clip length, rounded to whole seconds, to a speed factor for beat syncing. For
    /// example, a 4 s clip gives 0.25 and a 0.4 s clip rounds to 0 and gives 2. A null clip, or a
    /// rounded length of 17 or more, gives 1/16.
    /// </summary>
    private float DanceSyncHelperMultiplier()
    {
        if (curIdleClip != null)
        {
            int roundedTime = Mathf.RoundToInt(curIdleClip.length);
            if (roundedTime <= 0)
            {
                return 2f;
            }
            switch (roundedTime)
            {
                case 0:
                    return 2f;
                case 1:
                    return 1f;
                case 2:
                    return 0.5f;
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                    return 0.25f;
                case 9:
                case 10:
                case 11:
                case 12:
                case 13:
                case 14:
                    return 0.125f;
                case 15:
                case 16:
                    return 0.0625f;
            }
        }
        return 1f/16f;
    }

    void Update()
    {
        // Worked values at Time.time 5.3: unsynced with a 2 s clip and multiplier 1 gives 5.3*0.5
        // = 2.65, wrapped to 0.65. Synced at 120 BPM with a 4 s looping clip gives 5.3*1*0.25 =
        // 1.325, wrapped to 0.325. A non-looping or null clip clamps the value, so it stays at 1
        // after the first second.
        normalizedTime = Time.time;
        if(dontSync)
        {
            if (curIdleClip == null)
            {
                normalizedTime %= 1f;
            }
            else
            {
                normalizedTime *= (1f / curIdleClip.length) * dontSync_multiplier;
                normalizedTime %= 1f;
            }
        }
        else
        {
            if (curIdleClip != null && curIdleClip.isLooping)
            {
                normalizedTime *= (MusicManager.I().currentBPM / 120f) * (DanceSyncHelperMultiplier());
                normalizedTime %= 1f;
            }
            else
            {
                normalizedTime = Mathf.Clamp(normalizedTime, 0f, 1f);
            }
        }

        if (animator != null)
        {
            animator.SetFloat("normalizedTime", normalizedTime);

            animator.SetFloat("VelocityMag", player.GetPlayerVelocityMagnitude());
        }
    }

    void LateUpdate()
    {
        if(overrideTarget == null)
        {
            // Layer 0 states tagged "dontFlip" freeze look-at, except while a static override
            // target is set.
            dontRotateHead = animator.GetCurrentAnimatorStateInfo(0).IsTag("dontFlip");
        }
        else 
        { 
            dontRotateHead = false;
        }
        // Runs after the Animator has posed the bones this frame, so these rotations sit on top of
        // the animation instead of being replaced by it.
        Head();
        Sleepy();

        //got new anim controller, so redetect move mode
        if(mCachedRuntimeAnimatorControllerID != animator.runtimeAnimatorController.GetInstanceID())
        {
            mCachedRuntimeAnimatorControllerID = animator.runtimeAnimatorController.GetInstanceID();
            DetectMoveMode();
        }
    }

    void Sleepy()
    {
        //rotation
        float sleepy = InventoryManager.I().currentPlayerEnergy * 1f / (NumberLibrary.PlayerEnergySize() * 1f);
        sleepy = 1f - sleepy;
        sleepy = Mathf.Clamp01(sleepy);

        // Frame-rate-scaled easing: about deltaTime*2 of the gap closes each frame.
        sleepinessLerped = Mathf.Lerp(sleepinessLerped, sleepinessAllowed ? sleepy : 0f, Time.deltaTime * 2f);

        if (sleepy > 0.9f)
        {
            if (!zzzParticles.isPlaying)
            {
                zzzParticles.Play();
            }
        }
        else
        {
            if (zzzParticles.isPlaying)
            {
                zzzParticles.Stop();
            }
        }

        //store arms
        Quaternion[] storedArms = new Quaternion[sleepyArms.Length];
        for(int i = 0; i < storedArms.Length; i++)
        {
            storedArms[i] = sleepyArms[i].rotation;
        }

        //spine lean
        for (int i = 0; i < sleepySpines.Length; i++)
        {
            var r = sleepySpines[i].localRotation;
            // The lean is applied on the local X axis on top of the animated pose, scaled by
            // sleepyOffset times the lean curve at the smoothed sleepiness.
            r *= Quaternion.Euler(new Vector3(sleepyOffset * leanCurve.Evaluate(sleepinessLerped), 0, 0));
            sleepySpines[i].localRotation = r;
        }

        //restore arms
        for(int i = 0; i < sleepyArms.Length; i++)
        {
            sleepyArms[i].rotation = storedArms[i];
        }

        //arm slack
        for (int i = 0; i < sleepyForearms.Length; i++)
        {
            // The arm-slack curve picks how far the forearms blend toward their identity local
            // rotation, from 0 (animated) to 1 (fully limp).
            sleepyForearms[i].localRotation = Quaternion.Lerp(sleepyForearms[i].localRotation, Quaternion.identity, armSlackCurve.Evaluate(sleepinessLerped));
        }
    }

    #endregion

    #region Interactions

    public void PerformAnimationForInteraction(string animationName, GameObject target, bool useTool)
    {
        float playbackSpeed = 1f;
        // Only "watering" takes its speed from JobLibrary.WCP(); every other interaction plays at
        // 1.
        if (animationName == "watering") playbackSpeed = JobLibrary.WCP().animationSpeed;

        PlayClip(animationName, playbackSpeed);

        if (target != null)
        {
            if (useTool)
            {
                // The tool is used through the first ToolJoint found in the scene, and only when a
                // target exists and useTool is set.
                FindObjectOfType<ToolJoint>().UseTool(target);
            }
        }
    }

    #endregion

    #region Animation clip

    public void PlayClip(string animationName, float speedMultiplier = 1f)
    {
        var clip = PlayerAnimationLibrary.Get().GetClip(animationName);
        // A missing library entry still sets "instantSnapBack" to true and then returns without
        // any trigger.
        bool instantSnap = clip == null ? true : clip.snapback;
        animator.SetBool("instantSnapBack", instantSnap);

        if(clip == null)
        {
            return;
        }

        if(clip != null)
        {
            OverrideActionAnimation(clip.clip);
            // The final playback rate is the entry's own multiplier times the caller's; for
            // example, 1.5 and 2 give 3.
            animator.SetFloat("gesturePlayback", clip.playbackMultiplier * speedMultiplier);
        }

        // Entries flagged wholeBody fire "playClip_upper_new"; all others fire "playClip_new".
        if(clip.wholeBody)
        {
            animator.SetTrigger("playClip_upper_new");
        }
        else
        {
            animator.SetTrigger("playClip_new");
        }
    }

    /// <summary>
    /// Takes a raw clip with no library entry, so its speed is the caller's multiplier alone, and
    /// it always fires "playClip_upper_new".
    /// </summary>
    public void QuickPlayClip(AnimationClip clip, bool instantSnapBack = false, float speedMultiplier = 1f)
    {
        if(clip == null)
        {
            return;
        }

        animator.SetBool("instantSnapBack", instantSnapBack);

        if (clip != null)
        {
            OverrideActionAnimation(clip);
            animator.SetFloat("gesturePlayback", speedMultiplier);
        }

        animator.SetTrigger("playClip_upper_new");
    }

    public void PlayLoopedAction(string animationName)
    {
        var clip = PlayerAnimationLibrary.Get().GetClip(animationName);
        if(clip == null)
        {
            return;
        }

        PlayLoopedAction(clip.clip);
    }

    /// <summary>
    /// A null clip still sets "loopedAction" to true, so the clip already in the looped slot plays.
    /// </summary>
    public void PlayLoopedAction(AnimationClip clip)
    {
        if (clip != null)
        {
            OverrideLoopedAction(clip);
        }
        animator.SetBool("loopedAction", true);
    }

    public void StopLoopedAction()
    {
        animator.SetBool("loopedAction", false);
    }

    #endregion

    #region Looking

    void Head()
    {
        // In the overworld scene the head keeps its animated pose and the smoothed rotation is not
        // updated.
        if (GameManager.I().WhatSceneAreWeIn() == SceneTag.overworld)
        {
            return;
        }

        if (spine == null)
        {
            return;
        }

        if (dontRotateHead)
        {
            // Tracks the animated head quickly while frozen, so the smoothed value is close to the
            // pose when look-at resumes and the head does not jump.
            lerpedLookRotation = Quaternion.Lerp(lerpedLookRotation, head.rotation, Time.deltaTime * 20f);
            head.rotation = lerpedLookRotation;
            return;
        }

        if (Target() == null)
        {
            //look at body
            lerpedLookRotation = Quaternion.Lerp(lerpedLookRotation, spine.rotation, Time.deltaTime * snapSpeed);
            head.rotation = lerpedLookRotation;
            return;
        }

        if (head == null)
        {
            Debug.LogWarning("you forgot the head");
            return;
        }

        var lookDirection = Target().position - head.position;
        lookDirection.Normalize();
        // Looking down is limited by clamping y after normalizing; LookRotation accepts the vector
        // without normalizing it again.
        if (lookDirection.y < -0.5f)
        {
            lookDirection.y = -0.5f;
        }
        var goodLookRotation = Quaternion.LookRotation(lookDirection);

        // Targets more than lookLimit degrees from the spine's facing are dropped, and the head
        // eases back to the spine at snapSpeed.
        if (Quaternion.Angle(spine.rotation, goodLookRotation) > lookLimit)
        {
            lerpedLookRotation = Quaternion.Lerp(lerpedLookRotation, spine.rotation, Time.deltaTime * snapSpeed);
        }
        else
        {
            lerpedLookRotation = Quaternion.Lerp(lerpedLookRotation, goodLookRotation, Time.deltaTime * lookSpeed);
        }

        head.rotation = lerpedLookRotation;
    }

    /// <summary>
    /// The order sets priority: a static override target first, then the talking NPC's neck in
    /// dialogue, then no target in cutscenes. Next comes the looked-at interactable, only in the
    /// normal state and not for NPC interactors, preferring its tooltip hook. Last is the nearby
    /// NPC found by GetNearbyNPCs.
    /// </summary>
    Transform Target()
    {
        GameManager.GameState st = GameManager.I().currentState;

        if (overrideTarget)
        {
            return overrideTarget;
        }

        if (st == GameManager.GameState.dialogue) //lookingAtTalker
        {
            if (npcTalking != null)
            {
                return npcTalking.neck;
            }
            else
            {
                return null;
            }
        }
        else if (st == GameManager.GameState.cutscene || st == GameManager.GameState.cutscene_noFrame)
        {
            return null;
        }

        Interactable lookingAt = InputController.I().lookingAt;
        if (st != GameManager.GameState.normal)
        {
            lookingAt = null;
        }

        if (!developerSettings.disableLookAtInteractables && lookingAt != null && lookingAt.interactor.GetType() != typeof(NPCController))
        {
            if (lookingAt.tooltipHook != null)
            {
                return lookingAt.tooltipHook.transform;
            }
            else
            {
                return lookingAt.transform;
            }
        }
        else
        {
            return lookTarget_npc;
        }
    }

    #endregion

    #region Override Controller

    public AnimatorOverrideController OverrideController()
    {
        // Built once and wraps the current controller. If the animator's controller is later
        // replaced, a new override controller is built around the replacement and the current
        // clips are put on it again.
        if (overrideController == null || animator.runtimeAnimatorController != overrideController)
        {
            overrideController = new AnimatorOverrideController();
            overrideController.runtimeAnimatorController = animator.runtimeAnimatorController;
            overrideController.name = animator.runtimeAnimatorController.name;
            animator.runtimeAnimatorController = overrideController;
            // Putting the current clips back onto a new wrapper keeps the idle, action and looped
            // slots when the controller changes.
            overrideController[STUB_IDLE] = curIdleClip;
            overrideController[STUB_ACTION] = curActionClip;
            overrideController[STUB_LOOPED_ACTION] = curLoopedActionClip;
        }

        return overrideController;
    }

    public void OverrideIdleAnimation(PlayerAnimationLibrary.AnimationIdleHolder clipHolder)
    {
        OverrideIdleAnimation(clipHolder.clip);
        // Must come after the clip override, because that call resets dontSync to false.
        if (!clipHolder.doSyncWithMusic)
        {
            dontSync = true;
            dontSync_multiplier = clipHolder.speedMultiplier;
        }
    }

    public void OverrideIdleAnimation(AnimationClip clip)
    {
        // A null clip always goes through, so the slot can be cleared even when it is already
        // null.
        if(clip != null && curIdleClip == clip)
        {
            return;
        }
        this.dontSync = false;
        this.curIdleClip = clip;
        OverrideController()[STUB_IDLE] = clip;
    }

    public void OverrideLoopedAction(AnimationClip clip)
    {
        if (clip != null && curLoopedActionClip == clip)
        {
            return;
        }

        this.curLoopedActionClip = clip;
        OverrideController()[STUB_LOOPED_ACTION] = clip;
    }

    public void OverrideActionAnimation(AnimationClip clip)
    {
        // Compares without a null guard, so assigning null again when the slot is already null is
        // skipped.
        if(curActionClip == clip)
        {
            return;
        }

        this.curActionClip = clip;
        OverrideController()[STUB_ACTION] = clip;
    }

    #endregion

    #region Odd Routines

    public void DropFertilizerAnimation(Transform target, CollectableItem fertilizer)
    {
        StartCoroutine(RenderFert_Routine(target, fertilizer));
    }

    /// <summary>
    /// The drop is spawned under the right hand with its local pose. After 0.4 s it is detached in
    /// place, turned upright and plays "DropFertilizer". After another 0.4 s the puff and sparkle
    /// appear at the target, and the drop is destroyed once its animation ends.
    /// </summary>
    IEnumerator RenderFert_Routine(Transform target, CollectableItem fertilizer)
    {
        GameObject drop = GameObject.Instantiate(GraphicsLibrary.Get().fertDrop);
        drop.transform.SetParent(PropJoint.Get().rightHand, false);
        drop.GetComponentInChildren<MeshFilter>().mesh = fertilizer.mesh;

        yield return new WaitForSeconds(0.4f);
        drop.transform.parent = null;
        drop.transform.rotation = Quaternion.identity;
        Animation animation = drop.GetComponent<Animation>();
        animation.Play("DropFertilizer");
        yield return new WaitForSeconds(0.4f);

        GameObject puff = GameObject.Instantiate(GraphicsLibrary.Get().groundPuff_noDelay, target.transform.position, Quaternion.identity);
        GameObject sparkle = GameObject.Instantiate(GraphicsLibrary.Get().sparkleMoment, target.transform.position, Quaternion.identity);
        while (animation.isPlaying)
        {
            yield return null;
        }

        GameObject.Destroy(drop);
    }

    #endregion

    #region Strings

    public string GetIdleName()
    {
        // Reads the slot from the override controller itself rather than from the cached field,
        // returning "<null>" when it is empty; the two getters below do the same.
        var clip = OverrideController()[STUB_IDLE];
        if (clip != null)
        {
            return clip.name;
        }
        else
        {
            return "<null>";
        }
    }

    public string GetLoopedActionName()
    {
        var clip = OverrideController()[STUB_LOOPED_ACTION];
        if (clip != null)
        {
            return clip.name;
        }
        else
        {
            return "<null>";
        }
    }

    public string GetActionName()
    {
        var clip = OverrideController()[STUB_ACTION];
        if (clip != null)
        {
            return clip.name;
        }
        else
        {
            return "<null>";
        }
    }

    #endregion
}
