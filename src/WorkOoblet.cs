/*
 * Moves a worker to its assigned job and sets how it looks once there. Update waits while a path
 * is being computed or no job is set. In the moving state, it first disables the target
 * furniture's NavMeshObstacle. Then, each frame, it checks distance and path status to mark the
 * job reached, cancel it, or request a new path. Refresh, meant for when the job is reached, sets
 * the idle animation, particle loop and facing by job type and state. JobPosition picks the
 * target: a coop entrance, a point halfway to the coop, the tile itself, or a fixed offset around
 * the tile.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using TileStuff;

public class WorkOoblet : OobletBehaviour
{
	Transform debugCube;

	Material debugMaterial;

	/// <summary>
	/// Reset every frame the job is not moving, so the obstacle is disabled again at the start of
	/// the next move.
	/// </summary>
	bool turnedOffObstacle;

	public GameObject currentEffect_spawned;

	/// <summary>
	/// The prefab is compared by reference in PlayParticleEffect, so the same loop is not
	/// restarted.
	/// </summary>
	public GameObject currentEffect_prefab;

	/// <summary>
	/// Public per-frame readings, written by UpdateState_Moving.
	/// </summary>
	public bool reachedDist;

	public bool hasPath;

	public bool reachedPath;

	public bool cantReach;

	private void Awake()
	{
		// Clears any leftover path before the worker navigation settings are applied.
		if (OC().NavAgent().hasPath)
		{
			OC().NavAgent().ResetPath();
		}

		NumberLibrary.Get().navAgentProps_workerOoblet.Apply(OC().NavAgent());
	}

	private void Debuggy()
	{
		
	}

	private void Update()
	{
		// While a path is pending, hasPath and pathStatus are not yet final, so the state checks
		// wait.
		if(OC().NavAgent().pathPending)
		{
			return;
		}

		if(PlayerOoblet.OobletJob.IsNull(OC().stats.job))
		{
			return;
		}

		Debuggy();

		if(OC().stats.job.jobState == PlayerOoblet.OobletJobState.moving)
		{
			UpdateState_Moving();
			return;
		}

		turnedOffObstacle = false;
	}


	public void RandAudio()
	{
		// Random.Range with ints excludes the maximum, so any clip index from 0 to Length-1 can be
		// picked.
		ServiceSingleton<AudioManager>.I().PlaySequence3D(AudioLibrary.Get().oobletProcessing[Random.Range(0, AudioLibrary.Get().oobletProcessing.Length)], transform.position);
	}

	//Do once you're at a job
	public void Refresh()
	{
		if(Job() != null)
		{
			if(Job().jobState == PlayerOoblet.OobletJobState.doing)
			{
				switch(Job().jobType)
				{
					case (OobletJobType.process):
						OC().OverrideIdle(OobletLibrary.Get().processingIdle, 1f);
						RandAudio();
						break;
					case (OobletJobType.wander):
						OC().OverrideIdle(OobletLibrary.Get().standardIdles[1], 1f);
						break;
					case (OobletJobType.process_wait):
						OC().OverrideIdle(OobletLibrary.Get().standardIdles[1], 1f);
						break;
					default:
						OC().OverrideIdle(OobletLibrary.Get().danceIdles[3], 1f);
						break;
				}
				// Effect and facing apply only in the doing state; any other state stops the
				// effect and returns to the first standard idle.
				PlayParticleEffect(GetParticleEffect(Job().jobType));
				LookAtJob(Job().jobType);
				return;
			}

			PlayParticleEffect(null);
			OC().OverrideIdle(OobletLibrary.Get().standardIdles[0], 1f);
		}
	}
	private GameObject GetParticleEffect(OobletJobType jobType)
	{
		switch(jobType)
		{
			case (OobletJobType.water):
				return GraphicsLibrary.Get().work_waterLoop;
			case (OobletJobType.clean_experiment): case (OobletJobType.clean_paint):
				return GraphicsLibrary.Get().work_dirtLoop;
			default:
				return null;
		}
	}
	private void PlayParticleEffect(GameObject effect)
	{
		// A matching prefab, including null against null, leaves the running effect alone, so
		// repeated Refresh calls do not respawn it.
		if(currentEffect_prefab == effect)
		{
			return;
		}

		if(currentEffect_spawned != null)
		{
			NewAutoDestroy.Particles(currentEffect_spawned, 0f);
			currentEffect_spawned = null;
		}

		currentEffect_prefab = null;

		if(effect == null)
		{
			return;
		}

		currentEffect_prefab = effect;

		// The prefab's own position serves as an offset from the job tile.
		currentEffect_spawned = Instantiate(effect, Job().jobLocation_tile.position + effect.transform.position, Quaternion.identity);

	}
	private void LookAtJob(OobletJobType jobType)
	{
		switch(jobType)
		{
			case(OobletJobType.process):
				transform.LookAt(Stats().MyCoop().position);
				break;
			case(OobletJobType.wander):

				break;
			case(OobletJobType.process_wait):
				break;
			default:
				transform.LookAt(Job().jobLocation_tile.position);
				break;
		}
	}

	void UpdateState_Moving()
	{
		if(!turnedOffObstacle)
		{
			turnedOffObstacle = true;

			TurnOffObstacle();
		}
		
		reachedDist = ReachedDist(JobPosition());
		hasPath = OC().NavAgent().hasPath;
		// ReachedTarget is only asked when a path exists; otherwise this reads false.
		reachedPath = hasPath ? OC().ReachedTarget() : false;
		// Anything but a complete path, including a partial one, cancels the job instead of
		// leaving the helper stuck, unless the helper is already within the arrival radius.
		cantReach = OC().NavAgent().pathStatus != NavMeshPathStatus.PathComplete;

        if (cantReach && !reachedDist)
        {
            OC().stats.job.jobState = PlayerOoblet.OobletJobState.cancel;
            OC().NavAgent().ResetPath();

            return;
        }

        // Arrival is judged by straight-line distance to JobPosition, not by the agent's own
        // stopping logic.
        if (reachedDist)
		{
			OC().stats.job.jobState = PlayerOoblet.OobletJobState.at;

            return;
		}

		// No path means a new one to the job position is requested.
		if (!hasPath)
		{
			GoToJob(Color.red);
			return;
		}

		// The path ended outside the 0.25 radius, so a new path is requested toward the same
		// point.
		if(reachedPath && !reachedDist)
		{
			GoToJob(Color.red);
			return;
		}
    }
	void TurnOffObstacle()
	{
		if(Job() != null && Job().jobLocation_tile != null)
		{
			TileObject_Furniture furnitureData = Job().jobLocation_tile.FurnitureData();

            if (furnitureData != null && furnitureData.renderedObject != null)
            {
                NavMeshObstacle navObstacle = furnitureData.renderedObject.GetComponent<NavMeshObstacle>();

                if(navObstacle != null)
				{
					navObstacle.enabled = false;
				}
            }
        }
	}

	PlayerOoblet.OobletJob Job()
	{
		return OC().stats.job;
	}

	void JobReached()
	{

		OC().stats.job.jobState = PlayerOoblet.OobletJobState.at;
		OC().NavAgent().ResetPath();



		if(OC().stats.job.jobType == OobletJobType.goToCoop)
		{
			StartCoroutine(PopIntoCoop());
		}
	}

	Vector3 JobPosition()
	{
		OobletJobType type = OC().stats.job.jobType;
        if (type == OobletJobType.goToCoop)
		{
            return OC().stats.job.jobLocation_tile.FurnitureData().interactor.transform.Find("entrance").position;
        }

		else
		{
			// An offsetHelper of -1 means none has been chosen yet; a random quarter turn from 0
			// to 3 is stored on the job so the target stays put across frames. For example, 2
			// gives 180 degrees, turning (0.35, 0, 0.35) into (-0.35, 0, -0.35).
			OC().stats.job.offsetHelper = OC().stats.job.offsetHelper == -1 ? Random.Range(0, 4) : OC().stats.job.offsetHelper;

			Vector3 off = new Vector3(0.35f, 0f, 0.35f);
			float angle = 90f * (OC().stats.job.offsetHelper);

			off = Quaternion.Euler(0f, angle, 0f) * off;

			switch(type)
			{
				// These jobs stand on the tile itself.
				case (OobletJobType.dance): case (OobletJobType.wander): case (OobletJobType.process_wait): 
					off = Vector3.zero;
					break;
			}

            if (type == OobletJobType.process)
			{
				// Process jobs stand halfway between the job tile and the coop, which LookAtJob
				// then faces.
				return Vector3.Lerp(OC().stats.job.jobLocation_tile.position, OC().stats.MyCoop().position, 0.5f);
			}

			else
			{
				return OC().stats.job.jobLocation_tile.position + off;
			}
		}
	}

	bool ReachedDist(Vector3 pos)
	{
		// The offset target lies about 0.49 units from the tile centre, so arrival needs the
		// offset point itself, not just the tile.
		float maxDist = 0.25f;

		return (Vector3.Distance(pos, transform.position) <= maxDist);
	}

	public void GoToJob(Color col)
	{
		// JobPosition reuses the stored offsetHelper, so repeated calls aim at the same point.
		OC().GoHere(JobPosition(), true);
	}

	IEnumerator PopIntoCoop()
	{
		yield return null;
	}
}
