/*
 * Saves a Stats.LoggedOoblet by storing its species and each rarity in its list as enum ints, and
 * its count and seen flag as plain values. Load rebuilds the rarity list in the same order.
 */
using System;
using System.Collections.Generic;
using Stats;

namespace OobSave
{
    [Serializable]
    public class StatsLoggedOoblet_Save : SaveyDavey
    {
        public int species;
        public int[] rarities;
        public int totalCount;
        public bool everSeenInWorld;

        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            if (source.isSaved)
                return;

            var thisdata = source as Stats.LoggedOoblet;

            this.species = (int)thisdata.species;
            // A null rarity list is saved as an empty array; with no rarities the length is 0 and
            // the loop below does nothing.
            this.rarities = new int[thisdata.rarities == null ? 0 : thisdata.rarities.Count];
            for (int i = 0; i < this.rarities.Length; i++)
            {
                this.rarities[i] = (int)thisdata.rarities[i];
            }
            this.totalCount = thisdata.totalCount;
            this.everSeenInWorld = thisdata.everSeenInWorld;
            thisdata.savedIndex = sm.SaveThis(SD().listOfStatsLoggedOoblet, this);
            sm.LogSavedFile(source);
        }

        public override void Load(SaveableClass d = default)
        {
            if (isLoaded)
                return;

            var data = d as Stats.LoggedOoblet;
            if (data == null)
                data = new Stats.LoggedOoblet();

            data.species = (OobletSpecies)this.species;
            // Load always makes a new list, so a null saved array and an empty one both come back
            // as an empty list rather than null.
            data.rarities = new List<OobletSpeciesData.SpeciesVariation.Rarity>();
            for (int i = 0; i < (this.rarities == null ? 0 : this.rarities.Length); i++)
            {
                data.rarities.Add((OobletSpeciesData.SpeciesVariation.Rarity)this.rarities[i]);
            }
            data.totalCount = this.totalCount;
            data.everSeenInWorld = this.everSeenInWorld;

            this.loaded = data;
            isLoaded = true;

        }
    }
}
