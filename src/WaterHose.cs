/*
 * Lets the player fill a selected watering can at a hose. A primary-button interaction with a
 * watering can queues FillCan to run when the interaction completes, and FillCan starts a short
 * cutscene coroutine.
 */
using System.Collections;
using UnityEngine;

public class WaterHose : MonoBehaviour, IInteractable
{
	public float duration = 1.5f;
	public float particleDuration = 1.5f;
	public ParticleSystem sys;
	public Transform playerHook;

	public bool CanBeInteractedWith()
	{
		return true;
	}

	public void DetermineAction(PlayerInteraction i)
	{
		if (i.btnPress == 0 && i.hotbarItem.ItemTagged(ItemTag.wateringCan))
		{
			i.completeAction += FillCan;
			i.animationTag = "fillingCan";
			i.SetDelay(0.1f);
			i.SetEndDelay(0f);
		}
	}

	private void FillCan(PlayerInteraction i)
	{
		StartCoroutine(FillCanRoutine(i));
	}

	public string[] FetchHeaders()
	{
		return new string[0];
	}

	/// <summary>
	/// Puts the game in the cutscene state, snaps the camera to the hose view, and plays sound and
	/// particles. It then stops the player's navigation, pins the player to playerHook and fills
	/// the can. After duration seconds it returns to the normal state and snaps the camera back to
	/// the player.
	/// </summary>
	private IEnumerator FillCanRoutine(PlayerInteraction i)
	{
		ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);
		CameraLerp.instance.ChangeTarget(transform);
		CameraLerp.instance.SwitchState("fillHose");
		CameraLerp.instance.InstantSnapToState();
		ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().watercanFillSound);
		UI_HotBar.RefreshIfInstanced();
		FillParticles();
		Player.instance.navMeshAgent.isStopped = true;
		Player.instance.transform.position = playerHook.position;
		Player.instance.transform.rotation = playerHook.rotation;
		ManagerSingleton<InventoryManager>.I().FillCan(i.hotbarItem.template as WateringCanItem);
		yield return new WaitForSeconds(duration);
		ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);
		CameraLerp.instance.DefaultState();
		CameraLerp.instance.ChangeTargetToPlayer();
		CameraLerp.instance.InstantSnapToState();
	}

	private void FillParticles()
	{
		// The particle system's main duration is set to particleDuration before it plays.
		ParticleSystem.MainModule mainModule = sys.main;
		mainModule.duration = particleDuration;
		sys.Play();
	}
}
