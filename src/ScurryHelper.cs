/*
 * Runs an NPC that scurries away from the player and then returns to a hook point, as a per-frame
 * state machine. Go must supply the hook and NPC before Update runs, because Update reads both
 * every frame. Update first picks the state from the player's distance to the NPC and to the hook,
 * then acts on it: fleeing to random spots, returning to the hook, or standing snapped to the
 * hook. Movement steers the NavMeshAgent's velocity directly when the way is clear and uses
 * pathfinding when it is blocked.
 */
using UnityEngine;

public class ScurryHelper : MonoBehaviour
{
	InteractionHook hook;
	NPCController npc;
	public State state;
	
	public enum State
	{
		none,

		fleeing,
		returning,

		standing,
		waiting
	}

	public float speed = 3;
	public const bool doSwitchState = true;
	public const float minSpeed = 5;
	public const float maxSpeed = 10;
	Transform scurrySpot;
	Transform pathTarget;
	public void Go(InteractionHook hk, NPCController n)
	{
		// Turns off the NPC's own rotation driving while this helper controls it.
		n.agentDriver.currentRotationMode = AgentDriver.DriveRotationMode.none;
		hook = hk;
		this.npc = n;
	}

	private void Update()
	{
		float playerDistance = Vector3.Distance(Player.instance.transform.position, Agent().transform.position);
		bool npcAtHook = Vector3.Distance(hook.transform.position, Agent().transform.position) < .4f;
		bool tooClose = playerDistance < 3;
		// The same constant is used both as a distance threshold here and as a velocity multiplier
		// in TottleOverThere.
		bool tooFar = playerDistance > maxSpeed;
		// Measured from the player to the hook, not to the NPC: a player near the hook makes a
		// returning NPC wait.
		bool playerClose = Vector3.Distance(Player.instance.transform.position, hook.transform.position) < 7f;
		
		switch (state)
		{
			// The initial state goes straight to standing; the next frame then decides between
			// fleeing, staying and returning.
			case State.none:
				EnterState(State.standing);
				break;
			
			case State.fleeing:
				// A fleeing NPC keeps running until the player is more than 10 units away.
				if(tooFar)
				{
					if (npcAtHook)
					{
						EnterState(State.standing);
					}
					else
					{
						EnterState(State.returning);
					}
				}
				break;

			case State.standing:
				if(tooClose)
				{
					EnterState(State.fleeing); //important to put this before npc at hook
				}
				else if (npcAtHook)
				{
					EnterState(State.standing);
				}
				else
				{
					EnterState(State.returning);					
				}
				break;
			case State.returning:
				{
					if (tooClose)
					{
						EnterState(State.fleeing); 
					}
					else if (playerClose)
					{
						EnterState(State.waiting);
					}					
					else if (npcAtHook)
					{
						EnterState(State.standing);
					}
					else
					{
						EnterState(State.returning);
					}
				}
				break;
			// Waiting does not move the NPC; it goes back to returning when the player leaves the
			// hook area, and flees if the player comes within 3 units.
			case State.waiting:
				{
					if(!playerClose)
					{
						EnterState(State.returning);
					}
					else
					{
						if(tooClose)
						{
							EnterState(State.fleeing);
							break;
						}
					}
				}
				break;
			default:
				if (tooClose)
				{
					EnterState(State.fleeing);
				}
				break;
		}

		switch(state)
		{
			default: break;
			case State.fleeing:
				RunAwayFromPlayer();
				break;
			case State.returning:
				RunTowardsHook();
				break;
			case State.standing:
				// Standing copies the hook's pose every frame, so the NPC follows the hook if it
				// moves.
				Agent().transform.position = hook.transform.position;
				Agent().transform.rotation = hook.transform.rotation;
				break;
		}
	}

	/// <summary>
	/// Re-entering the current state does nothing, so the per-frame calls above keep the current
	/// flee target.
	/// </summary>
	void EnterState(State newState)
	{
		if(state == newState)
		{
			return;
		}
		state = newState;

		switch (state)
		{
			case State.fleeing:
				// Entering fleeing clears the spot, so RunAwayFromPlayer picks a new random one.
				scurrySpot = null;
				break;
		}
	}

	/// <summary>
	/// Moves toward the target and returns true only on arrival along the direct, unblocked route.
	/// </summary>
	public bool TottleOverThere(Transform target) //this spaghetti is almost the same as SimpleFollow, EXCEPT THERE *MIGHT* BE OBSTRUCTIONS!
	{
		Agent().enabled = true;
		Agent().speed = minSpeed;

		if (!SimpleHerder.CheckBlocked(target.position, Agent().transform.position))
		{
			Agent().ResetPath();
			// Example: a horizontal gap of 0.08 gives 0.8, which is scaled to speed 4. A gap of
			// 0.3 gives 3, which is normalised to speed 5. A gap under 0.05 gives less than 0.5
			// and counts as arrived.
			Vector3 targetVelocity = (target.position - Agent().transform.position) * maxSpeed;
			// Vertical difference is dropped so the agent only steers on the ground plane.
			targetVelocity.y = 0;

			float mag = targetVelocity.magnitude;

			if (mag > 1)
			{
				targetVelocity = targetVelocity.normalized * minSpeed;
			}
			else if (mag < .5f)
			{
				return true;
			}
			else
				targetVelocity *= minSpeed;

			Agent().velocity = targetVelocity;
			// drain the path, go straight there
		}
		else
		{
			if (!Agent().hasPath || pathTarget != target)
			{
				// A path is set only when none exists or the target changed, so the destination
				// isn't recomputed every frame.
				pathTarget = target;
				Agent().SetDestination(target.position);
			}
		}

		return false;
	}

	void RunAwayFromPlayer()
	{
		if (scurrySpot == null)
		{
			// The integer Random.Range excludes its upper bound, so this picks a child from 0 to
			// 12 and needs at least 13 children under scurrySpots.
			scurrySpot = GameObject.Find("scurrySpots").transform.GetChild(Random.Range(0, 13));
		}

		// On arrival a fresh random spot is chosen, so the NPC keeps moving while fleeing.
		if (TottleOverThere(scurrySpot))
		{
			scurrySpot = GameObject.Find("scurrySpots").transform.GetChild(Random.Range(0, 13));
		}
	}

	void RunTowardsHook() //this one needs slightly different movement than the running from player movemnet, fyi
	{
		TottleOverThere(hook.transform);
	}

	public void End()
	{
		Destroy(this.gameObject);
	}

	/// <summary>
	/// Returns null when Go has not been called yet.
	/// </summary>
	UnityEngine.AI.NavMeshAgent Agent()
	{
		if(npc == null)
		{
			return null;
		}
		return npc.Agent();
	}
}
