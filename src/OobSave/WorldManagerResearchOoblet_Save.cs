/*
 * Stores a research ooblet as two ints, its species and rarity enum values, and casts them back on
 * load into a passed or new ResearchOoblet.
 */
using UnityEngine;

namespace OobSave
{
	[System.Serializable]
	public class WorldManagerResearchOoblet_Save : SaveyDavey
	{
		public int  species;
		public int  rarity;

		public override void Save(NewSaveManager sm, SaveableClass source)
		{
			if (source.isSaved) return;

			WorldManager.ResearchOoblet sc = source as WorldManager.ResearchOoblet;
			this.species =  (int)sc.species;
			this.rarity  =  (int)sc.rarity;
 
			sc.savedIndex =
			sm.SaveThis<WorldManagerResearchOoblet_Save>(SD().listOfWorldManagerResearchOoblet, this);
			sm.LogSavedFile(source);
		}
		public override void Load(SaveableClass d = null)
		{
			if (isLoaded) return;

			WorldManager.ResearchOoblet sc = d as WorldManager.ResearchOoblet;
			if (sc == null) sc = new WorldManager.ResearchOoblet();
		// The casts do not check range, so a stored int with no named member loads as an unnamed
		// enum value.
		sc.species = (OobletSpecies)this.species;
		sc.rarity  = (OobletSpeciesData.SpeciesVariation.Rarity)this.rarity;
			this.loaded = sc;
			this.isLoaded = true;
		}
	}
}
