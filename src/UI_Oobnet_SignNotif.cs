using System.Collections;
using UnityEngine;

/// <summary>
/// A small notification panel that closes itself after a given time.
/// </summary>
public class UI_Oobnet_SignNotif : UI_Panel, IRecordInstance {
	public static UI_Oobnet_SignNotif instance;
	public void RecordInstance() {
		instance = this;
	}
	/// <summary>
	/// Uses real time so the notice still closes while the game is paused or time-scaled.
	/// </summary>
	public void Init(float notifTime) {
		StartCoroutine(HideAfterTime(notifTime));
	}
	IEnumerator HideAfterTime(float notifTime) {
		yield return new WaitForSecondsRealtime(notifTime);
		BeginClose();
	}
}
