/*
 * Runs the cart arrival in the factory scene, and takes the player back to the mine on
 * interaction. The static LoadScene starts a minecart load into bungleFactory. The static
 * EndLoadScene finds this instance and calls EndLoadSceneInst. That method plays the stop sound
 * and particles and starts the first bounce machine. It also pins the player in the cart with a
 * custom idle, snaps the camera, and tweens the cart from cartFrom to cartTo over time seconds
 * along curve. PlayerGetOut then waits 2 seconds, puts the player at playerHook2 with the
 * getting-out clip, and after wait2 seconds hands control back and stops the machine again.
 */
using UnityEngine;
using System.Collections;
using Prime31.ZestKit;

public class CartArriver : MonoBehaviour, IInteractable
{
	public Transform cart;
	public Transform cameraHook;
	public Transform bucket;

	public AudioProperties stopSound;

	private DoorToScene doorToScene;
	public float time = 1f;

	public CameraSetting cameraSetting;
	public CameraSetting cameraSetting2;
	public Transform cartFrom;
	public Transform cartTo;
	public AnimationCurve curve;
	public PlayerAnimationLibrary.AnimationIdleHolder clip;
	public Transform playerHook;

	public Transform playerHook2;
	public float wait2;
	public AnimationClip animationClip;

	void Awake ()
	{
		// The cart starts at its resting spot, and the particles stay off until an arrival plays
		// them.
		cart.position = cartTo.position;
		foreach (ParticleSystem b in GetComponentsInChildren<ParticleSystem> ())
			b.Stop ();
		doorToScene = GetComponent<DoorToScene> ();
	}

	public bool CanBeInteractedWith ()
	{
		// Interaction opens once the factory stage value is 2 or more.
		return (int)EventChain_BungleFactory.GetES () < 2 ? false : true;
	}

	public void DetermineAction (PlayerInteraction i)
	{
		if (i.btnPress == 0)
		{
			i.completeAction += ReturnToCave;
		}
	}

	private void ReturnToCave (PlayerInteraction i)
	{
		// Walk mode is used here, with no change to enterNormalMode.
		ServiceSingleton<GameManager>.I ().sceneTransition = new SceneTransition (SceneTag.bungleMine, 0.4f, 0.4f, SceneTransition.TravelMode.walk);
		ServiceSingleton<GameManager>.I ().BeginLoadScene ();
	}

	public string[] FetchHeaders ()
	{
		return new string[]{};
	}

	public void SceneEnter ()
	{
	}

	public static void LoadScene ()
	{
		// Sets up the same bungleFactory minecart transition that the mine cart uses before it
		// loads.
		ServiceSingleton<GameManager>.I ().sceneTransition = new SceneTransition (SceneTag.bungleFactory, 0.4f, 0.4f, SceneTransition.TravelMode.minecart);
		ServiceSingleton<GameManager>.I ().sceneTransition.enterNormalMode = false;
		ServiceSingleton<GameManager>.I ().BeginLoadScene ();
	}
	
	internal static void EndLoadScene ()
	{
		FindObjectOfType<CartArriver> ().EndLoadSceneInst ();
	}
	
	public void EndLoadSceneInst ()
	{
		var instrans = ServiceSingleton<GameManager>.I ().sceneTransition._modeOfTravel;
		
		ServiceSingleton<AudioManager>.I ().Play2D (stopSound, 1f, 1f);
		foreach (ParticleSystem b in GetComponentsInChildren<ParticleSystem> ())
			b.Play ();
		// Only the first entry of bounceMachines is started here and stopped again at the end of
		// PlayerGetOut.
		GetComponentInChildren<FactoryMachineMotion> ().bounceMachines [0].stopped = false;
		
		ServiceSingleton<GameManager>.I ().TransitionState (GameManager.GameState.cutscene, 0f);
		if (!Player.HasInstance)
			ServiceSingleton<GameManager>.I ().MakePlayer (cart.position, Quaternion.identity);
		Player.instance.DisableForBeingMovedInCode (true, true);
		Player.instance.transform.parent = playerHook;
		Player.instance.transform.localPosition = Vector3.zero;
		Player.instance.transform.localRotation = Quaternion.identity;
		Player.instance.PA ().OverrideIdleAnimation (clip);
		CameraLerp.InstantSwitch (cameraHook, cameraSetting);

		// The cart jumps to cartFrom and tweens back to cartTo. With the default time of 1 it has
		// arrived before the player gets out at the 2 second mark.
		cart.position = cartFrom.position;
		cart.ZKpositionTo (cartTo.position, time).setAnimationCurve (curve).start ();

		StartCoroutine (PlayerGetOut ());
	}

	IEnumerator PlayerGetOut ()
	{
		yield return new WaitForSeconds (2f);
		
		// The player is unparented before the world position is set, so playerHook2 gives the
		// exact exit pose.
		Player.instance.transform.parent = null;
		Player.instance.transform.position = playerHook2.position;
		Player.instance.transform.rotation = playerHook2.rotation;
		Player.instance.PA ().OverrideIdleAnimation (PlayerAnimationLibrary.Get ().playerIdles [0]);
		Player.instance.PA ().QuickPlayClip (animationClip, true);
		CameraLerp.InstantSwitch (Player.instance.transform, cameraSetting2);
		yield return new WaitForSeconds (wait2);

		ServiceSingleton<GameManager>.I ().GoToNormalState ();
		Player.instance.ResumePlayerControl ();
		CameraLerp.InstantDefault ();
		GetComponentInChildren<FactoryMachineMotion> ().bounceMachines [0].stopped = true;
	}
}
