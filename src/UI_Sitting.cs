/*
 * Fades a panel in while the game is in the frameless cutscene state, and out otherwise.
 * `RecordInstance` snaps it to the right alpha immediately. `Update` then starts a 2-second fade
 * whenever the visible flag disagrees with the state. Each new fade stops the running one and
 * starts from the current alpha, so a reversal mid-fade doesn't jump.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UI_Sitting : UI_Panel, IRecordInstance
{
	public static UI_Sitting instance;

	private CanvasGroup mCanvasGrp;

	private WaitForEndOfFrame mWait = new WaitForEndOfFrame();

	private bool mIsVisible;

	private IEnumerator mIEFade;

	public void RecordInstance()
	{
		instance = this;
		mCanvasGrp = GetComponentInChildren<CanvasGroup>();
		Fade(CorrectState(), instant: true);
	}

	public void Update()
	{
		if (mIsVisible && !CorrectState())
		{
			Fade(visible: false, instant: false);
		}
		else
		{
			// Nothing happens when the visible flag already matches the state.
			if (mIsVisible || !CorrectState())
			{
				return;
			}
			Fade(visible: true, instant: false);
		}
	}

	public static void CloseIfInstanced()
	{
		if (!(instance == null) && !instance.closing)
		{
			instance.BeginClose();
		}
	}

	private void Fade(bool visible, bool instant)
	{
		if (mIEFade != null)
		{
			StopCoroutine(mIEFade);
			mIEFade = null;
		}
		float targetValue = (visible ? 1f : 0f);
		if (instant)
		{
			mCanvasGrp.alpha = targetValue;
			mIsVisible = visible;
		}
		else
		{
			mIEFade = mFade(targetValue, 2f);
			StartCoroutine(mIEFade);
		}
	}

	private IEnumerator mFade(float targetValue, float fadeLength)
	{
		// The flag is set at the start of the fade, so `Update` won't restart a fade toward the
		// same target on the next frame.
		mIsVisible = targetValue == 1f;
		Timer timer = new Timer();
		timer.StartTimer(fadeLength);
		float start = mCanvasGrp.alpha;
		while (!timer.IsFinished())
		{
			timer.OnTick();
			mCanvasGrp.alpha = Mathf.Lerp(start, targetValue, timer.GetCompletePercent());
			yield return mWait;
		}
		// Alpha is snapped to the exact target once the timer ends.
		mCanvasGrp.alpha = targetValue;
		mIEFade = null;
	}

	private static bool CorrectState()
	{
		return ServiceSingleton<GameManager>.I().currentState == GameManager.GameState.cutscene_noFrame;
	}
}
