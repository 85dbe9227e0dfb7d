/*
 * Runs one wild herd ooblet as a small state machine: it wanders to random points inside its
 * herd's wander radius, runs up to the player if it is bold, or flees if it is timid. Init sets
 * the challenger flag, timidity, level and scale, and then starts wandering. Update then reacts to
 * the player's distance each frame and drives the current state. All transitions go through
 * EnterState, which ignores a repeat of the current state; some states queue a delayed return to
 * needTarget through coroutines. Bold ooblets that are greeting the player can be petted or
 * challenged, and choosing a battle puts every ooblet in the herd into wannaBattle_selected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class SimpleHerder : OobletBehaviour, IDynamicInteractable
{
    /// <summary>
    /// Initialised in Awake; its NavStatus decides whether TottleOverThere steers by setting
    /// velocity directly or by handing a destination to the agent.
    /// </summary>
    NavAgentHelper       navHelper = new NavAgentHelper();

    [NonSerialized]
    public HerdLog       herd;

    /// <summary>
    /// Comes from the herd data but can be forced either way by the scene's herd radius. Timid
    /// ooblets flee from the player and never accept interaction.
    /// </summary>
    public bool          timid;
    /// <summary>
    /// True only for herd index 0. Only the challenger faces the camera, moves the player and opens
    /// the challenge popup near the player.
    /// </summary>
    public bool          amChallenger;

    /// <summary>
    /// Time.time of the last challenge animation; RunTowardPlayer waits 2 seconds after it before
    /// playing another.
    /// </summary>
    public float         lastAnimationPlayed;

    /// <summary>
    /// Created on first use and then moved to a new spot for each wander leg, rather than spawning
    /// a new object every time.
    /// </summary>
    Transform            wanderTarget;
    [NonSerialized]
    NumberLibrary.Radius[] wanderRadii;

    /// <summary>
    /// Shared by all instances only as the required out argument of NavMesh.Raycast; nothing reads
    /// it afterwards.
    /// </summary>
    static NavMeshHit    hit;

    public             State currentState;
    public enum        State //state of THIS SPECIFIC OOBLET. not the whole herd.
    {
        none,
        needTarget,
        goingToTarget,
        standAround,
        briefPause,

        happyToSeePlayer,
        wannaBattle_selected,

        /// <summary>
        /// No automatic behaviour; used while petting or while a battle plan is being made.
        /// </summary>
        paused,
        fleeingFromPlayer
    }

    /// <summary>
    /// Built once by CreateBattlePlan and kept for InitiateBattle and CancelBattle.
    /// </summary>
    BattlePlan                  battle;
    public		Transform		debugCube;

    public void Init(int index, HerdLog _herd, OobletHerdData srcHerd)
	{
        amChallenger = (index == 0);
        timid        = srcHerd.timid;
        herd         = _herd;

        // The int overload of Random.Range excludes its upper bound, so the level is 1, 2 or 3.
        Stats().level = UnityEngine.Random.Range(1, 4);

        // Scale stays 1 except for a pantsabear in the pantsabearHill scene, which gets 1.7.
        float s = 1;
        if(_herd.sceneIExistIn == SceneTag.pantsabearHill)
        {
            if(Stats().oobletType.species == OobletSpecies.pantsabear)
            {
                s = 1.7f;
            }
        }

        // The radius override wins over the herd data's timid flag; any other override value keeps
        // that flag.
        SceneInfo.HerdRadius radius = _herd.GetHerderRadius();
        if(radius.timidOverride == SceneInfo.HerdRadius.TimidOverride.IS_TIMID)
        {
            timid = true;
        }
        else if(radius.timidOverride == SceneInfo.HerdRadius.TimidOverride.NOT_TIMID)
        {
            timid = false;
        }

        OC().ScaleToAppropriateSize(s);
        EnterState(State.needTarget);
	}

    /// <summary>
    /// Timid ooblets get no Interactable. Otherwise the renderers of every ooblet in the herd are
    /// handed to this one's Interactable.
    /// </summary>
    public void SetupInteractor()
	{
		if(timid)
		{
            return;
		}
		Interactable i = gameObject.AddComponent<Interactable>();
		i.interactor = this;

		List<Renderer> r = new List<Renderer>();
		for (int j = 0; j < herd.ooblets.Length; j++)
		{
			Renderer[] kk = herd.ooblets[j].oobletInWorld.GetComponentsInChildren<Renderer>();
			for (int v = 0; v < kk.Length; v++)
			{
				r.Add(kk[v]);
			}
		}

		i.HaveRenderers(r.ToArray());
	}

	/// <summary>
	/// Only acts in happyToSeePlayer. Button 0 queues the challenge popup and button 1 queues
	/// petting; both are added to completeAction instead of running at once.
	/// </summary>
	public void DetermineAction(PlayerInteraction i)
	{
		if(timid)
		{
            return;
		}
        if(i.btnPress == 0 && currentState == State.happyToSeePlayer)
        {
            i.completeAction += OpenChallengePopup;
        }

        if (i.btnPress == 1 && currentState == State.happyToSeePlayer)
        {
            i.completeAction += PetOoblet;
        }

    }

    public void PetOoblet(PlayerInteraction i)
    {
        StartCoroutine(PetOobletRoutine());
    }

    /// <summary>
    /// Pauses the wander loop, waits for the manager's petting routine plus 2 more seconds, and
    /// then picks a new wander point.
    /// </summary>
    IEnumerator PetOobletRoutine()
    {
        EnterState(State.paused);
        yield return StartCoroutine(OobletManager.I().PetOobletRoutine(OC()));
        yield return new WaitForSeconds(2);
        EnterState(State.needTarget);
    }

    public void OpenChallengePopup(PlayerInteraction i)
    {
        EnterState(State.wannaBattle_selected);
        UIManager.I().GetPanel<UI_OobletChallengePopup2>(null).Init(herd, this);
    }

    /// <summary>
    /// All three must hold: the ooblet is not timid, the wildOobletsChallenge toggle is on, and it
    /// is currently greeting the player.
    /// </summary>
    public bool CanBeInteractedWith()
    {
        if(timid)
		{
            return false;
		}

        if(!SystemToggle.Get().wildOobletsChallenge)
		{
            return false;
		}
        return currentState == State.happyToSeePlayer;
    }

    public string[] FetchHeaders()
	{
        return new string[0];
	}

    /// <summary>
    /// Puts a random clip for this rig into the "Stubby_spin" slot of the animator and plays it
    /// once.
    /// </summary>
    public void PlayAnAnimation()
    {
        OC().OverrideAnimation(OobletLibrary.Get().GetRandomClip(OC().RigType()), "Stubby_spin");
        OC().PlayOnceInitialized();
    }

    public void PlayChellengeAnimation()
    {
        // The challenge clip is chosen by rig type and species; the time is recorded so
        // RunTowardPlayer can space the plays 2 seconds apart.
        OC().OverrideAnimation(OobletLibrary.Get().challengeMe.Get(OC().RigType(), OC().stats.oobletType.species), "Stubby_spin");
        OC().PlayOnceInitialized();
        lastAnimationPlayed = Time.time;
    }

    private void            Awake()
    {
        navHelper.Init(1f);
    }

    void FetchWanderTarget()
    {
        if (wanderTarget == null)
        {
            wanderTarget = new GameObject("oobletWanderTarget").transform;
        }

        // Resets the 10-second wander timeout that Update checks in goingToTarget.
        targetAge       = 0;
        wanderTarget.position = HelperMonkey.GetRandomPositionInsideRadius(MyRad().position, MyRad().radius); ;
    }

    /// <summary>
    /// Loads the radii only once. On that first load, if HelperMonkey.OutOfRange rejects the given
    /// index for the array length, a random index from 0 to Length-1 is written back to
    /// herd.radiusGrp. Later calls return the cache without checking.
    /// </summary>
    public NumberLibrary.Radius[]       WanderRadii(int checkIndexExists)
    {
        if (wanderRadii == null)
        {
            wanderRadii = SceneInfo.Get(GameManager.I().WhatSceneAreWeIn()).wanderRadii;

            if(HelperMonkey.OutOfRange(checkIndexExists, wanderRadii.Length))
		    {
                herd.radiusGrp = UnityEngine.Random.Range(0, wanderRadii.Length);
		    }
        }

        return wanderRadii;
    }

    NumberLibrary.Radius MyRad()
    {
        // Passes radiusGrp in so the first call can repair it before it is used as the index.
        return WanderRadii(herd.radiusGrp)[herd.radiusGrp];
    }
    /// <summary>
    /// Bold ooblets see the player only in the normal game state, and only when the player is also
    /// within 6 units of the wander radius centre. Timid ooblets use distance alone. With the
    /// default of 3, a player 2 units away but 8 from the centre counts for a timid ooblet and not
    /// for a bold one.
    /// </summary>
    public bool             NearPlayer(float playerDist = 3f)
    {
        if(!timid && GameManager.I().currentState != GameManager.GameState.normal)
		{
            return false;
		}

        bool nearby = Vector3.Distance(Player.instance.transform.position, transform.position) < playerDist;
        bool distFromRadius = Vector3.Distance(Player.instance.transform.position, MyRad().position) < 6;
        if (timid)
        {
            return nearby;
        }

        return (nearby && distFromRadius);
    }

    /// <summary>
    /// Flat escape velocity whose raw size is 11 minus the current distance before
    /// HelperMonkey.ClampMagnitude with 3 and 5 is applied. At 4 units the raw size is 7; at 9
    /// units it is 2. Fleeing stops once the player is 10 or more away, so the factor stays
    /// positive.
    /// </summary>
    void RunAwayFromPlayer()
    {
		Vector3 dif = (transform.position - Player.instance.transform.position);
        dif.y = 0;
		float curDist = dif.magnitude;
		Vector3 mov = dif.normalized * (11f - curDist);

        mov = HelperMonkey.ClampMagnitude(mov, 3, 5);

		OC().NavAgent().velocity = mov;
    }

    public void             RunTowardPlayer()
    {
        //move toward the player
        float movementDirection = -0.7f;
        Vector3 dif = transform.position - Player.instance.transform.position;
        dif.y = 0;
        // Beyond 2 units it keeps approaching; inside that it stops, faces the player and
        // performs.
        if (dif.magnitude > 2)
        {
            OC().NavAgent().velocity = dif.normalized * NumberLibrary.Get().herdingOobletVelocity * 2 * movementDirection;
        }
        else
        {
            // -dif points from the ooblet toward the player.
            transform.rotation = Quaternion.LookRotation(-dif);
            OC().NavAgent().velocity = Vector3.zero;
            OC().NavAgent().isStopped = true;
            //playAnAnimation
            if (Time.time > lastAnimationPlayed + 2)
            {
                PlayChellengeAnimation();
                Instantiate(GraphicsLibrary.Get().getPoof, transform.position + Vector3.up * .5f, Quaternion.identity);
                if(PlayerHasItems())
				{
                    // Only the challenger opens the popup, and only when none is already open, so
                    // the other herd members and later repeats don't stack popups.
                    if(amChallenger && UI_OobletChallengePopup3.instance == null)
					{
                        UIManager.I().GetPanel<UI_OobletChallengePopup3>(null).Init(herd, this);
					}
                    AudioManager.I().PlaySequence3D(AudioLibrary.Get().oobletProcessing[UnityEngine.Random.Range(0, AudioLibrary.Get().oobletProcessing.Length)], transform.position);
                    Instantiate(GraphicsLibrary.Get().friendshipParticles[0], transform.position + Vector3.up * .5f, Quaternion.identity);
                }
            }
        }
    }

    /// <summary>
    /// Called every frame while the ooblet is in goingToTarget. If the path is NotBlocked, it snaps
    /// onto the navmesh when needed, clears any path and sets velocity directly. Any other status
    /// hands the target to the agent's pathfinding instead. That branch never calls ReachedTarget,
    /// so only Update's 10-second timeout ends such a leg.
    /// </summary>
    public void TottleOverThere(Transform target)
    {
        NumberLibrary            nl      = NumberLibrary.Get();
        OC().NavAgent().enabled          = true;
        OC().animator.enabled            = true;
        OC().NavAgent().speed            = nl.herdingOobletVelocity;

        Vector3                  me      = transform.position;
        Vector3                  targ    = target.position;

        // The blocked check runs only while the status is still Unknown, not on every frame.
        if (navHelper.NavStatus == NavAgentHelper.NavmeshStatus.Unknown)
        {
            navHelper.CheckBlocked(targ, me);
        }

        if (navHelper.NavStatus == NavAgentHelper.NavmeshStatus.NotBlocked)
        {
            if (!OC().NavAgent().isOnNavMesh)
            {
                // Looks up to 10 units away for a pathable point, and the agent is switched off
                // and on; the transform is moved to that point further down.
                me = HelperMonkey.GetClosestPathablePosition(me, 10f);
                OC().NavAgent().enabled = false;
                OC().NavAgent().enabled = true;
            }

            OC().NavAgent().ResetPath();
            transform.position = me;
            // The offset is multiplied by 10, so a real gap over 0.1 gives full speed and a gap
            // under 0.05 counts as arrival. At 0.08 the scaled length is 0.8, so the velocity is
            // 0.8 times herdingOobletVelocity, slowing the ooblet as it closes in.
            Vector3 dif = (targ - me) * 10;
            dif.y = 0;
            float distToTarget = dif.magnitude;

            if (distToTarget > 1) //go toward the position
            {
                dif = dif.normalized * nl.herdingOobletVelocity;
            }
            else //near the position.
            {
                if (distToTarget < 0.5f)
                {
                    ReachedTarget();
                    return;
                }

                dif *= nl.herdingOobletVelocity;
            }

            OC().NavAgent().velocity = dif;
        }
        else
        {
            OC().NavAgent().isStopped = false;
            if (!OC().NavAgent().hasPath)
            {
                OC().NavAgent().destination = targ;
            }
        }
    }

    public static bool      CheckBlocked(Vector3 dest, Vector3 from)
    {
        // True when the navmesh raycast from from to dest hits a boundary before reaching dest; -1
        // means every area is included.
        return NavMesh.Raycast(from, dest, out hit, -1);
    }

    public void             ReachedTarget()
    {
        // Even odds of a long stand with an animation or a short pause; both lead back to
        // needTarget.
        EnterState(HelperMonkey.PercentBasedChance(50) ? State.standAround : State.briefPause);
    }

    /// <summary>
    /// Sets avoidance to the ooblet level on every change before the state's own work, and the
    /// challenger later raises it. letAIHandleAnimations is local, so it only stops a second face
    /// change within this one call.
    /// </summary>
    public void             EnterState(State newState)
    {
        if (currentState == newState)
        {
            return;
        }

        bool letAIHandleAnimations = false;
        // Set before the switch, so nested calls for the same state return at the check above;
        // this ends the recursion across the herd in wannaBattle_selected.
        currentState = newState;

        DataLibrary.SetAgentAvoidance(OC().NavAgent(), DataLibrary.AvoidanceLevel.ooblet);

        switch (currentState)
        {
            case State.needTarget:
                {
                    FetchWanderTarget();
                    // The nested call moves the ooblet on to goingToTarget at once; the neutral
                    // face is set after it returns.
                    EnterState(State.goingToTarget);

                    if(!letAIHandleAnimations)
					{
                        OC().AnimateFace(OC().stats.oobletType.neutralFace);
                        letAIHandleAnimations = true;
					}
                    break;
                }
            case State.standAround:
                {
                    PlayAnAnimation();
                    EnterState_Delay(4, State.needTarget);
                    break;
                }
            case State.briefPause:
                {
                    EnterState_Delay(0.75f, State.needTarget);
                    break;
                }

            case State.happyToSeePlayer:
            case State.fleeingFromPlayer:
                {
                    if (newState == State.happyToSeePlayer && !letAIHandleAnimations)
                    {
                        OC().AnimateFace(OC().stats.oobletType.happyFace);
                        letAIHandleAnimations = true;
                    }

                    // A bold ooblet logs the herd's first ooblet as seen. A timid one gets the
                    // perturbed face only if no happy face was set in this call, which in practice
                    // means when it is fleeing.
                    if (!timid)
                    {
                        global::Stats.LoggedOoblet.Seen(herd.ooblets[0]);
                    }
                    else
                    {
                        if(!letAIHandleAnimations)
						{
                            OC().AnimateFace(OC().stats.oobletType.perturbedFace);
                            letAIHandleAnimations = true;
                        }
                    }

                    break;
                }

            case State.wannaBattle_selected:
                {
                    // Cancels any queued delayed transition and a running petting routine. Every
                    // herd member, this one included, is then moved to the same state; each member
                    // returns early once it is already there.
                    StopAllCoroutines();
                    for (int i = 0; i < herd.ooblets.Length; i++)
                    {
                        herd.ooblets[i].oobletInWorld.GetComponent<SimpleHerder>().EnterState(currentState);
                    }

                    if(amChallenger)
					{
                        Vector3 lookTarget = Camera.main.transform.position;
                        lookTarget.y = transform.position.y;
                        transform.LookAt(lookTarget);
                        // The challenger turns toward the camera on the flat plane and sends the
                        // player to one side. The others go to the opposite side of the
                        // challenger.
                        MovePlayerAwayFromMe();
                        DataLibrary.SetAgentAvoidance(OC().NavAgent(), DataLibrary.AvoidanceLevel.player, true);
                    }
					else
					{
                        MoveAwayFromChallenger();
					}
                    break;
                }

            case State.paused:
                {
                    break;
                }
        }
    }

    /// <summary>
    /// Paths the player to about 2 units toward the camera's left of this ooblet, facing it. The
    /// offset is exactly 2 only when the camera's right vector is level.
    /// </summary>
    void                MovePlayerAwayFromMe()
    {
        Vector3 off = Camera.main.transform.right;
        off.y = 0;
        off *= 2;
        Player.instance.SetPathTargetWithFixedOrientation(transform.position - off, transform.position);
    }

    void                MoveAwayFromChallenger()
    {
        Vector3 off = Camera.main.transform.right;
        off.y = 0;
        off *= 2;
        // Lands the herd member about 2 units toward the camera's right of the challenger,
        // opposite the player.
        OC().GoHere(herd.ooblets[0].oobletInWorld.transform.position + off, true);
    }

    /// <summary>
    /// Runs as a coroutine, so StopAllCoroutines in wannaBattle_selected can cancel the pending
    /// transition.
    /// </summary>
    void                EnterState_Delay(float seconds, State state)
    {
        StartCoroutine(EnterState_Delay_Routine(seconds, state));
    }

    IEnumerator         EnterState_Delay_Routine(float seconds, State state)
    {
        yield return new WaitForSeconds(seconds);
        EnterState(state);
    }

    /// <summary>
    /// The order is: nav helper tick, a start from none, proximity checks unless the ooblet is
    /// already reacting, then per-state work. A timid ooblet starts fleeing at 5 units and stops
    /// past 10. A bold one greets at 3 and leaves past 3.
    /// </summary>
    public void                 Update()
    {
        if(navHelper != null)
		{
            navHelper.OnUpdate();
		}

        DebugStuff_Update();

        if (currentState == State.none)
        {
            EnterState(State.needTarget);
            return;
        }

        if (!ReactingToPlayer())
        {
            if(timid)
            {
                if(NearPlayer(5))
                {
                    EnterState(State.fleeingFromPlayer);
                    return;
                }
            }
            else
            {
                if(NearPlayer(3))
                {
                    EnterState(State.happyToSeePlayer);
                    return;
                }
            }
        }

        switch (currentState)
        {
            case State.goingToTarget:
            {
                targetAge += Time.deltaTime;
                // A leg that takes over 10 seconds is treated as reached, which covers a target
                // that can't be reached.
                if(targetAge > 10)
                {
                    ReachedTarget();
                    return;
                }
                TottleOverThere(wanderTarget);
                break;
            }

            case State.happyToSeePlayer:
            {
                RunTowardPlayer();
                if (!NearPlayer(3))
                {
                    EnterState(State.needTarget);
                }

                break;
            }

            case State.fleeingFromPlayer:
            {
                RunAwayFromPlayer();
                if (!NearPlayer(10))
                {
                    EnterState(State.needTarget);
                }
                break;
            }
        }
    }

    bool                        ReactingToPlayer()
    {
        return (currentState == State.happyToSeePlayer || currentState == State.fleeingFromPlayer);
    }

    public void                 CancelBattle()
    {
        // Restores the default camera, the player's visibility and the normal game state, then
        // resumes wandering, cancels any plan and resets the idle clip.
        CameraLerp.InstantDefault();
        Player.BeVisible();
        GameManager.I().TransitionState(GameManager.GameState.normal);
        EnterState(State.needTarget);
        if (battle != null)
        {
            battle.Cancel();
        }
        OC().OverrideIdle(OobletLibrary.Get().standardIdles[0]);
    }
    public void                 ConfirmBattle()
    {
        // The plan must exist before InitiateBattle hands it to the planner UI.
        CreateBattlePlan();
        InitiateBattle();
    }

    bool    PlayerHasItems()
	{
        // True when the player's inventory holds this species' favourite foods; this gates the
        // challenge popup in RunTowardPlayer.
        return OC().stats.oobletType.FavouriteFoods().PlayerHas(InventoryManager.PlayerInv());
    }

    public void                 CreateBattlePlan()
    {
        // Pauses the ooblet, and builds the plan only when none exists yet.
        EnterState(State.paused);
        if (battle == null)
        {
            battle = new BattlePlan();
            battle.CreateBattlePlan(Stats(), herd);
        }
    }

    public void                 InitiateBattle()
    {
        UIManager.I().GetPanel<UI_BattlePlanner>(null).Init(battle, this);
        battle.EndSFS();
    }
    #region Debug
    public void         DebugStuff_Update()
    {
    }
    #endregion
    /// <summary>
    /// Seconds spent on the current wander leg; reset by FetchWanderTarget and checked against 10
    /// in Update.
    /// </summary>
    float targetAge;
}
