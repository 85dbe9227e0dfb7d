/*
 * Keeps the saved state of one herd of ooblets bound to one scene and turns it into live
 * SimpleHerder ooblets on demand. Spawn checks its gates in order (already spawned, herdIndex of
 * -1, a blocked xanaboo herd, an event-chain herd, a defeated herd) before handing off to
 * ForceSpawn. ForceSpawn places a copy of each stored ooblet at a random point inside the scene's
 * wander radius and makes the first one the leader. ForceRespawn clears the herd through
 * RemoveHerd, then spawns it again. Battle opponents are built on the first request and cached in
 * battleParticipants, and saving goes through HerdLog_Save.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static NumberLibrary;
using OobSave;

[System.Serializable]
public class HerdLog : SaveableClass
{
    public int herdIndex = -1;  // This is the index of the the libraries herd this was copied from
    public int battleSize = -1;
    public string herdName; // to help log make more sense
    public OobletStats[] ooblets;
    public bool defeated;
    public SceneTag sceneIExistIn;
    public int radiusGrp = 0;// index, denoting which WanderRadii I QAULIFY FOR
    public OobletStats[] battleParticipants;
    #region INTERACTIONS
    /// <summary>
    /// Does nothing unless the player is in this herd's scene. Otherwise it sends each ooblet that
    /// is spawned and has a SimpleHerder back into the needTarget state.
    /// </summary>
    public void RadiiChanged() // here because we can gate ih here.
    {
        if (GameManager.I().WhatSceneAreWeIn() != sceneIExistIn) return;
        for (int oob = 0; oob < ooblets.Length; oob++)
        {
            if (ooblets[oob] != null && ooblets[oob].oobletInWorld != null) // do we exist?
            {
                SimpleHerder camp = ooblets[oob].oobletInWorld.GetComponent<SimpleHerder>();
                if (camp != null)
                {
                    camp.EnterState(SimpleHerder.State.needTarget);
                }
            }
        }
    }
    public void AllRunHomeBecauseDefeatedOrDayIsOver()
    {
        // The flag is set before the null check, so even an empty herd counts as defeated. Spawn
        // then refuses it until ForceRespawn resets the flag.
        defeated = true;
        if (ooblets == null) return;
        for (int oob = 0; oob < ooblets.Length; oob++)
        {
            if (ooblets[oob] == null || ooblets[oob].OC() == null) continue;  // this or if any are null, don't worry about
            ooblets[oob].OC().PoofDestroy();
        }
    }
    public void ForceRespawn()
    {
        RemoveHerd();
        OobletHerdData ohd = SceneInfo.Get(sceneIExistIn).srcHerdForThisScene;
        // Event-chain herds bypass Spawn, because Spawn always refuses them. Other herds get
        // defeated cleared so Spawn's gate passes, though its other gates still apply.
        if (ohd.isEventChainHerd)
        {
            this.ForceSpawn(ohd);
        }
        else
        {
            defeated = false;
            this.Spawn(ohd);
        }
            
    }
    public void RemoveHerd()
    {
        // Each entry is dereferenced without a null check. Clearing dead here keeps ForceSpawn's
        // dead check from stopping a respawn. Nulling oobletInWorld makes IsSpawned report false
        // afterwards.
        for (int o = 0; o < ooblets.Length; o++)
        {
            OobletStats ooblet = ooblets[o];
            if (ooblet.dead)
                ooblet.dead = false;
            ooblet.level = 3;

            if (ooblet.oobletInWorld != null)
            {
                GameObject.Destroy(ooblet.oobletInWorld);
                ooblet.oobletInWorld = null;
            }
        }
    }
    public void ForceSpawn(OobletHerdData srcHerd)
    {
        // A herdIndex of -1 means the log was never copied from a library herd, so there is
        // nothing to spawn.
        if (herdIndex == -1) return;
        SimpleHerder theLeader = null;
        // Now spawn Herder WITHIN SCENE...(forced)
        for (int o = 0; o < ooblets.Length; o++)
        {
            OobletStats ooblet = ooblets[o];
            if (ooblet.dead)
            {
                Debug.Log("something is wrong");
                return; // why?
            }
            // An out-of-range group is replaced by a random valid one. For example, with 3 radii
            // and radiusGrp 5, the integer Random.Range(0, 3) gives 0, 1 or 2, and the new value
            // is stored for later calls.
            if (HelperMonkey.OutOfRange(radiusGrp, SceneInfo.Get(this.sceneIExistIn).wanderRadii.Length))
            {
                radiusGrp = UnityEngine.Random.Range(0, SceneInfo.Get(this.sceneIExistIn).wanderRadii.Length);
            }
            Vector3 randomPos = HelperMonkey.GetRandomPositionInsideRadii(new Radius[] { SceneInfo.Get(this.sceneIExistIn).wanderRadii[radiusGrp] });
            // Accessories are replaced on the copy only, so the stored entry keeps its own
            // accessories list.
            ooblet = ooblet.Clone();
            ooblet.accessories = new List<OobletAccessory>();
            if (GameManager.I().WhatSceneAreWeIn() == SceneTag.newBadgetown_whitebox)
            {
                // Badgetown Day takes precedence over Halloween, and Halloween over the festive
                // date. Outside the Badgetown scene the copies spawn with no accessories.
                if (EventChain_BadgetownDay.IsBadgetownDayActive())
                {
                    ooblet.accessories.Add(FullItemLibrary.Get().GetItem("partyHat") as OobletAccessory);
                    // The integer Random.Range(0, 3) yields an index from 0 to 2, picking one of
                    // the three chalk colours.
                    OobletAccessory chalk = FullItemLibrary.Get().GetItem((new string[] { "chalkBlue", "chalkGreen", "chalkRed" })[UnityEngine.Random.Range(0, 3)]) as OobletAccessory;
                    ooblet.accessories.Add(chalk);
                }
                else if (EventChain_HalloweenEvent.Running())
                {
                    EventChain_HalloweenEvent.ApplyRandomHalloweenAccessory(ooblet);
                }
                else if (GameManager.FestiveDate(false))
                {
                    ooblet.RandomizeAccessories(EventLibrary.Get().festiveHerdAccessories, 100);
                }
            }
            GameObject spawnedHerd = ooblet.oobletType.SpawnOoblet(ooblet, randomPos, Quaternion.identity, null);
            SimpleHerder newHerder = BecomeSimpleHerder(spawnedHerd, ooblet.oobletType.species);
            // The slot index goes to the herder, so slot 0 is the one that becomes the leader
            // below.
            newHerder.Init(o, this, srcHerd);
            if (o == 0)
                theLeader = newHerder;
        }
        theLeader.SetupInteractor();

    }
    public bool IsSpawned()
    {
        // Whether the herd is spawned is judged from the first ooblet alone.
        return !(ooblets == null || ooblets.Length == 0 || ooblets[0] == null|| ooblets[0].oobletInWorld == null);
    }
    internal void SpawnIfScene(SceneTag scene, OobletHerdData ohd)
    {
        if (GameManager.I().WhatSceneAreWeIn() == scene)
            Spawn(ohd);
    }
    public void Spawn(OobletHerdData srcHerd)
    {
        if (IsSpawned()) return;
        // Spawn Herder
        if (herdIndex == -1) return;
        // When these gates fail, the method returns silently, so a caller cannot tell a refused
        // spawn from a successful one.
        if (this.ooblets[0].oobletType.species == OobletSpecies.xanaboo && EventChain_HalloweenEvent.CanXanabooHerdSpawn()== false) return;
        if (srcHerd.isEventChainHerd) return;
        if (defeated) return;
        // forced spawn
        this.ForceSpawn(srcHerd);
    }

    private SimpleHerder BecomeSimpleHerder(GameObject ooblet, OobletSpecies species)
    {
        return ooblet.GetComponent<OobletController>().BecomeOobletOfType<SimpleHerder>();
    }
    public OobletStats[] GetBattleOpponents(OobletStats srcOoblet)
    {
        // Opponents are generated once. Later calls return the cached array whatever srcOoblet is
        // passed.
        if (battleParticipants == null || battleParticipants.Length == 0)
        {
            int maxTeamSize = BattlePlan.NumberOfParticipants(NPCName.nobody, this);
            bool mono = HelperMonkey.PercentBasedChance(50, 100);
            battleParticipants = new OobletStats[maxTeamSize];
            battleParticipants = new OobletStats[maxTeamSize];
            // Slot 0 is the challenged ooblet itself, and the remaining slots are generated. For
            // example, with maxTeamSize 3, slots 1 and 2 are filled.
            battleParticipants[0] = srcOoblet;
            for (int m = 1; m < maxTeamSize; m++)
            {
                OobletSpecies chosenSpecies = OobletSpecies.none;
                if (!mono)
                {
                    chosenSpecies = BattlePlan.GetRandomFriendOf(srcOoblet.oobletType.species);
                }
                // In a mono team every other slot uses the source species. Otherwise a random
                // friend species is used, falling back to the source species when none is
                // returned.
                if (mono || chosenSpecies == OobletSpecies.none)
                {
                    chosenSpecies = srcOoblet.oobletType.species;
                }
                OobletStats m1 = OobletLibrary.Get().GetRandomStarterMobletStats(chosenSpecies, true, false);
                this.battleParticipants[m] = m1;
                // Generated opponents are forced to level 1, whatever stats the library returned.
                battleParticipants[m].level = 1;
            }
        }
        return battleParticipants;
    }
    public SimpleHerder GetChallenger()
    {
        // The first ooblet is treated as the challenger.
        OobletStats leader = HelperMonkey.SafeFetch(0, this.ooblets);
        if (leader != null&& leader.oobletInWorld != null)
        {
            if (leader.oobletInWorld.GetComponent<SimpleHerder>()!=null)
            {
                return leader.oobletInWorld.GetComponent<SimpleHerder>();
            }
        }
        return null;
    }
    public SimpleHerder[] GetAllHerders()
    {
        // The result has the same length as ooblets. Slots for unspawned ooblets, or for ooblets
        // without a SimpleHerder, stay null.
        SimpleHerder[] shs = new SimpleHerder[ooblets.Length];
        for (int i = 0; i < shs.Length; i++)
        {
            if (ooblets[i] == null || ooblets[i].oobletInWorld == null) continue;
            shs[i] = ooblets[i].oobletInWorld.GetComponent<SimpleHerder>();
        }
        return shs;

    }
    public void ForceGleamy()
    {
        for (int o = 0; o < this.ooblets.Length; o++)
        {
            this.ooblets[o].RandomizeVariation(true, false);

        }
    }

    #endregion
    public SceneInfo.HerdRadius GetHerderRadius()
    {
        try
        {
            // A scene without wander radii yields null instead of an index error.
            if (SceneInfo.Get(sceneIExistIn).wanderRadii.Length == 0) return null;
            return SceneInfo.Get(sceneIExistIn).wanderRadii[radiusGrp];
        }
        catch (Exception e)
        {
            throw e;
        }
    }

    public bool HerdIsTimid()
    {
        switch (SceneInfo.Get(sceneIExistIn).sceneTag)
        {
            case SceneTag.pantsabearHill:
                {
                    // On pantsabearHill the herd is timid when its radius is marked IS_TIMID or
                    // holds the enum's zero value. In badgetownWilds it is always timid, and in
                    // every other scene it never is.
                    if (GetHerderRadius().timidOverride == SceneInfo.HerdRadius.TimidOverride.IS_TIMID
                    || GetHerderRadius().timidOverride == 0)
                        return true;
                    return false;
                }
            case SceneTag.badgetownWilds:
                {
                    return true;
                }
            default:
                {
                    return false;
                }
        }
    }
    // Saveable
    public int savedIndex { get; set; }
    public bool isSaved { get; set; }

    public bool isImportantInstance
    {
        // Always true, so every herd log counts as an important instance when saving.
        get { return true; }
    }
    public void Save(NewSaveManager saveManager)
    {
        // The whole serialization is delegated to a new HerdLog_Save on each call.
        new HerdLog_Save().Save(saveManager, this);
    }
}
