/*
 * Picks the opponent's battle move and targets, storing them in the static chosenMove and
 * chosenTargets for other code to read. ChooseMove first asks AIOverride whether the
 * StartingScenario scripts a move for the current turn and move index. Otherwise it chooses at
 * random among the performable cards. Target selection writes the move into BattleHandler and
 * collects involved ooblets before reading the move's appropriateTargets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BattleEnemyAI : MonoBehaviour
{
	public static void ChooseMove(int opponentActionPoints, List<MoveInBattle> opponentHand)
	{
		if (BattleEnemyAI.AIOverride())
		{
			BattleEnemyAI.chosenTargets = BattleEnemyAI.GetTargetsForAI(BattleEnemyAI.chosenMove, null);
			return;
		}
		List<MoveInBattle> canDoMoves = BattleEnemyAI.GetCanDoMoves(opponentHand, opponentActionPoints);
		// With nothing performable, chosenMove becomes null and chosenTargets keeps its previous
		// value.
		if (canDoMoves.Count == 0)
		{
			BattleEnemyAI.chosenMove = null;
			return;
		}
		BattleEnemyAI.chosenMove = canDoMoves[UnityEngine.Random.Range(0, canDoMoves.Count)];
		BattleEnemyAI.chosenTargets = BattleEnemyAI.GetTargetsForAI(BattleEnemyAI.chosenMove, null);
	}

	public static bool AIOverride()
	{
		StartingScenario startingScenario = StartingScenario.Get();
		// Integer division maps turn IDs to override slots: turn IDs 2 and 3 give 0, and 4 and 5
		// give 1.
		int turnIndex = ManagerSingleton<BattleHandler>.I().currentTurnID / 2 - 1;
		int moveIndex = ManagerSingleton<BattleHandler>.I().currentMoveID_withinTurn;
		StartingScenario.BattleAIOverride aiOverride = HelperMonkey.SafeFetch<StartingScenario.BattleAIOverride>(turnIndex, startingScenario.battleAIOverrides);
		if (aiOverride == null)
		{
			return false;
		}
		BattleMove_New move = HelperMonkey.SafeFetch<BattleMove_New>(moveIndex, aiOverride.moves);
		if (move == null)
		{
			return false;
		}
		int byWhom = HelperMonkey.SafeFetch<int>(moveIndex, aiOverride.byWhom_ifApplicable);
		// Only signature moves get a performer, taken from team 1's living members at index
		// byWhom. Other moves get null.
		BattleEnemyAI.chosenMove = new MoveInBattle(1, move, move.IsSignature() ? BattleTeam.Get(1).LivingMembers(false, false)[byWhom] : null, 0);
		return true;
	}

	/// <summary>
	/// Keeps the first move with the strictly largest PepAmount(0). It returns null for an empty
	/// list or when no move has a pep amount above 0.
	/// </summary>
	public static MoveInBattle GetMostPowerfulPep(List<MoveInBattle> moves)
	{
		int mostPep = 0;
		MoveInBattle result = null;
		foreach (MoveInBattle moveInBattle in moves)
		{
			if (moveInBattle.move.PepAmount(0) > mostPep)
			{
				result = moveInBattle;
				mostPep = moveInBattle.move.PepAmount(0);
			}
		}
		return result;
	}

	public static List<MoveInBattle> GetCanDoMoves(List<MoveInBattle> opponentHand, int actionPoints)
	{
		List<MoveInBattle> list = new List<MoveInBattle>();
		foreach (MoveInBattle moveInBattle in opponentHand)
		{
			if (moveInBattle.CanBePerformed())
			{
				list.Add(moveInBattle);
			}
		}
		// The list is shuffled so that list order carries no preference.
		HelperMonkey.RandomizeList<MoveInBattle>(list);
		return list;
	}

	public static BattleOoblet[] GetTargetsForAI(MoveInBattle move, BattleOoblet target = null)
	{
		// Writes the move into BattleHandler and collects involved ooblets before
		// appropriateTargets is read.
		ManagerSingleton<BattleHandler>.I().chosenMove_new = move;
		ManagerSingleton<BattleHandler>.I().CollectInvolvedOoblets();
		List<BattleOoblet> appropriateTargets = move.appropriateTargets;
		BattleMove_New.TargetType targetType = move.move.targetType;
		if (targetType == BattleMove_New.TargetType.anyOpponent || targetType == BattleMove_New.TargetType.anyAlly)
		{
			// For single-target types, the given target is used if it is among the valid ones.
			// Otherwise one valid target is picked at random. All other target types return every
			// valid target.
			bool targetIsValid = target != null && appropriateTargets.Contains(target);
			return new BattleOoblet[]
			{
				targetIsValid ? target : appropriateTargets[UnityEngine.Random.Range(0, appropriateTargets.Count)]
			};
		}
		return appropriateTargets.ToArray();
	}

	public static MoveInBattle chosenMove;

	public static BattleOoblet[] chosenTargets;
}
