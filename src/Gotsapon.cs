/*
 * Runs a capsule machine the player can use. It finds its item pool by matching the GameObject's
 * name against the library's gotsapon entries. Interacting moves into a cutscene camera and opens
 * a panel with a reference back to this machine; the panel calls Gimme, which plays the machine
 * animation, draws an allowed item, shows it and then calls Exit to restore the camera and normal
 * play.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static ItemLibrary;

public class Gotsapon : MonoBehaviour, IInteractable
{
	[System.NonSerialized]GotsaponData dat;
	public RandomizationHelper possibleItems
	{
		get
		{
			// The search repeats on every access until a match is found; with no matching name the
			// result is null.
			if(dat==null)
            {
				for (int i = 0; i < ItemLibrary.Get().gotsapons.Length; i++)
                {
					if(ItemLibrary.Get().gotsapons[i].name == gameObject.name)
                    {
						dat = ItemLibrary.Get().gotsapons[i];
						break;
                    }
                }
            }
			if(dat!=null)
            {
				return dat.possibleItems;
            }
			return null;
        }
	}
	public bool CanBeInteractedWith()
	{
		return true;
	}

	public void DetermineAction(PlayerInteraction i)
	{
		switch (i.btnPress)
		{
		case 0:
			i.completeAction += OpenGotsaponUI;
			break;
		}
	}

	public string[] FetchHeaders()
	{
		return new string[0];
	}

	public void OpenGotsaponUI(PlayerInteraction i)
	{
		StartCoroutine(OpenGotsaponUIR());
	}

	private IEnumerator OpenGotsaponUIR()
	{
		AudioSequence gotsaponInteractSound = AudioLibrary.Get().gotsaponInteractSound;
		ServiceSingleton<AudioManager>.I().PlaySequence(gotsaponInteractSound);
		ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);
		CameraLerp.instance.ChangeTarget(base.transform);
		CameraLerp.instance.SwitchState("gotsapon");
		CameraLerp.instance.InstantSnapToState();
		// The one-second wait lets the camera settle before the panel appears.
		yield return new WaitForSeconds(1f);
		ManagerSingleton<UIManager>.I().GetPanel<UI_Gotsapon_New>(null, 0, 45).Init(this);
	}
	public void Exit()
	{
		CameraLerp.instance.DefaultState();
		CameraLerp.instance.ChangeTargetToPlayer();
		CameraLerp.instance.InstantSnapToState();
		ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);
	}
	public void Gimme()
	{
		StartCoroutine(GimmeR());
    }
	public bool CanBeGot(CollectableItem itm)
    {
		// With no collection statistics yet, every item counts as obtainable.
		if(ManagerSingleton<Stats.Statistics>.I().itemsPlayerHasCollected == null)
        {
			return true;
        }
		if(itm.IsSingularOwn())
        {
            if (ManagerSingleton<Stats.Statistics>.I().PlayerHasOwnedThis(itm))
            {
				return false;
            }
        }
		return true;
    }
	private IEnumerator GimmeR()
	{
		AudioSequence gotsaponUseSound = AudioLibrary.Get().gotsaponUseSound;
		ServiceSingleton<AudioManager>.I().PlaySequence(gotsaponUseSound);
		GetComponentInChildren<Animation>().Play();
		CameraLerp.instance.SwitchState("gotsapon2");
		yield return new WaitForSeconds(0.75f);
		FindObjectOfType<PlayerAnimator>().PlayClip("harvest");
		yield return new WaitForSeconds(0.5f);
		OobletsItem itm = GetItem();
		UI_JunkGet_Simple panel = ManagerSingleton<UIManager>.I().GetPanel<UI_JunkGet_Simple>();
		panel.Go(itm);
		// Waits until the item panel is closed or closing before returning to normal play.
		while (!UI_JunkGet_Simple.ClosedOrClosing())
		{
			yield return null;
		}
		yield return new WaitForSeconds(0.7f);
		Exit();
	}

	private CollectableItem GetItem()
	{
		// Draws up to 10000 times, skipping singular items the player already owns; returns null
		// if every draw is rejected.
		for(int i = 0; i < 10000; i++)
		{
			CollectableItem itm = possibleItems.GetRandom() as CollectableItem;
			if(CanBeGot(itm))
            {
				return itm;
            }
        }
		return null;
    }

}
