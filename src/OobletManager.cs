/*
 * Keeps the player's ooblet roster and a separate list of guest ooblets, and turns their stored
 * stats into spawned scene objects. Scene loads come through here: the player farm spawns at-home
 * and coop ooblets, the wilds scene spawns deposited ones at shuffled hook transforms, and
 * LoadTheBabies spawns following ooblets and guests at the player. Each PlayerOoblet's
 * stats.status decides which spawn path and which count it falls into, so code that changes status
 * changes what later loads produce. A petting cutscene coroutine places the player and an ooblet
 * using three lazily made helper transforms, IMGUI debug pages build or clear teams, and saving is
 * handed to OobletManager_Save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TileStuff;
using OobSave;
using UnityEngine;
using Stats;

/// <summary>
/// Singleton manager that also registers as a saveable object; isImportantInstance always returns
/// true.
/// </summary>
public class OobletManager : ManagerSingleton<OobletManager>, SaveableClass
{
    public bool playerWonLastBattle = false;
    public bool playerCancelledBattle = false;
    public NPCName playerLastBattledWhom;
    /// <summary>
    /// Every ooblet the player owns, whatever its status. The helpers below select entries by
    /// stats.status, and RoomInPlayerOoblets caps its size at MaxPlayerOoblets.
    /// </summary>
    public List<PlayerOoblet> playerOoblets;
    /// <summary>
    /// guestOoblets and guestOobOwners are parallel lists: entry i of one belongs with entry i of
    /// the other, so every add and remove touches both lists at the same index.
    /// </summary>
    public List<PlayerOoblet> guestOoblets;
    public List<string> guestOobOwners;
    public List<OobletStats> depositedOobletsInWildlands;
    /// <summary>
    /// A deposited ooblet that LoadDepositedOoblets skips, matched by reference. LoadTheBabies sets
    /// it to null when it removes the wildlands guest.
    /// </summary>
    public OobletStats hidingWildlandsOoblet;
    public List<OobletSpecies> wildlandsHistory;
    /// <summary>
    /// Most following ooblets allowed by Followbabies_SpaceInEntourage.
    /// </summary>
    public const int standardEntSize = 8;
    /// <summary>
    /// Base roster cap. MaxPlayerOoblets adds the coop slot count to it, so 3 coop slots give 12 +
    /// 3 = 15.
    /// </summary>
    public const int maxOobletNumber_total = 12;
    /// <summary>
    /// The three petting helpers are created on first use and then reused. Unity's overloaded ==
    /// reports a destroyed object as null, so the null checks below also rebuild a helper whose
    /// GameObject was destroyed.
    /// </summary>
    private Transform pettingHelper;
    private Transform pettingHelper_oob;
    private Transform pettingHelper_hw;
    private List<Texture> mobletPortraits;
    private List<string> mobletPortraitIDs;
    private Camera portraitCam;
    private int portraitOffsetIterator;
    public bool rehomeIntroductionOccured = false;
    public bool wildlandsUIOpened = false;

    /// <summary>
    /// Only the roster and the guest lists are created here. The wildlands lists can stay null,
    /// which is why the methods that use them check for null first.
    /// </summary>
    protected override void Init()
    {
        playerOoblets = new List<PlayerOoblet>();
        guestOoblets = new List<PlayerOoblet>();
        guestOobOwners = new List<string>();
    }
    /// <summary>
    /// Counts roster entries whose status is following and skips null entries. A null roster gives
    /// 0.
    /// </summary>
    public int NumberOfFollowBabies(bool excludeTooSad = false)
    {
        if (playerOoblets == null) { return 0; }
        int amt = 0;
        for (int i = 0; i < playerOoblets.Count; i++)
        {
            if (playerOoblets[i] != null && playerOoblets[i].stats.status == OobletStats.Status.following) { amt++; }
        }
        return amt;
    }
    public void Tick(bool wholeTick, int tick)
    {
        // Partial ticks are ignored. On a whole tick each ooblet gets the tick value and its own
        // roster index.
        if (!wholeTick) { return; }
        for (int i = 0; i < playerOoblets.Count; i++)
        {
            playerOoblets[i].Tick(tick, i);
        }
    }
    /// <summary>
    /// The two scene checks are independent, and any other scene spawns nothing here.
    /// </summary>
    public void SceneWasLoaded(SceneTag s)
    {
        if (s == SceneTag.playerFarm)
        {
            LoadHomeBuddies();
        }
        if (s == SceneTag.badgetownWilds)
        {
            LoadDepositedOoblets();
        }
    }
    private Transform PettingHelper()
    {
        if (pettingHelper == null)
        {
            pettingHelper = new GameObject().transform;
            pettingHelper.gameObject.name = "pettinghelper";
        }
        return pettingHelper;
    }
    public Transform PettingHelper_Oob()
    {
        if (pettingHelper_oob == null)
        {
            pettingHelper_oob = new GameObject().transform;
            pettingHelper_oob.gameObject.name = "pettinghelper_oob";
        }
        return pettingHelper_oob;
    }
    private Transform PettingHelper_Halfway()
    {
        if (pettingHelper_hw == null)
        {
            pettingHelper_hw = new GameObject().transform;
            pettingHelper_hw.gameObject.name = "pettinghelper_halfway";
        }
        return pettingHelper_hw;
    }
    public void PetFromGrumboire(PlayerOoblet ooblet)
    {
        // Runs as a coroutine on this manager, so the routine ends if this object is disabled or
        // destroyed.
        StartCoroutine(PetFromGrumboire_Routine(ooblet));
    }
    /// <summary>
    /// Closes the book and pauses following so the follower does not walk off during the cutscene.
    /// It then waits for the whole petting routine, restores the saved doFollow value and reopens
    /// the last modal. The one-frame yield gives the reopened panel a frame before its instance is
    /// checked and the petted ooblet is selected again.
    /// </summary>
    IEnumerator PetFromGrumboire_Routine(PlayerOoblet pettingOoblet)
    {
        UI_GrumboireNewOoblets.instance.CloseGrumboire();
        FollowBaby fb = pettingOoblet.FollowBaby;
        // Stays false when the ooblet has no spawned follower. The restore step below is skipped
        // in that case as well.
        bool origFollowState = false;
        if (fb != null)
        {
            origFollowState = fb.doFollow;
            fb.doFollow = false;
        }
        yield return StartCoroutine(PetOobletRoutine(pettingOoblet.stats.OC()));
        if (fb != null)
        {
            fb.doFollow = origFollowState;
        }
        ManagerSingleton<UIManager>.I().GetPanel<UI_GrumboireModal>().OpenLast();
        yield return null;
        if (UI_GrumboireNewOoblets.instance != null)
        {
            UI_GrumboireNewOoblets.instance.ChooseOoblet(pettingOoblet.stats);
            FindObjectOfType<UI_OobletInfoNew>().ForceMenu();
        }
    }
    /// <summary>
    /// Places the helpers around the midpoint between the ooblet and the player, turned to the
    /// scene's orientation angle. The ooblet spot sits 0.5 behind the midpoint. The player spot
    /// sits 0.25 ahead of it and 0.5 to the left, and faces the ooblet spot. Example with
    /// orientation 0, ooblet at (0,0,0) and player at (2,0,0): midpoint (1,0,0), ooblet spot
    /// (1,0,-0.5), player spot (0.5,0,0.25).
    /// </summary>
    public void GetPettingHooks(OobletController oc)
    {
        Transform h = PettingHelper_Halfway();
        h.position = Vector3.Lerp(oc.transform.position, Player.instance.transform.position, 0.5f);
        h.rotation = Quaternion.Euler(0, SceneInfo.Get(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn()).sceneOrientation, 0);
        PettingHelper_Oob().position = h.transform.position - h.transform.forward * 0.5f;
        PettingHelper_Oob().rotation = h.rotation;
        PettingHelper().position = h.transform.position + h.transform.forward * 0.25f - h.transform.right * 0.5f;
        PettingHelper().LookAt(PettingHelper_Oob());
    }
    /// <summary>
    /// The camera setting and target are saved first so they can be restored at the end. The game
    /// enters the cutscene state, both actors walk to the helper spots, and timed pauses spread out
    /// the animations. Only an ooblet that belongs to the player and is found in the roster gets
    /// BePet. The routine then returns to the normal state and logs the action.
    /// </summary>
    public IEnumerator PetOobletRoutine(OobletController oc)
    {
        CameraSetting oldSetting = CameraLerp.instance.cameraSetting;
        Transform oldTarget = CameraLerp.instance.cameraTarget;
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene, 0);
        GetPettingHooks(oc);
        // Stops the nav agent and zeroes its velocity so any earlier movement ends before GoHere
        // sends the ooblet to its petting spot.
        oc.NavAgent().isStopped = true;
        oc.NavAgent().velocity = Vector3.zero;
        oc.GoHere(PettingHelper_Oob(), false);
        // The same dev setting also skips the camera restore further down, so the two checks must
        // stay in step or the camera is left in the cutscene state.
        if (!StartingScenario.CustomDevSettings.Get().disableCameraMovementDuringPettingCutscene)
        {
            CameraLerp.instance.ChangeTarget(oc.transform, false);
            CameraLerp.instance.SwitchState("cutsceneZommedInCam4");
            CameraLerp.instance.InstantSnapToState();
        }
        Player.instance.SetPathTargetWithFixedOrientation(PettingHelper().transform.position, PettingHelper().transform.position + PettingHelper().transform.forward);
        // Timeout reads Time.unscaledTime, so the 6-second limit still runs out while
        // Time.timeScale is 0.
        Timeout tm = new Timeout();
        // Waits while either actor has not arrived. After the timeout the cutscene goes on even if
        // neither has reached its spot.
        while ((!Player.instance.ReachedTarget() || !oc.ReachedTarget()) && !tm.TimedOut(6f))
        {
            yield return null;
        }
        yield return new WaitForSeconds(0.3f);
        Player.instance.PA().PlayClip("pettingOoblet");
        yield return new WaitForSeconds(1);
        oc.AnimateFaceAndThenRevert(oc.stats.oobletType.happyFace, 2f);
        oc.PlayPetting();
        oc.Lovehearts();
        yield return new WaitForSeconds(1);
        // belongsToPlayer is checked first, and the roster lookup can still return null, so both
        // guards are needed before BePet.
        if (oc.stats.belongsToPlayer)
        {
            PlayerOoblet po = GetPlayerOobletByStats(oc.stats);
            if (po != null)
            {
                po.BePet();
            }
        }
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal, 0);
        if (!StartingScenario.CustomDevSettings.Get().disableCameraMovementDuringPettingCutscene)
        {
            CameraLerp.instance.SwitchState(oldSetting);
            CameraLerp.instance.ChangeTarget(oldTarget, false);
        }
        ManagerSingleton<Statistics>.I().LogAction(ActionType.petAnOoblet);
    }

    /// <summary>
    /// Stores the unscaled time at construction. TimedOut uses a strict greater-than, so
    /// TimedOut(6f) becomes true only once more than 6 seconds have passed.
    /// </summary>
    public class Timeout
    {
        private float began;
        public Timeout()
        {
            began = Time.unscaledTime;
        }
        public bool TimedOut(float time)
        {
            return Time.unscaledTime - began > time;
        }
    }
    public int MaxPlayerOoblets()
    {
        return OobletManager.maxOobletNumber_total + ManagerSingleton<TileManager>.I().NumberOfCoopSlots();
    }
    /// <summary>
    /// True while the roster holds fewer ooblets than the cap. For example, 14 ooblets with a cap
    /// of 15 leaves room, and 15 does not.
    /// </summary>
    internal bool RoomInPlayerOoblets()
    {
        return (playerOoblets.Count < MaxPlayerOoblets());
    }
    /// <summary>
    /// Only pages 1, 2 and 4 are mapped. Any other page value draws nothing after the instance
    /// check.
    /// </summary>
    public static void Static_DebugGUI(int page = 1)
    {
        if (!ManagerSingleton<OobletManager>.HasInstance)
        {
            GUILayout.Box("no instance of this class exists yet");
            return;
        }
        if (page == 1) { ManagerSingleton<OobletManager>.instance.Instance_DebugGUI(); }
        if (page == 2) { ManagerSingleton<OobletManager>.instance.Instance_DebugGUI_ChooseOoblets(); }
        if (page == 4) { ManagerSingleton<OobletManager>.instance.Instance_DebugGUI_ManageOoblets(); }
    }
    /// <summary>
    /// Each row shows species and status. Returning right after Remove keeps the loop from going on
    /// over the list it just shortened.
    /// </summary>
    void Instance_DebugGUI_ManageOoblets()
    {
        for (int i = 0; i < playerOoblets.Count; i++)
        {
            PlayerOoblet po = playerOoblets[i];
            GUILayout.BeginHorizontal();
            GUILayout.Box(po.stats.oobletType.species.ToString());
            GUILayout.Box(po.stats.status.ToString());
            if (GUILayout.Button("delete"))
            {
                playerOoblets.Remove(po);
                return;
            }
            GUILayout.EndHorizontal();

        }
    }
    public delegate bool OobletFilterDelegate(OobletStats oob);
    /// <summary>
    /// A null list counts as 0, and null entries are skipped before the filter runs. The filter
    /// only ever sees non-null stats.
    /// </summary>
    public int CountOobletsInList(List<OobletStats> list, OobletFilterDelegate filter)
    {
        int count = 0;
        for (int i = 0; i < (list == null ? 0 : list.Count); i++)
        {
            if (list[i] != null && filter(list[i]))
            {
                count++;
            }
        }
        return count;
    }
    public Transform OobExit()
    {
        return SceneData.GetOobEntranceHook();
    }
    /// <summary>
    /// Looks the item up in the player's inventory and feeds from the cell that holds it.
    /// </summary>
    public void FeedOoblet(CollectableItem itm, OobletStats oob, bool inWorld = false)
    {
        InventoryCell cell = InventoryManager.PlayerInv().GetCellContainingItem(itm);
        FeedOoblet(cell, oob, inWorld);
    }
    public void FeedOoblet(int cellIndex, OobletStats oob, bool inWorld = false)
    {
        InventoryCell cell = InventoryManager.PlayerInv().itms[cellIndex];
        FeedOoblet(cell, oob, inWorld);
    }
    /// <summary>
    /// An empty cell does nothing at all, not even logging. Otherwise the action is logged, the
    /// gulp sound plays and one item is used up. The effect then plays on the UI ooblet, or on the
    /// spawned ooblet when inWorld is true.
    /// </summary>
    public void FeedOoblet(InventoryCell c, OobletStats oob, bool inWorld = false)
    {
        if (c.IsEmpty()) { return; }
        ManagerSingleton<Statistics>.I().LogAction(ActionType.fedOoblet);
        ServiceSingleton<AudioManager>.I().Play2D(AudioLibrary.Get().gulp);
        HarvestedItem itm = ((HarvestedItem)c.template);
        c.ConsumeOne();
        if (!inWorld)
        {
            oob.UIOoblet().PlayAnimation(OobletLibrary.Get().eatAnimations_perRig);
            oob.UIOoblet().ParticleEffect(GraphicsLibrary.Get().eatEffect);
        }
        else
        {
            oob.OC().PlayHappy();
            GameObject.Instantiate(GraphicsLibrary.Get().eatEffect, oob.OC().transform.position, Quaternion.identity);
        }

    }
    /// <summary>
    /// Compares the live follower count with standardEntSize: 7 followers give true, 8 give false.
    /// </summary>
    public bool Followbabies_SpaceInEntourage()
    {
        int slots = standardEntSize;
        int numnow = ManagerSingleton<OobletManager>.I().NumberOfFollowBabies(false);
        return numnow < slots;
    }
    /// <summary>
    /// Rebuilds the roster from templates. The levels come from the templates because forceLevelOne
    /// is false, rarity is common, and every entry is set to following. Followers spawn at the
    /// ooblet exit only when doSpawnNow is true.
    /// </summary>
    public void ForcePlayerOoblets(BattleTestHelper.OobletTemplateHelper[] oobs, bool doSpawnNow = true)
    {
        // A fresh list, so all earlier entries are dropped. MakePlayerOoblet then appends to this
        // new list.
        playerOoblets = new List<PlayerOoblet>();
        for (int i = 0; i < oobs.Length; i++)
        {
            PlayerOoblet p = null;
            p = MakePlayerOoblet(oobs[i].GetStats(false), false, false, OobletSpeciesData.SpeciesVariation.Rarity.common);
            p.stats.status = OobletStats.Status.following;
            if (doSpawnNow)
            {
                p.InstanceAsFollowBaby(OobExit());
            }
        }
    }
    /// <summary>
    /// Sorts species by name and lays out ten per row: a row opens at i % 10 == 0 and closes at i %
    /// 10 == 9 or at the last index. With 23 species the rows are 0–9, 10–19 and 20–22, and the
    /// last one closes at index 22.
    /// </summary>
    public void Instance_DebugGUI_ChooseOoblets()
    {
        Instance_DebugGUI_RandomTeam();
        GUILayout.Space(30);
        List<OobletSpecies> os = OobletLibrary.Get().AppropriateOoblets();
        os.Sort((a, b) => a.ToString().CompareTo(b.ToString()));
        for (int i = 0; i < os.Count; i++)
        {
            if (i % 10 == 0)
            {
                GUILayout.BeginHorizontal();
            }
            OobletSpecies s = os[i];
            FollowBaby fb = null;
            if (GUILayout.Button(s.ToString()))
            {
                // Each button makes a level 10 follower of that rarity with no accessory chance.
                // The moveset is reloaded below once the level is set.
                fb = RandomFollowBaby(true, s, OobletSpeciesData.SpeciesVariation.Rarity.common, 10, 0);
            }
            if (GUILayout.Button("u"))
            {
                fb = RandomFollowBaby(true, s, OobletSpeciesData.SpeciesVariation.Rarity.unusual, 10, 0);
            }
            if (GUILayout.Button("g"))
            {
                fb = RandomFollowBaby(true, s, OobletSpeciesData.SpeciesVariation.Rarity.gleamy, 10, 0);
            }
            if (fb != null)
            {
                fb.Stats().ReloadMoveset();
                fb.Stats().hasDrivingPermit = true;
            }
            GUILayout.Space(10);
            if (i % 10 == 9 || i == os.Count - 1)
            {
                GUILayout.EndHorizontal();
                GUILayout.Space(15);
            }
        }
    }
    public void Instance_DebugGUI_RandomTeam()
    {
        if (GUILayout.Button("Get Random Team"))
        {
            RandomOobletTeam();
        }
    }
    /// <summary>
    /// Keeps only following ooblets, so every other status is dropped from the roster, not only
    /// atHome.
    /// </summary>
    public void Debug_ClearHomeBuddies()
    {
        List<PlayerOoblet> newList = new List<PlayerOoblet>();
        foreach (PlayerOoblet po in playerOoblets)
        {
            if (po.stats.status == OobletStats.Status.following)
            {
                newList.Add(po);
            }
        }
        playerOoblets = newList;
    }
    public void Instance_DebugGUI()
    {
        if (GUILayout.Button("random follow baby"))
        {
            RandomFollowBaby(false, OobletSpecies.chickadingding, OobletSpeciesData.SpeciesVariation.Rarity.common, 1, 0);
        }
        if (GUILayout.Button("clear all homebuddies"))
        {
            Debug_ClearHomeBuddies();
        }
        if (GUILayout.Button("send all player moblets home"))
        {
            SendAllPlayerOobletsHome();
        }
        if (GUILayout.Button("all appropriate follow babies"))
        {
            Debug_AllAppropriateFollowBabies();
        }

    }
    /// <summary>
    /// atHome ooblets spawn as home buddies at the first TileInteractor found. Coop statuses spawn
    /// as work ooblets placed by the home buddy herd data. Other statuses spawn nothing; continue
    /// and break have the same effect here.
    /// </summary>
    public void LoadHomeBuddies()
    {
        for (int i = 0; i < playerOoblets.Count; i++)
        {
            OobletStats st = playerOoblets[i].stats;
            switch (st.status)
            {
                case OobletStats.Status.atHome:
                    LoadHomeBuddy(st);
                    continue;
                case OobletStats.Status.oobcoop:
                case OobletStats.Status.oobcoop_new:
                    LoadHomeBuddy2(st, OobletLibrary.Get().homebuddyHerd);
                    break;
            }
        }
    }
    /// <summary>
    /// Collects the child transforms of the hook root and shuffles them. Ooblet i takes hook i mod
    /// hookCount, so with 5 hooks and 7 ooblets, ooblets 5 and 6 share hooks 0 and 1. A skipped
    /// hiding ooblet still uses up its index, so its hook stays empty.
    /// </summary>
    public void LoadDepositedOoblets()
    {
        if (depositedOobletsInWildlands == null) { return; }
        GameObject dohRoot = GameObject.Find("depositedOobletHooksRoot");
        Transform[] dohArray = new Transform[dohRoot.transform.childCount];
        for (int i = 0; i < dohArray.Length; i++)
        {
            dohArray[i] = dohRoot.transform.GetChild(i);
        }
        dohArray = HelperMonkey.RandomizeBuiltinArray(dohArray, false);
        for (int i = 0; i < depositedOobletsInWildlands.Count; i++)
        {
            if (depositedOobletsInWildlands[i] == hidingWildlandsOoblet) { continue; }
            int hookIndex = i % dohArray.Length;
            OobletStats st = depositedOobletsInWildlands[i];
            LoadDepositedOoblet(st, dohArray[hookIndex]);
        }
    }
    /// <summary>
    /// Spawns the ooblet at the hook and converts its controller to a DepositedOoblet. Init gets
    /// the hook before the interactor is set up.
    /// </summary>
    public void LoadDepositedOoblet(OobletStats stats, Transform hk)
    {
        DepositedOoblet depoOoblet = stats.oobletType.SpawnOoblet(stats, hk.position, Quaternion.identity).GetComponent<OobletController>().BecomeOobletOfType<DepositedOoblet>();
        depoOoblet.Init(hk);
        depoOoblet.SetupInteractor();
    }
    /// <summary>
    /// Picks a position in order of priority: the job tile, if a real job with a tile is set; then
    /// the first non-null tile near the ooblet's coop; then a random point inside the herd's
    /// trigger radii.
    /// </summary>
    private Vector3 HomebuddyPosition(OobletStats stats, OobletHerdData herd)
    {
        if (stats.job != null && stats.job.jobType != OobletJobType.none && stats.job.jobLocation_tile != null)
        {
            return stats.job.jobLocation_tile.position;
        }
        if (stats.MyCoop() != null)
        {
            TileData[] tileArray = stats.MyCoop().NearbyTiles();

            if (tileArray != null)
            {
                for (int j = 0; j < tileArray.Length; j++)
                {
                    if (tileArray[j] != null)
                    {
                        return tileArray[j].position;
                    }
                }
            }
        }
        return HelperMonkey.GetRandomPositionInsideRadii(herd.triggerRadii);
    }

    public void LoadHomeBuddy2(OobletStats stats, OobletHerdData herd)
    {
        Vector3 pos = HomebuddyPosition(stats, herd);
        LoadWorkOoblet(stats, pos);
    }
    void LoadWorkOoblet(OobletStats stats, Vector3 position)
    {
        // Spawns the ooblet at the position and converts its controller to a WorkOoblet. The
        // result is not kept.
        stats.oobletType.SpawnOoblet(stats, position, Quaternion.identity).GetComponent<OobletController>().BecomeOobletOfType<WorkOoblet>();
    }
    /// <summary>
    /// The HomeBuddy component is added inside the callback that SpawnOoblet receives, not on its
    /// return value as InstanceHomeBuddy does.
    /// </summary>
    public void LoadHomeBuddy(OobletStats stats, Vector3 position)
    {
        Action<GameObject> al = (GameObject go) =>
        {
            go.AddComponent<HomeBuddy>().Init();
        };

        stats.oobletType.SpawnOoblet(stats, position, Quaternion.identity, al);
    }
    public void LoadHomeBuddy(OobletStats stats, Transform hook = null)
    {
        // With no hook, the ooblet spawns at the position of whichever TileInteractor
        // FindObjectOfType returns.
        Vector3 hookpos = hook == null ? FindObjectOfType<TileInteractor>().transform.position : hook.position;
        LoadHomeBuddy(stats, hookpos);
    }
    /// <summary>
    /// Sets every roster ooblet to atHome, including coop and following ones. Only ooblets spawned
    /// in the world are also told to run home.
    /// </summary>
    public void SendAllPlayerOobletsHome()
    {
        for (int i = 0; i < playerOoblets.Count; i++)
        {
            OobletGoToHomeLocation(playerOoblets[i].stats, OobletStats.Status.atHome);
        }
    }
    /// <summary>
    /// Returns the stats objects of the followers in roster order. The list is new, but the stats
    /// are the roster's own.
    /// </summary>
    public List<OobletStats> GetCurrentFollowBabies_Stats()
    {
        List<OobletStats> ret = new List<OobletStats>();
        for (int i = 0; i < playerOoblets.Count; i++)
        {
            if (playerOoblets[i].stats.status == OobletStats.Status.following)
            {
                ret.Add(playerOoblets[i].stats);
            }
        }
        return ret;
    }
    public List<PlayerOoblet> GetCurrentFollowBabies()
    {
        List<PlayerOoblet> ret = new List<PlayerOoblet>();
        for (int i = 0; i < playerOoblets.Count; i++)
        {
            if (playerOoblets[i].stats.status == OobletStats.Status.following)
            {
                ret.Add(playerOoblets[i]);
            }
        }
        return ret;
    }
    /// <summary>
    /// Leaves out only oobcoop, so oobcoop_new ooblets are counted as uncooped.
    /// </summary>
    public List<PlayerOoblet> GetUncoopedOobs()
    {
        List<PlayerOoblet> ups = new List<PlayerOoblet>();
        foreach (PlayerOoblet po in playerOoblets)
        {
            if (po.stats.status != OobletStats.Status.oobcoop)
            {
                ups.Add(po);
            }
        }
        return ups;
    }
    /// <summary>
    /// Counts atHome status only. Coop statuses are not included.
    /// </summary>
    public int NumberOfBarnMoblets()
    {
        int ret = 0;
        for (int i = 0; i < playerOoblets.Count; i++)
        {
            if (playerOoblets[i].stats.status == OobletStats.Status.atHome) { ret++; }
        }
        return ret;
    }
    /// <summary>
    /// Passes its flag straight through to NumberOfFollowBabies.
    /// </summary>
    public bool PlayerHasFollowBabies(bool excludeDead = false)
    {
        return (NumberOfFollowBabies(excludeDead) > 0);
    }
    /// <summary>
    /// Returns -1 when nobody is following, which callers can test for.
    /// </summary>
    public int HighestLevelFollowBaby()
    {
        int h = -1;
        for (int i = 0; i < playerOoblets.Count; i++)
        {
            OobletStats po = playerOoblets[i].stats;
            if (po.status == OobletStats.Status.following && po.level > h)
            {
                h = po.level;
            }
        }
        return h;
    }
    /// <summary>
    /// Rerolls up to 1000 times to avoid excluded species. If every roll is excluded, the last roll
    /// is returned anyway. exclude must not be null.
    /// </summary>
    public OobletStats RandomOobletWithRandomAccessory(OobletAccessory overrideAcc, List<OobletSpecies> exclude)
    {
        OobletStats stats = OobletLibrary.Get().GetRandomStarterMobletStats(true);
        for (int i = 0; i < 1000; i++)//prevent infinite loop
        {
            if (!exclude.Contains(stats.oobletType.species)) { break; }
            stats = OobletLibrary.Get().GetRandomStarterMobletStats(true);
        }
        // Random.Range with ints leaves out the upper bound, so the rarity value is 0, 1 or 2.
        stats.rarity = (OobletSpeciesData.SpeciesVariation.Rarity)(UnityEngine.Random.Range(0, 3));
        CollectableItem[] accessories = FullItemLibrary.Get().GetOobletAccessories();
        OobletAccessory accessory = overrideAcc == null ? accessories[UnityEngine.Random.Range(0, accessories.Length)] as OobletAccessory : overrideAcc;
        stats.ToggleAccessory_Debug(accessory);
        return stats;
    }
    /// <summary>
    /// Spawns a random starter ooblet with accessory chance 0. It is not added to the roster.
    /// </summary>
    public OobletController CreateRandomOoblet(Vector3 pos, Quaternion rot)
    {
        OobletStats ot = OobletLibrary.Get().GetRandomStarterMobletStats(true).RandomizeAccessories(0);
        return ot.oobletType.SpawnOoblet(ot, pos, rot).GetComponent<OobletController>();
    }
    /// <summary>
    /// With specify set, an unknown species logs and returns null. Otherwise the stats are built,
    /// added to the roster through MakePlayerOoblet, given a level (-1 rolls 1 to 3, since
    /// Range(1,4) leaves out 4), spawned at the ooblet exit and linked to their PlayerOoblet.
    /// </summary>
    public FollowBaby RandomFollowBaby(bool specify = false, OobletSpecies species = OobletSpecies.chickadingding, OobletSpeciesData.SpeciesVariation.Rarity rarity = OobletSpeciesData.SpeciesVariation.Rarity.common, int level = -1, int percentAccessoryChance = 0)
    {
        if (specify && OobletLibrary.Get().GetOobletType(species) == null)
        {
            Debug.Log("uuuuh that ooblet doesn't exist");
            return null;
        }
        OobletStats ot = specify ? OobletLibrary.Get().GetRandomStarterMobletStats(species, true).RandomizeAccessories(percentAccessoryChance) : OobletLibrary.Get().GetRandomStarterMobletStats(true).RandomizeAccessories(percentAccessoryChance);
        if (specify)
        {
            // Rarity is only overridden for a specified species. Random stats keep their rolled
            // rarity, which MakePlayerOoblet then receives unchanged.
            ot.rarity = rarity;
        }
        PlayerOoblet po = MakePlayerOoblet(ot, true, false, ot.rarity);
        po.stats.level = level == -1 ? UnityEngine.Random.Range(1, 4) : level;
        FollowBaby fb = po.InstanceAsFollowBaby(OobExit());
        po.FollowBaby = fb;
        return fb;
    }
    public void RandomOobletTeam()
    {
        //find and delete all followbabies
        StartCoroutine(_RandomOobletTeam());
    }
    /// <summary>
    /// Destroys every current follower object, clears the roster and waits one frame, because Unity
    /// finishes Destroy at the end of the frame. It then builds 3 to 8 followers, each with a
    /// random appropriate species, weighted rarity, level 1–5 and an accessory chance of 0–99.
    /// </summary>
    IEnumerator _RandomOobletTeam()
    {
        foreach (PlayerOoblet po in playerOoblets)
        {
            Destroy(po.FollowBaby.gameObject);
        }
        playerOoblets.Clear();
        yield return null;
        int numTeam = UnityEngine.Random.Range(3, 9);
        List<OobletSpecies> os = OobletLibrary.Get().AppropriateOoblets();
        for (int i = 0; i < numTeam; i++)
        {
            RandomFollowBaby(true, os[UnityEngine.Random.Range(0, os.Count)], OobletStats.GetRarLikely(150, 40, 10), UnityEngine.Random.Range(1, 6), UnityEngine.Random.Range(0, 100));
        }
    }
    /// <summary>
    /// Adds one level 1 common follower per appropriate species, on top of the current roster.
    /// </summary>
    public void Debug_AllAppropriateFollowBabies()
    {
        List<OobletSpecies> os = OobletLibrary.Get().AppropriateOoblets();
        for (int i = 0; i < os.Count; i++)
        {
            RandomFollowBaby(true, os[i], OobletSpeciesData.SpeciesVariation.Rarity.common, 1, 0);
        }
    }
    /// <summary>
    /// Works on template.Clone(), so later edits go to the roster entry's stats, not the template.
    /// The moveset is built for the final level. Rarity is set from the parameter after the add,
    /// which replaces the template's rarity, and the ooblet is then logged to Statistics.
    /// </summary>
    public PlayerOoblet MakePlayerOoblet(OobletStats template, bool forceLevelOne = true, bool upgradeMoves = false, OobletSpeciesData.SpeciesVariation.Rarity rarity = OobletSpeciesData.SpeciesVariation.Rarity.common)
    {
        OobletStats ot = template.Clone();
        if (forceLevelOne)
        {
            ot.level = 1;
        }
        ot.moveSet = OobletLibrary.Get().GetOobletType(ot.oobletType.species).ClonedMovesetForLevel(ot.level, upgradeMoves);
        PlayerOoblet po = new PlayerOoblet(ot);
        playerOoblets.Add(po);
        ot.rarity = rarity;
        ManagerSingleton<Statistics>.I().LogOoblet(ot);
        return po;
    }
    /// <summary>
    /// Adds the given stats object itself: no clone, no moveset rebuild, no Statistics logging.
    /// </summary>
    public PlayerOoblet MakePlayerOoblet_Existing(OobletStats existingOoblet)
    {
        OobletStats ot = existingOoblet;
        PlayerOoblet po = new PlayerOoblet(ot);
        playerOoblets.Add(po);
        return po;
    }
    /// <summary>
    /// Spawns the guest as a follower at the player's transform. If either list is null, both are
    /// recreated together so their indexes stay aligned.
    /// </summary>
    public void InstanceGuestOobletAtPlayer(OobletStats template, string ownerName)
    {
        PlayerOoblet po = new PlayerOoblet(InstanceFollowBaby(template, Player.instance.transform), template);
        if (guestOoblets == null || guestOobOwners == null)
        {
            guestOoblets = new List<PlayerOoblet>();
            guestOobOwners = new List<string>();
        }
        guestOoblets.Add(po);
        guestOobOwners.Add(ownerName);
    }
    /// <summary>
    /// Matches owner against the enum's ToString and the species. It removes the pair at the same
    /// index from both lists and returns the follower's GameObject to the caller, or null when
    /// nothing matches.
    /// </summary>
    public GameObject RemoveFirstGuestOobletByOwner(NPCName npcName, OobletSpecies oobletSpecies)
    {
        if (guestOobOwners == null || guestOoblets == null) { return null; }
        for (int i = 0; i < guestOobOwners.Count; i++)
        {
            if (guestOobOwners[i] == npcName.ToString() && guestOoblets[i].stats.oobletType.species == oobletSpecies)
            {
                GameObject ret = guestOoblets[i].FollowBaby.gameObject;
                guestOoblets.RemoveAt(i);
                guestOobOwners.RemoveAt(i);
                return ret;
            }
        }
        return null;
    }
    /// <summary>
    /// Removes the first entry for the owner either way. A null return can therefore mean the entry
    /// was removed but had no spawned follower, not only that no match was found.
    /// </summary>
    public GameObject RemoveFirstGuestOobletByOwner(string ownerName)
    {
        if (guestOobOwners == null || guestOoblets == null) { return null; }
        for (int i = 0; i < guestOobOwners.Count; i++)
        {
            if (guestOobOwners[i] == ownerName)
            {
                if (guestOoblets[i].FollowBaby != null)
                {
                    GameObject ret = guestOoblets[i].FollowBaby.gameObject;
                    guestOoblets.RemoveAt(i);
                    guestOobOwners.RemoveAt(i);
                    return ret;
                }
                guestOoblets.RemoveAt(i);
                guestOobOwners.RemoveAt(i);
                return null;

            }
        }
        return null;
    }
    /// <summary>
    /// Returns -1 when no guest has this owner or either list is null.
    /// </summary>
    public int FirstGuestOobByOwnerIndex(string ownerName)
    {
        if (guestOobOwners == null || guestOoblets == null) { return -1; }
        for (int i = 0; i < guestOobOwners.Count; i++)
        {
            if (guestOobOwners[i] == ownerName)
            {
                return i;
            }
        }
        return -1;
    }

    public bool PlayerHasOwnersGuestOoblet(string ownerName)
    {
        if (guestOobOwners == null) { return false; }
        for (int i = 0; i < guestOobOwners.Count; i++)
        {
            if (guestOobOwners[i] == ownerName)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Searches the NPC's static ooblet templates and returns the first index of the species, or -1
    /// if it is not there.
    /// </summary>
    public int IndexOfOobletTypeOnNpc(NPCName npcName, OobletSpecies oobletSpecies)
    {
        int ret = -1;
        BattleTestHelper.OobletTemplateHelper[] oArr = StaticNPCData.Get(npcName).ooblets;
        for (int i = 0; i < oArr.Length; i++)
        {
            if (oArr[i].species == oobletSpecies)
            {
                ret = i;
                break;
            }
        }
        return ret;
    }
    /// <summary>
    /// The status is always written, even when no ooblet is spawned. Only a spawned ooblet gets the
    /// RunHome call.
    /// </summary>
    public void OobletGoToHomeLocation(OobletStats stats, OobletStats.Status status)
    {
        stats.status = status;
        if (stats.oobletInWorld == null) { return; }
        stats.oobletInWorld.GetComponent<OobletController>().RunHome();
    }
    /// <summary>
    /// Compares stats with ==, so it finds the roster entry holding that stats object, or returns
    /// null.
    /// </summary>
    public PlayerOoblet GetPlayerOobletByStats(OobletStats m)
    {
        for (int i = 0; i < playerOoblets.Count; i++)
        {
            if (playerOoblets[i].stats == m)
            {
                return playerOoblets[i];
            }
        }
        return null;
    }
    /// <summary>
    /// hooks is indexed in step with oobs and must be at least as long. Null stats leave null
    /// slots. FollowBaby gets Init(false, null), HomeBuddy gets Init(), and any other T is added
    /// without init.
    /// </summary>
    public T[] LoadOobletsAsType<T>(OobletStats[] oobs, Vector3[] hooks) where T : OobletBehaviour
    {
        T[] ret = new T[oobs.Length];
        for (int i = 0; i < oobs.Length; i++)
        {
            if (oobs[i] != null)
            {
                T type = oobs[i].oobletType.SpawnOoblet(oobs[i], hooks[i], Quaternion.identity).AddComponent<T>();
                if (typeof(T) == typeof(FollowBaby))
                {
                    (type as FollowBaby).Init(false, null);
                }
                if (typeof(T) == typeof(HomeBuddy))
                {
                    (type as HomeBuddy).Init();
                }
                ret[i] = type;
            }
        }
        return ret;
    }
    /// <summary>
    /// A transition with doLoadFollowBabies off skips everything, while a null transition still
    /// loads. Followers and guests spawn at the player's transform, and the wildlands guest is
    /// pruned before the guests spawn.
    /// </summary>
    public void LoadTheBabies(SceneTransition st)
    {
        if (st != null)
        {
            if (!st.doLoadFollowBabies) { return; }
        }
        Transform entranceObject = Player.instance.transform;
        if (playerOoblets != null)
        {
            for (int i = 0; i < playerOoblets.Count; i++)
            {
                if (playerOoblets[i].stats.status == OobletStats.Status.following)
                {
                    playerOoblets[i].FollowBaby = InstanceFollowBaby(playerOoblets[i].stats, entranceObject);
                }
            }
        }
        if (guestOoblets != null && guestOoblets.Count > 0 && ManagerSingleton<QuestManager>.I().wildlandsC != null)
        {
            // When the wildlands challenge is finished or is not a find-ooblet challenge, the
            // wildlands guest is removed and the hiding marker cleared.
            if (ManagerSingleton<QuestManager>.I().wildlandsC.done || ManagerSingleton<QuestManager>.I().wildlandsC.wildlandsChallengeType != WildlandsChallenge.WildlandsChallengeType.findOoblet)
            {
                if (PlayerHasOwnersGuestOoblet("wildlands"))
                {
                    RemoveFirstGuestOobletByOwner("wildlands");
                    hidingWildlandsOoblet = null;
                }
            }
            if (!ManagerSingleton<QuestManager>.I().wildlandsC.done && ManagerSingleton<QuestManager>.I().wildlandsC.wildlandsChallengeType == WildlandsChallenge.WildlandsChallengeType.findOoblet)
            {
                int guestOobIndex = FirstGuestOobByOwnerIndex("wildlands");
                // During an unfinished find-ooblet challenge, the wildlands guest is kept only
                // while it is the same stats object as hidingWildlandsOoblet.
                if (guestOobIndex != -1 && hidingWildlandsOoblet != guestOoblets[guestOobIndex].stats)
                {
                    RemoveFirstGuestOobletByOwner("wildlands");
                }
            }
        }
        // Runs after the pruning above, so removed guests are not spawned.
        if (guestOoblets != null)
        {
            for (int i = 0; i < guestOoblets.Count; i++)
            {
                guestOoblets[i].FollowBaby = InstanceFollowBaby(guestOoblets[i].stats, entranceObject);
            }
        }
    }
    /// <summary>
    /// Returns the FollowBaby assigned inside the spawn callback. It is null unless SpawnOoblet has
    /// run the callback before returning.
    /// </summary>
    public FollowBaby InstanceFollowBaby(OobletStats m, Transform entranceObject)
    {
        FollowBaby fb = null;
        Action<GameObject> al = (GameObject go) =>
        {
            fb = go.AddComponent<FollowBaby>();
            fb.Init(true, Player.instance);
        };

        m.oobletType.SpawnOoblet(m, entranceObject.position, entranceObject.rotation, al);
        return fb;
    }
    public HomeBuddy InstanceHomeBuddy(OobletStats m, Transform entranceObject)
    {
        // Adds HomeBuddy to the object that SpawnOoblet returns and initialises it right away.
        HomeBuddy hb = m.oobletType.SpawnOoblet(m, entranceObject.position, entranceObject.rotation).AddComponent<HomeBuddy>();
        hb.Init();
        return hb;
    }
    /// <summary>
    /// Uses PlayerOoblet.AtHome() rather than comparing status here. A null roster gives an empty
    /// list.
    /// </summary>
    public List<PlayerOoblet> GetHomeBuddies()
    {
        List<PlayerOoblet> homeBuddies = new List<PlayerOoblet>();
        for (int i = 0; i < (playerOoblets == null ? 0 : playerOoblets.Count); i++)
        {
            if (playerOoblets[i].AtHome())
            {
                homeBuddies.Add(playerOoblets[i]);
            }
        }
        return homeBuddies;
    }
    public List<OobletStats> GetHomeBuddies_Stats()
    {
        List<OobletStats> homeBuddies = new List<OobletStats>();
        for (int i = 0; i < (playerOoblets == null ? 0 : playerOoblets.Count); i++)
        {
            if (playerOoblets[i].AtHome())
            {
                homeBuddies.Add(playerOoblets[i].stats);
            }
        }
        return homeBuddies;
    }
    public bool TierUnlocked(OobletSpecies species)
    {
        // Each call writes the resized array back to WorldManager, so even a pure lookup changes
        // WorldManager's state.
        OobletSpeciesData os = OobletLibrary.Get().GetOobletType(species);
        // The tier array is resized to the enum length so that newly added tiers can be indexed.
        // The two auto tiers are always treated as unlocked.
        ManagerSingleton<WorldManager>.I().oobletTiers =
            HelperMonkey.ResizeArray(ManagerSingleton<WorldManager>.I().oobletTiers, System.Enum.GetNames(typeof(OobletTier)).Length);
        ManagerSingleton<WorldManager>.I().oobletTiers[(int)OobletTier.regions_auto] = true;
        ManagerSingleton<WorldManager>.I().oobletTiers[(int)OobletTier.badgetown_auto] = true;
        // Any tier other than the two auto tiers reads whatever value is stored for it in
        // WorldManager's array.
        return ManagerSingleton<WorldManager>.I().oobletTiers[(int)os.tier];
    }

    /// <summary>
    /// Backing state that the SaveableClass interface uses to track this object's save slot and
    /// saved flag.
    /// </summary>
    private int _savedIndex;
    public int savedIndex { get { return _savedIndex; } set { _savedIndex = value; } }

    private bool _isSaved = false;
    public bool isSaved { get { return _isSaved; } set { _isSaved = value; } }
    public bool isImportantInstance { get { return true; } }

    /// <summary>
    /// Builds a new OobletManager_Save on each call and hands it this manager.
    /// </summary>
    public void Save(NewSaveManager saveManager)
    {
        new OobletManager_Save().Save(saveManager, this);
    }
    /// <summary>
    /// Adds up accessory counts over the whole roster. Every entry's stats and accessories must be
    /// non-null.
    /// </summary>
    public int GetNumberOfOobletAccessories()
    {
        int ret = 0;
        for (int i = 0; i < playerOoblets.Count; i++)
        {
            ret += playerOoblets[i].stats.accessories.Count;
        }
        return ret;
    }

    /// <summary>
    /// Forces every non-null deposited ooblet to inWildlands status, so statuses loaded from a save
    /// agree with the list they are in.
    /// </summary>
    internal void OnLoad()
    {
        if (depositedOobletsInWildlands != null)
        {
            for (int i = 0; i < depositedOobletsInWildlands.Count; i++)
            {
                if (depositedOobletsInWildlands[i] != null && depositedOobletsInWildlands[i].status != OobletStats.Status.inWildlands)
                {
                    depositedOobletsInWildlands[i].status = OobletStats.Status.inWildlands;
                }
            }
        }
    }
    /// <summary>
    /// A null roster gives an empty list. Null entries and null stats are skipped, so the filter
    /// only sees real stats.
    /// </summary>
    internal List<OobletStats> FilteredListOfPlayerOoblets(OobletFilter filterDelegate)
    {
        List<OobletStats> ret = new List<OobletStats>();
        if (playerOoblets == null) { return ret; }
        for (int i = 0; i < playerOoblets.Count; i++)
        {
            if (playerOoblets[i] != null && playerOoblets[i].stats != null)
            {
                if (filterDelegate(playerOoblets[i].stats))
                {
                    ret.Add(playerOoblets[i].stats);
                }
            }
        }
        return ret;
    }
}
