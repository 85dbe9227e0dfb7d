/*
 * Converts the battle data's legacy ooblet lists into the two BattleTeam objects held by the
 * BattleHandler singleton. FormTeams builds the enemy team as team 1 and the player team as team
 * 0. Each team wraps its ooblets in BattleOoblets indexed by position. It builds a deck from the
 * current plan's challenge flag and NPC, then gets a display name chosen from the plan's battle
 * type.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleHandler_NewStuff : MonoBehaviour 
{
	public static void FormTeams()
	{
		BattleTeam enemyTeam = BattleTeamFromOldOobles(ManagerSingleton<BattleHandler>.I().BD().GetEnemyOoblets(), 1);
		BattleTeam playerTeam = BattleTeamFromOldOobles(ManagerSingleton<BattleHandler>.I().BD().GetPlayerOoblets(), 0);
		ManagerSingleton<BattleHandler>.I().enemyTeam = enemyTeam;
		ManagerSingleton<BattleHandler>.I().playerTeam = playerTeam;
	}

	public static BattleTeam BattleTeamFromOldOobles(List<BattleableOoblet> oldOobles, int team)
	{
		BattleTeam battleTeam = new BattleTeam ();

		// Team 0 marks the player side. Any other number is treated as an opponent, and
		// SetTeamName makes the same split.
		battleTeam.amPlayerTeam = (team == 0);
        battleTeam.ooblets = new BattleOoblet[oldOobles.Count];
		for (int i = 0; i < battleTeam.ooblets.Length ;i++)
		{
            battleTeam.ooblets[i] = oldOobles[i].BattleOoblet();
			// teamIndex mirrors the array slot, so the first legacy ooblet gets index 0.
			battleTeam.ooblets[i].teamIndex = i;
		}
            
        battleTeam.CreateDeck(team, ManagerSingleton<BattleHandler>.I().BD().plan.ChallengingBattle(), ManagerSingleton<BattleHandler>.I().BD().plan.npcName);
        
        SetTeamName(battleTeam, team);
        
		return battleTeam;
	}

	public static void SetTeamName(BattleTeam team, int teamNum)
	{
		BattlePlan plan = ManagerSingleton<BattleHandler>.I().BD().plan;

		// This placeholder stays when no branch below assigns a name, for example a wild battle
		// whose primary wild ooblet is null.
		team.teamName = "err";
		if (teamNum == 0)
		{
			team.teamName = UI_BattlePlanner.teamNameGeneric.ToString(ManagerSingleton<InventoryManager>.I().PlayerName);
		}
		else
		{			
			if (plan.battleType == BattlePlan.BattleType.npc && plan.npcName != NPCName.nobody)
			{
                StaticNPCData data = StaticNPCData.Get(plan.npcName);
                team.teamName = data.GetTeamName();
            }
			else
			if (plan.battleType == BattlePlan.BattleType.tournament)
			{
				team.teamName = (plan.npcName == NPCName.nobody) ? "err" : StaticNPCData.Get(plan.npcName).GetTeamName();
			}
			else
			{
				BattleableOoblet wildOob = ManagerSingleton<BattleHandler>.I().BD().GetPrimaryWildOoblet();
				if (wildOob != null)
				{
					team.teamName = UI_BattlePlanner.teamNameGeneric.ToString (wildOob.oob.oobletType.visualName_obj);
				}
			}
		}
	}
}
