/*
 * Runs the chain that follows colaC, with its state kept in QuestManager's cola_D_state. First
 * initialization advances to goExplore, which resumes routines and resets Badgetown schedules for
 * every NPC but Tinstle, applies the colaIntroD template, starts an exploration quest, unblocks
 * the Badgetown scene and switches on several systems. When Badgetown loads during goExplore, the
 * quest completes, Tinstle's routine and dialogue are restored and a town project becomes
 * available; half a second later the chain ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EventChain_Cola_D : WorldEventChain
{
	public enum EventState
	{
		none,
		goExplore,
		goExploreDone,
		talkToTinstle,
		endTalkToTinstle,
		endChain
	}

	public static EventChain_Cola_D instance;

	public EventState GetES()
	{
		return QuestManager.I().cola_D_state;
	}

	public void SetES(EventState state)
	{
		if (!(QuestManager.I().cola_D_state == state))
		{
			QuestManager.I().cola_D_state = state;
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
		case EventState.goExplore:
			ResumeAllDailyosExceptTinstle();
			LoadDefaultState(EventLibrary.Get().colaIntroD);
			DefaultAllBadgetownsExceptTinstle();
			QuestManager.I().InitiateQuest(NPCName.nobody, EventLibrary.Get().cola_goExplore);
			AreaTriggerToScene3.UnblockThisScene(SceneTag.newBadgetown_whitebox);
			SystemToggle.Get().collectGarbage = true;
			SystemToggle.Get().pickupStuff = true;
			SystemToggle.Get().weedsRocksAndJunk = true;
			SystemToggle.Get().wildOobletsChallenge = true;
			SystemToggle.Get().till = true;
			SystemToggle.Get().removeWeeds = true;
			break;
		case EventState.goExploreDone:
			QuestManager.I().CompleteQuest(EventLibrary.Get().cola_goExplore.questData);
			NPCStatus.Get(NPCName.tinstle).ResumeDailyos();
			NPCStatus.Get(NPCName.tinstle).overridenPrimaryDialogue = null;
			TownProjectState.Get(TownProjects.TownProjectTag.openTownHall).MakeAvailable();
			break;
		case EventState.endChain:
			EventChainHelper.EndEC(EventChainType.colaD, this);
			break;
		}
	}

	public override void BadgetownLoaded()
	{
		if (GetES() == EventState.goExplore)
		{
			NextState();
			// The coroutine sets endChain directly, so talkToTinstle and endTalkToTinstle are
			// never entered on this path.
			StartCoroutine(EndInASec());
		}
	}

	private IEnumerator EndInASec()
	{
		yield return new WaitForSeconds(0.5f);
		SetES(EventState.endChain);
	}

	private void NextState()
	{
		SetES((EventState)(GetES() + 1));
	}

	private void DefaultAllBadgetownsExceptTinstle()
	{
		List<NPCName> except = new List<NPCName>
		{
			NPCName.tinstle
		};
		DefaultAllBadgetowns(except);
	}

	/// <summary>
	/// Walks every NPCName by casting indices from zero up to the name count, which treats the enum
	/// values as contiguous from zero; NPCs without static data are skipped.
	/// </summary>
	private void DefaultAllBadgetowns(List<NPCName> except)
	{
		for (int i = 0; i < System.Enum.GetNames(typeof(NPCName)).Length; i++)
		{
			NPCName npcName = (NPCName)i;
			StaticNPCData staticNPCData = StaticNPCData.Get(npcName);
			if (staticNPCData != null && staticNPCData.livesInBadgetownByDefault && !except.Contains(npcName))
			{
				DefaultSchedule(npcName);
			}
		}
	}

	private void ResumeAllDailyosExceptTinstle()
	{
		for (int i = 0; i < System.Enum.GetNames(typeof(NPCName)).Length; i++)
		{
			NPCName npcName = (NPCName)i;
			// Skips Tinstle and the enum's zero value, then resumes only NPCs whose static data
			// reports IsDailyoNPC.
			if (npcName != NPCName.tinstle && npcName != 0)
			{
				StaticNPCData staticNPCData = StaticNPCData.Get(npcName);
				if (staticNPCData != null && staticNPCData.IsDailyoNPC())
				{
					NPCStatus.Get(npcName).ResumeDailyos();
				}
			}
		}
	}
}
