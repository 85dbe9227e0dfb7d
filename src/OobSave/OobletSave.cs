/*
 * Converts ooblet, time, patoot, player shop and quest objects to and from serializable mirror
 * classes derived from SaveyDavey. Save copies fields off a SaveableClass source, where present
 * turning object references into ints through the NewSaveManager and asset references into strings
 * through GetRef. It then registers the mirror with SaveThis into a per-type list from SD() and
 * stores the returned value as the source's savedIndex. Load reverses this. It fills the passed
 * instance, or a new one when none of the right type is given, resolves ints against the same
 * per-type lists, and publishes the result through loaded and isLoaded. Every Save returns early
 * when the source's isSaved flag is set, and every Load returns early when isLoaded is already
 * set.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace OobSave
{
/// <summary>
/// Holds OobletManager state as plain values. Ooblet collections become int arrays from the save
/// manager, guest owner names become a string array, and the wildlands species history becomes an
/// int array of enum values.
/// </summary>
[Serializable] public class OobletManager_Save : SaveyDavey
{
	public bool oobletsAreImmortal;
	public bool disableCooldowns;
	public bool opponentsAlwaysSkip;
	public bool skipFatigue;
	public bool disableCriticalMissAndDodge;
	public bool playerWonLastBattle;
	public NPCName playerLastBattledWhom;
	public int[] playerOoblets;
	public int[] guestOoblets;
	public string[] guestOobOwners;
	public int[] depositedOobletsInWildlands;
	public int hidingWildlandsOoblet;
	public int[] wildlandsHistory;
	public bool rehomeIntroductionOccured;
	public bool wildlandsUIOpened;
	public override void Save(NewSaveManager sm, SaveableClass source)
	{
		// If source is null, reading isSaved throws. The catch logs it and falls through, and the
		// main try below then fails on the first field read and logs "Save error", so nothing is
		// registered.
		try
		{
            bool isSaved = source.isSaved;
			if (isSaved)
			{
				return;
			}
		}
		catch (Exception sourceEx)
		{
			Debug.LogError(string.Format("Save error (source): {0}", sourceEx));
		}
		checked
		{
			try
			{
				// `as` gives null for a source of another type, so the next line throws and the
				// outer catch abandons the whole copy.
				OobletManager oobletManager = source as OobletManager;
				playerWonLastBattle = oobletManager.playerWonLastBattle;
				playerLastBattledWhom = oobletManager.playerLastBattledWhom;
				// Both ooblet lists are stored as PlayerOoblet references, and Load resolves both
				// against the same listOfPlayerOoblet.
				playerOoblets = sm.GetSavedObjects_FromList<PlayerOoblet>(oobletManager.playerOoblets);
				guestOoblets = sm.GetSavedObjects_FromList<PlayerOoblet>(oobletManager.guestOoblets);
				// A null list stays null rather than becoming an empty array. Load relies on this
				// to leave the target's guestOobOwners untouched.
				guestOobOwners = ((oobletManager.guestOobOwners == null) ? null : oobletManager.guestOobOwners.ToArray());
				depositedOobletsInWildlands = sm.GetSavedObjects_FromList<OobletStats>(oobletManager.depositedOobletsInWildlands);
				hidingWildlandsOoblet = sm.GetSaved(oobletManager.hidingWildlandsOoblet);
				// A null history becomes a zero-length array. Each species is kept as its enum's
				// int value, so a history of three species becomes an int[3].
				wildlandsHistory = new int[(oobletManager.wildlandsHistory == null) ? 0 : oobletManager.wildlandsHistory.Count];
				for (int i = 0; i < wildlandsHistory.Length; i++)
				{
					wildlandsHistory[i] = (int)oobletManager.wildlandsHistory[i];
				}
				rehomeIntroductionOccured = oobletManager.rehomeIntroductionOccured;
				wildlandsUIOpened = oobletManager.wildlandsUIOpened;
				// Failures in registration are logged as "(end)". The fields already copied above
				// remain on this object.
				try
				{
					oobletManager.savedIndex = sm.SaveThis<OobletManager_Save>(SD().listOfOobletManager, this);
					sm.LogSavedFile(source);
				}
				catch (Exception endEx)
				{
					Debug.LogError(string.Format("Save error (end): {0}", endEx));
				}
			}
			catch (Exception ex)
			{
				Debug.LogError(string.Format("Save error: {0}", ex));
			}
		}
	}

	public override void Load(SaveableClass d = null)
	{
		bool alreadyLoaded = isLoaded;
		if (!alreadyLoaded)
		{
			checked
			{
				try
				{
					// A null d, or one that is not an OobletManager, gets a fresh GameObject
					// carrying a new OobletManager component to fill instead.
					OobletManager oobletManager = d as OobletManager;
					bool isMissing = oobletManager == null;
					if (isMissing)
					{
						oobletManager = new GameObject().AddComponent<OobletManager>();
					}
					// If any assignment here throws, the later fields keep whatever the target
					// already held, but the publishing step below still runs.
					try
					{
						NewSaveManager newSaveManager = SM();
						NewSaveManager.AllSaveableData allSaveableData = SD();
						oobletManager.playerWonLastBattle = playerWonLastBattle;
						oobletManager.playerLastBattledWhom = playerLastBattledWhom;
						oobletManager.playerOoblets = newSaveManager.GetLoadedObjects_ToList<PlayerOoblet, PlayerOoblet_Save>(playerOoblets, allSaveableData.listOfPlayerOoblet);
						oobletManager.guestOoblets = newSaveManager.GetLoadedObjects_ToList<PlayerOoblet, PlayerOoblet_Save>(guestOoblets, allSaveableData.listOfPlayerOoblet);
                        // A null saved array leaves the target's existing guestOobOwners list in
                        // place, unlike wildlandsHistory below, which is always replaced.
                        if(guestOobOwners != null)
                        {
                            oobletManager.guestOobOwners = new List<string>();
                            for (int i = 0; i < guestOobOwners.Length; i++)
                            {
                                oobletManager.guestOobOwners.Add(guestOobOwners[i]);
                            }
                        }
						oobletManager.depositedOobletsInWildlands = newSaveManager.GetLoadedObjects_ToList<OobletStats, OobletStats_Save>(depositedOobletsInWildlands, allSaveableData.listOfOobletStats);
						// The single hidden ooblet resolves against listOfOobletStats, the same
						// list used for the deposited ooblets on the line above.
						oobletManager.hidingWildlandsOoblet = newSaveManager.GetLoadedObject<OobletStats, OobletStats_Save>(hidingWildlandsOoblet, allSaveableData.listOfOobletStats);
						// Always a new list, so a null or empty saved array yields an empty
						// history. Each int is cast back to OobletSpecies.
						oobletManager.wildlandsHistory = new List<OobletSpecies>();
						for (int j = 0; j < ((wildlandsHistory == null) ? 0 : wildlandsHistory.Length); j++)
						{
							oobletManager.wildlandsHistory.Add((OobletSpecies)wildlandsHistory[j]);
						}
						oobletManager.rehomeIntroductionOccured = rehomeIntroductionOccured;
						oobletManager.wildlandsUIOpened = wildlandsUIOpened;
					}
					catch (Exception fieldEx)
					{
						Debug.LogError(string.Format("Load error (2): {0}", fieldEx));
					}
					// loaded and isLoaded are set before OnLoad. If OnLoad throws, the object
					// still counts as loaded, and a later Load call returns at the guard.
					try
					{
						loaded = oobletManager;
						isLoaded = true;
						oobletManager.OnLoad();
					}
					catch (Exception finishEx)
					{
						Debug.LogError(string.Format("Load error (3): {0}", finishEx));
					}
				}
				catch (Exception ex)
				{
					Debug.LogError(string.Format("Load error (1): {0}", ex));
				}
			}
		}
	}

	public OobletManager_Save()
	{
	}
}

/// <summary>
/// Mirror of an OobletStats asset. The species and accessories are stored as reference strings, the
/// move set as a saved-object int, and the rarity and status enums as ints.
/// </summary>
[Serializable] public class OobletStats_Save : SaveyDavey
{
	public bool hasBeenInstanced;
	public string oobletType;
	public int level;
	public int XP;
	public int moveSet;
	public bool dead;
	public int rarity;
	public int status;
	public string nickName;
	public string[] accessories;
	public int[] workDone;
	public int embiggened_state;
	public bool pmt;
	public string name;
	public override void Save(NewSaveManager sm, SaveableClass source)
	{
		try
		{
            bool isSaved = source.isSaved;
			if (isSaved)
			{
				return;
			}
		}
		catch (Exception sourceEx)
		{
			Debug.LogError(string.Format("Save error (source): {0}", sourceEx));
		}
		checked
		{
			try
			{
				OobletStats oobletStats = source as OobletStats;
				hasBeenInstanced = oobletStats.hasBeenInstanced;
				// GetRef turns the species data into a string. Load turns it back with LoadRef and
				// a cast to OobletSpeciesData.
				oobletType = GetRef(oobletStats.oobletType);
				level = oobletStats.level;
				XP = oobletStats.XP;
				moveSet = sm.GetSaved(oobletStats.moveSet);
				dead = oobletStats.dead;
				// Enums are kept as ints. The cast back on load accepts any int, even one that
				// matches no defined member.
				rarity = (int)oobletStats.rarity;
				status = (int)oobletStats.status;
				nickName = oobletStats.nickName;
				accessories = GetRefs_FromList(oobletStats.accessories);
				// The array reference is assigned, not copied, so this object and the OobletStats
				// share one array.
				workDone = oobletStats.workDone;
				embiggened_state = oobletStats.embiggened_state;
				// The short field pmt holds hasDrivingPermit, and Load maps it back the same way.
				pmt = oobletStats.hasDrivingPermit;
				name = oobletStats.name;
				try
				{
					oobletStats.savedIndex = sm.SaveThis<OobletStats_Save>(SD().listOfOobletStats, this);
					sm.LogSavedFile(source);
				}
				catch (Exception endEx)
				{
					Debug.LogError(string.Format("Save error (end): {0}", endEx));
				}
			}
			catch (Exception ex)
			{
				Debug.LogError(string.Format("Save error: {0}", ex));
			}
		}
	}

	public override void Load(SaveableClass d = null)
	{
		bool alreadyLoaded = isLoaded;
		if (!alreadyLoaded)
		{
			checked
			{
				try
				{
					// OobletStats is a ScriptableObject, so a missing one is made with
					// CreateInstance rather than new.
					OobletStats oobletStats = d as OobletStats;
					bool isMissing = oobletStats == null;
					if (isMissing)
					{
						oobletStats = ScriptableObject.CreateInstance<OobletStats>();
						// The name is set right away, so a new instance carries its saved name
						// even if the field block below fails partway.
						oobletStats.name = name;
					}
					NewSaveManager newSaveManager = SM();
					NewSaveManager.AllSaveableData allSaveableData = SD();
					try
					{
						oobletStats.hasBeenInstanced = hasBeenInstanced;
						// If LoadRef returns an object of another type, this cast throws
						// InvalidCastException. The "(2)" catch logs it, and every field after it
						// stays unset.
						oobletStats.oobletType = (OobletSpeciesData)LoadRef(oobletType);
						oobletStats.level = level;
						oobletStats.XP = XP;
						// The move set int resolves against listOfBattleMoveSet through the same
						// save manager.
						oobletStats.moveSet = newSaveManager.GetLoadedObject<BattleMoveSet, BattleMoveSet_Save>(moveSet, allSaveableData.listOfBattleMoveSet);
						oobletStats.dead = dead;
						oobletStats.rarity = (OobletSpeciesData.SpeciesVariation.Rarity)rarity;
						oobletStats.status = (OobletStats.Status)status;
						oobletStats.nickName = nickName;
						oobletStats.accessories = LoadRefs_ToList<OobletAccessory>(accessories);
						oobletStats.workDone = workDone;
						oobletStats.embiggened_state = embiggened_state;
						oobletStats.hasDrivingPermit = pmt;
						oobletStats.name = name;
					}
					catch (Exception fieldEx)
					{
						Debug.LogError(string.Format("Load error (2): {0}", fieldEx));
					}
					try
					{
						loaded = oobletStats;
						isLoaded = true;
						oobletStats.OnLoad();
					}
					catch (Exception finishEx)
					{
						Debug.LogError(string.Format("Load error (3): {0}", finishEx));
					}
				}
				catch (Exception ex)
				{
					Debug.LogError(string.Format("Load error (1): {0}", ex));
				}
			}
		}
	}

	public OobletStats_Save()
	{
	}
}


/// <summary>
/// Holds a day and a time as ints. This class has no try blocks, so any exception, such as a null
/// source at the isSaved read, reaches the caller.
/// </summary>
[Serializable] public class OobletsTime_Save : SaveyDavey
{
	public int day;
	public int time;
	public override void Save(NewSaveManager sm, SaveableClass source)
	{
		bool isSaved = source.isSaved;
		if (!isSaved)
		{
			OobletsTime oobletsTime = source as OobletsTime;
			day = oobletsTime.day;
			time = oobletsTime.time;
			oobletsTime.savedIndex = sm.SaveThis<OobletsTime_Save>(SD().listOfOobletsTime, this);
			sm.LogSavedFile(source);
		}
	}

	public override void Load(SaveableClass d = null)
	{
		bool alreadyLoaded = isLoaded;
		if (!alreadyLoaded)
		{
			OobletsTime oobletsTime = d as OobletsTime;
			bool isMissing = oobletsTime == null;
			if (isMissing)
			{
				// OobletsTime is created with new when d is null or of another type.
				oobletsTime = new OobletsTime();
			}
			oobletsTime.day = day;
			oobletsTime.time = time;
			loaded = oobletsTime;
			isLoaded = true;
		}
	}

	public OobletsTime_Save()
	{
	}
}

/// <summary>
/// Holds a patoot's type string, its status enum as an int and its Vector3 position by value.
/// </summary>
[Serializable] public class PatootsPatootDat_Save : SaveyDavey
{
	public string type;
	public int status;
	public Vector3 lastKnownPosition;
	public override void Save(NewSaveManager sm, SaveableClass source)
	{
		bool isSaved = source.isSaved;
		if (!isSaved)
		{
			Patoots.PatootDat patootDat = source as Patoots.PatootDat;
			type = patootDat.type;
			status = (int)patootDat.status;
			lastKnownPosition = patootDat.lastKnownPosition;
			patootDat.savedIndex = sm.SaveThis<PatootsPatootDat_Save>(SD().l_patootDat, this);
			sm.LogSavedFile(source);
		}
	}

	public override void Load(SaveableClass d = null)
	{
		bool alreadyLoaded = isLoaded;
		if (!alreadyLoaded)
		{
			Patoots.PatootDat patootDat = d as Patoots.PatootDat;
			bool isMissing = patootDat == null;
			if (isMissing)
			{
				patootDat = new Patoots.PatootDat();
			}
            _ = SM();
            _ = SD();
			patootDat.type = type;
			// The int is cast back to PatootDat.Status whether or not it names a defined member.
			patootDat.status = (Patoots.PatootDat.Status)status;
			patootDat.lastKnownPosition = lastKnownPosition;
			loaded = patootDat;
			isLoaded = true;
		}
	}

	public PatootsPatootDat_Save()
	{
	}
}

/// <summary>
/// Holds the manager's myPatoots list as ints from the save manager. Load resolves them against
/// l_patootDat, the list PatootsPatootDat_Save registers into.
/// </summary>
[Serializable] public class PatootsPatootManager_Save : SaveyDavey
{
	public int[] patoots;
	public override void Save(NewSaveManager sm, SaveableClass source)
	{
		bool isSaved = source.isSaved;
		if (!isSaved)
		{
			Patoots.PatootManager patootManager = source as Patoots.PatootManager;
			patoots = sm.GetSavedObjects_FromList<Patoots.PatootDat>(patootManager.myPatoots);
			patootManager.savedIndex = sm.SaveThis<PatootsPatootManager_Save>(SD().l_patootMgr, this);
			sm.LogSavedFile(source);
		}
	}

	public override void Load(SaveableClass d = null)
	{
		bool alreadyLoaded = isLoaded;
		if (!alreadyLoaded)
		{
			Patoots.PatootManager patootManager = d as Patoots.PatootManager;
			if (patootManager == null)
			{
				// A missing manager gets a fresh GameObject with a new PatootManager component.
				patootManager = new GameObject().AddComponent<Patoots.PatootManager>();
			}
			NewSaveManager newSaveManager = SM();
			NewSaveManager.AllSaveableData allSaveableData = SD();
			patootManager.myPatoots = newSaveManager.GetLoadedObjects_ToList<Patoots.PatootDat, PatootsPatootDat_Save>(patoots, allSaveableData.l_patootDat);
			loaded = patootManager;
			isLoaded = true;
		}
	}
}

/// <summary>
/// Save writes only the stats reference as an int. Load resolves that int against
/// listOfOobletStats, the list OobletStats_Save registers into.
/// </summary>
[Serializable] public class PlayerOoblet_Save : SaveyDavey
{
	public int stats;
	public int happiness;
	public override void Save(NewSaveManager sm, SaveableClass source)
	{
		bool isSaved = source.isSaved;
		if (!isSaved)
		{
			PlayerOoblet playerOoblet = source as PlayerOoblet;
			stats = sm.GetSaved(playerOoblet.stats);
			playerOoblet.savedIndex = sm.SaveThis<PlayerOoblet_Save>(SD().listOfPlayerOoblet, this);
			sm.LogSavedFile(source);
		}
	}

	public override void Load(SaveableClass d = null)
	{
		bool alreadyLoaded = isLoaded;
		if (!alreadyLoaded)
		{
			PlayerOoblet playerOoblet = d as PlayerOoblet;
			bool isMissing = playerOoblet == null;
			if (isMissing)
			{
				playerOoblet = new PlayerOoblet();
			}
			playerOoblet.stats = SM().GetLoadedObject<OobletStats, OobletStats_Save>(stats, SD().listOfOobletStats);
			loaded = playerOoblet;
			isLoaded = true;
		}
	}

	public PlayerOoblet_Save()
	{
	}
}
/// <summary>
/// Holds a shop event day. Its item array is stored as reference strings via GetRefs_FromArray, and
/// Load rebuilds a CollectableItem array from them.
/// </summary>
[Serializable] public class PlayerShopManagerShopEventDay_Save : SaveyDavey
{
	public string dayName;
	public string eventClassType;
	public string[] eventItems;
	public override void Save(NewSaveManager sm, SaveableClass source)
	{
		bool isSaved = source.isSaved;
		if (!isSaved)
		{
			PlayerShopManager.ShopEventDay shopEventDay = source as PlayerShopManager.ShopEventDay;
			dayName = shopEventDay.dayName;
			eventClassType = shopEventDay.eventClassType;
			eventItems = GetRefs_FromArray(shopEventDay.eventItems);
			shopEventDay.savedIndex = sm.SaveThis<PlayerShopManagerShopEventDay_Save>(SD().listOfPlayerShopManagerShopEventDay, this);
			sm.LogSavedFile(source);
		}
	}

	public override void Load(SaveableClass d = null)
	{
		bool alreadyLoaded = isLoaded;
		if (!alreadyLoaded)
		{
			PlayerShopManager.ShopEventDay shopEventDay = d as PlayerShopManager.ShopEventDay;
			bool isMissing = shopEventDay == null;
			if (isMissing)
			{
				shopEventDay = new PlayerShopManager.ShopEventDay();
			}
			shopEventDay.dayName = dayName;
			shopEventDay.eventClassType = eventClassType;
			shopEventDay.eventItems = LoadRefs_ToArray<CollectableItem>(eventItems);
			loaded = shopEventDay;
			isLoaded = true;
		}
	}

	public PlayerShopManagerShopEventDay_Save()
	{
	}
}
/// <summary>
/// Holds one purchase record. The sold item is kept as a reference string and the purchase type as
/// an int.
/// </summary>
[Serializable] public class PlayerShopManagerShopPurchaseEntry_Save : SaveyDavey
{
	public string soldItem;
	public int amount;
	public int purchaseType;
	public bool prefered;
	public bool eventItem;
	public int gummiesPrice;
	public int xpAmount;
	public override void Save(NewSaveManager sm, SaveableClass source)
	{
		bool isSaved = source.isSaved;
		if (!isSaved)
		{
			PlayerShopManager.ShopPurchaseEntry shopPurchaseEntry = source as PlayerShopManager.ShopPurchaseEntry;
			soldItem = GetRef(shopPurchaseEntry.soldItem);
			amount = shopPurchaseEntry.amount;
			purchaseType = (int)shopPurchaseEntry.purchaseType;
			prefered = shopPurchaseEntry.prefered;
			eventItem = shopPurchaseEntry.eventItem;
			gummiesPrice = shopPurchaseEntry.gummiesPrice;
			xpAmount = shopPurchaseEntry.xpAmount;
			shopPurchaseEntry.savedIndex = sm.SaveThis<PlayerShopManagerShopPurchaseEntry_Save>(SD().listOfPlayerShopManagerShopPurchaseEntry, this);
			sm.LogSavedFile(source);
		}
	}

	public override void Load(SaveableClass d = null)
	{
		bool alreadyLoaded = isLoaded;
		if (!alreadyLoaded)
		{
			PlayerShopManager.ShopPurchaseEntry shopPurchaseEntry = d as PlayerShopManager.ShopPurchaseEntry;
			bool isMissing = shopPurchaseEntry == null;
			if (isMissing)
			{
				shopPurchaseEntry = new PlayerShopManager.ShopPurchaseEntry();
			}
			// This throws InvalidCastException if LoadRef yields something that is not a
			// CollectableItem. There is no try here, so the exception reaches the caller and
			// isLoaded stays false.
			shopPurchaseEntry.soldItem = (CollectableItem)LoadRef(soldItem);
			shopPurchaseEntry.amount = amount;
			shopPurchaseEntry.purchaseType = (PlayerShopManager.ShopPurchaseType)purchaseType;
			shopPurchaseEntry.prefered = prefered;
			shopPurchaseEntry.eventItem = eventItem;
			shopPurchaseEntry.gummiesPrice = gummiesPrice;
			shopPurchaseEntry.xpAmount = xpAmount;
			loaded = shopPurchaseEntry;
			isLoaded = true;
		}
	}

	public PlayerShopManagerShopPurchaseEntry_Save()
	{
	}
}

/// <summary>
/// Holds the player shop's levels, flags and decor references, plus its customer, visitor, purchase
/// and weekly event collections.
/// </summary>
[Serializable] public class PlayerShopManager_Save : SaveyDavey
{
	public int playerShopXP;
	public int playerShopLevel;
	public int upgradePoints;
	public int basePriceBoostLvl;
	public int ringupBoostLvl;
	public bool shopEventUnlockedI;
	public bool shopEventUnlockedII;
	public bool shopEventUnlockedIII;
	public bool didDisplayTut;
	public bool didUpgradeTut;
	public bool didEventTut;
	public string shopFlooring;
	public string shopWallpaper;
	public int[] validShopDisplays;
	public Vector3[] validWanderTiles;
	public bool shopOpenedToday;
	public bool shopIsOpen;
	public bool shopActuallyClosed;
	public int[] peopleInShop;
	public int[] checkoutQueue;
	public int[] todaysVisitors;
	public int[] purchaseHistory;
	public int[] thisWeeksEvents;
	public override void Save(NewSaveManager sm, SaveableClass source)
	{
		bool isSaved = source.isSaved;
		if (!isSaved)
		{
			PlayerShopManager playerShopManager = source as PlayerShopManager;
			playerShopXP = playerShopManager.playerShopXP;
			playerShopLevel = playerShopManager.playerShopLevel;
			upgradePoints = playerShopManager.upgradePoints;
			basePriceBoostLvl = playerShopManager.basePriceBoostLvl;
			ringupBoostLvl = playerShopManager.ringupBoostLvl;
			shopEventUnlockedI = playerShopManager.shopEventUnlockedI;
			shopEventUnlockedII = playerShopManager.shopEventUnlockedII;
			shopEventUnlockedIII = playerShopManager.shopEventUnlockedIII;
			didDisplayTut = playerShopManager.didDisplayTut;
			didUpgradeTut = playerShopManager.didUpgradeTut;
			didEventTut = playerShopManager.didEventTut;
			// Flooring and wallpaper are stored as reference strings and cast back to
			// DecorativeItem on load.
			shopFlooring = GetRef(playerShopManager.shopFlooring);
			shopWallpaper = GetRef(playerShopManager.shopWallpaper);
			validShopDisplays = sm.GetSavedObjects_FromList<ShopDisplayPoints>(playerShopManager.validShopDisplays);
			// Vector3 values are copied into a new array. A null list stays null so that Load
			// leaves the target's list alone.
			validWanderTiles = ((playerShopManager.validWanderTiles == null) ? null : playerShopManager.validWanderTiles.ToArray());
			shopOpenedToday = playerShopManager.shopOpenedToday;
			shopIsOpen = playerShopManager.shopIsOpen;
			shopActuallyClosed = playerShopManager.shopActuallyClosed;
			// peopleInShop and checkoutQueue are both CustomerState references, and Load resolves
			// both against listOfCustomerState.
			peopleInShop = sm.GetSavedObjects_FromList<CustomerState>(playerShopManager.peopleInShop);
			checked
			{
				checkoutQueue = sm.GetSavedObjects_FromList<CustomerState>(playerShopManager.checkoutQueue);
				// A null visitor list becomes a zero-length array. Each NPCName is stored as its
				// int value.
				todaysVisitors = new int[(playerShopManager.todaysVisitors == null) ? 0 : playerShopManager.todaysVisitors.Count];
				for (int i = 0; i < todaysVisitors.Length; i++)
				{
					todaysVisitors[i] = (int)playerShopManager.todaysVisitors[i];
				}
				purchaseHistory = sm.GetSavedObjects_FromList<PlayerShopManager.ShopPurchaseEntry>(playerShopManager.purchaseHistory);
				// The array variant keeps thisWeeksEvents an array, matching
				// GetLoadedObjects_ToArray in Load.
				thisWeeksEvents = sm.GetSavedObjects_FromArray<PlayerShopManager.ShopEventDay>(playerShopManager.thisWeeksEvents);
				// Registration comes only after every child reference above has been turned into
				// an int.
				playerShopManager.savedIndex = sm.SaveThis<PlayerShopManager_Save>(SD().listOfPlayerShopManager, this);
				sm.LogSavedFile(source);
			}
		}
	}

	public override void Load(SaveableClass d = null)
	{
		bool alreadyLoaded = isLoaded;
		if (!alreadyLoaded)
		{
			PlayerShopManager playerShopManager = d as PlayerShopManager;
			if (playerShopManager == null)
			{
				// A missing manager gets a fresh GameObject with a new PlayerShopManager
				// component.
				playerShopManager = new GameObject().AddComponent<PlayerShopManager>();
			}
			NewSaveManager newSaveManager = SM();
			NewSaveManager.AllSaveableData allSaveableData = SD();
			playerShopManager.playerShopXP = playerShopXP;
			playerShopManager.playerShopLevel = playerShopLevel;
			playerShopManager.upgradePoints = upgradePoints;
			playerShopManager.basePriceBoostLvl = basePriceBoostLvl;
			playerShopManager.ringupBoostLvl = ringupBoostLvl;
			playerShopManager.shopEventUnlockedI = shopEventUnlockedI;
			playerShopManager.shopEventUnlockedII = shopEventUnlockedII;
			playerShopManager.shopEventUnlockedIII = shopEventUnlockedIII;
			playerShopManager.didDisplayTut = didDisplayTut;
			playerShopManager.didUpgradeTut = didUpgradeTut;
			playerShopManager.didEventTut = didEventTut;
			playerShopManager.shopFlooring = (DecorativeItem)LoadRef(shopFlooring);
			playerShopManager.shopWallpaper = (DecorativeItem)LoadRef(shopWallpaper);
			playerShopManager.validShopDisplays = newSaveManager.GetLoadedObjects_ToList<ShopDisplayPoints, ShopDisplayPoints_Save>(validShopDisplays, allSaveableData.listOfShopDisplayPoints);
			checked
			{
				// A null saved array leaves the target's existing validWanderTiles untouched.
				if (validWanderTiles != null)
				{
					playerShopManager.validWanderTiles = new List<Vector3>();
					for (int i = 0; i < validWanderTiles.Length; i++)
					{
						playerShopManager.validWanderTiles.Add(validWanderTiles[i]);
					}
				}
				playerShopManager.shopOpenedToday = shopOpenedToday;
				playerShopManager.shopIsOpen = shopIsOpen;
				playerShopManager.shopActuallyClosed = shopActuallyClosed;
				playerShopManager.peopleInShop = newSaveManager.GetLoadedObjects_ToList<CustomerState, CustomerState_Save>(peopleInShop, allSaveableData.listOfCustomerState);
				playerShopManager.checkoutQueue = newSaveManager.GetLoadedObjects_ToList<CustomerState, CustomerState_Save>(checkoutQueue, allSaveableData.listOfCustomerState);
				// The visitor list is always replaced, so a null saved array yields an empty list.
				playerShopManager.todaysVisitors = new List<NPCName>();
				for (int j = 0; j < ((todaysVisitors == null) ? 0 : todaysVisitors.Length); j++)
				{
					playerShopManager.todaysVisitors.Add((NPCName)todaysVisitors[j]);
				}
				playerShopManager.purchaseHistory = newSaveManager.GetLoadedObjects_ToList<PlayerShopManager.ShopPurchaseEntry, PlayerShopManagerShopPurchaseEntry_Save>(purchaseHistory, allSaveableData.listOfPlayerShopManagerShopPurchaseEntry);
				// This rebuilds an array, not a list, from the ints written by
				// GetSavedObjects_FromArray.
				playerShopManager.thisWeeksEvents = newSaveManager.GetLoadedObjects_ToArray<PlayerShopManager.ShopEventDay, PlayerShopManagerShopEventDay_Save>(thisWeeksEvents, allSaveableData.listOfPlayerShopManagerShopEventDay);
				loaded = playerShopManager;
				isLoaded = true;
			}
		}
	}
}

/// <summary>
/// Holds a quest board order. Wanted items are reference strings and wanted amounts an int array.
/// The generated quest and the expiry time are stored as saved-object ints.
/// </summary>
[Serializable] public class QuestBoardQuest_Save : SaveyDavey
{
	public string orderFrom;
	public string[] wanted_itm;
	public int[] wanted_amt;
	public bool accepted;
	public int payment;
	public int generatedQuest;
	public string orderFrom_id;
	public int orderTier;
	public int expireTime;
	public override void Save(NewSaveManager sm, SaveableClass source)
	{
		try
		{
            // A null source makes this read throw. The catch logs it, and the main try then fails
            // on the first field copy.
            bool isSaved = source.isSaved;
			if (isSaved)
			{
				return;
			}
		}
		catch (Exception sourceEx)
		{
			Debug.LogError(string.Format("Save error (source): {0}", sourceEx));
		}
		checked
		{
			try
			{
				QuestBoardQuest questBoardQuest = source as QuestBoardQuest;
				wanted_itm = GetRefs_FromArray(questBoardQuest.wanted_itm);
				// The amounts array reference is shared with the quest, not copied.
				wanted_amt = questBoardQuest.wanted_amt;
				accepted = questBoardQuest.accepted;
				payment = questBoardQuest.payment;
				generatedQuest = sm.GetSaved(questBoardQuest.generatedQuest);
				orderFrom_id = questBoardQuest.orderFrom_id;
				orderTier = questBoardQuest.orderTier;
				// The expiry is saved as a separate OobletsTime object, and Load resolves it
				// against listOfOobletsTime.
				expireTime = sm.GetSaved(questBoardQuest.expireTime);
				try
				{
					questBoardQuest.savedIndex = sm.SaveThis<QuestBoardQuest_Save>(SD().listOfQuestBoardQuest, this);
					sm.LogSavedFile(source);
				}
				catch (Exception endEx)
				{
					Debug.LogError(string.Format("Save error (end): {0}", endEx));
				}
			}
			catch (Exception ex)
			{
				Debug.LogError(string.Format("Save error: {0}", ex));
			}
		}
	}

	public override void Load(SaveableClass d = null)
	{
		bool alreadyLoaded = isLoaded;
		if (!alreadyLoaded)
		{
			checked
			{
				try
				{
					QuestBoardQuest questBoardQuest = d as QuestBoardQuest;
					bool isMissing = questBoardQuest == null;
					if (isMissing)
					{
						// A plain new QuestBoardQuest is used when d is null or of another type.
						questBoardQuest = new QuestBoardQuest();
					}
					NewSaveManager newSaveManager = SM();
					NewSaveManager.AllSaveableData allSaveableData = SD();
					try
					{
						questBoardQuest.wanted_itm = LoadRefs_ToArray<CollectableItem>(wanted_itm);
						questBoardQuest.wanted_amt = wanted_amt;
						questBoardQuest.accepted = accepted;
						questBoardQuest.payment = payment;
						// The generated quest int resolves against listOfQuestStatus, the same
						// list DailyChallenge uses for its quest.
						questBoardQuest.generatedQuest = newSaveManager.GetLoadedObject<QuestStatus, QuestStatus_Save>(generatedQuest, allSaveableData.listOfQuestStatus);
						questBoardQuest.orderFrom_id = orderFrom_id;
						questBoardQuest.orderTier = orderTier;
						questBoardQuest.expireTime = newSaveManager.GetLoadedObject<OobletsTime, OobletsTime_Save>(expireTime, allSaveableData.listOfOobletsTime);
					}
					catch (Exception fieldEx)
					{
						Debug.LogError(string.Format("Load error (2): {0}", fieldEx));
					}
					// As in the other loaders, the quest is published before OnLoad, so a throw
					// from OnLoad still leaves isLoaded true.
					try
					{
						loaded = questBoardQuest;
						isLoaded = true;
						questBoardQuest.OnLoad();
					}
					catch (Exception finishEx)
					{
						Debug.LogError(string.Format("Load error (3): {0}", finishEx));
					}
				}
				catch (Exception ex)
				{
					Debug.LogError(string.Format("Load error (1): {0}", ex));
				}
			}
		}
	}

	public QuestBoardQuest_Save()
	{
	}
}

/// <summary>
/// Holds a daily challenge. The template is a reference string, the quest a QuestStatus int, and
/// the difficulty and completion values are copied as they are.
/// </summary>
[Serializable] public class QuestManagerDailyChallenge_Save : SaveyDavey
{
    public string template;
	public int quest;
	public int difficulty;
    public bool totallyComplete;
	public override void Save(NewSaveManager sm, SaveableClass source)
	{
		bool isSaved = source.isSaved;
		if (!isSaved)
		{
			QuestManager.DailyChallenge dailyChallenge = source as QuestManager.DailyChallenge;
			template = GetRef(dailyChallenge.template);
			quest = sm.GetSaved(dailyChallenge.quest);
			difficulty = dailyChallenge.difficulty;
			totallyComplete = dailyChallenge.totallyComplete;
			dailyChallenge.savedIndex = sm.SaveThis<QuestManagerDailyChallenge_Save>(SD().listOfQuestManagerDailyChallenge, this);
			sm.LogSavedFile(source);
		}
	}

	public override void Load(SaveableClass d = null)
	{
		bool alreadyLoaded = isLoaded;
		if (!alreadyLoaded)
		{
			QuestManager.DailyChallenge dailyChallenge = d as QuestManager.DailyChallenge;
			bool isMissing = dailyChallenge == null;
			if (isMissing)
			{
				dailyChallenge = new QuestManager.DailyChallenge();
			}
			// The cast throws if LoadRef returns anything other than a DailyChallengeTemplate.
			// There is no try here, so the exception reaches the caller.
			dailyChallenge.template = (DailyChallengeTemplate)LoadRef(template);
			dailyChallenge.quest = SM().GetLoadedObject<QuestStatus, QuestStatus_Save>(quest, SD().listOfQuestStatus);
            dailyChallenge.difficulty = difficulty;
            dailyChallenge.totallyComplete = totallyComplete;
			loaded = dailyChallenge;
			isLoaded = true;
		}
	}
}


}
