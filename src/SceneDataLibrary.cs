/*
 * Central table of scene data: SceneInfo assets indexed by SceneTag value, NPC journeys, farm tile
 * layouts and weighted growth presets. Static helpers classify legacy scenes and step through tags
 * alphabetically; instance methods resolve scene info by tag or scene name, decide whether precise
 * placement applies and find journeys between scenes.
 */
using System.Collections.Generic;
using UnityEngine;
using Stats;
using UnityEngine.SceneManagement;

public class SceneDataLibrary : ScriptableObject
{
    public enum GrowthPreset
    {
        unknown,

        badgetownStandard,
        fallenBranch,
        trash,
        beachStuff,

        badgetownWilds,
        justRainplop,

        mamooniaSprockets,
        nullwhere,

        justSnowplop,
        spicySpears,
        nurnyrock,
        mamooniaCactus,
        pantsabearHill,
        baubles,
        miniOobletIslands,
        bunglebeeCage,
        petals,
        bones,
        tippyTop,
        
    }



    [System.Serializable]
    public class GrowthPresetTemplate
    {
        public GrowthPreset preset;
        public CollectableItem[] items;
        public float[] likelyhoods;
        public ItemLibrary.RandomizationHelper rand;



        public CollectableItem GetItem()
        {
            // Items and weights are paired by index, so both arrays need the same, non-zero
            // length; GetRan returns -1 on an empty list.
            return items[GetRan()];
        }

        public int GetRan()
        {


            // Weighted pick: sums the weights, draws a value in [0, total], and returns the first
            // index whose running sum reaches it; with weights {1, 3}, a draw of 0.5 gives 0 and a
            // draw of 2 gives 1.
            float total = 0;
            for (int i = 0; i < likelyhoods.Length; i++)
            {
                total += likelyhoods[i];
            }
            float rnd = Random.Range(0, total);
            float cur = 0;
            for (int i = 0; i < likelyhoods.Length; i++)
            {
                cur += likelyhoods[i];
                if (rnd <= cur)
                    return i;
            }

            return -1;
        }
    }

    [System.Serializable]
    public class MissingJourney
    {
        public SceneTag s_from;
        public SceneTag s_to;
        public NPCName whoIsResponsible;

        public MissingJourney(SceneTag a, SceneTag b, NPCName who)
        {
            s_from = a;
            s_to = b;

            whoIsResponsible = who;
        }
    }

    /// <summary>
    /// Indexed directly by SceneTag's integer value, so entry order must match the enum.
    /// </summary>
    public SceneInfo[] sceneInfo;
    public NPCJourney[] journeys;

    public NPCSchedule[] danceBarnMatch_hooks;

    /// <summary>
    /// Scenes that count as Badgetown; SceneInfo.EnterBehaviour checks this list when logging
    /// building entries.
    /// </summary>
    public SceneTag[] badgetownScenes;

    public Bounds farmBounds0;
    public Bounds farmBounds1;

    public Vector3[] farmTiles_0;
    public Vector3[] farmTiles_1;
    public Vector3[] houseTiles_0;
    public Vector3[] shopTiles_0;

    public GameObject[] farmTilesNatureJunk;

    public GameObject oobletDropHooks;


    public MissingJourney[] missingJourneys;


    /// <summary>
    /// Returns true for exactly fifteen listed tags and false for every other scene.
    /// </summary>
    public static bool IsLegacyScene(SceneTag scene)
    {
        if (scene == SceneTag.playerFarmExpansion) return true;
        if (scene == SceneTag.farmEntrance) return true;
        if (scene == SceneTag.pinkplaceTrail) return true;
        if (scene == SceneTag.badgetownTrail) return true;
        if (scene == SceneTag.legacy_frasierHouse) return true;
        if (scene == SceneTag.legacy_mamooniaTrail) return true;
        if (scene == SceneTag.badgetownRevised) return true;
        if (scene == SceneTag.nullwhere_legacy) return true;
        if (scene == SceneTag.residential_west) return true;
        if (scene == SceneTag.legacy_stinkHouse) return true;
        if (scene == SceneTag.legacy_halloweenShop) return true;
        if (scene == SceneTag.legacy_decorShop) return true;
        if (scene == SceneTag.whiteboxingSceneC) return true;
        if (scene == SceneTag.residential_north) return true;
        if (scene == SceneTag.legacy_furnitureCircle) return true;

        return false;
    }

    public static SceneTag NextAlphabetical(SceneTag of, int direction) {
        // Sorts the enum's names and moves direction steps from the given tag, wrapping once at
        // either end: with sorted names [a, b, c], c plus 1 reaches index 3 and wraps to 0, giving
        // a.
        List<string> allba = HelperMonkey.ArrayToList(System.Enum.GetNames(typeof(SceneTag)));
        allba.Sort();
       

        string found = "";
        for (int i = 0; i < allba.Count; i++)
        {
            
            if(allba[i] == of.ToString()) {
                int into = i + direction;

                if (into >= allba.Count)
                    into -= allba.Count;

                if (into < 0)
                    into += allba.Count;
                found = allba[into];
                break;
            }
        }

        // Maps the name back by casting 0, 1, 2 and so on, which finds it only when the enum's
        // values run contiguously from zero; no match yields notApplicable.
        for (int i = 0; i < System.Enum.GetNames(typeof(SceneTag)).Length; i++)
        {
            if (((SceneTag)i).ToString() == found) {
                return (SceneTag)i;
            }
        }

        return SceneTag.notApplicable;
    }

    public static SceneDataLibrary Get()
    {
        return DataLibrary.Get().sceneData;
    }

    public SceneInfo GetSceneInfo(SceneTag tag)
    {
        return sceneInfo[(int)tag];
    }

    public SceneInfo GetSceneInfo(string s)
    {
        for (int i = 0; i < sceneInfo.Length; i++)
        {
            if (sceneInfo[i] == null) continue;
            if (sceneInfo[i].sceneActualNames == null) continue;
            if (sceneInfo[i].sceneActualNames.Length == 0) continue;

            // Case-insensitive match against only the first actual scene name; entries with no
            // names are skipped, and null is returned on a miss.
            if (sceneInfo[i].sceneActualNames[0].ToLower() == s.ToLower())
                return sceneInfo[i];
        }
        return null;
    }

    public bool PrecisionNow()
    {
        if (!Player.HasInstance)
            return false;
        // Tests a point one unit ahead of the player; false when no player exists.
        return PrecisionNow(Player.instance.transform.position + Player.instance.transform.forward);
    }

    public bool PrecisionNow(Vector3 pos)
    {
        SceneTag sceneTag = ServiceSingleton<GameManager>.I().WhatSceneAreWeIn();
        // Precise placement applies on the player farm, and in the player house only during
        // furniture placement.
        if (ServiceSingleton<GameManager>.I().currentState == GameManager.GameState.furniturePlacement && sceneTag == SceneTag.playerHouse)
        {
            return true;
        }

        if (sceneTag == SceneTag.playerFarm)
        {
            return true;
        }

        return false;
    }

    public NPCJourney FindJourney(SceneTag from, SceneTag to)
    {
        // A journey within one scene is built fresh as a one-segment in-memory instance on every
        // call, not taken from the journeys array.
        if (from == to) {
            NPCJourney j = ScriptableObject.CreateInstance<NPCJourney>();
            j.journey = new NPCJourney.JourneySegment[1];
            j.journey[0] = new NPCJourney.JourneySegment();
            j.journey[0].scene = from;
            j.from = from;
            j.to = to;
            return j;
        }



             // Otherwise returns the first stored journey matching both ends in the given
             // direction, skipping null entries, or null.
             for (int i = 0; i < journeys.Length; i++)
        {
            if (journeys[i] == null) continue;

          

            if (journeys[i].from == from) {
                if (journeys[i].to == to)
                {
                    return journeys[i];
                }

            }
        }

        return null;
    }

        

}
