/*
 * Crop definition asset: growth and fruiting times in minutes, one mesh per growth stage, harvest
 * counts and the ooblet linked to a bulb. GetGrowTime overrides the stored grow time for ooblet
 * bulbs with a fixed time per species plus a bonus for gleamy rarity. The *InDays methods scale
 * these minute counts down by about 1/1440.
 */
using UnityEngine;

public class CropData : ReferenceableObject
{
	public WorldItemManager.CropTag cropTag;

	public OobletSpecies associatedOoblet;

	public int growTime;

	public int fruitTime;

	public Mesh[] meshes;

	public Mesh[] deadMeshes;

	public int harvestYields;

	public int numberOfHarvests;

	public float recurringReturnToValue;

	public GameObject cropHarvestReplacementPrefab;

	public bool dontShowInAlmanac;

	public SceneTag seedFoundIn;

	public float vOffset;

	public int Stages()
	{
		// The number of growth stages equals the number of stage meshes.
		return meshes.Length;
	}

	public float GrowTimeInDays(OobletSpeciesData.SpeciesVariation.Rarity rarityIfApplicable)
	{
		// Worked example: a bulb at 1440 minutes gives 1.0, and a gleamy one at 1440 + 4320 = 5760
		// gives 4.0.
		return (float)GetGrowTime(rarityIfApplicable) * 0.00069444446f;
	}

	public float FruitTimeInDays()
	{
		return (float)fruitTime * 0.00069444446f;
	}

	public int GetGrowTime(OobletSpeciesData.SpeciesVariation.Rarity rarityIfApplicable = OobletSpeciesData.SpeciesVariation.Rarity.common)
	{
		if (cropTag == WorldItemManager.CropTag.oobletBulb)
		{
			// Only gleamy rarity adds 4320 minutes, and it applies to every bulb species listed
			// below.
			int extraMinutes = ((rarityIfApplicable == OobletSpeciesData.SpeciesVariation.Rarity.gleamy) ? 4320 : 0);
			// Bulb species not listed here fall out of the switch and use the stored growTime.
			switch (associatedOoblet)
			{
			case OobletSpecies.clickyclaws:
			case OobletSpecies.moogy:
			case OobletSpecies.plob:
			case OobletSpecies.lumpstump:
			case OobletSpecies.clomper:
			case OobletSpecies.tud:
			case OobletSpecies.isopud:
			case OobletSpecies.spuddle:
			case OobletSpecies.bibbin:
			case OobletSpecies.xanaboo:
			case OobletSpecies.radlad:
			case OobletSpecies.whirlitzer:
			case OobletSpecies.sidekey:
			case OobletSpecies.bittle:
			case OobletSpecies.oogum:
			case OobletSpecies.dumbirb:
			case OobletSpecies.taterflop:
			case OobletSpecies.unnyhunny:
			case OobletSpecies.petula:
			case OobletSpecies.wigglewip:
			case OobletSpecies.fleeble:
			case OobletSpecies.nuppo:
			case OobletSpecies.shrumbo:
				// Tiers in minutes: 1440, 2160, 2880 and 4320. Several case groups return the same
				// value, so moving a species between groups with the same value changes nothing.
				return 1440 + extraMinutes;
			case OobletSpecies.derble:
			case OobletSpecies.firmo:
			case OobletSpecies.hermble:
			case OobletSpecies.bristlebud:
			case OobletSpecies.fripp:
				return 2160 + extraMinutes;
			case OobletSpecies.chickadingding:
			case OobletSpecies.skuffalo:
			case OobletSpecies.namnam:
			case OobletSpecies.lickzer:
			case OobletSpecies.gloopylonglegs:
			case OobletSpecies.glanter:
			case OobletSpecies.marshling:
			case OobletSpecies.snurfler:
				return 2880 + extraMinutes;
			case OobletSpecies.angkze:
			case OobletSpecies.legsy:
			case OobletSpecies.quabbo:
			case OobletSpecies.gubwee:
			case OobletSpecies.gullysplot:
				return 2880 + extraMinutes;
			case OobletSpecies.pantsabear:
				return 4320 + extraMinutes;
			case OobletSpecies.gopslop:
			case OobletSpecies.rockstack:
			case OobletSpecies.wuddlin:
			case OobletSpecies.jama:
				return 4320 + extraMinutes;
			case OobletSpecies.kingwa:
			case OobletSpecies.gumple:
			case OobletSpecies.grebun:
			case OobletSpecies.tamlin:
			case OobletSpecies.dooziedug:
				return 4320 + extraMinutes;
			case OobletSpecies.bee:
				return 4320 + extraMinutes;
			}
		}
		// Reached by every crop that is not an oobletBulb, so rarity has no effect on those.
		return growTime;
	}
}
