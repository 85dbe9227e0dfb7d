/*
 * Holds the shared ooblet data, reached through the static Get(), and answers species questions
 * from it: which species are allowed in general or in tournaments, which belong to a biome or
 * scene, and which one to spawn. A world spawn is a weighted draw in which
 * GetRandomSpeciesForWorld lists each species as many times as GetOccuranceRateForThisOoblet
 * allows, using biome, tier lock, rarity and the weather and date factor from
 * SpecialOccuranceRate. The direct species lookups index allCreatures by enum value, so that array
 * must follow the OobletSpecies order.
 */
using System.Collections.Generic;
using UnityEngine;

public class OobletLibrary : ScriptableObject	
{
	public int animTest;
	public Vector3 test;
	public NumberLibrary.ColourPairing [] workerColors;
    public NumberLibrary.ColourPairing[] biomeColors;
    public Sprite[] workerIcns;
    public OobletSpeciesData[] allCreatures;
	public OobletAccessory pleaseJustTestThisAccessory;
	public OobletSpecies pleaseJustTestthisOoblet;
	public List<OobletAccessory> workerAccessories, workerAccessories_noHand, processorAccessories;
	public AnimationClip[] eatAnimations_perRig;
	public GameObject rootBouncer;
	public AnimationClip[] clips;
	/// <summary>
	/// Rewritten by CalculatePowerMultipliers, whose step comes from perLevelMultiplier.
	/// </summary>
	public float[] levelMoveModifiers;
	public GameObject[] shinyFX;
	public OobletHerdData homebuddyHerd, coopHerd, homebuddyHerd_size1;
	public OobletHerdData tippyTop_rockstackHerd;
	public OobletAnimationGroup []danceIdles, pantsabearCrowdDanceIdles;

	public OobletAnimationGroup[] standardIdles;
	public OobletAnimationGroup standardWalk;

	public OobletAnimationGroup skating, driving, processingIdle;
	public OobletAnimationGroup shiver, soHappy, starjump;
	public OobletAnimationArray petting;
	public OobletAnimationGroup challengeMe;
	public OobletAnimationArray justGoofinAnimations;
	public OobletAnimationGroup newOoblet;
	public OobletAnimationGroup[] sittingIdles, layingIdles;
	public OobletAnimationGroup graveyardRaising;
	public AnimationClip doorBear;


	public int multiJibberQuantity = 4;
	public float multiJibberWait = .15f;

	public int testOobletLevel;

	public int[] habitatPref_neutral;
	public int[] habitatPref_lovesNight;
	public int[] habitatPref_prefersNight;
	public int[] habitatPref_prefersRain;
	public int[] habitatPref_lovesDay;
	public int[] habitatPref_prefersDry;
	public int[] habitatPref_lovesDry;
	public int[] habitatPref_lovesRain;
	
	/// <summary>
	/// Per-level size factors for OobletSpeciesData.GetLevelScale; levels past the end use the last
	/// entry.
	/// </summary>
	public float[] levelScales;
	public float levelScaleMultiplier;

	public NumberLibrary.NavAgentProps genericHerdingOoblet_defaultProps;
	public NumberLibrary.NavAgentProps paraderOoblet_props;
	public float perLevelMultiplier = 10f;
	public CollectableItem[] GotsaponSet_Sophisticated;
    public GameObject secretOobletPrefab;
    public OobletStats wildlandsSecretOoblet;
    public OobletSpecies[] inappropriateOoblets;
	public OobletSpecies[] inappropriateOoblets_forTournament, inappropriateOoblets_forTournament1v1;

    /// <summary>
    /// Tournament pool: all species, minus the tournament exclusions, minus the 1v1 exclusions when
    /// the current battle plan's tournamentStage is -1, and minus species living outside Badgetown
    /// that the player has not seen. Falls back to shrumbo alone if nothing is left.
    /// </summary>
    public List<OobletSpecies> AppropriateOoblets_ForTournament()
	{
		List<OobletSpecies> ret = new List<OobletSpecies>();
        // Each index 0..count-1 is cast to a species, so every value is covered only if the enum
        // numbers run from zero without gaps.
        string[] names_multiplayerOoblet = System.Enum.GetNames(typeof(OobletSpecies));

        for (int i = 0; i < names_multiplayerOoblet.Length; i++)
		{
			ret.Add((OobletSpecies)i);
		}
		for (int i = 0; i < inappropriateOoblets_forTournament.Length; i++)
        {
            ret.Remove(inappropriateOoblets_forTournament[i]);
		}
        // The chain is null-checked so the 1v1 exclusions apply only while a battle handler with
        // data and a plan exists.
        if (ManagerSingleton<BattleHandler>.I() != null &&
            ManagerSingleton<BattleHandler>.I().BD() != null &&
            ManagerSingleton<BattleHandler>.I().BD().plan != null &&
            ManagerSingleton<BattleHandler>.I().BD().plan.tournamentStage == -1)
		{
            for (int i = 0; i < inappropriateOoblets_forTournament1v1.Length; i++)
            {
                ret.Remove(inappropriateOoblets_forTournament1v1[i]);
			}
        }
        List<OobletSpecies> remote = RemoteOoblets();
		for (int i = 0; i < remote.Count; i++)
		{
            if (!Stats.LoggedOoblet.OobletWasSeen(remote[i]))
			{
                ret.Remove(remote[i]);
			}
		}
        ret.Remove(OobletSpecies.none);//don't allow no-no oobs!
		if (ret.Count == 0) ret.Add(OobletSpecies.shrumbo);
		return ret;
	}

	/// <summary>
	/// Species from index 1 up whose biome list lacks Badgetown.
	/// </summary>
	private List<OobletSpecies> RemoteOoblets() {
		List<OobletSpecies> ret = new List<OobletSpecies>();
		
		for (int i = 1; i < System.Enum.GetNames(typeof(OobletSpecies)).Length; i++)
		{
			if (!OobletLibrary.Get().GetOobletType((OobletSpecies)i).WhatBiomesAmIIn().Contains(Biome.badgetown))
            {
				ret.Add((OobletSpecies)i);
			}
		}

		return ret;
    }
	
	/// <summary>
	/// General pool from index 1 up, minus inappropriateOoblets and none; used for wild spawns and
	/// friendships.
	/// </summary>
	public List<OobletSpecies> AppropriateOoblets()
	{
        List<OobletSpecies> ret = new List<OobletSpecies>();
        for (int i = 1; i < System.Enum.GetNames(typeof(OobletSpecies)).Length; i++)
        {
            ret.Add((OobletSpecies)i);
        }
        for (int i = 0; i < inappropriateOoblets.Length; i++)
        {
            ret.Remove(inappropriateOoblets[i]);
        }
		ret.Remove(OobletSpecies.none);//don't allow no-no oobs!
		
		
		return ret;

    }

	public AnimationClip GetRandomClip(OobletSpeciesData.RigType rig)
	{
		return justGoofinAnimations.Get(rig);
	}
    /// <summary>
    /// Index 0 is fixed at -1; from index 1 the value starts at 1 and grows by perLevelMultiplier /
    /// 100. With the default 10 and five entries this gives -1, 1, 1.1, 1.2, 1.3.
    /// </summary>
    public void CalculatePowerMultipliers()
    {
        float level = 1f;
        for (int i = 0; i < levelMoveModifiers.Length; i++)
		{
			if (i == 0)
            {
				levelMoveModifiers[i] = -1f;
            }
            else
			{
				levelMoveModifiers[i] = level;
				level += perLevelMultiplier * .01f;
			}
        }
    }

	public static OobletLibrary Get() { return DataLibrary.Get().oobletLibrary; }
	

    /* GetSpecies, GetBiome, and RandomSpecies
     */
    public OobletSpecies[] GetSpeciesForThisBiome(Biome b, bool staticList = true)
    {
        // Returns the serialized arrays themselves, so a caller that changes an element changes
        // the asset. Elswair, wildlands and unlisted biomes give an empty array.
        switch (b)
        {
            case Biome.badgetown: return biome_badgetown;
            case Biome.nullwhere: return biome_nullwhere;
            case Biome.mamoonia: return biome_mamoonia;
            case Biome.elswair: return new OobletSpecies[0];
            case Biome.portForward: return biome_portforward;
            case Biome.pantsabearHill: return biome_pantsabearHill;
            case Biome.tippyTop: return biome_tippyTop;
            case Biome.bungleMine: return biome_bungleMine;
            // With staticList false, only the island event's active species is returned, or
            // nothing when no event instance exists.
            case Biome.oobletIslands:
                if (staticList) return biome_miniOobletIslands;//used by oobectopedia. otherwise all ooblets will be loaded to show congrats screen
                else if (EventChain_OobletIslands.instance != null)
                    return new OobletSpecies[] { EventChain_OobletIslands.instance.GetActiveOobletSpecies() };
                else return new OobletSpecies[0];
            default:
                return new OobletSpecies[0];
        }
    }

    /// <summary>
    /// All four mini-island scenes share oobletIslands, the Badgetown wilds scene maps to
    /// wildlands, and any other scene maps to undefined.
    /// </summary>
    public static Biome GetBiomeForScene(SceneTag scene)
    {
        switch (scene)
        {
            case SceneTag.newBadgetown_whitebox: return Biome.badgetown;
            case SceneTag.mamoonia: return Biome.mamoonia;
            case SceneTag.nullwhereTrail: return Biome.nullwhere;
            case SceneTag.portForward: return Biome.portForward;
            case SceneTag.pantsabearHill: return Biome.pantsabearHill;
            case SceneTag.tippytop: return Biome.tippyTop;
            case SceneTag.bungleMine: return Biome.bungleMine;
            case SceneTag.miniOobletIsland1:
            case SceneTag.miniOobletIsland2:
            case SceneTag.miniOobletIsland3:
            case SceneTag.miniOobletIsland4:
                return Biome.oobletIslands;
            case SceneTag.badgetownWilds:
                return Biome.wildlands;
            default:
                return Biome.undefined;
        }
    }

    /// <summary>
    /// Each species enters possibilities once per point of rate. For example, on a clear day a
    /// common species gets 4 x 3 = 12 entries and a rare one gets 4 x 1 = 4, making the rare one
    /// three times less likely. If every rate is zero, legacy_giles is returned and an error is
    /// logged.
    /// </summary>
    public OobletSpecies GetRandomSpeciesForWorld(Biome b)
    {
        List<OobletSpecies> possibilities = new List<OobletSpecies>();
        List<OobletSpecies> ooblets_all = AppropriateOoblets();
        for (int i = 0; i < ooblets_all.Count; i++)
        {
            // Tier locks do not apply on the ooblet islands.
            bool tierUnlocked = b == Biome.oobletIslands || ManagerSingleton<OobletManager>.I().TierUnlocked(ooblets_all[i]);
            int rate = GetOccuranceRateForThisOoblet(ooblets_all[i], b, tierUnlocked);
            for (int k = 0; k < rate; k++)
            {
                possibilities.Add(ooblets_all[i]);
            }
        }
        OobletSpecies ooblet = possibilities.Count == 0 ? OobletSpecies.none : possibilities[Random.Range(0, possibilities.Count)];
        if (ooblet == OobletSpecies.none)
        {
            ooblet = OobletSpecies.legacy_giles;
            Debug.LogError("what are the circumstances of this problem??    " + b.ToString());
        }

        return ooblet;
    }

    /// <summary>
    /// Zero if the species does not list b or its tier is locked; otherwise the special rate times
    /// 5 for numerous, 3 for common, 2 for uncommon and 1 for rare, and unchanged for any other
    /// rarity.
    /// </summary>
    private int GetOccuranceRateForThisOoblet(OobletSpecies ooblet, Biome b, bool tierUnlocked)
    {
        OobletSpeciesData data = GetOobletType(ooblet);

        if (!data.WhatBiomesAmIIn().Contains(b))
        {
            return 0;
        }
        if (!tierUnlocked)
        {
            return 0;
        }
        int rate = 1;
        rate = SpecialOccuranceRate(ooblet);

		switch (data.rarity)
		{
            case OobletRarity.common: rate *= 3; break;
            case OobletRarity.uncommon: rate *= 2; break;
            case OobletRarity.rare: rate *= 1; break;
            case OobletRarity.numerous: rate *= 5; break;
        }

        return rate;
    }

	/// <summary>
	/// Taterflop appears only on spring dates and bibbin only in rain (4, else 0). Jama and wuddlin
	/// need a snowy day (4, else 0), except in the Tippy Top scene, where they use the general
	/// rule, as xanaboo does during Halloween (0 otherwise). The general rule gives 1 on rainy or
	/// snowy days and 4 otherwise, so ordinary species lose three quarters of their weight in bad
	/// weather.
	/// </summary>
	private int SpecialOccuranceRate(OobletSpecies ooblet)
	{
		switch (ooblet)
		{
			case OobletSpecies.taterflop: return GameManager.SpringDate() ? 4 : 0;
			case OobletSpecies.jama:
				if (ServiceSingleton<GameManager>.I().currentScene == SceneTag.tippytop) break;
				if (ServiceSingleton<GameManager>.I().todayTag == GameManager.DayTag.snowy) return 4; else return 0;
            case OobletSpecies.wuddlin:
				if (ServiceSingleton<GameManager>.I().currentScene == SceneTag.tippytop) break;
				if (ServiceSingleton<GameManager>.I().todayTag == GameManager.DayTag.snowy) return 4; else return 0;
            case OobletSpecies.bibbin: return ServiceSingleton<GameManager>.I().IsRaining(true) ? 4 : 0;
            case OobletSpecies.xanaboo:
				if (!GameManager.HalloweenDate(false)) return 0;
				break;

		}

        if (ServiceSingleton<GameManager>.I().IsRaining(true) || ServiceSingleton<GameManager>.I().todayTag==GameManager.DayTag.snowy)
        {
			return 1;
		}
        return 4;
	}

	/// <summary>
	/// Uniform pick from the static biome list minus notThese; returns none when the list is empty
	/// or fully excluded. Each notThese entry removes one occurrence, so a species listed twice in
	/// the biome array can still be picked.
	/// </summary>
	public static OobletSpecies RandomOobletForBiome(Biome b, OobletSpecies[] notThese = null)
	{
		OobletSpecies[] s = Get().GetSpeciesForThisBiome(b);
		if (s.Length == 0) return OobletSpecies.none;

		if (notThese != null)
		{
			List<OobletSpecies> options = HelperMonkey.ArrayToList(s);
			for (int i = 0; i < notThese.Length; i++)
			{
				options.Remove(notThese[i]);
			}
			// If notThese removes every option, s is empty and none is returned.
			s = options.ToArray();
			if (s.Length == 0) return OobletSpecies.none;
		}

		return s[Random.Range(0, s.Length)];
	}

	/// <summary>
	/// Direct index with no search, unlike GetTemplate(species, index), which scans for a matching
	/// species field.
	/// </summary>
	public OobletSpeciesData GetOobletType(OobletSpecies s)
	{
		return allCreatures[(int)s];
    }

	/* accesories
	 */
	public OobletAccessory RandomAccessoryOfType(OobletAccessory.AccessoryType t)
	{
		// The array is passed to HelperMonkey.RandomizeBuiltinArray. The first accessory of type t
		// in its resulting order is then returned, skipping the one excluded UUID, or null with a
		// warning if none is found. Every element is cast to OobletAccessory, so any other item
		// type in the array throws.
		CollectableItem[] allAccesories = FullItemLibrary.Get().GetOobletAccessories();
		Debug.Log(allAccesories.Length);
		HelperMonkey.RandomizeBuiltinArray<CollectableItem>(allAccesories);
        for (int i = 0; i < allAccesories.Length; i++)
        {
			if(((OobletAccessory)allAccesories[i]).type == t)
			{
                if(allAccesories[i].referenceUUID!="c1276df20dd105244b720fbec6020d97")//stuffed turkey
                {
                    return allAccesories[i] as OobletAccessory;
                }
            }
        }
        Debug.LogWarning("couldn't find accesory of that type");
        return null;
    }

	/* Stats and variables
	 */
	public OobletStats GetRandomStarterMobletStats(bool randomizeVariation = true, bool notGleamy = false)
	{
		// Random.Range with ints excludes its upper bound, so indices 1 to count-1 can be drawn.
		var starterOoblet = (OobletSpecies)UnityEngine.Random.Range(1, System.Enum.GetNames(typeof(OobletSpecies)).Length);
        return GetRandomStarterMobletStats(starterOoblet, randomizeVariation, notGleamy);
	}
	/// <summary>
	/// Starts from a Clone() of the first defaultStats entry and, if asked, rerolls its variation
	/// with notGleamy passed through.
	/// </summary>
	public OobletStats GetRandomStarterMobletStats(OobletSpecies species, bool randomizeVariation = true, bool notGleamy = false)
	{
        OobletStats templateStats = OobletLibrary.Get().GetOobletType(species).defaultStats[0].Clone();

        if (randomizeVariation)
		{
            templateStats.RandomizeVariation(false, notGleamy);
		}
        return templateStats;
    }

	[System.Serializable]
	public class AccessoryComboForValidate
	{
		public GameObject prefab;
		public OobletAccessory accessory;
	}

	public AccessoryComboForValidate[] accesoryCombosForValidate;

	/* testing NPC
	 */
	public BattleTestHelper.OobletTemplateHelper deliveryOoblet;

    /* new system
	 */
    
    #region Biomes
    public OobletSpecies[] biome_badgetown;
    public OobletSpecies[] biome_nullwhere;
    public OobletSpecies[] biome_mamoonia;
    public OobletSpecies[] biome_portforward;
    public OobletSpecies[] biome_pantsabearHill;
    public OobletSpecies[] biome_tippyTop;
    public OobletSpecies[] biome_bungleMine;
    public OobletSpecies[] biome_miniOobletIslands;

	#endregion
	
	/// <summary>
	/// Returns null when no creature has species s; templateIndex must be below that species'
	/// defaultStats length.
	/// </summary>
	public OobletStats GetTemplate(OobletSpecies s, int templateIndex)
	{
		for (int i = 0; i < allCreatures.Length; i++)
		{
			if (allCreatures[i].species == s)
			{
				return allCreatures[i].defaultStats[templateIndex];
			}
		}
		return null;
	}

	/// <summary>
	/// Case-insensitive through ToLower on both sides; returns the first match or null, and a null
	/// n throws.
	/// </summary>
	public OobletStats GetTemplate(string n)
	{
		for (int i = 0; i < mobletTemplates.Length; i++)
        {
            if (mobletTemplates[i].name.ToLower() == n.ToLower())
			{
                return mobletTemplates[i];
            }
        }
        return null;
    }

	public const bool justClicky = false;
    public OobletStats[] mobletTemplates;
	

    public OobletStats GetTemplate(OobletSpecies s)
    {
        return GetTemplate(s, 0);
    }

    public int doingAnim_debug;	

	
}
