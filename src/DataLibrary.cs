/*
 * Central data asset holding references to the game's other libraries, prefabs, presets and layer
 * masks. It is reached through the static Get, which returns null until services and the game are
 * running. On top of storage it offers linear lookups over its arrays: whether a scene is in
 * badgetown, a farm building by name, and a lighting preset by weather and scene tag. The
 * avoidance helpers map each AvoidanceLevel to a band of NavMeshAgent priorities. Because lower
 * numbers take precedence in NavMesh avoidance, cutscene actors, static NPCs and the player are
 * not pushed aside by walking NPCs, nudgeable NPCs or ooblets.
 */
using UnityEngine;
using Prime31.ZestKit;
using System;
using UnityEngine.AI;
using Stats;

public class DataLibrary : ScriptableObject
{
    public StartingScenario cola;
    public UnityEngine.Object[] debugScenarios;
    public Color[] debugScenarioColors;

    public DiscoveryLibrary[] discoveryLibraries;
    public ControlsLibrary controlsLibrary;
    public InputSpritesLibrary inputSpritesLibrary;
    public Badges.BadgeLibrary badgeLibrary;
    public TextLibrary textLibrary;
    public TutorialTextLibrary tutorialTextLibrary;
    public PlayerBuildingLibrary playerBuildingLibrary;
    public BattleLibrary battleLibrary;
    public EventLibrary eventLibrary;
    public GraphicsLibrary graphicsLibrary;
    public SceneDataLibrary sceneData;
    public OobletLibrary oobletLibrary;
    public PlayerAnimationLibrary playerAnimationLibrary;
    public FarmingLibrary farmingLibrary;
    public UnlockLibrary unlockLibrary;
    public JobLibrary jobLibrary;
    public NPCLibrary npcLibrary;
    public FindOobletLibrary findOobletLibrary;
    public const Patoots.PatootLibrary patootLibrary = null;
    /// <summary>
    /// NonSerialized, so it is not stored with the asset and is null each time the asset loads
    /// until code assigns it.
    /// </summary>
    [System.NonSerialized] public DeveloperSettings devSettings;
    public PhysicMaterial bounceyMaterial;
    public QuestLibrary questLibrary;
    public DaySchedule introLighting;
    public WorldLibrary worldLibrary;
    public PlayerShopLibrary playerShopLibrary;
    public NumberLibrary numberlibrary;
    public ItemCostLibrary itemCostLibrary;
    public CutsceneLibrary cutsceneLibrary;
    public CameraLibrary cameraLibrary;

    /// <summary>
    /// Searched by GetLightingPresetByTags. Element 0 is also the fallback when no tag matches, so
    /// that lookup needs this array to be nonempty.
    /// </summary>
    public DaySchedule[] dayPresets;
    public PlayerShopManager.ShopEventDay[] shopEventPresets;
    public PlayerShopManager.ShopEventDay[] shopEventPackI;
    public PlayerShopManager.ShopEventDay[] shopEventPackII;
    public PlayerShopManager.ShopEventDay[] shopEventPackIII;

    public GameObject battleTrigger;
    public GameObject battleWinConfetti;
    public GameObject battleWinConfettiLoop;
    public EaseType easeTest1;
    public float waitTest1;

    public QuestStatus doingQuest;
    public QuestStatus fetchingQuest_forRandom;
    public float testMaxAngleFeet = 20;
    public GameObject blob2;
    public GameObject bouncer;
    public float bounceForce;
    public GameObject blossom;
    public float downwardHop = 0.35f;
    public GameObject leafs;
    public GameObject winterFlurries;
    public GameObject springPetals;
    public GameObject giftbox;
    public GameObject inventoryIconForShooting;
    public GameObject levelUpVfx;
    public GameObject mobletPoof;
    public GameObject playerLightPrefab;
    public GameObject playerPrefab2;
    public float cameraLerpEntranceSpeed = 1f;
    public TextAsset backupReadmeText;
    public DialogueGroup rerouterDialogue;
    public GameObject sadDrips;
    public GameObject shootingStarSystem;
    public GameObject sparklePrefab;
    public GameObject sparklePrefabB;
    public GameObject sparklePrefabC;
    public GameObject sparks;
    public float sprintMultiplier = 1.7f;
    public GameObject starrySky;
    public float timeBetweenTicks = 1f;
    public float tickAmount = 1f;
    public GameObject tileObject;
    public GameObject tilePrefab;
    public Material xrayMat;
    public GameObject[] battleLayoutPrefabs;
    public GameObject[] dialogueFX;
    public FarmBuilding[] farmBuildings;
    public GameObject finalePapersParticle;
    public GameObject finaleSinglePaper;
    public LayerMask defaultRaycastMask;
    public LayerMask everythingExceptUIMask;
    public LayerMask justPlayerRenderLayer;
    public LayerMask mobletsRaycastMask;
    public LayerMask renderUIMask;
    public NPCName[] npcsWhoCanShop;
    public Mesh sphere;
    public GameObject balloonPrefab;
    public GameObject balloonPrefab_level2;
    public NeighbourAwareProperties[] neighbourPatterns;
    public GameObject balloonControllerPrefab;

    public EventTemplate badgetownArrival;
    public EventTemplate farmingTutorial;
    public EventTemplate et_default;
    public EventTemplate et_playerFarmEntrance;
    public EventTemplate et_shopping;
    public EventTemplate qt_trail0;
    public EventTemplate qt_trail2;
    public EventTemplate qt_nullwhereTrail;
    public EventTemplate et_debugging;
    public EventTemplate et_supplementaryBadgetown;
    public EventTemplate et_oobletQuests;
    public float cameraLerpEntranceHeight;


    public float cameraLerpEntranceSpeed2;



    public RuntimeAnimatorController noDanceAnimator;
    public RuntimeAnimatorController uiPlayerAnimator;
    public RuntimeAnimatorController salonAnimator;
    public RuntimeAnimatorController wearablesAnimator;
    public float runningMagnitude;
    public float textLengthButtonWidthMultiplier;

    public Texture2D cursor;
    public Texture2D cursor2;
    public Texture2D internetCursor;

    public Mesh figurineBase;

    public Vector3 moneyMeshScaleInUI;

    public bool showTooltips;

    //debug values
    public int testXPEarnAmt;

    public OobletStats testOoblet;
    public NPCSchedule churlesSchedule;
    public string[] wearableNames;

    public string testMessage;
    public int testClip;
    public SceneTag[] badgetownScenes;
    public DaySchedule miniOobletIslandLighting;
    public NPCSchedule testPersimmySchedule;

    public NPCSchedule npcHiddenSchedule;
    public GlimmyGlobeLibrary glimmyGlobeLibrary;

    /// <summary>
    /// Declaration order is not priority order; GetAvoidanceRange assigns the actual bands.
    /// </summary>
    public enum AvoidanceLevel
    {
        staticNPC,
        player,
        walkingNPC,
        nudgeableNPC,
        ooblet,
        cutsceneActor
    }
    public int testAvoidancePriority;

    /// <summary>
    /// Builds the localized clubhouse name from a UI_Misc key with an English default. The
    /// TextObject converts implicitly to the string return type. A clubhouse without a case gives
    /// an empty string.
    /// </summary>
    public static string ClubhouseToClubhouseName(Clubhouse ch)
    {
        switch (ch)
        {
            case Clubhouse.frunbuns:
                return TextObject.Create("UI_Misc/clubhouse_frunbuns", "Frunbuns", "");
            case Clubhouse.mossprouts:
                return TextObject.Create("UI_Misc/clubhouse_mossprouts", "Mossprouts", "");
            case Clubhouse.peaksnubs:
                return TextObject.Create("UI_Misc/clubhouse_peaksnubs", "Peaksnubs", "");
            case Clubhouse.mimpins:
                return TextObject.Create("UI_Misc/clubhouse_mimpins", "Mimpins", "");
        }
        return "";
    }

    /// <summary>
    /// Callers must handle null before services and the game are running. After that the instance
    /// comes from the DataManager service.
    /// </summary>
    public static DataLibrary Get()
    {
        if (!QuestLibrary.servicesAndGameRunning)
        {
            return null;
        }
        return ServiceSingleton<DataManager>.I().DataLibrary;
    }



    public bool IsThisSceneInBadgetown(SceneTag s)
    {
        for (int i = 0; i < this.badgetownScenes.Length; i++)
        {
            if (this.badgetownScenes[i] == s) return true;
        }
        return false;
    }

    public void TestThign()
    {
        Debug.Log("dsadsa");
    }
    /// <summary>
    /// Matches on the Unity object name of each farm building, and the first match wins. A miss
    /// logs a warning and returns null.
    /// </summary>
    public FarmBuilding GetBuilding(string n)
    {
        for(int i = 0; i < this.farmBuildings.Length; i++)
        {
            if(this.farmBuildings[i].name == n)
            {
                return this.farmBuildings[i];
            }
        }
        Debug.LogWarning("no building by that name");
        return null;
    }

    /// <summary>
    /// Returns the first preset that has any tag pair matching both scene tag and weather, so array
    /// order settles overlaps. With no match it warns and returns dayPresets[0] rather than null.
    /// </summary>
    public DaySchedule GetLightingPresetByTags(GameManager.DayTag weather, LightingSceneTag sceneTag)
    {
        for(int i = 0; i < this.dayPresets.Length; i++)
        {
            for (int t = 0; t < this.dayPresets[i].tags.Length; t++)
            {
                if (this.dayPresets[i].tags[t].sceneTag == sceneTag)
                {
                    if (this.dayPresets[i].tags[t].weather == weather)
                    {
                        return this.dayPresets[i];
                    }
                }
            }
        }

        Debug.LogWarning("no appropriate lighting preset found");
        return dayPresets[0];
    }

    /// <summary>
    /// Leaves a priority already inside the level's band alone, so repeated calls do not reshuffle
    /// agents. Otherwise, or when forceSet is true, it picks a random value in [min, max). Example:
    /// walkingNPC gives 4 to 24, so an agent at 10 keeps 10, while one at 24 gets a random value
    /// from 4 to 23.
    /// </summary>
    public static void SetAgentAvoidance(NavMeshAgent agent, AvoidanceLevel avoidanceLevel, bool forceSet = false)
    {
        int min, max;
        GetAvoidanceRange(avoidanceLevel, out min, out max);
        if (agent.avoidancePriority < min || agent.avoidancePriority >= max || forceSet)
        {
            agent.avoidancePriority = UnityEngine.Random.Range(min, max);
        }
    }

    /// <summary>
    /// Bands are half-open [min, max) to suit the integer Random.Range, and they do not overlap.
    /// Cutscene actors get 0, static NPCs 2, the player 3, walking NPCs 4 to 23, nudgeable NPCs 24
    /// to 43 and ooblets 44 to 63. Priority 1 belongs to no band. A value without a case gets -1
    /// for both bounds.
    /// </summary>
    public static void GetAvoidanceRange(AvoidanceLevel avoidanceHelper, out int min, out int max)
    {

        switch (avoidanceHelper)
        {
            case (AvoidanceLevel.cutsceneActor):
                min = 0; max = 1;
                break;
            case (AvoidanceLevel.staticNPC):
                min = 2; max = 3;
                break;
            case (AvoidanceLevel.player):
                min = 3; max = 4;
                break;
            case (AvoidanceLevel.walkingNPC):
                min = 4; max = 24;
                break;
            case (AvoidanceLevel.nudgeableNPC):
                min = 24; max = 44;
                break;
            case (AvoidanceLevel.ooblet):
                min = 44; max = 64;
                break;
            default:
                min = -1; max = -1;
                break;
        }
    }

}
