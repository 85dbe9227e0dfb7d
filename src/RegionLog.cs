/*
 * Keeps the saved state of one world region: its wild herds, its foragable and physics pickups,
 * queued background pickups, mystery-can groups, fruit trees, boulders and a shrine. The static
 * Get overloads fetch a region's log from WorldManager's regionLogs array, using the SceneTag's
 * integer value as the index. At day end, ItsGrowinTime regrows foragables through Foragables_Grow
 * and GrowWildPickup, refills fruit trees and seeds mystery cans. ResetHerds_STATIC rebuilds the
 * herds of every region through ResetHerds_Instance and InitializeHerd. When a scene loads,
 * SceneLoaded replays the logged data into the world. The static pickedWanderRadii dictionary is
 * shared by all logs.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using OobSave;
using UnityEngine;
using Random = UnityEngine.Random;

public class RegionLog : ScriptableObject,SaveableClass
{
    #region instance template logs - ritual spiral
    /// <summary>
    /// A single item placed at a shrine, stamped with the day and tick it was placed on; HourlyTick
    /// clears it again later.
    /// </summary>
    [Serializable]public class TreabieShrine
    {
        public CollectableItem item; public int dayPlaced, timePlaced; public bool oobletsAttracted;
        public void HourlyTick()
        {
            // Both the day and the tick must be past the placement values. For example, an item
            // placed on day 5 at tick 300 stays on day 6 at tick 200 and is cleared on day 6 at
            // tick 301.
            if (ServiceSingleton<GameManager>.I().day > dayPlaced && ServiceSingleton<GameManager>.I().timeOfDayInTicks > timePlaced)
            { item = null; oobletsAttracted = false; }
        }
        public void PlaceItem(CollectableItem itm)
        { item = itm; dayPlaced = ServiceSingleton<GameManager>.I().day; timePlaced = ServiceSingleton<GameManager>.I().timeOfDayInTicks; }
    }
    #endregion
    #region serialized objects
    /// <summary>
    /// Indexed by herd index. A slot can hold null after EndHerdIfCan, and a herdIndex of -1 also
    /// counts as empty in HerdIsNull.
    /// </summary>
    public HerdLog[] herdLogs;
    public SceneTag scene;
    public List<StaticPickupData> staticPickups;
    public List<PhysicsPickupData> physicsPickups;
    /// <summary>
    /// Indexed by growth-hook index and grown on demand by LogSpawnOfHook. Foragables_Grow reads it
    /// through SafeFetch with a default of false, so hooks beyond its length count as never
    /// spawned.
    /// </summary>
    public bool[] hookEverSpawned;
    public TreabieShrine shrine;
    /// <summary>
    /// Filled by BackgroundExplosion and spawned once on the next LoadPhysicsPickups, which then
    /// sets it to null.
    /// </summary>
    public List<RegionData.BackgroundPickupGroup> backgroundPickups;
    public List<RegionData.MysteryCanGroup> mysteryCanGroups;
    /// <summary>
    /// Set at the start of ItsGrowinTime even when wild growth is toggled off, so InitializeRegion
    /// triggers the day-one growth at most once.
    /// </summary>
    public bool pickupsEverGenerated;
    #region growths
    /// <summary>
    /// One entry per fruit tree listed in the scene's SceneInfo, matched by array index. lastGrow
    /// is the day of the last refill and fruits is the count available.
    /// </summary>
    [Serializable] public class FruitTreeData : SaveableClass { public int randID, fruits, lastGrow; public WorldItemManager.CropTag cropTag;
        public int savedIndex { get; set;}
	public bool isSaved { get; set;}
	public bool isImportantInstance { get { return true; } }
	public void Save(NewSaveManager saveManager){new RegionLogFruitTreeData_Save().Save(saveManager,this);}}
    public FruitTreeData[] fruitTrees;
    /// <summary>
    /// lastUsedDay and spawnedID start at -1 until a boulder writes real values.
    /// </summary>
    [Serializable] public class TippyTopBoulderData : SaveableClass { public int lastUsedDay = -1, spawnedID = -1, monoID; public bool herdDefeated;
        public int savedIndex { get; set;}
	public bool isSaved { get; set;}
	public bool isImportantInstance { get { return true; } }
	public void Save(NewSaveManager saveManager){new RegionLogTippyTopBoulderData_Save().Save(saveManager,this);}}
    public TippyTopBoulderData[] tippytopBoulders;
    #endregion
    #endregion
    #region dynamic gameplay
    /// <summary>
    /// Queues a background pickup group. It is spawned the next time this region's pickups load,
    /// not immediately.
    /// </summary>
    public void BackgroundExplosion(RegionData.BackgroundPickupGroup pick)
    {
        if(backgroundPickups == null) backgroundPickups = new List<RegionData.BackgroundPickupGroup>();
        backgroundPickups.Add(pick);
    }
    /// <summary>
    /// Returns null only when the regionLogs array itself is missing. The entry for a scene whose
    /// log was never created can still be null.
    /// </summary>
    public static RegionLog Get(SceneTag scene)
    {
        if (ManagerSingleton<WorldManager>.I().regionLogs == null)
            return null;
        return ManagerSingleton<WorldManager>.I().regionLogs[(int)scene];
    }
    public static RegionLog GetCurrent()
    { return Get(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn()); }
    [Serializable] public class InWorldPropData : SaveableClass
    {
        public CollectableItem item;  public Vector3 pos,rot; public SceneTag scene;
        public int savedIndex { get; set;}
	public bool isSaved { get; set;}
	public bool isImportantInstance { get { return true; } }
	public void Save(NewSaveManager saveManager){new RegionLogInWorldPropData_Save().Save(saveManager,this);}
    }
    /// <summary>
    /// When the log is missing and createIfMissing is true, asks WorldManager to create it and then
    /// looks it up again. The result may still be null if creation did not fill that slot.
    /// </summary>
    public static RegionLog Get(SceneTag scene,bool createIfMissing)
    {
        if(Get(scene)==null && createIfMissing)
        {
            ManagerSingleton<WorldManager>.I().CreateRegionLog(scene);
        }
        return Get(scene);
    }
    /// <summary>
    /// Deserializes the JSON with Unity's JsonUtility into a new StaticPickupData and appends it.
    /// The pickup is only logged here, not spawned.
    /// </summary>
    public void CreateStaticPickup(string json)
    {
        if(staticPickups == null)
            staticPickups = new List<StaticPickupData>();
        var converted = JsonUtility.FromJson<StaticPickupData>(json);
        staticPickups.Add(converted);
    }
    /// <summary>
    /// Shared by every RegionLog and keyed by SceneInfo. It holds the wander-radius indices already
    /// handed out, so InitializeHerd uses every non-skipped radius once before repeating any.
    /// </summary>
    static Dictionary<SceneInfo, List<int>> pickedWanderRadii = new Dictionary<SceneInfo, List<int>>();
    /// <summary>
    /// Restores the region in a fixed order: herds (only if the scene defines any), mystery cans,
    /// static pickups, physics and background pickups, then fruit trees and boulders, which pull
    /// their data from this log.
    /// </summary>
    public void SceneLoaded(SceneInfo si)
    {
        if(si.NumberOfHerds()!=0)
            LoadHerds(si);
        SceneLoad_MysteryCans(si.sceneTag);
        LoadStaticPickups(si);
        LoadPhysicsPickups(si);
        SceneLoad_FruitTrees();
        SceneLoad_TippyTopBoulders();
    }
    public void SceneLoad_MysteryCans(SceneTag scene)
    {
        // A null list counts as zero groups. Groups with nothing present are not restored.
        for (int i = 0; i < (mysteryCanGroups == null ? 0 : mysteryCanGroups.Count); i++)
        {
            var ca = mysteryCanGroups[i];
            if (ca.NumPresent() >= 1)
            { ca.SceneLoad(scene); }
        }
    }
    public void SceneLoad_FruitTrees()
    {
        // Finds every FruitTree component in the loaded scenes and passes this log to it through
        // Go.
        var all = GameObject.FindObjectsOfType<FruitTree>();
        foreach(var a in all)
        {
            a.Go(this);
        }
    }
    public void SceneLoad_TippyTopBoulders()
    {
        var all = GameObject.FindObjectsOfType<TippyTopBoulder>();
        foreach (var a in all)
        {
            a.Go(this);
        }
    }
    public void LoadPhysicsPickups(SceneInfo si)
    {
        if (physicsPickups != null)
        {
            // Logged physics pickups are re-created on every load and stay in the list until
            // ConsumePhysicsPickup removes them.
            for (int i = 0; i < physicsPickups.Count; i++)
            { PickupSpawner.CreatePickup(physicsPickups[i], true); }
        }
        for (int i = 0; i < (backgroundPickups == null ? 0 : backgroundPickups.Count); i++)
        { backgroundPickups[i].Spawn(); }
        // Background pickups are one-shot: the list is dropped after spawning, so they do not
        // appear again on the next load.
        backgroundPickups = null;
    }
    public void LoadStaticPickups(SceneInfo si)
    {
        if (staticPickups == null)
            return;
        for (int i = 0; i < staticPickups.Count; i++)
        { StaticPickup.Spawn(staticPickups[i], si); }
        
    }
    int DetermineOobletBehaviour(int index)
    {
        return 1;
    }
    /// <summary>
    /// Builds herds only when none exist yet. Existing herds are left as they are.
    /// </summary>
    public void TickHerds(SceneInfo si)
    {
        if (herdLogs == null)
            ResetHerds_Instance(si, false);
    }
    /// <summary>
    /// Maps interior and tower-room scenes to the region that owns them, and maps each region scene
    /// to itself. For example, cafe maps to newBadgetown_whitebox. Any tag not listed, such as
    /// badgetownWilds, maps to notApplicable.
    /// </summary>
    public static SceneTag SubSceneToRegionScene(SceneTag subScene)
    {
        switch (subScene)
        {
            case SceneTag.seedShop:
            case SceneTag.frunbunsClubhouse:
            case SceneTag.townhall:
            case SceneTag.badgetownTowerRoom:
            case SceneTag.clothingStore:
            case SceneTag.furnitureShop:
            case SceneTag.peaksnubs:
            case SceneTag.mossprouts:
            case SceneTag.arahsHouse:
            case SceneTag.cafe:
            case SceneTag.gloffumsHouse:
            case SceneTag.laboratory:
            case SceneTag.sprinsHouse:
            case SceneTag.mimpins:
            case SceneTag.mayorsOffice:
            case SceneTag.hairSalon:
            case SceneTag.danceBarn:
            case SceneTag.newBadgetown_whitebox:
            case SceneTag.dmvOffice:
                return SceneTag.newBadgetown_whitebox;
            case SceneTag.portForward:
            case SceneTag.portforwardTowerRoom:
                return SceneTag.portForward;
            case SceneTag.nullwhereTrail:
            case SceneTag.nullwhere_towerRoom:
                return SceneTag.nullwhereTrail;
            case SceneTag.mamoonia:
            case SceneTag.mamoonia_towerRoom:
                return SceneTag.mamoonia;
            case SceneTag.pantsabearHill:
            case SceneTag.pantsabearHillTowerRoom:
                return SceneTag.pantsabearHill;
            case SceneTag.tippytop:
                return SceneTag.tippytop;
            case SceneTag.miniOobletIsland1:
                return SceneTag.miniOobletIsland1;
            case SceneTag.bungleMine:
                return SceneTag.bungleMine;
        }
        return SceneTag.notApplicable;
    }
    /// <summary>
    /// Resolves the scene to its region first, so summoning from an interior adds the herd to the
    /// surrounding region.
    /// </summary>
    public static void AddANewGleamyHerd_Region(SceneTag scene)
    {
        var region = SubSceneToRegionScene(scene);

        switch (region)
        {
            case SceneTag.notApplicable:
                Debug.LogError("no region defined for this subscene");
                return;
            case SceneTag.pantsabearHill:
                // Pantsabear Hill only accepts gleamy summoning after its quest reaches
                // runToBadgetownTower; otherwise an error tip is shown for 2 seconds.
                if (ManagerSingleton<QuestManager>.I().pantsabearHill_state >= EventChain_PantsabearHill.EventState.runToBadgetownTower)
                    AddANewGleamyHerd(region);
                else
                    ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>().Init(UI_ErrorTip.cantSummonGleamies.ToString(), 2, false);
                return;
            default:AddANewGleamyHerd(region);return;
        }
    }
    public static void AddANewGleamyHerd(SceneTag scene)
    {
        // Does nothing when the region has no log.
        var rl = Get(scene);
        if (rl == null)
            return;
        var si = SceneInfo.Get(scene);
        // Grows the array by one slot, so a region with 4 herds ends up with 5 and the new herd
        // gets index 4.
        rl.herdLogs = HelperMonkey.ResizeArray<HerdLog>(rl.herdLogs, rl.herdLogs.Length + 1);
        var ind = rl.herdLogs.Length - 1;
        int forceRadUse = -1;
        // Pantsabear Hill always gets a radius index from GetNonTimidRadiusIndex instead of the
        // random wander-radius rotation.
        if (scene == SceneTag.pantsabearHill)
            forceRadUse = si.GetNonTimidRadiusIndex();
        var log = rl.InitializeHerd(si,ind, forceRadUse);
        // Replaces the herd's default ooblets with exactly three gleamy ones (the minimum and
        // maximum are both 3) of a random species for the scene's biome.
        log.ooblets = OobletHerdData.GetOoblets(OobletLibrary.Get().GetRandomSpeciesForWorld(si.biome), OobletSpeciesData.SpeciesVariation.Rarity.gleamy, new NumberLibrary.MinMaxInt(3, 3), null);
        log.SpawnIfScene(scene, si.srcHerdForThisScene);
    }

    /// <summary>
    /// Replaces the whole herd array with freshly initialised herds. Each herd spawns only if its
    /// scene is the one currently in play.
    /// </summary>
    public void ResetHerds_Instance(SceneInfo si, bool gleamyDay = false)
    {
        if (si == null) return;
        herdLogs = new HerdLog[si.NumberOfHerds()];
        // In the wilds scene, every day divisible by 30 (for example day 30 or day 60) is a
        // challenge day.
        bool wildlandsChallengeDay = si.sceneTag == SceneTag.badgetownWilds && ((ServiceSingleton<GameManager>.I().day % 30) == 0);
        for (int i = 0; i < herdLogs.Length; i++)
        {
            EndHerdIfCan(i);
            var hrd = InitializeHerd(si, i);
            // On a challenge day only the last herd is changed, and every ooblet in it becomes the
            // library's wildlandsSecretOoblet.
            if (wildlandsChallengeDay && i == herdLogs.Length - 1)
            {
                for (int j = 0; j < hrd.ooblets.Length; j++)
                {
                    hrd.ooblets[j] = OobletLibrary.Get().wildlandsSecretOoblet;
				}
            }
            
            hrd.SpawnIfScene(si.sceneTag, si.srcHerdForThisScene);
        }
        // Scenes with no herds stop here, before the gleamy step reads herdLogs entries.
        if (herdLogs.Length == 0) return;
        if (gleamyDay)
        {
            // Only the first ooblet of each herd is checked for gleamy rarity. A gleamy herd is
            // forced only when none is already gleamy.
            int numALreadyGleamy = 0;
            for (int i = 0; i < herdLogs.Length; i++)
            {
                if (herdLogs[i].ooblets[0].rarity == OobletSpeciesData.SpeciesVariation.Rarity.gleamy)
                    numALreadyGleamy++;
            }
            if (numALreadyGleamy == 0)
            {
                var nonTimidOnes = new List<HerdLog>();
                for (var i = 0; i < herdLogs.Length; i++)
                { if (!herdLogs[i].HerdIsTimid())
                        nonTimidOnes.Add(herdLogs[i]); }
                // When every herd is timid, the day passes without a gleamy herd.
                if (nonTimidOnes.Count == 0) return;
                var idx = Random.Range(0, nonTimidOnes.Count);
                var herdLog = nonTimidOnes[idx];
                //i already narrowed down the list so i know this isnt a timid herd, now go ahead
                herdLog.ForceGleamy();
            }
        }
    }
    /// <summary>
    /// Picks a random index into rad and lets the herd react to the change through RadiiChanged.
    /// </summary>
    public void ChangeRadii(HerdLog hl, NumberLibrary.Radius[] rad)
    {
        hl.radiusGrp = UnityEngine.Random.Range(0, rad.Length);
        hl.RadiiChanged();
    }
    bool HerdIsNull(int index)
    {
        if (herdLogs == null || herdLogs.Length == 0) return true;
        if (herdLogs[index] == null || herdLogs[index].herdIndex == -1)
            return true;
        return false;
    }
    /// <summary>
    /// Sends the herd's ooblets home before clearing the slot. An empty slot is left as it is.
    /// </summary>
    public void EndHerdIfCan(int index)
    {
        if (herdLogs[index] == null) return;
        herdLogs[index].AllRunHomeBecauseDefeatedOrDayIsOver();
        herdLogs[index] = null;
    }
    /// <summary>
    /// Creates a new herd in the given slot. Its radius comes from overrideRadius when that is 0 or
    /// more, otherwise from the rotation kept in pickedWanderRadii.
    /// </summary>
    public HerdLog InitializeHerd(SceneInfo si, int index, int overrideRadius = -1)
    {
        OobletHerdData srcHerd = si.srcHerdForThisScene;
        herdLogs[index] = new HerdLog();
        if (overrideRadius >= 0) 
            herdLogs[index].radiusGrp = overrideRadius;
        else if (herdLogs[index] != null && si.wanderRadii != null)
        {
            if (!pickedWanderRadii.ContainsKey(si))
                pickedWanderRadii.Add(si, new List<int>());
            // Candidates are the wander radii not marked skipWhenPickingRandomRadii. Once every
            // candidate has been used, the history is cleared so the rotation starts again.
            List<int> possiblePicks = new List<int>();
            for (int i = 0; i < si.wanderRadii.Length; i++)
            { if (!si.wanderRadii[i].skipWhenPickingRandomRadii) possiblePicks.Add(i); }
            if (pickedWanderRadii[si].Count == possiblePicks.Count)
                pickedWanderRadii[si].Clear();
            if (possiblePicks.Count > 0) {

                // If the random pick was already used, the loop tries possiblePicks[1], [2] and so
                // on. For example, with candidates [0,1,3] and history [3], a random pick of 3
                // gives way to 1, and 1 is recorded.
                int picked = possiblePicks[UnityEngine.Random.Range(0, possiblePicks.Count)];
                for (int i = 0; i < possiblePicks.Count; i++)
                {
                    if (!pickedWanderRadii[si].Contains(picked))
                    {
                        pickedWanderRadii[si].Add(picked);
                        break;
                    }
                    else picked = possiblePicks[(i + 1) % possiblePicks.Count];
                }
                herdLogs[index].radiusGrp = picked;
            }
        }
        herdLogs[index].sceneIExistIn = si.sceneTag;
        herdLogs[index].ooblets = srcHerd.GetOoblets(herdLogs[index]);
        herdLogs[index].herdIndex = index;

        // The integer Random.Range excludes its upper bound, so the battle size is 4, 5 or 6.
        herdLogs[index].battleSize = UnityEngine.Random.Range(4, 7);
        return herdLogs[index];
    }
    /// <summary>
    /// Spawns every logged herd. If no live herd has a radius above 0, all of them first get a new
    /// random radius from the full wanderRadii array, including entries that are marked as skipped.
    /// </summary>
    public void LoadHerds(SceneInfo si)
    {
        if (herdLogs == null)
            return;
        var canRandomize = true;
        //check that are NOT at the standard radius...
        for (int i = 0; i < herdLogs.Length; i++)
        {
            var hl = herdLogs[i];
            if (hl != null && si.srcHerdForThisScene != null)
                if (hl.radiusGrp > 0) canRandomize = false;
        }
        for (int i = 0; i < herdLogs.Length; i++)
        {
            var hl = herdLogs[i];
            if (hl != null && si.srcHerdForThisScene != null)
            {
                if (canRandomize)
                {
                    hl.radiusGrp = Random.Range(0, SceneInfo.Get(si.sceneTag).wanderRadii.Length);
                }
                hl.Spawn(si.srcHerdForThisScene);
            }
        }
    }
    #endregion
    #region foragables
    /// <summary>
    /// Builds a static pickup bound to growth hook index. The preset chooses the pickup type and
    /// the item. The hook is marked as spawned even when the result is rejected.
    /// </summary>
    public StaticPickupData GrowWildPickup(int index, SceneInfo.GrowthHook hk, bool sceneIsCurrentlyLoaded)
    {
        if (staticPickups == null)
            staticPickups = new List<StaticPickupData>();
        var spd = new StaticPickupData();
        spd.useHook = true; spd.hook = index;
        LogSpawnOfHook(index);
        var somethingsWrong = false;
        ItemLibrary.RandomizationHelper rand = null;
        switch (hk.newType)
        {
            case SceneDataLibrary.GrowthPreset.fallenBranch:
                spd.pickupType = StaticPickupData.PickupType.fallenBranch;
                break;
            case SceneDataLibrary.GrowthPreset.nurnyrock:
                spd.pickupType = StaticPickupData.PickupType.nurnyRock;
                break;
            case SceneDataLibrary.GrowthPreset.trash:
                spd.pickupType = StaticPickupData.PickupType.trash;
                break;
            case SceneDataLibrary.GrowthPreset.unknown:
                Debug.LogError("not defined " + scene.ToString());
                break;
            case SceneDataLibrary.GrowthPreset.nullwhere:
                rand = RandomizationHelperLibrary.Get().GetGrowthPreset(hk.newType);
                spd.pickupType = StaticPickupData.PickupType.justItem;
                if (!GameManager.HalloweenDate())
                {
                    // Outside the Halloween date, halloweenBone items are removed from the
                    // nullwhere preset together with their weights. The loop runs backwards so
                    // RemoveAt does not shift entries it has not visited yet, which keeps items
                    // and weights aligned for the weighted pick.
                    var randItems = new List<CollectableItem>(rand.items.Select(o => o as CollectableItem).ToArray());
                    var randVals = new List<int>(rand.vals);
                    for (int i = randItems.Count - 1; i >= 0; i--)
                    {
                        if (randItems[i].IsTaggedAs(ItemTag.halloweenBone))
                        {        
                            randItems.RemoveAt(i); randVals.RemoveAt(i);
                        }                        
                    }
                    spd.item = randItems[ItemLibrary.RandomizationHelper.GetRandomIndex(randVals.ToArray())];
                }
                else
                {
                    spd.item = rand == null ? null : rand.GetRandom() as CollectableItem;
                    // On the Halloween date a bone drawn from this preset becomes a halloweenBone
                    // pickup instead of a plain item.
                    if(spd.item != null && spd.item.IsTaggedAs(ItemTag.halloweenBone))
                    { spd.pickupType = StaticPickupData.PickupType.halloweenBone; }
                }
                break;
            case SceneDataLibrary.GrowthPreset.bones:
                rand = RandomizationHelperLibrary.Get().GetGrowthPreset(hk.newType);
                spd.item = rand == null ? null : rand.GetRandom() as CollectableItem;
                spd.pickupType = StaticPickupData.PickupType.halloweenBone;
                break;
            default:
                rand = RandomizationHelperLibrary.Get().GetGrowthPreset(hk.newType);
                spd.item =  rand == null ? null : rand.GetRandom() as CollectableItem;
                spd.pickupType = StaticPickupData.PickupType.justItem;
                break;
        }
        // A null item, or an item with this particular referenceUUID, counts as a failed growth.
        // The pickup is then not logged or spawned, and the method returns null.
        if (spd.item == null || spd.item.referenceUUID == "8d0dc41ce0b2d3b40b084aa27954021b")
        {
            spd.item = null;
            somethingsWrong = true; 
        }
        if(!somethingsWrong)
            staticPickups.Add(spd);
        
        // Spawns the pickup right away only when the player is in this region. Otherwise it
        // appears through LoadStaticPickups on the next load.
        if(!somethingsWrong && sceneIsCurrentlyLoaded)
        {
            StaticPickup.Spawn(spd, SceneInfo.Get(scene));
        }
        return somethingsWrong? null : spd;
    }
    void LogSpawnOfHook(int index)
    {
        // Grows the array to index + 1 when it is too short. For example, a length of 3 and an
        // index of 5 gives a length of 6.
        if (hookEverSpawned == null || HelperMonkey.OutOfRange(index, hookEverSpawned.Length))
            hookEverSpawned = HelperMonkey.ResizeArray(hookEverSpawned, index + 1);
        hookEverSpawned[index] = true;
    }
    [Serializable]
        public class StaticPickupData : SaveableClass
        {
            public enum PickupType
            {
                justItem,
                fallenBranch,
                trash,
                nurnyRock,
                halloweenBone,
            }
            public PickupType pickupType;
            public CollectableItem item;
            public bool useHook;
            public int hook;
            public Vector3 pos, rot;
        /// <summary>
        /// The live component for this pickup, set through DebugSet. Foragables_Grow uses it to
        /// remove the pickup from the world when it replaces the entry.
        /// </summary>
        public StaticPickup loadedInWorld;
        public int savedIndex { get; set;}
	public bool isSaved { get; set;}
	public bool isImportantInstance { get { return true; } }
	public void Save(NewSaveManager saveManager){new RegionLogStaticPickupData_Save().Save(saveManager,this);}
            public void DebugSet(StaticPickup pickupComponent)
            {
                loadedInWorld = pickupComponent;
                if (pickupComponent == null)
                {
                	Debug.LogError("WHATS GOIN ON??");
            	}
        	}
            /// <summary>
            /// Branches and nurny rocks are scaled so their bounds diagonal becomes about 1.5, and
            /// trash to about 0.7. For example, a bounds magnitude of 3 gives a branch scale of
            /// 0.5. Bounds are measured at the current scale. All other types let the item size
            /// itself.
            /// </summary>
            public void SetSize(MeshRenderer meshRenderer)
            {
            switch (pickupType)
            {
                default:
                    item.SetWorldSize(meshRenderer);
                    return;
                case RegionLog.StaticPickupData.PickupType.fallenBranch:                
                case RegionLog.StaticPickupData.PickupType.nurnyRock:
                    meshRenderer.transform.localScale = Vector3.one * (1.0f / (meshRenderer.bounds.size.magnitude)) * 1f * 1.5f;
                    break;
                case RegionLog.StaticPickupData.PickupType.trash:
                    meshRenderer.transform.localScale = Vector3.one * (1.0f / (meshRenderer.bounds.size.magnitude)) * 1f * .7f;
                    break;
            }
            }
        }
        [Serializable]
        public class PhysicsPickupData : SaveableClass
        {
            public CollectableItem item;
            public Vector3 position, rotation;
            public int itemVariationIfApplicable;
        public int savedIndex { get; set;}
	public bool isSaved { get; set;}
	public bool isImportantInstance { get { return true; } }
	public void Save(NewSaveManager saveManager){new RegionLogPhysicsPickupData_Save().Save(saveManager,this);}
    }
        /// <summary>
        /// Takes a snapshot of the pickup's position, rotation, item and variation and logs it. The
        /// returned record is what ConsumePhysicsPickup later removes.
        /// </summary>
        public PhysicsPickupData LogPhysicsPickup(NewPhysicsPickup src)
        {
            var p = new PhysicsPickupData();
            p.position = src.transform.position;
            p.rotation = src.transform.eulerAngles;
            p.item = src.item;
            p.itemVariationIfApplicable = src.itemVariation;
            if (physicsPickups == null)
                physicsPickups = new List<PhysicsPickupData>();
            physicsPickups.Add(p);
            return p;
        }
    public void ConsumePhysicsPickup(PhysicsPickupData p)
    {
        if (physicsPickups == null)
            return;
        // Removal is by reference, so the caller must pass the same instance that LogPhysicsPickup
        // returned.
        physicsPickups.Remove(p);
    }
    /// <summary>
    /// Rebuilds the herds of every existing region log except index 0. On a gleamy day, exactly one
    /// region is chosen to receive a gleamy herd.
    /// </summary>
    public static void ResetHerds_STATIC(bool gleamyDay = false)
    {
        // Badgetown appears three times, so when every region has been visited it is chosen with a
        // weight of 3 in 7. The other regions are eligible only once visited.
        SceneTag[] availableScenes = { SceneTag.newBadgetown_whitebox, SceneTag.newBadgetown_whitebox, SceneTag.newBadgetown_whitebox, SceneTag.nullwhereTrail, SceneTag.mamoonia, SceneTag.portForward, SceneTag.pantsabearHill };
        bool[] satisfied = { true, true, true, WildlandsChallenge.VisitedNullwhere(), WildlandsChallenge.VisitedMamoonia(), WildlandsChallenge.VisitedPortforward(), WildlandsChallenge.VisitedPantsabearHill()};
        var challengeScene = SceneTag.notApplicable;
        if (gleamyDay)
        {
            // The first three entries are always satisfied, so this loop always ends. Pantsabear
            // Hill falls back to Badgetown until its quest reaches runToBadgetownTower.
            while (challengeScene == SceneTag.notApplicable)
            {
                int i = Random.Range(0, availableScenes.Length);
                if (satisfied[i])
                {
                    challengeScene = availableScenes[i];
                    if(challengeScene == SceneTag.pantsabearHill && ManagerSingleton<QuestManager>.I().pantsabearHill_state < EventChain_PantsabearHill.EventState.runToBadgetownTower)
                    { challengeScene = SceneTag.newBadgetown_whitebox; }
                }
            }
        }
        for (int i = 0; i < ManagerSingleton<WorldManager>.I().regionLogs.Length; i++)
        {
            if (i != 0 && ManagerSingleton<WorldManager>.I().regionLogExists[i])
            {
                bool gleamyRollOut = gleamyDay && (int)challengeScene == i;
                ManagerSingleton<WorldManager>.I().regionLogs[i].ResetHerds_Instance(SceneInfo.Get((SceneTag)i),gleamyRollOut);
            }
        }
    }
    #region day end
    internal void InitializeRegion()
    {
        if(!pickupsEverGenerated)
        { ItsGrowinTime(true); }
    }
    public void TickShrine()
    {
        if (shrine == null)
            return;
        shrine.HourlyTick();
    }
    /// <summary>
    /// Runs the day's growth for this region: foragables, fruit trees and, on day one only, mystery
    /// cans. It stops early when wild growth is off, the scene is notApplicable or there is no
    /// SceneInfo.
    /// </summary>
    public void ItsGrowinTime(bool itsDayOne)
    {
        pickupsEverGenerated = true;
        if (!SystemToggle.Get().wildGrowth)
            return;
        if (scene == SceneTag.notApplicable)
            return;
        var sceneInfo = SceneInfo.Get(scene);
        if (sceneInfo == null)
        {
            Debug.LogError("no scene info for : " + scene.ToString());
            return;
        }
        Foragables_Grow(sceneInfo, itsDayOne,false);

        FruitTree_GrowTime(sceneInfo, itsDayOne);

        if (itsDayOne)
            MysteryCanGroups_GrowTime_DayOne(scene);
    }
    
    /// <summary>
    /// Goes through each growth hook. ShouldRegrow returns 0 to regrow or -2 to clear without
    /// regrowing, and any other value leaves the hook alone. A hook that has never spawned is
    /// treated like day one.
    /// </summary>
    public void Foragables_Grow(SceneInfo sceneInfo, bool itsDayOne, bool specialRefresh)
    {
        var sceneIsCurrentlyLoaded = ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == scene;
        for (int i = 0; i < sceneInfo.growthHooks.Length; i++)
        {
            bool firstTime = !HelperMonkey.SafeFetch(i,hookEverSpawned,false);
            var doRego = false;
            var ignoreExisting = false;
            StaticPickupData isInLog = ExistingWildPickup(i);
            var shouldRego = sceneInfo.growthHooks[i].ShouldRegrow(itsDayOne || firstTime, isInLog != null, specialRefresh,sceneInfo);
            if (shouldRego == 0) doRego = true;
            if (shouldRego == -2) ignoreExisting = true;
            if (doRego  || ignoreExisting)
            {
                if (isInLog != null)
                {

                    // An existing pickup is replaced only half of the time, unless specialRefresh
                    // forces it. If it is kept, no new pickup grows on that hook.
                    if (HelperMonkey.PercentBasedChance(50f, 100f)||specialRefresh)
                    {
                        if(isInLog.loadedInWorld!=null)
                            isInLog.loadedInWorld.EndSelf();
                        staticPickups.Remove(isInLog);

                        if(doRego)
                            GrowWildPickup(i,sceneInfo.growthHooks[i],sceneIsCurrentlyLoaded);
                    }
                }
                else if(doRego)
                {
                    GrowWildPickup(i,sceneInfo.growthHooks[i],sceneIsCurrentlyLoaded);
                }
            }
        }
    }
    #region mystery cans
    /// <summary>
    /// Only Badgetown seeds cans on day one. It creates one group per can data entry, and each
    /// group that reports DayOne spawns one can for every child of the prefab's "cans" transform.
    /// </summary>
    private void MysteryCanGroups_GrowTime_DayOne(SceneTag scene)
    {
        if (scene != SceneTag.newBadgetown_whitebox) return;
        if (mysteryCanGroups == null)
        {
            mysteryCanGroups = new List<RegionData.MysteryCanGroup>();
            for (int i = 0; i < WorldLibrary.MysteryCanPrefab.GetCanDatas(scene).Length; i++)
                mysteryCanGroups.Add(new RegionData.MysteryCanGroup().Init(i));
        }
        for (int i = 0; i < mysteryCanGroups.Count; i++)
        {
            if (mysteryCanGroups[i].DayOne(scene))
            {
                mysteryCanGroups[i].Spawn(WorldLibrary.MysteryCanPrefab.GetCanData(scene,i).prefab.transform.Find("cans").childCount);
            }
        }
    }
    /// <summary>
    /// The normal day-end refill spawns at most one group.
    /// </summary>
    public void MysteryCanGroups_GrowTime_DayEnd(SceneTag scene)
    {
        MysteryCanGroups_GrowTime_Custom(scene, "normal", 1);
    }
    /// <summary>
    /// Shuffles the can-group indices and spawns up to numOfGroups empty groups whose data lists
    /// spawnEvent; -1 means no limit. Missing group records are created as they are needed.
    /// </summary>
    public void MysteryCanGroups_GrowTime_Custom(SceneTag scene,string spawnEvent, int numOfGroups = -1)
    {
        var canDatas = WorldLibrary.MysteryCanPrefab.GetCanDatas(scene);
        if (canDatas == null)
            return;
        if (mysteryCanGroups == null)
        {
            mysteryCanGroups = new List<RegionData.MysteryCanGroup>();
            for (int i = 0; i < canDatas.Length; i++)
                mysteryCanGroups.Add(new RegionData.MysteryCanGroup().Init(i));
        }
        var potentialIndices = new List<int>();
        for (int i = 0; i < canDatas.Length; i++)
            potentialIndices.Add(i);
        HelperMonkey.RandomizeList(potentialIndices);
        var numAdded = 0;
        for (int z = 0; z < potentialIndices.Count; z++)
        {
            if (numOfGroups != -1)
            { if (numAdded >= numOfGroups) break; }
            int i = potentialIndices[z];
            var groupLog = RegionData.MysteryCanGroup.GetByPrefabIndex(mysteryCanGroups, i);
            if (groupLog == null)
            {
                groupLog = new RegionData.MysteryCanGroup().Init(i);
                mysteryCanGroups.Add(groupLog);
            }
            var doGrowthResult = groupLog.NumPresent() == 0;
            if (!canDatas[i].ContainsSpawnEvent(spawnEvent))
                doGrowthResult = false;
            
            if(spawnEvent == "wildsQuest")
            {
                // For wildsQuest, a tagged area is skipped until the next wildlands level reaches
                // its unlock level. For example, at level 2 with a spicy unlock of 4, 3 is less
                // than 4, so the spicy group is skipped.
                if (canDatas[i].specialTag == "spicy" &&        ManagerSingleton<WorldManager>.I().wildlandsLevel + 1 <      WildlandsSystemLibrary.Get().spicyAreaUnlockLevel)
                    doGrowthResult = false;
                if (canDatas[i].specialTag == "fishing" &&      ManagerSingleton<WorldManager>.I().wildlandsLevel + 1 <    WildlandsSystemLibrary.Get().fishingAreaUnlockLevel)
                    doGrowthResult = false;
                if (canDatas[i].specialTag == "nurny" &&          ManagerSingleton<WorldManager>.I().wildlandsLevel + 1 <       WildlandsSystemLibrary.Get().nurnyAreaUnlockLevel)
                    doGrowthResult = false;
            }
            if (doGrowthResult)
            {
                groupLog.Spawn(canDatas[i].prefab.transform.Find("cans").childCount);
                numAdded++;
            }
        }
    }
    #endregion
    private void FruitTree_GrowTime(SceneInfo sceneInfo, bool itsDayOne)
    {
        if (sceneInfo.fruitTrees == null || sceneInfo.fruitTrees.Length == 0) return;
        // When the scene's tree count changes, the array is rebuilt and all earlier tree data is
        // lost.
        if (fruitTrees == null || fruitTrees.Length != sceneInfo.fruitTrees.Length)
            fruitTrees = new FruitTreeData[sceneInfo.fruitTrees.Length];
        for (int i = 0; i < sceneInfo.fruitTrees.Length; i++)
        {
            if (fruitTrees[i] == null)
            {
                fruitTrees[i] = new FruitTreeData();
                // A lastGrow of -9999 makes the first check pass, so a new tree is filled right
                // away.
                fruitTrees[i].lastGrow = -9999;
                fruitTrees[i].randID = Random.Range(0, 1000);
            }
            var crop = FarmingLibrary.Get().GetCropType(sceneInfo.fruitTrees[i]);
            // Refills once the fruit time has passed. For example, lastGrow 10 with a fruit time
            // of 3 refills on day 13. The count is set to harvestYields, not added to it.
            if (itsDayOne || ServiceSingleton<GameManager>.I().day >= fruitTrees[i].lastGrow + crop.FruitTimeInDays())
            {
                fruitTrees[i].fruits = crop.harvestYields;
                fruitTrees[i].lastGrow = ServiceSingleton<GameManager>.I().day;
                fruitTrees[i].cropTag = crop.cropTag;
            }
        }
    }
    /// <summary>
    /// Returns the first hook-bound pickup on the given hook, or null when there is none.
    /// </summary>
    StaticPickupData ExistingWildPickup(int index)
    {
        if (staticPickups == null) return null;
        for(int i=0;i<staticPickups.Count;i++)
        {
            if (staticPickups[i].useHook && staticPickups[i].hook == index)
                return staticPickups[i];
        }
        return null;
    }
    #endregion
    #endregion
    #region saveloading
    public int savedIndex { get; set; }
    public bool isSaved { get; set; }
    public bool isImportantInstance { get { return true; } }
    public void Save(NewSaveManager saveManager)
    { new RegionLog_Save().Save(saveManager, this); }
    #endregion
}
