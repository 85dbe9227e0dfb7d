/*
 * Changes the camera as the player nears a scene exit and loads leadsToScene when they reach it.
 * State 0 is idle, state 1 means the player is inside indicationRadii with camSet and camTarget
 * applied, and state 2 means a switch radius was entered and the load began. Positions are
 * compared on the flat ground plane, and only in the normal game state. Static helpers keep a list
 * of blocked scenes in WorldManager, and while this exit's scene is on that list, Update does
 * nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class AreaTriggerToScene3 : MonoBehaviour 
{
	public Transform[] indicationRadii;
	public Transform[] switchRadii;

	CameraSetting lastKnownSetting;
	Transform lastKnownCameraTarget;
	public CameraSetting camSet;
	public Transform camTarget;

	bool sceneIsChanging;

	public SceneTag leadsToScene;

	int state; // 0 = default. 1 = indication triggered. 2 = switching scene
	void Update()
	{
		if (sceneIsChanging) return;

		if (SceneIsBlocked()) return;

		if (state == 0)
		{
			if (PlayerIsInsideTrigger(indicationRadii))
			{
				state = 1;
				SwitchState();
			}
			else if (PlayerIsInsideTrigger(switchRadii))
			{
				// While EventChain_AfterHq reports the limited state in this scene, the player
				// speaks the farm-blocked line instead, and the state stays unchanged.
				if (ServiceSingleton<GameManager>.I().currentScene == SceneTag.newBadgetown_whitebox && EventChain_AfterHq.InLimitedGameState())
				{
					DialogueHandler.I().JustSpeak(NPCName.playersOwnThoughts, EventLibrary.Get().farmBlockedDialogue, DialogueHandler.ZoomType.cutscene, DialogueHandler.TravelMode.playerStay);
					return;
				}

				state = 2;
				SwitchState();
			}
		}
		else if (state == 1)
		{
			if (!PlayerIsInsideTrigger(indicationRadii))
			{
				state = 0;
				SwitchState();
			}
			else if (PlayerIsInsideTrigger(switchRadii))
			{
				if (ServiceSingleton<GameManager>.I().currentScene == SceneTag.newBadgetown_whitebox && EventChain_AfterHq.InLimitedGameState())
				{
					DialogueHandler.I().JustSpeak(NPCName.playersOwnThoughts, EventLibrary.Get().farmBlockedDialogue, DialogueHandler.ZoomType.cutscene, DialogueHandler.TravelMode.playerStay);
					return;
				}

				state = 2;
				SwitchState();
			}
		}
	}

	public bool SceneIsBlocked()
	{
		return SceneBlocked(leadsToScene);
	}

	public static bool SceneBlocked(SceneTag which)
	{
		if (ManagerSingleton<WorldManager>.I().blockedScenes == null) return false; 

		return ManagerSingleton<WorldManager>.I().blockedScenes.Contains(which);
	}

	public static void BlockThisScene(SceneTag scene)
	{
		// Creates the list on first use and skips duplicates, so one UnblockThisScene call clears
		// a scene.
		if (ManagerSingleton<WorldManager>.I().blockedScenes == null)
		{
			ManagerSingleton<WorldManager>.I().blockedScenes = new List<SceneTag>();
		}

		if (ManagerSingleton<WorldManager>.I().blockedScenes.Contains(scene)) return;

		ManagerSingleton<WorldManager>.I().blockedScenes.Add(scene);
	}

	public static void UnblockThisScene(SceneTag scene)
	{
		if (ManagerSingleton<WorldManager>.I().blockedScenes == null)
		{
			return;
		}

		if (ManagerSingleton<WorldManager>.I().blockedScenes.Contains(scene))
		{
			ManagerSingleton<WorldManager>.I().blockedScenes.Remove(scene);
		}
	}

	void SwitchState()
	{
		if (state == 0)
		{
			// Restores the camera that was active before the player entered the indication zone;
			// if none was saved yet, it falls back to the default setting following the player.
			if (lastKnownSetting != null)
			{
				CameraLerp.instance.SwitchState(lastKnownSetting);
				CameraLerp.instance.ChangeTarget(lastKnownCameraTarget);
			}
			else
			{
				CameraLerp.instance.DefaultState();
				CameraLerp.instance.ChangeTargetToPlayer();
			}

		}
		if (state == 1)
		{
			lastKnownSetting = CameraLerp.instance.cameraSetting;
			lastKnownCameraTarget = CameraLerp.instance.cameraTarget;

			// Keeps the current camera orientation while applying camSet's other values.
			camSet.orientation = lastKnownSetting.orientation;
			CameraLerp.instance.SwitchState(camSet);
			CameraLerp.instance.ChangeTarget(camTarget);
		}
		if (state == 2)
		{
			SwitchScene();
		}
	}

	void SwitchScene()
	{
		// If a transition is already pending, this one is skipped and sceneIsChanging is not set.
		if(ServiceSingleton<GameManager>.I().sceneTransition != null)
		{
			return;
		}

		ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);

		sceneIsChanging = true;

		ServiceSingleton<GameManager>.I().sceneTransition = new SceneTransition(leadsToScene, 0.4f, 0.4f, SceneTransition.TravelMode.walk);
		ServiceSingleton<GameManager>.I().BeginLoadScene();
	}

	bool PlayerIsInsideTrigger(Transform[] radii)
	{
		if (ServiceSingleton<GameManager>.I().currentState != GameManager.GameState.normal) return false;
		if (!Player.HasInstance)
			return false;

		Vector3 playerPos = Player.instance.transform.position;
		// Height is ignored, so a player on a ledge above a radius still counts by horizontal
		// distance.
		playerPos.y = 0;

		for (int i = 0; i < radii.Length; i++)
		{
			Vector3 radiusPos = radii[i].transform.position;
			radiusPos.y = 0;
			if (Vector3.Distance(radiusPos, playerPos) < radii[i].lossyScale.x * 0.5f)
			{
				return true;
			}
		}
		return false;
	}
}
