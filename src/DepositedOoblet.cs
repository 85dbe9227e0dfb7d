/*
 * A creature kept at a home spot (the hook given to Init) that wanders around it on a small state
 * machine. The needTarget state picks a random point within 1.5 units of the hook and moves
 * straight to goingToTarget. Update then steers there each frame until it is close, and the
 * creature randomly stands around for 4 seconds with an animation or pauses for 0.75 seconds
 * before needing a new target. When the player is near, it switches to happyToSeePlayer, runs to
 * the player and accepts a retrieve or pet interaction, both of which pause wandering.
 */
using static NumberLibrary;
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class DepositedOoblet : OobletBehaviour, IInteractable
{
    Transform myHk;
    /// <summary>
    /// Cached and reused for every delayed state change.
    /// </summary>
    WaitForSeconds standAroundWait = new WaitForSeconds(4f);
    WaitForSeconds briefPauseWait = new WaitForSeconds(0.75f);

    public float lastAnimationPlayed;
    private Transform wanderTarget;

    private NavMeshHit hit;
    public State currentState;
    public Transform debugCube;


    public void Init(Transform hk)
    {
        myHk = hk;
        EnterState(State.needTarget);
    }

    public void SetupInteractor()
    {
        Interactable i = gameObject.AddComponent<Interactable>();
        i.interactor = this;
    }

    public void DetermineAction(PlayerInteraction i)
    {
        // Button 0 retrieves and button 1 pets, each only while the creature is in
        // happyToSeePlayer.
        if (i.btnPress == 0 && currentState == State.happyToSeePlayer)
        {
            i.completeAction += Retreive; 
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

    IEnumerator PetOobletRoutine()
    {
        // Wandering is paused while the manager's pet routine runs, then resumes after 2 more
        // seconds.
        EnterState(State.paused);

        yield return StartCoroutine(ManagerSingleton<OobletManager>.I().PetOobletRoutine(OC()));

        yield return new WaitForSeconds(2f);
        EnterState(State.needTarget);
    }

    public void Retreive(PlayerInteraction i)
    {
        // Nothing here leaves paused. Update still moves to happyToSeePlayer if NearPlayer holds,
        // which needs the game state to be normal.
        EnterState(State.paused);
        HomeBuddy.OpenDialog(OC());
    }

    public bool CanBeInteractedWith() => currentState == State.happyToSeePlayer;
    public string[] FetchHeaders() => new string[] { };

    public void PlayAnAnimation()
    {
        OC().OverrideAnimation(OobletLibrary.Get().GetRandomClip(OC().RigType()), "Stubby_spin");
        OC().PlayOnceInitialized();
    }

    public void PlayChellengeAnimation()
    {
        AnimationClip ac = OobletLibrary.Get().challengeMe.Get(OC().RigType(), OC().stats.oobletType.species);
        OC().OverrideAnimation(ac, "Stubby_spin");
        OC().PlayOnceInitialized();
        // RunTowardPlayer reads this timestamp to space challenge animations at least 2 seconds
        // apart; PlayAnAnimation does not set it.
        lastAnimationPlayed = Time.time;
    }

    private void FetchWanderTarget()
    {
        if (wanderTarget == null)
            wanderTarget = new GameObject("oobletWanderTarget").transform;
        wanderTarget.position = HelperMonkey.GetRandomPositionInsideRadius(MyRad().position, 1.5f);
    }

    Radius MyRad() => new Radius() { position = myHk.position, radius = 3 };

    /// <summary>
    /// True only in the normal game state, with the player both within playerDist of the creature
    /// and within 6 units of the hook.
    /// </summary>
    public bool NearPlayer(float playerDist = 3)
    {
        if (ServiceSingleton<GameManager>.I().currentState != GameManager.GameState.normal)
            return false;
        bool withinPlayer = Vector3.Distance(Player.instance.transform.position, transform.position) < playerDist;
        bool withinRad = Vector3.Distance(Player.instance.transform.position, MyRad().position) < 6f;
        return withinPlayer && withinRad;
    }

    private void RunAwayFromPlayer()
    {
        Vector3 dif = transform.position - Player.instance.transform.position;
        float dist = dif.magnitude;
        float toVelocMag = (11f - dist);
        Vector3 toVeloc = dif.normalized * toVelocMag;
        toVeloc = HelperMonkey.ClampMagnitude(toVeloc, 3, 5);
        OC().NavAgent().velocity = toVeloc;
    }

    public void RunTowardPlayer()
    {
        // The negative factor turns the away-from-player offset toward the player, at 1.4 times
        // herdingOobletVelocity. Within 2 units the creature stops, faces the player and plays the
        // challenge animation with a poof.
        float direction = -0.7f;
        Vector3 dif = transform.position - Player.instance.transform.position;
        dif.y = 0;
        if (dif.magnitude > 2f)
        {
            Vector3 toVeloc = (dif.normalized * NumberLibrary.Get().herdingOobletVelocity) * 2 * direction;
            OC().NavAgent().velocity = toVeloc;
        }
        else
        {
            transform.rotation = Quaternion.LookRotation(-dif);
            OC().NavAgent().velocity = Vector3.zero;
            OC().NavAgent().isStopped = true;
            if (Time.time > lastAnimationPlayed + 2f)
            {
                PlayChellengeAnimation();
                Instantiate(GraphicsLibrary.Get().getPoof, transform.position + Vector3.up * 0.5f, Quaternion.identity);
            }
        }
    }

    public void TottleOverThere(Transform target)
    {
        if (OC().NavAgent().enabled == false)
            OC().NavAgent().enabled = true;
        if (OC().animator.enabled == false)
            OC().animator.enabled = true;
        OC().NavAgent().speed = NumberLibrary.Get().herdingOobletVelocity;

        if (CheckBlocked(target) == false)
        {
            OC().NavAgent().ResetPath();

            // The offset times 10, flattened. Over 1 (offset above 0.1) it runs at full herding
            // speed, and under 0.5 (offset below 0.05) it counts as arrived. For example, an
            // offset of 0.08 gives 0.8 times herding speed.
            Vector3 toVelocity = (target.position - transform.position) * 10;
            toVelocity.y = 0;
            float mag = toVelocity.magnitude;
            if (mag > 1f)
            {
                toVelocity = toVelocity.normalized * NumberLibrary.Get().herdingOobletVelocity;
            }
            else
            {
                if (mag < 0.5f)
                {
                    ReachedTarget();
                    return;
                }
                else
                {
                    toVelocity *= NumberLibrary.Get().herdingOobletVelocity;
                }
            }

            OC().NavAgent().velocity = toVelocity;
        }
        else
        {
            // When the straight line is blocked, a destination is set only if no path exists, so
            // an existing path is not restarted each frame.
            if (OC().NavAgent().hasPath == false)
                OC().NavAgent().SetDestination(target.position);
        }

    }

    bool CheckBlocked(Transform dest)
    {
        return NavMesh.Raycast(transform.position, dest.position, out hit, NavMesh.AllAreas);
    }

    public void ReachedTarget()
    {
        // A 50/50 choice between the long stand-around and the short pause.
        EnterState(HelperMonkey.PercentBasedChance(50) ? State.standAround : State.briefPause);
    }

    public void NeedTarget()
    {
        EnterState(State.needTarget);
    }

    public enum State
    {
        none,
        needTarget,
        goingToTarget,
        standAround,
        briefPause,
        happyToSeePlayer,
        paused
    }

    public void EnterState(State newState)
    {
        // Re-entering the current state does nothing. needTarget immediately chains into
        // goingToTarget.
        if (currentState == newState)
            return;
        currentState = newState;

        DataLibrary.SetAgentAvoidance(OC().NavAgent(), DataLibrary.AvoidanceLevel.ooblet, false);

        switch (currentState)
        {
            case State.needTarget:
                FetchWanderTarget();
                EnterState(State.goingToTarget);
                break;
            case State.standAround:
                PlayAnAnimation();
                // Delayed switches are not cancelled by later state changes; when one fires, it
                // enters needTarget from whatever state is current.
                EnterState_Delay(standAroundWait, State.needTarget);
                break;
            case State.briefPause:
                EnterState_Delay(briefPauseWait, State.needTarget);
                break;
        }
    }

    void MovePlayerAwayFromMe()
    {
        Vector3 v = Camera.main.transform.right;
        v.y = 0;
        v *= 2;
        Player.instance.SetPathTargetWithFixedOrientation(transform.position - v, transform.position);
    }

    void EnterState_Delay(WaitForSeconds seconds, State state)
    {
        StartCoroutine(EnterState_Delay_Routine(seconds, state));
    }

    IEnumerator EnterState_Delay_Routine(WaitForSeconds seconds, State state)
    {
        yield return seconds;
        EnterState(state);
    }



    public void Update()
    {
        DebugStuff_Update();
        // A creature that was never initialised starts wandering on its first frame. standAround,
        // briefPause and paused do nothing per frame and wait for a delayed switch or an
        // interaction.
        if (currentState == State.none)
        {
            EnterState(State.needTarget);
            return;
        }
        if (NearPlayer() && !ReactingToPlayer())
        {
            EnterState(State.happyToSeePlayer);
            return;
        }

        switch (currentState)
        {
            case State.standAround:
                break;
            case State.goingToTarget:
                TottleOverThere(wanderTarget);
                break;
            case State.happyToSeePlayer:
                RunTowardPlayer();
                if (!NearPlayer())
                    EnterState(State.needTarget);
                break;
        }
    }

    private bool ReactingToPlayer()
    {
        return currentState == State.happyToSeePlayer;
    }

    public void DebugStuff_Update()
    {
    }
}
