/*
 * Moves a spawned creature between random waypoints of its OobWander. Init places it on one
 * waypoint and sends it toward another. On arrival Update starts an idle that plays a random dance
 * idle for idleMin to idleMax seconds, then picks the next waypoint. Init must run before Start,
 * which reissues the destination.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class OobWanderController : OobletBehaviour
{
    Timer mIdleTimer = new Timer();

    private OobletController oob;
    private OobWander wander;
    private OobWanderWaypoint waypoint;
    private Camera cam;
    private float idleMin, idleMax;

    public Transform Target
    {
        get { return waypoint.transform; }
    }

    private void Awake()
    {
        TryGetComponent<OobletController>(out oob);
        cam = Camera.main;
    }

    private void Start()
    {
        oob.NavAgent().SetDestination(waypoint.transform.position);
    }

    public void Init(OobWander wander, float idleMin, float idleMax)
    {
        this.wander = wander;
        this.idleMin = idleMin;
        this.idleMax = idleMax;
        waypoint = wander.GetRandomWaypoint();
        transform.position = waypoint.transform.position;
        GetAnotherWaypoint();
        if (oob.stats.WornAccessoryOfType(OobletAccessory.AccessoryType.car) == null)
        {
            oob.NavAgent().speed *= 0.5f;//halving walk speed unless wearing a vehicle
        }
    }

    private void Update()
    {
        // Squared distances avoid a square root. The mIdle null check keeps a second idle from
        // starting while one runs.
        if ((transform.position - waypoint.transform.position).sqrMagnitude <= oob.NavAgent().stoppingDistance * oob.NavAgent().stoppingDistance && mIdle == null)
        {
            mIdle = Idle();
            StartCoroutine(mIdle);
        }
    }

    private IEnumerator mIdle;
    IEnumerator Idle()
    {
        OobletAnimationGroup idleOverride = OobletLibrary.Get().danceIdles[UnityEngine.Random.Range(0, OobletLibrary.Get().danceIdles.Length)];
        oob.OverrideIdle(idleOverride);
        mIdleTimer.StartTimer(UnityEngine.Random.Range(idleMin, idleMax));
        while (!mIdleTimer.IsFinished())
        {
            mIdleTimer.OnTick();
            yield return null;
        }
        // The new waypoint may be the current one, in which case Update starts another idle on the
        // next frame.
        GetAnotherWaypoint();
        mIdle = null;
    }

    void GetAnotherWaypoint()
    {
        waypoint = wander.GetRandomWaypoint();
        if (oob.NavAgent().isOnNavMesh)
            oob.NavAgent().SetDestination(waypoint.transform.position);
    }
}
