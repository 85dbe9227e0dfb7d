using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Singleton manager that owns the player's house template, farm size and sent-mail list, and
/// registers itself as an important saveable instance. It prepares scenes after loading, drops
/// items from weeds, runs the ooblet harvest cutscene, opens containers, fires periodic world ticks
/// and provides debug farming tools.
/// </summary>
public class WorldItemManager : ManagerSingleton<WorldItemManager>, SaveableClass
{
    #region SaveableClass
    public int savedIndex { get; set; }

    public bool isSaved { get; set; } = false;

    public bool isImportantInstance { get { return true; } }

    /// <summary>
    /// Saving is handed to a separate save class, which receives this manager. savedIndex and
    /// isSaved are the state that SaveableClass requires.
    /// </summary>
    public void Save(OobSave.NewSaveManager saveManager) {
        new OobSave.WorldItemManager_Save().Save(saveManager, this);
    }
    #endregion
        
    public int nextPlacedItemRotation;

    public PlayerBuildingTemplate playerHouse;
    /// <summary>
    /// Builds a new template on every read and copies only the shop's wallpaper and flooring from
    /// PlayerShopManager into the A slots. Changes made to the returned object are not kept, and
    /// every other slot stays null.
    /// </summary>
    public PlayerBuildingTemplate playerShop
    {
        get
        {
            PlayerBuildingTemplate sh = new PlayerBuildingTemplate();
            sh.wallpaperA = ManagerSingleton<PlayerShopManager>.I().shopWallpaper; 
            sh.floorA = ManagerSingleton<PlayerShopManager>.I().shopFlooring;
            return sh;
        }
    }

   

    public List<SendableMailData> everSentMail;

    public int farmSize;

    public const bool showFurnitureTutorial = false;


    /// <summary>
    /// Serializable, so the debug GUI can dump it with JsonUtility. It holds one building's
    /// decorative choices: outer walls, legacy single wallpaper and floor slots plus three of each,
    /// inner and outer decor arrays, and a size level.
    /// </summary>
    [Serializable]
    public class PlayerBuildingTemplate: SaveableClass
    {
        public DecorativeItem outerWalls_covering; //covering goes over base

        public DecorativeItem wallpaper_legacy;
        public DecorativeItem wallpaperA;
        public DecorativeItem wallpaperB;
        public DecorativeItem wallpaperC;

        public DecorativeItem floor_legacy;
        public DecorativeItem floorA;
        public DecorativeItem floorB;
        public DecorativeItem floorC;

        public DecorativeItem[] innerDecor;
        public DecorativeItem[] outerDecor;

        public DecorativeItem outerWalls_base; //base always under covering

        public int buildingSize;

        /// <summary>
        /// Picks outer walls in priority order: covering, then base, then the library fallback. The
        /// fallback is written into outerWalls_base, so later calls return it directly and it stays
        /// on the template.
        /// </summary>
        public DecorativeItem ToRender_GetOuterWalls()
        {

            if (outerWalls_covering != null) { return outerWalls_covering; }

            if(outerWalls_base != null) { return outerWalls_base; }

            outerWalls_base = PlayerBuildingLibrary.Get().fallbackOuterWalls;
            return outerWalls_base;
        }

        #region SaveableClass
        public int savedIndex { get; set; }

        public bool isSaved { get; set; } = false;

        public bool isImportantInstance { get { return true; } }

        public void Save(OobSave.NewSaveManager saveManager) {
            new OobSave.WorldItemManagerPlayerBuildingTemplate_Save().Save(saveManager, this);
        }
        #endregion

        /// <summary>
        /// Copies a legacy wallpaper or floor into all three of its slots, then clears the legacy
        /// field so the copy happens only once. A template with only legacy fields set ends up
        /// showing the same item in A, B and C.
        /// </summary>
        public void OnLoad()
        {
            if (wallpaper_legacy != null) { wallpaperA = wallpaper_legacy; wallpaperB = wallpaper_legacy; wallpaperC = wallpaper_legacy; wallpaper_legacy = null; }
            if (floor_legacy != null) { floorA = floor_legacy; floorB = floor_legacy; floorC = floor_legacy; floor_legacy = null; }
        }

        /// <summary>
        /// Return codes: -3 when decorating is disabled. For the second-floor item: 0 at size 0, -1
        /// at size 1 or more, -4 for a negative size. For the attic: 0 at size 1, -1 at size 2 or
        /// more, -2 at size 0, -4 for a negative size. Any other item returns -4. Example: a house
        /// of size 1 checking the attic gets 0.
        /// </summary>
        public static int CanBuyThisUpgrade(CollectableItem item)
        {
            if (!SystemToggle.CanDecorate()) { return -3; }
            if (item.referenceUUID == "db1c97f61a11f2c4cb60acd7a5e23b87") //"decay bear second floor"
            {
                if (WorldItemManager.I().playerHouse.buildingSize == 0) { return 0; }
                else if (WorldItemManager.I().playerHouse.buildingSize >= 1) { return -1; }
                else { return -4; }
            }
            if (item.referenceUUID == "9b7c6d75128afea4fa285fdca20f7180") //"decay bear attic" 
            {
                if (WorldItemManager.I().playerHouse.buildingSize == 1) { return 0; }
                else if (WorldItemManager.I().playerHouse.buildingSize >= 2) { return -1; }
                else if (WorldItemManager.I().playerHouse.buildingSize == 0) { return -2; }
                else { return -4; }
            }
            return -4;
        }

        /// <summary>
        /// Logs the statistic, then sets buildingSize directly to 1 or 2 instead of adding one. It
        /// makes no check of its own, so applying the attic at size 0 jumps straight to 2. Unknown
        /// UUIDs do nothing.
        /// </summary>
        public static void UpgradeHouse(CollectableItem item)
        {
            switch (item.referenceUUID)
            {
                case "db1c97f61a11f2c4cb60acd7a5e23b87": //"decay bear second floor" 
                    ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.increasedHouseSize);
                    ManagerSingleton<WorldItemManager>.I().playerHouse.buildingSize = 1;
                    break;
                case "9b7c6d75128afea4fa285fdca20f7180": //"decay bear attic" 
                    ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.increasedHouseSize);
                    ManagerSingleton<WorldItemManager>.I().playerHouse.buildingSize = 2;
                    break;
            }
        }
    }

    

    /// <summary>
    /// The interaction argument is ignored. The wardrobe panel is fetched and re-initialized on
    /// every call.
    /// </summary>
    public void OpenMirror(PlayerInteraction i)
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_Wardrobe>(null).Init();
    }
  

    /// <summary>
    /// Interactables are initialized first, then the building matching the current scene tag is
    /// rendered. The three scene checks are independent, so any other scene gets only the
    /// interactable setup.
    /// </summary>
    public void SceneWasLoaded()
    {

        Interactable.InitAll();

        ServiceSingleton<GameManager>.I().WhatSceneAreWeIn();

        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerFarm)
        {
            RenderPlayerHouse();
        }

        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerHouse)
        {
            RenderPlayerHouseInterior();

            if (ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.buyFurniture) > 0){
                ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.placedFurniture);
            }
        }

        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerShop)
        {
            RenderPlayerShopInterior();
        }
    }

    /// <summary>
    /// Two nested PercentBasedChance gates decide the drop. The inner one gives 1 or 2 nurny,
    /// because Unity's integer Random.Range excludes its maximum. Otherwise a seed is picked from
    /// the list below, where clothplant fills three of six entries, so half of seed drops are
    /// clothplant. Clothplant drops 3 or 4 seeds and any other seed drops 1. All drops spawn half a
    /// unit above the position.
    /// </summary>
    public void WeedGoodies(Vector3 position, SceneTag scene)
    {
        if (HelperMonkey.PercentBasedChance(9, 100))
        {
            if (HelperMonkey.PercentBasedChance(35, 100))
            {
                PickupSpawner.I().ItemExplosion_New(FullItemLibrary.Get().GetItem("nurny"), UnityEngine.Random.Range(1, 3), position + UnityEngine.Vector3.up * 0.5f, 0.55f, scene, false, 1, true);
                return;
            }

            CropTag[] possible = new CropTag[] { CropTag.clothplant, CropTag.clothplant, CropTag.clothplant, CropTag.pompadoot, CropTag.flooti, CropTag.sweetiebeetie };
            SeedItem chosen = FullItemLibrary.Get().GetSeedItem(possible[UnityEngine.Random.Range(0, possible.Length)]);
            PickupSpawner.I().ItemExplosion_New(chosen, chosen.associatedCrop == CropTag.clothplant ? UnityEngine.Random.Range(3, 5) : 1, position + UnityEngine.Vector3.up * 0.5f, 0.55f, scene, false, 1, true);
        }
    }

    

    /// <summary>
    /// Gives the layout variant for a scene: the house's buildingSize for the house, farmSize for
    /// the farm, and 0 for every other scene.
    /// </summary>
    public int GetSceneOverrideIndex(SceneTag s)
    {
        if (s == SceneTag.playerHouse)
        {
            return playerHouse.buildingSize;
        }
        if (s == SceneTag.playerFarm)
        {
            return farmSize;
        }

        return 0;
    }


    /// <summary>
    /// Needs a GameObject named playerHouseHook in the loaded scene, because the transform is read
    /// straight from the Find result. Passing null renders the stored playerHouse; any other
    /// template is rendered in its place without being stored.
    /// </summary>
    public void RenderPlayerHouse(PlayerBuildingTemplate house = null)
    {
        Transform t = GameObject.Find("playerHouseHook").transform;

        PlayerBuildingLibrary.RenderBuilding(house==null? playerHouse:house, t);
    }

    /// <summary>
    /// Same pattern as the exterior, anchored on buildingHook, with "playerHouse" passed as the
    /// interior key.
    /// </summary>
    public void RenderPlayerHouseInterior(PlayerBuildingTemplate house = null)
    {
        Transform t = GameObject.Find("buildingHook").transform;

        PlayerBuildingLibrary.RenderInterior_New(house==null?playerHouse:house, t, "playerHouse");
    }

    /// <summary>
    /// Goes through the playerShop getter, so each render uses a fresh template built from the
    /// shop's current wallpaper and flooring.
    /// </summary>
    public void RenderPlayerShopInterior()
    {
        Transform t = GameObject.Find("buildingHook").transform;

        PlayerBuildingLibrary.RenderInterior_New(playerShop, t, "playerShop");
    }

    /// <summary>
    /// The coroutine runs on this manager rather than on the buddy, so it keeps running while the
    /// buddy is disabled and moved.
    /// </summary>
    public void HarvestCreature(HomeBuddy bud, GameObject animatedPrefab, Vector3 pos)
    {
        StartCoroutine(HarvestCreatureRoutine(bud, animatedPrefab, pos, Quaternion.identity));
    }


    /// <summary>
    /// Delay between spawning the animated prefab and enabling its Animator; it is serialized so it
    /// can be tuned in the Inspector.
    /// </summary>
    [SerializeField] float debug_waitTime = 0.75f;
    /// <summary>
    /// Order of the cutscene: mute the music and play the harvest sound, hide the buddy, spawn the
    /// prefab, then animate, bounce and play particles. Next it brings the buddy back facing 180
    /// degrees, plays the celebration music and reactions, shows the ooblet-get panel and waits for
    /// it. Finally it restores the music, resumes navigation, assigns a role and ends the
    /// cinematic. With the default delay, the fixed waits total 0.75+0.25+1.25+1+0.25 = 3.5
    /// seconds, plus however long the panel stays open.
    /// </summary>
    IEnumerator HarvestCreatureRoutine(HomeBuddy bud, GameObject animatedPrefab, Vector3 pos, Quaternion rot)
    {
        GraphicsLibrary gLib = GraphicsLibrary.Get(); OobletLibrary oLib = OobletLibrary.Get();

        // Captured before the switch to MusicTag.none so the same track can be restored after the
        // panel closes.
        MusicTag oldMusic = ManagerSingleton<MusicManager>.I().currentMusic;
        ManagerSingleton<MusicManager>.I().TransitionToThisMusic(MusicTag.none, 0.1f, 0.0f, 0.0f);
        ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().harvestingOobletSound);

        float waitTime = debug_waitTime;
        yield return null;

        // Code-driven movement is disabled before the buddy is parked far off at
        // (-1000,-1000,-1000) while the prefab plays. ResumeNavMeshAgentControl is called near the
        // end of the routine.
        bud.OC().DisableForBeingMovedInCode();
        bud.transform.position = new Vector3(-1000, -1000, -1000);

        GameObject go = GameObject.Instantiate<GameObject>(animatedPrefab, pos, rot);
        // The CinematicEvent must sit on the prefab's root object; it is used later for the
        // particles and for RoutineEnded.
        CinematicEvent ce = go.GetComponent<CinematicEvent>();

        yield return new WaitForSeconds(waitTime);

        Animator anim = go.GetComponentInChildren<Animator>();
        anim.enabled = true;

        GameObject gg = GameObject.Instantiate<GameObject>(OobletLibrary.Get().rootBouncer);
        Animation anima = gg.GetComponent<Animation>();
        // A newly instantiated rootBouncer supplies the Animation used to bounce the prefab's root
        // transform.
        HelperMonkey.I().Bounce(OobletLibrary.Get().clips[5], anima, go.transform);

        ce.PlayParticleEffects();

        yield return new WaitForSeconds(0.25f);

        // Places the buddy a quarter unit above the harvest point, rotated 180 degrees about Y.
        bud.OC().Teleport(pos+Vector3.up*0.25f, Quaternion.Euler(new Vector3(0, 180, 0)), false);
        bud.OC().Bounce(1);

        ManagerSingleton<MusicManager>.I().TransitionToThisMusic(AudioLibrary.Get().oobletGetMusic, 0.01f, 0.5f, 0.0f);

        bud.OC().AnimateFaceAndThenRevert(bud.Stats().oobletType.happyFace, 2);
        bud.OC().PlayHappy();
        bud.OC().Lovehearts();
        yield return new WaitForSeconds(1.25f);

        AudioLibrary.Get().RandomOobletJibber().Play();



        yield return new WaitForSeconds(1f);

        bud.OC().Bounce(1);
        yield return new WaitForSeconds(0.25f);

        ManagerSingleton<UIManager>.I().GetPanel<UI_OobletGet>(null).Go(bud.Stats());
        // Polls once per frame until UI_OobletGet.instance is null, which holds back the music
        // restore and the follow logic until then.
        while (UI_OobletGet.instance != null)
        {
            yield return null;
        }
        ManagerSingleton<MusicManager>.I().TransitionToThisMusic(oldMusic, 0.5f, 1.0f, 0.0f);

        bud.OC().ResumeNavMeshAgentControl();

        // At most 8 follow babies. With 7 already following, this buddy becomes the eighth; with
        // 8, it is initialized normally instead.
        int babyCap = 8;
        if (ManagerSingleton<OobletManager>.I().NumberOfFollowBabies() < babyCap)
        {
            bud.OC().BecomeFollowBaby().Init(true, Player.instance);
        }
        else
        {
            bud.Init();
        }

        ce.RoutineEnded();
    }

    /// <summary>
    /// Creates an empty template, so buildingSize (0) can be read by GetSceneOverrideIndex,
    /// rendering and the debug GUI before anything else assigns playerHouse.
    /// </summary>
    protected override void Init()
    {
        playerHouse = new PlayerBuildingTemplate();
    }


    #region debug
    /// <summary>
    /// Draws a notice box if no instance exists yet; otherwise it forwards to the instance's GUI.
    /// </summary>
    public static void Static_DebugGUI()
    {
        if (HasInstance == false) { GUILayout.Box("no instance of this class exists yet"); return; }

        instance.Instance_DebugGUI();
    }

    #endregion debug
    /// <summary>
    /// Reads the furniture record from the target's PlacedItemInteractor. Contents are created the
    /// first time and sized by ContainerSize. An item tagged both oven and container initializes
    /// both panels.
    /// </summary>
    public void OpenContainer(PlayerInteraction i)
    {
        TileStuff.TileObject_Furniture obj = i.target.GetComponent<PlacedItemInteractor>().pwi2;

        if (obj.contents == null) { obj.contents = new InventoryContainer(); obj.contents.SetSizeTo(obj.item.ContainerSize()); }

        if (obj.item.IsTaggedAs(ItemTag.oven))
        { ManagerSingleton<UIManager>.I().GetPanel<UI_Oven>(null).Init(obj); }

        if (obj.item.IsTaggedAs(ItemTag.container))
        { ManagerSingleton<UIManager>.I().GetPanel<UI_NewContainer>(null).Init(obj); }
    }

    /// <summary>
    /// Gathers packs from five shop sources and keeps each seed's crop. Non-seed items and ooblet
    /// bulbs are skipped. Duplicates stay in the list, so crops sold in several shops are picked
    /// more often by AutoGrow's random choice.
    /// </summary>
    private CropTag[] CropsAvailableInShops()
    {
        List<CropTag> l = new List<CropTag>();

        List<ShopPack> ps = new List<ShopPack>();

        var seedShopPacks = ShopLibrary.Get().portforwardSeedShop.packs;      
        for (int i = 0; i < seedShopPacks.Length; i++) { ps.Add(seedShopPacks[i]); }
        seedShopPacks = ShopLibrary.Get().mamooniaSeedShop.packs;      
        for (int i = 0; i < seedShopPacks.Length; i++) { ps.Add(seedShopPacks[i]); }
        seedShopPacks = ShopLibrary.Get().meedsSeedsPacks;      
        for (int i = 0; i < seedShopPacks.Length; i++) { ps.Add(seedShopPacks[i]); }
        seedShopPacks = ShopLibrary.Get().nullwhereShop.packs;      
        for (int i = 0; i < seedShopPacks.Length; i++) { ps.Add(seedShopPacks[i]); }
        seedShopPacks = ShopLibrary.Get().pbhEoieenShop.packs;      
        for (int i = 0; i < seedShopPacks.Length; i++) { ps.Add(seedShopPacks[i]); }

        Debug.Log(ps.Count);

        for (int i = 0; i < ps.Count; i++)
        {
            for (int j = 0; j < ps[i].items.Length; j++)
            {
                SeedItem item = ps[i].items[j].item as SeedItem;

                if (item == null) { continue; }

                Debug.Log(item.name);

                if (item.associatedCrop == CropTag.oobletBulb) { continue; }

                l.Add(item.associatedCrop);
            }
        }

        return l.ToArray();
    }
    /// <summary>
    /// The house-level button cycles the size through 0, 1, 2 and back to 0 using modulo 3. The
    /// label shows the house template as JSON.
    /// </summary>
    public void Instance_DebugGUI()
    {
        if (GUILayout.Button("auto grow a bunch of crops")) { AutoGrow(DeveloperSettings.Get().autoFillCrops); }
        if (GUILayout.Button("auto grow a bunch of crops - only ones in shops")) { CropTag[] whiteList = CropsAvailableInShops(); AutoGrow(whiteList); }
        if (GUILayout.Button("auto grow (plus ooblet bulbs)")) { AutoGrow(DeveloperSettings.Get().autoFillCrops, true); }

        if (GUILayout.Button("untill")) { Untill_Auto(); }
        if (GUILayout.Button("auto till x")) { AutoTill(true);}
        if (GUILayout.Button("auto till z ")) { AutoTill(false); }
        if (GUILayout.Button("auto till rect")) { AutoTillRect(); }

        if (GUILayout.Button("upgrade farm")) { UpgradeFarmToSize_1(); }

        if (GUILayout.Button("Change House Level To: "+((playerHouse.buildingSize+1)%3).ToString()))
        {
            playerHouse.buildingSize = (playerHouse.buildingSize+1)%3;
        }

        GUILayout.Label(JsonUtility.ToJson(playerHouse));
    }

    /// <summary>
    /// farmSize is set first because it is then used as the index into farmTilesNatureJunk, so that
    /// array needs an entry at index 1.
    /// </summary>
    public void UpgradeFarmToSize_1()
    {
        farmSize = 1;
        TileStuff.TileManager.I().PrewarmTiles(SceneTag.playerFarm);
        TileStuff.TileManager.PlaceNatureJunk(SceneDataLibrary.Get().farmTilesNatureJunk[farmSize]);
    }

    /// <summary>
    /// Rounds the player's x and z to the nearest integers and untills the farm tile there, if one
    /// exists. Example: a player at (3.6, 0, -1.2) affects the tile at (4, 0, -1).
    /// </summary>
    private void Untill_Auto()
    {
        List<TileStuff.TileData> l = TileStuff.TileManager.I().tiles;

        float x_1 = Mathf.RoundToInt(Player.instance.transform.position.x);
        float z_1 = Mathf.RoundToInt(Player.instance.transform.position.z);

        Vector2 pos = new Vector2(x_1, z_1);

        TileStuff.TileData d = TileStuff.TileManager.I().FindTile(SceneTag.playerFarm, new Vector3(pos.x, 0, pos.y));

        if (d == null) { return; }

        d.FarmData(true).UnTill();
    }

    /// <summary>
    /// Tills every empty farm tile whose rounded x matches the player's rounded x (or z when x is
    /// false), which covers a whole line across the farm.
    /// </summary>
    private void AutoTill(bool x)
    {
        List<TileStuff.TileData> l = TileStuff.TileManager.I().tiles;

        float v = Mathf.RoundToInt(x ? Player.instance.transform.position.x : Player.instance.transform.position.z);

        if (l == null) { return; }

        for (int i = 0; i < l.Count; i++)
        {
            if (l[i] == null) { continue; }

            if (Mathf.RoundToInt(x ? l[i].position.x : l[i].position.z) != v) { continue; }

            if (l[i].status != TileStuff.TileStatus.empty) { continue; }

            if (l[i].scene != SceneTag.playerFarm) { continue; }

            l[i].FarmData(true).Till(null);
        }
    }

    /// <summary>
    /// Tills the eight empty tiles around the player's rounded position but not the tile
    /// underneath. Each Vector2's y maps to world z.
    /// </summary>
    private void AutoTillRect()
    {
        List<TileStuff.TileData> l = TileStuff.TileManager.I().tiles;

        float x_1 = Mathf.RoundToInt(Player.instance.transform.position.x);
        float z_1 = Mathf.RoundToInt(Player.instance.transform.position.z);

        List<Vector2> l2 = new List<Vector2>();
        l2.Add(new Vector2(x_1, z_1) + Vector2.right);
        l2.Add(new Vector2(x_1, z_1) + Vector2.right + Vector2.up);
        l2.Add(new Vector2(x_1, z_1) + Vector2.up);
        l2.Add(new Vector2(x_1, z_1) + Vector2.left + Vector2.up);
        l2.Add(new Vector2(x_1, z_1) + Vector2.left);
        l2.Add(new Vector2(x_1, z_1) + Vector2.left + Vector2.down);
        l2.Add(new Vector2(x_1, z_1) + Vector2.down);
        l2.Add(new Vector2(x_1, z_1) + Vector2.right + Vector2.down);

        for (int i = 0; i < l2.Count; i++)
        {
            TileStuff.TileData d = TileStuff.TileManager.I().FindTile(SceneTag.playerFarm, new Vector3(l2[i].x, 0, l2[i].y));

            if (d == null) { continue; }
            if (d.status != TileStuff.TileStatus.empty) { continue; }

            d.FarmData(true).Till(null);
        }
    }

    /// <summary>
    /// Tilled farm tiles are skipped whenever PercentBasedChance(70,100) passes. A tile with no
    /// crop gets a random one from crops. Every remaining tile, including those already planted,
    /// has its progress set to the common grow time times a random 0.25 to 1, truncated, and is
    /// then watered. Example: a grow time of 100 and a roll of 0.5 give progress 50.
    /// </summary>
    public void AutoGrow(WorldItemManager.CropTag[] crops, bool plusOobletCrops = false)
    {
        Debug.Log(crops.Length);

        List<TileStuff.TileData> l = TileStuff.TileManager.I().tiles;

        for (int i = 0; i < (l == null ? 0 : l.Count); i++)
        {
            if (l[i] == null) { continue; }
            if (l[i].scene != SceneTag.playerFarm) { continue; }

            TileStuff.TileObject_Farm tof = l[i].FarmData(true);


            if (tof == null) { continue; }

            if (!tof.tilled) { continue; }

            if (HelperMonkey.PercentBasedChance(70, 100)) { continue; }

            if (!tof.cropPlanted)
            {
                WorldItemManager.CropTag crop = crops[UnityEngine.Random.Range(0, crops.Length)];
                tof.crop = FarmingLibrary.Get().GetCropType(crop);
                tof.cropPlanted = true;
            }
            float ticksToGrow = tof.crop.GetGrowTime(OobletSpeciesData.SpeciesVariation.Rarity.common)*UnityEngine.Random.Range(0.25f, 1);
            tof.cropGrowthProgress = (int)ticksToGrow;
            tof.Water();
        }
    }

    /// <summary>
    /// After the game has run more than 20 ticks, wild objects grow whenever the time of day is a
    /// multiple of 240. Shrines tick at every multiple of 60, so time 480 triggers both.
    /// </summary>
    public void Tick(int tick)
    {
        if (ServiceSingleton<GameManager>.I().ticksGameRunning > 20 && ServiceSingleton<GameManager>.I().timeOfDayInTicks %240 == 0 )
        {
            ManagerSingleton<WorldManager>.I().GrowNewWildObjects();
        }

        if (ServiceSingleton<GameManager>.I().timeOfDayInTicks % 60 == 0)
        {
            ManagerSingleton<WorldManager>.I().TickShrines();
        }
    }

    #region enums
    /// <summary>
    /// Members get implicit integers by position, with notApplicable as 0. Inserting or reordering
    /// members shifts the number of every later member.
    /// </summary>
    public enum CropTag
    {
        notApplicable, plamp, reetroot, dennisobell, crumberry, quib, rhubulb, d, e, f, g, fdsfs, ddddd, aaa, gggg, ffffff, rrrr, fdsfdsfds, pddd, oobletBulb,
        flurmbit, lopauliflower, thimbi, muz, fartichoke, pletelie, planklet, bubblesprouts, kuiyama, cakeorn, hyperglob, melontim, cellulettuce, caroot, sweetiebeetie,
        flooti, springbean, sparkflower, pompadoot, freep, zinooka, dregplant, clothplant
    }
    #endregion enums
}
