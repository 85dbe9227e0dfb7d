/*
 * Copies a SystemToggle's boolean switches into a serializable record and back. Save copies each
 * flag, passes the record to sm.SaveThis and keeps the returned value as the toggle's savedIndex;
 * Load writes the flags into a passed or new SystemToggle and marks the record loaded. No object
 * references are involved, so this record needs no other saved objects in order to load.
 */
using UnityEngine;

namespace OobSave
{
	[System.Serializable]
	public class SystemToggle_Save : SaveyDavey
	{
		public bool deleteItems;
		public bool energyDeplete;
		public bool staminaDeplete;
		public bool weedsRocksAndJunk;
		public bool wildGrowth;
		public bool sleep          ;
		public bool sleepForDuration          ;
		public bool energyHUD      ;
		public bool pickupStuff;
		public bool grumboire;
		public bool wildOobletsChallenge;
		public bool danceBarn;
		public bool collectGarbage;
		public bool till;
		public bool removeWeeds;
		public bool dubblesSign;

		public override void Save(NewSaveManager sm, SaveableClass source)
		{
			// Returns early for a source already marked saved, so it is not stored a second time.
			if (source.isSaved) return;

			SystemToggle sc = source as SystemToggle;
			this.energyDeplete			= sc.energyDeplete;
			this.staminaDeplete			= sc.staminaDeplete;
			this.weedsRocksAndJunk			= sc.weedsRocksAndJunk;
			this.wildGrowth					= sc.wildGrowth;
			this.sleep                      = sc.sleep;
			this.sleepForDuration                      = sc.sleepForDuration;
			this.energyHUD                  = sc.energyHUD;
			this.pickupStuff                = sc.pickupStuff;
			this.grumboire					= sc.grumboire;
			this.wildOobletsChallenge		= sc.wildOobletsChallenge;
			this.danceBarn					= sc.danceBarn;
			this.collectGarbage				= sc.collectGarbage;
			this.till						= sc.till;
			this.removeWeeds				= sc.removeWeeds;
			this.dubblesSign				= sc.dubblesSign;

			sc.savedIndex =
			sm.SaveThis<SystemToggle_Save>(SD().listOfSystemToggle, this);
			sm.LogSavedFile(source);
		}

		public override void Load(SaveableClass d = null)
		{
			if (isLoaded) return;

			SystemToggle sc = d as SystemToggle;
				// Without a target, a new SystemToggle is built and filled.
				if (sc == null) sc = new SystemToggle();
			sc.energyDeplete = this.energyDeplete;
			sc.staminaDeplete = this.staminaDeplete;
			sc.weedsRocksAndJunk = this.weedsRocksAndJunk;
			sc.wildGrowth = this.wildGrowth;
			sc.sleep                      = this.sleep;
			sc.sleepForDuration                      = this.sleepForDuration;
			sc.energyHUD                  = this.energyHUD;
			sc.pickupStuff                  = this.pickupStuff;
			sc.grumboire					= this.grumboire;
			sc.wildOobletsChallenge			= this.wildOobletsChallenge;
			sc.danceBarn					= this.danceBarn;
			sc.collectGarbage				= this.collectGarbage;
			sc.till							= this.till;
			sc.removeWeeds					= this.removeWeeds;
			sc.dubblesSign					= this.dubblesSign;

			// Load ends here with no OnLoad call; the toggle receives only the copied flag values.
			this.loaded = sc;
			this.isLoaded = true;
		}
	}
}
