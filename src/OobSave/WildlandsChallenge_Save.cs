/*
 * Converts a wildlands challenge to a plain record and back: challenge type and ooblet species as
 * enum ints, amounts, day limit, level and seed as numbers, flags, completed indexes, a spawn spot
 * name and a custom reward. Only the reward is another saved object; Save stores it as a number
 * from sm.GetSaved, and Load resolves it through listOfReward.
 */
using UnityEngine;

namespace OobSave
{
	[System.Serializable]
	public class WildlandsChallenge_Save : SaveyDavey
	{
		public int            wildlandsChallengeType;
		public int            ooblet;
		public int            startingAmount;
		public int            targetAmount;
		public bool           seen;
		public bool fallbackChallenge;
		public int            endsOnDay;
		public int            levelOoblet;
		public bool           done;
		/// <summary>
		/// Copied unchanged, so a reloaded challenge gets the same seed value back.
		/// </summary>
		public int            questSeed;
		/// <summary>
		/// Shared by reference with the challenge in both directions rather than copied.
		/// </summary>
		public int[]   completedIndexes;
		public int     customReward;
		public string findOobSpawnSpot;

		public override void Save(NewSaveManager sm, SaveableClass source)
		{
			if (source.isSaved) return;

			WildlandsChallenge sc = source as WildlandsChallenge;
			this.wildlandsChallengeType = (int)sc.wildlandsChallengeType;
			this.ooblet                 = (int)sc.ooblet;
			this.startingAmount         = sc.startingAmount;
			this.targetAmount           = sc.targetAmount;
			this.seen                   = sc.seen;
			this.fallbackChallenge      = sc.fallbackChallenge;
			this.endsOnDay              = sc.endsOnDay;
			this.levelOoblet            = sc.levelOoblet;
			this.done                   = sc.done;
			this.questSeed              = sc.questSeed;
			this.completedIndexes       = sc.completedIndexes;
			this.customReward = sm.GetSaved(sc.customReward);
			this.findOobSpawnSpot = sc.findOobSpawnSpot;
 
			sc.savedIndex =
			sm.SaveThis<WildlandsChallenge_Save>(SD().listOfWildlandsChallenge, this);
			sm.LogSavedFile(source);
		}
		public override void Load(SaveableClass d = null)
		{
			if (isLoaded) return;

			WildlandsChallenge sc = d as WildlandsChallenge;
				// A new WildlandsChallenge is filled when no target is given.
				if (sc == null) sc = new WildlandsChallenge();
			// Casting back from int does not check that the value names a challenge type or
			// species.
			sc.wildlandsChallengeType   = (WildlandsChallenge.WildlandsChallengeType)this.wildlandsChallengeType;
			sc.ooblet                   = (OobletSpecies)this.ooblet;
			sc.startingAmount           = this.startingAmount;
			sc.targetAmount             = this.targetAmount;
			sc.seen                     = this.seen;
			sc.fallbackChallenge        = this.fallbackChallenge;
			sc.endsOnDay                = this.endsOnDay;
			sc.levelOoblet              = this.levelOoblet;
			sc.done                     = this.done;
			sc.questSeed                = this.questSeed;
			sc.completedIndexes         = this.completedIndexes;
			sc.customReward = SM().GetLoadedObject<Reward, Reward_Save>(this.customReward, SD().listOfReward);
			sc.findOobSpawnSpot = this.findOobSpawnSpot;

			this.loaded = sc;
			this.isLoaded = true;
		}
	}
}
