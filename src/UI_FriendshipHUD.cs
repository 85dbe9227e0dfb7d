/*
 * Shows an NPC's portrait, name and two friendship meters scaled to the points per sticker. Init
 * draws the starting values, blocks closing and runs FullRoutine. FullRoutine moves the fast meter
 * to the new total, lets the slow meter catch up, fades the tooltip and, when a next-level total
 * is given, repeats the fill from zero. Once unblocked, Update closes the panel as soon as the
 * game leaves the dialogue state. TalkingToDailyNPC shows the current values without animation,
 * and only when friendship is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Prime31.ZestKit;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;


public class UI_FriendshipHUD : UI_Panel, IRecordInstance {
	public static UI_FriendshipHUD instance;
	public void RecordInstance()   {	instance = this;	}


	public Image portrait;
	public UI_LinearMeter fastMeter,slowMeter;
	public TMP_Text[] npcName;
	public ContainedText npcName_container;
	bool cantClose = false;

	public CanvasGroup tooltip;
	static TextObject progressTooltip;
	public ParticleSystem poof;

	public static void LocalizeStrings () {
		progressTooltip = TextObject.Create("UI_Misc/friendshipHud_progressTooltip","Progress towards next sticker");
	}

	//InitialPoints is the value of friendship at the start of HUD
	public void Init (int initialPoints,int totalPoints,int totalPoints_nextLevel,NPCName npc) {
		tooltip.GetComponent<ContainedText>().text = progressTooltip.ToString();

		JustDusplay(npc, initialPoints);
		cantClose = true;
		StartCoroutine(FullRoutine(initialPoints,totalPoints,totalPoints_nextLevel));
	}

	public void JustDusplay (NPCName npc,int currentPoints) {
		tooltip.GetComponent<ContainedText>().text = progressTooltip.ToString();

		UI_NewDialogueBubble.DrawNPCName(npc,npcName_container,npcName);
		portrait.sprite = StaticNPCData.Get(npc).portrait;
		Meter(currentPoints,currentPoints);

		portrait.SetNativeSize();
	}

	/// <summary>
	/// The fast meter shows the new total and the slow meter the earlier value, so the gap between
	/// them is visible until the slow meter catches up.
	/// </summary>
	public void Meter (int initialPoints,int totalPoints) {
		fastMeter.HardSet(totalPoints,NumberLibrary.pointsPerSticker);
		slowMeter.HardSet(initialPoints,NumberLibrary.pointsPerSticker);
	}
	/// <summary>
	/// Plays the poof after 0.5 seconds and tweens the amplitude from 0 to 1, then back to 0 after
	/// another 0.5 seconds.
	/// </summary>
	IEnumerator IncFX() {
		yield return new WaitForSeconds(0.5f);
		poof.Play();
		GetComponentInChildren<NewNewTest>().TweenAmp(0f,1,0.4f);

		yield return new WaitForSeconds(0.5f);
		GetComponentInChildren<NewNewTest>().TweenAmp(1f,0,0.4f);
	}

	/// <summary>
	/// Closing stays blocked for about 2.5 seconds, or about 4 seconds when meter_to_andThenSome is
	/// positive, because of the extra 1.5 seconds of waiting.
	/// </summary>
	IEnumerator FullRoutine (int meter_from,int meter_to,int meter_to_andThenSome) {
		StartCoroutine(IncFX());
		Meter(meter_from,meter_to);
		yield return new WaitForSeconds(0.5f);
		slowMeter.SetValues(meter_to,NumberLibrary.pointsPerSticker);

		yield return new WaitForSeconds(1);
		tooltip.ZKalphaTo(0f,0.5f).start();

		if (meter_to_andThenSome > 0) {
			yield return new WaitForSeconds(1);

			StartCoroutine(IncFX());
			Meter(0,meter_to_andThenSome);
			yield return new WaitForSeconds(0.5f);
			slowMeter.SetValues(meter_to_andThenSome,NumberLibrary.pointsPerSticker);
		}

		yield return new WaitForSeconds(1);
		cantClose = false;
	}

	public static void TalkingToDailyNPC (NPCName npc,int currentPoints) {
		if (!SystemToggle.Friendship())	return;
		ManagerSingleton<UIManager>.I().GetPanel<UI_FriendshipHUD>().JustDusplay(npc,currentPoints);
	}

	/// <summary>
	/// Closes as soon as closing is unblocked and no dialogue is active.
	/// </summary>
	void Update () {
		if (cantClose)	return;

		if (ServiceSingleton<GameManager>.I().currentState == GameManager.GameState.dialogue)
			return;


		BeginClose();
	}
}
