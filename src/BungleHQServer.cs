/*
 * Lights one child renderer at a time in an endless loop. The loop starts from a random index and
 * keeps each renderer on for its matching waitTimes entry before stepping to the next one.
 * waitTimes needs at least as many entries as objs.
 */
using UnityEngine;
using System.Collections;

public class BungleHQServer : MonoBehaviour
{
	Timer mTimer = new Timer ();
	WaitForEndOfFrame mWait = new WaitForEndOfFrame ();

	[SerializeField]
	private Renderer[] objs;

	[SerializeField]
	private float[] waitTimes;

	private int index;

	void Awake ()
	{
		// Every child renderer is hidden, and the root's own renderer is left alone.
		Renderer[] allRenderers = GetComponentsInChildren<Renderer> ();
		for (int i = 0; i < allRenderers.Length; ++i)
		{
			if (allRenderers [i].gameObject == gameObject)
				continue; //that is the parent

			allRenderers [i].enabled = false;
		}
	}

	void OnEnable ()
	{
		StartCoroutine (_Animate ());
	}

	IEnumerator _Animate ()
	{
		for (int i = 0; i < objs.Length; ++i)objs [i].enabled = false;
		index = UnityEngine.Random.Range (0, objs.Length);
		while (true)
		{
			objs [index].enabled = true;
			mTimer.StartTimer (waitTimes[index]);
			while (!mTimer.IsFinished ())
			{
				mTimer.OnTick ();
				yield return mWait;
			}
			objs [index].enabled = false;
			// The index wraps around; with 3 renderers starting at 2 the order is 2, 0, 1, 2 and
			// so on.
			index = (index + 1) % objs.Length;
		}
	}
}
