/*
 * A drifting gust. Go clears dead and, after a random delay of 0.5 to 2 seconds, starts movement
 * and the trail for lifeTime seconds. Update moves it by blowDirection per second and bobs the
 * child until time runs out. Die then stops it until the next Go.
 */
using UnityEngine;
using System.Collections;

public class WindBlower : MonoBehaviour
{
	public float yspeed;
	public Vector3 blowDirection;
	public float amplitude;
	public Transform child;
	private float dieAt;
	public bool dead = false;
	public TrailRenderer trailRenderer;
	private bool movable = false;

	public void Go (float lifeTime)
	{
		dead = false;
		StartCoroutine (Resurrect (lifeTime));
	}

	public IEnumerator Resurrect (float lifeTime)
	{
		yield return new WaitForSeconds (UnityEngine.Random.Range (0.5f, 2f));
		// dieAt counts from the end of the delay, so the full lifeTime is spent moving.
		dieAt = Time.time + lifeTime;
		movable = true;
		trailRenderer.enabled = true;
	}

	void Update ()
	{
		if (dead)
			return;
		if (!movable)
			return;
		if (child == null)
			return;
		// The child's local position is fully replaced, so any other local offset on it is
		// overwritten.
		child.localPosition = Vector3.up * amplitude * Mathf.Sin (yspeed * Time.time);
		transform.position += blowDirection * Time.deltaTime;
		if (Time.time > dieAt)Die ();
	}

	private void Die ()
	{
		dead = true;
		movable = false;
		trailRenderer.enabled = false;
	}
}
