/*
 * Groups randomization helpers for bait quality tiers and for per-area resource growth. It is
 * reached through ItemLibrary rather than DataLibrary. GetGrowthPreset maps a scene growth preset
 * to one of the resource helpers.
 */
using UnityEngine;


public class RandomizationHelperLibrary : ScriptableObject
{
    public static RandomizationHelperLibrary Get()
    {
        return ItemLibrary.Get().randomizationHelperLibrary;
    }
    /// <summary>
    /// Bait comes in low, high and super tiers, with separate wildlands and port forward sets.
    /// oobletBait has only this base version.
    /// </summary>
    public ItemLibrary.RandomizationHelper lowQualityBait;
    public ItemLibrary.RandomizationHelper highQualityBait;
    public ItemLibrary.RandomizationHelper superBait;
    public ItemLibrary.RandomizationHelper oobletBait;

    public ItemLibrary.RandomizationHelper lowQualityBait_wildlands;
    public ItemLibrary.RandomizationHelper highQualityBait_wildlands;
    public ItemLibrary.RandomizationHelper superBait_wildlands;

    public ItemLibrary.RandomizationHelper lowQualityBait_portForward;
    public ItemLibrary.RandomizationHelper highQualityBait_portForward;
    public ItemLibrary.RandomizationHelper superBait_portForward;

    public ItemLibrary.RandomizationHelper resources_badgetownStandard;
    public ItemLibrary.RandomizationHelper resources_badgetownTrees;
    public ItemLibrary.RandomizationHelper resources_beachStuff;
    public ItemLibrary.RandomizationHelper resources_badgetownWilds;
    public ItemLibrary.RandomizationHelper resources_mamoonia;
    public ItemLibrary.RandomizationHelper resources_mamooniaCactus;
    public ItemLibrary.RandomizationHelper resources_rainplop;
    public ItemLibrary.RandomizationHelper resources_nullwhere;
    public ItemLibrary.RandomizationHelper resources_snowplop;
    public ItemLibrary.RandomizationHelper resources_pantsabearHill;
    public ItemLibrary.RandomizationHelper resources_miniOobletIslands;
    public ItemLibrary.RandomizationHelper resources_bunglebeeCage;
    public ItemLibrary.RandomizationHelper resources_spicySpears;
    public ItemLibrary.RandomizationHelper resources_nurnyMine;
    public ItemLibrary.RandomizationHelper resources_baubles;
    public ItemLibrary.RandomizationHelper resources_petals;
    public ItemLibrary.RandomizationHelper resources_bone;
    public ItemLibrary.RandomizationHelper resources_tippyTop;

    /// <summary>
    /// Several preset names differ from their fields: mamooniaSprockets reads resources_mamoonia,
    /// justRainplop reads resources_rainplop, justSnowplop reads resources_snowplop, and bones
    /// reads resources_bone. resources_badgetownTrees has no preset case. A preset without a case
    /// logs an error and returns null, so each new preset needs a case here and callers must handle
    /// null.
    /// </summary>
    public ItemLibrary.RandomizationHelper GetGrowthPreset(SceneDataLibrary.GrowthPreset preset)
    {
        switch (preset)
        {
            case SceneDataLibrary.GrowthPreset.badgetownStandard:
                return resources_badgetownStandard;
            case SceneDataLibrary.GrowthPreset.beachStuff:
                return resources_beachStuff;
            case SceneDataLibrary.GrowthPreset.badgetownWilds:
                return resources_badgetownWilds;
            case SceneDataLibrary.GrowthPreset.mamooniaSprockets:
                return resources_mamoonia;
            case SceneDataLibrary.GrowthPreset.justRainplop:
                return resources_rainplop;
            case SceneDataLibrary.GrowthPreset.baubles:
                return resources_baubles;
            case SceneDataLibrary.GrowthPreset.nullwhere:
                return resources_nullwhere;
            case SceneDataLibrary.GrowthPreset.justSnowplop:
                return resources_snowplop;
            case SceneDataLibrary.GrowthPreset.spicySpears:
                return resources_spicySpears;
            case SceneDataLibrary.GrowthPreset.mamooniaCactus:
                return resources_mamooniaCactus;
            case SceneDataLibrary.GrowthPreset.pantsabearHill:
                return resources_pantsabearHill;
            case SceneDataLibrary.GrowthPreset.miniOobletIslands:
                return resources_miniOobletIslands;
            case SceneDataLibrary.GrowthPreset.bunglebeeCage:
                return resources_bunglebeeCage;
            case SceneDataLibrary.GrowthPreset.petals:
                return resources_petals;
            case SceneDataLibrary.GrowthPreset.bones:
                return resources_bone;
            case SceneDataLibrary.GrowthPreset.tippyTop:
                return resources_tippyTop;
        }
        Debug.LogError("no preset defined for " + preset.ToString());
        return null;
    }
}
