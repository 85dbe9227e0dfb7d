/*
 * Singleton that holds the game's progress statistics and answers queries about them. Action
 * counters exist in two lists, all-time and since-sleep. Every Log method writes the same change
 * to both lists, while queries read the all-time list except the _SinceSleep variant. Records are
 * found by an exact match of action, details and item, so a plain count and an item-specific count
 * are separate records. Other counts are computed live from farm tiles, ooblets and region logs
 * rather than stored.
 */
using System;
using System.Collections.Generic;
using Badges;
using OobSave;
using RegionData;
using TileStuff;
using UnityEngine;

namespace Stats
{
	public class Statistics : ManagerSingleton<Statistics>, SaveableClass
	{
		/// <summary>
		/// Grants the item and recipe rewards for every wildlands reward index up to wildlandsLevel
		/// + 1; at wildlandsLevel 2 it walks indices 0 to 3. Items already in the collected list
		/// and recipes already unlocked are skipped. itemsPlayerHasCollected must be non-null by
		/// the time an item reward is reached.
		/// </summary>
		public void BackwardsCompatabilityIssue_0_6_06()
		{
			int wildlandsLevel = ManagerSingleton<WorldManager>.I().wildlandsLevel;
			Reward[] rewards = WildlandsSystemLibrary.Get().rewards;
			for (int i = 0; i < rewards.Length; i++)
			{
				if (i > wildlandsLevel + 1)
				{
					break;
				}
				if (rewards[i].rewardType == Reward.RewardType.item)
				{
					CollectableItem collectableItem = rewards[i].item as CollectableItem;
					if (!(collectableItem == null) && !this.itemsPlayerHasCollected.Contains(collectableItem))
					{
						InventoryManager.PlayerInv().Add(collectableItem);
					}
				}
				else if (rewards[i].rewardType == Reward.RewardType.recipe)
				{
					CraftingRecipe craftingRecipe = rewards[i].item as CraftingRecipe;
					if (!craftingRecipe.IsUnlocked())
					{
						craftingRecipe.Unlock(false);
					}
				}
			}
		}

		public void OnLoad()
		{
		}

		/// <summary>
		/// Duplicate strings are stored, but StringActionOccured only asks whether a string exists.
		/// </summary>
		public void LogStringAction(string str)
		{
			if (this.loggedStringActions == null)
			{
				this.loggedStringActions = new List<string>();
			}
			this.loggedStringActions.Add(str);
		}

		public bool StringActionOccured(string str)
		{
			return this.loggedStringActions != null && this.loggedStringActions.Contains(str);
		}

		/// <summary>
		/// Creates the action and ooblet lists. The log methods and GetLoggedOoblet add to these
		/// lists without null checks, so they depend on this having run or on a load filling them.
		/// The remaining lists are created lazily on first use.
		/// </summary>
		protected override void Init()
		{
			this.loggedActions = new List<LoggedAction>();
			this.loggedActionsSinceSleep = new List<LoggedAction>();
			this.loggedOoblets = new List<LoggedOoblet>();
		}

		public int GetStatValue(Statistics.StatValue s)
		{
			// Any value without a case returns 0. The wildlands level is shown one higher, so
			// internal level 0 reads as 1.
			switch (s)
			{
			case Statistics.StatValue.oobletsInEntourage:
				return ManagerSingleton<OobletManager>.I().GetCurrentFollowBabies().Count;
			case Statistics.StatValue.oobletAccessoriesWorn:
				return ManagerSingleton<OobletManager>.I().GetNumberOfOobletAccessories();
			case Statistics.StatValue.numberOfTilesTilled:
				return this.CountTilesTilled();
			case Statistics.StatValue.wildlandsLevel_playerFacing:
				return ManagerSingleton<WorldManager>.I().wildlandsLevel + 1;
			case Statistics.StatValue.dayIs:
				return ServiceSingleton<GameManager>.I().day;
			default:
				return 0;
			}
		}

		public int CountTilesTilled()
		{
			int count = 0;
			List<TileObject_Farm> farm = ManagerSingleton<TileManager>.I().farm;
			if (farm == null)
			{
				return 0;
			}
			for (int i = 0; i < farm.Count; i++)
			{
				if (farm[i] != null && farm[i].tilled)
				{
					count++;
				}
			}
			return count;
		}

		public void LogCollectionOfItem(CollectableItem itm, int amount)
		{
			if (this.itemsPlayerHasCollected == null)
			{
				this.itemsPlayerHasCollected = new List<CollectableItem>();
			}
			// These are exact type comparisons, so subclasses of these item types don't count. The
			// clothing and accessory counters grow on every collection, duplicates included, while
			// the collected list records each item only once.
			if (itm.GetType() == typeof(WearableItem))
			{
				this.LogAction(ActionType.collectedClothing, amount);
			}
			if (itm.GetType() == typeof(OobletAccessory))
			{
				this.LogAction(ActionType.collectedAccessory, amount);
			}
			if (this.itemsPlayerHasCollected.Contains(itm))
			{
				return;
			}
			this.itemsPlayerHasCollected.Add(itm);
		}

		public bool PlayerHasOwnedThis(CollectableItem itm)
		{
			return this.itemsPlayerHasCollected != null && this.itemsPlayerHasCollected.Contains(itm);
		}

		public void LogOoblet(OobletStats stats)
		{
			// Creates the species record on the first log. Each call adds one to totalCount, and a
			// rarity is added to the list only the first time it appears.
			LoggedOoblet loggedOoblet = this.GetLoggedOoblet(stats.oobletType.species, true);
			if (!loggedOoblet.rarities.Contains(stats.rarity))
			{
				loggedOoblet.rarities.Add(stats.rarity);
			}
			loggedOoblet.totalCount++;
		}

		public int NumberOfRegionsCollectedForageablesFrom()
		{
			int count = 0;
			// The result is 0 to 4: one for each region whose plain forageable counter is above
			// zero.
			Stats.ActionType[] regionActions = new Stats.ActionType[]
			{
				Stats.ActionType.forageableCollected_badgetown,
				Stats.ActionType.forageableCollected_mamoonia,
				Stats.ActionType.forageableCollected_nullwhere,
				Stats.ActionType.forageableCollected_portForward
			};
			for (int i = 0; i < regionActions.Length; i++)
			{
				if (this.GetCountOfAction(regionActions[i], -1, null) > 0)
				{
					count++;
				}
			}
			return count;
		}

		public LoggedOoblet GetLoggedOoblet(OobletSpecies s, bool createIfMissing)
		{
			for (int i = 0; i < this.loggedOoblets.Count; i++)
			{
				if (this.loggedOoblets[i].species == s)
				{
					return this.loggedOoblets[i];
				}
			}
			if (createIfMissing)
			{
				// New records start with an empty rarities list, which LogOoblet relies on when it
				// calls Contains.
				LoggedOoblet loggedOoblet = new LoggedOoblet
				{
					species = s,
					rarities = new List<OobletSpeciesData.SpeciesVariation.Rarity>()
				};
				this.loggedOoblets.Add(loggedOoblet);
				return loggedOoblet;
			}
			return null;
		}

		public void LogPlantOf(WorldItemManager.CropTag ct, int number)
		{
			// The crop tag goes in as the details number, so each crop kind has its own record in
			// each list. Unlike LogAction, this path runs no badge check or town project refresh.
			this.LogPlantOf_To(ct, number, this.loggedActions);
			this.LogPlantOf_To(ct, number, this.loggedActionsSinceSleep);
		}

		private void LogPlantOf_To(WorldItemManager.CropTag ct, int number, List<LoggedAction> toList)
		{
			LoggedAction loggedAction = this.FindLoggedAction(Stats.ActionType.plantedSeed_specific, (int)ct, null, toList);
			if (loggedAction == null)
			{
				loggedAction = new LoggedAction(Stats.ActionType.plantedSeed_specific, (int)ct, null);
				toList.Add(loggedAction);
			}
			loggedAction.number += number;
			loggedAction.lastChange = OobletsTime.Now();
		}

		public void LogAction_SpecificItem(Stats.ActionType action, CollectableItem itm, int number)
		{
			// Item-keyed records use details -1. As with the other specific loggers, no badge
			// check follows.
			this.LogAction_SpecificItem(action, itm, number, this.loggedActions);
			this.LogAction_SpecificItem(action, itm, number, this.loggedActionsSinceSleep);
		}

		private void LogAction_SpecificItem(Stats.ActionType action, CollectableItem itm, int number, List<LoggedAction> toList)
		{
			LoggedAction loggedAction = this.FindLoggedAction(action, -1, itm, toList);
			if (loggedAction == null)
			{
				loggedAction = new LoggedAction(action, -1, itm);
				toList.Add(loggedAction);
			}
			loggedAction.number += number;
			loggedAction.lastChange = OobletsTime.Now();
		}

		public void LogAction_SpecificDetails(Stats.ActionType action, int details, int number)
		{
			this.LogAction_SpecificDetails(action, details, number, this.loggedActions);
			this.LogAction_SpecificDetails(action, details, number, this.loggedActionsSinceSleep);
		}

		private void LogAction_SpecificDetails(Stats.ActionType action, int details, int number, List<LoggedAction> toList)
		{
			LoggedAction loggedAction = this.FindLoggedAction(action, details, null, toList);
			if (loggedAction == null)
			{
				loggedAction = new LoggedAction(action, details, null);
				toList.Add(loggedAction);
			}
			loggedAction.number += number;
			loggedAction.lastChange = OobletsTime.Now();
		}

		internal static void Static_DebugGUI()
		{
			// Shows a message and stops when no instance exists yet.
			if (!ManagerSingleton<Statistics>.HasInstance)
			{
				GUILayout.Box("no instance of this class exists yet", Array.Empty<GUILayoutOption>());
				return;
			}
			ManagerSingleton<Statistics>.instance.Instance_DebugGUI();
		}

		public void Instance_DebugGUI()
		{
			// Pairs name index i with (ActionType)i, which lines up while the enum's values run
			// from 0 in declaration order. Each button press logs one of that action, badge check
			// included.
			string[] names = Enum.GetNames(typeof(ActionType));
			for (int i = 0; i < names.Length; i++)
			{
				GUILayout.BeginHorizontal(Array.Empty<GUILayoutOption>());
				if (GUILayout.Button(names[i], Array.Empty<GUILayoutOption>()))
				{
					this.LogAction((ActionType)i, 1);
				}
				GUILayout.Box(this.GetCountOfAction((ActionType)i, -1, null).ToString(), Array.Empty<GUILayoutOption>());
				GUILayout.EndHorizontal();
			}
		}

		internal void RefreshMinigameStats()
		{
			// Each call adds another 1 for every game where the player holds an uncheated high
			// score, so these counts grow with each call rather than recording a state once.
			if (this.PlayerAchievedHighScore(UI_PortforwardHighScoreBoard.GameIndex.legit))
			{
				this.LogAction(ActionType.achievedHighScore_legit, 1);
			}
			if (this.PlayerAchievedHighScore(UI_PortforwardHighScoreBoard.GameIndex.letloose))
			{
				this.LogAction(ActionType.achievedHighScore_letloose, 1);
			}
			if (this.PlayerAchievedHighScore(UI_PortforwardHighScoreBoard.GameIndex.weave))
			{
				this.LogAction(ActionType.achievedHighScore_weave, 1);
			}
			if (this.PlayerAchievedHighScore(UI_PortforwardHighScoreBoard.GameIndex.herder))
			{
				this.LogAction(ActionType.achievedHighScore_herder, 1);
			}
			if (this.PlayerAchievedHighScore(UI_PortforwardHighScoreBoard.GameIndex.burrow))
			{
				this.LogAction(ActionType.achievedHighScore_burrow, 1);
			}
			if (this.PlayerAchievedHighScore(UI_PortforwardHighScoreBoard.GameIndex.glider))
			{
				this.LogAction(ActionType.achievedHighScore_glider, 1);
			}
		}

		private bool PlayerAchievedHighScore(UI_PortforwardHighScoreBoard.GameIndex game)
		{
			// The GameIndex value is used directly as the index into the array of all high scores.
			Minigames.ArcadeHighScoreContext arcadeHighScoreContext = UI_PortforwardHighScoreBoard.GetAllHighScores()[(int)game];
			return arcadeHighScoreContext.isPlayerScore && !arcadeHighScoreContext.isCheated;
		}

		public void BattleEnded(BattlePlan.BattleType battleType, bool won)
		{
			// Losses log nothing. A win logs winBattle plus at most one of the wild or npc
			// counters, and each LogAction call runs its own badge check.
			if (!won)
			{
				return;
			}
			this.LogAction(ActionType.winBattle, 1);
			if (battleType == BattlePlan.BattleType.aggressiveWild || battleType == BattlePlan.BattleType.voluntaryWild)
			{
				this.LogAction(ActionType.wildOobletDefeated, 1);
			}
			if (battleType == BattlePlan.BattleType.npc || battleType == BattlePlan.BattleType.tournament)
			{
				this.LogAction(ActionType.npcDefeated, 1);
			}
		}

		public void LogAction(ActionType action, int number = 1)
		{
			// The badge check and town project refresh run after both lists are updated, on every
			// call, even when number is 0.
			this.LogAction_To(action, this.loggedActions, number);
			this.LogAction_To(action, this.loggedActionsSinceSleep, number);
			ManagerSingleton<BadgeManager>.I().CheckAnyBadgeIsAchieved();
			ManagerSingleton<WorldManager>.I().TownProjectsRefresh();
		}

		private void LogAction_To(ActionType action, List<LoggedAction> toList, int number = 1)
		{
			// Details of -1 and no item select the plain counter for this action.
			LoggedAction loggedAction = this.FindLoggedAction(action, -1, null, toList);
			if (loggedAction == null)
			{
				loggedAction = new LoggedAction(action, -1, null);
				toList.Add(loggedAction);
			}
			loggedAction.number += number;
			loggedAction.lastChange = OobletsTime.Now();
		}

		public int GetCountOfAction(ActionType action, int details = -1, CollectableItem itm = null)
		{
			// Missing records read as 0. Pass the same details and item that were used when
			// logging, because a mismatch finds nothing.
			LoggedAction loggedAction = this.FindLoggedAction(action, details, itm, this.loggedActions);
			if (loggedAction != null)
			{
				return loggedAction.number;
			}
			return 0;
		}

		public OobletsTime GetTimeOfAction(ActionType action, int details = -1, CollectableItem itm = null)
		{
			LoggedAction loggedAction = this.FindLoggedAction(action, details, itm, this.loggedActions);
			if (loggedAction != null)
			{
				return loggedAction.lastChange;
			}
			// Returns null when the action was never logged with this key.
			return null;
		}

		public int GetCountOfAction_SinceSleep(ActionType action, int details = -1, CollectableItem itm = null)
		{
			LoggedAction loggedAction = this.FindLoggedAction(action, details, itm, this.loggedActionsSinceSleep);
			if (loggedAction != null)
			{
				return loggedAction.number;
			}
			return 0;
		}

		private LoggedAction FindLoggedAction(ActionType type, int details = -1, CollectableItem itm = null, List<LoggedAction> fromList = null)
		{
			if (fromList == null)
			{
				return null;
			}
			for (int i = 0; i < fromList.Count; i++)
			{
				// The first exact match wins. Keys stay unique because every logger looks a record
				// up before adding a new one.
				if (fromList[i].actionType == type && fromList[i].details == details && fromList[i].item == itm)
				{
					return fromList[i];
				}
			}
			return null;
		}

		public int CountTilesPlantedWithOoblet(OobletSpecies species, OobletSpeciesData.SpeciesVariation.Rarity rarity)
		{
			int count = 0;
			List<TileObject_Farm> farm = ManagerSingleton<TileManager>.I().farm;
			if (farm == null)
			{
				return 0;
			}
			for (int i = 0; i < farm.Count; i++)
			{
				// Counts only planted ooblet bulbs whose tile rarity and whose crop's associated
				// species both match.
				if (farm[i] != null && farm[i].cropPlanted && farm[i].crop.cropTag == WorldItemManager.CropTag.oobletBulb && farm[i].rarityIfOoblet == rarity && farm[i].crop.associatedOoblet == species)
				{
					count++;
				}
			}
			return count;
		}

		public void LogForageable_CurRegion(int amount, CollectableItem itm)
		{
			// The region comes from the current scene's biome. The overall and item counters are
			// logged everywhere, but the regional counter only for the four listed biomes, so
			// other biomes add nothing to NumberOfRegionsCollectedForageablesFrom.
			Biome biome = SceneInfo.Get(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn()).biome;
			this.LogAction(ActionType.forageableCollected, amount);
			this.LogAction_SpecificItem(ActionType.forageableCollected_specific, itm, amount);
			switch (biome)
			{
			case Biome.badgetown:
				this.LogAction(ActionType.forageableCollected_badgetown, amount);
				return;
			case Biome.mamoonia:
				this.LogAction(ActionType.forageableCollected_mamoonia, amount);
				return;
			case Biome.portForward:
				this.LogAction(ActionType.forageableCollected_portForward, amount);
				return;
			case Biome.nullwhere:
				this.LogAction(ActionType.forageableCollected_nullwhere, amount);
				return;
			default:
				return;
			}
		}

		public int CountTilesPlantedWith(WorldItemManager.CropTag tag)
		{
			int count = 0;
			List<TileObject_Farm> farm = ManagerSingleton<TileManager>.I().farm;
			if (farm == null)
			{
				return 0;
			}
			for (int i = 0; i < farm.Count; i++)
			{
				if (farm[i] != null && farm[i].cropPlanted && farm[i].crop.cropTag == tag)
				{
					count++;
				}
			}
			return count;
		}

		public int CountMysteryCansInScene(SceneTag scene)
		{
			RegionLog regionLog = RegionLog.Get(scene);
			int result;
			try
			{
				int count = 0;
				if (regionLog != null && regionLog.mysteryCanGroups != null)
				{
					// Once the story finale has reached the celebration state, by enum order, the
					// region log's can groups are cleared. From then on this count is 0 and the
					// region holds no groups.
					if (EventChain_StoryFinale.GetES() >= EventChain_StoryFinale.EventState.celebration)
					{
						regionLog.mysteryCanGroups.Clear();
					}
					for (int i = 0; i < regionLog.mysteryCanGroups.Count; i++)
					{
						count += regionLog.mysteryCanGroups[i].NumPresent();
					}
				}
				result = count;
			}
			catch
			{
				result = 0;
			}
			return result;
		}

		public int NumberOfFollowBabiesAtLevel(int level)
		{
			int count = 0;
			List<PlayerOoblet> playerOoblets = ManagerSingleton<OobletManager>.I().playerOoblets;
			if (playerOoblets == null)
			{
				return 0;
			}
			// Counts every entry in playerOoblets whose level is at least the given one; levels 3,
			// 5 and 7 with level 5 give 2.
			for (int i = 0; i < playerOoblets.Count; i++)
			{
				if (playerOoblets[i].stats.level >= level)
				{
					count++;
				}
			}
			return count;
		}

		internal static void BattleMoveUsed(BattleMove_New move)
		{
			if (ManagerSingleton<Statistics>.I().battleMovesUsedToday == null)
			{
				ManagerSingleton<Statistics>.I().battleMovesUsedToday = new List<BattleMove_New>();
			}
			// Duplicates are kept, because UsedThisMoveToday counts them.
			ManagerSingleton<Statistics>.I().battleMovesUsedToday.Add(move);
		}

		internal static bool UsedThisMoveToday(BattleMove_New move, int numberOfTimes)
		{
			if (ManagerSingleton<Statistics>.I().battleMovesUsedToday == null)
			{
				return false;
			}
			int count = 0;
			for (int i = 0; i < ManagerSingleton<Statistics>.I().battleMovesUsedToday.Count; i++)
			{
				if (ManagerSingleton<Statistics>.I().battleMovesUsedToday[i] == move)
				{
					count++;
				}
			}
			// True once the move appears at least numberOfTimes times. It is never true when the
			// move appears zero times, even if numberOfTimes is 0 or less. Two uses with
			// numberOfTimes 3 give false.
			if (count == 0)
			{
				return false;
			}
			if (count < numberOfTimes)
			{
				return false;
			}
			return true;
		}

		public int CountTilesWateredWithCrop()
		{
			int count = 0;
			List<TileObject_Farm> farm = ManagerSingleton<TileManager>.I().farm;
			if (farm == null)
			{
				return 0;
			}
			for (int i = 0; i < farm.Count; i++)
			{
				if (farm[i] != null && farm[i].IsWet() && farm[i].cropPlanted)
				{
					count++;
				}
			}
			return count;
		}

		public int savedIndex { get; set; }

		public bool isSaved { get; set; }

		public bool isImportantInstance
		{
			get
			{
				return true;
			}
		}

		public void Save(NewSaveManager saveManager)
		{
			new StatsStatistics_Save().Save(saveManager, this);
		}

		public void NewDay(GameManager.DayTag todayTag)
		{
			// A snowy day adds one to the snow counter, which also runs the badge check.
			if (todayTag == GameManager.DayTag.snowy)
			{
				this.LogAction(ActionType.snowOccured, 1);
			}
		}

		public List<Stats.LoggedAction> loggedActions;

		public List<Stats.LoggedAction> loggedActionsSinceSleep;

		public List<Stats.LoggedOoblet> loggedOoblets;

		public List<BattleMove_New> battleMovesUsedToday;

		public List<CollectableItem> itemsPlayerHasCollected;

		public List<string> loggedStringActions;

		public enum StatValue
		{
			oobletsInEntourage,
			oobCoopsBuilt,
			oobletAccessoriesWorn,
			numberOfTilesTilled,
			wildlandsLevel_playerFacing,
			dayIs
		}
	}
}
