/*
 * Drives one ooblet's visuals, movement and role switching from its OobletStats. A lazily cached
 * NavMeshAgent does the moving. Each LateUpdate samples the agent's speed into
 * finalVelocityFromNavAgent, and the next Update's AnimatorBehaviour turns that into the
 * animator's speed and "moving" flag. Clip swaps go through one AnimatorOverrideController per
 * instance, built on first use. Role changes swap which OobletBehaviour component is attached.
 * Most members read stats, so m_stats must be set, serialized or through Init, before they run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Action = System.Action;
using UnityEngine.AI;
using NavMeshAgent = UnityEngine.AI.NavMeshAgent;
using UnityEngine;
using UnityEngine.Events;
using static FaceAnimator;
using Prime31.ZestKit;
using static OobletSpeciesData;
using static BattleHandler;
using static UnityEngine.UI.GridLayoutGroup;

public class OobletController : MonoBehaviour
{
	[SerializeField] public OobletStats m_stats = default;
	/// <summary>
	/// When patoot is set, the getter logs an error and returns a newly created OobletStats on
	/// every call, so nothing written to that result is kept. Otherwise it returns m_stats.
	/// </summary>
	public OobletStats stats { get
		{
			if (patoot)
			{
				Debug.LogError("why?");
				return ScriptableObject.CreateInstance<OobletStats>();
			}
			return _ = m_stats;
		}
		set
		{
			m_stats = value;
		}
	}

	public MeshFilter faceMesh;
	public MeshFilter leftEyeMesh;
	public MeshFilter rightEyeMesh;

	/// <summary>
	/// RunHome sets this off the farm and CancelRunHome clears it. DestroyMobletRoutine reads it to
	/// decide whether to poof the ooblet.
	/// </summary>
	public bool runningHome; //might not be reliable.

	/// <summary>
	/// Records whether TryGetComponent found an agent. While it is false, NavAgent searches again
	/// on every call.
	/// </summary>
	bool hasNavMeshAgent;
	NavMeshAgent navMeshAgent;
	[System.NonSerialized]
	public Animator animator;

	public bool patoot = false;

	/// <summary>
	/// Filled in Start, so it is still null for any teleport made before Start.
	/// </summary>
	TrailRenderer[] gleamyTrails;
	CameraDistanceCulling distanceCulling;
	Animation bouncer;

	public bool testMe;
	public bool dodebug;

	FaceAnimator faceAnimator;

	bool walkIsOverriden;

	/// <summary>
	/// Created on the first OverrideAnimation call and installed on the animator. Every later
	/// override edits this same controller.
	/// </summary>
	AnimatorOverrideController overrideController;

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor. Each child path must
    /// exist, because a failed Find returns null and the .gameObject access then throws.
    /// </summary>
    private void Reset()
    {
		faceMesh = transform.Find("root/faces/mouth").gameObject.GetComponent<MeshFilter>();
		leftEyeMesh = transform.Find("root/faces/leftEye").gameObject.GetComponent<MeshFilter>();
		rightEyeMesh = transform.Find("root/faces/rightEye").gameObject.GetComponent<MeshFilter>();
	}

    /// <summary>
    /// Takes the happy clip for this rig and puts it in the "Stubby_spin" slot, which
    /// OverrideAnimation remaps for longLeg and quadStack rigs. The "attack" trigger then fires
    /// once the animator is initialized.
    /// </summary>
    public void PlayHappy()
	{
		AnimationClip clip = OobletLibrary.Get().soHappy.Get(RigType(), OobletSpecies.none);

		//is probably the standard pose for "stubby" ooblets. No need to 
		OverrideAnimation(clip, "Stubby_spin");
		PlayOnceInitialized();
	}

	public void PlayStarjump()
	{
		AnimationClip clip = OobletLibrary.Get().starjump.Get(RigType(), OobletSpecies.none);

		//is probably the standard pose for "stubby" ooblets. No need to 
		OverrideAnimation(clip, "Stubby_spin");
		PlayOnceInitialized();
	}

	/// <summary>
	/// Follows the same slot-and-trigger path as PlayHappy, using the petting group looked up by
	/// rig alone.
	/// </summary>
	public void PlayPetting()
	{
		AnimationClip clip = OobletLibrary.Get().petting.Get(RigType());

		//is probably the standard pose for "stubby" ooblets. No need to 
		OverrideAnimation(clip, "Stubby_spin");
		PlayOnceInitialized();
	}

    
    public OobletSpeciesData.RigType RigType()
	{
		// With patoot set, the rig is fixed to stubbyBoy and stats.oobletType is never read.
		if (patoot)
        {
			return OobletSpeciesData.RigType.stubbyBoy;
        }
		return stats.oobletType.rigType;
	}

	public void Lovehearts()
	{
		// Spawns one copy of each friendship particle prefab at the center point. FindCenter may
		// create that point on first use.
		foreach (var heart in GraphicsLibrary.Get().friendshipParticles) { Instantiate(heart, FindCenter().position, Quaternion.identity); }
	}

    public void GenericEffect()
    {
		BattleVisualsHelper.PerformMoveTester(GraphicsLibrary.Get().bloopBloopParticles, GraphicsLibrary.Get().bloopBloopAnim, this);
	}

	public void PotionEffect()
	{
		BattleVisualsHelper.PerformMoveTester(GraphicsLibrary.Get().potionParticles, GraphicsLibrary.Get().potionAnim, this);
	}

	public void SetPropsofNavAgentToDefault()
    {
		// Rarity cast to int indexes variations, so each rarity needs a matching variation.
		// Copying the prefab agent's values undoes the SetTo*Speed methods and the battle
		// properties.
		var prefab = stats.oobletType.variations[(int)stats.rarity].Prefab();
		var nav = prefab.GetComponent<NavMeshAgent>();
        {
			NavAgent().acceleration = nav.acceleration;
			NavAgent().speed = nav.speed;
			NavAgent().angularSpeed = nav.angularSpeed;
			NavAgent().autoBraking = nav.autoBraking;
			NavAgent().stoppingDistance = nav.stoppingDistance;
		}
    }

	private void Awake()
	{
		// Reuses a culling component on this object or a parent. If none exists, it adds one with
		// an enable distance of 60 on console builds and 100 elsewhere. Update reads IsCulled
		// outside battle, so a culling component must exist.
		distanceCulling = GetComponentInParent<CameraDistanceCulling>();
		if (distanceCulling == null) {
			distanceCulling = gameObject.AddComponent<CameraDistanceCulling>();
			if (BuildProperties.console)
				distanceCulling.distanceToEnable = 60;
            else
                distanceCulling.distanceToEnable = 100;
        }
		GetAnimator();
    }

    private void Start()
    {
		NavAgent().enabled = true; // ensure the nav agent is placed on the navmesh, which is done on start

		GetAnimator();//do it again late in case they voer or something,
		// The default idle is installed only if no idle was overridden before Start, so an earlier
		// OverrideIdle call is kept.
		if (!idleIsOverriden)
			OverrideIdle(OobletLibrary.Get().standardIdles[0]);

		AnimateFace(GetAppropriateFace());

		gleamyTrails = GetComponentsInChildren<TrailRenderer>();
	}
    /// <summary>
    /// Applies one property block with emission 0.8 to every child renderer. SetPropertyBlock
    /// replaces any block a renderer already had.
    /// </summary>
    public void RefreshEmissiveShader()
	{
		var bright = 0.8f;
		var colour = stats.oobletType.species;
		var propBlock = new MaterialPropertyBlock();
		propBlock.SetFloat(LightingSystem._EMISSION_VALUE, bright);


		var renderers = GetComponentsInChildren<Renderer>();
		foreach (var r in renderers)
		{
			r.SetPropertyBlock(propBlock);
		}
	}

	public void GetAnimator()
	{
		// The search runs only while animator is null; once found, the reference is kept.
		if (animator != null) return;
		animator = GetComponentInChildren<Animator>();
	}

    /// <summary>
    /// Requires a NavMeshAgent on this object, because the radius of 0.3 and the avoidance level
    /// are written to it straight after stats is assigned.
    /// </summary>
    public void Init(OobletStats s)
	{
        stats = s;
		NavAgent().radius = 0.3f;
		DataLibrary.SetAgentAvoidance(NavAgent(), DataLibrary.AvoidanceLevel.ooblet, true);
		RefreshEmissiveShader();
	}

	public void Bounce(AnimationClip clip)
	{
		// The bouncer is a separate instantiated rootBouncer whose Animation only supplies a scale
		// curve. It is made once per controller and reused.
		if (bouncer == null)
			bouncer = Instantiate(OobletLibrary.Get().rootBouncer).GetComponent<Animation>();
		
		// A bounce requested while one is playing is dropped, not queued.
		if (bouncer.isPlaying)
			return;

		bouncer.clip = clip; //bouncer now OWNS this clip, which is a shame but I am leaving it like this for now.
		StartCoroutine(BounceRoutine());
	}

	public void Bounce(int index)
	{
		// An index of -1 means no bounce. Any other index goes straight into OobletLibrary's clips
		// list.
		if (index == -1) return;
		var clip = OobletLibrary.Get().clips[index];
		Bounce(clip);
	}

	static public void Static_DebugGUI()
    {
		// Searches the scene for every instance on each call, then draws each one's own debug
		// rows.
		var instances = FindObjectsOfType<OobletController>();
		if (instances == null || instances.Length == 0)
        {
			GUILayout.Box("no instance of this class exists yet");
			return;
		}
		foreach (OobletController o in instances)
			o.Instance_DebugGUI();
    }

	public void Instance_DebugGUI()
	{
		// Only instances with testMe set draw controls. The last button sends the ooblet to a new
		// transform one unit in front of the player, facing the player's way.
		if (!testMe)
			return;
		GUILayout.BeginHorizontal();

		if (GUILayout.Button("test center"))
        {
			HelperMonkey.DrawSphere(FindCenter().transform.position, Color.black, 0.1f, 0.5f);
        }
		if (GUILayout.Button("test top"))
		{
			HelperMonkey.DrawSphere(FindTop().transform.position, Color.black, 0.1f, 0.5f);
		}
		GUILayout.EndHorizontal();

		if (testMe && GUILayout.Button("testMe"))
		{
			var newTran = new GameObject().transform;
			newTran.transform.position = Player.instance.transform.position + Player.instance.transform.forward;
			newTran.transform.rotation = Player.instance.transform.rotation;
			GoHere(newTran);
		}
    }

	/// <summary>
	/// Each frame the bouncer's animated local scale is multiplied by the level scale. For example,
	/// a bouncer scale of (1.2, 0.8, 1.2) at level scale 1.5 gives (1.8, 1.2, 1.8). When the clip
	/// ends, a uniform level scale is restored.
	/// </summary>
	IEnumerator BounceRoutine()
	{
		bouncer.Play();
		var toWorld = new Vector3(0, 0, 0);

		var normalScale = stats.oobletType.GetLevelScale(stats);


		while (bouncer.isPlaying)
		{
			toWorld = bouncer.transform.localScale * normalScale;
			transform.localScale = toWorld;
			yield return null;
		}

		transform.localScale = Vector3.one * normalScale; 
	}

    /// <summary>
    /// Lazily creates "generatedCenter" under "root" at half the unscaled height, so a height of 2
    /// gives a local y of 1. Later calls find it by path and reuse it. Root's scale applies on top
    /// of this.
    /// </summary>
    public Transform FindCenter()
    {
		var trans = transform.Find("root/generatedCenter");
		if (trans != null) { return trans; }
        trans = new GameObject("generatedCenter").transform;
		trans.parent = transform.Find("root");
		trans.localPosition = Vector3.up * stats.oobletType.variations[(int)stats.rarity].unscaledHeight / 2;
		return trans;


    }

    /// <summary>
    /// Works the same way as FindCenter but places "generatedTop" at the full unscaled height.
    /// </summary>
    public Transform FindTop()
    {
        var trans = transform.Find("root/generatedTop");
        if (trans != null) { return trans; }
        trans = new GameObject("generatedTop").transform;
        trans.parent = transform.Find("root");
        trans.localPosition = Vector3.up * stats.oobletType.variations[(int)stats.rarity].unscaledHeight;
        return trans;
    }

    public float GetHeight()
    {
		// World height is the unscaled height times the level scale, so 2 × 1.5 gives 3.
		return stats.oobletType.variations[(int)stats.rarity].unscaledHeight * stats.oobletType.GetLevelScale(stats);
    }

    public void SetHeightOffset(float f)
    {
		// Looks the agent up directly without setting hasNavMeshAgent, and does nothing when no
		// agent exists.
		if (navMeshAgent == null)
			navMeshAgent = GetComponent<NavMeshAgent>();
		if (navMeshAgent != null)
			navMeshAgent.baseOffset = f;
    }

	/// <summary>
	/// GoHere(Vector3) sets this; ReachedTarget reads it to allow a one-second grace period before
	/// a stall counts.
	/// </summary>
	float timePathBegan;
	public NavMeshAgent NavAgent()
	{
		if (testMe)
			Debug.Log("who is tryin to access this");

		if (!hasNavMeshAgent)
			hasNavMeshAgent = TryGetComponent<NavMeshAgent>(out navMeshAgent);
		return navMeshAgent;
    }

	/// <summary>
	/// Turns off both the agent and this component, so Update and LateUpdate stop driving the
	/// animator. The NavAgent() call only fills navMeshAgent so the next line can use it.
	/// </summary>
	public void DisableForBeingMovedInCode()
    {
		animator.SetBool("moving", false);
        NavAgent();
		navMeshAgent.enabled = false;
		enabled = false;

		animator.SetBool("moving", false);
    }
    public void ResumeNavMeshAgentControl()
	{
		// Relies on navMeshAgent having been cached by an earlier NavAgent call.
		navMeshAgent.enabled = true;
		enabled = true;
		// Resyncs the cache with the animator's real flag so AnimatorBehaviour's change check
		// starts from the true state.
		cachedIsMoving =animator.GetBool("moving");

	}

	/// <summary>
	/// Gives a loose answer: true when the agent has nearly stopped more than a second after
	/// GoHere, when the path is invalid or partial, or when it is inside stopping distance. For
	/// example, speed 0.05 at 1.5 s returns true even far from the target. The stall check comes
	/// before pathPending, so a path still pending after a second also counts as reached.
	/// </summary>
	public bool ReachedTarget()
    {
		NavMeshAgent agent = NavAgent();
		if (agent.velocity.magnitude < 0.1f && Time.time - timePathBegan > 1)
        {
			DoDebug("a");
			return true; //it misbehaves sometimes
        }
		if (agent.pathPending)
		{
			return false; // We are still trying to figure out a path and start moving.
		}

		if (agent.pathStatus == NavMeshPathStatus.PathInvalid || agent.pathStatus == NavMeshPathStatus.PathPartial)
		{
			DoDebug("b");
			return true;
		}

		if (agent.remainingDistance != Mathf.Infinity && agent.pathStatus == NavMeshPathStatus.PathComplete &&
		   agent.remainingDistance < agent.stoppingDistance)
		{
			DoDebug("c");
			return true;
		}

		return false;
	}

    public bool ReachedTarget_Strict()
    {
        NavMeshAgent agent = NavAgent();


		// Off the navmesh no path can progress, so true lets a polling caller stop waiting.
		if (!agent.isOnNavMesh)
        {
			return true;
        }

        if (agent.pathPending)
        {
			return false; // We are still trying to figure out a path and start moving.
        }

		// Only a complete path with a finite remaining distance under stoppingDistance counts.
		// Stalls and partial paths stay false.
		if (agent.remainingDistance == Mathf.Infinity || agent.pathStatus != NavMeshPathStatus.PathComplete ||
		   !(agent.remainingDistance < agent.stoppingDistance))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// The letters logged from ReachedTarget show which of its branches returned true.
	/// </summary>
	void DoDebug(string msg)
    {
		if (!dodebug)
			return;
		Debug.Log("nav test " + msg);
    }

	public void AnimateFace(FaceRoutine fr)
	{
		// A null face is ignored. If no FaceAnimator is found among the children, nothing plays.
		if (fr == null) return;
		
		if (faceAnimator == null)
			faceAnimator = GetComponentInChildren<FaceAnimator>();
		if (faceAnimator == null) 
			return;
        faceAnimator.PlayThisFace(fr, false);
	}

	public void AnimateFaceAndThenRevert(FaceRoutine fr, float wait)
	{
		if (fr == null) return;

		StartCoroutine(AnimateFaceAndThenRevertRoutine(fr, wait));
	}

	IEnumerator AnimateFaceAndThenRevertRoutine(FaceRoutine fr, float wait)
    {
		AnimateFace(fr);
		// Uses a realtime wait, so the time scale does not stretch how long the face is held
		// before returning to the neutral face.
		yield return new WaitForSecondsRealtime(wait);
		AnimateFace(GetAppropriateFace());

    }

	FaceRoutine GetAppropriateFace()
	{
		if (patoot) return null;//since I'm borked and this is being called for my debug me

		return stats.oobletType.neutralFace;
    }

    public void SetToWalkSpeed()
	{
		// Each speed setter changes only speed and leaves acceleration, braking and the rest as
		// they were.
		NavAgent().speed = stats.oobletType.followBaby_walkSpeed;
	}
	public void SetToTrotSpeed()
	{
		NavAgent().speed = stats.oobletType.herdingPreferences.trotSpeed;
	}

	public void SetToBattleSpeed()
	{
		// Unlike the single-speed setters, this applies the whole battle property set from
		// NumberLibrary.
		NumberLibrary.Get().navAgentProps_battle.Apply(NavAgent());

	}

	public void SetToRunSpeed()
	{
		NavAgent().speed = stats.oobletType.herdingPreferences.runSpeed; ;
	}
	public void SetToFleeSpeed()
	{
		NavAgent().speed = stats.oobletType.herdingPreferences.fleeSpeed;
	}
	public void CameraLook()
	{
		// Zeroing y keeps the rotation to yaw only. The forward runs from camera to ooblet, so the
		// ooblet turns its back to the camera.
		var a = CameraLerp.instance.transform.position;
		var b = transform.position;
		a.y = 0;
		b.y = 0;
		transform.rotation =  Quaternion.LookRotation(	b - 	a);
	}


	public void ScaleToAppropriateSize(float multiplier, float time = 1)
    {
		var sc = stats.oobletType.GetLevelScale(stats);
		// Tweens toward the level scale times multiplier over time seconds, so a multiplier of 0
		// shrinks it away.
		transform.ZKlocalScaleTo(Vector3.one * sc * multiplier, time).start();
	}

	public void Celebrate()
	{
		TriggerAnimation("celebrate");
	}

	public void Bop()
	{
		TriggerAnimation("bopped");
	}

	public void TriggerAnimation(string tr)
	{
		// Skipped when the animator is missing or inactive, since triggers cannot be set on an
		// inactive animator.
		if (animator == null || !animator.gameObject.activeInHierarchy) return;
		animator.SetTrigger(tr);
	}

	/// <summary>
	/// Set by OverrideIdle from the animation group; AnimatorBehaviour multiplies the music phase
	/// by it.
	/// </summary>
	float danceSyncHelperMultiplier = 1.0f;
	public float additionalAnimationMultiplier = 1.0f;

	public void OverrideIdle(OobletAnimationGroup grp, float speed = 1.0f)
    {
		// Dance groups get a rig-specific multiplier so the idle stays in step with the music. Any
		// other group resets it to 1.
		var rig = patoot ? OobletSpeciesData.RigType.stubbyBoy: stats.GetRigType();
		if (grp.isDance)
			danceSyncHelperMultiplier = grp.DanceMultiplier(rig);
		else
			danceSyncHelperMultiplier = 1;

		var toPlay = grp.Get(rig, OobletSpecies.none);
		OverrideIdle(toPlay, speed);
    }
	public bool idleIsOverriden { get; private set; }
	/// <summary>
	/// Puts the clip in the "oobletIdleStub" slot and sets "idleSpeed". It expects the animator to
	/// have been found.
	/// </summary>
	public void OverrideIdle(AnimationClip clip, float speed = 1.0f)
    {
		OverrideAnimation(clip, "oobletIdleStub");

		animator.SetFloat("idleSpeed", speed);

		idleIsOverriden = true;

    }

	public void OverrideCurrentWalk(OobletAnimationGroup grp)
    {
		// Goes through a coroutine so a call made before stats is assigned waits instead of
		// failing.
		StartCoroutine(ChangeAnimAfterInit(grp));
    }

	void OverrideCurrentWalk(AnimationClip clip)
    {
		// The override key is the name of this species' standard walk clip for its rig, because
		// override slots are matched by the original clip's name.
		var walkAnim = OobletLibrary.Get().standardWalk.Get(stats.GetRigType(), stats.oobletType.species);
		OverrideAnimation(clip, walkAnim.name);
		walkIsOverriden = true;
    }


	IEnumerator ChangeAnimAfterInit(OobletAnimationGroup grp)
	{
		while (stats == null)
        {
			yield return null;

		}

		var species = stats.GetRigType();
		var toPlay = grp.Get(species, stats.oobletType.species);
		OverrideCurrentWalk(toPlay);
    }


	/// <summary>
	/// Stubby_spin has no equivalent on longLeg or quadStack rigs, so those rigs get their own
	/// gesture slot. The first call wraps the animator's controller. If it was already an override
	/// controller, its base and existing overrides are copied into the new one so they are kept.
	/// The indexer then swaps the clip at that slot.
	/// </summary>
	public void OverrideAnimation(AnimationClip clip, string srcAnimationName)
    {
		GetAnimator();

		if (RigType() == OobletSpeciesData.RigType.longLeg && srcAnimationName == "Stubby_spin")
		{
			srcAnimationName = "longLeg_buttWiggle";
        } else if (RigType() == OobletSpeciesData.RigType.quadStack && srcAnimationName == "Stubby_spin")
        {
			srcAnimationName = "quadstack_jump";
        }

		if (overrideController == null)
		{
			overrideController = new AnimatorOverrideController();
			if (animator.runtimeAnimatorController is AnimatorOverrideController)
			{
				//welp, they've overriden, so get the base, override again, and make a new one 
				var ctrl = animator.runtimeAnimatorController as AnimatorOverrideController;

				//the base
				overrideController.runtimeAnimatorController = ctrl.runtimeAnimatorController;

				//the overrides
				List<KeyValuePair<AnimationClip, AnimationClip>> overrides = new List<KeyValuePair<AnimationClip, AnimationClip>>();
				ctrl.GetOverrides(overrides);
				overrideController.ApplyOverrides(overrides);
			}
			else
				overrideController.runtimeAnimatorController = animator.runtimeAnimatorController;

			overrideController.name = animator.runtimeAnimatorController.name;

			animator.runtimeAnimatorController = overrideController;
		}

		overrideController[srcAnimationName] = clip;


    }



	public void PlayOnceInitialized(float speedMultiplier = 1.0f)
    {
		StartCoroutine(PlayOnceInitialized_Routine( speedMultiplier));
    }
	/// <summary>
	/// If the animator is missing or inactive when this starts, nothing plays. Otherwise it waits
	/// until the animator is initialized and fires "attack".
	/// </summary>
	IEnumerator PlayOnceInitialized_Routine(float speedMultiplier)
    {

        if (animator != null && animator.gameObject.activeInHierarchy)
        {
			while (!animator.isInitialized)
            {
				yield return null;
            }
			TriggerAnimation("attack");
		}


    }

	public BattleOoblet JoinBattleAsBattleOoblet(int team, string hookPath)
	{
        // ResetPath requires the agent to be on the navmesh, hence the check before clearing any
        // current path.
        if (NavAgent().isOnNavMesh)
			NavAgent().ResetPath();

        var ret = BecomeBattleOoblet();
		ret.Init(team, hookPath, ManagerSingleton<BattleHandler>.I().LayoutGroup());
		return ret;
	}

    /// <summary>
    /// Raised after each behaviour switch, carrying the type that was kept.
    /// </summary>
    public event Action<Type> BecomeOobletOfTypeCallback;
    public T BecomeOobletOfType<T>() where T : OobletBehaviour
	{
		// Other behaviours are removed first. Destroy is deferred to the end of the frame, so they
		// still exist until then.
		DestroyOobletBehavioursExcept(typeof(T));
		var beh = GetComponent<T>();
		if (beh == null)
			beh = gameObject.AddComponent<T>();
		else
			beh.enabled = true;

		BecomeOobletOfTypeCallback?.Invoke(typeof(T));

        return beh;
	}

	void DestroyOobletBehavioursExcept(Type t)
	{
		var bhs = GetComponents<OobletBehaviour>();
		for (int i = 0; i < bhs.Length; i++)
			if (bhs[i].GetType() != t)
				Destroy(bhs[i]);
	}
	public void BecomeSpectator()
	{
		// Removes only the first OobletBehaviour found.
		var bh = GetComponent<OobletBehaviour>();
        Destroy(bh);

	}
    public BattleOoblet BecomeBattleOoblet()
    {

		for (int i = 0; i < stats.accessories?.Count; i++)
		{
			var t = stats.accessories[i].type;
		}
		return BecomeOobletOfType<BattleOoblet>();
    }

	public FollowBaby BecomeFollowBaby()
	{
		var fb = BecomeOobletOfType<FollowBaby>();
		// Joining as a follower also records the following status and applies the walk speed.
		stats.status = OobletStats.Status.following;
		SetToWalkSpeed();

		return fb;
    }

	public void DestroyOnceOffscreen(float wait = 10)
	{
		// After wait seconds, it polls each frame until both the base and a point 2 units up are
		// off screen, then destroys the ooblet.
		StartCoroutine(DestroyOnceOffscreenRoutine(wait));
	}
	IEnumerator DestroyOnceOffscreenRoutine(float wait)
	{
		yield return new WaitForSeconds(wait);
		while (HelperMonkey.PositionIsOnScreen(transform.position) || HelperMonkey.PositionIsOnScreen(transform.position + Vector3.up * 2))
		{
			yield return null;
		}
		Destroy(gameObject);
    }

	private void Update()
	{
		// In battle, clicks on this object go to BattleHandler and culling is ignored. Outside
		// battle, a culled ooblet skips wand and animator work.
		if (ManagerSingleton<BattleHandler>.HasInstance)
		{
			if (ManagerSingleton<InputController>.HasInstance)
			{
				if (ManagerSingleton<InputController>.I().IsCursorHittingThis(gameObject) && ManagerSingleton<InputController>.I().LeftClickDown())
				{
					BattleHandler.OobletWasClickedOn(this);
				}

			}
		}
		else
        {
			if (distanceCulling.IsCulled)
				return;
        }

		WandFaceUp();

		AnimatorBehaviour(); //	FACE STUFF
	}

	private void LateUpdate()
	{
		finalVelocityFromNavAgent = navMeshAgent == null? 0 : navMeshAgent.velocity.magnitude; //nav mesh agent velocity should be before animator update
	}

	/// <summary>
	/// Written in LateUpdate and read in the next Update, so the animator always uses the previous
	/// frame's speed.
	/// </summary>
	public float finalVelocityFromNavAgent;

	/// <summary>
	/// Caches the wand hook transform so the accessory lookup runs once.
	/// </summary>
	Transform wand;
	[System.NonSerialized]
	public OobletAccessory wornWand;

	public void WandFaceUp()
    {
        if (wornWand == null)
        {
			return;
        }
        if (wand == null)
        {
			wand = stats.GetAccessoryHook(transform, OobletAccessory.AccessoryType.wand, true, false);
        }

		if (wand == null) 
			return;
		// wandLook is a local-space point, turned into world space so the wand keeps pointing the
		// same way relative to the ooblet.
		wand.LookAt(this.transform.TransformPoint(wornWand.wandLook));

    }

	public void PoofDestroy()
	{
		// Stopping all coroutines first keeps pending moves, faces and bounces from acting on the
		// object as it shrinks.
		StopAllCoroutines();
		StartCoroutine(PoofDestroy_Routine());
    }

    public Action OnRunHome;
	/// <summary>
	/// Removes the behaviours, shrinks to zero over 0.75 s with a ground puff and the happy
	/// gesture, spawns a second poof once the tween ends, then destroys the object.
	/// </summary>
	IEnumerator PoofDestroy_Routine()
	{
		foreach (OobletBehaviour bhs in GetComponents<OobletBehaviour>())
		{
			Destroy(bhs);
		}

		var tw = transform.ZKlocalScaleTo(Vector3.zero, 0.75f);
		Instantiate(GraphicsLibrary.Get().groundPuff, transform.position + Vector3.up * 0.5f, Quaternion.identity);
		tw.start();

		//always do the hapy for the poof please 
		PlayHappy();
		while (tw.isRunning())
		{
			yield return null;
		}
		Instantiate(GraphicsLibrary.Get().getPoof, transform.position + Vector3.up * 0.5f, Quaternion.identity);

		Destroy(gameObject);
    }

	public void RunHome()
	{
		// Guards against a second DestroyMobletRoutine on the same ooblet.
		if (runningHome) return; //already doing it, so don't trigger a second coroutine on the same moblet

		if (GetComponent<FollowBaby>() != null) { 
			GetComponent<FollowBaby>().doFollow = false;
		}

		if (GetComponent<SimpleHerder>() != null)
		{
			Destroy(GetComponent<SimpleHerder>());
		}

        // Off the farm, the ooblet flees at speed 5 and is destroyed on arrival. On the farm, it
        // becomes a HomeBuddy instead. OnRunHome fires in both cases.
        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() != SceneTag.playerFarm)
		{
			runningHome = true;

			NavAgent().speed = 5f;
			GoHere(SceneData.GetFleePosition());

			Vector3 pos = SceneData.GetFleePosition();
			StartCoroutine(DestroyMobletRoutine(pos));
		}
		else
		{
			//don't Run HOme
			DestroyOobletBehavioursExcept(typeof(HomeBuddy));
			var homeBuddy = GetComponent<HomeBuddy>();
			if (homeBuddy == null)
				homeBuddy = gameObject.AddComponent<HomeBuddy>();
			homeBuddy.Init();
		}
		OnRunHome?.Invoke();

	}

	public void SyncAnimations()
	{
		if (animator == null) return;
	}

	public void CancelRunHome()
	{
		// Stopping, clearing the path and zeroing velocity halts the agent at once. Clearing
		// runningHome makes DestroyMobletRoutine end its wait without poofing.
		var nav = NavAgent();

		nav.isStopped = true;
		nav.ResetPath();
		nav.velocity = Vector3.zero;
		runningHome = false;

		if (GetComponent<FollowBaby>() != null)
		{
			GetComponent<FollowBaby>().doFollow = true;
		}

	}

	/// <summary>
	/// Waits until the ooblet is within 1 unit of the flee point, 30 s pass, or runningHome is
	/// cleared. It poofs only if still running home.
	/// </summary>
	IEnumerator DestroyMobletRoutine(Vector3 position)
	{
		{
			float timeout = Time.time + 30;

			while (Vector3.Distance(position, transform.position) > 1 && Time.time < timeout && runningHome)
				yield return null;

			if (runningHome)
				PoofDestroy();
		}

		if (GetComponent<FollowBaby>() != null)
		{
			NewFollowbabyTest.S_FollowBabyWasDestroyed(GetComponent<FollowBaby>());
		}


	}

	public bool CachedIsMoving { get
		{ return cachedIsMoving; } 
	}

	/// <summary>
	/// Caches the last value sent to "cycleOffset" so the parameter is set only when it changes.
	/// </summary>
	float cachedCycleOffset;

	bool cachedIsMoving;
	void AnimatorBehaviour()
	{
		if (animator == null) return;

		GetAnimator();
		if (!animator.gameObject.activeInHierarchy) return;

		var musicCount = (ManagerSingleton<MusicManager>.I().currentBPM / 120.0f) ;

		// The phase is the fractional part of time × (BPM / 120) × the dance multiplier. At 90 BPM
		// and time 10.25 this is 0.75 × 10.25 = 7.6875, giving 0.6875.
		var offset = Time.time * musicCount * danceSyncHelperMultiplier % 1;
		if (offset != cachedCycleOffset)
		{
			animator.SetFloat("cycleOffset", offset);
			cachedCycleOffset = offset;
		}

		var maxForSure =	NumberLibrary.Get().oobletMaxMovingVelocity;
		bool wantsToMove = finalVelocityFromNavAgent > maxForSure;

		float mult = patoot? 1 : stats.oobletType.followBaby_animatorMultiplier;

		// Above the threshold, playback speed follows travel speed. For example, speed 2,
		// multiplier 0.5 and an additional multiplier of 1 give 1.0. Below the threshold it plays
		// at normal speed.
		animator.speed = wantsToMove ? finalVelocityFromNavAgent * mult * additionalAnimationMultiplier  : 1;

		// The "moving" bool is written only on a change, and the speed is forced back to 1 when
		// stopping.
		if (wantsToMove != cachedIsMoving)
        {
			if (wantsToMove)
			{
				animator.SetBool("moving", true);

			}
			else
			{
				animator.SetBool("moving", false);

				animator.speed = 1;
			}
			cachedIsMoving = wantsToMove;
		}


    }

    public void GoHere(Transform hook, bool waitUntilNotPlayingGesture = false)
	{

		// Can either wait for the current gesture to end or set off at once. Either way it snaps
		// to the hook's exact pose on arrival.
		if (waitUntilNotPlayingGesture)
        {
			this.StartCoroutine(GoHereWhenNotGesture(hook));
			return;
        }

		GoHere(hook.position);

		StartCoroutine(FaceDirectionWhenReachedPosition(hook));

	}

	IEnumerator GoHereWhenNotGesture(Transform hook)
    {
        while (PlayingGesture())
        {
			// Gestures are played at triple speed so the move can start sooner; speed is restored
			// to 1 afterwards.
			animator.speed = 3;
			yield return null;
        }
		animator.speed = 1;

        GoHere(hook);

    }

	/// <summary>
	/// Any layer-0 state not named "idle" or "walk" counts as a gesture.
	/// </summary>
	bool PlayingGesture()
    {
        if (animator == null) return false;
		if (animator.GetCurrentAnimatorStateInfo(0).IsName("idle")) return false;
		if (animator.GetCurrentAnimatorStateInfo(0).IsName("walk")) return false;

		return true;
    }

	IEnumerator FaceDirectionWhenReachedPosition(Transform hook)
    {
		Vector3 facing = hook.eulerAngles;
		facing.x = 0;
		facing.z = 0;

		// Waits 0.2 s before polling ReachedTarget, then clears the path and tweens to the hook's
		// exact position and rotation over 0.2 s.
		yield return new WaitForSeconds(0.2f);

        while (!ReachedTarget())
        {
			yield return null;
        }

		if (NavAgent().isOnNavMesh)
			NavAgent().ResetPath();
        transform.ZKpositionTo(hook.position, 0.2f).setEaseType(EaseType.SineOut).start();
		transform.ZKrotationTo(hook.rotation, 0.2f).setEaseType(EaseType.SineOut).start();

    }

	public void GoHere(Vector3 pos, bool reset = true)
	{
		// Restarts ReachedTarget's grace timer. The navmesh checks guard the agent calls that need
		// it.
		timePathBegan = Time.time;

		if (!NavAgent().enabled)
			NavAgent().enabled = true;

		if (reset)
			if (NavAgent().isOnNavMesh)
				NavAgent().ResetPath();

		if (NavAgent().isOnNavMesh)
			NavAgent().isStopped = false;

		NavAgent().SetDestination(pos);
	}

	public void Teleport(Transform hook)
	{
		// Teleports to the hook's pose without a poof.
		Teleport(hook.position, hook.rotation, false);
	}

	public void Teleport(Vector3 position, Quaternion rotation, bool mobletPoof = true)
	{
		if (stats.belongsToPlayer)
			Debug.Log("did try to tlepeort mee ");
		// Cancels every running coroutine, including pending GoHere facing, face reverts and
		// bounces. Trails stop emitting for 0.1 s so the warp does not draw a streak.
		StopAllCoroutines();
		ToggleGleamyTrailForTime(0.1f);

		if (NavAgent().isOnNavMesh)
			NavAgent().isStopped = true;

		NavAgent().velocity = Vector3.zero;
		NavAgent().Warp(position);

		transform.rotation = rotation;

		if (mobletPoof)
		{
			Instantiate(DataLibrary.Get().mobletPoof, position + Vector3.up * 0.5f, Quaternion.identity);
		}
	}

	public void TeleportFromSky(Vector3 position, Quaternion rotation, bool mobletPoof = true)
	{
		StartCoroutine(TeleportFromSkyRoutine(position, rotation, mobletPoof));
	}
	/// <summary>
	/// The agent is disabled so the tween can move the transform. The ooblet drops from 2 units
	/// above over 0.3 s; the poof appears at 75% (0.225 s), and the agent is re-enabled after the
	/// remaining 0.075 s, followed by a camera shake.
	/// </summary>
	IEnumerator TeleportFromSkyRoutine(Vector3 position, Quaternion rotation, bool oobletPoof = true)
	{
		NavAgent().enabled = false;

		transform.position = position + Vector3.up * 2;
		transform.rotation = rotation;

		transform.ZKpositionTo(position, 0.3f).setEaseType(EaseType.CircIn).start();


		yield return new WaitForSeconds(0.3f * 0.75f);

		if (oobletPoof)
		{
			Instantiate(DataLibrary.Get().mobletPoof, position + Vector3.up * 0.5f, Quaternion.identity);
		}

		yield return new WaitForSeconds(0.3f * 0.25f);

		 NavAgent().enabled = true;
		CameraLerp.instance.Shake(1, 1);
	}

	private void ToggleGleamyTrailForTime(float time)
	{
		// Before Start has filled gleamyTrails, nothing happens and no timer starts.
		if (gleamyTrails != null)
		{
			foreach (var trail in gleamyTrails)
			{
				trail.emitting = false;
			}
			StartCoroutine(GleamyTrailTimer(time));
		}
	}

	private IEnumerator GleamyTrailTimer(float time)
	{
		yield return new WaitForSeconds(time);
		foreach (var trail in gleamyTrails)
		{

			trail.emitting = true;
		}
	}

	/// <summary>
	/// Leaves the ooblet with an enabled trigger capsule. A collider of another type is replaced
	/// and given the species bounds. An existing capsule is kept without recopying its bounds.
	/// Destroy is deferred, so both colliders exist until the frame ends.
	/// </summary>
	public void MakeCollider()
    {
		
		var col = GetComponent<Collider>();

		bool colliderWasWrongType = false;
		if (col != null && col.GetType() != typeof(CapsuleCollider))
		{
			colliderWasWrongType = true;
			Destroy(col);
        }

		if (col == null || colliderWasWrongType)
		{
			col = gameObject.AddComponent<CapsuleCollider>();
			stats.oobletType.colliderBounds.CopyTo(col as CapsuleCollider);
		}
		col.enabled = true;
		col.isTrigger = true;

	}



	public void ScaleToLevel()
	{
		// Sets the level scale at once, with none of ScaleToAppropriateSize's tween.
		transform.localScale = Vector3.one * stats.oobletType.GetLevelScale(stats);
    }

	/// <summary>
	/// Toggles only the children, so this object and its scripts keep running while hidden.
	/// </summary>
	public void SetVisible(bool isVisible)
    {
		for (int i = 0; i < transform.childCount; i++)
        {
			transform.GetChild(i).gameObject.SetActive(isVisible);
        }
    }
}
