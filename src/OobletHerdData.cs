/*
 * Describes a wild ooblet herd and builds its members. The instance GetOoblets picks one species
 * and one starting rarity from the biome, the herd's radius info and quest state. It passes them
 * to the static GetOoblets, which fills each member from the species' first default stats entry.
 * Each member is marked wild, set to level 3, and given the rarity and optional accessory. Any
 * path that leaves the species at none falls back to clomper.
 */
using System.Collections.Generic;
using UnityEngine;

public class OobletHerdData : ScriptableObject
{
    public Biome biome;

    public OobletSpecies specificSpecies;

    public NumberLibrary.Radius[] triggerRadii;

    public NumberLibrary.MinMaxInt quantity;
    public OobletAccessory accessory;
   
    [Tooltip("Instead of randomizing the whole herd, each ooblet's rarity is randomized.")]
    public bool randomizeRarityIndividually;
    
    [Tooltip("If true they will run away from the player and can't be battled.")]
    public bool timid;
    public Vector3[] runAroundPoints;
    public bool isEventChainHerd;

    public OobletStats[] GetOoblets(HerdLog _herd)
    {
        OobletSpecies s = OobletSpecies.none;
        bool randomizeRarity = randomizeRarityIndividually;
        bool disableIndividualGleamy = false;
        // Copies the range so the pantsabear branch can change it without altering the asset's own
        // quantity.
        NumberLibrary.MinMaxInt q = new NumberLibrary.MinMaxInt(quantity.min, quantity.max);
        OobletAccessory acc = accessory;
        SceneInfo.HerdRadius herdInfo = _herd.GetHerderRadius();

        // This general rarity stands unless a biome case replaces it.
        OobletSpeciesData.SpeciesVariation.Rarity rar = OobletStats.GetRandomRarity(false, false);

        switch (biome)
        {
            case Biome.forceSpecificSpecies:
                {
                    s = specificSpecies;
                    break;
                }
            
            case Biome.wildlands:
                {
                    // Each deposited ooblet's species is added twice and each history entry once.
                    // With one deposited clomper and one history pantsabear, clomper is picked 2
                    // times in 3. An empty list leaves the species none, so clomper is used.
                    List<OobletSpecies> inWildLandsLights = new List<OobletSpecies>();
                    if (ManagerSingleton<OobletManager>.I().depositedOobletsInWildlands != null)
                    {
                        for (int i = 0; i < ManagerSingleton<OobletManager>.I().depositedOobletsInWildlands.Count; i++)
                        {
                            inWildLandsLights.Add(ManagerSingleton<OobletManager>.I().depositedOobletsInWildlands[i].oobletType.species);
                            inWildLandsLights.Add(ManagerSingleton<OobletManager>.I().depositedOobletsInWildlands[i].oobletType.species);
                        }
                    }
                    if (ManagerSingleton<OobletManager>.I().wildlandsHistory != null)
                    {
                        for (int i = 0; i < ManagerSingleton<OobletManager>.I().wildlandsHistory.Count; i++)
                        {
                            inWildLandsLights.Add(ManagerSingleton<OobletManager>.I().wildlandsHistory[i]);
                        }
                    }
                    if (inWildLandsLights.Count != 0)
                    {
                        s = inWildLandsLights[Random.Range(0, inWildLandsLights.Count)];
                    }
                    // Wildlands herds always get common rarity, whatever the general roll gave.
                    rar = OobletSpeciesData.SpeciesVariation.Rarity.common;
                    break;
                }

            case Biome.pantsabearHill:
                {
                    // Both the glitched-scare and timid overrides produce a pantsabear herd with
                    // each member's rarity rolled separately. The Switch build gets 4 to 8 members
                    // and other builds get 10 to 20. An override matching none of the three values
                    // leaves the species none, so clomper is used.
                    if (herdInfo.timidOverride == SceneInfo.HerdRadius.TimidOverride.IF_GLITCHED_SCARE_PLAYER ||
                            herdInfo.timidOverride == SceneInfo.HerdRadius.TimidOverride.IS_TIMID)
                    {
                        s = OobletSpecies.pantsabear;
                        randomizeRarity = true;
                        disableIndividualGleamy = true;

                        if (DeveloperSettings.Get().buildType == DeveloperSettings.BuildType.Switch)
                        {
                            q.min = 4;
                            q.max = 8;
                        }
                        else
                        {
                            q.min = 10;
                            q.max = 20;
                        }
                    }
                    else if (herdInfo.timidOverride == SceneInfo.HerdRadius.TimidOverride.NOT_TIMID)
                    {
                        s = OobletLibrary.Get().GetRandomSpeciesForWorld(biome);
                    }

                    // Until the pantsabear hill event chain reaches done, the herd-wide rarity is
                    // re-rolled with the second flag set. This is the same flag the individual
                    // rolls use when gleamy is disabled.
                    if (ManagerSingleton<QuestManager>.I().pantsabearHill_state < EventChain_PantsabearHill.EventState.done)
                    {
                        rar = OobletStats.GetRandomRarity(false, true);
                    }

                    break;
                }

            case Biome.oobletIslands: 
                // With no active oobletIslands event chain instance, the species is none and falls
                // back to clomper.
                s = EventChain_OobletIslands.instance == null ? OobletSpecies.none : EventChain_OobletIslands.instance.GetActiveOobletSpecies();
                break;

            default:
                {
                    // Overrides are used only when their first entry is set. One random entry is
                    // then chosen, and if that entry is none it still falls back to clomper.
                    if (herdInfo == null || herdInfo.speciesOverrides == null || herdInfo.speciesOverrides.Length == 0 || herdInfo.speciesOverrides[0] == OobletSpecies.none)
                    {
                        s = OobletLibrary.Get().GetRandomSpeciesForWorld(biome);
                    }
                    else
                    {
                        s = herdInfo.speciesOverrides[HelperMonkey.RandomIndexFromArray(herdInfo.speciesOverrides)];
                    }
                    
                    rar = OobletStats.GetRarLikely(359, 80, 2);

                    break;
                }
        }

        if (s == OobletSpecies.none)
        {
            s = OobletSpecies.clomper;
        }

        return GetOoblets(s, rar, q, acc, randomizeRarity, disableIndividualGleamy);
    }

    public static OobletStats[] GetOoblets(OobletSpecies species, OobletSpeciesData.SpeciesVariation.Rarity rarity, NumberLibrary.MinMaxInt quantity, OobletAccessory accessory, bool randomizeRarityIndividually = false, bool disableIndividualGleamy = false)
    {
        // quantity.Get() sets the member count, and a count of 0 returns an empty array.
        OobletStats[] o = new OobletStats[quantity.Get()];
        for(int i = 0; i < o.Length; i++)
        {
            if (randomizeRarityIndividually)
            {
                if (!disableIndividualGleamy)
                {
                    rarity = OobletStats.GetRandomRarity(false, false);
                }
                else
                {
                    rarity = OobletStats.GetRandomRarity(false, true);
                }
            }
            var def = OobletLibrary.Get().GetOobletType(species).defaultStats[0].Clone();
            def.status = OobletStats.Status.wildOoblet;

            // Each member gets a new list holding only this accessory, replacing whatever list its
            // stats carried.
            if (accessory != null)
            {
                def.accessories = new List<OobletAccessory>();
                def.accessories.Add(accessory);
            }

            def.rarity = rarity;
            // Level is fixed at 3 for every wild member.
            def.level = 3;

            o[i] = def;
        }
        return o;
    }

    public void GenerateRads()
    {
    }
}
