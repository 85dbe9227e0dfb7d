/*
 * Holds the wildlands rewards, point targets per level, challenge text and area unlock levels,
 * reached through QuestLibrary.
 */
using Badges;
using System;
using TownProjects;
using UnityEngine;

public class WildlandsSystemLibrary : ScriptableObject {
	public Reward[] rewards;
	public int[] pointsPerLevel;
	public string[] challengeHeaders;
	public string[] challengeDetails;
	public Reward fallbackReward;
	public GameObject wildlandsSign;
	[Header("Unlock Levels")]
	public int spicyAreaUnlockLevel = 2;
	public int fishingAreaUnlockLevel = 6;
	public int nurnyAreaUnlockLevel = 10;
	public Reward[] customRewards;
	public static WildlandsSystemLibrary Get() {
		return QuestLibrary.Get().wildlandsSystemLibrary;
	}

	public TextObject[] challengeHeaders_obj {
		get {
			// Builds new TextObjects on every read, addressed as "UI_Wildlands/challengeHeaders_"
			// plus the enum name at the same index, so the text order must follow the enum order.
			return TextObject.CreateArray("UI_Wildlands/challengeHeaders", challengeHeaders, Enum.GetNames(typeof(WildlandsChallenge.WildlandsChallengeType))).array;
		}
	}

	public TextObject[] challengeDetails_obj {
		get {
			return TextObject.CreateArray("UI_Wildlands/challengeDetails", challengeDetails, Enum.GetNames(typeof(WildlandsChallenge.WildlandsChallengeType))).array;
		}
	}

	internal int PointsTarget(int level) {
		// Levels past the table reuse the last target: with 5 entries, level 7 returns
		// pointsPerLevel[4].
		if(level < pointsPerLevel.Length) {
			return pointsPerLevel[level];
		}
		return pointsPerLevel[pointsPerLevel.Length - 1];
	}

	internal bool RewardShouldHaveBeenEarned(int rewardIndex, int wildlandsLevel) {
		// A reward counts as earned when its index is at most level + 1, e.g. level 2 covers
		// indices 0 to 3.
		if(wildlandsLevel + 1 >= rewardIndex) {
			return true;
		}
		return false;
	}
}
