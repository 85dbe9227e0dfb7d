/*
 * Steers an NPC's NavMeshAgent toward a hook transform, or along a fixed list of waypoints, and
 * reports when it has arrived. SetDestination stores the hook and clears reachedDest. Update then
 * checks for arrival each frame; when the agent has no path, it drives the NPC straight at the
 * hook if the navmesh line is clear, and once arrived it turns the NPC by currentRotationMode.
 * While followPathStatus is running or runningPlayerDependent, Update hands control to
 * FollowPath_Update instead. SwitchState sets speed, braking and avoidance for each behaviour, and
 * cutscene involvement overrides the avoidance level.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;


public class AgentDriver : MonoBehaviour 
{
	public bool isOffMesh;

	NavMeshAgent agent;
	Animator an;

	DeveloperSettings developerSettings;
	public DriveRotationMode currentRotationMode;

	int myPriority;
	Transform _transform;

	/// <summary>
	/// Set by SwitchState; while true, SetAgentAvoidance replaces whatever level is requested with
	/// cutsceneActor.
	/// </summary>
	bool involvedInCutcene;

	public followingPathStatus followPathStatus;
	/// <summary>
	/// Waypoints walked by FollowPath_Update, with pathIndex as the current one; both are reset
	/// when the last waypoint is reached.
	/// </summary>
	Vector3[] path;
	int pathIndex;

	/// <summary>
	/// Set once DidWeReachDest accepts arrival or PauseStrolling halts the NPC; while it is true,
	/// Update stops steering toward dest and IsMoving returns false, and Rot turns the NPC only
	/// while it is true.
	/// </summary>
	bool reachedDest;
	Transform dest;
	float debugDist;
	string debug_causeOfNullDest;

	public enum followingPathStatus
	{
		none,
		paused,
		running,
		runningPlayerDependent
	}

	void Awake()
	{
		_transform = transform;
		agent = GetComponent<NavMeshAgent>();

		developerSettings = DeveloperSettings.Get();

		// Avoidance at spawn; SwitchState changes it later for each behaviour.
		DataLibrary.SetAgentAvoidance(agent, DataLibrary.AvoidanceLevel.nudgeableNPC);

		agent.speed = 1.8f;

	}

	public void Init()
	{
		if (agent == null)
		{
			agent = GetComponent<NavMeshAgent>();
		}

		agent.enabled = true;
	}

	public void LookAtPlayer()
	{
		currentRotationMode = DriveRotationMode.lookAtPlayer;
	}

	public void Teleport(Vector3 pos, Quaternion rot)
	{
		if (!agent.enabled)
		{
			_transform.position = pos;
			_transform.rotation = rot;
			return;
		}

		// An enabled agent keeps the transform on its own simulated position, so it is stopped and
		// disabled before the move and re-enabled afterwards to take up the new position.
		agent.isStopped = true;
		agent.velocity = Vector3.zero;
		agent.enabled = false;

		_transform.position = pos;
		_transform.rotation = rot;

		agent.enabled = true;
	}

	public void SwitchState (NPCController.BehaviourType b, NPCController npc)
	{
		// Read first because every SetAgentAvoidance call below depends on it.
		involvedInCutcene = npc.InvolvedInCutscene();

		if (b != NPCController.BehaviourType.talkingToPlayer)
		{
			currentRotationMode = DriveRotationMode.none;
		}
		if (b == NPCController.BehaviourType.inBattle)
		{
			SetAgentAvoidance(agent, DataLibrary.AvoidanceLevel.staticNPC);
		}

		// Walk at 1.8, or at 6 for wanderRun; behaviours not handled in these branches keep their
		// previous speed and avoidance.
		if (b == NPCController.BehaviourType.wander || b == NPCController.BehaviourType.wanderRun || b == NPCController.BehaviourType.gamerScurry)
		{
			agent.speed = 1.8f;
			if (b == NPCController.BehaviourType.wanderRun)
			{
				agent.speed = 6f;
			}
			agent.autoBraking = true;
			SetAgentAvoidance(agent, DataLibrary.AvoidanceLevel.walkingNPC);
		}

		if (b == NPCController.BehaviourType.talkingToPlayer)
		{
			agent.speed = 1.8f;
			agent.autoBraking = true;
			if (agent.isOnNavMesh)
			{
				agent.ResetPath();
			}
			SetAgentAvoidance(agent, DataLibrary.AvoidanceLevel.staticNPC);
		}

		if (b == NPCController.BehaviourType.standing || b == NPCController.BehaviourType.nope)
		{
			agent.speed = 2f;
			agent.autoBraking = true;
		}

		// Journey speed comes from NumberLibrary, and with autoBraking off the agent does not slow
		// as it approaches each destination.
		if (b == NPCController.BehaviourType.journey)
		{
			agent.speed = NumberLibrary.Get().npc_journeySpeed;
			agent.autoBraking = false;
			SetAgentAvoidance(agent, DataLibrary.AvoidanceLevel.walkingNPC);
		}
	}

	public void NoAvoidance()
	{
		agent.obstacleAvoidanceType = ObstacleAvoidanceType.NoObstacleAvoidance;
	}

	public void SetAgentAvoidance(NavMeshAgent agent, DataLibrary.AvoidanceLevel lvl)
	{
		DataLibrary.SetAgentAvoidance(agent, involvedInCutcene ? DataLibrary.AvoidanceLevel.cutsceneActor : lvl);
	}

	public bool IsMoving()
	{
		// Only a destination that is set and not yet reached counts, and only a velocity above 0.5
		// counts as walking.
		if (dest == null) return false;

		if (!reachedDest)
		{
			return agent.velocity.magnitude > 0.5f;
		}

		return false;
	}

	Animator Animtr()
	{
		if (an == null)
		{
			an = GetComponent<Animator>();
		}
		return an;
	}

	public void SetDestination(Vector3 pos, bool run = false)
	{
		if (followPathStatus == followingPathStatus.running) return;

		if (run)
		{
			agent.speed = 6f;
		}
		else
		{
			agent.speed = 2f;
		}
		// Wraps the world point in a new empty GameObject so the Transform overload can track it;
		// that overload sets the speed again from the same run flag.
		Transform t = new GameObject().transform;
		t.position = pos;
		SetDestination(t, DriveRotationMode.none, run);
	}

	public void SetDestination(Transform hook, DriveRotationMode mode = DriveRotationMode.none, bool run = false)
	{
		if (hook == null)
		{
			Debug.LogError("passed a null hook to agent driver ");
			return;
		}

		if (agent == null) return;

		// Ignored while a waypoint path is running so that path following is not overridden;
		// runningPlayerDependent does not block this call.
		if (followPathStatus == followingPathStatus.running) return;

		if (run)
		{
			agent.speed = 6f;
		}
		else
		{
			agent.speed = 2f;
		}

		if (developerSettings.UglyDevTools())
		{
			HelperMonkey.DrawSphere(hook.position, Color.yellow, 0.5f, 20f);
			StartCoroutine(DrawNodes());
		}

		// The navmesh request is made only when the agent is on the mesh, but dest and reachedDest
		// are still updated so that Update keeps working toward the hook.
		if (agent.isOnNavMesh)
		{
			agent.isStopped = false;
			agent.SetDestination(hook.position);
		}

		dest = hook;
		currentRotationMode = mode;
		
		reachedDest = false;

		debugDist = -1f;
		debug_causeOfNullDest = "";
		debug_causeOfReachedDest = "";
	}

	IEnumerator DrawNodes()
	{
		// Waits for the path calculation so that the corners drawn belong to the new path.
		while (agent.pathPending)
		{
			yield return null;
		}

		foreach (Vector3 c in agent.path.corners)
		{
			HelperMonkey.DrawSphere(c, Color.red, 0.25f, 20f);
		}
	}

	public void CancelDestination()
	{
		currentRotationMode = DriveRotationMode.none;
		// Unlike PauseStrolling, this leaves reachedDest false, so ReachedTarget reports no
		// arrival after a cancel.
		reachedDest = false;

		debug_causeOfNullDest = "cancel";
		dest = null;
		agent.isStopped = true;
		agent.ResetPath();
		agent.velocity = Vector3.zero;
	}

	void Update()
	{
		AgentDriverDebug();

		// Path following takes over the whole frame, so no rotation or destination checks run.
		if (followPathStatus == followingPathStatus.running || followPathStatus == followingPathStatus.runningPlayerDependent)
		{
			FollowPath_Update();
			return;
		}

		Rot();

		if (dest == null) return;

		if (reachedDest) return;

		if (agent.pathPending) return;

		float dist = HelperMonkey.FlattenedDistance(dest.position, _transform.position);

		// With no navmesh path: if the straight line is clear, velocity is set toward the hook at
		// agent speed (for example, a hook 3 units east at speed 2 gives (2,0,0)); if the line is
		// blocked, the destination is requested again.
		if (!reachedDest && !agent.hasPath)
		{
			CheckBlocked();
			if (!blocked)
			{

				Vector3 pos2 = _transform.position - dest.position;
				pos2.Normalize();
				pos2 *= agent.speed;
				agent.velocity = -pos2;
			}
			else
			{
				SetDestination(dest, currentRotationMode);
			}

			DidWeReachDest(dist);
			return;
		}

		DidWeReachDest(dist);
	}

	void FollowPath_Update()
	{
		if (followPathStatus == followingPathStatus.paused) return;

		// In player-dependent mode nothing is updated this frame while the player is more than 5
		// units away.
		if (followPathStatus == followingPathStatus.runningPlayerDependent
		&& Vector3.Distance(_transform.position, Player.instance.transform.position) > 5f)
		{
			return;
		}

		// The same test as in Update: a clear line means steer directly and drop the navmesh path,
		// and a blocked line means pathfinding routes to the waypoint.
		CheckBlocked(path[pathIndex]);
		if (!blocked)
		{
			Vector3 pos2 = _transform.position - path[pathIndex];
			pos2.Normalize();
			pos2 *= agent.speed;
			agent.velocity = -pos2;
			agent.ResetPath();
		}
		else
		{
			agent.SetDestination(path[pathIndex]);
		}

		// A waypoint counts as reached within 0.5 units of 3D distance; after the last one (index
		// 3 on a 3-point path), following ends and the status returns to none.
		if (Vector3.Distance(_transform.position, path[pathIndex]) < 0.5f)
		{
			pathIndex++;
			if (pathIndex == path.Length)
			{
				followPathStatus = followingPathStatus.none;
				path = null;
				pathIndex = 0;
			}
		}
	}

	void AgentDriverDebug()
	{
		if (!developerSettings.UglyDevTools()) return;

		if (dest != null)
		{
			HelperMonkey.DrawSphere(dest.position + (Vector3.up * 0.5f), Color.red, 0.1f);
		}

		if (agent.path != null)
		{
			HelperMonkey.DrawSphere(agent.nextPosition, Color.green, 0.1f);

			foreach (Vector3 c in agent.path.corners)
			{
				HelperMonkey.DrawSphere(c + (Vector3.up * 0.3f), Color.yellow, 0.25f);
			}
			HelperMonkey.DrawSphere(agent.steeringTarget, Color.yellow, 0.25f);
		}
	}

	/// <summary>
	/// Both conditions must hold: the navmesh remaining distance is within stoppingDistance plus
	/// 0.05 (0.55 for a stopping distance of 0.5), and the flattened distance to the hook is at
	/// most 0.75.
	/// </summary>
	void DidWeReachDest(float dist)
	{
		if (agent == null || !agent.isOnNavMesh) return;

		debugDist = dist;

		if (agent.pathPending) return;

		if (agent.remainingDistance > agent.stoppingDistance + 0.05f) return;

		if (dist > 0.75f) return;

		reachedDest = true;

		debug_causeOfReachedDest = "normal " + dist.ToString();

		agent.isStopped = true;
		agent.ResetPath();
		agent.velocity = Vector3.zero;
		
		debug_causeOfNullDest = "reached ";
	}

	void Rot()
	{
		if (dest == null) return;
		if (!reachedDest) return;

		if (currentRotationMode == DriveRotationMode.matchHook)
		{
			// A Slerp factor of deltaTime*20 turns the NPC about a third of the remaining angle
			// per frame at 60 fps.
			_transform.rotation = Quaternion.Slerp(_transform.rotation, dest.rotation, Time.deltaTime * 20f);
		}

		if (currentRotationMode == DriveRotationMode.lookAtPlayer)
		{
			_transform.rotation = Quaternion.Slerp(_transform.rotation, Quaternion.LookRotation(Player.instance.transform.position - _transform.position), Time.deltaTime * 20f);
		}
	}

	public bool ReachedTarget()
	{
		return reachedDest;
	}

	public bool NearlyReachedTarget()
	{
		// Checks only the agent's remaining path distance and ignores dest and reachedDest.
		if (agent.pathPending) return false;
		if (agent.remainingDistance > 0.5f) return false;

		return true;
	}

	public void PauseStrolling(string cause)
	{
		if (!agent.enabled) return;

		// Marks arrival with no destination so that Update stops steering; the stop and reset
		// calls are guarded because they need the agent on the navmesh.
		dest = null;
		reachedDest = true;

		debug_causeOfNullDest = "pauseStrolling " + cause;
		debug_causeOfReachedDest = "pauseStrolling " + cause;

		if (agent.isOnNavMesh)
		{
			agent.isStopped = true;
			agent.ResetPath();
		}
		agent.velocity = Vector3.zero;
	}

	public void StandAtPoint(Transform t, bool run = false)
	{
		SetDestination(t, DriveRotationMode.matchHook, run);
	}

	string debug_causeOfReachedDest = "";

	// for walk speed anims
	public float GetCurrentFlattenedSpeed()
	{
		// Ignores vertical velocity, so (3, 1, 4) gives 5.
		return new Vector3(agent.velocity.x, 0, agent.velocity.z).magnitude;
	}


	public enum DriveRotationMode
	{
		none,
		matchHook,
		lookAtPlayer
	}

	NavMeshHit hit;
	bool blocked;

	void CheckBlocked(Vector3 pos)
	{
		// True when the navmesh ray from the NPC to pos is cut short, meaning there is no straight
		// walkable line; the result is kept in blocked for the caller.
		blocked = NavMesh.Raycast(_transform.position, pos, out hit, NavMesh.AllAreas);
	}
	void CheckBlocked()
	{
		// Needs dest to be set; Update calls this only after its null check.
		CheckBlocked(dest.position);
	}
}
