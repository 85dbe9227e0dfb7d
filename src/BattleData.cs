/*
 * Holds the state of one battle: the ooblets taking part, the enemy NPC and the BattlePlan that
 * produced them. Team 0 is the player side and team 1 the enemy side. Create copies opponents and
 * then players from the plan and decides whether enemy levels are matched. FetchPlayerOoblets and
 * FetchEnemyOoblets then place each ooblet on a named stand hook, and enemy level matching runs
 * first when it is enabled. Afterwards CalculateXP splits points earned from enemy levels among
 * the player ooblets, and ReturnEveryoneToScenePositions sends everyone back.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BattleData
{
    /// <summary>
    /// Excluded from serialization, so it is not stored with the saved battle data.
    /// </summary>
    [System.NonSerialized]
    public int wonStatus = -1;

    /// <summary>
    /// The NPC Controller that dictates AI for the NPC
    /// </summary>
    public NPCController enemyNPC;
    /// <summary>
    /// Only used for Save/Load Storage, references StaticNPCData.
    /// </summary>
    public NPCName enemyNPC_whom;
    /// <summary>
    /// Holds opponents first, then players, in the order Create adds them; each entry's team field
    /// decides its side.
    /// </summary>
    public List<BattleableOoblet> involvedOoblets;

    public BattlePlan plan;

    /// <summary>
    /// Create sets this to true unless the NPC's static data says dontLevelMatch; FetchEnemyOoblets
    /// reads it.
    /// </summary>
    private bool shouldLevelMatch = false;
    private bool shouldOffsetEgos = false;



    public List<BattleableOoblet> GetEnemyOoblets()
    {
        return BattleableOoblet.TeamOnly(involvedOoblets, 1);
    }
    public List<BattleableOoblet> GetPlayerOoblets()
    {
        return BattleableOoblet.TeamOnly(involvedOoblets, 0);
    }

    public void FleeDeadOoblets()
    {
        foreach (BattleableOoblet b in involvedOoblets)
        {
            b.FleeIfDead();
        }
    }

    public void ReviveNPCOoblets()
    {
    }

    public static bool DebugOobletXP = false;
    public static bool DebugSignatureMovesOnly = false;

    /// <summary>
    /// A win uses multiplier 1: enemies at levels 3 and 5 give (3+5)*40 = 320 points, so two player
    /// ooblets get 160 each. The division by playerSize only runs for player entries, so it is
    /// never reached with zero players.
    /// </summary>
    public void CalculateXP()
    {
        bool pWon = ManagerSingleton<OobletManager>.I().playerWonLastBattle;

		float pointPerLevel = 40;
		float targetPoints = 0;
        float playerSize = 0;

        float multiplier = 1f;
        if (!pWon)
        {
            // On a loss the pay scales with moves made: 4 moves gives 4/8 = 0.5, halved to 0.25,
            // so the example above yields 80 points, or 40 each. Eight or more moves cap at 0.5.
            multiplier = BattleTeam.Get(0).movesPerformed == 0 ? 0 : BattleTeam.Get(0).movesPerformed / 8f;
            multiplier = Mathf.Clamp(multiplier, 0f, 1f);
            multiplier *= .5f;
        }

        for (int i = 0; i < involvedOoblets.Count; i++)
        {
            if (involvedOoblets[i].team == 0)
            {
                playerSize++;
            }
            else
            {
                float defeatValue = involvedOoblets[i].oob.level;
                defeatValue *= pointPerLevel;
                defeatValue *= multiplier;
                targetPoints += defeatValue;
            }
        }

        
        for (int i = 0; i < involvedOoblets.Count; i++)
        {
            if (involvedOoblets[i].team == 1)
                continue;

            float contribution = 1f / playerSize;

            if (DebugOobletXP)
            {
                involvedOoblets[i].xpEarned = 500;
            }
            else
                involvedOoblets[i].xpEarned = (int)(targetPoints * contribution);
        }
    }


    public void ReturnEveryoneToScenePositions(bool playerWon)
    {
        // The plan's return step runs first, then each ooblet ends its battle according to its
        // battle type.
        plan.EveryoneReturn();


        for (int i = 0; i < involvedOoblets.Count; i++)
        {
            involvedOoblets[i].CreatureEndBattle(playerWon, involvedOoblets[i].battleOobletType);
        }

        if (enemyNPC != null)
        {
            // Only a duplicate NPC object is destroyed; any other NPC stays in the scene.
            if(enemyNPC.amDuplicateNPC)
                Object.Destroy(enemyNPC.gameObject);
        }
    }


    /// <summary>
    /// Returns the first entry of one of the three primary types, in list order (opponents come
    /// first), or null if there is none.
    /// </summary>
    public BattleableOoblet GetPrimaryWildOoblet()
    {
        for (int i = 0; i < involvedOoblets.Count; i++)
        {
            if (involvedOoblets[i].battleOobletType == BattleableOoblet.BattleOobletType.primaryWild_fromHerd ||
                involvedOoblets[i].battleOobletType == BattleableOoblet.BattleOobletType.primaryAgressor ||
                involvedOoblets[i].battleOobletType == BattleableOoblet.BattleOobletType.primaryWild_fromShrine)
            {
                return involvedOoblets[i];
            }
        }
        return null;
    }

    public static BattleData Create(BattlePlan plan)
    {
        BattleData bd = new BattleData();

        //DATA pointer to battle plan
        bd.plan = plan;


        //DATA enemy NPC if it exists
        bd.enemyNPC = plan.npc;

        bd.enemyNPC_whom = plan.npcName;


        //DATA involved Ooblets
        bd.involvedOoblets = new List<BattleableOoblet>();
        for (int i = 0; i < plan.plannedOpponents.Length; i++)
        {
            bd.involvedOoblets.Add(plan.plannedOpponents[i]);
        }
        for (int i = 0; i < plan.plannedPlayers.Length; i++)
        {
            bd.involvedOoblets.Add(plan.plannedPlayers[i]);
        }



        // Matching is on by default, so a battle with no NPC, or with an NPC that has no static
        // data, is still level matched.
        bd.shouldLevelMatch = true;

        //DATA should level match if is an NPC
        if (bd.enemyNPC_whom != NPCName.nobody && StaticNPCData.Get(bd.enemyNPC_whom) != null)
        {
            if (StaticNPCData.Get(bd.enemyNPC_whom).levelMatchMode ==
                StaticNPCData.LevelMatchMode.dontLevelMatch)
                bd.shouldLevelMatch = false;
        }

        return bd;
    }

    public void FetchPlayerOoblets()
    {
        List<BattleableOoblet> playerStuff = GetPlayerOoblets();

        for (int i = 0; i < playerStuff.Count; i++)
        {
            // For example, the second of three player ooblets gets "playerGrp_3/p1".
            string hookPath = StandHookPath(i, playerStuff.Count, 0);
            playerStuff[i].oob.OC().JoinBattleAsBattleOoblet(0, hookPath);
        }
    }

    public void LevelMatchEnemyOoblets()
    {
        List<BattleableOoblet> playerStuff = GetPlayerOoblets();
        int[] levelData = new int[playerStuff.Count];
        for (int i = 0; i < levelData.Length; i++)
        {
            levelData[i] = playerStuff[i].oob.level;
        }
        int enemyOobCount = GetEnemyOoblets().Count;

        // The returned array holds one level per enemy, and each is applied to the enemy at the
        // same index.
        int[] output = LevelMatchEnemyOoblets(levelData, enemyOobCount);

        for (int i = 0; i < GetEnemyOoblets().Count; i++)
        {
            GetEnemyOoblets()[i].LevelMatchTo(output[i]);
        }


    }
    /// <summary>
    /// Draws random enemy levels that together come close to the players' total level. For example,
    /// players at 4 and 6 give a target of 10. For two enemies, draws of 0.86 and 1.14 give 4.3 and
    /// 5.7, rounded to 4 and 6. The sum is 10, which passes the check, and outside the capped
    /// scenes both values survive the cap of 5 as 4 and 5.
    /// </summary>
    public static int[] LevelMatchEnemyOoblets(int[] playerLevels, int enemyCount)
    {

        int target = 0;

        //count the player oob levels
        for (int i = 0; i < playerLevels.Length; i++)
        {
            target += playerLevels[i];
        }
        Debug.Log("targetTotal: " + target);
        //randomize levels with the total 
        int[] enemyLevels = GetRandomLevels(target, enemyCount);

        //check a bunch of stuff, fails if the level returned is 0 or if the total difference is too much

        bool passed = LevelListDoesMatch(target, enemyLevels);
        int iterations = 0;
        while (!passed)
        {
            iterations++;
            enemyLevels = GetRandomLevels(target, enemyCount);
            passed = LevelListDoesMatch(target, enemyLevels);

            // After 10000 failed draws every enemy falls back to level 3, which stays under both
            // caps.
            if (iterations > 10000)
            {
                passed = true;
                enemyLevels = new int[enemyCount];
                for (int i = 0; i < enemyLevels.Length; i++)
                {
                    enemyLevels[i] = 3;
                }
            }
        }
        for (int i = 0; i < enemyLevels.Length; i++)
        {
            // The cap is applied after the total check, so capped levels can sum to less than the
            // target.
            enemyLevels[i] = CapLevelMatch(enemyLevels[i]);
            Debug.Log(enemyLevels[i]);
        }

        return enemyLevels;
    }


    static int CapLevelMatch(int src)
    {
        
        if (src > LevelCap())
        {
            return LevelCap();
        }
        return src;
    }

    /// <summary>
    /// Both listed scenes cap enemy levels at 3; every other scene caps them at 5.
    /// </summary>
    const int WB_Cap = 3;
    const int OverriddenCap = 5;
    static int LevelCap()
    {
        if(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.mamoonia)
        {
            return WB_Cap;
        }
        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.newBadgetown_whitebox)
        {
            return WB_Cap;
        }

        return OverriddenCap;
    }

    /// <summary>
    /// Rejects any level below 1, and accepts only totals whose ratio to the target lies strictly
    /// between 0.9 and 1.1. With a target of 10, totals of 9 and 11 hit the bounds exactly and
    /// fail, so only 10 passes.
    /// </summary>
    static bool LevelListDoesMatch(int toMatch, int[] list)
    {
        int total = 0;

        string debugging = "0";
        for (int i = 0; i < list.Length; i++)
        {
            debugging += ("+" + list[i]);
        }
        Debug.Log(debugging);

        for (int i = 0; i < list.Length; i++)
        {
            //intended - dev should tag their battles with a higher level Ooblet if needed
            if (list[i] < 1)
            {
                return false;
            }

            total += list[i];

        }

        float diff = (total * 1f / (toMatch * 1f));

        // 10% of each other. 
        return (diff < 1.1f && diff > .9f);
    }

    /// <summary>
    /// Each level is round(target * U(0,2) / quantity), so each averages target/quantity and the
    /// sum averages the target. A quantity of 0 returns an empty array.
    /// </summary>
    static int[] GetRandomLevels(int targetTotal, int quantity)
    {
        int[] ret = new int[quantity];
        for (int i = 0; i < quantity; i++)
        {
            float rand = UnityEngine.Random.Range(0f, 2f);
            rand /= quantity;
            rand = targetTotal * rand;

            ret[i] = Mathf.RoundToInt(rand);
        }
        return ret;
    }

    public void FetchEnemyOoblets()
    {

        if (shouldLevelMatch)
        {
            // Matching comes before the ooblets join, so they enter the battle at their matched
            // levels; ochServer battles keep their set levels.
            if (plan.battleType != BattlePlan.BattleType.ochServer)
                LevelMatchEnemyOoblets();

        }
        List<BattleableOoblet> enemyStuff = GetEnemyOoblets();

        for (int i = 0; i < enemyStuff.Count; i++)
        {
            string hookPath = StandHookPath(i, enemyStuff.Count, 1);
            enemyStuff[i].oob.OC().JoinBattleAsBattleOoblet(1, hookPath);
        }

        if (enemyNPC != null)
        {
            enemyNPC.JoinBattle();
        }
    }

    public string StandHookPath(int index, int teamNumbers, int team)
    {
        // teamNumbers is the size of that team, so a sole enemy gets "opponentGrp_1/p0".
        string ret = team == 0 ? "playerGrp_" : "opponentGrp_";
        ret += teamNumbers + "/" + "p" + index;
        Debug.Log(ret);
        return ret;
    }

    public Transform StandHook(int index, int teamNumbers, int team)
    {
        // Transform.Find returns null when the layout group has no child at that path.
        return ManagerSingleton<BattleHandler>.I().LayoutGroup().Find(StandHookPath(index, teamNumbers, team));
    }

    public void FillPadderEnemy(int level)
    {
        // Takes a random species for the current scene's biome, clones its first default stats and
        // randomizes the variation. It then adds the result as a team 1 wildFriend. It must run
        // before FetchEnemyOoblets for the new enemy to be level matched and placed.
        OobletSpecies species = OobletLibrary.RandomOobletForBiome(SceneInfo.Get(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn()).biome, null);
        OobletStats os = OobletLibrary.Get().GetOobletType(species).defaultStats[0].Clone();
        os.RandomizeVariation(false, true);

        os.level = level;

        involvedOoblets.Add(new BattleableOoblet(os, 1, BattleableOoblet.BattleOobletType.wildFriend));
    }
    public void FillPadderEnemy_Ooblet(BattleTestHelper.OobletTemplateHelper oob)
    {
        // Same as FillPadderEnemy, but the stats come from the template, so a null from GetStats
        // is added as is.
        involvedOoblets.Add(new BattleableOoblet(oob.GetStats(), 1, BattleableOoblet.BattleOobletType.wildFriend));
    }
}
