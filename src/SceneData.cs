/*
 * Per-scene singleton that holds the scene's footstep surface areas, its entrances and flee
 * points, its camera setting and its optional battle arenas, one per battle type. Awake registers
 * the instance, turns the children of each surface parent into radii and hides every battle arena;
 * Init may then swap sceneEntrances for an instanced connections prefab. When battle areas are
 * configured, OnBattleStart shows the arena that matches the current plan's battle type, strips
 * car accessories and spawns parked cars in their place, puts on forced accessories and swaps
 * materials, recording what it removed in originalOobletAccesories. OnBattleEnd undoes this from
 * those records and then clears them. Both battle methods read the plan through
 * BattleHandler.instance, so a battle must already be set up when they run.
 */
using System.Collections.Generic;
using System.Linq;
using OobSave;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;

public class SceneData : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it points at the most recently awakened SceneData
    /// until that one is destroyed.
    /// </summary>
    public static SceneData instance;

    public Transform arenaBattleHook;
    public GameObject objToHideForBattle;

    /// <summary>
    /// Setup for one battle type: an arena root shown only while a battle of that type runs, plus
    /// forced accessories and an optional material swap for the player, their ooblets and the
    /// enemies. It also caches the materials it swapped so that ReplaceMaterials can put them back
    /// later.
    /// </summary>
    [System.Serializable]
    public class BattleAreas
    {
        public BattlePlan.BattleType battleType;

        [Header("Scene Objects")]
        public GameObject rootObj;
        public Transform arenaBattleHook;

        [Header("Prefabs")]
        [Tooltip("Optional. Replaces the BattleHandler's arena prefab object.")]
        public GameObject battleArenaPrefabOverride;
        [Tooltip("Optional. Replaces the BattleHandler's layout group prefab object.")]
        public GameObject layoutGroupPrefabOverride;

        [Header("Cameras")]
        public CameraSetting chooseTarget;
        public CameraSetting selectEnemyTarget;
        public CameraSetting moveInProgress;
        public CameraSetting opponentMoveInProgress;

        [Header("Ooblet Accessories")]
        public OobletAccessory[] forcedPlayerOobletAccessories;
        public OobletAccessory[] forcedEnemyOobletAccessories;
        public bool useOnlyBattlingOoblets;
        public bool hideOobmobiles;

        [Header("Character Accessories")]
        public WearableItem[] forcedPlayerAccessories;
        public WearableItem[] forcedEnemyAccessories;

        [Header("Materials")]
        public bool replaceMatOnPlayerCharacter;
        public bool replaceMatOnPlayerOoblets;
        public bool replaceMatOnEnemyOoblets;
        public Material replacementMaterial;
        /// <summary>
        /// Built lazily on the first ReplaceMaterials call; material slots that use these shaders
        /// are left untouched in both replace and revert mode.
        /// </summary>
        private Shader[] ignoreShaders;
        /// <summary>
        /// Holds one replacement material per distinct _MainTex texture, shared by every renderer
        /// and slot that uses that texture.
        /// </summary>
        private List<Material> instancedMats = new List<Material>();
        /// <summary>
        /// Keyed by renderer instance ID and slot index, so slot 1 of a renderer with ID 1234 is
        /// "1234_1". Each entry holds the material that slot had before its first replacement.
        /// </summary>
        private Dictionary<string, Material> originalMats = new Dictionary<string, Material>();
        /// <summary>
        /// Walks every Renderer under root and skips particle renderers. With revert false it
        /// records each slot's original material only the first time, so a second call does not
        /// record a replacement as the original, then puts in the shared copy for that slot's
        /// texture. With revert true it restores only slots with a recorded original, so reverting
        /// a root that was never replaced changes nothing. Nothing happens in either mode when
        /// replacementMaterial is null.
        /// </summary>
        public void ReplaceMaterials(Transform root, bool revert = false)
        {
            if (replacementMaterial == null)
                return;
            var rends = root.GetComponentsInChildren<Renderer>();
            foreach (var r in rends)
            {
                if (r.GetType().IsAssignableFrom(typeof(ParticleSystemRenderer)))
                    continue;

                // Edits go into this array and only take effect when it is assigned back to
                // r.materials at the end of the loop.
                var mats = r.materials;
                string key = r.GetInstanceID().ToString();
                for (int i = 0; i < mats.Length; i++)
                {
                    var mat = mats[i];

                    bool ignore = false;
                    if (ignoreShaders == null)
                    {
                        ignoreShaders = new Shader[] { Shader.Find("MatCap/Vertex/Plain Additive") };
                    }
                    for (int ii = 0; ii < ignoreShaders.Length; ii++)
                    {
                        if (mat.shader == ignoreShaders[ii])
                        {
                            ignore = true;
                            break;
                        }
                    }
                    if (ignore)
                        continue;

                    string s = key + "_" + i.ToString();
                    if (!revert)
                    {
                        if (!originalMats.ContainsKey(s))
                        {
                            originalMats.Add(s, mat);
                        }

                        Texture tex = null;
                        // Materials without _MainTex count as having a null texture, so they all
                        // share one replacement instance that has no texture.
                        if (mat.HasProperty("_MainTex"))
                        {
                            tex = mat.GetTexture("_MainTex");
                        }
                        Material instancedMat = null;
                        for (int ii = 0; ii < instancedMats.Count; ii++)
                        {
                            if (instancedMats[ii].GetTexture("_MainTex") == tex)
                            {
                                instancedMat = instancedMats[ii];
                                break;
                            }
                        }
                        if (instancedMat == null)
                        {
                            // Copies the replacement's settings and carries over the original
                            // texture, so two renderers using the same grass texture end up on one
                            // shared instance.
                            instancedMat = new Material(replacementMaterial);
                            instancedMat.SetTexture("_MainTex", tex);
                            instancedMats.Add(instancedMat);
                        }
                        mats[i] = instancedMat;
                    }
                    else
                    {
                        if (originalMats.ContainsKey(s))
                        {
                            mats[i] = originalMats[s];
                        }
                    }
                }
                r.materials = mats;
            }
        }
        /// <summary>
        /// Forgets both the recorded originals and the shared copies; OnBattleEnd calls it after
        /// reverting, so the next battle starts with empty caches.
        /// </summary>
        public void CleanUpMaterials()
        {
            originalMats.Clear();
            instancedMats.Clear();
        }
    }

    /// <summary>
    /// Serializable pairing of an original material with its replacement.
    /// </summary>
    [System.Serializable]
    public class MaterialReplacement
    {
        public Material original;
        public Material replacement;
    }

    /// <summary>
    /// Matched by battle type. When the array is empty, the battle methods still strip and restore
    /// cars; when it is null, they skip all accessory handling.
    /// </summary>
    public BattleAreas[] optionalBattleAreas;

    public CameraSetting cameraSetting;
    public Transform mobletFleePosition;
    public Transform starsPosition;

    public int layoutIndex = 0;


    /// <summary>
    /// Parent searched for SceneEntrance components; ConnectionPrefab may replace it with a child
    /// of the instanced connections prefab.
    /// </summary>
    public Transform sceneEntrances;
    public Transform npcStandHooks;

    /// <summary>
    /// Each child of these parents becomes one surface area. Children whose name contains "rect"
    /// become rectangles sized by their X and Z scale; all others become circles with a radius of
    /// half their X scale.
    /// </summary>
    public Transform footRadii_grass;
    public Transform footRadii_stone;
    public Transform footRadii_gravel;
    public Transform footRadii_wood;
    public Transform footRadii_sand;

    /// <summary>
    /// Built only once in Awake from the footRadii parents, so later changes to those children are
    /// not picked up.
    /// </summary>
    private NumberLibrary.Radius[] rad_grass;
    private NumberLibrary.Radius[] rad_stone;
    private NumberLibrary.Radius[] rad_gravel;
    private NumberLibrary.Radius[] rad_wood;
    private NumberLibrary.Radius[] rad_sand;

    public FootTag defaultFootSoundTag;

    /// <summary>
    /// The instanced connections prefab; once it is set, ConnectionPrefab does nothing.
    /// </summary>
    [System.NonSerialized] Transform instancedConnectionPrefab;

    #region BATTLEE!!!!!!!!!!!!

    /// <summary>
    /// Set by OnBattleStart and read by ConfigureRemovableAccessories to decide whether parked cars
    /// are left out.
    /// </summary>
    BattleAreas activeBattleArea;

    #endregion

    /// <summary>
    /// Radii are computed here, and a null footRadii parent gives an empty array for that surface.
    /// Battle arenas start hidden until OnBattleStart shows the matching one.
    /// </summary>
    void Awake()
    {
        instance = this;

        rad_grass = GetRadii(footRadii_grass);
        rad_stone = GetRadii(footRadii_stone);
        rad_gravel = GetRadii(footRadii_gravel);
        rad_wood = GetRadii(footRadii_wood);
        rad_sand = GetRadii(footRadii_sand);

        DisableAllBattleAreas();
    }

    private void OnDestroy()
    {
        instance = null;
    }

    /// <summary>
    /// Returns one slot per child, or an empty array for a null parent; inactive children leave
    /// their slot null. A circle child with localScale.x 4 at (3,2,5) gives a circle centred at
    /// (3,0,5) with radius 2.
    /// </summary>
    public static NumberLibrary.Radius[] GetRadii(Transform parent)
    {
        NumberLibrary.Radius[] radii = new NumberLibrary.Radius[parent == null ? 0 : parent.childCount];

        for (int i = 0; i < radii.Length; i++)
        {
            Transform child = parent.GetChild(i);
            if (!child.gameObject.activeInHierarchy)
                continue;

            radii[i] = new NumberLibrary.Radius();
            if (child.name.Contains("rect"))
            {
                radii[i].Square(parent.GetChild(i).position, new Vector2(parent.GetChild(i).localScale.x, parent.GetChild(i).localScale.z));
            }
            else
            {
                radii[i].position = parent.GetChild(i).position;
                radii[i].position.y = 0;
                radii[i].radius = parent.GetChild(i).localScale.x * 0.5f;
            }
        }
        return radii;
    }

    /// <summary>
    /// Flattens the position, then tests it against the surfaces in a fixed order: grass, stone,
    /// gravel, wood, sand. Where areas overlap, the earlier surface wins; outside every area the
    /// result is defaultFootSoundTag.
    /// </summary>
    public FootTag GetFootAudioTag(Vector3 pos)
    {
        Vector3 t = pos;
        t.y = 0;
        if (HelperMonkey.PositionIsInsideRadii(rad_grass, t)) { return FootTag.grass; }
        if (HelperMonkey.PositionIsInsideRadii(rad_stone, t)) { return FootTag.stone; }
        if (HelperMonkey.PositionIsInsideRadii(rad_gravel, t)) { return FootTag.gravel; }
        if (HelperMonkey.PositionIsInsideRadii(rad_wood, t)) { return FootTag.wood; }
        if (HelperMonkey.PositionIsInsideRadii(rad_sand, t)) { return FootTag.sand; }
        return defaultFootSoundTag;
    }

    /// <summary>
    /// Instantiates the scene's connections prefab if one is configured. Call it before
    /// GetSceneConnection so the entrances come from that prefab.
    /// </summary>
    public void Init()
    {
        ConnectionPrefab();
    }

    /// <summary>
    /// Searches every SceneEntrance under sceneEntrances. Both notApplicable and a missing match
    /// fall back to the first entrance, so at least one entrance must exist.
    /// </summary>
    public SceneEntrance GetSceneConnection(SceneTag connectedScene)
    {
        var ents = sceneEntrances.GetComponentsInChildren<SceneEntrance>();
        if (connectedScene == SceneTag.notApplicable)
        {
            return ents[0];
        }

        var ent = FindSceneConnection(connectedScene, ents);
        if (ent == null)
        {
            return ents[0];
        }

        return ent;
    }

    public SceneEntrance GetFallbackSceneConnection()
    {
        return sceneEntrances.GetComponentsInChildren<SceneEntrance>()[0];
    }

    /// <summary>
    /// Linear scan that returns the first entrance whose connectedScene equals scene, or null if
    /// none does.
    /// </summary>
    public static SceneEntrance FindSceneConnection(SceneTag scene, SceneEntrance[] entrances)
    {
        for (int i = 0; i < entrances.Length; i++)
        {
            if (entrances[i].connectedScene == scene)
                return entrances[i];
        }
        return null;
    }

    /// <summary>
    /// Tries the scene's mobletFleePosition first, then a GameObject named "sceneEntrance_0", and
    /// finally the player's transform.
    /// </summary>
    public static Transform GetOobEntranceHook()
    {
        if (instance != null && instance.mobletFleePosition != null)
        {
            return instance.mobletFleePosition;
        }

        var go = GameObject.Find("sceneEntrance_0");
        if (go != null)
            return go.transform;

        return Player.instance.transform;
    }

    /// <summary>
    /// Finds the journey from the current scene to the player farm, takes the scene at index 1 of
    /// its steps, and returns the position of the "npc" child of the entrance that leads there.
    /// Without a journey it uses the first entrance, and it returns Vector3.zero when that entrance
    /// has no "npc" child.
    /// </summary>
    public static Vector3 GetFleePosition()
    {
        NPCJourney journey = SceneDataLibrary.Get().FindJourney(GameManager.I().WhatSceneAreWeIn(), SceneTag.playerFarm);

        SceneEntrance conn = null;
        if (journey != null)
        {
            conn = instance.GetSceneConnection(journey.journey[1].scene);
        }

        if (conn == null)
        {
            conn = instance.GetFallbackSceneConnection();
        }

        if (conn != null && conn.transform.Find("npc") != null)
        {
            return conn.transform.Find("npc").position;
        }
        else
        {
            return Vector3.zero;
        }
    }

    /// <summary>
    /// Measures distance on the XZ plane only, so (0,5,0) to (3,0,4) gives 5.
    /// </summary>
    float IgnoreHeightDistance(Vector3 a, Vector3 b)
    {
        return Vector3.Distance(new Vector3(a.x, 0, a.z), new Vector3(b.x, 0, b.z));
    }

    /// <summary>
    /// Falls back to the "default" setting from CameraLibrary when no SceneData exists or when no
    /// setting is assigned.
    /// </summary>
    public static CameraSetting GetCameraSetting()
    {
        if (instance == null)
            return CameraLibrary.Get().GetCameraSetting("default");

        if (instance.cameraSetting == null)
            return CameraLibrary.Get().GetCameraSetting("default");

        return instance.cameraSetting;
    }

    /// <summary>
    /// Runs at most once per SceneData. If the scene's SceneInfo has no connections prefab,
    /// sceneEntrances keeps its assigned value.
    /// </summary>
    void ConnectionPrefab()
    {
        if (instancedConnectionPrefab != null)
            return;

        SceneInfo info = SceneDataLibrary.Get().GetSceneInfo(GameManager.I().WhatSceneAreWeIn());
        if (info.sceneConnectionsPrefab == null)
            return;

        instancedConnectionPrefab = Instantiate(info.sceneConnectionsPrefab).transform;
        sceneEntrances = instancedConnectionPrefab.Find("sceneEntrances");
    }

    private void Update()
    {
    }

    #region BATTLEEE!!!!!!!!!!!!!
    /// <summary>
    /// Returns the first area whose battleType equals the current battle plan's type, or null if
    /// none does.
    /// </summary>
    public BattleAreas GetBattleArea()
    {
        if (optionalBattleAreas != null)
        {
            for (int i = 0; i < optionalBattleAreas.Length; i++)
            {
                var opt = optionalBattleAreas[i];
                if (opt.battleType == BattleHandler.instance.BD().plan.battleType)
                {
                    return opt;
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Hides objToHideForBattle, then activates only the area that matches the plan's battle type.
    /// For that area it dresses the player, the ooblets and the enemies in forced accessories and
    /// swaps materials as its flags ask. With an empty area array it only strips cars. Every
    /// accessory it removes goes into originalOobletAccesories so OnBattleEnd can restore it.
    /// </summary>
    public void OnBattleStart()
    {
        if (objToHideForBattle != null)
        {
            objToHideForBattle.SetActive(false);
        }

        var batType = BattleHandler.instance.BD().plan.battleType;
        if (optionalBattleAreas != null)
        {
            if (optionalBattleAreas.Length != 0)
            {
                for (int i = 0; i < optionalBattleAreas.Length; i++)
                {
                    var opt = optionalBattleAreas[i];
                    // Assigned before the match test, so while the matching area's ooblets are
                    // processed, ConfigureRemovableAccessories sees that area's hideOobmobiles.
                    activeBattleArea = opt;
                    bool match = opt.battleType == batType;
                    opt.rootObj.SetActive(match);

                    if (match)
                    {
                        for (int f = 0; f < opt.forcedPlayerAccessories.Length; f++)
                        {
                            var acc = opt.forcedPlayerAccessories[f];
                            InventoryManager.I().WearItem(acc, false);
                        }

                        if (opt.replaceMatOnPlayerCharacter)
                        {
                            var root = Player.instance.transform;
                            opt.ReplaceMaterials(root);
                        }

                        // Uses either the ooblets fighting in this battle or all follow ooblets;
                        // OnBattleEnd chooses with the same flag, so it restores the same set.
                        var oobs = opt.useOnlyBattlingOoblets ? BattleHandler.instance.BD().GetPlayerOoblets().Select(o2 => o2.oob).ToArray() : OobletManager.I().GetCurrentFollowBabies().Select(o1 => o1.stats).ToArray();
                        foreach (var item in oobs)
                        {
                            // Stripping cars first records them before WearBattleAccessory saves
                            // any accessory of the same type that a forced one displaces.
                            ConfigureRemovableAccessories(item, true);
                            for (int acc = 0; acc < opt.forcedPlayerOobletAccessories.Length; acc++)
                            {
                                var OA = opt.forcedPlayerOobletAccessories[acc];
                                WearBattleAccessory(item, OA);
                            }

                            if (opt.replaceMatOnPlayerOoblets)
                            {
                                var root = item.OC().transform;
                                opt.ReplaceMaterials(root);
                            }
                        }

                        var enemies = BattleHandler.instance.BD().GetEnemyOoblets();
                        for (int en = 0; en < enemies.Count; en++)
                        {
                            var item = enemies[en].oob;
                            ConfigureRemovableAccessories(item, false);
                            for (int acc = 0; acc < opt.forcedEnemyOobletAccessories.Length; acc++)
                            {
                                var OA = opt.forcedEnemyOobletAccessories[acc];
                                WearBattleAccessory(item, OA);
                            }
                            if (opt.replaceMatOnEnemyOoblets)
                            {
                                var root = item.OC().transform;
                                opt.ReplaceMaterials(root);
                            }
                        }
                    }
                }
            }
            else
            {
                // With no areas there is no arena, no forced accessory and no material swap; only
                // cars are handled, for both teams.
                activeBattleArea = null;
                var oobs = OobletManager.I().GetCurrentFollowBabies().Select(o1 => o1.stats).ToArray();
                for (int i = 0; i < oobs.Length; i++)
                {
                    var item = oobs[i];
                    ConfigureRemovableAccessories(item, true);
                }
                var enemies = BattleHandler.instance.BD().GetEnemyOoblets();
                for (int en = 0; en < enemies.Count; en++)
                {
                    var item = enemies[en].oob;
                    ConfigureRemovableAccessories(item, false);
                }
            }
        }
    }

    /// <summary>
    /// For each ooblet, the accessories removed for battle: cars, plus any accessory displaced by a
    /// forced one of the same type. RemoveBannedAccessories and WearBattleAccessory fill it,
    /// WearOriginalAccessories replays it, and OnBattleEnd clears it at the end.
    /// </summary>
    Dictionary<OobletStats, List<OobletAccessory>> originalOobletAccesories = new Dictionary<OobletStats, List<OobletAccessory>>();

    /// <summary>
    /// Strips cars from oob, then spawns a parked copy at its stand hook for each car saved for it,
    /// unless the active area hides oobmobiles. Saved entries that are not cars are skipped here.
    /// </summary>
    void ConfigureRemovableAccessories(OobletStats oob, bool isPlayerTeam)
    {
        RemoveBannedAccessories(oob);

        if (originalOobletAccesories.TryGetValue(oob, out List<OobletAccessory> oA))
        {
            foreach (var a in oA)
            {
                if (a.type == OobletAccessory.AccessoryType.car)
                {
                    if (activeBattleArea != null)
                    {
                        if (activeBattleArea.hideOobmobiles)
                            continue;
                    }

                    // We need to spawn a parked car for this bro's moblets wearing cars
                    int l = 0, ll = 0;
                    // Finds oob's index in its team's battle list; if it is not found, the index
                    // stays 0. For example, the third of four player ooblets gives index 2, count
                    // 4 and team 0.
                    if (isPlayerTeam)
                    {
                        l = BattleHandler.instance.BD().GetPlayerOoblets().Count;
                        var bat = BattleHandler.instance.BD().GetPlayerOoblets();
                        for (int i = 0; i < l; i++)
                        {
                            if (oob == bat[i].oob)
                            {
                                ll = i;
                                break;
                            }
                        }
                    }
                    else
                    {
                        l = BattleHandler.instance.BD().GetEnemyOoblets().Count;
                        var bat = BattleHandler.instance.BD().GetEnemyOoblets();
                        for (int i = 0; i < l; i++)
                        {
                            if (oob == bat[i].oob)
                            {
                                ll = i;
                                break;
                            }
                        }
                    }
                    // The team argument is 0 for the player side and 1 for the enemy side; the
                    // resulting path is looked up under the layout group.
                    string path = BattleHandler.I().battleData.StandHookPath(ll, l, isPlayerTeam ? 0 : 1);
                    Transform hook = BattleHandler.I().LayoutGroup().Find(path);
                    SpawnParkedCar(a, oob, hook);
                }
            }
        }
    }

    /// <summary>
    /// Places the car two units behind the hook at the ooblet's height and turns it from the hook's
    /// facing by a random whole-degree yaw from -35 to 34. It is scaled like the ooblet and
    /// parented to the hook so it moves with it.
    /// </summary>
    void SpawnParkedCar(OobletAccessory o, OobletStats stats, Transform hook)
    {
        var c = Instantiate(o.prefab).transform;
        c.name = "battleOobCar";
        Vector3 pos = hook.position + (hook.transform.forward * -2f);
        pos.y = stats.oobletInWorld.transform.position.y;
        c.position = pos;
        c.rotation = hook.rotation * Quaternion.Euler(0, Random.Range(-35, 35), 0);
        c.localScale = stats.oobletInWorld.transform.localScale;
        c.parent = hook;
        c.gameObject.AddComponent<NavMeshAgent>();
    }

    /// <summary>
    /// Hides every area, then undoes OnBattleStart for the matching area. It takes off forced
    /// player items, reverts materials, removes forced ooblet accessories and rewears the saved
    /// originals. Player materials are reverted regardless of replaceMatOnPlayerCharacter, and this
    /// changes nothing when they were never replaced, because revert only touches recorded slots.
    /// With an empty area array it just rewears the saved cars.
    /// </summary>
    public void OnBattleEnd()
    {
        DisableAllBattleAreas();
        var batType = BattleHandler.instance.BD().plan.battleType;
        if (optionalBattleAreas != null)
        {
            if (optionalBattleAreas.Length != 0)
            {
                for (int i = 0; i < optionalBattleAreas.Length; i++)
                {
                    var opt = optionalBattleAreas[i];
                    bool match = opt.battleType == batType;
                    if (match)
                    {
                        for (int f = 0; f < opt.forcedPlayerAccessories.Length; f++)
                        {
                            var acc = opt.forcedPlayerAccessories[f];
                            InventoryManager.I().UnWearItem(acc);
                        }

                        var root = Player.instance.transform;
                        opt.ReplaceMaterials(root, true);

                        var playerOoblets = opt.useOnlyBattlingOoblets ? BattleHandler.instance.BD().GetPlayerOoblets().Select(obj => obj.oob).ToArray() : OobletManager.I().GetCurrentFollowBabies().Select(obj => obj.stats).ToArray();
                        UnwearOobletBattleAccessory(playerOoblets, opt.forcedPlayerOobletAccessories);
                        var enemyOoblets = BattleHandler.instance.BD().GetEnemyOoblets().Select(obj => obj.oob).ToArray();
                        UnwearOobletBattleAccessory(enemyOoblets, opt.forcedEnemyOobletAccessories);

                        for (int p = 0; p < playerOoblets.Length; p++)
                        {
                            var item = playerOoblets[p];
                            var itemRoot = item.OC().transform;
                            opt.ReplaceMaterials(itemRoot, true);
                        }

                        for (int p = 0; p < enemyOoblets.Length; p++)
                        {
                            var item = enemyOoblets[p];
                            var itemRoot = item.OC().transform;
                            opt.ReplaceMaterials(itemRoot, true);
                        }

                        // Clears this area's material caches only after every revert above has
                        // used them.
                        opt.CleanUpMaterials();
                    }
                }
            }
            else
            {
                var oobs = OobletManager.I().GetCurrentFollowBabies().Select(o1 => o1.stats).ToArray();
                for (int i = 0; i < oobs.Length; i++)
                {
                    var item = oobs[i];
                    WearOriginalAccessories(oobs[i]);
                    item.RefreshAccessoryVisuals();
                }
                var enemies = BattleHandler.instance.BD().GetEnemyOoblets();
                for (int en = 0; en < enemies.Count; en++)
                {
                    var item = enemies[en].oob;
                    WearOriginalAccessories(item);
                    item.RefreshAccessoryVisuals();
                }
            }
            // Cleared only after every restore, so one battle's records do not carry over into the
            // next.
            originalOobletAccesories.Clear();
        }
    }

    /// <summary>
    /// Moves each car accessory of stats into its originalOobletAccesories list and unwears it; an
    /// ooblet with a null accessories list is left alone.
    /// </summary>
    void RemoveBannedAccessories(OobletStats stats)
    {
        if (stats.accessories == null)
        {
            return;
        }

        for (int ooa = 0; ooa < stats.accessories.Count; ooa++)
        {
            var item = stats.accessories[ooa];
            if (item.type == OobletAccessory.AccessoryType.car)
            {
                if (!originalOobletAccesories.ContainsKey(stats))
                {
                    originalOobletAccesories.Add(stats, new List<OobletAccessory>());
                }
                originalOobletAccesories[stats].Add(item);
                stats.UnWearAccessory(item, false);
            }
        }
    }

    /// <summary>
    /// Saves and unwears any accessory already worn in the same type slot as accessoryToWear, then
    /// wears the forced one. A null forced accessory only strips cars.
    /// </summary>
    void WearBattleAccessory(OobletStats stats, OobletAccessory accessoryToWear)
    {
        RemoveBannedAccessories(stats);

        if (accessoryToWear == null)
            return;

        var o = stats.WornAccessoryOfType(accessoryToWear.type);
        if (o != null)
        {
            // The ooblet oob is already wearing an accessory with this type! Save this accessory to stats 
            // so we can wear it again after battle.
            if (!originalOobletAccesories.ContainsKey(stats))
            {
                originalOobletAccesories.Add(stats, new List<OobletAccessory>());
            }
            originalOobletAccesories[stats].Add(o);
            stats.UnWearAccessory(o, true);
        }

        stats.WearAccessory(accessoryToWear, null);
    }

    /// <summary>
    /// Removes the forced accessories directly from each ooblet's list, rewears what was saved and
    /// refreshes the visuals so the model matches the list.
    /// </summary>
    void UnwearOobletBattleAccessory(OobletStats[] ooblets, OobletAccessory[] accessoryToUnwear)
    {
        for (int i = 0; i < ooblets.Length; i++)
        {
            var item = ooblets[i];
            for (int oa = 0; oa < accessoryToUnwear.Length; oa++)
            {
                var o = accessoryToUnwear[oa];
                item.accessories.Remove(o);
            }

            WearOriginalAccessories(item);

            item.RefreshAccessoryVisuals();
        }
    }

    /// <summary>
    /// Rewears every saved accessory for stats in the order it was saved; an ooblet with no record
    /// is left unchanged.
    /// </summary>
    void WearOriginalAccessories(OobletStats stats)
    {
        if (originalOobletAccesories.ContainsKey(stats))
        {
            var lst = originalOobletAccesories[stats];
            for (int i = 0; i < lst.Count; i++)
            {
                var acc = lst[i];
                stats.WearAccessory(acc, null);
            }
        }
    }

    /// <summary>
    /// Hides each area's rootObj; does nothing when the array is null.
    /// </summary>
    void DisableAllBattleAreas()
    {
        if (optionalBattleAreas != null)
        {
            for (int i = 0; i < optionalBattleAreas.Length; i++)
            {
                optionalBattleAreas[i].rootObj.SetActive(false);
            }
        }
    }
    #endregion
}
