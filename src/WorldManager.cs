/*
 * Holds the per-save world state (NPC statuses, region logs, town projects, clubhouse quests,
 * event chains, figurine groups and research) on one singleton component, and drives the world
 * from it. Most arrays are indexed by casting an enum (SceneTag, NPCName, TownProjectTag,
 * Clubhouse, OobletTier) and are resized to the enum's name count when it has grown since the
 * save. Scene entry runs in two phases: SceneBeganLoad creates any needed region log, notifies
 * chains and projects and records the visit, then SceneWasLoaded refreshes that scene's region
 * log, spawns scheduled NPCs, notifies event chains and renders unlocks last. Tick runs the herd
 * ticks and the daily and hourly events, Update advances event chains and reconstitooters each
 * frame, and OnLoad restores flags and wildlands progress after a save is read. The nested
 * ResearchOoblet and FigurineGroupStatus types read and write their lists through the singleton
 * instance.
 */
#pragma warning disable 0618
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Minigames;
using MinigameTypesetting = Minigames.MinigameTypesetting;

public class WorldManager : ManagerSingleton<WorldManager>, SaveableClass
{

	public int lastBattleTrack = -1;
	/// <summary>
	/// Indexed by (int)Clubhouse; a slot is null when that clubhouse has no quest logged, and
	/// EndClubhouseQuest nulls it again.
	/// </summary>
	public QuestStatus[] currentClubhouseQuests;
	/// <summary>
	/// Per-clubhouse counter that EndClubhouseQuest raises by one each time that clubhouse's quest
	/// ends.
	/// </summary>
	public int[] currentClubhouseQuestIndices;
	/// <summary>
	/// Index into UnlockLibrary's townProjectBundles_v2; -1 means no bundle, which makes
	/// PackCompleted return false and the debug page offer the town hall button instead.
	/// </summary>
	public int currentTownProjectBundle = -1;
	/// <summary>
	/// Created only by MakeChain, so it stays null until the first chain is made.
	/// </summary>
	public List<WorldEventChain> currentEventChains;
	/// <summary>
	/// Guards every loop over currentEventChains in Update, SceneBeganLoad and SceneWasLoaded,
	/// because the list is null until MakeChain runs.
	/// </summary>
	public bool currentEventChainsExist=false;

	[HideInInspector]
	public bool photoWallEverLookedAt=false;
	/// <summary>
	/// Indexed by (int)NPCName; allocated empty in Init and filled lazily by SetupNPCStatus, so
	/// loops over it skip null slots.
	/// </summary>
	public NPCStatus[] npcStatuses;
	public List<RegionLog.InWorldPropData> playerPlacedProps;
	public List<RegionData.DiscoveryItem_Data> discoveryItems;
	/// <summary>
	/// Raised by OnLoad when saved points reach the level's target, but only while below 9, so 9 is
	/// the highest level reached that way.
	/// </summary>
	public int wildlandsLevel=0;
	public int wildlandsPoints=0;
	public int hwnOrd=0;
	/// <summary>
	/// Set true by CreateRegionLog and OnLoad; TickHerds, GrowNewWildObjects, ForceResetRegion and
	/// SceneWasLoaded do nothing with regionLogs while it is false.
	/// </summary>
	private bool regionExists;
	/// <summary>
	/// Indexed by (int)SceneTag; most slots stay null because only some scenes get a log.
	/// </summary>
	public RegionLog[] regionLogs;
	/// <summary>
	/// Parallel to regionLogs; the tick and growth loops read this flag instead of null-checking
	/// the log, so the two must be kept in step.
	/// </summary>
	public bool[] regionLogExists;
	public List<MinigameTypesetting.SlidingPuzzleMinigame> slidingPuzzleMinigame = new List<MinigameTypesetting.SlidingPuzzleMinigame>();
	/// <summary>
	/// Indexed by (int)SceneTag and set by BeenInHere the first time each scene is entered.
	/// </summary>
	public bool[] scenesWeveBeenIn;
	public List<QuestBoardQuest> questBoardQuests;
	public List<QuestBoardQuest> plentysPlusQuests;
	public int questBoardTier;
	/// <summary>
	/// Speed tier for Update: below 2 gives a multiplier of 1, 2 gives 2, 3 or more gives 4.
	/// </summary>
	public int reconstitooterLvl;
	/// <summary>
	/// Indexed by (int)OobletTier; UnlockTier grows it before writing.
	/// </summary>
	public bool[] oobletTiers;
	public int questBoardPresetNum;
	public List<SceneTag> blockedScenes;
	/// <summary>
	/// Indexed by (int)TownProjectTag; rebuilt wholesale by InitializeWorldUnlocksAndTownProjects.
	/// </summary>
	public TownProjectState[] townProjects;
	/// <summary>
	/// Indexed by FigurineLibrary's group index; FigurineGroupStatus.Get resizes it to the
	/// library's group count on each call.
	/// </summary>
	public FigurineGroupStatus[] figurineGroups;
	/// <summary>
	/// Latch set by TownProjectsRefresh so BundleCompleted is raised once for the current bundle.
	/// </summary>
	public bool currentBundleComplete=false;
	public Tournament todaysTournament;
	public Tournament.PlayStyle[] tournamentPlayStyles;
	public CollectableItem[] tournamentPrizes;
	public List<OobletsItem> tournamentPrizes_New;
	public DanceBarnPracticeMatch[] danceBarnPracticeMatches;
	public int typeSettingMinigameTimesPlayed;
	public int typeSettingMinigameLastPlayedDay;
	public int nextOobletIslandBottleDay;
	public int oobletIslandAvailableTillDay;
	public OobletSpecies OobletIslandSpecies;
	public SceneTag OobletIslandScene;
	/// <summary>
	/// Species and rarity pairs already researched; ResearchOoblet's static helpers scan it
	/// linearly.
	/// </summary>
	public List<ResearchOoblet> rugnoliasResearch;
	public ReactionaryDialogueLog reactionaryDialogueLog;
	/// <summary>
	/// Advanced every frame in Update by scaled frame time.
	/// </summary>
	public List<RegionData.ReconstitooterData> reconstitooters;

	/// NPCs who have been assigned a hanker today
	public List<NPCName> hankerNPCs;

	public bool alertedToday_sleepSoon;
	public bool figurinesExplained;
	public int figurineMailSent;


	#region Script OnLoads
	/// <summary>
	/// Re-derives which town projects are offered from those already done, so a loaded save opens
	/// the successors that a finished prerequisite implies; GameLoaded and the debug page both call
	/// it.
	/// </summary>
	public void RefreshLinkedTownProjects()
	{
		// The results of these lookups are not used.
		TownProjectState.Get(TownProjects.TownProjectTag.level2Wildlands);
		TownProjectState.Get(TownProjects.TownProjectTag.level6Wildlands);
		TownProjectState.Get(TownProjects.TownProjectTag.level10Wildlands);
		TownProjectState.Get(TownProjects.TownProjectTag.portforwardTower);
		TownProjectState.Get(TownProjects.TownProjectTag.balloonUpgrade);
		TownProjectState.Get(TownProjects.TownProjectTag.moreTrash);
		TownProjectState.Get(TownProjects.TownProjectTag.openTheDmv);
		TownProjectState.Get(TownProjects.TownProjectTag.dirigible);
		TownProjectState.Get(TownProjects.TownProjectTag.pantsabearHillTower);
		TownProjectState.Get(TownProjects.TownProjectTag.pantsabearRelic);
		TownProjectState.Get(TownProjects.TownProjectTag.nullwhereTower);
		TownProjectState.Get(TownProjects.TownProjectTag.tippyTopTower);
		
		// Only the balloon, the DMV and the first wildlands level are checked with IsActive before
		// MakeAvailable; every other successor below gets MakeAvailable whatever its current
		// state.
		if(TownProjectState.Get(TownProjects.TownProjectTag.badgetownOobnetTower).IsDone())
		{
			if(!TownProjectState.Get(TownProjects.TownProjectTag.balloon).IsActive())
			{
				TownProjectState.Get(TownProjects.TownProjectTag.balloon).MakeAvailable();
			}
		}
		if(TownProjectState.Get(TownProjects.TownProjectTag.openTownHall).IsDone())
		{
			if(!TownProjectState.Get(TownProjects.TownProjectTag.openTheDmv).IsActive())
			{
				TownProjectState.Get(TownProjects.TownProjectTag.openTheDmv).MakeAvailable();
			}
			if(!TownProjectState.Get(TownProjects.TownProjectTag.level2Wildlands).IsActive())
			{
				TownProjectState.Get(TownProjects.TownProjectTag.level2Wildlands).MakeAvailable();
			}
		}
		if(TownProjectState.Get(TownProjects.TownProjectTag.badgetownOobnetTower).IsDone())
		{
			TownProjectState.Get(TownProjects.TownProjectTag.mamooniaTower).MakeAvailable();
		}
		if(TownProjectState.Get(TownProjects.TownProjectTag.mamooniaTower).IsDone())
		{
			TownProjectState.Get(TownProjects.TownProjectTag.nullwhereTower).MakeAvailable();
		}
		// Wildlands projects form a chain: level 2 done opens level 6, level 6 done opens level
		// 10.
		if(TownProjectState.Get(TownProjects.TownProjectTag.level2Wildlands).IsDone())
		{
			TownProjectState.Get(TownProjects.TownProjectTag.level6Wildlands).MakeAvailable();
		}
		if(TownProjectState.Get(TownProjects.TownProjectTag.level6Wildlands).IsDone())
		{
			TownProjectState.Get(TownProjects.TownProjectTag.level10Wildlands).MakeAvailable();
		}
		
		// A done nullwhere tower opens three projects here and the player shop in the next block.
		if(TownProjectState.Get(TownProjects.TownProjectTag.nullwhereTower).IsDone())
		{
			TownProjectState.Get(TownProjects.TownProjectTag.portforwardTower).MakeAvailable();
			TownProjectState.Get(TownProjects.TownProjectTag.balloonUpgrade).MakeAvailable();
			TownProjectState.Get(TownProjects.TownProjectTag.dirigible).MakeAvailable();
		}
		if(TownProjectState.Get(TownProjects.TownProjectTag.portforwardTower).IsDone())
		{
			TownProjectState.Get(TownProjects.TownProjectTag.moreTrash).MakeAvailable();
			TownProjectState.Get(TownProjects.TownProjectTag.pantsabearHillTower).MakeAvailable();
		}
		if(TownProjectState.Get(TownProjects.TownProjectTag.nullwhereTower).IsDone())
		{
			TownProjectState.Get(TownProjects.TownProjectTag.playerShop).MakeAvailable();
		}
	}	
	#endregion Script OnLoads
	
	/// <summary>
	/// Tears down the listed NPCs, refreshes every status, then yields one frame before spawning
	/// the current scene's NPCs again, so teardown and respawn happen on different frames.
	/// </summary>
	internal IEnumerator ReloadNPCs_Sequence(NPCName[] npcs)
	{
		foreach (var npc in npcs)
		{
			NPCController.Get(npc).DestroySelfAndOoblets(); 
		}
		
		ManagerSingleton<WorldManager>.I().ForceRefreshAllNPCs();
		yield return null;
		ManagerSingleton<WorldManager>.I().ForceLoadNPCsInScene(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn());
	}

	/// <summary>
	/// Does not resize the arrays the way LogClubhouseQuest and GetClubhouseQuest do, so it expects
	/// them already sized to the Clubhouse count.
	/// </summary>
	public void EndClubhouseQuest(QuestStatus q)
	{
		var clubhouse = q.GetClubhouse();
		
		currentClubhouseQuests[(int)clubhouse] = null;
		currentClubhouseQuestIndices[(int) clubhouse] += 1;
	}

	/// <summary>
	/// Resizes both arrays to the Clubhouse name count, so any index cast from a Clubhouse value is
	/// in range even for a save made before a clubhouse was added; with four names, both arrays get
	/// four slots.
	/// </summary>
	private void ClubhouseQuestValidate()
	{
		var count =Enum.GetNames(typeof(Clubhouse)).Length;
		currentClubhouseQuests = HelperMonkey.ResizeArray(currentClubhouseQuests, count);
		currentClubhouseQuestIndices = HelperMonkey.ResizeArray(currentClubhouseQuestIndices, count);
	}
	
	/// <summary>
	/// A second quest for the same clubhouse overwrites the first in its slot.
	/// </summary>
	public void LogClubhouseQuest(QuestStatus q)
	{
		ClubhouseQuestValidate();
		
		currentClubhouseQuests[(int) q.GetClubhouse()] = q;
	}

	public QuestStatus GetClubhouseQuest(Clubhouse clubhouse)
	{
		ClubhouseQuestValidate();

		return currentClubhouseQuests[(int)clubhouse];
	}

	/// <summary>
	/// Walks the projects by index, treating each index as a TownProjectTag; null and done ones are
	/// skipped, active ones are refreshed, and any whose definition reports ShouldBeCompleted is
	/// marked done with a queued alert that highlights its description.
	/// </summary>
	public void TownProjectsRefresh()
	{
		if (townProjects == null) return;
		
		for(int i=0; i<townProjects.Length; i++)
		{
			if(townProjects[i] == null)
				continue;
			if(townProjects[i].Status == TownProjects.TownProjectStatus.done)
				continue;
			
			TownProjects.TownProject castProj = TownProjects.TownProject.Get( (TownProjects.TownProjectTag)i );
			
			// The refresh runs even when castProj is null; that null check only gates automatic
			// completion.
			if(TownProjectState.Get((TownProjects.TownProjectTag)i).IsActive())
			{
				TownProjectState.Get((TownProjects.TownProjectTag)i).Refresh();
			}
			
			if(castProj == null)
				continue;
			if(castProj.ShouldBeCompleted())
			{
				townProjects[i].BeDone();
				var projDescr = GraphicsLibrary.Get().HighlightRichText_Yellow(castProj.projectDescription_obj);
				
				UI_QueuedAlert.NewAlert_B(UI_TinstleTasks_New.completeAlert.ToString( projDescr), 0.1f);

			}
		}

		// Runs after the loop so projects completed in this pass count toward the bundle.
		if ((currentBundleComplete == false) && PackCompleted())
		{
			currentBundleComplete = true;
			EventChain_TownProjects.instance.BundleCompleted(currentTownProjectBundle);
		}
	}

	/// <summary>
	/// Grows the flags to the OobletTier count before writing, so a save with fewer tiers than the
	/// enum can still unlock a newer one.
	/// </summary>
	public void UnlockTier(OobletTier unlock)
	{
		oobletTiers = HelperMonkey.ResizeArray(oobletTiers, Enum.GetNames(typeof(OobletTier)).Length);
		oobletTiers[(int)unlock] = true;
	}

	/// <summary>
	/// True only when every project in the current bundle is done; a bundle with no projects counts
	/// as complete, and -1 counts as incomplete.
	/// </summary>
	private bool PackCompleted()
	{
		if( currentTownProjectBundle==-1 )
			return false;
		
		var bundle = UnlockLibrary.Get().townProjectBundles_v2[currentTownProjectBundle];
		for(int i=0; i<bundle.projects.Length; i++)
		{
			if(TownProjectState.Get(bundle.projects[i]).Status != TownProjects.TownProjectStatus.done)
				return false;
		}

		return true;
	}

	public void DailyoDone(NPCStatus npc)
	{
		// Sets the flag and grants the fixed dailyo friendship amount; it does not read
		// dailyoDoneToday first.
		npc.dailyoDoneToday = true;
		npc.FriendshipEarn(NumberLibrary.friendshipEarn_dailyo);
	}

	/// <summary>
	/// Creates the target list on first use; isPlus chooses plentysPlusQuests, otherwise
	/// questBoardQuests, and duplicates are not checked.
	/// </summary>
	public void AddNewQuestBoardQuest(QuestBoardQuest q, bool isPlus=false)
	{
		if( !isPlus ){
			if( questBoardQuests==null ){
				questBoardQuests = new List<QuestBoardQuest>();
			}
			questBoardQuests.Add(q);
		}
		else{
			if( plentysPlusQuests==null )
				plentysPlusQuests = new List<QuestBoardQuest>();
			plentysPlusQuests.Add(q);
		}
	}

	public void ForceRefreshAllNPCs()
	{
		for(int i=0; i<npcStatuses.Length; i++)
		{
			if(npcStatuses[i]==null){ continue; }
			npcStatuses[i].ForceRefresh();
		}
	}

	/// <summary>
	/// Builds a new RegionLog asset for scene s, named after the scene, initializes it and flags
	/// its slot, replacing any log already there.
	/// </summary>
	public void CreateRegionLog(SceneTag s)
	{
		var intendedLength = Enum.GetNames(typeof(SceneTag)).Length;
		// The arrays are rebuilt when no region has been set up yet, or when the SceneTag enum has
		// grown since the save. regionLogExists is resized alongside, so logs that already existed
		// keep their flags.
		if( (!regionExists)|| regionLogs.Length != intendedLength ){
			// first make sure the array is in correct size
			regionLogs = HelperMonkey.ResizeArray(regionLogs, intendedLength);
			regionLogExists = HelperMonkey.ResizeArray(regionLogExists, regionLogs.Length);
			regionExists = true;
		}
		var i = (int)s;
		regionLogs[ i ] = ScriptableObject.CreateInstance<RegionLog>();
		regionLogs[ i ].scene = s;
		regionLogs[ i ].name = s.ToString();
		regionLogs[ i ].InitializeRegion();
		regionLogExists[ i ] = true;
	}

	/// <summary>
	/// Builds a fresh townProjects array from StartingScenario: one list of projects to mark done
	/// (explicit ones plus every project in bundles before beginAtBundle) and one to make available
	/// (explicit ones plus the flat projects when that flag is set).
	/// </summary>
	public void InitializeWorldUnlocksAndTownProjects()
	{
		var startData = StartingScenario.Get();
		
		List<TownProjects.TownProjectTag> projectsToBeComplete = HelperMonkey.ArrayToList(startData.autoCompleteTheseProjects);
		List<TownProjects.TownProjectTag> projectsToStart = HelperMonkey.ArrayToList(startData.autoStartTheseProjects);

		if (startData.autoStartNewFlatProjects)
		{
			foreach (var projTag in UnlockLibrary.Get().flatTownProjects)
			{
				projectsToStart.Add(projTag);
			}
		}
		
		
		int beginAt = StartingScenario.Get().beginAtBundle;
		if (beginAt != -1)
		{
			// Bundles up to and including beginAt are visited, but the inner skip leaves beginAt's
			// own projects out; for beginAt 2, the projects of bundles 0 and 1 are marked done and
			// bundle 2 stays open.
			for (int i = 0; i <= beginAt ; i++)
			{
				var bundle = UnlockLibrary.Get().townProjectBundles_v2[i];
				for (int j = 0; j < bundle.projects.Length; j++)
				{
					if (i == beginAt)
					{ continue; }
					projectsToBeComplete.Add(bundle.projects[j]);
				}
			}
		}
		
		// The explicit list and the bundle contents can name the same project, so repeats are
		// removed before the Contains checks.
		projectsToBeComplete = HelperMonkey.ClearDuplicates(projectsToBeComplete);

		// Every tag gets a fresh state, hidden by default, so any earlier project progress in this
		// array is dropped.
		townProjects = new TownProjectState[Enum.GetNames(typeof(TownProjects.TownProjectTag)).Length];
		for(int i=0; i < townProjects.Length; i++)
		{
			var projectTag = ((TownProjects.TownProjectTag)i);
			townProjects[i] = new TownProjectState();
			townProjects[i].Status = TownProjects.TownProjectStatus.hidden;
			townProjects[i].id = projectTag;

			// autoCompleteAllProjects overrides both lists and skips MakeAvailable entirely.
			if (startData.autoCompleteAllProjects)
			{ townProjects[i].Status = TownProjects.TownProjectStatus.done; continue;}

			if (projectsToBeComplete != null && projectsToBeComplete .Contains( townProjects[i].id ) ){
				townProjects[i].Status = TownProjects.TownProjectStatus.done;
			}
			// Checked after the done check, so a tag in both lists is marked done and then has
			// MakeAvailable called on it.
			if ( projectsToStart != null && projectsToStart.Contains( townProjects[i].id ) )
				townProjects[i].MakeAvailable();
		}
	}

	/// <summary>
	/// Runs after a save is restored; it reads regionLogs.Length straight away, so regionLogs must
	/// already be set.
	/// </summary>
	public void OnLoad()
	{	regionExists = true;
		// Saves that carry logs but no flag array (or a fresh manager's empty one) get one sized to
		// match. The loop below then sets a flag to true only for slots that hold a log.
		if( regionLogExists == null || regionLogExists.Length != regionLogs.Length ){ regionLogExists = new bool[ regionLogs.Length ]; }
		// Re-initializes each saved log; empty slots keep the false flag given above.
		for(int i=0; i<regionLogs.Length;i++)
		{
			if(regionLogs[i]==null) continue;
			
			regionLogs[i].InitializeRegion();
			regionLogExists[i]=true;
		}

		// Clamps saved points to the current level's target and turns a full bar into a level-up;
		// with target 100 at level 3 and 130 saved points, points become 100, then 0, and the
		// level becomes 4.
		int targetPoints = WildlandsSystemLibrary.Get().PointsTarget(wildlandsLevel);
		wildlandsPoints = Mathf.Min(wildlandsPoints, targetPoints);
		
		if( wildlandsPoints >= targetPoints ){
			wildlandsPoints=0;
			// At level 9 the points still reset to 0 but the level stays 9.
			if( wildlandsLevel<9 )
				wildlandsLevel++;
		}

		try
		{
			// Retroactively grants any reward the current level should already have earned; only
			// an explicit False from HasBeenEarned triggers a grant, so the GreyBool's other
			// states are left alone.
			for (int i = 0; i < WildlandsSystemLibrary.Get().rewards.Length; i++)
			{
				if(WildlandsSystemLibrary.Get().RewardShouldHaveBeenEarned(i,wildlandsLevel))
				{
					
					if (WildlandsSystemLibrary.Get().rewards[i].HasBeenEarned() == HelperMonkey.GreyBool.False)
					{
						WildlandsSystemLibrary.Get().rewards[i].GiveRewardToPlayer(true);
						// The report is raised through OobletsExceptionDisplayer so the re-grant
						// is recorded; the empty catch below stops any exception here from ending
						// OnLoad, though it also skips the remaining rewards.
						OobletsExceptionDisplayer.OobletsException("wildlands reward never given error - retroactive re-give", null, false, false, "wildlands", false, true);
					}
				}
			}
		}
		catch {}
	}
	
	/// <summary>
	/// A call with wholeTick false does nothing; otherwise NPC statuses (if asked), then herds,
	/// then time-of-day events are ticked in that order.
	/// </summary>
	public void Tick(bool wholeTick, bool tickNPCStatuses)
	{
		if( wholeTick==false ){ return; }
		if (tickNPCStatuses)
		{
			for( int i=0; i<npcStatuses.Length; i++ )
			{
				if( npcStatuses[i]==null ){ continue; }
				npcStatuses[i].Tick();
			}
		}
		TickHerds();

		// The existing comments put tick 1 at 6am and tick 360 at noon, which matches 60 ticks per
		// hour as the hourly check below uses; at tick 360 both the noon and the hourly blocks
		// run.
		int tickOfDay = ServiceSingleton<GameManager>.I().timeOfDayInTicks;
		
		// every day at 6am
		if(tickOfDay==1 && wholeTick==true ){
			Hanker();
			Tournament.NewDay();
		}

		// every day at noon
		if (tickOfDay == 360)
		{
			QuestBoardQuest.NewDay();
		}

		if (tickOfDay % 60 == 0)
		{
			TownProjectState.TickAll();
			DanceBarnPracticeMatch.HourlyTick();
		}
	}

	/// <summary>
	/// Runs the celebration as a coroutine on this component so the caller returns at once.
	/// </summary>
	public void TinstleTaskEnded(TownProjects.TownProjectTag tag)
	{
		StartCoroutine(TinstleTaskEnded_R(tag));
	}
	
	private IEnumerator TinstleTaskEnded_R(TownProjects.TownProjectTag tag)
	{
		// Waits frame by frame until the game is in its normal state with no modal open, so the
		// celebration does not start over another cutscene or dialog.
		while ( ! ServiceSingleton<GameManager>.I().InNormalState() || ManagerSingleton<UIManager>.I().modalOpen )
		{
			yield return null;
		}
		
		ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().tinstleTaskEnded);

		// Switches to the cutscene state for the whole sequence; the normal state is restored only
		// after the panel closes.
		ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);
		
		yield return new WaitForSeconds(0.5f);
		
		Instantiate(DataLibrary.Get().battleWinConfetti, Player.instance.transform.position, Quaternion.identity);
		// The looping confetti is kept so it can be handed to NewAutoDestroy once the panel is
		// gone; the burst instance is not kept.
		var confettiLoop = Instantiate(DataLibrary.Get().battleWinConfettiLoop, Player.instance.transform.position + Vector3.up*3, Quaternion.identity);

		yield return new WaitForSeconds(1.0f);
		
		ManagerSingleton<UIManager>.I().GetPanel<UI_TinstleTaskEnded>().Init(tag);

		// The panel's static instance going null is the signal that the player closed it.
		while (UI_TinstleTaskEnded.instance != null)
		{
			yield return null;
		}

		// Unity's overloaded null check also covers a loop object that was destroyed during the
		// wait.
		if (confettiLoop != null)
		{
			NewAutoDestroy.Particles(confettiLoop, 4f);
		}
		
		ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);


	}

	/// <summary>
	/// Chooses today's hanker: clears unread hanker mail, shuffles the befriendable NPCs, gives the
	/// first amountOfDailyHankers a random hanker, and clears the hanker of everyone else.
	/// </summary>
	public void Hanker()
	{
		ManagerSingleton<InventoryManager>.I().RemoveAnyUnreadHankerMail();
		
		var npcsThatShouldHanker = NPCLibrary.Get().GetBefriendableNPCs(false);
		HelperMonkey.RandomizeList(npcsThatShouldHanker);

		var npcsThatHankered = new List<NPCName>();
		
		// With a count of 1 the shuffled list needs at least one NPC, since index 0 is read; the
		// clearing loop starts at the same count so only the chosen NPCs keep a hanker.
		int amountOfDailyHankers = 1;
		for (int i = 0; i < amountOfDailyHankers; i++)
		{
			npcsThatHankered.Add(npcsThatShouldHanker[i]);
			var npc = NPCStatus.Get(npcsThatShouldHanker[i]);
			var hanker = npc.RandomHanker();
			npc.hanker = hanker;
			// Reset so the chosen NPC's new hanker starts unreceived.
			npc.hankerRecieved = false;
			
		}

		for (int i = amountOfDailyHankers; i < npcsThatShouldHanker.Count; i++)
		{
			var npc = NPCStatus.Get(npcsThatShouldHanker[i]);
			npc.hanker = null;
		}

		// Replaces yesterday's list outright.
		hankerNPCs = npcsThatHankered;

		var hankerbot = TownProjectState.Get(TownProjects.TownProjectTag.hankerbot);
		// The summary mail goes out only once the hankerbot project is done; a missing state is
		// treated the same as not done.
		if (hankerbot == null || !hankerbot.IsDone())
			return;
		
		string msg = TextObject
			.Create("SendableMail/hankerMailMsg", "Today's hanker analysis has been completed. Here are the results:")
			.ToString();
		
		// The mail's content comes from the hanker template and the customMessage set just after.
		var mail = SentMail.SendMailMessage(null, NPCName.nobody, 0);
		mail.template = SentMail.MailMessageTemplate.hanker;
		mail.customMessage = msg;
	}

	/// <summary>
	/// Discards and recreates the pantsabearHill region log through ForceResetRegion.
	/// </summary>
	internal void BackwardsCompatabilityIssue_0_9_0_MissingPantsabears()
	{
		ForceResetRegion(SceneTag.pantsabearHill);
	}

	/// <summary>
	/// Does nothing unless the scene already has a region log and regions are set up; otherwise
	/// clears the slot and flag, so TickHerds and GrowNewWildObjects stop using the old log, then
	/// calls RegionLog.Get with true.
	/// </summary>
	private void ForceResetRegion(SceneTag scene)
	{ 
		if (RegionLog.Get(scene) == null)
		{
			return;
		}
		if (regionExists == false)
		{
			return;
		}

		var trail = (int)scene;
		regionLogs[trail] = null;
		regionLogExists[trail] = false;
		RegionLog.Get(scene, true);
	}
	
	/// <summary>
	/// Discards and recreates the mamoonia region log through ForceResetRegion.
	/// </summary>
	internal void BackwardsCompatabilityIssue_0_7_0()
	{
		ForceResetRegion(SceneTag.mamoonia);
	}

	/// <summary>
	/// Same reset as ForceResetRegion, written out for badgetownWilds.
	/// </summary>
	public void BackwardsCompatabilityIssue_0_6_0()
	{
		if (RegionLog.Get(SceneTag.badgetownWilds) == null)
		{
			return;
		}
		if (regionExists == false)
		{
			return;
		}

		var trail = (int)SceneTag.badgetownWilds;
		regionLogs[trail] = null;
		regionLogExists[trail] = false;
		RegionLog.Get(SceneTag.badgetownWilds, true);
	}

	/// <summary>
	/// Turns each research entry into one figurine of the matching species and rarity and mails
	/// them together as rugnolia's custom gift; three entries give three items of amount 1, while a
	/// null or empty list sends nothing.
	/// </summary>
	internal void BackwardsCompatabilityIssue_0_3_40()
	{
		if (rugnoliasResearch == null)
		{
			return;
		}
		
		if (rugnoliasResearch.Count == 0)
		{
			return;
		}

		var reward = new ItemLibrary.ItemAndAmountGroup();
		reward.items = new ItemLibrary.ItemAndAmount[rugnoliasResearch.Count];
		
		for (int i = 0; i < rugnoliasResearch.Count; i++)
		{
			var fig = FigurineLibrary.Get().GetFig(rugnoliasResearch[i].species, rugnoliasResearch[i].rarity);
			
			reward.items[i]		  = new ItemLibrary.ItemAndAmount();
			reward.items[i].itm    = fig;
			reward.items[i].amount = 1;
			
		}
		
		// send the mail
		var m = FigurineLibrary.Get().missingFigurineMail.Send(NPCName.rugnolia, 0);
		m.hasCustomGift = true;
		m.customGift = reward;

	}

	/// <summary>
	/// Sets the mamoonia EL flag when no Mamoonia chain object exists but the quest manager records
	/// that chain as done.
	/// </summary>
	internal void BackwardsCompatabilityIssue_0_303_3()
	{
		if( EventChain_Mamoonia.instance==null && ManagerSingleton<QuestManager>.I().mamoonia_state==EventChain_Mamoonia.EventState.done ){
			EventChainHelper.SetEL( EventChainType.mamoonia, true );
		}
	}

	#region Script Init Functions / Start Functions

	
	/// <summary>
	/// Gives npcStatuses one empty slot per NPCName; SetupNPCStatus fills them.
	/// </summary>
	protected override void Init()
	{
		#region NPC Status Reset List

		npcStatuses = new NPCStatus[Enum.GetNames(typeof(NPCName)).Length];

		#endregion
	}

	/// <summary>
	/// Grows the array when the index is past its end (length 40 and index 42 give length 43), then
	/// instantiates the library template only for an empty slot, so an existing status is kept;
	/// with no template the slot stays null.
	/// </summary>
	public void SetupNPCStatus(NPCName who)
	{
		int index = (int) who;
		if (HelperMonkey.OutOfRange(index, npcStatuses.Length))
		{
		    npcStatuses = HelperMonkey.ResizeArray(npcStatuses, index + 1);
		}
		if( npcStatuses[index] == null )
		{
			var data = NPCLibrary.Get().GetNPCStatusTemplate(who);
			if( data == null ){ return; }
			npcStatuses[index] = Instantiate( data );
			// The running mode is taken from static data only when the status is first created.
			npcStatuses[index].dialogueRunningMode = StaticNPCData.Get( who ).defaultRunningMode;
		}
	}

	/// <summary>
	/// Begins the dailyos of all dailyo NPCs, or their next dailyo day.
	/// </summary>
	public void ProgressNPCStories(bool firstEverDay)
	{
		var amountOfNames = Enum.GetNames(typeof(NPCName)).Length;
		// The two branches below are exclusive: the first ever day starts dailyos, any later day
		// advances them.
		for (int i = 0; i < amountOfNames; i++)
		{
			var npc = NPCStatus.Get((NPCName)i);
			if( npc == null ){ continue; }

			if (StaticNPCData.Get(npc.npc).IsDailyoNPC())
			{
				if (firstEverDay)
				{
					// doBeginDailies is indexed by NPCName value and its entry is inverted, so a
					// false entry passes true to BeginDailyos.
					var triggerToday = StartingScenario.Get().doBeginDailies[i] == false;
					npc.BeginDailyos(triggerToday);
				}

				if (firstEverDay == false)
				{
					npc.BeginDailyoDay();
				}
			}
		}
	}

	private void Awake()
	{
		SingletonBehaviour();
	}
	
	#endregion Script Init Functions / Start Functions
	
	/// <summary>
	/// Records a visit to scene s; on the first visit to a scene with a fancy cutscene it sets up
	/// the transition for that cutscene. EnterBehaviour gets the first-visit flag before the scene
	/// is marked, so the first entry sees true.
	/// </summary>
	private void BeenInHere(SceneTag s)
	{
		if (s == SceneTag.notApplicable)
		{
			return;
		}
		var asInfo = SceneInfo.Get(s);
		
		// let them reference whether we've been in the scene we're entering or not
		var index = (int)s;
		
		// was the scene ever loaded?
		if(scenesWeveBeenIn == null || HelperMonkey.OutOfRange(index, scenesWeveBeenIn.Length))
		{
			var newLength = Enum.GetNames(typeof(SceneTag)).Length;
			scenesWeveBeenIn = HelperMonkey.ResizeArray(scenesWeveBeenIn, newLength );
		}

		// is this the first scene load of this scene ever on this data save?
		var firstTimeEver = false;
		if (scenesWeveBeenIn[index] == false)
		{
			firstTimeEver = true;
			
			// The transition is told not to enter normal mode and to use the simplest walk, and
			// FancyCameraMovement's dogo flag is raised.
			if (asInfo.hasFancyCutscene )
			{
				ServiceSingleton<GameManager>.I().sceneTransition.enterNormalMode = false;
				
				ServiceSingleton<GameManager>.I().sceneTransition._modeOfTravel = SceneTransition.TravelMode.simplestWalk;
				
				FancyCameraMovement.dogo = true;
			}
		}
		
		asInfo.EnterBehaviour(firstTimeEver);
		
		HelperMonkey.ResizeArray(scenesWeveBeenIn, Enum.GetNames(typeof(SceneTag)).Length);

		scenesWeveBeenIn[index] = true;

	}

	public void GameLoaded()
	{
		RefreshLinkedTownProjects();
	}


	/// <summary>
	/// Draws one debug page for the live instance; pages 0 to 3 are handled and any other number
	/// draws nothing.
	/// </summary>
	public static void Static_DebugGUI(int page)
	{
		if (ManagerSingleton<WorldManager>.HasInstance == false)
		{
			GUILayout.Box("no instance of this class exists yet");
			return;
		}

		if (page == 0)		{			ManagerSingleton<WorldManager>.instance.Instance_DebugGUI_0();		}
		if (page == 1)		{			ManagerSingleton<WorldManager>.instance.Instance_DebugGUI_1();		}
		if (page == 2)		{			ManagerSingleton<WorldManager>.instance.Instance_DebugGUI_2();		}
		if (page == 3)		{			ManagerSingleton<WorldManager>.instance.Instance_DebugGUI_3();		}
	}

	/// <summary>
	/// Debug page for town projects: shows the bundle index and its latch, refreshes links, and
	/// either completes the town hall (no bundle) or finishes every project in the current bundle.
	/// </summary>
	public void Instance_DebugGUI_3()
	{
		GUILayout.Label(currentTownProjectBundle.ToString());
		GUILayout.Label(currentBundleComplete.ToString());

		if (GUILayout.Button("refresh linked"))
		{
			RefreshLinkedTownProjects();
		}
		
		if (currentTownProjectBundle == -1)
		{
			if (GUILayout.Button("complete town hall project"))
			{
				TownProjectState.Get(TownProjects.TownProjectTag.openTownHall).BeDone();
			}
		}
		else
		{
			if (GUILayout.Button("complete current bundle"))
			{
				var bundle = UnlockLibrary.Get().townProjectBundles_v2[currentTownProjectBundle];
				
				bundle.FinishAllProjects_Debug();
			}
		}

		for (int i = 0; i < townProjects.Length; i++)
		{
			if (townProjects[i] == null) { continue; }
			GUILayout.Label(townProjects[i].GetType().ToString());
		}
	}
	
	/// <summary>
	/// Debug page counting, for each of a fixed list of town scenes, how many NPC statuses have it
	/// as currentScene; the list is built on first draw and then reused.
	/// </summary>
	public void Instance_DebugGUI_2()
	{
		if (scenesIdLikeToDebug == null || scenesIdLikeToDebug.Length == 0)
		{
			scenesIdLikeToDebug = new[]
			{
				SceneTag.badgetownRevised, SceneTag.arahsHouse, SceneTag.cafe, SceneTag.clothingStore,
				SceneTag.cozyHouse, SceneTag.danceBarn, SceneTag.legacy_frasierHouse, SceneTag.frunbunsClubhouse,
				SceneTag.furnitureShop, SceneTag.gloffumsHouse, SceneTag.hairSalon, SceneTag.heavenlyHome,
				SceneTag.laboratory, SceneTag.mayorsOffice, SceneTag.mimpins, SceneTag.mossprouts,
				SceneTag.peaksnubs, SceneTag.policeOffice, SceneTag.residential_north, SceneTag.residential_west,
				SceneTag.seedShop, SceneTag.sprinsHouse, SceneTag.legacy_stinkHouse, SceneTag.townhall
			};
		}
		
		for (int j = 0; j < scenesIdLikeToDebug.Length; j++)
		{
			int amount = 0;
			for (int k = 0; k < Enum.GetNames(typeof(NPCName)).Length; k++)
			{
				var npc = NPCStatus.Get((NPCName)k);
				if (npc == null){ continue; }
				if (npc.currentScene == scenesIdLikeToDebug[j])
				{
					amount++;
				}
			}
			GUILayout.Box(scenesIdLikeToDebug[j] + ": " + amount);
		}
		
		GUILayout.Label(HelperMonkey.ConvertTicksToReadableTime(ServiceSingleton<GameManager>.I().timeOfDayInTicks));
		if (GUILayout.Button("hour++"))
		{
			ServiceSingleton<GameManager>.I().SkipOneHour();
			
		}
	}

	private SceneTag[] scenesIdLikeToDebug;
	

	[HideInInspector]
	public bool trackNpc;

	[HideInInspector]
	public NPCName trackedNpc = NPCName.jedo;

	/// <summary>
	/// Debug page that can track one NPC and lays out every NPC's debug GUI in alphabetical rows of
	/// ten.
	/// </summary>
	public void Instance_DebugGUI_1()
	{
		GUILayout.BeginHorizontal();
			if(GUILayout.Button("Track NPC: "+trackNpc.ToString())){
				trackNpc = !trackNpc;
			}
			if( trackNpc && GUILayout.Button("NPC: "+trackedNpc.ToString())){
				var values = (NPCName[])Enum.GetValues(trackedNpc.GetType());
				// Steps to the next enum value and wraps; from the last value the modulo gives
				// index 0.
				var j = (Array.IndexOf(values, trackedNpc)+1) % values.Length;
				trackedNpc = values[j];
			}
		GUILayout.EndHorizontal();
		
		if (sortedNPCNames == null || sortedNPCNames.Length == 0)
		{
			sortedNPCNames = new NPCName[Enum.GetNames(typeof(NPCName)).Length];

			for(int i=0; i < sortedNPCNames.Length; i++)
			{
				sortedNPCNames[i] = (NPCName)i;
			}
			
			// Sorted once by the enum names as strings and cached in sortedNPCNames.
			Array.Sort(sortedNPCNames, delegate(NPCName x, NPCName y){ return x.ToString().CompareTo( y.ToString() );} );
		}
		
		
		for( int i=0; i<sortedNPCNames.Length; i++ )
		{
			// A row opens at each multiple of 10 and closes on the ninth item or the last; with 23
			// names the rows hold 0-9, 10-19 and 20-22.
			if (i % 10 == 0)
			{
				GUILayout.BeginHorizontal();
			}
			
			var npc = NPCStatus.Get(sortedNPCNames[i]);
			if( npc != null )
			{
				npc.DebugGUI();
				GUILayout.Space(30);
			}

			if (i % 10 == 9 || i == sortedNPCNames.Length-1)
			{
				GUILayout.EndHorizontal();

				GUILayout.Space(30);
			}
		}
	}

	private NPCName[] sortedNPCNames;
	
	/// <summary>
	/// firstTime is true for any day except 0, so ProgressNPCStories gets firstEverDay true only on
	/// day 0.
	/// </summary>
	public void NewDay(int day)
	{
		bool firstTime = day != 0;
		ProgressNPCStories(firstTime == false);
	}

	/// <summary>
	/// Debug page with buttons: respawn the NPCs now in the scene, advance NPC stories as on a
	/// later day, log whether the bibbin seed is among the new tournament prizes, and mark every
	/// NPC as met.
	/// </summary>
	public void Instance_DebugGUI_0()
	{
		if( GUILayout.Button("reload all npcs in scene"))
		{
			var npcs = new List<NPCName>();
			foreach (NPCController c in FindObjectsOfType<NPCController>())
			{
				npcs.Add(c.whom);
			}

			StartCoroutine( ReloadNPCs_Sequence(npcs.ToArray()) );

		}

		if( GUILayout.Button("progress npc stories") )
		{	
			ProgressNPCStories(false);
		}
		
		if (GUILayout.Button("tournament prize fill"))
		{
			if (tournamentPrizes_New.Contains(OobletSpeciesData.Get(OobletSpecies.bibbin).seed))
			{
				Debug.Log("bibin");
			}
			else
			{
				Debug.Log("no bibin");
			}
		}

		if (GUILayout.Button("mark all npcs as met"))
		{
			var amountOfNames = Enum.GetNames(typeof(NPCName)).Length;
			for (int i = 0; i < amountOfNames; i++)
			{
				var npc = NPCStatus.Get((NPCName)i);
				if( npc == null ){ continue; }

				npc.met = true;
			}
		}
	}

	#region Ooblets With NPC Activities
	/// <summary>
	/// Reads the live controller for this NPC rather than its status.
	/// </summary>
	public bool NPCHasFollowBabies(NPCName whom)
	{
		var npc = NPCController.Get(whom);
		return npc.HasHappyBabies();
	}
	
	/// <summary>
	/// Spawns the NPC's ooblets from its static data, skipping those not shown in the world and
	/// those whose slot is disabled; a disabled array shorter than the slot index counts as not
	/// disabled. The result replaces instancedFollowBabies unless an early return skips the whole
	/// method.
	/// </summary>
	public void InstanceFollowBabiesIfApplicable(NPCController npc)
	{
		var data = StaticNPCData.Get(npc.whom);
		if(NPCStatus.Get(npc.whom).disableFollowBabies)
			return;
		if(data==null || data.ooblets.Length==0)
			return;
		var cl = new List<GameObject>();
		for(int i=0; i<data.ooblets.Length; i++)
		{
			bool show = data.DoShowOobletInWorld(i);
			bool disabledFB = false;
			if(NPCStatus.Get(npc.whom).disabledFollowBabies != null)
			{
				disabledFB = NPCStatus.Get(npc.whom).disabledFollowBabies.Length > i && NPCStatus.Get(npc.whom).disabledFollowBabies[i];
			}
			if(show && !disabledFB)
			{
				var asStats = data.ooblets[i].GetStats();
				// Spawned with the npcfollowing status.
				asStats.status = OobletStats.Status.npcfollowing;
				cl.Add( InstanceFollowBabyAtNPC(asStats, npc, i).gameObject );
			}
		}
		npc.instancedFollowBabies = cl.ToArray();
	}

	/// <summary>
	/// Spawns one ooblet to the NPC's right; the spawn callback adds the FollowBaby, sets its slot
	/// index, moves it beside the NPC and starts following. The returned value is set only by that
	/// callback, so it must run before SpawnOoblet returns for a non-null result.
	/// </summary>
	private FollowBaby InstanceFollowBabyAtNPC(OobletStats m, NPCController npc, int index)
	{	FollowBaby fb=null;
		Action<GameObject> onInstance = (go) =>
		{
			fb = go.AddComponent<FollowBaby>();
			fb.myIndex=index;
			fb.transform.position = fb.PosNextToNPC(npc);
			fb.Init( true, npc );
		};
		m.oobletType.SpawnOoblet( m,
				npc.transform.position + npc.transform.right,
				Quaternion.identity,
				onInstance ) ;
		return fb;
	}

	/// <summary>
	/// Sends one follow baby home at speed 8.5 and rebuilds the array without it, renumbering the
	/// others and keeping their follow setting; removing slot 1 of three leaves old slot 0 at 0 and
	/// moves old slot 2 to 1.
	/// </summary>
	public void FollowBabyLeaveNPC(NPCController npc, int followBabyIndex)
	{
		if (followBabyIndex >= npc.instancedFollowBabies.Length)
		{
			Debug.LogError("Trying to remove an npc ooblet that doesn't exist!");
			return;
		}
		
		{
			var ooblet = npc.instancedFollowBabies[followBabyIndex].GetComponent<OobletController>();
			ooblet.RunHome();
			ooblet.NavAgent().speed = 8.5f;
		}
		
		var cl = new List<GameObject>();
		int index = 0;
		for (int i = 0; i < npc.instancedFollowBabies.Length; i++)
		{
			if (i != followBabyIndex)
			{
				cl.Add( npc.instancedFollowBabies[i] );
				var fb = npc.instancedFollowBabies[i].GetComponent<FollowBaby>();
				fb.myIndex = index;
				fb.transform.position = fb.PosNextToNPC(npc);
				fb.Init( fb.doFollow, npc );
				index++;
			}
		}
		npc.instancedFollowBabies = cl.ToArray();
	}
	
	
	/// <summary>
	/// Starts the delayed removal only when the status exists and its slot 0 follow baby is
	/// enabled.
	/// </summary>
	public void NPCRunAndRemoveOoblet(NPCName npcname, OobletSpecies oobletSpecies)
	{
		NPCStatus npcStatus = NPCStatus.Get(npcname);
		if (!npcStatus || npcStatus.IsFollowBabyEnabled(0) == false)
		{
			return;
		}
		StartCoroutine(WaitForRemoveOob(npcname, oobletSpecies));
	}

	/// <summary>
	/// Waits until the NPC is in the scene and the player is within 12 units by flattened distance,
	/// then removes the follow baby for that species and disables its slot.
	/// </summary>
	private IEnumerator WaitForRemoveOob(NPCName npcName, OobletSpecies oobletSpecies)
	{
		NPCStatus npcStatus = NPCStatus.Get(npcName);
		while (!npcStatus.npcInScene ||
		       HelperMonkey.FlattenedDistance(Player.instance.transform.position, npcStatus.npcInScene.transform.position) > 12f)
		{
			yield return null;
		}
		
		// The slot comes from the NPC's static ooblet list and is used as an index into
		// instancedFollowBabies.
		var fbIndex = GetFollowbabyIndexOfOobletSpecies(npcName, oobletSpecies);
		if (fbIndex == -1)
		{
			Debug.LogError("NPC " + npcName + " doesn't have ooblet type " + oobletSpecies + " to hide!");
			yield break;
		}
		
		FollowBabyLeaveNPC(npcStatus.npcInScene, fbIndex);
		npcStatus.DisableFollowBaby(fbIndex);
	}

	/// <summary>
	/// Returns the first slot in the NPC's static ooblet list whose species matches, or -1; an
	/// exception while reading the list gives -1, and one while reading a single entry skips that
	/// entry.
	/// </summary>
	public int GetFollowbabyIndexOfOobletSpecies(NPCName npc, OobletSpecies spec)
	{
		try
		{
			var ooblets = StaticNPCData.Get(npc).ooblets;
			for (int i = 0; i < ooblets.Length; i++)
			{
				try
				{
					if (ooblets[i].species == spec)
					{
						return i;
					}
				}
				catch
				{
				}
			}
			return -1;
		}
		catch
		{
			return -1;
		}
	}
	

	
	/// <summary>
	/// Moves the NPC's first guest ooblet of this species back to it: the ooblet is reset to follow
	/// the NPC, appended to instancedFollowBabies when the NPC is in the scene, and its slot
	/// re-enabled when the index fits the disabled array.
	/// </summary>
	public void MoveGuestOobToNPC(NPCName npcName, OobletSpecies oobletSpecies)
	{
		var status = NPCStatus.Get(npcName);
		if( ! status ){ return; }
		var data = StaticNPCData.Get(npcName);
		var removed = ManagerSingleton<OobletManager>.I().RemoveFirstGuestOobletByOwner(npcName, oobletSpecies);
		if (removed)
		{
			// npcInScene may be null here; the append below is what depends on it.
			removed.GetComponent<FollowBaby>().Init(true, status.npcInScene);
			if (status.npcInScene != null)
			{
				var newNPCFollowBabies = new List<GameObject>(status.npcInScene.instancedFollowBabies);
				newNPCFollowBabies.Add( removed );
				status.npcInScene.instancedFollowBabies= newNPCFollowBabies.ToArray();
			}
		}

		var index = ManagerSingleton<OobletManager>.I().IndexOfOobletTypeOnNpc(npcName, oobletSpecies);
		if (status.disabledFollowBabies !=null
			&& status.disabledFollowBabies.Length != 0 
			&& index != -1 && index < status.disabledFollowBabies.Length )
		{
			status.disabledFollowBabies[index] = false;
		}
	}
	#endregion
	
	/// <summary>
	/// Each frame ticks every event chain and advances reconstitooters by frame time times the
	/// level multiplier times 0.125; at level 3 and 60 fps that is about 0.0083 per frame, 0.5 per
	/// second.
	/// </summary>
	private void Update()
	{
		// Tick Event Chains
		if( currentEventChainsExist ){
			for( int i = 0; i < currentEventChains.Count; i++ )
			{
				currentEventChains[i].TickQuests();
			}
		}

		// A null list gives zero iterations; the count is read again on each pass.
		for(int i=0; i < ( (reconstitooters==null) ? (0) : (reconstitooters.Count) ); i++){
			var multiplier = 1.0f;
			if(reconstitooterLvl >= 2){multiplier = 2.0f;}
			if(reconstitooterLvl >= 3){multiplier = 4.0f;}
			
			reconstitooters[i].Tick( Time.deltaTime * multiplier * 0.125f);
		}
	}

	/// <summary>
	/// Creates the chain list on first use, then puts T on a new GameObject named after the type,
	/// initializes it and records it. T must derive from WorldEventChain, or the cast gives null
	/// and InitializeEventChain throws; repeat calls make separate chains.
	/// </summary>
	public T MakeChain<T>(bool firstTime) where T : Component
	{
		if( currentEventChainsExist==false ){
			currentEventChains = new List<WorldEventChain>();
			currentEventChainsExist = true;
		}
		var newChainObj = new GameObject(typeof(T).ToString());
		var newChain = newChainObj.AddComponent<T>() as WorldEventChain;
		
		newChain.InitializeEventChain(firstTime);
		currentEventChains.Add(newChain);
		return newChain as T;
	}

	/// <summary>
	/// Respects the scene transition's doLoadNPCs flag; ForceLoadNPCsInScene skips that check.
	/// </summary>
	public void LoadNPCsInScene(SceneTag scene)
	{
		if (ServiceSingleton<GameManager>.I().sceneTransition.doLoadNPCs == false)
		{
			return;
		}

		ForceLoadNPCsInScene(scene);
	}

	private bool BalloonRunning()
	{
		return TownProjectState.Get(TownProjects.TownProjectTag.balloon).IsDone();
	}

	/// <summary>
	/// Spawn NPCs and travelling NPCs that are scheduled to be in scene
	/// </summary>
	public void ForceLoadNPCsInScene(SceneTag scene)
	{
		var amountOfNames = Enum.GetValues(typeof(NPCName)).Length;
		
		for (int i = 0; i < amountOfNames; i++)
		{
			var npcName = (NPCName)i;

			var statInfo = NPCStatus.Get(npcName);
			if (statInfo == null){ continue; }
			
			if (npcName == NPCName.gimble)
			{
				if (BalloonRunning())
				{
					var spawnHook = SceneInfo.Get(scene).GetStandHook("balloonSpot_mustBePresentInBalloonScenes");
					if (spawnHook != null)
					{
						InstanceNPC(npcName, spawnHook, true, true);
						// The continue skips the schedule check, so gimble appears at the balloon
						// in any scene with that hook.
						continue;
					}
				}
			}
			
			// is this npc supposed to be in this scene?
			if (statInfo.currentScene != scene){ continue; }
			
			var isJourneying = statInfo.IsJourneying();
			Transform hook = null;
			var blocking = statInfo.currentScheduleBlock;
			
			// find hook
			if (isJourneying)
			{
				hook = statInfo.FetchSpawnHook(scene);
			}
			else // touring
			{
				if (blocking == null)
				{
					Debug.LogError("blocking(npc) == null".Replace("npc", npcName.ToString()));
					continue;
				}
				
				if (blocking.scene != scene)
				{
					continue;
				}
				
				hook = SceneDataLibrary.Get().GetSceneInfo(scene).GetStandHook(blocking.standHook);
				if (hook == null)
				{
					Debug.LogError("hook(npc) == null. hookName = \"[hn]\"".Replace("npc", npcName.ToString()).Replace("[hn]", blocking.standHook));
					continue;
				}
			}
			
			// create the npc
			if (!blocking.standHook.Contains("demolitionAlt"))
			{
				var inst = InstanceNPC(npcName, hook,
					true,
					true
				);
			} else {
				var inst = InstanceNPC_AltPrefab(npcName, hook,
					true
				);
			}
			
		}
	}

	public Transform FindTransform(string n)
	{
		return HelperMonkey.I().FindTransform(n);
	}
	
	/// <summary>
	/// Returns the cached duplicate when one exists, otherwise instantiates the prefab at the hook
	/// and caches it. amDuplicateNPC is set after Init, and no follow babies are spawned.
	/// </summary>
	public NPCController GetDuplicateNPC(NPCName whom, Transform hook, bool onNavMesh=true)
	{
		Debug.Log(whom);
		if ( NPCStatus.Get(whom).duplicateNpcInScene != null)
		{
			return NPCStatus.Get(whom).duplicateNpcInScene;
		}
		
		var go = Instantiate(StaticNPCData.Get(whom).prefab,
			hook.position, hook.rotation);
		
		var npc = go.GetComponent<NPCController>();
		npc.whom = whom;
		NPCStatus.Get(whom).duplicateNpcInScene = npc;
		
		npc.Init(whom);
		npc.amDuplicateNPC = true;

		if (onNavMesh)
		{
			npc.EnableNavAgent();
		}

		return npc;
	}
	
	/// <summary>
	/// Passes useAlt true and leaves includingOoblets at its default of true.
	/// </summary>
	public NPCController InstanceNPC_AltPrefab(NPCName whom, Transform hook, bool onNavMesh=true)
	{
		return InstanceNPC(whom, hook.position, hook.rotation, onNavMesh, true);
	}
	
	/// <summary>
	/// An NPC already in the scene is teleported to the hook and returned, so calling this for a
	/// present NPC moves it rather than making a second one.
	/// </summary>
	public NPCController InstanceNPC(NPCName whom, Transform hook, bool onNavMesh=true, bool includingOoblets=true)
	{
		if( NPCStatus.Get(whom).npcInScene != null ){
			var existingNpc = NPCStatus.Get(whom).npcInScene;
			existingNpc.Teleport(hook);
			return existingNpc;
		}

		if (hook == null)
		{
			Debug.LogWarning("hook null when instantiating " + whom);
			return null;
		}

		return InstanceNPC(whom, hook.position, hook.rotation, onNavMesh, false, includingOoblets);
	}

	/// <summary>
	/// Instantiates the NPC's prefab (or its alternative prefab) at the given position and rotation.
	/// </summary>
	/// <param name="whom">NPC</param>
	/// <param name="position">Vector3</param>
	/// <param name="rotation">Quaternion</param>
	/// <returns>NPCController</returns>
	public NPCController InstanceNPC(NPCName whom, Vector3 position, Quaternion rotation, bool onNavMesh=true, bool useAlt=false, bool includingOoblets=true)
	{
		if( StaticNPCData.Get(whom).prefab == null ){
			Debug.LogError("prefab undefined for "+whom);
		}
		
		var go = Instantiate(useAlt ? StaticNPCData.Get(whom).altPrefab : StaticNPCData.Get(whom).prefab,
			position, rotation);
		
		var npc = go.GetComponent<NPCController>();
		npc.whom = whom;
		// Recorded before Init, so the Transform overload finds and reuses this controller next
		// time.
		NPCStatus.Get(whom).npcInScene = npc;
		
		npc.Init(whom);
		
		if (onNavMesh)
		{
			npc.EnableNavAgent();
		}
		
		if(includingOoblets){ InstanceFollowBabiesIfApplicable(npc); }
		
		return npc;
	}

	/// <summary>
	/// Keeps a separate shop instance in shopNpcInScene and prefers altPrefab when it is set; the
	/// nav agent radius is halved before the agent is enabled (0.5 becomes 0.25).
	/// </summary>
	public NPCController InstanceShopNPC(NPCName whom, Transform hook, bool onNavMesh = true, bool includingOoblets = false)
	{
		Debug.Log(whom);
		if (NPCStatus.Get(whom).shopNpcInScene != null)
		{
			return NPCStatus.Get(whom).shopNpcInScene;
		}
		
		var go = Instantiate(StaticNPCData.Get(whom).altPrefab == null ? StaticNPCData.Get(whom).prefab 
																	: StaticNPCData.Get(whom).altPrefab,
			hook.position, hook.rotation);
		
		var npc = go.GetComponent<NPCController>();
		npc.whom = whom;
		NPCStatus.Get(whom).shopNpcInScene = npc;
		
		npc.Init(whom);
		npc.amShopInstance = true;
		npc.Agent().radius = npc.Agent().radius / 2f;

		if (onNavMesh)
		{
			npc.EnableNavAgent();
		}

		if (includingOoblets)
		{
			InstanceFollowBabiesIfApplicable(npc);
		}
		
		return npc;
	}

	/// <summary>
	/// Reads currentEventChains without the existence guard, so it expects MakeChain to have run.
	/// </summary>
	public void RemoveChain(WorldEventChain ev)
	{
		currentEventChains.Remove(ev);
	}

	/// <summary>
	/// Runs before the scene finishes loading: the region log is made first so later steps can use
	/// it. A null townProjects returns before BeenInHere, so the visit is recorded only once
	/// projects exist.
	/// </summary>
	public void SceneBeganLoad(SceneTag s)
	{
		//last region? let's create a new empty one
		CreateLegionLogIfApplicable(s);
        // Event chains are notified only when any exist. The town project notifications and
        // BeenInHere run either way.
        if(currentEventChainsExist)
		foreach(WorldEventChain wec in currentEventChains)
		{
			wec.SceneBeganLoad(s);
		}
		if (townProjects == null) return;
		for(int i=0; i<townProjects.Length; i++)
		{
			if(townProjects[i]!=null)
			{
				// Each project is wrapped on its own, so one failing project still lets the rest
				// receive the notice.
				try
				{
					townProjects[i].EV().SceneBeganLoad(s);
				}
				catch (Exception e)
				{
					Debug.Log(townProjects[i]);
					if(townProjects[i]!=null){	Debug.Log(townProjects[i].EV());}

					DebugGUI.OobletsException("town project couldn't load scene", e);
					if( townProjects[i]==null ){ DebugGUI.OobletsException($"town project *{i}* is null", null); }
				}
			}
		}

		BeenInHere(s);
	}

	/// <summary>
	/// Only scenes in this fixed list get a region log made here, and only when their slot is
	/// empty; other scenes are left without one.
	/// </summary>
	private void CreateLegionLogIfApplicable(SceneTag sceneThatIsLoading)
	{
		var desiredLogs = new []
		{
			SceneTag.mamoonia, SceneTag.nullwhere_legacy, 
			SceneTag.nullwhereTrail, SceneTag.peaksnubs, 
			SceneTag.colouredSceneB, SceneTag.newBadgetown_whitebox, SceneTag.portForward, 
			SceneTag.pantsabearHill,
			SceneTag.tippytop, 
			SceneTag.danceBarn, 
			SceneTag.mossprouts,
			SceneTag.frunbunsClubhouse,
			SceneTag.playerFarm, SceneTag.townhall, SceneTag.badgetownTowerRoom,
			SceneTag.testingScene1, 
			SceneTag.badgetownWilds, SceneTag.bungleMine, SceneTag.bungleHQ, 
			SceneTag.miniOobletIsland1
		};
		
		bool shouldBeAbleToFind = false;
		for (int i = 0; i < desiredLogs.Length; i++)
		{
			if (desiredLogs[i] == sceneThatIsLoading)
			{
				shouldBeAbleToFind = true;
			}
		}
		if (shouldBeAbleToFind == false)
		{
			return;
		}

		var actuallyFindable = HelperMonkey.SafeFetch((int)sceneThatIsLoading, regionLogs) != null;
		
		// Past the early return shouldBeAbleToFind is true, so this returns only when a log is
		// already present.
		if (shouldBeAbleToFind == actuallyFindable)
		{ 
			return;
		}
		
		// if we should have it but can't find it, create a new empty one
		CreateRegionLog(sceneThatIsLoading);
		
	}
	#region WildTick
	
	/// <summary>
	/// Ticks herds in each scene whose flag is set, passing that scene's SceneInfo.
	/// </summary>
	public void TickHerds()
	{
		if (regionExists == false) return;
		for (int i = 0; i < regionLogs.Length; i++)
		{
			if( regionLogExists[i] )
				regionLogs[i].TickHerds( SceneInfo.Get((SceneTag)i) );
		}
	}

	/// <summary>
	/// Same flag-driven walk as TickHerds, but without the regionExists check.
	/// </summary>
	public void TickShrines()
	{
		for(int i=0; i<regionLogs.Length; i++)
			if( regionLogExists[i] )
				regionLogs[i].TickShrine();
	}
	/// <summary>
	/// Grows wild objects in every flagged region unless the wildGrowth toggle is off; itsDayOne is
	/// passed through unchanged.
	/// </summary>
	public void GrowNewWildObjects(bool itsDayOne=false)
	{
		if( SystemToggle.Get().wildGrowth==false ){ return; }
		if (regionExists == false) return;
		for (int i = 0; i < regionLogs.Length; i++)
		{
			if( regionLogExists[i] )
				regionLogs[i].ItsGrowinTime(itsDayOne);
		}
	}
	#endregion
	/// <summary>
	/// Tells each project the scene has loaded; null projects are reported and skipped. There is no
	/// per-project catch here, so an exception stops the remaining projects.
	/// </summary>
	public void RenderUnlocks(SceneTag st)
	{
		if( townProjects==null ){ return; }
		for(int i=0; i<townProjects.Length; i++)
		{
			if(townProjects[i]==null)
			{
				DebugGUI.OobletsException("town project is null " + i, null);
				continue;
			}
			townProjects[i].EV().SceneLoaded(st);
		}
	}
	
	/// <summary>
	/// Lists the first ooblet of every non-timid herd in badgetown and in each wild scene the
	/// player has visited; badgetown with three herds, one of them timid, adds two. Each chosen
	/// scene needs a region log.
	/// </summary>
	public List<OobletStats> GetTodaysOoblets()
	{
		var possibleScenes = new List<SceneTag>();
		possibleScenes.Add( SceneTag.newBadgetown_whitebox );
		if(WildlandsChallenge.VisitedMamoonia())
			possibleScenes.Add( SceneTag.mamoonia );
		if(WildlandsChallenge.VisitedNullwhere())
			possibleScenes.Add( SceneTag.nullwhereTrail );
		if(WildlandsChallenge.VisitedPortforward())
			possibleScenes.Add( SceneTag.portForward );
		if(WildlandsChallenge.VisitedPantsabearHill())
			possibleScenes.Add( SceneTag.pantsabearHill );
		if(WildlandsChallenge.VisitedTippyTop())
			possibleScenes.Add( SceneTag.tippytop);
		
		var oobs = new List<OobletStats>();
		for(int p=0; p<possibleScenes.Count; p++){
			for(int i=0; i<RegionLog.Get(possibleScenes[p]).herdLogs.Length; i++){
				var dr = RegionLog.Get(possibleScenes[p]).herdLogs[i];
				if( ! dr.HerdIsTimid() ){
					oobs.Add( dr.ooblets[0] );
				}
			}
		}
		return oobs;
	}

	/// <summary>
	/// Main after-load pass: mail and one game tick, then region, props, graphics, ooblets, badges,
	/// NPCs, wildlands, shop and event chains, with unlocks rendered last.
	/// </summary>
	public void SceneWasLoaded(SceneTag s)
	{
		BirthdayEvent.SendMail();
		try
		{
			ServiceSingleton<GameManager>.I().OneTick();
		}
		catch (Exception e)
		{
			OobletsExceptionDisplayer.OobletsException("couldn't tick GameManager in SceneWasLoaded", e, false, false, "", false, true);
		}
		// Non-game scenes get only the mail and the tick.
		if(s == SceneTag.reuseableNonGameScenes){return;}
		if (regionExists)
		{
			var index = (int)s;
			// Grows both arrays together when the scene index is past their end, for example an
			// index of 55 with arrays of length 50.
			if (index > regionLogs.Length-1)
			{
				var newLength = Enum.GetNames(typeof(SceneTag)).Length;
				regionLogs = HelperMonkey.ResizeArray(regionLogs, newLength);
				regionLogExists = HelperMonkey.ResizeArray(regionLogExists, newLength);
			}
			
			// The flag is rebuilt from the slot on each entry, so it follows whatever log is there
			// now.
			regionLogExists[index] = regionLogs[index] != null;

			if( regionLogExists[index] )
			{
				regionLogs[index].SceneLoaded( SceneInfo.Get(s) );
			}
		}

		InWorldProp.SceneWasLoaded( playerPlacedProps, s );
		
		GraphicsLibrary.Get().SceneWasLoaded(s);

		ManagerSingleton<OobletManager>.I().SceneWasLoaded(s);

		try
		{
			ManagerSingleton<Badges.BadgeManager>.I().SceneWasLoaded(s);
		}
		catch (Exception e)
		{
			Debug.LogError(e);
		}
		
		LoadNPCsInScene(s);

		WildlandsController.SceneWasLoaded(s);

		ManagerSingleton<PlayerShopManager>.I().SceneWasLoaded(s);
		
		// Each chain has its own catch, so one failing chain does not stop the others; an
		// exception skips only that chain's remaining hooks.
		if(currentEventChainsExist)
		foreach(WorldEventChain eventChain in currentEventChains)
		{
			try
			{
				eventChain.AnySceneLoaded(s);
				if (s == SceneTag.newBadgetown_whitebox)
					eventChain.BadgetownLoaded();
				if (s == SceneTag.badgetownTrail)
					eventChain.Trail0Loaded();
				if (s == SceneTag.shopKeepingShop)
					eventChain.ShoppingShopLoaded();
				if (s == SceneTag.mossprouts)
					eventChain.MossproutsLoaded();
				if (s == SceneTag.residential_west)
					eventChain.ResidentialWestLoaded();
				if (s == SceneTag.furnitureShop)
					eventChain.FurnitureShopLoaded();
				if (s == SceneTag.farmEntrance)
					eventChain.PlayerFarmEntranceLoaded();
				if (s == SceneTag.laboratory)
					eventChain.LabLoaded();
				if (s == SceneTag.playerHouse)
					eventChain.PlayerHouseLoaded();
				if (s == SceneTag.seedShop)
					eventChain.SeedShopLoaded();
				if (s == SceneTag.badgetownRevised)
					eventChain.BadgetownRevisedLoaded();
				if (s == SceneTag.clothingStore)
					eventChain.ClothingShopLoaded();
				if (s == SceneTag.playerFarm)
					eventChain.PlayerFarmLoaded();
				if (s == SceneTag.frunbunsClubhouse)
					eventChain.FrunbunsClubhouseLoaded();
				if (s == SceneTag.nullwhereTrail)
					eventChain.NullwhereTrailLoaded();
				if (s == SceneTag.danceBarn)
					eventChain.BarnLoaded();
				if (s == SceneTag.peaksnubs)
					eventChain.PeaksnubsClubhouseLoaded();
			}
			catch (Exception e)
			{
				DebugGUI.OobletsException("EventChain failed on scene load", e);
			}
		}

		RenderUnlocks(s);
	}

	/// <summary>
	/// Recreates the list when it is null and returns the live list, so callers' changes are stored
	/// on the manager.
	/// </summary>
	public static List<MinigameTypesetting.SlidingPuzzleMinigame> SlidingPuzzleMinigames()
	{
		if (ManagerSingleton<WorldManager>.I().slidingPuzzleMinigame == null)
			ManagerSingleton<WorldManager>.I().slidingPuzzleMinigame = new List<MinigameTypesetting.SlidingPuzzleMinigame>();
		return ManagerSingleton<WorldManager>.I().slidingPuzzleMinigame;
	}

	/// <summary>
	/// Cached and reused, so the waits below do not allocate a new object on each yield.
	/// </summary>
	private WaitForEndOfFrame mWaitFrame = new WaitForEndOfFrame();

	/// <summary>
	/// Waits at least one end-of-frame, then until the typesetting newspaper panel is closed,
	/// before giving the reward; a null reward is skipped after the wait.
	/// </summary>
	public IEnumerator GiveTypesettingReward(Reward r)
	{
		yield return mWaitFrame;
		while (ManagerSingleton<UIManager>.I().GetOpenPanel<MinigameTypesetting.UI_TypesettingNewspaper>() != null)
		{
			yield return mWaitFrame;
		}

		if (r != null)
		{
			r.GiveRewardToPlayer(false);
		}
	}

	/// <summary>
	/// One researched species and rarity pair; the static helpers query the singleton's
	/// rugnoliasResearch list and create it when it is null.
	/// </summary>
	[Serializable]
	public class ResearchOoblet : SaveableClass
	{
		public OobletSpecies species;
		public OobletSpeciesData.SpeciesVariation.Rarity rarity;

		public static bool OobletHasBeenResearched(OobletStats stats)
		{
			return OobletHasBeenResearched(stats.oobletType.species, stats.rarity);
		}

		/// <summary>
		/// Linear scan for an exact species and rarity match, so duplicate entries do not change
		/// the result.
		/// </summary>
		public static bool OobletHasBeenResearched(OobletSpecies species,
			OobletSpeciesData.SpeciesVariation.Rarity rarity)
		{
			if (ManagerSingleton<WorldManager>.I().rugnoliasResearch == null)
			{
				ManagerSingleton<WorldManager>.I().rugnoliasResearch = new List<ResearchOoblet>();
			}

			for (int i = 0; i < ManagerSingleton<WorldManager>.I().rugnoliasResearch.Count; i++)
			{
				if (ManagerSingleton<WorldManager>.I().rugnoliasResearch[i].species == species
				    && ManagerSingleton<WorldManager>.I().rugnoliasResearch[i].rarity == rarity
				   )
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// True if any of the three rarities (common, unusual, gleamy) has been researched.
		/// </summary>
		public static bool OobletHasBeenResearched_AnyRarity(OobletSpecies species)
		{
			return OobletHasBeenResearched(species, OobletSpeciesData.SpeciesVariation.Rarity.common)
				   || OobletHasBeenResearched(species, OobletSpeciesData.SpeciesVariation.Rarity.unusual)
				   || OobletHasBeenResearched(species, OobletSpeciesData.SpeciesVariation.Rarity.gleamy);
		}

		/// <summary>
		/// True only when all three rarities have been researched.
		/// </summary>
		public static bool OobletHasBeenResearched_AllRarities(OobletSpecies species)
		{
			return OobletHasBeenResearched(species, OobletSpeciesData.SpeciesVariation.Rarity.common)
			       && OobletHasBeenResearched(species, OobletSpeciesData.SpeciesVariation.Rarity.unusual)
			       && OobletHasBeenResearched(species, OobletSpeciesData.SpeciesVariation.Rarity.gleamy);
		}

		public static bool PlayerHasANonResearchedOoblet()
		{
			return GetNonResearchedOoblet() != null;
		}

		/// <summary>
		/// Returns the first current follow baby whose species and rarity are not yet researched,
		/// or null when there are none.
		/// </summary>
		public static OobletStats GetNonResearchedOoblet()
		{
			var babies = ManagerSingleton<OobletManager>.I().GetCurrentFollowBabies_Stats();

			for (int i = 0; i < babies.Count; i++)
			{
				if (OobletHasBeenResearched(babies[i]) == false)
				{
					return babies[i];
				}
			}

			return null;
		}
		#region for save sage prototypes
		public int savedIndex { get; set; }
		public bool isSaved { get; set; }
		/// <summary>
		/// Returns true for every instance.
		/// </summary>
		public bool isImportantInstance {get{ return true; }}
		public void Save(OobSave.NewSaveManager saveManager)
		{
			new OobSave.WorldManagerResearchOoblet_Save().Save( saveManager, this );
		}
		#endregion
	}

	/// <summary>
	/// Slot contents and reward flag for one named figurine group; instances live in
	/// WorldManager.figurineGroups.
	/// </summary>
	[Serializable]
	public class FigurineGroupStatus : SaveableClass
	{
		public CollectableItem[] inSlots;
		public bool rewardGiven;

		public string name;

		/// <summary>
		/// Resizes the group array to the library count, then finds the named group's slot and
		/// creates a status there when it is empty or unnamed. With a scene group given and invalid
		/// contents, the town hall instance drops the items and starts over, while any other caller
		/// gets an unsaved empty status.
		/// </summary>
		public static FigurineGroupStatus Get(string figurineGroup, FigurineGroup group, bool townHallInstance)
		{ // group variable is null if another scene wants figurine status
			
			ManagerSingleton<WorldManager>.I().figurineGroups = HelperMonkey.ResizeArray(ManagerSingleton<WorldManager>.I().figurineGroups, FigurineLibrary.Get().groups.Length);
			var figIndex = FigurineLibrary.Get().GetGroupIndex(figurineGroup);
			// init this group
			if (ManagerSingleton<WorldManager>.I().figurineGroups[figIndex] == null ||
			    string.IsNullOrEmpty(ManagerSingleton<WorldManager>.I().figurineGroups[figIndex].name))
			{
				ManagerSingleton<WorldManager>.I().figurineGroups[figIndex] = new FigurineGroupStatus();
				ManagerSingleton<WorldManager>.I().figurineGroups[figIndex].name = figurineGroup;
			}
			
			// is this GroupList invalid?
			if (group != null && !ManagerSingleton<WorldManager>.I().figurineGroups[figIndex].IsValid())
			{
				// drop this groups items in the group
				if (townHallInstance)
				{
					ManagerSingleton<WorldManager>.I().figurineGroups[figIndex].DropItems(group);
					ManagerSingleton<WorldManager>.I().figurineGroups[figIndex] = new FigurineGroupStatus();
					ManagerSingleton<WorldManager>.I().figurineGroups[figIndex].name = figurineGroup;
				}
				else
				{
					return new FigurineGroupStatus();
				}
			}
			
			return ManagerSingleton<WorldManager>.I().figurineGroups[figIndex];
		}

		/// <summary>
		/// Throws each held figurine out into the world at the group's position, then clears the
		/// slots.
		/// </summary>
		private void DropItems(FigurineGroup group)
		{
			for (int i = 0; i < inSlots.Length; i++)
			{
				if (inSlots[i] == null)
					continue;

				
				PickupSpawner.I().ItemExplosion_New(inSlots[i],1,
					group.transform.position,
					0.55f,
					SceneTag.notApplicable,
					true,
					1f,
					true);
			}

			inSlots = null;
		}

		/// <summary>
		/// False for an unknown group name; empty slots are valid; otherwise the slot count must
		/// equal the group's species count and each filled slot must hold a figurine of that
		/// index's species, so with species a, b, c, slots of a, empty, c are valid.
		/// </summary>
		private bool IsValid()
		{
			var list = FigurineLibrary.Get().GetGroup(name);

			if (list == null)
			{
				return false;
			}
			if ((inSlots == null || inSlots.Length == 0))
			{
				return true;
			}

			if (inSlots.Length != list.species.Length)
			{
				return false;
			}

			for (int i = 0; i < inSlots.Length; i++)
			{
				if (inSlots[i] != null)
				{
					var f = inSlots[i] as FigurineItem;

					if (f == null || f.species != list.species[i])
					{
						return false;
					}
				}

			}

			return true;
		}

		/// <summary>
		/// Slots are grown to the group's species count before the store, and a completed group
		/// triggers SendReward.
		/// </summary>
		public void FigurineAdded(FigurineItem itm, int slot)
		{
			ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().placeItem);


			var list = FigurineLibrary.Get().GetGroup(name);
			if (list == null)
			{
				Debug.LogError("uh oh");

				return;
			}
			
			inSlots = HelperMonkey.ResizeArray(inSlots, list.species.Length);

			inSlots[slot] = itm;
			
			if (GroupCompleted())
			{
				SendReward();
			}
		}
		
		/// <summary>
		/// Returns the figurine to the player when the inventory can take it; otherwise an error
		/// tip is shown and the figurine stays in its slot. The sound plays in both cases.
		/// </summary>
		public void RemoveFigurine(int selectedHook)
		{
			
			ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().placeItem);

			
			var list = FigurineLibrary.Get().GetGroup(name);
			if (list == null)
			{
				Debug.LogError("uh oh");

				return;
			}
			
			inSlots = HelperMonkey.ResizeArray(inSlots, list.species.Length);

			if (!InventoryManager.PlayerInv().CanAcceptItem(inSlots[selectedHook]))
			{
				ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(UI_Processor.fullPockets.ToString());
				return;
			}

			InventoryManager.PlayerInventoryGetItem(inSlots[selectedHook], false, 0, 1);
			inSlots[selectedHook] = null;
		}

		/// <summary>
		/// Every slot must match its hook, so any empty or wrong slot returns false.
		/// </summary>
		private bool GroupCompleted()
		{
			var list = FigurineLibrary.Get().GetGroup(name);
			inSlots = HelperMonkey.ResizeArray(inSlots, list.species.Length);
			for (int i = 0; i < inSlots.Length; i++)
			{
				if (!list.FigurineMatchesHook(inSlots[i] as FigurineItem, i))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Sends the reward mail once, guarded by rewardGiven; the gift is a random library reward,
		/// with Random.Range's exclusive upper bound giving an index from 0 to 3 for four rewards,
		/// and it is swapped for its Clone before being kept on the mail.
		/// </summary>
		private void SendReward()
		{
			if (rewardGiven)
				return;
			
			
			ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().sproing);

			UI_QueuedAlert.NewAlert_B(TextObject.Create("UI_QueuedAlert/figurineRewardAlert", "Figurine set complete! Expect a thank you from Tinstle soon!"),
				5f, false, 2).AddSound(AudioLibrary.Get().genericAlert);
				
			var m = FigurineLibrary.Get().GetMail().Send(NPCName.tinstle, 0);
			
			m.hasCustomGift = true;
			m.customGift = FigurineLibrary.Get().rewards[ UnityEngine.Random.Range(0,FigurineLibrary.Get().rewards.Length) ];
			m.customGift = m.customGift.Clone();
			rewardGiven = true;

		}
		#region for save sage prototypes
		public int savedIndex { get; set; }
		public bool isSaved { get; set; }
		public bool isImportantInstance {get{ return true; }}
		public void Save(OobSave.NewSaveManager saveManager)
		{
			new OobSave.WorldManagerFigurineGroupStatus_Save().Save( saveManager, this );
		}
		#endregion
	}
	#region for save sage prototypes
	public int savedIndex { get; set; }
	public bool isSaved { get; set; }
	/// <summary>
	/// Returns true for every instance.
	/// </summary>
	public bool isImportantInstance {get{ return true; }}
	/// <summary>
	/// Hands the whole manager to WorldManager_Save for writing.
	/// </summary>
	public void Save(OobSave.NewSaveManager saveManager)
	{
		new OobSave.WorldManager_Save().Save( saveManager, this );
	}
	#pragma warning restore 0618
	#endregion
}
