/*
 * Defines one badge as a design-time asset and computes its progress live. ValAchieved reads the
 * statistic counter or world flag that matches the badge's tag, Target gives the goal, and
 * IsAchieved compares the two. ProgressString formats that pair into the localized progress text.
 * Delivery queues a coroutine on the GameManager that waits for a calm moment and then spawns a
 * delivery ooblet beside the player carrying this badge's tag. The pending coroutine field and the
 * static DeliveryOoblet.instance both block a second delivery from being queued.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TownProjects;
using UnityEngine;
using static Stats.Statistics;

namespace Badges {
    // Used to define badge data at design time.
    public class BadgeObject : ScriptableObject
    {
        public BadgeTag tag;
        public Sprite graphic;
        public Sprite missing_graphic;
        public Sprite solid_graphic;
        public string badgeName;
        /// <summary>
        /// The localization key is built from the tag name, and badgeName is passed as the text to
        /// use with it.
        /// </summary>
        public string badgeName_obj{get{
            return TextObject.Create("badges/badgeName_"+tag.ToString(),badgeName,"").ToString();
        }}
        public string progressString;
        public string progressString_obj{get{
            return TextObject.Create("badges/"+tag.ToString(),progressString,"").ToString();
        }}
        public int amount;
        public Reward[] sparklesReward;
        /// <summary>
        /// Never returns null: an unset sparklesReward yields an empty array, so callers can
        /// iterate it directly.
        /// </summary>
        public Reward[] Reward {
			get {
                if(sparklesReward!=null)
                {
                    return sparklesReward;
                }
                else
                {
                    return new Reward[0];
                }
			}
		}
        public static BadgeObject Get(BadgeTag tag)
        {
            return BadgeLibrary.Get().GetBadge(tag);
        }
        public string ProgressString(bool showFraction=true)
        {
            string trig=trigger_todo.Contains("looks done")?"":trigger_todo;
            string rew=reward_todo==null||reward_todo.Contains("looks done")?"":reward_todo;
            string strValAchieved=showFraction?NumberLibrary.FractionStr(ValAchieved(),Target()):Target().ToString();
            if(trig=="" && rew=="")
            {
                return progressString_obj.Replace("[n]",strValAchieved);
            }
            else
            {
                return progressString_obj.Replace("[n]",strValAchieved)+"\n<color=red>"+trig+"\n"+rew+"</color>";
            }
        }
        /// <summary>
        /// oobletObtainer's goal is the number of entries in biome_badgetown. homeImprover's goal
        /// is 1, matching the 0-or-1 value ValAchieved gives it. All other tags use the authored
        /// amount.
        /// </summary>
        public int Target() {
			switch (tag) {
                    case BadgeTag.oobletObtainer:
                    return OobletLibrary.Get().biome_badgetown.Length;
                    case BadgeTag.homeImprover://terrible terrible hack, it is true
                    return 1;
                    default:
                    return amount;
			}
		}
        /// <summary>
        /// When the starting scenario ignores badges, every badge reports 0. Several tags share one
        /// counter and differ only in their Target, so tiers of the same activity read the same
        /// statistic.
        /// </summary>
        public int ValAchieved() {
            if(StartingScenario.Get().ignoreBadges)
            {
                return 0;
            }
			switch (tag) {
				case BadgeTag.harvest:
				case BadgeTag.cropCollector:
				case BadgeTag.farmingII:
					return ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.harvestCrop);
				case BadgeTag.earner:
				case BadgeTag.gummyGatherer:
					return ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.moneyEarned);
				case BadgeTag.oobletHerder:
				case BadgeTag.oobletObtainer:
					return ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.raiseOoblet);
				case BadgeTag.yipYap:
					return ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.npcMet);
				case BadgeTag.sticker:
				case BadgeTag.friendFarmer:
				case BadgeTag.friendshipII:
				case BadgeTag.friendshipIII:
					return ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.friendStickerGot);
				case BadgeTag.vendingMachineMerchant:
				case BadgeTag.farmingIII:
					return ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.plennysOrderComplete);
				case BadgeTag.pruneProdigy:
					return ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.tileWeeded);
				case BadgeTag.foragingFanatic:
				case BadgeTag.collectingA:
				case BadgeTag.collectingI:
					return ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.forageableCollected);
				case BadgeTag.gleamyGroupie:
					return ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.raiseOoblet_gleamy);
				case BadgeTag.savorySmith:
				case BadgeTag.craftingI:
					return ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.craftItem_edible);
				case BadgeTag.craftingII:
				case BadgeTag.craftingIII:
					return ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.sellCraftedItem);
				case BadgeTag.fashionFiend:
					return ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.collectedClothing);
				case BadgeTag.homeImprover:
					// Reports 1 once the player house's buildingSize is at least 1, otherwise 0.
					if(ManagerSingleton<WorldItemManager>.I().playerHouse.buildingSize<1) {
                        return 0;
                    }
                    else
                    {
                        return 1;
                    }
				case BadgeTag.accessoryAccumulator:
					return ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.collectedAccessory);
				case BadgeTag.choreographyChampion:
				case BadgeTag.dancingA:
				case BadgeTag.dancingI:
				case BadgeTag.dancingII:
					return ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.winBattle);
				case BadgeTag.farmingA:
				case BadgeTag.farmingI:
					return ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.plantedSeed_all);
				case BadgeTag.oobletingA:
				case BadgeTag.oobletingI:
				case BadgeTag.oobletingII:
				case BadgeTag.oobletingIII:
					return ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.scanOoblet);
				case BadgeTag.friendshipA:
				case BadgeTag.friendshipI:
					return ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.friendshipPointsEarned);
				case BadgeTag.exploring1:
					return ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.badgetownBuildingEntered);
				case BadgeTag.collectingII:
					return ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.fish);
				case BadgeTag.collectingIII:
					return ManagerSingleton<Stats.Statistics>.I().NumberOfRegionsCollectedForageablesFrom();
				case BadgeTag.dancingIII:
					return ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.wonTournament);
				case BadgeTag.helpingI :
				case BadgeTag.helpingII :
				case BadgeTag.helpingIII :
					int helpingQuestsCompleted = ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.tinstleTaskCompleted);
					if(TownProject.Get(TownProjectTag.openTownHall).IsDone()) {
						helpingQuestsCompleted--;	//subtract by one to account for the town hall side quest, which doesn't count for the badge for whatever reason
					}
					// Only the value -1 is clamped. Example: with 0 tasks counted and the
					// town-hall project done, the count drops to -1 and 0 is returned; with 3
					// tasks counted it returns 2.
					return helpingQuestsCompleted == -1 ? 0 : helpingQuestsCompleted;
				case BadgeTag.exploringI:
					return ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.discovery);
				case BadgeTag.exploringII:
					// These exploring badges are met (value 1) when the flag at the given index of
					// scenesWeveBeenIn is set.
					return ManagerSingleton<WorldManager>.I().scenesWeveBeenIn[7]?1:0;
				case BadgeTag.exploringIII:
					return ManagerSingleton<WorldManager>.I().scenesWeveBeenIn[15]?1:0;
				case BadgeTag.exploringIV:
					return ManagerSingleton<WorldManager>.I().scenesWeveBeenIn[40]?1:0;
				case BadgeTag.exploringV:
					return ManagerSingleton<WorldManager>.I().scenesWeveBeenIn[46]?1:0;
				case BadgeTag.exploringVI:
					return ManagerSingleton<WorldManager>.I().scenesWeveBeenIn[38]?1:0;
                    default:
                    return 0;
			}
		}
        /// <summary>
        /// Returns true if any reward is a customUnlock. An unset reward list yields false because
        /// Reward returns an empty array.
        /// </summary>
        public bool ContainsCustomReward()
        {
            foreach (var item in Reward)
            {
                // The property named Reward hides the Reward type inside this class, so the enum
                // is reached through global::.
                if(item.rewardType== global::Reward.RewardType.customUnlock)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Collects the customUnlock rewards in their original order; the result is empty when
        /// there are none.
        /// </summary>
        public Reward[] CustomRewardsOnly()
        {
            List<Reward> l=new List<Reward>();
            foreach (var item in Reward) {
                if (item.rewardType== global::Reward.RewardType.customUnlock) {
                    l.Add(item);
                }
            }
            return l.ToArray();
        }

        public string trigger_todo;
        public string reward_todo;

        /// <summary>
        /// Starts a delivery only when no delivery ooblet exists, none is already queued by this
        /// badge asset, and the badge is not helpingII while the current scene is the player farm.
        /// Otherwise it returns, and nothing here retries later.
        /// </summary>
        public void Delivery()
        {
            bool ok = true;

            if(DeliveryOoblet.instance != null) {
                ok = false;
                return;
            }

            if(mIEQueueDelivery!=null) {
                ok = false;
            }

            if(tag==BadgeTag.helpingII && ServiceSingleton<GameManager>.I().WhatSceneAreWeIn()==SceneTag.playerFarm) {
                ok = false;
            }

            if(!ok) {
                return;
            }

            mIEQueueDelivery = QueueDeliveryOoblet(tag);

            // A ScriptableObject cannot run coroutines itself, so the coroutine runs on the
            // GameManager. The stored enumerator is what the guard above checks.
            ServiceSingleton<GameManager>.I().StartCoroutine(mIEQueueDelivery);
        }

        const float DELIVERY_DELAY_IN_SECONDS = 3f;
        /// <summary>
        /// One WaitForEndOfFrame instance is reused for every yield of the waiting loop.
        /// </summary>
        private WaitForEndOfFrame mWait = new WaitForEndOfFrame();
        
        private IEnumerator mIEQueueDelivery;
        private float mDeliveryStartTime;

        public const float SECONDARY_DELAY = 2f;

        private IEnumerator QueueDeliveryOoblet(BadgeTag tag) {
            mDeliveryStartTime = Time.unscaledTime;
            // Waits frame by frame until at least DELIVERY_DELAY_IN_SECONDS of unscaled time has
            // passed since queueing and InAppropriateTime reports false. Unscaled time keeps the
            // countdown running when timeScale is zero. Example: queued at t=10 with the game in
            // its normal state and no recent state change or modal, the earliest spawn is the
            // first frame at or after t=13.
            while(InAppropriateTime(DELIVERY_DELAY_IN_SECONDS) || Time.unscaledTime - mDeliveryStartTime < DELIVERY_DELAY_IN_SECONDS) {
                yield return mWait;
            }

            SpawnDeliveryOoblet(tag);

            // Clearing the field after spawning lets a later Delivery call queue again.
            mIEQueueDelivery = null;
        }

        /// <summary>
        /// True while the game is not in its normal state, or when the last state change or modal
        /// opening happened less than buffer seconds ago.
        /// </summary>
        public static bool InAppropriateTime(float buffer) {
            return !ServiceSingleton<GameManager>.I().InNormalState() ||
            ServiceSingleton<GameManager>.I().GetTimeSinceLastStateChange() < buffer ||
            ServiceSingleton<GameManager>.I().GetTimeSinceModalOpen() < buffer;
        }

        private void SpawnDeliveryOoblet(BadgeTag tag) {
            OobletStats lOobletStats = OobletLibrary.Get().deliveryOoblet.GetStats();

            // Spawns the ooblet one unit along world x from the player and converts it into a
            // DeliveryOoblet. Storing it in the static instance makes Delivery refuse new requests
            // while it exists.
            DeliveryOoblet instance = lOobletStats.oobletType.SpawnOoblet(lOobletStats,Player.instance.transform.position + Vector3.right,Quaternion.identity).GetComponent<OobletController>().BecomeOobletOfType<DeliveryOoblet>();
            DeliveryOoblet.instance = instance;
            instance.badgeToGive = tag;
        }


        /// <summary>
        /// True when the live value reaches or exceeds the target. With ignoreBadges set, only a
        /// target of 0 or less can be met.
        /// </summary>
        public bool IsAchieved()
        {
            return ValAchieved()>=Target();
        }

    }
}
