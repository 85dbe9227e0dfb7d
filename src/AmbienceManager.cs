/*
 * Crossfades ambient audio. Each request fades the current track out over one second, destroys it,
 * then starts the new clip as a 2D source under this object and fades it up to the clip's volume.
 * Requests queue by waiting on ambienceRoutineRunning, and a request for the clip already playing
 * is dropped. Changes in time of day pick from the current scene's ambience set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Prime31.ZestKit;

public class AmbienceManager : ManagerSingleton<AmbienceManager> 
{
	public AudioSource currentAmbienceTrack;

	public void PlayAmbience(AudioProperties amb)
	{
		if (currentAmbienceTrack != null && currentAmbienceTrack.clip != null &&  amb.clip == currentAmbienceTrack.clip)
		{
			return;
		}
		StartCoroutine(PlayAmbienceRoutine(amb));
	}

	bool ambienceRoutineRunning;
	IEnumerator PlayAmbienceRoutine(AudioProperties amb)
	{
		// Later requests wait here until the running crossfade finishes, so two routines never
		// fade at the same time.
		while(ambienceRoutineRunning)
		{
			yield return null;
		}

		ambienceRoutineRunning = true;

		// fade out in
		if (currentAmbienceTrack != null)
		{
			var fade = currentAmbienceTrack.ZKvolumeTo(0f, 1);
			fade.setIsTimeScaleIndependent();
			fade.start();

			while (fade.isRunning())
			{
				yield return null;
			}
			
			Destroy(currentAmbienceTrack.gameObject);
			yield return null;
		}

		currentAmbienceTrack = ServiceSingleton<AudioManager>.I().Play2D(amb);
		currentAmbienceTrack.gameObject.name = "ambience";
		currentAmbienceTrack.transform.parent = transform;
		currentAmbienceTrack.panStereo = 0f;
		currentAmbienceTrack.volume = 0;

		var fadein = currentAmbienceTrack.ZKvolumeTo(amb.volume, 1);
		fadein.setIsTimeScaleIndependent();
		fadein.start();
		while (fadein.isRunning())
		{
			yield return null;
		}
		ambienceRoutineRunning = false;	
	}

	public int timeOfDayInt;
	public void RefreshTimeOfDay(int timeInt)
	{
		if (timeOfDayInt == timeInt)
			return;

		timeOfDayInt = timeInt;

		bool isNight = false;
		// Only time value 2 counts as night, and an unchanged value returns early so the track is
		// not restarted.
		if (timeOfDayInt == 2)
		{
			isNight = true;
		}
		PlayAppropriateAmbience(isNight);
	}

	public void PlayAppropriateAmbience(bool isNight)
	{
		AudioLibrary.AmbientAudioProperties ambSet = AudioLibrary.Get().GetAmbienceFor(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn());
		PlayAmbience(ambSet.GetAmbienceNow(ServiceSingleton<GameManager>.I().todayTag, isNight));
	}
}
