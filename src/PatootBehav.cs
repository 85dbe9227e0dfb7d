/*
 * Moves a follower ooblet each frame, either toward its follow target or toward random wander
 * points. Init must run before Update, which writes the position into the given PatootDat every
 * frame. TottleOverThere steers by setting velocity directly when NavAgentHelper reports the way
 * is not blocked, and otherwise pathfinds with SetDestination. Wandering alternates with a timed
 * waiting state that is ended by a delayed callback.
 */
using UnityEngine;
using UnityEngine.AI;

public class PatootBehav : OobletBehaviour, IFollower
{
    [System.NonSerialized]
    public int myIndex = -1;
    NavAgentHelper navHelper = new NavAgentHelper();
    /// <summary>
    /// Write-only setter for the follower index.
    /// </summary>
    public int i_myIndex
    {
        set
        {
            myIndex = value;
        }
    }

    public Transform followTarget;
    public Transform i_followTarget
    {
        get
        {
            return followTarget;
        }
        set
        {
            followTarget = value;
        }
    }
    public State state = State.nothing;
    Patoots.PatootDat pd;
    bool prioritySet = false;

    public enum State
    {
        nothing,
        following,
        waiting,
        wandering
    }
    Transform wanderTarget;
    float nextWanderTarget = 0;
    Transform curTarget;

    public void Init(bool follow, IFollowee followee, Patoots.PatootDat patootDat)
    {
        pd = patootDat;
        navHelper.Init(0.5f);

        SetPropsOfNavMeshAgent();
        if (followee != null)
        {
            // The followee is handed this follower through FetchTarget; following needs
            // followTarget to be set, here or through i_followTarget.
            followee.FetchTarget(this);
        }
        if (follow)
        {
            state = State.following;
        }
        else
        {
            state = State.wandering;
        }

        if (OC().NavAgent().isOnNavMesh)
        {
            OC().NavAgent().ResetPath();
        }
        SetPropsOfNavMeshAgent();
    }

    void Start()
    {
        OC().GetAnimator();
        OC().OverrideIdle(OobletLibrary.Get().standardIdles[0]);
    }

    public void SetPropsOfNavMeshAgent()
    {
        NumberLibrary.Get().navAgentProps_followBabyFollow.Apply(OC().NavAgent());
    }

    void Update()
    {
        // Needs pd from Init, or this line throws.
        pd.lastKnownPosition = transform.position;
        if (navHelper != null)
        {
            navHelper.OnUpdate();
        }

        // Avoidance is applied once, on the first Update.
        if (!prioritySet)
        {
            DataLibrary.SetAgentAvoidance(OC().NavAgent(), DataLibrary.AvoidanceLevel.ooblet);
            prioritySet = true;
        }

        if (!GetComponent<NavMeshAgent>().enabled) return;

        // In the waiting and nothing states, Update issues no steering.
        if (state == State.following)
        {
            TottleOverThere(followTarget);
            return;
        }

        if (state == State.wandering)
        {
            TottleOverThere(WanderTarget());
            return;
        }
    }

    Transform WanderTarget()
    {
        if (wanderTarget == null)
        {
            wanderTarget = new GameObject("wanderTarget").transform;
        }
        if (Time.time > nextWanderTarget)
        {
            // A new point is picked only after nextWanderTarget has passed and either 10 more
            // seconds have gone by or the ooblet is within 1 unit of its current target.
            if (Time.time > nextWanderTarget + 10 || ReallyClose())
            {
                // Points lie within ±5 units of the world origin on x and z, not around the
                // ooblet.
                wanderTarget.position = Vector3.zero + new Vector3(UnityEngine.Random.Range(-5f, 5f), 0, UnityEngine.Random.Range(-5f, 5f));
                nextWanderTarget = Time.time + UnityEngine.Random.Range(1f, 10f);
                PlayAnAnimation();
                // Waiting stops steering; a callback switches back to wandering after 3 to 10 s.
                state = State.waiting;

                HelperMonkey.I().DoThisInXSeconds(UnityEngine.Random.Range(3, 10f), () =>
                state = State.wandering);
            }
        }
        return wanderTarget;
    }

  

    

    public void PlayAnAnimation()
    {
        OC().OverrideAnimation(OobletLibrary.Get().GetRandomClip(OC().RigType()), "Stubby_spin");
        OC().PlayOnceInitialized();
    }

    void TottleOverThere(Transform target)
    {
        curTarget = target;

        if (!OC().NavAgent().isOnNavMesh) return;

        Vector3 mypos = transform.position;
        Vector3 myTargetPos = target.position;
        // The blocked check runs only while the status is still Unknown.
        if (navHelper.NavStatus == NavAgentHelper.NavmeshStatus.Unknown)
        {
            navHelper.CheckBlocked(myTargetPos, mypos);
        }

        float speed = GetSpeed();

        if(navHelper.NavStatus == NavAgentHelper.NavmeshStatus.NotBlocked)
        {
            OC().NavAgent().ResetPath();
            // Velocity is offset times speed, capped at speed. At speed 1.5, a target 0.5 units
            // away gives 0.75, and one 4 units away gives the full 1.5, so the ooblet slows near
            // its target.
            Vector3 velocity = ((myTargetPos - mypos) * speed);
            velocity = HelperMonkey.ClampMagnitude(velocity, speed);
            {
                OC().NavAgent().velocity = velocity;
            }
        }
        else
        {
            OC().NavAgent().speed = speed;
            OC().NavAgent().SetDestination(myTargetPos);
        }
    }

    float GetSpeed()
    {
        // Wandering or any state other than following always moves at 1.5.
        if (state != State.following) return 1.5f;
        switch (ReallyFarAway())
        {
            case 0:
                return 10f;
            case 1:
                return 20F;
            default:
                return 6.5f;
        }
    }

    int ReallyFarAway()
    {
        // Uses squared distance: above 60 (about 7.7 units) returns 1 for speed 20, above 30
        // (about 5.5 units) returns 0 for speed 10, and anything closer returns -1 for speed 6.5.
        float dist = (curTarget.position - transform.position).sqrMagnitude;
        if (dist > 60)
        {
            return 1;
        }

        if (dist > 30)
        {
            return 0;
        }

        return -1;
    }

    bool ReallyClose()
    {
        float dist = (curTarget.position - transform.position).sqrMagnitude;
        // A squared distance below 1 means within 1 unit.
        return dist < 1;
    }
}
