/*
 * Describes one way to begin a game: starting money, ooblets, items, scene, clock, town project
 * shortcuts, player defaults and dev switches, plus furniture and pickups to lay out in the world.
 * The running scenario is reached through Get, which reads MetaManager's current scenario.
 * Initialize sets the clock, tints the NPC materials and then calls BeginGameRunning. That method
 * moves MetaManager into the game state, gives GameManager the event chain flags and system
 * toggles, builds the event chains and a new save, and starts the first day.
 */
using UnityEngine;
using TileStuff;
using OobSave;

public class StartingScenario : ReferenceableObject
{
    public string visualName;

    public bool[] eventLoad;

    public SystemToggle systemToggle;

    public int money;
    public BattleTestHelper.OobletTemplateHelper[] starterOoblets;

    public CollectableItem[] starterItems;

    public SceneTag defaultScene;

    public int startTime;
    public int startDay;

    public TownProjects.TownProjectTag[] autoCompleteTheseProjects;
    public TownProjects.TownProjectTag[] autoStartTheseProjects;
    public bool autoStartNewFlatProjects;
    public bool autoCompleteAllProjects;

    public string playerName;

    public int playerPreset = 0;

    public NumberLibrary.PlayerCharacterProperties defaultPlayerCharacterProperties;

    public enum GameInitType { quickstart_debug, normal, quickstart_normal };
    public GameInitType gameInitType;

    public bool[] doBeginDailies;

    public CustomDevSettings customDevSettings;
    [System.Serializable]
    public class CustomDevSettings
    {
        public bool holdFarmingTrigger = false;
        public bool ignoreFarmingTrigger = false;
        public bool disableCameraMovementDuringPettingCutscene = false;

        /// <summary>
        /// Reads the dev settings of whichever scenario MetaManager currently holds, not of any
        /// particular asset.
        /// </summary>
        public static CustomDevSettings Get()
        {
            return StartingScenario.Get().customDevSettings;
        }
    }
    public int beginAtBundle = -1;
    public bool skipPbhOpeningCutscene = true;
    public Color temp_npcColor;

    [System.Serializable]
    public class PrePlacedItem
    {
        public PlaceableItem item;
        public SceneTag scene;
        public Vector3 position;
        public int rotation;

        public PrePlacedItem(){}
        /// <summary>
        /// Captures a furniture tile object's item, scene, position and quarter-turn rotation so
        /// that Place can put it back later.
        /// </summary>
        public PrePlacedItem(TileObject_Furniture itm)
        {
            item = itm.item;
            scene = itm.scene;
            position = itm.position;
            rotation = itm.rot;
        }

        public void Place()
        {
            ItemLibrary.ItemFootprintData footprint = ItemLibrary.Get().GetFootprint(item.size_n);
            // rotation counts quarter turns about the vertical axis, so 1 gives 90 degrees and 3
            // gives 270.
            Quaternion rot = Quaternion.Euler(0, rotation * 90, 0);

            Vector3 v = position;
            v -= rot * new Vector3( footprint.relativeTilePositions[0].x, 0, footprint.relativeTilePositions[0].y);

            Vector3[] footprints = new Vector3[footprint.relativeTilePositions.Length];

            for (int i = 0; i < footprints.Length; i++)
            {
                footprints[i] = rot * new Vector3(footprint.relativeTilePositions[i].x, 0, footprint.relativeTilePositions[i].y);
                footprints[i] += v;
            }
            // The tile manager receives the stored position, quarter-turn rotation and scene
            // exactly as they are stored.
            ManagerSingleton<TileManager>.I().PlaceItem_New(item, position, rotation, scene, false);
        }
    }
    public PrePlacedItem[] prePlacedItems;

    /// <summary>
    /// Places each entry of prePlacedItems in array order, then places the nature junk at each hook
    /// object.
    /// </summary>
    public void PrePlacedItems()
    {
        for (int i = 0; i < prePlacedItems.Length; i++) 
            prePlacedItems[i].Place();

        PlaceNatureJunk(preplacedItems_hooks);
    }

    public GameObject[] preplacedItems_hooks;

    public static void PlaceNatureJunk(GameObject[] hooks)
    {
        for (int i = 0; i < hooks.Length; i++)
        {
            TileManager.PlaceNatureJunk(hooks[i]);
        }
    }

    public RegionLog.StaticPickupData[] preExistingPickups_playerFarm;

    /// <summary>
    /// A null list means there are no pickups. Otherwise each entry is serialized to JSON with
    /// Unity's JsonUtility and passed to the player farm's region log as a static pickup.
    /// </summary>
    public void PlacePreExistingPickups()
    {
        if (preExistingPickups_playerFarm == null)
        {
            return;
        }

        for (int i = 0; i < preExistingPickups_playerFarm.Length; i++)
        {
            RegionLog.Get(SceneTag.playerFarm).CreateStaticPickup(JsonUtility.ToJson(preExistingPickups_playerFarm[i]));
        }
    }

    public static StartingScenario Get()
    {
        return MetaManager.I().currentScenario;
    }

    /// <summary>
    /// The flags are read from a copy of this scenario made by Instantiate, not from this object
    /// itself.
    /// </summary>
    public bool[] GetEventChains()
    {
        return Instantiate(this).eventLoad;
    }

    /// <summary>
    /// Uses the same approach as GetEventChains, this time for the system toggles.
    /// </summary>
    public SystemToggle GetSystemToggle()
    {
        return Instantiate(this).systemToggle;
    }

    public void BeginGameRunning()
    {
        // The event chain flags and toggles are assigned to GameManager before CreateEventChains
        // and CreateNewSaveFile run. gameRunning is set only after the save is created, just
        // before FirstEverDay.
        MetaManager.I().EnterState(MetaManager.MetaManagerState.game);

        GameManager.I().eventChains = GetEventChains();
        GameManager.I().systemToggle = GetSystemToggle();

        GameManager.I().CreateEventChains(true);

        MetaManager.I().CreateNewSaveFile();

        GameManager.I().gameRunning = true;
        GameManager.I().FirstEverDay();
    }

    public string description;

    public enum BadgeVersion { versionA, versionB, versionC};
    public BadgeVersion badgeVersion;
    public bool ignoreBadges = false;
    public bool completeAllClubhouseQuests;
    public bool completeColaTutoralEvents;
    public void Initialize()
    {
        // The integer tick count and its float twin both start at startTime, so the two clocks
        // agree.
        GameManager.I().timeOfDayInTicks = startTime;
        GameManager.I().ticksAsFloat = startTime;

        for (int i = 0; i < GraphicsLibrary.Get().npcMaterials_forBrighty.Length; i++)
        {
            GraphicsLibrary.Get().npcMaterials_forBrighty[i].color = temp_npcColor;
        }
        BeginGameRunning();
        // This is assigned only after BeginGameRunning, and so after FirstEverDay has run.
        GameManager.I().tomorrowTag = GameManager.DayTag.sunny;
        WorldManager.I().RefreshLinkedTownProjects();
    }

    [System.Serializable]
    public class BattleAIOverride {
        public BattleMove_New[] moves;
        public int[] byWhom_ifApplicable;
    }
    public BattleAIOverride[] battleAIOverrides;
}
