/*
 * Describes one scene as an asset: localized display names, opening hours, herd and wander
 * settings, growth hooks, stand points and the entrance connections prefab. Static helpers reach
 * the instance for a tag through SceneDataLibrary's array, indexed by the tag value. Stand points
 * are gathered from their groups into a cached flat array on first request, and name and transform
 * lookups go through that array. Growth hooks decide per slot whether a resource regrows, from
 * season, weather, time of day and random rolls.
 */
using System.Collections.Generic;
using UnityEngine;
using Stats;
using TMPro;
using System.Linq;

[ExecuteInEditMode]
public class SceneInfo : ScriptableObject
{
    public string sceneVisualName_obj
    {
        get
        {
            // Text lookup keyed by the scene tag's name, with sceneVisualName passed alongside it.
            return TextObject.Create("sceneInfo/sceneName_" + sceneTag.ToString(), sceneVisualName, "").ToString();
        }
    }

    public string sceneVisualName_forDoor
    {
        get
        {
            // Substitutes the current player's name for the [playerName] token, for door labels.
            return sceneVisualName_obj.Replace("[playerName]", InventoryManager.I().PlayerName);
        }
    }

    public static bool IsFarmableScene(SceneTag scene)
    {
        // Only the player farm and its expansion count as farmable.
        if (scene == SceneTag.playerFarm) return true;
        if (scene == SceneTag.playerFarmExpansion) return true;
        return false;
    }

    [System.Serializable]
    public class HerdRadius : NumberLibrary.Radius
    {
        public OobletSpecies[] speciesOverrides;
        public TimidOverride timidOverride;
        public bool skipWhenPickingRandomRadii;
        /// <summary>
        /// NOT_TIMID is the value GetNonTimidRadiusIndex looks for.
        /// </summary>
        public enum TimidOverride
        {
            NONE,
            IS_TIMID,
            NOT_TIMID,
            IF_GLITCHED_SCARE_PLAYER
        }
    }

    [System.Serializable]
    public class GrowthHook
    {
        [InspectorReadOnly]
        public Vector3 position;
        [InspectorReadOnly]
        public int indexInList;

        public SceneDataLibrary.GrowthPreset newType;

        /// <summary>
        /// Returns 0 to regrow, -1 to skip, and -2 to skip where a resource already sits in the
        /// slot, which only bones, petals, baubles and snowplop report, and only when their season
        /// or weather is absent.
        /// </summary>
        public int ShouldRegrow(bool dayOne, bool resourceExistsInSlot, bool specialRefresh, SceneInfo sceneInfo)
        {
            int yes_event0 = 0;
            int no_event0 = -1;
            int no_event1 = -2;

            switch (newType)
            {
                case SceneDataLibrary.GrowthPreset.bones:
                    // Outside Halloween bones never regrow; during it a special refresh forces
                    // regrowth, otherwise a roll of 30 out of 100 decides.
                    if (!GameManager.HalloweenDate(false))
                    {
                        if (resourceExistsInSlot)
                        {
                            return no_event1;
                        }
                        return no_event0;
                    }
                    if (specialRefresh) return yes_event0;
                    if (!HelperMonkey.PercentBasedChance(30, 100)) return no_event0;
                    return yes_event0;
                case SceneDataLibrary.GrowthPreset.petals:
                    // Same pattern as bones, keyed to spring with a roll of 14 out of 100.
                    if (!GameManager.SpringDate())
                    {
                        if (resourceExistsInSlot)
                        {
                            return no_event1;
                        }
                        return no_event0;
                    }
                    if (specialRefresh) return yes_event0;
                    if (!HelperMonkey.PercentBasedChance(14f, 100f)) return no_event0;
                    return yes_event0;
                case SceneDataLibrary.GrowthPreset.baubles:
                    // Baubles regrow at every check on festive dates, with no roll.
                    if (GameManager.FestiveDate(false)) return yes_event0;
                    if (resourceExistsInSlot) return no_event1;
                    return no_event0;
                case SceneDataLibrary.GrowthPreset.justRainplop:
                    // Rain puddles need rain and a time of day below 720 ticks; they ignore
                    // whether the slot is occupied, so -2 never comes back here.
                    if (
                        !ServiceSingleton<GameManager>.I().IsRaining(false) ||
                        ServiceSingleton<GameManager>.I().timeOfDayInTicks >= 720
                        )
                        return no_event0;
                    return yes_event0;
                case SceneDataLibrary.GrowthPreset.justSnowplop:
                    bool isSnow = ServiceSingleton<GameManager>.I().todayTag == GameManager.DayTag.snowy;
                    // The Tippy Top scene regrows snow at every check regardless of weather;
                    // elsewhere only snowy days do.
                    if(sceneInfo.sceneTag == SceneTag.tippytop || isSnow)
                    {
                        return yes_event0;
                    }
                    if (resourceExistsInSlot)
                    {
                        return no_event1;
                    }
                    return no_event0;
                default:
                    
                    if (specialRefresh) return yes_event0;
                    // Other presets regrow on a special refresh, on day one, or on a roll of 8 out
                    // of 100.
                    if (!(HelperMonkey.PercentBasedChance(8f, 100f) || dayOne)) return no_event0;
                    return yes_event0;

            }
        }
    }

    public SceneTag sceneTag;
    public bool hasFancyCutscene;

    public Color colorForMemory;

    public string[] sceneActualNames;

    public string sceneVisualName;
    public string descriptionForTrolleyUI;
    public Sprite spriteForTrolleyUI;

    public GrowthHook[] growthHooks;
    public ShopInventory.PurchaseHookDat[] purchaseHookDatas;

    public float sceneOrientation;
    public float sceneOrientation_maxOffset;

    public GameObject sceneConnectionsPrefab;

    public bool hasOpeningHours;
    public NumberLibrary.MinMaxInt openingHours;

    public MerchantData merchant;
    public bool isShop;

    public int rocks;
    public WorldItemManager.CropTag[] fruitTrees;

    public SceneInfo.HerdRadius[] wanderRadii;

    public NumberLibrary.Radius[] appropriateZones;

    public Bounds rect;
    public float herdRadius;
    public float herdRepeat;
    public float herdRadiusBuffer;

    [System.Serializable]
    public class StandPointGroup
    {
        public string name;
        public StandPoint[] standPoints;

    }

    public StandPointGroup[] standPointGroups;

    [System.Serializable]
    public class StandPoint
    {
        public string name;
        public Vector3 position;
        public AnimationClip clip_justForMemory;
        public InteractionHook.StandType standType_justForMemory;
        public Vector3 rotation_justForMemory;

        [System.NonSerialized]
        public InteractionHook loggedHook_special;

        [System.NonSerialized]
        public InteractionHook interactionHook_cached;

        [System.NonSerialized]
        public SceneTag scene;

       

        public Transform AsTransform()
        {
            return InteractionHook.Find(this).transform;
        }

    }

    


    public int defaultNumberOfHerds;

    public OobletHerdData srcHerdForThisScene;

    public Vector3[] preferedPoints;

    public Biome biome;

    public int NumberOfHerds()
    {
        if (sceneTag == SceneTag.pantsabearHill)
        {
            // Pantsabear Hill runs one herd per wander radius.
            return wanderRadii.Length;
        }

        if (sceneTag == SceneTag.badgetownWilds)
        {
            // Badgetown Wilds scales with the wildlands level: level 0 gives one herd, level 4
            // gives five, and anything past 14 caps at fifteen.
            return Mathf.Clamp(ManagerSingleton<WorldManager>.I().wildlandsLevel + 1, 1, 15);
        }

        return defaultNumberOfHerds;
    }
    
    internal static string BiomeName(Biome biome)
    {
        string name = "";
        // Fallback display names; other biomes use their enum name, and either goes through a text
        // lookup keyed by the biome.
        switch (biome)
        {
            case Biome.portForward:
                name = "Port Forward";
                break;
            case Biome.pantsabearHill:
                name = "Pantsabear Hill";
                break;
            case Biome.tippyTop:
                name = "Tippy Top";
                break;
            case Biome.bungleMine:
                name = "Bunglebee Mines";
                break;
            case Biome.oobletIslands:
                name = "Oobtrotter";
                break;
            case Biome.elswair:
                name = "?";
                break;
            default:
                name = biome.ToString();
                break;
        }
        return TextObject.Create("sceneInfo/biomeName_" + biome.ToString(),
            name
            , "").ToString();
    }

    /// <summary>
    /// Not serialized, so StandPoints rebuilds it whenever it is null.
    /// </summary>
    [System.NonSerialized]
    public StandPoint[] cachedStandPoints;

    

    bool GetClosestPrettyPoint(Vector3 src, out Vector3 hit)
    {
        hit = Vector3.zero;
        // Only points within squared distance 5 (about 2.24 units) are accepted, so the later 100
        // check fails only when none qualified, leaving hit at zero.
        float leastSqr = 1000000000;
        foreach (var item in preferedPoints)
        {
            var sqr = (src - item).sqrMagnitude;
            if(sqr < leastSqr && sqr < 5) {
                leastSqr = sqr;
                hit = item;
            }

        }
        if (leastSqr > 100) return false;
        return true;
    }

    public static bool SceneIsOpen(SceneTag s) {
        if (s == SceneTag.notApplicable) return false;
        // Scenes without opening hours are always open; others test the current tick against
        // openingHours.
        return !Get(s).hasOpeningHours || Get(s).IsOpen(GameManager.I().timeOfDayInTicks);
        
    }

    public bool IsOpen(int time) {
        return openingHours.DoesContain(time);
    }

    

    public Transform GetEntranceHookTo(SceneTag s)
    {
        if(sceneConnectionsPrefab == null)
        {
            return null;
        }

        // Searches the SceneEntrance components under the connections prefab for one leading to s;
        // null when there is no prefab or no match.
        SceneEntrance entrOut = SceneData.FindSceneConnection(s, sceneConnectionsPrefab.GetComponentsInChildren<SceneEntrance>());
        if(entrOut != null)
            return entrOut.transform;

        return null;
    }

    public Transform GetStandHook(string s)
    {
        var h = GetStandPoint(s);
        if(h != null)
            return h.AsTransform();
        return null;
    }

    public Transform GetAnyStandHook() {
        // Requires at least one stand point, as the first element is read without a length check.
        return StandPoints()[0].AsTransform();
    }

    public StandPoint GetStandPoint(string s)
    {
        if (StandPoints() == null) return null;
        // Linear scan by name returning the first match.
        for (int i = 0; i < StandPoints().Length; i++)
        {
            if (StandPoints()[i].name == s)
                return StandPoints()[i];
        }
        return null;
    }

    public StandPoint[] StandPoints()
    {
        // The cache is built once; later edits to standPointGroups go unseen until
        // cachedStandPoints is reset to null.
        if(cachedStandPoints != null)
        {
            return cachedStandPoints;
        }

        List<StandPoint> standPoints = new List<StandPoint>();

        for (int i = 0; i < standPointGroups.Length; i++)
        {
            for (int j = 0; j < standPointGroups[i].standPoints.Length; j++)
            {
                // Stamps each point with this scene's tag, which the serialized data does not
                // carry.
                standPointGroups[i].standPoints[j].scene = sceneTag;
                standPoints.Add(standPointGroups[i].standPoints[j]);

            }
        }

        cachedStandPoints = standPoints.ToArray();

        return cachedStandPoints;
    }

    public static SceneInfo Get(SceneTag scene)
    {
        return SceneDataLibrary.Get().sceneInfo[(int)scene];
    }

    public static SceneInfo Current()
    {
        return Get(GameManager.I().WhatSceneAreWeIn());
    }

    public void EnterBehaviour(bool firstTime)
    {
        // Counts a Badgetown building entry only on the first visit and only for interior scenes
        // listed in SceneDataLibrary.badgetownScenes.
        if (!firstTime)
            return;

        if(new List<SceneTag>(SceneDataLibrary.Get().badgetownScenes).Contains(sceneTag) && isInteriorScene)
        {
            Statistics.I().LogAction(ActionType.badgetownBuildingEntered, 1);
        }
    }

    internal int GetNonTimidRadiusIndex()
    {
        //randomize radii
        int[] radii = new int[wanderRadii.Length];
        // Shuffling the index order makes the pick random among several NOT_TIMID radii; returns
        // -1 when none is marked or the array is empty.
        for (int i = 0; i < radii.Length; i++)
        {
            radii[i] = i;
        }
        HelperMonkey.RandomizeBuiltinArray(radii);

        for (int i = 0; i < radii.Length; i++)
        {
            var radius = wanderRadii[radii[i]];
            if(radius.timidOverride == HerdRadius.TimidOverride.NOT_TIMID)
            {
                return radii[i];
            }
        }
        return -1;
    }

    public bool isInteriorScene;

    public Vector3 positionOnMap;
}
