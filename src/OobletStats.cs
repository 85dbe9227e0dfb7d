/*
 * Holds one ooblet's saved state (species, level and XP, moves, rarity, status, job timing and
 * accessories) and derives its behaviour, rarity rolls and on-body visuals from that state. Clone
 * turns an uninstanced asset into a working copy, and only such a copy may have accessories
 * randomized. OnLoad repairs a loaded copy: it recovers a missing species from the moveset name,
 * rebuilds a mismatched moveset and clamps excess XP. WearAccessory, UnWearAccessory and
 * ToggleAccessory_Debug each end in RefreshAccessoryVisuals, which clears every hook, re-places
 * the accessories on the world object and UI slots 0 and 1, and then swaps or hides body parts.
 * Status decides which controller behaviour RefreshBehaviour installs and which override accessory
 * list a player's working ooblet shows.
 */
using LaundryBear.PlatformServices;
using LaundryBear;
using System.Collections.Generic;
using UnityEngine;

public class OobletStats : ScriptableObject, SaveableClass
{
	/// <summary>
	/// Set true only on the copy made by Clone. Clone returns an instanced object unchanged, and
	/// both RandomizeAccessories overloads refuse to run until this is true.
	/// </summary>
	[HideInInspector]
	public bool hasBeenInstanced;
	public OobletSpeciesData oobletType;
	/// <summary>
	/// Besides naming the level cap, this value sets the size of the UI ooblet cache and the XP
	/// margin that OnLoad subtracts when it clamps.
	/// </summary>
	public const int maxLevel = 10;
	public int level;
	/// <summary>
	/// LevelUp resets this to 0. ApplyXPEarned never lets it go above the current level's target.
	/// </summary>
	public int XP;
	public BattleMoveSet moveSet;

	public bool dead;

	public OobletSpeciesData.SpeciesVariation.Rarity rarity;
	/// <summary>
	/// AssignedToCoopOrProcessor, RefreshBehaviour and GetOverrideAccesories branch on this value,
	/// and FindCoopOrProcessor can reset it to atHome.
	/// </summary>
	public Status status;

	public enum Status
	{
		atHome,
		following,
		oobcoop, //when not using new assignment system, just insert this line back in here to keep the enums the same
		questing,
		wildOoblet,
		npcfollowing,
		oobcoop_new,
		workingAtProcessor,
		inWildlands
	}

	/// <summary>
	/// Fixed region passed to every profanity check in NickName.
	/// </summary>
	private const Region _region = Region.EU;

    public string NickName
    {
        // When a profanity service is registered and reports at least one cleaned match, the
        // placeholder text TextObject.unacceptable is returned instead. The stored nickName is
        // never changed, so the check runs again on every read. With no service, the raw name is
        // returned.
        get
        {
            if (ServiceLocator.TryGetService(out IProfanityService profanityService)
            && profanityService.CleanProfanity(_region, nickName, out string cleaned) > 0)
            {
				return TextObject.unacceptable;
			}

			return nickName;
        }

        set
        { 
			nickName = value;
        }
    }
   
	/// <summary>
	/// Raw stored name. Read NickName for display so the profanity filter is applied.
	/// </summary>
	public string nickName;

	public List<OobletAccessory> accessories;

	/// <summary>
	/// Lazily created cache of spawned UI ooblets, indexed by slot. See UIOoblet.
	/// </summary>
	private UIOoblet[] uiOoblet;

    /// <summary>
    /// Null whenever the ooblet is not spawned in the scene. OC, GetOobOfType, RefreshBehaviour and
    /// RefreshAccessoryVisuals all check it before use.
    /// </summary>
    [System.NonSerialized]
    public GameObject oobletInWorld;

    public bool seenOutsideAsHomebuddy;

    public int[] workDone;

    /// <summary>
    /// Set once by GetOverrideAccesories after MarkPlayerOoblets has run, so the player-list scan
    /// happens at most once per instance.
    /// </summary>
    public bool belongsToPlayer_known;

    public bool belongsToPlayer;

    public PlayerOoblet.OobletJob job;

    public OobletsTime nextOobletJobCanBeginAt;
    public OobletsTime currentOobletJobCanEndAt;

    public SceneTag workScene;
    public int embiggened_state = 0; //-2,-1(smolbiggles scene), 0, 1 (biggles scene)

	/// <summary>
	/// Not serialized, so it is null after loading. MyCoop fills it again on first use.
	/// </summary>
	[System.NonSerialized]
    public TileStuff.TileObject_Furniture cached_coop;

    public bool hasDrivingPermit;

    internal string RarityDisplayString()
    {
		// Any rarity other than the three listed falls through to the literal "err".
		return rarity switch
		{
			OobletSpeciesData.SpeciesVariation.Rarity.common => TextObject.Create("UI_General/commonOobletTag", "common"),
			OobletSpeciesData.SpeciesVariation.Rarity.unusual => TextObject.Create("UI_General/uncommonOobletTag", "uncommon"),
			OobletSpeciesData.SpeciesVariation.Rarity.gleamy => TextObject.Create("UI_General/gleamyOobletTag", "gleamy"),
			_ => "err",
		};
	}

	/// <summary>
	/// Returns null when the ooblet has no world object. Otherwise it returns whatever GetComponent
	/// yields, which may also be null.
	/// </summary>
	public T GetOobOfType<T>() where T : OobletBehaviour
    {
        if (oobletInWorld != null)
        {
            return oobletInWorld.GetComponent<T>();
        }

        return null;
    }

    /// <summary>
    /// cardIndex is zero-based. Card 0 is always unlockable, card 1 needs level 3, card 2 needs
    /// level 6, and any later card is unlockable at any level. An already-unlocked card always
    /// returns false.
    /// </summary>
    public static bool MoveCanBeUnlocked(int oobletLevel, int cardIndex, bool alreadyUnlocked)
    {
        if (alreadyUnlocked)
            return false;
        switch (cardIndex + 1)
        {
            case 1:
                return true;
            case 2:
                return oobletLevel >= 3;
            case 3:
                return oobletLevel >= 6;
            default:
                return true;
        }
    }

    /// <summary>
    /// Two passes. The first only checks that at least one locked card passes MoveCanBeUnlocked at
    /// the given level. The second then unlocks the first locked move in array order. Example: at
    /// level 2 with only card 0 unlocked among three cards, card 1 needs 3 and card 2 needs 6, so
    /// the method returns null. At level 4, card 1 qualifies and is unlocked.
    /// </summary>
    public BattleMove_New UnlockNextMove(int level)
    {
        bool canUnlockMove = false;
        for (int i = 0; i < moveSet.moves.Length; ++i)
        {
            if (MoveCanBeUnlocked(level, i, moveSet.moves[i].hasBeenUnlocked))
            {
                canUnlockMove = true;
                break;
            }
        }
        if (!canUnlockMove) { return null; }

        for (int i = 0; i < moveSet.moves.Length; ++i)
        {
            if (moveSet.moves[i].hasBeenUnlocked == false)
            {
                //we found one we didn't know
                moveSet.moves[i].hasBeenUnlocked = true;
                return moveSet.moves[i].moveObj;
            }
        }

        return null;
    }

    public SeedItem GetSeed_PostBattle()
    {
		// The seeds are ordered common, unusual, gleamy and picked by the integer value of rarity.
		return new SeedItem[]
		{
			oobletType.seed,
			oobletType.unusualSeed,
			oobletType.gleamySeed,
		}[(int)rarity];
    }

    public bool AmGleamy()
    {
        return rarity == OobletSpeciesData.SpeciesVariation.Rarity.gleamy;
    }

    public bool AmUnusual()
    {
        return rarity == OobletSpeciesData.SpeciesVariation.Rarity.unusual;
    }

    /// <summary>
    /// Null when the ooblet isn't spawned. Called repeatedly by RefreshBehaviour and
    /// PlaceAccessoryVisuals, and each call does its own GetComponent lookup.
    /// </summary>
    public OobletController OC()
    {
		if (oobletInWorld == null)
		{
			return null;
		}

		var controller = oobletInWorld.GetComponent<OobletController>();

        return controller;
    }

    public bool AtHome()
    {
        return status == Status.atHome;
    }

    /// <summary>
    /// Only the newer coop status counts here; the older oobcoop value does not.
    /// </summary>
    public bool AssignedToCoopOrProcessor()
    {
        return status == Status.oobcoop_new || status == Status.workingAtProcessor;
    }

    /// <summary>
    /// Does nothing if the manager's wildlands list is null or doesn't contain this instance.
    /// </summary>
    public void RemoveFromWildlands()
    {
        if(ManagerSingleton<OobletManager>.I().depositedOobletsInWildlands == null)
        {
            return;
        }

        if(ManagerSingleton<OobletManager>.I().depositedOobletsInWildlands.Contains(this))
        {
            ManagerSingleton<OobletManager>.I().depositedOobletsInWildlands.Remove(this);
        }
    }

    /// <summary>
    /// Maps the size state to a scale factor: -3 gives 0.4, -2 gives 0.6, -1 gives 0.8, 1 gives
    /// 1.8, 2 gives 2.025 and 3 gives 2.4. State 0 and any value outside -3..3 give 1.0.
    /// </summary>
    public float EmbiggenedToMultiplier()
    {
        switch (embiggened_state)
        {
            case -3:
                return (0.8f * 0.5f);
            case -2:
                return 0.6f;
            case -1:
                return 0.8f;
            case 0:
                break;
            case 1:
                return 1.8000001f;
            case 2:
                return 2.025f;
            case 3:
                return 2.4f;
            default:
                break;
        }

        return 1.0f;
    }

    public void OnLoad()
    {
        // Instantiated movesets carry a "(Clone)" suffix. Stripping it lets the name be compared
        // with species and asset names.
        string assetName = moveSet.name.Replace("(Clone)", "");

        if (oobletType == null)
        {
            // Recovers the species from the moveset name by removing "sig", lowercasing, and
            // comparing with each OobletSpecies name. If several names match, the last one wins.
            // If none match, an error is reported and oobletType stays unset.
            string speciesName = assetName.Replace("sig","").ToLower();
            string[] speciesNames = System.Enum.GetNames(typeof(OobletSpecies));
            var oobletSpecies = OobletSpecies.none;
            for (int i = 0; i < speciesNames.Length; i++)
            {
                if (speciesNames[i].ToString() == speciesName)
                {
                    oobletSpecies = (OobletSpecies)i;
                }
            }
            if (oobletSpecies == OobletSpecies.none)
            {
                var error = $"Failed to find species for: {speciesName}";
                DebugGUI.OobletsException(error, new System.Exception(error));
            }
            else
            {
                oobletType = OobletLibrary.Get().GetOobletType(oobletSpecies);
            }
        }
        // A moveset built from a different asset than the species' ideal moveset is rebuilt at the
        // current level.
        if (assetName != oobletType.idealMoveSet.name)
        {
            ReloadMoveset();
        }

        int xpRequiredForNextLevel = oobletType.XPTargetForNextMobletLevel(level);

        // XP at or above the target should already have triggered a level-up, so it is pulled back
        // to just under the target. Example: with a target of 200 and XP of 250, XP becomes 200 −
        // 10 = 190, and the old and new values are logged.
        if(XP >= xpRequiredForNextLevel)
        {
            int wrongOne = XP;

            XP = xpRequiredForNextLevel - OobletStats.maxLevel;

            bool fixingOobletWithTooMuchXP = true;
            
            if(fixingOobletWithTooMuchXP)
            {
                Debug.LogError(oobletType.species.ToString() + "- fixing ooblet with too much XP! " + wrongOne.ToString() + " " + XP.ToString() + " " + level.ToString());
            }
        }
    }

    public void ReloadMoveset()
    {
        // Replaces the whole moveset with a fresh clone of the species template for the current
        // level, so unlock flags on the previous moveset are discarded.
        moveSet = BattleMoveSet.ClonedMoveset_Simple(oobletType.idealMoveSet, level);
    }

    /// <summary>
    /// Forwards the battle-start hook to each worn accessory in list order. Does nothing when there
    /// is no list.
    /// </summary>
    public void OnBattleBegan(BattleOoblet onWhom_battleBoy)
    {
        if (accessories == null)
            return;
        for (int i = 0; i < accessories.Count; i++)
        {
            accessories[i].OnBattleBegan(this, onWhom_battleBoy);
        }
    }

    /// <summary>
    /// Same as OnBattleBegan, but for the start of each turn.
    /// </summary>
    public void OnBattleTurnBegan(BattleOoblet onWhom_battleBoy)
    {
        if (accessories == null)
            return;
        for (int i = 0; i < accessories.Count; i++)
        {
            accessories[i].OnTurnBegan(this, onWhom_battleBoy);
        }
    }

    /// <summary>
    /// The target is read before XP is added, and XP is capped at it, so one call raises at most
    /// one level and any surplus is lost. Example: target 100, XP 90, amt 25 gives 115, which is
    /// capped to 100; LevelUp then runs and XP becomes 0.
    /// </summary>
    public void ApplyXPEarned(int amt)
    {
        int target = oobletType.XPTargetForNextMobletLevel(level);
        XP += amt;

        if (XP > target)
            XP = target;

        if (XP == target)
        {
            LevelUp();
        }
    }

    /// <summary>
    /// Replaces the whole accessory list rather than adding to it. Returns null when called on a
    /// non-instanced object, and otherwise returns this so calls can be chained.
    /// </summary>
    public OobletStats RandomizeAccessories(int percentAccessoryChance = 0)
    {
        if (!hasBeenInstanced)
        {
            Debug.LogWarning($"you didn't instantiate the stats first dum dum");
            return null;
        }

        // One roll per accessory type, so at most one accessory of each type can be added.
        int accessoryTypeCount = System.Enum.GetValues(typeof(OobletAccessory.AccessoryType)).Length;
        List<OobletAccessory> newAccessories = new List<OobletAccessory>();
        for (int i = 0; i < accessoryTypeCount; i++)
        {
            // Each accessory type rolls percentAccessoryChance on its own. A car that passes its
            // roll is then kept only 25% of the time, so at 40% the real car chance is 10%.
            bool getBaby = i == (int)OobletAccessory.AccessoryType.car;
            bool dice = HelperMonkey.PercentBasedChance(percentAccessoryChance, 100);
            if (getBaby && dice)
            {
                if (HelperMonkey.PercentBasedChance(75, 100))
                    dice = false;
            }
            if(dice)
            {
                OobletAccessory.AccessoryType type = (OobletAccessory.AccessoryType)i;
				newAccessories.Add(OobletLibrary.Get().RandomAccessoryOfType(type));
            }
        }
        this.accessories = newAccessories;

        return this;
    }

    /// <summary>
    /// Makes a single roll. On success it picks one accessory from possibleAccessories; if that
    /// type is already worn, it replaces the worn one in place, and otherwise it appends the pick.
    /// </summary>
    public void RandomizeAccessories(OobletAccessory[] possibleAccessories, int percentAccessoryChance = 0)
    {
        if (!hasBeenInstanced)
        {
            Debug.LogWarning($"you didn't instantiate the stats first dum dum");
            return;
        }
        if (!HelperMonkey.PercentBasedChance(percentAccessoryChance, 100))
            return;
        
        OobletAccessory acc = possibleAccessories[UnityEngine.Random.Range(0, possibleAccessories.Length)];
        bool match = false;
        for (int i = 0; i < (accessories == null ? 0 : accessories.Count); i++)
        {
            if (accessories[i].type == acc.type)
            {
                match = true;
                accessories[i] = acc;
            }
        }
        if (!match)
        {
            accessories.Add(acc);
        }
    }

    /// <summary>
    /// Needs a world object. Accessory visuals are refreshed first, then the controller takes on
    /// the behaviour for the current status. Only a player-owned follower is handed to the player
    /// as a follow target. The other statuses leave the current behaviour as it is.
    /// </summary>
    public void RefreshBehaviour()
    {
        if(oobletInWorld == null)
        {
            return;
        }

        RefreshAccessoryVisuals();
        
        switch (status)
        {
            case Status.following:
                FollowBaby followBabyComponent = OC().BecomeOobletOfType<FollowBaby>();
                if (belongsToPlayer)
                {
                    Player.instance.FetchTarget(followBabyComponent);
                    followBabyComponent.doFollow = true;
                }
                break;
            case Status.atHome:
                OC().BecomeOobletOfType<HomeBuddy>();
                break;
            case Status.oobcoop_new:
            case Status.workingAtProcessor:
                OC().BecomeOobletOfType<WorkOoblet>();
                break;
            case Status.oobcoop:
            case Status.questing:
            case Status.wildOoblet:
            case Status.npcfollowing:
            default:
                break;
        }

    }

    /// <summary>
    /// Returns null unless the ooblet is assigned to a coop or processor. The first lookup is
    /// cached. That lookup can also reset status to atHome as a side effect.
    /// </summary>
    public TileStuff.TileObject_Furniture MyCoop()
    {
        if(AssignedToCoopOrProcessor())
        {
            if(cached_coop == null)
            {
                cached_coop = FindCoopOrProcessor();
            }

            return cached_coop;
        }

        return null;
    }

    /// <summary>
    /// Scans tiles for a coop or processor that lists this ooblet. If none is found, status falls
    /// back to atHome, so later calls to MyCoop return null without searching again.
    /// </summary>
    private TileStuff.TileObject_Furniture FindCoopOrProcessor()
    {
        var tile = ManagerSingleton<TileStuff.TileManager>.I().FindTile(TileIsOobcoopAndThisOoblet);
        if(tile == null)
        {
            status = Status.atHome;
            return null;
        }
        if (tile != null)
        {
            return tile.FurnitureData();
        }

        return null;
    }

    /// <summary>
    /// A tile matches only when it holds furniture whose item is tagged as oobcoop or processor and
    /// whose assigned-ooblet array contains this exact instance (compared by reference).
    /// </summary>
    private bool TileIsOobcoopAndThisOoblet(TileStuff.TileData tile)
    {
        if (tile.status != TileStuff.TileStatus.furniture)
            return false;

        var furniture = tile.FurnitureData();
        if (furniture == null || furniture.item == null)
            return false;

        if (!furniture.item.IsTaggedAs(ItemTag.oobcoop) && !furniture.item.IsTaggedAs(ItemTag.processor))
            return false;

        if (furniture.oobcoop_assignedOoblets == null)
            return false;

        for (int i = 0; i < furniture.oobcoop_assignedOoblets.Length; i++)
        {
            if (furniture.oobcoop_assignedOoblets[i] == this)
                return true;
        }

        return false;
    }

    public bool EnoughEgoToBattle()
    {
        return true;
    }

   

    /// <summary>
    /// Returns null when there is no accessory list, and otherwise a possibly empty array. Each
    /// accessory appends its own actions to the shared list in list order.
    /// </summary>
    public BattleMove_New.BattleMoveAction[] AdditionalMoveActionsFromAccessory(bool unfriendlyMove)
    {
        if (accessories == null) return null;
        List<BattleMove_New.BattleMoveAction> actions = new List<BattleMove_New.BattleMoveAction>();
        for (int i = 0; i < accessories.Count; i++)
        {
            accessories[i].GetAdditionalMoveAction(actions, unfriendlyMove);
        }
        return actions.ToArray();
    }


    public TextObject[] GetWorkComment()
    {
        return PlayerOoblet.OobletJob.GetWorkComment(this, job);
    }

    /// <summary>
    /// Sum of every worn accessory's bonus. The result is 0 when nothing is worn.
    /// </summary>
    public float GetAdditionalChanceOfGleamy()
    {
        float addition = 0f;
        for (int i = 0; i < (accessories == null ? 0 : accessories.Count); i++)
        {
            addition += accessories[i].GetAdditionalChanceOfGleamy();
        }

        return addition;
    }

    /// <summary>
    /// Only increments the level, resets XP and logs the statistic. Moves are not unlocked here;
    /// see UnlockNextMove.
    /// </summary>
    public void LevelUp()
    {
        level++;
        XP = 0;
        var I = ManagerSingleton<Stats.Statistics>.I();
        I.LogAction(Stats.ActionType.levelUpOoblet, 1);
    }

    /// <summary>
    /// Re-dresses a UI slot only if it has already been spawned. Unlike UIOoblet, this method never
    /// spawns one. Clearing comes before placing so old accessory meshes don't stack.
    /// </summary>
    public void RefreshUIAccessories(int index)
    {
        if (uiOoblet == null || uiOoblet.Length == 0)
        {
            return;
        }
        if (uiOoblet[index] == null)
            return;
        ClearAccessoryVisuals(UIOoblet(index).uiOoblet.transform);
        PlaceAccessoryVisuals(UIOoblet(index).uiOoblet.transform, oobletType.variations[(int)rarity].BodyMeshes(), true);
        UIOoblet(index).RenderOnUILayer();
    }

    /// <summary>
    /// The cache array is allocated with maxLevel (10) slots. A slot spawns once, and later calls
    /// return the cached object whatever flags they pass, so useStencilShader and the other flags
    /// only take effect on the first call for that slot.
    /// </summary>
    public UIOoblet UIOoblet(int index = 0, bool renderAsGleamyIfApplicable = false, bool useStencilShader = false, bool allowParticles = false)
    {
        if (uiOoblet == null || uiOoblet.Length == 0)
        {
            uiOoblet = new UIOoblet[maxLevel];
        }
        if (uiOoblet[index] != null)
            return uiOoblet[index];
        uiOoblet[index] = oobletType.SpawnUIMoblet(this, renderAsGleamyIfApplicable, allowParticles);
        uiOoblet[index].ToggleStencilShader(useStencilShader);
        return uiOoblet[index];
    }

    public OobletStats Clone()
    {
        // Calling this on an instanced copy returns the same object. Otherwise the copy gets a
        // random name and a fresh instance of the species' ideal moveset, not a copy of this
        // object's moveSet.
        if (hasBeenInstanced)
            return this;
        var inst = Instantiate(this);
        inst.NickName = inst.oobletType.RandomOobletName(true);
        inst.hasBeenInstanced = true;
        var moveClone = Instantiate(oobletType.idealMoveSet);
        inst.moveSet = moveClone;
        return inst;
    }

    /// <summary>
    /// Weighted pick over the range [0, sum). Example with 179, 20, 1: the total is 200; values
    /// 0–178 give common, 179–198 give unusual, and 199 gives gleamy, a 1-in-200 chance.
    /// </summary>
    public static OobletSpeciesData.SpeciesVariation.Rarity GetRarLikely(int commonVal, int unusualVal, int gleamyVal)
    {
        int random = UnityEngine.Random.Range(0, commonVal + unusualVal + gleamyVal);

        if (random >= commonVal)
        {
            if (random >= commonVal + unusualVal)
            {
                return OobletSpeciesData.SpeciesVariation.Rarity.gleamy;
            }

            return OobletSpeciesData.SpeciesVariation.Rarity.unusual;
        }

        return OobletSpeciesData.SpeciesVariation.Rarity.common;
    }

    public static OobletSpeciesData.SpeciesVariation.Rarity GetRarLikely()
    {
        return GetRarLikely(179, 20, 1);
    }

    public static int[] GetNormalLikelies()
    {
        // A new array on every call, so GetRandomRarity can overwrite entries without affecting
        // later calls. The weights give 1 gleamy in 400.
        return new int[] { 359, 40, 1 };
    }

    public static OobletSpeciesData.SpeciesVariation.Rarity GetRandomRarity(bool forceGleamy, bool forceNotGleamy)
    {
        int[] likelies = GetNormalLikelies();

        if (forceNotGleamy)
        {
            likelies[2] = 0;
        }
        // Applied after forceNotGleamy, so when both flags are set the result is always gleamy.
        if (forceGleamy)
        {
            likelies[0] = 0;
            likelies[1] = 0;
            likelies[2] = 100;
        }

        return GetRarLikely(likelies[0], likelies[1], likelies[2]);
    }

    public void RandomizeVariation(bool forceGleamy = false, bool forceNotGleamy = false)
    {
        rarity = GetRandomRarity(forceGleamy, forceNotGleamy);
    }

    /// <summary>
    /// Expects at least three weights, in the order common, unusual, gleamy.
    /// </summary>
    public void RandomizeVariation_CustomLikelies(int[] likelies)
    {
        rarity = GetRarLikely(likelies[0], likelies[1], likelies[2]);
    }
    
    /// <summary>
    /// Clears every accessory type's hooks, not only the worn ones. Shoes use two hooks, or four on
    /// quadStack rigs. Clearing shoes or a car also resets the controller's height offset and walk;
    /// a car additionally resets the idle and makes the rider get out first. A car hook is created
    /// if it is missing.
    /// </summary>
    public void ClearAccessoryVisuals(Transform ooblet)
    {
        int enumCount = System.Enum.GetValues(typeof(OobletAccessory.AccessoryType)).Length;
        for (int i = 0; i < enumCount; i++)
        {
            OobletAccessory.AccessoryType type = (OobletAccessory.AccessoryType)i;
            int amt = 1;
            if (type == OobletAccessory.AccessoryType.shoes)
            {
                amt += 1;
                if (GetRigType() == OobletSpeciesData.RigType.quadStack)
                {
                    amt = 4;
                }
                if(ooblet.TryGetComponent<OobletController>(out var controller))
                {
                    controller.SetHeightOffset(0);
                    controller.OverrideCurrentWalk(OobletLibrary.Get().standardWalk);
                }
            }
            if(type == OobletAccessory.AccessoryType.car)
            {
                Transform ride = GetAccessoryHook(ooblet, type);

                if (ride.childCount > 0)
                {
                    if(ride.GetChild(0).TryGetComponent<Oobmobile>(out var oobmobile))
                    {
                        oobmobile.GetOut(ooblet);
                    }
                }

                if (ooblet.TryGetComponent<OobletController>(out var controller))
                {
                    controller.SetHeightOffset(0);
                    controller.OverrideCurrentWalk(OobletLibrary.Get().standardWalk);
                    controller.OverrideIdle(OobletLibrary.Get().standardIdles[0], 1);
                }
            }

            // An even p is the left hook. Back-leg shoe hooks are cleared for quadStack rigs, as
            // placing uses them there.
            for (int p = 0; p < amt; p++)
            {
                bool isLeftHook = p % 2 == 0;
                bool useBackLeg = p > 1;
                Transform hook = GetAccessoryHook(ooblet, type, isLeftHook, useBackLeg);
                if (hook != null)
                {
                    int childCount = hook.childCount;
                    // Destroy takes effect only at the end of the frame, so childCount and the
                    // child indices stay valid throughout this loop.
                    for (int c = 0; c < childCount; c++)
                    {
                        GameObject.Destroy(hook.GetChild(c).gameObject);
                    }
                }
                else
                {
                    Debug.Log("no hook found");
                    Debug.Log(ooblet.gameObject.name);
                }
            }

        }
    }

    /// <summary>
    /// Placement uses the status-based override list. UI slots 0 and 1 are refreshed even when
    /// there is no world object.
    /// </summary>
    public void RefreshAccessoryVisuals()
    {
        if (oobletInWorld != null)
        {
            ClearAccessoryVisuals(oobletInWorld.transform);
            PlaceAccessoryVisuals(oobletInWorld.transform, oobletType.variations[(int)rarity].BodyMeshes(), true);
        }
        RefreshUIAccessories(0);
        RefreshUIAccessories(1);
    }

    public Transform GetAccessoryHook(Transform ooblet, OobletAccessory.AccessoryType type, bool getLeftIfShoe = true, bool getBackLegIfShoe = false)
    {
        // Hooks are looked up in this order: the generic accessoryHooks path, then a per-type
        // fallback. A car falls back to a "ride" child, which is created when absent, so the car
        // lookup never returns null.
        Transform hook = ooblet.Find($"root/accessoryHooks/{type}");
        if (hook == null && type == OobletAccessory.AccessoryType.wand)
        {
            hook = ooblet.Find("root/leftArm/wand");
        }
        if (hook == null && type == OobletAccessory.AccessoryType.shoes)
        {
            hook = GetShoeHook(ooblet, getLeftIfShoe, getBackLegIfShoe);
        }
        if (hook == null && type == OobletAccessory.AccessoryType.car)
        {
            hook = ooblet.Find($"ride");
            if(hook == null)
            {
                var newRideRoot = new GameObject("ride").transform;
                newRideRoot.SetParent(ooblet, false);
                hook = newRideRoot;
            }
        }
        return hook;
    }

    /// <summary>
    /// Front-leg paths are tried from the deepest bone outward, and the first one found wins. Back
    /// legs have a single path. Returns null if nothing matches.
    /// </summary>
    public Transform GetShoeHook(Transform ooblet, bool isLeftLeg, bool backLeg = false)
    {
        Transform hook = null;
        if (isLeftLeg)
        {
            string[] paths;
            if(!backLeg)
            {
                paths = new string[] { "root/leftLeg/leftLowerLeg/leftFoot/leftShoeHook", "root/leftLeg/leftLowerLeg/leftShoeHook", "root/leftLeg/leftShoeHook" };
            }
            else
            {
                paths = new string[] { "root/leftBackLeg/backleftShoeHook" };
            }
             
            foreach (string p in paths)
            {
                hook = ooblet.Find(p);
                if(hook != null)
                {
                    break;
                }
            }
        }
        else
        {
			string[] paths;
			if (!backLeg)
			{
				paths = new string[] { "root/rightLeg/rightLowerLeg/rightFoot/rightShoeHook", "root/rightLeg/rightLowerLeg/rightShoeHook", "root/rightLeg/rightShoeHook" };
			}
			else
			{
				paths = new string[] { "root/rightBackLeg/backrightShoeHook" };
			}

			foreach (string p in paths)
            {
                hook = ooblet.Find(p);
                if (hook != null)
                {
                    break;
                }
            }
        }

        return hook;
    }

    /// <summary>
    /// Flags every player ooblet as belonging to the player. The flags are set on the other stats
    /// objects but their known-flag is not, so each of them still runs this scan on its own first
    /// lookup.
    /// </summary>
    private void MarkPlayerOoblets()
    {
        for (int i = 0; i < ManagerSingleton<OobletManager>.I().playerOoblets.Count; i++)
        {
            ManagerSingleton<OobletManager>.I().playerOoblets[i].stats.belongsToPlayer = true;
        }
    }

    /// <summary>
    /// A non-player ooblet always shows its own accessories. A player ooblet working in a coop
    /// shows the library's worker set (a separate set for species without hands), and one at a
    /// processor shows the processor set, in place of what it actually wears.
    /// </summary>
    private List<OobletAccessory> GetOverrideAccesories()
    {
        if (!belongsToPlayer_known)
        {
            MarkPlayerOoblets();
            belongsToPlayer_known = true;
        }

        if (!belongsToPlayer)
        {
            return accessories;
        }

        switch (status)
        {
            case Status.oobcoop:
            case Status.oobcoop_new:

                if(!oobletType.noHands)
                {
                    return OobletLibrary.Get().workerAccessories;
                }
                else
                {
                    return OobletLibrary.Get().workerAccessories_noHand;
                }
                
            case Status.workingAtProcessor:
                return OobletLibrary.Get().processorAccessories;
            default:
                return accessories;
        }
    }

    public void PlaceAccessoryVisuals(Transform ooblet, Mesh[] bodyMeshes, bool customOverride = false)
    {
        List<OobletAccessory> accessoriesToRender;
        if(!customOverride)
        {
            accessoriesToRender = accessories;
        }
        else
        {
            accessoriesToRender = GetOverrideAccesories();
        }

        // Gets the chosen list before any placement begins.
        BirthdayEvent.PlaceBirthdayHat(accessoriesToRender, this);

        MeshFilter tiltAnchor = null;
        try
        {
            // A missing "root" child throws here. The error is logged with the ooblet's name and
            // then rethrown.
            tiltAnchor = ooblet.transform.Find("root").GetComponent<MeshFilter>();
        }
        catch(System.Exception e)
        {
            Debug.LogError("Couldn't get mesh filter on " + (ooblet == null ? "<null>" : ooblet.name), ooblet);
            throw e;
        }

        int _maybelogs_bodyMeshReplacement = 0;

        OobletAccessory _maybelogs_wandApplied = null;
 
        for (int i = 0; i < (accessoriesToRender == null ? 0 : accessoriesToRender.Count); i++)
        {
            OobletAccessory accessory = accessoriesToRender[i];
            if (accessory == null)
                continue;
            var type = accessory.type;
            if(type == OobletAccessory.AccessoryType.wand)
            {
                _maybelogs_wandApplied = accessory;
            }
            OobletAccessory.IndividualOobletTransformOverride @override = accessory.CheckForTransformOverride(this);
            // An override marked as unpermitted skips this accessory entirely, so it gets no
            // height offset, no hooks and no wand record.
            if (@override != null && @override.unPermittedOnThisOoblet)
            {
                continue;
            }
            int amt = 1;
            if (type == OobletAccessory.AccessoryType.shoes)
            {
                amt += 1;
                if (GetRigType() == OobletSpeciesData.RigType.quadStack)
                {
                    amt = 4;
                }
                // The height offset comes from the override when the override sets one, and
                // otherwise from the accessory. Only the SKATE walk type changes the walk.
                if (ooblet.TryGetComponent<OobletController>(out var controller))
                {
                    var _override = accessory.CheckForTransformOverride(this);
                    float r =
                        _override != null && _override.overrideVerticalOffset ? _override.verticalOffset : accessory.verticalOffset;
                    controller.SetHeightOffset(r);

                    if(accessory.oobletShoesWalk == OobletAccessory.OobletWalkType.SKATE) 
                    {
                        controller.OverrideCurrentWalk(OobletLibrary.Get().skating);
                    }
                }
            }
            // j indexes the hooks: even values are left, values above 1 are back legs. A hook that
            // can't be found is logged and skipped, and the loop carries on with the next one.
            for (int j = 0; j < amt; ++j)
            {
                bool isLeftHook = j % 2 == 0;
                bool useBackLeg = j > 1;

                Transform hook = GetAccessoryHook(ooblet, type, isLeftHook, useBackLeg);
                if (hook == null)
                {
                    Debug.LogWarning("no hook found " + oobletType.species.ToString() + " " + accessory.name);
                    continue;
                }
                GameObject spawned;
                if (accessory.usesPrefab)
                {
                    spawned = Instantiate(accessory.prefab);
                    spawned.transform.SetParent(hook, false);
                    spawned.transform.localPosition += accessory.posOffset;
                }
                else
                {
                    if (accessory.useReplacementTexture)
                    {
                        spawned = HelperMonkey.MakeMesh(accessory.mesh, accessory.replacementTexture);
                    }
                    else
                    {
                        spawned = HelperMonkey.MakeMesh(accessory.mesh);
                    }
                    spawned.transform.SetParent(hook, false);
                    spawned.transform.localPosition += accessory.posOffset;
                }
                if (type == OobletAccessory.AccessoryType.car)
                {
                    if (spawned.TryGetComponent<Oobmobile>(out var oobmobile))
                    {
                        oobmobile.GetIn(ooblet);
                    }
                    else
                    {
                        Debug.LogError("No Oobmobile found on: " + accessory.name);
                    }
                }
                if (@override != null)
                {
                    if (@override.overrideTransform)
                    {
                        @override.transform.ApplyLocal(spawned.transform);
                    }
                    // The last non-zero swapRootMesh seen among all placed accessories decides the
                    // body mesh below.
                    if (@override.swapRootMesh != 0)
                    {
                        _maybelogs_bodyMeshReplacement = @override.swapRootMesh;
                    }
                }

                // Only the front-right copy (j == 1) is mirrored across x in scale and position.
                // On quadStack rigs the back-right copy (j == 3) keeps its unmirrored transform.
                if (j == 1)
                {
                    spawned.transform.localScale = new Vector3(-spawned.transform.localScale.x, spawned.transform.localScale.y, spawned.transform.localScale.z);
                    spawned.transform.localPosition = new Vector3(-spawned.transform.localPosition.x, spawned.transform.localPosition.y, spawned.transform.localPosition.z);
                }

            }

        }

        // Only the last wand in the list is recorded on the controller, and only if the target has
        // an OobletController.
        if(_maybelogs_wandApplied)
        {
            var controller = ooblet.GetComponent<OobletController>();

            if(controller != null)
                controller.wornWand = _maybelogs_wandApplied;
        }

        // A replacement index of 0 leaves the toggle off, so hidden parts stay visible and the
        // mesh at index 0 is used.
        RenderBodyWithHiddenBits(tiltAnchor, _maybelogs_bodyMeshReplacement != 0, _maybelogs_bodyMeshReplacement, bodyMeshes);

        // OC reads the world object, not the ooblet parameter, so a UI render also refreshes the
        // world ooblet's shader when one exists.
        if(OC() != null)
        {
            OC().RefreshEmissiveShader();
        }
    }

    /// <summary>
    /// Nothing happens if there are no body meshes. For tud and legsy only parts are hidden; the
    /// mesh is not swapped. For whirlitzer and xanaboo the mesh is swapped and a part is hidden.
    /// Other species only get the mesh swap. The index wraps by modulo, so index 5 with three
    /// meshes selects mesh 2.
    /// </summary>
    public void RenderBodyWithHiddenBits(MeshFilter bodyMeshFilter, bool toggle, int replacementIndex, Mesh[] bodyMeshes)
    {
        if (bodyMeshes == null || bodyMeshes.Length == 0)
        {
            return;
        }

        if (oobletType.species == OobletSpecies.tud)
        {
            bodyMeshFilter.transform.Find("leftAntenna").gameObject.SetActive(!toggle);
            bodyMeshFilter.transform.Find("rightAntenna").gameObject.SetActive(!toggle);
            return;
        }

        if(oobletType.species == OobletSpecies.legsy)
        {
            bodyMeshFilter.transform.Find("tuft").gameObject.SetActive(!toggle);
            return;
        }

        if(oobletType.species == OobletSpecies.whirlitzer)
        {
            bodyMeshFilter.sharedMesh = bodyMeshes[replacementIndex % bodyMeshes.Length];
            bodyMeshFilter.transform.Find("whirlitzer_spinner").gameObject.SetActive(!toggle);
            return;
        }

        if(oobletType.species == OobletSpecies.xanaboo)
        {
            bodyMeshFilter.sharedMesh = bodyMeshes[replacementIndex % bodyMeshes.Length];
            bodyMeshFilter.transform.Find("flower").gameObject.SetActive(!toggle);
            return;
        }

        bodyMeshFilter.sharedMesh = bodyMeshes[replacementIndex % bodyMeshes.Length];

        return;
    }

    /// <summary>
    /// Returns the first accessory of the given type, or null if there is no list or no match.
    /// </summary>
    public OobletAccessory WornAccessoryOfType(OobletAccessory.AccessoryType t)
    {
        if (accessories == null)
            return null;
        
        for (int i = 0; i < accessories.Count; i++)
        {
            if (accessories[i].type == t)
            {
                return accessories[i];
            }
        }

        return null;
    }

    public void ToggleAccessory_Debug(OobletAccessory itm)
    {
        // Wearing the same item again takes it off. Otherwise the new item is added before the old
        // one of the same type is removed, and each step runs the accessory's OnAdd or OnRemove
        // hook.
        var alreadyWornAcc = WornAccessoryOfType(itm.type);
        if (alreadyWornAcc == itm)
        {
            accessories.Remove(alreadyWornAcc);
            alreadyWornAcc.OnRemove(this);
            RefreshAccessoryVisuals();
        }
        else
        {
            accessories.Add(itm);
            itm.OnAdd(this);
            if (alreadyWornAcc != null)
            {
                accessories.Remove(alreadyWornAcc);
                alreadyWornAcc.OnRemove(this);
            }
            RefreshAccessoryVisuals();
        }
    }

    public void WearAccessory(OobletAccessory itm, InventoryCell fromCell)
    {
        // Wearing an item that is already worn does nothing. Otherwise one item is taken from the
        // source cell when one is given.
        var alreadyWornAcc = WornAccessoryOfType(itm.type);
        if (alreadyWornAcc == itm)
            return;
        bool hadWornOne = false;
        if (alreadyWornAcc != null)
        {
            hadWornOne = true;
        }
        if (fromCell != null)
            fromCell.ConsumeOne();
        
        accessories.Add(itm);
        itm.OnAdd(this);

        // The displaced accessory goes back to the player's inventory only when this is a current
        // follower or home buddy. It goes to the source cell, or else to an empty cell.
        if (hadWornOne && accessories != null)
        {
            accessories.Remove(alreadyWornAcc);
            alreadyWornAcc.OnRemove(this);
            if (IsPlayerOoblet())
                InventoryManager.PlayerInv().AddToThisCellIfPossible(alreadyWornAcc, fromCell != null ? fromCell : InventoryManager.PlayerInv().GetEmptyCell());
        }
        RefreshAccessoryVisuals();
    }

    public void UnWearAccessory(OobletAccessory acc, bool allowAddToInventory = true)
    {
        if (acc == null)
            return;
        // Unity's overloaded equality treats a destroyed object as null, so this returns early
        // when the stats asset has been destroyed.
        if (this == null)
            return;
        accessories.Remove(acc);
        acc.OnRemove(this);
        // Only a current follower or home buddy returns the item to the player's inventory, and
        // only when the caller allows it.
        if (IsPlayerOoblet() && allowAddToInventory)
        {
            ManagerSingleton<InventoryManager>.I().playerInventory.Add(acc);
        }
        RefreshAccessoryVisuals();
    }

    private bool IsPlayerOoblet()
    {
        // Coop and processor workers are in neither list, so they don't count as player ooblets
        // here.
        var follows = ManagerSingleton<OobletManager>.I().GetCurrentFollowBabies_Stats();
        follows.AddRange(ManagerSingleton<OobletManager>.I().GetHomeBuddies_Stats());
        return follows.Contains(this);
    }

    public int GetRigIndex()
    {
        return (int)oobletType.rigType;
    }

    public OobletSpeciesData.RigType GetRigType()
    {
        return oobletType.rigType;
    }

    //SAVEABLE-----------------
    public int savedIndex { get; set; }
    public bool isSaved { get; set; }
    /// <summary>
    /// Always true for this class. The actual serialization is delegated to
    /// OobSave.OobletStats_Save in Save below.
    /// </summary>
    public bool isImportantInstance => true;
    public void Save(OobSave.NewSaveManager saveManager)
    {
        new OobSave.OobletStats_Save().Save(saveManager, this);
    }
}
