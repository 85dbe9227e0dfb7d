/*
 * Runs a temporary side island reached through a bottle message found in town. On a town load,
 * either every bottle is removed or one random bottle is kept, depending on the day, the balloon
 * project and whether Nullwhere has been visited. Obtaining the bottle starts the island quest,
 * opens the island for two more days and schedules the next bottle. Loading the island applies a
 * persisted random species to its ooblets and closes the quest. The daily tick clears the chosen
 * scene and species once the window has passed.
 */
using System;
using UnityEngine;

public class EventChain_OobletIslands : WorldEventChain
{
	public EventChain_OobletIslands.EventState GetES()
	{
		return ManagerSingleton<QuestManager>.I().oobletIslands_state;
	}

	public void SetES(EventChain_OobletIslands.EventState state)
	{
		if (ManagerSingleton<QuestManager>.I().oobletIslands_state == state)
		{
			return;
		}
		ManagerSingleton<QuestManager>.I().oobletIslands_state = state;
	}

	public override void InitializeEventChain(bool firstTime)
	{
		EventChain_OobletIslands.instance = this;
	}

	/// <summary>
	/// The town and island checks are separate ifs, so both can run in one call before the base
	/// handler.
	/// </summary>
	public override void AnySceneLoaded(SceneTag s)
	{
		if (s == SceneTag.newBadgetown_whitebox)
		{
			OobletIslandsBottleMessage[] bottles = global::UnityEngine.Object.FindObjectsOfType<OobletIslandsBottleMessage>();
			// Every bottle is removed unless the next bottle day has arrived, the balloon project
			// is done and Nullwhere has been visited.
			if (ServiceSingleton<GameManager>.I().day < ManagerSingleton<WorldManager>.I().nextOobletIslandBottleDay || TownProjectState.Get(TownProjects.TownProjectTag.balloon, true).Status != TownProjects.TownProjectStatus.done || !WildlandsChallenge.Visited(SceneTag.nullwhereTrail))
			{
				for (int i = 0; i < bottles.Length; i++)
				{
					global::UnityEngine.Object.Destroy(bottles[i].gameObject);
				}
			}
			else
			{
				// Keeps one random bottle and destroys the rest. With three bottles and keptIndex
				// 1, bottles 0 and 2 are destroyed.
				int keptIndex = global::UnityEngine.Random.Range(0, bottles.Length);
				this.activeBottle = bottles[keptIndex];
				for (int j = 0; j < bottles.Length; j++)
				{
					if (j != keptIndex)
					{
						global::UnityEngine.Object.Destroy(bottles[j].gameObject);
					}
				}
			}
		}
		// Reaching the island counts as finishing the quest, so it is ended and taken off the
		// quest list.
		if (s == this.GetActiveIslandSceneTag())
		{
			this.ConfigureIsland();
			QuestStatus questInstance = EventChain_OobletIslands.GetQuestInstance();
			if (questInstance != null)
			{
				ManagerSingleton<QuestManager>.I().EndQuest(questInstance, true);
				ManagerSingleton<QuestManager>.I().quests.Remove(questInstance);
			}
		}
		base.AnySceneLoaded(s);
	}

	/// <summary>
	/// When the window has passed, any active quest is ended and removed, and the stored scene and
	/// species are cleared so the next island picks new ones.
	/// </summary>
	public override void NewDay_Instance(int day, GameManager.DayTag newDayTag)
	{
		if (EventChain_OobletIslands.IsQuestActive())
		{
			QuestStatus questInstance = EventChain_OobletIslands.GetQuestInstance();
			if (!EventChain_OobletIslands.IslandActive())
			{
				if (questInstance != null)
				{
					ManagerSingleton<QuestManager>.I().EndQuest(questInstance, true);
					ManagerSingleton<QuestManager>.I().quests.Remove(questInstance);
				}
				this.ClearIsland();
			}
		}
		else if (!EventChain_OobletIslands.IslandActive())
		{
			this.ClearIsland();
		}
		base.NewDay_Instance(day, newDayTag);
	}

	public static bool IsOobletIslandScene(SceneTag scene)
	{
		for (int i = 0; i < EventChain_OobletIslands.SCENES.Length; i++)
		{
			if (scene == EventChain_OobletIslands.SCENES[i])
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Day 0 never counts. A bottle obtained on day 10 sets the limit to 12, so the island is open
	/// through day 12 and closed from day 13.
	/// </summary>
	public static bool IslandActive()
	{
		return ServiceSingleton<GameManager>.I().day > 0 && ServiceSingleton<GameManager>.I().day <= ManagerSingleton<WorldManager>.I().oobletIslandAvailableTillDay;
	}

	/// <summary>
	/// Every ooblet in the loaded scene gets the island species before Go is called.
	/// </summary>
	private void ConfigureIsland()
	{
		OobletSpecies activeOobletSpecies = this.GetActiveOobletSpecies();
		Debug.Log("Island species: " + activeOobletSpecies.ToString());
		JustAnOoblet[] ooblets = global::UnityEngine.Object.FindObjectsOfType<JustAnOoblet>();
		for (int i = 0; i < ooblets.Length; i++)
		{
			ooblets[i].oob.species = activeOobletSpecies;
			ooblets[i].Go();
		}
	}

	private void ClearIsland()
	{
		ManagerSingleton<WorldManager>.I().OobletIslandScene = SceneTag.notApplicable;
		ManagerSingleton<WorldManager>.I().OobletIslandSpecies = OobletSpecies.none;
	}

	public static QuestStatus GetQuestData()
	{
		return UnlockLibrary.Get().quest_oobletIsland;
	}

	public static QuestStatus GetQuestInstance()
	{
		return ManagerSingleton<QuestManager>.I().GetQuestByDataGUID(EventChain_OobletIslands.GetQuestData().questData.referenceUUID);
	}

	/// <summary>
	/// Needs a quest that exists, has begun and still has unfinished sub-quests.
	/// </summary>
	public static bool IsQuestActive()
	{
		QuestStatus questInstance = EventChain_OobletIslands.GetQuestInstance();
		return !(questInstance == null) && (questInstance.hasBegun && !questInstance.AllSubQuestsDone(false));
	}

	public void ObtainBottle()
	{
		CollectableItem oobletIslandMap = UnlockLibrary.Get().oobletIslandMap;
		// Random.Range with ints excludes the upper bound, so the next bottle comes 3 to 5 days
		// later.
		ManagerSingleton<WorldManager>.I().nextOobletIslandBottleDay = ServiceSingleton<GameManager>.I().day + UnityEngine.Random.Range(3, 6);
		ManagerSingleton<UIManager>.I().GetPanel<UI_JunkGet_Simple>(null, 0, -1).Go(oobletIslandMap, false);
		ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.nobody, EventChain_OobletIslands.GetQuestData(), true);
		ManagerSingleton<WorldManager>.I().oobletIslandAvailableTillDay = ServiceSingleton<GameManager>.I().day + ISLAND_ACTIVE_DAYS;
	}

	/// <summary>
	/// The first call after the stored value is the default picks a scene and stores it, so later
	/// loads agree. With SCENES holding one entry, the pick is always that scene.
	/// </summary>
	public SceneTag GetActiveIslandSceneTag()
	{
		SceneTag sceneTag = ManagerSingleton<WorldManager>.I().OobletIslandScene;
		if (sceneTag == default(SceneTag))
		{
			sceneTag = EventChain_OobletIslands.SCENES[HelperMonkey.RandomIndexFromArray<SceneTag>(EventChain_OobletIslands.SCENES)];
			ManagerSingleton<WorldManager>.I().OobletIslandScene = sceneTag;
		}
		return sceneTag;
	}

	/// <summary>
	/// Chosen the same way as the scene, from the mini-island biome list, and stored until
	/// ClearIsland resets it.
	/// </summary>
	public OobletSpecies GetActiveOobletSpecies()
	{
		OobletSpecies oobletSpecies = ManagerSingleton<WorldManager>.I().OobletIslandSpecies;
		if (oobletSpecies == default(OobletSpecies))
		{
			oobletSpecies = OobletLibrary.Get().biome_miniOobletIslands[HelperMonkey.RandomIndexFromArray<OobletSpecies>(OobletLibrary.Get().biome_miniOobletIslands)];
			ManagerSingleton<WorldManager>.I().OobletIslandSpecies = oobletSpecies;
		}
		return oobletSpecies;
	}

	private const int ISLAND_ACTIVE_DAYS = 2;

	public static EventChain_OobletIslands instance;

	public static SceneTag[] SCENES = new SceneTag[]
	{
		SceneTag.miniOobletIsland1
	};

	private OobletIslandsBottleMessage activeBottle;

	public enum EventState
	{
		notActive,
		isActive
	}
}
