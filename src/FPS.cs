/*
 * Keeps an exponential moving average of real frame time and formats it as milliseconds and frames
 * per second.
 */
using UnityEngine;

public class FPS : MonoBehaviour
{
	private float unscaledDeltaTime;

	private void Update()
	{
		unscaledDeltaTime += (Time.unscaledDeltaTime - unscaledDeltaTime) * 0.1f;
	}

	public string GetFPS()
	{
		float ms = unscaledDeltaTime * 1000f;
		float fps = 1f / unscaledDeltaTime;
		return string.Format("{0:0.0} ms ({1:0.} fps)", ms, fps);
	}
}
