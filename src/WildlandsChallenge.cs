/*
 * Keeps one saveable wildlands challenge in QuestManager.wildlandsC. BeginNew picks a weighted
 * random type from what the player has reached, and Init sets its goal, a three-sleep deadline
 * and, at high wildlands level, a custom reward. AmountDone recomputes progress on demand, mostly
 * by counting ooblets deposited in the wildlands through filter delegates, and compares it with
 * targetAmount. BeDone pays out either the custom reward or 25 wildlands points with level-ups.
 * NewDay expires overdue challenges and then ensures a new one exists, while Header and Details
 * fill placeholders in text looked up by type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class WildlandsChallenge : SaveableClass
{
    /// <summary>
    /// Header and Details use the integer value of each entry as an index into their text arrays,
    /// so the order here must match those arrays.
    /// </summary>
    public enum WildlandsChallengeType
    {
        none,
        specificOoblet,
        gleamyOoblet,
        unusualOoblet,
        levelOoblet,
        badgetownOoblet,
        nullwhereOoblet,
        mamooniaOoblet,
        findOoblet,
        waterPlants,
        pickupCans,
        giveSeed,
        portForwardOoblet,
        pantsabearHillsOoblet,
        tippytopOoblet,
    }

    public WildlandsChallengeType wildlandsChallengeType;
    public OobletSpecies ooblet;
    /// <summary>
    /// Matching deposit count when the challenge began; for most ooblet types the target is this
    /// plus one, so one new deposit completes it.
    /// </summary>
    public int startingAmount;
    public int targetAmount;
    public bool seen;
    /// <summary>
    /// Set when the wildlands level is 9 or more at creation; BeDone then grants customReward
    /// instead of points.
    /// </summary>
    public bool fallbackChallenge;
    /// <summary>
    /// NewDay expires the challenge once overnightSleepCounter reaches this value; Init sets it
    /// three sleeps ahead, e.g. counter 10 gives 13.
    /// </summary>
    public int endsOnDay;
    public int levelOoblet;

    public bool done;
    public Reward customReward;
    /// <summary>
    /// Random value from 0 to 9999, chosen in Init.
    /// </summary>
    public int questSeed;

    /// <summary>
    /// Spot name returned for a findOoblet challenge; on expiry NewDay broadcasts "remove_"
    /// followed by this name.
    /// </summary>
    public string findOobSpawnSpot;

    /// <summary>
    /// Its length is the progress of a waterPlants challenge; BeDone resets it to empty.
    /// </summary>
    public int[] completedIndexes = new int[0];

    /// <summary>
    /// Points granted per non-fallback challenge, and also the multiple that points are rounded up
    /// to before granting.
    /// </summary>
    public const int wildlandsChallengePoints = 25;

    /// <summary>
    /// Returns the current challenge. When there is no live challenge (null, type none, or done),
    /// it creates one only if createIfMissing is set, and otherwise returns null. If BeginNew
    /// throws, the error is logged and the slot is cleared, so the call returns null.
    /// </summary>
    internal static WildlandsChallenge Get(bool createIfMissing)
    {
        if (NoChallenge())
        {
            if (createIfMissing)
			{
                try
                {
                    BeginNew();
                }
                catch (Exception e)
                {
                    Debug.LogError("Something went wrong with creating a new wildlands challenge");
                    Debug.LogError(e);
                    // Init stores the instance in wildlandsC before filling its fields, so an
                    // exception partway through would otherwise leave a half-built challenge in
                    // place.
                    ManagerSingleton<QuestManager>.I().wildlandsC = null;
                }
			}
            else{
                return null;
			}
        }
        return ManagerSingleton<QuestManager>.I().wildlandsC;
    }

    public string Header()
    {
        // The type's integer value indexes the header array, and the entry is cast to string.
        string s = (string)WildlandsSystemLibrary.Get().challengeHeaders_obj[(int)wildlandsChallengeType];
        return Replace(s);
    }

    /// <summary>
    /// Fills placeholders: [n] with targetAmount, [oobs] and [oob] only when a species is set,
    /// [lostOob] and [nickname] only while an ooblet is hiding, and [lvl]. A placeholder without
    /// its data stays in the text.
    /// </summary>
    public string Replace(string src)
    {
        string s = src;

        s = s.Replace("[n]", targetAmount.ToString());

        if(ooblet != OobletSpecies.none)
        {
            string oobName = OobletSpeciesData.Get(ooblet).visualName_obj;
            // The plural just appends "s", and a target of exactly 1 uses the singular; a target
            // of 3 gives the name plus "s".
            string oobNamePluralized = oobName + "s";
            
            s = s.Replace("[oobs]", targetAmount == 1 ? oobName : oobNamePluralized);
            s = s.Replace("[oob]", oobName);
        }

        OobletStats lostOob = ManagerSingleton<OobletManager>.I().hidingWildlandsOoblet;
        if (lostOob != null)
        {
            s = s.Replace("[lostOob]", lostOob.oobletType.visualName);
            // The quoted nickname, with a leading space, is shown only when it differs from the
            // species name ignoring case; otherwise the placeholder is removed.
            if (lostOob.oobletType.visualName.ToLower() != lostOob.NickName.ToLower())
            {
                s = s.Replace("[nickname]", " \"" + lostOob.NickName + "\"");
            }
            else
            {
                s = s.Replace("[nickname]", "");
            }
        }
        
        s = s.Replace("[lvl]", levelOoblet.ToString());

        // Rich-text colour names are swapped for specific hex colours.
        s = s.Replace("color=red", "color=#FF7B7E");
        s = s.Replace("color=green", "color=#539A4D");

        return s;
    }

    public string Details()
    {
        string s = (string)WildlandsSystemLibrary.Get().challengeDetails_obj[(int)wildlandsChallengeType];
        return Replace(s);
    }

    /// <summary>
    /// Progress for ooblet types is the total matching deposits, compared with a target fixed at
    /// creation. Find, cans and seed give 0 or 1, and waterPlants gives the length of
    /// completedIndexes.
    /// </summary>
    public int AmountDone()
    {
        switch (wildlandsChallengeType)
        {
            case WildlandsChallengeType.specificOoblet:

                return DepositedCount_Species(ooblet);

            case WildlandsChallengeType.gleamyOoblet:

                return CountDep(GleamyMatch);

            case WildlandsChallengeType.unusualOoblet:

                return CountDep(UnusualMatch);

            case WildlandsChallengeType.mamooniaOoblet:

                return CountDep(MamooniaMatch);

            case WildlandsChallengeType.nullwhereOoblet:
                return CountDep(NullwhereMatch);

            case WildlandsChallengeType.portForwardOoblet:
                return CountDep(PortForwardMatch);

            case WildlandsChallengeType.pantsabearHillsOoblet:
                return CountDep(PantsabearHillMatch);

            case WildlandsChallengeType.tippytopOoblet:
                return CountDep(TippytopMatch);
            
            case WildlandsChallengeType.levelOoblet:
                return CountDep(LevelMatch);

            case WildlandsChallengeType.findOoblet:

                // Done once a guest ooblet owned by "wildlands" is present.
                if (!ManagerSingleton<OobletManager>.I().guestOobOwners.Contains("wildlands"))
                    return 0;
                else return 1;


            case WildlandsChallengeType.waterPlants:
                if (completedIndexes == null) return 0;
                return completedIndexes.Length;

            case WildlandsChallengeType.pickupCans:

                // Done when no mystery cans remain in badgetownWilds.
                if(ManagerSingleton<Stats.Statistics>.I().CountMysteryCansInScene(SceneTag.badgetownWilds) == 0){ return 1; }
                else{ return 0; }

            case WildlandsChallengeType.giveSeed:
                return HasRequestedSeed();
        }

        // Types without a case fall through to no progress.
        return 0;
    }

    /// <summary>
    /// Returns 1 only when the wildlands box cell holds a SeedItem whose associated ooblet is the
    /// goal species; a null or empty cell gives 0.
    /// </summary>
    public int HasRequestedSeed()
    {
        InventoryCell box = ManagerSingleton<QuestManager>.I().wildlandsBoxCell;
        if(box == null || box.IsEmpty()){ return 0; }

        if(box.template is SeedItem s && s.associatedOoblet == ooblet)
        {
            return 1;
        }
        return 0;
    }

    public bool ReadyToBeDone()
    {
        // A specificOoblet challenge begun with 2 deposited has target 3, so it is ready once a
        // third is deposited.
        return AmountDone() >= targetAmount;
    }

    public void BeDone()
    {
        // Does nothing unless ready. The type-specific cleanup below runs for fallback challenges
        // too.
        if (!ReadyToBeDone())
            return;

        switch (wildlandsChallengeType)
		{
            case WildlandsChallengeType.findOoblet:

                ManagerSingleton<OobletManager>.I().hidingWildlandsOoblet = null;
                break;

            case WildlandsChallengeType.giveSeed:
                ManagerSingleton<QuestManager>.I().wildlandsBoxCell.FullyDeplete();
                break;
		}

        if (fallbackChallenge)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_JunkGet_Simple>().Go(new Reward[] { customReward }, NPCName.nobody, false, true);
            done = true;
            return;
        }

        // Rounds points up to the next multiple of 25 before adding 25 more: 37 points leaves a
        // remainder of 12, so 13 are added to reach 50, and the loop then heads for 75.
        int startingProgress = ManagerSingleton<WorldManager>.I().wildlandsPoints % wildlandsChallengePoints;
		if (startingProgress != 0)
		{
            ManagerSingleton<WorldManager>.I().wildlandsPoints += (wildlandsChallengePoints - startingProgress);
		}

        // Points are added one at a time, and each step checks the target for the current level. A
        // level-up resets points to 0, and the remaining steps count toward the next level, so one
        // call can raise the level more than once.
        for(int c = 0; c < wildlandsChallengePoints; c ++)
        {
            ManagerSingleton<WorldManager>.I().wildlandsPoints += 1;

            int lvlStart = ManagerSingleton<WorldManager>.I().wildlandsLevel;
            int pointsTarget = WildlandsSystemLibrary.Get().PointsTarget(lvlStart);

            if (ManagerSingleton<WorldManager>.I().wildlandsPoints >= pointsTarget)
            {
                ManagerSingleton<WorldManager>.I().wildlandsPoints = 0;
                ManagerSingleton<WorldManager>.I().wildlandsLevel += 1;

                levelUpHappened = true;

                ManagerSingleton<WorldManager>.I().TownProjectsRefresh();
            }
        }

        completedIndexes = new int[] { };

        done = true;
    }

    /// <summary>
    /// Registers this instance as the current challenge first and sets the deadline. It then fills
    /// type-specific goals, mostly by setting the target to the current matching deposit count plus
    /// one.
    /// </summary>
    public void Init(WildlandsChallengeType type, bool _fallbackChallenge)
    {
        wildlandsChallengeType = type;
        ManagerSingleton<QuestManager>.I().wildlandsC = this;

        endsOnDay = ServiceSingleton<GameManager>.I().overnightSleepCounter + 3;
        questSeed = UnityEngine.Random.Range(0, 10000);

        switch (type)
        {
            case WildlandsChallengeType.specificOoblet:
                ooblet = GoalOoblet();

                startingAmount = DepositedCount_Species(ooblet);
                targetAmount = startingAmount + 1;
                break;
            case WildlandsChallengeType.gleamyOoblet:
                ooblet = OobletSpecies.none;

                startingAmount = CountDep(GleamyMatch);
                targetAmount = startingAmount + 1;
                break;
            case WildlandsChallengeType.unusualOoblet:
                ooblet = OobletSpecies.none;

                startingAmount = CountDep(UnusualMatch);
                targetAmount = startingAmount + 1;
                break;
            case WildlandsChallengeType.levelOoblet:
                ooblet = OobletSpecies.none;

                // Integer Random.Range excludes the upper bound, so this picks 0, 1 or 2, giving a
                // required level of 2, 3 or 5.
                switch(UnityEngine.Random.Range(0, 3))
				{
                    case 0:

                        levelOoblet = 2;
                        break;

                    case 1:

                        levelOoblet = 3;
                        break;

                    case 2:

                        levelOoblet = 5;
                        break;
				}

                startingAmount = CountDep(LevelMatch);
                targetAmount = startingAmount + 1;
                break;

            case WildlandsChallengeType.badgetownOoblet:
                ooblet = OobletSpecies.none;

                startingAmount = CountDep(BadgetownMatch);
                targetAmount = startingAmount + 1;
                break;
            case WildlandsChallengeType.mamooniaOoblet:
                ooblet = OobletSpecies.none;

                startingAmount = CountDep(MamooniaMatch);
                targetAmount = startingAmount + 1;
                break;
            case WildlandsChallengeType.nullwhereOoblet:
                ooblet = OobletSpecies.none;

                startingAmount = CountDep(NullwhereMatch);
                targetAmount = startingAmount + 1;
                break;
            case WildlandsChallengeType.portForwardOoblet:
                ooblet = OobletSpecies.none;

                startingAmount = CountDep(PortForwardMatch);
                targetAmount = startingAmount + 1;
                break;
            case WildlandsChallengeType.pantsabearHillsOoblet:
                ooblet = OobletSpecies.none;

                startingAmount = CountDep(PantsabearHillMatch);
                targetAmount = startingAmount + 1;
                break;
            case WildlandsChallengeType.tippytopOoblet:
                ooblet = OobletSpecies.none;

                startingAmount = CountDep(TippytopMatch);
                targetAmount = startingAmount + 1;
                break;

            case WildlandsChallengeType.findOoblet:

                startingAmount = 0;
                targetAmount = startingAmount + 1;

                // Needs at least one deposited ooblet; BeginNew only offers findOoblet when that
                // list is non-empty.
                OobletStats o = ManagerSingleton<OobletManager>.I().depositedOobletsInWildlands[UnityEngine.Random.Range(0, ManagerSingleton<OobletManager>.I().depositedOobletsInWildlands.Count)];
                ManagerSingleton<OobletManager>.I().hidingWildlandsOoblet = o;

                // The spot is stored so NewDay can later broadcast its removal, and it is
                // broadcast now.
                string onSpot = FindOobletLibrary.Get().GetAvailableSpotAndMarkIt("wildlands");

                findOobSpawnSpot = onSpot;
                ManagerSingleton<QuestManager>.I().BroadcastString(onSpot);
                break;

            case WildlandsChallengeType.waterPlants:

                startingAmount = 0;
                // The upper bound is excluded, so 4 or 5 plants are required.
                targetAmount = UnityEngine.Random.Range(4, 6);

                break;

            case WildlandsChallengeType.pickupCans:

                startingAmount = 0;
                targetAmount = startingAmount + 1;

                // Grows the can groups tagged wildsQuest in badgetownWilds; AmountDone counts the
                // challenge done once no cans remain in that scene.
                RegionLog.Get(SceneTag.badgetownWilds).MysteryCanGroups_GrowTime_Custom(SceneTag.badgetownWilds, "wildsQuest", 2);

                break;

            case WildlandsChallengeType.giveSeed:
                startingAmount = 0;
                targetAmount = 1;
                ooblet = GoalOoblet();
                break;
        }

        fallbackChallenge = _fallbackChallenge;
        if (fallbackChallenge)
        {
            // Picks a random customRewards entry and stores its Clone rather than the library
            // entry itself.
            Reward r = WildlandsSystemLibrary.Get().customRewards[UnityEngine.Random.Range(0, WildlandsSystemLibrary.Get().customRewards.Length)];
            customReward = r.Clone();
        }
    }

    /// <summary>
    /// Alert text filled with the departing ooblet's nickname; LocalizeStrings must run before
    /// NewDay can use it.
    /// </summary>
    static TextObject guestOobletLeave;
    internal static void LocalizeStrings()
    {
        guestOobletLeave = TextObject.Create("UI_Quests/guestOobletLeave", "Wildlands challenge expired, {0} has left your party.");
    }

    /// <summary>
    /// Shared species read by the static SpeciesMatch, because the filter delegate takes only the
    /// ooblet; DepositedCount_Species sets it right before counting.
    /// </summary>
    private static OobletSpecies filterSpecies;
    private static bool SpeciesMatch(OobletStats oob)
    {
        return !(oob.oobletType == null) && oob.oobletType.species == filterSpecies;
    }
    /// <summary>
    /// Each biome matcher accepts an ooblet whose species lists that biome among its biomes;
    /// ooblets with no type never match.
    /// </summary>
    private bool BadgetownMatch(OobletStats oob)
    {
        return !(oob.oobletType == null) && !(!oob.oobletType.WhatBiomesAmIIn().Contains(Biome.badgetown));
    }

    private bool NullwhereMatch(OobletStats oob)
    {
        return !(oob.oobletType == null) && !(!oob.oobletType.WhatBiomesAmIIn().Contains(Biome.nullwhere));
    }

    private bool MamooniaMatch(OobletStats oob)
    {
        return !(oob.oobletType == null) && !(!oob.oobletType.WhatBiomesAmIIn().Contains(Biome.mamoonia));
    }

    private bool PortForwardMatch(OobletStats oob)
    {
        return !(oob.oobletType == null) && !(!oob.oobletType.WhatBiomesAmIIn().Contains(Biome.portForward));
    }

    private bool PantsabearHillMatch(OobletStats oob)
    {
        return !(oob.oobletType == null) && !(!oob.oobletType.WhatBiomesAmIIn().Contains(Biome.pantsabearHill));
    }

    private bool TippytopMatch(OobletStats oob)
    {
        return !(oob.oobletType == null) && !(!oob.oobletType.WhatBiomesAmIIn().Contains(Biome.tippyTop));
    }

    private bool LevelMatch(OobletStats oob)
	{
        // Ooblets at or above the required level count, so existing high-level deposits are
        // already part of startingAmount.
        return oob.level >= levelOoblet;
	}

    private bool GleamyMatch(OobletStats oob)
    {
        return oob.rarity == OobletSpeciesData.SpeciesVariation.Rarity.gleamy;
    }

    private bool UnusualMatch(OobletStats oob)
    {
        return oob.rarity == OobletSpeciesData.SpeciesVariation.Rarity.unusual;
    }


    /// <summary>
    /// Static flag set by BeDone on any level-up; nothing in this class clears it.
    /// </summary>
    public static bool levelUpHappened;
    

	/// <summary>
	/// Builds a weighted pool from the species of badgetown and of each visited biome, skipping
	/// species never seen. The weight halves for each copy already deposited, from 32 down to 1 at
	/// five or more. A species with none deposited gets 32 entries and one with 2 deposited gets 8,
	/// making the first four times as likely.
	/// </summary>
	private OobletSpecies GoalOoblet()
    {
        List<OobletSpecies> species_unavailable = new List<OobletSpecies>();
        for (int i = 0; i < OobletLibrary.Get().biome_badgetown.Length; i++)
        {
            species_unavailable.Add(OobletLibrary.Get().biome_badgetown[i]);
        }

        if (VisitedMamoonia())
        {
            species_unavailable.AddRange(OobletLibrary.Get().biome_mamoonia);
        }
        if (VisitedNullwhere())
        {
            species_unavailable.AddRange(OobletLibrary.Get().biome_nullwhere);
        }
        if (VisitedPortforward())
        {
            species_unavailable.AddRange(OobletLibrary.Get().biome_portforward);
        }
        if (VisitedPantsabearHill())
        {
            species_unavailable.AddRange(OobletLibrary.Get().biome_pantsabearHill);
        }
        if (VisitedTippyTop())
        {
            species_unavailable.AddRange(OobletLibrary.Get().biome_tippyTop);
        }

        List<OobletSpecies> attemptFrom = new List<OobletSpecies>();
        // A species listed in more than one added biome appears more than once here and gets its
        // weight added again.
        for (int i = 0; i < species_unavailable.Count; i++)
        {
            OobletSpecies oobletSpecies = species_unavailable[i];
            if (!Stats.LoggedOoblet.OobletWasSeen(oobletSpecies)){ continue; }

            int numInWildlands = DepositedCount_Species(oobletSpecies);
            int chanceWeighting = 32;
            if (numInWildlands >= 1)
            {
                chanceWeighting = 16;
                if (numInWildlands >= 2)
                {
                    chanceWeighting = 8;
                    if (numInWildlands >= 3)
                    {
                        chanceWeighting = 4;
                        if (numInWildlands >= 4)
                        {
                            chanceWeighting = 2;
                            if (numInWildlands >= 5)
                            {
                                chanceWeighting = 1;
                            }
                        }
                    }
                }
            }

            for (int j = 0; j < chanceWeighting; j++)
            {
                attemptFrom.Add(oobletSpecies);
            }
        }

        // clomper is returned when no candidate species has been seen.
        if (attemptFrom.Count == 0){ return OobletSpecies.clomper; }

        OobletSpecies selectedType = attemptFrom[UnityEngine.Random.Range(0, attemptFrom.Count)];
        return selectedType;
    }

    /// <summary>
    /// Writes the shared static filterSpecies before counting, so the result depends on that field
    /// not changing during the count.
    /// </summary>
    public static int DepositedCount_Species(OobletSpecies ooblet)
    {
        filterSpecies = ooblet;
        return CountDep(SpeciesMatch);
    }

    /// <summary>
    /// Counts deposited wildlands ooblets that the filter accepts.
    /// </summary>
    private static int CountDep(OobletManager.OobletFilterDelegate del)
    {
        return ManagerSingleton<OobletManager>.I().CountOobletsInList(ManagerSingleton<OobletManager>.I().depositedOobletsInWildlands, del);
    }

    /// <summary>
    /// Maps a scene to its visit check. newBadgetown_whitebox is always visited, and any unlisted
    /// scene logs an error and returns false.
    /// </summary>
    public static bool Visited(SceneTag tag)
	{
        switch (tag)
        {
            case SceneTag.mamoonia:

                return VisitedMamoonia();

            case SceneTag.dirigibleExterior:

                return VisitedDirigible();

            case SceneTag.portForward:

                return VisitedPortforward();

            case SceneTag.nullwhereTrail:

                return VisitedNullwhere();

            case SceneTag.pantsabearHill:

                return VisitedPantsabearHill();

            case SceneTag.tippytop:

                return VisitedTippyTop();

            case SceneTag.newBadgetown_whitebox:

                return true;
        }

        Debug.LogError("Visited check not handled for this location: " + tag);

        return false;
    }

    /// <summary>
    /// A region counts as visited if its scenesWeveBeenIn flag is set or its event chain has
    /// reached the given state; Nullwhere checks only the scene flag.
    /// </summary>
    public static bool VisitedMamoonia()
    {
        return HelperMonkey.SafeFetch<bool>((int)SceneTag.mamoonia, ManagerSingleton<WorldManager>.I().scenesWeveBeenIn) || ManagerSingleton<QuestManager>.I().mamoonia_state >= EventChain_Mamoonia.EventState.justArrived;
    }

    public static bool VisitedNullwhere()
    {
        return HelperMonkey.SafeFetch<bool>((int)SceneTag.nullwhereTrail, ManagerSingleton<WorldManager>.I().scenesWeveBeenIn);
    }

    public static bool VisitedDirigible()
	{
        return HelperMonkey.SafeFetch<bool>((int)SceneTag.dirigibleExterior, ManagerSingleton<WorldManager>.I().scenesWeveBeenIn) || ManagerSingleton<QuestManager>.I().dirigible_state > EventChain_Dirigible.EventState.none;
    }

    public static bool VisitedPortforward()
	{
        return HelperMonkey.SafeFetch<bool>((int)SceneTag.portForward, ManagerSingleton<WorldManager>.I().scenesWeveBeenIn) || ManagerSingleton<QuestManager>.I().portforward2_state >= EventChain_PortForward.EventState.arrive;
    }

    public static bool VisitedPantsabearHill()
	{
        return HelperMonkey.SafeFetch<bool>((int)SceneTag.pantsabearHill, ManagerSingleton<WorldManager>.I().scenesWeveBeenIn) || ManagerSingleton<QuestManager>.I().pantsabearHill_state >= EventChain_PantsabearHill.EventState.arrive;
    }

    public static bool VisitedTippyTop()
	{
        return HelperMonkey.SafeFetch<bool>((int)SceneTag.tippytop, ManagerSingleton<WorldManager>.I().scenesWeveBeenIn) || ManagerSingleton<QuestManager>.I().tippyTop_state > EventChain_TippyTop.EventState.none;
    }

    public static bool UnlockedMine()
    {
        // Unlike the visit checks, this requires both the scene flag and the mine chain at
        // yerbertBattle or later.
        return HelperMonkey.SafeFetch<bool>((int)SceneTag.bungleMine, ManagerSingleton<WorldManager>.I().scenesWeveBeenIn) && ManagerSingleton<QuestManager>.I().bungleMine_state >= EventChain_BungleMine.EventState.yerbertBattle;
    }

    /// <summary>
    /// Adds each type to a list as many times as its weight and picks one uniformly. With no
    /// regions visited, no deposits and the finale celebration not yet reached, the list has 21
    /// entries, so specificOoblet has a 6 in 21 chance. Region types, findOoblet and pickupCans are
    /// added only under their conditions.
    /// </summary>
    public static void BeginNew()
    {
        // Never replaces a live challenge.
        if (!NoChallenge())
            return;

        List<WildlandsChallengeType> challengeTypes = new List<WildlandsChallengeType>();

        ChallengeTypeAdd(challengeTypes, WildlandsChallengeType.specificOoblet, 6);
        ChallengeTypeAdd(challengeTypes, WildlandsChallengeType.gleamyOoblet, 1);
        ChallengeTypeAdd(challengeTypes, WildlandsChallengeType.unusualOoblet, 1);
        ChallengeTypeAdd(challengeTypes, WildlandsChallengeType.levelOoblet, 1);
        ChallengeTypeAdd(challengeTypes, WildlandsChallengeType.mamooniaOoblet, 2);

        if (VisitedMamoonia())
        {
            ChallengeTypeAdd(challengeTypes, WildlandsChallengeType.nullwhereOoblet, 2);
        }
        if (VisitedNullwhere())
        {
            ChallengeTypeAdd(challengeTypes, WildlandsChallengeType.portForwardOoblet, 2);
        }
        if (VisitedTippyTop())
        {
            ChallengeTypeAdd(challengeTypes, WildlandsChallengeType.pantsabearHillsOoblet, 1);
        }
        if (VisitedPantsabearHill())
        {
            ChallengeTypeAdd(challengeTypes, WildlandsChallengeType.tippytopOoblet, 2);
        }

        if (ManagerSingleton<OobletManager>.I().depositedOobletsInWildlands != null && ManagerSingleton<OobletManager>.I().depositedOobletsInWildlands.Count > 0)
        {
            ChallengeTypeAdd(challengeTypes, WildlandsChallengeType.findOoblet, 4);
        }

        ChallengeTypeAdd(challengeTypes, WildlandsChallengeType.waterPlants, 3);

        if(EventChain_StoryFinale.GetES() < EventChain_StoryFinale.EventState.celebration)
        {
            ChallengeTypeAdd(challengeTypes, WildlandsChallengeType.pickupCans, 3);
        }

        ChallengeTypeAdd(challengeTypes, WildlandsChallengeType.giveSeed, 4);

        // A wildlands level of 9 or more makes the new challenge a fallback one that pays a custom
        // reward.
        new WildlandsChallenge().Init(challengeTypes[UnityEngine.Random.Range(0, challengeTypes.Count)], ManagerSingleton<WorldManager>.I().wildlandsLevel >= 9);

        OobletDepositInteractor.TryRefreshBounce();
    }

    private static void ChallengeTypeAdd(List<WildlandsChallengeType> challengeTypes, WildlandsChallengeType type, int v)
    {
        for (int i = 0; i < v; i++)
        {
            challengeTypes.Add(type);
        }
    }

    public static bool NoChallenge()
    {
        // A done challenge counts as no challenge, so Get(true) replaces it with a new one.
        return ManagerSingleton<QuestManager>.I().wildlandsC == null || ManagerSingleton<QuestManager>.I().wildlandsC.wildlandsChallengeType == WildlandsChallengeType.none || ManagerSingleton<QuestManager>.I().wildlandsC.done;
    }

    /// <summary>
    /// Returns early until the wildlands UI has been opened. Once the sleep counter reaches
    /// endsOnDay it clears the challenge, and for an unfound find challenge it also clears the
    /// hidden ooblet, broadcasts the removal of its spot, and removes the first wildlands guest
    /// ooblet with an alert. Get(true) then starts a new challenge if none is live.
    /// </summary>
    internal static void NewDay()
    {
        if (!ManagerSingleton<OobletManager>.I().wildlandsUIOpened)
        {
            return;
        }

        if (!NoChallenge())
        {
            if (ServiceSingleton<GameManager>.I().overnightSleepCounter >= Get(false).endsOnDay)
            {
                // Only an unfound find challenge needs this cleanup; when found, BeDone has
                // already nulled hidingWildlandsOoblet.
                if (Get(false).wildlandsChallengeType == WildlandsChallengeType.findOoblet && ManagerSingleton<OobletManager>.I().hidingWildlandsOoblet != null)
                {
                    ManagerSingleton<OobletManager>.I().hidingWildlandsOoblet = null;
                    ManagerSingleton<QuestManager>.I().BroadcastString("remove_" + Get(false).findOobSpawnSpot);

                    GameObject o = ManagerSingleton<OobletManager>.I().RemoveFirstGuestOobletByOwner("wildlands");

                    if (o != null)
                    {
                        OobletController component = o.GetComponent<OobletController>();
                        component.PoofDestroy();

                        ManagerSingleton<UIManager>.I().GetPanel<UI_BetterLittleAlert>().Go(guestOobletLeave.ToString(component.stats.NickName), 100f, "", 3, 0f, AudioLibrary.Get().scanComplete);
                    }
                }

                ManagerSingleton<QuestManager>.I().wildlandsC = null;
            }
        }

        Get(true);
    }

	#region Saveable

	public int savedIndex { get; set; }
	public bool isSaved { get; set; }
	public bool isImportantInstance
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Writing to the save is handed to WildlandsChallenge_Save with this instance.
	/// </summary>
	public void Save(OobSave.NewSaveManager saveManager)
	{
		new OobSave.WildlandsChallenge_Save().Save(saveManager, this);
	}
	#endregion
}
