/*
 * Tracks one NPC's trip through an ordered array of scene segments, each with progress from 0 to
 * 1. Tick moves the current segment forward. If the NPC is live in the loaded scene, progress
 * comes from its position; otherwise it grows by a fixed step from the segment's estimated
 * duration. At 1 the segment ends, either directly or through the door that ends it, and
 * EndSegment starts the next segment or marks the journey complete. The start and end point
 * lookups also set startDoor and endDoor, which Tick, WalkMe and SegmentBegan read. Reverse needs
 * an instance made by Clone.
 */
using UnityEngine;
using UnityEngine.AI;

public class NPCJourney : ScriptableObject {

	[System.Serializable]
	public class JourneySegment
	{
		public SceneTag scene;
		public float approxDistance;
		public float progress;
		[HideInInspector]
		public Transform startHook;
		[HideInInspector]
		public Transform endHook;

		[System.NonSerialized]
		int _estimatedTickDuration = -1;
		/// <summary>
		/// The tick count is computed once and cached; -1 means not yet computed.
		/// </summary>
		public int EstimatedDuration()
		{
			if (_estimatedTickDuration != -1)
				return _estimatedTickDuration;

			_estimatedTickDuration = NumberLibrary.Get().JourneyLengthToNumberOfTicks(approxDistance);
			return _estimatedTickDuration;
		}
	}
	public SceneTag from;
	public SceneTag to;
	public JourneySegment[] journey;
	public bool journeyCompleted;
	public int currentSegment;
	public string sceneHookFrom;
	public string sceneHookTo;

	[System.NonSerialized]
	public bool instanced;
	[System.NonSerialized]
	public NPCName whoIsJourneying;

	DoorHelper startDoor;
	DoorHelper endDoor;

	public NPCJourney Clone()
	{
		// instanced is non-serialized, so the copy gets it from this line and not from the
		// template.
		var o = Instantiate(this);
		o.instanced = true;
		return o;
	}

	public void Reverse()
	{
		if (!instanced)
		{
			Debug.Log("you forgot to clone template");
			return;
		}
		var tempFromScene = from;
		from = to;
		to = tempFromScene;
		// Swaps the scene endpoints and reverses the segment order in place on the cloned
		// instance.
		System.Array.Reverse(this.journey);
	}

	/// <summary>
	/// When a scene loads mid-segment, this places the NPC at the segment's progress fraction along
	/// the nav path from start to end.
	/// </summary>
	public Transform GetSegmentStartPoint_SceneLoaded(SceneTag scene)
	{
		if (journey[currentSegment].progress == 0)
			return GetSegmentStartPoint(scene);

		return PointBetweenPoints(GetSegmentStartPoint(scene), GetSegmentEndPoint(whoIsJourneying), journey[currentSegment].progress);
	}

	Transform helperTransform;
	/// <summary>
	/// Returns one reused helper Transform moved to the point, so every caller shares it. If the
	/// nav path is not complete, it returns startPoint.
	/// </summary>
	public Transform PointBetweenPoints(Transform startPoint, Transform endPoint, float value)
	{
		if (helperTransform == null)
		{
			helperTransform = new GameObject().transform;
		}

		if (startPoint == null || endPoint == null)
		{
			if (startPoint == null)
			{
				Debug.LogError("passed a null startpoint " + whoIsJourneying.ToString());
			}
			if (endPoint == null)
			{
				Debug.LogError("passed a null endpoint " + whoIsJourneying.ToString());
			}
			return helperTransform;
		}

		NavMeshPath path = new NavMeshPath();
		NavMesh.CalculatePath(startPoint.position, endPoint.position, -1, path);
		if (path.status != NavMeshPathStatus.PathComplete)
		{
			return startPoint;
		}
		helperTransform.position = PointBetweenPoints(path.corners, value);
		return helperTransform;
	}
	/// <summary>
	/// Walks along the polyline to the fraction value of its length. Example: corners
	/// (0,0,0),(4,0,0),(4,3,0) give a total of 7. With value 0.5 the target is 3.5, which falls in
	/// the first leg at 3.5/4=0.875, giving (3.5,0,0). With fewer than two corners it returns
	/// Vector3.zero.
	/// </summary>
	public static Vector3 PointBetweenPoints(Vector3[] corners, float value)
	{
		float totalDist = 0;
		for (int i = 0; i < corners.Length - 1; i++)
			totalDist += Vector3.Distance(corners[i], corners[i + 1]);

		var targetDist = (totalDist * Mathf.Clamp(value, 0, 1));
		float pointCount = 0;
		for (int i = 0; i < corners.Length - 1; i++)
		{
			var distBetweenThisAndNext = Vector3.Distance(corners[i], corners[i + 1]);
			pointCount += distBetweenThisAndNext;
			if (pointCount >= targetDist)
			{
				var pointCountNoW = pointCount - distBetweenThisAndNext;
				var forMonday = ((targetDist - pointCountNoW) / distBetweenThisAndNext);
				return Vector3.Lerp(corners[i], corners[i + 1], forMonday);
			}
		}
		return Vector3.zero;
	}

	/// <summary>
	/// The first segment starts at the stand hook named sceneHookFrom. Later segments start at the
	/// connection back toward the previous segment's scene. With a door, the side used depends on
	/// whether the segment has already progressed.
	/// </summary>
	public Transform GetSegmentStartPoint(SceneTag scene)
	{
		if (currentSegment == 0)
		{
			startDoor = null;
			return SceneDataLibrary.Get().GetSceneInfo(scene).GetStandHook(sceneHookFrom);
		}
		var conn = SceneData.instance.GetSceneConnection(journey[currentSegment - 1].scene);
		if (conn.door != null)
		{
			startDoor = conn.door;
			if (journey[currentSegment].progress > 0)
				return conn.door.EnterFromHere();
			return conn.door.GoIntoHere();
		}
		else
		{
			startDoor = null;
			return conn.transform.Find("npc");
		}
	}

	public void WalkMe(NPCController npc)
	{
		npc.WalkToHere(GetSegmentEndPoint(npc.whom), false, endDoor != null);
	}

	/// <summary>
	/// The last segment ends at the NPC's current standPoint hook, or null if that hook is not
	/// found. Earlier segments end behind the connection toward the next scene. endDoor set here
	/// decides how Tick ends the segment.
	/// </summary>
	public Transform GetSegmentEndPoint(NPCName forWhom)
	{
		if (currentSegment == journey.Length - 1)
		{
			endDoor = null;
			var hook = InteractionHook.Find(NPCStatus.Get(forWhom).standPoint);
			if (hook == null)
				return null;
			return hook.transform;
		}

		var conn = SceneData.instance.GetSceneConnection(journey[currentSegment + 1].scene);
		if (conn.door != null)
		{
			endDoor = conn.door;
			return conn.door.BehindEnterFromHere();
		}
		else
		{
			endDoor = null;
			return conn.transform.Find("npc");
		}
	}

	public void SegmentBegan(NPCController npcInScene)
	{
		var segment = journey[currentSegment];
		DialogueHandler.I().SetNPCScene(whoIsJourneying, segment.scene);
		// Spawns the NPC only when none exists and the segment's scene is the loaded one.
		if (npcInScene == null && ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == segment.scene)
		{
			ManagerSingleton<WorldManager>.I().InstanceNPC(whoIsJourneying, GetSegmentStartPoint(segment.scene), true, true);
			if (startDoor != null)
				startDoor.NPCIsExiting();
		}
	}

	public void ProgressByNPCInScene(NPCController npc)
	{
		// Hooks are cached per segment. If either cannot be found, progress jumps to 1. Progress
		// is only measured while the agent's path is running. It is the flattened share of the
		// start-to-end distance covered, never goes down, and counts as arrived within 0.4 units.
		// Example: start-to-end 10 and NPC 4 from the end gives 0.6.
		var segment = journey[currentSegment];
		if (segment.startHook == null)
			segment.startHook = GetSegmentStartPoint(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn());
		if (segment.endHook == null)
			segment.endHook = GetSegmentEndPoint(npc.whom);
		if (segment.endHook == null)
		{
			segment.progress = 1;
			return;
		}
		if (segment.startHook == null)//happens if door somehow is null or sumtime?
		{
			segment.progress = 1;
			return;
		}
		if (npc.agentDriver.followPathStatus != AgentDriver.followingPathStatus.running)
			return;
		var distBetweenSegments = HelperMonkey.FlattenedDistance(segment.startHook.position, segment.endHook.position);
		var distToNPC = HelperMonkey.FlattenedDistance(npc.transform.position, segment.startHook.position);
		var distFromNPCToEnd = HelperMonkey.FlattenedDistance(segment.endHook.position, npc.transform.position);
		var calcProgress = ((distBetweenSegments - distFromNPCToEnd) / distBetweenSegments);
		if (calcProgress > segment.progress)
			segment.progress = calcProgress;
		if (distFromNPCToEnd < 0.4f)
		{
			segment.progress = 1;
		}
	}
	public void Tick(NPCController npcInScene)
	{
		if (journeyCompleted)
			return;
		if (doorIsEndingSegment)
			return;

		var segment = journey[currentSegment];
		if (npcInScene != null && segment.scene == ServiceSingleton<GameManager>.I().WhatSceneAreWeIn())
		{
			ProgressByNPCInScene(npcInScene);
		}
		else
			segment.progress += (1f / (float)segment.EstimatedDuration());

		if (segment.progress >= 1f)
		{
			if (endDoor == null)
				EndSegment(npcInScene);
			else
			{
				// This flag stops further ticks until the door calls EndSegment, which clears it.
				doorIsEndingSegment = true;
				endDoor.EndJourneySegmentForNPC(this, npcInScene);
			}		
		}
	}

	bool doorIsEndingSegment;

	public void EndSegment(NPCController npc)
	{
		// SegmentBegan runs before SegmentEnded. SegmentEnded then clears both door references.
		currentSegment++;
		if (currentSegment > journey.Length - 1)//end
			journeyCompleted = true;
		else
			SegmentBegan(npc);
		SegmentEnded(npc, journeyCompleted);
		doorIsEndingSegment = false;
	}

	/// <summary>
	/// After the last segment, the live NPC switches to what its status says and faces its hook.
	/// Otherwise the live NPC, which has left this scene, is destroyed with its ooblets.
	/// </summary>
	public void SegmentEnded(NPCController npcInScene, bool lastSegmentCompleted)
	{
		if (npcInScene != null)
		{
			if (lastSegmentCompleted)
			{
				npcInScene.SwitchState(NPCStatus.Get(whoIsJourneying).WhatShouldNPCBeDoing());
				npcInScene.SetFaceToInteractionHook();
			}
			else
			{
				npcInScene.DestroySelfAndOoblets();
			}
		}
		endDoor = null;
		startDoor = null;
	}
}
