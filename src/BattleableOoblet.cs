/*
 * Links an ooblet's stats to a team and a battle role, and handles the role-specific steps around
 * a battle: fleeing when dead, matching levels, and cleaning up the world object or its herd when
 * the battle ends. A herd ooblet records its herd when it is built so that herd can be sent home
 * or respawned later.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleableOoblet
{
    public int team;
    public OobletStats oob;

    public BattleOobletType battleOobletType;

    /// <summary>
    /// -1 means "not yet calculated"; XPEarned asks the battle handler to calculate it.
    /// </summary>
    [System.NonSerialized]
    public int xpEarned = -1;

    public bool fled;

    public enum BattleOobletType
    {
        primaryWild_fromHerd,
        wildFriend,
        npcOoblet,
        playerOoblet,
        primaryAgressor,
        primaryWild_fromShrine
    }

    public HerdLog herdICameFromIfApplicable;


    public BattleableOoblet(OobletStats o, int t, BattleOobletType type)
    {
        this.oob = o;
        this.team = t;
        this.battleOobletType = type;

        if (type == BattleOobletType.primaryWild_fromHerd) { herdICameFromIfApplicable = oob.GetOobOfType<SimpleHerder>().herd; }
    }


    /// <summary>
    /// fled makes this run only once per ooblet, so the handler hears about each death once.
    /// </summary>
    public void FleeIfDead()
    {
        if (fled) { return; }
        if (!oob.dead) { return; }

        this.BattleOoblet().Die();

        fled = true;
        ManagerSingleton<BattleHandler>.I().OobletDied(this.BattleOoblet());
    }

    /// <summary>
    /// Sets the level, rescales the world model and replaces the move set with the species' move
    /// set cloned for that level.
    /// </summary>
    public void LevelMatchTo(int level)
    {
        oob.level = level;
        oob.OC().ScaleToLevel();
        oob.moveSet = OobletLibrary.Get().GetOobletType(oob.oobletType.species).ClonedMovesetForLevel(level, true);
    }

    public BattleOoblet BattleOoblet()
    {
        // Unity's overloaded bool check also treats a destroyed stats object as missing.
        if (!oob) { return null; }
        return oob.GetOobOfType<BattleOoblet>();
    }

    /// <summary>
    /// Null input gives null; otherwise a new list with only that team's entries, in order.
    /// </summary>
    public static List<BattleableOoblet> TeamOnly(List<BattleableOoblet> src, int team)
    {
        if (src == null) { return null; }
        List<BattleableOoblet> ret = new List<BattleableOoblet>();
        for (int i = 0; i < src.Count; i++)
        {
            if (src[i].team != team) { continue; }
            ret.Add(src[i]);
        }
        return ret;
    }

    public void SpawnPadder(Vector3 p, Quaternion r)
    {
        oob.oobletType.SpawnOoblet(oob, p, r, null);
    }

    /// <summary>
    /// Friends, aggressors and NPC ooblets have their world object destroyed. A herd ooblet's herd
    /// runs home if the player won and respawns otherwise. Other types are left as they are.
    /// </summary>
    public void CreatureEndBattle(bool playerWon, BattleOobletType type)
    {
        if (type == BattleOobletType.wildFriend || type == BattleOobletType.primaryAgressor || type == BattleOobletType.npcOoblet) { GameObject.Destroy(oob.oobletInWorld.gameObject); }
        if (type == BattleOobletType.primaryWild_fromHerd)
        {
            if (playerWon) { herdICameFromIfApplicable.AllRunHomeBecauseDefeatedOrDayIsOver(); }
            else { herdICameFromIfApplicable.ForceRespawn(); }
        }
    }

    public int XPEarned()
    {
        // The handler's calculation runs first; the stored value is then passed through
        // GetXPToEarn and kept.
        if (xpEarned == -1) { ManagerSingleton<BattleHandler>.I().CalculateXP(); }
        xpEarned = UI_OobletEarnXP.GetXPToEarn(oob, xpEarned);
        return xpEarned;
    }
}
