/*
 * Loops through slide objects like a projector. Awake shows only the first slide and turns all
 * lights on. Each OnEnable starts the machine-running sound and the _Animate loop. The loop holds
 * a slide for timePerSlide seconds, plays the change sound, and blanks every slide and light for
 * slideChangeWait seconds. It then shows the next slide with the lights back on. mCurSlide is
 * shared across loops and is not reset on enable.
 */
using UnityEngine;
using System.Collections;

public class ProjectorSlideshow : MonoBehaviour
{
	[SerializeField]
	private float timePerSlide = 10f;
	[SerializeField]
	private float slideChangeWait = 0.5f;

	[SerializeField]
	private GameObject[] slides;

	[SerializeField]
	private GameObject[] lights;

	[SerializeField]
	private Transform soundPosition;
	[SerializeField]
	private AudioSequence slideChangeSound;
	[SerializeField]
	private AudioSequence machineRunningSound;

	private int mCurSlide;

	Timer mSlideTimer = new Timer ();
	WaitForEndOfFrame mWait = new WaitForEndOfFrame ();

	void Awake ()
	{
		for (int i = 0; i < slides.Length; ++i)
		{
			slides [i].SetActive (i == 0);
		}
		for (int i = 0; i < lights.Length; ++i)
		{
			lights [i].SetActive (true);
		}
	}

	void OnEnable ()
	{
		ServiceSingleton<AudioManager>.I ().PlaySequence3D (machineRunningSound, soundPosition.position);
		// Each enable starts another sound sequence and another coroutine.
		StartCoroutine (_Animate ());
	}

	IEnumerator _Animate ()
	{
		while (true)
		{
			// The same timer is reused for both waits, ticked once per end of frame.
			mSlideTimer.StartTimer (timePerSlide);
			while (!mSlideTimer.IsFinished ())
			{
				mSlideTimer.OnTick ();
				yield return mWait;
			}
			ServiceSingleton<AudioManager>.I ().PlaySequence3D (slideChangeSound, soundPosition.position);
			for (int i = 0; i < slides.Length; ++i)
			{
				slides [i].SetActive (false);
			}
			for (int i = 0; i < lights.Length; ++i)
			{
				lights [i].SetActive (false);
			}
			// The index wraps around, so with 3 slides the order is 0, 1, 2, 0.
			mCurSlide = (mCurSlide + 1) % slides.Length; 
			mSlideTimer.StartTimer (slideChangeWait);
			while (!mSlideTimer.IsFinished ())
			{
				mSlideTimer.OnTick ();
				yield return mWait;
			}
			for (int i = 0; i < slides.Length; ++i)
			{
				slides [i].SetActive (i == mCurSlide);
			}
			for (int i = 0; i < lights.Length; ++i)
			{
				lights [i].SetActive (true);
			}

		}

	}
}
