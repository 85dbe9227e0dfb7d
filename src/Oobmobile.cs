/*
 * Turns an ooblet into the driver of a small physics car. GetIn inspects the ooblet's components
 * and picks a mode. Follow babies and wandering ooblets get full driving: a rigidbody, a collision
 * forwarder and a collider, with their own controller switched off. Other riders get a limited
 * mode that only shows the riding pose. In full mode FixedUpdate plans a navmesh path toward the
 * follow or wander target at intervals, pushes and turns the ooblet's rigidbody, and
 * UpdateNavAgent snaps it back onto the navmesh, spinning it out if it left at speed. Update
 * animates wheels, tilt, lights, motor sound and proximity honks, LateUpdate pins the ooblet's
 * root to the seat hook, and controller callbacks switch modes when the ooblet changes type or
 * runs home.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;
using System;
using System.Runtime.ExceptionServices;
using System.Linq;

public class Oobmobile : MonoBehaviour, ICollisionReciever
{
    public const bool OOBMOBILES_DISABLED = false;

    // ===== DATA ===========

    public OobmobileData data;

    /// <summary>
    /// Bounds for the car's own scale before SetScale adds the embiggened bonus; riders shown in a
    /// UI panel are set straight to maxScale.
    /// </summary>
    public float minScale = 0.2f;
    public float maxScale = 0.5f;

    /// <summary>
    /// Minimum seconds between accepted Honk calls; a honk burst toots at most hornMaxHorns - 1
    /// times, because _HornSound draws the count from an exclusive Random.Range.
    /// </summary>
    public float hornCooldown = 0.5f;
    public int hornMaxHorns = 4;
    /// <summary>
    /// Chosen in BecomeFollowBaby or in the wander branch of GetIn; it stays null for limited
    /// riders, whose updates stop before any settings are read.
    /// </summary>
    private OobmobileSettings settings;
    public OobmobileSettings Settings
    {
        get
        {
            return settings;
        }
    }

    [FormerlySerializedAs("tmpForce")]
    public float collisionForce = 6f;
    public float spinoutForce = 250f;

    public Vector3 longLegsOffset; //Offset for long legged oobims to be placed on the seat hook to look natural
    public Vector3 quadstackOffset; // Offset for quadstacks, since the functions and seat hook are different, needs its own offset
    public bool flipSteeringDirection = false;

    public Transform seatHook;
    public Transform[] steeringWheels;
    public Transform[] allWheels;
    public GameObject lights;

    // DEBUGGING
    public Transform debugTarget;
    public Transform debugTargetMove;
    public OobletAnimationGroup animationOverride;
    public bool debugTargets;

    // ===== INPUT ===========

    public AudioSequence collisionSound;
    public AudioSequence collisionWithOtherCarSound;
    public AudioSequence motorSound;

    // ===== CACHE ===========
    private Transform oobRoot;
    private Vector3 buttOffset = new Vector3(0,0,-0.1f);

    /// <summary>
    /// The ooblet's transform; the rigidbody, navmesh sampling and target math all work on it
    /// rather than on the car's own transform.
    /// </summary>
    private Transform tr;

    private NavMeshHit mHit;
    private float lerpedMoveDir;
    private Rigidbody mRb;

    /// <summary>
    /// Counts down decisionRate seconds between path recalculations in FixedUpdate.
    /// </summary>
    private Timer mDecisionTimer = new Timer();
    /// <summary>
    /// +1 drives forward and -1 reverses; it also signs wheel spin, steering and tilt.
    /// </summary>
    private int moveDir = 1;
    private CollisionForwarder fwr;
    private Collider col;
    /// <summary>
    /// While this timer runs after SpinOut, acceleration and steering are skipped and angular drag
    /// stays at zero.
    /// </summary>
    private Timer mSpinoutTimer = new Timer();

    // ----
    private const float MAX_SPEED_SQR = 6f;
    private NavMeshPath path;
    /// <summary>
    /// Squared rigidbody speed from the last physics step; read by turning, the collision sound and
    /// the off-mesh spin-out check.
    /// </summary>
    private float mLastVelSqrMag;
    private AudioSource motorAudioSrc;
    /// <summary>
    /// Random offset in -0.2..0.2 added to the motor pitch, giving each car a slightly different
    /// tone.
    /// </summary>
    private float pitchOffset;
    private float lastImpactTime;

    // WHAT THE OOBLET IS USING
    private NavMeshAgent nav;
    private FollowBaby follow;
    private OobWanderController oobWander;
    private OobletController ctrl;
    private OobletStats stats;

    /// <summary>
    /// Set once Configure or a limited setup has run; until then Update and most of FixedUpdate
    /// bail out, and LateUpdate places the car beside the ooblet instead.
    /// </summary>
    private bool configured = false;
    private bool isFollowbaby = false;
    /// <summary>
    /// True when the rider is one of the player's current follow babies; such riders never honk at
    /// the player.
    /// </summary>
    private bool isPlayerOoblet;
    private Vector3 nextTargetPos;

    /// <summary>
    /// Angle in degrees to the next path point and its side (+1 right, -1 left), refreshed only at
    /// decision time by UpdateTargets.
    /// </summary>
    private float angle, angleDir;
    private float lastMovedTime;
    /// <summary>
    /// Limited riders only sit and animate: no physics, steering, lights or motor updates.
    /// </summary>
    private bool limitedBehaviour = false;

    private bool hasLights;
    private bool lightsEnabled;

    /// <summary>
    /// While true, the ooblet's own controller must stay off; Update disables it again and
    /// reconfigures if it comes back on.
    /// </summary>
    private bool OCshouldBeDisabled;

    public event Action OnHorn;

    /// <summary>
    /// True in each physics step where the ooblet is farther than the stopping distance from its
    /// next point, even while a spin-out withholds the force; read by wheel spin, tilt and the
    /// hotrod flames.
    /// </summary>
    public bool Accelerating
    {
        get; private set;
    }
    
    /// <summary>
    /// Leg bones whose averaged position is placed on the seat hook.
    /// </summary>
    private Transform[] legs;
    /// <summary>
    /// Nav agent destination captured when the ooblet starts running home; GetTarget aims here
    /// instead of at the follow target while runningHome is set.
    /// </summary>
    private Vector3 runHomeTarget;
    /// <summary>
    /// Guards RemoveListener so the controller events are unsubscribed only once.
    /// </summary>
    private bool eventsRegistered;
    /// <summary>
    /// Last seen follow.doFollow value; a change triggers ChangeFollowMode.
    /// </summary>
    private bool prevDoFollow;
    /// <summary>
    /// Time of the last accepted collision; because Configure starts it at the current time, hits
    /// in the first second of driving are ignored too.
    /// </summary>
    private float mColTime;
    /// <summary>
    /// Hides the lights until UpdateLights decides otherwise, then starts the motor sound's first
    /// clip at the car and parents its source to the car so it follows it.
    /// </summary>
    private void Start()
    {
        hasLights = lights != null;
        if(hasLights){
            lights.SetActive(false);
        }

        pitchOffset = UnityEngine.Random.Range(-0.2f, 0.2f);

        motorAudioSrc = ServiceSingleton<AudioManager>.I().Play3D(motorSound.chain[0], transform.position, 1f, 1f);
        motorAudioSrc.transform.SetParent(transform);
    }

    /// <summary>
    /// Uses the override group's clip for the rider's rig when it has one, otherwise the shared
    /// driving animation from the library.
    /// </summary>
    private AnimationClip GetAnimation()
    {
        var rt = ctrl.stats.GetRigType();
        if(animationOverride != null && !animationOverride.isEmpty(rt))
        {
            return animationOverride.Get(rt, OobletSpecies.none);
        }

        return OobletLibrary.Get().driving.Get(rt, OobletSpecies.none);
    }

    // ===== ANIMATION HOOKS ===========

    /// <summary>
    /// Called from controller
    /// </summary>
    public void GetIn(Transform oob)
    {
        // The root bone is what UpdateRiderTransform moves onto the seat.
        oobRoot = oob.Find("root");
        tr = oob;
        // Try Configure external control mode and settings; otherwise switch to limited behaviour
        if(oob.TryGetComponent(out ctrl))
        {
            eventsRegistered = true;
            ctrl.BecomeOobletOfTypeCallback += BecomeOobletOfType;
            ctrl.OnRunHome += OnRunHome;
            stats = ctrl.stats;
        }

        oob.TryGetComponent(out nav);
        // Scale depends on stats, so it has to come after the controller lookup that fills them.
        SetScale();
        if(oob.TryGetComponent(out follow))
        {
            ctrl.OverrideIdle(GetAnimation(), 1f);

            BecomeFollowBaby(follow);
        }
        else if(oob.TryGetComponent(out oobWander))
        {
            // use the same animation from the follow baby on the oob menaces
            ctrl.OverrideIdle(GetAnimation(), 1f);
            settings = this.data.wanderOobSettings;

            // The wandering ooblet's controller is turned off so Configure's rigidbody can move
            // it, and OCshouldBeDisabled keeps Update enforcing that.
            oobWander.OC().DisableForBeingMovedInCode();   
            OCshouldBeDisabled = true;
            Configure(oob);
        }
        else
        {
            // all other ooblets will use limited behaviour
            UIOoblet deposited = null;
            // An ooblet under a UIOoblet is shown in a menu: it takes that panel's stats, its
            // particle emission and floppy spines are stopped, it is drawn on the UI layer, and it
            // is posed at maxScale with a fixed -15 degree yaw.
            if(oob.parent != null && oob.parent.TryGetComponent(out deposited))
            {
                stats = deposited.Stats;
                limitedBehaviour = true;
                foreach(var ps in GetComponentsInChildren<ParticleSystem>())
                {
                    ps.enableEmission = false;
                }
                deposited.RenderOnUILayer();
                
                transform.localScale = Vector3.one * maxScale;
                transform.localRotation = Quaternion.Euler(Vector3.up * -15f);

                var floppySpines = transform.GetComponentsInChildren<FloppySpine>();
                foreach(var fs in floppySpines)
                {
                    fs.enabled = false;
                }

            }
            else if(oob.TryGetComponent(out HomeBuddy hb))
            {
                // Home buddies ride in limited mode while their nav agent still moves them.
                DefaultLimitedConfigure();
            }
            else
            {
                // Any other ooblet just sits in the seat with no behaviour at all.
                limitedBehaviour = true;
                configured = true;
            }
        }

        // Quadstacks use all four legs. Other rigs average whichever of the two front legs exist
        // and fall back to the root alone, which makes the seat offset zero.
        if(stats.GetRigType() == OobletSpeciesData.RigType.quadStack)
        {
            legs = new Transform[4];
            legs[0] = oobRoot.Find("rightLeg");
            legs[1] = oobRoot.Find("leftLeg");
            legs[2] = oobRoot.Find("rightBackLeg");
            legs[3] = oobRoot.Find("leftBackLeg");
        }
        else
        {
            List<Transform> legList = new List<Transform>();

            Transform rightLeg = oobRoot.Find("rightLeg");
            if (rightLeg != null)
            {
                legList.Add(rightLeg);
            }

            Transform leftLeg = oobRoot.Find("leftLeg");
            if (leftLeg != null)
            {
                legList.Add(leftLeg);
            }

            legs = legList.ToArray();
            if (legs.Length == 0)
            {
                legs = new Transform[] { oobRoot };
            }
        }
    }

    public void SetScale()
    {
        // Unparenting first makes localScale equal the world scale, and SetParent keeps that world
        // scale when reattaching. Example: a scale of 0.8 clamps to 0.5, and embiggened_state 3
        // adds 0.5 for a final 1.0; with no stats, 1 is added.
        var originalParent = transform.parent;
        transform.SetParent(null);
        float scale = transform.localScale.x;
        scale = Mathf.Clamp(scale, minScale, maxScale);
        var embiggened_factor = stats != null ? stats.embiggened_state / 6f : 1f;
        transform.localScale = Vector3.one * (scale + embiggened_factor);
        transform.SetParent(originalParent);
    }

    /// <summary>
    /// Does nothing while this component is disabled. Otherwise it hands movement back to the nav
    /// agent, leaves physics-follow mode, and stores where the agent is heading so GetTarget can
    /// aim there while running home.
    /// </summary>
    private void OnRunHome()
    {
        if(!this.enabled)
            return;

        ctrl.ResumeNavMeshAgentControl();
        OCshouldBeDisabled = false;
        ChangeFollowMode(false);
        runHomeTarget = nav.destination;

    }

    /// <summary>
    /// Reacts to the controller changing the ooblet's type. Follow babies are set up for driving
    /// again, battle ooblets go back to a kinematic body under their nav agent, and deposited ones
    /// become limited riders.
    /// </summary>
    private void BecomeOobletOfType(Type type)
    {
        if(typeof(FollowBaby).IsAssignableFrom(type))
        {
            BecomeFollowBaby(tr.GetComponent<FollowBaby>());
        }
        else
        {
            isFollowbaby = false;
            if(typeof(BattleOoblet).IsAssignableFrom(type))
            {
                mRb.isKinematic = true;
                nav.enabled = true;
                isFollowbaby = false;

            }
            else if(typeof(DepositedOoblet).IsAssignableFrom(type))
            {
                DefaultLimitedConfigure();
            }            
        }
    }

    /// <summary>
    /// Limited mode in which the nav agent still walks the ooblet, with its idle and walk
    /// animations swapped for the driving pose.
    /// </summary>
    private void DefaultLimitedConfigure()
    {
        limitedBehaviour = true;
        configured = true;
        nav.enabled = true;
        ctrl.OverrideIdle(GetAnimation(), 1f);
        ctrl.OverrideCurrentWalk(OobletLibrary.Get().driving);
    }

    /// <summary>
    /// Falls back to limited mode when no FollowBaby was found. Otherwise it disables the ooblet's
    /// controller, moves the ooblet onto the player's position and runs Configure with the
    /// follow-baby settings.
    /// </summary>
    private void BecomeFollowBaby(FollowBaby fb)
    {
        if(!this.enabled)
            return;

        if(fb == null)
        {
            //Fail safe incase it was wrong set
            DefaultLimitedConfigure();
            Debug.LogError("Failed to set Oobmobile follow baby");
            return;
        }
        follow = fb;
        settings = this.data.followbabySettings;
        isFollowbaby = true;
        follow.overrideTottle = true;
        follow.OC().DisableForBeingMovedInCode();
        OCshouldBeDisabled = true;
        fb.transform.position = Player.instance.transform.position;
        Configure(fb.transform);
    }

    /// <summary>
    /// When doFollow is true, this script drives the ooblet by physics, with the nav agent off and
    /// the body non-kinematic. When false, the nav agent moves it and the body is kinematic. The
    /// driving animations are reapplied in both cases.
    /// </summary>
    public void ChangeFollowMode(bool doFollow)
    {
        follow.overrideTottle = doFollow;
        nav.updatePosition = !doFollow;
        nav.enabled = !doFollow;
        mRb.isKinematic = !doFollow;
        ctrl.OverrideIdle(GetAnimation(), 1f);
        ctrl.OverrideCurrentWalk(OobletLibrary.Get().driving);
    }

    /// <summary>
    /// Follow babies head for their follow target, or for runHomeTarget while running home; every
    /// other rider heads for the wander target.
    /// </summary>
    private Vector3 GetTarget()
    {
        if(isFollowbaby)
        {
            if (follow.OC().runningHome) {
                return runHomeTarget;
            }
            return follow.i_followTarget.position;
        }
        else
        return oobWander.Target.position;
    }

    private void Configure(Transform oob)
    {
        limitedBehaviour = false;
        // Marks the rider as a player ooblet when it is one of the current follow babies that
        // exists in the world.
        List<PlayerOoblet> ooblets = ManagerSingleton<OobletManager>.I().GetCurrentFollowBabies();
        for (int i = 0; i < ooblets.Count; i++)
        {
            if(ooblets[i].stats.oobletInWorld != null && ooblets[i].OC().transform == oob) {
                isPlayerOoblet = true;
                break;
            }
        }
        // The agent is turned off so it does not fight the rigidbody; UpdateNavAgent keeps the
        // ooblet on the mesh by hand instead.
        nav.enabled = false;
        
        nav.stoppingDistance = settings.stoppingDist;

        if(!oob.TryGetComponent(out mRb))
        {
            mRb = oob.gameObject.AddComponent<Rigidbody>();
        }

        // Gravity is off and height and all rotations are frozen: vertical placement comes from
        // UpdateNavAgent's navmesh sample, and facing is set through tr.rotation.
        mRb.isKinematic = false;
        mRb.mass = settings.mass;
        mRb.drag = settings.stopRate;
        mRb.useGravity = false;
        mRb.angularDrag = settings.angularDrag;
        mRb.interpolation = RigidbodyInterpolation.Interpolate;
        mRb.constraints = RigidbodyConstraints.FreezePositionY |
                            RigidbodyConstraints.FreezeRotationX |
                            RigidbodyConstraints.FreezeRotationY |
                            RigidbodyConstraints.FreezeRotationZ;

        // The forwarder passes the ooblet's collisions to this component's OnICollisionEnter.
        if(!oob.TryGetComponent(out fwr))
        {
            fwr = oob.gameObject.AddComponent<CollisionForwarder>();
        }

        fwr.enabled = true;
        fwr.Init(this);

        // A capsule collider modelled on the car's own is added to the ooblet and the car's
        // collider is destroyed, so contacts register on the ooblet's body.
        if(TryGetComponent(out Collider ownCol))
        {
            if(typeof(CapsuleCollider).IsAssignableFrom(ownCol.GetType()))
            {
                this.col = oob.gameObject.AddComponent<CapsuleCollider>(ownCol as CapsuleCollider);
            }

            Destroy(ownCol);
        }
        this.col.enabled = true;

        // Layer 18 while driving; Cleanup returns the ooblet to layer 13.
        oob.gameObject.layer = 18;
        mColTime = Time.realtimeSinceStartup;
        configured = true;
    }


    /// <summary>
    /// Undoes Configure's physics setup: the body becomes kinematic, the forwarder and collider are
    /// turned off, the nav agent may move the transform again, the layer returns to 13 and the
    /// controller events are dropped.
    /// </summary>
    private void Cleanup()
    {
        // Cleanup
        nav.updatePosition = true;
        if(mRb != null)
        mRb.isKinematic = true;

        if(fwr != null)
        fwr.enabled = false;

        if(col != null)
        col.enabled = false;

        tr.gameObject.layer = 13;

        RemoveListener();
    }

    private void OnDestroy()
    {
        RemoveListener();
    }

    private void RemoveListener()
    {
        if(!eventsRegistered)
            return;

        eventsRegistered = false;

        if(ctrl != null)
        {
            ctrl.BecomeOobletOfTypeCallback -= BecomeOobletOfType;
            ctrl.OnRunHome -= OnRunHome;
        }
    }

    /// <summary>
    /// Called from controller
    /// </summary>
    public void GetOut(Transform oob)
    {
        // Follow babies get their controller's nav control back, while wandering ooblets keep
        // theirs disabled. Riders of any other kind are left as they are.
        if(oob.TryGetComponent(out FollowBaby f))
        {
            f.overrideTottle = false;
            f.OC().ResumeNavMeshAgentControl();
            OCshouldBeDisabled = false;

            Cleanup();
        }
        else if(oob.TryGetComponent(out OobWanderController o))
        {
            o.OC().DisableForBeingMovedInCode();   
            OCshouldBeDisabled = true;
            Cleanup();
        }
    }

    private void UpdateLights()
    {
        if(!hasLights)
            return;

        // The lights are on when the day's tick count is above 1284 or below 300, and they are
        // toggled only when that result changes.
        var time = ServiceSingleton<GameManager>.I().timeOfDayInTicks;

        bool tryEnableLights = time > 1284f || time < 300;
        if(tryEnableLights != lightsEnabled)
        {
            lightsEnabled = tryEnableLights;
            lights.SetActive(tryEnableLights);
        }
    }

    private float GetSpeedPercent(float sqrMag)
    {
        // Clamping with the value itself as the minimum only caps it, so the result is sqrMag / 6
        // with a ceiling of 1. Example: 3 gives 0.5, and 9 gives 1.
        return Mathf.Clamp(sqrMag, sqrMag, MAX_SPEED_SQR) / MAX_SPEED_SQR;
    }

    public float GetCurrentSpeedPercent()
    {       
        // Limited riders report 0. Otherwise the method uses the agent's velocity while the agent
        // moves the ooblet, and the last physics speed when it does not.
        if(limitedBehaviour)
        return 0f;

        return GetSpeedPercent(nav.enabled ? nav.velocity.sqrMagnitude : mLastVelSqrMag);
    }

    /// <summary>
    /// Samples the navmesh within 10 units of the ooblet; off the mesh it returns the target
    /// without touching nextTargetPos. With calcPath a new path replaces the stored one only when
    /// one is found, and without it the last stored path is reused. nextTargetPos becomes the first
    /// corner whose squared distance exceeds stoppingDist, or stays unchanged if none does; without
    /// a complete path it is the target itself. The return value is the final target, not the next
    /// point.
    /// </summary>
    private Vector3 CalcTargetPos(bool calcPath)
    {
        var targetPos = GetTarget();
        NavMesh.SamplePosition(tr.position, out mHit, 10f, -1);
        if(!mHit.hit)
        return targetPos;

        if(calcPath)
        {
            NavMeshPath tmpPath = new NavMeshPath();
            if(NavMesh.CalculatePath(tr.position, targetPos, -1, tmpPath))
            {
                path = tmpPath;
            }
        }

        if(path != null && path.status == NavMeshPathStatus.PathComplete)
        {
            for (int i = 0; i < path.corners.Length; i++)
            {
                if((path.corners[i] - tr.position).sqrMagnitude > settings.stoppingDist)
                {
                    nextTargetPos = path.corners[i];
                    break;
                }
            }
        }
        else
        {
            nextTargetPos = targetPos;    
        }   

        return targetPos;
    }

    // ===== FIXED UPDATE ===========

    private void FixedUpdate() 
    {
        // No driving happens during battles.
        if(ManagerSingleton<BattleHandler>.HasInstance) 
        return; 

        // A follow baby whose doFollow is off is walked by its nav agent. Its agent path is reused
        // only to aim the steering wheels, the drive wheels roll 5 degrees per step while it
        // moves, and physics driving is skipped.
        if(isFollowbaby)
        {
            var doFollow = follow.doFollow;
            if(prevDoFollow != doFollow)
            {
                prevDoFollow = doFollow;
                ChangeFollowMode(doFollow);
            }

            if(!prevDoFollow)
            {
                path = nav.path;
                CalcTargetPos(false);
                if(ctrl.CachedIsMoving)
                {
                    for (int i = 0; i < allWheels.Length; i++)
                    {
                        allWheels[i].localRotation *= Quaternion.Euler(moveDir * Vector3.right * 5f);
                    }
                }
                return;
            }
        }

        if(!configured)
        return;

        if(limitedBehaviour)
        return;        

        float deltaTime = Time.fixedDeltaTime;

        mDecisionTimer.OnTick(deltaTime);
        // Every decisionRate seconds the car replans, measures the angle to the next point, and
        // backs up instead of driving forward when that point is more than 135 degrees off its
        // heading.
        if(mDecisionTimer.IsFinished(false))
        {
            CalcTargetPos(true);

            UpdateTargets();

            // move forward or backwards to turn around?
            if(angle > 135f)
            moveDir = -1;
            else
            moveDir = 1;

            mDecisionTimer.StartTimer(settings.decisionRate);
        }

        var absForce = tr.position;

        Accelerating = false;

        // stoppingDist is compared with the squared distance, so a value of 4 stops at 2 units.
        // The force points along the flattened forward times moveDir and is withheld during a
        // spin-out.
        if((tr.position - nextTargetPos).sqrMagnitude > settings.stoppingDist)
        {
            // Gas
            lerpedMoveDir = Mathf.Lerp(lerpedMoveDir, (float)moveDir, deltaTime);
            absForce = tr.forward * moveDir;
            absForce.y = 0f;
            
            if(mSpinoutTimer.IsFinished(false))
            mRb.AddForce(absForce * settings.speed, ForceMode.Acceleration);
    
            Accelerating = true;
        }

        mLastVelSqrMag = mRb.velocity.sqrMagnitude;     

        mSpinoutTimer.OnTick(deltaTime);

        // TURNS
        if(mSpinoutTimer.IsFinished(false))
        {
            // Once the spin-out ends, the angular drag that SpinOut zeroed is restored.
            if(mRb.angularDrag != settings.angularDrag)
                mRb.angularDrag = settings.angularDrag;

            // Turning scales with speed, so a stopped car cannot turn: turnRate 6 at squared speed
            // 3 gives 3. A turn also needs a rate above 0.1 and an angle over 5 degrees.
            float turnRate = settings.turnRate * GetSpeedPercent(mLastVelSqrMag);

            if(turnRate > 0.1f && Mathf.Abs(angle) > 5f)
            {
                tr.rotation = Quaternion.Slerp(tr.rotation, tr.rotation * Quaternion.Euler(0, angle * angleDir, 0), deltaTime * turnRate);

                mRb.AddTorque(Vector3.up * angle * angleDir * turnRate, ForceMode.Acceleration);
            }
        }

        // Runs every physics step after the forces, even while stunned, to keep the ooblet on the
        // navmesh.
        UpdateNavAgent();
    }

    private void Update() 
    {
        // During battles the motor is muted and nothing else updates.
        if(ManagerSingleton<BattleHandler>.HasInstance)
        {
            motorAudioSrc.volume = 0f; //gotta get rid of the motor sound so it doesn't spam the player
            return; 
        }

        if(!configured)
        return;

        var deltaTime = Time.deltaTime;

        // Recomputed every frame for the steering wheels only; this local angle leaves the field
        // used for physics turning unchanged.
        Vector3 targetDir = nextTargetPos - tr.position;
        targetDir = targetDir.normalized;
        float angle = Mathf.Acos(Vector3.Dot(targetDir, tr.forward)) * Mathf.Rad2Deg;

        float dir = AngleDir(tr.forward, targetDir);


        // Wheel yaw is angle times side times drive direction, clamped to ±35 degrees: a target 50
        // degrees to the left while reversing gives 50 × -1 × -1 = 50, clamped to 35. Acos returns
        // NaN when rounding pushes the dot product past 1, and NaN passes through Clamp, so it is
        // reset to 0.
        for (int i = 0; i < steeringWheels.Length; i++)
        {
            Vector3 wheelRot = steeringWheels[i].localRotation.eulerAngles;
            var tmpDir = angle * dir * moveDir * (flipSteeringDirection ? -1f : 1f);
            wheelRot.y = Mathf.Clamp(tmpDir, -35f, 35f);
            if(float.IsNaN(wheelRot.y))
            {
                wheelRot.y = 0f;
            }
            steeringWheels[i].localRotation = Quaternion.Slerp(steeringWheels[i].localRotation, Quaternion.Euler(wheelRot), 5f * deltaTime);
        }

        // The drive wheels roll 30 degrees per frame while accelerating.
        if(Accelerating)
        {
            for (int i = 0; i < allWheels.Length; i++)
            {
                allWheels[i].localRotation *= Quaternion.Euler(moveDir * Vector3.right * -30f);
            }
        }    



        // Rotate the front or back to appear like theyre going up a hills
        float vertRotation = 0f;
        // Samples the navmesh ahead along the flattened forward and measures the slope to that
        // point: level ground gives 0 degrees, and ground rising ahead gives a negative value.
        // Half of that, signed by moveDir, pitches the car.
        if(Accelerating)
        {
            var projectedPos = tr.forward * moveDir;
            projectedPos.y = 0f;
            NavMesh.SamplePosition(tr.position + projectedPos, out mHit, 10, -1);
            if(mHit.hit)
            {
                vertRotation = Mathf.Acos(Vector3.Dot((mHit.position - tr.position).normalized, Vector3.up)) * Mathf.Rad2Deg - 90f;
            }
        }
        transform.localRotation = Quaternion.Euler(moveDir * vertRotation/2, 0, 0);

        if(limitedBehaviour)
        return;

        // If the controller is found enabled while it should be off, it is disabled again and the
        // physics setup is reapplied.
        if(OCshouldBeDisabled != !ctrl.enabled && OCshouldBeDisabled)
        {
            ctrl.DisableForBeingMovedInCode();
            OCshouldBeDisabled = true;
            Configure(tr);
        }

        UpdateLights();

        if(debugTargets)
        {
            debugTarget.parent = null;
            debugTarget.position = GetTarget();

            debugTargetMove.parent = null;
            debugTargetMove.position = nextTargetPos;
        }

        // Motor volume follows speed and is silent when the car is stopped.
        var vel = mRb.velocity.sqrMagnitude;
        var speedPercent = GetSpeedPercent(vel);
        motorAudioSrc.pitch = pitchOffset + Mathf.Lerp(motorSound.chain[0].pitchMin, motorSound.chain[0].pitchMin, speedPercent);
        motorAudioSrc.volume = Mathf.Lerp(0, motorSound.chain[0].volume, speedPercent);

        // Riders other than the player's own honk, with a limit of 2 toots, when within 3 units of
        // the player, then wait 10 seconds before doing so again.
        if(!isPlayerOoblet)
        {
            playerHonk.OnTick();
            if(playerHonk.IsFinished(false))
            {
                if(Player.HasInstance)
                {
                    if((transform.position - Player.instance.transform.position).sqrMagnitude < 9f)
                    {
                        Honk(2);
                        playerHonk.StartTimer(10f);
                    }
                }
            }
        }
    }

    private Timer playerHonk = new Timer();

    private void LateUpdate()
    {
        if(ManagerSingleton<BattleHandler>.HasInstance)
            return; 

        // Without a configured rider, the car is placed 1.3 times the ooblet's scale along world z
        // and -0.2 along world x from the ooblet.
        if(!configured) 
        {
            transform.position = tr.position + Vector3.forward * 1.3f * tr.localScale.x + Vector3.right * -0.2f;
            // ooblet is missing
            return;
        }

        UpdateRiderTransform();
    }

    private void UpdateNavAgent()
    {
        // Make sure nav agent is close 
        var t = Time.time;
        // Snaps the ooblet's height to the navmesh within 15 units. If the sample differs in both
        // x and z, the ooblet has left the mesh: it is put back on the sampled point and, above
        // squared speed 2, spun out, given the crash sound, stopped dead and given a chance to
        // honk through PercentBasedChance.
        NavMesh.SamplePosition(tr.position, out mHit, 15f, -1);
        Vector3 newPos = tr.position;
        if(mHit.hit)
        {
            newPos.y = mHit.position.y;
        }

        if(mLastVelSqrMag > 0.2f)
        {
            lastMovedTime = t;
        }

        if(mHit.hit && newPos.x != mHit.position.x && newPos.z != mHit.position.z)
        {
            newPos.x = mHit.position.x;
            newPos.z = mHit.position.z;
            if(mLastVelSqrMag > 2f)
            {
                SpinOut(spinoutForce);
                CollisionSound();
                if(HelperMonkey.PercentBasedChance(1f, 100f))
                {
                    Honk();
                }
                mRb.velocity = Vector3.zero;
                mLastVelSqrMag = 0f;
            }
        }

        tr.position = newPos;
    }

    private void UpdateRiderTransform()
    {
        // Long-leg and quadstack rigs get extra seat offsets rotated into the seat hook's frame.
        // middle is the root's offset from the leg average, so adding it to the hook puts the
        // legs' center on the hook. Example: legs averaging 0.3 below the root place the root 0.3
        // above the hook.
        Vector3 seatingPos = Vector3.zero;
        if(stats.GetRigType() == OobletSpeciesData.RigType.longLeg)
        {
            seatingPos = (seatHook.transform.rotation) * (new Vector3(0,0.09f,0.09f) + longLegsOffset);
        }
        else if(stats.GetRigType() == OobletSpeciesData.RigType.quadStack)
        {
            seatingPos = (seatHook.transform.rotation) * (new Vector3(0, 0.3f, -0.06f) + quadstackOffset);
        }

        Vector3 middle = Vector3.zero;
        // find the middle of the legs
        if(legs.Length > 0)
        {
            for (int i = 0; i < legs.Length; i++)
            {
                middle += legs[i].position;
            }
            middle = oobRoot.position - middle/legs.Length;
        }
        // move the ooblet with the mount
        oobRoot.position = seatHook.position + middle + seatingPos;
        oobRoot.rotation = seatHook.rotation;
    }

    private void UpdateTargets()
    {
        // Sets the physics steering angle and side; it is called only at decision time, so turning
        // keeps using these values until the next decision.
        Vector3 targetDir = nextTargetPos - tr.position;
        targetDir = targetDir.normalized;
        var dyn = Vector3.Dot(targetDir, tr.forward);
        angle = Mathf.Acos(dyn) * Mathf.Rad2Deg;

        angleDir = AngleDir(tr.forward, targetDir);
    }

    private void SpinOut(float force, float stunnedTime = 0.5f)
    {
        // Zeroes angular drag so the spin carries on, then adds a torque between force and 1.2 ×
        // force, scaled by speed percent: 250 at squared speed 3 gives 125 to 150. Drive and
        // steering stay off for stunnedTime times stunnedTimeFactor.
        mRb.angularDrag = 0f;
        var dir = UnityEngine.Random.Range(0,2) * 2 - 1;

        force = dir * UnityEngine.Random.Range(force, (force + force/5f)) * GetSpeedPercent(mRb.velocity.sqrMagnitude);

        mRb.AddTorque(Vector3.up * dir * force, ForceMode.VelocityChange);
        mSpinoutTimer.StartTimer(stunnedTime * settings.stunnedTimeFactor);
    }

    float AngleDir(Vector3 fwd, Vector3 targetDir)
    {
        // Returns +1 when targetDir lies to the right of fwd in Unity's left-handed, Y-up space,
        // -1 when it lies to the left, and 0 when it is straight ahead or behind.
        float dir = Vector3.Dot(Vector3.Cross(fwd, targetDir), Vector3.up);
        if(dir > 0f)
        {
            return 1f;
        }
        else if (dir < 0f)
        {
            return -1f;
        }
        else
        {
            return 0f;
        }
    }

    void ICollisionReciever.OnICollisionEnter(Collision collision)
    {
        // Ignores hits within one second of the last accepted one. Otherwise the car spins out
        // briefly, plays the crash sound, honks with a limit of 4 and is pushed away from the
        // other object.
        var time = Time.realtimeSinceStartup;
        if(time - mColTime < 1f)
        return;
        
        mColTime = time;        
        SpinOut(spinoutForce, 0.3f);
        CollisionSound();
        Honk(4);

        var fwd = (collision.gameObject.transform.position - this.transform.position).normalized;
        mRb.AddForce(-fwd * collisionForce, ForceMode.Impulse);
    }

    void ICollisionReciever.OnICollisionStay(Collision collision)
    {
    }

    void ICollisionReciever.OnICollisionExit(Collision collision)
    {
    }

    private void CollisionSound()
    {
        var time = Time.realtimeSinceStartup;
        // The crash sound plays at most every 0.2 seconds, and only when the squared speed in the
        // last step was above 1.
        if(time - lastImpactTime > 0.2f && mLastVelSqrMag > 1f)
        {
            lastImpactTime = time;

            ServiceSingleton<AudioManager>.I().PlaySequence3D(collisionSound, transform.position);
        }
    }

    public void Honk(int maxHonks = 1)
    {
        // Calls during the cooldown are dropped.
        if(!hornTimer.IsFinished(true))
            return;

        hornTimer.StartTimer(hornCooldown);

        StartCoroutine(_HornSound(maxHonks));
    }

    private Timer hornTimer = new Timer();

    private WaitForSeconds lightFlashTimer = new WaitForSeconds(.1f);
    /// <summary>
    /// After a random delay of up to 0.3 s, toots a count from Random.Range(1, min(maxHonks + 1,
    /// hornMaxHorns)), whose upper bound is exclusive: Honk(4) with hornMaxHorns 4 gives 1 to 3.
    /// Each toot raises OnHorn, plays the sound and bounces the car, and the lights flash twice per
    /// toot.
    /// </summary>
    private IEnumerator _HornSound(int maxHonks)
    {
        yield return new WaitForSeconds(UnityEngine.Random.Range(0, .3f));
        int amt = UnityEngine.Random.Range(1, Mathf.Min(maxHonks+1, hornMaxHorns));

        StartCoroutine(FlashLights(amt * 2));
        
        for (int i = 0; i < amt; i++)
        {
            OnHorn?.Invoke();
            ServiceSingleton<AudioManager>.I().PlaySequence3D(this.collisionWithOtherCarSound, transform.position);
            Bounce(5);
            yield return new WaitForSeconds(collisionWithOtherCarSound.timeBetweenLoops);
        }
    }
    
    /// <summary>
    /// Each flash shows the opposite of the current light state for 0.1 s, then restores it.
    /// </summary>
    private IEnumerator FlashLights(int flashAmt)
    {
        if(hasLights)
        {
            for (int i = 0; i < flashAmt; i++)
            {
                lights.SetActive(!lightsEnabled);
                yield return lightFlashTimer;
                lights.SetActive(lightsEnabled);
                yield return lightFlashTimer;
            }
        }
    }

    private Animation bouncer;
    /// <summary>
    /// The bouncer animation is created on first use and reused after that.
    /// </summary>
    private void Bounce(int clip = 5)
    {
        if(bouncer == null)
        {
            bouncer = Instantiate(OobletLibrary.Get().rootBouncer).GetComponent<Animation>();
        }

        HelperMonkey.I().Bounce(OobletLibrary.Get().clips[clip], bouncer, transform);
    }
}
