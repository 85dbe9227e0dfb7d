/*
 * Stores the assets for scripted events: for each story stage or region, its event template,
 * trigger list, quest statuses, lighting schedules, prefabs and sounds. It is reached through
 * DataLibrary and holds no logic of its own.
 */
using UnityEngine;

/// <summary>
/// CreateAssetMenu lets new instances be made from the editor's Assets menu.
/// </summary>
[CreateAssetMenu]
public class EventLibrary : ScriptableObject
{
    public static EventLibrary Get() {
        return DataLibrary.Get().eventLibrary;
    }


    /// <summary>
    /// The header_* fields exist so each Header attribute has a field to attach to. This class
    /// never reads their values.
    /// </summary>
    [Space, Header("i.nullTutorial")]
    public float header_misc;
    public TriggerList nt_triggers;
    public EventTemplate nt_dialogueList;

    [Space, Header("i.pawflake")]
    public TriggerList pf_triggers;
    public EventTemplate pf_dialogueList;
    public EventTemplate pf_new_dialogueList;
    public EventTemplate quickIntro;

    [Space, Header("i.paxJunk")]
    public float header_paxJunk;
    public EventTemplate paxIntro;
    public EventTemplate paxDemoB, paxDemoC;

    public TriggerList paxIntroTriggers;

    [Space, Header("i.newIntro")]
    public float header_newIntro;
    public EventTemplate newIntro;

    public TriggerList newIntro_triggers;

    /// <summary>
    /// Quest statuses kept as an array, unlike the single fields in later blocks.
    /// </summary>
    public QuestStatus[] newIntro_quests;

    public DialogueGroup rugnolia_grumboire;

    [Space, Header("i.colaIntro")]
    public float header_colaIntro;
    public EventTemplate colaIntro;
    public EventTemplate colaIntroB;
    public EventTemplate colaIntroD;

    public QuestStatus cola_meetXPeople;
    public QuestStatus cola_farmingQuest;
    public QuestStatus cola_wateringQuest;
    public QuestStatus cola_waterAgain;

    public QuestStatus cola_goExplore;

    public TriggerList cola_triggers;




    [Space, Header("i.town projects")]
    public float header_townProjects;

    public QuestStatus[] townProject_quests;
    /// <summary>
    /// Battle and ooblet templates are given as helper arrays, one entry per ooblet.
    /// </summary>
    public BattleTestHelper.OobletTemplateHelper[] badgetownTowerBattle;
    public BattleTestHelper.OobletTemplateHelper[] townhallOoblets;

    public BattleTestHelper.OobletTemplateHelper[] introOoblet;
    public BattleTestHelper.OobletTemplateHelper[] introOoblet_lumpstump;

    public TriggerList townProject_triggers;

    [Space, Header("i.HolidayEvents")]
    public bool header_HolidayEvents;

    public EventTemplate halloweenEvent;

    /// <summary>
    /// Accessory pools for the two holiday herds, kept apart so each event uses its own set.
    /// </summary>
    public OobletAccessory[] halloweenHerdAccessories;
    public OobletAccessory[] festiveHerdAccessories;


    [Space, Header("i.regions")]
    public float header_regions;

    public EventTemplate mamoonia;
    public EventTemplate nullwhere;
    public EventTemplate portforward;
    public EventTemplate dirigibleEvent;
    public EventTemplate badgetownDayEvent;


    public TriggerList mamoonia_triggers;
    public TriggerList nullwhere_triggers;
    public TriggerList portforward_triggers;

    public QuestStatus nullwhere_findOogum;
    public QuestStatus nullwhere_bunglebuns;
    public QuestStatus nullwhere_badgetownTower;
    public QuestStatus nullwhere_defeatPezboot;
    public DaySchedule nullwhere_lightsOn;

    /// <summary>
    /// Three lighting schedules declared on one line. Each is a separate serialized field.
    /// </summary>
    public DaySchedule portforwardTowerRoomLighting, gamerLighting_dark, gamerLighting_light;
    public QuestStatus portforward_badgetownTower;

    public QuestStatus dirigible_tp;



    [Space, Header("i.pantsabearHill")]
    public bool header_pantsabearHill;
    public EventTemplate pantsabearHill;
    /// <summary>
    /// The tooltips describe the quest for whoever edits the asset.
    /// </summary>
    [Tooltip("Find the 5 missing statue pieces")] public QuestStatus pbh_findStatuePieces;
    [Tooltip("Find the fake lucky rock")] public QuestStatus pbh_findFakeRock;
    public QuestStatus pbh_badgetownTower;
    public QuestStatus pbh_townProject;
    public TriggerList pbh_triggers;
    public DaySchedule pbh_towerDark;
    public DaySchedule pbh_towerLit;

    [Space, Header("i.BungleMine")]
    public bool header_BungleMine;
    public EventTemplate bungleMine;
    public TriggerList bungleMine_triggers;
    public DaySchedule bungleMine_lighting;
    public QuestStatus bungleMine_useMineCart;
    public CraftingRecipe bungleMine_beebunRecipe;

    [Space, Header("i.TippyTop")]
    public bool header_TippyTop;
    public EventTemplate tippyTop;
    public TriggerList tippyTop_triggers;
    public DaySchedule tippyTop_lighting;
    public Texture2D coldTextureRamp;
    public Color tippyTopColdFog;
    /// <summary>
    /// Serialized default: it only applies to new assets or to this field when it is reset. Values
    /// already saved in an asset override it.
    /// </summary>
    public float tippyTopColdFogDensity = 0.006f;

    public GameObject tippyTopSnowParticlesPrefab;
    public GameObject tippyTopSoundPrefab;
    public QuestStatus tippyTop_visit;

    public QuestStatus tippytop_wearCoatQuest;
    public QuestStatus tippytop_deliverPostcards;
    public QuestStatus tippytop_deliverDroostals;




    [Space, Header("i.Factory")]
    public bool header_factory;
    public EventTemplate factoryEvent;
    public LightingSettings factory_havokLighting;
    public AnimationCurve factory_lightCurve;
    public AudioSequence factory_warningSound;

    [Space, Header("i.Oobnet")]
    public bool header_Oobnet;
    public EventTemplate oobnet;
    public QuestStatus oobnet_badgetownTower;
    /// <summary>
    /// Several quest steps declared on one line. Each is still its own serialized field and is
    /// assigned separately in the inspector.
    /// </summary>
    public QuestStatus oobnet_setupServer, oobnet_checkPetition, oobnet_returnToBadgetownTower, oobnet_findMineEntrance, oobnet_meetIncogbeeto;
    public GameObject oobnet_serverDepositBox;
    public GameObject badgeTownEvictionPrefab;
    public GameObject oobnetVideonServerBuilding;
    public GameObject oobnetVideonServerBuildingWire;

    [Space, Header("i.BungleHQ")]
    public bool header_BungleHQ;
    public EventTemplate bungleHQ;
    public TriggerList bungleHQ_triggers;
    public DaySchedule bungleHQ_lighting;
    public LightingSettings bungleHQ_serverRoomLighting;
    public QuestStatus bungleHq_contactIncogbeetoQuest, bungleHq_reconveneBabbumQuest, bungleHq_getStampQuest, bungleHq_serverBattleQuest, bungleHq_returnEvidence;
    public BattleTestHelper.OobletTemplateHelper[] bungleHq_serverBattle;
    public DialogueGroup farmBlockedDialogue;

    [Space, Header("i.AfterHq")]
    public bool header_AfterHq;
    public EventTemplate afterHq;

    public QuestStatus afterHq_unlockCages;
    public QuestStatus afterHq_deliverExpose;
    /// <summary>
    /// Item assets the after-HQ event refers to directly, alongside the seal material and sounds
    /// below.
    /// </summary>
    public CollectableItem bunglemineCageKey, exposeArticle, ohcSeal;
    public Material sealMat;
    public AudioSequence stampSound, poltDropCase;

    [Space, Header("i.StoryFinale")]
    public bool header_StoryFinale;
    public EventTemplate storyFinale;
    public QuestStatus storyFinale_return, storyFinale_celebrate;
    public LightingSettings storyFinale_fadedLighting;
    public LightingSettings storyFinale_brightLighting;
    public GameObject finaleStatuePrefab;
    public GameObject finalePedastalPrefab;
    public GameObject finaleBulldozerPrefab;
    public AudioSequence finaleStatueDestroySound;
}
