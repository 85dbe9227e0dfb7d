/*
 * Plays the arrival cutscene at the trash chute once a scene load has ended. The static
 * EndLoadScene finds the instance in the scene and starts the Cutscene coroutine. The coroutine
 * puts the game into cutscene state, shakes the chute and plays its sound, and pins the player to
 * playerHook with a custom idle. After about 3.1 seconds of animator and particle steps it moves
 * the player to playerExitHook and restores the first default idle. Finally it loads the ooblets
 * for the current scene transition and hands control and camera back.
 */
using UnityEngine;
using System.Collections;

public class BugnleMineTrashChute : MonoBehaviour
{
	[SerializeField]
	private Transform playerHook, playerExitHook, cameraHook;
	[SerializeField]
	private CameraSetting cameraSetting;
	[SerializeField]
	private PlayerAnimationLibrary.AnimationIdleHolder clip;
	[SerializeField]
	private AudioProperties sound;
	[SerializeField]
	private Animator trashChuteAnimator, cutsceneAnimator;
	[SerializeField]
	private GameObject particlesGrp;

	void Awake ()
	{
		// The particles stay hidden until the cutscene turns them on 2.1 seconds in.
		particlesGrp.SetActive (false);
	}

	internal static void EndLoadScene ()
	{
		// FindObjectOfType returns null when no chute is in the scene, so calling this from a
		// scene without one throws.
		FindObjectOfType<BugnleMineTrashChute> ().EndLoadSceneInst ();
	}

	private void EndLoadSceneInst ()
	{
		StartCoroutine (Cutscene ());
	}

	IEnumerator Cutscene ()
	{
		ServiceSingleton<GameManager>.I ().TransitionState (GameManager.GameState.cutscene, 0f);
		
		trashChuteAnimator.SetBool ("shaking", true);
		ServiceSingleton<AudioManager>.I ().Play2D (sound, 1f, 1f);
		
		// After a load the player may not exist yet, so one is made at the hook before the code
		// below uses Player.instance.
		if (!Player.HasInstance)
		{
			ServiceSingleton<GameManager>.I ().MakePlayer (playerHook.position, Quaternion.identity);
		}

		Player.instance.DisableForBeingMovedInCode (true, true);
		// Parenting makes the player follow the hook while the chute animates; the local position
		// and rotation are zeroed so the player sits exactly on it.
		Player.instance.transform.parent = playerHook;
		Player.instance.transform.localPosition = Vector3.zero;
		Player.instance.transform.localRotation = Quaternion.identity;
		Player.instance.PA ().OverrideIdleAnimation (clip);

		CameraLerp.InstantSwitch (cameraHook, cameraSetting);

		yield return new WaitForSeconds (2f);

		cutsceneAnimator.SetTrigger ("animate");
		trashChuteAnimator.SetBool ("shaking", false);
		
		yield return new WaitForSeconds (0.1f);
		
		particlesGrp.SetActive (true);
		
		yield return new WaitForSeconds (1f);

		// The player is unparented first so the world position and rotation set next are not taken
		// relative to the hook.
		Player.instance.transform.parent = null;
		Player.instance.transform.position = playerExitHook.position;
		Player.instance.transform.rotation = playerExitHook.rotation;
		Player.instance.PA ().OverrideIdleAnimation (PlayerAnimationLibrary.Get ().playerIdles [0]);

		ManagerSingleton<OobletManager>.I ().LoadTheBabies (ServiceSingleton<GameManager>.I ().sceneTransition);
		ServiceSingleton<GameManager>.I ().GoToNormalState ();
		Player.instance.ResumePlayerControl ();
		CameraLerp.InstantDefault ();
	}
}
