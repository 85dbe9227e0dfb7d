/*
 * Plays one or two timelines in sequence with the player character bound into them. For each
 * director whose usePlayer flag is set, Go binds the player's Animator to the "Player" track and
 * disables the player's PA component and nav mesh agent. It then plays the first director and,
 * when exactly two are given, starts the second from the first's stopped event. While going,
 * Update snaps the player to playerHook every frame.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public class RuntimeDirectorAssistant : MonoBehaviour
{
	public PlayableDirector[] directors;
	public bool[] usePlayer;

	[System.NonSerialized]
	private bool going;
	public Transform playerHook;


	private void Update()
	{
		if (going && playerHook != null)
		{
			PositionPlayer();
		}
	}


	private void PositionPlayer()
	{
		if (playerHook != null)
		{
			Player.instance.transform.position = playerHook.position;
			Player.instance.transform.rotation = playerHook.rotation;
		}
	}

	public void Go()
	{
		going = true;
		for (int i = 0; i < directors.Length; i++)
		{
			if (HelperMonkey.SafeFetch(i, usePlayer))
			{
				OverridePlayer(directors[i]);
			}
		}

		directors[0].Play();

		if (directors.Length == 2)
		{
			directors[0].stopped += RuntimeDirectorAssistant_stopped;
		}
	}

	private void RuntimeDirectorAssistant_stopped(PlayableDirector obj)
	{
		directors[1].Play();
	}

	private void OverridePlayer(PlayableDirector director)
	{
		TrackAsset track = null;
		var tlAsset = director.playableAsset as TimelineAsset;

		foreach (var item in tlAsset.GetOutputTracks())
		{
			if (item.name == "Player")
			{
				track = item;
			}
		}

		director.SetGenericBinding(track, Player.instance.GetComponentInChildren<Animator>());

		PositionPlayer();
		Player.instance.PA().enabled = false;
		Player.instance.navMeshAgent.enabled = false;
	}
}
