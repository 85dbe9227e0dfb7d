/*
 * Runs the post-battle reward scene for the primary wild ooblet. Go sets going and starts
 * FullRoutine, which walks the ooblet to the arena centre and asks whether to take its seed.
 * Confirming plays a cutscene of the player petting the ooblet, then a dialogue line, then
 * NextPart, which reveals the seed mesh and item panel; cancelling only clears going. Going
 * reports whether the sequence is still active, and End destroys the object.
 */
using UnityEngine;
using System.Collections;

public class BattleRewarder : ManagerSingleton<BattleRewarder>
{
	/// <summary>
	/// True from Go until the seed panel closes or the dialog is cancelled.
	/// </summary>
	private bool going;

	public static TextObject getSeed;
	public static TextObject areYouDone;
	public static TextObject goodJob;
	
	protected override bool Persistent
	{
		get
		{
			return false;
		}
	}

	public static void LocalizeStrings()
	{
		getSeed = TextObject.Create ("UI_BattlePlanner/getSeedConf", "Get seed from {0}?");
		areYouDone = TextObject.Create ("UI_BattlePlanner/areYouDone", "Are you done here?");
		goodJob = TextObject.Create ("UI_BattlePlanner/goodJob", "Good job little {0}, you did great!");
	}
	
	public void Go()
	{
		going = true;
		StartCoroutine (FullRoutine());
	}
	
	Transform centre;
	
	BattleableOoblet oob;
	OobletController oc;
	
	/// <summary>
	/// Caches centre, oob and oc, which the later routines reuse, so JustGetSeed and NextPart need
	/// this to have run first.
	/// </summary>
	IEnumerator FullRoutine()
	{
		centre = ManagerSingleton<BattleHandler>.I().GetArena().Find("battleArena_centre");

        oob = ManagerSingleton<BattleHandler>.I().BD().GetPrimaryWildOoblet();

		oc = oob.oob.oobletInWorld.GetComponent<OobletController>();

		yield return StartCoroutine (GoToCenter ());

		string actualThing = BattleRewarder.getSeed.ToString(oob.oob.oobletType.visualName_obj);

		UI_ConfirmationDialog ui = ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>();
		ui.Init(actualThing, -290f);
		// The handlers are added after Init. Confirming continues the sequence, while cancelling
		// only ends it.
		UI_ConfirmationDialog.instance.action += JustGetSeed;
		UI_ConfirmationDialog.instance.cancelAction += ConfirmCancelledTreabie;

	}

	public bool Going()
	{
		return going;
	}

	public void ConfirmCancelledTreabie()
	{
		going = false;
	}

	public void JustGetSeed()
	{
		StartCoroutine (JustGetSeed_Routine());
	}

	IEnumerator JustGetSeed_Routine()
	{
		ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene, 0f);

		
		Player.instance.PA().OverrideIdleAnimation(PlayerAnimationLibrary.Get().playerIdles[0]);


		// The player stands one unit forward and one unit right of the centre, facing it.
		Vector3 pos = centre.position + centre.forward + centre.right;

		Player.instance.SetPathTargetWithFixedOrientation(pos, centre.position);

		while (Player.instance.ReachedTarget() == false) 
		{
			yield return null;
		}


		yield return new WaitForSeconds(0.5f);

		Player.instance.PA().PlayClip("pettingOoblet", 1f);
		CameraLerp.instance.Zoom(2f, true);

		yield return new WaitForSeconds(0.5f);
		

		yield return new WaitForSeconds(2f);
		CameraLerp.instance.Zoom(-2f, true);

		// The name comes from the controller's stats and reaches the dialogue through the
		// [replaceMeBattle] replacer.
		string aye = goodJob.ToString (oc.stats.oobletType.visualName_obj);

		DialogueHandler.I().AddStringReplacer("[replaceMeBattle]", aye );

		DialogueHandler.I().JustSpeak(
			NPCName.playersOwnThoughts,
			NPCLibrary.Get().postBattleReward_player,
			DialogueHandler.ZoomType.none,
			DialogueHandler.TravelMode.playerStay
		);


		oc.PlayStarjump();
		oc.OverrideIdle(OobletLibrary.Get().danceIdles[0], 1f);

		yield return new WaitForSeconds(0.5f);

		// Waits until the dialogue started above is over before the seed reveal.
		while (ServiceSingleton<GameManager>.I().currentState == GameManager.GameState.dialogue) 
		{
			yield return null;
		}

		StartCoroutine (NextPart ());


	}


	IEnumerator GoToCenter()
	{
		oc.GoHere(centre, false);
		
		CameraLerp.instance.ChangeTarget(centre, false);
		CameraLerp.instance.SwitchState("Battle_getSeed");
		CameraLerp.instance.InstantSnapToState();

		oc.OverrideIdle(OobletLibrary.Get().shiver, 1f);

		while (oc.ReachedTarget() == false)
		{
			yield return null;
		}	
	}

	IEnumerator NextPart()
	{
        CameraLerp.instance.ChangeTarget(centre, false);
        CameraLerp.instance.SwitchState("Battle_getSeed2");
        CameraLerp.instance.InstantSnapToState();

        yield return new WaitForSeconds(0.75f);

		oc.PlayStarjump();

		AudioLibrary.Get().sadOoblet.Play();
		
		yield return new WaitForSeconds(1f);


		CollectableItem seed = oc.stats.GetSeed_PostBattle();
		

		GameObject obj = PoopMesh(	seed.mesh, centre);

		AudioLibrary.Get().raspberry.Play();

		yield return new WaitForSeconds(1f);

		ManagerSingleton<UIManager>.I().GetPanel<UI_JunkGet_Simple>().Go(seed, true);

		// The panel's static instance becoming null means it has closed. Only then is going
		// cleared.
		while (UI_JunkGet_Simple.instance != null)
		{
			yield return null;
		}


		going = false;
	}

	public void End()
	{
		Destroy(this.gameObject);
	}

	/// <summary>
	/// Spawns the seed mesh just in front of the centre and fits its bounds to 0.45. It then grows
	/// from zero scale with a back-out ease, and can optionally spin and destroy itself.
	/// </summary>
	private GameObject PoopMesh(Mesh seedMesh, Transform centre, bool spin = true, bool autoDestroy = true, Texture2D texture = null)
	{
		Transform trans = null;

		if (texture == null)
		{
			trans = HelperMonkey.MakeMesh(seedMesh).transform;
		}
		else
		{
			trans = HelperMonkey.MakeMesh(seedMesh, texture, null).transform;
		}



		trans.transform.position = centre.position + centre.forward * 0.4f + Vector3.up * 0.05f;		
		trans.transform.rotation = Quaternion.Euler(new Vector3(0f, 180f, 0f));


		HelperMonkey.I().MaxBoundsMesh(trans.gameObject, 0.45f);

		


		// Captured after bounds fitting, so the grow tween ends at the fitted size.
		Vector3 desiredScale = trans.localScale;


		trans.localScale = Vector3.zero;
		trans.transform.ZKlocalScaleTo(desiredScale).setEaseType(Prime31.ZestKit.EaseType.BackOut).start();



		if (spin)
		{
			SpinAThing sat = trans.gameObject.AddComponent<SpinAThing>();
			sat.speed = 200f;
			sat.x = true;
			sat.y = true;
		}

		GameObject.Instantiate (GraphicsLibrary.Get().getPoof, trans.transform.position, Quaternion.identity);

		if (autoDestroy)
		{
			trans.gameObject.AddComponent<BattleSeedDestroyer>().BattleSeedDestroy();
		}
		return trans.gameObject;
	}
}
