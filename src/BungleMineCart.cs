/*
 * A mine cart that carries the player to the bungleFactory scene. Interaction is allowed from mine
 * stage 8 on, and not while a ride is running. Cutscene fades out, triggers the cart's ride
 * animation and pins the player to playerJumpInTr. It then steps through the cameras array shot by
 * shot, waiting each shot's waitTime, and starts a minecart load with enterNormalMode cleared. The
 * private sound and face methods read the shared mAudioSrc and mDropSrc. OnStartPlayerGetInSound
 * also makes every other cart fade out its audio through StopSounds.
 */
using UnityEngine;
using System.Collections;

public class BungleMineCart:MonoBehaviour, IInteractable
{
	[System.Serializable]
	public class CameraContext
	{
		public Transform target;
		public CameraSetting setting;
		public float waitTime;
	}

	[SerializeField]
	private float spawnDelay;
	[SerializeField]
	private AnimationClip getInCartClip;
	[SerializeField]
	private Transform playerJumpInTr;
	[SerializeField]
	private DialogueGroup.DialogueEmote emote;
	[SerializeField]
	private Color gooColor;
	[SerializeField]
	private CameraContext[] cameras;

	[SerializeField]
	private AudioProperties defaultSound;
	[SerializeField]
	private AudioProperties liquidDropSound;
	[SerializeField]
	private AudioProperties playerGetInSound;
	[SerializeField]
	private AudioProperties playerReactionSound;

	private AudioSource mAudioSrc;
	private Animator anim;
	/// <summary>
	/// Set true for the whole Cutscene so CanBeInteractedWith refuses a second ride meanwhile.
	/// </summary>
	private bool ridingCart = false;

	Timer mTimer = new Timer ();
	WaitForEndOfFrame mWaitFrame = new WaitForEndOfFrame ();

	/// <summary>
	/// A timer separate from mTimer, so a sound fade and the ride's camera waits can run at the
	/// same time.
	/// </summary>
	private Timer mAudioFade = new Timer ();
	private AudioSource mDropSrc;

	void Awake ()
	{
		anim = GetComponentInChildren<Animator> ();
		mAudioSrc = gameObject.GetComponentInChildren<AudioSource>();
	}

	void OnEnable ()
	{
		// spawnDelay is passed as normalized time, so 0.5 starts the state halfway through its
		// clip.
		anim.Play (anim.GetNextAnimatorStateInfo (0).fullPathHash, 0, spawnDelay);
	}
	
	public void DetermineAction (PlayerInteraction i)
	{
		if (i.btnPress == 0)
		{
			i.completeAction += MineCart;
		}
	}

	public void MineCart (PlayerInteraction interact)
	{
		StartCoroutine (Cutscene ());
	}

	IEnumerator Cutscene ()
	{
		ridingCart = true;
		ServiceSingleton<GameManager>.I ().TransitionState (GameManager.GameState.cutscene, 0f);

		yield return StartCoroutine (FadeInFadeOut.I ().BeginFadeToBlack (0.5f, 0.5f, FadeInFadeOut.fademode.circle));
		
		anim.SetTrigger ("playerRide");
		// This fade-in is not awaited; the player is moved into the cart while the screen clears.
		StartCoroutine (FadeInFadeOut.I ().BeginFadeToNotBlack (0.3f, 0f, FadeInFadeOut.fademode.circle));
		Player.instance.DisableForBeingMovedInCode (true);
		Player.instance.transform.SetParent (playerJumpInTr);
		Player.instance.transform.localPosition = Vector3.zero;
		Player.instance.transform.localRotation = Quaternion.identity;

		for (int i = 0; i < cameras.Length; ++i)
		{
			CameraContext camCtxt = cameras [i];
			// The get-in loop starts with the second shot; with fewer than two entries in cameras
			// it never plays.
			if (i == 1)
			{
				Player.instance.PA ().PlayLoopedAction (getInCartClip);
			}
			CameraLerp.instance.ChangeTarget (camCtxt.target);
			CameraLerp.instance.SwitchState (camCtxt.setting);

			mTimer.StartTimer (camCtxt.waitTime);
			while (!mTimer.IsFinished ())
			{
				mTimer.OnTick ();
				yield return mWaitFrame;
			}
		}

		CameraLerp.instance.ChangeTarget (Player.instance.transform);
		CameraLerp.instance.DefaultState ();
		
		ServiceSingleton<GameManager>.I ().TransitionState (GameManager.GameState.cutscene_noFrame, 0f);
		// Realtime wait, so it lasts 1.3 seconds even if the time scale changes.
		yield return new WaitForSecondsRealtime (1.3f);
		
		ServiceSingleton<GameManager>.I ().sceneTransition = new SceneTransition (SceneTag.bungleFactory, 0.4f, 0.4f, SceneTransition.TravelMode.minecart);
		ServiceSingleton<GameManager>.I ().sceneTransition.enterNormalMode = false;
		ServiceSingleton<GameManager>.I ().BeginLoadScene ();
		
		// Cleared only after the load has been started, and followed by telling the mine event
		// chain that the cart was used.
		ridingCart = false;
		EventChain_BungleMine.instance.UsedMineCart ();
	}

	private void ChangeFace ()
	{
		var faceAnimator = Player.instance.transform.GetComponentInChildren<FaceAnimator> ();
		// The emote enum value is used as an index into the face's emotion list, so its order must
		// match that list.
		faceAnimator.PlayThisFace (faceAnimator.faceData.emotion [(int)emote], false);
		Player.instance.ModifyColor (gooColor);
	}

	public bool CanBeInteractedWith ()
	{
		if (ridingCart)return false;
		return (int)EventChain_BungleMine.GetES () >= 8 ? true : false;
	}

	public string[] FetchHeaders ()
	{
		return new string[]{};
	}
	
	private void OnStartSound ()
	{
		ServiceSingleton<AudioManager>.I ().Play3D_SrcSupplied (defaultSound, mAudioSrc, 1f, 1f);
	}
	private void OnDropSound ()
	{
		mDropSrc = ServiceSingleton<AudioManager>.I ().Play3D (liquidDropSound, mAudioSrc.transform.position, 1f, 1f);
		// The returned source is kept so _StopSounds can fade it as well; its audible range is
		// capped at 15 units.
		mDropSrc.maxDistance = 15f;
	}
	private void OnStartPlayerGetInSound ()
	{
		// Every cart other than this one fades its audio over one second, so only the boarded
		// cart's sounds keep playing.
		BungleMineCart[] carts = FindObjectsOfType<BungleMineCart> ();
		for (int i = 0; i < carts.Length; ++i)
		{
			if (carts [i] == this)continue;
			carts [i].StopSounds ();
		}
		ServiceSingleton<AudioManager>.I ().Play2D_SrcSupplied (mAudioSrc, playerGetInSound, 1f, 1f);
		ServiceSingleton<AudioManager>.I ().Play2D (playerReactionSound, 1f, 1f);
	}

	public void StopSounds ()
	{
		StartCoroutine (_StopSounds ());
	}

	IEnumerator _StopSounds ()
	{
		mAudioFade.StartTimer (1f);
		// The starting volumes are captured once, and each frame lerps linearly from them to zero
		// using the timer's completion fraction. At t = 0.5 a volume of 0.8 is 0.4. The volumes
		// are left at zero afterwards.
		float volStart = mAudioSrc.volume;
		// mDropSrc is null until OnDropSound has run, so the drop volume is only faded when it
		// exists.
		float volDropStart = mDropSrc != null ? mDropSrc.volume : 0f;
		while (!mAudioFade.IsFinished ())
		{
			mAudioFade.OnTick ();
			var t = mAudioFade.GetCompletePercent();
			
			mAudioSrc.volume = Mathf.Lerp (volStart, 0f, t);
			if (mDropSrc != null)
			{
				mDropSrc.volume = Mathf.Lerp (volDropStart, 0f, t);
			}
			
			yield return null;
		}
	}
}
