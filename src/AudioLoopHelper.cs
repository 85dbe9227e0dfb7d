using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loops a clip by jumping back to loopPoint in samples, skipping samplesChoppedOffEnd at the end.
/// </summary>
public class AudioLoopHelper : MonoBehaviour 
{
	public int loopPoint;
	AudioSource src;
	public int samplesChoppedOffEnd; // cos some files have pops


	public bool testing;
	public int testingTimeEitherSide = 1000;
	string state = "";
	bool wasPlaying;
	float lastTime;


	public float loopPointInSeconds;
	void Update()
	{
		if (src == null)
		{
			src = GetComponent<AudioSource>();
		}


		if (testing)
		{
			if (Mtr() != null)
			{
				Mtr().SetValues(src.timeSamples, src.clip.samples);
			}
		}
		else
		{
			// Also restarts when playback has stopped and the last time read while playing was
			// within two frames of the clip's real end, so a clip that reaches its real end is
			// restarted from loopPoint; a source stopped earlier by a caller, or still waiting on a
			// delayed play, is left alone.
			bool reachedRealEnd = wasPlaying && !src.isPlaying && src.clip.length - lastTime <= 2f * Mathf.Abs(src.pitch) * Time.unscaledDeltaTime;
			if ((src.isPlaying && src.timeSamples >= src.clip.samples - samplesChoppedOffEnd) || reachedRealEnd)
			{
				src.timeSamples = loopPoint;
				src.Play();
			}
			wasPlaying = src.isPlaying;
			lastTime = src.time;
		}
	}

	UI_LinearMeter mtr;
	UI_LinearMeter Mtr()
	{
		if (mtr == null)
		{
			mtr = FindObjectOfType<UI_LinearMeter>();
		}
		return mtr;
	}

	IEnumerator Test()
	{
		src.timeSamples = src.clip.samples - testingTimeEitherSide - samplesChoppedOffEnd;
		src.Play();
		while (src.isPlaying && src.timeSamples < src.clip.samples - samplesChoppedOffEnd)
		{
			state = "playing End";
			yield return null;
		}

		src.timeSamples = loopPoint;
		src.Play();
		while (src.timeSamples < loopPoint + testingTimeEitherSide)
		{
			state = "playing loop";
			yield return null;
		}
		src.Stop();
	}

	/// <summary>
	/// Keeps the last sample within 0.01 seconds of loopPointInSeconds; it steps through every
	/// sample of the clip.
	/// </summary>
	void ConvertTimeToSamples()
	{
		src.timeSamples = 0;
		for (int i = 0; i < src.clip.samples; i++)
		{
			src.timeSamples = i;
			if (Mathf.Abs(src.time - loopPointInSeconds) < 0.01f)
			{
				loopPoint = i;
			}
		}
	}
}
