/*
 * Records the state of one farm plot: tilling, water, crop flags, growth and harvest counters,
 * plus the tile it sits on and the crop it holds. Save stores the tile as a number from
 * sm.GetSaved and the crop as a string from GetRef; Load resolves the tile through
 * listOfTileStuffTileData and casts LoadRef's result back to CropData. Plain counters and flags
 * are copied unchanged in both directions.
 */
using UnityEngine;

namespace OobSave 
{
	[System.Serializable]
	public class TileStuffTileObject_Farm_Save : SaveyDavey 
	{
		/// <summary>
		/// Number for the owning tile in listOfTileStuffTileData, not the tile itself.
		/// </summary>
		public int tile;
		public bool tilled          ;
		public int wetness          ;
		public bool cropPlanted     ;
		public bool cropWilted      ;
		public bool cropFrozen      ;
		public int     beingWarmed;
		public int cropGrowthProgress    ;
		public int numberOfHarvests         ;
		/// <summary>
		/// Reference string for the planted crop asset, produced by GetRef.
		/// </summary>
		public string crop;
        public int rarityIfOoblet;
		public int cropRecoveryTimer;
		public  int bonus;
		public bool antiFreeze;

		public override void Save(NewSaveManager sm, SaveableClass source)
		{
			if (source.isSaved) return;

			TileStuff.TileObject_Farm sc = source as TileStuff.TileObject_Farm;
			this.tile = sm.GetSaved(sc.tile);
			this.tilled                 = sc.tilled;
			this.wetness                = sc.wetness;
			this.cropPlanted            = sc.cropPlanted;
			this.cropWilted             = sc.cropWilted;
			this.cropFrozen             = sc.cropFrozen;
			this.beingWarmed            = sc.beingWarmed;
			this.cropGrowthProgress     = sc.cropGrowthProgress;
			this.numberOfHarvests       = sc.numberOfHarvests;
			this.crop                   = GetRef(sc.crop);
			// Rarity is an enum stored as its int value; Load casts it back without a range check.
			this.rarityIfOoblet = (int)sc.rarityIfOoblet;
			this.cropRecoveryTimer = sc.cropRecoveryTimer;
			this.bonus = sc.bonus;
			this.antiFreeze = sc.antiFreeze;
 
			sc.savedIndex =
			sm.SaveThis<TileStuffTileObject_Farm_Save>(SD().listOfTileStuffTileObject_Farm, this);
			sm.LogSavedFile(source);
		}

		public override void Load(SaveableClass d = null)
		{
			if (isLoaded) return;

			TileStuff.TileObject_Farm sc = d as TileStuff.TileObject_Farm;
				// A new TileObject_Farm is filled when no target is given.
				if (sc == null) sc = new TileStuff.TileObject_Farm();

			sc.tile                     = SM().GetLoadedObject<TileStuff.TileData,TileStuffTileData_Save>(this.tile, SD().listOfTileStuffTileData);
			sc.tilled                   =    this.tilled;
			sc.wetness                  =    this.wetness;
			sc.cropPlanted              =    this.cropPlanted;
			sc.cropWilted               =    this.cropWilted;
			sc.cropFrozen               =    this.cropFrozen;
			sc.beingWarmed              =    this.beingWarmed;
			sc.cropGrowthProgress       =    this.cropGrowthProgress;
			sc.numberOfHarvests         =    this.numberOfHarvests;
			// The explicit cast throws InvalidCastException if LoadRef returns a non-null object
			// that is not CropData.
			sc.crop                     = (CropData)LoadRef(this.crop);
			sc.rarityIfOoblet           = (OobletSpeciesData.SpeciesVariation.Rarity)this.rarityIfOoblet;
			sc.cropRecoveryTimer  = this.cropRecoveryTimer;
			sc.bonus = this.bonus;
			sc.antiFreeze = this.antiFreeze;

			this.loaded = sc;
			this.isLoaded = true;
		}
	}
}
