/*
 * Drives a short quest sequence whose progress is stored in QuestManager's cola_C_state rather
 * than on this component. SetES records a state and runs its entry actions in OnStateChanged,
 * while Update polls each frame to advance it. First initialization steps from none to
 * waitingToLeaveHouse, which dries the farm. Leaving the player house starts a watering quest on a
 * forced sunny day, a watering interaction then opens a four-step energy tutorial, and finishing
 * the quest completes it and hands over to the colaD chain.
 */
using UnityEngine;

public class EventChain_Cola_C : WorldEventChain
{
	public enum EventState
	{
		none,
		waitingToLeaveHouse,
		waterPlantsAgain,
		waterPlantsAgain_showTutorial,
		waterPlantsDone,
		endChain
	}

	public static EventChain_Cola_C instance;

	public EventState GetES()
	{
		return QuestManager.I().cola_C_state;
	}

	/// <summary>
	/// Entry actions in OnStateChanged run only when the stored state actually changes, so setting
	/// the current state again does nothing.
	/// </summary>
	public void SetES(EventState state)
	{
		if (!(QuestManager.I().cola_C_state == state))
		{
			QuestManager.I().cola_C_state = state;
			OnStateChanged();
		}
	}

	public override void InitializeEventChain(bool firstTime)
	{
		instance = this;
		if (firstTime)
		{
			NextState();
		}
	}

	private void OnStateChanged()
	{
		switch (GetES())
		{
		case EventState.waitingToLeaveHouse:
			TileStuff.TileManager.I().DryOutFarm();
			break;
		case EventState.waterPlantsAgain:
			TileStuff.TileManager.I().DryOutFarm();
			if (GameManager.I().todayTag != GameManager.DayTag.sunny)
			{
				GameManager.I().todayTag = GameManager.DayTag.sunny;
			}
			QuestManager.I().InitiateQuest(NPCName.nobody, EventLibrary.Get().cola_waterAgain);
			break;
		// The game leaves normal play for the tutorial; Splain4 is what returns it to the normal
		// state.
		case EventState.waterPlantsAgain_showTutorial:
			GameManager.I().TransitionState(GameManager.GameState.nonGame);
			Splain1();
			break;
		// Completing the quest and then advancing reaches endChain at once, which ends this chain
		// and begins colaD inside the same call.
		case EventState.waterPlantsDone:
			QuestManager.I().CompleteQuest(EventLibrary.Get().cola_waterAgain.questData);
			NextState();
			break;
		case EventState.endChain:
			EventChainHelper.EndEC(EventChainType.colaC, this);
			EventChainHelper.BeginEC(EventChainType.colaD);
			break;
		}
	}

	/// <summary>
	/// Each Splain step subscribes the next one to doneAction, so the tutorial advances one panel
	/// each time the tutorial text reports done.
	/// </summary>
	private void Splain1()
	{
		SystemToggle.Get().energyHUD = true;
		SystemToggle.Get().energyDeplete = true;
		UIManager.I().GetPanel<UI_EnergyHUD>();
		TTL().splainEnergy.ShowIfNotShowing();
		UIManager.I().GetPanel<UI_LookAtThis>().matchPosition = new Vector3(960f, 400f, 0f);
		UI_LookAtThis.instance.OverrideSizeAndColour(HelperMonkey.HexToColor(786493u), 1.5f, 0.7f);
		UI_TutorializedText.instance.doneAction += new UI_TutorializedText.DoThis(Splain2);
	}

	private void Splain2()
	{
		UIManager.I().GetPanel<UI_LookAtThis>().matchPosition = new Vector3(1631.8f, 1037f, 0f);
		UI_LookAtThis.instance.OverrideSizeAndColour(HelperMonkey.HexToColor(786493u), 2f, 0.7f);
		TTL().splainEnergy2.ShowIfNotShowing();
		UI_TutorializedText.instance.doneAction += new UI_TutorializedText.DoThis(Splain3);
	}

	private void Splain3()
	{
		UI_LookAtThis.instance.BeginClose();
		TTL().splainEnergy3.ShowIfNotShowing();
		UI_TutorializedText.instance.doneAction += new UI_TutorializedText.DoThis(Splain4);
	}

	private void Splain4()
	{
		UI_LookAtThis.instance.BeginClose();
		GameManager.I().GoToNormalState();
		TTL().End();
	}

	/// <summary>
	/// Relies on the enum's declared order, so from none this yields waitingToLeaveHouse, and from
	/// waterPlantsDone it yields endChain.
	/// </summary>
	private void NextState()
	{
		SetES((EventState)(GetES() + 1));
	}

	private void Update()
	{
		if (GameManager.I().currentState != 0)
		{
			return;
		}
		// Independently of the chain state, a blocked Badgetown scene plus the named trigger makes
		// the player voice a reminder to water the crops before leaving.
		if (AreaTriggerToScene3.SceneBlocked(SceneTag.newBadgetown_whitebox) && Trigger("dontleave", EventChain_NewIntroB.TL()))
		{
			DialogueGroup autoReplaceDialogue_player_shooable = NPCLibrary.Get().autoReplaceDialogue_player_shooable;
			DialogueHandler.I().JustSpeak_String_SupplyDG(NPCName.playersOwnThoughts, TextLibrary.tutorial_waterCropsBeforeLeaving, autoReplaceDialogue_player_shooable, DialogueHandler.ZoomType.none, DialogueHandler.TravelMode.playerStay);
		}
		switch (GetES())
		{
		case EventState.waitingToLeaveHouse:
			if (GameManager.I().WhatSceneAreWeIn() != SceneTag.playerHouse)
			{
				NextState();
			}
			break;
		case EventState.waterPlantsAgain:
		case EventState.waterPlantsAgain_showTutorial:
			WaterQuestTick();
			break;
		}
	}

	private bool LookingAtTile()
	{
		if (UI_TooltipHUD.interact0 != null && UI_TooltipHUD.interact0.target != null && UI_TooltipHUD.interact0.target.GetType() != typeof(TileInteractor) && UI_TooltipHUD.interact0.GetActionString() == "WaterInteraction")
		{
			return true;
		}
		return false;
	}

	private void WaterQuestTick()
	{
		// A finished quest takes priority over the tutorial, and the tutorial state is entered
		// only from waterPlantsAgain, so it starts at most once.
		QuestStatus questByData = QuestManager.I().GetQuestByData(EventLibrary.Get().cola_waterAgain.questData);
		if (questByData != null && questByData.IndexOfFirstIncompleteSubQuest() == -1)
		{
			SetES(EventState.waterPlantsDone);
		}
		else if (GetES() == EventState.waterPlantsAgain && LookingAtTile())
		{
			SetES(EventState.waterPlantsAgain_showTutorial);
		}
	}
}
