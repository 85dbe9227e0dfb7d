/*
 * Replays src as a 3D sound here rate times per second (every 2 seconds at rate 0.5), audible out
 * to distance.
 */
using UnityEngine;

public class InworldAudioLooper : MonoBehaviour 
{
	public AudioProperties src;
	public float rate;
	public float distance = 3f;

	float play;
	void Update ()
	{
		play += Time.deltaTime;
		if (play >= 1f / rate)
		{
			play = 0f;
			Play();
		}
	}

	void Play()
	{
		ServiceSingleton<AudioManager>.I().Play3D(src, transform.position).maxDistance = distance;
	}
}
