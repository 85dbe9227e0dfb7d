/*
 * Describes one playable sound as serialized settings: the clip, volume, loop points, pitch
 * randomizing and stepping, mixer group and delay. Play hands the sound to AudioManager as 2D
 * audio. GetPitch computes the pitch for each play and keeps the last value it returned.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

[Serializable]
public class AudioProperties
{
	public bool disable;

	public AudioClip clip;

	public float volume;

	[Header("Loop")]
	public bool loop;

	public float loopPointInSeconds;

	public int loopPoint_end;

	/// <summary>
	/// -1 acts as an unset marker for the loop point.
	/// </summary>
	public int loopPoint = -1;

	[Header("Pitch Random")]
	public bool randomizePitch;

	public float pitchMin;

	public float pitchMax;

	[Header("Pitch Step")]
	[Tooltip("Do you want the pitch to change with each play.")]
	public bool stepPitchEachPlay;

	[Tooltip("How much the pitch changes each time it steps. pitchMultiplierForChain will be multiplied to this.")]
	public float pitchStepDelta = 0.1f;

	[Tooltip("When the pitch reaches this value it will reset. Can be negative.")]
	public float pitchRepeat = 1.3f;

	[Tooltip("If this sound doesn't play for this long, the pitch step resets.")]
	public float stepPitchReset = 1f;

	[NonSerialized]
	private float lastPitch = -999f;

	[Header("Misc")]
	public AudioMixerGroup grp;

	public bool rejectOffscreen;

	public float delay;

	public AudioLibrary.VoiceTag voiceTag;

	private int mCachedHash;

	public void Play()
	{
		ServiceSingleton<AudioManager>.I().Play2D(this, 1f, 1f);
	}

	public int GetID()
	{
		// A hash of 0 is treated as not yet cached and is computed again.
		if (this.mCachedHash == 0)
		{
			this.mCachedHash = base.GetHashCode();
		}
		return this.mCachedHash;
	}

	public float GetPitch()
	{
		float pitch;
		if (this.randomizePitch)
		{
			pitch = UnityEngine.Random.Range(this.pitchMin, this.pitchMax);
		}
		else
		{
			pitch = 1f;
		}
		if (this.lastPitch == -999f)
		{
			this.lastPitch = pitch;
		}
		if (this.stepPitchEachPlay)
		{
			float lastPlayed = 0f;
			// With no recorded play time, 0 is used, so stepping then depends only on Time.time
			// being within stepPitchReset.
			if (AudioManager.LastTimeAudioPlayed.ContainsKey(this.GetID()))
			{
				lastPlayed = AudioManager.LastTimeAudioPlayed[this.GetID()];
			}
			if (Time.time - lastPlayed <= this.stepPitchReset)
			{
				// Adds the delta to the last pitch and restarts from the base pitch once the
				// repeat limit is passed. With base 1, delta 0.1 and repeat 1.3, quick successive
				// plays give 1.1, then 1.2, and once a step exceeds 1.3 the pitch drops back to 1.
				float stepped = this.lastPitch + this.pitchStepDelta;
				bool stepsUp = this.pitchStepDelta > 0f;
				if ((stepsUp && stepped > this.pitchRepeat) || (!stepsUp && stepped < this.pitchRepeat))
				{
					stepped = pitch;
				}
				pitch = stepped;
			}
		}
		this.lastPitch = pitch;
		return pitch;
	}
}
