/*
 * Holds, as an asset, a chain of sounds with their timings, a distance override, chain-wide volume
 * and pitch multipliers, and loop count and spacing.
 */
using UnityEngine;

public class AudioSequence : ScriptableObject
{
	public AudioProperties[] chain;

	public float[] timing;

	public bool overrideDistance;

	public float distanceOverride;

	public float volumeMultiplierForChain = 1f;

	public float pitchMultiplierForChain = 1f;

	public int loop = 1;

	public float timeBetweenLoops = 0.1f;
}
