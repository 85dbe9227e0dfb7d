/*
 * End-of-day screen that tallies the actions logged since sleep, turns them into xp and then
 * performs the day rollover. Awake renders one row per tracked action type, storing each row's
 * count. It then starts a coroutine that reveals the rows from last to first, adding each row's xp
 * to the player and setting a scroll target on it. Update eases the list and the xp meter, lets
 * cancel shorten the row animations, and enables free scrolling and confirm once every row is
 * shown. DoneBtn runs EndDayStuff, closes the panel and opens either the ooblet summary or the
 * level-up panel with the levels gained.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Prime31.ZestKit;
using Rewired;

public class UI_DaySummary : UI_Panel, IRecordInstance
{
	public static UI_DaySummary instance;

	public ListBehaviourHandler list;

	/// <summary>
	/// actionsToCheck, specifyActions, colors, xpPerStat and count are parallel arrays indexed by
	/// row. Each must be at least as long as actionsToCheck.
	/// </summary>
	public Stats.ActionType[] actionsToCheck;
	public bool[] specifyActions;
	public Color[] colors;
	public float[] xpPerStat;


	public EaseType ease;
	public TMP_Text xpText_total;
	private Vector2 desiredAP;
	public const float scrollSpeed = 10f;

	/// <summary>
	/// Per-row totals written by RenderStat and turned into xp by GetXP.
	/// </summary>
	private int[] count;

	/// <summary>
	/// Logged actions for the row currently being rendered. RenderSpecific reads it while that
	/// row's sublist fills, and each later row with details overwrites it.
	/// </summary>
	private List<Stats.LoggedAction> specificActions;

	public float offset;

	/// <summary>
	/// Set by cancel. It stops waiting on the current scale tween and replaces the pause between
	/// rows with a single frame.
	/// </summary>
	private bool cancelAnimation;

	public float wait = 0.4f;
	public float time = 0.2f;

	public UI_LinearMeter meter;
	public TMP_Text levelText;

	/// <summary>
	/// Displayed xp, eased toward the player's real xp by RenderXP.
	/// </summary>
	private float totalXP_lerped;
	// cached text extras
	public static TextObject xpFormat;
	public static TextObject levelPrefix;
	public static TextObject xpIncPrefix;
	public static TextObject pointsPrefix;
	public static TextObject xpFormat2;

	public SimpleScroller2 scroller;

	public GameObject doneTooltip;
	private bool finished;

	/// <summary>
	/// Levels reached during this summary, in the order they happened, later handed to the level-up
	/// panel.
	/// </summary>
	private static List<int> levelUpsHappened;

	public delegate void DoThis();

	public void RecordInstance()
	{
		instance = this;
	}

	public static event DoThis action;
	/// <summary>
	/// One-shot hook: the event runs once and is then cleared, so further calls do nothing until a
	/// handler is added again.
	/// </summary>
	internal static void ActionIfApplicable()
	{
		if (action != null)
		{
			action.Invoke();
			action = null;
		}
	}

	/// <summary>
	/// Must run before the summary is shown, because AnimateAllStats and RenderXP format through
	/// these static text objects.
	/// </summary>
	public static void LocalizeStrings()
    {
		xpFormat = TextObject.Create("UI_General/xpFormat", "{0}/{1} xp", "");
		levelPrefix = TextObject.Create("UI_General/levelPrefix2", "Level {0}", "");
		pointsPrefix = TextObject.Create("UI_General/pointsPrefix", "Points {0}", "");
		xpIncPrefix = TextObject.Create("UI_General/xpIncPrefix", "+ {0} xp", "");
		xpFormat2 = TextObject.Create("UI_General/xpFormat2", "{0} xp", "");
	}

	public void Awake()
	{
		// Each summary starts with an empty level list.
		levelUpsHappened = new List<int>();

		// init
		count = new int[actionsToCheck.Length];

		// darken bg
		ManagerSingleton<UIManager>.I().GetPanel<UI_GenericModal>(null, 2, -1);

		// list init
		list.renderDelegate += RenderStat;
		// count is allocated before the list is filled, because RenderStat writes into it for
		// every row.
		list.FillList(actionsToCheck.Length);
		MyContentSizeFitter.RefitThese(GetComponentsInChildren<MyContentSizeFitter>());
		// The coroutine reads row positions, so it starts only after the rows exist and have been
		// refitted.
		StartCoroutine(AnimateAllStats());
	}

	private IEnumerator AnimateAllStats()
	{
		// Waits two frames before reading the rows' anchored positions.
		yield return null;
		yield return null;

		var copy = HelperMonkey.ArrayToList(list.uiList.items);
		var reverse = HelperMonkey.ArrayToList(list.uiList.items);
		reverse.Reverse();
		for (int i = 0; i < reverse.Count; i++)
		{
			// copyIndex maps the reversed element back to its row index, so the xp uses that row's
			// count and rate.
			int copyIndex = copy.IndexOf(reverse[i]);

			RectTransform thisStatRT = reverse[i].transform as RectTransform;
			float elementPosition = thisStatRT.anchoredPosition.y;
			RectTransform list_rt = thisStatRT.parent as RectTransform;
			// The scroll target negates the row's y so the list is shifted toward that row. The
			// first target is applied at once; later ones are eased toward by Update.
			Vector2 desiredPosition = new Vector2(list_rt.anchoredPosition.x, -elementPosition);
			if (i == 0)
				list_rt.anchoredPosition = desiredPosition;
			this.desiredAP = desiredPosition;

			int toAdd = GetXP(copyIndex);
			// XP is added to the player as soon as the row comes up, before it animates; any level
			// ups happen inside IncreaseXP.
			IncreaseXP(toAdd);
			thisStatRT.Find("stat/xp").GetComponent<TMP_Text>().text = toAdd == 0 ? "" : xpIncPrefix.ToString(toAdd);

			// set level shown
			string leveltext = "<size=150%><color=#FF76D8>{0}</color></size>";
			leveltext = string.Format(leveltext, ManagerSingleton<InventoryManager>.I().PlayerLevel);
			levelText.text = levelPrefix.ToString(leveltext); 

			// Rows are revealed strictly one after another; the next row waits for this row's
			// animation to end.
			yield return StartCoroutine(AnimateStat(thisStatRT, toAdd > 0));
		}
		finished = true;
	}

	private int GetXP(int statIndex)
	{
		int playerGot = count[statIndex];
		// For example, an xpPerStat of 2.5 and a count of 3 gives RoundToInt(7.5), which is 8.
		return Mathf.RoundToInt((float)xpPerStat[statIndex] * (float)playerGot);
	}

	private IEnumerator AnimateStat(RectTransform toAnimate, bool didEarn)
	{
		// The meter only makes sound while a row that earned xp is animating; it is switched off
		// again at the end.
		meter.sound = didEarn;

		ITween<Vector3> t = toAnimate.ZKlocalScaleTo(Vector3.one, time).setEaseType(ease).setIsTimeScaleIndependent();
		t.start();
		// Cancel only ends the wait. The tween itself is not stopped.
		while (t.isRunning() && !cancelAnimation)
		{
			yield return null;
		}

		if (didEarn)
			ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().playerXP);

		if (cancelAnimation)
			yield return null;
		else
			yield return new WaitForSecondsRealtime(wait);

		meter.sound = false;
	}

	public void RenderStat(int index, Transform root)
	{
		// Rows start at scale zero and are scaled up one at a time by AnimateStat.
		root.localScale = Vector3.zero;
		bool hasSpecify = this.specifyActions[index];
		Stats.ActionType action = this.actionsToCheck[index];
		// -1 stands until one of the two branches below sets the count.
		this.count[index] = -1;
		(root as RectTransform).sizeDelta = new Vector2(1920f, 52f);
		root.Find("stat_details").gameObject.SetActive(hasSpecify);

		// SUBLIST
		if (hasSpecify)
		{
			this.specificActions = this.FindAllActionsOfType(action);
			this.count[index] = this.TotalCount(this.specificActions); // how many times that happened for the stat.
			// A row with details but no matching entries falls back to the plain 52-high size with
			// its detail area hidden.
			if (count[index] == 0)
			{
				(root as RectTransform).sizeDelta = new Vector2(1920f, 52f);
				root.Find("stat_details").gameObject.SetActive(false);
			}
			else
			{
				var sublist = root.GetComponentInChildren<ListBehaviourHandler>();
				sublist.renderDelegate += this.RenderSpecific;
				sublist.FillList(specificActions.Count);
				// The row grows to the sublist's height plus 20.
				float height = ((RectTransform)sublist.transform).sizeDelta.y;
				(root as RectTransform).sizeDelta = new Vector2(1920f, height + 20f);
			}
		}
		else
		{
			// Rows without details take their count from the statistics since sleep.
			this.count[index] = ManagerSingleton<Stats.Statistics>.I().GetCountOfAction_SinceSleep(action, -1, null);
		}

		string boldStringHexcode = "<color=#FF76D8>[n]</color>".Replace("[n]", this.count[index].ToString());
		string actionText = ActionText(action, boldStringHexcode);
		ContainedText ct = root.GetComponentInChildren<ContainedText>();
		ct.SetText(actionText);

		// A zero count uses a fixed colour in place of the row's own colour.
		ct.container.GetComponent<Image>().color = this.count[index] == 0 ? HelperMonkey.HexToColor(0x808080) : this.colors[index];
	}

	private string ActionText(Stats.ActionType action, string countString)
	{
		// The localisation key is built from the action's name. Action types not listed here give
		// an empty label.
		switch (action)
		{
			case Stats.ActionType.moneyEarned:
				return TextObject.Create("UI_DaySummary/actionString_" + action.ToString(), "Gummies earned: {0}", "").ToString(countString);
			case Stats.ActionType.sellItem_specific:
				return TextObject.Create("UI_DaySummary/actionString_" + action.ToString(), "Items sold: {0}", "").ToString(countString);
			case Stats.ActionType.plantedSeed_specific:
				return TextObject.Create("UI_DaySummary/actionString_" + action.ToString(), "Seeds planted: {0}", "").ToString(countString);
			case Stats.ActionType.harvestCrop_specific:
				return TextObject.Create("UI_DaySummary/actionString_" + action.ToString(), "Crops harvested: {0}", "").ToString(countString);
			case Stats.ActionType.craftItem_specific:
				return TextObject.Create("UI_DaySummary/actionString_" + action.ToString(), "Items crafted: {0}", "").ToString(countString);
			case Stats.ActionType.friendshipPointsEarned_specific:
				return TextObject.Create("UI_DaySummary/actionString_" + action.ToString(), "Friendship points earned: {0}", "").ToString(countString);
			case Stats.ActionType.forageableCollected_specific:
				return TextObject.Create("UI_DaySummary/actionString_" + action.ToString(), "Things found: {0}", "").ToString(countString);
			case Stats.ActionType.winBattle:
				return TextObject.Create("UI_DaySummary/actionString_" + action.ToString(), "Dance battles won: {0}", "").ToString(countString);
			case Stats.ActionType.earnedBadge:
				return TextObject.Create("UI_DaySummary/actionString_" + action.ToString(), "Badges earned: {0}", "").ToString(countString);
		}
		return "";
	}

	private void RenderSpecific(int index, Transform root)
	{
		Stats.LoggedAction loggedAction = this.specificActions[index];

		Sprite icon = null;
		string countString = "x";
		// The type decides the icon and the prefix: x for counts, + for friendship points, and na
		// for badges, which hides the number. Other types keep a null icon.
		switch (loggedAction.actionType)
		{
			// string is either "x" for "how many i did this" or "+" for "how much friendship"
			case Stats.ActionType.craftItem_specific:
			case Stats.ActionType.sellItem_specific:
			case Stats.ActionType.forageableCollected_specific:
			case Stats.ActionType.harvestCrop_specific:
				// If reading the item's sprite throws, the icon stays null and the row still
				// renders.
				try
				{
					icon = loggedAction.item.Sprite;
				}
				catch
				{
					icon = null;
				}
				break;
			case Stats.ActionType.plantedSeed_specific:
				// The details field is read as a crop tag here, as an NPC name for friendship and
				// as a badge tag for badges.
				icon = FullItemLibrary.Get().GetSeedItem((WorldItemManager.CropTag)loggedAction.details).Sprite;
				break;
			case Stats.ActionType.friendshipPointsEarned_specific:
				countString = "+";
				icon = StaticNPCData.Get((NPCName)loggedAction.details).portrait;
				break;
			case Stats.ActionType.earnedBadge:
				countString = "na";
				icon = Badges.BadgeObject.Get((Badges.BadgeTag)loggedAction.details).graphic;
				break;

		}

		root.Find("sprite").GetComponent<Image>().sprite = icon;

		root.Find("num").GetComponent<TMPro.TMP_Text>().text = (countString == "na" ? "" : countString + loggedAction.number.ToString());
	}

	/// <summary>
	/// Sums the number field of each entry; an empty list gives 0.
	/// </summary>
	private int TotalCount(List<Stats.LoggedAction> list)
	{
		int total = 0;
		for (int i = 0; i < list.Count; i++)
		{
			total += list[i].number;
		}
		return total;
	}

	/// <summary>
	/// Filters the actions logged since sleep down to one type, keeping their logged order.
	/// </summary>
	private List<Stats.LoggedAction> FindAllActionsOfType(Stats.ActionType action)
	{
		List<Stats.LoggedAction> list = new List<Stats.LoggedAction>();
		for (int i = 0; i < ManagerSingleton<Stats.Statistics>.I().loggedActionsSinceSleep.Count; i++)
		{
			if (ManagerSingleton<Stats.Statistics>.I().loggedActionsSinceSleep[i].actionType == action)
			{
				list.Add(ManagerSingleton<Stats.Statistics>.I().loggedActionsSinceSleep[i]);
			}
		}
		return list;
	}

	private void Update()
	{
		this.doneTooltip.SetActive(finished);
		RenderXP();

		if (!finished)
		{
			RectTransform list_rt = (this.list.transform as RectTransform);
			// Each frame the list moves a fraction, 10 times the frame's unscaled time, of the
			// remaining distance toward the current target.
			list_rt.anchoredPosition = Vector2.Lerp(list_rt.anchoredPosition, this.desiredAP, Time.unscaledDeltaTime * scrollSpeed);
		}
		else
		{
			// Once every row is shown, the scroller takes over and the eased auto-scroll stops.
			scroller.enabled = true;
		}

		if (this.closing)
		{
			return;
		}
		if (this.opening)
		{
			return;
		}

		InputController inputController; Rewired.Player player;
		InputController.GetInputObjects(out inputController, out player);

		// Cancel only speeds up the animation. Confirm leads to DoneBtn, and only after the last
		// row has finished.
		if (inputController.CancelBtn(player))
		{
			this.cancelAnimation = true;
		}
		if (this.finished && inputController.ConfirmButton(player, false))
		{
			this.DoneBtn();
		}

	}

	public static int GetCurrentCap()
    {
		// Looks up the xp cap for the player's current level. When that gives zero or less, the
		// last cap in the table is used, so levels past the table keep needing that amount.
		int currentCap = HelperMonkey.SafeFetch<int>(ManagerSingleton<InventoryManager>.I().PlayerLevel, NumberLibrary.Get().xpCaps);

		// this makes blerd levels uncapped! you can always get more!!
		if (currentCap <= 0)
			currentCap = NumberLibrary.Get().xpCaps[NumberLibrary.Get().xpCaps.Length - 1];

		return currentCap;
	}

	/// <summary>
	/// Loops so that one gain can cross several levels. If the cap is 100 at both levels, xp 90
	/// plus 150 makes 240, then 140 at level +1, then 40 at level +2, and each new level is
	/// recorded and pops the xp display.
	/// </summary>
	private void IncreaseXP(int by)
	{
		ManagerSingleton<InventoryManager>.I().playerXP += by;
		while (true)
		{
			int currentCap = GetCurrentCap();

			if (ManagerSingleton<InventoryManager>.I().playerXP < currentCap)
				break;

			ManagerSingleton<InventoryManager>.I().playerXP -= currentCap;
			ManagerSingleton<InventoryManager>.I().PlayerLevel++;
			levelUpsHappened.Add(ManagerSingleton<InventoryManager>.I().PlayerLevel);
			HelperMonkey.I().PopThis(xpText_total.transform.parent, true, 1f);
		}
	}

	private void RenderXP()
	{
		// After a level up subtracts a cap, the real xp can fall below the shown value. The
		// display then snaps down instead of easing backwards.
		if (ManagerSingleton<InventoryManager>.I().playerXP < totalXP_lerped)
			totalXP_lerped = ManagerSingleton<InventoryManager>.I().playerXP;

		// Otherwise the display eases upward at a rate of 4 per unscaled second.
		this.totalXP_lerped = Mathf.Lerp(this.totalXP_lerped, (float)ManagerSingleton<InventoryManager>.I().playerXP, Time.unscaledDeltaTime * 4f);
		this.meter.HardSet(totalXP_lerped, GetCurrentCap());

		int curXP = Mathf.RoundToInt(totalXP_lerped);
		int maxXP = GetCurrentCap();
		this.xpText_total.text = xpFormat.ToString(new string[] { curXP.ToString(), maxXP.ToString() });
	}




	public void DoneBtn()
	{
		// Acts only once the animation has finished and the panel is neither opening nor closing.
		if (!this.closing && !this.opening && this.finished)
		{
			// The day rollover runs before the panel closes and before the next panel is opened.
			this.EndDayStuff();

			base.BeginClose();
			// With no level ups the ooblet summary opens next; otherwise the level-up panel
			// receives the recorded levels.
			if (levelUpsHappened.Count == 0)
			{
				ManagerSingleton<UIManager>.I().GetPanel<UI_OobletSummary>(null, 0, -1).Init();
				return;
			}
			
			var ui_pll = ManagerSingleton<UIManager>.I().GetPanel<UI_PlayerLevelUp>(null, 0, -1);
			ui_pll.Init_PlayerLevelUp(levelUpsHappened);
			// The list is cleared after it is handed over; Awake creates a new one for the next
			// summary.
			levelUpsHappened = null;
		}
	}

	private void EndDayStuff()
    {
		// Erases stats.  Never put directly into the stat function... its many uses are way too varried for that.
		ManagerSingleton<Stats.Statistics>.I().loggedActionsSinceSleep = new List<Stats.LoggedAction>();
		// Today's battle moves are cleared together with the logged actions.
		ManagerSingleton<Stats.Statistics>.I().battleMovesUsedToday = new List<BattleMove_New>();

		// roll for cans to grow
		RegionLog.Get(SceneTag.newBadgetown_whitebox).MysteryCanGroups_GrowTime_DayEnd(SceneTag.newBadgetown_whitebox);

		// roll for gleamy day
		bool gleamText = HelperMonkey.PercentBasedChance(3f, 100f);
		// Gleamy has a 3 in 100 chance. It is overruled on a snowy day while snowOccured has been
		// counted fewer than two times.
		if (ServiceSingleton<GameManager>.I().todayTag == GameManager.DayTag.snowy
			&& ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.snowOccured, -1, null) < 2)
		{
			gleamText = false;
		}
		if (gleamText) ServiceSingleton<GameManager>.I().SetTodayTag(GameManager.DayTag.gleamy);

		// reset wild region herds (and if a shiny will spawn today)
		RegionLog.ResetHerds_STATIC(gleamText);

		// Daily Challenges Stuff
		ManagerSingleton<QuestManager>.I().BeginDailyChallenges(null);

		// now that gleamy is set.  check if an area now is open.
		for (int t = 0; t < ManagerSingleton<WorldManager>.I().townProjects.Length; t++)
        {
			// Null entries in townProjects are skipped.
			if (ManagerSingleton<WorldManager>.I().townProjects[t] != null)
				ManagerSingleton<WorldManager>.I().townProjects[t].EV().OnDayEnd();
		}
		TownProjectState.TickAll();

		// Sleep Care
		ServiceSingleton<GameManager>.I().overnightSleepCounter++;
		
		WildlandsChallenge.NewDay();

		// unlock dirigible?
		if (EventChain_PantsabearHill.GetES() == EventChain_PantsabearHill.EventState.done
			&& EventChain_Dirigible.instance.GetES() != EventChain_Dirigible.EventState.done)  // basically, blerri must have both of these happen, but in any order
		{
			//unlock next dirigible domino
			ManagerSingleton<QuestManager>.I().tippytopBecomeActiveAfterSleepCount++;
		}

		// halloween if it's halloween today!
		try
		{
			// The halloween chain changes only when whether it exists disagrees with whether today
			// is the date: it is forced and loaded on the date, or ended when it exists off the
			// date.
			bool eventIsHappening = EventChain_HalloweenEvent.instance != null;
			bool todayIsDateOfHalloween = GameManager.HalloweenDate(false);
			if (eventIsHappening != todayIsDateOfHalloween)
            {
				if (todayIsDateOfHalloween)
                {
					EventChainHelper.ForceEventChain(EventChainType.halloweenEvent);
					EventChainHelper.LoadEC(EventChainType.halloweenEvent, true);
				}
				else if (EventChain_HalloweenEvent.instance != null)
					EventChain_HalloweenEvent.instance.EndHalloween();
			}
		}
		catch (Exception e)
		{
			// A failure here is reported instead of thrown, which leaves the rollover steps
			// already done in place.
			OobletsExceptionDisplayer.OobletsException("could not begin or end halloween event", e, true, false, "", false, true);
		}
    }
}
