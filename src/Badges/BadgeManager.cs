/*
 * Keeps one state record per badge, held in an array indexed by the numeric value of BadgeTag and
 * grown to the number of enum names whenever it is accessed. BadgeIsAchieved polls each badge's
 * own condition and latches the achieved flag, showing an alert and starting delivery the first
 * time it is met. GetBadge then marks the badge as gotten, logs statistics and, for a range of
 * tags, unlocks a platform achievement through the service locator. A badge counts as owed when it
 * is achieved but not yet gotten. On Xbox builds, after a load finishes, every gotten badge is
 * passed through GetBadge again, one at a time, so the platform achievements match the save.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using OobSave;
using UnityEngine;
using LaundryBear.PlatformServices;
using LaundryBear;
using Stats;
using UnityEngine.SceneManagement;

namespace Badges
{
	public class BadgeManager : ManagerSingleton<BadgeManager>, SaveableClass
	{

        /// <summary>
        /// Entries stay null until GetBadgeState creates them, so code that reads the array
        /// directly has to skip nulls.
        /// </summary>
        public BadgeState[] badgeStates;

		public int badgeGreetingsUsed = 0;

		public const bool toggleSparkles = true;

        public List<string> recievedSparkleRewards;
        public List<string> recievedShopUpgrades;

		/// <summary>
		/// Set while a platform achievement lookup is in progress, and cleared in the lookup
		/// callback or when either service is missing; EarnAchievementsThatShouldHaveBeen polls it
		/// to space out unlocks.
		/// </summary>
		bool achievementAttempt;

		/// <summary>
		/// Goes through GetBadgeState, so a tag with no record yet gets a fresh state and reports
		/// false.
		/// </summary>
		public bool BadgeIsGot(BadgeTag badge)
        {
            return GetBadgeState(badge).badgeGotten;
		}

        /// <summary>
        /// Has side effects: when noBadges is off and the badge's condition is met for the first
        /// time, it fires the alert and Delivery. After that the latched flag short-circuits, and
        /// IsAchieved is never queried again.
        /// </summary>
        public bool BadgeIsAchieved(BadgeTag badge)
        {
			if (SystemToggle.Get().noBadges) return false;

            var bState = GetBadgeState(badge);

            //If already achieved, return true. Otherwise, look for it!
            if (bState.achieved)
            {
                return true;
            }
            else
            {
               var b = BadgeObject.Get(badge);
				if (b.IsAchieved())
                {

					//Alert
					UI_QueuedAlert.NewAlert_B(UI_QueuedAlert.youvEarnedNewBadge, 5, false).AddSound(AudioLibrary.Get().badgeGet);

					//Add this to achieved
					bState.achieved = true;
                    b.Delivery();
				}
			}

            //might have been updated, so revalueate!
            return bState.achieved;
		}

        /// <summary>
        /// Casts each array index back to a tag, so with five enum names the indices 0 to 4 are
        /// each passed to GetBadge with the default arguments.
        /// </summary>
        public void GetAllBadges()
        {
            this.badgeStates = HelperMonkey.ResizeArray<BadgeState>(this.badgeStates, Enum.GetNames(typeof(BadgeTag)).Length);
            for (int i = 0; i < (this.badgeStates.Length); i++)
            {
                GetBadge((BadgeTag)i);
            }
        }

		/// <summary>
		/// The quest is started only when no quest exists yet for the visitTinstle quest data, so
		/// repeated calls do not start it twice.
		/// </summary>
		public void GiveVisitTinstleQuest()
        {
			var firstQuest = ManagerSingleton<QuestManager>.I().GetQuestByData(BadgeLibrary.Get().visitTinstle.questData);

			//If never got it...
			if (!firstQuest)
			{
				ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.nobody, BadgeLibrary.Get().visitTinstle, true);
			}
		}

        /// <summary>
        /// Resizes before indexing, so any tag inside the enum range gets a non-null state, created
        /// on first use.
        /// </summary>
        BadgeState GetBadgeState(BadgeTag tag)
        {
            this.badgeStates = HelperMonkey.ResizeArray<BadgeState>(this.badgeStates, Enum.GetNames(typeof(BadgeTag)).Length);
            if (badgeStates[(int)tag] == null)
            {
                badgeStates[(int)tag] = new BadgeState();
            }
            return badgeStates[(int)tag];
        }

        public bool PlayerIsOwedBadge()
        {
            var l = BadgeLibrary.Get();
            return this.GetFirstOwedBadge() != BadgeTag.nullBadge;
        }
        /// <summary>
        /// GetFirstOwedBadge runs twice here, and each run walks the library and may mark more
        /// badges achieved, but only the first owed badge is delivered per scene load.
        /// </summary>
        public void SceneWasLoaded(SceneTag s)
        {
            //Get a badgetag if we're owed one
            if (PlayerIsOwedBadge())
            {
                //Travel to it!
                var badgeObject = BadgeObject.Get(GetFirstOwedBadge());
                badgeObject.Delivery();
            }
        }

        //Get the next badge in badgelib that we've achieved but havent gotten
        public BadgeTag GetFirstOwedBadge()
        {
            BadgeLibrary l = BadgeLibrary.Get();
            // Works in library order and evaluates BadgeIsAchieved first, so every badge before
            // the match gets re-checked. Because of short-circuiting, only achieved badges are
            // tested for gotten. It returns nullBadge when nothing is owed.
            for (int i = 0; i < l.Badges().Length; i++)
            {
                var testBadgeTag = l.Badges()[i];
                //Ugly: forces a check to see if the badge should be achieved
                if (BadgeIsAchieved(testBadgeTag) && !BadgeIsGot(testBadgeTag))
                {
                    return l.Badges()[i];
                }
            }
            return BadgeTag.nullBadge;
        }

		/// <summary>
		/// Counts only library badges whose gotten flag is set; badges that are achieved but not
		/// yet gotten are not counted.
		/// </summary>
		internal int NumberOfBadgesEarned()
		{
			BadgeLibrary l = BadgeLibrary.Get();
			int earnedBadgeCount = 0;
			for (int i = 0; i < l.Badges().Length; i++)
			{
				var testBadgeTag = l.Badges()[i];
				if (BadgeIsGot(testBadgeTag))
				{
					earnedBadgeCount++;
				}
			}

			return earnedBadgeCount;
		}

		/// <summary>
		/// Without repeatEarn, a badge that is already gotten returns early, so statistics are
		/// logged once per badge. With repeatEarn, the guard and the logging are skipped, but the
		/// flag is still set and the achievement is still attempted. Unlocks happen only for tags
		/// whose value lies from helpingI to exploringIII inclusive.
		/// </summary>
		public void GetBadge(BadgeTag badge, bool repeatEarn = false, bool getAchievement = true)
        {
			if (!repeatEarn && BadgeIsGot(badge))
			{
				return;
			}

			GetBadgeState(badge).badgeGotten = true;

			// logActions!
			if (!repeatEarn)
            {
				ManagerSingleton<Statistics>.I().LogAction_SpecificDetails(ActionType.earnedBadge, (int)badge, 1);
				ManagerSingleton<Statistics>.I().LogAction(ActionType.earnedAnyBadge);
			}

			if (getAchievement && badge >= BadgeTag.helpingI && badge <= BadgeTag.exploringIII)
			{
				UnlockPlatformAchievement(badge);
			}
        }

		/// <summary>
		/// The flag is cleared as soon as the lookup callback runs, whatever its result, before
		/// SetProgress reports back.
		/// </summary>
		public void UnlockPlatformAchievement(BadgeTag badge)
		{
			achievementAttempt = true;

			IAchievementService achievementService;
			if (ServiceLocator.TryGetService(out achievementService))
			{
				ServiceManager serviceManager;
				if (ServiceLocator.TryGetService(out serviceManager))
				{
					IUser currentUser = serviceManager.GetCurrentUser();

					achievementService.GetAchievement(currentUser, GetPlatformAchievementID(badge), (AchievementResult result, IAchievement achievement) =>
					{
						achievementAttempt = false;
						if (result == AchievementResult.Success)
						{
							achievement.SetProgress(100, (AchievementResult a) =>
							{
								Debug.Log("Achievement unlock result: " + a);
							});
						}
					});
				}
				else
					achievementAttempt = false;
			}
			else
				achievementAttempt = false;
		}

		public void TestResetAchievements(BadgeTag badge)
		{
			IAchievementService achievementService;
			ServiceManager serviceManager;
			if (ServiceLocator.TryGetService(out achievementService) && ServiceLocator.TryGetService(out serviceManager))
			{
				IUser currentUser = serviceManager.GetCurrentUser();

				achievementService.ResetAllAchievements();
			}
		}

		/// <summary>
		/// Defers the check until the save system reports the load as fully complete.
		/// </summary>
		internal void OnLoad()
		{
			OobSave.NewSaveManager.OnGameLoadFullyComplete(PostLoad);
		}

		public void PostLoad()
		{
			CorrectifyAchievements(true);
		}

		public void CorrectifyAchievements(bool wait)
		{
			if (BuildProperties.xbox)
			{
				StartCoroutine(EarnAchievementsThatShouldHaveBeen(wait));
			}
		}

		/// <summary>
		/// When wait is set, each re-earn waits until the pending lookup clears and then another
		/// half second of real time, which timeScale does not affect, before moving to the next
		/// badge.
		/// </summary>
		public IEnumerator EarnAchievementsThatShouldHaveBeen(bool wait)
		{
			//Oops! All Achievements
			for (int i = 0; i < badgeStates.Length; i++)
			{
				//Ignore null badges
				if (badgeStates[i] != null)
				{
					//Ignore ones we haven't actually got
					if (badgeStates[i].badgeGotten)
					{
						GetBadge((BadgeTag)i, true);

						if (wait)
						{
							while (achievementAttempt)
							{
								yield return null;
							}

							yield return new WaitForSecondsRealtime(0.5f);
						}
					}
				}
			}
		}

		/// <summary>
		/// The platform ID is the enum member's name; tags before helpingI get no name.
		/// </summary>
		string GetPlatformAchievementID(BadgeTag badgeTag)
		{
			if (badgeTag < BadgeTag.helpingI)
			{
				return "";
			}
			return badgeTag.ToString();
		}

        /// <summary>
        /// Skipped while the game is loading. Otherwise every library badge is evaluated, so each
        /// newly met badge raises its alert and delivery here.
        /// </summary>
        public void CheckAnyBadgeIsAchieved()
        {
            if (MetaManager.I().gameLoading)
            {
                return;
            }
            
            for (int i = 0; i < BadgeLibrary.Get().Badges().Length; i++)
            {
                BadgeIsAchieved(BadgeLibrary.Get().Badges()[i]);
            }

		}
		/// <summary>
		/// Wraps the tag as a badge-type Reward whose quantity carries the tag's numeric value,
		/// then waits for the overload to finish.
		/// </summary>
		public IEnumerator EarnBadge_Routine(BadgeTag badgeTag)
		{
			GetBadge(badgeTag);
			BadgeObject badge = BadgeObject.Get(badgeTag);

			//Construct a fake reward
			Reward realBadge = new Reward() { rewardType = Reward.RewardType.badge, quantity = (int)badgeTag };

			yield return StartCoroutine(EarnBadge_Routine(badge, realBadge));
		}

		/// <summary>
		/// The badge reward is listed first, followed by the badge's own rewards. The routine
		/// yields every frame until the popup reports it is closed or closing.
		/// </summary>
		public IEnumerator EarnBadge_Routine(BadgeObject badge, Reward badgeAsReward)
		{

			//Build the rewards
			List<Reward> rewardsToAdd = new List<Reward>();
			rewardsToAdd.Add(badgeAsReward);
			for (int i = 0; i < badge.Reward.Length; i++)
			{
				rewardsToAdd.Add(badge.Reward[i]);
			}

			var popup = ManagerSingleton<UIManager>.I().GetPanel<UI_JunkGet_Simple>();
			popup.Go(rewardsToAdd.ToArray(), NPCName.nobody);
			while (!UI_JunkGet_Simple.ClosedOrClosing())
			{
				yield return null;
			}
		}

		public int savedIndex { get; set; }

		public bool isSaved { get; set; } = false;

		public bool isImportantInstance => true;

		/// <summary>
		/// Delegates serialization to BadgesBadgeManager_Save, which receives this instance.
		/// </summary>
		public void Save(NewSaveManager saveManager)
		{
			new BadgesBadgeManager_Save().Save(saveManager, this);
		}
	}

}
