/*
 * Quit-confirmation panel for arcade minigames. While it exists the time scale is zero and the
 * minigame mixer volume is faded down. Destroying the panel restores the volume saved on open and
 * sets the time scale back to 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Minigames {
	public class UI_QuitMinigame : UI_Panel, IRecordInstance
	{
		WaitForEndOfFrame mWait = new WaitForEndOfFrame();
		public static UI_QuitMinigame instance;
		float mVolume;
		IEnumerator mIEChangeVolume;
		public void RecordInstance()
		{
			instance = this;
			Time.timeScale = 0;

			// Saves the current volume so OnDestroy can restore it.
			ServiceSingleton<AudioManager>.I().audioMixer.GetFloat("minigameVolume", out mVolume);
			ChangeVolume(-200);
		}

		void Update()
		{
			if (ManagerSingleton<UIManager>.I().highestModal != this)
			{
				return;
			}
			if (closing)
			{
				return;
			}
			InputController.GetInputObjects(out InputController IH, out var aControl);
			if (IH.CancelBtn(aControl))
			{
				BeginClose();
			}
		}

		void ChangeVolume(float target, float fade = 0.15f)
		{
			// Only one fade runs at a time; starting a new one stops the previous one.
			if (mIEChangeVolume != null) { StopCoroutine(mIEChangeVolume); }
			mIEChangeVolume = _ChangeVolume(target, fade);
			StartCoroutine(mIEChangeVolume);
		}
		void HardSetVolume(float volume)
		{
			ServiceSingleton<AudioManager>.I().audioMixer.SetFloat("minigameVolume", volume);
		}
		IEnumerator _ChangeVolume(float target, float fade)
		{
			if (fade > 0)
			{
				// Real time is used because the time scale is zero while this panel is open.
				float start = Time.realtimeSinceStartup;
				float p = 0;
				float startVolume = 0;
				ServiceSingleton<AudioManager>.I().audioMixer.GetFloat("minigameVolume", out startVolume);

				while (p < 1)
				{
					float adjustedStart = fade - (Time.realtimeSinceStartup - start);
					// p is the elapsed time over fade; with 0.15 and 0.075 s elapsed, the volume
					// is halfway to the target.
					p = (fade - adjustedStart) / fade;
					float aMix = Mathf.Lerp(startVolume, target, p);
					HardSetVolume(aMix);
					yield return mWait;
				}
			}
			HardSetVolume(target);
			mIEChangeVolume = null;
		}
		public void QuitMiniGame()
		{
			if (closing)
			{
				return;
			}

			closing = true;
			// Stops any running fade before handing off to the arcade manager.
			StopAllCoroutines();
			ManagerSingleton<ArcadeMinigamesManager>.I().ExitMinigame();
		}

		void OnDestroy()
		{
			HardSetVolume(mVolume);
			Time.timeScale = 1;
		}

		public override void OnPanelIsClosing()
		{
			base.OnPanelIsClosing();

			// Returns button selection to whatever modal is now on top.
			if (ManagerSingleton<UIManager>.I().highestModal != null)
			{
				ManagerSingleton<UIManager>.I().SelectAButton(ManagerSingleton<UIManager>.I().highestModal.transform);
			}
		}
	}
}
