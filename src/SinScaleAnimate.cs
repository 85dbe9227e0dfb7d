/*
 * Each frame, sets the local scale from a sine wave: val = amplitude × sin(ySpeed × (time +
 * timeOffset)), and scale = offset + val × multiplier, on all axes or only y. Example: offset 1,
 * multiplier 0.1 and amplitude 1 swing the scale between 0.9 and 1.1.
 */
using UnityEngine;

public class SinScaleAnimate : MonoBehaviour
{
    public bool useUnscaledTime;
	public float amplitude = 1;
	public float ySpeed = 1;

	public float val;
	public float time;
	public float multiplier;
	public float offset;

	public float timeOffset;


	public Mode mode;

	public enum Mode
	{
		xyz,
		y
	}

	private void Do()
	{
		val = amplitude * Mathf.Sin(ySpeed * (Timey() + timeOffset));
		transform.localScale = GetScale();
	}

	public void Update()
	{
		Do();
	}

	private Vector3 GetScale()
	{
		float myVal = offset + val * multiplier;

		if (mode == Mode.y)
		{
			return new Vector3(1, myVal, 1);
		}
		else
		{
			return Vector3.one * myVal;
		}
	}

    /// <summary>
    /// Unscaled time keeps the motion going while Time.timeScale is 0.
    /// </summary>
    float Timey()
    {
        if (!useUnscaledTime)
        {
            return Time.time;
        }
        return Time.unscaledTime;
    }
}
