/*
 * Runs the wildlands panel, which shows the current challenge, a points meter toward the next
 * wildlands level, the reward for an upcoming level and the ooblets deposited in the wildlands.
 * Init reloads the challenge, draws the meter without animation, can complete a finished quest,
 * fills the ooblet list and hooks the single deposit slot. Refresh caches the challenge in the
 * field c, which the slot, seed filter and button handlers read. Completing a challenge can start
 * MeterInc, whose earning flag blocks retrieval, adding ooblets and cancel input until it ends. A
 * level-up then opens a level-up panel whose close callback, GiveReward, hands out the reward and
 * area alerts.
 */
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static UI_HomebuddyDialog;

public class UI_Wildlands : UI_Panel, IRecordInstance
{
	/// <summary>
	/// Set by RecordInstance and read by CloseIfNotClosed.
	/// </summary>
	public static UI_Wildlands instance;

	public ContainedText challengeHeader;
	public ContainedText challengeDetails;

	public TMP_Text curLevel;
	public TMP_Text nextLevel;
	public TMP_Text points;

	/// <summary>
	/// Challenge cached by Refresh; null when there is none, and still set when it is done.
	/// </summary>
	WildlandsChallenge c;

	public UI_LinearMeter pointsMeter;
	public AltButtonJuice2 doneChallengeBtn;
	public AltButtonJuice2 cancelChallengeBtn;
	public ListBehaviourHandler deposit_lbh;

	//somewhat hacky
	public GameObject challengeContainer;
	public GameObject noChallengeContainer;
	public GameObject ready;
	public GameObject checkbox;

	//geez :)
	public float speeeed;

	//REWARDS
	public ContainedText rewardName1;
	public TMP_Text rewardName2;
	public Image rewardSprite;

	public OobletListRenderer oobletList;
	/// <summary>
	/// Being a true constant, RenderReward always takes its discrete-reward branch.
	/// </summary>
	public const bool discreteRewardsInsteadOfPointsTowardsLevels = true;
	public GameObject rewardSection;

	/// <summary>
	/// True while MeterInc animates; RetrieveOoblet, Button_AddAnOoblet and Update return early
	/// until it is cleared.
	/// </summary>
	bool earning;

	public void RecordInstance()
	{
		instance = this;
	}

	public void Init(bool questFinished = false)
	{
		// Must run before FinishQuestOnOpen, which reads c and would find it null otherwise.
		Refresh();

		// hard sets the meter instantly, and hideIfNoMoreLevels hides the whole meter section once
		// the stored level plus two reaches 11.
		RenderMeter(ManagerSingleton<WorldManager>.I().wildlandsPoints, WildlandsSystemLibrary.Get().PointsTarget(WorldManager.I().wildlandsLevel), WorldManager.I().wildlandsLevel, true, true);

		if (questFinished)
		{
			FinishQuestOnOpen();
		}

		// The list is created when missing so the copy below has something to copy.
		if (ManagerSingleton<OobletManager>.I().depositedOobletsInWildlands == null)
		{
			ManagerSingleton<OobletManager>.I().depositedOobletsInWildlands = new List<OobletStats>();
		}
		// The copy is reversed so the most recently deposited ooblet is listed first, leaving the
		// stored order untouched.
		List<OobletStats> deposited = new List<OobletStats>(ManagerSingleton<OobletManager>.I().depositedOobletsInWildlands);
		deposited.Reverse();

		// The ooblet still hiding for a challenge is greyed out; RetrieveOoblet refuses it as
		// well.
		oobletList.GreyOutOoblets(new List<OobletStats>() { ManagerSingleton<OobletManager>.I().hidingWildlandsOoblet});
		oobletList.Init(deposited, "", "retrieve", true);
		oobletList.SetAltSubmitAction(RetrieveOoblet);
		oobletList.Refresh(deposited);
		oobletList.transform.parent.GetComponent<MyContentSizeFitter>().Resize(true);

		// Each handler is removed before it is added, so repeated calls to Init keep one of each.
		deposit_lbh.renderDelegate -= RenderSlot;
		deposit_lbh.renderDelegate += RenderSlot;
		deposit_lbh.submitDelegate -= ConfirmSlot;
		deposit_lbh.submitDelegate += ConfirmSlot;
		// Runs again after the slot handlers are attached, so FillList draws the slot through
		// RenderSlot.
		Refresh();
	}

	/// <summary>
	/// Draws the one deposit slot from the quest manager's box cell. Outside a giveSeed challenge
	/// an empty slot is hidden; during giveSeed it stays visible even when empty so a seed can be
	/// chosen, and its tooltip switches between choosing and taking.
	/// </summary>
	public void RenderSlot(int index, Transform root)
	{
		var cell = ManagerSingleton<QuestManager>.I().wildlandsBoxCell;

		Image img = root.Find("btn/icon").GetComponent<Image>();
		if (cell.IsEmpty())
		{
			img.enabled = false;
		}
		else
		{
			img.enabled = true;
			img.sprite = cell.template.sprite;
		}

		bool giveSeed = c != null && c.wildlandsChallengeType == WildlandsChallenge.WildlandsChallengeType.giveSeed;
		if (!giveSeed && cell.IsEmpty())
		{
			root.gameObject.SetActive(false);
		}
		else
		{
			root.gameObject.SetActive(true);
			root.GetComponentInChildren<AltButtonJuice2>().UnDisable(true);
			root.GetComponentInChildren<Button>().interactable = true;	
		}

		if (giveSeed)
		{
			root.GetComponentInChildren<ToolTippableUI>().aButton = cell.IsEmpty() ? "choose item" : "take item";
		}
	}

	/// <summary>
	/// An empty cell opens the seed picker; a filled cell gives one of its item back to the player
	/// inventory and sets its amount to zero, so that removing it returns the seed.
	/// </summary>
	public void ConfirmSlot(int index, Transform root)
	{
		var cell = ManagerSingleton<QuestManager>.I().wildlandsBoxCell;

		//open submit seed
		if (cell.IsEmpty())
		{
			OpenList();
			return;
		}


		//remove cell, return seed
		InventoryManager.PlayerInv().Add(cell.template, 1);
		cell.amt = 0;

		Refresh();
	}

	void OpenList()
	{
		// GetPanel opens the list, and the handlers are then attached with += on its static
		// instance.
		UI_FilteredInventoryList ui_filteredInventoryList = ManagerSingleton<UIManager>.I().GetPanel<UI_FilteredInventoryList>();
		UI_FilteredInventoryList.instance.action += SubmitSeed;
		UI_FilteredInventoryList.instance.singleItemsOnly = true;
		UI_FilteredInventoryList.instance.disableFilter += CantBePlaced;
		// Figurines accepts every item, so which items are usable is decided by CantBePlaced
		// alone.
		UI_FilteredInventoryList.instance.Init(Figurines, "Select the ooblet seed!", UI_Processor.addTooltip.ToString(), false, -631.96f);
	}

	bool Figurines(CollectableItem itm)
	{
		return true;
	}

	/// <summary>
	/// Returns true to disable an item. Only a SeedItem whose associatedOoblet equals the challenge
	/// ooblet stays enabled; with no challenge every item is disabled.
	/// </summary>
	bool CantBePlaced(CollectableItem itm)
	{
		if (c != null)
		{
			//get result, check if disable

			var seedItem = itm as SeedItem;

			if (seedItem != null && seedItem.associatedOoblet == c.ooblet)
			{	
				//valid
				return false;
			}
			else
			{	
				//disable
				return true;
			}
		}
		return true;
	}

	/// <summary>
	/// Whatever amount is passed, one of the item goes into the box cell and one is consumed from
	/// the source cell.
	/// </summary>
	void SubmitSeed(InventoryCell cell, int amount)
	{
		//submit cell to system
		ManagerSingleton<QuestManager>.I().wildlandsBoxCell.SetItemAndQuantity(cell.template, 1);
		cell.ConsumeOne();
		//refresh this view 
		Refresh();
	}

	/// <summary>
	/// Spawns the ooblet at the player and tries to add it to the entourage; on failure the world
	/// link is cleared and the spawned object destroyed, on success the panel closes.
	/// </summary>
	void RetrieveOoblet(OobletStats obj)
	{
		if (earning)
		{
			return;
		}

		if (obj == ManagerSingleton<OobletManager>.I().hidingWildlandsOoblet)
		{
			ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(oobletStillHiding.ToString(obj.NickName), -1, false, true);
			return;
		}

		//spawn into pos
		var ooblet = obj.oobletType.SpawnOoblet(obj, Player.instance.transform.position, Quaternion.identity);

		//add 
		bool success = JoinEntourage(obj);

		if (!success)
		{
			//deleteobj
			obj.oobletInWorld = null;
			Destroy(ooblet);
		}
		else
		{
			//close this
			CloseUI();
		}
	}

	public void Button_AddAnOoblet()
	{
		// Blocked while the meter animates.
		if (earning)
		{
			return;
		}
		//need to call the scanner :)

		//mimic logic from OobletDepositInteractor
		OobletDepositInteractor scanner = FindObjectOfType<OobletDepositInteractor>();
		if (scanner != null) 
		{
			scanner.StartCoroutine(scanner.ChooseOobletRoutine_UI());
		}
	}

	//vars
	IEnumerator MeterInc(int byAmt)
	{
		// Animates a local copy of the points and level rather than the stored ones. Each frame
		// adds unscaledDeltaTime × speeeed, so pausing time does not stall it; the loop runs while
		// remaining points are at least zero, one frame past the amount. With byAmt 25, speeeed 50
		// and 0.02 s frames, each frame adds 1, taking about 26 frames. Reaching the target resets
		// the local points to zero and raises the local level.
		earning = true;

		//recval
		int[] pointsPerLevel = WildlandsSystemLibrary.Get().pointsPerLevel;
		int level = WorldManager.I().wildlandsLevel;
		float curPoints = WorldManager.I().wildlandsPoints;

		float remainingPoints = byAmt;

		pointsMeter.sound = true;

		while (remainingPoints >= 0)
		{
			int goesUpTo = WildlandsSystemLibrary.Get().PointsTarget(level);
			float inc = Time.unscaledDeltaTime * speeeed;
			curPoints += inc;
			remainingPoints -= inc;

			if (curPoints >= goesUpTo)
			{
				curPoints = 0;
				level++;
			}

			RenderMeter(curPoints, goesUpTo, level);

			yield return null;
		}

		pointsMeter.sound = false;

		// After the animation, the meter is redrawn from the stored points and level, replacing
		// the locally animated values.
		Refresh();

		RenderMeter(
			ManagerSingleton<WorldManager>.I().wildlandsPoints, 
			WildlandsSystemLibrary.Get().PointsTarget(WorldManager.I().wildlandsLevel),
			WorldManager.I().wildlandsLevel);

		// RenderReward clears this flag, so each level-up is shown once.
		if (WildlandsChallenge.levelUpHappened)
		{
			RenderReward();
		}

		earning = false;
	}

	public GameObject meterSection;

	/// <summary>
	/// lvl is the stored level; labels show lvl+1 as the current level and lvl+2 as the next.
	/// Stored level 3 shows Level 4 and Level 5, with the Level 5 reward. From stored level 9
	/// upward the next-level label is blank.
	/// </summary>
	void RenderMeter(float curPoints, int targetPoints, int lvl, bool hard = false, bool hideIfNoMoreLevels = false)
	{

		int nextLvl = lvl + 1;
		int afterThatLevelWeGoingTo = lvl + 2;

		bool endOfTheLine = false;

		if (afterThatLevelWeGoingTo >= 11)
		{
			//when its undefined
			endOfTheLine = true;
		}

		// The reward is drawn even when the meter section is hidden just below.
		RenderReward(afterThatLevelWeGoingTo, WildlandsChallenge.Get(false));

		if (hideIfNoMoreLevels && endOfTheLine)
		{
			meterSection.SetActive(false);
			return;
		}
		else
		{
			meterSection.SetActive(true);
		}

		//set :)
		if (hard)
		{
			pointsMeter.HardSet(curPoints, targetPoints);
		}
		else
		{
			pointsMeter.SetValues(curPoints, targetPoints);
		}

		curLevel.text = levelX.ToString(nextLvl);
		nextLevel.text = endOfTheLine ? nextLevel.text = "" : levelX.ToString(afterThatLevelWeGoingTo);

		//points
		points.text = Mathf.FloorToInt(curPoints).ToString() + "/" + targetPoints.ToString();
	}

	/// <summary>
	/// Levels 3, 4, 5, 7, 8 and 9 come from the rewards table; 2, 6 and 10 show area names with the
	/// traffic cone sprite. Any other level shows the challenge's custom reward, if it has an item,
	/// and moves the section to a higher spot. An empty name hides the section.
	/// </summary>
	void RenderReward(int level, WildlandsChallenge chall)
	{
		try
		{
			//move it up :)
			RectTransform tr = rewardSection.transform as RectTransform;
			// The position is reset on every call so a shift made for a custom reward does not
			// persist into the next draw.
			tr.anchoredPosition = new Vector2(tr.anchoredPosition.x, -407.893f);

			//discrete
			if (discreteRewardsInsteadOfPointsTowardsLevels)
			{			
				string rewardName = "";
				rewardSprite.transform.localScale = Vector3.one;

				switch (level)
				{
					//prize rewards
					case 3:
					case 4:
					case 5:
					case 7:
					case 8:
					case 9:

						rewardName = WildlandsSystemLibrary.Get().rewards[level].DisplayName();
						WildlandsSystemLibrary.Get().rewards[level].DrawSprite(rewardSprite);

						break;
					//area rewards
					case 2:

						rewardName = areaUnlock2Name;
						rewardSprite.sprite = GraphicsLibrary.Get().trafficCone;

						break;
					case 6:

						rewardName = areaUnlock6Name;
						rewardSprite.sprite = GraphicsLibrary.Get().trafficCone;

						break;
					case 10:

						rewardName = areaUnlock10Name;
						rewardSprite.sprite = GraphicsLibrary.Get().trafficCone;

						break;
					default:

						//special case, just have the current challenge as the reward :)
						if (chall != null && chall.customReward != null && chall.customReward.item != null)
						{
							rewardName = chall.customReward.Description_Item();

							chall.customReward.DrawSprite(rewardSprite);
							tr.anchoredPosition = new Vector2(tr.anchoredPosition.x, -169.68f);
						}
						else
						{
							rewardName = "";
							rewardSprite.sprite = null;
						}

						break;
				}

				rewardSection.SetActive(rewardName != "");
				rewardName1.SetText(rewardName);
				rewardName2.text = rewardName;
			}
		}
		catch (Exception e)
		{
			// Errors are reported with the challenge type instead of being rethrown.
			DebugGUI.OobletsException("Challenge exception : " + chall.wildlandsChallengeType.ToString() + " \n " + e.Message, e, true, true, "");
		}
	}

	public void Refresh()
	{
		// A challenge counts as absent when it is null or already done.
		c = WildlandsChallenge.Get(false);
		// One slot is drawn, and RenderSlot reads c, so c is loaded first.
		deposit_lbh.FillList(1);

		bool noChallenge = c == null || (c.done);

		if (!noChallenge)
		{
			// Any refresh showing an active challenge marks it seen.
			c.seen = true;
		}

		//boom
		RefreshEndsSoon(noChallenge, c);

		challengeContainer.SetActive(!noChallenge);
		noChallengeContainer.SetActive(noChallenge);

		cancelChallengeBtn.transform.parent.gameObject.SetActive(!noChallenge);
		doneChallengeBtn.transform.parent.gameObject.SetActive(!noChallenge);

		if (noChallenge)
		{
			noChallengeMsg.SetText(noChallengeContainer);
		}

		//show header etc!
		if (!noChallenge)
		{
			DrawChallenge();
		}

		int level = WorldManager.I().wildlandsLevel;
		int target = WildlandsSystemLibrary.Get().PointsTarget(level);
		int points = WorldManager.I().wildlandsPoints;
	}

	//pretty lonely not being redundant going into the file
	public static void LocalizeStrings()
	{
		#region Warning
		// The static text objects stay null until this runs, so it must run before any method here
		// formats them.
		atLeastOneErr = TextObject.QuickObj(
			"You need to keep at least one ooblet!",
			"UI_Wildlands",
			-1, "", "");

		areYouSure = TextObject.QuickObj(
			"Are you sure you want to send {0} to the Wildlands?",
			"UI_Wildlands",
			-1, "", "");

		oobReturned = TextObject.QuickObj(
			"{0} returned to the Wildlands",
			"UI_Wildlands",
			-1, "", "");

		rehomeTooltip = TextObject.QuickObj(
			"rehome this ooblet",
			"UI_Wildlands",
			-1, "", "");

		noChallengeMsg = TextObject.QuickObj(
			"A new wildlands goal will be assigned soon!",
			"UI_Wildlands",
			-1, "", "");

		newChallengeWillBegin = TextObject.QuickObj(
			"A new challenge will begin tomorrow",
			 "UI_Wildlands",
			 -1, "", "");

		challengeWillEnd = TextObject.QuickObj(
			"This challenge will end in {0} days",
			"UI_Wildlands",
			-1, "", "");

		endsTonight = TextObject.QuickObj(
			"This challenge will end tonight",
			"UI_Wildlands",
			-1, "", "");
		#endregion

		daySingular = TextObject.Create("UI_Wildlands/daySingular", "day", "");
		dayPlural = TextObject.Create("UI_Wildlands/dayPlural", "days", "");
		minuteSingular = TextObject.Create("UI_Wildlands/minuteSingular", "minute", "");
		minutePlural = TextObject.Create("UI_Wildlands/minutePlural", "minutes", "");
		secondSingular = TextObject.Create("UI_Wildlands/secondSingular", "second", "");
		secondPlural = TextObject.Create("UI_Wildlands/secondPlural", "seconds", "");
		levelX = TextObject.Create("UI_Wildlands/levelX", "Level {0}", "");
		levelUp = TextObject.Create("UI_Wildlands/levelUp", "Wildlands Level Up!", "");
		seaDanglingAvailable = TextObject.QuickObj("The Wildlands sea-dangling area is now accessible!", "UI_Wildlands", -1, "", "");
		nurnyAreaAvailable = TextObject.QuickObj("The Wildlands nurny mine is now accessible!", "UI_Wildlands", -1, "", "");
		spicySpearsAvailable = TextObject.QuickObj("A rare item can now be found in the Wildlands!", "UI_Wildlands", -1, "", "");
		// DoneBtn fills {0} with the seed's display name.
		submitConf = TextObject.Create("UI_Wildlands/submitConf", "Submit the {0}?\nYou won't be able to get it back!", "");
		cancelConf = TextObject.Create("UI_Wildlands/cancelConf", "Are you sure you want to cancel this challenge?", "");
		// {0} takes the ooblet's nickname.
		oobletStillHiding = TextObject.Create("UI_Wildlands/oobletStillHiding", "{0} is still hiding, find them first!", "");
		// RenderReward shows these for levels 2, 6 and 10.
		areaUnlock2Name = TextObject.Create("UI_Wildlands/areaUnlock2Name", "Spicyspear Scrub", "");
		areaUnlock6Name = TextObject.Create("UI_Wildlands/areaUnlock6Name", "Droneydrip Pond", "");
		areaUnlock10Name = TextObject.Create("UI_Wildlands/areaUnlock10Name", "Nurnycrop Crag", "");
	}

	internal static TextObject atLeastOneErr;
	internal static TextObject areYouSure;
	internal static TextObject oobReturned;
	internal static TextObject rehomeTooltip;
	internal static TextObject newChallengeWillBegin;
	internal static TextObject challengeWillEnd;
	internal static TextObject daySingular;
	internal static TextObject dayPlural;
	internal static TextObject minuteSingular;
	internal static TextObject minutePlural;
	internal static TextObject secondSingular;
	internal static TextObject secondPlural;
	internal static TextObject levelX;
	internal static TextObject levelUp;
	internal static TextObject seaDanglingAvailable;
	internal static TextObject nurnyAreaAvailable;
	internal static TextObject spicySpearsAvailable;
	internal static TextObject submitConf;
	internal static TextObject cancelConf;
	internal static TextObject endsTonight;
	internal static TextObject oobletStillHiding;
	internal static TextObject areaUnlock2Name;
	internal static TextObject areaUnlock6Name;
	internal static TextObject areaUnlock10Name;
	internal static TextObject noChallengeMsg;

	public GameObject endsSoon;
	public GameObject beginsSoon;

	void RefreshEndsSoon(bool noChallenge, WildlandsChallenge challenge)
	{
		endsSoon.SetActive(!noChallenge);
		beginsSoon.SetActive(noChallenge);

		if (noChallenge)
		{
			OobletsTime.Now();

			DrawTime(beginsSoon, newChallengeWillBegin);
		}
		else
		{
			// Days left is endsOnDay minus the sleep counter; endsOnDay 12 with counter 10 gives 2
			// and "will end in 2 days", while counter 11 gives 1 and "ends tonight".
			DrawTime2(endsSoon, challenge.endsOnDay - ServiceSingleton<GameManager>.I().overnightSleepCounter);
		}
	}

	void DrawTime2(GameObject timeRender, int t)
	{
		// Counts of one or less, zero and negatives included, show the ends-tonight text. This
		// local shadows the static field, so the field is reached through the class name.
		bool endsTonight = t <= 1;
		BounceNotification bounce = timeRender.GetComponentInChildren<BounceNotification>();
		if (bounce != null)
		{
			bounce.enabled = false;
		}

		ContainedText text = timeRender.GetComponentInChildren<ContainedText>();
		Debug.Log(t);

		if (endsTonight)
		{
			text.SetText(UI_Wildlands.endsTonight.ToString());
		}
		else
		{
			string i = t.ToString();

			text.SetText(UI_Wildlands.challengeWillEnd.ToString(i));
		}
	}

	void DrawTime(GameObject timeRender, TextObject text)
	{
		BounceNotification bounce = timeRender.GetComponentInChildren<BounceNotification>();
        if (bounce != null)
        {
			// The begins-soon note bounces; the ends-soon one has its bounce turned off in
			// DrawTime2.
			bounce.enabled = true;
        }

		timeRender.GetComponentInChildren<ContainedText>().SetText(text.ToString());
	}
	public override void OnPanelIsClosing()
	{
        //refresh it!
		OobletDepositInteractor.TryRefreshBounce();
    }

	void RenderReward()
	{
		// The flag is cleared first so MeterInc won't show the same level-up again.
		WildlandsChallenge.levelUpHappened = false;
		ManagerSingleton<UIManager>.I().GetPanel<UI_GenericModal>(null, 2);

		string nextLvl = levelX.ToString((WorldManager.I().wildlandsLevel + 1).ToString());
		ManagerSingleton<UIManager>.I().GetPanel<UI_PlayerLevelUp>().Init_Generic(levelUp.ToString(), nextLvl);
		// Assigned with =, replacing any earlier close handler, so GiveReward runs when the
		// level-up panel closes.
		UI_PlayerLevelUp.instance.onClose = GiveReward;
	}

	void GiveReward()
	{
		// Stored level 5 gives player-facing level 6 and rewards[6]. A level that OutOfRange
		// reports outside the table uses fallbackReward, and a nullReward type gives nothing.
		int playerFacingLevel = WorldManager.I().wildlandsLevel + 1;

		Reward _reward = null;
		if (HelperMonkey.OutOfRange(playerFacingLevel, WildlandsSystemLibrary.Get().rewards.Length))
		{
			//custom reward :)
			_reward = WildlandsSystemLibrary.Get().fallbackReward;
		}
		else
		{
			//standard
			_reward = WildlandsSystemLibrary.Get().rewards[playerFacingLevel];
		}

		//for custom default
		if (_reward != null && _reward.rewardType == Reward.RewardType.nullReward)
		{
			_reward = null;
		}

		if (_reward != null)
		{
			ManagerSingleton<UIManager>.I().GetPanel<UI_JunkGet_Simple>().Go(new Reward[] { _reward }, NPCName.nobody);
		}

		//outputs
		if (playerFacingLevel == WildlandsSystemLibrary.Get().fishingAreaUnlockLevel)
		{
			UI_QueuedAlert.NewAlert_B(seaDanglingAvailable, 0.1f);
		}
		else if (playerFacingLevel == WildlandsSystemLibrary.Get().nurnyAreaUnlockLevel)
		{
			UI_QueuedAlert.NewAlert_B(nurnyAreaAvailable, 0.1f);
		}
		else if (playerFacingLevel == WildlandsSystemLibrary.Get().spicyAreaUnlockLevel)
		{
			UI_QueuedAlert.NewAlert_B(spicySpearsAvailable, 0.1f);
		}
	}

	/// <summary>
	/// The done and cancel buttons are never enabled together: a ready challenge enables done and
	/// disables cancel, otherwise the reverse, and the ready marker and checkbox appear only when
	/// ready.
	/// </summary>
	void DrawChallenge()
	{
        //now render it
        //set name
        //set type
        string header = c.Header();
        string contents = c.Details();

        challengeHeader.SetText(header);
        challengeDetails.SetText(contents);

        bool done = c.ReadyToBeDone();

        if (done)
        {
            doneChallengeBtn.UnDisable(true);
            cancelChallengeBtn.Disable(true);
        }
        else
        {
            doneChallengeBtn.Disable(true);
            cancelChallengeBtn.UnDisable(true);
        }

        ready.SetActive(done);
        checkbox.SetActive(done);
	}

	private void Update()
	{

        if (earning)
        {
            return;
        }

        if (closing || opening)
		{
			return;
		}

		InputController.GetInputObjects(out InputController inp, out Rewired.Player d_playerInput);
		// Cancel closes the panel only when it is the highest modal, so a dialog above it handles
		// cancel first.
		if (inp.CancelBtn(d_playerInput) && ManagerSingleton<UIManager>.I().highestModal == this)
		{
			CloseUI();
		}
	}

	void CloseUI()
	{
		// The camera and game state are restored before the panel begins closing.
		CameraLerp.InstantDefault();
		ServiceSingleton<GameManager>.I().GoToNormalState();
		BeginClose();
	}

	public void DoneBtn()
	{
		//could be slightly wrong ordering for reward+output in the episode edge cases
		if (closing || opening || c == null)
		{
			return;
		}

		//so you can't cheese it
		if (c.ReadyToBeDone() == false)
		{
			return;
		}

		//behaviour on completion!
		if (ManagerSingleton<QuestManager>.I().wildlandsC.wildlandsChallengeType == WildlandsChallenge.WildlandsChallengeType.findOoblet)
		{
			//remove!
			var first = ManagerSingleton<OobletManager>.I().RemoveFirstGuestOobletByOwner("wildlands");

			//instead - play the fakenews scan routine :D
			OobletDepositInteractor interactor = FindObjectOfType<OobletDepositInteractor>();
			// With no interactor in the scene, completion falls through to the paths below.
			if (interactor != null)
			{
				//scan 
				interactor.StartCoroutine(interactor.Scan_Routine(first.GetComponent<FollowBaby>(), ManagerSingleton<OobletManager>.I().hidingWildlandsOoblet, true));
				return;
			}
		}

		//the order is kinda bad here haha, but whatever

		//load reward before :) (might not be an option for the custom ones)
		if (ManagerSingleton<QuestManager>.I().wildlandsC.fallbackChallenge)
		{
			rewardSection.SetActive(false);

			//load reward before :) (might not be an option for the custom ones)
			if (ManagerSingleton<QuestManager>.I().wildlandsC.wildlandsChallengeType == WildlandsChallenge.WildlandsChallengeType.giveSeed)
			{
				var i = (submitConf.ToString(ManagerSingleton<QuestManager>.I().wildlandsBoxCell.template.DisplayName(false)));
				ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1).Init(i, -300f, false);
				// The handler is added to the shared dialog instance and runs only if the player
				// confirms.
				UI_ConfirmationDialog.instance.action += FinishQuestFallback;
				return;
			}
		}
		else
		{
			//if going until 30, dont let it give the same level reward :)
			if (ManagerSingleton<QuestManager>.I().wildlandsC.wildlandsChallengeType == WildlandsChallenge.WildlandsChallengeType.giveSeed)
			{
				var i = (submitConf.ToString(ManagerSingleton<QuestManager>.I().wildlandsBoxCell.template.DisplayName(false)));
				ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1).Init(i, -300f, false);
				UI_ConfirmationDialog.instance.action += FinishQuest;
				//show it
				return;
			}
			else
			{
				//meter update
				StartCoroutine(MeterInc(25));
			}
		}

		//lol confusing :( - this really needs a refactor but deadline bro - AAAAAAAAAAAAAAAAAA
		c.BeDone();
		Refresh(); //we did quite well with this tbh :O (since day 1)

    }

	/// <summary>
	/// StartCoroutine runs MeterInc up to its first yield at once, so it reads the stored points
	/// before BeDone runs, and its closing redraw reads whatever is stored by then.
	/// </summary>
	public void FinishQuest()
	{
		StartCoroutine(MeterInc(25)); 

		c.BeDone();
		Refresh(); 
	}

    /// <summary>
    /// Fallback completion adds no meter points.
    /// </summary>
    public void FinishQuestFallback()
    {
        c.BeDone();
        Refresh();
    }

    public void CancelBtn()
	{
		if (closing || opening || c == null)
		{
			return;
		}

		// A ready challenge can't be cancelled, only completed.
		if (c.ReadyToBeDone())
		{
			return;
		}

		//so you can't cheese it
		ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1).Init(cancelConf.ToString(), 0);
		UI_ConfirmationDialog.instance.action += RemoveChallenge;
	}

	//challenge cancel
	public void RemoveChallenge()
	{
		//remove challenge
		//denounciate it (for a day :D)
		//allow a new 
		ManagerSingleton<QuestManager>.I().BroadcastString("remove_" + ManagerSingleton<QuestManager>.I().wildlandsC.findOobSpawnSpot);
		ManagerSingleton<QuestManager>.I().wildlandsC = null;
		ManagerSingleton<OobletManager>.I().hidingWildlandsOoblet = null;

		Refresh();


		//popax today
        List<OobletStats> deposited = new List<OobletStats>(ManagerSingleton<OobletManager>.I().depositedOobletsInWildlands);

        // With no hiding ooblet left, nothing in the list stays greyed out.
        oobletList.GreyOutOoblets(null);
        oobletList.Refresh(deposited);
    }

	/// <summary>
	/// Called from Init after Refresh has set c. Zeroing targetAmount and showing the checkbox mark
	/// the challenge as met, then it completes like DoneBtn but without a confirmation dialog.
	/// </summary>
	void FinishQuestOnOpen()
	{
		checkbox.SetActive(true);
		c.targetAmount = 0;

        //load reward before :) (might not be an option for the custom ones)
        if (ManagerSingleton<QuestManager>.I().wildlandsC.fallbackChallenge)
        {
            rewardSection.SetActive(false);
        }
        else
        {
            StartCoroutine(MeterInc(25));
        }

        c.BeDone();
        Refresh();
	}

	//'leaving the ui lol'
	public static void CloseIfNotClosed()
	{
		// Skips starting a close that is already under way.
		if (instance != null && (!instance.closing))
		{
			instance.BeginClose();
		}
	}
}
