/*
 * Records a clip's name and sample count, and how many times it fits within a master length.
 */
using System;
using UnityEngine;

[Serializable]
public class AudioTrack
{
	public AudioTrack(AudioClip c, int masterSamples)
	{
		this.name = c.name;
		this.samples = c.samples;
		// Rounds samples divided by masterSamples. For example, 441000 samples against a master of
		// 220500 gives 2 loops, and 300000 against 220500 gives 1.36, which rounds to 1.
		float ratio = (float)this.samples;
		ratio /= (float)masterSamples;
		this.loops = Mathf.RoundToInt(ratio);
	}

	public string name;

	public int samples;

	public int loops = 1;
}
