/*
 * Drives the player character: it turns input into NavMeshAgent velocity, walks the agent to
 * interaction targets and turns it to face them, and animates the body, held props and head scale.
 * Each Update sets a height offset when on the player farm, then runs InterpretState, then
 * AnimationBehaviour, then completes or ends the current PlayerInteraction, then the wander check.
 * SetInteractionTarget starts an interaction and paths to a stand point through
 * WaitForAnimatorToSetPathTarget, SetPathTarget and TryToSetDestination. InterpretState then moves
 * the string state in actionStatus from movingToTarget to atTarget, turningToTarget and
 * navigationComplete, where the interaction begins. SetVelocity instead writes velocity straight
 * into the agent, with a roller-skate slope model and sprint stamina, and switches the state to
 * manualControl. Head swell, stamina and speed effects are read from and written to
 * InventoryManager, so they outlive this component.
 */
using TileStuff;
using UnityEngine;
using UnityEngine.AI;
using System.Collections;
using System.Collections.Generic;
using Random = System.Random;
using Button = UnityEngine.UI.Button;
using Rewired;
using UnityStandardAssets.ImageEffects;

public class Player : MonoBehaviour, IFollowee
{
    /// <summary>
    /// Mirrors whether internalInstance is non-null. The instance setter keeps the two in step, and
    /// OnDestroy clears it.
    /// </summary>
    private static bool hasInstance;
    private static Player internalInstance;

    public NavMeshAgent navMeshAgent;
    public Animator animator;
    /// <summary>
    /// Current interaction, or null. Update completes and ends it. SetVelocity ignores input for 2
    /// seconds after it is created. The look-at code faces its target instead of
    /// nonInteractionLookAt.
    /// </summary>
    private PlayerInteraction interaction;
    /// <summary>
    /// Point that ReachedTarget measures against. TryToSetDestination replaces it with the agent's
    /// path end, and Teleport sets it to the teleport position.
    /// </summary>
    private Vector3 pathingTarget;
    [System.NonSerialized]
    public string actionStatus;
    private GameObject targetIndicator;
    public Transform head;
    /// <summary>
    /// When true, arriving at the path end leads to turningToTarget before NavigationComplete. When
    /// false, navigation completes as soon as the player arrives.
    /// </summary>
    private bool lookAtTarget;
    private Vector3 nonInteractionLookAt;
    public Transform hand;
    public Transform rightHand;
    public InventoryItemGetAnimatey animateItemGet;
    /// <summary>
    /// While true, SetVelocity zeroes the input, and WaitForAnimatorToSetPathTarget holds off
    /// pathing for up to 10 seconds.
    /// </summary>
    public bool performingWholeBodyGesture;
    private PlayerAnimator pa;
    private PlayerLayerController plc;
    private FloppySpine[] spines;
    /// <summary>
    /// Magnitude of mLastVel. It is cached once per SetVelocity call and returned by
    /// GetPlayerVelocityMagnitude.
    /// </summary>
    private float mLastVelMagnitude;
    private Vector3 mLastVel;
    /// <summary>
    /// Handle of a pending WaitForAnimatorToSetPathTarget, so a new interaction or a timeout can
    /// stop it before it paths.
    /// </summary>
    private IEnumerator mIEWaitForAnimatorSetPathTarget;
    public Transform headHookForDialogue;
    private IEnumerator mIEHeadSwell;
    private float defaultHeadScale;
    /// <summary>
    /// Realtime at which the "not looking to dance" tip was last shown. CheckWanderOoblets uses it
    /// to throttle itself.
    /// </summary>
    private float lastOobletWanderCheckTime;
    /// <summary>
    /// Extra agent baseOffset from a worn item. Update adds it to the per-tile offset each frame on
    /// the farm.
    /// </summary>
    private float mWornItemHeightOffset;
    private NewFollowbabyTest followBabyHooker;
    /// <summary>
    /// Non-null while the forced straight walk runs. AnimationBehaviour reads it to play walking
    /// animation.
    /// </summary>
    private IEnumerator mIEMoveStraight;

    public static bool HasInstance => hasInstance;
    /// <summary>
    /// Assigning through this property also updates hasInstance, so HasInstance stays in step with
    /// the stored reference.
    /// </summary>
    public static Player instance
    {
        get
        {
            return internalInstance;
        }
        set
        {
            internalInstance = value;
            if (internalInstance != null)
            {
                hasInstance = true;
            }
            else
            {
                hasInstance = false;
            }
        }
    }

    /// <summary>
    /// Caches the spines and the animator component, applies the first idle and sets player
    /// avoidance. When headSwellFactor, headSwellDay and headSwellTime are all zero, the factor is
    /// set to 1, so a zero factor never scales the head to nothing. Any other non-default factor is
    /// reapplied with saveValues false, which keeps the stored day and time so LateUpdate still
    /// reverts it on schedule.
    /// </summary>
    public void Awake()
    {
        this.spines = this.GetComponentsInChildren<FloppySpine>();
        this.pa = this.GetComponentInChildren<PlayerAnimator>();
        this.PA().OverrideIdleAnimation(PlayerAnimationLibrary.Get().playerIdles[0]);
        DataLibrary.SetAgentAvoidance(this.navMeshAgent, DataLibrary.AvoidanceLevel.player, false);
        if (ManagerSingleton<InventoryManager>.I().headSwellFactor == 0f &&
            ManagerSingleton<InventoryManager>.I().headSwellDay == 0 && ManagerSingleton<InventoryManager>.I().headSwellTime == 0 )
        {
            ManagerSingleton<InventoryManager>.I().headSwellFactor = 1f;
        }
        this.defaultHeadScale = 1f;
        if (ManagerSingleton<InventoryManager>.I().headSwellFactor != this.defaultHeadScale)
        {
            this.ChangeHeadSwell(ManagerSingleton<InventoryManager>.I().headSwellFactor, false, 0f);
        }
    }

    private void OnDestroy()
    {
        // Only the current instance clears the flag, so destroying some other Player leaves
        // HasInstance as it was.
        if (this == instance)
        {
            hasInstance = false;
        }
    }

    public Transform GetHeadHookForDialogue()
    {
        return this.headHookForDialogue;
    }

    /// <summary>
    /// Animates head scale from its current x scale to targetScale over a 0.33 second timer, after
    /// an optional delay. Because StartCoroutine runs the body up to its first yield at once, with
    /// no delay the target factor is already stored in InventoryManager when ChangeHeadSwell
    /// returns.
    /// </summary>
    private IEnumerator _HeadSwell(float targetScale, bool saveValues, float startDelay = 0f)
    {
        if (startDelay > 0f)
        {
            yield return new WaitForSeconds(startDelay);
        }

        this.headSwellTimer.StartTimer(0.33f, false);

        float start = this.head.localScale.x;
        float target = targetScale;
        bool gotBigger = target > start;

        // The day and tick are recorded only for a non-default target. LateUpdate uses them to
        // decide when the swell wears off.
        if (saveValues && target != this.defaultHeadScale)
        {
            ManagerSingleton<InventoryManager>.I().headSwellDay =
                ServiceSingleton<GameManager>.I().day;
            ManagerSingleton<InventoryManager>.I().headSwellTime =
                ServiceSingleton<GameManager>.I().timeOfDayInTicks;
        }

        // Stored before the animation plays, so the saved factor already reflects the target even
        // if this coroutine is stopped midway.
        ManagerSingleton<InventoryManager>.I().headSwellFactor = target;

        // A target below 1 adds a BigEyes mesh under the Head bone, with zeroed local position and
        // rotation and unit scale.
        if (target < 1f)
        {
            Transform head = this.GetComponentInChildren<PlayerCreator>().GetBone("Head");
            GameObject big_eyes = HelperMonkey.MakeMesh(GraphicsLibrary.Get().playerShrunkHeadEyes, null);
            big_eyes.name = "BigEyes";
            big_eyes.transform.parent = head;
            big_eyes.transform.localPosition = Vector3.zero;
            big_eyes.transform.localRotation = Quaternion.identity;
            big_eyes.transform.localScale = Vector3.one;
        }

        // Returning to the default scale destroys the BigEyes child, if one is found under the
        // Head bone.
        if (target == this.defaultHeadScale)
        {
            Transform big_eyes = PlayerCreator.worldInstance.GetBone("Head").Find("BigEyes");
            if (big_eyes != null)
            {
                Destroy(big_eyes.gameObject);
            }
        }

        while (!this.headSwellTimer.IsFinished(false))
        {
            // This ensures the swell value gets to the goal rather than getting stuck at the target due to float imprecision
            this.headSwellTimer.OnTick();
            var myPercent = this.headSwellTimer.GetCompletePercent();
            myPercent = gotBigger ? myPercent : (1 - myPercent);

            // Each frame samples npcHeadSwellCurve at the timer's completion and passes it to
            // RemapUnclamped with the 0..1 and start..target ranges. Curve values outside 0..1 can
            // therefore overshoot the target briefly.
            float curValue = HelperMonkey.RemapUnclamped(GraphicsLibrary.Get().npcHeadSwellCurve.Evaluate(this.headSwellTimer.GetCompletePercent()),
                0, 1,start,target);
            this.head.localScale = Vector3.one * curValue;
            yield return null;
        }
        // Snaps exactly to the target once the timer finishes, whatever the last curve sample was.
        this.head.localScale = Vector3.one * target;
    }

    /// <summary>
    /// Stops any running swell first, so only one coroutine writes the head scale. The new one
    /// starts from the head's current scale, so an interrupted swell continues from where it was.
    /// </summary>
    public void ChangeHeadSwell(float targetScale, bool saveValues, float startDelay = 0f)
    {
        if (this.mIEHeadSwell != null)
        {
            this.StopCoroutine(this.mIEHeadSwell);
        }
        this.mIEHeadSwell = this._HeadSwell(targetScale, saveValues, startDelay);
        this.StartCoroutine(this.mIEHeadSwell);
    }

    private void CheckWanderOoblets()
    {
        //dancing from far away fix bug w yold
        float time = Time.realtimeSinceStartup;
        // The throttle uses realtimeSinceStartup, so time scale does not affect it. The timestamp
        // is set only when the tip is shown, so the scan runs every frame until a tip appears,
        // then pauses for 1.5 seconds.
        if (time - this.lastOobletWanderCheckTime <= 1.5f)
        {
            return;
        }

        // The scan only runs with no current interaction, the confirm button pressed and
        // OobWander.CanAlert true.
        Rewired.Player rewiredPlayer;
        InputController ic;
        InputController.GetInputObjects(out ic, out rewiredPlayer);
        if (this.interaction == null && ic.ConfirmButton(rewiredPlayer, false) && OobWander.CanAlert())
        {
            int len = OobWander.allWanderers.Count;
            Vector3 playerPos = this.transform.position;
            for (int i = 0; i < len; i++)
            {
                // A squared distance above 4 means the wanderer is farther than 2 units away. Only
                // the first wanderer in range triggers the tip.
                if ((OobWander.allWanderers[i].position - playerPos).sqrMagnitude > 4f)
                {
                    continue;
                }

                ManagerSingleton<UIManager>.I()
                    .GetPanel<UI_ErrorTip>(null, 0, -1)
                    .Init(TextObject.Create("UI_Misc/notLookingToDance", "Not looking to dance", ""), -1);
                this.lastOobletWanderCheckTime = time;
                break;
            }
        }
    }

    /// <summary>
    /// Returns the cached PlayerAnimator, searching the children again only when the cached
    /// reference is null. PLC below works the same way for PlayerLayerController.
    /// </summary>
    public PlayerAnimator PA()
    {
        if (pa == null)
        {
            pa = this.GetComponentInChildren<PlayerAnimator>();
        }
        return pa;
    }

    public PlayerLayerController PLC()
    {
        if (plc == null)
        {
            plc = this.GetComponentInChildren<PlayerLayerController>();
        }
        return plc;
    }

    /// <summary>
    /// Writes the agent's baseOffset. On the player farm, Update overwrites it every frame with the
    /// tile offset plus mWornItemHeightOffset.
    /// </summary>
    public void SetHeightOffset(float f)
    {
        this.navMeshAgent.baseOffset = f;
    }

    /// <summary>
    /// Remembers the worn-item part so that Update's per-tile recompute keeps it. For example, 0.05
    /// on a farm tile gives 0.15 + 0.05 = 0.2.
    /// </summary>
    public void SetHeightOffsetForWornItem(float f)
    {
        this.mWornItemHeightOffset = f;
        this.SetHeightOffset(f);
    }

    public void SetNonInteractionLookAt(Vector3 pos)
    {
        this.nonInteractionLookAt = pos;
    }

    /// <summary>
    /// Acts on the renderers under the static instance, not necessarily this object. It leaves the
    /// invisible flag unchanged, although ToggleRenderers and the static BeInvisible and BeVisible
    /// read that flag.
    /// </summary>
    public void BeVisible(bool toggle)
    {
        Renderer[] ar = instance.gameObject.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in ar)
        {
            r.enabled = toggle;
        }
    }

    /// <summary>
    /// Both FetchTarget overloads look up the child NewFollowbabyTest on first use and forward the
    /// target to it.
    /// </summary>
    public void FetchTarget(FollowBaby f)
    {
        if (this.followBabyHooker == null)
        {
            this.followBabyHooker = this.GetComponentInChildren<NewFollowbabyTest>();
        }
        this.followBabyHooker.FetchTarget(f);
    }

    public void FetchTarget(PatootBehav pb)
    {
        if (this.followBabyHooker == null)
        {
            this.followBabyHooker = this.GetComponentInChildren<NewFollowbabyTest>();
        }
        this.followBabyHooker.FetchTarget(pb);
    }

    public void Dance()
    {
        this.pa.PlayClip("dance", 1f);
    }

    public void Alarmed()
    {
        this.pa.PlayClip("alarmed", 1f);
    }

    /// <summary>
    /// IMGUI entry point. It draws a notice box when no player exists, otherwise the instance's
    /// debug buttons.
    /// </summary>
    public static void Static_DebugGUI()
    {
        if (instance == null)
        {
            GUILayout.Box("no instance of this class exists yet");
            return;
        }
        instance.Instance_DebugGUI();
    }

    /// <summary>
    /// Button 0 restores the first idle. The loop starts at 1 and lists every other idle by its
    /// clip name.
    /// </summary>
    public void Instance_DebugGUI()
    {
        if (GUILayout.Button("animator set default idle"))
        {
            this.PA().OverrideIdleAnimation(PlayerAnimationLibrary.Get().playerIdles[0]);
        }
        for (int i = 1; i < PlayerAnimationLibrary.Get().playerIdles.Length; i++)
        {
            if (GUILayout.Button(PlayerAnimationLibrary.Get().playerIdles[i].clip.name))
            {
                this.PA().OverrideIdleAnimation(PlayerAnimationLibrary.Get().playerIdles[i]);
            }
        }

        if (GUILayout.Button("level up"))
        {
            ManagerSingleton<InventoryManager>.I().PlayerLevel++;
        }

    }

    public void Plant()
    {
        this.pa.PlayClip("plant", 1f);
    }

    /// <summary>
    /// Returns the flag that SetInteractionTarget sets and NullInteraction clears.
    /// </summary>
    public bool HasInteraction()
    {
        return this.hasInteraction;
    }

    public void Arrive(float distance)
    {
        this.StartCoroutine(this.ArriveRoutine(distance));
    }

    public void SimpleArrive()
    {
        this.StartCoroutine(this.SimpleArriveRoutine());
    }

    /// <summary>
    /// Waits one frame, re-enables the agent, waits another frame, then clears any interaction.
    /// </summary>
    private IEnumerator SimpleArriveRoutine()
    {
        yield return null;
        this.navMeshAgent.enabled = true;
        yield return null;
        this.NullInteraction();
    }

    /// <summary>
    /// After the same two-frame re-enable, walks the player distance units straight ahead with
    /// acceleration raised to 30. It then restores the original acceleration once the flattened
    /// distance is at most ZOMBIE_WALK_SPEED (0.3). For example, at the origin facing +Z with
    /// distance 3, the stand point is (0,0,3) and the look point (0,0,4), so the player keeps
    /// facing forward on arrival.
    /// </summary>
    public IEnumerator ArriveRoutine(float distance = 3f)
    {
        yield return null;
        this.navMeshAgent.enabled = true;
        yield return null;
        this.NullInteraction();
        Vector3 standPosition = this.transform.position + this.transform.forward*distance;
        Vector3 lookAt = standPosition + this.transform.forward*1f;
        float defaultAcceleration = this.navMeshAgent.acceleration;
        this.navMeshAgent.acceleration = 30f;
        this.SetPathTargetWithFixedOrientation(standPosition, lookAt);
        while (HelperMonkey.FlattenedDistance(transform.position, standPosition) > ZOMBIE_WALK_SPEED)
        {
            yield return null;
        }
        this.navMeshAgent.acceleration = defaultAcceleration;
    }
    /// <summary>
    /// True restarts the straight walk and false stops it and clears the handle. AnimationBehaviour
    /// uses whether the handle is null to decide on walking animation.
    /// </summary>
    public void ForceMoveStraight(bool val)
    {
        if (val)
        {
            if (this.mIEMoveStraight != null)
            {
                this.StopCoroutine(this.mIEMoveStraight);
            }
            this.mIEMoveStraight = this._ForceMoveStraight();
            this.StartCoroutine(this.mIEMoveStraight);
        }
        else
        {
            if (this.mIEMoveStraight != null)
            {
                this.StopCoroutine(this.mIEMoveStraight);
                this.mIEMoveStraight = null;
            }
        }
    }

    /// <summary>
    /// Each frame this zeroes the agent's velocity, so the agent adds no motion of its own, and
    /// moves the transform 5 units per second along its forward. It loops until
    /// ForceMoveStraight(false) stops it.
    /// </summary>
    private IEnumerator _ForceMoveStraight()
    {
        while (true)
        {
            this.navMeshAgent.velocity = Vector3.zero;
            this.transform.position += this.transform.forward * 5f * Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
    }

    private UnityEngine.Vector3 FindNavMeshGroundPosition(UnityEngine.Vector3 target)
    {
        var areaFromName = NavMesh.GetAreaFromName("Walkable");
        NavMeshHit navMeshHit;
        Vector3 sampleAreaPositionTarget = target;
        NavMesh.SamplePosition(sampleAreaPositionTarget, out navMeshHit, 100f, NavMesh.AllAreas);
        //Should always hit? Maybe not on 'loadless' scenes like garden?
        if (navMeshHit.hit)
        {
            sampleAreaPositionTarget = navMeshHit.position;
            sampleAreaPositionTarget.y -= this.navMeshAgent.baseOffset;
        }
        return target;
    }

    public void Teleport(Transform hook)
    {
        // After the move, every FloppySpine is restarted.
        Teleport(hook.position, hook.rotation);
        for (int i = 0; i < this.spines.Length; i++)
        {
            this.spines[i].Restart();
        }
    }
    /// <summary>
    /// pathingTarget is set to the destination, so ReachedTarget counts the player as arrived
    /// there. ResetPath runs only when the agent is on a NavMesh, because Unity requires that for
    /// the call.
    /// </summary>
    public void Teleport(Vector3 position, Quaternion rot)
    {
        this.pathingTarget = position;
        if (this.navMeshAgent.isOnNavMesh)
        {
            this.navMeshAgent.ResetPath();
        }
        this.lookAtTarget = false;
        Vector3 onNavMeshPosition = FindNavMeshGroundPosition(position);
        // Warps the agent, then disables it while the transform is written directly and enables it
        // again.
        this.navMeshAgent.Warp(onNavMeshPosition);
        this.navMeshAgent.enabled = false;
        this.transform.position = onNavMeshPosition;
        this.navMeshAgent.enabled = true;
        this.transform.rotation = rot;
        
        //I'm doing this in a silly way because our vertical lerper doesn't have
        //logic to cut a lerp short that is too slow, but will never end
        //which used to happen in dustyLaneHouse with an average default offset of 
        //0.055749 and a navmeshoffset of 0.1z
        NewVerticalLerper vertLerp = GetComponentInChildren<NewVerticalLerper>();
        if (vertLerp != null)
        {
            vertLerp.UpdateImmediately();
        }
    }

    /// <summary>
    /// Clears the interaction and the agent's path. actionStatus is left as it was.
    /// </summary>
    public void CancelPath()
    {
        this.NullInteraction();
        this.navMeshAgent.ResetPath();
    }

    public void ToggleRenderers()
    {
        // Flips the flag and applies it to every child renderer, so the renderers show exactly
        // when invisible is false.
        this.invisible = !this.invisible;
        Renderer[] ar = this.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in ar)
        {
            r.enabled = !this.invisible;
        }
    }

    /// <summary>
    /// The static BeInvisible and BeVisible only toggle when the flag differs from the request, so
    /// repeated calls do nothing. Without an instance they also do nothing.
    /// </summary>
    public static void BeInvisible()
    {
        if (instance != null && instance.invisible == false)
        {
            instance.ToggleRenderers();
        }
    }

    public static void BeVisible()
    {
        if (instance != null && instance.invisible == true)
        {
            instance.ToggleRenderers();
        }
    }

    /// <summary>
    /// Reading Renderer.materials gives each renderer its own material instances, so only this
    /// player's materials get the new _Color.
    /// </summary>
    public void ModifyColor(Color color)
    {
        Renderer[] ar = this.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in ar)
        {
            Material[] mar = r.materials;
            foreach (Material m in mar)
            {
                m.SetColor("_Color", color);
            }
        }
    }

    /// <summary>
    /// Draws a label box, tinted red while pressed, and restores the previous GUI.color afterwards.
    /// </summary>
    private void GUIBtn(bool pressed, string s)
    {
        Color original = GUI.color;
        if (pressed == true)
        {
            GUI.color = Color.red;            
        }
        GUILayout.Box(s);
        GUI.color = original;
    }

    /// <summary>
    /// Ignored outside the normal or furniture-placement game state, while a modal is open, when
    /// the current interaction is already at its target, or when it already targets this object.
    /// Otherwise it replaces the current interaction and decides how to approach the target from
    /// the stand requirement.
    /// </summary>
    public void SetInteractionTarget(Interactable target, InventoryCell tool, int btnPressType)
    {
        if ( (ServiceSingleton<GameManager>.I().InNormalOrFurniturePlacementState() == false)
            || ( ManagerSingleton<UIManager>.I().modalOpen == true)
            || ( (this.interaction != null) && (this.interaction.atTarget == true))
            || ( (this.interaction != null) && (this.interaction.target == target)))
        {
            return;
        }
        // The replaced interaction's timeout coroutine later sees it is no longer current and
        // leaves the new one alone.
        this.interaction = new PlayerInteraction(target, tool, btnPressType);
        if (this.mIEWaitForAnimatorSetPathTarget != null)
        {
            this.StopCoroutine(this.mIEWaitForAnimatorSetPathTarget);
            this.mIEWaitForAnimatorSetPathTarget = null;
        }
        // Every interaction gets a 5 second timeout, started before its action is determined.
        this.StartCoroutine(this.StartTimeout(this.interaction));
        hasInteraction = true;
        this.interaction.DetermineAction();
        interaction.PlayAudioIfSuccess();
        var target_StandRequirement = this.interaction.GetStandRequirement();
        Debug.Log($"<color=yellow>{target_StandRequirement.ToString()}</color>");
        // The three requirement checks are separate ifs on one value, so at most one of them runs.
        if (target_StandRequirement == PlayerInteraction.StandRequirement.none)
        {
            this.interaction.Begin();
        }
        if (target_StandRequirement == PlayerInteraction.StandRequirement.specifyDistance)
        {
            // Halts the agent at once, so the player stands still while any whole-body gesture
            // finishes before pathing.
            this.navMeshAgent.isStopped = true;
            this.navMeshAgent.velocity = Vector3.zero;
            // Paths to a point GetStandDistance short of the target, on the line from the target
            // toward the player.
            this.mIEWaitForAnimatorSetPathTarget = 
                this.WaitForAnimatorToSetPathTarget(this.interaction.GetTarget().position, true, 
                    this.interaction.GetStandDistance());
            this.StartCoroutine(this.mIEWaitForAnimatorSetPathTarget);
        }
        if (target_StandRequirement == PlayerInteraction.StandRequirement.range)
        {
            NumberLibrary.MinMax distanceRange = this.interaction.GetStandDistances();
            var playerToObject = Vector3.Distance(transform.position, this.interaction.GetTarget().position);
            // With min 1, max 2 and the player 3 units away, the player paths to 1 unit from the
            // target. At 1.5 units and facing within 100 degrees, the interaction begins where the
            // player stands.
            bool trySetPathTargetAgain = playerToObject > distanceRange.max || playerToObject < distanceRange.min || !LookingAtTarget(100f);
            if (trySetPathTargetAgain) 
            {
                this.mIEWaitForAnimatorSetPathTarget = 
                    this.WaitForAnimatorToSetPathTarget(this.interaction.GetTarget().position, true, 
                        distanceRange.min); 
                this.StartCoroutine(this.mIEWaitForAnimatorSetPathTarget);
            }
            else
            {
                this.interaction.Begin();
            }
        }
    }

    /// <summary>
    /// After 5 seconds, cancels the interaction only if it is still the current one and not
    /// complete. A pending path wait is stopped first, so it cannot path for a cancelled
    /// interaction.
    /// </summary>
    private IEnumerator StartTimeout(PlayerInteraction timedInteraction)
    {
        HelperMonkey.Timeout to = new HelperMonkey.Timeout();
        while(to.TimedOut(5f) == false)
        {
            yield return null;
        }
        bool canTimeOut = true;
        if (this.interaction != timedInteraction)
        {
            canTimeOut = false;
        }
        if (timedInteraction.interactionComplete == true)
        {
            canTimeOut = false;
        }
        if (canTimeOut == true)
        {
            if (this.mIEWaitForAnimatorSetPathTarget != null)
            {
                this.StopCoroutine(this.mIEWaitForAnimatorSetPathTarget);
                this.mIEWaitForAnimatorSetPathTarget = null;
            }
            this.NullInteraction();
        }
    }

    /// <summary>
    /// Clears both the interaction and its flag together. The agent, path and actionStatus are left
    /// unchanged.
    /// </summary>
    public void NullInteraction()
    {
        this.interaction = null;
        this.hasInteraction = false;
    }

    /// <summary>
    /// With standNear, the target is pulled toward the player by standNearDistance on the flat
    /// plane. For example, a player at (0,0,5), a target at the origin and distance 2 give (0,0,2).
    /// If the point is already within reach, PathComplete runs and no path is requested.
    /// </summary>
    public void SetPathTarget(Vector3 targetPosition, bool standNear = false, float standNearDistance = 0f)
    {
        this.pathingTarget = targetPosition;
        this.navMeshAgent.ResetPath();
        this.lookAtTarget = standNear;
        if (standNear == true)
        {
            Vector3 directionToPathTarget = this.transform.position - this.pathingTarget;
            directionToPathTarget.y = 0f;
            directionToPathTarget = Vector3.Normalize(directionToPathTarget) * standNearDistance;
            this.pathingTarget += directionToPathTarget;
        }
        if (this.ReachedTarget() == true)
        {
            this.PathComplete();
            return;
        }
        this.StartCoroutine(this.TryToSetDestination());
    }

    /// <summary>
    /// Polls at the end of each frame while a whole-body gesture plays. After 10 seconds it reports
    /// an exception and clears the interaction instead of pathing. In both cases it clears its own
    /// handle.
    /// </summary>
    private IEnumerator WaitForAnimatorToSetPathTarget(Vector3 targetPosition, bool standNear, float standNearDistance)
    {
        this.actionStatus = "WaitingOnAnimatorState";
        float startTime = Time.time;
        bool abort = false;
        while (this.performingWholeBodyGesture == true)
        {
            yield return this.mWait;
            if (Time.time - startTime > 10f)
            {
                abort = true;
                DebugGUI.OobletsException("Interaction Failed, Animator took too long.", null, true, false, "");
                break;
            }
        }
        if (abort == false)
        {
            this.SetPathTarget(targetPosition, standNear, standNearDistance);
        }
        else
        {
            this.NullInteraction();
        }
        this.mIEWaitForAnimatorSetPathTarget = null;
    }

    /// <summary>
    /// Keeps only the dominant horizontal axis, with its sign, scaled to magnitude. For example,
    /// (0.6, 0, -0.8) with magnitude 2 gives (0, 0, -2). A tie between |x| and |z| goes to the z
    /// axis.
    /// </summary>
    public Vector3 SnapAndRemoveDiagonal(Vector3 val, float magnitude)
    {
        if (Mathf.Abs(val.x) > Mathf.Abs(val.z))
        {
            if (val.x < 0f)
            {
                return new Vector3(-1f,0f,0f) * magnitude;
            }
            return new Vector3(1f,0f,0f)*magnitude;
        }
        else
        {
            if (val.z < 0f)
            {
                return new Vector3(0f,0f,-1f)*magnitude;
            }
            return new Vector3(0f,0f,1f)*magnitude;
        }
    }

    /// <summary>
    /// Does nothing, leaving pathingTarget unchanged, when the agent is disabled or off the
    /// NavMesh. Otherwise it stores lookAt as the non-interaction facing point and sets
    /// lookAtTarget, so arrival turns the player toward it when no interaction is set.
    /// </summary>
    public void SetPathTargetWithFixedOrientation(Vector3 targetPosition, Vector3 lookAt)
    {
        if (this.navMeshAgent.enabled == false)
        {
            return;
        }
        if (this.navMeshAgent.isOnNavMesh == false)
        {
            return;
        }
        this.pathingTarget = targetPosition;
        this.navMeshAgent.ResetPath();
        this.nonInteractionLookAt = lookAt;
        this.lookAtTarget = true;
        if (this.ReachedTarget() == true)
        {
            this.PathComplete();
            return;
        }
        this.StartCoroutine(this.TryToSetDestination());
    }

    /// <summary>
    /// Tries a synchronous NavMesh.CalculatePath first. Only when that path is not complete does it
    /// fall back to SetDestination and wait for pathPending to clear.
    /// </summary>
    private IEnumerator TryToSetDestination()
    {
        this.actionStatus = "calculatingPath";

        NavMeshPath p = new NavMeshPath();
        NavMesh.CalculatePath(instance.transform.position, this.pathingTarget, NavMesh.AllAreas, p);
        if (p.status == NavMeshPathStatus.PathComplete) 
        {
            this.navMeshAgent.SetPath (p);
        } else 
        {
            this.navMeshAgent.SetDestination(this.pathingTarget);
            while (this.navMeshAgent.pathPending == true)
            {
                yield return null;
            }
        }

        // Switching the target to the agent's path end makes ReachedTarget measure against the
        // reachable point, which differs from the request when the path is partial.
        this.pathingTarget = this.navMeshAgent.pathEndPosition;
        this.actionStatus = "movingToTarget";
        this.animator.SetBool("movingInput", true);
    }

    /// <summary>
    /// On the player farm, the agent height offset is 0.15 on farm tiles, 0.1 on other tiles and 0
    /// when no tile is found, plus the worn-item offset.
    /// </summary>
    private void Update()
    {
        if (ServiceSingleton<GameManager>.I().currentScene == SceneTag.playerFarm)
        {
            TileData tile = null;
            // Any exception from FindTile is treated as "no tile", which gives the 0 offset.
            try
            {
                tile = ManagerSingleton<TileManager>.I().FindTile(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn(),
                    this.transform.position);
            }
            catch 
            {
                tile = null;
            }

            float res = 0f;
            if (null != tile)
            { 
                if(tile.status == TileStatus.farm)
                {
                    res = 0.15f;
                }
                else
                {
                    res = 0.1f;
                }
            }
            
            instance.SetHeightOffset(res + mWornItemHeightOffset);
        }

        
        this.InterpretState();
        this.AnimationBehaviour();
        // Complete can run and CanEnd can then be checked in the same frame.
        if (this.interaction != null)
        {
            if (this.interaction.CanComplete())
            {
                this.interaction.Complete();
            }
            if (this.interaction == null)
            {
                // Interaction completing ended the interaction fully
                return;
            }
            if(this.interaction.CanEnd())
            {
                this.NullInteraction();
            }
        }
        // The return above skips this check on a frame when completion cleared the interaction.
        this.CheckWanderOoblets();
    }

    private void LateUpdate()
    {
        if (this.head != null)
        {
            // For example, a swell saved on day 3 at tick 500 reverts on a later day once the tick
            // passes 500. Because ChangeHeadSwell with no delay stores the default factor at once,
            // this condition is false again on the next frame.
            InventoryManager inventory = ManagerSingleton<InventoryManager>.I();
            GameManager game = ServiceSingleton<GameManager>.I();
            // Head scale isn't default
            // And it's been at least a day since we swelled this head
            if (inventory.headSwellFactor != this.defaultHeadScale &&
                game.day  > inventory.headSwellDay &&
                game.timeOfDayInTicks > inventory.headSwellTime)
            {
                this.ChangeHeadSwell(this.defaultHeadScale, false, 0f);
            }
        }
    }

    /// <summary>
    /// Sprinting is refused when the player is exhausted or stamina is 2 or less, so exactly 2
    /// stamina cannot sprint.
    /// </summary>
    public bool CanSprint()
    {
        if (ManagerSingleton<InventoryManager>.I().exhausted == true)
        {
            return false;
        }
        if (ManagerSingleton<InventoryManager>.I().stamina <= 2f)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// While hoppingDown is true this reports a hop in progress. Otherwise, if a link starts near
    /// the player, it paths to the link's end and sets hoppingDown, which SetVelocity honours until
    /// PathComplete clears it.
    /// </summary>
    private bool HopDown(Vector3 dir)
    {
        if (this.hoppingDown == true)
        {
            return true;
        }

        OffMeshLink link = this.NearbyLink();
        if (link == null)
        {
            return false;
        }
       this.SetPathTarget(link.endTransform.position, false, 0f);
        this.hoppingDown = true;
        return true;
    }

    /// <summary>
    /// The link list is fetched once and refetched only while it is null or empty. A squared
    /// distance under 0.125 means the link start is within about 0.354 units. The first match wins.
    /// </summary>
    private OffMeshLink NearbyLink()
    {
        if (this.links == null || this.links.Length == 0)
        {
            this.links = FindObjectsOfType<OffMeshLink>();
        }
        for (int i = 0; i < links.Length; i++)
        {
            if ((this.links[i].startTransform.position - this.transform.position).sqrMagnitude < 0.125f)
            {
                return this.links[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Turns a movement input into agent velocity. It returns early while hopping down or when the
    /// agent is disabled or off the NavMesh.
    /// </summary>
    public void SetVelocity(Vector3 velo, bool requestSprint)
    {
        if (this.hoppingDown == true)
        {
            return;
        }

        if(!this.navMeshAgent.enabled || !this.navMeshAgent.isOnNavMesh)
        {
            return;
        }
        
        Vector3 p = velo;

        // The moving animator flag comes from the raw input, before any smoothing.
        bool moving = (p.x != 0f || p.z != 0f);
        this.animator.SetBool(this.movingInputHash, moving);
        float slopMod = 1f;
        
        
        //Roller Skates ramp speed modifier script hooks
        if (this.pa.GetMoveMode() == MoveMode.ROLLER_SKATES)
        {
            
            // Probes the NavMesh at 8 points, 45 degrees apart, each one unit from the player's
            // foot position, found by subtracting baseOffset, with a search radius of 1.
            int proberFrequency = 8;

            var areaFromName = NavMesh.GetAreaFromName("Walkable");
            NavMeshHit navMeshHit;
            Vector3 averageMeshPosition = Vector3.zero;
            Vector3 origToFlatPosition = transform.position;
            origToFlatPosition.y -= navMeshAgent.baseOffset;
            Vector3 lowestYValue = origToFlatPosition;
            //8 Tests evenly spaced around the player, accumulates down surface position using a separate largeish position bump
            //and averages up mesh vector
            for (int eachIter = 0; eachIter < proberFrequency; eachIter++)
            {
                var angle = eachIter * (360f / proberFrequency);
                NavMesh.SamplePosition(origToFlatPosition + Quaternion.Euler(0f, angle, 0f) * transform.forward, out navMeshHit, 1f, NavMesh.AllAreas);
                averageMeshPosition += navMeshHit.position;
                // The lowest probe hit becomes the slope direction. A lowest point ahead of the
                // player means a downhill ramp.
                if (navMeshHit.position.y < lowestYValue.y)
                {
                    lowestYValue = navMeshHit.position;
                }
            }

            averageMeshPosition /= proberFrequency;
            var objectWatchingToSlideIntoPosition = lowestYValue;
            Vector3 avgDirOrig = objectWatchingToSlideIntoPosition - origToFlatPosition;
            Vector3 avgDir = avgDirOrig.normalized;
            float workingSlopeSpeedInc = slopeSpeedInc;
            // The input direction is later slerped from mLastVel at this rate times deltaTime:
            // slopeVelAccelSpdRate while there is input, slopeVelDeccelSpdRate without it, and 2
            // when nearly stopped.
            float desiredDirectionInterpRate = moving ? slopeVelAccelSpdRate : slopeVelDeccelSpdRate;
            //Slowing early
            if (GetPlayerVelocityMagnitude() > stopRateThreshold)
            {
                //Not impossible to hit, will generally have angles like (0.000000022818, -0.12345, 0.99234)
                //Mesh is below the ground or on the ground
                if (Mathf.Abs(avgDir.y) > 0.1f)
                {
                    //Mesh is below the ground, we're walking down a ramp
                    if (Vector3.Dot(transform.forward, avgDir) > 0f)
                    {
                        // Downhill forces forward motion, and the speed target grows with the
                        // drop. A 0.25 drop gives 0.25 × 20 = 5, and a drop of 1.5 would give 30,
                        // clamped to 20. The faster slopeSpeedDec smoothing time applies.
                        velo = transform.forward;
                        mTargetSlopeMod = Mathf.Clamp((origToFlatPosition.y - objectWatchingToSlideIntoPosition.y) * 20f, 0f, 20f);
                        workingSlopeSpeedInc = slopeSpeedDec;
                    }
                    //Mesh is above the ground, we're walking up a ramp
                    else
                    {
                        // Uphill, and flat ground in the else below, both aim for a slope
                        // multiplier of 2.
                        mTargetSlopeMod = 2f; 
                    }
                }
                else
                {
                    mTargetSlopeMod = 2f;
                }
            }
            else
            {
                // At or below stopRateThreshold, the multiplier eases toward 0 using
                // slopeVelStopSpdRate as its smoothing time.
                desiredDirectionInterpRate = 2f;

                workingSlopeSpeedInc = slopeVelStopSpdRate;
                mTargetSlopeMod = 0f;
            }

            //Velocity
            velo = Vector3.Slerp(mLastVel, velo, desiredDirectionInterpRate * Time.deltaTime);
            
            //the speed
            mSlopeMod = Mathf.SmoothDamp(mSlopeMod, mTargetSlopeMod, ref curSlopVel, workingSlopeSpeedInc);
            // mSlopeMod has just been eased toward mTargetSlopeMod with SmoothDamp. A smaller
            // smoothing time reaches the target sooner.
            slopMod = mSlopeMod;
            
        }
        
        // Recorded before the gesture zeroing below, so the stored speed reflects input even
        // during a whole-body gesture.
        mLastVel = velo;
        mLastVelMagnitude = mLastVel.magnitude;
        if (instance.performingWholeBodyGesture == true)
        {
            velo = Vector3.zero;
        }
        // Input under 0.01 stops the agent and returns before any sprint or stamina handling.
        if (velo.magnitude < 0.01f)
        {
            this.navMeshAgent.isStopped = true;
            return;
        }
       
        if (this.HopDown(velo.normalized) == true)
        {
            return;
        }

        bool sprint = false;
        // Asking to sprint when CanSprint fails sets exhausted. This class never clears that flag.
        if (requestSprint == true)
        {
            if (this.CanSprint() == true)
            {
                sprint = true;
            }
            else
            {
                ManagerSingleton<InventoryManager>.I().exhausted = true;
            }
        }

        if (sprint == true)
        {
            // With staminaDeplete off, stamina is set to currentPlayerEnergy each sprinting frame
            // instead of draining.
            if (SystemToggle.Get().staminaDeplete == false)
            {
                ManagerSingleton<InventoryManager>.I().SetStamina(ManagerSingleton<InventoryManager>.I().currentPlayerEnergy);
            }
            else
            {
                ManagerSingleton<InventoryManager>.I().SetStaminaByDelta(Time.deltaTime * -this.GetStaminaDepletionRate());
            }
        }
        
        if (this.interaction != null)
        {
            // Manual input is ignored for 2 seconds after an interaction is created. Stamina has
            // already been charged by this point.
            if (Time.time < this.interaction.createdAt + 2f)
            {
                return;
            }
        }
        // For example, agent speed 4, a sprint multiplier of 1.5 and an overall multiplier of 1.5
        // give a length-1 input a speed of 9. Anything past 14 is clamped to 14.
        Vector3 vel = velo * this.navMeshAgent.speed * this.GetSprintMultiplier(sprint) * GetOverallSpeedMultiplier() * slopMod;
        vel = HelperMonkey.ClampMagnitude(vel, 14f);
        
        // Zombie mode replaces that result with speed × 0.3, without the sprint, speed or slope
        // multipliers or the clamp.
        if (this.pa.GetMoveMode() == MoveMode.ZOMBIE) vel = velo * this.navMeshAgent.speed * ZOMBIE_WALK_SPEED; 
        
        this.navMeshAgent.velocity = vel;
        // The first manual frame drops any path and leaves the path states, so InterpretState
        // stops acting until a new path is set.
        if (this.actionStatus != "manualControl")
        {
            this.navMeshAgent.ResetPath();
            this.actionStatus = "manualControl";
        }
        // Static, and written only when execution reaches here. The early returns keep the
        // previous value.
        playerIsSprinting = sprint;
    }

    public float GetPlayerVelocityMagnitude()
    {
        return mLastVelMagnitude;
    }
    /// <summary>
    /// More than 0.1 of the last recorded input magnitude counts as moving.
    /// </summary>
    public bool IsPlayerMoving()
    {
        return GetPlayerVelocityMagnitude() > 0.1f;
    }

    private float GetSprintMultiplier(bool sprint)
    {
        if (sprint == false)
        {
            return 1f;
        }
        // Not using inventory manager to avoid circular dependency issues
        return DataLibrary.Get().sprintMultiplier;
    }

    /// <summary>
    /// The product of a scene factor, two food-effect multipliers and 1 + WalkSpeedModifier. On a
    /// farm path with neutral food and a modifier of 0, the result is 1.5. In tippytop with
    /// coldness above 0.5 it is 0.5. Off-path, neutral food and a modifier of -0.2 give 0.8.
    /// </summary>
    private float GetOverallSpeedMultiplier()
    {
        float biomeMult = 1f;
        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerFarm)
        {
            bool isPath = false;
            try
            {
                // Any exception from OnPath counts as "not on a path".
                isPath = ManagerSingleton<TileManager>.I().OnPath(this.transform.position);
            }
            catch
            {
                isPath = false;
            }

            if (isPath == true)
            {
                biomeMult = 1.5f;
            }
            else
            {
                biomeMult = 1f;
            }
        }
        else if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.tippytop)
        {
            if (EventChain_TippyTop.GetColdness() > 0.5f)
            {
                biomeMult = 0.5f;
            }
            else
            {
                biomeMult = 1f;
            }
        }

        float consumablesMult = ManagerSingleton<InventoryManager>.I().GetFoodEffectMultiplier(HarvestedItem.ItemConsumeEffect.groggy);
        float consumableMult2 = ManagerSingleton<InventoryManager>.I().GetFoodEffectMultiplier(
                HarvestedItem.ItemConsumeEffect.incRunSpeed);

        //Dustified, headbasket, and future modifier items
        float itemMods = ManagerSingleton<InventoryManager>.I().playerCharacterProperties.WalkSpeedModifier + 1f;

        return biomeMult * consumablesMult * consumableMult2 * itemMods ;
    }

    /// <summary>
    /// Divides the base depletion rate by the sprint-duration food multiplier. A multiplier of 2
    /// halves the drain, so a sprint lasts twice as long.
    /// </summary>
    private float GetStaminaDepletionRate()
    {
        // Not doing this in monkey so that we can 
        // modify the depletion amount based on food eaten
        float result = NumberLibrary.Get().staminaDepletionRate;
        float damp = ManagerSingleton<InventoryManager>.I().GetFoodEffectMultiplier(
            HarvestedItem.ItemConsumeEffect.incSprintDuration);
        result *= (1 / damp);
        return result;
    }

    public PlayerInteraction Interaction()
    {
        return this.interaction;
    }

    public void AttachProp(CollectableItem item)
    {
        // Items whose hold configuration is invalid, or whose hand is neither left nor right,
        // attach nothing.
        if (item.holdableItemProperties.ValidConfiguration() == false)
        {
            return;
        }
        if (item.holdableItemProperties.holdInHand == HoldableItemProperties.HoldInHand.left)
        {
            this.AttachLeftHandProp(item);
            return;
        }
        if (item.holdableItemProperties.holdInHand == HoldableItemProperties.HoldInHand.right)
        {
            this.AttachRightHandProp(item);
            return;
        }
    }

    /// <summary>
    /// The fixed name lets RemoveRightHandProp find the prop again. Parenting without keeping world
    /// position, followed by the item's local offsets and scale, places it in the hand, then the
    /// animator switches to the item's hold pose. AttachLeftHandProp does the same for the left
    /// hand.
    /// </summary>
    public void AttachRightHandProp(CollectableItem item)
    {
        Transform t = this.CreateProp(item).transform;
        t.SetParent(this.rightHand, false);
        t.name = "interactionHook_rightHandProp";
        t.localPosition = item.holdableItemProperties.defaultPos;
        t.localRotation = Quaternion.Euler(item.holdableItemProperties.defaultRot);
        t.localScale = Vector3.one * (item.holdableItemProperties.meshScale);
        AnimatorHoldPose(item.holdableItemProperties.holdPoseIndex);
    }

    public void AttachLeftHandProp(CollectableItem item)
    {
        Transform t = this.CreateProp(item).transform;
        t.SetParent(this.hand, false);
        t.name = "interactionHook_leftHandProp";
        t.localPosition = item.holdableItemProperties.defaultPos;
        t.localRotation = Quaternion.Euler(item.holdableItemProperties.defaultRot);
        t.localScale = Vector3.one * (item.holdableItemProperties.meshScale);
        AnimatorHoldPose(item.holdableItemProperties.holdPoseIndex);
    }

    /// <summary>
    /// Prefab-type items instantiate their prefab. Every other hold type builds a plain mesh object
    /// from item.mesh.
    /// </summary>
    private GameObject CreateProp(CollectableItem item)
    {
        if (item.holdableItemProperties.holdType == HoldableItemProperties.HoldType.prefab)
        {
            return GameObject.Instantiate(item.holdableItemProperties.prefab);
        }
        return HelperMonkey.MakeMesh(item.mesh, null);
    }

    public void RemoveAllProps()
    {
        this.RemoveRightHandProp();
        this.RemoveLeftHandProp();
    }

    public void RemoveRightHandProp()
    {
        // Transform.Find with a plain name searches direct children only, and only the first match
        // is destroyed per call.
        Transform t = this.rightHand.transform.Find("interactionHook_rightHandProp");
        if (t != null)
        {
            GameObject g = t.gameObject;
            if (g != null)
            {
                Destroy(g);
            }
        }
    }

    public void RemoveLeftHandProp()
    {
        Transform t = this.hand.transform.Find("interactionHook_leftHandProp");
        if (t != null)
        {
            GameObject g = t.gameObject;
            if (g != null)
            {
                Destroy(g);
            }
        }
    }

    /// <summary>
    /// atTarget becomes turningToTarget and falls through to the turning checks in the same frame,
    /// so turning starts without a one-frame pause.
    /// </summary>
    private void InterpretState()
    {
        if (this.actionStatus == "movingToTarget" && this.ReachedTarget() == true)
        {
            this.PathComplete();
            return;
        }
        if (this.actionStatus == "atTarget" && this.lookAtTarget == false)
        {
            this.NavigationComplete();
            return;
        }
        if (this.actionStatus == "atTarget" && this.lookAtTarget == true)
        {
            this.actionStatus = "turningToTarget";
        }
        if (this.actionStatus == "turningToTarget" && this.LookingAtTarget() == false)
        {
            this.LookAtTarget();
            return;
        }
        if (this.actionStatus == "turningToTarget" && this.LookingAtTarget() == true)
        {
            this.NavigationComplete();
            return;
        }
    }

    private void AnimationBehaviour()
    {
        // Drives the animator from the agent's horizontal speed. For example, 5 units per second
        // sets moving and gives a playback rate of 5 × 0.4 = 2. running uses the DataLibrary
        // threshold.
        Vector3 vel = this.navMeshAgent.velocity;
        vel.y = 0f;

        if (ServiceSingleton<GameManager>.I().currentState == GameManager.GameState.dialogue)
        {
            // debugVel keeps the speed only during dialogue and is 0 otherwise.
            this.debugVel = vel.magnitude;
        }
        else
        {
            this.debugVel = 0f;               
        }
        float magnitude = vel.magnitude;
        // During a forced straight walk, the speed is reported as 5 so walking animation plays
        // even though the agent velocity is zero.
        if (this.mIEMoveStraight != null)
        {
            magnitude = 5f;
            vel = this.transform.forward * magnitude;
        }
        bool moving = magnitude > 0.5f;
        bool running = magnitude > DataLibrary.Get().runningMagnitude;

        this.animator.SetBool("moving", moving);
        this.animator.SetBool("running", running);
        this.animator.SetBool("turningOnSpot", this.actionStatus == "turningToTarget");
        this.animator.SetFloat("movementAnimationPlayback", magnitude * this.animatorMultiplier);

        for (int i = 0; i < this.spines.Length; i++)
        {
            // Floppiness eases toward 1 while running and toward 0 otherwise, at 5 × deltaTime per
            // frame.
            this.spines[i].floppyAmt = Mathf.Lerp(this.spines[i].floppyAmt, running ? 1 : 0, Time.deltaTime * 5f);
        }
    }

    public void AnimatorHoldPose(int i)
    {
        animator.SetInteger("heldItemIndex", i);
    }

    /// <summary>
    /// Disables the agent and this component, which stops Update and LateUpdate, and clears the
    /// moving and running flags so the walk cycle stops. The lerper and floppy spines are disabled
    /// only on request.
    /// </summary>
    public void DisableForBeingMovedInCode(bool disableLerper = false, bool disablefloppies = false)
    {
        if (disableLerper == true)
        {
            NewVerticalLerper vertLerp = GetComponentInChildren<NewVerticalLerper>();
            if (vertLerp != null)
            {
                vertLerp.enabled = false;
            }
        }

        if (disablefloppies == true)
        {
            this.SetFloppySpineActive(false);
        }
        this.navMeshAgent.enabled = false;
        this.enabled = false;
        this.animator.SetBool("moving", false);
        this.animator.SetBool("running", false);
    }

    /// <summary>
    /// Always re-enables the vertical lerper and sets the spines' active state from the argument.
    /// The agent is toggled off and back on a frame later by HelpResume, and this component is
    /// re-enabled at once.
    /// </summary>
    public void ResumePlayerControl(bool activateFloppySpines = false)
    {
        NewVerticalLerper vertLerp = GetComponentInChildren<NewVerticalLerper>();
        if (vertLerp != null)
        {
            vertLerp.enabled = true;
        }
        this.SetFloppySpineActive(activateFloppySpines);
        this.StartCoroutine(this.HelpResume());
        this.enabled = true;
    }

    IEnumerator HelpResume()
    {
        this.navMeshAgent.enabled = false;
        yield return null;
        this.navMeshAgent.enabled = true;
    }

    public void SetFloppySpineActive(bool active)
    {
        // Each spine is restarted whether it is being enabled or disabled.
        for (int i = 0; i < spines.Length; i++)
        {
            spines[i].enabled = active;
            this.spines[i].Restart();
        }
    }

    private void NavigationComplete()
    {
        // Begins the current interaction, if any, once the player has arrived and, when required,
        // turned.
        this.actionStatus = "navigationComplete";
        if (this.interaction != null)
        {
            this.interaction.Begin();
        }
    }

    /// <summary>
    /// Compares the player's rotation to a flattened look direction, toward the interaction target
    /// or nonInteractionLookAt, within tolerance degrees. An interaction whose target is null is
    /// logged and cleared, then the non-interaction point is used.
    /// </summary>
    private bool LookingAtTarget(float tolerance)
    {
        Vector3 x;
        if (this.interaction == null)
        {
            x = (this.nonInteractionLookAt - this.transform.position).normalized;
        }
        else
        {
            if (this.interaction.target == null)
            {
                Debug.LogError("Interaction has no target, removing");
                this.NullInteraction();
                x = (this.nonInteractionLookAt - this.transform.position).normalized;
            }
            else
            {
                x = (this.interaction.target.transform.position - this.transform.position).normalized;
            }
        }
        x.y = 0f;
        Quaternion quat = Quaternion.LookRotation(x);
        if (Quaternion.Angle(this.transform.rotation, quat) < tolerance)
        {
            return true;
        }
        return false;
    }


    private bool LookingAtTarget()
    {
        // Defaults to turnTolerance, 3 degrees, far tighter than the 100 degrees
        // SetInteractionTarget accepts.
        return this.LookingAtTarget(this.turnTolerance);
    }

    /// <summary>
    /// Draws a red sphere at the requested point, then a green one at the agent's path end once
    /// path calculation finishes.
    /// </summary>
    public void ShowTarget(Vector3 pos)
    {
        HelperMonkey.DrawSphere(pos, Color.red, 0.4f, -1f);
        this.StartCoroutine(this.ShowPathEndPoint());
    }

    private IEnumerator ShowPathEndPoint()
    {
        while (this.navMeshAgent.pathPending == true)
        {
            yield return null;
        }
        HelperMonkey.DrawSphere(this.navMeshAgent.pathEndPosition, Color.green, 0.4f, -1f);
    }

    public float turnTolerance = 3f;

    /// <summary>
    /// Clears hoppingDown, so SetVelocity accepts input again after a hop, then enters atTarget and
    /// stops the agent fully.
    /// </summary>
    private void PathComplete()
    {
        
        this.hoppingDown = false;
        this.actionStatus = "atTarget";
        this.navMeshAgent.isStopped = true;
        this.navMeshAgent.ResetPath();
        this.navMeshAgent.velocity = Vector3.zero;
    }

    private void LookAtTarget()
    {
        Vector3 x;
        if (this.interaction == null)
        {
            x = (this.nonInteractionLookAt - this.transform.position).normalized;
        }
        else
        {
            x = (this.interaction.target.transform.position - this.transform.position).normalized;
            }
        // Rotates a fraction turnSpeed × deltaTime of the remaining angle each frame. At turnSpeed
        // 7 and 60 frames per second that is about 0.117 per frame, so the turn slows as it closes
        // in.
        x.y = 0f;

        // This Quaternion.Lerp code keeps the original look rotation direction, but really should be changed so that at the end of
        // a lerpLookRotation or what have you, the player uses AlignTowardsNormal or just passed in a normal at the end...
        // the lerp looks normal, except for there is hitching and its possible to go the long way around without rotating in the direction you're facing
        this.transform.rotation = Quaternion.Lerp(this.transform.rotation, Quaternion.LookRotation(x), 
            Time.deltaTime * this.turnSpeed);
    }
    /// <summary>
    /// headSwellTimer is shared across swells. mWait is one WaitForEndOfFrame reused by the
    /// animator wait loop instead of a new one each frame.
    /// </summary>
    private Timer headSwellTimer = new Timer();
    private WaitForEndOfFrame mWait = new WaitForEndOfFrame();
    public float turnSpeed = 7f;

    /// <summary>
    /// Arrived means within 0.2 units on the horizontal plane. Height is ignored.
    /// </summary>
    public bool ReachedTarget()
    {
        Vector3 a = this.transform.position;
        a.y = 0f;
        Vector3 b = this.pathingTarget;
        b.y = 0f;
        return (Vector3.Distance(a, b) <= 0.2);
    }

    public void Toot(CollectableItem instrument)
    {
        // The sound and both reaction coroutines start before the tool lookup, so nearby NPCs and
        // cars react even when no tool is found.
        ServiceSingleton<AudioManager>.I().Play2D(AudioLibrary.Get().toot, 1f, 1f);
        this.StartCoroutine(this.ReactNPCs());
        this.StartCoroutine(this.ReactCars());
        ToolJoint tj = GameObject.FindObjectOfType<ToolJoint>();
        if (tj == null)
        {
            return;
        }
        Transform tr = tj.instancedTool;
        if (tr == null)
        {
            return;
        }
        // The effect spawns 0.8 units down the instanced tool's local Y axis.
        Vector3 p = tr.TransformPoint(new Vector3(0f, -0.8f, 0f));
        GameObject.Instantiate(GraphicsLibrary.Get().toot, p, Quaternion.identity);

        if (string.IsNullOrEmpty(instrument.handyProperties.stringProperty) == false)
        {
            this.pa.PlayClip(instrument.handyProperties.stringProperty, 1f);
        }
    }

    /// <summary>
    /// Each NPC within 4 units reacts, with a 0.1 second gap after each one, so reactions ripple
    /// out. ReactCars does the same with a single honk per car.
    /// </summary>
    private IEnumerator ReactNPCs()
    {
        NPCController[] ar = GameObject.FindObjectsOfType<NPCController>();
        foreach( NPCController n in ar)
        {
            if (Vector3.Distance(n.transform.position, this.transform.position) < 4f)
            {
                n.React();
                yield return new WaitForSeconds(0.1f);
            }
        }
    }

    private IEnumerator ReactCars()
    {
        Oobmobile[] cars = GameObject.FindObjectsOfType<Oobmobile>();
        foreach (Oobmobile c in cars)
        {
            if (Vector3.Distance(c.transform.position, this.transform.position) < 4f)
            {
                c.Honk(1);
                yield return new WaitForSeconds(0.1f);
            }
        }
    }

    /// <summary>
    /// Cached hash for the movingInput parameter, so SetVelocity avoids a string lookup each call.
    /// </summary>
    private int movingInputHash = Animator.StringToHash("movingInput");

    /// <summary>
    /// Scales agent speed into the animator's movementAnimationPlayback value.
    /// </summary>
    public float animatorMultiplier = 0.4f;

    /// <summary>
    /// Tracked only by ToggleRenderers and its static wrappers.
    /// </summary>
    public bool invisible;

    private bool hasInteraction;

    /// <summary>
    /// Set when a hop down an off-mesh link starts and cleared by PathComplete. SetVelocity ignores
    /// input while it is set.
    /// </summary>
    private bool hoppingDown;

    private OffMeshLink[] links;

    #region RollerSkating

    /// <summary>
    /// Roller-skate tuning. The Vel rates feed the direction slerp, and the SpeedInc/Dec values are
    /// SmoothDamp smoothing times, where a smaller value responds faster.
    /// </summary>
    [Header("RollerSkating")]
    public float slopeVelAccelSpdRate = 2f;

    public float slopeVelDeccelSpdRate = 0.3f;

    public float slopeVelStopSpdRate = 2.0f;

    /// <summary>
    /// Last input magnitude at or below which skating eases toward a stop.
    /// </summary>
    public float stopRateThreshold = 0.2f;

    public float slopeSpeedInc = 1f;

    public float slopeSpeedDec = 0.1f;

    /// <summary>
    /// SmoothDamp state: the target multiplier, the damping velocity carried between frames, and
    /// the current multiplier.
    /// </summary>
    float mTargetSlopeMod = 1f;
    float curSlopVel = 0f;
    float mSlopeMod = 1f;

    #endregion

    /// <summary>
    /// Static, so it holds the sprint state of the last SetVelocity call that reached the end.
    /// </summary>
    public static bool playerIsSprinting;

    //Zombie is a mode that uses the state machine to arrive places in
    //cutscenes in this case to prevent the navmesh from having the player walk in a weird way in cutscenes
    //going to places.  Uses the same code that walks you to an interaction to walk you to the side of a chair.
    public const float ZOMBIE_WALK_SPEED = 0.3f;

    /// <summary>
    /// Horizontal agent speed during dialogue, otherwise 0. It is written in AnimationBehaviour.
    /// </summary>
    private float debugVel;
}
