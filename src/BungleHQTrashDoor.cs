/*
 * A trash door that, once EventChain_BungleHQ reports it unlocked, sends the player down a chute
 * into the bungleMine scene. UseTrashChute starts the Cutscene coroutine. The coroutine enters
 * cutscene state, opens the door and fades to black. It then pins the player to playerParentTr and
 * points the camera at cameraTargetTr while the screen fades back. After a 2.5 second
 * frame-by-frame wait it fades to black again, restores normal state and the default camera, and
 * starts a load with the trashChute travel mode.
 */
using UnityEngine;
using System.Collections;

public class BungleHQTrashDoor : MonoBehaviour, IInteractable
{
	[SerializeField]
	private Transform playerParentTr;
	[SerializeField]
	private Transform cameraTargetTr;
	[SerializeField]
	private PlayerAnimationLibrary.AnimationIdleHolder clip;
	[SerializeField]
	private AudioProperties sound;

	[SerializeField]
	private CameraSetting camera;

	private Animator anim;

	void Awake ()
	{
		anim = GetComponentInChildren<Animator> ();
	}

	public void DetermineAction (PlayerInteraction i)
	{
		if (i.btnPress == 0)
		{
			i.completeAction += UseTrashChute;
		}
	}

	public bool CanBeInteractedWith ()
	{
		return EventChain_BungleHQ.TrashUnlocked ();
	}

	public string[] FetchHeaders ()
	{
		return new string[]{};
	}

	public void UseTrashChute (PlayerInteraction interact)
	{
		// Cutscene sets the cutscene state first, so a second interaction during the sequence
		// returns here and does not start a second coroutine.
		if (ServiceSingleton<GameManager>.I ().currentState == GameManager.GameState.cutscene)return;
		StartCoroutine (Cutscene ());
	}

	Timer mTimer = new Timer ();
	WaitForEndOfFrame mWaitFrame = new WaitForEndOfFrame ();

	IEnumerator Cutscene ()
	{
		ServiceSingleton<GameManager>.I ().TransitionState (GameManager.GameState.cutscene, 0f);
		ServiceSingleton<AudioManager>.I ().Play2D (sound, 1f, 1f);
		anim.SetTrigger ("open");
		// The door animation and sound run under this fade, and the coroutine waits for the fade
		// to finish before moving the player.
		yield return StartCoroutine (FadeInFadeOut.I ().BeginFadeToBlack (0.5f, 0.5f, FadeInFadeOut.fademode.circle));

		// This fade-in is not awaited, so the player and camera setup below happens while the
		// screen is clearing.
		StartCoroutine (FadeInFadeOut.I ().BeginFadeToNotBlack (0.3f, 0f, FadeInFadeOut.fademode.circle));
		
		Player.instance.DisableForBeingMovedInCode (true);
		Player.instance.transform.SetParent (playerParentTr);
		Player.instance.transform.localPosition = Vector3.zero;
		Player.instance.transform.localRotation = Quaternion.identity;
		Player.instance.PA().OverrideIdleAnimation (clip);

		CameraLerp.instance.ChangeTarget (cameraTargetTr);
		CameraLerp.instance.SwitchState (camera);
		mTimer.StartTimer (2.5f);
		// The timer is ticked once per end of frame, so this waits about 2.5 seconds of frame
		// time.
		while (!mTimer.IsFinished ())
		{
			mTimer.OnTick ();
			yield return mWaitFrame;
		}

		yield return StartCoroutine (FadeInFadeOut.I ().BeginFadeToBlack (0.5f, 0.5f, FadeInFadeOut.fademode.circle));

		ServiceSingleton<GameManager>.I ().TransitionState (GameManager.GameState.normal, 0f);
		CameraLerp.instance.DefaultState ();
		// The transition and its flag are set before BeginLoadScene, which runs the load using
		// GameManager's current sceneTransition.
		ServiceSingleton<GameManager>.I ().sceneTransition = new SceneTransition (SceneTag.bungleMine, 0.4f, 0.4f, SceneTransition.TravelMode.trashChute);
		ServiceSingleton<GameManager>.I ().sceneTransition.enterNormalMode = false;
		ServiceSingleton<GameManager>.I ().BeginLoadScene ();
	}
}
