/*
 * Makes an ooblet trail a followee, either an NPC or another target, using its NavMeshAgent. Init
 * asks the followee for a target via FetchTarget and remembers the followee when it is exactly an
 * NPCController. It then applies the agent settings. Each frame, Update ticks navHelper and flips
 * wanderMode from whether the NPC is moving. It then either wanders around the NPC or steers
 * toward followTarget. Steering sets the agent's velocity directly while navHelper reports
 * NotBlocked, and otherwise falls back to SetDestination. The wanderMode flag decides which
 * NumberLibrary property set the agent carries.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class FollowBaby : OobletBehaviour, IFollower
{
  /// <summary>
  /// Read every following frame by TottleOverThere and ReallyFarAway, so it must be set before
  /// doFollow is on without an NPC followee.
  /// </summary>
  public Transform followTarget;
  /// <summary>
  /// Spreads several babies beside an NPC in PosNextToNPC: index 0 sits 0.8 to the right, index 2
  /// sits 1.8, and the default -1 sits 0.3.
  /// </summary>
  public int myIndex = -1;
  public bool doFollow;
  /// <summary>
  /// Only FollowingAnNPC changes this, so wandering happens only with an NPC followee.
  /// </summary>
  private bool wanderMode;
  /// <summary>
  /// Lets Update set the agent's avoidance level once instead of every frame.
  /// </summary>
  private bool prioritySet;
  /// <summary>
  /// When true, TottleOverThere returns at once and the agent is not steered toward followTarget.
  /// </summary>
  public bool overrideTottle;
  private Transform[] radii;

  private NavAgentHelper navHelper = new NavAgentHelper();

  public NavAgentHelper NavHelper => navHelper;
  public int i_myIndex { set => myIndex = value; }
  public Transform i_followTarget { get => followTarget; set => followTarget = value; }

  public void Init(bool follow, IFollowee followee)
  {
    navHelper.Init(0.5f);

    SetPropsOfNavMeshAgent();

    followee.FetchTarget(this);
    // The exact type comparison means a subclass of NPCController is not recorded as an NPC
    // followee.
    if (followee.GetType() == typeof(NPCController)) followeeNPC = followee as NPCController;
    doFollow = follow;
    // ResetPath is only valid for an agent placed on a NavMesh, hence the guard.
    if (OC().NavAgent().isOnNavMesh) OC().NavAgent().ResetPath();

    SetPropsOfNavMeshAgent();
  }

  private void Start()
  {
    OC().GetAnimator();

    if (!OC().idleIsOverriden)
      OC().OverrideIdle(OobletLibrary.Get().standardIdles[0], 1f);
  }

  /// <summary>
  /// Called again on every wanderMode flip so the agent's settings match the current mode.
  /// </summary>
  public void SetPropsOfNavMeshAgent()
  {
    if (!wanderMode)
    {
      NumberLibrary.Get().navAgentProps_followBabyFollow.Apply(OC().NavAgent());
    }
    else
    {
      NumberLibrary.Get().navAgentProps_followBabyPlay.Apply(OC().NavAgent());
    }
  }

  public static void Static_DebugGUI()
  {
    FollowBaby[] ts = FindObjectsOfType<FollowBaby>();
    bool hasAny = ts != null && ts.Length > 0;

    if (!hasAny)
    {
      GUILayout.Box("no instance of this class exists yet");
    }
    else
    {
      for (int i = 0; i < ts.Length; i++)
      {
        ts[i].Instance_DebugGUI();
      }
    }

  }

  public void Instance_DebugGUI()
  {
    GUILayout.BeginHorizontal();
    GUILayout.Box(OC().stats.NickName);
    if (GUILayout.Button("run home"))
    {
      ManagerSingleton<OobletManager>.I().OobletGoToHomeLocation(OC().stats, OobletStats.Status.atHome);
    }
    if (GUILayout.Button("test earn"))
    {
      ManagerSingleton<UIManager>.I().GetPanel<UI_OobletEarnXP>(null).EarnXP(Stats(), 200);
    }
    GUILayout.Button("test level up");

    if (GUILayout.Button("delete ooblet"))
    {
      OobletStats ooblet = OC().stats;
      ManagerSingleton<OobletManager>.I().OobletGoToHomeLocation(ooblet, OobletStats.Status.atHome);
      ManagerSingleton<OobletManager>.I().playerOoblets.Remove(ManagerSingleton<OobletManager>.I().GetPlayerOobletByStats(ooblet));
    }

    for (int i = 0; i < OobletLibrary.Get().clips.Length; i++)
    {
      if (GUILayout.Button("bounce " + i))
      {
        OC().Bounce(OobletLibrary.Get().clips[i]);
      }
    }

    GUILayout.EndHorizontal();
  }

  /// <summary>
  /// Rebinds the target and teleports to the followee's transform, which requires the followee to
  /// be a MonoBehaviour. A dead baby runs home unless it belongs to the player.
  /// </summary>
  public void ReturnedFromBattle(IFollowee belongedTo)
  {
    belongedTo.FetchTarget(this);

    MonoBehaviour mB = belongedTo as MonoBehaviour;
    OC().Teleport(mB.transform);

    // then check if it died
    if (Stats().dead && belongedTo != Player.instance)
    {
      OC().RunHome();
    }
    else
    {
      SetPropsOfNavMeshAgent();
      doFollow = true;
    }
  }

  NPCController followeeNPC;
  /// <summary>
  /// wanderMode ends up as the opposite of the NPC's moving flag; agent properties are reapplied
  /// only when that value actually changes.
  /// </summary>
  private void FollowingAnNPC()
  {
    if (followeeNPC == null) return;

    bool moving = followeeNPC.Moving_ForFollowBaby();
    if (moving)
    {
      if (wanderMode == true)
      {
        wanderMode = !wanderMode;
        SetPropsOfNavMeshAgent();
      }
    }
    else
    {
      if (wanderMode == false)
      {
        wanderMode = !wanderMode;
        SetPropsOfNavMeshAgent();
      }
    }
  }

  private void Update()
  {
    if (navHelper != null) navHelper.OnUpdate();

    // Runs before the runningHome exit so the mode keeps tracking the NPC even while running home.
    FollowingAnNPC();

    if (OC().runningHome) return;

    if (!prioritySet)
    {
      DataLibrary.SetAgentAvoidance(OC().NavAgent(), DataLibrary.AvoidanceLevel.ooblet, false);
      prioritySet = true;
    }

    NavMeshAgent nav = GetComponent<NavMeshAgent>();
    if (!nav.enabled) return;

    if (wanderMode)
    {
      FollowBabyWanderMode();
      return;
    }
    else
    {
      // Puts the ticker far in the past so the first wander-mode frame picks an action
      // immediately; the wander target object is discarded.
      wanderTicker = -9999;
      if (wanderTarget != null)
      {
        Destroy(wanderTarget.gameObject);
        wanderTarget = null;
      }
    }

    if (!doFollow) return;

    TottleOverThere(followTarget);
  }
  float wanderTicker;
  Transform wanderTarget;
  /// <summary>
  /// The ticker advances only when the agent is nearly still (speed 0.2 or less). When it does, the
  /// code either picks a new target and waits 4 to 10 seconds, or plays an animation and waits 4
  /// seconds. While the agent is moving, the check repeats every frame.
  /// </summary>
  private void FollowBabyWanderMode()
  {
    if (Time.time > wanderTicker)
    {
      if (OC().NavAgent().velocity.magnitude <= 0.2f)
      {
        if (HelperMonkey.PercentBasedChance(50f, 100f))
        {
          wanderTicker = Time.time + UnityEngine.Random.Range(4f, 10f);
          wanderTarget = WanderTarget();
        }
        else
        {
          wanderTicker = Time.time + 4f;
          PlayAnAnimation();
        }

      }
    }
    if (wanderTarget != null)
    {
      TottleOverThere_Play(wanderTarget);
      NavMeshAgent agent = OC().NavAgent();
      if (agent.isOnNavMesh && agent.remainingDistance <= agent.stoppingDistance)
      {
        // With a factor of deltaTime times 20, a 60 fps frame moves about a third of the remaining
        // turn toward the target's facing.
        transform.rotation = Quaternion.Slerp(transform.rotation, wanderTarget.rotation, Time.deltaTime * 20f);
      }
    }
  }

  private void PlayAnAnimation()
  {
    if (OC().finalVelocityFromNavAgent > 0.5f) return;

    OC().OverrideAnimation(OobletLibrary.Get().GetRandomClip(OC().RigType()), "Stubby_spin");
    OC().PlayOnceInitialized(1f);
  }

  /// <summary>
  /// Keeps direction but caps length at max and zeroes anything shorter than min: with max 3 and
  /// min 1, a length of 5 becomes 3 and a length of 0.5 becomes zero.
  /// </summary>
  private Vector3 MaxClampMinSnapMagnitude(Vector3 src, float max, float min)
  {
    Vector3 dir = src.normalized;
    float mag = Mathf.Clamp(src.magnitude, 0, max);

    if (mag < min) mag = 0;

    return dir * mag;
  }

  private void TottleOverThere_Play(Transform target)
  {
    NavMeshAgent agent = OC().NavAgent();
    if (!agent.isOnNavMesh) return;

    Vector3 src = transform.position;
    Vector3 dest = target.position;

    // The block check only runs while the status is Unknown; the helper decides when that status
    // is reset.
    if (navHelper.NavStatus == NavAgentHelper.NavmeshStatus.Unknown)
      navHelper.CheckBlocked(dest, src);

    if (navHelper.NavStatus == NavAgentHelper.NavmeshStatus.NotBlocked)
    {
      agent.ResetPath();
      Vector3 d = dest - src;

      // Scaling by 10 makes small gaps give usable speed: a 0.05 offset becomes 0.5 before the
      // clamp to 1.
      d *= 10;

      d = HelperMonkey.ClampMagnitude(d, 1f);

      agent.velocity = d;
    }
    else
    {
      agent.SetDestination(dest);
    }
  }

  private void TottleOverThere(Transform target)
  {
    if (overrideTottle) return;
    NavMeshAgent agent = OC().NavAgent();
    if (!agent.isOnNavMesh) return;

    Vector3 src = transform.position;
    Vector3 dest = target.position;

    if (navHelper.NavStatus == NavAgentHelper.NavmeshStatus.Unknown)
      navHelper.CheckBlocked(dest, src);

    // The speed depends on distance: 6.5 near, 10 when the squared distance is over 30, and 20
    // when it is over 60.
    float speed = GetSpeed();
    if (navHelper.NavStatus == NavAgentHelper.NavmeshStatus.NotBlocked)
    {
      agent.ResetPath();
      Vector3 d = dest - src;

      // Multiplying the offset by speed and clamping to speed gives full speed beyond one unit and
      // slows down proportionally inside it.
      d *= speed;

      d = HelperMonkey.ClampMagnitude(d, speed);

      agent.velocity = d;
    }
    else
    {
      agent.speed = speed;
      agent.SetDestination(dest);
    }
  }
  private float GetSpeed()
  {
    switch (ReallyFarAway())
    {
      case 0:
        return 10f;
      case 1:
        return 20f;
    }
    return 6.5f;
  }
  private int ReallyFarAway()
  {
    // Squared distances: 60 is about 7.75 units and 30 about 5.48. An NPC followee always yields
    // -1, so it is followed at 6.5.
    if (followeeNPC != null) return -1;

    float dist = (followTarget.position - transform.position).sqrMagnitude;

    if (dist > 60f) return 1;
    if (dist > 30f) return 0;
    return -1;
  }

  /// <summary>
  /// Reuses one scene GameObject as the target and copies the NPC's facing so the arrival turn in
  /// FollowBabyWanderMode matches it.
  /// </summary>
  private Transform WanderTarget()
  {
    if (wanderTarget == null) wanderTarget = new GameObject("oobletWanderTarget").transform;
    wanderTarget.position = RandomPositionInRadii();
    if (followeeNPC != null) wanderTarget.rotation = followeeNPC.transform.rotation;
    return wanderTarget;
  }

  private Vector3 RandomPositionInRadii()
  {
    if (followeeNPC != null) return PosNextToNPC(followeeNPC);
    return transform.position;
  }

  public Vector3 PosNextToNPC(NPCController npc)
  {
    // The offset uses world right and forward axes rather than the NPC's own, with a random
    // forward jitter between -1 and 1.
    Vector3 diff = (Vector3.right * (.8f + (myIndex * .5f))) + (Vector3.forward * UnityEngine.Random.Range(-1f, 1f));
    return npc.transform.position + diff;
  }

  private float DistanceToTarget()
  {
    return (transform.position - followTarget.position).sqrMagnitude;
  }


  private Vector3 GetPositionNearFollowTarget()
  {
    return followTarget.position;

  }
}
