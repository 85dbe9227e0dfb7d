/*
 * Keeps a crowd of spectator ooblets around the battle by laying out a ring of hook transforms
 * under the scene's "spectators" object and tracking each hook's state through its GameObject
 * name: "available", then "ready", then "done". Tick, driven every 0.7 seconds from Update, marks
 * one random available hook ready and sometimes changes the shared dance animations. CheckPoints
 * runs every frame and spawns an ooblet at each ready hook through TryToSpawn, which marks the
 * hook done. Go must run first to collect the hooks; AllSpectatorsLeave stops this loop until
 * AllSpectatorsArrive restarts it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class BattleSpectatorSystem : ManagerSingleton<BattleSpectatorSystem>
{
    /// <summary>
    /// Filled by Go; GetRandomAvailableSpectatorPoint shuffles this array in place, so array order
    /// never matches sibling order.
    /// </summary>
    public GameObject[] spectatorHooks;
    /// <summary>
    /// Created lazily on the first spawn; stays null until then, which _SpectatorsReact checks for.
    /// </summary>
    private List<SpectatorOoblet> spectators;
    const float specMinDist = 3.8f;
    const float specMaxDist = 5.5f;
    /// <summary>
    /// Set by AllSpectatorsLeave, which makes Update return early.
    /// </summary>
    bool suspendSpectators;
    bool ended = false;
    float lastTick;
    /// <summary>
    /// Picked once and given to every spectator that wins the accessory roll; it stays null on
    /// pantsabearHill.
    /// </summary>
    OobletAccessory wand;
    float lastAnimationChange;

    protected override bool Persistent { get { return false; } }

    /// <summary>
    /// Lower crowd size on the Switch quality setting; it also sets the left/right split in
    /// TryToSpawn.
    /// </summary>
    int BaseNumberOfSpectators()
    {
        if (MetaManager.GetCurrentQuality() == MetaManager.Quality.nintendoSwitch)
        {
            return 40;
        }
        return 80;
    }


    //going
    public void Go()
    {
        // Collects every child of the root as a hook, including any that existed before
        // CreateSpectatorHooks ran.
        Transform root = GameObject.Find("spectators").transform;
        CreateSpectatorHooks(root);
 
        //make point grid object
        spectatorHooks = new GameObject[root.childCount];
        for (int z = 0; z < spectatorHooks.Length; z++)
        {
            spectatorHooks[z] = root.GetChild(z).gameObject;
            spectatorHooks[z].name = "available";
        }

        //fast forward
        for (int z = 0; z < 50; z++)
        {
            Tick();
        }
    }

    //special case battle events
    public void AllSpectatorsLeave()
    {
        // Searches the whole scene rather than the spectators list, so spectators missing from the
        // list leave too.
        SpectatorOoblet[] allSpectators = FindObjectsOfType<SpectatorOoblet>();
        foreach (SpectatorOoblet sprtr in allSpectators)
        {
            sprtr.LeaveNow();
        }
        suspendSpectators = true;
        
    }

    public void AllSpectatorsArrive()
    {
        // Lets an arrival happen before Go has run.
        if(spectatorHooks == null || spectatorHooks.Length == 0  )
        {
            Go();
        }

        suspendSpectators = false;
        // Renames every hook "ready", including ones already done, and spawns at each right away
        // without the off-screen check.
        for (int z = 0; z < spectatorHooks.Length; z++)
        {
            GameObject point = spectatorHooks[z];
            point.name = "ready";
            TryToSpawn(point,false);
        }
    }


    public void End()
    {
        ended = true;
        wand = null;
        // Setting ended first stops Update from running on this object before it is destroyed.
        Destroy(gameObject);
    }

    public void DebugGUI()
    {

    }


    //logic

    public void _SpectatorsReact(BattleMove_New move, int team)
    {
        if (spectators == null)
        {
            return;
        }
        for (int z = 0; z < spectators.Count; z++)
        {
            // Entries can be Unity-null once their spectator object has been destroyed.
            if (spectators[z] == null)
            {
                continue;
            }

            spectators[z].React(move, team);
        }

    }

    public static void SpectatorsReact(BattleMove_New move,int team)
    {
        // No-op when no battle spectator system exists in the scene.
        if (ManagerSingleton<BattleSpectatorSystem>.instance)
        {
            ManagerSingleton<BattleSpectatorSystem>.instance._SpectatorsReact(move, team);
        }
    }



    //SetupGridThing
    public void CreateSpectatorHooks(Transform root)
    {
        //dont setup if theyre already setup
        if (root.childCount > 1)
        {
            return;
        }

        //settings
        float numberOfSpectators = BaseNumberOfSpectators();
        float minDist = specMinDist;
        float maxDist = specMaxDist;

        //scene specific modifiers
        SceneTag sTag = ServiceSingleton<GameManager>.I().WhatSceneAreWeIn();
        switch (sTag)
        {
            case SceneTag.pantsabearHill:
                numberOfSpectators = 40;
                // A fixed radius: every hook sits exactly 5.5 units out.
                minDist = maxDist;
                maxDist = maxDist;
                break;
            case SceneTag.bungleHQ:
                //dont load any spectators
                numberOfSpectators = 0;
                break;
            case SceneTag.bungleMine:
                //check eventstatus if we dont bother with crowds

                if (((int)EventChain_BungleMine.GetES()) <= 9)
                {
                    //dont load any spectators
                    numberOfSpectators = 0;
                }

                break;

        }


        // Even spacing around the circle, e.g. 80 spectators gives 4.5 degrees apart; with 0 the
        // loop never runs.
        float angle = 360 / (numberOfSpectators * 1f);
        for (int z = 0; z < numberOfSpectators; z++)
        {
            //rotateer
            float specAngle = angle * z;

            //rotate object by angle
            Transform dummy = new GameObject().transform;
            dummy.rotation = Quaternion.Euler(0, specAngle, 0);
            dummy.transform.localScale = Vector3.one * 0.2f;

            //positon means stuff in forkblftk direcjotnoin fromroot
            dummy.position -= dummy.forward * Random.Range(minDist, maxDist);
            dummy.position += root.position;

            //set parent
            dummy.parent = root;
            // New hooks go in front of existing children, so the last hook created has sibling
            // index 0.
            dummy.SetAsFirstSibling();
        }
    }

    private void Update()
    {
        if (suspendSpectators)
        {
            return;
        }
        if (ended)
        {
            return;
        }

        if (spectatorHooks == null)
        {
            return;
        }

        CheckPoints();

        // Spawning is paced here, while CheckPoints still runs every frame.
        if(Time.time > lastTick + .7f )
        {
            lastTick = Time.time;
            Tick();
        }
    }

    void CheckPoints()
    {

        if(spectatorHooks == null)
        {
            return;
        }

        // Assumes every hook is still a live object; a destroyed hook would throw here.
        for (int z = 0; z < spectatorHooks.Length; z++)
        {
            //check for ready points
            if (spectatorHooks[z].name == "ready")
            {
                TryToSpawn(spectatorHooks[z],false);
            }

        }
    }

    void TryToSpawn(GameObject hook, bool requireoffscreen = true)
    {
        // The sibling index, not the shuffled array index, decides which side the spectator
        // belongs to.
        int half = hook.transform.GetSiblingIndex();
        // Spawn point is 3 units further from the ring centre than the hook.
        Vector3 point = hook.transform.position - hook.transform.forward * 3f;

        //check if its block by camera
        if (requireoffscreen)
        {
            // Only used when called with the default; all current callers pass false.
            if (HelperMonkey.PositionIsOnScreen(point))
            {
                return;
            }
        }


        //make ooblet
        if(wand == null && ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() != SceneTag.pantsabearHill)
        {
            wand = FullItemLibrary.Get().GetItem(new string[] { "beachySunglasses", "oobglasses2", "heartWand", "oobglasses4" }[Random.Range(0, 4)]) as OobletAccessory;
        }

        SceneTag tag = ServiceSingleton<GameManager>.I().WhatSceneAreWeIn();
        OobletSpecies species = OobletSpecies.none;
        Biome bm = SceneInfo.Get(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn()).biome;
        switch (tag)
        {
            case SceneTag.tippytop:
                // Before event status 10 the tippytop crowd is all gopslop.
                if (((int)EventChain_TippyTop.GetES()) < 10)
                {
                    species = OobletSpecies.gopslop;
                }
                else
                {
                    //other species are spawned in the text chat wsitem, just use default options
                    if (bm == Biome.oobletIslands)
                    {
                        species = EventChain_OobletIslands.instance == null ? OobletSpecies.none : EventChain_OobletIslands.instance.GetActiveOobletSpecies();
                    }
                    else
                    {
                        species = OobletLibrary.RandomOobletForBiome(bm, new[] { OobletSpecies.whirlitzer, OobletSpecies.jama, OobletSpecies.wuddlin });
                    }
                }
                break;
            case SceneTag.pantsabearHill:
                species = OobletSpecies.pantsabear;
                break;
            default:
                if (bm == Biome.oobletIslands)
                {
                    species = EventChain_OobletIslands.instance == null ? OobletSpecies.none : EventChain_OobletIslands.instance.GetActiveOobletSpecies();
                }
                else
                {
                    species = OobletLibrary.RandomOobletForBiome(bm, new[] { OobletSpecies.whirlitzer, OobletSpecies.jama, OobletSpecies.wuddlin });
                }
                break;
        }

        // The hook is marked done so it is never retried, leaving a gap in the crowd.
        if (species == OobletSpecies.none)
        {
            hook.name = "done";
            return;
        }

        OobletSpeciesData data = OobletLibrary.Get().GetOobletType(species);

        OobletStats baseOobletData = data.defaultStats[0];
        baseOobletData = baseOobletData.Clone();

  
        // Roughly 30 percent of spectators get the cached accessory, replacing their accessory
        // list.
        if (HelperMonkey.PercentBasedChance(30, 100))
        {
            baseOobletData.accessories = new List<OobletAccessory>();
            //give them the cool wand thing
            baseOobletData.accessories.Add(wand);
        }


        //semi randomized
        baseOobletData.RandomizeVariation(false, true);

        //make level 3
        baseOobletData.level = 3;

        SpectatorOoblet sprt = data.SpawnOoblet(baseOobletData, point, Quaternion.identity, null).AddComponent<SpectatorOoblet>();

        //quarter to work out left/right
        bool leftStage = half < (BaseNumberOfSpectators() / 2);

        sprt.Go(hook, leftStage ? 0 : 1);
      
     

        if (spectators == null)
        {
            spectators = new List<SpectatorOoblet>();
        }
        spectators.Add(sprt);

        //mark our point as not useable yet
        hook.name = "done";
    }


    void Tick()
    {
        //pick new dance audience animation groups
        //DANCE MODE
        if (Time.time > lastAnimationChange + 10f)
        {
            lastAnimationChange = Time.time;
            // Replaced at most every 10 seconds; SpectatorOoblet reads these two groups as a
            // static shared by all spectators.
            SpectatorOoblet.globalAnimation = new OobletAnimationGroup[2];

            if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.pantsabearHill)
            {

                //make pair of random animations owned by song move
                int rng = HelperMonkey.RandomIndexFromArray<OobletAnimationGroup>(OobletLibrary.Get().pantsabearCrowdDanceIdles);
                // Both sides share one index, so the whole pantsabear crowd dances the same way.
                SpectatorOoblet.globalAnimation[0] = OobletLibrary.Get().pantsabearCrowdDanceIdles[rng];
                SpectatorOoblet.globalAnimation[1] = OobletLibrary.Get().pantsabearCrowdDanceIdles[rng];
            }
            else
            {
                //suspense mode
                SpectatorOoblet.globalAnimation[0] = OobletLibrary.Get().danceIdles[HelperMonkey.RandomIndexFromArray<OobletAnimationGroup>(OobletLibrary.Get().danceIdles)];
                SpectatorOoblet.globalAnimation[1] = OobletLibrary.Get().danceIdles[HelperMonkey.RandomIndexFromArray<OobletAnimationGroup>(OobletLibrary.Get().danceIdles)];
            }

        }

        MakeOoblet();
    }


    void MakeOoblet()
    {
        // Null when no hook is still available, in which case nothing changes.
        GameObject point = GetRandomAvailableSpectatorPoint();

        if (point != null)
        {
            point.name = "ready";
        }

    }


   

    GameObject GetRandomAvailableSpectatorPoint()
    {
        // Shuffling first makes the first available hook found a random one.
        HelperMonkey.RandomizeBuiltinArray(spectatorHooks);
        for (int z = 0; z < spectatorHooks.Length; z++)
        {
            //check for available points
            if (spectatorHooks[z].name == "available")
            {
                return spectatorHooks[z];
            }
        }

        return null;
    }

}
