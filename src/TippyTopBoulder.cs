/*
 * A breakable boulder. With a pickaxe selected, the player's repeated taps end in FinalTap, which
 * rolls a weighted reward: either items scattered on the ground or a rockstack herd of a chosen
 * rarity, shown with a matching geode colour. Each boulder's persistent state lives in a
 * RegionLog.TippyTopBoulderData entry matched by id. Go binds that entry, decides whether the
 * boulder was already used today, respawns an undefeated herd and refreshes the visuals.
 * OnHerdDefeated records a beaten herd so that it is not spawned again on the next load, and Awake
 * gives all geode renderers one runtime material that SetGeodeColor recolours.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static SceneInfo;
using static OobletSpeciesData.SpeciesVariation;

public class TippyTopBoulder : MonoBehaviour, IInteractable, IRepeatActionHelper, IHerderSpotHelper
{
    /// <summary>
    /// Exposes herdRadius as the herd spots.
    /// </summary>
    public Transform[] GetHerdSpots => herdRadius;

    /// <summary>
    /// Stored in the save as the int spawnedID, so the order of these values decides how saved
    /// rewards are read back.
    /// </summary>
    public enum Reward
    {
        Nurny,
        Droostrals,
        Rockstack_C,
        Rockstack_U,
        Rockstack_G
    }

    /// <summary>
    /// Main and rim colour pushed into the geode material for one rarity.
    /// </summary>
    [System.Serializable]
    public class GeodeColorContext
    {
        public Color mainColor;
        public Color rimColor;
    }

    const string PICKAXE_GUID = "ffc722f634c8c18489c2215faa3627b2";

    [Header("Toggle During Use")]
    [SerializeField]
    ParticleSystem[] particlesOnUse;
    [SerializeField]
    GameObject[] enableOnUse;
    [SerializeField]
    GameObject[] disableOnUse;
    [SerializeField]
    GameObject[] geodeOnlyObjs;

    [Space]

    [SerializeField]
    GameObject boulderVisuals;
    [SerializeField]
    Material geodeMatAsset;
    [SerializeField]
    Renderer[] geodeRenderers;
    [Space]
    [SerializeField]
    GeodeColorContext whiteGeode;
    [SerializeField]
    GeodeColorContext greenGeode;
    [SerializeField]
    GeodeColorContext purpleGeode;
    [Space]

    [SerializeField]
    Transform[] herdRadius;
    [SerializeField]
    bool isFirstBoulder;

    /// <summary>
    /// Read-only in the inspector. UUID returns it, and Go matches it against monoID.
    /// </summary>
    [InspectorReadOnly]
    public int id = -1;
    private RegionLog.TippyTopBoulderData mSaveContext;

    public int timesTapped { get; set; }
    public int tapRequirement { get; set; }
    public float lastTap { get; set; }
    public float timesTapped_lerp { get; set; }
    public int UUID => id;

    /// <summary>
    /// Reused for every smash. It is cleared and refilled with weights each time.
    /// </summary>
    IndexSampler mRewardSampler = new();
    Reward mDebugReward = Reward.Droostrals;
    bool used;

    Material mRuntimeMat;
    /// <summary>
    /// Index into SceneInfo.wanderRadii, found on the first herd spawn and then reused. -1 means
    /// not yet found.
    /// </summary>
    int mCachedWanderRadiiIndex = -1;

    /// <summary>
    /// Herd created by the last successful SpawnHerd, checked by OnHerdDefeated.
    /// </summary>
    HerdLog mSpawnedHerd = null;

    #region Init

    public void HerdRadiiConfig(ref SceneInfo.HerdRadius obj, int index)
    {
        // Sets skipWhenPickingRandomRadii on every radius passed in, whatever its index.
        obj.skipWhenPickingRandomRadii = true;
    }

    public void Go(RegionLog rl)
    {
        if (rl == null)
            return;

        // When the region log holds no boulder entries yet, one entry is created per boulder found
        // in the scene, tagged with that boulder's UUID.
        if (rl.tippytopBoulders == null || rl.tippytopBoulders.Length == 0)
        {
            var boulders = FindObjectsOfType<TippyTopBoulder>();
            rl.tippytopBoulders = new RegionLog.TippyTopBoulderData[boulders.Length];
            for (int i = 0; i < rl.tippytopBoulders.Length; i++)
            {
                if (rl.tippytopBoulders[i] == null)
                {
                    rl.tippytopBoulders[i] = new();
                    rl.tippytopBoulders[i].monoID = boulders[i].UUID;
                }
            }
        }

        if (rl.tippytopBoulders != null)
        {
            // Binds the entry whose monoID equals this boulder's id. The first match wins.
            for (int i = 0; i < rl.tippytopBoulders.Length; i++)
            {
                if (rl.tippytopBoulders[i].monoID == UUID)
                {
                    mSaveContext = rl.tippytopBoulders[i];
                    break;
                }
            }
        }

        var day = ServiceSingleton<GameManager>.I().day;
        // A boulder counts as used when it was last used on the current day or later. With
        // lastUsedDay 5 it is used on day 5 and free again on day 6.
        if (day - mSaveContext.lastUsedDay <= 0)
        {
            used = true;
        }
        else
        {
            used = false;
        }

        // If today's smash produced a rockstack herd that was not beaten, the herd is spawned
        // again on load. Item rewards need nothing here.
        if (used && mSaveContext.herdDefeated == false)
        {
            var spawned = (Reward)mSaveContext.spawnedID;
            if (spawned == Reward.Rockstack_C)
            {
                SpawnHerd(Rarity.common);
            }
            else if (spawned == Reward.Rockstack_U)
            {
                SpawnHerd(Rarity.unusual);
            }
            else if (spawned == Reward.Rockstack_G)
            {
                SpawnHerd(Rarity.gleamy);
            }
        }

        // With fromLoad true, objects that carry a ParticleSystem keep their current active state.
        RenderVisuals(true);
    }

    private void Awake()
    {
        if (mRuntimeMat == null)
        {
            // One copy of geodeMatAsset is shared by all geode renderers, so SetGeodeColor
            // recolours them together.
            mRuntimeMat = new Material(geodeMatAsset);
        }
        for (int i = 0; i < geodeRenderers.Length; i++)
        {
            for (int j = 0; j < geodeRenderers[i].materials.Length; j++)
            {
                // Renderer material instances have names that start with the asset's name, so
                // StartsWith finds the slot. Only the first matching slot of each renderer is
                // replaced.
                if (geodeRenderers[i].materials[j].name.StartsWith(geodeMatAsset.name))
                {
                    // The array is copied, edited and assigned back, because changing an element
                    // of the returned materials array does not update the renderer.
                    var mats = geodeRenderers[i].materials;
                    mats[j] = mRuntimeMat;
                    geodeRenderers[i].materials = mats;
                    break;
                }
            }
        }
    }

    #endregion

    #region Behaviour

    public void DetermineAction(PlayerInteraction i)
    {
        // Only the first button press registers the pickaxe check and the break action. The action
        // costs 40 energy.
        if (i.btnPress == 0)
        {
            i.canCompleteAction += CanComplete;
            i.completeAction += BreakBoulder;
            i.energyCost = 40;
        }
    }

    public bool CanBeInteractedWith()
    {
        // Once used, the boulder refuses interaction until Go finds a later day.
        return used == false;
    }

    #endregion

    public string[] FetchHeaders()
    {
        return new string[] { };
    }

    bool CanComplete(PlayerInteraction interaction)
    {
        // The selected hotbar item's template must carry the pickaxe reference id. Otherwise an
        // error tip says a pickaxe is needed and the action does not complete.
        var itemTemplate = ManagerSingleton<InventoryManager>.I().SelectedHotbarItem().template;
        if (itemTemplate == null || itemTemplate.referenceUUID != PICKAXE_GUID)
        {
            var panel = ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null);
            panel.Init(EventChain_TippyTop.boulderPickaxeNeeded.ToString(), -1, false, true, true);
            return false;
        }
        return true;
    }

    void BreakBoulder(PlayerInteraction interaction)
    {
        SmashRock_Tap(interaction, true);
    }

    public void SmashRock_Tap(PlayerInteraction i, bool finalTap)
    {
        // Every tap plays the clink. Only the final tap hands FinalTap to the input controller.
        Player.instance.PA().PlayClip("Pickaxe_Clink", 1f);
        if (finalTap)
        {
            ManagerSingleton<InputController>.I().FinalTapWait(FinalTap, i.GetRepeatActionHelper());
        }
    }

    public void FinalTap()
    {
        StartCoroutine(IEFinalTap());
    }

    IEnumerator IEFinalTap()
    {
        // Set before the 1 s wait so the boulder cannot be interacted with again while the smash
        // plays out.
        used = true;

        yield return new WaitForSeconds(1f);

        ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.pickaxeBoulder);

        Instantiate(GraphicsLibrary.Get().groundPuff, transform.position + Vector3.up * 0.5f, Quaternion.Euler(new Vector3(90, 0, 0)));
        ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().repeatActionSound);
        ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().tippytopBoulderSmash);
        foreach (ParticleSystem particle in particlesOnUse)
        {
            particle.Play();
        }

        mRewardSampler.ClearAll();
        // The relative weights are 100, 80, 40, 15 and 1. On a gleamy day the gleamy rockstack
        // weight rises to 30, so the total becomes 265 instead of 236.
        mRewardSampler.AddWeightedIndex((int)Reward.Nurny, 100f);
        mRewardSampler.AddWeightedIndex((int)Reward.Droostrals, 80f);
        mRewardSampler.AddWeightedIndex((int)Reward.Rockstack_C, 40f);
        mRewardSampler.AddWeightedIndex((int)Reward.Rockstack_U, 15f);
        mRewardSampler.AddWeightedIndex((int)Reward.Rockstack_G, ServiceSingleton<GameManager>.I().todayTag == GameManager.DayTag.gleamy ? 30 : 1);

        var res = (Reward)mRewardSampler.Result;

        // The first boulder yields a common rockstack, overriding the roll, until the event chain
        // records that a rockstack was found.
        if (isFirstBoulder && EventChain_TippyTop.instance.FoundRockstack() == false)
        {
            res = Reward.Rockstack_C;
            EventChain_TippyTop.instance.DidFindRockstack();
        }

        // Saved before the reward spawns, with herdDefeated reset, so that Go can rebuild today's
        // result after a reload.
        mSaveContext.lastUsedDay = ServiceSingleton<GameManager>.I().day;
        mSaveContext.spawnedID = (int)res;
        mSaveContext.herdDefeated = false;

        switch (res)
        {
            case Reward.Nurny:

                // Scatters 2 to 4 items, because the integer Random.Range excludes its upper
                // bound.
                PickupSpawner.I().ItemExplosion_New(FullItemLibrary.Get().GetItem("nurny"), Random.Range(2, 5), transform.position + Vector3.up * 0.5f, 0.55f, ServiceSingleton<GameManager>.I().WhatSceneAreWeIn(), false, 1f, true);
                break;
            case Reward.Droostrals:

                PickupSpawner.I().ItemExplosion_New(FullItemLibrary.Get().GetItem("droostral"), Random.Range(2, 5), transform.position + Vector3.up * 0.5f, 0.55f, ServiceSingleton<GameManager>.I().WhatSceneAreWeIn(), false, 1f, true);
                break;
            case Reward.Rockstack_C:
                SpawnHerd(Rarity.common);
                break;
            case Reward.Rockstack_U:
                SpawnHerd(Rarity.unusual);
                break;
            case Reward.Rockstack_G:
                SpawnHerd(Rarity.gleamy);
                break;

        }

        // fromLoad is false here, so particle objects in the toggle lists are switched too.
        RenderVisuals();
    }

    void SetGeodeColor(GeodeColorContext ctx)
    {
        mRuntimeMat.SetColor("_Color", ctx.mainColor);
        mRuntimeMat.SetColor("_RimColor", ctx.rimColor);
    }

    /// <summary>
    /// Recolours the geode for the rarity, appends a herd log to the current region, and spawns a
    /// rockstack herd at the wander radius that shares a position with one of herdRadius.
    /// </summary>
    void SpawnHerd(Rarity rarity)
    {
        try
        {
            switch (rarity)
            {
                case Rarity.common:
                    SetGeodeColor(whiteGeode);
                    break;
                case Rarity.unusual:
                    SetGeodeColor(greenGeode);
                    break;
                case Rarity.gleamy:
                    SetGeodeColor(purpleGeode);
                    break;
            }

            var scene = ServiceSingleton<GameManager>.I().WhatSceneAreWeIn();
            var sceneInfo = SceneInfo.Get(scene);
            var regionLog = RegionLog.Get(scene, true);

            if (regionLog == null)
                return;
            if (regionLog.herdLogs == null)
                regionLog.herdLogs = new HerdLog[] { };
            // The array grows by one slot, which InitializeHerd fills below.
            regionLog.herdLogs = HelperMonkey.ResizeArray(regionLog.herdLogs, regionLog.herdLogs.Length + 1);

            // The matching wander radius is searched only once: the first SceneInfo radius whose
            // position equals any herdRadius transform. Its index is then cached.
            if (mCachedWanderRadiiIndex < 0)
            {
                for (int i = 0; i < sceneInfo.wanderRadii.Length; i++)
                {
                    var pos = sceneInfo.wanderRadii[i].position;
                    for (int j = 0; j < herdRadius.Length; j++)
                    {
                        if (herdRadius[j].position == pos)
                        {
                            mCachedWanderRadiiIndex = i;
                            break;
                        }
                    }

                    if (mCachedWanderRadiiIndex >= 0)
                    {
                        break;
                    }
                }
            }

            if (mCachedWanderRadiiIndex < 0)
                Debug.LogError("Failed to find SceneInfo wander radii that matches this obj", transform);

            // The new herd fills the slot added above, at index Length − 1.
            var herdLog = regionLog.InitializeHerd(sceneInfo, regionLog.herdLogs.Length - 1, mCachedWanderRadiiIndex);
            var herdData = OobletLibrary.Get().tippyTop_rockstackHerd;
            var specificSpecies = herdData.specificSpecies;
            // The ooblets are drawn from the rockstack herd data's specific species at the given
            // rarity.
            herdLog.ooblets = OobletHerdData.GetOoblets(specificSpecies, rarity, new(3, 3), null);
            herdLog.ForceSpawn(herdData);

            // Stored only when every step succeeds. Any exception is reported through DebugGUI and
            // leaves the previous herd reference in place.
            mSpawnedHerd = herdLog;
        }
        catch (System.Exception e)
        {
            DebugGUI.OobletsException(e.Message, e, false);
        }
    }

    public void OnHerdDefeated()
    {
        if (mSpawnedHerd == null)
            return;

        // The save records a defeat only when the spawned herd itself reports defeated.
        if (mSpawnedHerd.defeated)
        {
            mSaveContext.herdDefeated = true;
        }
    }

    /// <summary>
    /// Frees the boulder again after 2 s without touching the save data, then refreshes the
    /// visuals.
    /// </summary>
    IEnumerator DebugReset()
    {
        yield return new WaitForSeconds(2f);
        used = false;
        RenderVisuals();
    }

    #region Visuals

    /// <summary>
    /// Toggle specific visuals.
    /// </summary>
    void RenderVisuals(bool fromLoad = false)
    {
        var u = used;
        var spawned = (Reward)mSaveContext.spawnedID;
        // Only the rockstack rewards count as geode spawns. Nurny and Droostrals do not.
        var geodeSpawn = spawned == Reward.Rockstack_C || spawned == Reward.Rockstack_U || spawned == Reward.Rockstack_G;

        for (int i = 0; i < enableOnUse.Length; i++)
        {
            // On load, objects with a ParticleSystem are left as they are. At other times every
            // object is switched.
            if (fromLoad == false || enableOnUse[i].GetComponent<ParticleSystem>() == null)
                enableOnUse[i].SetActive(u);
        }

        for (int i = 0; i < disableOnUse.Length; i++)
        {
            if (fromLoad == false || disableOnUse[i].GetComponent<ParticleSystem>() == null)
                disableOnUse[i].SetActive(u == false);
        }

        for (int i = 0; i < geodeOnlyObjs.Length; i++)
        {
            var f = geodeSpawn && mSaveContext.herdDefeated;
            // Geode-only objects show only when the boulder is used, its reward was a rockstack,
            // and that herd is not yet defeated. For example, a defeated common rockstack hides
            // them.
            geodeOnlyObjs[i].SetActive(f == false && u == true && geodeSpawn);
        }
    }

    #endregion
}
