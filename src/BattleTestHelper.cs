/*
 * An asset holding ooblet templates for the player side and the opponent side. Each template
 * becomes OobletStats in one of two ways: a clone of stats stored outright, or a build from the
 * species' first default stats with the chosen rarity, level, moves, accessories and permit.
 * BattleData.FillPadderEnemy_Ooblet adds such stats to a battle as an enemy.
 */
using UnityEngine;

public class BattleTestHelper : ScriptableObject
{
    [System.Serializable]
    public class OobletTemplateHelper
    {
        public bool justUseStats;
        public OobletStats stats;

        public OobletSpecies species;
        public OobletSpeciesData.SpeciesVariation.Rarity rarity;
        public int level;

        public bool hasDrivingPermit;
        public OobletAccessory[] accessories;

        public OobletStats GetStats(bool justForVis = false)
        {
            // The species check comes first, so a template with no species returns null even when
            // justUseStats is set.
            if (species == OobletSpecies.none)
            {
                Debug.LogError("this shouldn't happen");
                return null;
            }

            if (justUseStats)
                return stats.Clone();


            OobletStats newStats = OobletLibrary.Get().GetOobletType(species).defaultStats[0].Clone();
            newStats.rarity = rarity;
            newStats.level = level;
            // For display only, the move set is left null; otherwise it is the species' cloned
            // move set for this level.
            newStats.moveSet = justForVis ? null : OobletLibrary.Get().GetOobletType(species).ClonedMovesetForLevel(newStats.level, !justForVis);
            newStats.accessories = HelperMonkey.ArrayToList(accessories);
            if (hasDrivingPermit)
                newStats.hasDrivingPermit = hasDrivingPermit;

            return newStats;
        }

        public OobletTemplateHelper RandForTournament()
        {
            // Picks a random entry from the tournament list and falls back to shrumbo when it
            // yields none. Level and accessories keep their current values, and the method returns
            // this for chaining.
            species = OobletLibrary.Get().AppropriateOoblets_ForTournament()[Random.Range(0, OobletLibrary.Get().AppropriateOoblets_ForTournament().Count)];
            if (species == OobletSpecies.none)
                species = OobletSpecies.shrumbo;
            rarity = OobletStats.GetRarLikely();
            return this;
        }

        public OobletTemplateHelper DebugForTournament(OobletSpecies spec, OobletSpeciesData.SpeciesVariation.Rarity rar)
        {
            species = spec;
            rarity = rar;
            // The level is fixed at 3 regardless of species or rarity.
            level = 3;
            return this;
        }
    }


    public OobletTemplateHelper[] playerOobies;
    public OobletTemplateHelper[] opponentOobies;
}
